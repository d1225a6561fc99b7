using System;
using System.IO;
using System.Web;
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
        }

        public static StringWriter Output;

        /// <summary>Starts a new request; userID &gt; 0 makes it a logged-in user's request.</summary>
        public static HttpContext Request(long userID = 0, string url = "http://localhost/default.aspx", string query = "")
        {
            Output = new StringWriter();
            HttpContext context = new HttpContext(new HttpRequest("", url, query), new HttpResponse(Output));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            if (userID > 0) context.Session["UserID"] = userID;
            HttpContext.Current = context;
            return context;
        }
    }
}
