/*
 * A camera action button whose icon and caption colour follow three states: idle, hovered and
 * clicked. The caption Text is compared against the "connect", "disconnect" and "InitCamera"
 * string resources to choose which icon pair to load, and the Focus folder holds the highlighted
 * variants. Hover tracking is opt-in: RegisterMouse attaches the enter and leave handlers to
 * lblCamera and CancelMouse detaches them. While IsClick is true, both handlers return early so
 * hovering does not overwrite the clicked look.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace SollaDex.UI.RightFrame.Control
{
    /// <summary>
    /// CameraButton.xaml 的交互逻辑
    /// </summary>
    public partial class CameraButton : UserControl
    {
        /// <summary>
        /// Backing field for IsClick; it starts false so hover effects apply until a click is
        /// recorded.
        /// </summary>
        private bool isClick;

        public static readonly DependencyProperty ImageSourceProperty;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CameraButton));

        public CameraButton()
        {
            InitializeComponent();
            this.isClick = false;

        }

        static CameraButton()
        {
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(null);
            // Registered as an attached property named imgSource with a null default, so the icon
            // source stays empty until a value is set.
            ImageSourceProperty = DependencyProperty.RegisterAttached("imgSource", typeof(ImageSource), typeof(CameraButton), metadata);
        }

        public bool IsClick
        {
            set
            {
                this.isClick = value;
                // Only the "connect" caption swaps its icon here; a "disconnect" or "InitCamera"
                // button keeps whatever icon it already shows when clicked or released.
                if (this.isClick)
                {
                    // Text must already hold a value, because Equals is called on it directly.
                    if (this.Text.Equals(this.FindResource("connect")))
                        this.img.Source = new BitmapImage(new Uri("../../../Resource/Image/Main/Camera/Focus/connect.png", UriKind.Relative));
                }
                else
                {
                    if (this.Text.Equals(this.FindResource("connect")))
                        this.img.Source = new BitmapImage(new Uri("../../../Resource/Image/Main/Camera/connect.png", UriKind.Relative));
                }
            }
            get { return isClick; }
        }
        /// <summary>
        /// 图标
        /// </summary>
        public System.Windows.Media.ImageSource imgSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// Each call adds another subscription, so pairing every RegisterMouse with one CancelMouse
        /// keeps each handler firing once per event.
        /// </summary>
        public void RegisterMouse()
        {
            this.lblCamera.MouseEnter += lblCamera_MouseEnter;
            this.lblCamera.MouseLeave += lblCamera_MouseLeave;
        }

        public void CancelMouse()
        {
            this.lblCamera.MouseEnter -= lblCamera_MouseEnter;
            this.lblCamera.MouseLeave -= lblCamera_MouseLeave;
        }
        private void lblCamera_MouseEnter(object sender, MouseEventArgs e)
        {
            // A clicked button ignores hover so the focus icon set through IsClick stays visible.
            if (this.IsClick)
                return;
            if (this.Text.Equals(this.FindResource("connect")))
                this.img.Source = new BitmapImage(new Uri("../../../Resource/Image/Main/Camera/Focus/connect.png", UriKind.Relative));
            else if (this.Text.Equals(this.FindResource("disconnect")))
                this.img.Source = new BitmapImage(new Uri("../../../Resource/Image/Main/Camera/Focus/disconnect.png", UriKind.Relative));
            else if (this.Text.Equals(this.FindResource("InitCamera")))
                this.img.Source = new BitmapImage(new Uri("../../../Resource/Image/Main/Camera/Focus/initcamera.png", UriKind.Relative));
            // A white caption marks the hovered state; MouseLeave restores the grey #c4c4c8.
            this.txtName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
        }

        private void lblCamera_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.IsClick)
                return;
            if (this.Text.Equals(this.FindResource("connect")))
                this.img.Source =  new BitmapImage(new Uri("../../../Resource/Image/Main/Camera/connect.png", UriKind.Relative));
            else if (this.Text.Equals(this.FindResource("disconnect")))
                this.img.Source = new BitmapImage(new Uri("../../../Resource/Image/Main/Camera/disconnect.png", UriKind.Relative));
             else if (this.Text.Equals(this.FindResource("InitCamera")))
                this.img.Source = new BitmapImage(new Uri("../../../Resource/Image/Main/Camera/initcamera.png", UriKind.Relative));
            // If Text matches none of the three resources, the icon is left as it is but the
            // caption colour is still reset.
            this.txtName.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c4c4c8"));
        }
    }
}
