/*
 * Window that shows file-import progress, driven by the ImportProgress event of the registered
 * IImportManager. The constructor subscribes to that event and Unloaded unsubscribes. Each event
 * is marshalled to the UI thread, where it updates the bar and the "done/total(file)" text. When
 * no files remain, the window closes and re-enables the main window. If the import reported
 * errors, an ImportErrorDialog is then shown and the main window is disabled again. TotalCount
 * must be set before events arrive, because every percentage is derived from it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SmartMovie
{
    /// <summary>
    /// Interaction logic for ProgressBarControl.xaml
    /// </summary>
    public partial class ProgressBarControl : CustomWindowBase, INotifyPropertyChanged
    {
        private int _totalCount;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _headText = String.Empty;
        private string _progressText = String.Empty;
        private string _resultText = String.Empty;
        public ProgressBarControl() : base()
        {
            InitializeComponent();

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Owner = Application.Current.MainWindow;

            var manager = PublicInterface.Get<IImportManager>();
            if (manager != null)
            {
                // Removing before adding makes sure this window's handler is never attached twice.
                manager.ImportProgress -= Manager_ImportProgress;
                manager.ImportProgress += Manager_ImportProgress;
            }
        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void _this_Unloaded(object sender, RoutedEventArgs e)
        {
            var manager = PublicInterface.Get<IImportManager>();
            if (manager != null)
            {
                // Detaching here stops the manager from holding a reference to a window that has
                // already closed.
                manager.ImportProgress -= Manager_ImportProgress;
            }
        }

        private void Manager_ImportProgress(ImportProgressEventArgs args)
        {
            // BeginInvoke queues the update on the window's dispatcher, so the progress controls
            // are only touched from the UI thread, whatever thread raised the event.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if(args.RemainFiles == 0)
                {
                    progress.Value = 100;
                    this.ProgressText = $"{_totalCount}/{_totalCount}";
                    // CloseProgressBar re-enables the main window, so the error dialog below must
                    // run after it to leave the main window disabled.
                    CloseProgressBar();

                    if (args.ErrorList != null && args.ErrorList.Count > 0)
                    {
                        var errorDialog = new ImportErrorDialog();
                        errorDialog.SetErrorList(args.ErrorList);
                        errorDialog.Show();

                        Application.Current.MainWindow.IsEnabled = false;
                    }
                }
                else
                {
                    // Completed files over total, as a percentage. For example, a total of 10 with
                    // 4 remaining gives (10-4)/10.0*100 = 60.
                    progress.Value = ((_totalCount - args.RemainFiles) / (double)_totalCount) * 100;
                    string filename = System.IO.Path.GetFileName(args.CurrentFileName);
                    // With the same numbers and "C:\a\film.mp4" as the current file, this shows
                    // "6/10(film.mp4)".
                    this.ProgressText = $"{_totalCount - args.RemainFiles}/{_totalCount}({filename})";
                }
            }));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Cancellation goes through a newly created Importer, not through the IImportManager
            // instance this window listens to.
            var importer = new Importer();
            importer.CancelImport();
        }

        public void SetHead(string head)
        {
            this.HeadText = head;
        }

        private void CloseProgressBar()
        {
            this.Close();
            Application.Current.MainWindow.IsEnabled = true;
        }

        public string HeadText
        {
            get => _headText;

            set
            {
                if (_headText != value)
                {
                    _headText = value;
                    // The setters raise PropertyChanged only when the value actually differs, so
                    // reassigning the same text does not refresh bindings.
                    OnPropertyChanged("HeadText");
                }
            }
        }
        public string ProgressText
        {
            get => _progressText;

            set
            {
                if (_progressText != value)
                {
                    _progressText = value;
                    OnPropertyChanged("ProgressText");
                }
            }
        }

        public string ResultText
        {
            get => _resultText;

            set
            {
                if (_resultText != value)
                {
                    _resultText = value;
                    OnPropertyChanged("ResultText");
                }
            }
        }

        /// <summary>
        /// Unlike the text properties, this setter raises no change notification; the value is only
        /// read inside the progress handler.
        /// </summary>
        public int TotalCount
        {
            get => _totalCount;

            set
            {
                if (_totalCount != value)
                {
                    _totalCount = value;
                }
            }
        }
    }
}
