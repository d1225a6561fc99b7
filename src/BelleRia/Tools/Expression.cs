/*
 * Server API handlers for user-written calculation expressions. Validate rewrites an expression
 * whose keywords may be Chinese into SQL: bracketed field references and quoted literals become 1
 * and 2, Chinese keywords become CASE, WHEN and similar, and the result must match a list of
 * allowed tokens plus the field names in System_Expression_FieldConfig before the database
 * evaluates it. GetBusinessField returns one module's configured fields, and EnglishToChinese and
 * ChineseToEnglish translate keywords through GetKeywordMapping.
 */
namespace BelleRia.Tools
{
    using BelleRia.Base;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text.RegularExpressions;

    public class Expression : IServerAPIHandler
    {
        private int _userID;

        [Code("SYS_Expression_Validate")]
        public ObteLixResponseData Validate(string DataJson)
        {
            ExpressionEntity entity = JsonConvert.DeserializeObject<ExpressionEntity>(DataJson);
            // Fields and literals are replaced before keyword translation, so words inside
            // brackets or quotes are neither translated nor checked against the allowed tokens.
            string str = this.getProcedure(entity.ExpressionText);
            str = ChineseToEnglish(str);
            string fields = "";
            DataTable fieldTable = new DataTable();
            DataSource.Query("select FieldName from System_Expression_FieldConfig where FieldName<>''", null, fieldTable);
            foreach (DataRow row in fieldTable.Rows)
                fields += "|" + Regex.Escape(row["FieldName"].ToString());
            // The whole string must consist of whitespace, digits, arithmetic and comparison
            // symbols and whole listed words, case-insensitive; anything else throws before the
            // SQL is built.
            if (!Regex.IsMatch(str, @"^(\s|[0-9]|[+\-*/%(),.<>=!]|\b(case|when|then|else|end|and|or|not|round|is|null" + fields + @")\b)*$", RegexOptions.IgnoreCase))
            {
                throw new ArgumentException("Invalid expression.");
            }
            // Evaluates the rewritten expression as one selected column on at most one row of
            // system_users.
            string sql = "select top 1 (" + str + ") a from system_users";
            return ObteLixPackageUtil.GetResponseData(DataSource.Execute(sql, null));
        }

        [Code("SYS_Expression_getBusinessField")]
        public ObteLixResponseData GetBusinessField(string DataJson)
        {
            ExpressionEntity entity = JsonConvert.DeserializeObject<ExpressionEntity>(DataJson);
            DataTable sourceDataTable = this.Query(entity.ModuleName);
            NSList<ExpressionEntity> list = new NSList<ExpressionEntity>(sourceDataTable);
            return ObteLixPackageUtil.GetResponseData<ExpressionEntity>(list);
        }

        public DataTable Query(string ModuleName)
        {
            // Single quotes are doubled for the SQL literal and null is treated as empty; rows
            // come back in OrderID order.
            string sql = "select a.* from System_Expression_FieldConfig a where a.ModuleName='" + (ModuleName ?? string.Empty).Replace("'", "''") + "' order by OrderID";
            DataTable dataTable = new DataTable();
            DataSource.Query(sql, null, dataTable);
            return dataTable;
        }

        private static Dictionary<string, string> GetKeywordMapping()
        {
            // Built anew per call; the two translators walk it in opposite directions. Note that 则
            // is also the second character of 否则.
            return new Dictionary<string, string>
            {
                { "Else", "否则" },
                { "When", "如果" },
                { "Then", "则" },
                { "And", "并且" },
                { "Round", "取整" }
            };
        }

        public static string EnglishToChinese(string str)
        {
            str = str.Trim();
            // 'case when' is replaced first so it becomes 如果 as a unit rather than 'case 如果'; all
            // text, not only keywords, ends up lowercased.
            str = str.ToLower().Replace("case when", "如果");
            Dictionary<string, string> keywordMapping = GetKeywordMapping();
            foreach (KeyValuePair<string, string> pair in keywordMapping)
            {
                str = str.ToLower().Replace(pair.Key.ToLower(), pair.Value);
            }
            // The closing 'end' is dropped: 'Case When a>1 Then 2 Else 3 End' becomes '如果 a>1 则 2
            // 否则 3 '.
            if (str.ToLower().EndsWith("end"))
            {
                str = str.Substring(0, str.Length - 3);
            }
            return str;
        }

        public static string ChineseToEnglish(string str)
        {
            str = str.Trim();
            // A leading 如果 becomes 'Case When', which the loop then lowercases.
            if (str.StartsWith("如果"))
            {
                str = str.Remove(0, 2).Insert(0, "Case When");
            }
            Dictionary<string, string> keywordMapping = GetKeywordMapping();
            foreach (KeyValuePair<string, string> pair in keywordMapping)
            {
                str = str.ToLower().Replace(pair.Value, pair.Key);
            }
            // Adds the closing end the Chinese form leaves out: '如果 a>1 则 2 否则 3' becomes 'case
            // when a>1 then 2 else 3 end'.
            if (str.StartsWith("case when") && !str.EndsWith("end"))
            {
                str = str + " end";
            }
            return str;
        }

        public string getProcedure(string expression)
        {
            // Lazy matching keeps adjacent tokens apart; group 0 is the whole match with brackets
            // included, so each full token is replaced. Example: "[Amount]*2>'5'" becomes '1*2>2'.
            string pattern = @"\[(.*?)\]";
            HashSet<string> fields = new HashSet<string>();
            foreach (Match match in Regex.Matches(expression, pattern))
            {
                fields.Add(match.Groups[0].Value);
            }
            pattern = @"\'(.*?)\'";
            HashSet<string> literals = new HashSet<string>();
            foreach (Match match in Regex.Matches(expression, pattern))
            {
                literals.Add(match.Groups[0].Value);
            }
            foreach (string field in fields)
            {
                expression = expression.Replace(field, "1");
            }
            foreach (string literal in literals)
            {
                expression = expression.Replace(literal, "2");
            }
            return expression;
        }

        /// <summary>
        /// Explicit implementation, reachable only through an IServerAPIHandler reference.
        /// </summary>
        int IServerAPIHandler.UserID
        {
            get
            {
                return this._userID;
            }
            set
            {
                this._userID = value;
            }
        }
    }

    /// <summary>
    /// Filled from the handlers' DataJson; Validate reads ExpressionText and GetBusinessField reads
    /// ModuleName, then returns a list of these built from the FieldConfig rows.
    /// </summary>
    public class ExpressionEntity : NSEntityBase
    {
        private string _moduleName;
        private string _tableName;
        private string _fieldName;
        private string _expressionText;

        public string ModuleName
        {
            get
            {
                return this._moduleName;
            }
            set
            {
                this._moduleName = value;
            }
        }

        public string TableName
        {
            get
            {
                return this._tableName;
            }
            set
            {
                this._tableName = value;
            }
        }

        public string FieldName
        {
            get
            {
                return this._fieldName;
            }
            set
            {
                this._fieldName = value;
            }
        }

        public string ExpressionText
        {
            get
            {
                return this._expressionText;
            }
            set
            {
                this._expressionText = value;
            }
        }
    }
}
