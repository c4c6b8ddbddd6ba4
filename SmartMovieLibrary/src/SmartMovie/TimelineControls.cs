using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartMovie
{
    /// <summary>
    /// The timeline's tracks, one TrackControl per TrackStructure item.
    /// </summary>
    public class TrackTreeControl : ItemsControl
    {
        public TrackTreeControl()
        {
            ItemTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(TrackControl)) };
        }

        /// <summary>
        /// Builds the track controls again, so their panels read the tracks of a new document.
        /// </summary>
        public void RefreshTrack()
        {
            Items.Refresh();
        }
    }

    /// <summary>
    /// One track row: a GenericTrackPanel showing the track of its TrackStructure over the visible
    /// time window of the BaseControl it sits in.
    /// </summary>
    public class TrackControl : Border
    {
        public readonly GenericTrackPanel trackPanel = new GenericTrackPanel { GenericViewID = "TimelineView", Height = 60, Background = Brushes.Transparent };

        public TrackControl()
        {
            Child = trackPanel;
            trackPanel.SetBinding(GenericPanel.TrackStructureProperty, new Binding());
            BindToTimeline(GenericTrackBasePanel.SequenceModelProperty, "SequenceModel");
            BindToTimeline(GenericTrackPanel.VisibleStartTimeProperty, "VisibleStartTime");
            BindToTimeline(GenericTrackPanel.VisibleTimespanProperty, "VisibleTimespan");
        }

        private void BindToTimeline(DependencyProperty property, string path)
        {
            trackPanel.SetBinding(property, new Binding(path) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(BaseControl), 1) });
        }
    }

    /// <summary>
    /// The trim handles of a track.
    /// </summary>
    public class TrimArrowsControl : Control
    {
        public ITrackViewStructure TrackStructure { get; set; }
    }

    /// <summary>
    /// The playhead over the tracks: a line at ScrubberTime. Dragging it seeks the timeline.
    /// </summary>
    public class ScrubberControl : TimeRangeControlBase
    {
        protected override double GetTimeFromX(double x)
        {
            return VisibleStartTime + GetDiffTimeFromX(x);
        }

        protected override double GetXFromTime(double time)
        {
            return ActualWidth > 0 && VisibleTimespan > 0 ? (time - VisibleStartTime) / VisibleTimespan * ActualWidth : 0.0;
        }

        protected override double GetDiffTimeFromX(double x)
        {
            return ActualWidth > 0 ? x * VisibleTimespan / ActualWidth : 0.0;
        }

        protected override void OnScrubberTimeChanged()
        {
            InvalidateVisual();
        }

        protected override void OnVisibleStartTimeChanged()
        {
            InvalidateVisual();
        }

        protected override void OnVisibleTimespanChanged()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Only the line and its handle are drawn, so the rest of the tracks stays open to the mouse
        /// and to drops.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double x = GetXFromTime(ScrubberTime);
            if (x < 0 || x > ActualWidth)
            {
                return;
            }
            dc.DrawRectangle(Brushes.Red, null, new Rect(x - 4, 0, 9, 10));
            dc.DrawLine(new Pen(Brushes.Red, 1), new Point(x, 0), new Point(x, ActualHeight));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            CaptureMouse();
            Seek(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Seek(e);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            TimelineModel model = Model;
            if (model != null)
            {
                model.IsScrubbing = false;
            }
        }

        /// <summary>
        /// While scrubbing the timeline does not follow the preview's position.
        /// </summary>
        private void Seek(MouseEventArgs e)
        {
            TimelineModel model = Model;
            if (model != null)
            {
                model.IsScrubbing = true;
                model.ExecuteSeek(GetTimeFromX(e.GetPosition(this).X));
            }
            e.Handled = true;
        }

        private TimelineModel Model
        {
            get
            {
                BaseControl timeline = VisualTree.FindAssignableParent<BaseControl>(this);
                return timeline == null ? null : timeline.SequenceModel as TimelineModel;
            }
        }
    }

    public static class KeyboardUtil
    {
        public static bool IsCtrlKeyDown
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Control) != 0; }
        }

        public static bool IsShiftKeyDown
        {
            get { return (Keyboard.Modifiers & ModifierKeys.Shift) != 0; }
        }
    }

    public static class MouseUtil
    {
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out CustomWindowBase.POINT pt);

        /// <summary>
        /// The mouse position over the visual, read from the system cursor: during a drag and drop
        /// Mouse.GetPosition keeps the position from before the drag.
        /// </summary>
        public static Point GetPosition(Visual visual)
        {
            CustomWindowBase.POINT pt;
            GetCursorPos(out pt);
            return visual.PointFromScreen(new Point(pt.x, pt.y));
        }
    }

    public static class CursorHelper
    {
        /// <summary>
        /// The timeline uses the system cursors only, so there are none of its own to free.
        /// </summary>
        public static void ShutDown()
        {
        }
    }
}
