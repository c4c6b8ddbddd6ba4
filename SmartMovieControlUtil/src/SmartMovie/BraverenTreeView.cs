using System.Windows.Controls;

namespace SmartMovie
{
    /// <summary>
    /// Tree view base of the library's folder tree; subclasses give the item containers.
    /// </summary>
    public class BraverenTreeView : TreeView
    {
    }
}
