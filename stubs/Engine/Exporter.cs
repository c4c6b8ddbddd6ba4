// Stands in for the native renderer behind part 007's Exporter. It writes the output file as
// text: a header with the container, video and audio settings, the frame count and the movie-mode
// choices of the renderer's work that the sequence has on (its metadata), then one line per
// rendered frame giving its time and, per track, the media shown (or "-"). Render writes the next
// frames and gives the progress in percent; the file is closed when the last frame is written or
// on Stop. Nothing is encoded.
using System;
using System.IO;
using System.Linq;
using SmartMovie;

internal class EngineExporter
{
    /// <summary>The movie-mode choices that are the renderer's work, by the names the sequence keeps them under.</summary>
    private static readonly string[] RendererSettings = { "IsFitToBeat", "IsTransitionEnable", "IsEffectsEnable", "IsDateTagEnable", "IsTitlesEnable" };
    private readonly EngineDocument _document;
    private readonly double _frameLength;
    private readonly int _frameCount;
    private int _rendered;
    private StreamWriter _writer;

    internal EngineExporter(EngineDocument document, ExportSetting setting)
    {
        _document = document;
        double frameRate = setting.VideoSetting.FrameRate > 0 ? setting.VideoSetting.FrameRate : 1.0 / document.Sequence.Format.FrameLength;
        _frameLength = 1.0 / frameRate;
        _frameCount = (int)Math.Ceiling(document.Sequence.GetDuration() * frameRate);
        _writer = new StreamWriter(setting.FilePath);
        string value;
        string settingsOn = string.Join(" ", RendererSettings.Where(name => document.Sequence.Metadata.TryGetValue(name, out value) && value == bool.TrueString).DefaultIfEmpty("-"));
        _writer.WriteLine("{0} {1} {2}x{3} {4} fps {5} bps, {6} {7} Hz {8} ch {9} bps, {10} frames, on: {11}", setting.ContainerType, setting.VideoSetting.VideoType,
            setting.VideoSetting.FrameWidth, setting.VideoSetting.FrameHeight, frameRate, setting.VideoSetting.Bitrate, setting.AudioSetting.AudioType,
            setting.AudioSetting.SampleRate, setting.AudioSetting.Channels, setting.AudioSetting.Bitrate, _frameCount, settingsOn);
    }

    /// <summary>Writes up to the given number of frames and returns the progress, 0 to 100.</summary>
    internal double Render(int frames)
    {
        lock (_document)
        {
            for (; frames > 0 && _writer != null && _rendered < _frameCount; frames--, _rendered++)
            {
                double time = _rendered * _frameLength;
                _writer.WriteLine("{0} {1:F3} {2}", _rendered, time, string.Join(" ", _document.Sequence.Tracks.Select(track =>
                    track.Clips.Where(clip => clip.RecIn <= time && time < clip.RecIn + clip.Duration).Select(clip => clip.MediaRef.ToString()).DefaultIfEmpty("-").First())));
            }
        }
        if (_rendered == _frameCount)
        {
            Stop();
        }
        return _frameCount == 0 ? 100.0 : 100.0 * _rendered / _frameCount;
    }

    internal void Stop()
    {
        _writer?.Dispose();
        _writer = null;
    }
}
