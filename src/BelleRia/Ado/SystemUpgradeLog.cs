/*
 * Reads and writes rows of System_UpgradeLog through DataSource, and each method builds its own
 * SQL text and ParameterList. Add inserts a notice and returns its new identity. The Update
 * overloads set a row's step, success flag and error text by ID or GID, and updateIsRemind sets
 * its reminder flag. The parameterless Query finds the newest notice whose upgrade window is still
 * open, and it keeps that result for five minutes in static fields that all instances share. The
 * other Query overloads read the database on every call.
 */
using System;
using System.Data;
using BelleRia.Base;
namespace BelleRia.Ado
{
    public class SystemUpgradeLog : BusinessBase
    {
        /// <summary>
        /// Together with LastGetUpdateDT, this forms a five-minute cache for the parameterless
        /// Query. Both fields are static, so every instance shares the cache, and the null table
        /// makes the first call read the database.
        /// </summary>
        private static DateTime LastGetUpgradeLog=DateTime.MinValue;
        private static DataTable LastGetUpdateDT = null;
        public SystemUpgradeLog() : base("System_UpgradeLog") { }
        /// <summary>
        /// 新增更新通知
        /// </summary>
        public ReturnCode Add(int RemindType, string VersionID, int SystemID, string UpgradeContent, string OperatorUser, int CompanyID, string GID, int CurrUpgradeStep, int IsUpgradeSuccess, int UpgradeTime, string RemindMessage, string estimateUPDate, out long ID)
        {
            // Set first so the out value is 0 when the batch returns no row.
            ID = 0;
            // OperatorDate and CreateDate take the server clock, @OperatorUser fills both
            // CreateUserID and OperatorUser, and IsReminded starts at 0.
            string sql = "Insert Into System_UpgradeLog (RemindType,VersionID,SystemID,UpgradeContent,OperatorDate,CreateDate,CreateUserID,OperatorUser,CompanyID,GID,CurrUpgradeStep,IsUpgradeSuccess,UpgradeTime,RemindMessage,IsReminded,estimateUPDate) values(@RemindType,@VersionID,@SystemID,@UpgradeContent,getdate(),getdate(),@OperatorUser,@OperatorUser,@CompanyID,@GID,@CurrUpgradeStep,@IsUpgradeSuccess,@UpgradeTime,@RemindMessage,0,@estimateUPDate)";
            // Sent in the same batch as the insert, so SCOPE_IDENTITY gives that insert's new
            // identity as the column ID.
            sql += " select SCOPE_IDENTITY() as  ID ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@RemindType", System.Data.SqlDbType.Int, 0, RemindType);
            pl.addParameter("@VersionID", System.Data.SqlDbType.NVarChar, 20, VersionID);
            pl.addParameter("@SystemID", System.Data.SqlDbType.Int, 0, SystemID);
            // Line breaks are stored as HTML breaks. UpgradeContent and RemindMessage must not be
            // null, because Replace is called on them.
            pl.addParameter("@UpgradeContent", System.Data.SqlDbType.NVarChar, 4000, UpgradeContent.Replace("\r\n", "<br />"));
            pl.addParameter("@OperatorUser", System.Data.SqlDbType.NVarChar, 20, OperatorUser);
            pl.addParameter("@CompanyID", System.Data.SqlDbType.Int, 0, CompanyID);
            pl.addParameter("@GID", System.Data.SqlDbType.VarChar, 128, GID.ToString());
            pl.addParameter("@CurrUpgradeStep", System.Data.SqlDbType.Int, 0, CurrUpgradeStep);
            pl.addParameter("@IsUpgradeSuccess", System.Data.SqlDbType.Int, 0, IsUpgradeSuccess);
            pl.addParameter("@UpgradeTime", System.Data.SqlDbType.Int, 0, UpgradeTime);
            // An estimate that CNullToDate turns into DateTime.MinValue is stored as null rather
            // than as that date.
            if (PublicFuction.CNullToDate(estimateUPDate) == DateTime.MinValue)
                pl.addParameter("@estimateUPDate", System.Data.SqlDbType.DateTime, 50, null);
            else
                pl.addParameter("@estimateUPDate", System.Data.SqlDbType.DateTime, 50, PublicFuction.CNullToDate(estimateUPDate));
            pl.addParameter("@RemindMessage", System.Data.SqlDbType.NVarChar, 4000, RemindMessage.Replace("\r\n", "<br />"));
            DataTable result = new DataTable();
            ReturnCode _rc = DataSource.Query(sql, pl, result);
            if (result.Rows.Count > 0)
            {
                ID = PublicFuction.CNullToInt64(result.Rows[0]["ID"]);
            }
            return _rc;
        }

        public ReturnCode Update(long id, int CurrUpgradeStep, int IsUpgradeSuccess, string UpgradeErrorInfo)
        {
            string sql = "update System_UpgradeLog set CurrUpgradeStep=@CurrUpgradeStep,IsUpgradeSuccess=@IsUpgradeSuccess,UpgradeErrorInfo=@UpgradeErrorInfo where ID=@ID";
            ParameterList pl = new ParameterList();
            pl.addParameter("@CurrUpgradeStep", System.Data.SqlDbType.Int, 0, CurrUpgradeStep);
            pl.addParameter("@IsUpgradeSuccess", System.Data.SqlDbType.Int, 0, IsUpgradeSuccess);
            // The size is the text length plus one, so any length fits. A null UpgradeErrorInfo
            // throws here, before the database is reached.
            pl.addParameter("@UpgradeErrorInfo", System.Data.SqlDbType.NVarChar, UpgradeErrorInfo.Length + 1, UpgradeErrorInfo);
            pl.addParameter("@ID", System.Data.SqlDbType.BigInt, 0, id);
            ReturnCode _rc = DataSource.Execute(sql, pl);
            return _rc;
        }

        /// <summary>
        /// Works like the ID overload but matches on GID, so every row with that GID changes.
        /// </summary>
        public ReturnCode Update(string guid, int CurrUpgradeStep, int IsUpgradeSuccess, string UpgradeErrorInfo)
        {
            string sql = "update System_UpgradeLog set CurrUpgradeStep=@CurrUpgradeStep,IsUpgradeSuccess=@IsUpgradeSuccess,UpgradeErrorInfo=@UpgradeErrorInfo where GID=@GID";
            ParameterList pl = new ParameterList();
            pl.addParameter("@CurrUpgradeStep", System.Data.SqlDbType.Int, 0, CurrUpgradeStep);
            pl.addParameter("@IsUpgradeSuccess", System.Data.SqlDbType.Int, 0, IsUpgradeSuccess);
            pl.addParameter("@UpgradeErrorInfo", System.Data.SqlDbType.NVarChar, UpgradeErrorInfo.Length + 1, UpgradeErrorInfo);
            pl.addParameter("@GID", System.Data.SqlDbType.VarChar, 128, guid);
            ReturnCode _rc = DataSource.Execute(sql, pl);
            return _rc;
        }

        /// <summary>
        /// Leaves CurrUpgradeStep unchanged.
        /// </summary>
        public ReturnCode Update(long id, int IsUpgradeSuccess, string UpgradeErrorInfo)
        {
            string sql = "update System_UpgradeLog set IsUpgradeSuccess=@IsUpgradeSuccess,UpgradeErrorInfo=@UpgradeErrorInfo where ID=@ID";
            ParameterList pl = new ParameterList();
            pl.addParameter("@IsUpgradeSuccess", System.Data.SqlDbType.Int, 0, IsUpgradeSuccess);
            pl.addParameter("@UpgradeErrorInfo", System.Data.SqlDbType.NVarChar, UpgradeErrorInfo.Length + 1, UpgradeErrorInfo);
            pl.addParameter("@ID", System.Data.SqlDbType.BigInt, 0, id);
            ReturnCode _rc = DataSource.Execute(sql, pl);
            return _rc;
        }

        /// <summary>
        /// GID is compared as text, so the Guid is passed in its default hyphenated string form.
        /// </summary>
        public DataTable Query(Guid guid)
        {
            string sql = "select * from System_UpgradeLog  with(nolock) where GID=@GID";
            ParameterList sp = new ParameterList();
            sp.addParameter("@GID", System.Data.SqlDbType.VarChar, 128, guid.ToString());
            DataTable result = new DataTable();
            DataSource.Query(sql, sp, result);
            return result;
        }

        /// <summary>
        /// 检测最近的版本更新是否还未生效
        /// </summary>
        public DataTable Query()
        {
            // The cached table is returned while it is less than five minutes old. An empty result
            // is cached too, so a new notice may take up to five minutes to show.
            if (LastGetUpdateDT != null && LastGetUpgradeLog >DateTime.Now.AddMinutes(-5))
            {
                return LastGetUpdateDT;
            }
            // AND binds before OR. A type 1 row counts while fewer than UpgradeTime minutes have
            // passed since OperatorDate, and a type 2 row counts while estimateUPDate is still
            // ahead. For example, UpgradeTime 10 gives 600 seconds, so a type 1 row written 300
            // seconds ago is returned. Only the row with the highest id comes back.
            string sql =
            @"select top 1 * from System_UpgradeLog  with(nolock) 
                where RemindType=1 and UpgradeTime*60>datediff(SS,OperatorDate,GETDATE())
                or RemindType=2 and estimateUPDate>GETDATE() 
               order by id desc";
            ParameterList pl = new ParameterList();
            DataTable result = new DataTable();
            DataSource.Query(sql, null, result);
            // The cache is refreshed whatever DataSource.Query reports.
            LastGetUpdateDT = result;
            LastGetUpgradeLog = DateTime.Now;
            return result;
        }

        public DataTable Query(string condition)
        {
            // condition follows where 1=1, so it must begin with and, and it may use the aliases
            // a, b and c. OperatorUserName is null when no UserID, converted to text, equals
            // OperatorUser.
            string sql = "select a.*,b.UserName OperatorUserName from System_UpgradeLog a  with(nolock) " +
                                " left join System_Users b  with(nolock) on a.OperatorUser = CONVERT(nvarchar(40), b.UserID)" +
                                " left join System_Company c  with(nolock) on 1=1 " +
                         " where 1=1 " + condition + " order by a.id desc ";
            ParameterList sp = new ParameterList();

            DataTable result = new DataTable();
            DataSource.Query(sql, null, result);
            return result;
        }

        public DataTable Query(long id)
        {
            string sql = " select * from System_UpgradeLog with(nolock)  where ID=@ID";
            ParameterList sp = new ParameterList();
            sp.addParameter("@ID", System.Data.SqlDbType.BigInt, 0, id);
            DataTable result = new DataTable();
            DataSource.Query(sql, sp, result);
            return result;
        }

        public DataTable Query(int companyID, int systemID)
        {
            // A systemID of 0 makes the second test true for every row, so all of the company's
            // systems are returned. SystemName is null when no config row matches.
            string sql = " select ul.*,uc.SystemName from System_UpgradeLog ul  with(nolock)" +
                        " left join Service_ServerUpgradeConfig uc  with(nolock) on uc.CompanyID=ul.CompanyID and uc.SystemID=ul.SystemID" +
                        " where ul.CompanyID=@CompanyID and (ul.SystemID = @SystemID or @SystemID=0) order by OperatorDate desc";
            ParameterList sp = new ParameterList();
            sp.addParameter("@CompanyID", System.Data.SqlDbType.Int, 0, companyID);
            sp.addParameter("@SystemID", System.Data.SqlDbType.Int, 0, systemID);

            DataTable result = new DataTable();
            DataSource.Query(sql, sp, result);
            return result;
        }

        public ReturnCode updateIsRemind(string id, int IsReminded)
        {
            // IsReminded is an int, so it goes straight into the SQL text. id is sent as text, and
            // the server compares it with ID.
            string sql = "  update System_UpgradeLog set IsReminded= " + IsReminded + " where  ID = @ID \n";
            ParameterList pl = new ParameterList();
            pl.addParameter("@ID", System.Data.SqlDbType.VarChar, 50, id);
            return DataSource.Execute(sql, pl);
        }

        /// <summary>
        /// Rewrites the version, creator, step, success flag and upgrade time of one row, then
        /// reads back its GID in the same batch. GID stays empty when no row has that ID.
        /// </summary>
        public ReturnCode Update(string VersionID, string CreateUserID, int CurrUpgradeStep, int IsUpgradeSuccess, int UpgradeTime, long ID, out string GID)
        {
            GID = "";
            string sql = "update System_UpgradeLog set VersionID=@VersionID, CreateUserID=@CreateUserID, CurrUpgradeStep=@CurrUpgradeStep, IsUpgradeSuccess=@IsUpgradeSuccess, UpgradeTime=@UpgradeTime" +
                " where ID=@ID";
            sql += " select GID from System_UpgradeLog where ID=@ID ";
            ParameterList sp = new ParameterList();
            sp.addParameter("@VersionID", System.Data.SqlDbType.NVarChar, 40, VersionID);
            sp.addParameter("@CreateUserID", System.Data.SqlDbType.VarChar, 40, CreateUserID);
            sp.addParameter("@CurrUpgradeStep", System.Data.SqlDbType.Int, 0, CurrUpgradeStep);
            sp.addParameter("@IsUpgradeSuccess", System.Data.SqlDbType.Int, 0, IsUpgradeSuccess);
            sp.addParameter("@UpgradeTime", System.Data.SqlDbType.Int, 0, UpgradeTime);
            sp.addParameter("@ID", System.Data.SqlDbType.BigInt, 0, ID);
            DataTable result = new DataTable();
            ReturnCode _rc = DataSource.Query(sql, sp, result);
            if (result.Rows.Count > 0)
            {
                // A null GID column yields an empty string, since DBNull converts to one.
                GID = result.Rows[0]["GID"].ToString();
            }
            return _rc;
        }



    }
}
