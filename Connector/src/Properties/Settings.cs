namespace Connector.Properties
{
    /// <summary>
    /// The program's settings, read from Connector.exe.config; the defaults point at this machine.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The local database: SQLiteConnect puts the user's file name in place of localdb.oned and
        /// the user's database password in place of DEFAULT_DB_PASSWORD.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Data Source=|DataDirectory|/localdb.oned;password=DEFAULT_DB_PASSWORD")]
        public string SQLiteConnection
        {
            get { return (string)this["SQLiteConnection"]; }
        }

        /// <summary>
        /// The key server, host:port.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("127.0.0.1:3306")]
        public string SqlServer
        {
            get { return (string)this["SqlServer"]; }
        }

        /// <summary>
        /// The FTP storage, host:port.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("127.0.0.1:2121")]
        public string FtpServer
        {
            get { return (string)this["FtpServer"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("keydata_db")]
        public string KeyServerDatabase
        {
            get { return (string)this["KeyServerDatabase"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("connector")]
        public string KeyServerUser
        {
            get { return (string)this["KeyServerUser"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("connector")]
        public string KeyServerPassword
        {
            get { return (string)this["KeyServerPassword"]; }
        }
    }
}
