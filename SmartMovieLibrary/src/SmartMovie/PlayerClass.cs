/*
 * Wraps a native playback engine. Callers only set request flags and values through Player's
 * public methods (open a document or file, play, pause, seek, volume, size limit). A background
 * worker applies those requests every 20 ms, then reads the engine status and the current frame.
 * Each frame is copied into an NGSample, which keeps a native RGB buffer at 3 bytes per pixel and
 * a managed copy of it. The sample is scaled down to the size limit, and a rectangle may be
 * overwritten before the copy. CurSampleChanged and StatusChanged are raised on that worker
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using PelriTro;

namespace SmartMovie
{
    partial class NGSample : ISample, IDisposable
    {
        /// <summary>
        /// Native RGB buffer of _size bytes, 3 per pixel, owned by this object; every replacement
        /// frees the old block first.
        /// </summary>
        unsafe protected sbyte* _buf;
        /// <summary>
        /// Managed copy returned by GetSampleData; the first SetSample overload stores the caller's
        /// array here as is.
        /// </summary>
        protected byte[] _data;
        protected int _width;
        protected int _height;
        /// <summary>
        /// Engine frame number of the sample; Player.RefreshSample compares it to find a new frame.
        /// </summary>
        protected int _frame;
        protected int _size;
        protected bool _needSetPosition = false;

        #region constructor and disposing

        public unsafe NGSample()
        {
            _width = 0;
            _height = 0;
            _buf = null;
            _frame = 0;
            _size = 0;
        }

        #endregion

        /// <summary>
        /// Stores the caller's array and allocates a native buffer of width*height*3 bytes but
        /// copies nothing into it, so the two are unrelated until another call fills them; for 4x2
        /// that is 24 bytes.
        /// </summary>
        public unsafe void SetSample(byte[] data, int width, int height)
        {
            _width = width;
            _height = height;
            _data = data;
            _frame = 0;
            int size = height * width * 3;
            if (_buf != null)  std.impl.delete_array.delete_array__((void*)_buf);
            _buf = (sbyte*)std.impl.new_array.new_array__(size);
            _size = size;
            // Keeps this object reachable until the native buffer work above has finished.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reads the engine frame, scales it to maxSize, overwrites the extra rectangle, then fills
        /// _data; because the rectangle is applied after scaling, its coordinates are taken against
        /// the scaled width and height.
        /// </summary>
        public unsafe void SetSample(SampleObjectHandle* piRS, PlayerAdditionContentParameter pacp, int maxSize)
        {
            ReadSample(piRS);
            ResizeBuf(maxSize, false);
            if (pacp != null)
            {
                // The rectangle is applied only when it is set and names exactly this frame
                // number.
                if (pacp.AdditionRect != Rect.Empty && _frame == pacp.Frame)
                {
                    std.impl.memset_rect_rgb((byte*)_buf, _width, _height, 3, pacp.AdditionRect.Left, pacp.AdditionRect.Top, pacp.AdditionRect.Width, pacp.AdditionRect.Height);
                }
            }
            IntPtr ptr = new IntPtr(_buf);
            // ReadSample or ResizeBuf has already sized _data to exactly width*height*3, so this
            // copy fits.
            Marshal.Copy(ptr, _data, 0, _width * _height * 3);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Reads the native sample into the buffer, growing the buffer and the managed copy to
        /// its size.
        /// </summary>
        unsafe private void ReadSample(SampleObjectHandle* piRS)
        {
            EngineSample sample = piRS->Object;
            _width = sample.Width;
            _height = sample.Height;
            _frame = sample.Frame;
            int size = _width * _height * 3;
            // The native block is reused when the frame size is unchanged and reallocated only
            // when it differs.
            if (_buf == null || _size != size)
            {
                if (_buf != null) std.impl.delete_array.delete_array__((void*)_buf);
                _buf = (sbyte*)std.impl.new_array.new_array__(size);
                _size = size;
            }
            if (_data == null || _data.Length != size)
            {
                _data = new byte[size];
            }
            // sample.Rgb must hold at least width*height*3 bytes for this copy.
            Marshal.Copy(sample.Rgb, 0, new IntPtr(_buf), size);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Scales the frame down, taking the nearest pixel, so that neither side is over maxSize
        /// (0 sets no limit). True when the frame was scaled or reNew asks for a new managed copy.
        /// </summary>
        unsafe private bool ResizeBuf(int maxSize, bool reNew)
        {
            // Example: 1920x1080 with maxSize 960 gives larger 1920, width 1920*960/1920 = 960,
            // height 1080*960/1920 = 540.
            int larger = Math.Max(_width, _height);
            if (maxSize <= 0 || larger <= maxSize)
            {
                // With no scaling, reNew only swaps in a fresh array of the same size; the return
                // value tells the caller whether to copy into _data.
                if (reNew) _data = new byte[_width * _height * 3];
                return reNew;
            }
            // Math.Max(1, ...) keeps a very thin frame at least one pixel wide or high.
            int width = Math.Max(1, _width * maxSize / larger);
            int height = Math.Max(1, _height * maxSize / larger);
            sbyte* buf = (sbyte*)std.impl.new_array.new_array__(width * height * 3);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width * 3; x++)
                {
                    // Source row is y*_height/height, source pixel (x/3)*_width/width, channel
                    // x%3; halving 1920 to 960, x = 3 reads source pixel 2, byte offset 6 in the
                    // row.
                    buf[(y * width * 3) + x] = _buf[((y * _height / height) * _width * 3) + ((x / 3) * _width / width * 3) + (x % 3)];
                }
            }
            std.impl.delete_array.delete_array__((void*)_buf);
            _buf = buf;
            _width = width;
            _height = height;
            _size = width * height * 3;
            // A new array is made because the size changed; an array handed out earlier by
            // GetSampleData keeps its old contents.
            _data = new byte[_size];
            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Without reNew, _data is refreshed only when the frame was actually scaled.
        /// </summary>
        public void Resize(int maxSize)
        {
            Resize(maxSize, false);
        }

        public unsafe void Resize(int maxSize, [MarshalAs(UnmanagedType.U1)] bool reNew)
        {
            // When nothing was scaled and no new array was asked for, _data is left as it is.
            if (!ResizeBuf(maxSize, reNew)) return;
            IntPtr ptr = new IntPtr(_buf);
            Marshal.Copy(ptr, _data, 0, _width * _height * 3);
        }

        public void SetNeedSetPosition([MarshalAs(UnmanagedType.U1)] bool needSetPosition)
        {
            _needSetPosition = needSetPosition;
        }

        /// <summary>
        /// Frees both buffers but keeps width, height and frame, so the getters still report the
        /// last frame.
        /// </summary>
        public unsafe void Release()
        {
            if (_buf != null) std.impl.delete_array.delete_array__((void*)_buf);
            _buf = null;
            _data = null;
            _size = 0;
            GC.KeepAlive(this);
        }

        public virtual byte[] GetSampleData() { return _data; }
        public virtual int Width { get { return _width; } }
        public virtual int Height { get { return _height; } }
        public virtual int Frame { get { return _frame; } }
        /// <summary>
        /// True when the sample was reached by playback; Player.Seek clears it on the current
        /// sample.
        /// </summary>
        public virtual bool NeedSetPosition { [return:MarshalAs(UnmanagedType.U1)] get {  return _needSetPosition; } }

        unsafe private void DestroySample()
        {
            FinalizeSample();
        }

        unsafe private void FinalizeSample()
        {
            if (_buf != null) std.impl.delete_array.delete_array__((void*)_buf);
            _buf = null;
        }

        /// <summary>
        /// Both branches end in FinalizeSample, which frees the native buffer; _data is left
        /// untouched.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroySample();
            } else {
                FinalizeSample();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

    // Represents an audio-video player.
    internal partial class Player : IPlayer, IDisposable
    {
        public virtual event EventHandler<EventArgs> CurSampleChanged
        {
            // Synchronized accessors lock the instance, so concurrent subscribe and unsubscribe
            // calls cannot lose a delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _CurSampleChanged = (EventHandler<EventArgs>)Delegate.Combine(_CurSampleChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _CurSampleChanged = (EventHandler<EventArgs>)Delegate.Remove(_CurSampleChanged, value);
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_CurSampleChanged(object sender, System.EventArgs e)
        {
            // Reading the field into a local means a concurrent remove between the null test and
            // the call cannot leave a null to invoke.
            EventHandler<EventArgs> handler = _CurSampleChanged;
            if (handler != null)
                handler(sender, e);
        }

        public virtual event EventHandler<EventArgs> StatusChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _StatusChanged = (EventHandler<EventArgs>)Delegate.Combine(_StatusChanged, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _StatusChanged = (EventHandler<EventArgs>)Delegate.Remove(_StatusChanged, value);
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual void raise_StatusChanged(object sender, System.EventArgs e)
        {
            EventHandler<EventArgs> handler = _StatusChanged;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Runs on the worker; asks the engine for its status and raises StatusChanged only when
        /// the converted status differs from the stored one.
        /// </summary>
        unsafe private void RefreshStatus()
        {
            PlayerStatus status = ConvertTypes.ConvertPlayerType(sip.play.PlayeeBasic.GetStatus_(_playee));
            if (_status != status)
            {
                // In loop mode, a change from playing to finished rewinds to zero and plays again.
                // The early return leaves _status at playing, so no StatusChanged is raised for
                // the wrap.
                if (_loopPlay && (status == PlayerStatus.PS_Finish) && (_status == PlayerStatus.PS_Play))
                {
                    sip.play.PlayeeBasic.SetCurPos_(_playee, (MTime)0.0);
                    sip.play.PlayeeBasic.Play_(_playee);
                    GC.KeepAlive(this);
                    return;
                }
                    
                _status = status;
                raise_StatusChanged(this, new EventArgs());
            }
            GC.KeepAlive(this);
        }
        private EventHandler<EventArgs> _CurSampleChanged;
        private EventHandler<EventArgs> _StatusChanged;
        /// <summary>
        /// Set by OpenPlayee and OnDocumentChanged to make RefreshSample rebuild the sample even
        /// when the frame number is unchanged.
        /// </summary>
        protected bool _docChanged = false;
        /// <summary>
        /// Ask the worker to reopen the playee on its next tick; _newFile takes precedence over
        /// _newDoc.
        /// </summary>
        protected bool _newDoc = false;
        protected bool _newFile = false;
        protected bool _needSeek = false;
        protected bool _needPlay = false;
        protected bool _loopPlay = false;
        protected bool _isPlayCutClip = false;
        protected bool _needPause = false;
        protected bool _needSeekToStart = false;
        /// <summary>
        /// Set by the range overload of Play so the worker seeks to _playStartPos and sets
        /// _playEndPos.
        /// </summary>
        protected bool _needSeekToStartPlayPos = false;
        protected bool _needSetVolume = false;
        protected MTime _needSeekPos;
        protected MTime _playStartPos;
        protected MTime _playEndPos;
        /// <summary>
        /// Capped at 1920x1080 by SetMaxWidthHeight; passed to the engine on open and used as the
        /// scaling limit.
        /// </summary>
        protected double _maxWidth = 0.0;
        protected double _maxHeight = 0.0;
        protected double _volumeValue;
        bool _isFilePlayer = false;
        IDocument _doc = null;
        NGSample _curSample = null;
        /// <summary>
        /// Signalled by Release and FinalizePlayer to end the worker loop.
        /// </summary>
        ManualResetEvent _closeEvent = new ManualResetEvent(false);
        Thread _refreshThread = null;
        uint _docID = 0xFFFFFFFF;
        string _filePath = null;
        unsafe private Playee* _playee = null;
        PlayerStatus _status = PlayerStatus.PS_None;
        private PlayerAdditionContentParameter _pacp;

        private void DestroyPlayer()
        {
            FinalizePlayer();
        }

        public Player()
        {
            // The worker starts with the object and is a background thread, so it does not keep
            // the process alive.
            _refreshThread = new Thread(RefreshThreadProc);
            _refreshThread.Name = "Player";
            _refreshThread.IsBackground = true;
            _refreshThread.Start();
        }

        public virtual PlayerStatus Status
        {
            get { return _status; }
        }

        /// <summary>
        /// The document changed, so the worker shows the current frame again.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            _docChanged = true;
        }

        /// <summary>
        /// Every 20 ms until Release: opens the document or file asked for, acts on the requests
        /// (volume, seek, pause, play of the whole or of a range), then refreshes the status and,
        /// when the frame or the document changed, the current sample.
        /// </summary>
        unsafe private void RefreshThreadProc()
        {
            // WaitOne(20) returns true once _closeEvent is set and otherwise times out, giving a
            // tick about every 20 ms.
            while (!_closeEvent.WaitOne(20))
            {
                if (_newDoc || _newFile)
                {
                    OpenPlayee();
                }
                // Until a playee opens, requests stay pending and no status or sample is read.
                if (_playee == null)
                {
                    continue;
                }
                // Each tick applies volume, then seek, then pause, then play, clearing each flag
                // before acting so a request runs once.
                if (_needSetVolume)
                {
                    _needSetVolume = false;
                    sip.play.PlayeeBasic.SetVolume_(_playee, _volumeValue);
                }
                if (_needSeek)
                {
                    _needSeek = false;
                    sip.play.PlayeeBasic.SetCurPos_(_playee, _needSeekPos);
                }
                if (_needPause)
                {
                    _needPause = false;
                    sip.play.PlayeeBasic.Pause_(_playee);
                }
                if (_needPlay)
                {
                    _needPlay = false;
                    // A range play seeks to its start and sets its end; any other play clears the
                    // end position so the whole item plays.
                    if (_needSeekToStartPlayPos)
                    {
                        _needSeekToStartPlayPos = false;
                        sip.play.PlayeeBasic.SetCurPos_(_playee, _playStartPos);
                        sip.play.PlayeeBasic.SetEndPos_(_playee, _playEndPos);
                    }
                    else
                    {
                        _isPlayCutClip = false;
                        sip.play.PlayeeBasic.SetEndPos_(_playee, MTime.Unassigned);
                    }
                    if (_needSeekToStart)
                    {
                        _needSeekToStart = false;
                        sip.play.PlayeeBasic.SetCurPos_(_playee, (MTime)0.0);
                    }
                    sip.play.PlayeeBasic.Play_(_playee);
                }
                // The status is taken before RefreshStatus, so the sample read in the tick where
                // playback just stopped still counts as played.
                bool playing = _status == PlayerStatus.PS_Play;
                RefreshStatus();
                RefreshSample(playing || _status == PlayerStatus.PS_Play);
            }
            // After the loop ends, the playee is closed, a last status change may be raised, and
            // the engine objects are freed.
            if (_playee != null)
            {
                sip.play.PlayeeBasic.Close_(_playee);
                RefreshStatus();
                ReleasePlayee();
            }
        }

        unsafe private void ReleasePlayee()
        {
            Module1.ReleasePlayeeObject((PlayeeObjectHandle*)_playee);
            Module1.delete(_playee, 8UL);
            _playee = null;
        }

        /// <summary>
        /// Closes the playee open now and opens the file, or else the document, asked for at the
        /// largest size set; the document's changes then reach OnDocumentChanged. Once the engine
        /// is shutting down there is no document to open.
        /// </summary>
        unsafe private void OpenPlayee()
        {
            if (_playee != null)
            {
                sip.play.PlayeeBasic.Close_(_playee);
                ReleasePlayee();
            }
            if (_doc != null)
            {
                _doc.Changed -= OnDocumentChanged;
                _doc = null;
            }
            // A file request wins if both flags are set; _docChanged forces the first sample after
            // opening to be read.
            _isFilePlayer = _newFile;
            _newFile = false;
            _newDoc = false;
            _docChanged = true;
            if (_isFilePlayer)
            {
                // Files open directly from the path, with no document to subscribe to.
                _playee = sip.play.PlayeeBasic.OpenFile_(_filePath, (int)_maxWidth, (int)_maxHeight);
                return;
            }
            DocumentManager manager = DocumentManager.Instance();
            // A missing manager or handle leaves _doc and _playee null, and the worker idles until
            // the next open request.
            DocumentHandle document = manager == null ? null : manager.GetDocumentObject(_docID);
            _doc = document == null ? null : manager.GetDocument(_docID);
            if (_doc != null)
            {
                _playee = sip.play.PlayeeBasic.Open_(Module1.ResolveNgDocument(document.Obj()), (int)_maxWidth, (int)_maxHeight);
                _doc.Changed += OnDocumentChanged;
            }
        }

        /// <summary>
        /// A sample played to, up to the one where playing stopped, asks for the position to
        /// follow it; a sample shown after a seek or an edit while not playing does not.
        /// </summary>
        unsafe private void RefreshSample(bool played)
        {
            // A temporary handle is allocated each tick and freed at the end of this method.
            SampleObjectHandle* sample = Module1.NewHandle<SampleObjectHandle>();
            sip.play.PlayeeBasic.GetSample_(_playee, sample);
            // The sample is rebuilt when there is none yet, the document changed, or the engine
            // moved to another frame.
            if (_curSample == null || _docChanged || sample->Object.Frame != _curSample.Frame)
            {
                _docChanged = false;
                // The same NGSample is reused, so any holder of the earlier reference sees it
                // change in place.
                NGSample current = _curSample ?? new NGSample();
                // The larger of the two limits bounds the larger frame side; a 1280x720 limit
                // becomes 1280.
                current.SetSample(sample, _pacp, (int)Math.Max(_maxWidth, _maxHeight));
                current.SetNeedSetPosition(played);
                _curSample = current;
                raise_CurSampleChanged(this, EventArgs.Empty);
            }
            Module1.ResetSampleObject(sample);
            Module1.delete(sample, 8UL);
        }

        /// <summary>
        /// Sets flags for the worker's next tick and cancels any pending seek or pause; returns
        /// true without checking anything.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Play(MTime startPos, MTime endPos)
        {
            _needPlay = true;
            _isPlayCutClip = true;
            _needSeekToStartPlayPos = true;
            _playStartPos = startPos;
            _playEndPos = endPos;
            _needSeek = false;
            _needPause = false;
            return true;
        }

        /// <summary>
        /// Plays the whole item, optionally looping and optionally from zero; RefreshStatus
        /// performs the loop rewind.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Play([MarshalAs(UnmanagedType.U1)] bool loopPlay, [MarshalAs(UnmanagedType.U1)] bool needSeekToStart)
        {
            _needPlay = true;
            _loopPlay = loopPlay;
            _needSeekToStart = needSeekToStart;
            _needSeek = false;
            _needPause = false;
            return true;
        }

        /// <summary>
        /// Also cancels loop mode and any pending play or seek.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Pause()
        {
            _needPause = true;
            _loopPlay = false;
            _needPlay = false;
            _needSeek = false;
            return true;
        }

        /// <summary>
        /// Marks the current sample as not played, so the seek does not report it as a playback
        /// position.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Seek(MTime pos)
        {
            _needSeek = true;
            _loopPlay = false;
            _needSeekPos = pos;
            if (this._curSample != null)
            {
                this._curSample.SetNeedSetPosition(false);
            }
            _needPlay = false;
            _needPause = false;
            return true;
        }

        /// <summary>
        /// The playee itself stays open; it is only closed by the next open or when the worker
        /// ends.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Close()
        {
            _newDoc = false;
            _newFile = false;
            _needSeek = false;
            if (_doc != null)
            {
                _doc.Changed -= OnDocumentChanged;
                _doc = null;
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Release()
        {
            this.Close();
            _closeEvent.Set();
            return true;
        }

        /// <summary>
        /// Requests a reopen even for the same id, unlike SetFile, which reopens only for a new
        /// path.
        /// </summary>
        public virtual void SetDocument(uint docID)
        {
            _docID = docID;
            _newDoc = true;
            _filePath = null;
        }

        public virtual void SetFile(string filePath)
        {
            if (_filePath != filePath)
            {
                _filePath = filePath;
                _newFile = true;
            }
        }

        unsafe private void FinalizePlayer()
        {
            Close();
            _closeEvent.Set();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SetAudioVolume(double volume)
        {
            _needSetVolume = true;
            _volumeValue = volume;
            return true;
        }

        public virtual ISample GetCurSample()
        {
            return _curSample;
        }

        /// <summary>
        /// A change reopens a document playee at the new size; a file playee keeps its size until
        /// the next SetFile.
        /// </summary>
        public virtual void SetMaxWidthHeight(double width, double height)
        {
            width = Math.Min(1920, width);
            height = Math.Min(1080, height);
            if (_maxWidth != width || _maxHeight != height)
            {
                _maxWidth = width;
                _maxHeight = height;
                if (!_isFilePlayer) _newDoc = true;
            }
        }

        /// <summary>
        /// Stored only; the worker uses it for the next frame it reads.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool SetAdditionContent(PlayerAdditionContentParameter pacp)
        {
            _pacp = pacp;
            return true;
        }

        /// <summary>
        /// Both branches close and signal the worker to stop.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyPlayer();
            } else {
                FinalizePlayer();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // GC.SuppressFinalize keeps the finalizer from running again for an object already
            // disposed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
