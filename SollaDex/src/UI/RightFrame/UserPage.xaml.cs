/*
 * Drives an account page with four panels: user info, login, registration and password reset. Each
 * panel is shown by a bool property (IsShowUser, IsShowLogin, IsShowRegister, IsShowForgot).
 * Setting one of them to true calls ShowButtonManagement, which uses reflection to set whichever
 * of the others are true to false, so only one panel is visible at a time. Login checks the
 * phone-number and password formats, asks ShareDBHelper to authenticate, stores the credentials
 * through LoginHelper and sets the static LoginUser. Registration and reset both require an SMS
 * code, which is remembered together with the number it was sent to and checked when the form is
 * confirmed.
 */
using SollaDex.Common;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.Mivalia;
using SollaDex.UserManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace SollaDex.UI.RightFrame
{
    /// <summary>
    /// UserPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserPage : BasePage
    {
        private string _userName;
        /// <summary>
        /// The setter hides the box's placeholder text once a non-empty name is set. Setting an
        /// empty value does not show the placeholder again.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                if (!string.IsNullOrEmpty(_userName))
                {
                    this.txtLogin_User.txtShow.Visibility = Visibility.Hidden;
                }

            }
        }
        private string _passWord;
        public string PassWord
        {
            get { return _passWord; }
            set
            {
                _passWord = value;
                if (!string.IsNullOrEmpty(_passWord))
                {
                    this.txtLogin_PW.txtShow.Visibility = Visibility.Hidden;
                }

            }
        }
        private Frame Frame
        {
            get
            {
                return Main.MiddleFrame;
            }
        }

        /// <summary>
        /// This is static, so every UserPage instance shares it. Only a successful login assigns
        /// it.
        /// </summary>
        private static LoginUser _loginUser;
        public static LoginUser LoginUser
        {
            get { return _loginUser; }
            set { _loginUser = value; }
        }

        private bool _isLogin;
        public bool IsLogin
        {
            get { return _isLogin; }
            set
            {
                // Each change is also copied into Config.UserLogin.
                _isLogin = value;
                Config.UserLogin = _isLogin;
            }
        }
        LoginHelper LoginHelper;

        public UserPage()
        {
            InitializeComponent();

            this.txtRegister_Captcha.btnCaptcha.Click += BtnRegister_Captcha_Click;
            this.txtForgot_Captcha.btnCaptcha.Click += BtnForgot_Captcha_Click;

            if (Config.Language == SollaDex.Language.Chinese)
            {
                gdPolicy.Visibility = Visibility.Visible;
            }
            else
            {
                gdPolicy.Visibility = Visibility.Hidden;
            }

            // This runs before Loaded. The other three panel flags are still false at this point,
            // so ShowButtonManagement changes nothing.
            this.IsShowLogin = true;
        }


        private void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
        }

        /// <summary>
        /// Runs on every Loaded event and builds a new LoginHelper each time. The saved user name
        /// is always filled in, but the password and the save check box are only restored when the
        /// saved state says to keep them.
        /// </summary>
        private void Init()
        {
            LoginHelper = new LoginHelper();

            this.UserName = LoginHelper.User;
            this.txtLogin_User.Text = this.UserName;

            if (LoginHelper.IsSave)
            {
                this.chkIsSave.IsChecked = true;

                this.PassWord = LoginHelper.PW;
                this.txtLogin_PW.Text = this.PassWord;
            }
        }

        private void btnRecharge_Click(object sender, RoutedEventArgs e)
        {
            RechargePage rechargePage = new RechargePage();
            this.Frame.NavigationService.Navigate(rechargePage);
            this.Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
        }

        private bool _isShowUser;
        public bool IsShowUser
        {
            get { return _isShowUser; }
            set
            {
                _isShowUser = value;
                // Showing the user panel fills in the current UserName and hides gdPolicy, which
                // the constructor may have made visible for Chinese.
                if (_isShowUser)
                {
                    gdUser.Visibility = System.Windows.Visibility.Visible;

                    ShowButtonManagement("IsShowUser");
                    txtUser.Content = this.UserName;
                    txtTitle.Text = this.FindResource("UserInfo").ToString();
                    gdPolicy.Visibility = Visibility.Hidden;
                }
                else
                {
                    gdUser.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        public Action UserOutAction;
        private void btnLogout_OK_Click(object sender, RoutedEventArgs e)
        {
            // The user is switched back to the login panel, and UserOutAction runs only if
            // something has subscribed to it.
            this.IsLogin = false;

            if (!this.IsShowLogin)
            {
                this.IsShowLogin = !this.IsShowLogin;
            }

            UserOutAction?.Invoke();
        }

        public void RefreshFigures()
        {
            // This does nothing unless the user is logged in and the user panel is showing.
            // gdQXUser is only made visible when SelectFigures returns true, but lblQX always
            // receives whatever value came back through fig.
            if (IsLogin && IsShowUser)
            {
                double fig = 0;
                if ((QXDBHelper.SelectFigures(this.UserName, out fig)))
                {
                    this.gdQXUser.Visibility = Visibility.Visible;

                }
                this.lblQX.Content = fig;
            }
        }

        private bool _isShowLogin;

        public bool IsShowLogin
        {
            get { return _isShowLogin; }
            set
            {
                _isShowLogin = value;
                // Only the true branch updates the title and hides the other panels. Setting the
                // flag to false just hides gdLogin.
                if (_isShowLogin)
                {
                    this.gdLogin.Visibility = System.Windows.Visibility.Visible;

                    txtTitle.Text = this.FindResource("LoginInfo").ToString();
                    this.ShowButtonManagement("IsShowLogin");

                }
                else
                {
                    this.gdLogin.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }
        private void btnLogin_Login_Click(object sender, RoutedEventArgs e)
        {
            this.UserName = this.txtLogin_User.Text;
            this.PassWord = this.txtLogin_PW.Text;
            // Format checks come first, so a badly formed name or password never reaches
            // ShareDBHelper. On a failed login, res holds the message that is shown.
            if (!this.CheckMobile(this.UserName) || !this.CheckPW(this.PassWord))
            {
                return;
            }

            string res = "";
            if (ShareDBHelper.LoginUser(this.UserName, this.PassWord, out res))
            {
                // The credentials are written through LoginHelper together with the check-box
                // state, which Init reads back on the next load.
                this.LoginHelper.SaveFile(this.UserName, this.PassWord, (bool)this.chkIsSave.IsChecked);

                _loginUser = new LoginUser()
                {
                    UserName = this.UserName,
                    Password = this.PassWord
                };
                this.IsLogin = true;
                this.IsShowUser = true;

                // After a successful login every input box on all three forms is reset.
                this.InitTxtBox();

                double fig = 0;
                if ((QXDBHelper.SelectFigures(this.UserName, out fig)))
                {
                    this.gdQXUser.Visibility = Visibility.Visible;

                }
                this.lblQX.Content = fig;
            }
            else
            {
                MyMessageBox.Show(res, "提示");
            }
        }


        private bool _isShowRegister;
        public bool IsShowRegister
        {
            get { return _isShowRegister; }
            set
            {
                _isShowRegister = value;
                if (_isShowRegister)
                {
                    this.gdRegister.Visibility = System.Windows.Visibility.Visible;

                    this.txtTitle.Text = this.FindResource("RegisterInfo").ToString();
                    this.ShowButtonManagement("IsShowRegister");

                }
                else
                {
                    this.gdRegister.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsShowRegister)
            {
                this.IsShowRegister = !this.IsShowRegister;
            }
        }

        private void btnRegister_OK_Click(object sender, RoutedEventArgs e)
        {
            string User = this.txtRegister_User.Text;
            string PW = this.txtRegister_PW.Text;
            string PWAgain = this.txtRegister_PWAgain.Text;
            string Captcha = this.txtRegister_Captcha.Text;

            // The checks run in this order: format, matching passwords, SMS code, then whether the
            // name is taken. The first one that fails shows a message and stops the method.
            if (!this.CheckMobile(User) || !this.CheckPW(PW) || !this.CheckPW(PWAgain))
            {
                return;
            }
            if (PW != PWAgain)
            {
                MyMessageBox.Show("两次输入的密码不一致", "提示");
                return;
            }
            // Both the code and the number it was sent to must match. _RegCaptcha is null until a
            // code has been sent, so the check fails until one has been requested.
            if (this._RegCaptcha != Captcha || this._RegCaptchaUser != User)
            {
                MyMessageBox.Show("验证码不一致", "提示");
                return;
            }


            if (ShareDBHelper.CheckUser(User))
            {
                MyMessageBox.Show("用户名已存在", "提示");
                return;
            }

            if (ShareDBHelper.RegisterUser(User, PW))
            {
                MyMessageBox.Show("创建成功", "提示");

                this.InitTxtBox();
                // Passing null arguments reuses the click handler to show the user panel when
                // logged in, or the login panel otherwise.
                this.btnLogin_Click(null, null);

            }
            else
            {
                MyMessageBox.Show("创建失败", "提示");
            }
        }

        private string _RegCaptcha;
        private string _RegCaptchaUser;
        /// <summary>
        /// The code is only stored, together with the number it was sent to, when ReceiveCAPTCHA
        /// reports success. The same status text is shown on both success and failure.
        /// </summary>
        private void BtnRegister_Captcha_Click(object sender, RoutedEventArgs e)
        {
            string User = this.txtRegister_User.Text;
            if (!this.CheckMobile(User))
            {
                return;
            }

            MessageHelper messageHelper = new MessageHelper();
            string statusCode = "";
            string captcha = "";
            if (MessageHelper.ReceiveCAPTCHA(MessageHelper.SendTemplateSMS(User, out captcha), ref statusCode))
            {
                this.txtRegister_Captcha.SendCaptcha();

                MyMessageBox.Show(statusCode, "提示");

                this._RegCaptcha = captcha;
                this._RegCaptchaUser = User;
            }
            else
            {
                MyMessageBox.Show("发送失败，错误码：" + statusCode, "提示");
            }
        }



        //忘记密码——————————————————开始
        private bool _isShowForgot;
        public bool IsShowForgot
        {
            get { return _isShowForgot; }
            set
            {
                _isShowForgot = value;
                // The lblForgot link changes colour depending on whether its panel is open.
                if (_isShowForgot)
                {
                    this.gdForgot.Visibility = System.Windows.Visibility.Visible;

                    this.txtTitle.Text = this.FindResource("ForgotPW").ToString();
                    this.lblForgot.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4F4F4F"));
                    this.ShowButtonManagement("IsShowForgot");

                }
                else
                {
                    this.lblForgot.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E90FF"));
                    this.gdForgot.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }
        private void lblForgot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsShowForgot)
            {
                this.IsShowForgot = !this.IsShowForgot;
            }
        }

        private void btnForgot_OK_Click(object sender, RoutedEventArgs e)
        {
            string User = this.txtForgot_User.Text;
            string PW = this.txtForgot_PW.Text;
            string PWAgain = this.txtForgot_PWAgain.Text;
            string Captcha = this.txtForgot_Captcha.Text;
            if (!this.CheckMobile(User) || !this.CheckPW(PW) || !this.CheckPW(PWAgain))
            {
                return;
            }
            if (PW != PWAgain)
            {
                MyMessageBox.Show("两次输入的密码不一致", "提示");
                return;
            }
            // This applies the same rule as registration: the code and the number must match the
            // last code that was sent successfully.
            if (_FogCaptcha != Captcha || _FogCaptchaUser != User)
            {
                MyMessageBox.Show("验证码不一致", "提示");
                return;
            }


            // Unlike registration, the reset requires the user to exist already.
            if (!ShareDBHelper.CheckUser(User))
            {
                MyMessageBox.Show("用户名不存在", "提示");

                return;
            }

            if (ShareDBHelper.ModifiyPW(User, PW))
            {
                // Clearing the stored code means another reset needs a freshly sent code.
                this._FogCaptcha = null;
                MyMessageBox.Show("重置成功", "提示");

                this.InitTxtBox();
                this.btnLogin_Click(null, null);
            }
            else
            {
                MyMessageBox.Show("重置失败", "提示");
            }
        }

        private string _FogCaptcha;
        private string _FogCaptchaUser;
        private void BtnForgot_Captcha_Click(object sender, RoutedEventArgs e)
        {
            string User = this.txtForgot_User.Text;
            if (!this.CheckMobile(User))
            {
                return;
            }

            MessageHelper messageHelper = new MessageHelper();
            string statusCode = "";
            string captcha = "";
            if (MessageHelper.ReceiveCAPTCHA(MessageHelper.SendTemplateSMS(User, out captcha), ref statusCode))
            {
                this.txtForgot_Captcha.SendCaptcha();

                MyMessageBox.Show(statusCode, "提示");

                this._FogCaptcha = captcha;
                this._FogCaptchaUser = User;
            }
            else
            {
                MyMessageBox.Show("发送失败，错误码：" + statusCode, "提示");
            }
        }
        //忘记密码————————————————————结束


        private void InitTxtBox()
        {
            // Calls Init on all ten input boxes across the login, register and reset forms.
            this.txtLogin_User.Init();
            this.txtLogin_PW.Init();

            this.txtRegister_User.Init();
            this.txtRegister_PW.Init();
            this.txtRegister_PWAgain.Init();
            this.txtRegister_Captcha.Init();

            this.txtForgot_User.Init();
            this.txtForgot_PW.Init();
            this.txtForgot_PWAgain.Init();
            this.txtForgot_Captcha.Init();
        }


        //检查手机号码
        private bool CheckMobile(string UserName)
        {
            // A blank value gets its own prompt before the format check runs.
            if (string.IsNullOrWhiteSpace(UserName))
            {
                MyMessageBox.Show(Config.Language == SollaDex.Language.Chinese ? "请输入手机号码" : "Please enter your mobile phone number", "提示");
                return false;
            }


            // Accepts exactly 11 digits that start with 1 followed by a digit from 3 to 9. For
            // example, 13812345678 passes and 12812345678 fails.
            Regex regex_num = new Regex("^1[3456789]\\d{9}$");
            if (!regex_num.IsMatch(UserName))
            {
                MyMessageBox.Show(Config.Language == SollaDex.Language.Chinese ? "手机号码格式不正确" : "The format of the mobile phone number is incorrect", "提示");
                return false;
            }

            return true;
        }

        //检查密码
        private bool CheckPW(string PassWord)
        {
            if (string.IsNullOrWhiteSpace(PassWord))
            {
                MyMessageBox.Show(Config.Language == SollaDex.Language.Chinese ? "请输入密码" : "Please enter your passwork", "提示");
                return false;
            }


            // Accepts 6 to 10 ASCII letters or digits. For example, abc123 passes, while abc12
            // (too short) and abc_123 (underscore) fail.
            Regex regex_num = new Regex("^[a-zA-Z0-9]{6,10}$");
            if (!regex_num.IsMatch(PassWord))
            {
                MyMessageBox.Show("密码应该由英文字母或者数字组成,长度在6-10位之间", "提示");
                return false;
            }

            return true;
        }

        private List<string> __btnShowList;
        /// <summary>
        /// The names must match the public bool properties exactly, because ShowButtonManagement
        /// looks them up by name. A new panel needs both an entry here and a matching property.
        /// </summary>
        public List<string> BtnShowList
        {
            get
            {
                if (__btnShowList == null)
                {
                    __btnShowList = new List<string>()
                    {
                        "IsShowUser","IsShowLogin","IsShowRegister","IsShowForgot"
                    };
                }
                return __btnShowList;
            }
        }
        //取BtnShowList中除去该字段的剩余字段
        public void ShowButtonManagement(string isShow)
        {
            // For example, "IsShowRegister" leaves IsShowUser, IsShowLogin and IsShowForgot, and
            // any of them that is true is set to false. Only false is written, and the false
            // branch of each setter never calls this method, so there is no recursion.
            var btnShowList_new = BtnShowList.Where(o => !o.Equals(isShow)).ToList();
            foreach (var item in btnShowList_new)
            {
                PropertyInfo prop = this.GetType().GetProperty(item);
                bool value = (bool)prop.GetValue(this, null);
                if (value)
                {
                    bool newTemp = false;
                    prop.SetValue(this, newTemp);
                }
            }
        }


        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The guards skip the setter when the panel is already showing, so the panels are not
            // reshuffled for nothing.
            if (IsLogin)
            {
                if (!this.IsShowUser)
                {
                    this.IsShowUser = !this.IsShowUser;
                }
            }
            else
            {
                if (!this.IsShowLogin)
                {
                    this.IsShowLogin = !this.IsShowLogin;
                }
            }
        }

        /// <summary>
        /// Does the same as the RoutedEventArgs overload, for mouse-down events.
        /// </summary>
        private void btnLogin_Click(object sender, MouseButtonEventArgs e)
        {
            if (IsLogin)
            {
                if (!this.IsShowUser)
                {
                    this.IsShowUser = !this.IsShowUser;
                }
            }
            else
            {
                if (!this.IsShowLogin)
                {
                    this.IsShowLogin = !this.IsShowLogin;
                }
            }
        }



        private void txtPolicy_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PolicyWindow policyWindow = new PolicyWindow();
            // The policy window opens as a modal dialog and blocks this page until it is closed.
            policyWindow.ShowDialog();
        }
    }
}
