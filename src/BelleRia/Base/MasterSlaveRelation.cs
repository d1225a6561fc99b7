
/*
 * Records one link between a master and a slave database as five plain properties: the record Id,
 * the two database ids, a customer type code and an in-use flag. Each setter stores its value as
 * given, so nothing here requires the two ids to differ.
 */
namespace BelleRia.Base
{
    /// <summary>
    /// 说明：
    /// 1、用于记录，主从数据库之间的关系。
    /// </summary>
    public class MasterSlaveRelation
    {
        private long _Id;
        public long Id
        {
            get
            {
                return _Id;
            }
            set
            {
                _Id = value;
            }
        }

        private long _MasterDbId;
        /// <summary>
        /// 数据库id（数据库链接表，ConfigID）
        /// </summary>
        public long MasterDbId
        {
            get
            {
                return _MasterDbId;
            }
            set
            {
                _MasterDbId = value;
            }
        }

        private long _SlaveDbId;
        /// <summary>
        /// 客户所属从数据库的Id()
        /// </summary>
        public long SlaveDbId
        {
            get
            {
                return _SlaveDbId;
            }
            set
            {
                _SlaveDbId = value;
            }
        }

        /// <summary>
        /// Stored as a bare int, so values other than the documented 1, 2 or 3 are accepted as they
        /// are.
        /// </summary>
        private int _DBType;
        /// <summary>
        /// 客户类型（1-租户客户（云端系统）2-专网客户（专网系统）3-公共客户（跨域服务））
        /// </summary>
        public int DBType
        {
            get
            {
                return _DBType;
            }
            set
            {
                _DBType = value;
            }
        }

        /// <summary>
        /// Defaults to false, so a newly built relation counts as not in use until this is set.
        /// </summary>
        private bool _IsUse;
        /// <summary>
        /// 是否在使用中
        /// </summary>
        public bool IsUse
        {
            get
            {
                return _IsUse;
            }
            set
            {
                _IsUse = value;
            }
        }


    }
}
