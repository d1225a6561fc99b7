namespace BelleRia.Business
{
    /// <summary>
    /// 菜单权限树
    /// </summary>
    public class MenuTree
    {
    }

    /// <summary>
    /// 菜单权限树节点
    /// </summary>
    public class MenuItem
    {
    }
}
