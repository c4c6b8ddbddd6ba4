/*
 * Model contract that raises property changes, holds a command sequence and creates typed
 * commands.
 */
using System.ComponentModel;
namespace SmartMovie.Command
{
    public interface ICommandEnabledModel : IModel, INotifyPropertyChanged, ICommandSequenceHolder
    {
        T CreateCommand<T>() where T : class, ICommand;
    }
}
