/*
 * Sequence command given a write-only AspectType.
 */
using SmartMovie.Command;

namespace SmartMovie
{
    public interface ISequenceSetAspectRatioCommand : ISequenceEditCommand, ICommand
    {
        AspectType Aspect { set; }
    }
}
