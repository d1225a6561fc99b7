/*
 * Reads and writes role records in System_Roles and its linked tables on top of BusinessBase.
 * Queries build SQL text, fill a new DataTable through DataSource.Query and return it. The add and
 * update overloads stage values into the inherited Parameters list and then call submit with an
 * operator type. New role IDs come from getMaxBusinessId plus one, which both add and Copy use.
 * Copy and delete each send a multi-statement T-SQL batch in one Execute call. The two DataSync
 * methods apply a change to the current database and then repeat it on each other configured
 * database when the UsingDBAccess setting is "1".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;  
using BelleRia.Base;


namespace BelleRia.Ado 
{
	/// <summary>
	/// Role data access object; the add and update overloads share the base Parameters list, which
	/// they fill before each submit.
	/// </summary>
	public class SystemRoles : BusinessBase
	{	
		/// <summary>
		/// Binds the base business object to the System_Roles table name.
		/// </summary>
		public SystemRoles( ) : base("System_Roles")
		{}
		
		/// <summary>
		/// Runs a QUERY submit using whatever Parameters currently hold and returns submit's
		/// integer result.
		/// </summary>
		public override int findAll()
		{
			return this.submit(OperatorType.QUERY);	
		}		

		/// <summary>
		/// Condition is appended verbatim after "Where 1=1", so it must begin with a connector such
		/// as " and A.Status='1'"; null means no filter. Rows come back ordered by OrderID, and no
		/// SQL parameters are bound.
		/// </summary>
		public DataTable query(string Condition)
		{
			string sql = @" Select A.* From System_Roles A Where 1=1 ";			
			if(Condition != null) sql+= Condition;			
			sql +=" Order By A.OrderID ";            
			
            DataTable dt = new DataTable();
			DataSource.Query(sql, null, dt);
			return dt;
		}

        /// <summary>
        /// Returns roles with department name, home page name, creator and modifier user names, a
        /// comma-joined post list and a HouseRight label. DepartmentRoleName is the role name alone
        /// when the department name is null or empty. Otherwise, for example, department "Sales"
        /// and role "Admin" give "Sales-Admin", unless CompanyID is 2, which gives "Admin".
        /// Condition follows the same "Where 1=1" convention as query.
        /// </summary>
        public DataTable query2(string Condition)
        {
            string sql = " select A.*,U.UserName,V.UserName as ModifiedUserName,B.DepartmentName,case isnull(B.DepartmentName,'') when '' then A.RoleName else \n";
            // A SystemCompany is created here only to read its CompanyID, and this decides which
            // DepartmentRoleName branch is emitted.
            if (new SystemCompany().CompanyID == 2)
            {
                sql += " A.RoleName end as DepartmentRoleName, \n";
            }
            else
            {
                sql += " (B.DepartmentName + '-' + A.RoleName ) end as DepartmentRoleName, \n";
            }

            // Strips the trailing comma that the FOR XML concatenation leaves, so "A,B," becomes
            // "A,B". Null or empty values skip the LEFT call, which would otherwise get a length
            // of -1.
            sql += " CASE WHEN ISNULL(K.PostName,'')='' THEN K.PostName ELSE Left(K.PostName,Len(K.PostName)-1) END AS PostName, \n";
            // HouseRight values 1 to 4 map to fixed display labels; any other value, including
            // null, gives an empty string.
            sql += " P.ParamValueName HomePageName,CASE WHEN ISNULL(A.HouseRight,'')='1' THEN '全部' \n";
            sql += " WHEN ISNULL(A.HouseRight,'')='2' THEN '所在分子公司' \n";
            sql += " WHEN ISNULL(A.HouseRight,'')='3' THEN '所在项目' \n";
            sql += " WHEN ISNULL(A.HouseRight,'')='4' THEN '自定义' \n";
            sql += " ELSE '' END AS HouseRightName \n";
            sql += "from System_Roles A \n";
            sql += "left join System_Department B  WITH (NOLOCK) on A.DepartmentID = B.DepartmentID \n";
            // The home page name is the System_ParamValue row of type 100 whose ParamValueID
            // equals A.HomePage.
            sql += "left join System_ParamValue P  WITH (NOLOCK) on P.ParamTypeID='100' And ParamValueID=A.HomePage \n";//显示首页
            sql += "left join System_Users U WITH (NOLOCK) on A.CreateUserID=U.UserID \n";
            sql += "left join System_Users V WITH (NOLOCK) on A.ModifiedUserID=V.UserID \n";
            // Derived table K holds one row per role with that role's post names (parameter type
            // 30), each followed by a comma, ordered by OrderId then ParamValue and concatenated
            // with FOR XML PATH('').
            sql += "LEFT JOIN ( \n";
            sql += "    SELECT (SELECT B.ParamValueName +','  \n";
            sql += "            FROM System_RolesPost T \n";
            sql += "            Left Join dbo.System_ParamValue B WITH (NOLOCK) ON T.PostID = B.ParamValue AND B.ParamTypeID='30' \n";
            sql += "            WHERE T.RoleID=A.RoleID\t \n";
            sql += "            Order By B.OrderId,B.ParamValue  \n";
            sql += "            FOR XML PATH('')) AS PostName,A.RoleID FROM dbo.System_Roles A WITH (NOLOCK) \n";
            sql += "   )K ON A.RoleID = K.RoleID \n";
            sql += "Where 1=1 ";
            if (Condition != null)
                sql += Condition;
            sql += " order by A.OrderID ";


            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

		/// <summary>
		/// DepartmentID is bound as a VarChar(50) parameter. An empty string skips the department
		/// filter, and a null DepartmentID throws on Equals. Condition is appended raw after the
		/// department filter.
		/// </summary>
		public DataTable query(string Condition, string DepartmentID)
		{
			string sql = " Select A.*,B.DepartmentName From System_Roles A left join System_Department B on A.DepartmentID = B.DepartmentID Where 1=1 ";            
			ParameterList theQueryParameters = new ParameterList();

            if (!DepartmentID.Equals(string.Empty))
            {
                sql = sql + " and A.DepartmentID = @DepartmentID ";
                theQueryParameters.addParameter("@DepartmentID", SqlDbType.VarChar, 50, DepartmentID);
            }

            if (Condition != null)
                sql += Condition;
            sql += " order by A.OrderID";            
            
            DataTable dt = new DataTable();
			DataSource.Query(sql, theQueryParameters, dt);
			return dt;
		}

        /// <summary>
        /// ISNULL turns an empty table into 0, so the first role created gets RoleID 1. The base
        /// implementation is used only when the query yields no row.
        /// </summary>
        public override long getMaxBusinessId()
        {
            string SqlStr = " SELECT ISNULL(MAX(roleId),0) AS MaxID FROM " + TableName;
            DataTable dt = new DataTable();
            DataSource.Query(SqlStr, null, dt);
            if (dt !=null && dt.Rows.Count>0)
            {
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
            }

            return base.getMaxBusinessId();
        }

        /// <summary>
        /// Id is the row's ID column, not RoleID. All the SQL runs as one batch. It finds a free
        /// copy name, inserts the new role with a RoleID computed in C# before the batch, then
        /// copies the menu rights. Execute's ReturnCode is returned. Any exception gives Code -100
        /// with the exception message as Summary.
        /// </summary>
        public  ReturnCode Copy(long Id)
        {           
            ReturnCode theReturnCode = new ReturnCode();
            try
            {
                // The copy name is the source name plus a fixed suffix. @i starts at 1, which adds
                // no number. While another row already has the candidate name, @i rises, so the
                // second copy of "Admin" gets the suffix followed by "2", then "3", and so on.
                string SqlStr = " --判断角色名称是否已经存在 \n"
                                    + "Declare @i int,@RoleName varchar(500),@RoleID int,@RoleIDNew int \n"
                                    + "select @i = 1,@RoleName=RoleName+'-复制',@RoleID=RoleID from System_Roles where ID=" + Id + " \n"
                                    + "select @RoleIDNew = " + (this.getMaxBusinessId() + 1) + " \n"
                                    + "While Exists( \n"
                                    + "\tSelect 1 From System_Roles Where RoleName=@RoleName+case when isnull(@i,0)<=1 then '' else convert(varchar,@i) end And ID<>" + Id + " \n"
                                    + ") \n"
                                    + "Begin \n"
                                    + "\tSelect @i=IsNull(@i,0)+1 \n"
                                    + "End \n"
                                    + "Select @RoleName=@RoleName+case when isnull(@i,0)<=1 then '' else convert(varchar,@i) end \n";
                // Only the listed columns are copied. Both CreateDate and ModifiedDate are set to
                // the server's current time.
                SqlStr += "Insert Into System_Roles(RoleID,RoleName,Description,CreateDate,ModifiedDate,Status,HomePage,DepartmentID,ShowMode,OrderID) \n"
                                 +" Select @RoleIDNew,@RoleName,Description,GetDate(),GetDate(),Status,HomePage,DepartmentID,ShowMode,OrderID \n"
                                 +" From System_Roles Where ID = " + Id + " \n";
                // Rights are read by the source @RoleID and written under @RoleIDNew, so the copy
                // starts with the same MenuRight and ViewRight values.
                SqlStr += "Insert Into System_RoleRight(RoleID,MenuID,MenuRight,ViewRight) \n"
                                 +" Select @RoleIDNew,MenuID,MenuRight,ViewRight \n"
                                 +" From System_RoleRight Where RoleID = @RoleID \n";
                return DataSource.Execute(SqlStr, null);
            }
            catch (Exception exp)
            {                
                theReturnCode.Code = -100;
                theReturnCode.Summary = exp.Message;
                return theReturnCode;
            }
        }

		/// <summary>
		/// Takes the next RoleID as max plus one. createDate is text built from the short date and
		/// long time in the current culture's format. submit performs the INSERT with the staged
		/// Parameters.
		/// </summary>
		public int add(string roleName, string description, string status)
		{	
			long nextID = this.getMaxBusinessId( ) + 1 ;
			Parameters.addParameter("@roleId", Convert.ToString(nextID));
			Parameters.addParameter("@roleName", roleName);
			Parameters.addParameter("@description", description);
			Parameters.addParameter("@status", status);
			Parameters.addParameter("@createDate", PublicFuction.CNullToStr(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString()));			
			return this.submit(OperatorType.INSERT);
		}

		/// <summary>
		/// Same as the three-argument add, with the home page value added to the insert.
		/// </summary>
		public int add(string roleName, string description, string status,string homePage)
		{	
			long nextID = this.getMaxBusinessId( ) + 1 ;
			Parameters.addParameter("@roleId", Convert.ToString(nextID));
			Parameters.addParameter("@roleName", roleName);
			Parameters.addParameter("@description", description);
			Parameters.addParameter("@status", status);
			Parameters.addParameter("@homePage", homePage);
			Parameters.addParameter("@createDate", PublicFuction.CNullToStr(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString()));			
			return this.submit(OperatorType.INSERT);
		}

        /// <summary>
        /// Fullest insert form: it also sets department, HouseRight and CreateUserID from the
        /// current user, and it logs through LoggerType.SystemRole.
        /// </summary>
        public int add(string roleName, string description, string status, string homePage, string departmentID,string OrderID,string HouseRight)
        {
            long nextID = this.getMaxBusinessId() + 1;
             Parameters.addParameter("@roleId", Convert.ToString(nextID));
            Parameters.addParameter("@roleName", roleName);
            Parameters.addParameter("@description", description);
            Parameters.addParameter("@status", status);
            Parameters.addParameter("@departmentID", departmentID);
            Parameters.addParameter("@homePage", homePage);
            Parameters.addParameter("@createDate", PublicFuction.CNullToStr(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString()));
            // An empty OrderID adds no @OrderID parameter at all, so the insert leaves that column
            // to the database.
            if (OrderID != "")
                Parameters.addParameter("@OrderID", OrderID);
            Parameters.addParameter("@HouseRight", HouseRight);
            Parameters.addParameter("@CreateUserID", SystemUsers.UserID.ToString());
            return this.submit(OperatorType.INSERT, LoggerType.SystemRole);
        }

		public int delete(long Id)
		{
			try
			{
				ParameterList theQueryParameters = new ParameterList();
				string sql = " declare @RoleId int \n"
							+" select @RoleId = RoleId from System_Roles where Id = @DelID \n"
							+" delete from System_RoleDesk where RoleID = @RoleId \n"
							+" delete from System_RoleSpecialValue where RoleID = @RoleId \n"
							+" delete from System_RoleChargeItem where RoleID = @RoleId \n"
							+" delete from System_UserRoleRight where RoleID = @RoleId \n"
							+" delete from System_Roles where Id =@DelID \n";

				theQueryParameters.addParameter("@DelID", SqlDbType.BigInt, 0,Id);
				return DataSource.Execute(sql, theQueryParameters).Code;
			}
			catch
			{
				return -100;
			}
		}

		/// <summary>
		/// Stamps only the modification date and user. Any field changes must already be staged in
		/// Parameters before this call, because submit sends everything the list holds.
		/// </summary>
		public int update(long id)
		{
			Parameters.addParameter("@modifiedDate", PublicFuction.CNullToStr(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString()));			
			Parameters.addParameter("@modifiedUserID", SystemUsers.UserID.ToString());
			
			// The key condition is built by concatenating the numeric id, for example "ID=15".
			Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
			
			return this.submit(OperatorType.UPDATE, LoggerType.SystemRole);
		}

		/// <summary>
		/// Updates name, description and status plus the modification stamp for the row with this
		/// ID.
		/// </summary>
		public int update(string roleName, string description, string status, long id)
		{	
			Parameters.addParameter("@roleName", roleName);
			Parameters.addParameter("@description", description);
			Parameters.addParameter("@status", status);
			Parameters.addParameter("@modifiedDate", PublicFuction.CNullToStr(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString()));
			Parameters.addParameter("@modifiedUserID", SystemUsers.UserID.ToString());
			
			Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
			
			return this.submit(OperatorType.UPDATE, LoggerType.SystemRole);
		}

		/// <summary>
		/// Same as the previous update, with the home page value added.
		/// </summary>
		public int update(string roleName, string description, string status, string homePage, long id)
		{	
			Parameters.addParameter("@roleName", roleName);
			Parameters.addParameter("@description", description);
			Parameters.addParameter("@status", status);
			Parameters.addParameter("@homePage", homePage);
			Parameters.addParameter("@modifiedDate", PublicFuction.CNullToStr(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString()));
			Parameters.addParameter("@modifiedUserID", SystemUsers.UserID.ToString());
			
			Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
			
			return this.submit(OperatorType.UPDATE, LoggerType.SystemRole);
		}

		/// <summary>
		/// Each Hashtable key is used as a parameter name and its value is passed through
		/// CStrToSqlStr. Hashtable order is not defined, and a null value throws on ToString.
		/// </summary>
		public int update(System.Collections.Hashtable ht, long id)
		{
            System.Collections.IDictionaryEnumerator et = ht.GetEnumerator();
			
			while(et.MoveNext())
			{
				Parameters.addParameter(et.Key.ToString(), PublicFuction.CStrToSqlStr(et.Value.ToString()));
			}
			
			Parameters.addParameter("@modifiedDate", PublicFuction.CNullToStr(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString()));
			Parameters.addParameter("@modifiedUserID", SystemUsers.UserID.ToString());
			
			Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
			
			return this.submit(OperatorType.UPDATE, LoggerType.SystemRole);
		}

        /// <summary>
        /// Fullest update form. Unlike add, an empty OrderID here is sent as an explicit null, so
        /// saving with a blank order clears the stored value.
        /// </summary>
        public int update(string roleName, string description, string status, string homePage, string departmentID, string OrderID, long id, string HouseRight)
        {
            Parameters.addParameter("@roleName", roleName);
            Parameters.addParameter("@description", description);
            Parameters.addParameter("@status", status);
            Parameters.addParameter("@departmentID", departmentID);
            Parameters.addParameter("@homePage", homePage);
            Parameters.addParameter("@modifiedDate", PublicFuction.CNullToStr(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString()));
            Parameters.addParameter("@modifiedUserID", SystemUsers.UserID.ToString());
            if (OrderID != "")
                Parameters.addParameter("@OrderID", OrderID);
            else
                Parameters.addParameter("@OrderID", (string)null);
            Parameters.addParameter("@HouseRight", HouseRight);


            Parameters.addConditions("AND", "ID=" + Convert.ToString(id));

            return this.submit(OperatorType.UPDATE, LoggerType.SystemRole);
        }

        /// <summary>
        ///  联会部门特殊权限判断（例如GCGZ）
        /// </summary>
        /// <param name="typeid"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public DataTable GetSpecialRole(string typeid, long userid)
        {
            
            // b.UserID in the WHERE clause drops the rows that the LEFT JOIN left unmatched, so
            // only roles held by the user contribute TypeValue rows. A user with several such
            // roles can get several rows.
            string sql = @"
SELECT  TypeValue
FROM    dbo.System_RoleSpecialValue a
        LEFT JOIN System_RoleUser b ON a.RoleID = b.RoleID
WHERE   b.UserID = @userid
        AND TypeID = @typeid";
            ParameterList theQueryParameters = new ParameterList();

            theQueryParameters.addParameter("@userid", SqlDbType.BigInt, 0, userid);
            theQueryParameters.addParameter("@typeid", SqlDbType.VarChar, 0, typeid);       
            
            DataTable dt = new DataTable();

            DataSource.Query(sql.ToString(), theQueryParameters, dt);
            return dt;
        }

        /// <summary>
        /// 局部作业-巡检报事-指派工作人员-查看积分记录
        /// </summary>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public bool SpecialRole(string typeid) 
        {
            DataTable dt= GetSpecialRole(typeid,SystemUsers.UserID);
            bool result = false;
            foreach (DataRow dr in dt.Rows)
            {
                if (dr[0].ToString() == "1")
                {
                    result = true;
                    break;
                }
            }
            return result;
            
        }

        #region 角色岗位管理
        /// <summary>
        /// 查询角色岗位
        /// </summary>
        /// <param name="RoleID"></param>
        /// <returns></returns>
        public string queryPost(string RoleID)
        {
            // The inner concatenation uses @RoleID, not A.RoleID, so every role row yields the
            // same list and only the first row is read. An empty System_Roles table gives no rows
            // and no names.
            string strSql = @"SELECT LEFT(B.PostName,LEN(B.PostName)-1) AS PostName FROM (SELECT (SELECT B.ParamValueName +','  
            FROM System_RolesPost T 
            Left Join dbo.System_ParamValue B ON T.PostID = B.ParamValue AND B.ParamTypeID='30' 
            WHERE T.RoleID=@RoleID 
            Order By B.OrderId,B.ParamValue  
            FOR XML PATH('')) AS PostName,A.RoleID FROM dbo.System_Roles A) B 
";
            ParameterList theQueryParameters = new ParameterList();
            theQueryParameters.addParameter("@RoleID", SqlDbType.VarChar, 50, PublicFuction.CNullToStr(RoleID));
            DataTable dt = new DataTable();
            DataSource.Query(strSql, theQueryParameters, dt);
            string strPost = "";
            if (dt.Rows.Count > 0)
            {
                strPost = dt.Rows[0]["PostName"].ToString();
            }

            // This query has no FROM, so it always returns exactly one row. A role with no posts
            // yields a null PostID, which ToString turns into an empty string.
            strSql = @"SELECT LEFT(B.PostID,LEN(B.PostID)-1) AS PostID FROM (SELECT(SELECT T.PostID +','  
            FROM System_RolesPost T 
            WHERE T.RoleID=@RoleID 
            FOR XML PATH('')) AS PostID ) B 
";
            DataSource.Query(strSql, theQueryParameters.Copy(), dt = new DataTable());
            // The separator is always added, so a role without posts returns just "&".
            strPost += "&";
            if (dt.Rows.Count > 0)
            {
                strPost += dt.Rows[0]["PostID"].ToString();
            }
            return strPost;
        }
        #endregion
        #region 同步设置角色岗位信息
        /// <summary>
        /// 同步修改角色岗位信息
        /// </summary>
        /// <param name="RoleID"></param>
        /// <param name="PostID"></param>
        /// <returns></returns>
        public int DataSyncRolesPostSetting(string RoleID, string PostID)
        {
            ReturnCode Result = new ReturnCode();
            int iResult = 0;
            //修改本公司数据
            string StrSql = "";
            StrSql = @"DELETE FROM System_RolesPost WHERE RoleID=@RoleID
";
            ParameterList theQueryParameters = new ParameterList();
            theQueryParameters.addParameter("@RoleID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(RoleID));
            // With an empty PostID only the DELETE runs, which clears all posts for the role.
            if (PostID.Length > 0)
            {
                StrSql += @"INSERT INTO System_RolesPost(RoleID,PostID,CreateUserID)
                            SELECT @RoleID,A.F1,@UserID FROM (SELECT F1 FROM dbo.f_splitstr(@PostID,',')) A";
                theQueryParameters.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                theQueryParameters.addParameter("@PostID", SqlDbType.VarChar, -1, PostID);
            }

            Result = DataSource.Execute(StrSql, theQueryParameters);
            if (Result.Code > 0)
            {
                iResult += Result.Code;
            }

            // The remote pass runs only when the UsingDBAccess app setting is exactly "1"; a
            // missing key skips it.
            if (System.Configuration.ConfigurationSettings.AppSettings["UsingDBAccess"] != null && System.Configuration.ConfigurationSettings.AppSettings["UsingDBAccess"] == "1")
            {
                BelleRia.Base.DBAccess[] AppList = new BelleRia.Base.DBAccessPageUrl().GetDBAccessAll();
                string ConnStr = string.Empty;


                foreach (BelleRia.Base.DBAccess myApp in AppList)
                {
                    ConnStr = BelleRia.Base.PublicFuction.Decrypt(myApp.ConnStr);
                    // Entries whose decrypted connection string equals the current one are
                    // skipped, so the main database is not changed twice.
                    if (ConnStr != BelleRia.Base.SysConfig.ConnectionString)
                    {

                        // Each remote database gets its own connection and a fresh parameter list
                        // that mirrors the local one, and the same SQL text is run on it.
                        SqlConnection SqlConn = new SqlConnection(ConnStr);
                        ParameterList theQueryPara = new ParameterList();
                        theQueryPara.addParameter("@RoleID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(RoleID));
                        if (PostID.Length > 0)
                        {
                            theQueryPara.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                            theQueryPara.addParameter("@PostID", SqlDbType.VarChar, -1, PostID);
                        }
                        Result = DataSource.Execute(SqlConn, StrSql, theQueryPara);
                        if (Result.Code > 0)
                        {
                            iResult += Result.Code;
                        }
                    }
                }

            }
            return iResult;
        }

        #endregion

        #region 同步修改角色岗位时修改初始化数据
        ///<summary>
        /// 同步修改角色岗位信息权限
        /// </summary>
        /// <param name="OldDepartmentID">旧部门</param>
        /// <param name="OldPostID">旧岗位</param>
        /// <param name="NewDepartmentID">新部门</param>
        /// <param name="NewPostID">新岗位</param>
        /// <returns></returns>
        public int DataSyncRolesPostRight(string OldDepartmentID, string NewDepartmentID, string OldPostID, string NewPostID,string UUserID)
        {
            ReturnCode Result = new ReturnCode();
            int iResult = 0;
            //修改本公司数据

            ParameterList theQueryParameters = new ParameterList();
            theQueryParameters.addParameter("@OldDepartmentID", SqlDbType.VarChar, 50, OldDepartmentID);
            theQueryParameters.addParameter("@NewDepartmentID", SqlDbType.VarChar, 50, NewDepartmentID);
            theQueryParameters.addParameter("@OldPostID", SqlDbType.VarChar, 50, OldPostID);
            theQueryParameters.addParameter("@NewPostID", SqlDbType.VarChar, 50, NewPostID);
            // UUserID is a string bound as BigInt, so its text must be convertible to a 64-bit
            // integer when the command runs.
            theQueryParameters.addParameter("@UUserID", SqlDbType.BigInt, 0, UUserID);
            theQueryParameters.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            DataSource.RunProc("System_RolesPostRight", theQueryParameters);

            if (System.Configuration.ConfigurationSettings.AppSettings["UsingDBAccess"] != null && System.Configuration.ConfigurationSettings.AppSettings["UsingDBAccess"] == "1")
            {
                BelleRia.Base.DBAccess[] AppList = new BelleRia.Base.DBAccessPageUrl().GetDBAccessAll();
                string ConnStr = string.Empty;

                // A single DataTable receives the procedure output from every remote call in the
                // loop.
                DataTable dt = new DataTable();
                foreach (BelleRia.Base.DBAccess myApp in AppList)
                {
                    ConnStr = BelleRia.Base.PublicFuction.Decrypt(myApp.ConnStr);
                    if (ConnStr != BelleRia.Base.SysConfig.ConnectionString)
                    {

                        SqlConnection SqlConn = new SqlConnection(ConnStr);
                        ParameterList theQueryPara = new ParameterList();
                        theQueryPara.addParameter("@OldDepartmentID", SqlDbType.VarChar, 50, OldDepartmentID);
                        theQueryPara.addParameter("@NewDepartmentID", SqlDbType.VarChar, 50, NewDepartmentID);
                        theQueryPara.addParameter("@OldPostID", SqlDbType.VarChar, 50, OldPostID);
                        theQueryPara.addParameter("@NewPostID", SqlDbType.VarChar, 50, NewPostID);
                        theQueryPara.addParameter("@UUserID", SqlDbType.BigInt, 0, UUserID);
                        theQueryPara.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
                        // A positive Code from each remote run is added to the total, the same way
                        // as in DataSyncRolesPostSetting.
                        Result =  DataSource.RunProc(SqlConn, "System_RolesPostRight", theQueryPara, dt);
                        if (Result.Code > 0)
                        {
                            iResult += Result.Code;
                        }
                    }
                }

            }
            return iResult;
        }

        #endregion
    
    }
}
