/*
 * A device made only of virtual parts: five virtual cameras and a virtual GPS rooted in a local
 * folder. Its basic info is filled with fixed values, and it is marked connected from
 * construction.
 */
using SollaDex.Flight;
using System.Collections.Generic;
using System.IO;

namespace SollaDex.Device
{
    public class VirtualDevice : NoGPSDevice
    {
        public VirtualDevice() : base()
        {
            FrontCamera = new VirtualCamera(this, CameraDirection.Front);
            BackCamera = new VirtualCamera(this, CameraDirection.Back);
            LeftCamera = new VirtualCamera(this, CameraDirection.Left);
            RightCamera = new VirtualCamera(this, CameraDirection.Right);
            DownCamera = new VirtualCamera(this, CameraDirection.Down);
            GPS = new VirtualGPS(this);
            // Overrides the default other\VirtualGPS path that the VirtualGPS constructor sets.
            GPS.Path = Path.Combine(System.IO.Directory.GetCurrentDirectory(), @"other\VirtualGPS_Local");
            Cameras = new Dictionary<CameraDirection, ICamera>{
                { CameraDirection.Front , FrontCamera},
                { CameraDirection.Back , BackCamera},
                { CameraDirection.Left , LeftCamera},
                { CameraDirection.Right , RightCamera},
                { CameraDirection.Down , DownCamera}
            };
            SubDevices = new List<ISubDivice>() { FrontCamera, BackCamera, LeftCamera, RightCamera, DownCamera, GPS };
            FlightManager = new VirtualFlightManager(this);


            // Fixed identity values, with HasRead set to true, are filled in before
            // GetDeviceDetail is called.
            BasicInfo.HasRead = true;
            BasicInfo.Model = DeviceModel.SHARE;
            BasicInfo.Name = "SHARE";
            BasicInfo.SerialNumber = "000000";

            GetDeviceDetail();

            state = DeviceState.Connected;
        }

       
        /// <summary>
        /// Returns the stored state without probing anything. After construction this is Connected.
        /// </summary>
        public override DeviceState TryConnect()
        {
            return state;
        }
    }
}
