/*
 * Tracks a removable drive found by its volume label and ejects it through Win32 device calls.
 * TryConnect scans the machine's drives for a ready one whose volume label contains Label, stores
 * its DriveInfo and sets IsConnected. Disconnect opens that volume by drive letter, then locks,
 * dismounts and ejects it. Connection state changes only through the IsConnected setter, which
 * raises StateChangedEvent only on a real transition; derived classes subscribe to that event.
 * Path reads DriveInfo, so Disconnect and any handler that uses Path need a prior successful
 * TryConnect.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace SollaDex.Device
{
    public abstract class BaseDisk : ISubDivice
    {
        #region //SD卡中使用的全局常量
        public const int WM_DEVICECHANGE = 0x0219;             //标志系统中一个硬件设备已经被添加或者删除
        public const int DBT_DEVICEARRIVAL = 0x8000;             //表示原先可用的资源现在可用
        public const int DBT_CONFIGCHANGECANCELED = 0x0019;      //该消息指定一种配置的改变请求不能被执行
        public const int DBT_CONFIGCHANGED = 0x0018;             //配置已被改变
        public const int DBT_CUSTOMEVENT = 0x8006;               //表示发送一个定制的message
        public const int DBT_DEVICEQUERYREMOVE = 0x8001;         //请求一个设备或硬盘驱动器的卸下设备消息，希望一台设备或一个硬盘驱动器能被暂停(取消授权剥离)
        public const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;   //不能卸载设备消息，不能够按照原样重新存取。(除非已经发出了一个DBT_DEVICEREMOVEPENDING，否则驱动程序还需要应用程序恢复访问)。
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;      //指定一个设备被删除，此时设备已经物理的停止(cancel redistribution)
        public const int DBT_DEVICEREMOVEPENDING = 0x8003;       //该设备被安全地删除，并且它的用户也会受到该消息
        public const int DBT_DEVICETYPESPECIFIC = 0x8005;        //dependent
        public const int DBT_DEVNODES_CHANGED = 0x0007;          //设备节点(一个或多个设备)的数量或变化
        public const int DBT_QUERYCHANGECONFIG = 0x0017;         //请求配置状态更改
        public const int DBT_USERDEFINED = 0xFFFF;               //用户定义
        #endregion

        #region//DLL函数调用
        /// <summary>
        /// Win32 imports used only by Disconnect: CreateFile opens the volume, DeviceIoControl
        /// sends the control codes, and CloseHandle releases the handle in Disconnect's finally
        /// block.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr CreateFile(
            string lpFileName,
            uint dwDesireAccess,
                uint dwShareMode,
            IntPtr SecurityAttributes,
                uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile
        );
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            IntPtr lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped
        );

        /// <summary>
        /// This overload takes a managed byte array as input and is used for the media-removal
        /// request, which sends a one-byte input buffer.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
        private static extern bool DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            byte[] lpInBuffer,
            uint nInBufferSize,
            IntPtr lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped
        );

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);
        #endregion

        #region//自定义的全局
        /// <summary>
        /// These access, sharing and control codes are passed to the imports in Disconnect.
        /// GENERIC_READ is uint because its high bit is set, which a positive int cannot hold.
        /// </summary>
        public const uint GENERIC_READ = 0x80000000;
        public const int GENERIC_WRITE = 0x40000000;
        public const int FILE_SHARE_READ = 0x01;
        public const int FILE_SHARE_WRITE = 0x02;
        public const int FSCTL_LOCK_VOLUME = 0x00090018;
        public const int FSCTL_DISMOUNT_VOLUME = 0x00090020;
        public const int IOCTL_STORAGE_EJECT_MEDIA = 0x2d4808;
        public const int IOCTL_STORAGE_MEDIA_REMOVAL = 0x2d4804;
        #endregion

        /// <summary>
        /// Raised by the IsConnected setter with the new state, only when the state actually
        /// changes. Handlers run in subscription order, so BaseDisk's logger runs before a handler
        /// a derived constructor adds.
        /// </summary>
        public event Action<bool> StateChangedEvent;


        /// <summary>
        /// 获取设备连接状态
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// 获取设备连接状态
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            set
            {
                // StateChanged is cleared on every assignment and set only on a transition, so it
                // describes the latest set alone: assigning true twice leaves it false after the
                // second call.
                bool oldState = this.isConnected;

                this.StateChanged = false;
                this.isConnected = value;

                if (oldState != value)
                {
                    this.StateChanged = true;
                    // The field is updated before the event fires, so handlers that read
                    // IsConnected or Path see the new state.
                    StateChangedEvent?.Invoke(isConnected);
                }
            }
        }

        /// <summary>
        /// 获取连接状态是否改变了
        /// </summary>
        public bool StateChanged { get; set; }

        /// <summary>
        /// 连接状态（“离线”或“在线”）
        /// </summary>
        public string State
        {
            get
            {
                if (!IsConnected)
                    return "离线";

                return "在线";
            }
        }

        /// <summary>
        /// 存储设备信息类
        /// </summary>
        public DriveInfo DriveInfo { get; set; }

        /// <summary>
        /// 设备驱动盘符
        /// </summary>
        public string Path
        {
            get
            {
                // Returns the drive root such as "E:\"; throws NullReferenceException while
                // DriveInfo is null, i.e. before a successful TryConnect or after a failed one.
                return DriveInfo.Name;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// 父设备
        /// </summary>
        public IDevice Parent { get; set; }

        /// <summary>
        /// 驱动器卷标（SHARE_***-**-******）
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="device">父设备类对象</param>
        public BaseDisk(IDevice device)
        {
            this.Parent = device;
            StateChangedEvent += BaseDisk_StateChangedEvent;
        }

        /// <summary>
        /// Reads IsConnected instead of the argument; both hold the same value because the setter
        /// assigns the field before raising the event.
        /// </summary>
        private void BaseDisk_StateChangedEvent(bool obj)
        {
            if (IsConnected)
            {
                Log.Debug(Label + "已连接");
            }else
            {
                Log.Debug(Label + "未连接");
            }
        }

        /// <summary>
        /// 尝试建立连接（获取驱动器信息）
        /// </summary>
        /// <returns>是否建立成功</returns>
        public bool TryConnect()
        {
            // GetDrives and the label checks can throw, for example Contains on a null Label, so
            // any failure is logged and treated as not connected.
            try
            {
                //枚举该机上的所有驱动器信息
                DriveInfo[] driveInfos = DriveInfo.GetDrives();

                // The index lives outside the loop so the check below can tell a match from a full
                // scan: with three drives and a match at index 1, i stays 1; with no match, i
                // reaches 3.
                int i = 0;
                while (i < driveInfos.Length)
                {
                    // driveInfo的驱动器信息不能为空且驱动器准备就绪
                    if (driveInfos[i] != null && driveInfos[i].IsReady)
                    {
                        //获取当前lable是否与BaseDisk标识符前缀一致
                        if (driveInfos[i].VolumeLabel.Contains(Label))
                        {
                            //获取驱动器信息
                            DriveInfo = driveInfos[i];
                            // DriveInfo must be assigned before this line, because setting
                            // IsConnected to true fires handlers that may read Path.
                            IsConnected = true;
                            break;
                        }
                    }
                    i++;
                }

                if (i == driveInfos.Length)
                {
                    DriveInfo = null;
                    IsConnected = false;
                }

            }
            catch (Exception ex)
            {
                DriveInfo = null;
                IsConnected = false;
                Log.Error($"TryConnect error, {ex.Message}\n{ex.StackTrace}");
            }

            return IsConnected;
        }

        /// <summary>
        /// 断开驱动盘连接（硬件连接）
        /// </summary>
        /// <param name="errMsg">错误信息</param>
        /// <returns>是否断开成功</returns>
        public bool Disconnect(out string errMsg)
        {
            // Takes the first two characters of Path, so "E:\" becomes \\.\E:, the form CreateFile
            // uses to open a volume. This line runs before the try, so a null DriveInfo throws to
            // the caller instead of returning false.
            string filename = "\\\\.\\" + Path.Substring(0, 2); ;

            IntPtr pHandle = IntPtr.Zero;
            try
            {
                pHandle = CreateFile(filename,
                        GENERIC_READ | GENERIC_WRITE,
                        FILE_SHARE_READ | FILE_SHARE_WRITE,
                        IntPtr.Zero,
                        3,//OPEN_EXISTING,
                        0,
                        IntPtr.Zero);

                uint byteRet = 0;
                byte i = 0;
                bool locked = false;
                // Tries the lock up to ten times and sleeps 200 ms after each failure, so the call
                // gives up after about two seconds while files on the drive stay open.
                for (; i < 10; i++)
                {
                    if (DeviceIoControl(pHandle, FSCTL_LOCK_VOLUME,
                              IntPtr.Zero, 0, IntPtr.Zero, 0, out byteRet, IntPtr.Zero))
                    {
                        locked = true;
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }

                if (!locked)
                {
                    if (Config.Language == Language.Chinese)
                    {
                        errMsg = "断开连接超时，可能是因为目标盘" + Path + "中有正在使用的文件";
                    }
                    else
                    {
                        errMsg = "Disconnect timeout,This could be because there are files in use on the target tray:" + Path;
                    }
                    return false;
                }

                // The dismount and removal results are not checked; only the eject result decides
                // the return value.
                DeviceIoControl(pHandle, FSCTL_DISMOUNT_VOLUME, IntPtr.Zero, 0, IntPtr.Zero, 0, out byteRet, IntPtr.Zero);

                byte[] dataIn = new byte[1];
                DeviceIoControl(pHandle, IOCTL_STORAGE_MEDIA_REMOVAL, dataIn, 1, IntPtr.Zero, 0, out byteRet, IntPtr.Zero);

                bool btmp = DeviceIoControl(pHandle, IOCTL_STORAGE_EJECT_MEDIA, IntPtr.Zero, 0, IntPtr.Zero, 0, out byteRet, IntPtr.Zero);

                errMsg = "";
                // A successful eject sets IsConnected to false and raises StateChangedEvent; a
                // failed eject sets it true and returns false with an empty errMsg.
                IsConnected = !btmp;
                return btmp;
            }
            catch (Exception ex)
            {
                Log.Error("断开连接设备异常：" + Path);
                Log.Exception(ex);
                errMsg = ex.Message;
                return false;
            }
            finally
            {
                // -1 is the invalid-handle value CreateFile returns on failure, so only a handle
                // that was actually opened is closed. This runs on every path, including the early
                // return when locking fails.
                if (pHandle != IntPtr.Zero && pHandle != new IntPtr(-1))
                {
                    CloseHandle(pHandle);
                }
            }
        }
    }
}
