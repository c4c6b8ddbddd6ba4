using System.Windows.Controls;

namespace SmartMovie
{
    /// <summary>
    /// Base of the controls an ItemsPanelBase makes for its items; the item is the DataContext.
    /// </summary>
    public class ItemsPanelControl : UserControl
    {
    }
}
