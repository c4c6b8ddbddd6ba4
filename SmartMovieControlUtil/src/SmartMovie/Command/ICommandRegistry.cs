/*
 * Registers or unregisters command classes by Type, and creates a command as a requested ICommand
 * type, which may be an interface since interfaces meet the class constraint.
 */
using System;

namespace SmartMovie.Command
{
    public interface ICommandRegistry : IPublicInterface
    {
        T CreateCommand<T>() where T : class, ICommand;
        bool RegisterCommandClass(Type commandType);
        bool UnRegisterCommandClass(Type commandType);
    }
}
