/*
 * Reads lens calibration values from an HTML report and writes the lenses the user assigns to
 * camera directions as .opt XML files, a camera database XML and a .docx calibration report.
 * Choosing a report runs DewarpViewModel.ReadReport, which splits table rows with ReadCells and
 * parses values with ReadNumber. The resulting list is kept in lstDewarp and shared by all five
 * direction combo boxes. The start button gathers the selections by direction, creates a
 * timestamped folder, runs each checked export into it and opens it in Explorer. The chosen device
 * model decides whether only the Down lens is used.
 */
using Newtonsoft.Json;
using NPOI.XWPF.UserModel;
using SollaDex.Device;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// TerraReportToOptPage.xaml 的交互逻辑
    /// </summary>
    public partial class TerraReportToOptPage : Page
    {
        public TerraReportToOptPage()
        {
            InitializeComponent();

            // The chosen item is read back as a SupportDevice in both cboModel_SelectionChanged
            // and btnStart_Click, which do nothing while it is null.
            cboModel.ItemsSource = SupportDevice.GetSupportDeviceList();
        }

        private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// Every direction combo box gets this same list as ItemsSource, so one lens can be chosen
        /// for several directions. It is replaced only when a report is read without error.
        /// </summary>
        private List<DewarpViewModel> lstDewarp = new List<DewarpViewModel>();

        /// <summary>
        /// Only the four side boxes are toggled; cboDown stays visible because both device types
        /// use the Down lens. Hidden boxes keep their selections, but btnStart_Click ignores them
        /// for a single-camera device.
        /// </summary>
        private void cboModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var device = cboModel.SelectedItem as SupportDevice;
            if (device == null)
            {
                return;
            }

            if(device.Type == DeviceType.SingleCamera)
            {
                cboFront.Visibility = Visibility.Collapsed;
                cboBack.Visibility = Visibility.Collapsed;
                cboLeft.Visibility = Visibility.Collapsed;
                cboRight.Visibility = Visibility.Collapsed;
            }
            else
            {
                cboFront.Visibility = Visibility.Visible;
                cboBack.Visibility = Visibility.Visible;
                cboLeft.Visibility = Visibility.Visible;
                cboRight.Visibility = Visibility.Visible;
            }
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = "选择Terra报告", Filter = "Terra报告|*.html;*.htm" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            txtReportPath.Text = dialog.FileName;
            try
            {
                // If reading throws, lstDewarp and the combo boxes keep the previous report's
                // lenses and only the error text is logged.
                lstDewarp = DewarpViewModel.ReadReport(dialog.FileName);
            }
            catch (Exception ex)
            {
                ShowMsg("读取报告失败：" + ex.Message);
                return;
            }
            foreach (var cbo in new[] { cboFront, cboBack, cboLeft, cboRight, cboDown })
            {
                cbo.ItemsSource = lstDewarp;
            }
            ShowMsg($"读取镜头参数：{lstDewarp.Count}个");
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            var device = cboModel.SelectedItem as SupportDevice;
            if (device == null)
            {
                return;
            }
            // Single-camera devices put only the Down key in this map, so lookups by other
            // directions must stay inside multi-camera branches. A value is null when its box has
            // nothing selected.
            var dicDewarp = new Dictionary<CameraDirection, DewarpViewModel>();
            if (device.Type == DeviceType.SingleCamera)
            {
                dicDewarp[CameraDirection.Down] = cboDown.SelectedItem as DewarpViewModel;
            }
            else
            {
                dicDewarp[CameraDirection.Front] = cboFront.SelectedItem as DewarpViewModel;
                dicDewarp[CameraDirection.Back] = cboBack.SelectedItem as DewarpViewModel;
                dicDewarp[CameraDirection.Left] = cboLeft.SelectedItem as DewarpViewModel;
                dicDewarp[CameraDirection.Right] = cboRight.SelectedItem as DewarpViewModel;
                dicDewarp[CameraDirection.Down] = cboDown.SelectedItem as DewarpViewModel;
            }
            // 保存文件
            var dir = Path.Combine(Directory.GetCurrentDirectory(), $"cameraInfo_{DateTime.Now:yyyyMMddHHmmssfff}");
            // The folder name carries the time down to milliseconds, so each run writes into a new
            // folder under the current directory. It is created even if no export is checked.
            Directory.CreateDirectory(dir);
            ShowMsg("创建文件夹：" + dir);
            if (chkCC.IsChecked == true)
            {
                // Null entries are skipped, so only directions with a selected lens get a file,
                // named from the direction abbreviation.
                dicDewarp.ToList().ForEach(pair =>
                {
                    if (pair.Value == null)
                    {
                        return;
                    }
                    var filePath = Path.Combine(dir, Camera.DirectionNameAbbr[pair.Key] + ".opt");
                    var info = pair.Value.Info;
                    // Name and Id are set just before serializing, so each file carries its
                    // direction's abbreviation and the CameraDirection enum value as Id.
                    info.Name = Camera.DirectionNameAbbr[pair.Key];
                    info.Id = (int)pair.Key;
                    var xdoc = info.ToOpt();
                    using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        var xmlw = new System.Xml.XmlWriterSettings();
                        // UTF8Encoding(false) writes no byte order mark; Indent puts each element
                        // on its own line.
                        xmlw.Encoding = new UTF8Encoding(false);
                        xmlw.Indent = true;
                        using (var xw = XmlWriter.Create(fs, xmlw))
                        {
                            xdoc.Save(xw);
                        }
                    }
                    ShowMsg("创建OPT文件：" + filePath);
                });
            }

            if (chkPix4D.IsChecked == true)
            {
                // One document holds every selected lens as a camera element under cameras,
                // between empty rigs and mappings elements. With nothing selected the file is
                // still written with an empty cameras list.
                var xdoc = new XDocument();
                var xmodel = new XElement("cameraModelDB");
                xdoc.Add(xmodel);
                xmodel.Add(new XElement("version", "19"));
                xmodel.Add(new XElement("rigs"));
                var xcameras = new XElement("cameras");
                xmodel.Add(xcameras);
                dicDewarp.ToList().ForEach(pair =>
                {
                    var dewarp = pair.Value;
                    if (dewarp == null)
                    {
                        return;
                    }
                    var info = dewarp.Info;
                    // 准备数据
                    var model = dewarp.Model;
                    // For newer device models with a known serial, a lens name starting with S4500
                    // or S6100 gets the serial in its place. For example, S4500_F with serial 123
                    // becomes 123_F. Replace swaps every occurrence, not only the prefix, and
                    // other names stay unchanged.
                    if (SupportDevice.IsNewerModel(device.Model) &&
                        !string.IsNullOrEmpty(info.CameraSerial))
                    {
                        if (model.StartsWith("S4500"))
                        {
                            model = model.Replace("S4500", info.CameraSerial);
                        }
                        else if (model.StartsWith("S6100"))
                        {
                            model = model.Replace("S6100", info.CameraSerial);
                        }
                    }
                    // Pixel size is UnitSize times 1000, and the principal point comes from
                    // PrincipalPoint2, while the report below uses PrincipalPoint. Most numbers
                    // are written with six or ten decimals; width, height and focal length use
                    // default formatting.
                    var xcamera = new XElement("camera",
                        new XAttribute("name", model),
                        new XElement("imageWidth", info.ImageDimensions.Width),
                        new XElement("imageHeight", info.ImageDimensions.Height),
                        new XElement("pixelSize", (info.UnitSize * 1000).ToString("F6")),
                        new XElement("principalPointXmm", info.PrincipalPoint2.X.ToString("F6")),
                        new XElement("principalPointYmm", info.PrincipalPoint2.Y.ToString("F6")),
                        new XElement("lensType", "perspective"),
                        new XElement("focalLengthmm", info.FocalLength),
                        new XElement("distortion", "5"),
                        new XElement("radialK1", info.Distortion.K1.ToString("F10")),
                        new XElement("radialK2", info.Distortion.K2.ToString("F10")),
                        new XElement("radialK3", info.Distortion.K3.ToString("F10")),
                        new XElement("tangentialT1", info.Distortion.P1.ToString("F10")),
                        new XElement("tangentialT2", info.Distortion.P2.ToString("F10")),
                        new XElement("cameraModelSource", "user"),
                        new XElement("bandConfig",
                            new XElement("band",
                                new XAttribute("name", "Red"),
                                new XAttribute("centralWaveLength", "660"),
                                new XAttribute("width", "0"),
                                new XAttribute("weight", "0.2126")),
                             new XElement("band",
                                new XAttribute("name", "Green"),
                                new XAttribute("centralWaveLength", "550"),
                                new XAttribute("width", "0"),
                                new XAttribute("weight", "0.7152")),
                             new XElement("band",
                                new XAttribute("name", "Blue"),
                                new XAttribute("centralWaveLength", "470"),
                                new XAttribute("width", "0"),
                                new XAttribute("weight", "0.0722")))
                        );
                    xcameras.Add(xcamera);
                });
                xmodel.Add(new XElement("mappings"));
                var filePath = Path.Combine(dir, "pix4d_cameras.xml");
                xdoc.Save(filePath);
                ShowMsg("创建pix4fd文件：" + filePath);
            }

            // The ?. turns a missing Down selection into this message instead of an exception; the
            // Down key itself exists for both device types. Exports already written in this run
            // stay in the folder.
            if (chkReport.IsChecked == true && dicDewarp[CameraDirection.Down]?.Info == null)
            {
                ShowMsg("生成检校报告需要选择下视相机的检校数据");
            }
            else if (chkReport.IsChecked == true)
            {
                // The template is cdr for multi-camera devices and cdrs for single-camera ones. It
                // is copied to cdr.docx in the same resource folder, edited from there and deleted
                // after the report is written.
                var cltFile = Path.Combine(Directory.GetCurrentDirectory(), @"Resource\Other\cdr");
                if (device.Type == DeviceType.SingleCamera)
                {
                    cltFile += "s";
                }
                // 复制文件
                var docFile = Path.Combine(Directory.GetCurrentDirectory(), @"Resource\Other\cdr.docx");
                File.Copy(cltFile, docFile, true);
                using (var fs = new FileStream(docFile,FileMode.Open,FileAccess.Read))
                {
                    var doc = new XWPFDocument(fs);
                    // Paragraphs are addressed by position, so these indexes and the placeholder
                    // texts must match the template's layout. The placeholders are the date,
                    // device name, serial, 6000 by 4000 pixels and 3.9.
                    doc.Paragraphs[1].ReplaceText("2020-01-01", DateTime.Now.ToString("yyyy-MM-dd"));
                    doc.Paragraphs[2].ReplaceText("NULL", device.Name);
                    doc.Paragraphs[3].ReplaceText("000000", txtSN.Text);
                    // The report header always uses the Down lens; without its calibration the
                    // report is skipped above.
                    doc.Paragraphs[4].ReplaceText("6000", dicDewarp[CameraDirection.Down].Info.ImageDimensions.Width.ToString());
                    doc.Paragraphs[4].ReplaceText("4000", dicDewarp[CameraDirection.Down].Info.ImageDimensions.Height.ToString());
                    // This applies the same UnitSize times 1000 scaling as the camera database
                    // export, rounded here to two decimals.
                    doc.Paragraphs[5].ReplaceText("3.9", (dicDewarp[CameraDirection.Down].Info.UnitSize * 1000).ToString("F2"));
                    // This maps template table index to direction. A multi-camera template holds
                    // five tables in the order Front, Right, Down, Back, Left, while a
                    // single-camera one uses only table 0, for Down.
                    var dic = new Dictionary<int, CameraDirection>();
                    if(device.Type == DeviceType.SingleCamera)
                    {
                        dic[0] = CameraDirection.Down;
                    }
                    else
                    {
                        dic[0] = CameraDirection.Front;
                        dic[1] = CameraDirection.Right;
                        dic[2] = CameraDirection.Down;
                        dic[3] = CameraDirection.Back;
                        dic[4] = CameraDirection.Left;
                    }

                    dic.ToList().ForEach(x =>
                    {
                        var tableIndex = x.Key;
                        var table = doc.Tables[tableIndex];
                        // A direction without a selected lens leaves its table with the template's
                        // placeholders. Otherwise column 2 of rows 1 to 8 receives principal point
                        // X and Y, focal length, K1 to K3, P1 and P2, each with default ToString.
                        if (dicDewarp[x.Value] != null &&
                            dicDewarp[x.Value].Info != null)
                        {
                            var info = dicDewarp[x.Value].Info;
                            table.GetRow(1).GetCell(2).Paragraphs[0].ReplaceText("0", info.PrincipalPoint.X.ToString());
                            table.GetRow(2).GetCell(2).Paragraphs[0].ReplaceText("0", info.PrincipalPoint.Y.ToString());
                            table.GetRow(3).GetCell(2).Paragraphs[0].ReplaceText("0", info.FocalLength.ToString());
                            table.GetRow(4).GetCell(2).Paragraphs[0].ReplaceText("0", info.Distortion.K1.ToString());
                            table.GetRow(5).GetCell(2).Paragraphs[0].ReplaceText("0", info.Distortion.K2.ToString());
                            table.GetRow(6).GetCell(2).Paragraphs[0].ReplaceText("0", info.Distortion.K3.ToString());
                            table.GetRow(7).GetCell(2).Paragraphs[0].ReplaceText("0", info.Distortion.P1.ToString());
                            table.GetRow(8).GetCell(2).Paragraphs[0].ReplaceText("0", info.Distortion.P2.ToString());
                        }
                    });
                    var reportFile = Path.Combine(dir, "相机检校报告.docx");
                    using (var fw = new FileStream(reportFile, FileMode.Create, FileAccess.Write))
                    {
                        doc.Write(fw);
                    }
                    ShowMsg("创建相机检校报告：" + reportFile);
                }
                // The copy is deleted only after the using block has closed its read stream.
                File.Delete(docFile);
            }
            ShowMsg("完成");
            // Explorer opens the output folder whether or not any export ran.
            Process.Start("explorer.exe", dir);
        }

        private void ShowMsg(string msg)
        {
            // Each log line is prefixed with the time and ends with CRLF; ScrollToEnd keeps the
            // newest line in view.
            msg = $"{DateTime.Now:HH:mm:ss}  {msg}\r\n";
            txtMsg.AppendText(msg);
            txtMsg.ScrollToEnd();
        }

        private void Label2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This hides the page instead of navigating back, unlike lblReturn_MouseDown.
            this.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Each instance is one lens from a report. Model is the Camera column text and also serves as
    /// the combo box display text through ToString.
    /// </summary>
    public class DewarpViewModel
    {
        public string Model { get; set; }

        public DewarpInfo Info { get; set; }

        public override string ToString()
        {
            return Model;
        }

        /// <summary>
        /// Reads the lenses of a Terra report (HTML). A table row whose cells hold "Camera" names the
        /// columns: Camera, Serial, Width, Height (pixels), Sensor (width, mm), F, Cx, Cy (pixels),
        /// K1, K2, K3, P1, P2; every later row with as many cells is one lens.
        /// </summary>
        public static List<DewarpViewModel> ReadReport(string path)
        {
            List<DewarpViewModel> list = new List<DewarpViewModel>();
            string[] head = null;
            // Rows are matched non-greedily across line breaks. Any row with a cell equal to
            // Camera in any case becomes the header, replacing an earlier one. Rows before it, or
            // with a different cell count, are skipped.
            foreach (Match row in Regex.Matches(File.ReadAllText(path), "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                string[] cells = ReadCells(row.Groups[1].Value);
                if (cells.Contains("Camera", StringComparer.OrdinalIgnoreCase))
                {
                    head = cells;
                    continue;
                }
                if (head == null || cells.Length != head.Length)
                {
                    continue;
                }
                // Each cell is keyed by its header text, ignoring case; with duplicate header
                // names the later column wins. A missing column other than Serial throws
                // KeyNotFoundException from ReadNumber, and a non-numeric value throws
                // FormatException, which ends the whole read.
                Dictionary<string, string> v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < head.Length; i++)
                {
                    v[head[i]] = cells[i];
                }
                DewarpInfo info = new DewarpInfo();
                info.CameraSerial = v.ContainsKey("Serial") ? v["Serial"] : "";
                info.SensorSize = ReadNumber(v, "Sensor");
                info.ImageDimensions.Width = ReadNumber(v, "Width");
                info.ImageDimensions.Height = ReadNumber(v, "Height");
                // The header gives F in pixels, and it is scaled by UnitSize, the same value the
                // exports multiply by 1000 as pixel size. It is read after Sensor and Width have
                // been assigned.
                info.FocalLength = ReadNumber(v, "F") * info.UnitSize;
                info.PrincipalPoint.X = ReadNumber(v, "Cx");
                info.PrincipalPoint.Y = ReadNumber(v, "Cy");
                info.Distortion.K1 = ReadNumber(v, "K1");
                info.Distortion.K2 = ReadNumber(v, "K2");
                info.Distortion.K3 = ReadNumber(v, "K3");
                info.Distortion.P1 = ReadNumber(v, "P1");
                info.Distortion.P2 = ReadNumber(v, "P2");
                // v["Camera"] always exists, because a header is only accepted when one of its
                // cells equals Camera under the same case-insensitive comparison.
                list.Add(new DewarpViewModel { Model = v["Camera"], Info = info });
            }
            return list;
        }

        /// <summary>
        /// The text of each th or td cell of a table row, tags removed.
        /// </summary>
        private static string[] ReadCells(string row)
        {
            List<string> cells = new List<string>();
            foreach (Match cell in Regex.Matches(row, "<t[hd][^>]*>(.*?)</t[hd]>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                // Inner tags are stripped, entities decoded and whitespace trimmed. For example,
                // <b>K1</b>&nbsp; yields K1, because Trim also removes the decoded non-breaking
                // space.
                string text = Regex.Replace(cell.Groups[1].Value, "<[^>]*>", "");
                cells.Add(WebUtility.HtmlDecode(text).Trim());
            }
            return cells.ToArray();
        }

        private static double ReadNumber(Dictionary<string, string> values, string key)
        {
            // Invariant culture reads a dot as the decimal separator whatever the system locale,
            // so 0.0123 parses the same everywhere. An empty cell throws.
            return double.Parse(values[key], CultureInfo.InvariantCulture);
        }
    }
}
