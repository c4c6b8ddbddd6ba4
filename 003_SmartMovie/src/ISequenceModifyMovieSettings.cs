using SmartMovie.Command;

namespace SmartMovie
{
    public interface ISequenceModifyMovieSettings : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// The create-mode settings to apply to the sequence.
        /// </summary>
        IModeSetting ModeSettings { set; }
    }
}
