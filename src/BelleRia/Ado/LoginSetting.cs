/*
 * Loads login and main-window settings from system parameters into static fields and builds the
 * page a user lands on after login. Most getters check a sentinel (-1, "-1" or empty) and call
 * Init on first use. Init runs one query for parameter types 901001, 901008 and 90100510 and fills
 * every Init-backed field at once, so later reads come from memory for the life of the application
 * domain. The report settings are fetched separately, each by its own getter. RealMainURL combines
 * WindowType, MainURL, Ver and LoginURL into an application-relative path.
 */
namespace BelleRia.Ado
{
    using BelleRia;
    using BelleRia.Base;
    using System;
    using System.Configuration;
    using System.Data;
    using System.Web;

    /// <summary>
    /// 登系统的一些配置 及方法。
    /// </summary>
    public class LoginSetting : BusinessBase
    {
        /// <summary>
        /// 现象处理方式 1.本地提示[默认] 2.webservice提示 3.webservice处理 ... ...
        /// </summary>
        private static int _LoginType = -1;
        /// <summary>
        /// 登录后窗口方式 1 无框架 2 框架
        /// </summary>
        private static int _WindowType = -1;
        /// <summary>
        /// 自定义登录后主页面 -1 表示未加载
        /// </summary>
        private static string _MainURL = "-1";     
        /// <summary>
        /// 2 v8版本
        /// </summary>
        private static int _Ver = -1;
        /// <summary>
        /// 收费系统密码修改周期
        /// </summary>
        private static int _ChargePWDCycle = -1;
        /// <summary>
        ///界面风格
        /// </summary>
        private static string _SysSkin = string.Empty;

        /// <summary>
        /// The report login flag and URL are cached strings filled by their own getters, not by
        /// Init; empty means not yet read.
        /// </summary>
        private static string _IsFineReportLogin = string.Empty;
        private static string _FineReportUrl = string.Empty;
        /// <summary>
        /// 收费区间是否允许不连续。0-允许,1-不允许
        /// </summary>
        private static int _ChkMoney = -1;
        /// <summary>
        /// 如果不走数据库登录，需要走webservice做这个用户的登录
        /// </summary>
        private static string _LoginURL = string.Empty;

        /// <summary>
        /// 1.本地提示[默认] 2.webservice提示 3.webservice处理...
        /// </summary>
        public static int LoginType
        {           
            get
            {
                if (_LoginType < 0)
                {
                    Init();
                }
                return _LoginType;
            }
        }

        /// <summary>
        /// 1 无框架 2 框架
        /// </summary>
        public static int WindowType
        {
            get
            {
                if (_WindowType < 0)
                {
                    Init();
                }
                return _WindowType;
            }
        }

        /// <summary>
        /// 自定义登录主页
        /// </summary>
        public static string MainURL
        {
            get
            {
                // When no matching row exists, Init stores an empty string rather than "-1", so
                // this check triggers Init only until Init has run once.
                if (_MainURL.Equals("-1"))
                {
                    Init();
                }
                return _MainURL;
            }
        }

        /// <summary>
        /// 版本类型
        /// 2表示 V8版本
        /// </summary>
        public static int Ver
        {
            get
            {
                if (_Ver < 0)
                {
                    Init();
                }
                return _Ver;
            }
        }

        /// <summary>
        /// 密码修改周期,单位为月
        /// 0表示不限制
        /// </summary>
        public static int ChargePWDCycle
        {
            get
            {
                if (_ChargePWDCycle < 0)
                {
                    Init();
                }
                return _ChargePWDCycle;
            }
        }

        /// <summary>
        /// 界面风格
        /// </summary>
        public static string SysSkin
        {
            get
            {
                // Init falls back to "newwindows", so after one Init this is never empty.
                if (string.IsNullOrEmpty(_SysSkin))
                {
                    Init();
                }
                return _SysSkin;
            }
        }

        /// <summary>
        /// 启用报表登录及相关
        /// </summary>
        public static bool IsFineReportLogin
        {
            get
            {
                // If the parameter is stored empty, the cache stays empty and the query repeats on
                // every read; only the exact text "1" counts as enabled.
                if (string.IsNullOrEmpty(_IsFineReportLogin))
                {
                    _IsFineReportLogin = new SystemParamValue().getParamValue("10000000", "100");
                }
                return _IsFineReportLogin.Equals("1");
            }
        }
        public static string FineReportUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_FineReportUrl))
                {
                    _FineReportUrl = new SystemParamValue().getParamValue("10000000", "101");
                }
                return _FineReportUrl;
            }
        }

        /// <summary>
        /// 收费区间是否允许不连续
        /// </summary>
        public static bool ChkMoney
        {
            get
            {
                if (_ChkMoney < 0)
                {
                    Init();
                }
                // True when the stored value is 1; a missing row gives 0 and so false.
                return _ChkMoney == 1;
            }
        }

        /// <summary>
        /// 用于非数据库 webservice登录用的.
        /// </summary>
        public static string LoginURL
        {
            get
            {
                // Keyed on _LoginType, which Init sets in the same pass; checking _LoginURL
                // instead would rerun Init on every read whenever no URL is configured.
                if (_LoginType < 0)
                {
                    Init();
                }
                return _LoginURL;
            }
        }
        /// <summary>
        /// 初始全这些数据
        /// </summary>
        public static void Init()
        {
            //登录后设置参数的
            string groupId = BelleRia.Base.PublicFuction.CNullToStr(System.Configuration.ConfigurationSettings.AppSettings["GroupID"]);
            string comId = BelleRia.Base.PublicFuction.CNullToStr(System.Configuration.ConfigurationSettings.AppSettings["CompanyID"]);
            
            // Extra filter for company-specific rows: a row matches only when its CompanyID and
            // GroupID, with null read as empty, equal the CompanyID and GroupID app settings. For
            // example, with neither setting present, only rows whose two columns are both null or
            // empty match.
            string chkSQL = " And ISNULL(CompanyID,'')='" + comId + "' AND ISNULL(GroupID,'')='"+groupId+"'";

            SystemParamValue ParamValue = new SystemParamValue();
            // One database query; each setting below is picked from this table in memory, and a
            // missing row yields 0 or an empty string.
            System.Data.DataTable dt = ParamValue.queryParam(" And ParamTypeID IN('901001','901008','90100510') ");
            System.Data.DataRow[] drTemp = dt.Select("ParamTypeID='901001' And ParamValueID=2");
            _LoginType = drTemp.Length > 0 ? BelleRia.Base.PublicFuction.CNullToInt(drTemp[0]["ParamValue"].ToString()) : 0;

            drTemp = dt.Select("ParamTypeID='901001' And ParamValueID=7");
            _WindowType = drTemp.Length > 0 ? BelleRia.Base.PublicFuction.CNullToInt(drTemp[0]["ParamValue"].ToString()) : 0;
            // The main URL and the login URL are the only settings filtered by company and group.
            drTemp = dt.Select("ParamTypeID='901001' And ParamValueID=14" + chkSQL);
            _MainURL = drTemp.Length > 0 ? drTemp[0]["ParamValue"].ToString() : string.Empty;
            drTemp = dt.Select("ParamTypeID='901001' And ParamValueID=21");
            _ChkMoney = drTemp.Length > 0 ? BelleRia.Base.PublicFuction.CNullToInt(drTemp[0]["ParamValue"].ToString()) : 0;
            drTemp = dt.Select("ParamTypeID='901001' And ParamValueID=1" + chkSQL);
            _LoginURL = drTemp.Length > 0 ? drTemp[0]["ParamValue"].ToString().Trim() : string.Empty;

            drTemp = dt.Select("ParamTypeID='901008' And ParamValueID=1");
            _Ver = drTemp.Length > 0 ? BelleRia.Base.PublicFuction.CNullToInt(drTemp[0]["ParamValue"].ToString()) : 0;

            drTemp = dt.Select("ParamTypeID='90100510' And ParamValueID=1");
            _ChargePWDCycle = drTemp.Length > 0 ? BelleRia.Base.PublicFuction.CNullToInt(drTemp[0]["ParamValue"].ToString()) : 0;
 
            drTemp = dt.Select("ParamTypeID='901001' And ParamValueID=5");
            _SysSkin = (drTemp.Length > 0 && !string.IsNullOrEmpty(drTemp[0]["ParamValue"].ToString())) ? drTemp[0]["ParamValue"].ToString() : "newwindows";
            

        }

        /// <summary>
        /// 返回实际的登录后的主页面
        /// </summary>
        public static string RealMainURL
        {
            get
            {
                // Starts from the tab page, which also stays for any WindowType other than 0 or 1.
                string mainURL = "MainUI/MainUITabx.aspx";
                switch (WindowType)   //--主界面类型..
                {
                    case 0:
                        mainURL = "MainUI/MainUI2010.aspx";
                        break;
                    case 1:
                        mainURL = "MainUI/MainUITabx.aspx";
                        break;
                }
                // A root application path "/" becomes empty, so the final join does not produce
                // "//".
                string appPath = System.Web.HttpContext.Current.Request.ApplicationPath == "/" 
                                ? "": HttpContext.Current.Request.ApplicationPath;

                //如果自定义登录主页 存在，则取数据库中的..
                if (MainURL != "")
                {
                    // A non-empty custom main page from the company-filtered parameter overrides
                    // the WindowType choice.
                    mainURL = MainURL;
                }
                //如果是V8版...
                if (Ver > 0)
                {
                    // IndexOf > 0 requires "v8" to appear after the first character of LoginURL.
                    // The v9 test runs second, so a URL containing both gets the V9 page. For
                    // example, Ver 2 with LoginURL "/app/v9/login" gives MainUIV9.html.
                    if (LoginURL.ToLower().IndexOf("v8") > 0)
                    {
                        mainURL = "MainUI/MainUIV8.html";
                    }
                    if (LoginURL.ToLower().IndexOf("v9") > 0)
                    {
                        mainURL = "MainUI/MainUIV9.html";
                    }
                }
                // For example, ApplicationPath "/crm", WindowType 0, no custom page and Ver 0 give
                // "/crm/MainUI/MainUI2010.aspx"; at the root the result is
                // "/MainUI/MainUI2010.aspx".
                mainURL = appPath + "/" + mainURL;
                return mainURL;
            }
        }
    }
}
