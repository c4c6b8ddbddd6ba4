using System;
using Xunit;

namespace SmartMovie.Tests
{
    /// <summary>
    /// Starts the plug-ins of SmartMovieLibrary.dll through ExtenderManager once for the whole
    /// test run, as the program starts them once; the engine and its services stay published.
    /// </summary>
    internal static class TestEngine
    {
        private static readonly object _lock = new object();

        internal static void Start()
        {
            lock (_lock)
            {
                if (PublicInterface.Get<IDocumentManager>() == null)
                {
                    ExtenderManager manager = new ExtenderManager { Folder = AppDomain.CurrentDomain.BaseDirectory, Pattern = "SmartMovieLibrary.dll" };
                    Assert.Equal(ExtenderManager.Result.Ok, manager.Initialize(true));
                }
            }
        }
    }

    /// <summary>
    /// The create-movie choices as MovieModeControl hands them on.
    /// </summary>
    internal class ModeSetting : IModeSetting
    {
        public CreateModeEnum CreateMode { get; set; }
        public AspectType AspectType { get; set; }
        public bool IsFitToBeat { get; set; }
        public bool IsEffectsEnable { get; set; }
        public bool IsTransitionEnable { get; set; }
        public bool IsDateTagEnable { get; set; }
        public bool IsTitlesEnable { get; set; }
        public string BackgroundMusic { get; set; }
        public uint BackgroundMusicID { get; set; }
        public int CustomIntervalSecond { get; set; }
        public bool IsSelectedFaces { get; set; }
        public bool IsBGMusicEnable { get; set; }
        public bool IsSelectOneFilePerDay { get; set; }
        public int CurrentFolder { get; set; }
    }
}
