/*
 * Hosts the CefSharp map browser and ties it to the route planning view model: the constructor
 * exposes a synchronously bound script object, shares the browser with the sending helper and
 * hands the task panel to the view model. The event handlers rely on the DataContext set there.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.GIS.UI
{
    /// <summary>
    /// EarthMapPage.xaml 的交互逻辑
    /// </summary>
    public partial class EarthMapPage : UserControl
    {
        public EarthMapPage()
        {
            this.InitializeComponent();

            // CefSharp needs WCF enabled for synchronous (isAsync: false) object binding.
            CefSharp.CefSharpSettings.WcfEnabled = true;

            this.wbrMap.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
            this.wbrMap.JavascriptObjectRepository.Register("bound", new Helper.JsReceive(), isAsync: false, options: CefSharp.BindingOptions.DefaultBinder);

            Helper.JsSend.wbrMap = wbrMap;

            // The task list and the settings panel are the route planning view model's.
            var routePlanning = ViewModel.ViewModelLocator.LocatorInstance().RoutePlanning;
            DataContext = routePlanning;
            routePlanning.BindRouteTaskCommand.Execute(pnlTasks);
        }

        /// <summary>
        /// The cast assumes DataContext is still the view model assigned in the constructor.
        /// </summary>
        private void Camera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ViewModel.RoutePlanningViewModel)DataContext).RouteSetterVM.ChangeCameraCommand.Execute(null);
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            wbrMap.Load("http://map.example/cesium.html");
        }
    }
}
