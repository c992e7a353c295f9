using System.Collections.Generic;

namespace SollaDex.POS
{
    /// <summary>
    /// A POS source (text, .mrk, Excel): parse once, then read all records or one at a time.
    /// </summary>
    public interface IFileParser
    {
        bool HasDirection { get; }
        void ParseFile(string filePath);
        List<POSInfo> GetAllPOS();
        bool TryGetPOS(out POSInfo pos);
    }
}
