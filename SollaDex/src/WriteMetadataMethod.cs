namespace SollaDex
{
    /// <summary>
    /// Config.xml's Copy/WriteMetadata/Method number; BRIREREL is its only sub-block.
    /// </summary>
    public enum WriteMetadataMethod
    {
        BRIREREL = 0
    }
}
