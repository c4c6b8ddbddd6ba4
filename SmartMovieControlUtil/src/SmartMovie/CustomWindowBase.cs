/*
 * Provides a WPF window base that joins in Win32 message handling to control how it maximizes and
 * resizes. Once the handle exists, SourceInitialized registers the window in a static handle map
 * and hooks WindowProc. WM_GETMINMAXINFO then sizes the maximized window to its monitor's work
 * area in device pixels, converts MinWidth/MinHeight to pixels and trims a pixel for an
 * auto-hidden taskbar, while WM_SIZING clamps drag-resizing to MaxWidth/MaxHeight. Loaded pulls a
 * window that lies on no monitor back onto the nearest work area, and Closed removes it from the
 * map. The public Header_* handlers and Maximize_Click give a title area double-click maximize,
 * drag-move and drag-to-restore, with IsMaximized mirroring WindowState.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace SmartMovie
{
    public class CustomWindowBase : Window
    {
        /// <summary>
        /// Defaults to true and is read only by the double-click check in
        /// Header_MouseLeftButtonDown; Maximize_Click toggles the state regardless of it.
        /// </summary>
        private static readonly DependencyProperty CanMaximizeProperty = DependencyProperty.Register("CanMaximize", typeof(bool), typeof(CustomWindowBase), new UIPropertyMetadata(true));
        /// <summary>
        /// Set in Window_SourceInitialized; WM_SIZING uses its CompositionTarget to convert DIP
        /// limits to device pixels and skips clamping while it is null.
        /// </summary>
        private HwndSource m_HwndSource;
        /// <summary>
        /// Win32 message numbers that WindowProc compares against.
        /// </summary>
        private const int WM_GETMINMAXINFO = 36;
        private const int WM_EXITSIZEMOVE = 562;
        private const int WM_SIZING = 532;
        private const int WM_WINDOWPOSCHANGING = 70;
        private const int WM_WINDOWPOSCHANGED = 71;
        /// <summary>
        /// Last monitor info fetched in WmGetMinMaxInfo; while the window is minimized it is
        /// reused, so the maximized geometry comes from the monitor seen before minimizing.
        /// </summary>
        private CustomWindowBase.MONITORINFO _monitorInfo;
        /// <summary>
        /// Cursor position, relative to the window, of a single header press made while maximized;
        /// (0,0) means no press is pending, so a press exactly at the window's top-left corner
        /// cannot start drag-to-restore.
        /// </summary>
        private Point mouseDelta;
        /// <summary>
        /// MonitorFromWindow flag under which the call returns zero when the window intersects no
        /// monitor.
        /// </summary>
        private const int MONITOR_DEFAULTTONULL = 0;
        /// <summary>
        /// Shared by every instance and keyed by window handle; filled in SourceInitialized,
        /// emptied in Closed, and checked by WmGetMinMaxInfo before it applies per-window minimum
        /// sizes.
        /// </summary>
        private static Dictionary<IntPtr, CustomWindowBase> windows = new Dictionary<IntPtr, CustomWindowBase>();
        /// <summary>
        /// Kept in step with WindowState by SourceInitialized and StateChanged so it can be bound;
        /// setting it does not change the window state.
        /// </summary>
        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.Register(nameof(IsMaximized), typeof(bool), typeof(CustomWindowBase), new PropertyMetadata(false));
        [StructLayout(LayoutKind.Sequential)]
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
        /// <summary>
        /// A class rather than a struct so GetMonitorInfo receives it by reference and fills it;
        /// cbSize is preset to the marshaled size, which the call needs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            public int cbSize = Marshal.SizeOf(typeof(CustomWindowBase.MONITORINFO));
            public CustomWindowBase.RECT rcMonitor;
            public CustomWindowBase.RECT rcWork;
            public int dwFlags;
        }
        /// <summary>
        /// Win32 rectangle of four edge coordinates; ==, Equals and GetHashCode all work from the
        /// four edges, and ToString prints Empty when every edge is zero.
        /// </summary>
        public struct RECT
        {
            public static readonly CustomWindowBase.RECT Empty;
            public int left;
            public int top;
            public int right;
            public int bottom;
            public int Width
            {
                get
                {
                    return Math.Abs(this.right - this.left);
                }
            }
            public int Height
            {
                get
                {
                    return this.bottom - this.top;
                }
            }
            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }
            public RECT(CustomWindowBase.RECT rcSrc)
            {
                this.left = rcSrc.left;
                this.top = rcSrc.top;
                this.right = rcSrc.right;
                this.bottom = rcSrc.bottom;
            }
            /// <summary>
            /// True when there is no area, e.g. left 10 and right 10 give zero width.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return this.left >= this.right || this.top >= this.bottom;
                }
            }
            public override string ToString()
            {
                if (this == CustomWindowBase.RECT.Empty)
                    return "RECT {Empty}";
                return "RECT { left : " + this.left.ToString() + " / top : " + this.top.ToString() + " / right : " + this.right.ToString() + " / bottom : " + this.bottom.ToString() + " }";
            }
            public override bool Equals(object obj)
            {
                if (!(obj is CustomWindowBase.RECT))
                    return false;
                return this == (CustomWindowBase.RECT)obj;
            }
            public override int GetHashCode()
            {
                return this.left.GetHashCode() + this.top.GetHashCode() + this.right.GetHashCode() + this.bottom.GetHashCode();
            }
            public static bool operator ==(CustomWindowBase.RECT rect1, CustomWindowBase.RECT rect2)
            {
                return rect1.left == rect2.left && rect1.top == rect2.top && rect1.right == rect2.right && rect1.bottom == rect2.bottom;
            }
            public static bool operator !=(CustomWindowBase.RECT rect1, CustomWindowBase.RECT rect2)
            {
                return !(rect1 == rect2);
            }
        }
        /// <summary>
        /// Mirrors the MINMAXINFO layout Windows passes by pointer with WM_GETMINMAXINFO; the field
        /// order must stay as is because it is marshaled sequentially.
        /// </summary>
        public struct MINMAXINFO
        {
            public CustomWindowBase.POINT ptReserved;
            public CustomWindowBase.POINT ptMaxSize;
            public CustomWindowBase.POINT ptMaxPosition;
            public CustomWindowBase.POINT ptMinTrackSize;
            public CustomWindowBase.POINT ptMaxTrackSize;
        }
        /// <summary>
        /// Four-int rectangle read from, and written back to, the WM_SIZING lParam.
        /// </summary>
        private struct wRECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
        public bool CanMaximize
        {
            get
            {
                return (bool)this.GetValue(CustomWindowBase.CanMaximizeProperty);
            }
            set
            {
                this.SetValue(CustomWindowBase.CanMaximizeProperty, value);
            }
        }
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The handle exists only from SourceInitialized on, which is why registration and the
            // hook happen here.
            IntPtr HWND = new WindowInteropHelper(this).Handle;
            // Dictionary.Add throws ArgumentException if this handle is already registered.
            CustomWindowBase.windows.Add(HWND, this);
            // Stored before the hook is added, so WM_SIZING can convert limits from its first
            // message on.
            this.m_HwndSource = HwndSource.FromHwnd(HWND);
            HwndSource.FromHwnd(HWND).AddHook(new HwndSourceHook(this.WindowProc));
            // Sets the starting value; afterwards Window_StateChanged keeps it in step.
            this.IsMaximized = this.WindowState == WindowState.Maximized;
        }
        /// <summary>
        /// Sees every message to the window: answers WM_GETMINMAXINFO itself and marks it handled,
        /// rewrites the proposed rectangle for WM_SIZING without marking it handled, and returns
        /// zero in all cases.
        /// </summary>
        protected virtual IntPtr WindowProc(
          IntPtr hwnd,
          int msg,
          IntPtr wParam,
          IntPtr lParam,
          ref bool handled)
        {
            switch (msg)
            {
                case WM_GETMINMAXINFO:
                    this.WmGetMinMaxInfo(hwnd, lParam);
                    // Marking it handled stops WPF's own processing, so the values WmGetMinMaxInfo
                    // wrote stand.
                    handled = true;
                    break;
                case WM_SIZING:
                    if (this.m_HwndSource != null)
                    {
                        CustomWindowBase.wRECT rect = (CustomWindowBase.wRECT)Marshal.PtrToStructure(lParam, typeof(CustomWindowBase.wRECT));
                        // The proposed size and the limit are both compared in device pixels, the
                        // units of the rectangle the deltas are applied to.
                        Point size = new Point(rect.Right - rect.Left, rect.Bottom - rect.Top);
                        Point limitedSize = size;
                        // Example: MaxWidth 800 at 144 DPI transforms to 1200 device pixels.
                        Point maxSize = this.m_HwndSource.CompositionTarget.TransformToDevice.Transform(new Point(this.MaxWidth, this.MaxHeight));
                        // Only a positive, finite maximum clamps; the WPF default of infinity
                        // leaves the size as proposed.
                        if (this.MaxWidth > 0.0 && !double.IsInfinity(this.MaxWidth) && size.X > maxSize.X)
                            limitedSize.X = maxSize.X;
                        if (this.MaxHeight > 0.0 && !double.IsInfinity(this.MaxHeight) && size.Y > maxSize.Y)
                            limitedSize.Y = maxSize.Y;
                        // Example at 96 DPI: MaxWidth 800 and a proposed width of 850 give deltaX
                        // 50; under the limit both deltas are zero and the rectangle is written
                        // back unchanged.
                        int deltaX = (int)size.X - (int)limitedSize.X;
                        int deltaY = (int)size.Y - (int)limitedSize.Y;
                        // wParam names the edge being dragged, from WMSZ_LEFT (1) to
                        // WMSZ_BOTTOMRIGHT (8); the excess comes off that edge so the opposite
                        // edge stays put, e.g. dragging the left edge moves Left right by deltaX.
                        switch ((int)wParam)
                        {
                            case 1:
                                rect.Left += deltaX;
                                break;
                            case 2:
                                rect.Right -= deltaX;
                                break;
                            case 3:
                                rect.Top += deltaY;
                                break;
                            case 4:
                                rect.Top += deltaY;
                                rect.Left += deltaX;
                                break;
                            case 5:
                                rect.Top += deltaY;
                                rect.Right -= deltaX;
                                break;
                            case 6:
                                rect.Bottom -= deltaY;
                                break;
                            case 7:
                                rect.Bottom -= deltaY;
                                rect.Left += deltaX;
                                break;
                            case 8:
                                rect.Bottom -= deltaY;
                                rect.Right -= deltaX;
                                break;
                        }
                        // Writing the rectangle back to lParam is what makes Windows use the
                        // clamped size.
                        Marshal.StructureToPtr(rect, lParam, true);
                    }
                    break;
                case WM_EXITSIZEMOVE:
                    break;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// Fills the MINMAXINFO Windows passes: maximized position and size from the monitor's work
        /// area, minimum track size from MinWidth/MinHeight scaled by DPI, and maximum track
        /// limits, then writes it back to lParam.
        /// </summary>
        private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            CustomWindowBase.MINMAXINFO minMaxInfo = (CustomWindowBase.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(CustomWindowBase.MINMAXINFO));
            // This picks the nearest monitor, so a handle is returned even when the window is
            // off-screen.
            IntPtr monitor = CustomWindowBase.MonitorFromWindow(hwnd, Screen.MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero)
            {
                // While minimized the cached monitor info is reused if there is one; the first
                // call always queries.
                if (this.WindowState != WindowState.Minimized || this._monitorInfo == null)
                {
                    CustomWindowBase.MONITORINFO lpmi = new CustomWindowBase.MONITORINFO();
                    CustomWindowBase.GetMonitorInfo(monitor, lpmi);
                    this._monitorInfo = lpmi;
                }
                CustomWindowBase.RECT rectWorkArea = this._monitorInfo.rcWork;
                CustomWindowBase.RECT rectMonitorArea = this._monitorInfo.rcMonitor;
                // The maximized position is relative to the monitor's origin: a 1920x1080 monitor
                // at 0,0 with a 60-pixel taskbar on the left has work-area left 60, giving
                // ptMaxPosition.x 60 and ptMaxSize.x 1860.
                minMaxInfo.ptMaxPosition.x = Math.Abs(rectWorkArea.left - rectMonitorArea.left);
                minMaxInfo.ptMaxPosition.y = Math.Abs(rectWorkArea.top - rectMonitorArea.top);
                minMaxInfo.ptMaxSize.x = Math.Abs(rectWorkArea.right - rectWorkArea.left);
                minMaxInfo.ptMaxSize.y = Math.Abs(rectWorkArea.bottom - rectWorkArea.top);
                // Per-window limits apply only while the handle is in the map, which Closed
                // empties.
                if (CustomWindowBase.windows.ContainsKey(hwnd))
                {
                    // The Graphics object is used only to read the DPI of the window's device
                    // context.
                    System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(hwnd);
                    float dpiX = graphics.DpiX;
                    float dpiY = graphics.DpiY;
                    graphics.Dispose();
                    // MinWidth in DIPs is scaled by DPI/96, e.g. 400 at 144 DPI gives 600 pixels;
                    // Convert.ToInt16 rounds and throws OverflowException above 32767.
                    minMaxInfo.ptMinTrackSize.x = Convert.ToInt16(CustomWindowBase.windows[hwnd].MinWidth * (dpiX / 96f));
                    minMaxInfo.ptMinTrackSize.y = Convert.ToInt16(CustomWindowBase.windows[hwnd].MinHeight * (dpiY / 96f));
                    // The work area is already in device pixels, so the max track size takes it
                    // as it is.
                    minMaxInfo.ptMaxTrackSize.y = minMaxInfo.ptMaxSize.y;
                    // Width is capped to the work area only while maximized; otherwise the maximum
                    // track width Windows supplied is kept.
                    if (this.WindowState == WindowState.Maximized)
                        minMaxInfo.ptMaxTrackSize.x = minMaxInfo.ptMaxSize.x;
                    minMaxInfo = this.AdjustWorkingAreaForAutoHide(monitor, minMaxInfo);
                }
            }
            Marshal.StructureToPtr(minMaxInfo, lParam, true);
        }
        /// <summary>
        /// Trims one pixel from the maximized area on the taskbar's edge when the taskbar is
        /// auto-hidden on this same monitor; in every other case mmi comes back unchanged.
        /// </summary>
        private CustomWindowBase.MINMAXINFO AdjustWorkingAreaForAutoHide(
          IntPtr monitor,
          CustomWindowBase.MINMAXINFO mmi)
        {
            IntPtr taskBarHandle = Screen.FindWindow(Screen.TaskBarName, null);
            if (taskBarHandle == IntPtr.Zero)
                return mmi;
            IntPtr hmonitor = CustomWindowBase.MonitorFromWindow(taskBarHandle, Screen.MONITOR_DEFAULTTONEAREST);
            // A taskbar on another monitor leaves this monitor's values alone.
            if (!monitor.Equals(hmonitor))
                return mmi;
            Screen.APPBARDATA pData;
            pData = default(Screen.APPBARDATA);
            pData.cbSize = Marshal.SizeOf<Screen.APPBARDATA>(pData);
            pData.hWnd = taskBarHandle;
            // ABM_GETTASKBARPOS fills pData.rc with the taskbar rectangle used for the
            // edge.
            Screen.SHAppBarMessage((int)Screen.ABMsg.ABM_GETTASKBARPOS, ref pData);
            int edge = Screen.GetEdge(pData.rc);
            // ABM_GETSTATE: without auto-hide the work area already excludes the taskbar.
            if (!Screen.IsAutoHide((Screen.AppBarStates)Screen.SHAppBarMessage((int)Screen.ABMsg.ABM_GETSTATE, ref pData)))
                return mmi;
            // Left and top edges move the position in by one pixel and shrink the size; right and
            // bottom only shrink the size, e.g. a bottom taskbar on a 1080-pixel-high work area
            // gives ptMaxSize.y 1079.
            switch (edge)
            {
                case (int)Screen.ABEdge.ABE_LEFT:
                    ++mmi.ptMaxPosition.x;
                    --mmi.ptMaxTrackSize.x;
                    --mmi.ptMaxSize.x;
                    break;
                case (int)Screen.ABEdge.ABE_TOP:
                    ++mmi.ptMaxPosition.y;
                    --mmi.ptMaxTrackSize.y;
                    --mmi.ptMaxSize.y;
                    break;
                case (int)Screen.ABEdge.ABE_RIGHT:
                    --mmi.ptMaxSize.x;
                    --mmi.ptMaxTrackSize.x;
                    break;
                case (int)Screen.ABEdge.ABE_BOTTOM:
                    --mmi.ptMaxSize.y;
                    --mmi.ptMaxTrackSize.y;
                    break;
                default:
                    return mmi;
            }
            return mmi;
        }
        [DllImport("user32", EntryPoint = "GetMonitorInfo")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, CustomWindowBase.MONITORINFO lpmi);
        [DllImport("User32", EntryPoint = "MonitorFromWindow")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);
        /// <summary>
        /// Break follows Remove at once, so the enumerator of the changed dictionary is never
        /// advanced, which would throw.
        /// </summary>
        private void WindowBase_Closed(object sender, EventArgs e)
        {
            foreach (KeyValuePair<IntPtr, CustomWindowBase> window in CustomWindowBase.windows)
            {
                if (window.Value == this)
                {
                    CustomWindowBase.windows.Remove(window.Key);
                    break;
                }
            }
        }
        public bool IsMaximized
        {
            get
            {
                return (bool)this.GetValue(CustomWindowBase.IsMaximizedProperty);
            }
            set
            {
                this.SetValue(CustomWindowBase.IsMaximizedProperty, value);
            }
        }
        private void Window_StateChanged(object sender, EventArgs e)
        {
            this.IsMaximized = this.WindowState == WindowState.Maximized;
        }
        /// <summary>
        /// Static, so it works on sender: a window on no monitor (MONITOR_DEFAULTTONULL gives zero)
        /// is moved to the top-left of the nearest monitor's work area and shrunk to fit it; a
        /// window on any monitor is left alone.
        /// </summary>
        private static void WindowBase_Loaded(object sender, EventArgs e)
        {
            Window window = sender as Window;
            IntPtr HWND = new WindowInteropHelper(window).Handle;
            if (!(CustomWindowBase.MonitorFromWindow(HWND, MONITOR_DEFAULTTONULL) == IntPtr.Zero))
                return;
            IntPtr monitor = CustomWindowBase.MonitorFromWindow(HWND, Screen.MONITOR_DEFAULTTONEAREST);
            if (!(monitor != IntPtr.Zero))
                return;
            CustomWindowBase.MONITORINFO lpmi = new CustomWindowBase.MONITORINFO();
            CustomWindowBase.GetMonitorInfo(monitor, lpmi);
            CustomWindowBase.RECT rcWork = lpmi.rcWork;
            // Example: an actual width of 2000 on a work area 1920 wide sets Width to 1920.
            if (window.ActualWidth > rcWork.Width)
                window.Width = rcWork.Width;
            if (window.ActualHeight > rcWork.Height)
                window.Height = rcWork.Height;
            window.Left = rcWork.left;
            window.Top = rcWork.top;
        }
        /// <summary>
        /// Only subscribes to events; work that needs the handle waits for SourceInitialized.
        /// </summary>
        public CustomWindowBase()
        {
            this.SourceInitialized += new EventHandler(this.Window_SourceInitialized);
            this.Closed += new EventHandler(this.WindowBase_Closed);
            this.StateChanged += new EventHandler(this.Window_StateChanged);
            this.Loaded += new RoutedEventHandler(CustomWindowBase.WindowBase_Loaded);
        }
        /// <summary>
        /// Any multi-click toggles maximize if CanMaximize and does nothing otherwise; a single
        /// click records the press while maximized, for Header_MouseMove to restore on drag, or
        /// starts DragMove on a normal window.
        /// </summary>
        public void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1 && this.CanMaximize)
            {
                this.Maximize_Click(sender, new RoutedEventArgs());
            }
            else
            {
                if (e.ClickCount != 1)
                    return;
                if (this.WindowState == WindowState.Maximized)
                    this.mouseDelta = e.GetPosition(this);
                else if (e.LeftButton == MouseButtonState.Pressed)
                    this.DragMove();
            }
        }
        public void Header_MouseMove(object sender, MouseEventArgs e)
        {
            // Acts only while maximized with a press recorded.
            if (this.WindowState != WindowState.Maximized || this.mouseDelta.X == 0.0 && this.mouseDelta.Y == 0.0)
                return;
            Vector vector = e.GetPosition(this) - this.mouseDelta;
            // Movement within the system drag threshold is ignored, so a plain click does not
            // restore the window.
            if (e.LeftButton != MouseButtonState.Pressed || Math.Abs(vector.X) <= SystemParameters.MinimumHorizontalDragDistance && Math.Abs(vector.Y) <= SystemParameters.MinimumVerticalDragDistance)
                return;
            this.TurnOffMaximizeAndCalcMousePos(e);
            // Checked again after restoring because DragMove throws InvalidOperationException
            // unless the left button is down.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            this.DragMove();
        }
        /// <summary>
        /// Restores the window and puts the cursor at its horizontal centre, clamped inside the
        /// screen the cursor was on.
        /// </summary>
        private void TurnOffMaximizeAndCalcMousePos(MouseEventArgs e)
        {
            Point position = e.GetPosition(this);
            Screen screen = Screen.FromPixelPoint(this.PointToScreen(position));
            // Taken before restoring and used as the right-hand clamp limit.
            double width = screen.Bounds.Width;
            this.WindowState = WindowState.Normal;
            // Read again because restoring changes the window's size and coordinates; the cursor
            // is taken on the screen, in the units of screen.Bounds, and from the screen's left.
            position = Screen.PointToNormalizedScreen(this, e.GetPosition(this));
            // Example: screen left 0 and width 1920, restored width 800: a cursor at 1800 gives
            // 1400, which overruns (2200 ≥ 1920) and becomes 1120; a cursor at 200 gives -200,
            // clamped to 0.
            double centredLeft = position.X - screen.Bounds.Left - this.ActualWidth / 2.0;
            double clampedLeft = 0.0;
            if (centredLeft > 0.0)
                clampedLeft = centredLeft + this.ActualWidth >= width ? width - this.ActualWidth : centredLeft;
            this.Left = clampedLeft + screen.Bounds.Left;
        }
        public void Header_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clears the pending press, so Header_MouseMove stops trying to restore.
            this.mouseDelta.X = this.mouseDelta.Y = 0.0;
        }
        /// <summary>
        /// Toggles between maximized and normal; a minimized window becomes maximized.
        /// </summary>
        public void Maximize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }
    }
}
