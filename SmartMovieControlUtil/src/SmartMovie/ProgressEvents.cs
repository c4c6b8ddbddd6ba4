using System.Collections.Generic;

namespace SmartMovie
{
    /// <summary>
    /// Import progress: the files still to do, the one being done and the files that failed.
    /// </summary>
    public class ImportProgressEventArgs
    {
        public int RemainFiles { get; set; }
        public string CurrentFileName { get; set; }
        public List<string> ErrorList { get; set; }
        public bool IsSetFaceIDs { get; set; }
        public bool IsReCalcLabel { get; set; }
    }

    public class ImportSmartProgressEventArgs
    {
    }

    public enum CreateStatus
    {
        Create_Resource,
    }

    /// <summary>
    /// Progress of creating a smart movie; a listener sets IsCancel to stop it.
    /// </summary>
    public class CreateProgressEventArgs
    {
        public CreateStatus Status { get; set; }
        public int TotalCount { get; set; }
        public int RemainFiles { get; set; }
        public bool IsCancel { get; set; }
    }

    public delegate void CreateProgressEventHandler(CreateProgressEventArgs args);
    public delegate void CreateCommandEventHandler(IModeSetting modeSetting);
    public delegate void GenerateFaceGroupEventHandler(bool isSetFaceIDs);
    public delegate bool DrawBorderEventHandler(CutClipPos cutClipPos, List<CutClipPos> deletePosList);
    public delegate bool DrawMarkInIconEventHandler(double pos);
}
