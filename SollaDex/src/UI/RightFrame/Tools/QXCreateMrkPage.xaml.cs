/*
 * Converts a user-chosen set of files to .mrk files, one per input, in a chosen output folder.
 * btnChoosePosFiles_Click fills _files and its list view. btnCreateMrkFiles_Click copies that
 * list, runs ConvertMarkHelper.CreateMrkFile on each file in a worker task with the entered time
 * offset, and after the await shows the successful outputs and a completion count.
 */
using SollaDex.MivaLia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Grid = System.Windows.Controls.Grid;
using MessageBox = System.Windows.MessageBox;

namespace SollaDex.UI.RightFrame.Tools
{
    /// <summary>
    /// Interaction logic for QXCreateMrkPage.xaml
    /// </summary>
    public partial class QXCreateMrkPage : Page
    {
        private List<string> _files = new List<string>();
        private List<string> _mrkFiles = new List<string>();

        public QXCreateMrkPage()
        {
            InitializeComponent();
        }

        private void btnChoosePosFiles_Click(object sender, RoutedEventArgs e)
        {
            var ofg = new OpenFileDialog();
            ofg.Multiselect = true;
            var result = ofg.ShowDialog();
            // Either OK or Yes counts as confirmation. A new selection replaces the earlier list
            // and clears the output list view.
            if (result == DialogResult.OK || result == DialogResult.Yes )
            {
                var ss = ofg.FileNames;
                _files.Clear();
                _files.AddRange(ss);

                lvPosFiles.ItemsSource = null;
                lvMrkFiles.ItemsSource = null;
                lvPosFiles.ItemsSource = _files;
            }
        }

        private async void btnCreateMrkFiles_Click(object sender, RoutedEventArgs e)
        {
            double timeOffset = 0;
            // An empty or unparsable offset leaves timeOffset at 0, since TryParse sets its output
            // to 0 on failure.
            double.TryParse(txtTimeOffset.Text.Trim(), out timeOffset);
            var ofg = new FolderBrowserDialog();
            var result = ofg.ShowDialog();
            if (result == DialogResult.OK || result == DialogResult.Yes)
            {
                var folder = ofg.SelectedPath;
                _mrkFiles.Clear();
                // The worker reads a copy of _files and fills a local list, so a new selection
                // made during the run does not change the files being converted.
                var files = new List<string>(_files);
                var mrkFiles = new List<string>();
                await Task.Run(() => 
                {
                    foreach (var file in files)
                    {
                        try
                        {
                            var fileInfo = new System.IO.FileInfo(file);
                            // The output keeps the input's name with its extension replaced by
                            // ".mrk"; for example, "a.pos" becomes "a.mrk" in the chosen folder.
                            var markReg = Path.Combine(folder, fileInfo.Name.Replace(fileInfo.Extension, "") + ".mrk");
                            var success = ConvertMarkHelper.CreateMrkFile(file, markReg, timeOffset);
                            // Only files that the helper reports as converted are listed. A false
                            // result or an exception leaves that file out, and exceptions are
                            // logged.
                            if (success)
                            {
                                mrkFiles.Add(markReg);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("btnCreateMrkFiles_Click error, " + ex.Message + "||" + ex.StackTrace);
                        }
                       
                    }
                
                });

                // This runs after the await, back on the UI thread, so the list view can be
                // updated directly.
                _mrkFiles = mrkFiles;
                lvMrkFiles.ItemsSource = null;
                lvMrkFiles.ItemsSource = _mrkFiles;
                var text = Config.Language == SollaDex.Language.Chinese ? "已完成:" : "Completed:";
                // The count compares successes with inputs; for example, "Completed: 3/5" means
                // two of five files failed.
                txtStatus.Text = $"{text} {_mrkFiles.Count}/{files.Count}"; 
                }
        }

        private void Label2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }


    }

}
