/*
 * Posts work-order progress to an ESB endpoint as JSON and wraps PublicFunction's AES helpers.
 * Every call reads the endpoint from System_ParamValue 10000101 item 3.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using BelleRia.Ado;
using BelleRia.Base;

namespace NewSee.ESBClient
{
    /// <summary>
    /// ESB 客户端接口
    /// </summary>
    public class Interface
    {
        /// <summary>
        /// 推送工单进度到ESB(地址:System_ParamValue 10000101/3,未配置则不推送)
        /// </summary>
        /// <returns>成功返回空串,否则返回错误信息</returns>
        public string RequestESBInderface(ESBProgress info)
        {
            string url = new SystemParamValue().getParamValue("10000101", "3");
            // An unset URL returns the same empty string as success, so callers can't tell "not
            // sent" from "sent".
            if (string.IsNullOrEmpty(url)) return string.Empty;
            try
            {
                // ESBProgress serializes with its property names as they stand, and by Json.NET's
                // default its enum properties come out as numbers.
                byte[] data = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(info));
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                // ContentLength counts UTF-8 bytes, not characters: each Chinese character adds 3.
                request.ContentLength = data.Length;
                using (Stream s = request.GetRequestStream()) s.Write(data, 0, data.Length);
                // GetResponse throws WebException for 4xx and 5xx replies, and the catch turns
                // that into the exception message. The formatted text is reached only for other
                // non-200 codes, such as 204.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode == HttpStatusCode.OK ? string.Empty : string.Format("ESB returned HTTP {0}", response.StatusCode);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }

    /// <summary>
    /// ESB 工单进度
    /// </summary>
    public class ESBProgress
    {
        public string NWCode { get; set; }
        public string ID { get; set; }
        public BelleRia.Tools.ESB.WorkStatus WorkStatus { get; set; }
        public BelleRia.Tools.ESB.KindID KindID { get; set; }
        public string Remark { get; set; }
    }

    /// <summary>
    /// AES加解密(ECB/PKCS7,Base64)
    /// </summary>
    public class AES
    {
        public static string Encrypt(string toEncrypt, string key)
        {
            return PublicFunction.AppEncrypt(toEncrypt, key);
        }

        public static string Decrypt(string toDecrypt, string key)
        {
            return PublicFunction.AppDecrypt(toDecrypt, key);
        }
    }
}
