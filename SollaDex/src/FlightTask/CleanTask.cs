/*
 * Deletes the images and POS files of the selected flights, running one worker task per flight
 * plus a monitor task. Workers delete files, record each parent folder in folderName, and raise
 * UpdateEvent as they go. After every worker completes, the monitor removes folders left empty,
 * calls Device.Repair and raises FinishedEvent. Workers and monitor share AbortFlag,
 * IsManualAbort, CleanedCount and MResetEvent, where Reset pauses and Set resumes at the next
 * WaitOne. Init must run before Start so that SelectedFlights and TotalCount are set.
 */
using SollaDex.Device;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SollaDex.Imaging;
using SollaDex.Flight;
using System.Net.NetworkInformation;

namespace SollaDex.FlightTask
{
    public class BaseTask
    {
        /// <summary>
        /// 挑选的航拍架次
        /// </summary>
        public List<IFlight> SelectedFlights { get; set; } = new List<IFlight>();

        /// <summary>
        /// 绑定设备
        /// </summary>
        public IDevice Device { get; set; }

        public BaseTask(IDevice device)
        {
            this.Device = device;
        }


    }
    
    /// <summary>
    /// 清理任务
    /// </summary>
    public class CleanTask : BaseTask
    {
        /// <summary>
        /// 更新事件
        /// </summary>
        public event Action UpdateEvent;

        /// <summary>
        /// 抛出异常事件
        /// </summary>
        public event Action<string> ExceptionEvent;

        /// <summary>
        /// 结束事件
        /// </summary>
        public event Action FinishedEvent;

        /// <summary>
        /// 已清理个数
        /// </summary>
        public int CleanedCount { get; set; }

        /// <summary>
        /// 总个数
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 终止标识
        /// </summary>
        public bool AbortFlag { get; set; }

        /// <summary>
        /// 是否手动终止
        /// </summary>
        public bool IsManualAbort { get; set; }

        /// <summary>
        /// 阻塞事件
        /// </summary>
        public ManualResetEvent MResetEvent = new ManualResetEvent(false);

        /// <summary>
        /// This list is filled by the workers under a lock and is emptied by the monitor once the
        /// cleanup finishes.
        /// </summary>
        public List<string> folderName { get; set; } = new List<string>();
        public CleanTask(IDevice device) : base(device) { }

        public void Init(List<IFlight> selectedFlights)
        {
            SelectedFlights = selectedFlights;

            CleanedCount = 0;

            // 图片个数+架次删除个数+POS删除
            List<ImageInfo> imgInfos = SelectedFlights.SelectMany(x => x.DicImage.Values).SelectMany(x => x).ToList();
            // The total counts every image, one step per flight whose FlightIndex is not -1 (its
            // POS deletion), and one final step. For example, 100 images across two flights, one
            // of them with index -1, gives 100 + 1 + 1 = 102. The final step is counted when the
            // monitor finishes.
            TotalCount = imgInfos.Count + SelectedFlights.Where(x => x.FlightIndex != -1).Count() + 1;
        }

        public void Start()
        {
            Log.Info("开始清理");
            Device.State = DeviceState.Clean;
            IsManualAbort = false;
            AbortFlag = false;

            // 复位信号
            MResetEvent.Set();

            // 启动多线程任务
            List<Task> tasks = new List<Task>();
            // Each flight gets its own task, and that task starts at once, so flights are cleaned
            // in parallel.
            foreach (IFlight flight in SelectedFlights)
            {
                Task task = new Task(delegate ()
                {
                    CleanFlight(flight);
                });
                tasks.Add(task);
                task.Start();
            }

            // The monitor runs until it sees an abort or sees every worker completed. Both paths
            // end by setting the device state back to Connected.
            Task.Run(() =>
            {
                while (true)
                {
                    // 阻塞，直到复位信号
                    MResetEvent.WaitOne();

                    // 查询所有任务是否已完成
                    if (AbortFlag)
                    {
                        if (IsManualAbort)
                        {
                            ExceptionEvent?.Invoke("手动中止拷贝过程");
                        }
                        break;
                    }
                    else if (tasks.All(x => x.IsCompleted))
                    {
                        // Only folders that are now empty are removed. A failure on one folder is
                        // logged, and the remaining folders are still tried.
                        folderName.ForEach(o =>
   {
       if (Directory.Exists(o))
       {
           if (Directory.GetFiles(o).Length == 0)
           {
               try
               {
                   Directory.Delete(o);
               }
               catch (Exception e)
               {
                   Log.Error("CleanTask error, " + e.Message + "\n" + e.StackTrace);
               }
           }
       }
   });
                        try
                        {
                            // When no folder was recorded (no image was deleted), each connected
                            // camera's DCIM subfolders are scanned instead. The first empty one is
                            // deleted, once per flight per camera. Any exception, such as a
                            // missing DCIM folder, is logged and ends the whole scan.
                            if (folderName.Count == 0)
                            {
                                foreach (IFlight flight in SelectedFlights)
                                {
                                    foreach (var item in Device.Cameras)
                                    {
                                        if (item.Value.IsConnected == false)
                                        {
                                            continue;
                                        }
                                        string[] paths = Directory.GetDirectories(System.IO.Path.Combine(item.Value.Path, "DCIM"));
                                        foreach (string path in paths)
                                        {
                                            DirectoryInfo folder = new DirectoryInfo(path);
                                            if (folder.GetFiles().Length == 0)
                                            {
                                                folder.Delete();
                                                break;
                                            }

                                        }

                                    }


                                }
                            }
                        }
                        catch(Exception e)
                        {
                            Log.Error("CleanTask error, " + e.Message + "\n" + e.StackTrace);
                        }
                        
                        folderName.Clear();

                        Log.Info("删除完成");
                        Device.Repair();
                        // This increment is the final step added to TotalCount in Init.
                        CleanedCount++;
                        UpdateEvent?.Invoke();
                        FinishedEvent?.Invoke();
                        break;
                    }
                }
                Device.State = DeviceState.Connected;
            });
        }

        /// <summary>
        /// Deletes one flight's images for direction values 0 to 4, newest index first. It then
        /// deletes the flight's POS file and obsbin file and removes the flight, unless an abort
        /// happened. DicImage must hold a list for each of these five directions, because the
        /// lookup sits outside the try.
        /// </summary>
        private void CleanFlight(IFlight flight)
        {
            // 终止服务关键标志
            bool isCleanFlightAbort = false;

            // 删除照片，每次删除后直接移除当前指针
            for (int i = 0; i < 5; i++)
            {
                CameraDirection dir = (CameraDirection)i;
                List<ImageInfo> images = flight.DicImage[dir];

                // Walking backwards keeps the indexes still to be visited valid while entries are
                // removed.
                for (int j = images.Count - 1; j >= 0; j--)
                {
                    try
                    {
                        // 阻塞，直到复位信号
                        MResetEvent.WaitOne();

                        // The break leaves only the current direction. Each remaining direction
                        // stops at its own first check.
                        if (AbortFlag)
                        {
                            if (IsManualAbort)
                            {
                                ExceptionEvent?.Invoke("手动中止清理过程");
                            }
                            isCleanFlightAbort = true;
                            break;
                        }

                        ImageInfo curImg = images[j];

                        // The file is deleted before the entry is removed, so an image whose
                        // deletion throws stays in the list.
                        File.Delete(curImg.OriginPath);
                        images.Remove(curImg);
                        string folderPath = Path.GetDirectoryName(curImg.OriginPath);
                        // Several flight tasks add folders at the same time, so the list is locked
                        // to keep it free of duplicates.
                        lock (folderName)
                        {
                            if (!folderName.Contains(folderPath))
                            {
                                folderName.Add(folderPath);
                            }
                        }
                        CleanedCount++;
                        UpdateEvent?.Invoke();
                    }
                    catch (Exception e)
                    {
                        // The shared flag makes every other worker stop at its next check, and it
                        // also skips this flight's POS deletion.
                        AbortFlag = true;
                        isCleanFlightAbort = true;
                        Log.Exception(e);
                        ExceptionEvent?.Invoke(e.Message);
                    }
                }
            }

            // 删除架次
            if (flight.FlightIndex != -1 && !isCleanFlightAbort)
            {
                try
                {
                    File.Delete(flight.POSFilePath);
                    if (File.Exists(flight.ObsbinFilePath))
                    {
                        File.Delete(flight.ObsbinFilePath);
                    }
                    CleanedCount++;
                    UpdateEvent?.Invoke();
                }
                catch (Exception e)
                {
                    AbortFlag = true;
                    Log.Exception(e);
                    ExceptionEvent?.Invoke(e.Message);
                }
                // RemoveSelf runs even when deleting the POS or obsbin file threw, because the
                // catch does not return.
                isCleanFlightAbort = false;
                flight.RemoveSelf();
            }
        }





    }
}
