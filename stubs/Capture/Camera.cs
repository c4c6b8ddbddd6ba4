// Stand-in for the native capture objects that CaptureManager keeps per connected device: Camera
// (a camera or the "Cyrofen Screen Capture" filter: its format, preview windows, run state,
// control values and effect settings), its text detection (OcrDetector) and Microphone (volume and
// input level). They capture nothing: a frame is black, and the microphone hears a full-scale
// input at its volume.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Capture
{
    internal unsafe struct Camera
    {
        public int Width;
        public int Height;
        public double FrameRate;
        public int Codec;
        public int Previews;
        public bool Running;
        public bool Paused;
        public bool Mirrored;
        public bool Sticker;
        public int VideoLatency;
        public int AudioLatency;
        public int BigEye;
        public int ThinFace;
        public int SkinBeautify;
        public int Brightness;
        public int SkinTone;
        fixed int _values[31];

        /// <summary>The native indices (CaptureManager's property map) of the format's parts.</summary>
        const int ResolutionIndex = 22;
        const int FrameRateIndex = 23;
        const int CodecIndex = 28;

        /// <summary>
        /// In auto mode the device sets the value itself, so the given one is not kept. Resolution,
        /// frame rate and codec are the format itself; a resolution is given as EnumerateResolution
        /// lists it ("640x480").
        /// </summary>
        public void SetProperty(int index, object value, bool auto)
        {
            if (!auto)
            {
                switch (index)
                {
                    case ResolutionIndex:
                        var size = value.ToString().Split('x');
                        Width = int.Parse(size[0]);
                        Height = int.Parse(size[1]);
                        break;
                    case FrameRateIndex:
                        FrameRate = Convert.ToDouble(value);
                        break;
                    case CodecIndex:
                        Codec = Convert.ToInt32(value);
                        break;
                    default:
                        _values[index] = Convert.ToInt32(value);
                        break;
                }
            }
        }

        public object GetProperty(int index)
        {
            switch (index)
            {
                case ResolutionIndex:
                    return Width + "x" + Height;
                case FrameRateIndex:
                    return FrameRate;
                case CodecIndex:
                    return Codec;
                default:
                    return _values[index];
            }
        }

        public FrameData GetFrame()
        {
            return new FrameData { Width = Width, Height = Height, Data = new byte[Width * Height * 4] };
        }
    }

    /// <summary>
    /// Text detection on one camera while it is on: every Interval ms a pass takes the camera's
    /// frame and reports through CaptureManager.OnOcrFinished its time (ms since detection began)
    /// and latency (ms from taking the frame to the result). A black frame holds no text, so every
    /// pass has failed. Switching detection off reports a canceled one, after the last pass.
    /// </summary>
    internal sealed unsafe class OcrDetector
    {
        const int Interval = 100;
        static readonly Dictionary<IntPtr, OcrDetector> _detectors = new Dictionary<IntPtr, OcrDetector>();
        readonly Camera* _camera;
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly Timer _timer;
        bool _on = true;

        OcrDetector(Camera* camera)
        {
            _camera = camera;
            _timer = new Timer(Pass, null, 0, Interval);
        }

        /// <summary>
        /// Switching on a camera that detects, or off one that doesn't, changes nothing.
        /// </summary>
        public static void Switch(Camera* camera, bool detect)
        {
            OcrDetector detector;
            lock (_detectors)
            {
                if (_detectors.TryGetValue((IntPtr)camera, out detector) == detect)
                {
                    return;
                }
                if (detect)
                {
                    _detectors[(IntPtr)camera] = new OcrDetector(camera);
                    return;
                }
                _detectors.Remove((IntPtr)camera);
            }
            detector.Stop();
        }

        void Pass(object state)
        {
            lock (this)
            {
                if (_on)
                {
                    double time = _clock.Elapsed.TotalMilliseconds;
                    _camera->GetFrame();
                    CaptureManager.OnOcrFinished(new OcrInfo(time, _clock.Elapsed.TotalMilliseconds - time));
                }
            }
        }

        void Stop()
        {
            lock (this)
            {
                _on = false;
            }
            _timer.Dispose();
            CaptureManager.OnOcrFinished(new OcrInfo());
        }
    }

    internal unsafe struct Microphone
    {
        public int Volume;

        /// <summary>Level in dB of the full-scale input at the set volume.</summary>
        public int Level { get { return Volume > 0 ? (int)(20 * Math.Log10(Volume / 100.0)) : -96; } }

        public static Microphone* Open()
        {
            var microphone = Module1.Alloc<Microphone>();
            microphone->Volume = 100;
            return microphone;
        }
    }
}
