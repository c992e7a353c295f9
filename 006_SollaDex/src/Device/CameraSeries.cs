namespace SollaDex.Device
{
    /// <summary>
    /// support_device.xml's Series number; 0 hides a device.
    /// </summary>
    public enum CameraSeries
    {
        HalfFrame5Lens = 1,
        SingleCamera,
        FullFrame5Lens,
        OldModel,
        BrirerelPsdk5Lens,
        ShareLuanYing,
        SingleCameraWithPTZ
    }
}
