/*
 * Reads and saves which API codes a role may call. The queries list System_APICode entries with a
 * HasPermission flag taken from System_RoleAPIRight, and SaveRoleAPIRight hands a role's selection
 * of codes to a stored procedure.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using BelleRia.Base;

namespace BelleRia.Ado
{
    public class SystemRoleAPI
    {
        public DataTable GetAPICodeModule(int roleId)
        {
            // RoleID sits in the LEFT JOIN's ON clause rather than in WHERE, so every code is
            // returned and HasPermission is 1 only where this role has a right row.
            string sql = @"
                        SELECT a.*,
                        CASE WHEN b.CodeID IS NULL THEN 0 ELSE 1 END AS HasPermission 
                        FROM System_APICode a
                        LEFT JOIN System_RoleAPIRight b ON a.Code = b.CodeID AND b.RoleID = @RoleID
                        ORDER BY a.ModuleNo";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@RoleID", SqlDbType.Int, 0, roleId);
            DataSource.Query(sql,pl,dt);
            return dt;
        }

        public DataTable GetAPICodeByModule(string moduleNo, int roleId)
        {
            // Hyphens are removed before matching, so "01-02" is looked up as "0102"; moduleNo
            // must not be null, because Replace is called on it.
            moduleNo = moduleNo.Replace("-", "");

            string sql = @"
                        SELECT a.*,b.RoleID,
                        CASE WHEN b.CodeID IS NULL THEN 0 ELSE 1 END AS HasPermission 
                        FROM System_APICode a
                        LEFT JOIN System_RoleAPIRight b ON a.Code = b.CodeID AND b.RoleID = @RoleID
                        WHERE a.ModuleNo = @ModuleNo
                        ORDER BY a.OrderID
                        ";

            ParameterList pl = new ParameterList();
            pl.addParameter("@ModuleNo", SqlDbType.VarChar, 20, moduleNo);
            pl.addParameter("@RoleID", SqlDbType.Int, 0, roleId);

            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;
        }

        /// <summary>
        /// 获取模块Code字符串
        /// </summary>
        /// <param name="moduleNo"></param>
        /// <returns></returns>
        public string GetCodesByModule(string moduleNo)
        {
            string codes = String.Empty;

            moduleNo = moduleNo.Replace("-", "");
            
            // FOR XML PATH('') joins the module's codes into one string such as ',A,B', escaping
            // XML characters like &, and STUFF removes the first character to give 'A,B'; a module
            // with no codes yields a NULL cell, which is passed through CNullToStr.
            string sql = @"SELECT STUFF(
                            (SELECT ',' + Code FROM System_APICode WHERE ModuleNo IN(@ModuleNo) FOR XML PATH('')),1,1,'')";
            ParameterList pl = new ParameterList();
            pl.addParameter("@ModuleNo", SqlDbType.VarChar, 20, moduleNo);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);

            if (dt != null && dt.Rows.Count > 0)
            {
                codes = PublicFuction.CNullToStr(dt.Rows[0][0]);
            }

            return codes;
        }

        public ReturnCode SaveRoleAPIRight(int roleId, string ids)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@RoleID", SqlDbType.Int, 0, roleId);
            pl.addParameter("@Ids", SqlDbType.VarChar, 0, ids);
            pl.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            DataTable dt = new DataTable();

            // The procedure's result set is read into dt; on a negative Code its first cell
            // becomes Summary, so on failure the procedure must return at least one row, or
            // Rows[0] throws.
            ReturnCode rc = DataSource.RunProc("System_RoleAPI_Save", pl,dt);
            if (rc.Code < 0)
            {
                rc.Summary = PublicFuction.CNullToStr(dt.Rows[0][0]);
            }
            return rc;
        }
    }
}
