using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SmartMovie
{
    /// <summary>
    /// One library item: its thumbnail, check box and selection. A drag from it carries the
    /// selected records of its group.
    /// </summary>
    public partial class LibraryItemControl : ItemsPanelControl
    {
        private DragManager _dragManager;

        public LibraryItemControl()
        {
            InitializeComponent();

            _dragManager = new DragManager(this);
            _dragManager.CanDrag += OnCanDrag;
            _dragManager.BeginDrag += OnBeginDrag;
        }

        /// <summary>
        /// A shown item, or one given another record while shown, waits for its thumbnail in the
        /// thumbnail manager; a hidden one leaves the queue.
        /// </summary>
        private void OnRenderStateChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ILibraryThumbnailManager manager = PublicInterface.Get<ILibraryThumbnailManager>();
            if (IsVisible)
            {
                manager.AddRender(this);
            }
            else
            {
                manager.RemoveRender(this);
            }
        }

        /// <summary>
        /// A plain click on an unselected item selects it alone, a Ctrl click adds it; the item's
        /// record becomes the library's selected file.
        /// </summary>
        private void ItemsPanelControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LibraryItem item = DataContext as LibraryItem;
            if (item == null || item.Model == null)
            {
                return;
            }
            if (!item.IsSelected && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                item.Model.ClearSelected();
            }
            item.IsSelected = true;
            item.Model.SelectedFile = PublicInterface.Get<IAssetDbQuery>().GetDbObject(item.RecordID) as DbFileRecord;
        }

        /// <summary>
        /// Runs on the thumbnail manager's thread; the control is read and drawn on the UI thread.
        /// </summary>
        public void RefreshImg()
        {
            uint recordID = uint.MaxValue;
            Dispatcher.Invoke(new Action(() =>
            {
                LibraryItem item = DataContext as LibraryItem;
                if (item != null)
                {
                    recordID = item.RecordID;
                }
            }));
            if (recordID == uint.MaxValue)
            {
                return;
            }
            ISample sample = PublicInterface.Get<IThumbnailLoader>().GetRecordThumb(new ThumbnailQueryStruct(recordID, ThumbnailColorSpace.BGR));
            if (sample == null)
            {
                return;
            }
            byte[] data = sample.GetSampleData();
            Dispatcher.Invoke(new Action(() =>
            {
                thumbImg.Source = BitmapSource.Create(sample.Width, sample.Height, 96, 96, PixelFormats.Bgr24, null, data, sample.Width * 3);
            }));
        }

        private void OnCanDrag(object sender, CanDragEventArgs e)
        {
            e.CanDrag = DataContext is LibraryItem && Parent is LibraryItemsPanel;
        }

        /// <summary>
        /// The drag data is in SelectedFilesInGroups form: the group's face id (-1 outside face
        /// groups) with the group's selected records, or this record alone when it is not
        /// selected.
        /// </summary>
        private void OnBeginDrag(object sender, DraggingEventArgs e)
        {
            LibraryItem item = DataContext as LibraryItem;
            LibraryGroup group = ((LibraryItemsPanel)Parent).DataContext as LibraryGroup;
            if (group == null)
            {
                return;
            }
            List<uint> records = ((LibraryItemsPanel)Parent).GetSelectRecords();
            if (!item.IsSelected)
            {
                records = new List<uint> { item.RecordID };
            }
            DataObject data = new DataObject();
            DataObjectHelper.SetDataNonSerialized(data, DragDropFormats.DbRIDList, new Dictionary<int, List<uint>> { { group.FaceID, records } });
            e.DataObject = data;
            e.AllowedEffects = DragDropEffects.Copy | DragDropEffects.Move;
        }
    }
}
