/*
 * An abstract WPF panel that shows the clips of a track structure through a pool of child controls
 * that are recycled rather than rebuilt. A refresh is started by becoming visible or by receiving
 * a new TrackStructure. It marks every child unused, then lets the subclass issue reuse requests
 * through CreateOrReuseInternalChild inside OnUpdateInternalChildrenCore. Each request first tries
 * a child that showed its search index before; unserved requests are queued and then given to any
 * free child or to a newly created one. Children left unused are hidden and skipped in arrange.
 * Controls come from the shared IClipControlRegister, keyed by GenericViewID.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SmartMovie
{
	public abstract class GenericPanel : Panel
	{
		/// <summary>
		/// No default is given, so background pre-creation is off unless set. It is read only in
		/// OnSingleLoaded, so a change after loading takes effect on the next load.
		/// </summary>
		public static readonly DependencyProperty CreateChildrenInBackgroundProperty = DependencyProperty.Register("CreateChildrenInBackground", typeof(bool), typeof(GenericPanel));

		public static readonly DependencyProperty TrackStructureProperty = DependencyProperty.Register("TrackStructure", typeof(ITrackViewStructure), typeof(GenericPanel), new PropertyMetadata(OnTrackStructureChanged));

		public static readonly DependencyProperty GenericViewIDProperty = DependencyProperty.Register("GenericViewID", typeof(string), typeof(GenericPanel), new UIPropertyMetadata(""));

		public static readonly DependencyProperty RenderLogicProperty = DependencyProperty.Register("RenderLogic", typeof(GenericPanelRenderLogic), typeof(GenericPanel), new UIPropertyMetadata(GenericPanelRenderLogic.RenderBlockingAndFullControl));

		private readonly List<IBasicClipRenderInfo> _renderInfoList;

		/// <summary>
		/// Holds the children that were in use when the current refresh began. It is filled and
		/// cleared inside RefreshVisual.
		/// </summary>
		private readonly List<ITimelineClipControl> _lastActiveChildren = new List<ITimelineClipControl>();

		private readonly IClipControlRegister _clipRegister;

		private DispatcherTimer _childCreatorTimer;

		/// <summary>
		/// Holds requests that found no earlier child. CreateOrReuseInternalChild fills it, and
		/// EndUpdateInternalChildren drains it.
		/// </summary>
		private readonly List<IReuseRequest> _pendingReuseRequestList = new List<IReuseRequest>();

		protected bool _animateLayoutTrigger;

		/// <summary>
		/// Loaded and Unloaded can each fire more than once, so this flag makes OnSingleLoaded and
		/// OnSingleUnloaded strictly alternate.
		/// </summary>
		private bool _loaded;

		/// <summary>
		/// Keeps the reason given to the latest RefreshTrigger so a subclass can read it while it
		/// updates children.
		/// </summary>
		private ViewChangeStates _manualViewChangeStates;

		public bool CreateChildrenInBackground
		{
			get
			{
				return (bool)GetValue(CreateChildrenInBackgroundProperty);
			}
			set
			{
				SetValue(CreateChildrenInBackgroundProperty, value);
			}
		}

		public ITrackViewStructure TrackStructure
		{
			get
			{
				return (ITrackViewStructure)GetValue(TrackStructureProperty);
			}
			set
			{
				SetValue(TrackStructureProperty, value);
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

		protected ViewChangeStates ManualViewChangeState
		{
			get
			{
				return _manualViewChangeStates;
			}
			set
			{
				_manualViewChangeStates = value;
			}
		}

		public GenericPanel()
		{
			_renderInfoList = new List<IBasicClipRenderInfo>();
			// The register is fetched once, so it must already be published when the panel is
			// constructed.
			_clipRegister = PublicInterface.Get<IClipControlRegister>();
			ClipToBounds = true;
			IsVisibleChanged += OnIsVisibleChanged;
			base.Loaded += OnLoaded;
			base.Unloaded += OnUnloaded;
		}

		protected virtual void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (!_loaded)
			{
				_loaded = true;
				OnSingleLoaded();
			}
		}

		protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (_loaded)
			{
				_loaded = false;
				OnSingleUnloaded();
			}
		}

		protected virtual void OnSingleLoaded()
		{
			IBasicClipRenderInfo clipContainer = CreateClipContainer();
			OnCreateRenderInfo(clipContainer);
			_renderInfoList.Add(clipContainer);
			if (CreateChildrenInBackground)
			{
				// Fires every 400 ms at ApplicationIdle priority, so pre-creation only runs when
				// the dispatcher has nothing more urgent to do.
				_childCreatorTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(400.0), DispatcherPriority.ApplicationIdle, ChildCreatorTick, base.Dispatcher);
				_childCreatorTimer.Start();
			}
		}

		protected virtual int GetMaxChildsBackGroundCreate()
		{
			return 15;
		}

		protected virtual void ChildCreatorTick(object sender, EventArgs e)
		{
			// The count includes every child, used or not. With the default limit of 15, the timer
			// stops once the panel holds 15 children, whether they came from this timer or from
			// refreshes.
			if (base.InternalChildren.Count < GetMaxChildsBackGroundCreate())
			{
				ITimelineClipControl timelineClipControl = CreateClipContainer();
				UIElement element = timelineClipControl as UIElement;
				// Hidden keeps the new child out of MeasureOverride and ArrangeOverride until
				// ReuseContainer makes it Visible.
				element.Visibility = Visibility.Hidden;
				base.InternalChildren.Add(element);
			}
			else
			{
				_childCreatorTimer.Stop();
			}
		}

		protected virtual void OnSingleUnloaded()
		{
			if (_childCreatorTimer != null)
			{
				_childCreatorTimer.Stop();
			}
			foreach (IBasicClipRenderInfo renderInfo in _renderInfoList)
			{
				OnRemoveRenderInfo(renderInfo);
			}
			// OnSingleLoaded and GetRenderInfo create them again with the panel's current state.
			_renderInfoList.Clear();
		}

		protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only becoming visible triggers a refresh. RefreshTrigger ignores calls while the
			// panel is hidden, so this is where a hidden panel catches up.
			if (base.IsVisible)
			{
				RefreshTrigger(ViewChangeStates.changeVisible);
			}
		}

		private static void OnTrackStructureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as GenericPanel).OnTrackStructureChanged(e);
		}

		protected virtual void OnTrackStructureChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null)
			{
				RefreshTrigger(ViewChangeStates.document);
			}
		}

		protected virtual void OnSetInternalContainerSize(FrameworkElement element, IReuseRequest request)
		{
		}

		protected virtual void OnSetContainerProperties(FrameworkElement element, IReuseRequest request)
		{
		}

		protected void ReuseContainer(FrameworkElement element, IReuseRequest request, bool isNativeChild)
		{
			IBasicControlInfo basicControlInfo = element as IBasicControlInfo;
			if (basicControlInfo == null)
			{
				return;
			}
			OnSetContainerProperties(element, request);
			OnSetInternalContainerSize(element, request);
			// The subclass hooks run before the control receives its structure, clip index and
			// view ID. RefreshClip runs once all of these are set.
			basicControlInfo.TrackStructure = TrackStructure;
			basicControlInfo.ClipIndex = request.ClipIndex;
			basicControlInfo.GenericViewID = GenericViewID;
			element.Visibility = Visibility.Visible;
			RefreshClip(basicControlInfo, isNativeChild);
			// IsUsed is set last; it keeps later requests in the same refresh from claiming this
			// control and lets ArrangeOverride position it.
			basicControlInfo.IsUsed = true;
		}

		protected ITimelineClipControl CreateClipContainer()
		{
			return _clipRegister.CreateControl(GenericViewID);
		}

		protected virtual bool MatchReuseRequest(IBasicControlInfo child, IReuseRequest request)
		{
			// For example, ReuseRequest(5, 3) matches a child whose ClipIndex is still 3 from the
			// last refresh. ReuseContainer then sets that child's index to 5.
			return child.ClipIndex == request.SearchClipIndex && _clipRegister.IsControlMatchViewId(child, GenericViewID);
		}

		private FrameworkElement GetMatchingFreeChildElement(IReuseRequest request, out bool isNativeControl)
		{
			isNativeControl = false;
			// Only children that were in use before this refresh are searched, so a clip tends to
			// return to the control that already showed it.
			for (int i = 0; i < _lastActiveChildren.Count; i++)
			{
				if (!_lastActiveChildren[i].IsUsed && MatchReuseRequest(_lastActiveChildren[i], request))
				{
					isNativeControl = true;
					return _lastActiveChildren[i] as FrameworkElement;
				}
			}
			return null;
		}

		private FrameworkElement GetNextFreeChildElement()
		{
			UIElementCollection internalChildren = base.InternalChildren;
			// The scan runs from the end, so the most recently added free child is taken first.
			// Every internal child must implement IBasicControlInfo here.
			for (int i = internalChildren.Count - 1; i >= 0; i--)
			{
				IBasicControlInfo basicControlInfo = internalChildren[i] as IBasicControlInfo;
				if (!basicControlInfo.IsUsed && _clipRegister.IsControlMatchViewId(basicControlInfo, GenericViewID))
				{
					return internalChildren[i] as FrameworkElement;
				}
			}
			return null;
		}

		protected bool OnUpdateInternalChildren()
		{
			// Begin clears leftovers, Core issues requests, and End serves the queue. This order
			// lets every request try its earlier child before any free child is handed out.
			BeginUpdateInternalChildren();
			bool result = OnUpdateInternalChildrenCore();
			EndUpdateInternalChildren();
			return result;
		}

		protected virtual bool OnUpdateInternalChildrenCore()
		{
			return false;
		}

		protected virtual void BeginUpdateInternalChildren()
		{
			ClearPendingReuseRequests();
		}

		protected virtual void EndUpdateInternalChildren()
		{
			DoPendingReuseRequests();
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			if (double.IsInfinity(availableSize.Height) || double.IsInfinity(availableSize.Width))
			{
				// Under infinite space, such as inside a ScrollViewer, the panel reports a fixed
				// 800 by 100 and measures no child.
				return new Size(800.0, 100.0);
			}
			foreach (UIElement child in base.InternalChildren)
			{
				if (child.Visibility == Visibility.Visible)
				{
					child.Measure(availableSize);
				}
			}
			// The panel claims the whole available size whatever its children need.
			return availableSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			if (!base.IsVisible)
			{
				return finalSize;
			}
			foreach (FrameworkElement child in base.InternalChildren)
			{
				if (child.Visibility == Visibility.Visible)
				{
					IBasicControlInfo basicControlInfo = child as IBasicControlInfo;
					// Only children claimed in the current refresh are arranged; the rest are
					// hidden.
					if (basicControlInfo != null && basicControlInfo.IsUsed)
					{
						Rect rect = OnGetInternalChildPositionRect(child, basicControlInfo);
						child.Arrange(rect);
					}
				}
			}
			return finalSize;
		}

		protected virtual Rect OnGetInternalChildPositionRect(FrameworkElement element, IBasicControlInfo info)
		{
			// The default fills the whole panel; subclasses override this to place each child.
			return new Rect(new Point(0.0, 0.0), new Size(ActualWidth, ActualHeight));
		}

		protected virtual Rect OnGetInternalChildOldPositionRect(FrameworkElement element, IBasicControlInfo info)
		{
			return new Rect(new Point(0.0, 0.0), new Size(ActualWidth, ActualHeight));
		}

		protected virtual void OnSetZOrder(UIElement element)
		{
		}

		protected void RefreshVisual()
		{
			// When the RenderFullControl bit is clear, children are left untouched and only a
			// redraw is requested.
			if ((RenderLogic & GenericPanelRenderLogic.RenderFullControl) != 0)
			{
				// The loop remembers which children were in use, then clears every flag so that
				// ReuseContainer marks afresh exactly the children this refresh needs.
				foreach (ITimelineClipControl internalChild in base.InternalChildren)
				{
					if (internalChild.IsUsed)
					{
						_lastActiveChildren.Add(internalChild);
					}
					internalChild.IsUsed = false;
				}
				if (TrackStructure == null)
				{
					return;
				}
				OnUpdateInternalChildren();
				foreach (UIElement child in base.InternalChildren)
				{
					IBasicControlInfo basicControlInfo = child as IBasicControlInfo;
					if (basicControlInfo.IsUsed)
					{
						OnSetZOrder(child);
					}
					else
					{
						// Unclaimed children are hidden rather than removed, so they stay in the
						// pool for later refreshes.
						child.Visibility = Visibility.Hidden;
					}
				}
				_lastActiveChildren.Clear();
			}
			InvalidateVisual();
		}

		protected void RefreshTrigger(ViewChangeStates viewChangeState)
		{
			if (base.IsVisible && TrackStructure != null)
			{
				// The reason is stored before refreshing so it is readable during
				// OnUpdateInternalChildrenCore.
				ManualViewChangeState = viewChangeState;
				RefreshVisual();
			}
		}

		protected IBasicClipRenderInfo GetRenderInfo()
		{
			// Returns the first container that matches the current view ID. Each new view ID adds
			// one more container, and the list grows until unload clears it.
			foreach (IBasicClipRenderInfo renderInfo in _renderInfoList)
			{
				if (_clipRegister.IsControlMatchViewId(renderInfo, GenericViewID))
				{
					return renderInfo;
				}
			}
			IBasicClipRenderInfo basicClipRenderInfo = CreateClipContainer();
			OnCreateRenderInfo(basicClipRenderInfo);
			_renderInfoList.Add(basicClipRenderInfo);
			return basicClipRenderInfo;
		}

		protected virtual void OnCreateRenderInfo(IBasicClipRenderInfo renderInfo)
		{
		}

		protected virtual void OnRemoveRenderInfo(IBasicClipRenderInfo renderInfo)
		{
		}

		protected void ClearPendingReuseRequests()
		{
			_pendingReuseRequestList.Clear();
		}

		protected void DoPendingReuseRequests()
		{
			if (_pendingReuseRequestList.Count != 0)
			{
				// The loop iterates a copy, so a RefreshClip that adds requests to the list cannot
				// break the enumeration.
				foreach (IReuseRequest item in new List<IReuseRequest>(_pendingReuseRequestList))
				{
					// Each served request marks its child used, so the next call returns a
					// different child. When none is free, a new control is appended.
					FrameworkElement frameworkElement = GetNextFreeChildElement();
					if (frameworkElement == null)
					{
						frameworkElement = (CreateClipContainer() as FrameworkElement);
						base.InternalChildren.Add(frameworkElement);
					}
					// isNativeChild is false because this control did not show the request's
					// search index before.
					ReuseContainer(frameworkElement, item, isNativeChild: false);
				}
			}
		}

		protected void CreateOrReuseInternalChild(IReuseRequest request)
		{
			bool isNativeControl;
			FrameworkElement matchingFreeChildElement = GetMatchingFreeChildElement(request, out isNativeControl);
			if (matchingFreeChildElement != null)
			{
				ReuseContainer(matchingFreeChildElement, request, isNativeControl);
			}
			else
			{
				// The request is deferred until EndUpdateInternalChildren, after all earlier-child
				// matches have been tried.
				_pendingReuseRequestList.Add(request);
			}
		}

		/// <summary>
		/// Loads the clip into the control. isNativeChild is true only when the control came from
		/// the children used in the previous refresh.
		/// </summary>
		protected abstract void RefreshClip(IBasicControlInfo clipInfo, bool isNativeChild);
	}
}
