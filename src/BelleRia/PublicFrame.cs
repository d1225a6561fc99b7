/*
 * Turns delimited filter strings into SQL WHERE fragments, reads values from an ASP.NET session,
 * formats month-day strings and renders HTML select markup. Members that read the session use the
 * HttpSessionState given to the constructor, while static members need no instance.
 * FormatCondition(string) trims the trailing separator and splits on '§';
 * FormatCondition(string[]) then splits each part on '_', checks names and the operator through
 * IsSqlCondition and IsSqlName, and appends one clause chosen by the type token. ParamToSql reads
 * a separate "key=value" format whose keys encode table, typed column and comparison. Every
 * fragment begins with " and" or " And", so callers append it after an existing WHERE.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BelleRia.Base;

namespace BelleRia
{
    /// <summary>
    /// PublicFrame 的摘要说明
    /// </summary>
    public class PublicFrame
    {
        /// <summary>
        /// Set only by the one-argument constructor. After the parameterless constructor it stays
        /// null, so IsSuperOperator(), GetSessionString and GetSessionDataTable need the
        /// constructor that takes a session.
        /// </summary>
        private System.Web.SessionState.HttpSessionState Session;
        /// <summary>
        /// Leaves Session null. This suits callers that only use methods taking their input as
        /// arguments, such as GetDateByFlag, ParamToSql or GetParaValueByName.
        /// </summary>
        public PublicFrame()
        { }

        public PublicFrame(System.Web.SessionState.HttpSessionState Session)
        {
            // Keeps a reference to the caller's session object, so later reads see whatever the
            // request stores under a key after construction.
            this.Session = Session;
        }

        /// <summary>
        /// 判断是否是系统超级管理员
        /// </summary>
        /// <returns>是返回true 否返回false</returns>
        public bool IsSuperOperator()
        {
            bool retBool = false;
            // The name is read on every call rather than cached, so a change to
            // Session["userName"] during the request is seen at once. CNullToStr turns the session
            // object into a string before the comparison.
            string UserName = PublicFuction.CNullToStr(Session["userName"]);
            // The stored name is lowercased first, so "Admin" and "ADMIN" both count as the super
            // operator, while a padded name such as "admin " does not.
            if (UserName.ToLower().Equals("admin"))
            {
                retBool = true;
            }
            return retBool;
        }
        /// <summary>
        /// 判断是否是系统超级管理员
        /// </summary>
        /// <returns>是返回true 否返回false</returns>
        public bool IsSuperOperator(string UserName)
        {
            bool retBool = false;
            // Applies the same case-insensitive test as the session-based overload to a name the
            // caller supplies. A null argument throws on ToLower instead of returning false.
            if (UserName.ToLower().Equals("admin"))
            {
                retBool = true;
            }
            return retBool;
        }

        /// <summary>
        ///  提取Session key的方法
        ///  主要用于 把 Session 的key作为参数传递  转换为Session(Key)用
        /// </summary>
        /// <param name="RequestPath">请求路径 HttpRequest.Path.ToString()</param>
        /// <returns>最后一个 "/"后面的名称就是Key</returns>
        public string GetSessionKey(string RequestPath)
        {
            // LastIndexOf returns -1 when the path has no '/', so the substring then starts at 0
            // and the whole input comes back. Example: "/pages/list/OrderQuery" yields
            // "OrderQuery", and a path ending in '/' yields an empty string.
            int tmpPlace = RequestPath.LastIndexOf("/");
            return RequestPath.Substring(tmpPlace + 1, RequestPath.Length - tmpPlace - 1);
        }

        /// <summary>
        /// 获取Session中的数据 转换为字符型
        /// 主要用于 业务数据模型拼接时为了防止串 Session转移到模型中转变为类级别的变量
        /// </summary>
        /// <param name="Key">会话KEY</param>
        public string GetSessionString(string Key)
        {
            // A missing key returns the four-character text "NULL", not a null reference, so
            // callers that splice the result into text get that literal word.
            string RetString = "NULL";
            object obj = Session[Key];
            if (obj != null)
            {
                RetString = obj.ToString();
            }
            return RetString;
        }

        public DataTable GetSessionDataTable(string Key)
        {
            // Starts with an empty table, so a missing key yields a usable empty DataTable. When
            // the key holds an object that is not a DataTable, the 'as' cast yields null, and that
            // null is returned.
            DataTable RetDataTable = new DataTable();
            object obj = Session[Key];
            if (obj != null)
            {
                RetDataTable = obj as DataTable;
            }
            return RetDataTable;
        }


        /// <summary>
        /// 根据传入的标识获取 day：今天 monthBegin：本月开始 monthEnd：本月结束 weekBegin：本周开始 weekEnd：本周结束
        /// </summary>
        public string GetDateByFlag(string Flag)
        {
            // Every result is a "MM-dd" string without the year. An unrecognised flag, including a
            // differently cased one such as "Day", falls through all branches and returns an empty
            // string. Flag must not be null, since Equals is called on it.
            string RetDate = string.Empty;
            if (Flag.Equals("day"))
            {
                // Characters 5 to 9 of the "yyyy-MM-dd" text are the month and day, so skipping
                // the first five removes the year and its dash.
                RetDate = DateTime.Today.ToString("yyyy-MM-dd").Substring(5, 5);
            }
            else if (Flag.Equals("monthBegin"))
            {
                // Takes only the two month digits and appends "-01", giving the first day of the
                // current month.
                RetDate = DateTime.Today.ToString("yyyy-MM-dd").Substring(5, 2) + "-01";
            }
            else if (Flag.Equals("monthEnd"))
            {
                // DaysInMonth returns 28 to 31, which is always two digits, so the result keeps
                // the "MM-dd" shape. February gives 28 or 29 depending on the year.
                RetDate = DateTime.Today.ToString("yyyy-MM-dd").Substring(5, 2) + "-" + DateTime.DaysInMonth(DateTime.Today.Year, DateTime.Today.Month);
            }
            else if (Flag.Equals("weekBegin"))
            {
                DateTime TmpDate = DateTime.Today;
                // Subtracting the weekday number lands on Sunday, because GetDayOfWeek counts
                // Sunday as 0. On a Wednesday (3) it goes back three days. The week may start in
                // the previous month, and the year part is dropped either way.
                TmpDate = TmpDate.AddDays(-1 * GetDayOfWeek());
                RetDate = TmpDate.ToString("yyyy-MM-dd").Substring(5, 5);
            }
            else if (Flag.Equals("weekEnd"))
            {
                DateTime TmpDate = DateTime.Today;
                // Adding 6 minus the weekday lands on Saturday. On a Wednesday (3) that is three
                // days ahead, and on a Saturday (6) it is today.
                TmpDate = TmpDate.AddDays(6 - GetDayOfWeek());
                RetDate = TmpDate.ToString("yyyy-MM-dd").Substring(5, 5);
            }
            return RetDate;
        }
        /// <summary>
        /// 获取今天是星期几 0~6（星期日为0）
        /// </summary>
        public int GetDayOfWeek()
        {
            // Format "D" renders the DayOfWeek enum as its underlying number, running from Sunday
            // = 0 to Saturday = 6, and int.Parse turns that text back into an integer.
            return int.Parse(DateTime.Today.DayOfWeek.ToString("D"));
        }

        public string GetReplacedMessage(string message)
        {
            // Only the two-character CRLF pair is removed, so a lone carriage return or line feed
            // survives. After that, every comma, double quote, single quote and backslash is
            // stripped. Example: a,b followed by CRLF and 'c' becomes "abc".
            return message.Replace("\r\n", "").Replace(",", "").Replace("\"", "").Replace("'", "").Replace("\\", "");
        }




        /// <summary>
        /// 处理参数转换为Sql语句
        /// </summary>
        public string ParamToSql(string param)
        {
            // Parses "key=value" pairs separated by '§' into a Hashtable and emits one clause per
            // valid key. A key reads Table_TypeColumn_Op, where the first letter of the middle
            // part is a type marker (s, m or i) stripped from the column name. Duplicate keys keep
            // the last value. Hashtable enumeration does not follow input order, so clause order
            // may differ from the input.
            string SqlRet = "";
            Hashtable Ht = new Hashtable();
            if (param.Length > 0)
            {
                if (param.IndexOf("§") != -1)
                {
                    // Parts without '=', such as the empty ones produced by a leading or trailing
                    // '§', are skipped. Text after a second '=' in a value is lost, because only
                    // Arr[1] is kept.
                    foreach (string p1 in param.Split('§'))
                    {
                        string[] Arr = p1.Split('=');
                        if (Arr.Length > 1)
                        {
                            Ht[Arr[0]] = Arr[1];
                        }
                    }
                }
                else
                {
                    // Without any '§' the whole string is taken as a single pair. There is no
                    // length check here, so the input must contain '='.
                    string[] Arr = param.Split('=');
                    Ht[Arr[0]] = Arr[1];
                }
            }

            foreach (DictionaryEntry di in Ht)
            {
                string k = di.Key.ToString();
                string v = di.Value.ToString();
                string[] Kas = k.Split('_');
                // Exactly three underscore parts are required, and the table and column parts must
                // match IsSqlName; anything else is ignored without error. Example: key
                // "Orders_sName_l" with value "ab" gives TableName "Orders", ColName "Name" and Gx
                // "l", producing " and Orders.Name like '%ab%'".
                if (Kas.Length == 3 && IsSqlName(Kas[0]) && IsSqlName(Kas[1]))
                {
                    string TableName = Kas[0];
                    // Substring(1) drops the type marker, so "sName" becomes column "Name". The
                    // branches below read the marker again from Kas[1] to decide quoting.
                    string ColName = Kas[1].Substring(1);
                    string Gx = Kas[2];
                    if (Gx.Equals("l"))
                    {
                        // Single quotes in the value are doubled so it stays inside the quoted
                        // literal. Percent signs and underscores in the value keep their LIKE
                        // wildcard meaning.
                        SqlRet = SqlRet + " and " + TableName + "." + ColName + " like '%" + v.Replace("'", "''") + "%'";
                    }
                    else if (Gx.Equals("i"))
                    {
                        // The raw value goes to PublicFuction.FormatIN, and its result becomes the
                        // contents of the IN list.
                        SqlRet = SqlRet + " and " + TableName + "." + ColName + " in (" + PublicFuction.FormatIN(v) + ")";
                    }
                    else if (Gx.Equals("more"))
                    {
                        // The lower bound depends on the column's type marker. 's' compares text,
                        // and 'm' treats the value as a date pinned to 00:00:00 so the whole first
                        // day counts. 'i' converts the value through CStrToInt64 and writes it
                        // unquoted. Any other marker leaves ValChange empty and adds nothing.
                        string ValChange = string.Empty;
                        if (Kas[1].StartsWith("s"))
                        {
                            ValChange = " and " + TableName + "." + ColName + " >= '" + v.Replace("'", "''") + "'";
                        }
                        else if (Kas[1].StartsWith("m"))
                        {
                            ValChange = " and " + TableName + "." + ColName + " >= '" + v.Replace("'", "''") + " 00:00:00'";
                        }
                        else if (Kas[1].StartsWith("i"))
                        {
                            ValChange = " and " + TableName + "." + ColName + " >= " + PublicFuction.CStrToInt64(v) + "";
                        }
                        SqlRet = SqlRet + ValChange;
                    }
                    else if (Gx.Equals("less"))
                    {
                        // Mirrors the lower bound. For an 'm' column the value is pinned to
                        // 23:59:59, so rows from any time on the last day are included. A "more"
                        // key and a "less" key with the same day together select that day from its
                        // start to its end.
                        string ValChange = string.Empty;
                        if (Kas[1].StartsWith("s"))
                        {
                            ValChange = " and " + TableName + "." + ColName + " <= '" + v.Replace("'", "''") + "'";
                        }
                        else if (Kas[1].StartsWith("m"))
                        {
                            ValChange = " and " + TableName + "." + ColName + " <= '" + v.Replace("'", "''") + " 23:59:59'";
                        }
                        else if (Kas[1].StartsWith("i"))
                        {
                            ValChange = " and " + TableName + "." + ColName + " <= " + PublicFuction.CStrToInt64(v) + "";
                        }
                        SqlRet = SqlRet + ValChange;
                    }
                    else if (Gx.Equals("e"))
                    {
                        // Equality supports only the 's' and 'i' markers. An 'm' key with "e" adds
                        // no clause; date equality goes through the "d" operator instead.
                        string ValChange = string.Empty;
                        if (Kas[1].StartsWith("s"))
                        {
                            ValChange = " and " + TableName + "." + ColName + " = '" + v.Replace("'", "''") + "'";
                        }
                        else if (Kas[1].StartsWith("i"))
                        {
                            ValChange = " and " + TableName + "." + ColName + " = " + PublicFuction.CStrToInt64(v) + "";
                        }
                        SqlRet = SqlRet + ValChange;
                    }
                    else if (Gx.Equals("d"))
                    {
                        // The value is passed through PublicFuction.CNullToDate with a
                        // "yyyy-MM-dd" format and quoted, so the column is compared with that day
                        // string.
                        SqlRet = SqlRet + " and " + TableName + "." + ColName + " = '" + PublicFuction.CNullToDate(v, "yyyy-MM-dd") + "'";
                    }
                }
            }
            return SqlRet;
        }

        /// <summary>
        /// 用于前台组织 Where条件
        /// </summary>
        /// <param name="AndString">
        /// 表名_列名_比较方式_值（所有的不同条件都用这种数组的形式） 
        /// 表名_列名_比较方式_值_值_值～（例如IN LIKE 多CheckBox操作）
        /// </param>
        /// <returns>返回前台组织完成的条件语句</returns>
        public static string FormatCondition(string[] AndString)
        {
            // Each element reads Table_Column_Type_Operator_Value... and is split on '_'. Empty
            // elements, elements with fewer than three parts and elements rejected by
            // IsSqlCondition are skipped silently. Most types read WhereInfo[3] and WhereInfo[4]
            // without a length check, so they need at least five parts, while "+" needs eight. The
            // type token is upper-cased for the switch, but the operator text is copied into the
            // SQL as written.
            string Ret = string.Empty;
            for (int m = 0; m < AndString.Length; m++)
            {
                if (!string.IsNullOrEmpty(AndString[m]))
                {
                    string[] WhereInfo = AndString[m].Split('_');
                    if (WhereInfo.Length > 2 && IsSqlCondition(WhereInfo))
                    {
                        switch (WhereInfo[2].ToUpper())
                        {
                            #region MI（数组类型的数字IN条件）
                            // For each number n in the comma list, a row matches when the column
                            // equals n or when its text contains ",n,". Example:
                            // "T_Tags_MI_IN_3,5" gives " And (T.Tags=3 or T.Tags like '%,3,%' or
                            // T.Tags=5 or T.Tags like '%,5,%'  )". Only the IN operator produces
                            // output; any other operator adds nothing.
                            case "MI":
                                switch (WhereInfo[3].ToUpper())
                                {
                                    case "IN":
                                        string ColName1 = WhereInfo[0] + "." + WhereInfo[1];
                                        Ret += " And (";
                                        string[] TmpArray1 = WhereInfo[4].Split(',');
                                        for (int j = 0; j < TmpArray1.Length; j++)
                                        {
                                            long tmpTmpArray = PublicFuction.CStrToInt64(TmpArray1[j]);
                                            if (j < (TmpArray1.Length - 1))
                                            {
                                                Ret = Ret + ColName1 + "=" + tmpTmpArray + " or " + ColName1 + " like '%," + tmpTmpArray + ",%' or ";
                                            }
                                            else
                                            {
                                                Ret = Ret + ColName1 + "=" + tmpTmpArray + " or " + ColName1 + " like '%," + tmpTmpArray + ",%' ";
                                            }
                                        }
                                        Ret += " )";
                                        break;
                                }
                                break;
                            #endregion
                            #region I（数组类型的数字IN/Not IN 条件）
                            case "I":
                                switch (WhereInfo[3].ToUpper())
                                {
                                    case "IN":
                                        // If the word NULL appears anywhere in the list, in any
                                        // case, the column is wrapped in IsNull(col,0) so a
                                        // database null compares as 0. The NULL tokens themselves
                                        // are skipped in the loop below.
                                        if (WhereInfo[4].ToUpper().IndexOf("NULL".ToUpper()) >= 0)
                                        {
                                            Ret = Ret + " And IsNull(" + WhereInfo[0] + "." + WhereInfo[1] + ",0) " + WhereInfo[3] + "( ";
                                        }
                                        else
                                        {
                                            Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " " + WhereInfo[3] + "( ";
                                        }
                                        string[] TmpArray2 = WhereInfo[4].Split(',');
                                        for (int j = 0; j < TmpArray2.Length; j++)
                                        {
                                            if (TmpArray2[j].ToUpper() == "NULL".ToUpper())
                                            {
                                                continue;
                                            }
                                            if (j < (TmpArray2.Length - 1))
                                            {
                                                // Each token goes through CStrToInt64, so only its
                                                // Int64 form, written as digits, reaches the SQL
                                                // text.
                                                Ret = Ret + PublicFuction.CStrToInt64(TmpArray2[j]).ToString() + ",";
                                            }
                                            else
                                            {
                                                Ret = Ret + PublicFuction.CStrToInt64(TmpArray2[j]).ToString();
                                            }
                                        }
                                        // Skipping a NULL in the last position leaves a trailing
                                        // comma, which TrimEnd removes. Example:
                                        // "T_Id_I_IN_1,NULL" yields " And IsNull(T.Id,0) IN( 1) ".
                                        Ret = Ret.TrimEnd(',') + ") ";
                                        break;
                                    // Same construction as IN, with the NOT IN keyword taken from
                                    // the element itself, including the IsNull wrapping when the
                                    // list mentions NULL.
                                    case "NOT IN":
                                        if (WhereInfo[4].ToUpper().IndexOf("NULL".ToUpper()) >= 0)
                                        {
                                            Ret = Ret + " And IsNull(" + WhereInfo[0] + "." + WhereInfo[1] + ",0) " + WhereInfo[3] + "( ";
                                        }
                                        else
                                        {
                                            Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " " + WhereInfo[3] + "( ";
                                        }
                                        string[] TmpArray3 = WhereInfo[4].Split(',');
                                        for (int j = 0; j < TmpArray3.Length; j++)
                                        {
                                            if (TmpArray3[j].ToUpper() == "NULL".ToUpper())
                                            {
                                                continue;
                                            }
                                            if (j < (TmpArray3.Length - 1))
                                            {
                                                Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString() + ",";

                                            }
                                            else
                                            {
                                                Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString();
                                            }
                                        }
                                        Ret = Ret.TrimEnd(',') + ") ";
                                        break;
                                    // Any other operator accepted by IsSqlCondition, such as "="
                                    // or ">=", compares the column with a single Int64 value.
                                    // Example: "T_Qty_I_>=_10" gives " And T.Qty >= 10".
                                    default:
                                        Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " " + WhereInfo[3] + " ";
                                        Ret = Ret + PublicFuction.CStrToInt64(WhereInfo[4]).ToString();
                                        break;
                                }
                                break;
                            #endregion
                            #region NULL（数字列是否 NULL）
                            // YES selects rows where the column has a value, and NO selects rows
                            // where it is null; any other word adds nothing. IsSqlCondition
                            // exempts this type from the operator check because YES and NO are not
                            // comparison symbols.
                            case "NULL":
                                if (WhereInfo[3].ToUpper().Equals("YES"))
                                {
                                    Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " IS NOT NULL ";
                                }
                                else if (WhereInfo[3].ToUpper().Equals("NO"))
                                {
                                    Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " IS NULL ";
                                }
                                break;
                            #endregion
                            #region S（数组类型的字符 LIKE 跨表查询）
                            case "S":
                                string Value = "";
                                switch (WhereInfo[3].ToUpper())
                                {
                                    case "LIKE":
                                        // The column part may hold several column names joined by
                                        // '^', which IsSqlName permits. Each non-empty name gets
                                        // its own LIKE test, and the tests are ORed inside one
                                        // pair of parentheses.
                                        string[] Array = WhereInfo[1].Split('^');
                                        Ret += " And (";
                                        for (int k = 0; k < Array.Length; k++)
                                        {
                                            if (string.IsNullOrEmpty(Array[k]))
                                            {
                                                continue;
                                            }
                                            if (k > 0)
                                            {
                                                Ret += " or ";
                                            }
                                            Ret = Ret + "  " + WhereInfo[0] + "." + Array[k] + " " + WhereInfo[3] + " ";

                                            // Splitting on '_' breaks a search text containing
                                            // underscores into WhereInfo[4] onward, so the pieces
                                            // are rejoined with "/_". The slash makes each
                                            // underscore literal once the escape clause below is
                                            // added. Example: the search text "a_b" arrives as "a"
                                            // and "b" and becomes "a/_b". The value is rebuilt the
                                            // same way for every column in the loop.
                                            if (WhereInfo.Length > 5)
                                            {
                                                Value = "";
                                                for (int i = 4; i < WhereInfo.Length; i++)
                                                {
                                                    Value = Value + HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(WhereInfo[i])) + "/_";
                                                }
                                                Value = Value.Substring(0, Value.Length - 2);
                                            }
                                            else
                                            {
                                                Value = HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(WhereInfo[4]));
                                            }
                                            // The escape '/' clause is added only when a rejoined
                                            // underscore is present. '[' is rewritten as "[[]" so
                                            // a bracket matches itself instead of opening a
                                            // character class in the LIKE pattern. Example: "a/_b"
                                            // gives '%a/_b%' escape '/'.
                                            if (Value.IndexOf("/_") > 0)
                                            {
                                                Ret = Ret + "'%" + Value.Replace("[", "[[]") + "%' escape '/' ";
                                            }
                                            else
                                            {
                                                Ret = Ret + "'%" + Value.Replace("[", "[[]") + "%'";
                                            }
                                        }
                                        Ret += " )";
                                        break;
                                    // Each comma-separated token is quoted as a string literal.
                                    // Example: "T_Code_S_IN_A1,B2" gives " And T.Code IN(
                                    // 'A1','B2') ".
                                    case "IN":
                                        Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " " + WhereInfo[3] + "( ";
                                        string[] TmpArray3 = WhereInfo[4].Split(',');
                                        for (int j = 0; j < TmpArray3.Length; j++)
                                        {
                                            if (j < (TmpArray3.Length - 1))
                                            {
                                                Ret = Ret + "'" + HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(TmpArray3[j])) + "',";
                                            }
                                            else
                                            {
                                                Ret = Ret + "'" + HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(TmpArray3[j])) + "'";
                                            }
                                        }
                                        Ret += ") ";
                                        break;
                                    // Same as IN, with the NOT IN keyword. TmpArray3 reuses the
                                    // variable declared in the IN case, which C# allows because
                                    // all switch sections share one scope.
                                    case "NOT IN":
                                        Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " " + WhereInfo[3] + "( ";
                                        TmpArray3 = WhereInfo[4].Split(',');
                                        for (int j = 0; j < TmpArray3.Length; j++)
                                        {
                                            if (j < (TmpArray3.Length - 1))
                                            {
                                                Ret = Ret + "'" + HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(TmpArray3[j])) + "',";
                                            }
                                            else
                                            {
                                                Ret = Ret + "'" + HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(TmpArray3[j])) + "'";
                                            }
                                        }
                                        Ret += ") ";
                                        break;
                                    // For plain comparisons the underscore pieces are rejoined
                                    // with a bare '_', since no LIKE wildcard applies. Value is
                                    // still the empty string from its declaration here. Example:
                                    // "T_Code_S_=_a_b" gives " And T.Code = 'a_b'".
                                    default:
                                        Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " " + WhereInfo[3] + " ";
                                        if (WhereInfo.Length > 5)
                                        {
                                            for (int i = 4; i < WhereInfo.Length; i++)
                                            {
                                                Value = Value + HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(WhereInfo[i])) + "_";
                                            }
                                            Value = Value.Substring(0, Value.Length - 1);
                                        }
                                        else
                                        {
                                            Value = HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(WhereInfo[4]));
                                        }
                                        Ret = Ret + "'" + Value + "'";
                                        break;
                                }
                                break;
                            #endregion
                            #region A（Authority 权限组织控制一级部门）
                            case "A":
                                // The column name AncestorID is fixed, whatever the element names.
                                // The table's AncestorID, the chosen column converted to text and
                                // a trailing '|' are concatenated into one string. With LIKE, a
                                // row matches when that string contains "|v|" for value v; any
                                // other operator compares the whole string with the quoted value.
                                Ret = Ret + " And " + WhereInfo[0] + ".AncestorID+Convert(varchar(20)," + WhereInfo[0] + "." + WhereInfo[1] + ")+'|' " + WhereInfo[3] + " ";
                                if (WhereInfo[3].ToUpper().Equals("LIKE"))
                                {
                                    Ret += "'%|" + HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(WhereInfo[4])) + "|%'";
                                }
                                else
                                {
                                    Ret = Ret + "'" + HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(WhereInfo[4])) + "'";
                                }
                                break;
                            #endregion
                            #region D（Date 数据列转换 避免时分秒影响查询）
                            case "D":
                                // Conversion style 120 writes a datetime as "yyyy-mm-dd hh:mi:ss",
                                // and varchar(10) keeps only the date part, so the time of day no
                                // longer affects the comparison. The value must therefore use the
                                // same year-month-day form.
                                Ret = Ret + " And convert(varchar(10)," + WhereInfo[0] + "." + WhereInfo[1] + ",120) " + WhereInfo[3] + " ";
                                Ret = Ret + "'" + PublicFuction.CStrToSqlStr(WhereInfo[4]) + "'";
                                break;
                            #endregion
                            #region D1（Date 数据列转换 避免时分秒影响查询）
                            case "D1":
                                Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + WhereInfo[3] + " ";
                                // For "<" the value is parsed by CNullToDate and moved one day
                                // forward, so a bound on a given day becomes a bound on the next
                                // day and keeps rows from any time during the given day. "<=" and
                                // every other operator use the value unchanged.
                                if (WhereInfo[3] == "<")
                                {
                                    Ret += "'" + PublicFuction.CNullToDate(WhereInfo[4]).AddDays(1).ToString("yyyy-MM-dd") + "'";
                                }
                                else
                                {
                                    Ret = Ret + "'" + PublicFuction.CStrToSqlStr(WhereInfo[4]) + "'";
                                }
                                break;
                            #endregion
                            #region +（字符相加）
                            case "+":
                                // The layout is Table1_Col1_+_Table2_Col2_x_Operator_Value:
                                // WhereInfo[5] is not read, and WhereInfo[6] holds the operator,
                                // so the element needs eight parts. Both columns are wrapped in
                                // IsNull(...,'') so a null in either one does not make the whole
                                // concatenation null. The joined text is then searched with LIKE;
                                // other operators add nothing.
                                switch (WhereInfo[6].ToUpper())
                                {
                                    case "LIKE":
                                        Ret = Ret + " And (IsNull(" + WhereInfo[0] + "." + WhereInfo[1] + ",'')+IsNull(" + WhereInfo[3] + "." + WhereInfo[4] + ",'')) LIKE ";
                                        Ret = Ret + "'%" + HttpUtility.HtmlDecode(PublicFuction.CStrToSqlStr(WhereInfo[7])) + "%'";
                                        break;
                                }
                                break;
                            #endregion
                            #region OUT（获取 子查询）
                            case "OUT":
                                // The layout is
                                // Table_Col_OUT_Op_IdList_SelectCol_FromTable_WhereCol, optionally
                                // followed by one or two Name_Value pairs. Names cannot carry '_'
                                // because it is the separator, so '-' in them is turned into '_'.
                                // The part count picks the form: 8 gives a subquery, 10 and 12 add
                                // one or two equality filters inside it, and any other count
                                // yields a plain list of numbers.
                                switch (WhereInfo[3].ToUpper())
                                {
                                    case "IN":
                                        Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " " + WhereInfo[3] + "(";
                                        switch (WhereInfo.Length)
                                        {
                                            case 8:
                                                // Example:
                                                // "T_Id_OUT_IN_1,2_OrderId_Order-Item_ItemId" gives
                                                // " And T.Id IN(Select OrderId From Order_Item Where
                                                // ItemId IN (1,2)) ".
                                                Ret = Ret + "Select " + WhereInfo[5].Replace("-", "_") + " From " + WhereInfo[6].Replace("-", "_");
                                                Ret = Ret + " Where " + WhereInfo[7].Replace("-", "_") + " " + WhereInfo[3] + " (";
                                                string[] TmpArray3 = WhereInfo[4].Split(',');
                                                for (int j = 0; j < TmpArray3.Length; j++)
                                                {
                                                    if (j < (TmpArray3.Length - 1))
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString() + ",";

                                                    }
                                                    else
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString();
                                                    }
                                                }
                                                Ret += ")";
                                                break;
                                            case 10:
                                                Ret = Ret + "Select " + WhereInfo[5].Replace("-", "_") + " From " + WhereInfo[6].Replace("-", "_");
                                                Ret = Ret + " Where " + WhereInfo[7].Replace("-", "_") + " " + WhereInfo[3] + " (";
                                                TmpArray3 = WhereInfo[4].Split(',');
                                                for (int j = 0; j < TmpArray3.Length; j++)
                                                {
                                                    if (j < (TmpArray3.Length - 1))
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString() + ",";

                                                    }
                                                    else
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString();
                                                    }
                                                }
                                                Ret += ")";
                                                // Before quoting, the extra filter's value has '-'
                                                // turned into '_' and its single quotes doubled. The
                                                // filter sits inside the subquery, after its IN
                                                // list, and the closing parenthesis added after the
                                                // switch ends the subquery.
                                                Ret = Ret + " And " + WhereInfo[8].Replace("-", "_") + " = '" + WhereInfo[9].Replace("-", "_").Replace("'", "''") + "' ";
                                                break;
                                            case 12:
                                                Ret = Ret + "Select " + WhereInfo[5].Replace("-", "_") + " From " + WhereInfo[6].Replace("-", "_");
                                                Ret = Ret + " Where " + WhereInfo[7].Replace("-", "_") + " " + WhereInfo[3].Replace("-", "_") + " (";
                                                TmpArray3 = WhereInfo[4].Split(',');
                                                for (int j = 0; j < TmpArray3.Length; j++)
                                                {
                                                    if (j < (TmpArray3.Length - 1))
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString() + ",";

                                                    }
                                                    else
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString();
                                                    }
                                                }
                                                Ret += ")";
                                                Ret = Ret + " And " + WhereInfo[8].Replace("-", "_") + " = '" + WhereInfo[9].Replace("-", "_").Replace("'", "''") + "' ";
                                                Ret = Ret + " And " + WhereInfo[10].Replace("-", "_") + " = '" + WhereInfo[11].Replace("-", "_").Replace("'", "''") + "' ";
                                                break;
                                            // When the part count is not recognised, the numbers
                                            // fill the outer list directly. Example:
                                            // "T_Id_OUT_IN_1,2" gives " And T.Id IN(1,2) ".
                                            default:
                                                TmpArray3 = WhereInfo[4].Split(',');
                                                for (int j = 0; j < TmpArray3.Length; j++)
                                                {
                                                    if (j < (TmpArray3.Length - 1))
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString() + ",";

                                                    }
                                                    else
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString();
                                                    }
                                                }
                                                break;
                                        }
                                        Ret += ") ";
                                        break;
                                    // The outer test uses NOT IN. In the eight-part form the
                                    // subquery's own filter is written with IN, so a row is
                                    // excluded when its value appears in that subquery's result.
                                    case "NOT IN":
                                        Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " " + WhereInfo[3] + "(";
                                        switch (WhereInfo.Length)
                                        {
                                            case 8:
                                                Ret = Ret + "Select " + WhereInfo[5].Replace("-", "_") + " From " + WhereInfo[6].Replace("-", "_");
                                                Ret = Ret + " Where " + WhereInfo[7].Replace("-", "_") + " IN (";
                                                string[] TmpArray3 = WhereInfo[4].Split(',');
                                                for (int j = 0; j < TmpArray3.Length; j++)
                                                {
                                                    if (j < (TmpArray3.Length - 1))
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString() + ",";

                                                    }
                                                    else
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString();
                                                    }
                                                }
                                                Ret += ")";
                                                break;
                                            case 10:
                                                Ret = Ret + "Select " + WhereInfo[5].Replace("-", "_") + " From " + WhereInfo[6].Replace("-", "_");
                                                Ret = Ret + " Where " + WhereInfo[7].Replace("-", "_") + " " + WhereInfo[3] + " (";
                                                TmpArray3 = WhereInfo[4].Split(',');
                                                for (int j = 0; j < TmpArray3.Length; j++)
                                                {
                                                    if (j < (TmpArray3.Length - 1))
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString() + ",";

                                                    }
                                                    else
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString();
                                                    }
                                                }
                                                Ret += ")";
                                                Ret = Ret + " And " + WhereInfo[8].Replace("-", "_") + " = '" + WhereInfo[9].Replace("-", "_").Replace("'", "''") + "' ";
                                                break;
                                            case 12:
                                                Ret = Ret + "Select " + WhereInfo[5].Replace("-", "_") + " From " + WhereInfo[6].Replace("-", "_");
                                                Ret = Ret + " Where " + WhereInfo[7].Replace("-", "_") + " " + WhereInfo[3].Replace("-", "_") + " (";
                                                TmpArray3 = WhereInfo[4].Split(',');
                                                for (int j = 0; j < TmpArray3.Length; j++)
                                                {
                                                    if (j < (TmpArray3.Length - 1))
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString() + ",";

                                                    }
                                                    else
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString();
                                                    }
                                                }
                                                Ret += ")";
                                                Ret = Ret + " And " + WhereInfo[8].Replace("-", "_") + " = '" + WhereInfo[9].Replace("-", "_").Replace("'", "''") + "' ";
                                                Ret = Ret + " And " + WhereInfo[10].Replace("-", "_") + " = '" + WhereInfo[11].Replace("-", "_").Replace("'", "''") + "' ";
                                                break;
                                            default:
                                                TmpArray3 = WhereInfo[4].Split(',');
                                                for (int j = 0; j < TmpArray3.Length; j++)
                                                {
                                                    if (j < (TmpArray3.Length - 1))
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString() + ",";

                                                    }
                                                    else
                                                    {
                                                        Ret = Ret + PublicFuction.CStrToInt64(TmpArray3[j]).ToString();
                                                    }
                                                }
                                                break;
                                        }
                                        Ret += ") ";
                                        break;
                                    default:
                                        Ret = Ret + " And " + WhereInfo[0] + "." + WhereInfo[1] + " " + WhereInfo[3] + " ";
                                        Ret = Ret + PublicFuction.CStrToInt64(WhereInfo[4]).ToString();
                                        break;
                                }
                                break;
                            #endregion
                            // Unknown type tokens add nothing, so a misspelt type silently drops
                            // its condition.
                            default:
                                break;
                        }
                    }
                }
            }
            return Ret;
        }

        /// <summary>
        /// 条件中的表名、列名只能是名称（OUT 子查询的 - 即 _），比较方式只能是比较符
        /// </summary>
        private static bool IsSqlCondition(string[] WhereInfo)
        {
            // Positions 0 and 1 must always pass IsSqlName. The "+" type adds positions 3 and 4,
            // and OUT adds 5, 6, 7 and every even position from 8 on. Odd positions from 9 on are
            // OUT filter values and are not checked. From position 5 on, '-' becomes '_' before
            // the check, matching the replacement FormatCondition makes.
            string type = WhereInfo[2].ToUpper();
            for (int i = 0; i < WhereInfo.Length; i++)
            {
                bool isName = i < 2 || (type == "+" && (i == 3 || i == 4)) || (type == "OUT" && (i == 5 || i == 6 || i == 7 || (i >= 8 && i % 2 == 0)));
                if (isName && !IsSqlName(i >= 5 ? WhereInfo[i].Replace("-", "_") : WhereInfo[i]))
                {
                    return false;
                }
            }
            // The operator at position 3 must match one of the listed operators exactly, ignoring
            // case, with single spaces in the two-word forms. "NULL" and "+" are exempt because
            // position 3 holds YES/NO or a table name there, and a three-part element has no
            // operator to check. Example: ">=" passes, while "= 1 or" fails and the element is
            // dropped.
            return type == "NULL" || type == "+" || WhereInfo.Length < 4
                || System.Text.RegularExpressions.Regex.IsMatch(WhereInfo[3], @"^(=|<>|!=|>|>=|<|<=|LIKE|NOT LIKE|IN|NOT IN)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        private static bool IsSqlName(string Name)
        {
            // Accepts one or more word characters (letters in .NET's Unicode sense, digits,
            // underscore), carets and dots. An empty string fails because '+' needs at least one
            // character. Spaces, quotes, commas, dashes and parentheses all fail.
            return System.Text.RegularExpressions.Regex.IsMatch(Name, @"^[\w\^\.]+$");
        }

        /// <summary>
        /// 将条件内容加工为Sql‘Where’条件
        /// </summary>
        /// <param name="Condition">各web界面传过来的Condition 条件分为 *_*_*</param>
        /// <returns>加工后的Sql  'Where'条件字符串</returns>
        public static string FormatCondition(string Condition)
        {
            // Null and empty input both give an empty fragment, so callers can always append the
            // result.
            if (Condition == null)
            {
                return "";
            }
            if (Condition.Equals(""))
            {
                return "";
            }
            // Drops the last character without checking it, so the input must end with a separator
            // such as '§'; otherwise the last value loses its final character. Example:
            // "T_Id_I_=_5§T_Name_NULL_YES§" becomes two elements after the trim and split.
            Condition = Condition.Substring(0, Condition.Length - 1);
            string[] AndString = Condition.Split('§');
            return FormatCondition(AndString);
        }

        /// <summary>
        /// 根据SESSION的条件返回其中的某一列的值
        /// </summary>
        /// <param name="Name">sql条件，表名_列名_类型</param>
        /// <returns> 例如：§COOperLog_OperName_s_p=值§
        ///              ^^^^^^^^^^^^^^^^^^^^^^^^^^^
        /// </returns>
        public string GetParaValueByName(string param, string Name)
        {
            // Uses the same "key=value" and '§' format as ParamToSql, but the single-pair branch
            // also checks for '=', so a string without it just returns "". Example:
            // "§T_sName_l=abc§" with Name "T_sName_l" returns "abc". A missing key returns an
            // empty string, and later duplicates overwrite earlier ones.
            string RestString = "";
            Hashtable Ht = new Hashtable();
            if (param.Length > 0)
            {
                if (param.IndexOf("§") != -1)
                {
                    foreach (string p1 in param.Split('§'))
                    {
                        string[] Arr = p1.Split('=');
                        if (Arr.Length > 1)
                        {
                            Ht[Arr[0]] = Arr[1];
                        }
                    }
                }
                else
                {
                    string[] Arr = param.Split('=');
                    if (Arr.Length > 1)
                    {
                        Ht[Arr[0]] = Arr[1];
                    }
                }
            }

            foreach (DictionaryEntry di in Ht)
            {
                string k = di.Key.ToString();
                // The key comparison is exact and case-sensitive. The loop stops at the first
                // match, and Hashtable keys are unique anyway.
                if (k == Name)
                {
                    RestString = di.Value.ToString();
                    break;
                }
            }
            return RestString;
        }

        /// <summary>
        /// 根据SESSION的条件返回其中的某一列的值
        /// </summary>
        /// <param name="Name">sql条件，表名_列名_类型</param>
        /// <returns> 例如：§COOperLog_OperName_s_p=值§
        ///              ^^^^^^^^^^^^^^^^^^^^^^^^^^^
        /// </returns>
        public static string GetConditionValueByName(string param, string Name)
        {
            // Reads conditions in the underscore format used by FormatCondition rather than
            // "key=value" pairs. The key is the element up to its last '_', and the value is its
            // fifth part. Example: "T_Name_S_LIKE_abc" stores key "T_Name_S_LIKE" with value
            // "abc", while "T_Name_S_LIKE_a_b" stores key "T_Name_S_LIKE_a" with value "a".
            string RestString = "";
            Hashtable Ht = new Hashtable();
            if (param.Length > 0)
            {
                if (param.IndexOf("§") != -1)
                {
                    string[] pArr = param.Split('§');
                    for (int i = 0; i < pArr.Length; i++)
                    {
                        string[] Arr = pArr[i].Split('_');
                        // Parts without any '_', such as the empty ones from a trailing '§', are
                        // skipped. Every other part must have at least five pieces, because Arr[4]
                        // is read without a length check.
                        if (Arr.Length > 1)
                        {
                            Ht[pArr[i].Substring(0, pArr[i].LastIndexOf("_"))] = Arr[4];
                        }
                    }
                }
                else
                {
                    string[] Arr = param.Split('_');
                    if (Arr.Length > 1)
                    {
                        Ht[param.Substring(0, param.LastIndexOf("_"))] = Arr[4];
                    }
                }
            }

            foreach (DictionaryEntry di in Ht)
            {
                string k = di.Key.ToString();
                if (k == Name)
                {
                    RestString = di.Value.ToString();
                    break;
                }
            }
            return RestString;
        }

        /// <summary>
        ///  根据值域生成下拉框
        /// </summary>
        /// <param name="ValNames">名称：值，名称：值</param>
        /// <param name="SelectValue">选中的值</param>
        /// <returns>返回select完整的字串</returns>
        public static string GetSelectHtml(string FieldName, string ValNames, string SelectValue)
        {
            // Shortcut for a select with no onchange handler.
            return GetSelectHtml(FieldName, ValNames, SelectValue, "");
        }

        /// <summary>
        ///  根据值域生成下拉框
        /// </summary>
        /// <param name="ValNames">名称：值，名称：值</param>
        /// <param name="SelectValue">选中的值</param>
        /// <returns>返回select完整的字串</returns>
        public static string GetSelectHtml(string FieldName, string ValNames, string SelectValue, string OnChange)
        {
            string RetHtml = "";
            // An empty OnChange adds no attribute. Otherwise the handler text is placed inside
            // single quotes, so its own string literals need double quotes to keep the attribute
            // intact.
            string OnChH = OnChange == "" ? "" : " onchange='" + OnChange + "' ";
            // ValNames is a comma-separated list of "value:text" items: the part before ':'
            // becomes the option value and the part after it the visible text. Each item must
            // contain ':' because index 1 is read without a check, and text after a second ':' is
            // dropped.
            string[] TmpArray = ValNames.Split(',');
            string TmpVal, isSelected;
            // The element id is "slt" plus the full field name, while the form name keeps only the
            // text before the first '_'. Example: FieldName "Status_i" gives id "sltStatus_i" and
            // name "Status".
            RetHtml = RetHtml + "<select id='slt" + FieldName + "' style=\"margin-bottom:3px;\"  name='" + FieldName.Split('_')[0] + "'" + OnChH + " >";
            foreach (string it in TmpArray)
            {
                TmpVal = it;

                // An option is marked selected when its value equals SelectValue exactly,
                // including case. If several items share that value, all of them are marked.
                isSelected = TmpVal.Split(':')[0] == SelectValue ? " selected='selected' " : "";

                RetHtml = RetHtml + "   <option value='" + TmpVal.Split(':')[0] + "' " + isSelected + ">" + TmpVal.Split(':')[1] + "</option>";
            }
            RetHtml += "</select>";
            return RetHtml;
        }
    }
}
