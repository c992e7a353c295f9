/*
 * Sets up the image table for a single-camera device. Every direction in Camera.Directions first
 * gets an empty file list. The down direction is then pointed at the down camera's own image list,
 * so only that direction carries files.
 */
using System.Collections.Generic;
using SollaDex.Device;
using SollaDex.Imaging;
using SollaDex.POS;

namespace SollaDex.Flight
{
    /// <summary>
    /// 单相机的航行器，为实现双相机与单相机快速切换功能，目前和 VideoFlightManager 同
    /// </summary>
    public class SingleCameraFlightManager : BaseFlightManager
    {
        public SingleCameraFlightManager(IDevice device) : base(device)
        {
            //为实现单双相机快速切换功能，初始化各个相机方向
            Camera.Directions.ForEach(x => { Images[x] = new List<System.IO.FileInfo>(); });
            Images[CameraDirection.Down] = device.Cameras[CameraDirection.Down].Images;
        }
    }
}
