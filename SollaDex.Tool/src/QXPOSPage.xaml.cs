/*
 * Hosts two tools on one page. The merge tool pairs camera POS files with plane POS files by their
 * order in the dialogs. The first qxBefore and last qxAfter shots of each camera file are kept as
 * they are, and the shots in between take date, time, position and attitude from the matching
 * plane record. The results are written to a chosen folder. The conversion tool runs POS files
 * through POSManager.Transfer for the selected camera and drone, previews the first file, and
 * saves every file. Settings come from QXPOSHelper when the page loads and are written back after
 * a merge or after custom offsets are entered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SollaDex.Device;
using SollaDex.POS;
using SollaDex.UI;
using SollaDex.UI.RightFrame.Tools;
using Microsoft.Win32;

namespace SollaDex.Tool
{
    /// <summary>
    /// QXPOSPage.xaml 的交互逻辑
    /// </summary>
    public partial class QXPOSPage : Page
    {
        private List<string> lstPath = new List<string>();
        /// <summary>
        /// The index in this list is the camera type used by the merge: 0 means one record per
        /// shot, and 1 means five records per shot.
        /// </summary>
        private List<string> angleList = new List<string> { "正射相机", "五镜头相机" };
        public string OutPutPath;
        /// <summary>
        /// Holds file names without folders from the last camera selection. The merge uses them as
        /// output names when their count matches the merged lists.
        /// </summary>
        private string[] cameraNameList = new string[] { };


        #region qxPage
        /// <summary>
        /// Entry k of CameraList is paired with entry k of PlaneList during the merge.
        /// </summary>
        public List<List<POSInfo>> CameraList { get; set; }
        public List<List<QXPOS>> PlaneList { get; set; }

        public int qxBefore;
        public int qxAfter;

        //人工指定的航高
        public double qxHeight;


        //偏移值 
        private double qxX;
        private double qxY;
        private double qxZ;
        private int qAngle;

        private QXPOSHelper _QXPOSHelper;

        #endregion

        public QXPOSPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The fields are seeded from the stored settings, so a merge or a settings save uses the
        /// saved values until the user changes them.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            #region qxpos

            CameraList = new List<List<POSInfo>>();
            PlaneList = new List<List<QXPOS>>();


            OutPutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Transfer");

            #endregion


            #region qxTool
            cboCamera.ItemsSource = SupportDevice.GetSupportDeviceList();
            cboCamera.SelectedIndex = 0;
            cboAngle.ItemsSource = angleList;
            OtherGrid.Visibility = System.Windows.Visibility.Collapsed;
            #endregion

            //帮助类
            _QXPOSHelper = new QXPOSHelper();

            txtBefore.Text = _QXPOSHelper.qxBefore.ToString();
            txtAfter.Text = _QXPOSHelper.qxAfter.ToString();
            txtHeight.Text = _QXPOSHelper.qxHeight.ToString();
            txtX.Text = _QXPOSHelper.qxX.ToString();
            txtY.Text = _QXPOSHelper.qxY.ToString();
            txtZ.Text = _QXPOSHelper.qxZ.ToString();
            // The stored camera type is used directly as the list index, 0 or 1.
            cboAngle.SelectedIndex = _QXPOSHelper.qxAngle;
            qxBefore = _QXPOSHelper.qxBefore;
            qxAfter = _QXPOSHelper.qxAfter;
            qxX = _QXPOSHelper.qxX;
            qxY = _QXPOSHelper.qxY;
            qxZ = _QXPOSHelper.qxZ;
            qAngle = _QXPOSHelper.qxAngle;
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }

        #region qxPage

        /// <summary>
        /// A new selection replaces every previously loaded camera file. The order of FileNames
        /// decides which plane file each camera file is paired with.
        /// </summary>
        private void btnCamera_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                Title = "选择POS文件",
                Multiselect = true,
            };
            if (fileDialog.ShowDialog() != true)
            {
                return;
            }

            var paths = fileDialog.FileNames.ToList();
            cameraNameList = fileDialog.SafeFileNames;

            CameraList.Clear();

            foreach (var path in paths)
            {
                POSFileParser fileParser = new POSFileParser();
                fileParser.ParseFile(path);
                CameraList.Add(fileParser.GetAllPOS());
            }

            //清空
            lvCamera.ItemsSource = null;
            //绑定数据
            lvCamera.ItemsSource = paths;

        }

        /// <summary>
        /// Plane files are parsed with QXPOSFileParser, not the camera parser. Like the camera
        /// list, a new selection replaces the old one.
        /// </summary>
        private void btnPlane_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                Title = "选择POS文件",
                Multiselect = true,
            };
            if (fileDialog.ShowDialog() != true)
            {
                return;
            }

            var paths = fileDialog.FileNames.ToList();


            PlaneList.Clear();

            foreach (var path in paths)
            {
                PlaneList.Add(QXPOSFileParser.ParseFile(path));
            }

            //清空
            lvPlane.ItemsSource = null;
            //绑定数据
            lvPlane.ItemsSource = paths;

        }
        /// <summary>
        /// Validation runs in this order: the numbers typed in, the file counts, the camera type,
        /// then the record counts per file. Nothing is merged or saved unless every check passes.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(txtBefore.Text, out qxBefore) || !int.TryParse(txtAfter.Text, out qxAfter))
            {
                MessageBox.Show("请输入正确的地面拍照数值！");
                return;
            }

            if (!double.TryParse(txtHeight.Text, out qxHeight))
            {
                MessageBox.Show("请输入正确的航飞高度数值！");
                return;
            }

            if (CameraList.Count == 0 || PlaneList.Count == 0)
            {
                MessageBox.Show("两文件夹内POS文件数量不能为0！");

                return;

            }
            if (CameraList.Count != PlaneList.Count)
            {
                MessageBox.Show("两文件夹内POS文件数量不相等，请检查！");

                return;

            }

            // offset is the number of camera records per shot: 1 for the orthophoto camera and 5
            // for the five-lens camera.
            int offset = 0;
            //获取相机类型
            if (cboAngle.SelectedIndex == 0)
            {
                qAngle = 0;
                offset = 1;

            }
            else if (cboAngle.SelectedIndex == 1)
            {
                qAngle = 1;
                offset = 5;
            }
            else
            {
                MessageBox.Show("相机选择错误！");
                return;
            }


            //判断两个数量是否相等
            for (int i = 0; i < CameraList.Count; i++)
            {
                // Each camera file must hold offset records for every plane record plus the extra
                // shots at both ends. For example, with 10 plane records, qxBefore 2, qxAfter 1
                // and offset 5, the camera file needs (10+2+1)*5 = 65 records.
                if ((PlaneList[i].Count + qxBefore + qxAfter) * offset != CameraList[i].Count)
                {
                    MessageBox.Show($"两文件夹内第{i + 1}个POS文件内的POS数量不相等！");
                    return;
                }
            }

            //融合
            List<List<POSInfo>> mergeResult = new List<List<POSInfo>>();

            // Any exception while merging is shown in a message box and nothing is saved.
            try
            {
                for (int index = 0; index < CameraList.Count; index++)
                {
                    var mergeResultTemp = new List<POSInfo>();
                    // Continuing the example of 65 records, the loops below take camera records
                    // 0–9 as leading shots, 10–59 for the 10 plane records, and 60–64 as trailing
                    // shots.
                    var leftPOS = CameraList[index];
                    var rightPOS = PlaneList[index];

                    #region qxpos
                    //从left中取qxBefore张相片
                    for (int i = 0; i < qxBefore * offset; i++)
                    {
                        if (i >= leftPOS.Count)
                            break;
                        // Leading shots keep the camera's own position and time. They only take
                        // the date of the first plane record.
                        var resultPOS = leftPOS[i].Copy();
                        resultPOS.RtkFlag = 50;
                        resultPOS.HasIMU = true;
                        resultPOS.Date = rightPOS.FirstOrDefault().Date;
                        mergeResultTemp.Add(resultPOS);
                    }

                    //从left、right中获取
                    for (int i = 0; i < rightPOS.Count; i++)
                    {
                        // This is the start of plane record i's group. With offset 5 and qxBefore
                        // 2, i = 3 starts at 3*5 + 2*5 = 25.
                        var index1 = i * offset + qxBefore * offset;

                        //qxpos
                        int cIndex = index1;
                        TimeSpan? cTime = null;
                        if (qAngle == 0)
                        {
                            // On the orthophoto camera each group has a single record, so its own
                            // time is the reference time.
                            cTime = leftPOS[cIndex].Time;
                        }
                        else if (qAngle == 1)
                        {
                            // On the five-lens camera, the group's reference time is the time of
                            // its Down record. If no record in the group is Down, cTime
                            // stays null.
                            for (int j = 0; j < offset; j++)
                            {
                                if (cIndex >= leftPOS.Count)
                                    break;
                                if (leftPOS[cIndex].Direction == CameraDirection.Down)
                                {
                                    cTime = leftPOS[cIndex].Time;
                                }
                                cIndex++;
                            }
                        }

                        for (int j = 0; j < offset; j++)
                        {
                            if (index1 >= leftPOS.Count)
                                break;
                            // Each copy keeps the camera record's other fields, such as Direction,
                            // and takes its date, position, altitude and attitude from the plane
                            // record. RelativeAltitude is always the height typed in by the user.
                            var resultPOS = leftPOS[index1].Copy();
                            //以下叶方为right替换
                            resultPOS.Date = rightPOS[i].Date;
                            resultPOS.Latitude = rightPOS[i].Latitude;
                            resultPOS.Longitude = rightPOS[i].Longitude;
                            resultPOS.RelativeAltitude = qxHeight;
                            resultPOS.AbsoluteAltitude = rightPOS[i].AbsoluteAltitude;
                            resultPOS.Pitch = rightPOS[i].Pitch;
                            resultPOS.Roll = rightPOS[i].Roll;
                            resultPOS.Yaw = rightPOS[i].Yaw;
                            resultPOS.RtkFlag = 50;
                            resultPOS.HasIMU = true;
                            if (resultPOS.Direction != CameraDirection.Down)
                            {
                                // Non-Down records keep their time gap from the group's Down
                                // record, moved onto the plane time. A null cTime makes the result
                                // null.
                                resultPOS.Time = rightPOS[i].Time + (leftPOS[index1].Time - cTime);
                            }
                            else
                            {
                                // Example: if the Down record was taken at 10:00:01, a side record
                                // at 10:00:02, and the plane record is at 12:00:00, the Down copy
                                // gets 12:00:00 and the side copy gets 12:00:01.
                                resultPOS.Time = rightPOS[i].Time;
                            }

                            mergeResultTemp.Add(resultPOS);
                            index1++;
                        }
                    }
                    #endregion

                    #region qxpos

                    //从left中取qxAfter张相片
                    for (int i = leftPOS.Count - qxAfter * offset; i < leftPOS.Count; i++)
                    {
                        if (i >= leftPOS.Count)
                            break;
                        var resultPOS = leftPOS[i].Copy();
                        resultPOS.RtkFlag = 50;
                        resultPOS.HasIMU = true;
                        resultPOS.Date = rightPOS.LastOrDefault().Date;
                        mergeResultTemp.Add(resultPOS);
                    }

                    #endregion

                    mergeResult.Add(mergeResultTemp);

                }
            }
            catch (Exception exc)
            {
                MessageBox.Show($"{exc.Message}");
                return;
            }

            //保存文件夹
            var folderSelectDialog = new FolderSelectDialog
            {
                Title = "选择保存文件夹"
            };
            // Cancelling the folder dialog discards the merge result, and the settings are not
            // saved.
            if (!folderSelectDialog.ShowDialog())
            {
                return;
            }

            //保存qxTool信息
            _QXPOSHelper.qxHeight = qxHeight;
            _QXPOSHelper.SaveFile(qxBefore, qxAfter, qxX, qxY, qxZ, qAngle);


            var directory = folderSelectDialog.FileName;
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The camera files' own names are reused when their count matches. Otherwise the files
            // are numbered 1.txt, 2.txt, and so on, in pairing order.
            if (mergeResult.Count == cameraNameList.Length)
            {
                for (int i = 0; i < mergeResult.Count; i++)
                {
                    string name = cameraNameList[i];
                    string savePath = Path.Combine(directory, name);
                    string error = "";
                    //保存文件
                    try
                    {
                        // Saving stops at the first file that throws or reports an error. Files
                        // written before that stay on disk.
                        POSManager.SaveQXPOSToFile(mergeResult[i], savePath, out error);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show($"{name}出错，{error}");
                        return;
                    }
                    if (!string.IsNullOrEmpty(error))
                    {
                        MessageBox.Show($"{name}出错，{error}");
                        return;
                    }
                }
            }
            else
            {
                for (int i = 0; i < mergeResult.Count; i++)
                {
                    string name = $"{i + 1}.txt";
                    string savePath = Path.Combine(directory, name);
                    string error = "";
                    //保存文件
                    try
                    {
                        POSManager.SaveQXPOSToFile(mergeResult[i], savePath, out error);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show($"{name}出错，{error}");
                        return;
                    }
                    if (!string.IsNullOrEmpty(error))
                    {
                        MessageBox.Show($"{name}出错，{error}");
                        return;
                    }
                }
            }


            // The success message is reached only when every file was saved without error.
            MessageBox.Show($"合并成功！");

        }
        #endregion

        #region qxTool
        /// <summary>
        /// Changing the camera refills the drone list with that camera's drones.
        /// </summary>
        private void cboCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(cboCamera.SelectedItem is SupportDevice selectedDevice)) return;

            cboDrone.ItemsSource = selectedDevice.Drones;
        }

        private void cboDrone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The X/Y/Z offset inputs are shown only for the OTHER drone model.
            if (cboDrone.SelectedItem is SupportDrone selectedDrone && selectedDrone.Model == DroneModel.OTHER)
            {
                OtherGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                OtherGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only the first selected file is parsed for the preview. Every selected file is read
        /// again when saving.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "选择POS文件",
                Multiselect = true
            };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            lstPath = dialog.FileNames.ToList();
            string path = "";
            for (int i = 0; i < lstPath.Count; i++)
            {
                if (i != 0)
                    path += ",";
                path += "\"" + Path.GetFileName(lstPath[i]) + "\"";
            }
            txtPath.Text = path;
            //显示第一个文件
            string firstPath = lstPath.First();
            dgOrigin.ItemsSource = null;
            dgOrigin.ItemsSource = GetPOS(firstPath);
            dgTransformed.ItemsSource = null;
            // A new selection clears any earlier conversion, so Save stays disabled until Convert
            // runs again.
            btnConvert.IsEnabled = true;
            btnSave.IsEnabled = false;
        }

        /// <summary>
        /// Each file is re-read, checked, converted and saved on its own, without needing the
        /// preview.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (cboCamera.SelectedIndex == -1 || cboDrone.SelectedIndex == -1)
            {
                System.Windows.MessageBox.Show("未选择相机型号或无人机型号");
                return;
            }
            var folderSelectDialog = new FolderSelectDialog
            {
                Title = "选择保存文件夹"
            };
            if (!folderSelectDialog.ShowDialog())
            {
                return;
            }
            var saveDirectory = folderSelectDialog.FileName;

            SupportDevice supportDevice = cboCamera.SelectedItem as SupportDevice;
            supportDevice.SelectedDrone = cboDrone.SelectedItem as SupportDrone;
            // Only the OTHER drone takes the X/Y/Z offsets typed in by hand. It is written into
            // the selected drone before the transfer.
            if (supportDevice.SelectedDrone.Model == DroneModel.OTHER && !CreateXYZ(supportDevice.SelectedDrone))
            {
                return;
            }

            // A return inside this lambda ends only the current file. The loop then moves on to
            // the next file, so a message is shown for each file.
            lstPath.ForEach(x =>
            {
                //获取POS
                List<POSInfo> posList = GetPOS(x);
                //确保POS均包含视角信息
                if (posList.Any(y => y.Direction == CameraDirection.None))
                {
                    System.Windows.MessageBox.Show("POS文件(" + x + ")包含没有视角信息的POS，无法进行转换");
                    return;
                }
                //转换
                posList = posList.Select(y => POSManager.Transfer(y, y.Direction, supportDevice)).ToList();

                string fileName = Path.GetFileName(x);

                //保存
                string savePath = Path.Combine(saveDirectory, fileName);
                int n = 1;
                // Existing files are not overwritten. If a.txt exists, the name becomes a(2).txt,
                // then a(3).txt, and so on.
                while (File.Exists(savePath))
                {
                    n++;
                    string newName = string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(x), n,
                        Path.GetExtension(x));
                    savePath = Path.Combine(saveDirectory, newName);
                }
                string error;
                if (!POSManager.SavePOSToFile(posList, savePath, out error))
                {
                    System.Windows.MessageBox.Show("文件(" + x + ")转换失败\r\n" + error);
                    return;
                }
                System.Windows.MessageBox.Show("转换成功！");
                return;

            });

        }

        /// <summary>
        /// Converts only the records shown in the preview grid, which come from the first selected
        /// file. The converted records go into the second grid.
        /// </summary>
        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            if (cboCamera.SelectedIndex == -1 || cboDrone.SelectedIndex == -1)
            {
                System.Windows.MessageBox.Show("未选择相机型号或无人机型号");
                return;
            }
            if (lstPath == null || lstPath.Count == 0)
            {
                System.Windows.MessageBox.Show("未选择POS文件");
                return;
            }
            IList<POSInfo> posList = dgOrigin.ItemsSource as List<POSInfo>;
            if (posList == null)
            {
                return;
            }
            //确保POS均包含视角信息
            if (posList.Any(x => x.Direction == CameraDirection.None))
            {
                System.Windows.MessageBox.Show("POS文件包含没有视角信息的POS，无法进行转换");
                return;
            }
            //转换
            SupportDevice device = cboCamera.SelectedItem as SupportDevice;
            device.SelectedDrone = cboDrone.SelectedItem as SupportDrone;
            if (device.SelectedDrone.Model == DroneModel.OTHER && !CreateXYZ(device.SelectedDrone))
            {
                return;
            }

            posList = posList.Select(x => POSManager.Transfer(x, x.Direction, device)).ToList();

            dgTransformed.ItemsSource = posList;
            //转换后允许保存
            btnSave.IsEnabled = true;
        }

        /// <summary>
        /// The parser is chosen by file extension, ignoring case: .MRK, .XLS/.XLSX, or the generic
        /// POS parser for anything else.
        /// </summary>
        private List<POSInfo> GetPOS(string path)
        {
            string ext = Path.GetExtension(path).ToUpper();
            IFileParser fileParser;
            if (ext == ".MRK")
            {
                fileParser = new MarkFileParser();
            }
            else if (ext == ".XLS" || ext == ".XLSX")
            {
                fileParser = new ExcelFileParser();
            }
            else
            {
                fileParser = new POSFileParser();
            }
            fileParser.ParseFile(path);
            return fileParser.GetAllPOS();
        }

        /// <summary>
        /// When parsing fails, the drone offsets are left unchanged and false is returned, so the
        /// caller stops before the transfer.
        /// </summary>
        private bool CreateXYZ(SupportDrone supportDrone)
        {
            // The checks stop at the first value that fails, and TryParse sets that field to 0.
            // Fields after it keep their previous values, and the page fields are what SaveFile
            // stores.
            if (!double.TryParse(txtX.Text, out qxX) || !double.TryParse(txtY.Text, out qxY) || !double.TryParse(txtZ.Text, out qxZ))
            {
                MessageBox.Show("X,Y,Z请填写正确的数值!");
                return false;
            }
            supportDrone.CameraToPOS.X = qxX;
            supportDrone.CameraToPOS.Y = qxY;
            supportDrone.CameraToPOS.Z = qxZ;
            // HAngle is the horizontal direction of the offset in degrees, and HDistance is its
            // horizontal length. For example, X=3 and Y=4 give HDistance 5 and HAngle about 53.13.
            supportDrone.CameraToPOS.HAngle = Math.Atan2(supportDrone.CameraToPOS.Y, supportDrone.CameraToPOS.X) / Math.PI * 180;
            supportDrone.CameraToPOS.HDistance = Math.Sqrt(Math.Pow(supportDrone.CameraToPOS.X, 2) + Math.Pow(supportDrone.CameraToPOS.Y, 2));



            // The page's current before/after counts, height and camera type are saved along with
            // the new offsets.
            _QXPOSHelper.SaveFile(qxBefore, qxAfter, qxX, qxY, qxZ, qAngle);
            return true;

        }
        #endregion

        private void cboAngle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
