/*
 * Supplies the entry assembly's product metadata and the per-user and all-users data folders, and
 * owns the application's Settings object. The static properties read attributes of the entry
 * assembly on every call and return null when an attribute is absent. The folder properties build
 * their paths from the company and product names and create the folder if it is missing.
 * InitSettings builds the settings from the two Settings.xml paths and publishes them as
 * ISettings, which SaveSettings later saves.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows;

namespace SmartMovie
{
    public class BraverenApplication
    {
        /// <summary>
        /// Null until InitSettings runs; SaveSettings does nothing before then.
        /// </summary>
        private Settings m_Settings;

        #region App information
        public static Version ProductFileVersion
        {
            get
            {
                AssemblyFileVersionAttribute fileVersion =
                    Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(),
                    typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
                if (fileVersion != null)
                {
                    // new Version throws if the attribute's text is not a dotted version number.
                    return new Version(fileVersion.Version);
                }
                return null;
            }
        }

        public static string ProductName
        {
            get
            {
                AssemblyProductAttribute productAttribute =
                    Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(),
                    typeof(AssemblyProductAttribute)) as AssemblyProductAttribute;
                if (productAttribute != null)
                {
                    return productAttribute.Product;
                }
                return null;
            }
        }

        public static string CompanyName
        {
            get
            {
                AssemblyCompanyAttribute comany =
                    Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(),
                    typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
                if (comany != null)
                {
                    return comany.Company;
                }
                return null;
            }
        }

        public static string ProductCopyright
        {
            get
            {
                AssemblyCopyrightAttribute copyright =
                    Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(),
                    typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
                if (copyright != null)
                {
                    return copyright.Copyright;
                }
                return null;
            }
        }
        #endregion

        #region Path - hide path internal implementation
        /// <summary>
        /// Builds LocalApplicationData\Company\Product, skipping any segment whose name is null or
        /// empty; with neither name it returns the bare folder. Every read creates the directory if
        /// it is missing, so even the settings-path properties touch the disk.
        /// </summary>
        public static string LocalUserDataPath
        {
            get
            {
                string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (!string.IsNullOrEmpty(CompanyName))
                {
                    dataPath = Path.Combine(dataPath, CompanyName);
                }

                if (!string.IsNullOrEmpty(ProductName))
                {
                    dataPath = Path.Combine(dataPath, ProductName);
                }

                if (!Directory.Exists(dataPath))
                {
                    Directory.CreateDirectory(dataPath);
                }

                return dataPath;
            }
        }

        /// <summary>
        /// Same layout as LocalUserDataPath, but under the all-users CommonApplicationData folder.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!string.IsNullOrEmpty(CompanyName))
                {
                    dataPath = Path.Combine(dataPath, CompanyName);
                }

                if (!string.IsNullOrEmpty(ProductName))
                {
                    dataPath = Path.Combine(dataPath, ProductName);
                }

                if (!Directory.Exists(dataPath))
                {
                    Directory.CreateDirectory(dataPath);
                }

                return dataPath;
            }
        }

        public static string DefaultLocalUserSettingsPath
        {
            get
            {
                return Path.Combine(LocalUserDataPath, "Settings.xml");
            }
        }

        public static string DefaultAppSettingsPath
        {
            get
            {
                return Path.Combine(AppDataPath, "Settings.xml");
            }
        }

        public string StartupPath
        {
            get { return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location); }
        }
        #endregion

        #region Public
        public void InitSettings()
        {
            // The per-user path is passed first and the all-users path second; auto-save is turned
            // on before the object is published.
            m_Settings = new Settings(DefaultLocalUserSettingsPath, DefaultAppSettingsPath);
            m_Settings.IsAutoSave = true;
            PublicInterface.Publish<ISettings>(m_Settings);
        }

        public void SaveSettings()
        {
            if (m_Settings != null)
                m_Settings.Save();
        }
        #endregion
    }
}
