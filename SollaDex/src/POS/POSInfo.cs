/*
 * One POS record describing the position and attitude of a single photo. It holds ids, camera
 * direction, photo group, coordinates and heights, attitude angles, RTK standard deviations and
 * flag, speeds, planar X, Y and Z, and date and time. POSColumnName attributes list the column
 * captions each property may come from, matching the lists in PosHeader. Read-only properties
 * derive display text and combined values, Timestamp splits into and joins Date and Time, and Copy
 * duplicates a record field by field. POSEqualityComparer treats two records as duplicates when
 * their latitude and longitude match.
 */
using SollaDex.Device;
using SollaDex.Flight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SollaDex.POS
{
    /// <summary>
    /// 航迹定位信息
    /// </summary>
    public class POSInfo
    {
        /// <summary>
        /// 编号
        /// </summary>
        [POSColumnName("Id", "NUM", "Station")]
        public string Id { get; set; }

        /// <summary>
        /// 转入时的编号，用于重复对比
        /// </summary>
        public string TransferedId { get; set; }

        /// <summary>
        /// 相机镜头方向
        /// </summary>
        [POSColumnName("Camera", "CAM", "CameraNumber")]
        public CameraDirection Direction { get; set; } = CameraDirection.None;

        /// <summary>
        /// 方向文本
        /// </summary>
        public string Direction2
        {
            get
            {
                // CameraDirection.None maps to an empty string; any other direction is text taken
                // from Camera.DirectionName indexed by the direction.
                if (Direction == CameraDirection.None)
                    return "";


                return Camera.DirectionName[Direction];


            }
        }
        /// <summary>
        /// 对应相机照片组号
        /// </summary>
        [POSColumnName("Group", "PHOTO", "PhotoNumber")]
        public int Group { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        [POSColumnName("Lat", "Latitude(deg)")]
        public double? Latitude { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        [POSColumnName("Lon", "Long", "Longitude(deg)")]
        public double? Longitude { get; set; }

        /// <summary>
        /// 大地高
        /// </summary>
        [POSColumnName("AbsAlt", "hight", "height", "H-ELL(m)")]
        public double? AbsoluteAltitude { get; set; }

        /// <summary>
        /// 相对高差
        /// </summary>
        [POSColumnName("RltAlt", "Relative hight")]
        public double? RelativeAltitude { get; set; }

        /// <summary>
        /// XPitch and XRoll are nullable like the other angles, so null marks a missing value
        /// distinct from 0.
        /// </summary>
        [POSColumnName("X_Pitch")]
        public double? XPitch { get; set; }

        [POSColumnName("X_Roll")]
        public double? XRoll { get; set; }

        /// <summary>
        /// 机身俯仰
        /// </summary>
        [POSColumnName("Pitch", "P")]
        public double? Pitch { get; set; }

        /// <summary>
        /// 横滚翻滚角
        /// </summary>
        [POSColumnName("Roll", "R", "Raw")]
        public double? Roll { get; set; }

        /// <summary>
        /// 偏转角
        /// </summary>
        [POSColumnName("Yaw", "Y")]
        public double? Yaw { get; set; }

        /// <summary>
        /// RTK纬度标准差
        /// </summary>
        [POSColumnName("StdLat", "Stdlat")]
        public double RtkStdLat { get; set; }

        /// <summary>
        /// RTK经度标准差
        /// </summary>
        [POSColumnName("StdLon", "Stdlon")]
        public double RtkStdLon { get; set; }

        /// <summary>
        /// RTK高度标准差
        /// </summary>
        [POSColumnName("StdHgt", "Stdhgt")]
        public double RtkStdHgt { get; set; }

        /// <summary>
        /// RTK水平标准差
        /// </summary>
        public double RtkStdHorizon
        {
            get
            {
                // Horizontal deviation is the square root of the summed squares of the latitude
                // and longitude deviations: 0.03 and 0.04 give 0.05.
                return Math.Sqrt(RtkStdLat * RtkStdLat+ RtkStdLon * RtkStdLon);
            }
        }

        /// <summary>
        /// 飞行器X方向速度
        /// </summary>
        [POSColumnName("XSpeed")]
        public double FlightXSpeed { get; set; }

        /// <summary>
        /// 飞行器Y方向速度
        /// </summary>
        [POSColumnName("YSpeed")]
        public double FlightYSpeed { get; set; }

        /// <summary>
        /// 飞行器Z方向速度
        /// </summary>
        [POSColumnName("ZSpeed")]
        public double FlightZSpeed { get; set; }

        /// <summary>
        /// 机型
        /// </summary>
        [POSColumnName("AircraftType")]
        public string AircraftType { get; set; }

        /// <summary>
        /// 经纬度转换后的X平面坐标
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// 经纬度转换后的Y平面坐标
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// 经纬度转换后的Z坐标
        /// </summary>
        public double Z { get; set; }

        /// <summary>
        /// RTK解算状态
        /// </summary>
        [POSColumnName("Q", "RtkFlag", "ZD_RtkFlag")]
        public int RtkFlag { get; set; }

        public string RtkFlag2
        {
            get
            {
                string rtkSolution = "";
                // Only the codes 0, 16, 34 and 50 have a label; any other flag value yields an
                // empty string.
                switch (RtkFlag)
                {
                    case 0:
                        rtkSolution = "无定位";
                        break;
                    case 16:
                        rtkSolution = "单点解";
                        break;
                    case 34:
                        rtkSolution = "浮点解";
                        break;
                    case 50:
                        rtkSolution = "固定解";
                        break;
                }

                return rtkSolution;
            }
        }

        /// <summary>
        /// 飞行时间
        /// </summary>
        [POSColumnName("Date", "Data", "ZD_Date")]
        public DateTime? Date { get; set; }
        /// <summary>
        /// Time holds only the time of day and pairs with Date through Timestamp.
        /// </summary>
        [POSColumnName("Time", "time", "ZD_Time")]
        public TimeSpan? Time { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        [POSColumnName("Timestamp(ms)")]
        public DateTime? Timestamp
        {
            get
            {
                // Without a Date there is no timestamp, even if Time is set. With a Date but no
                // Time the date alone is returned. Otherwise the time of day is added to the date,
                // so a Date at midnight plus a Time of 10:30:00 gives that day at 10:30.
                if (Date == null)
                {
                    return null;
                }
                else
                {
                    if (Time == null)
                        return Date;

                    return Date + Time;
                }
            }
            set
            {
                // Null clears both parts. Any other value is split into its midnight date and its
                // time of day, so reading Timestamp back returns the same instant.
                if (value == null)
                {
                    Date = null;
                    Time = null;
                    return;
                }

                Date = value.Value.Date;
                Time = value.Value.TimeOfDay;
            }
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        public POSInfo()
        {
            // CreateTime starts at BaseFlightManager.MinDate instead of default(DateTime).
            CreateTime = BaseFlightManager.MinDate;
        }

        public string Debug { get; set; }
        /// <summary>
        /// 是否有IMU数据
        /// </summary>
        public bool HasIMU { get; set; }

        public POSInfo Copy()
        {
            // Member-wise copy of every settable property; Timestamp, Direction2, RtkFlag2 and
            // RtkStdHorizon follow from the copied fields. A property added to POSInfo must also
            // be added here, or copies will lose it.
            return new POSInfo
            {
                Id = Id,
                TransferedId = TransferedId,
                Direction = Direction,
                Group = Group,
                Longitude = Longitude,
                Latitude = Latitude,
                AbsoluteAltitude = AbsoluteAltitude,
                RelativeAltitude = RelativeAltitude,
                Pitch = Pitch,
                Roll = Roll,
                Yaw = Yaw,
                RtkStdLat = RtkStdLat,
                RtkStdLon = RtkStdLon,
                RtkStdHgt = RtkStdHgt,
                FlightXSpeed = FlightXSpeed,
                FlightYSpeed = FlightYSpeed,
                FlightZSpeed = FlightZSpeed,
                X = X,
                Y = Y,
                Z = Z,
                RtkFlag = RtkFlag,
                Date = Date,
                Time = Time,
                CreateTime = CreateTime,
                Debug = Debug,
                HasIMU = HasIMU,
                AircraftType = AircraftType,
                XPitch = XPitch,
                XRoll = XRoll,
                RelativeAltitudeValid = RelativeAltitudeValid
            };
        }

        /// <summary>
        /// 相对高差是否有效
        /// </summary>
        [POSColumnName("RltAltValid")]
        public bool RelativeAltitudeValid { get; set; } = true;

        public override string ToString()
        {
            // Comma-joined summary of id, direction, group, latitude, longitude and absolute
            // altitude; a null coordinate or height prints as an empty field.
            return $"{Id},{Direction},{Group},{Latitude},{Longitude},{AbsoluteAltitude}";
        }
    }

    /// <summary>
    /// Duplicate test over POS records that looks only at latitude and longitude, ignoring id, time
    /// and altitude.
    /// </summary>
    public class POSEqualityComparer : IEqualityComparer<POSInfo>
    {
        public bool Equals(POSInfo x, POSInfo y)
        {
            // Exact equality on the nullable doubles: two records with null latitude and equal
            // longitude count as equal, while coordinates that differ in the last bit do not.
            return x.Latitude == y.Latitude && x.Longitude == y.Longitude;
        }

        public int GetHashCode(POSInfo obj)
        {
            // Scales each coordinate by 10^8 and sums them; if either is null the sum is null and
            // the hash is 0. Equal records share a hash because only the two compared fields feed
            // it.
            double? lat = 1_0000_0000 * obj.Latitude;
            double? lon = 1_0000_0000 * obj.Longitude;
            return (int)(lat + lon).GetValueOrDefault();
        }
    }
}
