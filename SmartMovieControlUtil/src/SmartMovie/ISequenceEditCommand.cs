/*
 * Base for sequence commands: SetSequence chooses the target by ID and returns success.
 */
using SmartMovie.Command;

namespace SmartMovie
{
    public interface ISequenceEditCommand : ICommand
    {
        bool SetSequence(ID id);
    }
}
