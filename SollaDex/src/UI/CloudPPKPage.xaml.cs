/*
 * Hosts the CloudPPK page; its code-behind only builds the XAML-defined content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;
using SollaDex.Device;
using GMap.NET;
using SollaDex.UI.Control;
using GMap.NET.MapProviders;
using Newtonsoft.Json;
using SollaDex.Model;
 
namespace SollaDex.UI
{
    /// <summary>
    /// CloudPPKPage.xaml 的交互逻辑
    /// </summary>
    public partial class CloudPPKPage : Page
    {
        public CloudPPKPage()
        {
            InitializeComponent();
        }
    }
}
