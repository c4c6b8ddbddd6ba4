/*
 * Binds a LibraryControl to itself and turns the notifications of the attached LibraryModel into
 * changes to the item list's selection, check marks, checkbox visibility, expand state and face
 * groups. The constructor makes this view the control's DataContext and follows the face selector,
 * so _selectGroupFaceID tracks the chosen face group; that id filters ItemGroups in face grouping
 * and is the target of the face-group edits and merges. The model's PreviewRecordIDList holds the
 * selected record ids, which the selection methods keep in step with the items' IsSelected. The
 * create command runs a create or modify on the model, then disables the button until the model
 * raises UpdateCreateButton.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace SmartMovie
{
    /// <summary>
    /// Names give width x height; the last three are the portrait forms of the first three.
    /// </summary>
    public enum _movieResolution
    {
        _HD1280x720,
        _FHD1920x1080,
        _4K3840x2160,
        _HD720x1280,
        _FHD1080x1920,
        _4K2160x3840,
    }

    public enum _movieFrameRate
    {
        _24fps,
        _25fps,
        /// <summary>
        /// 29.97 and 59.94 are the NTSC fractional rates.
        /// </summary>
        _29_97fps,
        _50fps,
        _59_94fps,
    }

    public enum _movieQuality
    {
        _High,
        _Medium,
        _Low,
    }

    /// <summary>
    /// The library's view. Its control holds the library bar, the folder panel, the items, the
    /// face groups and the create-movie options, all bound to this view, and it answers the
    /// notifications LibraryModel raises for it.
    /// </summary>
    public class LibraryView : View
    {
        private LibraryControl _control = new LibraryControl();
        /// <summary>
        /// Starts at int.MaxValue, so in face grouping ItemGroups finds no group until the face
        /// selector reports one, unless some group carries that id.
        /// </summary>
        private int _selectGroupFaceID = int.MaxValue;
        private string _createModeString;
        /// <summary>
        /// Starts enabled; ExecuteCreate turns it off and only an UpdateCreateButton notification
        /// from the model turns it back on.
        /// </summary>
        private bool _isCreateEnable = true;
        private ModelCommand _createCommand;

        public LibraryView()
        {
            // The control's parts are built before DataContext is set and before the face selector
            // is reached through it.
            _control.InitializeComponent();
            _control.DataContext = this;
            // Keeps SelectGroupFaceID following the selector's choice; see
            // FaceSelector_PropertyChanged.
            _control.faceSelector.PropertyChanged += FaceSelector_PropertyChanged;
            // Exposed through CreateCommand for the control to bind to.
            _createCommand = new ModelCommand(ExecuteCreate);
        }

        #region View
        public override string ViewName
        {
            get { return "Library View"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _control; }
        }

        public override IModel Model
        {
            get { return base.Model; }
            set
            {
                // LibraryModel and ItemGroups are both derived from Model, so their bindings are
                // told to read them again after every assignment.
                base.Model = value;
                OnPropertyChanged("LibraryModel");
                OnPropertyChanged("ItemGroups");
            }
        }

        /// <summary>
        /// The folder editor's view, made for the nested folder model, is the navigation panel's
        /// folder control.
        /// </summary>
        public override void CreateChildViews()
        {
            base.CreateChildViews();
            // When no such view is found, the navigation panel keeps whatever folder control it
            // had.
            IView folderView = FindView("LibraryFolderEditorView", false);
            if (folderView != null)
            {
                _control.navigationPanel.FolderControl = folderView.UIElement;
            }
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The navigation panel sees every notification, whatever its name, before the switch
            // below handles any.
            _control.navigationPanel.OnModelPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "Groups":
                    // Selection is settled before the list is told to rebind its groups.
                    RefreshSelection();
                    OnPropertyChanged("ItemGroups");
                    break;
                case "FolderID":
                    OnPropertyChanged("FolderID");
                    break;
                case "ClearSelected":
                case "DeselectAllSelected":
                case "SelectedFileEmpty":
                    ClearSelection();
                    break;
                case "CheckedAllSelecteditems":
                    // Only shown, selected items take the model's CurItemChecked; collapsed groups
                    // are left as they are.
                    foreach (LibraryItem item in GetItems(ShownGroups))
                    {
                        if (item.IsSelected)
                        {
                            item.OnlySetCheckedState(LibraryModel.CurItemChecked);
                        }
                    }
                    break;
                case "SetCheckBoxVis":
                    // One checked shown item is enough to show the boxes on every shown item; with
                    // none checked all are hidden, e.g. 1 checked of 10 gives 10 visible boxes.
                    bool isCheckShow = GetItems(ShownGroups).Exists(item => item.IsChecked);
                    GetItems(ShownGroups).ForEach(item => item.IsCheckBoxVis = isCheckShow);
                    break;
                case "MergeSelectFiles":
                    MergeSelectFiles();
                    break;
                case "UpdateCreateButton":
                    UpdateCreateButton(true);
                    break;
                case "GroupsExpandState":
                    // The model records the state first; then it is applied to the shown groups
                    // only.
                    LibraryModel.SetExpandState(LibraryModel.GroupsExpandState);
                    ShownGroups.ForEach(group => group.ExpandState = LibraryModel.GroupsExpandState);
                    break;
                case "MergeWithGroup":
                    MergeWithGroup();
                    break;
                // These three names share one handler, which branches on the name itself.
                case "AddToNewGroup":
                case "MoveToNewGroup":
                case "RemoveFromThisGroup":
                    EditFaceGroup(e.PropertyName);
                    break;
            }
        }
        #endregion

        #region Properties
        public LibraryModel LibraryModel
        {
            get { return Model as LibraryModel; }
        }

        /// <summary>
        /// The groups the item list shows: in face grouping only the selected face group.
        /// </summary>
        public List<LibraryGroup> ItemGroups
        {
            get
            {
                if (LibraryModel == null)
                {
                    // A fresh empty list when no LibraryModel is attached, so bindings get no
                    // null.
                    return new List<LibraryGroup>();
                }
                if (LibraryModel.GroupType != GroupByEnum.Face)
                {
                    // Outside face grouping this is the model's own list, not a copy.
                    return LibraryModel.Groups;
                }
                // In face grouping a new list holds only the groups of the selected face id,
                // leaving out LibraryFaceCreateGroup entries; e.g. with id 3 selected, only groups
                // whose FaceID is 3 remain.
                return LibraryModel.Groups.FindAll(group => group.FaceID == _selectGroupFaceID && !(group is LibraryFaceCreateGroup));
            }
        }

        public int SelectGroupFaceID
        {
            get { return _selectGroupFaceID; }
            set
            {
                // Repeated values raise nothing, so ItemGroups is reread only on a real change.
                if (_selectGroupFaceID != value)
                {
                    _selectGroupFaceID = value;
                    OnPropertyChanged("SelectGroupFaceID");
                    OnPropertyChanged("ItemGroups");
                }
            }
        }

        public string CreateModeString
        {
            get { return _createModeString; }
            set
            {
                if (_createModeString != value)
                {
                    _createModeString = value;
                    OnPropertyChanged("CreateModeString");
                }
            }
        }

        public bool IsCreateEnable
        {
            get { return _isCreateEnable; }
            set
            {
                if (_isCreateEnable != value)
                {
                    _isCreateEnable = value;
                    OnPropertyChanged("IsCreateEnable");
                }
            }
        }

        public ICommand CreateCommand
        {
            get { return _createCommand; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Imports the chosen pictures and videos into the selected folder.
        /// </summary>
        public void Import()
        {
            IDbAssetSupport support = PublicInterface.Get<IDbAssetSupport>();
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = StringTranslator.GetString("Library.ImportMediaDlg.Title");
            // Filter entries are description|pattern pairs, so the eight arguments make three
            // choices: media, images and videos, the last two with their format description in
            // parentheses.
            dialog.Filter = string.Format("{0}|{1}|{2} ({3})|{4}|{5} ({6})|{7}",
                StringTranslator.GetString("Library.ImportMediaDlg.ImportItemAssetType/Media"), support.GetImportMediaFormatString(),
                StringTranslator.GetString("Library.ImportMediaDlg.ImportItemAssetType/Image"), support.GetImportImageFormatDescriptString(), support.GetImportImageFormatString(),
                StringTranslator.GetString("Library.ImportMediaDlg.ImportItemAssetType/Video"), support.GetImportVideoFormatDescriptString(), support.GetImportVideoFormatString());
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Runs only on OK, handing every chosen file to the importer with the model's
                // current FolderID.
                new Importer().ImportFiles(dialog.FileNames, LibraryModel.FolderID);
            }
        }

        /// <summary>
        /// Imports the pictures and videos in the chosen folder and its subfolders into the
        /// selected folder.
        /// </summary>
        public void ImportFolders()
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Lists every file in the chosen folder and all its subfolders; the next line
                // drops each one whose Media asset type is DbAssetManager.InValid.
                string[] files = Directory.GetFiles(dialog.SelectedPath, "*", SearchOption.AllDirectories);
                new Importer().ImportFiles(Array.FindAll(files, file => new Media(file).FileAssetType != DbAssetManager.InValid), LibraryModel.FolderID);
            }
        }

        public void OpenMovieModePopup()
        {
            _control.movieModeExpander.IsExpanded = true;
        }

        public void UpdateCreateButton(bool isEnable)
        {
            // Raises IsCreateEnable only when the value changes.
            IsCreateEnable = isEnable;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The groups of the item list's group controls; the list keeps the controls of groups it
        /// no longer shows collapsed, which only the shown ones are not.
        /// </summary>
        private List<LibraryGroup> GetGroups(bool shownOnly)
        {
            List<LibraryGroup> groups = new List<LibraryGroup>();
            foreach (FrameworkElement child in _control.libraryItems.Children)
            {
                // Children whose DataContext is not a LibraryGroup are skipped; with shownOnly
                // false, collapsed group controls are included.
                if (child.DataContext is LibraryGroup && (!shownOnly || child.Visibility != Visibility.Collapsed))
                {
                    groups.Add((LibraryGroup)child.DataContext);
                }
            }
            return groups;
        }

        private List<LibraryGroup> ShownGroups
        {
            get { return GetGroups(true); }
        }

        private static List<LibraryItem> GetItems(List<LibraryGroup> groups)
        {
            List<LibraryItem> items = new List<LibraryItem>();
            groups.ForEach(group => items.AddRange(group.DBItems));
            return items;
        }

        private void ClearSelection()
        {
            // Clears IsSelected on items of every group control, collapsed ones too, then empties
            // the id list so the model and the controls agree.
            GetItems(GetGroups(false)).ForEach(item => item.IsSelected = false);
            LibraryModel.PreviewRecordIDList.Clear();
        }

        /// <summary>
        /// New groups keep the selection when the model asked for it; otherwise it is cleared.
        /// </summary>
        private void RefreshSelection()
        {
            // The retain flag is used once: it is reset below, so the next Groups change clears
            // the selection unless the model sets it again.
            if (!LibraryModel.IsRetainSelectState)
            {
                ClearSelection();
                return;
            }
            LibraryModel.IsRetainSelectState = false;
            foreach (LibraryItem item in GetItems(LibraryModel.Groups))
            {
                // An item is selected exactly when its RecordID is still in PreviewRecordIDList.
                item.IsSelected = LibraryModel.PreviewRecordIDList.Contains(item.RecordID);
            }
        }

        /// <summary>
        /// Takes the check state of the shown items into SelectedFilesInGroups, keyed by their
        /// group's face id (-1 outside face groups); records not shown keep their entries.
        /// </summary>
        private void MergeSelectFiles()
        {
            Dictionary<int, List<uint>> selected = new Dictionary<int, List<uint>>();
            foreach (KeyValuePair<int, List<uint>> pair in LibraryModel.SelectedFilesInGroups)
            {
                // Each list is copied, so the model's current lists are never changed in place; a
                // new dictionary replaces the old one at the end.
                selected[pair.Key] = new List<uint>(pair.Value);
            }
            foreach (LibraryGroup group in ShownGroups)
            {
                if (!selected.ContainsKey(group.FaceID))
                {
                    selected[group.FaceID] = new List<uint>();
                }
                foreach (LibraryItem item in group.DBItems)
                {
                    // Removing before adding leaves one entry per checked record, moved to the
                    // end; e.g. [5,7,9] with shown item 5 unchecked and 7 checked becomes [9,7],
                    // and 9, not shown, stays.
                    selected[group.FaceID].Remove(item.RecordID);
                    if (item.IsChecked)
                    {
                        selected[group.FaceID].Add(item.RecordID);
                    }
                }
            }
            LibraryModel.SelectedFilesInGroups = selected;
        }

        /// <summary>
        /// The selected records go into a new face group, move from the selected face group to a
        /// new one, or leave the selected face group.
        /// </summary>
        private void EditFaceGroup(string change)
        {
            IAssetDb db = PublicInterface.Get<IAssetDb>();
            // The selected ids are taken as an array before any database change.
            uint[] records = LibraryModel.PreviewRecordIDList.ToArray();
            int folderID = (int)LibraryModel.FolderID;
            if (change == "AddToNewGroup")
            {
                // The new group's id goes to the face selector; when the selector raises
                // SelectedGroupFaceID, FaceSelector_PropertyChanged carries it into
                // SelectGroupFaceID.
                _control.faceSelector.SelectedGroupFaceID = (int)db.CreateFaceGroup(records, folderID);
            }
            else if (change == "MoveToNewGroup")
            {
                // The new group is made first so the records have a target to move to from the
                // currently selected group.
                int faceID = (int)db.CreateNewFaceGroup(folderID);
                db.MoveToFaceGroup(records, SelectGroupFaceID, faceID, folderID);
                _control.faceSelector.SelectedGroupFaceID = faceID;
            }
            else
            {
                // Any other name, here RemoveFromThisGroup, takes the records out of the selected
                // face group.
                db.RemoveFromFaceGroup(records, SelectGroupFaceID, folderID);
            }
        }

        /// <summary>
        /// Offers the other face groups; the checked ones are merged into the selected one.
        /// </summary>
        private void MergeWithGroup()
        {
            ObservableCollection<FaceMessageBoxItem> faces = new ObservableCollection<FaceMessageBoxItem>();
            foreach (LibraryGroup group in LibraryModel.Groups)
            {
                // Groups with FaceID -1 and the selected group itself are not offered.
                if (group.FaceID != -1 && group.FaceID != SelectGroupFaceID)
                {
                    // The face image comes from the selector's item control; when none is found
                    // the box item gets a null image.
                    FaceSelectorItemControl control = _control.faceSelector.faceSelectorPanel.FindFaceSelectorItemControl(group);
                    faces.Add(new FaceMessageBoxItem(LibraryModel.FolderID, group.FaceID, control == null ? null : control.faceImg.Source, true));
                }
            }
            List<int> faceIDs = new List<int>();
            FaceMessageBox msgBox = new FaceMessageBox();
            // faceIDs is filled with the chosen ids; on Cancel nothing is merged.
            if (msgBox.Show(StringTranslator.GetString("FaceMessageBox.Merge.Caption"), StringTranslator.GetString("FaceMessageBox.Merge.Message"), MessageBoxButton.OKCancel, faces, ref faceIDs) == MessageBoxResult.OK)
            {
                foreach (int faceID in faceIDs)
                {
                    // Each chosen group is merged into the selected one in turn, in the order
                    // returned.
                    PublicInterface.Get<IAssetDb>().MergeFaceGroup(faceID, SelectGroupFaceID, (int)LibraryModel.FolderID);
                }
            }
        }

        private void FaceSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other selector notifications are ignored; the SelectGroupFaceID setter drops
            // unchanged values.
            if (e.PropertyName == "SelectedGroupFaceID")
            {
                SelectGroupFaceID = _control.faceSelector.SelectedGroupFaceID;
            }
        }

        /// <summary>
        /// Makes the movie from the chosen options, or remakes it when the timeline already uses
        /// library files.
        /// </summary>
        private void ExecuteCreate(object parameter)
        {
            // No library files in the timeline means a fresh create; otherwise the timeline is
            // modified, both using the movie mode control's options.
            if (LibraryModel.UsedInTLList.Count == 0)
            {
                LibraryModel.ExecuteCreateCommand(_control.movieModeControl);
            }
            else
            {
                LibraryModel.ExecuteModifyCommand(_control.movieModeControl);
            }
            // Disabled after either path until the model asks for it again.
            UpdateCreateButton(false);
        }
        #endregion
    }
}
