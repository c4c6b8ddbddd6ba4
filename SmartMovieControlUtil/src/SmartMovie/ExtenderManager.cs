/*
 * Finds extender assemblies in a folder, creates each non-abstract ExtenderRegistration subclass
 * found in them, and starts them in an order that follows their declared dependencies. Initialize
 * first publishes the shared services, then runs LoadExtenders and InitExtenders, and on success
 * PostInitExtenders. Loading fills _regInfo with one entry per registration type. Initialization
 * appends the index of each started entry to _initOrder. Shutdown walks _initOrder backwards to
 * stop the extenders, then stops the published thread manager. Folder and Pattern can be changed
 * only while the manager is not initialized.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace SmartMovie
{
    /// <summary>
    /// Summary description for Extender.
    /// </summary>
    public class ExtenderManager
    {
        #region -   Inner classes   -
        /// <summary>
        /// Bookkeeping for one registration: the instance, the names it depends on and publishes
        /// (both filled by GetDependencies), the file it came from, whether its Init counted as
        /// done (bInitDone), and whether it asked to be tried again (bInitRetry).
        /// </summary>
        private class RegInfo
        {
            public bool                         bInitDone;
            public bool                         bInitRetry;
            public ExtenderRegistration         xReg;
            /// <summary>
            /// Each name blocks this entry while some entry not yet started still publishes it;
            /// null means nothing blocks it.
            /// </summary>
            public string[]                     depends;
            public string[]                     publish;
            public string                       dllName;
        };
        #endregion

        #region -   Usings   -
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern uint MessageBox(IntPtr hWnd, String text, String caption, uint type);
        #endregion

        #region -   Constants   -
        public enum Result { Ok, Failed, PartlyFailed };       
        #endregion

        #region -   Members   -
        /// <summary>
        /// Defaults to the entry assembly's directory, as set in the constructor.
        /// </summary>
        private String                          _extenderFolder;
        /// <summary>
        /// May hold several comma-separated patterns; LoadExtenders trims each one before
        /// searching.
        /// </summary>
        private String                          _extenderPattern              = "*.dll";
        /// <summary>
        /// Filled in file and type order by LoadExtenders; _initOrder stores indexes into this
        /// list, so its order must stay fixed between Initialize and Shutdown.
        /// </summary>
        private List<RegInfo>                   _regInfo        = new List<RegInfo>();
        /// <summary>
        /// Indexes into _regInfo, in the order their Init counted as done; Shutdown walks it from
        /// the end.
        /// </summary>
        private List<int>                       _initOrder      = new List<int>();
        /// <summary>
        /// Set only after PostInitExtenders has run; it locks Folder and Pattern.
        /// </summary>
        private bool                            _isInitialized;
        private bool                            _bCustomerReleaseBuild;
        #endregion

        #region -   Creation   -
        public ExtenderManager()
        {
            // GetEntryAssembly returns null when the process was started from unmanaged code, so
            // the current directory serves as the fallback.
            Assembly   asm = Assembly.GetEntryAssembly();
            if (asm != null)
            {
              _extenderFolder = Path.GetDirectoryName(asm.Location);
            }
            else
            {
              _extenderFolder = Directory.GetCurrentDirectory();
            }
        }

        #endregion

        #region -   Properties & accessor   -
        public String Folder
        {
            get { return _extenderFolder; }
            set
            {
                if (_isInitialized)
                {
                    throw new InvalidOperationException("Folder must be set before initialize.");
                }

                _extenderFolder = value;
            }
        }

        public String Pattern
        {
            get
            {
                return _extenderPattern;
            }
            set
            {

                if (_isInitialized)
                {
                    throw new InvalidOperationException("Pattern must be set before initialize.");
                }

                _extenderPattern = value;
            }
        }
        public bool bCustomerReleaseBuild
        {
            get { return _bCustomerReleaseBuild; }
            set { _bCustomerReleaseBuild = value; }
        }

        #endregion

        #region -   Methods   -
        /// <summary>   Initialize.  </summary>
        /// <param name="allowPartlyFailed">    true to allow, false to deny partly failed.    </param>
        public Result Initialize(bool allowPartlyFailed)
        {
            Result  result = Result.Failed;

            // Published before any extender loads, so registrations can find these services during
            // Init; Shutdown later fetches the ThreadManager back through PublicInterface.
            PublicInterface.Publish<IThreadManager>(new ThreadManager());      
            PublicInterface.Publish<SmartMovie.Command.ICommandRegistry>(new CCommandRegistry());   
            ClassTypeImplementingInterface.Publish<SmartMovie.Command.ICommandSequence>(typeof(CCommandSequence));   

            try
            {        
                LoadExtenders();
                // Any exception from loading or initializing turns the whole result into Failed
                // and leaves _isInitialized false, so Shutdown then stops only the extenders
                // already started.
                result = InitExtenders(allowPartlyFailed);
                // InitExtenders returns PartlyFailed only when allowPartlyFailed is set, so a
                // PartlyFailed result still runs PostInit for the started extenders and marks the
                // manager initialized.
                if (result == Result.Ok || (allowPartlyFailed && (result == Result.PartlyFailed)))
                {
                    PostInitExtenders();
                    _isInitialized = true;
                }
            }
            catch (Exception /*ex*/)
            {
                result = Result.Failed;
            }

            return result;
        }

        /// <summary>   Shutdown.  </summary>
        public Result Shutdown()
        {
            // Without a successful Initialize nothing is to be shut down, unless a failed one had
            // already started some extenders.
            if(!_isInitialized && _initOrder.Count == 0)
            {
                return Result.Ok;
            }

            // Cleared before the loop, so a second Shutdown call, which finds _initOrder empty,
            // returns Ok at once.
            _isInitialized  = false;
            Result  result   = Result.Failed;
            try
            {
                // Reverse start order stops each extender before the ones it depended on; a
                // ShutDown that throws is swallowed, so the remaining extenders still stop.
                for (int i = _initOrder.Count - 1; i >= 0; i--)
                {
                   try
                    {
                        RegInfo regInfo = _regInfo[_initOrder[i]];
                        regInfo.xReg.ShutDown();
                    }
                    catch (Exception /*ex*/)
                    {
                    }
                }
                result  = Result.Ok; 
            }
            catch
            {
            }

            // With both lists empty, a later Initialize loads every extender from the folder
            // again.
            _regInfo.Clear();   
            _initOrder.Clear();
            // This sets the flag that ends the ThreadManager worker loop after its current pass.
            PublicInterface.Get<IThreadManager>().Shutdown();

            return result;
        }

        #region -   Helpers   -
        //--------------------------------------------------------------------------------------
        [Conditional("DEBUG")]
        private void ErrorMessage(String msg)
        {
            // The Conditional attribute drops calls to this method unless DEBUG is defined, so the
            // box can only appear in such builds.
            MessageBox(IntPtr.Zero, msg, "ExtenderManager", 0);
        }

        /// <summary>
        /// Filled only by EMMessResult, for the names "Load" and "Init".
        /// </summary>
        public string LoadTiming;
        public string InitTiming;
        public double LoadTime;
        public double InitTime;

        //--------------------------------------------------------------------------------------
        private void LoadExtenders()
        {
            // Each pattern is searched separately: with Pattern "*.dll, *.exe" the folder is
            // searched twice. A file that matches both patterns is scanned in both passes, and its
            // registrations are added twice.
            DirectoryInfo   di = new DirectoryInfo(Folder);
            String[]        patterns = Pattern.Split(',');
            foreach(String p in patterns)
            {
                FileInfo[] files = di.GetFiles(p.Trim());
                foreach (FileInfo fi in files)
                {
                    try
                    {
                        // The assembly is loaded by its name, not its path, so it resolves through
                        // the application's normal probing rules rather than directly from Folder.
                        Assembly    tgtAssembly = Assembly.Load(Path.GetFileNameWithoutExtension(fi.Name));
                        Type        iExtReg = typeof(ExtenderRegistration);
                        
                        Type[]      typesInAssembly;
                        try
                        {
                            typesInAssembly = tgtAssembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException ex)
                        {
                            // Where the WPF assemblies are missing, as under Mono, the types
                            // built on them are nulls; they hold no registration.
                            typesInAssembly = ex.Types;
                        }
                        foreach (Type type in typesInAssembly)
                        {
                            // One assembly may hold several registration types, and each one
                            // becomes its own entry. IsSubclassOf looks at the bases only, so a
                            // type whose members cannot be loaded does not stop the search. An
                            // abstract one cannot be created, so it is no entry of its own.
                            if (type != null && !type.IsAbstract && type.IsSubclassOf(iExtReg))
                            {
                                RegInfo     ri = new RegInfo();
                                ri.dllName  = fi.Name;
                                // CreateInstance needs a public parameterless constructor. If it
                                // or GetDependencies throws, the outer catch logs the file and
                                // skips its remaining types; entries already added from that file
                                // stay.
                                ri.xReg     = Activator.CreateInstance(type) as ExtenderRegistration;
                                // Either array may come back null; InitExtenders and
                                // IsRegisterPending then treat the entry as having no dependencies
                                // or publishing nothing.
                                ri.xReg.GetDependencies(out ri.depends, out ri.publish);
                                _regInfo.Add(ri);
                            }
                        }

                    }
                    catch (Exception /*ex*/)
                    {
                        SmartMovieTraceLog.TraceLog("LoadExtenders", "Failed to load " + Path.GetFileName(fi.Name));
                    }
                }
            }
        }
        /// <summary>   Initialize extenders in dependency order.  </summary>
        /// <param name="allowPartlyFailed">   true to allow, false to deny partly failed.  </param>
        private Result InitExtenders(bool allowPartlyFailed)
        {
            Result  result  = Result.Ok;
            int     initCount = 0;
            int     iInitDoneCount = 0;
            // Set after a pass that starts nothing; together with iInitDoneCount of 0, it ends the
            // loop.
            bool    bAgain = false;
            // Each pass starts every entry whose dependencies are no longer published by an entry
            // not yet started. For example, if B depends on "db", A publishes "db" and B comes
            // first, pass one skips B and starts A, and pass two starts B.
            do
            {
                int             i = 0;
                iInitDoneCount = 0;

                for (; i < _regInfo.Count; i++)
                {
                    RegInfo     ri = _regInfo[i];
                    if (ri.bInitDone)
                        continue;
                    if (ri.depends != null)
                    {
                        bool    bDependencyPending = false;
                        foreach (string     dep in ri.depends)
                        {
                            // The assignment inside the test keeps the result for the last
                            // dependency checked, so the loop stops at the first pending one.
                            if (bDependencyPending = IsRegisterPending(dep))
                            {
                                break;
                            }
                        }
                        if (bDependencyPending)
                            continue;
                    }

                    ExtenderRegistration.Error  err;
                    try
                    {
                        err = ri.xReg.Init();
                    }
                    catch (Exception /*ex*/)
                    {
                        err = ExtenderRegistration.Error.Failed;
                    }
                    // Ignored leaves the entry not done. It is tried again only if the current
                    // pass started something, because a pass with no progress ends the loop.
                    if (err == ExtenderRegistration.Error.Ignored)
                    {
                        ri.bInitRetry = true;
                        continue;
                    }

                    // Any result other than Ignored, including Failed or a thrown exception, marks
                    // the entry done, so it counts as started, receives PostInit and is shut down
                    // later.
                    ri.bInitDone = true;
                    iInitDoneCount++;
                    initCount++;
                    // The stored value is the entry's position in _regInfo, which Shutdown uses to
                    // look it up.
                    _initOrder.Add(i);
                }

                // Not out of the while, but just no progress has been made.
                if (iInitDoneCount == 0)
                {
                    bAgain = true;
                }
            }
            while ((initCount < _regInfo.Count) && !((iInitDoneCount == 0) && bAgain));

            // The entries left over were blocked by dependencies that never cleared, such as two
            // entries depending on each other, or they kept returning Ignored.
            if (initCount < _regInfo.Count)
            {
                if (!allowPartlyFailed)
                {
                    result  = Result.Failed;
                }
                else
                {
                    result = Result.PartlyFailed;
                }
            }

            return result;
        }

        //--------------------------------------------------------------------------------------
        private void PostInitExtenders()
        {
            // PostInit runs in _regInfo order, not in start order.
            for (int i = 0; i < _regInfo.Count; i++)
            {
                RegInfo     ri = _regInfo[i];
                if (!ri.bInitDone)
                {
                    continue;
                }
                ri.xReg.PostInit();
            }

        }


        /// <summary>   Query if 'val' is register pending.    </summary>
        /// <param name="val">  The value.  </param>
        /// <returns>   true if register pending, false if not.  </returns>
        private bool IsRegisterPending(string val)
        {
            // A name is pending while some entry not yet started lists it in publish. A name that
            // no entry publishes is never pending, so depending on it does not block.
            bool    bPending = false;
            for (int i = 0; i < _regInfo.Count; i++)
            {
                RegInfo     ri = _regInfo[i];
                if (ri.bInitDone)
                    continue;
                if (ri.publish != null)
                {
                    foreach (string pub in ri.publish)
                    {
                        if (pub == val)
                        {
                            bPending = true;
                            break;
                        }
                    }
                    if (bPending)
                        break;
                }
            }
            return bPending;
        }

        /// <summary>
        /// A Name that is not a string, or a string other than "Load" or "Init", leaves all timing
        /// fields unchanged.
        /// </summary>
        private void EMMessResult(double Time, string Details, object Name)
        {
            string  os = Name as string;
            if(os == "Load")    
            {
                LoadTiming  = Details;
                LoadTime    = Time;
            }
            else if(os == "Init" )
            {
                InitTiming = Details;
                InitTime = Time;
            }
        }

        #endregion



        #endregion

  }

}
