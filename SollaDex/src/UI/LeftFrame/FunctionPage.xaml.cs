/*
 * Left-hand menu page that switches Main's middle frame between the survey planning map, the earth
 * map, data management, project management and the PPK web page, and highlights the chosen menu
 * button. Every menu handler with a body first refuses to act while Main.Instance.IsWorking is
 * true, then navigates, hides the frame's navigation bar and updates the highlight; most handlers
 * also call Main.Instance.CloseRightButton. The upload handler logs the current user in to the
 * remote project service, creates local database records on a first login, and builds an APIHelper
 * before opening project management. A logout event from the user page clears the frame and sets
 * IsUserOut, so the next upload click logs in again. The constructor hides menu groups according
 * to Config.VersionLine and Config.Language.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using SollaDex.GIS.UI;
using SollaDex.UI.LeftFrame.Control;
using SollaDex.UI.LeftFrame.DataManagement;
using SollaDex.UI.LeftFrame.Mivalia;
using SollaDex.MivaLia.API;
using SollaDex.MivaLia.Project;
using SollaDex.UserManagement;
using SollaDex.Common.QXData;
using SollaDex.UI.Control;
using SollaDex.UI.RightFrame;

namespace SollaDex.UI.LeftFrame
{
    /// <summary>
    /// FunctionPage.xaml 的交互逻辑
    /// </summary>
    public partial class FunctionPage : Page
    {
        /// <summary>
        /// Currently highlighted menu button; null until the first click, so ChangeedSelectedBtn
        /// has no previous button to reset on that first call.
        /// </summary>
        private lblButton selectedBtn;
        /// <summary>
        /// Reads DeviceManager.Device on every access, so callers always get the current device
        /// object rather than one captured when the page was built.
        /// </summary>
        public static Device.IDevice Device
        {
            get
            {
                return SollaDex.Device.DeviceManager.Device;
            }
        }
        /// <summary>
        /// Set by the constructor, so it points at the most recently constructed page and is null
        /// before any is built.
        /// </summary>
        public static FunctionPage Instance
        {
            get;
            private set;
        }
        /// <summary>
        /// Public access to the data management page, which lblData_Copy_MouseDown creates lazily;
        /// assigning a page here changes which instance that handler shows.
        /// </summary>
        public DataManagementPage DataManagementPage { get => _dataManagementPage; set => _dataManagementPage = value; }
        private DataManagementPage _dataManagementPage { get; set; }
        /// <summary>
        /// Main.MiddleFrame is the target of every navigation in this page.
        /// </summary>
        private Frame Frame
        {
            get
            {
                return Main.MiddleFrame;
            }
        }

        /// <summary>
        /// Fetched from Main.Instance on each access, so navigation shows Main's existing planning
        /// page instead of creating a new one.
        /// </summary>
        private SurveyAreaPlanning map
        {
            get
            {
                return Main.Instance.surveyAreaPlanning;
            }
        }

        /// <summary>
        /// Like map, this is Main's own earth map page, fetched on each access.
        /// </summary>
        private EarthMapPage routeMap
        {
            get
            {
                return Main.Instance.earthMapPage;
            }
        }
        /// <summary>
        /// Created together with this page and reused, so every visit shows the same project
        /// management instance.
        /// </summary>
        private ProjectManagementPage _projectManagementPage { get; set; } = new ProjectManagementPage();
        private DataPPKPage _dataPPKPage { get; set; } = new DataPPKPage();

        /// <summary>
        /// Set by UserOutEvent and cleared after a full login in lblQX_Upload_MouseDown; while
        /// true, the upload handler skips its shortcut for an existing APIHelper.Instance and logs
        /// in again.
        /// </summary>
        private bool IsUserOut = false;
        public FunctionPage()
        {
            InitializeComponent();
            Instance = this;
            // Main.Instance and its _userPage must already exist when this page is constructed, or
            // this subscription throws.
            Main.Instance._userPage.UserOutAction += new Action(this.UserOutEvent);
            // These checks are independent and can overlap; for example, English on any version
            // line hides both gdQX and borderEarthMap.
            if (Config.VersionLine == "BRIREREL" || Config.VersionLine == "Common" || Config.Language == SollaDex.Language.English)
            {
                this.gdQX.Visibility = Visibility.Collapsed;

            }
            if (Config.VersionLine == "Mivalia")
            {
                lblQX_Upload.Visibility = Visibility.Collapsed;
            }
            if (Config.Language == SollaDex.Language.English || Config.Language == SollaDex.Language.Chinese)
            {
                borderEarthMap.Visibility = Visibility.Collapsed;
            }
            if (Config.VersionLine == "TTA" || Config.VersionLine == "ATL")
            {
                this.gdQX.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads the device state once per call: the four data buttons are enabled only in the
        /// Connected state and disabled in every other state, so callers must call this again after
        /// the state changes.
        /// </summary>
        public void ControlStateRefresh()
        {
            if (SollaDex.Device.DeviceManager.Device.State == SollaDex.Device.DeviceState.Connected)
            {
                this.lblData_Copy.IsEnabled = true;
                this.lblData_Check.IsEnabled = true;
                this.lblData_Calc.IsEnabled = true;
                this.lblData_reduction.IsEnabled = true;
            }
            else
            {
                this.lblData_Copy.IsEnabled = false;
                this.lblData_Check.IsEnabled = false;
                this.lblData_Calc.IsEnabled = false;
                this.lblData_reduction.IsEnabled = false;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Restores the unselected colours on the previous button and applies the highlight to the
        /// new one; passing the button that is already selected resets it and then highlights it
        /// again, so it stays selected.
        /// </summary>
        private void ChangeedSelectedBtn(lblButton btn)
        {
            if (selectedBtn != null)
            {
                selectedBtn.lbl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#27272d"));
                selectedBtn.lbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9899a0"));
                selectedBtn.IsSelected = false;
            }
            btn.lbl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5b5b67"));
            btn.lbl.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffffff"));
            selectedBtn = btn;
            selectedBtn.IsSelected = true;
        }
        #region 菜单按钮事件
        /// <summary>
        /// 航线规划
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblPlan_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // While a copy is running, the click only shows a message and leaves the current page
            // and highlight unchanged.
            if (Main.Instance.IsWorking)
            {
                MyMessageBox.Show("数据拷贝中", "提示");
                return;
            }
            Frame.NavigationService.Navigate(this.map);
            Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;

            Main.Instance.CloseRightButton();
            // The handler must be attached to a lblButton, or this cast throws
            // InvalidCastException.
            ChangeedSelectedBtn((lblButton)sender);
        }

        /// <summary>
        /// 二维地图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblRoute_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Main.Instance.IsWorking)
            {
                MyMessageBox.Show("数据拷贝中", "提示");
                return;
            }
            Frame.NavigationService.Navigate(this.routeMap);
            Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;

            Main.Instance.CloseRightButton();
            ChangeedSelectedBtn((lblButton)sender);
        }

        /// <summary>
        /// 无人机数据管理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblData_Copy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Main.Instance.IsWorking)
            {
                MyMessageBox.Show("数据拷贝中", "提示");
                return;
            }


            // The page is created on the first click and reused afterwards, unless another page
            // was assigned through DataManagementPage first.
            if (_dataManagementPage == null)
            {
                _dataManagementPage = new DataManagementPage();
            }

            Frame.NavigationService.Navigate(_dataManagementPage);
            Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;

            Main.Instance.CloseRightButton();
            // After navigating, this also fires Main's camera button click so the right-hand side
            // matches the data view.
            Main.Instance.CameraClick(Main.Instance.btnCamera);
            ChangeedSelectedBtn((lblButton)sender);
        }

        private void lblData_reduction_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void lblData_Image_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void lblData_Check_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void lblData_Calc_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 数据上传
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblQX_Upload_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Main.Instance.IsWorking)
            {
                MyMessageBox.Show("数据拷贝中", "提示");
                return;
            }

            //判断是否登录
            if (SollaDex.MivaLia.API.APIHelper.Instance != null && !IsUserOut)
            {
                Frame.NavigationService.Navigate(_projectManagementPage);
                Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
                return;
            }
            //判断是否登录
            if (!Config.UserLogin)
            {
                MyMessageBox.Show("请登录赛尔账号", "提示");
                return;
            }
            //构造登录真迅数据
            QXUserPost user = new QXUserPost();
            user.loginName = UserPage.LoginUser.UserName;
            CookieContainer myCookieContainer;
            // Besides the account data, the call outputs the cookie container that is later passed
            // to APIHelper; a null result is reported as a network error.
            QXUserGet qxUser = SollaDex.MivaLia.API.APIHelper.GetQxUser(user, out myCookieContainer);
            if (qxUser == null)
            {
                MyMessageBox.Show("网络错误", "提示");
                return;
            }
            // Any response code other than 200 is logged and shown with the server's message, and
            // nothing is stored.
            if (!qxUser.code.Equals(200))
            {
                Log.Error("登录错误,错误信息：" + qxUser.msg);
                MyMessageBox.Show("登录错误,错误信息：" + qxUser.msg, "提示");
                return;
            }
            QXUserGet.QXInfo temp = (qxUser as QXUserGet).data;
            // Local records are created only the first time this login name and remote sub-user id
            // pair is seen; later logins reuse them.
            if (!QXDBHelper.IsExistUsers(user.loginName, temp.subUserId))
            {
                QXUsersEntity qXUsersEntity = new QXUsersEntity
                {
                    loginName = user.loginName,
                    subUserId = temp.subUserId,
                    subUserName = temp.subUserName,
                    subUserSuffix = temp.subUserSuffix,
                    subMobile = user.subMobile,
                    subRealName = user.subRealName,
                    subIdNumber = user.subIdNumber,
                    subDesc = user.subDesc,
                    subExpiredTime = DateTime.Now,
                    CreateTime = DateTime.Now
                };
                ShareUsersEntity shareUsersEntity = new ShareUsersEntity
                {
                    UserName = UserPage.LoginUser.UserName,
                    PasswordHash = UserPage.LoginUser.PasswordHash,
                    CreateTime = DateTime.Now
                };
                UsersEntity usersEntity = new UsersEntity
                {
                    ShareUserName = UserPage.LoginUser.UserName,
                    QXUserID = temp.subUserId
                };
                FiguresEntity figuresEntity = new FiguresEntity
                {
                    QXUserId = temp.subUserId,
                    Modify = 0,
                    Total = 0,
                    Note = "新建",  // 新建  修改
                    CreateTime = DateTime.Now,
                    ModifyTime = DateTime.Now
                };
                // The && chain runs the four inserts in order and stops at the first one that
                // fails; the handler then returns before APIHelper is built, and this code does
                // not undo inserts that already succeeded.
                if (!(QXDBHelper.InsertUsers(usersEntity) && QXDBHelper.InsertQXUsers(qXUsersEntity)
                    && QXDBHelper.InsertShareUsers(shareUsersEntity) && QXDBHelper.InserFigures(figuresEntity)))
                {
                    Log.Error("插入用户数据失败");
                    MyMessageBox.Show("新建用户数据失败", "提示");
                    return;
                }

            }
            //创建真迅静态API地址
            APIHelper aPIHelper = new APIHelper(temp.token, myCookieContainer);

            Frame.NavigationService.Navigate(_projectManagementPage);
            Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;

            Main.Instance.CloseRightButton();
            // Clearing the flag lets later clicks use the shortcut at the top of this handler.
            IsUserOut = false;
            ChangeedSelectedBtn((lblButton)sender);
        }

        private void lblQX_PPK_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Main.Instance.IsWorking)
            {
                MyMessageBox.Show("数据拷贝中", "提示");
                return;
            }

            Frame.NavigationService.Navigate(_dataPPKPage);
            Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;

            Main.Instance.CloseRightButton();
            ChangeedSelectedBtn((lblButton)sender);
        }

        private void UserOutEvent()
        {
            // Navigating to null empties the middle frame, so no page from the logged-out session
            // stays visible.
            Frame.NavigationService.Navigate(null);
            Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
            IsUserOut = true;
        }
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
