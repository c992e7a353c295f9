/*
 * Copies every camera image into CopyPath, placing each camera's files in a subfolder named by its
 * direction. There is one task per camera, or only the camera at index 4 when the device type is
 * SingleCamera. Init sets the count, and TotalSize is summed on a background task that raises
 * CalculateTotalSizeFinished. A monitor polls once a second for an abort, for CopiedCount reaching
 * TotalCount, or for all tasks completing. On success it logs the duration and average speed and
 * then raises FinishedEvent.
 */
using SollaDex.Device;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace SollaDex.FlightTask
{
    /// <summary>
    /// 拷贝任务
    /// </summary>
    public class CopyImageTask : BaseTask
    {
        /// <summary>
        /// Set to Copying on Start, to Exception or Abort when aborted, and to Finished otherwise.
        /// </summary>
        public CopyState State { get; set; }

        /// <summary>
        /// 计算文件大小完成的回调
        /// </summary>
        public event Action CalculateTotalSizeFinished;

        /// <summary>
        /// 更新事件
        /// </summary>
        public event Action UpdateEvent;

        /// <summary>
        /// 抛出异常事件
        /// </summary>
        public event Action<string> ExceptionEvent;

        /// <summary>
        /// Raised only when the copy ends without an abort.
        /// </summary>
        public event Action FinishedEvent;

        /// <summary>
        /// 拷贝位置
        /// </summary>
        public string CopyPath { get; set; }

        /// <summary>
        /// 已拷贝个数
        /// </summary>
        public int CopiedCount { get; set; }

        /// <summary>
        /// 总个数
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 已拷贝总大小
        /// </summary>
        public long CopiedSize { get; set; }

        /// <summary>
        /// 文件总大小
        /// </summary>
        public long TotalSize { get; set; }

        /// <summary>
        /// 终止标识
        /// </summary>
        public bool AbortFlag { get; set; }
        
        /// <summary>
        /// 是否手动终止
        /// </summary>
        public bool IsManualAbort { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        public CopyImageTask(IDevice device) : base(device) { }

        public void Init()
        {
            CopiedCount = 0;
            CopiedSize = 0;

            List<FileInfo> images = Device.Cameras.Values.SelectMany(x => x.Images).ToList();
            TotalCount = images.Count;

            // Init returns before the sum is ready, so TotalSize keeps its previous value until
            // the event fires.
            Task.Run(delegate () {
                TotalSize = images.Sum(x => x.Length);
                CalculateTotalSizeFinished?.Invoke();
            });
        }

        public void Start()
        {
            Log.Info("开始拷贝照片");
            Device.State = DeviceState.Copy;
            State = CopyState.Copying;

            IsManualAbort = false;
            AbortFlag = false;

            StartTime = DateTime.Now;

            if (!Directory.Exists(CopyPath))
            {
                Directory.CreateDirectory(CopyPath);
            }

            List<Task> tasks = new List<Task>();

            // In single-camera mode only the camera at position 4 in the Values order is copied.
            // The device therefore needs at least five cameras, or the index throws.
            if(Device.Offset.Type == DeviceType.SingleCamera)
            {
                ICamera camera = Device.Cameras.Values.ToList()[4];
                Task task = new Task(delegate ()
                {
                    CopyCamera(camera);
                });
                tasks.Add(task);
                task.Start();
            }
            else
            {
                for (int i = 0; i < Device.Cameras.Count; i++)
                {
                    // A new local on each pass gives each task its own camera, not the last one
                    // from the loop.
                    ICamera camera = Device.Cameras.Values.ToList()[i];
                    Task task = new Task(delegate ()
                    {
                        CopyCamera(camera);
                    });
                    tasks.Add(task);
                    task.Start();
                }
            }


            Task.Run(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    // The abort path returns early, so neither the completion logging nor
                    // FinishedEvent happens.
                    if (AbortFlag)
                    {
                        State = CopyState.Exception;
                        if (IsManualAbort)
                        {
                            State = CopyState.Abort;
                            ExceptionEvent?.Invoke("手动中止拷贝过程");
                        }
                        Device.State = DeviceState.Connected;
                        return;
                    }
                    else if (CopiedCount == TotalCount)
                    {
                        break;
                    }
                    else if (tasks.All(x => x.IsCompleted))
                    {
                        // This covers runs where the tasks end while the count is still short,
                        // such as single-camera mode where TotalCount includes every camera's
                        // images.
                        break;
                    }

                }

                Log.Info("拷贝完成");
                TimeSpan time = DateTime.Now - StartTime;
                // The speed uses TotalSize, not CopiedSize. For example, 2048 MB copied in 64
                // seconds logs 32.00 MB/s.
                double avgSpeed = TotalSize / 1024.0 / 1024.0 / time.TotalSeconds;
                Log.Info(string.Format("拷贝时长：{0:c}", time));
                Log.Info(string.Format("拷贝平均速度：{0:0.00}MB/s", avgSpeed));
                State = CopyState.Finished;
                FinishedEvent?.Invoke();
                Device.State = DeviceState.Connected;
            });
        }

        private void CopyCamera(ICamera camera)
        {
            string cameraPath = System.IO.Path.Combine(CopyPath, Camera.DirectionNameAbbr[camera.Direction]);
            if (!Directory.Exists(cameraPath))
            {
                Directory.CreateDirectory(cameraPath);
            }

            foreach (FileInfo image in camera.Images)
            {
                try
                {
                    if (AbortFlag) break;

                    string destFile = System.IO.Path.Combine(cameraPath, image.Name);
                    // CopyTo without overwrite throws when the destination file already exists,
                    // and that exception aborts the whole copy.
                    image.CopyTo(destFile);

                    CopiedSize += image.Length;
                    CopiedCount++;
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
