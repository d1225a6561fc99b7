/*
 * Numbers view scope: -1 unknown, 0 all, 1 department, 2 self only.
 */
namespace BelleRia.Ado
{
    /// <summary>
    /// 查看权限范围（System_RoleRight.ViewRight）
    /// </summary>
    public enum EViewRight
    {
        UnKnow = -1,
        All = 0,
        Department = 1,
        SelfOnly = 2
    }
}
