/*
 * Shows camera position and lens calibration values read from the XMP block of a dropped JPG, and
 * lets them be exported as an .opt file. Image_Drop loads the picture, calls Reset to clear every
 * field, then fills the fields from XMP keys and builds the dewarp object. btnExportOpt_Click
 * later converts that object and saves it. The export button stays disabled until a drop has been
 * parsed through to the end, and dewarp is the only state the drop and export handlers share.
 */
using Microsoft.Win32;
using SollaDex.Device;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace SollaDex.Tool
{
	/// <summary>
	/// BRIRERELInfoPage.xaml 的交互逻辑
	/// </summary>
	public partial class BRIRERELInfoPage : Page
	{
		private static readonly XNamespace nsTiff = "http://ns.adobe.com/tiff/1.0/";
		private static readonly XNamespace nsBRIREREL = "http://www.brirerel.com/drone-brirerel/1.0/";

		/// <summary>
		/// Holds the calibration built by the latest parse; Reset sets it back to null before each
		/// new parse.
		/// </summary>
		DewarpInfo dewarp = null;

		public BRIRERELInfoPage()
		{
			this.InitializeComponent();
			// Starts with every value shown as a dash and the export button disabled.
			Reset();
		}

		private void Reset()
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
			object o = e.Data.GetData(DataFormats.FileDrop, false);
			if (!(o is string[]))
			{
				return;
			}
			string[] filenames = (string[])o;
			if (filenames.Length == 0)
			{
				return;
			}
			// Only the first file is used when several are dropped. The extension test is
			// case-insensitive, so photo.jpg passes but photo.jpeg is rejected.
			var filename = filenames[0];
			if (Path.GetExtension(filename).ToUpper() != ".JPG")
			{
				System.Windows.MessageBox.Show("只支持JPG图片格式");
				return;
			}
			BitmapImage bitmap = new BitmapImage();
			try
			{
				bitmap.BeginInit();
				// OnLoad reads the whole image during EndInit, so a bad file fails inside this try
				// and the file is not kept open afterwards.
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.UriSource = new Uri(filename, UriKind.Absolute);
				bitmap.EndInit();
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
				return;
			}
			imgTarget.Source = bitmap;
			txtName.Text = Path.GetFileName(filename);
			txtName.ToolTip = filename;
			// Reset runs after the new image is shown, so the previous image's values are cleared
			// even if XMP reading below fails.
			Reset();

			JpgTool.JpgXmp xmp = null;
			try
			{
				xmp = JpgTool.JpgFile.LoadFile(filename).Images[0].Xmp;
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show(ex.Message);
				return;
			}
			// A JPG without XMP keeps all values as dashes and shows the tip.
			if (xmp == null)
			{
				txtTip.Visibility = Visibility.Visible;
				return;
			}
			try
			{
				txtLat.Text = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "GpsLatitude");
				txtLon.Text = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "GpsLongitude");
				// If GpsLongitude is empty, the key GpsLongtitude is read instead.
				if (string.IsNullOrEmpty(txtLon.Text))
					txtLon.Text = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "GpsLongtitude");
				txtAlt.Text = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "AbsoluteAltitude");
				var flag = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "RtkFlag");
				// Flags other than the four listed leave the dash set by Reset.
				switch (flag)
				{
					case "0":
						txtRTK.Text = "0-无定位";
						break;
					case "16":
						txtRTK.Text = "16-单点定位";
						break;
					case "34":
						txtRTK.Text = "34-RTK浮点解";
						break;
					case "50":
						txtRTK.Text = "50-固定解";
						break;
				}

				var brirerel = xmp.Get(JpgTool.JpgXmp.nsBrirerel, "DewarpData");
				var share = xmp.Get(JpgTool.JpgXmp.nsShare, "ShareData");
				var model = xmp.Get(JpgTool.JpgXmp.nsTiff, "Model");
				dewarp = new DewarpInfo();
				// A full ShareData record in the share namespace takes priority. Otherwise, image
				// size and sensor size come from a table keyed on the camera model, because the
				// BRIREREL string below does not carry them.
				if (share != null)
				{
					dewarp.Read(share);
				}
				else if (model != null)
				{
					if (model.Contains("FC6310R"))
					{
						dewarp.ImageDimensions.Width = 5472;
						dewarp.ImageDimensions.Height = 3648;
						dewarp.SensorSize = 13.2d;
					}
					else if (model.Contains("SHARE200") || model.Contains("SHARE201"))
					{
						dewarp.ImageDimensions.Width = 7360d;
						dewarp.ImageDimensions.Height = 4912d;
						dewarp.SensorSize = 35.9d;
					}
					else if (model.Contains("SHARE202"))
					{
						dewarp.ImageDimensions.Width = 7952d;
						dewarp.ImageDimensions.Height = 5304d;
						dewarp.SensorSize = 35.9d;
					}
				}
				dewarp.ReadBRIRERELString(brirerel);
				txtFx.Text = dewarp.FocalLength.ToString();
				// The same FocalLength value fills both Fx and Fy.
				txtFy.Text = dewarp.FocalLength.ToString();
				txtCx.Text = dewarp.PrincipalPoint.X.ToString();
				txtCy.Text = dewarp.PrincipalPoint.Y.ToString();
				txtK1.Text = dewarp.Distortion.K1.ToString("F10");
				txtK2.Text = dewarp.Distortion.K2.ToString("F10");
				txtP1.Text = dewarp.Distortion.P1.ToString("F10");
				txtP2.Text = dewarp.Distortion.P2.ToString("F10");
				txtK3.Text = dewarp.Distortion.K3.ToString("F10");
				// Export is enabled only here, after every field has been filled without an
				// exception.
				btnExportOpt.IsEnabled = true;
				txtTip.Visibility = Visibility.Collapsed;
			}
			catch (Exception ex)
			{
				// On a parse error the message replaces the tip text, and fields already filled
				// keep their values.
				txtTip.Text = ex.Message;
				txtTip.Visibility = Visibility.Visible;
			}
		}

		private void btnExportOpt_Click(object sender, RoutedEventArgs e)
		{
			if (dewarp == null)
			{
				System.Windows.MessageBox.Show("没有能导出的畸变参数");
				return;
			}
			var dlg = new System.Windows.Forms.SaveFileDialog();
			dlg.Title = "选择保存路径";
			dlg.Filter = "*.opt|*.opt";
			// The Windows Forms dialog result is compared with DialogResult.OK, so cancelling
			// writes nothing.
			if(dlg.ShowDialog()!=System.Windows.Forms.DialogResult.OK)
			{
				return;
			}
			var filename = dlg.FileName;
			var opt=dewarp.ToOpt();
			opt.Save(filename);
		}
	}
}
