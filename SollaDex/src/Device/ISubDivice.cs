using System;
using System.IO;

namespace SollaDex.Device
{
    /// <summary>
    /// One card of the rig (a lens or the GPS), found by its volume label.
    /// </summary>
    public interface ISubDivice
    {
        event Action<bool> StateChangedEvent;
        bool IsConnected { get; }
        bool StateChanged { get; }
        DriveInfo DriveInfo { get; }
        string Path { get; set; }
        string Label { get; }
        bool TryConnect();
        bool Disconnect(out string errMsg);
    }
}
