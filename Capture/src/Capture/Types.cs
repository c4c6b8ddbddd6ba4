/*
 * Plain data holders that carry capture settings and device state through the capture code: OCR
 * timing and outcome, a clip's path and timing, window handles, monitor and disk details, audio
 * levels, per-property camera control ranges, device identity and the full camera setup. Most
 * constructors give every field a known starting value. Classes with a Copy method overwrite an
 * existing instance field by field rather than swapping references, so anyone holding that
 * instance sees the new values. CameraSetupInfo builds on DeviceInfo and CaptureRect this way: it
 * resets and copies its nested objects in place. The Equals methods compare fields by value.
 */
using System;
using System.Collections.Generic;

namespace Capture
{
    /// <summary>
    /// The starting status depends on the constructor. The parameterless one marks the result
    /// Canceled, and supplying the two times marks it Failed. Neither constructor yields any other
    /// status, so any other outcome must be written to eStatus afterwards.
    /// </summary>
    public class OcrInfo
    {
        public double OcrTime;
        public double Latency;
        public OCRStatus eStatus;
        public OcrInfo()
        {
            OcrTime = 0;
            Latency = 0;
            eStatus = OCRStatus.Canceled;
        }
        public OcrInfo(double ocrTime, double latency)
        {
            OcrTime = ocrTime;
            Latency = latency;
            eStatus = OCRStatus.Failed;
        }
    }
    /// <summary>
    /// All fields start empty, zero, or with audio enabled (AudioDisabled is false), so a fresh
    /// instance describes no file.
    /// </summary>
    public class VSPInfo
    {
        public string FilePath;
        public int BeginTime;
        public int Duration;
        public int OrigDuration;
        public bool AudioDisabled;

        public VSPInfo()
        {
            FilePath = "";
            BeginTime = 0;
            Duration = 0;
            OrigDuration = 0;
            AudioDisabled = false;
        }
    }
    public class AppWndInfo
    {
        /// <summary>
        /// The constructor sets an empty title and a zero handle rather than null, so callers can
        /// read both without a null check.
        /// </summary>
        public string Title;
        public IntPtr hWindow;
        public AppWndInfo()
        {
            Title = "";
            hWindow = IntPtr.Zero;
        }
    }

    /// <summary>
    /// The constructor assigns nothing. The three strings stay null and mRect keeps its type's
    /// default until a caller fills them in.
    /// </summary>
    public class MonitorInfo
    {
        public CaptureRect mRect;
        public string mMonitorName;
        public string mIdentifer;
        public string mMonitorSymbolName;

        public MonitorInfo()
        {

        }
    }

    /// <summary>
    /// Both sizes are unsigned 32-bit values in megabytes and start at zero.
    /// </summary>
    public class DiskSpace
    {
        public UInt32 freeSpaceInMB;
        public UInt32 totalSpaceInMB;
        public DiskSpace()
        {
            freeSpaceInMB = 0;
            totalSpaceInMB = 0;
        }
    }
    /// <summary>
    /// Both channels start at -96 rather than zero, and the timestamp starts at zero.
    /// </summary>
    public class AudioLevel
    {
        public int left;
        public int right;
        public UInt32 time;
        public AudioLevel()
        {
            left = -96;
            right = -96;
            time = 0;
        }
    }

    /// <summary>
    /// A fresh instance describes a 0..100 range with Valid false, so its values carry no device
    /// data until something copies real ones in.
    /// </summary>
    public class ControlInfo
    {
        public int MinVal;     //最小值
        public int MaxVal;             //最大值
        public int CurVal;             //当前值
        public int DefaultVal;     //默认值
        public bool Valid;             //取得设备的编辑信息是否有效
        public bool AutoEnabled;   //设备是否支持自动模式
        public bool ManualEnabled; //设备是否支持手动模式
        public bool CurIsAutoState;//设备当前的状态是否是自动模式

        public ControlInfo()
        {
            MinVal = 0;
            MaxVal = 100;
            CurVal = 0;
            DefaultVal = 0;
            Valid = false;
            AutoEnabled = false;
            ManualEnabled = false;
            CurIsAutoState = false;
        }
        /// <summary>
        /// Copies all eight fields, including both capability flags and the current mode. A null
        /// argument leaves this instance untouched.
        /// </summary>
        public void Copy(ControlInfo info)
        {
            if (null != info)
            {
                this.MinVal = info.MinVal;
                this.MaxVal = info.MaxVal;
                this.CurVal = info.CurVal;
                this.DefaultVal = info.DefaultVal;
                this.Valid = info.Valid;
                this.CurIsAutoState = info.CurIsAutoState;
                this.AutoEnabled = info.AutoEnabled;
                this.ManualEnabled = info.ManualEnabled;
            }
        }
    }

    /// <summary>
    /// The constructor pre-fills the dictionary with 21 property keys, each mapped to its own
    /// ControlInfo instance, so changing one entry never affects another. Reading a PropertyID not
    /// in this list through the indexer throws KeyNotFoundException.
    /// </summary>
    public class ControlItems
    {
        public Dictionary<PropertyID, ControlInfo> _ControlInfos;
        public ControlItems()
        {
            _ControlInfos = new Dictionary<PropertyID, ControlInfo>();
            _ControlInfos[PropertyID.Brightness] = new ControlInfo();
            _ControlInfos[PropertyID.Contrast] = new ControlInfo();
            _ControlInfos[PropertyID.Hue] = new ControlInfo();
            _ControlInfos[PropertyID.Saturation] = new ControlInfo();
            _ControlInfos[PropertyID.Sharpness] = new ControlInfo();
            _ControlInfos[PropertyID.Gamma] = new ControlInfo();
            _ControlInfos[PropertyID.WhiteBalance] = new ControlInfo();
            _ControlInfos[PropertyID.BacklightCompensation] = new ControlInfo();
            _ControlInfos[PropertyID.Gain] = new ControlInfo();
            _ControlInfos[PropertyID.Pan] = new ControlInfo();
            _ControlInfos[PropertyID.Tilt] = new ControlInfo();
            _ControlInfos[PropertyID.Roll] = new ControlInfo();
            _ControlInfos[PropertyID.Zoom] = new ControlInfo();
            _ControlInfos[PropertyID.Exposure] = new ControlInfo();
            _ControlInfos[PropertyID.Iris] = new ControlInfo();
            _ControlInfos[PropertyID.Focus] = new ControlInfo();
            _ControlInfos[PropertyID.Volume] = new ControlInfo();
            _ControlInfos[PropertyID.CaptureWindow] = new ControlInfo();
            _ControlInfos[PropertyID.Resolution] = new ControlInfo();
            _ControlInfos[PropertyID.FrameRate] = new ControlInfo();
            _ControlInfos[PropertyID.Bitrate] = new ControlInfo();
        }
    }
   
    /// <summary>
    /// Identity and status of one capture device. The ID property returns the display name field,
    /// and Name returns the device name field.
    /// </summary>
    public class DeviceInfo
    {
        private string _deviceName;  //设备名称
        private string _displayName; //设备友好名称
        private DeviceStatus _status;
        private string _serailString; //设备序列号
        private SourceType _sourceType;
        public DeviceInfo(string serail, string deviceName, string displayName, DeviceStatus status, SourceType sourceType)
        {
            this._serailString = serail;
            this._deviceName = deviceName;
            this._displayName = displayName;
            this._status = status;
            this._sourceType = sourceType;
            // The format indexes are out of order: {2} prints the serial, {0} prints the display
            // name under the label "id", and {1} prints the device name under the label "name".
            string info = string.Format("serail = {2}\nid = {0}\nname = {1}\n", displayName, deviceName, serail);
            System.Diagnostics.Trace.WriteLine(info);
        }
        public string Name { get { return _deviceName; } }
        public string ID { get { return _displayName; } }
        public DeviceStatus Status { get { return _status; } }
        public string SerailString { get { return _serailString; } }
        public SourceType Sourcetype { get { return _sourceType; } }
        /// <summary>
        /// Copies serial, both names and status, but not the source type, which keeps this
        /// instance's own value. A null argument is ignored.
        /// </summary>
        public void Copy(DeviceInfo info)
        {
            if (null != info)
            {
                this._serailString = info._serailString;
                this._deviceName = info._deviceName;
                this._displayName = info._displayName;
                this._status = info._status;
            }
        }
        /// <summary>
        /// Blanks the three strings to empty rather than null, so Equals still works afterwards,
        /// and marks the status Removed. The source type is left as it was.
        /// </summary>
        public void Reset()
        {
            _serailString = "";
            _deviceName = "";
            _displayName = "";
            _status = DeviceStatus.Removed;
        }
        /// <summary>
        /// Compares serial, both names and status; the source type is not part of the comparison. A
        /// null argument, or a null string field on this instance, throws NullReferenceException.
        /// </summary>
        public bool Equals(DeviceInfo info)
        {
            return (this._serailString.Equals(info._serailString)
                && (this._deviceName.Equals(info._deviceName))
                && (this._displayName.Equals(info._displayName))
                && (this._status == info._status));
        }
    }
    /// <summary>
    /// Full description of one capture session: frame size, codec, frame rate, audio device, target
    /// window or monitor, capture rectangle, click and keyboard overlays, and an upper size bound.
    /// AudioInfo and CapRect are objects owned by this instance and are only ever updated in place.
    /// </summary>
    public class CameraSetupInfo
    {
        private int nWidth;   //画面宽
        private int nHeight;   //画面高
        private int nCodecType; //编码格式
        private double dFrameRate;   //帧率（单位：帧/秒）
        private DeviceInfo _AudioInfo; //音频捕获设备信息
        private IntPtr hWnd; // 应用窗口句柄
        private string sTitle;//当前捕获设备
        private CaptureRect _CapRect;
        private string _dispIdentifer;
        private bool bEnableMouseClickAnimation;
        private bool bEnableShowKeyboardClick;
        private System.Windows.Rect maxRec;

        /// <summary>
        /// Starts from a window title and handle. Audio begins as a placeholder device whose serial
        /// and names are all "Disabled", with Removed status and source type None. The size bound
        /// defaults to 3840x2160 at the origin.
        /// </summary>
        public CameraSetupInfo(string title, IntPtr ptr)
        {
            nWidth = 0;
            nHeight = 0;
            sTitle = title;
            hWnd = ptr;
            dFrameRate = 0;
            nCodecType = 0;
            _dispIdentifer = null;
            _CapRect = new CaptureRect();
            this.bEnableMouseClickAnimation = false;
            this.bEnableShowKeyboardClick = false;
            string sDisable = "Disabled";
            _AudioInfo = new DeviceInfo(sDisable, sDisable, sDisable, DeviceStatus.Removed, SourceType.None);
            maxRec = new System.Windows.Rect(0, 0, 3840, 2160);
        }
        /// <summary>
        /// Same defaults as the other constructor, but the title is "Full Screen" and the handle is
        /// zero.
        /// </summary>
        public CameraSetupInfo()
        {
            nWidth = 0;
            nHeight = 0;
            nCodecType = 0;
            dFrameRate = 0;
            sTitle = "Full Screen";
            _dispIdentifer = null;
            _CapRect = new CaptureRect();
            this.bEnableMouseClickAnimation = false;
            this.bEnableShowKeyboardClick = false;
            string sDisable = "Disabled";
            _AudioInfo = new DeviceInfo(sDisable, sDisable, sDisable, DeviceStatus.Removed, SourceType.None);
            this.hWnd = IntPtr.Zero;
            this.maxRec = new System.Windows.Rect(0, 0, 3840, 2160);
        }

        /// <summary>
        /// Resets the nested audio info and capture rectangle in place instead of replacing them,
        /// so references previously handed out through AudioInfo or CapRect stay bound to this
        /// instance. After this, the audio info has empty strings, not the "Disabled" placeholder
        /// the constructors use.
        /// </summary>
        public void Reset()
        {
            nWidth = 0;
            nHeight = 0;
            dFrameRate = 0;
            nCodecType = 0;
            _dispIdentifer = null;
            sTitle = "Full Screen";
            _AudioInfo.Reset();
            hWnd = IntPtr.Zero;
            _CapRect.Reset();
            this.bEnableMouseClickAnimation = false;
            this.bEnableShowKeyboardClick = false;
            this.maxRec = new System.Windows.Rect(0, 0, 3840, 2160);
        }
        public void Copy(CameraSetupInfo info)
        {
            // Resetting first means a null argument leaves this instance in the reset state
            // instead of unchanged.
            Reset();
            if (null != info)
            {
                this.nWidth = info.nWidth;
                this.nHeight = info.nHeight;
                this.sTitle = info.sTitle;
                this._dispIdentifer = info._dispIdentifer;
                this.nCodecType = info.nCodecType;
                this.dFrameRate = info.dFrameRate;
                // Copies into the existing nested objects. DeviceInfo.Copy skips the source type,
                // so the audio source type keeps this instance's value.
                this._AudioInfo.Copy(info._AudioInfo);
                this.hWnd = info.hWnd;
                this._CapRect.Copy(info._CapRect);
                this.bEnableMouseClickAnimation = info.bEnableMouseClickAnimation;
                this.bEnableShowKeyboardClick = info.bEnableShowKeyboardClick;
                this.maxRec = info.maxRec;
            }
        }
        /// <summary>
        /// Audio device info is not part of the comparison, so two setups that differ only in audio
        /// compare equal. A null argument or a null title on this instance throws
        /// NullReferenceException. The monitor identifier uses string ==, which compares by value
        /// and treats two nulls as equal.
        /// </summary>
        public bool Equals(CameraSetupInfo info)
        {
            return ((nWidth == info.nWidth)
                && (nHeight == info.nHeight)
                && (this.sTitle.Equals(info.sTitle))
                && (this.hWnd == info.hWnd)
                && (this._dispIdentifer == info._dispIdentifer)
                && (this.nCodecType == info.nCodecType)
                && (this.dFrameRate == info.dFrameRate)
                && (this._CapRect.Equals(info._CapRect))
                && (this.bEnableMouseClickAnimation == info.bEnableMouseClickAnimation)
                && (this.bEnableShowKeyboardClick == info.bEnableShowKeyboardClick)
                && (this.maxRec == info.maxRec));
        }
        /// <summary>
        /// The setter copies the assigned device's fields into the owned instance rather than
        /// storing the reference, so later changes to the assigned object do not show up here.
        /// </summary>
        public DeviceInfo AudioInfo { get { return _AudioInfo; } set { _AudioInfo.Copy(value); } }
        public string MonitorIdentifer { get { return _dispIdentifer; } set { _dispIdentifer = value; } }
        public int CodecType { get { return nCodecType; } set { nCodecType = value; } }
        public int Width { get { return nWidth; } set { nWidth = value; } }
        public string Title { get { return sTitle; } set { sTitle = value; } }
        public int Height { get { return nHeight; } set { nHeight = value; } }
        public double FrameRate { get { return dFrameRate; } set { dFrameRate = value; } }
        public IntPtr Handle { get { return hWnd; } set { hWnd = value; } }
        /// <summary>
        /// The setter likewise copies into the owned rectangle, so the getter keeps returning the
        /// same object.
        /// </summary>
        public CaptureRect CapRect { get { return _CapRect; } set { _CapRect.Copy(value); } }
        public bool EnableMouseClickAnimation { get { return bEnableMouseClickAnimation; } set { bEnableMouseClickAnimation = value; } }
        public bool EnableShowKeyboardClick { get { return bEnableShowKeyboardClick; } set { bEnableShowKeyboardClick = value; } }
        public System.Windows.Rect MaxRect { get { return this.maxRec; } set { this.maxRec = value; } }
    }

    /// <summary>
    /// The ID starts at -1 and default enabling starts false. Both names stay null until assigned.
    /// </summary>
    public class ScreenCaptureInfo
    {
        private int _id;
        private string _monitorName;
        private string _monitorSymbolName;
        private bool _defaultEnable;
        public ScreenCaptureInfo()
        {
            _defaultEnable = false;
            _id = -1;
        }
        public string MonitorName { get { return _monitorName; } set { _monitorName = value; } }
        public string MonitorSymbolName { get { return _monitorSymbolName; } set { _monitorSymbolName = value; } }
        public int ID { get { return _id; } set { _id = value; } }
        public bool DefualtEnable { get { return _defaultEnable; } set { _defaultEnable = value; } }
    }

}
