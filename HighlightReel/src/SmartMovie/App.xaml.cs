/*
 * Boots the WPF application by hand from Main. It publishes a StartInfo for other components and
 * exits if another process with the same name is already running. It then picks a UI culture from
 * the registry and reads the command-line arguments into that StartInfo. After settings and
 * SmartMovie*.dll extenders are set up, Start looks up the published IDesktop, shows it and blocks
 * in the message loop; when that returns, Main shuts the extenders down. The static StartInfo is
 * the shared state: ParseCommandline fills it, and a script's supported language overrides the
 * culture InitCulture chose, because it runs later.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Text.RegularExpressions;
using SmartMovie;
using Microsoft.Win32;
namespace SmartMovie
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, ControlAppDomain = true)]
    public partial class App : Application
    {
        /// <summary>
        /// InitSettings on this object creates and publishes the settings; Main calls it only after
        /// Init, so command-line parsing is finished first.
        /// </summary>
        BraverenApplication braverenApplication = new BraverenApplication();
        /// <summary>
        /// Static, so Main, the instance methods and the static crash path all work on the one
        /// object that Main publishes before any other start-up step.
        /// </summary>
        private static StartInfo StartInfo = new SmartMovie.StartInfo();
        /// <summary>
        /// Compared by GetProcessCount; it carries no .exe extension because
        /// Process.GetProcessesByName matches names without one.
        /// </summary>
        private static string HighlightReelExeName = "Highlight Reel";

        /// <summary>
        /// Stays null until InitExtenders runs, which is why ShutdownExtenders checks it.
        /// </summary>
        private ExtenderManager _ExtenderManager;

        /// <summary>
        /// Used only to bring the already running instance's main window forward.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "ShowWindow")]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);
        //-----------------------------------------------------------------------------
        #region For CrashHelper
        /// <summary>
        /// Initialize crash handler.
        /// </summary>
        [DllImport("CrashHelper.dll", CharSet = CharSet.Ansi)]
        public static extern void InitCrashHelper();

        /// <summary>
        /// Disable crash handler.
        /// </summary>
        [DllImport("CrashHelper.dll", CharSet = CharSet.Ansi)]
        public static extern void DisableCrashHelper();

        /// <summary>
        /// Called from AppDomainUnhandledException with the current exception pointers and a
        /// cleaned stack text.
        /// </summary>
        [DllImport("CrashHelper.dll", CharSet = CharSet.Ansi)]
        public static extern void ManualReportException(IntPtr ExceptioonPointers, string CallStack, bool AutoExit);

        #endregion
        //-----------------------------------------------------------------------------

        [STAThread]
        public static void Main()
        {
            // The log lives on the static StartInfo, so timings written here and in Start go to
            // the same log.
            PerformanceTestLog testLog = StartInfo.Log;
            testLog.StartWatch();
            testLog.OutputLog("App init start");
            // First, publish start-up information
            PublicInterface.Publish(StartInfo as IStartInfo);

            App app = new App();

            // A count above one means this process is a second instance; GetProcessCount has
            // already shown the first one's window when exactly two exist, so this one returns
            // before touching culture, settings or extenders.
            if (app.GetProcessCount(HighlightReelExeName, true) > 1)
            {
                return;
            }
            // Runs before Init because ParseCommandline may replace the UI culture chosen here
            // with a script's language.
            app.InitCulture();

            if (!app.Init())
            {
                return;
            }

            // Settings are published before the extenders initialize and before Start looks up the
            // desktop.
            app.InitSettings();

            testLog.StartWatch();
            app.InitExtenders();
            testLog.OutputLog("\tapp.InitExtenders:{0}ms", testLog.ElapsedTime);

            testLog.OutputLog("App init done, use time:{0}ms", testLog.TotalElapsedTime);

            // Returns only after the message loop ends, then falls through to shutting the
            // extenders down.
            app.Start();

            // after exit
            app.ShutdownExtenders();
        }

        private bool Init()
        {
            ParseCommandline();
            return true;
        }
        public void Start()
        {
            IDesktop desktop = PublicInterface.Get<IDesktop>();
            // Without an IDesktop there is no window to show or run, so Main goes on to shut the
            // plug-ins down.
            if (desktop != null)
            {
                desktop.Start();
                desktop.SetWindowShown();
                StartInfo.Log.OutputLog("Window shown, use total time:{0}ms",StartInfo.Log.TotalElapsedTime);

                // Application.Run blocks here until the application shuts down, so Start returns
                // only after that.
                Run();
            }
        }
        /// <summary>
        /// Returns how many running processes are named ProcessName, this one included. With
        /// bSetFocus and exactly two matches it picks the one whose Id differs from the current
        /// process and shows that one's main window; with three or more nothing is shown, though
        /// the count still makes Main exit.
        /// </summary>
        private int GetProcessCount(string ProcessName, bool bSetFocus)
        {
            Process[] theProcess = Process.GetProcessesByName(ProcessName);
            if (bSetFocus && theProcess.Length == 2)
            {
                Process CurProcess = Process.GetCurrentProcess();
                IntPtr handle;
                if (theProcess[0].Id == CurProcess.Id)
                {
                    handle = theProcess[1].MainWindowHandle;
                }
                else
                {
                    handle = theProcess[0].MainWindowHandle;
                }
                ShowWindow(handle, 1);
            }
            return theProcess.Length;
        }

        private void InitExtenders()
        {
            // Extender files are chosen by the SmartMovie*.dll pattern, which is set before
            // Initialize runs.
            _ExtenderManager = new ExtenderManager();
            _ExtenderManager.Pattern = "SmartMovie*.dll";
            _ExtenderManager.Initialize(true);
        }

        private void InitSettings()
        {
            braverenApplication.InitSettings();
        }

        private void ShutdownExtenders()
        {
            if (_ExtenderManager != null)
            {
                _ExtenderManager.Shutdown();
            }
        }

        /// <summary>
        /// Reads every argument after index 0, which is the executable path. An existing file
        /// ending in .xml, in any letter case, is read as a project script into StartInfo; -DEBUG
        /// and -UNLIMIT, matched case-sensitively, set flags. Afterwards it applies the script's
        /// language and starts the crash helper, so it must run after InitCulture.
        /// </summary>
        private void ParseCommandline()
        {
            StartInfo start = StartInfo;
            //process command line parameter
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i];
                if (File.Exists(arg) && Path.GetExtension(arg).ToLower() == ".xml")
                {
                    try
                    {   //command script file
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, external DTDs and entities referenced by the script
                        // are not fetched.
                        doc.XmlResolver = null;
                        doc.Load(arg);
                        // A missing element or attribute below throws through a null reference,
                        // and a bad number fails to parse. The catch swallows either, so
                        // HasStartInfo stays false while fields assigned before the failure keep
                        // their values.
                        XmlElement proj = doc.SelectSingleNode("VSSProjectSetting") as XmlElement;
                        //project language ID
                        if (proj.HasAttribute("Language") && start.Language == 0)
                        {
                            // Only the first script that gives a language sets it, because later
                            // scripts see a non-zero Language.
                            start.Language = int.Parse(proj.Attributes["Language"].Value);
                        }
                        XmlElement video = proj.SelectSingleNode("VideoSettings") as XmlElement;
                        // Width, height and frame rate parse with the thread's current culture,
                        // unlike AspectRatio below, which parses with culture 1033 so a dot is
                        // always the decimal separator.
                        start.Width = double.Parse(video.SelectSingleNode("FrameWidth").Attributes["value"].Value);
                        start.Height = double.Parse(video.SelectSingleNode("FrameHeight").Attributes["value"].Value);
                        // The stored rate is divided by 1000: a value of 29970 becomes 29.97.
                        start.FrameRate = double.Parse(video.SelectSingleNode("FrameRate").Attributes["value"].Value) / 1000.0;
                        start.AspectRatio = double.Parse(video.SelectSingleNode("AspectRatio").Attributes["value"].Value,
                            new CultureInfo(1033));     //change . to , decimal
                        // medias
                        XmlElement medias = proj.SelectSingleNode("MediaFiles") as XmlElement;
                        start.FolderName = medias.Attributes["name"].Value;
                        List<string> assetsList = new List<string>();
                        // Only element children carrying a value attribute become assets, in
                        // document order; text, comments and other elements are skipped.
                        foreach (XmlNode child in medias.ChildNodes)
                        {
                            XmlElement element = child as XmlElement;
                            if (element != null && element.HasAttribute("value"))
                            {
                                assetsList.Add(element.Attributes["value"].Value);
                            }
                        }
                        // Replaces any asset list from an earlier script on the command line
                        // rather than adding to it.
                        start.Assets = assetsList.ToArray();
                        //
                        XmlElement output = proj.SelectSingleNode("OutputFile") as XmlElement;
                        start.OutFile = output.Attributes["value"].Value;
                        //
                        XmlElement settings = proj.SelectSingleNode("HRSettings") as XmlElement;
                        XmlElement handler = settings.SelectSingleNode("CrashHandlerStatus") as XmlElement;
                        // bool.Parse accepts only true or false, in any letter case, so any other
                        // text sends control to the catch.
                        start.EnableCrashHandler = bool.Parse(handler.Attributes["Enable"].Value);
                        // Flag it
                        start.HasStartInfo = true;
                    }
                    catch (Exception e)
                    {
                    }
                }
                else if (arg == "-DEBUG")
                {// Only debug or special use
                    StartInfo.EnableLog = true;
                }
                else if (arg == "-UNLIMIT")
                {// only for special use
                    StartInfo.UnLimit = true;
                }
            }
            //-------------------------------------------------
            if (start.HasStartInfo)
            {
                // A script language overrides the culture InitCulture chose when it is one of the
                // supported languages; any other number keeps InitCulture's choice.
                if (start.Language != 0 && CheckLanguageSupport(start.Language))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(start.Language);
                }
            }
            //-------------------------------------------------
            // Crash Handler - check if its DLL is existed
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            // Looks beside the entry assembly rather than in the working directory, so the helper
            // is found whatever folder the app was started from.
            string dllPath = Path.Combine(Path.GetDirectoryName(entryAssembly.Location), "CrashHelper.dll");
            if (File.Exists(dllPath))
            {
                //Initial crash helper
                InitCrashHelper();
                // The helper is always started when its DLL is present, then switched off unless a
                // script loaded completely and enabled it. The unhandled-exception hook below is
                // attached in either case.
                if (!start.HasStartInfo || !start.EnableCrashHandler)
                {
                    DisableCrashHelper();
                }

                // The crash helper not support .NET unhandled crash at this time, so we capture the report here
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomainUnhandledException);
            }
        }
        #region Culture
        /// <summary>
        /// Chooses the thread's UI culture from two registry values: a numeric Language under the
        /// local-machine key, then a two-letter CustomizeUI code under the current-user key that
        /// replaces it. A mapped code changes lang but keeps bParseOK as the Language read left it,
        /// so it only takes effect when Language parsed. An unmapped code forces the fallback. For
        /// example, Language "1041" with CustomizeUI "DE" ends as 1031, while CustomizeUI "XX"
        /// gives 1033.
        /// </summary>
        private void InitCulture()
        {
            // read setting's culture from registry
            string vss_ts_setting_lm_key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Cyrofen\Highlight Reel";
            string vss_to_setting_cu_key = @"HKEY_CURRENT_USER\SOFTWARE\Valvoza Systems\Cyrofen VideoStudio Pro\24.0";

            // The default " " is returned when the Language value is missing, and it fails to
            // parse; a missing CustomizeUI value gives null and leaves the Language value to stand.
            object vssLang = Registry.GetValue(vss_ts_setting_lm_key, "Language", " ");
            object CusLang = Registry.GetValue(vss_to_setting_cu_key, "CustomizeUI", null);
            int lang = 0;
            bool bParseOK = false;
            // The is-string checks also skip a value stored as a number, which Registry.GetValue
            // returns as an int rather than a string.
            if (vssLang != null && vssLang is string)
            {
                //First to read VSS's value
                bParseOK = int.TryParse(vssLang as string, out lang);
            }
            if (CusLang != null && CusLang is string)
            {
                //To associate with VSS with same base language
                if ((CusLang as string) == "EN")
                {
                    lang = 1033;
                }
                else if ((CusLang as string) == "CT")
                {
                    lang = 1028;
                }
                else if ((CusLang as string) == "DE")
                {
                    lang = 1031;
                }
                else if ((CusLang as string) == "FR")
                {
                    lang = 1036;
                }
                else if ((CusLang as string) == "IT")
                {
                    lang = 1040;
                }
                else if ((CusLang as string) == "JP")
                {
                    lang = 1041;
                }
                else if ((CusLang as string) == "NL")
                {
                    lang = 1043;
                }
                else if ((CusLang as string) == "CS")
                {
                    lang = 2052;
                }
                else
                {
                    bParseOK = false;
                }
            }
            // A parsed value must still be in CheckLanguageSupport's list; a number such as 1042
            // parses but ends in the 1033 fallback.
            bParseOK = bParseOK ? CheckLanguageSupport(lang) : bParseOK;
            if (bParseOK)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            }
            else
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(1033);
            }
        }
        /// <summary>
        /// Returns true only for the ten identifiers listed; zero and every other number give
        /// false.
        /// </summary>
        private bool CheckLanguageSupport(int number)
        {
            bool isSupport = false;
            switch (number)
            {
                case 1028: //Traditional Chinese
                case 1031: // Deutsch
                case 1033: //English
                case 1034://Spanish
                case 1036://French
                case 1040://Italian
                case 1041://Japanese
                case 1043://Dutch
                case 2052://Simplify Chinese
                case 3082: //Spanish modern sort
                    isSupport = true;
                    break;
                default:
                    break;
            }
            return isSupport;
        }
        #endregion
        #region For CrashHelper
        /// <summary>
        /// UnhandledException event.
        /// </summary>
        private static void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // call report exception.
            Exception exception = e.ExceptionObject as Exception;

            // An object thrown that is not an Exception is not reported.
            if (exception != null)
            {
                // Builds one text from the outer stack trace followed by each inner exception's,
                // outermost first, separated by a dashed line; a null trace adds nothing.
                string stackDescription = exception.StackTrace;
                Exception inner = exception.InnerException;
                while (inner != null)
                {
                    stackDescription += "\n------------------------\n";
                    stackDescription += inner.StackTrace;
                    inner = inner.InnerException;
                }

                // Removes the three-space indent and the word after it from each frame, so "   at
                // Foo.Bar()" becomes "Foo.Bar()"; the next step then turns CRLF into LF.
                Regex r = new Regex(@"\s{3}\w+\s");
                stackDescription = r.Replace(stackDescription, "");
                Regex r1 = new Regex(@"\r\n");
                stackDescription = r1.Replace(stackDescription, "\n");
                // The last argument is true only when no debugger is attached.
                ManualReportException(Marshal.GetExceptionPointers(), stackDescription, !Debugger.IsAttached);
            }
        }
        #endregion
    }

    /// <summary>
    /// Start-up values shared through PublicInterface as IStartInfo; Language 0 means no language
    /// has been given.
    /// </summary>
    public class StartInfo : IStartInfo
    {
        private PerformanceTestLog log = new PerformanceTestLog("Highlight Reel");
        public StartInfo()
        {
            Language = 0;
        }

        public PerformanceTestLog Log
        {
            get { return log; }
        }

        #region IPublicInterface
        public string Description { get { return "StartInfo"; } }
        #endregion

        /// <summary>
        /// Set true only after a script was read through to its end without an exception, so the
        /// other script fields are complete only when it is true.
        /// </summary>
        public bool HasStartInfo { get; set; }
        public string FolderName { get; set; }
        public string[] Assets { get; set; }
        public string OutFile { get; set; }

        public double Width { get; set; }
        public double Height { get; set; }
        public double FrameRate { get; set; }
        public double AspectRatio { get; set; }
        public int Language { get; set; }

        public bool EnableLog { get; set; }
        public bool UnLimit { get; set; }
        public bool EnableCrashHandler { get; set; }
    }
}
