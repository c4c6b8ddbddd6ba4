using System.Windows;

namespace SmartMovie
{
    /// <summary>
    /// Selection marking: an item raises SelectEvent with the point it was selected at.
    /// </summary>
    public class SelectionAdorner
    {
        public static readonly RoutedEvent SelectEvent = EventManager.RegisterRoutedEvent(
            "Select", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectionAdorner));

        public class SelectEventArgs : RoutedEventArgs
        {
            public SelectEventArgs(RoutedEvent routedEvent)
                : base(routedEvent)
            {
            }

            public Point MousePosition { get; set; }
        }
    }
}
