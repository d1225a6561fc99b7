namespace BelleRia.Tools
{
    /// <summary>
    /// 服务端接口处理类：方法以 [Code("接口编码")] 标注，由 newseeserver.aspx 调用
    /// </summary>
    public interface IServerAPIHandler
    {
        int UserID { get; set; }
    }
}
