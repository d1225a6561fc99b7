/*
 * Numbers the user history change kinds: create 1, modify 2, delete 3.
 */
namespace BelleRia.Ado
{
    /// <summary>
    /// 用户变更历史类型（System_Users_HistoryInsert @ChangeType）
    /// </summary>
    public enum EUserHistoryChangeType
    {
        Create = 1,
        Modify = 2,
        Delete = 3
    }
}
