/*
 * Stacks one LibraryGroupControl per entry of the Groups list, top to bottom in list order.
 * RefreshCore matches each group to an existing control or creates one, and collapses controls
 * whose group is no longer listed. A new Groups list, SetViewport and RefreshItems all lead to
 * RefreshCore. Measure and arrange walk Groups in order and sum the heights; arrange also hides
 * groups outside the scrolled viewport and pins the header of the group under the scroll offset.
 * Selection and SelectedList walk the same order with the same running height and forward the work
 * to each group's LibraryItemsPanel. The Loaded and Unloaded handlers register and unregister the
 * control with ScrollItemsManager.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
    /// <summary>
    /// LibraryItemsControl.xaml 的交互逻辑
    /// </summary>
    public partial class LibraryItems : Panel, IScrollItem
    {
        /// <summary>
        /// Only Width and Height are used; ArrangeOverride places this rectangle at the origin.
        /// </summary>
        Rect _viewportRect;
        /// <summary>
        /// Its Y is the scroll offset, subtracted from each group's top for the viewport test and
        /// used to pin a group header.
        /// </summary>
        Point _transPt;

        public LibraryItems()
        {
            InitializeComponent();
        }
        public List<LibraryGroup> Groups
        {
            get { return (List<LibraryGroup>)GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }
        /// <summary>
        /// The callback fires when a different list is assigned; adding to or removing from the
        /// same list instance does not fire it, so RefreshItems must be called after such changes.
        /// </summary>
        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register("Groups", typeof(List<LibraryGroup>), typeof(LibraryItems), new PropertyMetadata(new PropertyChangedCallback(OnGroupsChanged)));
        public GroupByEnum GroupBy
        {
            get { return (GroupByEnum)GetValue(GroupByProperty); }
            set { SetValue(GroupByProperty, value); }
        }
        /// <summary>
        /// No change callback is registered, so setting this alone does not refresh the panel.
        /// </summary>
        public static readonly DependencyProperty GroupByProperty =
            DependencyProperty.Register("GroupBy", typeof(GroupByEnum), typeof(LibraryItems));

        public SortByEnum SortBy
        {
            get { return (SortByEnum)GetValue(SortByProperty); }
            set { SetValue(SortByProperty, value); }
        }
        /// <summary>
        /// Like GroupBy, it has no change callback and does not trigger a refresh.
        /// </summary>
        public static readonly DependencyProperty SortByProperty =
            DependencyProperty.Register("SortBy", typeof(SortByEnum), typeof(LibraryItems));

        public static void OnGroupsChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            LibraryItems libraryItems = d as LibraryItems;
            if (libraryItems != null)
            {
                libraryItems.RefreshCore();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollItemsManager.Register(this);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ScrollItemsManager.Unregister(this);
        }

        /// <summary>
        /// Searches Children in order, collapsed controls included, and returns the first match or
        /// null. With merge, each child's group is asked to Merge the incoming group until one
        /// returns true; without it, Compare decides.
        /// </summary>
        public LibraryGroupControl FindGroupControl(LibraryGroup group,bool merge = false)
        {
            foreach (var child in Children)
            {
                LibraryGroupControl gc = child as LibraryGroupControl;
                if(gc != null)
                {
                    var item = gc.DataContext as LibraryGroup;
                    if (item != null)
                    {
                        if(merge)
                        {
                            if(item.Merge(group))
                            {
                                return gc;
                            }
                        }
                        else
                        {
                            if (item.Compare(group))
                            {
                                return gc;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on GroupKey and FaceID together. On a match the incoming group's data is copied
        /// into the group object the control already holds, so the control keeps its DataContext
        /// instance.
        /// </summary>
        public LibraryGroupControl FindGroupControl_ByGroupID(LibraryGroup group)
        {
            foreach (var child in Children)
            {
                LibraryGroupControl gc = child as LibraryGroupControl;
                if (gc != null)
                {
                    var item = gc.DataContext as LibraryGroup;
                    if (item != null)
                    {
                        if (item.GroupKey == group.GroupKey && item.FaceID == group.FaceID)
                        {
                            item.CopyFrom(group);
                            return gc;
                        }

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// New controls are appended to Children, so Children order can differ from Groups order;
        /// layout looks controls up by group, and their position follows Groups order.
        /// </summary>
        LibraryGroupControl CreateGroup(LibraryGroup group)
        {
            LibraryGroupControl child = new LibraryGroupControl();
            child.DataContext = group;
            Children.Add(child);
            return child;
        }

        bool IsIntersect(Rect first, Rect second)
        {
            return first.IntersectsWith(second);
        }

        /// <summary>
        /// Lookup order per group: a merge match, then a key and face match, then a new control.
        /// Unmatched controls are collapsed rather than removed, so they stay available for later
        /// reuse.
        /// </summary>
        void RefreshCore()
        {
            // While the panel is not visible, changes are not applied until the next call.
            if(!IsVisible)
            {
                return;
            }
            System.Collections.Generic.List<LibraryGroupControl> availableGroups = new System.Collections.Generic.List<LibraryGroupControl>();
            // No list yet, or one cleared to null, shows no groups.
            foreach (var group in Groups ?? new List<LibraryGroup>())
            {
                LibraryGroupControl gc = FindGroupControl(group, true);
                if (gc == null)
                {
                    gc = FindGroupControl_ByGroupID(group);
                }
                if (gc == null)
                {
                    gc = CreateGroup(group);
                }
                if (gc != null)
                    availableGroups.Add(gc);
            }

            foreach (var child in (Children))
            {
                LibraryGroupControl gc = child as LibraryGroupControl;
                if (gc != null)
                {
                    if (availableGroups.Contains(gc))
                    {
                        gc.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        gc.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // Requests a new layout pass, so ArrangeOverride reapplies viewport visibility and
            // header offsets.
            this.InvalidateVisual();


        }
        /// <summary>
        /// 用于计算,所有需要显示的group所占的空间,这些空间加起来可能会过高,导致滚动条显示
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (Groups == null || Groups.Count == 0)
                return base.MeasureOverride(constraint);
            double height = 0;

            // A group whose control Compare cannot find adds no height. Each control is measured
            // at the panel width with unbounded height; groups of 200, 350 and 120 give a desired
            // height of 670.
            foreach (var child in Groups)
            {
                LibraryGroupControl gc = FindGroupControl(child, false);
                if (gc != null)
                {
                    gc.Measure(new Size(constraint.Width, double.PositiveInfinity));
                    height += gc.DesiredSize.Height;
                }
            }

            return new Size(constraint.Width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Groups == null || Groups.Count == 0)
                return base.ArrangeOverride(finalSize);

            double height = 0;

            // The viewport stays at the origin and the group rectangles are shifted up by the
            // scroll offset instead.
            Rect viewport = new Rect(0, 0, _viewportRect.Width, _viewportRect.Height);

            foreach (var child in Groups)
            {
                LibraryGroupControl gc = FindGroupControl(child,false);
                if(gc != null)
                {
                    Size desiredSize = gc.DesiredSize;
                    gc.Arrange(new Rect(0, height, finalSize.Width, desiredSize.Height));

                    Size renderSize = gc.RenderSize;
                    // Example: a group at running height 400 with rendered height 300 and offset
                    // 500 spans -100 to 200, which overlaps a viewport starting at 0, so it stays
                    // visible.
                    Rect groupRect = new Rect(0, height - _transPt.Y, renderSize.Width, renderSize.Height);

                    // Hidden rather than Collapsed keeps each control's arranged slot. This also
                    // overrides the Visible state that RefreshCore set for the listed groups.
                    gc.Visibility = IsIntersect(groupRect, viewport) ? Visibility.Visible : Visibility.Hidden;

                    double headerHeight = gc.headBar.Height;
                    // The header is pinned when the offset lies inside the group and the header's
                    // bottom stays inside it. With height 400, rendered 300, header 40 and Y 500:
                    // 100 ≥ 0 and 140 < 300, so the margin is 100. At Y 680, 320 is not below 300,
                    // so the margin resets and the header scrolls away.
                    if(gc.Visibility == Visibility.Visible && _transPt.Y - height >= 0 && _transPt.Y + headerHeight - height < renderSize.Height)
                    {
                        double offset = _transPt.Y - height;
                        gc.headBar.Margin = new Thickness(0, offset, 0, 0);
                    }
                    else
                    {
                        gc.headBar.Margin = new Thickness(0, 0, 0, 0);
                    }

                    // The running height advances by the arranged height, so the next group starts
                    // right below this one.
                    height += renderSize.Height;
                }
            }
            return base.ArrangeOverride(finalSize);
        }

        public void SetViewport(Rect viewportRect, Point transPt)
        {
            _viewportRect = viewportRect;
            _transPt = transPt;
            RefreshCore();
        }

        public void RefreshItems()
        {
            RefreshCore();
        }

        public LibraryItem GetLibraryItemUnderPoint(Point p)
        {
            LibraryItem libItem = null;
            // A point is tested as a zero-size rectangle in single-select mode; the result stays
            // null when no item is under it.
            SelectItems(p, p, ref libItem, false);
            return libItem;
        }

        public void SelectItems(Point lt, Point rb, ref LibraryItem libItem, bool isMultiSelect = true)
        {
            // This Rect constructor spans both points, so the corners may be given in either
            // order.
            Rect selectionRect = new Rect(lt, rb);
            double height = 0;
            foreach (var child in Groups)
            {
                LibraryGroupControl gc = FindGroupControl(child, false);
                if (gc != null)
                {
                    Size renderSize = gc.RenderSize;
                    // Group rectangles use the running height with no scroll offset, so lt and rb
                    // must be in this panel's own coordinates.
                    Rect groupRect = new Rect(0, height, renderSize.Width, renderSize.Height);
                    if (IsIntersect(groupRect, selectionRect))
                    {
                        
                            var itemsPanel = VisualTree.FindChild<LibraryItemsPanel>(gc);
                            if (itemsPanel != null)
                            {
                                // Each items panel hit-tests its children in its own coordinates,
                                // so both corners are mapped into it first.
                                Point panelLt = this.TransformToVisual(itemsPanel).Transform(lt);
                                Point panelRb = this.TransformToVisual(itemsPanel).Transform(rb);

                                // The same ref variable passes through every group that
                                // intersects, so a later group that finds an item replaces an
                                // earlier result.
                                itemsPanel.SelectItems(panelLt, panelRb, ref libItem, isMultiSelect);
                           }

                    }
                    height += renderSize.Height;
                }
            }
        }

        /// <summary>
        /// Gathers record IDs from each group's items panel in Groups order and keeps the first
        /// occurrence of each, so a record shown in several groups is listed once.
        /// </summary>
        public System.Collections.Generic.List<uint> SelectedList
        {
            get
            {
                System.Collections.Generic.List<uint> records = new System.Collections.Generic.List<uint>();
                foreach (var child in Groups)
                {
                    LibraryGroupControl gc = FindGroupControl(child, false);
                    if (gc != null)
                    {
                            var itemsPanel = VisualTree.FindChild<LibraryItemsPanel>(gc);
                            if (itemsPanel != null)
                            {
                                var selectRecords = itemsPanel.GetSelectRecords();
                                foreach(var item in selectRecords)
                                {
                                    if(!records.Contains(item))
                                    {
                                        records.Add(item);
                                    }
                                }
                            }
                    }
                }
                return records;
            }
        }
    }
}
