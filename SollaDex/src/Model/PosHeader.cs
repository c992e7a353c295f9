/*
 * Maps POS table columns to field names. Each HeaderItem pairs a canonical name, also exposed as a
 * string constant, with the column captions that may denote that field and an Index that starts at
 * -1. Headers gathers the fifteen items in a fixed order, and GetHeaderIndex looks an item up by
 * canonical name and returns its Index. The items are shared static instances with a public Index
 * setter, so any Index assigned to them is visible to every later lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SollaDex.Model
{
    public static class PosHeader
    {
        /// <summary>
        /// 照片序号
        /// </summary>
        public const string Id = "Id";

        /// <summary>
        /// 镜头方向
        /// </summary>
        public const string Camera = "Camera";

        /// <summary>
        /// 包号
        /// </summary>
        public const string Group = "Group";

        /// <summary>
        /// 纬度
        /// </summary>
        public const string Lat = "Lat";

        /// <summary>
        /// 经度
        /// </summary>
        public const string Lon = "Lon";

        /// <summary>
        /// 大地高
        /// </summary>
        public const string AbsAlt = "AbsAlt";

        /// <summary>
        /// 相对高差
        /// </summary>
        public const string RltAlt = "RltAlt";

        /// <summary>
        /// XPitch and XRoll name the fields read from columns captioned X_Pitch and X_Roll.
        /// </summary>
        public const string XPitch = "XPitch";

        public const string XRoll = "XRoll";

        public const string Yaw = "Yaw";

        public const string Pitch = "Pitch";

        public const string Roll = "Roll";

        /// <summary>
        /// RTK状态，绝对定位依据
        /// </summary>
        public const string Q = "Q";

        /// <summary>
        /// 采集时间日期
        /// </summary>
        public const string Date = "Date";
        public const string Time = "Time";

        /// <summary>
        /// Debug has a constant but no HeaderItem in Headers, so GetHeaderIndex(Debug) finds
        /// nothing and returns 0.
        /// </summary>
        public const string Debug = "Debug";


        /// <summary>
        /// Cols lists every caption accepted for the field, spelled exactly as written, so variants
        /// such as Time and time are listed separately. The same caption sets appear on POSInfo
        /// properties through POSColumnName.
        /// </summary>
        static HeaderItem ItemId = new HeaderItem
        {
            Cols = new List<string>(new[] { "Id", "NUM", "Station" }),
            Name = "Id",

        };
        static HeaderItem ItemCamera = new HeaderItem
        {
            Cols = new List<string>(new[] { "Camera", "CAM", "CameraNumber" }),
            Name = "Camera",
        };
        static HeaderItem ItemGroup = new HeaderItem
        {
            Cols = new List<string>(new[] { "Group", "PHOTO", "PhotoNumber" }),
            Name = "Group",

        };


        static HeaderItem ItemLat = new HeaderItem
        {
            Cols = new List<string>(new[] { "Lat", "Latitude(deg)" }),
            Name = "Lat",

        };
        static HeaderItem ItemLon = new HeaderItem
        {
            Cols = new List<string>(new[] { "Lon", "Long", "Longitude(deg)" }),
            Name = "Lon",
        };
        static HeaderItem ItemAbsAlt = new HeaderItem
        {
            Cols = new List<string>(new[] { "AbsAlt", "hight", "height", "H-ELL(m)" }),
            Name = "AbsAlt",
        };
        static HeaderItem ItemRltAlt = new HeaderItem
        {
            Cols = new List<string>(new[] { "RltAlt", "Relative hight" }),
            Name = "RltAlt",
        };

        static HeaderItem ItemXPitch = new HeaderItem
        {
            Cols = new List<string>(new[] { "X_Pitch" }),
            Name = "XPitch",
        };
        static HeaderItem ItemXRoll = new HeaderItem
        {
            Cols = new List<string>(new[] { "X_Roll" }),
            Name = "XRoll",
        };
        static HeaderItem ItemYaw = new HeaderItem
        {
            Cols = new List<string>(new[] { "Yaw", "Y" }),
            Name = "Yaw",
        };
        static HeaderItem ItemPitch = new HeaderItem
        {
            Cols = new List<string>(new[] { "Pitch", "P" }),
            Name = "Pitch",
        };
        static HeaderItem ItemRoll = new HeaderItem
        {
            Cols = new List<string>(new[] { "Roll", "R", "Raw" }),
            Name = "Roll",
        };



        static HeaderItem ItemQ = new HeaderItem
        {
            Cols = new List<string>(new[] { "Q", "RtkFlag", "ZD_RtkFlag" }),
            Name = "Q",
        };
        static HeaderItem ItemDate = new HeaderItem
        {
            Cols = new List<string>(new[] { "Date", "Data", "ZD_Date" }),
            Name = "Date",
        };
        static HeaderItem ItemTime = new HeaderItem
        {
            Cols = new List<string>(new[] { "Time", "time", "ZD_Time" }),
            Name = "Time"
        };

        /// <summary>
        /// Static initializers run in text order, so the Item fields above must stay declared
        /// before Headers; placed below it, the list would be built from null references. The
        /// setter is private, so callers can change an item's Index but cannot swap the list.
        /// </summary>
        static public List<HeaderItem> Headers { get; private set; } = new List<HeaderItem>(
            new[]
            {
                ItemId,
                ItemCamera,
                ItemGroup,
                ItemLat,
                ItemLon,
                ItemAbsAlt,
                ItemRltAlt,
                ItemXPitch,
                ItemXRoll,
                ItemYaw,
                ItemPitch,
                ItemRoll,
                ItemQ,
                ItemDate,
                ItemTime
            }
            );

        /// <summary>
        /// Matches by exact, case-sensitive Name and returns that item's Index. An unknown name
        /// yields 0, while a known item whose Index was never set yields -1. For example,
        /// GetHeaderIndex("Lat") gives -1 until ItemLat.Index is assigned, and
        /// GetHeaderIndex("Foo") gives 0.
        /// </summary>
        public static int GetHeaderIndex(string header)
        {
            return Headers.FirstOrDefault(s => s.Name == header)?.Index ?? 0;
        }
    }

    /// <summary>
    /// One logical POS field: its canonical Name, the accepted column captions in Cols, and the
    /// column position in Index, which is -1 while unresolved.
    /// </summary>
    public class HeaderItem
    {
        /// <summary>
        /// 字段名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 字段可能的列名
        /// </summary>
        public List<string> Cols { get; set; } = new List<string>();

        /// <summary>
        /// 字段所在的列
        /// </summary>
        public int Index { get; set; } = -1;
    }
}
