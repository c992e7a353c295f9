/*
 * A camera rig as the app sees it: a state with a change event, five lens cards reachable by name
 * and through Cameras keyed by CameraDirection, a GPS card, the flights built from them, identity
 * and firmware versions, and operations to connect, disconnect, prepare disks, repair and check
 * for upgrades.
 */
using SollaDex.Flight;
using System;
using System.Collections.Generic;

namespace SollaDex.Device
{
    /// <summary>
    /// A camera rig: five lens cards and a GPS card, with the flights built from them.
    /// </summary>
    public interface IDevice
    {
        DeviceState State { get; set; }
        event Action<DeviceState> CameraStateChangedEvent;
        ICamera FrontCamera { get; }
        ICamera BackCamera { get; }
        ICamera LeftCamera { get; }
        ICamera RightCamera { get; }
        ICamera DownCamera { get; }
        IGPS GPS { get; }
        Dictionary<CameraDirection, ICamera> Cameras { get; }
        BaseFlightManager FlightManager { get; }
        SupportDevice Offset { get; }
        BasicInfo BasicInfo { get; }
        string Version { get; set; }
        string SN { get; }
        Version FirmVersion { get; }
        Version CenterVersion { get; }
        Version PitchVersion { get; }
        Version YawVersion { get; }
        bool IsBackupDevice { get; }
        bool AllowDecrept { get; }
        IFlight RemainImageFlight { get; }
        List<IFlight> Flights { get; }
        Dictionary<CameraDirection, int> ShutterDic { get; }
        bool? IsMainTainDevice { get; }
        /// <summary>
        /// Returns the resulting DeviceState rather than a bool, unlike ISubDivice.TryConnect.
        /// </summary>
        DeviceState TryConnect();
        bool Disconnect(out string errMsg);
        void InitDisk(out string errMsg);
        void GetDeviceDetail();
        void Repair();
        /// <summary>
        /// Each Check method returns a bool and hands back the newest version and a message through
        /// out parameters.
        /// </summary>
        bool CheckUpgrade(out Version latestVersion, out string msg);
        bool CheckUpfirm(out Version latestVersion, out string msg);
        bool CheckUpcloudPitch(out Version latestVersion, out string msg);
        bool CheckUpcloudYaw(out Version latestVersion, out string msg);
        bool CheckCameraInfo(out string msg);
    }
}
