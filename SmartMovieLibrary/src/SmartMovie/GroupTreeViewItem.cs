/*
 * Container classes for a grouped tree. Double-clicking a header toggles its expansion, focusing
 * an item marks its bound node as selected, and custom Up and Down keys move focus across
 * categories. Each level's GetContainerForItemOverride picks the container for the level below:
 * MainGroupTreeViewItem creates GroupTreeViewItem children, which create more of their own type,
 * while tag levels create TagTreeViewItem. Keyboard movement uses only containers the
 * ItemContainerGenerator has already created, so an item with no container ends the search. Tag
 * items also raise drag and selection routed events for handlers further up the tree.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartMovie
{
	/// <summary>
	/// Toggles expansion on double-click only while the pointer is over this item's own header
	/// part, so a double-click in a child row does not collapse the parent.
	/// </summary>
	public class DoubleClickTreeViewItem : TreeViewItem
	{
		#region Fields

		/// <summary>
		/// Header part found by name in the template; it stays null when the template has no
		/// PART_Header, and then double-click never toggles.
		/// </summary>
		UIElement _headerPresenter;

		#endregion //Fields

		#region Overrides

		/// <summary>
		/// Nested levels use this class too, so double-click toggling works at every depth.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new DoubleClickTreeViewItem();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_headerPresenter = this.GetTemplateChild( "PART_Header" ) as UIElement;
		}

		protected override void OnMouseDoubleClick( MouseButtonEventArgs e )
		{
			base.OnMouseDoubleClick( e );
			if( _headerPresenter != null
				&& _headerPresenter.IsMouseOver )
			{
				IsExpanded = !IsExpanded;
				e.Handled = true;
			}
		}

		#endregion //Overrides
	}

	/// <summary>
	/// Shared base that links keyboard focus to node selection and finds the item shown last on
	/// screen, which Up-key navigation needs.
	/// </summary>
	public class GroupTreeViewItemBase : DoubleClickTreeViewItem
	{
		protected override void OnMouseLeftButtonUp( MouseButtonEventArgs e )
		{
			e.Handled = true;
			base.OnMouseLeftButtonUp( e );
			// NOTICE: Keyboard focus should be set when the mouse button is up. If it is set with base.OnMouseLeftButtonDown(e),
			//         the mouse button up event will no longer propagates to treeview that cause a bug with clearing selection if 
			//         tagview scrolls away from the previously selected tag.
			Keyboard.Focus( this );
		}

		protected override void OnGotFocus( RoutedEventArgs e )
		{
			// Reacts only when this item itself got focus, not when focus bubbled up from a
			// descendant, so a parent node is not selected along with its child.
			if( e.Source == e.OriginalSource )
			{
				base.OnGotFocus( e );
				GroupTreeNode node = DataContext as GroupTreeNode;
				if( node != null)
				{
					node.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// Walks down through the last child of each expanded level and stops at a collapsed item
		/// or at a last child with no container yet. It returns item itself when item is collapsed.
		/// Example: expanded A whose last child B is collapsed returns B.
		/// </summary>
		protected static TreeViewItem FindLastFocusableItem( TreeViewItem item )
		{
			var container = item;
			bool done = false;
			while( !done && container != null )
			{
				if( !container.IsExpanded )
				{
					done = true;
				}
				else
				{
					int lastIndex = container.Items.Count - 1;
					var lastContainer = container.ItemContainerGenerator.ContainerFromIndex( lastIndex ) as TreeViewItem;
					if( lastContainer == null )
					{
						done = true;
					}
					else
					{
						container = lastContainer;
					}
				}
			}

			return container;
		}

		/// <summary>
		/// Finds the item just above a top-level category. If the previous category is collapsed or
		/// empty, that category's header is returned. Otherwise it returns the last item inside the
		/// last visible subgroup view, checking subgroups from the end backwards. It returns null
		/// for the first category or when the previous container does not exist yet.
		/// </summary>
		protected static TreeViewItem FindLastFocusableItemInPreviousCategory( TreeViewItem mainGroupItem )
		{
			TreeView tv = VisualTree.FindAssignableParent<TreeView>( mainGroupItem );
			var index = tv.ItemContainerGenerator.IndexFromContainer( mainGroupItem );

			if( index > 0 )
			{
				var previousItem = tv.ItemContainerGenerator.ContainerFromIndex( index - 1 ) as TreeViewItem;
				if( previousItem != null )
				{
					if( previousItem.IsExpanded
						&& previousItem.Items.Count > 0 )
					{
						var subgroupIndex = previousItem.Items.Count - 1;
						TreeViewItem itemInPreviousCategory = null;
						do
						{
							var subgroupItem = previousItem.ItemContainerGenerator.ContainerFromIndex( subgroupIndex ) as TreeViewItem;
							// Each subgroup holds its own inner TreeView; a hidden one is skipped
							// and the subgroup before it is tried.
							var groupView = VisualTree.FindAssignableChild<TreeView>( subgroupItem );
							if( groupView.Visibility == Visibility.Visible )
								itemInPreviousCategory = groupView.ItemContainerGenerator.ContainerFromIndex( groupView.Items.Count - 1 ) as TreeViewItem;

							subgroupIndex--;
						}
						while( itemInPreviousCategory == null
							&& subgroupIndex >= 0 );

						// If every subgroup view is hidden, the previous category header itself
						// becomes the target.
						if( itemInPreviousCategory != null )
							return FindLastFocusableItem( itemInPreviousCategory );
						else
							return previousItem;
					}
					else
					{
						return previousItem;
					}
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Top-level category container whose children are GroupTreeViewItem subgroups; it takes over
	/// Up and Down only for keys that come from this item.
	/// </summary>
	public class MainGroupTreeViewItem : GroupTreeViewItemBase
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new GroupTreeViewItem();
		}

		protected override void OnKeyDown( KeyEventArgs e )
		{
			// Keys raised by nested items get the default TreeViewItem handling.
			if( !( e.OriginalSource is MainGroupTreeViewItem ) )
			{
				base.OnKeyDown( e );
				return;
			}

			if( e.Key == Key.Down )
			{
				if( IsExpanded 
					&& Items.Count > 0 )
				{
					// Focus the first subgroup item
					TreeViewItem subgroupItem = this;
					do
					{
						// Repeats the child search until a focusable TreeViewItem turns up or none
						// is left.
						subgroupItem = VisualTree.FindAssignableChild<TreeViewItem>( subgroupItem , false);
					} while( subgroupItem != null
						&& subgroupItem.Focusable == false );

					if( subgroupItem != null )
						Keyboard.Focus( subgroupItem );
				}
				else
				{
					// Focus the next category
					TreeView tv = VisualTree.FindAssignableParent<TreeView>( this );
					var index = tv.ItemContainerGenerator.IndexFromContainer( this );
					// Tries each following category in turn. Keyboard.Focus returns the element
					// that ends up focused, so getting this item back means the next one refused
					// focus and the loop moves on. Example: from index 2 of 5 it tries 3, then 4
					// if 3 refused.
					while( index < tv.Items.Count - 1 )
					{
						index++;
						var nextItem = tv.ItemContainerGenerator.ContainerFromIndex( index ) as TreeViewItem;
						var focusedElement = Keyboard.Focus( nextItem );
						if( focusedElement != this )
							break;
					}
				}

				// Down is always marked handled, even when no item took focus, so the default
				// movement does not run.
				e.Handled = true;
			}
			else if( e.Key == Key.Up )
			{
				// Focus the last item in previous category
				TreeViewItem item = this;
				TreeViewItem itemInPreviousCategory = null;
				// If focus cannot leave item, the target that refused becomes the new starting
				// point and the search moves one category further up. It stops once a target takes
				// focus or none is found.
				do
				{
					itemInPreviousCategory = FindLastFocusableItemInPreviousCategory( item );
					if( itemInPreviousCategory != null )
					{
						var focusedElement = Keyboard.Focus( itemInPreviousCategory );
						if( focusedElement == item )
							item = itemInPreviousCategory;
					}
				}
				while( itemInPreviousCategory != null
					&& item == itemInPreviousCategory );

				e.Handled = true;
			}

			if( e.Handled == false )
				base.OnKeyDown( e );
		}
	}

	/// <summary>
	/// Subgroup container; deeper nested levels use this same type.
	/// </summary>
	class GroupTreeViewItem : GroupTreeViewItemBase
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new GroupTreeViewItem();
		}

		protected override void OnKeyDown( KeyEventArgs e )
		{
			if( e.Handled == false )
				base.OnKeyDown( e );
		}

		private MainGroupTreeViewItem GetMainGroupTreeViewItemAndIndex( out int index )
		{
			TreeView tv = VisualTree.FindAssignableParent<TreeView>( this );
			TreeViewItem mainItem = VisualTree.FindAssignableParent<TreeViewItem>( tv );
			var mainGroupItem = VisualTree.FindAssignableParent<MainGroupTreeViewItem>( mainItem );
			index = mainGroupItem.ItemContainerGenerator.IndexFromContainer( mainItem );
			return mainGroupItem;
		}
	}

	/// <summary>
	/// Leaf container for tags. A left press raises a drag request with the original press and then
	/// a selection event with the pointer position relative to the item.
	/// </summary>
	class TagTreeViewItem : GroupTreeViewItem
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new TagTreeViewItem();
		}

		protected override void OnMouseLeftButtonDown( MouseButtonEventArgs e )
		{
			base.OnMouseLeftButtonDown( e );

			var args = new DragManager.RequestBeginDragEventArgs( DragManager.RequestBeginDragEvent );
			args.MouseDownEventArgs = e;
			this.RaiseEvent( args );

			var selectArgs = new SelectionAdorner.SelectEventArgs( SelectionAdorner.SelectEvent );
			selectArgs.MousePosition = e.GetPosition( this );
			this.RaiseEvent( selectArgs );
		}

		protected override void OnGotFocus( RoutedEventArgs e )
		{
			// Same own-source check as the base, so focus arriving from a child raises no
			// selection.
			if( e.Source == e.OriginalSource )
			{
				base.OnGotFocus( e );

				var selectArgs = new SelectionAdorner.SelectEventArgs( SelectionAdorner.SelectEvent );
				// A focus change made from the keyboard has no mouse position, so the item's
				// centre, from its laid-out size, is sent instead.
				selectArgs.MousePosition = TranslatePoint( new Point(ActualWidth / 2, ActualHeight / 2), this );
				this.RaiseEvent( selectArgs );
			}
		}
	}
}
