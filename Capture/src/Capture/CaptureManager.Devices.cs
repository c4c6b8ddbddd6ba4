/*
 * Lists cameras, microphones and screen-capture entries, opens them into per-ID native objects
 * kept in _cameras and _microphones, and drives format, preview, recording, properties and effects
 * on those objects through raw pointers. An ID must go through _Connect before most methods below
 * act on it; until then they do nothing or return false, 0, null or a default. Recorders live in
 * _recorders under the key _StartRecord picks. _Release frees a device's native objects and drops
 * its map entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Capture
{
    public partial class CaptureManager
    {
        #region devices
        /// <summary>
        /// Lists the devices of one type; for video, the cameras (unless withCamera is false) and
        /// then the screen-capture entries. Devices reported removed since the last listing are
        /// released first.
        /// </summary>
        internal IList<DeviceInfo> _EnumerateDeviced(DeviceType type, bool withCamera)
        {
            // Picks the removed-ID list for this type, so listing cameras releases only removed
            // cameras and listing microphones only removed microphones.
            var removed = type == DeviceType.Video ? _removedCameras : _removedMicrophones;
            foreach (var id in removed)
            {
                _Release(id);
            }
            // Clearing after the loop means each removed ID is released once, on the first listing
            // that follows its removal.
            removed.Clear();
            var devices = new List<DeviceInfo>();
            // withCamera filters only video: an Audio listing holds the microphones even when
            // withCamera is false, while a Video listing with withCamera false holds only
            // screen-capture entries.
            if (type != DeviceType.Video || withCamera)
            {
                foreach (var moniker in IMoniker.Enumerate(type))
                {
                    // The moniker's DisplayName serves as the device ID, so it is the string that
                    // _Connect and IMoniker.Find take later.
                    devices.Add(new DeviceInfo(moniker.DisplayName, moniker.FriendlyName, moniker.DisplayName, DeviceStatus.Normal,
                        type == DeviceType.Video ? SourceType.Camera : SourceType.Microphone));
                }
            }
            if (type == DeviceType.Video)
            {
                // Screen-capture entries come after the cameras, so two cameras and one entry of
                // ID 3 give the two cameras first and then the entry built from 3.
                foreach (var sc in _screenCaptures)
                {
                    devices.Add(_GetCyrofenVirtualDevice(type, sc.ID));
                }
            }
            return devices;
        }

        /// <summary>
        /// The screen-capture device with the given ID; Removed once no entry has that ID.
        /// </summary>
        private DeviceInfo _GetCyrofenVirtualDevice(DeviceType type, int index)
        {
            // The index is appended to the fixed prefix with no separator, so index 3 ends in "3"
            // and index 12 in "12".
            string id = "Cyrofen Screen Capture" + index;
            var status = _screenCaptures.Exists(v => v.ID == index) ? DeviceStatus.Normal : DeviceStatus.Removed;
            return new DeviceInfo(id, id, id, status, SourceType.Screen);
        }

        internal IEnumerable<MonitorInfo> _EnumerateMoniter()
        {
            // ToList takes the monitors at call time, so enumerating the result again does not
            // list the monitors again.
            return MonitorHandleInfo.Enumerate().ToList();
        }

        /// <summary>
        /// A screen capture offers its monitor's size, a camera the sizes it reports.
        /// </summary>
        internal IEnumerable<string> _EnumerateResolution(string deviceID)
        {
            IMoniker moniker;
            var sc = _GetScreenCaptureInfo(deviceID);
            if (sc != null)
            {
                // Each monitor whose identifier equals the entry's MonitorName gives one "WxH"
                // string; a 1920 by 1080 monitor gives "1920x1080", and no matching monitor gives
                // an empty list.
                return _EnumerateMoniter().Where(m => m.mIdentifer == sc.MonitorName).Select(m => m.mRect.Width + "x" + m.mRect.Height).ToList();
            }
            // An ID that is neither a screen-capture entry nor in the device set gets an empty
            // array, never null.
            return IMoniker.Find(deviceID, out moniker) ? moniker.Resolutions : new string[0];
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal bool _QuerySupport(string deviceID, int width, int height)
        {
            // Support is an exact string match on the "WxH" form: 1280 and 720 look for
            // "1280x720", so an unknown device supports no size.
            return _EnumerateResolution(deviceID).Contains(width + "x" + height);
        }

        internal unsafe ulong _GetExtDeviceId(IMoniker* moniker)
        {
            // The pointer must point at a live moniker; nothing is checked here.
            return moniker->ExtDeviceId;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool _IsDVCamcorder(string deviceID)
        {
            IMoniker moniker;
            // The short-circuit keeps the pointer overload from running for an unknown ID;
            // &moniker points at a local, so it is valid only during that call.
            return IMoniker.Find(deviceID, out moniker) && _IsDVCamcorder(&moniker, moniker.FriendlyName);
        }

        /// <summary>
        /// A camera of the device set that is neither a DV camcorder nor a DSLR.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool _IsNormalCamera(string deviceID)
        {
            IMoniker moniker;
            // Find fails first for an unknown ID and an audio device stops at the type test; each
            // of the two later checks looks the ID up again.
            return IMoniker.Find(deviceID, out moniker) && moniker.Type == DeviceType.Video && !_IsDVCamcorder(deviceID) && !_IsDSLRDevice(deviceID);
        }

        internal int _GetNativeCodecs(string deviceID)
        {
            IMoniker moniker;
            // 0 stands for no native codec, which makes the codec mask tests below false.
            return IMoniker.Find(deviceID, out moniker) ? moniker.Codecs : 0;
        }
        #endregion

        #region connection
        /// <summary>
        /// Opens the device on first use: a microphone or camera of the device set, or a
        /// screen-capture entry; any other ID gets -1. A window is added as a preview.
        /// </summary>
        internal unsafe int _Connect(string deviceID, IntPtr subHwnd)
        {
            IMoniker moniker;
            bool found = IMoniker.Find(deviceID, out moniker);
            // A microphone is opened once per ID; a second _Connect returns 0 without reopening
            // it, and subHwnd is ignored for microphones.
            if (found && moniker.Type == DeviceType.Audio)
            {
                if (!_microphones.ContainsKey(deviceID))
                {
                    _microphones[deviceID] = (IntPtr)Microphone.Open();
                }
                return 0;
            }
            // Cameras of the device set and screen-capture entries both go on to get a Camera
            // object; any other ID returns -1 with nothing allocated.
            if (!found && _GetScreenCaptureInfo(deviceID) == null)
            {
                return -1;
            }
            // Reconnecting an ID keeps its existing Camera, so its format, preview count and
            // effects carry over.
            if (!_cameras.ContainsKey(deviceID))
            {
                _cameras[deviceID] = (IntPtr)Module1.Alloc<Camera>();
            }
            // IntPtr.Zero means no preview window; the one-argument overload passes it.
            if (subHwnd != IntPtr.Zero)
            {
                _AddPreview(deviceID, subHwnd);
            }
            return 0;
        }

        internal int _Connect(string deviceID)
        {
            return _Connect(deviceID, IntPtr.Zero);
        }

        /// <summary>
        /// Sets the format; false when the camera is not connected or does not offer the size.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool _CreateCamera(string deviceID, CameraSetupInfo info)
        {
            // _Connect must come first; only the size is checked against _EnumerateResolution,
            // while frame rate and codec are taken as given.
            var camera = _GetCamera(deviceID);
            if (camera == null || !_QuerySupport(deviceID, info.Width, info.Height))
            {
                return false;
            }
            // The fields are written only after both checks pass, so a false return leaves the
            // previous format in place.
            camera->Width = info.Width;
            camera->Height = info.Height;
            camera->FrameRate = info.FrameRate;
            camera->Codec = info.CodecType;
            return true;
        }

        internal unsafe void _AddPreview(string deviceID, IntPtr subHwnd)
        {
            var camera = _GetCamera(deviceID);
            if (camera != null)
            {
                // Previews is a count, not a set of windows: the same window added twice counts
                // twice, and subHwnd is not stored.
                camera->Previews++;
            }
        }

        internal unsafe void _RemovePreview(string deviceID, IntPtr subHwnd)
        {
            var camera = _GetCamera(deviceID);
            // The count never drops below zero, so removing from a camera with no previews does
            // nothing.
            if (camera != null && camera->Previews > 0)
            {
                camera->Previews--;
            }
        }

        /// <summary>
        /// Runs the camera; false when it has no preview window.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool _Preview(string deviceID)
        {
            var camera = _GetCamera(deviceID);
            // Unlike _Run, this refuses to start a camera that has no preview.
            if (camera == null || camera->Previews == 0)
            {
                return false;
            }
            camera->Running = true;
            return true;
        }

        internal unsafe void _Run(string deviceID)
        {
            var camera = _GetCamera(deviceID);
            if (camera != null)
            {
                camera->Running = true;
            }
        }

        internal unsafe void _Stop(string deviceID)
        {
            var camera = _GetCamera(deviceID);
            if (camera != null)
            {
                camera->Running = false;
            }
        }

        internal unsafe void _Pause(string deviceID, [MarshalAs(UnmanagedType.U1)] bool pause)
        {
            var camera = _GetCamera(deviceID);
            if (camera != null)
            {
                // Paused is kept apart from Running, so unpausing resumes a running camera without
                // another _Run.
                camera->Paused = pause;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool _IsCameraRunning(string deviceID)
        {
            var camera = _GetCamera(deviceID);
            // A paused camera reports not running even while Running is set.
            return camera != null && camera->Running && !camera->Paused;
        }

        internal unsafe void _StopAllRunning()
        {
            // Only Running is cleared; Paused, the preview counts, the objects and the recorders
            // stay as they are.
            foreach (var camera in _cameras.Values)
            {
                ((Camera*)camera.ToPointer())->Running = false;
            }
        }

        internal void _Select(string deviceID)
        {
            IntPtr camera;
            // An unknown or unconnected ID leaves the previous selection in place.
            if (_cameras.TryGetValue(deviceID, out camera))
            {
                _selectedCamera = camera;
            }
        }

        /// <summary>
        /// Stops the device's recording at dTime and takes the window's preview off it; the device
        /// is released with its last preview.
        /// </summary>
        internal unsafe void _Delete(string deviceID, ulong dTime, IntPtr hwnd)
        {
            // Recording stops first, while the device still exists, and _Release may free it
            // afterwards.
            _StopRecord(deviceID, dTime);
            _RemovePreview(deviceID, hwnd);
            var camera = _GetCamera(deviceID);
            // A null camera also covers a microphone or an unknown ID, which is therefore released
            // on every _Delete; a camera is kept while another window still previews it.
            if (camera == null || camera->Previews == 0)
            {
                _Release(deviceID);
            }
        }

        private unsafe void _Release(string deviceID)
        {
            // Text detection ends before the camera it reads is freed.
            _DoOcrDetect(deviceID, false);
            Module1.delete(_GetCamera(deviceID));
            Module1.delete(_GetMicrophone(deviceID));
            // Both maps drop the ID, so later calls treat it as not connected until _Connect runs
            // again.
            _cameras.Remove(deviceID);
            _microphones.Remove(deviceID);
        }
        #endregion

        #region recording
        /// <summary>
        /// Records into fileName under the video store folder. The recorder is kept under the
        /// video ID, or under the audio ID when only the microphone is connected; a device whose
        /// recorder still runs is not started again, a stopped one is released and replaced.
        /// </summary>
        internal unsafe void _StartRecord(string videoID, string audioID, ulong dTime, string fileName, int encoderType)
        {
            var camera = _GetCamera(videoID);
            var microphone = _GetMicrophone(audioID);
            // With camera "A" and microphone "B" both connected the recorder is kept under "A";
            // with "A" not connected it is kept under "B".
            string key = camera != null ? videoID : audioID;
            IntPtr previous;
            // With neither device connected nothing is recorded and no error is given.
            if (camera == null && microphone == null)
            {
                return;
            }
            if (_recorders.TryGetValue(key, out previous))
            {
                // A running recorder keeps going and the new fileName is ignored.
                if (!((RecordManager*)previous.ToPointer())->Stopped)
                {
                    return;
                }
                // The entry is removed before the recorder is released, so the map never holds a
                // freed pointer.
                _recorders.Remove(key);
                Module1.ReleaseRecord((RecordManager*)previous.ToPointer());
            }
            // A null store folder becomes an empty string, and Path.Combine then returns fileName
            // unchanged, relative to the current directory.
            var recorder = Module1.StartRecord(camera, microphone, Path.Combine(_videoStoreFolder ?? "", fileName), dTime, encoderType);
            // When no recorder comes back no entry is made, and an earlier stopped recorder for
            // this key is already gone.
            if (recorder != null)
            {
                _recorders[key] = (IntPtr)recorder;
            }
        }

        internal void _StartDVCamcorderRecord(string videoID, ulong dTime, string fileName, int encoderType)
        {
            // The audio ID is empty, so unless a microphone was connected under that ID the
            // recording has video only and is kept under videoID.
            _StartRecord(videoID, "", dTime, fileName, encoderType);
        }

        /// <summary>
        /// Stops every recorder, releases them and returns their files.
        /// </summary>
        internal unsafe IEnumerable<string> _StopAllRecord(ulong dTime, [MarshalAs(UnmanagedType.U1)] bool bForce)
        {
            var files = new List<string>();
            // Every recorder gets the same dTime and bForce, and its Path is read after its stop
            // call.
            foreach (var recorder in _recorders.Values)
            {
                var manager = (RecordManager*)recorder.ToPointer();
                Module1.StopRecord(manager, dTime, bForce);
                files.Add(new string(manager->Path));
            }
            // _Wait runs once, after all stop calls; the entries stay in _recorders, and
            // _StartRecord releases a stopped one when its key is used again.
            _Wait();
            return files;
        }

        internal unsafe string _GetFilePath(string deviceID)
        {
            IntPtr recorder;
            // The lookup uses the _StartRecord key, so an audio-only recording is found by its
            // audio ID.
            return _recorders.TryGetValue(deviceID, out recorder) ? new string(((RecordManager*)recorder.ToPointer())->Path) : null;
        }
        #endregion

        #region properties
        internal unsafe void _SetProperty(string deviceID, PropertyID key, object value, [MarshalAs(UnmanagedType.U1)] bool bAuto)
        {
            var camera = _GetCamera(deviceID);
            var microphone = _GetMicrophone(deviceID);
            // A camera takes every property through _PropertyMap; a microphone takes only Volume
            // and ignores other keys.
            if (camera != null)
            {
                camera->SetProperty(_PropertyMap[key], value, bAuto);
            }
            else if (microphone != null && key == PropertyID.Volume)
            {
                // Convert.ToInt32 rounds a double to the nearest integer with halves to even, so
                // 42.6 gives 43 and 42.5 gives 42.
                microphone->Volume = Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// Leaves value as it is for an unknown device.
        /// </summary>
        internal unsafe void _GetProperty(string deviceID, PropertyID key, ref object value)
        {
            var camera = _GetCamera(deviceID);
            var microphone = _GetMicrophone(deviceID);
            if (camera != null)
            {
                // A microphone asked for a key other than Volume also leaves value as the caller
                // passed it.
                value = camera->GetProperty(_PropertyMap[key]);
            }
            else if (microphone != null && key == PropertyID.Volume)
            {
                value = microphone->Volume;
            }
        }

        internal unsafe int _GetVolume(string deviceID)
        {
            var microphone = _GetMicrophone(deviceID);
            // An unconnected ID also gives 0, so it cannot be told apart from a volume of 0.
            return microphone != null ? microphone->Volume : 0;
        }

        internal unsafe AudioLevel _GetAudioLevel(string audioID, uint time)
        {
            var level = new AudioLevel();
            var microphone = _GetMicrophone(audioID);
            if (microphone != null)
            {
                // Both channels get the same Level; an unconnected ID returns a default level
                // whose time stays 0.
                level.left = microphone->Level;
                level.right = microphone->Level;
                level.time = time;
            }
            return level;
        }

        internal unsafe void _GetResolution(string deviceID, ref int width, ref int height)
        {
            var camera = _GetCamera(deviceID);
            // width and height keep the caller's values when the camera is not connected.
            if (camera != null)
            {
                width = camera->Width;
                height = camera->Height;
            }
        }

        internal unsafe FrameData _GetFrameData(string deviceID, IntPtr hwnd)
        {
            var camera = _GetCamera(deviceID);
            return camera != null ? camera->GetFrame() : null;
        }

        /// <summary>
        /// True when the chosen codec is one the device streams itself.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool _IsUseCompressedStream(string deviceID)
        {
            var camera = _GetCamera(deviceID);
            // A bit test: Codec 0b0110 against native 0b0010 shares a bit and gives true, while a
            // native value of 0 always gives false.
            return camera != null && (camera->Codec & _GetNativeCodecs(deviceID)) != 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe bool _IsUseAvcStream(string deviceID)
        {
            var camera = _GetCamera(deviceID);
            // The same test narrowed to the Avc bit, true only when both the chosen codec and the
            // native codecs include it.
            return camera != null && (camera->Codec & _GetNativeCodecs(deviceID) & IMoniker.Avc) != 0;
        }

        internal unsafe void _SetLatency(string deviceID, int videoLatency, int audioLatency)
        {
            var camera = _GetCamera(deviceID);
            if (camera != null)
            {
                // Both latencies are stored together; a microphone ID has no Camera and is
                // ignored.
                camera->VideoLatency = videoLatency;
                camera->AudioLatency = audioLatency;
            }
        }
        #endregion

        #region effects
        internal unsafe void _DoOcrDetect(string deviceID, [MarshalAs(UnmanagedType.U1)] bool detect)
        {
            var camera = _GetCamera(deviceID);
            if (camera != null)
            {
                // _Release calls this with false before freeing the camera; an unconnected ID does
                // nothing.
                OcrDetector.Switch(camera, detect);
            }
        }

        internal unsafe void _SetARSticker(string videoID, IntPtr hwnd, string filePath, double recordPositionX, double recordPositionY, double recordWidth, double recordHeight, [MarshalAs(UnmanagedType.U1)] bool useSticker, int position)
        {
            var camera = _GetCamera(videoID);
            if (camera != null)
            {
                // Only the on/off flag is stored on the camera.
                camera->Sticker = useSticker;
            }
        }

        internal unsafe void _SetMirrored(string videoID, IntPtr hwnd, [MarshalAs(UnmanagedType.U1)] bool mirrored)
        {
            var camera = _GetCamera(videoID);
            if (camera != null)
            {
                camera->Mirrored = mirrored;
            }
        }

        internal unsafe void _SetBeautyFace(string videoID, IntPtr hwnd, int bigEye, int thinFace, int skinBeautify, int brightness, int skinTone)
        {
            var camera = _GetCamera(videoID);
            if (camera != null)
            {
                // All five values are written on every call, so a caller changing one must pass
                // the current values of the others.
                camera->BigEye = bigEye;
                camera->ThinFace = thinFace;
                camera->SkinBeautify = skinBeautify;
                camera->Brightness = brightness;
                camera->SkinTone = skinTone;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal bool _InitOpenVINO(string imagePath)
        {
            // The library's result is returned as is.
            return Module1.InitOpenVINO(imagePath);
        }
        #endregion
    }
}
