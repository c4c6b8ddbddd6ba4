/*
 * Adapts a TimelineModel to a TimelineControl. The view creates the control and makes itself the
 * control's DataContext, so the control reads TrackStructure, VisibleStartTime and VisibleTimespan
 * through pass-through properties here. Setting Model re-announces those properties, hands the
 * model to the control and binds the control's visible-range properties straight to the model.
 * Model change notices are then forwarded: a range change is re-raised and hides the white line,
 * and a Document change refreshes the track tree and hides the white line when no document
 * remains.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using PelriTro;


namespace SmartMovie
{
    public class TimelineView : View
    {
        private TimelineControl _control;

        public TimelineView()
        {
            _control = new TimelineControl();
            // The DataContext is set before any model exists. The pass-through getters need a
            // TimelineModel, because TimelineModel is null until Model is set to one.
            _control.DataContext = this;
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);

            // Re-raising under the same name lets DataContext bindings on this view pick up the
            // model's new value.
            if (e.PropertyName == "VisibleStartTime" || e.PropertyName == "VisibleTimespan")
            {
                OnPropertyChanged(e.PropertyName);// notify the BasicSequenceControl to be updated.
                _control.SetWhiteLineVis(Visibility.Collapsed);
            }

            else if (e.PropertyName == "Document")
            {
                _control.trackTree.RefreshTrack();

                //change current border position and cursor status when delete clip.
                if (this.TimelineModel.Document == null)
                {
                    _control.SetWhiteLineVis(Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// The source is the model itself, not this view, so the control follows the model
        /// directly. SetBinding replaces any earlier binding on the same property, so setting Model
        /// again rebinds rather than stacking bindings.
        /// </summary>
        private void SetControlBinding(string path, DependencyProperty property)
        {
            Binding binding = new Binding();
            binding.Source = this.Model;
            binding.Path = new System.Windows.PropertyPath(path);

            _control.SetBinding(property, binding);
        }

        public ObservableCollection<TrackStructure> TrackStructure
        {
            get
            {
                return this.TimelineModel.TrackStructure;
            }
        }

        public double VisibleStartTime
        {
            get
            {
                return this.TimelineModel.VisibleStartTime;
            }
        }

        public double VisibleTimespan
        {
            get
            {
                return this.TimelineModel.VisibleTimespan;
            }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // The control, whose DataContext this view is from its start, reads the
                // pass-through properties again from the new model.
                OnPropertyChanged("TrackStructure");
                OnPropertyChanged("VisibleStartTime");
                OnPropertyChanged("VisibleTimespan");

                // The control gets the model before the range bindings are made, so they apply to
                // a control that already knows its model.
                _control.SequenceModel = this.TimelineModel;

                SetControlBinding("VisibleTimespan", BaseControl.VisibleTimespanProperty);
                SetControlBinding("VisibleStartTime", BaseControl.VisibleStartTimeProperty);
            }
            get
            {
                return base.Model;
            }
        }

        public TimelineModel TimelineModel
        {
            get
            {
                // The "as" cast gives null when Model is null or of another type.
                return Model as TimelineModel;
            }
        }

        public override string ViewName
        {
            get
            {
                return "TimelineView";
            }
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get 
            {
                return _control;
            }
        }
    }
}
