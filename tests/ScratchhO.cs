using System; using System.Collections; using System.Data; using BelleRia.Ado; using BelleRia.Base; using BelleRia.Business; using Xunit; using Xunit.Abstractions;
namespace BelleRia.Tests {
public class ScratchhO {
 ITestOutputHelper o; public ScratchhO(ITestOutputHelper o){this.o=o;}
 static DataTable Rows(string sql) { DataTable dt = new DataTable(); DataSource.Query(sql, null, dt); return dt; }
 void Dump(DataTable dt){ foreach(DataRow r in dt.Rows) o.WriteLine(string.Join(" | ", r.ItemArray)); }
 [Fact] public void S() {
  TestSite.Request(1);
  foreach (string q in new[]{
   "declare @tb table(ID int identity, D varchar(16)) select 1",
   "select 5",
   "declare @td table(ID int, D varchar(16)) insert into @td (ID, D) values (1, '5') select * from @td",
   "select 6",
  }) { var dt = new DataTable(); var rc = DataSource.Query(q, null, dt); o.WriteLine(rc.Code + " " + rc.Summary + " " + rc.Message + " => " + (dt.Rows.Count>0? dt.Rows[0][0]:"")); }
 }}}
