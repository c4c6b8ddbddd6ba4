/*
 * A ContentControl base that gives derived clip controls five bindable dependency properties: a
 * visible time window given as a start and a span, a view ID string, render logic flags and a
 * sequence model. It holds no logic of its own. Each wrapper only reads or writes its property
 * through GetValue/SetValue, and no property has a change callback.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
	public class BaseControl : ContentControl
	{
		/// <summary>
		/// The defaults are written as 0.0 because WPF rejects, at registration, a default value
		/// whose boxed type differs from the property type, so an int 0 would throw here.
		/// </summary>
		public static readonly DependencyProperty VisibleStartTimeProperty = DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(BaseControl), new PropertyMetadata(0.0));

		public static readonly DependencyProperty VisibleTimespanProperty = DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(BaseControl), new PropertyMetadata(0.0));

		public static readonly DependencyProperty GenericViewIDProperty = DependencyProperty.Register("GenericViewID", typeof(string), typeof(BaseControl), new UIPropertyMetadata(""));

		/// <summary>
		/// The default flag value matches the one GenericPanel registers for its own RenderLogic
		/// property.
		/// </summary>
		public static readonly DependencyProperty RenderLogicProperty = DependencyProperty.Register("RenderLogic", typeof(GenericPanelRenderLogic), typeof(BaseControl), new UIPropertyMetadata(GenericPanelRenderLogic.RenderBlockingAndFullControl));

		/// <summary>
		/// No default value is given, so SequenceModel is null until it is set or bound.
		/// </summary>
		public static readonly DependencyProperty SequenceModelProperty = DependencyProperty.Register("SequenceModel", typeof(SequenceModel), typeof(BaseControl), new UIPropertyMetadata());

		public double VisibleStartTime
		{
			get
			{
				return (double)GetValue(VisibleStartTimeProperty);
			}
			set
			{
				SetValue(VisibleStartTimeProperty, value);
			}
		}

		public double VisibleTimespan
		{
			get
			{
				return (double)GetValue(VisibleTimespanProperty);
			}
			set
			{
				SetValue(VisibleTimespanProperty, value);
			}
		}

		public string GenericViewID
		{
			get
			{
				return (string)GetValue(GenericViewIDProperty);
			}
			set
			{
				SetValue(GenericViewIDProperty, value);
			}
		}

		public GenericPanelRenderLogic RenderLogic
		{
			get
			{
				return (GenericPanelRenderLogic)GetValue(RenderLogicProperty);
			}
			set
			{
				SetValue(RenderLogicProperty, value);
			}
		}

		public SequenceModel SequenceModel
		{
			get
			{
				return (SequenceModel)GetValue(SequenceModelProperty);
			}
			set
			{
				SetValue(SequenceModelProperty, value);
			}
		}
	}
}
