/*
 * A plain property bag for one System_Configs row with no logic of its own. FillPropertyValueAuto
 * sets each property whose name matches a column, along with the inherited ID and audit fields.
 * Properties without a matching column keep 0, DateTime.MinValue or null.
 */
using BelleRia.Base;
using System;
using System.Data.SqlClient;

namespace BelleRia.Ado
{
    /// <summary>
    /// [System_Configs] 实体类
    /// </summary>
    public class SystemConfigsEntity : NSEntityBase
    {
        /// <summary>
        /// 是否总库
        /// </summary>
        private int _isMainDB;
        /// <summary>
        /// 库分区ID
        /// </summary>
        private int _dBPartitionID;
        /// <summary>
        /// 基础资料最后同步时间
        /// </summary>
        private DateTime _precinctLastSyncDateTime;
        /// <summary>
        /// 客户信息最后同步时间
        /// </summary>
        private DateTime _customerLastSyncDateTime;
        /// <summary>
        /// 数据同步状态
        /// </summary>
        private string _dataSyncState;
        /// <summary>
        /// IsMainDB is an int rather than a bool, so row mapping uses the integer conversion, not
        /// the true/false text handling.
        /// </summary>
        public int IsMainDB
        {
            get { return _isMainDB; }
            set { _isMainDB = value; }
        }
        public int DBPartitionID
        {
            get { return _dBPartitionID; }
            set { _dBPartitionID = value; }
        }
        public DateTime PrecinctLastSyncDateTime
        {
            get { return _precinctLastSyncDateTime; }
            set { _precinctLastSyncDateTime = value; }
        }
        public DateTime CustomerLastSyncDateTime
        {
            get { return _customerLastSyncDateTime; }
            set { _customerLastSyncDateTime = value; }
        }
        public string DataSyncState
        {
            get { return _dataSyncState; }
            set { _dataSyncState = value; }
        }
    }
}
