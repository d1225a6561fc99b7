namespace BelleRia.Ado
{
    /// <summary>
    /// 部门变更历史类型
    /// </summary>
    public enum EDepartmentHistoryChangeType
    {
    }
}
