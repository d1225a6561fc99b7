/*
 * Checks the data layer and helper functions against exact expected results. Each database test
 * first calls TestSite.Request(1) and writes its own rows, under ParamTypeID 7001 or 7002 or bank
 * name 刻度, which its reads then filter on. Success is expected as Code 100 and a failed statement
 * as a negative Code. The conversion, money, text and encryption tests need no request.
 */
using System;
using System.Collections;
using System.Data;
using BelleRia.Ado;
using BelleRia.Base;
using Xunit;

namespace BelleRia.Tests
{
    public class CoreTests
    {
        [Fact]
        public void J61_query_execute_and_proc_with_output_and_return_value()
        {
            TestSite.Request(1);
            ParameterList pl = new ParameterList();
            pl.addParameter("@Name", SqlDbType.NVarChar, 50, "核心测试");
            // The insert is expected to report Code 100; the query below reads the same 7001 row
            // back to show it landed.
            Assert.Equal(100, DataSource.Execute("INSERT INTO System_ParamType (ParamTypeID, ParamTypeName) VALUES (7001, @Name)", pl).Code);

            DataTable dt = new DataTable();
            DataSource.Query("SELECT ParamTypeName FROM System_ParamType WITH(NOLOCK) WHERE ParamTypeID = @ID", Params("@ID", 7001), dt);
            Assert.Equal("核心测试", dt.Rows[0][0]);

            ParameterList proc = Params("@UserID", 1);
            proc.addParameter("@URL", SqlDbType.VarChar, 500, "/test");
            proc.addParameter("@SQL", SqlDbType.VarChar, 280, "select 1");
            proc.addParameter("@ID", SqlDbType.BigInt, 8);
            proc.addParameter("@MSG", SqlDbType.VarChar, 300);
            Assert.Equal(100, DataSource.RunProc("System_CurrentLimit_Begin", proc).Code);
            // Index 3 is @ID, counting @UserID as 0, @URL as 1 and @SQL as 2; the procedure is
            // expected to fill it with a positive number.
            Assert.True(Convert.ToInt64(proc.getParameter(3).Value) > 0);

            // A missing table is expected to surface as a negative Code, not as an exception.
            Assert.True(DataSource.Execute("INSERT INTO NoSuchTable VALUES (1)", null).Code < 0);

            pl.addConditions("AND", "ParamTypeID = 7001");
            Assert.Equal(pl.ConditionText, pl.Copy().ConditionText);   // a routed query runs on a copy
        }

        [Fact]
        public void J61_paged_query_returns_the_page_and_the_total()
        {
            TestSite.Request(1);
            for (int i = 0; i < 5; i++)
                DataSource.Execute("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (7002, " + i + ", 'p', 'v')", null);
            DataTable dt;
            int total;
            // With two rows a page, the second page of IDs 0 to 4 holds 2 and 3; both numbers in
            // the call are 2, so their order does not change that.
            DataSource.Query("SELECT ParamValueID FROM System_ParamValue WHERE ParamTypeID = 7002 ORDER BY ParamValueID", "ParamValueID", 2, 2, out dt, out total);
            Assert.Equal(5, total);
            Assert.Equal(new object[] { 2, 3 }, new object[] { Convert.ToInt32(dt.Rows[0][0]), Convert.ToInt32(dt.Rows[1][0]) });
        }

        [Fact]
        public void J61_reads_a_decimal_column_at_its_declared_scale()
        {
            TestSite.Request(1);
            // The literals carry no trailing zeros, so the expected "1.00" and "1.50" must come
            // from the column's scale.
            DataSource.Execute("INSERT INTO Wygl_Charge_BankQuota (BankName, Quota) VALUES ('刻度', 1), ('刻度', 1.5)", null);
            DataTable dt = new DataTable();
            DataSource.Query("SELECT Quota FROM Wygl_Charge_BankQuota WHERE BankName = '刻度' ORDER BY Quota", null, dt);
            Assert.Equal(new[] { "1.00", "1.50" }, new[] { dt.Rows[0][0].ToString(), dt.Rows[1][0].ToString() });
        }

        [Fact]
        public void J45_J64_table_class_inserts_updates_and_reads_a_blob()
        {
            TestSite.Request(1);
            SystemWord word = new SystemWord();
            long id = word.add(new byte[] { 1, 2, 3 });
            Assert.True(id > 0);
            Assert.Equal(100, word.update(new byte[] { 9 }, id.ToString()));
            word.findByContentId(id.ToString());
            Assert.Equal(1, word.RowsCount);
            Assert.Equal(new byte[] { 9 }, (byte[])word.fieldByName("content"));
            // Besides the data checks, the captured output is expected to contain "alert".
            Assert.Contains("alert", TestSite.Output.ToString());
        }

        [Fact]
        public void J65_buffers_and_table_structures()
        {
            TestSite.Request(1);
            DataBuffer.Instance.SetData("Dep_1", 1);
            DataBuffer.Instance.SetData("Dep_2", 2);
            DataBuffer.Instance.RemoveLike("Dep_");
            Assert.Null(DataBuffer.Instance.GetData("Dep_1"));
            Assert.Contains("paramvaluename", new SysBuffer().getFieldNames("System_ParamValue"));
        }

        [Fact]
        public void J75_conversions_are_null_safe()
        {
            Assert.Equal("", PublicFuction.CNullToStr(DBNull.Value));
            Assert.Equal(0, PublicFuction.CNullToInt("abc"));
            // The given day is a Thursday and the expected day is the Monday of that week.
            Assert.Equal(new DateTime(2026, 12, 7), new DateTime(2026, 12, 10).FirstDateOfWeek(false));
            Assert.Equal("3", PublicFuction.GetNumberValue("12.34", -1));      // the 1st decimal
            // monthEnd is expected as text without a year; with the current year put in front, one
            // day later must be the 1st.
            Assert.Equal(1, DateTime.Parse(DateTime.Today.Year + "-" + new PublicFrame().GetDateByFlag("monthEnd")).AddDays(1).Day);
        }

        [Fact]
        public void J76_money_in_chinese_capitals()
        {
            Assert.Equal("壹佰贰拾叁圆肆角伍分", new PublicFuction().ToMoneyCN(123.45m));
            Assert.Equal("壹拾贰万叁仟肆佰伍拾陆元柒角捌分", new PublicFuction().ToMoneyCNOld(123456.78m));
        }

        [Fact]
        public void J77_J78_text_and_sql_from_hashtables()
        {
            // Pairs are split on § and each key from its value on ∝; the apostrophe must come
            // through unchanged.
            Hashtable ht = PublicFunction.Str2HashTable("Name∝O'Brien§Age∝3");
            Assert.Equal("O'Brien", ht["Name"]);
            string sql = PublicFunction.GetInsertSql(ht, "T");
            Assert.Contains("INSERT", sql.ToUpper());
            Assert.Equal("a%b", PublicFunction.unescape(PublicFunction.escape("a%b")));
            Assert.False(PublicFuction.CheckString("'or 1=1"));
            Assert.Equal(" and T.Name like '%a%'", new PublicFrame().ParamToSql("T_sName_l=a§"));
            // The NULL item is expected to drop out of the IN list, while IsNull maps null column
            // values to 0.
            Assert.Equal(" And IsNull(T.C,0) IN( 1) ", PublicFrame.FormatCondition(new[] { "T_C_I_IN_1,NULL" }));
            // The expected JSON is wrapped in parentheses, keeps keys unquoted, adds an index
            // field and escapes the inner quote.
            Assert.Equal("({ObteLix_Json_Index:0,Name:\"a\\\"b\"})", PublicFunction.Entity2Json(new { Name = "a\"b" }));
            DataTable dt = new DataTable();
            dt.Columns.Add("Quota", typeof(decimal));
            dt.Rows.Add(DBNull.Value);
            dt.Rows.Add(2m);
            // Sorting DESC is expected to put 2 first and the null row last.
            Assert.Equal(DBNull.Value, PublicFunction.TableSort(dt, "Quota", "DESC").Rows[1][0]);
        }

        [Fact]
        public void J79_encryption_round_trips()
        {
            Assert.Equal("Data Source=x", PublicFuction.Decrypt(PublicFuction.Encrypt("Data Source=x")));
            Assert.Equal("秘密", PublicFunction.AppDecrypt(PublicFunction.AppEncrypt("秘密")));
        }

        private static ParameterList Params(string name, object value)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter(name, SqlDbType.BigInt, 8, value);
            return pl;
        }
    }
}
