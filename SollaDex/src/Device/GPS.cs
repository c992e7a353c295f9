/*
 * Represents the GPS disk of a device and rebuilds its file lists each time its connection state
 * changes. On connect it scans the disk root for *.txt POS files whose names are integers, keeps
 * the first file for each number, and sorts them numerically. It then takes *.obsbin files from
 * the ppk folder whose number also has a POS file. After scanning it asks the parent device to
 * refresh its details.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SollaDex.Device
{
    public class GPS : BaseDisk, IGPS
    {
        IDevice Device;
        public List<FileInfo> POSFiles { get; set; } = new List<FileInfo>();
        public List<FileInfo> ObsbinFiles { get; set; } = new List<FileInfo>();
        public GPS(IDevice device) : base(device)
        {
            // State changes raised by the base disk drive the rescan below.
            StateChangedEvent += GPS_StateChanged;
            this.Label = "GPS";
            this.Device = device;
        }
        /// <summary>
        /// 控制板 相机信息文件夹
        /// </summary>
        public string cameraInfoPath => System.IO.Path.Combine(this.Path, "cameraInfo");
        public string systemPath => System.IO.Path.Combine(this.Path, "SYSTEM");
        public string obsbinPath => System.IO.Path.Combine(this.Path, "ppk");
        void GPS_StateChanged(bool connect)
        {
            // Both lists are cleared first, so a disconnect leaves them empty and a reconnect does
            // not duplicate entries.
            this.POSFiles.Clear();
            this.ObsbinFiles.Clear();
            if (connect)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(Path);

                FileInfo[] files = directoryInfo.GetFiles("*.txt", SearchOption.TopDirectoryOnly);
                Dictionary<int, FileInfo> dicPosFiles = new Dictionary<int, FileInfo>();
                foreach (FileInfo file in files)
                {

                    // Only names that parse as int count: "12.txt" gives key 12, and "pos_12.txt"
                    // is skipped. "012.txt" and "12.txt" both give 12, so the second is logged as
                    // a duplicate and ignored.
                    bool tryres = int.TryParse(System.IO.Path.GetFileNameWithoutExtension(file.FullName), out int key);
                    if (tryres)
                    {
                        if (!dicPosFiles.ContainsKey(key))
                            dicPosFiles[key] = file;
                        else
                        {
                            Log.Error("GPS盘中存在同名POS：");
                            Log.Error("POS File 1：" + dicPosFiles[key].FullName);
                            Log.Error("POS File 2：" + file.FullName);
                        }
                    }
                }
                if (dicPosFiles.Count > 0)

                    POSFiles.AddRange(dicPosFiles.ToList().OrderBy(x => x.Key).Select(x => x.Value));
                if (Directory.Exists(obsbinPath))
                {
                    Dictionary<int, FileInfo> dicObsbinFiles = new Dictionary<int, FileInfo>();

                    DirectoryInfo oDir = new DirectoryInfo(this.obsbinPath);
                    oDir.GetFiles("*.obsbin", SearchOption.TopDirectoryOnly).ToList()
                        .ForEach(x =>
                    {
                        if (int.TryParse(System.IO.Path.GetFileNameWithoutExtension(x.FullName), out int key))
                        {
                            // An obsbin file is kept only when a POS file has the same number;
                            // 5.obsbin without 5.txt is dropped. If two files share a number, the
                            // first one seen wins.
                            if (!dicObsbinFiles.ContainsKey(key) && dicPosFiles.ContainsKey(key))
                            {
                                dicObsbinFiles.Add(key, x);
                            }
                        }
                    });
                    if (dicObsbinFiles.Count > 0)

                        ObsbinFiles.AddRange(dicObsbinFiles.ToList().OrderBy(x => x.Key).Select(x => x.Value));
                }
                // Called only on connect, after both lists are filled.
                Parent.GetDeviceDetail();
            }
        }
    }
}
