/*
 * Wires the ASP.NET application events. Startup configures log4net and then hands the site's
 * physical root path to SysConfig, and each session start and end passes its SessionID to
 * MainUIUtil.
 */
namespace BelleRia.Base
{
    using BelleRia.Ado;
    using System;
    using System.Web;

    /// <summary>
    /// 站点应用程序（site/Global.asax）
    /// </summary>
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            SysConfig.OnApplicationStart(HttpRuntime.AppDomainAppPath);
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            MainUIUtil.Session_Start(Session.SessionID);
        }

        protected void Session_End(object sender, EventArgs e)
        {
            MainUIUtil.Session_End(Session.SessionID);
        }
    }
}
