namespace SollaDex
{
    /// <summary>
    /// The interface language; Config.xml keeps it as its number, and Config.SetLanguage loads
    /// Resource\Language\{name}.xaml.
    /// </summary>
    public enum Language
    {
        Chinese = 0,
        English = 1
    }
}
