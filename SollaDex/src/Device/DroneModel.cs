namespace SollaDex.Device
{
    /// <summary>
    /// Drones; the names are support_device.xml's Drone/@model upper-cased, without spaces, '-' as '_'.
    /// </summary>
    public enum DroneModel
    {
        DEFAULT = 0,
        OTHER, Unknown, NotUsed, DJIM210单云台, DJIM210双云台, DJIM300, DJIM300RTK, DJIM300双云台, M300RTK, M300双云台,
        M350RTK, DJIM600, ZT3VS, ZERO21V, AHEADX, ATLH850RTK, RAEFLY_VT260, RAEFLY_VT240, 北方天途_VTL_SP_12_E36,
        千巡翼Q10, 千巡翼Q20, 千巡翼Q30, 千巡翼X4, 千巡翼X4_PPK, 千巡翼X5, 千巡翼X8
    }
}
