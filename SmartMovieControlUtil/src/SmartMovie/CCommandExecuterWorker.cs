using System;
using System.Collections.Concurrent;
using System.Threading;
using SmartMovie.Command;

namespace SmartMovie
{
    /// <summary>
    /// The thread that commands run on. A command runs when CanDo allows it; a simulated command
    /// stops after CanDo, which runs the command's path without committing.
    /// </summary>
    public class CCommandExecuterWorker
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public CCommandExecuterWorker()
        {
            _thread = new Thread(Work);
            _thread.IsBackground = true;
            _thread.Name = "CommandExecuter";
            _thread.Start();
        }

        public int executionThreadId { get { return _thread.ManagedThreadId; } }

        /// <summary>
        /// Runs the command and blocks until it is done; its outcome is left in the executer's
        /// asyncResult. A command that throws rethrows on the calling thread.
        /// </summary>
        internal void Execute(ICommandExecuterControl executer, ICommand cmd)
        {
            ExecutionAsyncResult result = new ExecutionAsyncResult(null);
            executer.Command = cmd;
            executer.asyncResult = result;
            executer.callback = null;
            if (Thread.CurrentThread == _thread)
            {
                Run(cmd, result);
            }
            else
            {
                _queue.Add(() => Run(cmd, result));
                result.AsyncWaitHandle.WaitOne();
            }
            if (result.Error != null)
            {
                throw result.Error;
            }
        }

        internal void ExecuteAsync(ICommandExecuterControl executer, ICommand cmd, ExecutionAsyncResult result, AsyncCallback callback)
        {
            executer.Command = cmd;
            executer.asyncResult = result;
            executer.callback = callback;
            _queue.Add(() =>
            {
                Run(cmd, result);
                callback?.Invoke(result);
            });
        }

        private static void Run(ICommand cmd, ExecutionAsyncResult result)
        {
            bool done = false;
            Exception error = null;
            try
            {
                done = cmd.CanDo();
                if (done && !cmd.Simulate)
                {
                    cmd.Do();
                }
            }
            catch (Exception e)
            {
                error = e;
                done = false;
            }
            result.Complete(done, error);
        }

        private void Work()
        {
            foreach (Action action in _queue.GetConsumingEnumerable())
            {
                action();
            }
        }
    }

    /// <summary>
    /// The IAsyncResult of one command run; Result tells whether the command ran.
    /// </summary>
    public class ExecutionAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private volatile bool _isCompleted;

        public ExecutionAsyncResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return _done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get { return _isCompleted; } }
        public bool Result { get; private set; }
        public Exception Error { get; private set; }

        internal void Complete(bool result, Exception error)
        {
            Result = result;
            Error = error;
            _isCompleted = true;
            _done.Set();
        }
    }
}
