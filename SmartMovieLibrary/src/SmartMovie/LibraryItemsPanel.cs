/*
 * Lays out the items of the one LibraryGroup held in its DataContext: it creates a
 * LibraryItemControl for each entry of the group's DBItems and sizes each child so that a row
 * holds a count derived from the group's display ratio. While loaded it listens to the group's
 * PropertyChanged, moves that subscription when the DataContext changes, and redraws on
 * notifications. For LibraryItems it hit-tests its children against a selection rectangle and
 * reports the record IDs of the selected items.
 */
using System.ComponentModel;
using System.Windows;

namespace SmartMovie
{
    public class LibraryItemsPanel : ItemsPanelBase
    {
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            if(Group != null)
            {
                // Removing before adding keeps at most one subscription, even if Loaded runs again
                // after DataContextChanged has already subscribed.
                Group.PropertyChanged -= OnGroupPropertyChanged;
                Group.PropertyChanged += OnGroupPropertyChanged;
            }
        }

        /// <summary>
        /// The handler leaves the old group; the new group gets it now if the panel is loaded,
        /// else when it loads.
        /// </summary>
        protected override void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is LibraryGroup)
            {
                (e.OldValue as LibraryGroup).PropertyChanged -= OnGroupPropertyChanged;
            }
            // At this point Group already reads the new DataContext.
            if (Group != null && IsLoaded)
            {
                Group.PropertyChanged -= OnGroupPropertyChanged;
                Group.PropertyChanged += OnGroupPropertyChanged;
            }
            base.OnDataContextChanged(sender, e);
        }

        protected override void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnUnLoaded(sender, e);
            if (Group != null)
            {
                // After unloading, group notifications no longer redraw this panel.
                Group.PropertyChanged -= OnGroupPropertyChanged;
            }
        }

        void OnGroupPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A ratio change needs a remeasure because ChildWidth and ChildHeight depend on it;
            // the "RefreshCore" notification only redraws.
            if (e.PropertyName == "ItemDisplayRatio")
            {
                RefreshVisualCore();
                ReMeasureOverride();
            }
            else if (e.PropertyName == "RefreshCore")
            {
                RefreshVisualCore();
            }
        }

        protected override void ReMeasureOverride()
        {
            MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
        }

        /// <summary>
        /// 根据传入的点坐标来选择item，不能很具传入的坐标形成item
        /// </summary>
        public void SelectItems(Point lt, Point rb,ref LibraryItem libItem, bool isMultiSelect = true,bool isFaceTab = false)
        {
            // Each child's rectangle is its top-left point mapped into this panel plus ChildWidth
            // by ChildHeight, not its actual size. Multi-select sets IsSelected on every hit and
            // clears nothing. Single-select stores the first hit in libItem and stops without
            // changing IsSelected. With isFaceTab, items that are not in the group's DBItems are
            // skipped.
            Rect selectionRect = new Rect(lt, rb);
            for (int i = 0; i < Children.Count; i++)
            {
                FrameworkElement child = Children[i] as FrameworkElement;
                if (child != null)
                {
                    LibraryItem item = child.DataContext as LibraryItem;
                    if(item !=null)
                    {
                        if(isFaceTab == true && !Group.DBItems.Contains(item))
                        {
                            continue;
                        }
                        Point tl = child.TransformToVisual(this).Transform(new Point(0, 0));
                        Rect controlRect = new Rect(tl.X, tl.Y, ChildWidth, ChildHeight);
                        if (IsIntersect(controlRect, selectionRect))
                        {
                            if (!isMultiSelect)
                            {
                                libItem = item;
                                break;
                            }
                            item.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The IDs follow the order returned by GetSelectItems; duplicates across groups are
        /// removed by LibraryItems.
        /// </summary>
        public System.Collections.Generic.List<uint> GetSelectRecords()
        {
            System.Collections.Generic.List<IItemsPanelItem> items = GetSelectItems();
            System.Collections.Generic.List<uint> records = new System.Collections.Generic.List<uint>();
            foreach (IItemsPanelItem item in items)
            {
                var lItem = item as LibraryItem;
                records.Add(lItem.RecordID);
            }
            return records;
        }

        protected override ItemsPanelControl CreateItem(IItemsPanelItem item)
        {
            var child = new LibraryItemControl();
            child.DataContext = item;
            Children.Add(child);
            return child;
        }

        /// <summary>
        /// Two items are equal only when both are LibraryItems with the same RecordID; any other
        /// pair compares unequal.
        /// </summary>
        protected override bool ComparePanelItem(IItemsPanelItem c, IItemsPanelItem t)
        {
            if(!(c is LibraryItem) || !(t is LibraryItem))
            {
                return false;
            }
            return (c as LibraryItem).RecordID == (t as LibraryItem).RecordID;
        }

        /// <summary>
        /// For ratios 1 to 6 the count is 9 minus the ratio (1 gives 8, 6 gives 3); any other
        /// value, including 0 or a fraction, gives 4.
        /// </summary>
        int ItemRatioToCountConvert(double itemRatio)
        {
            if (itemRatio == 1)
            {
                return 8;
            }
            if (itemRatio == 2)
            {
                return 7;
            }
            if (itemRatio == 3)
            {
                return 6;
            }
            if (itemRatio == 4)
            {
                return 5;
            }
            if (itemRatio == 5)
            {
                return 4;
            }
            if (itemRatio == 6)
            {
                return 3;
            }
            return 4;
        }

        LibraryGroup Group
        {
            get
            {
                return DataContext as LibraryGroup;
            }
        }

        protected override double ChildWidth
        {
            get
            {
                // The count stays 0 only when there is no group, which selects the fixed default
                // width.
                int eachRowCount = 0;
                if (Group != null)
                {
                    eachRowCount = ItemRatioToCountConvert(Group.ItemDisplayRatio);
                }
                double width = ConstraintSize.Width;
                // An unbounded or undefined constraint, as from ReMeasureOverride, falls back to
                // the current rendered width.
                if (double.IsInfinity(width) || double.IsNaN(width))
                {
                    width = RenderSize.Width;
                }
                if (eachRowCount == 0)
                {
                    return LibraryPreviewDefinition.Instance.LibraryItemWidth;
                }

                // Example: width 1200 with ratio 2 gives 7 per row, so each child is about 171.4
                // wide.
                return width / eachRowCount;
            }
        }

        protected override double ChildHeight
        {
            get
            {
                // A width of 0, for example before the panel has any size, falls back to the fixed
                // default height.
                if (ChildWidth == 0)
                {
                    return LibraryPreviewDefinition.Instance.LibraryItemHeight;
                }
                // Example: a width of 160 gives a height of 110.
                return ChildWidth * 11.0 / 16.0;
            }
        }

        protected override double MinSpace
        {
            get
            {
                return LibraryPreviewDefinition.Instance.LibraryItemMinSpace;
            }
        }

        protected override int ExpandState
        {
            get
            {
                if (Group != null)
                {
                    return Group.ExpandState;
                }
                // Without a group, 1 is reported.
                return 1;
            }
        }

        protected override System.Collections.Generic.List<IItemsPanelItem> PanelChildren
        {
            get
            {
                // Returns null without a group or items; otherwise it returns a new list, so
                // changes the base class makes to it do not touch DBItems.
                if (Group == null || Group.DBItems == null)
                {
                    return null;
                }
                System.Collections.Generic.List<IItemsPanelItem> items = new System.Collections.Generic.List<IItemsPanelItem>();
                foreach (LibraryItem item in Group.DBItems)
                {
                    items.Add(item);
                }
                return items;
            }
        }
    }
}
