/*
 * Mutable value type holding X, Y and Z coordinates; assignment copies it.
 */
namespace SollaDex.Model
{
    public struct PosLocation
    {
        public double X { set; get; }
        public double Y { set; get; }
        public double Z { set; get; }
    }
}
