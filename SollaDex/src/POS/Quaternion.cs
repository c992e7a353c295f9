namespace SollaDex.POS
{
    public struct Quaternion
    {
        public double w, x, y, z;
    }

    /// <summary>
    /// Angles as POSManager.ToEulerAngles returns them (degrees).
    /// </summary>
    public struct EulerAngles
    {
        public double roll, pitch, yaw;
    }
}
