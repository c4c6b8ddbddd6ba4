using System;

namespace SmartMovie
{
    public enum ExportVideoType
    {
        _H264,
        _HEVC,
    }

    public enum ExportAudioType
    {
        _AAC,
    }

    public enum ExportContainerType
    {
        _MP4,
    }

    public class ExportVideoSetting
    {
        public ExportVideoType VideoType { get; set; }
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public double FrameRate { get; set; }
        public int AspectWidth { get; set; }
        public int AspectHeight { get; set; }
        /// <summary>
        /// Bits per second.
        /// </summary>
        public int Bitrate { get; set; }
    }

    public class ExportAudioSetting
    {
        public ExportAudioType AudioType { get; set; }
        public int Bitrate { get; set; }
        public int Channels { get; set; }
        public int SampleRate { get; set; }
    }

    /// <summary>
    /// What a movie export writes: the document, the output file and its video, audio and
    /// container.
    /// </summary>
    public class ExportSetting
    {
        public ExportSetting()
        {
            VideoSetting = new ExportVideoSetting();
            AudioSetting = new ExportAudioSetting();
        }

        public ExportVideoSetting VideoSetting { get; private set; }
        public ExportAudioSetting AudioSetting { get; private set; }
        public ExportContainerType ContainerType { get; set; }
        public string FilePath { get; set; }
        public uint DocID { get; set; }
    }

    public enum ExportStatus
    {
        STATUS_INIT,
        STATUS_EXPORTING,
        STATUS_DONE,
        STATUS_STOPPED,
    }

    /// <summary>
    /// The state of a running export; Progress goes from 0 to 100.
    /// </summary>
    public class ExportingInfo
    {
        public ExportStatus Status { get; set; }
        public double Progress { get; set; }
    }
}
