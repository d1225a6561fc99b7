/*
 * Serves JSON API calls. Each POST body is URL-decoded, decrypted when it isn't plain JSON, and
 * routed by Request.Head.NWCode to a handler method found by reflection. The reply holds the
 * request's Head plus the method's data. The code-to-method map is built once per AppDomain. Any
 * failure, including an unknown code, is logged and answered as a ReturnCode whose Summary holds
 * the exception message.
 */
namespace BelleRia.Base
{
    using BelleRia.Log;
    using BelleRia.Tools;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Web;
    using System.Web.SessionState;

    /// <summary>
    /// 服务端接口 newseeserver.aspx：报文 {"Request":{"Head":{"NWCode":接口编码,…},"Data":{…}}}，
    /// 调用 [Code] 标注为该接口编码的 IServerAPIHandler 方法，返回 {"Response":{"Head":…,"Data":ObteLixResponseData}}
    /// </summary>
    public class NewSeeServer : IHttpHandler, IRequiresSessionState
    {
        private static ILogger logger = new Logger();

        /// <summary>
        /// 接口编码与处理方法
        /// </summary>
        private static readonly Dictionary<string, ServerAPIHandlerClassInfo> handlers = LoadHandlers();

        /// <summary>
        /// Keeps concrete classes in IServerAPIHandler's assembly that implement it, and maps each
        /// public method's Code to its class and method; when two methods share a code, the one
        /// seen last wins.
        /// </summary>
        private static Dictionary<string, ServerAPIHandlerClassInfo> LoadHandlers()
        {
            Dictionary<string, ServerAPIHandlerClassInfo> list = new Dictionary<string, ServerAPIHandlerClassInfo>();
            foreach (Type type in typeof(IServerAPIHandler).Assembly.GetTypes())
            {
                if (!type.IsClass || type.IsAbstract || !typeof(IServerAPIHandler).IsAssignableFrom(type)) continue;
                foreach (MethodInfo method in type.GetMethods())
                {
                    CodeAttribute code = (CodeAttribute)Attribute.GetCustomAttribute(method, typeof(CodeAttribute));
                    if (code != null) list[code.Code] = new ServerAPIHandlerClassInfo { ClassType = type, HandleMethod = method };
                }
            }
            return list;
        }

        public bool IsReusable
        {
            // The handler keeps only static fields, so one instance can serve every request.
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            JToken head = null;
            ObteLixResponseData data;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                // A "+" or space is escaped before decoding so it survives as itself: "a+b"
                // becomes "a%2Bb" and decodes back to "a+b" rather than "a b".
                body = context.Server.UrlDecode(body.Replace("+", "%2B").Replace(" ", "%20")).Trim();
                if (!body.StartsWith("{")) body = DBAccessPageUrl.Decrypt_NwServer(body, DBAccessPageUrl.GetServerConfig());
                JObject package = JObject.Parse(body);
                // Head is read before the code is resolved, so the error for an unknown NWCode
                // still echoes the caller's Head.
                head = package.SelectToken("Request.Head");
                string nwCode = PublicFuction.CNullToStr(package.SelectToken("Request.Head.NWCode"));
                ServerAPIHandlerClassInfo info;
                if (!handlers.TryGetValue(nwCode, out info)) throw new Exception("接口不存在:" + nwCode);

                // A new handler instance is made for each call, and its UserID comes from the
                // session's "UserID" value.
                IServerAPIHandler handler = (IServerAPIHandler)Activator.CreateInstance(info.ClassType);
                handler.UserID = PublicFuction.CNullToInt(context.Session == null ? null : context.Session["UserID"]);
                JToken dataJson = package.SelectToken("Request.Data");
                data = (ObteLixResponseData)info.HandleMethod.Invoke(handler, new object[] { dataJson == null ? null : dataJson.ToString(Formatting.None) });
            }
            catch (Exception ex)
            {
                // MethodInfo.Invoke wraps a handler's exception in TargetInvocationException;
                // unwrapping it reports the handler's own message.
                if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                logger.LogException("newseeserver.aspx", ex);
                ReturnCode rc = new ReturnCode();
                rc.Summary = ex.Message;
                data = ObteLixPackageUtil.GetResponseData(rc);
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(new { Response = new { Head = head, Data = data } }));
        }
    }
}
