namespace SmartMovie
{
    /// <summary>
    /// Names give width x height; the last three are the portrait forms of the first three.
    /// </summary>
    public enum _movieResolution
    {
        _HD1280x720,
        _FHD1920x1080,
        _4K3840x2160,
        _HD720x1280,
        _FHD1080x1920,
        _4K2160x3840,
    }

    public enum _movieFrameRate
    {
        _24fps,
        _25fps,
        /// <summary>
        /// 29.97 and 59.94 are the NTSC fractional rates.
        /// </summary>
        _29_97fps,
        _50fps,
        _59_94fps,
    }

    public enum _movieQuality
    {
        _High,
        _Medium,
        _Low,
    }
}
