/*
 * A virtual GPS disk whose POS and obsbin file lists are emptied whenever its connection state
 * changes. It defaults to the other\VirtualGPS folder under the current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SollaDex.Device
{
    public class VirtualGPS : VirtualDisk, IGPS
    {
        public String cameraInfoPath { get; }

        public String systemPath { get; }

        public List<FileInfo> POSFiles { get; set; } = new List<FileInfo>();

        public List<FileInfo> ObsbinFiles { get; set; } = new List<FileInfo>();

        public VirtualGPS(IDevice device) : base(device)
        {
            Path = System.IO.Path.Combine(Directory.GetCurrentDirectory(), @"other\VirtualGPS");
            Label = "GPS";
            // Subscribing to its own event means every connect or disconnect that changes the
            // state clears both file lists, which then have to be filled again.
            this.StateChangedEvent += VirtualGPS_StateChanged;
        }

        private void VirtualGPS_StateChanged(Boolean obj)
        {
            POSFiles.Clear();
            ObsbinFiles.Clear();
        }
    }
}
