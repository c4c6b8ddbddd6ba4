/*
 * Drives a WPF video timeline: it turns pointer, wheel, key and drag-and-drop input over the track
 * area into edit actions on SequenceModel, and it draws the cut ranges reported by the timeline
 * model. Pixels and times convert through VisibleStartTime, VisibleTimespan and the width of
 * trackTree. Clip trimming and moving go through an EditStateMachine: mouse-move sets a hover
 * state, mouse-down arms it, further moves send simulateIt actions, and mouse-up sends doIt. Cut
 * ranges are Borders in TrackGrid, where child k + 1 pairs with entry k of _borderStartTimeList,
 * and every change to a range is reported back through RefreshCutClipList. Drag-over feedback is
 * deferred to the render loop, so the insert simulation runs at most once per frame.
 */
using SmartMovie;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace PelriTro
{
    /// <summary>
    /// Interaction logic for TimelineControl.xaml
    /// </summary>
    public partial class TimelineControl : BaseControl
    {
        #region Dependency Properties

        /// <summary>
        /// Which zone of a cut-range border the left button went down on. Left and Right are the
        /// 4-pixel strips at each edge and resize the range; TopOrBottom is everything else and
        /// moves the whole range.
        /// </summary>
        private enum BorderHitPos
        {
            None = 0,
            Left,
            TopOrBottom,
            Right
        }

        /// <summary>
        /// One entry of _borderStartTimeList, kept in the same order as the Borders in TrackGrid
        /// from child 1 on. StartTime and Duration are timeline times, not pixels. Tag is "Icon"
        /// only for the mark-in marker added by OnDrawMarkInIcon, which RefreshCutBorderSize
        /// repositions without reporting to the model.
        /// </summary>
        private struct BorderInfo
        {
            public double StartTime;
            public double Duration;
            public string Tag;
        }

        /// <summary>
        /// Backing field for IsListenToDragging, whose setter also manages the DragManager
        /// subscription.
        /// </summary>
        bool _isListenToDragging;
        /// <summary>
        /// Backing field for ReceiveDragOver, whose setter attaches or detaches the
        /// CompositionTarget.Rendering handler.
        /// </summary>
        bool _receiveDragOver;

        /// <summary>
        /// The most recent DragOver arguments. OnCompositionTargetRendering simulates the insert
        /// with them on the next frame, so only the latest position of a burst of DragOver events
        /// is used.
        /// </summary>
        DragEventArgs _dragOverArgs;

        //this is where we can track if we want to handle things a little different if
        //this is just a drag simulation vs. the actual e.Handled = true at the end of DragOver
        bool _isInDragSimulateMode;
        /// <summary>
        /// Set on a border mouse-down by SetHitPos; Border_MouseMove uses it to choose between
        /// moving the range and resizing its left or right edge.
        /// </summary>
        BorderHitPos _mouseHitPos;

        //默认out剪辑点在最右侧
        double rightBorder = int.MaxValue;

        /// <summary>
        /// True between a left press on a cut border and its release; Border_MouseMove ignores
        /// moves while it is false.
        /// </summary>
        bool _dragInProgress = false;
        /// <summary>
        /// Mouse time at the previous border move event. Each move turns only the difference since
        /// then into pixels, so rounding in one step does not build up across later steps.
        /// </summary>
        double _lastTime = 0;
        /// <summary>
        /// Left limit, in pixels from the visible start, for a dragged range: the right edge of the
        /// nearest range to its left, or 0.
        /// </summary>
        double leftBorder = 0;

        /// <summary>
        /// Must hold exactly TrackGrid.Children.Count - 1 entries, with entry k describing child k
        /// + 1. RefreshCutBorderSize and OnDeleteBorder stop when the counts differ, and every add
        /// or remove here is paired with one on TrackGrid.
        /// </summary>
        List<BorderInfo> _borderStartTimeList = new List<BorderInfo>();
        EditStateMachine _editStateMachine = new EditStateMachine();
        /// <summary>
        /// The edit action of a drag insert that is being simulated, or doNothing when none is.
        /// DoDragInsertCancel sends a cancel for it and resets it.
        /// </summary>
        EditActions _insertAction = EditActions.doNothing;
        /// <summary>
        /// Set only once a clip move has been simulated during mouse-move. Mouse-up commits a move
        /// only when it is set, so pressing and releasing without moving commits nothing.
        /// </summary>
        bool _isClipMoving = false;
        /// <summary>
        /// Clip count of the first non-background track at the last Shift-click. When the count
        /// differs, the Shift range anchor is reset, because old clip indexes no longer point at
        /// the same clips.
        /// </summary>
        UInt32 _clipCount = 0;

        /// <summary>
        /// Upper bound, in pixels, for the distance from a clip within which a gap still counts as
        /// near that clip (see IsMouseInMoveRegion).
        /// </summary>
        const double ADJUST_DISTANCEPIXELSGAP_MAX = 15;
        /// <summary>
        /// Upper bound, in pixels, for the trim zone at each end of a clip. A clip's zone is a
        /// sixth of its width, capped here.
        /// </summary>
        const double ADJUST_DISTANCEPIXELS_MAX = 15;
        /// <summary>
        /// Clips narrower than this many pixels get no move area, and the gap threshold is never
        /// below it.
        /// </summary>
        const double ADJUST_DISTANCEPIXELS_MIN = 2;

        #endregion Dependency Properties

        #region CursorMode Property - basic DependencyProperty

        /// <summary>
        /// Read-only dependency property: the key is private, so only this control can set
        /// CursorMode, through UpdateCursorMode, while XAML can still bind to or trigger on it.
        /// </summary>
        private static readonly DependencyPropertyKey CursorModePropertyKey =
            DependencyProperty.RegisterReadOnly(
            "CursorMode",
            typeof(CursorModes),
            typeof(TimelineControl),
            new PropertyMetadata(CursorModes.None));

        public static readonly DependencyProperty CursorModeProperty = CursorModePropertyKey.DependencyProperty;

        /// <summary>
        /// Cursor shape requested for the current edit state; its setter is private and goes
        /// through CursorModePropertyKey.
        /// </summary>
        public CursorModes CursorMode
        {
            get { return (CursorModes)GetValue(CursorModeProperty); }
            private set { SetValue(CursorModePropertyKey, value); }
        }
        #endregion

        #region Constructor and Windows Default Event Handlers

        public TimelineControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Hides the model's slider and time text and subscribes to the model's border, mark-in
        /// icon, clip-delete and property-change events. Nothing is subscribed when the DataContext
        /// is not a TimelineView with a model, but the state machine handler is attached in either
        /// case.
        /// </summary>
        private void _timelineControl_Loaded(object sender, RoutedEventArgs e)
        {
            TimelineView timelineview = DataContext as TimelineView;

            if (timelineview != null && timelineview.TimelineModel != null)
            {
                timelineview.TimelineModel.IsSliderVis = false;
                timelineview.TimelineModel.IsTimeTextVis = false;
                // Loaded fires again when the control is shown again; removing before adding
                // keeps exactly one subscription each.
                timelineview.TimelineModel.TimelineDrawBorderEvent -= OnDrawBorder;
                timelineview.TimelineModel.TimelineDrawBorderEvent += OnDrawBorder;
                timelineview.TimelineModel.TimelineDrawMarkInIconEvent -= OnDrawMarkInIcon;
                timelineview.TimelineModel.TimelineDrawMarkInIconEvent += OnDrawMarkInIcon;
                timelineview.TimelineModel.RefreshBorderWhenDeleteClipEvent -= OnDeleteBorder;
                timelineview.TimelineModel.RefreshBorderWhenDeleteClipEvent += OnDeleteBorder;

                timelineview.TimelineModel.PropertyChanged -= OnModelPropertyChanged;
                timelineview.TimelineModel.PropertyChanged += OnModelPropertyChanged;
            }
            // Detaching before attaching means a repeated Loaded event never leaves two handlers
            // on the state machine.
            _editStateMachine.EditStateChangeEvent -= OnEditStateChanged;
            _editStateMachine.EditStateChangeEvent += OnEditStateChanged;
        }
        /// <summary>
        /// Only data recognised by SequenceModel.IsBrowserDragData turns listening on. Any other
        /// drag leaves IsListenToDragging false, so DragOver rejects it.
        /// </summary>
        private void OnBasicTimelineControlDragEnter(object sender, DragEventArgs e)
        {
            if (SequenceModel.IsBrowserDragData(e.Data))
            {
                IsListenToDragging = true;
            }
        }

        /// <summary>
        /// Starts every DragOver with effect None and Handled set, and allows Move only while the
        /// pointer is inside the track area. The insert preview itself is not run here;
        /// TriggerDragOverDisplay queues it for the next rendered frame.
        /// </summary>
        private void OnBasicTimelineControlDragOver(object sender, DragEventArgs e)
        {
            if (!IsListenToDragging)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            //This is CRITICAL to make wpf drag and drop work
            //otherwise we don't get out continuedrag and drop events
            e.Effects = DragDropEffects.None;
            e.Handled = true;

            if (IsMouseInTrackArea(null) == false)
            {
                return;
            }

            e.Effects = DragDropEffects.Move;

            TriggerDragOverDisplay(e);

            //This is CRITICAL to make wpf drag and drop work
            //otherwise continuedrag and drop events will trigger over and over
            e.Handled = true;
        }

        /// <summary>
        /// Turns off listening and any pending frame simulation before committing, so a queued
        /// simulateIt cannot run after the doIt insert.
        /// </summary>
        private void OnBasicTimelineControlDrop(object sender, DragEventArgs e)
        {
            IsListenToDragging = false;
            ReceiveDragOver = false;

            DoDragInsert(e, EditActionType.doIt);

            e.Handled = true;
        }

        /// <summary>
        /// Delete sends clipDelete with an empty parameter. Ctrl+A selects all clips; the exact
        /// comparison with ModifierKeys.Control means Ctrl+Shift+A does nothing here.
        /// </summary>
        private void OnTimelineKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                SequenceModel.DoEditAction(EditActions.clipDelete, new EditActionParameterBase());

                return;
            }

            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                SequenceModel.DoEditAction(EditActions.ClipSelectAll, new EditActionParameterBase());
            }
        }

        #region Mouse Events
        /// <summary>
        /// Moves the white hover line to the pointer on every mouse move over the grid.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            SetWhiteLinePosition(e);

        }
        /// <summary>
        /// Takes keyboard focus, so Delete and Ctrl+A reach OnTimelineKeyDown, clears the library
        /// selection, and records the press point, time, track and clip in the state machine for
        /// the later trim or move steps. A left press in a trim zone arms a trim; a press on a clip
        /// updates the selection and seeks to the clip's start; anything else clears the selection
        /// and seeks to the pointer.
        /// </summary>
        private void OnTimelineMouseDown(object sender, MouseButtonEventArgs e)
        {
            Focus();

            TimelineView timelineview = DataContext as TimelineView;
            if (timelineview == null || timelineview.TimelineModel == null)
            {
                return;
            }

            timelineview.TimelineModel.ClearLibrarySelect();
            if (null == Sequence || null == SequenceModel)
            {
                return;
            }

            // MouseDownTime is the base that DoClipAdjust later subtracts from the current mouse
            // time.
            _editStateMachine.MouseDownPoint = GetMousePoint(e, timelineScroller);
            _editStateMachine.MouseDownTime = GetTimeFromX(_editStateMachine.MouseDownPoint.X);

            uint trackIndex;
            uint clipIndex;
            bool bClipFind = false;

            if (GetTrackIndexUnderMouse(e,out trackIndex))
            {
                _editStateMachine.MouseDownTrackIndex = trackIndex;
                if (GetClipIndexUnderMouse(e, out clipIndex, trackIndex))
                {
                    _editStateMachine.MouseDownClipIndex = clipIndex;
                    bClipFind = true;
                }
            }

            bool doClipSelections = false;
            // The edit state was set by the last hover (UpdateEditStateIfNotMoving), so it tells
            // whether the press landed in a clip's trim zone.
            if (_editStateMachine.EditState == EditStates.clipAdjustAreaLeft ||
                _editStateMachine.EditState == EditStates.clipAdjustAreaRight)
                
            {
                if (e.ChangedButton != MouseButton.Left)
                {
                    return;
                }

                bool isRight;
                IsMousePointingToLeftOrRight(e, out isRight);

                // MouseDownClipIn is true when the left end of the clip is trimmed and false for
                // the right end.
                _editStateMachine.MouseDownClipIn = !isRight;
                _editStateMachine.SwitchToNextState();

                doClipSelections = true;

                e.Handled = true;
            }

            // The else branch also runs when a trim was just armed, because doClipSelections is
            // then true, so that press too clears the selection and seeks to the pointer.
            if (bClipFind && doClipSelections == false)
            {
                ITrack track = Sequence.GetTrack(trackIndex);
                bool IsSelected = null != track && track.IsSelected(_editStateMachine.MouseDownClipIndex);
                // Pressing on a clip that is already selected arms a move of the selection.
                if (IsSelected && e.ChangedButton == MouseButton.Left)
                {
                    _editStateMachine.EditState = EditStates.clipWaitForMove;
                    _editStateMachine.SwitchToNextState();
                }

                // A right press on a selected clip keeps the current selection; any left press, or
                // a right press on an unselected clip, recomputes it. No action is sent when
                // GetClipIndexsForSelect returns false.
                if (e.ChangedButton == MouseButton.Left ||
                    (e.ChangedButton == MouseButton.Right && IsSelected == false))
                {
                    List<UInt32> ClipIndexs = new List<UInt32>();
                    bool GetClipSelect = GetClipIndexsForSelect(ref ClipIndexs);
                    if (GetClipSelect)
                    {
                        SequenceModel.DoEditAction(EditActions.clipSelect, new EditActionParameterTrackClipIndex(trackIndex, ClipIndexs));
                    }
                }
                if (null != track)
                {
                    // NeedSetVisibleStartTime is false only for the duration of this seek to the
                    // clicked clip's start.
                    timelineview.TimelineModel.NeedSetVisibleStartTime = false;
                    timelineview.TimelineModel.ExecuteSeek(track.GetRecIn(_editStateMachine.MouseDownClipIndex).Seconds);
                    timelineview.TimelineModel.NeedSetVisibleStartTime = true;
                }
            }
            else
            {
                SequenceModel.DoEditAction(EditActions.clipSelectionClear, null);
                Point movePosition = GetMousePoint(e, timelineScroller);
                Point headPosition = GetMousePoint(e, headBar);

                // Seeks only when the press point hits something in the scroller or in the head
                // bar.
                HitTestResult result = VisualTreeHelper.HitTest(timelineScroller, movePosition);
                HitTestResult headResult = VisualTreeHelper.HitTest(headBar, headPosition);

                if (result == null && headResult == null)
                {
                    return;
                }

                double time = GetTimeFromX(e.GetPosition(timelineScroller).X);
                timelineview.TimelineModel.ExecuteSeek(time);
            }

        }

        private void OnTimelinePreviewMouseMove(object sender, MouseEventArgs e)
        {
            
        }

        /// <summary>
        /// Keeps the hover state current and, while the left button is down, sends the trim or move
        /// as a simulation on each move. The state machine decides which, based on what the press
        /// armed.
        /// </summary>
        private void OnTimelineMouseMove(object sender, MouseEventArgs e)
        {
            if (Sequence == null)
            {
                return;
            }
            uint trackIndex;
            ITrack track = null;

            if (GetTrackIndexUnderMouse(e, out trackIndex))
            {
                track = Sequence.GetTrack(trackIndex);
            }

            // Skipped while the machine is waiting or moving, so the armed trim or move is not
            // replaced by hover.
            UpdateEditStateIfNotMoving(e);

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            switch (_editStateMachine.EditState)
            {
            // First move after arming a trim: simulate, advance to the adjusting state, and
            // capture the mouse so moves and the release still arrive when the pointer leaves the
            // control.
            case EditStates.clipAdjustWaitForMoveLeft:
            case EditStates.clipAdjustWaitForMoveRight:
                DoClipAdjust(e, EditActionType.simulateIt);
                _editStateMachine.SwitchToNextState();
                CaptureMouse();
                e.Handled = true;
                break;

            case EditStates.clipAdjustingLeft:
            case EditStates.clipAdjustingRight:
                DoClipAdjust(e, EditActionType.simulateIt);
                e.Handled = true;
                break;

            // Marks that a move was really simulated, which OnTimelineMouseUp checks before
            // committing.
            case EditStates.clipMoving:
                _isClipMoving = true;
                DoClipMove(e, EditActionType.simulateIt);
                e.Handled = true;
                break;
            }
        }

        /// <summary>
        /// Commits a trim or move that was in progress, then recomputes the edit state from the
        /// pointer and releases the capture. The new state ends any trim or move.
        /// </summary>
        private void OnTimelineMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing another button while the left button is still down is swallowed and leaves
            // the state unchanged.
            if (e.LeftButton == MouseButtonState.Pressed &&
                 e.ChangedButton != MouseButton.Left)
            {
                e.Handled = true;
                return;
            }

            switch (_editStateMachine.EditState)
            {
            case EditStates.clipAdjustingLeft:
            case EditStates.clipAdjustingRight:
                DoClipAdjust(e, EditActionType.doIt);
                e.Handled = true;
                break;

            // The press armed a trim but the mouse never moved: nothing is sent. Only a
            // right-button release is left unhandled.
            case EditStates.clipAdjustWaitForMoveLeft:
            case EditStates.clipAdjustWaitForMoveRight:
                if (e.ChangedButton != MouseButton.Right)
                {
                    e.Handled = true;
                }
                break;

            case EditStates.clipMoving:
                if (_isClipMoving)
                {
                    DoClipMove(e, EditActionType.doIt);
                    _isClipMoving = false;
                }
                e.Handled = true;
                break;
			}

            _editStateMachine.EditState = GetEditStateUnderMouse(e);

            ReleaseMouseCapture();
        }
        #endregion Mouse Events

        #region Drag Event Handlers
        /// <summary>
        /// Stores the arguments and sets ReceiveDragOver, which attaches the render handler; many
        /// DragOver events within one frame then produce a single simulation.
        /// </summary>
        void TriggerDragOverDisplay(DragEventArgs e)
        {
            _dragOverArgs = e;
            ReceiveDragOver = true;
        }

        /// <summary>
        /// Runs once per rendered frame while a DragOver is pending; resetting ReceiveDragOver
        /// detaches this handler until the next DragOver.
        /// </summary>
        void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            if (ReceiveDragOver)
            {
                DoDragInsertSimulate(_dragOverArgs);
                ReceiveDragOver = false;
            }
        }

        /// <summary>
        /// Copy effect for browser drag data, None for anything else.
        /// </summary>
        void DropFeedbackOn(DragEventArgs e)
        {
            if (SequenceModel.IsBrowserDragData(e.Data))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        void DropFeedbackOff(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Sends cancel for the insert being simulated, if any, and forgets it, so a second call
        /// does nothing.
        /// </summary>
        void DoDragInsertCancel()
        {
            if (_insertAction != EditActions.doNothing)
            {
                SequenceModel.DoEditAction(_insertAction, EditActionType.cancel);
                _insertAction = EditActions.doNothing;
            }
        }

        void DoAutoScroll()
        {
        }

        /// <summary>
        /// Inside the track area, the drop is simulated at the current position and the data is
        /// marked with an insert hint. When the pointer leaves after a simulation, the simulated
        /// insert is cancelled once and the mode is reset.
        /// </summary>
        void DoDragInsertSimulate(DragEventArgs e)
        {
            DoAutoScroll();

            if (IsMouseInTrackArea(null))
            {
                DropFeedbackOn(e);
                IsInDragSimulateMode = true;
                // The hint is stored on the drag data object itself, so the insert action can read
                // it from the data it is given.
                e.Data.SetData(DragDropFormats.InsertClipHint, "UseLibraryMarkInMarkOut");

                DoDragInsert(e, EditActionType.simulateIt);

                e.Handled = true;
            }
            else
            {
                if (IsInDragSimulateMode)
                {
                    DropFeedbackOff(e);
                    DoDragInsertCancel();
                    IsInDragSimulateMode = false;
                }
            }
        }

        /// <summary>
        /// Finds the TrackControl around the element under the drop point and inserts on its track.
        /// Nothing happens outside a track or for data that is not browser drag data; a cancel
        /// request only undoes the pending simulation.
        /// </summary>
        void DoDragInsert(DragEventArgs e, EditActionType actionType)
        {
            Focus();

            if (actionType == EditActionType.cancel)
            {
                DoDragInsertCancel();
                return;
            }

            TrackControl trackControl = VisualTree.FindAssignableParent<TrackControl>(e.OriginalSource as DependencyObject);
            if (null != trackControl && SequenceModel.IsBrowserDragData(e.Data))
            {
                DoDragInsertBrowserDragData(e, actionType, trackControl.trackPanel.TrackStructure.TrackIndex);
            }
        }

        /// <summary>
        /// The insert time comes from the current pointer position (null arguments make
        /// GetMousePoint use MouseUtil). _insertAction is recorded so a later cancel knows what to
        /// undo.
        /// </summary>
        void DoDragInsertBrowserDragData(DragEventArgs e, EditActionType actionType, uint trackIndex)
        {
            double time = GetMouseTime(null);

            _insertAction = EditActions.clipInsert;

            SequenceModel.DoEditActionHandleErrors(
                _insertAction,
                actionType,
                new EditActionParameterClipInsert(trackIndex, e.Data, time));

            e.Handled = true;
        }
        #endregion Drag Event Handlers

        #endregion Constructor and Default Window Event Handlers

        #region Private Methods

        /// <summary>
        /// False whenever the owning window is inactive. Otherwise the point must lie within
        /// trackTree's width and height, and above the bottom of timelineScroller. A null argument
        /// reads the live pointer position.
        /// </summary>
        bool IsMouseInTrackArea(MouseEventArgs e)
        {
            Window window = VisualTree.FindAssignableParent<Window>(this);
            if (window != null && !window.IsActive)
            {
                return false;
            }

            double y          = GetMousePoint(e, timelineScroller).Y;
            double trackTreeY     = GetMousePoint(e, trackTree).Y;
            double trackX     = GetMousePoint(e, trackTree).X;

            return trackX >= 0 && trackX < trackTree.ActualWidth && y < timelineScroller.ActualHeight && 
                   trackTreeY >= 0 && trackTreeY < trackTree.ActualHeight;
        }

        /// <summary>
        /// Maps the pointer to the hover state. Outside the track area it is selectionRect; over no
        /// track, off; in the middle of a clip, clipMoveArea; in the middle of a gap or on an empty
        /// track, selectionClearArea; near a clip end, clipAdjustAreaLeft or clipAdjustAreaRight;
        /// otherwise off.
        /// </summary>
        EditStates GetEditStateUnderMouse(MouseEventArgs e)
        {
            if (null == Sequence)
            {
                return EditStates.off;
            }
            if (IsMouseInTrackArea(e))
            {
                uint trackIndex;
                if(GetTrackIndexUnderMouse(e, out trackIndex) == false)
                {
                    return EditStates.off;
                }
                double pixelFromEdgeMax = ADJUST_DISTANCEPIXELS_MAX;
                double pixelFromEdgeMin = ADJUST_DISTANCEPIXELS_MIN;
                double pixelFromEdgeMaxGap = ADJUST_DISTANCEPIXELSGAP_MAX;

                bool MouseInMoveRegionIsGap;
                int nearClipIndex;

                if (IsMouseInMoveRegion(e, out MouseInMoveRegionIsGap, out nearClipIndex,
                                        pixelFromEdgeMin, pixelFromEdgeMax, pixelFromEdgeMaxGap))
                {
                    if (MouseInMoveRegionIsGap == false)
                    {
                        return EditStates.clipMoveArea;
                    }
                    else
                    {
                        return EditStates.selectionClearArea;
                    }
                }
                else if (MouseInMoveRegionIsGap == false)
                {
                    /// now that we are not in the gap
                    /// see if we are pointing near left OR right edge of a clip
                    bool isPointingToRight;
                    bool isPointingToLeft = IsMousePointingToLeftOrRight(e, out isPointingToRight);
                    if (isPointingToLeft)
                    {
                        if (isPointingToRight == false)
                        {
                            return EditStates.clipAdjustAreaLeft;
                        }
                        else
                        {
                            return EditStates.clipAdjustAreaRight;
                        }
                    }
                    return EditStates.off;
                }
                else
                {
                    return EditStates.off;
                }
            }
            else
            {
                return EditStates.selectionRect;
            }
        }

        /// <summary>
        /// For a clip, true when the pointer is outside both end zones. Each zone is a sixth of the
        /// clip, clamped to 1 to distanceMaxPixels pixels; clips narrower than distanceMinPixels
        /// have no move region. At 10 px/s a 6 s clip gets 10 px (1 s) zones, while a 30 s clip's
        /// 50 px is capped at 15 px (1.5 s). For gaps, isInGap is set and true means the pointer is
        /// farther from the nearest clip than the gap threshold.
        /// </summary>
        bool IsMouseInMoveRegion(MouseEventArgs e,
                                 out bool isInGap,
                                 out int nearClipIndex,
                                 double distanceMinPixels,
                                 double distanceMaxPixels,
                                 double distanceMaxPixelsGap)
        {
            isInGap = false;
            nearClipIndex = -1;

            UInt32 trackIndex;
            if (GetTrackIndexUnderMouse(e, out trackIndex))
            {
                double mouseTime = GetMouseTime(e);
                UInt32 clipIndexInStart;

                ITrack track = Sequence.GetTrack(trackIndex);
                /// first see if we are over a real clip or not
                if (GetClipIndexUnderMouse(e, out clipIndexInStart, trackIndex))
                {
                    double duration = (double)track.GetDuration(clipIndexInStart);
                    double clipPixels = GetWidthFromTime(duration);
                    /// if doing move is too difficult just don't do it
                    if (clipPixels < distanceMinPixels)
                    {
                        return false;
                    }
                    double clipStart = (double)track.GetRecIn(clipIndexInStart);
                    double clipEnd = clipStart + duration;
                    // The same value as duration / 6, since clipEnd - clipStart equals duration.
                    double distanceTime = (clipEnd - clipStart) / 6;
                    double distancePixels = Math.Max(1, Math.Min(GetWidthFromTime(distanceTime), distanceMaxPixels));
                    distanceTime = GetTimeFromWidth(distancePixels);

                    nearClipIndex = (int)clipIndexInStart;
                    bool mouseInMiddleOfClip = mouseTime > clipStart + distanceTime &&
                                               mouseTime < clipEnd - distanceTime;
                    return mouseInMiddleOfClip;
                }
                /// else we are in a gap
                UInt32 gapCount = track.GetClipCount();

                isInGap = true;
                double gapTime = 0;
                double gapSize = 0;

                // An empty track is all gap, so the pointer is always in its middle.
                if (gapCount == 0)
                {
                    return true;
                }
                else if (clipIndexInStart == 0)
                {
                    gapSize = (double)track.GetRecIn(0);
                    gapTime = gapSize - mouseTime;
                    nearClipIndex = 0;
                }
                else if (clipIndexInStart == gapCount)
                {
                    gapSize = (double)(track.GetRecIn(gapCount - 1) + track.GetDuration(gapCount - 1));
                    gapTime = mouseTime - gapSize;
                    nearClipIndex = (int)gapCount - 1;
                }
                else
                {
                    double leftGapTime = (double)((MTime)mouseTime - (track.GetRecIn(clipIndexInStart - 1) + track.GetDuration(clipIndexInStart - 1)));
                    double rightGapTime = (double)(track.GetRecIn(clipIndexInStart) - (MTime)mouseTime);
                    gapSize = leftGapTime + rightGapTime;
                    nearClipIndex = leftGapTime > rightGapTime ? (int)clipIndexInStart : (int)clipIndexInStart - 1;
                    gapTime = leftGapTime > rightGapTime ? rightGapTime : leftGapTime;
                }

                // A third of gapSize, clamped between distanceMinPixels and distanceMaxPixelsGap
                // in pixels. At 10 px/s a 3 s gap gives 1 s (10 px), so a pointer 1.5 s from both
                // clips returns true.
                double pixelThreshold = gapSize / 3;
                double pixelThresholdPix = Math.Max(distanceMinPixels, Math.Min(GetWidthFromTime(pixelThreshold), distanceMaxPixelsGap));
                pixelThreshold = GetTimeFromWidth(pixelThresholdPix);

                return gapTime > pixelThreshold;
            }
            //else we are empty space below where the tracks are
            isInGap = true;
            return true;
        }

        /// <summary>
        /// Returns false when there is no track under the pointer, or when the track has no clips.
        /// On a clip, isPointingToRight is true when the pointer is nearer the clip's end than its
        /// start (a tie counts as left); for a clip from 10 to 20 with the pointer at 17, 3 &lt; 7
        /// gives true.
        /// </summary>
        bool IsMousePointingToLeftOrRight(MouseEventArgs e, out bool isPointingToRight)
        {
            isPointingToRight = false;
            uint trackIndex;
            if (GetTrackIndexUnderMouse(e, out trackIndex))
            {
                uint clipIndex;
                ITrack track = Sequence.GetTrack(trackIndex);
                double mouseTime = GetMouseTime(e);
                if (GetClipIndexUnderMouse(e, out clipIndex,trackIndex))
                {
                    double clipStart =  (double)track.GetRecIn(clipIndex);
                    double duration = track.GetDuration(clipIndex);
                    double clipEnd = clipStart + duration;
                    double mouseToEnd = clipEnd - mouseTime;
                    double startToMouse = mouseTime - clipStart;

                    isPointingToRight = mouseToEnd < startToMouse;

                    return true;
                }

                // In a gap, it decides which side from the clips around the pointer.
                UInt32 count = track.GetClipCount();
                if (count == 0)
                {
                    return false;
                }

                UInt32 index = track.GetClipCount() - 1;
                UInt32 startIndex, endIndex;
                double lastClipEnd = (double)(track.GetRecIn(index) + track.GetDuration(index));

                //确定是不是在最后时间之后
                if (mouseTime >= lastClipEnd)
                {
                    isPointingToRight = false;
                    return true;
                }
                Sequence.GetRange(trackIndex, mouseTime, lastClipEnd, out startIndex, out endIndex);
                if (endIndex - startIndex == 0)
                {
                    isPointingToRight = false;
                    return true;
                }
                //在零刻度之前，返回true
                if (mouseTime <= 0)
                {
                    isPointingToRight = true;
                    return true;
                }

                Sequence.GetRange(trackIndex, 0, mouseTime, out startIndex, out endIndex);
                if (endIndex - startIndex == 0)
                {
                    isPointingToRight = true;
                    return true;
                }

                // End of the last clip at or before the pointer. Both differences below are
                // negative, so VideoRes < MouseToStart means the next clip's start is nearer. With
                // a clip ending at 10, the next starting at 14 and the pointer at 13, -3 < -1
                // gives true; at 11 it gives false.
                MTime VideoEnd = track.GetRecIn(endIndex - 1) + track.GetDuration(endIndex - 1);

                Sequence.GetRange(trackIndex, (MTime)mouseTime, (MTime)(VisibleStartTime + VisibleTimespan), out startIndex, out endIndex);

                MTime VideoStart = track.GetRecIn(startIndex);
                MTime VideoRes = VideoEnd - (MTime)mouseTime;
                MTime MouseToStart = (MTime)mouseTime - VideoStart;

                isPointingToRight = VideoRes < MouseToStart;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A zero-length range at the pointer's time returns a non-empty index range only when a
        /// clip covers that time, and its start index is the covering clip. When nothing covers it,
        /// clipIndex is still set to the returned start index, which IsMouseInMoveRegion reads as
        /// the next clip.
        /// </summary>
        bool GetClipIndexUnderMouse(MouseEventArgs e, out UInt32 clipIndex,uint trackIndex)
        {
            UInt32 startIndex;
            UInt32 endIndex;

            double mouseTime = GetMouseTime(e);

            if (Sequence == null)
            {
                clipIndex = 0;
                return false;
            }

            Sequence.GetRange(trackIndex, mouseTime, mouseTime, out startIndex, out endIndex);

            clipIndex = startIndex;

            return (endIndex - startIndex != 0);
        }

        /// <summary>
        /// Converts a pixel width to a time span: with 600 px showing 60 s, 150 px is 15 s. Before
        /// layout, when the width is 0, it returns 0.
        /// </summary>
        double GetTimeFromWidth(double w)
        {
            double track_width = trackTree.ActualWidth;
            if (track_width > 0)
            {
                return w * VisibleTimespan / track_width;
            }
            return 0.0;
        }

        /// <summary>
        /// Inverse of GetTimeFromWidth, 0 when VisibleTimespan is not positive. With 60 s over 600
        /// px, 5 s is 50 px.
        /// </summary>
        double GetWidthFromTime(double time)
        {
            if (VisibleTimespan > 0)
            {
                return time / VisibleTimespan * trackTree.ActualWidth;
            }
            return 0.0;
        }

        double GetMouseTime(MouseEventArgs e)
        {
            double x = GetMousePoint(e, timelineScroller).X;

            return GetTimeFromX(x);
        }

        /// <summary>
        /// Maps an x position measured from the left of the visible area to an absolute time: with
        /// VisibleStartTime 30 s and 60 s over 600 px, x = 150 gives 45 s. It returns 0 before
        /// layout.
        /// </summary>
        public double GetTimeFromX(double x)
        {
            double track_width = trackTree.ActualWidth;
            if (track_width > 0)
            {
                return VisibleStartTime + x * VisibleTimespan / track_width;
            }
            return 0.0;
        }


        /// <summary>
        /// Hover updates stop while the machine waits for or performs a move, so the armed
        /// operation keeps its state until mouse-up.
        /// </summary>
        void UpdateEditStateIfNotMoving(MouseEventArgs e)
        {
            if (false == _editStateMachine.IsStateWaitingOrMoving)
            {
                _editStateMachine.EditState = GetEditStateUnderMouse(e);
            }
        }
        #endregion Private Methods

        #region Cut_Private_Methods 剪切画布的辅助方法


        /// <summary>
        /// draw border 
        /// </summary>
        bool OnDrawBorder(CutClipPos cutClipPos, List<CutClipPos> deletePosList)
        {

            // Handles the model's request to draw a cut range from MarkInPos to MarkOutPos. A
            // trailing mark-in icon is removed first with its list entry, ranges listed in
            // deletePosList are removed, then a list entry and a MarkBorder resource are added.
            // With VisibleStartTime 30 s at 10 px/s, a range from 40 s to 45 s gets margin 100,
            // width 50 and Tag 400.
            TimelineView timelineview = DataContext as TimelineView;
            if (timelineview == null || timelineview.TimelineModel == null)
            {
                return false;
            }

            int childCount = TrackGrid.Children.Count;
            // The icon, when present, is always the last child and pairs with list entry
            // childCount - 2.
            if (childCount > 1 && (TrackGrid.Children[childCount - 1] as Border).Name == "Icon")
            {
                TrackGrid.Children.RemoveAt(childCount - 1);
                _borderStartTimeList.RemoveAt(childCount - 2);
                childCount--;
            }

            MergeBorder(deletePosList);

            BorderInfo info = new BorderInfo();
            info.StartTime = cutClipPos.MarkInPos;
            info.Duration = cutClipPos.MarkOutPos - cutClipPos.MarkInPos;
            _borderStartTimeList.Add(info);

            double margin = GetWidthFromTime(cutClipPos.MarkInPos - VisibleStartTime);
            double width = GetWidthFromTime(cutClipPos.MarkOutPos - cutClipPos.MarkInPos);

            Border border = new Border();
            border = FindResource("MarkBorder") as Border;

            if(border == null)
            {
                return false;
            }

            border.Height = trackTree.ActualHeight;
            border.Width = width;
            border.MouseMove += Border_MouseMove;
            border.MouseLeftButtonDown += Border_MouseLeftButtonDown;
            border.MouseLeftButtonUp += Border_MouseLeftButtonUp;
            // Tag holds the start as a pixel distance from time 0 rather than from the visible
            // start, so scrolling can reposition the border without the model (see
            // RefreshCutBorderPos).
            double tag = GetWidthFromTime(cutClipPos.MarkInPos);
            border.Tag = tag;

            border.Margin = new Thickness(margin, 0, 0, 0);
            TrackGrid.Children.Add(border);

            return true;
        }

        /// <summary>
        /// Removes each Border whose Tag equals the pixel position of a MarkInPos in deletePosList,
        /// together with its paired list entry. It stops once as many borders as there are delete
        /// positions have been removed. The match is an exact comparison of doubles, so both sides
        /// must have been computed the same way at the same zoom.
        /// </summary>
        private void MergeBorder(List<CutClipPos> deletePosList)
        {
            int childCount = TrackGrid.Children.Count;
            if (childCount <= 1 || deletePosList == null || deletePosList.Count == 0)
            {
                return;
            }

            UIElement[] uiArr = new UIElement[childCount];
            TrackGrid.Children.CopyTo(uiArr, 0);

            int removedCount = 0;
            if (TrackGrid.Children.Count > 1)
            {
                for (int i = 1; i < uiArr.Length; i++)
                {
                    if (removedCount == deletePosList.Count)
                    {
                        break;
                    }
                    Border borderDrag = uiArr[i] as Border;

                    if (borderDrag != null)
                    {
                        foreach (var clipPos in deletePosList)
                        {
                            double tag = GetWidthFromTime(clipPos.MarkInPos);
                            if ((double)borderDrag.Tag == tag)
                            {
                                // Children are removed from the live collection while the loop
                                // walks the uiArr snapshot, so the indexes being walked stay
                                // valid. Child i pairs with list entry i - 1, which goes too.
                                _borderStartTimeList.RemoveAt(TrackGrid.Children.IndexOf(borderDrag) - 1);
                                TrackGrid.Children.Remove(borderDrag);
                                removedCount++;
                            }
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Builds the clip indexes to select, starting from the model's current selection. Ctrl
        /// toggles the clicked clip and makes it the anchor. Shift selects every index from the
        /// anchor to the clicked clip, so anchor 2 and click 5 give 2, 3, 4, 5. A plain click
        /// selects just the clicked clip and returns false when that is already the whole
        /// selection, so no select action is sent.
        /// </summary>
        private bool GetClipIndexsForSelect(ref List<UInt32> clipIndexs)
        {
            TimelineView timelineview = DataContext as TimelineView;

            UInt32 DocTrackIndex = 0;
            // The caller's list is replaced, not added to; the model fills the new list.
            clipIndexs = new List<UInt32>();
            SequenceModel.GetSelectTrackClipIndex(ref DocTrackIndex, ref clipIndexs);
            if (KeyboardUtil.IsCtrlKeyDown)
            {
                if (clipIndexs.Contains(_editStateMachine.MouseDownClipIndex))
                {
                    clipIndexs.Remove(_editStateMachine.MouseDownClipIndex);
                }
                else
                {
                    clipIndexs.Add(_editStateMachine.MouseDownClipIndex);
                }
                timelineview.TimelineModel.LastSelectClipIndex = _editStateMachine.MouseDownClipIndex;
            }
            else if (KeyboardUtil.IsShiftKeyDown)
            {
                UInt32 curClipCount = GetDocClipCount();
                // A changed clip count means the old anchor may name another clip, so the anchor
                // is re-taken from the first selected clip, or from the clicked one.
                if (curClipCount != _clipCount)
                {
                    _clipCount = curClipCount;
                    if (clipIndexs != null && clipIndexs.Count > 0)
                    {
                        timelineview.TimelineModel.LastSelectClipIndex = clipIndexs[0];
                    }
                    else
                    {
                        timelineview.TimelineModel.LastSelectClipIndex = _editStateMachine.MouseDownClipIndex;
                    }
                }

                UInt32 MinClipIndex = Math.Min(timelineview.TimelineModel.LastSelectClipIndex, _editStateMachine.MouseDownClipIndex);
                UInt32 MaxClipIndex = Math.Max(timelineview.TimelineModel.LastSelectClipIndex, _editStateMachine.MouseDownClipIndex);

                clipIndexs.Clear();
                for (UInt32 i = MinClipIndex; i <= MaxClipIndex; i++)
                {
                    clipIndexs.Add(i);
                }
            }
            else
            {
                if (clipIndexs.Count == 1 && clipIndexs.Contains(_editStateMachine.MouseDownClipIndex))
                {
                    return false;
                }
                clipIndexs.Clear();
                clipIndexs.Add(_editStateMachine.MouseDownClipIndex);
                timelineview.TimelineModel.LastSelectClipIndex = _editStateMachine.MouseDownClipIndex;
            }

            return true;
        }

        /// <summary>
        /// Clip count of the first track that is not of the background type, or 0 when there is no
        /// sequence or no such track.
        /// </summary>
        private UInt32 GetDocClipCount()
        {
            if (null == Sequence)
            {
                return 0;
            }
            UInt32 trackCount = Sequence.GetTrackCount();
            for (UInt32 i = 0; i < trackCount; ++i)
            {
                ITrack track = Sequence.GetTrack(i);
                if (null != track)
                {
                    if (track.GetTrackType() != TrackType.TrackType_BG)
                    {
                        return track.GetClipCount();
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// set borderhitpos
        /// </summary>
        /// <param name="border">the current border</param>
        /// <param name="point">the current point</param>
        /// <returns>the border hit pos</returns>
        BorderHitPos SetHitPos(Border border, Point point)
        {
            // Edge strips are 4 px wide and Left is checked first: with margin 100 and width 50, x
            // = 102 is Left, x = 148 is Right, and x = 120 is TopOrBottom. On a border narrower
            // than 8 px, the left strip wins where they overlap.
            double start = border.Margin.Left;
            double end = start + border.Width;

            if (point.X - start < 4)
            {
                return BorderHitPos.Left;
            }
            else if (end - point.X < 4)
            {
                return BorderHitPos.Right;
            }
            else
            {
                return BorderHitPos.TopOrBottom;
            }
        }

        /// <summary>
        /// get the left border with x < start, the right border with x > end
        /// </summary>
        /// <param name="start">the start pixes of the current border</param>
        /// <param name="end">the "end" pixes of the current border</param>
        void GetLeftAndRightBorder(double start, double end, ref double leftRes, ref double rightRes)
        {
            // Child 0 is skipped because it is not a cut range. leftRes becomes the largest right
            // edge of ranges ending strictly before start, and rightRes the smallest left edge of
            // ranges starting at or after end. Both keep their incoming values when no range
            // qualifies. The dragged range itself never qualifies while its width is positive.
            if (TrackGrid.Children.Count > 1)
            {
                for (int i = 1; i < TrackGrid.Children.Count; i++)
                {
                    Border border = TrackGrid.Children[i] as Border;
                    if (border != null)
                    {
                        double itemstart = border.Margin.Left;
                        double itemend = itemstart + border.Width;

                        if (itemend < start)
                        {
                            leftRes = Math.Max(leftRes, itemend);
                        }

                        if (itemstart >= end)
                        {
                            rightRes = Math.Min(rightRes, itemstart);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 拖动某个剪切点
        /// </summary>
        void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Arms a drag of a cut range: it records the hit zone and the start time, and computes
            // how far the range may travel before it meets its neighbours or the sequence end.
            // Capturing the mouse on the border keeps moves coming while the pointer leaves it,
            // and Handled stops the press from bubbling further.
            Border border = sender as Border;
            if (border == null)
            {
                return;
            }
            Point point = GetMousePoint(e, timelineScroller);
            _mouseHitPos = SetHitPos(border, point);
            _lastTime = GetMouseTime(e);

            _dragInProgress = true;

            double leftStart = border.Margin.Left;
            double rightStart = leftStart + border.Width;
            double duration = (double)Sequence.GetDuration();

            leftBorder = 0;
            // By default the right limit is the end of the sequence, in pixels from the visible
            // start as the margins are. GetLeftAndRightBorder then narrows both limits to the
            // nearest neighbouring ranges.
            rightBorder = GetWidthFromTime(duration - VisibleStartTime);//默认是在最右边，即为视频时长

            GetLeftAndRightBorder(leftStart, rightStart, ref leftBorder, ref rightBorder);

            border.CaptureMouse();

            e.Handled = true;
        }

        /// <summary>
        /// 不断的拖动之后，会调用这个
        /// 拖动某个剪切点
        /// </summary>
        void Border_MouseMove(object sender, MouseEventArgs e)
        {

            // Moves or resizes the dragged range by the time the pointer moved since the last
            // event, then updates its list entry and reports the new MarkInPos and MarkOutPos to
            // the model. The list entry is found by converting the margin back to a frame-aligned
            // time and comparing it with stored start times within 1e-6; with no match the event
            // is ignored.
            TimelineView timelineview = DataContext as TimelineView;
            if (timelineview == null || timelineview.TimelineModel == null)
            {
                return;
            }

            if (_dragInProgress)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Border border = sender as Border;
                    if (border == null)
                    {
                        return;
                    }
                    int BorderIndex = -1;

                    double mouseTime = GetMouseTime(e);
                    double time = mouseTime - _lastTime;
                    _lastTime = mouseTime;

                    double translate = GetWidthFromTime(time);
                    // Minimum width, in pixels, a range keeps while either edge is dragged.
                    double distance = 8;
                    MTime alignOne = 0;

                    double start = border.Margin.Left;

                    double end = start + border.Width;

                    for (int i = 0; i < _borderStartTimeList.Count; i++)
                    {
                        MTime calculateTime = (MTime)(GetTimeFromWidth(start) + VisibleStartTime);
                        calculateTime.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                        if (Math.Abs(calculateTime - (MTime)_borderStartTimeList[i].StartTime) < 0.000001)
                        {
                            BorderIndex = i;
                            break;
                        }
                    }
                    if(BorderIndex == -1)
                    {
                        return;
                    }

                    if (_mouseHitPos == BorderHitPos.TopOrBottom)
                    {
                        // A whole-range move is clamped so the left edge stays at or right of
                        // leftBorder and the right edge at or left of rightBorder.
                        double current = Math.Min(Math.Max(start + translate, leftBorder), rightBorder - border.Width);
                        MoveBorder(border, current, BorderIndex);
                    }
                    else if (_mouseHitPos == BorderHitPos.Left)
                    {
                        
                        // The left edge moves by translate but stays at least distance pixels left
                        // of the right edge and not left of leftBorder. With start 100, end 150,
                        // translate -10 and leftBorder 80, the new start is 90 and the width
                        // becomes 60, so the right edge stays at 150.
                        double current = Math.Max(Math.Min(end - distance, start + translate), leftBorder);
                        alignOne = (MTime)current;
                        alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                        double curTime = GetTimeFromWidth(alignOne) + VisibleStartTime;

                        border.Margin = new Thickness(alignOne, 0, 0, 0);

                        alignOne = (MTime)Math.Min(Math.Max(border.Width - translate, distance), end - leftBorder);
                        alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                        border.Width = alignOne;

                        CutClipPos cutPos;
                        cutPos = new CutClipPos();

                        alignOne = (MTime)curTime;
                        alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                        cutPos.MarkInPos = alignOne;

                        BorderInfo Info;
                        Info = new BorderInfo();

                        Info = _borderStartTimeList[BorderIndex];
                        Info.StartTime = alignOne;

                        alignOne += (MTime)GetTimeFromWidth(border.Width);
                        alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                        cutPos.MarkOutPos = alignOne;

                        Info.Duration = cutPos.MarkOutPos - cutPos.MarkInPos;
                        _borderStartTimeList.RemoveAt(BorderIndex);
                        _borderStartTimeList.Insert(BorderIndex, Info);

                        // Tag still holds the pre-move position here, so cutPos.Tag identifies
                        // which entry RefreshCutClipList should replace. Tag is updated only after
                        // the model has been told.
                        alignOne = (MTime)GetTimeFromWidth((double)border.Tag);
                        alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                        cutPos.Tag = alignOne;
                        timelineview.TimelineModel.RefreshCutClipList(cutPos);

                        border.Tag = GetWidthFromTime(curTime);
                    }
                    else if (_mouseHitPos == BorderHitPos.Right)
                    {
                        // Only the width changes: width + translate, at least distance and at most
                        // rightBorder - start. With width 50, translate 20, start 100 and
                        // rightBorder 300, the width becomes 70. MarkInPos and Tag are unchanged
                        // because the left edge did not move.
                        alignOne = (MTime)Math.Min(Math.Max(border.Width + translate, distance), rightBorder - start);
                        alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                        border.Width = alignOne;

                        CutClipPos cutPos;
                        cutPos = new CutClipPos();

                        alignOne = (MTime)GetTimeFromWidth((double)border.Tag);
                        alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                        cutPos.Tag = alignOne;

                        cutPos.MarkInPos = alignOne;

                        BorderInfo Info;
                        Info = new BorderInfo();

                        Info = _borderStartTimeList[BorderIndex];
                        Info.StartTime = alignOne;

                        alignOne = (MTime)GetTimeFromWidth(border.Width) + alignOne;
                        alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                        cutPos.MarkOutPos = alignOne;

                        Info.Duration = cutPos.MarkOutPos - cutPos.MarkInPos;
                        _borderStartTimeList.RemoveAt(BorderIndex);
                        _borderStartTimeList.Insert(BorderIndex, Info);

                        timelineview.TimelineModel.RefreshCutClipList(cutPos);
                    }
                }
            }
        }

        /// <summary>
        /// Ends the border drag and releases the capture taken on mouse-down.
        /// </summary>
        void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (border == null)
            {
                return;
            }
            border.ReleaseMouseCapture();
            _dragInProgress = false;
        }

        /// <summary>
        /// 画 icon
        /// </summary>
        /// <param name="startTime">seconds</param>
        /// <returns>画的状态，成功还是失败</returns>
        bool OnDrawMarkInIcon(double startTime)
        {
            //计算margin
            double leftMargin = GetWidthFromTime(startTime - VisibleStartTime);

            // Draws a 4 px mark-in marker named "Icon" at startTime and records it with Tag
            // "Icon". OnDrawBorder removes it when it is still the last child as the next range is
            // drawn.
            Border border = new Border();
            border = FindResource("MarkInIcon") as Border;

            if (border == null)
            {
                return false;
            }

            border.Height = trackTree.ActualHeight;
            border.Width = 4;
            border.Name = "Icon";

            double tag = GetWidthFromTime(startTime);
            border.Tag = tag;

            border.Margin = new Thickness(leftMargin, 0, 0, 0);
            TrackGrid.Children.Add(border);

            BorderInfo Info;
            Info = new BorderInfo();
            Info.StartTime = startTime;
            // Duration is the time covered by the 4 px width at the current zoom.
            Info.Duration = GetTimeFromWidth(border.Width);
            Info.Tag = "Icon";
            _borderStartTimeList.Add(Info);

            return true;
        }

        /// <summary>
        /// 在滚动的时候，要求刷新一下里面的Border到对应的位置
        /// </summary>
        void RefreshCutBorderPos()
        {
            // On scroll, each margin is recomputed as the absolute pixel position in Tag minus the
            // pixel width of VisibleStartTime: Tag 400 with VisibleStartTime 30 s at 10 px/s gives
            // margin 100. Times and widths are unchanged.
            if (TrackGrid.Children.Count > 1)
            {
                for (int i = 1; i < TrackGrid.Children.Count; i++)
                {
                    Border border = TrackGrid.Children[i] as Border;
                    if (border != null)
                    {
                        double visibleStartWidth = GetWidthFromTime(VisibleStartTime);

                        border.Margin = new Thickness((double)border.Tag - visibleStartWidth, 0, 0, 0);
                        TrackGrid.Children.RemoveAt(i);
                        TrackGrid.Children.Insert(i, border);
                    }

                }
            }
        }
        /// <summary>
        /// After a zoom change, the pixel scale differs, so margins, widths and Tags are rebuilt
        /// from the times kept in _borderStartTimeList. Cut ranges are also reported to the model,
        /// with the previous Tag as key. It does nothing when the list and the children are out of
        /// step.
        /// </summary>
        void RefreshCutBorderSize()
        {
            if (TrackGrid.Children.Count > 1)
            {
                TimelineView timelineview = DataContext as TimelineView;
                if (timelineview == null || timelineview.TimelineModel == null)
                {
                    return;
                }

                if (_borderStartTimeList.Count != TrackGrid.Children.Count - 1)
                {
                    return;
                }
                for (int i = 1; i < TrackGrid.Children.Count; i++)
                {
                    Border border = TrackGrid.Children[i] as Border;
                    if (border != null)
                    {
                        MTime alignOne = 0;
                        // The mark-in icon is only repositioned; it keeps its 4 px width and is
                        // not reported to the model.
                        if (_borderStartTimeList[i - 1].Tag == "Icon")
                        {
                            double leftMargin = GetWidthFromTime(_borderStartTimeList[i - 1].StartTime - VisibleStartTime);
                            alignOne = (MTime)leftMargin;
                            alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                            border.Margin = new Thickness(alignOne, 0, 0, 0);
                            double curTime = GetTimeFromWidth(alignOne) + VisibleStartTime;
                            border.Tag = GetWidthFromTime(curTime);
                        }
                        else
                        {
                            CutClipPos cutPos;
                            cutPos = new CutClipPos();

                            double leftMargin = GetWidthFromTime(_borderStartTimeList[i - 1].StartTime - VisibleStartTime);
                            alignOne = (MTime)leftMargin;
                            alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                            border.Margin = new Thickness(alignOne, 0, 0, 0);

                            double curTime = GetTimeFromWidth(alignOne) + VisibleStartTime;
                            alignOne = (MTime)curTime;
                            alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                            cutPos.MarkInPos = alignOne;

                            cutPos.MarkOutPos = alignOne + (MTime)_borderStartTimeList[i - 1].Duration;

                            // The key must come from border.Tag before it is replaced two lines
                            // below.
                            alignOne = (MTime)GetTimeFromWidth((double)border.Tag);
                            alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                            cutPos.Tag = alignOne;

                            border.Tag = GetWidthFromTime(curTime);

                            alignOne = (MTime)GetWidthFromTime(_borderStartTimeList[i - 1].Duration);
                            alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
                            border.Width = alignOne;
                            
                            timelineview.TimelineModel.RefreshCutClipList(cutPos);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 注册Model的属性变化
        /// </summary>
        void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ClearBorder removes every child from index 1 on and empties the list, keeping them
            // paired. Scrolling repositions the ranges and zooming rescales them.
            if (e.PropertyName == "ClearBorder")
            {
                if (TrackGrid.Children.Count > 1)
                {
                    TrackGrid.Children.RemoveRange(1, TrackGrid.Children.Count - 1);
                    _borderStartTimeList.Clear();
                }
            }
            else if (e.PropertyName == "VisibleStartTime")
            {
                RefreshCutBorderPos();
            }
            else if (e.PropertyName == "SliderValue")
            {
                RefreshCutBorderSize();
            }
        }

        /// <summary>
        /// For each deleted clip, cut ranges overlapping the clip are removed and reported to the
        /// model with MarkInPos and MarkOutPos -1, and ranges wholly to its right shift left by the
        /// clip's width. For a clip from 10 to 15, ranges 8–12 and 12–13 are removed and 20–22
        /// moves to 15–17. A range ending exactly at 10 is neither removed nor moved. It returns
        /// false when the list and the children are out of step.
        /// </summary>
        bool OnDeleteBorder(UInt32 trackIndex, List<UInt32> clipIndexs)
        {
            TimelineView timelineview = DataContext as TimelineView;
            if (timelineview == null || timelineview.TimelineModel == null)
            {
                return false;
            }

            ITrack track = (timelineview.TimelineModel.Sequence == null) ? null : timelineview.TimelineModel.Sequence.GetTrack(trackIndex);
            if (track == null)
            {
                return false;
            }

            foreach (UInt32 index in clipIndexs)
            {
                double startTime = (double)track.GetRecIn(index);
                double duration = (double)track.GetDuration(index);

                if (TrackGrid.Children.Count > 1)
                {
                    int borderCount = _borderStartTimeList.Count;
                    if (TrackGrid.Children.Count - 1 != borderCount)
                    {
                        return false;
                    }

                    List<int> DeleteIndex = new List<int>();
                    for (int i = 0; i < borderCount; i++)
                    {
                        double start = _borderStartTimeList[i].StartTime;
                        double borderDuration = _borderStartTimeList[i].Duration;

                        //在选择剪辑的左边
                        if (start < startTime && (start + borderDuration < startTime))
                        {
                            continue;
                        }
                        //选中剪辑之内或跳过选中剪辑
                        if ((start < startTime && start + borderDuration > startTime) || 
                            (start >= startTime && start < startTime + duration))
                        {
                            //选中剪辑之内或跳过选中剪辑--删除这个Border
                            DeleteIndex.Add(i);
                        }
                        else //在选择剪辑的右边
                        {
                            if (startTime < start && startTime + duration <= start)
                            {
                                // Child i + 1 is the Border paired with list entry i.
                                Border border = TrackGrid.Children[i+1] as Border;

                                double durationWidth = GetWidthFromTime(duration);
                                double margin = border.Margin.Left - durationWidth;
                                MoveBorder(border, margin, i);
                            }
                        }
                    }

                    // A clip with no overlapping range goes on to the next deleted clip.
                    if (DeleteIndex.Count == 0)
                    {
                        continue;
                    }

                    // Removing from the highest index down keeps the lower indexes still to be
                    // removed valid.
                    DeleteIndex.Reverse();
                    foreach (int i in DeleteIndex)
                    {
                        CutClipPos cutPos;
                        cutPos = new CutClipPos();
                        cutPos.Tag = _borderStartTimeList[i].StartTime;
                        cutPos.MarkInPos = -1;
                        cutPos.MarkOutPos = -1;
                        timelineview.TimelineModel.RefreshCutClipList(cutPos);
                        TrackGrid.Children.RemoveAt(i + 1);

                        _borderStartTimeList.RemoveAt(i);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 移动时使用 
        /// 内部会刷新边界
        /// </summary>
        /// <param name="border">the current border</param>
        /// <param name="newMargin">the new margin of the border</param>
        /// <param name="borderIndex">the index of the border</param>
        void MoveBorder(Border border, double newMargin, int borderIndex)
        {
            // Sets the new margin, converts margin and width back to start time and duration,
            // updates list entry borderIndex, and reports the frame-aligned range to the model.
            // With margin 100, width 50, VisibleStartTime 30 s and 10 px/s, the range becomes 40 s
            // to 45 s.
            TimelineView timelineview = DataContext as TimelineView;
            if (timelineview == null)
            {
                return;
            }

            MTime alignOne = 0;
            border.Margin = new Thickness(newMargin, 0, 0, 0);

            double marginTime = GetTimeFromWidth(newMargin);
            double curTime = marginTime + VisibleStartTime;
            double durTime = GetTimeFromWidth(border.Width);

            CutClipPos cutPos;
            cutPos = new CutClipPos();

            alignOne = (MTime)curTime;
            alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
            cutPos.MarkInPos = alignOne;

            BorderInfo Info;
            Info = new BorderInfo();

            Info = _borderStartTimeList[borderIndex];
            Info.StartTime = alignOne;
            Info.Duration = durTime;
            
            _borderStartTimeList.RemoveAt(borderIndex);
            _borderStartTimeList.Insert(borderIndex, Info);

            alignOne = (MTime)(curTime + durTime);
            alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
            cutPos.MarkOutPos = alignOne;

            // Tag must be read here, before it is replaced below, because cutPos.Tag is the key
            // of the old entry in the model.
            alignOne = (MTime)GetTimeFromWidth((double)border.Tag);
            alignOne.Align(timelineview.TimelineModel.VideoFormat.FrameLength);
            cutPos.Tag = alignOne;
            timelineview.TimelineModel.RefreshCutClipList(cutPos);

            border.Tag = GetWidthFromTime(curTime);
        }

        #endregion Cut

        #region cursor modes

        /// <summary>
        /// Raised by the state machine on every state change, so the cursor follows hover, arming
        /// and trimming.
        /// </summary>
        void OnEditStateChanged()
        {
            UpdateCursorMode();
        }

        /// <summary>
        /// Both trim-zone hover and armed trim show the edge cursor, an active trim shows
        /// Adjusting, and every other state, including clip moving, clears the cursor.
        /// </summary>
        void UpdateCursorMode()
        {
            switch (_editStateMachine.EditState)
            {
                case EditStates.clipAdjustAreaLeft:
                case EditStates.clipAdjustWaitForMoveLeft:
                    CursorMode = CursorModes.AdjustLeft;
                    break;

                case EditStates.clipAdjustAreaRight:
                case EditStates.clipAdjustWaitForMoveRight:
                    CursorMode = CursorModes.AdjustRight;
                    break;

                case EditStates.clipAdjustingLeft:
                case EditStates.clipAdjustingRight:
                    CursorMode = CursorModes.Adjusting;
                    break;
                default:
                    CursorMode = CursorModes.None;
                    break;
            }

        }
        /// <summary>
        /// A null argument reads the live pointer from MouseUtil; the drag code passes null because
        /// DragEventArgs is not a MouseEventArgs.
        /// </summary>
        Point GetMousePoint(MouseEventArgs e, FrameworkElement visual)
        {
            if (null == e)
            {
                return MouseUtil.GetPosition(visual);
            }
            return e.GetPosition(visual);
        }

        /// <summary>
        /// Hit-tests trackTree at the pointer and walks up from the hit visual to the nearest
        /// ancestor assignable to type, or returns null when nothing is hit.
        /// </summary>
        DependencyObject GetTrackControlUnderMouse(MouseEventArgs e, Type type)
        {
            Point point = GetMousePoint(e, trackTree);
            HitTestResult result = VisualTreeHelper.HitTest(trackTree, point);

            if (null == result)
            {
                return null;
            }
            return VisualTree.FindAssignableParent(result.VisualHit, type);
        }

        /// <summary>
        /// Finds the track under the pointer through a TrackControl ancestor or, failing that, a
        /// TrimArrowsControl ancestor. An index at or beyond the sequence's track count is
        /// rejected, so callers can pass the result straight to GetTrack.
        /// </summary>
        bool GetTrackIndexUnderMouse(MouseEventArgs e, out UInt32 trackIndex)
        {
            trackIndex = 0;
            if (null == Sequence)
            {
                return false;
            }
            TrackControl trackControl = GetTrackControlUnderMouse(e, typeof(TrackControl)) as TrackControl;
            if (null != trackControl)
            {
                if (trackControl.trackPanel.TrackStructure.TrackIndex >= Sequence.GetTrackCount())
                {
                    return false;
                }
                trackIndex = trackControl.trackPanel.TrackStructure.TrackIndex;
                return true;
            }

            Point point              = GetMousePoint(e, trackTree);
            HitTestResult result     = VisualTreeHelper.HitTest(trackTree, point);
            if (null == result)
            {
                return false;
            }
            DependencyObject obj = result.VisualHit;

            TrimArrowsControl trimArrowsControl = VisualTree.FindAssignableParent<TrimArrowsControl>(obj);
            if (null != trimArrowsControl)
            {
                if (trimArrowsControl.TrackStructure.TrackIndex >= Sequence.GetTrackCount())
                {
                    return false;
                }
				trackIndex = trimArrowsControl.TrackStructure.TrackIndex;
				return true;
			}
			
			return false;
        }
        #endregion cursor modes

        #region Mouse - client methods

        void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// The line's offset from the visible start is clamped between 0 and the sequence end: with
        /// duration 100 s, VisibleStartTime 30 s and the pointer at 140 s, the offset is 70 s. When
        /// the visible start lies past the end, the upper bound is negative, x is negative, and the
        /// line is hidden.
        /// </summary>
        private void SetWhiteLinePosition(MouseEventArgs e)
        {
            if (Sequence == null)
                return;
            double totaltime = (double)Sequence.GetDuration();
            double w = Math.Min(Math.Max(0,GetMouseTime(e)-VisibleStartTime),totaltime- VisibleStartTime);
            double x = GetWidthFromTime(w);
            whiteLine.Margin = new Thickness(x,5,0,0);

            SetWhiteLineVis(x < 0 ? Visibility.Collapsed : Visibility.Visible);
        }

        /// <summary>
        /// Assigns only on a real change, so mouse moves do not set Visibility again and again.
        /// </summary>
        public void SetWhiteLineVis(Visibility vis)
        {
            if (whiteLine.Visibility != vis)
            {
                whiteLine.Visibility = vis;
            }

        }

        /// <summary>
        /// The trim offset is the pointer time minus the press time, so moving from 12 s to 14.5 s
        /// trims by 2.5 s; simulateIt during the drag and doIt on release use the same parameters.
        /// </summary>
        private void DoClipAdjust(MouseEventArgs e, EditActionType editActionType)
        {
            DoAutoScroll();
            _editStateMachine.MouseToTime = GetMouseTime(e);

            SequenceModel.DoEditAction(EditActions.clipAdjust, editActionType, 
                new EditActionParameterClipAdjust(_editStateMachine.MouseToTime - _editStateMachine.MouseDownTime,
                                                  _editStateMachine.MouseDownTrackIndex,
                                                  _editStateMachine.MouseDownClipIndex,
                                                  _editStateMachine.MouseDownClipIn));
        }

        /// <summary>
        /// The move target is the absolute pointer time on the track that was pressed. On commit,
        /// the anchor for Shift selection is first set to the clip under the drop time.
        /// </summary>
        private void DoClipMove(MouseEventArgs e, EditActionType editActionType)
        {
            DoAutoScroll();
            _editStateMachine.MouseToTime = GetMouseTime(e);
            if (editActionType == EditActionType.doIt)
            {
                SetLastSelectClipIndex(_editStateMachine.MouseToTime);
            }
            SequenceModel.DoEditAction(EditActions.clipMove, editActionType, new EditActionParameterClipMove(_editStateMachine.MouseToTime, _editStateMachine.MouseDownTrackIndex));

        }


        /// <summary>
        /// Sets the anchor to the first clip on the selected track whose span strictly contains
        /// time. A time exactly at a clip boundary matches no clip and leaves the anchor unchanged.
        /// </summary>
        private void SetLastSelectClipIndex(double time)
        {
            TimelineView timelineview = DataContext as TimelineView;
            if (timelineview == null)
            {
                return;
            }
            UInt32 trackIndex = 0;
            if (timelineview.TimelineModel.GetSelectTrack(ref trackIndex))
            {
                ITrack track = Sequence.GetTrack(trackIndex);
                UInt32 clipCount = track == null ? 0 : track.GetClipCount();

                for (UInt32 i = 0; i < clipCount; i++)
                {
                    double recTime = track.GetRecIn(i);
                    double endTime = (double)((MTime)recTime + track.GetDuration(i));

                    if (recTime < time && endTime > time)
                    {
                        timelineview.TimelineModel.LastSelectClipIndex = i;
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Zoom steps are kept between 1 and 9.
        /// </summary>
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (SequenceModel.SliderValue > 1)
            {
                SequenceModel.SliderValue--;
            }
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (SequenceModel.SliderValue < 9)
            {
                SequenceModel.SliderValue++;
            }
        }

        /// <summary>
        /// Scrolls the visible range by (HorizontalOffset - Delta) * 0.01 seconds, so one wheel
        /// notch of 120 at offset 0 moves 1.2 s earlier. The start is clamped to RangeStart below
        /// and RangeEnd - VisibleTimespan above, with RangeStart winning when the two cross.
        /// Handled keeps the ScrollViewer from also scrolling.
        /// </summary>
        private void scroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scroll = (ScrollViewer)sender;

            if (scroll != null)
            {
                double timeOffset = (scroll.HorizontalOffset - e.Delta);
                double timeScale = (0.01);
                timeOffset *= timeScale;

                SequenceModel.VisibleStartTime = Math.Max(SequenceModel.RangeStart,
                                           Math.Min(SequenceModel.VisibleStartTime + timeOffset, SequenceModel.RangeEnd - SequenceModel.VisibleTimespan));
                e.Handled = true;
            }
        }
        #region Properties

        /// <summary>
        /// Detaching before a possible re-attach keeps at most one QueryContinueDrag subscription,
        /// and it exists only while listening.
        /// </summary>
        bool IsListenToDragging
        {
            get { return _isListenToDragging; }
            set
            {
                if (_isListenToDragging != value)
                {
                    DragManager.QueryContinueDrag -= OnQueryContinueDrag;

                    _isListenToDragging = value;

                    if (_isListenToDragging)
                    {
                        DragManager.QueryContinueDrag += OnQueryContinueDrag;
                    }
                }
            }
        }

        /// <summary>
        /// Every assignment detaches the render handler and re-attaches it only for true, so at
        /// most one subscription exists and setting false stops per-frame calls.
        /// </summary>
        bool ReceiveDragOver
        {
            get { return _receiveDragOver; }
            set
            {
                _receiveDragOver = value;

                CompositionTarget.Rendering -= OnCompositionTargetRendering;

                if (_receiveDragOver)
                {
                    CompositionTarget.Rendering += OnCompositionTargetRendering;
                }
            }
        }

        /// <summary>
        /// True after a drag-insert simulation has run inside the track area, so leaving the area
        /// cancels it exactly once.
        /// </summary>
        bool IsInDragSimulateMode
        {
            get { return _isInDragSimulateMode; }
            set { _isInDragSimulateMode = value; }
        }

        /// <summary>
        /// Null whenever SequenceModel is null; handlers check it before using track data.
        /// </summary>
        ISequence Sequence
        {
            get
            {
                if (null != SequenceModel)
                {
                    return SequenceModel.Sequence;
                }
                return null;
            }
        }
        #endregion Properties
    }
}
