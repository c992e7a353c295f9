namespace SollaDex
{
    /// <summary>
    /// The lowest RtkFlag (Q) a photo needs to be copied; compared as RtkFlag >= (int)level.
    /// </summary>
    public enum CopyRtkLevel
    {
        CopyAll = 0,
        CopyOnlySingleFloatAndFix = 16,
        CopyOnlyFloatAndFix = 34,
        CopyOnlyFix = 50
    }
}
