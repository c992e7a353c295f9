/*
 * Shows a device's flights in a two-level tree and runs actions on the checked ones. RefreshFlight
 * builds the view models and rebinds the tree, and it also closes the detail tabs opened from it.
 * The handlers gather checked flights through GetSelectedFlights and then rename them in place,
 * export an Excel file, or navigate to the copy, write-POS or clean process pages. Handlers for
 * the device's flight-generation events show a waiting text and warn about unmatched images.
 * Refresh also reveals a panel offering to continue or abandon an unfinished copy task kept in
 * ShareDB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using SollaDex.Device;
using SollaDex.FlightTask;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.DataManagement.Process;
using SollaDex.Flight;
using SollaDex.Helper;

namespace SollaDex.UI.LeftFrame.DataManagement.CameraManagement
{
    /// <summary>
    /// FlightManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class FlightManagementPage : BaseCopyPage
    {
        public IDevice Device { get; set; }

        public Frame Parent { get; set; }

        public FlightManagementPage(IDevice device) : base()
        {
            InitializeComponent();
            Device = device;

            // These handlers marshal to the UI thread through Dispatcher.Invoke, so the events can
            // be raised from any thread.
            Device.FlightManager.GenerateFlightStarted += GenerateFlightStarted;
            Device.FlightManager.GenerateFlightFinished += GenerateFlightFinished;
        }

        /// <summary>
        /// 刷新页面
        /// </summary>
        public void Refresh()
        {
            // pnlTip is only made visible here; the continue and abandon handlers hide it again.
            if (ShareDB.HasUncompleteCopyTask(Device))
            {
                pnlTip.Visibility = Visibility.Visible;
            }
            RefreshFlight();
        }

        public List<FlightViewModel> ViewModels { get; set; }

        private List<TabItem> tabItems = new List<TabItem>();

        /// <summary>
        /// 刷新架次信息
        /// </summary>
        public override void RefreshFlight()
        {
            // A fresh list is built on every call, so when the device is not connected the tree is
            // rebound to an empty list.
            ViewModels = new List<FlightViewModel>();
            if (Device.State == DeviceState.Connected)
            {
                // The extra node appears only when the image lists hold at least one image in
                // total. For example, lists of 0 and 3 images sum to 3, so the node is added.
                if (Device.RemainImageFlight.DicImage.Values.Sum(x => x.Count) != 0)
                {
                    ViewModels.Add(new FlightViewModel(Device.RemainImageFlight, 0));
                }
                // This group node is always last at this point, which the following
                // ViewModels.Last() calls rely on.
                ViewModels.Add(new FlightViewModel(0) { Name = (string)FindResource("surveyFlight"), Date = null });
                if (Device.Flights.Count() != 0)
                {
                    // Each child's Parent points back to the group node so CheckChanged can update
                    // the group's check state.
                    ViewModels.Last().Children = Device.Flights.Select(x => new FlightViewModel(x, 1) { Parent = ViewModels.Last() }).ToArray();
                }
                else
                {
                    // With no flights the group gets the alternate title and keeps no children.
                    ViewModels.Last().Name = (string)FindResource("surveyFlight2");
                }
            }

            //刷新UI
            Dispatcher.Invoke(() =>
            {
                // Only tabs tracked in tabItems are removed; any other tabs in tcContent stay.
                // Clearing the list afterwards keeps it matching the tab control.
                tabItems.ForEach(x =>
                {
                    if (tcContent.Items.Contains(x))
                    {
                        tcContent.Items.Remove(x);
                    }
                });
                tabItems.Clear();
                // Setting null first makes the tree drop its current items before it binds the new
                // list.
                treeFlight.ItemsSource = null;
                treeFlight.ItemsSource = ViewModels;
            });
        }

        #region 按钮事件

        private void chkFlight_Checked(object sender, RoutedEventArgs e)
        {
            // The row's DataContext is its view model; CheckChanged ignores a null one.
            var flight = (sender as CheckBox).DataContext as FlightViewModel;
            CheckChanged(flight, true);
        }

        private void chkFlight_Unchecked(object sender, RoutedEventArgs e)
        {
            var flight = (sender as CheckBox).DataContext as FlightViewModel;
            CheckChanged(flight, false);
        }

        /// <summary>
        /// 重命名架次的事件
        /// </summary>
        private void btnReName_Click(object sender, RoutedEventArgs e)
        {
            var flights = GetSelectedFlights();
            if (flights.Count == 0)
            {
                MyMessageBox.Show((string)FindResource("notSelectFlight"), "提示");
                return;
            }
            var prefix = "";
            // The prefix offered in the dialog comes only from the first selected flight, and only
            // when its name has exactly three '_'-separated parts.
            var names = flights.FirstOrDefault().FlightName.Split('_');
            if (names.Length == 3)
            {
                prefix = names[0];
            }
            var renameWindow = new RenameWindow(prefix);
            // ShowDialog returns a nullable bool, so both cancel (false) and null leave every name
            // unchanged.
            if (renameWindow.ShowDialog() == true)
            {
                prefix = renameWindow.Rename;
            }
            else
            {
                return;
            }
            foreach (var flight in flights)
            {
                var parts = flight.FlightName.Split('_');
                // A three-part name has its first part replaced. For example, "north_01_05" with
                // prefix "east" becomes "east_01_05", and with an empty prefix it becomes "01_05".
                // Other names get the prefix prepended: "01_05" becomes "east_01_05", and an empty
                // prefix keeps the name.
                if (parts.Length == 3)
                {
                    var suffix = parts[1] + "_" + parts[2];
                    flight.FlightName = string.IsNullOrEmpty(prefix) ? suffix : prefix + "_" + suffix;
                }
                else
                {
                    flight.FlightName = string.IsNullOrEmpty(prefix) ? flight.FlightName : prefix + "_" + flight.FlightName;
                }
                // The prefix is stored even when empty.
                flight.FlightCustomContent = prefix;
            }
            // The tree is rebuilt so the new names show; this also closes any open detail tabs.
            RefreshFlight();
        }

        /// <summary>
        /// 拷贝架次的事件
        /// </summary>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("拷贝架次");
            if (Device.State != DeviceState.Connected)
            {
                // A disconnected device makes this action return silently, with no message.
                return;
            }
            var flights = GetSelectedFlights();
            if (flights.Count != 0)
            {
                var copySettingPage = new DataCopySettingPage(Device) { ParentPage = this };
                copySettingPage.Reset(flights);
                NavigationService.Navigate(copySettingPage);
            }
            else
            {
                MyMessageBox.Show((string)FindResource("notSelectFlight"), "提示");
            }
        }

        /// <summary>
        /// 架次写POS的事件
        /// </summary>
        private void lblWritePOS_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("架次写POS");
            if (Device.State != DeviceState.Connected)
            {
                return;
            }
            var flights = GetSelectedFlights();
            if (flights.Count == 0)
            {
                MyMessageBox.Show((string)FindResource("notSelectFlight"), "提示");
                return;
            }
            // Flights whose FlightIndex is -1 are dropped. If only such flights were checked, a
            // different message is shown.
            flights = flights.Where(x => x.FlightIndex != -1).ToList();
            if (flights.Count == 0)
            {
                MyMessageBox.Show((string)FindResource("notSelectFlight2"), "提示");
                return;
            }
            // Steps run in this order: the task is initialised, the page is reset, the view
            // navigates, and then processing starts.
            var writePOSProcessPage = new DataWritePOSProcessPage(Device) { ParentPage = this, WriteTask = new DataWritePOSTask(Device) { SelectedFlights = flights } };
            writePOSProcessPage.WriteTask.Init();
            writePOSProcessPage.Reset();
            NavigationService.Navigate(writePOSProcessPage);
            writePOSProcessPage.StartProcess();
        }

        /// <summary>
        /// 生成架次CC工程文件的事件
        /// </summary>
        private void lblCreateCCBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Device.State != DeviceState.Connected)
            {
                return;
            }
            Log.Info("生成架次CC工程文件");
            var flights = GetSelectedFlights();
            if (flights.Count == 0)
            {
                MyMessageBox.Show((string)FindResource("notSelectFlight"), "提示");
                return;
            }
            flights = flights.Where(x => x.FlightIndex != -1).ToList();
            if (flights.Count == 0)
            {
                MyMessageBox.Show((string)FindResource("notSelectFlight2"), "提示");
                return;
            }
            // The default file name follows the pattern BlockImport_yyyy_MM_dd_HH_mm_ss.xlsx,
            // built from the local time.
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog()
            {
                FileName = string.Format("BlockImport_{0:yyyy_MM_dd_HH_mm_ss}.xlsx", DateTime.Now),
                Title = (string)FindResource("selectSavePath"),
                Filter = "(*.xlsx)|*.xlsx"
            };
            if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // The export uses WGS84 coordinates; the last argument is passed as true.
            CCExcelMaker.Create(saveFileDialog.FileName, Device, flights, EnumHelper.Coordinate.WGS84, true);
        }

        //点击架次名称时切换勾选
        private void txtFlightName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //防止展开，处理掉该事件
            var checkbox = VisualTreeHelper.GetChild(VisualTreeHelper.GetParent(sender as TextBlock) as StackPanel, 0) as CheckBox;
            // The layout must be a StackPanel whose first child is the CheckBox; any other layout
            // gives null here and the next line throws. A null (indeterminate) state counts as
            // unchecked, so it toggles to checked.
            checkbox.IsChecked = !(checkbox.IsChecked == true);
            e.Handled = true;
        }

        //查看架次详情的事件
        private void txtFlightDetail_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (sender as TextBlock).DataContext as FlightViewModel;
            // Nodes without a flight, such as the group node, open no detail tab.
            if (viewModel.Flight == null)
            {
                return;
            }
            Log.Info("查看架次详情");
            // Doubling the underscore makes it display literally instead of acting as an
            // access-key marker. The doubled form is also the key used to find an existing tab.
            var name = viewModel.Name.Replace("_", "__");

            if (tabItems.Any(x => (string)x.Header == name))
            {
                // A flight that already has a tab is reselected rather than opened again.
                var ti = tabItems.Last(x => (string)x.Header == name);
                // Running the selection from a background task makes it wait until the UI thread
                // is free, which is after this mouse handler returns.
                Task.Run(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        tcContent.SelectedItem = ti;
                    });
                });
                return;
            }
            var frame = new Frame() { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch, NavigationUIVisibility = NavigationUIVisibility.Hidden };
            var ti0 = new TabItem() { Header = name, Content = frame, Style = Resources["TabItemExWithUnderLineStyle"] as Style };
            // The tab is tracked so that RefreshFlight and the page's return event can remove it.
            tabItems.Add(ti0);
            tcContent.Items.Add(ti0);


            var flightImageInfoPage = new FlightImageInfoPage();
            flightImageInfoPage.TabItem = ti0;
            // The page reports its own tab back so that FlightImagePage_ReturnEvent can close it.
            flightImageInfoPage.ReturnEvent += FlightImagePage_ReturnEvent;
            flightImageInfoPage.Set(viewModel.Flight);
            frame.Navigate(flightImageInfoPage);
            Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    tcContent.SelectedItem = ti0;
                });
            });
        }

        private void FlightImagePage_ReturnEvent(TabItem ti)
        {
            // The tab is removed from both the tab control and the tracking list so the two stay
            // in step.
            tcContent.Items.Remove(ti);
            tabItems.Remove(ti);
        }

        private void CheckChanged(FlightViewModel flight, bool isChecked)
        {
            if (flight == null)
            {
                return;
            }
            // Checking or unchecking a node with children sets every child to the same state.
            if (flight.Children != null && flight.Children.Length != 0)
            {
                //children check
                flight.Children.ToList().ForEach(x => x.IsChecked = isChecked);
            }
            //parent
            if (flight.Parent != null)
            {
                var parent = flight.Parent;
                // The parent becomes checked only when all children are checked, and unchecked
                // only when none are. A mixed state leaves it as it was: with three checked
                // children, unchecking one keeps the parent checked.
                if (parent.Children.ToList().All(x => x.IsChecked))
                {
                    parent.IsChecked = true;
                }
                else if (parent.Children.ToList().All(x => !x.IsChecked))
                {
                    parent.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// This walks only the top-level items and their direct children. It relies on ItemsSource
        /// being the List set by RefreshFlight; any other source gives null and the loop throws.
        /// </summary>
        private List<IFlight> GetSelectedFlights()
        {
            var result = new List<IFlight>();
            foreach (var item in treeFlight.ItemsSource as List<FlightViewModel>)
            {
                if (item.Flight != null && item.IsChecked)
                {
                    result.Add(item.Flight);
                }
                if (item.Children != null && item.Children.Length != 0)
                {
                    foreach (var item2 in item.Children)
                    {
                        if (item2.Flight != null && item2.IsChecked)
                        {
                            result.Add(item2.Flight);
                        }
                    }
                }
            }
            return result;
        }

        private void GenerateFlightStarted()
        {
            // This runs when the device's flight manager starts generating flights.
            Dispatcher.Invoke(() => txtWait.Visibility = Visibility.Visible);
        }

        private void GenerateFlightFinished()
        {
            Dispatcher.Invoke(() => txtWait.Visibility = Visibility.Collapsed);
            Task.Run(() =>
            {
                // After a 200 ms pause on a worker thread, a warning appears if the image-match
                // check fails or any remaining images exist. The message box itself is shown on
                // the UI thread.
                Task.Delay(200).Wait();
                if (!Device.FlightManager.CheckImageMatch(out string ngphoto) || Device.RemainImageFlight.GetAllImage().Count > 0)
                {
                    Dispatcher.Invoke(() => MyMessageBox.Show((string)FindResource("notMatchTip"), "提示"));
                }
            });
        }

        /// <summary>
        /// 清理架次的事件
        /// </summary>
        private void btnClean_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("清理架次");
            if (Device.State != DeviceState.Connected)
            {
                return;
            }
            var flights = GetSelectedFlights();
            if (flights.Count != 0)
            {
                // Cleaning proceeds only after the user confirms with Yes.
                if (!MyMessageBox.ShowYesNo((string)FindResource("sureDeleteFlight"), (string)FindResource("tip")))
                {
                    return;
                }
                var cleanProcessPage = new DataCleanProcessPage(Device) { ParentPage = this };
                cleanProcessPage.CleanTask = new CleanTask(Device);
                // The task is initialised with the selected flights before the page is reset,
                // shown and started.
                cleanProcessPage.CleanTask.Init(flights);

                cleanProcessPage.Reset();
                NavigationService.Navigate(cleanProcessPage);
                cleanProcessPage.StartProcess();
            }
            else
            {
                MyMessageBox.Show((string)FindResource("notSelectFlight"), "提示");
            }
        }

        private void btnContinueCopy_Click(object sender, RoutedEventArgs e)
        {
            //隐藏提示按钮
            pnlTip.Visibility = Visibility.Collapsed;

            //读取未完成的拷贝任务
            var task = ShareDB.GetUncompleteCopyTask(Device, out string msg);
            if (task == null)
            {
                // In that case ShareDB supplies the explanatory message.
                MyMessageBox.Show(msg, "提示");
                return;
            }

            //继续拷贝
            Log.Info("继续拷贝");
            var copyProcessPageEx = new DataCopyProcessPage(Device, continueCopy: true);
            copyProcessPageEx.Reset();
            copyProcessPageEx.ParentPage = this;
            copyProcessPageEx.CopyTask = task;
            NavigationService.Navigate(copyProcessPageEx);
            // The task loads its state from the database after navigation and just before
            // processing starts.
            task.InitByDB();
            copyProcessPageEx.StartProcess();
        }

        private void btnAbandonCopy_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("放弃继续拷贝");
            pnlTip.Visibility = Visibility.Collapsed;
            // The prompt is hidden before ShareDB drops the unfinished task.
            ShareDB.AbandonCopyTask();
        }

        #endregion
    }
}
