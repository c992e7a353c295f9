/*
 * Holds one POS file for display: its name and path, its parsed POSInfo records, and five integer
 * counts named by direction.
 */
using SollaDex.POS;
using System.Collections.Generic;

namespace SollaDex.UI
{
    public class POSFileViewModel
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public List<POSInfo> POSList { get; set; }
        public int FrontCount { get; set; }
        public int BackCount { get; set; }
        public int LeftCount { get; set; }
        public int RightCount { get; set; }
        public int DownCount { get; set; }

    }
}
