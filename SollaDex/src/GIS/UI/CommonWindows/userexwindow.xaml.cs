/*
 * A dialog that collects company, contact, telephone and supplier details for a device. Confirm
 * checks the text boxes in a fixed order and shows the first failing message in txtTip, in the
 * configured language. Only when every check passes does it copy the four values into UserDevice
 * and close with DialogResult true. Cancel closes with DialogResult false. The caller must set
 * UserDevice before Confirm is pressed, since the confirm path writes to it.
 */
using SollaDex.Common;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;

#pragma warning disable 649
namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// UserExWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserExWindow : SollaDex.UI.DefaultWindows.WindowBase
    {
        public UserExWindow()
        {
            InitializeComponent();
        }

        public DeviceEntity UserDevice { get; set; }//监控设备

        /// <summary>
        /// Checking stops at the first failure, so only one message shows at a time. Any exception
        /// is logged, and the window stays open.
        /// </summary>
        private void btnConfirm_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                #region 各种信息检查
                string enCompany = Config.Language == SollaDex.Language.English ? "The company information cannot be empty" : "公司信息不能为空";
                // IsNullOrEmpty lets whitespace through, so a single space counts as a filled
                // field.
                if (string.IsNullOrEmpty(txtCompany.Text))
                {
                    txtTip.Text = enCompany;
                    Log.Error("公司信息不能为空：返回");
                    return;
                }
                string enCompanyLong = Config.Language == SollaDex.Language.English ? "The company information is too long" : "公司信息太长";
                // Limits count UTF-8 bytes, not characters. A Chinese character takes 3 bytes, so
                // 13 of them (39 bytes) pass and 14 (42 bytes) fail, while up to 39 ASCII letters
                // pass.
                if (Encoding.UTF8.GetBytes(txtCompany.Text).Length >= 40)
                {
                    txtTip.Text = enCompanyLong;
                    return;
                }
                string enContact = Config.Language == SollaDex.Language.English ? "The contact cannot be empty" : "联系人不能为空";
                if (string.IsNullOrEmpty(txtContact.Text))
                {
                    txtTip.Text = enContact;
                    Log.Error("联系人不能为空：返回");
                    return;
                }
                string enContactlong = Config.Language == SollaDex.Language.English ? "The contact information is too long" : "联系人信息太长";
                if (Encoding.UTF8.GetBytes(txtContact.Text).Length >= 40)
                {
                    txtTip.Text = enContactlong;
                    return;
                }
                string enTelephone = Config.Language == SollaDex.Language.English ? "The telephone cannot be empty" : "联系电话不能为空";
                if (string.IsNullOrEmpty(txtTelphone.Text))
                {
                    txtTip.Text = enTelephone;
                    Log.Error("联系电话不能为空：返回");
                    return;
                }
                string enTelephonelong = Config.Language == SollaDex.Language.English ? "The telephone information is too long" : "联系电话信息太长";
                // The telephone limit is tighter: 20 bytes or more fails, so an 11-digit number
                // (11 bytes) passes.
                if (Encoding.UTF8.GetBytes(txtTelphone.Text).Length >= 20)
                {
                    txtTip.Text = enTelephonelong;
                    return;
                }
                // Supplier is only checked for being empty; it has no length limit here.
                string enSupplier = Config.Language == SollaDex.Language.English ? "The supplier cannot be empty" : "供应商不能为空";
                if (string.IsNullOrEmpty(txtSupplier.Text))
                {
                    txtTip.Text = enSupplier;
                    Log.Error("供应商不能为空：返回");
                    return;
                }
                #endregion
                #region 确认

                UserDevice.Company = txtCompany.Text;
                UserDevice.User = txtContact.Text;
                UserDevice.Phone = txtTelphone.Text;
                UserDevice.Supplier = txtSupplier.Text;

                // In WPF, setting DialogResult on a window shown with ShowDialog closes it and
                // makes ShowDialog return that value. On a window that was not shown modally it
                // throws, and the catch below logs that.
                this.DialogResult = true;

                this.Close();
                #endregion
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString() + "公司名" + UserDevice.Company + "公司文本框" + txtCompany.Text);
            }
        }

        private void btnCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void WindowBase_Closed(object sender, EventArgs e)
        {
        }
    }
}
