/*
 * Tests the editing engine through services from PublicInterface: documents, sequences, edit
 * commands, MTime, IDs, the player and the exporter. NewDocument makes a two-track sequence
 * document, and Sequence resolves its root object as an ISequence. Run creates a command from the
 * registry, binds it to that sequence, lets the test set its fields and executes it through a
 * per-instance ICommandSequence. Insert builds on Run to place clips of given durations on track
 * 0. Tests read the sequence back directly or poll with TimelineTests.WaitFor for asynchronous
 * events and player or exporter states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using SmartMovie;
using SmartMovie.Command;
using Xunit;

namespace SmartMovie.Tests
{
    /// <summary>
    /// The engine layer through the services its registration publishes, as the plug-ins reach
    /// them; the registration runs once through ExtenderManager.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Static initializers run in declaration order, so Start, and with it TestEngine.Start,
        /// runs before Documents is looked up.
        /// </summary>
        private static readonly ICommandRegistry Registry = Start();
        private static readonly IDocumentManager Documents = PublicInterface.Get<IDocumentManager>();
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own command sequence.
        /// </summary>
        private readonly ICommandSequence _commands = ClassTypeImplementingInterface.CreateInstance<ICommandSequence>();

        private static ICommandRegistry Start()
        {
            TestEngine.Start();
            // Fails class setup at once if no IMTimeFactory was published.
            Assert.NotNull(PublicInterface.Get<IMTimeFactory>());
            return PublicInterface.Get<ICommandRegistry>();
        }

        private static ISequence Sequence(uint docId)
        {
            // The document is looked up on each call, so callers always see the sequence after the
            // latest command.
            IDocument document = Documents.GetDocument(docId);
            return document.GetObject(document.RootObjectId).As<ISequence>();
        }

        /// <summary>
        /// The command is bound to the sequence before the caller's setter runs, and Simulate is
        /// set last so the setter cannot change it. Refused commands come back as false, not as
        /// exceptions.
        /// </summary>
        private bool Run<T>(uint docId, Action<T> set, bool simulate = false) where T : class, ISequenceEditCommand
        {
            T command = Registry.CreateCommand<T>();
            command.SetSequence(Sequence(docId).ObjectId);
            set(command);
            command.Simulate = simulate;
            return _commands.Execute(command);
        }

        private bool Insert(uint docId, double position, params double[] durations)
        {
            return Run<ISequenceInsertCommand>(docId, c =>
            {
                c.Position = position;
                c.TrackIndex = 0;
                foreach (double duration in durations)
                {
                    // Each duration becomes one insert entry with a fresh media Guid and an
                    // unassigned start. With no durations the command carries no entries.
                    c.AddInsertInfo(new RecordInsertInfo(Guid.NewGuid(), MTime.Unassigned, duration));
                }
            });
        }

        private static uint NewDocument()
        {
            // Two tracks, stereo at 48 kHz, named "temp". SaveDocument_VSP output later starts
            // with that name.
            return Documents.NewSequenceDocument(2, null, new AudioFormat { Channels = 2, SampleRate = 48000 }, "temp");
        }

        [Fact]
        public void SequenceDocumentReadsBackAndReportsItsChanges()
        {
            uint docId = NewDocument();
            IDocument document = Documents.GetDocument(docId);
            ISequence sequence = document.GetObject(document.RootObjectId).As<ISequence>();
            Assert.Equal(ObjectType.Sequence, sequence.ObjectType);
            Assert.Equal(2u, sequence.GetTrackCount());
            Assert.Equal(0u, sequence.GetTrack(0).GetClipCount());
            // Index 2 is past the two tracks and gives null.
            Assert.Null(sequence.GetTrack(2));
            List<DocumentChangedEventArgs> changes = new List<DocumentChangedEventArgs>();
            // The list is locked in the handler and in every read, because WaitFor polls it while
            // changes are being reported.
            document.Changed += (sender, args) => { lock (changes) changes.Add(args); };

            Assert.True(Insert(docId, 0, 3, 2));

            // The Undefined change is the last one expected, so waiting for it means all four have
            // been recorded.
            TimelineTests.WaitFor(() => { lock (changes) return changes.Any(c => c.ChangeType == DocumentChangeType.Undefined); });
            Assert.Equal(new List<DocumentChangeType> { DocumentChangeType.RTSimulateStart, DocumentChangeType.RTSimulating, DocumentChangeType.RTSimulateEnd, DocumentChangeType.Undefined },
                changes.Select(c => c.ChangeType).ToList());
            DocumentChangedEventArgs change = changes.Last();
            // The first edit takes the document from version 0 to version 1.
            Assert.Equal(1u, change.DocumentVersion);
            Assert.Contains(change.ChangedObjectIds, info => info.ObjectId == document.RootObjectId);
            Assert.Equal(2, change.ChangedObjectIds.Count(info => info.ChangeType == ObjectChangeType.Added));
            // Refresh returns three entries for each changed object id, which the test fixes as a
            // ratio.
            Assert.Equal(3 * change.ChangedObjectIds.Count, document.Refresh().Count);
            Assert.Equal(1u, document.DocumentVersion);

            ITrack track = sequence.GetTrack(0);
            Assert.Equal(2u, track.GetClipCount());
            // The clips sit back to back, 0–3 s and 3–5 s, so the sequence lasts 3 + 2 = 5 s.
            Assert.Equal(new[] { 0.0, 3.0 }, new double[] { track.GetRecIn(0), track.GetRecIn(1) });
            Assert.Equal(new[] { 3.0, 2.0 }, new double[] { track.GetDuration(0), track.GetDuration(1) });
            Assert.Equal(5.0, (double)sequence.GetDuration());
            Assert.Equal(ObjectType.AV_Clip, track.GetClip(1).ObjectType);
            Assert.NotEqual(Guid.Empty, track.GetClip(1).As<IMediaExtern>().MediaGuid);
            uint first, last;
            Assert.True(sequence.GetRange(0, 2.5, 4, out first, out last));
            Assert.Equal(new[] { 0u, 2u }, new[] { first, last });
        }

        [Fact]
        public void SaveThenCloseInvalidatesTheDocument()
        {
            uint docId = NewDocument();
            Assert.True(Insert(docId, 0, 1));
            IDocument document = Documents.GetDocument(docId);
            string path = Path.GetTempFileName();

            Assert.True(Documents.SaveDocument(docId, path, false));
            Assert.Contains("clip ", File.ReadAllText(path));
            Assert.True(Documents.SaveDocument_VSP(docId, path));
            Assert.StartsWith("VSP temp", File.ReadAllText(path));
            // The temp path is a file, so a path below it can't be created, and saving there
            // returns false.
            Assert.False(Documents.SaveDocument(docId, Path.Combine(path, "no", "file"), false));
            // Marking 0.25 to 0.75 of the source gives a cut clip of 0.75 − 0.25 = 0.5 s whose
            // mark-in stays at 0.25.
            ITrack cut = Sequence(Documents.NewCutDocument("cut", docId, new List<CutClipPos> { new CutClipPos { MarkInPos = 0.25, MarkOutPos = 0.75 } })).GetTrack(0);
            Assert.Equal(new[] { 0.5, 0.25 }, new double[] { cut.GetDuration(0), cut.GetMarkIn(0) });

            Assert.True(Documents.CloseDocument(docId));
            // The document object handed out earlier becomes invalid. The id no longer resolves,
            // and a second close returns false.
            Assert.False(document.IsValid);
            Assert.Null(Documents.GetDocument(docId));
            Assert.False(Documents.CloseDocument(docId));
        }

        [Fact]
        public void MTimeComputesThroughTheFactory()
        {
            MTime time = new MTime(1.5) + 2.0;
            Assert.Equal(3.5, (double)time);
            Assert.True(time > 3.0 && time <= 3.5 && time != 3.4);
            Assert.False(MTime.Unassigned.IsAssigned);
            // 3.43 aligned to a 0.1 step lands on 3.4, compared to six decimals.
            Assert.Equal(3.4, (double)new MTime(3.43).Align(0.1), 6);
        }

        [Fact]
        public void NGIDEqualsHashesAndSerializes()
        {
            ISequence sequence = Sequence(NewDocument());
            ID track = sequence.GetTrackId(0);
            Assert.Equal(track, sequence.GetTrackId(0));
            Assert.Equal(track.GetHashCode(), sequence.GetTrackId(0).GetHashCode());
            Assert.NotEqual(track, sequence.GetTrackId(1));
            // A track's ID differs from the ID of the sequence that owns it.
            Assert.NotEqual(track, sequence.ObjectId);

            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, track);
            stream.Position = 0;
            // A binary round trip must give back an ID that compares equal to the original.
            Assert.Equal(track, formatter.Deserialize(stream));
        }

        [Fact]
        public void EditCommandsChangeTheSequence()
        {
            uint docId = NewDocument();
            Assert.True(Insert(docId, 0, 3, 2));
            // Selects clip 1 on track 0, the 2 s clip, for the adjust and move that follow.
            Assert.True(Run<ISequenceClipSelectCommand>(docId, c => { c.TrackIndex = 0; c.ClipIndexs = new List<uint> { 1 }; }));
            // IsClipIn false moves the clip's out point. A shift of −0.5 turns the 2 s clip into
            // 1.5 s.
            Assert.True(Run<ISequenceAdjustCommand>(docId, c => { c.TrackIndex = 0; c.ClipIndex = 1; c.Shift = -0.5; c.IsClipIn = false; }));
            ITrack track = Sequence(docId).GetTrack(0);
            Assert.Equal(new[] { false, true }, new[] { track.IsSelected(0), track.IsSelected(1) });
            Assert.Equal(1.5, (double)track.GetDuration(1));
            uint clipIn, clipOut;
            TrimType typeIn, typeOut;
            Assert.True(track.Trim_GetSelection(out clipIn, out typeIn, out clipOut, out typeOut));
            // With only the out point trimmed, the in side reports None and the out side Rec.
            Assert.Equal(new List<TrimType> { TrimType.None, TrimType.Rec }, new List<TrimType> { typeIn, typeOut });

            // The selected 1.5 s clip moves to track 1 at 0. After the selection is cleared,
            // deleting clip 0 on track 0 removes the 3 s clip and leaves track 0 empty.
            Assert.True(Run<ISequenceMoveSelectedCommand>(docId, c => { c.TrackIndex = 1; c.Position = 0; }));
            Assert.True(Run<ISequenceClipSelectionClearCommand>(docId, c => { }));
            Assert.True(Run<ISequenceDeleteCommand>(docId, c => { c.TrackIndex = 0; c.ClipIndexs = new List<uint> { 0 }; }));
            ISequence sequence = Sequence(docId);
            Assert.Equal(0u, sequence.GetTrack(0).GetClipCount());
            Assert.Equal(1.5, (double)sequence.GetTrack(1).GetDuration(0));
            Assert.False(sequence.GetTrack(1).IsSelected(0));

            Assert.True(Run<ISequenceSetAspectRatioCommand>(docId, c => c.Aspect = AspectType.NineToSixteen));
            VideoFormat format;
            Assert.True(Sequence(docId).GetVideoFormat(0, out format));
            // A 9:16 setting yields the inverted widescreen ratio.
            Assert.Equal(VideoFormatPresets.INVERT_WIDESCREEN_ASPECT_RATIO, VideoFormatPresets.GetAspectRatio(format));
            // The settings carry a Standard aspect, and the format becomes 720×480. The music file
            // name is read back from the snapshot's metadata.
            Assert.True(Run<ISequenceModifyMovieSettings>(docId, c => c.ModeSettings = new ModeSetting { CreateMode = CreateModeEnum.MODE_CUSTOM, AspectType = AspectType.Standard, IsFitToBeat = true, BackgroundMusic = "song.mp3", BackgroundMusicID = 7, CustomIntervalSecond = 3, IsBGMusicEnable = true, CurrentFolder = 1 }));
            Assert.Equal("song.mp3", ((CObjectSnapshot)Sequence(docId)).GetMetadata("BackgroundMusic"));
            Assert.True(Sequence(docId).GetVideoFormat(0, out format));
            Assert.Equal(new int?[] { 720, 480 }, new[] { format.PixelX, format.PixelY });
        }

        [Fact]
        public void SimulationLeavesTheSequenceAndBadArgumentsAreRefused()
        {
            uint docId = NewDocument();
            Assert.True(Insert(docId, 0, 2));
            // A simulated delete still reports success, but the clip count and version stay where
            // the single insert left them.
            Assert.True(Run<ISequenceDeleteCommand>(docId, c => c.ClipIndexs = new List<uint> { 0 }, simulate: true));
            Assert.Equal(1u, Sequence(docId).GetTrack(0).GetClipCount());
            Assert.Equal(1u, Documents.GetDocument(docId).DocumentVersion);

            // Refused in turn: an insert with no clips, a zero-length clip, a delete past the only
            // clip, an in-point shift of −1 at default indices, a move with nothing selected, and
            // settings never set.
            Assert.False(Insert(docId, 0));
            Assert.False(Insert(docId, 0, 0));
            Assert.False(Run<ISequenceDeleteCommand>(docId, c => c.ClipIndexs = new List<uint> { 1 }));
            Assert.False(Run<ISequenceAdjustCommand>(docId, c => { c.Shift = -1; c.IsClipIn = true; }));
            Assert.False(Run<ISequenceMoveSelectedCommand>(docId, c => c.Position = 0));
            Assert.False(Run<ISequenceModifyMovieSettings>(docId, c => { }));
            // Still version 1, so no refused command bumped the version.
            Assert.Equal(1u, Documents.GetDocument(docId).DocumentVersion);
        }

        [Fact]
        public void PlayerPlaysPausesSeeksAndPlaysARange()
        {
            uint docId = NewDocument();
            Assert.True(Insert(docId, 0, 0.5));
            // frame converts seconds to a frame index by truncation. With a 0.04 s frame, for
            // example, 0.5 gives 12.
            double frameLength = Sequence(docId).GetVideoFormat(0, out VideoFormat format) ? (double)format.FrameLength : 0;
            Func<double, int> frame = time => (int)(time / frameLength);
            IPlayer player = PublicInterface.Get<IPlayerController>().CreatePlayer(docId);
            List<PlayerStatus> statuses = new List<PlayerStatus>();
            player.StatusChanged += (sender, args) => { lock (statuses) statuses.Add(player.Status); };
            // Samples are capped at 64×36, and the test expects three bytes per pixel.
            player.SetMaxWidthHeight(64, 36);
            TimelineTests.WaitFor(() => player.Status == PlayerStatus.PS_Stop && player.GetCurSample() != null);
            Assert.Equal(64 * 36 * 3, player.GetCurSample().GetSampleData().Length);

            player.Play(false, true);
            // Playing to the end stops at the frame of 0.5 s, the end of the only clip.
            TimelineTests.WaitFor(() => player.Status == PlayerStatus.PS_Finish && player.GetCurSample().Frame == frame(0.5));
            Assert.Equal(new List<PlayerStatus> { PlayerStatus.PS_Stop, PlayerStatus.PS_Play, PlayerStatus.PS_Finish }, statuses);

            player.Seek(0.2);
            TimelineTests.WaitFor(() => player.Status == PlayerStatus.PS_Stop && player.GetCurSample().Frame == frame(0.2));
            // Playing the range 0.1–0.3 s goes through PS_Play and stops on the frame of 0.3 s.
            player.Play(0.1, 0.3);
            TimelineTests.WaitFor(() => player.Status == PlayerStatus.PS_Play);
            TimelineTests.WaitFor(() => player.Status == PlayerStatus.PS_Stop && player.GetCurSample().Frame == frame(0.3));
            player.Play(false, true);
            TimelineTests.WaitFor(() => player.Status == PlayerStatus.PS_Play);
            player.Pause();
            TimelineTests.WaitFor(() => player.Status == PlayerStatus.PS_Pause);
            // Release ends in PS_None, after the pause.
            player.Release();
            TimelineTests.WaitFor(() => player.Status == PlayerStatus.PS_None);
        }

        [Fact]
        public void ExporterWritesTheFileAndStopsEarly()
        {
            uint docId = NewDocument();
            Assert.True(Insert(docId, 0, 2));
            IExporterController controller = PublicInterface.Get<IExporterController>();
            ExportSetting setting = new ExportSetting { DocID = docId, FilePath = Path.GetTempFileName() };
            setting.VideoSetting.FrameRate = 30;
            IExporter exporter = controller.CreateExporter();
            List<double> progress = new List<double>();
            // Progress is sampled at every status change. It must have more than two samples and
            // never decrease.
            exporter.StatusChanged += (sender, args) => progress.Add(exporter.GetExportingInfo().Progress);
            Assert.Equal(ExportStatus.STATUS_INIT, exporter.GetExportingInfo().Status);

            exporter.Export(setting);
            TimelineTests.WaitFor(() => exporter.GetExportingInfo().Status == ExportStatus.STATUS_DONE);
            Assert.Equal(100.0, exporter.GetExportingInfo().Progress);
            Assert.True(progress.Count > 2 && progress.SequenceEqual(progress.OrderBy(p => p)));
            // One line more than the frames written: 2 s at 30 fps is 60 frames.
            Assert.Equal(1 + 60, File.ReadAllLines(setting.FilePath).Length);

            // A 600 s clip brings the sequence to 602 s, or 602 × 30 = 18060 frames, at the same
            // output path.
            Assert.True(Insert(docId, 0, 600));
            IExporter stopped = controller.CreateExporter();
            stopped.Export(setting);
            stopped.Stop();
            // Stop is called right after Export. The status is read at once and must already be
            // STOPPED, with the file shorter than a full export.
            Assert.Equal(ExportStatus.STATUS_STOPPED, stopped.GetExportingInfo().Status);
            Assert.True(stopped.GetExportingInfo().Progress < 100.0);
            Assert.True(File.ReadAllLines(setting.FilePath).Length < 1 + 18060);
        }
    }
}
