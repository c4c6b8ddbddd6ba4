/*
 * Bindable model for one face thumbnail in FaceMessageBox, holding its face ID, image, checkbox
 * state and visibility, margin and display name. Each property setter raises PropertyChanged only
 * when the value differs. The constructor looks up the name in the LabelInfo table through
 * IAssetDbQuery, matching LabelID to the face ID and TagID to the folder ID. When that service is
 * not available, the name stays null and FaceNameVis is false.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace SmartMovie
{
    public class FaceMessageBoxItem : INotifyPropertyChanged
    {
        #region Event
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        /// <summary>
        /// The field is public and starts at -1; writing it directly skips the FaceID notification,
        /// and the constructor overwrites it through the property.
        /// </summary>
        public int _faceID = -1;
        public int FaceID
        {
            get { return _faceID; }
            set
            {
                if (_faceID != value)
                {
                    _faceID = value;
                    OnPropertyChanged("FaceID");
                }
            }
        }

        private bool _isChecked = false;
        /// <summary>
        /// FaceMessageBox reads this in CheckBox_Click to enable OK, and after its dialog closes to
        /// collect the chosen FaceIDs.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        private bool _isCheckBoxVis = false;
        public bool IsCheckBoxVis
        {
            get { return _isCheckBoxVis; }
            set
            {
                if (_isCheckBoxVis != value)
                {
                    _isCheckBoxVis = value;
                    OnPropertyChanged("IsCheckBoxVis");
                }
            }
        }

        private ImageSource _image;
        public ImageSource Image
        {
            get
            {
                return _image;
            }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    OnPropertyChanged("Image");
                }
            }
        }

        /// <summary>
        /// FaceMessageBox.SetFaceList replaces this zero default with a left and bottom margin of
        /// 10.
        /// </summary>
        private Thickness _itemMargin = new Thickness(0, 0, 0, 0);
        public Thickness ItemMargin
        {
            get
            {
                return _itemMargin;
            }
            set
            {
                // Thickness compares by value, so assigning an equal margin raises no
                // notification.
                if(_itemMargin != value)
                {
                    _itemMargin = value;
                    OnPropertyChanged("ItemMargin");
                }
            }
        }

        private string _faceName;
        public string FaceName
        {
            get
            {
                return _faceName;
            }
            set
            {
                if (_faceName != value)
                {
                    _faceName = value;
                    OnPropertyChanged("FaceName");
                    // FaceNameVis is computed from FaceName, so it is notified here as well;
                    // otherwise bindings to it would not update.
                    OnPropertyChanged("FaceNameVis");
                }
            }
        }

        public bool FaceNameVis
        {
            get
            {
                // Both null and an empty name hide the name.
                return !string.IsNullOrEmpty(FaceName);
            }
        }

        /// <summary>
        /// folderID is used only for the name lookup and is not stored.
        /// </summary>
        public FaceMessageBoxItem(uint folderID, int faceID, ImageSource image, bool isCheckBoxVis = false)
        {
            FaceID = faceID;
            Image = image;

            string faceName = null;
            var db = PublicInterface.Get<IAssetDbQuery>();
            if (db != null)
            {
                // The face ID and folder ID are formatted into quoted literals in the SQL text.
                faceName = db.QueryString(string.Format("select LabelName from LabelInfo where LabelID='{0}' and TagID='{1}';", faceID, folderID));
            }
            FaceName = faceName;

            IsCheckBoxVis = isCheckBoxVis;
        }
    }
}
