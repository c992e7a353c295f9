using SollaDex.Device.SubDevice;
using System.Collections.Generic;
using System.IO;

namespace SollaDex.Device
{
    /// <summary>
    /// A lens card and the photos on it.
    /// </summary>
    public interface ICamera : ISubDivice
    {
        CameraDirection Direction { get; }
        DewarpInfo DewarpInfo { get; }
        CameraStatus Status { get; }
        List<FileInfo> Images { get; }
        void Repair();
    }
}
