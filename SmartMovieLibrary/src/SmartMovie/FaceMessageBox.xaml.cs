/*
 * Modal dialog centred on the application's main window that shows a caption, a message and a row
 * of face thumbnails, and reports which button closed it. Each Show overload fills the texts, the
 * button set and the face list, then blocks in ShowDialog. Every click handler and the Y and N
 * keys store a MessageBoxResult before calling Close, and Show returns that stored value. The
 * overload with a faceIDs list starts with OK disabled. CheckBox_Click enables OK again once any
 * item is checked. After the dialog closes, the IDs of the checked items are appended to the
 * caller's list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartMovie
{
    public partial class FaceMessageBox : CustomWindowBase, INotifyPropertyChanged
    {
        #region Event
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Property
        /// <summary>
        /// Written by the handlers below just before Close; it keeps its default,
        /// MessageBoxResult.None, if the window closes without any of them running.
        /// </summary>
        private MessageBoxResult m_MessageBoxResult;

        private MessageBoxButton _messageBoxButton;
        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes, so bindings to
        /// it refresh only then.
        /// </summary>
        public MessageBoxButton MessageBoxButtonType
        {
            get { return _messageBoxButton; }
            set
            {
                if (_messageBoxButton != value)
                {
                    _messageBoxButton = value;
                    OnPropertyChanged("MessageBoxButtonType");
                }
            }
        }

        /// <summary>
        /// SetFaceList replaces this whole collection instead of editing it, so views learn of the
        /// new items through the FaceList notification, not a collection-changed event.
        /// </summary>
        private ObservableCollection<FaceMessageBoxItem> _faceList = new ObservableCollection<FaceMessageBoxItem>();
        public ObservableCollection<FaceMessageBoxItem> FaceList
        {
            get { return _faceList; }
        }

        /// <summary>
        /// Starts true so the overload without faceIDs leaves OK usable; the faceIDs overload sets
        /// it false before showing.
        /// </summary>
        private bool _isOKEnable = true;
        public bool IsOKEnable
        {
            get { return _isOKEnable; }
            set
            {
                if (_isOKEnable != value)
                {
                    _isOKEnable = value;
                    OnPropertyChanged("IsOKEnable");
                }
            }
        }
        #endregion

        #region Constructors
        public FaceMessageBox()
        {
            InitializeComponent();
            // The owner is taken at construction, and CenterOwner centres the dialog over that
            // window.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Owner = Application.Current.MainWindow;
        }

        #endregion

        #region Public Method
        public void SetMessage(string caption, string message)
        {
            this.titleText.Text = caption;
            this.messageText.Text = message;
        }

        public void SetMessageBoxBtn(MessageBoxButton btn)
        {
            this.MessageBoxButtonType = btn;
        }

        /// <summary>
        /// Every item gets a left and bottom margin of 10, which changes the caller's item objects.
        /// The caller's collection itself becomes FaceList, with no copy made.
        /// </summary>
        public void SetFaceList(ObservableCollection<FaceMessageBoxItem> faceList)
        {
            for (int i = 0; i < faceList.Count; i++)
            {
                faceList[i].ItemMargin = new Thickness(10, 0, 0, 10);
            }
            _faceList = faceList;
            OnPropertyChanged("FaceList");
        }

        public MessageBoxResult Show(string caption, string message, MessageBoxButton button, ObservableCollection<FaceMessageBoxItem> faceList)
        {
            SetMessage(caption, message);
            SetMessageBoxBtn(button);
            SetFaceList(faceList);
            // ShowDialog returns only after one of the handlers calls Close, so the result read
            // next is the one that handler stored.
            this.ShowDialog();

            return m_MessageBoxResult;
        }

        /// <summary>
        /// faceIDs must already exist. Checked IDs are added to whatever it already holds, and they
        /// are gathered whatever the result, so a Cancel still reports the checked faces.
        /// </summary>
        public MessageBoxResult Show(string caption, string message, MessageBoxButton button, ObservableCollection<FaceMessageBoxItem> faceList, ref List<int> faceIDs)
        {
            SetMessage(caption, message);
            SetMessageBoxBtn(button);
            SetFaceList(faceList);
            // OK stays disabled until CheckBox_Click finds a checked item.
            IsOKEnable = false;
            this.ShowDialog();
            for(int i = 0; i < _faceList.Count; i++)
            {
                if(_faceList[i].IsChecked)
                {
                    faceIDs.Add(_faceList[i].FaceID);
                }
            }

            return m_MessageBoxResult;
        }
        #endregion

        #region Event Handlers
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            m_MessageBoxResult = MessageBoxResult.OK;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_MessageBoxResult = MessageBoxResult.Cancel;
            Close();
        }

        /// <summary>
        /// Closing through this button counts the same as Cancel.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            m_MessageBoxResult = MessageBoxResult.Cancel;
            Close();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            m_MessageBoxResult = MessageBoxResult.Yes;
            Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            m_MessageBoxResult = MessageBoxResult.No;
            Close();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Every click rescans the whole list: OK is enabled if at least one item is checked.
            // For example, with three items, unchecking the only checked one makes the loop find
            // none, so OK becomes false.
            for (int i = 0; i < _faceList.Count; i++)
            {
                if (_faceList[i].IsChecked)
                {
                    IsOKEnable = true;
                    return;
                }
            }
            IsOKEnable = false;
        }

        /// <summary>
        /// Y and N act as Yes and No whatever button set MessageBoxButtonType shows; other keys are
        /// ignored.
        /// </summary>
        private void _this_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Y)
            {
                m_MessageBoxResult = MessageBoxResult.Yes;
                Close();
                return;
            }
            if(e.Key == Key.N)
            {
                m_MessageBoxResult = MessageBoxResult.No;
                Close();
                return;
            }
        }
        #endregion
    }
}
