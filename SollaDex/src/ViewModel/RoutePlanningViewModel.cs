/*
 * Keeps a list of route tasks, each shown as a RouteItem control in a bound StackPanel, tracks
 * which one is selected, and exports a task's generated waypoints as KMZ files. All tasks share
 * one RouteSetterViewModel. When the selection changes, the outgoing task first takes the panel's
 * settings into its RouteTask through SaveTaskSet, and then the panel switches to the new task's
 * type, id and name. Selection and deletion are also reported to RouteHelper by task id. Export
 * splits the point list into chunks and builds one KML document per chunk, which is written to a
 * working folder, packed into an archive and copied into a folder the user picks.
 * BindRouteTaskCommand must run before AddRouteTaskCommand, because new items are appended to the
 * panel it stores.
 */
using CefSharp;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RoutePlanningLib;
using SollaDex.GIS.UI;
using SollaDex.GIS.UI.CommonWindows;
using SollaDex.Helper;
using SollaDex.Model;
using SollaDex.UI.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

namespace SollaDex.ViewModel
{
	/// <summary>
	/// View model behind the task list; selection state lives here, while the per-task settings
	/// values live in the shared RouteSetterVM until SaveTaskSet copies them into a task.
	/// </summary>
	public class RoutePlanningViewModel : ViewModelBase
	{
		/// <summary>
		/// Panel that receives one RouteItem per task; it stays null until BindRouteTask stores it,
		/// and DeleteTask removes items from it alongside routeItems.
		/// </summary>
		private StackPanel pnlTasks;

		/// <summary>
		/// Backing field for the selected item; it stays null until the first task is added, and
		/// GetCurrentTask, GetCurrentType and SaveTaskSet all check for that.
		/// </summary>
		private RouteItem _currentItem;

		/// <summary>
		/// Kept in the same order as the panel's children. DeleteTask picks the first entry as the
		/// new selection, and AddRouteTask checks the count so that only the first item gets the
		/// wider left margin.
		/// </summary>
		private List<RouteItem> routeItems = new List<RouteItem>();

		private Visibility setterVisib;

		/// <summary>
		/// Null when no item is selected, otherwise the RouteTask bound into the selected item;
		/// ChangeStartAndEndExecute reaches the point list through this.
		/// </summary>
		public RouteTask GetCurrentTask
		{
			get
			{
				return currentItem?.routeTask;
			}
		}

		/// <summary>
		/// Nullable, so that having no selection reads as null rather than as a default enum value.
		/// </summary>
		public RouteType? GetCurrentType
		{
			get
			{
				return currentItem?.routeTask.TaskType;
			}
		}

		public RouteItem currentItem
		{
			get
			{
				return _currentItem;
			}
			set
			{
				// Stores the shared setter panel's current values into the item being left, before
				// the field changes. If this ran after the assignment, the old panel values would
				// be written into the new item. On the very first selection _currentItem is null
				// and nothing is saved.
				SaveTaskSet();
				_currentItem = value;
				// The value must be non-null, because its routeTask is read here and below.
				// Switching the type first and then setting the task id (a static on
				// RouteSetterViewModel) and the name points the shared panel at the new task.
				RouteSetterVM.ChangeRouteType(value.routeTask.TaskType);
				SetterVisib = Visibility.Visible;
				RouteSetterViewModel.currentTaskId = value.routeTask.TaskId;
				RouteSetterVM.TaskName = value.routeTask.TaskName;
			}
		}

		public List<RouteItem> RouteItems
		{
			get
			{
				return routeItems;
			}
			set
			{
				// Set with broadcast false still raises PropertyChanged for RouteItems when the
				// list reference changes; adding items to the same list raises nothing.
				Set(ref routeItems, value, broadcast: false, "RouteItems");
			}
		}

		public Visibility SetterVisib
		{
			get
			{
				return setterVisib;
			}
			set
			{
				Set(ref setterVisib, value, broadcast: false, "SetterVisib");
			}
		}

		/// <summary>
		/// A new RelayCommand is built on every read of this property, unlike the other commands,
		/// which are created once in the constructor.
		/// </summary>
		public ICommand ChangeStartAndEndCommand => new RelayCommand(ChangeStartAndEndExecute, keepTargetAlive: false);

		public ICommand ChangeSetterVisibCommand { get; set; }

		public ICommand BindRouteTaskCommand { get; set; }

		public ICommand AddRouteTaskCommand { get; set; }

		public ICommand SaveRouteSetCommand { get; set; }

		public RouteSetterViewModel RouteSetterVM { get; set; }

		public RoutePlanningViewModel()
		{
			// Hidden until a task is selected; the currentItem setter is what makes it visible.
			SetterVisib = Visibility.Collapsed;
			// The setter view model comes from the locator, so this class shares one instance with
			// anything else bound to the locator's RouteSetter.
			RouteSetterVM = ViewModelLocator.LocatorInstance().RouteSetter;
			ChangeSetterVisibCommand = new RelayCommand(ChangeSetterVisib);
			BindRouteTaskCommand = new RelayCommand<StackPanel>(BindRouteTask);
			AddRouteTaskCommand = new RelayCommand(AddRouteTask);
			// SaveRouteSetCommand simply runs SaveTaskSet for the current item.
			SaveRouteSetCommand = new RelayCommand(SaveTaskSet);
		}

		private void ChangeStartAndEndExecute()
		{
			// The null-conditional access makes points null when nothing is selected.
			List<PointLatLngEx> points = GetCurrentTask?.RouteSetter.points;
			// A missing or empty list shows a prompt and changes nothing.
			if (points == null || points.Count < 1)
			{
				MyMessageBox.Show("请先创建任务并生成航线", "提示");
				return;
			}
			// Copies from the last index down to the first, so points A, B, C become C, B, A. The
			// result is then written back into the same list object, so every holder of that
			// reference sees the new order.
			List<PointLatLngEx> reversed = new List<PointLatLngEx>();
			for (int i = points.Count; i > 0; i--)
			{
				reversed.Add(points[i - 1]);
			}
			points.Clear();
			points.AddRange(reversed);
			MyMessageBox.Show("航线起始点与结束点对调成功", "提示");
		}

		private void ChangeSetterVisib()
		{
			// Works as a toggle. When the panel is hidden and an item is selected, it becomes
			// Visible. When it is already visible, or hidden with nothing selected, it ends
			// Collapsed.
			if (SetterVisib != Visibility.Visible)
			{
				int missing;
				if (currentItem != null)
				{
					// missing is 0 exactly when an item is selected.
					_ = currentItem.routeTask.TaskType;
					missing = 0;
				}
				else
				{
					missing = 1;
				}
				if (missing == 0)
				{
					SetterVisib = Visibility.Visible;
					return;
				}
			}
			SetterVisib = Visibility.Collapsed;
		}

		private void BindRouteTask(StackPanel pnl)
		{
			// Called through BindRouteTaskCommand with the view's panel; AddRouteTask and
			// DeleteTask both use the stored reference, so this must run first.
			pnlTasks = pnl;
		}

		private void AddRouteTask()
		{
			// The new task is built only inside ConfirmBtnAction, which receives the chosen route
			// type; nothing is created unless the window invokes it.
			NewTaskWindow winNewTask = new NewTaskWindow();
			winNewTask.ConfirmBtnAction = delegate(RouteType style)
			{
				// The N format gives 32 hex digits with no hyphens. This id is the key for the
				// lookups in DeleteTask and OutputTask and for the RouteHelper calls.
				RouteTask routeTask = new RouteTask
				{
					TaskId = Guid.NewGuid().ToString("N"),
					TaskName = winNewTask.TaskName,
					TaskType = style
				};
				RouteItem r = new RouteItem();
				r.BindModel(routeTask);
				// Click handler for the item. When RouteHandle is true, the click only clears that
				// flag and leaves the selection as it is, so one click is consumed. Otherwise the
				// old item's border drops to 0, this one's rises to 1, and it becomes current.
				r.MouseLeftButtonDown += delegate
				{
					if (r.RouteHandle)
					{
						r.RouteHandle = false;
					}
					else
					{
						if (currentItem != null)
						{
							currentItem.brdBg.BorderThickness = new Thickness(0.0);
						}
						r.brdBg.BorderThickness = new Thickness(1.0);
						currentItem = r;
						// By now the currentItem setter has saved the old task and switched the
						// panel. The selection is reported to RouteHelper, and the panel is loaded
						// from this task's stored settings.
						RouteHelper.HandleChangeSelect(r.routeTask.TaskId);
						RouteSetterVM.SetRouteSetter(r.routeTask);
					}
				};
				// Each new task starts with an empty base setter, which is replaced by the shared
				// panel's values the next time SaveTaskSet runs for it.
				r.routeTask.RouteSetter = new RouteSetterBase();
				// The item's button callbacks are wired to this view model, so editing, deleting,
				// exporting and saving from any item all act through the methods below.
				r.EditTask = EditTask;
				r.DeleteTask = DeleteTask;
				r.OutputTask = OutputTask;
				r.SaveTask = SaveTaskSet;
				if (currentItem != null)
				{
					currentItem.brdBg.BorderThickness = new Thickness(0.0);
				}
				// Assigning here saves the previous item's settings and switches the shared panel
				// to the new type before the defaults below are applied.
				currentItem = r;
				// Around and ground tasks reset the shared setter panel's defaults: camera angle
				// and head overlap (-45 and 50 for around, 0 and 80 for ground). This happens
				// after the item becomes current.
				if (routeTask.TaskType == RouteType.AroundRoute)
				{
					RouteSetterVM.AroundAngle = -45.0;
					RouteSetterVM.HeadOverlapText = "50";
				}
				else if (routeTask.TaskType == RouteType.GroundRoute)
				{
					RouteSetterVM.GroundAngle = 0.0;
					RouteSetterVM.HeadOverlapText = "80";
				}
				r.brdBg.BorderThickness = new Thickness(1.0);
				// Only the first item added to an empty list gets the 12-unit left margin; later
				// items keep the control's own margin.
				if (RouteItems.Count < 1)
				{
					r.Margin = new Thickness(12.0, 1.0, 3.0, 1.0);
				}
				RouteItems.Add(r);
				// pnlTasks must already have been bound by BindRouteTask at this point.
				pnlTasks.Children.Add(r);
				RouteHelper.HandleChangeSelect(routeTask.TaskId);
			};
			winNewTask.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			winNewTask.Owner = Application.Current?.MainWindow;
			winNewTask.ShowDialog();
		}

		private void EditTask()
		{
			// Edit mode starts only on a yes answer, by passing handleEditPolygon to
			// JsSend.EvaluateScriptAsync; the returned call is not awaited.
			if (MyMessageBox.ShowYesNo("确认是否进入航线编辑模式，进入编辑模式将禁止编辑以外的操作", "提示"))
			{
				JsSend.EvaluateScriptAsync("handleEditPolygon");
			}
		}

		private void DeleteTask(RouteTask task)
		{
			if (MyMessageBox.ShowYesNo("确认是否删除该任务，将会删除对应的区域和航线", "提示"))
			{
				// The item is matched by task id. When nothing matches, nothing is removed, but
				// the reselection check below still runs.
				RouteItem routeItem = RouteItems.Find(r => r.routeTask.TaskId.Equals(task.TaskId));
				if (routeItem != null)
				{
					pnlTasks.Children.Remove(routeItem);
					RouteItems.Remove(routeItem);
					RouteHelper.HandleDelEntitys(task.TaskId);
				}
				// Blocks the calling thread for 500 ms before the reselection step.
				Thread.Sleep(500);
				// Reselection happens only if the deleted task was the current one and at least
				// one item remains. The first remaining item is then highlighted, made current,
				// reported to RouteHelper and loaded into the shared panel, in the same steps as a
				// click.
				if (currentItem.routeTask.TaskId.Equals(task.TaskId) && RouteItems.Count > 0)
				{
					RouteItem firstItem = RouteItems.First();
					if (currentItem != null)
					{
						currentItem.brdBg.BorderThickness = new Thickness(0.0);
					}
					firstItem.brdBg.BorderThickness = new Thickness(1.0);
					currentItem = firstItem;
					RouteHelper.HandleChangeSelect(firstItem.routeTask.TaskId);
					RouteSetterVM.SetRouteSetter(firstItem.routeTask);
				}
			}
		}

		/// <summary>
		/// Exports one task's waypoints. The points are first checked and split into chunks, then a
		/// target folder is chosen, and each chunk is written, archived and copied as its own KMZ
		/// file.
		/// </summary>
		public void OutputTask(RouteTask task)
		{
			// The points come from the listed item whose task id matches, not from the argument's
			// own setter, and at least three are required.
			List<PointLatLngEx> points = RouteItems.FirstOrDefault(r => r.routeTask.TaskId.Equals(task.TaskId))?.routeTask?.RouteSetter?.points;
			if (points == null || points.Count < 3)
			{
				MyMessageBox.Show("请生成航线后再导出", "提示");
				return;
			}
			RouteType? currentType;
			RouteType aroundType;
			int chunkSize;
			// Facade routes cannot be exported.
			if (task.TaskType == RouteType.FacadeRoute)
			{
				MyMessageBox.Show("暂不支持立面航线的导出功能", "提示");
				return;
			}
			List<List<PointLatLngEx>> chunks = new List<List<PointLatLngEx>>();
			currentType = task.TaskType;
			aroundType = RouteType.AroundRoute;
			// Chunks are 240 points for AroundRoute and 300 for the other exportable types. 240 is
			// a multiple of five, so full around chunks split evenly into the five-point groups
			// written below.
			chunkSize = ((currentType.GetValueOrDefault() == aroundType && currentType.HasValue) ? 240 : 300);
			// A route no longer than one chunk is exported as a single file, using the original
			// list without copying it.
			if (points.Count <= chunkSize)
			{
				chunks.Add(points);
			}
			else
			{
				// Each full chunk takes chunkSize points starting at i * chunkSize. For non-around
				// routes the remainder chunk starts i points earlier and runs to the last point.
				// For example, 650 ground points give chunks 0–299, 300–599 and
				// 598–649. For 500 around points the chunks are 0–239, 240–479 and 480–499.
				for (int i = 0; i * chunkSize <= points.Count; i++)
				{
					// A full slice remains, so it is taken and the loop moves on.
					if (points.Count - i * chunkSize >= chunkSize)
					{
						chunks.Add(points.Skip(i * chunkSize).Take(chunkSize).ToList());
						continue;
					}
					// The points ran out exactly on a chunk boundary, so no remainder chunk is
					// added; for example, 600 ground points give exactly two chunks.
					if (points.Count == i * chunkSize)
					{
						break;
					}
					RouteType? lastType = task.TaskType;
					RouteType lastAroundType = RouteType.AroundRoute;
					// The start of the remainder chunk moves back by i only when the type is not
					// AroundRoute. Its length grows by the same shift, so it still ends at the
					// last point.
					int shift = (lastType.GetValueOrDefault() != lastAroundType || !lastType.HasValue) ? i : 0;
					chunks.Add(points.Skip(i * chunkSize - shift).Take(points.Count - i * chunkSize + shift).ToList());
				}
			}
			try
			{
				System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
				// Cancelling the folder dialog ends the export with no files written and no
				// message.
				if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					return;
				}
				RouteSetterBase routeSetter = task.RouteSetter;
				// A task with no setter ends the export silently.
				if (routeSetter == null)
				{
					return;
				}
				// Each chunk becomes one KMZ, and j serves as the file suffix as well as the
				// templateId and waylineId inside it.
				for (int j = 0; j < chunks.Count; j++)
				{
					int kmzIndex = j;
					List<PointLatLngEx> rssp = chunks[j];
					XNamespace kmlNs = "http://www.opengis.net/kml/2.2";
					XNamespace wpmlNs = "http://www.brirerel.com/wpmz/1.0.0";
					// The root declares the xsd, xsi and wpml prefixes and the KML default
					// namespace.
					XElement content = new XElement(kmlNs + "kml", new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"), new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"), new XAttribute(XNamespace.Xmlns + "wpml", "http://www.brirerel.com/wpmz/1.0.0"), new XAttribute("xmlns", "http://www.opengis.net/kml/2.2"));
					// Created in no namespace, so under the root's default namespace the saver
					// writes xmlns="" on it and on the other unprefixed elements (Folder,
					// Placemark, Point, coordinates). That attribute is stripped from the saved
					// text further down.
					XElement document = new XElement("Document");
					document.RemoveAll();
					document.Add(new XElement(wpmlNs + "author", "WayPoint Manager"));
					// Both the creation time and the update time come from the current local time
					// through TimeUtils.GetTimeStamp.
					document.Add(new XElement(wpmlNs + "createTime", TimeUtils.GetTimeStamp(DateTime.Now)));
					document.Add(new XElement(wpmlNs + "updateTime", TimeUtils.GetTimeStamp(DateTime.Now)));
					// Mission-wide settings are fixed values; only speeds, heights, angles and
					// intervals come from the task's setters.
					XElement missionConfig = new XElement(wpmlNs + "missionConfig");
					missionConfig.Add(new XElement(wpmlNs + "executeRCLostAction", "goBack"));
					missionConfig.Add(new XElement(wpmlNs + "flyToWaylineMode", "safely"));
					missionConfig.Add(new XElement(wpmlNs + "finishAction", "goHome"));
					missionConfig.Add(new XElement(wpmlNs + "exitOnRCLost", "executeLostAction"));
					missionConfig.Add(new XElement(wpmlNs + "takeOffSecurityHeight", 20));
					missionConfig.Add(new XElement(wpmlNs + "globalTransitionalSpeed", 10));
					XElement droneInfo = new XElement(wpmlNs + "droneInfo");
					droneInfo.Add(new XElement(wpmlNs + "droneEnumValue", 60));
					droneInfo.Add(new XElement(wpmlNs + "droneSubEnumValue", 0));
					missionConfig.Add(droneInfo);
					XElement payloadInfo = new XElement(wpmlNs + "payloadInfo");
					payloadInfo.Add(new XElement(wpmlNs + "payloadEnumValue", 65535));
					payloadInfo.Add(new XElement(wpmlNs + "payloadSubEnumValue", 0));
					payloadInfo.Add(new XElement(wpmlNs + "payloadPositionIndex", 0));
					missionConfig.Add(payloadInfo);
					document.Add(missionConfig);
					XElement folder = new XElement("Folder");
					folder.Add(new XElement(wpmlNs + "templateType", "waypoint"));
					// Per-chunk ids: chunk 0 gets templateId and waylineId 0, chunk 1 gets 1, and
					// so on.
					folder.Add(new XElement(wpmlNs + "templateId", kmzIndex));
					// autoFlightSpeed is read from the base RouteSetter, while the heights below
					// come from the type-specific setter.
					folder.Add(new XElement(wpmlNs + "autoFlightSpeed", routeSetter.FlightSpeed));
					folder.Add(new XElement(wpmlNs + "waylineId", kmzIndex));
					folder.Add(new XElement(wpmlNs + "transitionalSpeed", 7));
					folder.Add(new XElement(wpmlNs + "globalWaypointTurnMode", "toPointAndPassWithContinuityCurvature"));
					// Straight-line use, the choice of export branch and the chunk size follow the
					// task's own type.
					folder.Add(new XElement(wpmlNs + "globalUseStraightLine", (task.TaskType == RouteType.AroundRoute) ? 0 : 1));
					folder.Add(new XElement(wpmlNs + "gimbalPitchMode", "usePointSetting"));
					// The coordinate parameter element is attached to the folder now and gets its
					// globalHeight child later, inside the type branch, which still shows up
					// because the attached element is the same object.
					XElement coordinateSysParam = new XElement(wpmlNs + "waylineCoordinateSysParam");
					coordinateSysParam.Add(new XElement(wpmlNs + "coordinateMode", "WGS84"));
					coordinateSysParam.Add(new XElement(wpmlNs + "heightMode", "EGM96"));
					coordinateSysParam.Add(new XElement(wpmlNs + "positioningType", "GPS"));
					folder.Add(coordinateSysParam);
					// Around export: every five consecutive points form one group of five
					// placemarks with fixed heading angles and a shared set of action groups.
					if (task.TaskType == RouteType.AroundRoute)
					{
						// If the setter is not an AroundRouteSetter, the whole export returns
						// without a message, and KMZ files already copied for earlier chunks
						// remain.
						if (task.RouteSetter is AroundRouteSetter aroundRouteSetter)
						{
							coordinateSysParam.Add(new XElement(wpmlNs + "globalHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
							XElement globalHeadingParam = new XElement(wpmlNs + "globalWaypointHeadingParam");
							globalHeadingParam.Add(new XElement(wpmlNs + "waypointHeadingMode", "smoothTransition"));
							globalHeadingParam.Add(new XElement(wpmlNs + "waypointHeadingAngle", 180));
							globalHeadingParam.Add(new XElement(wpmlNs + "waypointHeadingPathMode", "clockwise"));
							folder.Add(globalHeadingParam);
							int waypointIndex = 0;
							int actionGroupId = 0;
							// Only whole groups are written. A chunk of 243 points gives groups
							// starting at 0 through 235, and its last three points are not
							// written. waypointIndex advances by 5 in step with k, so it equals k
							// and restarts at 0 in every chunk.
							for (int k = 0; k + 5 <= rssp.Count; k += 5)
							{
								// First waypoint of the group: heading 180, a stop-type turn, and
								// three action groups (hover, gimbal, photo).
								XElement placemark0 = new XElement("Placemark");
								XElement point0 = new XElement("Point", "");
								point0.Add(new XElement("coordinates", $"{rssp[k].Lng},{rssp[k].Lat}"));
								placemark0.Add(point0);
								placemark0.Add(new XElement(wpmlNs + "index", waypointIndex));
								placemark0.Add(new XElement(wpmlNs + "executeHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark0.Add(new XElement(wpmlNs + "useGlobalHeight", 0));
								placemark0.Add(new XElement(wpmlNs + "ellipsoidHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark0.Add(new XElement(wpmlNs + "height", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark0.Add(new XElement(wpmlNs + "useGlobalSpeed", 1));
								placemark0.Add(new XElement(wpmlNs + "waypointSpeed", aroundRouteSetter.FlightSpeed));
								placemark0.Add(new XElement(wpmlNs + "useGlobalHeadingParam", 0));
								XElement headingParam0 = new XElement(wpmlNs + "waypointHeadingParam");
								headingParam0.Add(new XElement(wpmlNs + "waypointHeadingMode", "smoothTransition"));
								headingParam0.Add(new XElement(wpmlNs + "waypointHeadingAngle", 180));
								headingParam0.Add(new XElement(wpmlNs + "waypointHeadingPathMode", "clockwise"));
								placemark0.Add(headingParam0);
								placemark0.Add(new XElement(wpmlNs + "useGlobalTurnParam", 0));
								XElement turnParam0 = new XElement(wpmlNs + "waypointTurnParam");
								turnParam0.Add(new XElement(wpmlNs + "waypointTurnMode", "toPointAndStopWithDiscontinuityCurvature"));
								turnParam0.Add(new XElement(wpmlNs + "waypointTurnDampingDist", "0"));
								placemark0.Add(turnParam0);
								placemark0.Add(new XElement(wpmlNs + "useStraightLine", (task.TaskType == RouteType.AroundRoute) ? 0 : 1));
								placemark0.Add(new XElement(wpmlNs + "gimbalPitchAngle", -45));
								// Each group uses four action group ids in order (hover, gimbal,
								// photo, end), so group n uses ids 4n to 4n+3 within a chunk.
								XElement hoverGroup = new XElement(wpmlNs + "actionGroup");
								hoverGroup.Add(new XElement(wpmlNs + "actionGroupId", actionGroupId++));
								hoverGroup.Add(new XElement(wpmlNs + "actionGroupStartIndex", waypointIndex));
								hoverGroup.Add(new XElement(wpmlNs + "actionGroupEndIndex", waypointIndex));
								hoverGroup.Add(new XElement(wpmlNs + "actionGroupMode", "sequence"));
								XElement hoverTrigger = new XElement(wpmlNs + "actionTrigger");
								hoverTrigger.Add(new XElement(wpmlNs + "actionTriggerType", "reachPoint"));
								hoverTrigger.Add(new XElement(wpmlNs + "actionTriggerParam", 0));
								hoverGroup.Add(hoverTrigger);
								XElement hoverAction = new XElement(wpmlNs + "action");
								hoverAction.Add(new XElement(wpmlNs + "actionId", "0"));
								hoverAction.Add(new XElement(wpmlNs + "actionActuatorFunc", "hover"));
								XElement hoverParam = new XElement(wpmlNs + "actionActuatorFuncParam");
								// A hover of 0.5 is requested when the group's first waypoint is
								// reached.
								hoverParam.Add(new XElement(wpmlNs + "hoverTime", "0.5"));
								hoverAction.Add(hoverParam);
								hoverGroup.Add(hoverAction);
								placemark0.Add(hoverGroup);
								XElement gimbalGroup = new XElement(wpmlNs + "actionGroup");
								gimbalGroup.Add(new XElement(wpmlNs + "actionGroupId", actionGroupId++));
								gimbalGroup.Add(new XElement(wpmlNs + "actionGroupStartIndex", waypointIndex));
								gimbalGroup.Add(new XElement(wpmlNs + "actionGroupEndIndex", waypointIndex));
								gimbalGroup.Add(new XElement(wpmlNs + "actionGroupMode", "sequence"));
								XElement gimbalTrigger = new XElement(wpmlNs + "actionTrigger");
								gimbalTrigger.Add(new XElement(wpmlNs + "actionTriggerType", "reachPoint"));
								gimbalTrigger.Add(new XElement(wpmlNs + "actionTriggerParam", 0));
								gimbalGroup.Add(gimbalTrigger);
								// Two gimbal rotations in sequence on the first waypoint: yaw to
								// -90 with the aircraft as yaw base, then pitch to the setter's
								// Angle rounded to whole degrees by f0.
								XElement yawAction = new XElement(wpmlNs + "action");
								yawAction.Add(new XElement(wpmlNs + "actionId", "0"));
								yawAction.Add(new XElement(wpmlNs + "actionActuatorFunc", "gimbalRotate"));
								XElement yawParam = new XElement(wpmlNs + "actionActuatorFuncParam");
								yawParam.Add(new XElement(wpmlNs + "payloadPositionIndex", "0"));
								yawParam.Add(new XElement(wpmlNs + "gimbalHeadingYawBase", "aircraft"));
								yawParam.Add(new XElement(wpmlNs + "gimbalRotateMode", "absoluteAngle"));
								yawParam.Add(new XElement(wpmlNs + "gimbalPitchRotateEnable", "0"));
								yawParam.Add(new XElement(wpmlNs + "gimbalPitchRotateAngle", "0"));
								yawParam.Add(new XElement(wpmlNs + "gimbalRollRotateEnable", "0"));
								yawParam.Add(new XElement(wpmlNs + "gimbalRollRotateAngle", "0"));
								yawParam.Add(new XElement(wpmlNs + "gimbalYawRotateEnable", "1"));
								yawParam.Add(new XElement(wpmlNs + "gimbalYawRotateAngle", "-90"));
								yawParam.Add(new XElement(wpmlNs + "gimbalRotateTimeEnable", "0"));
								yawParam.Add(new XElement(wpmlNs + "gimbalRotateTime", "0"));
								yawAction.Add(yawParam);
								gimbalGroup.Add(yawAction);
								XElement pitchAction = new XElement(wpmlNs + "action");
								pitchAction.Add(new XElement(wpmlNs + "actionId", "1"));
								pitchAction.Add(new XElement(wpmlNs + "actionActuatorFunc", "gimbalRotate"));
								XElement pitchParam = new XElement(wpmlNs + "actionActuatorFuncParam");
								pitchParam.Add(new XElement(wpmlNs + "payloadPositionIndex", "0"));
								pitchParam.Add(new XElement(wpmlNs + "gimbalHeadingYawBase", "aircraft"));
								pitchParam.Add(new XElement(wpmlNs + "gimbalRotateMode", "absoluteAngle"));
								pitchParam.Add(new XElement(wpmlNs + "gimbalPitchRotateEnable", "1"));
								pitchParam.Add(new XElement(wpmlNs + "gimbalPitchRotateAngle", aroundRouteSetter.Angle.ToString("f0")));
								pitchParam.Add(new XElement(wpmlNs + "gimbalRollRotateEnable", "0"));
								pitchParam.Add(new XElement(wpmlNs + "gimbalRollRotateAngle", "0"));
								pitchParam.Add(new XElement(wpmlNs + "gimbalYawRotateEnable", "0"));
								pitchParam.Add(new XElement(wpmlNs + "gimbalYawRotateAngle", "0"));
								pitchParam.Add(new XElement(wpmlNs + "gimbalRotateTimeEnable", "0"));
								pitchParam.Add(new XElement(wpmlNs + "gimbalRotateTime", "0"));
								pitchAction.Add(pitchParam);
								gimbalGroup.Add(pitchAction);
								placemark0.Add(gimbalGroup);
								XElement photoGroup = new XElement(wpmlNs + "actionGroup");
								photoGroup.Add(new XElement(wpmlNs + "actionGroupId", actionGroupId++));
								photoGroup.Add(new XElement(wpmlNs + "actionGroupStartIndex", waypointIndex));
								// The photo group spans all five waypoints of the group, for
								// example indices 5 to 9 for the second group. It is triggered
								// every ShootInterval of distance, written with six decimals.
								photoGroup.Add(new XElement(wpmlNs + "actionGroupEndIndex", waypointIndex + 4));
								photoGroup.Add(new XElement(wpmlNs + "actionGroupMode", "sequence"));
								XElement photoTrigger = new XElement(wpmlNs + "actionTrigger");
								photoTrigger.Add(new XElement(wpmlNs + "actionTriggerType", "multipleDistance"));
								photoTrigger.Add(new XElement(wpmlNs + "actionTriggerParam", aroundRouteSetter.ShootInterval.ToString("f6")));
								photoGroup.Add(photoTrigger);
								XElement photoAction = new XElement(wpmlNs + "action");
								photoAction.Add(new XElement(wpmlNs + "actionId", "0"));
								photoAction.Add(new XElement(wpmlNs + "actionActuatorFunc", "takePhoto"));
								XElement photoParam = new XElement(wpmlNs + "actionActuatorFuncParam");
								photoParam.Add(new XElement(wpmlNs + "payloadPositionIndex", "0"));
								photoAction.Add(photoParam);
								photoGroup.Add(photoAction);
								placemark0.Add(photoGroup);
								folder.Add(placemark0);
								// Waypoints two to four differ from the first only in heading
								// angle (-90, 0, 90) and in passing through with continuous
								// curvature instead of stopping; they carry no actions.
								XElement placemark1 = new XElement("Placemark");
								XElement point1 = new XElement("Point");
								point1.Add(new XElement("coordinates", $"{rssp[k + 1].Lng},{rssp[k + 1].Lat}"));
								placemark1.Add(point1);
								placemark1.Add(new XElement(wpmlNs + "index", waypointIndex + 1));
								placemark1.Add(new XElement(wpmlNs + "executeHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark1.Add(new XElement(wpmlNs + "useGlobalHeight", 0));
								placemark1.Add(new XElement(wpmlNs + "ellipsoidHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark1.Add(new XElement(wpmlNs + "height", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark1.Add(new XElement(wpmlNs + "useGlobalSpeed", 1));
								placemark1.Add(new XElement(wpmlNs + "waypointSpeed", aroundRouteSetter.FlightSpeed));
								placemark1.Add(new XElement(wpmlNs + "useGlobalHeadingParam", 0));
								XElement headingParam1 = new XElement(wpmlNs + "waypointHeadingParam");
								headingParam1.Add(new XElement(wpmlNs + "waypointHeadingMode", "smoothTransition"));
								headingParam1.Add(new XElement(wpmlNs + "waypointHeadingAngle", -90));
								headingParam1.Add(new XElement(wpmlNs + "waypointHeadingPathMode", "clockwise"));
								placemark1.Add(headingParam1);
								placemark1.Add(new XElement(wpmlNs + "useGlobalTurnParam", 0));
								XElement turnParam1 = new XElement(wpmlNs + "waypointTurnParam");
								turnParam1.Add(new XElement(wpmlNs + "waypointTurnMode", "toPointAndPassWithContinuityCurvature"));
								turnParam1.Add(new XElement(wpmlNs + "waypointTurnDampingDist", "0"));
								placemark1.Add(turnParam1);
								placemark1.Add(new XElement(wpmlNs + "useStraightLine", 0));
								placemark1.Add(new XElement(wpmlNs + "gimbalPitchAngle", -45));
								folder.Add(placemark1);
								XElement placemark2 = new XElement("Placemark");
								XElement point2 = new XElement("Point");
								point2.Add(new XElement("coordinates", $"{rssp[k + 2].Lng},{rssp[k + 2].Lat}"));
								placemark2.Add(point2);
								placemark2.Add(new XElement(wpmlNs + "index", waypointIndex + 2));
								placemark2.Add(new XElement(wpmlNs + "executeHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark2.Add(new XElement(wpmlNs + "useGlobalHeight", 0));
								placemark2.Add(new XElement(wpmlNs + "ellipsoidHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark2.Add(new XElement(wpmlNs + "height", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark2.Add(new XElement(wpmlNs + "useGlobalSpeed", 1));
								placemark2.Add(new XElement(wpmlNs + "waypointSpeed", aroundRouteSetter.FlightSpeed));
								placemark2.Add(new XElement(wpmlNs + "useGlobalHeadingParam", 0));
								XElement headingParam2 = new XElement(wpmlNs + "waypointHeadingParam");
								headingParam2.Add(new XElement(wpmlNs + "waypointHeadingMode", "smoothTransition"));
								headingParam2.Add(new XElement(wpmlNs + "waypointHeadingAngle", 0));
								headingParam2.Add(new XElement(wpmlNs + "waypointHeadingPathMode", "clockwise"));
								placemark2.Add(headingParam2);
								placemark2.Add(new XElement(wpmlNs + "useGlobalTurnParam", 0));
								XElement turnParam2 = new XElement(wpmlNs + "waypointTurnParam");
								turnParam2.Add(new XElement(wpmlNs + "waypointTurnMode", "toPointAndPassWithContinuityCurvature"));
								turnParam2.Add(new XElement(wpmlNs + "waypointTurnDampingDist", "0"));
								placemark2.Add(turnParam2);
								placemark2.Add(new XElement(wpmlNs + "useStraightLine", 0));
								placemark2.Add(new XElement(wpmlNs + "gimbalPitchAngle", -45));
								folder.Add(placemark2);
								XElement placemark3 = new XElement("Placemark");
								XElement point3 = new XElement("Point");
								point3.Add(new XElement("coordinates", $"{rssp[k + 3].Lng},{rssp[k + 3].Lat}"));
								placemark3.Add(point3);
								placemark3.Add(new XElement(wpmlNs + "index", waypointIndex + 3));
								placemark3.Add(new XElement(wpmlNs + "executeHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark3.Add(new XElement(wpmlNs + "useGlobalHeight", 0));
								placemark3.Add(new XElement(wpmlNs + "ellipsoidHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark3.Add(new XElement(wpmlNs + "height", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark3.Add(new XElement(wpmlNs + "useGlobalSpeed", 1));
								placemark3.Add(new XElement(wpmlNs + "waypointSpeed", aroundRouteSetter.FlightSpeed));
								placemark3.Add(new XElement(wpmlNs + "useGlobalHeadingParam", 0));
								XElement headingParam3 = new XElement(wpmlNs + "waypointHeadingParam");
								headingParam3.Add(new XElement(wpmlNs + "waypointHeadingMode", "smoothTransition"));
								headingParam3.Add(new XElement(wpmlNs + "waypointHeadingAngle", 90));
								headingParam3.Add(new XElement(wpmlNs + "waypointHeadingPathMode", "clockwise"));
								placemark3.Add(headingParam3);
								placemark3.Add(new XElement(wpmlNs + "useGlobalTurnParam", 0));
								XElement turnParam3 = new XElement(wpmlNs + "waypointTurnParam");
								turnParam3.Add(new XElement(wpmlNs + "waypointTurnMode", "toPointAndPassWithContinuityCurvature"));
								turnParam3.Add(new XElement(wpmlNs + "waypointTurnDampingDist", "0"));
								placemark3.Add(turnParam3);
								placemark3.Add(new XElement(wpmlNs + "useStraightLine", 0));
								placemark3.Add(new XElement(wpmlNs + "gimbalPitchAngle", -45));
								folder.Add(placemark3);
								// The fifth waypoint turns back to heading 180 with the
								// followBadArc path mode, stops there, and carries the end group.
								XElement placemark4 = new XElement("Placemark");
								XElement point4 = new XElement("Point");
								point4.Add(new XElement("coordinates", $"{rssp[k + 4].Lng},{rssp[k + 4].Lat}"));
								placemark4.Add(point4);
								placemark4.Add(new XElement(wpmlNs + "index", waypointIndex + 4));
								placemark4.Add(new XElement(wpmlNs + "executeHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark4.Add(new XElement(wpmlNs + "useGlobalHeight", 0));
								placemark4.Add(new XElement(wpmlNs + "ellipsoidHeight", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark4.Add(new XElement(wpmlNs + "height", aroundRouteSetter.FlightHeight.ToString("f2")));
								placemark4.Add(new XElement(wpmlNs + "useGlobalSpeed", 1));
								placemark4.Add(new XElement(wpmlNs + "waypointSpeed", aroundRouteSetter.FlightSpeed));
								placemark4.Add(new XElement(wpmlNs + "useGlobalHeadingParam", 0));
								XElement headingParam4 = new XElement(wpmlNs + "waypointHeadingParam");
								headingParam4.Add(new XElement(wpmlNs + "waypointHeadingMode", "smoothTransition"));
								headingParam4.Add(new XElement(wpmlNs + "waypointHeadingAngle", 180));
								headingParam4.Add(new XElement(wpmlNs + "waypointHeadingPathMode", "followBadArc"));
								placemark4.Add(headingParam4);
								placemark4.Add(new XElement(wpmlNs + "useGlobalTurnParam", 0));
								XElement turnParam4 = new XElement(wpmlNs + "waypointTurnParam");
								turnParam4.Add(new XElement(wpmlNs + "waypointTurnMode", "toPointAndStopWithDiscontinuityCurvature"));
								turnParam4.Add(new XElement(wpmlNs + "waypointTurnDampingDist", "0"));
								placemark4.Add(turnParam4);
								placemark4.Add(new XElement(wpmlNs + "useStraightLine", 0));
								placemark4.Add(new XElement(wpmlNs + "gimbalPitchAngle", -45));
								folder.Add(placemark4);
								// End group on the fifth waypoint: yaw to -90 and pitch to -10,
								// both as absolute angles.
								XElement endGroup = new XElement(wpmlNs + "actionGroup");
								endGroup.Add(new XElement(wpmlNs + "actionGroupId", actionGroupId++));
								endGroup.Add(new XElement(wpmlNs + "actionGroupStartIndex", waypointIndex + 4));
								endGroup.Add(new XElement(wpmlNs + "actionGroupEndIndex", waypointIndex + 4));
								endGroup.Add(new XElement(wpmlNs + "actionGroupMode", "sequence"));
								XElement endTrigger = new XElement(wpmlNs + "actionTrigger");
								endTrigger.Add(new XElement(wpmlNs + "actionTriggerType", "reachPoint"));
								endTrigger.Add(new XElement(wpmlNs + "actionTriggerParam", 0));
								endGroup.Add(endTrigger);
								XElement endYawAction = new XElement(wpmlNs + "action");
								endYawAction.Add(new XElement(wpmlNs + "actionId", "0"));
								endYawAction.Add(new XElement(wpmlNs + "actionActuatorFunc", "gimbalRotate"));
								XElement endYawParam = new XElement(wpmlNs + "actionActuatorFuncParam");
								endYawParam.Add(new XElement(wpmlNs + "payloadPositionIndex", "0"));
								endYawParam.Add(new XElement(wpmlNs + "gimbalHeadingYawBase", "aircraft"));
								endYawParam.Add(new XElement(wpmlNs + "gimbalRotateMode", "absoluteAngle"));
								endYawParam.Add(new XElement(wpmlNs + "gimbalPitchRotateEnable", "0"));
								endYawParam.Add(new XElement(wpmlNs + "gimbalPitchRotateAngle", "0"));
								endYawParam.Add(new XElement(wpmlNs + "gimbalRollRotateEnable", "0"));
								endYawParam.Add(new XElement(wpmlNs + "gimbalRollRotateAngle", "0"));
								endYawParam.Add(new XElement(wpmlNs + "gimbalYawRotateEnable", "1"));
								endYawParam.Add(new XElement(wpmlNs + "gimbalYawRotateAngle", "-90"));
								endYawParam.Add(new XElement(wpmlNs + "gimbalRotateTimeEnable", "0"));
								endYawParam.Add(new XElement(wpmlNs + "gimbalRotateTime", "0"));
								endYawAction.Add(endYawParam);
								endGroup.Add(endYawAction);
								XElement endPitchAction = new XElement(wpmlNs + "action");
								endPitchAction.Add(new XElement(wpmlNs + "actionId", "1"));
								endPitchAction.Add(new XElement(wpmlNs + "actionActuatorFunc", "gimbalRotate"));
								XElement endPitchParam = new XElement(wpmlNs + "actionActuatorFuncParam");
								endPitchParam.Add(new XElement(wpmlNs + "payloadPositionIndex", "0"));
								endPitchParam.Add(new XElement(wpmlNs + "gimbalHeadingYawBase", "aircraft"));
								endPitchParam.Add(new XElement(wpmlNs + "gimbalRotateMode", "absoluteAngle"));
								endPitchParam.Add(new XElement(wpmlNs + "gimbalPitchRotateEnable", "1"));
								endPitchParam.Add(new XElement(wpmlNs + "gimbalPitchRotateAngle", "-10"));
								endPitchParam.Add(new XElement(wpmlNs + "gimbalRollRotateEnable", "0"));
								endPitchParam.Add(new XElement(wpmlNs + "gimbalRollRotateAngle", "0"));
								endPitchParam.Add(new XElement(wpmlNs + "gimbalYawRotateEnable", "0"));
								endPitchParam.Add(new XElement(wpmlNs + "gimbalYawRotateAngle", "0"));
								endPitchParam.Add(new XElement(wpmlNs + "gimbalRotateTimeEnable", "0"));
								endPitchParam.Add(new XElement(wpmlNs + "gimbalRotateTime", "0"));
								endPitchAction.Add(endPitchParam);
								endGroup.Add(endPitchAction);
								// The end group is added to placemark4 after placemark4 is already
								// in the folder; the folder holds that same element, so the group
								// appears in the output.
								placemark4.Add(endGroup);
								waypointIndex += 5;
							}
						}
						else
						{
							return;
						}
					}
					else if (task.TaskType == RouteType.GroundRoute && task.RouteSetter is GroundRouteSetter groundRouteSetter)
					{
						coordinateSysParam.Add(new XElement(wpmlNs + "globalHeight", groundRouteSetter.FlightHeight.ToString("f2")));
						for (int l = 0; l < rssp.Count; l++)
						{
							XElement placemark = new XElement("Placemark");
							XElement point = new XElement("Point");
							point.Add(new XElement("coordinates", $"{rssp[l].Lng},{rssp[l].Lat}"));
							placemark.Add(point);
							placemark.Add(new XElement(wpmlNs + "index", l));
							placemark.Add(new XElement(wpmlNs + "executeHeight", groundRouteSetter.FlightHeight.ToString("f2")));
							placemark.Add(new XElement(wpmlNs + "useGlobalHeight", 0));
							placemark.Add(new XElement(wpmlNs + "ellipsoidHeight", groundRouteSetter.FlightHeight.ToString("f2")));
							placemark.Add(new XElement(wpmlNs + "height", groundRouteSetter.FlightHeight.ToString("f2")));
							placemark.Add(new XElement(wpmlNs + "useGlobalSpeed", 1));
							placemark.Add(new XElement(wpmlNs + "waypointSpeed", groundRouteSetter.FlightSpeed));
							placemark.Add(new XElement(wpmlNs + "useGlobalHeadingParam", 0));
							placemark.Add(new XElement(wpmlNs + "useGlobalTurnParam", 0));
							XElement turnParam = new XElement(wpmlNs + "waypointTurnParam");
							turnParam.Add(new XElement(wpmlNs + "waypointTurnMode", "toPointAndStopWithDiscontinuityCurvature"));
							turnParam.Add(new XElement(wpmlNs + "waypointTurnDampingDist", "0"));
							placemark.Add(turnParam);
							placemark.Add(new XElement(wpmlNs + "useStraightLine", 1));
							placemark.Add(new XElement(wpmlNs + "gimbalPitchAngle", -90));
							// Only the first placemark carries actions: a one-second gimbal pitch
							// to -90, and a photo group spanning indices 0 to rssp.Count - 1, so a
							// 300-point chunk covers 0 to 299.
							if (l == 0)
							{
								XElement gimbalGroup = new XElement(wpmlNs + "actionGroup");
								gimbalGroup.Add(new XElement(wpmlNs + "actionGroupId", "0"));
								gimbalGroup.Add(new XElement(wpmlNs + "actionGroupStartIndex", "0"));
								gimbalGroup.Add(new XElement(wpmlNs + "actionGroupEndIndex", "0"));
								gimbalGroup.Add(new XElement(wpmlNs + "actionGroupMode", "sequence"));
								XElement gimbalTrigger = new XElement(wpmlNs + "actionTrigger");
								gimbalTrigger.Add(new XElement(wpmlNs + "actionTriggerType", "reachPoint"));
								gimbalGroup.Add(gimbalTrigger);
								XElement gimbalAction = new XElement(wpmlNs + "action");
								gimbalAction.Add(new XElement(wpmlNs + "actionId", "0"));
								gimbalAction.Add(new XElement(wpmlNs + "actionActuatorFunc", "gimbalRotate"));
								XElement gimbalParam = new XElement(wpmlNs + "actionActuatorFuncParam");
								gimbalParam.Add(new XElement(wpmlNs + "payloadPositionIndex", "0"));
								gimbalParam.Add(new XElement(wpmlNs + "gimbalHeadingYawBase", "aircraft"));
								gimbalParam.Add(new XElement(wpmlNs + "gimbalRotateMode", "absoluteAngle"));
								gimbalParam.Add(new XElement(wpmlNs + "gimbalPitchRotateEnable", "1"));
								gimbalParam.Add(new XElement(wpmlNs + "gimbalPitchRotateAngle", "-90"));
								gimbalParam.Add(new XElement(wpmlNs + "gimbalRollRotateEnable", "0"));
								gimbalParam.Add(new XElement(wpmlNs + "gimbalRollRotateAngle", "0"));
								gimbalParam.Add(new XElement(wpmlNs + "gimbalYawRotateEnable", "0"));
								gimbalParam.Add(new XElement(wpmlNs + "gimbalYawRotateAngle", "0"));
								gimbalParam.Add(new XElement(wpmlNs + "gimbalRotateTimeEnable", "1"));
								gimbalParam.Add(new XElement(wpmlNs + "gimbalRotateTime", "1"));
								gimbalAction.Add(gimbalParam);
								gimbalGroup.Add(gimbalAction);
								placemark.Add(gimbalGroup);
								XElement photoGroup = new XElement(wpmlNs + "actionGroup");
								photoGroup.Add(new XElement(wpmlNs + "actionGroupId", "1"));
								photoGroup.Add(new XElement(wpmlNs + "actionGroupStartIndex", "0"));
								photoGroup.Add(new XElement(wpmlNs + "actionGroupEndIndex", rssp.Count - 1));
								photoGroup.Add(new XElement(wpmlNs + "actionGroupMode", "sequence"));
								XElement photoTrigger = new XElement(wpmlNs + "actionTrigger");
								photoTrigger.Add(new XElement(wpmlNs + "actionTriggerType", "multipleDistance"));
								photoTrigger.Add(new XElement(wpmlNs + "actionTriggerParam", groundRouteSetter.ShootInterval.ToString("f6")));
								photoGroup.Add(photoTrigger);
								XElement photoAction = new XElement(wpmlNs + "action");
								photoAction.Add(new XElement(wpmlNs + "actionId", "0"));
								photoAction.Add(new XElement(wpmlNs + "actionActuatorFunc", "takePhoto"));
								XElement photoParam = new XElement(wpmlNs + "actionActuatorFuncParam");
								photoParam.Add(new XElement(wpmlNs + "payloadPositionIndex", "0"));
								photoAction.Add(photoParam);
								photoGroup.Add(photoAction);
								placemark.Add(photoGroup);
							}
							folder.Add(placemark);
						}
					}
					else
					{
						return;
					}
					document.Add(folder);
					content.Add(document);
					// The file goes under other\wpmz in the current directory, and the relative
					// path passed to Save resolves against that same directory.
					if (!Directory.Exists(Environment.CurrentDirectory + "\\other\\wpmz"))
					{
						Directory.CreateDirectory(Environment.CurrentDirectory + "\\other\\wpmz");
					}
					// The file left by the previous chunk or export is removed first, so each
					// chunk starts from a fresh template.kml.
					if (File.Exists(Environment.CurrentDirectory + "\\other\\wpmz\\template.kml"))
					{
						File.Delete(Environment.CurrentDirectory + "\\other\\wpmz\\template.kml");
					}
					content.Save("other\\wpmz\\template.kml");
					// The saved file is read back in full and rewritten with every xmlns=""
					// removed, so the unprefixed elements fall under the KML default namespace
					// when the file is read.
					string text;
					using (StreamReader streamReader = new StreamReader("other\\wpmz\\template.kml"))
					{
						text = streamReader.ReadToEnd();
					}
					using (StreamWriter streamWriter = new StreamWriter("other\\wpmz\\template.kml"))
					{
						text = text.Replace(" xmlns=\"\"", "");
						streamWriter.Write(text);
						streamWriter.Flush();
					}
					// The previous archive is deleted so the packing step starts from no
					// coordinates0.zip.
					if (File.Exists(Environment.CurrentDirectory + "\\other\\coordinates0.zip"))
					{
						File.Delete(Environment.CurrentDirectory + "\\other\\coordinates0.zip");
					}
					// RarHelper.RAR is given the template's path relative to the other folder,
					// that folder, and the archive name; the archive is then copied out as a .kmz.
					RarHelper.RAR("wpmz\\template.kml", Environment.CurrentDirectory + "\\other", "coordinates0.zip");
					// The target name is TaskName, an underscore and the chunk index padded to
					// three digits, so chunk 2 of a task named A becomes A_002.kmz; an existing
					// file of that name is replaced.
					File.Copy(Environment.CurrentDirectory + "\\other\\coordinates0.zip", folderBrowserDialog.SelectedPath + "\\" + task.TaskName + "_" + kmzIndex.ToString().PadLeft(3, '0') + ".kmz", overwrite: true);
				}
				// The success message appears only after every chunk has been copied.
				MyMessageBox.Show("航线导出成功", "提示");
			}
			catch (Exception ex)
			{
				// Any exception from the dialog, XML building, file work or archiving ends the
				// export at that chunk. Only its message is logged, and the user sees no prompt.
				Log.Error("======wpnz导出异常======\r\n" + ex.Message);
			}
		}

		private void SaveTaskSet()
		{
			// Does nothing when no item is selected. Otherwise the shared panel builds a setter
			// for the current task, which replaces the task's stored one. It is called from the
			// currentItem setter, from SaveRouteSetCommand and from each item's SaveTask callback.
			if (currentItem != null)
			{
				currentItem.routeTask.RouteSetter = RouteSetterVM.GetRouteSetter(currentItem.routeTask);
			}
		}
	}
}
