/*
 * Restores and saves the editor's split-pane sizes as star-weighted grid lengths, and runs movie
 * export. On Loaded, four weights are read from the "SmartMovieEditorView" settings section into
 * change-notifying properties, and only then is _isLoaded set. From then on, the size-change
 * handlers write each pane's actual size back as a fraction of its container times 10, so each
 * pair sums to about 10, as the defaults do (6+4 and 4.1+5.9). Loaded also sets OpenFromVSP when
 * start info is present.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SmartMovie
{
    /// <summary>
    /// SmartMovieEditorControl.xaml 的交互逻辑
    /// </summary>
    public partial class SmartMovieEditorControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays false until Loaded has applied the stored lengths, so SizeChanged events raised
        /// before then write nothing back to settings.
        /// </summary>
        private bool _isLoaded;
        private bool _openFromVSP;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// These defaults equal the fallbacks passed to ReadSettingDouble, e.g. rows 6:4 give the
        /// top row 60% of the height and columns 4.1:5.9 give the preview 41% of the width.
        /// </summary>
        private GridLength _pgridLength = new GridLength(6, GridUnitType.Star);
        private GridLength _timelineLength = new GridLength(4, GridUnitType.Star);
        private GridLength _previewLength = new GridLength(4.1, GridUnitType.Star);
        private GridLength _libraryLength = new GridLength(5.9, GridUnitType.Star);

        public SmartMovieEditorControl()
        {
            InitializeComponent();
        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            // When no settings service is available, the field defaults above stay in effect.
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                double pgridLength = settings.ReadSettingDouble("SmartMovieEditorView", "PGridLength", 6);
                double timelineLength = settings.ReadSettingDouble("SmartMovieEditorView", "TimelineLength", 4);
                PGridLength = new GridLength(pgridLength, GridUnitType.Star);
                TimelineLength = new GridLength(timelineLength, GridUnitType.Star);

                double previewLength = settings.ReadSettingDouble("SmartMovieEditorView", "PreviewLength", 4.1);
                double libraryLength = settings.ReadSettingDouble("SmartMovieEditorView", "LibraryLength", 5.9);
                PreviewLength = new GridLength(previewLength, GridUnitType.Star);
                LibraryLength = new GridLength(libraryLength, GridUnitType.Star);
            }
            // Set even when settings is null, so later size changes are saved once a settings
            // service is available.
            _isLoaded = true;

            IStartInfo startInfo = PublicInterface.Get<IStartInfo>();
            // OpenFromVSP is only ever turned on here, never reset to false.
            if (startInfo != null && startInfo.HasStartInfo)
            {
                OpenFromVSP = true;
            }
        }

        /// <summary>
        /// Exports the movie: the settings dialog for the editor's document, an exporter run with
        /// its settings while the progress dialog shows (its cancel stops the export), then the
        /// result dialog.
        /// </summary>
        private void Export_Click(object sender, RoutedEventArgs e)
        {
            IView view = DataContext as IView;
            SmartMovieEditor editor = view == null ? null : view.Model as SmartMovieEditor;
            if (editor == null || editor.Document == null)
            {
                return;
            }
            // Cancelling or closing this dialog returns before any exporter is created.
            MovieExportSetting settingDialog = new MovieExportSetting(editor.Document.DocumentId, false, editor.PreviewModel.AspectType);
            if (settingDialog.ShowDialog() != true)
            {
                return;
            }
            IExporter exporter = PublicInterface.Get<IExporterController>().CreateExporter();
            MovieExportProgressBar progressDialog = new MovieExportProgressBar();
            // Closing the progress dialog with IsCancel set stops the running export.
            progressDialog.Closed += (s, args) =>
            {
                if (progressDialog.IsCancel)
                {
                    exporter.Stop();
                }
            };
            // The status event is marshalled to the UI thread with BeginInvoke before it touches
            // the dialogs. Every status change updates the progress bar. The IsVisible check lets
            // only the first done or stopped status close the dialog and show the result.
            exporter.StatusChanged += (s, args) => Dispatcher.BeginInvoke(new Action(() =>
            {
                ExportingInfo info = exporter.GetExportingInfo();
                progressDialog.ProgressValue = info.Progress;
                if ((info.Status == ExportStatus.STATUS_DONE || info.Status == ExportStatus.STATUS_STOPPED) && progressDialog.IsVisible)
                {
                    progressDialog.CloseProgressDialog();
                    MovieExportResult resultDialog = new MovieExportResult();
                    resultDialog.FilePath = settingDialog.ExportSetting.FilePath;
                    // A stopped export is reported with ExportResult false; only STATUS_DONE
                    // counts as success.
                    resultDialog.ExportResult = info.Status == ExportStatus.STATUS_DONE;
                    resultDialog.ShowDialog();
                }
            }));
            // The handlers above are attached before Export starts, so status changes raised right
            // away are not missed.
            exporter.Export(settingDialog.ExportSetting);
            progressDialog.ShowProgressDialog();
        }

        private void pgrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null && _isLoaded)
            {
                // Heights are taken relative to the whole control, e.g. pgrid 600 of 1000 pixels
                // stores 6 and a 400-pixel timeline stores 4; each SizeChanged event rewrites both
                // values.
                settings.WriteSettingDouble("SmartMovieEditorView", "PGridLength", pgrid.ActualHeight / ActualHeight * 10);
                settings.WriteSettingDouble("SmartMovieEditorView", "TimelineLength", timelineGrid.ActualHeight / ActualHeight * 10);
            }
        }

        private void previewGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null && _isLoaded)
            {
                // Widths are taken relative to pgrid, e.g. a 410-pixel preview in a 1000-pixel
                // pgrid stores 4.1.
                settings.WriteSettingDouble("SmartMovieEditorView", "PreviewLength", previewGrid.ActualWidth / pgrid.ActualWidth * 10);
                settings.WriteSettingDouble("SmartMovieEditorView", "LibraryLength", libraryGrid.ActualWidth / pgrid.ActualWidth * 10);
            }
        }

        /// <summary>
        /// 第一行网格长度
        /// </summary>
        public GridLength PGridLength
        {
            get { return _pgridLength; }
            set
            {
                // As in every setter below, assigning an equal value raises no PropertyChanged.
                if (_pgridLength != value)
                {
                    _pgridLength = value;
                    OnPropertyChanged(nameof(PGridLength));
                }
            }
        }
        /// <summary>
        /// 时间线长度
        /// </summary>
        public GridLength TimelineLength
        {
            get { return _timelineLength; }
            set
            {
                if (_timelineLength != value)
                {
                    _timelineLength = value;
                    OnPropertyChanged(nameof(TimelineLength));
                }
            }
        }
        /// <summary>
        /// 预览列长度
        /// </summary>
        public GridLength PreviewLength
        {
            get { return _previewLength; }
            set
            {
                if (_previewLength != value)
                {
                    _previewLength = value;
                    OnPropertyChanged(nameof(PreviewLength));
                }
            }
        }
        /// <summary>
        /// 素材库列长度
        /// </summary>
        public GridLength LibraryLength
        {
            get { return _libraryLength; }
            set
            {
                if (_libraryLength != value)
                {
                    _libraryLength = value;
                    OnPropertyChanged(nameof(LibraryLength));
                }
            }
        }
        /// <summary>
        /// 从影像页打开
        /// </summary>
        public bool OpenFromVSP
        {
            get { return _openFromVSP; }
            set
            {
                if (_openFromVSP != value)
                {
                    _openFromVSP = value;
                    OnPropertyChanged(nameof(OpenFromVSP));
                }
            }
        }
    }
}
