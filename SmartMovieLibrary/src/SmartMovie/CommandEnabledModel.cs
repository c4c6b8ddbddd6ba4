using SmartMovie.Command;

namespace SmartMovie
{
    /// <summary>
    /// A model that creates commands through the published command registry and runs them in its
    /// command sequence.
    /// </summary>
    public abstract class CommandEnabledModel : Model, ICommandEnabledModel
    {
        public ICommandSequence CommandSequence { get; set; }

        public T CreateCommand<T>() where T : class, ICommand
        {
            return PublicInterface.Get<ICommandRegistry>().CreateCommand<T>();
        }

        /// <summary>
        /// Runs the command, or with simulate only tries it; false when it could not be done.
        /// </summary>
        public bool ExecuteCommand(ICommand command, bool simulate)
        {
            command.Simulate = simulate;
            return CommandSequence.Execute(command);
        }
    }
}
