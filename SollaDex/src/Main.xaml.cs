/*
 * Hosts the main shell window. It has a left frame showing the function page, a right frame that
 * switches among cached pages through a group of toggle buttons, and a static middle frame that
 * other code reaches through Main.MiddleFrame. Each toggle button's Tag is the string "1" while
 * its page is open and "0" otherwise, and opening one sets the Tag of every other button in its
 * group to "0". The constructor builds the pages and subscribes to device initialization.
 * Window_Loaded then opens the left panel and hooks device-change messages, while
 * win_SourceInitialized hooks the min/max message so maximizing fits the monitor's work area.
 */
using Newtonsoft.Json.Linq;
using SollaDex.Device;
using SollaDex.GIS.UI;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame;
using SollaDex.UI.LeftFrame.Other;
using SollaDex.UI.RightFrame;
using SollaDex.UserManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
namespace SollaDex
{
    public partial class Main : Window
    {
        public UserPage _userPage;
        private PhonePage _phonePage;
        public CameraPage cameraPage
        {
            get
            {
                return this._cameraPage;
            }
        }
        /// <summary>
        /// Reads through to the camera page's device on every access, so it reflects whatever
        /// device that page holds at that moment.
        /// </summary>
        public IDevice Device
        {
            get
            {
                return this._cameraPage.device;
            }
        }
        private CameraPage _cameraPage;
        private ToolsPage _toolsPage;
        private FunctionPage _functionPage;
        private FeedbackPage _feedbackPage;
        public SurveyAreaPlanning surveyAreaPlanning;
        public EarthMapPage earthMapPage;
        /// <summary>
        /// Set in the constructor to the most recently constructed Main and null before any Main
        /// exists.
        /// </summary>
        public static Main Instance { get; private set; }
        public bool IsWorking { get; set; }
        /// <summary>
        /// Static, so the device-change hook in Window_Loaded is added at most once per process,
        /// even if Loaded fires again or a second Main is created.
        /// </summary>
        private static bool hasHook = false;
        private bool _isShowRightFrame;
        private bool _isShowLeftFrame;
        public bool IsShowRightFrame
        {
            get { return _isShowRightFrame; }
            set 
            { 
                _isShowRightFrame = value; 
                // Hidden rather than Collapsed, so the frame keeps its layout space while not
                // shown.
                if (_isShowRightFrame) frameRight.Visibility = Visibility.Visible;
                else frameRight.Visibility = Visibility.Hidden;
            }
        }
        public bool IsShowLeftFrame
        {
            get { return _isShowLeftFrame; }
            set
            {
                _isShowLeftFrame = value;
                if (_isShowLeftFrame) frameLeft.Visibility = Visibility.Visible;
                else frameLeft.Visibility = Visibility.Hidden;

            }
        }
        /// <summary>
        /// Assigned from frameMiddle in the constructor and static so pages can navigate it without
        /// holding a Main reference.
        /// </summary>
        private static Frame middleFrame;
        public static Frame MiddleFrame
        {
            get
            {
                // Every read also makes the frame visible, so navigating through MiddleFrame
                // reveals it as a side effect; a read before any Main is constructed finds the
                // field null.
                middleFrame.Visibility = Visibility.Visible;
                return middleFrame;
            }
        }
        /// <summary>
        /// Win32 lookups used by WmGetMinMaxInfo to find the monitor nearest the window and read
        /// its full and work-area bounds.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);
        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, Int32 flags);
        /// <summary>
        /// Sequential layout matches the Win32 POINT so it can sit inside MINMAXINFO when
        /// marshalled.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;

            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }
        [Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// Win32 requires cbSize to hold the structure's size before GetMonitorInfo fills the
            /// rest.
            /// </summary>
            public int cbSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MONITORINFO));

            /// <summary>
            /// rcMonitor receives the whole monitor's bounds, and rcWork receives the part not
            /// covered by the taskbar or docked toolbars.
            /// </summary>
            public RECT rcMonitor = new RECT();

            public RECT rcWork = new RECT();

            public int dwFlags = 0;
        }
        [Serializable, StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;

            public int top;

            public int right;

            public int bottom;

            /// <summary>
            /// Default value with all four edges zero; ToString and the equality operators compare
            /// against it.
            /// </summary>
            public static readonly RECT Empty;

            /// <summary>
            /// Width goes through Math.Abs and is never negative, while Height is plain bottom
            /// minus top: for left 10, top 0, right 0, bottom -5, Width is 10 and Height is -5.
            /// </summary>
            public int Width
            {
                get { return Math.Abs(right - left); }
            }
            public int Height
            {
                get { return bottom - top; }
            }

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            public RECT(RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }

            /// <summary>
            /// True whenever width or height is zero or negative, which covers more than the
            /// all-zero Empty: (5,5,5,10) is IsEmpty but not equal to Empty.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return this.left >= this.right || this.top >= this.bottom;
                }
            }

            public override string ToString()
            {
                if (this == Empty) { return "RECT {Empty}"; }
                return "RECT { left : " + this.left + " / top : " + this.top + " / right : " + this.right + " / bottom : " + this.bottom + " }";
            }
            public override bool Equals(object obj)
            {
                if (!(obj is RECT)) { return false; }
                return (this == (RECT)obj);
            }

            public override int GetHashCode()
            {
                // Sums the four edge hashes, so rectangles that compare equal always hash alike,
                // as Equals requires.
                return this.left.GetHashCode() + this.top.GetHashCode() + this.right.GetHashCode() + this.bottom.GetHashCode();
            }

            public static bool operator ==(RECT rect1, RECT rect2)
            {
                return (rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom);
            }

            public static bool operator !=(RECT rect1, RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }
        /// <summary>
        /// Matches the layout Windows passes in lParam with WM_GETMINMAXINFO; WmGetMinMaxInfo
        /// rewrites only ptMaxPosition and ptMaxSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;

            public POINT ptMaxSize;

            public POINT ptMaxPosition;

            public POINT ptMinTrackSize;

            public POINT ptMaxTrackSize;
        };
        public Main()
        {
            InitializeComponent();
            // Instance and the static middle frame are set straight after InitializeComponent,
            // before the read of MiddleFrame further down.
            Instance = this;
            middleFrame = this.frameMiddle;

            // The language picks one of the two logos first, and the version-line checks after it
            // can override that choice.
            if (Config.Language == SollaDex.Language.English)
            {
                this.logoZh.Visibility = Visibility.Hidden;
            }
            else
            {
                this.logoEn.Visibility = Visibility.Hidden;
            }
            // The TTA line hides both logos; the ATL line shows the English logo image element but
            // swaps in a smaller image at a fixed 150 by 28.
            if (Config.VersionLine == "TTA")
            {
                this.logoZh.Visibility = Visibility.Hidden;
                this.logoEn.Visibility = Visibility.Hidden;
            }
            else if (Config.VersionLine == "ATL")
            {
                this.logoZh.Visibility = Visibility.Hidden;
                this.logoEn.Visibility = Visibility.Visible;
                this.logoEn.Source = new BitmapImage(new Uri("/Resource/Image/whiteLogo_mini_atl.png", UriKind.RelativeOrAbsolute));
                this.logoEn.Width = 150;
                this.logoEn.Height = 28;
            }


            // Shrinks the window to the work area when its designed size is larger, so it opens
            // fully on small screens.
            if (SystemParameters.WorkArea.Width < this.Width) this.Width = SystemParameters.WorkArea.Width;
            if (SystemParameters.WorkArea.Height < this.Height) this.Height = SystemParameters.WorkArea.Height;
            Version version = Config.Version;
            this.txtVersion.Text = version.ToString();
            // Clearing the default back-navigation gestures stops keys such as Backspace from
            // navigating a frame back through its journal.
            NavigationCommands.BrowseBack.InputGestures.Clear();
            VersionMangement();
            // Each page is built once and reused for every navigation, so a page keeps its state
            // when the user switches away and back.
            _userPage = new UserPage();
            _phonePage = new PhonePage();
            _cameraPage = new CameraPage();
            _toolsPage = new ToolsPage();
            _functionPage = new FunctionPage();
            _feedbackPage = new FeedbackPage();
            surveyAreaPlanning = new SurveyAreaPlanning();
            earthMapPage = new EarthMapPage();
            MiddleFrame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
            // Handlers on the device itself can only be attached once DeviceManager reports a
            // device, so they are wired in DeviceManager_DeviceInit rather than here.
            DeviceManager.DeviceInit += new Action(this.DeviceManager_DeviceInit);
            // Closes any right-hand button whose Tag starts as "1", so the right frame starts
            // hidden; if none is "1", nothing changes.
            CloseRightButton();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs before the hook so the left panel is toggled even if the hook setup below
            // throws.
            Init();
            if (!hasHook)
            {
                HwndSource source = PresentationSource.FromVisual((Visual)this) as HwndSource;
                // Adds CameraPage.Instance.DeviceChanged to the window's message hook, so
                // CameraPage must already have an instance; without an HwndSource the method
                // throws instead.
                if (source != null)
                {
                    source.AddHook(new HwndSourceHook(CameraPage.Instance.DeviceChanged));
                    hasHook = true;
                }
                else throw new Exception("share exception 05090145");
            }

            // The TTA and ATL lines hide the user and phone buttons and replace the window title.
            if (Config.VersionLine == "TTA")
            {
                this.btnUser.Visibility = Visibility.Hidden;
                this.btnPhone.Visibility = Visibility.Hidden;
                this.Title = "航测管家";
            }
            else if (Config.VersionLine == "ATL")
            {
                this.btnUser.Visibility = Visibility.Hidden;
                this.btnPhone.Visibility = Visibility.Hidden;
                this.Title = "Northwind Data Manager";
            }

        }
        private void Init()
        {
            // Both arguments are null because btnFunction_Click ignores them; this toggles the
            // left panel once, which opens it when the function button's Tag starts as "0".
            btnFunction_Click(null, null);
        }
        /// <summary>
        /// Only the Chinese language sets a title for the BRIREREL, Mivalia, Inside and TTA lines; the
        /// nested ifs have no braces, so the ATL check below runs for every language.
        /// </summary>
        private void VersionMangement()
        {
            if (Config.Language == SollaDex.Language.Chinese)
                if (Config.VersionLine == "BRIREREL")
                    txtTitle.Text = "翔云航测管家_大疆版";
                else if (Config.VersionLine == "Mivalia")
                    txtTitle.Text = "翔云航测管家_千寻版";
                else if (Config.VersionLine == "Inside")
                    txtTitle.Text = "翔云航测管家_内部版";
                else if (Config.VersionLine == "TTA")
                    txtTitle.Text = "蓝天测绘-202S";
            if (Config.VersionLine == "ATL")
                txtTitle.Text = "Northwind Data Manager";
        }
        public void HideWaitingView()
        {
            this.waitingView.Hide();
        }
        public void ShowWaitingView()
        {
            this.waitingView.Show();
        }
        private void CameraStateRefresh(DeviceState state)
        {
            // Dispatcher.Invoke runs the refresh on the window's thread and blocks the caller
            // until it finishes; the state argument is not used.
            this.Dispatcher.Invoke(new Action(() => { this._functionPage.ControlStateRefresh(); }));

        }
        private void DeviceManager_DeviceInit()
        {
            // Camera state changes refresh the function page's controls, and GPS state changes let
            // the camera page check the device model.
            DeviceManager.Device.CameraStateChangedEvent += CameraStateRefresh;
            DeviceManager.Device.GPS.StateChangedEvent += _cameraPage.CheckDeviceModel;
        }
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            WindowState = (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes only when the user confirms; the message and caption come from resource
            // strings.
            if (MyMessageBox.ShowYesNo(this.FindResource("sureToClose") as string, this.FindResource("shareDataManager") as string))
            { Close(); }
        }
        private void grdHeader_MouseMove(object sender, MouseEventArgs e)
        {
            // Lets the header act as the title bar: dragging with the left button held moves the
            // window.
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }
        private void btnMin_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover swaps to the Focus image, and the matching MouseLeave handler restores the
            // plain one.
            this.imgMin.Source = new BitmapImage(new Uri("Resource/Image/Main/Focus/min.png", UriKind.Relative));
        }
        private void btnMin_MouseLeave(object sender, MouseEventArgs e)
        {
            this.imgMin.Source = new BitmapImage(new Uri("Resource/Image/Main/min.png", UriKind.Relative));
        }
        private void btnMax_MouseEnter(object sender, MouseEventArgs e)
        {
            this.imgMax.Source = new BitmapImage(new Uri("Resource/Image/Main/Focus/max.png", UriKind.Relative));
        }
        private void btnMax_MouseLeave(object sender, MouseEventArgs e)
        {
            this.imgMax.Source = new BitmapImage(new Uri("Resource/Image/Main/max.png", UriKind.Relative));
        }
        private void btnClose_MouseEnter(object sender, MouseEventArgs e)
        {
            this.imgClose.Source = new BitmapImage(new Uri("Resource/Image/Main/Focus/close.png", UriKind.Relative));
        }
        private void btnClose_MouseLeave(object sender, MouseEventArgs e)
        {
            this.imgClose.Source = new BitmapImage(new Uri("Resource/Image/Main/close.png", UriKind.Relative));
        }
        private void btnFunction_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover image is applied only while the button is unselected ("0"), so a selected
            // button keeps its Click image.
            if (this.btnFunction.Tag.Equals("0"))
                this.imgHouse.Source = new BitmapImage(new Uri("Resource/Image/Main/Focus/house.png", UriKind.Relative));
        }
        private void btnFunction_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.btnFunction.Tag.Equals("0"))
                this.imgHouse.Source = new BitmapImage(new Uri("Resource/Image/Main/house.png", UriKind.Relative));
        }
        private void btnFeedback_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.btnFeedback.Tag.Equals("0"))
                this.imgFeedback.Source = new BitmapImage(new Uri("Resource/Image/Main/Focus/feedback.png", UriKind.Relative));
        }
        private void btnTool_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.btnTool.Tag.Equals("0"))
                this.imgTool.Source = new BitmapImage(new Uri("Resource/Image/Main/Focus/tool.png", UriKind.Relative));
        }
        private void btnCamera_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.btnCamera.Tag.Equals("0"))
                this.imgCamera.Source = new BitmapImage(new Uri("Resource/Image/Main/Focus/camera.png", UriKind.Relative));
        }
        private void btnPhone_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.btnPhone.Tag.Equals("0"))
                this.imgPhone.Source = new BitmapImage(new Uri("Resource/Image/Main/Focus/phone.png", UriKind.Relative));
        }
        private void btnUser_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.btnUser.Tag.Equals("0"))
                this.imgUser.Source = new BitmapImage(new Uri("Resource/Image/Main/Focus/user.png", UriKind.Relative));
        }
        private void btnFeedback_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.btnFeedback.Tag.Equals("0"))
                this.imgFeedback.Source = new BitmapImage(new Uri("Resource/Image/Main/feedback.png", UriKind.Relative));
        }
        private void btnTool_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.btnTool.Tag.Equals("0"))
                this.imgTool.Source = new BitmapImage(new Uri("Resource/Image/Main/tool.png", UriKind.Relative));
        }
        private void btnCamera_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.btnCamera.Tag.Equals("0"))
                this.imgCamera.Source = new BitmapImage(new Uri("Resource/Image/Main/camera.png", UriKind.Relative));
        }
        private void btnPhone_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.btnPhone.Tag.Equals("0"))
                this.imgPhone.Source = new BitmapImage(new Uri("Resource/Image/Main/phone.png", UriKind.Relative));
        }
        private void btnUser_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.btnUser.Tag.Equals("0"))
                this.imgUser.Source = new BitmapImage(new Uri("Resource/Image/Main/user.png", UriKind.Relative));
        }
        private void btnUser_Click(object sender, RoutedEventArgs e)
        {
            // Uses the btnUser field rather than sender, and refreshes the user page's figures
            // only when this click opened it.
            this.frameRight.Navigate(_userPage);

            Button btn = this.btnUser;
            ChangeRightButton(this.btnUser);
            if (btn.Tag.Equals("1")) { imgUser.Source = new BitmapImage(new Uri("Resource/Image/Main/Click/user.png", UriKind.Relative)); _userPage.RefreshFigures(); }

        }
        private void btnPhone_Click(object sender, RoutedEventArgs e)
        {
            this.frameRight.Navigate(_phonePage);
            // sender must be one of the right-hand Buttons; any other sender leaves btn null and
            // the Tag check fails.
            Button btn = sender as Button;
            ChangeRightButton(btn);
            if (btn.Tag.Equals("1")) imgPhone.Source = new BitmapImage(new Uri("Resource/Image/Main/Click/phone.png", UriKind.Relative));
        }
        private void btnCamera_Click(object sender, RoutedEventArgs e)
        {
            CameraClick(sender);
        }
        /// <summary>
        /// Public so other code can open or close the camera page, but it has the same rule: sender
        /// must be the camera Button, whose Tag drives the toggle.
        /// </summary>
        public void CameraClick(object sender)
        {
            this.frameRight.Navigate(_cameraPage);
            Button btn = sender as Button;
            ChangeRightButton(btn);
            if (btn.Tag.Equals("1")) imgCamera.Source = new BitmapImage(new Uri("Resource/Image/Main/Click/camera.png", UriKind.Relative));


        }
        private void btnTool_Click(object sender, RoutedEventArgs e)
        {
            this.frameRight.Navigate(_toolsPage);
            Button btn = sender as Button;
            ChangeRightButton(btn);
            if (btn.Tag.Equals("1")) imgTool.Source = new BitmapImage(new Uri("Resource/Image/Main/Click/tool.png", UriKind.Relative));
        }
        private void btnFeedback_Click(object sender, RoutedEventArgs e)
        {
            this.frameRight.Navigate(_feedbackPage);
            Button btn = sender as Button;
            ChangeRightButton(btn);
            if (btn.Tag.Equals("1")) imgFeedback.Source = new BitmapImage(new Uri("Resource/Image/Main/Click/feedback.png", UriKind.Relative));
        }
        public void CloseRightButton()
        {
            // Looks for the right-hand button currently marked "1" and toggles it off, which also
            // hides the right frame.
            Button btn = this.GetChildObjects<Button>(this.btnUser.Parent, typeof(Button)).Where(o => o.Tag.Equals("1")).FirstOrDefault() as Button;
            if (btn != null)
                ChangeRightButton(btn);
        }
        /// <summary>
        /// Toggles the right frame. With a button at "1", clicking it hides the frame and sets it
        /// to "0". With a button at "0", clicking it shows the frame, sets it to "1" and sets every
        /// other Button under btnUser's parent to "0".
        /// </summary>
        private void ChangeRightButton(Button btn)
        {
            if (btn.Tag.Equals("1"))
            {
                IsShowRightFrame = false;
                btn.Tag = "0";
            }
            else
            {
                IsShowRightFrame = true;
                btn.Tag = "1";
                List<Button> btns = this.GetChildObjects<Button>(this.btnUser.Parent, typeof(Button));
                if (btns.Contains(btn))
                    btns.Remove(btn);
                foreach (var b in btns)
                {
                    b.Tag = "0";
                }
            }
            // All five right-hand icons are reset to their plain images, including the clicked
            // one; each caller then sets the Click image when the Tag is "1".
            this.imgFeedback.Source = new BitmapImage(new Uri("Resource/Image/Main/feedback.png", UriKind.Relative));
            this.imgTool.Source = new BitmapImage(new Uri("Resource/Image/Main/tool.png", UriKind.Relative));
            this.imgPhone.Source = new BitmapImage(new Uri("Resource/Image/Main/phone.png", UriKind.Relative));
            this.imgUser.Source = new BitmapImage(new Uri("Resource/Image/Main/user.png", UriKind.Relative));
            this.imgCamera.Source = new BitmapImage(new Uri("Resource/Image/Main/camera.png", UriKind.Relative));
        }
        /// <summary>
        /// Walks the visual tree below obj depth first, adding each match before its own
        /// descendants; obj itself is never checked.
        /// </summary>
        public List<T> GetChildObjects<T>(DependencyObject obj, Type typename) where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> childList = new List<T>();

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                // The runtime type must equal typename exactly, so subclasses of T pass the is
                // check but are still skipped.
                if (child is T && ((T)child).GetType() == typename)
                {
                    childList.Add((T)child);
                }
                childList.AddRange(GetChildObjects<T>(child, typename));
            }
            return childList;
        }
        /// <summary>
        /// Always navigates the left frame to the function page, then toggles it with the same
        /// "1"/"0" Tag rule as the right-hand buttons.
        /// </summary>
        private void btnFunction_Click(object sender, RoutedEventArgs e)
        {
            frameLeft.Navigate(_functionPage);
            if (btnFunction.Tag.Equals("1"))
            {
                IsShowLeftFrame = false;
                btnFunction.Tag = "0";
                imgHouse.Source = new BitmapImage(new Uri("Resource/Image/Main/house.png", UriKind.Relative));
            }
            else
            {
                IsShowLeftFrame = true;
                btnFunction.Tag = "1";
                imgHouse.Source = new BitmapImage(new Uri("Resource/Image/Main/Click/house.png", UriKind.Relative));
                // Opening the left panel also makes the middle frame visible; closing it leaves
                // the middle frame as it is.
                this.frameMiddle.Visibility = Visibility.Visible;
            }
            // The right frame is hidden on every click, but the right-hand buttons' Tags are left
            // unchanged.
            if (IsShowRightFrame) IsShowRightFrame = false;
        }
        private void win_SourceInitialized(object sender, EventArgs e)
        {
            var handle = new WindowInteropHelper(this).Handle;
            // The hook needs a window handle, which exists from SourceInitialized on, before the
            // window is first shown.
            HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WindowProc));
        }
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // 0x0024 is WM_GETMINMAXINFO, which Windows sends to ask for the window's
                // maximized size and position and its tracking limits.
                case 0x0024:
                    WmGetMinMaxInfo(hwnd, lParam);
                    handled = true;
                    break;
            }
            // Other messages return zero with handled left false, so normal processing continues.
            return (IntPtr)0;
        }
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            // A taskbar 60 pixels wide on the left of a 1920 by 1080 monitor gives a work area of
            // (60,0,1920,1080), so the maximized position becomes (60,0) and the size 1860 by
            // 1080.
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }
            // Writes the structure back into the memory Windows passed, and it is written back
            // even when no monitor was found, in which case the values are unchanged.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
        /// <summary>
        /// Shows a resource message in a box with a fixed caption.
        /// </summary>
        private void test_Click(object sender, RoutedEventArgs e)
        {
            MyMessageBox.Show(this.FindResource("checkUpgradeTip5") as string, "提示");
        }
        /// <summary>
        /// Raised only by the Ctrl+Alt+Shift+S and Ctrl+Alt+V shortcuts in Window_KeyDown; nothing
        /// is raised when there are no subscribers.
        /// </summary>
        public event Action CopyDataSpeed_S;
        public event Action Tool_V;
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Reads the live keyboard state rather than e.Key, so the shortcut fires on any key
            // press while the combination is held; the else-if order makes L win over F, C,
            // Shift+S and V when several are down.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    if (Keyboard.IsKeyDown(Key.L))
                    {
                        // Ctrl+Alt+L opens the log file in Notepad, and Ctrl+Alt+F opens Explorer
                        // at the current working directory.
                        System.Diagnostics.Process.Start("notepad.exe", Log.LogPath);
                    }
                    else if (Keyboard.IsKeyDown(Key.F))
                    {
                        System.Diagnostics.Process.Start("explorer.exe", Directory.GetCurrentDirectory());
                    }
                    else if (Keyboard.IsKeyDown(Key.C))
                    {
                        // Ctrl+Alt+C shows a new camera setting page in the middle frame each
                        // time, unlike the cached right-hand pages.
                        CameraSettingPage cameraSettingPage = new CameraSettingPage();
                        MiddleFrame.NavigationService.Navigate(cameraSettingPage);
                        MiddleFrame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
                    }
                    else if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && Keyboard.IsKeyDown(Key.S))
                    {
                        if (CopyDataSpeed_S != null)
                            CopyDataSpeed_S();
                    }
                    else if (Keyboard.IsKeyDown(Key.V))
                    {
                        if (Tool_V != null)
                            Tool_V();
                    }
                    // Returns after any Ctrl+Alt press without marking the event handled.
                    return;
                }
            }

        }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on this grid toggles maximize, and the event is marked handled so it
            // goes no further.
            if (e.ClickCount == 2)
            {
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
                e.Handled = true;
            }

        }
        private void btnProjectManage_Click(object sender, RoutedEventArgs e)
        {
            // The project manager needs its database file at ProjectManageDataContext.path;
            // without it the user gets a message and nothing opens, and otherwise a new page is
            // shown in the middle frame.
            if (!File.Exists(ProjectManageDataContext.path))
            {
                MyMessageBox.Show("数据库不存在，无法使用该功能", "提示");
                return;
            }
            MiddleFrame.Navigate(new UI.LeftFrame.ProjectManagement.ProjectManageMainPage());
        }
    }
}
