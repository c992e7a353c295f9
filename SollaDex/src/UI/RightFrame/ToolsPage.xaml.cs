/*
 * Acts as a menu of tool labels: clicking one creates that tool's page on first use, keeps it in a
 * field, and navigates Main's shared middle frame to it with the navigation bar hidden. Which
 * labels appear depends on Config.VersionLine, checked in the constructor, and for TTA and ATL two
 * labels are retitled from resources when the page loads. The page also subscribes to Main's
 * Tool_V event to reveal a hidden grid, and accepts file drags over a grid, reading the dropped
 * path list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using SollaDex.Common;
using SollaDex.Model;
using SollaDex.UI.Control;
using SollaDex.UI.RightFrame.Tools;
using Page = System.Windows.Controls.Page;

namespace SollaDex.UI.RightFrame
{
  /// <summary>
  /// ToolsPage.xaml 的交互逻辑
  /// </summary>
  public partial class ToolsPage : Page
  {
    /// <summary>
    /// Expression-bodied, so Main.MiddleFrame is read on every access; tool pages open in that
    /// frame rather than inside this page.
    /// </summary>
    private Frame Frame => Main.MiddleFrame;

    public ToolsPage()
    {
      InitializeComponent();

      // Hidden from construction; only KeyDown_V, raised through Main's Tool_V event, makes it
      // visible.
      gdKey_V.Visibility = Visibility.Hidden;
      // The Mivalia line offers its own POS tool and mark creation. Every other version line
      // offers the P1 POS tool instead, and the two sets are never shown together.
      if (Config.VersionLine == "Mivalia")
      {
        lblQXPOS.Visibility = Visibility.Visible;
        lblP1Pos.Visibility = Visibility.Hidden;
        lblCreateMark.Visibility = Visibility.Visible;
      }
      else
      {
        lblQXPOS.Visibility = Visibility.Hidden;
        lblP1Pos.Visibility = Visibility.Visible;
        lblCreateMark.Visibility = Visibility.Hidden;
      }

      // The handler is attached for each constructed ToolsPage and never detached here, so Main
      // keeps a reference to this page and every new instance adds another handler.
      Main.Instance.Tool_V += KeyDown_V;
    }

    private FlightCalculatePage _flightCalculatePage;
    /// <summary>
    /// Lazy creation: the page is built on the first click and reused afterwards, so a tool keeps
    /// its inputs and state when the user leaves and comes back. The same pattern repeats for every
    /// tool label below.
    /// </summary>
    private void lblCalcFlight_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_flightCalculatePage == null)
      {
        _flightCalculatePage = new FlightCalculatePage();
      }
      Frame.NavigationService.Navigate(_flightCalculatePage);
      // Set on every click so the frame's back and forward bar stays hidden whatever page was
      // shown before.
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      // Set after navigating so that a cached instance whose Visibility was changed earlier is
      // shown again.
      _flightCalculatePage.Visibility = Visibility.Visible;
    }

    private BRIRERELInfoPage _BRIRERELInfoPage;
    private void lblShowBrirerelInfo_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_BRIRERELInfoPage == null)
      {
        _BRIRERELInfoPage = new BRIRERELInfoPage();
      }
      Frame.NavigationService.Navigate(_BRIRERELInfoPage);
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      _BRIRERELInfoPage.Visibility = Visibility.Visible;
    }

    private PlotMapPage _plotMapPage;
    private void lblPlotMap_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_plotMapPage == null)
      {
        _plotMapPage = new PlotMapPage();
      }
      Frame.NavigationService.Navigate(_plotMapPage);
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      _plotMapPage.Visibility = Visibility.Visible;
    }

    private LatLonFormatConvertPage _latLonFormatConvertPage;
    private void lblLatLonConvert_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_latLonFormatConvertPage == null)
      {
        _latLonFormatConvertPage = new LatLonFormatConvertPage();
      }
      Frame.NavigationService.Navigate(_latLonFormatConvertPage);
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      _latLonFormatConvertPage.Visibility = Visibility.Visible;
    }

    private ZTMarkConvertPage _zTMarkConvertPage;
    private void lblZTMarkConvert_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_zTMarkConvertPage == null)
      {
        _zTMarkConvertPage = new ZTMarkConvertPage();
      }
      Frame.NavigationService.Navigate(_zTMarkConvertPage);
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      _zTMarkConvertPage.Visibility = Visibility.Visible;
    }

    private RotatePhotoPage _rotatePhotoPage;
    private void lblRotatePhoto_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_rotatePhotoPage == null)
      {
        _rotatePhotoPage = new RotatePhotoPage();
      }
      Frame.NavigationService.Navigate(_rotatePhotoPage);
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      _rotatePhotoPage.Visibility = Visibility.Visible;
    }

    private ConvertOptToMMPage _convertOptToMMPage;

    private void lblConvertOptToMM_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_convertOptToMMPage == null)
      {
        _convertOptToMMPage = new ConvertOptToMMPage();
      }
      Frame.NavigationService.Navigate(_convertOptToMMPage);
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      _convertOptToMMPage.Visibility = Visibility.Visible;
    }

    private TransformPOSPage _transformPOSPage;
    private void lblTransformPOS_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_transformPOSPage == null)
      {
        _transformPOSPage = new TransformPOSPage();
      }
      Frame.NavigationService.Navigate(_transformPOSPage);
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      _transformPOSPage.Visibility = Visibility.Visible;
    }

    private RewriteDewarpPage _rewriteDewarpPage;
    private void lblRewriteDewarp_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_rewriteDewarpPage == null)
      {
        _rewriteDewarpPage = new RewriteDewarpPage();
      }
      Frame.NavigationService.Navigate(_rewriteDewarpPage);
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      _rewriteDewarpPage.Visibility = Visibility.Visible;
    }

    private TerraReportToOptPage _terraReportToOptPage;
    private void lblTerraReportToOPT_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_terraReportToOptPage == null)
      {
        _terraReportToOptPage = new TerraReportToOptPage();
      }
      Frame.NavigationService.Navigate(_terraReportToOptPage);
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      _terraReportToOptPage.Visibility = Visibility.Visible;
    }

      private ImageInfoPage _imageInfoPage;
    private void lblImageInfo_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (_imageInfoPage == null)
      {
        // This tool alone is constructed with an argument; because the instance is cached, the
        // value true stays fixed for the page's lifetime.
        _imageInfoPage = new ImageInfoPage(true);
      }
      Frame.NavigationService.Navigate(_imageInfoPage);
      Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
      _imageInfoPage.Visibility = Visibility.Visible;
    }

        private QXPOSTransformPage _qXPOSTransformPage;
        /// <summary>
        /// Reachable only on the Mivalia line, where the constructor shows lblQXPOS.
        /// </summary>
        private void lblQXPOS_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_qXPOSTransformPage == null)
            {
                _qXPOSTransformPage = new QXPOSTransformPage();
            }
            Frame.NavigationService.Navigate(_qXPOSTransformPage);
            Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
            _qXPOSTransformPage.Visibility = Visibility.Visible;
        }

        private P1Transform _p1Transform;
        /// <summary>
        /// Counterpart of the QX POS tool: lblP1Pos is shown on every version line except Mivalia.
        /// </summary>
        private void lblP1Pos_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_p1Transform == null)
            {
                _p1Transform = new P1Transform();
            }
            Frame.NavigationService.Navigate(_p1Transform);
            Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
            _p1Transform.Visibility = Visibility.Visible;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
    {
    }

    private void Grid_DragEnter(object sender, System.Windows.DragEventArgs e)
    {
      // Only file-drop data is accepted; any other format is refused with DragDropEffects.None.
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        e.Effects = DragDropEffects.All;
      }
      else
      {
        e.Effects = DragDropEffects.None;
      }
    }

    private void Grid_Drop(object sender, System.Windows.DragEventArgs e)
    {
      // With autoConvert set to false, only data already stored in the FileDrop format is
      // returned; otherwise the result is null, which the type check below rejects.
      var dropped = e.Data.GetData(DataFormats.FileDrop, false);

      if (!(dropped is string[]))
      {
        return;
      }
      string[] path = dropped as string[];

      // An empty path array returns before indexing, so path[0] cannot go out of range.
      if (path.Length == 0)
      {
        return;
      }

      var file = path[0];
    }

    private void KeyDown_V()
    {
      // Nothing in this class hides the grid again once it is shown.
      gdKey_V.Visibility = Visibility.Visible;
    }

    private void Page_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {

    }

    /// <summary>
    /// This page is reached only from lblCreateMark, which the constructor shows on the Mivalia
    /// line alone.
    /// </summary>
    private QXCreateMrkPage _qXCreateMrkPage;
    /// <summary>
    /// Same lazy, cached navigation as the other tool labels.
    /// </summary>
    private void lblCreateMark_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (_qXCreateMrkPage == null)
        {
            _qXCreateMrkPage = new QXCreateMrkPage();
        }
        Frame.NavigationService.Navigate(_qXCreateMrkPage);
        Frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
        _qXCreateMrkPage.Visibility = Visibility.Visible;
    }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the page re-enters the visual tree, and reassigning
            // the same texts is harmless. FindResource throws if a key is not found, and the as
            // cast yields null for a resource that is not a string.
            if (Config.VersionLine == "TTA" || Config.VersionLine == "ATL")
            {
                lblPlotMap.Text = FindResource("sharePOSMap2") as string;
                lblZTMarkConvert.Text = FindResource("markParser2") as string;
            }
        }
    }
}
