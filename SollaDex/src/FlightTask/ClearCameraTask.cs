/*
 * Deletes every image file on every camera of the device, with one task per camera and a monitor
 * task that polls once a second. Workers raise UpdateEvent for each file they delete. The monitor
 * stops on an abort, or on all workers completing, in which case it calls Device.Repair and raises
 * FinishedEvent. Init must run before Start to set TotalCount.
 */
using SollaDex.Device;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SollaDex.FlightTask
{
    /// <summary>
    /// 清理相机任务
    /// </summary>
    public class ClearCameraTask: BaseTask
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

        public ClearCameraTask(IDevice device): base(device) { }

        public void Init()
        {
            CleanedCount = 0;
            List<FileInfo> allImages = Device.Cameras.Values.SelectMany(x => x.Images).ToList();
            // The extra step is counted by the monitor on completion. For example, three cameras
            // with 50 images each give 151.
            TotalCount = allImages.Count + 1;
        }

        public void Start()
        {
            Log.Info("开始清理相机");
            Device.State = DeviceState.Clean;

            IsManualAbort = false;
            AbortFlag = false;

            List<Task> tasks = new List<Task>();
            foreach (ICamera camera in Device.Cameras.Values)
            {
                Task task = new Task(delegate ()
                {
                    ClearCamera(camera);
                });
                tasks.Add(task);
                task.Start();
            }

            Task.Run(() =>
            {
                while (true)
                {
                    // Because of the one-second poll, completion or an abort is noticed up to a
                    // second late.
                    Thread.Sleep(1000);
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
                        Log.Info("清理相机完成");
                        Device.Repair();
                        CleanedCount++;
                        UpdateEvent?.Invoke();
                        FinishedEvent?.Invoke();
                        break;
                    }

                }

                // The state returns to Connected on both the abort path and the completion path.
                Device.State = DeviceState.Connected;

            });
        }

        /// <summary>
        /// Deletes the camera's image files from last to first, removing each entry after its file
        /// is gone, so the loop indexes stay valid.
        /// </summary>
        private void ClearCamera(ICamera camera)
        {
            for (int i = camera.Images.Count - 1; i >= 0; i--)
            {
                try
                {
                    // An exception sets the flag, so this camera stops at the next file and the
                    // other cameras stop at their next check.
                    if (AbortFlag) break;
                    camera.Images[i].Delete();
                    camera.Images.RemoveAt(i);
                    CleanedCount++;
                    UpdateEvent?.Invoke();
                }
                catch (Exception e)
                {
                    AbortFlag = true;
                    Log.Exception(e);
                    ExceptionEvent?.Invoke(e.Message);
                }
            }

        }



    }
}
