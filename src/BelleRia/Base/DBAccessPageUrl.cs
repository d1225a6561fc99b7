/*
 * Chooses the SQL Server connection string for the current web request and loads the database
 * catalog that drives that choice. GetConnectionString is the entry point: it tries a partition
 * taken from the request (the encrypted service package head, the query string or a
 * service_hd.asmx body), then a partition keyed by precinct short name, then a history database, a
 * short-lived session override, an OA database for listed interface codes, and finally the
 * page-URL table matched against the session's database ID. The partition and page-URL branches
 * end in GetServerConnString, which picks a master or, for reads, a randomly chosen slave, and
 * decrypts stored values. Configuration tables are read through ExecuteDataSet or DataSource and
 * kept in static fields or the ASP.NET cache, most of them loaded once per application domain.
 * Login helpers list the databases a user may open and record the choice in Session["DBAccessID"],
 * which later requests read back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration;
using System.Data;
using System.Linq;

using BelleRia.Base;
using BelleRia.Log;
using System.Data.SqlClient;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelleRia.Base
{
    /// <summary>
    /// 动态连接数据库，根据页面进入分配数据库
    /// </summary>	
    public class DBAccessPageUrl
    {
        /// <summary>
        /// logger
        /// </summary>
        private static ILogger logger = new DBLogger();
        /// <summary>
        /// Receives failures: decryption errors from Decrypt_NwServer and failed queries that
        /// WriteLog is given together with an exception.
        /// </summary>
        private static ILogger logger_Err = new BelleRia.Log.Logger();

        /// <summary>
        /// Used by GetConnectionString to record errors raised while resolving the partition,
        /// precinct or history connection and while reading the page-URL cache.
        /// </summary>
        private static ServiceLogger logsr = new ServiceLogger();

        /// <summary>
        /// Decrypts a Base64 AES (Rijndael, ECB, PKCS7) payload with the UTF-8 bytes of key and
        /// returns the UTF-8 text. The key must come out to a size Rijndael accepts, such as 32
        /// bytes for a 32-character ASCII key, or setting Key throws. Any failure, whether bad
        /// Base64, a wrong key or bad padding, is logged with the input, and the input string
        /// itself is returned instead of an exception, so callers may go on to fail when they parse
        /// it as JSON.
        /// </summary>
        public static string Decrypt_NwServer(string toDecrypt, string key)
        {
            try
            {
                byte[] keyArray = Encoding.UTF8.GetBytes(key);

                byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);

                System.Security.Cryptography.RijndaelManaged rDel = new System.Security.Cryptography.RijndaelManaged();
                rDel.Key = keyArray;
                // ECB uses no IV, so only Key has to be set; each 16-byte block is decrypted on
                // its own.
                rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
                rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

                System.Security.Cryptography.ICryptoTransform cTransform = rDel.CreateDecryptor();
                // TransformFinalBlock handles the whole buffer in one call and strips the PKCS7
                // padding; a length that is not a multiple of the block size, or invalid padding,
                // throws here and lands in the catch.
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                return Encoding.UTF8.GetString(resultArray);
            }
            catch (Exception ex)
            {
                logger_Err.LogException(string.Format("toDecrypt:{0},error:{1}", toDecrypt, ex.Message), ex);
                // Returning the original text keeps the caller running; the routing methods then
                // hand this string to JObject.Parse.
                return toDecrypt;
            }
        }

        /// <summary>
        /// 取得走App路由的接口代码
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAppRouteInterface()
        {
            List<string> nwCodeList = new List<string>();
            // Reads every System_ParamValue value of type '8010001001' in OrderID order; each
            // value is one interface code. IsAppRoute calls this when its cache entry is missing.
            DataSet ds = ExecuteDataSet(SysConfig.ConnectionString,
                "select ParamValue from System_ParamValue with(nolock) where ParamTypeID='8010001001' Order by OrderID ");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                nwCodeList.Add(PublicFuction.CNullToStr(dr["ParamValue"]));
            }
            return nwCodeList;
        }

        /// <summary>
        /// 判断接口代码是否走App路由
        /// </summary>
        /// <param name="nwCode">接口代码</param>
        /// <returns></returns>
        public static bool IsAppRoute(string nwCode)
        {
            // The list is stored in the ASP.NET application cache under AppRouteInterface with no
            // expiry or dependency, so configuration changes are seen only after the item is
            // evicted or the application restarts. This needs HttpContext.Current and throws
            // outside a request.
            if (System.Web.HttpContext.Current.Cache["AppRouteInterface"] == null)
            {
                System.Web.HttpContext.Current.Cache["AppRouteInterface"] = GetAppRouteInterface();
            }
            List<string> nwCodeList = System.Web.HttpContext.Current.Cache["AppRouteInterface"] as List<string>;
            // Exact, case-sensitive comparison: a code 'ab01' does not match a configured 'AB01'.
            // An empty configuration list gives false.
            foreach (string code in nwCodeList)
            {
                if (code == nwCode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 配图存转版版将历史库、分库配置在NewSee.ESB.Config字段中
        /// </summary>
        private static string HISTORYDB_FLAG = "IsHistoryArchive";
        /// <summary>
        /// Name of the partition ID field, read from Request.Head of the service package and from
        /// the query string in GetDBConfigConn.
        /// </summary>
        private static string DBCONFIG_FLAG = "SubDBConfigID";
        /// <summary>
        /// Precinct short name key, read from the package head or the query string and resolved to
        /// a partition through Wygl_System_SubPrecinctConfig.
        /// </summary>
        private static string PRECINCTSHORTNAME = "PrecinctShortName";
        /// <summary>
        /// ModuleID key; the value NSH selects DBTypeEnum.固定资产信息系统 in the routing methods.
        /// </summary>
        private static string MODULE_ID = "ModuleID";

        /// <summary>
        /// Read once when the type is initialised. GetSegmentDbAccess and GetMainServer treat the
        /// value 1 as the split scheme, while IsDBAccessUrl treats any positive value as enabled.
        /// </summary>
        private static int configValue = PublicFuction.CNullToInt(ConfigurationManager.AppSettings["UsingDBAccess"]);
        /// <summary>
        /// masterDbAccessList, slaveDbAccessList, masterSlaveRelationList and dbTypeAccessList are
        /// filled on first use by GetConnString_DBTypeA, GetSlaveConnString, GetRelationList and
        /// GetConnString_DBTypeB and then kept for the life of the application domain; nothing in
        /// this class resets them.
        /// </summary>
        private static IList<DBAccess> masterDbAccessList = null;
        private static IList<DBAccess> slaveDbAccessList = null;
        private static IList<MasterSlaveRelation> masterSlaveRelationList = null;
        private static IList<DBModule> dbTypeAccessList = null;

        /// <summary>
        /// Gates routing: GetDBConfigConn, GetDBConfigConnByPrecinctShortName and
        /// GetAllDBAccessIDByDBType return their defaults when this is false, and
        /// GetConnectionString then goes to GetServerConnString after the history, session and OA
        /// checks.
        /// </summary>
        public static bool IsUsingDBRoute = PublicFuction.CNullToInt(ConfigurationManager.AppSettings["UsingDBRoute"]) > 0;
        /// <summary>
        /// Reads the same UsingDBAccess setting as configValue, but as a yes/no flag; any value
        /// above zero counts as on.
        /// </summary>
        public static bool IsUsingDBAccess = PublicFuction.CNullToInt(ConfigurationManager.AppSettings["UsingDBAccess"]) > 0;

        /// <summary>
        /// Raw page-to-database table filled by GetDBAccessPageUrlAllByCache; once it holds rows it
        /// is returned before the ASP.NET cache is looked at.
        /// </summary>
        private static DataTable DBAccessPageUrlCache;
        /// <summary>
        /// Typed copy of the same rows, built by GetDBAccessPageUrlCache; it starts empty, and an
        /// empty list is treated as not yet loaded.
        /// </summary>
        private static List<DBAccessPageUrlEntity> dBAccessPageUrlCache = new List<DBAccessPageUrlEntity>();
        /// <summary>
        /// Serialises the build of dBAccessPageUrlCache so that concurrent first requests do not
        /// fill the list twice.
        /// </summary>
        private static object _lock = new object();

        /// <summary>
        /// Cached result of GetRouteDBList; it starts as an empty array, which GetRouteDBList
        /// treats as not loaded.
        /// </summary>
        public static DBAccess[] _dbRouteList = new List<DBAccess>().ToArray();

        /// <summary>
        /// 根据页面的URL，获取配置的分库连接字符串
        /// </summary>
        /// <returns>加密的数据库连接</returns>
        private static string GetDBConfigConn(string url)
        {
            // Returns a decrypted connection string chosen from the request itself, or an empty
            // string when nothing applies or any step throws. Three sources are tried in order:
            // the encrypted service package (partition ID or precinct in Request.Head, plus the
            // NWCode lookup), then the SubDBConfigID query value on a fixed set of pages, and last
            // the project code carried by service_hd.asmx calls, whose branches return their own
            // result directly.
            string connectionString = string.Empty;
            try
            {
                // With routing off nothing is read from the request body, so GetConnectionString
                // moves on to its other sources.
                if (!IsUsingDBRoute)
                {
                    return string.Empty;
                }
                string logUser = string.Empty;

                if (System.Web.HttpContext.Current != null &&
                    System.Web.HttpContext.Current.Session != null &&
                    System.Web.HttpContext.Current.Session["UserName"] != null &&
                    System.Web.HttpContext.Current.Session["UserID"] != null)
                {
                    logUser = "[" + System.Web.HttpContext.Current.Session["UserName"].ToString() + "(" +
                                            System.Web.HttpContext.Current.Session["UserID"] + ")]";
                }

                // Only the service endpoint carries the encrypted package; the test is a
                // case-insensitive substring check on the raw URL, so query text containing the
                // page name also matches.
                if (!string.IsNullOrEmpty(url) && url.ToLower().IndexOf("newseeserver.aspx") >= 0)
                {
                    // Requests flagged uploadfile=1 skip body parsing and fall through to the
                    // query-string branch below.
                    if (url.ToLower().IndexOf("uploadfile=1") < 0)
                    {
                        // GetPackageDataString2 rewinds the input stream before reading it, so
                        // body readers later in the same request still see the full content.
                        string data = GetPackageDataString2();

                        // Line breaks are removed before parsing; a body that does not decrypt to
                        // JSON, including an empty one, throws here and the catch returns an empty
                        // string.
                        JObject jdataRoot = JObject.Parse(data.Replace("\r\n", ""));

                        JToken jtokenDataConfig = jdataRoot.SelectToken("Request.Head." + DBCONFIG_FLAG);
                        JToken jTokenNWCode = jdataRoot.SelectToken("Request.Head.NWCode");
                        JToken jTokenModuleId = jdataRoot.SelectToken("Request.Head." + MODULE_ID);
                        
                        JToken jTokenPrecinctShortName_Head = jdataRoot.SelectToken("Request.Head." + PRECINCTSHORTNAME);

                        int subDBConfigId = 0;
                        // Both SubDBConfigID and NWCode must be present; a package without
                        // SubDBConfigID skips this branch even when it carries a precinct short
                        // name, leaving that case to GetDBConfigConnByPrecinctShortName.
                        if (jtokenDataConfig != null && jTokenNWCode != null)
                        {
                            subDBConfigId = PublicFuction.CNullToInt(PublicFuction.CNullToStr(jtokenDataConfig));

                            // A zero, negative or non-numeric SubDBConfigID falls back to the
                            // precinct short name; e.g. SubDBConfigID 0 with a precinct mapped to
                            // SubConnConfigID 4 gives 4, and a precinct with no mapping gives 0
                            // and no connection.
                            if (subDBConfigId <= 0)
                            {
                                subDBConfigId = PublicFuction.CNullToInt(GetDBIDByPrecinctShortName(PublicFuction.CNullToStr(jTokenPrecinctShortName_Head)));
                            }

                            if (subDBConfigId > 0)
                            {
                                int dbType = 0;
                                // ModuleID NSH pins the type to DBTypeEnum.固定资产信息系统; otherwise
                                // dbType stays 0 until the NWCode entry supplies one.
                                if (jTokenModuleId != null && jTokenModuleId.ToString() == "NSH")
                                {
                                    dbType = (int)DBTypeEnum.固定资产信息系统;
                                }

                                bool isRead = false;
                                // The NWCode is looked up as a PageUrl in the page-URL cache with
                                // a trimmed, case-insensitive exact match; without an entry no
                                // connection is built here and the query-string branch is tried.
                                DBAccessPageUrlEntity dbPageUrlEntity = GetDBAccessPageUrlCache(jTokenNWCode.ToString());
                                if (dbPageUrlEntity != null)
                                {
                                    // The read flag is copied only when the type chosen so far
                                    // equals the entry's type, and this test runs before dbType is
                                    // taken from the entry; without ModuleID NSH dbType is still 0
                                    // here, so the flag is copied only from entries whose DBType
                                    // is 0.
                                    if (dbType == dbPageUrlEntity.DBType)
                                        isRead = dbPageUrlEntity.isRead;//是否走读
                                    if (dbType == 0)
                                        dbType = dbPageUrlEntity.DBType;//数据库类型
                                    // An entry with DBAccessID 0 overrides both values with
                                    // partition 1 and DBTypeEnum.资源资产管理系统, which on the master
                                    // path GetServerConnString resolves to
                                    // SysConfig.ConnectionString.
                                    if (dbPageUrlEntity.DBID == 0)//0表示不分区 走默认
                                    {
                                        subDBConfigId = 1;
                                        dbType = (int)DBTypeEnum.资源资产管理系统;
                                    }

                                    // isRead may send this to a slave; GetServerConnString
                                    // decides.
                                    connectionString = GetServerConnString(subDBConfigId.ToString(), dbType.ToString(), isRead);
                                }
                            }
                        }
                    }
                }

                // Second source, used only when the package gave nothing: the partition ID and
                // module come from the query string of the listed pages.
                if (string.IsNullOrEmpty(connectionString))
                {
                    if (!string.IsNullOrEmpty(url) && (url.ToLower().IndexOf("newseeserver.aspx") >= 0
                         || url.ToLower().IndexOf("testonline.aspx") >= 0
                         || url.ToLower().IndexOf("download.aspx") >= 0
                        || url.ToLower().IndexOf("imgshow.aspx") >= 0
                        || url.ToLower().IndexOf("showfile.aspx") >= 0))
                    {
                        long subDBConfigID = PublicFuction.CNullToInt64(System.Web.HttpContext.Current.Request.QueryString[DBCONFIG_FLAG]);
                        string moduleID = PublicFuction.CNullToStr(System.Web.HttpContext.Current.Request.QueryString[MODULE_ID]);

                        int dbType = 0;
                        // A missing or non-positive SubDBConfigID leaves connectionString empty.
                        // Any ModuleID other than NSH selects DBTypeEnum.资源资产管理系统, and because
                        // IsRead is false a slave is used only when
                        // ReadRule.Instance.MethodIsRead() is true.
                        if (subDBConfigID > 0)
                        {
                            if (moduleID == "NSH")
                                dbType = (int)DBTypeEnum.固定资产信息系统;
                            else
                                dbType = (int)DBTypeEnum.资源资产管理系统;

                            connectionString = GetServerConnString(subDBConfigID.ToString(), dbType.ToString(), false);
                        }

                    }

                }


                // The specific addnewbill and writebackdate URLs are tested before the generic
                // service_hd.asmx check below, which would otherwise take them. Here the JSON
                // arrives in the request field named string and holds a list whose first element's
                // project code picks the database.
                if (!string.IsNullOrEmpty(url) && (url.ToLower().IndexOf("service_hd.asmx/addnewbill") >= 0 || url.ToLower().IndexOf("service_hd.asmx/writebackdate") >= 0))
                {
                    string datastring = System.Web.HttpContext.Current.Request["string"];
                    // A missing string field or malformed JSON throws and the catch returns empty;
                    // a JSON null gives a null list, which also throws on Count and ends the same
                    // way.
                    List<RepairE> model = JsonConvert.DeserializeObject<List<RepairE>>(datastring);

                    // Only model[0] is used; an empty list or an empty project returns an empty
                    // string, so GetConnectionString tries its other sources.
                    if (model.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(model[0].project))
                        {
                            return GetServerConnStringByMingYuanProj(model[0].project);
                        }
                        else
                        {
                            return "";
                        }
                    }
                    return "";
                }

                // querycsbilldata sends a single object instead of a list; the same project-code
                // lookup applies.
                if (!string.IsNullOrEmpty(url) && (url.ToLower().IndexOf("service_hd.asmx/querycsbilldata") >= 0))
                {
                    string datastring = System.Web.HttpContext.Current.Request["string"];
                    RepairE model = JsonConvert.DeserializeObject<RepairE>(datastring);
                    if (model != null)
                    {
                        if (!string.IsNullOrEmpty(model.project))
                        {
                            return GetServerConnStringByMingYuanProj(model.project);
                        }
                        else
                        {
                            return "";
                        }
                    }
                    return "";
                }



                // Any other service_hd.asmx call is read from an XML body: the method name is
                // searched in the raw text and the JSON is taken from the document's InnerText.
                if (!string.IsNullOrEmpty(url) && (url.ToLower().IndexOf("service_hd.asmx") >= 0))
                {
                    System.IO.Stream stream = System.Web.HttpContext.Current.Request.InputStream;
                    // An empty body returns empty before anything is parsed.
                    if (stream.Length == 0)
                    {
                        return "";
                    }
                    // The stream is rewound first because it may already have been read; the body
                    // is then read in one call of stream.Length bytes.
                    stream.Position = 0;

                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, bytes.Length);
                    string mystr = Encoding.UTF8.GetString(bytes);
                    // IndexOf > 0 requires the name after the first character, which holds for any
                    // XML body that starts with a tag.
                    if (mystr.ToLower().IndexOf("addnewbill") > 0 || mystr.ToLower().IndexOf("writebackdate") > 0)
                    {
                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        // With XmlResolver set to null, LoadXml does not fetch external DTDs or
                        // entities.
                        doc.XmlResolver = null;
                        doc.LoadXml(mystr);
                        // InnerText joins all text nodes, so the JSON must be the only text in the
                        // document; e.g. a body with one element wrapping [{"project":"P1"}]
                        // yields that JSON and the lookup uses P1.
                        string myjsonstr = doc.InnerText;
                        List<RepairE> model = JsonConvert.DeserializeObject<List<RepairE>>(myjsonstr);

                        if (model.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(model[0].project))
                            {
                                return GetServerConnStringByMingYuanProj(model[0].project);
                            }
                            else
                            {
                                return "";
                            }

                        }
                        return "";
                    }

                    // Checked after addnewbill and writebackdate, so a body naming both kinds is
                    // routed by the list form.
                    if (mystr.ToLower().IndexOf("querycsbilldata") > 0)
                    {
                        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(mystr);
                        string myjsonstr = doc.InnerText;
                        RepairE model = JsonConvert.DeserializeObject<RepairE>(myjsonstr);
                        if (model != null)
                        {
                            if (!string.IsNullOrEmpty(model.project))
                            {
                                return GetServerConnStringByMingYuanProj(model.project);
                            }
                            else
                            {
                                return "";
                            }
                        }
                        return "";
                    }

                }

            }
            catch (Exception exp)
            {
                // Any exception, whether from decryption, JSON, XML or the database, yields an
                // empty string and is not logged here.
                connectionString = "";
            }

            return connectionString;
        }


        /// <summary>
        /// 根据页面的URL，获取配置的分库连接字符串 , 根据地产项目代码获取连接
        /// </summary>
        /// <returns>加密的数据库连接</returns>
        private static string GetDBConfigConnByPrecinctShortName(string url)
        {
            // Second step of GetConnectionString: resolves the partition from the precinct short
            // name alone, first from Request.Head of the service package and then from the query
            // string of the listed pages, and returns the decrypted connection or an empty string.
            // dbType is passed empty, which GetServerConnString turns into "1", and a slave is
            // used only when ReadRule marks the method as a read.
            string connectionString = string.Empty;
            try
            {
                if (!IsUsingDBRoute)
                {
                    return string.Empty;
                }
                string logUser = string.Empty;

                if (System.Web.HttpContext.Current != null &&
                    System.Web.HttpContext.Current.Session != null &&
                    System.Web.HttpContext.Current.Session["UserName"] != null &&
                    System.Web.HttpContext.Current.Session["UserID"] != null)
                {
                    logUser = "[" + System.Web.HttpContext.Current.Session["UserName"].ToString() + "(" +
                                            System.Web.HttpContext.Current.Session["UserID"] + ")]";
                }

                if (!string.IsNullOrEmpty(url) && url.ToLower().IndexOf("newseeserver.aspx") >= 0)
                {
                    if (url.ToLower().IndexOf("uploadfile=1") < 0)
                    {
                        string data = GetPackageDataString2();

                        // The decrypted package is written to the routine log on every service
                        // call that reaches this point.
                        logger.LogMessage("ObtelixServer请求报文:" + data);

                        JObject jdataRoot = JObject.Parse(data.Replace("\r\n", ""));

                        JToken jTokenPrecinctShortName_Head = jdataRoot.SelectToken("Request.Head." + PRECINCTSHORTNAME);

                        JToken jTokenNWCode = jdataRoot.SelectToken("Request.Head.NWCode");//接口代码

                        // NWCode must be present but, unlike in GetDBConfigConn, it is not looked
                        // up.
                        if (jTokenPrecinctShortName_Head != null && jTokenNWCode != null)
                        {
                            string subid = GetDBIDByPrecinctShortName(PublicFuction.CNullToStr(jTokenPrecinctShortName_Head));

                            // The ID must parse to a positive number; the empty string
                            // GetDBIDByPrecinctShortName returns for no match gives no connection.
                            if (PublicFuction.CNullToInt64(subid) > 0)
                            {
                                connectionString = GetServerConnString(subid, "", false);
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(connectionString))
                {
                    if (!string.IsNullOrEmpty(url) && (url.ToLower().IndexOf("newseeserver.aspx") >= 0
                        || url.ToLower().IndexOf("testonline.aspx") >= 0
                        || url.ToLower().IndexOf("download.aspx") >= 0
                        || url.ToLower().IndexOf("imgshow.aspx") >= 0
                        || url.ToLower().IndexOf("showfile.aspx") >= 0))
                    {
                        // A missing query value passes null, for which GetDBIDByPrecinctShortName
                        // returns an empty string without querying.
                        string subid = GetDBIDByPrecinctShortName(System.Web.HttpContext.Current.Request.QueryString[PRECINCTSHORTNAME]);

                        if (PublicFuction.CNullToInt64(subid) > 0)
                        {
                            connectionString = GetServerConnString(subid, "", false);
                        }
                    }
                }

            }
            catch (Exception exp)
            {
                // Failures are swallowed so GetConnectionString can go on to the history database
                // and later fallbacks.
                connectionString = "";
            }

            return connectionString;
        }

        /// <summary>
        /// 根据地产项目代码获取SubDBConfigID
        /// </summary>
        private static string GetDBIDByPrecinctShortName(string precinctShortName)
        {
            // Looks up the SubConnConfigID of the first non-CRM row (IsCrm=0) for the precinct
            // short name, passed as a parameter; returns an empty string when the name is empty or
            // no row matches, and callers parse the result as a number.
            string dbId = "";
            if (!string.IsNullOrEmpty(precinctShortName))
            {
                string sql = "SELECT * FROM dbo.Wygl_System_SubPrecinctConfig WITH(NOLOCK) WHERE PrecinctShortName=@PrecinctShortName and IsCrm=0";
                ParameterList parameterList = new ParameterList();
                parameterList.addParameter("@PrecinctShortName", SqlDbType.VarChar, 500, precinctShortName);
                DataTable dt = new DataTable();
                DataSource.Query(new SqlConnection(SysConfig.ConnectionString), sql, parameterList, dt);
                if (dt != null && dt.Rows.Count > 0)
                {
                    dbId = PublicFuction.CNullToStr(dt.Rows[0]["SubConnConfigID"]);
                }
            }
            return dbId;
        }


        /// <summary>
        /// Reads the stored connection for one database ID from the System_ParamValue rows of type
        /// 90100585 and passes it through PublicFuction.Decrypt. dbId is a long, so only digits
        /// reach the SQL text; when no row matches, an empty string is passed to Decrypt.
        /// </summary>
        public static string GetServerConnStringBySubDBID(long dbId)
        {
            string connstr = string.Empty;
            string sql = string.Format("select * from System_ParamValue WITH(NOLOCK) where ParamTypeID = 90100585 and ParamValueID = {0}", dbId);
            DataSet ds = ExecuteDataSet(SysConfig.ConnectionString, sql);

            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    connstr = PublicFuction.CNullToStr(dt.Rows[0]["ParamValue"]);
                }
            }

            return PublicFuction.Decrypt(connstr);
        }


        /// <summary>
        /// 根据明源工程代码获取对应的数据库连接
        /// </summary>
        /// <param name="mingYuanProject"></param>
        /// <returns></returns>
        private static string GetServerConnStringByMingYuanProj(string mingYuanProject)
        {
            // Two queries in one batch: the project code selects a DBAccessID from
            // Wygl_System_SubPrecinctDBAccess, which then selects the System_ParamValue row of
            // type 90100585 with that ID. With several rows for one project the variable keeps the
            // last value assigned; with none, @DBAccessID stays NULL and the second query returns
            // no row.
            logger.LogMessage("[DBAccessPageUrl.GetServerConnStringByMingYuanProj]ProjectMYID:" + mingYuanProject + "\r\n");
            string connstr = string.Empty;
            string sql = @"
            declare @DBAccessID int
            select @DBAccessID=DBAccessID from Wygl_System_SubPrecinctDBAccess a WITH(NOLOCK) where MingYuanProject=@MingYuanProject

            select ID,ParamValue from System_ParamValue a WITH(NOLOCK) 
            where ParamTypeID = 90100585 and ParamValueID = @DBAccessID";
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@MingYuanProject", SqlDbType.VarChar, 500, mingYuanProject);
            DataTable dt = new DataTable();
            DataSource.Query(new SqlConnection(SysConfig.ConnectionString), sql, parameterList, dt);

            // The stored value is decrypted before return; the chosen row ID is logged so the
            // routing decision can be traced.
            if (dt != null && dt.Rows.Count > 0)
            {
                connstr = PublicFuction.CNullToStr(dt.Rows[0]["ParamValue"]);
                logger.LogMessage("[DBAccessPageUrl.GetServerConnStringByMingYuanProj]DBAccessID:" + dt.Rows[0]["ID"] + "\r\n");

            }

            return PublicFuction.Decrypt(connstr);
        }

        /// <summary>
        /// 当前连接字符串
        /// </summary>
        public static string GetConnectionString()
        {
            // Entry point for the current request's connection string. The order is
            // request-derived partition, precinct partition, history database, session override,
            // OA interface codes, then page-URL routing, and the first non-empty answer wins.
            // Exceptions in the first three steps are logged and ignored; an exception in the
            // final page-URL lookup is logged with the user and rethrown.
            string url = "";



            try
            {

                // Without an HttpContext the URL stays empty, so every URL-based branch is skipped
                // and the result comes from GetServerConnString's defaults.
                if (System.Web.HttpContext.Current != null)
                {
                    url = System.Web.HttpContext.Current.Request.RawUrl;
                }

                //分库软件配置
                string conn = string.Empty;
                conn = GetDBConfigConn(url);
                if (!string.IsNullOrEmpty(conn))
                {
                    return conn;
                }

                //根据地产项目代码获取分区连接
                conn = GetDBConfigConnByPrecinctShortName(url);
                if (!string.IsNullOrEmpty(conn))
                {
                    return conn;
                }

                //历史数据库配置
                if (!string.IsNullOrEmpty(SysConfig.HistoryConnectionString))
                {
                    // The history database is considered only when
                    // SysConfig.HistoryConnectionString is set, and it is returned as stored, with
                    // no decryption. For the service endpoint the flag lives in Request.Data of
                    // the decrypted package and must be exactly "1".
                    if (!string.IsNullOrEmpty(url) && url.ToLower().IndexOf("newseeserver.aspx") >= 0)
                    {
                        //data合法且url包含newseeserver.aspx则返回历史库连接字符串
                        string data = GetPackageDataString();

                        JObject jdata = JObject.Parse(data.Replace("\r\n", ""));
                        JToken jtoken = jdata.SelectToken("Request.Data." + HISTORYDB_FLAG);

                        if (jtoken != null)
                        {
                            if ("1".Equals(jtoken.ToString()))
                            {
                                return SysConfig.HistoryConnectionString;
                            }
                        }
                    }
                    else
                    {
                        //根据请求参数配置历史库
                        if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Request[HISTORYDB_FLAG] != null)
                        {
                            // Request[...] searches the query string, form, cookies and server
                            // variables, so the flag can come from any of them.
                            if (System.Web.HttpContext.Current.Request[HISTORYDB_FLAG].Equals("1"))
                            {
                                return SysConfig.HistoryConnectionString;
                            }
                        }
                        else if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Request.Headers["Ajax-method"] != null)
                        {
                            //解决ajax调用参数不传数据问题
                            System.Web.HttpContext.Current.Request.InputStream.Seek(0, System.IO.SeekOrigin.Begin);
                            // For requests with an Ajax-method header the body is rewound, read in
                            // full, lower-cased and searched for ishistoryarchive set to 1 with
                            // either separator shown.
                            System.IO.StreamReader streamReader = new System.IO.StreamReader(System.Web.HttpContext.Current.Request.InputStream, System.Text.Encoding.UTF8);
                            string paramStr = streamReader.ReadToEnd();
                            if (!string.IsNullOrEmpty(paramStr))
                            {
                                paramStr = paramStr.ToLower();
                                if (paramStr.IndexOf("ishistoryarchive=1") > -1 || paramStr.IndexOf("ishistoryarchive∝1") > -1)
                                {
                                    return SysConfig.HistoryConnectionString;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and ignored; resolution continues below, where an unexpired CONN_ROUTE
                // session override is returned as stored before any other fallback.
                logsr.LogException("分库、分区、历史库获取异常！\r\n", ex);
            }

            //处理数据库路由
            if (CONN_ROUTE.IsRouteConn == true)
                return CONN_ROUTE.CONN_STRING;

            // The OA database is used only when both settings are present and the request is a
            // non-upload service call; ConnectionStringOA is stored encrypted and
            // ConnectionStringOA_NWCode is a comma-separated code list.
            string oaConn = ConfigurationManager.AppSettings["ConnectionStringOA"];
            string oaNWCode = ConfigurationManager.AppSettings["ConnectionStringOA_NWCode"];

            //处理OA查询对应的NWCode用OA数据库
            if (!string.IsNullOrEmpty(oaConn) && !string.IsNullOrEmpty(oaNWCode)
                && !string.IsNullOrEmpty(url) && url.ToLower().IndexOf("newseeserver.aspx") >= 0
                && url.ToLower().IndexOf("uploadfile=1") < 0)
            {
                string data = GetPackageDataString();

                // An empty body goes straight to the default connection.
                if (string.IsNullOrEmpty(data))
                {
                    return GetServerConnString();
                }
                JObject jdata = JObject.Parse(data.Replace("\r\n", ""));
                // Only the head is deserialised into Head; its NWCode is the value compared below.
                string head = jdata.SelectToken("Request.Head").ToString();

                RequestPackage package = new RequestPackage();
                package.Head = new Head();
                package.Head = JsonConvert.DeserializeObject<Head>(head);

                // Commas are added on both sides so only whole codes match: with the setting
                // "A01,A02" the code A01 matches, while A0 does not, because ",A0," is not found
                // in ",A01,A02,".
                if (("," + oaNWCode + ",").IndexOf("," + package.Head.NWCode + ",") >= 0)
                {
                    return PublicFuction.Decrypt(oaConn);
                }
                else
                {
                    return GetServerConnString();
                }
            }

            //未使用数据库路由时走原有模式
            if (!IsUsingDBRoute)
            {
                // Without routing, every remaining request gets GetServerConnString's defaults.
                return GetServerConnString();
            }

            //未确定当前数据库时走默认连接
            if (DBAccessID <= 0)
            {
                // DBAccessID reads Session["DBAccessID"]; before a database is chosen at login, or
                // without a session, it is 0 and the default is used.
                return GetServerConnString();
            }


            // GetPageURL prefers the ParentDBPageUrl query value, so a child request is routed by
            // the page that opened it.
            string pageURL = GetPageURL();
            try
            {
                // Matches the page path and its parent folders against the cached table for the
                // session's database or database 1 and takes the most specific row.
                string queryConnStr = GetConnectionStringByCache(pageURL, DBAccessID.ToString());

                return queryConnStr;
            }
            catch (Exception e)
            {
                // The pageURL variable is reused to hold the user text for the log message.
                pageURL = string.Format("[{0}]({1})", BelleRia.Ado.SystemUsers.UserName, BelleRia.Ado.SystemUsers.UserID);
                logsr.LogException(pageURL + "\r\n", e);
                throw e;
            }


        }

        /// <summary>
        /// 当前连接的数据库ID
        /// </summary>
        public static long DBAccessID
        {
            // 0 when there is no context, no session, or the session value is missing or empty;
            // otherwise the session value converted to a long.
            get
            {
                if (System.Web.HttpContext.Current != null &&
                    System.Web.HttpContext.Current.Session != null &&
                    System.Web.HttpContext.Current.Session["DBAccessID"] != null
                    && !string.IsNullOrEmpty(System.Web.HttpContext.Current.Session["DBAccessID"].ToString()))
                {
                    return PublicFuction.CNullToInt64(System.Web.HttpContext.Current.Session["DBAccessID"]);
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// 返回当前页面地址
        /// </summary>
        /// <returns></returns>
        public static string GetPageURL()
        {
            // Returns a site-relative path for page-URL routing: the decoded ParentDBPageUrl with
            // this host's scheme and authority removed, else Request.RawUrl, or an empty string if
            // anything throws, for example outside a request.
            try
            {
                //这个页面访问的数据库的部分，需要用ParentDBPageUrl作URL
                if (System.Web.HttpContext.Current.Request.QueryString != null &&
                    !string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.QueryString["ParentDBPageUrl"]))
                {
                    string parentDBPageUrl = System.Web.HttpUtility.UrlDecode(System.Web.HttpContext.Current.Request.QueryString["ParentDBPageUrl"]).Replace("http://" + System.Web.HttpContext.Current.Request.Url.Authority, "");

                    //解决https切http问题
                    if (parentDBPageUrl.LastIndexOf("https://") >= 0)
                    {
                        parentDBPageUrl = System.Web.HttpUtility.UrlDecode(System.Web.HttpContext.Current.Request.QueryString["ParentDBPageUrl"]).Replace("https://" + System.Web.HttpContext.Current.Request.Url.Authority, "");
                    }

                    return parentDBPageUrl;
                }

                return System.Web.HttpContext.Current.Request.RawUrl;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 服务请求报文
        /// </summary>
        private static string GetPackageDataString()
        {
            // Reads the whole request body from the start, URL-decodes it and decrypts it with the
            // key from GetServerConfig; an empty body gives an empty string.
            byte[] abMessage = new byte[System.Web.HttpContext.Current.Request.InputStream.Length];

            System.Web.HttpContext.Current.Request.InputStream.Seek(0, System.IO.SeekOrigin.Begin);
            System.Web.HttpContext.Current.Request.InputStream.Read(abMessage, 0, abMessage.Length);

            string dataDecrypt = Encoding.UTF8.GetString(abMessage);
            // '+' and spaces are escaped first because UrlDecode turns '+' into a space, which
            // would corrupt the Base64 text; e.g. 'ab+c%3D' becomes 'ab+c=' instead of 'ab c='.
            dataDecrypt = dataDecrypt.Replace("+", "%2B").Replace(" ", "%20");

            string strRec = System.Web.HttpContext.Current.Server.UrlDecode(dataDecrypt);
            // The key is fetched before the empty check, so GetServerConfig may query the database
            // even for an empty body.
            string key = GetServerConfig();

            if (string.IsNullOrEmpty(strRec))
            {
                return string.Empty;
            }

            // Decrypt_NwServer returns its input unchanged when decryption fails, so callers may
            // receive text that was never decrypted.
            strRec = Decrypt_NwServer(strRec, key);

            return strRec;
        }


        /// <summary>
        /// 服务请求报文
        /// </summary>
        private static string GetPackageDataString2()
        {
            // Same steps as GetPackageDataString; GetDBConfigConn,
            // GetDBConfigConnByPrecinctShortName and GetAllDBAccessIDByDBType call this copy.
            byte[] abMessage = new byte[System.Web.HttpContext.Current.Request.InputStream.Length];

            System.Web.HttpContext.Current.Request.InputStream.Seek(0, System.IO.SeekOrigin.Begin);
            System.Web.HttpContext.Current.Request.InputStream.Read(abMessage, 0, abMessage.Length);

            string dataDecrypt = Encoding.UTF8.GetString(abMessage);
            dataDecrypt = dataDecrypt.Replace("+", "%2B").Replace(" ", "%20");

            string strRec = System.Web.HttpContext.Current.Server.UrlDecode(dataDecrypt);
            string key = GetServerConfig();

            if (string.IsNullOrEmpty(strRec))
            {
                return string.Empty;
            }

            strRec = Decrypt_NwServer(strRec, key);

            return strRec;
        }


        /// <summary>
        /// Cached decryption key shared by all requests; empty until GetServerConfig first runs.
        /// </summary>
        static string _GetServerConfig = string.Empty;
        public static string GetServerConfig()
        {
            // Loads EncryptKey from the first row of System_ServerConfig once, trimmed; when the
            // table is empty or the value blank, a fixed 32-character key is stored instead so
            // decryption still has a key. Once non-empty the value is never reloaded.
            if (string.IsNullOrEmpty(_GetServerConfig))
            {
                DataSet dsPageUrl = ExecuteDataSet(SysConfig.ConnectionString,
                    @"SELECT EncryptKey FROM System_ServerConfig with(nolock)");
                if (dsPageUrl.Tables.Count > 0)
                {
                    DataTable dt = dsPageUrl.Tables[0];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        _GetServerConfig = dt.Rows[0]["EncryptKey"].ToString().Trim();
                    }
                }
                if (string.IsNullOrEmpty(_GetServerConfig))
                    _GetServerConfig = "01234567890123456789012345678901";//缺少默认值时则指定默认值，以避免报错影响正常通讯
            }

            return _GetServerConfig;
        }


        /// <summary>
        /// 取得数据库的配置，用户登陆之后，根据当前路由条件，取得授权的库
        /// </summary>
        /// <returns></returns>
        public DBAccess[] GetDBAccessAll()
        {
            // Builds one DBAccess per System_ParamValue row of type 90100585 in OrderID order,
            // keeping the still-encrypted ParamValue in ConnStr and setting every DBType to
            // DBTypeEnum.资源资产管理系统. Nothing is cached here; GetDBAccess keeps the result in the
            // ASP.NET cache. long.Parse throws on a non-numeric ParamValueID.
            List<DBAccess> rtnDBAccess = new List<DBAccess>();
            DataSet dsPageUrl = ExecuteDataSet(SysConfig.ConnectionString,
                "select * from System_ParamValue WITH(NOLOCK) where ParamTypeID=90100585 Order by OrderID ");

            foreach (DataRow dr in dsPageUrl.Tables[0].Rows)
            {
                DBAccess db = new DBAccess();
                db.DBAccessID = long.Parse(dr["ParamValueID"].ToString());
                db.DBAccessName = dr["ParamValueName"].ToString();
                db.ConnStr = dr["ParamValue"].ToString();
                db.DBType = (int)DBTypeEnum.资源资产管理系统;
                rtnDBAccess.Add(db);
            }
            return rtnDBAccess.ToArray();
        }

        /// <summary>
        /// Application-wide cache for GetNewDBAccessAll, filled once and shared by all users.
        /// </summary>
        public static List<DBAccess> _dbList = new List<DBAccess>();//数据库连接不变，用静态保存
        public static DBAccess[] GetNewDBAccessAll()
        {
            // A non-empty list is returned as a new array; an empty query result leaves the list
            // empty, so the query runs again on the next call.
            if (_dbList.Count > 0)
            {
                return _dbList.ToArray();
            }

            DataSet dsPageUrl = ExecuteDataSet(SysConfig.ConnectionString,
                @"Select 
                    A.ParamValueID,A.ParamValueName,A.ParamValue
                From System_ParamValue A WITH(NOLOCK) 				
                Where A.ParamTypeID='90100585' 
                Order by A.OrderID ");
            // Unlike GetDBAccessAll, DBType is left at its default here.
            foreach (DataRow dr in dsPageUrl.Tables[0].Rows)
            {
                DBAccess db = new DBAccess();
                db.DBAccessID = long.Parse(dr["ParamValueID"].ToString());
                db.DBAccessName = dr["ParamValueName"].ToString();
                db.ConnStr = dr["ParamValue"].ToString();
                _dbList.Add(db);
            }
            return _dbList.ToArray();
        }

        /// <summary>
        /// Cache for GetDBAccessUnionAll, filled the same way as _dbList.
        /// </summary>
        public static List<DBAccess> _dbListUnionAll = new List<DBAccess>();//数据库连接不变，用静态保存
        /// <summary>
        /// 取得数据库的配置，当前系统内的所有数据库
        /// </summary>
        /// <returns></returns>
        public DBAccess[] GetDBAccessUnionAll()
        {
            if (_dbListUnionAll.Count > 0)
            {
                return _dbListUnionAll.ToArray();
            }

            // Rows come from GetDBAccessDT, so a database appears as a main entry with DBType 1
            // and again for each System_DBModule row that points at it.
            DataTable dtRst = GetDBAccessDT();
            foreach (DataRow dr in dtRst.Rows)
            {
                DBAccess db = new DBAccess();
                db.DBAccessID = long.Parse(dr["DBAccessID"].ToString());
                db.DBAccessName = dr["DBAccessName"].ToString();
                db.ConnStr = dr["ConnStr"].ToString();
                db.DBType = PublicFuction.CNullToInt(dr["DBType"]);
                _dbListUnionAll.Add(db);
            }
            return _dbListUnionAll.ToArray();
        }

        /// <summary>
        /// 取得数据库的配置，当前系统内的所有数据库
        /// </summary>
        /// <returns></returns>
        public DataTable GetDBAccessDT()
        {
            // UNION merges the main database rows (DBType 1) with module databases; module names
            // are the main database name plus a suffix chosen by DBType 2 or any other value, and
            // UNION drops rows identical in all columns. Results are ordered by DBAccessID.
            string query = @"
SELECT * FROM (
    SELECT 
        ParamValue as ConnStr,
        ParamValueID as DBAccessID,
        ParamValueName as DBAccessName,
        1 as DBType
    FROM System_ParamValue WITH(NOLOCK) where ParamTypeID='90100585'
) T1
UNION 
SELECT * FROM (
    SELECT 
        DBConn as ConnStr,
        DBAccessID,
        ISNULL(P.ParamValueName,'')+'_'+CASE DBType WHEN 2 THEN '资产' ELSE '其它' END as DBAccessName,
        DBType
    FROM System_DBModule M WITH (NOLOCK)
    LEFT JOIN System_ParamValue P WITH (NOLOCK) ON M.DBAccessID=P.ParamValueID AND P.ParamTypeID='90100585'
) T2
Order by DBAccessID
";
            DataSet dsPageUrl = ExecuteDataSet(SysConfig.ConnectionString, query);
            return dsPageUrl.Tables[0];
        }

        public static DBAccess[] _dbListAllDB = new List<DBAccess>().ToArray();
        /// <summary>
        /// 取得连接地址，当前系统内的所有数据库
        /// </summary>
        /// <returns></returns>
        public static DBAccess[] GetNewDBAccessAllDB()
        {
            // Holds connection strings only; returned as the same array once it is non-empty.
            if (_dbListAllDB != null && _dbListAllDB.Length > 0)
            {
                return _dbListAllDB;
            }

            List<DBAccess> rtnDBAccess = new List<DBAccess>();
            // UNION takes its column names from the first SELECT, so module connection strings are
            // also read from the ParamValue column below; duplicate strings appear once.
            DataSet dsPageUrl = ExecuteDataSet(SysConfig.ConnectionString, @"select ParamValue from System_ParamValue WITH(NOLOCK) where ParamTypeID = '90100585'
            union 
            select DBConn from System_DBModule
            ");
            foreach (DataRow dr in dsPageUrl.Tables[0].Rows)
            {
                DBAccess db = new DBAccess();
                db.ConnStr = dr["ParamValue"].ToString();
                rtnDBAccess.Add(db);
            }
            _dbListAllDB = rtnDBAccess.ToArray();
            return _dbListAllDB;
        }

        /// <summary>
        /// 检查当前页面连接的数据库的DBType 与数据库配置是否匹配
        /// </summary>
        /// <returns></returns>
        public static List<DBAccessPageUrlEntity> GetAllDBAccessIDByDBType()
        {
            // Lists the partitions a query for this request should run against. Without a request,
            // a URL or routing it returns one default entry for database 1. For service calls the
            // NWCode entry can supply the type or force the default; otherwise the page URL or
            // ParentDBPageUrl selects the type. With a type, all cached entries of that type with
            // DBID above 1 are returned, one per DBID and read flag; without one, the default
            // entry.
            List<DBAccessPageUrlEntity> dbAccessIDList = new List<DBAccessPageUrlEntity>();

            int dbType = 0;
            string url = string.Empty;
            string parentDBPageUrl = string.Empty;

            if (System.Web.HttpContext.Current == null || System.Web.HttpContext.Current.Request == null || string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.RawUrl) || !IsUsingDBRoute)
            {
                // The default entry: database 1, DBTypeEnum.资源资产管理系统, master.
                dbAccessIDList.Add(new DBAccessPageUrlEntity { DBType = (int)DBTypeEnum.资源资产管理系统, DBID = 1, isRead = false });
                logger.LogMessage("ObtelixServer请求报文,当前请求为NULL，当前IsUsingDBRoute" + (IsUsingDBRoute ? "1" : "0"));
                return dbAccessIDList;
            }

            url = System.Web.HttpContext.Current.Request.RawUrl;

            if (!string.IsNullOrEmpty(url) && url.ToLower().IndexOf("newseeserver.aspx") >= 0)
            {
                string data = GetPackageDataString2();

                // A body that does not parse as JSON throws to the caller from here.
                JObject jdataRoot = JObject.Parse(data.Replace("\r\n", ""));

                JToken jtokenDataConfig = jdataRoot.SelectToken("Request.Head." + DBCONFIG_FLAG);
                JToken jTokenNWCode = jdataRoot.SelectToken("Request.Head.NWCode");
                JToken jTokenModuleId = jdataRoot.SelectToken("Request.Head." + MODULE_ID);
                
                JToken jTokenPrecinctShortName_Head = jdataRoot.SelectToken("Request.Head." + PRECINCTSHORTNAME);

                logger.LogMessage("ObtelixServer请求报文,SubDBConfigID Int:" + PublicFuction.CNullToInt(jtokenDataConfig) + ",SubDBConfigID Str:" + PublicFuction.CNullToStr(jtokenDataConfig)
                    + ",NWCode:" + PublicFuction.CNullToStr(jTokenNWCode) + "");

                if (jTokenNWCode != null)
                {
                    // NSH fixes the type before the NWCode entry is consulted; the entry's own
                    // type is used only while dbType is still 0.
                    if (jTokenModuleId != null && jTokenModuleId.ToString() == "NSH")
                    {
                        dbType = (int)DBTypeEnum.固定资产信息系统;
                    }

                    //数据库类型 一级缓存
                    DBAccessPageUrlEntity dbPageUrlEntity = GetDBAccessPageUrlCache(jTokenNWCode.ToString());
                    if (dbPageUrlEntity != null)
                    {
                        if (dbType == 0)
                            dbType = dbPageUrlEntity.DBType;//数据库类型

                        // A DBAccessID of 0 on the NWCode entry means a single default target,
                        // keeping that entry's read flag.
                        if (dbPageUrlEntity.DBID == 0)//0表示不分区 走默认
                        {
                            dbAccessIDList.Add(new DBAccessPageUrlEntity { DBType = (int)DBTypeEnum.资源资产管理系统, DBID = 1, isRead = dbPageUrlEntity.isRead });
                            return dbAccessIDList;
                        }
                    }
                }

            }


            //DBType检查
            if (dbType == 0)
            {
                // No type yet: it is derived from the page address, using ParentDBPageUrl with the
                // host prefix removed, as in GetPageURL, when present.
                bool HasParentDBPageUrl = false;

                if (System.Web.HttpContext.Current.Request.QueryString != null &&
                    !string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.QueryString["ParentDBPageUrl"]))
                {
                    parentDBPageUrl = System.Web.HttpUtility.UrlDecode(System.Web.HttpContext.Current.Request.QueryString["ParentDBPageUrl"]).Replace("http://" + System.Web.HttpContext.Current.Request.Url.Authority, "");

                    //解决https切http问题
                    if (parentDBPageUrl.LastIndexOf("https://") >= 0)
                    {
                        parentDBPageUrl = System.Web.HttpUtility.UrlDecode(System.Web.HttpContext.Current.Request.QueryString["ParentDBPageUrl"]).Replace("https://" + System.Web.HttpContext.Current.Request.Url.Authority, "");
                    }

                    HasParentDBPageUrl = true;
                }

                // The lookup after this takes the first cached entry whose PageUrl occurs anywhere
                // in url, query string included, in table order rather than by length; e.g. an
                // entry '/Crm/' matches '/Crm/House/List.aspx?id=1'.
                url = HasParentDBPageUrl ? parentDBPageUrl : url;

                //数据库类型 一级缓存
                DBAccessPageUrlEntity dbPageUrlEntity = GetDBAccessPageUrlCache().Find(x => url.Contains(x.PageUrl));
                if (dbPageUrlEntity != null)
                {
                    dbType = dbPageUrlEntity.DBType;
                }

            }

            if (dbType != 0)
            {
                try
                {
                    // Keeps entries of the chosen type with DBID above 1 and collapses duplicates
                    // by DBID and read flag; e.g. entries (3, read), (3, read), (3, write), (5,
                    // write) give three results. The list is empty when only database 1 exists for
                    // the type.
                    dbAccessIDList = GetDBAccessPageUrlCache().FindAll(p => p.DBType == dbType).FindAll(p => p.DBID > 1).GroupBy(o => new { DBID = o.DBID, isRead = o.isRead }).Select(g => g.First()).ToList();//防止多个配置同一个数据库产生重复值
                }
                catch
                {
                    // Any failure in that query is replaced by an exception with a fixed message.
                    throw new Exception("配置了无法获取的分区");
                }
            }
            else
            {
                // No type could be found, so the single default entry is returned.
                dbAccessIDList.Add(new DBAccessPageUrlEntity { DBType = (int)DBTypeEnum.资源资产管理系统, DBID = 1, isRead = false });
            }

            return dbAccessIDList;
        }

        /// <summary>
        /// 保存分学数据库
        /// </summary>
        /// <returns></returns>
        public static DBAccess[] GetSegmentDbAccess()
        {
            // With UsingDBAccess set to 1 the segment databases are all entries except ID 1; for
            // any other value, 2 included, only ID 1 is returned. Entries come from the cached
            // GetNewDBAccessAll list.
            bool isSplitScheme = (configValue == 1);

            var dbAccessList = GetNewDBAccessAll();

            if (isSplitScheme)
            {
                //分库方案 物业版本对应的数据（1）排除 其余库均属于分库
                return dbAccessList.Where(t => t.DBAccessID != 1L).ToArray();
            }
            else
            {
                //非分库方案 物业版本对应的数据（1）属于分库
                return dbAccessList.Where(t => t.DBAccessID == 1L).ToArray();
            }
        }

        #region 不用修改的
        /// <summary>
        /// 登陆时用，查询当前用户可访问的数据库列表，
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <returns></returns>
        public DBAccess[] GetDBAccessByUserID(long userID)
        {
            // Login helper: keeps only databases in which ContainDBAccess finds the user, flags
            // the one saved in System_UserPermission, and if that one is not among them flags the
            // first and stores its ID in Session["DBAccessID"]. The entries come from the shared
            // GetNewDBAccessAll cache, and IsChecked is written on them.
            DBAccess[] dbAll = GetNewDBAccessAll();
            long checkDBAccessID = GetCheckedDBAccess(userID);

            List<DBAccess> rtn = new List<DBAccess>();
            bool isCheckedDBAccess = false;
            foreach (DBAccess db in dbAll)
            {
                if (ContainDBAccess(userID, db))
                {
                    if (checkDBAccessID == db.DBAccessID)
                    {
                        isCheckedDBAccess = true;
                        db.IsChecked = 1;
                    }
                    else
                    {
                        db.IsChecked = 0;
                    }
                    rtn.Add(db);
                }


            }
            // When the saved choice matches, the session is left unchanged; e.g. saved 3 with
            // accessible [2, 3] flags 3, while saved 7 flags 2 and sets the session to 2.
            if (!isCheckedDBAccess && rtn.Count > 0)
            {
                rtn[0].IsChecked = 1;
                System.Web.HttpContext.Current.Session["DBAccessID"] = rtn[0].DBAccessID;
            }

            return rtn.ToArray();
        }

        /// <summary>
        /// 取得用户选择的数连接
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public long GetCheckedDBAccess(long userID)
        {
            // TOP 1 without ORDER BY: with several permission rows for the user any one may be
            // returned; 0 means nothing is saved.
            DataSet ds = ExecuteDataSet(SysConfig.ConnectionString,
                "select Top 1 DBAccessID from System_UserPermission WITH(NOLOCK) where UserID='" + userID + "'");
            long rt = 0;
            if (ds.Tables[0].Rows.Count > 0)
            {
                rt = PublicFuction.CNullToInt64(ds.Tables[0].Rows[0][0]);
            }

            return rt;
        }


        /// <summary>
        /// 保存用户选择的数据库
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="dBAccessID"></param>
        public void SetCheckedDBAccess(long userID, long dBAccessID)
        {
            // Updates every permission row of the user and discards the SELECT @@ROWCOUNT result;
            // nothing is inserted when the user has no row.
            ExecuteDataSet(SysConfig.ConnectionString,
                "update System_UserPermission set DBAccessID=" + dBAccessID + " where UserID='" + userID + "' select @@ROWCOUNT");
        }

        /// <summary>
        /// 取得当前用户连接的数据库
        /// </summary>
        /// <returns></returns>
        public DBAccess GetDBAccess()
        {
            // Finds Session["DBAccessID"] in the GetDBAccessAll list, kept in the ASP.NET cache
            // under DBAccessAll without expiry; returns null when no entry matches.
            long dbAccessID = PublicFuction.CNullToInt64(System.Web.HttpContext.Current.Session["DBAccessID"]);
            if (System.Web.HttpContext.Current.Cache["DBAccessAll"] == null)
            {
                System.Web.HttpContext.Current.Cache["DBAccessAll"] = GetDBAccessAll();
            }
            DBAccess[] dbAll = System.Web.HttpContext.Current.Cache["DBAccessAll"] as DBAccess[];
            foreach (DBAccess db in dbAll)
            {
                if (db.DBAccessID == dbAccessID)
                {
                    return db;
                }
            }

            return null;
        }

        /// <summary>
        /// 取得主库的连接字符串
        /// </summary>
        /// <returns></returns>
        public string GetMainServer()
        {
            string connectionString = string.Empty;
            // In the split scheme the main server is stored as parameter row 1 and decrypted;
            // otherwise the main server is SysConfig.ConnectionString as configured.
            if (configValue == 1)
            {
                const string sql = "SELECT ParamValue FROM dbo.System_ParamValue WITH(NOLOCK) WHERE ParamTypeID = 90100585 AND ParamValueID = '1'";
                DataTable dataTable = new DataTable();
                DataSource.Query(sql, null, dataTable);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    connectionString = PublicFuction.CNullToStr(dataTable.Rows[0]["ParamValue"]);
                }
                return PublicFuction.Decrypt(connectionString);
            }
            else
            {
                return SysConfig.ConnectionString;
            }
        }


        /// <summary>
        /// 根据数据库ID取得数连接
        /// </summary>
        /// <param name="dbId"></param>
        /// <returns></returns>
        public string GetServerConnStringByDBID(int dbId)
        {
            string connstr = string.Empty;
            // Returns the stored value as read, without decrypting, unlike
            // GetServerConnStringBySubDBID; empty when no row matches.
            string sql = string.Format("select ParamValue from System_ParamValue WITH(NOLOCK) where ParamTypeID = 90100585 and ParamValueID = {0}", dbId);
            DataTable dataTable = new DataTable();
            DataSource.Query(new SqlConnection(SysConfig.ConnectionString), sql, null, dataTable);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                connstr = PublicFuction.CNullToStr(dataTable.Rows[0]["ParamValue"]);
            }
            return connstr;
        }

        /// <summary>
        /// 验证指定的数据库中用户是否有数据
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        private bool ContainDBAccess(long userID, DBAccess db)
        {
            // User 1 sees every database without a query. For others the stored connection is
            // decrypted and CRM_OperatorHouse in that database is searched for the user's ID; a
            // database that cannot be reached throws from ExecuteDataSet.
            if (userID == 1)
            {
                return true;
            }
            string cnn = PublicFuction.Decrypt(db.ConnStr);//已加密进行解密

            DataSet ds = ExecuteDataSet(cnn, "select Top 1 1 from CRM_OperatorHouse  WITH(NOLOCK) where OperatorCode='" + userID + "'");

            return ds.Tables[0].Rows.Count > 0;
        }



        #endregion

        #region ExecuteDataSet

        /// <summary>
        /// 返回一个数据集 根据SQL 和connectionString
        /// </summary>
        /// <param name="connectionString">数据库连接</param>
        /// <param name="sql">查询的sql语句</param>
        /// <returns>返回Dataset</returns>
        private static DataSet ExecuteDataSet(string connectionString, string sql)
        {
            // Runs one text command on a new connection, fills a DataSet with every result set,
            // logs the SQL with its server and database, and closes the connection in finally. On
            // error the SQL is logged with the exception and the exception is rethrown.
            SqlConnection _SqlConnection = null;
            try
            {
                _SqlConnection = new SqlConnection(connectionString);
                if (_SqlConnection.State == ConnectionState.Closed)
                    _SqlConnection.Open();
                SqlCommand cmd = new SqlCommand(sql, _SqlConnection);
                cmd.CommandType = CommandType.Text;
                SqlDataAdapter _SqlDataAdapter = new SqlDataAdapter(cmd);
                DataSet _DataSet = new DataSet();
                _SqlDataAdapter.Fill(_DataSet);

                WriteLog("OK.txt", connectionString, sql, null);

                return _DataSet;//返回DataSet
            }
            catch (Exception ex)
            {
                WriteLog("Error.txt", connectionString, sql, ex);
                throw ex;
            }
            finally
            {
                if (_SqlConnection != null && _SqlConnection.State == ConnectionState.Open)
                {
                    _SqlConnection.Close();
                    _SqlConnection.Dispose();//释放对象
                }
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="connectionString"></param>
        /// <param name="sql"></param>
        /// <param name="e"></param>
        public static void WriteLog(string fileName, string connectionString, string sql, Exception e = null)
        {
            // Prefixes the message with the session user name and ID when both exist; the
            // connection string is cut down by GetServerDB before logging. With an exception the
            // entry goes to logger_Err, otherwise to logger.
            string logUser = string.Empty;

            if (System.Web.HttpContext.Current != null &&
                System.Web.HttpContext.Current.Session != null &&
                System.Web.HttpContext.Current.Session["UserName"] != null &&
                System.Web.HttpContext.Current.Session["UserID"] != null)
            {
                logUser = "[" + System.Web.HttpContext.Current.Session["UserName"].ToString() + "(" +
                                        System.Web.HttpContext.Current.Session["UserID"] + ")]";
            }

            string Msg = logUser + "  数据库:" + GetServerDB(connectionString) + "   SQL：" + sql + "\r\n";
            if (e != null)
            {
                logger_Err.LogException(Msg, e);
            }
            else
            {
                logger.LogMessage(Msg);
            }


        }

        /// <summary>
        /// 切图连接字符串Host,InitialCatalog
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        private static string GetServerDB(string connectionString)
        {
            // Keeps only the segments containing server= or database=, lowercased; e.g.
            // 'Server=db1;Database=Crm;User ID=u;Password=p' gives 'server=db1;database=crm;'.
            // Strings written with Data Source or Initial Catalog give an empty result.
            string[] strArr = connectionString.ToLower().Split(';');
            string ReturnStr = string.Empty;
            foreach (string item in strArr)
            {
                if (item.IndexOf("server=") >= 0)
                {
                    ReturnStr += item + ";";
                }
                if (item.IndexOf("database=") >= 0)
                {
                    ReturnStr += item + ";";
                }
            }
            return ReturnStr;
        }
        #endregion

        #region 相关方法


        /// <summary>
        /// 根据页面的URL，转换成查询条件
        /// </summary>
        /// <returns></returns>
        private static string ConvertCondition(string pageUrl, string dbTableName)
        {
            //去除系统根目录
            string sysRootPath = System.Web.HttpRuntime.AppDomainAppVirtualPath;
            // Turns a page path into a DataTable.Select filter that matches the path itself or any
            // parent folder ending in '/'. The virtual root is stripped only when the application
            // is not at '/', that is when the root path is longer than one character.
            if (sysRootPath.Length > 1)
            {
                if (pageUrl.IndexOf(sysRootPath) == 0)
                {
                    pageUrl = pageUrl.Substring(sysRootPath.Length);
                }
            }

            // Paths under /ajaxpro/webroot encode the page as dotted names and are rewritten to a
            // path, e.g. '/ajaxpro/webroot.crm.list,webroot.ashx' becomes
            // '/crm.list,webroot.ashx', then '/crm/list,webroot/ashx', then '/crm/list.aspx'.
            if (pageUrl.ToLower().IndexOf("/ajaxpro/webroot", 0) == 0)
            {
                pageUrl = pageUrl.ToLower();
                //处理ajaxpro路由问题
                pageUrl = pageUrl.Replace("/ajaxpro/webroot.", "/");
                pageUrl = pageUrl.Replace('.', '/');
                pageUrl = pageUrl.Replace(",webroot/ashx", ".aspx");
            }
            else
            {
                // Other paths lose their query string.
                pageUrl = pageUrl.Split(new char[] { '?' })[0];
            }

            dbTableName = string.IsNullOrEmpty(dbTableName) ? "" : dbTableName + ".";

            // Single quotes are doubled so the value stays one string literal in the filter
            // expression.
            string condition = dbTableName + "PageUrl='" + pageUrl.Replace("'", "''") + "'";

            // Each pass cuts the last segment and adds that folder with a trailing slash:
            // '/Crm/House/List.aspx' gives PageUrl='/Crm/House/List.aspx' Or PageUrl='/Crm/House/'
            // Or PageUrl='/Crm/' Or PageUrl='/'. The loop ends when the path is empty or has no
            // slash.
            while (!string.IsNullOrEmpty(pageUrl) && pageUrl.IndexOf('/') >= 0)
            {
                pageUrl = pageUrl.Substring(0, pageUrl.LastIndexOf('/'));

                condition += " Or " + dbTableName + "PageUrl='" + pageUrl.Replace("'", "''") + "/'";
            }

            // The leading ' and' lets callers append this after ' 1=1'.
            return " and (" + condition + ")";
        }

        /// <summary>
        /// 页面路径转为sql查询条件
        /// </summary>
        /// <returns></returns>
        private static string ConvertConditionNew(string pageUrl)
        {
            // Builds the same filter as ConvertCondition without a table prefix or the ajax path
            // rewrite, but first strips this host's http and https prefix so full URLs can be
            // passed.
            pageUrl = pageUrl.Replace("http://" + System.Web.HttpContext.Current.Request.Url.Authority, "");
            pageUrl = pageUrl.Replace("https://" + System.Web.HttpContext.Current.Request.Url.Authority, "");

            //去除系统根目录
            string sysRootPath = System.Web.HttpRuntime.AppDomainAppVirtualPath;
            if (sysRootPath.Length > 1)
            {
                int iPathIndex = pageUrl.IndexOf(sysRootPath);
                if (iPathIndex == 0)
                {
                    pageUrl = pageUrl.Substring(iPathIndex + sysRootPath.Length);
                }
            }

            pageUrl = pageUrl.Split(new char[] { '?' })[0];

            string condition = "PageUrl='" + pageUrl.Replace("'", "''") + "'";

            while (!string.IsNullOrEmpty(pageUrl) && pageUrl.IndexOf('/') >= 0)
            {
                pageUrl = pageUrl.Substring(0, pageUrl.LastIndexOf('/'));
                condition += " Or PageUrl='" + pageUrl.Replace("'", "''") + "/'";
            }

            return " and (" + condition + ")";
        }


        /// <summary>
        /// 取得URL访问时和数据库对应缓存
        /// </summary>
        /// <returns></returns>
        private static List<DBAccessPageUrlEntity> GetDBAccessPageUrlCache()
        {
            // Builds the typed entry list once from GetDBAccessPageUrlAllByCache under _lock. A
            // loaded list is returned as the same shared instance, so callers must not change it;
            // an empty table leaves it empty and the build is retried on the next call.
            lock (_lock)
            {
                if (dBAccessPageUrlCache != null && dBAccessPageUrlCache.Count > 0)
                {
                    return dBAccessPageUrlCache;
                }

                dBAccessPageUrlCache = new List<DBAccessPageUrlEntity>();

                DataTable dt = GetDBAccessPageUrlAllByCache();

                DBAccessPageUrlEntity PageUrlEntity;

                foreach (DataRow dr in dt.Rows)
                {
                    // Values are read by the column aliases of the cache query; isRead is true for
                    // any positive value.
                    PageUrlEntity = new DBAccessPageUrlEntity
                    {
                        PageUrl = PublicFuction.CNullToStr(dr["PageUrl"]),
                        DBType = PublicFuction.CNullToInt(dr["DBType"]),
                        DBID = PublicFuction.CNullToInt(dr["DBAccessID"]),
                        isRead = (PublicFuction.CNullToInt(dr["isRead"]) > 0) ? true : false
                    };
                    dBAccessPageUrlCache.Add(PageUrlEntity);

                }
            }
            return dBAccessPageUrlCache;
        }

        /// <summary>
        /// Returns the first entry whose PageUrl equals the given text after trimming and
        /// lower-casing both, or null. Service calls pass their NWCode here, so NWCodes and page
        /// paths share the PageUrl column.
        /// </summary>
        private static DBAccessPageUrlEntity GetDBAccessPageUrlCache(string PageURL)
        {
            List<DBAccessPageUrlEntity> _dbAccessPageUrlEntity = GetDBAccessPageUrlCache();

            foreach (var t in _dbAccessPageUrlEntity)
            {
                if (t != null && t.PageUrl.ToLower().Trim().Equals(PageURL.ToLower().Trim()))
                {
                    return t;
                }
            }

            return null;
        }

        private static DataTable GetDBAccessPageUrlAllByCache()
        {
            // Three levels are tried: the static table, then the ASP.NET cache entry
            // DBAccessPageUrlAll, then the database. A table with no rows counts as missing at
            // each level.
            if (DBAccessPageUrlCache != null && DBAccessPageUrlCache.Rows.Count > 0)
            {
                return DBAccessPageUrlCache;
            }

            if (System.Web.HttpContext.Current.Cache["DBAccessPageUrlAll"] != null)
            {
                DBAccessPageUrlCache = System.Web.HttpContext.Current.Cache["DBAccessPageUrlAll"] as DataTable;
                if (DBAccessPageUrlCache != null && DBAccessPageUrlCache.Rows.Count > 0)
                {
                    return DBAccessPageUrlCache;
                }
            }

            // The cache entry depends on Web.config, so editing that file removes the ASP.NET
            // cache entry; the static field is not cleared by it.
            System.Web.Caching.CacheDependency fileDependency = new System.Web.Caching.CacheDependency(System.Web.HttpRuntime.AppDomainAppPath + "Web.config");
            // Three row sets: page rows, whose DBAccessID comes from the page row for
            // DBTypeEnum.资源资产管理系统 and otherwise from each System_DBModule row of the same type;
            // one pseudo row per module under PageUrl 'System_DBModule'; and one per main database
            // under 'System_ParamValue'. The pseudo rows give GetAllDBAccessIDByDBType every DBID
            // of a type.
            DataSet dsPageUrl = ExecuteDataSet(SysConfig.ConnectionString, @"
select 
A.PageUrl,A.DBType,case when A.DBType="+(int)DBTypeEnum.资源资产管理系统+@" then A.DBAccessID else C.DBAccessID end as [DBAccessID],A.isRead 
from System_DBAccessPageUrl A with(nolock)
left join System_DBModule C WITH(nolock) on A.DBType=C.DBType
union 
select 'System_DBModule' PageUrl,DBType,DBAccessID,0 isRead from System_DBModule with(nolock)
union 
select 'System_ParamValue' PageUrl,"+(int)DBTypeEnum.资源资产管理系统+@" DBType,ParamValueID [DBAccessID],0 isRead from System_ParamValue with(nolock) where paramtypeid='90100585'
");
            DBAccessPageUrlCache = dsPageUrl.Tables[0];
            System.Web.HttpContext.Current.Cache.Insert("DBAccessPageUrlAll", DBAccessPageUrlCache, fileDependency);

            return DBAccessPageUrlCache;
        }

        /// <summary>
        /// 返回相应的链接
        /// </summary>
        /// <returns></returns>
        public static DBAccessPageUrlEntity GetPageURLEntity(long dBAccessID)
        {
            // Describes the current page for one database ID, defaulting to the page URL, master
            // access, the given ID and DBTypeEnum.資源資產管理系統 before the checks below. With a URL,
            // the type comes from GetPageURLDBType; then any matching row for this ID with isRead
            // set marks the entity as read and takes that row's type.
            DataTable ds = GetDBAccessPageUrlAllByCache();


            DBAccessPageUrlEntity _entity = new DBAccessPageUrlEntity();
            _entity.PageUrl = GetPageURL();
            _entity.isRead = false;
            _entity.DBID = PublicFuction.CNullToInt(dBAccessID);
            _entity.DBType = (int)DBTypeEnum.资源资产管理系统;

            if (string.IsNullOrEmpty(_entity.PageUrl)) return _entity;


            // An empty result keeps DBTypeEnum.资源资产管理系统; otherwise the most specific row's type is
            // converted to int.
            _entity.DBType = string.IsNullOrEmpty(GetPageURLDBType()) ? (int)DBTypeEnum.资源资产管理系统 : PublicFuction.CNullToInt(GetPageURLDBType());


            string condition = string.Format(" 1=1 {0} and dBAccessID ={1} ", ConvertCondition(_entity.PageUrl, string.Empty), dBAccessID);
            // Rows come in table order, not by specificity; the first row flagged isRead wins.
            DataRow[] arrDR = ds.Select(condition);
            for (int i = 0, iCount = arrDR.Length; i < iCount; i++)
            {
                if (PublicFuction.CNullToInt(arrDR[i]["isRead"]) > 0)
                {
                    _entity.isRead = true;
                    _entity.DBType = PublicFuction.CNullToInt(arrDR[i]["DBType"]);
                    return _entity;
                }
            }

            return _entity;
        }

        /// <summary>
        ///  取得查询对应数据库连接
        /// </summary>
        public static string GetConnectionStringByCache(string pageUrl, string dBAccessID)
        {
            DataTable dbUrlAll = GetDBAccessPageUrlAllByCache();
            // Keeps rows for this path or its parent folders that belong to the given database or
            // to database 1, sorted by PageUrl descending; along one branch a longer path sorts
            // later, so the first row is the most specific, e.g. '/Crm/House/List.aspx' before
            // '/Crm/House/' before '/'. dBAccessID is inserted into the filter as text, so it must
            // be a number.
            string query = " 1=1" + ConvertCondition(pageUrl, "") + " and dBAccessID IN (" + dBAccessID + ",1)";//按照pageUrl排序
            DataRow[] dr = dbUrlAll.Select(query, "PageUrl desc");

            if (dr.Length > 0)
            {
                string DBAccessID = dr[0]["DBAccessID"].ToString();
                string DBType = PublicFuction.CNullToStr(dr[0]["DBType"]);
                bool isRead = (PublicFuction.CNullToInt(dr[0]["isRead"]) > 0);
                // The row's DBAccessID, DBType and isRead decide master or slave; with no row the
                // default database is returned.
                return GetServerConnString(DBAccessID, DBType, isRead);
            }

            return GetServerConnString();
        }

        /// <summary>
        /// 取得当前页面的DBType
        /// </summary>
        /// <returns></returns>
        public static string GetPageURLDBType()
        {
            // Returns the DBType of the most specific row matching the current page, across all
            // databases, or an empty string when there is no page or no row.
            string pageURL = GetPageURL();

            if (string.IsNullOrEmpty(pageURL)) return string.Empty;

            DataTable dbUrlAll = GetDBAccessPageUrlAllByCache();
            string query = string.Format(" 1=1 {0}", ConvertCondition(pageURL, ""));
            DataRow[] dr = dbUrlAll.Select(query, "PageUrl desc");

            string pageUrlConn = SysConfig.ConnectionString;

            if (dr.Length > 0)
            {
                return dr[0]["DBType"].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 判断是否可以使用分级缓存
        /// 配置了使用分级缓存 并且 url不等于配置数据库的url 并且 url不等于系统URL
        /// </summary>
        /// <returns></returns>
        public static int IsDBAccessUrl(string pageUrl)
        {
            // Returns 1 when a page should use partitioned data. With UsingDBAccess above zero,
            // the page qualifies if the most specific row for the session's database has
            // DBAccessID above 1, or, when the session is on database 1, if any other database has
            // a row for it; e.g. session 1 and a row '/Crm/' for database 3 gives 1.
            int isDBAccess = 0;
            if (configValue > 0)
            {
                int iDBAccessID = PublicFuction.CNullToInt(System.Web.HttpContext.Current.Session["DBAccessID"]);
                int iUrlDBID = 0;
                DataTable dbUrlAll = GetDBAccessPageUrlAllByCache();
                string query = " 1=1" + ConvertConditionNew(pageUrl) + " and dBAccessID IN (" + iDBAccessID + ")";
                DataRow[] dr = dbUrlAll.Select(query, "PageUrl desc");

                if (dr.Length > 0)
                {
                    iUrlDBID = PublicFuction.CNullToInt(dr[0]["DBAccessID"]);
                }
                if (iUrlDBID > 1)
                {
                    isDBAccess = 1;
                }
                else if (iDBAccessID == 1 && IsPageUrlDBAccess(pageUrl) == 1)
                {
                    isDBAccess = 1;
                }

                logger.LogDebugTime("PageUrl:" + pageUrl + ";IsPageUrlDBAccess=" + isDBAccess + "&Condition=" + query);
            }
            return isDBAccess;
        }

        /// <summary>
        /// Any row for this page or a parent folder that belongs to a database other than 1 gives
        /// 1.
        /// </summary>
        private static int IsPageUrlDBAccess(string pageUrl)
        {
            int isDBAccess = 0;

            DataTable dbUrlAll = GetDBAccessPageUrlAllByCache();
            string query = " 1=1" + ConvertConditionNew(pageUrl) + " and dBAccessID NOT IN(1)";
            DataRow[] dr = dbUrlAll.Select(query, "PageUrl desc");

            if (dr.Length > 0)
            {
                isDBAccess = 1;
            }

            return isDBAccess;
        }

        /// <summary>
        /// 取得查询对应数据库连接
        /// </summary>
        private static string GetConnectionStringByProc(string pageUrl, string dBAccessID)
        {
            // Asks the System_DBAccessPageUrl_Select procedure for a connection, passing the
            // filter from ConvertCondition with table alias A as text and the database ID. The
            // first column of the first row is decrypted; with no row the plain
            // SysConfig.ConnectionString is returned. The call is logged either way and errors are
            // rethrown.
            SqlConnection _SqlConnection = new SqlConnection(SysConfig.ConnectionString);
            string condition = ConvertCondition(pageUrl, "A");
            try
            {
                if (_SqlConnection.State == ConnectionState.Closed)
                    _SqlConnection.Open();
                SqlCommand cmd = new SqlCommand("System_DBAccessPageUrl_Select", _SqlConnection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar, 2000).Value = condition;
                cmd.Parameters.Add("@DBAccessID", SqlDbType.BigInt, 8).Value = dBAccessID;

                SqlDataReader dr = cmd.ExecuteReader();

                string pageUrlConn = SysConfig.ConnectionString;

                if (dr.Read())
                {
                    pageUrlConn = PublicFuction.Decrypt(dr[0].ToString());//已加密进行解密
                }

                // The reader is closed before the connection is closed in finally.
                if (!dr.IsClosed) dr.Close();

                WriteLog("OK.txt", SysConfig.ConnectionString, "exec System_DBAccessPageUrl_Select @Condition='" + condition + "',@DBAccessID=" + dBAccessID, null);

                return pageUrlConn;
            }
            catch (Exception ex)
            {
                WriteLog("Error.txt", SysConfig.ConnectionString, "exec System_DBAccessPageUrl_Select @Condition='" + condition + "',@DBAccessID=" + dBAccessID, ex);
                throw ex;
            }
            finally
            {
                if (_SqlConnection != null && _SqlConnection.State == ConnectionState.Open)
                {
                    _SqlConnection.Close();
                    _SqlConnection.Dispose();//释放对象
                }
            }
        }
        #endregion

        #region 依据登录用户获取数据库连接
        /// <summary>
        /// 获取用户可查看项目的数据库ID
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public DBAccess[] GetPowerDBList(long userID)
        {
            List<DBAccess> rtnDBAccess = new List<DBAccess>();
            // One entry per company under which the user operates houses and which has a route DB
            // configuration; DBAccessID holds SubConnConfigID and the name is the company name,
            // with no connection string.
            DataSet ds = ExecuteDataSet(SysConfig.ConnectionString, " SELECT DISTINCT D.DepartmentID,D.DepartmentName,E.SubConnConfigID,A.OperatorCode  " +
                " FROM CRM_OperatorHouse A WITH(NOLOCK)  " +
                " LEFT JOIN CRM_HouseInfo B WITH(NOLOCK) ON A.HouseID = B.ID  " +
                " LEFT JOIN System_Department C WITH(NOLOCK) ON C.ID = B.DepartmentID  " +
                " LEFT JOIN System_Department D WITH(NOLOCK) ON C.CompanyID = D.DepartmentID  " +
                " LEFT JOIN System_Route_Company E WITH(NOLOCK) ON E.ComPanyId = D.DepartmentID  " +
                " LEFT JOIN System_Route_DBConfig F WITH(NOLOCK) ON F.ID = E.SubConnConfigID  " +
                " WHERE D.DepartmentName IS NOT NULL AND E.SubConnConfigID IS NOT NULL AND "
                + " A.OperatorCode = " + userID
                + "Order By D.DepartmentID"
                );

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                DBAccess db = new DBAccess();
                db.DBAccessID = long.Parse(dr["SubConnConfigID"].ToString());
                db.DBAccessName = dr["DepartmentName"].ToString();
                rtnDBAccess.Add(db);
            }
            return rtnDBAccess.ToArray();
        }

        /// <summary>
        /// 分库方案可用的SubIDList
        /// </summary>
        /// <returns></returns>
        public static string GetSubIDList(int IsDBAccess)
        {
            string subIDList = string.Empty;
            // For IsDBAccess 1, returns every main database ID except 1 joined by commas, e.g.
            // '2,3,5'; otherwise, or when none exist, an empty string.
            if (IsDBAccess == 1)
            {
                DataTable dt = new DataTable();
                string sql = " SELECT ParamValueID FROM System_ParamValue WITH(nolock) WHERE ParamTypeID='90100585' and ParamValueID !=1 ";
                DataSource.Query(sql, null, dt);
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        subIDList = subIDList + PublicFuction.CNullToStr(dr[0]) + ",";
                    }
                    subIDList = subIDList.TrimEnd(',');
                }
            }
            return subIDList;
        }


        /// <summary>
        /// 依据登录账号获取访问的项目信息
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public DBAccess[] GetRouteDBList(long userID)
        {
            // Returns every company linked to a route DB configuration; the query has no per-user
            // filter, and the first non-empty result stays in _dbRouteList for all later calls.
            if (_dbRouteList != null && _dbRouteList.Length > 0)
            {
                return _dbRouteList;
            }

            List<DBAccess> rtnDBAccess = new List<DBAccess>();

            string query = @"
                        SELECT DISTINCT a.SubConnConfigID,a.CompanyID,c.DepartmentName
                        FROM System_Route_Company a WITH(NOLOCK)
                        INNER JOIN System_Route_DBConfig b WITH(NOLOCK) ON a.SubConnConfigID=b.ID
                        INNER JOIN dbo.System_Department c WITH(NOLOCK) ON a.CompanyID=c.DepartmentID
                        ";

            DataSet ds = ExecuteDataSet(SysConfig.ConnectionString, query);

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                DBAccess db = new DBAccess();
                db.DBAccessID = PublicFuction.CNullToInt(dr["SubConnConfigID"]);
                db.DepartmentID = PublicFuction.CNullToStr(dr["CompanyID"]);
                db.DBAccessName = PublicFuction.CNullToStr(dr["DepartmentName"]);
                rtnDBAccess.Add(db);
            }
            _dbRouteList = rtnDBAccess.ToArray();

            return _dbRouteList;
        }

        public DataTable GetRouteDBCompanyList(long userID, string subConnStr)
        {

            DataTable dt = new DataTable();
            // Runs against the partition whose encrypted connection is given: lists the companies
            // of houses the user operates, skipping deleted houses, ordered by OrderStr.
            string cnn = PublicFuction.Decrypt(subConnStr);
            SqlConnection conn = new SqlConnection(cnn);
            string query = @"
                        SELECT DISTINCT D.DepartmentID,D.DepartmentName,D.OrderStr
                        FROM CRM_OperatorHouse A WITH(NOLOCK)  
                        LEFT JOIN CRM_HouseInfo B WITH(NOLOCK) ON A.HouseID = B.ID 
                        LEFT JOIN System_Department C WITH(NOLOCK) ON C.ID = B.DepartmentID  
                        LEFT JOIN System_Department D WITH(NOLOCK) ON C.CompanyID = D.DepartmentID
                        WHERE D.DepartmentName IS NOT NULL AND ISNULL(b.IsDelete,0)=0
                        AND A.OperatorCode = " + userID + @"
                        ORDER By D.OrderStr
                        ";
            DataSource.Query(conn, query, null, dt);

            return dt;
        }


        #endregion

        #region MasterSlave

        /// <summary>
        /// 获取数据库连接字符串
        /// </summary>
        /// <param name="dbId">内部数据库代码</param>
        /// <returns></returns>
        public static string GetServerConnString(string dbId = "", string dbType = "", bool IsRead = false)
        {
            // Central resolver: an empty dbId means database 1 with type 1, and a given dbId with
            // an empty or "0" type gets type 1. Reads go to a slave when ReadRule allows read
            // databases and IsRead is set, or when ReadRule says the current method is a read.
            // Slave strings and masters other than 1 are decrypted; database 1's master is
            // SysConfig.ConnectionString, returned unchanged.
            string queryConnStr = string.Empty;//当前经过判断后的连接
            string slaveDbId = string.Empty;//获取从库id
            if (string.IsNullOrEmpty(dbId))
            {
                dbId = "1";
                dbType = "1";
            }
            else
            {
                dbId = dbId.ToString();//当前分区库的id
                if (string.IsNullOrEmpty(dbType) || dbType == "0")
                {
                    dbType = "1";//值未封装日志库分区
                }
            }
            //如果访问读库,获取公共连接
            bool isUsingRead = false;

            // E.g. ('3', '2', true) with read databases enabled picks an active slave of master 3,
            // type 2; without one, GetConnString_DBTypeB finds the System_DBModule row for type 2
            // and ID 3.
            isUsingRead = (ReadRule.Instance.isUsingReadDB() && IsRead) || ReadRule.Instance.MethodIsRead();

            //返回的连接
            string connectionString = string.Empty;
            bool isEncyp = true;//加密
            if (isUsingRead)//如果使用读库，则优先获取从库连接
            {
                slaveDbId = GetSlaveDbId(dbId, dbType);
                // No active slave falls back to the master of the same database and type.
                if (!string.IsNullOrEmpty(slaveDbId))
                {
                    //从从库连接地址集合当中获取连接
                    connectionString = GetSlaveConnString(slaveDbId);
                    isEncyp = true;
                }
                else
                {
                    //从主库连接地址集合当中获取连接
                    connectionString = GetMasterConnString(dbId, dbType);
                    //当"1"的时候是明文，其他的是加密后的
                    if (dbId == "1")
                    {
                        isEncyp = false;
                    }
                    else
                    {
                        isEncyp = true;
                    }
                }
            }
            else//如果不使用独立的读库，则优先获取主库连接
            {
                //从主库连接地址集合当中获取连接
                connectionString = GetMasterConnString(dbId, dbType);
                //当"1"的时候是明文，其他的是加密后的
                if (dbId == "1")
                {
                    isEncyp = false;
                }
                else
                {
                    isEncyp = true;
                }
            }

            if (isEncyp)
            {
                return PublicFuction.Decrypt(connectionString);
            }
            else
            {
                return connectionString;
            }
        }


        /// <summary>
        /// 获取主从关系集合
        /// </summary>
        /// <returns></returns>
        private static IList<MasterSlaveRelation> GetRelationList()
        {
            // Loads System_DBMasterSlaveRelation once; the list is stored even when empty, so
            // relations added later are not seen until the application restarts. A non-numeric
            // value makes int.Parse throw.
            if (masterSlaveRelationList != null)
            {
                return masterSlaveRelationList;
            }

            IList<MasterSlaveRelation> relations = new List<MasterSlaveRelation>();
            string query = "select * from [System_DBMasterSlaveRelation] a WITH(NOLOCK) ";
            DataSet ds = ExecuteDataSet(SysConfig.ConnectionString, query);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                MasterSlaveRelation model = null;
                int isUse;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    model = new MasterSlaveRelation();
                    model.Id = int.Parse(dr["Id"].ToString());
                    model.MasterDbId = int.Parse(dr["MasterDbId"].ToString());
                    model.SlaveDbId = int.Parse(dr["SlaveDbId"].ToString());
                    model.DBType = int.Parse(dr["DBType"].ToString());

                    isUse = int.Parse(dr["IsUse"].ToString());
                    if (isUse > 0)
                    {
                        model.IsUse = true;
                    }
                    else
                    {
                        model.IsUse = false;
                    }

                    relations.Add(model);
                }
            }

            masterSlaveRelationList = relations;
            return masterSlaveRelationList;
        }

        /// <summary>
        /// 根据主库id获取对应的从库id
        /// 如果主库对应多个从库，我们默认采用随机算法抽取
        /// </summary>
        /// <param name="masterDbId">主库ID</param>
        /// <returns></returns>
        public static string GetSlaveDbId(string masterDbId, string dbType)
        {
            string slaveId = string.Empty;
            // Both IDs must be numeric or int.Parse throws. One active slave for this master and
            // type is picked at random, so reads spread across slaves; e.g. with slaves 11 and 12
            // each call returns either.
            var iMasterDbId = int.Parse(masterDbId);
            var iDBType = int.Parse(dbType);
            var _slveDbaccList = GetRelationList().Where(t => t.MasterDbId == iMasterDbId).Where(t => t.DBType == iDBType).Where(t => t.IsUse == true).ToList();
            if (_slveDbaccList.Count > 0)
            {
                //随机抽取
                var rand = new Random();
                var index = rand.Next(0, _slveDbaccList.Count);//生成的随机数包含最小值（0），但是不包含最大值（Count）
                slaveId = _slveDbaccList[index].SlaveDbId.ToString();
            }

            return slaveId;
        }

        /// <summary>
        /// 根据从库id获取对应的从库连接字符串
        /// </summary>
        /// <param name="dbId">从库ID</param>
        /// <returns></returns>
        public static string GetSlaveConnString(string dbId)
        {
            string slaveConnstring = string.Empty;
            // Loads all System_ParamValue rows of type 90100587 once into slaveDbAccessList; the
            // lookup by ID then happens in memory. The stored value is returned still encrypted,
            // and GetServerConnString decrypts it.
            string strSql = string.Format(@"select * from System_ParamValue WITH(NOLOCK) where ParamTypeID = '90100587'", dbId);

            IList<DBAccess> _slaveDbAccessList = new List<DBAccess>();
            if (slaveDbAccessList != null)
            {
                _slaveDbAccessList = slaveDbAccessList;
            }
            else
            {
                DataTable dt = new DataTable();
                SqlConnection sqConn = new SqlConnection(SysConfig.ConnectionString);
                DataSource.Query(sqConn, strSql, null, dt);
                if (dt.Rows.Count > 0)
                {
                    DBAccess db = null;
                    foreach (DataRow dr in dt.Rows)
                    {
                        db = new DBAccess();
                        db.DBAccessID = int.Parse(dr["ParamValueID"].ToString());
                        db.DBAccessName = dr["ParamValueName"].ToString();
                        db.ConnStr = dr["ParamValue"].ToString();
                        _slaveDbAccessList.Add(db);
                    }
                }
                slaveDbAccessList = _slaveDbAccessList;
            }

            var iDbId = int.Parse(dbId);
            // An empty string comes back when no slave has this ID.
            var _DBAccess = _slaveDbAccessList.Where(t => t.DBAccessID == iDbId).FirstOrDefault();
            if (_DBAccess != null)
            {
                slaveConnstring = _DBAccess.ConnStr;
            }
            return slaveConnstring;
        }

        /// <summary>
        /// 获取主库连接字符串
        /// </summary>
        /// <param name="dbId"></param>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static string GetMasterConnString(string dbId, string dbType)
        {

            //dbId为1时，直接返回方法开始的判断，默认值
            if (dbId.Equals("1"))
                return SysConfig.ConnectionString;

            // Type "1" reads the main database list and type "2" the module list; any other type
            // returns an empty string.
            string connectionString = string.Empty;
            switch (dbType)
            {
                //资产，组团数据库
                case "1":
                    connectionString = GetConnString_DBTypeA(dbId);
                    break;

                //独立数据库,日志库，数据库，资产管理
                case "2":
                    connectionString = GetConnString_DBTypeB(dbId, dbType);
                    break;

                default:
                    break;
            }

            return connectionString;
        }

        /// <summary>
        /// 获取资产数据库 连接字符串
        /// </summary>
        /// <param name="dbId">数据库id</param>
        /// <returns>连接字符串</returns>
        private static string GetConnString_DBTypeA(string dbId)
        {
            //当前主库分区情况

            IList<DBAccess> _dbParamList = new List<DBAccess>();
            // Main database rows are loaded once into masterDbAccessList. A known ID returns its
            // stored, encrypted value; an unknown ID returns SysConfig.ConnectionString instead.
            if (masterDbAccessList != null)
            {
                _dbParamList = masterDbAccessList;
            }
            else
            {
                string strSql = string.Format(@"select ParamValueID,ParamValueName,ParamValue from System_ParamValue WITH(NOLOCK) where ParamTypeID = '90100585'");
                DataTable dt = new DataTable();
                SqlConnection sqConn = new SqlConnection(SysConfig.ConnectionString);
                DataSource.Query(sqConn, strSql, null, dt);
                if (dt.Rows.Count > 0)
                {
                    DBAccess db = null;
                    foreach (DataRow dr in dt.Rows)
                    {
                        db = new DBAccess();
                        db.DBAccessID = int.Parse(dr["ParamValueID"].ToString());
                        db.DBAccessName = dr["ParamValueName"].ToString();
                        db.ConnStr = dr["ParamValue"].ToString();
                        _dbParamList.Add(db);
                    }
                }
                masterDbAccessList = _dbParamList;

            }

            var idbId = PublicFuction.CNullToInt(dbId);
            var _DBAccess = _dbParamList.Where(t => t.DBAccessID == idbId).FirstOrDefault();
            if (_DBAccess != null)
            {
                return _DBAccess.ConnStr;

            }
            return SysConfig.ConnectionString;

        }

        /// <summary>
        /// 获取独立数据库 连接字符串
        /// </summary>
        /// <param name="dbId">数据库id</param>
        /// <param name="dbType">数据库类型</param>
        /// <returns>连接字符串</returns>
        public static string GetConnString_DBTypeB(string dbId, string dbType)
        {
            string connectionString = string.Empty;
            IList<DBModule> _dbTypeAccessList = new List<DBModule>();
            // System_DBModule rows are loaded once into dbTypeAccessList and matched on both type
            // and ID; no match returns an empty string.
            if (dbTypeAccessList != null)
            {
                _dbTypeAccessList = dbTypeAccessList;
            }
            else
            {
                string strSql = string.Format(@"select * from System_DBModule WITH(NOLOCK)");
                DataTable dt = new DataTable();
                SqlConnection sqConn = new SqlConnection(SysConfig.ConnectionString);
                DataSource.Query(sqConn, strSql, null, dt);
                if (dt.Rows.Count > 0)
                {
                    DBModule dbModule = null;
                    foreach (DataRow dr in dt.Rows)
                    {
                        dbModule = new DBModule();
                        dbModule.DBType = int.Parse(dr["DBType"].ToString());
                        dbModule.DBAccessID = int.Parse(dr["DBAccessID"].ToString());
                        dbModule.DBConn = dr["DBConn"].ToString();
                        _dbTypeAccessList.Add(dbModule);
                    }
                }
                dbTypeAccessList = _dbTypeAccessList;
            }

            var idbId = PublicFuction.CNullToInt(dbId);
            var idbType = PublicFuction.CNullToInt(dbType);

            var _dbModule = _dbTypeAccessList.Where(t => t.DBType == idbType).Where(t => t.DBAccessID == idbId).FirstOrDefault();
            if (_dbModule != null)
            {
                connectionString = _dbModule.DBConn;
            }

            return connectionString;
        }

        /// <summary>
        /// 获取独立数据库 连接字符串
        /// </summary>
        /// <param name="ProjectId">项目id</param>
        /// <returns>连接字符串</returns>
        public string GetConnString_DBType2(long ProjectId)
        {
            // Finds the type 2 module connection for one house's partition: the house's DBID and
            // SubHouseID must match a precinct configuration row, whose SubConnConfigID selects
            // the module. Returns the decrypted string, or empty for a non-positive ID or no
            // match.
            string connectionString = "";
            if (ProjectId > 0)
            {
                string strSql = @"SELECT M.DBConn FROM Wygl_System_SubPrecinctConfig A WITH (NOLOCK)
INNER JOIN CRM_HouseInfo C WITH (NOLOCK) ON A.SubConnConfigID=C.DBID and A.PrecinctID=C.SubHouseID
INNER JOIN System_DBModule M WITH (NOLOCK) ON A.SubConnConfigID=M.DBAccessID AND M.DBType=2
WHERE C.ID=@PrecinctID";

                ParameterList parameterList = new ParameterList();
                parameterList.addParameter("@PrecinctID", SqlDbType.BigInt, 64, ProjectId);
                DataTable dt = new DataTable();
                SqlConnection sqlCon = new SqlConnection(SysConfig.ConnectionString);
                DataSource.Query(sqlCon, strSql, parameterList, dt);
                if (dt.Rows.Count > 0 && PublicFuction.CNullToStr(dt.Rows[0][0]) != "")
                {
                    connectionString = PublicFuction.Decrypt(PublicFuction.CNullToStr(dt.Rows[0][0]));
                }
            }
            return connectionString;
        }
        #endregion


        /// <summary>
        /// Session-scoped override of the connection string, consulted by GetConnectionString after
        /// its first steps. SetPrecinctConnString stores a string and an expiry one minute ahead,
        /// IsRouteConn is true only while that time has not passed, and Clear removes both keys.
        /// </summary>
        public class CONN_ROUTE
        {
            /// <summary>
            /// 当前连接字符串
            /// </summary>
            public static string CONN_STRING
            {
                get
                {
                    // Null when there is no context, no session or no stored value.
                    if (System.Web.HttpContext.Current != null &&
                        System.Web.HttpContext.Current.Session != null &&
                        System.Web.HttpContext.Current.Session["CONN_STRING"] != null)
                        return System.Web.HttpContext.Current.Session["CONN_STRING"].ToString();
                    else return null;
                }
            }

            /// <summary>
            /// 清除数据库配置
            /// </summary>
            public static void Clear()
            {
                if (System.Web.HttpContext.Current != null &&
                    System.Web.HttpContext.Current.Session != null)
                {
                    if (System.Web.HttpContext.Current.Session["CONN_STRING"] != null)
                        System.Web.HttpContext.Current.Session.Remove("CONN_STRING");

                    if (System.Web.HttpContext.Current.Session["CONN_STRING_TIME"] != null)
                        System.Web.HttpContext.Current.Session.Remove("CONN_STRING_TIME");
                }
            }

            /// <summary>
            /// 是否使用路由数据库
            /// </summary>
            public static bool IsRouteConn
            {
                get
                {
                    if (System.Web.HttpContext.Current != null)
                    {
                        if (System.Web.HttpContext.Current.Session != null &&
                        System.Web.HttpContext.Current.Session["CONN_STRING"] != null)
                        {
                            // The expiry must be present, non-empty and not earlier than now; the
                            // cast requires a DateTime in the session.
                            if (System.Web.HttpContext.Current.Session["CONN_STRING_TIME"] != null
                                && !string.IsNullOrEmpty(System.Web.HttpContext.Current.Session["CONN_STRING_TIME"].ToString())
                                && DateTime.Now <= (DateTime)System.Web.HttpContext.Current.Session["CONN_STRING_TIME"])
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }
            }

            /// <summary>
            /// 根据地产项目配置连接字符串
            /// </summary>
            /// <param name="precinctShortName">项目短名称</param>
            /// <returns></returns>
            public static bool SetPrecinctConnString(string precinctShortName)
            {
                string connStr = "";
                // Looks up the ConnString of the configuration row referenced by the first non-CRM
                // precinct row with this short name; TOP 1 without ORDER BY takes any one of
                // several matches.
                string sqlStr =
                    @"SELECT ConnString FROM Wygl_System_SubConnConfig WITH(NOLOCK)
                            WHERE ID = (
	                            SELECT TOP 1 A.SubConnConfigID FROM Wygl_System_SubPrecinctConfig A WITH(NOLOCK)                         
                                WHERE A.PrecinctShortName = @PrecinctShortName and a.IsCrm=0
                            )";
                ParameterList parameterList = new ParameterList();
                parameterList.addParameter("@PrecinctShortName", SqlDbType.VarChar, 500, precinctShortName);
                DataTable dtConData = new DataTable();
                DataSource.Query(sqlStr, parameterList, dtConData);

                if (dtConData != null && dtConData.Rows.Count > 0)
                {
                    // The value is stored as read from the table and GetConnectionString returns
                    // it without decrypting. The override lasts one minute: set at time T, it
                    // applies until T plus one minute.
                    connStr = PublicFuction.CNullToStr(dtConData.Rows[0]["ConnString"]);
                    System.Web.HttpContext.Current.Session["CONN_STRING"] = connStr;
                    System.Web.HttpContext.Current.Session["CONN_STRING_TIME"] = DateTime.Now.AddMinutes(1);
                    return true;
                }
                else
                    return false;
            }
        }
    }
}
