namespace SollaDex.Device
{
    /// <summary>
    /// The rig's state; a new device starts Disconnected.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected,
        Copy,
        Clean,
        Upgrade
    }
}
