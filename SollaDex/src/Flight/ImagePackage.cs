/*
 * Two plain data holders: one groups an image folder's files with its camera direction, path and
 * identifiers, and the other groups a position file's parsed records with its name, path and
 * index. Neither holds any logic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SollaDex.Device;

namespace SollaDex.Flight
{
    public class ImagePackage
    {
        /// <summary>
        /// 文件夹创建时间
        /// </summary>
        public DateTime FolderCreatedTime { get; set; }
        /// <summary>
        /// 相机方向：前、右、左
        /// </summary>
        public CameraDirection CameraDirection { get; set; }
        public string FolderPath { get; set; }

        /// <summary>
        /// 文件夹唯一头部，用来唯一标识文件夹
        /// </summary>
        public string UniqueFolder { get; set; }
        /// <summary>
        /// Stays null until a caller assigns a list, because no initializer or constructor sets
        /// one.
        /// </summary>
        public List<FileInfo> Images { get; set; }
        public string FolderName { get; set; }
        public int FolderIndex { get; set; }
        
    }

    public class PosPackage
    {
        public DateTime FileCreatedTime { get; set; }
        public string fileName { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Also null until assigned, like Images.
        /// </summary>
        public List<SollaDex.POS.POSInfo> PosInfos { get; set; }

        public int FileIndex { get; set; }
    }

    
}
