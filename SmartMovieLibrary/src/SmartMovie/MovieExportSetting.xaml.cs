/*
 * Drives a modal export dialog that turns a preset, format, quality, resolution and frame-rate
 * choice into an ExportSetting for one document. Radio button handlers and the index property
 * setters update the current-value fields and then call UpdatePresetsSelect. That method drops to
 * custom preset 4 when the values no longer match the active preset. Choosing a preset pushes its
 * values back through UpdateOtherSettingByPresets, and both paths end in CalcEstimatedFileSize,
 * which uses the document's sequence duration to show a size estimate. On export, a save dialog
 * supplies the path and GetExportVideoSettings maps the fields to pixel sizes, rates and bitrates.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

using WinForms = System.Windows.Forms;
namespace SmartMovie
{
    /// <summary>
    /// MovieExportSetting.xaml 的交互逻辑
    /// </summary>
    public partial class MovieExportSetting : CustomWindowBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Identifies the document whose root sequence gives the duration for the estimate; it is
        /// also copied into the ExportSetting.
        /// </summary>
        private uint _docID;
        private bool _isSupportHEVC;
        private string _savedFileName;
        /// <summary>
        /// Fixed for the dialog's lifetime; through IsAspect16_9 it decides whether presets pick
        /// landscape or portrait resolutions.
        /// </summary>
        private AspectType _aspectType;
        /// <summary>
        /// These current-value fields are written by the handlers, setters and presets, and read by
        /// preset matching, the estimate and the export.
        /// </summary>
        private ExportVideoType _currentVideoFormat;
        private _movieQuality _currentMovieQuality;
        private _movieResolution _currentMovieResolution;
        private _movieFrameRate _currentMovieFrameRate;
        /// <summary>
        /// Stays null until ExportButton_Click completes, so it only holds a value when the dialog
        /// returned true.
        /// </summary>
        private ExportSetting _exportSetting;
        /// <summary>
        /// Indices 0 to 3 are fixed presets; UpdatePresetsSelect switches to 4 when the settings
        /// drift, and any index without a case acts as custom.
        /// </summary>
        private int _presetsSelectedIndex;
        private int _resolutionSelectedIndex;
        private int _frameRateSelectedIndex;
        private string _estimatedFileSize = string.Empty;
        /// <summary>
        /// Starts true, so GetDefaultFrameRate yields 29.97 fps until SetIsNTSC in Init settles it
        /// from the region.
        /// </summary>
        private bool _isNTSC = true;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for bindings; the null check skips raising when nothing is
        /// subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Null until the user completes an export; callers read it after the dialog returns true.
        /// </summary>
        public ExportSetting ExportSetting
        {
            get
            {
                return _exportSetting;
            }
        }

        public MovieExportSetting(uint docID, bool isHevcHWEncodeSupported, AspectType aspectType)
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Owner = Application.Current.MainWindow;
            _docID = docID;
            IsSupportHEVC = isHevcHWEncodeSupported;
            _aspectType = aspectType;
            // IsAspect16_9 is computed and has no setter, so its change is announced here once
            // _aspectType is stored.
            NotifyPropertyChanged("IsAspect16_9");
            // The handlers are attached before Init so the IsChecked assignments made by Init and
            // the presets run through them.
            HighQualityBtn.Checked += QualityRadio_Checked;
            MediumQualityBtn.Checked += QualityRadio_Checked;
            LowQualityBtn.Checked += QualityRadio_Checked;
            H264FormatBtn.Checked += FormatRadio_Checked;
            HEVCFormatBtn.Checked += FormatRadio_Checked;
            Init();
        }

        /// <summary>
        /// Reacts only when the format actually changes, so checking a button that already matches
        /// the field does not re-run preset matching.
        /// </summary>
        private void FormatRadio_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            if (radio == null)
                return;
            // The sender is told apart by its name, so these strings must stay equal to the button
            // names in the markup.
            if (radio.Name == "H264FormatBtn")
            {
                if (_currentVideoFormat != ExportVideoType._H264)
                {
                    _currentVideoFormat = ExportVideoType._H264;
                    UpdatePresetsSelect();
                }
            }
            else if (radio.Name == "HEVCFormatBtn")
            {
                if (_currentVideoFormat != ExportVideoType._HEVC)
                {
                    _currentVideoFormat = ExportVideoType._HEVC;
                    UpdatePresetsSelect();
                }
            }
        }

        /// <summary>
        /// Same pattern as FormatRadio_Checked for the three quality buttons: a real change of
        /// quality re-runs preset matching and the estimate.
        /// </summary>
        private void QualityRadio_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            if (radio == null)
                return;
            if (radio.Name == "HighQualityBtn")
            {
                if (_currentMovieQuality != _movieQuality._High)
                {
                    _currentMovieQuality = _movieQuality._High;
                    UpdatePresetsSelect();
                }
            }
            else if (radio.Name == "MediumQualityBtn")
            {
                if (_currentMovieQuality != _movieQuality._Medium)
                {
                    _currentMovieQuality = _movieQuality._Medium;
                    UpdatePresetsSelect();
                }
            }
            else if (radio.Name == "LowQualityBtn")
            {
                if (_currentMovieQuality != _movieQuality._Low)
                {
                    _currentMovieQuality = _movieQuality._Low;
                    UpdatePresetsSelect();
                }
            }
        }

        /// <summary>
        /// SetIsNTSC must run before GetDefaultFrameRate so the default rate follows the region.
        /// The final UpdateOtherSettingByPresets applies the preset's values and the estimate even
        /// when PresetsSelectedIndex saw no change because it already held 0.
        /// </summary>
        private void Init()
        {
            SetIsNTSC();
            FrameRateSelectedIndex = (int)GetDefaultFrameRate();
            PresetsSelectedIndex = 0;
            HighQualityBtn.IsChecked = true;
            UpdateOtherSettingByPresets();
        }

        public bool IsSupportHEVC
        {
            get
            {
                return _isSupportHEVC;
            }
            set
            {
                if (_isSupportHEVC != value)
                {
                    _isSupportHEVC = value;
                    NotifyPropertyChanged("IsSupportHEVC");
                }
            }
        }

        public int PresetsSelectedIndex
        {
            get
            {
                return _presetsSelectedIndex;
            }
            set
            {
                if (_presetsSelectedIndex != value)
                {
                    // The preset's values are applied before notifying, so bound selectors read
                    // the updated indices.
                    _presetsSelectedIndex = value;
                    UpdateOtherSettingByPresets();
                    NotifyPropertyChanged("PresetsSelectedIndex");
                }
            }
        }

        public int ResolutionSelectedIndex
        {
            get
            {
                return _resolutionSelectedIndex;
            }
            set
            {
                if (_resolutionSelectedIndex != value)
                {
                    _resolutionSelectedIndex = value;
                    // The selected index is used directly as the enum value, so the resolution
                    // selector's item order must match the _movieResolution order.
                    _currentMovieResolution = (_movieResolution)_resolutionSelectedIndex;
                    UpdatePresetsSelect();
                    NotifyPropertyChanged("ResolutionSelectedIndex");
                }
            }
        }
        public int FrameRateSelectedIndex
        {
            get
            {
                return _frameRateSelectedIndex;
            }
            set
            {
                if (_frameRateSelectedIndex != value)
                {
                    _frameRateSelectedIndex = value;
                    // As with resolution, the index is cast straight to _movieFrameRate, so the
                    // frame-rate selector's item order must match that enum.
                    _currentMovieFrameRate = (_movieFrameRate)_frameRateSelectedIndex;
                    UpdatePresetsSelect();
                    NotifyPropertyChanged("FrameRateSelectedIndex");
                }
            }
        }

        public string EstimatedFileSize
        {
            get
            {
                return _estimatedFileSize;
            }
            set
            {
                if (_estimatedFileSize != value)
                {
                    _estimatedFileSize = value;
                    NotifyPropertyChanged("EstimatedFileSize");
                }
            }
        }

        public bool IsNTSC
        {
            get
            {
                return _isNTSC;
            }
            set
            {
                if (_isNTSC != value)
                {
                    _isNTSC = value;
                    NotifyPropertyChanged("IsNTSC");
                }
            }
        }

        public bool IsAspect16_9
        {
            get
            {
                // Only AspectType.WideScreen counts as 16:9; every other aspect type gets the
                // portrait resolutions in presets.
                return _aspectType == AspectType.WideScreen;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closes with DialogResult false without building an ExportSetting.
            this.DialogResult = false;
            this.Close();
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            _savedFileName = GetSavedFileName();
            // An empty name means the save dialog was cancelled or did not return exactly one
            // file, so this dialog stays open and builds no setting.
            if (string.IsNullOrEmpty(_savedFileName))
                return;
            // Each export builds a fresh ExportSetting from the current fields.
            _exportSetting = new ExportSetting();
            int frameWidth, frameHeight, aspectWidth, aspectHeight, videoBitrate, audioBitrate;
            double frameRate;
            GetExportVideoSettings(out frameWidth, out frameHeight, out frameRate, out aspectWidth, out aspectHeight, out videoBitrate, out audioBitrate);
            _exportSetting.VideoSetting.VideoType = _currentVideoFormat; 
            _exportSetting.VideoSetting.FrameHeight = frameHeight;
            _exportSetting.VideoSetting.FrameWidth = frameWidth;
            _exportSetting.VideoSetting.FrameRate = frameRate;
            _exportSetting.VideoSetting.AspectHeight = aspectHeight;
            _exportSetting.VideoSetting.AspectWidth = aspectWidth;
            _exportSetting.VideoSetting.Bitrate = videoBitrate;

            // Audio is fixed at AAC, two channels and 44100 Hz; only its bitrate follows the
            // quality choice.
            _exportSetting.AudioSetting.AudioType = ExportAudioType._AAC;
            _exportSetting.AudioSetting.Bitrate = audioBitrate;
            _exportSetting.AudioSetting.Channels = 2;
            _exportSetting.AudioSetting.SampleRate = 44100;
            
            // The container is always MP4, matching the only filter the save dialog offers.
            _exportSetting.ContainerType = ExportContainerType._MP4;
            _exportSetting.FilePath = _savedFileName;
            _exportSetting.DocID = _docID;

            // DialogResult true tells the caller that ExportSetting is filled.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Shows a WinForms save dialog and returns the chosen path, or an empty string when the
        /// user cancels or the dialog does not return exactly one name.
        /// </summary>
        private string GetSavedFileName()
        {
            WinForms.SaveFileDialog saveFileHandler = new WinForms.SaveFileDialog();
            saveFileHandler.Title = StringTranslator.GetString("SmartMovieEditor.SaveAs.Title");
            StringBuilder filterBuilder = new StringBuilder(1024);
            // The translated default name is used unless start info supplies a non-empty output
            // file.
            saveFileHandler.FileName = StringTranslator.GetString("SmartMovieEditor.Export");
            // A project script names the file to export to.
            IStartInfo startInfo = PublicInterface.Get<IStartInfo>();
            if (startInfo != null && startInfo.HasStartInfo && !string.IsNullOrEmpty(startInfo.OutFile))
            {
                saveFileHandler.FileName = startInfo.OutFile;
            }
            // Builds the filter " (*.mp4)|*.mp4": display text before the bar, pattern after, so
            // only mp4 files are offered.
            filterBuilder.AppendFormat(" ({0})|{1}", "*.mp4", "*.mp4");
            saveFileHandler.Filter = filterBuilder.ToString();
            saveFileHandler.FilterIndex = 0;
            // Any result other than OK counts as a cancel.
            if (saveFileHandler.ShowDialog() != WinForms.DialogResult.OK)
                return string.Empty;
            string[] fileNames = saveFileHandler.FileNames;
            if ((fileNames == null) || (fileNames.Length != 1))
                return string.Empty;
            return fileNames[0];
        }
        
        /// <summary>
        /// Presets 0 to 3 all use H.264 and the regional default frame rate: 0 is 4K High, 1 is FHD
        /// High, 2 is 4K Medium, and 3 is HD Medium. The orientation follows IsAspect16_9. Any
        /// other index leaves the settings untouched and only refreshes the resolution, the frame
        /// rate and the estimate.
        /// </summary>
        private void UpdateOtherSettingByPresets()
        {
            switch (_presetsSelectedIndex)
            {
                case 0:
                    _currentMovieFrameRate = GetDefaultFrameRate();
                    _currentVideoFormat = ExportVideoType._H264;
                    // The field is set before IsChecked so FormatRadio_Checked finds no change.
                    // Otherwise it would call UpdatePresetsSelect while resolution and quality
                    // still hold old values, which could flip the preset to 4.
                    H264FormatBtn.IsChecked = true;
                    // The backing field is written directly, not ResolutionSelectedIndex, because
                    // that setter would run UpdatePresetsSelect on a half-applied preset.
                    _resolutionSelectedIndex = IsAspect16_9 ? (int)_movieResolution._4K3840x2160: (int)_movieResolution._4K2160x3840;
                    _currentMovieQuality = _movieQuality._High;
                    // Likewise _currentMovieQuality is set first, so QualityRadio_Checked finds
                    // nothing changed.
                    HighQualityBtn.IsChecked = true;
                    break;
                case 1:
                    _currentMovieFrameRate = GetDefaultFrameRate();
                    _currentVideoFormat = ExportVideoType._H264;
                    H264FormatBtn.IsChecked = true;
                    _resolutionSelectedIndex = IsAspect16_9 ? (int)_movieResolution._FHD1920x1080 : (int)_movieResolution._FHD1080x1920;
                    _currentMovieQuality = _movieQuality._High;
                    HighQualityBtn.IsChecked = true;
                    break;
                case 2:
                    _currentMovieFrameRate = GetDefaultFrameRate();
                    _currentVideoFormat = ExportVideoType._H264;
                    H264FormatBtn.IsChecked = true;
                    _resolutionSelectedIndex = IsAspect16_9 ? (int)_movieResolution._4K3840x2160: (int)_movieResolution._4K2160x3840;
                    _currentMovieQuality = _movieQuality._Medium;
                    MediumQualityBtn.IsChecked = true;
                    break;
                case 3:
                    _currentMovieFrameRate = GetDefaultFrameRate();
                    _currentVideoFormat = ExportVideoType._H264;
                    H264FormatBtn.IsChecked = true;
                    _resolutionSelectedIndex = IsAspect16_9 ? (int)_movieResolution._HD1280x720 : (int)_movieResolution._HD720x1280;
                    _currentMovieQuality = _movieQuality._Medium;
                    MediumQualityBtn.IsChecked = true;
                    break;
            }
            // Runs for every index, so under the custom preset it only keeps the enum in step with
            // the resolution index.
            _currentMovieResolution = (_movieResolution)_resolutionSelectedIndex;
            // The frame rate index follows the rate the preset set, so the selector shows it and
            // picking another rate reaches the setter.
            _frameRateSelectedIndex = (int)_currentMovieFrameRate;
            // The backing fields were written directly, so the bound selectors are told here.
            NotifyPropertyChanged("ResolutionSelectedIndex");
            NotifyPropertyChanged("FrameRateSelectedIndex");
            CalcEstimatedFileSize();
        }

        /// <summary>
        /// An NTSC region gives _29_97fps and any other region _25fps; the presets and the preset
        /// checks both compare against this value.
        /// </summary>
        private _movieFrameRate GetDefaultFrameRate()
        {
            if (_isNTSC)
                return _movieFrameRate._29_97fps;
            return _movieFrameRate._25fps;
        }

        /// <summary>
        /// Checks the current fields against the active preset; any mismatch, such as choosing HEVC
        /// under preset 1, sets PresetsSelectedIndex to 4. The estimate is recalculated at the end
        /// in every case, including the custom preset, where nothing is checked.
        /// </summary>
        private void UpdatePresetsSelect()
        {
            switch (_presetsSelectedIndex)
            {
                case 0:
                    if (_currentVideoFormat != ExportVideoType._H264
                        || (IsAspect16_9 && _resolutionSelectedIndex != (int)_movieResolution._4K3840x2160)
                        || (!IsAspect16_9 && _resolutionSelectedIndex != (int)_movieResolution._4K2160x3840)
                        || _currentMovieQuality != _movieQuality._High
                        || _currentMovieFrameRate != GetDefaultFrameRate())
                    {
                        // Going through the property runs UpdateOtherSettingByPresets, which has
                        // no case for 4 and so keeps the user's values while refreshing the
                        // indices and estimate.
                        PresetsSelectedIndex = 4;
                    }
                    break;
                case 1:
                    if (_currentVideoFormat != ExportVideoType._H264
                        || (IsAspect16_9 && _resolutionSelectedIndex != (int)_movieResolution._FHD1920x1080)
                        || (!IsAspect16_9 && _resolutionSelectedIndex != (int)_movieResolution._FHD1080x1920)
                        || _currentMovieQuality != _movieQuality._High
                        || _currentMovieFrameRate != GetDefaultFrameRate())
                    {
                        PresetsSelectedIndex = 4;
                    }
                    break;
                case 2:
                    if (_currentVideoFormat != ExportVideoType._H264
                        || (IsAspect16_9 && _resolutionSelectedIndex != (int)_movieResolution._4K3840x2160)
                        || (!IsAspect16_9 && _resolutionSelectedIndex != (int)_movieResolution._4K2160x3840)
                        || _currentMovieQuality != _movieQuality._Medium
                        || _currentMovieFrameRate != GetDefaultFrameRate())
                    {
                        PresetsSelectedIndex = 4;
                    }
                    break;
                case 3:
                    if (_currentVideoFormat != ExportVideoType._H264
                        || (IsAspect16_9 && _resolutionSelectedIndex != (int)_movieResolution._HD1280x720)
                        || (!IsAspect16_9 && _resolutionSelectedIndex != (int)_movieResolution._HD720x1280)
                        || _currentMovieQuality != _movieQuality._Medium
                        || _currentMovieFrameRate != GetDefaultFrameRate())
                    {
                        PresetsSelectedIndex = 4;
                    }
                    break;
            }
            CalcEstimatedFileSize();
        }

        /// <summary>
        /// Decides NTSC from a GeoId: the current region's id, replaced by the per-user Nation
        /// registry value when that value exists. Ids in the case list set IsNTSC true; any other
        /// id sets it false.
        /// </summary>
        private void SetIsNTSC()
        {
            int regionId = RegionInfo.CurrentRegion.GeoId;
            // Registry.GetValue returns the supplied default null when the value is missing, which
            // leaves the RegionInfo id in place.
            object nationValue = Registry.GetValue("HKEY_CURRENT_USER\\Control Panel\\International\\Geo", "Nation", null);
            if (nationValue != null)
                regionId = int.Parse(nationValue.ToString());
            switch (regionId)
            {
                case 2:
                case 10:
                case 11:
                case 18:
                case 20:
                case 22:
                case 24:
                case 26:
                case 37:
                case 39:
                case 40:
                case 46:
                case 51:
                case 54:
                case 56:
                case 63:
                case 65:
                case 66:
                case 72:
                case 78:
                case 93:
                case 99:
                case 103:
                case 106:
                case 122:
                case 124:
                case 134:
                case 166:
                case 182:
                case 185:
                case 187:
                case 192:
                case 201:
                case 202:
                case 225:
                case 227:
                case 244:
                case 249:
                case 300:
                case 302:
                case 307:
                case 310:
                case 321:
                case 322:
                case 323:
                case 330:
                case 332:
                case 333:
                case 340:
                case 21242:
                    IsNTSC = true;
                    break;
                default:
                    IsNTSC = false;
                    break;
            }
        }

        /// <summary>
        /// Reads the duration of the document's root sequence and turns the same bitrate tables as
        /// GetExportVideoSettings into a size in MB. When the document, its root object or the
        /// sequence cast is missing, it returns early and the previous estimate text stays.
        /// </summary>
        private void CalcEstimatedFileSize()
        {
            IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
            IDocument document = documentManager.GetDocument(_docID);
            IObjectSnapshot rootSnapshot = document == null ? null : document.GetObject(document.RootObjectId);
            ISequence sequence = rootSnapshot == null ? null : rootSnapshot.As<ISequence>();
            if (sequence == null)
                return;
            double durationSeconds = sequence.GetDuration();
            double videoBitrateMb = 0;
            double audioBitrateKb = 0;
            // Both 4K orientations use the higher bitrates; every other resolution uses the lower
            // table.
            if (_currentMovieResolution == _movieResolution._4K2160x3840 || _currentMovieResolution == _movieResolution._4K3840x2160)
            {
                switch (_currentMovieQuality)
                {
                    case _movieQuality._High:
                        videoBitrateMb = 40;
                        audioBitrateKb = 320;
                        break;
                    case _movieQuality._Medium:
                        videoBitrateMb = 20;
                        audioBitrateKb = 192;
                        break;
                    case _movieQuality._Low:
                        videoBitrateMb = 10;
                        audioBitrateKb = 128;
                        break;
                }
            }
            else
            {
                // Example: 120 s at FHD Medium gives 10*120/8 = 150 plus 192*120/1024/8 = 2.81,
                // shown as 152.81MB.
                switch (_currentMovieQuality)
                {
                    case _movieQuality._High:
                        videoBitrateMb = 16;
                        audioBitrateKb = 320;
                        break;
                    case _movieQuality._Medium:
                        videoBitrateMb = 10;
                        audioBitrateKb = 192;
                        break;
                    case _movieQuality._Low:
                        videoBitrateMb = 6;
                        audioBitrateKb = 128;
                        break;
                }
            }
            
            // Video megabits per second times seconds divided by 8, plus audio kilobits per second
            // times seconds divided by 1024 and by 8. Example: 60 s at 4K High gives 40*60/8 = 300
            // plus 320*60/1024/8 = 2.34, shown as 302.34MB.
            double estimatedFileSize = videoBitrateMb * durationSeconds / 8 + audioBitrateKb * durationSeconds / 1024 / 8;
            // The size is rounded to two decimals and prefixed with a translated label; the setter
            // raises a change only when the text differs.
            EstimatedFileSize = string.Format("{0}: {1}MB", StringTranslator.GetString("SmartMovieEditor.EstimatedFileSize"), Math.Round(estimatedFileSize, 2));
        }

        /// <summary>
        /// Maps the current enums to export values, starting from defaults of 1920x1080, 25 fps,
        /// 16:9, 16 Mbit/s video and 192 kbit/s audio. These defaults remain for any enum value
        /// without a case.
        /// </summary>
        private void GetExportVideoSettings(out int frameWidth, out int frameHeight, out double frameRate, out int aspectWidth, out int aspectHeight, out int videoBitrate, out int audioBitrate)
        {
            frameWidth = 1920;
            frameHeight = 1080;
            frameRate = 25;
            aspectWidth = 16;
            aspectHeight = 9;
            // Bitrates are in bits per second with decimal multiples, for example 16 * 1000 * 1000
            // = 16,000,000.
            videoBitrate = 16 * 1000 * 1000;
            audioBitrate = 192 * 1000;

            switch (_currentMovieResolution)
            {
                case _movieResolution._4K3840x2160:
                    frameWidth = 3840;
                    frameHeight = 2160;
                    aspectWidth = 16;
                    aspectHeight = 9;
                    break;
                case _movieResolution._FHD1920x1080:
                    frameWidth = 1920;
                    frameHeight = 1080;
                    aspectWidth = 16;
                    aspectHeight = 9;
                    break;
                case _movieResolution._HD1280x720:
                    frameWidth = 1280;
                    frameHeight = 720;
                    aspectWidth = 16;
                    aspectHeight = 9;
                    break;
                // Portrait resolutions swap width and height and report a 9:16 aspect.
                case _movieResolution._HD720x1280:
                    frameWidth = 720;
                    frameHeight = 1280;
                    aspectWidth = 9;
                    aspectHeight = 16;
                    break;
                case _movieResolution._FHD1080x1920:
                    frameWidth = 1080;
                    frameHeight = 1920;
                    aspectWidth = 9;
                    aspectHeight = 16;
                    break;
                case _movieResolution._4K2160x3840:
                    frameWidth = 2160;
                    frameHeight = 3840;
                    aspectWidth = 9;
                    aspectHeight = 16;
                    break;
            }

            // The fractional rates 29.97 and 59.94 are passed on as doubles, which is why
            // frameRate is not an int.
            switch (_currentMovieFrameRate)
            {
                case _movieFrameRate._24fps:
                    frameRate = 24;
                    break;
                case _movieFrameRate._25fps:
                    frameRate = 25;
                    break;
                case _movieFrameRate._29_97fps:
                    frameRate = 29.97;
                    break;
                case _movieFrameRate._50fps:
                    frameRate = 50;
                    break;
                case _movieFrameRate._59_94fps:
                    frameRate = 59.94;
                    break;
            }

            // Same table as CalcEstimatedFileSize, in bits: 4K at High gives 40,000,000 video and
            // 320,000 audio, and other resolutions at High give 16,000,000 and 320,000.
            switch (_currentMovieQuality)
            {
                case _movieQuality._High:
                    if (_currentMovieResolution == _movieResolution._4K2160x3840 || _currentMovieResolution == _movieResolution._4K3840x2160)
                    {
                        videoBitrate = 40 * 1000 * 1000;
                        audioBitrate = 320 * 1000;
                    }
                    else
                    {
                        videoBitrate = 16 * 1000 * 1000;
                        audioBitrate = 320 * 1000;
                    }
                    break;
                case _movieQuality._Medium:
                    if (_currentMovieResolution == _movieResolution._4K2160x3840 || _currentMovieResolution == _movieResolution._4K3840x2160)
                    {
                        videoBitrate = 20 * 1000 * 1000;
                        audioBitrate = 192 * 1000;
                    }
                    else
                    {
                        videoBitrate = 10 * 1000 * 1000;
                        audioBitrate = 192 * 1000;
                    }
                    break;
                case _movieQuality._Low:
                    if (_currentMovieResolution == _movieResolution._4K2160x3840 || _currentMovieResolution == _movieResolution._4K3840x2160)
                    {
                        videoBitrate = 10 * 1000 * 1000;
                        audioBitrate = 128 * 1000;
                    }
                    else
                    {
                        videoBitrate = 6 * 1000 * 1000;
                        audioBitrate = 128 * 1000;
                    }
                    break;
            }
        }
    }
}
