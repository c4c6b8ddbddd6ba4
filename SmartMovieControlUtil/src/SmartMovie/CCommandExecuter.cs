/*
 * Wraps a shared worker: ExecuteAsync, Execute and executionThreadId all forward to the worker,
 * passing this executer along with each request. The Command, asyncResult and callback properties
 * expose per-executer state that the executer itself never reads. SetWorker must be called before
 * any forwarding member is used.
 */
using SmartMovie.Command;

namespace SmartMovie {
    public class CCommandExecuter : ICommandExecuterControl, ICommandExecuter {

        ICommand _cmd = null;
        ExecutionAsyncResult _asyncResult = null;
        System.AsyncCallback _callback = null;
        string _name = null; // デバッグ用名前
        /// <summary>
        /// Stays null until SetWorker runs, so calling a forwarding member before then throws
        /// NullReferenceException.
        /// </summary>
        CCommandExecuterWorker _worker = null;

        public void ExecuteAsync(ICommand cmd, ExecutionAsyncResult result, System.AsyncCallback callback) {
            _worker.ExecuteAsync(this, cmd, result, callback);
        }
        public void Execute(ICommand cmd) {
            _worker.Execute(this, cmd);
        }
        /// <summary>
        /// Read live from the worker each time, not stored here.
        /// </summary>
        public int executionThreadId { get { return _worker.executionThreadId; } }

        public CCommandExecuter(string name) {
            _name = name;
        }
        public void SetWorker(CCommandExecuterWorker worker) {
            _worker = worker;
        }
        public string name {
            get { return _name; }
            set { _name = value; }
        }
        public ICommand Command {
            get { return _cmd; }
            set { _cmd = value; }
        }
        public ExecutionAsyncResult asyncResult {
            get { return _asyncResult; }
            set { _asyncResult = value; }
        }
        public System.AsyncCallback callback {
            get { return _callback; }
            set { _callback = value; }
        }
    }
}
