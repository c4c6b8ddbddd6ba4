/*
 * Runs one export of a document on a background worker. Export builds the native exporter under
 * _lock and starts RefreshThreadProc, which renders batches and reports progress through
 * SetStatus. SetStatus raises StatusChanged only when status or progress changes. Stop signals
 * _closeEvent, waits for the worker and then stops the native exporter; Close frees it. _lock
 * guards _iExporter, which the caller's thread and the worker both use.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using SmartMovie;
using vfcore;
using PelriTro;
using System.Runtime.InteropServices;

namespace SmartMovie
{
    partial class Exporter : IExporter
    {
        /// <summary>
        /// No native exporter, close event or worker exists until Export runs.
        /// </summary>
        public unsafe Exporter()
        {
            _iExporter = null;
            _eStatus = ExportStatus.STATUS_INIT;
            _lock = new Object();
            _exportingInfo = new ExportingInfo();
        }

        unsafe ExporterWrapper* _iExporter;

        /// <summary>
        /// Starts rendering the setting's document to its file; a worker renders and reports the
        /// progress until done. Without that document open the export stays at STATUS_INIT.
        /// </summary>
        public virtual unsafe void Export(ExportSetting setting)
        {
            DocumentHandle document = DocumentManager.Instance().GetDocumentObject(setting.DocID);
            if (document == null)
            {
                return;
            }
            // Taken because a worker from an earlier Export may still read _iExporter.
            lock (_lock)
            {
                _iExporter = Module1.CreateExporter(Module1.ResolveNgDocument(document.Obj()), setting);
            }
            SetStatus(ExportStatus.STATUS_EXPORTING, 0.0);
            // Each Export creates a fresh event and worker, which Stop then uses.
            _closeEvent = new ManualResetEvent(false);
            _refreshThread = new Thread(RefreshThreadProc);
            _refreshThread.Name = "Exporter";
            // A background thread does not keep the process alive on exit.
            _refreshThread.IsBackground = true;
            _refreshThread.Start();
        }

        /// <summary>
        /// Renders 25 frames every 10 ms and reports the progress, until done, stopped or closed.
        /// </summary>
        private unsafe void RefreshThreadProc()
        {
            // WaitOne returns true once _closeEvent is set, ending the loop; otherwise it times
            // out after 10 ms and another batch is rendered.
            while (!_closeEvent.WaitOne(10))
            {
                double progress;
                lock (_lock)
                {
                    // Close sets _iExporter to null, so the worker ends quietly after the exporter
                    // is freed.
                    if (_iExporter == null)
                    {
                        return;
                    }
                    progress = _iExporter->Object.Render(25);
                }
                // Runs outside the lock, so StatusChanged handlers execute on this worker thread;
                // progress 40 reports EXPORTING, 100 reports DONE and ends the loop.
                SetStatus(progress >= 100.0 ? ExportStatus.STATUS_DONE : ExportStatus.STATUS_EXPORTING, progress);
                if (progress >= 100.0)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Ends a running export early; the file keeps the frames written so far.
        /// </summary>
        public virtual unsafe void Stop()
        {
            // Stop before any Export has nothing to signal.
            if (_closeEvent == null)
            {
                return;
            }
            _closeEvent.Set();
            // A StatusChanged handler calling Stop runs on the worker itself, and joining its own
            // thread would block forever.
            if (_refreshThread != Thread.CurrentThread)
            {
                _refreshThread.Join();
            }
            lock (_lock)
            {
                // After DONE or an earlier Stop the status is no longer EXPORTING, so the native
                // stop and the event are skipped.
                if (_eStatus != ExportStatus.STATUS_EXPORTING || _iExporter == null)
                {
                    return;
                }
                _iExporter->Object.Stop();
            }
            // Keeps the last reported progress, e.g. STOPPED at 40.
            SetStatus(ExportStatus.STATUS_STOPPED, _exportingInfo.Progress);
        }

        private void SetStatus(ExportStatus status, double progress)
        {
            // Repeating the same status and progress, such as EXPORTING at 40 twice, updates
            // nothing visible and raises no event.
            bool changed = status != _eStatus || progress != _exportingInfo.Progress;
            _eStatus = status;
            _exportingInfo.Status = status;
            _exportingInfo.Progress = progress;
            if (changed)
            {
                raise_StatusChanged(this, EventArgs.Empty);
            }
        }

        public virtual unsafe void Close()
        {
            // With an infinite timeout this waits for the lock like a lock statement.
            if (Monitor.TryEnter(_lock, Timeout.Infinite))
            {
                if (_iExporter != null)
                {
                    ExporterWrapper* exporter = _iExporter;
                    if (exporter != null)
                    {
                        Module1.FreeExporter(exporter, 1U);
                    }
                    _iExporter = null;
                }
                Monitor.Exit(_lock);
            }
            GC.KeepAlive(this);
        }


        public virtual event EventHandler<EventArgs> StatusChanged;

        protected virtual void raise_StatusChanged(object sender, EventArgs e){
            // The local copy keeps the call valid if the last handler unsubscribes between the
            // check and the call.
            EventHandler<EventArgs> handler = StatusChanged;
            if ((handler!=null)){
                handler((sender), (e));
                }
            }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
            {
                // Only the finalizer path stops the export; an explicit Dispose(true) does nothing
                // here.
                if (!disposing)
                {
                    this.StopOnRelease();
                }
            }
        void StopOnRelease()
            {
                Stop();
            }

        private ExportStatus _eStatus;

        private Thread _refreshThread;
        private System.Threading.ManualResetEvent _closeEvent;
        private object _lock;

        public virtual ExportingInfo GetExportingInfo()
        {
            return _exportingInfo;
        }

        private ExportingInfo _exportingInfo;
    }
}
