/*
 * Empty WPF Page subclass with only a parameterless constructor.
 */
using System.Windows.Controls;

namespace SollaDex.UI.RightFrame
{
    public class BasePage : Page
    {
        public BasePage()
        {
        }
    }
}
