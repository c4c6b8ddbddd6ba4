using System;
using System.Runtime.CompilerServices;
using System.Threading;
using SmartMovie;
using vfcore;
using SmartMovieApi;
using System.Runtime.InteropServices;

namespace SmartMovie
{
    partial class Exporter : IExporter
    {
        public unsafe Exporter()
        {
            _iExporter = null;
            _eStatus = ExportStatus.STATUS_INIT;
            _lock = new Object();
            _exportingInfo = new ExportingInfo();
        }

        unsafe ExporterWrapper* _iExporter;

        public virtual unsafe void Close()
        {
            // A timeout of -1 waits without limit, so this blocks until the lock is free and the
            // call always enters.
            if (Monitor.TryEnter(_lock, -1))
            {
                if (_iExporter != null)
                {
                    ExporterWrapper* exporter = _iExporter;
                    if (exporter != null)
                    {
                        // The exporter pointer is released under the lock and the field is
                        // cleared, so a second Close finds null and releases nothing.
                        Module1.bln(exporter, 1U);
                    }
                    _iExporter = null;
                }
                // Exit is not in a finally, so if the native release throws, the lock stays held.
                Monitor.Exit(_lock);
            }
            GC.KeepAlive(this);
        }


        public virtual event EventHandler<EventArgs> StatusChanged;

        protected virtual void raise_StatusChanged(object sender, EventArgs e){
            EventHandler<EventArgs> handler = null;
            // The delegate is copied first, so a handler removed on another thread between the
            // check and the call cannot cause a null call.
            handler = StatusChanged;
            if ((handler!=null)){
                handler((sender), (e));
                }
            }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
            {
                // Stop runs only on the finalizer path. An explicit dispose with disposing true
                // does nothing here.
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
            ExportingInfo _exportingInfo0 = _exportingInfo;
            return _exportingInfo0;
        }

        private ExportingInfo _exportingInfo;
    }
}
