/*
 * Moves a POS fix to the position of a chosen camera. Transfer builds a rotation from roll and
 * pitch through GetQuaternion and GetDcmFromQuaternion. It takes a yaw-turned lever-arm offset
 * from GetCameraOffset, tilts it with GetRotateLocationFromDcm, and shifts latitude, longitude and
 * altitude with GeoProjection. Attitude then comes from POSManager.TransferIMU. GaussProjection
 * converts between latitude/longitude and plane x/y against a central meridian chosen by GetCM.
 */
using System;

using SollaDex.Device;

namespace SollaDex.POS
{
    /// <summary>
    /// Quaternion with scalar part W. GetQuaternion produces unit quaternions, which
    /// GetDcmFromQuaternion needs to give a pure rotation.
    /// </summary>
    public struct Q
    {
        public double W { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public override string ToString() => $"W={W}, X={X}, Y={Y}, Z={Z}";
    }

    /// <summary>
    /// Lat and Lon are in degrees wherever GeoProjection reads or writes them.
    /// </summary>
    public struct LatLon
    {
        public double Lat { get; set; }
        public double Lon { get; set; }
        public double Alt { get; set; }

    }

    public struct Euler
    {
        public double Roll { get; set; }
        public double Pitch { get; set; }
        public double Yaw { get; set; }
    }

    public static class PosHelper
    {
        /// <summary>
        /// Sphere radius for GeoProjection. Metre offsets are divided by it to give angles in
        /// radians.
        /// </summary>
        private const double CONSTANTS_RADIUS_OF_EARTH = 6378137.0;     // meters (m)
        public static double Rad2Deg(double rad) => rad * (180.0 / Math.PI);
        public static double Deg2Rad(double deg) => deg * 0.0174532925199433;

        /// <summary>
        /// Builds the 3×3 rotation matrix from q. Diagonal terms such as a+e−h−j equal a proper
        /// rotation only when W²+X²+Y²+Z² = 1. Example: W=1 with X=Y=Z=0 gives the identity matrix.
        /// </summary>
        public static double[,] GetDcmFromQuaternion(Q q)
        {
            var dcm = new double[3, 3];
            var q0 = q.W;
            var q1 = q.X;
            var q2 = q.Y;
            var q3 = q.Z;
            var a = q0 * q0;
            var b = q0 * q1;
            var c = q0 * q2;
            var d = q0 * q3;
            var e = q1 * q1;
            var f = q1 * q2;
            var g = q1 * q3;
            var h = q2 * q2;
            var i = q2 * q3;
            var j = q3 * q3;

            dcm[0, 0] = a + e - h - j;
            dcm[0, 1] = 2 * (f - d);
            dcm[0, 2] = 2 * (c + g);

            dcm[1, 0] = 2 * (f + d);
            dcm[1, 1] = a - e + h - j;
            dcm[1, 2] = 2 * (i - b);

            dcm[2, 0] = 2 * (g - c);
            dcm[2, 1] = 2 * (i + b);
            dcm[2, 2] = a - e - h + j;
            return dcm;
        }

        /// <summary>
        /// Converts roll, pitch and yaw in degrees to a quaternion in yaw-then-pitch-then-roll
        /// (Z-Y-X) order from half-angle sines and cosines. All three at zero give W=1, X=Y=Z=0.
        /// </summary>
        public static Q GetQuaternion(double roll, double pitch, double yaw)
        {
            var phi = Deg2Rad(roll);
            var theta = Deg2Rad(pitch);
            var psi = Deg2Rad(yaw);
            var q0 = Math.Cos(psi * 0.5);
            var q1 = Math.Sin(psi * 0.5);
            var q2 = Math.Cos(theta * 0.5);
            var q3 = Math.Sin(theta * 0.5);
            var q4 = Math.Cos(phi * 0.5);
            var q5 = Math.Sin(phi * 0.5);
            return new Q()
            {
                W = q0 * q2 * q4 + q1 * q3 * q5,
                X = q0 * q2 * q5 - q1 * q3 * q4,
                Y = q1 * q2 * q5 + q0 * q3 * q4,
                Z = q1 * q2 * q4 - q0 * q3 * q5
            };
        }

        /// <summary>
        /// Multiplies the matrix by the vector, row by row. location must have at least three
        /// entries.
        /// </summary>
        public static double[] GetRotateLocationFromDcm(double[,] dcm, double[] location)
        {
            double[] ret = new double[3];
            for (int i = 0; i < 3; i++)
            {
                double l = 0.0;
                for (int j = 0; j < 3; j++)
                {
                    l += dcm[i, j] * location[j];
                }
                ret[i] = l;
            }
            return ret;
        }
        /// <summary>
        /// Moves latLon by a local offset {north, east, down} in metres. It uses an inverse
        /// azimuthal equidistant projection on a sphere: c is the angular distance, and the atan2
        /// gives the change in longitude. Example: at 0°,0° an offset {0, 1000, 0} gives c ≈
        /// 1.568e−4 rad and a longitude of ≈ 0.00898°, with latitude unchanged.
        /// </summary>
        public static LatLon GeoProjection(LatLon latLon, double[] posLocation)
        {
            LatLon location = new LatLon();
            double lat = Deg2Rad(latLon.Lat);
            double lon = Deg2Rad(latLon.Lon);
            // The third component is subtracted, so a positive value lowers the altitude.
            double alt = latLon.Alt - posLocation[2];
            double x = posLocation[0] / CONSTANTS_RADIUS_OF_EARTH;
            double y = posLocation[1] / CONSTANTS_RADIUS_OF_EARTH;
            double c = Math.Sqrt(x * x + y * y);
            // Both formulas divide by c. A zero horizontal offset therefore keeps the original
            // latitude and longitude, and only the altitude changes.
            if (Math.Abs(c) > 0)
            {
                double sin_c = Math.Sin(c);
                double cos_c = Math.Cos(c);
                double sin_lat0 = Math.Sin(lat);
                double cos_lat0 = Math.Cos(lat);

                double lat_sphere = Math.Asin(cos_c * sin_lat0 + (x * sin_c * cos_lat0) / c);
                double lon_sphere = (lon + Math.Atan2(y * sin_c, c * cos_lat0 * cos_c - x * sin_lat0 * sin_c));

                location.Lat = Rad2Deg(lat_sphere);
                location.Lon = Rad2Deg(lon_sphere);
                location.Alt = alt;

            }
            else
            {
                location.Lat = latLon.Lat;
                location.Lon = latLon.Lon;
                location.Alt = alt;
            }
            return location;
        }

        /// <summary>
        /// Returns {dx, dy, z} in GeoProjection's north-first layout, already turned by the yaw. Side
        /// cameras take the front gimbal's arm angle rotated by 180, 0, +90 or −90 degrees.
        /// </summary>
        private static double[] GetCameraOffset(SupportDevice device, CameraDirection direction, POSInfo pos)
        {
            // Down uses the CameraToPOS arm of the selected drone. The four side cameras share the
            // device's FrontToDown arm.
            var posEulerOffset = device.SelectedDrone.CameraToPOS;
            var gimbalFrontEulerOffseat = device.FrontToDown;
            double dx, dy;
            switch (direction)
            {
                case CameraDirection.Front:
                    {
                        // pos.Yaw is non-null because Transfer returns before calling here when it
                        // is null. Example: yaw 0, X=0, Y=−1 gives an arm angle of atan2(0, 1) = 0
                        // and myRz 180, so dx = −HDistance and dy ≈ 0. The same inputs in Back
                        // give dx = +HDistance.
                        var myRz = pos.Yaw.Value - ((Math.Atan2(gimbalFrontEulerOffseat.X, -gimbalFrontEulerOffseat.Y) / Math.PI) * 180) + 180;
                        dx = gimbalFrontEulerOffseat.HDistance * Math.Cos(Deg2Rad(myRz));
                        dy = gimbalFrontEulerOffseat.HDistance * Math.Sin(Deg2Rad(myRz));
                    }
                    break;
                case CameraDirection.Back:
                    {
                        var myRz = pos.Yaw.Value - ((Math.Atan2(gimbalFrontEulerOffseat.X, -gimbalFrontEulerOffseat.Y) / Math.PI) * 180);
                        dx = gimbalFrontEulerOffseat.HDistance * Math.Cos(Deg2Rad(myRz));
                        dy = gimbalFrontEulerOffseat.HDistance * Math.Sin(Deg2Rad(myRz));
                    }
                    break;
                case CameraDirection.Left:
                    {
                        var myRz = pos.Yaw.Value - ((Math.Atan2(gimbalFrontEulerOffseat.X, -gimbalFrontEulerOffseat.Y) / Math.PI) * 180) + 90;
                        dx = gimbalFrontEulerOffseat.HDistance * Math.Cos(Deg2Rad(myRz));
                        dy = gimbalFrontEulerOffseat.HDistance * Math.Sin(Deg2Rad(myRz));
                    }
                    break;
                case CameraDirection.Right:
                    {
                        var myRz = pos.Yaw.Value - ((Math.Atan2(gimbalFrontEulerOffseat.X, -gimbalFrontEulerOffseat.Y) / Math.PI) * 180) - 90;
                        dx = gimbalFrontEulerOffseat.HDistance * Math.Cos(Deg2Rad(myRz));
                        dy = gimbalFrontEulerOffseat.HDistance * Math.Sin(Deg2Rad(myRz));
                    }
                    break;
                case CameraDirection.Down:
                    {
                        var myRz = pos.Yaw.Value - posEulerOffset.HAngle;
                        dx = posEulerOffset.HDistance * Math.Cos(Deg2Rad(myRz));
                        dy = posEulerOffset.HDistance * Math.Sin(Deg2Rad(myRz));
                    }
                    break;
                default:
                    // Any other direction, such as None, takes the offset straight from pos.X and
                    // pos.Y without turning it by yaw.
                    dx = pos.X;
                    dy = pos.Y;
                    break;
            }
            //返回摄像头的偏移值，需要转为正值。
            return new double[] { dx, dy, Math.Abs(posEulerOffset.Z) + Math.Abs(gimbalFrontEulerOffseat.Z) };
        }

        public static POSInfo Transfer(POSInfo pos, SupportDevice device, CameraDirection direction)
        {
            // Works on a copy so the input record is left unchanged. If latitude, longitude or yaw
            // is missing, that copy is returned as is.
            POSInfo ret = pos.Copy();

            //检查是否有效
            if (pos.Longitude == null || pos.Latitude == null || pos.Yaw == null)
                return ret;

            // Only roll and pitch enter the rotation, with yaw fixed at 0. GetCameraOffset has
            // already turned the offset by yaw, and adding yaw here would turn it twice.
            double[,] dcm = GetDcmFromQuaternion(GetQuaternion(pos.Roll ?? 0, pos.Pitch ?? 0, 0));
            //获取POS坐标
            var posLatLon = new LatLon()
            {
                Alt = pos.AbsoluteAltitude.Value,
                Lat = pos.Latitude.Value,
                Lon = pos.Longitude.Value,
            };

            // posLatLon above needs AbsoluteAltitude whenever latitude and longitude are set,
            // since .Value throws InvalidOperationException on null. For a direction not listed
            // below, the offset stays {0,0,0}, so GeoProjection returns the POS position itself.
            var offset = new double[3];
            //计算目标点的位置偏移
            switch (direction)
            {
                // Each listed direction runs the same steps; only GetCameraOffset tells them
                // apart.
                case CameraDirection.Front:
                    {
                        var posOffsetLocation = GetCameraOffset(device, direction, pos);
                        offset = GetRotateLocationFromDcm(dcm, posOffsetLocation);
                    }
                    break;
                case CameraDirection.Back:
                    {
                        var posOffsetLocation = GetCameraOffset(device, direction, pos);
                        offset = GetRotateLocationFromDcm(dcm, posOffsetLocation);
                    }
                    break;
                case CameraDirection.Left:
                    {
                        var posOffsetLocation = GetCameraOffset(device, direction, pos);
                        offset = GetRotateLocationFromDcm(dcm, posOffsetLocation);
                    }
                    break;
                case CameraDirection.Right:
                    {
                        var posOffsetLocation = GetCameraOffset(device, direction, pos);
                        offset = GetRotateLocationFromDcm(dcm, posOffsetLocation);
                    }
                    break;
                case CameraDirection.Down:
                    {
                        var posOffsetLocation = GetCameraOffset(device, direction, pos);
                        offset = GetRotateLocationFromDcm(dcm, posOffsetLocation);
                    }
                    break;
            }

            //平移目标点坐标
            var translateLatLon = GeoProjection(posLatLon, offset);
            ret.Latitude = translateLatLon.Lat;
            ret.Longitude = translateLatLon.Lon;
            ret.AbsoluteAltitude = translateLatLon.Alt;

            // A negative altitude after the shift is clamped to 0. RelativeAltitude comes
            // unchanged from the copy and is clamped the same way.
            if(ret.AbsoluteAltitude < 0)
            {
                ret.AbsoluteAltitude = 0;
            }    

            if(ret.RelativeAltitude < 0)
            {
                ret.RelativeAltitude = 0;
            }

            // A POS at exactly 0,0 keeps 0,0 instead of the shifted coordinates, while the
            // altitude still comes from the shift.
            if (pos.Latitude == 0 && pos.Longitude == 0)
            {
                ret.Latitude = 0;
                ret.Longitude = 0;
            }
                

            //计算IMU偏移
            POSManager.TransferIMU(pos, direction, device.SelectedDrone.DownCameraPitch, out double? pitch, out double? roll, out double? yaw, device.Model);
            // The copy's attitude is replaced by the nullable outputs of TransferIMU.
            ret.Pitch = pitch;
            ret.Roll = roll;
            ret.Yaw = yaw;
            return ret;
        }
    }

    /// <summary>
    /// Forward and inverse Gauss projection by series expansion. x is the northing from the
    /// meridian arc. y is the easting, with a 500000 false easting and no zone prefix.
    /// </summary>
    public class GaussProjection
    {
        private static double sin45 = Math.Sin(Math.PI / 4);
        private const double c = 6399593.6258;
        /// <summary>
        /// Second eccentricity^2=(a^2-b^2)/b^2...
        /// </summary>
        private const double E1 = 0.00673949674227;
        /// <summary>
        /// First eccentricity^2=(a^2-b^2)/a^2...
        /// </summary>
        private const double E = 0.0066943799013;
        /// <summary>
        /// 椭球长半轴.
        /// </summary>
        private const double a = 6378137;
        /// <summary>
        /// 一度子午线弧长
        /// </summary>
        private const double a0 = 111132.9525494;
        private const double a2 = -16038.5084;
        private const double a4 = 16.8326;
        private const double a6 = -0.02198;
        private const double a8 = 0.000030;
        private const double q0 = 0.000000157048761142065;
        private const double q2 = 0.0025262508558867;
        private const double q4 = -0.0000149236215362;
        private const double q6 = 0.0000001207696828;
        private const double q8 = -0.0000000010757667;
        private const double p0 = 57.29577951308232087684;//180/π

        private const double pi = 3.14159265358979323846;
        /// <summary>
        /// Holds the longitude difference scaled by cos(latitude), in radians. It is static, so it
        /// keeps the value from the most recent Projection call; only Projection reads it, right
        /// after setting it.
        /// </summary>
        private static double p;
        /// <summary>
        /// 高斯投影
        /// </summary>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static void Projection(double lat, double lng, out double x, out double y)
        {

            // Picks the 3-degree zone meridian for lng and projects against it.
            double L0 = GetCM(lng);
            Projection(lat, lng, L0, out x, out y);
        }
        public static void Projection(double lat, double lng, double L0, out double x, out double y)
        {
            // l is radians per degree. lat stays in degrees in the a0 term, since a0 is the arc
            // length of one degree.
            double l = 2 * pi / 360;//弧度

            double tan_B = Math.Tan(lat * l);
            double N;
            double t;
            double k;

            double e2 = E1 * Math.Cos(lat * l) * Math.Cos(lat * l);
            t = 1 + e2;
            N = c / Math.Sqrt(t);

            // k is the longitude distance from the central meridian in degrees; dividing by p0
            // turns it into radians.
            k = lng - L0;
            p = Math.Cos(lat * l) * k / p0;

            // At k = 0, p is 0 and the series term drops out, so X is the meridian arc alone.
            double X = a0 * lat + a2 * Math.Sin(2 * lat * l) + a4 * Math.Sin(4 * lat * l) +
                        a6 * Math.Sin(6 * lat * l) + a8 * Math.Sin(8 * lat * l) +
                        tan_B * N * (1 + (5 - tan_B * tan_B + (9 + 4 * e2) * e2 + (61 + (tan_B * tan_B - 58) * tan_B * tan_B + (9 - 11 * tan_B * tan_B) * 30 * e2 + (1385 + (-3111 + (543 - tan_B * tan_B) * tan_B * tan_B) * tan_B * tan_B) * p * p / 56) * p * p / 30) * p * p / 12) * p * p / 2;
            // At k = 0, Y is exactly 500000. Points west of the meridian fall below 500000 but
            // stay positive.
            double Y = 500000 + N * (1 + (1 - tan_B * tan_B + e2 + (5 + tan_B * tan_B * (tan_B * tan_B - 18 - 58 * e2) + 14 * e2 + (61 + (-479 + (179 - tan_B * tan_B) * tan_B * tan_B) * tan_B * tan_B) * p * p / 42) * p * p / 20) * p * p / 6) * p;
            x = X;
            y = Y;
        }
        /// <summary>
        /// 反投影
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="L0"></param>
        /// <param name="lat"></param>
        /// <param name="lng"></param>
        public static void InverseProjection(double x, double y, double L0, out double lat, out double lng)
        {

            double l = 2 * pi / 360;
            double f1, B, tan_B, N, tempX, e2,t;
            double x4, y6, w;
            // x4 scales x by q0 into an angle. f1 is the footpoint latitude in radians, from a
            // series in powers of sin²(x4).
            x4 = x * q0;
            f1 = x4 + Math.Sin(2 * x4) * (q2 + Math.Sin(x4) * Math.Sin(x4) * (q4 + Math.Sin(x4) * Math.Sin(x4) * (q6 + q8 * Math.Sin(x4) * Math.Sin(x4))));
            // Removes the 500000 false easting added by Projection. w is the remaining easting
            // divided by N at the footpoint.
            tempX = y - 500000;
            tan_B = Math.Tan(f1);
            e2 = E1 * Math.Cos(f1) * Math.Cos(f1);
            t = 1 + e2;
            N = c / Math.Sqrt(t);
            w = tempX / N;

            // At y = 500000, w is 0, so lat is simply f1 converted to degrees.
            lat = f1 / l + p0 * tan_B * (-t + (5 + 3 * tan_B * tan_B * (1 + (-2 - 3 * e2) * e2) + 3 * e2 * (2 - e2) + (-(61 + 45 * tan_B * tan_B * (2 + tan_B * tan_B) + (107 + (-162 - 45 * tan_B * tan_B) * tan_B * tan_B) * e2) + (1385 + (3633 + (4095 + 1575 * tan_B * tan_B) * tan_B * tan_B) * tan_B * tan_B) * w * w / 56) * w * w / 30) * w * w / 12) * w * w / 2;
            // y6 is the longitude difference in degrees. It is zero when y = 500000 and is added
            // to L0 to give lng.
            y6 = p0 * w / Math.Cos(f1) * (1 + (-(1 + 2 * tan_B * tan_B + e2) + (5 + 4 * tan_B * tan_B * (7 + 6 * tan_B * tan_B) + 2 * e2 * (3 + 4 * tan_B * tan_B) - (61 + (662 + (1320 + 720 * tan_B * tan_B) * tan_B * tan_B) * tan_B * tan_B) * w * w / 42) * w * w / 20) * w * w / 6);
            lng = L0 + y6;
        }
        /// <summary>
        /// 获取中央子午线经度
        /// </summary>
        /// <param name="lng">WGS84经度</param>
        /// <returns>返回3度带中央子午线经度</returns>
        public static int GetCM(double lng)
        {
            // Defaults to 3-degree zones.
            return GetCM(lng, 3);
        }

        /// <summary>
        /// die 3 rounds lng/3 to the nearest integer and multiplies by 3; any other die uses
        /// 6-degree zones. Example: lng 119 gives (int)(39.67+0.5) = 40, so 120 for 3-degree zones.
        /// For 6-degree zones it gives (int)(122/6+0.5) = 20, so 6×20−3 = 117.
        /// </summary>
        public static int GetCM(double lng, int die)
        {
            if (die == 3)
            {
                return ((int)(lng / 3 + 0.5)) * 3;
            }
            else
            {
                int NO = (int)((lng + 3) / 6 + 0.5);
                return 6 * NO - 3;
            }
        }

    }
}
