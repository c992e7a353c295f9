// Stand-in for the CefSharp types the browser control uses (CefSharp is not served). Scripts are recorded, not run.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public static class CefSharpSettings
    {
        public static bool WcfEnabled { get; set; }
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder { get; } = new BindingOptions();
    }

    public class JavascriptBindingSettings
    {
        public bool LegacyBindingEnabled { get; set; }
    }

    /// <summary>The .NET objects a page's script may reach, by name.</summary>
    public class JavascriptObjectRepository
    {
        readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public JavascriptBindingSettings Settings { get; } = new JavascriptBindingSettings();

        /// <summary>Throws when the name is taken already.</summary>
        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            objects.Add(name, objectToBind);
        }
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
    }

    public interface IFrame
    {
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    /// <summary>The browser and its one frame: records each script; with no engine the response has no result.</summary>
    class ScriptRecorder : IBrowser, IFrame
    {
        readonly List<string> scripts = new List<string>();

        public IFrame MainFrame => this;

        /// <summary>
        /// Only records the script. The real frame runs it in the page and returns the script's
        /// value in the response, while here Result is always null.
        /// </summary>
        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            lock (scripts)
                scripts.Add(script);
            return Task.FromResult(new JavascriptResponse());
        }
    }

    public class JavascriptResponse
    {
        public object Result { get; }
    }

    public class RequestContextSettings
    {
        public string CachePath { get; set; }
        public bool PersistSessionCookies { get; set; }
        public bool PersistUserPreferences { get; set; }
    }

    public class RequestContext
    {
        readonly CookieManager cookies = new CookieManager();

        /// <summary>
        /// The settings are ignored, unlike CefSharp, which uses them for the cache path and for
        /// keeping cookies and preferences.
        /// </summary>
        public RequestContext(RequestContextSettings settings)
        {
        }

        public ICookieManager GetCookieManager(object callback) => cookies;
    }

    public interface ICookieManager
    {
        bool SetCookie(string url, Cookie cookie);
    }

    class CookieManager : ICookieManager
    {
        readonly List<KeyValuePair<string, Cookie>> cookies = new List<KeyValuePair<string, Cookie>>();

        /// <summary>
        /// Only stores the pair and always returns true, while CefSharp's SetCookie returns false
        /// when the URL is invalid or the cookie cannot be set.
        /// </summary>
        public bool SetCookie(string url, Cookie cookie)
        {
            cookies.Add(new KeyValuePair<string, Cookie>(url, cookie));
            return true;
        }
    }

    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
    }
}
