/*
 * Shows metadata from a dropped JPG and lets the user export its lens distortion parameters as an
 * .opt file. Image_Drop loads a preview and calls Reset to blank every field. It then reads XMP
 * properties through JpgTool to fill in position, RTK status and a DewarpInfo, whose image and
 * sensor size come from shared data or from a camera model match. The dewarp field is the only
 * state shared with btnExportOpt_Click, and the export button stays disabled until a parse runs to
 * its end.
 */
using SollaDex.Device;
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace SollaDex.UI.RightFrame.Tools
{
  /// <summary>
  /// Interaction logic for BRIRERELInfoPage.xaml
  /// </summary>
  public partial class BRIRERELInfoPage : Page
  {
    static readonly XNamespace nsTiff = "http://ns.adobe.com/tiff/1.0/";
    static readonly XNamespace nsBRIREREL = "http://www.brirerel.com/drone-brirerel/1.0/";
    /// <summary>
    /// Cleared by Reset and assigned in Image_Drop once XMP has been read; the export handler
    /// checks it for null.
    /// </summary>
    private DewarpInfo dewarp;

    public BRIRERELInfoPage()
    {
      InitializeComponent();
      Reset();
    }

    /// <summary>
    /// Returns every displayed value to the dash placeholder, hides the tip, and drops the previous
    /// DewarpInfo and its export button, so each drop starts from a blank state.
    /// </summary>
    void Reset()
    {
      txtTip.Visibility = Visibility.Collapsed;
      txtLat.Text = "-";
      txtLon.Text = "-";
      txtAlt.Text = "-";
      txtRTK.Text = "-";
      txtFx.Text = "-";
      txtFy.Text = "-";
      txtCx.Text = "-";
      txtCy.Text = "-";
      txtK1.Text = "-";
      txtK2.Text = "-";
      txtP1.Text = "-";
      txtP2.Text = "-";
      txtK3.Text = "-";
      dewarp = null;
      btnExportOpt.IsEnabled = false;
    }

    private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
    {
      NavigationService.GoBack();
    }

    private void Image_DragEnter(object sender, DragEventArgs e)
    {
      // Only drags that carry file paths are accepted; anything else shows the no-drop cursor.
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        e.Effects = DragDropEffects.All;
      }
      else
      {
        e.Effects = DragDropEffects.None;
      }
    }

    private void Image_Drop(object sender, DragEventArgs e)
    {
      var files = e.Data.GetData(DataFormats.FileDrop, false);
      // Only the first dropped file is used, and an empty or non-path payload is ignored without a
      // message.
      if (!(files is string[]))
        return;
      var fs = (string[])files;
      if (fs.Length == 0)
        return;
      var file = fs[0];
      // ToUpper makes the check case-insensitive, so photo.jpg passes but photo.jpeg does not.
      if (Path.GetExtension(file).ToUpper() != ".JPG")
      {
        UI.Control.MyMessageBox.Show("只支持JPG图片格式", "提示");
        return;
      }
      //读取图片，并更新图象框
      var bi3 = new BitmapImage();
      try
      {
        bi3.BeginInit();
        // OnLoad reads the whole file during EndInit, so load errors are raised inside this try
        // block and the file is not held open afterwards.
        bi3.CacheOption = BitmapCacheOption.OnLoad;
        bi3.UriSource = new Uri(file, UriKind.Absolute);
        bi3.EndInit();
      }
      catch (Exception ex)
      {
        UI.Control.MyMessageBox.Show(ex.Message, "提示");
        return;
      }
      imgTarget.Source = bi3;
      // 更新图片名
      txtName.Text = Path.GetFileName(file);
      txtName.ToolTip = file;
      // Reset runs after the new preview is shown but before parsing, so any early return below
      // leaves blank fields rather than the previous image's values.
      Reset();
      // 解析图片内容
      JpgTool.JpgXmp xmp;
      try
      {
        var jpg = JpgTool.JpgFile.LoadFile(file);
        jpg.Images[0].Exif.GetFocalLength();
        xmp = jpg.Images[0].Xmp;
      }
      catch (Exception ex)
      {
        UI.Control.MyMessageBox.Show(ex.Message, "提示");
        return;
      }
      // A JPG without XMP is not treated as an error; it only reveals the tip text.
      if (xmp == null)
      {
        txtTip.Visibility = Visibility.Visible;
        return;
      }
      try
      {
        txtLat.Text = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "GpsLatitude");
        txtLon.Text = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "GpsLongitude");
        // When the first longitude key yields nothing, the property is read again under a second
        // spelling.
        if (string.IsNullOrEmpty(txtLon.Text))
          txtLon.Text = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "GpsLongtitude");
        txtAlt.Text = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "AbsoluteAltitude");
        var rtk = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "RtkFlag");
        if (Config.Language == SollaDex.Language.English)//是英语系统
        {
          // An RtkFlag value outside the four listed cases matches nothing, so the dash set by
          // Reset stays in place.
          switch (rtk)
          {
            case "0": txtRTK.Text = "0-Nosolution"; break;
            case "16": txtRTK.Text = "16-Single point solution"; break;
            case "34": txtRTK.Text = "34-Floating point solution"; break;
            case "50": txtRTK.Text = "50-Fixed solution"; break;
          }
        }
        else
        {
          switch (rtk)
          {
            case "0": txtRTK.Text = "0-无定位"; break;
            case "16": txtRTK.Text = "16-单点定位"; break;
            case "34": txtRTK.Text = "34-RTK浮点解"; break;
            case "50": txtRTK.Text = "50-固定解"; break;
          }
        }
        var opt = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "DewarpData");
        var shareData = xmp.Get(JpgTool.JpgXmp.nsShare, "ShareData");
        var make = xmp.Get(JpgTool.JpgXmp.nsTiff, "Model");
        dewarp = new DewarpInfo();
        // Shared data takes priority over the model lookup; a model string that matches none of
        // the cases leaves ImageDimensions and SensorSize as DewarpInfo was constructed.
        if (shareData != null)
          dewarp.Read(shareData);
        else if (make != null)
        {
          if (make.Contains("FC6310R"))
          {
            dewarp.ImageDimensions.Width = 5472;
            dewarp.ImageDimensions.Height = 3648;
            dewarp.SensorSize = 13.2;
          }
          else if (make.Contains("SHARE200") || make.Contains("SHARE201"))
          {
            dewarp.ImageDimensions.Width = 7360;
            dewarp.ImageDimensions.Height = 4912;
            dewarp.SensorSize = 35.9;
          }
          else if (make.Contains("SHARE202"))
          {
            dewarp.ImageDimensions.Width = 7952;
            dewarp.ImageDimensions.Height = 5304;
            dewarp.SensorSize = 35.9;
          }
        }
        // ReadBRIRERELString runs after the image size and sensor size are set on every path, so
        // whatever it derives can draw on them.
        dewarp.ReadBRIRERELString(opt);

        // Fx and Fy both display the single FocalLength value; the distortion terms use F10, so
        // 0.0000123456 is shown as 0.0000123456 with ten decimals.
        txtFx.Text = dewarp.FocalLength.ToString();
        txtFy.Text = dewarp.FocalLength.ToString();
        txtCx.Text = dewarp.PrincipalPoint.X.ToString();
        txtCy.Text = dewarp.PrincipalPoint.Y.ToString();
        txtK1.Text = dewarp.Distortion.K1.ToString("F10");
        txtK2.Text = dewarp.Distortion.K2.ToString("F10");
        txtP1.Text = dewarp.Distortion.P1.ToString("F10");
        txtP2.Text = dewarp.Distortion.P2.ToString("F10");
        txtK3.Text = dewarp.Distortion.K3.ToString("F10");
        // Reached only when every step above finished without throwing.
        btnExportOpt.IsEnabled = true;
        txtTip.Visibility = Visibility.Collapsed;
      }
      catch
      {
        // A failure partway through shows the tip but keeps any fields already written above.
        txtTip.Visibility = Visibility.Visible;
      }
    }

    private void btnExportOpt_Click(object sender, RoutedEventArgs e)
    {
      // Null whenever nothing has been parsed since the last Reset.
      if (dewarp == null)
      {
        UI.Control.MyMessageBox.Show("没有能导出的畸变参数", "提示");
        return;
      }
      var dlg = new System.Windows.Forms.SaveFileDialog();
      dlg.Title = "选择保存路径";
      // The dialog only offers .opt files, and the chosen path is written by the object that ToOpt
      // returns.
      dlg.Filter = "*.opt|*.opt";
      if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        return;
      var path = dlg.FileName;
      var opt = dewarp.ToOpt();
      opt.Save(path);
    }

    private void Grid_DragEnter(object sender, DragEventArgs e)
    {

    }

    private void Label_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // Hides this page itself, unlike lblReturn_MouseDown, which navigates back.
      this.Visibility = Visibility.Collapsed;
    }
  }
}
