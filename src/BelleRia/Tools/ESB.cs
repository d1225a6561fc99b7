/*
 * Sends a work order's progress update to two outside systems and turns any failure into a logged
 * exception. doAction first sends the order through the O2O path. That path fills missing contact
 * fields, maps the order's NWCode to a numeric request code, wraps the order in a header package,
 * encrypts it, posts it over HTTP, then decrypts the reply and parses it into Results. Only when
 * that path returns empty text does doAction forward a copy of the order to the ESB client.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using BelleRia.Ado;
using BelleRia.Tools.ESBEntity;
using NewSee.ESBClient;
using Newtonsoft;

namespace BelleRia.Tools
{
    public class ESB
    {
        /// <summary>
        /// Values are explicit, and Json.NET writes enums as their numbers by default, so
        /// renumbering changes what the O2O request carries.
        /// </summary>
        public enum KindID
        {
            其他 = 0,
            投诉 = 1,
            建议 = 2,
            表扬 = 3,
            维修 = 4,
            送水 = 5
        }
        public enum WorkStatus
        {
            待处理 = 0,
            处理中 = 1,
            已完成 = 2,
            作废 = 4,
            已评价 = 9
        }
        /// <summary>
        /// 同步进度状态
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static string doAction(ESBProgress info)
        {
            string returnString = string.Empty;
            // The ESB copy maps OrderID to ID and OrderStatus to WorkStatus; UserName, Phone and
            // Score are not carried over.
            NewSee.ESBClient.ESBProgress esb = new NewSee.ESBClient.ESBProgress();
            esb.NWCode = info.NWCode;
            
            esb.ID = info.OrderID;
            esb.WorkStatus = info.OrderStatus;
            esb.KindID = info.KindID;
            esb.Remark = info.Remark;

            // O2O runs first and a failure throws before the ESB call, so the ESB side is not told
            // about an order the O2O side rejected. This call may also fill UserName and Phone on
            // info itself.
            returnString = RequestO2OServer(info);
            if (!string.IsNullOrEmpty(returnString))
            {
                new SystemOperationLog().add(string.Format("O2O接口同步错误！\n详细错误信息:{0}",returnString));
                throw new Exception("O2O接口同步错误！\n详细错误信息：" + returnString);
                
            }
            // The ESB client signals success with null or empty text, so any other text is logged
            // and thrown.
            returnString = new Interface().RequestESBInderface(esb);
            if (!string.IsNullOrEmpty(returnString))
            {
                new SystemOperationLog().add(string.Format("ESB接口同步错误！\n详细错误信息:{0}", returnString));
                throw new Exception("ESB接口同步错误！\n详细错误信息：" + returnString); 
            }
            return returnString;
        }
        /// <summary>
        /// 是否开启O2O
        /// </summary>
        public static bool IsO2O
        {
            get
            {
            return 
            new SystemParamValue().getParamValue("10000101","1").Equals("1");
            }
        }
        /// <summary>
        /// 根据对像获取O2O的NWCode
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        public static int GetNWCode(ESBProgress Info)
        {
            // Only the code "2520" has a request code (8035). Every other code gives 0, which
            // RequestO2OServer treats as nothing to send and reports as success.
            switch (Info.NWCode)
            {
                case "2520": return 8035;
                default: return 0;
            }
        }
        /// <summary>
        /// 对O2O的消息进行格式化
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        public static ESBProgress FormatInfo(ESBProgress Info)
        {
            // When UserName is set, Phone is kept as given even if empty; otherwise both are
            // overwritten from SystemUsers. The object is changed in place, so the caller's
            // instance sees the new values.
            if (!string.IsNullOrEmpty(Info.UserName)) return Info;
            Info.UserName = SystemUsers.UserName;
            Info.Phone = SystemUsers.Phone;
            return Info;
        }
        /// <summary>
        /// 提交请求到O2O系统
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        public static string RequestO2OServer(ESBProgress Info)
        {
            if (!IsO2O)
            {
                return "";
            }
            Info = FormatInfo(Info);
            int NWCode = GetNWCode(Info);
            if (!(NWCode > 0)) return string.Empty;
            string error = "";
            string responseCode = "";
            try
            {
                RequestPackage pk = new RequestPackage();
                Head head = new Head();
                head.NWVersion = "1.0";
                head.NWCode = NWCode;

                head.NWGUID = Guid.NewGuid().ToString();
                head.NWExID = System.DateTime.Now.ToString("yyyyMMddhhmmss");

                pk.Head = head;
                pk.Data = Info;
                responseCode = RequestO2OServer(pk);
                new SystemOperationLog().add(string.Format("[返回的结果]：{0}", responseCode));
                Results returnObject = Newtonsoft.Json.JsonConvert.DeserializeObject<Results>(responseCode);
                // If the reply has a data block, responseCode becomes its NWRespCode. Only "0000"
                // counts as success, and any other code returns NWErrMsg as the error.
                if (returnObject != null && returnObject.Response.data != null)
                {
                    responseCode = returnObject.Response.data.NWRespCode;
                }
                if (responseCode != "0000")
                {
                    error = returnObject.Response.data.NWErrMsg;
                }
            }
            catch (Exception ex)
            {
                // Exceptions become error text instead of being thrown, prefixed with responseCode
                // as it stood, so a parse failure reports the decrypted reply before the
                // exception.
                error = responseCode + ex.ToString();
            }
            return error;
        }
        private static string RequestO2OServer(RequestPackage pk)
        {

            // The package is wrapped under a top-level Request key, e.g.
            // {"Request":{"Head":{...},"Data":{...}}}, and that whole text is encrypted as one
            // string.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(pk);
            string d = "{\"Request\":" + json + "}";
            //url
            string url = new SystemParamValue().getParamValue("10000101","2");
            new SystemOperationLog().add(string.Format("URL:{0}，[请求报文]：{1}",url,d));
            string result = HttpRequest(AES.Encrypt(d, "PLACEHOLDER_AES_KEY_32_CHARS_XXX"), url);
            new SystemOperationLog().add(string.Format("[未解码前返回结果]：{0}", result));
            //这里将返回结果转换回转义前的值
            result = result.Replace("+", "%2B");
            result = result.Replace(" ", "%20");
            result = HttpContext.Current.Server.UrlDecode(result);
            #region 同步验证
            //返回的结果
            result = AES.Decrypt(result, "PLACEHOLDER_AES_KEY_32_CHARS_XXX");
            new SystemOperationLog().add(string.Format("URL:{0}，[请求报文]：{1}，[返回结果]：{2}", url, d, result));
            return result;
            #endregion
        }
        private static string HttpRequest(string json,string url)
        {
            string responseResult = "";
            #region 同步
            byte[] data = System.Text.Encoding.UTF8.GetBytes(json);

            try
            {
                //同步开始 
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);
                request.Method = "POST";
                request.ContentLength = data.Length;
                request.ContentType = "text/xml";
                request.AllowAutoRedirect = false; //禁止重定向  
                using (System.IO.Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }

                // Automatic redirects are off, so a 307 is handled by posting the same body again
                // to the URI header's address, recursively. GetResponse throws WebException for
                // 4xx and 5xx, so the non-OK branch only sees other statuses.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                //获取重定向网页数据
                if (response.StatusCode == HttpStatusCode.TemporaryRedirect) //支持重定向  
                {
                    responseResult = HttpRequest(json, response.GetResponseHeader("URI").ToString());
                }
                else if (response.StatusCode != HttpStatusCode.OK)
                {
                    var message = string.Format("POST failed. Received HTTP {0}", response.StatusCode);
                    responseResult = message;
                }
                else
                {
                    //获取返回的字符串
                    Stream reader = response.GetResponseStream();
                    StreamReader sr = new StreamReader(reader);
                    responseResult = sr.ReadToEnd();
                    sr.Close();
                    reader.Close();
                }
                response.Close();
            }
            catch (Exception ex)
            {
                // Failures return only the exception message, which the caller then URL-decodes
                // and decrypts as if it were a reply.
                responseResult = ex.Message;
            }
            #endregion
            return responseResult;
        }
    }
}
