/*
 * Small shared types: a float rectangle, media split kinds, expert levels, view-match rankings,
 * object kinds, change kinds and player states.
 */
namespace SmartMovie
{
    public struct SMRect
    {
        public float x;
        public float y;
        public float width;
        public float height;
    }

    public enum MediaSplitType
    {
        None,
        Any,
        Playback,
        Edit,
    }

    /// <summary>
    /// Levels rise from None at 0 to Debug at 5, so they can be compared as numbers.
    /// </summary>
    public enum MvExpertLevel
    {
        None = 0,
        Rookie = 1,
        Normal = 2,
        Expert = 3,
        Scripting = 4,
        Debug = 5
    }

    public enum MvRanking
    {
        MisMatch = 0,
        PartialMatch = 1,
        GoodMatch = 2,
        PerfectMatch = 3,
        ScriptingMatch = 4,
        /// <summary>
        /// MaxRanking is another name for ScriptingMatch, 4; DebugOnly, at 5, sits above it.
        /// </summary>
        MaxRanking = ScriptingMatch,
        /// <summary>
        /// Offered only to a view hint at the Debug level.
        /// </summary>
        DebugOnly = 5
    }

    /// <summary>
    /// NGObject comes first, so it is the default value, 0, of an ObjectType field.
    /// </summary>
    public enum ObjectType
    {
        NGObject,
        AV_Clip,
        Video_Clip,
        Audio_Clip,
        Still,
        Filter,
        Transition,
        Sequence,
    }

    public enum ObjectChangeType
    {
        None,
        Added,
        Deleted,
        Modified,
        DependentModified,
    }

    public enum PlayerStatus
    {
        PS_None,
        PS_Play,
        PS_Pause,
        PS_Stop,
        PS_Seek,
        /// <summary>
        /// Playing reached the end of the media.
        /// </summary>
        PS_Finish,
        PS_Loading,
    }
}
