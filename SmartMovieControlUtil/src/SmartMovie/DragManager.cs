using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartMovie
{
    /// <summary>
    /// The data formats the library and the timeline exchange by drag and drop.
    /// </summary>
    public static class DragDropFormats
    {
        public const string DbRIDList = "SmartMovie.DbRIDList";
        public const string InsertClipHint = "SmartMovie.InsertClipHint";
        public const string LibraryGroup = "SmartMovie.LibraryGroup";
    }

    public static class DataObjectHelper
    {
        /// <summary>
        /// The data of the format, or null when the data object does not hold it.
        /// </summary>
        public static object GetData(IDataObject data, string format)
        {
            return data != null && data.GetDataPresent(format) ? data.GetData(format) : null;
        }

        /// <summary>
        /// Stores the object itself, so the drop target in this process gets the same instance.
        /// </summary>
        public static void SetDataNonSerialized(DataObject data, string format, object value)
        {
            data.SetData(format, value, false);
        }
    }

    public class CanDragEventArgs : EventArgs
    {
        public CanDragEventArgs(MouseEventArgs mouseEventArgs)
        {
            MouseEventArgs = mouseEventArgs;
        }

        public bool CanDrag { get; set; }
        public MouseEventArgs MouseEventArgs { get; private set; }
    }

    /// <summary>
    /// Filled by the BeginDrag handlers: the data to drag, the allowed effects and the feedback
    /// shown under the mouse.
    /// </summary>
    public class DraggingEventArgs : EventArgs
    {
        public DraggingEventArgs(MouseEventArgs mouseEventArgs)
        {
            MouseEventArgs = mouseEventArgs;
            AllowedEffects = DragDropEffects.None;
        }

        public MouseEventArgs MouseEventArgs { get; private set; }
        public IDataObject DataObject { get; set; }
        public DragDropEffects AllowedEffects { get; set; }
        public UIElement DragFeedback { get; set; }
        public Point? DragFeedbackOffset { get; set; }
    }

    public class DropEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Starts a drag from its element once the mouse moves far enough with the left button down.
    /// CanDrag decides whether to drag and BeginDrag supplies the data; QueryContinueDrag reports
    /// every running drag.
    /// </summary>
    public class DragManager
    {
        public static readonly RoutedEvent RequestBeginDragEvent = EventManager.RegisterRoutedEvent(
            "RequestBeginDrag", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DragManager));

        public class RequestBeginDragEventArgs : RoutedEventArgs
        {
            public RequestBeginDragEventArgs(RoutedEvent routedEvent)
                : base(routedEvent)
            {
            }

            public MouseButtonEventArgs MouseDownEventArgs { get; set; }
        }

        public static event QueryContinueDragEventHandler QueryContinueDrag;

        public event CanDragEventHandler CanDrag;
        public event DraggingEventHandler BeginDrag;

        private readonly UIElement _element;
        private Point? _mouseDownPosition;

        public DragManager(UIElement element)
        {
            _element = element;
            _element.PreviewMouseLeftButtonDown += OnMouseDown;
            _element.PreviewMouseMove += OnMouseMove;
            _element.PreviewMouseLeftButtonUp += OnMouseUp;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDownPosition = e.GetPosition(_element);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDownPosition = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!_mouseDownPosition.HasValue || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition(_element) - _mouseDownPosition.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            _mouseDownPosition = null;

            CanDragEventArgs canDragArgs = new CanDragEventArgs(e);
            CanDrag?.Invoke(_element, canDragArgs);
            if (!canDragArgs.CanDrag)
            {
                return;
            }
            DraggingEventArgs dragArgs = new DraggingEventArgs(e);
            BeginDrag?.Invoke(_element, dragArgs);
            if (dragArgs.DataObject == null)
            {
                return;
            }
            QueryContinueDragEventHandler onQuery = (s, args) => QueryContinueDrag?.Invoke(s, args);
            _element.QueryContinueDrag += onQuery;
            try
            {
                DragDrop.DoDragDrop(_element, dragArgs.DataObject, dragArgs.AllowedEffects);
            }
            finally
            {
                _element.QueryContinueDrag -= onQuery;
            }
        }
    }

    /// <summary>
    /// The picture of a dragged element, shown as its drag feedback; translucent unless isOpaque.
    /// </summary>
    public class DragFeedbackControl : Border
    {
        public DragFeedbackControl(UIElement element, bool isOpaque)
        {
            Width = element.RenderSize.Width;
            Height = element.RenderSize.Height;
            Background = new VisualBrush(element);
            Opacity = isOpaque ? 1 : 0.6;
        }
    }
}
