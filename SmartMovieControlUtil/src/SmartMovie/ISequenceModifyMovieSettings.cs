using System.Collections.Generic;
using SmartMovie.Command;

namespace SmartMovie
{
    public interface ISequenceModifyMovieSettings : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// The create-mode settings to apply to the sequence.
        /// </summary>
        IModeSetting ModeSettings { set; }
        /// <summary>
        /// The library's records, by group, that the movie is made again of by the settings.
        /// </summary>
        Dictionary<int, List<DbFileRecord>> Records { set; }
    }
}
