/*
 * Opens one of two modal windows on the UI thread, chosen by a string, and connects each window's
 * confirm action to a page script called through JsSend.SurveyAreaPlanningScriptAsync. Any other
 * window type does nothing.
 */
using SollaDex.GIS.UI.CommonWindows;
using System.CodeDom;
using System.Windows;

namespace SollaDex.Helper
{
    public class ShowSubWinHelper
    {
        //展示框选窗口
        public static void showSubWin(string winType, string param)
        {
            // Invoke blocks the caller until the delegate finishes, and because ShowDialog is
            // modal, that means until the window closes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                switch (winType)
                {
                    //开启修改框选半径
                    case "openChangeRadius":
                        {
                            DistanceWindow lsDw = new DistanceWindow
                            {
                                ConfirmBtnAction = (sendParam) =>
                                {
                                    JsSend.SurveyAreaPlanningScriptAsync("expandPolygon", sendParam);
                                },
                                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                                Owner = Application.Current.MainWindow
                            };
                            lsDw.ShowDialog();
                        }
                        break;
                    //打开修改样式窗口
                    case "showStyleBox":
                        {
                            PolygonWindow lsPw = new PolygonWindow
                            {
                                ConfirmBtnAction = (sendParam) =>
                                {
                                    JsSend.SurveyAreaPlanningScriptAsync("getPoygoneInfo", sendParam);
                                },
                                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                                
                            };
                            // The style window receives the page's data before it is shown, and
                            // its owner is set after construction so that it centres on the main
                            // window.
                            lsPw.HandlePolygonData(param);
                            lsPw.Owner = Application.Current.MainWindow;
                            lsPw.ShowDialog();
                        }
                        break;
                    default:
                        break;
                }
            });
        }
    }
}
