/*
 * Dialog window hosting the PolygonTabPage named polygon. HandlePolygonData passes incoming JSON
 * to it. Confirming collects SendData's JSON, hands it to ConfirmBtnAction and closes the window,
 * while cancel or close discard the edits.
 */
using SollaDex.UI.DefaultWindows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SollaDex.GIS.UI.CommonWindows
{
    /// <summary>
    /// PolygonWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PolygonWindow : WindowBase
    {
        public Action<string> ConfirmBtnAction { get; set; }

        public PolygonWindow()
        {
            InitializeComponent();
        }

        private void CloseWindowButtonDowm(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void MiniWindowButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void CancelButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void ConfirmButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An exception from SendData propagates out of this handler, so the callback is not
            // called and the window stays open.
            string value = polygon.SendData();
            ConfirmBtnAction?.Invoke(value);
            this.Close();
        }

        public void HandlePolygonData(string ReciveParam)
        {
            // Null or empty input is ignored, and the page keeps its default controls.
            if (string.IsNullOrEmpty(ReciveParam))
            {
                return;
            }
            polygon.RecevieData(ReciveParam);
        }
    }
}
