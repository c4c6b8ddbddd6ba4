/*
 * Tests drive a PreviewModel against the engine that TestEngine starts once, covering seeking,
 * clip stepping, single-file preview, playback that the timeline scrubber follows, and cut-mode
 * ranges. Each test gets a fresh model. Documents are built by adding asset records to the asset
 * database and executing a sequence insert command on a new sequence. Waits go through
 * TimelineTests.WaitFor, which polls while pumping the dispatcher. Only the playback test builds a
 * whole editor, and Dispose shuts that editor down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using SmartMovie.Command;
using Xunit;

namespace SmartMovie.Tests
{
    /// <summary>
    /// The preview through PreviewModel on the engine stand-in's player, which plays in real time.
    /// PlayCommand cannot run here: it reads the Shift key through WPF's Keyboard, so a plain play
    /// calls the method it calls.
    /// </summary>
    public class PreviewTests : IDisposable
    {
        private readonly PreviewModel _model;
        /// <summary>
        /// Set only by the playback test; it stays null otherwise, so Dispose has nothing to shut
        /// down.
        /// </summary>
        private SmartMovieEditor _editor;

        public PreviewTests()
        {
            // IAssetDb, IDocumentManager and ICommandRegistry must be published before the helpers
            // fetch them. Later calls start nothing again, because Start first checks for
            // IDocumentManager.
            TestEngine.Start();
            _model = new PreviewModel();
        }

        /// <summary>
        /// The editor's library ends its threads only when the editor is shut down.
        /// </summary>
        public void Dispose()
        {
            if (_editor != null)
            {
                // Shutdown runs on its own thread so that WaitFor can keep pumping this thread's
                // dispatcher meanwhile. WaitFor fails the test if the thread is still alive after
                // its roughly 300 polls.
                Thread shutdown = new Thread(() => _editor.Shutdown());
                shutdown.Start();
                TimelineTests.WaitFor(() => !shutdown.IsAlive);
            }
        }

        private static void Play(PreviewModel model)
        {
            // Finds the non-public instance method by name. If the name or flags stop matching,
            // GetMethod returns null and the Invoke call throws.
            typeof(PreviewModel).GetMethod("Play", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(model, null);
        }

        private static DbFileRecord AddRecord(uint assetType, double duration)
        {
            // A new Guid gives every record its own path under the temp folder, so repeated calls
            // never collide; no file is written there. Duration becomes the clip length that
            // NewDocument inserts.
            DbFileRecord record = new DbFileRecord { FullPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4"), AssetType = assetType, Duration = duration, FrameLength = MTime.Unassigned };
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            return record;
        }

        /// <summary>
        /// A sequence of the records, end to end on track 0.
        /// </summary>
        private static IDocument NewDocument(params DbFileRecord[] records)
        {
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument document = documents.GetDocument(documents.NewSequenceDocument(1, null, new AudioFormat { Channels = 2, SampleRate = 48000 }, "preview"));
            ISequenceInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertCommand>();
            insert.SetSequence(document.RootObjectId);
            foreach (DbFileRecord record in records)
            {
                // Each clip is inserted with the record's full duration, so two 0.5 s records make
                // a 1.0 s sequence.
                insert.AddInsertInfo(new RecordInsertInfo(record.Guid, MTime.Unassigned, record.Duration));
            }
            Assert.True(ClassTypeImplementingInterface.CreateInstance<ICommandSequence>().Execute(insert));
            return document;
        }

        private int Frame(double time)
        {
            // Truncates rather than rounds. With 0.04 s frames, 0.3 gives about 7.5, which becomes
            // frame 7.
            return (int)(time / _model.FrameLength);
        }

        [Fact]
        public void SequencePreviewSeeksAndStepsFromClipToClip()
        {
            _model.Document = NewDocument(AddRecord(DbAssetManager.VideoAsset, 0.5), AddRecord(DbAssetManager.VideoAsset, 0.5));
            Assert.False(_model.IsFilePlayer);
            Assert.Equal(1.0, _model.Duration);

            _model.Position = 0.3;
            // The shown frame lags behind a Position change, so it is polled rather than checked
            // at once.
            TimelineTests.WaitFor(() => _model.IMGFrame == Frame(0.3));
            // From 0.3, next clip lands on the second clip's start at 0.5. From exactly 0.5,
            // previous clip goes back to the first clip's start at 0.0, not to 0.5.
            _model.NextClipCommand.Execute(null);
            Assert.Equal(0.5, _model.Position);
            TimelineTests.WaitFor(() => _model.IMGFrame == Frame(0.5));
            _model.PreviousClipCommand.Execute(null);
            Assert.Equal(0.0, _model.Position);
            _model.SkipToEndCommand.Execute(null);
            Assert.Equal(1.0, _model.Position);
            _model.BackToStartCommand.Execute(null);
            Assert.Equal(0.0, _model.Position);
        }

        [Fact]
        public void FilePreviewSeeksInTheFileAndReleasesThePlayer()
        {
            // A record instead of a document switches the model to file playing, and the duration
            // is the record's 0.5.
            _model.SetFile(AddRecord(DbAssetManager.VideoAsset, 0.5), null);
            Assert.True(_model.IsFilePlayer);
            Assert.Equal(0.5, _model.Duration);

            _model.Position = 0.3;
            Assert.Equal(0.3, _model.FilePlayerPosition);
            TimelineTests.WaitFor(() => _model.IMGFrame > 0);
            // The frame shown must start at or before 0.3 and lie within one frame of it. With
            // 0.04 s frames, frame 7 starts at 0.28, 0.02 early.
            Assert.InRange(0.3 - _model.IMGFrame * _model.FrameLength, 0, _model.FrameLength);

            List<string> changes = new List<string>();
            // The handler is attached after the seek, so only changes raised by the clearing below
            // are collected.
            _model.PropertyChanged += (sender, args) => changes.Add(args.PropertyName);
            _model.SetFile(null, null);
            Assert.Null(_model.Player);
            Assert.Contains("ClearPreviewImage", changes);
        }

        [Fact]
        public void PositionAndScrubberFollowPlayingAndPlayAtTheEndStartsAgain()
        {
            // The editor is built as the program builds it: start info, a shown desktop and the
            // model types are published before Initialize, and the window is marked shown after
            // it.
            PublicInterface.Publish<IStartInfo>(new StartInfo());
            PublicInterface.Publish<IDesktop>(new ShownDesktop());
            ClassTypeImplementingInterface.Publish<ILibraryModel>(typeof(LibraryModel));
            ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
            ClassTypeImplementingInterface.Publish<IPreviewModel>(typeof(PreviewModel));
            _editor = new SmartMovieEditor();
            _editor.Initialize(new MVCInfo());
            PublicInterface.Get<IDesktop>().SetWindowShown();
            PreviewModel preview = (PreviewModel)_editor.PreviewModel;
            // As the editor shows a new movie: in the timeline and the preview.
            IDocument document = NewDocument(AddRecord(DbAssetManager.PictureAsset, 0.5), AddRecord(DbAssetManager.PictureAsset, 0.5), AddRecord(DbAssetManager.VideoAsset, 0.5));
            _editor.TimelineModel.SetDocument(document);
            preview.Document = document;

            Play(preview);
            // The first wait proves the timeline scrubber follows the playing position. The second
            // waits for the finish within one frame of the 1.5 s end.
            TimelineTests.WaitFor(() => preview.Position > 0 && _editor.TimelineModel.ScrubberTime == preview.Position);
            TimelineTests.WaitFor(() => preview.Status == PlayerStatus.PS_Finish && preview.Position >= 1.5 - preview.FrameLength);

            double least = preview.Position;
            // Any property change during the second play records the lowest position seen. Falling
            // under 0.5 means play at the end started again from the beginning.
            preview.PropertyChanged += (sender, args) => least = Math.Min(least, preview.Position);
            Play(preview);
            TimelineTests.WaitFor(() => least < 0.5);
        }

        [Fact]
        public void CutModeMarksRangesPicksPhotosAndPlaysTheRangesInTurn()
        {
            List<CutClipPos> borders = new List<CutClipPos>();
            _model.DrawBorderEvent += (pos, deleted) => { borders.Add(pos); return true; };
            _model.DrawMarkInIconEvent += pos => true;
            _model.CurCreateMode = CreateModeEnum.MODE_MANUAL;
            IDocument document = NewDocument(AddRecord(DbAssetManager.VideoAsset, 0.4), AddRecord(DbAssetManager.PictureAsset, 0.2));
            // A picture on a second track under both clips: the cut bounds and kind stay the first track's.
            DbFileRecord under = AddRecord(DbAssetManager.PictureAsset, 0.6);
            ISequenceInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertCommand>();
            insert.SetSequence(document.RootObjectId);
            insert.InsertNewTrack = true;
            insert.AddInsertInfo(new RecordInsertInfo(under.Guid, MTime.Unassigned, under.Duration));
            Assert.True(ClassTypeImplementingInterface.CreateInstance<ICommandSequence>().Execute(insert));
            _model.Document = document;

            // At 0.1 the position is inside the video clip, where picking a photo is off. At 0.5
            // it is inside the picture clip (0.4 to 0.6), where it is on.
            _model.Position = 0.1;
            Assert.False(_model.IsPickPhotoBtnEnable);
            // Marks a range from 0.1 to 0.3 within the video clip.
            _model.DoMarkIn();
            _model.Position = 0.3;
            _model.DoMarkOut();
            _model.Position = 0.5;
            Assert.True(_model.IsPickPhotoBtnEnable);
            // Picking at 0.5 adds the whole first-track picture clip, 0.4 to 0.6, as the second
            // range rather than the 0.6 s picture under it.
            _model.DoPickPhoto();
            // Every border drawn matches the model's range list, in the same order.
            Assert.Equal(borders, _model.CutClipPosList);
            Assert.Equal(0.4, borders[1].MarkInPos, 6);
            Assert.Equal(0.6, borders[1].MarkOutPos, 6);

            _model.DoPlayCutClip();
            TimelineTests.WaitFor(() => _model.Status == PlayerStatus.PS_Play);
            _model.PauseCommand.Execute(null);
            TimelineTests.WaitFor(() => _model.Status == PlayerStatus.PS_Pause);

            // Played again after the pause, play continues until it stops on the frame of the
            // second range's mark-out at 0.6, so the ranges play one after another.
            _model.DoPlayCutClip();
            TimelineTests.WaitFor(() => !_model.IsPlay && _model.Player.GetCurSample().Frame == Frame(borders[1].MarkOutPos));
        }
    }
}
