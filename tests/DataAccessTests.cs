using System.Data;
using BelleRia.Base;
using Xunit;

namespace BelleRia.Tests
{
    public class DataAccessTests
    {
        [Fact]
        public void J61_query_runs_on_the_database()
        {
            TestSite.Request(1);
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query("SELECT COUNT(*) AS N FROM System_ParamValue WITH(NOLOCK)", null, dt);
            Assert.True(rc.Code >= 0, rc.ToString());
            Assert.Equal(1, dt.Rows.Count);
        }
    }
}
