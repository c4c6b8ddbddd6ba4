/*
 * Sequence command with write-only position, track, new-track choice and name, and aspect;
 * AddInsertInfo takes one RecordInsertInfo per call and returns a bool.
 */
using SmartMovie.Command;

namespace SmartMovie
{
    public interface ISequenceInsertCommand : ISequenceEditCommand, ICommand
    {
        MTime Position { set; }
        uint TrackIndex { set; }
        bool InsertNewTrack { set; }
        string NewTrackName { set; }
        AspectType Aspect { set; }
        bool AddInsertInfo(RecordInsertInfo info);
    }
}
