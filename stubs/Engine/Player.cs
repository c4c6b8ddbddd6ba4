// Stands in for the native player behind part 007's Player (sip::play::PlayeeBasic and the
// playee it drives): a clock that moves the position while playing, from the play start at one
// second per second, up to the end of the document's sequence (PLAYER_PLAY_FINISH) or of the range
// given by SetEndPos_ (back to PLAYER_READY). A sample is a black RGB frame of the playee's size,
// numbered by the frame at the position. A file is as long, and its frames as long, as its record in
// the published asset database says (zero, and 25 fps, when it has none). Nothing is decoded.
using System;
using SmartMovie;
using SmartPlayer;

internal class EngineSample
{
    internal readonly int Width;
    internal readonly int Height;
    internal readonly int Frame;
    internal readonly byte[] Rgb;

    internal EngineSample(int width, int height, int frame, byte[] rgb)
    {
        Width = width;
        Height = height;
        Frame = frame;
        Rgb = rgb;
    }
}

internal class EnginePlayee
{
    private readonly EngineDocument _document;
    private readonly double _fileDuration;
    private EPlayerStatus _status = EPlayerStatus.PLAYER_READY;
    private double _position;
    private double _startPosition;
    private DateTime _startTime;
    private double _endPosition = double.NaN;
    internal readonly int Width;
    internal readonly int Height;
    internal readonly double FrameLength;
    internal double Volume = 1.0;
    private byte[] _blank;

    internal EnginePlayee(EngineDocument document, string filePath, int width, int height)
    {
        _document = document;
        VideoFormat format = document != null ? document.Sequence.GetVideoFormat() : VideoFormatPresets.Presets[0].VideoFormat;
        Width = width > 0 ? width : format.PixelX ?? 0;
        Height = height > 0 ? height : format.PixelY ?? 0;
        // A file's frames are counted at its record's frame length, as the preview counts them
        // (25 fps when the record gives none).
        FrameLength = document != null ? (double)format.FrameLength : VideoFormatPresets.Speed_25;
        IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
        uint recordId;
        if (filePath != null && query != null && query.FindRecord(new DbFileRecordKeyPattern { FullPath = filePath }, out recordId))
        {
            DbFileRecord record = query.GetDbObject(recordId) as DbFileRecord;
            _fileDuration = record?.Duration ?? 0.0;
            if (record != null && record.FrameLength.IsAssigned)
            {
                FrameLength = record.FrameLength;
            }
        }
    }

    private double Duration => _document != null ? _document.Sequence.GetDuration() : _fileDuration;

    internal EPlayerStatus Status
    {
        get
        {
            lock (this)
            {
                Update();
                return _status;
            }
        }
    }

    internal double Position
    {
        get
        {
            lock (this)
            {
                Update();
                return _position;
            }
        }
        set
        {
            lock (this)
            {
                Update();
                _position = Math.Max(0.0, Math.Min(value, Duration));
                _startPosition = _position;
                _startTime = DateTime.UtcNow;
                if (_status == EPlayerStatus.PLAYER_PLAY_FINISH)
                {
                    _status = EPlayerStatus.PLAYER_READY;
                }
            }
        }
    }

    internal void Play()
    {
        lock (this)
        {
            Update();
            if (_status != EPlayerStatus.PLAYER_PLAYING && _status != EPlayerStatus.PLAYER_CLOSED)
            {
                _startPosition = _position;
                _startTime = DateTime.UtcNow;
                _status = EPlayerStatus.PLAYER_PLAYING;
            }
        }
    }

    internal void Pause()
    {
        lock (this)
        {
            Update();
            if (_status == EPlayerStatus.PLAYER_PLAYING)
            {
                _status = EPlayerStatus.PLAYER_PAUSED;
            }
        }
    }

    /// <summary>Playing stops at this position; NaN plays to the end.</summary>
    internal void SetEndPosition(double end)
    {
        lock (this)
        {
            _endPosition = end;
        }
    }

    internal void Close()
    {
        lock (this)
        {
            _status = EPlayerStatus.PLAYER_CLOSED;
        }
    }

    internal EngineSample Render()
    {
        _blank = _blank ?? new byte[Width * Height * 3];
        return new EngineSample(Width, Height, FrameLength > 0 ? (int)(Position / FrameLength) : 0, _blank);
    }

    private void Update()
    {
        if (_status != EPlayerStatus.PLAYER_PLAYING)
        {
            return;
        }
        double end = double.IsNaN(_endPosition) ? Duration : Math.Min(_endPosition, Duration);
        _position = _startPosition + (DateTime.UtcNow - _startTime).TotalSeconds;
        if (_position >= end)
        {
            _position = end;
            _status = double.IsNaN(_endPosition) ? EPlayerStatus.PLAYER_PLAY_FINISH : EPlayerStatus.PLAYER_READY;
            _endPosition = double.NaN;
        }
    }
}

namespace sip.play
{
    internal static unsafe class PlayeeBasic
    {
        /// <summary>A playee of the document at the size (0 takes the sequence's frame size).</summary>
        internal static Playee* Open_(CNGDocument* document, int width, int height) => New(new EnginePlayee(document->Object, null, width, height));

        internal static Playee* OpenFile_(string filePath, int width, int height) => New(new EnginePlayee(null, filePath, width, height));

        private static Playee* New(EnginePlayee playee)
        {
            Playee* p = Module1.NewHandle<Playee>();
            Module1.Set(p, playee);
            return p;
        }

        internal static EPlayerStatus GetStatus_(Playee* p) => p->Object.Status;

        internal static void SetCurPos_(Playee* p, MTime position) => p->Object.Position = position;

        internal static void SetEndPos_(Playee* p, MTime position) => p->Object.SetEndPosition(position);

        internal static void Play_(Playee* p) => p->Object.Play();

        internal static void Pause_(Playee* p) => p->Object.Pause();

        internal static void SetVolume_(Playee* p, double volume) => p->Object.Volume = volume;

        internal static void GetSample_(Playee* p, SampleObjectHandle* sample) => Module1.Set(sample, p->Object.Render());

        /// <summary>Closes the playee; releasing the handle is the player slot's.</summary>
        internal static void Close_(Playee* p) => p->Object.Close();
    }
}
