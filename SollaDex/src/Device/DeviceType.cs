namespace SollaDex.Device
{
    /// <summary>
    /// support_device.xml's Device/@type number.
    /// </summary>
    public enum DeviceType
    {
        Normal = 0,
        NoGPS = 1,
        SingleCamera = 2,
        TowCamera = 3,
        ThreeCamera = 4
    }
}
