/*
 * Runs registered callbacks round-robin on one worker thread, started by the constructor, and can
 * also start a dedicated polling thread for a single callback. Register and UnRegister change the
 * shared callback list under _lock. The worker takes one callback per pass under that lock, calls
 * it outside the lock, then sleeps 1 ms. Shutdown sets _shutDown, which ends the worker loop after
 * its current pass. Threads started by Create run until their callback returns false.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace SmartMovie
{
    //=======================================================================
    internal class ThreadManager : IThreadManager, IPublicInterface
    {
        #region       IPublicInterface      
        //--------------------------------------------------------------------------------------
        public string   Description { get { return("ThreadManager"); } }
        #endregion 


        #region   IThreadManager     
        //--------------------------------------------------------------------------------------
        public void     Register(ThreadProc proc)
        {
            lock (_lock)
            {
                // Delegates compare by target and method, so registering the same method twice,
                // even through a new delegate, still runs it only once per round.
                if (!_procList.Contains(proc))
                {
                    _procList.Add(proc);
                }
            }
        }

        //--------------------------------------------------------------------------------------
        public void     UnRegister(ThreadProc proc)
        {
            lock (_lock)
            {
                if (_procList.Contains(proc))
                {
                    _procList.Remove(proc);
                }
            }
        }

        //--------------------------------------------------------------------------------------
        public void   Create(ThreadProc proc, int nS)
        {
            // The loop calls the callback, then sleeps nS milliseconds, and stops only when the
            // callback returns false; Shutdown does not end it.
            Thread      th = new Thread(() =>
                                            {
                                                while (proc())
                                                {
                                                    Thread.Sleep(nS);
                                                }
                                            }
                                    );
             th.Start();
        }
        #endregion



        #region   Creation   
        //--------------------------------------------------------------------------------------
        public ThreadManager()
        {
            // _threadCount is 1, so exactly one worker starts here; the field initializers have
            // run before this body.
            for (int i = 0; i < _threadCount; i++)
            {
                Thread  th = new Thread(ThreadProc);
                th.Start();
            }
        }
        #endregion

        public void     Shutdown()
        {
            _shutDown = true;
        }

        #region    Private   

        #region    Members    
        private bool     _shutDown;
        private int      _threadCount = 1;
        /// <summary>
        /// Position of the next callback to run; it wraps to 0 at the end of the list or when the
        /// list has shrunk below it.
        /// </summary>
        private int      _curProcIndex;
        private Object    _lock = new Object();
        private List<ThreadProc>    _procList = new List<ThreadProc>();
        #endregion

        #region    Internals   

        //--------------------------------------------------------------------------------------
        private void    ThreadProc()
        {
            while (!_shutDown)
            {
                ThreadProc   procCur     = null;
                lock (_lock)
                {
                    if (_procList.Count != 0)
                    {
                        // With callbacks A, B and C the worker runs A, B, C, A and so on. If C is
                        // removed while the index is 2, the index resets to 0 on the next pass.
                        if (_curProcIndex >= _procList.Count)
                        {
                            _curProcIndex = 0;
                        }
                        procCur = _procList[_curProcIndex++];
                    }
                }
                // The call happens outside the lock, so other threads can register or unregister
                // while it runs.
                if (procCur != null)
                    procCur();

                // The sleep also happens when the list is empty, so an idle worker polls once per
                // millisecond.
                Thread.Sleep(1);
            }

        }

        #endregion
        #endregion
    }
}
