/*
 * Copies the images and POS files of the selected flights from a device into CopyPath, then can
 * build PPK folders, Excel blocks and transformed POS exports. Init or InitByDB first resets the
 * per-image flags and counts. Start then runs one worker task per camera direction (only Down for
 * a single-camera device) plus one POS task, all sharing AbortFlag, the progress counters and the
 * DB, while a monitor task polls once a second until the work ends or is aborted. Every counted
 * image goes through AddCopiedImage, which feeds both the progress events and the two byte windows
 * that GetCopySpeed reads. The State setter writes to DB, so DB must be set before State is
 * assigned.
 */
using Newtonsoft.Json;
using SollaDex.Device;
using SollaDex.Flight;
using SollaDex.Helper;
using SollaDex.Imaging;
using SollaDex.KML;
using SollaDex.POS;
using SollaDex.MivaLia;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SollaDex.FlightTask
{
    public class CopyTask : BaseTask
    {
        /// <summary>
        /// Raised only by Init, from the background thread that sums file lengths, once TotalSize
        /// is ready.
        /// </summary>
        public event Action CalculateTotalSizeFinished;

        /// <summary>
        /// Raised from AddCopiedImage after each counted image, so it fires on worker threads,
        /// possibly from several directions at once.
        /// </summary>
        public event Action UpdateEvent;

        /// <summary>
        /// Carries an error text from a worker or the monitor; after a non-manual abort this is the
        /// only signal, since the monitor does not raise FinishedEvent then.
        /// </summary>
        public event Action<string> ExceptionEvent;

        /// <summary>
        /// Raised when copying and post-processing end normally, or when the user declines to
        /// overwrite existing folders.
        /// </summary>
        public event Action FinishedEvent;

        public string CopyPath { get; set; }

        public CopyConfig CopyConfig { get; set; }

        /// <summary>
        /// Tested per image through CheckInKML; images outside it are treated as ignored.
        /// </summary>
        public KMLFilter KMLFilter { get; set; } = new KMLFilter();

        /// <summary>
        /// The monitor compares this with TotalCount to decide whether all images are handled, and
        /// skipped and filtered images count toward it too.
        /// </summary>
        public int CopiedCount { get; set; }

        public int TotalCount { get; set; }

        public long CopiedSize { get; set; }

        /// <summary>
        /// Filled asynchronously, so it can still read 0 until the summing task ends.
        /// </summary>
        public long TotalSize { get; set; }

        /// <summary>
        /// Shared stop signal: each worker checks it before every image or flight, and any worker
        /// that fails sets it, which also stops the others and the monitor.
        /// </summary>
        public bool AbortFlag { get; set; }

        /// <summary>
        /// Only when this is true does the monitor set State to Abort and report a manual stop.
        /// </summary>
        public bool IsManualAbort { get; set; }

        public DateTime StartTime { get; set; }

        /// <summary>
        /// When true, Start skips the overwrite prompt for flight folders that already exist.
        /// </summary>
        public bool ContinueCopy { get; set; }

        private CopyState state;

        /// <summary>
        /// Every assignment is persisted through DB.UpdateTaskState, so setting State while DB is
        /// null throws a NullReferenceException.
        /// </summary>
        public CopyState State
        {
            get { return state; }
            set
            {
                state = value;
                DB.UpdateTaskState(state);
            }
        }

        /// <summary>
        /// Counts GetCopySpeed calls within the current window; after 5 calls the windows swap.
        /// </summary>
        private int copySizeCount;
        /// <summary>
        /// copyTime and copyTime2 are the start times of the two alternating speed windows.
        /// </summary>
        private DateTime copyTime;
        private DateTime copyTime2;

        /// <summary>
        /// Picks which dictionary AddCopiedImage adds bytes to: dicCopySize when true, dicCopySize2
        /// when false.
        /// </summary>
        private bool copySizeFlag = true;
        private Dictionary<CameraDirection, long> dicCopySize = new Dictionary<CameraDirection, long>();
        private Dictionary<CameraDirection, long> dicCopySize2 = new Dictionary<CameraDirection, long>();

        public CopyTaskDB DB { get; set; }

        public SupportDevice TargetDevice { get; set; }

        public string SEDBConnectString { get; set; }

        public string TaskDBConnectString { get; set; }

        public CopyTask(IDevice device) : base(device)
        {

        }

        /// <summary>
        /// Prepares a fresh copy by clearing Copied and Ignored on every image of SelectedFlights
        /// and setting TotalCount synchronously, while TotalSize is summed on a thread-pool task.
        /// Start does not reset these counters, so this method or InitByDB has to run first.
        /// </summary>
        public void Init()
        {
            CopiedCount = 0;
            CopiedSize = 0;
            var images = SelectedFlights.SelectMany(x => x.DicImage.Values).SelectMany(x => x).ToList();
            images.ForEach(x =>
            {
                x.Copied = false;
                x.Ignored = false;
            });
            TotalCount = images.Count;
            Task.Run(() =>
            {
                TotalSize = images.Sum(x => x.FileLength);
                CalculateTotalSizeFinished?.Invoke();
            });
        }

        /// <summary>
        /// Resumes a task stored in DB: the flight list comes from DB.DicFlightID, and each image's
        /// Copied flag is then restored from DB.CheckImageCopied. Unlike Init it leaves Ignored
        /// untouched and raises no event when TotalSize is ready.
        /// </summary>
        public void InitByDB()
        {
            SelectedFlights = DB.DicFlightID.Keys.ToList();
            CopiedCount = 0;
            CopiedSize = 0;
            var images = SelectedFlights.SelectMany(x => x.DicImage.Values).SelectMany(x => x).ToList();
            images.ForEach(x =>
            {
                x.Copied = false;
            });
            TotalCount = images.Count;
            foreach (var flight in SelectedFlights)
            {
                // Visits the direction values 0 through 4 for every flight, so DicImage must hold
                // an entry for each of them.
                for (int i = 0; i < 5; i++)
                {
                    var dir = (CameraDirection)i;
                    foreach (var image in flight.DicImage[dir])
                    {
                        image.Copied = DB.CheckImageCopied(flight, dir, image);
                    }
                }
            }
            Task.Run(() =>
            {
                TotalSize = images.Sum(x => x.FileLength);
            });
        }

        /// <summary>
        /// Runs on the caller's thread up to the overwrite prompt, then hands the rest to
        /// background tasks and returns at once; completion is reported through FinishedEvent or
        /// ExceptionEvent.
        /// </summary>
        public void Start()
        {
            Log.Info("开始拷贝");
            Device.State = DeviceState.Copy;
            IsManualAbort = false;
            AbortFlag = false;
            if (!Directory.Exists(CopyPath))
            {
                Directory.CreateDirectory(CopyPath);
            }
            // A DB that is already set, as after InitByDB, is reused; otherwise a new task record
            // is created from the current settings.
            if (DB == null)
            {
                DB = ShareDB.NewCopyTaskDB(Device, SelectedFlights, CopyPath, CopyConfig, TargetDevice, KMLFilter);
            }
            State = CopyState.Copying;
            StartTime = DateTime.Now;
            copyTime = StartTime;
            copyTime2 = StartTime;
            copySizeCount = 0;
            copySizeFlag = true;
            // Both speed windows start empty and share StartTime, so the first GetCopySpeed
            // readings span the whole run so far.
            Camera.Directions.ForEach(x =>
            {
                dicCopySize[x] = 0;
                dicCopySize2[x] = 0;
            });
            #region 拷贝文件夹是否已存在
            // Collects the names of flight folders already present, each prefixed with a slash:
            // with existing folders A and B the text becomes "/A/B".
            string exitFolders = "";
            foreach (var flight in SelectedFlights)
            {
                if (Directory.Exists(Path.Combine(CopyPath, flight.FlightName)))
                {
                    exitFolders += "/" + flight.FlightName;
                }
            }
            if (!(string.IsNullOrEmpty(exitFolders)) && !ContinueCopy)
            {
                string transMsg = "";
                if (Config.Language == Language.Chinese)
                {
                    transMsg = "文件夹(" + exitFolders + ")已存在，是否覆盖？";
                }
                else
                {
                    transMsg = "The folder(" + exitFolders + ") already exists. Do you want to overwrite the folder?";
                }
                // Declining ends the task before any worker starts: State becomes Finished,
                // FinishedEvent is raised, DB is disconnected and the device returns to Connected.
                if (!(UI.Control.MyMessageBox.ShowYesNo(transMsg, "Warning")))
                {
                    State = CopyState.Finished;
                    FinishedEvent?.Invoke();
                    DB.Disconnect();
                    Device.State = DeviceState.Connected;
                    return;
                }
            }
            #endregion

            List<Task> lstTask = new List<Task>();
            // A single-camera device copies only the Down direction; otherwise there is one task
            // per entry in Camera.Directions. The POS task is added in both cases.
            if (Device.Offset.Type == DeviceType.SingleCamera)
            {
                var t = new Task(() => CopyCamera(CameraDirection.Down));
                lstTask.Add(t);
                t.Start();
            }
            else
            {
                Camera.Directions.ForEach(x =>
                {
                    var t = new Task(() => CopyCamera(x));
                    lstTask.Add(t);
                    t.Start();
                });
            }
            var t2 = new Task(() => CopyPOS());
            lstTask.Add(t2);
            t2.Start();
            Task.Run(() =>
            {
                // 等待拷贝完成
                bool aborted = false;
                // The loop ends on abort, when CopiedCount reaches TotalCount, or when every task
                // has completed, whichever comes first.
                do
                {
                    Thread.Sleep(1000);
                    if (AbortFlag)
                    {
                        aborted = true;
                        break;
                    }
                } while (CopiedCount != TotalCount && !lstTask.All(x => x.IsCompleted));
                // An abort set by a worker failure leaves State unchanged and raises no event
                // here, because the worker has already reported the error through ExceptionEvent.
                if (aborted)
                {
                    if (IsManualAbort)
                    {
                        State = CopyState.Abort;
                        ExceptionEvent.Invoke("手动中止拷贝过程");
                    }
                }
                else
                {
                    // 千寻拷贝link2 POS文件
                    if (Config.VersionLine == "Mivalia")
                    {
                        // Flights with FlightIndex -1 are left out of this PPK step and also of
                        // the Excel step below.
                        var copyFlights = SelectedFlights.Where(s => s.FlightIndex != -1).ToList();

                        foreach (var flight in copyFlights)
                        {
                            var escapedPPK = Path.Combine(CopyPath, flight.FlightName, flight.FlightName + "_ppk");
                            if (!Directory.Exists(escapedPPK))
                            {
                                Directory.CreateDirectory(escapedPPK);
                            }
                            if (CopyConfig.CreateMrkFile)
                            {
                                var mrkOutPath = Path.Combine(escapedPPK, flight.FlightName + ".mrk");
                                // The offset passed is -(28800 - 18) = -28782, as a double.
                                ConvertMarkHelper.CreateMrkFile(flight.POSFilePath, mrkOutPath, Convert.ToDouble(-(8 * 60 * 60 - 18)));
                            }

                            if (!string.IsNullOrEmpty(flight.ObsbinFilePath))
                            {
                                var obsbinOutPath = Path.Combine(escapedPPK, Path.GetFileName(flight.ObsbinFilePath));
                                // File.Copy is called with overwrite, so an obsbin file that
                                // already exists in the target folder is replaced.
                                System.IO.File.Copy(flight.ObsbinFilePath, obsbinOutPath, true);
                            }
                        }
                    }
                    // Each post-processing step below has its own try block, so a failure is
                    // logged and the remaining steps and flights still run.
                    if (CopyConfig.GenerateExcel)
                    {
                        State = CopyState.GenExcel;
                        var copyFlights = SelectedFlights.Where(x => x.FlightIndex != -1).ToList();
                        foreach (var flight in copyFlights)
                        {
                            var blockPath = Path.Combine(CopyPath, flight.FlightName);
                            try
                            {
                                CCExcelMaker.Create(blockPath, Device, new List<IFlight>() { flight }, CopyConfig.Coordinate, flight.FlightName);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(string.Format("生成Block_{0}出错：{1}", flight.FlightName, ex));
                            }

                            //镜头畸变参数文件
                            try
                            {
                                if (Device.GPS.IsConnected)
                                {
                                    // Copies the device's camera info folder into a subfolder
                                    // named after the device SN inside the block folder, and only
                                    // while the GPS is connected.
                                    FolderIOHelper.CopyDirectory(Device.GPS.cameraInfoPath, Path.Combine(blockPath, Device.SN), true, "opt");
                                }

                            }
                            catch (Exception ex)
                            {
                                Log.Error(string.Format("生成畸变文件出错：{0}+{1}", blockPath, ex));
                            }


                            try
                            {
                                // For example, a flight with FlightIndex 2 is exported to
                                // TransformedPOS2.txt inside its own folder.
                                var posCSVpath = Path.Combine(blockPath, string.Format("TransformedPOS{0}.txt", flight.FlightIndex));

                                string pposMsg;

                                if (flight.ExportPOS(posCSVpath, CopyConfig, KMLFilter, out pposMsg))
                                {
                                    Log.Info($"架次“{flight.FlightName}”导出精准POS");
                                }
                                else
                                {
                                    Log.Info($"架次“{flight.FlightName}”导出精准POS失败--" + pposMsg);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error("ExportPOS错误, " + ex.Message + "|" + ex.StackTrace);
                            }

                            try
                            {
                                //中文版拷贝《POS文件使用说明.txt》
                                if (Config.Language == Language.Chinese)
                                {
                                    // Resolved against the process's current directory, not
                                    // against the copy target.
                                    var posInstructions = Path.Combine(Directory.GetCurrentDirectory(), "other\\POS_Instructions.txt");
                                    if (File.Exists(posInstructions))
                                    {
                                        // Copied without overwrite, so if the target file already
                                        // exists File.Copy throws and the catch only logs it.
                                        File.Copy(posInstructions, Path.Combine(blockPath, "POS文件使用说明.txt"));
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                Log.Error("拷贝【POS文件使用说明.txt】异常, " + ex.Message + "|" + ex.StackTrace);
                            }
                        }
                        // After the per-flight blocks, one combined block covering all exported
                        // flights is written at CopyPath with an empty name.
                        if (copyFlights.Count != 0)
                        {
                            try
                            {
                                CCExcelMaker.Create(CopyPath, Device, copyFlights, CopyConfig.Coordinate, "");
                            }
                            catch (Exception ex)
                            {
                                Log.Error(string.Format("生成Block出错：{0}", ex));
                            }
                        }
                    }
                    Log.Info("拷贝完成");
                    var ts = DateTime.Now - StartTime;
                    // Averages over the whole run using TotalSize, which includes skipped and
                    // filtered images; for example, 2147483648 bytes in 100 s gives 2048 / 100 =
                    // 20.48 MB/s.
                    var speed = TotalSize / 1024.0 / 1024.0 / ts.TotalSeconds;
                    Log.Info(string.Format("拷贝时长：{0:c}", ts));
                    Log.Info(string.Format("拷贝平均速度：{0:0.00}MB/s", speed));
                    State = CopyState.Finished;
                    FinishedEvent?.Invoke();
                }
                // Runs after both the normal and the aborted path, so the device returns to
                // Connected once the monitor ends.
                DB.Disconnect();
                Device.State = DeviceState.Connected;
            });
        }



        /// <summary>
        /// Returns per-direction and total rates in FileLength units per second, using two
        /// alternating windows. AddCopiedImage adds bytes into one window while the other keeps its
        /// older bytes, and the rate is the sum of both divided by the time since the older window
        /// started. Every 5 calls the flag flips, and the window that becomes active is cleared and
        /// restarted at the current time, so each reading spans between 5 and about 10 calls back.
        /// It returns false when the total is 0, including when Start never filled the dictionaries
        /// and the lookup throws.
        /// </summary>
        public bool GetCopySpeed(out double total, out Dictionary<CameraDirection, double> dicSpeed)
        {
            dicSpeed = new Dictionary<CameraDirection, double>();
            DateTime nt = DateTime.Now;
            DateTime ot = copySizeFlag ? copyTime2 : copyTime;
            double s = (nt - ot).TotalSeconds;
            try
            {
                foreach (var dir in Camera.Directions)
                {
                    var t = dicCopySize[dir] + dicCopySize2[dir];
                    dicSpeed[dir] = t / s;
                }
                total = dicSpeed.Values.Sum();
            }
            catch
            {
                total = 0;
            }
            copySizeCount++;
            // Example: calls 1 to 5 read with the flag true; on the fifth call the flag turns
            // false, copyTime2 moves to now and dicCopySize2 is cleared, so calls 6 to 10 measure
            // from copyTime with the bytes from both windows.
            if (copySizeCount >= 5)
            {
                copySizeCount = 0;
                copySizeFlag = !copySizeFlag;
                if (copySizeFlag)
                {
                    copyTime = nt;
                    Camera.Directions.ForEach(x => dicCopySize[x] = 0);
                }
                else
                {
                    copyTime2 = nt;
                    Camera.Directions.ForEach(x => dicCopySize2[x] = 0);
                }
            }
            return total != 0;
        }

        /// <summary>
        /// Copies one direction for all flights in order, on its own task and concurrently with the
        /// other directions.
        /// </summary>
        private void CopyCamera(CameraDirection direction)
        {
            foreach (var flight in SelectedFlights)
            {
                CopyFlight(flight, direction);
            }
        }

        /// <summary>
        /// Creates the flight and direction folders, then walks at most CopyConfig.CopyMaxCount
        /// images of this direction, stopping at the first iteration that sees AbortFlag. Each
        /// image is either recognized as already copied, dropped by a filter, redirected to the
        /// ignored-photos folder, or written. Each of these ends in AddCopiedImage; errors instead
        /// set AbortFlag and report through ExceptionEvent.
        /// </summary>
        private void CopyFlight(IFlight flight, CameraDirection direction)
        {
            var flightPath = Path.Combine(CopyPath, flight.FlightName);
            if (!Directory.Exists(flightPath))
            {
                Directory.CreateDirectory(flightPath);
            }
            Log.Info("架次" + flight.FlightName + Camera.DirectionName[direction] + "开始拷贝");
            var allPOS = flight.GetAllPOS();
            if (allPOS.Count(x => x.RelativeAltitude != null) > 0)
            {
                allPOS.Max(x => x.RelativeAltitude == null ? 0 : (double)x.RelativeAltitude);
            }
            var directionName = Camera.DirectionNameAbbr[direction];
            var cameraFolder = Path.Combine(flightPath, directionName);
            if (!Directory.Exists(cameraFolder))
            {
                Directory.CreateDirectory(cameraFolder);
            }
            var lstImages = flight.DicImage[direction];
            Log.Info(string.Format("架次：{0}，方向：{1}，照片数：{2}", flight.FlightName, direction, lstImages.Count));
            for (int i = 0; i < lstImages.Count && i < CopyConfig.CopyMaxCount; i++)
            {
                try
                {
                    if (AbortFlag)
                    {
                        break;
                    }
                    var image = lstImages[i];
                    int assignedIndex;
                    if (flight.FlightIndex == -1)
                    {
                        //关联拍摄的POS文件的数量也应该是和图像文件的数量一致。
                        assignedIndex = i + 1;
                    }
                    else
                    {
                        // IndexOf gives -1 when the image's POS is not in the list, which yields
                        // index 0.
                        assignedIndex = flight.DicPOS[direction].IndexOf(image.POS) + 1;
                    }
                    // With FlightIndex 3, abbreviation X, no custom content and index 42 the name
                    // is "3X00042.JPG"; with custom content "abc" it becomes "3X_abc_00042.JPG". A
                    // FlightIndex of 0 or below adds no prefix.
                    var newName = string.Format("{0}{1}{2}{3:D5}.JPG", flight.FlightIndex <= 0 ? "" : flight.FlightIndex.ToString(), directionName, string.IsNullOrEmpty(flight.FlightCustomContent) ? "" : "_" + flight.FlightCustomContent + "_", assignedIndex);
                    var newFilePath = Path.Combine(cameraFolder, newName);
                    // 新型号设备照片是唯一ID命名
                    if (SupportDevice.IsNewerModel(Device.Offset.Model))
                    {
                        newFilePath = Path.Combine(cameraFolder, flight.DicImage[direction][i].FileName);
                    }
                    // Applies only when the Copied flag, as restored by InitByDB, is set and the
                    // target file exists; such images are counted but are not added again to DB or
                    // to the speed windows.
                    if (image.Copied && File.Exists(newFilePath))
                    {
                        // 已拷贝过
                        AddCopiedImage(flight, direction, image, true, true);
                        image.FilePath = newFilePath;
                        image.TransferedPOS.TransferedId = image.FileName;
                        continue;
                    }
                    // A null RelativeAltitude never counts as low, because the lifted comparison
                    // with null is false.
                    if (image.POS.RtkFlag >= (int)CopyConfig.CopyRtkLevel && (!CopyConfig.IgnoreLow || !(image.POS.RelativeAltitude < CopyConfig.IgnoreLowHeight)) && KMLFilter.CheckInKML(image.TransferedPOS))
                    {
                        // 满足RTK等级、高度和KML范围要求，复制保存照片
                    }
                    else
                    {
                        image.Ignored = true;
                        // Both options count the image as handled and record it in DB without
                        // writing any file.
                        if (CopyConfig.NotCopyIgnore)
                        {
                            // 不拷贝忽略照片
                            AddCopiedImage(flight, direction, image, true, false);
                            continue;
                        }
                        else if (CopyConfig.IgnoreRemove)
                        {
                            // 拷贝时过滤
                            AddCopiedImage(flight, direction, image, true, false);
                            continue;
                        }
                        else
                        {
                            string title = (Config.Language == Language.Chinese) ? "拷贝忽略照片" : "Copy Ignored Photos";
                            // Otherwise ignored images go under
                            // CopyPath\<title>\<flight>\<direction abbreviation>, keeping the same
                            // file-name rule.
                            var allPath = Path.Combine(CopyPath, title + "\\" + flight.FlightName + "\\" + Camera.DirectionNameAbbr[direction]);
                            newFilePath = Path.Combine(allPath, newName);
                            // 新型号设备照片是唯一ID命名
                            if (SupportDevice.IsNewerModel(Device.Offset.Model))
                            {
                                newFilePath = Path.Combine(allPath, flight.DicImage[direction][i].FileName);
                            }
                        }
                    }

                    var dir = Path.GetDirectoryName(newFilePath);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    Thread.Sleep(5);
                    // Metadata is written only for flights with FlightIndex above 0; if reading,
                    // changing or saving fails, the original file is copied unchanged instead, so
                    // the image is still delivered.
                    if (CopyConfig.WriteMetadata || CopyConfig.RotatePhoto)
                    {
                        try
                        {
                            image.ReadFile();
                            if (flight.FlightIndex > 0 && CopyConfig.WriteMetadata)
                            {
                                image.Modify(CopyConfig);
                            }
                            if (CopyConfig.RotatePhoto)
                            {
                                image.Rotate();
                            }
                            image.Save(newFilePath);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("照片:”" + lstImages[i].OriginPath + "“有异常，" + ex.Message + "，" + ex.StackTrace);
                            NOPOSCopy(image, newFilePath);
                        }
                    }
                    else
                    {
                        NOPOSCopy(image, newFilePath);
                    }
                    // Reached only after a successful write, since NOPOSCopy throws on failure.
                    image.TransferedPOS.TransferedId = image.FileName;
                    AddCopiedImage(flight, direction, image, false, false);
                }
                catch (IOException ex)
                {
                    // Any failure stops this direction and, through AbortFlag, all other workers
                    // and the monitor, which treats it as a non-manual abort.
                    AbortFlag = true;
                    Log.Exception(ex);
                    ExceptionEvent?.Invoke((string)Application.Current.FindResource("copyExceptionTip"));
                }
                catch (Exception ex)
                {
                    AbortFlag = true;
                    Log.Error("照片:”" + lstImages[i].OriginPath + "“有异常，建议提取出来！");
                    Log.Exception(ex);
                    ExceptionEvent?.Invoke(ex.Message);
                }
            }
            Log.Info(string.Format("架次：{0}，方向：{1}，拷贝{2}", flight.FlightName, direction, AbortFlag ? "中止" : "完成"));
        }

        /// <summary>
        /// Copies the original file with overwrite, trying up to 3 times with a one-second pause
        /// between tries. An IOException with one specific volume-error text is not retried and
        /// throws at once. After the third failure it sets AbortFlag and throws, naming
        /// image.FilePath, which has not yet been set to the new path. On success image.FilePath
        /// becomes the new path.
        /// </summary>
        private void NOPOSCopy(ImageInfo image, string newPath)
        {
            int times = 3;
            bool copyRight = false;
            while (times > 0)
            {
                try
                {
                    File.Copy(image.OriginPath, newPath, true);
                    copyRight = true;

                }
                catch (Exception ex)
                {
                    if ((ex is IOException) && ex.Message == "无法完成操作，因为卷有问题。请运行 chkdsk 并重试")
                    {
                        throw new Exception(("检测到相机有问题，硬盘需要进行修复，请运行chkdsk修复完成后再进行拷贝。"));
                    }
                    Log.Error("拷贝照片异常：" + image.OriginPath);
                    Log.Exception(ex);
                    times--;
                    Log.Info("再次尝试拷贝剩余次数：" + times.ToString());
                    if (times <= 0)
                    {
                        AbortFlag = true;
                        if (Device is VirtualDevice)
                        {
                            throw new Exception((Config.Language == Language.Chinese ? "无法拷贝图片：" : "Unable to copy the image: ") + image.FilePath + ("\r\n请检查照片是否被占用。"));
                        }
                        throw new Exception((Config.Language == Language.Chinese ? "无法拷贝图片：" : "Unable to copy the image: ") + image.FilePath + ("\r\n请检查相机连接是否稳定或照片是否被占用。"));
                    }
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            if (!copyRight)
            {
                throw new Exception(("error 06190932"));
            }
            image.FilePath = newPath;
        }

        /// <summary>
        /// Runs as its own task: for each flight it copies the POS file into the flight folder as
        /// FlightName plus the original extension, and keeps a second, timestamped copy under
        /// other\copied_pos. Flights without a POS path are skipped. Once AbortFlag is set the
        /// remaining flights are skipped too, though their folders are still created.
        /// </summary>
        private void CopyPOS()
        {
            foreach (var flight in SelectedFlights)
            {
                var flightPath = Path.Combine(CopyPath, flight.FlightName);
                if (!Directory.Exists(flightPath))
                {
                    Directory.CreateDirectory(flightPath);
                }
                try
                {
                    if (AbortFlag)
                    {
                        continue;
                    }
                    DB.ExecuteAdd();
                    if (!string.IsNullOrWhiteSpace(flight.POSFilePath))
                    {
                        var extension = System.IO.Path.GetExtension(flight.POSFilePath);
                        var newPath = System.IO.Path.Combine(flightPath, flight.FlightName + extension);
                        // For a backup device the POS is exported through ExportBackUpPOS, and a
                        // raw copy is made instead when that export throws.
                        if (Device.IsBackupDevice)
                        {
                            try
                            {
                                flight.ExportBackUpPOS(newPath, out string msg, false);
                            }
                            catch (Exception)
                            {
                                System.IO.File.Copy(flight.POSFilePath, newPath, true);
                                Log.Info($"架次“{flight.FlightName}”导出备用机POS失败");
                            }
                        }
                        else
                        {
                            System.IO.File.Copy(flight.POSFilePath, newPath, true);
                        }
                        // A relative path, so it resolves against the process's current directory.
                        var posFolder = "other\\copied_pos";
                        if (!Directory.Exists(posFolder))
                        {
                            Directory.CreateDirectory(posFolder);
                        }

                        // The timestamp runs down to millionths of a second, as in
                        // pos_<flight>_<yyyyMMdd-HHmmss-ffffff><extension>, so each copy of a
                        // flight gets its own file name.
                        var copyPosPath = System.IO.Path.Combine(posFolder, string.Format("pos_{0}_{1:yyyyMMdd-HHmmss-ffffff}{2}", flight.FlightName, DateTime.Now, extension));
                        if (Device.IsBackupDevice)
                        {
                            try
                            {
                                flight.ExportBackUpPOS(copyPosPath, out string msg, false);
                            }
                            catch (Exception)
                            {
                                System.IO.File.Copy(flight.POSFilePath, copyPosPath, true);
                                Log.Info($"架次“{flight.FlightName}”导出备用机copy POS失败");
                            }
                        }
                        else
                        {
                            System.IO.File.Copy(flight.POSFilePath, copyPosPath, true);
                        }
                        Log.Info("架次" + flight.FlightName + " POS文件拷贝完成");
                    }
                }
                catch (Exception ex)
                {
                    // A POS failure also stops the image workers through AbortFlag.
                    AbortFlag = true;
                    Log.Exception(ex);
                    ExceptionEvent?.Invoke(ex.Message);
                }
            }
        }

        /// <summary>
        /// Records one handled image by marking it copied, adding its length to CopiedSize,
        /// incrementing CopiedCount and raising UpdateEvent. The skip flag keeps skipped and
        /// filtered images out of the speed windows, and alreadyAddDB avoids writing a record that
        /// DB already holds.
        /// </summary>
        private void AddCopiedImage(IFlight flight, CameraDirection direction, ImageInfo image, bool skip, bool alreadyAddDB)
        {
            image.Copied = true;
            var fileLength = image.FileLength;
            CopiedSize += fileLength;
            CopiedCount++;
            UpdateEvent?.Invoke();
            if (!alreadyAddDB)
            {
                DB.AddCopiedImage(flight, direction, image, 50);
            }

            if (!skip)
            {
                // Bytes go into whichever window GetCopySpeed currently treats as the active one.
                if (copySizeFlag)
                {
                    dicCopySize[direction] += fileLength;
                }
                else
                {
                    dicCopySize2[direction] += fileLength;
                }
            }
        }
    }
}
