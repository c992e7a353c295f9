namespace SollaDex.Device
{
    /// <summary>
    /// support_device.xml's Series number; 0 (None: no Series given, or a hidden device) must stay valid, as SupportDevice is XML-serialised.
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
