namespace SollaDex.Device
{
    /// <summary>
    /// Front..Down are 0..4 (the code loops (CameraDirection)i up to DirectionCount); None is no lens.
    /// </summary>
    public enum CameraDirection
    {
        None = -1,
        Front = 0,
        Back = 1,
        Left = 2,
        Right = 3,
        Down = 4,
        DirectionCount = 5
    }
}
