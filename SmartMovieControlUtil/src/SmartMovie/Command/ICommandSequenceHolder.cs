/*
 * Exposes a settable command sequence, so a holder's sequence can be read or replaced.
 */
namespace SmartMovie.Command
{
    public interface ICommandSequenceHolder
    {
        ICommandSequence CommandSequence { get; set; }
    }
}
