/*
 * Manages wake-up reminder rules in System_WakeSetup. Each rule ties a wake type to a role, stored
 * as text in Roles, with a time type and a number of lead days. Per-user lookups first look for
 * rules whose Roles matches one of the signed-in user's roles in System_RoleUser, taking the
 * highest ID. Where they have a fallback, they then use the newest rule of that wake type for any
 * role. The end-date queries turn the chosen rule into the end of this week, the end of this
 * month, or a day offset. Some writes use the inherited Parameters and submit; others build their
 * own SQL and ParameterList.
 */
using System;
using BelleRia.Base;
using System.Data;

namespace BelleRia.Ado
{
    /// <summary>
    /// 启动唤醒设置模块
    /// </summary>
    public class SystemWakeSetup : BusinessBase
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public SystemWakeSetup()
            : base("System_WakeSetup")
        {

        }

        /// <summary>
        /// Runs the HomePage_Overview procedure for the user ID held in the current session, so it
        /// must be called inside an ASP.NET request with session state.
        /// </summary>
        public DataTable DeskOverviewProc(string UserID)
        {
            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt(System.Web.HttpContext.Current.Session["UserID"]));

            DataTable dt = new DataTable();
            // Exceptions from the procedure are caught here, so the method always returns the
            // table, possibly with no rows.
            try
            {
                int flag = DataSource.RunProc("HomePage_Overview", param, dt).Code;
            }
            catch
            {
                
            }
            // The local parameter list is cleared after the call, and the table is returned either
            // way.
            param.clareParameters();
            return dt;

        }


        #endregion

        #region 查询




        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public DataTable search()
        {

            // Returns every rule; Where 1=1 applies no filter.
            string sql = "SELECT * From " + TableName + " WHERE 1=1 ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        public DataTable find(string wakeType)
        {

            string sql = "SELECT * From " + TableName + " WHERE 1=1 ";
            ParameterList param = new ParameterList();
            // A null wakeType returns every rule, while an empty string still filters and matches
            // rules whose wakeType is empty.
            if (wakeType != null)
            {
                sql += "  AND wakeType = @WakeType\n";
                param.addParameter("@WakeType", SqlDbType.VarChar, 50, wakeType);
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            return dt;
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <returns></returns>
        public DataTable query(string Condition)
        {
            // TimeTypeName maps null or 0 to 提前, 1 to 本周, 2 to 本月, and any other value back to 提前.
            // The wake type's display name comes from System_ParamValue rows with one fixed
            // ParamTypeID.
            string sql = "Select A.*,P.ParamValueName As WakeTypeName,\n"
                + "Case When IsNull(TimeType,0)=0 Then '提前'\n"
                + "When TimeType=1 Then '本周' \n"
                + "When TimeType=2 Then '本月' \n"
                + "Else '提前' End As TimeTypeName,\n"
                + " Case When R.RoleName Is Null Then A.RolesName \n"
                + "Else R.RoleName End As RoleName  From system_wakeSetup A\n"
                + "Left Join system_paramvalue P \n"
                + "On A.WakeType=P.ParamValueID And P.ParamTypeID=90100515\n"
                + "Left Join System_Roles R On A.Roles=Convert(varchar(20),R.RoleID) \n"
                + "Where 1=1 \n";
            // Condition is appended verbatim after Where 1=1 and before the ordering, so it must
            // be empty or text that continues the Where clause, such as a clause starting with
            // And.
            if (Condition != null && !Condition.Equals(""))
            {
                sql += Condition;
            }
            sql += " Order By A.ID Desc \n";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据wakeType查询启动唤醒用户
        /// </summary>
        /// <returns></returns>
        public DataTable findUser(string wakeType)
        {

            string sql = " select c.userid,c.userName from system_users c \n WHERE 1=1 ";
            ParameterList param = new ParameterList();
            if (wakeType != null)
            {
                // Selects users by role membership, meaning anyone in a role named on a rule of
                // this wake type; a null wakeType returns all users.
                sql += " AND C.UserID IN( \n"
                 + " Select UserID From system_roleuser Where RoleID IN( Select Roles From system_wakeSetup Where wakeType =@WakeType)  \n"
                 + ") \n";
                param.addParameter("@WakeType", SqlDbType.VarChar, 50, wakeType);
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            return dt;
        }

        /// <summary>
        /// 查询count
        /// </summary>
        /// <returns></returns>
        public string count(string wakeType)
        {

            // An aggregate without Group By always returns one row, so Rows[0] below exists; the
            // count is returned as a string.
            string sql = "SELECT count=ISNULL(count(*),0) From " + TableName + " WHERE 1=1 ";
            ParameterList param = new ParameterList();
            if (wakeType != null)
            {
                sql += "  AND wakeType = @WakeType\n";
                param.addParameter("@WakeType", SqlDbType.VarChar, 50, wakeType);
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            return dt.Rows[0]["count"].ToString();
        }


        /// <summary>
        /// 获取启动唤醒参数
        /// </summary>
        /// <returns></returns>
        public ReturnCode GetWakeSetting(int WakeType, out int TimeType, out int BeForeDays)
        {
            // The first branch runs only when at least one rule of this type matches one of the
            // user's roles; otherwise the newest rule of the type for any role is used.
            string sql = ""
                + "if exists( Select W.BeForeDays , W.TimeType From System_WakeSetup W \n"
                + "Inner Join System_RoleUser R On cast (R.RoleID as varchar(50))=W.Roles and R.UserID=@UserID  \n"
                + "Where W.WakeType=@WakeType) \n"
                + " begin \n"
                + "     Select W.BeForeDays , W.TimeType From System_WakeSetup W \n"
                + "     Inner Join System_RoleUser R On cast (R.RoleID as varchar(50))=W.Roles and R.UserID=@UserID  \n"
                + "     Where W.WakeType=@WakeType Order By W.ID Desc  \n"
                + " end \n"
                + " else \n"
                + " begin \n"
                + "     Select W.BeForeDays ,W.TimeType \n"
                + "     From System_WakeSetup W \n"
                + "     Where W.WakeType=@WakeType  Order By W.ID Desc  \n"
                + " end \n";

            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            // WakeType is bound as BigInt here, while the other methods bind it as VarChar.
            param.addParameter("@WakeType", SqlDbType.BigInt, 0, WakeType);

            DataTable dt = new DataTable();
            ReturnCode val = DataSource.Query(sql, param, dt);
            // Both outputs are set to 0 first, so with no matching rule they come back as 0 and
            // the caller still gets the Query ReturnCode.
            TimeType = 0;
            BeForeDays = 0;
            if (dt.Rows.Count > 0)
            {
                DataRow drd = dt.Rows[0];
                // Only the first row is read, which is the highest ID in whichever branch ran.
                TimeType = PublicFuction.CNullToInt(drd["TimeType"]);
                BeForeDays = PublicFuction.CNullToInt(drd["BeForeDays"]);
            }
            return val;
        }


        #endregion

        #region 增删改操作

        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public int add(string wakeType, string roleIDs, string rolesName, string TimeType, string beforeDays)
        {
            // Role IDs and names are paired by position, so rolesName must hold at least as many
            // comma-separated entries as roleIDs.
            string[] roles = roleIDs.Split(',');
            string[] rolenames = rolesName.Split(',');

            // Lead days are kept only when TimeType is "0" and a value was given; otherwise they
            // become "0". For example, TimeType "1" with "3" stores "0", and TimeType "0" with "5"
            // stores "5".
            beforeDays = !((TimeType == "0") && (!beforeDays.Equals(""))) ? "0" : beforeDays;

            ParameterList param = new ParameterList();
            param.addParameter("@WakeType", SqlDbType.VarChar, 50, wakeType);
            param.addParameter("@TimeType", SqlDbType.VarChar, 50, TimeType);
            param.addParameter("@BeforeDays", SqlDbType.VarChar, 50, beforeDays);

            string sqlAdd = string.Empty;
            for (int i = 0; i < roles.Length; i++)
            {
                // Each role gets its own numbered parameters (@Role0, @RoleName0, and so on), so
                // all the upserts share one batch and one ParameterList.
                param.addParameter("@Role" + i, SqlDbType.VarChar, 50, roles[i]);
                param.addParameter("@RoleName" + i, SqlDbType.NVarChar, 200, rolenames[i]);
                // For each role, an existing rule for this wake type and role gets the new time
                // type and lead days and keeps its stored RolesName; otherwise a new rule is
                // inserted.
                sqlAdd += ""
                    + "if(Exists(Select * From System_WakeSetup Where WakeType=@WakeType And Roles=@Role" + i + " ))\n"
                    + "Begin \n"
                    + "  Update System_WakeSetup Set beforeDays=@BeforeDays,TimeType=@TimeType  Where WakeType=@WakeType And Roles=@Role" + i + " \n"
                    + "End \n"
                    + "Else \n"
                    + "Begin\n"
                    + "  Insert Into System_WakeSetup (WakeType,Roles,RolesName,TimeType,BeforeDays)Values(@WakeType,@Role" + i + ",@RoleName" + i + ",@TimeType,@BeforeDays) \n"
                    + "End \n";
            }
            if (!sqlAdd.Equals(string.Empty))
            {
                return DataSource.Execute(sqlAdd, param).Code;
            }
            // -100 is returned only when no upsert statement was built.
            return -100;

        }

        /// <summary>
        /// Inserts one rule through the inherited Parameters and submit; no TimeType is written
        /// here.
        /// </summary>
        public int add(string wakeType, string roles, string rolesName, string beforeDays)
        {
            Parameters.addParameter("@wakeType", wakeType);
            Parameters.addParameter("@roles", roles);
            Parameters.addParameter("@rolesName", rolesName);
            // A null beforeDays leaves the column out of the insert, and an empty string is stored
            // as "0".
            if (beforeDays != null)
            {
                beforeDays = beforeDays.Equals("") ? "0" : beforeDays;
                Parameters.addParameter("@beforeDays", beforeDays);
            }

            return submit(OperatorType.Add);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delete(string Id)
        {
            // The ID is converted to a number before it is placed in the condition.
            Parameters.addConditions("AND", "ID=" + PublicFuction.CNullToInt64(Id));

            return submit(OperatorType.Delete);
        }

        /// <summary>
        /// 删除[多行]
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delall(string Id)
        {
            // Each comma-separated ID is converted through PublicFuction.CNullToInt64 and
            // rejoined, so "3,7" gives the condition ID IN(3,7).
            string ids = string.Join(",", Array.ConvertAll((Id ?? "").Split(','), s => PublicFuction.CNullToInt64(s).ToString()));
            Parameters.addConditions("AND", "ID IN(" + ids + ")");
            return submit(OperatorType.Delete, LoggerType.More);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <returns></returns>
        public int update(string roles, string rolesName, string beforeDays, string id)
        {
            // A null beforeDays leaves that column unchanged, and an empty string stores "0"; the
            // row is chosen by the converted id below.
            Parameters.addParameter("@roles", roles);
            Parameters.addParameter("@rolesName", rolesName);
            if (beforeDays != null)
            {
                beforeDays = beforeDays.Equals("") ? "0" : beforeDays;
                Parameters.addParameter("@beforeDays", beforeDays);
            }
            Parameters.addConditions("AND", "ID=" + PublicFuction.CNullToInt64(id));

            return submit(OperatorType.Update);
        }

        /// <summary>
        /// 是否需要在启动APP时自动调用发布关闭数据状态WakeType=56
        /// </summary>
        /// <returns></returns>
        public string IsFireAppWake()
        {
            // Only rules attached to one of the signed-in user's roles count here; there is no
            // fallback to rules for other roles.
            string sql = @"SELECT 1 FROM System_WakeSetup W
			                Inner Join System_RoleUser R On cast (R.RoleID as varchar(50))=W.Roles and R.UserID=@UserID
			                Where W.WakeType='56'";
            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.VarChar, 20, SystemUsers.UserID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            string r = "0";
            if (dt.Rows.Count > 0)
            {
                r = "1";
            }
            return r;
        }

        /// <summary>
        /// 获取截至日期
        /// </summary>
        /// <param name="wakeType"></param>
        /// <returns></returns>
        public string GetWakeEndDate(string wakeType)
        {
            // @BeForeDays starts at -1 because a Select that finds no row leaves its variables
            // unchanged. The fallback to the newest rule for any role runs when no own-role rule
            // was found or that rule's BeForeDays is null.
            string sql = @"Declare @BeForeDays int ,
		                        @TimeType bigint
                        Select @BeForeDays=-1,@TimeType=-1
                        Select top 1
	                         @BeForeDays=W.BeForeDays ,
	                         @TimeType=W.TimeType 
	                        From System_WakeSetup W 
	                        Inner Join System_RoleUser R On cast (R.RoleID as varchar(50))=W.Roles and R.UserID=@UserID 
	                        Where W.WakeType=@WakeType
	                        Order By W.ID Desc 

                        IF(IsNull(@BeForeDays,-1)=-1)
                        Begin
	                        Select top 1 
	                        @BeForeDays=W.BeForeDays ,
	                        @TimeType=W.TimeType 
	                        From 
	                        System_WakeSetup W
	                        Where W.WakeType=@WakeType 
	                        Order By W.ID Desc
                        End

                        IF @TimeType='1'
                        BEGIN
	                        SELECT CONVERT(nvarchar(10), DATEADD(wk, DATEDIFF(wk,0,DATEADD(dd, -1, getdate()) ), 6),121) EndDate
                        END

                        IF @TimeType='2'
                        BEGIN
	                        SELECT  CONVERT(nvarchar(10),dateadd(dd,-day(dateadd(m,1,getdate())),dateadd(m,1,getdate())),121) EndDate
                        END

                        IF @TimeType='0'
                        BEGIN
	                        SELECT CONVERT(nvarchar(10), DATEADD(day,@BeForeDays,GETDATE()),121) EndDate
                        END                        
                        ";
            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.VarChar, 20, SystemUsers.UserID);
            param.addParameter("@WakeType", SqlDbType.VarChar, 50, wakeType);
            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            string r = "";
            // The SQL returns one EndDate row in yyyy-mm-dd form. TimeType 1 gives the Sunday that
            // ends the Monday-to-Sunday week containing today; the one-day shift lets a Sunday
            // count as the end of its own week. TimeType 2 gives this month's last day, found as
            // next month's same date minus that date's day number. TimeType 0 gives today plus
            // BeForeDays. With no rule, or any other TimeType, no row comes back and the result is
            // an empty string.
            if (dt.Rows.Count > 0)
            {
                r = dt.Rows[0]["EndDate"].ToString();
            }
            return r;
        }

        /// <summary>
        /// 获取截至日期(传输人才进销存需求)
        /// </summary>
        /// <param name="wakeType"></param>
        /// <returns></returns>
        public string GetContractWakeEndDate(string wakeType, string TypeID)
        {
            // Uses the same rule lookup as GetWakeEndDate, but counts the dates from @EndDate,
            // which starts as today's date in yyyy-mm-dd form.
            string sql = @"Declare @BeForeDays int ,
		                        @TimeType bigint,
                                @EndDate varchar(20)
                        Select @BeForeDays=-1,@TimeType=-1,@EndDate=Convert(varchar(20),getdate(),23)
                        Select top 1
	                         @BeForeDays=W.BeForeDays ,
	                         @TimeType=W.TimeType 
	                        From System_WakeSetup W 
	                        Inner Join System_RoleUser R On cast (R.RoleID as varchar(50))=W.Roles and R.UserID=@UserID 
	                        Where W.WakeType=@WakeType
	                        Order By W.ID Desc 

                        IF(IsNull(@BeForeDays,-1)=-1)
                        Begin
	                        Select top 1 
	                        @BeForeDays=W.BeForeDays ,
	                        @TimeType=W.TimeType 
	                        From 
	                        System_WakeSetup W
	                        Where W.WakeType=@WakeType 
	                        Order By W.ID Desc
                        End ";

            // TypeID "1" moves the base date to the first day of the current month; for example,
            // TimeType 0 with 10 lead days then gives the 11th of this month instead of ten days
            // from today.
            if (TypeID == "1")
            {
                sql += " Select @EndDate=convert(varchar(10),Year(getdate()))+'-'+convert(varchar(10),Month(getdate()))+'-01'";
            }
            // These are the same three TimeType branches as GetWakeEndDate, applied to @EndDate.
            // The month-end branch gives this month's last day with either base, since both lie in
            // the current month.
            sql += @" IF @TimeType='1'
                        BEGIN
	                        SELECT CONVERT(nvarchar(10), DATEADD(wk, DATEDIFF(wk,0,DATEADD(dd, -1, @EndDate) ), 6),121) EndDate
                        END

                        IF @TimeType='2'
                        BEGIN
	                        SELECT  CONVERT(nvarchar(10),dateadd(dd,-day(dateadd(m,1,@EndDate)),dateadd(m,1,@EndDate)),121) EndDate
                        END

                        IF @TimeType='0'
                        BEGIN
	                        SELECT CONVERT(nvarchar(10), DATEADD(day,@BeForeDays,@EndDate),121) EndDate
                        END                        
                        ";
            ParameterList param = new ParameterList();
            param.addParameter("@UserID", SqlDbType.VarChar, 20, SystemUsers.UserID);
            param.addParameter("@WakeType", SqlDbType.VarChar, 50, wakeType);
            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            string r = "";
            // An empty string means no rule matched or the rule's TimeType has no branch.
            if (dt.Rows.Count > 0)
            {
                r = dt.Rows[0]["EndDate"].ToString();
            }
            return r;
        }

        #endregion

    }
}
