/*
 * Runs commands synchronously with a bool result, or asynchronously in the IAsyncResult callback
 * pattern.
 */
using System;
namespace SmartMovie.Command
{
    public interface ICommandSequence
    {
        bool Execute(ICommand cmd);
        IAsyncResult ExecuteAsync(ICommand cmd, AsyncCallback callback, object state);
    }
}
