using System.Windows.Controls;

namespace SollaDex.UI.RightFrame.Control
{
    /// <summary>
    /// The program's single-line text box; it looks and behaves as a TextBox.
    /// </summary>
    public class MyTextBox : TextBox
    {
    }
}
