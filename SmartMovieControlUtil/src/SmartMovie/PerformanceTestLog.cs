using System;
using System.Diagnostics;

namespace SmartMovie
{
    /// <summary>
    /// Start-up timing log. The watch is restarted by StartWatch while the total time runs from
    /// creation; lines are written only when the start info's EnableLog (-DEBUG) is on.
    /// </summary>
    public class PerformanceTestLog
    {
        private readonly string _name;
        private readonly Stopwatch _watch = new Stopwatch();
        private readonly Stopwatch _totalWatch = Stopwatch.StartNew();

        public PerformanceTestLog(string name)
        {
            _name = name;
        }

        public long ElapsedTime
        {
            get { return _watch.ElapsedMilliseconds; }
        }

        public long TotalElapsedTime
        {
            get { return _totalWatch.ElapsedMilliseconds; }
        }

        public void StartWatch()
        {
            _watch.Restart();
        }

        public void OutputLog(string format, params object[] args)
        {
            IStartInfo startInfo = PublicInterface.Get<IStartInfo>();
            if (startInfo != null && startInfo.EnableLog)
            {
                Trace.WriteLine(_name + ": " + string.Format(format, args));
            }
        }
    }

    public static class SmartMovieTraceLog
    {
        public static void TraceLog(string where, string text)
        {
            Trace.WriteLine(where + ": " + text);
        }
    }

    public delegate void CloseEventHandler(object sender, EventArgs e);
}
