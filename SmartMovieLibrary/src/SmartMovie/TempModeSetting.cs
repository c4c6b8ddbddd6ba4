using SmartMovie;

namespace SmartMovie
{
    // this class contain settings used temporary in SmartMovieCreator Main UI.
    // do not save them to setting file.
    internal class TempModeSetting : IModeSetting
    {
        /// <summary>
        /// Copies every mode choice from other except AspectType. Later edits change only this
        /// copy, so other stays as it was.
        /// </summary>
        public TempModeSetting(IModeSetting other)
        {
            CreateMode = other.CreateMode;
            IsFitToBeat = other.IsFitToBeat;
            IsEffectsEnable = other.IsEffectsEnable;
            IsTransitionEnable = other.IsTransitionEnable;
            IsDateTagEnable = other.IsDateTagEnable;
            IsTitlesEnable = other.IsTitlesEnable;
            BackgroundMusic = other.BackgroundMusic;
            // Copied separately from BackgroundMusic, so both must be kept in step by callers.
            BackgroundMusicID = other.BackgroundMusicID;
            CustomIntervalSecond = other.CustomIntervalSecond;
            IsSelectedFaces = other.IsSelectedFaces;
            IsBGMusicEnable = other.IsBGMusicEnable;

            // load current browser picture ratio setting
            var settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                // Reads the saved preview aspect ratio, not other's. A missing entry gives 0 (cast
                // to AspectType). If ISettings is unavailable, AspectType keeps its default value.
                AspectType = (AspectType)settings.ReadSettingInt("Preview", "Aspect", 0);
            }

            IsSelectOneFilePerDay = other.IsSelectOneFilePerDay;
            CurrentFolder = other.CurrentFolder;
        }

        public CreateModeEnum CreateMode { get; set; }

        public bool IsFitToBeat { get; set; }

        public bool IsEffectsEnable { get; set; }

        public bool IsTransitionEnable { get; set; }

        public bool IsDateTagEnable { get; set; }

        public bool IsTitlesEnable { get; set; }

        public string BackgroundMusic { get; set; }

        public uint BackgroundMusicID { get; set; }

        public int CustomIntervalSecond { get; set; }

        public bool IsSelectedFaces { get; set; }

        public bool IsBGMusicEnable { get; set; }

        public bool IsSelectOneFilePerDay { get; set; }

        public AspectType AspectType { get; set; }

        public int CurrentFolder { get; set; }

    }

}
