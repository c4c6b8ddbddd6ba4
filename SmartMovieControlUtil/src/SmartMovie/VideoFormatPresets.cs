/*
 * Builds a shared static list of named video format presets and classifies VideoFormat values
 * against that list and against fixed pixel-aspect and frame-size rules. The static constructor
 * fills Presets through FillVideoFormatPresetList, and _defaultStandard serves as the guard that
 * decides whether a fill runs at all. GetPresetName and IsHighDefinition scan Presets in list
 * order and match through Preset.IsVideoFormat, so the first matching entry wins. GetAspectRatio
 * chains the IsStandard, IsWideScreen21, IsSuqare and IsInvertWideScreen tests and falls back to
 * 16:9. IsUltraHighDefinition looks only at frame size.
 */
using System.Collections.Generic;

namespace SmartMovie
{
    public static class VideoFormatPresets
    {
        /// <summary>
        /// Pixel aspect values stored in VideoFormat.PixelAspect. The shape tests compare them
        /// within _roundingError, but IsHighDefinition compares a preset's value with ==. That
        /// works for list entries because they are built from these same constants.
        /// </summary>
        public const double PR_NTSC = 0.8888888888888888;
        public const double PR_W_NTSC = 1.2;
        public const double PR_PAL = 1.0666666666666667;
        public const double PR_W_PAL = 1.4222222222222223;
        public const double PR_HDV = 1.3333333333333333;
        public const double PR_1_1 = 1;

        /// <summary>
        /// Frame lengths cast to MTime for the presets' FrameLength. Speed_50 (0.02) is half of
        /// Speed_25 (0.04), so a 50p preset's frame is half as long as a 25p one. The 50i presets
        /// reuse Speed_25 and differ from 25p only in InterlacedType.
        /// </summary>
        public const double Speed_50 = 0.02;
        public const double Speed_25 = 0.04;
        public const double Speed_24 = 0.041666666666666664;
        public const double Speed_23_976 = 0.04170833333333333;
        public const double Speed_29_97 = 0.03336666666666667;
        public const double Speed_59_94 = 0.016683333333333335;

        /// <summary>
        /// Fill guard, which none of the classification methods read; within this class only the
        /// static constructor and FillVideoFormatPresetList write it. None lets an NTSC fill run,
        /// and NTSC, set after a build, makes later fills return at once.
        /// </summary>
        public static OutStandard _defaultStandard;
        /// <summary>
        /// Tolerance for the floating-point pixel aspect and ratio comparisons. For example, a
        /// PixelAspect of 0.88885 lies about 0.0000389 from PR_NTSC, so IsStandard accepts it.
        /// </summary>
        private const double _roundingError = 0.0001;

        /// <summary>
        /// Frame aspect ratios returned by GetAspectRatio, kept apart from the PR_ pixel aspects.
        /// INVERT_WIDESCREEN_ASPECT_RATIO (0.5625) also serves as the target width-over-height in
        /// IsInvertWideScreen.
        /// </summary>
        public const double STANDARD_ASPECT_RATIO = (double)4 / (double)3;
        public const double WIDESCREEN_ASPECT_RATIO = (double)16 / (double)9;
        public const double INVERT_WIDESCREEN_ASPECT_RATIO = (double)9 / (double)16;
        public const double WIDESCREEN21_ASPECT_RATIO = (double)2 / (double)1;
        public const double SQUARE_ASPECT_RATIO = (double)1 / (double)1;

        /// <summary>
        /// Read in list order by GetPresetName and IsHighDefinition, both of which need it non-null
        /// because they read Count straight away. Only FillVideoFormatPresetList assigns it.
        /// </summary>
        public static List<Preset> Presets { get; private set; }

        /// <summary>
        /// Pairs a VideoFormat and an OutStandard tag with display strings. The strings are looked
        /// up once in the constructor and stored, so an existing preset keeps whatever text
        /// StringTranslator returned at that moment.
        /// </summary>
        public class Preset
        {
            public string Name { get; private set; }

            public string Size { get; private set; }

            public string Framerate { get; private set; }

            public VideoFormat VideoFormat { get; set; }
            public OutStandard Standard { get; set; }

            /// <summary>
            /// Each uid is resolved through StringTranslator. The suffix is appended to Name with
            /// no separator, and a null suffix leaves Name as the translated nameUid alone; no
            /// entry in the built list passes a suffix.
            /// </summary>
            public Preset(string nameUid, string sizeUid, string framerateUid, VideoFormat videoFormat, OutStandard standard, string nameSuffixUid = null)
            {
                Name = StringTranslator.GetString(nameUid);
                if (nameSuffixUid != null) Name += StringTranslator.GetString(nameSuffixUid);
                Size = StringTranslator.GetString(sizeUid);
                Framerate = StringTranslator.GetString(framerateUid);
                VideoFormat = videoFormat;
                Standard = standard;
            }
            /// <summary>
            /// Calls EqualsIgnoreBitrate on this preset's own format, so VideoFormat must be
            /// non-null here; the argument is passed through as given.
            /// </summary>
            public bool IsVideoFormat(VideoFormat videoFormat)
            {
                return VideoFormat.EqualsIgnoreBitrate(videoFormat);
            }
        }

        /// <summary>
        /// Returns the Name of the first matching preset in list order, or the translated
        /// VideoFormatPreset.Custom text when none matches. A format built with the same values as
        /// the HD1920x1080_30p entry (1920x1080, PR_1_1, Speed_29_97, progressive) gets that
        /// entry's translated name.
        /// </summary>
        public static string GetPresetName(VideoFormat videoFormat)
        {
            for (int i = 0; i < Presets.Count; i++)
            {
                if (Presets[i].IsVideoFormat(videoFormat))
                    return Presets[i].Name;
            }
            return StringTranslator.GetString("VideoFormatPreset.Custom");
        }

        public static bool IsStandard(VideoFormat vf)
        {
            // Only the 4:3 SD pixel aspects are tested, so the widescreen SD presets (PR_W_NTSC,
            // PR_W_PAL) are not standard here. A format without a pixel aspect is not standard, so
            // GetAspectRatio, where this runs first, goes on to its other checks.
            return (vf.PixelAspect != null && (System.Math.Abs(vf.PixelAspect.Value - PR_NTSC) < _roundingError || System.Math.Abs(vf.PixelAspect.Value - PR_PAL) < _roundingError));
        }

        /// <summary>
        /// True for square pixels (PixelAspect within _roundingError of 1) and a width exactly
        /// twice the height, such as 1920x960. A null field or a zero height returns false before
        /// the division runs.
        /// </summary>
        public static bool IsWideScreen21(VideoFormat vf)
        {
            if (vf.PixelAspect != null && vf.PixelX != null && vf.PixelY != null && vf.PixelY != 0)
            {
                if (System.Math.Abs(vf.PixelAspect.Value - PR_1_1) < _roundingError)
                {
                    return vf.PixelX.Value / vf.PixelY.Value == 2;
                }
            }
            return false;
        }

        /// <summary>
        /// True for square pixels and equal width and height, such as 1080x1080 at PixelAspect 1.
        /// The zero-height guard also makes 0x0 return false.
        /// </summary>
        public static bool IsSuqare(VideoFormat vf)
        {
            if (vf.PixelAspect != null && vf.PixelX != null && vf.PixelY != null && vf.PixelY != 0)
            {
                if (System.Math.Abs(vf.PixelAspect.Value - PR_1_1) < _roundingError)
                {
                    return vf.PixelX == vf.PixelY;
                }
            }
            return false;
        }

        /// <summary>
        /// True for square pixels and width over height within _roundingError of 9/16. Both sides
        /// are cast to double so the ratio keeps its fraction: 1080x1920 gives 0.5625 and passes,
        /// while 1080x1900 gives about 0.5684 and fails.
        /// </summary>
        public static bool IsInvertWideScreen(VideoFormat vf)
        {
            if (vf.PixelAspect != null && vf.PixelX != null && vf.PixelY != null && vf.PixelY != 0)
            {
                return (System.Math.Abs(vf.PixelAspect.Value - PR_1_1) < _roundingError && System.Math.Abs((double)vf.PixelX.Value / (double)vf.PixelY.Value - INVERT_WIDESCREEN_ASPECT_RATIO) < _roundingError);
            }
            return false;
        }

        /// <summary>
        /// Returns the ratio for the first of the four shape tests that holds, or 16:9 if none
        /// does. The tests need different pixel aspects or shapes, so no format passes two of them.
        /// Every other format lands on the fallback. For example, the widescreen SD presets at
        /// 720x480 with PR_W_NTSC fail all four tests because their pixel aspect is neither an SD
        /// 4:3 value nor 1. So do 1280x720 at PR_1_1 and any format without a PixelAspect.
        /// </summary>
        public static double GetAspectRatio(VideoFormat vf)
        {
            if (IsStandard(vf))
            {
                return STANDARD_ASPECT_RATIO;
            }
            if (IsWideScreen21(vf))
            {
                return WIDESCREEN21_ASPECT_RATIO;
            }
            if (IsSuqare(vf))
            {
                return SQUARE_ASPECT_RATIO;
            }
            if (IsInvertWideScreen(vf))
            {
                return INVERT_WIDESCREEN_ASPECT_RATIO;
            }
            return WIDESCREEN_ASPECT_RATIO;
        }

        /// <summary>
        /// True only when the format matches a preset whose own PixelAspect is exactly 1 or PR_HDV,
        /// so the test reads the matched preset, not the input's pixel aspect. SD entries use the
        /// four SD pixel aspects and never qualify, while the 3840x2160 entries use PR_1_1 and do.
        /// A format that matches no preset, such as a custom 2560x1440, is false whatever its size.
        /// </summary>
        public static bool IsHighDefinition(VideoFormat videoFormat)
        {
            for (int i = 0; i < Presets.Count; i++)
            {
                if (Presets[i].IsVideoFormat(videoFormat) && (Presets[i].VideoFormat.PixelAspect == 1 || Presets[i].VideoFormat.PixelAspect == PR_HDV))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks frame size only, with no preset lookup and no pixel aspect test. The lifted
        /// nullable comparisons are false when PixelX or PixelY is null. For example, 3840x2160
        /// passes, while 3840x1600 fails because 1600 is below 1714.
        /// </summary>
        public static bool IsUltraHighDefinition(VideoFormat videoFormat)
        {
            return (videoFormat.PixelX >= 3840 && videoFormat.PixelY >= 1714);
        }

        /// <summary>
        /// Runs before the first use of any member of the class. It passes NTSC, the only standard
        /// whose fill builds a list.
        /// </summary>
        static VideoFormatPresets()
        {
            FillVideoFormatPresetList(OutStandard.NTSC);
            _defaultStandard = OutStandard.None;
        }

        /// <summary>
        /// Every entry built here is tagged NTSC or PAL whatever standard is passed. The argument
        /// only decides whether a clear-and-build happens.
        /// </summary>
        public static void FillVideoFormatPresetList(OutStandard standard)
        {
            // Once the list has been built, _defaultStandard is NTSC and this returns at once, so
            // later calls keep the existing list whatever standard they pass. The static
            // constructor sets _defaultStandard back to None after its own fill, so the first
            // outside NTSC call clears and rebuilds the list.
            if (_defaultStandard != OutStandard.None) return;
            // Only the NTSC call builds a list, so only it clears the old one. A call with another
            // standard keeps the list in place, since that list already holds the PAL presets.
            if (standard == OutStandard.NTSC && Presets != null && Presets.Count > 0)
                Presets.Clear();

            // Every entry below has StereoscopicType.None. Interlaced entries use
            // OddLinesOnOddFields with the same frame length as the progressive rate that shares
            // it, so 50i uses Speed_25 and 60i uses Speed_29_97.
            if (standard == OutStandard.NTSC)
            {
                // Entries run SD first, then HD grouped by frame rate with 1280x720, 1440x1080 and
                // 1920x1080 in each group, then 3840x2160; this order decides which entry
                // GetPresetName picks when more than one matches. The 1440x1080 entries use PR_HDV
                // and the other HD ones use PR_1_1. Tags follow frame length: Speed_23_976,
                // Speed_29_97 and Speed_59_94 entries are NTSC, and Speed_24, Speed_25 and
                // Speed_50 ones are PAL. Because a new list is assigned here, a caller that kept
                // the old reference is left holding the emptied list.
                VideoFormatPresets.Presets = new List<Preset>
                {
                    new Preset("VideoFormatPreset.NTSCStandard43", "VideoFormatPreset.NTSCStandard", "VideoFormatPreset.Framerate_60i", new VideoFormat {PixelX = 720, PixelY = 480, PixelAspect = PR_NTSC, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.NTSCWidescreen169", "VideoFormatPreset.NTSCWidescreen", "VideoFormatPreset.Framerate_60i", new VideoFormat {PixelX = 720, PixelY = 480, PixelAspect = PR_W_NTSC, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.PALStandard43", "VideoFormatPreset.PALStandard", "VideoFormatPreset.Framerate_50i", new VideoFormat {PixelX = 720, PixelY = 576, PixelAspect = PR_PAL, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.PALWidescreen169", "VideoFormatPreset.PALWidescreen", "VideoFormatPreset.Framerate_50i", new VideoFormat {PixelX = 720, PixelY = 576, PixelAspect = PR_W_PAL, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.NTSCProgressiveStandard43", "VideoFormatPreset.NTSCStandard", "VideoFormatPreset.Framerate_30p", new VideoFormat {PixelX = 720, PixelY = 480, PixelAspect = PR_NTSC, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.NTSCProgressiveWidescreen169", "VideoFormatPreset.NTSCWidescreen", "VideoFormatPreset.Framerate_30p", new VideoFormat {PixelX = 720, PixelY = 480, PixelAspect = PR_W_NTSC, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.PALProgressiveStandard43", "VideoFormatPreset.PALStandard", "VideoFormatPreset.Framerate_25p", new VideoFormat {PixelX = 720, PixelY = 576, PixelAspect = PR_PAL, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.PALProgressiveWidescreen169", "VideoFormatPreset.PALWidescreen", "VideoFormatPreset.Framerate_25p", new VideoFormat {PixelX = 720, PixelY = 576, PixelAspect = PR_W_PAL, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1280x720_24p_1", "VideoFormatPreset.HD1280x720", "VideoFormatPreset.Framerate_24p_1", new VideoFormat {PixelX = 1280, PixelY = 720, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_23_976, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1440x1080_24p_1", "VideoFormatPreset.HD1440x1080", "VideoFormatPreset.Framerate_24p_1", new VideoFormat {PixelX = 1440, PixelY = 1080, PixelAspect = PR_HDV, FrameLength = (MTime)Speed_23_976, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1920x1080_24p_1", "VideoFormatPreset.HD1920x1080", "VideoFormatPreset.Framerate_24p_1", new VideoFormat {PixelX = 1920, PixelY = 1080, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_23_976, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1280x720_24p", "VideoFormatPreset.HD1280x720", "VideoFormatPreset.Framerate_24p", new VideoFormat {PixelX = 1280, PixelY = 720, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_24, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1440x1080_24p", "VideoFormatPreset.HD1440x1080", "VideoFormatPreset.Framerate_24p", new VideoFormat {PixelX = 1440, PixelY = 1080, PixelAspect = PR_HDV, FrameLength = (MTime)Speed_24, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1920x1080_24p", "VideoFormatPreset.HD1920x1080", "VideoFormatPreset.Framerate_24p", new VideoFormat {PixelX = 1920, PixelY = 1080, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_24, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1280x720_25p", "VideoFormatPreset.HD1280x720", "VideoFormatPreset.Framerate_25p", new VideoFormat {PixelX = 1280, PixelY = 720, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1440x1080_25p", "VideoFormatPreset.HD1440x1080", "VideoFormatPreset.Framerate_25p", new VideoFormat {PixelX = 1440, PixelY = 1080, PixelAspect = PR_HDV, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1920x1080_25p", "VideoFormatPreset.HD1920x1080", "VideoFormatPreset.Framerate_25p", new VideoFormat {PixelX = 1920, PixelY = 1080, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1280x720_30p", "VideoFormatPreset.HD1280x720", "VideoFormatPreset.Framerate_30p", new VideoFormat {PixelX = 1280, PixelY = 720, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1440x1080_30p", "VideoFormatPreset.HD1440x1080", "VideoFormatPreset.Framerate_30p", new VideoFormat {PixelX = 1440, PixelY = 1080, PixelAspect = PR_HDV, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1920x1080_30p", "VideoFormatPreset.HD1920x1080", "VideoFormatPreset.Framerate_30p", new VideoFormat {PixelX = 1920, PixelY = 1080, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1280x720_50i", "VideoFormatPreset.HD1280x720", "VideoFormatPreset.Framerate_50i", new VideoFormat {PixelX = 1280, PixelY = 720, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1440x1080_50i", "VideoFormatPreset.HD1440x1080", "VideoFormatPreset.Framerate_50i", new VideoFormat {PixelX = 1440, PixelY = 1080, PixelAspect = PR_HDV, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1920x1080_50i", "VideoFormatPreset.HD1920x1080", "VideoFormatPreset.Framerate_50i", new VideoFormat {PixelX = 1920, PixelY = 1080, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1280x720_50p", "VideoFormatPreset.HD1280x720", "VideoFormatPreset.Framerate_50p", new VideoFormat {PixelX = 1280, PixelY = 720, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_50, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1440x1080_50p", "VideoFormatPreset.HD1440x1080", "VideoFormatPreset.Framerate_50p", new VideoFormat {PixelX = 1440, PixelY = 1080, PixelAspect = PR_HDV, FrameLength = (MTime)Speed_50, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1920x1080_50p", "VideoFormatPreset.HD1920x1080", "VideoFormatPreset.Framerate_50p", new VideoFormat {PixelX = 1920, PixelY = 1080, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_50, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD1280x720_60i", "VideoFormatPreset.HD1280x720", "VideoFormatPreset.Framerate_60i", new VideoFormat {PixelX = 1280, PixelY = 720, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1440x1080_60i", "VideoFormatPreset.HD1440x1080", "VideoFormatPreset.Framerate_60i", new VideoFormat {PixelX = 1440, PixelY = 1080, PixelAspect = PR_HDV, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1920x1080_60i", "VideoFormatPreset.HD1920x1080", "VideoFormatPreset.Framerate_60i", new VideoFormat {PixelX = 1920, PixelY = 1080, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1280x720_60p", "VideoFormatPreset.HD1280x720", "VideoFormatPreset.Framerate_60p", new VideoFormat {PixelX = 1280, PixelY = 720, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_59_94, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1440x1080_60p", "VideoFormatPreset.HD1440x1080", "VideoFormatPreset.Framerate_60p", new VideoFormat {PixelX = 1440, PixelY = 1080, PixelAspect = PR_HDV, FrameLength = (MTime)Speed_59_94, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD1920x1080_60p", "VideoFormatPreset.HD1920x1080", "VideoFormatPreset.Framerate_60p", new VideoFormat {PixelX = 1920, PixelY = 1080, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_59_94, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD3840x2160_24p_1", "VideoFormatPreset.HD3840x2160", "VideoFormatPreset.Framerate_24p_1", new VideoFormat {PixelX = 3840, PixelY = 2160, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_23_976, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD3840x2160_24p", "VideoFormatPreset.HD3840x2160", "VideoFormatPreset.Framerate_24p", new VideoFormat {PixelX = 3840, PixelY = 2160, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_24, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD3840x2160_25p", "VideoFormatPreset.HD3840x2160", "VideoFormatPreset.Framerate_25p", new VideoFormat {PixelX = 3840, PixelY = 2160, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD3840x2160_30p", "VideoFormatPreset.HD3840x2160", "VideoFormatPreset.Framerate_30p", new VideoFormat {PixelX = 3840, PixelY = 2160, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD3840x2160_50i", "VideoFormatPreset.HD3840x2160", "VideoFormatPreset.Framerate_50i", new VideoFormat {PixelX = 3840, PixelY = 2160, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_25, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD3840x2160_50p", "VideoFormatPreset.HD3840x2160", "VideoFormatPreset.Framerate_50p", new VideoFormat {PixelX = 3840, PixelY = 2160, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_50, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.PAL),
                    new Preset("VideoFormatPreset.HD3840x2160_60i", "VideoFormatPreset.HD3840x2160", "VideoFormatPreset.Framerate_60i", new VideoFormat {PixelX = 3840, PixelY = 2160, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_29_97, InterlacedType = InterlacedType.OddLinesOnOddFields, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                    new Preset("VideoFormatPreset.HD3840x2160_60p", "VideoFormatPreset.HD3840x2160", "VideoFormatPreset.Framerate_60p", new VideoFormat {PixelX = 3840, PixelY = 2160, PixelAspect = PR_1_1, FrameLength = (MTime)Speed_59_94, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None}, OutStandard.NTSC),
                };
                // If building the list throws, this line is not reached and the guard keeps its
                // old value, so a later NTSC call attempts the build again.
                _defaultStandard = OutStandard.NTSC;
            }
        }
    }
}
