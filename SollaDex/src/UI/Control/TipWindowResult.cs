namespace SollaDex.UI.Control
{
    /// <summary>
    /// The button clicked in TipWindow; None when it was closed from the title bar.
    /// </summary>
    public enum TipWindowResult
    {
        None,
        OK,
        Yes,
        No
    }
}
