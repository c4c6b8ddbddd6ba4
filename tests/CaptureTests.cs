/*
 * Exercises the capture layer through the static calls of CaptureManager: device listing,
 * connecting and previewing a camera, recording into a store folder with pauses, property reads,
 * OCR reports, screen-capture devices and the refusal of unknown ids. All tests share
 * CaptureManager's static state (store folder, connections, event subscribers), so each one sets
 * the folder or connects the devices it needs itself and unsubscribes its handlers before
 * asserting. Camera and Microphone are the first video and audio devices listed when the class is
 * first used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Capture;
using Xunit;

public class CaptureTests
{
    /// <summary>
    /// Initialised once per test class, so at least one video and one audio device must be listed
    /// or every test fails at type initialisation.
    /// </summary>
    static readonly string Camera = CaptureManager.EnumerateDeviced(DeviceType.Video)[0].ID;
    static readonly string Microphone = CaptureManager.EnumerateDeviced(DeviceType.Audio)[0].ID;

    /// <summary>
    /// A fresh, randomly named temp folder, so file names such as a.avi never collide between
    /// tests.
    /// </summary>
    static string NewFolder()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    }

    [Fact]
    public void ExampleRecordsAFile()
    {
        var output = new StringWriter();
        CaptureExample.Run(output);
        Assert.Contains("video 1280x720 30 fps", output.ToString());
        Assert.Contains("duration 5000", output.ToString());
    }

    [Fact]
    public void EnumerateListsCamerasThenScreenCaptures()
    {
        CaptureManager.Init();
        var video = CaptureManager.EnumerateDeviced(DeviceType.Video);
        var screens = CaptureManager.EnumerateDevicedWithNoCamera(DeviceType.Video);
        // The video list is expected to hold two cameras, the second a DV camcorder, followed by
        // at least two screen captures in the same order as the camera-less list.
        Assert.True(screens.Count >= 2);
        Assert.All(screens, d => Assert.StartsWith("Cyrofen Screen Capture", d.ID));
        Assert.Equal(screens.Select(d => d.ID), video.Skip(2).Select(d => d.ID));
        Assert.Equal(new[] { false, true }, video.Take(2).Select(d => CaptureManager.IsDVCamcorder(d.ID)));
        Assert.Equal(SourceType.Microphone, CaptureManager.EnumerateDeviced(DeviceType.Audio).Single().Sourcetype);
    }

    [Fact]
    public void ConnectPreviewAndRelease()
    {
        var window = new IntPtr(1);
        Assert.Equal(0, CaptureManager.Connect(Camera, window, false));
        // 800x600 is expected to be refused and 640x480 accepted; the frame data is then 640 * 480
        // * 4 = 1,228,800 bytes, four bytes a pixel.
        Assert.False(CaptureManager.CreateCamera(Camera, new CameraSetupInfo { Width = 800, Height = 600 }));
        Assert.True(CaptureManager.CreateCamera(Camera, new CameraSetupInfo { Width = 640, Height = 480 }));
        Assert.True(CaptureManager.Preview(Camera));
        Assert.True(CaptureManager.IsCameraRunning(Camera));
        Assert.Equal(640 * 480 * 4, CaptureManager.GetFrameData(Camera, window).Data.Length);
        CaptureManager.Delete(Camera, 0, window);
        Assert.False(CaptureManager.IsConnect(Camera));

        // Removing a connected device and listing again must leave it disconnected.
        CaptureManager.Connect(Camera);
        CaptureManager.Remove(DeviceType.Video, Camera);
        CaptureManager.EnumerateDeviced(DeviceType.Video);
        Assert.False(CaptureManager.IsConnect(Camera));
    }

    [Fact]
    public void RecordWritesTheFileThatStopAllRecordReturns()
    {
        var folder = NewFolder();
        CaptureManager.SetVideoStoreFolder(folder);
        CaptureManager.Connect(Camera);
        CaptureManager.Connect(Microphone);
        // Worked timing: recording runs from 1000 to the pause at 2000, then from the resume at
        // 5000 to the stop at 7000, so 1000 + 2000 = 3000 is the duration written into the file.
        CaptureManager.StartRecord(Camera, Microphone, 1000, "a.avi", 0);
        CaptureManager.PauseRecord(Camera, 2000, true);
        CaptureManager.PauseRecord(Camera, 5000, false);
        CaptureManager.StopRecord(Camera, Microphone, 7000);
        var file = Path.Combine(folder, "a.avi");
        Assert.Equal(file, CaptureManager.GetFilePath(Camera));
        Assert.Contains("audio True\nduration 3000", File.ReadAllText(file));
        // Only the video recording remains to be returned by StopAllRecord.
        Assert.Equal(new[] { file }, CaptureManager.StopAllRecord(8000, false));

        // An audio-only recorder is dropped when stopped.
        CaptureManager.StartRecord("", Microphone, 0, "b.wav", 0);
        CaptureManager.StopRecord("", Microphone, 10);
        Assert.True(File.Exists(Path.Combine(folder, "b.wav")));
        Assert.Empty(CaptureManager.StopAllRecord(20, false));
    }

    [Fact]
    public void SecondRecordingReplacesTheStoppedOneOnItsDevice()
    {
        var folder = NewFolder();
        CaptureManager.SetVideoStoreFolder(folder);
        CaptureManager.Connect(Camera);
        // one.avi is stopped at 1000; two.avi starts at 2000 and the start at 2500 while it still
        // records is expected to be ignored, so three.avi never appears and two.avi runs 5000 -
        // 2000 = 3000.
        CaptureManager.StartRecord(Camera, "", 0, "one.avi", 0);
        CaptureManager.StopRecord(Camera, 1000);
        CaptureManager.StartRecord(Camera, "", 2000, "two.avi", 0);
        CaptureManager.StartRecord(Camera, "", 2500, "three.avi", 0);
        CaptureManager.StopRecord(Camera, 5000);
        var file = Path.Combine(folder, "two.avi");
        Assert.Contains("duration 3000", File.ReadAllText(file));
        Assert.False(File.Exists(Path.Combine(folder, "three.avi")));
        Assert.Equal(new[] { file }, CaptureManager.StopAllRecord(6000, false));
    }

    [Fact]
    public void RecordIntoMissingFolderReportsAnError()
    {
        var errors = new List<int>();
        ErrorOccuredEventHandle handler = errors.Add;
        CaptureManager.ErrorOccuredEvent += handler;
        // The store folder names a path that was never created, so starting a recording must raise
        // exactly one error and leave the camera with no file path.
        CaptureManager.SetVideoStoreFolder(Path.Combine(NewFolder(), "missing"));
        CaptureManager.Connect(Camera);
        CaptureManager.StartRecord(Camera, "", 0, "a.avi", 0);
        CaptureManager.ErrorOccuredEvent -= handler;
        Assert.Single(errors);
        Assert.Null(CaptureManager.GetFilePath(Camera));
    }

    [Fact]
    public void PropertiesReadBackExceptInAutoMode()
    {
        CaptureManager.Connect(Camera);
        CaptureManager.Connect(Microphone);
        CaptureManager.SetProperty(Camera, PropertyID.Brightness, 40, false);
        // A set with auto mode on is expected not to replace the manual value, so 40 reads back.
        CaptureManager.SetProperty(Camera, PropertyID.Brightness, 90, true);
        CaptureManager.SetProperty(Microphone, PropertyID.Volume, 10, false);
        object brightness = null;
        CaptureManager.GetProperty(Camera, PropertyID.Brightness, ref brightness);
        Assert.Equal(40, brightness);
        Assert.Equal(10, CaptureManager.GetVolume(Microphone));
        Assert.Equal(-20, CaptureManager.GetAudioLevel(Microphone, 5).left);
    }

    [Fact]
    public void FormatSetAsPropertyIsTheCamerasFormat()
    {
        var folder = NewFolder();
        CaptureManager.SetVideoStoreFolder(folder);
        CaptureManager.Connect(Camera);
        CaptureManager.CreateCamera(Camera, new CameraSetupInfo { Width = 640, Height = 480, FrameRate = 30 });
        object frameRate = null;
        CaptureManager.GetProperty(Camera, PropertyID.FrameRate, ref frameRate);
        // The frame rate reads back boxed as a double, so comparing with the integer 30 would
        // fail.
        Assert.Equal(30.0, frameRate);
        // Setting frame rate and codec as properties must change the recorded format to 15 fps and
        // switch to the compressed stream.
        CaptureManager.SetProperty(Camera, PropertyID.FrameRate, 15, false);
        CaptureManager.SetProperty(Camera, PropertyID.Codec, 1, false);
        Assert.True(CaptureManager.IsUseCompressedStream(Camera));
        CaptureManager.StartRecord(Camera, "", 0, "a.avi", 0);
        CaptureManager.StopRecord(Camera, 1000);
        CaptureManager.StopAllRecord(1000, false);
        Assert.Contains("video 640x480 15 fps", File.ReadAllText(Path.Combine(folder, "a.avi")));
    }

    [Fact]
    public void OcrReportsEachPassWhileDetectingThenCanceled()
    {
        var reports = new List<OcrInfo>();
        var passed = new ManualResetEventSlim();
        // Reports arrive on another thread, hence the lock; the event is set after the first
        // report so the test waits up to ten seconds for one pass.
        OcrFinishedEventHandle handler = info => { lock (reports) { reports.Add(info); } passed.Set(); };
        CaptureManager.OcrFinishedEvent += handler;
        CaptureManager.Connect(Camera);
        CaptureManager.DoOcrDetect(Camera, true);
        Assert.True(passed.Wait(10000));
        CaptureManager.DoOcrDetect(Camera, false);
        CaptureManager.OcrFinishedEvent -= handler;
        // The first pass is expected to fail to detect, and the last report, after detection is
        // turned off, to be the cancellation.
        Assert.Equal(OCRStatus.Failed, reports[0].eStatus);
        Assert.Equal(OCRStatus.Canceled, reports.Last().eStatus);
    }

    [Fact]
    public void ScreenCapturesKeepTheirIdsAndReportChanges()
    {
        var changes = new List<DeviceInfo>();
        DeviceChangedEventHandle handler = changes.Add;
        CaptureManager.DeviceChangedEvent += handler;
        CaptureManager.AddScreenCapture(@"\\.\DISPLAY2", "second");
        CaptureManager.AddScreenCapture(@"\\.\DISPLAY1", "first");
        // changes[0] and changes[1] are the two additions in call order; deleting the first must
        // report its id as Removed, and adding a display again must get an id different from both.
        string deleted = changes[0].ID, kept = changes[1].ID;
        CaptureManager.DeleteScreenCapture(deleted);
        CaptureManager.AddScreenCapture(@"\\.\DISPLAY1", "again");
        CaptureManager.DeviceChangedEvent -= handler;

        Assert.Equal(deleted, changes[2].ID);
        Assert.Equal(DeviceStatus.Removed, changes[2].Status);
        Assert.Null(CaptureManager.GetScreenCaptureInfo(deleted));
        Assert.Equal("first", CaptureManager.GetScreenCaptureInfo(kept).MonitorSymbolName);
        Assert.DoesNotContain(changes[3].ID, new[] { deleted, kept });
        Assert.True(CaptureManager.QuerySupport(kept, 1920, 1080));
    }

    [Fact]
    public void UnknownDeviceIsRefused()
    {
        // An unknown id gives -1 from Connect, false from the other calls, and GetProperty must
        // leave the ref value at 7.
        Assert.Equal(-1, CaptureManager.Connect("unknown", IntPtr.Zero, false));
        Assert.False(CaptureManager.IsConnect("unknown"));
        Assert.False(CaptureManager.CreateCamera("unknown", new CameraSetupInfo()));
        object value = 7;
        CaptureManager.GetProperty("unknown", PropertyID.Brightness, ref value);
        Assert.Equal(7, value);
    }
}
