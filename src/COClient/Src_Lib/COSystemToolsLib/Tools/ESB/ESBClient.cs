namespace NewSee.ESBClient
{
    /// <summary>
    /// ESB 客户端接口
    /// </summary>
    public class Interface
    {
    }
}
