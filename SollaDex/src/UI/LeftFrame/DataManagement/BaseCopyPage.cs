/*
 * Base WPF page whose RefreshFlight hook does nothing unless a subclass overrides it.
 */
using System.Windows.Controls;

namespace SollaDex.UI.LeftFrame.DataManagement
{
    public class BaseCopyPage:Page
    {
        public virtual void RefreshFlight()
        {
        }
    }
}
