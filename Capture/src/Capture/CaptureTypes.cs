/*
 * Shared enums, delegates and small data classes of the capture code; the device code reads
 * DeviceType, DeviceStatus and SourceType when it lists devices and PropertyID when it sets or
 * gets properties.
 */
namespace Capture
{
    public enum OCRStatus
    {
        Canceled,
        Failed
    }

    public enum DeviceType
    {
        /// <summary>
        /// Video covers both cameras and screen-capture entries; Audio covers microphones.
        /// </summary>
        Video,
        Audio
    }

    public enum DeviceStatus
    {
        Normal,
        Removed
    }

    public enum SourceType
    {
        None,
        Camera,
        Microphone,
        Screen
    }

    /// <summary>
    /// Device properties. CaptureManager maps each to its native index in _InitPropertyMap.
    /// </summary>
    public enum PropertyID
    {
        Brightness,
        Contrast,
        Hue,
        Saturation,
        Sharpness,
        Gamma,
        WhiteBalance,
        BacklightCompensation,
        Gain,
        AntiFlicker,
        Useless_VideoProcAmp,
        Pan,
        Tilt,
        Roll,
        Zoom,
        Exposure,
        Iris,
        Focus,
        Useless_CameraControl,
        /// <summary>
        /// Volume is the only key a microphone answers; the other keys go to cameras.
        /// </summary>
        Volume,
        CaptureWindow,
        Resolution,
        FrameRate,
        Bitrate,
        MouseClickEnable,
        CaptureRect,
        Latency,
        Codec,
        ShowKeyboardClick
    }

    public delegate void ErrorOccuredEventHandle(int errcode);
    public delegate void AudioEndPointChangeEventHandle(int stateMask);
    public delegate void OcrFinishedEventHandle(OcrInfo info);
    public delegate void DeviceChangedEventHandle(DeviceInfo device);

    /// <summary>
    /// A capture area in screen pixels.
    /// </summary>
    public class CaptureRect
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public void Reset()
        {
            X = 0;
            Y = 0;
            Width = 0;
            Height = 0;
        }
        /// <summary>
        /// A null rect leaves this one unchanged.
        /// </summary>
        public void Copy(CaptureRect rect)
        {
            if (null != rect)
            {
                this.X = rect.X;
                this.Y = rect.Y;
                this.Width = rect.Width;
                this.Height = rect.Height;
            }
        }
        /// <summary>
        /// Compares all four fields; as an overload rather than an override of object.Equals, it is
        /// not used by == or by collections that call Equals(object).
        /// </summary>
        public bool Equals(CaptureRect rect)
        {
            return (X == rect.X && Y == rect.Y && Width == rect.Width && Height == rect.Height);
        }
    }

    /// <summary>
    /// One frame as 32-bit pixels, Width * Height * 4 bytes.
    /// </summary>
    public class FrameData
    {
        public int Width;
        public int Height;
        public byte[] Data;
    }
}
