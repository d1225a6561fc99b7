/*
 * Maps a domain account to a department name. Current names are cached in a static dictionary
 * guarded by one lock. The history lookup asks a stored procedure for the department recorded for
 * a workflow step, and falls back to the current-name lookup when that yields nothing.
 */
using System;
using System.Collections.Generic;
using BelleRia.Base;
using BelleRia.Ado;
using System.Data;

namespace BelleRia.BPMWorkFlow
{
    /// <summary>
    /// 根据域账号查找用户所属部门名称
    /// </summary>
    public class BPMUserDepartmentManager
    {
        static object _lock = new object();
        static Dictionary<string, string> Account2Department = new Dictionary<string, string>();

        public static string GetDepartmentName(string account)
        {
            if (string.IsNullOrEmpty(account)) return "";
            lock (_lock)
            {
                // Empty results are cached as well, and entries are never removed, so a department
                // change after the first lookup is not seen while the process lives.
                if (Account2Department.ContainsKey(account))
                {
                    return Account2Department[account];
                }

                SystemDepartment dept = new SystemDepartment();
                DataTable dt = dept.QueryByUserAccount(account);

                // Only a query that returns exactly one row yields a name; zero rows or several
                // rows cache "".
                string deptName = dt.Rows.Count == 1 ? dt.Rows[0]["AncestorName"].ToString() : "";
                Account2Department.Add(account, deptName);
                return deptName;
            }
        }

        public static string GetHistoryDepartmentName(string account, string ConsignOwnerAccount, int StepID, int OwnerPositionID,DateTime FinishAt)
        {
            string retStr = "";
            if (string.IsNullOrEmpty(account)) return "";
            // The fallback call to GetDepartmentName takes this same lock again, which C# lock
            // statements allow on the same thread.
            lock (_lock)
            {
                //根据记录的部门查询，这里不存大量数据，不应该放在COMMON里面共享
                ParameterList p = new ParameterList();
                p.addParameter("@Account", SqlDbType.VarChar,1000, account);
                p.addParameter("@ConsignOwnerAccount", SqlDbType.VarChar, 1000, ConsignOwnerAccount);
                p.addParameter("@StepID", SqlDbType.BigInt, -1, StepID);
                p.addParameter("@OwnerPositionID", SqlDbType.Int, 0, OwnerPositionID);

                DataTable dt = new DataTable();
                // The ReturnCode is not checked; the contents of dt alone decide the result. The
                // call goes through DataSource rather than BPMDataSource.
                ReturnCode code = DataSource.RunProc("BPM_GetUserHistoryDepName", p, dt);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first column of the first row is used.
                        retStr = PublicFuction.CNullToStr(dt.Rows[0][0]);
                    }
                }
                if (string.IsNullOrEmpty(retStr))
                {
                    retStr = GetDepartmentName(account);
                }

                return retStr;
            }
        }



    }
}
