/*
 * Expands path strings containing ${Name} tokens into real folders. ExpandSymbolicPath finds each
 * token and looks it up in a dictionary built once on first use from shell special folders, the
 * entry assembly's directory and the product name. It then replaces every occurrence of the token
 * with that value. A result still holding ${ or } comes back as null, so an unknown or malformed
 * token never reaches file code. The public constants are the token spellings callers embed in
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;

namespace SmartMovie
{
    public static class SymbolicPath
    {
        #region Symbolic Path
        /// <summary>
        /// Each constant is both a dictionary key and the exact text callers write, and the lookup
        /// is case-sensitive.
        /// </summary>
        public const string AppDir = "${AppDir}";
        public const string AppName = "${AppName}";

        // %windir%
        public const string Windows = "${Windows}";
        // %windir%\system32
        public const string System = "${System}";
        // %ProgramFiles%
        public const string ProgramFiles = "${ProgramFiles}";
        // %CommonProgramFiles%
        public const string ProgramFilesCommon = "${ProgramFilesCommon}";
        // Current user's start Menu items that are at the user programs
        public const string UserPrograms = "${UserPrograms}";
        // Current user's Startup folder
        public const string UserStartup = "${UserStartup}";
        // Current user's Favorites folder
        public const string UserFavorites = "${UserFavorites}";
        // Current user's "My Documents" folder
        public const string UserDocuments = "${UserDocuments}";
        // Current user's "My Pictures" folder
        public const string UserPictures = "${UserPictures}";
        // Current user's "My Music" folder
        public const string UserMusic = "${UserMusic}";
        // Current user's "My Video" folder
        public const string UserVideo = "${UserVideo}";
        // Current user's "Desktop" folder
        public const string UserDesktop = "${UserDesktop}";
        // Current user's "Application Data" folder
        public const string UserAppData = "${UserAppData}";
        // Current user's "Local Settings\Application Data" folder
        public const string UserLocalAppData = "${UserLocalAppData}";
        // Local administrators group file system directory
        public const string UserAdmin = "${UserAdmin}";
        //All users's start Menu folder
        public const string AllStartMenu = "${AllStartMenu}";
        // All users's start Menu items that are at the user programs
        public const string AllPrograms = "${AllPrograms}";
        // All users's Startup folder
        public const string AllStartup = "${AllStartup}";
        // All users's Desktop folder
        public const string AllDesktop = "${AllDesktop}";
        // All users's Favorites folder
        public const string AllFavorites = "${AllFavorites}";
        // All users's "Application Data" folder
        public const string AllAppData = "${AllAppData}";
        // Application data for new users
        public const string AllTemplates = "${AllTemplates}";
        // All users's "Document" folder
        public const string AllDocuments = "${AllDocuments}";
        // All users's "Picture" folder
        public const string AllPictures = "${AllPictures}";
        // All users's "Music" folder
        public const string AllMusic = "${AllMusic}";
        // All users's "Video" folder
        public const string AllVideo = "${AllVideo}";
        // Common administrators group file system directory
        public const string AllAdmin = "${AllAdmin}";
        #endregion

        #region Define PathSymbol
        /// <summary>
        /// Null until SymbolicPathDictionary is first read; after that the same dictionary is
        /// returned and never rebuilt, so folder values stay fixed for the life of the process.
        /// </summary>
        private static Dictionary<string, string> s_SPDict = null;

        [DllImport("shell32.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// For example, "${AppDir}\Media" becomes the executable's folder followed by \Media. A
        /// token the dictionary lacks, such as ${Foo}, stays in the text and makes the result null.
        /// Any stray } does the same, even in an otherwise plain path. A string with no braces
        /// comes back unchanged.
        /// </summary>
        public static string ExpandSymbolicPath(string symbolicPath)
        {
            // Matches a dollar sign, an opening brace, letters only and a closing brace, so a
            // token with digits or underscores is never expanded and the result becomes null.
            Regex reg = new Regex(@"(\${[a-zA-Z]*})(?x)");

            MatchCollection mc = reg.Matches(symbolicPath);
            foreach (Match m in mc)
            {
                string pathSymbol;
                if (SymbolicPathDictionary.TryGetValue(m.Value, out pathSymbol))
                {
                    // Replace swaps every occurrence at once, so when a token appears twice, its
                    // later match finds nothing left to replace.
                    symbolicPath = symbolicPath.Replace(m.Value, pathSymbol);
                }
            }

            //return null; for avoiding undesired file path
            if (symbolicPath.Contains(@"${") || symbolicPath.Contains("}"))
            {
                return null;
            }

            return symbolicPath;
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each token constant may be added only once
        /// below.
        /// </summary>
        private static Dictionary<string, string> SymbolicPathDictionary
        {
            get
            {
                if (s_SPDict == null)
                {
                    s_SPDict = new Dictionary<string, string>();

                    //Windows
                    s_SPDict.Add(SymbolicPath.Windows, SpecialFolder((int)CSIDL.WINDOWS));

                    //System
                    s_SPDict.Add(SymbolicPath.System, SpecialFolder((int)CSIDL.SYSTEM));

                    //Program Files
                    s_SPDict.Add(SymbolicPath.ProgramFiles, SpecialFolder((int)CSIDL.PROGRAM_FILES));

                    //CommonProgramFiles
                    s_SPDict.Add(SymbolicPath.ProgramFilesCommon, SpecialFolder((int)CSIDL.PROGRAM_FILES_COMMON));

                    //User Start Menu > Programs
                    s_SPDict.Add(SymbolicPath.UserPrograms, SpecialFolder((int)CSIDL.PROGRAMS));

                    //User Startup
                    s_SPDict.Add(SymbolicPath.UserStartup, SpecialFolder((int)CSIDL.STARTUP));

                    //User Favorites
                    s_SPDict.Add(SymbolicPath.UserFavorites, SpecialFolder((int)CSIDL.FAVORITES));

                    s_SPDict.Add(SymbolicPath.UserDocuments, SpecialFolder((int)CSIDL.MYDOCUMENTS));

                    s_SPDict.Add(SymbolicPath.UserPictures, SpecialFolder((int)CSIDL.MYPICTURES));

                    s_SPDict.Add(SymbolicPath.UserMusic, SpecialFolder((int)CSIDL.MYMUSIC));

                    s_SPDict.Add(SymbolicPath.UserVideo, SpecialFolder((int)CSIDL.MYVIDEO));

                    s_SPDict.Add(SymbolicPath.UserDesktop, SpecialFolder((int)CSIDL.DESKTOPDIRECTORY));

                    //User Application Data
                    s_SPDict.Add(SymbolicPath.UserAppData, SpecialFolder((int)CSIDL.APPDATA));

                    s_SPDict.Add(SymbolicPath.UserLocalAppData, SpecialFolder((int)CSIDL.LOCAL_APPDATA));

                    s_SPDict.Add(SymbolicPath.UserAdmin, SpecialFolder((int)CSIDL.ADMINTOOLS));

                    // Other
                    s_SPDict.Add(SymbolicPath.AllStartMenu, SpecialFolder((int)CSIDL.COMMON_STARTMENU));

                    s_SPDict.Add(SymbolicPath.AllPrograms, SpecialFolder((int)CSIDL.COMMON_PROGRAMS));

                    s_SPDict.Add(SymbolicPath.AllStartup, SpecialFolder((int)CSIDL.COMMON_STARTUP));

                    s_SPDict.Add(SymbolicPath.AllDesktop, SpecialFolder((int)CSIDL.COMMON_DESKTOPDIRECTORY));

                    s_SPDict.Add(SymbolicPath.AllFavorites, SpecialFolder((int)CSIDL.COMMON_FAVORITES));

                    s_SPDict.Add(SymbolicPath.AllAppData, SpecialFolder((int)CSIDL.COMMON_APPDATA));

                    s_SPDict.Add(SymbolicPath.AllTemplates, SpecialFolder((int)CSIDL.COMMON_TEMPLATES));

                    s_SPDict.Add(SymbolicPath.AllDocuments, SpecialFolder((int)CSIDL.COMMON_DOCUMENTS));

                    s_SPDict.Add(SymbolicPath.AllPictures, SpecialFolder((int)CSIDL.COMMON_PICTURES));

                    s_SPDict.Add(SymbolicPath.AllMusic, SpecialFolder((int)CSIDL.COMMON_MUSIC));

                    s_SPDict.Add(SymbolicPath.AllVideo, SpecialFolder((int)CSIDL.COMMON_VIDEO));

                    s_SPDict.Add(SymbolicPath.AllAdmin, SpecialFolder((int)CSIDL.COMMON_ADMINTOOLS));

                    // Application Path
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    // AppDir is the folder of the entry assembly's file, the same folder
                    // BraverenApplication.StartupPath returns.
                    s_SPDict.Add(SymbolicPath.AppDir, Path.GetDirectoryName(entryAssembly.Location));

                    AssemblyProductAttribute productAttribute =
                        Attribute.GetCustomAttribute(entryAssembly,
                        typeof(AssemblyProductAttribute)) as AssemblyProductAttribute;
                    // Without a product attribute, the name falls back to the main module's file
                    // name, extension included.
                    if (productAttribute != null)
                    {
                        s_SPDict.Add(SymbolicPath.AppName, productAttribute.Product);
                    }
                    else
                    {
                        s_SPDict.Add(SymbolicPath.AppName, Process.GetCurrentProcess().MainModule.ModuleName);
                    }
                }
                return s_SPDict;
            }
        }

        /// <summary>
        /// Asks the shell for the folder with the given identifier and returns the buffer's text;
        /// fCreate is false, so a missing folder is not created.
        /// </summary>
        private static string SpecialFolder(int id)
        {
            // 260 is the classic Windows path length that SHGetSpecialFolderPath expects its
            // buffer to hold.
            StringBuilder path = new StringBuilder(260);
            SHGetSpecialFolderPath(IntPtr.Zero, path, id, false);
            return path.ToString();
        }

        #endregion
    }
}
