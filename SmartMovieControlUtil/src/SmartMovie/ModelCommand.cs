/*
 * Adapts the model's execute and can-execute delegates to WPF's ICommand, so buttons and menu
 * items can bind to them.
 */
using System;
using System.Windows.Input;

namespace SmartMovie
{
    /// <summary>
    /// A WPF command over the model's execute and can-execute delegates; with no can-execute
    /// delegate it can always execute.
    /// </summary>
    public class ModelCommand : ICommand
    {
        private readonly ModelCommandExecute _execute;
        private readonly ModelCommandCanExecute _canExecute;

        public ModelCommand(ModelCommandExecute execute)
            : this(execute, null)
        {
        }

        public ModelCommand(ModelCommandExecute execute, ModelCommandCanExecute canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // The event is forwarded to CommandManager.RequerySuggested, so bound controls ask
            // CanExecute again whenever WPF suggests a requery; this class never raises it itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // A command made with a null execute delegate does nothing when run.
            _execute?.Invoke(parameter);
        }
    }
}
