/*
 * Static helpers over the BPM workflow tables: they query and update step, routing, task and
 * consign rows through DataSource or BPMDataSource, and lazily cache a few system parameter flags
 * and the decrypted BPM connection string in static fields. Most queries fill and return a new
 * DataTable. The pick-back helpers work together: GetPickableSteps loads a task's routing rows
 * through GetAfterStep and filters them with the recursive IsStepCanPickBack, while
 * GetPickFromSteps walks similar rows with DoGetPickFromSteps to collect the steps that would be
 * taken back. Writers such as AddPickBackTrace, AddSaveTrace and DoAfterRecedeBack set the Memo
 * and SelAction markers that those walks later read.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Collections.Generic;
using BelleRia.Base;
using BelleRia.Ado;

namespace BelleRia.BPMWorkFlow
{
    public class BPMUtility
    {
        #region  静态变量(规范：变量前下划线后首字母大写)
        /// <summary>
        /// Returns BPMDBSetting.DBName; callers follow it with ".." to build a three-part table
        /// name such as name..BPMInstProcSteps.
        /// </summary>
        public static string GetDbName(bool formBPM)
        {
            return BPMDBSetting.DBName;
        }

        /// <summary>
        /// Backing field for BPMDBConnectionString; null means not loaded yet, and the setter can
        /// replace or reset it.
        /// </summary>
        private static string _BPMDBConnectionString;

        /// <summary>
        /// Cached parameter value; a null result from getParamValue leaves the field null, so the
        /// lookup repeats on the next read.
        /// </summary>
        private static string _confirmBeforeSubmit;
        public static string ConfirmBeforeSubmit
        {
            get
            {
                if (_confirmBeforeSubmit == null)
                {
                    _confirmBeforeSubmit = new SystemParamValue().getParamValue("2045", "1");
                }
                return _confirmBeforeSubmit;
            }
        }

        /// <summary>
        /// -1 marks "not loaded yet"; after the first read it holds the integer parsed from the
        /// parameter, and the property is true only when that integer is 1.
        /// </summary>
        private static int _canUploadFileAfterSubmit=-1;
        public static bool IsCanUploadFileAfterSubmit
        {
            get {
                if (_canUploadFileAfterSubmit == -1)
                {
                    _canUploadFileAfterSubmit = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("90100580", "20"));
                }
                return _canUploadFileAfterSubmit==1; }
        }

        /// <summary>
        /// Same lazy -1 sentinel scheme as _canUploadFileAfterSubmit, for a different item of the
        /// same parameter type.
        /// </summary>
        private static int _isCanEditOfficeDocument = -1;
        public static bool IsCanEditOfficeDocument
        {
            get
            {
                if (_isCanEditOfficeDocument == -1)
                {
                    _isCanEditOfficeDocument = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("90100580", "21"));
                }
                return _isCanEditOfficeDocument == 1;
            }
        }

        /// <summary>
        /// Same lazy -1 sentinel scheme; the flag is true only when the stored value parses to 1.
        /// </summary>
        private static int _isSelectOptionDefault = -1;
        public static bool IsSelectOptionDefault
        {
            get
            {
                if (_isSelectOptionDefault == -1)
                {
                    _isSelectOptionDefault = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("90100580", "22"));
                }
                return _isSelectOptionDefault == 1;
            }
        }

        /// <summary>
        /// Loaded once from appSettings; assigning null through the setter makes the next read load
        /// it again.
        /// </summary>
        public static string BPMDBConnectionString
        {
            get
            {
                if (_BPMDBConnectionString == null)
                {
                    // The appSettings value is stored encrypted and passes through
                    // PublicFuction.Decrypt; a missing key caches an empty string, which is
                    // non-null, so the key is not read again.
                    _BPMDBConnectionString = (ConfigurationSettings.AppSettings["ConnectionString_BPM"] != null)
                         ? PublicFuction.Decrypt(ConfigurationSettings.AppSettings["ConnectionString_BPM"].ToString())
                         : string.Empty;
                }
                return _BPMDBConnectionString;
            }
            set { _BPMDBConnectionString = value; }
        }
        #endregion

        #region 通用工具
        /// <summary>
        ///查询步骤
        /// </summary>
        public static DataTable FindStep(int pid)
        {
            // Left joins keep the step row even when its handler has no user record or its process
            // has no tag row; an unknown StepID returns an empty table.
            string sql = @"select p.*,u.UserName as HandlerUserName,pv.ParamValue as ProcessTag from " + BPMDBSetting.DBNameSql + @"BPMInstProcSteps p  WITH(NOLOCK) 
                left join System_Users u  WITH(NOLOCK) on p.HandlerAccount = u.Account  
                left join System_ParamValue pv  WITH(NOLOCK) on pv.ParamValueName = p.ProcessName and pv.ParamTypeID='100810'
                where p. StepID = @StepID";
            ParameterList paras = new ParameterList();
            paras.addParameter("@StepID", SqlDbType.Int, 0, pid);
            DataTable dtStep = new DataTable();

            DataSource.Query(sql, paras, dtStep);

            return dtStep;
        }

        /// <summary>
        /// 查询步骤
        /// </summary>
        public static DataTable FindStep(DateTime finishBeginDate, DateTime finishEndDate, string HandlerAccount, string ProcessName)
        {
            // Only human steps (HumanStep=1) that this handler finished for this process inside
            // the date window are returned.
            string sql = @"select p.*,u.UserName as HandlerUserName,pv.ParamValue as ProcessTag from " + BPMDBSetting.DBNameSql + @"BPMInstProcSteps p  WITH(NOLOCK) 
                left join System_Users u  WITH(NOLOCK) on p.HandlerAccount = u.Account  
                left join System_ParamValue pv  WITH(NOLOCK) on pv.ParamValueName = p.ProcessName and pv.ParamTypeID='100810'
                where p.FinishAt >= @FinishBeginDate
                    and p.FinishAt <= @FinishEndDate
                    and p.HandlerAccount = @HandlerAccount
                    and p.ProcessName = @ProcessName
                    and p.HumanStep=1
                ";
            ParameterList paras = new ParameterList();
            paras.addParameter("@FinishBeginDate", System.Data.SqlDbType.DateTime, 0, finishBeginDate);
            // The end bound is moved forward one day so a date-only end value covers that whole
            // day, e.g. an end of midnight on day D becomes midnight on D+1 and steps finished
            // during D are included.
            paras.addParameter("@FinishEndDate", System.Data.SqlDbType.DateTime, 0, finishEndDate.AddDays(1));
            paras.addParameter("@HandlerAccount", SqlDbType.NVarChar, 50, HandlerAccount);
            paras.addParameter("@ProcessName", SqlDbType.NVarChar, 500, ProcessName);
            DataTable dtStep = new DataTable();

            DataSource.Query(sql, paras, dtStep);

            return dtStep;
        }

        /// <summary>
        /// 以任务编号查询任务的步骤记录
        /// </summary>
        public static DataTable FindHumanStepByTask(int taskId)
        {
            // Returns every human step of the task, in no guaranteed order.
            string sql = @"select * from " + GetDbName(false) + @"..BPMInstProcSteps  WITH(NOLOCK) where TaskID = @TaskID and HumanStep=1";
            ParameterList paras = new ParameterList();
            paras.addParameter("@TaskID", SqlDbType.Int, 0, taskId);
            DataTable dt = new DataTable();

            DataSource.Query(sql, paras, dt);

            return dt;
        }

        /// <summary>
        /// 以步骤编号获得步骤的名称
        /// </summary>
        public static string GetStepName(int stepID)
        {
            string stepName = "";
            string sql = @"select NodeName from " + GetDbName(false) + @"..BPMInstProcSteps  WITH(NOLOCK) where StepID = @StepID";
            ParameterList paras = new ParameterList();
            paras.addParameter("@StepID", SqlDbType.Int, 0, stepID);
            DataTable dt = new DataTable();

            DataSource.Query(sql, paras, dt);

            // A name is returned only when exactly one row matches; no row gives an empty string.
            if (dt != null && dt.Rows.Count == 1)
            {
                stepName = PublicFuction.CNullToStr(dt.Rows[0]["NodeName"]);
            }
            return stepName;
        }

        /// <summary>
        /// 得到任务的当前步骤
        /// </summary>
        public DataTable GetBPMInfo(int TaskID)
        {
            // Picks the task's latest step by highest StepID and adds the business code mapped to
            // its process name; unlike the other helpers this is an instance method.
            string sql = @"Select Top 1 A.TaskID,A.StepID,A.ProcessName,P.BusinessCode From " + GetDbName(false) + @"..BPMInstProcSteps A  WITH(NOLOCK) 
Left Join WF_Business2BPM P  WITH(NOLOCK) On A.ProcessName=P.BPMName 
Where A.TaskID =@TaskID 
Order By A.StepID Desc 
";
            ParameterList paras = new ParameterList();
            paras.addParameter("@TaskID", SqlDbType.BigInt, 0, TaskID);
            DataTable dt = new DataTable();

            DataSource.Query(sql, paras, dt);

            // The rows are already in dt, so the parameter list is cleared only after the query.
            paras.clareParameters();

            return dt;
        }

        /// <summary>
        /// 获取最后步骤和非审批节点最后的需处理的步骤
        /// </summary>
        public static DataTable GetLastStepAndLastHumanStep(bool fromBPM, int taskID)
        {
            // Two subqueries joined by UNION ALL: first the task's latest step, then its latest
            // human step other than the "sysTaskOpt" node. Either half can be empty, so the table
            // has zero to two rows, and the same step appears twice when the latest step is itself
            // such a human step.
            string sql = " SELECT * FROM( select top 1 * from " + BPMDBSetting.DBNameSql + @"BPMInstProcSteps  WITH(NOLOCK)  where TaskID =  " + taskID + @" order by StepID DESC ) AS a UNION all  SELECT * FROM( select top 1 * from " + BPMDBSetting.DBNameSql + @"BPMInstProcSteps  WITH(NOLOCK)  where TaskID = " + taskID + @" AND HumanStep=1 AND NodeName<>'sysTaskOpt' order by StepID DESC ) AS b";
            DataTable dt = new DataTable();

            // fromBPM chooses which data source runs the query; the table prefix comes from
            // BPMDBSetting.DBNameSql in both cases.
            if (fromBPM)
            {
                BPMDataSource.Query(sql, null, dt);
            }
            else
            {
                DataSource.Query(sql.ToString(), null, dt);
            }
            return dt;
        }

        /// <summary>
        /// 获取非审批节点最后的需处理的步骤
        /// </summary>
        public static DataTable GetLastHumanStep(bool fromBPM, int taskID)
        {
            // Same selection as the second half of GetLastStepAndLastHumanStep, with the database
            // named through GetDbName.
            string sql = "select top 1 * from " + GetDbName(fromBPM) + @"..BPMInstProcSteps WITH(NOLOCK)  where HumanStep=1 and NodeName<>'sysTaskOpt' and TaskID=" + taskID + @" order by StepID desc";
            DataTable dt = new DataTable();

            if (fromBPM)
            {
                BPMDataSource.Query(sql, null, dt);
            }
            else
            {
                DataSource.Query(sql.ToString(), null, dt);
            }
            return dt;
        }

        /// <summary>
        /// 查询指定部门及其上级部门中担任某角色的用户
        /// </summary>
        public static DataTable GetUpDepartRoleUser2(string departIDs, string roleName)
        {
            // The comma-separated department ids become separate SQL parameters, and the returned
            // placeholder list is spliced into both IN clauses below.
            ParameterList paras = new ParameterList();
            string departIDParams = AddDepartIDParameters(departIDs, paras);
            StringBuilder sql = new StringBuilder();

            sql.Append(" select dp1.DepartmentID, r.RoleID,ru.UserID,u.Account,dp1.AncestorName,u.UserName from System_RoleUser ru WITH(NOLOCK) ,System_Roles r WITH(NOLOCK) ,System_Users u WITH(NOLOCK) ,System_Department dp1 WITH(NOLOCK) ");
            sql.Append(" where ru.RoleID = r.RoleID");
            sql.Append(" and r.DepartmentID in( ");
            sql.Append(" select dp.DepartmentID from System_department dp  WITH(NOLOCK) where dp.DepartmentID in (" + departIDParams + ") ");
            // AncestorID holds pipe-delimited ancestor ids, so a department is included when
            // "|id|" occurs in a listed department's AncestorID; e.g. a listed department with
            // AncestorID "|A|B|" also brings in roles of A and B.
            sql.Append(" or exists ( select 1 from System_department t  WITH(NOLOCK) where CHARINDEX( '|' + dp.DepartmentID + '|',t.AncestorID)>0 and t.DepartmentID in (" + departIDParams + ") )");
            sql.Append(" )");
            sql.Append(" and ru.UserID = u.UserID");
            sql.Append(" and u.DepartmentID = dp1.DepartmentID");
            // For each role and each user department this keeps only the holder with the smallest
            // UserID, so one user is returned per role per department.
            sql.Append(" and ru.UserID = (");
            sql.Append("    select MIN(u1.UserID) from System_RoleUser ru1 WITH(NOLOCK) , System_Users u1 WITH(NOLOCK) , System_Department dp2  WITH(NOLOCK) where  ru1.UserID=u1.UserID and u1.DepartmentID = dp2.DepartmentID and dp2.DepartmentID = dp1.DepartmentID and ru1.RoleID = ru.RoleID )");
            sql.Append(" and r.RoleName =@RoleName");

            // roleName must not be null, because its length sizes the parameter.
            paras.addParameter("@RoleName", SqlDbType.VarChar, roleName.Length + 1, roleName);
            DataTable dtStep = new DataTable();

            DataSource.Query(sql.ToString(), paras, dtStep);
            return dtStep;
        }

        private static string AddDepartIDParameters(string departIDs, ParameterList paras)
        {
            List<string> names = new List<string>();
            foreach (string part in (departIDs ?? string.Empty).Split(','))
            {
                string id = part.Trim().Trim('\'').Trim();
                if (id.Length == 0)
                {
                    continue;
                }
                // Names are numbered from names.Count, so skipped empty parts leave no gaps in the
                // numbering.
                string name = "@DepartID" + names.Count;
                paras.addParameter(name, SqlDbType.VarChar, id.Length + 1, id);
                names.Add(name);
            }
            // With no usable id the placeholder is "NULL"; IN (NULL) matches no row and the SQL
            // stays valid.
            return names.Count > 0 ? string.Join(",", names.ToArray()) : "NULL";
        }

        /// <summary>
        /// 查询某用户的高级区总
        /// </summary>
        public static DataTable GetUpDepartRoleUser(string account, string roleName)
        {
            StringBuilder sql = new StringBuilder();

            // The batch first reads the user's department and ancestor chain into variables; an
            // unknown account leaves them NULL, so the second query returns no rows.
            sql.Append("declare @departID varchar(20),@AncestorID varchar(1000)");
            sql.Append(" select @departID =d.DepartmentID,@AncestorID=d.AncestorID from System_Department d WITH(NOLOCK) ,System_Users u WITH(NOLOCK)  where u.Account=@Account and d.DepartmentID = u.DepartmentID");

            // TOP 1 without ORDER BY returns an arbitrary holder when several users have the role
            // in the department or its ancestors.
            sql.Append(" select top 1 r.RoleID,ru.UserID,u.Account,dp.AncestorName,u.UserName from System_RoleUser ru WITH(NOLOCK) ,System_Roles r WITH(NOLOCK) ,System_Users u WITH(NOLOCK) ,System_Department dp WITH(NOLOCK) ");
            sql.Append(" where ru.RoleID = r.RoleID");
            sql.Append(" and r.DepartmentID in( ");
            sql.Append(" select d.DepartmentID from System_Department d  WITH(NOLOCK) ");
            sql.Append(" where d.DepartmentID = @departID or CHARINDEX('|' + d.DepartmentID + '|', @AncestorID)>0");
            sql.Append(" )");
            sql.Append(" and ru.UserID = u.UserID");
            sql.Append(" and u.DepartmentID = dp.DepartmentID");
            sql.Append(" and r.RoleName =@AreaPrincipalRoleName");

            ParameterList paras = new ParameterList();
            paras.addParameter("@Account", SqlDbType.VarChar, 20, account);
            paras.addParameter("@AreaPrincipalRoleName", SqlDbType.VarChar, 20, roleName);
            DataTable dtStep = new DataTable();

            DataSource.Query(sql.ToString(), paras, dtStep);
            return dtStep;
        }

        /// <summary>
        /// 查询某部门的区总
        /// </summary>
        public static DataTable GetUserByDepartRole(string departID, string rolename)
        {
            // An empty departID disables the department filter, returning holders of the role in
            // every department; a user holding several matching roles appears once per role.
            string sql = @"select u.*,dp.* from System_Users u WITH(NOLOCK)  left join System_Department dp  WITH(NOLOCK) on u.DepartmentID = dp.DepartmentID,System_RoleUser r WITH(NOLOCK)   where u.UserID = r.UserID and r.RoleID in (SELECT RoleID From System_Roles  WITH(NOLOCK) where RoleName =@RoleName and (DepartmentID = @DepartmentID or @DepartmentID=''))";

            ParameterList paras = new ParameterList();
            paras.addParameter("@RoleName", SqlDbType.VarChar, 20, rolename);
            paras.addParameter("@DepartmentID", SqlDbType.VarChar, 20, departID);
            DataTable dtStep = new DataTable();

            DataSource.Query(sql, paras, dtStep);

            return dtStep;
        }

        /// <summary>
        /// 取可退回的步骤
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public static DataTable GetPickableSteps(string conStr,int taskID, string account)
        {
            // Passing step 0 makes GetAfterStep return every routing row of the task that has an
            // existing target step.
            DataTable dt = GetAfterStep(conStr,taskID, 0);

            // Clone copies only the schema, so matching rows can be added by ItemArray.
            DataTable dtCanPick = dt.Clone();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                bool autoProcess = Convert.ToBoolean(dt.Rows[i]["AutoProcess"]);
                bool humanStep = Convert.ToBoolean(dt.Rows[i]["HumanStep"]);
                int stepID = PublicFuction.CNullToInt(dt.Rows[i]["StepID"]);
                // Several routing rows can lead to the same StepID, so a step already accepted is
                // not checked again.
                if (dtCanPick.Select(" StepID=" + stepID).Length > 0)
                {
                    continue;
                }
                else
                {
                    // A step is offered only when this account handled it, it is a human step, it
                    // was not auto-processed, and none of its later steps blocks the pick-back.
                    if (PublicFuction.CNullToStr(dt.Rows[i]["HandlerAccount"]).Equals(account) && humanStep != false && autoProcess == false)
                    {
                        if (IsStepCanPickBack(dt, stepID))
                        {
                            dtCanPick.Rows.Add(dt.Rows[i].ItemArray);
                        }
                    }
                }
            }

            return dtCanPick;
        }

        /// <summary>
        /// Recursively walks the rows whose FromStepID is the current step. Auto steps, and
        /// non-human steps that are not unfinished split/join nodes, are passed through by checking
        /// their own successors. Any other successor blocks when it is finished, saved, or marked
        /// "sysPickBackNew". E.g. 10 → auto 11 → unfinished unsaved human 12 gives true; if 12 is
        /// finished the result is false. A step with no successors returns its own HumanStep flag.
        /// </summary>
        private static bool IsStepCanPickBack(DataTable dt, int cuurStepID)
        {
            bool result = true;
            DataRow[] drNextSteps = dt.Select(" FromStepID=" + cuurStepID);
            if (drNextSteps != null && drNextSteps.Length > 0)
            {
                for (int i = 0; i < drNextSteps.Length; i++)
                {
                    bool humanStep = Convert.ToBoolean(drNextSteps[i]["HumanStep"]);
                    bool autoProcess = Convert.ToBoolean(drNextSteps[i]["AutoProcess"]);
                    // IndexOf == 0 means the node name starts with one of the two split/join
                    // prefixes.
                    bool isSplitOrJoin = (drNextSteps[i]["NodeName"].ToString().IndexOf("合流") == 0 || drNextSteps[i]["NodeName"].ToString().IndexOf("分流") == 0);
                    string finishAt = PublicFuction.CNullToStr(drNextSteps[i]["FinishAt"]);
                    // An unfinished split or join node falls through to the else branch, so it is
                    // judged like a human step.
                    if (autoProcess == true || (humanStep == false && (isSplitOrJoin == false || !finishAt.Equals(""))))
                    {
                        result = IsStepCanPickBack(dt, Convert.ToInt32(drNextSteps[i]["StepID"]));
                        if (result == false)
                            break;
                    }
                    else
                    {
                        // The save literal is the value AddSaveTrace writes, and "sysPickBackNew"
                        // is the Memo that AddPickBackTrace sets on a freshly created step.
                        if (!finishAt.Equals("") || PublicFuction.CNullToStr(drNextSteps[i]["SelAction"]).Equals("保存") || PublicFuction.CNullToStr(drNextSteps[i]["Memo"]).Equals("sysPickBackNew"))
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                // A step that is not in the table leaves result true.
                DataRow[] drCurr = dt.Select(" StepID=" + cuurStepID);
                if (drCurr != null && drCurr.Length > 0)
                {
                    bool humanStep = Convert.ToBoolean(drCurr[0]["HumanStep"]);
                    result = humanStep;
                }
            }

            return result;
        }

        /// <summary>
        /// 取全部流转记录
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public static DataTable GetTaskRouting(string conStr, int taskID)
        {
            // Runs on a connection built from conStr rather than on DataSource's own connection;
            // rows are ordered by source step.
            string sql1 = "select * from BPMInstRouting WITH(NOLOCK) where TaskID=@TaskID order by TaskID,FromStepID";

            ParameterList paras = new ParameterList();
            paras.addParameter("@TaskID", SqlDbType.Int, 0, taskID);
            DataTable dt = new DataTable();
            SqlConnection conn = new SqlConnection(conStr);

            DataSource.Query(conn, sql1, paras, dt);

            return dt;
        }

        /// <summary>
        /// 取指定操作员处理的所有记录
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public static DataTable GetHandleStep(string conStr, int taskID, string account)
        {
            // DISTINCT removes the duplicates that the left join to routing produces when a step
            // has several outgoing routes.
            string sql1 = "select distinct ps.StepID,ps.TaskID,ps.HandlerAccount,ps.ProcessName,ps.NodeName,ps.OwnerAccount,ps.FinishAt,ps.SelAction  from BPMInstProcSteps ps  WITH(NOLOCK) left join BPMInstRouting r  WITH(NOLOCK)  on ps.TaskID = r.TaskID and ps.StepID = r.FromStepID "
                + " where  ps.TaskID=@TaskID and HandlerAccount=@Account and FinishAt is not null and HumanStep=1 and AutoProcess=0";
            ParameterList paras = new ParameterList();
            paras.addParameter("@TaskID", SqlDbType.Int, 0, taskID);
            paras.addParameter("@Account", SqlDbType.VarChar, 20, account);
            DataTable dt = new DataTable();
            SqlConnection conn = new SqlConnection(conStr);

            DataSource.Query(conn, sql1, paras, dt);

            return dt;
        }

        /// <summary>
        /// 取已处理步骤的已处理的后续步骤
        /// </summary>
        public static DataTable GetAfterStep(string conStr, int taskID, int cuurStepID)
        {
            // A row is returned when its source is @StepID, or when, within the task, its source
            // step is itself the target of a route whose source is at least @StepID, or, with
            // @StepID=0, for every route of the task. p.StepID is not null drops routes whose
            // target step row no longer exists.
            string sql1 = @"select a.TaskID,a.FromStepID,p.StepID,p1.NodeName as FromNodeName,p.NodeName,p.OwnerAccount,p.FinishAt,p.SelAction,p.Share,p.HumanStep,p.HandlerAccount,p.AutoProcess,p.Memo from BPMInstRouting a WITH(NOLOCK) 
  left join BPMInstProcSteps p  WITH(NOLOCK) on a.ToStepID = p.StepID
  left join BPMInstProcSteps p1  WITH(NOLOCK) on a.FromStepID = p1.StepID
  where p.StepID is not null and ( FromStepID=@StepID or ((a.FromStepID in(
	select b.ToStepID from BPMInstRouting b WITH(NOLOCK)  where b.ToStepID = a.FromStepID  and b.FromStepID>=@StepID  ) and a.TaskID=@TaskID)or (@StepID=0 and a.TaskID=@TaskID)))";
            ParameterList paras = new ParameterList();
            paras.addParameter("@TaskID", SqlDbType.Int, 0, taskID);
            paras.addParameter("@StepID", SqlDbType.Int, 0, cuurStepID);
            DataTable dt = new DataTable();
            SqlConnection conn = new SqlConnection(conStr);

            DataSource.Query(conn, sql1, paras, dt);

            return dt;
        }

        /// <summary>
        /// 取可从当前步骤取回的后续步骤
        /// </summary>
        public static List<DataRow> GetPickFromSteps(string conStr, int taskID, int cuurStepID)
        {
            // Same query as GetAfterStep without the b.FromStepID>=@StepID bound, so a route
            // counts whenever its source step is the target of any route in the task.
            string sql1 = @"select a.TaskID,a.FromStepID,p.StepID,p1.NodeName as FromNodeName,p.NodeName,p.OwnerAccount,p.FinishAt,p.SelAction,p.Share,p.HumanStep,p.HandlerAccount,p.AutoProcess,p.Memo from BPMInstRouting a WITH(NOLOCK) 
  left join BPMInstProcSteps p  WITH(NOLOCK) on a.ToStepID = p.StepID
  left join BPMInstProcSteps p1  WITH(NOLOCK) on a.FromStepID = p1.StepID
  where p.StepID is not null and ( FromStepID=@StepID or ((a.FromStepID in(
	select b.ToStepID from BPMInstRouting b  WITH(NOLOCK) where b.ToStepID = a.FromStepID  ) and a.TaskID=@TaskID)or (@StepID=0 and a.TaskID=@TaskID)))";
            ParameterList paras = new ParameterList();
            paras.addParameter("@TaskID", SqlDbType.Int, 0, taskID);
            paras.addParameter("@StepID", SqlDbType.Int, 0, cuurStepID);
            DataTable dt = new DataTable();
            SqlConnection conn = new SqlConnection(conStr);

            DataSource.Query(conn, sql1, paras, dt);

            List<DataRow> result = new List<DataRow>();

            // When the walk hits a blocking step, the rows gathered before the block are discarded
            // and an empty list is returned.
            if (DoGetPickFromSteps(dt, cuurStepID, result))
            {
                return result;
            }
            else
            {
                return new List<DataRow>();
            }
        }

        /// <summary>
        /// Uses the same pass-through and blocking rules as IsStepCanPickBack, but appends each
        /// reachable unfinished, unsaved human or split/join successor to result. A step with no
        /// successors returns true without checking HumanStep. It returns false as soon as any
        /// branch blocks, and result may then already contain rows; GetPickFromSteps drops them.
        /// </summary>
        public static bool DoGetPickFromSteps(DataTable dt, int cuurStepID, List<DataRow> result)
        {
            DataRow[] drNextSteps = dt.Select(" FromStepID=" + cuurStepID);
            bool canRecded = true;
            if (drNextSteps != null && drNextSteps.Length > 0)
            {
                for (int i = 0; i < drNextSteps.Length; i++)
                {
                    bool humanStep = Convert.ToBoolean(drNextSteps[i]["HumanStep"]);
                    bool autoProcess = Convert.ToBoolean(drNextSteps[i]["AutoProcess"]);
                    bool isSplitOrJoin = (drNextSteps[i]["NodeName"].ToString().IndexOf("合流") == 0 || drNextSteps[i]["NodeName"].ToString().IndexOf("分流") == 0);
                    string finishAt = PublicFuction.CNullToStr(drNextSteps[i]["FinishAt"]);
                    if (autoProcess == true || (humanStep == false && (isSplitOrJoin == false || !finishAt.Equals(""))))
                    {
                        canRecded = DoGetPickFromSteps(dt, Convert.ToInt32(drNextSteps[i]["StepID"]), result);
                        if (canRecded == false)
                            break;
                    }
                    else
                    {
                        if (!finishAt.Equals("") || PublicFuction.CNullToStr(drNextSteps[i]["SelAction"]).Equals("保存") || PublicFuction.CNullToStr(drNextSteps[i]["Memo"]).Equals("sysPickBackNew"))
                        {
                            canRecded = false;
                            break;
                        }
                        else
                        {
                            // Duplicates are found by comparing StepID text, because several
                            // routes can reach the same step.
                            bool isExists = false;
                            for (int j = 0; j < result.Count; j++)
                            {
                                if (drNextSteps[i]["StepID"].ToString().Equals(result[j]["StepID"].ToString()))
                                {
                                    isExists = true;
                                    break;
                                }
                            }
                            if (!isExists)
                            {
                                result.Add((drNextSteps[i]));
                            }
                        }
                    }
                }
            }

            return canRecded;
        }

        /// <summary>
        /// 记录回退轨迹
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="fromStepID"></param>
        /// <param name="newStepID"></param>
        /// <param name="toStepID"></param>
        /// <returns></returns>
        public static ReturnCode AddPickBackTrace(string conStr, int fromStepID, int newStepID, int toStepID)
        {
            // Marks the source step as picked back and clears its comments, tags the new step
            // "sysPickBackNew" and the target "sysPickBackTo". If the target belonged to a consign
            // (BelongConsignID > 0), the new step takes the same consign id and owner; a missing
            // target leaves the defaults of 0 and '' in place, so nothing is copied.
            string sql2 = @"update BPMInstProcSteps set  SelAction='sysPickBack', Comments =null where StepID=@FromStepID
update BPMInstProcSteps set Memo='sysPickBackNew' , RecedeFromStep=null where StepID=@NewStepID
update BPMInstProcSteps set Memo='sysPickBackTo' where StepID=@ToStepID
declare @BelongConsignID int=0,@ConsignOwnerAccount varchar(100)=''
select @BelongConsignID = BelongConsignID,@ConsignOwnerAccount = ConsignOwnerAccount
from BPMInstProcSteps where StepID = @ToStepID
if(@BelongConsignID>0)
begin
	update BPMInstProcSteps set BelongConsignID=@BelongConsignID,ConsignOwnerAccount = @ConsignOwnerAccount
	where StepID = @NewStepID
end";
            ParameterList paras2 = new ParameterList();
            paras2.addParameter("@FromStepID", SqlDbType.Int, 0, fromStepID);
            paras2.addParameter("@NewStepID", SqlDbType.Int, 0, newStepID);
            paras2.addParameter("@ToStepID", SqlDbType.Int, 0, toStepID);
            SqlConnection conn = new SqlConnection(conStr);

            return DataSource.Execute(conn, sql2, paras2);
        }

        /// <summary>
        /// 还原当前步骤的提交状态
        /// </summary>
        /// <param name="conStr"></param>
        /// <param name="stepID"></param>
        /// <returns></returns>
        public static ReturnCode CancelStepSubmit(string conStr, int stepID)
        {
            // Clearing FinishAt, SelAction and the handler fields makes the step pending again,
            // and deleting its outgoing routes removes its successors from the pick-back walks.
            string sql2 = "update BPMInstProcSteps set FinishAt = null,SelAction=null,HandlerAccount=null,Comments=null,UsedMinutes=null,UsedMinutesWork=null where StepID = @StepID";
            sql2 += "\n delete BPMInstRouting where FromStepID=@StepID";
            ParameterList paras2 = new ParameterList();
            paras2.addParameter("@StepID", SqlDbType.Int, 0, stepID);
            SqlConnection conn = new SqlConnection(conStr);

            return DataSource.Execute(conn, sql2, paras2);
        }

        /// <summary>
        /// 保存一个步骤记录
        /// </summary>
        public static ReturnCode AddSaveTrace(string conStr, int stepID)
        {
            // The save literal written here is one of the markers that makes IsStepCanPickBack and
            // DoGetPickFromSteps refuse a pick-back.
            string sql2 = "update BPMInstProcSteps set SelAction='保存' where StepID = @StepID \r\n";
            //部分签约退款流程的参阅步骤保存后默认办结
            sql2 += "if (exists (select 1 from BPMInstProcSteps where StepID = @StepID and FinishAt is null and ProcessName in ('退认筹审批流程','退认购审批流程','退房申请审批流程','换房申请审批流程','更名审批流程','合同变更审批流程' ) and NodeName in ('参阅'))) " +
                          "\r\nbegin \r\n     update BPMInstProcSteps set FinishAt = getdate() where StepID = @StepID \r\n     insert into BPMInstRouting(TaskID,FromStepID,ToStepID) \r\n     select TaskID,-1,StepID from BPMInstProcSteps where StepID = @StepID \r\nend ";
            // When the conditional block runs, the step is finished now and receives an incoming
            // route with FromStepID -1, so routing queries see it as reached.
            ParameterList paras2 = new ParameterList();
            paras2.addParameter("@StepID", SqlDbType.Int, 0, stepID);
            SqlConnection conn = new SqlConnection(conStr);

            return DataSource.Execute(conn, sql2, paras2);
        }

        /// <summary>
        /// 待办任务查询
        /// </summary>
        public static DataTable QueryTask(string account, string bCode, string BPMState, int iTopCount)
        {
            // Returns the newest pending steps first, at most @TopCount of them. An empty State,
            // an empty Account or a BusinessCode of 0 disables that filter; the account is matched
            // against AgentAccount when an agent is set, otherwise against OwnerAccount.
            string sql = @"SELECT top (@TopCount) p.TaskID,p.StepID,t.ProcessName,t.OwnerAccount,t.AgentAccount, t.CreateAt,t.Description,p.NodeName,p.ReceiveAt,t.State FROM " + BPMDBSetting.DBNameSql + @"BPMInstProcSteps p WITH(NOLOCK) 
 INNER JOIN " + BPMDBSetting.DBNameSql + @"BPMInstTasks t  WITH(NOLOCK) 
 ON p.TaskID = t.TaskID 
 WHERE (t.State=@State OR  @State='') AND p.FinishAt IS NULL AND ( 
	(p.AgentAccount IS NULL AND p.OwnerAccount=@Account)  
	OR (p.AgentAccount IS NOT NULL AND p.AgentAccount=@Account) 
	OR @Account='' ) 
 AND ( 
	t.ProcessName = (select b.BPMName from WF_Business2BPM b  WITH(NOLOCK) where BusinessCode=@BusinessCode  ) 
	OR @BusinessCode=0 ) ORDER BY p.StepID DESC";
            ParameterList paras = new ParameterList();
            paras.addParameter("@Account", SqlDbType.VarChar, 50, account);
            paras.addParameter("@TopCount", SqlDbType.Int, 0, iTopCount);
            paras.addParameter("@BusinessCode", SqlDbType.Int, 0, bCode);
            paras.addParameter("@State", SqlDbType.VarChar, 20, BPMState);
            DataTable dt = new DataTable();

            DataSource.Query(sql, paras, dt);

            return dt;
        }

        /// <summary>
        /// Clears the "sysPickBackNew" Memo, but only if the step still carries it, so the step
        /// stops blocking later pick-back checks; the ReturnCode is not returned.
        /// </summary>
        public static void DoAfterRecedeBack(string conStr, int newStepID)
        {
            string sql = "update BPMInstProcSteps set Memo='' where Memo='sysPickBackNew' and StepID=@StepID";
            ParameterList paras = new ParameterList();
            paras.addParameter("@StepID", SqlDbType.Int, 0, newStepID);
            SqlConnection conn = new SqlConnection(conStr);

            DataSource.Execute(conn, sql, paras);
        }

        /// <summary>
        /// 删除步骤
        /// </summary>
        public static ReturnCode DeleteStep(string conStr, int fromStepID, int toStepID)
        {
            // Removes the target step row and the single route from fromStepID to it within one
            // batch transaction.
            string sql = "begin transaction delete BPMInstProcSteps where StepID=@toStepID  if @@Error<>0 begin rollback transaction  end " +
                "  delete BPMInstRouting where FromStepID=@fromStepID and ToStepID=@toStepID if @@Error<>0 begin rollback transaction  end  commit transaction ";

            ParameterList paras = new ParameterList();
            paras.addParameter("@fromStepID", SqlDbType.Int, 0, fromStepID);
            paras.addParameter("@toStepID", SqlDbType.Int, 0, toStepID);
            SqlConnection conn = new SqlConnection(conStr);

            return DataSource.Execute(conn, sql, paras);
        }

        /// <summary>
        /// 已完成，撤销到上一步骤
        /// </summary>
        /// <returns></returns>
        public static ReturnCode CancelApprovedTaskToPrevStep(int taskID, int stepID)
        {
            ParameterList paras = new ParameterList();
            paras.addParameter("@TaskID", SqlDbType.Int, 0, taskID);
            paras.addParameter("@StepID", SqlDbType.Int, 0, stepID);

            // Task and step ids go to the stored procedure, whose ReturnCode is passed straight
            // back.
            return DataSource.RunProc("BPM_CancelApprovedTaskToPrevStep", paras);
        }

        /// <summary>
        /// 处理中，撤销到上一步骤
        /// </summary>
        public static ReturnCode CancelRunningTaskToPrevStep(int taskID, int stepID)
        {
            ParameterList paras = new ParameterList();
            paras.addParameter("@TaskID", SqlDbType.Int, 0, taskID);
            paras.addParameter("@StepID", SqlDbType.Int, 0, stepID);

            // Same parameter shape as CancelApprovedTaskToPrevStep, for the stored procedure that
            // handles running tasks.
            return DataSource.RunProc("BPM_CancelRunningTaskToPrevStep", paras);
        }

        /// <summary>
        /// 删除任务
        /// </summary>
        public static ReturnCode DeleteTask(int taskID)
        {
            StringBuilder sql = new StringBuilder();

            // Soft delete: the task row stays, and its State becomes the padded "Deleted" value,
            // which GetTaskStateName still recognises because it trims first.
            sql.AppendLine(@"update " + BPMDBSetting.DBNameSql + @"BPMInstTasks set State = 'Deleted   ' where TaskID = @TaskID
");
            ParameterList paras = new ParameterList();
            paras.addParameter("@TaskID", SqlDbType.Int, 0, taskID);

            return DataSource.Execute(sql.ToString(), paras);
        }

        /// <summary>
        /// 查询任务
        /// </summary>
        public static DataTable FindTask(int taskID)
        {
            DataTable dt = new DataTable();

            // A non-positive id skips the query and returns an empty table with no columns.
            if (taskID > 0)
            {
                string sql = @"select t.*,pv.ParamValue as ProcessTag from " + BPMDBSetting.DBNameSql + @"BPMInstTasks t WITH(NOLOCK) 
                left join System_ParamValue pv  WITH(NOLOCK) on pv.ParamValueName = t.ProcessName and pv.ParamTypeID='100810'
                where TaskID = @TaskID";
                ParameterList paras = new ParameterList();
                paras.addParameter("@TaskID", SqlDbType.Int, 0, taskID);

                DataSource.Query(sql, paras, dt);
            }

            return dt;
        }

        /// <summary>
        /// 获取任务状态
        /// </summary>
        /// <param name="stateValue"></param>
        /// <returns></returns>
        public static string GetTaskStateName(string stateValue)
        {
            // Null gives an empty name, and so does any state not listed below.
            if (stateValue == null) return "";
            string varStateName = "";

            // Trimming lets padded stored values such as the one DeleteTask writes match the
            // cases.
            switch (stateValue.Trim())
            {
                case "Approved":
                    varStateName = "已批准";
                    break;
                case "Running":
                    varStateName = "处理中";
                    break;
                case "Rejected":
                    varStateName = "已拒绝";
                    break;
                case "Aborted":
                    varStateName = "已撤销";
                    break;
                case "Deleted":
                    varStateName = "已删除";
                    break;
            }

            return varStateName;
        }

        /// <summary>
        /// 获取任务紧急度
        /// </summary>
        /// <param name="UrgentLevel"></param>
        /// <returns></returns>
        public static string GetTaskUrgentLevelName(int UrgentLevel)
        {
            string varStateName = "";

            // Levels outside 0–2 give an empty name.
            switch (UrgentLevel)
            {
                case 0:
                    varStateName = "一般";
                    break;
                case 1:
                    varStateName = "紧急";
                    break;
                case 2:
                    varStateName = "加急";
                    break;
            }

            return varStateName;
        }

        /// <summary>
        /// 校验保存是否可以进行
        /// </summary>
        public static ReturnCode VerifySaveState(string stepIDStr)
        {
            // Code 100 means the save may go ahead, including for an existing unfinished step; -1
            // means the id is not positive, and -2 means the step is already finished or could not
            // be loaded.
            int stepID = PublicFuction.CNullToInt(stepIDStr);

            ReturnCode rc = new ReturnCode();
            rc.Code = 100;

            if (stepID > 0)
            {
                DataTable dt = FindStep(stepID);
                if (dt != null && dt.Rows.Count > 0)
                {
                    DateTime finishAt = PublicFuction.CNullToDate(dt.Rows[0]["FinishAt"]);
                    // A FinishAt that converts to DateTime.MinValue or MaxValue is treated as not
                    // finished.
                    if (finishAt != DateTime.MinValue && finishAt != DateTime.MaxValue)
                    {
                        string handlerDepName = PublicFuction.CNullToStr(dt.Rows[0]["HandlerUserName"]);

                        rc.Code = -2;
                        // The message names the handler from FindStep's user join and adds the raw
                        // account in brackets.
                        rc.Summary = "该步骤已经处理。处理时间：" + finishAt.ToDateTimeString() + "，处理人：" + handlerDepName + "(" + dt.Rows[0]["HandlerAccount"] + ")";
                    }
                }
                else
                {
                    rc.Code = -2;
                    rc.Summary = "获取步骤信息失败。stepid=" + stepID;
                }
            }
            else
            {
                rc.Code = -1;
                rc.Summary = "步骤编号有误。stepid=" + stepIDStr;
            }

            return rc;
        }

        /// <summary>
        /// 校验步骤是否允许退回
        /// </summary>
        public static ReturnCode VerifyRecedeBack(int stepID)
        {
            // Same checks and codes as VerifySaveState, taking the id as an int, so the -1 message
            // shows the number itself.
            ReturnCode rc = new ReturnCode();
            rc.Code = 100;

            if (stepID > 0)
            {
                DataTable dt = FindStep(stepID);
                if (dt != null && dt.Rows.Count > 0)
                {
                    DateTime finishAt = PublicFuction.CNullToDate(dt.Rows[0]["FinishAt"]);
                    if (finishAt != DateTime.MinValue && finishAt != DateTime.MaxValue)
                    {
                        string handlerDepName = PublicFuction.CNullToStr(dt.Rows[0]["HandlerUserName"]);

                        rc.Code = -2;
                        rc.Summary = "该步骤已经处理。处理时间：" + finishAt.ToDateTimeString() + "，处理人：" + handlerDepName + "(" + dt.Rows[0]["HandlerAccount"] + ")";
                    }
                }
                else
                {
                    rc.Code = -2;
                    rc.Summary = "获取步骤信息失败。stepid=" + stepID;
                }
            }
            else
            {
                rc.Code = -1;
                rc.Summary = "步骤编号有误。stepid=" + stepID;
            }

            return rc;
        }

        /// <summary>
        /// 记录错误信息
        /// </summary>
        public static void RecordErrorLog(long userId, int taskId, string processName, string errorInfo, string errorData)
        {
            // Writes one error row; the result of Execute is not returned to the caller.
            string sql = "insert into System_BPM_ErrorLog(UserID,TaskID,ProcessName,ErrorInfo,ErrorData)values(@UserID,@TaskID,@ProcessName,@ErrorInfo,@ErrorData)";
            ParameterList paras = new ParameterList();
            paras.addParameter("@UserID", SqlDbType.BigInt, 0, userId);
            paras.addParameter("@TaskID", SqlDbType.Int, 0, taskId);
            paras.addParameter("@ProcessName", SqlDbType.VarChar, 100, processName);
            paras.addParameter("@ErrorInfo", SqlDbType.NVarChar, 0, errorInfo);
            paras.addParameter("@ErrorData", SqlDbType.NVarChar, 0, errorData);
            DataSource.Execute(sql, paras);
        }

        /// <summary>
        /// 判断步骤关系
        /// </summary>

        public static bool IsNextStep(int taskid, int prev, int next)
        {
            // True only when a direct route from prev to next exists in that task; the ids are
            // ints, so they are concatenated as plain numbers.
            string sql = "SELECT * FROM " + BPMDBSetting.DBNameSql + @"BPMInstRouting  WITH(NOLOCK)  WHERE ToStepID=" + next + " AND FromStepID=" + prev + " AND TaskID=" + taskid;
            DataTable dt = new DataTable();

            DataSource.Query(sql, null, dt);

            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// 回退上一步
        /// </summary>
        public static ReturnCode RecedeToPrevStep(int tid)
        {
            ParameterList paras = new ParameterList();

            paras.addParameter("@TaskID", SqlDbType.Int, 0, tid);
            // The operator passed to the procedure is the current user from SystemUsers.UserID.
            paras.addParameter("@OpUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            ReturnCode rc = DataSource.RunProc("BPM_RecedeToPrevStep", paras);

            return rc;
        }

        /// <summary>
        /// 判断委托是否为退回类型 true为退回
        /// </summary>

        public static bool IsConsignReturn(int ConsignID)
        {
            // An unknown consign gives false, and so does a ReturnType other than exactly
            // "Return", including NULL, which converts to an empty string.
            string sql = "SELECT ReturnType FROM " + BPMDBSetting.DBNameSql + @"BPMInstConsign  WITH(NOLOCK) WHERE ConsignID=" + ConsignID;
            DataTable dt = new DataTable();

            DataSource.Query(sql, null, dt);

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString() == "Return";
            }
            else
                return false;

        }

        /// <summary>
        /// 判断是不是指派给我的未处理的任务
        /// </summary>
        public static int IsMyHandlingTask(int TaskID, string Account)
        {
            // Matches OwnerAccount only, unlike QueryTask, which also matches AgentAccount; with
            // several unfinished steps the first row returned is used, since there is no ORDER BY.
            string sql = "select StepID from " + BPMDBSetting.DBNameSql + "BPMInstProcSteps  WITH(NOLOCK) where TaskID=@TaskID and OwnerAccount =@Account and FinishAt is null";
            ParameterList paras = new ParameterList();
            paras.addParameter("@TaskID", SqlDbType.Int, 0, TaskID);
            paras.addParameter("@Account", SqlDbType.VarChar, 100, Account);
            DataTable dt = new DataTable();

            DataSource.Query(sql, paras, dt);

            if (dt != null && dt.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt(dt.Rows[0]["StepID"]);
            }
            else
            {
                // 0 means the account has no unfinished step in this task.
                return 0;
            }
        }
        #endregion
    }
}
