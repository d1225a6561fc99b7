using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Data;
using BelleRia.Base;

namespace BelleRia.Ado
{
    /// <summary>
    /// MAC地址管理
    /// </summary>
    public class SystemMAC : BusinessBase
    {

        #region 私有变量

        /// <summary>
        /// Empty means the setting has not been read yet; once loaded, the value is cached for the
        /// whole process.
        /// </summary>
        private static string _ChkMac = string.Empty;

        #endregion

        public static bool ChkMac
        {
            get { 
                // The parameter is read from storage only once. After that, only the setter or
                // SetChkMac changes the cached value.
                if (string.IsNullOrEmpty(_ChkMac))
                {
                    SystemParamValue spv = new SystemParamValue();
                    _ChkMac = spv.getParamValue("901001", "20");
                }
                // Only "1" turns checking on. Any other stored value, including "0", turns it off.
                return _ChkMac.Equals("1"); 
            }
            set {
                _ChkMac = value ? "1" : "0";
            }
        }
        /// <summary>
        /// Any positive value enables checking, and zero or a negative value disables it. The
        /// stored parameter is written first, and then the cache is updated to match.
        /// </summary>
        public ReturnCode SetChkMac(int ChkMacValue)
        {
            SystemParamValue spv = new SystemParamValue();
            ReturnCode rc = spv.SetParamValue(901001, 20, ChkMacValue > 0 ? "1" : "0");
            ChkMac = ChkMacValue > 0 ? true : false;
            return rc;
        }

        public SystemMAC()
            : base("System_MAC")
        { }

        /// <summary>
        /// 检验MAC地址是否合法
        /// </summary>
        /// <param name="MAC"></param>
        /// <returns></returns>
        public string CheckMAC(string MAC,string Account)
        {
            string sql = "Select * From System_MAC Where MAC=@MAC";
            DataTable dt = new DataTable();
            ParameterList p = new ParameterList();
            p.addParameter("@MAC", SqlDbType.VarChar, 0, MAC);

            DataSource.Query(sql, p, dt);
            // Only the first matching row is looked at. An empty return string means the login is
            // allowed.
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                if(PublicFuction.CNullToInt(dr["Status"])==1)
                {
                    return string.Empty;
                }
                else
                    return "您电脑的MAC地址信息还未被审核，您现在还不能登录系统！";
            }
            else
            {
                
                // An unknown MAC is registered as a request and the login is still refused. The
                // next attempt then hits the status check above.
                Regedit(MAC,Account);
                return "您的电脑首次访问系统，需要管理员审核您电脑的MAC地址信息后才能登录系统！";
            }

        }
        /// <summary>
        /// 首次登录系统MAC地址，需要注册
        /// </summary>
        /// <param name="MAC"></param>
        /// <param name="Account"></param>
        /// <returns></returns>
        public ReturnCode Regedit(string MAC, string Account)
        {
            Hashtable ht = new Hashtable();
            ht.Add("MAC", MAC);
            ht.Add("IP", PublicFunction.GetHostAddress());
            ht.Add("Remark", string.Format("{0}用户首次申请登录",Account));
            // CreateUserID is set to 0 here, so Add(Hashtable) keeps 0 and does not fill in the
            // current user.
            ht.Add("CreateUserID", 0);

            return this.Add(ht);
        }

        
        public DataTable Query(string Condition)
        {
            string sql = @"Select A.*,
Case When A.Status=1 Then '启用' Else '禁用' End As StatusName,U.UserName As CreateUserName,U1.UserName As UpdateUserName
From System_MAC A
Left Join System_Users U On A.CreateUserID=U.UserID 
Left Join System_Users U1 On A.UpdateUserID=U1.UserID 
Where 1=1";
            // Condition is appended after "Where 1=1", so it must be empty or start with " And
            // ...".
            sql += Condition;
            sql += " Order By A.ID Desc ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 用逗号分隔的MAC进行批量添加
        /// </summary>
        /// <param name="MAC">多个MAC值用,分开</param>
        /// <returns></returns>
        public ReturnCode Add(string MAC)
        {
            string[] macarr = MAC.Split(new char[] { ',' });
            StringBuilder sb = new StringBuilder();
            sb.Append(@"Declare 
@MAC Table(MAC varchar(200)) 
Declare @C int 
");
            for (int i = 0, j = macarr.Length; i < j; i++)
            {
                // Entries are trimmed, and blank entries are skipped. For "a, b, ,c" only a, b and
                // c are staged.
                string m = macarr[i].Trim();
                if (!string.IsNullOrEmpty(m))
                {
                    sb.AppendLine("Insert Into @MAC(MAC)values('" + PublicFuction.CStrToSqlStr(m) + "') ");
                }
            }

            sb.AppendLine("Select @C=Count(*) From @MAC a");
            // OK is the number of staged entries and Error is how many already exist. With a, b, c
            // where b exists, the result is OK=3 and Error=1.
            sb.AppendLine("Select @C As OK, Count(*) As Error From @MAC A Inner Join System_MAC B On A.MAC=B.MAC");

            sb.AppendLine("Insert Into System_MAC(MAC,IP,Status,CreateUserID)");
            // Only MACs not already stored are inserted, and they are enabled at once (Status 1).
            sb.AppendLine(@"Select A.MAC,@IP,1,@UserID From @MAC A 
Left Join System_MAC B On A.MAC=B.MAC
Where B.ID Is Null ");

            DataTable dt = new DataTable();
            ParameterList p = new ParameterList();
            p.addParameter("@IP", SqlDbType.VarChar, 0, PublicFunction.GetHostAddress());
            p.addParameter("@UserID", SqlDbType.VarChar, 0, SystemUsers.UserID);
            ReturnCode rc = DataSource.Query(sb.ToString(), p, dt);
            if (dt.Rows.Count > 0)
            {
                int OKNum = PublicFuction.CNullToInt(dt.Rows[0]["OK"]);
                int KONum = PublicFuction.CNullToInt(dt.Rows[0]["Error"]);
                // Continuing the example, 3 - 1 = 2 new rows are reported as successes.
                OKNum = OKNum - KONum;
                if (OKNum > 0)
                {
                    rc.Summary = string.Format("成功{0}条" + (KONum > 0 ? "，失败{1}条" : string.Empty), OKNum.ToString(), KONum.ToString());
                }
                else
                {
                    // When every entry already existed, -10 is returned and only the failure count
                    // is shown.
                    rc.Code = -10;
                    rc.Summary = string.Format("失败{1}条", OKNum.ToString(), KONum.ToString());
                }
            }
            return rc;
        }

        /// <summary>
        /// 哈希表中的字段添加记录
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode Add(Hashtable ht)
        {
            ReturnCode rc = new ReturnCode();
            if (ht["CreateUserID"] == null)
            {
                ht.Add("CreateUserID", SystemUsers.UserID);
            }
            // The MAC is required after trimming. An empty or missing value returns -100 before
            // any SQL is built.
            string MAC = ht["MAC"] != null ? ht["MAC"].ToString().Trim() : string.Empty;
            if (string.IsNullOrEmpty(MAC))
            {
                rc.Code = -100;
                rc.Summary = "MAC值不能为空!";
                return rc;
            }
            try
            {
                string sql = PublicFunction.GetInsertSql1(ht, "System_MAC");
                return DataSource.Execute(sql, null);
            }
            catch (Exception ex)
            {
                // Exceptions are turned into code -100, with the exception's Source as the
                // summary.
                rc.Code = -100;
                rc.Summary = ex.Source;
                return rc;
            }
        }

        /// <summary>
        /// 删除操作
        /// </summary>
        /// <param name="SID">可用,号分开的ID</param>
        /// <returns></returns>
        public ReturnCode Del(string SID)
        {
            // The rows are selected before the delete so that the log can list their MAC values.
            string sql = string.Format(@"Select * From System_MAC Where ID IN({0}) 
Delete System_MAC Where ID IN({0}) 
", PublicFuction.FormatIN(SID));

            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, null, dt);
            // The log entry is written whatever the delete returned.
            new SystemOperationLog().add("删除ID:" + SID + ",MAC地址:" + PublicFunction.Table2Str(dt,"MAC"));
            return rc;
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="ht"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
        public ReturnCode Update(Hashtable ht, long ID)
        {
            ReturnCode rc = new ReturnCode();
            // The update user and time are filled in only when the caller did not supply them.
            if (ht["UpdateUserID"] == null)
            {
                ht.Add("UpdateUserID", SystemUsers.UserID);
            }
            if (ht["UpdateTime"] == null)
            {
                ht.Add("UpdateTime", "GetDate()");
            }

            try
            {
                string sql = PublicFunction.GetUpdateSql(ht, "System_MAC", ID);
                return DataSource.Execute(sql, null);
            }
            catch (Exception ex)
            {
                rc.Code = -100;
                rc.Summary = ex.Source;
                return rc;
            }
        }


    }
}
