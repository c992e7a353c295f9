namespace SollaDex.MivaLia.RoutePlanning
{
    /// <summary>
    /// Column order of a control-point file: yx (0) is name, lon, lat, h.
    /// </summary>
    public enum PointStyle
    {
        yx = 0,
        xy = 1
    }
}
