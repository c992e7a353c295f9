/*
 * A sub-device with no physical drive behind it, which tracks only a connection flag. Setting
 * IsConnected records whether that assignment changed the flag and raises StateChangedEvent on a
 * change. TryConnect and Disconnect always succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SollaDex.Device
{
    public class VirtualDisk : ISubDivice

    {
        private Boolean isConnected;

        public event Action<Boolean> StateChangedEvent;


        public Boolean IsConnected
        {
            get
            {
                return isConnected;
            }
            // StateChanged describes only the latest assignment. For example, setting true while
            // false gives StateChanged true and raises the event with true; setting true again
            // gives StateChanged false and raises nothing.
            set
            {
                Boolean oldValue = isConnected;
                StateChanged = false;
                isConnected = value;
                if (oldValue != value)
                {
                    StateChanged = true;
                    StateChangedEvent?.Invoke(isConnected);
                }
            }
        }   

        public Boolean StateChanged { get; set; }

        public String State
        {
            get
            {
                // Gives one text while disconnected and another while connected.
                if (!IsConnected) return "未设置";
                return "正常";
            }
        }

        public DriveInfo DriveInfo { get; set; }

        public String Label { get; set; }

        public String Path { get; set; }

        public IDevice Parent { get; set; }

        public List<String> AlternativeLabels { get; set; }

        public VirtualDisk(IDevice device)
        {
            Parent = device;
        }

        /// <summary>
        /// Always succeeds, so a virtual disk counts as connected whenever asked.
        /// </summary>
        public Boolean TryConnect()
        {
            IsConnected = true;
            return true;
        }

        public Boolean Disconnect(out String errMsg)
        {
            IsConnected = false;
            errMsg = "";
            return true;
        }
    }
}
