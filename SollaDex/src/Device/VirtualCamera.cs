/*
 * A camera backed by a virtual disk rather than hardware. It exposes a direction, a model string
 * built from the direction abbreviation, status, an image list and its own DewarpInfo, and its
 * Repair does nothing.
 */
using SollaDex.Device.SubDevice;
using SollaDex.Flight;
using SollaDex.Util;
using System;
using System.Collections.Generic;
using System.IO;

namespace SollaDex.Device
{
    public class VirtualCamera : VirtualDisk, ICamera
    {
        public CameraDirection Direction { get; set; }

        /// <summary>
        /// "Share" followed by the direction abbreviation, uppercased.
        /// </summary>
        public String Model { get { return ("Share" + Camera.DirectionNameAbbr[Direction]).ToUpper(); } }

        public CameraStatus Status { get; set; } = new CameraStatus();

        public List<FileInfo> Images { get; set; } = new List<FileInfo>();

        public DewarpInfo DewarpInfo { get; set; }

        public VirtualCamera(IDevice device, CameraDirection direction) : base(device)
        {
            Direction = direction;
            DewarpInfo = new DewarpInfo(direction);
            Label = Camera.DirectionName[direction];
        }

        /// <summary>
        /// A no-op, so cleaning a virtual device never touches files.
        /// </summary>
        public void Repair()
        {
        }
    }
}
