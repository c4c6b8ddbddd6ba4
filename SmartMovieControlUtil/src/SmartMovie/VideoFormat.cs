using System;

namespace SmartMovie
{
    /// <summary>
    /// The frame size, pixel aspect, frame length and scan of a video. Two formats are equal when
    /// every field matches; EqualsIgnoreBitrate leaves the bitrate out.
    /// </summary>
    [Serializable]
    public class VideoFormat
    {
        public int? PixelX { get; set; }
        public int? PixelY { get; set; }
        public double? PixelAspect { get; set; }
        public MTime FrameLength { get; set; }
        public InterlacedType InterlacedType { get; set; }
        public StereoscopicType StereoscopicType { get; set; }
        public int? Bitrate { get; set; }

        public bool EqualsIgnoreBitrate(VideoFormat other)
        {
            return !ReferenceEquals(other, null)
                && PixelX == other.PixelX
                && PixelY == other.PixelY
                && PixelAspect == other.PixelAspect
                && FrameLength == other.FrameLength
                && InterlacedType == other.InterlacedType
                && StereoscopicType == other.StereoscopicType;
        }

        public override bool Equals(object obj)
        {
            VideoFormat other = obj as VideoFormat;
            return EqualsIgnoreBitrate(other) && Bitrate == other.Bitrate;
        }

        public override int GetHashCode()
        {
            return (PixelX ?? 0) ^ ((PixelY ?? 0) << 16);
        }

        public static bool operator ==(VideoFormat a, VideoFormat b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(VideoFormat a, VideoFormat b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// The audio of a new sequence.
    /// </summary>
    [Serializable]
    public class AudioFormat
    {
        public int Channels { get; set; }
        public int SampleRate { get; set; }
    }

    public enum AspectType
    {
        WideScreen,
        Standard,
        NineToSixteen,
    }

    public enum CreateModeEnum
    {
        MODE_FULL_LENGTH,
        MODE_CUSTOM,
        /// <summary>
        /// The ranges of the movie are marked by hand in the preview (its cut mode).
        /// </summary>
        MODE_MANUAL,
    }
}
