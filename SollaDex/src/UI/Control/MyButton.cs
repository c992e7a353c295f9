using System.Windows.Controls;

namespace SollaDex.UI.Control
{
    /// <summary>
    /// The program's push button; it looks and behaves as a Button.
    /// </summary>
    public class MyButton : Button
    {
    }
}
