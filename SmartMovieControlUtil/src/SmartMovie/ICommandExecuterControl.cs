/*
 * Internal contract for a control holding a command, name, async result and callback, given its
 * worker via SetWorker.
 */
using SmartMovie.Command;
using System;
namespace SmartMovie
{
    internal interface ICommandExecuterControl
    {
        void SetWorker(CCommandExecuterWorker worker);
        string name { get; set; }
        ICommand Command { get; set; }
        ExecutionAsyncResult asyncResult { get; set; }
        AsyncCallback callback { get; set; }
    }
}
