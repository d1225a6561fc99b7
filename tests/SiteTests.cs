/*
 * Runs the site's start.sh in the background before each test and stops it afterwards, then sends
 * JSON server packages over HTTP to newseeserver.aspx and checks the response text. xUnit builds a
 * new instance for every Fact, so the constructor and Dispose bracket each test with a start and a
 * stop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Xunit;

namespace BelleRia.Tests
{
    /// <summary>
    /// The site as the README starts it (start.sh: the stand-in, fastcgi-mono-server4, nginx), called over HTTP.
    /// </summary>
    public class SiteTests : IDisposable
    {
        private const string Site = "http://127.0.0.1:8080/";

        public SiteTests()
        {
            // A nonzero exit from start.sh fails construction, so the test body never runs against
            // a site that did not come up.
            Assert.Equal(0, Start("--background"));
        }

        public void Dispose()
        {
            // The exit code of the stop call is not checked, so a failed stop does not fail the
            // test.
            Start("--stop");
        }

        [Fact]
        public void J82_server_API_validates_expressions_and_lists_fields()
        {
            Assert.Contains("\"NWRespCode\":\"0000\"", Post("SYS_Expression_Validate", "{\"ExpressionText\":\"GradeLevel*2+DisCountQuota\"}"));
            Assert.DoesNotContain("\"NWRespCode\":\"0000\"", Post("SYS_Expression_Validate", "{\"ExpressionText\":\"1+\"}"));
            Assert.DoesNotContain("\"NWRespCode\":\"0000\"", Post("SYS_Expression_Validate", "{\"ExpressionText\":\"取整(1.5)\"}"));   // ROUND needs its length
            Assert.Contains("职级", Post("SYS_Expression_getBusinessField", "{\"ModuleName\":\"人事\"}"));   // the shipped fields
        }

        private static string Post(string code, string data)
        {
            using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The code goes into Head.NWCode and data, which must already be JSON text,
                // becomes the Data member unquoted; the response body is decoded as UTF-8.
                return web.UploadString(Site + "newseeserver.aspx", "{\"Request\":{\"Head\":{\"NWCode\":\"" + code + "\"},\"Data\":" + data + "}}");
            }
        }

        private static int Start(string arg)
        {
            Process p = Process.Start(new ProcessStartInfo("bash", Path.Combine(TestDatabase.Root, "start.sh") + " " + arg) { UseShellExecute = false });
            p.WaitForExit();
            return p.ExitCode;
        }
    }
}
