/*
 * Gives commands a serial order by sending them all through one executer with its own worker
 * thread, locking it so that calls from several threads queue one at a time.
 */
using System;
using SmartMovie.Command;

namespace SmartMovie
{
    /// <summary>
    /// Runs commands one after another on the thread of its executer's worker, either blocking or
    /// asynchronously.
    /// </summary>
    public class CCommandSequence : ICommandSequence
    {
        private readonly CCommandExecuter _executer = new CCommandExecuter("CommandSequence");

        public CCommandSequence()
        {
            // Each sequence starts its own background worker thread.
            _executer.SetWorker(new CCommandExecuterWorker());
        }

        public bool Execute(ICommand cmd)
        {
            // The lock keeps the command and the asyncResult read after it from being swapped by
            // another caller in between.
            lock (_executer)
            {
                _executer.Execute(cmd);
                return _executer.asyncResult.Result;
            }
        }

        public IAsyncResult ExecuteAsync(ICommand cmd, AsyncCallback callback, object state)
        {
            ExecutionAsyncResult result = new ExecutionAsyncResult(state);
            lock (_executer)
            {
                // Only the queuing is locked; the result comes back before the command has run.
                _executer.ExecuteAsync(cmd, result, callback);
            }
            return result;
        }
    }
}
