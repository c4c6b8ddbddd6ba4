using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartMovie
{
    /// <summary>
    /// Tree item that clicks never select, so selection is left to the timeline's own logic.
    /// </summary>
    public class PassiveTreeViewItem : TreeViewItem
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // the base method is not called so that IsSelected will not be set to true.
        }

        /// <summary>
        /// Child containers use the same type, so nested items don't select either.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PassiveTreeViewItem();
        }
    }
}
