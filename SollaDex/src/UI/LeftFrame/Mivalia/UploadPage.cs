/*
 * Lets the user collect photo folders into flights, tick flights in a two-level tree, and upload
 * their photos and then their POS data to a remote API on a background task. The task can be
 * paused, continued or cancelled. An interrupted upload can be resumed from the progress the
 * server reports, and a control-point text file can be parsed, reviewed in a grid and uploaded.
 * The UI thread and the worker share the uploadStatus gate and the cancelUpload flag. The worker
 * writes to controls only through Dispatcher.Invoke. The usual order is: add folders, read data to
 * build the tree, tick flights, then upload. The upload calls InitUpload, then one PhotosUpload
 * per image, then CompleteUpload, then POSUpload for each flight block, and finally
 * ProcessFinished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using SollaDex.Helper;
using SollaDex.MivaLia;
using SollaDex.MivaLia.API;
using SollaDex.MivaLia.Project;
using SollaDex.MivaLia.RoutePlanning;
using SollaDex.UI.Control;
using static SollaDex.MivaLia.API.APIHelper;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    /// <summary>
    /// UploadPage.xaml 的交互逻辑
    /// </summary>
    public partial class UploadPage : Page
    {
        /// <summary>
        /// Set to true by ProcessUpload and back to false by ProcessException, ProcessFinished and
        /// Page_Loaded.
        /// </summary>
        public bool isUploading { get; set; }
        /// <summary>
        /// Called from the PhotoStatus setter with each new status, but only when a handler has
        /// been assigned.
        /// </summary>
        public Action<EnumHelper.ProjectType> PhotoStatusActioin;

        private EnumHelper.ProjectType _photoStatus { get; set; }

        /// <summary>
        /// The setter touches tab controls, so it must run on the UI thread. For that reason
        /// ProcessUpload and ProcessFinished assign it inside Dispatcher.Invoke. UPLOADCOMPLETE
        /// hides the data and flight tabs and selects tab 3. Any other value shows both tabs again.
        /// </summary>
        public EnumHelper.ProjectType PhotoStatus
        {
            get { return _photoStatus; }
            set
            {
                _photoStatus = value;
                if (_photoStatus == EnumHelper.ProjectType.UPLOADCOMPLETE)
                {
                    tiData.Visibility = Visibility.Collapsed;
                    tiFlight.Visibility = Visibility.Collapsed;
                    tcContent.SelectedIndex = 3;
                }
                else
                {
                    tiData.Visibility = Visibility.Visible;
                    tiFlight.Visibility = Visibility.Visible;
                }

                if (PhotoStatusActioin != null)
                {
                    PhotoStatusActioin(_photoStatus);
                }
            }
        }
        private bool IsOldProject { get; set; }
        /// <summary>
        /// Folders queued for reading. It is also the ItemsSource of lvFiles, and the add handlers
        /// may replace it with that ItemsSource. List&lt;T&gt; raises no change events, so every
        /// edit resets the ItemsSource to null and back to force the ListView to redraw.
        /// </summary>
        private List<FolderPath> lstFile { get; set; } = new List<FolderPath>();

        /// <summary>
        /// Holds at most one control-point file, because the picker clears the list before adding.
        /// </summary>
        private List<FolderPath> lvPoints { get; set; } = new List<FolderPath>();
        public ProjectInfo _projectInfo { get; set; }
        /// <summary>
        /// Grows across reads. btnReadData_Click skips a flight whose name and photo count both
        /// match one already here.
        /// </summary>
        public List<FlightInfo> flightInfos { get; set; } = new List<FlightInfo>();
        private DataGrid DataGrid { get; set; }
        private PointFileParser pointParser { get; set; }
        private List<PointInfo> PointInfos { get; set; }
        public List<FlightViewModel> ViewModels { get; set; }
        /// <summary>
        /// Gate for the upload worker. Set lets it run, Reset makes it block at its next WaitOne.
        /// It starts unsignalled, so a worker waits until ProcessUpload or RecoverUpload calls Set.
        /// </summary>
        ManualResetEvent uploadStatus = new ManualResetEvent(false);
        /// <summary>
        /// Constructor for a new project: the status starts as NEW. The frame shows a
        /// DataProcessPage only when an APIHelper instance exists.
        /// </summary>
        public UploadPage(ProjectInfo pro)
        {
            InitializeComponent();
            _projectInfo = pro;
            PhotoStatus = EnumHelper.ProjectType.NEW;
            if (APIHelper.Instance == null)
            {
                return;
            }
            DataProcessPage dataProcessPage = new DataProcessPage(_projectInfo.projectId, APIHelper.Instance.token);
            frProject.NavigationService.Navigate(dataProcessPage);
        }
        /// <summary>
        /// Constructor for an existing project: the status comes from the project. GetData runs
        /// after the null check because it dereferences APIHelper.Instance.
        /// </summary>
        public UploadPage(ProjectInfo pro, bool isOld)
        {
            InitializeComponent();
            _projectInfo = pro;
            PhotoStatus = _projectInfo.projectType;
            if (APIHelper.Instance == null)
            {
                return;
            }
            DataProcessPage dataProcessPage = new DataProcessPage(_projectInfo.projectId, APIHelper.Instance.token);
            frProject.NavigationService.Navigate(dataProcessPage);
            GetData();
        }
        /// <summary>
        /// Resets the progress bar to 0 of 1 and fills the separator, field-order and coordinate
        /// combos. Their indexes are later mapped to parser settings in btnPointCheck_Check_Click.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            isUploading = false;
            prgProcess.Maximum = 1;
            prgProcess.Value = 0;

            List<string> pointSplitChars = new List<string>() { "英文逗号", "空格" };
            cmbSepra.ItemsSource = null;
            cmbSepra.ItemsSource = pointSplitChars;
            // Index 1 is the space separator. The number of lines to skip starts at 0.
            cmbSepra.SelectedIndex = 1;
            txtRow.Text = "0";

            List<string> fields = new List<string>() { "控制点名、经度、纬度、高程", "控制点名、纬度、经度、高程" };
            cmbField.ItemsSource = null;
            cmbField.ItemsSource = fields;
            cmbField.SelectedIndex = 0;

            List<string> coords = new List<string>() { EnumHelper.Coordinate.WGS84.ToString(), EnumHelper.Coordinate.CGCS2000.ToString() };
            cmbCoord.ItemsSource = null;
            cmbCoord.ItemsSource = coords;
            // CGCS2000 is chosen by looking up its name in the list, so reordering the list keeps
            // the default.
            cmbCoord.SelectedIndex = coords.IndexOf(EnumHelper.Coordinate.CGCS2000.ToString());

            // The longitude column binds to y0 and the latitude column to x0. Keep these bindings
            // matched to the PointInfo fields.
            dgPoint.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(200, DataGridLengthUnitType.Pixel), Header = "控制点", Binding = new System.Windows.Data.Binding("name") });
            dgPoint.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(200, DataGridLengthUnitType.Pixel), Header = "经度", Binding = new System.Windows.Data.Binding("y0") });
            dgPoint.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(200, DataGridLengthUnitType.Pixel), Header = "纬度", Binding = new System.Windows.Data.Binding("x0") });
            dgPoint.Columns.Add(new DataGridTextColumn() { Width = new DataGridLength(200, DataGridLengthUnitType.Pixel), Header = "高程(h)", Binding = new System.Windows.Data.Binding("z0") });

            lblProjectName.Content = _projectInfo.name;
        }

        /// <summary>
        /// Acts only for projects whose status is UPLOADING or UPLOADSTOP. It asks the server for
        /// progress, switches to the progress grid, shows the reported percentage, and puts a
        /// resume prompt with the recover button on tab 1. A null or non-200 reply leaves the page
        /// unchanged; a non-200 reply is also logged.
        /// </summary>
        private void GetData()
        {
            if (_projectInfo.projectType == EnumHelper.ProjectType.UPLOADING || _projectInfo.projectType == EnumHelper.ProjectType.UPLOADSTOP)
            {
                APIHelper.returnCheckUpload result = APIHelper.Instance.CheckUpload(_projectInfo.projectId);
                if (result == null)
                {
                    return;
                }
                if (result.data == null || !result.code.Equals(200))
                {
                    Log.Error("初始获取上传进度失败：" + result.msg);
                    return;
                }
                gdFlight.Visibility = Visibility.Collapsed;
                gdFlightProcess.Visibility = Visibility.Visible;
                ProcessUploading(result);

                APIHelper.CheckUploadInfo info = result.data;
                // current is the number of photos the server reports as uploaded, so list[current
                // - 1] is the last one sent. For example, "5" gives list[4]. At 0 a generic prompt
                // is shown, because there is no previous photo.
                int current = int.Parse(info.current);
                string txt = "";
                if (current == 0)
                {
                    txt = "上次上传的照片数为0，是否继续上传？";
                }
                else
                {
                    APIHelper.CheckUploadInfo.UploadPhotoInfo image = info.list[current - 1];
                    string dir = Directory.GetParent(Directory.GetParent(image.fileName).FullName).FullName;
                    txt = "上次上传最后一张照片为：" + image.fileName + ",是否继续上传？";
                }
                txtRecover.Text = txt;
                txtRecover.Visibility = Visibility.Visible;
                btnRecover.Visibility = Visibility.Visible;
                tcContent.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// The button is disabled first and is enabled again only at the end of the RecoverUpload
        /// worker. Progress is fetched again here instead of reusing the reply from GetData.
        /// </summary>
        private void btnRecover_Click(object sender, RoutedEventArgs e)
        {
            btnRecover.IsEnabled = false;
            APIHelper.returnCheckUpload result = APIHelper.Instance.CheckUpload(_projectInfo.projectId);
            if (result == null)
            {
                return;
            }
            if (result.data == null || !result.code.Equals(200))
            {
                Log.Error("初始获取上传进度失败：" + result.msg);
                return;
            }
            APIHelper.CheckUploadInfo info = result.data;
            int current = int.Parse(info.current);
            APIHelper.CheckUploadInfo.UploadPhotoInfo image;
            // At 0 the first list entry is used only as a reference, to check that its folder
            // still exists.
            if (current == 0)
            {
                image = info.list[0];
            }
            else
            {
                image = info.list[current - 1];
            }
            // Takes the parent of the file's directory. For root\flight1\img\001.jpg, the file's
            // directory is root\flight1\img and lastdir is root\flight1, the same level that
            // FlightInfo is built from.
            var lastdir = Directory.GetParent(Directory.GetParent(image.fileName).FullName).FullName;
            if (!Directory.Exists(lastdir))
            {
                MyMessageBox.Show("不存在上次上传的文件路径", "提示");
                return;
            }

            RecoverUpload(info);
        }

        /// <summary>
        /// Resumes an upload from server progress. It opens the gate, rebuilds the folder list and
        /// the flight tree from the entries not yet uploaded, initialises the project, and then
        /// runs the same worker sequence as btnUpload_Click. The worker sends only local images
        /// that match a server entry with no upload time.
        /// </summary>
        private void RecoverUpload(APIHelper.CheckUploadInfo data)
        {
            int current = int.Parse(data.current);
            gdStop.Visibility = Visibility.Visible;
            uploadStatus.Set();

            APIHelper.CheckUploadInfo.UploadPhotoInfo image;
            if (current == 0)
            {
                image = data.list[0];
            }
            else
            {
                image = data.list[current - 1];
            }
            string path = image.fileName;
            // Starts at index current, so entries before it count as already uploaded. Each
            // entry's flight folder is added once, compared by exact string.
            for (int i = current; i < data.list.Length; i++)
            {
                string dir = Directory.GetParent(Directory.GetParent(data.list[i].fileName).FullName).FullName;
                var name = new FolderPath() { fullPath = dir };
                if (!lstFile.Exists(o => o.fullPath.Equals(name.fullPath)))
                {
                    lstFile.Add(name);
                }
            }
            lvFiles.ItemsSource = null;
            lvFiles.ItemsSource = lstFile;
            List<FlightViewModel> flights = new List<FlightViewModel>();
            foreach (FolderPath dir in lstFile)
            {
                FlightInfo info = new FlightInfo(_projectInfo.projectId, dir.fullPath);
                // A folder is kept unless it has neither block detail nor photos.
                if (!(info.blockDetail == null && info.PhotoCount == 0))
                {
                    flightInfos.Add(info);
                }
            }
            if (flightInfos.Count > 0)
            {
                foreach (FlightInfo info in flightInfos)
                {
                    flights.Add(new FlightViewModel(info, 1));
                }
                ViewModels = new List<FlightViewModel>();
                // The tree has one root node with every flight as a child. GetSelectedFlights
                // relies on exactly this two-level shape.
                ViewModels.Add(new FlightViewModel(0) { name = "架次" });

                ViewModels.Last().Children = flights.ToArray();
                treeFlight.ItemsSource = null;
                treeFlight.ItemsSource = ViewModels;
                btnRecover.Visibility = Visibility.Collapsed;
                txtRecover.Visibility = Visibility.Collapsed;
            }
            _projectInfo.Init(flightInfos);
            List<ImageDetail> imageInit = _projectInfo.flightInfos.SelectMany(o => o.imageDetails).ToList();
            // Server entries that have no upload time, meaning they are still pending.
            var imagesUp = data.list.Where(o => o.gmtUploaded == null).ToList();
            Task.Run(() =>
            {
                string msg = "";
                for (int i = 0; i < imageInit.Count; i++)
                {
                    // Both sides go through Path.GetFullPath, so local and server names are
                    // compared as absolute paths. The string comparison is case-sensitive.
                    var info = imagesUp.FirstOrDefault(o => Path.GetFullPath(imageInit[i].fullName).Equals(Path.GetFullPath(o.fileName)));

                    if (info != null && info.gmtUploaded == null)
                    {
                        // Blocks while paused. Cancel is checked after the gate, so a cancel that
                        // also sets the gate wakes a paused worker and lets it exit.
                        uploadStatus.WaitOne();
                        if (cancelUpload)
                        {
                            // The flag is cleared on exit so that the next run does not stop at
                            // once.
                            cancelUpload = false;
                            return;
                        }
                        ImageDetail iamge = imageInit[i];
                        // A missing file aborts the whole run. The message box and the UI reset
                        // run on the UI thread through the dispatcher.
                        if (!File.Exists(iamge.fullName))
                        {
                            Dispatcher.Invoke(() =>
                            {
                                MyMessageBox.Show("上传中断：不存在文件" + iamge.fullName, "提示");
                                ProcessException();
                            });
                            return;
                        }
                        BaseReturn result = APIHelper.Instance.PhotosUpload(iamge);
                        if (result == null)
                        {
                            msg += "/" + iamge.fullName + "上传失败：uploadResult未NUll";
                        }
                        else
                        {
                            // Progress counts the position within every local image, not only the
                            // pending ones. For example, i = 9 of 20 shows 50.00%. A null result
                            // does not move the bar.
                            ProcessUploading(i + 1, imageInit.Count);
                            if (!result.code.Equals(200))
                            {
                                msg += "/" + iamge.fullName + "上传失败：" + result.msg;
                            }
                        }
                    }
                }
                // Per-image failures are joined with "/" and logged once at the end. They stop
                // neither the loop nor the completion call.
                Log.Error(msg);
                // CompleteUpload runs after the photo loop. POS data is sent only if it succeeds,
                // once for each flight whose blockDetail is not null.
                BaseReturn result2 = APIHelper.Instance.CompleteUpload(_projectInfo.projectId);
                if (result2 == null)
                {
                    Log.Error("上传回调失败:null");
                    MyMessageBox.Show("上传回调失败:null", "提示");
                    return;
                }
                if (!result2.code.Equals(200))
                {
                    Log.Error("上传回调失败" + result2.msg);
                    MyMessageBox.Show("上传回调失败" + result2.msg, "提示");
                    return;
                }
                Dispatcher.Invoke(() =>
                {
                    txtStatus.Text = "上传照片完成，正在上传POS信息...";
                });
                var posFail = "";
                foreach (BlockDetail detail in _projectInfo.flightInfos.Select(o => o.blockDetail).Where(o => o != null))
                {
                    BaseReturn result3 = APIHelper.Instance.POSUpload(detail.posInfo);
                    if (result3 == null)
                    {
                        posFail += "/" + detail.name + "上传失败： null";
                    }
                    else
                    {
                        if (!result3.code.Equals(200))
                        {
                            posFail += "/" + detail.name + "上传失败：" + result3.msg;
                        }
                    }
                }
                Log.Error(posFail);
                Dispatcher.Invoke(() =>
                {
                    txtStatus.Text = "上传完成";
                });
                // The 500 ms pause keeps the finished text visible before ProcessFinished replaces
                // it with the prepareStart resource.
                Thread.Sleep(500);
                ProcessFinished();
                Dispatcher.Invoke(() =>
                {
                    btnRecover.IsEnabled = true;
                });
            });
        }
        /// <summary>
        /// Multi-select folder picker. It first adopts the list bound to lvFiles, so paths shown
        /// there are not lost. Each folder is added only if no existing entry is equal when both
        /// are compared as Uri objects.
        /// </summary>
        private void btnAddFolder_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("千寻项目：添加照片文件夹");
            FolderSelectDialog folderSelectDialog = new FolderSelectDialog() { Title = (string)FindResource("addDir"), Multiselect = true };
            var result = folderSelectDialog.ShowDialog();
            if (result == false)
            {
                return;
            }
            if (lvFiles.ItemsSource != null)
            {
                lstFile = lvFiles.ItemsSource as List<FolderPath>;
            }
            var fileNames = folderSelectDialog.FileNames;

            foreach (string item in fileNames)
            {
                var name = new FolderPath() { fullPath = item };
                if (!lstFile.Exists(o => new Uri(o.fullPath).Equals(new Uri(item))))
                {
                    lstFile.Add(name);
                }
            }
            lvFiles.ItemsSource = null;
            lvFiles.ItemsSource = lstFile;
        }
        /// <summary>
        /// Picks one folder and queues each of its immediate subfolders, not the chosen folder
        /// itself and not deeper levels.
        /// </summary>
        private void btnInputFolder_Click(object sender, RoutedEventArgs e)
        {
            Log.Info("千寻项目：导入照片文件夹");
            FolderSelectDialog folderSelectDialog = new FolderSelectDialog() { Title = (string)FindResource("addDir") };
            var result = folderSelectDialog.ShowDialog();
            if (result == false)
            {
                return;
            }
            var dirs = Directory.GetDirectories(folderSelectDialog.FileName);
            if (lvFiles.ItemsSource != null)
            {
                lstFile = lvFiles.ItemsSource as List<FolderPath>;
            }
            foreach (string item in dirs)
            {
                var name = new FolderPath() { fullPath = item };
                if (!lstFile.Exists(o => new Uri(o.fullPath).Equals(new Uri(item))))
                {
                    lstFile.Add(name);
                }
            }
            lvFiles.ItemsSource = null;
            lvFiles.ItemsSource = lstFile;
        }
        /// <summary>
        /// Builds a FlightInfo for each queued folder and merges new ones into flightInfos. The
        /// whole tree is then rebuilt from flightInfos, so flights read earlier stay listed. Tab 1
        /// is selected even when no flight was found.
        /// </summary>
        private void btnReadData_Click(object sender, RoutedEventArgs e)
        {
            var flights = new List<FlightViewModel>();
            foreach (FolderPath dir in lstFile)
            {
                FlightInfo info = new FlightInfo(_projectInfo.projectId, dir.fullPath);
                if (!(info.blockDetail == null && info.PhotoCount == 0))
                {
                    if (!flightInfos.Exists(o => o.name == info.name && o.PhotoCount == info.PhotoCount))
                    {
                        flightInfos.Add(info);
                    }
                }
            }
            if (flightInfos.Count > 0)
            {
                foreach (FlightInfo info in flightInfos)
                {
                    flights.Add(new FlightViewModel(info, 1));
                }
                ViewModels = new List<FlightViewModel>();
                ViewModels.Add(new FlightViewModel(0) { name = "架次", CreateTime = null });

                ViewModels.Last().Children = flights.ToArray();
                treeFlight.ItemsSource = null;
                treeFlight.ItemsSource = ViewModels;
                gdFlight.Visibility = Visibility.Visible;
                gdFlightProcess.Visibility = Visibility.Collapsed;
            }
            tcContent.SelectedIndex = 1;
        }

        /// <summary>
        /// The Label's DataContext is the FolderPath row. Removing it does not touch flights
        /// already read into flightInfos.
        /// </summary>
        private void lblDeletePaht_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FolderPath path = (sender as Label).DataContext as FolderPath;
            lstFile.Remove(path);
            lvFiles.ItemsSource = null;
            lvFiles.ItemsSource = lstFile;
        }

        private void chkFlight_Checked(object sender, RoutedEventArgs e)
        {
            var model = (sender as CheckBox).DataContext as FlightViewModel;
            CheckChanged(model, true);
        }


        /// <summary>
        /// Pushes the new state down to every child. The parent is updated only when all of its
        /// children agree. For example, with three children of which two are ticked, the parent
        /// keeps its current value; when all three are unticked, the parent becomes false.
        /// </summary>
        private void CheckChanged(FlightViewModel flight, bool isChecked)
        {
            if (flight == null)
            {
                return;
            }
            if (flight.Children != null && flight.Children.Length != 0)
            {
                flight.Children.ToList().ForEach(x => x.IsChecked = isChecked);
            }
            if (flight.Parent != null)
            {
                FlightViewModel parent = flight.Parent;
                if (parent.Children.ToList().All(x => x.IsChecked))
                {
                    parent.IsChecked = true;
                }
                else
                {
                    if (parent.Children.ToList().All(x => !x.IsChecked))
                    {
                        parent.IsChecked = false;
                    }
                }
            }
        }

        private void chkFlight_Unchecked(object sender, RoutedEventArgs e)
        {
            var model = (sender as CheckBox).DataContext as FlightViewModel;
            CheckChanged(model, false);
        }
        /// <summary>
        /// Assumes the TextBlock sits in a StackPanel whose first child is the CheckBox. A null
        /// IsChecked counts as false, so clicking makes it true. Marking the event handled stops it
        /// from bubbling further.
        /// </summary>
        private void txtFlightName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var parent = VisualTreeHelper.GetParent(sender as TextBlock) as StackPanel;
            var check = VisualTreeHelper.GetChild(parent, 0) as CheckBox;
            check.IsChecked = !(check.IsChecked == true);
            e.Handled = true;
        }
        /// <summary>
        /// Read by the upload worker and written from the UI thread. ProcessException sets it, and
        /// the worker or ProcessUpload clears it.
        /// </summary>
        bool cancelUpload;
        /// <summary>
        /// GetSelectedFlights returns null only when the tree has no items. An empty selection
        /// reaches the photo-count check instead, where a total of 0 shows a message. A null
        /// InitUpload reply returns silently; a non-200 reply is logged and shown.
        /// </summary>
        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            var flights = GetSelectedFlights();
            if (flights == null)
            {
                MyMessageBox.Show("请选中架次", "提示");
                return;
            }
            if (flights.Sum(o => o.PhotoCount) == 0)
            {
                MyMessageBox.Show("架次中不含照片，请确认架次路径", "提示");
                return;
            }
            _projectInfo.Init(flights);
            List<ImageDetail> imageInit = _projectInfo.flightInfos.SelectMany(o => o.imageDetails).ToList();
            var result = APIHelper.Instance.InitUpload(_projectInfo.projectId, imageInit);
            if (result == null)
            {
                return;
            }
            if (!result.code.Equals(200))
            {
                Log.Error(string.Format("上传初始化失败"));
                MyMessageBox.Show("上传初始化失败", "提示");
                return;
            }
            // This must run before Task.Run. It opens the gate and clears any stale cancel flag,
            // and without it the worker would block at its first WaitOne.
            ProcessUpload(imageInit.Count);
            Task.Run(() =>
            {
                string msg = "";
                for (int i = 0; i < imageInit.Count; i++)
                {
                    ImageDetail iamge = imageInit[i];
                    uploadStatus.WaitOne();
                    if (cancelUpload)
                    {
                        cancelUpload = false;
                        return;
                    }
                    if (!File.Exists(iamge.fullName))
                    {
                        Dispatcher.Invoke(() =>
                        {
                            MyMessageBox.Show("上传中断：不存在文件" + iamge.fullName, "提示");
                            ProcessException();
                        });
                        return;
                    }
                    var result2 = APIHelper.Instance.PhotosUpload(iamge);
                    if (result2 == null)
                    {
                        msg += "/" + iamge.fullName + "上传失败：uploadResult未NUll";
                    }
                    else
                    {
                        ProcessUploading(i + 1, imageInit.Count);
                        if (!result2.code.Equals(200))
                        {
                            msg += "/" + iamge.fullName + "上传失败：" + result2.msg;
                        }
                    }
                }
                Log.Error(msg);
                BaseReturn result3 = APIHelper.Instance.CompleteUpload(_projectInfo.projectId);
                if (result3 == null)
                {
                    Log.Error("上传回调失败:null");
                    MyMessageBox.Show("上传回调失败:null", "提示");
                    return;
                }
                if (!result3.code.Equals(200))
                {
                    Log.Error("上传回调失败" + result3.msg);
                    MyMessageBox.Show("上传回调失败" + result3.msg, "提示");
                    return;
                }
                Dispatcher.Invoke(() =>
                {
                    txtStatus.Text = "上传照片完成，正在上传POS信息...";
                });
                var posFail = "";
                foreach (BlockDetail detail in _projectInfo.flightInfos.Select(o => o.blockDetail).Where(o => o != null))
                {
                    BaseReturn result4 = APIHelper.Instance.POSUpload(detail.posInfo);
                    if (result4 == null)
                    {
                        posFail += "/" + detail.name + "上传失败：null";
                    }
                    else
                    {
                        if (!result4.code.Equals(200))
                        {
                            posFail += "/" + detail.name + "上传失败：" + result4.msg;
                        }
                    }
                }
                Log.Error(posFail);
                Dispatcher.Invoke(() =>
                {
                    txtStatus.Text = "上传完成";
                });
                Thread.Sleep(500);
                ProcessFinished();
            });
        }

        /// <summary>
        /// Called on the UI thread, so the progress bar and status text are set directly. Setting
        /// PhotoStatus to UPLOADING also raises PhotoStatusActioin.
        /// </summary>
        private void ProcessUpload(int count)
        {
            isUploading = true;
            cancelUpload = false;
            prgProcess.Maximum = count;
            prgProcess.Value = 0;
            txtStatus.Text = "上传 0.00%";
            uploadStatus.Set();
            Dispatcher.Invoke(() =>
            {
                gdFlight.Visibility = Visibility.Collapsed;
                gdFlightProcess.Visibility = Visibility.Visible;
                PhotoStatus = EnumHelper.ProjectType.UPLOADING;
                gdStop.Visibility = Visibility.Visible;
            });
        }
        /// <summary>
        /// Progress from a server reply. Invalid or non-200 replies are ignored. total and current
        /// arrive as strings and are parsed with int.Parse.
        /// </summary>
        private void ProcessUploading(returnCheckUpload result)
        {
            if (result == null || result.data == null || !result.code.Equals(200))
            {
                return;
            }
            int count = int.Parse(result.data.total);
            int current = int.Parse(result.data.current);
            Dispatcher.Invoke(() =>
            {
                prgProcess.Maximum = count;
                prgProcess.Value = current;
                var speed = prgProcess.Value / prgProcess.Maximum * 100;
                txtStatus.Text = string.Format("正在上传 {0}%", speed.ToString("F2"));
            });
        }
        /// <summary>
        /// Percentage is Value / Maximum * 100 shown with two decimals. For example, 3 of 8 gives
        /// 37.50.
        /// </summary>
        private void ProcessUploading(int current, int count)
        {
            Dispatcher.Invoke(() =>
            {
                prgProcess.Maximum = count;
                prgProcess.Value = current;
                var speed = prgProcess.Value / prgProcess.Maximum * 100;
                txtStatus.Text = string.Format("正在上传 {0}%", speed.ToString("F2"));
            });
        }
        /// <summary>
        /// Shared by the cancel button and the missing-file abort. Opening the gate wakes a worker
        /// blocked in WaitOne, so it can see cancelUpload. The flag stays true until a worker or
        /// ProcessUpload clears it.
        /// </summary>
        private void ProcessException()
        {
            uploadStatus.Set();
            cancelUpload = true;
            isUploading = false;
            Dispatcher.Invoke(() =>
            {
                gdFlight.Visibility = Visibility.Visible;
                gdFlightProcess.Visibility = Visibility.Collapsed;
                prgProcess.Maximum = 1;
                prgProcess.Value = 0;
                gdStop.Visibility = Visibility.Collapsed;
            });

        }
        /// <summary>
        /// Called from the worker thread, so all UI work goes through the dispatcher. Setting
        /// PhotoStatus to UPLOADCOMPLETE hides the data and flight tabs and selects tab 3.
        /// </summary>
        private void ProcessFinished()
        {
            isUploading = false;
            Dispatcher.Invoke(() =>
            {
                gdFlight.Visibility = Visibility.Visible;
                gdFlightProcess.Visibility = Visibility.Collapsed;
                prgProcess.Maximum = 1;
                prgProcess.Value = 0;
                txtStatus.Text = (string)FindResource("prepareStart");
                PhotoStatus = EnumHelper.ProjectType.UPLOADCOMPLETE;
                gdStop.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Resetting the gate lets the photo already being sent finish. The worker then blocks
        /// before the next one.
        /// </summary>
        private void btnStopUpload_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("暂停上传");
            uploadStatus.Reset();
            btnStopUpload.Visibility = Visibility.Collapsed;
            btnContinueUpload.Visibility = Visibility.Visible;
        }

        private void btnContinueUpload_Click(object sender, RoutedEventArgs e)
        {
            Log.Debug("继续上传");
            uploadStatus.Set();
            btnStopUpload.Visibility = Visibility.Visible;
            btnContinueUpload.Visibility = Visibility.Collapsed;
        }

        private void btnCancelUpload_Click(object sender, RoutedEventArgs e)
        {
            ProcessException();
        }
        /// <summary>
        /// Walks the root nodes and one level of children. The root node built in this file has no
        /// flightInfo, so only ticked children are returned. The result is null when the tree has
        /// no items and an empty list when nothing is ticked.
        /// </summary>
        private List<FlightInfo> GetSelectedFlights()
        {
            List<FlightInfo> flights = new List<FlightInfo>();
            var list = treeFlight.ItemsSource as List<FlightViewModel>;
            if (list == null)
            {
                return null;
            }
            foreach (var flight in list)
            {
                if (flight.flightInfo != null && flight.IsChecked == true)
                {
                    flights.Add(flight.flightInfo);
                }
                if (flight.Children != null && flight.Children.Length != 0)
                {
                    var childs = flight.Children;
                    foreach (var item in childs)
                    {
                        if (item.flightInfo != null && item.IsChecked == true)
                        {
                            flights.Add(item.flightInfo);
                        }
                    }
                }
            }
            return flights;
        }

        private void btnAddPoint_Click(object sender, RoutedEventArgs e)
        {
            gdAddPoint.Visibility = Visibility.Visible;
            gdCheckPoint.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The review panel opens only after a file has been parsed and the grid has data.
        /// </summary>
        private void btnCheckPoint_Click(object sender, RoutedEventArgs e)
        {
            if (pointParser == null || dgPoint.ItemsSource == null)
            {
                MyMessageBox.Show("请添加控制点文件", "提示");
                return;
            }
            gdAddPoint.Visibility = Visibility.Collapsed;
            gdCheckPoint.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Replaces the single listed file. The path is listed even when it is not .txt, but then
        /// no new parser is made and pointParser keeps its previous value.
        /// </summary>
        private void btnAddPoint_Add_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Log.Info("选择控制点文件");
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "选择控制点文件",
                Multiselect = false
            };
            if (openFileDialog.ShowDialog() != true)
            {
                return;
            }
            var filename = openFileDialog.FileName;
            if (lvPoints.Count >= 1)
            {
                lvPoints.Clear();
            }

            lvPoints.Add(new FolderPath() { fullPath = filename });
            lvPoint.ItemsSource = null;
            lvPoint.ItemsSource = lvPoints;
            if (Path.GetExtension(filename).ToLower() != ".txt")
            {
                MyMessageBox.Show("只支持文本类型", "提示");
                return;
            }
            pointParser = new PointFileParser(filename);
        }

        /// <summary>
        /// Checks that the skip count is an integer and that all three combos have a selection,
        /// then copies the settings onto the parser. Any exception from parsing is logged and
        /// reported as a format error.
        /// </summary>
        private void btnPointCheck_Check_Click(object sender, RoutedEventArgs e)
        {
            if (pointParser == null)
            {
                MyMessageBox.Show("请添加控制点文件", "提示");
                return;
            }
            String rowText = txtRow.Text;
            int row = 0;
            if (!int.TryParse(rowText, out row))
            {
                MyMessageBox.Show("请输入整数", "提示");
                return;
            }
            if (cmbSepra.SelectedIndex == -1 || cmbField.SelectedIndex == -1 || cmbCoord.SelectedIndex == -1)
            {
                MyMessageBox.Show("请选择相关信息", "提示");
                return;
            }
            PointInfos = new List<PointInfo>();
            // Index 0 gives a comma, any other index a space. Field-order index 0 or 1 is cast
            // directly to PointStyle.
            char[] splitChar = cmbSepra.SelectedIndex == 0 ? new char[] { ',' } : new char[] { ' ' };
            PointStyle fieldName = (PointStyle)(cmbField.SelectedIndex == 0 ? 0 : 1);
            // Index 0 maps to 4326 and index 1 to 4490, the EPSG codes of WGS84 and CGCS2000. This
            // matches the order of the cmbCoord list.
            EnumHelper.Coordinate coord = (EnumHelper.Coordinate)(cmbCoord.SelectedIndex == 0 ? 4326 : 4490);
            pointParser.SplitChars = splitChar;
            pointParser.IgnoreLineCount = row;
            pointParser.PointStyle = fieldName;
            pointParser.Coordinate = coord;
            try
            {
                pointParser.ParseFile();
                PointInfos = pointParser.GetPointInfos();
                dgPoint.ItemsSource = PointInfos;
                // Called with null arguments, which works because btnCheckPoint_Click uses neither
                // argument. It opens the review panel only after a successful parse.
                btnCheckPoint_Click(null, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                MyMessageBox.Show("控制点文件格式错误", "提示");
            }
        }

        /// <summary>
        /// Rejects any typed text containing a character other than 0–9, so a minus sign or a
        /// decimal point cannot be entered.
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Sends every parsed point together with the project id and the parser's coordinate cast
        /// to int. A null reply is shown as a server-connection error, and a non-200 reply shows
        /// the server's message.
        /// </summary>
        private void btnUploadPoint_Click(object sender, RoutedEventArgs e)
        {
            if (PointInfos == null || PointInfos.Count == 0)
            {
                MyMessageBox.Show("请添加控制点文件", "提示");
                return;
            }
            BaseReturn result = APIHelper.Instance.GCPUpload(new GCPInfo(_projectInfo.projectId, (int)pointParser.Coordinate) { gcpList = PointInfos.ToArray() });
            if (result == null || !result.code.Equals(200))
            {
                Log.Error("上传控制点失败：" + result?.msg);
                MyMessageBox.Show("上传控制点失败：" + (result == null ? "连接服务器出错" : result.msg), "提示");
                return;
            }
            MyMessageBox.Show("上传控制点完成", "提示");
        }
        /// <summary>
        /// Removes only the listed path. pointParser and PointInfos stay as they were, so the grid
        /// and upload still use the last parsed file.
        /// </summary>
        private void lblDeletePointPaht_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FolderPath path = (sender as Label).DataContext as FolderPath;
            lvPoints.Remove(path);
            lvPoint.ItemsSource = null;
            lvPoint.ItemsSource = lvPoints;
        }
    }
}
