using System.Windows.Controls;

namespace SmartMovie
{
    /// <summary>
    /// The button the dialogs and the library bar place; its state is shown by its owner.
    /// </summary>
    public class StateButton : Button
    {
    }
}
