/*
 * A WPF page with two tools. The merge tool pairs each camera POS file with the aircraft POS file
 * at the same list position and checks that the record counts fit the ground-shot and lens
 * settings. It then writes camera records that take position and attitude from the aircraft
 * records, and copies the ground shots before and after the flight unchanged. The convert tool
 * loads POS files in several formats, passes each record through POSManager.Transfer for the
 * chosen camera and drone, previews the first file and saves them all. Settings come from
 * QXPOSHelper on load and are written back after a merge and whenever custom offsets are applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;

using SollaDex.POS;
using SollaDex.Device;
using SollaDex.UI.Control;
using System.Windows.Controls;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// QXPOSTransformPage.xaml 的交互逻辑
    /// </summary>
    public partial class QXPOSTransformPage : Page
    {
        public string OutPutPath;
        // 照相前后的轨迹数
        public int qxBefore;
        public int qxAfter;
        public double qxHeight;
        /// <summary>
        /// Camera-to-POS offsets read from the X, Y and Z boxes by CreateXYZ. They are passed to
        /// every SaveFile call so that the stored offsets are rewritten with these values.
        /// </summary>
        private double qxX;
        private double qxY;
        private double qxZ;
        /// <summary>
        /// Index of the chosen cboAngle item: 0 is orthographic and 1 is five-lens. It is set in
        /// btnOK_Click and saved with the other settings.
        /// </summary>
        private int qAngle;

        /// <summary>
        /// Files chosen for the convert tool. btnConvert_Click previews only the first;
        /// btnSave_Click processes all of them.
        /// </summary>
        private List<string> lstPath = new List<string>();
        private List<string> angleList = new List<string> { "正射相机", "五镜头相机"};
        /// <summary>
        /// File names without folders from the last camera-file selection. They name the merge
        /// outputs when their count matches the result count; otherwise the outputs are numbered.
        /// </summary>
        private string[] cameraNameList = new string[0];       

        /// <summary>
        /// 相机POS集合
        /// </summary>
        public List<List<POSInfo>> CameraList { get; set; }
        /// <summary>
        /// 飞机POS集合
        /// </summary>
        public List<List<QXPOS>> PlaneList { get; set; }
        /// <summary>
        /// Created in Page_Loaded; the handlers that save settings call it and so depend on the
        /// page having loaded.
        /// </summary>
        private QXPOSHelper _QXPOSHelper;

        public QXPOSTransformPage()
        {
            InitializeComponent();
           
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

            // Both collections are created on load, not in the constructor, so the file handlers
            // assume Page_Loaded has already run.
            CameraList = new List<List<POSInfo>>();
            PlaneList = new List<List<QXPOS>>();
            OutPutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Transfer");

            // 相机选择
            cboCamera.ItemsSource = SupportDevice.GetSupportDeviceList();
            // Selecting the first camera raises cboCamera_SelectionChanged, which fills the drone
            // list.
            cboCamera.SelectedIndex = 0;
            // 相机角度选择
            cboAngle.ItemsSource = angleList;
            // The custom-offset grid stays hidden until a drone of model OTHER is chosen.
            OtherGrid.Visibility = System.Windows.Visibility.Collapsed;

            _QXPOSHelper = new QXPOSHelper();
            txtBefore.Text = _QXPOSHelper.qxBefore.ToString();
            txtAfter.Text = _QXPOSHelper.qxAfter.ToString();
            txtHeight.Text = _QXPOSHelper.qxHeight.ToString();
            txtX.Text = _QXPOSHelper.qxX.ToString();
            txtY.Text = _QXPOSHelper.qxY.ToString();
            txtZ.Text = _QXPOSHelper.qxZ.ToString();
            cboAngle.SelectedIndex = _QXPOSHelper.qxAngle;
            // The fields are seeded from the stored settings, so a SaveFile call made before the
            // user edits anything writes the loaded values back.
            qxBefore = _QXPOSHelper.qxBefore;
            qxAfter = _QXPOSHelper.qxAfter;
            qxX = _QXPOSHelper.qxX;
            qxY = _QXPOSHelper.qxY;
            qxZ = _QXPOSHelper.qxZ;
            qAngle = _QXPOSHelper.qxAngle;
        }
     
        private void Label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }
      

        private void btnCamera_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "选择POS文件",
                Multiselect = true//多选
            };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            var CameraPath = dialog.FileNames.ToList();
            cameraNameList = dialog.SafeFileNames;
            // A new selection replaces all earlier camera files. Cancelling the dialog above keeps
            // the previous ones.
            CameraList.Clear();
            // 解析文件
            foreach (var item in CameraPath)
            {
                // Each file gets its own parser and its own inner list, kept in the order the
                // dialog returns the names.
                POSFileParser posFileParser = new POSFileParser();
                posFileParser.ParseFile(item);
                CameraList.Add(posFileParser.GetAllPOS());
            }

            // Clearing ItemsSource before reassigning it makes the list view rebuild its rows.
            lvCamera.ItemsSource = null;
            lvCamera.ItemsSource = CameraPath;
        }

        private void btnPlane_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "选择POS文件",
                Multiselect = true//多选
            };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            var PlanePath = dialog.FileNames.ToList();
            PlaneList.Clear();
            // 解析文件
            foreach (var item in PlanePath)
            {
                // Aircraft files are paired with camera files only by position, so both selections
                // must list their files in matching order.
                PlaneList.Add(QXPOSFileParser.ParseFile(item));
            }

            lvPlane.ItemsSource = null;
            lvPlane.ItemsSource = PlanePath;
        }

        /// <summary>
        /// 合并
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // 数值是否合法
            if (!int.TryParse(txtBefore.Text, out qxBefore) || !int.TryParse(txtAfter.Text, out qxAfter))
            {
                MyMessageBox.Show("请输入正确的地面拍照数值！", "提示");
                return;
            }
            if (!double.TryParse(txtHeight.Text, out qxHeight))
            {
                MyMessageBox.Show("请输入正确的航飞高度数值！", "提示");
                return;
            }

            // 判断POS文件数量
            if (CameraList.Count == 0 || PlaneList.Count == 0)
            {
                MyMessageBox.Show("两文件夹内POS文件数量不能为0！", "提示");
                return;
            }
            if (CameraList.Count != PlaneList.Count)
            {
                MyMessageBox.Show("两文件夹内POS文件数量不相等，请检查！", "提示");
                return;
            }

            // num is the number of camera records that belong to one aircraft record: 1 for
            // orthographic and 5 for five-lens.
            int num = 0;
            // 判断相机是 正射还是五相
            if (cboAngle.SelectedIndex == 0)
            {
                qAngle = 0;
                // 正射
                num = 1;
            }
            else if (cboAngle.SelectedIndex == 1)
            {
                qAngle = 1;
                // 五相
                num = 5;
            }      
            else
            {
                MyMessageBox.Show("相机选择错误！", "提示");
                return;
            }

            // 判断飞机POS文件数量是否一致
            for (int i = 0; i < CameraList.Count; i++)
            {
                // Example: 10 aircraft records, 2 shots before, 3 after, five-lens; the camera
                // file must hold (10 + 2 + 3) * 5 = 75 records.
                if ((PlaneList[i].Count + qxBefore + qxAfter) * num != CameraList[i].Count)
                {
                    MyMessageBox.Show($"两文件夹内第{i + 1}个POS文件内的POS数量不相等！","提示");
                    return;
                }
            }

            #region 合并
            // One output list is built per camera/aircraft pair, in the same order as CameraList.
            List<List<POSInfo>> fileList = new List<List<POSInfo>>();           
            try
            {
                for (int i = 0; i < CameraList.Count; i++)
                {
                    List<POSInfo> posList = new List<POSInfo>();
                    var cList = CameraList[i];
                    var pList = PlaneList[i];
                    // 取照相前数量
                    for (int h = 0; h < qxBefore * num; h++)
                    {
                        if (h >= cList.Count)
                        {
                            break;
                        }
                        POSInfo camera = cList[h].Copy();
                        camera.RtkFlag = 50;
                        camera.HasIMU = true;
                        // 日期取飞机POS集合中的第一个
                        camera.Date = pList.FirstOrDefault().Date;
                        posList.Add(camera);
                    }

                    // 合并
                    for (int j = 0; j < pList.Count; j++)
                    {
                        // Continuing the example: j = 0 gives index 10 and j = 1 gives 15, so
                        // aircraft record j owns camera records index through index + 4.
                        int index = j * num + qxBefore * num;
                        // indexF scans the group for the down-looking lens without moving index,
                        // which the copy loop below needs at the start of the group.
                        int indexF = index;
                        // If no lens in the group is Down, t_p stays zero, and a non-down lens
                        // then gets plane.Time plus its own original time.
                        TimeSpan? t_p = TimeSpan.Zero;
                        // 判断是否是正射
                        if (qAngle == 0)
                        {
                            // 正射飞机和相机帧数一致
                            t_p = cList[indexF].Time;
                        }
                        else if (qAngle == 1)
                        {
                            // 是五向相机，取下视镜头的时间
                            for (int k = 0; k < num; k++)
                            {

                                if(indexF >= cList.Count)
                                {
                                    break;
                                }
                                // If more than one lens in a group reports Down, the last one sets
                                // t_p.
                                if (cList[indexF].Direction == CameraDirection.Down)
                                {
                                    t_p = cList[indexF].Time;
                                }                               
                                indexF++;
                            }                            
                        }

                        // 添加相机数据
                        for (int k = 0; k < num; k++)
                        {
                            if (index >= cList.Count)
                            {
                                break; 
                            }
                            var plane = pList[j];
                            POSInfo camera = cList[index].Copy();
                            // Date, position and attitude come from the aircraft record and
                            // relative altitude from the height box. Every other field keeps the
                            // camera record's value.
                            camera.Date = plane.Date;
                            camera.Latitude = plane.Latitude;
                            camera.Longitude = plane.Longitude;
                            // 相对高度为航飞高度
                            camera.RelativeAltitude = qxHeight;
                            camera.AbsoluteAltitude = plane.AbsoluteAltitude;
                            camera.Pitch = plane.Pitch;
                            camera.Roll = plane.Roll;
                            camera.Yaw = plane.Yaw;
                            camera.RtkFlag = 50;
                            camera.HasIMU = true;

                            // 非下视镜头按与下视镜头的时间差推算时间
                            if (camera.Direction != CameraDirection.Down)
                            {                                
                                // Example: down lens at 10:00:01.0, forward lens at 10:00:01.2,
                                // aircraft time 09:59:59.5; the forward lens gets 09:59:59.7. A
                                // null on either side makes the result null.
                                TimeSpan? ts_p_z = camera.Time - t_p;
                                camera.Time = plane.Time + ts_p_z;
                            }
                            else
                            {
                                camera.Time = plane.Time;
                            }

                            posList.Add(camera);
                            index++;
                        }
                    }


                    // With the example, this starts at 75 - 15 = 60 and copies records 60 to 74,
                    // so the three blocks together cover every camera record once.
                    for (int h = cList.Count - (qxAfter * num); h < cList.Count; h++)
                    {
                        if (h >= cList.Count)
                        {
                            break;
                        }
                        POSInfo camera = cList[h].Copy();
                        camera.RtkFlag = 50;
                        camera.HasIMU = true;
                        // Shots after the flight take the date of the last aircraft record.
                        camera.Date = pList.LastOrDefault().Date;
                        posList.Add(camera);
                    }

                    fileList.Add(posList);
                }

            }
            catch (Exception ex)
            {
                // Any exception during merging is shown, and nothing is written or saved.
                MyMessageBox.Show(ex.Message, "提示");
                return;
            }


            // 保存到txt中
            FolderSelectDialog dialog = new FolderSelectDialog
            {
                Title = "选择保存文件夹"
            };
            // Cancelling the folder choice discards the merge result and leaves the settings file
            // untouched.
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            
            // 保存参数
            _QXPOSHelper.qxHeight = qxHeight;
            _QXPOSHelper.SaveFile(qxBefore, qxAfter, qxX, qxY, qxZ, qAngle);

            string dir = dialog.FileName;
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // 根据相机文件名进行命名
            if (fileList.Count == cameraNameList.Length)
            {
                for (int i = 0; i < fileList.Count; i++)
                {
                    string name = cameraNameList[i];
                    string path = Path.Combine(dir, name);
                    string errMsg = "";
                    try
                    {
                        POSManager.SaveQXPOSToFile(fileList[i], path, out errMsg);
                    }
                    catch
                    {
                        // An exception or a returned error text ends the loop. Files written
                        // before the failure remain.
                        MyMessageBox.Show($"{name}出错，{errMsg}", "提示");
                        return;
                    }
                    // Returned error text also stops the loop, so any files after the failing one
                    // are not written.
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        MyMessageBox.Show($"{name}出错，{errMsg}", "提示");
                        return;
                    }
                }
            }
            else
            {
                for (int i = 0; i < fileList.Count; i++)
                {
                    // 文件名称叠加 {0}.txt
                    string name = $"{i + 1}.txt";
                    string path = Path.Combine(dir, name);
                    string errMsg = "";

                    try
                    {
                        POSManager.SaveQXPOSToFile(fileList[i], path, out errMsg);
                    }
                    catch
                    {
                        MyMessageBox.Show($"{name}出错，{errMsg}", "提示");
                        return;
                    }
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        MyMessageBox.Show($"{name}出错，{errMsg}", "提示");
                        return;
                    }
                }

            }
            // This message is reached only when every output file was saved without an exception
            // or error text.
            MyMessageBox.Show("合并成功！","提示");
            #endregion

        }

        private void cboCamera_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SupportDevice supportDevice = cboCamera.SelectedItem as SupportDevice;
            if (supportDevice == null)
            {
                return;
            }
            // The drone list is replaced for each camera. A selection that is not a SupportDevice
            // is ignored.
            cboDrone.ItemsSource = supportDevice.Drones;
        }

        private void cboDrone_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SupportDrone supportDrone = cboDrone.SelectedItem as SupportDrone;
            if (supportDrone != null && supportDrone.Model == DroneModel.OTHER)
            {
                // Choosing a drone of model OTHER shows the X, Y and Z boxes that CreateXYZ reads.
                OtherGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                OtherGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
       

        private void btnSelect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Title = "选择POS文件",
                Multiselect = true//多选
            };


            if (dialog.ShowDialog() != true)
            {
                return;
            }
            // The new selection replaces the old list. Names are shown quoted and comma-joined,
            // e.g. "a.txt","b.mrk".
            lstPath = dialog.FileNames.ToList();

            // 多选时，显示名称
            string sR = "";
            for (int i = 0; i < lstPath.Count; i++)
            {
                if (i != 0) sR += ",";
                sR += "\"" + Path.GetFileName(lstPath[i]) + "\"";
            }
            txtPath.Text = sR;
            // 默认只有第一条路径
            var path = lstPath.First();            
            // Only the first file is parsed for the preview, and the old converted view is
            // cleared.
            dgOrigin.ItemsSource = null;
            dgOrigin.ItemsSource = GetPOS(path);
            dgTransformed.ItemsSource = null;

            // Save stays disabled until Convert has run on the new selection.
            btnConvert.IsEnabled = true;
            btnSave.IsEnabled = false;
        }


        private void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FolderSelectDialog dialog1 = new FolderSelectDialog
            {
                Title = "选择保存文件夹"
            };


            if (dialog1.ShowDialog() != true)
            {
                return;
            }

            string dir = dialog1.FileName;

            SupportDevice device = cboCamera.SelectedItem as SupportDevice;
            if (device == null || !(cboDrone.SelectedItem is SupportDrone))
            {
                MyMessageBox.Show("未选择相机型号或无人机型号", "提示");
                return;
            }
            // The chosen drone is stored on the device object, which Transfer receives together
            // with each record.
            device.SelectedDrone = cboDrone.SelectedItem as SupportDrone;
            // A missing device or drone selection is reported above, as in btnConvert_Click.
            if (device.SelectedDrone.Model == DroneModel.OTHER && !CreateXYZ(device.SelectedDrone))
            {
                return;
            }

            // Each file is handled on its own. A return inside the lambda skips only that file,
            // the next file is still processed, and a success message appears for each file saved.
            lstPath.ForEach(x =>
            {
                var list = GetPOS(x);
                if (list.Any(y => y.Direction == CameraDirection.None))
                {
                    MyMessageBox.Show($"POS文件({x})包含没有视角信息的POS，无法进行转换", "提示");
                    return;
                }
         

                // Each record is transformed using its own lens direction.
                list = list.Select(y =>
                {
                    return POSManager.Transfer(y, y.Direction, device);
                }).ToList();
                string fileName = Path.GetFileName(x);
                string path = Path.Combine(dir, fileName);

                // 文件已存在时追加序号
                int count = 1;
                // An existing a.txt leads to a(2).txt, then a(3).txt, until a free name is found.
                while (File.Exists(path))
                {
                    count++;
                    string newName = string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(x), count, Path.GetExtension(x));
                    path = Path.Combine(dir, newName);
                }

                if (POSManager.SavePOSToFile(list, path, out string errMsg) == false)
                {
                    MyMessageBox.Show($"文件({ x})转换失败\r\n" + errMsg, "提示");
                    return;
                }

                MyMessageBox.Show("转换成功！", "提示");
            });
        }

        private List<POSInfo> GetPOS(string path)
        {
            // The extension is compared in upper case. .MRK and .XLS/.XLSX pick their own parsers,
            // and any other extension goes to POSFileParser.
            string ext = Path.GetExtension(path).ToUpper();
            IFileParser parser;
            if (ext == ".MRK")
            {
                parser = new MarkFileParser();
            }
            else if (ext == ".XLS" || ext == ".XLSX")
            {
                parser = new ExcelFileParser();
            }
            else
            {
                parser = new POSFileParser();
            }

            parser.ParseFile(path);
            return parser.GetAllPOS();
        }       

        private void btnConvert_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (cboCamera.SelectedIndex == -1 || cboDrone.SelectedIndex == -1)
            {
                MyMessageBox.Show("未选择相机型号或无人机型号", "提示");
                return;
            }
            else if (lstPath == null || lstPath.Count == 0)
            {
                MyMessageBox.Show("未选择POS文件", "提示");
                return;
            }
            // Conversion works on the preview grid's data, so only the first selected file is used
            // here.
            if (!(dgOrigin.ItemsSource is List<POSInfo> list))
            {
                return;
            }
            else if (list.Any(x => x.Direction == CameraDirection.None))
            {
                MyMessageBox.Show("POS文件包含没有视角信息的POS，无法进行转换", "提示");
                return;
            }

            SupportDevice device = cboCamera.SelectedItem as SupportDevice;
            device.SelectedDrone = cboDrone.SelectedItem as SupportDrone;
            if (device.SelectedDrone.Model == DroneModel.OTHER && !CreateXYZ(device.SelectedDrone))
            {
                return;
            }
            // The result is only displayed. btnSave_Click reparses and transforms every file
            // itself instead of using this list.
            list = list.Select(x => POSManager.Transfer(x, x.Direction, device)).ToList();
            dgTransformed.ItemsSource = list;
            btnSave.IsEnabled = true;
        }
       
        private bool CreateXYZ(SupportDrone supportDrone)
        {
            // All three values must parse. If any fails, the method returns false before the
            // drone's offsets are changed.
            if (!double.TryParse(txtX.Text, out qxX) || !double.TryParse(txtY.Text, out qxY) || !double.TryParse(txtZ.Text, out qxZ))
            {
                MyMessageBox.Show("X,Y,Z请填写正确的数值!", "提示");
                return false;
            }
            supportDrone.CameraToPOS.X = qxX;
            supportDrone.CameraToPOS.Y = qxY;
            supportDrone.CameraToPOS.Z = qxZ;
            // HAngle is atan2(Y, X) converted to degrees and HDistance is the horizontal length.
            // Example: X = 3, Y = 4 gives HDistance 5 and HAngle about 53.13.
            supportDrone.CameraToPOS.HAngle = Math.Atan2(supportDrone.CameraToPOS.Y, supportDrone.CameraToPOS.X) / Math.PI * 180;
            supportDrone.CameraToPOS.HDistance = Math.Sqrt(Math.Pow(supportDrone.CameraToPOS.X, 2) + Math.Pow(supportDrone.CameraToPOS.Y, 2));

            // The offsets are saved together with the current merge values, which come from load
            // or the last merge attempt.
            _QXPOSHelper.SaveFile(qxBefore, qxAfter, qxX, qxY, qxZ, qAngle);
            return true;
        }
    

        private void cboAngle_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void Label2_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // This hides the page itself, whereas Label_MouseDown navigates back.
            this.Visibility = System.Windows.Visibility.Collapsed;          
        }
    }
}
