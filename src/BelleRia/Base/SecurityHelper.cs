/*
 * Checks that a request's Referer host is either the request's own host or listed in a whitelist
 * stored as system parameters. The whitelist is read from the database on the first check and then
 * kept in static fields for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using BelleRia.Ado;
using System.Data;

namespace BelleRia.Base
{
    /// <summary>
    /// 安全帮助器
    /// </summary>
    public class SecurityHelper
    {
        public static bool isUseWhiteList
        {
            get
            {
               // Reads the parameter each time the property is read; true only when the returned
               // value equals "1".
               return  new SystemParamValue().getParamValue(("901022"),("1")).Equals("1");
                
            }
        }

       public static  bool isLoadWhiteList = false;
        /// <summary>
       /// 加载域名白名单
        /// </summary>
        public static List<string> whiteList = new List<string>();
        /// <summary>
        /// 检查http头域名
        /// </summary>
        /// <returns></returns>
        public static bool CheckReferer()
        {
           try
            {                
                Uri url = HttpContext.Current.Request.Url;//域名
                string refererr = HttpContext.Current.Request.UrlReferrer.Host;//源域名
                // Loads once per process; later changes to the stored whitelist are not seen until
                // restart.
                if (!isLoadWhiteList)
                {
                    DataTable dt = new SystemParamValue().GetParamValueName("901023");
                    foreach (DataRow row in dt.Rows)
                    {
                        string ipAddress = PublicFuction.CObjToStr(row["ParamValue"]);
                        whiteList.Add(ipAddress);

                    }
                    isLoadWhiteList = true;
                }

                // Exact string match on host names only, so scheme and port play no part.
                return whiteList.Contains(refererr) || refererr == url.Host;
           }
            catch
            {
                // Any failure counts as a failed check, including a request with no Referer
                // header, where UrlReferrer is null.
                return false;
            }
        }
    }
}
