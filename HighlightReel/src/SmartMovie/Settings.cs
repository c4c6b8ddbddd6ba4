using System;
using System.IO;
using System.Windows.Markup;
using System.Xml;
using PelriTro;

namespace SmartMovie
{
    //=====================================
    // Event Args
    public class SettingsChangedEventArgs : NotifyDictionaryChangedEventArgs<string, object>
    {
        public SettingsChangedEventArgs(NotifyDictionaryChangedAction action, string key, object oldValue, object newValue) : base(action, key, oldValue, newValue) { }
    }
    //=====================================

    public class Settings : ISettings, IPublicInterface
    {
        /// <summary>
        /// Either path may be null or empty; the matching dictionary is then never created, and
        /// reads and writes for that scope do nothing.
        /// </summary>
        String m_UserSettingsPath;
        String m_AllUserSettingsPath;
        bool m_UserSettingsModified;
        bool m_AllUserSettingsModified;
        /// <summary>
        /// These two are null only when their path was null or empty. Every member that touches
        /// them checks for null first.
        /// </summary>
        SettingsDictionary m_UserDictionary;
        SettingsDictionary m_AllUserDictionary;

        //=====================================
        // Event Handler
        public class SettingsChangedEventArgs : NotifyDictionaryChangedEventArgs<string, object>
        {
            public SettingsChangedEventArgs(NotifyDictionaryChangedAction action, string key, object oldValue, object newValue) : base(action, key, oldValue, newValue) { }
        }

        /// <summary>
        /// This nested delegate and event-args type hide the namespace-level ones of the same name.
        /// SettingsChanged therefore carries the nested args type.
        /// </summary>
        public delegate void SettingsChangedEventHandler(object sender, SettingsChangedEventArgs e);
        //=====================================

        //=====================================
        // Events
        public event SettingsChangedEventHandler SettingsChanged;
        #region Constructor
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        /// <summary>
        /// Constructor
        /// </summary>
        //---------------------------------------------------------------------
        public Settings(String userSettingsPath, String allUserSettingsPath)
        {
            m_UserSettingsPath = userSettingsPath;
            m_AllUserSettingsPath = allUserSettingsPath;
            
            // An unreadable or missing file does not stop construction. ReadSettings returns null,
            // and an empty dictionary takes its place.
            if (!String.IsNullOrEmpty(m_UserSettingsPath))
            {
                m_UserDictionary = ReadSettings(m_UserSettingsPath);
                if (m_UserDictionary == null)
                {
                    m_UserDictionary = new SettingsDictionary();
                }
                // The handler is attached only after the file has been loaded. The load itself
                // therefore never marks the scope modified or triggers a save.
                m_UserDictionary.DictionaryChanged += OnUserDictionaryChanged;
            }

            if (!String.IsNullOrEmpty(m_AllUserSettingsPath))
            {
                m_AllUserDictionary = ReadSettings(m_AllUserSettingsPath);
                if (m_AllUserDictionary == null)
                {
                    m_AllUserDictionary = new SettingsDictionary();
                }
                m_AllUserDictionary.DictionaryChanged += OnAllUserDictionaryChanged;
            }
        }
        #endregion
        #region ISettings Members

        /// <summary>
        /// This is true while either scope has unsaved changes. Save clears only the flags of the
        /// scopes it wrote.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return m_UserSettingsModified || m_AllUserSettingsModified;

            }
        }

        /// <summary>
        /// When this is on, every single change writes the whole file of its scope at once. Batches
        /// of writes then rewrite the file once per key.
        /// </summary>
        public bool IsAutoSave { get; set; }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Save data to File.
        /// </summary>
        public void Save()
        {
            // Each scope is written only if it changed. The flag stays set when WriteSettings
            // failed, so the scope reads as modified and a later Save tries the write again.
            if (m_UserSettingsModified)
            {
                m_UserSettingsModified = !WriteSettings(m_UserSettingsPath, m_UserDictionary);
            }
            if (m_AllUserSettingsModified)
            {
                m_AllUserSettingsModified = !WriteSettings(m_AllUserSettingsPath, m_AllUserDictionary);
            }
        }


        public string ExpandSymbolicPath(string symbolicPath)
        {
            return (SymbolicPath.ExpandSymbolicPath(symbolicPath));
        }


        #region Write Settings
        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a String value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingString(String tagPath, String tagName, String value)
        {
            // Only an empty string is refused here. A null value is refused later, in
            // SetObjectCore.
            if (value == String.Empty)
            {
                throw new ArgumentException("value cannot be string.Empty");
            }
            // Without a module name the key is "tagPath.tagName". For example, "View" and "Zoom"
            // give "View.Zoom".
            return SetObjectCore(GetKey(tagPath, tagName), value, false);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a String value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingString(String tagPath, String tagName, String value, bool bAllUsers)
        {
            if (value == String.Empty)
            {
                throw new ArgumentException("value cannot be string.Empty");
            }
            return SetObjectCore(GetKey(tagPath, tagName), value, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a String value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingString(String tagPath, String tagName, String value, bool bAllUsers, String moduleName)
        {
            if (value == String.Empty)
            {
                throw new ArgumentException("value cannot be string.Empty");
            }
            // With a module name the key is "module.tagPath.tagName". For example, "Cam", "View"
            // and "Zoom" give "Cam.View.Zoom". Such an entry is separate from the unprefixed
            // "View.Zoom".
            return SetObjectCore(GetKey(moduleName, tagPath, tagName), value, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a Double value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingDouble(String tagPath, String tagName, double value)
        {
            return SetObjectCore(GetKey(tagPath, tagName), value, false);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a Double value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingDouble(String tagPath, String tagName, double value, bool bAllUsers)
        {
            return SetObjectCore(GetKey(tagPath, tagName), value, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a Double value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingDouble(String tagPath, String tagName, double value, bool bAllUsers, String moduleName)
        {
            return SetObjectCore(GetKey(moduleName, tagPath, tagName), value, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a Bool value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingBool(String tagPath, String tagName, bool value)
        {
            return SetObjectCore(GetKey(tagPath, tagName), value, false);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a Bool value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingBool(String tagPath, String tagName, bool value, bool bAllUsers)
        {
            return SetObjectCore(GetKey(tagPath, tagName), value, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a Bool value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingBool(String tagPath, String tagName, bool value, bool bAllUsers, String moduleName)
        {
            return SetObjectCore(GetKey(moduleName, tagPath, tagName), value, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a int value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingInt(String tagPath, String tagName, int value)
        {
            return SetObjectCore(GetKey(tagPath, tagName), value, false);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a int value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingInt(String tagPath, String tagName, int value, bool bAllUsers)
        {
            return SetObjectCore(GetKey(tagPath, tagName), value, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a int value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingInt(String tagPath, String tagName, int value, bool bAllUsers, String moduleName)
        {
            return SetObjectCore(GetKey(moduleName, tagPath, tagName), value, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a uint value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingUInt(String tagPath, String tagName, uint value)
        {
            return SetObjectCore(GetKey(tagPath, tagName), value, false);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a uint value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingUInt(String tagPath, String tagName, uint value, bool bAllUsers)
        {
            return SetObjectCore(GetKey(tagPath, tagName), value, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a uint value.
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingUInt(String tagPath, String tagName, uint value, bool bAllUsers, String moduleName)
        {
            return SetObjectCore(GetKey(moduleName, tagPath, tagName), value, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a byte[].
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingBin(String tagPath, String tagName, byte[] data)
        {
            return SetObjectCore(GetKey(tagPath, tagName), data, false);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a byte[].
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingBin(String tagPath, String tagName, byte[] data, bool bAllUsers)
        {
            return SetObjectCore(GetKey(tagPath, tagName), data, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write a byte[].
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteSettingBin(String tagPath, String tagName, byte[] data, bool bAllUsers, String moduleName)
        {
            return SetObjectCore(GetKey(moduleName, tagPath, tagName), data, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write an Object.  Object must be serializable!
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteObjectBin(String tagPath, String tagName, object obj)
        {
            // The object is stored as is, and the XAML writer serializes it when the file is
            // saved. Its type must be one that XamlWriter can save and XamlReader can load back.
            return SetObjectCore(GetKey(tagPath, tagName), obj, false);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write an Object.  Object must be serializable!
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteObjectBin(String tagPath, String tagName, object obj, bool bAllUsers)
        {
            return SetObjectCore(GetKey(tagPath, tagName), obj, bAllUsers);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Write an Object.  Object must be serializable!
        /// </summary>
        //---------------------------------------------------------------------
        public bool WriteObjectBin(String tagPath, String tagName, object obj, bool bAllUsers, String moduleName)
        {
            return SetObjectCore(GetKey(moduleName, tagPath, tagName), obj, bAllUsers);
        }
        #endregion

        #region Read Settings
        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a String value.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a String
        ///     type, the defaultValue argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public String ReadSettingString(String tagPath, String tagName, String defaultValue)
        {
            object value;
            // The user scope is searched before the all-users scope. If the user entry has the
            // wrong type, the default is returned, even when an all-users entry of the right type
            // exists.
            if (GetObjectCore(GetKey(tagPath, tagName), out value) && value is String)
            {
                return (String)value;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a String value.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public String ReadSettingString(String tagPath, String tagName, String defaultValue, uint uVer)
        {
            // The uVer overloads never look at stored data. They always return the default.
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a String value.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a String
        ///     type, the defaultValue argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public String ReadSettingString(String tagPath, String tagName, String defaultValue, String moduleName)
        {
            object value;
            if (GetObjectCore(GetKey(moduleName, tagPath, tagName), out value) && value is String)
            {
                return (String)value;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a String value.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public String ReadSettingString(String tagPath, String tagName, String defaultValue, String moduleName, uint uVer)
        {
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a Double value.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a Double
        ///     type, the defaultValue argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public double ReadSettingDouble(String tagPath, String tagName, double defaultValue)
        {
            object value;
            // The type must match exactly. An int stored under this key does not count as a
            // double, so the default is returned.
            if (GetObjectCore(GetKey(tagPath, tagName), out value) && value is Double)
            {
                return (double)value;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a Double value.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public double ReadSettingDouble(String tagPath, String tagName, double defaultValue, uint uVer)
        {
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a Double value.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a Double
        ///     type, the defaultValue argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public double ReadSettingDouble(String tagPath, String tagName, double defaultValue, String moduleName)
        {
            object value;
            if (GetObjectCore(GetKey(moduleName, tagPath, tagName), out value) && value is Double)
            {
                return (double)value;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a Double value.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public double ReadSettingDouble(String tagPath, String tagName, double defaultValue, String moduleName, uint uVer)
        {
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a Bool value.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a Bool
        ///     type, the defaultValue argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public bool ReadSettingBool(String tagPath, String tagName, bool defaultValue)
        {
            object value;
            if (GetObjectCore(GetKey(tagPath, tagName), out value) && value is bool)
            {
                return (bool)value;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a Bool value.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public bool ReadSettingBool(String tagPath, String tagName, bool defaultValue, uint uVer)
        {
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a Bool value.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a Bool
        ///     type, the defaultValue argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public bool ReadSettingBool(String tagPath, String tagName, bool defaultValue, String moduleName)
        {
            object value;
            if (GetObjectCore(GetKey(moduleName, tagPath, tagName), out value) && value is bool)
            {
                return (bool)value;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a Bool value.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public bool ReadSettingBool(String tagPath, String tagName, bool defaultValue, String moduleName, uint uVer)
        {
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read an int value.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not an int
        ///     type, the defaultValue argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public int ReadSettingInt(String tagPath, String tagName, int defaultValue)
        {
            object value;
            if (GetObjectCore(GetKey(tagPath, tagName), out value) && value is int)
            {
                return (int)value;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read an int value.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public int ReadSettingInt(String tagPath, String tagName, int defaultValue, uint uVer)
        {
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read an int value.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not an int
        ///     type, the defaultValue argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public int ReadSettingInt(String tagPath, String tagName, int defaultValue, String moduleName)
        {
            object value;
            if (GetObjectCore(GetKey(moduleName, tagPath, tagName), out value) && value is int)
            {
                return (int)value;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read an int value.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public int ReadSettingInt(String tagPath, String tagName, int defaultValue, String moduleName, uint uVer)
        {
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a uint value.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a uint
        ///     type, the defaultValue argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public uint ReadSettingUInt(String tagPath, String tagName, uint defaultValue)
        {
            object value;
            // A value loaded back from XAML keeps only the type the file records. If that type is
            // not uint, this falls back to the default.
            if (GetObjectCore(GetKey(tagPath, tagName), out value) && value is uint)
            {
                return (uint)value;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a uint value.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public uint ReadSettingUInt(String tagPath, String tagName, uint defaultValue, uint uVer)
        {
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a uint value.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a uint
        ///     type, the defaultValue argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public uint ReadSettingUInt(String tagPath, String tagName, uint defaultValue, String moduleName)
        {
            object value;
            if (GetObjectCore(GetKey(moduleName, tagPath, tagName), out value) && value is uint)
            {
                return (uint)value;
            }
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a uint value.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public uint ReadSettingUInt(String tagPath, String tagName, uint defaultValue, String moduleName, uint uVer)
        {
            return defaultValue;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a byte[].
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a byte[]
        ///     type, the defaultData argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public byte[] ReadSettingBin(String tagPath, String tagName, byte[] defaultData)
        {
            object value;
            if (GetObjectCore(GetKey(tagPath, tagName), out value) && value is byte[])
            {
                return (byte[])value;
            }
            return defaultData;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a binary.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public byte[] ReadSettingBin(String tagPath, String tagName, byte[] defaultData, uint uVer)
        {
            return defaultData;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a byte[].
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a byte[]
        ///     type, the defaultData argument is returned.
        /// </remarks>
        //---------------------------------------------------------------------
        public byte[] ReadSettingBin(String tagPath, String tagName, byte[] defaultData, String moduleName)
        {
            object value;
            if (GetObjectCore(GetKey(moduleName, tagPath, tagName), out value) && value is byte[])
            {
                return (byte[])value;
            }
            return defaultData;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read a byte[].
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public byte[] ReadSettingBin(String tagPath, String tagName, byte[] defaultData, String moduleName, uint uVer)
        {
            return defaultData;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read an Object.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a TSerializedObject
        ///     type, the defaultObj argument is returned.
        ///     TSerializedObject must be serializable!
        /// </remarks>
        //---------------------------------------------------------------------
        public TSerializedObject ReadObjectBin<TSerializedObject>(String tagPath, String tagName, TSerializedObject defaultObj)
            where TSerializedObject : class
        {

            object value;
            // The type check uses "is", so a stored subclass of TSerializedObject also matches.
            if (GetObjectCore(GetKey(tagPath, tagName), out value) && value != null
                && value is TSerializedObject)
            {
                return (TSerializedObject)value;
            }
            return defaultObj;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read an Object.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public TSerializedObject ReadObjectBin<TSerializedObject>(String tagPath, String tagName, TSerializedObject defaultObj, uint uVer)
            where TSerializedObject : class
        {
            return defaultObj;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read an Object.
        /// </summary>
        /// <remarks>
        ///     If the value doesn't exist in the Settings or is not a TSerializedObject
        ///     type, the defaultObj argument is returned.
        ///     TSerializedObject must be serializable!
        /// </remarks>
        //---------------------------------------------------------------------
        public TSerializedObject ReadObjectBin<TSerializedObject>(String tagPath, String tagName, TSerializedObject defaultObj, String moduleName)
            where TSerializedObject : class
        {
            object value;
            if (GetObjectCore(GetKey(moduleName, tagPath, tagName), out value) && value != null
                && value is TSerializedObject)
            {
                return (TSerializedObject)value;
            }
            return defaultObj;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Read an Object.
        /// </summary>
        /// <remarks>
        ///     This method is no implementation, because it doesn't support upgrade.
        ///     This method is only defined for compatibility with DBSettings.
        /// </remarks>
        //---------------------------------------------------------------------
        public TSerializedObject ReadObjectBin<TSerializedObject>(String tagPath, String tagName, TSerializedObject defaultObj, String moduleName, uint uVer)
            where TSerializedObject : class
        {
            return defaultObj;
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Description of this module.
        /// </summary>
        //---------------------------------------------------------------------
        public String Description
        {
            get { return "WPF based Settings"; }
        }
        #endregion
        #endregion


        #region Private Methods
        #region Settings File Handling
        //---------------------------------------------------------------------
        /// <summary>
        ///     Writes settings to the specified file, overwriting any existing content; false when
        ///     the file could not be written.
        /// </summary>
        //---------------------------------------------------------------------
        private bool WriteSettings(String filePath, SettingsDictionary dictionary)
        {
            try
            {
                // GetDirectoryName gives an empty string or null for a bare file name or a root
                // path. CreateDirectory then throws, and the catch below logs the error.
                string pathOnly = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(pathOnly))
                {
                    // Create directory if it does not exist
                    Directory.CreateDirectory(pathOnly);
                }

                // OpenOrCreate followed by SetLength(0) truncates the old content. Without the
                // truncation, a shorter document would leave old bytes at the end of the file.
                using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    fs.SetLength(0);
                    var settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.IndentChars = new string(' ', 4);
                    // The writer is flushed but never disposed. The FileStream is disposed when
                    // the using block ends.
                    XmlWriter writer = XmlWriter.Create(fs, settings);
                    XamlWriter.Save(dictionary, writer);
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                // Failures are logged, not thrown; false tells the caller that the file was not
                // written.
                SmartMovieTraceLog.TraceLog("WriteSettings", e.ToString());
                return false;
            }
            return true;
        }
        //---------------------------------------------------------------------
        /// <summary>
        ///     Reads settings from the specified file.
        /// </summary>
        //---------------------------------------------------------------------
        private SettingsDictionary ReadSettings(String filePath)
        {
            SettingsDictionary data = null;
            // A missing file, a parse error or a wrong root type all lead to null. The caller
            // treats null as an empty dictionary.
            if (File.Exists(filePath))
            {
                try
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // The root element must be a SettingsDictionary. Any other root makes the
                        // cast throw, and the catch turns that into null.
                        data = LoadSettings(fs);
                    }
                }
                catch (Exception e)
                {
                    SmartMovieTraceLog.TraceLog("ReadSettings", e.ToString());
                }
            }
            return data;
        }

        /// <summary>
        /// Kept apart from ReadSettings, so only a file that exists needs the WPF XAML reader.
        /// </summary>
        private static SettingsDictionary LoadSettings(Stream stream)
        {
            return (SettingsDictionary)XamlReader.Load(stream);
        }
        #endregion
        //---------------------------------------------------------------------
        /// <summary>
        ///     GetKey(string path, string name)
        /// </summary>
        //---------------------------------------------------------------------
        string GetKey(string path, string name)
        {
            // Dots inside the parts are not escaped. Path "A.B" with name "C" and path "A" with
            // name "B.C" both give "A.B.C", and so does module "A" with path "B" and name "C".
            return string.Format("{0}.{1}", path, name);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     GetKey(string moduleName, string path, string name)
        /// </summary>
        //---------------------------------------------------------------------
        string GetKey(string moduleName, string path, string name)
        {
            return string.Format("{0}.{1}.{2}", moduleName, path, name);
        }

        //---------------------------------------------------------------------
        /// <summary>
        ///     Gets an Object.
        /// </summary>
        //---------------------------------------------------------------------
        bool GetObjectCore(string key, out Object value)
        {
            // The user scope takes precedence. The all-users scope is a fallback only for keys the
            // user scope lacks.
            if ((null != m_UserDictionary)
                && m_UserDictionary.TryGetValue(key, out value))
            {
                return true;
            }

            if ((null != m_AllUserDictionary)
                && m_AllUserDictionary.TryGetValue(key, out value))
            {
                return true;
            }

            value = null;
            return false;
        }



        //---------------------------------------------------------------------
        /// <summary>
        ///     Sets an Object.
        /// </summary>
        //---------------------------------------------------------------------
        public bool SetObjectCore(string key, Object value, bool bAllUsers)
        {
            // Null values are refused. A read can therefore treat "key found" as "non-null value",
            // apart from entries loaded from a file.
            if (null == value)
            {
                throw new ArgumentException("value cannot be null");
            }

            ObservableDictionary<string, object> dictionary = null;

            if (bAllUsers)
            {
                dictionary = m_AllUserDictionary;
            }
            else
            {
                dictionary = m_UserDictionary;
            }

            // If the chosen scope has no dictionary, the value is dropped, yet the method still
            // returns true. The return value never signals failure.
            if (null != dictionary)
            {
                // The indexer raises DictionaryChanged through the handlers below. Marking the
                // scope modified, auto-save and notification all happen inside this assignment.
                dictionary[key] = value;
            }

            return true;
        }
        #endregion

        #region Event Handler
        void OnUserDictionaryChanged(object sender, NotifyDictionaryChangedEventArgs<string, object> e)
        {
            // The modified flag is set before Save runs. Save needs the flag, otherwise auto-save
            // would not write anything.
            m_UserSettingsModified = true;
            if (IsAutoSave)
            {
                // The listeners are told only after the save has finished. They therefore see the
                // file already updated when auto-save is on.
                Save();
            }
            OnSettingsChanged(this, new SettingsChangedEventArgs(e.Action, e.Key, e.OldValue, e.NewValue));
        }

        void OnAllUserDictionaryChanged(object sender, NotifyDictionaryChangedEventArgs<string, object> e)
        {
            m_AllUserSettingsModified = true;
            if (IsAutoSave)
            {
                Save();
            }
            OnSettingsChanged(this, new SettingsChangedEventArgs(e.Action, e.Key, e.OldValue, e.NewValue));
        }

        /// <summary>
        /// The event delegate is copied in no local variable, so a listener removed on another
        /// thread between the check and the call can cause a null call. Change events are raised on
        /// the thread that made the write.
        /// </summary>
        void OnSettingsChanged(object sender, SettingsChangedEventArgs e)
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(sender, e);
            }
        }
        #endregion
    }
    #region SettingsDictionary
    /// <summary>
    /// This is the root type written to and read from the XAML files. Renaming it or moving its
    /// namespace breaks loading of files that already exist.
    /// </summary>
    public class SettingsDictionary : ObservableDictionary<string, object>
    {
        public SettingsDictionary()
        {

        }
    }
    #endregion
}
