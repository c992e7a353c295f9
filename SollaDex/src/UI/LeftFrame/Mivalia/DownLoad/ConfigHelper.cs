/*
 * Loads download settings from Config.json in the application's base directory into the static
 * Config property. It falls back to an empty ConfigEntity when the directory is empty or the file
 * is absent or unreadable. CheckConfig then replaces a blank or nonexistent download folder with
 * the user's Downloads folder. Config is null until LoadLocalConfig runs.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using SollaDex.UI.LeftFrame.Mivalia.Control;

namespace SollaDex.UI.LeftFrame.Mivalia.DownLoad
{
    /// <summary>
    /// 配置文件帮助类
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// 配置文件
        /// </summary>
        public static ConfigEntity Config { get; private set; }

        /// <summary>
        /// //加载本地配置文件
        /// </summary>
        public static void LoadLocalConfig()
        {
            var appPath = AppDomain.CurrentDomain.BaseDirectory;
            ConfigEntity config = null;
            if (!string.IsNullOrEmpty(appPath))
            {
                var file = Path.Combine(appPath, "Config.json");
                if (File.Exists(file))
                {
                    try
                    {
                        using (StreamReader sr = new StreamReader(file, Encoding.UTF8))
                        {
                            config = JsonConvert.DeserializeObject<ConfigEntity>(sr.ReadToEnd());
                        }
                    }
                    catch
                    {
                        // A file that fails to read or parse is deleted, so the next load starts
                        // from defaults.
                        File.Delete(file);
                    }
                }
                // A missing file, a failed parse or a null deserialization result all leave config
                // null, and defaults are substituted here.
                config = config ?? new ConfigEntity();
            }
            else
            {
                config = new ConfigEntity();
            }
            Config = config;
            // CheckConfig dereferences Config, so it must run after the assignment.
            CheckConfig();
        }

        /// <summary>
        /// 检查配置文件
        /// </summary>
        private static void CheckConfig()
        {
            if (string.IsNullOrEmpty(Config.DownLoadPath)||!Directory.Exists(Config.DownLoadPath))
            {
                Config.DownLoadPath = DownloadToolItemUc.KnownFolderHelper.GetDownload();
            }
        }
    }
}
