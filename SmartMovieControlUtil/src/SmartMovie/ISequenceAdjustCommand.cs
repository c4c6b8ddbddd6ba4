/*
 * Sequence command set up by write-only track, clip, shift and clip-in values.
 */
using SmartMovie.Command;

namespace SmartMovie
{
    public interface ISequenceAdjustCommand : ISequenceEditCommand, ICommand
    {
        uint TrackIndex { set; }
        uint ClipIndex { set; }
        MTime Shift { set; }
        bool IsClipIn { set; }
    }
}
