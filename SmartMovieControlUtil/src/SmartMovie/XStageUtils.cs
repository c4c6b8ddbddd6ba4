/*
 * Describes a display monitor in both WPF units and device pixels, found from a point, rectangle,
 * window handle or visual. It also computes a work area that leaves out the taskbar, and
 * translates strings through the application's resources. Screen's static constructor reads
 * multi-monitor support and the screen DPI once. The From methods get a monitor handle through the
 * user32 Monitor functions, or use PRIMARY_MONITOR when multi-monitor support is off. The
 * constructor then fills the bounds and working area, and converts pixels to units by 96/DPI.
 * StringTranslator looks a key up in Application.Current.Resources and falls back to the key
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SmartMovie
{
    public class Screen
    {
        /// <summary>
        /// Set once in the static constructor; when false, every From method yields the primary
        /// screen sized by GetSystemMetrics.
        /// </summary>
        private static bool s_MultiMonitorSupport;
        /// <summary>
        /// Read once by InitDpi and used by every pixel conversion, so a DPI change while the
        /// process runs is not picked up.
        /// </summary>
        private static int s_DpiX;
        private static int s_DpiY;

        public struct POINT
        {
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public class MONITORINFOEX
        {
            /// <summary>
            /// Must be set to the marshalled size before GetMonitorInfo is called, as the
            /// constructor does.
            /// </summary>
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
            /// <summary>
            /// Fixed 32-character buffer for the device name; the constructor trims the trailing
            /// NUL characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szDevice;
        }

        /// <summary>
        /// The From methods pass this as the handle when multi-monitor support is off; the
        /// constructor treats it as the primary screen.
        /// </summary>
        public const int PRIMARY_MONITOR = unchecked((int)0xBAADF00D);
        public const int MONITOR_DEFAULTTOPRIMARY = 0x00000001;
        /// <summary>
        /// With this flag, a point, rect or window that lies on no monitor maps to the nearest one.
        /// </summary>
        public const int MONITOR_DEFAULTTONEAREST = 0x00000002;
        public enum ABMsg : int
        {
            ABM_NEW = 0,
            ABM_REMOVE = 1,
            ABM_QUERYPOS = 2,
            ABM_SETPOS = 3,
            ABM_GETSTATE = 4,
            ABM_GETTASKBARPOS = 5,
            ABM_ACTIVATE = 6,  // lParam == TRUE/FALSE means activate/deactivate
            ABM_GETAUTOHIDEBAR = 7,
            ABM_SETAUTOHIDEBAR = 8,  // this can fail at any time.MUST check the result lParam= TRUE/FALSE  Set/Unset
            ABM_WINDOWPOSCHANGED = 9,
            ABM_SETSTATE = 10	      // lParam = ABS_xxx flags
        }
        public enum ABEdge : int
        {
            ABE_LEFT = 0,
            ABE_TOP = 1,
            ABE_RIGHT = 2,
            ABE_BOTTOM = 3
        }

        [Flags]
        public enum AppBarStates
        {
            AutoHide = 0x01,
            AlwaysOnTop = 0x02
        }

        /// <summary>
        /// Window class name by which GetVirtualWorkArea finds the taskbar; it is set in the static
        /// constructor.
        /// </summary>
        public static string TaskBarName;

        #region APIs incorrectly include this method overload : LPCRECT
        [DllImport("user32.dll", EntryPoint = "MonitorFromWindow")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);
        [DllImport("user32.dll", EntryPoint = "MonitorFromPoint")]
        private static extern IntPtr MonitorFromPoint(POINT pt, int dwFlags);
        [DllImport("user32.dll", EntryPoint = "MonitorFromRect")]
        private static extern IntPtr MonitorFromRect([In] ref RECT rect, int dwFlags);
        #endregion

        [DllImport("user32.dll", EntryPoint = "GetMonitorInfo")]
        private static extern bool GetMonitorInfo(HandleRef hmonitor, [In, Out] MONITORINFOEX monitorInfo);

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int GetSystemMetrics(int nIndex);

        [DllImport("User32.dll", EntryPoint = "GetDC")]
        private static extern IntPtr GetDC(HandleRef hWnd);
        [DllImport("User32.dll", EntryPoint = "ReleaseDC")]
        private static extern int ReleaseDC(HandleRef hWnd, HandleRef hDC);
        [DllImport("GDI32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(HandleRef hDC, int nIndex);


        [DllImport("user32", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("shell32", CallingConvention = CallingConvention.StdCall)]
        public static extern uint SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        static Screen()
        {
            // A nonzero GetSystemMetrics(80) turns on the per-monitor lookups.
            s_MultiMonitorSupport = GetSystemMetrics(80) != 0;
            TaskBarName = "Shell_TrayWnd";
            InitDpi();
        }

        public static Screen FromPoint(Point point)
        {
            // The point is scaled from WPF units to device pixels first; at 144 DPI, (100, 50)
            // becomes (150, 75).
            return FromPixelPoint(ConvertToDevicePixels(point));
        }

        public static Screen FromPixelPoint(Point point)
        {
            // The coordinates are truncated to int before MonitorFromPoint is called.
            if (s_MultiMonitorSupport)
                return new Screen(MonitorFromPoint(new POINT((int)point.X, (int)point.Y), MONITOR_DEFAULTTONEAREST));
            else
                return new Screen(new IntPtr(PRIMARY_MONITOR));
        }

        public static Screen FromRect(Rect rect)
        {
            return FromPixelRect(ConvertToDevicePixels(rect));
        }

        public static Screen FromPixelRect(Rect rect)
        {
            if (s_MultiMonitorSupport)
            {
                // The edges are truncated to int, so a rect from 10.7 to 20.9 is passed as 10 to
                // 20.
                RECT rc = new RECT();
                rc.Left = (int)rect.Left;
                rc.Top = (int)rect.Top;
                rc.Right = (int)rect.Right;
                rc.Bottom = (int)rect.Bottom;
                return new Screen(MonitorFromRect(ref rc, MONITOR_DEFAULTTONEAREST));
            }
            else
            {
                return new Screen(new IntPtr(PRIMARY_MONITOR));
            }
        }

        public static Screen FromVisual(Visual visual)
        {
            // A visual that is not shown anywhere gives null; one shown by a presentation source
            // other than an HwndSource makes the cast throw.
            HwndSource source = (HwndSource)PresentationSource.FromVisual(visual);
            if (source != null)
            {
                IntPtr hwnd = source.Handle;
                return FromHandleInternal(hwnd);
            }
            return null;
        }

        public static Screen FromHandle(IntPtr hwnd)
        {
            return FromHandleInternal(hwnd);
        }

        internal static Screen FromHandleInternal(IntPtr hwnd)
        {
            if (s_MultiMonitorSupport)
                return new Screen(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST));
            else
                return new Screen(new IntPtr(PRIMARY_MONITOR));
        }

        private Rect m_WorkingArea = Rect.Empty;
        private Rect m_PixelWorkingArea = Rect.Empty;
        private Rect m_Bounds = Rect.Empty;
        private Rect m_PixelBounds = Rect.Empty;


        internal Screen(IntPtr monitor)
        {
            m_hMonitor = monitor;
            // Both branches fill only the pixel rectangles; the WPF-unit rectangles are derived
            // from them at the end.
            if (!s_MultiMonitorSupport || m_hMonitor == new IntPtr(PRIMARY_MONITOR))
            {
                m_DeviceName = "DISPLAY";
                m_IsPrimary = true;
                // Without per-monitor data, the working area is the full screen size, taskbar
                // included.
                m_PixelBounds = new Rect(0, 0, GetSystemMetrics(0/*SM_CXSCREEN*/), GetSystemMetrics(1/*SM_CYSCREEN*/));
                m_PixelWorkingArea = m_PixelBounds;
            }
            else
            {
                MONITORINFOEX info = new MONITORINFOEX();
                info.cbSize = Marshal.SizeOf(info);
                // If GetMonitorInfo fails, info keeps its defaults: the device name becomes empty
                // and both rectangles have zero size.
                GetMonitorInfo(new HandleRef(this, m_hMonitor), info);
                m_DeviceName = new string(info.szDevice);
                m_DeviceName = m_DeviceName.TrimEnd('\0');
                m_IsPrimary = (info.dwFlags & /*MONITORINFOF_PRIMARY*/0x00000001) != 0;
                RECT rect = info.rcMonitor;
                // RECT holds edges while Rect takes width and height: a monitor from (1920,0) to
                // (3840,1080) gives Rect(1920, 0, 1920, 1080).
                m_PixelBounds = new Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
                rect = info.rcWork;
                m_PixelWorkingArea = new Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
            }
            // At 120 DPI, a screen 1920 pixels wide becomes 1536 units wide.
            m_Bounds = ConvertFromDevicePixels(m_PixelBounds);
            m_WorkingArea = ConvertFromDevicePixels(m_PixelWorkingArea);
        }

        public string DeviceName
        {
            get
            {
                return m_DeviceName;
            }
        }

        public bool IsPrimary
        {
            get
            {
                return m_IsPrimary;
            }
        }

        public Rect Bounds
        {
            get
            {
                return m_Bounds;
            }
        }

        public Rect PixelBounds
        {
            get
            {
                return m_PixelBounds;
            }
        }

        public Rect WorkingArea
        {
            get
            {
                return m_WorkingArea;
            }
        }

        public Rect PixelWorkingArea
        {
            get
            {
                return m_PixelWorkingArea;
            }
        }

        private IntPtr m_hMonitor;
        private string m_DeviceName;
        private bool m_IsPrimary;

        public int DpiX
        {
            get
            {
                return s_DpiX;
            }
        }

        public int DpiY
        {
            get
            {
                return s_DpiY;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is Screen)
            {
                Screen screen = (Screen)obj;
                // Equality depends only on the monitor handle, so all screens built without
                // multi-monitor support are equal.
                if (m_hMonitor == screen.m_hMonitor)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Hash comes from the monitor handle, as Equals does, so two equal Screens hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return m_hMonitor.GetHashCode();
        }


        public static Point PointToNormalizedScreen(Visual visual, Point relToVisual)
        {
            Point   p;
            try
            {
                // PointToScreen gives device pixels; dividing by the device transform's scale
                // gives WPF units. For example, pixel (300, 150) at scale 1.5 gives (200, 100).
                p = visual.PointToScreen(relToVisual);
                PresentationSource   source = PresentationSource.FromVisual(visual);
                double               x = source.CompositionTarget.TransformToDevice.M11;
                double               y = source.CompositionTarget.TransformToDevice.M22;
                return(new Point(p.X / x, p.Y / y));
            }
            catch (InvalidOperationException)
            {
                // PointToScreen throws this when the visual is not connected to a presentation
                // source. The centre of the main window on screen is returned instead, and it is
                // not divided by any scale.
                Window  wnd = Application.Current.MainWindow;
                p = wnd.PointToScreen(new Point(wnd.Width * 0.5, wnd.Height * 0.5));
            }
            return(p);
        }

        private static void InitDpi()
        {
            int dpiX, dpiY;
            HandleRef hDC = new HandleRef(null, IntPtr.Zero);
            // GetDC with a null window gets the device context of the whole screen; it is released
            // once both values are read.
            hDC = new HandleRef(null, GetDC(hDC));
            dpiX = GetDeviceCaps(hDC, 88/*LOGPIXELSX*/);
            dpiY = GetDeviceCaps(hDC, 90/*LOGPIXELSY*/);
            ReleaseDC(new HandleRef(null, IntPtr.Zero), hDC);
            s_DpiX = dpiX;
            s_DpiY = dpiY;
        }

        private static Rect ConvertFromDevicePixels(Rect rect)
        {
            Point tl = ConvertFromDevicePixels(rect.TopLeft);
            Point br = ConvertFromDevicePixels(rect.BottomRight);
            // The rect is rebuilt from the converted corners, so its width and height scale too.
            return new Rect(tl, br);
        }

        private static Rect ConvertToDevicePixels(Rect rect)
        {
            Point tl = ConvertToDevicePixels(rect.TopLeft);
            Point br = ConvertToDevicePixels(rect.BottomRight);
            return new Rect(tl, br);
        }

        private static Point ConvertFromDevicePixels(Point point)
        {
            // Multiplies by 96/DPI, so at 96 DPI the values stay unchanged.
            point.X = point.X * 96.0 / s_DpiX;
            point.Y = point.Y * 96.0 / s_DpiY;
            return point;
        }
        private static Point ConvertToDevicePixels(Point point)
        {
            point.X = point.X * s_DpiX / 96.0;
            point.Y = point.Y * s_DpiY / 96.0;
            return point;
        }
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        public struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public bool lParam;
        }
        #region public static Rect GetVirtualWorkArea(Rect windowBoundsRect)
        /// <summary>
        /// When the window lies entirely on one monitor, that monitor's working area is returned.
        /// Otherwise the result is the whole virtual screen minus the taskbar, or the whole virtual
        /// screen when no taskbar is found or it auto-hides.
        /// </summary>
        public static Rect GetVirtualWorkArea(Rect windowBoundsRect)
        {
            Screen s;
            s = Screen.FromRect(windowBoundsRect);
            // Both rectangles are truncated to whole units before the containment test, which
            // counts a window that touches the monitor's edges as inside.
            System.Drawing.Rectangle monitorBounds = new System.Drawing.Rectangle((int)s.Bounds.Left, (int)s.Bounds.Top, (int)s.Bounds.Width, (int)s.Bounds.Height);

            System.Drawing.Rectangle windowBounds = new System.Drawing.Rectangle(
                (int)windowBoundsRect.Left, (int)windowBoundsRect.Top, (int)windowBoundsRect.Width, (int)windowBoundsRect.Height);

            if (monitorBounds.Contains(windowBounds))
                return s.WorkingArea;



            // SystemParameters gives the virtual screen spanning all monitors, in WPF units.
            Rect r = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                                   SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);

            // Now we need to work out if there is a taskbar and what size it is.





            IntPtr taskBarHandle = FindWindow(Screen.TaskBarName, null);
            if (taskBarHandle == IntPtr.Zero)
            {
                // No Task bar found
                return r;
            }

            APPBARDATA abd = new APPBARDATA();
            abd.cbSize = Marshal.SizeOf(abd);
            abd.hWnd = taskBarHandle;

            // ABM_GETTASKBARPOS fills abd.rc with the taskbar rectangle in pixels, which GetEdge
            // and the size below use.
            SHAppBarMessage((int)ABMsg.ABM_GETTASKBARPOS, ref abd);
            // The taskbar's size in pixels, taken to the units of the virtual screen rectangle.
            Point bar = ConvertFromDevicePixels(new Point(abd.rc.Right - abd.rc.Left, abd.rc.Bottom - abd.rc.Top));

            // The same abd is passed again; ABM_GETSTATE returns the state flags. An auto-hidden
            // taskbar takes no room, so r is returned whole.
            if (Screen.IsAutoHide((AppBarStates)SHAppBarMessage((int)ABMsg.ABM_GETSTATE, ref abd)))
            {
                return r;
            }

            switch (Screen.GetEdge(abd.rc))
            {
                case (int)Screen.ABEdge.ABE_LEFT:
                    // The taskbar width becomes the left offset. For example, with a taskbar from
                    // 0 to 60 at 96 DPI, X becomes 60 and the width shrinks by 60.
                    r.X = bar.X;   //deal with the X offset
                    r.Width = r.Width - r.X;            //and the width
                    break;
                // For a right or bottom taskbar only the size shrinks and the origin stays put.
                case (int)Screen.ABEdge.ABE_RIGHT:
                    r.Width = r.Width - bar.X;
                    break;
                case (int)Screen.ABEdge.ABE_TOP:
                    // A top taskbar 40 pixels high at 96 DPI sets Y to 40 and shrinks the height
                    // by 40.
                    r.Y = bar.Y;
                    r.Height = r.Height - r.Y;
                    break;
                case (int)Screen.ABEdge.ABE_BOTTOM:
                    r.Height = r.Height - bar.Y;
                    break;
            }
            return r;
        }
        #endregion

        #region public static bool IsAutoHide(AppBarStates abd)
        public static bool IsAutoHide(AppBarStates sHAppRes)
        {
            // Only the AutoHide bit is tested; AlwaysOnTop does not matter.
            return ((sHAppRes & AppBarStates.AutoHide) != 0);
        }
        #endregion
        #region public static int GetEdge(RECT rc)
        public static int GetEdge(RECT rc)
        {
            int nRes = -1;
            // The edge is inferred from shape and position. Top equal to Left means the bar starts
            // at the origin corner; taller than wide is then left, wider than tall is top.
            // Otherwise Top greater than Left means bottom, and anything else means right. For
            // example, (0,1040)-(1920,1080) gives bottom, and a square at the origin falls through
            // to right.
            if (rc.Top == rc.Left && rc.Bottom > rc.Right)
                nRes = (int)ABEdge.ABE_LEFT;

            else if (rc.Top == rc.Left && rc.Bottom < rc.Right)
                nRes = (int)ABEdge.ABE_TOP;

            else if (rc.Top > rc.Left)
                nRes = (int)ABEdge.ABE_BOTTOM;

            else
                nRes = (int)ABEdge.ABE_RIGHT;

            return nRes;
        }
        #endregion
    }

    //=======================================================================
    public class StringTranslator
    {
        public String Translate(String s)
        {
            // If no string resource exists, the key itself comes back.
            return(GetString(s));
        }
        public String Translate(String s, String SearchPrefix)
        {
            // If the lookup misses, GetString returns the prefixed key, which is then replaced by
            // s alone: with prefix "Menu_" and s "Open", a missing "Menu_Open" gives "Open".
            String ret = GetString(SearchPrefix + s);
            if (ret == (SearchPrefix + s))
                ret = s;
            return(ret);
        }
        public static string GetString(String s)
        {
            string ret;
            try
            {
                // The bool result is not needed, because TryGetString sets ret to s on every miss.
                StringTranslator.TryGetString(s, out ret);
            }
            catch (System.IO.FileNotFoundException)
            {
                // Without the WPF assemblies (as under Mono) there is no application to look the
                // key up in, so the key stands for itself, as when Application.Current is null.
                ret = s;
            }
            return (ret);
        }

        static public bool TryGetString(String s, out String str)
        {
            try
            {
                String sCheck = s;
                // Trailing spaces are stripped only from the lookup key; "Save  " is looked up as
                // "Save", but on a miss the untrimmed s comes back.
                while (sCheck.EndsWith(" "))
                    sCheck = sCheck.Remove(sCheck.Length - 1);

                Application app = Application.Current;
                if (app == null)
                {
                    str = s;
                    return (false);
                }
                Object o1 = null;
                try
                {
                    // An exception from the resource lookup leaves o1 null, which leads to the
                    // second attempt below.
                    if (app.Resources.Contains(sCheck))
                        o1 = app.Resources[sCheck];
                }
                catch(Exception /*ex*/)
                {
                }

                if (o1 is String)
                {
                    str = o1 as String;
                    return (true);
                }
                // A resource that is found but is not a string skips the second attempt, and the
                // key itself is returned.
                if (o1 == null)
                {
                    // Second attempt with control characters written as backslash escapes: a key
                    // holding a real newline is looked up with a backslash and n in its place.
                    sCheck = sCheck.Replace("\n", "\\n").Replace("\t", "\\t").Replace("\r", "\\r");
                    try
                    {
                        if (app.Resources.Contains(sCheck))
                            o1 = app.Resources[sCheck];
                    }
                    catch (Exception /*ex*/)
                    {
                    }

                    if (o1 is String)
                    {
                        // The escapes in the found text are turned back into real control
                        // characters.
                        str = ((String)o1).Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r");
                        return (true);
                    }
                }

                str = s;
                return (false);
            }
            catch (Exception /*ex*/)
            {
                // Any other failure ends here; for example, a null s throws in EndsWith and yields
                // a null str with false.
                str = s;
                return false;
            }
        }
    };
}
