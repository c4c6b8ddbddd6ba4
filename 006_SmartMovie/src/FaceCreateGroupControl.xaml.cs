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

        /// <summary>
        /// Only a payload carrying a DbRIDList dictionary is accepted. Anything else shows the
        /// no-drop cursor and clears the hover highlight.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            Dictionary<int, List<UInt32>> faceIDs
                = DataObjectHelper.GetData(e.Data, DragDropFormats.DbRIDList) as Dictionary<int, List<UInt32>>;
            if (faceIDs != null)
            {
                e.Effects = DragDropEffects.Copy;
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
            Dictionary<int, List<UInt32>> faceIDs
                = DataObjectHelper.GetData(e.Data, DragDropFormats.DbRIDList) as Dictionary<int, List<UInt32>>;

            if (faceIDs == null || !(this.DataContext is LibraryGroup))
            {
                return;
            }

            var group = this.DataContext as LibraryGroup;

            // Only the first folder key's face list is used. Any other entries in the dictionary
            // are ignored.
            int folderID = faceIDs.Keys.ElementAt<int>(0);
            List<UInt32> rIDs = faceIDs[folderID];
            IAssetDb db = PublicInterface.Get<IAssetDb>();
            // The group is created in the folder of this control's LibraryGroup, not the folder
            // key carried by the drag data.
            var gridInfoID = db.CreateFaceGroup(rIDs.ToArray(), (int)group.Model.FolderID);
            FaceSelectorPanel panel = this.Parent as FaceSelectorPanel;
            // The new group is selected only when this control sits directly inside a
            // FaceSelectorPanel.
            if (panel != null)
            {
                panel.SelectedGroupFaceID = (int)gridInfoID;
            }

            // Clears the hover highlight that OnDragEnter set.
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
            // Creates an empty group in the folder and selects it the same way a drop does.
            var gridInfoID = db.CreateNewFaceGroup((int)group.Model.FolderID);
            FaceSelectorPanel panel = this.Parent as FaceSelectorPanel;
            if (panel != null)
            {
                panel.SelectedGroupFaceID = (int)gridInfoID;
            }
        }
    }
}
