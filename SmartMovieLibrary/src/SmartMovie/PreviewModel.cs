/*
 * Backs a media preview pane by driving one player that shows either a whole sequence document or
 * a single library file, exposing play, pause, seek and clip-jump commands as bindable properties.
 * Player events deliver frames and status: frames are copied into public fields and UI-facing
 * updates are posted to the captured dispatcher. In manual create mode it also keeps a sorted list
 * of mark-in/mark-out ranges and recomputes which mark and pick buttons are enabled as the
 * position moves. It can also play those ranges back one after another. Volume and aspect ratio
 * are persisted through the settings service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Windows;

namespace SmartMovie
{
    public class PreviewModel : Model, IPreviewModel
    {
        /// <summary>
        /// The single player instance is created on first use by SetFile or SetPlayerDocument and
        /// reused after that by closing and reloading it. Only ReleasePlayer drops it, and that
        /// also unhooks its events.
        /// </summary>
        private IPlayer _player;
        private IDocument _doc;

        ModelCommand _playCommand;
        ModelCommand _pauseCommand;
        ModelCommand _previousClipCommand;
        ModelCommand _nextClipCommand;
        ModelCommand _backToStartCommand;
        ModelCommand _skipToEndCommand;
        ModelCommand _seekCommand;

        /// <summary>
        /// Timeline position, in the same units as FrameLength; written by SetPosition and by
        /// sequence-mode seeks.
        /// </summary>
        private double _position;
        /// <summary>
        /// Position kept separately while a file is loaded; ExecuteSeek in file mode updates this
        /// field rather than _position.
        /// </summary>
        private double _filePlayerPosition;
        /// <summary>
        /// Re-entrancy guard for SetPosition: a nested call made while an update is running, for
        /// example from a property handler, is dropped.
        /// </summary>
        private bool _isSetPosition;
        private bool _loopState;
        /// <summary>
        /// Chooses which duration and frame length apply; SetFile and SetPlayerDocument set it.
        /// </summary>
        private PlayerType _playerType;
        private DbFileRecord _file;
        private bool _isPlay;
        /// <summary>
        /// Asset type of the clip under the position, filled by GetCurClipRecInOutAndType; it
        /// starts at uint.MaxValue so nothing matches before the first lookup.
        /// </summary>
        private uint _curClipType = uint.MaxValue;
        private bool _isMarkInSet;
        private bool _isMarkOutMatch;
        private bool _isMarkInBtnEnable;
        private bool _isMarkOutBtnEnable;
        private bool _isPickPhotoBtnEnable;
        /// <summary>
        /// Bounds of the clip last found under the position; both zero means no clip is cached,
        /// which makes CalBtnState look it up again.
        /// </summary>
        private double _curClipRecIn;
        private double _curClipRecOut;
        private bool _isReCreate;
        private CreateModeEnum _curCreateMode;
        /// <summary>
        /// Cut ranges picked in manual mode, re-sorted by MarkInPos through Compare after each add.
        /// </summary>
        private List<CutClipPos> _cutClipPosList = new List<CutClipPos>();
        /// <summary>
        /// Output size used until SetMaxWidthHeight runs; a sequence player receives it when
        /// created.
        /// </summary>
        private double _maxWidth = 1920;
        private double _maxHeight = 1080;
        /// <summary>
        /// True while DoPlayCutClip is stepping through the ranges; a manual pause, toggle or seek
        /// clears it so the next stop does not advance. _curCutClipIndex is the range being played.
        /// </summary>
        private bool _isPlayCutClip = false;
        private int _curCutClipIndex = 0;
        /// <summary>
        /// Frame-aligned position of the last mark-in, the start of the range the next mark-out
        /// closes.
        /// </summary>
        private double _curSetMarkIn;
        private AspectType _aspectType;
        private double _duration;
        /// <summary>
        /// Volume applied to each player on creation or reload; loaded in the constructor and saved
        /// by SystemVolume.
        /// </summary>
        private double _systemVolume = 1;

        /// <summary>
        /// Copy of the latest frame, written in OnCurSampleChanged on whichever thread raises the
        /// player event and read by the view after the CurSample notification.
        /// </summary>
        public byte[] IMGData = null;

        public int IMGWidth = 0;

        public int IMGHeight = 0;

        /// <summary>
        /// Frame number of IMGData; -1 until the first sample arrives.
        /// </summary>
        public int IMGFrame = -1;

        /// <summary>
        /// Taken from the sample; when true and IsModifyPositionBySample is on, the position
        /// follows the shown frame.
        /// </summary>
        public bool IMGNeedSeek = false;

        public PreviewModel()
        {
            _playCommand = new ModelCommand(ExecutePlay, null);
            _previousClipCommand = new ModelCommand(ExecutePreviousClip, null);
            _nextClipCommand = new ModelCommand(ExecuteNextClip, null);
            _backToStartCommand = new ModelCommand(ExecuteBackToStart, null);
            _skipToEndCommand = new ModelCommand(ExecuteSkipToEnd, null);
            _pauseCommand = new ModelCommand(ExecutePause, null);
            _seekCommand = new ModelCommand(ExecuteSeek, null);
            // Captures the constructing thread's dispatcher; player callbacks post their UI
            // updates to it, so they run on that thread.
            UIDispatcher = Dispatcher.CurrentDispatcher;

            ISettings si = PublicInterface.Get<ISettings>();
            if (si != null)
            {
                // Falls back to full volume 1.0 when nothing is stored.
                _systemVolume = si.ReadSettingDouble("Preview", "SystemVolume", 1.0);
            }
        }

        /// <summary>
        /// A request smaller than the constant area is scaled up by the square root of the area
        /// ratio, keeping its aspect: 400x300 has area 120000, c = sqrt(646416/120000) ≈ 2.32,
        /// giving about 928x696. The player is told only when the result differs from the stored
        /// size.
        /// </summary>
        public void SetMaxWidthHeight(double width, double height)
        {
            double area = 646416.0;
            if (width * height < area)
            {
                double c = Math.Sqrt(area / (width * height));
                width *= c;
                height *= c;
            }

            if (_maxWidth != width || _maxHeight != height)
            {
                _maxWidth = width;
                _maxHeight = height;
                if (Player != null)
                    Player.SetMaxWidthHeight(_maxWidth, _maxHeight);
            }
        }

        private void ExecutePlay(object parameter)
        {
            if (Player == null)
                return;

            // With Shift held, the play command plays the stored cut ranges instead of the
            // timeline.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
            {
                DoPlayCutClip();
                return;
            }

            // The same command toggles, so while playing it pauses and also leaves cut-range
            // playback.
            if (Status == PlayerStatus.PS_Play)
            {
                IsPlay = false;
                _isPlayCutClip = false;
                Player.Pause();
            }
            else
            {
                IsPlay = true;
                this.Play();
            }
        }

        private void ExecutePause(object parameter)
        {
            if (Player != null)
            {
                _isPlayCutClip = false;
                Player.Pause();
            }
        }

        /// <summary>
        /// Ignores anything but a boxed double. A seek exactly one frame before the end records the
        /// end itself as the position: with FrameLength 0.04 and duration 10, seeking to 9.96
        /// stores 10.0, while the player is still sent 9.96.
        /// </summary>
        private void ExecuteSeek(object parameter)
        {
            if (!(parameter is System.Double))
                return;

            if (Player == null)
                return;

            double pos = (Double)parameter;
            switch (_playerType)
            {
                case PlayerType.SequencePlayer:
                    if ((MTime)pos == GetSequenceDuration() - (MTime)FrameLength)
                    {
                        _position = pos + FrameLength;
                    }
                    else
                    {
                        _position = pos;
                    }
                    OnPropertyChanged("Position");
                    break;

                case PlayerType.FilePlayer:
                    if ((MTime)pos == GetFileDuration() - (MTime)FrameLength)
                    {
                        FilePlayerPosition = pos + FrameLength;
                    }
                    else
                    {
                        FilePlayerPosition = pos;
                    }
                    break;
            }

            // Any seek abandons cut-range playback and restarts its index at the first range.
            _isPlayCutClip = false;
            _curCutClipIndex = 0;
            Player.Seek((MTime)pos);
        }

        private void ExecutePreviousClip(object parameter)
        {
            // Moves only when some track has a clip at the current position; otherwise Position is
            // left as it is.
            double pos = Position;
            if (GetNewPosition(ref pos, false))
            {
                Position = pos;
            }
        }

        private void ExecuteNextClip(object parameter)
        {
            double pos = Position;
            if (GetNewPosition(ref pos, true))
            {
                Position = pos;
            }
        }

        private void ExecuteBackToStart(object parameter)
        {
            Position = 0;
        }

        private void ExecuteSkipToEnd(object parameter)
        {
            // Always uses the sequence duration, even with a file loaded; that is 0 when no
            // sequence can be read.
            Position = (double)GetSequenceDuration();
        }

        /// <summary>
        /// Scans every track for the clip holding pos and returns one of its edges. Forward uses
        /// the span [recIn, recOut) and keeps the earliest recOut; backward uses (recIn, recOut]
        /// and keeps the latest recIn. With [0,5) on one track and [2,8) on another, next from 3
        /// gives 5 and previous from 3 gives 2. Each track stops at its first match. With no match
        /// it returns false and pos holds the MaxValue or MinValue start value, which callers then
        /// ignore.
        /// </summary>
        private bool GetNewPosition(ref double pos, bool isNext)
        {
            if (_doc == null)
                return false;

            ISequence seq = _doc.GetObject(_doc.RootObjectId)?.As<ISequence>();
            if (seq == null)
                return false;

            uint trackNum = seq.GetTrackCount();
            if (trackNum == 0)
                return false;

            var ret = false;
            double moveToTime = double.MaxValue;
            double moveBackTime = double.MinValue;
            for (uint trackIndex = 0; trackIndex < trackNum; trackIndex++)
            {
                ITrack track = seq.GetTrack(trackIndex);
                if (track == null)
                    continue;

                uint clipNum = track.GetClipCount();
                if (clipNum == 0)
                    continue;

                for (uint clipIndex = 0; clipIndex < clipNum; clipIndex++)
                {
                    double recIn = (double)track.GetRecIn(clipIndex);
                    double recOut = (double)((MTime)recIn + track.GetDuration(clipIndex));
                    if (isNext)
                    {
                        if (pos >= recIn && pos < recOut)
                        {
                            moveToTime = Math.Min(moveToTime, recOut);
                            ret = true;
                            break;
                        }
                    }
                    else
                    {
                        if (pos > recIn && pos <= recOut)
                        {
                            moveBackTime = Math.Max(moveBackTime, recIn);
                            ret = true;
                            break;
                        }
                    }
                }
            }

            if (isNext)
                pos = moveToTime;
            else
                pos = moveBackTime;

            return ret;
        }

        /// <summary>
        /// Finds the first clip whose span [recIn, recOut) holds curPos, skipping background
        /// tracks, and stops searching once one matches. The bounds are written before the clip and
        /// query checks, so a false result can still leave recIn and recOut changed. assetType
        /// comes from the asset database and is left unchanged when the clip has no media link.
        /// </summary>
        public bool GetCurClipRecInOutAndType(double curPos, ref double recIn,
            ref double recOut, ref uint assetType)
        {
            if (_doc == null)
                return false;

            ISequence seq = _doc.GetObject(_doc.RootObjectId)?.As<ISequence>();
            if (seq == null)
                return false;

            uint trackNum = seq.GetTrackCount();
            if (trackNum == 0)
                return false;

            var ret = false;
            for (uint trackIndex = 0; trackIndex < trackNum && !ret; trackIndex++)
            {
                ITrack track = seq.GetTrack(trackIndex);
                if (track == null || track.GetTrackType() == TrackType.TrackType_BG)
                    continue;

                uint clipNum = track.GetClipCount();
                if (clipNum == 0)
                    continue;

                for (uint clipIndex = 0; clipIndex < clipNum; clipIndex++)
                {
                    double recInTemp = (double)track.GetRecIn(clipIndex);
                    double recOutTemp = (double)((MTime)recInTemp + track.GetDuration(clipIndex));
                    if (curPos >= recInTemp && curPos < recOutTemp)
                    {
                        recIn = recInTemp;
                        recOut = recOutTemp;
                        IClip clip = track.GetClip(clipIndex);
                        if (clip == null)
                            return false;

                        var assetQuery = PublicInterface.Get<IAssetDbQuery>();
                        if (assetQuery == null)
                            return false;

                        var ext = clip.As<IMediaExtern>();
                        if (ext != null)
                        {
                            var dbr = assetQuery.GetDbObject(ext.MediaGuid);
                            assetType = dbr.AssetType;
                        }
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Zero means "no sequence": a missing sequence or any exception, including one from a null
        /// _doc, yields 0, and Play and RefreshDurationWhenDocumentChanged treat 0 as nothing to
        /// use.
        /// </summary>
        private MTime GetSequenceDuration()
        {
            try
            {
                ISequence seq = _doc.GetObject(_doc.RootObjectId)?.As<ISequence>();
                if (seq == null)
                    return new MTime(0);
                return seq.GetDuration();
            }
            catch (Exception)
            {
                return new MTime(0);
            }
        }

        /// <summary>
        /// A missing record or a NaN duration reports 0, which Play treats as nothing to play.
        /// </summary>
        private MTime GetFileDuration()
        {
            if (_file == null || Double.IsNaN((double)_file.Duration))
                return new MTime(0);
            return _file.Duration;
        }

        public void RefreshDurationWhenDocumentChanged()
        {
            if (_playerType == PlayerType.SequencePlayer)
            {
                var seqDuration = GetSequenceDuration();
                // A zero duration is ignored, so Duration keeps its last value while the sequence
                // is empty or unreadable.
                if (seqDuration != new MTime(0))
                {
                    Duration = (double)seqDuration;
                }
            }
        }

        /// <summary>
        /// Refuses to start on a zero duration. The second Play argument is true when the position
        /// lies within the last frame: with duration 10 and FrameLength 0.04, any position from
        /// 9.96 on sets it.
        /// </summary>
        private void Play()
        {
            bool loop = false;
            switch (_playerType)
            {
                case PlayerType.SequencePlayer:
                    var sequenceDuration = GetSequenceDuration();
                    if (sequenceDuration == new MTime(0))
                    {
                        return;
                    }
                    loop = (sequenceDuration - (MTime)FrameLength) <= (MTime)_position;
                    break;

                case PlayerType.FilePlayer:
                    MTime fileDuration = GetFileDuration();
                    if (fileDuration == new MTime(0))
                    {
                        return;
                    }
                    loop = (fileDuration - (MTime)FrameLength) <= (MTime)_filePlayerPosition;
                    break;
            }
            Player.Play(_loopState, loop);
        }

        /// <summary>
        /// Same instance: nothing happens. The aspect becomes WideScreen only when the preset ratio
        /// equals 16/9 exactly, and any other ratio gives Standard. Without a valid sequence the
        /// aspect is left as it was.
        /// </summary>
        private void SetDocment(IDocument doc)
        {
            if (_doc == doc)
            {
                return;
            }

            _doc = doc;

            if (_doc != null && _doc.IsValid)
            {
                ISequence seq = _doc.GetObject(_doc.RootObjectId)?.As<ISequence>();
                if (seq != null)
                {
                    VideoFormat format = new VideoFormat();
                    seq.GetVideoFormat(new MTime(0), out format);
                    AspectType = VideoFormatPresets.GetAspectRatio(format) == 16.0 / 9 ? AspectType.WideScreen : AspectType.Standard;
                }
            }
            // Also reached for a null or invalid document, which releases the player.
            SetPlayerDocument(_doc);
        }

        /// <summary>
        /// A null file releases the player. Otherwise the existing player is closed and pointed at
        /// the file, or a new one is created and hooked to the sample and status events. A pacp
        /// with a non-empty rectangle seeks to its Second; otherwise the file position resets to 0.
        /// </summary>
        public void SetFile(DbFileRecord file, PlayerAdditionContentParameter pacp)
        {
            if (file == null)
            {
                ReleasePlayer();
                return;
            }
            else
            {
                _file = file;
                if (_player == null)
                {
                    IPlayerController pc = PublicInterface.Get<IPlayerController>();
                    _player = pc.CreatePlayer(file.FullPath);
                    _player.SetAdditionContent(pacp);
                    _player.CurSampleChanged += OnCurSampleChanged;
                    _player.StatusChanged += Player_StatusChanged;
                    _player.SetAudioVolume(SystemVolume);
                }
                else
                {
                    _player.Close();
                    _player.SetFile(file.FullPath);
                    _player.SetAdditionContent(pacp);
                    _player.SetAudioVolume(SystemVolume);
                }

                // Switching type changes FrameLength, the durations and IsFilePlayer, hence the
                // notification.
                _playerType = PlayerType.FilePlayer;
                OnPropertyChanged("IsFilePlayer");
            }

            if (pacp != null && pacp.AdditionRect != Rect.Empty)
            {
                ExecuteSeek((double)pacp.Second);
            }
            else
            {
                FilePlayerPosition = 0;
            }
            Duration = (double)file.Duration;
        }

        /// <summary>
        /// Counterpart of SetFile for a sequence document. A null or invalid document releases the
        /// player, and a newly created player gets the current maximum size. Duration is taken from
        /// the sequence when it can be read.
        /// </summary>
        public void SetPlayerDocument(IDocument doc)
        {
            if (doc == null || !doc.IsValid)
            {
                ReleasePlayer();
            }
            else
            {
                if (_player == null)
                {
                    IPlayerController pc = PublicInterface.Get<IPlayerController>();
                    _player = pc.CreatePlayer(doc.DocumentId);
                    _player.SetMaxWidthHeight(_maxWidth, _maxHeight);
                    _player.CurSampleChanged += OnCurSampleChanged;
                    _player.StatusChanged += Player_StatusChanged;
                    _player.SetAudioVolume(SystemVolume);
                }
                else
                {
                    _player.Close();
                    _player.SetDocument(doc.DocumentId);
                    _player.SetAudioVolume(SystemVolume);
                }

                _playerType = PlayerType.SequencePlayer;
                OnPropertyChanged("IsFilePlayer");
                ISequence seq = doc.GetObject(_doc.RootObjectId)?.As<ISequence>();
                if (seq != null)
                {
                    Duration = (double)seq.GetDuration();
                }
            }
        }

        /// <summary>
        /// The shown frame counts as the end once its end reaches the start of the last frame: with
        /// FrameLength 0.04 and duration 10, frame 248 gives 249 × 0.04 = 9.96, which meets 9.96,
        /// so it is true. False without a player or a sample.
        /// </summary>
        public bool IsPlayToEnd()
        {
            if (Player == null)
                return false;
            var sample = Player.GetCurSample();
            if (sample == null)
                return false;

            switch (_playerType)
            {
                case PlayerType.SequencePlayer:
                    if ((MTime)((sample.Frame + 1) * FrameLength) >= GetSequenceDuration() - (MTime)FrameLength)
                    {
                        return true;
                    }
                    break;

                case PlayerType.FilePlayer:
                    if ((MTime)((sample.Frame + 1) * FrameLength) >= GetFileDuration() - (MTime)FrameLength)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Only IsPlay goes through UIDispatcher; the cut-range step and the Status notifications
        /// run on the thread that raised the event.
        /// </summary>
        private void Player_StatusChanged(object sender, EventArgs e)
        {
            UIDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate()
            {
                IsPlay = Status == PlayerStatus.PS_Play;
            });

            // In cut-range playback a finish or stop moves on to the next range; once the list is
            // exhausted, DoPlayCutClip pauses and resets.
            if (Status == PlayerStatus.PS_Finish || Status == PlayerStatus.PS_Stop)
            {
                if (_isPlayCutClip)
                {
                    _curCutClipIndex++;
                    DoPlayCutClip();
                }
            }

            OnPropertyChanged("Status");
            OnPropertyChanged("PlayPauseToolTip");
        }

        public string Description
        {
            get { return "PreviewModel"; }
        }

        public bool IsFilePlayer
        {
            get { return _playerType == PlayerType.FilePlayer; }
        }

        /// <summary>
        /// The frame bytes are copied into a buffer that is reused and only grows. IMGData may be
        /// longer than the current frame, so readers must size by IMGWidth and IMGHeight. A sample
        /// that asks for it moves the position to its frame while IsModifyPositionBySample is set.
        /// </summary>
        private void OnCurSampleChanged(object sender, EventArgs e)
        {
            if (Player == null) return;

            ISample sample = Player.GetCurSample();
            if (sample == null) return;

            var curImg = sample.GetSampleData();
            if (curImg == null) return;

            if (IMGData == null || IMGData.Length < curImg.Length)
                IMGData = new byte[curImg.Length];
            Array.Copy(curImg, 0, IMGData, 0, curImg.Length);
            IMGWidth = sample.Width;
            IMGHeight = sample.Height;
            IMGFrame = sample.Frame;
            IMGNeedSeek = sample.NeedSetPosition;

            UIDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate()
            {
                if (IsModifyPositionBySample && IMGNeedSeek)
                {
                    // Frame number times FrameLength gives the position, so frame 50 at 0.04 is
                    // 2.0.
                    double position = IMGFrame * FrameLength;
                    if (IsFilePlayer)
                    {
                        FilePlayerPosition = position;
                    }
                    // With seek false, Position and the button states follow the frame without a
                    // seek being sent back to the player.
                    SetPosition(position, false);
                }
                OnPropertyChanged("CurSample");
            });
        }

        /// <summary>
        /// Releases the player before unhooking it. ClearPreviewImage is raised even when no player
        /// existed, so the view blanks its image either way.
        /// </summary>
        private void ReleasePlayer()
        {
            if (_player != null)
            {
                _player.Release();
                _player.CurSampleChanged -= OnCurSampleChanged;
                _player.StatusChanged -= Player_StatusChanged;
                _player = null;
            }
            OnPropertyChanged("ClearPreviewImage");
        }

        /// <summary>
        /// Closes the player but keeps it and its event hooks, so SetFile or SetPlayerDocument can
        /// reuse it.
        /// </summary>
        public void ClosePlayer()
        {
            if (_player != null)
            {
                _player.Close();
            }
        }

        /// <summary>
        /// Updates _position, notifies, optionally seeks, then recomputes the cut buttons. An
        /// unchanged value does nothing at all, so setting Position to its current value neither
        /// seeks nor refreshes the buttons.
        /// </summary>
        public void SetPosition(double position, bool seek = true)
        {
            if (_isSetPosition)
                return;

            _isSetPosition = true;
            if (_position != position)
            {
                _position = position;
                OnPropertyChanged("Position");
                if (seek)
                {
                    IMGNeedSeek = false;
                    ExecuteSeek(_position);
                }
                CalBtnState(position);
            }
            _isSetPosition = false;
        }

        #region Properties

        public double Position
        {
            get { return _position; }
            set
            {
                this.SetPosition(value, true);
            }
        }

        /// <summary>
        /// Only records and notifies; no seek is sent from here.
        /// </summary>
        public double FilePlayerPosition
        {
            get { return _filePlayerPosition; }
            set
            {
                if (_filePlayerPosition != value)
                {
                    _filePlayerPosition = value;
                    OnPropertyChanged("FilePlayerPosition");
                }
            }
        }

        /// <summary>
        /// Length of one frame for the loaded content: the sequence's video format at time 0, or
        /// the file record's frame length. Whenever that is unavailable or NaN, or the player type
        /// matches neither case, Speed_25 is used.
        /// </summary>
        public double FrameLength
        {
            get
            {
                switch (_playerType)
                {
                    case PlayerType.SequencePlayer:
                        if (this._doc != null && this._doc.IsValid)
                        {
                            ISequence seq = _doc.GetObject(_doc.RootObjectId)?.As<ISequence>();
                            VideoFormat format = new VideoFormat();

                            if (seq != null && seq.GetVideoFormat((MTime)0.0, out format))
                                return (double)format.FrameLength;
                        }
                        return VideoFormatPresets.Speed_25;

                    case PlayerType.FilePlayer:
                        if (_file != null && !Double.IsNaN((double)_file.FrameLength))
                            return (double)_file.FrameLength;
                        return VideoFormatPresets.Speed_25;

                    default:
                        return VideoFormatPresets.Speed_25;
                }
            }
        }

        public System.Windows.Input.ICommand PlayCommand
        {
            get { return this._playCommand; }
        }

        public System.Windows.Input.ICommand PauseCommand
        {
            get { return this._pauseCommand; }
        }

        public System.Windows.Input.ICommand PreviousClipCommand
        {
            get { return this._previousClipCommand; }
        }

        public System.Windows.Input.ICommand NextClipCommand
        {
            get { return this._nextClipCommand; }
        }

        public System.Windows.Input.ICommand BackToStartCommand
        {
            get { return this._backToStartCommand; }
        }

        public System.Windows.Input.ICommand SkipToEndCommand
        {
            get { return this._skipToEndCommand; }
        }

        public System.Windows.Input.ICommand SeekCommand
        {
            get { return this._seekCommand; }
        }

        /// <summary>
        /// Changing the loop flag while playing pauses the player; Play passes the new value on the
        /// next start.
        /// </summary>
        public bool LoopState
        {
            get
            {
                return _loopState;
            }
            set
            {
                if (_loopState != value)
                {
                    _loopState = value;
                    OnPropertyChanged("LoopState");

                    if (Status == PlayerStatus.PS_Play)
                    {
                        Player.Pause();
                    }
                }
            }
        }

        /// <summary>
        /// When false, incoming frames no longer move Position. No change notification is raised.
        /// </summary>
        private bool _isModifyPositionBySample = true;
        public bool IsModifyPositionBySample
        {
            get { return _isModifyPositionBySample; }
            set
            {
                if (_isModifyPositionBySample != value)
                {
                    _isModifyPositionBySample = value;
                }
            }
        }

        public IDocument Document
        {
            get
            {
                return _doc;
            }
            set
            {
                SetDocment(value);
            }
        }

        /// <summary>
        /// Set by ExecutePlay and DoPlayCutClip, and from the player's status in
        /// Player_StatusChanged.
        /// </summary>
        public bool IsPlay
        {
            get
            {
                return _isPlay;
            }
            set
            {
                if (_isPlay != value)
                {
                    _isPlay = value;
                    OnPropertyChanged("IsPlay");
                }
            }
        }

        public bool IsMarkInSet
        {
            get { return _isMarkInSet; }
            set
            {
                if (_isMarkInSet != value)
                {
                    _isMarkInSet = value;
                    OnPropertyChanged("IsMarkInSet");
                }
            }
        }

        public bool IsMarkOutMatch
        {
            get { return _isMarkOutMatch; }
            set
            {
                if (_isMarkOutMatch != value)
                {
                    _isMarkOutMatch = value;
                    OnPropertyChanged("IsMarkOutMatch");
                }
            }
        }

        public bool IsMarkInBtnEnable
        {
            get { return _isMarkInBtnEnable; }
            set
            {
                if (_isMarkInBtnEnable != value)
                {
                    _isMarkInBtnEnable = value;
                    OnPropertyChanged("IsMarkInBtnEnable");
                }
            }
        }

        public bool IsMarkOutBtnEnable
        {
            get { return _isMarkOutBtnEnable; }
            set
            {
                if (_isMarkOutBtnEnable != value)
                {
                    _isMarkOutBtnEnable = value;
                    OnPropertyChanged("IsMarkOutBtnEnable");
                }
            }
        }

        public bool IsPickPhotoBtnEnable
        {
            // The pick button is reported enabled only while the current clip is a picture.
            // With no clip found, _curClipType stays at its uint.MaxValue start value, so the
            // button is off.
            get { return _isPickPhotoBtnEnable && _curClipType == DbAssetManager.PictureAsset;}
            set
            {
                if (_isPickPhotoBtnEnable != value)
                {
                    _isPickPhotoBtnEnable = value;
                    OnPropertyChanged("IsPickPhotoBtnEnable");
                }
            }
        }

        /// <summary>
        /// The setter swaps the list by reference and notifies only for a different instance; Add,
        /// Sort and Remove elsewhere change it in place without notification.
        /// </summary>
        public List<CutClipPos> CutClipPosList
        {
            get { return _cutClipPosList; }
            set
            {
                if (_cutClipPosList != value)
                {
                    _cutClipPosList = value;
                    OnPropertyChanged("CutClipPosList");
                }
            }
        }

        /// <summary>
        /// Setting true enables mark-in at once and queues CalBtnState on the dispatcher captured
        /// here; the thread only posts, so the recompute runs after the current dispatcher work. If
        /// that call needs a new clip lookup while IsReCreate is still set, it runs
        /// RefreshAllCutBtnState, which clears the ranges and sets IsReCreate back to false.
        /// </summary>
        public bool IsReCreate
        {
            get { return _isReCreate; }
            set
            {
                if (_isReCreate != value)
                {
                    _isReCreate = value;
                    OnPropertyChanged("IsReCreate");
                    if (_isReCreate)
                    {
                        var dispatcher = Dispatcher.CurrentDispatcher;
                        Thread t = new Thread(delegate()
                        {
                            dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate()
                            {
                                CalBtnState(_position);
                            });
                        });
                        t.Start();
                        IsMarkInBtnEnable = true;
                    }
                }
            }
        }

        public double CurClipRecIn
        {
            get { return _curClipRecIn; }
            set
            {
                if (_curClipRecIn != value)
                {
                    _curClipRecIn = value;
                    OnPropertyChanged("CurClipRecIn");
                }
            }
        }

        public double CurClipRecOut
        {
            get { return _curClipRecOut; }
            set
            {
                if (_curClipRecOut != value)
                {
                    _curClipRecOut = value;
                    OnPropertyChanged("CurClipRecOut");
                }
            }
        }

        /// <summary>
        /// Entering manual mode clears the stored ranges and playback index before the mode
        /// notifications go out.
        /// </summary>
        public CreateModeEnum CurCreateMode
        {
            get { return _curCreateMode; }
            set
            {
                if (_curCreateMode != value)
                {
                    _curCreateMode = value;
                    RefreshCutClipListAndIndex();
                    OnPropertyChanged("CurCreateMode");
                    OnPropertyChanged("IsCutBtnVis");
                }
            }
        }

        /// <summary>
        /// Mark, pick and cut-range play actions act only in manual mode.
        /// </summary>
        public bool IsCutBtnVis
        {
            get { return CurCreateMode == CreateModeEnum.MODE_MANUAL; }
        }

        /// <summary>
        /// Applied to the live player and saved under Preview/SystemVolume on each change.
        /// </summary>
        public double SystemVolume
        {
            get { return _systemVolume; }
            set
            {
                if (_systemVolume != value)
                {
                    _systemVolume = value;
                    OnPropertyChanged("SystemVolume");
                    if (Player != null)
                        Player.SetAudioVolume(_systemVolume);
                    ISettings si = PublicInterface.Get<ISettings>();
                    si?.WriteSettingDouble("Preview", "SystemVolume", _systemVolume);
                }
            }
        }

        public double Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    OnPropertyChanged("Duration");
                }
            }
        }

        public Dispatcher UIDispatcher { get; set; }

        public IPlayer Player
        {
            get { return _player; }
        }

        /// <summary>
        /// PS_None when no player exists.
        /// </summary>
        public PlayerStatus Status
        {
            get
            {
                if (_player != null)
                {
                    return _player.Status;
                }
                return PlayerStatus.PS_None;
            }
        }

        /// <summary>
        /// Restores the saved aspect; without a stored value the reader's default 0 is cast.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            ISettings si = PublicInterface.Get<ISettings>();
            if (si != null)
            {
                _aspectType = (AspectType)(si.ReadSettingInt("Preview", "Aspect", 0));
            }
        }

        #endregion

        public event DrawBorderEventHandler DrawBorderEvent;
        public event DrawMarkInIconEventHandler DrawMarkInIconEvent;

        /// <summary>
        /// Snaps the position to a frame boundary. A mark-in only records it and raises
        /// DrawMarkInIconEvent. A mark-out closes the range from the last mark-in and removes
        /// stored ranges lying inside it through MergeCutClipPos. It then adds the new range,
        /// re-sorts, and hands both to DrawBorderEvent. Returns true in every case.
        /// </summary>
        public bool AddPosToList(bool isMarkOut)
        {
            MTime loc = (MTime)_position;
            loc.Align(FrameLength);
            List<CutClipPos> list = new List<CutClipPos>();
            if (isMarkOut)
            {
                CutClipPos markOut = default(CutClipPos);
                markOut.MarkInPos = _curSetMarkIn;
                markOut.MarkOutPos = (double)loc;

                list = MergeCutClipPos(_curSetMarkIn, (double)loc);

                CutClipPosList.Add(markOut);
                CutClipPosList.Sort(Compare);

                DrawBorderEvent(markOut, list);
            }
            else
            {
                _curSetMarkIn = (double)loc;
                DrawMarkInIconEvent((double)loc);
            }
            return true;
        }

        /// <summary>
        /// Collects stored ranges lying fully inside [start, end], scanning a copy so the live list
        /// can be edited afterwards. It then removes as many entries as it found, starting at the
        /// first match's index. Ranges [1,2], [3,4], [6,9] with start 0.5 and end 5 collect the
        /// first two and remove indexes 0 and 1.
        /// </summary>
        public List<CutClipPos> MergeCutClipPos(double start, double end)
        {
            List<CutClipPos> list = new List<CutClipPos>();
            List<CutClipPos> posList = new List<CutClipPos>(CutClipPosList);
            int index = 0;
            int firstIndex = -1;
            foreach (CutClipPos pos in posList)
            {
                if (pos.MarkInPos >= start && pos.MarkOutPos <= end)
                {
                    list.Add(pos);
                    if (firstIndex == -1)
                        firstIndex = index;
                }
                index++;
            }

            if (list.Count > 0)
                CutClipPosList.RemoveRange(firstIndex, list.Count);

            return list;
        }

        /// <summary>
        /// After a mark-in only mark-out stays available; mark-in and pick stay off until the range
        /// is closed.
        /// </summary>
        public void RefreshStateWhenMarkIn()
        {
            IsMarkInSet = true;
            IsMarkOutMatch = false;
            IsMarkOutBtnEnable = true;
            IsPickPhotoBtnEnable = false;
            IsMarkInBtnEnable = false;
        }

        /// <summary>
        /// After a mark-out the range is closed, so mark-in is available again and mark-out and
        /// pick are off.
        /// </summary>
        public void RefreshStateWhenMarkOut()
        {
            IsMarkOutMatch = true;
            IsMarkInSet = false;
            IsMarkInBtnEnable = true;
            IsPickPhotoBtnEnable = false;
            IsMarkOutBtnEnable = false;
        }

        /// <summary>
        /// Acts only in manual mode. It first refreshes the cached clip bounds when none are cached
        /// or the position has left them, then sets the buttons from the stored ranges. Inside any
        /// range all three are off. With no open mark-in, mark-in is on and pick follows the clip
        /// type. With an open mark-in, mark-out is on only past the mark-in point: at mark-in 2.0,
        /// position 2.0 leaves it off and 2.04 turns it on.
        /// </summary>
        private void CalBtnState(double position)
        {
            if (CurCreateMode == CreateModeEnum.MODE_MANUAL)
            {
                if ((CurClipRecIn == 0 && CurClipRecOut == 0) || position < CurClipRecIn || position >= CurClipRecOut)
                {
                    // With IsReCreate set, the whole cut state is reset instead of looking the
                    // clip up. The lookup writes the backing fields by ref, so CurClipRecIn and
                    // CurClipRecOut raise no notifications for it.
                    if (IsReCreate)
                        RefreshAllCutBtnState();
                    else
                        GetCurClipRecInOutAndType(position, ref _curClipRecIn, ref _curClipRecOut, ref _curClipType);
                }

                bool inCutRange = false;
                bool rangeEdgeInClip = false;
                foreach (CutClipPos pos in CutClipPosList)
                {
                    // Outside a range: rangeEdgeInClip notes that a range edge falls strictly inside
                    // the current clip, so the whole photo clip can no longer be picked.
                    if (position < pos.MarkInPos || position > pos.MarkOutPos)
                    {
                        if (_curClipRecIn < pos.MarkOutPos && _curClipRecOut > pos.MarkOutPos
                            || _curClipRecIn < pos.MarkInPos && _curClipRecOut > pos.MarkInPos)
                        {
                            rangeEdgeInClip = true;
                        }
                    }
                    else if (_curClipRecIn != pos.MarkOutPos || Position != _curClipRecIn)
                    {
                        // A position on a range counts as inside it, except where the range ends
                        // exactly where the current clip starts and the position is that start.
                        inCutRange = true;
                        break;
                    }
                }

                if (inCutRange)
                {
                    IsMarkInBtnEnable = false;
                    IsMarkOutBtnEnable = false;
                    IsPickPhotoBtnEnable = false;
                    return;
                }

                if (!IsMarkInSet)
                {
                    IsMarkInBtnEnable = true;
                    // Pick is offered only on a picture clip that no stored range edge cuts into.
                    if (_curClipType == DbAssetManager.PictureAsset && !rangeEdgeInClip)
                    {
                        IsPickPhotoBtnEnable = true;
                    }
                    else
                    {
                        IsPickPhotoBtnEnable = false;
                    }
                }
                else
                {
                    if (position <= _curSetMarkIn)
                    {
                        IsMarkOutBtnEnable = false;
                    }
                    else if (position > _curSetMarkIn)
                    {
                        IsMarkOutBtnEnable = true;
                    }
                }
            }
        }

        /// <summary>
        /// Zero bounds mark the clip cache empty, forcing the next CalBtnState lookup.
        /// </summary>
        private void RefreshCurRecInOut()
        {
            CurClipRecIn = 0;
            CurClipRecOut = 0;
        }

        /// <summary>
        /// Each Do action returns at once unless its button is enabled and manual mode is on, so
        /// calls made while the button is disabled do nothing.
        /// </summary>
        public void DoMarkIn()
        {
            if (!IsMarkInBtnEnable || !IsCutBtnVis)
                return;

            if (AddPosToList(false))
            {
                RefreshStateWhenMarkIn();
            }
        }

        public void DoMarkOut()
        {
            if (!IsMarkOutBtnEnable || !IsCutBtnVis)
                return;

            if (AddPosToList(true))
            {
                RefreshStateWhenMarkOut();
            }
        }

        /// <summary>
        /// Stores the whole current clip span as one range, keeps the list sorted, and draws it
        /// with no merged ranges.
        /// </summary>
        public void DoPickPhoto()
        {
            if (!IsPickPhotoBtnEnable || !IsCutBtnVis)
                return;

            CutClipPos pos = default(CutClipPos);
            pos.MarkInPos = CurClipRecIn;
            pos.MarkOutPos = CurClipRecOut;
            CutClipPosList.Add(pos);
            CutClipPosList.Sort(Compare);

            IsPickPhotoBtnEnable = false;
            IsMarkInBtnEnable = false;

            DrawBorderEvent(pos, null);
        }

        /// <summary>
        /// Acts only while IsReCreate is set: it clears the ranges, cached bounds and playback
        /// index. It then posts the lookup of the clip at time 0 and the initial button states to
        /// the current dispatcher. IsReCreate is set back to false before that posted work runs.
        /// </summary>
        public void RefreshAllCutBtnState()
        {
            if (IsReCreate)
            {
                CutClipPosList.Clear();
                RefreshCurRecInOut();
                _curCutClipIndex = 0;
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate()
                {
                    GetCurClipRecInOutAndType(0, ref _curClipRecIn, ref _curClipRecOut, ref _curClipType);

                    IsMarkInBtnEnable = true;
                    IsMarkOutBtnEnable = false;
                    IsMarkInSet = false;
                    if (_curClipType == DbAssetManager.PictureAsset)
                    {
                        IsPickPhotoBtnEnable = true;
                    }
                });
                IsReCreate = false;
            }
        }

        /// <summary>
        /// Orders by mark-in only; List.Sort is unstable, so ranges with equal mark-in have no
        /// fixed order.
        /// </summary>
        public int Compare(CutClipPos first, CutClipPos last)
        {
            return first.MarkInPos.CompareTo(last.MarkInPos);
        }

        /// <summary>
        /// Plays the range at _curCutClipIndex: from its mark-in when the position is outside it,
        /// or from the position when it is inside and nothing is playing. Otherwise the current
        /// playback keeps running. Once the index passes the last range it pauses and resets to 0,
        /// so with two ranges the call after the second finish ends the run.
        /// </summary>
        public void DoPlayCutClip()
        {
            if (CurCreateMode != CreateModeEnum.MODE_MANUAL)
                return;

            int count = CutClipPosList.Count;
            if (count > _curCutClipIndex)
            {
                _isPlayCutClip = true;

                double inTime = CutClipPosList[_curCutClipIndex].MarkInPos;
                double outTime = CutClipPosList[_curCutClipIndex].MarkOutPos;
                if (_position < inTime || _position > outTime)
                {
                    Player.Play((MTime)inTime, (MTime)outTime);
                }
                else if (Status != PlayerStatus.PS_Play)
                {
                    Player.Play((MTime)_position, (MTime)outTime);
                }

                IsPlay = true;
            }
            else
            {
                _isPlayCutClip = false;
                Player.Pause();
                IsPlay = false;
                _curCutClipIndex = 0;
            }
        }

        public void RefreshCutClipListAndIndex()
        {
            if (CurCreateMode == CreateModeEnum.MODE_MANUAL)
            {
                CutClipPosList.Clear();
                _curCutClipIndex = 0;
            }
        }

        /// <summary>
        /// Finds the stored range whose mark-in equals newPos.Tag, so Tag must carry that range's
        /// previous mark-in. A newPos of -1/-1 deletes the range; any other value replaces it in
        /// place without re-sorting; with no match the list is unchanged. Buttons are then
        /// recomputed on the dispatcher after the current work.
        /// </summary>
        public void RefreshListWhenBorderChanged(CutClipPos newPos)
        {
            List<CutClipPos> posList = new List<CutClipPos>(CutClipPosList);
            for (int i = 0; i < posList.Count; i++)
            {
                if (posList[i].MarkInPos == newPos.Tag)
                {
                    if (newPos.MarkInPos == -1 && newPos.MarkOutPos == -1)
                    {
                        CutClipPosList.RemoveAt(i);
                        break;
                    }
                    CutClipPosList[i] = newPos;
                    break;
                }
            }
            var dispatcher = Dispatcher.CurrentDispatcher;
            Thread t = new Thread(delegate()
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate()
                {
                    CalBtnState(_position);
                });
            });
            t.Start();
        }

        /// <summary>
        /// Names the action the button would take: Pause while playing, Play otherwise.
        /// </summary>
        public string PlayPauseToolTip
        {
            get { return Status == PlayerStatus.PS_Play ? StringTranslator.GetString("ToolTip.Pause") : StringTranslator.GetString("ToolTip.Play"); }
        }

        /// <summary>
        /// Saved as an int under Preview/Aspect on each change and restored in Initialize.
        /// </summary>
        public AspectType AspectType
        {
            get
            {
                return _aspectType;
            }
            set
            {
                if (_aspectType != value)
                {
                    _aspectType = value;
                    OnPropertyChanged("AspectType");
                    ISettings si = PublicInterface.Get<ISettings>();
                    if (si != null)
                    {
                        si.WriteSettingInt("Preview", "Aspect", (int)_aspectType);
                    }
                }
            }
        }
    }
}
