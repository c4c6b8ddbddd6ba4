/*
 * Tree view whose item containers are PassiveTreeViewItem, which ignores left clicks.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
    public class PassiveTreeView : TreeView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PassiveTreeViewItem();
        }
    }
}
