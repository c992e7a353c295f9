/*
 * Shows one remote project's data in an embedded browser. On each load it builds the page address
 * from projectId and token, then copies the cookies held by APIHelper.Instance into the browser's
 * cookie manager, so the web page shares the session of the API login. The first load creates a
 * CustomWebBrowser whose downloads go to DownloadTool.DownloadFile, and later loads only change
 * its address. APIHelper.Instance must exist before the page loads.
 */
using CefSharp;
using SollaDex.Common;
using SollaDex.MivaLia.API;
using SollaDex.UI.Control;
using SollaDex.UI.LeftFrame.Mivalia.DownLoad;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SollaDex.UI.LeftFrame.Mivalia
{
    /// <summary>
    /// DataProcessPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataProcessPage : Page
    {
        public string token { get; set; }
        public string projectId { get; set; }

        private RequestContext requestContext;
        private CustomWebBrowser webBrowser;

        /// <summary>
        /// The doubled braces leave literal {0} and {1} placeholders in the interpolated string;
        /// Page_Loaded fills them with projectId and token, in that order, through string.Format.
        /// </summary>
        public string baseUrl { get; } = $"https://findpixel-developer.my.qxwz.com/projectdata?id={{0}}&token={{1}}";
        public DataProcessPage()
        {
            InitializeComponent();
           
        }

        /// <summary>
        /// With the parameterless constructor both values stay null, and string.Format then inserts
        /// empty text for the id and the token.
        /// </summary>
        public DataProcessPage(string id,string tk)
        {
            InitializeComponent();
            this.projectId = id;
            this.token = tk;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            string url = string.Format(baseUrl, projectId, token);
            // The context is built on the first Loaded and reused afterwards. It uses one cache folder under the
            // program directory, where session cookies are kept across runs.
            RequestContext rs = requestContext ?? (requestContext = new RequestContext(new RequestContextSettings()
            {
                CachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"CefSharp\Cache_QX"),
                PersistSessionCookies = true,
                PersistUserPreferences = true,
            }));
            ICookieManager cm = rs.GetCookieManager(null);
            Dictionary<string, object> d = new Dictionary<string, object>();
            d.Add("id", projectId);
            d.Add("token", token);
           
            // This runs outside the try block, so a null APIHelper.Instance throws here and is not
            // caught by the message box handler below.
            System.Net.CookieCollection cookieCollection = APIHelper.Instance.myCookieContainer.GetCookies(new Uri(APIHelper.questUrl));
            for (int i = 0; i < cookieCollection.Count; i++)
            {
                System.Net.Cookie item = cookieCollection[i];
                if (item != null)
                {
                    // Each cookie is set for questUrl with its name, value, domain, path, Secure
                    // and HttpOnly flags, and this is repeated on every load, so cookies from a
                    // newer login replace the old values before the address changes.
                    cm.SetCookie(APIHelper.questUrl, new Cookie()
                    {
                        Name = item.Name,
                        Value = item.Value,
                        Domain = item.Domain,
                        Path = item.Path,
                        Secure = item.Secure,
                        HttpOnly = item.HttpOnly,
                    });
                }
            }
            try
            {
                // The browser is added to gd on the first Loaded and reused afterwards.
                if (webBrowser != null)
                {
                    // A reused browser keeps its request context, so only the address needs
                    // updating.
                    webBrowser.Address = url;
                    return;
                }
                CustomWebBrowser myWebBrowser = new CustomWebBrowser();
                // Files that the web page offers for download are handed to
                // DownloadTool.DownloadFile instead of the browser's default handling.
                myWebBrowser.DownloadCallBackEvent += DownloadTool.DownloadFile;
                myWebBrowser.RequestContext = rs;
                myWebBrowser.Address = url;
                this.gd.Children.Add(myWebBrowser);
                webBrowser = myWebBrowser;
            }
            catch (Exception ex)
            {


                UI.Control.MyMessageBox.Show(ex.Message, "提示");

            }
        }
    }
}
