using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartMovie
{
    /// <summary>
    /// Tells each registered element which part of it its nearest ScrollViewer shows, in the
    /// element's own coordinates, whenever that viewer scrolls or changes size.
    /// </summary>
    public static class ScrollItemsManager
    {
        private static readonly Dictionary<IScrollItem, ScrollViewer> _items = new Dictionary<IScrollItem, ScrollViewer>();

        /// <summary>
        /// An element outside any ScrollViewer is not registered.
        /// </summary>
        public static void Register(IScrollItem item)
        {
            ScrollViewer viewer = VisualTree.FindAssignableParent<ScrollViewer>(item as DependencyObject);
            if (viewer == null)
            {
                return;
            }
            _items[item] = viewer;
            viewer.ScrollChanged -= OnScrollChanged;
            viewer.ScrollChanged += OnScrollChanged;
            Update(item, viewer);
        }

        public static void Unregister(IScrollItem item)
        {
            _items.Remove(item);
        }

        private static void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            foreach (var pair in _items.Where(pair => pair.Value == sender).ToList())
            {
                Update(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// The viewport rectangle goes with its top-left corner, the scrolled offset.
        /// </summary>
        private static void Update(IScrollItem item, ScrollViewer viewer)
        {
            Visual element = item as Visual;
            if (!viewer.IsAncestorOf(element))
            {
                return;
            }
            Rect viewport = viewer.TransformToDescendant(element).TransformBounds(new Rect(0, 0, viewer.ViewportWidth, viewer.ViewportHeight));
            item.SetViewport(viewport, viewport.TopLeft);
        }
    }
}
