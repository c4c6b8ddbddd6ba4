/*
 * Turns timeline edit requests into sequence commands and keeps the scrubber, time text and
 * visibility state that the timeline view binds to. OnEditAction picks a handler by action, and
 * each handler works by action type: cancel, simulateIt or doIt. Most handlers build a command
 * with CreateCommand, bind it to the current sequence with SetSequence(GetSequenceId()), and run
 * it through ExecuteCommand, passing true as the simulate flag for simulateIt. The handlers, the
 * seek command and the public helpers share the inherited _doc and Sequence, and share
 * ScrubberTime and IsScrubbing. The view learns of state changes through OnPropertyChanged notices
 * with fixed names such as "Document", "TimeText", "ClearBorder" and "CloseDocument".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using SmartMovie.Command;

namespace SmartMovie
{
    /// <summary>
    /// Timeline model: turns edit actions into sequence commands and exposes scrubber time, text
    /// and visibility state to the view.
    /// </summary>
    public class TimelineModel : SequenceModel, ITimelineModel
    {
        /// <summary>
        /// The seek command is built once and routes to ExecuteSeek; SeekCommand hands out this
        /// same instance.
        /// </summary>
        public TimelineModel()
        {
            _seekCommand = new ModelCommand(ExecuteSeek,null);
        }

        /// <summary>
        /// The base initialization runs first, then the command sequence instance is created by
        /// interface type from ClassTypeImplementingInterface.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            CommandSequence = ClassTypeImplementingInterface.CreateInstance<ICommandSequence>();
        }

        /// <summary>
        /// Every action is refused while no document is open. Insert, delete and select fall
        /// through to return result; the rest return directly.
        /// </summary>
        protected override IEditActionResult OnEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            if (_doc == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            // Unknown actions keep this error result. On cancel, the insert, trim and move
            // handlers report success, while the delete, select, clear, delete-all and select-all
            // handlers report an error.
            IEditActionResult result = EditActionResultBase.ErrorResult;

            // Only insert, delete and select assign to result. Every other case returns its
            // handler's result straight away.
            switch (action)
            {
                case EditActions.clipInsert:

                    result = DoEditAction_InsertClip(actionType, parameter);

                    break;

                case EditActions.clipDelete:

                    result = DoEditAction_DeleteClip(actionType, parameter);

                    break;

                case EditActions.clipSelect:

                    result = DoEditAction_SelectClip(actionType, parameter);

                    break;

                case EditActions.clipAdjust:

                    return DoEditAction_clipAdjust(actionType, parameter);

                case EditActions.clipMove:

                    return DoEditAction_clipMove(actionType, parameter);

                case EditActions.clipSelectionClear:
                    return DoEditAction_ClipSelectionClear(actionType, parameter);

                case EditActions.ClipDeleteAll:
                    return DoEditAction_DeleteAll(actionType, parameter);


                case EditActions.ClipSelectAll:
                    return DoEditAction_SelectAll(actionType, parameter);


                default:
                    break;
            }

            return result;

        }

        /// <summary>
        /// Deletes the clips that are selected on the selected track. The indexes come from
        /// GetSelectTrackClipIndex, so this handler takes no clip data from the parameter.
        /// </summary>
        private IEditActionResult DoEditAction_DeleteClip(EditActionType actionType, EditActionParameterBase parameter)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;

            // Cancel does nothing here; only simulate and the real run go on to build the
            // command.
            if (actionType == EditActionType.cancel)
            {
                return result;
            }


            // The command is created before the selection check, so it is simply dropped when
            // nothing is selected.
            ISequenceDeleteCommand deleteCommand = CreateCommand<ISequenceDeleteCommand>();

            uint trackIndex = 0;
            List<uint> clipIndexes = new List<uint>();
            // Nothing is deleted when no track or clip is selected.
            if (!GetSelectTrackClipIndex(ref trackIndex, ref clipIndexes))
            {
                return result;
            }

            deleteCommand.TrackIndex = trackIndex;
            deleteCommand.ClipIndexs = clipIndexes;
            deleteCommand.SetSequence(this.GetSequenceId());
            // With simulateIt the command is only tested. CanDo then reports whether the delete
            // would succeed.
            result.CanDo = this.ExecuteCommand(deleteCommand, actionType == EditActionType.simulateIt);
            if (result.CanDo)
            {
                // The border listeners are told only after a real or simulated delete succeeds.
                RefreshBorderWhenDeleteClipEvent(trackIndex, clipIndexes);
            }

            return result;
        }

        /// <summary>
        /// Builds one insert command from dragged library data or a plain id list, and places it at
        /// the frame-aligned drop time on the target track.
        /// </summary>
        private IEditActionResult DoEditAction_InsertClip(EditActionType actionType, EditActionParameterBase parameter)
        {
            // Starts as success so the command is executed at the end; only missing data turns it
            // into an error.
            IEditActionResult result = EditActionResultBase.SuccessResult;
            if (actionType == EditActionType.cancel)
            {
                return result;
            }

            // A parameter of any other type gives null here. Nothing below checks for that.
            EditActionParameterClipInsert param = parameter as EditActionParameterClipInsert;

            double frameLength = VideoFormat.FrameLength;

            // The drop time is snapped to a whole frame, so clips always start on frame
            // boundaries.
            MTime position = new MTime(param.ToTime).Align(frameLength);
            ISequenceInsertCommand insertCommand = CreateCommand<ISequenceInsertCommand>();

            string hint = "";
            IList<uint> data = null;
            // The data comes in one of two shapes. The first is a drag IDataObject whose DbRIDList
            // entry maps a record type to ids. The second is an IList<uint> of ids passed
            // directly.
            if (param.Data is IDataObject)
            {
                Dictionary<int, List<uint>> dict = DataObjectHelper.GetData(param.Data as IDataObject, DragDropFormats.DbRIDList) as Dictionary<int, List<uint>>;
                if (dict != null)
                {
                    // Only the first record type in the drag data is used; the other entries are
                    // ignored.
                    int type = dict.Keys.ElementAt(0);
                    data = dict[type];
                }
                hint = DataObjectHelper.GetData(param.Data as IDataObject, DragDropFormats.InsertClipHint) as string;
            }
            else if (param.Data is IList<uint>)
            {
                data = param.Data as IList<uint>;
            }

            // Without ids the insert is refused in every mode, including simulation.
            if (data == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            MTime selSourceStart = MTime.Unassigned;
            MTime selSourceEnd = MTime.Unassigned;

            ITrack track = Sequence.GetTrack(param.ToTrackIndex);

            // The asset query is fetched once and reused for every id in the loop.
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();

            // Each known id adds at most one insert entry, in the order of the id list.
            foreach (uint recordID in data)
            {
                RecordInsertInfo recordInfo = null;
                DbFileRecord record = query.GetDbObject(recordID) as DbFileRecord;
                // Ids with no file record are skipped, so an all-unknown list inserts nothing but
                // still runs the command.
                if (record == null)
                {
                    continue;
                }

                if (record.AssetType == DbAssetManager.PictureAsset)
                {
                    // Pictures get a fixed 2-second length, snapped to frames.
                    MTime duration = new MTime(2).Align(frameLength);
                    recordInfo = new RecordInsertInfo(record.Guid, new MTime(0), duration);
                }
                else if (selSourceStart.IsAssigned && selSourceEnd.IsAssigned && selSourceEnd - selSourceStart > 0)
                {
                        recordInfo = new RecordInsertInfo(record.Guid, selSourceStart, selSourceEnd - selSourceStart);
                }
                else
                {
                        // Otherwise the whole record is inserted: the in-point stays unassigned
                        // and the length is the record's own Duration.
                        recordInfo = new RecordInsertInfo(record.Guid, MTime.Unassigned, record.Duration);
                }

                if (recordInfo != null)
                {
                    insertCommand.AddInsertInfo(recordInfo);
                }
            }



            // 16:9 is used when no settings service is available.
            AspectType aspect = AspectType.WideScreen;

            ISettings setting = PublicInterface.Get<ISettings>();
            if (setting != null)
            {
                // The aspect stored by the preview wins over the 16:9 default; the stored int is
                // cast straight to AspectType.
                aspect = (AspectType)setting.ReadSettingInt("Preview", "Aspect", (int)AspectType.WideScreen);
            }

            MTime pos = position;
            pos = pos.Align(this.VideoFormat.FrameLength);

            // The simulate state is set on the command and is also passed to ExecuteCommand below.
            insertCommand.SetSequence(this.GetSequenceId());
            insertCommand.Position = pos;
            insertCommand.TrackIndex = param.ToTrackIndex;
            insertCommand.Aspect = aspect;
            insertCommand.Simulate = actionType == EditActionType.simulateIt;

            // CanDo still holds the success set at the start, so once ids are found the command
            // always runs.
            if (result.CanDo)
            {
                result.CanDo = this.ExecuteCommand(insertCommand,actionType == EditActionType.simulateIt);
            }

            // Scrubbing ends only on the real insert, not during a drag preview.
            if (actionType != EditActionType.simulateIt)
            {
                this.IsScrubbing = false;

            }

            return result;
        }

        /// <summary>
        /// Selects the clips given by the parameter on its track. A parameter that is not a
        /// track-and-clip index produces no command.
        /// </summary>
        private IEditActionResult DoEditAction_SelectClip(EditActionType actionType, EditActionParameterBase parameter)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterTrackClipIndex param = parameter as EditActionParameterTrackClipIndex;
            if (param == null || actionType == EditActionType.cancel)
            {
                return result;
            }

            ISequenceClipSelectCommand selCommand = CreateCommand<ISequenceClipSelectCommand>();
            selCommand.TrackIndex = param.TrackIndex;
            selCommand.ClipIndexs = param.ClipIndexs;
            selCommand.SetSequence(this.GetSequenceId());
            result.CanDo = this.ExecuteCommand(selCommand, actionType == EditActionType.simulateIt);

            return result;
        }

        /// <summary>
        /// Clears the clip selection on the whole sequence. The parameter is not read.
        /// </summary>
        private IEditActionResult DoEditAction_ClipSelectionClear(EditActionType actionType, EditActionParameterBase parameter)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;
            if (actionType == EditActionType.cancel)
            {
                return result;
            }

            ISequenceClipSelectionClearCommand clearCommand = CreateCommand<ISequenceClipSelectionClearCommand>();
            clearCommand.SetSequence(this.GetSequenceId());

            result.CanDo = this.ExecuteCommand(clearCommand, actionType == EditActionType.simulateIt);

            return result;
        }

        /// <summary>
        /// Trims one clip edge by a frame-aligned shift. The track, the clip and IsClipIn are taken
        /// as given from the parameter.
        /// </summary>
        private IEditActionResult DoEditAction_clipAdjust(EditActionType actionType, EditActionParameterBase parameter)
        {
            // Cancel ends any trim in progress by returning the mode to normal.
            if (actionType == EditActionType.cancel)
            {
                TimelineEditModes = TimelineEditModes.none;

                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterClipAdjust param = parameter as EditActionParameterClipAdjust;

            ISequenceAdjustCommand adjustCommand = CreateCommand<ISequenceAdjustCommand>();

            // The shift is aligned here as well, so a trim moves the edge by a whole number of
            // frames.
            MTime shift = new MTime(param.Shift).Align(this.VideoFormat.FrameLength);

            adjustCommand.TrackIndex = param.TrackIndex;
            adjustCommand.ClipIndex = param.ClipIndex;
            adjustCommand.Shift = shift;
            adjustCommand.IsClipIn = param.IsClipIn;
            adjustCommand.SetSequence(this.GetSequenceId());
            result.CanDo = this.ExecuteCommand(adjustCommand, actionType == EditActionType.simulateIt);

            // While testing (dragging), the mode stays trimming so the view shows trim feedback;
            // the real run resets it.
            TimelineEditModes = (actionType == EditActionType.simulateIt) ? TimelineEditModes.clipAdjusting : TimelineEditModes.none;

            return result;
        }

        /// <summary>
        /// Moves clips to a frame-aligned position on a track. The command receives no clip
        /// indexes, only the target track and the position.
        /// </summary>
        private IEditActionResult DoEditAction_clipMove(EditActionType actionType, EditActionParameterBase parameter)
        {
            if (actionType == EditActionType.cancel)
            {
                TimelineEditModes = TimelineEditModes.none;

                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterClipMove param = parameter as EditActionParameterClipMove;

            ISequenceMoveSelectedCommand moveCommand = CreateCommand<ISequenceMoveSelectedCommand>();

            MTime position = new MTime(param.Position).Align(this.VideoFormat.FrameLength);
            moveCommand.TrackIndex = param.TrackIndex;
            moveCommand.Position = position;
            moveCommand.SetSequence(GetSequenceId());
            result.CanDo = this.ExecuteCommand(moveCommand, actionType == EditActionType.simulateIt);

            // Same pattern as trimming: clipMoving only while the move is being simulated.
            TimelineEditModes = (actionType == EditActionType.simulateIt) ? TimelineEditModes.clipMoving : TimelineEditModes.none;

            return result;
        }

        /// <summary>
        /// For doIt, the document is closed rather than emptied clip by clip. Cancel reports CanDo
        /// false and simulateIt reports true without any change.
        /// </summary>
        private IEditActionResult DoEditAction_DeleteAll(EditActionType actionType, EditActionParameterBase parameter)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;

            // A simulation only reports that delete-all can be done; it closes nothing.
            if (actionType != EditActionType.doIt)
            {
                result.CanDo = actionType == EditActionType.simulateIt;
                return result;
            }

            // Delete-all closes the whole document rather than removing clips, then tells
            // listeners and refreshes the used-items list.
            IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
            if (docMgr != null)
            {
                result.CanDo = true;
                // The id is read from _doc before SetDocument(null) clears the document.
                // SetDocument(null) also hides the slider and the time text.
                docMgr.CloseDocument(_doc.DocumentId);
                SetDocument(null);
                OnPropertyChanged("CloseDocument");

                RefreshUsedList();
            }
            // ClearBorder runs even when no document manager is found and nothing was closed.
            ClearBorder();

            return result;
        }

        /// <summary>
        /// Selects every clip on the selected track. For example, a track holding 3 clips gets the
        /// index list 0, 1, 2.
        /// </summary>
        private IEditActionResult DoEditAction_SelectAll(EditActionType actionType, EditActionParameterBase parameter)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;
            if (actionType == EditActionType.cancel)
            {
                return result;
            }

            uint trackIndex = 0;
            // Without a selected track no command is built and the result stays an error.
            if (GetSelectTrack(ref trackIndex))
            {
                List<uint> clipIndexList = new List<uint>();

                ITrack track = Sequence.GetTrack(trackIndex);
                // A missing track selects nothing; clip indexes run from 0 to count-1.
                uint count = track == null ? 0 : track.GetClipCount();
                for (uint i = 0; i < count; i++)
                {
                    clipIndexList.Add(i);
                }

                ISequenceClipSelectCommand selCommand = CreateCommand<ISequenceClipSelectCommand>();
                selCommand.TrackIndex = trackIndex;
                selCommand.ClipIndexs = clipIndexList;
                selCommand.SetSequence(this.GetSequenceId());
                result.CanDo = this.ExecuteCommand(selCommand, actionType == EditActionType.simulateIt);
            }

            return result;
        }

        #region Public Interface

        /// <summary>
        /// Preview position updates are ignored while the user drags the scrubber, so the two don't
        /// fight.
        /// </summary>
        public void SetScrubberWhenPreviewPositionChanged(double time)
        {
            // IsScrubbing is set back to false by a real clip insert.
            if (IsScrubbing)
            {
                return;
            }

            ScrubberTime = time;
        }

        /// <summary>
        /// A fixed name that does not depend on any state.
        /// </summary>
        public string Description
        {
            get
            {
                return "TimelineModel";
            }
        }

        /// <summary>
        /// The base call comes first, so the checks below see the new document in _doc.
        /// </summary>
        public override void SetDocument(IDocument doc)
        {
            base.SetDocument(doc);

            // Slider and time text are shown only while a document is open.
            IsSliderVis = _doc != null;
            IsTimeTextVis = _doc != null;

            if (_doc != null)
            {

                // Asks the view to read TimeText again, because the new sequence has its own
                // duration.
                OnPropertyChanged("TimeText");
                

                //update _lastSelectClipIndex
                uint trackIndex = 0;
                List<uint> clipIndexes = new List<uint>();
                // Selection is re-read so LastSelectClipIndex matches the new document; 0 when
                // nothing is selected.
                GetSelectTrackClipIndex(ref trackIndex, ref clipIndexes);
                if (clipIndexes != null && clipIndexes.Count > 0)
                {
                    _lastSelectClipIndex = clipIndexes[0];
                }
                else
                {
                    _lastSelectClipIndex = 0;
                }
            }
            // Raised for both open and close. The timeline view answers this notice by rebuilding
            // its track tree.
            OnPropertyChanged("Document");
            // The records the movie shown uses change with it, whether or not its own change
            // notices reach this model.
            RefreshUsedList();

        }

        /// <summary>
        /// Every document change raises all three notices, whatever the change type or the changed
        /// objects.
        /// </summary>
        protected override void DocumentChangesProcessingCoreOverride(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos)
        {
            OnPropertyChanged("TimeText");
            OnPropertyChanged("RefreshDuration");
            OnPropertyChanged("IsOKButtonEnable");
        }

        /// <summary>
        /// Created in the constructor and exposed through SeekCommand.
        /// </summary>
        private ModelCommand _seekCommand;
        /// <summary>
        /// The public helpers below raise these events for the view to draw borders, mark-in icons
        /// and cut clip lists.
        /// </summary>
        public event DrawBorderEventHandler TimelineDrawBorderEvent;
        public event DrawMarkInIconEventHandler TimelineDrawMarkInIconEvent;
        public event RefreshCutClipListEventHandler RefreshCutClipListEvent;
        public event RefreshBorderWhenDeleteClipEventHandler RefreshBorderWhenDeleteClipEvent;

        /// <summary>
        /// Set from the first selected clip index whenever a document is set, and 0 when nothing is
        /// selected.
        /// </summary>
        private uint _lastSelectClipIndex;
        public uint LastSelectClipIndex
        {
            get { return _lastSelectClipIndex; }
            set
            {
                if (_lastSelectClipIndex != value)
                {
                    _lastSelectClipIndex = value;
                }
            }
        }


        /// <summary>
        /// Also used by ResetAspectByPreview to look the document up in the document manager.
        /// </summary>
        public uint DocumentID
        {
            get
            {
                if (_doc != null)
                {
                    return _doc.DocumentId;
                }else
                {
                    // uint.MaxValue means no document is open.
                    return uint.MaxValue;
                }
                
            }
        }
        /// <summary>
        /// Gets the text shown in the time text box under the timeline.
        /// </summary>
        public string TimeText
        {
            get
            {
                if (Sequence == null)
                {
                    return string.Empty;
                }

                MTime durationTime = Sequence.GetDuration();
                return GetStringTimeFormat(ScrubberTime) + "/" + GetStringTimeFormat(durationTime.Seconds);
            }
        }

        /// <summary>
        /// The notice is raised only when the value actually changes, so repeated SetDocument calls
        /// stay quiet.
        /// </summary>
        private bool _isTimeTextVis;
        public bool IsTimeTextVis
        {
            get
            {
                return _isTimeTextVis;
            }
            set
            {
                if (_isTimeTextVis != value)
                {
                    _isTimeTextVis = value;
                    OnPropertyChanged("IsTimeTextVis");
                }
            }
        }

        /// <summary>
        /// This follows the same rule as IsTimeTextVis. Each change raises one IsSliderVis notice.
        /// </summary>
        private bool _isSliderVis;
        public bool IsSliderVis
        {
            get
            {
                return _isSliderVis;
            }
            set
            {
                if (_isSliderVis != value)
                {
                    _isSliderVis = value;
                    OnPropertyChanged("IsSliderVis");
                }
            }
        }


        /// <summary>
        /// The trim and move handlers switch this between the trimming and moving modes and none.
        /// </summary>
        private TimelineEditModes _timelineEditModes = TimelineEditModes.none;
        public TimelineEditModes TimelineEditModes
        {
            get
            {
                return _timelineEditModes;
            }
            set
            {
                if (_timelineEditModes != value)
                {
                    _timelineEditModes = value;
                    OnPropertyChanged("TimelineEditModes");
                }
            }
        }

        /// <summary>
        /// Formats seconds as HH:MM:SS, truncating fractions; for example 3725.9 becomes 01:02:05.
        /// </summary>
        private string GetStringTimeFormat(double time)
        {
            time = time + 0.00001;      // compensate for floating-point rounding before truncating to whole seconds.
            // A worked example with the offset: 59.999995 becomes 60.000005, which gives 00:01:00
            // instead of 00:00:59. D2 pads each part to at least two digits, so 100 hours prints
            // as 100:00:00.
            int hour = (int)(time / 3600);
            time %= 3600;
            int min = (int)(time / 60);
            time %= 60;
            return hour.ToString("D" + 2) + ":" + min.ToString("D" + 2) + ":" + ((int)time).ToString("D" + 2);
        }


        #region Event

        /// <summary>
        /// The library ids of the records that clips on non-CP tracks use, once per clip; empty
        /// without a sequence.
        /// </summary>
        public List<uint> UsedInTLList
        {
            get
            {
                List<uint> list = new List<uint>();
                if (Sequence == null)
                {
                    return list;
                }
                IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
                uint trackCount = Sequence.GetTrackCount();
                for (uint trackIndex = 0; trackIndex < trackCount; trackIndex++)
                {
                    ITrack track = Sequence.GetTrack(trackIndex);
                    // Clips on CP tracks are left out of the list.
                    if (track != null && track.GetTrackType() != TrackType.TrackType_CP)
                    {
                        uint clipCount = track.GetClipCount();
                        for (uint clipIndex = 0; clipIndex < clipCount; clipIndex++)
                        {
                            IClip clip = track.GetClip(clipIndex);
                            if (clip != null)
                            {
                                // The id is found through the clip's media Guid in the asset
                                // query.
                                list.Add(query.GetRecordID(SequenceHelper.GetClipMediaGuid(clip)));
                            }
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Returns true when none of the library ids to delete are used by clips on non-CP tracks;
        /// otherwise intersectList holds the ids in use.
        /// </summary>
        public bool PreDeleteDBItems(List<uint> deleteList,ref List<uint> intersectList)
        {
            if (Sequence == null)
            {
                return true;
            }

            // For example, a used list of 5, 5, 7 and a delete list of 5, 9 give an intersectList
            // of 5 alone, and the method returns false.
            List<uint> list = UsedInTLList;

            // Intersect also removes duplicates, so a library item used by several clips appears
            // once.
            intersectList = list.Intersect(deleteList).ToList();

            if (intersectList.Count == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts clips on all tracks, CP tracks included, unlike UsedInTLList.
        /// </summary>
        public bool HasClip()
        {
            if (Sequence == null)
            {
                return false;
            }

            uint trackCount = Sequence.GetTrackCount();
            int clipCount = 0;
            for (uint trackIndex = 0; trackIndex < trackCount; trackIndex++)
            {
                ITrack track = Sequence.GetTrack(trackIndex);
                if (track != null)
                {
                    clipCount += (int)track.GetClipCount();
                }
            }
            

            return clipCount > 0;
        }

        /// <summary>
        /// Runs the settings command for real right away. Its success value is not returned.
        /// </summary>
        public void DoModifyMovieSettings(IModeSetting mode, Dictionary<int, List<DbFileRecord>> records)
        {
            ISequenceModifyMovieSettings command = CreateCommand<ISequenceModifyMovieSettings>();
            command.ModeSettings = mode;
            command.Records = records;
            command.SetSequence(GetSequenceId());

            ExecuteCommand(command, false);
        }

        public System.Windows.Input.ICommand SeekCommand
        {
            get 
            {
                return _seekCommand;
            }
        }

        /// <summary>
        /// Parameters that are not a Double are ignored. The sequence is read from the document's
        /// root object.
        /// </summary>
        public void ExecuteSeek(object parameter)
        {
            if (parameter is Double)
            {
                if (_doc == null)
                {
                    return;
                }
                IObjectSnapshot obj = _doc.GetObject(_doc.RootObjectId);
                ISequence sequence = (obj == null) ? null : obj.As<ISequence>();
                if (sequence == null)
                {
                    return;
                }

                // The library selection is cleared before the scrubber moves.
                ClearLibrarySelect();

                MTime durationTime = sequence.GetDuration();
                Double duration = (Double)durationTime;
                Double time = (Double)parameter;

                // The seek time is clamped to [0, duration]; for example -3 becomes 0 and 500 on a
                // 120 s movie becomes 120.
                time = Math.Min(Math.Max(0, time), duration);
                ScrubberTime = time;
            }
        }

        public void DoDrawBorder(CutClipPos cutClipPos, List<CutClipPos> deletePosList)
        {
            // Raised without a null check, so a handler must be attached before these are called.
            TimelineDrawBorderEvent(cutClipPos, deletePosList);
        }

        /// <summary>
        /// Raises the mark-in event with the given position and does nothing else.
        /// </summary>
        public void DoDrawMarkInIcon(double pos)
        {

            TimelineDrawMarkInIconEvent(pos);
        }

        /// <summary>
        /// The "ClearBorder" notice carries no value. It only signals the view to clear its border.
        /// </summary>
        public void ClearBorder()
        {
            OnPropertyChanged("ClearBorder");
        }

        /// <summary>
        /// Passes the cut clip position on to the event's handlers unchanged.
        /// </summary>
        public void RefreshCutClipList(CutClipPos pos)
        {
            RefreshCutClipListEvent(pos);
        }

        /// <summary>
        /// Changes the sequence aspect to match the preview. It returns early when the document is
        /// not found, when the root object is not a sequence, or when the video format at index 0
        /// cannot be read.
        /// </summary>
        public void ResetAspectByPreview(AspectType type)
        {
            IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
            IDocument doc = docMgr.GetDocument(DocumentID);
            if (doc == null)
            {
                return;
            }
            IObjectSnapshot obj = doc.GetObject(doc.RootObjectId);
            ISequence sequence = (obj == null) ? null : obj.As<ISequence>();
            if (sequence == null)
            {
                return;
            }
            VideoFormat format = new VideoFormat();
            if (!sequence.GetVideoFormat(0,out format))
            {
                return;
            }

            // The set-aspect command runs only when the ratio differs; other aspect types never
            // trigger it.
            double rate = VideoFormatPresets.GetAspectRatio(format);
            bool needSet = false;
            // The comparison is exact, so any rate that differs from 16.0/9.0 as a double counts
            // as needing the change.
            if (type == AspectType.WideScreen && rate != 16.0 / 9.0)
            {
                needSet = true;
            }
            else if (type == AspectType.NineToSixteen && rate != 9.0 / 16.0)
            {
                needSet = true;
            }

            if (needSet)
            {
                ISequenceSetAspectRatioCommand command = CreateCommand<ISequenceSetAspectRatioCommand>();
                command.Aspect = type;
                command.SetSequence(GetSequenceId());

                // The aspect command runs for real, never as a simulation, and its result is
                // ignored.
                ExecuteCommand(command, false);
            }
        }

        /// <summary>
        /// The "ClearLibrarySelect" notice carries no value. ExecuteSeek raises it before every
        /// seek.
        /// </summary>
        public void ClearLibrarySelect()
        {
            OnPropertyChanged("ClearLibrarySelect");
        }

        #endregion

    }
        #endregion

}
