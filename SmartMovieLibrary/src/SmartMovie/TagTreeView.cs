/*
 * Tree view whose item containers are TagTreeViewItem, so tag rows get drag and selection events.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
	public class TagTreeView : BraverenTreeView
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new TagTreeViewItem();
		}
	}
}
