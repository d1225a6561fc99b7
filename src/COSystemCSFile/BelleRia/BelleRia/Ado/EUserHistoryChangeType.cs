namespace BelleRia.Ado
{
    /// <summary>
    /// 用户变更历史类型
    /// </summary>
    public enum EUserHistoryChangeType
    {
    }
}
