/*
 * Lists the departments a user may manage and changes that list through the
 * System_Department_UserManage stored procedure. Save adds the user ID to the caller's parameters,
 * runs the procedure, and then lets Data2Code fold the returned table into the result code.
 */
using System.Data;
using BelleRia.Base;
namespace BelleRia.Ado
{
    /// <summary>
    /// 用户可管理的部门
    /// </summary>
    public class SystemUserDepartmentManage : BusinessBase
    {
        public SystemUserDepartmentManage() : base("System_UserDepartmentManage") { }

        /// <summary>
        /// 查询用户可管理的部门
        /// </summary>
        /// <param name="UserID">用户ID</param>
        public DataTable Query(long UserID)
        {
            // Rows follow D.OrderStr. Because of the left join, the department columns are null
            // when the department row is missing.
            string strSql = "Select A.*,D.DepartmentName,D.AncestorName \n" +
                            "From System_UserDepartmentManage A  WITH(NOLOCK) \n" +
                            "Left Join System_Department D WITH(NOLOCK)  On A.DepartmentID=D.DepartmentID \n" +
                            "Where A.UserID=@UserID Order By D.OrderStr \n";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,UserID);
            DataTable result = new DataTable();
            DataSource.Query (strSql.ToString(), pl, result);
            return result;
        }

        /// <summary>
        /// 给用户增加或减少可管理的部门
        /// </summary>
        /// <param name="ht">参数</param>
        public ReturnCode Save(System.Collections.Hashtable ht)
        {
            // The user ID comes from SystemUsers.UserID, not from ht. Hashtable.Add throws if ht
            // already holds an @UserID key.
            ht.Add("@UserID", SystemUsers.UserID);
            var pl = BelleRia.Base.PublicFunction.Hashtable2Pl(ht);
            var dt = new System.Data.DataTable();
            var rc= DataSource.RunProc("System_Department_UserManage", pl, dt);
            BelleRia.Base.PublicFunction.Data2Code(dt, ref rc);
            return rc;
        }
    }
}
