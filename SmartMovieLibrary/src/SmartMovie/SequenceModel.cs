/*
 * Keeps a timeline's view state in step with a document whose root object is a sequence. That
 * state covers the visible window, overall range, scrubber, zoom slider, video format and a
 * per-track list, and changes are announced through property-change notifications. SetDocument
 * attaches the model to a document and subscribes to its Changed event. Each change is moved to
 * the dispatcher captured at construction, then handled in a fixed order: subclass hook,
 * per-sequence change inspection, track-list rebuild, range recomputation, view refresh event,
 * then any queued follow-up actions. Edit actions all pass through one virtual hook that
 * subclasses override. Zoom and span values are persisted under the "Timeline" settings section.
 */
namespace SmartMovie {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Threading;


	#region Model

	public abstract class SequenceModel : CommandEnabledModel {
		#region Constructor

		/// <summary>
		/// The dispatcher of the constructing thread is captured here and later used to marshal
		/// document change handling, so change processing runs on whichever thread created the
		/// model.
		/// </summary>
		public SequenceModel() {
            this.UIDispatcher = Dispatcher.CurrentDispatcher;
        }

		/// <summary>
		/// Returns true only when the drag payload holds a dictionary of id lists and every id
		/// under the first key resolves to a database record that is not flagged New. Only the
		/// first key's list is examined, and an empty list passes.
		/// </summary>
		public bool IsBrowserDragData(IDataObject data) {
			if (DataObjectHelper.GetData(data, DragDropFormats.DbRIDList) is not Dictionary<int, List<uint>> dragDataDic) {
				return false;
			}
			int key = dragDataDic.Keys.ElementAt(0);
			List<uint> dragData = dragDataDic[key];
			if (dragData == null) {
				return false;
			}
			IAssetDbQuery db = PublicInterface.Get<IAssetDbQuery>();
			foreach (uint obj in dragData) {
				DbRecord dbObject = db.GetDbObject(obj);
				if (dbObject == null) {
					return false;
				}
				// A single record still flagged New rejects the whole drag.
				if ((dbObject.StatusFlags & DbObjectStatusFlags.New) != 0) {
					return false;
				}
			}
			return true;
		}

		#endregion

		#region
		public IEditActionResult DoEditAction(EditActions action, EditActionType actionType) {
			return this.DoEditAction(action, actionType, null);
		}
		public IEditActionResult DoEditAction(EditActions action) {
			return this.DoEditAction(action, EditActionType.doIt, null);
		}
		public IEditActionResult DoEditAction(EditActions action, EditActionParameterBase parameter) {
			return this.DoEditAction(action, EditActionType.doIt, parameter);
		}
		/// <summary>
		/// All overloads end here; a null result from the hook becomes ErrorResult, so callers can
		/// read CanDo without a null check.
		/// </summary>
		public IEditActionResult DoEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter) {
			IEditActionResult result = OnEditAction(action, actionType, parameter);
			if (result == null) {
				result = EditActionResultBase.ErrorResult;
			}
			return result;
		}
		/// <summary>
		/// The base implementation refuses every action; subclasses override this to carry out
		/// edits.
		/// </summary>
		protected virtual IEditActionResult OnEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter) {
			return EditActionResultBase.ErrorResult;
		}
		/// <summary>
		/// Only a failed doIt is followed up: the same action is re-sent as cancel, then the
		/// result's processor handles the error. A failed cancel or other action type is returned
		/// as is.
		/// </summary>
		public IEditActionResult DoEditActionHandleErrors(EditActions action, EditActionType actionType, EditActionParameterBase parameter) {
			IEditActionResult result = this.DoEditAction(action, actionType, parameter);
			if (result.CanDo == false && actionType == EditActionType.doIt) {
				DoEditAction(action, EditActionType.cancel, parameter);
				result.GetProcessor().ProcessError();
			}
			return result;
		}
		#endregion
		#region Document
		/// <summary>
		/// Unsubscribing before dropping the reference stops the previous document from calling
		/// back into this model after a switch.
		/// </summary>
		private void ClearDocument() {
			if (_doc != null) {
				_doc.Changed -= this.OnDocChanged;
				_doc = null;
				_seq = null;
			}
		}
		/// <summary>
		/// With a document, the visible start, scrubber and range start reset to 0, the root object
		/// becomes the sequence (null if missing or not a sequence), and the range end and span are
		/// derived from it. With null, all time fields become NaN. The track list is rebuilt in
		/// both cases.
		/// </summary>
		public virtual void SetDocument(IDocument doc) {
			ClearDocument();
			this._doc = doc;
			if (_doc != null) {
				VisibleStartTime = 0;
				// Setting the scrubber can also move VisibleStartTime through SetVisibleStartTime.
				ScrubberTime = 0;
				RangeStart = 0;
				var rootObject = _doc.GetObject(_doc.RootObjectId);
				this._seq = rootObject == null ? null : rootObject.As<ISequence>();
				_doc.Changed += this.OnDocChanged;
                this.UpdateSequenceStartEnd();
            }
			else {
				this.ResetModelTime();
				this.RefreshTimeRange();
			}
			this.RefreshTrackStructure();
		}

		private void OnDocChanged(object sender, DocumentChangedEventArgs changedArgs) {
			var doc = sender as IDocument;
			// Changes raised on another thread are queued at Send, the highest dispatcher
			// priority, so they run ahead of other pending UI work.
			if (_dispatcher.CheckAccess()) {
				OnDocumentChangedUIThread(doc, changedArgs);
			}
			else {
				_dispatcher.BeginInvoke(DispatcherPriority.Send, new Action<IDocument, DocumentChangedEventArgs>(OnDocumentChangedUIThread), doc, changedArgs);
			}
		}

		void OnDocumentChangedUIThread(IDocument senderDocument, DocumentChangedEventArgs changedArgs) {
			// Changes are dropped when there is no sequence or document, or the document reports
			// itself invalid.
			if (this.Sequence == null || this.Document == null || !this.Document.IsValid) {
				return;
			}
			DocumentChangeType changeType = (changedArgs == null ? DocumentChangeType.Undefined : changedArgs.ChangeType);
			{
				// Refresh yields the changed objects, and the same list feeds both processing
				// stages.
				IList<ObjectChangedInfo> changeInfos = (_doc.Refresh());
				this.DocumentChangesProcessingCore(changeType, changeInfos);
				this.EndDocumentChangesProcessing(changeType, changeInfos, false);
			}
			this.RefreshUsedList();
		}

		public void RefreshUsedList() {
			OnPropertyChanged("UsedInTLList");
		}

		protected virtual void DocumentChangesProcessingCoreOverride(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos) {
		}

		private void DocumentChangesProcessingCore(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos) {

			// The subclass hook runs before any built-in handling, so overrides see the changes
			// first.
			this.DocumentChangesProcessingCoreOverride(changeType, changedInfos);
			bool trackStructureUpdate = false;
			foreach (var info in changedInfos) {
				var objectSnapshot = _doc.GetObject(info.ObjectId);
				if (objectSnapshot != null) {
					ISequence snapshot = GetSequenceFromObject(objectSnapshot);
					if (snapshot != null) {
						trackStructureUpdate |= this.OnSequenceChanged(snapshot, info);
					}
				}
			}
			// After every changed object has been inspected, the track list is rebuilt and the
			// range recomputed.
			this.OnTrackStructureUpdate();
			this.UpdateSequenceStartEnd();
		}


		protected virtual void EndDocumentChangesProcessingOverride(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos, ref bool bForceRefresh) {
		}

		/// <summary>
		/// Simulation change types map to their own view states and everything else maps to
		/// document. An override may raise bForceRefresh through the ref parameter. The view is
		/// refreshed only when objects changed, or on Save or simulate-end even with an empty list.
		/// </summary>
		private void EndDocumentChangesProcessing(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos, bool bForceRefresh) {

			this.EndDocumentChangesProcessingOverride(changeType, changedInfos, ref bForceRefresh);

			ViewChangeStates viewChangeState;
			switch (changeType) {
				case DocumentChangeType.RTSimulateStart:
					viewChangeState = ViewChangeStates.documentSimulateStart;
					break;
				case DocumentChangeType.RTSimulating:
					viewChangeState = ViewChangeStates.documentSimulating;
					break;
				case DocumentChangeType.RTSimulateEnd:
					viewChangeState = ViewChangeStates.documentSimulateEnd;
					break;
				default:
					viewChangeState = ViewChangeStates.document;
					break;
			}


			if ((changedInfos.Count > 0) || (changeType == DocumentChangeType.Save || changeType == DocumentChangeType.RTSimulateEnd)) {

				this.OnRefreshView(changedInfos, viewChangeState, bForceRefresh);
			}
			// Queued actions are posted at Normal priority, so they run after this handler
			// returns. Clearing the list straight away gives the next batch an empty queue.
			foreach (var item in _docChangedActions) {
				this.UIDispatcher.BeginInvoke(DispatcherPriority.Normal, item);
			}
			_docChangedActions.Clear();
		}
		/// <summary>
		/// Subscribers are notified first; the track list is then rebuilt whenever a document and
		/// sequence are present.
		/// </summary>
		public virtual void OnRefreshView(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh) {
			if (this.ViewRefreshEvent != null) {
				this.ViewRefreshEvent(changeInfos, viewChangeState, bForceRefresh);
			}
			if (this._doc != null && this.Sequence != null) {
				this.OnTrackStructureUpdate();
			}
		}
		public event ViewRefreshEventHandler ViewRefreshEvent;
		/// <summary>
		/// CustomChangeInfo must be a List&lt;object&gt; of SequenceChangeInfo items, and each
		/// list-element change goes to OnTrackChange. The result is true if any of them asked for a
		/// structure update. A Modified change rechecks the video format, and if it changed, a full
		/// refresh is queued to run after the batch.
		/// </summary>
		protected virtual bool OnSequenceChanged(IObjectSnapshot snapshot, ObjectChangedInfo info) {
			bool trackStructureUpdate = false;
			if (info.CustomChangeInfo != null) {
				foreach (SequenceChangeInfo changeInfo in (List<object>)info.CustomChangeInfo) {
					if (changeInfo.Changes != null) {
						foreach (ListElementChangeInfo listChange in changeInfo.Changes) {
							trackStructureUpdate |= this.OnTrackChange(listChange);
						}
					}
				}
			}

			switch (info.ChangeType) {
				case ObjectChangeType.Modified:
					if (this.UpdateGetVideoFormat()) {
						this.PostDocumentChangedAction(this.RefreshView);
					}
					break;
			}
			return trackStructureUpdate;
		}

		/// <summary>
		/// A null change list with refreshall tells subscribers to redraw everything.
		/// </summary>
		public void RefreshView() {
			this.OnRefreshView(null, ViewChangeStates.refreshall, false);
		}
		/// <summary>
		/// Queued actions run when the current change batch finishes. Anything queued outside
		/// change processing waits for the next document change.
		/// </summary>
		public void PostDocumentChangedAction(Action action) {
			this._docChangedActions.Add(action);
		}

		/// <summary>
		/// The format is read at time 0 of the sequence, falling back to preset 0 without one. The
		/// field starts at preset 2, so a call without a sequence reports a change unless those two
		/// presets compare equal.
		/// </summary>
		protected bool UpdateGetVideoFormat() {
			VideoFormat preset = VideoFormatPresets.Presets[0].VideoFormat;
			if (this.Sequence != null) {
				// Evaluate at 0 frame which will represent the current video format preset
				VideoFormat videoFormat;
				this.Sequence.GetVideoFormat((MTime)0, out videoFormat);
				preset = videoFormat;
			}

			bool changed = (VideoFormat != preset);
			if (changed) {
				VideoFormat = preset;
			}
			return changed;
		}

		protected virtual void OnTrackStructureUpdate() {
			this.RefreshTrackStructure();
		}

		/// <summary>
		/// Sets the range end from the sequence duration. Durations up to 60 keep range end 60;
		/// longer ones add a quarter of the span. The span comes from settings with default 20, and
		/// the slider value is reloaded without rescaling the span.
		/// </summary>
		void UpdateSequenceStartEnd() {
			if (Sequence == null) {
				return;
			}
			var rootObject = _doc.GetObject(_doc.RootObjectId);
			var seq = rootObject == null ? null : rootObject.As<ISequence>();
			MTime duration = seq.GetDuration();
			ISettings setting = PublicInterface.Get<ISettings>();
			double visibleTimespan = _defaultVisibleTimeSpan;
			if (setting != null) {
				visibleTimespan = setting.ReadSettingDouble("Timeline", "VisibleTimespan", _defaultVisibleTimeSpan);
			}
			if (duration <= (MTime)this._defaultRangeEnd) {
				this.VisibleTimespan = visibleTimespan;
				this.RangeEnd = this._defaultRangeEnd;
			}
			else {
				this.VisibleTimespan = visibleTimespan;
				// Example: a duration of 100 with a span of 20 gives a range end of 100 + 5 = 105.
				this.RangeEnd = (double)(duration + (MTime)(this.VisibleTimespan / 4));
				
			}
			if (setting != null) {
				// Assigning the field directly skips the SliderValue setter, so the stored zoom
				// level does not rescale the span a second time.
				this._sliderValue = setting.ReadSettingInt("Timeline", "ItemsRatio", 5);
			}
			else {
				_sliderValue = 5;
			}
			OnPropertyChanged("SliderValue");
		}

		/// <summary>
		/// Added or Moved changes that carry child-list changes recompute the range. Removed and
		/// Reset report that the track structure must be updated, and every other change type
		/// reports false.
		/// </summary>
		protected virtual bool OnTrackChange(ListElementChangeInfo changeInfo) {
			switch (changeInfo.ChangeType) {
				case ListElementChangeType.Added:
				case ListElementChangeType.Moved: {
						if (changeInfo.ChildListChanges != null) {
							this.UpdateSequenceStartEnd();
						}
						break;
					}
				case ListElementChangeType.Removed:
				case ListElementChangeType.Reset: {
						return true;
					}
			}
			return false;
		}

		/// <summary>
		/// Only objects that are sequences qualify; subclasses can override this to accept other
		/// object kinds.
		/// </summary>
		protected virtual ISequence GetSequenceFromObject(IObjectSnapshot objectSnapshot) {
			if (objectSnapshot.Is<ISequence>()) {
				return objectSnapshot.As<ISequence>();
			}
			return null;
		}

		
		#endregion
		#region Track structure


		/// <summary>
		/// Updates the list in place so bound views keep their items: entries at existing positions
		/// are rewritten, missing ones appended, and surplus ones trimmed. A null track adds or
		/// updates no entry.
		/// </summary>
		private void RefreshTrackStructure() {
			if (this._doc == null || this.Sequence == null) {
				this._trackStructure.Clear();
				return;
			}
			uint trackCount = this.Sequence.GetTrackCount();
			for (uint i = 0U; i < trackCount; i++) {
				ITrack track = this.Sequence.GetTrack(i);
				if (track != null) {
					bool isCollapse = Sequence.IsTrackCollapse(i);
					if (_trackStructure.Count > i) {
						_trackStructure[(int)i].TrackIndex = i;
						_trackStructure[(int)i].IsCollapse = isCollapse;
					}
					else {
						_trackStructure.Add(new TrackStructure() { TrackIndex = i, IsCollapse = isCollapse });
					}
				}
			}
            // Removing at index trackCount repeatedly drops the tail until the count matches the
            // sequence.
            while (_trackStructure.Count > trackCount) {
                _trackStructure.RemoveAt((int)trackCount);
            }
        }


		#endregion
		#region

		/// <summary>
		/// Returns null when no sequence is loaded.
		/// </summary>
		protected ID GetSequenceId() {

			if (this.Sequence != null) {
				return this.Sequence.ObjectId;
			}
			return null;
		}



		#endregion

		VideoFormat _videoFormat = VideoFormatPresets.Presets[2].VideoFormat;
		
		/// <summary>
		/// A format change also announces FrameLength, FrameRate and VideoformatName, which
		/// bindings treat as derived from it.
		/// </summary>
		public VideoFormat VideoFormat {
			get { return _videoFormat; }
			set {
				if (_videoFormat != value) {
					_videoFormat = value;
					OnPropertyChanged("VideoFormat");
					OnPropertyChanged("FrameLength");
					OnPropertyChanged("FrameRate");
					OnPropertyChanged("VideoformatName");
				}
			}
		}

		private Dispatcher _dispatcher;
		public Dispatcher UIDispatcher {
			get { return _dispatcher; }
			set { _dispatcher = value; }
		}

		private ObservableCollection<TrackStructure> _trackStructure = new ObservableCollection<TrackStructure>();
		private ScrollState _timeRangeScrollState;
		protected ISequence _seq;
		protected IDocument _doc;
		
		public ObservableCollection<TrackStructure> TrackStructure {
			get { return _trackStructure; }
		}
		private ViewChangeStates _scrollState;
		/// <summary>
		/// Follow-up actions queued during change processing; they are flushed at the end of each
		/// batch.
		/// </summary>
		private readonly List<Action> _docChangedActions = new List<Action>();
		#region Time range related

		/// <summary>
		/// These initial values hold only until a document is set, because SetDocument and
		/// UpdateSequenceStartEnd overwrite them.
		/// </summary>
		private double _visibleStartTime, _visibleTimeSpan = 100.0, _rangeStart, _rangeEnd = 60;
		private double _defaultRangeEnd = 60;
		private double _defaultVisibleTimeSpan = 20;
		public double VisibleStartTime {
			get { return _visibleStartTime; }
			set {
				if (_visibleStartTime != value) {
					this._visibleStartTime = value;
					OnPropertyChanged("VisibleStartTime");
				}
			}
		}
		/// <summary>
		/// Every real change re-announces IsTimeRangeControlVisible and writes the new span back to
		/// settings, where UpdateSequenceStartEnd reads it.
		/// </summary>
		public double VisibleTimespan {
			get { return _visibleTimeSpan; }
			set {
				if (_visibleTimeSpan != value) {
					this._visibleTimeSpan = value;
					OnPropertyChanged("VisibleTimespan");
					RefreshTimeRange();
					var setting = PublicInterface.Get<ISettings>();
					if (setting != null) {
						setting.WriteSettingDouble("Timeline", "VisibleTimespan", _visibleTimeSpan);
					}
				}
			}
		}

		public double RangeStart {
			get { return _rangeStart; }
			set {
				if (_rangeStart != value) {
					this._rangeStart = value;
					OnPropertyChanged("RangeStart");
				}
			}
		}
		public double RangeEnd {
			get { return _rangeEnd; }
			set {
				if (_rangeEnd != value) {
					this._rangeEnd = value;
					OnPropertyChanged("RangeEnd");
					OnPropertyChanged("TimeText");
					RefreshTimeRange();
				}
			}
		}

		/// <summary>
		/// The getter has a side effect: when the whole range fits in the view, it resets
		/// VisibleStartTime to 0. The control shows only while a document is attached.
		/// </summary>
		public bool IsTimeRangeControlVisible {
			get {
				bool show = VisibleTimespan < RangeEnd;
				if (!show) {
					VisibleStartTime = 0;
				}
				return (show && _doc != null);
			}
		}

		public void RefreshTimeRange() {
			OnPropertyChanged("IsTimeRangeControlVisible");
		}

		/// <summary>
		/// Writing the backing fields raises no notifications. NaN makes every comparison false, so
		/// the range control reads as hidden.
		/// </summary>
		private void ResetModelTime() {
			_visibleStartTime = Double.NaN;
			_visibleTimeSpan = Double.NaN;
			_rangeStart = Double.NaN;
			_rangeEnd = Double.NaN;
		}

		#endregion
		#region ScrubberTime
		
		/// <summary>
		/// The _isSetScrubber flag drops any set made while another set is in progress, such as one
		/// triggered by a handler of the notifications raised below.
		/// </summary>
		public double ScrubberTime {
			get { return _scrubberTime; }
			set {
				if (_isSetScrubber) {
					return;
				}
				_isSetScrubber = true;
				if (_scrubberTime != value) {
					_scrubberTime = value;
					SetVisibleStartTime();
					OnPropertyChanged("ScrubberTime");
					OnPropertyChanged("TimeText");
				}
				_isSetScrubber = false;
			}
		}

		/// <summary>
		/// Keeps the scrubber in view unless NeedSetVisibleStartTime is false. Outside preview play
		/// the view scrolls minimally: start 0, span 20 and scrubber 25 gives start 5. During play,
		/// unless the user is scrolling, the view recentres: scrubber 25 gives start 15, and a
		/// scrubber behind the view is clamped at 0.
		/// </summary>
		private void SetVisibleStartTime() {
			if (!_needSetVisibleStartTime) {
				return;
			}
			if (!this.IsPreviewPlay) {
				if (_scrubberTime < this.VisibleStartTime) {
					VisibleStartTime = _scrubberTime;
				}
				else if (_scrubberTime > this.VisibleTimespan + this.VisibleStartTime) {
					VisibleStartTime = _scrubberTime - this.VisibleTimespan;
				}
			}
			else {
				if (this.TimeRangeScrollState != global::SmartMovie.ScrollState.Scrolling) {
					if (_scrubberTime > this.VisibleStartTime + this.VisibleTimespan) {
						VisibleStartTime = _scrubberTime - this.VisibleTimespan / 2;
					}
					else if (_scrubberTime < this.VisibleStartTime) {
						VisibleStartTime = Math.Max(0, _scrubberTime - this.VisibleTimespan / 2);
					}
				}
			}
		}
		public ScrollState TimeRangeScrollState {
			get { return this._timeRangeScrollState; }
			set {
				if (_timeRangeScrollState != value) {
					_timeRangeScrollState = value;
					// A scroll state change also raises ClearLibrarySelect for listeners that
					// react to scrolling.
					OnPropertyChanged("ClearLibrarySelect");
					OnPropertyChanged("TimeRangeScrollState");
				}
			}
		}
		public bool IsScrubbing {
			get { return _isScrubbing; }
			set {
				if (_isScrubbing != value) {
					_isScrubbing = value;
					OnPropertyChanged("IsScrubbing");
				}
			}
		}

		private int _sliderValue = 5;
		private double _scrubberTime;
		private bool _isSetScrubber;
		private bool _needSetVisibleStartTime = true;
		private bool _isScrubbing;
		private bool _isPreviewPlay;
		/// <summary>
		/// Each slider step scales the span by the square root of 2, so two steps up halve it (20
		/// becomes 10) and two steps down double it. Afterwards the start is pulled back so the
		/// view ends at RangeEnd, never before RangeStart, and the new level is persisted as
		/// ItemsRatio.
		/// </summary>
		public int SliderValue {
			get {
				return _sliderValue;
			}
			set {
				if (_sliderValue != value) {

					double changeValue = value - _sliderValue;
					if (changeValue > 0) {
						VisibleTimespan /= Math.Pow(Math.Sqrt(2), changeValue);
					}
					else {
						VisibleTimespan *= Math.Pow(Math.Sqrt(2), -changeValue);
					}
					if (VisibleStartTime + VisibleTimespan >= RangeEnd) {
						VisibleStartTime = Math.Max(RangeStart, RangeEnd - VisibleTimespan);
					}
					_sliderValue = value;
					OnPropertyChanged("SliderValue");
					var setting = PublicInterface.Get<ISettings>();
					if (setting != null) {
						setting.WriteSettingInt("Timeline", "ItemsRatio", _sliderValue);
					}
				}
			}
		}
		public bool IsPreviewPlay {
			get {
				return _isPreviewPlay;
			}
			set {
				if (_isPreviewPlay != value) {
					_isPreviewPlay = value;
					OnPropertyChanged("IsPreviewPlay");
				}
			}
		}

		public bool NeedSetVisibleStartTime {
			get { return this._needSetVisibleStartTime; }
			set {
				if (_needSetVisibleStartTime != value) {
					_needSetVisibleStartTime = value;
				}
			}
		}
		#endregion

		/// <summary>
		/// The track searched is the first non-reference track found by GetSelectTrack, and its
		/// selected clip indices are appended. The list is not cleared first, so entries already
		/// present also make the result true.
		/// </summary>
		public bool GetSelectTrackClipIndex(ref uint trackIndex, ref List<uint> clipIndexs) {
			if (this.Sequence == null) {
				return false;
			}
			if (this.GetSelectTrack(ref trackIndex)) {
				ITrack track = this.Sequence.GetTrack(trackIndex);
				var clipCount = track.GetClipCount();
				for (uint i = 0; i < clipCount; i++) {
					if (track.IsSelected(i)) {
						clipIndexs.Add(i);
					}
				}
			}
			return clipIndexs.Count > 0;
		}

		/// <summary>
		/// Picks the first non-null track that is not a reference track. When none exists, false is
		/// returned and trackIndex is left unchanged.
		/// </summary>
		public bool GetSelectTrack(ref uint trackIndex) {
			if (this.Sequence == null) {
				return false;
			}
			uint trackCount = this.Sequence.GetTrackCount();
			for (uint i = 0; i < trackCount; i++) {
				ITrack track = this.Sequence.GetTrack(i);
				if (track != null && track.GetTrackType() != TrackType.TrackType_Reference) {
                    trackIndex = i;
                    return true;
				}
			}
			return false;
		}

		public ISequence Sequence {
			get { return this._seq; }
		}

		public IDocument Document {
			get { return this._doc; }
		}
		public ViewChangeStates ScrollState {
			get {
				return this._scrollState;
			}
		}
	}


	#endregion
}
