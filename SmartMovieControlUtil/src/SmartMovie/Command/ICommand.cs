/*
 * Describes a command: its name and description, settable sub-command and simulate flags, a CanDo
 * test and a Do action.
 */
namespace SmartMovie.Command
{
    public interface ICommand
    {
        string Name { get; }
        string Description { get; }
        bool SubCommand { get; set; }
        bool Simulate { get; set; }
        bool CanDo();
        void Do();
    }
}
