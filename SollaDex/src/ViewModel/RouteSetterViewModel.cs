/*
 * Backs the route-setting panel. It holds camera and flight parameters as bound text and derives
 * flight height, line interval, shooting interval, flight time and photo count from them. It also
 * moves these values to and from the route-setter object stored on a route task. Property setters
 * drive the math: focal length, pixel size, resolution, overlap, angle and device rerun
 * CalcFlightHeight, while speed and route distance rerun CaculFlightTime. Both write static
 * results shared by every instance. ChangeRouteType sets currentRT, which picks the formula.
 * GetRouteSetter snapshots the values into a type-specific setter and SetRouteSetter restores
 * them.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using SollaDex.UI.Control;
using SollaDex.Model;
using SollaDex.Device;
using SollaDex.Helper;
using System.Windows;
using SollaDex.Util;
using Newtonsoft.Json;

namespace SollaDex.ViewModel
{
    /// <summary>
    /// Route viewmodel
    /// </summary>
    public class RouteSetterViewModel : ViewModelBase
    {
        #region "Constructor"

        /// <summary>
        /// Static, so every instance shares the one task id; the refresh, import and area requests
        /// all pass it on.
        /// </summary>
        public static string currentTaskId { get; set; }
        public static bool editStatus { get; set; }

        /// <summary>
        /// Selects the formula in CalcFlightHeight and CaculFlightTime; ChangeRouteType sets it,
        /// and until then it holds the enum's default value.
        /// </summary>
        public RouteType currentRT;

        /// <summary>
        /// Toggled by ChangeFloorOnOffCommand; true shows buttonOnImg.
        /// </summary>
        private bool buttonOn;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RouteSetterViewModel()
        {
            // Images load from the application base directory, so the resource files must sit
            // beside the executable.
            buttonOnImg = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "Resource/Image/Main/Map/ic_button_on.png"));
            buttonOffImg = new BitmapImage(new Uri(AppDomain.CurrentDomain.BaseDirectory + "Resource/Image/Main/Map/ic_button_off.png"));
            this.buttonOn = true;
            FloorOnOffImg = this.buttonOnImg;
            // With no running Application or a missing resource key, the brush is null and the
            // button gets no colour.
            blueBrush = (Brush)Application.Current?.TryFindResource("NormalBrushBlue");
            darkBrush = (Brush)Application.Current?.TryFindResource("NormalBrushDark");

            BaseSetBtnColor = blueBrush;
            RouteSetBtnColor = darkBrush;

            BaseSetVisib = Visibility.Visible;
            RouteSetVisib = Visibility.Collapsed;
            AroundSetVisib = Visibility.Collapsed;
            FacadeSetVisib = Visibility.Collapsed;
            GroundSetVisib = Visibility.Visible;

            // Defaults are assigned before any camera is known. Setters that call CalcFlightHeight
            // return early here because FocalLengthText and UnitSizeText are still null and fail
            // to parse.
            DeviceSelectedIndex = 0;
            ExpansionText = "0";
            // currentRT has not been set yet, so this picks by the enum's default value, and
            // ChangeRouteType does not reapply it later.
            HeadOverlapText = currentRT == RouteType.AroundRoute ? "50" : "80";
            SideOverlapText = "70";
            FlightSpeedText = "15";
            ResolutionText = "1.5";
            PointCountText = "4";
            AroundAngle = -45;
            GroundAngle = 0;
            FlightLowText = "1";
            FlightHighText = "100";
            // Its setter cannot compute a distance yet because there is no focal length, so the
            // next line sets the starting distance directly.
            ImageDpiText = "0.2";
            DistanceFromObjectText = "12.79";
            TestAreaText = "0平方千米";
            RouteAreaText = "0平方千米";
            RouteDistanceText = "0千米";
            FlightTimeText = "0分钟";
            PhotoimeText = "0张";
            ChangeCameraCommand = new RelayCommand(CameraSelectedChange);
            ChangeModeCommand = new RelayCommand<string>(ChangeMode);
            ChangeFloorOnOffCommand = new RelayCommand(() => {
                this.buttonOn = !this.buttonOn;
                FloorOnOffImg = this.buttonOn ? this.buttonOnImg : this.buttonOffImg;
            });
            ImportKmlCommand = new RelayCommand(ImportKml);
            InputModelCommand = new RelayCommand(InputModel);
            // Order matters: the device list must be loaded before CameraSelectedChange, which
            // returns early on a null or empty list. That call fills UnitSizeText and
            // FocalLengthText, which gives CalcFlightHeight its first real run.
            loadCboModel();
            CameraSelectedChange();
            // Area values arrive as bare numbers on these tokens and are shown with a
            // square-kilometre suffix.
            Messenger.Default.Register<string>(this, MessengerToken.FetchTestArea, (area) => {
                TestAreaText = area + "平方千米";
            });
            Messenger.Default.Register<string>(this, MessengerToken.FetchRouteArea, (area) => {
                RouteAreaText = area + "平方千米";
            });
        }

        private string taskName;
        public string TaskName
        {
            get { return taskName; }
            set
            {
                Set(ref this.taskName, value);
            }
        }
        #endregion

        /// <summary>
        /// 底座基站颜色变更
        /// </summary>
        public Brush BaseSetBtnColor
        {
            get { return this.baseSetBtnColor; }
            set
            {
                Set(ref this.baseSetBtnColor, value);
            }
        }
        /// <summary>
        /// 航线颜色变更
        /// </summary>
        public Brush RouteSetBtnColor
        {
            get { return this.routeSetBtnColor; }
            set
            {
                Set(ref this.routeSetBtnColor, value);
            }
        }

        private BitmapImage buttonOnImg;

        private BitmapImage buttonOffImg;

        private Brush blueBrush;

        private Brush darkBrush;

        private Brush baseSetBtnColor;

        private Brush routeSetBtnColor;

        private Visibility baseSetVisib;

        private Visibility routeSetVisib;

        private Visibility aroundSetVisib;
        private Visibility facadeSetVisib;
        private Visibility groundSetVisib;

        /// <summary>
        /// 底座基站显示状态
        /// </summary>
        public Visibility BaseSetVisib
        {
            get { return this.baseSetVisib; }
            set
            {
                Set(ref this.baseSetVisib, value);
            }
        }
        /// <summary>
        /// 航线设置显示状态
        /// </summary>
        public Visibility RouteSetVisib
        {
            get { return this.routeSetVisib; }
            set
            {
                Set(ref this.routeSetVisib, value);
            }
        }

        /// <summary>
        /// 环绕航线显示状态
        /// </summary>
        public Visibility AroundSetVisib
        {
            get { return this.aroundSetVisib; }
            set
            {
                Set(ref this.aroundSetVisib, value);
            }
        }
        /// <summary>
        /// 建筑物航线显示状态
        /// </summary>
        public Visibility FacadeSetVisib
        {
            get { return this.facadeSetVisib; }
            set
            {
                Set(ref this.facadeSetVisib, value);
            }
        }
        /// <summary>
        /// 区域航线显示状态
        /// </summary>
        public Visibility GroundSetVisib
        {
            get { return this.groundSetVisib; }
            set
            {
                Set(ref this.groundSetVisib, value);
            }
        }

        public ICommand ChangeCameraCommand { get; set; }
        public ICommand ChangeModeCommand { get; set; }
        public ICommand ChangeFloorOnOffCommand { get; set; }
        public ICommand ImportKmlCommand { get; set; }
        public ICommand InputModelCommand { get; set; }

        /// <summary>
        /// Floor on/off image
        /// </summary>
        [JsonIgnore]
        public BitmapImage FloorOnOffImg
        {
            get { return this.floorOnOffImg; }
            set
            {
                Set(ref this.floorOnOffImg, value);
            }
        }

        private BitmapImage floorOnOffImg;

        private int deviceSelectedIndex;
        public int DeviceSelectedIndex
        {
            get { return this.deviceSelectedIndex; }
            set
            {
                Set(ref this.deviceSelectedIndex, value);
                // Changing the device only recomputes with the current camera text; it does not
                // reload the camera, which ChangeCameraCommand does.
                CalcFlightHeight();
            }
        }

        /// <summary>
        /// Camera 对象
        /// </summary>
        public List<CameraModel> Cameras { get; set; }

        private List<SupportDevice> lstDevice;
        public List<SupportDevice> LstDevice
        {
            get { return this.lstDevice; }
            set
            {
                Set(ref this.lstDevice, value);
            }
        }

        public CameraModel SelectedCamera { get; set; }

        public DewarpInfo SelectedDewarpInfo { get; set; }

        private string focalLengthText;
        /// <summary>
        /// 焦距
        /// </summary>
        public string FocalLengthText
        {
            get { return this.focalLengthText; }
            set
            {
                Set(ref this.focalLengthText, value);
                CalcFlightHeight();
            }
        }

        private string unitSizeText;
        /// <summary>
        /// 像元大小
        /// </summary>
        public string UnitSizeText
        {
            get { return this.unitSizeText; }
            set
            {
                Set(ref this.unitSizeText, value);
                CalcFlightHeight();
            }
        }

        private string flightSpeedText;
        /// <summary>
        /// 航行速度
        /// </summary>
        public string FlightSpeedText
        {
            get { return this.flightSpeedText; }
            set
            {
                Set(ref this.flightSpeedText, value);
                // Speed changes only affect the time and photo estimate, not the height.
                CaculFlightTime();
            }
        }

        private string expansionText;
        /// <summary>
        /// 外扩
        /// </summary>
        public string ExpansionText
        {
            get { return this.expansionText; }
            set
            {
                Set(ref this.expansionText, value);
            }
        }

        private string headOverlapText;
        /// <summary>
        /// 航向重叠度
        /// </summary>
        public string HeadOverlapText
        {
            get { return this.headOverlapText; }
            set
            {
                Set(ref this.headOverlapText, value);
                CalcFlightHeight();
            }
        }

        private string sideOverlapText;
        /// <summary>
        /// 旁向重叠度
        /// </summary>
        public string SideOverlapText
        {
            get { return this.sideOverlapText; }
            set
            {
                Set(ref this.sideOverlapText, value);
                CalcFlightHeight();
            }
        }

        private string resolutionText;
        /// <summary>
        /// 分辨率
        /// </summary>
        public string ResolutionText
        {
            get { return this.resolutionText; }
            set
            {
                Set(ref this.resolutionText, value);
                CalcFlightHeight();
            }
        }

        private string pointCountText;
        /// <summary>
        /// 点云重叠度
        /// </summary>
        public string PointCountText
        {
            get { return this.pointCountText; }
            set
            {
                Set(ref this.pointCountText, value);
                double pointCount;
                // Only a parsable value updates the static PointCount; bad text leaves the
                // previous count.
                if (double.TryParse(this.pointCountText, out pointCount)) {
                    PointCount = pointCount;
                }
            }
        }

        private string flightHeightText;
        /// <summary>
        /// 航高
        /// </summary>
        public string FlightHeightText
        {
            get { return this.flightHeightText; }
            set
            {
                Set(ref this.flightHeightText, value);
                // Every computed flight height also overwrites the expansion value, so an entered
                // expansion is replaced whenever CalcFlightHeight gets past its checks.
                ExpansionText = FlightHeightText;
            }
        }

        private double aroundAngle;

        public double AroundAngle
        {
            get { return this.aroundAngle; }
            set
            {
                Set(ref this.aroundAngle, value);
                CalcFlightHeight();
            }
        }

        /// <summary>
        /// 航点分布高度
        /// </summary>
        private string flightPointHeightText;
        public string FlightPointHeightText
        {
            get { return this.flightPointHeightText; }
            set
            {
                Set(ref this.flightPointHeightText, value);
            }
        }

        private string heightDiffOffset;
        public string HeightDiffOffset
        {
            get { return this.heightDiffOffset; }
            set
            {
                Set(ref this.heightDiffOffset, value);
            }
        }

        private string facadeSample;
        public string FacadeSample
        {
            get { return this.facadeSample; }
            set
            {
                Set(ref this.facadeSample, value);
            }
        }

        private double groundAngle;
        /// <summary>
        /// 倾斜角度
        /// </summary>
        public double GroundAngle
        {
            get { return this.groundAngle; }
            set
            {
                Set(ref this.groundAngle, value);
            }
        }

        private string distanceFromObjectText;

        public string DistanceFromObjectText
        {
            get { return this.distanceFromObjectText; }
            set
            {
                Set(ref this.distanceFromObjectText, value);
            }
        }

        private string imageDpiText;

        public string ImageDpiText
        {
            get { return this.imageDpiText; }
            set
            {
                Set(ref this.imageDpiText, value);
                double imageDpi, focalLength, unitSize;
                // All three texts must parse, otherwise DistanceFromObjectText keeps its value. A
                // later change of focal length or pixel size does not rerun this.
                if (double.TryParse(this.imageDpiText, out imageDpi) && double.TryParse(FocalLengthText, out focalLength) && double.TryParse(UnitSizeText, out unitSize)) {
                    //kpi转米 :焦距mm转米 1/1000，像素大小um转米 1/1000000
                    focalLength = focalLength / 1000;
                    unitSize = unitSize / 1000000;
                    // Example: 35 mm focal length, 4.5 µm pixels and 0.2 give (0.035 / 0.0000045)
                    // × 0.002 ≈ 15.56, shown as 15.56.
                    double distance = (focalLength / unitSize) * (imageDpi / 100);
                    DistanceFromObjectText = distance.ToString("f2");
                }
            }
        }

        private string facadeHighText;

        public string FacadeHighText
        {
            get { return this.facadeHighText; }
            set
            {
                Set(ref this.facadeHighText, value);
            }
        }

        private string facadeLowText;

        public string FacadeLowText
        {
            get { return this.facadeLowText; }
            set
            {
                Set(ref this.facadeLowText, value);
            }
        }

        private string flightHighText;
        /// <summary>
        /// 航高
        /// </summary>
        public string FlightHighText
        {
            get { return this.flightHighText; }
            set
            {
                Set(ref this.flightHighText, value);
            }
        }

        private string flightLowText;
        /// <summary>
        /// 航高
        /// </summary>
        public string FlightLowText
        {
            get { return this.flightLowText; }
            set
            {
                Set(ref this.flightLowText, value);
            }
        }

        private int collectSelectedIndex;

        public int CollectSelectedIndex
        {
            get { return this.collectSelectedIndex; }
            set
            {
                Set(ref this.collectSelectedIndex, value);
            }
        }

        private double facadeAngle;

        public double FacadeAngle
        {
            get { return this.facadeAngle; }
            set
            {
                Set(ref this.facadeAngle, value);
            }
        }

        /// <summary>
        /// Static results of CalcFlightHeight and of the restore path, shared by all instances and
        /// copied into new setters by GetRouteSetter.
        /// </summary>
        public static double FlightHeight { get; set; }
        public static double CenterDistance { get; set; }
        public static double IntervalDistance { get; set; }
        public static double PointCount { get; set; }
        public static double ShootInterval { get; set; }

        private string testAreaText;
        public string TestAreaText
        {
            get { return this.testAreaText; }
            set
            {
                Set(ref this.testAreaText, value);
            }
        }

        private string routeAreaText;
        public string RouteAreaText
        {
            get { return this.routeAreaText; }
            set
            {
                Set(ref this.routeAreaText, value);
            }
        }

        private string routeDistanceText;
        public string RouteDistanceText
        {
            get { return this.routeDistanceText; }
            set
            {
                Set(ref this.routeDistanceText, value);
                // A new route distance, still carrying its kilometre suffix, reruns the time and
                // photo estimate.
                CaculFlightTime();
            }
        }

        private string flightTimeText;
        public string FlightTimeText
        {
            get { return this.flightTimeText; }
            set
            {
                Set(ref this.flightTimeText, value);
            }
        }

        /// <summary>
        /// Flight time in seconds from the last CaculFlightTime run that had a positive distance.
        /// </summary>
        public double FlightTime;
        private string photoimeText;
        public string PhotoimeText
        { 
            get { return this.photoimeText; } 
            set {
                Set(ref this.photoimeText, value);
            } 
        }

        /// <summary>
        /// 航线刷新完毕后恢复 为flase
        /// </summary>
        bool isRefreshRoute;
        private void RefreshRouteExcute()
        {
            // Blocks reentry while the refresh call is issued; the flag is cleared as soon as that
            // call returns, then the route area is requested.
            if (isRefreshRoute) { return; }
            isRefreshRoute = true;
            //刷新航线
            JsSend.EvaluateScriptAsync("handleResetDrawLine", currentTaskId);
            isRefreshRoute = false;
            GetRouteArea();
        }
        public ICommand RefreshRouteICommand
        {
            get
            {
                // A new command object is built on every read of the property.
                return new RelayCommand(RefreshRouteExcute);
            }
        }

        /// <summary>
        /// Change mode
        /// </summary>
        /// <param name="mode"></param>
        private void ChangeMode(string mode)
        {
            // Only "base" and "route" are handled; any other parameter leaves brushes and panels
            // unchanged.
            switch(mode)
            {
                case "base":
                    BaseSetBtnColor = blueBrush;
                    RouteSetBtnColor = darkBrush;
                    BaseSetVisib = Visibility.Visible;
                    RouteSetVisib = Visibility.Collapsed;
                    break;
                case "route":
                    BaseSetBtnColor = darkBrush;
                    RouteSetBtnColor = blueBrush;
                    BaseSetVisib = Visibility.Collapsed;
                    RouteSetVisib = Visibility.Visible;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// BaseViewModel 页面切换航线类型
        /// </summary>
        /// <param name="type"></param>
        public void ChangeRouteType(RouteType type)
        {
            // Stored before CalcFlightHeight runs, so the recomputation uses the new type's
            // formula.
            this.currentRT = type;
            // A value outside the three handled types leaves the three panel visibilities as they
            // were, but the calculation still runs.
            switch (type)
            {
                case RouteType.AroundRoute:
                    AroundSetVisib = Visibility.Visible;
                    FacadeSetVisib = Visibility.Collapsed;
                    GroundSetVisib = Visibility.Collapsed;
                    break;
                case RouteType.FacadeRoute:
                    AroundSetVisib = Visibility.Collapsed;
                    FacadeSetVisib = Visibility.Visible;
                    GroundSetVisib = Visibility.Collapsed;
                    break;
                case RouteType.GroundRoute:
                    AroundSetVisib = Visibility.Collapsed;
                    FacadeSetVisib = Visibility.Collapsed;
                    GroundSetVisib = Visibility.Visible;
                    break;
            }
            CalcFlightHeight();
        }

        #region "Event"

        /// <summary>
        /// Load camera model
        /// </summary>
        private void loadCboModel()
        {
            // This relative path resolves against the process's current directory. A missing file,
            // a Camera lacking its name or one of the four child elements, or an unparsable number
            // throws here and aborts the constructor.
            string path = "other\\tools\\cameras.xml";
            Cameras = new List<CameraModel>();
            XElement xRoot = XDocument.Load(path).Root;
            foreach (XElement xcurr in xRoot.Elements("Camera"))
            {
                CameraModel model = new CameraModel();
                model.Name = xcurr.Attribute("name").Value;
                model.Width = int.Parse(xcurr.Element("width").Value);
                model.Height = int.Parse(xcurr.Element("height").Value);
                // Parsed with the current culture, so the file's decimal separator must match it.
                model.UnitSize = double.Parse(xcurr.Element("unitsize").Value);
                model.FocusLength = double.Parse(xcurr.Element("focuslength").Value);
                Cameras.Add(model);
            }
            // CameraSelectedChange takes the camera from this device list, not from Cameras.
            LstDevice = SupportDevice.GetSupportDeviceList();
        }

        /// <summary>
        /// 选择相机切换改变内方位元素
        /// </summary>
        private void CameraSelectedChange()
        {
            // DeviceSelectedIndex is not range-checked here; an index past the end of the list
            // throws.
            if (LstDevice == null || LstDevice.Count < 1) { return; }
            // The dewarp info is created for the device selected at the first call only; later
            // camera changes keep it.
            if (SelectedDewarpInfo == null)
            {
                SelectedDewarpInfo = new DewarpInfo();
                SelectedDewarpInfo.Reset(LstDevice[DeviceSelectedIndex], CameraDirection.Front);
            }

            SelectedCamera = NormalDevice.GetCameraByDevice(LstDevice[DeviceSelectedIndex].Model);

            // When no camera matches the device model, the previous focal length and pixel size
            // stay in place.
            if (SelectedCamera == null) { return; }

            // Each assignment reruns CalcFlightHeight. The first run uses the old focal length,
            // and the second gives the final result.
            UnitSizeText = SelectedCamera.UnitSize.ToString();
            FocalLengthText = SelectedCamera.FocusLength.ToString();
        }

        /// <summary>
        /// 计算航高
        /// </summary>
        public void CalcFlightHeight()
        {
            double focalLength, unitSize, resolution, headOverlap;
            // Any unparsable input leaves all static results and FlightHeightText unchanged.
            if (!double.TryParse(FocalLengthText, out focalLength) || !double.TryParse(UnitSizeText, out unitSize) ||
                !double.TryParse(ResolutionText, out resolution) || !double.TryParse(HeadOverlapText, out headOverlap))
            {
                return;
            }

            // Guards the division by pixel size and rejects non-positive focal length or
            // resolution. Overlaps are not range-checked.
            if (focalLength <= 0 || unitSize <= 0 || resolution <= 0)
            {
                return;
            }

            //kpi转米 :焦距mm转米 1/1000，像素大小um转米 1/1000000
            focalLength = focalLength / 1000;
            unitSize = unitSize / 1000000;
            // Resolution is entered in centimetres and becomes metres here.
            resolution = resolution / 100;
            if (currentRT == RouteType.AroundRoute)
            {

                // Ground height times the cosine of the tilt. Example: 35 mm, 4.5 µm and 1.5 cm
                // give 0.035 × 0.015 / 0.0000045 ≈ 116.67 m, and at −45° that times 0.7071 ≈ 82.50
                // m.
                FlightHeight = (focalLength * resolution / unitSize) * Math.Cos(AroundAngle * Math.PI / 180);
                // With 50% head overlap, 2 × 82.50 × 0.5 = 82.50 m; the same value is reused as
                // the line interval.
                CenterDistance = 2 * FlightHeight * (1 - headOverlap /100);
                IntervalDistance = CenterDistance;
            }
            else if (currentRT == RouteType.GroundRoute)
            {
                // Example: the same camera and resolution give 116.67 m. With a width of 6000
                // pixels and 70% side overlap, the line interval is 6000 × 0.015 × 0.3 = 27 m.
                FlightHeight = (focalLength * resolution / unitSize);
                double sideOverlap;
                if (SelectedCamera != null && double.TryParse(SideOverlapText, out sideOverlap))
                {
                    IntervalDistance = SelectedCamera.Width * resolution * (1 - sideOverlap / 100);
                }
            }
            // Facade routes take neither branch, so the text shows whatever FlightHeight already
            // held; setting it also copies it into ExpansionText.
            FlightHeightText = Convert.ToString(Math.Round(FlightHeight, 2));
           
            double flightSpeed;
            // Speed is parsed but not used; a failed parse alone skips the shooting interval
            // update.
            if (double.TryParse(FlightSpeedText, out flightSpeed))
            {
                if (currentRT == RouteType.AroundRoute)
                {
                    //临时计算
                    int phtNumSecond = (int)Math.Ceiling(focalLength * 1000) + 2;
                    // focalLength is in metres here, so ×1000 brings back millimetres. 35 mm gives
                    // 37 shots per circle and an interval of 2π × 82.50 / 37 ≈ 14.01 m.
                    ShootInterval = (2 * Math.PI) * FlightHeight / phtNumSecond;
                }
                else if (SelectedCamera != null)
                {
                    // Along-track spacing from image height: 4000 pixels at 0.015 m with 80%
                    // overlap give 4000 × 0.015 × 0.2 = 12 m.
                    ShootInterval = SelectedCamera.Height * resolution * (1 - headOverlap / 100);
                }
            }
        }

        /// <summary>
        /// Import kml
        /// </summary>
        private void ImportKml()
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Multiselect = false;
            ofd.Title = "请选择导入文件";
            ofd.Filter = "kml文件(*.kml)|*.kml";
            if (ofd.ShowDialog() == true) {
                RouteHelper.HandleLoadKml(ofd.FileName);
            }
            // The pause blocks the calling thread, and the area request below runs even when the
            // dialog was cancelled.
            System.Threading.Thread.Sleep(100);
            RouteHelper.GetArea(currentTaskId, "c");
        }

        private void InputModel() {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Multiselect = false;
            ofd.Title = "请选择导入文件";
            ofd.Filter = "zip文件(*.zip)|*.zip";
            if (ofd.ShowDialog() == true)
            {
                // The chosen archive is posted as form data to a fixed upload address, and the
                // call's result is not read.
                HttpUtils.PostFormData("http://map.example/uploadfile.php", ofd.FileName);
            }
        }

        /// <summary>
        /// Load route object by RouteSetter
        /// </summary>
        public RouteSetterBase GetRouteSetter(RouteTask task)
        {
            // Texts that fail to parse leave their value at 0, and that 0 goes into the setter.
            double focalLength, flightSpeed, headOverlap, sideOverlap, expansion, resolution;
            double.TryParse(FocalLengthText, out focalLength);
            double.TryParse(FlightSpeedText, out flightSpeed);
            double.TryParse(HeadOverlapText, out headOverlap);
            double.TryParse(SideOverlapText, out sideOverlap);
            double.TryParse(ExpansionText, out expansion);
            double.TryParse(ResolutionText, out resolution);
            // Each branch reads points from task.RouteSetter, which must be non-null, and copies
            // the static ShootInterval as last computed. Any type other than the three handled
            // returns null.
            switch (task.TaskType)
            {
                case RouteType.AroundRoute:
                    return new AroundRouteSetter
                    {
                        points = task.RouteSetter.points,
                        ShootInterval = ShootInterval,
                        DeviceSelectedIndex = this.DeviceSelectedIndex,
                        FocalLength = focalLength,
                        FlightSpeed = flightSpeed,
                        HeadOverlap = headOverlap,
                        SideOverlap = sideOverlap,
                        Expansion = expansion,
                        Resolution = resolution,
                        FlightHeight = FlightHeight,
                        PointCount = PointCount,
                        Angle = AroundAngle
                    };
                case RouteType.FacadeRoute:
                    // Facade setters carry the distance, image and height-band values instead of
                    // expansion, resolution and flight height.
                    double distanceFromObject, imageDpi, facadeHigh, flightHigh, flightLow;
                    double.TryParse(DistanceFromObjectText, out distanceFromObject);
                    double.TryParse(ImageDpiText, out imageDpi);
                    double.TryParse(FacadeHighText, out facadeHigh);
                    double.TryParse(FlightHighText, out flightHigh);
                    double.TryParse(FlightLowText, out flightLow);
                    return new FacadeRouteSetter{
                        points = task.RouteSetter.points,
                        ShootInterval = ShootInterval,
                        DeviceSelectedIndex = this.DeviceSelectedIndex,
                        FocalLength = focalLength,
                        FlightSpeed = flightSpeed,
                        HeadOverlap = headOverlap,
                        SideOverlap = sideOverlap,
                        DistanceFromObject = distanceFromObject,
                        ImageDpi = imageDpi,
                        FacadeHigh = facadeHigh,
                        FlightHigh = flightHigh,
                        FlightLow = flightLow,
                        CollectSelectedIndex = CollectSelectedIndex,
                        FacadeAngle = FacadeAngle
                    };
                case RouteType.GroundRoute:
                    return new GroundRouteSetter
                    {
                        points =task.RouteSetter.points,
                        ShootInterval = ShootInterval,
                        DeviceSelectedIndex = this.DeviceSelectedIndex,
                        FocalLength = focalLength,
                        FlightSpeed = flightSpeed,
                        HeadOverlap = headOverlap,
                        SideOverlap = sideOverlap,
                        Expansion = expansion,
                        Resolution = resolution,
                        FlightHeight = FlightHeight,
                        GroundAngle = GroundAngle
                    };
            }
            return null;
        }

        /// <summary>
        /// Set route setter
        /// </summary>
        /// <param name="task"></param>
        public void SetRouteSetter(RouteTask task)
        {
            // If the stored setter is not of the class matching TaskType, nothing is restored.
            switch (task.TaskType)
            {
                case RouteType.AroundRoute:
                    AroundRouteSetter aroundRouterSetter = task.RouteSetter as AroundRouteSetter;
                    if (aroundRouterSetter != null)
                    {
                        // Text setters below rerun CalcFlightHeight or CaculFlightTime as values
                        // arrive. With currentRT already AroundRoute, the later ResolutionText and
                        // AroundAngle setters recompute FlightHeight and replace the value
                        // restored here. ExpansionText comes last so the copy made through
                        // FlightHeightText does not replace it.
                        this.DeviceSelectedIndex = aroundRouterSetter.DeviceSelectedIndex;
                        this.FocalLengthText = aroundRouterSetter.FocalLength.ToString();
                        this.FlightSpeedText = aroundRouterSetter.FlightSpeed.ToString();
                        this.HeadOverlapText = aroundRouterSetter.HeadOverlap.ToString();
                        this.SideOverlapText = aroundRouterSetter.SideOverlap.ToString();
                        FlightHeight = aroundRouterSetter.FlightHeight;
                        this.ResolutionText = aroundRouterSetter.Resolution.ToString();
                        PointCount = aroundRouterSetter.PointCount;
                        this.AroundAngle = aroundRouterSetter.Angle;
                        this.ExpansionText = aroundRouterSetter.Expansion.ToString();
                    }
                    break;
                case RouteType.GroundRoute:
                    GroundRouteSetter groundRouterSetter = task.RouteSetter as GroundRouteSetter;
                    if (groundRouterSetter != null)
                    {
                        // As with the around route, ResolutionText reruns CalcFlightHeight after
                        // the stored FlightHeight is set, and ExpansionText is restored last for
                        // the same reason.
                        this.DeviceSelectedIndex = groundRouterSetter.DeviceSelectedIndex;
                        this.FocalLengthText = groundRouterSetter.FocalLength.ToString();
                        this.FlightSpeedText = groundRouterSetter.FlightSpeed.ToString();
                        this.HeadOverlapText = groundRouterSetter.HeadOverlap.ToString();
                        this.SideOverlapText = groundRouterSetter.SideOverlap.ToString();
                        FlightHeight = groundRouterSetter.FlightHeight;
                        this.ResolutionText = groundRouterSetter.Resolution.ToString();
                        this.GroundAngle = groundRouterSetter.GroundAngle;
                        this.ExpansionText = groundRouterSetter.Expansion.ToString();
                    }
                    break;
                case RouteType.FacadeRoute:
                    FacadeRouteSetter facadeRouterSetter = task.RouteSetter as FacadeRouteSetter;
                    if (facadeRouterSetter != null)
                    {
                        this.DeviceSelectedIndex = facadeRouterSetter.DeviceSelectedIndex;
                        this.FocalLengthText = facadeRouterSetter.FocalLength.ToString();
                        this.FlightSpeedText = facadeRouterSetter.FlightSpeed.ToString();
                        this.HeadOverlapText = facadeRouterSetter.HeadOverlap.ToString();
                        this.SideOverlapText = facadeRouterSetter.SideOverlap.ToString();
                        // ImageDpiText is set next, and its setter recomputes the distance from
                        // the restored focal length and current pixel size. When all three parse,
                        // that replaces the stored distance.
                        this.DistanceFromObjectText = facadeRouterSetter.DistanceFromObject.ToString();
                        this.ImageDpiText = facadeRouterSetter.ImageDpi.ToString();
                        this.FacadeHighText = facadeRouterSetter.FacadeHigh.ToString();
                        this.FlightHighText = facadeRouterSetter.FlightHigh.ToString();
                        this.FlightLowText = facadeRouterSetter.FlightLow.ToString();
                        this.CollectSelectedIndex = facadeRouterSetter.CollectSelectedIndex;
                        this.FacadeAngle = facadeRouterSetter.FacadeAngle;
                    }
                    break;
                default:
                    break;
            }
        }

        public void GetRouteArea()
        {
            // Same area request as after a KML import, but with "h" instead of "c".
            RouteHelper.GetArea(currentTaskId, "h");
        }

        private void CaculFlightTime()
        {
            // A camera is needed for the image-height spacing; until one is chosen, the time and
            // photo texts keep their values.
            if(SelectedCamera == null)
            {
                return;
            }
            double headOverlap, flightSpeed, resolution, focalLength;
            if (double.TryParse(HeadOverlapText, out headOverlap))
            {
                // Here focal length is still in millimetres, so 35 gives 37 shots per circle, as
                // in CalcFlightHeight; the interval uses the static FlightHeight.
                if (currentRT == RouteType.AroundRoute && double.TryParse(FocalLengthText, out focalLength))
                {
                    //临时计算
                    int phtNumSecond = (int)Math.Ceiling(focalLength) + 2;
                    ShootInterval = (2 * Math.PI) * FlightHeight / phtNumSecond;
                }
                else if(double.TryParse(ResolutionText, out resolution))
                {
                    // Resolution is converted from centimetres inline: 4000 × 1.5 / 100 × (1 −
                    // 0.8) = 12 m.
                    ShootInterval = SelectedCamera.Height * resolution / 100 * (1 - headOverlap / 100);
                }
            }
            double flightDistance;
            // The distance is converted from kilometres to metres before division by speed; a
            // speed of 0 gives infinity, not an error.
            if (double.TryParse(FlightSpeedText, out flightSpeed) && double.TryParse(RouteDistanceText.Replace("千米", ""), out flightDistance))
            {
                // A zero or negative distance leaves the previous time and photo texts.
                if (flightDistance > 0)
                {
                    // Example: 2 km at speed 15 gives 2000 / 15 ≈ 133.33 s, shown as 2.22 minutes.
                    // With a 12 m interval, 2000 / 12 rounds up to 167 photos.
                    FlightTime = flightDistance * 1000 / flightSpeed;
                    FlightTimeText = (FlightTime / 60).ToString("f2") + "分钟";
                    PhotoimeText = Math.Ceiling(flightDistance * 1000 / ShootInterval).ToString() + "张";
                }
            }
            else
            {
                // Only a failed parse of speed or distance resets the time text; the photo text is
                // kept.
                FlightTimeText = "0分钟";
            }
        }
        #endregion

    }
}
