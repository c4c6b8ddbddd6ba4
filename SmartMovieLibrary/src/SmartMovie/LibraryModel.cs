/*
 * Builds and publishes the library view. It reads records from the asset database, keeps those
 * that match the selected folder tag, the media-type buttons and the favorite, used and selected
 * toggles, and buckets them into LibraryGroup lists by year, month, day, file type, face or a
 * single group. Setters for grouping, sorting and filters call TryRefreshDbItems, which only
 * raises a flag. A background thread started in the constructor polls that flag, runs
 * RefreshDbItems and GetGroups, and posts the finished list to the UI dispatcher as Groups, with
 * _isNotify allowing one pending hand-off at a time. Shutdown sets _shutdown and waits for that
 * thread to exit. Many UI actions are forwarded only as property-changed notifications whose names
 * the view listens for, and view settings are persisted under the "Library" section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SmartMovie
{
    /// <summary>
    /// The model passes itself to each LibraryGroup as GroupSettings, LibraryFunctions and Model,
    /// so groups call back here for selection, merging and display ratio.
    /// </summary>
    public class LibraryModel : Model, ILibraryModel, IPublicInterface, IModel, INotifyPropertyChanged, IGroupSettings, ILibraryFunctions
    {
        /// <summary>
        /// Must run on the UI thread, because Dispatcher.CurrentDispatcher returns the dispatcher
        /// of the calling thread and every hand-off of Groups is posted to it. The started thread
        /// does nothing until some caller sets the refresh flag.
        /// </summary>
        public LibraryModel()
        {
            log.OutputLog("\t new LibraryModel start");
            log.StartWatch();
            // The folder model is created before the query thread starts, because GetGroups reads
            // FolderID and SelectedTag through it.
            _folderModel = new LibraryFolderEditorModel();
            _folderModel.TagType = TagType.Folder;
            // A change of SelectedTag reloads the groups; see _folderModel_PropertyChanged.
            _folderModel.PropertyChanged += new PropertyChangedEventHandler(_folderModel_PropertyChanged);
            // Deleting a tag is vetoed when any of its records is in UsedInTLList.
            _folderModel.PreDeleteTagEvent += new Tag.PreDeleteTagEventHandler(_folderModel_PreDeleteTagEvent);
            AddNestedModel(_folderModel);

            // Captured before the thread starts so RefreshDbItems can marshal results back to this
            // thread.
            _uiDispatcher = Dispatcher.CurrentDispatcher;
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // Shutdown sets _shutdown.
            _dbQueryThread = new Thread(DbQueryEntry);
            _dbQueryThread.Start();

            //refresh LIbrary
            IAssetDbQuery db = PublicInterface.Get<IAssetDbQuery>();
            // Database changes can arrive on any thread; the handler re-posts them to the UI
            // dispatcher.
            db.AssetDbChanged += new EventHandler<AssetDbChangedEventArgs>(Query_AssetDbChanged);

            _deleteCommand = new ModelCommand(ExecuteDelete);
            _deleteAllCommand = new ModelCommand(ExecuteDeleteAll);
            _addToNewGroupCommand = new ModelCommand(ExecuteAddToNewGroup);
            _moveToNewGroupCommand = new ModelCommand(ExecuteMoveToNewGroup);
            _removeFromThisGroupCommand = new ModelCommand(ExecuteRemoveFromThisGroup);

            // The favorite list is read once here; afterwards it changes only through the
            // FavoriteList setter.
            InitFavoriteList();
            IImportManager importManager = PublicInterface.Get<IImportManager>();
            // Import progress decides when face groups are regenerated and when the view reloads
            // after an import.
            importManager.ImportProgress += new ImportProgressEventHandler(Manager_ImportProgress);

            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings!=null)
            {
                // This goes through the ItemDisplayRatio property, so the value is written
                // straight back to settings and pushed to the still empty Groups list.
                ItemDisplayRatio = settings.ReadSettingDouble("Library", "ItemsRatio", ItemDisplayRatioDefine.DisplayRatio);
                // The grouping, sort and filters come back as they were saved.
                _groupType = (GroupByEnum)settings.ReadSettingInt("Library", "GroupByIndex", (int)_groupType);
                // Backing fields are assigned directly so the setters do not write the values back
                // or queue refreshes during construction.
                _sortType = (SortByEnum)settings.ReadSettingInt("Library", "SortByIndex", (int)_sortType);
                _sortDirection = (SortDirection)settings.ReadSettingInt("Library", "SortDirection", (int)_sortDirection);
                _videoButtonState = settings.ReadSettingBool("Library", "VideoFilter", _videoButtonState);
                _photoButtonState = settings.ReadSettingBool("Library", "PhotoFilter", _photoButtonState);
                _favoriteButtonState = settings.ReadSettingBool("Library", "FavoriteFilter", _favoriteButtonState);
            }
            log.OutputLog("\t new LibraryModel done: {0}ms", log.TotalElapsedTime);
        }

        /// <summary>
        /// Counts TagsTable rows whose TagID is 0. Returns true only when the query yields exactly
        /// one value and that count is non-zero; a null or empty result gives false.
        /// </summary>
        private bool IsInitialFolderExist()
        {
            int genFolderID = 0;
            IAssetDbQuery db = PublicInterface.Get<IAssetDbQuery>();
            string sqlCmd = string.Format("select count(tagid) from TagsTable where TagID='{0}';", genFolderID);
            List<uint> res = db.Query(sqlCmd);
            return res != null && res.Count == 1 && res[0] != 0;
        }

        /// <summary>
        /// Passes IsReCalcLabel straight on as the argument of GenerateFaceGroupEvent. A reload is
        /// requested only when face IDs were set or no files remain, so intermediate progress does
        /// not rebuild the groups.
        /// </summary>
        private void Manager_ImportProgress(ImportProgressEventArgs args)
        {
            if (args.IsReCalcLabel)
            {
                GenerateFaceGroupEvent.Invoke(true);
            }
            else
            {
                GenerateFaceGroupEvent.Invoke(false);
            }

            if (args.IsSetFaceIDs)
            {
                TryRefreshDbItems();
                return;
            }
            if (args.RemainFiles == 0)
            {
                TryRefreshDbItems();
            }
        }

        /// <summary>
        /// Only SelectedTag matters here. FolderID is derived from it, so its change notification
        /// is raised by hand.
        /// </summary>
        private void _folderModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedTag")
            {
                TryRefreshDbItems();
                OnPropertyChanged("FolderID");
            }
        }

        /// <summary>
        /// Returns through the ref parameter the records of the tag that are in the used list.
        /// Deletion may proceed only when that list is empty; for example records {1,2,3} with used
        /// {2,5} give intersectList {2} and false.
        /// </summary>
        private bool _folderModel_PreDeleteTagEvent(List<uint> recordIDs, ref List<uint> intersectList)
        {
            intersectList = recordIDs.Intersect(_usedInTLList).ToList();
            return intersectList.Count == 0;
        }

        void ExecuteDelete(object parameter)
        {
            DeleteSelectedFiles();
        }

        /// <summary>
        /// Asks for confirmation, then collects either every MainRecords ID (FolderID is 0 or
        /// uint.MaxValue) or the records tagged with the current folder. When the
        /// PreDeleteDBItemsEvent handler approves, the whole folder is cleared with
        /// DeleteAllRecords. Otherwise the IDs the handler returned in filterResult are kept, the
        /// rest are deleted, and a message reports how many were kept.
        /// </summary>
        void ExecuteDeleteAll(object parameter)
        {
            IAssetDbQuery db = PublicInterface.Get<IAssetDbQuery>();
            if (db == null) return;

            string msg = StringTranslator.GetString("Library.Items.Delete");
            string detail = StringTranslator.GetString("Library.Items.DeleteThumbnail");
            HRMessageBox msgBox = new HRMessageBox();
            if (msgBox.Show(msg, detail, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                string sqlDelete = "select recordid from MainRecords;";
                if (FolderID != 0u && FolderID != uint.MaxValue)
                    sqlDelete = string.Format("SELECT RecordID from RecordPropertys WHERE PropertyName='Tag' and PropertyValue in ({0});", FolderID);

                List<uint> results = db.Query(sqlDelete);
                List<uint> filterResult = new List<uint>();
                IAssetDb assetDb = PublicInterface.Get<IAssetDb>();
                // With no subscriber the condition is false and filterResult stays empty, so all
                // collected IDs go to DeleteRecords and the message reports 0.
                if (PreDeleteDBItemsEvent != null && PreDeleteDBItemsEvent(results, ref filterResult))
                {
                    assetDb.DeleteAllRecords(FolderID);
                    TryRefreshDbItems();
                    return;
                }

                for (int i = 0; i < filterResult.Count; i++)
                {
                    results.Remove(filterResult[i]);
                }
                assetDb.DeleteRecords(results.ToArray(), FolderID);
                TryRefreshDbItems();
                string caption = StringTranslator.GetString("DeleteFilesErrorCaptionString");
                string tip = string.Format(StringTranslator.GetString("DeleteFilesErrorString"), filterResult.Count);
                HRMessageBox box = new HRMessageBox();
                box.Show(caption, tip, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// These three commands do no work here; they only raise notifications that a listener acts
        /// on.
        /// </summary>
        void ExecuteAddToNewGroup(object parameter)
        {
            OnPropertyChanged("AddToNewGroup");
        }

        void ExecuteMoveToNewGroup(object parameter)
        {
            OnPropertyChanged("MoveToNewGroup");
        }
        void ExecuteRemoveFromThisGroup(object parameter)
        {
            OnPropertyChanged("RemoveFromThisGroup");
        }

        /// <summary>
        /// Marshalled to the UI thread before checking the import state. While an import runs the
        /// reload is skipped, because Manager_ImportProgress requests one when the import finishes.
        /// </summary>
        void Query_AssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            _uiDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                IImportManager importManager = PublicInterface.Get<IImportManager>();
                if (!importManager.IsImport)
                {
                    TryRefreshDbItems();
                }
            }));
        }

        #region IPublicInterface
        public string Description
        {
            get { return "Library"; }
        }
        #endregion

        #region ILibraryModel

        /// <summary>
        /// Handlers receive the candidate record IDs and return true to allow deleting all of them;
        /// otherwise they list the IDs to keep in the ref argument.
        /// </summary>
        public event PreDeleteDBItemsEventHandler PreDeleteDBItemsEvent;
        public event CreateCommandEventHandler CreateCommandEvent;
        public event CreateCommandEventHandler ModifyCommandEvent;
        public event RefreshCreateModeEventHandler RefreshCreateModeEvent;
        public event GenerateFaceGroupEventHandler GenerateFaceGroupEvent;

        /// <summary>
        /// Replaced as a whole on the UI thread by RefreshDbItems; do not mutate it from the query
        /// thread.
        /// </summary>
        public List<LibraryGroup> Groups
        {
            get { return _groups; }
        }
        /// <summary>
        /// Keys are face IDs (-1 outside face grouping) and values are record IDs. The setter
        /// compares references, so changing the same dictionary in place raises no notification.
        /// </summary>
        public Dictionary<int, List<uint>> SelectedFilesInGroups
        {
            get
            {
                return _selectedFilesInGroups;
            }
            set
            {
                if (_selectedFilesInGroups != value)
                {
                    _selectedFilesInGroups = value;
                    OnPropertyChanged("SelectedFilesInGroups");
                }
            }
        }

        /// <summary>
        /// Rebuilds the groups synchronously on the caller's thread with every filter ignored,
        /// running all the database queries of GetGroups. Records are keyed by the group's FaceID
        /// in face mode, otherwise all under -1, and each ID is listed once per key. A record in
        /// face groups 3 and 5 yields {3:[id],5:[id]}; in Month mode it yields {-1:[id]}. The call
        /// also clears RefreshSelectStateWithFaceID as a side effect of GetGroups.
        /// </summary>
        public Dictionary<int, List<uint>> DisplayResult
        {
            get
            {
                Dictionary<int, List<uint>> result = new Dictionary<int, List<uint>>();
                List<LibraryGroup> groups = GetGroups(true);
                foreach (var group in groups)
                {
                    int faceID = GroupType == GroupByEnum.Face ? group.FaceID : -1;
                    foreach (var item in group.DBItems)
                    {
                        if (!result.ContainsKey(faceID))
                        {
                            result.Add(faceID, new List<uint>());
                        }

                        if (!result[faceID].Contains(item.RecordID))
                        {
                            result[faceID].Add(item.RecordID);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Stored only; the setter raises no notification and triggers no reload.
        /// </summary>
        public Dictionary<int, List<uint>> UsedFilesInTLDic
        {
            get
            {
                return _usedFilesInTLDic;
            }
            set
            {
                if (_usedFilesInTLDic != value)
                {
                    _usedFilesInTLDic = value;
                }
            }
        }

        /// <summary>
        /// Clearing the selection raises "SelectedFileEmpty" instead of "SelectedFile", so
        /// listeners can tell the two cases apart.
        /// </summary>
        public DbFileRecord SelectedFile
        {
            get { return _selectedFile; }
            set
            {
                if (_selectedFile != value)
                {
                    _selectedFile = value;
                    if (_selectedFile == null)
                    {
                        OnPropertyChanged("SelectedFileEmpty");
                        return;
                    }
                    OnPropertyChanged("SelectedFile");
                }
            }
        }

        /// <summary>
        /// Returns the live list kept by AddPreviewRecordIDList, not a copy.
        /// </summary>
        public List<uint> PreviewRecordIDList
        {
            get { return _previewRecordIDList; }
        }

        public List<uint> FilterResult
        {
            get { return _filterResult; }
            // Requests a reload on every assignment, even when the same list is set again.
            set
            {
                _filterResult = value;
                TryRefreshDbItems();
            }
        }

        public bool IsDisplayFilterResult
        {
            get
            {
                return _displayFilterResult;
            }
            set
            {
                if (_displayFilterResult != value)
                {
                    _displayFilterResult = value;
                    OnPropertyChanged("IsDisplayFilterResult");
                    TryRefreshDbItems();
                }
            }
        }

        /// <summary>
        /// Only raises the flag, so it is cheap and callable from any thread. Several calls before
        /// the query thread wakes collapse into one rebuild, and Groups is not yet updated when
        /// this returns.
        /// </summary>
        public void TryRefreshDbItems()
        {
            _queryRefreshDB = true;
        }

        /// <summary>
        /// Polls every 10 ms. The flag is cleared before the rebuild, so a request that arrives
        /// during RefreshDbItems causes one more pass instead of being lost.
        /// </summary>
        void DbQueryEntry()
        {
            while (!_shutdown)
            {
                if (!_queryRefreshDB)
                {
                    Thread.Sleep(10);
                    continue;
                }
                _queryRefreshDB = false;
                RefreshDbItems();
            }
        }

        /// <summary>
        /// Reuses existing LibraryItem objects in place and only adds or trims the tail. For
        /// example 5 items and 3 results reassign the first 3 and remove the last 2; 1 item and 3
        /// results reuse one and add two.
        /// </summary>
        void RefreshList(ref List<LibraryItem> items, List<uint> results)
        {
            for (int i = 0; i < results.Count; i++)
            {
                if (items.Count > i)
                {
                    items[i].RecordID = results[i];
                    items[i].Model = this;
                }
                else
                {
                    items.Add(new LibraryItem { RecordID = results[i], Model = this });
                }
            }

            while (items.Count > results.Count)
            {
                items.RemoveAt(results.Count);
            }
        }

        /// <summary>
        /// Set to true whenever GroupType changes; this class only stores it.
        /// </summary>
        public bool IsRetainSelectState
        {
            get
            {
                return _isRetainSelectState;
            }
            set
            {
                if (_isRetainSelectState != value)
                {
                    _isRetainSelectState = value;
                }
            }
        }
        /// <summary>
        /// Makes the face branch of GetGroups test selection per face. GetGroups resets it to false
        /// after its record loop, so it affects one build only.
        /// </summary>
        public bool RefreshSelectStateWithFaceID
        {
            get
            {
                return _refreshSelectStateWithFaceID;
            }
            set
            {
                if (_refreshSelectStateWithFaceID != value)
                {
                    _refreshSelectStateWithFaceID = value;
                }
            }
        }
        /// <summary>
        /// Persisted as an integer index and followed by a reload. A change of grouping also sets
        /// _isRetainSelectState.
        /// </summary>
        public GroupByEnum GroupType
        {
            get { return _groupType; }
            set
            {
                if (_groupType != value)
                {
                    _groupType = value;
                    OnPropertyChanged("GroupType");
                    _isRetainSelectState = true;
                    ISettings settings = PublicInterface.Get<ISettings>();
                    if (settings != null)
                    {
                        settings.WriteSettingInt("Library", "GroupByIndex", (int)GroupType);
                    }
                    TryRefreshDbItems();
                }
            }
        }

        /// <summary>
        /// Setting the current sort type again flips SortDirection instead. For example, Name with
        /// Order set to Name becomes Name with ReverseOrder, and the SortDirection setter persists
        /// that and requests the reload.
        /// </summary>
        public SortByEnum SortType
        {
            get { return _sortType; }
            set
            {
                if (_sortType != value)
                {
                    _sortType = value;
                    OnPropertyChanged("SortType");
                    ISettings settings = PublicInterface.Get<ISettings>();
                    if (settings != null)
                    {
                        settings.WriteSettingInt("Library", "SortByIndex", (int)SortType);
                    }
                    TryRefreshDbItems();
                }
                else
                {

                    SortDirection = SortDirection == SortDirection.Order ? SortDirection.ReverseOrder : SortDirection.Order;
                }
            }
        }

        public SortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (_sortDirection != value)
                {
                    _sortDirection = value;
                    OnPropertyChanged("SortDirection");
                    ISettings settings = PublicInterface.Get<ISettings>();
                    if (settings != null)
                    {
                        settings.WriteSettingInt("Library", "SortDirection", (int)SortDirection);
                    }
                    TryRefreshDbItems();
                }
            }
        }

        /// <summary>
        /// uint.MaxValue means no tag is selected. In the face code it is cast to int, which in
        /// C#'s default unchecked context turns uint.MaxValue into -1.
        /// </summary>
        public uint FolderID
        {
            get
            {
                if (_folderModel.SelectedTag != null)
                {
                    return _folderModel.SelectedTag.TagID;
                }
                return uint.MaxValue;
            }
        }

        public bool IsDBLoaded
        {
            get { return _isDBLoaded; }
        }

        /// <summary>
        /// Builds the full group list in this order: an SQL query by folder and media type, the
        /// used, favorite and selected filters (skipped when ignoreFilter is true), bucketing by
        /// GroupType, the face-only post-processing, sorting, and finally the select-all and
        /// checkbox states. Returns null when there is no query service or the query yields null.
        /// </summary>
        private List<LibraryGroup> GetGroups(bool ignoreFilter)
        {
            List<uint> results = new List<uint>();
            IAssetDbQuery db = PublicInterface.Get<IAssetDbQuery>();
            if (db == null)
            {
                return null;
            }
            string sqlStr = string.Empty;
            // With no tag selected sqlStr stays empty and only the media-type query below is run.
            if (FolderID != uint.MaxValue)
            {
                // The "all" tag selects every record instead of joining on the Tag property.
                if (_folderModel.SelectedTag.IsAll)
                {
                    sqlStr += string.Format("select recordid from MainRecords");
                }
                else
                {
                    sqlStr += string.Format("select a.recordid from MainRecords a, RecordPropertys b where a.RecordID=b.RecordID and b.PropertyName='Tag' and b.PropertyValue='{0}'", FolderID);
                }
            }

            // ignoreFilter always selects both media types. Otherwise photos only, videos only or
            // both follow the two buttons. With both buttons off allAssetStr stays null, which
            // string.Format writes as an empty IN list.
            string allAssetStr = null;
            if (!ignoreFilter && VideoButtonState == false && PhotoButtonState == true)
            {
                allAssetStr = string.Format("{0}", DbAssetManager.PictureAsset);
            }
            else if (!ignoreFilter && PhotoButtonState == false && VideoButtonState == true)
            {
                allAssetStr = string.Format("{0}", DbAssetManager.VideoAsset);
            }
            else if (ignoreFilter || (PhotoButtonState == true && VideoButtonState == true))
            {
                allAssetStr = string.Format("{0},{1}", DbAssetManager.PictureAsset, DbAssetManager.VideoAsset);
            }

            string dataTypeStr = string.Format("select a.recordid from MainRecords a, RecordPropertys b where a.RecordID=b.RecordID and b.PropertyName='DataType' and b.PropertyValue in ({0})", allAssetStr);
            if (string.IsNullOrEmpty(sqlStr))
            {
                sqlStr = dataTypeStr + ";";
            }
            else
            {
                // Both queries become derived tables joined on recordid, so the result is their
                // intersection.
                sqlStr = string.Format("select a.recordid from ({0}) a, ({1}) b where a.recordid=b.recordid;", sqlStr, dataTypeStr);
            }

            // A null result ends the whole build; RefreshDbItems then keeps the previous Groups.
            results = db.Query(sqlStr);
            if (results == null)
            {
                return null;
            }

            if (IsUsedButtonState && !ignoreFilter)
            {
                results = results.Except(UsedInTLList).ToList();
            }

            if (FavoriteButtonState && !ignoreFilter)
            {
                // Intersect yields elements in the order of its first sequence, so after this
                // filter the IDs follow FavoriteList's order.
                results = FavoriteList.Intersect(results).ToList();
            }

            if (_isSelectedButtonState && !ignoreFilter)
            {
                List<uint> selectedFiles = GetSelectedFileIDs();
                results = results.Intersect(selectedFiles).ToList();
            }

            List<LibraryGroup> items = new List<LibraryGroup>();

            // Shared across iterations and reused as scratch for every key built below.
            string groupKey = null;

            // Caches the LabelInfo query per folder so it runs at most once per build, not once
            // per record.
            Dictionary<uint, List<uint>> faceList = new Dictionary<uint, List<uint>>();

            foreach (var result in results)
            {
                // IDs that do not resolve to a DbFileRecord are skipped and appear in no group.
                DbFileRecord record = db.GetDbObject(result) as DbFileRecord;
                if (record == null)
                {
                    continue;
                }

                LibraryGroup group = null;
                bool isDateTakenGroup = false;
                bool groupIsSelect = false;
                switch (GroupType)
                {
                    case GroupByEnum.Year:
                        isDateTakenGroup = true;
                        // Years before 1900, which includes DateTime's default value, go into a
                        // single "no date taken" group.
                        if (record.DateTaken.Year < 1900)
                        {
                            groupKey = StringTranslator.GetString("Library.LibraryBar.GroupBy.NoDateTaken");
                        }
                        else
                        { 
                            groupKey = record.DateTaken.Year.ToString();
                        }
                        break;
                    case GroupByEnum.Month:
                        isDateTakenGroup = true;
                        if (record.DateTaken.Year < 1900)
                        {
                            groupKey = StringTranslator.GetString("Library.LibraryBar.GroupBy.NoDateTaken");
                        }
                        else
                        { 
                            // Month and day are not zero-padded, so the third month of a year
                            // becomes "year/3".
                            groupKey = string.Format("{0}/{1}", record.DateTaken.Year, record.DateTaken.Month);
                        }
                        break;
                    case GroupByEnum.Day:
                        isDateTakenGroup = true;
                        if (record.DateTaken.Year < 1900)
                        {
                            groupKey = StringTranslator.GetString("Library.LibraryBar.GroupBy.NoDateTaken");
                        }
                        else
                        { 
                            groupKey = string.Format("{0}/{1}/{2}", record.DateTaken.Year, record.DateTaken.Month, record.DateTaken.Day);
                        }
                        break;
                    case GroupByEnum.FileType:
                        // The key is the translated picture or video label.
                        if (record.AssetType == DbAssetManager.PictureAsset)
                        {
                            groupKey = StringTranslator.GetString("Library.LibraryGroup.Picture");
                        }
                        else if (record.AssetType == DbAssetManager.VideoAsset)
                        {
                            groupKey = StringTranslator.GetString("Library.LibraryGroup.Video");
                        }
                        break;
                    // Every record goes into one group.
                    case GroupByEnum.None:
                        groupKey = StringTranslator.GetString("Library.LibraryGroup.All");
                        break;
                    case GroupByEnum.Face:
                        {
                            // A record without a FaceIDs dictionary is left out of face mode
                            // entirely, not even added to Others.
                            if (record.FaceIDs == null)
                            {
                                continue;
                            }

                            List<int> faceIDList = new List<int>();

                            // Face IDs are stored per folder tag, keyed by the folder ID cast to
                            // int.
                            if (record.FaceIDs.ContainsKey((int)FolderID))
                                faceIDList = record.FaceIDs[(int)FolderID];

                            List<int> additionFaceList = new List<int>();
                            if (record.AdditionFaceIDs.ContainsKey((int)FolderID))
                                additionFaceList = record.AdditionFaceIDs[(int)FolderID];

                            // Addition faces count only when their label exists in LabelInfo for
                            // this tag. Union merges them with the detected faces without
                            // duplicates.
                            if (additionFaceList != null && additionFaceList.Count != 0)
                            {
                                List<uint> usedAdditionFaceList = null;
                                if (!faceList.ContainsKey(FolderID))
                                {
                                    // current tag used addtionFace
                                    faceList[FolderID] = db.Query(string.Format("select LabelID from LabelInfo where TagID = {0};", FolderID));
                                }
                                usedAdditionFaceList = faceList[FolderID];
                                List<int> usedIDList = new List<int>();
                                foreach (var item in additionFaceList)
                                {
                                    if (usedAdditionFaceList.Contains((uint)item))
                                    {
                                        usedIDList.Add(item);
                                    }
                                }

                                faceIDList = faceIDList.Union(usedIDList).ToList();
                            }                           

                            // These two values are never shown as face groups.
                            faceIDList.Remove(-1);
                            faceIDList.Remove(-2);
                            // A record is added to every face group it belongs to, so the same ID
                            // can appear in several groups.
                            foreach (int faceID in faceIDList)
                            {
                                groupKey = "  " + StringTranslator.GetString("Library.Face") + "(" + faceID.ToString() + ")";
                                group = items.FirstOrDefault(item => item.GroupKey == groupKey);
                                // With RefreshSelectStateWithFaceID the check is made against this
                                // face's selection list only; otherwise any selection list counts.
                                groupIsSelect = IsInSelectedFilesInGroups(result, faceID, RefreshSelectStateWithFaceID);
                                if (_isSelectedButtonState && !ignoreFilter && !groupIsSelect)
                                {
                                    continue;
                                }
                                if (group == null)
                                {
                                    group = new LibraryGroup
                                    {
                                        GroupKey = groupKey,
                                        GroupSettings = this,
                                        LibraryFunctions = this,
                                        Model = this,
                                        ItemDisplayRatio = ItemDisplayRatio
                                    };
                                    items.Add(group);
                                }
                                group.FaceID = faceID;
                                group.DBItems.Add(new LibraryItem(result, this, groupIsSelect));

                            }

                            // Records left with no face go to "Others". That key has no leading
                            // spaces, so it never matches a face key, and its group gets FaceID
                            // -1.
                            if (faceIDList.Count == 0)
                            {
                                groupIsSelect = IsInSelectedFilesInGroups(result, -1, RefreshSelectStateWithFaceID);

                                if (_isSelectedButtonState && !ignoreFilter && !groupIsSelect)
                                {
                                    continue;
                                }

                                groupKey = "Others";
                                group = items.FirstOrDefault(item => item.GroupKey == groupKey);
                                if (group == null)
                                {
                                    group = new LibraryGroup
                                    {
                                        GroupKey = groupKey,
                                        GroupSettings = this,
                                        LibraryFunctions = this,
                                        Model = this,
                                        ItemDisplayRatio = ItemDisplayRatio
                                    };
                                    items.Add(group);
                                }

                                group.FaceID = -1;
                                group.DBItems.Add(new LibraryItem(result, this, groupIsSelect));
                            }
                            // Skips the common code after the switch, which only serves the
                            // non-face groupings.
                            continue;
                        }
                    default:
                        // Grouping values not handled above produce no groups.
                        continue;
                }
                // Keys get two leading spaces, the same prefix as face keys. Lookup is a linear
                // scan of the groups for each record.
                groupKey = "  " + groupKey;
                group = items.FirstOrDefault(item => item.GroupKey == groupKey);
                groupIsSelect = IsInSelectedFilesInGroups(result);
                if (group == null)
                {
                    group = new LibraryGroup
                    {
                        GroupKey = groupKey,
                        GroupSettings = this,
                        LibraryFunctions = this,
                        ItemDisplayRatio = ItemDisplayRatio,
                        Model = this
                    };
                    items.Add(group);
                }
                else
                {
                    // An existing group is updated to the current ratio in case it changed since
                    // the group was created.
                    group.ItemDisplayRatio = ItemDisplayRatio;
                }

                group.IsDateTakenGroup = isDateTakenGroup;
                // Overwritten by each record added, so the group ends with the last record's date.
                // Records in one year, month or day group share that period, which is what
                // Comparison needs.
                group.DateTaken = record.DateTaken;
                group.DBItems.Add(new LibraryItem(result, this, groupIsSelect));
            }
            // The per-face selection mode applies to this one build only.
            _refreshSelectStateWithFaceID = false;

            // Adds an empty group for every label of this tag, except uint.MaxValue, so labels
            // without matching items still show.
            if (GroupType == GroupByEnum.Face)
            {
                sqlStr = string.Format("select LabelID from LabelInfo where TagID = {0};", FolderID);
                List<uint> addFaceList = db.Query(sqlStr);

                LibraryGroup addGroup = null;
                foreach (uint addItem in addFaceList)
                {
                    if (addItem != uint.MaxValue)
                    {
                        groupKey = "  " + StringTranslator.GetString("Library.Face") + "(" + addItem.ToString() + ")";
                        addGroup = items.FirstOrDefault(item => item.GroupKey == groupKey);
                        if (addGroup == null)
                        {
                            addGroup = new LibraryGroup
                            {
                                GroupKey = groupKey,
                                GroupSettings = this,
                                LibraryFunctions = this,
                                Model = this,
                                ItemDisplayRatio = ItemDisplayRatio,
                                FaceID = (int)addItem
                            };
                            items.Add(addGroup);
                        }
                    }
                }
            }

            // Others is taken out of the list, or created, so the size pruning and count sort
            // below never touch it. It is added back at the end only if it has items.
            if (GroupType == GroupByEnum.Face)
            {
                groupKey = "Others";
                LibraryGroup othersGroup = items.FirstOrDefault(item => item.GroupKey == groupKey);
                if (othersGroup == null)
                {
                    othersGroup = new LibraryGroup
                    {
                        GroupKey = groupKey,
                        GroupSettings = this,
                        LibraryFunctions = this,
                        ItemDisplayRatio = ItemDisplayRatio,
                        Model = this,
                    };
                }
                else
                {
                    items.Remove(othersGroup);
                }

                List<LibraryItem> relatedItems = new List<LibraryItem>();
                List<LibraryItem> noFaceItems = new List<LibraryItem>();

                // The minimum face-group size is the count of picture and video DataType rows
                // divided by 100, but never below 10. For example 2500 rows give 25 and 400 rows
                // give 4, raised to 10. UnLimit turns pruning off by setting it to 0.
                List<uint> allFileResults = db.Query(string.Format("select count(*) from RecordPropertys where PropertyName='DataType' and PropertyValue in ('{0}', '{1}');", DbAssetManager.VideoAsset, DbAssetManager.PictureAsset));
                int minFaceGroupSize = 0;
                if (allFileResults != null && allFileResults.Count == 1)
                {
                    minFaceGroupSize = (int)allFileResults[0] / 100;
                }
                minFaceGroupSize = Math.Max(10, minFaceGroupSize);

                IStartInfo startInfo = PublicInterface.Get<IStartInfo>();
                if (startInfo.UnLimit)
                {
                    minFaceGroupSize = 0;
                }

                // breakNum counts the groups kept so far while scanning from the end.
                int breakNum = 0;
                int maxBreakNum = 3;

                // A group is dropped only if it is below the minimum size, its FaceID is below
                // MIN_ADDITION_FACE_GROUP_ID, and i + breakNum >= 3. Because i groups remain below
                // index i and breakNum were kept above it, pruning never leaves fewer than three
                // groups. For example, with five small groups, indices 4 and 3 are dropped and 2,
                // 1 and 0 are kept.
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    foreach (LibraryItem item in items[i].DBItems)
                    {
                        if (items[i].DBItems.Count < minFaceGroupSize && items[i].FaceID < StaticDefines.MIN_ADDITION_FACE_GROUP_ID && i + breakNum >= maxBreakNum)
                        {
                            if (noFaceItems.FindIndex(it => it.RecordID == item.RecordID) == -1)
                            {
                                noFaceItems.Add(item);
                            }
                        }
                        else
                        {
                            if (relatedItems.FindIndex(it => it.RecordID == item.RecordID) == -1)
                            {
                                relatedItems.Add(item);
                            }
                        }
                    }

                    if (items[i].DBItems.Count < minFaceGroupSize && items[i].FaceID < StaticDefines.MIN_ADDITION_FACE_GROUP_ID && i + breakNum >= maxBreakNum)
                    {
                        items.Remove(items[i]);
                    }
                    else
                    {
                        breakNum++;
                    }
                }

                // Only records that appear in no kept group land in Others; a record kept in some
                // face group is not repeated there.
                foreach (LibraryItem item in noFaceItems)
                {
                    if (relatedItems.FindIndex(it => it.RecordID == item.RecordID) == -1)
                    {
                        othersGroup.DBItems.Add(item);
                    }
                }

                // Groups are sorted by item count, largest first. List.Sort is unstable, so groups
                // with equal counts may swap places between builds.
                items.Sort((a, b) => -a.DBItems.Count.CompareTo(b.DBItems.Count));

                if (othersGroup.DBItems.Count != 0)
                {
                    items.Add(othersGroup);
                }

                // The create-group entry is appended last and goes through the loops below like
                // any other group.
                items.Add(new LibraryFaceCreateGroup()
                {
                    Model = this,
                });
            }

            // Items in every group are ordered by taken date, with undated records last. In face
            // mode a cover image is then moved to the front below; other groupings re-sort them.
            foreach (LibraryGroup group in items)
            {
                // Each comparison loads both records from the database; see SortByDateTaken.
                group.DBItems.Sort(SortByDateTaken);
            }

            if (GroupType == GroupByEnum.Face)
            {
                int index = 0;
                IAssetDb assetDb = PublicInterface.Get<IAssetDb>();
                foreach (LibraryGroup group in items)
                {
                    // Face groups are renumbered by position 0, 1, 2… after sorting, including
                    // Others and the create group, so GroupKey no longer carries the FaceID.
                    groupKey = "  " + StringTranslator.GetString("Library.Face") + "(" + index.ToString() + ")";
                    group.GroupKey = groupKey;
                    index++;
                    LibraryItem centralImgItem = null;
                    List<uint> fileList = new List<uint>();
                    foreach (var item in group.DBItems)
                    {
                        fileList.Add(item.RecordID);
                        // The default cover is the first item that is a picture and has a
                        // recordtags row; the query runs per item until one is found.
                        if (centralImgItem == null)
                        {
                            sqlStr = string.Format("select count(*) from recordtags a, RecordPropertys b where a.recordid = {0} and b.recordid = {1} and b.PropertyName='DataType' and b.PropertyValue in ({2})", item.RecordID, item.RecordID, DbAssetManager.PictureAsset);
                            results = db.Query(sqlStr);
                            if (results != null && results[0] >= 1)
                            {
                                centralImgItem = item;
                            }
                        }
                    }
                    // An index from GetMostCentralImg overrides that default only when it falls
                    // inside DBItems.
                    int centralIndex = assetDb.GetMostCentralImg(fileList.ToArray(), group.FaceID, (int)FolderID);
                    if (centralIndex >= 0 && centralIndex < group.DBItems.Count)
                    {
                        centralImgItem = group.DBItems[centralIndex];
                    }

                    // The cover is moved to the front while the remaining items keep their date
                    // order.
                    if (centralImgItem != null)
                    {
                        group.DBItems.Remove(centralImgItem);
                        group.DBItems.Insert(0, centralImgItem);
                    }
                }
            }
            else
            {
                // Non-face groupings are ordered by Comparison, their items by SortType.
                items.Sort(Comparison);
                items.ForEach(group => group.Sort());
            }

            // The select-all button state is true only for a non-empty group whose items are all
            // checked.
            foreach (LibraryGroup group in items)
            {
                bool isSelectedAll = true;
                foreach (LibraryItem item in group.DBItems)
                {
                    if (!item.IsChecked)
                    {
                        isSelectedAll = false;
                        break;
                    }
                }

                if (group.DBItems.Count == 0)
                {
                    isSelectedAll = false;
                }

                group.OnlyChangeIsSelectAllButtonState(isSelectedAll);
                group.RefreshItems();
            }

            //伸缩库多选框
            bool isCheckShow = false;
            // As soon as any item in any group is checked, checkboxes are shown on every item.
            foreach (LibraryGroup group in items)
            {
                foreach (LibraryItem item in group.DBItems)
                {
                    if (item.IsChecked)
                    {
                        isCheckShow = true;
                        break;
                    }
                }

                if (isCheckShow)
                {
                    break;
                }
            }

            foreach (LibraryGroup group in items)
            {
                foreach (LibraryItem item in group.DBItems)
                {
                    item.IsCheckBoxVis = isCheckShow;
                }
            }

            return items;
        }

        /// <summary>
        /// Normally runs on the query thread. Builds the groups off the UI thread, waits, polling
        /// every 100 ms, while a previous hand-off is still pending, then posts the assignment.
        /// Groups is therefore only replaced on the UI thread. A null build leaves Groups and
        /// IsDBLoaded unchanged.
        /// </summary>
        public void RefreshDbItems()
        {
            List<LibraryGroup> items = GetGroups(false);
            if (items == null)
            {
                return;
            }

            //锁住"_isNotify"; a shutdown waiting on the UI thread for this thread ends the wait
            while (_isNotify && !_shutdown)
            {
                Thread.Sleep(100);
            }
            // Set before posting and cleared in the posted callback, so at most one hand-off is
            // queued at a time.
            _isNotify = true;

            _uiDispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(
                    () =>
                    {
                        _groups = items;
                        OnPropertyChanged("Groups");
                        // Raised after every hand-off so the face-analysis indicator is re-read
                        // together with the new groups.
                        OnPropertyChanged("IsFaceAnalyzing");
                        // IsDBLoaded turns true only once, after the first successful build.
                        if (!_isDBLoaded)
                        {
                            _isDBLoaded = true;
                            OnPropertyChanged("IsDBLoaded");
                        }

                        _isNotify = false;
                        //解锁"_isNotify"
                    }
                )
            );
        }

        /// <summary>
        /// With useFaceID only the list for that face is checked; otherwise any list counts. For
        /// example, with {3:[7]}, record 7 and face 5 give false with useFaceID and true without
        /// it.
        /// </summary>
        private bool IsInSelectedFilesInGroups(uint recordID, int faceID = -1, bool useFaceID = false)
        {
            if (useFaceID)
            {
                if (_selectedFilesInGroups.ContainsKey(faceID) && _selectedFilesInGroups[faceID].Contains(recordID))
                {
                    return true;
                }
            }
            else
            {
                foreach (int key in _selectedFilesInGroups.Keys)
                {
                    if (_selectedFilesInGroups[key].Contains(recordID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Union of every selection list, in first-seen order and without duplicates.
        /// </summary>
        private List<uint> GetSelectedFileIDs()
        {
            List<uint> selectedFiles = new List<uint>();
            foreach (int faceID in _selectedFilesInGroups.Keys)
            {
                foreach (uint id in _selectedFilesInGroups[faceID])
                {
                    if (!selectedFiles.Contains(id))
                    {
                        selectedFiles.Add(id);
                    }
                }
            }
            return selectedFiles;
        }

        /// <summary>
        /// Group order for the non-face groupings. The create group always sorts last. A group
        /// whose FaceID is neither int.MaxValue nor -1 goes after y when its FaceID is smaller.
        /// Date groups put undated groups last and otherwise sort oldest first. Any other group
        /// compares its DisplayGroupName without the first character, using string.CompareTo.
        /// </summary>
        public int Comparison(LibraryGroup x, LibraryGroup y)
        {
            if (x is LibraryFaceCreateGroup)
            {
                return 1;
            }

            if (y is LibraryFaceCreateGroup)
            {
                return -1;
            }

            if (x.FaceID != int.MaxValue && x.FaceID != -1)
            {
                if (x.FaceID < y.FaceID)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            if (x.IsDateTakenGroup)
            {
                if (x.DateTaken.Year < 1900)
                {
                    return 1;
                }
                if (y.DateTaken.Year < 1900)
                {
                    return -1;
                }
                return DateTime.Compare(x.DateTaken, y.DateTaken);
            }
            else
            {
                string value1 = x.DisplayGroupName.Substring(1, x.DisplayGroupName.Length - 1);
                string value2 = y.DisplayGroupName.Substring(1, y.DisplayGroupName.Length - 1);
                return value1.CompareTo(value2);
            }
        }

        /// <summary>
        /// Orders items oldest first. An undated x (year before 1900) goes after y, and an undated
        /// y goes after x. Both records are fetched from the database on every call.
        /// </summary>
        public int SortByDateTaken(LibraryItem x, LibraryItem y)
        {
            IAssetDbQuery db = PublicInterface.Get<IAssetDbQuery>();
            DbFileRecord r1 = db.GetDbObject(x.RecordID) as DbFileRecord;
            DbFileRecord r2 = db.GetDbObject(y.RecordID) as DbFileRecord;
            if (r1.DateTaken.Year < 1900)
            {
                return 1;
            }
            if (r2.DateTaken.Year < 1900)
            {
                return -1;
            }
            return DateTime.Compare(r1.DateTaken, r2.DateTaken);
        }

        /// <summary>
        /// Deletes the records the items report selected through AddPreviewRecordIDList; the
        /// shown items are not always the objects in Groups.
        /// </summary>
        public void DeleteSelectedFiles()
        {
            // A copy is taken so that selection changes while the dialog is open or during
            // deletion do not alter the set being deleted. An empty selection returns before
            // asking.
            List<uint> recordIDs = new List<uint>(_previewRecordIDList);

            if (recordIDs.Count == 0)
            {
                return;
            }

            string msg = StringTranslator.GetString("Library.Items.Delete");
            string detail = StringTranslator.GetString("Library.Items.DeleteThumbnail");
            HRMessageBox msgBox = new HRMessageBox();
            if (msgBox.Show(msg, detail, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                DeleteFiles(recordIDs.ToArray());
            }
        }

        /// <summary>
        /// When the PreDeleteDBItemsEvent handler approves, every given ID is deleted; otherwise
        /// the IDs it returned are kept and a message reports how many. Folder counts are refreshed
        /// only when DeleteRecords reports success, while a reload is requested in both cases.
        /// </summary>
        private void DeleteFiles(uint[] recordIDs)
        {
            if (recordIDs == null) return;

            List<uint> files = recordIDs.ToList();


            List<uint> filterFiles = new List<uint>();
            IAssetDb db = PublicInterface.Get<IAssetDb>();
            if (PreDeleteDBItemsEvent != null && PreDeleteDBItemsEvent(files, ref filterFiles))
            {
                if (db.DeleteRecords(recordIDs, FolderID))
                {
                    FolderModel.RefreshFileCount();
                }
                TryRefreshDbItems();
                return;
            }

            for (int i = 0; i < filterFiles.Count; i++)
            {
                files.Remove(filterFiles[i]);
            }
            if (db.DeleteRecords(files.ToArray(), FolderID))
            {
                FolderModel.RefreshFileCount();
            }
            TryRefreshDbItems();
            string caption = StringTranslator.GetString("DeleteFilesErrorCaptionString");
            string tip = string.Format(StringTranslator.GetString("DeleteFilesErrorString"), filterFiles.Count);
            HRMessageBox box = new HRMessageBox();
            box.Show(caption, tip, MessageBoxButton.OK);
        }

        /// <summary>
        /// Keeps the list free of duplicates: selecting an ID already present, or deselecting one
        /// that is absent, changes nothing. No notification is raised.
        /// </summary>
        public void AddPreviewRecordIDList(uint recordID, bool isSelected)
        {
            if (isSelected && !_previewRecordIDList.Contains(recordID))
            {
                _previewRecordIDList.Add(recordID);
            }
            if (!isSelected && _previewRecordIDList.Contains(recordID))
            {
                _previewRecordIDList.Remove(recordID);
            }
        }

        public bool CurItemChecked { get { return _curItemChecked; } set { if (_curItemChecked != value) { _curItemChecked = value; } } }

        public void CheckedAllSelecteditems(bool isChecked)
        {
            // The flag is stored before the notifications so listeners read the new value.
            CurItemChecked = isChecked;
            OnPropertyChanged("CheckedAllSelecteditems");
            RefreshSelectedCountStringAndLibPreviewItem();
        }

        public uint CurItemRecordID { get { return _curItemRecordID; } set { if (_curItemRecordID != value) { _curItemRecordID = value; } } }

        public void SetCheckBoxVis(uint recordID)
        {
            // The ID is stored first, for the same reason, so "SetCheckBoxVis" listeners read it.
            CurItemRecordID = recordID;
            OnPropertyChanged("SetCheckBoxVis");
        }

        public void RefreshSelectedCountStringAndLibPreviewItem()
        {
            OnPropertyChanged("MergeSelectFiles");
            OnPropertyChanged("SelectedCountStringAndLibPreviewItem");
        }

        public void ClearSelected()
        {
            OnPropertyChanged("ClearSelected");
        }

        public void DeselectAllSelected()
        {
            OnPropertyChanged("DeselectAllSelected");
        }

        /// <summary>
        /// Works on the current Groups list, which RefreshDbItems replaces on the UI thread, so
        /// call this from that thread.
        /// </summary>
        public void SetExpandState(int state)
        {
            for (int i = 0; i < _groups.Count; i++)
            {
                _groups[i].ExpandState = state;
            }
        }

        public void UpdateCreateButton()
        {
            // The notification is raised only while no file is marked as used.
            if (UsedInTLList.Count == 0)
            {
                OnPropertyChanged("UpdateCreateButton");
            }
        }

        public void ExecuteCreateCommand(IModeSetting modeSetting)
        {
            if (CreateCommandEvent != null)
            {
                CreateCommandEvent(modeSetting);
            }
        }

        public void ExecuteModifyCommand(IModeSetting modeSetting)
        {
            if (ModifyCommandEvent != null)
            {
                ModifyCommandEvent(modeSetting);
            }
        }
        /// <summary>
        /// Raises a notification on every assignment, even when the value is unchanged.
        /// </summary>
        public int GroupsExpandState { get { return _groupsExpandState; } set { _groupsExpandState = value; OnPropertyChanged("GroupsExpandState"); } }

        public List<uint> UsedInTLList
        {
            get { return _usedInTLList; }
            // Assigning a new list does not reload the view; RefreshUsedList does that when the
            // used filter is on.
            set { _usedInTLList = value; OnPropertyChanged("UsedInTLList");}

        }

        /// <summary>
        /// The reload is needed only when the used filter is on, because otherwise the used list
        /// does not affect GetGroups.
        /// </summary>
        public void RefreshUsedList()
        {
            OnPropertyChanged("UsedInTLList");
            if (IsUsedButtonState)
            {
                TryRefreshDbItems();
            }
        }

        private void InitFavoriteList()
        {
            IAssetDbQuery db = PublicInterface.Get<IAssetDbQuery>();
            if (db == null) return;

            int favoriteOption = 16;
            // Selects records whose Options field has every bit of the mask set.
            string query = string.Format("select RecordID from MainRecords where Options&{0}={0};", favoriteOption);

            FavoriteList = db.Query(query);
        }

        public List<uint> FavoriteList
        {
            get { return _favoriteList; }
            set { if (_favoriteList != value) { _favoriteList = value; OnPropertyChanged("FavoriteList"); } }
        }

        /// <summary>
        /// Needs a subscriber, because invoking a null delegate throws.
        /// </summary>
        public void RefreshCreateMode(CreateModeEnum createMode)
        {
            RefreshCreateModeEvent(createMode);
        }

        /// <summary>
        /// Unlike the SelectedItemFavoriteIconState setter, this always raises a notification.
        /// </summary>
        public void SetSelectedItemFavoriteIconState(bool state)
        {
            _selectedItemFavoriteIconState = state;
            OnPropertyChanged("SetSelectedItemFavoriteIconState");
        }
        #endregion

        #region IGroupSettings
        public void MergeWithGroup()
        {
            OnPropertyChanged("MergeWithGroup");
        }
        #endregion

        #region private members
        /// <summary>
        /// These three fields are shared between the UI thread and the query thread.
        /// </summary>
        private Thread _dbQueryThread;
        private bool _shutdown;
        private bool _queryRefreshDB;

        private bool _displayFilterResult;
        private DbFileRecord _selectedFile;
        private List<uint> _dbItems = new List<uint>();
        private List<LibraryGroup> _groups = new List<LibraryGroup>();
        private List<uint> _filterResult = new List<uint>();

        private GroupByEnum _groupType = GroupByEnum.Month;
        private ModelCommand _deleteCommand;
        private ModelCommand _deleteAllCommand;
        private ModelCommand _addToNewGroupCommand;
        private ModelCommand _moveToNewGroupCommand;
        private ModelCommand _removeFromThisGroupCommand;

        /// <summary>
        /// Selected record IDs reported by the items; DeleteSelectedFiles deletes from this list.
        /// </summary>
        private List<uint> _previewRecordIDList = new List<uint>();
        private Dispatcher _uiDispatcher;

        private SortByEnum _sortType = SortByEnum.Name;
        private LibraryFolderEditorModel _folderModel;

        private bool _isDBLoaded = false;
        PerformanceTestLog log = new PerformanceTestLog("Highlight Reel");
        /// <summary>
        /// Keyed by face ID, with -1 used outside face grouping; see IsInSelectedFilesInGroups.
        /// </summary>
        private Dictionary<int, List<uint>> _selectedFilesInGroups = new Dictionary<int, List<uint>>();
        private Dictionary<int, List<uint>> _usedFilesInTLDic = new Dictionary<int, List<uint>>();
        private bool _isRetainSelectState = false;
        private bool _refreshSelectStateWithFaceID = false;
        /// <summary>
        /// True from the posting of a hand-off until its UI callback runs.
        /// </summary>
        private bool _isNotify = false;
        private int _groupsExpandState = 1;
        private List<uint> _usedInTLList = new List<uint>();
        private bool _isSelectedButtonState = false;
        private bool _isUsedButtonState = false;
        private bool _favoriteButtonState = false;
        private bool _videoButtonState = true;
        private bool _photoButtonState = true;
        private double _itemDisplayRatio = 0;
        private List<uint> _favoriteList = new List<uint>();
        private bool _selectedItemFavoriteIconState = false;
        private bool _isFaceAnalyzing = false;
        private bool _curItemChecked = false;
        private uint _curItemRecordID = uint.MaxValue;
        private SortDirection _sortDirection = SortDirection.Order;
        #endregion

        #region IPlayerDisplay
        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
        }

        public ICommand DeleteAllCommand
        {
            get
            {
                return _deleteAllCommand;
            }
        }
        public ICommand AddToNewGroupCommand
        {
            get
            {
                return _addToNewGroupCommand;
            }
        }

        public ICommand MoveToNewGroupCommand
        {
            get
            {
                return _moveToNewGroupCommand;
            }
        }

        public ICommand RemoveFromThisGroupCommand
        {
            get
            {
                return _removeFromThisGroupCommand;
            }
        }

        public LibraryFolderEditorModel FolderModel
        {
            get
            {
                return _folderModel;
            }
        }

        /// <summary>
        /// Busy-waits until the query thread exits. If that thread is waiting on _isNotify it
        /// leaves because it also checks _shutdown. The settings notification is raised before the
        /// base shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            _shutdown = true;
            while (_dbQueryThread.IsAlive)
            {
                Thread.Sleep(10);
            }

            OnPropertyChanged("SaveLibrarySettings");
            return base.Shutdown();
        }

        /// <summary>
        /// Returns face details only in face mode, with a file selected and a selected group other
        /// than Others (FaceID -1). FindFaceInfo fills the frame, rectangle and second of the
        /// returned object; when it finds no match the result is null.
        /// </summary>
        public PlayerAdditionContentParameter AdditionContent
        {
            get
            {
                if (GroupType != GroupByEnum.Face || SelectedFile == null)
                {
                    return null;
                }

                LibraryGroup group = Groups.Find(item => item.IsSelected);
                if (group == null || group.FaceID == -1)
                {
                    return null;
                }

                IAssetDb db = PublicInterface.Get<IAssetDb>();
                PlayerAdditionContentParameter additionContent = new PlayerAdditionContentParameter();
                if (db.FindFaceInfo(SelectedFile.Guid, group.FaceID, (int)group.Model.FolderID,
                    out additionContent.Frame,
                    out additionContent.AdditionRect, out additionContent.Second))
                {
                    return additionContent;
                }
                else
                {
                    return null;
                }
            }
        }

        #region button state
        /// <summary>
        /// The video, photo and favorite filters are persisted and restored by the constructor. The
        /// selected and used filters below are not, so they reset on each start.
        /// </summary>
        public bool VideoButtonState
        {
            get { return _videoButtonState; }
            set
            {
                if (_videoButtonState != value)
                {
                    _videoButtonState = value;
                    OnPropertyChanged("VideoButtonState");
                    OnPropertyChanged("VideoButtonToolTip");
                    ISettings settings = PublicInterface.Get<ISettings>();
                    if (settings != null)
                    {
                        settings.WriteSettingBool("Library", "VideoFilter", VideoButtonState);
                    }
                    TryRefreshDbItems();
                }
            }
        }

        public bool PhotoButtonState
        {
            get { return _photoButtonState; }
            set
            {
                if (_photoButtonState != value)
                {
                    _photoButtonState = value;
                    OnPropertyChanged("PhotoButtonState");
                    OnPropertyChanged("PhotoButtonToolTip");
                    ISettings settings = PublicInterface.Get<ISettings>();
                    if (settings != null)
                    {
                        settings.WriteSettingBool("Library", "PhotoFilter", PhotoButtonState);
                    }
                    TryRefreshDbItems();
                }
            }
        }

        public bool IsSelectedButtonState
        {
            get { return _isSelectedButtonState; }
            set
            {
                if (_isSelectedButtonState != value)
                {
                    _isSelectedButtonState = value;
                    OnPropertyChanged("IsSelectedButtonState");
                    OnPropertyChanged("SelectedButtonToolTip");
                    TryRefreshDbItems();
                }
            }
        }

        public bool IsUsedButtonState
        {
            get { return _isUsedButtonState; }
            set
            {
                if (_isUsedButtonState != value)
                {
                    _isUsedButtonState = value;
                    OnPropertyChanged("IsUsedButtonState");
                    OnPropertyChanged("UsedButtonToolTip");
                    TryRefreshDbItems();
                }
            }
        }

        public bool FavoriteButtonState
        {
            get { return _favoriteButtonState; }
            set
            {
                if (_favoriteButtonState != value)
                {
                    _favoriteButtonState = value;
                    OnPropertyChanged("FavoriteButtonState");
                    OnPropertyChanged("FavoriteButtonToolTip");
                    ISettings settings = PublicInterface.Get<ISettings>();
                    if (settings != null)
                    {
                        settings.WriteSettingBool("Library", "FavoriteFilter", FavoriteButtonState);
                    }
                    TryRefreshDbItems();
                }
            }
        }
        #endregion

        /// <summary>
        /// Pushes the ratio to the current groups; groups created later read it in GetGroups. The
        /// value is persisted as "ItemsRatio".
        /// </summary>
        public double ItemDisplayRatio
        {
            get { return _itemDisplayRatio; }
            set
            {
                if (_itemDisplayRatio != value)
                {
                    _itemDisplayRatio = value;
                    OnPropertyChanged("ItemDisplayRatio");
                    foreach(LibraryGroup group in Groups)
                    {
                        group.ItemDisplayRatio = value;
                    }

                    ISettings settings = PublicInterface.Get<ISettings>();
                    if (settings != null)
                    {
                        settings.WriteSettingDouble("Library", "ItemsRatio", ItemDisplayRatio);
                    }
                }
            }
        }

        #region button to tip
        /// <summary>
        /// Each tooltip names the action the next click performs, so an active button offers to
        /// hide or to show all.
        /// </summary>
        public string VideoButtonToolTip
        {
            get
            {
                if (_videoButtonState)
                {
                    return StringTranslator.GetString("ToolTip.HideVideos");
                }
                else
                {
                    return StringTranslator.GetString("ToolTip.ShowVideos");
                }
            }
        }

        public string PhotoButtonToolTip
        {
            get
            {
                if (_photoButtonState)
                {
                    return StringTranslator.GetString("ToolTip.HidePhotos");
                }
                else
                {
                    return StringTranslator.GetString("ToolTip.ShowPhotos");
                }
            }
        }

        public string SelectedButtonToolTip
        {
            get
            {
                if (_isSelectedButtonState)
                {
                    return StringTranslator.GetString("ToolTip.ShowAll");
                }
                else
                {
                    return StringTranslator.GetString("ToolTip.ShowSelectedFiles");
                }
            }
        }

        public string UsedButtonToolTip
        {
            get
            {

                if (_isUsedButtonState)
                {
                    return StringTranslator.GetString("ToolTip.ShowAll");
                }
                else
                {
                    return StringTranslator.GetString("ToolTip.HideUsedFiles");
                }
            }
        }

        public string FavoriteButtonToolTip
        {
            get
            {
                if (_favoriteButtonState)
                {
                    return StringTranslator.GetString("ToolTip.ShowAll");
                }
                else
                {
                    return StringTranslator.GetString("ToolTip.ShowFavoriteFiles");
                }
            }
        }

        /// <summary>
        /// This setter raises no notification; SetSelectedItemFavoriteIconState stores the value
        /// and notifies.
        /// </summary>
        public bool SelectedItemFavoriteIconState
        {
            get { return _selectedItemFavoriteIconState; }
            set { if (_selectedItemFavoriteIconState != value) { _selectedItemFavoriteIconState = value; } }
        }

        /// <summary>
        /// RefreshDbItems also raises this notification after every hand-off of Groups.
        /// </summary>
        public bool IsFaceAnalyzing { get { return _isFaceAnalyzing; } set { if (_isFaceAnalyzing != value) { _isFaceAnalyzing = value; OnPropertyChanged("IsFaceAnalyzing"); } } }
        #endregion
        #endregion
    }
}
