/*
 * Reads and maintains rows of System_ParamValue, each keyed by ParamTypeID and ParamValueID and
 * carrying a value, display name, text, order, precinct, parent and optional group or company
 * scope. When the flag read by IsRunCache is "1", lookups filter a DataTable of all Status=1 rows
 * kept in HttpRuntime.Cache under "System_ParamValue" and loaded by InitCache; otherwise they
 * query the database. Two static Hashtables shared by every instance memoise single values and
 * per-type management levels. The level decides whether a lookup also matches the current user's
 * group, or a given group and company, falling back to system-wide rows when the narrower match is
 * empty. Write methods use the inherited Parameters/submit calls or raw SQL, and call InitCache
 * after a write so the cached table is reloaded.
 */
using System;
using System.Data;
using System.Web;
using BelleRia.Base;
using log4net;
using System.Text;
using System.Data.SqlClient;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

namespace BelleRia.Ado
{
    /// <summary>
    /// Instances carry per-call state in the inherited Parameters, Datatable and dataSet, so the
    /// add/update/delete methods stage parameters and conditions on this object before submit,
    /// while the static members are shared by every request in the process.
    /// </summary>
    public class SystemParamValue : BusinessBase
    {
        #region ParamValue缓存
        /// <summary>
        /// 参数是否启用缓存
        /// </summary>
        static string _IsRunCache = string.Empty;
        /// <summary>
        /// 是否启用参数缓存
        /// </summary>
        public static bool IsRunCache
        {
            // Reads ParamTypeID 901009, ParamValueID 1 and keeps its trimmed text; only an exact
            // "1" turns caching on, so "0", "true" or an empty value all mean off. If no row
            // exists, or the value is empty, the field stays empty and every later read queries
            // again.
            get
            {
                if (string.IsNullOrEmpty(_IsRunCache))
                {
                    string sql = string.Format("Select ParamValue From System_ParamValue  WITH(NOLOCK) Where ParamTypeID=901009 And ParamValueID=1 ");
                    DataTable dt = new DataTable();
                    DataSource.Query(sql, null, dt);
                    if (dt.Rows.Count > 0)
                        _IsRunCache = dt.Rows[0][0].ToString().Trim();
                }
                return _IsRunCache.Equals("1");

            }

        }
        /// <summary>
        /// -1 means not yet read; after the first read it holds the parsed value, or 0 when the row
        /// is missing, so this flag's query runs only once per process.
        /// </summary>
        static int _IsRunHashtableCache = -1;
        /// <summary>
        /// Taken only around the Add into htValue in GetParamValue(long,int).
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Memo of single values keyed "ParamTypeID_ParamValueID", filled by
        /// GetParamValue(long,int) and consulted only when IsRunHashtableCache is on; no method
        /// here removes entries, so InitCache does not refresh it.
        /// </summary>
        private static Hashtable htValue = new Hashtable();
        /// <summary>
        /// Memo of ManageLevel per ParamTypeID string, filled by GetParamTypeManageLevel, including
        /// the 0 stored for a type that has no System_ParamType row.
        /// </summary>
        private static Hashtable htParamTypeLevel = new Hashtable();
        /// <summary>
        /// 是否启用Hash表缓存
        /// </summary>
        public static bool IsRunHashtableCache
        {
            // Any value greater than zero turns on the htValue lookup; the row at ParamTypeID
            // 901009, ParamValueID 2 is read on the first access only.
            get
            {
                if (_IsRunHashtableCache == -1)
                {
                    string sql = string.Format("Select ParamValue From System_ParamValue  WITH(NOLOCK) Where ParamTypeID='901009' And ParamValueID=2 ");
                    DataTable dt = new DataTable();
                    DataSource.Query(sql, null, dt);
                    if (dt.Rows.Count > 0)
                        _IsRunHashtableCache = PublicFuction.CNullToInt(dt.Rows[0][0].ToString().Trim());
                    else
                    {
                        _IsRunHashtableCache = 0;
                    }
                }
                return _IsRunHashtableCache > 0;

            }

        }
        /// <summary>
        /// Source table for every cached lookup: with caching off it queries all Status=1 rows
        /// afresh on each call, and with caching on it returns the shared cached table, loading it
        /// through InitCache when the entry is absent, for example on first use or after the
        /// runtime has removed it. The same instance serves all requests, so callers only filter it
        /// with Select.
        /// </summary>
        private DataTable ParamValue()
        {
            if (!IsRunCache)
                return GetAllParamValue();
            else
            {
                if (HttpRuntime.Cache["System_ParamValue"] == null)
                    InitCache();
                return HttpRuntime.Cache["System_ParamValue"] as DataTable;
            }
        }
        private DataTable GetAllParamValue()
        {
            DataTable dt = new DataTable();
            // Only Status=1 rows are loaded, so cached lookups never see disabled rows, even where
            // the matching database query below has no Status filter.
            DataSource.Query("Select A.* From System_ParamValue A WITH(NOLOCK) Where A.Status=1 Order By ParamTypeID ", null, dt);
            return dt;
        }
        /// <summary>
        /// Replaces the cached table with a fresh full read and does nothing when caching is off. A
        /// change written through this class becomes visible to cached lookups only after this
        /// reload runs.
        /// </summary>
        private void InitCache()
        {
            if (!IsRunCache)
                return;
            //从数据库取出最新的数据
            DataTable dt = GetAllParamValue();
            // Removing before inserting replaces any earlier entry under the same key.
            if (HttpRuntime.Cache.Get("System_ParamValue") != null)
                HttpRuntime.Cache.Remove("System_ParamValue");
            HttpRuntime.Cache.Insert("System_ParamValue", dt);
        }
        #endregion

        /// <summary>
        /// Doubles every single quote so the text can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null stays null and then concatenates as an empty string.
        /// </summary>
        private static string SqlStr(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Binds the inherited table name to System_ParamValue, which getMaxBusinessId reads back
        /// through TableName.
        /// </summary>
        public SystemParamValue()
            : base("System_ParamValue")
        {

        }


        /// <summary>
        /// Uses the default ordering, OrderID then ParamValueID.
        /// </summary>
        public DataTable query(string Condition)
        {
            return query(Condition, "A.OrderID,A.ParamValueID");
        }

        /// <summary>
        /// Condition is appended raw after Where 1=1, so it must begin with AND, e.g. " And
        /// A.ParamTypeID=1019"; orderBy is inserted raw too. PrecinctName is '所有项目' when PrecinctID
        /// is 0, otherwise the HouseName of the matching top-level house row, and the parent
        /// columns always come from a self-join on parent type 10405010, whatever type is queried.
        /// </summary>
        public DataTable query(string Condition, string orderBy)
        {
            string sql = " Select A.*,case when A.PrecinctID =0 then '所有项目' else C.HouseName end PrecinctName,d.ParamValueName fatherParamTypeIDName,d.ParamValueID fatherTypeID \n"
            + "From System_ParamValue A  WITH(NOLOCK) "
            + "LEFT JOIN CRM_HouseInfo C  WITH(NOLOCK) ON C.ParentID=0 and C.ResKind='1' and C.ID=A.PrecinctID "
            + " left join System_ParamValue d  WITH(NOLOCK) on d.ParamValue=a.fatherParamTypeID and d.ParamTypeID='10405010' "
            + "Where 1=1 "
            + Condition + " \n"
            + "Order By " + orderBy;
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }


        /// <summary>
        /// Same result shape as query(Condition, orderBy), but the parent columns are filled only
        /// for the eight listed paramid values, each joined to its own fixed parent type; for any
        /// other paramid the columns are the literals '' and 0 and no alias d exists.
        /// </summary>
        public DataTable query(string Condition, string orderBy, long paramid)
        {
            // Defaults are SQL literals because d is not joined for unlisted ids; referring to
            // d.ParamValueName there would make the query fail.
            string fatherName = "''";
            string fatherID = "0";
            // This list must match the else-if chain below: an id listed here but missing there
            // would select d columns without joining d.
            if (paramid == 251017 || paramid == 10400537 || paramid == 10400501 || paramid == 10400519 || paramid == 1019 || paramid == 30253005
                || paramid == 30250005 || paramid == 30352507)
            {
                fatherName = "d.ParamValueName";
                fatherID = "d.ParamValueID";
            }
            string sql = string.Format(
                @" Select A.*,case when A.PrecinctID =0 then '所有项目' else C.HouseName end PrecinctName,{0} fatherParamTypeIDName,{1} fatherTypeID 
                        From System_ParamValue A WITH(NOLOCK) 
                        LEFT JOIN CRM_HouseInfo C  WITH(NOLOCK) ON C.ParentID=0 and C.ResKind='1' and C.ID=A.PrecinctID", fatherName, fatherID);

            // Example: paramid 1019 joins d on ParamTypeID '1035', so each row's fatherParamTypeID
            // is looked up as a ParamValue of that type, not as a ParamValueID.
            if (paramid == 251017)
            {
                //楼盘类型
                sql += " left join System_ParamValue d  WITH(NOLOCK) on d.ParamValue=a.fatherParamTypeID and d.ParamTypeID='251017' ";
            }
            else if (paramid == 10400537)
            {
                //证件类型
                sql += " left join System_ParamValue d  WITH(NOLOCK) on d.ParamValue=a.fatherParamTypeID and d.ParamTypeID='10405010' ";
            }
            else if (paramid == 10400501)
            {
                //房产性质
                sql += " left join System_ParamValue d  WITH(NOLOCK) on d.ParamValue=a.fatherParamTypeID and d.ParamTypeID='10400519' ";
            }
            else if (paramid == 10400519)
            {
                //国籍
                sql += " left join System_ParamValue d  WITH(NOLOCK) on d.ParamValue=a.fatherParamTypeID and d.ParamTypeID='10400525' ";
            }
            else if (paramid == 1019)
            {
                //地区——省；地区_市；地区_县
                sql += " left join System_ParamValue d  WITH(NOLOCK) on d.ParamValue=a.fatherParamTypeID and d.ParamTypeID='1035' ";
            }
            else if (paramid == 30253005)
            {
                //从哪个语言来
                sql += " left join System_ParamValue d  WITH(NOLOCK) on d.ParamValue=a.fatherParamTypeID and d.ParamTypeID='30253004' ";
            }
            else if (paramid == 30250005)
            {
                sql += " left join System_ParamValue d  WITH(NOLOCK) on d.ParamValue=a.fatherParamTypeID and d.ParamTypeID='30253006' ";
            }
            else if (paramid == 30352507)
            {
                //风格编码
                sql += " left join System_ParamValue d  WITH(NOLOCK) on d.ParamValue=a.fatherParamTypeID and d.ParamTypeID='30353420' ";
            }

            // The Where clause follows all joins; Condition again needs a leading AND.
            sql += " Where 1=1 " + Condition + " Order By " + orderBy;
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// 检测所属楼盘是否当前等级
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <param name="Precincts"></param>
        public DataTable QueParamPrecinct(long ParamTypeID, string Precincts)
        {
            // Precincts is a comma-separated list inserted as is into IN(...), e.g. "0,12" returns
            // active rows of the type whose PrecinctID is 0 or 12, ordered by OrderID then
            // ParamValueID.
            DataTable dt;
            if (IsRunCache)
            {
                dt = ParamValue();
                // DataTable.Select supports IN, so the cached filter mirrors the SQL below on the
                // in-memory table.
                DataRow[] dr = dt.Select("ParamTypeID='" + ParamTypeID.ToString() + "'" + " And Status=1 And PrecinctID in(" + Precincts + ") ", "OrderID,ParamValueID");
                // When PublicFunction.DR2DataTable returns null, an empty clone with the cached
                // schema is returned instead, so callers get a table rather than null.
                return PublicFunction.DR2DataTable(dr) ?? dt.Clone();
            }
            string sql = "Select A.* From System_ParamValue A  WITH(NOLOCK)  "
            + " Where A.ParamTypeID='" + ParamTypeID + "'"
            + " And A.Status=1 And PrecinctID in(" + Precincts + ") "
            + " Order By A.OrderID,A.ParamValueID ";
            dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 从缓存中查询
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <returns></returns>
        public DataTable queryParam(long ParamTypeID)
        {
            // Both paths return active rows of one type ordered by OrderID then ParamValueID.
            DataTable dt;
            if (IsRunCache)
            {
                dt = ParamValue();
                DataRow[] dr = dt.Select("ParamTypeID='" + ParamTypeID.ToString() + "'" + " And Status=1", "OrderID,ParamValueID");
                return PublicFunction.DR2DataTable(dr) ?? dt.Clone();
            }
            string sql = "Select A.* From System_ParamValue A   WITH(NOLOCK) Where A.ParamTypeID='" + ParamTypeID + "'"
                        + " And A.Status=1 Order By A.OrderID,A.ParamValueID ";
            dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 从缓存中查询
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <returns></returns>
        public DataTable queryParam(long ParamTypeID, long fatherParamTypeID)
        {
            // Filters on the column fatherParamValueID, using the fatherParamTypeID argument as
            // its value; both paths compare it as a quoted string.
            DataTable dt;
            if (IsRunCache)
            {
                dt = ParamValue();
                DataRow[] dr = dt.Select(string.Concat("ParamTypeID='", ParamTypeID.ToString(),
                                                        "' And Status=1 and fatherParamValueID='", fatherParamTypeID,
                                                        "'"), "OrderID ASC,ParamValueID ASC");
                return PublicFunction.DR2DataTable(dr) ?? dt.Clone();
            }
            string sql = string.Concat("Select * From System_ParamValue  WITH(NOLOCK) Where ParamTypeID='", ParamTypeID.ToString(),
                        "' And Status=1 and fatherParamValueID='", fatherParamTypeID, "' Order By OrderID ASC,ParamValueID ASC");
            dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;

        }
        /// <summary>
        /// 从缓存中查询
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <returns></returns>
        public DataTable queryParam(long ParamTypeID, string ParamValueString)
        {
            // Matches one ParamValue text within the type; several rows can come back when values
            // repeat.
            DataTable dt;
            if (IsRunCache)
            {
                dt = ParamValue();
                DataRow[] dr = dt.Select(string.Concat("ParamTypeID='", ParamTypeID.ToString(), "'", " And Status=1", " and ParamValue='", ParamValueString, "'"),
                                        "OrderID ASC,ParamValueID ASC");
                return PublicFunction.DR2DataTable(dr) ?? dt.Clone();
            }
            string sql = "Select * From System_ParamValue  WITH(NOLOCK) Where ParamTypeID='" + ParamTypeID.ToString() + "'"
                + " And Status=1 and ParamValue='" + SqlStr(ParamValueString) + "'"
                + " Order by OrderID ASC,ParamValueID ASC";
            dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 不带组，公司概念的参数取值
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <param name="ParamValueID"></param>
        /// <returns></returns>
        public string getParamValue(string ParamTypeID, string ParamValueID)
        {
            // Resolves a value with no explicit group or company. A single cached match is
            // returned directly; several matches let the type's ManageLevel decide, level 0 taking
            // the first row and any other level delegating to the level-aware overload that
            // matches the current user's group. With caching off, level 0 goes to
            // GetParamValue(long,int), which can use htValue.
            DataTable dt;
            DataRow[] dr;

            if (IsRunCache)
            {
                dt = ParamValue();
                // ParamValueID is spliced in unquoted, so it must be numeric text, while
                // ParamTypeID is quoted.
                dr = dt.Select("ParamTypeID='" + ParamTypeID + "'" + " And ParamValueID=" + ParamValueID + " ");
                if (dt != null && dr.Length > 0)
                {
                    if (dr.Length == 1)
                    {
                        return dr[0]["ParamValue"].ToString().Trim();
                    }
                    else
                    {
                        // The type table is consulted here only when the cached match is
                        // ambiguous, so single-row pairs never need the level.
                        int manageLevel = GetParamTypeManageLevel(ParamTypeID);
                        if (manageLevel == 0)
                        {
                            return dr[0]["ParamValue"].ToString().Trim();
                        }
                        else
                        {
                            //获得管理级别后，应该获得基于管理级别，取得对应的参数级别
                            return getParamValue(ParamTypeID, ParamValueID, manageLevel);
                        }
                    }

                }
                else
                    return string.Empty;
            }
            else
            {
                int manageLevel = GetParamTypeManageLevel(ParamTypeID);
                if (manageLevel == 0)
                {
                    // CNullToInt64 and CNullToInt convert the string IDs for the numeric overload,
                    // which stores its result in htValue.
                    return GetParamValue(PublicFuction.CNullToInt64(ParamTypeID), PublicFuction.CNullToInt(ParamValueID));
                }
                else
                {
                    return getParamValue(ParamTypeID, ParamValueID, manageLevel);
                }
            }
        }
        /// <summary>
        /// 获得参数类型表
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <returns></returns>
        public DataTable GetParamType(string ParamTypeID)
        {
            // ParamTypeID is formatted in unquoted and must be numeric text; the row carries the
            // ManageLevel column read by GetParamTypeManageLevel.
            string strsql = string.Format("Select * From System_ParamType  WITH(NOLOCK) Where ParamTypeID={0} ", ParamTypeID);
            DataTable dt = new DataTable();
            DataSource.Query(strsql, null, dt);
            return dt;
        }
        /// <summary>
        /// 获得参数值表
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <returns></returns>
        public DataTable GetParamValueName(string ParamTypeID)
        {
            // Returns rows of every Status, unlike the filtered lookups above.
            string strsql = string.Format("Select * From System_ParamValue  WITH(NOLOCK) Where ParamTypeID={0} ", ParamTypeID);
            DataTable dt = new DataTable();
            DataSource.Query(strsql, null, dt);
            return dt;
        }
        /// <summary>
        /// 类型对应的管理级别
        /// </summary>
        public int GetParamTypeManageLevel(string ParamTypeID)
        {
            // The static memo means System_ParamType is read once per distinct ParamTypeID string
            // in the process, not once per call.
            if (htParamTypeLevel.ContainsKey(ParamTypeID))
            {
                return PublicFuction.CNullToInt(htParamTypeLevel[ParamTypeID]);
            }
            else
            {
                // A type with no System_ParamType row gets level 0, and that 0 is memoised as
                // well.
                int level = 0;
                DataTable dt = GetParamType(ParamTypeID);
                if (dt != null && dt.Rows.Count > 0)
                {
                    level = PublicFuction.CNullToInt(dt.Rows[0]["ManageLevel"]);
                }
                // Add throws when the key is already present, for example if it was stored between
                // the ContainsKey check and here; the exception is swallowed and the level just
                // read is still returned.
                try
                {
                    htParamTypeLevel.Add(ParamTypeID, level);
                }
                catch
                {

                }
                return level;
            }
        }
        /// <summary>
        /// 带组，公司概念的参数取值
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <param name="ParamValueID"></param>
        /// <param name="GroupID"></param>
        /// <param name="CompanyID"></param>
        /// <returns></returns>
        public string getParamValue(string ParamTypeID, string ParamValueID, string GroupID, string CompanyID)
        {
            // Looks for a row scoped to exactly this group and company, with null columns treated
            // as '', and falls back to getParamValue(ParamTypeID, ParamValueID) when that gives
            // nothing. Example: GroupID "G1" with CompanyID "" matches only rows whose GroupID is
            // G1 and whose CompanyID is null or empty.
            string ret = string.Empty;
            if (IsRunCache)
            {
                DataTable dt = ParamValue();
                // ISNULL in the DataTable filter mirrors the SQL ISNULL in
                // GetParamValue(long,int,string,string), so null and empty scope columns both
                // match ''.
                DataRow[] dr = dt.Select("ParamTypeID='" + ParamTypeID + "'" + " And ParamValueID=" + ParamValueID + " AND ISNULL(CompanyID,'')='" + CompanyID + "' AND ISNULL(GroupID,'')='" + GroupID + "'");
                if (dt != null && dr.Length > 0)
                {
                    ret = dr[0]["ParamValue"].ToString().Trim();
                }
            }
            else
            {
                ret = GetParamValue(PublicFuction.CNullToInt64(ParamTypeID), PublicFuction.CNullToInt(ParamValueID), GroupID, CompanyID);
            }
            // An empty stored value triggers the fallback just like a missing row.
            if (string.IsNullOrEmpty(ret))
            {
                //如果等于空，则调用公共部分赋值
                ret = getParamValue(ParamTypeID, ParamValueID);
            }
            return ret;
        }
        /// <summary>
        /// Maps a stored ParamValue back to its display name. The cached table holds only Status=1
        /// rows, whereas the SQL path matches any Status, so a disabled row is named only when
        /// caching is off.
        /// </summary>
        public string getParamValueName(string ParamTypeID, string _ParamValue)
        {
            DataTable dt;
            DataRow[] dr;
            if (IsRunCache)
            {
                dt = ParamValue();
                dr = dt.Select("ParamTypeID='" + ParamTypeID
                        + "'" + " And ParamValue='" + _ParamValue + "' ");
                if (dt != null && dr.Length > 0)
                {
                    return dr[0]["ParamValueName"].ToString().Trim();
                }
                else
                    return string.Empty;
            }
            // Only the first matching row is used when several rows share the value.
            string sql = "Select ParamValueName From System_ParamValue  WITH(NOLOCK) Where ParamTypeID='" + ParamTypeID.ToString() + "'"
                 + " And  ParamValue='" + SqlStr(_ParamValue) + "'";
            dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString().Trim();
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Same as above but keyed by ParamValueID; the cached filter quotes the ID and leaves the
        /// comparison with the numeric column to DataTable conversion. Both paths fall through to
        /// an empty string when nothing matches.
        /// </summary>
        public string getParamValueName(string ParamTypeID, long ParamValueID)
        {
            if (IsRunCache)
            {
                DataTable dt = ParamValue();
                DataRow[] dr = dt.Select("ParamTypeID='" + ParamTypeID + "'" + " And ParamValueID='" + ParamValueID + "' ");
                if (dt != null && dr.Length > 0)
                {
                    return dr[0]["ParamValueName"].ToString().Trim();
                }
            }
            else
            {
                string sql = string.Format("Select ParamValueName From System_ParamValue  WITH(NOLOCK) Where ParamTypeID='{0}' And  ParamValueID={1}",
                                            ParamTypeID, ParamValueID);
                DataTable dt1 = new DataTable();
                DataSource.Query(sql, null, dt1);
                if (dt1.Rows.Count > 0)
                {
                    return dt1.Rows[0][0].ToString().Trim();
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// 增加藉爱组织编码
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <param name="_ParamValue"></param>
        /// <returns></returns>
        public string getParamValueName(string ParamTypeID, string _ParamValue, string fatherParamValueID)
        {
            // Narrows the name lookup by fatherParamValueID too, so the same ParamValue under
            // different parents resolves to its own name.
            DataTable dt;
            DataRow[] dr;
            if (IsRunCache)
            {
                dt = ParamValue();
                dr = dt.Select("ParamTypeID='" + ParamTypeID + "'" + " And ParamValue='" + _ParamValue + "'"
                    + " And fatherParamValueID='" + fatherParamValueID + "' ");
                if (dt != null && dr.Length > 0)
                {
                    return dr[0]["ParamValueName"].ToString().Trim();
                }
                else
                    return string.Empty;
            }
            string sql = "Select ParamValueName From System_ParamValue  WITH(NOLOCK) Where ParamTypeID='" + ParamTypeID.ToString() + "'"
                 + " And  ParamValue='" + SqlStr(_ParamValue) + "'"
                 + " And fatherParamValueID='" + SqlStr(fatherParamValueID) + "' ";

            dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString().Trim();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns ParamText for one type/ID pair with no group or ParamKind filtering; it is also
        /// the fallback of the level-aware overload below.
        /// </summary>
        public string getParamText(string ParamTypeID, string ParamValueID)
        {
            string sql = string.Empty;
            if (IsRunCache)
            {
                DataTable dt = ParamValue();
                DataRow[] dr = dt.Select("ParamTypeID='" + ParamTypeID + "'" + " And ParamValueID='" + ParamValueID + "' ");
                if (dt != null && dr.Length > 0)
                {
                    return dr[0]["ParamText"].ToString().Trim();
                }
            }
            else
            {
                sql = string.Format("Select ParamText From System_ParamValue  WITH(NOLOCK) Where ParamTypeID='{0}' And  ParamValueID={1}",
                                    ParamTypeID, ParamValueID);
                DataTable dt1 = new DataTable();
                DataSource.Query(sql, null, dt1);
                if (dt1.Rows.Count > 0)
                {
                    return dt1.Rows[0][0].ToString().Trim();
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// 返回参数备注
        /// </summary>
        public string getParamText(string ParamTypeID, string ParamValueID, int manageLevel)
        {
            // Builds one T-SQL batch: @GroupID is declared, set from the current user's
            // OwnerGroupID only when manageLevel is 1, then coalesced to '', so every other level
            // matches only rows with no group. Only types whose ParamKind is 1 can match, because
            // of the inner join and ISNULL(b.ParamKind,0)=1.
            string ret = string.Empty;
            StringBuilder cmdsql = new StringBuilder();
            cmdsql.AppendLine("DECLARE @GroupID VARCHAR(100)");
            if (manageLevel == 1)
            {
                cmdsql.AppendLine("SELECT @GroupID=a.OwnerGroupID FROM dbo.System_Users a WITH(NOLOCK) ");
                cmdsql.AppendLine("INNER JOIN dbo.System_Department b  WITH(NOLOCK) ON a.DepartmentID=b.DepartmentID");
                cmdsql.AppendLine("WHERE a.UserID=@UserID");
            }
            cmdsql.AppendLine("SELECT @GroupID=ISNULL(@GroupID,'')");
            cmdsql.AppendLine("SELECT ParamText FROM dbo.system_paramValue a WITH(NOLOCK) ");
            cmdsql.AppendLine("INNER JOIN System_ParamType b  WITH(NOLOCK) ON a.ParamTypeID=b.ParamTypeID");
            cmdsql.AppendLine("WHERE a.ParamTypeID=@ParamTypeID AND a.ParamValueID=@ParamValueID");
            cmdsql.AppendLine("AND ISNULL(b.ParamKind,0)=1 ");
            cmdsql.AppendLine("AND ISNULL(a.GroupID,'')=@GroupID");

            // @UserID comes from SystemUsers.UserID and is bound at every level, though the batch
            // only reads it at level 1.
            ParameterList ParmList = new ParameterList();
            ParmList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            ParmList.addParameter("@ParamTypeID", SqlDbType.VarChar, 200, ParamTypeID);
            ParmList.addParameter("@ParamValueID", SqlDbType.VarChar, 200, ParamValueID);

            DataTable dt = new DataTable();
            DataSource.Query(cmdsql.ToString(), ParmList, dt);

            // No row falls back to getParamText(ParamTypeID, ParamValueID), which ignores group
            // and ParamKind; a found row is returned even if its ParamText is empty.
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    ret = PublicFuction.CNullToStr(dt.Rows[0]["ParamText"]);
                }
                else
                {
                    ret = getParamText(ParamTypeID, ParamValueID);
                }
            }
            return ret;
        }
        /// <summary>
        /// 返回参数值
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <param name="ParamValueID"></param>
        /// <returns></returns>
        public string GetParamValue(long ParamTypeID, int ParamValueID)
        {
            // Memo key joins both IDs with an underscore, e.g. type 1019 and value 3 give
            // "1019_3".
            string key = string.Format("{0}_{1}", ParamTypeID, ParamValueID);
            // The memo is read only when IsRunHashtableCache is on, but the Add below runs either
            // way, so htValue fills even when it is not consulted.
            if (IsRunHashtableCache)
            {
                if (htValue.ContainsKey(key))
                {
                    return htValue[key].ToString();
                }
            }
            // Matches rows of any Status, group or company and takes the first row returned.
            string sql = string.Format("Select ParamValue From System_ParamValue  WITH(NOLOCK) Where ParamTypeID={0} And ParamValueID={1} ", ParamTypeID, ParamValueID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            // Missing rows return an empty string and are not memoised, so they are queried again
            // on every call.
            if (dt.Rows.Count > 0)
            {
                string ref_result = dt.Rows[0][0].ToString().Trim();
                // Add throws if another call stored the same key in the meantime; that is ignored
                // and the value just read is returned.
                try
                {
                    lock (_lock)
                    {
                        htValue.Add(key, ref_result);
                    }

                }
                catch
                {

                }
                return ref_result;
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// 返回参数
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <param name="ParamValueID"></param>
        /// <returns></returns>
        public string GetParamFlag(string ParamTypeID, string ParamValueID)
        {
            // Reads ParamFlag straight from the database, bypassing both caches; both IDs are
            // formatted in unquoted.
            string sql = string.Format("Select ParamFlag From System_ParamValue  WITH(NOLOCK) Where ParamTypeID={0} And ParamValueID={1} ", ParamTypeID, ParamValueID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt.Rows.Count > 0)
                return dt.Rows[0][0].ToString().Trim();
            else
                return string.Empty;
        }
        /// <summary>
        /// 带组,公司概念的致返回参数值
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <param name="ParamValueID"></param>
        /// <returns></returns>
        public string GetParamValue(long ParamTypeID, int ParamValueID, string GroupID, string CompanyID)
        {
            // Scope values are quote-doubled and compared after ISNULL, so "" selects rows whose
            // column is null or empty; an empty result is what makes
            // getParamValue(string,string,string,string) fall back to the common value.
            string sql = string.Format("Select ParamValue From System_ParamValue  WITH(NOLOCK) Where ParamTypeID={0} And ParamValueID={1} AND ISNULL(CompanyID,'')='{2}' AND ISNULL(GroupID,'')='{3}'", ParamTypeID, ParamValueID, SqlStr(CompanyID), SqlStr(GroupID));
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt.Rows.Count > 0)
                return dt.Rows[0][0].ToString().Trim();
            else
                return string.Empty;
        }
        /// <summary>
        /// 指定dt获取Param
        /// </summary>
        /// <param name="ParamTypeID"></param>
        /// <param name="ParamValueID"></param>
        /// <returns></returns>
        public static string GetParamValue(DataTable dt, long ParamTypeID, int ParamValueID)
        {
            // Static helper over a caller-supplied table, such as one from GetParam; unlike the
            // instance lookups it does not trim the value.
            DataRow[] dr = dt.Select(string.Format("ParamTypeID='{0}' And ParamValueID={1}", ParamTypeID, ParamValueID));
            if (dr.Length > 0)
                return dr[0]["ParamValue"].ToString();
            else
                return string.Empty;
        }
        /// <summary>
        /// 查询参数值
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable queryParam(string Condition)
        {
            // Condition follows Status=1, so it must start with AND; results are grouped by type,
            // then OrderID and ParamValueID.
            string sql = " Select * From System_ParamValue  WITH(NOLOCK)  \n"
                + "Where Status=1 " + Condition + " \n"
                + "Order By ParamTypeID,OrderID,ParamValueID "
                + "\n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// 查询系统参数值
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable selectParam(string Condition)
        {
            // Same as queryParam(string) but ordered by OrderID first, so rows of several types
            // interleave by their OrderID.
            string sql = " Select * From System_ParamValue   WITH(NOLOCK) \n"
                + "Where Status=1 " + Condition + " \n"
                + "Order By OrderID,ParamTypeID,ParamValueID "
                + "\n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 查询系统参数值,没有status status=0的数据也查出来
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable selectParamAll(string Condition)
        {
            // Leaves out the Status filter, so disabled rows are included; Where 1=1 keeps the
            // leading-AND contract for Condition.
            string sql = " Select * From System_ParamValue   WITH(NOLOCK) \n"
                + "Where 1=1 " + Condition + " \n"
                + "Order By OrderID,ParamTypeID,ParamValueID "
                + "\n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// Highest ParamValueID within one type, or 0 for a type with no rows because of ISNULL;
        /// the add methods use this plus one. An aggregate without GROUP BY returns one row, so the
        /// base fallback runs only when no row comes back.
        /// </summary>
        public long getMaxBusinessId(string paramTypeID)
        {
            string sqlText = " SELECT ISNULL(MAX(ParamValueID),0) AS MaxID FROM " + TableName + " WHERE ParamTypeID = " + paramTypeID;
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
            }
            else
            {
                return base.getMaxBusinessId();
            }

        }

        #region Xml
        /// <summary>
        /// Upsert by type and ID: an existing row has its ParamValue replaced, otherwise a row with
        /// only these three columns is inserted and the rest take their database defaults. The
        /// value goes through PublicFuction.CStrToSqlStr before being quoted, and the cached table
        /// is reloaded afterwards.
        /// </summary>
        public ReturnCode SetParamValue(long ParamTypeID, long ParamValueID, string ParamValue)
        {
            string sql = "IF Exists(SELECT ParamValue FROM System_ParamValue WHERE ParamTypeID = " + ParamTypeID + " And ParamValueID=" + ParamValueID + " )\n"
                + "Begin\n"
                + " Update System_ParamValue Set ParamValue='" + PublicFuction.CStrToSqlStr(ParamValue) + "' Where ParamTypeID = " + ParamTypeID + " And ParamValueID=" + ParamValueID + " \n"
                + "End\n"
                + "Else \n"
                + "Begin\n"
                + " Insert Into System_ParamValue(ParamTypeID,ParamValueID,ParamValue)Select " + ParamTypeID + "," + ParamValueID + ",'" + PublicFuction.CStrToSqlStr(ParamValue) + "' \n"
                + "End\n";
            ReturnCode ret = DataSource.Execute(sql, null);
            this.InitCache();
            return ret;
        }
        #endregion

        #region  获取系统参数配置
        /// <summary>
        /// 获取系统参数配置
        /// </summary>
        public static DataTable GetParam(string ParamTypeID, string ParamValueID)
        {
            // Both arguments are comma-separated lists placed in IN(...), e.g. ParamTypeID
            // "1019,1035"; a null or empty list drops that filter, so two empty arguments return
            // every row in these six columns, across all statuses.
            string sql = " SELECT ParamTypeID,ParamValueID,ParamValue,ParamValueName,CompanyID,GroupID From System_ParamValue  WITH(NOLOCK) Where 1=1 \n";
            if (!string.IsNullOrEmpty(ParamTypeID))
            {
                sql += " And ParamTypeID IN( " + ParamTypeID + ") ";
            }
            if (!string.IsNullOrEmpty(ParamValueID))
            {
                sql += " And ParamValueID IN(" + ParamValueID + ") \n";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 根据group和公司获取
        /// 当前参数对应的管理级别
        /// </summary>
        /// <param name="ParamTypeID">参数ID</param>
        /// <param name="GroupID">组ID</param>
        /// <param name="CompanyID">公司ID</param>
        /// <param name="useUpperLevelWhenNotExists">值不存在的时候是否使用上级</param>
        /// <returns>DataTable</returns>
        public DataTable GetParamItem(string ParamTypeID, string GroupID, string CompanyID, bool useUpperLevelWhenNotExists)
        {
            // Resolves the type's ManageLevel through the memo and delegates; the level picks
            // which scope columns the returned rows must match.
            int ManageLevel = 0;
           
            ManageLevel = GetParamTypeManageLevel(ParamTypeID);
            return GetParamItem(ParamTypeID, ManageLevel, GroupID, CompanyID, useUpperLevelWhenNotExists);
           
        }
        /// <summary>
        /// 根据group和公司获取
        /// 当前参数对应的管理级别
        /// </summary>
        /// <param name="ParamTypeID">参数ID</param>
        /// <param name="ManageLevel">管理级别 0系统级 1 组 2 公司</param>
        /// <param name="GroupID">组ID</param>
        /// <param name="CompanyID">公司ID</param>
        /// <param name="useUpperLevelWhenNotExists">值不存在的时候是否使用上级</param>
        /// <returns>DataTable</returns>
        public DataTable GetParamItem(string ParamTypeID, int ManageLevel, string GroupID, string CompanyID, bool useUpperLevelWhenNotExists)
        {
            // Returns the rows of one type visible at a scope: level 0 takes rows with empty
            // CompanyID and GroupID, level 1 rows of GroupID, and any other level rows of
            // CompanyID. With useUpperLevelWhenNotExists, ParamValueIDs missing at that scope are
            // filled from broader scopes, the narrower row winning when an ID exists at several.
            string sql = null;
            DataTable dt;
            /*系统级*/
            if (ManageLevel == 0)
            {
                // ParamTypeID sits raw inside IN(...), so a comma list works here; rows whose
                // CompanyID or GroupID is NULL do not match, because = '' excludes NULL.
                sql = " SELECT ParamTypeID,ParamValueID,ParamValue,ParamValueName,CompanyID,GroupID From System_ParamValue  WITH(NOLOCK) Where 1=1 \n";
                if (!string.IsNullOrEmpty(ParamTypeID))
                {
                    sql += " And ParamTypeID IN( " + ParamTypeID + ") ";
                }
                sql += " and CompanyID ='' and GroupID =''";
                dt = new DataTable();
                DataSource.Query(sql, null, dt);
                return dt;
            }
            /*组级别*/
            if (ManageLevel == 1)
            {
                // @GroupID arrives as a bound parameter, so the batch only maps a null value to
                // ''.
                sql = @"
                   -- DECLARE @GroupID VARCHAR(100)
                   -- SELECT @GroupID=a.OwnerGroupID FROM dbo.System_Users a
                   -- WHERE a.UserID=@UserID
                    SELECT @GroupID=ISNULL(@GroupID,'')";
                if (useUpperLevelWhenNotExists)
                {
                    // Example: system rows with ParamValueID 1, 2 and 3 plus a group row with ID 2
                    // return the group's 2 and the system 1 and 3; the NOT IN subquery drops IDs
                    // the group already has.
                    sql += @"
	                select  ParamTypeID,ParamValueID,ParamValue,ParamValueName,CompanyID,GroupID 
                    from System_ParamValue  WITH(NOLOCK) where ParamTypeID = @ParamTypeID and 
	                ((GroupID =@GroupID and CompanyID='') or (GroupID ='' and CompanyID='' and ParamValueID not in (
		                select  ParamValueID from System_ParamValue  WITH(NOLOCK) where ParamTypeID = @ParamTypeID and GroupID =@GroupID)))
                ";
                }
                else
                {
                    // Without fallback, a group with no rows for the type yields an empty table.
                    sql += @"
	                select  ParamTypeID,ParamValueID,ParamValue,ParamValueName,CompanyID,GroupID 
                    from System_ParamValue  WITH(NOLOCK) where ParamTypeID = @ParamTypeID and GroupID =@GroupID and CompanyID=''
                ";
                }
                // Only @ParamTypeID and @GroupID are bound because this batch never reads
                // @CompanyID.
                ParameterList ParmList = new ParameterList();
                ParmList.addParameter("@ParamTypeID", SqlDbType.VarChar, 100, ParamTypeID);
                ParmList.addParameter("@GroupID", SqlDbType.VarChar, 100, GroupID);
                dt = new DataTable();
                DataSource.Query(sql, ParmList, dt);
                return dt;
            }
            /*公司级别*/
            sql = @"
                    --DECLARE @GroupID VARCHAR(100)
                    SELECT @GroupID=ISNULL(@GroupID,'')
                    SELECT @CompanyID=ISNULL(@CompanyID,'') ";
            // Company scope, reached for any ManageLevel other than 0 and 1. The fallback collects
            // row IDs in three passes into a table variable: company rows, then group rows with
            // empty CompanyID for ParamValueIDs not yet collected, then system rows for IDs still
            // missing; the full rows are then selected by ID. Example: company has 1, group has 1
            // and 2, system has 1, 2 and 3, giving company 1, group 2, system 3.
            if (useUpperLevelWhenNotExists)
            {
                sql += @"
	               declare @tbParamValue table(
		                ID				bigint,
		                ParamValueID	bigint
	                )
	                insert into @tbParamValue
	                select ID,ParamValueID from System_ParamValue  WITH(NOLOCK) where ParamTypeID = @ParamTypeID  and CompanyID =@CompanyID
	
	                insert into @tbParamValue
	                select ID,ParamValueID from System_ParamValue  WITH(NOLOCK) where ParamTypeID = @ParamTypeID and GroupID = @GroupID and CompanyID = '' and ParamValueID not in 
	                (select ParamValueID from @tbParamValue )
	
	                insert into @tbParamValue
	                select ID,ParamValueID from System_ParamValue  WITH(NOLOCK) where ParamTypeID = @ParamTypeID and GroupID = '' and CompanyID = '' and ParamValueID not in 
	                (select ParamValueID from @tbParamValue )
	
	                select ParamTypeID,ParamValueID,ParamValue,ParamValueName,CompanyID,GroupID  from 
	                System_ParamValue  WITH(NOLOCK) where ParamTypeID = @ParamTypeID and ID in(
		                select ID from @tbParamValue)
                ";
            }
            else
            {
                // Without fallback only rows whose CompanyID equals the argument are returned,
                // whatever their GroupID, as in the first fallback pass.
                sql += @"
	                select  ParamTypeID,ParamValueID,ParamValue,ParamValueName,CompanyID,GroupID 
                    from System_ParamValue  WITH(NOLOCK) where ParamTypeID = @ParamTypeID and CompanyID=@CompanyID
                ";
            }
            ParameterList ParmList1 = new ParameterList();
            ParmList1.addParameter("@ParamTypeID", SqlDbType.VarChar, 100, ParamTypeID);
            ParmList1.addParameter("@GroupID", SqlDbType.VarChar, 100, GroupID);
            ParmList1.addParameter("@CompanyID", SqlDbType.VarChar, 100, CompanyID);
            dt = new DataTable();
            DataSource.Query(sql, ParmList1, dt);
            return dt;

        }
        #endregion

        #region 打印
        /// <summary>
        /// Renders each row of the type, in OrderID order and of any status, as a disabled checkbox
        /// followed by a label holding ParamValueName; the row whose ParamValueID text equals
        /// SelectID is checked. A null SelectID leaves every box unchecked, and a type with no rows
        /// gives an empty string.
        /// </summary>
        public static string GetPrintParam(string ParamTypeID, string SelectID)
        {
            string sql = " SELECT * FROM System_ParamValue  WITH(NOLOCK) WHERE ParamTypeID = " + ParamTypeID + " Order By OrderID \n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            StringBuilder ret = new StringBuilder();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ret.Append("<input type=checkbox disabled=disabled "
                    + ((SelectID != null && dt.Rows[i]["ParamValueID"].ToString().Equals(SelectID)) ? "checked" : string.Empty) +
                    " /><label>" + dt.Rows[i]["ParamValueName"].ToString() + "</label>");
            }
            return ret.ToString();
        }
        #endregion


        /// <summary>
        /// Replaces all rows of a type with the Item elements of xmlTable: one batch deletes the
        /// type's rows and inserts each Item's ValueName, using the item's zero-based position as
        /// ParamValueID, ParamValue and OrderID. Returns the Code of the execution result, or -31
        /// if anything throws, including a parse error or an Item with no ValueName child.
        /// </summary>
        public int InsertXml(string xmlTable, string ParamTypeID)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // A null XmlResolver keeps LoadXml from resolving external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(xmlTable);
                XmlNodeList xnl = doc.GetElementsByTagName("Item");
                StringBuilder sql = new StringBuilder();
                // The delete leads the same batch, so an XML with no Item elements just clears the
                // type.
                sql.Append("Delete System_ParamValue Where ParamTypeID='" + SqlStr(ParamTypeID) + "' \n");
                for (int i = 0; i < xnl.Count; i++)
                {
                    bool IsError = false;
                    string sqlinsert = "Insert Into System_ParamValue(ParamTypeID,ParamValueID,ParamValueName,ParamValue,OrderID)values(";
                    sqlinsert += "'" + SqlStr(ParamTypeID) + "',";
                    // Positions count every Item, skipped ones included, so gaps appear: items
                    // "A", "", "C" are stored with IDs 0 and 2.
                    sqlinsert += "'" + i.ToString() + "',";
                    // SelectSingleNode returns null when ValueName is missing, and the InnerText
                    // access then throws into the catch before anything has been executed.
                    string k = xnl[i].SelectSingleNode("ValueName").InnerText.Trim();
                    if (k.Length > 0)
                    {
                        sqlinsert += "'" + SqlStr(k.Trim()) + "',";
                    }
                    else
                    {
                        // A blank name marks the item as skipped, and its partly built insert text
                        // is discarded.
                        IsError = true;
                    }
                    sqlinsert += "'" + i.ToString() + "',";
                    sqlinsert += "'" + i.ToString() + "') \n";
                    if (!IsError)
                    {
                        sql.Append(sqlinsert);
                    }
                }
                int ret = DataSource.Execute(sql.ToString(), null).Code;
                this.InitCache();
                return ret;
            }
            catch
            {
                return -31;
            }
        }

        /// <summary>
        /// 判断参数是否可以删除
        /// </summary>
        /// <param name="id"></param>
        /// <param name="TypeID"></param>
        /// <returns></returns>
        public DataTable findIsUsed(string id, string TypeID)
        {
            // Only TypeID "10400537" gets a query; it joins HR_Certificate rows to the parameter
            // row with the given ID through CertificateName and CertificateType, so the returned
            // rows are the certificate records that refer to it.
            string sqldb = "";
            if (TypeID == "10400537")
            {
                sqldb = " SELECT * FROM HR_Certificate a " +
                        "WITH(NOLOCK) \n " +
                        "left join System_ParamValue " +
                        "b  WITH(NOLOCK)  " +
                        "on b.ParamTypeID = 10400537 and b.ParamValueID = a.CertificateName and b.fatherParamTypeID=a.CertificateType \n " +
                        "WHERE b.ParamTypeID = " + TypeID + " and b.ID = " + id;
            }
            DataTable dt = new DataTable();
            DataSource.Query(sqldb, null, dt);
            return dt;
        }
        /// <summary>
        /// 根据项目查询参数类
        /// </summary>
        /// <param name="DataCode"></param>
        /// <param name="PrecinctS"></param>
        public void GetSystemParamValueByPrecinct(string DataCode, string PrecinctS,
                                                    List<SystemParamValueEntity> List)
        {
            // Appends to the caller's list without clearing it, one entity per row holding
            // ParamValueID and ParamValueName as strings, in OrderID then ParamValueID order and
            // across all statuses; DataCode and PrecinctS are inserted raw, PrecinctS as a comma
            // list.
            string sql = "select * from System_ParamValue  WITH(NOLOCK) where ParamTypeID=" + DataCode + " and PrecinctID in(" + PrecinctS + ") Order By OrderID,ParamValueID ";
            DataTable dtTemp = new DataTable();
            DataSource.Query(sql, null, dtTemp);
            for (int i = 0; i < dtTemp.Rows.Count; i++)
            {
                SystemParamValueEntity entity = new SystemParamValueEntity(PublicFuction.CNullToStr(dtTemp.Rows[i]["ParamValueID"]),
                                                                    PublicFuction.CNullToStr(dtTemp.Rows[i]["ParamValueName"]));
                List.Add(entity);
            }
        }
        #region 业务方法
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="paramTypeID"></param>
        /// <param name="paramValueName"></param>
        /// <param name="paramValue"></param>
        /// <param name="orderId"></param>
        /// <param name="precinctID"></param>
        /// <returns></returns>
        public int add(string paramTypeID, string paramValueName, string paramValue, string orderId, string precinctID)
        {
            // The next ParamValueID is the type's current maximum plus one, e.g. 7 becomes 8 and
            // an empty type starts at 1. The values are staged on the inherited Parameters
            // collection and written by submit, after which the cached table is reloaded.
            long maxId = getMaxBusinessId(paramTypeID) + 1;
            Parameters.addParameter("@paramValueID", Convert.ToString(maxId));
            Parameters.addParameter("@paramTypeID", paramTypeID);
            Parameters.addParameter("@paramValueName", paramValueName);
            Parameters.addParameter("@paramValue", paramValue);
            Parameters.addParameter("@orderId", orderId);
            Parameters.addParameter("@precinctID", precinctID);
            int ret = submit(BusinessBase.OperatorType.add);
            this.InitCache();
            return ret;

        }

        /// <summary>
        /// Like add, but logged with LoggerType.ChangeMainType; fatherParamTypeID is written only
        /// when not empty, and for type 10052001 the same value is also written to
        /// fatherParamValueID.
        /// </summary>
        public int add1(string paramTypeID, string paramValueName, string paramValue, string orderId, string precinctID, string fatherParamTypeID)
        {
            long maxId = getMaxBusinessId(paramTypeID) + 1;
            Parameters.addParameter("@paramValueID", Convert.ToString(maxId));
            Parameters.addParameter("@paramTypeID", paramTypeID);
            Parameters.addParameter("@paramValueName", paramValueName);
            Parameters.addParameter("@paramValue", paramValue);
            Parameters.addParameter("@orderId", orderId);
            Parameters.addParameter("@precinctID", precinctID);
            if (fatherParamTypeID != "") Parameters.addParameter("@fatherParamTypeID", fatherParamTypeID);
            if (fatherParamTypeID != "" && paramTypeID == "10052001")
            {
                Parameters.addParameter("@fatherParamValueID", fatherParamTypeID);
            }
            int ret = submit(BusinessBase.OperatorType.add, BusinessBase.LoggerType.ChangeMainType);
            this.InitCache();
            return ret;

        }

        /// <summary>
        /// Returns the new ParamValueID when submit reports 100 and -1 otherwise; the cache is
        /// reloaded only on success, and no precinct is set.
        /// </summary>
        public long add2(string paramTypeID, string paramValueName, string paramValue, string orderId)
        {
            long maxId = getMaxBusinessId(paramTypeID) + 1;
            Parameters.addParameter("@paramValueID", Convert.ToString(maxId));
            Parameters.addParameter("@paramTypeID", paramTypeID);
            Parameters.addParameter("@paramValueName", paramValueName);
            Parameters.addParameter("@paramValue", paramValue);
            Parameters.addParameter("@orderId", orderId);
            if (submit(BusinessBase.OperatorType.add, BusinessBase.LoggerType.TraceLogType) == 100)
            {
                this.InitCache();
                return maxId;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Unlike the other add methods, ParamValueID is taken from paramValue, so both columns
        /// hold the same text; ParamFlag is written only when not empty.
        /// </summary>
        public int add3(string paramTypeID, string paramValueName, string paramValue, string orderId, string precinctID, string ParamFlag)
        {
            long maxId = getMaxBusinessId(paramTypeID) + 1;
            Parameters.addParameter("@paramValueID", paramValue);
            Parameters.addParameter("@paramTypeID", paramTypeID);
            Parameters.addParameter("@paramValueName", paramValueName);
            Parameters.addParameter("@paramValue", paramValue);
            Parameters.addParameter("@orderId", orderId);
            Parameters.addParameter("@precinctID", precinctID);
            if (ParamFlag != "") Parameters.addParameter("@ParamFlag", ParamFlag);
            int ret = submit(BusinessBase.OperatorType.add, BusinessBase.LoggerType.ChangeMainType);
            this.InitCache();
            return ret;

        }

        /// <summary>
        /// Also stores paramText; fatherParamTypeID is again written only when not empty.
        /// </summary>
        public int add4(string paramTypeID, string paramValueName, string paramValue, string orderId, string precinctID, string fatherParamTypeID, string paramText)
        {
            long maxId = getMaxBusinessId(paramTypeID) + 1;
            Parameters.addParameter("@paramValueID", Convert.ToString(maxId));
            Parameters.addParameter("@paramTypeID", paramTypeID);
            Parameters.addParameter("@paramValueName", paramValueName);
            Parameters.addParameter("@paramValue", paramValue);
            Parameters.addParameter("@orderId", orderId);
            Parameters.addParameter("@precinctID", precinctID);
            Parameters.addParameter("@paramText", paramText);
            if (fatherParamTypeID != "") Parameters.addParameter("@fatherParamTypeID", fatherParamTypeID);
            int ret = submit(BusinessBase.OperatorType.add, BusinessBase.LoggerType.ChangeMainType);
            this.InitCache();
            return ret;

        }

        /// <summary>
        /// isApp is stored as text along with CW_Code, CW_Name and SFCode; isDisplayStatus becomes
        /// Status only for type 30350002, and other types do not set Status here.
        /// </summary>
        public int add4(string paramTypeID, string paramValueName, string paramValue, string orderId, string precinctID, string fatherParamTypeID,
            int isApp, int isDisplayStatus, string CW_Code, string CW_Name, string SFCode)
        {
            long maxId = getMaxBusinessId(paramTypeID) + 1;
            Parameters.addParameter("@paramValueID", Convert.ToString(maxId));
            Parameters.addParameter("@paramTypeID", paramTypeID);
            Parameters.addParameter("@paramValueName", paramValueName);
            Parameters.addParameter("@paramValue", paramValue);
            Parameters.addParameter("@orderId", orderId);
            Parameters.addParameter("@precinctID", precinctID);
            Parameters.addParameter("@isApp", isApp.ToString());
            Parameters.addParameter("@CW_Code", CW_Code);
            Parameters.addParameter("@CW_Name", CW_Name);
            Parameters.addParameter("@SFCode", SFCode);

            if (fatherParamTypeID != "") Parameters.addParameter("@fatherParamTypeID", fatherParamTypeID);
            if (paramTypeID == "30350002") Parameters.addParameter("@Status", isDisplayStatus.ToString());
            int ret = submit(BusinessBase.OperatorType.add, BusinessBase.LoggerType.ChangeMainType);
            this.InitCache();
            return ret;

        }

        /// <summary>
        /// Deletes by the row's ID column, not by ParamTypeID/ParamValueID, then reloads the cache.
        /// </summary>
        public int delete(long Id)
        {
            Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            int ret = submit(BusinessBase.OperatorType.delete, BusinessBase.LoggerType.ChangeMainType);
            this.InitCache();
            return ret;
        }

        /// <summary>
        /// A null argument adds no parameter, so that column is left out of the update; the row is
        /// chosen by ID.
        /// </summary>
        public int update(string paramValueName, string paramValue, string orderId, string precinctID, long id)
        {
            if (paramValueName != null) Parameters.addParameter("@paramValueName", paramValueName);
            if (paramValue != null) Parameters.addParameter("@paramValue", paramValue);
            if (orderId != null) Parameters.addParameter("@orderId", orderId);
            if (precinctID != null) Parameters.addParameter("@precinctID", precinctID);
            Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            int ret = submit(BusinessBase.OperatorType.update);
            this.InitCache();
            return ret;

        }

        /// <summary>
        /// Like update, but fatherParamTypeID is always written, even when null or empty, and the
        /// change is logged as ChangeMainType.
        /// </summary>
        public int update11(string paramValueName, string paramValue, string orderId, string precinctID, long id, string fatherParamTypeID)
        {
            if (paramValueName != null) Parameters.addParameter("@paramValueName", paramValueName);
            if (paramValue != null) Parameters.addParameter("@paramValue", paramValue);
            if (orderId != null) Parameters.addParameter("@orderId", orderId);
            if (precinctID != null) Parameters.addParameter("@precinctID", precinctID);
            Parameters.addParameter("@fatherParamTypeID", fatherParamTypeID);
            Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            int ret = submit(BusinessBase.OperatorType.update, BusinessBase.LoggerType.ChangeMainType);
            this.InitCache();
            return ret;

        }

        /// <summary>
        /// 当允许出门值为可见时，参数位置管理“住户-在住客户短信验证是否启用”可见，值自动选中1：是
        /// 当允许出门值为不可见时，参数位置管理“住户-在住客户短信验证是否启用”可见，值自动选中0：否
        /// </summary>
        /// <param name="paramValueName"></param>
        /// <param name="paramValue"></param>
        /// <param name="orderId"></param>
        /// <param name="precinctID"></param>
        /// <param name="id"></param>
        /// <param name="fatherParamTypeID"></param>
        /// <returns></returns>
        public int update1(string paramValueName, string paramValue, string orderId, string precinctID, long id, string fatherParamTypeID)
        {
            // 100 means the guard found no conflict; only a positive value lets update11 run, and
            // a negative guard code is returned instead of updating.
            int ret = 100;

            string SelectString = "";
            // Setting "1": if the edited row is type 30350017 / ID 1 while type 10000000 / ID 76
            // holds 0, the batch selects -1. Setting "0": if the edited row is 10000000 / 76 while
            // 30350017 / 1 holds 1, it selects -2. Any other value or row leaves the guard empty.
            if (paramValue == "1")
            {
                SelectString = string.Concat("if exists (select 1 from System_ParamValue where ID =", id,
                                             " and ParamTypeID = '30350017' and ParamValueID = 1) \nbegin \n" +
                "\tif exists (select 1 from System_ParamValue where ParamTypeID = '10000000' and ParamValueID = 76 and ParamValue = 0) \n" +
                "\tbegin \n" +
                "\t\tselect -1 \n" +
                "\tend \n" +
                "end  ");
            }
            else if (paramValue == "0")
            {
                SelectString = string.Concat("if exists (select 1 from System_ParamValue where ID =", id,
                " and ParamTypeID = '10000000' and ParamValueID = 76) \n" +
                "begin \n" +
                "\tif exists (select 1 from System_ParamValue where ParamTypeID = '30350017' and ParamValueID = 1 and ParamValue = 1) \n" +
                "\tbegin \n" +
                "\t\tselect -2 \n" +
                "\tend  \n" +
                "end ");
            }
            if (SelectString.Length > 0)
            {
                DataTable dt = new DataTable();
                DataSource.Query(SelectString, null, dt);
                if (dt.Rows.Count > 0)
                {
                    // int.Parse reads the -1 or -2 the batch selects; when neither IF fires no row
                    // comes back and ret stays 100.
                    ret = int.Parse(dt.Rows[0][0].ToString());
                }
            }

            if (ret > 0) ret = update11(paramValueName, paramValue, orderId, precinctID, id, fatherParamTypeID);

            return ret;
        }

        /// <summary>
        /// Same guard as update1, but the write goes through update, so fatherParamTypeID is not
        /// touched and no ChangeMainType log is requested.
        /// </summary>
        public int update2(string paramValueName, string paramValue, string orderId, string precinctID, long id)
        {
            int ret = 100;

            string SelectString = "";
            if (paramValue == "1")
            {
                SelectString = string.Concat("if exists (select 1 from System_ParamValue where ID =", id,
                                             " and ParamTypeID = '30350017' and ParamValueID = 1) \nbegin \n" +
                "\tif exists (select 1 from System_ParamValue where ParamTypeID = '10000000' and ParamValueID = 76 and ParamValue = 0) \n" +
                "\tbegin \n" +
                "\t\tselect -1 \n" +
                "\tend \n" +
                "end  ");
            }
            else if (paramValue == "0")
            {
                SelectString = string.Concat("if exists (select 1 from System_ParamValue where ID =", id,
                " and ParamTypeID = '10000000' and ParamValueID = 76) \n" +
                "begin \n" +
                "\tif exists (select 1 from System_ParamValue where ParamTypeID = '30350017' and ParamValueID = 1 and ParamValue = 1) \n" +
                "\tbegin \n" +
                "\t\tselect -2 \n" +
                "\tend  \n" +
                "end ");
            }
            if (SelectString.Length > 0)
            {
                DataTable dt = new DataTable();
                DataSource.Query(SelectString, null, dt);
                if (dt.Rows.Count > 0)
                {
                    ret = int.Parse(dt.Rows[0][0].ToString());
                }
            }

            if (ret > 0) ret = update(paramValueName, paramValue, orderId, precinctID, id);

            return ret;
        }

        /// <summary>
        /// Renames one row by ID; a null name still submits an update with only the ID condition.
        /// </summary>
        public int update(string paramValueName, long id)
        {
            if (paramValueName != null) Parameters.addParameter("@paramValueName", paramValueName);
            Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            int ret = submit(BusinessBase.OperatorType.update);
            this.InitCache();
            return ret;

        }

        /// <summary>
        /// Executes the SQL that PublicFunction.GetUpdateSql returns for ht and this ID, bypassing
        /// the inherited Parameters, then reloads the cache.
        /// </summary>
        public ReturnCode update(System.Collections.Hashtable ht, long ID)
        {
            string sqlText = PublicFunction.GetUpdateSql(ht, "System_ParamValue", ID);
            ReturnCode ret = DataSource.Execute(sqlText, null);
            this.InitCache();
            return ret;
        }

        /// <summary>
        /// Mirrors add3: ParamValueID is set to paramValue even when it is null, and ParamFlag is
        /// always written.
        /// </summary>
        public int update3(string paramValueName, string paramValue, string orderId, string precinctID, long id, string paramFlag)
        {
            if (paramValueName != null) Parameters.addParameter("@paramValueName", paramValueName);
            if (paramValue != null) Parameters.addParameter("@paramValue", paramValue);
            Parameters.addParameter("@paramValueID", paramValue);
            if (orderId != null) Parameters.addParameter("@orderId", orderId);
            if (precinctID != null) Parameters.addParameter("@precinctID", precinctID);
            Parameters.addParameter("@ParamFlag", paramFlag);
            Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            int ret = submit(BusinessBase.OperatorType.update, BusinessBase.LoggerType.ChangeMainType);
            this.InitCache();
            return ret;

        }

        /// <summary>
        /// Runs the listing through the inherited submit with OperatorType.none and returns its
        /// code; rows are ordered by the parent's OrderID from the 10405010 self-join, then by
        /// their own OrderId.
        /// </summary>
        public int find(string paramTypeID)
        {
            string sqlText = "SELECT A.* ,B.ParamTypeName , B.ModifyFlag,case when A.PrecinctID =0 then '所有项目' else C.HouseName end PrecinctName,d.ParamValueName fatherParamTypeIDName "
            + "FROM System_ParamValue A WITH(NOLOCK) \n "
            + "LEFT JOIN System_ParamType B  WITH(NOLOCK) ON A.ParamTypeID = B.ParamTypeID\n "
            + " LEFT JOIN CRM_HouseInfo C  WITH(NOLOCK) ON C.ParentID=0 and C.ResKind='1' and C.ID=A.PrecinctID "
            + " left join System_ParamValue d  WITH(NOLOCK) on d.ParamValue=a.fatherParamTypeID and d.ParamTypeID='10405010' "
            + " WHERE A.ParamTypeID = " + paramTypeID + "\n "
            + " ORDER BY D.OrderID,A.OrderId";
            return submit(sqlText, BusinessBase.OperatorType.none);
        }

        /// <summary>
        /// All rows of the type, whatever their status, ordered by OrderID.
        /// </summary>
        public DataTable findByType(string paramTypeID)
        {
            string sql = " SELECT * FROM System_ParamValue WITH(NOLOCK)  WHERE paramTypeID=" + paramTypeID + " Order By OrderID\n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;

        }
        /// <summary>
        /// Duplicate check on ParamValue within a type; ID, when given, is a comma list of row IDs
        /// to leave out, e.g. the row being edited.
        /// </summary>
        public DataTable findIsAdd(string paramTypeID, string paramValue, string precinctID, string ID)
        {
            string sqlText = " SELECT A.*,B.Flag FROM System_ParamValue A  WITH(NOLOCK) \n "
            + " Left join System_ParamType B  WITH(NOLOCK) On A.ParamTypeID=B.ParamTypeID \n "
            + " WHERE A.paramTypeID =" + paramTypeID + "\n "
            + " and A.paramValue = '" + SqlStr(paramValue) + "'\n";
            if (ID != null && !ID.Equals(""))
            {
                sqlText += " And A.ID Not IN(" + ID + ") \n";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;

        }

        /// <summary>
        /// Same check, further limited to rows with this fatherParamTypeID when one is supplied.
        /// </summary>
        public DataTable findIsAdd(string paramTypeID, string paramValue, string precinctID, string ID, string fatherParamTypeID)
        {
            string sqlText = " SELECT A.*,B.Flag FROM System_ParamValue A  WITH(NOLOCK) \n "
            + " Left join System_ParamType B  WITH(NOLOCK) On A.ParamTypeID=B.ParamTypeID \n "
            + " WHERE A.paramTypeID =" + paramTypeID + "\n "
            + " and A.paramValue = '" + SqlStr(paramValue) + "'\n";
            if (fatherParamTypeID != null && !fatherParamTypeID.Equals("")) sqlText += " and a.fatherParamTypeID ='" + SqlStr(fatherParamTypeID) + "' \n";

            if (ID != null && !ID.Equals(""))
            {
                sqlText += " And A.ID Not IN(" + ID + ") \n";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;

        }

        /// <summary>
        /// Duplicate check on ParamValue with no rows left out.
        /// </summary>
        public DataTable findIsAdd(string paramTypeID, string paramValue)
        {
            string sqlText = " SELECT A.*,B.Flag FROM System_ParamValue A  WITH(NOLOCK) \n "
            + " Left join System_ParamType B  WITH(NOLOCK) On A.ParamTypeID=B.ParamTypeID \n "
            + " WHERE A.paramTypeID =" + paramTypeID + "\n "
            + " and A.paramValue = '" + SqlStr(paramValue) + "'\n";
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;
        }

        /// <summary>
        /// Duplicate check on the display name within a type; rows named oldName are ignored, so a
        /// rename may keep its current name.
        /// </summary>
        public DataTable findIsAddByName(string paramTypeID, string paramValueName, string precinctID, string oldName)
        {
            string sqlText = " SELECT A.*,B.Flag FROM System_ParamValue A  WITH(NOLOCK) \n "
            + " Left join System_ParamType B  WITH(NOLOCK) On A.ParamTypeID=B.ParamTypeID \n "
            + " WHERE A.ParamValueName ='" + SqlStr(paramValueName) + "'\n "
            + " and A.paramTypeID = '" + SqlStr(paramTypeID) + "'\n";
            if (oldName != null && !oldName.Equals(""))
            {
                sqlText += " And A.ParamValueName Not IN('" + SqlStr(oldName) + "') \n";
            }
            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;

        }

        /// <summary>
        /// Name-based duplicate check without the type join or exclusions.
        /// </summary>
        public DataTable findIsAdd2(string paramTypeID, string paramValueName)
        {
            string sqlText = " SELECT * FROM System_ParamValue WHERE paramTypeID =" + paramTypeID + "\n and paramValueName = '" + SqlStr(paramValueName) + "'\n";

            DataTable dt = new DataTable();
            DataSource.Query(sqlText, null, dt);
            return dt;

        }

        /// <summary>
        /// Renames by type and ParamValueID rather than by row ID and returns the execution code.
        /// </summary>
        public int updateParamValueName(string paramTypeID, string paramValueID, string paramValueName)
        {
            string sqlText = " update System_ParamValue set paramValueName= '" + SqlStr(paramValueName) + "' WHERE paramTypeID =" + paramTypeID + "\n and paramValueID =" + paramValueID + "\n";
            int ret = DataSource.Execute(sqlText, null).Code;
            this.InitCache();
            return ret;
        }

        /// <summary>
        /// 根据参数类别和参数id删除一个select
        /// </summary>
        /// <param name="paramTypeID"></param>
        /// <param name="paramValueID"></param>
        /// <returns></returns>
        public int delParamByTypeAndparamValueID(string paramTypeID, string paramValueID)
        {
            // Removes every row matching the type and ParamValueID pair, across groups and
            // companies, then reloads the cache.
            string sqlText = "delete from System_ParamValue WHERE paramTypeID =" + paramTypeID + "\n and paramValueID =" + paramValueID + "\n";
            int ret = DataSource.Execute(sqlText, null).Code;
            this.InitCache();
            return ret;
        }

        /// <summary>
        /// Same listing as find(string) without the house and parent joins, handed back through the
        /// out table together with the query's code.
        /// </summary>
        public int find(string paramTypeID, out DataTable dt)
        {
            string sqlText = "SELECT A.* ,B.ParamTypeName , B.ModifyFlag FROM System_ParamValue A WITH(NOLOCK) \n "
            + "LEFT JOIN System_ParamType B  WITH(NOLOCK) ON A.ParamTypeID = B.ParamTypeID\n "
            + "WHERE A.ParamTypeID = " + paramTypeID + "\n "
            + "ORDER BY A.OrderId";
            dt = new DataTable();
            ReturnCode ret = DataSource.Query(sqlText, null, dt);
            return ret.Code;


        }

        /// <summary>
        /// Looks up a row by name within a type through submit and returns the id that fieldByName
        /// reads from the loaded result, or -1 when no row comes back. setSafety and getSafety rely
        /// on the inherited Datatable and dataSet being filled by this call.
        /// </summary>
        private long find(string paramTypeID, string paramValueName)
        {
            string sqlText = "SELECT A.* ,B.ParamTypeName , B.ModifyFlag FROM System_ParamValue A  WITH(NOLOCK) \n "
            + "LEFT JOIN System_ParamType B WITH(NOLOCK)  ON A.ParamTypeID = B.ParamTypeID\n "
            + "WHERE A.ParamTypeID = " + paramTypeID + "\n "
            + "AND A.ParamValueName='" + SqlStr(paramValueName) + "'";
            submit(sqlText, BusinessBase.OperatorType.none);
            if (Datatable != null && Datatable.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt64(fieldByName("id"));
            }
            else
            {
                return -1;
            }

        }

        /// <summary>
        /// 获得参数表给定参数类型名称的value
        /// </summary>
        /// <param name="paramTypeID"></param>
        /// <param name="paramValueName"></param>
        /// <returns></returns>
        public int GetParamValueByName(long paramTypeID, string paramValueName)
        {
            // ParamValue is converted to int and a missing name gives 0, so a stored 0 and an
            // absent row look the same to callers.
            string sqlText = "SELECT ParamValue FROM System_ParamValue  WITH(NOLOCK) WHERE ParamTypeID = " + paramTypeID + " AND ParamValueName='" + SqlStr(paramValueName) + "'";
            submit(sqlText, BusinessBase.OperatorType.none);
            if (Datatable != null && Datatable.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt(fieldByName("ParamValue"));
            }
            else
            {
                return 0;
            }

        }

        public int setSafety(string passwdStatus, string picPass, string fromIP, string endIP)
        {
            // Each non-null argument is written under type 13 with its fixed name: an existing row
            // has its ParamValue updated, otherwise a row is inserted with maxId as ParamValueID.
            // Null arguments are left untouched, and the method returns 100 regardless of the
            // submit results.
            long id = 0;
            long maxId = getMaxBusinessId("13") + 1;
            if (passwdStatus != null)
            {
                id = find("13", "passwdStatus");
                if (id > 0)
                {
                    Parameters.addParameter("@paramValue", passwdStatus);
                    Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
                    submit(BusinessBase.OperatorType.update, BusinessBase.LoggerType.ChangeMainType);
                }
                else
                {
                    Parameters.addParameter("@paramValueID", Convert.ToString(maxId));
                    Parameters.addParameter("@paramTypeID", "13");
                    Parameters.addParameter("@paramValueName", "passwdStatus");
                    Parameters.addParameter("@paramValue", passwdStatus);
                    submit(BusinessBase.OperatorType.add, BusinessBase.LoggerType.ChangeMainType);
                }
                dataSet.Tables.RemoveAt(0);
            }
            if (picPass != null)
            {
                id = find("13", "picPass");
                if (id > 0)
                {
                    Parameters.addParameter("@paramValue", picPass);
                    Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
                    submit(BusinessBase.OperatorType.update, BusinessBase.LoggerType.ChangeMainType);
                }
                else
                {
                    Parameters.addParameter("@paramValueID", Convert.ToString(maxId));
                    Parameters.addParameter("@paramTypeID", "13");
                    Parameters.addParameter("@paramValueName", "picPass");
                    Parameters.addParameter("@paramValue", picPass);
                    submit(BusinessBase.OperatorType.add, BusinessBase.LoggerType.ChangeMainType);
                }
                dataSet.Tables.RemoveAt(0);
            }
            if (fromIP != null)
            {
                id = find("13", "fromIP");
                if (id > 0)
                {
                    Parameters.addParameter("@paramValue", fromIP);
                    Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
                    submit(BusinessBase.OperatorType.update, BusinessBase.LoggerType.ChangeMainType);
                }
                else
                {
                    Parameters.addParameter("@paramValueID", Convert.ToString(maxId));
                    Parameters.addParameter("@paramTypeID", "13");
                    Parameters.addParameter("@paramValueName", "fromIP");
                    Parameters.addParameter("@paramValue", fromIP);
                    submit(BusinessBase.OperatorType.add, BusinessBase.LoggerType.ChangeMainType);
                }
                dataSet.Tables.RemoveAt(0);
            }
            if (endIP != null)
            {
                id = find("13", "endIP");
                if (id > 0)
                {
                    Parameters.addParameter("@paramValue", endIP);
                    Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
                    submit(BusinessBase.OperatorType.update, BusinessBase.LoggerType.ChangeMainType);
                }
                else
                {
                    Parameters.addParameter("@paramValueID", Convert.ToString(maxId));
                    Parameters.addParameter("@paramTypeID", "13");
                    Parameters.addParameter("@paramValueName", "endIP");
                    Parameters.addParameter("@paramValue", endIP);
                    submit(BusinessBase.OperatorType.add, BusinessBase.LoggerType.ChangeMainType);
                }
                dataSet.Tables.RemoveAt(0);
            }
            // The cache is reloaded once, after all four names are handled.
            this.InitCache();
            PublicFuction.PopMsg("处理成功!");
            return 100;

        }

        /// <summary>
        /// Returns the ParamValue of the type 13 row with this name, or null when none exists; the
        /// first dataSet table is removed afterwards in both cases.
        /// </summary>
        public string getSafety(string paramValueName)
        {
            long id = 0;
            string ret = null;
            id = find("13", paramValueName);
            if (id > 0) ret = fieldByName("ParamValue").ToString();
            dataSet.Tables.RemoveAt(0);
            this.InitCache();
            return ret;
        }



        /// <summary>
        /// Runs on the caller's SqlConnection and ignores group and ParamKind, returning the first
        /// matching row's ParamValue or an empty string; a row needs a matching System_ParamType
        /// row because of the inner join.
        /// </summary>
        public string getParamValue(System.Data.SqlClient.SqlConnection conn, string ParamTypeID, string ParamValueID)
        {
            string ret = string.Empty;
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT a.* FROM dbo.system_paramValue a WITH(NOLOCK) ");
            sql.AppendLine("INNER JOIN System_ParamType b  WITH(NOLOCK) ON a.ParamTypeID=b.ParamTypeID");
            sql.AppendLine("WHERE a.ParamTypeID=@ParamTypeID AND a.ParamValueID=@ParamValueID");
            ParameterList ParmList = new ParameterList();
            ParmList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            ParmList.addParameter("@ParamTypeID", SqlDbType.VarChar, 200, ParamTypeID);
            ParmList.addParameter("@ParamValueID", SqlDbType.VarChar, 200, ParamValueID);
            DataTable dt = new DataTable();
            DataSource.Query(conn, sql.ToString(), ParmList, dt);
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    ret = PublicFuction.CNullToStr(dt.Rows[0]["ParamValue"]);
                }
            }
            return ret;
        }
        /// <summary>
        /// Level-aware value lookup used by getParamValue(string,string): at level 1 it first
        /// matches the current user's OwnerGroupID, and when that gives nothing it calls itself
        /// with level 0, which matches only rows with an empty GroupID. Any level other than 1 goes
        /// straight to the empty-group match and does not recurse.
        /// </summary>
        public string getParamValue(string ParamTypeID, string ParamValueID, int ManageLevel)
        {
            string ret = string.Empty;
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("DECLARE @GroupID VARCHAR(100)");
            if (ManageLevel == 1)
            {
                sql.AppendLine("SELECT @GroupID=a.OwnerGroupID FROM dbo.System_Users a WITH(NOLOCK) ");
                sql.AppendLine("INNER JOIN dbo.System_Department b WITH(NOLOCK)  ON a.DepartmentID=b.DepartmentID");
                sql.AppendLine("WHERE a.UserID=@UserID");
            }
            sql.AppendLine("SELECT @GroupID=ISNULL(@GroupID,'')");
            sql.AppendLine("SELECT a.* FROM dbo.system_paramValue a WITH(NOLOCK) ");
            sql.AppendLine("INNER JOIN System_ParamType b  WITH(NOLOCK) ON a.ParamTypeID=b.ParamTypeID");
            sql.AppendLine("WHERE a.ParamTypeID=@ParamTypeID AND a.ParamValueID=@ParamValueID");
            sql.AppendLine("AND ISNULL(b.ParamKind,0)=1 ");
            sql.AppendLine("AND ISNULL(a.GroupID,'')=@GroupID");

            ParameterList ParmList = new ParameterList();
            ParmList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            ParmList.addParameter("@ParamTypeID", SqlDbType.VarChar, 200, ParamTypeID);
            ParmList.addParameter("@ParamValueID", SqlDbType.VarChar, 200, ParamValueID);

            DataTable dt = new DataTable();
            DataSource.Query(sql.ToString(), ParmList, dt);

            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    ret = PublicFuction.CNullToStr(dt.Rows[0]["ParamValue"]);
                }
            }

            // Example: a user in group G, with rows for G and for no group, gets G's value; if G's
            // value is missing or empty, the no-group value is returned.
            if (string.IsNullOrEmpty(ret) && ManageLevel == 1)
            {
                ret = getParamValue(ParamTypeID, ParamValueID, 0);
            }

            return ret;
        }

        /// <summary>
        /// Lists type 25051530 rows grouped by name, value, text and parent, with the parent name
        /// from a type 30350002 row. For each group, three FOR XML PATH subqueries join the
        /// HouseName, ID and PrecinctID of every matching row with commas, and STUFF removes the
        /// leading comma; e.g. rows in precincts 5 and 9 give PrecinctID "5,9".
        /// </summary>
        public DataTable findBankInfo(string ParamText, string ParamValue)
        {
            // CONVERT(VARCHAR, ...) without a length yields at most 30 characters, so ParamText is
            // shown, grouped and matched on its first 30 characters.
            string sql = "  SELECT a.ParamValueName,a.ParamValue,CONVERT(VARCHAR,a.ParamText) AS ParamText,t2.ParamValueName fatherParamTypeName,   PrecinctName = stuff " +
                         "  ((SELECT   ',' + b.HouseName  FROM   System_ParamValue c    with (nolock)  " +
                         "    LEFT join dbo.CRM_HouseInfo b   WITH (nolock) on c.PrecinctID=b.ID    where c.ParamTypeID='25051530' AND       c.ParamValueName=a.ParamValueName  " +


                         "  AND ISNULL(c.ParamValue,'')=ISNULL(a.ParamValue,'')  AND   CONVERT(VARCHAR,c.ParamText)=CONVERT(VARCHAR,a.ParamText)   " +
                         " AND    ISNULL(c.fatherParamTypeID,'')=ISNULL(a.fatherParamTypeID,'')    FOR xml path('')), 1, 1, ''),    " +

                          "  ID= stuff   ((SELECT   ',' + cast(c.ID as varchar(500))  FROM   System_ParamValue c      with (nolock)    " +
                          "  LEFT join dbo.CRM_HouseInfo b with (nolock) on c.PrecinctID=b.ID   where c.ParamTypeID='25051530' AND  " +
                          "  c.ParamValueName=a.ParamValueName  " +
                          " AND ISNULL(c.ParamValue,'')=ISNULL(a.ParamValue,'') AND   " +
                          "  ISNULL(c.fatherParamTypeID,'')=ISNULL(a.fatherParamTypeID,'')  " +
                          " AND CONVERT(VARCHAR,c.ParamText)=CONVERT(VARCHAR,a.ParamText)    " +
                          "  FOR xml path('')), 1, 1, ''),   " +
                          "PrecinctID= stuff  ((SELECT   ',' + cast(c.PrecinctID as varchar(500))    FROM   System_ParamValue c    WITH (nolock)  " +
                          "left join dbo.CRM_HouseInfo b with (nolock) on c.PrecinctID=b.ID   WHERE c.ParamTypeID='25051530' AND " +
                          " c.ParamValueName=a.ParamValueName " +
                          " AND   ISNULL(c.fatherParamTypeID,'')=ISNULL(a.fatherParamTypeID,'') AND  " +
                          "   ISNULL(c.ParamValue,'')=ISNULL(a.ParamValue,'') " +
                          " AND CONVERT(VARCHAR,c.ParamText)=CONVERT(VARCHAR,a.ParamText)  " +
                          "  FOR xml path('')), 1, 1, '')   " +

                    " FROM  System_ParamValue a " +
                    " left join  " +
                    "  System_ParamValue as t2 on a.fatherParamTypeID=t2.ParamValue and   t2.ParamTypeID = '30350002'  " +
                    "  and     t2.ParamValue not in ('0') " +
                   " WHERE a.ParamTypeID='25051530' ";

            // Both filters are substring LIKE matches on trimmed input; null or blank input adds
            // no filter.
            if (PublicFuction.CNullToStr(ParamText).Trim() != "")
            {
                sql = sql + " and a.ParamText like '%" + SqlStr(PublicFuction.CNullToStr(ParamText).Trim()) + "%' ";
            }

            if (PublicFuction.CNullToStr(ParamValue).Trim() != "")
            {
                sql = sql + " and a.ParamValue like '%" + SqlStr(PublicFuction.CNullToStr(ParamValue).Trim()) + "%' ";
            }

            sql = sql +
                 "GROUP BY a.ParamValueName,a.ParamValue,CONVERT(VARCHAR,a.ParamText),t2.ParamValueName,a.fatherParamTypeID ";


            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// Same grouping without the parent name; these subqueries do not match on
        /// fatherParamTypeID, so groups that differ only in parent get the same joined lists. ID is
        /// a raw comma list of row IDs.
        /// </summary>
        public DataTable findBankInfo(string ID)
        {
            string sql = "     SELECT a.ParamValueName,a.ParamValue,CONVERT(VARCHAR,a.ParamText) AS ParamText,a.fatherParamTypeID,PrecinctName = stuff " +
                         "   ((SELECT   ',' + b.HouseName  FROM   System_ParamValue c    with (nolock)   " +
                         " left join dbo.CRM_HouseInfo b with (nolock) on c.PrecinctID=b.ID    where c.ParamTypeID='25051530' AND  " +
                         " c.ParamValueName=a.ParamValueName  " +
                         " AND ISNULL(c.ParamValue,'')=ISNULL(a.ParamValue,'')  AND CONVERT(VARCHAR,c.ParamText)=CONVERT(VARCHAR,a.ParamText)   " +
                         "   FOR xml path('')), 1, 1, ''),ID= stuff   ((SELECT   ',' + cast(c.ID as varchar(500))  FROM   System_ParamValue c    with (nolock)   " +
                         " left join dbo.CRM_HouseInfo b with (nolock) on c.PrecinctID=b.ID   where c.ParamTypeID='25051530' AND  " +
                         " c.ParamValueName=a.ParamValueName  " +
                         " AND ISNULL(c.ParamValue,'')=ISNULL(a.ParamValue,'')  AND CONVERT(VARCHAR,c.ParamText)=CONVERT(VARCHAR,a.ParamText)   " +
                         " FOR xml path('')), 1, 1, ''),PrecinctID= stuff  ((SELECT   ',' + cast(c.PrecinctID as varchar(500)) " +
                         " FROM   System_ParamValue c   with (nolock)  " +
                         " left join dbo.CRM_HouseInfo b with (nolock) on c.PrecinctID=b.ID     where c.ParamTypeID='25051530' AND  " +
                         " c.ParamValueName=a.ParamValueName  " +
                         " AND ISNULL(c.ParamValue,'')=ISNULL(a.ParamValue,'')  AND CONVERT(VARCHAR,c.ParamText)=CONVERT(VARCHAR,a.ParamText)   " +
                         "     " +
                         " FOR xml path('')), 1, 1, '')   " +
                         " FROM  System_ParamValue a  WHERE a.ParamTypeID='25051530' ";

            if (PublicFuction.CNullToStr(ID).Trim() != "")
            {
                sql = sql + " and a.ID in (" + PublicFuction.CNullToStr(ID).Trim() + ") ";
            }


            sql = sql + " GROUP BY a.ParamValueName,a.ParamValue,CONVERT(VARCHAR,a.ParamText),a.fatherParamTypeID ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }


        /// <summary>
        /// 检查是否重复（专门为开户银行做的） 如果存在一个项目重复的话就返回1 
        /// </summary>
        public long findB
            (string paramTypeID, string paramValueName, string paramValue, string paramText, string PrecinctID, string fatherParamTypeID)
        {
            // Returns 1 when a row matches all six values exactly and 0 otherwise; every value is
            // compared as a quoted string.
            string sql = "SELECT 1 FROM System_ParamValue   WITH(NOLOCK) \n "
                         + "  WHERE ParamTypeID = '" + SqlStr(paramTypeID) + "' "
                         + " AND ParamValue='" + SqlStr(paramValue) + "' "
                         + " AND ParamText='" + SqlStr(paramText) + "' "
                         + " AND PrecinctID='" + SqlStr(PrecinctID) + "' "
                         + " AND ParamValueName='" + SqlStr(paramValueName) + "' "
                         + " AND fatherParamTypeID='" + SqlStr(fatherParamTypeID) + "'";

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt.Rows.Count > 0)
            {
                return 1;
            }
            else
                return 0;
        }
        /// <summary>
        /// 获得分库Id号及连接字符串
        /// </summary>
        /// <returns></returns>
        public DataTable GetParamValueConfig()
        {
            // ParamValueIDs of type 90100585 other than 1, returned under the column name
            // SubDBconfingID.
            string sql = string.Format(@"select ParamValueID as SubDBconfingID from System_ParamValue where ParamTypeID = 90100585 and ParamValueID<>1");
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        #endregion

        #region 新加坡流程（找开发语音队列，找客户语音队列）

        /// <summary>
        /// 获取新加坡找开发流程所需的参数,批量查询，减少数据库交互次数
        /// </summary>
        /// <returns></returns>
        public DataSet FindParameter()
        {
            // Calls the Sr_FindParameter stored procedure once and names its first four result
            // tables so callers can index them by name; with fewer than four tables the default
            // names are kept.
            DataSet ds = new DataSet();
            ReturnCode ret = DataSource.RunProc("Sr_FindParameter", null, ds);
            if (ds != null && ds.Tables.Count >= 4)
            {
                ds.Tables[0].TableName = "CallInType";
                ds.Tables[1].TableName = "CallOutType";
                ds.Tables[2].TableName = "DefaultSetJson";
                ds.Tables[3].TableName = "ServerLevelJson";
            }
            return ds;
        }

        #endregion
    }
}
