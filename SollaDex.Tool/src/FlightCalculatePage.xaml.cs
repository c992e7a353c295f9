/*
 * Computes aerial photography flight parameters from camera sensor data, a target ground
 * resolution, terrain altitudes, overlaps, speed and survey area, writing each result to its own
 * text box. On load, cameras read from an XML file are grouped into named series for cboModel.
 * Flight height and resolution are linked both ways, each handler rewriting the other box with
 * that box's handler detached. Nearly every input change ends in Calc, which reparses all inputs,
 * converts units and recomputes every output.
 */
using SollaDex.UI.RightFrame.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.Tool
{
    /// <summary>
    /// FlightCalculatePage.xaml 的交互逻辑
    /// </summary>
    public partial class FlightCalculatePage : Page
    {
        /// <summary>
        /// Overwritten by each Calc run before use; after its conversions, lengths are in metres
        /// and resolution is ground metres per pixel.
        /// </summary>
        double focalLength;
        double unitSize;
        double resolution;
        double unitWidth;
        double unitHeight;


        //面积
        double area;

        double pixelHeight; // 像素高度
        double pixelWidth; // 像素宽度


        //航向重叠度
        double headOverlap;
        //旁向重叠度
        double sideOverlap;

        //区域平均海拔
        double avgAlt;
        double highAlt;
        double lowAlt;

        //相对航高
        double relativeHeight;
        //绝对航高
        double absoluteHeight;

        double highResolution;
        double lowResolution; 


        //单影像宽度
        double singleImageWidth;
        //单影像高度
        double singleImageHeight;
        //单影像面积
        double singleImageArea;

        double scale; // 比例尺
        //基线长度
        double baseLine; // 基线长度

        double lineInterval; // 航线间隔

        double interval;    // 航偏距离
        double highHeadOverlap; // 最高航向重叠度
        double highSideOverlap; // 最高旁向重叠度
        double lowHeadOverlap; // 最低航向重叠度
        double lowSideOverlap; // 最低旁向重叠度

        /// <summary>
        /// Reparsed from txtSpeed on every Calc run, so its in-place conversion to metres per
        /// second never compounds.
        /// </summary>
        double flightSpeed; // 航速 千米/小时
        double photoGap; // 拍照间隔

        /// <summary>
        /// True when cmbSpeed index 0 is selected, meaning the typed speed is already per second.
        /// </summary>
        bool isSecond;


        public FlightCalculatePage()
        {
            InitializeComponent();

        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// Wires the TextChanged handlers before selecting the first series, so boxes filled by
        /// that selection already have their handlers attached.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // 读取相机配置列表  

            List<CameraModel> cameraModels = new List<CameraModel>();
            // The path is relative to the working directory; a missing attribute or element, or
            // text that int.Parse or double.Parse rejects, throws and stops the page setup.
            foreach (var item in System.Xml.Linq.XDocument.Load("other\\cameras.xml").Root.Elements("Camera"))
            {
                CameraModel model = new CameraModel();
                model.Name = item.Attribute("name").Value;
                model.Width = int.Parse(item.Element("width").Value);
                model.Height = int.Parse(item.Element("height").Value);
                model.UnitSize = double.Parse(item.Element("unitsize").Value);
                model.FocusLength = double.Parse(item.Element("focuslength").Value);
                cameraModels.Add(model);
            }

            var cameraSeries = new List<CameraSeries>();
          

            // FirstOrDefault gives a null cameraModel when no camera has that name;
            // cboModel_SelectionChanged then returns without touching the boxes.
            cameraSeries.Add(new CameraSeries() { Name = (string)FindResource("share101S"), cameraModel = cameraModels.Where(o => o.Name == "Share100S").FirstOrDefault() });

            cameraSeries.Add(new CameraSeries() { Name = (string)FindResource("share102S"), cameraModel = cameraModels.Where(o => o.Name == "Share100S").FirstOrDefault() });

            cameraSeries.Add(new CameraSeries() { Name = (string)FindResource("share103S"), cameraModel = cameraModels.Where(o => o.Name == "Share100S").FirstOrDefault() });

            cameraSeries.Add(new CameraSeries() { Name = (string)FindResource("share202S"), cameraModel = cameraModels.Where(o => o.Name == "Share202S").FirstOrDefault() });
            cameraSeries.Add(new CameraSeries() { Name = (string)FindResource("share4200"), cameraModel = cameraModels.Where(o => o.Name == "Share202S").FirstOrDefault() });
            cameraSeries.Add(new CameraSeries() { Name = (string)FindResource("share6100"), cameraModel = cameraModels.Where(o => o.Name == "SONY A7R4").FirstOrDefault() });
            cameraSeries.Add(new CameraSeries() { Name = (string)FindResource("shareQX1"), cameraModel = cameraModels.Where(o => o.Name == "Share100S").FirstOrDefault() });
            cboModel.ItemsSource = cameraSeries;

            // Unit size and focal length go through TextBox_TextChanged2 so the flight height is
            // recomputed first; resolution and flight height have their own linked handlers.
            txtPixelWidth.TextChanged += TextBox_TextChanged;
            txtPixelHeight.TextChanged += TextBox_TextChanged;
            txtUnitSize.TextChanged += TextBox_TextChanged2;
            txtFocalLength.TextChanged += TextBox_TextChanged2;
            txtHeadOverlap.TextChanged += TextBox_TextChanged;
            txtSideOverlap.TextChanged += TextBox_TextChanged;
            txtResolution.TextChanged += TxtResolution_TextChanged;
            txtFlightHight.TextChanged += TxtFlightHight_TextChanged;
            txtArea.TextChanged += TextBox_TextChanged;

            txtAvgAlt.TextChanged += TextBox_TextChanged;
            txtHighAlt.TextChanged += TextBox_TextChanged;
            txtLowAlt.TextChanged += TextBox_TextChanged;
            txtSpeed.TextChanged += TextBox_TextChanged;

            cboModel.SelectedIndex = 0;
        }

     

        //航高改变旁向分辨率
        private void TxtFlightHight_TextChanged(object sender, TextChangedEventArgs e)
        {
            double _focalLength;
            double _unitSize;
            double _flightHight;

            if (!double.TryParse(txtFocalLength.Text, out _focalLength)
               || !double.TryParse(txtUnitSize.Text, out _unitSize)
               || !double.TryParse(txtFlightHight.Text, out _flightHight)
               )
            {
                return;
            }
            if (_focalLength <= 0
                || _unitSize <= 0
                || _flightHight <= 0
                )
            {
                return;
            }

            // Focal length is taken in millimetres and unit size in micrometres; resolution comes
            // out in centimetres. E.g. 100 m, 35 mm, 4.5 µm: 100 × 0.0000045 / 0.035 × 100 = 1.29.
            _focalLength /= 1000;
            _unitSize /= 1000000;
            double _resolution = _flightHight * _unitSize / _focalLength * 100;
            // Detaching keeps this assignment from firing the resolution handler, which would
            // rewrite the height from the rounded value and bounce between the two boxes.
            txtResolution.TextChanged -= TxtResolution_TextChanged;
            txtResolution.Text = _resolution.ToString("0.00");
            txtResolution.TextChanged += TxtResolution_TextChanged;
            Calc();
        }

        //分辨率改变航高
        private void TxtResolution_TextChanged(object sender, TextChangedEventArgs e)
        {
            double _focalLength;
            double _unitSize;
            double _resolution;


            if (!double.TryParse(txtFocalLength.Text, out _focalLength)
                || !double.TryParse(txtUnitSize.Text, out _unitSize)
                || !double.TryParse(txtResolution.Text, out _resolution)
                )
            {
                return;
            }
            if (_focalLength <= 0
                || _unitSize <= 0
                || _resolution <= 0
                )
            {
                return;
            }

            // Inverse of the height-to-resolution formula. E.g. 1.29 cm, 35 mm, 4.5 µm: 0.0129 ×
            // 0.035 / 0.0000045 = 100.3 m.
            _focalLength /= 1000;
            _unitSize /= 1000000;
            _resolution /= 100;
            double _flightHight = _resolution * _focalLength / _unitSize;
            txtFlightHight.TextChanged -= TxtFlightHight_TextChanged;
            txtFlightHight.Text = _flightHight.ToString("0.0");
            txtFlightHight.TextChanged += TxtFlightHight_TextChanged;
            Calc();
        }

        private void cboModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = cboModel.SelectedItem as CameraSeries;
            if (item == null)
            {
                return;
            }
            var model = item.cameraModel;
            if (model == null)
            {
                return;
            }
            // Each changed value fires that box's TextChanged handlers, so the outputs follow the
            // new camera.
            txtPixelWidth.Text = model.Width.ToString();
            txtPixelHeight.Text = model.Height.ToString();
            txtUnitSize.Text = model.UnitSize.ToString();
            txtFocalLength.Text = model.FocusLength.ToString();
        }

        private void txtSelectKML_MouseDown(object sender, MouseButtonEventArgs e)
        {

            var ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Title = "选择KML文件";
            ofd.Multiselect = false;
            ofd.Filter = "*.kml|*.kml";
            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            var filePath = ofd.FileName;
            var kml = new SollaDex.KML.KMLRegion();

            string msg;
            if (!kml.ReadFile(filePath, out msg))
            {
                MessageBox.Show("读取KML文件失败\r\n" + msg);
                return;
            }
            try
            {
                // Sums the rectangles from GetRegionScans and divides by 1,000,000, the inverse of
                // the factor Calc applies; setting txtArea triggers Calc, and any failure falls
                // back to 1.0.
                double size = kml.Region.GetRegionScans(new System.Drawing.Drawing2D.Matrix()).Select(r => r.Width * r.Height).Sum();
                txtArea.Text = (size / 1000000.0).ToString("0.00");
            }
            catch (Exception)
            {
                txtArea.Text = "1.0";
            }
        }

        private void TextBlock_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text containing anything but digits, '.' or '-'; stray signs or extra
            // points pass here and are left for TryParse to reject.
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txtPixelWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            int _pixelWidth;
            int _pixelHeight;
            double _unitSize;
            if (!int.TryParse(txtPixelWidth.Text, out _pixelWidth)
                    || !int.TryParse(txtPixelHeight.Text, out _pixelHeight)
                    || !double.TryParse(txtUnitSize.Text, out _unitSize)
                )
            {
                return;
            }

            // E.g. 6000 pixels × 4.5 / 1000 = 27.00; the "#.00" format drops the leading zero
            // below 1, so 0.5 shows as .50, which TryParse still reads.
            txtUnitWidth.Text = (_pixelWidth * _unitSize/1000.0f).ToString("#.00");
            txtUnitHeight.Text = (_pixelHeight * _unitSize/1000.0f).ToString("#.00");
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Calc();
        }
        private void TextBox_TextChanged2(object sender, TextChangedEventArgs e)
        {
            // Keeps resolution fixed and recomputes the flight height from it; the handler ignores
            // its null arguments.
            TxtResolution_TextChanged(null, null);
            Calc();
        }


        private void Calc()
        {
            // The || chain stops at the first failed parse, leaving later fields stale, but Calc
            // then returns before using them.
            if (!double.TryParse(txtFocalLength.Text, out focalLength)
                || !double.TryParse(txtUnitSize.Text, out unitSize)
                || !double.TryParse(txtResolution.Text, out resolution)
                || !double.TryParse(txtAvgAlt.Text, out avgAlt)
                || !double.TryParse(txtHighAlt.Text, out highAlt)
                || !double.TryParse(txtLowAlt.Text, out lowAlt)
                || !double.TryParse(txtSpeed.Text, out flightSpeed)
                || !double.TryParse(txtHeadOverlap.Text, out headOverlap)
                || !double.TryParse(txtSideOverlap.Text, out sideOverlap)
                || !double.TryParse(txtUnitWidth.Text, out unitWidth)
                || !double.TryParse(txtUnitHeight.Text, out unitHeight)
                || !double.TryParse(txtArea.Text, out area)
                || !double.TryParse(txtPixelWidth.Text, out pixelWidth)
                || !double.TryParse(txtPixelHeight.Text, out pixelHeight)
                )
            {
                return;
            }
            // Altitudes, overlaps and speed are not checked here; a zero speed gives an infinite
            // or NaN photo gap, since double division does not throw.
            if (
                focalLength <= 0
                || unitSize <= 0
                || resolution <= 0
                || unitWidth <= 0
                || unitHeight <= 0
                || area <= 0
                || pixelHeight <= 0
                || pixelWidth <= 0
                )
            {
                return;
            }

            // Focal length and unit width and height from millimetres, resolution from
            // centimetres, overlaps from percent, unit size from micrometres, and area below from
            // square kilometres.
            focalLength /= 1000.0f;
            resolution /= 100.0f;
            headOverlap /= 100.0f;
            sideOverlap /= 100.0f;
            unitWidth /= 1000.0f;
            unitHeight /= 1000.0f;
            unitSize /= 1000000.0f;

            area *= 1000000.0f;


            //计算相对航高与绝对航高

            //地面分辨率 m



            relativeHeight = resolution * focalLength / unitSize;
            // relativeHeight is the height above mean terrain that yields the target resolution;
            // absoluteHeight adds the mean altitude back.
            absoluteHeight = relativeHeight + avgAlt;
            txtRltAlt.Text = relativeHeight.ToString("0.0");
            txtAbsAlt.Text = absoluteHeight.ToString("0.0");

            // Resolution in centimetres at the highest and lowest points, using the height above
            // each. E.g. relative 100 m, mean 50 m, high 70 m: 80 m above it gives a finer value.
            highResolution = unitSize * (relativeHeight - highAlt + avgAlt) / focalLength * 100;
            txtHighResolution.Text = highResolution.ToString("0.0");
            lowResolution = unitSize * (relativeHeight - lowAlt + avgAlt) / focalLength * 100;
            txtLowResolution.Text = lowResolution.ToString("0.0");

            //计算像主点分辨率对应的 地面宽度和高度

            //单影像有效覆盖宽度 = 像片宽度 *分辨率
            singleImageWidth = pixelWidth * resolution;
            txtSingleImageWidth.Text = singleImageWidth.ToString("0.0");


            //单影像有效覆盖高度 = 像片高度 *分辨率
            singleImageHeight = pixelHeight * resolution;
            txtSingleImageHeight.Text = singleImageHeight.ToString("0.0");

            //单影像有效覆盖面积
            singleImageArea = singleImageWidth * singleImageHeight;
            txtSingleImageArea.Text = singleImageArea.ToString("0.0");

            //比例尺
            scale = relativeHeight / focalLength;
            // Scale denominator: 100 m over 0.035 m gives about 2857.
            txtScale.Text = scale.ToString("0");

            //基线长度（相邻相片间的距离）
            baseLine = unitHeight * relativeHeight / focalLength * (1 - headOverlap);
            // Along-track ground length of one image times the part not overlapped. E.g. 18 mm
            // sensor, 100 m, 35 mm, 80%: 51.4 m × 0.2 = 10.3 m.
            txtBaseLine.Text = baseLine.ToString("0.0");


            if (!isSecond) //不是秒
            {
                // km/h to m/s, e.g. 36 becomes 10.
                flightSpeed = flightSpeed * 1000.0f / 3600.0f;
            }


            //航高拍照间隔
            photoGap = baseLine / flightSpeed;
            // Seconds between shots, e.g. 10.3 m at 10 m/s gives 1.0.
            txtPhotoGap.Text = photoGap.ToString("0.0");

            //航线间隔
            lineInterval = unitWidth * relativeHeight / focalLength * (1 - sideOverlap);
            // Across-track counterpart of the baseline, using sensor width and side overlap.
            txtLineInterval.Text = lineInterval.ToString("0.0");

            //航偏距离
            interval = (2 * headOverlap - 1) * 100;
            // E.g. a head overlap of 0.8 gives 60.0.
            txtIntervalHeadOverlap.Text = interval.ToString("0.0");

            // Computed only while the aircraft is above the highest point, which also avoids
            // dividing by zero or a negative height; negative results display as 0.
            if (absoluteHeight - highAlt > 0)
            {
                //最高航向重叠度
                highHeadOverlap = (relativeHeight * headOverlap - highAlt + avgAlt) / (absoluteHeight - highAlt) * 100;
                txtHighHeadOverlap.Text = (highHeadOverlap > 0 ? highHeadOverlap : 0).ToString("0.0");


                //最高旁向重叠度
                highSideOverlap = (relativeHeight * sideOverlap - highAlt + avgAlt) / (absoluteHeight - highAlt) * 100;
                txtHighSideOverlap.Text = (highSideOverlap > 0 ? highSideOverlap : 0).ToString("0.0");
            }
            else
            {
                txtHighHeadOverlap.Text = "0.0";
                txtHighSideOverlap.Text = "0.0";
            }

            if (absoluteHeight - lowAlt > 0)
            {
                //最低航向重叠度
                lowHeadOverlap = (relativeHeight * headOverlap - lowAlt + avgAlt) / (absoluteHeight - lowAlt) * 100;
                txtLowHeadOverlap.Text = (lowHeadOverlap > 0 ? lowHeadOverlap : 0).ToString("0.0");


                //最低旁向重叠度
                lowSideOverlap = (relativeHeight * sideOverlap - lowAlt + avgAlt) / (absoluteHeight - lowAlt) * 100;
                txtLowSideOverlap.Text = (lowSideOverlap > 0 ? lowSideOverlap : 0).ToString("0.0");
            }
            else
            {
                txtLowHeadOverlap.Text = "0.0";
                txtLowSideOverlap.Text = "0.0";
            }




            //航片数量计算
            var baseArea = (int)Math.Floor(area / baseLine / lineInterval);
            // Area divided by the ground cell each photo advances, rounded down. E.g. 1 km² with
            // 10.3 m by 20 m cells gives 4854.
            txtCount1.Text = baseArea.ToString();

            // Grows the area as a square whose side gains twice relativeHeight; the int cast
            // truncates. E.g. 1 km², 100 m: 1200² = 1,440,000 m², giving 6990.
            var allArea = (int)(Math.Pow(Math.Sqrt(area) + relativeHeight * 2, 2) / baseLine / lineInterval);
            txtCount2.Text = allArea.ToString();


            var baseCount = baseArea * 5;
            txtCount3.Text = (baseCount).ToString();
            var allCount = allArea * 5;
            txtCount4.Text = allCount.ToString();
        }

        private void cmbSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Other indexes leave isSecond unchanged; Calc runs either way.
            if(cmbSpeed.SelectedIndex == 0)
            {
                isSecond = true;
            }else if(cmbSpeed.SelectedIndex == 1)
            {
                isSecond= false;
            }
            Calc();
        }
    }
}
