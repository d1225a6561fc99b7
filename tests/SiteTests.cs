using System;
using System.Data.SqlClient;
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
            Assert.Equal(0, Start("--background"));
        }

        public void Dispose()
        {
            Start("--stop");
        }

        [Fact]
        public void J82_server_API_validates_expressions_and_lists_fields()
        {
            using (SqlConnection c = new SqlConnection("Data Source=127.0.0.1,14330;Initial Catalog=BelleRia;User ID=sa;Password=sa;Encrypt=false"))
            {
                c.Open();
                new SqlCommand("INSERT INTO System_Expression_FieldConfig (ModuleName, FieldName, ExpressionText, OrderID) VALUES ('工资', 'BaseSalary', '基本工资', 1)", c).ExecuteNonQuery();
            }
            Assert.Contains("\"NWRespCode\":\"0000\"", Post("SYS_Expression_Validate", "{\"ExpressionText\":\"1+2\"}"));
            Assert.DoesNotContain("\"NWRespCode\":\"0000\"", Post("SYS_Expression_Validate", "{\"ExpressionText\":\"1+\"}"));
            Assert.DoesNotContain("\"NWRespCode\":\"0000\"", Post("SYS_Expression_Validate", "{\"ExpressionText\":\"取整(1.5)\"}"));   // ROUND needs its length
            Assert.Contains("基本工资", Post("SYS_Expression_getBusinessField", "{\"ModuleName\":\"工资\"}"));
        }

        private static string Post(string code, string data)
        {
            using (WebClient web = new WebClient { Encoding = Encoding.UTF8 })
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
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
