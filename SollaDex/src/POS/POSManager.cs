/*
 * Converts drone POS records (position, altitude and attitude taken at the aircraft) into
 * per-camera records for a multi-camera rig, and writes POS lists to text files in several column
 * layouts. Transfer(pos, direction, device) picks a path from the device and drone: an unchanged
 * copy, the X-Port variant, PosHelper.Transfer, or the general overload. Both geometric variants
 * project latitude/longitude to Gauss plane coordinates, shift the point by a lever arm rotated by
 * yaw, adjust the altitudes from pitch and roll, clamp negatives, and project back. The general
 * overload also rotates the attitude through quaternions in TransferIMU. CalculateIMU derives
 * headings from consecutive positions, and the Save methods serialize lists into files.
 */
using RoutePlanningLib;
using SollaDex.Device;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SollaDex.POS
{
    /// <summary>
    /// POS 处理
    /// </summary>
    public class POSManager
    {
        /// <summary>
        /// 外参转换
        /// </summary>
        /// <param name="pos">待转换POS</param>
        /// <param name="direction">待转换POS图片朝向</param>
        /// <param name="device">设备信息</param>
        /// <returns></returns>
        public static POSInfo Transfer(POSInfo pos, CameraDirection direction, SupportDevice device)
        {
            // Devices whose drone name contains "AheadX", and the TTA202S model, get an unchanged
            // copy; this test runs first, so it wins over every branch below.
            if (device.SelectedDrone.Name.Contains("AheadX") || device.Model == DeviceModel.TTA202S)
            {
                return NoTransfer(pos, device);
            }
            // X-Port models go to TransferXPort only on the two listed drones; on any other drone
            // they fall through, e.g. SHARE100MPRO on another drone reaches the Mivalia check and,
            // on that line, goes to PosHelper.
            if (device.Model == DeviceModel.SHARE6100X_PORT || device.Model == DeviceModel.SHARE100MPRO)
            {
                if (device.SelectedDrone.Model == DroneModel.DJIM300 || device.SelectedDrone.Model == DroneModel.DJIM210单云台)
                {
                    // device.Orientation is looked up by the image direction, here and in the
                    // general call below.
                    return TransferXPort(pos, direction, device.Orientation[direction], device.SelectedDrone.CameraToPOS, device.FrontToDown, device.SelectedDrone.DownCameraPitch, device.Model);
                }
            }
            // On the Mivalia version line these models, and an unset model (default(DeviceModel)),
            // go to PosHelper.Transfer instead of the general formula below.
            if (Config.VersionLine == "Mivalia")
            {
                if (device.Model == DeviceModel.QX1PRO || device.Model == DeviceModel.SHARE100MPRO || device.Model == DeviceModel.QX_20PRO
                    || device.Model == DeviceModel.QX_30PRO || device.Model == DeviceModel.QX_6100PRO || device.Model == DeviceModel.QX_100MPRO
                    || device.Model == default(DeviceModel))
                {
                    return PosHelper.Transfer(pos, device, direction);
                }
            }
            // The general overload also recomputes attitude; the orientation is cast to uint to
            // match its parameter.
            var transferPos = Transfer(pos, direction, (uint)device.Orientation[direction], device.SelectedDrone.CameraToPOS, device.FrontToDown, device.SelectedDrone.DownCameraPitch,device.Model);
            return transferPos;
        }

        /// <summary>
        /// Returns pos.Copy() with position, altitude and attitude left as they were.
        /// </summary>
        public static POSInfo NoTransfer(POSInfo pos, SupportDevice device)
        {
            POSInfo newPOS = pos.Copy();
            string droneName = device.SelectedDrone.Name;
            return newPOS;
        }

        #region 供X-Port平台使用
        /// <summary>
        /// 外参转换(X-Port平台使用)
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="direction"></param>
        /// <param name="orientation"></param>
        /// <param name="downToPos"></param>
        /// <param name="frontToDown"></param>
        /// <param name="pitchOffset"></param>
        /// <param name="Model"></param>
        /// <returns></returns>      
        public static POSInfo TransferXPort(POSInfo pos, CameraDirection direction, uint orientation, Position3D downToPos, Position3D frontToDown, double pitchOffset,DeviceModel Model)
        {
            // Position and altitude follow the same per-direction steps as the general Transfer,
            // but Pitch, Roll and Yaw stay as copied from pos.
            POSInfo newPOS = pos.Copy();

            // Without longitude, latitude and yaw there is nothing to project or rotate, so the
            // plain copy is returned; missing pitch or roll count as 0 below.
            if ((pos.Longitude == null) || (pos.Latitude == null) || (pos.Yaw == null))
                return newPOS;

            // The central meridian comes from the input longitude and is reused for the inverse
            // projection, so both directions use the same zone.
            int cm = GaussProjection.GetCM(pos.Longitude.Value);
            double tranX, tranY;
            // Projection takes latitude then longitude and yields the plane coordinates
            // tranX/tranY that the lever-arm offsets are added to.
            GaussProjection.Projection(pos.Latitude.Value, pos.Longitude.Value,  cm, out tranX, out tranY);
            double? angle;
            double newX, newY;
            switch (direction)
            {
                case CameraDirection.Front:
                    {
                        // Heading of the front arm: yaw minus the arm's bearing (Atan2 of X over
                        // -Y, in degrees) plus 180. E.g. yaw 30 with X 0, Y -1 gives Atan2(0,1)=0
                        // and angle 210; with HDistance 1 the point moves by (cos210, sin210) ≈
                        // (-0.866, -0.5).
                        angle = pos.Yaw.Value - Math.Atan2(frontToDown.X, -frontToDown.Y) / Math.PI * 180.0 + 180;
                        newX = tranX + frontToDown.HDistance * Cos(angle.Value);
                        newY = tranY + frontToDown.HDistance * Sin(angle.Value);

                        // Vertical offset of the down camera from the POS reference: its
                        // horizontal arm times sin(pitch) plus its Z arm tilted by pitch and roll;
                        // in level flight this is just downToPos.Z.
                        var offset_Height = downToPos.HDistance * Sin(pos.Pitch.GetValueOrDefault()) + downToPos.Z * Cos(pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                        //高差
                        var dAlt = Math.Sqrt(Math.Pow(frontToDown.HDistance, 2) + Math.Pow(frontToDown.Z, 2)) * Cos(45-pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                        // Net height change for the front camera: the down-camera offset minus the
                        // front arm length projected by cos(45 - pitch)·cos(roll). E.g.
                        // downToPos.Z 0.1, front HDistance 0.3 and Z 0.4 (length 0.5), level
                        // flight: 0.1 - 0.5·0.7071 ≈ -0.254.
                        dAlt = offset_Height - dAlt;
                        // Both altitudes get the same delta; a null altitude stays null because
                        // nullable addition yields null.
                        newPOS.AbsoluteAltitude += dAlt;
                        newPOS.RelativeAltitude += dAlt;

                        break;
                    }
                case CameraDirection.Back:
                    {
                        // The back camera uses the same arm bearing without the added 180, and
                        // cos(45 + pitch), so pitch moves its height term in the opposite sense to
                        // the front case.
                        angle = pos.Yaw.Value - Math.Atan2(frontToDown.X, -frontToDown.Y) / Math.PI * 180.0;
                        newX = tranX + frontToDown.HDistance * Cos(angle.Value);
                        newY = tranY + frontToDown.HDistance * Sin(angle.Value);

                        var offset_Height = downToPos.HDistance * Sin(pos.Pitch.GetValueOrDefault()) + downToPos.Z * Cos(pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                        var dAlt = Math.Sqrt(Math.Pow(frontToDown.HDistance, 2) + Math.Pow(frontToDown.Z, 2)) * Cos(45 + pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                        dAlt = offset_Height - dAlt;
                        newPOS.AbsoluteAltitude += dAlt;
                        newPOS.RelativeAltitude += dAlt;

                        break;
                    }
                case CameraDirection.Left:
                    {
                        // Left and right turn the arm bearing by +90 and -90 degrees and tilt the
                        // height term by roll (45 - roll and 45 + roll) instead of by pitch.
                        angle = pos.Yaw.Value - Math.Atan2(frontToDown.X, -frontToDown.Y) / Math.PI * 180.0 + 90.0;
                        newX = tranX + frontToDown.HDistance * Cos(angle.Value);
                        newY = tranY + frontToDown.HDistance * Sin(angle.Value);

                        var offset_Height = downToPos.HDistance * Sin(pos.Pitch.GetValueOrDefault()) + downToPos.Z * Cos(pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                        var dAlt = Math.Sqrt(Math.Pow(frontToDown.HDistance, 2) + Math.Pow(frontToDown.Z, 2)) * Cos(pos.Pitch.GetValueOrDefault()) * Cos(45 - pos.Roll.GetValueOrDefault());
                        dAlt = offset_Height - dAlt;
                        newPOS.AbsoluteAltitude += dAlt;
                        newPOS.RelativeAltitude += dAlt;

                        break;
                    }
                case CameraDirection.Right:
                    {
                        angle = pos.Yaw.Value - Math.Atan2(frontToDown.X, -frontToDown.Y) / Math.PI * 180.0 - 90.0;
                        newX = tranX + frontToDown.HDistance * Cos(angle.Value);
                        newY = tranY + frontToDown.HDistance * Sin(angle.Value);

                        var offset_Height = downToPos.HDistance * Sin(pos.Pitch.GetValueOrDefault()) + downToPos.Z * Cos(pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                        var dAlt = Math.Sqrt(Math.Pow(frontToDown.HDistance, 2) + Math.Pow(frontToDown.Z, 2)) * Cos(pos.Pitch.GetValueOrDefault()) * Cos(45 + pos.Roll.GetValueOrDefault());
                        dAlt = offset_Height - dAlt;
                        newPOS.AbsoluteAltitude += dAlt;
                        newPOS.RelativeAltitude += dAlt;

                        break;
                    }
                case CameraDirection.Down:
                    {

                        // For the down camera only its own lever arm applies; there is no
                        // 45-degree term.
                        var offset_Height = downToPos.HDistance * Sin(pos.Pitch.GetValueOrDefault()) + downToPos.Z * Cos(pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                        var dAlt = offset_Height;

                        newPOS.AbsoluteAltitude = pos.AbsoluteAltitude + dAlt;
                        newPOS.RelativeAltitude = pos.RelativeAltitude + dAlt;
                        // The down arm's bearing is its HAngle subtracted from yaw, not the Atan2
                        // bearing used for the oblique cameras.
                        angle = pos.Yaw.Value - downToPos.HAngle;
                        newX = tranX + downToPos.HDistance * Cos(angle.Value);
                        newY = tranY + downToPos.HDistance * Sin(angle.Value);
                        break;
                    }

                // Any CameraDirection other than the five handled throws, so the caller receives
                // no result for it.
                default:
                    newPOS.X = tranX;
                    newPOS.Y = tranY;
                    newPOS.Longitude = pos.Longitude;
                    newPOS.Latitude = pos.Latitude;
                    throw new Exception("invalid camera direction");
            }

            // Altitudes pushed below zero by the offset are clamped to 0; e.g. relative altitude
            // 0.2 with dAlt -0.254 becomes 0 rather than -0.054.
            if(newPOS.AbsoluteAltitude < 0)
            {
                newPOS.AbsoluteAltitude = 0;
            }
            
            if(newPOS.RelativeAltitude < 0)
            {
                newPOS.RelativeAltitude = 0;
            }

            double tranX1, tranY1;
            // The inverse projection's first output is latitude and its second longitude (received
            // as tranY1, tranX1), matching the lat-then-lon order of Projection.
            GaussProjection.InverseProjection(newX, newY, cm, out tranY1, out tranX1);
            newPOS.X = newX;
            newPOS.Y = newY;
            newPOS.Longitude = tranX1;
            newPOS.Latitude = tranY1;

            // An input at exactly 0,0 stays at 0,0 instead of being replaced by the shifted,
            // inverse-projected point.
            if (pos.Latitude == 0 && pos.Longitude == 0)
            {
                newPOS.Latitude = 0;
                newPOS.Longitude = 0;
            }

            return newPOS;
        }
        #endregion

        /// <summary>
        /// 外参转换
        /// </summary>
        /// <param name="pos">待转换POS</param>
        /// <param name="direction">待转换POS图片朝向</param>
        /// <param name="orientation">一次方位标</param>
        /// <param name="downToPos">PS到向下摄像头的前右下距离</param>
        /// <param name="frontToDown">向下摄像头到向前摄像头的前右下距离</param>
        /// <param name="pitchOffset">二次方位标【0～360】</param>
        public static POSInfo Transfer(POSInfo pos, CameraDirection direction, uint orientation, Position3D downToPos, Position3D frontToDown, double pitchOffset,DeviceModel Model)
        {
            // Position and altitude follow the same per-direction steps as TransferXPort; the
            // difference is the attitude rewrite at the end through TransferIMU.
            POSInfo newPOS = pos.Copy();

            if ((pos.Longitude == null) || (pos.Latitude == null) || (pos.Yaw == null))
                return newPOS;
            
            int cm = GaussProjection.GetCM(pos.Longitude.Value);
            double tranX, tranY;
            GaussProjection.Projection(pos.Latitude.Value, pos.Longitude.Value, cm, out tranX, out tranY);
            double? angle;
            double newX, newY;
            // Every handled case sets newX and newY before leaving the switch, because the inverse
            // projection after it needs both.
            switch (direction)
            {
                case CameraDirection.Front:
                    {
                        angle = pos.Yaw.Value - Math.Atan2(frontToDown.X, -frontToDown.Y) / Math.PI * 180.0 + 180;
                        newX = tranX + frontToDown.HDistance * Cos(angle.Value);
                        newY = tranY + frontToDown.HDistance * Sin(angle.Value);

                        var offset_Height = downToPos.HDistance * Sin(pos.Pitch.GetValueOrDefault()) + downToPos.Z * Cos(pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                       //高差
                        var dAlt = Math.Sqrt(Math.Pow(frontToDown.HDistance, 2) + Math.Pow(frontToDown.Z, 2)) * Cos(45 - pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                        dAlt = offset_Height - dAlt;

                        newPOS.AbsoluteAltitude += dAlt;
                        newPOS.RelativeAltitude += dAlt;
                        
                        break;
                    }
                case CameraDirection.Back:
                    {
                        angle = pos.Yaw.Value - Math.Atan2(frontToDown.X, -frontToDown.Y) / Math.PI * 180.0;
                        newX = tranX + frontToDown.HDistance * Cos(angle.Value);
                        newY = tranY + frontToDown.HDistance * Sin(angle.Value);

                        var offset_Height = downToPos.HDistance * Sin(pos.Pitch.GetValueOrDefault()) + downToPos.Z * Cos(pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());

                        var dAlt = Math.Sqrt(Math.Pow(frontToDown.HDistance, 2) + Math.Pow(frontToDown.Z, 2)) * Cos(45 + pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                        dAlt = offset_Height - dAlt;

                        newPOS.AbsoluteAltitude += dAlt;
                        newPOS.RelativeAltitude += dAlt;
                        break;
                    }
                case CameraDirection.Left:
                    {
                        angle = pos.Yaw.Value - Math.Atan2(frontToDown.X, -frontToDown.Y) / Math.PI * 180.0 + 90.0;
                        newX = tranX + frontToDown.HDistance * Cos(angle.Value);
                        newY = tranY + frontToDown.HDistance * Sin(angle.Value);

                        var offset_Height = downToPos.HDistance * Sin(pos.Pitch.GetValueOrDefault()) + downToPos.Z * Cos(pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());

                        var dAlt = Math.Sqrt(Math.Pow(frontToDown.HDistance, 2) + Math.Pow(frontToDown.Z, 2)) * Cos(pos.Pitch.GetValueOrDefault()) * Cos(45 - pos.Roll.GetValueOrDefault());
                        dAlt = offset_Height - dAlt;

                        newPOS.AbsoluteAltitude += dAlt;
                        newPOS.RelativeAltitude += dAlt;
                        break;
                    }
                case CameraDirection.Right:
                    {
                        angle = pos.Yaw.Value - Math.Atan2(frontToDown.X, -frontToDown.Y) / Math.PI * 180.0 - 90.0;
                        newX = tranX + frontToDown.HDistance * Cos(angle.Value);
                        newY = tranY + frontToDown.HDistance * Sin(angle.Value);

                        var offset_Height = downToPos.HDistance * Sin(pos.Pitch.GetValueOrDefault()) + downToPos.Z * Cos(pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());

                        var dAlt = Math.Sqrt(Math.Pow(frontToDown.HDistance, 2) + Math.Pow(frontToDown.Z, 2)) * Cos(pos.Pitch.GetValueOrDefault()) * Cos(45 + pos.Roll.GetValueOrDefault());
                        dAlt = offset_Height - dAlt;
                        newPOS.AbsoluteAltitude += dAlt;
                        newPOS.RelativeAltitude += dAlt;

                        break;
                    }
                case CameraDirection.Down:
                    {
                        var offset_Height = downToPos.HDistance * Sin(pos.Pitch.GetValueOrDefault()) + downToPos.Z * Cos(pos.Pitch.GetValueOrDefault()) * Cos(pos.Roll.GetValueOrDefault());
                        var dAlt = offset_Height;

                        newPOS.AbsoluteAltitude = pos.AbsoluteAltitude + dAlt;
                        newPOS.RelativeAltitude = pos.RelativeAltitude + dAlt;
                        // The down camera shifts by downToPos itself, while the four oblique cases
                        // shift by frontToDown.
                        angle = pos.Yaw.Value - downToPos.HAngle;
                        newX = tranX + downToPos.HDistance * Cos(angle.Value);
                        newY = tranY + downToPos.HDistance * Sin(angle.Value);
                        break;
                    }

                default:
                    newPOS.X = tranX;
                    newPOS.Y = tranY;
                    newPOS.Longitude = pos.Longitude;
                    newPOS.Latitude = pos.Latitude;
                    throw new Exception("invalid camera direction");
            }

            if (newPOS.AbsoluteAltitude < 0)
            {
                newPOS.AbsoluteAltitude = 0;
            }
            
            if (newPOS.RelativeAltitude < 0)
            {
                newPOS.RelativeAltitude = 0;
            }

            double tranX1, tranY1;
            GaussProjection.InverseProjection(newX, newY, cm, out tranY1, out tranX1);
            newPOS.X = newX;
            newPOS.Y = newY;
            newPOS.Longitude = tranX1;
            newPOS.Latitude = tranY1;

            if(pos.Latitude == 0 && pos.Longitude == 0)
            {
                newPOS.Latitude = 0;
                newPOS.Longitude = 0;
            }
            double? tranPitch, tranRoll, tranYaw;
            // Attitude is computed from the original pos, not from newPOS, and overwrites the
            // copied Pitch, Roll and Yaw; pitchOffset is added to pitch inside TransferIMU and
            // Model selects the mounting roll.
            TransferIMU(pos, direction, pitchOffset, out tranPitch, out tranRoll, out tranYaw, Model);
            newPOS.Pitch = tranPitch;
            newPOS.Roll = tranRoll;
            newPOS.Yaw = tranYaw;
            return newPOS;
        }

        /// <summary>
        /// POS姿态信息转换
        /// </summary>
        /// <param name="pos">拍摄点POS信息</param>
        /// <param name="direction">拍摄点图片朝向</param>
        /// <param name="pitchOffset">二次方位标</param>
        /// <param name="pitch">输出姿态信息 Pitch</param>
        /// <param name="roll">输出姿态信息 Roll</param>
        /// <param name="yaw">输出姿态信息 Yaw</param>
        public static void TransferIMU(POSInfo pos, CameraDirection direction, double pitchOffset, out double? pitch, out double? roll, out double? yaw, DeviceModel Model)
        {
            // Pitch gets the secondary orientation offset added; missing values count as 0.
            double p = pos.Pitch.GetValueOrDefault() + pitchOffset;
            double y = pos.Yaw.GetValueOrDefault();
            double r = pos.Roll.GetValueOrDefault();
            // When two of the three angles are zero, one is nudged by 0.01 degrees: pitch if yaw
            // or roll is the other zero, otherwise roll. E.g. (p 0, y 0, r 0) becomes p 0.01, and
            // (p 5, y 0, r 0) becomes r 0.01.
            if ((p == 0 && y == 0) || (p == 0 && r == 0))
                p = p + 0.01;
            else if (r == 0 && y == 0)
                r = r + 0.01;
            Quaternion Qw = ToQuaternion(y, p, r); // 根据Yaw,Pitch,Roll转换成四元素
            double Yaw_Offset = 0;
            // Selects the roll used in the camera mounting quaternion: 0 for the first group of
            // models, 180 for the second group and for any model not listed.
            switch (Model)
            {
                case DeviceModel.SHARE303S:
                case DeviceModel.SHARE202S:
                case DeviceModel.SHARE306S:
                case DeviceModel.SHAHRE4500M:
                case DeviceModel.SHARE202SPRO:
                case DeviceModel.SHARE202SPROV2:
                case DeviceModel.TTA202S:
                case DeviceModel.SHARE303SPRO:
                case DeviceModel.SHARELYA1:
                case DeviceModel.SHARELYF2:
                case DeviceModel.SHARELYM1:
                case DeviceModel.QX1PRO:
                case DeviceModel.SHARE203SPRO:
                case DeviceModel.SHARE304SPRO:
                case DeviceModel.QX_100MPRO:
                case DeviceModel.ATL102SV3:
                    Yaw_Offset = 0;// 鹰眼侧视
                    break;
                case DeviceModel.SHARE4200:
                case DeviceModel.SHARE4500X:
                case DeviceModel.SHARE6100X:
                case DeviceModel.QX_6100PRO:
                case DeviceModel.QX_20PRO:
                case DeviceModel.QX_30PRO:
                case DeviceModel.SHARE6100:
                case DeviceModel.SHARE6100PLUS:
                case DeviceModel.SHARE6100X_PORT:
                case DeviceModel.SHARE6100PRO:
                case DeviceModel.QX1PLUS:
                    Yaw_Offset = 180;// 鹰眼侧视
                    break;
                default:
                    Yaw_Offset = 180;
                    break;
            }
            // 根据拍摄的方向  计算出  Qw1
            Quaternion Qw1;
            switch (direction)
            {
                case CameraDirection.Front:
                    // Yaw_Offset is passed as the third argument, which ToQuaternion treats as
                    // roll; each oblique camera is yawed toward its side and pitched down 45
                    // degrees.
                    Qw1 = ToQuaternion(0 , -45, Yaw_Offset);// 前视图
                    break;
                case CameraDirection.Back:
                    Qw1 = ToQuaternion(180 , -45, Yaw_Offset);// 后视图
                    break;
                case CameraDirection.Left:
                    Qw1 = ToQuaternion(-90 , -45, Yaw_Offset);// 左视图
                    break;
                case CameraDirection.Right:
                    Qw1 = ToQuaternion(90 , -45, Yaw_Offset);// 右视图
                    break;
                case CameraDirection.Down:
                    // The down camera is pitched -89 rather than -90, with roll 0 whatever the
                    // model.
                    Qw1 = ToQuaternion(0 , -89, 0); //俯视视图
                    break;
                default:
                    throw new Exception("invalid camera direction");
            }

            // 四元素相乘后，获得新的四元素
            EulerAngles eluAngles = ToEulerAngles(MultipQuaternion(Qw, Qw1));

            // The attitude comes from Qw·Qw1, which applies the mounting rotation in the aircraft
            // frame; swapping the operands would give a different result because quaternion
            // multiplication does not commute.
            pitch = eluAngles.pitch;
            roll = eluAngles.roll;
            yaw = eluAngles.yaw;
            // Exactly -90/0/0 after rounding is the straight-down case where roll and yaw cannot
            // be told apart, so the input roll and yaw are reported instead.
            if (pitch == -90 && roll == 0 && yaw == 0)
            {
                roll = pos.Roll.GetValueOrDefault();
                yaw = pos.Yaw.GetValueOrDefault();
            }

            // Down images get one more degree of pitch down. For level flight (nudged to p 0.01, y
            // 0, r 0) the two rotations share one axis and combine to 0.01 - 89 = -88.99, which is
            // reported as -89.99.
            if (direction == CameraDirection.Down)
            {
                pitch -= 1;
            }
        }

        /// <summary>
        /// IMU数据
        /// </summary>
        ///  <param name="lstPOS">POS点集合</param>
        public static void CalculateIMU(List<POSInfo> lstPOS)
        {
            // Reassigning the parameter only replaces the local list; points without coordinates
            // are skipped and keep their attitude.
            lstPOS = lstPOS.Where(p => p.Latitude != null && p.Longitude != null).ToList();
            // A heading needs two points, so a list with fewer than two usable points is left as
            // it is.
            if (lstPOS.Count < 2)
                return;
            // One central meridian, taken from the first kept point, is used for every point, so
            // all plane coordinates share a zone.
            int cm = GaussProjection.GetCM(lstPOS.First().Longitude.Value);//剔除缺少经纬度的无用点
            for (int i = 0; i < lstPOS.Count; i++)
            {
                // 前后POS点高斯平面坐标
                double fromTranX, fromTranY;
                double toTranX, toTranY;

                // Each point looks ahead to the next one; the last point looks back to the one
                // before it and takes the heading from that point to itself.
                int toPOS = i + 1;
                if (toPOS >= lstPOS.Count)
                    toPOS = i - 1;

                POSInfo fromPos = lstPOS[i];
                POSInfo toPos = lstPOS[toPOS];
                GaussProjection.Projection(fromPos.Latitude.Value, fromPos.Longitude.Value, cm, out fromTranX, out fromTranY);
                while (true)
                {
                    GaussProjection.Projection(toPos.Latitude.Value, toPos.Longitude.Value, cm, out toTranX, out toTranY);
                    // Neighbours closer than 0.1 in plane coordinates are skipped by walking
                    // further in the same direction (forward, or backward for the last point), so
                    // repeated positions do not yield a zero-length heading.
                    if (Math.Sqrt(Math.Pow(toTranX - fromTranX, 2) + Math.Pow(toTranY - fromTranY, 2)) > 0.1)
                        break;
                    if (toPOS > i)
                        toPOS = toPOS + 1;
                    else
                        toPOS = toPOS - 1;
                    // Running off either end stops the walk with the last neighbour that was
                    // projected, even though it lies within 0.1.
                    if (toPOS < 0 || toPOS >= lstPOS.Count)
                        break;
                    toPos = lstPOS[toPOS];
                }

                // Heading is the angle of the travel vector from the X axis toward Y: forward
                // neighbours use to minus from and backward ones from minus to, so both point
                // along the travel. E.g. dX 0, dY 10 gives 90.0, and dX -5, dY 0 gives 180.0.
                double? yawAngle = toPOS > i ? Math.Atan2(toTranY - fromTranY, toTranX - fromTranX) : Math.Atan2(fromTranY - toTranY, fromTranX - toTranX);
                yawAngle = (yawAngle * 180) / Math.PI;  // 回旋
                yawAngle = Math.Round((double)yawAngle, 1); // 保留1位小数
                fromPos.Yaw = yawAngle;
                // Pitch and roll are set to zero, because only a heading can be derived from
                // positions.
                fromPos.Pitch = 00.00;  // 俯仰
                fromPos.Roll = 00.00;   // 侧移
            }
        }
        #region Posture

        /// <summary>
        /// 正弦(角度)
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double Sin(double angle)
        {
            // Takes degrees: Sin(30) returns 0.5 within floating-point rounding.
            return Math.Sin(angle / 180.0 * Math.PI);
        }

        /// <summary>
        /// 余弦(角度)
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double Cos(double angle)
        {
            // Takes degrees: Cos(60) returns about 0.5, and Cos(90) returns a tiny non-zero value
            // rather than exactly 0 because π is not exact in floating point.
            return Math.Cos(angle / 180.0 * Math.PI);
        }

        #endregion

        /// <summary>
        /// 保存obs pos到指定路径
        /// </summary>
        /// <param name="lstPOS"></param>
        /// <param name="path"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool SavePOSToFile(List<POSInfo> lstPOS, string path, out string msg)
        {
            // Optional column groups are written only when every point has the data; for an empty
            // list both All calls are true, so the header then includes them.
            bool containIMU = lstPOS.All(x => x.HasIMU);
            bool containAlt = lstPOS.All(x => x.RelativeAltitude.HasValue);

            try
            {
                // Constructing the StreamWriter creates the file at path, or overwrites it if it
                // exists.
                using (StreamWriter sw = new StreamWriter(path))
                {
                    string strHeader = "Name,Latitude,Longitude,AbsAlt";
                    if (containAlt)
                    {
                        strHeader += ",RltAlt";
                    }
                    if (containIMU)
                    {
                        strHeader += ",Pitch,Roll,Yaw";
                    }
                    // These trailing columns are always written after the optional ones, so their
                    // positions shift with containAlt and containIMU.
                    strHeader += ",StdHorizon,StdHeight,Q,Date,Time";
                    sw.WriteLine(strHeader);
                    foreach (POSInfo pos in lstPOS)
                    {
                        // A non-empty TransferedId replaces Id as the row name.
                        string line = string.IsNullOrEmpty(pos.TransferedId) ? pos.Id : pos.TransferedId;
                        // Null coordinates and altitudes are written as 0 rather than left blank,
                        // so every row keeps the header's column count.
                        line += string.Format(",{0:F8}", pos.Latitude == null ? 0 : pos.Latitude.Value);
                        line += string.Format(",{0:F8}", pos.Longitude == null ? 0 : pos.Longitude.Value);
                        line += string.Format(",{0:F3}", pos.AbsoluteAltitude == null ? 0 : pos.AbsoluteAltitude.Value);
                        if (containAlt)
                        {
                            line += string.Format(",{0:F3}", pos.RelativeAltitude == null ? 0 : pos.RelativeAltitude.Value);
                        }
                        if (containIMU)
                        {
                            line += string.Format(",{0:F2}", pos.Pitch == null ? 0 : pos.Pitch.Value);
                            line += string.Format(",{0:F2}", pos.Roll == null ? 0 : pos.Roll.Value);
                            line += string.Format(",{0:F2}", pos.Yaw == null ? 0 : pos.Yaw.Value);
                        }
                        //增加载波坐标系数据
                        line += string.Format(",{0},{1},{2},{3:yyyy.MM.dd},{4:HH.mm.ss.ffffff}",
                            pos.RtkStdHorizon, pos.RtkStdHgt, pos.RtkFlag, pos.CreateTime, pos.CreateTime);
                        // The date and time columns both come from CreateTime, dot-separated, with
                        // microseconds in the time.
                        sw.WriteLine(line);                        
                    }
                }
                // Success leaves msg empty; any exception, including failure to open the path, is
                // logged and returned in msg with false, and a partly written file can remain.
                msg = "";
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// 保存cvs文件到指定路径
        /// </summary>
        /// <param name="path"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool SavePOSCVS(string path, out string msg)
        {
            msg = "";
            try
            {
                // Looks in the folder of path for .txt entries named exactly like path's file name
                // and copies each match beside it with a .csv extension.
                DirectoryInfo theFolder = new DirectoryInfo(Path.GetDirectoryName(path));
                FileSystemInfo[] dirInfo = theFolder.GetFileSystemInfos("*.txt");
                for (int i = 0; i < dirInfo.Length; i++)
                {
                    // The comparison is exact and case-sensitive; a path whose file name is not a
                    // .txt file matches nothing, and the method still returns true without
                    // copying.
                    if (dirInfo[i].Name == Path.GetFileName(path))
                    {
                        FileSystemInfo files = dirInfo[i];
                        string sourceFilePath = files.FullName;
                        string destinationFilePath = Path.ChangeExtension(sourceFilePath, ".csv");
                        bool isrewrite = true;
                        // The third argument allows an existing .csv of the same name to be
                        // overwritten.
                        File.Copy(sourceFilePath, destinationFilePath, isrewrite);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// 保存cc点到指定路径
        /// </summary>
        /// <param name="lstPOS"></param>
        /// <param name="path"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool SaveCCPOSToFile(List<POSInfo> lstPOS, string path, out string msg)
        {
            bool containIMU = lstPOS.All(x => x.HasIMU);
            bool containAlt = lstPOS.All(x => x.RelativeAltitude.HasValue);

            // The output name gets _CC before the extension, e.g. out/pos.txt becomes
            // out/pos_CC.txt; a path without an extension is used unchanged.
            string ext = Path.GetExtension(path);
            if (!string.IsNullOrEmpty(ext))
            {
                // GetDirectoryName returns null for a root path, so an empty folder part is used
                // in that case.
                path = Path.Combine(Path.GetDirectoryName(path) ?? "", Path.GetFileNameWithoutExtension(path) + "_CC" + ext);
            }

            try
            {
                using (StreamWriter sw = new StreamWriter(path))
                {
                    string strHeader = "Name,Latitude,Longitude,AbsAlt";
                    if (containAlt)
                    {
                        strHeader += ",RltAlt";
                    }
                    if (containIMU)
                    {
                        strHeader += ",Pitch,Roll,Yaw";
                    }

                    // This layout ends after the attitude columns; it has no RTK, date or time
                    // columns.
                    sw.WriteLine(strHeader);
                    foreach (POSInfo pos in lstPOS)
                    {
                        string line = string.IsNullOrEmpty(pos.TransferedId) ? pos.Id : pos.TransferedId;
                        line += string.Format(",{0:F8}", pos.Latitude == null ? 0 : pos.Latitude.Value);
                        line += string.Format(",{0:F8}", pos.Longitude == null ? 0 : pos.Longitude.Value);
                        line += string.Format(",{0:F3}", pos.AbsoluteAltitude == null ? 0 : pos.AbsoluteAltitude.Value);
                        if (containAlt)
                        {
                            line += string.Format(",{0:F3}", pos.RelativeAltitude == null ? 0 : pos.RelativeAltitude.Value);
                        }
                        if (containIMU)
                        {
                            line += string.Format(",{0:F2}", pos.Pitch == null ? 0 : pos.Pitch.Value);
                            // Only this layout writes roll with its sign flipped; the other save
                            // methods write it as stored.
                            line += string.Format(",{0:F2}", pos.Roll == null ? 0 : -pos.Roll.Value);
                            line += string.Format(",{0:F2}", pos.Yaw == null ? 0 : pos.Yaw.Value);
                        }

                        sw.WriteLine(line);
                    }
                }
                msg = "";
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// 保存QXapi格式的POS文件
        /// </summary>
        /// <param name="lstPOS">pos</param>
        /// <param name="path">保存路径</param>
        /// <param name="msg">错误信息</param>
        /// <returns></returns>
        public static bool SaveQXPOSToFile(List<POSInfo> lstPOS, string path, out string msg)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(path))
                {
                    string strHeader, line;
                    // The speed columns are added for every row when any point has a positive X, Y
                    // or Z speed; points with zero or negative speeds then still get their values
                    // written.
                    if (lstPOS.Exists(o => o.FlightXSpeed > 0 || o.FlightYSpeed > 0 || o.FlightZSpeed > 0))
                    {
                        strHeader = "Id,Camera,Group,Lat,Lon,AbsAlt,RltAlt,Pitch,Roll,Yaw,StdLat,StdLon,StdHgt,XSpeed,YSpeed,ZSpeed,Q,Date,Time,Debug";
                        sw.WriteLine(strHeader);
                        foreach (POSInfo pos in lstPOS)
                        {
                            // Group is zero-padded to five digits (12 becomes 00012), and
                            // Direction is written through ToCode.
                            line = string.Format("{0},{1},{2:D5}", pos.Id, pos.Direction.ToCode(), pos.Group);
                            line += string.Format(",{0:F8}", pos.Latitude == null ? 0 : pos.Latitude.Value);
                            line += string.Format(",{0:F8}", pos.Longitude == null ? 0 : pos.Longitude.Value);
                            // Altitudes get eight decimals here, against three in the other save
                            // methods.
                            line += string.Format(",{0:F8}", pos.AbsoluteAltitude == null ? 0 : pos.AbsoluteAltitude.Value);
                            line += string.Format(",{0:F8}", pos.RelativeAltitude == null ? 0 : pos.RelativeAltitude.Value);
                            line += string.Format(",{0:F2}", pos.Pitch == null ? 0 : pos.Pitch.Value);
                            line += string.Format(",{0:F2}", pos.Roll == null ? 0 : pos.Roll.Value);
                            line += string.Format(",{0:F2}", pos.Yaw == null ? 0 : pos.Yaw.Value);
                            line += string.Format(",{0:F2}", pos.RtkStdLat);
                            line += string.Format(",{0:F2}", pos.RtkStdLon);
                            line += string.Format(",{0:F2}", pos.RtkStdHgt);
                            line += string.Format(",{0:F5}", pos.FlightXSpeed);
                            line += string.Format(",{0:F5}", pos.FlightYSpeed);
                            line += string.Format(",{0:F5}", pos.FlightZSpeed);
                            line += string.Format(",{0}", pos.RtkFlag);
                            // A missing Date falls back to the local time at the moment of
                            // writing.
                            line += string.Format(",{0:yyyy.MM.dd}", pos.Date == null ? DateTime.Now : pos.Date);
                            // A missing Time is written as 0.00; otherwise the backslashes make
                            // the dots literal separators between hours, minutes, seconds and
                            // fractions.
                            line += "," + (pos.Time == null ? "0.00" : pos.Time.Value.ToString("hh\\.mm\\.ss\\.ffffff"));
                            // An empty Debug value is written as 0, so the last column is never
                            // blank.
                            line += "," + (string.IsNullOrEmpty(pos.Debug) ? "0" : pos.Debug);
                            sw.WriteLine(line);
                        }
                    }
                    else
                    {
                        // The same columns as above without the three speed columns.
                        strHeader = "Id,Camera,Group,Lat,Lon,AbsAlt,RltAlt,Pitch,Roll,Yaw,StdLat,StdLon,StdHgt,Q,Date,Time,Debug";
                        sw.WriteLine(strHeader);
                        foreach (POSInfo pos in lstPOS)
                        {
                            line = string.Format("{0},{1},{2:D5}", pos.Id, pos.Direction.ToCode(), pos.Group);
                            line += string.Format(",{0:F8}", pos.Latitude == null ? 0 : pos.Latitude.Value);
                            line += string.Format(",{0:F8}", pos.Longitude == null ? 0 : pos.Longitude.Value);
                            line += string.Format(",{0:F8}", pos.AbsoluteAltitude == null ? 0 : pos.AbsoluteAltitude.Value);
                            line += string.Format(",{0:F8}", pos.RelativeAltitude == null ? 0 : pos.RelativeAltitude.Value);
                            line += string.Format(",{0:F2}", pos.Pitch == null ? 0 : pos.Pitch.Value);
                            line += string.Format(",{0:F2}", pos.Roll == null ? 0 : pos.Roll.Value);
                            line += string.Format(",{0:F2}", pos.Yaw == null ? 0 : pos.Yaw.Value);
                            line += string.Format(",{0:F2}", pos.RtkStdLat);
                            line += string.Format(",{0:F2}", pos.RtkStdLon);
                            line += string.Format(",{0:F2}", pos.RtkStdHgt);
                            line += string.Format(",{0}", pos.RtkFlag);
                            line += string.Format(",{0:yyyy.MM.dd}", pos.Date == null ? DateTime.Now : pos.Date);
                            line += "," + (pos.Time == null ? "0.00" : pos.Time.Value.ToString("hh\\.mm\\.ss\\.ffffff"));
                            line += "," + (string.IsNullOrEmpty(pos.Debug) ? "0" : pos.Debug);
                            sw.WriteLine(line);
                        }
                    }
                }
                msg = "";
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                Log.Exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds a unit quaternion from yaw about Z, pitch about Y and roll about X, given in
        /// degrees and applied in Z-Y-X order; e.g. (0, 0, 0) gives w 1 with x, y, z 0, and (90, 0,
        /// 0) gives w ≈ 0.7071, z ≈ 0.7071.
        /// </summary>
        public static Quaternion ToQuaternion(double yaw, double pitch, double roll) // yaw (Z), pitch (Y), roll (X)
        {
            // Abbreviations for the various angular functions
            yaw = yaw * 0.017453292519943295; // 角度*π/180 = 弧度
            pitch = pitch * 0.017453292519943295;
            roll = roll * 0.017453292519943295;

            double cy = Math.Cos(yaw * 0.5);
            double sy = Math.Sin(yaw * 0.5);
            double cp = Math.Cos(pitch * 0.5);
            double sp = Math.Sin(pitch * 0.5);
            double cr = Math.Cos(roll * 0.5);
            double sr = Math.Sin(roll * 0.5);

            Quaternion q;
            q.w = cy * cp * cr + sy * sp * sr;
            q.x = cy * cp * sr - sy * sp * cr;
            q.y = sy * cp * sr + cy * sp * cr;
            q.z = sy * cp * cr - cy * sp * sr;

            return q;
        }

        /// <summary>
        /// Reverses ToQuaternion for a unit quaternion and returns roll, pitch and yaw in degrees,
        /// rounded to three decimals, with roll and yaw in -180..180 and pitch in -90..90.
        /// </summary>
        public static EulerAngles ToEulerAngles(Quaternion q)
        {
            EulerAngles angles;

            // roll (x-axis rotation)
            double sinr = 2.0 * (q.w * q.x + q.y * q.z);
            double cosr = 1.0 - 2.0 * (q.x * q.x + q.y * q.y);
            angles.roll = Math.Atan2(sinr, cosr);

            // pitch (y-axis rotation)
            double sinp = 2.0 * (q.w * q.y - q.z * q.x);
            // Floating-point error can push sinp just past ±1, where Asin would return NaN, so
            // pitch is pinned to ±90 degrees there.
            if (Math.Abs(sinp) >= 1)
            {
                if (sinp > 0)
                {
                    angles.pitch = Math.PI / 2;
                }
                else
                {
                    angles.pitch = -Math.PI / 2;
                }
            }
            else
            {
                angles.pitch = Math.Asin(sinp);
            }

            // yaw (z-axis rotation)
            double siny = 2.0 * (q.w * q.z + q.x * q.y);
            double cosy = 1.0 - 2.0 * (q.y * q.y + q.z * q.z);
            angles.yaw = Math.Atan2(siny, cosy);

            // The three-decimal rounding is what lets near-vertical results match the exact
            // -90/0/0 comparison in TransferIMU.
            angles.roll = Math.Round(angles.roll * (180.0 / Math.PI), 3);
            angles.yaw = Math.Round(angles.yaw * (180.0 / Math.PI), 3);
            angles.pitch = Math.Round(angles.pitch * (180.0 / Math.PI), 3);

            return angles;
        }

        /// <summary>
        /// Hamilton product q1·q2: the rotation q1 followed by q2 taken in q1's rotated frame;
        /// swapping the operands generally changes the result, and neither input is normalized
        /// here.
        /// </summary>
        public static Quaternion MultipQuaternion(Quaternion q1, Quaternion q2)
        {
            Quaternion q;
            q.w = q1.w * q2.w - q1.x * q2.x - q1.y * q2.y - q1.z * q2.z;
            q.x = q1.w * q2.x + q1.x * q2.w + q1.y * q2.z - q1.z * q2.y;
            q.y = q1.w * q2.y - q1.x * q2.z + q1.y * q2.w + q1.z * q2.x;
            q.z = q1.w * q2.z + q1.x * q2.y - q1.y * q2.x + q1.z * q2.w;

            return q;
        }
    }
}
