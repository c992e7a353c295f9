/*
 * One flight: a POS file and an observation file whose records are paired with each lens's photos.
 * The records and photos are exposed both as per-direction lists and as dictionaries keyed by
 * CameraDirection. The flight knows its BaseFlightManager and can remove itself. It can export its
 * POS in several forms, each returning a bool with a message out.
 */
using SollaDex.Device;
using SollaDex.Imaging;
using SollaDex.KML;
using SollaDex.POS;
using System;
using System.Collections.Generic;

namespace SollaDex.Flight
{
    /// <summary>
    /// One flight: a POS file and the photos of each lens paired with its records.
    /// </summary>
    public interface IFlight
    {
        BaseFlightManager Manager { get; set; }
        string FlightName { get; set; }
        int FlightIndex { get; set; }
        string OrigFlightName { get; }
        string FlightCustomContent { get; set; }
        string POSFilePath { get; set; }
        string ObsbinFilePath { get; set; }
        string Hash { get; }
        DateTime FlightDate { get; set; }
        string Detail { get; }
        string POSDetail { get; }
        string PhotoDetail { get; }
        List<POSInfo> FrontPOS { get; }
        List<POSInfo> BackPOS { get; }
        List<POSInfo> LeftPOS { get; }
        List<POSInfo> RightPOS { get; }
        List<POSInfo> DownPOS { get; }
        List<ImageInfo> FrontImage { get; }
        List<ImageInfo> BackImage { get; }
        List<ImageInfo> LeftImage { get; }
        List<ImageInfo> RightImage { get; }
        List<ImageInfo> DownImage { get; }
        Dictionary<CameraDirection, List<POSInfo>> DicPOS { get; }
        Dictionary<CameraDirection, List<ImageInfo>> DicImage { get; }
        Dictionary<CameraDirection, double> DicQuality { get; }
        /// <summary>
        /// Keyed by string rather than by CameraDirection, unlike DicPOS.
        /// </summary>
        Dictionary<string, List<POSInfo>> DictPosInfos { get; }
        void ParserPOSFile();
        bool CheckImageMatch();
        List<POSInfo> GetAllPOS();
        List<ImageInfo> GetAllImage();
        void RemoveSelf();
        void CalcPrecision();
        /// <summary>
        /// The only export that also takes a CopyConfig and a KMLFilter; the other exports take
        /// just a path.
        /// </summary>
        bool ExportPOS(string path, CopyConfig copyConfig, KMLFilter kmlFilter, out string msg);
        bool ExportSinglePOS(string path, out string msg);
        bool ExportOriginPOS(string path, out string msg);
        /// <summary>
        /// isOrigin defaults to false, so a caller that leaves it out gets the non-origin backup.
        /// </summary>
        bool ExportBackUpPOS(string path, out string msg, bool isOrigin = false);
    }
}
