/*
 * Points the inherited Database at the BPM connection string by default, and lets callers switch
 * that off.
 */
using BelleRia.Base;

namespace BelleRia.BPMWorkFlow
{
    /// <summary>
    /// BPM数据库的连接：连接串取 BPMUtility.BPMDBConnectionString（AppSettings ConnectionString_BPM），
    /// 未配置或 ConnectToBPMDB=false 时连主库（主库中以 BPMDBSetting.DBNameSql 前缀访问BPM表）
    /// </summary>
    public class BPMDataBase : Database
    {
        private bool connectToBPMDB;

        public BPMDataBase()
        {
            ConnectToBPMDB = true;
        }

        public bool ConnectToBPMDB
        {
            get { return connectToBPMDB; }
            set
            {
                connectToBPMDB = value;
                // Every set to true reads BPMUtility.BPMDBConnectionString again; false sets
                // ConnStr to null.
                ConnStr = value ? BPMUtility.BPMDBConnectionString : null;
            }
        }
    }
}
