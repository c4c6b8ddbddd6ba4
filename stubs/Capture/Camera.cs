// Stand-in for the native capture objects that CaptureManager keeps per connected device: Camera
// (a camera or the "Cyrofen Screen Capture" filter: its format, preview windows, run state,
// control values and effect settings) and Microphone (volume and input level). They capture
// nothing: a frame is black, and the microphone hears a full-scale input at its volume.
using System;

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
        public bool OcrDetect;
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

        /// <summary>
        /// In auto mode the device sets the value itself, so the given one is not kept.
        /// </summary>
        public void SetProperty(int index, int value, bool auto)
        {
            if (!auto)
            {
                _values[index] = value;
            }
        }

        public int GetProperty(int index)
        {
            return _values[index];
        }

        public FrameData GetFrame()
        {
            return new FrameData { Width = Width, Height = Height, Data = new byte[Width * Height * 4] };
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
