// Stand-in for the capture hardware that CaptureManager looks up: the DirectShow device monikers
// (IMoniker) of a fixed device set, one USB camera, one DV camcorder and one microphone; the
// monitors (MonitorHandleInfo), two side by side; and the Canon DSLR check (IDeviceCheck), which
// finds no DSLR here.
using System;
using System.Collections.Generic;

namespace Capture
{
    internal struct IMoniker
    {
        /// <summary>Bits of Codecs: the compressed formats a device streams itself.</summary>
        public const int Mjpg = 1;
        public const int Avc = 2;

        static readonly (string Id, string Name, DeviceType Type, ulong ExtId, int Codecs, string[] Sizes)[] _devices =
        {
            (@"@device:pnp:\\?\usb#vid_046d&pid_0825#cam0", "USB Camera", DeviceType.Video, 0, Mjpg | Avc, new[] { "640x480", "1280x720", "1920x1080" }),
            (@"@device:pnp:\\?\avc#vid_054c&pid_0001#dv0", "DV Camcorder", DeviceType.Video, 0x0800460100A1B2C3, 0, new[] { "720x480" }),
            (@"@device:cm:wave#mic0", "Microphone (USB Audio)", DeviceType.Audio, 0, 0, new string[0]),
        };

        int _index;

        public string DisplayName { get { return _devices[_index].Id; } }
        public string FriendlyName { get { return _devices[_index].Name; } }
        public DeviceType Type { get { return _devices[_index].Type; } }
        /// <summary>The IAMExtDevice external device ID; 0 for devices that are not tape decks.</summary>
        public ulong ExtDeviceId { get { return _devices[_index].ExtId; } }
        public int Codecs { get { return _devices[_index].Codecs; } }
        public string[] Resolutions { get { return _devices[_index].Sizes; } }

        public static IEnumerable<IMoniker> Enumerate(DeviceType type)
        {
            for (int i = 0; i < _devices.Length; i++)
            {
                if (_devices[i].Type == type)
                {
                    yield return new IMoniker { _index = i };
                }
            }
        }

        public static bool Find(string displayName, out IMoniker moniker)
        {
            moniker = new IMoniker { _index = Array.FindIndex(_devices, d => d.Id == displayName) };
            return moniker._index >= 0;
        }
    }

    internal struct MonitorHandleInfo
    {
        public static IEnumerable<MonitorInfo> Enumerate()
        {
            for (int i = 0; i < 2; i++)
            {
                var info = new MonitorInfo();
                info.mRect = new CaptureRect { X = 1920 * i, Width = 1920, Height = 1080 };
                info.mMonitorName = "Generic PnP Monitor";
                info.mIdentifer = @"\\.\DISPLAY" + (i + 1);
                info.mMonitorSymbolName = @"\\?\DISPLAY#GSM5B7" + i + "#{e6f07b5f-ee97-4a90-b076-33f57bf4eaa7}";
                yield return info;
            }
        }
    }

    internal struct IDeviceCheck
    {
    }
}
