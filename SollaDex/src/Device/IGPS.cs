using System.Collections.Generic;
using System.IO;

namespace SollaDex.Device
{
    /// <summary>
    /// The GPS card: POS files, observation files, lens parameters and firmware folder.
    /// </summary>
    public interface IGPS : ISubDivice
    {
        string cameraInfoPath { get; }
        string systemPath { get; }
        List<FileInfo> POSFiles { get; }
        List<FileInfo> ObsbinFiles { get; }
    }
}
