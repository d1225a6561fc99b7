using System.Data;
using BelleRia.Ado;
using BelleRia.Base;
using Xunit;

namespace BelleRia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void J21_J22_set_and_read_back_a_parameter()
        {
            TestSite.Request(1);
            SystemParamValue spv = new SystemParamValue();
            Assert.Equal(100, spv.add("23", "制度", "3", "3", "0"));
            Assert.Equal("制度", spv.getParamValueName("23", "3"));
            Assert.Equal(3, spv.queryParam(23).Rows.Count);
            Assert.Equal(100, spv.SetParamValue(901001, 20, "1").Code);
            Assert.Equal("1", spv.getParamValue("901001", "20"));
        }
    }
}
