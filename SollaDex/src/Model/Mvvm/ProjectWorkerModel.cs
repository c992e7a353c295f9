/*
 * Bindable row for one project member: account, name, group, role, join time, camera serial and
 * drone number. Each of these stores its value and then raises PropertyChanged under its own name
 * without checking whether it changed.
 */
using System;

namespace SollaDex.Model.Mvvm
{
    public class ProjectWorkerModel : NotifyPropertyBase
    {
        /// <summary>
        /// Id is a plain auto-property and sends no change notification.
        /// </summary>
        public int Id
        {
            get;
            set;
        }
        private string account;
        private string name;
        private string groupName;
        private string role;
        private DateTime joinTime;
        private string cameraSn;
        private string droneNo;

        /// <summary>
        /// DroneNo and CameraSn are independent strings; nothing in this class ties a worker to a
        /// ProjectDeviceModel row.
        /// </summary>
        public string DroneNo
        {
            get
            {
                return droneNo;
            }
            set
            {
                droneNo = value;
                RaisedPropertyChanged("DroneNo");
            }
        }

        public string CameraSn
        {
            get
            {
                return cameraSn;
            }
            set
            {
                cameraSn = value;
                RaisedPropertyChanged("CameraSn");
            }
        }


        /// <summary>
        /// JoinTime is a non-nullable DateTime, so a worker whose join time is never set reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime JoinTime
        {
            get
            {
                return joinTime;
            }
            set
            {
                joinTime = value;
                RaisedPropertyChanged("JoinTime");
            }
        }

        public string Role
        {
            get
            {
                return role;
            }
            set
            {
                role = value;
                RaisedPropertyChanged("Role");
            }
        }

        public string GroupName
        {
            get
            {
                return groupName;
            }
            set
            {
                groupName = value;
                RaisedPropertyChanged("GroupName");
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                RaisedPropertyChanged("Name");
            }
        }

        public string Account
        {
            get
            {
                return account;
            }
            set
            {
                account = value;
                RaisedPropertyChanged("Account");
            }
        }
    }

}
