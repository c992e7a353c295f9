/*
 * Turns lens parameters read from an HTML report into calibration files for a chosen device model.
 * The constructor fills the model list, and picking a model shows or hides the four side-lens
 * selectors. btnSelect_Click reads the report into lstDewarp and binds it to all five direction
 * combo boxes. btnStart_Click gathers the lens chosen for each direction and creates a timestamped
 * folder. Depending on three check boxes, it then writes .opt files, a camera model database XML
 * and a Word report built with NPOI, and finally opens the folder. ShowMsg logs each step, and the
 * report should be selected before starting, since the combo boxes are empty until then.
 */
using SollaDex.Device;
using SollaDex.UI.RightFrame.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace SollaDex.Tool
{
    public partial class TerraReportToOptPage : System.Windows.Controls.Page
    {
        #region MyRegion
        /// <summary>
        /// Filled from the chosen report by btnSelect_Click; the lens combo boxes show it.
        /// </summary>
        List<DewarpViewModel> lstDewarp = new List<DewarpViewModel>();
        #endregion
        public TerraReportToOptPage()
        {
            this.InitializeComponent();
            // The model list is bound once here. cboModel_SelectionChanged and btnStart_Click both
            // read the selection back as a SupportDevice.
            this.cboModel.ItemsSource = SupportDevice.GetSupportDeviceList();
        }
        private void lblReturn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.NavigationService.GoBack();
        }

        private void cboModel_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SupportDevice sd = cboModel.SelectedItem as SupportDevice;
            // With no model selected, the visibility of the combo boxes stays as it was.
            if (sd == null)
                return;
            // SingleCamera is the single-lens device, so only the Down selector stays visible. The hidden
            // combo boxes keep their selections, but btnStart_Click ignores them for SingleCamera.
            if (sd.Type == DeviceType.SingleCamera)
            {
                this.cboFront.Visibility = Visibility.Hidden;
                this.cboBack.Visibility = Visibility.Hidden;
                this.cboLeft.Visibility = Visibility.Hidden;
                this.cboRight.Visibility = Visibility.Hidden;
            }
            else
            {
                this.cboFront.Visibility = Visibility.Visible;
                this.cboBack.Visibility = Visibility.Visible;
                this.cboLeft.Visibility = Visibility.Visible;
                this.cboRight.Visibility = Visibility.Visible;
            }
        }

        private void btnSelect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Title = "选择Terra报告", Filter = "Terra报告|*.html;*.htm" };
            // ShowDialog returns a nullable bool, so cancelling or closing the dialog leaves the
            // path and the lens list unchanged.
            if (dialog.ShowDialog() != true)
                return;
            txtReportPath.Text = dialog.FileName;
            try
            {
                // If reading fails, lstDewarp and the combo boxes keep the previous list, while
                // the path box already shows the new file.
                lstDewarp = DewarpViewModel.ReadReport(dialog.FileName);
            }
            catch (Exception ex)
            {
                ShowMsg("读取报告失败：" + ex.Message);
                return;
            }
            // All five combo boxes share one list, so any lens in the report can be chosen for any
            // direction, including the same lens for several directions.
            foreach (var cbo in new[] { cboFront, cboBack, cboLeft, cboRight, cboDown })
                cbo.ItemsSource = lstDewarp;
            ShowMsg($"读取镜头参数：{lstDewarp.Count}个");
        }

        private void btnStart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SupportDevice sd = cboModel.SelectedItem as SupportDevice;
            // Without a model nothing happens, and no output folder is created.
            if (sd == null)
                return;
            // The keys present depend on the device type. SingleCamera gets only Down, and other types get
            // all five directions.
            Dictionary<CameraDirection, DewarpViewModel> dicDewarp = new Dictionary<CameraDirection, DewarpViewModel>();
            // A value is null wherever its combo box has no selection, and every output step below
            // checks for that.
            if (sd.Type == DeviceType.SingleCamera)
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
            // The folder name is cameraInfo_ plus a 17-digit timestamp down to milliseconds, so
            // separate runs get separate folders. It sits under the process working directory, not
            // necessarily the executable's folder.
            string dir = Path.Combine(Directory.GetCurrentDirectory(), $"cameraInfo_{DateTime.Now:yyyyMMddHHmmssfff}");
            Directory.CreateDirectory(dir);
            ShowMsg("创建文件夹：" + dir);

            if (this.chkCC.IsChecked == true)
            {
                // Each non-null lens gives one file named by its direction abbreviation.
                dicDewarp.ToList().ForEach(pair =>
                {
                    if (pair.Value == null)
                        return;
                    string file = Path.Combine(dir, Camera.DirectionNameAbbr[pair.Key] + ".opt");
                    var info = pair.Value.Info;
                    // Name and Id are set just before ToOpt, so each file carries its own
                    // direction even when one lens is used twice. Id is the integer value of the
                    // CameraDirection enum.
                    info.Name = Camera.DirectionNameAbbr[pair.Key];
                    info.Id = (int)pair.Key;
                    info.ToOpt().Save(file);
                    ShowMsg("创建OPT文件：" + file);
                });
            }
            if (this.chkPix4D.IsChecked == true)
            {
                // The root holds version, an empty rigs element and cameras. Mappings is added
                // after the loop, so it follows cameras in the output.
                var doc = new XDocument();
                var cameraModelDB = new XElement("cameraModelDB");
                doc.Add(cameraModelDB);
                cameraModelDB.Add(new XElement("version", "19"));
                cameraModelDB.Add(new XElement("rigs"));
                var cameras = new XElement("cameras");
                cameraModelDB.Add(cameras);
                dicDewarp.ToList().ForEach(pair =>
                {
                    var dewarp = pair.Value;
                    if (dewarp == null)
                        return;
                    // Unlike the Word report, the XML takes the principal point from
                    // PrincipalPoint2 and names each camera by its Model. A lens chosen for two
                    // directions therefore appears twice with the same name. For example, a
                    // UnitSize of 0.0039 is written as pixelSize 3.900000.
                    var camera = dewarp.Info;
                    //pixel size = Unit size * 1000  mm
                    var cameraEle = new XElement("camera",
                        new XAttribute("name", dewarp.Model),
                        new XElement("imageWidth", camera.ImageDimensions.Width),//图片宽度
                        new XElement("imageHeight", camera.ImageDimensions.Height),//图片高度
                        new XElement("pixelSize", (camera.UnitSize * 1000).ToString("F6")),//单像素大小
                        new XElement("principalPointXmm", camera.PrincipalPoint2.X.ToString("F6")),//X主点
                        new XElement("principalPointYmm", camera.PrincipalPoint2.Y.ToString("F6")),//Y主点
                        new XElement("lensType", "perspective"),
                        new XElement("focalLengthmm", camera.FocalLength),//焦距
                        new XElement("distortion", "5"),//畸变模型
                        new XElement("radialK1", camera.Distortion.K1.ToString("F10")),//K1
                        new XElement("radialK2", camera.Distortion.K2.ToString("F10")), //K2
                        new XElement("radialK3", camera.Distortion.K3.ToString("F10")),//K3
                        new XElement("tangentialT1", camera.Distortion.P1.ToString("F10")),//P1
                        new XElement("tangentialT2", camera.Distortion.P2.ToString("F10")),//P2
                        new XElement("cameraModelSource", "user"),
                        new XElement("bandConfig",
                            new XElement("band", new XAttribute("name", "Red"), new XAttribute("centralWaveLength", "660"), new XAttribute("width", "0"), new XAttribute("weight", "0.2126")),
                            new XElement("band", new XAttribute("name", "Green"), new XAttribute("centralWaveLength", "550"), new XAttribute("width", "0"), new XAttribute("weight", "0.7152")),
                            new XElement("band", new XAttribute("name", "Blue"), new XAttribute("centralWaveLength", "470"), new XAttribute("width", "0"), new XAttribute("weight", "0.0722"))
                            )
                        );
                    cameras.Add(cameraEle);
                });
                cameraModelDB.Add(new XElement("mappings"));
                string file = Path.Combine(dir, "pix4d_cameras.xml");
                // Save overwrites any file of that name. Here the folder is always new.
                doc.Save(file);
                ShowMsg("创建pix4fd文件：" + file);
            }
            // The Down key is set for both device types, so this lookup never throws. Only its
            // value may be null.
            if (this.chkReport.IsChecked == true && dicDewarp[CameraDirection.Down] == null)
                ShowMsg("未选择下视镜头，跳过检校报告");
            else if (this.chkReport.IsChecked == true)
            {
                //复制模板
                string tempPath = Path.Combine(Directory.GetCurrentDirectory(), "Resource", "Other", "cdr");
                // The template file is cdr, with no extension, or cdrs for SingleCamera. It is
                // copied to cdr.docx beside it, overwriting any earlier copy.
                if (sd.Type == DeviceType.SingleCamera)
                    tempPath += "s";
                string tempFile = Path.Combine(Directory.GetCurrentDirectory(), "Resource", "Other", "cdr.docx");
                File.Copy(tempPath, tempFile, true);
                // The copy is opened read-only. The result is written to a new file in the output
                // folder, so the template itself is never changed.
                using (var fs = new FileStream(tempFile, FileMode.Open, FileAccess.Read))
                {
                    NPOI.XWPF.UserModel.XWPFDocument doc = new NPOI.XWPF.UserModel.XWPFDocument(fs);

                    // Paragraph indexes 1 to 5 must match the template layout. Each placeholder
                    // text, such as the sample date, NULL, 000000, 6000, 4000 and 3.9, is replaced
                    // with a live value.
                    doc.Paragraphs[1].ReplaceText("2020-01-01", DateTime.Now.ToString("yyyy-MM-dd"));
                    doc.Paragraphs[2].ReplaceText("NULL", sd.Name);
                    doc.Paragraphs[3].ReplaceText("000000", txtSN.Text);
                    // The report always reads the Down lens for image size and pixel size. With no
                    // Down selection the report is skipped before this point, for either device type.
                    doc.Paragraphs[4].ReplaceText("6000", dicDewarp[CameraDirection.Down].Info.ImageDimensions.Width.ToString());
                    doc.Paragraphs[4].ReplaceText("4000", dicDewarp[CameraDirection.Down].Info.ImageDimensions.Height.ToString());
                    // F1 keeps one decimal. For example, a UnitSize of 0.0039 times 1000 gives
                    // "3.9".
                    doc.Paragraphs[5].ReplaceText("3.9", (dicDewarp[CameraDirection.Down].Info.UnitSize * 1000).ToString("F1"));

                    // The keys are table indexes in the template. The multi-lens template must
                    // hold its tables in the order Front, Right, Down, Back and Left, and the
                    // single-lens template needs one table.
                    Dictionary<int, CameraDirection> dicTable = new Dictionary<int, CameraDirection>();//模板表格位置，对应相对方位
                    if (sd.Type == DeviceType.SingleCamera)
                    {
                        dicTable[0] = CameraDirection.Down;//单相机配置
                    }
                    else
                    {
                        dicTable[0] = CameraDirection.Front;
                        dicTable[1] = CameraDirection.Right;
                        dicTable[2] = CameraDirection.Down;
                        dicTable[3] = CameraDirection.Back;
                        dicTable[4] = CameraDirection.Left;
                    }
                    dicTable.ToList().ForEach(x =>
                    {
                        var t = doc.Tables[x.Key];
                        // A direction with no lens keeps its table placeholders unchanged.
                        if (dicDewarp[x.Value] != null && dicDewarp[x.Value].Info != null) {

                            var camera = dicDewarp[x.Value].Info;
                            // Rows 1 to 8, column 2 hold the "0" placeholders. Values use the
                            // default ToString, not the fixed decimal places used in the XML.
                            t.GetRow(1).GetCell(2).Paragraphs[0].ReplaceText("0",camera.PrincipalPoint.X.ToString());
                            t.GetRow(2).GetCell(2).Paragraphs[0].ReplaceText("0",camera.PrincipalPoint.Y.ToString());
                            t.GetRow(3).GetCell(2).Paragraphs[0].ReplaceText("0",camera.FocalLength.ToString());
                            t.GetRow(4).GetCell(2).Paragraphs[0].ReplaceText("0",camera.Distortion.K1.ToString());
                            t.GetRow(5).GetCell(2).Paragraphs[0].ReplaceText("0",camera.Distortion.K2.ToString());
                            t.GetRow(6).GetCell(2).Paragraphs[0].ReplaceText("0",camera.Distortion.K3.ToString());
                            t.GetRow(7).GetCell(2).Paragraphs[0].ReplaceText("0",camera.Distortion.P1.ToString());
                            t.GetRow(8).GetCell(2).Paragraphs[0].ReplaceText("0",camera.Distortion.P2.ToString());

                        }
                    });
                    string file = Path.Combine(dir, "相机检校报告.docx");
                    // FileMode.Create overwrites an existing report in the folder.
                    using (var outFile = new FileStream(file, FileMode.Create, FileAccess.Write))
                    {
                        doc.Write(outFile);
                    }
                    ShowMsg("创建相机检校报告：" + file);
                }
                // The delete runs after the using block has closed the stream on the copy, so the
                // file is no longer held open.
                File.Delete(tempFile);

            }
            ShowMsg("完成");
            // Explorer opens even when no check box was ticked, in which case the folder is empty.
            System.Diagnostics.Process.Start("explorer.exe", dir);//打开文件夹
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        private void ShowMsg(string msg)
        {
            // Each entry gets an HH:mm:ss prefix, two spaces and a CRLF. ScrollToEnd keeps the
            // newest entry in view.
            msg = $"{DateTime.Now:HH:mm:ss}  {msg}\r\n";
            txtMsg.AppendText(msg);
            txtMsg.ScrollToEnd();
        }
    }
}
