/*
 * Numeric shell folder ids; each member's value is the id itself, so (int)CSIDL.APPDATA gives 0x1a
 * to pass on.
 */
namespace SmartMovie
{
    /// <summary>
    /// The Win32 shell folder ids (CSIDL_*) that SymbolicPath asks SHGetSpecialFolderPath for.
    /// </summary>
    public enum CSIDL
    {
        /// <summary>
        /// Members are not in numeric order, but each value is distinct, so every name maps to one
        /// folder id.
        /// </summary>
        MYDOCUMENTS = 0x0005,
        PROGRAMS = 0x0002,
        FAVORITES = 0x0006,
        STARTUP = 0x0007,
        MYMUSIC = 0x000d,
        MYVIDEO = 0x000e,
        DESKTOPDIRECTORY = 0x0010,
        COMMON_STARTMENU = 0x0016,
        COMMON_PROGRAMS = 0x0017,
        COMMON_STARTUP = 0x0018,
        COMMON_DESKTOPDIRECTORY = 0x0019,
        APPDATA = 0x001a,
        LOCAL_APPDATA = 0x001c,
        COMMON_FAVORITES = 0x001f,
        COMMON_APPDATA = 0x0023,
        WINDOWS = 0x0024,
        SYSTEM = 0x0025,
        PROGRAM_FILES = 0x0026,
        MYPICTURES = 0x0027,
        PROGRAM_FILES_COMMON = 0x002b,
        COMMON_TEMPLATES = 0x002d,
        COMMON_DOCUMENTS = 0x002e,
        COMMON_ADMINTOOLS = 0x002f,
        ADMINTOOLS = 0x0030,
        COMMON_MUSIC = 0x0035,
        COMMON_PICTURES = 0x0036,
        COMMON_VIDEO = 0x0037,
    }
}
