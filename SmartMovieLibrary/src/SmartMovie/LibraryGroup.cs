/*
 * Holds one display group of library items (its key, optional face ID and name, expand and
 * select-all state, and the list of LibraryItem objects) and raises PropertyChanged so bindings
 * refresh. Select-all checks every item, then asks the injected ILibraryFunctions to refresh
 * check-box visibility and counts, and to reload the items when the selected-only filter is on.
 * Sort reorders the items by asking the asset database for their record IDs in name or duration
 * order. Compare, CopyFrom and Merge match a freshly built group against an existing one or pour
 * it in, reusing LibraryItem instances instead of replacing them.
 */
namespace SmartMovie {
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System;
    
    public class LibraryGroup : INotifyPropertyChanged, IItemsPanelItem {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        bool _isSelected;
        int _faceID = -1;
        List<LibraryItem> _dbItems = new List<LibraryItem>();
        string _groupKey;
        bool _isSelectAll;
        int _expandState = 1; // 0 means close; 1 means open; -1 means not set
        IGroupSettings _settings;
        ILibraryFunctions _functions;
        double _itemDisplayRatio;
        string _faceName;
        #region Construct
        public LibraryGroup() {
            // Each new group starts at the shared default display ratio.
            _itemDisplayRatio = ItemDisplayRatioDefine.DisplayRatio;
        }
        
        #endregion
        #region Public Interface
        public IGroupSettings GroupSettings {
            get { return _settings; }
            set {
                if (_settings != value) {
                    _settings = value;
                    NotifyPropertyChanged("GroupSettings");
                }
            }
        }

        public ILibraryFunctions LibraryFunctions {
            get { return _functions; }
            set {
                // Unlike most setters here this raises no PropertyChanged; IsSelectAll and
                // SelectAllItems use it without a null check, so it must be assigned before they
                // run.
                if (_functions != value) {
                    _functions = value;
                }
            }
        }
        /// <summary>
        /// DBItems and FilesCount do not notify on their own, so code that replaces or reorders the
        /// list calls this to refresh bindings.
        /// </summary>
        public void RefreshItems() {
            NotifyPropertyChanged("DBItems");
            NotifyPropertyChanged("FilesCount");
        }

        public LibraryModel Model {
            get; set;
        }
        #endregion
        #region Private Interface
        /// <summary>
        /// Used by UnselectAll: each item's RecordID is taken out of the preview list, whatever the
        /// new selection value, before its IsSelected is set.
        /// </summary>
        private void SelectAllItems(bool isSelected) {
            for (int i = 0; i < _dbItems.Count; i++) {
                if(LibraryFunctions.PreviewRecordIDList.Contains(_dbItems[i].RecordID)) {
                    LibraryFunctions.PreviewRecordIDList.Remove(_dbItems[i].RecordID);
                }
                _dbItems[i].IsSelected = isSelected;
            }
        }

        public void CheckAllItems(bool isChecked) {
            for (int i = 0; i < _dbItems.Count; i++) {
                // Items are updated through OnlySetCheckedState rather than a setter; the
                // group-level refreshes follow in the caller.
                _dbItems[i].OnlySetCheckedState(isChecked);
            }
        }
        #endregion

        #region Public property
        public List<LibraryItem> DBItems { get { return _dbItems; } 
            set {
                // Assigning a new list raises no change notification; call RefreshItems afterward.
                if(_dbItems != value) {
                    _dbItems = value;
                }
            } }

        public string GroupKey {
            get {
                return _groupKey;
            }
            set {
                if (_groupKey != value) {
                    _groupKey = value;
                    NotifyPropertyChanged("GroupKey");
                    // DisplayGroupName returns GroupKey, so its change is announced together with
                    // it.
                    NotifyPropertyChanged("DisplayGroupName");
                }
            }
        }

        public int ExpandState {
            get {
                return _expandState;
            }
            set {
                if (_expandState != value) {
                    _expandState = value;
                    NotifyPropertyChanged("ExpandState");
                }
            }
        }
        
        public bool IsSelectAll {
            get {
                return _isSelectAll;
            }
            set {
                if (_isSelectAll != value) {
                    _isSelectAll = value; //必须放在方法前面，因为方法内所有刷新都是基于这个值
                    // Item check marks are updated before the group notifies and before
                    // LibraryFunctions refreshes counts, so those refreshes see the new item
                    // states.
                    CheckAllItems(_isSelectAll);
                    NotifyPropertyChanged("IsSelectAll");
                    LibraryFunctions.SetCheckBoxVis(UInt32.MaxValue);
                    LibraryFunctions.RefreshSelectedCountStringAndLibPreviewItem();
                    // Only when the selected-only filter is on are the two flags set and a reload
                    // requested; the flags are set before TryRefreshDbItems is called.
                    if(LibraryFunctions.IsSelectedButtonState) {
                        LibraryFunctions.IsRetainSelectState = true;
                        LibraryFunctions.RefreshSelectStateWithFaceID = true;
                        LibraryFunctions.TryRefreshDbItems();
                    }
                }
            }
        }

        public bool IsSelected {
            get { return _isSelected; }
            set {
                if(_isSelected != value) {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public string FilesCount {
            get {
                // Returns an empty string for a null list, otherwise the count as text, e.g. "3"
                // for three items.
                if(_dbItems == null) {
                    return string.Empty;
                }
                return _dbItems.Count.ToString();
            }
        }
        #endregion

        #region Public Function
        public void OnlyChangeIsSelectAllButtonState(Boolean isSelectAll) {
            // Unlike the IsSelectAll setter, this changes only the flag and its binding, touching
            // no item and calling nothing on LibraryFunctions; CopyFrom and Merge use it so
            // copying state triggers no item-level refresh.
            _isSelectAll = isSelectAll; //必须放在方法前面，因为方法内所有刷新都是基于这个值
            NotifyPropertyChanged("IsSelectAll");
        }
        
        public void UnselectAll() {
            SelectAllItems(false);
        }

        public void Sort() {
            var iCount = _dbItems.Count;
            // An empty group returns early, which also avoids building an empty IN () list.
            if (iCount == 0) {
                return;
            }
            string recordids = string.Empty;
            // Builds a comma-separated ID list: items with RecordIDs 5, 9 and 12 give "5,9,12".
            for (var i = 0; i < iCount; i++) {
                recordids += _dbItems[i].RecordID;
                if ((i + 1) != iCount) {
                    recordids += ",";
                }
            }
            IAssetDbQuery assetQuery = PublicInterface.Get<IAssetDbQuery>();
            string strQuery = string.Empty;
            // Order maps to ASC and any other direction to DESC; _settings must be assigned before
            // Sort is called.
            string direction = _settings.SortDirection == SortDirection.Order ? "ASC" : "DESC";
            if (_settings.SortType == SortByEnum.Name) {
                strQuery = string.Format("select recordid from MainRecords where RecordID in ({0}) ORDER by DisplayName {1};", recordids, direction);
            }
            else if (_settings.SortType == SortByEnum.Duration) {
                // The join reads each record's Duration property, which every record has (without
                // a value where the length is unknown).
                strQuery = string.Format("select a.recordid from MainRecords a, RecordPropertys b where a.RecordID in ({0}) and a.RecordID=b.RecordID and b.PropertyName='Duration' ORDER by CAST(b.PropertyValue AS INTEGER) {1};", recordids, direction);
            }
            var result = assetQuery.Query(strQuery);
            // A null result leaves the current order untouched.
            if (result == null) {
                return;
            }
            // The items move with their records, so their flags stay with them. Items the query did
            // not return are dropped.
            List<LibraryItem> items = _dbItems;
            // Each returned ID is matched to the first item with that RecordID: with items A(5),
            // B(9), C(12) and a result of 12, 5, the list becomes C, A.
            _dbItems = result.ConvertAll(id => items.Find(item => item.RecordID == id)).FindAll(item => item != null);
            this.RefreshItems();
        }
        
        public double ItemDisplayRatio {
            get {
                return _itemDisplayRatio;
            }
            set {
                if (_itemDisplayRatio != value) {
                    _itemDisplayRatio = value;
                    NotifyPropertyChanged("ItemDisplayRatio");
                }
            }
        }

        public int FaceID {
            get {
                return _faceID;
            }
            set {
                if (_faceID != value) {
                    _faceID = value;
                    NotifyPropertyChanged("FaceID");
                    // IsRemoveFaceGroupEnable derives from FaceID, so it is announced with it; the
                    // default -1 means no face and keeps it false.
                    NotifyPropertyChanged("IsRemoveFaceGroupEnable");
                }
            }
        }

        public string FaceName {
            get {
                return _faceName;
            }
            set {
                if (_faceName != value) {
                    _faceName = value;
                    NotifyPropertyChanged("FaceName");
                }
            }
        }

        public string DisplayGroupName {
            get {
                return this.GroupKey;
            }
        }

        public bool IsRemoveFaceGroupEnable {
            get {
                return this.FaceID != -1;
            }
        }

        public bool IsDateTakenGroup { get; set; }
        public DateTime DateTaken { get; set; }

        #endregion

        #region Compare and Merge

        /// <summary>
        /// Answers whether this and the specified instance is the same group.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Compare(LibraryGroup other) {
            if (other == null) {
                return false;
            }
            // Groups match only when face ID, key and the RecordIDs in the same order all agree;
            // item flags such as selection are not compared, and items 5, 9 versus 9, 5 do not
            // match.
            if(_faceID != other._faceID) {
                return false;
            }
            else if (_groupKey != other._groupKey) {
                return false;
            }
            else if (_dbItems.Count != other._dbItems.Count) {
                return false;
            }
            else {
                for (int i = 0; i < _dbItems.Count; i++) {
                    if (_dbItems[i].RecordID != other._dbItems[i].RecordID) {
                        return false;
                    }
                }
            }
            return true;
        }

        

        /// <summary>
        /// Makes this group's items a copy of other's while keeping existing LibraryItem objects:
        /// indexes below this group's count are overwritten in place (RecordID and flags), indexes
        /// past it get new items built with the already copied Model, and surplus items are cut
        /// from the end. GroupKey and FaceID are not copied, other must not be null, and the result
        /// is always true.
        /// </summary>
        public bool CopyFrom(LibraryGroup other) {
            Model = other.Model;
            OnlyChangeIsSelectAllButtonState(other.IsSelectAll); //IsSelectAll
            ItemDisplayRatio = other.ItemDisplayRatio;
            for (int idx = 0; idx < other.DBItems.Count; idx++) {
                if (this.DBItems.Count > idx) {
                    this.DBItems[idx].RecordID = other.DBItems[idx].RecordID;
                    this.DBItems[idx].IsSelected = other.DBItems[idx].IsSelected;
                    this.DBItems[idx].IsCheckBoxVis = other.DBItems[idx].IsCheckBoxVis;
                    this.DBItems[idx].OnlySetCheckedState(other.DBItems[idx].IsChecked);
                } else {
                    var item = new LibraryItem(other.DBItems[idx].RecordID, Model, other.DBItems[idx].IsChecked);
                    item.IsSelected = other.DBItems[idx].IsSelected;
                    item.IsCheckBoxVis = other.DBItems[idx].IsCheckBoxVis;
                    this.DBItems.Add(item); 
                }
            }
            // Trims from the end: with five items here and three in other, index 3 is removed
            // twice.
            while (this.DBItems.Count > other.DBItems.Count) {
                DBItems.RemoveAt(other.DBItems.Count);
            }
            // The list change is announced under RefreshCore rather than DBItems.
            NotifyPropertyChanged("RefreshCore");
            return true;
        }

        /// <summary>
        /// Copy all none-DBItems Information
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Merge(LibraryGroup other) {
            // A passing Compare guarantees equal counts and matching RecordIDs, so the index loop
            // below stays within other's list and copies only flags.
            if (!Compare(other)) {
                return false;
            }
            OnlyChangeIsSelectAllButtonState(other.IsSelectAll); //IsSelectAll
            this.ItemDisplayRatio = other.ItemDisplayRatio;
            for (int idx = 0; idx < _dbItems.Count; idx++) {
                _dbItems[idx].IsSelected = other.DBItems[idx].IsSelected;
                _dbItems[idx].IsCheckBoxVis = other.DBItems[idx].IsCheckBoxVis;
                _dbItems[idx].OnlySetCheckedState(other.DBItems[idx].IsChecked);
            }
            return true;
        }
        #endregion
    }
}
