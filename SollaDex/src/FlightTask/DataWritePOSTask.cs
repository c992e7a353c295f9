/*
 * Rewrites the image files of the selected flights in place, spread over five parallel tasks, and
 * reports progress through events. Call Init before Start to build the image list and reset the
 * counters. A background monitor checks every second and ends on abort or when the workers finish.
 * It restores the device to Connected, and only a normal finish raises FinishedEvent.
 */
using SollaDex.Common;
using SollaDex.Device;
using SollaDex.Flight;
using SollaDex.Imaging;
using SollaDex.KML;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SollaDex.FlightTask
{
	public class DataWritePOSTask : BaseTask
	{
        public List<ImageInfo> Images { get; set; }

		public int WritedCount { get; set; }

		public int TotalCount { get; set; }

		public bool AbortFlag { get; set; }

		public bool IsManualAbort { get; set; }
		private bool exceptionFlag { get; set; }

		public event Action UpdateEvent;

		public event Action<string> ExceptionEvent;

		public event Action FinishedEvent;

		private object addLock = new object();
		public DataWritePOSTask(IDevice device) : base(device)
        {
		}

		/// <summary>
		/// Flattens every image list of every selected flight into one list.
		/// </summary>
		public void Init()
		{
			Images = SelectedFlights.SelectMany(x => x.DicImage.Values).SelectMany(x => x).ToList();
			TotalCount = Images.Count;
			WritedCount = 0;
		}

		public void Start()
		{
            Log.Info("开始写POS");
            Device.State = DeviceState.Copy;
			IsManualAbort = false;
			AbortFlag = false;
			exceptionFlag = false;
			int threadCount = 5;
			int completed = 0;
			List<Task> tasks = new List<Task>();
			for (int i = 0; i < threadCount; i++)
			{
				// Worker i takes indices i, i+5, i+10 and so on. With 12 images, worker 2 gets 2
				// and 7.
				int startIndex = i;
				Task task = new Task((Action)delegate
				{
					int j;
					for (j = startIndex; j < Images.Count; j += threadCount)
					{	
						ImageInfo imageInfo = Images[j];
						if (AbortFlag)
						{
							break;
						}
						try
						{
							// If Modify or Save fails, that image is logged and skipped. Any other
							// failure sets AbortFlag, which stops every worker at its next image.
							imageInfo.ReadFile();
							try
							{
								imageInfo.Modify(null);
								imageInfo.Save(imageInfo.FilePath);
							}
							catch (Exception)
							{
								Log.Error($"照片:”{imageInfo.OriginPath}“有异常，EXIF信息缺失");
								continue;
							}
							lock (addLock)
							{
								WritedCount++;
							}
							this.UpdateEvent?.Invoke();
						}
						catch (Exception ex)
						{
							AbortFlag = true;
							exceptionFlag = true;
							Log.Exception(ex);
							this.ExceptionEvent((ex.Message));
                            Main.Instance.IsWorking = false;
                            return;
                        }
					}
					completed++;
				});
				tasks.Add(task);
				task.Start();
			}
			// After an abort the monitor returns without FinishedEvent, and it raises
			// ExceptionEvent only when the abort was manual.
			Task.Run(delegate
			{
				do
				{
					Task.Delay(1000).Wait();
					if (AbortFlag)
					{
						if (IsManualAbort)
						{
							this.ExceptionEvent("手动中止拷贝过程");
						}
						Device.State = DeviceState.Connected;
						return;
					}
					if (completed == threadCount)
					{
						break;
					}
				}
				while (!tasks.All(x => x.IsCompleted));
				this.FinishedEvent?.Invoke();
				Main.Instance.IsWorking = false;
                Device.State = DeviceState.Connected;
            });
		}
	}
}
