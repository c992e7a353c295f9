namespace SollaDex.Device
{
    /// <summary>
    /// support_device.xml's Series number; 0 hides a device. None (0) is a SupportDevice's series
    /// before one is read, which the copy database serializes.
    /// </summary>
    public enum CameraSeries
    {
        None = 0,
        HalfFrame5Lens = 1,
        SingleCamera,
        FullFrame5Lens,
        OldModel,
        BrirerelPsdk5Lens,
        ShareLuanYing,
        SingleCameraWithPTZ
    }
}
