using System;
using System.Windows;
using System.Windows.Input;

namespace SollaDex.Tool
{
    /// <summary>
    /// Hosts every tool page in one Frame: MainPage navigates forward to a tool, the tool goes back.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Instance { get; private set; }

        /// <summary>
        /// Raised on Ctrl+Alt+V; MainPage then shows its hidden tools.
        /// </summary>
        public event Action KeyDownV;

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;
            frame.Navigate(new MainPage());
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) && Keyboard.IsKeyDown(Key.V))
            {
                KeyDownV?.Invoke();
            }
        }
    }
}
