/*
 * Lists the rotation choices; the implicit values run from Auto at 0 to None at 5.
 */
namespace JpgTool
{
    /// <summary>
    /// ת
    /// </summary>
    public enum RotateType
    {
        Auto,
        RotateNone,
        Rotate90,
        Rotate180,
        Rotate270,
        None
    }
}
