using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace SmartMovie.Tests
{
    /// <summary>
    /// The desktop shell as far as the library waits for its window to be shown.
    /// </summary>
    public class ShownDesktop : IDesktop
    {
        private readonly ManualResetEvent _shown = new ManualResetEvent(false);
        public string Description { get { return "Desktop"; } }
        public event CloseEventHandler CloseEvent;
        public void Start() { }
        public void EditModel(IModel model) { }
        public void GenerateDocument() { }
        public void GenerateFaceGroupDocument(bool isSetFaceIDs) { }
        public void WaitForWindowShown() { _shown.WaitOne(); }
        public void SetWindowShown() { _shown.Set(); }
    }

    /// <summary>
    /// The library model as LibraryRegistration publishes it, on the real database: a project
    /// script's media are imported into the script's folder, which the library then shows.
    /// </summary>
    public class LibraryTests : IDisposable
    {
        private static readonly DateTime Day = new DateTime(2020, 1, 1);

        /// <summary>
        /// What a file named *.avi holds: the headers of an AVI of 250 frames of 40 ms (10 s).
        /// </summary>
        private const string TenSecondAvi = "UklGRswAAABBVkkgTElTVMAAAABoZHJsYXZpaDgAAABAnAAAAAAAAAAAAAAAAAAA+gAAAAAAAAABAAAAAAAAABAAAAAQAAAAAAAAAAAAAAAAAAAAAAAAAExJU1R0AAAAc3RybHN0cmg4AAAAdmlkc0RJQiAAAAAAAAAAAAAAAAABAAAAGQAAAAAAAAD6AAAAAAAAAP////8AAAAAAAAAABAAEABzdHJmKAAAACgAAAAQAAAAEAAAAAEAGAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";

        private LibraryModel _model;
        private SmartMovieEditor _editor;

        public LibraryTests()
        {
            TestEngine.Start();
            PublicInterface.Publish<IDesktop>(new ShownDesktop());
            string folder = Path.Combine(Path.GetTempPath(), "hr-lib-" + Guid.NewGuid().ToString("N"));
            PublicInterface.Publish<ISettings>(new Settings(Path.Combine(folder, "user.xml"), Path.Combine(folder, "all.xml")));
        }

        /// <summary>
        /// A refresh ends on the dispatcher, so that runs until the model is shut down.
        /// </summary>
        public void Dispose()
        {
            if (_model != null)
            {
                Thread shutdown = new Thread(() => _model.Shutdown());
                shutdown.Start();
                Wait(() => !shutdown.IsAlive);
            }
        }

        /// <summary>
        /// Starts the library on a script whose media are files of the given names and dates, and
        /// waits until it shows them.
        /// </summary>
        private void Start(params (string Name, DateTime Date)[] files)
        {
            Start(false, files);
        }

        /// <summary>
        /// With editor set, the library is the one the editor model makes, with the timeline and
        /// the preview beside it, as their registrations publish them.
        /// </summary>
        private void Start(bool editor, params (string Name, DateTime Date)[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), "hr-lib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string[] assets = files.Select(file =>
            {
                string path = Path.Combine(dir, file.Name);
                File.WriteAllBytes(path, file.Name.EndsWith(".avi") ? Convert.FromBase64String(TenSecondAvi) : Encoding.UTF8.GetBytes(file.Name));
                File.SetLastWriteTime(path, file.Date);
                return path;
            }).ToArray();
            PublicInterface.Publish<IStartInfo>(new StartInfo { HasStartInfo = true, FolderName = dir, Assets = assets });
            ClassTypeImplementingInterface.Publish<ILibraryModel>(typeof(LibraryModel));
            if (editor)
            {
                ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
                ClassTypeImplementingInterface.Publish<IPreviewModel>(typeof(PreviewModel));
                _editor = new SmartMovieEditor();
                _editor.Initialize(new MVCInfo());
                _model = (LibraryModel)_editor.LibraryModel;
            }
            else
            {
                _model = (LibraryModel)ClassTypeImplementingInterface.CreateInstance<ILibraryModel>();
            }
            // The editor's part: it hands the face-group notice on to the desktop.
            _model.GenerateFaceGroupEvent += isSetFaceIDs => { };
            PublicInterface.Get<IDesktop>().SetWindowShown();
            Wait(() => Items().Count == files.Length);
        }

        private List<LibraryItem> Items()
        {
            return _model.Groups.SelectMany(group => group.DBItems).ToList();
        }

        /// <summary>
        /// Runs the dispatcher, where the library takes its results in, until the condition holds.
        /// </summary>
        private static void Wait(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !condition(); i++)
            {
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        [Fact]
        public void FolderNameMustBeNewAndNotEmpty()
        {
            string name = "O'Brien " + Guid.NewGuid().ToString("N");
            Assert.Equal(TagValidationResult.EmptyName, CheckName.CheckFolderNameValidate(""));
            Assert.Equal(TagValidationResult.Ok, CheckName.CheckFolderNameValidate(name));
            PublicInterface.Get<IAssetDb>().CreateTag(name, TagType.Folder);
            Assert.Equal(TagValidationResult.NameAlreadyExists, CheckName.CheckFolderNameValidate(name));
        }

        [Fact]
        public void FoldersAreListedCreatedRenamedAndDeleted()
        {
            Start(("a.jpg", Day));
            // The "all" folder TagEditorModel makes is in the list it reads, once its thread has
            // loaded the list.
            Wait(() => _model.FolderModel.RefreshTagSelected(0));
            Assert.True(_model.FolderModel.SelectedTag.IsAll);

            // LibraryNavigationPanel's new folder, then TagSelectCheckBox's rename.
            IAssetDb db = PublicInterface.Get<IAssetDb>();
            string name = "Folder " + Guid.NewGuid().ToString("N");
            uint id = (uint)db.CreateTag(name, TagType.Folder);
            _model.FolderModel.RefreshTags();
            Assert.True(_model.FolderModel.RefreshTagSelected(id));
            Tag tag = _model.FolderModel.SelectedTag;
            Assert.Equal(id, _model.FolderID);
            db.UpdateTagName(name + "!", id);
            tag.Refresh();
            Assert.Equal(name + "!", tag.Label);
            // The folder tree that LibraryFolder shows lists a folder once, under its label.
            Func<int> listed = () => _model.FolderModel.TagTree.Children.Cast<Tag>().Count(node => node.Label == name + "!");
            Assert.Equal(1, listed());

            // Tag's delete once its message box is answered.
            db.DeleteTagRecords(id);
            tag.RaisePropertyChanged("RefreshTags");
            Assert.False(_model.FolderModel.RefreshTagSelected(id));
            Assert.Equal(0, listed());

            // The name again makes a new folder, under a new id, listed once.
            uint again = (uint)db.CreateTag(name + "!", TagType.Folder);
            _model.FolderModel.RefreshTags();
            Assert.NotEqual(id, again);
            Assert.Equal(1, listed());

            // Folders made and selected one after another while the counts are being taken are
            // all counted.
            List<Tag> made = new List<Tag>();
            for (int i = 0; i < 40; i++)
            {
                uint madeID = (uint)db.CreateTag("Folder " + Guid.NewGuid().ToString("N"), TagType.Folder);
                _model.FolderModel.RefreshTags();
                Assert.True(_model.FolderModel.RefreshTagSelected(madeID));
                made.Add(_model.FolderModel.SelectedTag);
                Thread.Sleep(i % 10);
            }
            Wait(() => made.All(folder => folder.IsInitCountText));

            // A folder list made for a tag type alone starts no counting thread, and shuts down.
            Assert.True(new TagEditorModel(TagType.Folder).Shutdown());
        }

        [Fact]
        public void FolderTreeCountsIgnoreARemovedPathItLacks()
        {
            // The folder tree as LibraryFolderEditorModel builds it, of Tag nodes.
            TreeBuilder<Tag> tree = new TreeBuilder<Tag>();
            tree.AddNode("Trips/2020");
            tree.RemoveNode("Trips/2021");
            tree.RemoveNode("Work");
            Assert.Equal(1, tree.RootNode.TotalCount);
            Assert.Equal(1, tree.FindNode("Trips")[1].TotalCount);

            // Its last reference gone, the path leaves the tree.
            tree.RemoveNode("Trips/2020");
            Assert.Equal(0, tree.RootNode.TotalCount);
            Assert.Empty(tree.RootNode.Children);
        }

        [Fact]
        public void ItemsAreGroupedByYearAsSavedThenByMonth()
        {
            PublicInterface.Get<ISettings>().WriteSettingInt("Library", "GroupByIndex", (int)GroupByEnum.Year);
            Start(("b.jpg", new DateTime(2019, 3, 5)), ("a.jpg", new DateTime(2019, 7, 1)), ("c.jpg", new DateTime(2021, 7, 9)));
            Func<string[]> groups = () => _model.Groups.Select(group => group.GroupKey.Trim() + ":" + group.DBItems.Count).ToArray();
            Assert.Equal(new[] { "2019:2", "2021:1" }, groups());
            // Within a group the items go by name, the default sort.
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, _model.Groups[0].DBItems.Select(item => ((DbFileRecord)query.GetDbObject(item.RecordID)).DisplayName));

            _model.GroupType = GroupByEnum.Month;
            Wait(() => _model.Groups.Count == 3);
            Assert.Equal(new[] { "2019/3:1", "2019/7:1", "2021/7:1" }, groups());
        }

        [Fact]
        public void FaceGroupingsWholeResultKeepsWhatTheSelectedFilterHides()
        {
            Start(("a.jpg", Day), ("b.jpg", Day.AddDays(1)));
            List<uint> ids = Items().Select(item => item.RecordID).OrderBy(id => id).ToList();
            _model.SelectedFilesInGroups = new Dictionary<int, List<uint>> { { -1, ids.Take(1).ToList() } };
            _model.IsSelectedButtonState = true;
            _model.GroupType = GroupByEnum.Face;
            // Pictures with no face are in the group of face -1, the selected one and the other.
            Assert.Equal(ids, _model.DisplayResult[-1].OrderBy(id => id));
        }

        [Fact]
        public void VideoFilterLeavesThePhotos()
        {
            Start(("a.jpg", Day), ("b.mp4", Day));
            _model.VideoButtonState = false;
            Wait(() => Items().Count == 1);
            Assert.Equal(DbAssetManager.PictureAsset, PublicInterface.Get<IAssetDbQuery>().GetDbObject(Items()[0].RecordID).AssetType);
        }

        [Fact]
        public void SortByLengthListsEveryItem()
        {
            // The photo and the video of unknown length have no length to sort by: they come first.
            Start(("a.avi", Day), ("b.jpg", Day), ("c.mp4", Day));
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            _model.SortType = SortByEnum.Duration;
            Wait(() => ((DbFileRecord)query.GetDbObject(Items().Last().RecordID)).DisplayName == "a.avi");
            Assert.Equal(3, Items().Count);
        }

        [Fact]
        public void DeletingTheSelectedItemsLeavesTheOthers()
        {
            Start(("a.jpg", Day), ("b.jpg", Day));
            uint kept = Items()[0].RecordID;
            Items()[1].IsSelected = true;
            // What DeleteSelectedFiles deletes once its WPF message box is answered.
            PublicInterface.Get<IAssetDb>().DeleteRecords(_model.PreviewRecordIDList.ToArray(), _model.FolderID);
            Wait(() => Items().Count == 1);
            Assert.Equal(kept, Items()[0].RecordID);
        }
    
        private static ISequence SequenceOf(uint docId)
        {
            IDocument document = PublicInterface.Get<IDocumentManager>().GetDocument(docId);
            return document.GetObject(document.RootObjectId).As<ISequence>();
        }

        [Fact]
        public void SmartMovieIsBuiltByTheCreateMode()
        {
            Start(("a.jpg", Day), ("b.jpg", Day.AddHours(1)), ("c.jpg", Day.AddDays(1)));
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            List<DbFileRecord> records = Items().Select(item => (DbFileRecord)query.GetDbObject(item.RecordID)).ToList();
            // The same record in two face groups makes one clip.
            Dictionary<int, List<DbFileRecord>> groups = new Dictionary<int, List<DbFileRecord>> { { 0, records }, { 1, records.Take(1).ToList() } };
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            int progressed = 0;
            CreateProgressEventHandler count = args => progressed++;
            CreateProgressEventHandler cancel = args => args.IsCancel = true;
            documents.CreateFilesProgress += count;

            ISequence full = SequenceOf(documents.NewSmartMovieSequenceDocument("full", groups, new ModeSetting { CreateMode = CreateModeEnum.MODE_FULL_LENGTH }, null, new AudioFormat()));
            Assert.Equal(3u, full.GetTrack(0).GetClipCount());
            Assert.Equal(6.0, (double)full.GetDuration(), 3);
            Assert.Equal(3, progressed);

            ISequence custom = SequenceOf(documents.NewSmartMovieSequenceDocument("custom", groups, new ModeSetting { CreateMode = CreateModeEnum.MODE_CUSTOM, CustomIntervalSecond = 5 }, null, new AudioFormat()));
            Assert.Equal(15.0, (double)custom.GetDuration(), 3);

            ISequence oneADay = SequenceOf(documents.NewSmartMovieSequenceDocument("day", groups, new ModeSetting { CreateMode = CreateModeEnum.MODE_MANUAL, IsSelectOneFilePerDay = true }, null, new AudioFormat()));
            Assert.Equal(2u, oneADay.GetTrack(0).GetClipCount());

            documents.CreateFilesProgress += cancel;
            ISequence cancelled = SequenceOf(documents.NewSmartMovieSequenceDocument("cancel", groups, new ModeSetting(), null, new AudioFormat()));
            documents.CreateFilesProgress -= cancel;
            documents.CreateFilesProgress -= count;
            Assert.Equal(1u, cancelled.GetTrack(0).GetClipCount());

            // A video that starts where a kept one of 60 s ends (its date is when it ended) is a
            // near-duplicate and is left out.
            IAssetDb db = PublicInterface.Get<IAssetDb>();
            List<DbFileRecord> videos = new[] { Day, Day.AddSeconds(60) }.Select(date => new DbFileRecord { FullPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4"), AssetType = DbAssetManager.VideoAsset, Duration = 60, DateTaken = date }).ToList();
            videos.ForEach(video => Assert.True(db.AddRecord(video)));
            ISequence similar = SequenceOf(documents.NewSmartMovieSequenceDocument("similar", new Dictionary<int, List<DbFileRecord>> { { 0, videos } }, new ModeSetting(), null, new AudioFormat()));
            Assert.Equal(1u, similar.GetTrack(0).GetClipCount());
        }

        [Fact]
        public void EditorGivesTheNewMovieToTimelineAndPreviewAndKeepsItsRecords()
        {
            Start(true, ("a.jpg", Day), ("b.jpg", Day.AddDays(1)));
            List<uint> ids = Items().Select(item => item.RecordID).ToList();
            _model.SelectedFilesInGroups = new Dictionary<int, List<uint>> { { 0, ids } };
            _model.ExecuteCreateCommand(new ModeSetting { CreateMode = CreateModeEnum.MODE_FULL_LENGTH });

            Assert.Equal(2u, ((TimelineModel)_editor.TimelineModel).Sequence.GetTrack(0).GetClipCount());
            Assert.Equal(_editor.Document.DocumentId, _editor.PreviewModel.Document.DocumentId);
            Assert.Equal(ids.OrderBy(id => id), ((TimelineModel)_editor.TimelineModel).UsedInTLList.OrderBy(id => id));

            // The library's delete, as it asks before deleting: the record on the timeline stays.
            PreDeleteDBItemsEventHandler preDelete = (PreDeleteDBItemsEventHandler)typeof(LibraryModel)
                .GetField("PreDeleteDBItemsEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(_model);
            List<uint> kept = new List<uint>();
            Assert.False(preDelete(new List<uint> { ids[0], uint.MaxValue - 1 }, ref kept));
            Assert.Equal(new[] { ids[0] }, kept);
        }

        [Fact]
        public void LibraryKnowsTheRecordsTheNewMovieUses()
        {
            Start(true, ("a.jpg", Day), ("b.jpg", Day.AddDays(1)), ("c.jpg", Day.AddDays(2)));
            List<uint> ids = Items().Select(item => item.RecordID).OrderBy(id => id).ToList();
            _model.IsUsedButtonState = true;
            _model.SelectedFilesInGroups = new Dictionary<int, List<uint>> { { 0, ids.Take(2).ToList() } };
            _model.ExecuteCreateCommand(new ModeSetting());
            Assert.Equal(ids.Take(2), _model.UsedInTLList.OrderBy(id => id));

            // The used filter hides them; the folder's delete, once its message box is answered,
            // keeps them.
            Wait(() => Items().Count == 1);
            Assert.Equal(ids[2], Items()[0].RecordID);
            Tag.PreDeleteTagEventHandler preDelete = (Tag.PreDeleteTagEventHandler)typeof(Tag)
                .GetField("PreDeleteTagEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(_model.FolderModel.SelectedTag);
            List<uint> kept = new List<uint>();
            Assert.False(preDelete(ids, ref kept));
            Assert.Equal(ids.Take(2), kept.OrderBy(id => id));
        }

        [Fact]
        public void FourThreeMovieReadsBackAsFourThree()
        {
            Start(true, ("a.jpg", Day));
            _model.SelectedFilesInGroups = new Dictionary<int, List<uint>> { { 0, new List<uint> { Items()[0].RecordID } } };
            // The preview's aspect choice, which the next movie takes.
            ((PreviewModel)_editor.PreviewModel).AspectType = AspectType.Standard;
            _model.ExecuteCreateCommand(new ModeSetting());

            VideoFormat format;
            Assert.True(((TimelineModel)_editor.TimelineModel).Sequence.GetVideoFormat(0, out format));
            Assert.Equal(VideoFormatPresets.STANDARD_ASPECT_RATIO, VideoFormatPresets.GetAspectRatio(format));
            Assert.Equal(AspectType.Standard, _editor.PreviewModel.AspectType);
        }

        [Fact]
        public void ModifyMakesTheMovieShownAgainOrCutsItInTheManualMode()
        {
            Start(true, ("a.jpg", Day), ("b.jpg", Day.AddDays(1)));
            List<uint> ids = Items().Select(item => item.RecordID).OrderBy(id => id).ToList();
            _model.SelectedFilesInGroups = new Dictionary<int, List<uint>> { { 0, ids.Take(1).ToList() } };
            _model.ExecuteCreateCommand(new ModeSetting { CreateMode = CreateModeEnum.MODE_CUSTOM, CustomIntervalSecond = 3 });
            uint docId = _editor.Document.DocumentId;
            TimelineModel timeline = (TimelineModel)_editor.TimelineModel;

            // What LibraryView's Create button runs once the library knows what the movie uses.
            _model.SelectedFilesInGroups = new Dictionary<int, List<uint>> { { 0, ids } };
            _model.ExecuteModifyCommand(new ModeSetting { CreateMode = CreateModeEnum.MODE_CUSTOM, CustomIntervalSecond = 1 });
            Wait(() => timeline.Sequence.GetTrack(0).GetClipCount() == 2 && _model.UsedInTLList.Count == 2);
            Assert.Equal(docId, _editor.Document.DocumentId);
            Assert.Equal(2.0, (double)timeline.Sequence.GetDuration(), 3);

            // The manual mode, as its radio button sets it, and a range marked in the preview.
            _model.RefreshCreateMode(CreateModeEnum.MODE_MANUAL);
            _editor.PreviewModel.CutClipPosList.Add(new CutClipPos { MarkInPos = 0.5, MarkOutPos = 1.5 });
            _model.ExecuteModifyCommand(new ModeSetting { CreateMode = CreateModeEnum.MODE_MANUAL });
            Assert.NotEqual(docId, _editor.Document.DocumentId);
            Assert.Equal(1.0, (double)timeline.Sequence.GetDuration(), 3);
        }

        [Fact]
        public void MovieCarriesItsMusicOnTheBackgroundTrackAndTheRendererChoices()
        {
            Start(true, ("a.jpg", Day), ("b.jpg", Day.AddDays(1)));
            DbFileRecord music = new DbFileRecord { FullPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp3"), AssetType = DbAssetManager.MusicAsset, Duration = 30 };
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(music));
            _model.SelectedFilesInGroups = new Dictionary<int, List<uint>> { { 0, Items().Select(item => item.RecordID).ToList() } };
            _model.ExecuteCreateCommand(new ModeSetting { IsBGMusicEnable = true, BackgroundMusicID = music.Id, IsTransitionEnable = true });

            // Cut to the two pictures' four seconds.
            ITrack track = ((TimelineModel)_editor.TimelineModel).Sequence.GetTrack(1);
            Assert.Equal(TrackType.TrackType_BG, track.GetTrackType());
            Assert.Equal(music.Guid, track.GetClip(0).As<IMediaExtern>().MediaGuid);
            Assert.Equal(4.0, (double)track.GetDuration(0), 3);

            IExporter exporter = PublicInterface.Get<IExporterController>().CreateExporter();
            ExportSetting setting = new ExportSetting { DocID = _editor.Document.DocumentId, FilePath = Path.GetTempFileName() };
            exporter.Export(setting);
            Wait(() => exporter.GetExportingInfo().Status == ExportStatus.STATUS_DONE);
            Assert.EndsWith("on: IsTransitionEnable", File.ReadLines(setting.FilePath).First());
        }
}
}
