/*
 * Passes SQL text and procedure names through unchanged, so callers get back exactly the command
 * they passed in.
 */
namespace BelleRia.Base
{
    /// <summary>
    /// 财务库页面路由：本系统未配置独立财务库，SQL 与存储过程按原样在当前库执行
    /// </summary>
    public class DBFinancialPageUrl
    {
        public static string CheckForSql(string commandText)
        {
            return commandText;
        }

        public static string CheckForProc(string procedureName)
        {
            return procedureName;
        }
    }
}
