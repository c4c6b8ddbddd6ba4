/*
 * Lets the user create a new face group in the library folder of this control's LibraryGroup
 * DataContext, either empty from a button or filled with records dragged onto the control. Drag
 * data counts only when it holds the DbRIDList format as a dictionary of int keys to record-ID
 * lists. OnDragEnter shows a skin highlight brush for such data, and OnDragLeave and OnDrop set
 * the background back to transparent. After a group is created, a FaceSelectorPanel parent has its
 * SelectedGroupFaceID set to the new group's ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SmartMovie
{
    /// <summary>
    /// FaceCreateGroupControl.xaml 的交互逻辑
    /// </summary>
    public partial class FaceCreateGroupControl : ItemsPanelControl
    {
        public FaceCreateGroupControl()
        {
            InitializeComponent();
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // The as-cast gives null for a missing format or a payload of another type, and that
            // null decides whether the drag is offered Copy or None.
            Dictionary<int, List<UInt32>> draggedRecords
                = DataObjectHelper.GetData(e.Data, DragDropFormats.DbRIDList) as Dictionary<int, List<UInt32>>;
            if (draggedRecords != null)
            {
                e.Effects = DragDropEffects.Copy;
                // FindResource looks the brush up in the resource tree by key, so the hover colour
                // comes from the active skin.
                this.Background = FindResource("Skin02_ItemDragHoverBackground_Color") as Brush;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            this.Background = new SolidColorBrush(Colors.Transparent);
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            Dictionary<int, List<UInt32>> draggedRecords
                = DataObjectHelper.GetData(e.Data, DragDropFormats.DbRIDList) as Dictionary<int, List<UInt32>>;

            // A drop goes ahead only with a readable payload and a LibraryGroup DataContext;
            // otherwise the handler returns before any database call.
            if (draggedRecords == null || !(this.DataContext is LibraryGroup))
            {
                return;
            }

            var group = this.DataContext as LibraryGroup;

            // Only the first face key's record list is used. Any other entries in the dictionary
            // are ignored.
            int sourceFaceID = draggedRecords.Keys.ElementAt<int>(0);
            List<UInt32> recordIDs = draggedRecords[sourceFaceID];
            IAssetDb db = PublicInterface.Get<IAssetDb>();
            // The group is created in the folder of this control's LibraryGroup, not the face
            // key carried by the drag data.
            var newFaceID = db.CreateFaceGroup(recordIDs.ToArray(), (int)group.Model.FolderID);
            // If the control sits in some other parent, the group is still created but no
            // selection changes.
            FaceSelectorPanel panel = this.Parent as FaceSelectorPanel;
            if (panel != null)
            {
                panel.SelectedGroupFaceID = (int)newFaceID;
            }

            // Clears the hover highlight set in OnDragEnter.
            e.Effects = DragDropEffects.None;
            this.Background = new SolidColorBrush(Colors.Transparent);
        }

        private void OnCreateGroupClick(object sender, RoutedEventArgs e)
        {
            LibraryGroup group = this.DataContext as LibraryGroup;

            if (group == null)
            {
                return;
            }

            IAssetDb db = PublicInterface.Get<IAssetDb>();
            // CreateNewFaceGroup takes only the folder ID, so this path creates a group with no
            // records, unlike CreateFaceGroup in OnDrop.
            var newFaceID = db.CreateNewFaceGroup((int)group.Model.FolderID);
            FaceSelectorPanel panel = this.Parent as FaceSelectorPanel;
            if (panel != null)
            {
                panel.SelectedGroupFaceID = (int)newFaceID;
            }
        }
    }
}
