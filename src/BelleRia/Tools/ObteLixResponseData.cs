/*
 * Reply payload holding a response code, error text, a record count and the records as an untyped
 * object.
 */
namespace BelleRia.Tools
{
    /// <summary>
    /// 服务端接口返回数据（Response.Data）：NWRespCode 为 "0000" 表示成功
    /// </summary>
    public class ObteLixResponseData
    {
        public string NWRespCode { get; set; }

        public string NWErrMsg { get; set; }

        public int RecordCount { get; set; }

        public object Record { get; set; }
    }
}
