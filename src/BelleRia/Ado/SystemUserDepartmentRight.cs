/*
 * Collects the department IDs a user may view into a set of strings, read directly from
 * System_UserDepartmentRight.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BelleRia.Base;
namespace BelleRia.Ado
{
    public class SystemUserDepartmentRight
    {
        /// <summary>
        /// 获取用户可看部门
        /// </summary>
        public HashSet<string> GetByUser(long userID)
        {
            string sql = "select DepartmentID from System_UserDepartmentRight  WITH(NOLOCK) where UserID = @UserID";
            ParameterList sp = new ParameterList();
            sp.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, userID);
            DataTable result = new DataTable();
            DataSource.Query(sql, sp, result);
            HashSet<string> hsdepartment = new HashSet<string>();
            if (result.Rows.Count > 0)
            {
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    // IDs that are empty after CNullToStr are skipped, and repeated IDs collapse
                    // into one entry. A user with no rows gets an empty set, not null.
                    string departmentID = PublicFuction.CNullToStr(result.Rows[i][0]);
                    if (!String.IsNullOrEmpty(departmentID))
                    {
                        if (!hsdepartment.Contains(departmentID))
                        {
                            hsdepartment.Add(departmentID);
                        }
                    }
                }
            }
            return hsdepartment;
        }
    }
}
