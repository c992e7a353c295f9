namespace SollaDex
{
    /// <summary>
    /// Each unit's size in bytes (ExpandMethod.CapacityUnitConvert divides by it).
    /// </summary>
    public enum SpaceUnit
    {
        Byte = 1,
        GB = 1073741824
    }
}
