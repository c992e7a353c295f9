/*
 * Bindable row describing one device in a project: camera model and serial, drone model, user, and
 * two text fields for dewrap data and a check report. Each text property stores its value and
 * raises PropertyChanged under its own name, unconditionally.
 */
using System;

namespace SollaDex.Model.Mvvm
{
    public class ProjectDeviceModel: NotifyPropertyBase
    {
        /// <summary>
        /// Id and Index are auto-properties with no change notification, so a view bound to them
        /// won't refresh when they change.
        /// </summary>
        public int Id
        {
            get;
            set;
        }
        public int Index
        {
            get;
            set;
        }
        private string cameraModel;
        private string cameraSn;
        private string droneModel;
        private string user;
        private string dewrapData;
        private string checkReport;
        /// <summary>
        /// Setters do not compare with the old value, so assigning the same string still notifies
        /// every listener.
        /// </summary>
        public string CheckReport
        {
            get
            {
                return checkReport;
            }
            set
            {
                checkReport = value;
                RaisedPropertyChanged("CheckReport");
            }
        }

        public string DewrapData
        {
            get
            {
                return dewrapData;
            }
            set
            {
                dewrapData = value;
                RaisedPropertyChanged("DewrapData");
            }
        }
        public string User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
                RaisedPropertyChanged("User");
            }
        }
        public string DroneModel
        {
            get
            {
                return droneModel;
            }
            set
            {
                droneModel = value;
                RaisedPropertyChanged("DroneModel");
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
        public string CameraModel
        {
            get
            {
                return cameraModel;
            }
            set
            {
                cameraModel = value;
                RaisedPropertyChanged("CameraModel");
            }
        }
    }
}
