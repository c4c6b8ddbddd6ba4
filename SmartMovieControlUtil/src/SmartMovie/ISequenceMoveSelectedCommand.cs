/*
 * Sequence command given a write-only target track and position.
 */
using SmartMovie.Command;

namespace SmartMovie
{
    public interface ISequenceMoveSelectedCommand : ISequenceEditCommand, ICommand
    {
        uint TrackIndex { set; }
        MTime Position { set; }
    }
}
