/*
 * Lays out one child control per library group in fixed 144 by 106 cells on top of ItemsPanelBase,
 * giving the base its item list, count, cell sizes and an item comparer. When a new Groups list is
 * assigned, OnGroupsChanged selects one group: the one whose FaceID matches SelectedGroupFaceID,
 * or else the first. It may pass that FaceID to a LibraryView data context, then refreshes the
 * visuals. SelectGroup hit-tests a point against the realized item controls, updates each group's
 * IsSelected and reports the hit FaceID through its ref parameter. FindFaceSelectorItemControl
 * finds the realized control whose group compares or merges with a given group.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartMovie
{
    public class FaceSelectorPanel : ItemsPanelBase
    {
        #region 依赖属性
        /// <summary>
        /// Only assigning a different list runs OnGroupsChanged; adding to or removing from the
        /// current list in place does not, because the property value itself is unchanged.
        /// </summary>
        public List<LibraryGroup> Groups
        {
            get { return (List<LibraryGroup>)GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }
        public static readonly DependencyProperty GroupsProperty =
            DependencyProperty.Register("Groups", typeof(List<LibraryGroup>), typeof(FaceSelectorPanel), new PropertyMetadata(OnGroupsChanged));

        public LibraryGroup SelectedGroup
        {
            get { return (LibraryGroup)GetValue(SelectedGroupProperty); }
            set { SetValue(SelectedGroupProperty, value); }
        }
        public static readonly DependencyProperty SelectedGroupProperty =
            DependencyProperty.Register("SelectedGroup", typeof(LibraryGroup), typeof(FaceSelectorPanel));

        /// <summary>
        /// The default int.MaxValue means no preferred face. OnGroupsChanged never matches on it,
        /// even if a group really has that FaceID.
        /// </summary>
        public int SelectedGroupFaceID
        {
            get { return (int)GetValue(SelectedGroupFaceIDProperty); }
            set { SetValue(SelectedGroupFaceIDProperty, value); }
        }
        public static readonly DependencyProperty SelectedGroupFaceIDProperty =
            DependencyProperty.Register("SelectedGroupFaceID", typeof(int), typeof(FaceSelectorPanel), new PropertyMetadata(int.MaxValue));

        public static void OnGroupsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SmartMovieTraceLog.TraceLog("OnGroupsChanged", "OnGroupsChanged");
            FaceSelectorPanel panel = d as FaceSelectorPanel;

            if (panel != null)
            {
                // A null or empty list skips selection, but the visuals are still refreshed below.
                if (panel.Groups != null && panel.Groups.Count > 0)
                {
                    bool found = false;
                    foreach (LibraryGroup group in panel.Groups)
                    {
                        // Example: SelectedGroupFaceID 7 and groups with FaceIDs 3 and 7 select
                        // the second group and stop the loop. IsSelected on the other groups is
                        // left as it was.
                        if (group.FaceID == panel.SelectedGroupFaceID && panel.SelectedGroupFaceID != int.MaxValue)
                        {
                            found = true;
                            group.IsSelected = true;
                            panel.SelectedGroup = group;
                            break;
                        }
                    }

                    // No match, or no preferred face, falls back to the first group in the list.
                    if (!found)
                    {
                        panel.SelectedGroup = panel.Groups[0];
                        panel.Groups[0].IsSelected = true;
                    }

                    LibraryView libraryView = panel.DataContext as LibraryView;
                    // The view is only told the FaceID when a real group, not the create-group
                    // entry, is selected and face analysis is not running.
                    if(libraryView != null && !(panel.SelectedGroup is LibraryFaceCreateGroup) && libraryView.LibraryModel.IsFaceAnalyzing == false)
                    {
                        libraryView.SelectGroupFaceID = panel.SelectedGroup.FaceID;
                    }
                }

                panel.RefreshVisualCore();
            }
        }
        #endregion

        /// <summary>
        /// 创建子项控件，设定contorl的datacontext为databinding, 把control添加到本控件的visualchild中。
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override ItemsPanelControl CreateItem(IItemsPanelItem item)
        {
            // LibraryFaceCreateGroup items get their own control type; every other item gets a
            // FaceSelectorItemControl.
            FrameworkElement control = null;
            if (item is LibraryFaceCreateGroup)
            {
                control = new FaceCreateGroupControl();
            }
            else
            {
                control = new FaceSelectorItemControl();
            }

            control.DataContext = item;

            Children.Add(control);

            // The same control is returned viewed as an ItemsPanelControl, which is null if its
            // type does not derive from it.
            return control as ItemsPanelControl;
        }

        /// <summary>
        /// 比较两个panelitem,判断它们是否是同一个item
        /// </summary>
        /// <param name="c"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        protected override bool ComparePanelItem(IItemsPanelItem c, IItemsPanelItem t)
        {
            // Items of different runtime types never match, so the create-group entry and an
            // ordinary group with the same FaceID stay distinct.
            if (c.GetType() != t.GetType())
            {
                return false;
            }
            // Items that are not LibraryGroup instances compare as different even from themselves.
            if ((c is LibraryGroup) && (t is LibraryGroup))
            {
                return (c as LibraryGroup).FaceID == (t as LibraryGroup).FaceID;
            }
            return false;
        }

        protected override int CalculateChildrenPerRow(double availableWidth)
        {
            // The real width is ignored and the base is always asked for the count at unbounded
            // width, so the per-row count does not depend on the panel's size.
            return base.CalculateChildrenPerRow(double.PositiveInfinity);
        }

        /// <summary>
        /// Kept equal to the length of PanelChildren, which is empty when Groups is null.
        /// </summary>
        protected override int GetItemCount()
        {
            if (Groups != null)
            {
                return Groups.Count;
            }
            else
            {
                return 0;
            }
        }

        protected override void ReMeasureOverride()
        {
            // Measures with an unbounded size in both directions, whatever constraint the panel
            // was last given.
            base.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
        }

        protected override Rect GetTargetRect()
        {
            // The target rectangle starts at X 0 but keeps the viewport's Y, width and height.
            return new Rect(0.0, this._viewportRect.Y, this._viewportRect.Width, this._viewportRect.Height);
        }

        /// <summary>
        /// Only FaceSelectorItemControl children are examined, so create-group controls are never
        /// returned. With merge true, each data group's Merge result decides the match; otherwise
        /// Compare decides. The first match is returned, or null.
        /// </summary>
        public FaceSelectorItemControl FindFaceSelectorItemControl(LibraryGroup group, bool merge = false)
        {
            foreach (UIElement child in this.Children)
            {
                FaceSelectorItemControl itemControl = child as FaceSelectorItemControl;

                if (itemControl != null)
                {
                    LibraryGroup dataGroup = itemControl.DataContext as LibraryGroup;

                    if (dataGroup != null)
                    {
                        if (merge&&dataGroup.Merge(group))
                        {
                            return itemControl;
                        }
                        else if (!merge&&dataGroup.Compare(group))
                        {
                            return itemControl;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The point becomes a zero-size rectangle. Every group child is deselected unless its cell
        /// contains the point. faceID is left unchanged when no cell is hit.
        /// </summary>
        public void SelectGroup(Point mouseDownPt,ref int faceID)
        {
            Rect rect = new Rect(mouseDownPt, mouseDownPt);
            for (var i = 0; i < this.Children.Count; i++)
            {
                FrameworkElement child = this.Children[i] as FrameworkElement;

                if (child != null)
                {
                    LibraryGroup group = child.DataContext as LibraryGroup;

                    if (group != null)
                    {
                        FaceSelectorItemControl itemControl = FindFaceSelectorItemControl(group);

                        // Groups without a visible matching control are deselected and skipped, so
                        // hidden items cannot be hit.
                        if (itemControl == null || itemControl.IsVisible==false)
                        {
                            group.IsSelected = false;
                            continue;
                        }

                        // Finds the child's top-left corner in panel coordinates. The hit cell
                        // then uses the fixed ChildWidth and ChildHeight, not the control's actual
                        // size.
                        Point point = child.TransformToVisual(this).Transform(new Point());
                        Rect childRect = new Rect(point.X, point.Y, ChildWidth, ChildHeight);
                        if (base.IsIntersect(childRect, rect))
                        {
                            group.IsSelected = true;
                            SelectedGroup = group;//选中group
                            faceID = group.FaceID;
                        }
                        else
                        {
                            group.IsSelected = false;
                        }
                    }
                }
            }
        }

        protected override HorizontalAlignment HorizontalChildAlignment
        {
            get { return HorizontalAlignment.Left; }
        }

        protected override int ExpandState
        {
            get { return 1; }
        }
        protected override double ChildHeight
        {
            get { return 106; }
        }
        protected override double MinSpace
        {
            get
            {
                return 0.0;
            }
        }
        protected override double ChildWidth
        {
            get { return 144; }
        }
        protected override bool NeedHoriSpace
        {
            get { return false; }
        }

        /// <summary>
        /// Builds a new list on each access that holds the same group objects as Groups; an empty
        /// list is returned when Groups is null.
        /// </summary>
        protected override List<IItemsPanelItem> PanelChildren
        {
            get
            {
                List<IItemsPanelItem> list = new List<IItemsPanelItem>();

                if (Groups == null)
                {
                    return list;
                }

                foreach (LibraryGroup group in Groups)
                {
                    list.Add(group);
                }

                return list;
            }
        }

        public FaceSelectorPanel()
        {
        }
    }
}
