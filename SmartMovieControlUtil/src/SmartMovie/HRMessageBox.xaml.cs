/*
 * Shows a modal message dialog and returns the user's choice. Show sets the text, the button set
 * and whether the ask-again checkbox is visible. It then blocks in ShowDialog until a handler
 * closes the window. Each click or key handler stores a MessageBoxResult in m_MessageBoxResult
 * before calling Close, and Show returns that field once the dialog ends. The property setters
 * raise PropertyChanged so bound views can react.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace SmartMovie
{
    public partial class HRMessageBox : CustomWindowBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name; with no subscribers nothing
        /// happens.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        /// <summary>
        /// Holds the choice written by the event handlers. If the window closes some other way, it
        /// keeps its prior value, which is MessageBoxResult.None for a fresh instance.
        /// </summary>
        private MessageBoxResult m_MessageBoxResult;

        #region properties

        private MessageBoxButton _messageBoxButton;
        public MessageBoxButton MessageBoxButtonType
        {
            get { return _messageBoxButton; }
            set
            {
                // Notifies only on a real change, so setting the same button type twice raises no
                // event.
                if (_messageBoxButton != value)
                {
                    _messageBoxButton = value;
                    OnPropertyChanged("MessageBoxButtonType");
                }
            }
        }

        private bool _isAskagainChecked;
        public bool IsAskagainChecked
        {
            get { return _isAskagainChecked; }
            set
            {
                if(_isAskagainChecked != value)
                {
                    _isAskagainChecked = value;
                    OnPropertyChanged("IsAskagainChecked");
                }
            }
        }

        private bool _isCheckBoxVis;
        public bool IsCheckBoxVis
        {
            get { return _isCheckBoxVis; }
            set
            {
                if(_isCheckBoxVis != value)
                {
                    _isCheckBoxVis = value;
                    OnPropertyChanged("IsCheckBoxVis");
                }
            }
        }
        #endregion

        #region constructor
        public HRMessageBox()
        {
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Centers the dialog over the application's main window, which becomes its owner.
            this.Owner = System.Windows.Application.Current.MainWindow;
        }
        #endregion

        #region functions
        public void SetMessage(string caption, string message)
        {
            titleText.Text = caption;
            messageText.Text = message;
        }

        public void SetMessageBoxBtn(MessageBoxButton btn)
        {
            MessageBoxButtonType = btn;
        }

        /// <summary>
        /// Returns only after the dialog closes. A WPF window cannot be shown again after Close, so
        /// each call needs a new instance.
        /// </summary>
        public MessageBoxResult Show(string caption, string message, MessageBoxButton button, bool isShowAskagain = false)
        {
            IsCheckBoxVis = isShowAskagain;
            SetMessage(caption, message);

            SetMessageBoxBtn(button);
            this.ShowDialog();

            return m_MessageBoxResult;
        }

        #endregion

        #region event handlers
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            m_MessageBoxResult = MessageBoxResult.OK;

            this.Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            m_MessageBoxResult = MessageBoxResult.Cancel;

            this.Close();
        }

        /// <summary>
        /// The window's close button counts as Cancel, the same as the Cancel button.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            m_MessageBoxResult = MessageBoxResult.Cancel;

            this.Close();
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            m_MessageBoxResult = MessageBoxResult.Yes;

            this.Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            m_MessageBoxResult = MessageBoxResult.No;

            this.Close();
        }

        /// <summary>
        /// Y and N close the dialog as Yes or No; other keys are ignored.
        /// </summary>
        private void _this_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Y)
            {
                m_MessageBoxResult = MessageBoxResult.Yes;
                this.Close();
            }
            else if (e.Key == Key.N)
            {
                m_MessageBoxResult = MessageBoxResult.No;
                this.Close();
            }
        }
        #endregion
    }
}
