/*
 * Reads and replaces the business rights of one user in System_UserBusinessRight. Query returns
 * the user's rows with a business name looked up from system_paramvalue. Add replaces the whole
 * set with the IDs given in a comma list.
 */
using System;
using System.Text;
using System.Data;
using BelleRia.Base;
namespace BelleRia.Ado
{
    /// <summary>
    /// 用户业务权限
    /// </summary>
    public class SystemUserBusinessRight : BusinessBase
    {
        public SystemUserBusinessRight() : base("System_UserBusinessRight") { }

        /// <summary>
        /// 查询用户业务权限
        /// </summary>
        /// <param name="UserID">用户ID</param>
        public DataTable Query(long UserID)
        {
            // The left join keeps rights that have no matching parameter value, and their
            // BusinessName is null. Rows sort by that value's OrderID and then by ID.
            string strSql = "Select A.*,f.ParamValueName BusinessName From System_UserBusinessRight A WITH(NOLOCK)  \n" +
                            "Left Join system_paramvalue f  WITH(NOLOCK) on a.BusinessID = f.paramvalue and f.paramtypeid = 10400501 \n" +
                            " Where A.UserID=@UserID \n" +
                            "Order by f.OrderID,A.ID \n";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, UserID);
            DataTable result = new DataTable();
            DataSource.Query (strSql.ToString(), pl, result);
            return result;
        }

        /// <summary>
        /// 增加用户的物流权限
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <param name="UserBusinessRight">业务ID</param>
        public ReturnCode Add(long UserID, string UserBusinessRight)
        {
            string[] arrUserBusinessRight = UserBusinessRight.Split(',');
            System.Text.StringBuilder sql = new System.Text.StringBuilder();
            // All existing rights of the user are deleted first, so the list passed in becomes the
            // complete set. An empty list clears it.
            sql.Append( "Delete From System_UserBusinessRight Where UserID=@UserID \n");
 
            for (int i = 0; i < arrUserBusinessRight.Length; i++)
            {
                var temp = PublicFuction.CNullToInt(arrUserBusinessRight[i]);
                // Entries that CNullToInt does not turn into a positive number are skipped. For
                // 3,0,5 the batch deletes and then inserts 3 and 5. A repeated ID is inserted
                // twice.
                if (temp > 0)
                {
                    sql.Append("Insert Into System_UserBusinessRight(UserID,BusinessID)\n" +
                                        "Select @UserID," + temp + " \n");
                }
            }
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID",System.Data.SqlDbType.BigInt,0,UserID);           
            // The delete and the inserts run as one batch that shares the single @UserID
            // parameter.
            return DataSource.Execute(sql.ToString(), pl);
        }
    }
}
