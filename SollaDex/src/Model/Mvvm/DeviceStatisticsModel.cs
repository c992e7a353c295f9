/*
 * Date statistics row extended with a device serial number, which raises PropertyChanged like the
 * inherited properties.
 */
namespace SollaDex.Model.Mvvm
{
    public class DeviceStatisticsModel : DateStatisticsModel
    {
        private string deviceSn;
        public string DeviceSn
        {
            get
            {
                return deviceSn;
            }
            set
            {
                deviceSn = value;
                RaisedPropertyChanged("DeviceSn");
            }
        }
    }
}
