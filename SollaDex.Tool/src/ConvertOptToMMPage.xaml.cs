/*
 * Converts .opt calibration files into lens-parameter text files, two per input. btnAddFile_Click
 * appends chosen paths to the List<string> bound to lvFiles. btnConvert_Click reads that list and
 * parses each file with DewarpInfo. It converts pixel values to millimetres and scaled
 * coefficients, then writes into one new timestamped folder and opens it in Explorer.
 */
using Microsoft.Win32;
using SollaDex.Device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SollaDex.Tool
{
	/// <summary>
	/// ConvertOptToMMPage.xaml 的交互逻辑
	/// </summary>
	public partial class ConvertOptToMMPage : System.Windows.Controls.Page
	{
		public ConvertOptToMMPage()
		{
			this.InitializeComponent();
		}

		private void lblReturn_MouseDown(object sender, MouseButtonEventArgs e)
		{
			NavigationService.GoBack();
		}

		private void btnAddFile_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog
			{
				Title = "选择opt文件",
				Multiselect = true,
				Filter = "*.opt|*.opt",
			};
			if (dlg.ShowDialog() != true)
			{
				return;
			}
			var list = new List<string>();
			if (lvFiles.ItemsSource != null)
			{
				// The existing list is reused, so repeated picks accumulate; duplicates are kept.
				list = lvFiles.ItemsSource as List<string>;
			}
			list.AddRange(dlg.FileNames);
			// Setting ItemsSource to null first makes the ListView reload, since List<string>
			// raises no change notifications.
			lvFiles.ItemsSource = null;
			lvFiles.ItemsSource = list;
		}

		private void btnConvert_Click(object sender, RoutedEventArgs e)
		{
			if (lvFiles.ItemsSource == null)
			{
				System.Windows.MessageBox.Show("先选择opt文件");
				return;
			}
			var list = lvFiles.ItemsSource as List<string>;

			// The name carries the time to the millisecond, so each run writes into a new folder.
			var saveDir = Path.Combine(Directory.GetCurrentDirectory(), string.Format("MM_{0:yyyyMMddHHmmssfff}", DateTime.Now));
			Directory.CreateDirectory(saveDir);
			list.ForEach(x =>
			{
				DewarpInfo dewarp = new DewarpInfo();
				dewarp.ParseFile(x);

				var f = dewarp.FocalLength;/* Focallength - mm */
				var sensor = dewarp.SensorSize;/* SensorSize - mm */
				var unit = dewarp.UnitSize;
				// Focal length in pixels: f = 8.8 mm and unit = 0.0024 mm give about 3666.67
				// pixels.
				var f_pixel = f / unit;
				// Offset of the principal point from the image centre in mm; width 5472, X = 2750
				// and unit 0.0024 give 14 × 0.0024 = 0.0336 mm.
				var x0 = (dewarp.PrincipalPoint.X - dewarp.ImageDimensions.Width / 2d) * unit;/* offset x - mm */
				var y0 = (dewarp.PrincipalPoint.Y - dewarp.ImageDimensions.Height / 2d) * unit;/* offset y - mm */
				// Radial terms are negated and divided by f², f⁴ and f⁶. The tangential terms swap
				// places, with P2 negated into p1 and P1 into p2, each divided by f. An f of zero
				// yields infinite or NaN values.
				var k3 = -dewarp.Distortion.K1 / Math.Pow(f, 2);
				var k5 = -dewarp.Distortion.K2 / Math.Pow(f, 4);
				var k7 = -dewarp.Distortion.K3 / Math.Pow(f, 6);
				var p1 = -dewarp.Distortion.P2 / f;
				var p2 = dewarp.Distortion.P1 / f;

				var mFilename = Path.GetFileNameWithoutExtension(x);
				var R = mFilename + " for MapMatrix";
				var D = Path.Combine(saveDir, R + ".txt");
				// On a name clash, suffixes (2), (3) and so on are tried until a free name is
				// found, so two inputs named a.opt give a for MapMatrix.txt and a for
				// MapMatrix(2).txt.
				if (File.Exists(D))
				{
					int t = 2;
					do
					{
						D = Path.Combine(saveDir, $"{R}({t++}).txt");
					} while (File.Exists(D));
				}
				using (StreamWriter w = new StreamWriter(D, false))
				{
					w.WriteLine($"Focallength = {f.ToString("F15")}mm");
					w.WriteLine($"Focallength = {f_pixel.ToString("F8")}pixel");
					w.WriteLine($"SensorSize = {sensor.ToString("F2")}mm");
					w.WriteLine($"UnitSize = {unit.ToString("F10")}mm");
					w.WriteLine($"X0 = {x0.ToString("F10")}mm");
					w.WriteLine($"Y0 = {y0.ToString("F10")}mm");
					w.WriteLine($"K3 = {k3.ToString("F20")}");
					w.WriteLine($"K5 = {k5.ToString("F20")}");
					w.WriteLine($"K7 = {k7.ToString("F20")}");
					w.WriteLine($"P1 = {p1.ToString("F20")}");
					w.WriteLine($"P2 = {p2.ToString("F20")}");
				}

				R = mFilename + " for Inpho";
				D = Path.Combine(saveDir, R + ".txt");
				if(File.Exists(D))
				{
					int t = 2;
					do
					{
						D = Path.Combine(saveDir, $"{R}({t++}).txt");
					} while (File.Exists(D));
				}
				using (StreamWriter w = new StreamWriter(D,false))
				{
					w.WriteLine($"Focallength = {f.ToString("F15")}mm");
					w.WriteLine($"Focallength = {f_pixel.ToString("F8")}pixel");
					w.WriteLine($"SensorSize = {sensor.ToString("F2")}mm");
					w.WriteLine($"UnitSize = {unit.ToString("F10")}mm");
					w.WriteLine($"X0 = {x0.ToString("F10")}mm");
					w.WriteLine($"Y0 = {y0.ToString("F10")}mm");
					// These are the same values as the MapMatrix file, but the radial terms are
					// labelled K1, K2, K3 instead of K3, K5, K7.
					w.WriteLine($"K1 = {k3.ToString("F20")}");
					w.WriteLine($"K2 = {k5.ToString("F20")}");
					w.WriteLine($"K3 = {k7.ToString("F20")}");
					w.WriteLine($"P1 = {p1.ToString("F20")}");
					w.WriteLine($"P2 = {p2.ToString("F20")}");
				}
			});
			// Explorer starts on a worker thread, and the message box follows without waiting for
			// it.
			Task.Run(() =>
			{
				return System.Diagnostics.Process.Start("explorer.exe", saveDir);
			});
			System.Windows.MessageBox.Show(Config.Language == SollaDex.Language.English ?"The conversion is complete, the save folder will be opened automatically" : "转换完成，即将自动打开保存文件夹");
		}
	}
}
