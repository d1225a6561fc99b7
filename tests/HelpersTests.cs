using System;
using BelleRia.Base;
using Xunit;

namespace BelleRia.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void J75_conversions_are_null_safe()
        {
            Assert.Equal("", PublicFuction.CNullToStr(DBNull.Value));
            Assert.Equal(0, PublicFuction.CNullToInt("abc"));
            Assert.Equal(12, PublicFuction.CNullToInt("12"));
        }

        [Fact]
        public void J76_money_in_chinese_capitals()
        {
            Assert.Equal("壹佰贰拾叁圆肆角伍分", new PublicFuction().ToMoneyCN(123.45m));
        }
    }
}
