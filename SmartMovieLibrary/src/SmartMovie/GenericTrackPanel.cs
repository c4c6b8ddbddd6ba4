/*
 * Draws the clips of one track as a horizontal timeline, mapping a time window of VisibleTimespan
 * starting at VisibleStartTime onto the panel's ActualWidth. Changes to that window are merged
 * into one deferred Refresh through the dispatcher. Scroll events of an enclosing ScrollViewer
 * decide whether the panel counts as visible, and a refresh follows when it becomes visible again.
 * OnUpdateInternalChildrenCore creates or reuses child controls only for clips whose detail level
 * is fullcontrol, handling clips with a shifted index first. OnRender paints the clips directly,
 * merging neighbouring simple clips into blocks and painting selected single clips last so they
 * lie on top.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;

namespace SmartMovie
{
    public class GenericTrackPanel : GenericTrackBasePanel
    {
        /// <summary>
        /// Largest pixel gap between the current block's right edge and the next clip's left edge
        /// that still lets the clip join the block; a gap of 3 or more starts a new block.
        /// </summary>
        private const double BLOCK_GAP = 3;

        /// <summary>
        /// Nearest ScrollViewer ancestor, found on load; null when there is none and after unload.
        /// </summary>
        private ScrollViewer _scrollViewer = null;
        /// <summary>
        /// True from the moment OnScroll is queued until it has run, so further range changes in
        /// between queue nothing more.
        /// </summary>
        private bool _isScrollPending = false;
        /// <summary>
        /// Starts as true, so the first visibility check only triggers a refresh if it ever turns
        /// false and back.
        /// </summary>
        private bool _isVisibleInScrollViewer = true;
 
        //----------------------------------------------------
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        /// <summary>
        /// Time units shown across the full width; with 0 or less, GetXFromTime and
        /// GetWidthFromTimelength return 0.
        /// </summary>
        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }
        //----------------------------------------------------
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(GenericTrackPanel), new PropertyMetadata(0.0, OnVisibleRangeChanged));
        /// <summary>
        /// Defaults to 60; both properties share OnVisibleRangeChanged, so changing either one
        /// schedules a refresh.
        /// </summary>
        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(GenericTrackPanel), new PropertyMetadata(60.0, OnVisibleRangeChanged));

        private static void OnVisibleRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GenericTrackPanel panel = d as GenericTrackPanel;
            panel.OnVisibleRangeChanged();
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            // The enclosing ScrollViewer is needed so visibility can be rechecked on each of its
            // scroll events; the call after the subscription sets the state before any scrolling.
            _scrollViewer = VisualTree.FindAssignableParent<ScrollViewer>(this);
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged += OnScrollChanged;
            }
            UpdateIsVisibleInScrollViewer();
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing keeps the ScrollViewer from holding this panel and calling it after
            // unload.
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged -= OnScrollChanged;
            }
            _scrollViewer = null;
            base.OnUnloaded(sender, e);
        }

        private void UpdateIsVisibleInScrollViewer()
        {
            if (_scrollViewer != null)
            {
                // Top-left corner in viewport coordinates. The panel counts as visible while part
                // of its height overlaps the viewport. Example: with ActualHeight 40, y = -30
                // gives 30 <= 40 (visible), and y = -50 gives 50 > 40 (hidden).
                Point tl = this.TranslatePoint(new Point(0, 0), _scrollViewer);
                double y = tl.Y; // ist negativ, wenn oberhalb des sichtbaren Bereichs
                IsVisibleInScrollViewer = this.IsVisible && (-y <= this.ActualHeight) && (y <= _scrollViewer.ViewportHeight);
            }
            else
            {
                IsVisibleInScrollViewer = this.IsVisible;
            }
        }

        public bool IsVisibleInScrollViewer
        {
            get { return _isVisibleInScrollViewer; }
            set
            {
                // Only a change from hidden to visible triggers a refresh, with changeVisible;
                // becoming hidden just stores the flag.
                if (_isVisibleInScrollViewer != value)
                {
                    _isVisibleInScrollViewer = value;
                    if (_isVisibleInScrollViewer)
                    {
                        RefreshTrigger(ViewChangeStates.changeVisible);
                    }
                }
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateIsVisibleInScrollViewer();
        }

        private void OnScroll(ViewChangeStates manualChangeState)
        {
            // The flag is cleared only after Refresh, so range changes raised during Refresh
            // itself queue no further OnScroll.
            Refresh(null, manualChangeState, false);
            _isScrollPending = false;
        }

        private void OnVisibleRangeChanged()
        {
            // The scroll state is captured when the first change of a burst arrives; later changes
            // before OnScroll runs do not update the state that is passed.
            ViewChangeStates state = SequenceModel != null ? SequenceModel.ScrollState : ViewChangeStates.notspecified;
            if (!_isScrollPending)
            { // Scroll-RefreshTrigger delayed
                // BeginInvoke with Send priority runs ahead of other queued work but only after
                // the current call returns. Setting VisibleStartTime and VisibleTimespan back to
                // back therefore yields a single refresh.
                Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<ViewChangeStates>(OnScroll), state);
            }
            _isScrollPending = true;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Every x position and width scales with ActualWidth, so a new size needs new layout
            // and painting.
            RefreshTrigger(ViewChangeStates.changeViewSize);
        }

        //================================================================================
        protected double GetXFromTime(double time)
        {
            // Example: VisibleStartTime 10, VisibleTimespan 60 and ActualWidth 600 map time 40 to
            // (40-10)/60*600 = 300; times before the window give a negative x.
            if (VisibleTimespan > 0)
            {
                return (time - VisibleStartTime) / VisibleTimespan * this.ActualWidth;
            }

            return 0.0;
        }

        public double GetTimeFromX(double x)
        {
            // Inverse of GetXFromTime: with the same values, x 300 gives 10 + 300*60/600 = 40.
            // Returns 0, not VisibleStartTime, while the panel has no width.
            if (this.ActualWidth > 0)
            {
                return VisibleStartTime + x * VisibleTimespan / this.ActualWidth;
            }

            return 0.0;
        }

        protected virtual double GetWidthFromTimelength(double time)
        {
            if (VisibleTimespan > 0)
            {
                // Scales a duration without the start offset: 15 time units at 60 per 600 pixels
                // give 150.
                return time / VisibleTimespan * this.ActualWidth;
            }

            return 0.0;
        }

        /// <summary>
        /// Gibt die Elementbreite der darzustellenden Ansichtsdetails in Abhängigkeit der Breite einer Zeitspanne vorgenommene Methode.
        /// Standard ist GetWidthFromTimelength. 
        /// </summary>
        protected virtual double GetViewDetailWidth(double time)
        { // Standard
            // Within this class the result only feeds the fullcontrol decision in
            // updateInternalChildByIndex; sizing and painting call GetWidthFromTimelength
            // directly.
            return GetWidthFromTimelength(time);
        }

        /// <summary>
        /// Setzt alle zum Zeichnen des Elements nötigen Eigenschaften je nach request und Item.
        /// </summary>
        protected override void OnSetContainerProperties(FrameworkElement element, IReuseRequest request)
        {
            base.OnSetContainerProperties(element, request);

            // Gives children that implement IBasicControlInfo the current window; other elements
            // get only the base settings.
            if (element is IBasicControlInfo elem)
            {
                elem.ParentVisibleStartTime = VisibleStartTime;
                elem.ParentVisibleTimespan = VisibleTimespan;
            }
        }

        protected override void OnCreateRenderInfo(IBasicClipRenderInfo renderInfo)
        {
            renderInfo.TrackStructure = TrackStructure;
            renderInfo.SequenceModel = SequenceModel;
        }
        protected override void OnRemoveRenderInfo(IBasicClipRenderInfo renderInfo)
        {
            // Clears the links set in OnCreateRenderInfo when the render info is removed.
            renderInfo.TrackStructure = null;
            renderInfo.SequenceModel = null;
        }

        /// <summary>
        /// Overrides without calling the base, so no z-order is set on children here.
        /// </summary>
        protected override void OnSetZOrder(UIElement element)
        {
        }
        //--------------------------------------------------------
        private void updateInternalChildByIndex(ITrack track, IBasicClipRenderInfo renderInfo, uint clipIndex, uint oldClipIndex)
        {
            double duration = track.GetDuration(clipIndex);

            // A child control is requested only at fullcontrol detail; other clips get no child
            // here and are left to OnRender. oldClipIndex is the index the clip had before the
            // change, so its former child can be matched.
            if (GetViewDetail(renderInfo, GetViewDetailWidth(duration), clipIndex, track) == ViewDetail.fullcontrol)
            {
                CreateOrReuseInternalChild(new ReuseRequest(clipIndex, oldClipIndex));
            }
        }
        private void updateInternalChildByIndex(ITrack track, IBasicClipRenderInfo renderInfo, uint clipIndex)
        {
			// Used when no shift is known, so the old and new index are the same.
			updateInternalChildByIndex(track, renderInfo, clipIndex, clipIndex);
        }
        /// <summary>
        /// GetTrackClipIndexChanges yields pairs of old index (Key) and new index (Value). For each
        /// old index, sorted ascending, only the first pair whose new index lies in
        /// [startClipIndex, endClipIndex] is kept. Example: pairs 2→5, 2→6 and 3→9 with range 4..8
        /// keep only 2→5. The kept new indices are returned so the caller skips them.
        /// </summary>
        private void tryUpdateBestMatchingChildren(uint startClipIndex, uint endClipIndex, out IEnumerable<uint> updatedIndices)
        {
            // Sortiere Optionen nach shift und zurückverwaisten Kindern
            var trackIndexLinks = RefreshDetection.GetTrackClipIndexChanges(Sequence, _changeInfos, this.TrackStructure.TrackIndex);
            var trackIndicesOrdered = trackIndexLinks.OrderBy(x => x.Key);

            // Beschränke Auswahl auf valide Clips
            List<KeyValuePair<uint, uint>> optionsClip = new List<KeyValuePair<uint, uint>>(trackIndicesOrdered.Count());
            List<uint> newIndices = new List<uint>();
            uint lastOld = uint.MaxValue;
            foreach (var clipIndexLink in trackIndicesOrdered)
            {
                // Skipping pairs whose old index equals lastOld only works because the pairs are
                // sorted by old index first.
                if (clipIndexLink.Key == lastOld || !(clipIndexLink.Value >= startClipIndex && clipIndexLink.Value <= endClipIndex))
                {
                    continue;
                }
                optionsClip.Add(clipIndexLink);
                newIndices.Add(clipIndexLink.Value);
                lastOld = clipIndexLink.Key;
            }
            // obere Elemente mit matching frameworkElements zuerst updaten 
            var renderInfo = GetRenderInfo();
            var track = Track;
            foreach (var clipIndexLink in optionsClip)
            {
                updateInternalChildByIndex(track, renderInfo, clipIndexLink.Value, clipIndexLink.Key);
            }
            updatedIndices = newIndices;
        }

        protected override bool OnUpdateInternalChildrenCore()
        {
            var track = Track;
            // Without clips or without a size, nothing is requested; the method still returns
            // true.
            if (track != null && track.GetClipCount() > 0 && this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                uint startClipIndex;
                uint endClipIndex;
                // The loops below treat endClipIndex as exclusive, so [startClipIndex,
                // endClipIndex) are the clips of this track inside the window.
                Sequence.GetRange(this.TrackStructure.TrackIndex, (MTime)VisibleStartTime, (MTime)(VisibleStartTime + VisibleTimespan), out startClipIndex, out endClipIndex);

                IEnumerable<uint> updatedIndices = new List<uint>();
                // With an empty range, updatedIndices stays the empty list.
                if (endClipIndex > startClipIndex)
                {
                    tryUpdateBestMatchingChildren(startClipIndex, endClipIndex, out updatedIndices);
                }

                var renderInfo = GetRenderInfo();
                for (uint i = startClipIndex; i < endClipIndex; i++)
                {
                    // Clips already handled with their old index are not requested a second time.
                    if (!updatedIndices.Contains(i))
                    {
                        updateInternalChildByIndex(track, renderInfo, i);
                    }
                }
            }
            return true;
        }

        protected override void OnSetInternalContainerSize(FrameworkElement element, IReuseRequest request)
        {
            // Width follows the clip duration at the current scale; height fills the panel.
            element.Width = GetWidthFromTimelength(Track.GetDuration(request.ClipIndex));
            element.Height = this.ActualHeight;
        }

        protected override System.Windows.Rect OnGetInternalChildPositionRect(FrameworkElement element, IBasicControlInfo info)
        {
            ITrack track = Track;
            // A missing or invalid track, or a clip index at or beyond the clip count, yields an
            // empty rectangle.
            if (track == null || !track.Valid || info.ClipIndex >= track.GetClipCount())
            {
                return new System.Windows.Rect(0,0,0,0);
            }

            double recIn = track.GetRecIn(info.ClipIndex);
            double duration = track.GetDuration(info.ClipIndex);
            double width = GetWidthFromTimelength(duration);
            double x = GetXFromTime(recIn);
            // The rectangle starts at x, which is negative for clips beginning before the window;
            // unlike painting, it is not cut at the left edge.
            return new System.Windows.Rect(new Point(x, 0), new Size(width, this.ActualHeight));
        }

        private ViewDetail GetViewDetail(IBasicClipRenderInfo renderInfo, double clipRenderWidth, uint clipIndex, ITrack track)
        {
            ViewDetail viewDetail = renderInfo.GetViewDetail(clipRenderWidth);
            ViewDetail viewDetailOverride = renderInfo.GetViewDetailOverride(clipRenderWidth, clipIndex, track);
            // An override wins unless it is none; otherwise the width-based level stays.
            if (viewDetailOverride != ViewDetail.none)
            {
                viewDetail = viewDetailOverride;
            }
            return viewDetail;
        }

        /// <summary>
        /// Paints one clip alone. The detail level is computed again from the rectangle width when
        /// rendering, and levels other than simple and full draw nothing.
        /// </summary>
        private class ClipRenderDescription : IRenderDescription
        {
            IBasicClipRenderInfo _renderInfo;
            Rect _renderRect;
            ITrack _track;
            uint _clipIndex;


            public ClipRenderDescription(IBasicClipRenderInfo renderInfo, ITrack track, uint clipIndex, Rect clipRenderRect)
            {
                _renderInfo = renderInfo;
                _track = track;
                _clipIndex = clipIndex;
                _renderRect = clipRenderRect;
            }

            public void Render(DrawingContext dc)
            {
                switch (_renderInfo.GetViewDetail(_renderRect.Width))
                {
                    case ViewDetail.simple:
                        _renderInfo.RenderSimple(dc, _renderRect, _track, _clipIndex, _track.IsSelected(_clipIndex));
                        break;
                    case ViewDetail.full:
                        _renderInfo.RenderFull(dc, _renderRect, _clipIndex);
                        break;
                }
            }
        }

        /// <summary>
        /// Collects consecutive simple-detail clips into one rectangle that is drawn with a single
        /// RenderBlock call; the block is empty until its first clip is accepted.
        /// </summary>
        private class BlockRenderDescription : IRenderDescription
        {
            private IBasicClipRenderInfo _renderInfo;
            private Rect _blockRect;
            private bool _isEmpty;
            private ObjectType _objectType;
            private bool _isSelected;

            public BlockRenderDescription(IBasicClipRenderInfo renderInfo)
            {
                _renderInfo = renderInfo;
                _isEmpty = true;
                _blockRect = new Rect();
            }
            private bool MatchesBlock(ITrack track, uint clipIndex, Rect renderRect)
            {
                ViewDetail clipViewDetail = _renderInfo.GetViewDetail(renderRect.Width);
                // Any clip that is not simple detail is refused, even by an empty block.
                if (clipViewDetail != ViewDetail.simple)
                { // Blockelement unterstützt nur gleichliste Blöcke
                    return false;
                }
                else if (_isEmpty)
                {
                    return true;
                }
                else if (renderRect.Left - _blockRect.Right >= BLOCK_GAP || renderRect.Right < _blockRect.Right)
                {
                    return false;
                }
                // Selection state and object type must also match the block's.
                return _isSelected == track.IsSelected(clipIndex) && track.GetClip(clipIndex).ObjectType == _objectType;
            }

            public bool TryBlockClip(ITrack track, uint clipIndex, Rect clipRenderRect)
            {
                if (!MatchesBlock(track, clipIndex, clipRenderRect))
                {
                    return false;
                }

                if (_isEmpty)
                {
                    // The first clip fixes the selection state and object type that every later
                    // clip must match.
                    _blockRect = clipRenderRect;
                    _isSelected = track.IsSelected(clipIndex);
                    _objectType = track.GetClip(clipIndex).ObjectType;
                    _isEmpty = false;
                }
                else
                {
                    // Grows the block to the bounding rectangle of both.
                    _blockRect.Union(clipRenderRect);
                }
                return true;
            }

            public void Render(DrawingContext dc)
            {
                if (!_isEmpty)
                {
                    _renderInfo.RenderBlock(dc, _blockRect, _objectType, _isSelected);
                }
            }
        }

        private interface IRenderDescription
        {
            void Render(DrawingContext dc);
        }

        private void OnRenderPaintClips(DrawingContext dc, uint startClipIndex, uint endClipIndex)
        {
            // The difference is unsigned, so this test is true only when both indices are equal.
            if (endClipIndex - startClipIndex <= 0)
            {
                return;
            }

            ITrack track = Track;
            IBasicClipRenderInfo renderInfo = GetRenderInfo();

            double actualHeight = this.ActualHeight;
            // Selected single clips are collected so they can be painted after all others.
            LinkedList<IRenderDescription> selectedRenderDescriptions = new LinkedList<IRenderDescription>();
            BlockRenderDescription blockDescription = new BlockRenderDescription(renderInfo);

            for (uint i = startClipIndex; i < endClipIndex; i++)
            {
                double recIn = track.GetRecIn(i);
                double duration = track.GetDuration(i);
                double width = GetWidthFromTimelength(duration);
                double x = GetXFromTime(recIn);

                // Near-zero and negative values are set to 0, so clips that start before the
                // visible range are drawn from the left edge, without the part before it.
                if (x < 1e-06)
                {
                    width += x;
                    x = 0d;
                }

                // Negative widths left over from the shift above also become 0. Example: x -20 and
                // width 15 give width -5, then 0.
                if (width < 1e-06)
                {
                    width = 0d;
                }

                Rect clipRenderRect = new Rect(x, 0, width, actualHeight);

                // A clip that cannot extend the current block closes it: the block is painted and
                // a fresh one is tried.
                if (!blockDescription.TryBlockClip(track, i, clipRenderRect))
                {   // rendere Block vollständig und starte neuen
                    blockDescription.Render(dc);
                    blockDescription = new BlockRenderDescription(renderInfo);

                    // Failing even an empty block means the clip is not simple detail, so it is
                    // painted alone.
                    if (!blockDescription.TryBlockClip(track, i, clipRenderRect))
                    {   // rendere Einzelobjekt
                        IRenderDescription renderDescription = new ClipRenderDescription(renderInfo, track, i, clipRenderRect);
                        if (track.IsSelected(i))
                        {
                            // Unselected single clips are painted at once, in clip order between
                            // the blocks.
                            selectedRenderDescriptions.AddLast(renderDescription);
                        } else {
                            renderDescription.Render(dc);
                        }
                    }
                }
            }

            // The last block is still open after the loop, so it is painted before the selected
            // clips.
            blockDescription.Render(dc);
            foreach (var description in selectedRenderDescriptions)
            {
                description.Render(dc);
            }
        }

        protected virtual void OnRenderNoClips(DrawingContext dc)
        {
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // Clips are painted only when RenderLogic contains the RenderClips flag.
            if ((RenderLogic & GenericPanelRenderLogic.RenderClips) > 0)
            {
                // A panel under 2 pixels in width or height, or a missing or invalid track, paints
                // nothing, not even OnRenderNoClips.
                if (this.ActualWidth < 2 || this.ActualHeight < 2 || Track == null || !Track.Valid)
                {
                    return;
                }
                if (this.TrackStructure == null || Track.GetClipCount() == 0)
                {
                    OnRenderNoClips(dc);
                    return;
                }

                uint startClipIndex, endClipIndex;
                MTime tStart = new MTime(VisibleStartTime);
                MTime tEnd = new MTime(VisibleStartTime + VisibleTimespan);
                // Same window and range query as OnUpdateInternalChildrenCore, so painted clips
                // and child controls cover the same clips.
                Sequence.GetRange(this.TrackStructure.TrackIndex, tStart, tEnd, out startClipIndex, out endClipIndex);

                OnRenderPaintClips(dc, startClipIndex, endClipIndex);
            }
        }

    }

}
