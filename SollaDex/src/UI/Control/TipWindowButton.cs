namespace SollaDex.UI.Control
{
    /// <summary>
    /// Buttons TipWindow shows.
    /// </summary>
    public enum TipWindowButton
    {
        OK,
        YesNo
    }
}
