/*
 * Internal contract to run a command directly, or asynchronously through an ExecutionAsyncResult
 * and callback.
 */
using SmartMovie.Command;
using System;
namespace SmartMovie
{
    internal interface ICommandExecuter
    {
        void ExecuteAsync(ICommand cmd, ExecutionAsyncResult result, AsyncCallback callback);
        void Execute(ICommand cmd);
    }
}
