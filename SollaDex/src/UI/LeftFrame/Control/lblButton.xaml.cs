using System.Windows;
using System.Windows.Controls;

namespace SollaDex.UI.LeftFrame.Control
{
    /// <summary>
    /// A menu entry of the left frame: a label (lbl) whose colours FunctionPage switches when selected.
    /// </summary>
    public partial class lblButton : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(lblButton));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsSelected { get; set; }

        public lblButton()
        {
            InitializeComponent();
        }
    }
}
