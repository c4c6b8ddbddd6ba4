/*
 * Holds the movie-creation options for the library: create mode, aspect, fixed-duration step,
 * effects, transitions, date tags, titles, one-file-per-day, background music and fit-to-beat.
 * Most option changes are written to ISettings under the "Library" section and prompt the
 * LibraryView data context to refresh its create button. On load, the control restores these
 * options from settings and fills the background-music list from the asset database on a worker
 * thread. Each asset-database change refills that list. Turning on background music by click with
 * an empty list opens an mp3 import dialog, and the option is turned back off if the user cancels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Windows.Threading;
using System.Threading;

namespace SmartMovie
{
    /// <summary>
    /// Interaction logic for MovieModeControl.xaml
    /// </summary>
    public partial class MovieModeControl : UserControl, INotifyPropertyChanged, IModeSetting
    {
        /// <summary>
        /// Each dependency property below has a static change callback further down. Its default
        /// here matches the fallback InitModeSettings passes when reading the saved value, so a
        /// first run and a fresh registration agree.
        /// </summary>
        public static readonly DependencyProperty IsFitToBeatProperty =
            DependencyProperty.Register("IsFitToBeat", typeof(Boolean), 
                typeof(MovieModeControl), new PropertyMetadata(false, OnFitToBeatChanged));

        public static readonly DependencyProperty IsSelectOneFilePerDayProperty =
DependencyProperty.Register("IsSelectOneFilePerDay", typeof(Boolean),
    typeof(MovieModeControl), new PropertyMetadata(false, OnIsSelectOneFilePerDayChanged));


        /// <summary>
        /// The default is WideScreen. The saved value is stored as the enum's int, so reading it
        /// back casts that int without checking its range.
        /// </summary>
        public static readonly DependencyProperty AspectTypeProperty =
            DependencyProperty.Register("AspectType", typeof(AspectType), 
                typeof(MovieModeControl), new PropertyMetadata(AspectType.WideScreen,OnAspectTypeChanged));
        public static readonly DependencyProperty CreateModeProperty =
            DependencyProperty.Register("CreateMode", typeof(CreateModeEnum), 
                typeof(MovieModeControl), new PropertyMetadata(CreateModeEnum.MODE_FULL_LENGTH, OnCreateModeChanged));

        public static readonly DependencyProperty IsEffectsEnableProperty =
           DependencyProperty.Register("IsEffectsEnable", typeof(Boolean), 
               typeof(MovieModeControl), new PropertyMetadata(false, OnEffectsChanged));

        /// <summary>
        /// This is the only option flag that defaults to true, both here and in the settings
        /// fallback.
        /// </summary>
        public static readonly DependencyProperty IsTransitionEnableProperty =
          DependencyProperty.Register("IsTransitionEnable", typeof(Boolean), 
              typeof(MovieModeControl), new PropertyMetadata(true, OnTransitionChanged));
        public static readonly DependencyProperty IsDateTagEnableProperty =
          DependencyProperty.Register("IsDateTagEnable", typeof(Boolean),
              typeof(MovieModeControl), new PropertyMetadata(false, OnDateTagChanged));

        public static readonly DependencyProperty IsTitlesEnableProperty =
          DependencyProperty.Register("IsTitlesEnable", typeof(Boolean), 
              typeof(MovieModeControl), new PropertyMetadata(false, OnTitlesChanged));

        public static readonly DependencyProperty IsBgMusicEnableProperty =
          DependencyProperty.Register("IsBgMusicEnable", typeof(Boolean), 
              typeof(MovieModeControl), new PropertyMetadata(false,OnBgMusicChanged));

        /// <summary>
        /// This event covers only the plain CLR properties (MusicComboIndex, ComboSelectedIndex,
        /// MusicList). The dependency properties report changes through WPF's own property system.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The fixed-duration index starts at 1, so CustomIntervalSecond yields 2 before settings
        /// are read.
        /// </summary>
        private int _comboSelectedIndex = 1;
        private int _musicComboIndex = 0;
        /// <summary>
        /// InitMusicList fills this collection in place, and BackgroundMusic and BackgroundMusicID
        /// read from it. MusicComboIndex is a position in it.
        /// </summary>
        private ObservableCollection<BackgroundMusicItem> _musicList = new ObservableCollection<BackgroundMusicItem>();

        public MovieModeControl()
        {
            this.InitializeComponent();
            // The asset-database query service is resolved once here. Every later change it
            // reports triggers a full reload of the music list through Db_AssetDbChanged.
            var assetDb = PublicInterface.Get<IAssetDbQuery>();
            assetDb.AssetDbChanged += Db_AssetDbChanged;
        }

        public bool IsFitToBeat
        {
            get
            {
                // The stored fit-to-beat flag is only reported when background music is also on.
                // For example, stored true with music off reads as false.
                return (bool)GetValue(IsFitToBeatProperty) && (bool)GetValue(IsBgMusicEnableProperty);
            }
            set
            {
                SetValue(IsFitToBeatProperty, value);
            }
        }

        public bool IsSelectOneFilePerDay
        {
            get
            {
                return (bool)GetValue(IsSelectOneFilePerDayProperty);
            }
            set
            {
                SetValue(IsSelectOneFilePerDayProperty, value);
            }
        }

        public AspectType AspectType
        {
            get
            {
                return (AspectType)GetValue(AspectTypeProperty);
            }
            set
            {
                SetValue(AspectTypeProperty, value);
            }
        }

        public CreateModeEnum CreateMode
        {
            get
            {
                return (CreateModeEnum)GetValue(CreateModeProperty);
            }
            set
            {
                SetValue(CreateModeProperty, value);
            }
        }

        public Boolean IsEffectsEnable
        {
            get
            {
                return (Boolean)GetValue(IsEffectsEnableProperty);
            }
            set
            {
                SetValue(IsEffectsEnableProperty, value);
            }
        }

        public Boolean IsTransitionEnable
        {
            get
            {
                return (Boolean)GetValue(IsTransitionEnableProperty);
            }
            set
            {
                SetValue(IsTransitionEnableProperty, value);
            }
        }

        public Boolean IsDateTagEnable
        {
            get
            {
                return (Boolean)GetValue(IsDateTagEnableProperty);
            }
            set
            {
                SetValue(IsDateTagEnableProperty, value);
            }
        }

        public Boolean IsTitlesEnable
        {
            get
            {
                return (Boolean)GetValue(IsTitlesEnableProperty);
            }
            set
            {
                SetValue(IsTitlesEnableProperty, value);
            }
        }

        public Boolean IsBgMusicEnable
        {
            get
            {
                return (Boolean)GetValue(IsBgMusicEnableProperty);
            }
            set
            {
                SetValue(IsBgMusicEnableProperty, value);
            }
        }

        /// <summary>
        /// Writes the new value to settings, then asks the view model to refresh the create button.
        /// The callbacks for fit-to-beat, create mode, effects, transitions, date tag and titles
        /// below follow the same two steps with their own setting keys.
        /// </summary>
        public static void OnIsSelectOneFilePerDayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var movieModeControl = d as MovieModeControl;
            var iSettings = PublicInterface.Get<ISettings>();
            if (iSettings != null)
            {
                iSettings.WriteSettingBool("Library", "IsSelectOneFilePerDay", (Boolean)e.NewValue);
            }
            if (e.OldValue != e.NewValue)
            {
                movieModeControl.UpdateCreateButton();
            }
        }
        public static void OnFitToBeatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var movieModeControl = d as MovieModeControl;
            var iSettings = PublicInterface.Get<ISettings>();
            if (iSettings != null)
            {
                iSettings.WriteSettingBool("Library", "FitToBeat", (Boolean)e.NewValue);
            }
            if (e.OldValue != e.NewValue)
            {
                movieModeControl.UpdateCreateButton();
            }
        }
        /// <summary>
        /// Unlike its siblings, this callback checks the cast for null, refreshes the button first,
        /// and writes the control's current AspectType rather than e.NewValue.
        /// </summary>
        public static void OnAspectTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var movieModeControl = d as MovieModeControl;
            if (movieModeControl != null)
            {
                movieModeControl.UpdateCreateButton();
                var iSettings = PublicInterface.Get<ISettings>();
                if (iSettings != null)
                {
                    iSettings.WriteSettingInt("Library", "Aspect", (int)movieModeControl.AspectType);
                }
            }
        }
        /// <summary>
        /// The mode is persisted as its enum int under "CreateMode". RadioButton_Click and
        /// InitModeSettings both reach this callback by assigning CreateMode.
        /// </summary>
        public static void OnCreateModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var movieModeControl = d as MovieModeControl;
            var iSettings = PublicInterface.Get<ISettings>();
            if (iSettings != null)
            {
                iSettings.WriteSettingInt("Library", "CreateMode", (int)e.NewValue);
            }
            if (e.OldValue != e.NewValue)
            {
                movieModeControl.UpdateCreateButton();
            }
        }

        public static void OnEffectsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var movieModeControl = d as MovieModeControl;
            var iSettings = PublicInterface.Get<ISettings>();
            if (iSettings != null)
            {
                iSettings.WriteSettingBool("Library", "EffectCheckBox", (Boolean)e.NewValue);
            }
            if (e.OldValue != e.NewValue)
            {
                movieModeControl.UpdateCreateButton();
            }
        }

        public static void OnTransitionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var movieModeControl = d as MovieModeControl;
            var iSettings = PublicInterface.Get<ISettings>();
            if (iSettings != null)
            {
                iSettings.WriteSettingBool("Library", "TransitionCheckBox", (Boolean)e.NewValue);
            }
            if (e.OldValue != e.NewValue)
            {
                movieModeControl.UpdateCreateButton();
            }
        }

        public static void OnDateTagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var movieModeControl = d as MovieModeControl;
            var iSettings = PublicInterface.Get<ISettings>();
            if (iSettings != null)
            {
                iSettings.WriteSettingBool("Library", "IsDateTagEnable", (Boolean)e.NewValue);
            }
            if (e.OldValue != e.NewValue)
            {
                movieModeControl.UpdateCreateButton();
            }
        }

        public static void OnTitlesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var movieModeControl = d as MovieModeControl;
            var iSettings = PublicInterface.Get<ISettings>();
            if (iSettings != null)
            {
                iSettings.WriteSettingBool("Library", "TitleCheckBox", (Boolean)e.NewValue);
            }
            if (e.OldValue != e.NewValue)
            {
                movieModeControl.UpdateCreateButton();
            }
        }

        /// <summary>
        /// Set by BgMusic_Click just before it toggles IsBgMusicEnable, so that OnBgMusicChanged,
        /// which runs inside that SetValue, can tell a user click apart from a programmatic change.
        /// </summary>
        private bool _isBgEnableChangedByClick = false;

        /// <summary>
        /// Unlike the other callbacks, this one does not write settings itself; BgMusic_Click and
        /// InitMusicList handle persistence for this flag.
        /// </summary>
        public static void OnBgMusicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var movieModeControl = d as MovieModeControl;
            if (e.OldValue != e.NewValue)
            {
                movieModeControl.UpdateCreateButton();
            }

            // The import dialog opens only when music was switched on by a click and the combo has
            // no items. Loading a saved true value never opens it.
            if ((Boolean)e.NewValue && !movieModeControl.musicCombo.HasItems && movieModeControl._isBgEnableChangedByClick)
            {
                if (!movieModeControl.DoAddMusic())
                {
                    // Reverting here re-enters this callback with NewValue false, so the import
                    // branch is not taken a second time. Fit-to-beat is cleared along with music.
                    movieModeControl.IsBgMusicEnable = false;
                    movieModeControl.IsFitToBeat = false;
                }

                movieModeControl._isBgEnableChangedByClick = false;
            }
        }

        /// <summary>
        /// Gives the selected item's full path, or an empty string when the index is outside the
        /// list (for example, when the list is empty).
        /// </summary>
        public String BackgroundMusic
        {
            get
            {
                if (MusicComboIndex < 0 || MusicComboIndex >= _musicList.Count)
                {
                    return string.Empty;
                }
                return _musicList[MusicComboIndex].FullPath;
            }
        }

        /// <summary>
        /// Changing the index refreshes the create button, raises PropertyChanged and saves the
        /// index under "MusicComboBoxIndex". Assigning the same value does none of this.
        /// </summary>
        public int MusicComboIndex 
        {
            get { return _musicComboIndex; }
            set 
            {
                if (_musicComboIndex != value)
                {
                    UpdateCreateButton();
                    _musicComboIndex = value;
                    NotifyPropertyChanged("MusicComboIndex");

                    var iSettings = PublicInterface.Get<ISettings>();
                    if (iSettings != null)
                    {
                        iSettings.WriteSettingInt("Library", "MusicComboBoxIndex", _musicComboIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Maps combo indexes 0 to 9 onto 1 to 10. For example, index 4 gives 5. Any index outside
        /// that range, such as -1, falls back to 2.
        /// </summary>
        public int CustomIntervalSecond
        {
            get
            {
                var customSelectedValue = ComboSelectedIndex;
                if (customSelectedValue >= 0 && customSelectedValue <= 9)
                {
                    return ComboSelectedIndex + 1;
                }
                return 2;
            }
        }

        /// <summary>
        /// Backs the fixed-duration combo. Like MusicComboIndex, an actual change refreshes the
        /// button, notifies and saves, here under "FixedDurationIndex".
        /// </summary>
        public int ComboSelectedIndex
        {
            get { return _comboSelectedIndex; }
            set
            {
                if (_comboSelectedIndex != value)
                {
                    UpdateCreateButton();
                    _comboSelectedIndex = value;
                    NotifyPropertyChanged("ComboSelectedIndex");

                    var iSettings = PublicInterface.Get<ISettings>();
                    if (iSettings != null)
                    {
                        iSettings.WriteSettingInt("Library", "FixedDurationIndex", _comboSelectedIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns uint.MaxValue when nothing valid is selected, which is also the ID a new
        /// BackgroundMusicItem starts with.
        /// </summary>
        public uint BackgroundMusicID
        {
            get
            {
                if (MusicComboIndex < 0 || MusicComboIndex >= _musicList.Count)
                {
                    return uint.MaxValue;
                }
                return _musicList[MusicComboIndex].ID;
            }
        }

        //自动、自定义切换
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            LibraryView viewModel = (this.DataContext as LibraryView);
            if (radio == null || viewModel == null)
            {
                return;
            }
            // Each of the three radio buttons sets CreateMode, whose callback persists it, and
            // sets the view model's translated label for that mode.
            if (radio == this.autoBt)
            {
                CreateMode = CreateModeEnum.MODE_FULL_LENGTH;
                viewModel.CreateModeString = StringTranslator.GetString("Library.Propertys.Mode.Auto");
            }
            else if (radio == this.customBt)
            {
                CreateMode = CreateModeEnum.MODE_CUSTOM;
                viewModel.CreateModeString = StringTranslator.GetString("Library.MovieModeControl.FixedDuration");
            }
            else if (radio == this.manualBt)
            {
                CreateMode = CreateModeEnum.MODE_MANUAL;
                viewModel.CreateModeString = StringTranslator.GetString("Library.Propertys.Mode.Manual");
            }
            // Runs for any radio button that gets here. A sender that is none of the three leaves
            // the mode unchanged but still pushes the current one to the model.
            viewModel.LibraryModel.RefreshCreateMode(CreateMode);
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Toggles from the combined getter. With music off the getter reads false, so a click
            // stores true for fit-to-beat.
            this.IsFitToBeat = !IsFitToBeat;
        }

        private void Transition_Click(object sender, RoutedEventArgs e)
        {
            this.IsTransitionEnable = !IsTransitionEnable;
        }

        private void DateTag_Click(object sender, RoutedEventArgs e)
        {
            this.IsDateTagEnable = !IsDateTagEnable;
        }

        /// <summary>
        /// Returns true only when a LibraryView data context exists and the user confirms the
        /// dialog. OnBgMusicChanged relies on a false result to undo the music switch.
        /// </summary>
        private bool DoAddMusic()
        {
            var viewModel = (this.DataContext as LibraryView);
            if (viewModel == null)
            {
                return false;
            }
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = StringTranslator.GetString("Library.ImportMediaDlg.Title");
            StringBuilder stringBuilder = new StringBuilder(1024);
            stringBuilder.Append(StringTranslator.GetString("Library.ImportMediaDlg.ImportItemAssetType/Audio"));

            // Builds the filter as "<translated audio label> (*.mp3)|*.mp3", so the dialog offers
            // mp3 files only.
            stringBuilder.AppendFormat(" ({0})|{1}", "*.mp3", "*.mp3");
            openFileDialog.Filter = stringBuilder.ToString();
            openFileDialog.FilterIndex = 0;
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }
            // Several files may be chosen. After they are imported, RefreshMusicItemIndex selects
            // the list position of the last one it finds.
            var files = openFileDialog.FileNames;
            IImportManager iImportManager = PublicInterface.Get<IImportManager>();
            iImportManager.ImportMusicFiles(files);
            RefreshMusicItemIndex(files);
            // Reopens the movie-mode popup through the view model after the file dialog has been
            // shown.
            viewModel.OpenMovieModePopup();
            return true;
        }

        private void AddMusic_Click(object sender, RoutedEventArgs e)
        {
            DoAddMusic();
        }

        /// <summary>
        /// The flag must be set before the toggle so that OnBgMusicChanged sees it during SetValue.
        /// </summary>
        private void BgMusic_Click(object sender, RoutedEventArgs e)
        {
            _isBgEnableChangedByClick = true;
            this.IsBgMusicEnable = !IsBgMusicEnable;
            // This reads IsBgMusicEnable after the callback may have reverted it, so a cancelled
            // import saves false rather than true.
            var iSettings = PublicInterface.Get<ISettings>();
            if (iSettings != null)
            {
                iSettings.WriteSettingBool("Library", "BgMusicCheckBox", IsBgMusicEnable);
            }
        }
        /// <summary>
        /// TryInitMusicList only queues its work for later, so InitModeSettings always finishes
        /// first. InitMusicList then runs afterwards and sets the music index and music flag again.
        /// </summary>
        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
            TryInitMusicList(false);
            InitModeSettings();
        }

        /// <summary>
        /// Both guards return silently, leaving the dependency-property defaults in place when
        /// there is no LibraryView or no settings service.
        /// </summary>
        private void InitModeSettings()
        {
            var viewModel = (this.DataContext as LibraryView);
            if (viewModel == null)
            {
                return;
            }

            var iSettings = PublicInterface.Get<ISettings>();
            if (iSettings == null)
            {
                return;
            }

            // Each assignment here fires its change callback, which writes the same value back to
            // settings and refreshes the create button.
            CreateMode = (CreateModeEnum)iSettings.ReadSettingInt("Library", "CreateMode", (int)CreateModeEnum.MODE_FULL_LENGTH);
            this.AspectType = (AspectType)iSettings.ReadSettingInt("Library", "Aspect", (int)AspectType.WideScreen);
            switch (CreateMode)
            {
            case CreateModeEnum.MODE_FULL_LENGTH:
                viewModel.CreateModeString = StringTranslator.GetString("Library.Propertys.Mode.Auto");
                break;
            case CreateModeEnum.MODE_CUSTOM:
                viewModel.CreateModeString = StringTranslator.GetString("Library.MovieModeControl.FixedDuration");
                break;
            case CreateModeEnum.MODE_MANUAL:
                viewModel.CreateModeString = StringTranslator.GetString("Library.Propertys.Mode.Manual");
                break;
            }
            // The model gets the restored mode the same way a radio click passes it on.
            viewModel.LibraryModel.RefreshCreateMode(CreateMode);
            IsSelectOneFilePerDay = iSettings.ReadSettingBool("Library", "IsSelectOneFilePerDay", false);
            ComboSelectedIndex = iSettings.ReadSettingInt("Library", "FixedDurationIndex",1);
            IsEffectsEnable = iSettings.ReadSettingBool("Library", "EffectCheckBox", false);
            IsTransitionEnable = iSettings.ReadSettingBool("Library", "TransitionCheckBox", true);
            IsDateTagEnable = iSettings.ReadSettingBool("Library", "IsDateTagEnable", false);
            IsTitlesEnable = iSettings.ReadSettingBool("Library", "TitleCheckBox", false);
            // Music settings are restored only if the combo already has items. On a first load it
            // is usually still empty here, and InitMusicList restores them later.
            if (musicCombo.HasItems)
            {
                IsBgMusicEnable = iSettings.ReadSettingBool("Library", "BgMusicCheckBox", false);
                MusicComboIndex = iSettings.ReadSettingInt("Library", "MusicComboBoxIndex", 0);
            }
            // Fit-to-beat is restored last. Its stored value is kept even when music is off, and
            // the getter only reports it once music is on.
            IsFitToBeat = iSettings.ReadSettingBool("Library", "FitToBeat", false);
        }

        /// <summary>
        /// Queues the reload on the control's dispatcher. Passing true makes InitMusicList select
        /// the last listed track instead of the saved one.
        /// </summary>
        private void Db_AssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
            {
                TryInitMusicList(true);
            }));
        }

        /// <summary>
        /// Waits for the asset database on a separate thread so the blocking WaitForDBLoad call
        /// does not stall the UI.
        /// </summary>
        private void TryInitMusicList(bool isLoaded)
        {
            Thread loadThread = new Thread(
             new ThreadStart(() =>
             {
                 var db = PublicInterface.Get<IAssetDb>();
                 db.WaitForDBLoad();
                 // The list and controls belong to the UI thread, so the actual fill is marshalled
                 // back through the dispatcher.
                 this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                 {
                     InitMusicList(isLoaded);
                 }));
             }));
            loadThread.Start();
        }

        /// <summary>
        /// Makes _musicList mirror the database's music records whose files still exist, keeping
        /// the query's order.
        /// </summary>
        private void InitMusicList(bool isLoaded)
        {
            var fileList = GetMusicRecList();
            int loop = 0;
            foreach (var fileRecord in fileList)
            {
                if (fileRecord == null)
                {
                    continue;
                }
                if (!File.Exists(fileRecord.FullPath))
                {
                    continue;
                }
                // Existing items are updated in place, and only the surplus is added or removed.
                // For example, 3 items and 2 valid records update 2 items and remove the third.
                if (_musicList.Count > loop)
                {
                    _musicList[loop].FullPath = fileRecord.FullPath;
                    _musicList[loop].FileName = fileRecord.DisplayName;
                    _musicList[loop].ID = fileRecord.Id;
                }
                else
                {
                    _musicList.Add(new BackgroundMusicItem()
                    {
                        FullPath = fileRecord.FullPath,
                        FileName = fileRecord.DisplayName,
                        ID = fileRecord.Id
                    });
                }
                loop++;
            }
            while (_musicList.Count > loop)
            {
                _musicList.RemoveAt(loop);
            }

            var iSettings = PublicInterface.Get<ISettings>();
            // After a database change (isLoaded true) with at least one track, the last track is
            // selected; 4 tracks select index 3. Otherwise the saved index is restored, even if it
            // lies outside the new list. BackgroundMusic then returns empty.
            if (loop > 0 && isLoaded)
            {
                MusicComboIndex = loop - 1;
            }
            else
            {
                MusicComboIndex = iSettings.ReadSettingInt("Library", "MusicComboBoxIndex", 0);
            }

            // The combo and the fit-to-beat checkbox are usable only while there is music to
            // choose.
            musicCombo.IsEnabled = musicCombo.HasItems;
            checkBox.IsEnabled = musicCombo.HasItems;
            if (musicCombo.HasItems)
            {
                // Assigning from settings does not set the click flag, so the import dialog cannot
                // open from here.
                IsBgMusicEnable = iSettings.ReadSettingBool("Library", "BgMusicCheckBox", false);
            }
            else
            {
                IsBgMusicEnable = false;
            }
        }

        private void RefreshMusicItemIndex(string[] files)
        {
            // Positions count only the records InitMusicList lists, those whose file is on disk,
            // so they match the combo.
            var fileList = GetMusicRecList();
            // Goes through the imported files in order. For each one it looks for a matching
            // listed record and moves the selection to that record's position.
            bool find = true;
            foreach (var file in files)
            {
                // Stops at the first imported file that matched no listed record. Any selection
                // made for earlier files is kept.
                if (!find)
                {
                    break;
                }
                int loop = 0;
                foreach (var fileRecord in fileList)
                {
                    if (fileRecord == null || !File.Exists(fileRecord.FullPath))
                    {
                        continue;
                    }
                    if (fileRecord != null)
                    {
                        // Dialog paths use backslashes, so they are converted to forward slashes
                        // and compared ignoring case against the stored FullPath.
                        string path = file.Replace("\\", "/");
                        if (string.Compare(path, fileRecord.FullPath, true) == 0)
                        {
                            find = true;
                            MusicComboIndex = loop;
                            break;
                        }
                    }
                    // Reached only after a non-matching listed record, so find ends false when no
                    // record matched this file. Positions advance only past records that exist on
                    // disk.
                    find = false;
                    loop++;
                }
            }
        }

        /// <summary>
        /// Every option change passes through here. It does nothing without a LibraryView data
        /// context.
        /// </summary>
        private void UpdateCreateButton()
        {
            var viewModel = (this.DataContext as LibraryView);
            if (viewModel != null)
            {
                viewModel.UpdateCreateButton(true);
            }
        }

        /// <summary>
        /// Collects the music file records from the asset database: a query for record IDs, then
        /// one object load per ID.
        /// </summary>
        private List<DbFileRecord> GetMusicRecList()
        {
            var iAssetDbQuery = PublicInterface.Get<IAssetDbQuery>();
            // Selects record IDs whose DataType property equals DbAssetManager.MusicAsset. There
            // is no ORDER BY, so list positions follow whatever order the query returns.
            var recordIds =
                iAssetDbQuery.Query(string.Format("select a.recordid from MainRecords a,  RecordPropertys b where a.RecordID=b.RecordID and b.PropertyName='DataType' and b.PropertyValue={0};", DbAssetManager.MusicAsset));
            List<DbFileRecord> recordList = new List<DbFileRecord>();
            // IDs whose object is not a DbFileRecord are dropped, so the result can be shorter
            // than the ID list.
            foreach (var id in recordIds)
            {
                var fileRecord = iAssetDbQuery.GetDbObject(id) as DbFileRecord;
                if (fileRecord != null)
                {
                    recordList.Add(fileRecord);
                }
            }
            return recordList;

        }

        /// <summary>
        /// The movie is made from the selected face groups when the library groups by face.
        /// </summary>
        public bool IsSelectedFaces
        {
            // Reads false when the data context is not a LibraryView.
            get
            {
                LibraryView viewModel = (this.DataContext as LibraryView);
                return viewModel != null && viewModel.LibraryModel.GroupType == GroupByEnum.Face;
            }
        }

        /// <summary>
        /// Read-only alias that returns IsBgMusicEnable unchanged.
        /// </summary>
        public bool IsBGMusicEnable
        {
            get { return IsBgMusicEnable; }
        }

        /// <summary>
        /// Requires a LibraryView data context. Otherwise the as-cast gives null and the member
        /// access throws.
        /// </summary>
        public int CurrentFolder
        {
            get { return (int)(this.DataContext as LibraryView).LibraryModel.FolderID; }
        }

        /// <summary>
        /// Replacing the collection raises PropertyChanged. Later reloads fill whichever collection
        /// is current.
        /// </summary>
        public ObservableCollection<BackgroundMusicItem> MusicList
        {
            get { return _musicList; }
            set
            {
                if (_musicList != value)
                {
                    _musicList = value;
                    NotifyPropertyChanged("MusicList");
                }

            }
        }
    }

    /// <summary>
    /// One entry in the background-music list. Each setter raises PropertyChanged only when the
    /// value actually changes, so in-place updates from InitMusicList refresh only the fields that
    /// differ.
    /// </summary>
    public class BackgroundMusicItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                if (_fullPath != value)
                {
                    _fullPath = value;
                    NotifyPropertyChanged("FullPath");
                } 
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged("FileName");
                }

            }
        }

        public uint ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    NotifyPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// The uint.MaxValue default matches the "no selection" value returned by
        /// MovieModeControl.BackgroundMusicID.
        /// </summary>
        private uint _id = uint.MaxValue;
        private string _fullPath = string.Empty;
        private string _fileName = string.Empty;
    }
}
