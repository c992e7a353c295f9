/*
 * Lets the user pick a folder. Under Windows versions before 6 it shows a FolderBrowserDialog and
 * copies the chosen path into ofd. Otherwise it drives, through reflection, the Vista-style dialog
 * that ofd creates internally, adding the pick-folders option. Either way the result is read back
 * through ofd's FileName and FileNames.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace SollaDex.UI
{
    /// <summary>
    /// Folder picker: the Explorer-style open dialog (ofd) switched to folders (FOS_PICKFOLDERS) through
    /// WinForms' internal Vista dialog; before Vista, a FolderBrowserDialog.
    /// </summary>
    public class FolderSelectDialog
    {
        public OpenFileDialog ofd = new OpenFileDialog { AddExtension = false, CheckFileExists = false, DereferenceLinks = true, Multiselect = false };

        public string Title { get { return ofd.Title; } set { ofd.Title = value; } }

        public bool Multiselect { get { return ofd.Multiselect; } set { ofd.Multiselect = value; } }

        public string FileName { get { return ofd.FileName; } }

        public string[] FileNames { get { return ofd.FileNames; } }

        public bool ShowDialog()
        {
            return ShowDialog(IntPtr.Zero);
        }

        /// <summary>
        /// True when a folder was chosen; FileName/FileNames then hold it.
        /// </summary>
        public bool ShowDialog(IntPtr hWndOwner)
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                var fbd = new FolderBrowserDialog { Description = Title, ShowNewFolderButton = false };
                if (fbd.ShowDialog(new WindowWrapper(hWndOwner)) != DialogResult.OK)
                    return false;
                // Copying the path into ofd makes FileName work the same on both paths.
                ofd.FileName = fbd.SelectedPath;
                return true;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Assembly forms = typeof(FileDialog).Assembly;
            Type iFileDialog = forms.GetType("System.Windows.Forms.FileDialogNative+IFileDialog");
            object dialog = typeof(OpenFileDialog).GetMethod("CreateVistaDialog", flags).Invoke(ofd, null);
            typeof(OpenFileDialog).GetMethod("OnBeforeVistaDialog", flags).Invoke(ofd, new[] { dialog });
            // The flag is ORed into the options ofd already computed, so its other settings still
            // apply.
            uint options = (uint)typeof(FileDialog).GetMethod("GetOptions", flags).Invoke(ofd, null) | 0x20; // FOS_PICKFOLDERS
            iFileDialog.GetMethod("SetOptions").Invoke(dialog, new object[] { options });
            object events = Activator.CreateInstance(forms.GetType("System.Windows.Forms.FileDialog+VistaDialogEvents"), flags, null, new object[] { ofd }, null);
            // The second slot receives the cookie Advise hands back, since reflection copies out
            // values into the argument array; Unadvise needs that cookie.
            object[] advise = { events, 0U };
            iFileDialog.GetMethod("Advise").Invoke(dialog, advise);
            try
            {
                // Show returns an HRESULT; only 0 counts as a chosen folder, so cancelling or any
                // error gives false.
                return (int)iFileDialog.GetMethod("Show").Invoke(dialog, new object[] { hWndOwner }) == 0;
            }
            finally
            {
                iFileDialog.GetMethod("Unadvise").Invoke(dialog, new[] { advise[1] });
                // Keeps the events object reachable until after Unadvise has run.
                GC.KeepAlive(events);
            }
        }
    }
}
