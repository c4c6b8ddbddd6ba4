/*
 * Read-only movie-making options: create mode, aspect, beat fitting, effect, transition, date and
 * title switches, background music, interval, face and one-file-per-day selection, and folder. The
 * document manager, the modify-settings command and the timeline model each take it.
 */
namespace SmartMovie
{
    public interface IModeSetting
    {
        CreateModeEnum CreateMode { get; }
        AspectType AspectType { get; }
        bool IsFitToBeat { get; }
        bool IsEffectsEnable { get; }
        bool IsTransitionEnable { get; }
        bool IsDateTagEnable { get; }
        bool IsTitlesEnable { get; }
        string BackgroundMusic { get; }
        uint BackgroundMusicID { get; }
        int CustomIntervalSecond { get; }
        bool IsSelectedFaces { get; }
        bool IsBGMusicEnable { get; }
        bool IsSelectOneFilePerDay { get; }
        int CurrentFolder { get; }
    }
}
