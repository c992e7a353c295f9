namespace SollaDex
{
    /// <summary>
    /// The tag set written into copied photos (Config.xml Copy/WriteMetadata/Method, as its number).
    /// </summary>
    public enum WriteMetadataMethod
    {
        BRIREREL = 0
    }
}
