/*
 * Wraps a project as a checkable node in a tree. It follows the same pattern as the flight node:
 * IsChecked raises PropertyChanged for binding, and CheckBoxVisibility hides the checkbox when the
 * node has neither a project nor children. The ProjectInfo constructor copies the name, creation
 * time, and flight and photo counts. The level-only constructor leaves them empty.
 */
using SollaDex.MivaLia.Project;
using System;
using System.ComponentModel;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    public class ProjectViewModel : INotifyPropertyChanged
    {
        private bool isChecked = false;

        public ProjectInfo projectInfo { get; set; }

        public System.Windows.Visibility CheckBoxVisibility
        {
            get
            {
                // An empty Children array is treated like null. Hidden keeps the checkbox's layout
                // space.
                if (projectInfo == null && (Children == null || Children.Length == 0))
                {
                    return System.Windows.Visibility.Hidden;
                }
                return System.Windows.Visibility.Visible;
            }
        }

        public ProjectViewModel Parent { get; set; }
        public ProjectViewModel[] Children { get; set; }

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
                // This raises the event even when the value is unchanged.
                this.NotifyPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// 修改属性事件。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so a subscriber removed between the check and the
            // call cannot cause a failure.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string name { get; set; }

        public DateTime CreateTime { get; set; }

        public int? flightCount { get; set; }

        public int? PhotoCount { get; set; }

        /// <summary>
        /// Neither constructor sets this value.
        /// </summary>
        public string uploadStatus { get; set; }

        public ProjectViewModel(int level)
        {
            // Level stores the given level times 20, so level 1 stores 20.
            Level = level * 20;
        }

        public ProjectViewModel(ProjectInfo pr, int level)
        {
            // pr must be non-null. Unlike the flight node's constructor, this one requires an
            // explicit level.
            projectInfo = pr;
            name = pr.name;
            CreateTime = pr.CreateTime;
            Level = level * 20;
            flightCount = pr.flightCount;
            PhotoCount = pr.PhotoCount;
        }
    }
}
