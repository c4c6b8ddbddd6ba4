// Stand-in for the native recorder (RecordManager and Module1's record functions), the OpenVINO
// start-up and the native heap (Module1.delete frees what Module1.Alloc gives, as delete does for
// msclr's string nodes). There is no encoder: a recording is a small text file naming the format,
// the encoder, whether audio was taken and the recorded length (stop - start - paused time).
// StartRecord creates the file, StopRecord writes it.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Capture;

internal unsafe struct RecordManager
{
    public ulong Start;
    public ulong PausedAt;
    public ulong PausedTime;
    public bool IsPaused;
    public bool Stopped;
    public bool Audio;
    public int Width;
    public int Height;
    public double FrameRate;
    public int Encoder;
    public fixed char Path[260];
}

internal static unsafe class Module1
{
    internal static T* Alloc<T>() where T : unmanaged
    {
        var p = (T*)Marshal.AllocHGlobal(sizeof(T));
        *p = default(T);
        return p;
    }

    internal static void delete(void* p)
    {
        if (p != null)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }
    }

    /// <summary>
    /// Returns null, after reporting the error through CaptureManager.OnErrorOccured, when the file
    /// cannot be created.
    /// </summary>
    internal static RecordManager* StartRecord(Camera* camera, Microphone* microphone, string path, ulong time, int encoderType)
    {
        try
        {
            File.Create(path).Dispose();
        }
        catch (Exception e)
        {
            CaptureManager.OnErrorOccured(Marshal.GetHRForException(e));
            return null;
        }
        var recorder = Alloc<RecordManager>();
        recorder->Start = time;
        recorder->Encoder = encoderType;
        recorder->Audio = microphone != null;
        if (camera != null)
        {
            recorder->Width = camera->Width;
            recorder->Height = camera->Height;
            recorder->FrameRate = camera->FrameRate;
        }
        for (int i = 0; i < path.Length && i < 259; i++)
        {
            recorder->Path[i] = path[i];
        }
        return recorder;
    }

    internal static void PauseRecord(RecordManager* recorder, ulong time, bool pause)
    {
        if (pause && !recorder->IsPaused)
        {
            recorder->PausedAt = time;
        }
        else if (!pause && recorder->IsPaused)
        {
            recorder->PausedTime += time - recorder->PausedAt;
        }
        recorder->IsPaused = pause;
    }

    /// <summary>
    /// A second stop changes nothing. Nothing is buffered, so a forced stop ends the same way.
    /// </summary>
    internal static void StopRecord(RecordManager* recorder, ulong time, bool force)
    {
        if (!recorder->Stopped)
        {
            PauseRecord(recorder, time, false);
            recorder->Stopped = true;
            File.WriteAllText(new string(recorder->Path), string.Format("video {0}x{1} {2} fps\nencoder {3}\naudio {4}\nduration {5}\n",
                recorder->Width, recorder->Height, recorder->FrameRate, recorder->Encoder, recorder->Audio, time - recorder->Start - recorder->PausedTime));
        }
    }

    internal static void ReleaseRecord(RecordManager* recorder)
    {
        delete(recorder);
    }

    /// <summary>
    /// There is no inference engine here: it starts when the image file exists.
    /// </summary>
    internal static bool InitOpenVINO(string imagePath)
    {
        return File.Exists(imagePath);
    }
}
