/*
 * Wraps one flight as a checkable row for a tree of flights. It copies the display fields from a
 * FlightInfo, or holds none at all for a grouping node built with the level-only constructor.
 * IsChecked raises PropertyChanged so a bound checkbox stays in sync. CheckBoxVisibility decides
 * from flightInfo and Children whether that checkbox is shown.
 */
using SollaDex.MivaLia.Project;
using System;
using System.ComponentModel;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    public class FlightViewModel : INotifyPropertyChanged
    {
        private bool isChecked = false;

        public FlightInfo flightInfo { get; set; }

        public System.Windows.Visibility CheckBoxVisibility
        {
            get
            {
                // A node shows its checkbox if it carries a flight or has at least one child, and
                // an empty Children array counts the same as null. Hidden, unlike Collapsed, keeps
                // the checkbox's space in the layout.
                if (flightInfo == null && (Children == null || Children.Length == 0))
                {
                    return System.Windows.Visibility.Hidden;
                }
                return System.Windows.Visibility.Visible;
            }
        }

        public FlightViewModel Parent { get; set; }
        public FlightViewModel[] Children { get; set; }

        /// <summary>
        /// 阶层。
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 选中。
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                this.isChecked = value;
                // The event is raised on every set, even when the value does not change.
                this.NotifyPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// 修改属性事件。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot make the call fail.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string name { get; set; }

        public DateTime? CreateTime { get; set; }

        public int? posCount { get; set; }

        public int? PhotoCount { get; set; }

        public string uploadStatus { get; set; }

        public string Sizes { get; set; }

        public FlightViewModel(int level)
        {
            // Level stores the given level times 20, so level 2 stores 40.
            Level = level * 20;
        }

        public FlightViewModel(FlightInfo fl, int level = 1)
        {
            flightInfo = fl;
            name = fl.name;
            Level = level * 20;
            // fl must be non-null here; a flight without a block has no POS count.
            posCount = fl.blockDetail?.PosCount;
            PhotoCount = fl.PhotoCount;
            CreateTime = fl.FlightTime;
            // Dividing by 1024.0 first makes the whole chain floating-point, so the size comes out
            // in units of 1024³ with two decimals; for example, 1610612736 becomes "1.50 G".
            Sizes = (fl.Sizes / 1024.0 / 1024 / 1024).ToString("f2") + " G";
        }
    }
}
