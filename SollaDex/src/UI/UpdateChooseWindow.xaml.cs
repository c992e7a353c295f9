/*
 * Lets the user pick one of two update variants, then hides itself and runs a modal UpdateWindow
 * carrying TargetVersion and the chosen isWinSix value. Exit closes it with DialogResult false.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace SollaDex.UI
{
    /// <summary>
    /// Interaction logic for UpdateChooseWindow.xaml
    /// </summary>
    public partial class UpdateChooseWindow : Window
    {
        /// <summary>
        /// Starts as true; each choice button overwrites it before Update reads it.
        /// </summary>
        public bool isWinSix { get; private set; }
        public Version TargetVersion { get; set; }    // updateWindow窗口的内容

        public UpdateChooseWindow()
        {
            InitializeComponent();

            isWinSix = true;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnSix_Click(object sender, RoutedEventArgs e)
        {
            isWinSix = true;
            this.Hide();
            Update();
        }

        private void btnThree_Click(object sender, RoutedEventArgs e)
        {
            isWinSix = false;
            this.Hide();
            Update();
        }

        /// <summary>
        /// StartUpdate is called before ShowDialog, which blocks here until UpdateWindow closes.
        /// This window stays hidden, not closed.
        /// </summary>
        private void Update()
        {
            UpdateWindow ui = new UpdateWindow()
            {
                TargetVersion = this.TargetVersion,
                IsWinSix = isWinSix
            };
            ui.StartUpdate();
            ui.ShowDialog();
        }
    }
}
