/*
 * Gives the engine's commands a common shape: each subclass supplies Name, Description, CanDo and
 * Do, while callers set the SubCommand and Simulate flags.
 */
using System;
using SmartMovie.Command;

namespace SmartMovie
{
    /// <summary>
    /// Base of the engine's commands.
    /// </summary>
    [Serializable]
    public abstract class BaseCommand : ICommand
    {
        public abstract string Name { get; }
        public abstract string Description { get; }
        public bool SubCommand { get; set; }
        public bool Simulate { get; set; }
        public abstract bool CanDo();
        public abstract void Do();
    }
}
