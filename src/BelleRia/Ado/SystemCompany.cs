/*
 * Loads company identity and branding once per process and reads and writes the System_Company and
 * System_Company_Setting tables. The nested Company class keeps static fields that Init fills.
 * Init first reads the GroupID and CompanyID app settings. When a CompanyID is configured, it
 * takes identity from the first matching System_Company_Setting row. It then reads logo, system
 * logo and system title from the first System_Company row. SystemCompany's instance properties
 * forward to those statics. Its static image properties look up a file ID through
 * SystemParamValue, then a URL through SystemFile, and cache each non-empty result.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using log4net;
using BelleRia.Base;
using System.Collections;
using System.Text;

namespace BelleRia.Ado
{
    /// <summary> 
    /// 公司资料。
    /// </summary>
    public class SystemCompany : BusinessBase
    {
        public static int CompanyIDNew;
        /// <summary>
        /// Static caches for the image URLs below. An empty string means not yet loaded, so a
        /// lookup that yields empty runs again on the next read.
        /// </summary>
        private static string _SysLogoV8 = string.Empty;
        private static string _SysTopV8 = string.Empty;
        private static string _SysAndroid = string.Empty;
        private static string _SysISO = string.Empty;
        private static string _LoginTitleImg = string.Empty;
        private static string _SysQRCode = string.Empty;
        private static string _SysLogoV9 = string.Empty;
        private static string _SysLogoV10Min = string.Empty;

        /// <summary>
        /// Holds a file ID, not a URL. 0 means not loaded, so a zero result is fetched again on
        /// every read.
        /// </summary>
        private static long _LoginBackgroundFileID = 0L;


        /// <summary>
        /// Process-wide company data shared by every SystemCompany instance and every request; all
        /// its fields are static and Init fills them together.
        /// </summary>
        public class Company
        {
            /// <summary>
            /// -1 marks CompanyID as not loaded. If Init finds no company row, it stays -1 and
            /// every read of CompanyID runs Init again.
            /// </summary>
            private static int _CompanyID = -1;
            private static string _CompanyName = string.Empty;
            private static string _SysTitle = string.Empty;
            private static string _Title = string.Empty;
            private static string _SysLogo = string.Empty;
            private static string _Logo = string.Empty;
            private static string _GroupID = string.Empty;
            private static string _DepCompanyID = string.Empty;

            public static int CompanyID
            {
                get
                {
                    if (_CompanyID < 0) Init();
                    return _CompanyID;
                }
            }

            public static string CompanyName
            {
                get
                {
                    // An empty value counts as not loaded, so a company whose stored name is empty
                    // runs a full Init, with both queries, on every read; SysTitle, Title, SysLogo
                    // and Logo behave the same way.
                    if (!string.IsNullOrEmpty(_CompanyName)) return _CompanyName;
                    Init();
                    return _CompanyName;
                }
            }
            public static string SysTitle
            {
                get
                {
                    if (!string.IsNullOrEmpty(_SysTitle)) return _SysTitle;
                    Init();
                    return _SysTitle;
                }
            }
            public static string Title
            {
                get
                {
                    if (!string.IsNullOrEmpty(_Title)) return _Title;
                    Init();
                    return _Title;
                }
            }
            public static string SysLogo
            {
                get
                {
                    if (!string.IsNullOrEmpty(_SysLogo)) return _SysLogo;
                    Init();
                    return _SysLogo;
                }
            }

            public static string Logo
            {
                get
                {
                    if (!string.IsNullOrEmpty(_Logo)) return _Logo;
                    Init();
                    return _Logo;
                }
            }
            public static string GroupID
            {
                get
                {
                      // Reads the GroupID app setting directly rather than through Init, so no
                      // database query runs; an empty setting is re-read each time.
                      if (!string.IsNullOrEmpty(_GroupID))return _GroupID;
                        _GroupID = PublicFuction.CNullToStr(System.Configuration.ConfigurationManager.AppSettings["GroupID"]);
                    return _GroupID;
                }
            }

            public static string DepCompanyID
            {
                get
                {
                    if (!string.IsNullOrEmpty(_DepCompanyID))return _DepCompanyID;
                        _DepCompanyID = PublicFuction.CNullToStr(System.Configuration.ConfigurationManager.AppSettings["CompanyID"]);
                    return _DepCompanyID;
                }
            }
            /// <summary>
            /// Reloads all cached company fields, and calling it again refreshes them. Logo,
            /// SysLogo and SysTitle come from System_Company. CompanyID, CompanyName and Title come
            /// from System_Company_Setting when a matching row exists. If a query returns no rows,
            /// the fields it would set keep their earlier values.
            /// </summary>
            public static void Init()
            {
                _GroupID = PublicFuction.CNullToStr(System.Configuration.ConfigurationManager.AppSettings["GroupID"]);
                _DepCompanyID = PublicFuction.CNullToStr(System.Configuration.ConfigurationManager.AppSettings["CompanyID"]);
                DataTable dtCompany = new DataTable();
                DataRow dr;
                string strSQL = string.Empty;
                // Set once a setting row supplies the company identity, so the System_Company row
                // below does not overwrite it.
                bool isSetting = false;

                //配置文件是否有设置
                if (!string.IsNullOrEmpty(_DepCompanyID))
                {
                    // isnull on both columns lets a stored NULL match an empty setting. For
                    // example, a configured CompanyID with no GroupID setting matches a row whose
                    // DepGroupID is NULL or empty. Only the first row is taken, with no ORDER BY.
                    strSQL = "Select top 1 * From System_Company_Setting With(NOLOCK) where isnull(DepCompanyID,'')=@DepCompanyID and isnull(DepGroupID,'')=@DepGroupID";
                    ParameterList param = new ParameterList();
                    param.addParameter("@DepCompanyID", SqlDbType.VarChar, 0, _DepCompanyID);
                    param.addParameter("@DepGroupID", SqlDbType.VarChar, 0, _GroupID);
                    DataSource.Query(strSQL, param, dtCompany);
                    if (dtCompany != null)//购物中心 多机构，就用这个表
                    {
                        if (dtCompany.Rows.Count > 0)
                        {
                            dr = dtCompany.Rows[0];
                            _CompanyID = PublicFuction.CNullToInt(dr["CompanyID"]);
                            _CompanyName = dr["CompanyName"].ToString();
                            // An empty Title falls back to the built-in default title text.
                            _Title = !string.IsNullOrEmpty(dr["Title"].ToString()) ? dr["Title"].ToString() : "新一代物业管理系统";
                            isSetting = true;
                        }
                    }
                }
                // Runs whether or not a setting row was found, because logo, system logo and
                // system title are read only from this table.
                strSQL = "Select top 1 * From System_Company With(NOLOCK) ";
                dtCompany = new DataTable();
                DataSource.Query(strSQL,  null, dtCompany);
                // With no rows, the fields keep their previous values, and CompanyID stays -1
                // unless a setting row set it.
                if (dtCompany.Rows.Count > 0)
                {
                    dr = dtCompany.Rows[0];
                    // Inside a web request, the logo path gets the application's virtual path in
                    // front. ApplicationPath "/app" and Logo "/img/a.png" give "/app/img/a.png",
                    // while at the site root "/" the stored value is used unchanged. With no
                    // current HttpContext the stored value is used as is.
                    if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Request != null)
                        _Logo = string.Format("{0}{1}", (System.Web.HttpContext.Current.Request.ApplicationPath != "/" ? System.Web.HttpContext.Current.Request.ApplicationPath : string.Empty) , dr["Logo"].ToString());
                    else
                        _Logo = dr["Logo"].ToString();

                    // Backslashes become forward slashes, and a value starting with a slash of
                    // either kind gets ".." in front. So "\img\s.jpg" becomes "../img/s.jpg" and
                    // "img/s.jpg" stays as is. An empty value uses the default image path.
                    _SysLogo = !string.IsNullOrEmpty(dr["SysLogo"].ToString()) ? (dr["SysLogo"].ToString().Substring(0, 1).Replace("\\", "/").Equals("/") ? ".." : string.Empty) + dr["SysLogo"].ToString().Replace("\\", "/") : "../images/newwindows.jpg";

                    _SysTitle = dr["SysTitle"].ToString();
                    
                    // System_Company supplies the identity fields only when no setting row
                    // matched.
                    if (!isSetting)
                    {
                        _CompanyID = PublicFuction.CNullToInt(dr["CompanyID"]);
                        _CompanyName = dr["CompanyName"].ToString();
                        _Title = !string.IsNullOrEmpty(dr["Title"].ToString()) ? dr["Title"].ToString() : "新一代物业管理系统";
                    }

                }

            }
        }

        /// <summary>
        /// The parameterless constructor binds the base class to System_Company. The other binds it
        /// to a caller-named table, which findByCompanyID then queries through TableName.
        /// </summary>
        public SystemCompany() : base("System_Company") { }
        public SystemCompany(string tableName) : base(tableName) { }
        /// <summary>
        /// Instance properties read the shared static Company values, so every instance reports the
        /// same data, and the first read may run Init's queries.
        /// </summary>
        public string CompanyName
        {
            get { return SystemCompany.Company.CompanyName; }
        }

        /// <summary>
        /// 公司编号。
        /// </summary>
        public int CompanyID
        {

                get
                {
                    return SystemCompany.Company.CompanyID;
                
                }
            
        }
        public string Logo
        {
                get
                {
                    return SystemCompany.Company.Logo;
                }
        }

        public string Title
        {
                get
                {
                    return SystemCompany.Company.Title;
                }
        }

        public string SysLogo
        {
                get
                {
                    return SystemCompany.Company.SysLogo;
                }
        }

        //为了解决不同数据库的客户端启动画面不一样。
        public static string SysLogoV8
        {
            // Reads a file ID stored as a system parameter for the configured group and company,
            // then that file's URL. An ID of 0 falls back to SysLogo without caching it, so the
            // parameter lookup repeats on each read. A missing file caches an empty string, which
            // likewise repeats the lookup.
            get
            {
               if (!string.IsNullOrEmpty(_SysLogoV8))return _SysLogoV8;
               long logoImgID = PublicFuction.CNullToInt64(new SystemParamValue().getParamValue("901001", "24",SystemCompany.Company.GroupID,SystemCompany.Company.DepCompanyID));
                    if (logoImgID == 0)
                    {
                        return new SystemCompany().SysLogo;
                    }
                    else
                    {
                        // The ID is a long formatted into the filter text, so the clause is a bare
                        // number such as " And FileID=123".
                        DataTable dt = (new SystemFile()).QueryDesc(string.Format(" And FileID={0}", logoImgID), "");
                        if (dt.Rows.Count != 0)
                        {
                            _SysLogoV8 = dt.Rows[0]["URL"].ToString();
                        }
                        else
                        {
                            _SysLogoV8 = "";
                        }
                        return _SysLogoV8;
                    }
            }
            // A non-empty value pins the result for later reads; null or empty makes the next read
            // query again.
            set
            {
                _SysLogoV8 = value;
            }
        }

        public static string SysTopV8
        {
            get
            {
                // Same lookup as SysLogoV8 with a different parameter code but no fallback. A zero
                // ID or missing file returns an empty string and leaves the cache unset.
                if (!string.IsNullOrEmpty(_SysTopV8)) return _SysTopV8;
                long logoImgID =PublicFuction.CNullToInt64(new SystemParamValue().getParamValue("901001", "27", SystemCompany.Company.GroupID, SystemCompany.Company.DepCompanyID));
                if (logoImgID == 0)
                {
                    return "";
                }
                DataTable dt = (new SystemFile()).QueryDesc(string.Format(" And FileID={0}", logoImgID), "");
                if (dt.Rows.Count != 0) _SysTopV8 = dt.Rows[0]["URL"].ToString();
                else
                {
                    return "";
                }
                return _SysTopV8;
            }
            set
            {
                _SysTopV8 = value;
            }
        }
        public static string SysAndroid
        {
            get
            {
                // Follows the SysTopV8 pattern with its own parameter code, as do SysISO,
                // LoginTitleImg and SysQRCode below.
                if (!string.IsNullOrEmpty(_SysAndroid)) return _SysAndroid;
                long logoImgID = PublicFuction.CNullToInt64(new SystemParamValue().getParamValue("901001", "28", SystemCompany.Company.GroupID, SystemCompany.Company.DepCompanyID));
                if (logoImgID == 0)
                {
                    return "";
                }
                DataTable dt = (new SystemFile()).QueryDesc(string.Format(" And FileID={0}", logoImgID), "");
                if (dt.Rows.Count != 0) _SysAndroid = dt.Rows[0]["URL"].ToString();
                else
                {
                    return "";
                }
                return _SysAndroid;
            }
            set
            {
                _SysAndroid = value;
            }
        }
        public static string SysISO
        {
            get
            {
                if (!string.IsNullOrEmpty(_SysISO)) return _SysISO;
                long logoImgID = PublicFuction.CNullToInt64(new SystemParamValue().getParamValue("901001", "29", SystemCompany.Company.GroupID, SystemCompany.Company.DepCompanyID));
                if (logoImgID == 0)
                {
                    return "";
                }
                DataTable dt = (new SystemFile()).QueryDesc(string.Format(" And FileID={0}", logoImgID), "");
                if (dt.Rows.Count != 0) _SysISO = dt.Rows[0]["URL"].ToString();
                else
                {
                    return "";
                }
                return _SysISO;
            }
            set
            {
                _SysISO = value;
            }
        }
        public static string LoginTitleImg
        {
            get
            {
                if (!string.IsNullOrEmpty(_LoginTitleImg)) return _LoginTitleImg;
                long logoImgID = PublicFuction.CNullToInt64(new SystemParamValue().getParamValue("901001", "34", SystemCompany.Company.GroupID, SystemCompany.Company.DepCompanyID));
                if (logoImgID == 0)
                {
                    return "";
                }
                DataTable dt = (new SystemFile()).QueryDesc(string.Format(" And FileID={0}", logoImgID), "");
                if (dt.Rows.Count != 0) _LoginTitleImg = dt.Rows[0]["URL"].ToString();
                else
                {
                    return "";
                }
                return _LoginTitleImg;
            }
            set
            {
                _LoginTitleImg = value;
            }
        }

        public static string SysQRCode
        {
            get
            {
                if (!string.IsNullOrEmpty(_SysQRCode)) return _SysQRCode;
                long logoImgID = PublicFuction.CNullToInt64(new SystemParamValue().getParamValue("901001", "31", SystemCompany.Company.GroupID, SystemCompany.Company.DepCompanyID));
                if (logoImgID == 0)
                {
                    return "";
                }
                DataTable dt = (new SystemFile()).QueryDesc(string.Format(" And FileID={0}", logoImgID), "");
                if (dt.Rows.Count != 0) _SysQRCode = dt.Rows[0]["URL"].ToString();
                else
                {
                    return "";
                }
                return _SysQRCode;
            }
            set
            {
                _SysQRCode = value;
            }
        }

        public static string SysLogoV9
        {
            get
            {
                if (!string.IsNullOrEmpty(_SysLogoV9)) return _SysLogoV9;
                long logoImgID = PublicFuction.CNullToInt64(new SystemParamValue().getParamValue("901001", "32", SystemCompany.Company.GroupID, SystemCompany.Company.DepCompanyID));
                if (logoImgID == 0)
                {
                    return "";
                }
                DataTable dt = (new SystemFile()).QueryDesc(string.Format(" And FileID={0}", logoImgID), "");
                // Unlike SysTopV8, a missing file assigns "" to the cache, which still means the
                // next read queries again.
                if (dt.Rows.Count != 0)
                {
                    _SysLogoV9 = dt.Rows[0]["URL"].ToString();
                }
                else
                {
                    _SysLogoV9 = "";
                }
                return _SysLogoV9;
            }
            set
            {
               _SysLogoV9 = value;
            }
        }
       
        /// <summary>
        /// 渠道端客户端最小化LOGO
        /// </summary>
        public static string SysLogoV10Min
        {
            // There is no setter, so only this getter fills the cache, and a found URL lasts for
            // the life of the process.
            get
            {
                if (!string.IsNullOrEmpty(_SysLogoV10Min)) return _SysLogoV10Min;
                long logoImgID = PublicFuction.CNullToInt64(new SystemParamValue().getParamValue("901001", "35", SystemCompany.Company.GroupID, SystemCompany.Company.DepCompanyID));
                if (logoImgID == 0)
                {
                    return "";
                }
                DataTable dt = (new SystemFile()).QueryDesc(string.Format(" And FileID={0}", logoImgID), "");
                if (dt.Rows.Count != 0)
                {
                    _SysLogoV10Min = dt.Rows[0]["URL"].ToString();
                }
                else
                {
                    _SysLogoV10Min = "";
                }
                return _SysLogoV10Min;
            }
        }
                                                                                                               
        public string SysTitle
        {
            get { return SystemCompany.Company.SysTitle; }
        }

        /// <summary>
        /// Sends each hashtable entry to the System_Config stored procedure as a VarChar(1000)
        /// parameter. Keys are used unchanged as parameter names, so they must match the
        /// procedure's parameters. A null value throws when ToString is called on it.
        /// </summary>
        public ReturnCode SystemConfig(Hashtable ht)
        {
            IDictionaryEnumerator enumerator = ht.GetEnumerator();
            ParameterList param = new ParameterList();
            while (enumerator.MoveNext())
            {
                param.addParameter(enumerator.Key.ToString(), SqlDbType.VarChar, 1000, enumerator.Value.ToString());
            }
            // Needs a current HttpContext whose session holds UserID; if either is null, this line
            // throws.
            param.addParameter("@UserID", SqlDbType.VarChar, 1000, System.Web.HttpContext.Current.Session["UserID"].ToString());
            return DataSource.RunProc("System_Config",param);

        }

        public override int findAll()
        {
            return submit(OperatorType.None);
        }

        public int findByCompanyID(int companyID)
        {
            // companyID is an int, so it is written into the SQL as digits, for example "where
            // CompanyID=5", against the table given to the constructor.
            string strSql = "select * from " + this.TableName + " where CompanyID=" + companyID;
            return submit(strSql, OperatorType.None);
        }

        /// <summary>
        /// Queues parameters on the inherited Parameters list and submits an update with detailed
        /// logging. A null Register leaves that column out. ValidityDate is sent as yyyy-MM-dd
        /// text, and RegDate is the current time formatted by the current culture.
        /// </summary>
        public int Register(string Register, string CompanyID, DateTime ValidityDate)
        {
            if (Register != null)
            {
                Parameters.addParameter("@Register", Register);
            }
            Parameters.addParameter("@CompanyID", CompanyID);
            Parameters.addParameter("@ValidityDate", ValidityDate.ToString("yyyy-MM-dd"));
            Parameters.addParameter("@RegDate", DateTime.Now.ToString());
            // The only condition is the always-true 1=1, so no row filter is added here; the
            // update overloads below do the same.
            Parameters.addConditions("AND", "1=1");
            return submit(OperatorType.Update, LoggerType.Detail);
        }

        /// <summary>
        /// 详细信息。
        /// </summary>
        /// <returns>返回。</returns>
        public DataTable GetCompanyInfo()
        {
            // Returns every System_Company row, whereas Init reads only the first.
            string commandText = "Select * From System_Company ";
            DataTable Dt = new DataTable();
            DataSource.Query(commandText.ToString(),null, Dt);
            return Dt;
        }
        /// <summary>
        /// 详细信息。
        /// </summary>
        /// <returns>返回。</returns>
        public DataTable GetCompanySetting(string depCompanyID, string depGroupID)
        {
            // Compares with plain equality, unlike Init's isnull match, so passing an empty string
            // does not find a row whose DepCompanyID or DepGroupID is NULL.
            string commandText = "SELECT * FROM dbo.System_Company_Setting WHERE DepCompanyID=@DepCompanyID AND DepGroupID=@DepGroupID ";
            ParameterList param = new ParameterList();
            param.addParameter("@DepCompanyID", SqlDbType.VarChar, 0, depCompanyID);
            param.addParameter("@DepGroupID", SqlDbType.VarChar, 0, depGroupID);
            DataTable Dt = new DataTable();
            DataSource.Query(commandText, param, Dt);
            return Dt;
        }

        /// <summary>
        /// 根据部门机构ID获取CompanyID,GroupID,CompanyName,GroupName
        /// </summary>
        /// <returns>返回。</returns>
        public DataTable GetDepInfo(string departmentID)
        {
            StringBuilder commandText = new StringBuilder();
            // OrganizationKind, with NULL read as 0, decides where company and group come from.
            // Kind 0 takes the department's CompanyID and that company's name from b. Kind 1
            // treats the department itself as the company, and kind 2 treats it as the group. For
            // example, a kind-1 department D7 with GroupID G1 yields CompanyID D7, its own
            // AncestorName, GroupID G1 and G1's name from c. Any other kind yields '' for the
            // company ID and name.
            commandText.AppendLine("SELECT CASE WHEN ISNULL(a.OrganizationKind,0)=0 THEN a.CompanyID WHEN ISNULL(a.OrganizationKind,0)=1 THEN a.DepartmentID ELSE '' END AS CompanyID,");
            commandText.AppendLine("CASE WHEN ISNULL(a.OrganizationKind,0)=0 THEN b.AncestorName WHEN ISNULL(a.OrganizationKind,0)=1 THEN a.AncestorName ELSE '' END AS CompanyName,");
            commandText.AppendLine("CASE WHEN ISNULL(a.OrganizationKind,0)=2 THEN a.DepartmentID ELSE a.GroupID END AS GroupID,");
            commandText.AppendLine("CASE WHEN ISNULL(a.OrganizationKind,0)=2 THEN a.AncestorName ELSE c.AncestorName END AS GroupName");
            commandText.AppendLine("FROM dbo.System_Department a WITH(NOLOCK)");
            // The LEFT JOINs keep the department row when its company or group record is missing;
            // the joined names then come back NULL.
            commandText.AppendLine("LEFT JOIN System_Department b WITH(NOLOCK) ON a.CompanyID=b.DepartmentID");
            commandText.AppendLine("LEFT JOIN System_Department c WITH(NOLOCK) ON a.GroupID=c.DepartmentID");
            commandText.AppendLine("WHERE a.DepartmentID=@DepartmentID");

            ParameterList param = new ParameterList();
            param.addParameter("@DepartmentID", SqlDbType.VarChar, 0, departmentID);
            DataTable Dt = new DataTable();
            // An unknown department ID gives a table with no rows.
            DataSource.Query(commandText.ToString(), param, Dt);
            return Dt;
        }
        
        /// <summary>
        /// 更新详细。
        /// </summary>
        /// <param name="ht">哈希表。</param>
        /// <returns>返回。</returns>
        public ReturnCode UpdateSetting(Hashtable ht)
        {
            // Writes one System_Company_Setting row from the hashtable in a single batch,
            // converting each entry through the PublicFuction helpers before binding.
            ParameterList param = new ParameterList();
            param.addParameter("@ID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(ht["ID"]));
            param.addParameter("@SettingID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(ht["SettingID"]));
            param.addParameter("@Title", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["Title"]));
            param.addParameter("@Ver", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["Ver"]));
            param.addParameter("@InstallDate", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["InstallDate"]));
            param.addParameter("@CompanyID", SqlDbType.Int, 0, PublicFuction.CNullToInt(ht["CompanyID"]));
            param.addParameter("@CompanyName", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["CompanyName"]));
            param.addParameter("@CompanyNameEng", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["CompanyNameEng"]));
            param.addParameter("@Address", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["Address"]));
            param.addParameter("@Contact", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["Contact"]));
            param.addParameter("@AppLogoFileID", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["AppLogoFileID"]));
            param.addParameter("@DepCompanyID", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["DepCompanyID"]));
            param.addParameter("@DepGroupID", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["DepGroupID"]));
            param.addParameter("@AppWorkBenchFileID", SqlDbType.VarChar, 0, PublicFuction.CNullToStr(ht["AppWorkBenchFileID"]));

            long settingID = PublicFuction.CNullToInt64(ht["SettingID"]);
            StringBuilder commandText = new StringBuilder();
            // A SettingID of 0 inserts a new row; any other value updates the row whose ID equals
            // it.
            if (settingID == 0)
            {
                commandText.AppendLine("INSERT INTO dbo.System_Company_Setting(Title,CompanyID,CompanyName,Address,Contact,Ver,");
                commandText.AppendLine("InstallDate,CompanyNameEng,DepCompanyID,DepGroupID,AppLogoFileID,AppWorkBenchFileID)");
                commandText.AppendLine("select @Title,@CompanyID,@CompanyName,@Address,@Contact,@Ver,@InstallDate,@CompanyNameEng,");
                commandText.AppendLine("@DepCompanyID,@DepGroupID,@AppLogoFileID,@AppWorkBenchFileID");
            }
            else
            {
                commandText.AppendLine("UPDATE System_Company_Setting ");
                commandText.AppendLine("SET Title=@Title,CompanyID=@CompanyID,CompanyName=@CompanyName,Address=@Address,Contact=@Contact,");
                commandText.AppendLine("Ver=@Ver,InstallDate=@InstallDate,CompanyNameEng=@CompanyNameEng,DepCompanyID=@DepCompanyID,");
                commandText.AppendLine("DepGroupID=@DepGroupID,AppLogoFileID=@AppLogoFileID,AppWorkBenchFileID=@AppWorkBenchFileID");
                commandText.AppendLine("WHERE ID=@SettingID");
            }

            //机构信息保存到System_Company表
            if (PublicFuction.CNullToStr(ht["DepGroupID"]) == "")
            {
                commandText.AppendLine("UPDATE System_Company ");
                commandText.AppendLine("SET Title=@Title,CompanyName=@CompanyName,Address=@Address ");
            }

            // Both statements run in one Execute call with the same parameters. The cached Company
            // values are not reloaded here, so readers see the new values only after Init runs
            // again.
            ReturnCode rtnCode = DataSource.Execute(commandText.ToString(), param);
            return rtnCode;
        }

        public static long LoginBackgroundFileID
        {
            get
            {
                // Unlike the image properties, this returns the raw file ID with no SystemFile
                // lookup.
                if (_LoginBackgroundFileID == 0)
                {
                    _LoginBackgroundFileID = PublicFuction.CNullToInt64(new SystemParamValue().
                        getParamValue("901001", "17", SystemCompany.Company.GroupID, SystemCompany.Company.DepCompanyID));
                }
                return _LoginBackgroundFileID;
            }
        }

        public int update(string companyName, string address, string contact, string title, long id)
        {
            // Only non-null arguments are queued: null leaves a column out of the update, while an
            // empty string is sent and stored.
            if (companyName != null)
            {
                Parameters.addParameter("@CompanyName", companyName);
            }
            if (address != null)
            {
                Parameters.addParameter("@Address", address);
            }
            if (contact != null)
            {
                Parameters.addParameter("@Contact", contact);
            }
            if (title != null)
            {
                Parameters.addParameter("@title", title);
            }
            Parameters.addConditions("AND", "1=1");
            return submit(OperatorType.Update, LoggerType.None);
        }

        public int update(string companyName, string address, string contact, string contactPhone, string contactEmail, string Logo, string title)
        {
            if (companyName != null)
            {
                Parameters.addParameter("@CompanyName", companyName);
            }
            if (address != null)
            {
                Parameters.addParameter("@Address", address);
            }
            if (contact != null)
            {
                Parameters.addParameter("@Contact", contact);
            }
            if (contactPhone != null)
            {
                Parameters.addParameter("@ContactPhone", contactPhone);
            }
            if (contactEmail != null)
            {
                Parameters.addParameter("@ContactEmail", contactEmail);
            }
            // Logo is also left out when empty, so an empty string cannot clear the stored logo.
            if (Logo != null && !Logo.Equals(""))
            {
                Parameters.addParameter("@Logo", Logo);
            }
            if (title != null)
            {
                Parameters.addParameter("@title", title);
            }
            Parameters.addConditions("AND", "1=1");
            return submit(OperatorType.Update, LoggerType.Detail);
        }

        public int update(string companyName, string address, string contact, string title, long id, string companyNameEng, long appLogoFileID)
        {
            if (companyName != null)
            {
                Parameters.addParameter("@CompanyName", companyName);
            }
            if (address != null)
            {
                Parameters.addParameter("@Address", address);
            }
            if (contact != null)
            {
                Parameters.addParameter("@Contact", contact);
            }
            if (title != null)
            {
                Parameters.addParameter("@title", title);
            }
            if (companyNameEng != null)
            {
                Parameters.addParameter("@companyNameEng", companyNameEng);
            }
            // AppLogoFileID is always sent as its decimal text, so 0 becomes "0".
            Parameters.addParameter("@AppLogoFileID", appLogoFileID.ToString());
            Parameters.addConditions("AND", "1=1");
            return submit(OperatorType.Update, LoggerType.None);
        }

    }


    /// <summary>
    /// 系统参数
    /// </summary>
    public class SystemConfigs : BusinessBase
    {
        public SystemConfigs() : base("System_Configs") { }

        public SystemConfigsEntity GetSystemConfigsByDB()
        {
            // Uses the default connection string from SysConfig.
            return GetSystemConfigsByDB(SysConfig.ConnectionString);
        }

        /// <summary>
        /// 从指定数据库连接获取 System_Configs 实体对象
        /// </summary>
        /// <returns></returns>
        public SystemConfigsEntity GetSystemConfigsByDB(string connStr)
        {
            // The query runs on a connection built from the given string, so another database's
            // System_Configs can be read. Only the first row is mapped, and an empty table yields
            // an entity with default property values.
            SqlConnection conn = new SqlConnection(connStr);
            string strSql = "select * from System_Configs";
            DataTable dtConfigs = new DataTable();
            DataSource.Query(conn, strSql, null, dtConfigs);
            SystemConfigsEntity ConfigsEntity = new SystemConfigsEntity();
            if (dtConfigs.Rows.Count > 0)
            {
                // T is inferred as SystemConfigsEntity, so columns are matched against that
                // class's property names.
                ConfigsEntity.FillPropertyValueAuto(dtConfigs.Rows[0], ConfigsEntity);
            }
            return ConfigsEntity;
        }
    }
}
