namespace SollaDex.Model.Mvvm
{
    /// <summary>
    /// Kind of a map shape; the name starts its map tag "{ShapeEnum}_{nodeId}".
    /// </summary>
    public enum ShapeEnum
    {
        Polygon,
        Route,
        Marker
    }
}
