using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
    /// <summary>
    /// Lays its items out in rows of equal cells. Subclasses give the items, the cell size and the
    /// control made for an item; when the items change, a control whose item matches is kept.
    /// Cells in rows outside the scrolled viewport are hidden.
    /// </summary>
    public abstract class ItemsPanelBase : Panel, IScrollItem
    {
        /// <summary>
        /// The shown part of the panel; zero-sized until its ScrollViewer reports it.
        /// </summary>
        protected Rect _viewportRect;
        private List<ItemsPanelControl> _controls = new List<ItemsPanelControl>();

        public ItemsPanelBase()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnLoaded;
            DataContextChanged += OnDataContextChanged;
        }

        #region Overridables
        protected abstract double ChildWidth { get; }
        protected abstract double ChildHeight { get; }
        protected abstract double MinSpace { get; }
        /// <summary>
        /// 0 collapses the panel.
        /// </summary>
        protected abstract int ExpandState { get; }
        protected abstract List<IItemsPanelItem> PanelChildren { get; }
        /// <summary>
        /// Makes the control of an item and adds it to Children.
        /// </summary>
        protected abstract ItemsPanelControl CreateItem(IItemsPanelItem item);
        protected abstract bool ComparePanelItem(IItemsPanelItem c, IItemsPanelItem t);
        protected abstract void ReMeasureOverride();

        protected virtual HorizontalAlignment HorizontalChildAlignment
        {
            get { return HorizontalAlignment.Center; }
        }

        /// <summary>
        /// Whether MinSpace also separates the cells of a row.
        /// </summary>
        protected virtual bool NeedHoriSpace
        {
            get { return true; }
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            ScrollItemsManager.Register(this);
            RefreshVisualCore();
        }

        protected virtual void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            ScrollItemsManager.Unregister(this);
        }

        protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshVisualCore();
        }

        protected virtual int GetItemCount()
        {
            List<IItemsPanelItem> items = PanelChildren;
            return items == null ? 0 : items.Count;
        }

        /// <summary>
        /// An unbounded width puts every item in one row.
        /// </summary>
        protected virtual int CalculateChildrenPerRow(double availableWidth)
        {
            if (double.IsInfinity(availableWidth) || double.IsNaN(availableWidth))
            {
                return Math.Max(1, GetItemCount());
            }
            return Math.Max(1, (int)(availableWidth / (ChildWidth + HoriSpace) + 0.0001));
        }

        protected virtual Rect GetTargetRect()
        {
            return _viewportRect;
        }
        #endregion

        public void SetViewport(Rect viewportRect, Point transPt)
        {
            _viewportRect = viewportRect;
            InvalidateArrange();
        }

        /// <summary>
        /// The constraint of the last measure.
        /// </summary>
        protected Size ConstraintSize { get; private set; }

        private double HoriSpace
        {
            get { return NeedHoriSpace ? MinSpace : 0; }
        }

        protected bool IsIntersect(Rect first, Rect second)
        {
            return first.IntersectsWith(second);
        }

        protected List<IItemsPanelItem> GetSelectItems()
        {
            List<IItemsPanelItem> items = PanelChildren;
            return items == null ? new List<IItemsPanelItem>() : items.FindAll(item => item.IsSelected);
        }

        /// <summary>
        /// Pairs the items with controls in item order: a control whose item matches takes the new
        /// item, others are made by CreateItem; controls left unpaired are removed.
        /// </summary>
        protected void RefreshVisualCore()
        {
            List<ItemsPanelControl> controls = new List<ItemsPanelControl>();
            foreach (IItemsPanelItem item in PanelChildren ?? new List<IItemsPanelItem>())
            {
                ItemsPanelControl control = _controls.Find(c => c.DataContext is IItemsPanelItem && ComparePanelItem((IItemsPanelItem)c.DataContext, item));
                if (control != null)
                {
                    _controls.Remove(control);
                    control.DataContext = item;
                }
                else
                {
                    control = CreateItem(item);
                }
                if (control != null)
                {
                    controls.Add(control);
                }
            }
            foreach (ItemsPanelControl control in _controls)
            {
                Children.Remove(control);
            }
            _controls = controls;
            InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            ConstraintSize = constraint;
            int count = GetItemCount();
            if (ExpandState == 0 || count == 0)
            {
                return new Size(0, 0);
            }
            foreach (UIElement child in Children)
            {
                child.Measure(new Size(ChildWidth, ChildHeight));
            }
            int perRow = CalculateChildrenPerRow(constraint.Width);
            int rows = (count + perRow - 1) / perRow;
            return new Size(perRow * (ChildWidth + HoriSpace), rows * (ChildHeight + MinSpace));
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            int perRow = CalculateChildrenPerRow(ConstraintSize.Width);
            double left = HorizontalChildAlignment == HorizontalAlignment.Left ? 0 : Math.Max(0, (finalSize.Width - perRow * (ChildWidth + HoriSpace)) / 2);
            Rect target = GetTargetRect();
            for (int i = 0; i < _controls.Count; i++)
            {
                Rect cell = new Rect(left + (i % perRow) * (ChildWidth + HoriSpace), (i / perRow) * (ChildHeight + MinSpace), ChildWidth, ChildHeight);
                _controls[i].Arrange(cell);
                // Until the viewport is known every row is shown.
                bool shown = target.Height <= 0 || (cell.Bottom > target.Top && cell.Top < target.Bottom);
                _controls[i].Visibility = shown ? Visibility.Visible : Visibility.Hidden;
            }
            return finalSize;
        }
    }
}
