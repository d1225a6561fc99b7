/*
 * Builds request addresses for a property-management order service and runs the two-step
 * authorization that supplies their token. Connection settings are read once into static fields.
 * GetCode posts the user name and SHA-1 password to get an authorization code, and GetAccess_token
 * trades that code for an access token with a local expiry time. The three Get*Url methods repeat
 * both steps when the token is missing or stale, then add param_json, app_key, access_token and
 * timestamp to the base address and return it without sending it. DoHttpPost sends the
 * authorization requests, returns either the response body or an error message as text, and logs a
 * masked summary of each call.
 */
using System;
using System.Text;
using System.Net;
using System.IO;


namespace BelleRia.Service
{
    public class DoPostHttps
    {
        /// <summary>
        /// Authorization code stored by GetCode and read by GetAccess_token, so GetCode must run
        /// first. It is static, so every instance of the class shares it.
        /// </summary>
        private static string code = string.Empty;
        /// <summary>
        /// Current token, shared by all instances. An empty value means none has been fetched yet,
        /// and together with expires_in it makes the Get*Url methods refresh.
        /// </summary>
        private static string access_token = string.Empty;
        /// <summary>
        /// Local time after which the token counts as stale. GetAccess_token sets it ten minutes
        /// before the lifetime the server reports runs out.
        /// </summary>
        private static DateTime expires_in;
        /// <summary>
        /// Static initializers read the settings from system parameters once, when the class is
        /// first used. Later changes to those parameters are not picked up by this class.
        /// </summary>
        private static string app_key = new BelleRia.Ado.SystemParamValue().getParamValue("10000102", "5");
        private static string client_secret = new BelleRia.Ado.SystemParamValue().getParamValue("10000102", "6");
        /// <summary>
        /// Base service address. The URL builders check its last character so the joined path has
        /// exactly one slash, and Substring throws if the address is empty.
        /// </summary>
        private static string url = new BelleRia.Ado.SystemParamValue().getParamValue("10000102", "2");
        private static string user_name = new BelleRia.Ado.SystemParamValue().getParamValue("10000102", "3");
        private static string user_password = new BelleRia.Ado.SystemParamValue().getParamValue("10000102", "4");
        /// <summary>
        /// POST请求
        /// </summary>
        /// <param name="json">POST数据</param>
        /// <param name="url">接口地址</param>
        /// <returns>返回POST请求结果</returns>
        public static string DoHttpPost(string json, string url)
        {
            // The parameter url hides the static base address, so here it is the full request
            // address with its query string. Every outcome, success or failure, ends up as text in
            // result.
            string result = "";
            //将JSON字符串转换为UTF-8编码的字节数组
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(json);

            HttpWebRequest req;
            HttpWebResponse resp;
            string result1;
            Stream rs;
            StreamReader reader;
            try
            {
                //打开连接
                req = (HttpWebRequest)WebRequest.Create(url);
                //设置POST提交方式
                req.Method = "POST";
                // ContentLength must match the bytes written below. For an empty json string it is
                // 0, and the POST carries only its query string, which is how GetCode and
                // GetAccess_token use it.
                req.ContentLength = buffer.Length;
                req.ContentType = "text/xml";

                //获取请求流，将数据提交到页面
                using (Stream reqs = req.GetRequestStream())
                {
                    reqs.Write(buffer, 0, buffer.Length);
                }

                //获取响应数据
                resp = (HttpWebResponse)req.GetResponse();
                // A non-OK status that does not throw yields a fixed message instead of the body,
                // e.g. "POST failed. Received HTTP Created" for status 201.
                if (resp.StatusCode != HttpStatusCode.OK)
                {
                    result1 = String.Format("POST failed. Received HTTP {0}", resp.StatusCode);
                    result = result1;
                }
                else
                {
                    // 获取响应流
                    rs = resp.GetResponseStream();
                    reader = new StreamReader(rs);
                    result = reader.ReadToEnd();

                    reader.Close();
                    rs.Close();
                }
                resp.Close();
              
            }
            catch (WebException webEx)
            {
                // Errors become the return value instead of propagating, so a caller gets an error
                // message and a response body as the same kind of string.
                result = webEx.Message;
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }

            // The address and the response text pass through MaskSecrets before they are written
            // to the log.
            string sLog = string.Format("接口调用:{0},{1},{2}", MaskSecrets(url), json, MaskSecrets(result));
            
            AddLog(sLog);

            return result;
        }

        /// <summary>
        /// 日志内容脱敏
        /// </summary>
        private static string MaskSecrets(string text)
        {
            // Null or empty text is returned unchanged, so the regex calls never receive null.
            if (string.IsNullOrEmpty(text))
                return text;
            // Query-string form: the name must follow ? or &, and the value runs to the next &.
            // For example, "&client_secret=abc&x=1" becomes "&client_secret=***&x=1".
            text = System.Text.RegularExpressions.Regex.Replace(text, "(?<=[?&])(user_password|client_secret|access_token|code)=[^&]*", "$1=***");
            // JSON form: "access_token" : "xyz" becomes "access_token":"***", and the spaces
            // around the colon are absorbed. Only access_token and code are masked inside JSON.
            return System.Text.RegularExpressions.Regex.Replace(text, "\"(access_token|code)\"\\s*:\\s*\"[^\"]*\"", "\"$1\":\"***\"");
        }

        /// <summary>
        /// 物业管理系统接单
        /// </summary>
        /// <param name="BusinessID"></param>
        /// <returns></returns>
        public string GetAcceptMaintainOrderUrl(string BusinessID)
        {
            // Both steps run in order because the token request needs the code that GetCode
            // fetches.
            if (access_token == string.Empty || expires_in < DateTime.Now)
            {
                GetCode();
                GetAccess_token();
            }
            string url_str = string.Empty;
            // BusinessID is inserted without quotes, so "123" gives {"vendor_order_sn":123}.
            url_str += "param_json={\"vendor_order_sn\":" + BusinessID + "}";
            url_str += "&app_key=" + app_key;
            url_str += "&access_token=" + access_token;
            // DateTime.Now.ToString() uses the current culture's format, so the timestamp text
            // depends on server settings.
            url_str += "&timestamp=" + DateTime.Now.ToString();

            // A base ending in "/" and a base without it both yield
            // base/property/acceptMaintainOrder?... with a single slash.
            if (url.Substring(url.Length - 1, 1) == "/")
                url_str = url + "property/acceptMaintainOrder?" + url_str;
            else
                url_str = url + "/property/acceptMaintainOrder?" + url_str;
            return url_str;
        }

        /// <summary>
        /// 物业管理系统取消接单
        /// </summary>
        /// <param name="BusinessID"></param>
        /// <returns></returns>
        public string GetCancelMaintainOrderUrl(string BusinessID)
        {
            // Same refresh rule and query layout as GetAcceptMaintainOrderUrl; only the path
            // differs.
            if (access_token == string.Empty || expires_in < DateTime.Now)
            {
                GetCode();
                GetAccess_token();
            }
            string url_str = string.Empty;
            url_str += "param_json={\"vendor_order_sn\":" + BusinessID + "}";
            url_str += "&app_key=" + app_key;
            url_str += "&access_token=" + access_token;
            url_str += "&timestamp=" + DateTime.Now.ToString();

            if (url.Substring(url.Length - 1, 1) == "/")
                url_str = url + "property/cancelMaintainOrder?" + url_str;
            else
                url_str = url + "/property/cancelMaintainOrder?" + url_str;
            return url_str;
        }

        /// <summary>
        /// 物业管理系统完成接单
        /// </summary>
        /// <param name="BusinessID"></param>
        /// <param name="Is_compensable"></param>
        /// <param name="Amount"></param>
        /// <returns></returns>
        public string GetAccomplishMaintainOrderUrl(string BusinessID, string Is_compensable, string Amount)
        {
            // Same token refresh as the other URL builders, run before the token is read into the
            // query.
            if (access_token == string.Empty || expires_in < DateTime.Now)
            {
                GetCode();
                GetAccess_token();
            }
            string url_str = string.Empty;
            // have_payment_flow is always false. Is_compensable and Amount are inserted as raw
            // JSON text, so "true" and "12.5" give ,"is_compensable":true,"amount":12.5}.
            url_str += "param_json={\"vendor_order_sn\":" + BusinessID + ",\"have_payment_flow\":false";
            url_str += ",\"is_compensable\":" + Is_compensable + ",\"amount\":" + Amount + "}";
            url_str += "&app_key=" + app_key;
            url_str += "&access_token=" + access_token;
            url_str += "&timestamp=" + DateTime.Now.ToString();

            if (url.Substring(url.Length - 1, 1) == "/")
                url_str = url + "property/accomplishMaintainOrder?" + url_str;
            else
                url_str = url + "/property/accomplishMaintainOrder?" + url_str;
            return url_str;
        }

        /// <summary>
        /// 1.1
        /// </summary>
        public void GetCode()
        {
            // Credentials travel in the query string of a POST with an empty body. The password is
            // sent as the lowercase SHA-1 hex produced by EncryptToSHA1.
            string url_str = string.Empty;
            url_str += "user_name=" + user_name;
            url_str += "&user_password=" + EncryptToSHA1(user_password);
            url_str += "&response_type=code";
            url_str += "&client_id=" + app_key;
            if (url.Substring(url.Length - 1, 1) == "/")
                url_str = url + "OAuth/authorize?" + url_str;
            else
                url_str = url + "/OAuth/authorize?" + url_str;

            // DoHttpPost returns error text rather than throwing, so a failed request shows up
            // here as a failure to deserialize.
            CodeEntity clImport = Newtonsoft.Json.JsonConvert.DeserializeObject<CodeEntity>(DoHttpPost("", url_str));
            code = clImport.code;
        }

        /// <summary>
        /// 1.2
        /// </summary>
        public void GetAccess_token()
        {
            // Exchanges the code stored by GetCode. Calling this alone would send an empty or
            // stale code.
            string url_str = string.Empty;
            url_str += "grant_type=authorization_code";
            url_str += "&code=" + code;
            url_str += "&client_id=" + app_key;
            url_str += "&client_secret=" + client_secret;
            if (url.Substring(url.Length - 1, 1) == "/")
                url_str = url + "OAuth/accessToken?" + url_str;
            else
                url_str = url + "/OAuth/accessToken?" + url_str;

            AccessTokenEntity clImport = Newtonsoft.Json.JsonConvert.DeserializeObject<AccessTokenEntity>(DoHttpPost("", url_str));
            access_token = clImport.access_token;
            // The lifetime in seconds is cut by 600 so the token is renewed early: an expires_in
            // of "7200" gives an expiry 6600 seconds from now.
            expires_in = DateTime.Now.AddSeconds(BelleRia.Base.PublicFuction.CNullToInt64(clImport.expires_in) - 600);
        }

        /// <summary>
        /// 密码加密成秘钥
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string EncryptToSHA1(string str)
        {
            // FormsAuthentication returns uppercase hex, which is lowered here, so any input
            // yields 40 lowercase hex characters.
            return System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(str, "SHA1").ToLower();
        }

        /// <summary>
        /// 日志记录
        /// </summary>
        private static void AddLog(string msg)
        {
            // Each call inserts one row stamped with the database server's GETDATE(), the current
            // user ID, an empty IP and type 0.
            string sql = @"INSERT INTO dbo.System_OperationLog(UserID,Summary,OperatorDate,IP,TypeID )
                            VALUES (@UserID,@Summary,GETDATE(),'',0)";
            BelleRia.Base.ParameterList pl = new BelleRia.Base.ParameterList();
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, BelleRia.Ado.SystemUsers.UserID);
            // Summary is declared as VarChar of 500, and the masked address, request and response
            // text all share that width.
            pl.addParameter("@Summary", System.Data.SqlDbType.VarChar, 500, msg);
            DataSource.Execute(sql, pl);
        }
    }

    /// <summary>
    /// 1.1
    /// </summary>
    public class CodeEntity : BelleRia.Base.NSEntityBase
    {
        /// <summary>
        /// Deserialization target for GetCode; Json.NET fills the code property from the response's
        /// "code" field.
        /// </summary>
        private string _code;

        public CodeEntity()
        {
        }
        public string code
        {
            get { return _code; }
            set { _code = value; }
        }
    }

    /// <summary>
    /// 1.2
    /// </summary>
    public class AccessTokenEntity : BelleRia.Base.NSEntityBase
    {
        /// <summary>
        /// Deserialization target for GetAccess_token. The shown code reads only access_token and
        /// expires_in, and expires_in is kept as text and turned into a number there.
        /// </summary>
        private string _access_token;
        private string _expires_in;
        private string _user_type;
        private string _user_name;
        private string _vendor_id;

        public AccessTokenEntity()
        {
        }
        public string access_token
        {
            get { return _access_token; }
            set { _access_token = value; }
        }
        public string expires_in
        {
            get { return _expires_in; }
            set { _expires_in = value; }
        }
        public string user_type
        {
            get { return _user_type; }
            set { _user_type = value; }
        }
        public string user_name
        {
            get { return _user_name; }
            set { _user_name = value; }
        }
        public string vendor_id
        {
            get { return _vendor_id; }
            set { _vendor_id = value; }
        }
    }
}
