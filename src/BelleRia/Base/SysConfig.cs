/*
 * Holds the application's connection strings and root path in static fields. At startup,
 * OnApplicationStart stores the root and asks the configuration system for the SysConfiguration
 * section. When this class is that section's handler, that call runs Create, which fills the
 * connection strings. Saved workflow callbacks are then restored from App_Data. Anything that
 * reads ConnectionString, such as ReadRule, depends on this having run first.
 */
namespace BelleRia.Base
{
    using BelleRia.Business.Workflow;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Xml;

    public class SysConfig : IConfigurationSectionHandler
    {
        #region Private Member

        private static string appRoot;

        private static string fieldConnectionString;
        private static string cubeConnectionString;
        private static string dwConnectionString;
        private static string adoConnectionString;


        private static string historyConnectionString;
        #endregion

        #region Public Method

        /// <summary>
        /// Parses the section as plain name/value pairs and copies three of them into static
        /// fields; the return value is always null, so the settings reach callers only through the
        /// static properties.
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            NameValueCollection settings;

            try
            {
                NameValueSectionHandler nameValue = new NameValueSectionHandler();
                settings = (NameValueCollection)nameValue.Create(parent, configContext, section);

                if (settings != null)
                {
                    fieldConnectionString = ReadSetting(settings, "ConnectionString");
                    adoConnectionString = ReadSetting(settings, "ADOConnectionString");
                    historyConnectionString = ReadSetting(settings, "HistoryConnectionString");
                }
                else
                {
                    // Without settings only the main and ADO strings are cleared; the history
                    // string keeps its previous value.
                    fieldConnectionString = string.Empty;
                    adoConnectionString = string.Empty;
                }
            }
            catch
            {
                // A parse failure leaves every stored connection string unchanged.
                settings = null;
            }

            return null;
        }

        public static void OnApplicationStart(string AppRoot)
        {
            appRoot = AppRoot;
            // The return value is ignored; the call is made so that Create runs.
            ConfigurationSettings.GetConfig("SysConfiguration");
            //工作流回调存放在站点的App_Data，重启后取回
            ActionContainer.FilePath = Path.Combine(Directory.CreateDirectory(Path.Combine(AppRoot, "App_Data")).FullName, "ActionContainer.bin");
            // A saved container is read back with BinaryFormatter and installed as the current
            // instance; without the file the container is left untouched.
            if (File.Exists(ActionContainer.FilePath))
                using (Stream stream = File.OpenRead(ActionContainer.FilePath)) ActionContainer.setInstance((ActionContainer)new BinaryFormatter().Deserialize(stream));
        }

        public static string ReadSetting(NameValueCollection settings, string key)
        {
            return ReadSetting(settings, key, false);
        }

        /// <summary>
        /// Returns an empty string when the key is missing or the lookup fails; otherwise the value
        /// comes back as stored, whatever bEncrypt is.
        /// </summary>
        public static string ReadSetting(NameValueCollection settings, string key, bool bEncrypt)
        {
            try
            {
                object tmpValue = settings[key];

                if (tmpValue == null) return string.Empty;
                if (!bEncrypt) return (string)tmpValue;

                return (string)tmpValue;
            }
            catch
            {
                return string.Empty;
            }

        }

        #endregion

        #region Public Propertity 

        public static string AppRoot
        {
            get { return appRoot; }
        }

        public static string ConnectionString
        {
            get { return fieldConnectionString; }
            set { fieldConnectionString = value; }
        }

        /// <summary>
        /// Create does not read the Cube and Dw connection strings; they hold values only when
        /// assigned through these setters.
        /// </summary>
        public static string CubeConnectionString
        {
            get { return cubeConnectionString; }
            set { cubeConnectionString = value; }
        }

        public static string DwConnectionString
        {
            get { return dwConnectionString; }
            set { dwConnectionString = value; }
        }

        public static string ADOConnectionString
        {
            get { return adoConnectionString; }
            set { adoConnectionString = value; }
        }

        /// <summary>
        /// ConnectionString history
        /// </summary>
        public static string HistoryConnectionString
        {
            get { return historyConnectionString; }
            set { historyConnectionString = value; }
        }

        #endregion

    }
}
