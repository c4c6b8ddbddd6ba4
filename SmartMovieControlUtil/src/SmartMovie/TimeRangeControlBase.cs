/*
 * Base for controls that show a horizontal window over a time axis. It holds the visible start and
 * length, a scrubber time, a selected range and a scroll state as bindable properties. Each time
 * property registers a static callback that forwards to a protected virtual hook, so subclasses
 * react to changes by overriding the hook; WPF calls these callbacks only when the effective value
 * changes. Subclasses also supply the conversions between horizontal positions and times, which
 * the base class itself never calls.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
    public abstract class TimeRangeControlBase : UserControl
    {
        #region DependencyProperties

        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register(nameof(VisibleStartTime), typeof(double), typeof(TimeRangeControlBase),
                new PropertyMetadata(OnVisibleStartTimeChanged));

        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register(nameof(VisibleTimespan), typeof(double), typeof(TimeRangeControlBase),
                new PropertyMetadata(OnVisibleTimespanChanged));

        public static readonly DependencyProperty ScrubberTimeProperty =
            DependencyProperty.Register(nameof(ScrubberTime), typeof(double), typeof(TimeRangeControlBase),
                new PropertyMetadata(OnScrubberTimeChanged));

        /// <summary>
        /// RangeStart and RangeEnd share one callback, so the hook does not say which end moved and
        /// a subclass reads both values.
        /// </summary>
        public static readonly DependencyProperty RangeStartProperty =
            DependencyProperty.Register(nameof(RangeStart), typeof(double), typeof(TimeRangeControlBase),
                new PropertyMetadata(OnRangeTimeChanged));

        public static readonly DependencyProperty RangeEndProperty =
            DependencyProperty.Register(nameof(RangeEnd), typeof(double), typeof(TimeRangeControlBase),
                new PropertyMetadata(OnRangeTimeChanged));

        /// <summary>
        /// ScrollState has no change callback, so changing it triggers no hook here.
        /// </summary>
        public static readonly DependencyProperty ScrollStateProperty =
            DependencyProperty.Register(nameof(ScrollState), typeof(ScrollState), typeof(TimeRangeControlBase),
                new PropertyMetadata(ScrollState.None));

        #endregion

        public double VisibleStartTime
        {
            get => (double) GetValue(VisibleStartTimeProperty);
            set => SetValue(VisibleStartTimeProperty, value);
        }

        public double VisibleTimespan
        {
            get => (double) GetValue(VisibleTimespanProperty);
            set => SetValue(VisibleTimespanProperty, value);
        }

        public double ScrubberTime
        {
            get => (double) GetValue(ScrubberTimeProperty);
            set => SetValue(ScrubberTimeProperty, value);
        }

        public double RangeStart
        {
            get => (double) GetValue(RangeStartProperty);
            set => SetValue(RangeStartProperty, value);
        }

        public double RangeEnd
        {
            get => (double) GetValue(RangeEndProperty);
            set => SetValue(RangeEndProperty, value);
        }

        public ScrollState ScrollState
        {
            get => (ScrollState) GetValue(ScrollStateProperty);
            set => SetValue(ScrollStateProperty, value);
        }

        //dont' let people instantiate
        protected TimeRangeControlBase() { }

        /// <summary>
        /// Example: a start of 10 and a timespan of 4 give an end of 14 and a center of 12. Both
        /// values are recomputed from the current property values on each read.
        /// </summary>
        protected double VisibleEndTime => VisibleStartTime + VisibleTimespan;
        protected double VisibleCenterTime => VisibleStartTime + VisibleTimespan / 2;

        protected abstract double GetTimeFromX(double x);
        protected abstract double GetXFromTime(double time);
        protected abstract double GetDiffTimeFromX(double x);

        /// <summary>
        /// Routes the property system's static notification to the instance hook of the control
        /// whose value changed.
        /// </summary>
        static void OnScrubberTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeRangeControlBase).OnScrubberTimeChanged();
        }

        static void OnVisibleStartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeRangeControlBase).OnVisibleStartTimeChanged();
        }

        static void OnVisibleTimespanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeRangeControlBase).OnVisibleTimespanChanged();
        }

        static void OnRangeTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimeRangeControlBase).OnRangeTimeChanged();
        }

        /// <summary>
        /// Empty by default, so a subclass overrides only the changes it needs.
        /// </summary>
        protected virtual void OnScrubberTimeChanged() { }
        protected virtual void OnVisibleStartTimeChanged() { }
        protected virtual void OnVisibleTimespanChanged() { }
        protected virtual void OnRangeTimeChanged() { }
    }
}
