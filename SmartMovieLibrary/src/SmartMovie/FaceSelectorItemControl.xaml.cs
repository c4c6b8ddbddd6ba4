/*
 * Shows one face group (the LibraryGroup in DataContext) as a thumbnail with an editable name, and
 * supports drag, drop and a context menu. Visible controls are put in a static queue, and a
 * background procedure registered with the thread manager takes one control per call and runs
 * RefreshImg. RefreshImg picks the record on the UI thread, loads the thumbnail on the calling
 * thread, then builds the bitmap back on the UI thread. Dropping records or another group asks for
 * confirmation and then adds faces or merges groups through the asset database; a rename that
 * clashes with an existing name offers a merge instead. Loaded, Unloaded and DataContextChanged
 * move the subscription to the group's PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartMovie
{
    /// <summary>
    /// FaceSelectorItemControl.xaml 的交互逻辑
    /// </summary>
    public partial class FaceSelectorItemControl : ItemsPanelControl,INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for FaceName and IsChangingFaceName so that XAML bindings read them again.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
            }
        }

        public FaceSelectorItemControl()
        {
            InitializeComponent();

            // One DragManager per control; its events are hooked in Loaded, not here.
            _dragManager = new DragManager(this);
        }

        #region "Event Handle"
        private void ItemsPanelControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each handler is removed before it is added, so repeated Loaded events leave only one
            // subscription.
            _dragManager.CanDrag -= OnCanDrag;
            _dragManager.CanDrag += OnCanDrag;
            _dragManager.BeginDrag -= OnBeginDrag;
            _dragManager.BeginDrag += OnBeginDrag;

            this.IsVisibleChanged -= Element_IsVisibleChanged;
            this.IsVisibleChanged += Element_IsVisibleChanged;
            // Only the control's own Visibility is checked here; IsVisibleChanged later adds the
            // control to or removes it from the render queue.
            if (this.Visibility == Visibility.Visible)
            {
                AddRender();
            }

            // The -= first means that if DataContextChanged already subscribed to this group,
            // Loaded does not add a second handler.
            LibraryGroup input = DataContext as LibraryGroup;
            if (input != null)
            {
                input.PropertyChanged -= Item_PropertyChanged;
                input.PropertyChanged += Item_PropertyChanged;
            }

            Refresh();
        }

        /// <summary>
        /// The group lets go of the control while it is out of the visual tree; Loaded listens
        /// again.
        /// </summary>
        private void ItemsPanelControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LibraryGroup input = DataContext as LibraryGroup;
            if (input != null)
            {
                input.PropertyChanged -= Item_PropertyChanged;
            }
        }

        /// <summary>
        /// Dragging is allowed only for a real face group; FaceID -1 is the group that FaceName
        /// shows as Library.Others when it has no label.
        /// </summary>
        internal void OnCanDrag(object sender, CanDragEventArgs e)
        {
            LibraryGroup input = DataContext as LibraryGroup;
            if (input == null || input.FaceID == -1)
            {
                e.CanDrag = false;
                return;
            }
            e.CanDrag = true;
        }

        private void OnBeginDrag(object sender, DraggingEventArgs e)
        {
            // If sender is not this control type, or it has no DataContext, nothing is configured,
            // but the mouse event is still marked as handled.
            FaceSelectorItemControl itemControl = sender as FaceSelectorItemControl;
            //Check Condition
            if (itemControl != null && itemControl.DataContext != null)
            {
                //Configure AllowedEffects
                e.AllowedEffects = DragDropEffects.Copy | DragDropEffects.Move;

                //Configure DragFeedbackOffset, location of the drag feedback relative to the mouse cursor
                Nullable<Point> currPoint = null;
                DragFeedbackControl feedbackControl = null;
                if (feedbackControl == null)
                {
                    feedbackControl = new DragFeedbackControl(itemControl, false);
                }
                //Configure Drag Feedback
                if (currPoint.HasValue)
                {
                    e.DragFeedbackOffset = new Nullable<Point>(currPoint.Value);
                }
                // The drag feedback is a DragFeedbackControl built from the dragged item control.
                e.DragFeedback = feedbackControl;
                //Configure DataObect
                e.DataObject = CreateDataObjectForCopyOperation(itemControl);
            }
            // Marked as handled in every case, so the mouse event does not reach further handlers
            // after a drag starts.
            e.MouseEventArgs.Handled = true;
        }

        /// <summary>
        /// Returns an empty DataObject when DataContext is not a LibraryGroup. Otherwise it stores
        /// a FaceDragGroup with the group and its current image under the LibraryGroup format.
        /// OnDrop on another item reads this, and the image lets the merge dialog show both faces.
        /// </summary>
        private IDataObject CreateDataObjectForCopyOperation(FaceSelectorItemControl elem)
        {
            DataObject data = new DataObject();
            if (!(this.DataContext is LibraryGroup))
            {
                return data;
            }
            LibraryGroup input = this.DataContext as LibraryGroup;
            FaceDragGroup dragGroup = new FaceDragGroup();
            dragGroup.Group = input;
            dragGroup.FaceImg = this.faceImg.Source;
            DataObjectHelper.SetDataNonSerialized(data, DragDropFormats.LibraryGroup, dragGroup);
            return data;
        }

        /// <summary>
        /// Fires on every visibility change; ReTryRender decides whether the control enters or
        /// leaves the render queue.
        /// </summary>
        private void Element_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ReTryRender();
        }

        /// <summary>
        /// Try to Main Thread Render,Because the visible changed,
        /// We can not get the RecordID immediately
        /// </summary>
        public void ReTryRender()
        {
            // A control without a group is taken out of the queue, so the render thread never
            // calls RefreshImg for it.
            if (!(this.DataContext is LibraryGroup))
            {
                RemoveRender();
                return;
            }
            if (this.IsVisible)
            {
                AddRender();
            }
            else
            {
                RemoveRender();
            }
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old group to the new one, so a reused
        /// control stops reacting to its previous group.
        /// </summary>
        private void ItemsPanelControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LibraryGroup oldValue = e.OldValue as LibraryGroup;
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= Item_PropertyChanged;
            }

            LibraryGroup newValue = e.NewValue as LibraryGroup;
            if (newValue != null)
            {
                newValue.PropertyChanged += Item_PropertyChanged;
            }

            // The control is queued again so that a control given a new group also gets that
            // group's thumbnail.
            Refresh();
            //replace real image if exist
            ReTryRender();
        }

        /// <summary>
        /// Only FaceID changes matter, because both the name query and the thumbnail choice depend
        /// on it.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FaceID")
            {
                Refresh();
                ReTryRender();
            }
        }

        /// <summary>
        /// Raising FaceName makes the binding call the FaceName getter again, which queries the
        /// database for the label.
        /// </summary>
        private void Refresh()
        {
            LibraryGroup input = this.DataContext as LibraryGroup;
            if (input == null)
            {
                return;
            }
            //change name is not update by item changed action
            OnPropertyChanged("FaceName");
        }
        #endregion

        #region "Drag Event Handle"

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover border takes its color from the skin resource; on leave it becomes
            // transparent.
            hoverBorder.BorderBrush = this.FindResource("Skin05_TextColor_Select") as Brush;
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            hoverBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Called from RenderThreadProc on the render thread. Dispatcher.Invoke runs synchronously,
        /// so the locals set inside the lambda are ready when the database and thumbnail calls
        /// below run off the UI thread.
        /// </summary>
        public void RefreshImg()
        {
            // Starting values: recordID uint.MaxValue means nothing to load, faceID -1 means a
            // whole-record thumbnail, and folderID -1 means no folder was matched.
            uint recordID = uint.MaxValue;
            int faceID = -1;
            int folderID = -1;
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (!(this.DataContext is LibraryGroup) || (this.DataContext as LibraryGroup).DBItems == null)
                {
                    return;
                }
                // An empty group shows the create-group image, and recordID stays at
                // uint.MaxValue, so the method stops after Invoke.
                if ((this.DataContext as LibraryGroup).DBItems.Count == 0)
                {
                    faceImg.Source = Application.Current.FindResource("Skin02_CreateGroup_Image") as BitmapSource;
                    return;
                }
                faceID = (this.DataContext as LibraryGroup).FaceID;
                // The first item is the default record. For a face group where no record matches
                // below, it is still used with folderID -1, for example
                // GetRecordThumb(recordFirst, 5, -1) for face 5.
                recordID = (this.DataContext as LibraryGroup).DBItems[0].RecordID;

                uint currentFolderID = (this.DataContext as LibraryGroup).Model.FolderID;
                bool isFoundImgID_LastTime = false;
                if (faceID != -1)
                {
                    // The record chosen last time is reused if it is still in the group, which
                    // skips a database query per item.
                    if (_imgItemRecordID != uint.MaxValue)
                    {
                        foreach (LibraryItem item in (this.DataContext as LibraryGroup).DBItems)
                        {
                            if (item.RecordID == _imgItemRecordID)
                            {
                                folderID = (int)currentFolderID;
                                recordID = _imgItemRecordID;
                                isFoundImgID_LastTime = true;
                                break;
                            }
                        }
                    }

                    if (!isFoundImgID_LastTime)
                    {
                        // Each record's FaceIDs maps a folder id to face ids. The first record
                        // whose list for the current folder contains faceID is used and remembered
                        // in _imgItemRecordID.
                        foreach (LibraryItem item in (this.DataContext as LibraryGroup).DBItems)
                        {
                            var queryApi = PublicInterface.Get<IAssetDbQuery>();
                            var dbItem = queryApi.GetDbObject(item.RecordID) as DbFileRecord;
                            if (dbItem != null && dbItem.FaceIDs.ContainsKey((int)currentFolderID) && dbItem.FaceIDs[(int)currentFolderID].Contains(faceID))
                            {
                                folderID = (int)currentFolderID;
                                recordID = item.RecordID;
                                _imgItemRecordID = recordID;
                                // This return leaves only the lambda; RefreshImg goes on with the
                                // recordID found here.
                                return;
                            }
                        }
                    }

                }
            }));

            if (recordID == uint.MaxValue)
            {
                return;
            }
            var qApi = PublicInterface.Get<IAssetDbQuery>();
            // A record that no longer resolves to a DbFileRecord stops the method without touching
            // the image.
            var record = qApi.GetDbObject(recordID) as DbFileRecord;
            if (record == null)
            {
                return;
            }

            //Get Thumbnail
            var thumbnailApi = PublicInterface.Get<IThumbnailLoader>();
            ISample sample = null;
            // A group without a face gets the whole-record thumbnail in BGR; a face group gets a
            // thumbnail looked up by record, face and folder.
            if (faceID == -1)
            {
                sample = thumbnailApi.GetRecordThumb(new ThumbnailQueryStruct(recordID, ThumbnailColorSpace.BGR));
            }
            else
            {
                sample = thumbnailApi.GetRecordThumb(new ThumbnailQueryStruct(recordID, faceID, folderID));
            }
            if (sample != null)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    byte[] data = sample.GetSampleData();
                    // The image uses Bgr24 at 96 DPI, so each row is three bytes per pixel: a
                    // width of 120 gives a stride of 360, and the data must hold at least 360
                    // times the height in bytes.
                    var bitmap = BitmapSource.Create(sample.Width, sample.Height, 96, 96,
                      PixelFormats.Bgr24, null,
                      data, sample.Width * 3);
                    faceImg.Source = bitmap;
                }));
            }
        }
        #endregion

        #region "Render Image"
        /// <summary>
        /// Record whose face was last shown; uint.MaxValue means none. It is trusted only after it
        /// is found again in the current group's items.
        /// </summary>
        private uint _imgItemRecordID = uint.MaxValue;

        /// <summary>
        /// Static queue shared by every instance. The UI thread adds and removes entries and the
        /// render thread takes them, so all access goes through _lock.
        /// </summary>
        private static List<FaceSelectorItemControl> _renderList = new List<FaceSelectorItemControl>();
        private static object _lock = new object();

        /// <summary>
        /// Duplicates are refused, so a control waits in the queue at most once.
        /// </summary>
        private void AddRender()
        {
            lock (_lock)
            {
                if (!_renderList.Contains(this))
                {
                    _renderList.Add(this);
                }
            }
        }

        private void RemoveRender()
        {
            lock (_lock)
            {
                if (_renderList.Contains(this))
                {
                    _renderList.Remove(this);
                }
            }
        }

        /// <summary>
        /// ThreadProc
        /// </summary>
        /// <returns>True:Continue; False:Wait</returns>
        private static bool RenderThreadProc()
        {
            FaceSelectorItemControl item = null;
            lock (_lock)
            {
                if (_renderList.Count != 0)
                {
                    item = _renderList[0];
                    _renderList.RemoveAt(0);
                }
            }
            if (item != null)
            {
                item.RefreshImg();
            }
            return true;
        }

        /// <summary>
        /// Registers the static RenderThreadProc with the thread manager; until this runs, queued
        /// controls are not rendered.
        /// </summary>
        public static void StartThread()
        {
            IThreadManager threadManager = PublicInterface.Get<IThreadManager>();
            threadManager.Register(new ThreadProc(RenderThreadProc));
        }

        public static void ShutDown()
        {
            IThreadManager threadManager = PublicInterface.Get<IThreadManager>();
            // A new delegate to the same static method is passed; delegates to the same static
            // method compare as equal, which lets the registration be matched.
            threadManager.UnRegister(new ThreadProc(RenderThreadProc));
        }
        #endregion

        #region "DragDrop Event Handle"
        /// <summary>
        /// A drop is accepted only onto a real face group, and only when the data is a record list
        /// or a dragged group; the background shows the hover color while the drop is allowed.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            LibraryGroup input = this.DataContext as LibraryGroup;
            if (input == null || input.FaceID == -1)
            {
                e.Effects = DragDropEffects.None;
                this.Background = new SolidColorBrush(Colors.Transparent);
                return;
            }
            Dictionary<int,List<uint>> draggedRecords = DataObjectHelper.GetData(e.Data, DragDropFormats.DbRIDList) as Dictionary<int, List<uint>>;
            if (draggedRecords != null)
            {
                e.Effects = DragDropEffects.Copy;
                this.Background = this.FindResource("Skin02_ItemDragHoverBackground_Color") as Brush;
                return;
            }
            FaceDragGroup dragGroup = DataObjectHelper.GetData(e.Data, DragDropFormats.LibraryGroup) as FaceDragGroup;
            if (dragGroup != null)
            {
                e.Effects = DragDropEffects.Copy;
                this.Background = this.FindResource("Skin02_ItemDragHoverBackground_Color") as Brush;
                return;
            }
            e.Effects = DragDropEffects.None;
            this.Background = new SolidColorBrush(Colors.Transparent);
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            // Leaving resets the effect and clears the hover background set in OnDragEnter.
            e.Effects = DragDropEffects.None;
            this.Background = new SolidColorBrush(Colors.Transparent);
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // If both formats are present, the record list wins and the group data is ignored.
            Dictionary<int, List<uint>> draggedRecords = DataObjectHelper.GetData(e.Data, DragDropFormats.DbRIDList) as Dictionary<int, List<uint>>;
            FaceDragGroup dragGroup = DataObjectHelper.GetData(e.Data, DragDropFormats.LibraryGroup) as FaceDragGroup;
            LibraryGroup itemGroup = this.DataContext as LibraryGroup;
            if (itemGroup == null || itemGroup.FaceID == -1)
            {
                return;
            }
            if (draggedRecords == null && dragGroup == null)
            {
                return;
            }
            var api = PublicInterface.Get<IAssetDb>();
            var queryApi = PublicInterface.Get<IAssetDbQuery>();
            ObservableCollection<FaceMessageBoxItem> faceList = new ObservableCollection<FaceMessageBoxItem>();
            if (draggedRecords != null)
            {
                // Only the first key of the dictionary is used as the source face. Records dragged
                // from this same face are ignored. An empty dictionary makes ElementAt throw.
                int sourceFaceID = draggedRecords.Keys.ElementAt(0);
                if (sourceFaceID != itemGroup.FaceID)
                {
                    List<uint> recordIDList = draggedRecords[sourceFaceID];
                    FaceMessageBox fMsgBox = new FaceMessageBox();
                    string caption = StringTranslator.GetString("FaceMessageBox.Add.Caption");
                    // The count in the message is taken before records already in the group are
                    // removed from the list.
                    string message = String.Format(StringTranslator.GetString("FaceMessageBox.Add.Message"), recordIDList.Count);
                    FaceMessageBoxItem messageBoxItem = new FaceMessageBoxItem(itemGroup.Model.FolderID, itemGroup.FaceID, this.faceImg.Source, false);
                    faceList.Add(messageBoxItem);
                    if (fMsgBox.Show(caption, message, MessageBoxButton.OKCancel, faceList) == MessageBoxResult.OK)
                    {
                        // Records already in this group are removed from recordIDList and their
                        // paths are collected for an error list. This changes the list held in the
                        // drag data. The loop runs over DBItems, not over recordIDList, so
                        // removing from it is allowed.
                        List<string> existingPaths = new List<string>();
                        foreach (LibraryItem item in itemGroup.DBItems)
                        {
                            if (recordIDList.Contains(item.RecordID))
                            {
                                var record = queryApi.GetDbObject(item.RecordID) as DbFileRecord;
                                if (record != null)
                                {
                                    if (!String.IsNullOrEmpty(record.FullPath) && !existingPaths.Contains(record.FullPath))
                                    {
                                        existingPaths.Add(record.FullPath);
                                    }
                                    recordIDList.Remove(item.RecordID);
                                }
                            }
                        }
                        if (existingPaths.Count > 0)
                        {
                            caption = StringTranslator.GetString("ImportErrorDialog.AddtoGroup.Caption");
                            message = String.Format(StringTranslator.GetString("ImportErrorDialog.Group.Message"), existingPaths.Count);
                            var errorDialog = new ImportErrorDialog();
                            errorDialog.SetString(caption, message);
                            errorDialog.SetErrorList(existingPaths);
                            errorDialog.ShowDialog();
                        }
                        // If every dragged record was already in the group, no database call is
                        // made.
                        if (recordIDList.Count > 0)
                        {
                            api.SetAdditionFace(recordIDList.ToArray(), itemGroup.FaceID, (int)itemGroup.Model.FolderID);
                        }
                    }
                }
            }
            else if (dragGroup != null)
            {
                // Dropping a group on itself does nothing. On Yes, this group becomes the selected
                // one first, then the dragged group is merged into this one in this group's
                // folder.
                if (dragGroup.Group != null && dragGroup.Group.FaceID != itemGroup.FaceID)
                {
                    FaceMessageBox fMsgBox = new FaceMessageBox();
                    string caption = StringTranslator.GetString("FaceMessageBox.Merge.Caption");
                    string message = StringTranslator.GetString("FaceMessageBox.Merge.Message");
                    FaceMessageBoxItem messageBoxItem = new FaceMessageBoxItem(itemGroup.Model.FolderID, itemGroup.FaceID, this.faceImg.Source, false);
                    faceList.Add(messageBoxItem);
                    messageBoxItem = new FaceMessageBoxItem(dragGroup.Group.Model.FolderID, dragGroup.Group.FaceID, dragGroup.FaceImg, false);
                    faceList.Add(messageBoxItem);
                    if (fMsgBox.Show(caption, message, MessageBoxButton.YesNo, faceList) == MessageBoxResult.Yes)
                    {
                        SetSelectedGroupFaceID();
                        api.MergeFaceGroup(dragGroup.Group.FaceID, itemGroup.FaceID, (int)itemGroup.Model.FolderID);
                    }
                }
            }

            // Reached only when no early return was taken, so the hover background is cleared
            // after a handled drop.
            this.Background = new SolidColorBrush(Colors.Transparent);
        }
        #endregion

        #region "Rename"
        /// <summary>
        /// Every read queries the LabelInfo label for this face and folder, and copies it into the
        /// view model only if that name is still null. With no label, FaceID -1 gives the Others
        /// text and any other face gives the default face name.
        /// </summary>
        public string FaceName
        {
            get
            {
                LibraryGroup viewModel = this.DataContext as LibraryGroup;
                if (viewModel != null)
                {
                    var api = PublicInterface.Get<IAssetDbQuery>();
                    string name = api.QueryString(String.Format("select LabelName from LabelInfo where LabelID='{0}' and tagid='{1}';", viewModel.FaceID,viewModel.Model.FolderID));
                    if (!String.IsNullOrEmpty(name))
                    {
                        if (viewModel.FaceName == null)
                        {
                            viewModel.FaceName = name;
                        }
                        return name;
                    }
                    else
                    {
                        if (viewModel.FaceID == -1)
                        {
                            return StringTranslator.GetString("Library.Others");
                        }
                    }
                }
                return StringTranslator.GetString("Library.DefultFaceName");
            }
        }
        private bool _isChangingFaceName = false;
        /// <summary>
        /// Changes the binding-visible edit state and notifies only when the value actually
        /// changes.
        /// </summary>
        public bool IsChangingFaceName
        {
            get
            {
                return _isChangingFaceName;
            }
            set
            {
                if (_isChangingFaceName != value)
                {
                    _isChangingFaceName = value;
                    OnPropertyChanged("IsChangingFaceName");
                }
            }
        }

        /// <summary>
        /// Clicking the name opens the editor only for a real face group. The flag is reset so that
        /// the next focus loss commits the edit.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LibraryGroup itemGroup = this.DataContext as LibraryGroup;
            if(itemGroup == null || itemGroup.FaceID == -1)
            {
                return;
            }
            _textBoxWillLoseFocus = false;
            this.IsChangingFaceName = true;
            this.inputTextBox.Text = this.FaceName;
            //wait for updating the visible
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (System.Windows.Forms.MethodInvoker)delegate
            {
                this.inputTextBox.Focus();
                this.inputTextBox.SelectAll();
            });
        }

        private void InputTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
            {
                // The flag is set after committing so that the LostFocus that follows does not
                // commit the same edit a second time.
                InputFinish();
                _textBoxWillLoseFocus = true;
                e.Handled = true;
            }
        }

        private void InputTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if(_textBoxWillLoseFocus)
            {
                return;
            }
            InputFinish();
        }

        /// <summary>
        /// Looks up a label with the same name in the same folder; single quotes in the name are
        /// doubled for the SQL text. If there is no match, or the match is this face, the face is
        /// renamed. If another face has that name, the user is offered a merge of this group into
        /// that one. Edit mode always ends and FaceName is raised again.
        /// </summary>
        private void InputFinish()
        {
            var api = PublicInterface.Get<IAssetDb>();
            var queryApi = PublicInterface.Get<IAssetDbQuery>();
            LibraryGroup viewModel = this.DataContext as LibraryGroup;
            if (api != null && queryApi != null && viewModel != null && IsFaceNameValid(this.inputTextBox.Text))
            {
                string sql = String.Format("select labelID from labelinfo where labelname = '{0}' and TagID = '{1}';", this.inputTextBox.Text.Replace("'", "''"),viewModel.Model.FolderID);
                var labelIDs = queryApi.Query(sql);
                if (labelIDs == null || labelIDs.Count == 0)
                {
                    api.UpdateRecordFaceName((uint)viewModel.FaceID, this.inputTextBox.Text, (int)viewModel.Model.FolderID);
                }
                else if (labelIDs[0] == viewModel.FaceID)
                {
                    api.UpdateRecordFaceName((uint)viewModel.FaceID, this.inputTextBox.Text, (int)viewModel.Model.FolderID);
                }
                else
                {
                    // The merge path needs a FaceSelectorPanel parent and an item control for the
                    // matching group; without them no merge is offered.
                    FaceSelectorPanel parent = this.Parent as FaceSelectorPanel;
                    if (parent != null)
                    {
                        LibraryGroup group = null;
                        foreach (LibraryGroup g in parent.Groups)
                        {
                            if (g.FaceID == labelIDs[0])
                            {
                                group = g;
                                break;
                            }
                        }
                        FaceSelectorItemControl itemControl = parent.FindFaceSelectorItemControl(group, false);
                        if (itemControl != null)
                        {
                            ObservableCollection<FaceMessageBoxItem> faceList = new ObservableCollection<FaceMessageBoxItem>();
                            FaceMessageBoxItem messageBoxItem = new FaceMessageBoxItem(group.Model.FolderID, group.FaceID, itemControl.faceImg.Source, false);
                            faceList.Add(messageBoxItem);
                            messageBoxItem = new FaceMessageBoxItem(viewModel.Model.FolderID, viewModel.FaceID, this.faceImg.Source, false);
                            faceList.Add(messageBoxItem);
                            string caption = StringTranslator.GetString("FaceMessageBox.Merge.Caption");
                            string message = StringTranslator.GetString("FaceMessageBox.Merge.Message");
                            FaceMessageBox msgBox = new FaceMessageBox();
                            if (msgBox.Show(caption, message, MessageBoxButton.YesNo, faceList) == MessageBoxResult.Yes)
                            {
                                // The surviving group is selected before the merge, and this
                                // group's face is merged into it in that group's folder.
                                parent.SelectedGroupFaceID = group.FaceID;
                                api.MergeFaceGroup(viewModel.FaceID, group.FaceID, (int)group.Model.FolderID);
                            }
                        }
                    }
                }
                // The view model's name is set whenever the name passed the checks, in all three
                // branches above.
                viewModel.FaceName = this.inputTextBox.Text;
            }

            this.IsChangingFaceName = false;
            OnPropertyChanged("FaceName");
        }

        /// <summary>
        /// Rejects empty text, the default placeholder name, and the current name; for example,
        /// entering the name already stored writes nothing.
        /// </summary>
        private bool IsFaceNameValid(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return false;
            }
            if (text == StringTranslator.GetString("Library.DefultFaceName"))
            {
                return false;
            }
            if (text == this.FaceName)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores this group's FaceID as the selected face in the LibraryView. It does nothing
        /// unless the parent is a FaceSelectorPanel whose DataContext is a LibraryView.
        /// </summary>
        private void SetSelectedGroupFaceID()
        {
            var panel = this.Parent as FaceSelectorPanel;
            if (panel != null)
            {
                var library = panel.DataContext as LibraryView;
                var viewModel = this.DataContext as LibraryGroup;
                if (library != null && viewModel != null)
                {
                    library.SelectGroupFaceID = viewModel.FaceID;
                }
            }
        }

        #endregion

        /// <summary>
        /// Set by Enter so that the LostFocus that follows skips InputFinish.
        /// </summary>
        bool _textBoxWillLoseFocus = false;
        private DragManager _dragManager;

        #region "Context Menu"
        /// <summary>
        /// For the FaceID -1 group, merging is disabled. Otherwise merging is enabled only if the
        /// model has another face group with a different FaceID.
        /// </summary>
        private void _this_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            LibraryGroup input = this.DataContext as LibraryGroup;
            if (input == null)
            {
                return;
            }
            if(input.FaceID == -1)
            {
                this.mergeWith.IsEnabled = false;
                return;
            }
            bool hasFaceItem = false;
            List<LibraryGroup> groups = input.Model.Groups;
            foreach (var g in groups)
            {
                if (g.FaceID != -1 && g.FaceID != input.FaceID)
                {
                    hasFaceItem = true;
                    break;
                }
            }
            this.mergeWith.Visibility = System.Windows.Visibility.Visible;
            if (hasFaceItem)
            {
                this.mergeWith.IsEnabled = true;
            }
            else
            {
                this.mergeWith.IsEnabled = false;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            LibraryGroup input = this.DataContext as LibraryGroup;
            MenuItem item = sender as MenuItem;
            if (input == null || item == null)
            {
                return;
            }
            // The action is chosen by the menu item's Name, which matches the x:Name values
            // mergeWith and removeFaceGroup.
            if (item.Name == "mergeWith")
            {
                input.Model.MergeWithGroup();
            }
            else if (item.Name == "removeFaceGroup")
            {
                string caption = StringTranslator.GetString("FaceTab.RemoveGroup.Caption");
                string message = StringTranslator.GetString("FaceTab.RemoveGroup.Message");
                HRMessageBox msgBox = new HRMessageBox();
                if (msgBox.Show(caption, message, MessageBoxButton.YesNo, false) == MessageBoxResult.Yes)
                {
                    var api = PublicInterface.Get<IAssetDb>();
                    if (api != null)
                    {
                        var queryApi = PublicInterface.Get<IAssetDbQuery>();
                        string sql = String.Empty;
                        // Folder 0 reads labels from RecordTags, and other folders read
                        // RecordLabel filtered by folder. In both cases records that carry this
                        // face through the AdditionFace property are also queried, and the two
                        // SELECT statements are sent as one string.
                        if (input.Model.FolderID == 0)
                        {
                            sql += String.Format("SELECT distinct RecordID from RecordTags Where label ='{0}';", input.FaceID); 
                            sql+= String.Format("SELECT RecordID FROM RecordPropertys WHERE PropertyName='AdditionFace' and PropertyValue = '{0}';", input.FaceID);
                        }
                        else
                        {
                             sql+= String.Format("SELECT distinct RecordID from RecordLabel Where label ='{0}' and FolderID = '{1}';", input.FaceID, input.Model.FolderID); 
                             sql+= String.Format("SELECT RecordID FROM RecordPropertys WHERE PropertyName='AdditionFace' and PropertyValue = '{0}' and PropertyValue2='{1}';", input.FaceID, input.Model.FolderID);				 
                        }
                        
                        List<uint> recordIDs = queryApi.Query(sql);
                        // When no records are found, the now-empty group is removed; otherwise
                        // those records are taken out of the face group.
                        if (recordIDs.Count == 0)
                        {
                            api.RemoveEmptyFaceGroup(input.FaceID, (int)input.Model.FolderID);
                        }
                        else
                        {
                            api.RemoveFromFaceGroup(recordIDs.ToArray(), input.FaceID, (int)input.Model.FolderID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the box becomes checked; unchecking changes nothing here. It selects this
        /// group in the panel, deselects the others and skips the create-group placeholder.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!selectAllCheckBox.IsChecked.Value)
            {
                return;
            }
            FaceSelectorPanel panel = this.Parent as FaceSelectorPanel;
            LibraryGroup itemGroup = this.DataContext as LibraryGroup;
            if (itemGroup == null || panel == null)
            {
                return;
            }
            foreach (LibraryGroup group in panel.Groups)
            {
                if (group is LibraryFaceCreateGroup)
                {
                    continue;
                }
                if (group.FaceID == itemGroup.FaceID)
                {
                    group.IsSelected = true;
                    panel.SelectedGroup = group;
                    SetSelectedGroupFaceID();
                }
                else
                {
                    group.IsSelected = false;
                }
            }
        }
        #endregion

        private void inputTextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the edit box selects all of its text.
            this.inputTextBox.SelectAll();
        }
    }
}
