/*
 * A one-camera device that has only the down camera and the GPS as sub-devices, with its own
 * flight manager. Repair cleans only that camera. CheckCameraInfo reports whether the basic info
 * and the down camera's dewarp info have been read, building a message from application resources.
 */
using SollaDex.Flight;
using SollaDex.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SollaDex.Device
{
    public class SingleCameraDevice : NormalDevice
    {
        public SingleCameraDevice() : base()
        {
            SubDevices = new List<ISubDivice> { DownCamera, GPS };
            FlightManager = new SingleCameraFlightManager(this);
        }
        public override void Repair()
        {
            Log.Info("清理相机");
            try
            {
                DownCamera.Repair();
                Log.Info("清理相机完成");
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// With no GPS connected, it reports success and an empty message, without checking.
        /// Otherwise each missing piece sets the result to false and adds one resource-text line
        /// ending in "\r\n".
        /// </summary>
        public override bool CheckCameraInfo(out string msg)
        {
            if (!GPS.IsConnected)
            {
                msg = "";
                return true;
            }
            msg = "";
            bool res = true;
            if (!BasicInfo.HasRead)
            {
                res = false;
                msg += Application.Current.FindResource("checkCameraInfoTip1") + "\r\n";
            }
            string cameraTip = "";
            // Takes the fifth entry of Cameras in enumeration order as the down camera. This needs
            // Cameras to have at least five entries with Down in that position.
            if (!Cameras.Values.ToList()[4].DewarpInfo.HasRead)
            {
                res = false;
                cameraTip += string.Format(Application.Current.FindResource("checkCameraInfoTip2") as string, CameraDirection.Down) + "\r\n";
            }
            msg += cameraTip;
            return res;
        }
    }
}
