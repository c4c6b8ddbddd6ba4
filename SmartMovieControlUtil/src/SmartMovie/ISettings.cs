/*
 * Reads and writes typed settings addressed by a tag path and a tag name: bool, int, uint, double,
 * string, raw bytes and serialized objects. Every read takes a default of the result type and has
 * four overloads: plain, with a module name, with a uint version, or with both. Every write
 * returns a bool and has three overloads: plain, with an all-users flag, and with that flag plus a
 * module name. ExpandSymbolicPath turns a symbolic path string into another string.
 */
namespace SmartMovie
{
    public interface ISettings : IPublicInterface
    {
        string ExpandSymbolicPath(string symbolicPath);
        /// <summary>
        /// TSerializedObject is limited to reference types, so null can be passed as defaultObj,
        /// but a bare null gives nothing to infer the type from, so the type argument must then be
        /// written out.
        /// </summary>
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj) where TSerializedObject : class;
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, string moduleName) where TSerializedObject : class;
        /// <summary>
        /// The uint version sits where moduleName sits in the overload above, so passing a string
        /// or a uint there picks between them; reads can name a version, yet no write overload
        /// takes one.
        /// </summary>
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, uint uVer) where TSerializedObject : class;
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, string moduleName, uint uVer) where TSerializedObject : class;
        /// <summary>
        /// Raw byte reads follow the same four-overload shape, with a byte array as the default.
        /// </summary>
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData);
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, string moduleName);
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, uint uVer);
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, string moduleName, uint uVer);
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue);
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, string moduleName);
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, uint uVer);
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, string moduleName, uint uVer);
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue);
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue, string moduleName);
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue, uint uVer);
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue, string moduleName, uint uVer);
        int ReadSettingInt(string tagPath, string tagName, int defaultValue);
        int ReadSettingInt(string tagPath, string tagName, int defaultValue, string moduleName);
        int ReadSettingInt(string tagPath, string tagName, int defaultValue, uint uVer);
        int ReadSettingInt(string tagPath, string tagName, int defaultValue, string moduleName, uint uVer);
        string ReadSettingString(string tagPath, string tagName, string defaultValue);
        string ReadSettingString(string tagPath, string tagName, string defaultValue, string moduleName);
        string ReadSettingString(string tagPath, string tagName, string defaultValue, uint uVer);
        string ReadSettingString(string tagPath, string tagName, string defaultValue, string moduleName, uint uVer);
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue);
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, string moduleName);
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, uint uVer);
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, string moduleName, uint uVer);
        /// <summary>
        /// WriteObjectBin takes a plain object, unlike the generic read, so only the read call
        /// fixes the type it expects back.
        /// </summary>
        bool WriteObjectBin(string tagPath, string tagName, object obj);
        bool WriteObjectBin(string tagPath, string tagName, object obj, bool bAllUsers);
        /// <summary>
        /// A module name can be given to a write only together with bAllUsers, since no write
        /// overload takes a module name without it.
        /// </summary>
        bool WriteObjectBin(string tagPath, string tagName, object obj, bool bAllUsers, string moduleName);
        bool WriteSettingBin(string tagPath, string tagName, byte[] data);
        bool WriteSettingBin(string tagPath, string tagName, byte[] data, bool bAllUsers);
        bool WriteSettingBin(string tagPath, string tagName, byte[] data, bool bAllUsers, string moduleName);
        bool WriteSettingBool(string tagPath, string tagName, bool value);
        bool WriteSettingBool(string tagPath, string tagName, bool value, bool bAllUsers);
        bool WriteSettingBool(string tagPath, string tagName, bool value, bool bAllUsers, string moduleName);
        bool WriteSettingDouble(string tagPath, string tagName, double value);
        bool WriteSettingDouble(string tagPath, string tagName, double value, bool bAllUsers);
        bool WriteSettingDouble(string tagPath, string tagName, double value, bool bAllUsers, string moduleName);
        bool WriteSettingInt(string tagPath, string tagName, int value);
        bool WriteSettingInt(string tagPath, string tagName, int value, bool bAllUsers);
        bool WriteSettingInt(string tagPath, string tagName, int value, bool bAllUsers, string moduleName);
        bool WriteSettingString(string tagPath, string tagName, string value);
        bool WriteSettingString(string tagPath, string tagName, string value, bool bAllUsers);
        bool WriteSettingString(string tagPath, string tagName, string value, bool bAllUsers, string moduleName);
        bool WriteSettingUInt(string tagPath, string tagName, uint value);
        bool WriteSettingUInt(string tagPath, string tagName, uint value, bool bAllUsers);
        bool WriteSettingUInt(string tagPath, string tagName, uint value, bool bAllUsers, string moduleName);
    }
}
