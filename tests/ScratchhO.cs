using System; using System.Collections; using System.Data; using BelleRia.Ado; using BelleRia.Base; using BelleRia.Business; using Xunit; using Xunit.Abstractions;
namespace BelleRia.Tests {
public class ScratchhO {
 ITestOutputHelper o; public ScratchhO(ITestOutputHelper o){this.o=o;}
 [Fact] public void S() {
  TestSite.Request(1);
  o.WriteLine("buffer empty: " + Runtime.Buffer.IsEmpty + " kind=" + (Runtime.Buffer.getBuffer(SysBuffer.BufferType.Kind) == null));
  DataSource.Execute("INSERT INTO WEB_ResourceKind (KindId, KindName, Parent, Layer) VALUES ('90', N'帮助', '', 1), ('9001', N'常见问题', '90', 2)", null);
  Runtime.Buffer.load(); var kt = new KindTree(); o.WriteLine("kinds: " + kt.Root.Childs.Length + " " + kt.Root.Childs[0].Childs.Length);
  try { var ctx = TestSite.Request(7999); var a = new Authorization("1"); o.WriteLine("auth read " + a.Read + " status " + ctx.Response.StatusCode + " " + ctx.Response.RedirectLocation); } catch (Exception e) { o.WriteLine("auth ex " + e.GetType() + e.Message); }
  try { var ctx = TestSite.Request(0); var a = new Authorization("1"); o.WriteLine("auth0 " + ctx.Response.StatusCode + " " + ctx.Response.RedirectLocation); } catch (Exception e) { o.WriteLine("auth0 ex " + e.GetType() + e.Message); }
  o.WriteLine(TestSite.Output.ToString());
 }}}
