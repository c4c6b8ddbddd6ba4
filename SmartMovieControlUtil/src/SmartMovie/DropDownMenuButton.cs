using System.Windows.Controls;

namespace SmartMovie
{
    /// <summary>
    /// A button whose further choices sit in its context menu.
    /// </summary>
    public class DropDownMenuButton : Button
    {
    }
}
