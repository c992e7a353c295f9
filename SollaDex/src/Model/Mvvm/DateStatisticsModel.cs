/*
 * Bindable statistics row for one region on one task date, holding a checked flag, work area,
 * effective area, the region name and two region identifiers. Each notifying property stores the
 * value and then raises PropertyChanged through NotifyPropertyBase under its own name. It does
 * this even when the new value equals the old one. Device and people statistics rows derive from
 * it and each add one field.
 */
using System;

namespace SollaDex.Model.Mvvm
{
    public class DateStatisticsModel : NotifyPropertyBase
    {
        private bool isChecked;
        private double area;
        private double effectiveArea;
        private DateTime date;
        private string regionName;

        /// <summary>
        /// RegionId and RegionFinishedId are plain auto-properties, so changing them raises no
        /// PropertyChanged and a bound view keeps showing the old value.
        /// </summary>
        public  string RegionId { get; set; }

        public string RegionFinishedId { get; set; }
        // 空域名称
        public string RegionName
        {
            get
            {
                return regionName;
            }
            set
            {
                regionName = value;
                RaisedPropertyChanged("RegionName");
            }
        }

        /// <summary>
        /// 选中
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                RaisedPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// 工作面积
        /// </summary>
        public double Area
        {
            get
            {
                return area;
            }
            set
            {
                area = value;
                RaisedPropertyChanged("Area");
            }
        }

        /// <summary>
        /// 有效面积
        /// </summary>
        public double EffectiveArea
        {
            get
            {
                return effectiveArea;
            }
            set
            {
                effectiveArea = value;
                RaisedPropertyChanged("EffectiveArea");
            }
        }

        /// <summary>
        /// 任务时间
        /// </summary>
        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
                RaisedPropertyChanged("Date");
            }
        }
    }
}
