/*
 * Shows export progress in a window owned by the application's main window, and disables that main
 * window while the progress window is up. HeadText, ProgressText and ProgressValue raise change
 * notifications so the XAML can bind to them. Callers create the window, call ShowProgressDialog,
 * update the properties as work proceeds, and close it with CloseProgressDialog. The Cancel button
 * also closes it, and IsCancel then reports that the user cancelled.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace SmartMovie
{
    /// <summary>
    /// Interaction logic for MovieExportProgressBar.xaml
    /// </summary>
    public partial class MovieExportProgressBar : CustomWindowBase, INotifyPropertyChanged
    {
        #region interface INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property. The setters call it only after a real
        /// change, so assigning an equal value sends no notification.
        /// </summary>
        private void OnpropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region property
        private string _headText = string.Empty;
        public string HeadText
        {
            get { return _headText; }
            set 
            {
                // Equal values are skipped, so bound controls are not refreshed for nothing.
                if (_headText != value)
                {
                    _headText = value;
                    OnpropertyChanged("HeadText");
                }
            }
        }

        private string _progressText = string.Empty;
        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                if (_progressText != value)
                {
                    _progressText = value;
                    OnpropertyChanged("ProgressText");
                }
            }
        }

        /// <summary>
        /// No range is enforced here; whatever the caller assigns goes straight to the binding.
        /// </summary>
        private double _progressValue = 0;
        public double ProgressValue
        {
            get { return _progressValue; }
            set 
            {
                if (_progressValue != value)
                {
                    _progressValue = value;
                    OnpropertyChanged("ProgressValue");
                }
            }
        }

        /// <summary>
        /// Only Cancel_Click sets this flag and nothing resets it, so once cancelled, an instance
        /// stays cancelled.
        /// </summary>
        private bool _isCancel = false;
        public bool IsCancel
        {
            get { return _isCancel; }
        }
        #endregion

        public MovieExportProgressBar()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Owner is set before InitializeComponent, so CenterOwner places the window over the
            // main window.
            this.Owner = Application.Current.MainWindow;

            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before closing so callers can still read it after the window is
            // gone.
            _isCancel = true;
           CloseProgressDialog();
        }

        public void ShowProgressDialog()
        {
            // Show is non-modal and returns at once, so the caller can keep exporting. Disabling
            // the main window blocks input to it until CloseProgressDialog re-enables it.
            Application.Current.MainWindow.IsEnabled = false;
            // Window 기능을 이용해서 Window를 화면에 표시         
            base.Show();
        }

        public void CloseProgressDialog()
        {
            this.Close();
            // Runs after Close, so the main window only becomes usable again once the progress
            // window has closed.
            Application.Current.MainWindow.IsEnabled = true;
        }
    }
}
