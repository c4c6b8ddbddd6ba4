/*
 * Write-only track and clip-index inputs, matching RefreshBorderWhenDeleteClipEventHandler's
 * parameters.
 */
using SmartMovie.Command;
using System.Collections.Generic;

namespace SmartMovie
{
    public interface ISequenceDeleteCommand : ISequenceEditCommand, ICommand
    {
        uint TrackIndex { set; }
        List<uint> ClipIndexs { set; }
    }
}
