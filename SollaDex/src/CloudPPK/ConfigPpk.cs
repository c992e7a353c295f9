/*
 * Holds the settings of one PPK processing configuration: service, GNSS and sensor types, output
 * coordinate frame and rate, body axes, and lever arm and rotation values. Most inputs are plain
 * strings, doubles or enums set from outside. coordEpoch and ResultOutputType are read-only and
 * derived in code.
 */
using System;
using System.Collections.Generic;

namespace SollaDex.CloudPPK
{
    internal class ConfigPPK
    {
        //输入部分
        #region 配置文件名称
        public string configName { get; set; }
        #endregion
        #region 工作模式
        public ServiceType ServiceType { get; set; }
        public ServiceMode ServiceMode { get; set; }
        public GNSSType GNSSType { get; set; }
        public VRSSourceType VRSSource { get; set; }
        public GYROType GYROType { get; set; }
        public ACCType ACCType { get; set; }
        public DoubleAntSwitch DoubleAntSwitch { get; set; }
        public String OdometerSwitch { get; set; }
        public ResultPitchFrameType ResultPitchFrame { get; set; }
        #endregion

        #region 高斯工作带的带号?
        /// <summary>
        /// Held as a string, so no numeric range is checked here.
        /// </summary>
        public string CentralMeridian { get; set; }

        #endregion
        #region 输出坐标框架
        public coordFrameType coordFrame { get; set; }
        #endregion
        #region 历元
        public string coordEpoch
        {
            get
            {
                // The epoch depends only on coordFrame. CGCS2000 gives "2000-01", and every other
                // frame gives "2005-01".
                if (coordFrame == coordFrameType.CGCS2000)
                {
                    return "2000-01";
                }
                else
                {
                    return "2005-01";
                }
            }
        }
        #endregion
        #region 结果文件输出频率
        /// <summary>
        /// The rate is stored as text; nothing here parses or checks it.
        /// </summary>
        public string ResultOutputRate_Hz { get; set; }
        #endregion
        #region 结果文件输出类型
        /// <summary>
        /// Read-only, and always "QX-CSV" whatever else is set.
        /// </summary>
        public string ResultOutputType { get => "QX-CSV"; }
        #endregion
        #region 本体坐标系
        /// <summary>
        /// Each axis is stored as a string. The XYZ list below holds the six signed choices.
        /// </summary>
        public String BodyAxisX { get; set; }
        public String BodyAxisY { get; set; }
        public String BodyAxisZ { get; set; }
        #endregion
        #region IMU开机水平杆臂值 （IMU本体坐标系）
        public String IMULevelArmX { get; set; }
        public string IMULevelArmY { get; set; }
        public string IMULevelArmZ { get; set; }
        #endregion
        #region GNSS天线杆臂值（IMU本体坐标系）
        /// <summary>
        /// These values sit under the GNSS antenna lever arm region but are named MisEstimate. They
        /// are strings, while the secondary antenna values below are doubles.
        /// </summary>
        public String MisEstimateX { get; set; }
        public String MisEstimateY { get; set; }
        public String MisEstimateZ { get; set; }
        #endregion
        #region 从天线杆臂值（IMU本体坐标系）
        public double SecondaryAntLevelArmX { get; set; }
        public double SecondaryAntLevelArmY { get; set; }
        public double SecondaryAntLevelArmZ { get; set; }
        #endregion
        #region 从天线-载体坐标系旋转角度
        /// <summary>
        /// Rotation angles from the body frame to the secondary antenna, stored as doubles.
        /// </summary>
        public double Body2AntRotX { get; set; }
        public double Body2AntRotY { get; set; }
        public double Body2AntRotZ { get; set; }
        #endregion
        #region 输出POS的IMU杆臂值 
        public string IMULevelArmOutX { get; set; }
        public string IMULevelArmOutY { get; set; }
        public string IMULevelArmOutZ { get; set; }
        #endregion

        /// <summary>
        /// This is a public field, not a property. Each instance gets its own list in the order +X,
        /// -X, +Y, -Y, +Z, -Z.
        /// </summary>
        public List<String> XYZ = new List<string>() { "+X", "-X", "+Y", "-Y", "+Z", "-Z" };
    }

}
