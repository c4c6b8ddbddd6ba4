/*
 * Sequence command given a write-only track and list of clip indexes.
 */
using SmartMovie.Command;
using System.Collections.Generic;

namespace SmartMovie
{
    public interface ISequenceClipSelectCommand : ISequenceEditCommand, ICommand
    {
        uint TrackIndex { set; }
        List<uint> ClipIndexs { set; }
    }
}
