using JpgTool;
using SollaDex.Device;
using SollaDex.POS;
using System.IO;
using System.Xml.Linq;

namespace SollaDex.Imaging
{
    /// <summary>
    /// One photo of a lens with the POS record paired with it; reads the photo, writes the POS into
    /// its Exif and XMP, and saves it (through JpgTool).
    /// </summary>
    public class ImageInfo
    {
        private JpgFile jpg;

        public ImageInfo(string path)
        {
            OriginPath = path;
            FilePath = path;
        }

        public ImageInfo(FileInfo file) : this(file.FullName)
        {
        }

        public ICamera Camera { get; set; }

        public POSInfo POS { get; set; }

        public POSInfo TransferedPOS { get; set; }

        /// <summary>
        /// The photo on the card; the copy reads from here.
        /// </summary>
        public string OriginPath { get; }

        public string OriginName => Path.GetFileName(OriginPath);

        public FileInfo OriginFileInfo => new FileInfo(OriginPath);

        /// <summary>
        /// Where the photo is now: the card, or the copy once saved elsewhere.
        /// </summary>
        public string FilePath { get; set; }

        public string FileName => Path.GetFileName(FilePath);

        public long FileLength => OriginFileInfo.Length;

        public bool Copied { get; set; }

        public bool Ignored { get; set; }

        public void ReadFile()
        {
            jpg = JpgFile.LoadFile(OriginPath);
        }

        /// <summary>
        /// Writes the lens's transferred position into Exif GPS and its POS into XMP; the BRIREREL
        /// flags of config (Config.CopyConfig when null) choose the optional tag groups.
        /// </summary>
        public void Modify(CopyConfig config)
        {
            config = config ?? Config.CopyConfig;
            var pos = TransferedPOS ?? POS;
            var image = jpg.Images[0];
            if (pos.Latitude != null && pos.Longitude != null)
            {
                image.Exif.SetGPS(pos.Latitude.Value, pos.Longitude.Value, pos.AbsoluteAltitude ?? 0);
            }
            if (image.Xmp == null)
            {
                image.NewXmp();
            }
            XNamespace b = JpgXmp.nsBrirerel;
            XNamespace s = JpgXmp.nsShare;
            Set(b, "GpsLatitude", pos.Latitude);
            Set(b, "GpsLongitude", pos.Longitude);
            Set(b, "AbsoluteAltitude", pos.AbsoluteAltitude);
            Set(b, "RelativeAltitude", pos.RelativeAltitude);
            Set(b, "RtkFlag", pos.RtkFlag);
            if (pos.Date != null)
            {
                Set(b, "UTCAtExposure", $"{pos.Date:yyyy-MM-dd}T{pos.Time ?? System.TimeSpan.Zero:hh\\:mm\\:ss\\.fff}");
            }
            if (config.WriteGimbalDegree)
            {
                Set(b, "GimbalPitchDegree", pos.Pitch);
                Set(b, "GimbalRollDegree", pos.Roll);
                Set(b, "GimbalYawDegree", pos.Yaw);
            }
            if (config.WriteFlightDegree && POS != null)
            {
                Set(b, "FlightPitchDegree", POS.Pitch);
                Set(b, "FlightRollDegree", POS.Roll);
                Set(b, "FlightYawDegree", POS.Yaw);
            }
            if (config.WriteRtkStd)
            {
                Set(b, "RtkStdLon", pos.RtkStdLon);
                Set(b, "RtkStdLat", pos.RtkStdLat);
                Set(b, "RtkStdHgt", pos.RtkStdHgt);
            }
            if (config.WriteSpeed)
            {
                Set(b, "FlightXSpeed", pos.FlightXSpeed);
                Set(b, "FlightYSpeed", pos.FlightYSpeed);
                Set(b, "FlightZSpeed", pos.FlightZSpeed);
            }
            Set(s, "Lat", pos.Latitude);
            Set(s, "Lon", pos.Longitude);
            Set(s, "AbsAlt", pos.AbsoluteAltitude);
            Set(s, "RltAlt", pos.RelativeAltitude);
            Set(s, "Pitch", pos.Pitch);
            Set(s, "Roll", pos.Roll);
            Set(s, "Yaw", pos.Yaw);
            if (Camera?.DewarpInfo != null)
            {
                Set(b, "DewarpData", Camera.DewarpInfo.ToBRIRERELString());
                Set(s, "DewarpData", Camera.DewarpInfo);
                Set(s, "ShareData", Camera.DewarpInfo);
            }
        }

        /// <summary>
        /// Sets the XMP value, or leaves it out when there is none.
        /// </summary>
        private void Set(XNamespace ns, string name, object value)
        {
            if (value != null)
            {
                jpg.Images[0].Xmp.Set(ns, name, value.ToString());
            }
        }

        public void Rotate()
        {
            jpg = jpg.Rotate(RotateType.Rotate180);
        }

        public void Save(string path)
        {
            jpg.Save(path);
            jpg.Dispose();
            jpg = null;
            FilePath = path;
        }
    }
}
