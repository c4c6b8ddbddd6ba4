using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        private LibraryModel _model;

        public LibraryTests()
        {
            if (PublicInterface.Get<IAssetDb>() == null)
            {
                // The engine registration publishes the database, here one in a temp folder.
                Environment.SetEnvironmentVariable("HIGHLIGHTREEL_DATA", Path.Combine(Path.GetTempPath(), "hr-lib-" + Guid.NewGuid().ToString("N")));
                ExtenderManager manager = new ExtenderManager { Folder = AppDomain.CurrentDomain.BaseDirectory, Pattern = "SmartMovieLibrary.dll" };
                Assert.Equal(ExtenderManager.Result.Ok, manager.Initialize(true));
            }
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
            string dir = Path.Combine(Path.GetTempPath(), "hr-lib-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string[] assets = files.Select(file =>
            {
                string path = Path.Combine(dir, file.Name);
                File.WriteAllText(path, file.Name);
                File.SetLastWriteTime(path, file.Date);
                return path;
            }).ToArray();
            PublicInterface.Publish<IStartInfo>(new StartInfo { HasStartInfo = true, FolderName = dir, Assets = assets });
            ClassTypeImplementingInterface.Publish<ILibraryModel>(typeof(LibraryModel));
            _model = (LibraryModel)ClassTypeImplementingInterface.CreateInstance<ILibraryModel>();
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

            // Tag's delete once its message box is answered.
            db.DeleteTagRecords(id);
            tag.RaisePropertyChanged("RefreshTags");
            Assert.False(_model.FolderModel.RefreshTagSelected(id));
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
        public void VideoFilterLeavesThePhotos()
        {
            Start(("a.jpg", Day), ("b.mp4", Day));
            _model.VideoButtonState = false;
            Wait(() => Items().Count == 1);
            Assert.Equal(DbAssetManager.PictureAsset, PublicInterface.Get<IAssetDbQuery>().GetDbObject(Items()[0].RecordID).AssetType);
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
    }
}
