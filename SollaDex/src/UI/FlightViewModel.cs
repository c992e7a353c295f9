/*
 * View model for one row of a flight tree. A row is either a flight (Flight set and its fields
 * copied in) or a group created with a level only, whose Children hold more rows. Which of those
 * it is decides which of the three visibility properties show. Only IsChecked raises
 * PropertyChanged; every other property is set once and never notifies.
 */
using System;
using System.ComponentModel;
using System.Windows;
using SollaDex.Flight;

namespace SollaDex.UI 
{
    public class FlightViewModel : INotifyPropertyChanged
    {
        private bool isChecked = false;
        public IFlight Flight { get; set; }

        /// <summary>
        /// Hidden only for a group row with no children; flight rows always show the box.
        /// </summary>
        public Visibility CheckBoxVisibility
        {
            get
            {
                if (this.Flight == null)
                {
                    if ((this.Children == null) || (this.Children.Length == 0))
                    {
                        return Visibility.Hidden;
                    }
                }
                return Visibility.Visible;
            }
        }

        public Visibility DetailVisibility
        {
            get
            {
                if (this.Flight == null)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The rename option is shown only on group rows.
        /// </summary>
        public Visibility RenameVisibility
        {
            get
            {
                if (this.Flight == null)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                this.isChecked = value;
                this.NotifyPropertyChanged("IsChecked");
            }
        }

        public string Name { get; set; }

        public DateTime? Date { get; set; }

        public int? POSCount { get; set; }

        public string Detail { get; set; }

        public int Level { get; set; }

        public FlightViewModel Parent { get; set; }

        public FlightViewModel[] Children { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public FlightViewModel(int level)
        {
            // Stores the level times 20: level 2 gives 40.
            this.Level = level * 20;
        }
        public FlightViewModel(IFlight flight, int level)
        {
            this.Flight = flight;
            this.Name = flight.FlightName;
            this.Date = flight.FlightDate;
            this.Level = level * 20;
            // Stays null when the flight has no DownPOS list.
            this.POSCount = flight.DownPOS?.Count;
            this.Detail = flight.Detail;
        }
    }
}
