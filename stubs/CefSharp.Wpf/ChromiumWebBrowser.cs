// Stand-in for CefSharp.Wpf's ChromiumWebBrowser (not served): it keeps its address, request context, the objects
// registered for page script and the scripts it is asked to run, but has no browser engine: nothing is loaded or run.
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control
    {
        readonly ScriptRecorder browser = new ScriptRecorder();

        public string Address { get; set; }
        public RequestContext RequestContext { get; set; }
        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();

        public IBrowser GetBrowser() => browser;

        public void Load(string url) => Address = url;
    }
}
