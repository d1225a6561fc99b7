namespace BelleRia.Tools
{
    /// <summary>
    /// 服务端接口返回数据
    /// </summary>
    public class ObteLixResponseData
    {
    }
}
