/*
 * Backs login, sessions and online tracking for a web app. It reads settings once into static
 * fields and queries login and online-record tables. It builds and checks encrypted tokens of the
 * form account|time|browser|company. It records logins and page visits through stored procedures.
 * UserLogin puts UserID and LogID into the ASP.NET session, and Online and Userline later read
 * LogID to link each request to that login. The remaining instance methods manage System_Online
 * rows through the BusinessBase Parameters/submit pipeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using BelleRia.Base;
using System.Web;


namespace BelleRia.Ado
{
    public class SystemOnline : BusinessBase
    {
        /// <summary>
        /// Binds the base class to the System_Online table; add, delete, the update methods and
        /// findAll act on that table through submit.
        /// </summary>
        public SystemOnline() : base("System_Online") { }

        /// <summary>
        /// Cache for IsUserOneOnline: empty means not yet read, then it holds "1" or "0" for the
        /// life of the process.
        /// </summary>
        private static string _IsUserOneOnline = string.Empty;
        /// <summary>
        /// 是否检查重复登录
        /// </summary>
        public static bool IsUserOneOnline
        {
            get
            {
                // The setting is queried only on the first call. It is true when a row exists with
                // type 666, value ID 1 and value '1'; any other state gives false.
                if (_IsUserOneOnline.Equals(string.Empty))
                {
                    string SQL = "Select top 1 * From system_paramvalue  WITH(NOLOCK) Where ParamTypeID='666' And ParamValueID=1 And ParamValue='1' \r\n";
                    DataTable dt = new DataTable();
                    DataSource.Query(SQL, null, dt);
                    if (dt.Rows.Count > 0) _IsUserOneOnline = "1"; else _IsUserOneOnline = "0";
                }
                if (_IsUserOneOnline.Equals("1")) return true; else return false;
            }
        }

        /// <summary>
        /// Cache for IsLoginUserAccount. Minus one means not yet loaded, so a stored value of 0 or
        /// more is never re-read.
        /// </summary>
        private static int _IsLoginUserAccount = -1;
        /// <summary>
        /// 是否强制登录时使用登录名
        /// </summary>
        public static bool IsLoginUserAccount
        {
            get
            {
                if (_IsLoginUserAccount < 0)
                {
                    _IsLoginUserAccount = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("901001", "80"));
                }
                // Any positive setting turns the rule on; zero, a missing value or a non-number
                // (converted by CNullToInt) turns it off.
                return _IsLoginUserAccount > 0;
            }
        }
        /// <summary>
        /// Holds the raw login-mode number; minus one means not yet loaded.
        /// </summary>
        private static int _IsADlogin = -1;
        /// <summary>
        /// 是否系统登录验证
        /// </summary>
        public static int IsADlogin
        {
            get
            {
                if (_IsADlogin < 0)
                {
                    _IsADlogin = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("90100105", "3"));
                }
                return _IsADlogin;
            }
        }

        public static bool IsADloginBool
        {
            get
            {
                // Only values of 2 or more count as on; a setting of 1 gives false here even
                // though IsADlogin returns 1.
                return IsADlogin > 1;
            }
        }

        private static string _JavaApiURL = string.Empty;
        /// <summary>
        /// Java API 根URL
        /// </summary>
        public static string JavaApiURL
        {
            get
            {
                // Only a non-empty value is cached, so an empty setting is looked up again on
                // every access.
                if (!string.IsNullOrEmpty(_JavaApiURL)) return _JavaApiURL;
                _JavaApiURL = new SystemParamValue().getParamValue("9010050005", "1");
                return _JavaApiURL;
            }
        }

        /// <summary>
        /// 查询用户是否在线
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public DataTable IsUserOnline(long UserID)
        {
            // Returns at most the newest online row for the user (highest ID), or an empty table
            // when the user has none.
            string SQL = "Select top 1 * From System_Online  WITH(NOLOCK) Where UserID='" + UserID.ToString() + "'  Order By ID Desc \r\n";
            DataTable dt = new DataTable();
            DataSource.Query(SQL, null, dt);
            return dt; ;
        }

        public bool IsUserOnline(string Account)
        {
            // Finds online rows through the user's Account in System_Users, so any online record
            // for that account makes the result true.
            string SQL = "Select top 1 * From System_Online A  WITH(NOLOCK) Where Exists(Select 1 From System_Users U  WITH(NOLOCK) Where U.Account=@Account And A.UserID=U.UserID ) Order By ID Desc \r\n";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@Account", SqlDbType.NVarChar, 100, Account);
            DataSource.Query(SQL, pl, dt);
            if (dt.Rows.Count > 0) return true; else return false;
        }

        public DataTable LoginAccount(string Account)
        {
            // Reads only active accounts (UserStatus=1). An unknown or disabled account gives an
            // empty table, not an exception.
            string SQL = @"
Select
A.UserID,
A.AgentID,
A.Account,
A.AccountForThirdSystem,
A.UserName,
A.Password,
A.ValidityDate, 
A.DepartmentID,
A.CertificateName,
A.UserStatus,
A.ManageDepartmentType ,
A.ChargePwdDate,
A.UnderLings,
A.SpecialFunction,
A.DBAccessID,
A.LoginError,
A.MobilePhone,
A.Certificatename,
A.DepartmentName,
A.AncestorName
From System_UserAccount A WITH(NOLOCK)
Where A.UserStatus=1 And A.Account=@Account";
            DataTable dt = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@Account", SqlDbType.NVarChar, 100, Account);
            ReturnCode rt = DataSource.Query(SQL, pl, dt);
            // A negative Code from the data layer becomes an exception carrying its Summary, so
            // callers never see a failed query as an empty table.
            if (rt.Code < 0) throw new Exception(rt.Summary);
            return dt;
        }

        public DataTable LoginGet(string Condition, ParameterList pl)
        {
            // One CompanyID value from System_Company is put on every returned row. Condition is
            // appended right after "Where A.UserStatus=1", so it must begin with a connective such
            // as And, and pl must supply any parameters it names.
            string SQL = @"declare @CompanyID varchar(100)
select @CompanyID =CompanyID from System_Company
Select @CompanyID CompanyID,
A.UserID,A.AgentID,A.Account,
A.UserName,A.Password,
A.ValidityDate, 
A.DepartmentID,
A.CertificateName,
A.UserStatus,B.ManageDepartmentsID ,A.ChargePwdDate,A.UnderLings,A.SpecialFunction,
B.Skin,B.LastSkin,B.DBAccessID,
B.LoginError,
A.AccountForThirdSystem,A.MobilePhone,A.Certificatename,
C.DepartmentName,C.AncestorName
From System_Users A WITH(NOLOCK)
Left Join System_UserPermission B WITH(NOLOCK) ON A.UserID=B.UserID 
left join System_Department C WITH(NOLOCK) on A.DepartmentID=C.DepartmentID 
Where A.UserStatus=1 
" + Condition;
            DataTable dt = new DataTable();
            ReturnCode rt = DataSource.Query(SQL, pl, dt);
            if (rt.Code < 0) throw new Exception(rt.Summary);
            return dt;
        }

        public static string BROWSER
        {
            get
            {
                // Returns an empty string instead of throwing when there is no current request,
                // for example on a background thread.
                try
                {
                    return HttpContext.Current.Request.Browser.Version;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Built once when the class is first used, from the DESKey app setting followed by the
        /// company ID. Every token made and checked in this class uses this key.
        /// </summary>
        private static string KEY_64 = string.Format("{0}{1}", System.Configuration.ConfigurationManager.AppSettings["DESKey"], SystemCompany.Company.CompanyID);
        /// <summary>
        /// 取当前用户登录的安全Token
        /// </summary>
        /// <returns></returns>
        public static UserToken GetUserToken()
        {
            // The plain text is account|now to the second|browser version|company ID.
            // CheckUserToken splits this same layout on '|', so the field order must stay the same
            // in both places.
            return new UserToken()
            {
                Token = new OADes().EncryStrHex(string.Format("{0}|{1}|{2}|{3}", SystemUsers.Account, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), BROWSER, SystemCompany.Company.CompanyID), KEY_64)
            };
        }

        public static UserToken GetUserToken(string Account, int CompanyID)
        {
            return new UserToken()
            {
                Token = new OADes().EncryStrHex(string.Format("{0}|{1}|{2}|{3}", Account, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), BROWSER, CompanyID), KEY_64)
            };
        }
        /// <summary>
        /// 验证客户系统的安全信息UserToken
        /// </summary>
        /// <param name="Token"></param>
        /// <returns></returns>
        public static Token CheckUserToken(string Token)
        {
            Token t = new Token();
            string sToken = string.Empty;
            try
            {
                // Any decryption failure is rethrown as a session error that keeps the original
                // exception as its inner exception.
                sToken = new OADes().DecryStrHex(Token, KEY_64);
            }
            catch (Exception ex)
            {
                throw new Exception("session信息异常,请从正常途径进入系统!", ex);
            }
            if (string.IsNullOrEmpty(sToken))
            {
                throw new Exception("校验信息异常!");
            }
            string[] s = sToken.Split('|');
            // A token with fewer than four fields returns an empty Token right away, with no
            // company or expiry check. Callers then get an empty Account.
            if (s.Length >= 4)
            {
                t.Account = s[0];
                t.CreateTime = s[1];
                t.Browser = s[2];
                t.CompanyID = s[3];
            }
            else
            {
                return t;
            }
            s = null;
            // The company check is skipped when the company field is empty. Otherwise it must
            // equal the current company ID, compared as text.
            if (!string.IsNullOrEmpty(t.CompanyID) && !SystemCompany.Company.CompanyID.ToString().Equals(t.CompanyID))
                throw new Exception("校验码中客户信息和当前系统客户信息不一致!");
            TimeSpan ts1 = new TimeSpan(Convert.ToDateTime(t.CreateTime).Ticks);
            TimeSpan ts2 = new TimeSpan(DateTime.Now.Ticks);
            TimeSpan ts3 = ts1.Subtract(ts2).Duration();
            // Ticks are 100 ns, so 600,000,000 ticks make one minute. The integer division drops
            // any part minute: a token 150 seconds old gives 1.5e9 / 6e8 = 2. A creation time in
            // the future gives a negative value, which always passes the check.
            Double ts = ts2.Subtract(ts1).Ticks / 600000000;
            if (ts > SessionTimeout)
            {
                throw new Exception("校验信息已经超时失效!");
            }
            return t;
        }
        /// <summary>
        /// Token lifetime in minutes; minus one means not yet loaded.
        /// </summary>
        private static long _SessionTimeout = -1;
        public static long SessionTimeout
        {
            get
            {
                // The setting is reloaded while the cached value is below 10. A zero, negative or
                // unreadable setting becomes 10. A setting from 1 to 9 is kept but read again on
                // every access.
                if (_SessionTimeout < 10)
                {
                    _SessionTimeout = PublicFuction.CNullToInt64(new SystemParamValue().getParamValue("90100580", "10"));
                    if (!(_SessionTimeout > 0)) _SessionTimeout = 10;
                }
                return _SessionTimeout;
            }
        }

        /// <summary>
        /// Read once when the class is first used. It decides whether getSessionAccount treats its
        /// input as a token first.
        /// </summary>
        public static bool IsSessionTime = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("90100580", "11")) > 0;//是否开启令牌方式

        private static bool _IsNoLoginURL
        {
            get
            {
                // Returns false when there is no current request, so the token-mode shortcut in
                // getSessionAccount then applies.
                try
                {
                    return IsNoLoginURL(HttpContext.Current.Request.RawUrl);
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Turns an encrypted session value into an account name, or an empty string when the value
        /// has expired. In token mode a valid token returns its account at once, unless the current
        /// URL is on the no-login list; in that case it falls through to the older format.
        /// </summary>
        public static string getSessionAccount(string encSession)
        {
            string sAccount = string.Empty;
            if (IsSessionTime)
            {
                sAccount = CheckUserToken(encSession).Account;
                if (!_IsNoLoginURL) return sAccount;
            }
            try
            {
                // The older format is decrypted with the default key of OADes, not KEY_64. If that
                // throws, the value is read as a token instead.
                sAccount = new OADes().DecryStrHex(encSession);
            }
            catch
            {
                sAccount = CheckUserToken(encSession).Account;
            }
            // A result with no '|', or with '|' as its first character, is retried as a token. The
            // result is kept only when the token gives a non-empty account.
            if (sAccount.IndexOf("|") <= 0)
            {
                string Token = CheckUserToken(encSession).Account;
                if (!string.IsNullOrEmpty(Token)) sAccount = Token;
            }
            if (sAccount.IndexOf("|") > 0)
            {
                try
                {
                    // The older plain text is account|time. For example, "name|t" where t is 12
                    // minutes old with a timeout of 10 gives 12 > 10, so an empty string is
                    // returned. A time that fails to parse falls back to the token's account.
                    string[] ss = sAccount.Split('|');
                    string s1 = ss[0];
                    string s2 = ss[1];
                    TimeSpan ts1 = new TimeSpan(Convert.ToDateTime(s2).Ticks);
                    TimeSpan ts2 = new TimeSpan(System.DateTime.Now.Ticks);
                    TimeSpan ts3 = ts1.Subtract(ts2).Duration();
                    Double ts = ts2.Subtract(ts1).Ticks / 600000000;//减去两个Ticks时间相差的分钟数
                    if (ts <= SessionTimeout) return s1; else return string.Empty;
                }
                catch
                {
                    sAccount = CheckUserToken(encSession).Account;
                }
            }
            return sAccount;
        }
        /// <summary>
        /// Set once NoLoginURL has been filled, so the settings table is read only on the first
        /// call.
        /// </summary>
        private static bool IsNoLoginURLLoad = false;
        /// <summary>
        /// 指定的URL不需要判断是否登录
        /// </summary>
        /// <param name="URL"></param>
        /// <returns></returns>
        public static bool IsNoLoginURL(string URL)
        {
            if (!IsNoLoginURLLoad)
            {
                // The list comes from the ParamValue column for type 90100513, lowercased and
                // split on commas. The match below is case-insensitive because the URL is
                // lowercased too.
                NoLoginURL = PublicFunction.Table2Str(new SystemParamValue().GetParamValueName("90100513"), "ParamValue").ToLower().Split(',');
                IsNoLoginURLLoad = true;
            }
            for (int i = 0, j = NoLoginURL.Length; i < j; i++)
            {
                // An entry counts only when it is found after the first character of the URL. A
                // match at position 0 is ignored.
                if (URL.ToLower().IndexOf(NoLoginURL[i]) > 0) return true;
            }
            return false;
        }

        private static string[] NoLoginURL;

        public ReturnCode UserLogin()
        {
            return UserLogin(SystemUsers.UserID);
        }
        public ReturnCode UserLogin(long userID)
        {
            return UserLogin(userID, string.Empty);
        }
        /// <summary>
        /// Fallback value returned when System_Department has no rows.
        /// </summary>
        private DateTime _LastAddDepartmentTime = DateTime.Now.AddDays(-1);
        private DateTime _GetLastAddDepartmentTime = DateTime.Now.AddDays(-1);
        public DateTime GetLastAddDepartmentTime()
        {
            string SQL = "Select top 1 CreateTime From System_Department WITH(NOLOCK) order by CreateTime desc \r\n";
            DataTable dt = new DataTable();
            DataSource.Query(SQL, null, dt);
            if (dt.Rows.Count > 0)
            {
                return PublicFuction.CNullToDate(dt.Rows[0][0]);
            }
            return _LastAddDepartmentTime;
        }

        public DateTime LastAddDepartmentTime
        {
            get
            {
                // Returns the cached department time and queries again only when
                // _GetLastAddDepartmentTime is more than five minutes in the past.
                if (DateTime.Now.AddMinutes(-5) > _GetLastAddDepartmentTime)
                {
                    _LastAddDepartmentTime = GetLastAddDepartmentTime();
                }

                return _LastAddDepartmentTime;
            }
        }




        /// <summary>
        /// Logs a user in through System_UserLogin. UserID goes into the session before the
        /// procedure runs, so it is set even if the procedure fails. The returned code is passed
        /// back whatever rows came out.
        /// </summary>
        public ReturnCode UserLogin(long userID, string ClientMode)
        {
            HttpContext.Current.Session["UserID"] = userID;
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, userID);
            pl.addParameter("@ClientMode", SqlDbType.VarChar, 20, ClientMode);
            // The user-agent text is collected only for a browser login; any non-empty ClientMode
            // sends an empty string.
            pl.addParameter("@UserUA", SqlDbType.VarChar, 200, ClientMode.Length > 0 ? "" : GetUserUA());
            pl.addParameter("@IP", SqlDbType.VarChar, 20, SystemUsers.UserHostAddress);
            pl.addParameter("@LastAddDepartmentTime", SqlDbType.VarChar, 50, LastAddDepartmentTime.ToString("yyyy-MM-dd HH:mm:ss"));
            DataTable dt = new DataTable();
            ReturnCode rt = DataSource.RunProc("System_UserLogin", pl, dt);
            if (dt.Rows.Count > 0)
            {
                // The first column of the first row becomes the session LogID. Online and Userline
                // later send it back, and send "0" when it is missing.
                HttpContext.Current.Session["LogID"] = dt.Rows[0][0].ToString();
                // Columns 1 and 2 are read as the permission update and execute times only when
                // the procedure returns at least three columns.
                if (dt.Columns.Count >= 3)
                {
                    DateTime UpdatePowerTime = PublicFuction.CNullToDate(dt.Rows[0][1]);
                    DateTime ExecPowerTime = PublicFuction.CNullToDate(dt.Rows[0][2]);
                    UserPower(UpdatePowerTime, ExecPowerTime, userID);
                }
            }
            return rt;
        }

        /// <summary>
        /// 执行人员组建数据
        /// </summary>
        /// <param name="UpdatePowerTime"></param>
        /// <param name="ExecPowerTime"></param>
        /// <param name="UserID"></param>
        public void UserPower(DateTime UpdatePowerTime, DateTime ExecPowerTime, long UserID)
        {
            // The rebuild runs only when permissions were last executed before the newest
            // department was created. Otherwise nothing is started.
            if (ExecPowerTime < SystemDepartment.LastCreateTime)
            {
                ParameterList pl = new ParameterList();
                pl.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
                pl.addParameter("@CreateUserID", SqlDbType.BigInt, 0, UserID);
                pl.addParameter("@CheckMode", SqlDbType.BigInt, 0, 1);
                // Both procedures are started without waiting, so login returns before the user's
                // rights are rebuilt.
                DataSource.RunProcAsync("System_Department_UserRight", pl);//后台异步执行权限修复

                ParameterList pl2 = new ParameterList();
                pl2.addParameter("@OpUserID", SqlDbType.BigInt, 0, UserID);
                pl2.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
                pl2.addParameter("@DepartmentIDList", SqlDbType.VarChar, 0, "clean");
                DataSource.RunProcAsync("System_RoleUserDep_Update", pl2);//后台异步执行权限修复
            }
        }



        public ReturnCode Online()
        {
            ReturnCode rt = new ReturnCode();
            // Outside a web request this returns a default ReturnCode without calling the
            // database.
            if (HttpContext.Current == null || HttpContext.Current.Request.UserHostAddress == null) return rt;
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, SystemUsers.UserID);
            pl.addParameter("@IP", SqlDbType.VarChar, 20, SystemUsers.UserHostAddress);
            pl.addParameter("@LogID", SqlDbType.VarChar, 0, HttpContext.Current.Session["LogID"] != null ? HttpContext.Current.Session["LogID"].ToString() : "0");
            // Sends the full current URL with the LogID so that time can be recorded per module.
            pl.addParameter("@URL", SqlDbType.VarChar, 9999, HttpContext.Current.Request.Url.ToString());//模块在线计时
            rt = DataSource.RunProc("System_Online_Time", pl);
            return rt;
        }

        /// <summary>
        /// Expects a lowercased URL because NoLog entries are lowercased. As in IsNoLoginURL, a
        /// match at the first character does not count.
        /// </summary>
        public bool CheckURL(string URL)
        {
            for (int i = 0, j = NoLog.Length; i < j; i++)
            {
                if (URL.IndexOf(NoLog[i]) > 0) return true;
            }
            return false;
        }
        /// <summary>
        /// Pages whose URL contains any of these words are not recorded by Userline.
        /// </summary>
        public static string[] NoLog = "SystemManagement,MainUI,Message,Image,Main,HomePage,desk,UserOnline".ToLower().Split(',');
        public ReturnCode Userline()
        {
            ReturnCode rt = new ReturnCode();
            if (HttpContext.Current == null || HttpContext.Current.Request.UserHostAddress == null) return rt;
            string URL = HttpContext.Current.Request.Url.ToString();
            // Skipped pages return a default ReturnCode, so the caller cannot tell a skip from a
            // recorded visit.
            if (CheckURL(URL.ToLower())) return rt;

            ParameterList pl = new ParameterList();
            pl.addParameter("@LogID", SqlDbType.VarChar, 0, HttpContext.Current.Session["LogID"] != null ? HttpContext.Current.Session["LogID"].ToString() : "0");
            pl.addParameter("@URL", SqlDbType.VarChar, 9999, URL);
            DataTable dt = new DataTable();
            // Unlike Online, this call sends no UserID or IP and runs on its own connection built
            // from SysConfig.ConnectionString.
            rt = DataSource.RunProc(new SqlConnection(SysConfig.ConnectionString), "System_Online_Time", pl, dt);
            return rt;
        }

        public DataTable OnlineTime()
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, SystemUsers.UserID);
            try { pl.addParameter("@IP", SqlDbType.VarChar, 20, SystemUsers.UserHostAddress); }
            catch { pl.addParameter("@IP", SqlDbType.VarChar, 20, "0.0.0.0"); }
            DataTable dt = new DataTable();
            DataSource.RunProc("System_OnlineTime", pl, dt);
            return dt;
        }
        /// <summary>
        /// 提取用户当前消息内容
        /// </summary>
        /// <param name="Flag">提取类型0:提取所有1:只提取消息,2:只提取提示</param>
        /// <returns></returns>
        public DataTable UserMessageList(int Flag)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", SqlDbType.VarChar, 20, SystemUsers.UserID);
            pl.addParameter("@Flag", SqlDbType.Int, 0, Flag);
            DataTable dt = new DataTable();
            DataSource.RunProc("System_UserMessage", pl, dt);
            return dt;
        }
        /// <summary>
        /// 添加系统在线记录
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="ip"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public int add(string userId, string ip, string status)
        {
            // Removes the user's earlier rows before inserting, so after this call the user has
            // exactly one online record.
            string sql = " delete System_Online where userId =@userId";
            ParameterList pl = new ParameterList();
            pl.addParameter("@userId", SqlDbType.VarChar, 20, userId);
            DataSource.Execute(sql, pl);

            Parameters.addParameter("@userId", userId);
            Parameters.addParameter("@ip", ip);
            Parameters.addParameter("@status", status);
            // The login date is sent as DateTime.Now in the server's current culture format.
            Parameters.addParameter("@loginDate", DateTime.Now.ToString());
            return submit(OperatorType.Add, LoggerType.Add);
        }

        /// <summary>
        /// 删除系统日志信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delete(long Id)
        {
            // The ID is built into the condition text; delete acts only on that one row.
            Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return submit(OperatorType.Delete);
        }

        /// <summary>
        /// 更新用户最后操作时间
        /// </summary>
        /// <param name="loginDate"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public int update(string loginDate, string userid)
        {
            Parameters.addParameter("@loginDate", loginDate);
            // CNullToInt64 makes the user ID numeric before it is added to the condition text.
            Parameters.addConditions("AND", "userID=" + PublicFuction.CNullToInt64(userid));
            return submit(OperatorType.Update);
        }

        /// <summary>
        /// 更新用户在线状态
        /// </summary>
        /// <param name="status">状态</param>
        /// <param name="userid">用户id</param>
        /// <returns></returns>
        public int updateStatus(string status, string userid)
        {
            Parameters.addParameter("@status", status);
            Parameters.addConditions("AND", "userID=" + PublicFuction.CNullToInt64(userid));
            return submit(OperatorType.Update);
        }

        /// <summary>
        /// 更新离线的时间
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public int update2(string count)
        {
            // Marks as offline (status 9) every row whose last activity is more than count seconds
            // old. With count "300", a row last active 301 seconds ago gets status 9.
            Parameters.addParameter("@status", "9");
            Parameters.addConditions("AND", "datediff(ss,logindate,getdate())>" + PublicFuction.CNullToInt64(count));
            return submit(OperatorType.Update);
        }

        /// <summary>
        /// 更新在线的状态
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public int update3(string count)
        {
            Parameters.addParameter("@status", "1");
            // Sets status back to 1 for rows active less than count seconds ago, the opposite of
            // update2. A row exactly count seconds old is changed by neither method.
            Parameters.addConditions("AND", "datediff(ss,logindate,getdate())<" + PublicFuction.CNullToInt64(count));
            return submit(OperatorType.Update);
        }

        /// <summary>
        /// 根据用户ID查询在线记录返回ID
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public long findByUser(string userId)
        {
            string sql = " SELECT [id],[userid],[logindate],[ip],[status] FROM [System_Online]  WHERE UserId=" + PublicFuction.CNullToInt64(userId);
            // A submit result of 100 with a non-empty Datatable is treated as a hit. The row's id
            // is returned and the default table is removed so later queries start empty. Any other
            // outcome returns -1005.
            long info = submit(sql, OperatorType.Query);
            if (info == 100 && Datatable != null && Datatable.Rows.Count > 0)
            {
                info = PublicFuction.CNullToInt64(Datatable.Rows[0]["id"]);
                dataSet.Tables.Remove(SystemConst.DefaultTableName);
            }
            else
            {
                info = -1005;
            }
            return info;
        }

        /// <summary>
        /// 根据用户Id返回datatable
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable findUser(string userId)
        {
            // Keeps the user's rows only while their age in seconds is at most the type-24
            // ParamValue. With a value of 60, a row 60 seconds old is returned and one 61 seconds
            // old is not.
            string sql = " SELECT A.* FROM [System_Online] A LEFT JOIN System_ParamValue D on D.ParamTypeID=24\r\n WHERE UserId=" + PublicFuction.CNullToInt64(userId) + " AND datediff(ss,A.logindate,getdate())< D.ParamValue+1";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        public override int findAll()
        {
            // Lists records that are not offline (status 9) with account, user name and a status
            // label from type 18. The type-24 join adds its columns to every row.
            string sql = "SELECT A.*,B.account,B.userName,C.ParamValueName AS statusName FROM " + TableName + " A \r\n LEFT JOIN System_Users B ON A.userId = B.userId \r\n LEFT JOIN System_ParamValue D on D.ParamTypeID=24\r\n LEFT JOIN System_ParamValue C ON A.status = C.ParamValue AND C.ParamTypeID=18 where A.Status<>9 \r\n";
            return submit(sql, OperatorType.Query);
        }

        public static string GetUserUA()
        {
            string UA = "";
            try
            {
                System.Web.HttpRequest Request = HttpContext.Current.Request;
                // A missing User-Agent header becomes "无", so the regex and the OS lookup never
                // get null.
                string Agent = Request.UserAgent == null ? "无" : Request.UserAgent;

                string Browser = Request.Browser.Browser + Request.Browser.Version;
                // Matches the rv: token that IE 11 sends in place of an MSIE version. For example
                // "rv:11.0" makes the browser text "IE11.0".
                var regex = new System.Text.RegularExpressions.Regex(@"rv:\d*.\d");
                var ma = regex.Match(Agent);
                if (ma.Success)
                {
                    Browser = ma.Value.Replace("rv:", "IE");
                }

                // UA is set only at this point, so any exception above makes the method return an
                // empty string.
                UA = "操作系统：" + GetOSNameByUserAgent(Agent) + " 浏览器：" + Browser;
            }
            catch (Exception)
            {
            }

            return UA;
        }
        public static string GetOSNameByUserAgent(string userAgent)
        {
            string osVersion = "未知";
            // The first match wins. "NT 5.2" and "NT 5.1" must be tested before the bare "NT 5",
            // which also matches them. For example "Windows NT 6.1" gives Windows 7, and a string
            // with no match gives "未知".
            if (userAgent.Contains("NT 6.0"))
            {
                osVersion = "Windows Vista/Server 2008";
            }
            else if (userAgent.Contains("NT 5.2"))
            {
                osVersion = "Windows Server 2003";
            }
            else if (userAgent.Contains("NT 5.1"))
            {
                osVersion = "Windows XP";
            }
            else if (userAgent.Contains("NT 5"))
            {
                osVersion = "Windows 2000";
            }
            else if (userAgent.Contains("NT 6.1"))
            {
                osVersion = "Windows 7";
            }
            else if (userAgent.Contains("NT 8.1"))
            {
                osVersion = "Windows 8";
            }
            else if (userAgent.Contains("NT 10.0"))
            {
                osVersion = "Windows 10";
            }
            else if (userAgent.Contains("NT 4"))
            {
                osVersion = "Windows NT4";
            }
            else if (userAgent.Contains("Me"))
            {
                osVersion = "Windows Me";
            }
            else if (userAgent.Contains("98"))
            {
                osVersion = "Windows 98";
            }
            else if (userAgent.Contains("95"))
            {
                osVersion = "Windows 95";
            }
            else if (userAgent.Contains("Mac"))
            {
                osVersion = "Mac";
            }
            else if (userAgent.Contains("Unix"))
            {
                osVersion = "UNIX";
            }
            else if (userAgent.Contains("Linux"))
            {
                osVersion = "Linux";
            }
            else if (userAgent.Contains("SunOS"))
            {
                osVersion = "SunOS";
            }
            return osVersion;
        }
    }
}
