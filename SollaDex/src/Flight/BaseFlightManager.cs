/*
 * Splits a device's camera images into flights, one per POS file, and pairs each image it assigns
 * with a POS record for its camera direction. GenerateFlight takes the generate lock and calls
 * ResetFlight to build flights from the POS files. It then runs one strategy, chosen by the
 * configured method and the device model: folder-number matching (AnalyzeFlightNormal2),
 * time-based grouping (AnalyzeFlightByTime and its grouping and matching helpers), or sequential
 * pairing in either direction. The time-based helpers pass their results to each other through the
 * dicPOSGroup and dicImageGroup fields, so they must run in the order AnalyzeFlightByTime calls
 * them. Images that no flight takes go to RemainImageFlight, which CheckImageMatch reports
 * alongside each flight.
 */
using SollaDex.Device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using SollaDex.POS;
using SollaDex.Imaging;
using System.Windows;
using SollaDex.UI.Control;

namespace SollaDex.Flight
{
    public class BaseFlightManager
    {
        /// <summary>
        /// Raised inside the generate lock before any strategy runs. GenerateFlightFinished is
        /// raised only when generation ends without an exception, so a failed run fires Started
        /// alone.
        /// </summary>
        public event Action GenerateFlightStarted;
        public event Action GenerateFlightFinished;

        /// <summary>
        /// Fixed date used as a "no time" marker: CreatePOSGroup and TryMatchCount treat a POS
        /// record whose CreateTime equals it as having no usable timestamp, and RemainImageFlight
        /// carries it as its flight date.
        /// </summary>
        public static DateTime MinDate {
            get {
                return new DateTime(2014, 1, 1);
            }
        }

        public IDevice Device { get; set; }
        /// <summary>
        /// Passed to POSManager.Transfer for every paired image. It is separate from Device.Offset,
        /// which supplies the device type, model and drone name used elsewhere in this class.
        /// </summary>
        public SupportDevice Offset { get; set; }

        /// <summary>
        /// generateLock serializes GenerateFlight calls. removeLock only serializes RemoveFlight
        /// calls with each other, because GenerateFlight holds the other lock.
        /// </summary>
        private object generateLock = new object();
        private object removeLock = new object();

        /// <summary>
        /// State for the time-based path. dicImageGroup holds each camera's images split into runs
        /// by write time (CreateImageGroup). dicImageGroup2 holds those runs merged to one per
        /// non-empty POS group (CombineImageGroup or TryMatchGroup). dicImageGroup3 holds the final
        /// per-flight image lists after surplus images are removed (TryMatchCount).
        /// </summary>
        private Dictionary<CameraDirection, List<List<FileInfo>>> dicImageGroup = new Dictionary<CameraDirection, List<List<FileInfo>>>();
        private Dictionary<CameraDirection, List<List<FileInfo>>> dicImageGroup2 = new Dictionary<CameraDirection, List<List<FileInfo>>>();
        private Dictionary<CameraDirection, List<List<FileInfo>>> dicImageGroup3 = new Dictionary<CameraDirection, List<List<FileInfo>>>();

        /// <summary>
        /// dicPOSGroup keeps a copy of each flight's POS list per direction, indexed like Flights,
        /// and dicPOSGroup2 holds the trimmed lists that TryMatchCount pairs with dicImageGroup3.
        /// CombineImageGroup may empty a list in dicPOSGroup; every later step then treats that
        /// flight as having no POS for the direction.
        /// </summary>
        private Dictionary<CameraDirection, List<List<POSInfo>>> dicPOSGroup = new Dictionary<CameraDirection, List<List<POSInfo>>>();
        private Dictionary<CameraDirection, List<List<POSInfo>>> dicPOSGroup2 = new Dictionary<CameraDirection, List<List<POSInfo>>>();

        /// <summary>
        /// Per-direction image lists read from the cameras in the constructor. The sequential
        /// strategies read from here, while the folder-based and time-based analyses read
        /// Device.Cameras directly.
        /// </summary>
        public Dictionary<CameraDirection, List<FileInfo>> Images { get; set; } = new Dictionary<CameraDirection, List<FileInfo>>();


        public List<FileInfo> POSFiles { get; set; } = new List<FileInfo>();

        

        /// <summary>
        /// Folder and POS-file packages for the folder-based analyses, rebuilt on each run;
        /// posPackages is replaced by a sorted copy partway through.
        /// </summary>
        private List<ImagePackage> imagePackages = new List<ImagePackage>();
        private List<PosPackage> posPackages = new List<PosPackage>();

        /// <summary>
        /// Collects images no flight could claim; index -1 and MinDate keep it apart from real
        /// flights. ClearFlight rebuilds it with the same index, name and date.
        /// </summary>
        public IFlight RemainImageFlight { get; set; } = new BaseFlight() { FlightIndex = -1,FlightName= Config.Language == Language.Chinese ? "其他照片" : "Other Photos", FlightDate = MinDate };
        public List<IFlight> Flights { get; set; } = new List<IFlight>();

        public BaseFlightManager(IDevice device)
        {
            // Device must be set before the loop below reads its cameras and GPS.
            Device = device;
            Camera.Directions.ForEach(x =>
            {
                Images[x] = Device.Cameras[x].Images;
            });
            POSFiles = Device.GPS.POSFiles;
            // A VirtualDevice gets a fresh SupportDevice as Offset; any other device uses
            // Config.TargetDevice.
            if (device is VirtualDevice)
            {
                Offset = new SupportDevice();
            }
            else
            {
                Offset = Config.TargetDevice;
            }
        }


        /// <summary>
        /// new 架次选配
        /// </summary>
        /// <returns></returns>
        private bool AnalyzeFlightNormal2()
        {
            // Empties a flight's per-direction POS and image lists before refilling.
            // ClearDicDirectionData below empties the dictionary-keyed lists for one direction and
            // is only called for directions that have image folders.
            void ClearDirectionData(IFlight flight)
            {
                flight.BackPOS.Clear();
                flight.DownPOS.Clear();
                flight.FrontPOS.Clear();
                flight.LeftPOS.Clear();
                flight.RightPOS.Clear();

                flight.BackImage.Clear();
                flight.DownImage.Clear();
                flight.FrontImage.Clear();
                flight.LeftImage.Clear();
                flight.RightImage.Clear();
            }
            void ClearDicDirectionData(CameraDirection dp, IFlight flight)
            {
                flight.DicImage[dp].Clear();
                flight.DicPOS[dp].Clear();
            }
            


            // Pairs POS files with image folders by number. POS files are ordered by the number in
            // their name and each camera's folders by the number at the end of the folder name,
            // both descending, and the j-th of each go together. Any exception is logged and
            // becomes false; examples are a direction lacking a folder at position j, or fewer POS
            // packages than Down folders. GenerateFlight then rebuilds the flights and falls back
            // to AnalyzeFlightByOrderDesc.
            try
            {
                imagePackages.Clear();
                posPackages.Clear();

                // Indexes Flights by POS file position, relying on ResetFlight having added one
                // flight per POS file in POSFiles order. A POS file whose name is not a key in its
                // flight's DictPosInfos gets no package, which moves every later package one
                // position up in the pairing.
                for (int i = 0; i < POSFiles.Count; i++)
                {
                    var posFile = POSFiles[i];
                    var posName = Path.GetFileNameWithoutExtension(posFile.FullName);
                    if (Flights[i].DictPosInfos.TryGetValue(posName, out List<POSInfo> values))
                    {
                        var posCount =  values.Count;
                        int pFileIndex = 0;
                        // A non-numeric name leaves FileIndex at 0, so that file sorts after every
                        // positively numbered file in the descending order below.
                        int.TryParse(Path.GetFileNameWithoutExtension(posFile.Name),out pFileIndex);

                        var package = new PosPackage()
                        {
                            FileCreatedTime = posFile.CreationTime,
                            fileName = posFile.Name,
                            FilePath = posFile.FullName,
                            FileIndex = pFileIndex,
                            PosInfos = values
                        };
                        posPackages.Add(package);
                    }
                }
                posPackages = posPackages.OrderByDescending(s=>s.FileIndex).ToList();
                for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
                {
                    var direction = (CameraDirection)i;
                    Device.Cameras[direction].Images.ForEach(s =>
                    {
                        // The key puts the direction index before the folder name. Same-named
                        // folders on different cameras therefore stay separate packages, while all
                        // images of one folder on one camera land in one package, in the camera's
                        // list order.
                        var unique = $"{i}_{s.Directory.Name}";
                        var currentPackage = imagePackages.FirstOrDefault(x => x.UniqueFolder == unique);
                        if (currentPackage == null)
                        {
                          
                            var folderIndex = 0;
                    
                            var len = s.Directory.Name.Length;
                            // Takes the last three characters of the folder name as its number, so
                            // a folder ending in "012" gets 12. A non-numeric ending gives 0, and
                            // a name shorter than three characters throws, which ends the analysis
                            // with false.
                            int.TryParse(s.Directory.Name.Substring(len-3),out folderIndex);
                            currentPackage = new ImagePackage()
                            {
                                CameraDirection = direction,
                                FolderCreatedTime = s.Directory.CreationTime,
                                UniqueFolder = unique,
                                FolderPath = s.Directory.FullName,
                                FolderName = s.Directory.Name,
                                Images = new List<FileInfo>(),
                                FolderIndex = folderIndex
                            };
                            imagePackages.Add(currentPackage);
                        }
                        currentPackage.Images.Add(s);
                    });
                }

                // Highest folder numbers come first, matching the descending POS order. The number
                // of Down folders decides how many flights are filled below.
                var downpackages =  imagePackages.Where(s => s.CameraDirection == CameraDirection.Down).OrderByDescending(s=>s.FolderIndex).ToList();
               var frontpackages = imagePackages.Where(s => s.CameraDirection == CameraDirection.Front).OrderByDescending(s=>s.FolderIndex).ToList();
                var backpackages = imagePackages.Where(s => s.CameraDirection == CameraDirection.Back).OrderByDescending(s=>s.FolderIndex).ToList();
                var leftpackages = imagePackages.Where(s => s.CameraDirection == CameraDirection.Left).OrderByDescending(s=>s.FolderIndex).ToList();
                var rightpackages = imagePackages.Where(s => s.CameraDirection == CameraDirection.Right).OrderByDescending(s=>s.FolderIndex).ToList();
                Dictionary<CameraDirection, List<ImagePackage>> totaldict = new Dictionary<CameraDirection, List<ImagePackage>>();
                totaldict.Add(CameraDirection.Down, downpackages);
                totaldict.Add(CameraDirection.Front, frontpackages);
                totaldict.Add(CameraDirection.Back, backpackages);
                totaldict.Add(CameraDirection.Left, leftpackages);
                totaldict.Add(CameraDirection.Right, rightpackages);

                // Reversing Flights makes index j count back from the last flight, so the
                // highest-numbered folder and POS file go to the last flight. The list is reversed
                // back before returning true.
                Flights.Reverse();

                for (int j = 0; j < downpackages.Count; j++)
                {
                    // Flights beyond the number of Down folders are left as ResetFlight built
                    // them. Down folders beyond the number of flights are ignored.
                    if (j < Flights.Count)
                    {
                        IFlight flight = Flights[j];
                        ClearDirectionData(flight);

                        for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
                        {
                            var direction = (CameraDirection)i;
                            // A direction with no folders at all is skipped and its lists are not
                            // cleared. A direction with fewer than j+1 folders throws on the index
                            // below.
                            if (totaldict[direction].Count > 0)
                            {
                                ClearDicDirectionData(direction, flight);
                                List<POSInfo> posInfo = posPackages[j].PosInfos.Where(s => s.Direction == direction).ToList();
                                // Images and POS records are paired by position within the folder.
                                // With 50 images and 48 records, images 48 and 49 get an empty
                                // POSInfo. Records beyond the image count never reach DicPOS.
                                for (int k = 0; k < totaldict[direction][j].Images.Count; k++)
                                {
                                    FileInfo file = totaldict[direction][j].Images[k];
                                    POSInfo info = null;
                                    if (k < posInfo.Count)
                                    {
                                        info = posInfo[k];
                                    }
                                    else
                                    {
                                        info = new POSInfo();
                                    }

                                    ImageInfo imageInfo = new ImageInfo(file.FullName)
                                    {
                                        Camera = Device.Cameras[direction],
                                        POS = info,

                                    };
                                    imageInfo.TransferedPOS = POSManager.Transfer(imageInfo.POS, direction, Offset);
                                    imageInfo.TransferedPOS.TransferedId = imageInfo.FileName;
                                    flight.DicImage[direction].Add(imageInfo);
                                    flight.DicPOS[direction].Add(info);
                                }
                            }
                        }
                        // Looks among Device.GPS.ObsbinFiles for a file whose name without
                        // extension equals the flight's POS file name. ObsbinFilePath is set only
                        // when one is found.
                        string posName = Path.GetFileNameWithoutExtension(flight.POSFilePath);
                        var obs =  Device.GPS.ObsbinFiles.Where(s => Path.GetFileNameWithoutExtension(s.FullName) == posName).FirstOrDefault();
                        if (obs != null)
                        {
                            flight.ObsbinFilePath = obs.FullName;
                        }
                    }
                }

                Flights.Reverse();

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("AnalyzeFlightNormal2 error, " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }



        /// <summary>
        /// 分析架次 - 普通航飞器
        /// </summary>
        [Obsolete("使用AnalyzeFlightNormal2")]
        private bool AnalyzeFlightNormal()
		{
			#region
			void ClearDirectionData(IFlight flight)
			{
				flight.BackPOS.Clear();
				flight.DownPOS.Clear();
				flight.FrontPOS.Clear();
				flight.LeftPOS.Clear();
				flight.RightPOS.Clear();

				flight.BackImage.Clear();
				flight.DownImage.Clear();
				flight.FrontImage.Clear();
				flight.LeftImage.Clear();
				flight.RightImage.Clear();
			}
			void ClearDicDirectionData(CameraDirection d, IFlight flight)
			{
				flight.DicImage[d].Clear();
				flight.DicPOS[d].Clear();
			}
			#endregion
			
			// Uses the same folder-to-POS pairing as AnalyzeFlightNormal2, with differences.
			// Folders are ordered by their UniqueFolder string and POS files by their name string.
			// PosMatchedImage may give one POS file several consecutive folder sets. Any exception
			// is logged and rethrown rather than turned into false.
			try
			{
				imagePackages.Clear();
				posPackages.Clear();

				for (int i = 0; i < POSFiles.Count; i++)
				{
					var posFile = POSFiles[i];
					var posName = Path.GetFileNameWithoutExtension(posFile.FullName);
					if (Flights[i].DictPosInfos.TryGetValue(posName, out List<POSInfo> values))
					{
						// For a Normal device the record count must be a multiple of 5; 503
						// records leave remainder 3 and throw.
						var posCount = values.Count % 5;
						if (Device.Offset.Type == DeviceType.Normal && posCount != 0)
						{
							throw new Exception(Config.Language == Language.Chinese ? posFile.Name + " 不合法的pos数量" : posFile.Name + " invalid pos count");
						}
						var package = new PosPackage()
						{
							FileCreatedTime = posFile.CreationTime,
							fileName = posFile.Name,
							FilePath = posFile.FullName,
							PosInfos = values
						};
						posPackages.Add(package);
					}
				}
				// Ordering by the name string means "9" sorts above "10" in descending order;
				// names of equal length compare like their numbers.
				posPackages = posPackages.OrderByDescending(s=>s.fileName).ToList();
				for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
				{
					var direction = (CameraDirection)i;
					Device.Cameras[direction].Images.ForEach(s =>
					{
						var unique = $"{i}_{s.Directory.Name}";
						var currentPackage = imagePackages.FirstOrDefault(x => x.UniqueFolder == unique);
						if (currentPackage == null)
						{
							currentPackage = new ImagePackage()
							{
								CameraDirection = direction,
								FolderCreatedTime = s.Directory.CreationTime,
								UniqueFolder = unique,
								FolderPath = s.Directory.FullName,
								Images = new List<FileInfo>()
							};
							imagePackages.Add(currentPackage);
						}
						currentPackage.Images.Add(s);
					});
				}
				// After this, each package runs from its last image to its first.
				imagePackages.ForEach(s =>
				{
					s.Images.Reverse();
				});
				var imagepackages = imagePackages.GroupBy(s => s.CameraDirection).ToList();
				Dictionary<CameraDirection, List<ImagePackage>> totaldict = new Dictionary<CameraDirection, List<ImagePackage>>();
				foreach (var group in imagepackages)
				{
					if (!totaldict.ContainsKey(group.Key))
					{
						totaldict.Add(group.Key, group.OrderByDescending(x => x.UniqueFolder).ToList());
					}
				}
				// A single-camera device needs Down images, and a Normal device needs image
				// folders in five directions. Otherwise division stops with a localized exception.
				if(Device.Offset.Type == DeviceType.SingleCamera && !totaldict.ContainsKey(CameraDirection.Down))
                {
					throw new Exception(Config.Language == Language.Chinese ? "分架次失败，下视视角盘没有相片" : "Failed to divide sorties, no corresponding photo in  down-view  drive letter");
                }
				if(Device.Offset.Type == DeviceType.Normal && totaldict.Keys.Count !=5)
				{
					throw new Exception(Config.Language == Language.Chinese ? "分架次失败，存在没有相片的视角盘" : "Failed to divide sorties, the lens drive letter without corresponding photos");
				}
				//匹配次数完全一样，用于匹配POS与飞行器数量不对等的情况下，优先分配完全匹配的
				var posIndex = PosMatchedImage(totaldict);

				Flights.Reverse();

				// For flight h, the folder sets listed in posIndex[h] are concatenated per
				// direction. A POS file matched to two folder sets therefore gets all their images
				// in sequence.
				for (int h = 0; h < Flights.Count; h++)
				{
					Dictionary<CameraDirection, List<FileInfo>> totalPackages = new Dictionary<CameraDirection, List<FileInfo>>();
					for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
					{
						var direction = (CameraDirection)i;
						totalPackages.Add(direction, new List<FileInfo>());
						for (int j = 0; j < posIndex[h].Count; j++)
						{
							int k = posIndex[h][j];
							totalPackages[direction].AddRange(totaldict[direction][k].Images);
						}
					}

					IFlight flight = Flights[h];
					ClearDirectionData(flight);
					for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
					{
						var direction = (CameraDirection)i;
						ClearDicDirectionData(direction, flight);
						var posInfo = posPackages[h].PosInfos.Where(s => s.Direction == direction).ToList();
						// Walks the records backwards and pairs record k with image Count-1-k.
						// With records p0, p1, p2 and reversed images x2, x1, x0, this gives
						// p2-x2, p1-x1, p0-x0. The two Reverse calls then put both lists back in
						// record order.
						for (int k = posInfo.Count - 1; k >= 0; k--)
						{
							flight.DicPOS[direction].Add(posInfo[k]);

							ImageInfo imageInfo = new ImageInfo(totalPackages[direction][(posInfo.Count - k) - 1].FullName)
							{
								Camera = this.Device.Cameras[direction],
								POS = posInfo[k]
							};
							imageInfo.TransferedPOS = POSManager.Transfer(imageInfo.POS, direction, Offset);
							flight.DicImage[direction].Add(imageInfo);
						}

						flight.DicImage[direction].Reverse();
						flight.DicPOS[direction].Reverse();
					}
				}

				Flights.Reverse();

				return true;
			}
			catch (Exception ex)
			{
				Log.Error("AnalyzeFlightNormal error, " + ex.Message + "\n" + ex.StackTrace);
				throw ex;
			}
		}

		/// <summary>
		/// 匹配POS与图片
		/// </summary>
		private Dictionary<int, List<int>> PosMatchedImage(Dictionary<CameraDirection, List<ImagePackage>> dict)
		{
			// Sums the image counts at folder position index across every direction in dict, i.e.
			// one whole folder set.
			int GetImageCount(int index)
			{
				int total = 0;
				foreach (var item in dict)
				{
					total += item.Value[index].Images.Count;
				}
				return total;
			}

			// Gives each POS package, in posPackages order, the consecutive folder-set positions
			// whose combined image count equals its record count exactly. With 500 records and
			// folder sets of 300, 200 and 120 images, the first package gets [0,1] and the next
			// starts at set 2. Overshooting, such as 300+250 against 500, throws on the next pass,
			// and so does running past the number of Down folders.
			Dictionary<int, List<int>> dic = new Dictionary<int, List<int>>();
			int imageIndex = 0;
			int group = dict[CameraDirection.Down].Count;
			for (int i = 0; i < posPackages.Count; i++)
			{
				List<int> indexs = new List<int>();

				int posCount = posPackages[i].PosInfos.Count;
				int match = 0;

				while (match != posCount)
				{
					if (imageIndex >= group || match > posCount)
					{
						throw new Exception(Config.Language == Language.Chinese ? posPackages[i].fileName + "，无法按照时间降序匹配到对应数量的照片" : posPackages[i].fileName + ", Unable to match corresponding number of photos in descending order of time");
					}
					match += GetImageCount(imageIndex);
					indexs.Add(imageIndex);
					imageIndex++;
				}
				dic.Add(i, indexs);
			}
			return dic;
		}

		/// <summary>
		/// 生成架次
		/// </summary>
		public void GenerateFlight()
        {
            // Every branch starts from ResetFlight. Each fallback calls it again, so
            // AnalyzeFlightByOrderDesc sees fresh flights instead of a failed strategy's partial
            // results. A NoGPSDevice and the NegativeSequence setting go straight to descending
            // sequential pairing. Newer models try folder matching first; older ones try time
            // matching first.
            try
            {
                lock (generateLock)
                {
                    Log.Info("生成架次");
					Log.Info("当前飞机机型:"+Device.Offset.SelectedDrone.Name);
					GenerateFlightStarted?.Invoke();
                    if (Config.FlightGenerateMethod == FlightGenerateMethod.IntelligentAnalysis)
                    {
                        if (Device is NoGPSDevice)
                        {
                            ResetFlight();
                            AnalyzeFlightByOrderDesc();
                        }
                        else
                        {
                            if (SupportDevice.IsNewerModel(Device.Offset.Model))
                            {
                                ResetFlight();
                                if (!AnalyzeFlightNormal2())
                                {
                                    ResetFlight();
                                    AnalyzeFlightByOrderDesc();
                                }
                            }
                            else
                            {
                                ResetFlight();
                                if (!AnalyzeFlightByTime())
                                {
                                    ResetFlight();
                                    AnalyzeFlightByOrderDesc();
                                }
                            }
                        }
                    }
                    else if (Config.FlightGenerateMethod == FlightGenerateMethod.NegativeSequence)
                    {
                        ResetFlight();
                        AnalyzeFlightByOrderDesc();
                    }
                    else if (Config.FlightGenerateMethod == FlightGenerateMethod.PositiveSequence)
                    {
                        ResetFlight();
                        AnalyzeFlightByOrder();
                    }
                    GenerateFlightFinished?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // An exception from ResetFlight or from a strategy clears all flights and shows
                // its message on the UI thread through the application dispatcher.
                ClearFlight();
                Application.Current.Dispatcher.Invoke(()=> MyMessageBox.Show(ex.Message??"", "提示"));
            }
        }

        /// <summary>
        /// 清除所有架次
        /// </summary>
        public void ClearFlight()
        {
            // Building RemainImageFlight through NewFlight makes its type follow the device and
            // configured model. The fixed index, name and date are then restored and its image
            // lists emptied.
            RemainImageFlight = NewFlight();
            RemainImageFlight.FlightIndex = -1;
            RemainImageFlight.FlightName= Config.Language == Language.Chinese ? "其他照片" : "Other Photos";
            RemainImageFlight.FlightDate = MinDate;
            RemainImageFlight.DicImage.Values.ToList().ForEach(x => 
            {
                x.Clear();
            });
            Flights.Clear();
        }

        /// <summary>
        /// 重置架次
        /// </summary>
        protected virtual void ResetFlight()
        {
            // Builds one flight per POS file in POSFiles order, which AnalyzeFlightNormal2 relies
            // on when it indexes Flights by POS file position.
            ClearFlight();
            

            foreach (var posFile in POSFiles)
            {
				IFlight flight = NewFlight();
                var fileName = Path.GetFileNameWithoutExtension(posFile.FullName);
                // A numeric file name such as "12" gives index 12. Otherwise the last four
                // characters are tried, so a name ending in "0123" gives 123. Failing both, the
                // index is 1001, or one above the current maximum once that maximum exceeds 1000,
                // so a second unnumbered file gets 1002. A non-numeric name shorter than four
                // characters makes Substring throw out of ResetFlight.
                if (int.TryParse(fileName, out int index))
                {
                    flight.FlightIndex = index;
                }
                else
                {
                    fileName = fileName.Substring(fileName.Length - 4, 4);
                    if(int.TryParse(fileName,out int index2))
                    {
						flight.FlightIndex = index2;
					}
                    else
                    {
                        if (Flights.Count > 0 && Flights.Max(x => x.FlightIndex) > 1000)
                        {
                            flight.FlightIndex = Flights.Max(x => x.FlightIndex) + 1;
                        }
                        else
                        {
							flight.FlightIndex = 1001;
						}
                    }
                }
                flight.POSFilePath = posFile.FullName;
                // D4 pads to four digits, so index 12 gives "100_0012".
                flight.FlightName = "100_" + flight.FlightIndex.ToString("D4");
				Log.Info("架次"+ flight.FlightName + "分析POS文件");
				// A parse failure is logged, and an IOException is also shown to the user, but the
				// flight is still added to Flights. The analyses read each flight's DicPOS and
				// DictPosInfos after this call.
				try
				{
					flight.ParserPOSFile();
				}
                catch(IOException pex)
                {
					Log.Exception(pex);
					MessageBox.Show(Config.Language == Language.English ? $"An error occurs in reading the POS file,possibly because other programs occupy the POS file（{posFile}）,It is recommended to restart Survey Data Manager  after unoccupy " : $"读取POS文件（{posFile}）发生错误，可能是因为其他程序占用了POS文件。\r\n建议解除占用后重启航测管家。");
				}
				catch (Exception ex)
				{
					Log.Exception(ex);
				}
                Flights.Add(flight);
            }
        }

        /// <summary>
        /// 分析架次 按照顺序正序生成
        /// </summary>
        private void AnalyzeFlightByOrder()
        {
            Log.Info("按照顺序正序生成架次");
            // For each direction, hands out the camera's images front to back: a flight with n
            // records in that direction takes the next n images, paired by position. With 10
            // images and flights holding 4, 3 and 5 records, the flights take images 0-3, 4-6 and
            // 7-9; end is clamped from 11 to 9, so the last flight's final two records stay
            // unpaired. Flights without records for the direction are skipped. Images left over go
            // to RemainImageFlight without POS.
            for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
            {
                var d = (CameraDirection)(i);
                var camera = this.Device.Cameras[d];
                var images = Images[d];
                int start = 0;
                int end = 0;
                for (int j = 0; j < Flights.Count; j++)
                {
                    var f = Flights[j];
                    if (f.DicPOS[d].Count == 0)
                    {
                        continue;
                    }
                    if (start >= images.Count)
                    {
                        break;
                    }
                    end = start + f.DicPOS[d].Count - 1;
                    if (end >= images.Count) //超出了图片张数
                    {
                        end = images.Count - 1;
                    }
                    var matchedImages = images.Skip(start).Take(end - start + 1).ToList();
                    for (int k = 0; k < matchedImages.Count; k++)
                    {
                        ImageInfo imageInfo = new ImageInfo(matchedImages[k]);
                        imageInfo.Camera = camera;
                        imageInfo.POS = f.DicPOS[d][k];
                        imageInfo.TransferedPOS = POSManager.Transfer(imageInfo.POS, d, Offset);
                        f.DicImage[d].Add(imageInfo);
                    }
                    start = end + 1;
                }
                if (start < images.Count) //剩余的照片
                {
                    RemainImageFlight.DicImage[d].AddRange(images.Skip(start).Select(x => new ImageInfo(x) { Camera = camera }));
                }
            }
        }

        /// <summary>
        /// 按照顺序逆序生成
        /// </summary>
        private void AnalyzeFlightByOrderDesc()
        {
            Log.Info("按照顺序逆序生成架次");
            // Mirrors AnalyzeFlightByOrder, taking images from the end and flights from last to
            // first. With 10 images and flights holding 4, 3 and 5 records, the last flight takes
            // images 5-9 and the middle one 2-4. The first flight gets only images 0-1, paired
            // with its records 2 and 3. Images left at the start go to RemainImageFlight.
            for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
            {
                var d = (CameraDirection)(i);
                var camera = this.Device.Cameras[d];
                var images = Images[d];
                int start = images.Count - 1;
                int end = images.Count - 1;
                for (int j = Flights.Count - 1; j >= 0; j--)
                {
                    var f = Flights[j];
                    if (f.DicPOS[d].Count == 0)
                    {
                        continue;
                    }
                    if (end < 0)
                    {
                        break;
                    }
                    start = end - f.DicPOS[d].Count + 1;
                    if (start < 0) //超出了图片张数
                    {
                        start = 0;
                    }
                    var matchedImages = images.Skip(start).Take(end - start + 1).ToList();
                    // Walks images and records backwards together and inserts at index 0. Each
                    // flight's image list therefore stays in camera order, while surplus records
                    // at the front stay unpaired.
                    for (int k = matchedImages.Count - 1, o = f.DicPOS[d].Count - 1;
                        (k >= 0) && (o >= 0);
                        k--, o--)
                    {
                        ImageInfo imageInfo = new ImageInfo(matchedImages[k]);
                        imageInfo.Camera = camera;
                        imageInfo.POS = f.DicPOS[d][o];
                        imageInfo.TransferedPOS = POSManager.Transfer(imageInfo.POS, d, Offset);
                        imageInfo.TransferedPOS.TransferedId = imageInfo.OriginName;
                        f.DicImage[d].Insert(0, imageInfo);
                    }
                    end = start - 1;
                }
                if (end >= 0) //剩余的照片
                {
                    RemainImageFlight.DicImage[d].AddRange(images.Take(end + 1).Select(x => new ImageInfo(x) { Camera = camera }));
                }
            }
        }

        /// <summary>
        /// 按照时间生成
        /// </summary>
        private bool AnalyzeFlightByTime()
        {
            Log.Debug("按照时间生成架次");

            // First builds POS groups, then splits images into write-time runs, trying the
            // five-image exception first and then splitting at every large gap. It then merges
            // runs to match the POS groups and trims each pair to equal length. A
            // CombineImageGroup result is tried first; otherwise, or if trimming it fails, the
            // TryMatchGroup search is used. Any false or exception returns false before the
            // flights' own lists are touched.
            try
            {
                if (!CreatePOSGroup())
                {
                    return false;
                }
                if (!CreateImageGroup(false))
                {
                    if (!CreateImageGroup(true))
                    {
                        return false;
                    }
                }
                if (CombineImageGroup()) //极端场景，把时间过串的合起来
                {
                    if (!TryMatchCount())
                    {
                        if (!TryMatchGroup())
                        {
                            return false;
                        }
                        if (!TryMatchCount())
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (!TryMatchGroup())
                    {
                        return false;
                    }
                    if (!TryMatchCount())
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return false;
            }


            Log.Debug("分配图片");
            // Fills each flight from dicPOSGroup2 and dicImageGroup3. imageIndex advances only for
            // flights that received records, because TryMatchCount adds image groups only for
            // non-empty POS groups. Flights past the end of dicPOSGroup2 are left empty for the
            // direction. Exceptions here are not caught locally and reach GenerateFlight.
            for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
            {
                var d = (CameraDirection)(i);
                int posIndex = 0;
                int imageIndex = 0;
                for (; posIndex < Flights.Count; posIndex++)
                {
                    Flights[posIndex].DicPOS[d].Clear();
                    Flights[posIndex].DicImage[d].Clear();
                    if (posIndex < dicPOSGroup2[d].Count)
                    {
                        Flights[posIndex].DicPOS[d].AddRange(dicPOSGroup2[d][posIndex]); //匹配好pos与image后
                    }
                    if (Flights[posIndex].DicPOS[d].Count > 0)
                    {
                        for (int i2 = 0; i2 < dicImageGroup3[d][imageIndex].Count; i2++)
                        {
                            var f = dicImageGroup3[d][imageIndex][i2];

                            ImageInfo imageInfo = new ImageInfo(f);
                            imageInfo.Camera = Device.Cameras[d];
                            imageInfo.POS = Flights[posIndex].DicPOS[d][i2];
                            imageInfo.TransferedPOS = POSManager.Transfer(imageInfo.POS, d, Offset);
                            Flights[posIndex].DicImage[d].Add(imageInfo);
                        }
                        imageIndex++;
                    }
                }
            }

            Log.Debug("架次精准因数");
            // Quality is the mean, in seconds, of each image's POS-time minus write-time
            // difference, measured relative to the first image's difference; it is 0 without
            // images. Differences of 2, 2 and 3 s give (0 + 0 + 1) / 3 ≈ 0.33.
            Flights.ForEach(x =>
            {
                Camera.Directions.ForEach(y =>
                {
                    if (x.DicImage[y].Count == 0)
                    {
                        x.DicQuality[y] = 0;
                    }
                    else
                    {
                        var first = x.DicImage[y].First();
                        var diffTime = first.POS.CreateTime - first.OriginFileInfo.LastWriteTime;
                        x.DicQuality[y] = x.DicImage[y].Sum(z => (z.POS.CreateTime - z.OriginFileInfo.LastWriteTime - diffTime).TotalSeconds) / x.DicImage[y].Count;
                    }
                    Log.Debug($"{x.FlightName}-{y}: {x.DicQuality[y]}");
                });
            });


            return true;
        }

        /// <summary>
        /// 生成POS分组
        /// </summary>
        private bool CreatePOSGroup()
        {
            Log.Debug("创建POS分组");
            dicPOSGroup.Clear();
            for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
            {
                var d = (CameraDirection)i;
                dicPOSGroup[d] = new List<List<POSInfo>>();
                for (int j = 0; j < Flights.Count; j++)
                {
                    // Each group is a new list, so CombineImageGroup emptying a group leaves the
                    // flight's own list intact.
                    dicPOSGroup[d].Add(new List<POSInfo>(Flights[j].DicPOS[d]));
                }
                Log.Debug(dicPOSGroup[d].Select(x => x.Count).ToList().ToListString());
            }

            // Gives up when there are no flights at all, or when no POS record in any direction
            // has a CreateTime other than MinDate, since nothing can be matched by time.
            if (dicPOSGroup.All(x => x.Value.Count == 0))
            {
                return false;
            }
            if (dicPOSGroup.Values.SelectMany(x => x).SelectMany(x => x).All(x => x.CreateTime == MinDate))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 生成图片分组
        /// </summary>
        /// <param name="subdevide">是否需要分组时继续细分</param>
        private bool CreateImageGroup(bool subdevide)
        {
            // Splits each camera's images, in list order, into runs. A write time earlier than the
            // previous image starts a new run, and so does a gap over 10 seconds. Without
            // subdevide, a run holding exactly 5 images absorbs the next image across such a gap
            // instead of splitting. Times 0, 1, 2, 20, 21 s give runs [0,1,2] and [20,21].
            Log.Debug("创建图片分组");
            dicImageGroup.Clear();
            for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
            {
                var d = (CameraDirection)i;
                dicImageGroup[d] = new List<List<FileInfo>>();
                List<FileInfo> images = Device.Cameras[d].Images;
                List<FileInfo> images_group = new List<FileInfo>();
                for (int j = 0; j < images.Count; j++)
                {
                    if (j == 0)
                    {
                        images_group.Add(images[j]);
                        continue;
                    }
                    if (images_group.Count == 0)
                    {
                        throw new Exception("share exception 04300241");
                    }
                    var image = images[j];
                    var image_last = images[j - 1];
                    if (image.LastWriteTime < image_last.LastWriteTime) //创建时间倒流
                    {
                        dicImageGroup[d].Add(images_group);
                        images_group = new List<FileInfo>() { image };
                    }
                    else if ((image.LastWriteTime - image_last.LastWriteTime).TotalSeconds > 10) //10秒间隔
                    {
                        if (subdevide) //生成架次
                        {
                            dicImageGroup[d].Add(images_group);
                            images_group = new List<FileInfo>() { image };
                        }
                        else //精准分析
                        {
                            if (images_group.Count == 5)
                            {
                                images_group.Add(image);
                            }
                            else
                            {
                                dicImageGroup[d].Add(images_group);
                                images_group = new List<FileInfo>() { image };
                            }
                        }
                    }
                    else
                    {
                        images_group.Add(image);
                    }
                }
                if (images_group.Count != 0)
                {
                    dicImageGroup[d].Add(images_group);
                }
            }
            // Fails when a camera has no images, or when a direction has fewer runs than there are
            // flights. Later steps only merge runs and never split them.
            if (dicImageGroup.Any(x => x.Value.Count == 0))
            {
                return false;
            }
            else
            {
                foreach (var item in dicImageGroup)
                {
                    Log.Debug(item.Value.Select(x => x.Count).ToList().ToListString());
                    if (item.Value.Count < dicPOSGroup[item.Key].Count)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 合并图片分组
        /// </summary>
        private bool CombineImageGroup()
        {
            // For each direction, works backwards from the last POS group and last run, merging
            // consecutive runs until they reach the POS group's count. When one more run would
            // overshoot, the closer total is kept, preferring the smaller on a tie. The result
            // counts only if every direction ends with exactly one merged group per non-empty POS
            // group.
            Log.Debug("合并图片分组");
            dicImageGroup2.Clear();
            for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
            {
                var d = (CameraDirection)i;
                dicImageGroup2[d] = new List<List<FileInfo>>();
                if (dicPOSGroup[d].Count == 0 || dicImageGroup[d].Count == 0)
                {
                    continue;
                }
                int j = dicPOSGroup[d].Count - 1;
                int k = dicImageGroup[d].Count - 1;
                for (; j >= 0 && k >= 0; j--)
                {
                    if (dicPOSGroup[d][j].Count == 0)
                    {
                        continue;
                    }
                    // When the current last run exceeds the POS count by more than 5, the POS
                    // group is emptied rather than matched. The same run is then offered to the
                    // next earlier POS group.
                    if ((dicImageGroup[d][k].Count - dicPOSGroup[d][j].Count) > 5) //照片与POS数量相差过大，说明这组POS只是单组搜索，认为，无法匹配照片
                    {
                        dicPOSGroup[d][j].Clear();
                        continue;
                    }
                    int index = 1;
                    while (true)
                    {
                        if (k - index < 0)
                        {
                            break;
                        }
                        // next sums the index runs ending at k; current adds one more run before
                        // them. With runs of 50 and 60 at the end and 110 records: at index 1,
                        // next is 60 and current is 110, which does not exceed 110. Index grows to
                        // 2, next reaches 110, and both runs are taken, moving k back two.
                        var next = dicImageGroup[d].Skip(k - index + 1).Take(index).SelectMany(x => x).Count();
                        if (next >= dicPOSGroup[d][j].Count)
                        {
                            dicImageGroup2[d].Insert(0, new List<FileInfo>(dicImageGroup[d].Skip(k - index + 1).Take(index).SelectMany(x => x)));
                            k = k - index;
                            index = 0;
                            break;
                        }
                        var current = dicImageGroup[d].Skip(k - index).Take(index + 1).SelectMany(x => x).Count();
                        if (current > dicPOSGroup[d][j].Count)
                        {
                            if (dicPOSGroup[d][j].Count - next <= current - dicPOSGroup[d][j].Count)
                            {
                                dicImageGroup2[d].Insert(0, new List<FileInfo>(dicImageGroup[d].Skip(k - index + 1).Take(index).SelectMany(x => x)));
                                k = k - index;
                            }
                            else
                            {
                                dicImageGroup2[d].Insert(0, new List<FileInfo>(dicImageGroup[d].Skip(k - index).Take(index + 1).SelectMany(x => x)));
                                k = k - index - 1;
                            }
                            index = 0;
                            break;
                        }
                        index++;
                    }
                    // When no runs remain before the taken ones and POS groups (empty ones
                    // included) are still unmatched, all runs up to k form one group. This is also
                    // the only way a lone run at k = 0 gets taken, since the loop above stops at
                    // once there.
                    if (index != 0 && (((k - index) < 0) && (dicImageGroup2[d].Count < dicPOSGroup[d].Count)))//图片数量小于POS数量 认为是收尾架次
                    {
                        dicImageGroup2[d].Insert(0, new List<FileInfo>(dicImageGroup[d].Take(k + 1).SelectMany(x => x)));
                        k = k - index;
                    }
                }
                // Runs before k go to RemainImageFlight even if the method then returns false;
                // TryMatchGroup clears them again.
                if (k >= 0)
                {
                    RemainImageFlight.DicImage[d].AddRange(dicImageGroup[d].Take(k + 1).SelectMany(x => x).Select(x => new ImageInfo(x) { Camera = this.Device.Cameras[d] }));
                }
            }
            for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
            {
                var d = (CameraDirection)(i);
                Log.Debug(dicImageGroup2[d].Select(x => x.Count).ToList().ToListString());
                if (dicImageGroup2[d].Count != dicPOSGroup[d].Where(x => x.Count > 0).Count())
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// 匹配图片分组与POS分组
        /// </summary>
        private bool TryMatchGroup()
        {
            Log.Debug("匹配图片分组与POS分组");
            dicImageGroup2.Clear();
            // Clears leftovers that an earlier CombineImageGroup attempt put into
            // RemainImageFlight. If every direction already has as many runs as non-empty POS
            // groups, the runs are used unchanged.
            RemainImageFlight.DicImage.Values.ToList().ForEach(x => x.Clear());
            if (dicImageGroup.ToList().All(x => x.Value.Count == dicPOSGroup[x.Key].Where(y => y.Count > 0).Count()))
            {
                // Assigns the same outer lists rather than copies, so dicImageGroup2 and
                // dicImageGroup share them from here on.
                dicImageGroup.ToList().ForEach(x => dicImageGroup2[x.Key] = x.Value);
                return true;
            }

            for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
            {
                var d = (CameraDirection)i;

                dicImageGroup2[d] = new List<List<FileInfo>>();
                List<List<FileInfo>> I = dicImageGroup[d];
                List<List<POSInfo>> P = dicPOSGroup[d].Where(y => y.Count > 0).ToList();
                int m = I.Count;

                // n is how many runs must merge away. CreateImageGroup ensured at least as many
                // runs as POS groups, so m is never below the non-empty POS group count.
                int n = Math.Abs(I.Count - P.Count);
                if (n == 0)
                {
                    dicImageGroup2[d].AddRange(I);
                    continue;
                }

                List<int> indexs = new List<int>(); //哪两组进行合并
                int j = n - 1;
                int minDiff = int.MaxValue;
                // indexs holds n ascending positions between 1 and m-1, and each chosen run merges
                // into the group before it. The loop enumerates every combination in lexicographic
                // order; for m = 5 and n = 2 that is [1,2], [1,3], [1,4], [2,3], [2,4], [3,4]. The
                // last one with the smallest total size difference is kept.
                for (int a = 1; a < n + 1; a++)
                {
                    indexs.Add(a);
                }
                List<int> resultIndexs = new List<int>(indexs);
                // Returns false for the whole method, not just this direction, when m to the power
                // n exceeds one million.
                if (Math.Pow(m, n) > 1e6) //10的6次方
                {
                    return false;
                }
                while (true)
                {
                    // With runs of 10, 5, 20 and 8 images against POS groups of 15 and 28, n is 2.
                    // [1,3] gives sums 15 and 28 with difference 0, beating [1,2] (35 and 8) and
                    // [2,3] (10 and 33).
                    List<int> N = new List<int>() { I.First().Count };
                    for (int x = 1; x < m; x++)
                    {
                        if (indexs.Contains(x))
                        {
                            N[N.Count - 1] += I[x].Count;
                        }
                        else
                        {
                            N.Add(I[x].Count);
                        }
                    }
                    if (N.Count != P.Count)
                    {
                        throw new Exception("share exception 05080553");
                    }
                    int diff = 0;
                    for (int x = 0; x < N.Count; x++)
                    {
                        diff += Math.Abs(N[x] - P[x].Count);
                    }
                    if (diff <= minDiff)
                    {
                        minDiff = diff;
                        resultIndexs = new List<int>(indexs);
                    }
                    if (indexs[j] < m - 1)
                    {
                        indexs[j]++;
                    }
                    else
                    {
                        int k = j;
                        // Once the last position reaches m-1, steps left over the block of
                        // consecutive values ending there. If that block starts at position 0,
                        // every combination has been seen. Otherwise the value just left of the
                        // block moves up by one and the block restarts right after it.
                        for (; k > 0 && indexs[k - 1] == indexs[k] - 1; k--) { }
                        if (k == 0)
                        {
                            break;
                        }
                        indexs[k - 1]++;
                        for (int x = k; x < n; x++)
                        {
                            indexs[x] = indexs[x - 1] + 1;
                        }
                    }
                }

                // The first run always starts a group, since only positions 1 and up merge.
                // AddRange grows run lists that dicImageGroup also holds, so those runs grow there
                // too.
                dicImageGroup2[d].Add(I.First());
                for (int x = 1; x < I.Count; x++)
                {
                    if (resultIndexs.Contains(x))
                    {
                        dicImageGroup2[d].Last().AddRange(I[x]);
                    }
                    else
                    {
                        dicImageGroup2[d].Add(I[x]);
                    }
                }
                Log.Debug(dicImageGroup2[d].Select(x => x.Count).ToList().ToListString());
                if (dicImageGroup2[d].Count != P.Count)
                {
                    throw new Exception("share exception 05080612");
                }
            }
            return true;
        }

        /// <summary>
        /// 尝试匹配图片与POS
        /// </summary>
        private bool TryMatchCount()
        {
            // Walks POS groups, empty ones included, alongside the merged image groups. An empty
            // POS group passes straight through so dicPOSGroup2 stays aligned with Flights, and
            // each non-empty one consumes the next image group. The walk stops when image groups
            // run out, so dicPOSGroup2 can be shorter than Flights.
            Log.Debug("匹配图片与POS");
            dicPOSGroup2.Clear();
            dicImageGroup3.Clear();
            for (int i = 0; i < (int)CameraDirection.DirectionCount; i++)
            {
                var d = (CameraDirection)i;

                dicPOSGroup2[d] = new List<List<POSInfo>>();
                dicImageGroup3[d] = new List<List<FileInfo>>();

                for (int j = 0, k = 0; j < dicPOSGroup[d].Count && k < dicImageGroup2[d].Count; j++)
                {
                    List<POSInfo> P = dicPOSGroup[d][j];
                    List<FileInfo> I = dicImageGroup2[d][k];
                    if (P.Count == 0)
                    {
                        dicPOSGroup2[d].Add(P);
                    }
                    else
                    {
                        k++;
                        if (P.Count == I.Count)
                        {
                            dicPOSGroup2[d].Add(P);
                            dicImageGroup3[d].Add(I);
                        }
                        else
                        {
                            // When every record has RtkFlag 0 or no timestamp, the timing search
                            // is skipped and the longer list is cut at its end to the shorter
                            // length.
                            if (P.All(x => x.RtkFlag == 0 || x.CreateTime == MinDate))//不管
                            {
                                if (P.Count > I.Count) //过滤POS数量
                                {
                                    dicPOSGroup2[d].Add(P.Take(I.Count).ToList());
                                    dicImageGroup3[d].Add(I);
                                }
                                else
                                {
                                    dicPOSGroup2[d].Add(P);
                                    dicImageGroup3[d].Add(I.Take(P.Count).ToList());
                                }
                                continue;
                            }

                            // Otherwise FindRemoveIndex picks the entries to drop by timing.
                            // Surplus records are discarded and surplus images move to
                            // RemainImageFlight. Removing from the highest index down keeps the
                            // lower indices valid.
                            if (!FindRemoveIndex(P, I, out List<int> indexs))
                            {
                                return false;
                            }
                            Log.Debug(indexs.ToListString());
                            var newP = new List<POSInfo>(P);
                            var newI = new List<FileInfo>(I);
                            if (P.Count > I.Count) //过滤POS数量
                            {
                                for (int x = indexs.Count - 1; x >= 0; x--)
                                {
                                    newP.RemoveAt(indexs[x]);
                                }
                            }
                            else //过滤图片
                            {
                                for (int x = indexs.Count - 1; x >= 0; x--)
                                {
                                    ImageInfo imageInfo = new ImageInfo(newI[indexs[x]]);
                                    imageInfo.Camera = this.Device.Cameras[d];
                                    RemainImageFlight.DicImage[d].Add(imageInfo);
                                    newI.RemoveAt(indexs[x]);
                                }
                            }
                            dicPOSGroup2[d].Add(newP);
                            dicImageGroup3[d].Add(newI);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 查找POS与照片的偏差值，并删除多余的POS或
        /// </summary>
        public bool FindRemoveIndex(List<POSInfo> lstPOS, List<FileInfo> lstImage, out List<int> lstRemove)
        {
            // Tries every set of n positions to remove from the longer list, where n is the size
            // difference. Each set is scored by the mean POS-minus-image offset in ticks, then the
            // sum of each pair's absolute deviation from that mean; the first set with the lowest
            // score wins. For records at 0, 10, 20 and 30 s and images at 1, 11 and 31 s, removing
            // record 2 leaves offsets of -1 s each and scores 0.
            if (lstPOS.Count == 0 || lstImage.Count == 0)
            {
                throw new Exception("share exception 05120775");
            }
            int m = Math.Max(lstPOS.Count, lstImage.Count);
            int n = Math.Abs(lstPOS.Count - lstImage.Count);

            List<int> indexs = new List<int>(); //删除哪几张
            int j = n - 1;
            long minDiff = long.MaxValue;
            for (int i = 0; i < n; i++)
            {
                indexs.Add(i);
            }
            // lstRemove is set to the first n positions before the early returns, so it always has
            // a value. More than 5 removals, or m to the power n above one million, returns false
            // without searching.
            lstRemove = new List<int>(indexs);
            if (n > 5) //最多5张
            {
                return false;
            }
            if (Math.Pow(m, n) > 1e6) //10的6次方
            {
                return false;
            }
            var streamPOS = lstPOS.Select(x => x.CreateTime.Ticks).ToList();
            var streamImage = lstImage.Select(x => x.LastWriteTime.Ticks).ToList();
            while (true)
            {
                var currentPOS = new List<long>(streamPOS);
                var currentImage = new List<long>(streamImage);
                if (lstPOS.Count > lstImage.Count) //减POS
                {
                    for (int i = indexs.Count - 1; i >= 0; i--)
                    {
                        currentPOS.RemoveAt(indexs[i]);
                    }
                }
                else //减图片
                {
                    for (int i = indexs.Count - 1; i >= 0; i--)
                    {
                        currentImage.RemoveAt(indexs[i]);
                    }
                }
                long offset = 0;
                int o = 0;
                for (; o < currentPOS.Count && o < currentPOS.Count; o++)
                {
                    offset += currentPOS[o] - currentImage[o];
                }
                // o ends at the shorter list's length. That is at least 1, because empty lists
                // throw at the start, so the division is defined.
                offset /= o;
                long totalDiff = 0;
                for (int x = 0; x < currentPOS.Count; x++)
                {
                    totalDiff += Math.Abs(currentPOS[x] - currentImage[x] - offset);
                }
                if (totalDiff < minDiff)
                {
                    minDiff = totalDiff;
                    lstRemove = new List<int>(indexs);
                }
                // Advances to the next combination the same way as TryMatchGroup, but over
                // positions 0 to m-1. Returns true once all combinations have been scored.
                if (indexs[j] < m - 1)
                {
                    indexs[j]++;
                }
                else
                {
                    int k = j;
                    for (; k > 0 && indexs[k - 1] == indexs[k] - 1; k--) { }
                    if (k == 0)
                    {
                        return true;
                    }
                    indexs[k - 1]++;
                    for (int x = k; x < n; x++)
                    {
                        indexs[x] = indexs[x - 1] + 1;
                    }
                }
            }
        }

        /// <summary>
        /// 验证所有架次匹配成功
        /// </summary>
        /// <returns></returns>
        public bool CheckImageMatch(out string msg)
        {
            msg = "";
            bool result = true;
            // Any image in RemainImageFlight fails the check and puts its detail first in msg. &=
            // evaluates every flight's CheckImageMatch even after one has failed.
            if (RemainImageFlight.GetAllImage().Count > 0)
            {
                msg = RemainImageFlight.Detail;
                result = false;
            }
            foreach (var item in Flights)
            {
                msg += item.FlightName + "\r\n";
                msg += item.Detail;
                msg += "\r\n";
                result &= item.CheckImageMatch();
            }
            return result;
        }

        public IFlight NewFlight()
        {
            IFlight f;
            // Virtual devices get a VritualFlight whatever model is configured. Only this overload
            // sets Manager; a flight built by NewFlight(DeviceModel) alone has none set here.
            if (Device is VirtualDevice)
            {
                f = new VritualFlight();
            }
            else
            {
                f = NewFlight(Config.TargetDevice.Model);
            }
            f.Manager = this;
            return f;
        }

        public IFlight NewFlight(DeviceModel model)
        {
            IFlight f = null;
            // Maps each listed model to a flight type; a model not listed falls back to
            // BaseFlight.
            switch (model)
            {
                case DeviceModel.PSDK101S: 
                    f = new UnknowModelFlight();
                    break;
                case DeviceModel.SHARE102SPROV2:
				case DeviceModel.PSDK102SV3:
                case DeviceModel.SHARE102SSDK:
                case DeviceModel.PSDK102S:
                case DeviceModel.PSDK102S单卡口:
                case DeviceModel.PSDK102S_O2:
                case DeviceModel.PSDK102S双卡口:
                case DeviceModel.PSDK102S_V2:
                case DeviceModel.PSDK103S:
                case DeviceModel.SHARE102S:
                case DeviceModel.SHARE102SV3:
                case DeviceModel.SHARE102SPRO:
                case DeviceModel.SHARE104S_A:
                case DeviceModel.SHARE104S_B:
                case DeviceModel.TTA202S:
                case DeviceModel.QX1PLUS:
                case DeviceModel.SHARELYA1:
                case DeviceModel.SHARELYF2:
                case DeviceModel.QX1PRO:
                case DeviceModel.SHARE203SPRO:
                case DeviceModel.SHARE304SPRO:
                case DeviceModel.QX_20PRO:
                case DeviceModel.QX_30PRO:
                case DeviceModel.SHARELYF2PRO:
                case DeviceModel.SHARELYF3PRO:
                case DeviceModel.ATL102SV3:
                case DeviceModel.SHARE303SPROV2:
                case DeviceModel.SHARE202SPROV2_1:
                case DeviceModel.SHARE102SPROV2_1:
                    f = new NormalFlight();
                    break;
                case DeviceModel.SHARE100MPRO:
                case DeviceModel.SHARE100MPRO_2023:
				case DeviceModel.SHARE4200:
                case DeviceModel.SHARE6100:
                case DeviceModel.SHARE6100X_PORT:
                case DeviceModel.SHARE6100PLUS:
                case DeviceModel.SHARE6100PRO:
                case DeviceModel.SHARELYM1:
                case DeviceModel.SHARE4500X:
                case DeviceModel.SHARE6100X:
                case DeviceModel.QX_6100PRO:
                case DeviceModel.QX_100MPRO:
                case DeviceModel.SHARE2600SDK:
                case DeviceModel.SHARE4500SDK:
                case DeviceModel.SHARE6100SDK:
                    f = new SingleCameraFlight();
                    break;
                case DeviceModel.SHARE101S:
                case DeviceModel.SHARE200S:
                case DeviceModel.SHARE201S:
                case DeviceModel.SHARE202S:
                case DeviceModel.SHARE202SPRO:
                case DeviceModel.SHARE202SPROV2:
                case DeviceModel.SHARE303SPRO:
                    f = new VritualFlight();
                    break;
                default:
                    f = new BaseFlight();
                    break;
            }
            return f;
        }

        public void RemoveFlight(IFlight f)
        {
            // Removes the first entry equal to f; this lock does not exclude a running
            // GenerateFlight.
            lock (removeLock)
            {
                Flights.Remove(f);
            }
        }
    }
}
