/*
 * Exposes a process-wide capture service as static methods, most of which forward to one private
 * instance created when the class is first touched. Native camera, microphone and recorder objects
 * are kept as IntPtr values in dictionaries keyed by device ID and turned back into typed pointers
 * when needed. Monitors become screen-capture entries: Init adds one per monitor at startup, and
 * later adds or deletes raise DeviceChangedEvent. Deleted or removed IDs are recorded in separate
 * removed lists rather than being dropped from the native dictionaries. Static event fields carry
 * errors, audio endpoint changes, OCR results and device changes out to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Capture
{
    public partial class CaptureManager : System.IDisposable
    {
        /// <summary>
        /// Callback shapes for errors, audio endpoint changes and finished OCR, kept alongside the
        /// public event fields that the On* methods raise.
        /// </summary>
        private delegate void OnErrorOccuredDelegate(int errcode);
        private delegate void OnAudioEndPointChangeDelegate(int stateMask);
        private delegate void OnOcrFinishedDelegate(OcrInfo info);

        public static ErrorOccuredEventHandle ErrorOccuredEvent;
        public static AudioEndPointChangeEventHandle AudioEndPointChangeEvent;
        public static OcrFinishedEventHandle OcrFinishedEvent;
        public static DeviceChangedEventHandle DeviceChangedEvent;

        /// <summary>
        /// Created eagerly by the static initializer, so the constructor's list and property-map
        /// setup has run before any static method can reach the instance.
        /// </summary>
        private static CaptureManager _instance = new CaptureManager();
        static int _virtualDeviceIndex;

        CaptureManager()
        {
            // Screen-capture IDs count up from zero, starting here; Init and AddScreenCapture both
            // take their next ID from this counter.
            _virtualDeviceIndex = 0;
            _screenCaptures = new List<ScreenCaptureInfo>();
            _InitPropertyMap();
        }

        /// <summary>
        /// Fills the screen-capture list from the current monitors; without it,
        /// GetScreenCaptureInfo finds no monitor entries beyond those added through
        /// AddScreenCapture.
        /// </summary>
        public static void Init()
        {
            _instance._Init();
        }
        /// <summary>
        /// The boolean passed on selects whether cameras are included, which is the only difference
        /// from EnumerateDevicedWithNoCamera.
        /// </summary>
        public static IList<DeviceInfo> EnumerateDeviced(DeviceType type)
        {
            return _instance._EnumerateDeviced(type, true);
        }
        public static IList<DeviceInfo> EnumerateDevicedWithNoCamera(DeviceType type)
        {
            return _instance._EnumerateDeviced(type, false);
        }
        public static void AddPreview(string deviceID, IntPtr subHwnd)
        {
            _instance._AddPreview(deviceID, subHwnd);
        }
        public static void RemovePreview(string deviceID, IntPtr subHwnd)
        {
            _instance._RemovePreview(deviceID, subHwnd);
        }
        /// <summary>
        /// Returns 0 only when the connect succeeds and the device is then held as a camera,
        /// otherwise -1; see _Connect for when it also selects.
        /// </summary>
        public static int Connect(string deviceID, IntPtr subHwnd, [MarshalAs(UnmanagedType.U1)] bool bBlock)
        {
            return _instance._Connect(deviceID, subHwnd, bBlock);
        }
        public static int Connect(string deviceID, IntPtr subHwnd)
        {
            return _instance._Connect(deviceID, subHwnd);
        }
        public static int Connect(string deviceID)
        {
            return _instance._Connect(deviceID);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CreateCamera(string deviceID, CameraSetupInfo info)
        {
            return _instance._CreateCamera(deviceID, info);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Preview(string deviceID)
        {
            return _instance._Preview(deviceID);
        }
        public static void Pause(string deviceID, [MarshalAs(UnmanagedType.U1)] bool pause)
        {
            _instance._Pause(deviceID, pause);
        }
        public static void Select(string deviceID)
        {
            _instance._Select(deviceID);
        }
        public static void Delete(string deviceID, UInt64 dTime, IntPtr hwnd)
        {
            _instance._Delete(deviceID, dTime, hwnd);
        }
        public static void Remove(DeviceType type, string deviceID)
        {
            _instance._Remove(type, deviceID);
        }
        public static IEnumerable<string> StopAllRecord(UInt64 dTime, [MarshalAs(UnmanagedType.U1)] bool bForce)
        {
            return _instance._StopAllRecord(dTime, bForce);
        }
        public static int GetVolume(string deviceID)
        {
            return _instance._GetVolume(deviceID);
        }
        public static AudioLevel GetAudioLevel(string audioID, uint time)
        {
            return _instance._GetAudioLevel(audioID, time);
        }
        public static void StopRecord(string videoID, string audioID, UInt64 dTime)
        {
            _instance._StopRecord(videoID, audioID, dTime);
        }
        public static void StopRecord(string deviceID, UInt64 dTime)
        {
            _instance._StopRecord(deviceID, dTime);
        }
        /// <summary>
        /// DV camcorders take their own recording path, which receives only the video ID, so
        /// audioID is not used for them; other devices record video and audio together.
        /// </summary>
        public static void StartRecord(string videoID, string audioID, UInt64 dTime , string fileName, int encoderType)
        {
            if(_instance._IsDVCamcorder(videoID))
            {
                _instance._StartDVCamcorderRecord(videoID, dTime, fileName, encoderType);
            }
            else
            {
                _instance._StartRecord(videoID, audioID, dTime, fileName, encoderType);
            }
        }
        public static void PauseRecord(string deviceID, UInt64 uTime, [MarshalAs(UnmanagedType.U1)] bool bPause)
        {
            _instance._PauseRecord(deviceID, uTime, bPause);
        }
        public static void StopAllRunning()
        {
            _instance._StopAllRunning();
        }
        public static IEnumerable<String> EnumerateResolution(string deviceID)
        {
            return _instance._EnumerateResolution(deviceID);
        }
        public static IEnumerable<MonitorInfo> EnumerateMoniter()
        {
            return _instance._EnumerateMoniter();
        }
        /// <summary>
        /// Stored as given with no check; GetVideoStoreFolder returns the same string, or null if
        /// it was never set.
        /// </summary>
        public static void SetVideoStoreFolder(string folder)
        {
            _instance._videoStoreFolder = folder;
        }
        public static void SetProperty(string deviceID, PropertyID key, object value, [MarshalAs(UnmanagedType.U1)] bool bAuto)
        {
            _instance._SetProperty(deviceID, key, value, bAuto);
        }
        public static void GetProperty(string deviceID, PropertyID key, ref object value)
        {
            _instance._GetProperty(deviceID, key, ref value);
        }
        public static System.String GetVideoStoreFolder()
        {
            return _instance._videoStoreFolder;
        }
        public static FrameData GetFrameData(string deviceID, IntPtr hwnd)
        {
            return _instance._GetFrameData(deviceID, hwnd);
        }
        public static void GetResolution(string deviceID, ref int width, ref int height)
        {
            _instance._GetResolution(deviceID, ref width, ref height);
        }
        /// <summary>
        /// The event field is null while nothing is subscribed, so the check keeps a raise with no
        /// listeners from throwing.
        /// </summary>
        public static void OnErrorOccured(int errcode)
        {
            if (ErrorOccuredEvent != null)
            {
                ErrorOccuredEvent(errcode);
            }
        }

        public static void OnAudioEndPointChanged(int stateMask)
        {
            if (AudioEndPointChangeEvent != null)
            {
                AudioEndPointChangeEvent(stateMask);
            }
        }

        public static void OnOcrFinished(OcrInfo info)
        {
            if (OcrFinishedEvent != null)
            {
                OcrFinishedEvent(info);
            }
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsUseCompressedStream(string deviceID)
        {
            return _instance._IsUseCompressedStream(deviceID);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsCameraRunning(string deviceID)
        {
            return _instance._IsCameraRunning(deviceID);
        }
        public static void Run(string deviceID)
        {
            _instance._Run(deviceID);
        }
        public static void Stop(string deviceID)
        {
            _instance._Stop(deviceID);
        }

        public static void DoOcrDetect(string deviceID, [MarshalAs(UnmanagedType.U1)] bool detect)
        {
            _instance._DoOcrDetect(deviceID, detect);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsUseAvcStream(string deviceId)
        {
            return _instance._IsUseAvcStream(deviceId);
        }
        public static string GetFilePath(string deviceID)
        {
            return _instance._GetFilePath(deviceID);
        }
        public static int GetNativeCodecs(string deviceID)
        {
            return _instance._GetNativeCodecs(deviceID);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsNormalCamera (string deviceID)
        {
            return _instance._IsNormalCamera(deviceID);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsDVCamcorder(string deviceID)
        {
            return _instance._IsDVCamcorder(deviceID);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool QuerySupport(string deviceID,int width,int height)
        {
            return _instance._QuerySupport(deviceID, width, height);
        }
        public static void SetLatency(string deviceID, int videoLatency,int audioLatency)
        {
            _instance._SetLatency(deviceID, videoLatency, audioLatency);
        }
        public static void SetARSticker(string videoID, IntPtr hwnd, string filePath, double recordPositionX, double recordPositionY, double recordWidth, double recordHeight, [MarshalAs(UnmanagedType.U1)] bool useSticker,int position)
        {
            _instance._SetARSticker(videoID, hwnd, filePath, recordPositionX, recordPositionY, recordWidth , recordHeight, useSticker, position);
        }

        public static void SetMirrored(string videoID, IntPtr hwnd, [MarshalAs(UnmanagedType.U1)] bool mirrored)
        {
            _instance._SetMirrored(videoID, hwnd, mirrored);
        }

        public static void SetBeautyFace(string videoID, IntPtr hwnd, int bigEye, int thinFace, int skinBeautify, int brightness, int skinTone)
        {
            _instance._SetBeautyFace(videoID, hwnd, bigEye, thinFace, skinBeautify, brightness, skinTone);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool InitOpenVINO(string imagePath)
        {
            return _instance._InitOpenVINO(imagePath);
        }
        public static void AddScreenCapture(string monitor, string monitorSymbolname)
        {
            _instance._AddScreenCapture(monitor,monitorSymbolname);
        }
        public static void DeleteScreenCapture(string videoID)
        {
            _instance._DeleteScreenCapture(videoID);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsConnect(string devieID)
        {
            return _instance._IsConnect(devieID);
        }
        public static ScreenCaptureInfo GetScreenCaptureInfo(string videoID)
        {
            return _instance._GetScreenCaptureInfo(videoID);
        }



        /// <summary>
        /// Only camera connections count here; a device held only in the microphone dictionary
        /// reports false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool _IsConnect(string devieID)
        {
            return _cameras.ContainsKey(devieID);
        }

        /// <summary>
        /// The new entry takes the current counter value as its ID, the virtual device for that
        /// same index is built and announced, and only then is the counter advanced. Example: with
        /// two monitors loaded by Init the counter is 2, so the entry gets ID 2, the event reports
        /// device 2, and the next call uses 3.
        /// </summary>
        internal void _AddScreenCapture(string monitor, string monitorSymbolname)
        {
            var sc = new ScreenCaptureInfo();
            sc.ID = _virtualDeviceIndex;
            sc.MonitorName = monitor;
            sc.MonitorSymbolName = monitorSymbolname;
            // Screen captures added at runtime start enabled, unlike those from Init, where only
            // the first monitor is enabled.
            sc.DefualtEnable = true;

            _screenCaptures.Add(sc);

            var device = _GetCyrofenVirtualDevice(DeviceType.Video, _virtualDeviceIndex);
            if (DeviceChangedEvent != null)
            {
                DeviceChangedEvent(device);
            }

            _virtualDeviceIndex++;
        }

        /// <summary>
        /// Takes the numeric ID from the device name by deleting the fixed name prefix and parsing
        /// what is left. Example: the prefix followed by "2" gives 2, and the entry with ID 2 is
        /// dropped, its name is added to the removed-camera list and DeviceChangedEvent fires. A
        /// name that does not parse, or an ID with no entry, does nothing.
        /// </summary>
        internal void _DeleteScreenCapture(string videoID)
        {
            int index;
            // Replace strips every occurrence of the prefix, not just a leading one, and
            // int.TryParse then rejects anything that is not a plain integer.
            if(int.TryParse(videoID.Replace("Cyrofen Screen Capture", ""),out index))
            {
                foreach(var v in _screenCaptures)
                {
                    if(v.ID == index)
                    {
                        _screenCaptures.Remove(v);
                        _removedCameras.Add(videoID);

                        var device = _GetCyrofenVirtualDevice(DeviceType.Video, index);
                        if (DeviceChangedEvent != null)
                        {
                            DeviceChangedEvent(device);
                        }
                        // Leaving the loop right after Remove is required, because continuing to
                        // enumerate a List that has just been changed throws
                        // InvalidOperationException.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same prefix-stripping parse as _DeleteScreenCapture; returns null when the name
        /// does not parse or no entry has that ID.
        /// </summary>
        internal ScreenCaptureInfo _GetScreenCaptureInfo(string videoID)
        {
            int index;
            if (int.TryParse(videoID.Replace("Cyrofen Screen Capture", ""), out index))
            {
                foreach (var v in _screenCaptures)
                {
                    if (v.ID == index)
                    {
                        return v;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Succeeds only if the two-argument connect returns a non-negative code and the ID is
        /// afterwards present in the camera dictionary. When bBlock is false the camera is also
        /// made the selected one; when true, selection is left unchanged. Result is 0 on success
        /// and -1 otherwise.
        /// </summary>
        internal unsafe int _Connect(string deviceID, IntPtr subHwnd, [MarshalAs(UnmanagedType.U1)] bool bBlock)
        {
            if (_Connect(deviceID, subHwnd) >= 0)
            {
                if (_cameras.ContainsKey(deviceID))
                {
                    if (!bBlock)
                    {
                        _Select(deviceID);
                    }
                    return 0;
                }
            }
            return -1;
        }
        /// <summary>
        /// A device counts as a DV camcorder when its extended device ID is nonzero and its low 32
        /// bits differ from one fixed value. Example: an ID of 0x0000000500000001 has low bits
        /// 0x00000001, which differ, so the result is true; an ID of 0 is always false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool _IsDVCamcorder(IMoniker* moniker, string friendlyName)
        {
            ulong extDeviceId = _GetExtDeviceId(moniker);
            if (extDeviceId != 0
                && (extDeviceId & 0x00000000FFFFFFFF) != 0x00000000088D3000)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only Video goes to the camera list; every other DeviceType value is recorded as a
        /// removed microphone.
        /// </summary>
        internal void _Remove(DeviceType type, string deviceID)
        {
            if(type == DeviceType.Video)
            {
                _removedCameras.Add(deviceID);
            }
            else
            {
                _removedMicrophones.Add(deviceID);
            }
            
        }
        /// <summary>
        /// Releases every native recorder and empties the dictionary, so later StopRecord or
        /// PauseRecord calls find nothing to act on.
        /// </summary>
        internal unsafe void _Wait()
        {
            foreach (var entry in _recorders)
            {
                Module1.ReleaseRecord((RecordManager*)entry.Value.ToPointer());
            }
            _recorders.Clear();
            // Keeps this instance reachable until the native calls above have returned.
            GC.KeepAlive(this);
        }
        /// <summary>
        /// The video ID is tried first: its recorder is stopped but stays in the dictionary. Only
        /// when no video recorder matches is the audio ID tried, and that recorder is stopped,
        /// removed and released. If neither ID is found nothing happens.
        /// </summary>
        internal unsafe void _StopRecord(string videoID, string audioID, ulong dTime)
        {
            if (_recorders.ContainsKey(videoID))
            {
                Module1.StopRecord((RecordManager*)_recorders[videoID].ToPointer(), dTime, false);
            }
            else if (_recorders.ContainsKey(audioID))
            {
                RecordManager* manager = (RecordManager*)_recorders[audioID].ToPointer();
                Module1.StopRecord(manager, dTime, false);
                _recorders.Remove(audioID);
                Module1.ReleaseRecord(manager);
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Passing the same ID for both video and audio means a recorder stored under that ID is
        /// found by whichever lookup matches first.
        /// </summary>
        internal void _StopRecord(string deviceID, ulong dTime)
        {
            _StopRecord(deviceID, deviceID, dTime);
        }

        /// <summary>
        /// Unknown IDs are ignored without error; bPause selects between pausing and resuming the
        /// recorder.
        /// </summary>
        internal unsafe void _PauseRecord(string deviceID, ulong uTime, [MarshalAs(UnmanagedType.U1)] bool bPause)
        {
            if (_recorders.ContainsKey(deviceID))
            {
                Module1.PauseRecord((RecordManager*)_recorders[deviceID].ToPointer(), uTime, bPause);
            }
            GC.KeepAlive(this);
        }
        #region private-functions
        /// <summary>
        /// Assigns IDs from the shared counter and enables only the first monitor returned.
        /// Example: three monitors produce IDs 0, 1 and 2, only ID 0 enabled, and leave the counter
        /// at 3. No DeviceChangedEvent is raised here, unlike _AddScreenCapture.
        /// </summary>
        internal void _Init()
        {
            var monitors = _EnumerateMoniter();
            ScreenCaptureInfo info;
            int index = 0;
            foreach (var it in monitors)
            {
                info = new ScreenCaptureInfo();
                info.ID = _virtualDeviceIndex++;
                info.MonitorName = it.mIdentifer;
                info.DefualtEnable = index == 0 ? true : false;
                info.MonitorSymbolName = it.mMonitorSymbolName;
                index++;

                _screenCaptures.Add(info);
            }
        }
        /// <summary>
        /// Plain substring test on the device ID, so the match is case-sensitive and a brand name
        /// anywhere in the ID counts.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool _IsDSLRDevice(string deviceID)
        {
            return deviceID.Contains("Canon") || deviceID.Contains("Nikon");
        }

        /// <summary>
        /// Values are native object pointers stored as IntPtr; the typed pointer is rebuilt with
        /// ToPointer or ToInt64 at each use.
        /// </summary>
        private readonly Dictionary<string, IntPtr> _recorders = new Dictionary<string, IntPtr>();
        private readonly Dictionary<string, IntPtr> _cameras = new Dictionary<string, IntPtr>();
        /// <summary>
        /// Names of removed cameras are appended here, while the matching entries stay in _cameras.
        /// </summary>
        private List<string> _removedCameras = new List<string>();

        private readonly Dictionary<string, IntPtr> _microphones = new Dictionary<string, IntPtr>();
        private List<string> _removedMicrophones = new List<string>();

        /// <summary>
        /// Turns each PropertyID into a fixed integer code. The codes skip 18 and 29, so they
        /// cannot be worked out from the enum's order and have to be looked up here.
        /// </summary>
        private readonly Dictionary<PropertyID, int> _PropertyMap = new Dictionary<PropertyID, int>();

        List<ScreenCaptureInfo> _screenCaptures;

        /// <summary>
        /// Held as a raw pointer alongside the camera dictionary.
        /// </summary>
        private IntPtr _selectedCamera;
        private string _videoStoreFolder;
        private unsafe IDeviceCheck* _canon_camera;
        private unsafe MonitorHandleInfo* _MoniterInfo;

        private void _InitPropertyMap()
        {
            _PropertyMap[PropertyID.Brightness] = 0;
            _PropertyMap[PropertyID.Contrast] = 1;
            _PropertyMap[PropertyID.Hue] = 2;
            _PropertyMap[PropertyID.Saturation] = 3;
            _PropertyMap[PropertyID.Sharpness] = 4;
            _PropertyMap[PropertyID.Gamma] = 5;
            _PropertyMap[PropertyID.WhiteBalance] = 6;
            _PropertyMap[PropertyID.BacklightCompensation] = 7;
            _PropertyMap[PropertyID.Gain] = 8;
            _PropertyMap[PropertyID.AntiFlicker] = 9;
            _PropertyMap[PropertyID.Useless_VideoProcAmp] = 10;

            _PropertyMap[PropertyID.Pan] = 11;
            _PropertyMap[PropertyID.Tilt] = 12;
            _PropertyMap[PropertyID.Roll] = 13;
            _PropertyMap[PropertyID.Zoom] = 14;
            _PropertyMap[PropertyID.Exposure] = 15;
            _PropertyMap[PropertyID.Iris] = 16;
            _PropertyMap[PropertyID.Focus] = 17;
            _PropertyMap[PropertyID.Useless_CameraControl] = 19;

            _PropertyMap[PropertyID.Volume] = 20;
            
            _PropertyMap[PropertyID.CaptureWindow] = 21;
            _PropertyMap[PropertyID.Resolution] = 22;
            _PropertyMap[PropertyID.FrameRate] = 23;
            _PropertyMap[PropertyID.Bitrate] = 24;
            _PropertyMap[PropertyID.MouseClickEnable] = 25;
            _PropertyMap[PropertyID.CaptureRect] = 26;
            _PropertyMap[PropertyID.Latency] = 27;
            _PropertyMap[PropertyID.Codec] = 28;

            _PropertyMap[PropertyID.ShowKeyboardClick] = 30;
        }

        /// <summary>
        /// Returns a null pointer when the ID is not connected, so callers have to check the result
        /// before dereferencing it.
        /// </summary>
        private unsafe Camera* _GetCamera(string deviceID)
        {
            long tmp = 0;
            if (_cameras.ContainsKey(deviceID))
            {
                tmp = _cameras[deviceID].ToInt64();
            }
            return (Camera*)tmp;
        }

        /// <summary>
        /// Same lookup as _GetCamera against the microphone dictionary; an unknown ID gives a null
        /// pointer.
        /// </summary>
        private unsafe Microphone* _GetMicrophone(string deviceID)
        {
            long tmp = 0;
            if (_microphones.ContainsKey(deviceID))
            {
                tmp = _microphones[deviceID].ToInt64();
            }
            return (Microphone*)tmp;
        }

        #endregion
        #region Disposing

        private void ReleaseManaged()
        {
        }

        /// <summary>
        /// The disposing flag separates an explicit Dispose call (true) from other callers; only
        /// the true path runs ReleaseManaged, which currently does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseManaged();
            }
        }

        /// <summary>
        /// SuppressFinalize follows Dispose(true) so the runtime does not also queue this object
        /// for finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            global::System.GC.SuppressFinalize(this);
        }

        #endregion
    }
}
