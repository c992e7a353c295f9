namespace SollaDex.GIS.Source
{
    public static class EnumHelper
    {
        /// <summary>The map tool in use.</summary>
        public enum ButtonStaus { Browse, Choose, Point, Line, Polygon }

        /// <summary>A drawn shape's kind; its name prefixes the shape's name (Line0, Polygon1).</summary>
        public enum ShapeLayer { Point, Line, Polygon, Rectangle }

        /// <summary>How a distance is written: None bare metres, Auto m below 1000 m and km above.</summary>
        public enum UnitType { None, Auto, m, km }
    }

    /// <summary>A tree node is a layer (LevelParent) or a shape in one (LevelChild).</summary>
    public enum level { LevelParent, LevelChild }

    public enum IconType { Point, Line, Plygion, Route, Circular }
}
