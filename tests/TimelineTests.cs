/*
 * Tests drive TimelineModel's edit actions on a fresh sequence that the constructor fills with
 * clips of 1, 2 and 3 seconds at position 0 of track 0, using the model's own insert command. The
 * tests cover selection, deletion down to closing the document, trimming to whole frames, moving,
 * simulated and cancelled actions, seek limits, zoom, and aspect changes from the preview. Results
 * are read back from the sequence through the model. Because changes reach the model on its
 * dispatcher, checks go through WaitFor, which PreviewTests also uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using SmartMovie.Command;
using Xunit;

namespace SmartMovie.Tests
{
    /// <summary>
    /// The timeline's edit actions through TimelineModel, as TimelineControl sends them, on a
    /// document of the engine stand-in holding clips of 1, 2 and 3 seconds on track 0. The model
    /// takes the engine's change notifications on its dispatcher, as on the UI thread, so the
    /// checks run that dispatcher until the edit shows.
    /// The insert by drop cannot run here: its method reads the drop's IDataObject, a WPF type.
    /// </summary>
    public class TimelineTests
    {
        private readonly IDocumentManager _documents;
        private readonly TimelineModel _model;
        /// <summary>
        /// Kept so the document can still be looked up in the manager after delete-all has closed
        /// it in the model.
        /// </summary>
        private readonly uint _docId;

        public TimelineTests()
        {
            TestEngine.Start();
            _documents = PublicInterface.Get<IDocumentManager>();
            _model = new TimelineModel();
            _docId = _documents.NewSequenceDocument(2, null, new AudioFormat { Channels = 2, SampleRate = 48000 }, "timeline");
            _model.Initialize(new MVCInfo());
            _model.SetDocument(_documents.GetDocument(_docId));

            // The insert command as the model builds it for a drop of three records.
            ISequenceInsertCommand insert = _model.CreateCommand<ISequenceInsertCommand>();
            insert.SetSequence(_model.Sequence.ObjectId);
            insert.Position = 0;
            insert.TrackIndex = 0;
            foreach (double duration in new[] { 1.0, 2.0, 3.0 })
            {
                // The Guids are not added to the asset database; each clip takes its length from
                // the duration given here.
                insert.AddInsertInfo(new RecordInsertInfo(Guid.NewGuid(), MTime.Unassigned, duration));
            }
            Assert.True(_model.ExecuteCommand(insert, false));
            // TimelineControl draws the cut borders anew after a delete.
            _model.RefreshBorderWhenDeleteClipEvent += (track, clips) => true;
            // The model learns of the insert through its dispatcher, so the three clips only show
            // after pumping.
            WaitFor(() => Track(0).GetClipCount() == 3);
        }

        /// <summary>
        /// Checks the condition before each round, so a condition that is already true returns at
        /// once. The final assert fails the test when about 300 rounds have passed without success.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(10);
                // The frame ends only when a Background-priority callback runs, so queued work of
                // higher priority, such as change notifications, is handled first.
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
            }
            Assert.True(condition());
        }

        private ITrack Track(uint index)
        {
            return _model.Sequence.GetTrack(index);
        }

        private bool IsSelected(params bool[] expected)
        {
            // Compares track 0's selection flags in clip order; a different clip count makes the
            // sequences unequal.
            return Enumerable.Range(0, (int)Track(0).GetClipCount()).Select(i => Track(0).IsSelected((uint)i)).SequenceEqual(expected);
        }

        private bool HasDurations(params double[] expected)
        {
            // Both sides are rounded to 6 decimals, so floating error from frame arithmetic cannot
            // break the equality.
            return Enumerable.Range(0, (int)Track(0).GetClipCount()).Select(i => Math.Round(Track(0).GetDuration((uint)i), 6)).SequenceEqual(expected.Select(d => Math.Round(d, 6)));
        }

        private IEditActionResult Select(params uint[] clips)
        {
            return _model.DoEditAction(EditActions.clipSelect, new EditActionParameterTrackClipIndex(0, clips.ToList()));
        }

        [Fact]
        public void SelectClearAndSelectAll()
        {
            Assert.True(Select(0, 2).CanDo);
            WaitFor(() => IsSelected(true, false, true));
            // The track starts at 9 and the list starts empty; only the returned clip list is
            // checked.
            uint track = 9;
            List<uint> clips = new List<uint>();
            Assert.True(_model.GetSelectTrackClipIndex(ref track, ref clips));
            Assert.Equal(new[] { 0u, 2u }, clips);

            Assert.True(_model.DoEditAction(EditActions.clipSelectionClear, null).CanDo);
            WaitFor(() => IsSelected(false, false, false));

            Assert.True(_model.DoEditAction(EditActions.ClipSelectAll, new EditActionParameterBase()).CanDo);
            WaitFor(() => IsSelected(true, true, true));
        }

        [Fact]
        public void DeleteSelectedThenDeleteAllClosesTheDocument()
        {
            Select(1);
            WaitFor(() => IsSelected(false, true, false));
            Assert.True(_model.DoEditAction(EditActions.clipDelete, new EditActionParameterBase()).CanDo);
            // Deleting selected clip 1 (2 s) leaves 1 s and 3 s. With the selected clip gone, a
            // second delete is refused.
            WaitFor(() => HasDurations(1.0, 3.0));
            Assert.False(_model.DoEditAction(EditActions.clipDelete, new EditActionParameterBase()).CanDo);

            // Simulated, as when a menu asks whether it is available, delete-all closes nothing.
            Assert.True(_model.DoEditAction(EditActions.ClipDeleteAll, EditActionType.simulateIt, new EditActionParameterBase()).CanDo);
            Assert.NotNull(_documents.GetDocument(_docId));
            // A real delete-all closes the document everywhere: the model drops it, its id becomes
            // uint.MaxValue, and the manager no longer has it.
            _model.DoEditAction(EditActions.ClipDeleteAll, new EditActionParameterBase());
            Assert.Null(_model.Document);
            Assert.Null(_documents.GetDocument(_docId));
            Assert.Equal(uint.MaxValue, _model.DocumentID);
            // With no document, edit actions report they cannot be done.
            Assert.False(_model.DoEditAction(EditActions.clipSelectionClear, null).CanDo);
        }

        [Fact]
        public void TrimGoesToWholeFramesAndMoveTakesTheSelection()
        {
            double frame = _model.VideoFormat.FrameLength;
            // A trim of 10.4 frames on clip 1 shortens it by 10 whole frames. With 0.04 s frames,
            // 2.0 becomes 1.6.
            IEditActionResult trim = _model.DoEditAction(EditActions.clipAdjust, new EditActionParameterClipAdjust(-10.4 * frame, 0, 1, false));
            Assert.True(trim.CanDo);
            WaitFor(() => HasDurations(1.0, 2.0 - 10 * frame, 3.0));
            Assert.Equal(TimelineEditModes.none, _model.TimelineEditModes);

            Select(0);
            // The selected first clip is moved to 5.5 s and ends up last in the track.
            Assert.True(_model.DoEditAction(EditActions.clipMove, new EditActionParameterClipMove(5.5, 0)).CanDo);
            WaitFor(() => HasDurations(2.0 - 10 * frame, 3.0, 1.0));

            // The track panel learns from the change list that the moved clip 0 is now clip 2.
            ListElementChangeInfo[] moves = { new ListElementChangeInfo { ChangeType = ListElementChangeType.Moved, OldIndex = 0, NewIndex = 2 } };
            ListElementChangeInfo trackChange = new ListElementChangeInfo { ElementId = _model.Sequence.GetTrackEntryId(0), ChangeType = ListElementChangeType.Modified, ChildListChanges = moves };
            ObjectChangedInfo change = new ObjectChangedInfo { ObjectId = _model.Sequence.ObjectId, CustomChangeInfo = new List<object> { new SequenceChangeInfo { Changes = new[] { trackChange } } } };
            Assert.Equal(new[] { new KeyValuePair<uint, uint>(0, 2) }, RefreshDetection.GetTrackClipIndexChanges(_model.Sequence, new[] { change }, 0));
        }

        [Fact]
        public void SimulateAndCancelLeaveTheSequence()
        {
            Select(2);
            WaitFor(() => IsSelected(false, false, true));
            uint version = _documents.GetDocument(_docId).DocumentVersion;
            // Simulating delete reports it can be done, while cancelling delete reports it cannot.
            Assert.True(_model.DoEditAction(EditActions.clipDelete, EditActionType.simulateIt).CanDo);
            Assert.False(_model.DoEditAction(EditActions.clipDelete, EditActionType.cancel).CanDo);
            // A simulated adjust enters the adjusting mode. Cancelling through clipMove ends that
            // mode. The unchanged document version shows nothing was applied.
            Assert.True(_model.DoEditAction(EditActions.clipAdjust, EditActionType.simulateIt, new EditActionParameterClipAdjust(0.5, 0, 2, true)).CanDo);
            Assert.Equal(TimelineEditModes.clipAdjusting, _model.TimelineEditModes);
            Assert.True(_model.DoEditAction(EditActions.clipMove, EditActionType.cancel).CanDo);
            Assert.Equal(TimelineEditModes.none, _model.TimelineEditModes);
            Assert.Equal(version, _documents.GetDocument(_docId).DocumentVersion);
        }

        [Fact]
        public void SeekStaysInTheMovieAndZoomHalvesTheSpanEveryTwoSteps()
        {
            // Seeks are clamped to the movie, from 0 to its 6 s total (1 + 2 + 3).
            _model.ExecuteSeek(-3.0);
            Assert.Equal(0.0, _model.ScrubberTime);
            _model.ExecuteSeek(500.0);
            Assert.Equal(6.0, _model.ScrubberTime);
            // While scrubbing, a preview position change leaves the scrubber where it is.
            _model.IsScrubbing = true;
            _model.SetScrubberWhenPreviewPositionChanged(1.0);
            Assert.Equal(6.0, _model.ScrubberTime);

            double span = _model.VisibleTimespan;
            // Two slider steps halve the visible span, compared to 6 decimals.
            _model.SliderValue += 2;
            Assert.Equal(span / 2, _model.VisibleTimespan, 6);
        }

        [Fact]
        public void AspectFromThePreviewReachesTheSequenceOnlyWhenItDiffers()
        {
            VideoFormat format = null;
            _model.ResetAspectByPreview(AspectType.WideScreen);
            // The wide-screen format reaches the sequence through the dispatcher, so the check
            // waits for a 16:9 ratio.
            WaitFor(() => _model.Sequence.GetVideoFormat(0, out format) && VideoFormatPresets.GetAspectRatio(format) == 16.0 / 9.0);
            // The version is read only after the format shows, so the later calls are measured
            // against the settled document.
            uint version = _documents.GetDocument(_docId).DocumentVersion;
            _model.ResetAspectByPreview(AspectType.WideScreen);
            _model.ResetAspectByPreview(AspectType.Standard);
            Assert.Equal(version, _documents.GetDocument(_docId).DocumentVersion);
        }
    }
}
