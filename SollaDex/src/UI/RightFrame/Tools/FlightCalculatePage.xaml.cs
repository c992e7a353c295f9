/*
 * Flight-planning calculator for aerial photography. From camera parameters, ground resolution or
 * flight height, terrain altitudes, overlaps, speed and survey area, it works out flight heights,
 * the ground footprint of one photo, baseline, line spacing, photo interval, motion blur in pixels
 * and photo-count estimates. Page_Loaded builds the camera list from an XML file, and choosing a
 * camera writes its pixel counts, pixel size and focal length into text boxes whose TextChanged
 * handlers lead to Calc. Resolution and flight height derive each other, and each handler detaches
 * the other's handler while it writes so the pair cannot trigger each other endlessly. Calc
 * re-reads every box into shared fields, converts them to metres and fractions, and writes every
 * output, but stops silently while any input is missing or invalid.
 */
using Microsoft.Win32;
using SollaDex.KML;
using SollaDex.UI.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// FlightCalculatePage.xaml 的交互逻辑
    /// </summary>
    public partial class FlightCalculatePage : Page
    {
        /// <summary>
        /// These fields are overwritten on every Calc run. After a complete run, most hold metres,
        /// square metres or fractions (focal length in m, pixel size in m, overlaps as 0–1) rather
        /// than the units noted beside them, so their values can only be relied on inside Calc.
        /// </summary>
        private double focalLength;// 焦距，单位：mm
        private double unitSize;// 像元大小，单位：um
        private double resolution;// 分辨率。单位：cm
        private double unitWidth;// 传感器尺寸，单位：mm
        private double unitHeight;// 传感器尺寸，单位：mm
        private double area;// 作业面积，单位：m2
        private double pixelHeight;// 画幅高
        private double pixelWidth;// 画幅宽
        private double headOverlap;// 航向重叠
        private double sideOverlap;// 旁向重叠
        private double avgAlt;// 平均海拔
        private double highAlt;// 最大海拔
        private double lowAlt;// 最小海拔
        private double relativeHeight;// 相对航高，单位：m
        private double absoluteHeight;// 绝对航高，单位：m
        private double highResolution;// 高处分辨率，单位：cm
        private double lowResolution;// 低处分辨率，单位：cm
        private double singleImageWidth;// 单图幅长，单位：m
        private double singleImageHeight;// 单图幅宽，单位：m
        private double singleImageArea;// 单图覆盖面积，单位：m2
        private double scale;// 比例尺分母，取整
        private double baseLine;// 基线，单位：m
        private double lineInterval;// 航线间隔，单位：m
        private double interval;// 重叠间隔，单位：%
        private double highHeadOverlap;// 高处航向重叠，单位：%
        private double highSideOverlap;// 高处旁向重叠，单位：%
        private double lowHeadOverlap;// 低处航向重叠，单位：%
        private double lowSideOverlap;// 低处旁向重叠，单位：%
        /// <summary>
        /// Holds the value parsed from txtSpeed. When isSecond is false, Calc rewrites it in place
        /// from km/h to m/s before it is used.
        /// </summary>
        private double flightSpeed = 0;// 飞行速度，单位：km/h
        private double photoGap;// 拍照间隔，单位：s
        /// <summary>
        /// Set by cmbSpeed_SelectionChanged: true for index 0, where the speed text is already
        /// taken as m/s and Calc skips the km/h conversion.
        /// </summary>
        private bool isSecond = false;// 是否为秒的单位
        private double shutterSpeed = 0.001;// 快门速度，单位：s
        /// <summary>
        /// Exposure time in seconds for each cboShutterSpeed index. The lookup only succeeds for
        /// indexes 0 to 4, so the combo box must offer exactly those five choices in this order.
        /// </summary>
        Dictionary<int, double> shutterSpeedDict = new Dictionary<int, double>() { { 0, 0.002 }, { 1, 0.0015625 }, { 2, 0.00125 }, { 3, 0.001 }, { 4, 0.0008 } };

        public FlightCalculatePage()
        {
            InitializeComponent();

            // Pixel counts, overlaps, area, altitudes and speed only need a full recalculation.
            // Focal length and pixel size also change how flight height relates to resolution, so
            // they go through TextBox_TextChanged2 instead.
            txtPixelWidth.TextChanged += TextBox_TextChanged;
            txtPixelHeight.TextChanged += TextBox_TextChanged;
            txtUnitSize.TextChanged += TextBox_TextChanged2;
            txtFocalLength.TextChanged += TextBox_TextChanged2;
            txtHeadOverlap.TextChanged += TextBox_TextChanged;
            txtSideOverlap.TextChanged += TextBox_TextChanged;
            // Resolution and flight height each get a handler that derives the other, so the user
            // may type either one.
            txtResolution.TextChanged += TxtResolution_TextChanged;
            txtFlightHight.TextChanged += TxtFlightHight_TextChanged;
            txtArea.TextChanged += TextBox_TextChanged;
            txtAvgAlt.TextChanged += TextBox_TextChanged;
            txtHighAlt.TextChanged += TextBox_TextChanged;
            txtLowAlt.TextChanged += TextBox_TextChanged;
            txtSpeed.TextChanged += TextBox_TextChanged;
            cboShutterSpeed.SelectionChanged += cboShutterSpeed_SelectionChanged;
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // This version line has no QR-code element, so it is hidden.
            if (Config.VersionLine == "ATL")
            {
                txtQrCode.Visibility = Visibility.Collapsed;
            }
            var cameraModels = new List<CameraModel>();
            // The relative path is resolved against the process's current directory. A missing
            // file, a missing element or attribute, or a number that does not parse will throw
            // here and stop the page from loading its camera list.
            var doc = XDocument.Load(@"other\tools\cameras.xml");
            foreach (var item in doc.Root.Elements("Camera"))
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
            // Only the Chinese UI gets this extra leading entry. Its index shifts every later
            // entry by one, so the default selection differs by language.
            if (Config.Language.ToString() == "Chinese")
            {
                // Each display entry points at a camera model by its exact name in the XML.
                // Several entries share one model, and FirstOrDefault leaves cameraModel null when
                // no name matches, which cboModel_SelectionChanged then ignores.
                cameraSeries.Add(new CameraSeries
                {
                    Name = FindResource("share101S") as string,
                    cameraModel = cameraModels.Where(o => o.Name == "Share100S").FirstOrDefault()
                });
            }
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("share102S") as string,
                cameraModel = cameraModels.Where(o => o.Name == "Share100S").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("share202S") as string,
                cameraModel = cameraModels.Where(o => o.Name == "Share202S").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("share303S") as string,
                cameraModel = cameraModels.Where(o => o.Name == "SONY A7R4").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("share4200") as string,
                cameraModel = cameraModels.Where(o => o.Name == "Share202S").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("share6100") as string,
                cameraModel = cameraModels.Where(o => o.Name == "SONY A7R4").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("DJIP1") as string,
                cameraModel = cameraModels.Where(o => o.Name == "BRIREREL P1").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("shareQX1") as string,
                cameraModel = cameraModels.Where(o => o.Name == "Share100S").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "PSDK 102S V3",
                cameraModel = cameraModels.Where(o => o.Name == "S2600").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 102S SDK",
                cameraModel = cameraModels.Where(o => o.Name == "S2600").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 100M PRO",
                cameraModel = cameraModels.Where(o => o.Name == "Share100M").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("shareLYA1") as string,
                cameraModel = cameraModels.Where(s => s.Name == "ShareLYA1").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("shareLYF2") as string,
                cameraModel = cameraModels.Where(s => s.Name == "ShareLYF2").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("shareLYM1") as string,
                cameraModel = cameraModels.Where(s => s.Name == "ShareLYM1").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("shareLYF2PRO") as string,
                cameraModel = cameraModels.Where(s => s.Name == "ShareLYF2PRO").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = FindResource("shareLYF3PRO") as string,
                cameraModel = cameraModels.Where(s => s.Name == "ShareLYF3PRO").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SOLBERIX 202S",
                cameraModel = cameraModels.Where(s => s.Name == "SOLBERIX 202S").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "ATL 102S V3",
                cameraModel = cameraModels.Where(s => s.Name == "ATL 102S V3").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "QX1 PRO",
                cameraModel = cameraModels.Where(s => s.Name == "QX1 PRO").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "QX-20 PRO",
                cameraModel = cameraModels.Where(s => s.Name == "QX-20 PRO").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "QX-30 PRO",
                cameraModel = cameraModels.Where(s => s.Name == "QX-30 PRO").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "QX-100M PRO",
                cameraModel = cameraModels.Where(s => s.Name == "QX-100M PRO").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "QX-6100 PRO",
                cameraModel = cameraModels.Where(s => s.Name == "QX-6100 PRO").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 203S PRO",
                cameraModel = cameraModels.Where(s => s.Name == "SHARE 203S PRO").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 304S PRO",
                cameraModel = cameraModels.Where(s => s.Name == "SHARE 304S PRO").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 6100 SDK",
                cameraModel = cameraModels.Where(s => s.Name == "SHARE 6100 SDK").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 4500X",
                cameraModel = cameraModels.Where(s => s.Name == "SHARE 4500X").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 6100X",
                cameraModel = cameraModels.Where(s => s.Name == "SHARE 6100X").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 202S PRO V2.1",
                cameraModel = cameraModels.Where(s => s.Name == "SHARE 202S PRO V2.1").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 303S PRO V2",
                cameraModel = cameraModels.Where(s => s.Name == "SHARE 303S PRO V2").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 100M PRO-2023",
                cameraModel = cameraModels.Where(s => s.Name == "SHARE 100M PRO-2023").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 2600 SDK",
                cameraModel = cameraModels.Where(s => s.Name == "SHARE 2600 SDK").FirstOrDefault()
            });
            cameraSeries.Add(new CameraSeries
            {
                Name = "SHARE 102S PRO V2.1",
                cameraModel = cameraModels.Where(s => s.Name == "SHARE 102S PRO V2.1").FirstOrDefault()
            });
            // These version lines show a single camera. ToList takes a copy first because removing
            // items from cameraSeries while Where is still enumerating it would throw.
            if (Config.VersionLine == "SOLBERIX")
            {
                cameraSeries.Where(s => s.Name != "SOLBERIX 202S").ToList().ForEach(s => cameraSeries.Remove(s));
            }
            else if (Config.VersionLine == "ATL")
            {
                cameraSeries.Where(s => s.Name != "ATL 102S V3").ToList().ForEach(s => cameraSeries.Remove(s));
            }

            // The list must be complete and filtered before it is bound. Selecting index 0
            // afterwards makes the first remaining entry the starting camera.
            cboModel.ItemsSource = cameraSeries;
            cboModel.SelectedIndex = 0;
        }

        /// <summary>
        /// 已知航高计算分辨率
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtFlightHight_TextChanged(object sender, TextChangedEventArgs e)
        {
            // All three boxes must parse and be positive, otherwise nothing is written and the
            // previous resolution stays on screen.
            if (!double.TryParse(txtFocalLength.Text, out double focalLength) ||
                !double.TryParse(txtUnitSize.Text, out double unitSize) ||
                !double.TryParse(txtFlightHight.Text, out double flightHight))
            {
                return;
            }
            if (focalLength <= 0 || unitSize <= 0 || flightHight <= 0)
            {
                return;
            }

            // Converts to metres so that ground resolution = height × pixel size / focal length.
            // For example, 35 mm, 4.5 µm and 100 m become 0.035 and 0.0000045, giving 0.012857 m,
            // which the next lines turn into "1.29" cm.
            focalLength /= 1000;
            unitSize /= 1000000;
            double resolution = flightHight * unitSize / focalLength;
            resolution *= 100;
            // Detaching first stops this write from running TxtResolution_TextChanged, which would
            // otherwise rewrite the height box and loop back here.
            txtResolution.TextChanged -= TxtResolution_TextChanged;
            txtResolution.Text = resolution.ToString("0.00");
            txtResolution.TextChanged += TxtResolution_TextChanged;
            Calc();// 计算不要放在失去焦点事件中
        }

        /// <summary>
        /// 已知分辨率计算航高
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtResolution_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!double.TryParse(txtFocalLength.Text, out double focalLength) ||
                !double.TryParse(txtUnitSize.Text, out double unitSize) ||
                !double.TryParse(txtResolution.Text, out double resolution))
            {
                return;
            }
            // Same guard as for flight height: a zero or negative value leaves the height box
            // unchanged.
            if (focalLength <= 0 || unitSize <= 0 || resolution <= 0)
            {
                return;
            }

            // This is the inverse of the resolution formula. For example, 2 cm with 35 mm and 4.5
            // µm gives 0.02 × 0.035 / 0.0000045 = 155.56 m, shown as "155.6".
            focalLength /= 1000;
            unitSize /= 1000000;
            resolution /= 100;
            double flightHight = resolution * focalLength / unitSize;
            // Prevents the height write from re-entering TxtFlightHight_TextChanged, which would
            // recompute resolution from a height already rounded to one decimal and overwrite what
            // the user typed.
            txtFlightHight.TextChanged -= TxtFlightHight_TextChanged;
            txtFlightHight.Text = flightHight.ToString("0.0");
            txtFlightHight.TextChanged += TxtFlightHight_TextChanged;
            Calc();// 计算不要放在失去焦点事件中
        }

        private void cboModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, or an entry whose model name was not found in the XML, leaves the
            // current inputs as they are.
            if (!(cboModel.SelectedItem is CameraSeries selCamera)) { return; }
            var selModel = selCamera.cameraModel;
            if (selModel == null) { return; }
            // Each assignment raises that box's TextChanged, so Calc and the height derivation run
            // several times while the four values are filled in, some of them with values from the
            // old camera.
            txtPixelWidth.Text = selModel.Width.ToString();
            txtPixelHeight.Text = selModel.Height.ToString();
            txtUnitSize.Text = selModel.UnitSize.ToString();
            txtFocalLength.Text = selModel.FocusLength.ToString();
        }

        private void txtSelectKML_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();//初始化打开KML文件窗体
            openFileDialog.Title = "选择KML文件";
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "*.kml|*.kml";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filepath = openFileDialog.FileName;

                // ReadFile reports failure through its return value and error text rather than by
                // throwing, so it is checked before Region is used.
                var kml = new KMLRegion();
                if (!kml.ReadFile(filepath, out string error))
                {
                    MyMessageBox.Show("读取KML文件失败" + "\r\n" + error, "提示");
                    return;
                }

                try
                {
                    // GetRegionScans with an identity matrix splits the region into rectangles,
                    // and their areas are summed as an approximation of the polygon's area.
                    double area = kml.Region.GetRegionScans(new System.Drawing.Drawing2D.Matrix()).Select(r => r.Width * r.Height).Sum();
                    // txtArea is kept in units one million times larger than the summed area,
                    // because Calc multiplies it by 1,000,000. Setting the text triggers Calc.
                    txtArea.Text = (area / 1000000).ToString("0.00");
                }
                catch (Exception)
                {
                    // Any failure while measuring the region falls back to an area of 1.0, so Calc
                    // still has a positive value.
                    txtArea.Text = "1.0";
                }
            }
        }

        private void TextBlock_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Blocks typed input containing anything other than digits, dots or minus signs. It
            // does not check placement, so strings such as "1.2.3" can still be typed and will
            // then fail to parse in Calc.
            Regex regex = new Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void txtPixelWidth_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Sensor size in mm = pixel count × pixel size in µm / 1000, for example 6000 × 3.9 /
            // 1000 = 23.40. The "#.00" format drops a leading zero, so 0.5 shows as ".50", which
            // still parses.
            if (int.TryParse(txtPixelWidth.Text, out int pixelWidth) &&
                int.TryParse(txtPixelHeight.Text, out int pixelHeight) &&
                double.TryParse(txtUnitSize.Text, out double unitSize))
            {
                txtUnitWidth.Text = (pixelWidth * unitSize / 1000).ToString("#.00");
                txtUnitHeight.Text = (pixelHeight * unitSize / 1000).ToString("#.00");
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Calc();
        }

        /// <summary>
        /// Keeps the typed resolution fixed and moves the flight height to match the new focal
        /// length or pixel size.
        /// </summary>
        private void TextBox_TextChanged2(object sender, TextChangedEventArgs e)
        {
            // Called directly with null arguments because the handler ignores them and reads the
            // boxes itself.
            TxtResolution_TextChanged(null, null);
            Calc();
        }

        private void Calc()
        {
            #region 已知
            // Parses into the shared fields in order and returns at the first failure, so some
            // fields may already hold new values when it returns. Altitudes, speed and overlaps
            // may be zero or negative, since only the values below are checked for positivity.
            if (!double.TryParse(txtFocalLength.Text, out focalLength) ||
                !double.TryParse(txtUnitSize.Text, out unitSize) ||
                !double.TryParse(txtResolution.Text, out resolution) ||
                !double.TryParse(txtAvgAlt.Text, out avgAlt) ||
                !double.TryParse(txtHighAlt.Text, out highAlt) ||
                !double.TryParse(txtLowAlt.Text, out lowAlt) ||
                !double.TryParse(txtSpeed.Text, out flightSpeed) ||
                !double.TryParse(txtHeadOverlap.Text, out headOverlap) ||
                !double.TryParse(txtSideOverlap.Text, out sideOverlap) ||
                !double.TryParse(txtUnitWidth.Text, out unitWidth) ||
                !double.TryParse(txtUnitHeight.Text, out unitHeight) ||
                !double.TryParse(txtArea.Text, out area) ||
                !double.TryParse(txtPixelWidth.Text, out pixelWidth) ||
                !double.TryParse(txtPixelHeight.Text, out pixelHeight))
            {
                return;
            }
            if (focalLength <= 0 ||
                            unitSize <= 0 ||
                            resolution <= 0 ||
                            unitWidth <= 0 ||
                            unitHeight <= 0 ||
                            area <= 0 ||
                            pixelHeight <= 0 ||
                            pixelWidth <= 0)
            {
                return;
            }
            // Converts in place to metres, fractions and square metres. Every later formula
            // depends on these units, so the conversions must stay before the intermediate
            // section.
            focalLength /= 1000;
            resolution /= 100;
            headOverlap /= 100;
            sideOverlap /= 100;
            unitWidth /= 1000;
            unitHeight /= 1000;
            unitSize /= 1000000;
            area *= 1000000;
            #endregion

            #region 中间量
            // Height above the mean terrain that gives the requested resolution. The absolute
            // height adds the mean altitude.
            relativeHeight = resolution * focalLength / unitSize;
            absoluteHeight = relativeHeight + avgAlt;
            txtRltAlt.Text = relativeHeight.ToString("0.0");
            txtAbsAlt.Text = absoluteHeight.ToString("0.0");
            // Resolution over the highest point, where the camera is closer to the ground by
            // highAlt − avgAlt, and then over the lowest point. Both are multiplied by 100 to get
            // centimetres.
            highResolution = unitSize * (relativeHeight - highAlt + avgAlt) / focalLength * 100;
            txtHighResolution.Text = highResolution.ToString("0.0");
            lowResolution = unitSize * (relativeHeight - lowAlt + avgAlt) / focalLength * 100;
            txtLowResolution.Text = lowResolution.ToString("0.0");
            singleImageWidth = pixelWidth * resolution;
            txtSingleImageWidth.Text = singleImageWidth.ToString("0.0");
            singleImageHeight = pixelHeight * resolution;
            txtSingleImageHeight.Text = singleImageHeight.ToString("0.0");
            singleImageArea = singleImageWidth * singleImageHeight;
            txtSingleImageArea.Text = singleImageArea.ToString("0.0");
            // Scale denominator = height / focal length, for example 155.56 / 0.035 ≈ 4444.
            scale = relativeHeight / focalLength;
            txtScale.Text = scale.ToString("0");
            // Ground length covered by the sensor's height side, multiplied by the part that does
            // not overlap. For example, 0.024 × 155.56 / 0.035 = 106.7 m, and at 80% overlap 21.3
            // m between shots.
            baseLine = unitHeight * relativeHeight / focalLength * (1 - headOverlap);
            txtBaseLine.Text = baseLine.ToString("0.0");
            if (!isSecond)
            {
                flightSpeed = flightSpeed * 1000 / 3600;
            }
            // Seconds between photos, for example 21.3 m at 36 km/h (10 m/s) ≈ 2.1 s. A speed of 0
            // gives an infinite value instead of an exception, because the division is done on
            // doubles.
            photoGap = baseLine / flightSpeed;
            txtPhotoGap.Text = photoGap.ToString("0.0");
            // Same as the baseline but using the sensor width and side overlap. This gives the
            // spacing between neighbouring flight lines.
            lineInterval = unitWidth * relativeHeight / focalLength * (1 - sideOverlap);
            txtLineInterval.Text = lineInterval.ToString("0.0");
            // Head overlap left when every other photo is skipped. For example, 80% becomes 2 ×
            // 0.8 − 1 = 60%.
            interval = (2 * headOverlap - 1) * 100;
            txtIntervalHeadOverlap.Text = interval.ToString("0.0");
            // The denominator is the camera's height above the highest point. When it is zero or
            // negative, the plane would be at or below that terrain, so zeros are shown rather
            // than dividing by it.
            if (absoluteHeight - highAlt > 0)
            {
                // The overlap at the peak is reduced by how far the peak rises above the mean
                // terrain. Negative results are shown as 0.
                highHeadOverlap = (relativeHeight * headOverlap - highAlt + avgAlt) / (absoluteHeight - highAlt) * 100;
                txtHighHeadOverlap.Text = (highHeadOverlap > 0 ? highHeadOverlap : 0).ToString("0.0");
                highSideOverlap = (relativeHeight * sideOverlap - highAlt + avgAlt) / (absoluteHeight - highAlt) * 100;
                txtHighSideOverlap.Text = (highSideOverlap > 0 ? highSideOverlap : 0).ToString("0.0");
            }
            else
            {
                txtHighHeadOverlap.Text = "0.0";
                txtHighSideOverlap.Text = "0.0";
            }
            // Same as above for the lowest point, where the camera is higher and overlap is
            // larger.
            if (absoluteHeight - lowAlt > 0)
            {
                lowHeadOverlap = (relativeHeight * headOverlap - lowAlt + avgAlt) / (absoluteHeight - lowAlt) * 100;
                txtLowHeadOverlap.Text = (lowHeadOverlap > 0 ? lowHeadOverlap : 0).ToString("0.0");
                lowSideOverlap = (relativeHeight * sideOverlap - lowAlt + avgAlt) / (absoluteHeight - lowAlt) * 100;
                txtLowSideOverlap.Text = (lowSideOverlap > 0 ? lowSideOverlap : 0).ToString("0.0");
            }
            else
            {
                txtLowHeadOverlap.Text = "0.0";
                txtLowSideOverlap.Text = "0.0";
            }
            // Motion blur in pixels = distance moved while the shutter is open / ground size of
            // one pixel. For example, 10 m/s × 0.001 s / 0.02 m = 0.50 pixels. High and low use
            // their centimetre resolutions converted back to metres.
            double imageOffset = flightSpeed * shutterSpeed / resolution;
            txtImageOffset.Text = imageOffset.ToString("0.00");
            double highImageOffset = flightSpeed * shutterSpeed / (highResolution / 100);
            txtHighImageOffset.Text = highImageOffset.ToString("0.00");
            double lowImageOffset = flightSpeed * shutterSpeed / (lowResolution / 100);
            txtLowImageOffset.Text = lowImageOffset.ToString("0.00");
            #endregion

            #region 架次估算
            // Photo count = area / (baseline × line spacing), rounded down.
            int count = (int)Math.Floor(area / baseLine / lineInterval);
            txtCount1.Text = count.ToString();
            // Enlarges the area as a square whose side grows by twice the relative height before
            // dividing. For example, 1,000,000 m² with H = 155.56 gives (1000 + 311.1)² ≈
            // 1,718,990 m². The cast truncates toward zero.
            int count2 = (int)(Math.Pow((Math.Sqrt(area) + relativeHeight * 2), 2) / baseLine / lineInterval);
            txtCount2.Text = count2.ToString();
            // Both estimates are multiplied by five for their second display.
            int count3 = count * 5;
            txtCount3.Text = count3.ToString();
            int count4 = count2 * 5;
            txtCount4.Text = count4.ToString();
            #endregion
        }

        private void cmbSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 treats the speed text as m/s and index 1 as km/h. Any other index keeps the
            // previous unit.
            if (cmbSpeed.SelectedIndex == 0)
            {
                isSecond = true;
            }
            else if (cmbSpeed.SelectedIndex == 1)
            {
                isSecond = false;
            }
            Calc();
        }

        private void cboShutterSpeed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected index picks the exposure time from shutterSpeedDict. It must be between
            // 0 and 4, otherwise the dictionary lookup throws.
            ComboBox comboBox = sender as ComboBox;
            shutterSpeed = shutterSpeedDict[comboBox.SelectedIndex];
            Calc();
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hides the page itself instead of navigating away, unlike lblReturn_MouseDown, which
            // goes back in the navigation history.
            this.Visibility = Visibility.Collapsed;
        }
    }
}
