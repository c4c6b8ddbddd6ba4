/*
 * Keeps a lock-guarded list of concrete ICommand types and answers CreateCommand<T> with a new
 * instance of the first registered type assignable to T, or null when none is.
 */
using System;
using System.Collections.Generic;
using SmartMovie.Command;

namespace SmartMovie
{
    /// <summary>
    /// Holds the registered command classes and creates a new command for the interface asked for.
    /// </summary>
    internal class CCommandRegistry : ICommandRegistry
    {
        private readonly List<Type> _commandClasses = new List<Type>();

        public string Description { get { return "CommandRegistry"; } }

        public T CreateCommand<T>() where T : class, ICommand
        {
            lock (_commandClasses)
            {
                foreach (Type type in _commandClasses)
                {
                    // The first match in registration order wins, so a later class implementing
                    // the same interface is never chosen while an earlier one is registered.
                    if (typeof(T).IsAssignableFrom(type))
                    {
                        // Passing true lets a non-public parameterless constructor be used; each
                        // call returns a new object.
                        return (T)Activator.CreateInstance(type, true);
                    }
                }
            }
            return null;
        }

        public bool RegisterCommandClass(Type T)
        {
            // Null, abstract and non-command types are refused with false.
            if (T == null || T.IsAbstract || !typeof(ICommand).IsAssignableFrom(T))
            {
                return false;
            }
            lock (_commandClasses)
            {
                // Registering the same type twice returns false and keeps one entry.
                if (_commandClasses.Contains(T))
                {
                    return false;
                }
                _commandClasses.Add(T);
            }
            return true;
        }

        public bool UnRegisterCommandClass(Type T)
        {
            lock (_commandClasses)
            {
                return _commandClasses.Remove(T);
            }
        }
    }
}
