/*
 * A plain settable record for one per-photo position entry: latitude, longitude and altitude, yaw,
 * pitch and roll, an integer direction, identifiers, and date, time and RTK kept as strings.
 */
namespace SollaDex.Model
{
    public class MrkDataModel
    {
        public double Lat { get; set; }

        public double Lon { get; set; }

        public string Id { get; set; }
        public string Group { get; set; }

        public int Direction { get; set; }

        public double Yaw { get; set; }

        public double Pitch { get; set; }

        public double Roll { get; set; }

        public string RTK { set; get; }

        public string Date { set; get; }

        public string Time { set; get; }

        public double Alt { set; get; }
    }
}
