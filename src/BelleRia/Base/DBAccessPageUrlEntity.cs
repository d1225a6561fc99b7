namespace BelleRia.Base
{
    /// <summary>
    /// 页面链接
    /// </summary>
    public class DBAccessPageUrlEntity
    {
        /// <summary>
        /// 页面链接
        /// </summary>
        private string _PageUrl;
        /// <summary>
        /// 页面链接
        /// </summary>
        public string PageUrl
        {
            get { return _PageUrl; }
            set { _PageUrl = value; }
        }

        /// <summary>
        /// 数据库类型
        /// </summary>
        private int _DBType;
        /// <summary>
        /// 数据库类型
        /// </summary>
        public int DBType
        {
            // Any int is stored unchecked here, and DBType and DBID both default to 0.
            get { return _DBType; }
            set { _DBType = value; }
        }

        /// <summary>
        /// 数据库配置表ID
        /// </summary>
        private int _DBID;
        /// <summary>
        /// 数据库配置表ID
        /// </summary>
        public int DBID
        {
            get { return _DBID; }
            set { _DBID = value; }
        }

        /// <summary>
        /// 读写状态
        /// </summary>
        private bool _isRead;
        /// <summary>
        /// 读写状态
        /// </summary>
        public bool isRead
        {
            // Defaults to false when never assigned, so an unset entity reads as not isRead.
            get { return _isRead; }
            set { _isRead = value; }
        }
    }
}
