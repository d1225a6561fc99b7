using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using BelleRia.Base;

namespace BelleRia.Tests
{
    /// <summary>
    /// A request of the site as the program runs it: HttpContext with a session, the config read at application start.
    /// </summary>
    public static class TestSite
    {
        static TestSite()
        {
            // the site's folder: Mono's ASP.NET reads its configuration from Web.config there
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            log4net.Config.XmlConfigurator.Configure(); // as Global.Application_Start
            SysConfig.OnApplicationStart(AppDomain.CurrentDomain.BaseDirectory);
            TestDatabase.Ensure();
            // the DES key (appSettings DESKey/DESIV) is read before the first request starts Mono's web configuration, which finds no Web.config here
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(BelleRia.Service.MemberService).TypeHandle);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(BelleRia.Ado.OADes).TypeHandle);
        }

        public static StringWriter Output;

        /// <summary>Starts a new request; userID &gt; 0 makes it a logged-in user's request.</summary>
        public static HttpContext Request(long userID = 0, string url = "http://localhost/default.aspx", string query = "")
        {
            Output = new StringWriter();
            return Session(new HttpContext(new HttpRequest("", url, query), new HttpResponse(Output)), userID);
        }

        /// <summary>Starts a new POST request of page (under the site's root) carrying body.</summary>
        public static HttpContext Post(long userID, string page, string body)
        {
            Output = new StringWriter();
            return Session(new HttpContext(new PostRequest(page, body, Output)), userID);
        }

        static HttpContext Session(HttpContext context, long userID)
        {
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            if (userID > 0) context.Session["UserID"] = userID;
            HttpContext.Current = context;
            return context;
        }

        class PostRequest : SimpleWorkerRequest
        {
            readonly byte[] body;

            public PostRequest(string page, string body, TextWriter output) : base(page, "", output) { this.body = Encoding.UTF8.GetBytes(body); }
            public override string GetHttpVerbName() { return "POST"; }
            public override string GetKnownRequestHeader(int index) { return index == HeaderContentLength ? body.Length.ToString() : null; }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        }
    }
}
