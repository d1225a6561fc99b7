/*
 * Holds process-wide static database settings: a server address that callers set, and a database
 * name read from a system parameter on first access. It also builds a SQL prefix from that name.
 * Both derived values are cached in static fields after their first read.
 */
using BelleRia.Ado;

namespace BelleRia.BPMWorkFlow
{
    public class BPMDBSetting
    {
        private static string _serverAddress;

        public static string ServerAddress
        {
            get { return _serverAddress; }
            set { _serverAddress = value; }
        }

        private static string _dBName;
        public static string DBName
        {
            get
            {
                if (null == _dBName)
                {
                    SystemParamValue parmVal = new SystemParamValue();
                    _dBName = parmVal.getParamValue("100801", "2");
                }
                return _dBName;
            }
        }
        private static string _dBNameSql;
        public static string DBNameSql { get {
            // Built once from DBName. For a name "MyDb" the prefix is " MyDb..", which SQL Server
            // reads as that database with the default schema when a table name follows.
            if (null== _dBNameSql )
            { _dBNameSql= @" " + DBName + @".."; }
            return _dBNameSql;
        } }
    }
}
