/*
 * TagEditorModel keeps an observable list of Tag nodes of one TagType in step with TagsTable,
 * keeps a single one of them selected, and keeps their file counts current. The parameterless
 * constructor starts a worker thread. That thread waits for the main window, then on the UI
 * dispatcher makes sure tag 0 exists, creates and imports any start-info folder, and loads the
 * tags. After that it polls a request flag every 10 ms. Database changes, import progress and
 * selection changes only raise that flag. The worker then counts files off the UI thread and posts
 * the results back through the dispatcher. Shutdown stops the loop and waits for the thread to
 * end.
 */
namespace SmartMovie
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows.Threading;

    public class TagEditorModel : Model
    {
        public delegate bool PreDeleteTagEventHandler(List<uint> recordIDs, ref List<uint> intersectList);

        /// <summary>
        /// This is set once the start-info folder has been selected, so that step runs at most once
        /// per model.
        /// </summary>
        protected bool _initial;
        protected TagType _tagType;
        /// <summary>
        /// This is true while a selection change is being spread to the other tags. Derived classes
        /// can read it because it is protected.
        /// </summary>
        protected bool _isDealingSelect;
        /// <summary>
        /// Any number of requests made before the worker's next pass collapse into one recount.
        /// </summary>
        private bool _queryRefreshFiles = false;
        private bool _shutdown = false;
        private Thread _dbQueryThread;
        private Dispatcher _uiDispatcher;
        /// <summary>
        /// This is set on the UI thread each time the "all" folder's count arrives, and it makes
        /// the next pass recount every folder.
        /// </summary>
        private bool _isNeedRefreshAllFolder;

        /// <summary>
        /// Additions and removals happen under a lock on this collection, so that RefreshFileCount
        /// can copy it from the worker thread.
        /// </summary>
        protected ObservableCollection<Tag> _tags = new ObservableCollection<Tag>();

        public event Tag.PreDeleteTagEventHandler PreDeleteTagEvent;

        public TagEditorModel()
        {
            _dbQueryThread = new Thread(new ThreadStart(this.DbQueryEntry));
            _dbQueryThread.Start();

            var query = PublicInterface.Get<IAssetDbQuery>();
            query.AssetDbChanged += new EventHandler<AssetDbChangedEventArgs>(this.OnAssetDbChanged);
            // The dispatcher captured here belongs to the thread that builds the model, so the
            // worker's BeginInvoke calls run on that thread.
            _uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            var manager = PublicInterface.Get<IImportManager>();
            manager.ImportProgress += new ImportProgressEventHandler(Manager_ImportProgress);
        }

        /// <summary>
        /// This constructor does not chain to the parameterless one. No worker is started, no
        /// events are subscribed, and _uiDispatcher is left unset.
        /// </summary>
        public TagEditorModel(TagType type)
        {
            this.TagType = type;
        }

        private void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            // The import check runs on the UI thread, and changes made while an import is running
            // do not request a count from this handler.
            _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                var importManager = PublicInterface.Get<IImportManager>();
                if (importManager.IsImport == false)
                {
                    this.TryRefreshFileCount();
                }
            }
            ));
        }

        /// <summary>
        /// During an import, counts are requested when face IDs are set or when the last file
        /// finishes (RemainFiles is 0), not after every file.
        /// </summary>
        private void Manager_ImportProgress(ImportProgressEventArgs args)
        {
            if (args.IsSetFaceIDs)
            {
                TryRefreshFileCount();
            }
            else
            {
                if (args.RemainFiles == 0)
                {
                    TryRefreshFileCount();
                }
            }
        }

        /// <summary>
        /// Every tag the model creates reports its property changes and delete requests back to
        /// this model.
        /// </summary>
        private Tag CreateTag()
        {
            Tag tag = new Tag();
            tag.PropertyChanged += new PropertyChangedEventHandler(Tag_PropertyChanged);
            tag.PreDeleteTagEvent += new Tag.PreDeleteTagEventHandler(Tag_PreDeleteTagEvent);
            return tag;
        }

        /// <summary>
        /// This forwards the tag's request to the model's subscriber. With none, it returns false,
        /// and the tag deletes its records one by one.
        /// </summary>
        private bool Tag_PreDeleteTagEvent(List<uint> recordIDs, ref List<uint> intersectList)
        {
            if (this.PreDeleteTagEvent != null)
            {
                return this.PreDeleteTagEvent(recordIDs, ref intersectList);
            }

            return false;
        }

        private void Tag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Tag tag = sender as Tag;
            // Selecting one tag clears the others, and each of those clears re-enters this handler
            // with IsSelected false. For example, if A was selected and B is chosen, A's change
            // also raises SelectedTag and requests a recount.
            if (e.PropertyName == "IsSelected")
            {
                _isDealingSelect = true;
                if (tag.IsSelected)
                {
                    var importManager = PublicInterface.Get<IImportManager>();
                    if (importManager == null)
                    {
                        return;
                    }

                    // The import manager is told which folder is current before the other tags are
                    // cleared.
                    importManager.CurSelectFolderID = tag.TagID;
                    foreach (Tag t in _tags)
                    {
                        if (t != tag)
                        {
                            t.IsSelected = false;
                        }
                    }
                }
                _isDealingSelect = false;
                this.OnPropertyChanged("SelectedTag");
                this.TryRefreshFileCount();
            }
            else
            {
                if (e.PropertyName == "RefreshTags")
                {
                    this.RefreshTags();
                }
            }
        }

        /// <summary>
        /// This reloads the tag IDs for the current TagType, adds a Tag for each new ID in query
        /// order and drops tags whose IDs have gone. It passes both lists to UpdateTagsOverride and
        /// then makes sure something is selected. For example, with _tags holding {0,3,5} and a
        /// query returning {0,5,7}, tag 7 is added and tag 3 is removed.
        /// </summary>
        public void RefreshTags()
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            string sql = string.Format("select tagid from TagsTable where tagType={0};", (int)_tagType);
            List<uint> results = query.Query(sql);
            if (results == null)
            {
                return;
            }

            List<Tag> addedTags = new List<Tag>();
            List<Tag> removedTags = new List<Tag>();
            foreach (uint tagID in results)
            {
                Tag tag = _tags.FirstOrDefault(item => item.TagID == tagID);
                if (tag == null)
                {
                    tag = this.CreateTag();
                    tag.TagID = tagID;

                    // Tag 0 is the "all" folder, which is not sortable and is marked with IsAll.
                    if(tagID==0)
                    {
                        tag.IsSortEnable = false;
                        tag.IsAll = true;
                    }
                    lock (_tags)
                    {
                        _tags.Add(tag);
                    }
                    addedTags.Add(tag);
                }
            }

            // The index moves forward only when nothing was removed, because RemoveAt shifts the
            // next tag into the current slot.
            for (int i = 0; i < _tags.Count; )
            {
                if (!results.Contains(_tags[i].TagID))
                {
                    removedTags.Add(_tags[i]);
                    lock (_tags)
                    {
                        _tags.RemoveAt(i);
                    }
                }
                else
                {
                    i++;
                }
            }
            this.UpdateTagsOverride(addedTags, removedTags);
            this.CheckSelectFirst();
        }

        private void TryRefreshFileCount()
        {
            _queryRefreshFiles = true;
        }

        /// <summary>
        /// This is the worker thread's entry point. Only the polling loop runs on this thread, and
        /// the database setup and first load are posted to the UI thread.
        /// </summary>
        private void DbQueryEntry()
        {
            var desktop = PublicInterface.Get<IDesktop>();
            desktop.WaitForWindowShown();

            _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
             {
                 var assetDB = PublicInterface.Get<IAssetDb>();

                int tagID = 0;
                IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
                string sql = string.Format("select count(tagid) from TagsTable where TagID='{0}';", tagID);
                List<uint> queryResult = query.Query(sql);
                // The "all" folder is created when the count query fails, returns no single row,
                // or returns 0.
                if (queryResult == null || queryResult.Count != 1 || queryResult[0] == 0)
                {
                    string name = StringTranslator.GetString("Library.LibraryInitialFolder.All");
                    assetDB.CreateTag(name, TagType.Folder);
                }

                IStartInfo start = PublicInterface.Get<IStartInfo>();
                if (start.HasStartInfo)
                {
                    // A folder named in the start info is created up front, and CheckSelectFirst
                    // selects it later. The script's media are imported into it.
                    int id = assetDB.CreateTag(start.FolderName, TagType.Folder);
                    PublicInterface.Get<IImportManager>().ImportFiles(start.Assets, (uint)id);
                }
                this.RefreshTags();
             }
            ));

            // The loop clears the flag before counting, so a request that arrives during a pass
            // triggers one more pass.
            while (_shutdown == false)
            {
                if (_queryRefreshFiles)
                {
                    _queryRefreshFiles = false;
                    this.RefreshFileCount();
                }
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs on the worker thread and reads a copy of _tags there, taken under the lock that
        /// RefreshTags changes it under. Only FileCount and IsInitCountText are written, and those
        /// go back through the dispatcher.
        /// </summary>
        public void RefreshFileCount()
        {
            uint fileListTagID = UInt32.MaxValue;

            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            if (query == null)
            {
                return;
            }

            List<Tag> tags;
            lock (_tags)
            {
                tags = _tags.ToList();
            }
            // The flag is taken and cleared before counting, so an "all" result queued during
            // this pass always makes the next pass recount every folder.
            bool refreshAllFolder = _isNeedRefreshAllFolder;
            _isNeedRefreshAllFolder = false;
            foreach (Tag tag in tags)
            {
                // A tag is counted if it is selected, has never been counted, is the "all" folder,
                // or a full recount is due.
                if (tag.IsSelected || !tag.IsInitCountText || tag.IsAll || refreshAllFolder)
                {
                    fileListTagID = tag.TagID;

                    string sql = string.Empty;
                    if (tag.IsAll)
                    {
                        // The "all" folder counts every record whose DataType is a picture or a
                        // video, not records joined to a tag.
                        string dataTypeValue = string.Format("{0},{1}", DbAssetManager.PictureAsset, DbAssetManager.VideoAsset);
                        sql += string.Format("select a.recordid from MainRecords a, RecordPropertys b where " +
                            "a.RecordID=b.RecordID and b.PropertyName='DataType' and b.PropertyValue in ({0})", dataTypeValue);
                    }
                    else
                    {
                        sql += string.Format("select a.recordid from MainRecords a, RecordPropertys b where " +
                            "a.RecordID=b.RecordID and b.PropertyName='Tag' and b.PropertyValue='{0}'", tag.TagID);
                    }

                    List<uint> results = query.Query(sql);
                    // A failed count leaves the folder's count as it was.
                    if (results == null)
                    {
                        continue;
                    }

                    // Each iteration captures its own tag and results, so every posted update
                    // writes to the right folder.
                    this._uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            tag.FileCount = results.Count;
                            tag.IsInitCountText = true;
                            if(tag.IsAll)
                            {
                                // Because this is set on every completed "all" count, the next
                                // pass after any count of the "all" folder recounts all folders.
                                _isNeedRefreshAllFolder = true;
                            }
                        }
                   ));
                }
            }
        }

        /// <summary>
        /// Blocks until the worker loop sees _shutdown and exits, which is within about 10 ms. A
        /// model made with the TagType constructor has no worker to wait for.
        /// </summary>
        public override bool Shutdown()
        {
            _shutdown = true;
            while (_dbQueryThread != null && _dbQueryThread.IsAlive)
            {
                System.Threading.Thread.Sleep(10);
            }
            return base.Shutdown();
        }

        /// <summary>
        /// This returns at once if a tag is already selected. Otherwise it tries the start-info
        /// folder (only once), then the tag ID saved in settings, and finally the first tag.
        /// </summary>
        private void CheckSelectFirst()
        {
            foreach (Tag t in _tags)
            {
                if (t.IsSelected)
                {
                    return;
                }
            }

            IStartInfo start = PublicInterface.Get<IStartInfo>();
            if (!_initial && start.HasStartInfo)
            {
                _initial = true;
                var assetDB = PublicInterface.Get<IAssetDb>();
                var tagID = assetDB.CreateTag(start.FolderName, TagType.Folder);
                if (this.RefreshTagSelected((uint)tagID))
                {
                    return;
                }
            }

            if (_tags.Count > 0)
            {
                var settings = PublicInterface.Get<ISettings>();
                if (settings != null)
                {
                    // If no setting is stored, the default 0 selects the "all" folder when it is
                    // in the list.
                    uint savedTagID = settings.ReadSettingUInt("Library", "TagID", 0);
                    bool found = false;
                    foreach (Tag item in _tags)
                    {
                        if (item.TagID == savedTagID)
                        {
                            item.IsSelected = true;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        // When the saved ID matches no tag, the first tag is selected and its ID
                        // is saved in its place.
                        _tags[0].IsSelected = true;
                        settings.WriteSettingUInt("Library", "TagID", _tags[0].TagID);
                    }
                }
            }
        }
        
        /// <summary>
        /// Derived models receive the tags added and removed on each RefreshTags call. Either list
        /// can be empty.
        /// </summary>
        protected virtual void UpdateTagsOverride(List<Tag> addedTags, List<Tag> removedTags)
        {
        }

        /// <summary>
        /// Setting IsSelected goes through Tag_PropertyChanged, which clears the other selections.
        /// This returns false when no tag has the given ID.
        /// </summary>
        public bool RefreshTagSelected(uint tagID)
        {
            foreach (Tag tag in _tags)
            {
                if (tag.TagID == tagID)
                {
                    tag.IsSelected = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changing the type does not reload anything. RefreshTags uses it on its next call.
        /// </summary>
        public TagType TagType
        {
            get
            {
                return _tagType;
            }
            set
            {
                if (_tagType != value)
                {
                    _tagType = value;
                }
            }
        }

        /// <summary>
        /// This returns the first selected tag in list order, or null when none is selected.
        /// </summary>
        public Tag SelectedTag
        {
            get
            {
                foreach (Tag tag in _tags)
                {
                    if (tag.IsSelected)
                    {
                        return tag;
                    }
                }
                return null;
            }
        }
    }
}
