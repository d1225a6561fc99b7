/*
 * Wraps server API results into ObteLixResponseData, either from a ReturnCode or from an entity
 * list.
 */
namespace BelleRia.Tools
{
    using BelleRia.Base;

    /// <summary>
    /// 服务端接口返回数据的组装
    /// </summary>
    public static class ObteLixPackageUtil
    {
        /// <summary>
        /// 由执行结果组装返回数据：Code 小于 0 为出错，返回码即 Code
        /// </summary>
        public static ObteLixResponseData GetResponseData(ReturnCode rc)
        {
            ObteLixResponseData data = new ObteLixResponseData();
            // A negative Code becomes the response code as text, so -3 gives "-3"; zero or a
            // positive Code gives "0000". NWErrMsg always carries rc.ToString().
            data.NWRespCode = rc.Code < 0 ? rc.Code.ToString() : "0000";
            data.NWErrMsg = rc.ToString();
            return data;
        }

        /// <summary>
        /// 由实体列表组装返回数据
        /// </summary>
        public static ObteLixResponseData GetResponseData<T>(NSList<T> list) where T : NSEntityBase, new()
        {
            ObteLixResponseData data = new ObteLixResponseData();
            data.NWRespCode = "0000";
            // RecordCount comes from the list's RecodeCount, which may be a paging total rather
            // than list.Count. Record holds the list itself.
            data.RecordCount = list.RecodeCount;
            data.Record = list;
            return data;
        }
    }
}
