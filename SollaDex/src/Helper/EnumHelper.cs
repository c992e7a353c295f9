namespace SollaDex.Helper
{
    public static class EnumHelper
    {
        /// <summary>
        /// EPSG codes (written as "EPSG:{code}").
        /// </summary>
        public enum Coordinate
        {
            WGS84 = 4326,
            CGCS2000 = 4490
        }

        /// <summary>
        /// A MivaLia project's upload state, parsed by name from the server's uploadStatus.
        /// </summary>
        public enum ProjectType
        {
            NEW,
            UPLOADING,
            UPLOADSTOP,
            UPLOADCOMPLETE
        }
    }
}
