namespace SollaDex.CloudPPK
{
    // The option types of ConfigPPK; only the members the code names.
    public enum ServiceType { }
    public enum ServiceMode { }
    public enum GNSSType { }
    public enum VRSSourceType { }
    public enum GYROType { }
    public enum ACCType { }
    public enum DoubleAntSwitch { }
    public enum ResultPitchFrameType { }
    public enum coordFrameType { CGCS2000 }
}
