/*
 * Pairs a Head with an untyped Data payload; both start null, and because Data is object, callers
 * must cast it to the type they expect.
 */
namespace BelleRia.Base
{
    /// <summary>
    /// 请求的数据包（头部信息和数据信息）
    /// </summary>
    public class RequestPackage
    {
        /// <summary>
        /// 头部信息
        /// </summary>
        private Head _Head;
        public Head Head
        {
            get { return _Head; }    
            set { _Head = value; }
        }

        /// <summary>
        /// 数据信息
        /// </summary>
        private object _Data;
        public object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }
    }
}
