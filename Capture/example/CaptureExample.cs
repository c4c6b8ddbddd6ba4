using System;
using System.IO;
using Capture;

/// <summary>
/// Example of the Capture library: lists the devices, records from the first camera and the
/// microphone into the temp folder and prints what it got.
/// </summary>
public static class CaptureExample
{
    public static void Main()
    {
        Run(Console.Out);
    }

    public static void Run(TextWriter output)
    {
        var camera = CaptureManager.EnumerateDeviced(DeviceType.Video)[0];
        var microphone = CaptureManager.EnumerateDeviced(DeviceType.Audio)[0];
        output.WriteLine("camera: {0}, microphone: {1}", camera.Name, microphone.Name);
        CaptureManager.SetVideoStoreFolder(Path.GetTempPath());
        CaptureManager.Connect(camera.ID);
        CaptureManager.Connect(microphone.ID);
        CaptureManager.CreateCamera(camera.ID, new CameraSetupInfo { Width = 1280, Height = 720, FrameRate = 30 });
        CaptureManager.StartRecord(camera.ID, microphone.ID, 0, "CaptureExample.avi", 0);
        CaptureManager.StopRecord(camera.ID, microphone.ID, 5000);
        foreach (var file in CaptureManager.StopAllRecord(5000, false))
        {
            output.WriteLine(file);
            output.Write(File.ReadAllText(file));
        }
    }
}
