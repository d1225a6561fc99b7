/*
 * Provides helpers for an ASP.NET web application. It turns raw strings and database values,
 * including null and DBNull, into typed values with fixed fallbacks, and formats dates and numbers
 * for display. It also writes alert scripts into the current HTTP response, scrambles strings with
 * DES or a keyed XOR, spells numbers as Chinese numerals and builds business codes from
 * System_CodeRole rows. Chinese numerals flow ToMoneyCN → ConvertToBig → CheckDigit → ExtractSign
 * → ConvertNumber, which calls ConvertIntegral and ConvertFractional; all of them read the
 * instance's readonly character tables. GetRoleCode(string) and GetRoleCodeZhu read the counter
 * without advancing it. ConfirmRoleCode, ConfirmRoleCodeZhu and GetRoleCode(Hashtable, string)
 * also add one to BeginNo in the same SQL batch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml.XPath;

namespace BelleRia.Base
{
    /// <summary>
    /// 公共函数类(PublicFuction)
    /// </summary>
    public class PublicFuction
    {
        /// <summary>
        /// Read once from appSettings when the class is first used, so a config change is picked up
        /// only when the application restarts. Encrypt and Decrypt turn it into ASCII bytes, and
        /// DES needs exactly 8 of them. If the setting is missing, Encoding.GetBytes receives null
        /// and throws ArgumentNullException before any DES work starts.
        /// </summary>
        static readonly string KEY_64 = System.Configuration.ConfigurationManager.AppSettings["DESKey"];// 注意了，是8个字符，可以改变 (Web.config)
        /// <summary>
        /// Initialization vector for the same DES calls. It must also encode to 8 ASCII bytes, the
        /// DES block size.
        /// </summary>
        static readonly string IV_64 = System.Configuration.ConfigurationManager.AppSettings["DESIV"];
        /// <summary>
        /// Indexed by digit value, which is the character minus 48 ('0'), so '7' selects the
        /// numeral for seven.
        /// </summary>
        readonly char[] chnGenText = { '零', '一', '二', '三', '四', '五', '六', '七', '八', '九' };
        /// <summary>
        /// ConvertIntegral picks index 0–2 (ten, hundred, thousand) with lenPosIndex % 4 - 1. Index
        /// 3 (万) and 4 (亿) mark the 10^4 and 10^8 group boundaries.
        /// </summary>
        readonly char[] chnGenDigit = { '十', '百', '千', '万', '亿' };
        /// <summary>
        /// Formal numerals used in money mode, indexed by digit value just like chnGenText.
        /// </summary>
        readonly char[] chnRMBText = { '零', '壹', '贰', '叁', '肆', '伍', '陆', '柒', '捌', '玖' };
        readonly char[] chnRMBDigit = { '拾', '佰', '仟', '万', '亿' };
        /// <summary>
        /// ConvertFractional pairs the first fraction digit with index 0 (jiao) and the second with
        /// index 1 (fen).
        /// </summary>
        readonly char[] chnRMBUnit = { '角', '分' };

        /// <summary>
        /// Needed because the Chinese-numeral methods are instance members that read the character
        /// tables above.
        /// </summary>
        public PublicFuction()
        {
        }

        /// <summary>
        /// 二分法快速查询，在key数组中Search，大小写不匹配
        /// </summary>
        /// <param name="keys">以asc排序的数据</param>
        /// <param name="key">要检索的对象</param>
        /// <returns>失败返回-1</returns>
        public static int fastSearch(string[] keys, string key)
        {
            // Delegates with case-insensitive comparison, so "abc" finds "ABC".
            return fastSearch(keys, key, false);
        }

        /// <summary>
        /// 二分法快速查询，在key数组中Search
        /// </summary>
        /// <param name="keys">以asc排序的数据</param>
        /// <param name="key">要检索的对象</param>
        /// <param name="up_low">大小写是否匹配true:匹配|false:不匹配</param>
        /// <returns>失败返回-1</returns>
        public static int fastSearch(string[] keys, string key, bool up_low)
        {
            // Binary search over keys. It finds a match only if keys is sorted ascending by the
            // same comparison used here: CompareTo on raw strings when up_low is true, or on
            // lowercased strings when it is false. An empty array sets tail to -1, so the loop
            // never runs and -1 is returned. Example: keys {"a","b","c"}, key "c": mid=1, "b" <
            // "c" so head=2, mid=2 matches and 2 is returned. A null element or a null key throws.
            int head = 0; //头指针，首元素
            int tail = keys.Length - 1; //尾指针，最后一个元素   
            int mid = (head + tail) / 2; //中间位置

            while (head <= tail)
            {
                // The match test and the ordering test each pick the raw or the lowercased
                // comparison from up_low. Both must use the same mode, or the search can move into
                // the wrong half.
                if ((keys[mid].Equals(key) && up_low) || (keys[mid].ToLower().Equals(key.ToLower()) && !up_low))
                { //找到该项
                    return mid;
                }
                else if ((keys[mid].CompareTo(key) > 0 && up_low) || (keys[mid].ToLower().CompareTo(key.ToLower()) > 0 && !up_low))
                {//该项在数组的左边
                    tail = mid - 1;
                }
                else
                {//该项在数组的右边
                    head = mid + 1;
                }
                // Recomputed after every move, and recomputed before the loop condition is checked
                // again, so mid always lies within head..tail while the loop runs.
                mid = (head + tail) / 2;
            }
            return -1;
        }

        #region 转换数据类型函数
        /// <summary>
        /// 本函数能处理DBNull值
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static object CStrToObj(string strValue)
        {
            // Whitespace-only or empty input becomes DBNull.Value, ready for a database parameter.
            // Any other input comes back untrimmed. A null argument throws at Trim.
            if (strValue.Trim() == "") return DBNull.Value;
            else return strValue;
        }

        /// <summary>
        /// Blank input gives 0. Any other text goes to byte.Parse, which throws on non-numeric text
        /// or on values above 255.
        /// </summary>
        public static byte CStrToByte(string strValue)
        {
            if (strValue.Trim() == "") return 0;
            else return byte.Parse(strValue);
        }

        /// <summary>
        /// Blank gives 0; otherwise short.Parse, which throws on bad or out-of-range text.
        /// </summary>
        public static short CStrToSnt(string strValue)
        {
            if (strValue.Trim() == "") return 0;
            else return short.Parse(strValue);
        }

        /// <summary>
        /// Blank gives 0; otherwise int.Parse, which throws on bad or out-of-range text.
        /// </summary>
        public static int CStrToInt(string strValue)
        {
            if (strValue.Trim() == "") return 0;
            else return int.Parse(strValue);
        }

        /// <summary>
        /// Blank gives 0; otherwise Int64.Parse, which throws on bad or out-of-range text.
        /// </summary>
        public static Int64 CStrToInt64(string strValue)
        {
            if (strValue.Trim() == "") return 0;
            else return Int64.Parse(strValue);
        }

        /// <summary>
        /// Blank gives 0; otherwise decimal.Parse, which follows the current culture's number
        /// format.
        /// </summary>
        public static decimal CStrToDec(string strValue)
        {
            if (strValue.Trim() == "") return 0;
            else return decimal.Parse(strValue);
        }

        public static DateTime CStrToDate(string strValue)
        {
            // Blank gives DateTime.MaxValue, which other helpers here treat as "no date".
            // Unparseable text throws.
            if (strValue.Trim() == "") return DateTime.MaxValue;
            else return DateTime.Parse(strValue);
        }

        /// <summary>
        /// 解决从数据库中读出的null数据转换成string类型
        /// </summary>
        public static string CNullToStr(object objValue)
        {
            // Returns an empty string for both null and DBNull, so callers never see null.
            if (objValue != null && !Convert.IsDBNull(objValue))
                return Convert.ToString(objValue);
            else
                return "";
        }

        /// <summary>
        /// Same test as the overload above, but the caller chooses the fallback text.
        /// </summary>
        public static string CNullToStr(object objValue, string defaultValue)
        {
            if (objValue != null && !Convert.IsDBNull(objValue))
            {
                return Convert.ToString(objValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static int CNullToInt(object objValue)
        {
            // The catch-all turns any conversion failure into 0, the same as null. For example,
            // "abc" and the string "12.5" both make Convert.ToInt32 throw and end up as 0.
            try
            {
                if (objValue != null && !Convert.IsDBNull(objValue))
                    return Convert.ToInt32(objValue);
            }
            catch
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static Int64 CNullToInt64(object objValue)
        {
            // Same pattern as CNullToInt for 64-bit values: null, DBNull and failed conversions
            // all give 0.
            try
            {
                if (objValue != null && !Convert.IsDBNull(objValue))
                    return Convert.ToInt64(objValue);
            }
            catch
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static short CNullToSnt(object objValue)
        {
            // Unlike its siblings, this has no try block, so a conversion failure such as "abc" or
            // 40000 propagates to the caller.
            if (objValue != null && !Convert.IsDBNull(objValue))
                return Convert.ToInt16(objValue);
            else
                return 0;
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static byte CNullToByte(object objValue)
        {
            // Null, DBNull and values that cannot become a byte (non-numeric text, or numbers
            // outside 0–255) all give 0.
            try
            {
                if (objValue != null && !Convert.IsDBNull(objValue))
                    return Convert.ToByte(objValue);
            }
            catch
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static decimal CNullToDec(object objValue)
        {
            // Null, DBNull and unconvertible values all give 0m.
            try
            {
                if (objValue != null && !Convert.IsDBNull(objValue))
                    return Convert.ToDecimal(objValue);
            }
            catch
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static string CDateToEmpty(object obj)
        {
            // A null obj throws at ToString, since it is dereferenced before CNullToDate's null
            // check. Empty text returns early. Otherwise both sentinels from CNullToDate become
            // blank: MaxValue (null or DBNull) and MinValue (parse failure). A real date is
            // shortened to month-day and hours:minutes.
            if (obj.ToString().Length == 0)
                return "";

            DateTime theTime = CNullToDate(obj);
            if (theTime == DateTime.MaxValue || theTime == DateTime.MinValue)
            {
                return "";
            }
            else
            {
                return theTime.ToString("MM-dd HH:mm");
            }
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static DateTime CNullToDate(object objValue)
        {
            // The Chinese year, month and day markers are rewritten so that text such as 2020年5月1日
            // becomes 2020-5-1 before Convert.ToDateTime runs. The two sentinels are deliberately
            // different: MinValue means the value was present but unparseable, and MaxValue means
            // it was null or DBNull.
            try
            {
                if (objValue != null && !Convert.IsDBNull(objValue))
                    return Convert.ToDateTime(objValue.ToString().Replace("年", "-").Replace("月", "-").Replace("日", ""));
            }
            catch
            {
                return DateTime.MinValue;
            }
            return DateTime.MaxValue;
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static string CNullToDateString(object objValue)
        {
            // Each comparison converts the value again, and there is no try block, so a value that
            // is not a date throws here. MaxValue and MinValue both come back as blank.
            if (objValue != null && !Convert.IsDBNull(objValue))
            {
                if (Convert.ToDateTime(objValue) == DateTime.MaxValue || Convert.ToDateTime(objValue) == DateTime.MinValue)
                    return "";
                else
                    return Convert.ToDateTime(objValue).ToString("yyyy-MM-dd");
            }
            else
                return "";
        }
        #endregion

        #region 将各种类型数据转换成string类型，主要用于页面显示
        /// <summary>
        /// 用法同上
        /// </summary>
        public static string CCToEmpty(string objValue)
        {
            // Reverses two HTML encodings, turning &nbsp; into a space and <br> into a newline, so
            // stored text can go back into a plain input. Null becomes an empty string.
            if (objValue == null)
                return "";
            else
                return objValue.Replace("&nbsp;", " ").Replace("<br>", "\n");
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static string CCToEmpty(int objValue)
        {
            // Zero shows as blank, so an unset numeric field displays empty rather than 0.
            if (objValue == 0)
                return "";
            else
                return objValue.ToString();
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static string CCToEmpty(byte objValue)
        {
            // Zero shows as blank for bytes as well.
            if (objValue == 0)
                return "";
            else
                return objValue.ToString();
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static string CCToEmpty(decimal objValue)
        {
            // Zero shows as blank. Other values keep their stored scale, so 1.50m shows as "1.50".
            if (objValue == 0)
                return "";
            else
                return objValue.ToString();
        }

        /// <summary>
        /// 用法同上
        /// </summary>
        public static string CCToEmpty(DateTime objValue)
        {
            // Both date sentinels show as blank. Other dates use the current culture's short date
            // pattern.
            if (objValue == DateTime.MaxValue || objValue == DateTime.MinValue)
                return "";
            else
                return objValue.ToShortDateString();
        }
        #endregion

        #region 将数据类型转换成系统支持类型
        /// <summary>
        /// 在参数DateTime段为DateTime.MaxValue时返回空
        /// </summary>
        public static object CDateToObj(DateTime objValue)
        {
            // Only MaxValue, the "no date" sentinel from CStrToDate, becomes DBNull. MinValue
            // passes through unchanged.
            if (objValue == DateTime.MaxValue)
                return DBNull.Value;
            else
                return objValue;
        }

        /// <summary>
        /// 将strD、strH、strM 转化为一个时间格式
        /// </summary>
        public static DateTime CFormatStrToDate(string strD, string strH, string strM)
        {
            try
            {
                // Builds "date hour:minute" with defaults of 0 hours and 00 minutes. For example,
                // strD "2020-05-01" with blank hour and minute parses "2020-05-01 0:00". A blank
                // date gives MaxValue. Any failure, including a null argument that throws inside
                // the try, gives MinValue.
                return strD.Equals("") ? DateTime.MaxValue : DateTime.Parse(strD + " " + (strH.Equals("") ? "0" : strH) + ":" + (strM.Equals("") ? "00" : strM));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
        #endregion

        #region 格式化时间
        /// <summary>
        /// Year checks catch MaxValue (year 9999), MinValue (year 1) and any date in 1900, and all
        /// of them come back as blank. Every exception is swallowed, so unconvertible input also
        /// yields an empty string.
        /// </summary>
        public static string CDateToStr(object objValue)
        {
            try
            {
                if (objValue != null && !Convert.IsDBNull(objValue))
                {
                    DateTime result = Convert.ToDateTime(objValue);
                    if (result == DateTime.MaxValue || result == DateTime.MinValue)
                        return "";
                    if (result.Year == 9999)
                        return "";
                    if (result.Year == 1)
                        return "";
                    if (result.Year == 1900)
                        return "";

                    return result.ToString("yyyy-MM-dd");
                }
            }
            catch
            {
            }
            return "";
        }
        #endregion

        #region 替换公告信息
        /// <summary>
        /// 替换公告信息
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public static string GetReplacedMessage(string message)
        {
            // Removes CRLF pairs, commas, double quotes, single quotes and backslashes. A lone \n
            // without \r is kept.
            return message.Replace("\r\n", "").Replace(",", "").Replace("\"", "").Replace("'", "").Replace("\\", "");
        }
        /// <summary>
        /// 替换公告信息2
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ReplaceXmlSpecialChar(string str)
        {
            // Vertical tab is not allowed in XML 1.0 documents, so it is replaced with a space.
            return str.Replace("\v", " ");
        }
        #endregion

        #region 自动生成业务编码
        /// <summary>
        /// 格式化时间
        /// </summary>
        /// <param name="objValue"></param>
        /// <param name="Format">格式化类型</param>
        /// <returns></returns>
        public static string CNullToDate(object objValue, string Format)
        {
            // Works like CDateToStr but applies the caller's format string. Blank output covers
            // the same sentinel years, 1900, and any conversion failure.
            try
            {
                if (objValue != null && !Convert.IsDBNull(objValue))
                {
                    DateTime result = Convert.ToDateTime(objValue);
                    if (result == DateTime.MaxValue || result == DateTime.MinValue)
                        return "";
                    if (result.Year == 9999)
                        return "";
                    if (result.Year == 1)
                        return "";
                    if (result.Year == 1900)
                        return "";
                    return result.ToString(Format);
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Three possible result types. A DateTime for years 1901–9998, DBNull for out-of-range
        /// years, and an empty string when the text cannot be parsed. A null string converts to
        /// DateTime.MinValue (year 1) and so yields DBNull.
        /// </summary>
        public static object FilterDateTime(string datatime)
        {
            try
            {
                if (Convert.ToDateTime(datatime).Year > 1900 && Convert.ToDateTime(datatime).Year < 9999)
                {
                    return Convert.ToDateTime(datatime);
                }
                return System.DBNull.Value;

            }
            catch
            {
                return "";
            }
        }
        #endregion

        #region 与nullable的处理
        /// <summary>
        /// string转换成Nullable的时间
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static DateTime? CStrToNullableDate(string str)
        {
            // Only null or empty input gives null. Any other text goes through CNullToDate, so
            // unparseable text comes back as DateTime.MinValue rather than null.
            if (String.IsNullOrEmpty(str))
            {
                return null;
            }
            return CNullToDate(str);
        }
        /// <summary>
        /// string转换成Nullable的Int
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int? CStrToNullableInt(string str)
        {
            // Null or empty gives null. Non-numeric text still gives 0 through CNullToInt's
            // catch-all.
            if (String.IsNullOrEmpty(str))
            {
                return null;
            }
            return CNullToInt(str);
        }
        /// <summary>
        ///  string转换成Nullable的decimal
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static decimal? CStrToNullableDec(string str)
        {
            // Null or empty gives null. Unconvertible text gives 0 through CNullToDec.
            if (String.IsNullOrEmpty(str))
            {
                return null;
            }
            return CNullToDec(str);
        }
        #endregion

        #region 将Object类型转换成String类型，
        /// <summary>
        /// 本函数能处理DBNull值
        /// </summary>
        public static string CObjToStr(object objValue)
        {
            // Reference comparison with DBNull.Value is enough because DBNull has a single
            // instance.
            if (objValue != null && objValue != DBNull.Value)
                return Convert.ToString(objValue);
            else
                return System.String.Empty;
        }
        #endregion

        #region 检查输入字符串，过滤经常使用的SQL注入攻击特征词
        /// <summary>
        /// 检查输入字符串，过滤经常使用的SQL注入攻击特征词
        /// </summary>
        public static bool CheckString(string strValue)
        {
            // Returns false if the text contains %, a single quote or ?, and true otherwise. A
            // null argument throws.
            if (strValue.IndexOf("%") >= 0 || strValue.IndexOf("'") >= 0 || strValue.IndexOf("?") >= 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 检查Session是否可用
        /// <summary>
        /// 检查Session是否可用
        /// </summary>
        public static bool CheckSession(object objSession)
        {
            // A null session value, or one whose text is empty, redirects to timeout.htm under the
            // application path. Response.Redirect(string) ends the response by throwing
            // ThreadAbortException in classic ASP.NET, so callers usually do not see the false
            // result.
            HttpContext curContext = HttpContext.Current;
            if (objSession == null || objSession.ToString() == "")
            {
                string strPath = curContext.Request.ApplicationPath + "/logon.aspx";
                curContext.Response.Redirect(curContext.Request.ApplicationPath + "/timeout.htm");
                return false;
            }
            return true;
        }
        #endregion

        #region 页面提示过程
        /// <summary>
        /// 页面提示过程
        /// </summary>
        public static void PopMsg(string str)
        {
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again. Line breaks are removed because a JavaScript string
            // literal cannot span lines. The script is written wherever the response output
            // currently stands.
            HttpContext.Current.Response.Write(@"<script type=""text/javascript"" >alert(""" + str.Replace(@"\", @"\\").Replace(@"""", @"\""").Replace("\r\n", "").Replace("\r", "").Replace("\n", "") + @""");</script>");
        }

        /// <summary>
        /// Shows the text of code.ToString() through the string overload.
        /// </summary>
        public static void PopMsg(ReturnCode code)
        {
            PopMsg(code.ToString());
        }
        #endregion

        #region 数字转换成大写汉字金额表示

        /// <summary>
        /// 金额转换成大写汉语
        /// </summary>
        /// <param name="decNum">数字对象</param>
        /// <returns>大写汉语</returns>
        public string ToMoneyCNOld(Decimal decNum)
        {
            // Rounds to two places, splits at the decimal point and spells each part digit by
            // digit with ConvertToBigYuan. Example: 12.34 → "12" gives 壹拾贰元 and "34" gives 叁角肆分.
            // Each digit is written with its unit, zeros included. Rounding keeps at most two
            // fraction digits, which matches the two units ConvertToBigYuan has for type 1.
            if (decNum == Convert.ToDecimal("0"))
                return "零元整";

            decNum = Math.Round(decNum, 2);

            string[] decMoney = decNum.ToString().Split('.');
            string Integers = string.Empty;  //整数部分
            string Decimals = string.Empty;  //小数部分

            //获取整数部分小数部分
            if (decMoney.Length > 1)
            {
                // Only present when the number has a fraction part, for example "12.34" splits
                // into {"12","34"} and "12" into {"12"}.
                Decimals = decMoney[1];
            }
            Integers = decMoney[0];

            string CNMoney = string.Empty;
            CNMoney = ConvertToBigYuan(Integers, 0);

            if (Decimals != string.Empty)
                CNMoney += ConvertToBigYuan(Decimals, 1);
            else
                CNMoney += "整";

            return CNMoney;
        }

        /// <summary>
        /// 金额转换成大写
        /// </summary>
        /// <param name="String3">转换数字</param>
        /// <param name="type">是否为角分</param>
        /// <returns></returns>
        public string ConvertToBigYuan(string String3, int type)
        {
            // Walks the digits from right to left. Each digit's distance from the right end picks
            // its unit, 元/拾/佰… for type 0 or 分/角 for type 1. More digits than units makes
            // Substring throw.
            string BigStr = "零壹贰叁肆伍陆柒捌玖";
            string Unit = "元拾佰仟万拾佰仟亿拾佰仟万拾佰仟亿拾佰仟万拾佰仟亿拾佰仟万";
            string UnitJF = "分角";
            //取字符串长度
            int slen = String3.Length;
            string UnitChar = string.Empty;
            if (type == 0)
                UnitChar = Unit;
            else
                UnitChar = UnitJF;

            string strNum = string.Empty;

            //逐个转换
            for (int i = slen - 1; i >= 0; i--)
            {
                // int.Parse on a single character means any non-digit, such as a minus sign,
                // throws FormatException.
                string S1 = String3.Substring(i, 1);
                string S2 = string.Empty;
                string S3 = string.Empty;
                S2 = UnitChar.Substring(slen - i - 1, 1);
                S3 = BigStr.Substring(int.Parse(S1), 1);
                //转换为大写
                strNum = S3 + S2 + strNum;
            }
            return strNum;
        }
        #endregion

        #region 无效
        public static string GetSessionUserID(string SessionStr)
        {
            // Returns the session entry's text, or an empty string when the entry is absent.
            HttpContext curContext = HttpContext.Current;
            if (curContext.Session[SessionStr] != null)
            {
                return curContext.Session[SessionStr].ToString();
            }
            else
                return String.Empty;
        }

        /// <summary>
        /// 加密方法
        /// </summary>
        internal string EncryptStr(string PlainStr, string KeyStr)
        {
            //将明文字符串转换为数组
            char[] PlainStrArray = PlainStr.ToCharArray();
            //获取明文字符串长度
            int PlainStrLength = PlainStrArray.Length;
            //将索引密钥字符串转换为数组
            char[] KeyStrArray = KeyStr.ToCharArray();

            //定申明字符数组，存储异或加密的字符
            char[] XorToArray = new char[PlainStrLength];
            //定申明字符数组，存储最终反转的字符
            char[] ReverseArray = new char[PlainStrLength];
            // Encrypts in two steps. First each character is XORed with the key, cycling through
            // the key. Then each half of the result is reversed in place. An empty key throws on
            // the first character. An empty input gives an empty string.
            int index = 0;
            //循环进行异或操作
            for (int i = 0; i < PlainStrLength; i++)
            {
                // XOR of two UTF-16 characters stays within 16 bits, so Convert.ToChar cannot
                // overflow here.
                XorToArray[i] = Convert.ToChar(PlainStrArray[i] ^ KeyStrArray[index]);
                index += 1;

                //因为赋值为8位的字符串密钥，一个汉字赋值为2个byte
                //所以偶数是中文，奇数是英文,密钥是8位的，因此英文针对密钥的8字节取模，中文针对密钥的4字节取模
                if (index == KeyStrArray.Length)
                    index = 0;
            }

            #region 针对奇偶字符串，采用对折反转
            //对汉字采用以变量代替常量的方式，然后除法后的值四舍五入，以避免短小错误
            if (PlainStrLength % 2 == 0)
            {
                // Even length: both halves are reversed. For "ABCD" after XOR (x0..x3) the output
                // is x1,x0,x3,x2.
                int ReverseStrLength = PlainStrLength / 2;

                //替换对折算法，然后两组替换，分别是01--10,23--32.......
                //对折算法，分奇偶

                for (int r1 = 0; r1 < ReverseStrLength; r1++)
                {
                    ReverseArray[r1] = XorToArray[ReverseStrLength - r1 - 1];
                    ReverseArray[ReverseStrLength + r1] = XorToArray[ReverseStrLength + ReverseStrLength - r1 - 1];
                }
            }
            else
            {
                // Odd length: the first floor(n/2) characters are reversed, and the rest,
                // including the middle character, are reversed as a second block. For n=5 the
                // output is x1,x0,x4,x3,x2.
                int ReverseStrLength = PlainStrLength / 2;

                for (int r1 = 0; r1 < ReverseStrLength; r1++)
                    ReverseArray[r1] = XorToArray[ReverseStrLength - r1 - 1];
                for (int r2 = ReverseStrLength; r2 < PlainStrLength; r2++)
                    ReverseArray[r2] = XorToArray[PlainStrLength - 1 - (r2 - ReverseStrLength)];
            }
            #endregion 

            // Reversing each half is its own inverse and so is XOR with the same key, which is how
            // DecryptStr recovers the input.
            return new string(ReverseArray);

        }
        /// <summary>
        /// 解密方法
        /// </summary>
        internal string DecryptStr(string PlainStr, string KeyStr)
        {
            //将明文字符串转换为数组
            char[] PlainStrArray = PlainStr.ToCharArray();
            //获取明文字符串长度
            int PlainStrLength = PlainStrArray.Length;
            //将索引密钥字符串转换为数组
            char[] KeyStrArray = KeyStr.ToCharArray();

            //定义存储异或解密的字符
            char[] XorToArray = new char[PlainStrLength];
            //定义存储解密反转的字符
            char[] ReverseArray = new char[PlainStrLength];

            //反转
            #region 同加密的逆方法，奇偶反转

            if (PlainStrLength % 2 == 0)
            {
                // DecryptStr runs EncryptStr's steps in reverse order, undoing the half reversal
                // first and the XOR second. With the same key, DecryptStr(EncryptStr(s, k), k)
                // returns s.
                int DecryptReverseStrLength = PlainStrLength / 2;

                //替换对折算法，然后两组替换，分别是01--10,23--32.......
                //对折算法，分奇偶

                for (int r1 = 0; r1 < DecryptReverseStrLength; r1++)
                {
                    // Same index mapping as the encrypt side. Applying it twice restores the
                    // original order.
                    XorToArray[r1] = PlainStrArray[DecryptReverseStrLength - r1 - 1];
                    XorToArray[DecryptReverseStrLength + r1] = PlainStrArray[DecryptReverseStrLength + DecryptReverseStrLength - r1 - 1];
                }
            }
            else
            {
                // The odd-length split must match EncryptStr's floor(n/2), or the middle character
                // lands in the wrong block.
                int DecryptReverseStrLength = PlainStrLength / 2;

                for (int r1 = 0; r1 < DecryptReverseStrLength; r1++)
                    XorToArray[r1] = PlainStrArray[DecryptReverseStrLength - r1 - 1];
                for (int r2 = DecryptReverseStrLength; r2 < PlainStrLength; r2++)
                    XorToArray[r2] = PlainStrArray[PlainStrLength - 1 - (r2 - DecryptReverseStrLength)];
            }
            #endregion 

            //循环异或解密
            int index = 0;
            for (int i = 0; i < PlainStrLength; i++)
            {
                // XOR with the same cycling key undoes the encryption step character by character.
                ReverseArray[i] = Convert.ToChar(XorToArray[i] ^ KeyStrArray[index]);
                index += 1;

                //因为赋值为8位的字符串密钥，一个汉字赋值为2个byte
                //所以偶数是中文，奇数是英文,密钥是8位的，因此英文针对密钥的8字节取模，中文针对密钥的4字节取模
                if (index == KeyStrArray.Length)
                    index = 0;
            }

            return new string(ReverseArray);
        }
        #endregion

        #region DES算法

        //使用DES加密数据 (注意：加密后的数据是8的倍数)
        public static string Encrypt(string Data)
        {
            // Encrypts Data with DES in CBC mode using the configured key and IV, and returns
            // Base64. A CryptographicException or UnauthorizedAccessException shows an alert
            // through PopMsg and returns null. Other exceptions, such as a missing key setting,
            // propagate to the caller.
            try
            {
                byte[] key = System.Text.Encoding.ASCII.GetBytes(KEY_64);
                byte[] iv = System.Text.Encoding.ASCII.GetBytes(IV_64);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                int i = des.KeySize;
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, iv), CryptoStreamMode.Write);

                // StreamWriter on a stream writes UTF-8 without a byte-order mark, which is what
                // StreamReader in Decrypt reads back.
                StreamWriter sw = new StreamWriter(cs);
                sw.Write(Data);
                sw.Flush();
                // FlushFinalBlock pads and writes the last block. Without it the ciphertext is
                // incomplete and Decrypt fails. sw.Flush must come first so every character has
                // reached the CryptoStream.
                cs.FlushFinalBlock();
                sw.Flush();
                // GetBuffer can be longer than the data written, so only ms.Length bytes are
                // encoded.
                return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
            }
            catch (CryptographicException exc)
            {
                PopMsg(exc.Message);
                return null;
            }
            catch (UnauthorizedAccessException uexc)
            {
                PopMsg(uexc.Message);
                return null;
            }
        }


        //使用DES解密数据
        public static string Decrypt(string data)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }
            // Built outside the try, so a missing DESIV or DESKey setting throws instead of
            // falling into the catch.
            byte[] key = System.Text.Encoding.ASCII.GetBytes(KEY_64);
            byte[] iv = System.Text.Encoding.ASCII.GetBytes(IV_64);
            try
            {
                byte[] byEnc = Convert.FromBase64String(data);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                MemoryStream ms = new MemoryStream(byEnc);
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, iv), CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cs);
                return sr.ReadToEnd();
            }
            catch
            {
                // Any failure returns the input unchanged, including bad Base64, a wrong key or
                // bad padding. A value that was never encrypted therefore comes back as it was.
                return data;
            }
        }

        #endregion

        #region 将字符串中的单引号替换成两个单引号

        /// <summary>
        /// 将字符串中的单引号替换成两个单引号
        /// </summary>
        public static string CStrToSqlStr(object str)
        {
            // Null and DBNull become an empty string. Otherwise single quotes are doubled so the
            // text can sit inside a SQL literal; for example, O'Neil becomes O''Neil.
            string sqlStr = "";
            if (str == null || Convert.IsDBNull(str))
                return sqlStr;

            try
            {
                sqlStr = str.ToString().Replace("'", "''");
                return sqlStr;
            }
            catch
            {
                return sqlStr;
            }
        }


        /// <summary>
        /// Chosen over the object overload for string arguments. A null string makes Replace throw
        /// inside the try, and the catch returns the original null.
        /// </summary>
        public static string CStrToSqlStr(string str)
        {
            try
            {
                string sqlStr = str;
                sqlStr = sqlStr.Replace("'", "''");
                return sqlStr;
            }
            catch
            {
                return str;
            }
        }
        #endregion


        #region 数字转换成大写汉字金额表示

        /// <summary>
        /// 数字转换成人民币大写汉字格式。
        /// </summary>
        public string ToMoneyCN(decimal decNum)
        {
            // decimal.ToString keeps the value's scale, so 12.00m reaches ConvertToBig as "12.00".
            return ConvertToBig(decNum.ToString(), true);
        }

        /// <summary>
        /// 数字转换成大写汉字格式。
        /// </summary>
        protected string ConvertToBig(string strDigit, bool bToRMB)
        {
            // The order matters. CheckDigit validates the full signed text, ExtractSign then
            // removes the sign (writing 负 in general mode), and ConvertNumber sees only unsigned
            // digits.
            CheckDigit(ref strDigit, bToRMB);
            StringBuilder strResult = new StringBuilder();
            ExtractSign(ref strResult, ref strDigit, bToRMB);
            ConvertNumber(ref strResult, ref strDigit, bToRMB);

            return strResult.ToString();
        }

        /// <summary>
        /// Splits at the decimal point and joins the integral and fractional parts, adding 圆, 整 or
        /// 点 depending on the mode. Example in money mode: "10.05" gives 壹拾 + 圆 + 零伍分 = 壹拾圆零伍分, and
        /// "12" gives 壹拾贰圆整.
        /// </summary>
        protected void ConvertNumber(ref StringBuilder strResult, ref string strDigit, bool bToRMB)
        {
            int intPointPos;
            intPointPos = strDigit.IndexOf('.');
            if (intPointPos == -1)//all integer
            {
                strResult.Append(ConvertIntegral(strDigit, bToRMB));
                if (bToRMB)
                {
                    strResult.Append("圆整");
                }
            }
            else
            {
                // A point at position 0 (text like ".5") has no integral part. Only general mode
                // writes a leading 零 here.
                if (0 == intPointPos)//no integral part
                {
                    if (!bToRMB)
                    {
                        strResult.Append(chnGenText[0]);
                    }
                }
                else //has integral part
                {
                    strResult.Append(ConvertIntegral(strDigit.Substring(0, intPointPos), bToRMB));
                }

                // Text ending at the point, such as "12.", goes to the else branch, which adds 圆整
                // in money mode.
                if (strDigit.Length - 1 != intPointPos)//has fractional part
                {
                    if (bToRMB)
                    {
                        if (0 != intPointPos)
                        {
                            // When the integral part is exactly 零 it is dropped, so 0.5 reads as
                            // 伍角 rather than 零圆伍角. Any other integral part gets 圆 appended.
                            if (1 == strResult.Length && "零" == strResult.ToString())
                            {
                                strResult.Remove(0, 1);
                            }
                            else
                            {
                                strResult.Append('圆');
                            }
                        }
                    }
                    else//For general using, the integral part and the fractional part split by '点'.
                    {
                        strResult.Append('点');
                    }
                    string strFractional = ConvertFractional(strDigit.Substring(intPointPos + 1), bToRMB);
                    if (0 != strFractional.Length)
                    {
                        // With nothing written yet, a leading 零 from the fraction is dropped. For
                        // example, 0.05 gives fraction 零伍分 and the result is 伍分.
                        if (bToRMB && strResult.Length == 0 && "零" == strFractional.Substring(0, 1))
                        {
                            strResult.Append(strFractional.Substring(1));
                        }
                        else
                        {
                            strResult.Append(strFractional);
                        }
                    }
                    if (bToRMB)
                    {
                        // Both parts are empty only for a zero amount. 0.00 ends up with no
                        // integral text and no fraction text, so 零圆整 is written.
                        if (0 == strResult.Length)
                        {
                            strResult.Append("零圆整");
                        }
                        else if ("圆" == strResult.ToString().Substring(strResult.Length - 1, 1))
                        {
                            strResult.Append('整');
                        }
                    }
                }
                else
                {
                    if (bToRMB)
                    {
                        strResult.Append("圆整");
                    }
                }
            }
        }
        /// <summary>
        /// Checks that the text parses as a decimal and fits the range. Money mode allows 0 up to
        /// but not including 10^16. General mode allows magnitudes below 10^16. That keeps the
        /// integral part within long.Parse and within the 16 digit positions ConvertIntegral
        /// assigns units to.
        /// </summary>
        private void CheckDigit(ref string strDigit, bool bToRMB)
        {
            decimal decDigit;
            try
            {
                // decimal.Parse with its default number style accepts a trailing sign such as
                // "5-", which is why ExtractSign also checks the last character.
                decDigit = decimal.Parse(strDigit);
            }
            catch (System.FormatException)
            {
                throw new Exception("输入数字的格式不正确。");
            }
            catch (Exception exp)
            {
                throw exp;
            }
            if (bToRMB)
            {
                if (decDigit >= new Decimal(10000000000000000))
                {
                    throw new Exception("输入数字太大，超出范围。");
                }
                else if (decDigit < new Decimal(0))
                {
                    throw new Exception("不允许人民币为负值。");
                }
            }
            else
            {
                if (decDigit <= new Decimal(-10000000000000000) || decDigit >= new Decimal(10000000000000000))
                {
                    throw new Exception("输入数字太大或太小，超出范围。");
                }
            }

        }
        /// <summary>
        /// Removes one leading or trailing + or -. A minus writes 负 only in general mode. Money
        /// mode never sees a negative because CheckDigit has already rejected it.
        /// </summary>
        protected void ExtractSign(ref StringBuilder strResult, ref string strDigit, bool bToRMB)
        {
            if ("+" == strDigit.Substring(0, 1))
            {
                strDigit = strDigit.Substring(1);
            }
            else if ("-" == strDigit.Substring(0, 1))
            {
                if (!bToRMB)
                {
                    strResult.Append('负');
                }
                strDigit = strDigit.Substring(1);
            }
            else if ("+" == strDigit.Substring(strDigit.Length - 1, 1))
            {
                strDigit = strDigit.Substring(0, strDigit.Length - 1);
            }
            else if ("-" == strDigit.Substring(strDigit.Length - 1, 1))
            {
                if (!bToRMB)
                {
                    strResult.Append('负');
                }
                strDigit = strDigit.Substring(0, strDigit.Length - 1);
            }
        }
        /// <summary>
        /// Writes every digit except the last, each followed by its position unit. The unit is
        /// 拾/佰/仟 within a group of four, 万 at positions 4 and 12, and 亿 at position 8. Zero runs
        /// are then collapsed. Example 1005: the first pass gives 壹仟零佰零拾伍, and collapsing gives
        /// 壹仟零伍.
        /// </summary>
        protected string ConvertIntegral(string strIntegral, bool bToRMB)
        {
            char[] chaDigit;
            char[] chnText;
            char[] chnDigit;
            if (bToRMB)
            {
                chnText = chnRMBText;
                chnDigit = chnRMBDigit;
            }
            else
            {
                chnText = chnGenText;
                chnDigit = chnGenDigit;
            }

            // Parsing through long removes leading zeros, so "007" is treated as "7".
            chaDigit = long.Parse(strIntegral).ToString().ToCharArray();
            StringBuilder strResult = new StringBuilder();
            int lenPosIndex = chaDigit.Length - 1;
            for (int i = 0; i < chaDigit.Length - 1; i++)
            {
                strResult.Append(chnText[chaDigit[i] - 48]);
                // Positions 4, 8 and 12 get group units. Position 0 is the last digit and is never
                // reached inside this loop.
                if (0 == lenPosIndex % 4)//Determines '亿' and '万'
                {
                    if (4 == lenPosIndex || 12 == lenPosIndex)
                    {
                        strResult.Append(chnDigit[3]);//'万'
                    }
                    else if (8 == lenPosIndex)
                    {
                        strResult.Append(chnDigit[4]);//'亿'
                    }
                }
                else
                {
                    strResult.Append(chnDigit[lenPosIndex % 4 - 1]);//'仟''佰''拾'
                }
                lenPosIndex--;
            }

            //'0' of the last
            if ('0' != chaDigit[chaDigit.Length - 1] || 1 == chaDigit.Length)
            {
                // Reached when the last digit is nonzero or the number has only one digit, so 0
                // becomes 零 while the trailing zero of 10 adds nothing.
                strResult.Append(chnText[chaDigit[chaDigit.Length - 1] - 48]);
            }

            int j = 0;
            // Scans the text as digit/unit pairs, stepping by two. A run of 零x pairs is cut and
            // replaced by a single 零. If the run stops at a 零万 or 零亿 pair, useTwo is set and only
            // that 零 is removed, so the group unit survives. Example 100000: 壹拾零万零仟零佰零拾 becomes
            // 壹拾万.
            while (j < strResult.Length)
            {
                int k = j;
                bool useTwo = false;
                while (k < strResult.Length - 1 && "零" == strResult.ToString().Substring(k, 1))
                {
                    string text = strResult.ToString().Substring(k + 1, 1);
                    if (chnDigit[3].ToString() == text || chnDigit[4].ToString() == text)
                    {
                        useTwo = true;
                        break;
                    }
                    k = k + 2;
                }

                if (k != j)
                {
                    strResult = strResult.Remove(j, k - j);
                    // No 零 is inserted when the run reached the end of the text, so trailing zeros
                    // leave nothing behind.
                    if (j <= strResult.Length - 1 && !useTwo)
                    {
                        strResult = strResult.Insert(j, '零');
                        j++;
                    }
                }
                if (useTwo)
                {
                    strResult = strResult.Remove(j, 1);
                    j++;
                }
                else
                {
                    j = j + 2;
                }
            }
            // A zero 万 group under 亿 leaves 亿万 side by side. It is cut to 亿, and a 零 is inserted
            // after it when more text follows that does not already start with 零. Example
            // 100000000: 壹亿万 becomes 壹亿.
            string strWan = chnDigit[4].ToString() + chnDigit[3].ToString();
            int index = strResult.ToString().IndexOf(strWan);
            if (-1 != index)
            {
                if (strResult.Length - 2 != index && index + 2 < strResult.Length && "零" != strResult.ToString().Substring(index + 2, 1))
                {
                    strResult = strResult.Replace(strWan, chnDigit[4].ToString(), index, 2);
                    strResult = strResult.Insert(index + 1, "零");
                }
                else
                {
                    strResult = strResult.Replace(strWan, chnDigit[4].ToString(), index, 2);
                }
            }
            if (!bToRMB)
            {
                //general using
                if (strResult.Length > 1 && "一十" == strResult.ToString().Substring(0, 2))
                {
                    // General mode drops the leading 一 of 一十, so 12 reads 十二.
                    strResult = strResult.Remove(0, 1);
                }
            }
            return strResult.ToString();
        }

        /// <summary>
        /// 小数部分的处理
        /// </summary>
        protected string ConvertFractional(string strFractional, bool bToRMB)
        {
            // Money mode uses only the first two fraction digits, truncating any more, and gives
            // them jiao and fen units. A trailing 零分 is removed. A leading 零角 is removed entirely
            // when it is alone, or shortened to 零 when fen follows. Example "05": 零角伍分 becomes
            // 零伍分. Example "00": the result becomes empty.
            char[] chaDigit = strFractional.ToCharArray();
            StringBuilder strResult = new StringBuilder();
            if (bToRMB)
            {
                for (int i = 0; i < Math.Min(2, chaDigit.Length); i++)
                {
                    strResult.Append(chnRMBText[chaDigit[i] - 48]);
                    strResult.Append(chnRMBUnit[i]);
                }

                if ("零分" == strResult.ToString().Substring(strResult.Length - 2, 2))
                {
                    strResult.Remove(strResult.Length - 2, 2);
                }

                if ("零角" == strResult.ToString().Substring(0, 2))
                {
                    if (2 == strResult.Length)
                    {
                        strResult.Remove(0, 2);
                    }
                    else
                    {
                        strResult.Remove(1, 1);
                    }
                }
            }
            else
            {
                // General mode reads every fraction digit in turn with no units; for example, "25"
                // gives 二五.
                for (int i = 0; i < chaDigit.Length; i++)
                {
                    strResult.Append(chnGenText[chaDigit[i] - 48]);
                }
            }
            return strResult.ToString();
        }
        #endregion


        #region 将double 转换成最简单的方式来表示
        /// <summary>
        /// 将double 转换成最简单的方式来表示
        /// </summary>
        /// <param name="iStr"></param>
        /// <returns></returns>
        public static string CStrDelDot0(object iStr)
        {
            // Null and DBNull both come back as an empty string through Convert.ToString. Trailing
            // zeros after the point are cut, so "12.500" becomes "12.5" and "12.000" becomes "12".
            // Text whose point is at index 0 is returned as is.
            if (iStr == null || Convert.IsDBNull(iStr))
                return Convert.ToString(iStr);

            string strRet = Convert.ToString(iStr);
            if (strRet.IndexOf(".") > 0)
            {
                string[] strs = strRet.Split('.');
                String strDec = String.Empty;
                bool bol = false;                //判断是否全部为零，如果不是的话采用以下截取
                for (int i = 0; i < strs[1].Length; i++)
                {
                    if (!strs[1].Substring(strs[1].Length - i - 1, 1).Equals("0"))
                    {
                        strRet = strs[0] + "." + strs[1].Substring(0, strs[1].Length - i);
                        bol = true;
                        break;
                    }
                }
                if (!bol)   //如果全部为零，就采用整数
                {
                    strRet = strs[0];
                }
            }
            return strRet;
        }
        #endregion

        #region 自动生成业务编码
        /// <summary>
        /// 自动生成业务编码
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="PreColumnsName">业务编码前缀字段名</param>
        /// <param name="NumColumnsName">业务编码字段名</param>
        /// <param name="PostColumnsName">业务编码后缀字段名</param>
        /// <param name="CodeTypeID">业务类型编码</param>
        /// {RoleID}:用角色ID替换；--{UserID}用用户ID替换
        /// <returns>Prefix + "&" + Number + "&" + Postfix</returns>
        public static string GetRoleCode(string TableName, string PreColumnsName, string NumColumnsName, string PostColumnsName, string strContdition, string CodeTypeID, string paramValue)
        {
            // Reads the System_CodeRole rule for CodeTypeID and fills Prefix and Postfix
            // placeholders. It then takes the largest existing number in TableName, filtered by
            // prefix, postfix and strContdition, and returns Prefix&(max+1)&Postfix. Any failure,
            // including a missing rule, is rethrown as one generic exception, so the inner message
            // is lost.
            string strRoleCode = string.Empty;
            string strSQL = "select * from System_CodeRole where CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";

            DataTable dtPage = new DataTable();
            DataTable dtCode = new DataTable();
            try
            {
                DataSource.Query(strSQL, (ParameterList)null, dtPage);
                if (dtPage == null || dtPage.Rows.Count == 0)
                {
                    throw new Exception("业务编码规则不存在！");
                }
                string Prefix = dtPage.Rows[0]["Prefix"].ToString();//前缀
                string CodeLength = dtPage.Rows[0]["Length"].ToString();//长度
                string Postfix = dtPage.Rows[0]["Postfix"].ToString();//后缀
                string BeginNo = dtPage.Rows[0]["BeginNo"].ToString();//开始编码
                string CodeRole = dtPage.Rows[0]["CodeRole"].ToString();//编码规则 1:--前缀 2：--单号--3：--后缀--4：--全有
                string Number = "0";
                if (paramValue.Length > 0)
                {
                    // paramValue holds pairs such as "{RoleID},5&{UserID},7". Each pair's first
                    // part is replaced literally by its second. A pair without a comma throws and
                    // ends up in the generic exception.
                    string[] vals = paramValue.Split('&');
                    if (vals.Length > 0)
                    {
                        for (int i = 0; i < vals.Length; i++)
                        {
                            string[] val = vals[i].Split(',');
                            Prefix = Prefix.Replace(val[0], val[1]);
                            Postfix = Postfix.Replace(val[0], val[1]);
                        }
                    }
                }
                Prefix = Prefix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                Prefix = Prefix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                // Pads the month to two digits. Month 5 gives "05".Substring(0) = "05", and month
                // 11 gives "011".Substring(1) = "11". The same trick is used for {DD}.
                Prefix = Prefix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                Prefix = Prefix.Replace("{M}", System.DateTime.Now.Month.ToString());
                Prefix = Prefix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                Prefix = Prefix.Replace("{D}", System.DateTime.Now.Day.ToString());

                Postfix = Postfix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                Postfix = Postfix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                Postfix = Postfix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                Postfix = Postfix.Replace("{M}", System.DateTime.Now.Month.ToString());
                Postfix = Postfix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                Postfix = Postfix.Replace("{D}", System.DateTime.Now.Day.ToString());
                string strGetDate = string.Empty;
                // These three tables get their max from a union of all three, so the codes they
                // receive come from one shared sequence.
                if (TableName == "Wygl_Charge_ChargeDepositDetail" || TableName == "Wygl_Charge_PrePaymentDetail" || TableName == "Wygl_Charge_ChargePayment")
                {
                    TableName = "(select Prefix,Number,Postfix from Wygl_Charge_ChargePayment \n union \n select Prefix,Number,Postfix from Wygl_Charge_PrePaymentDetail \n union \n select Prefix,Number,Postfix from Wygl_Charge_ChargeDepositDetail ) a";
                }
                // isnull(max(...),0) always returns one row, so an empty table starts numbering at
                // 1.
                strGetDate = "select isnull(max(" + NumColumnsName + "),0) maxid from " + TableName + " where 1=1";
                // CodeRole 2 or 4 restricts the max to rows with the same prefix, and 3 or 4 to
                // the same postfix, so each prefix or postfix can have its own sequence.
                if ((CodeRole == "2" || CodeRole == "4") && PreColumnsName != null && !PreColumnsName.Equals(string.Empty))
                {
                    strGetDate = strGetDate + " and " + PreColumnsName + "='" + CStrToSqlStr(Prefix) + "'";
                }
                if ((CodeRole == "3" || CodeRole == "4") && PostColumnsName != null && !PostColumnsName.Equals(string.Empty))
                {
                    strGetDate = strGetDate + " and " + PostColumnsName + "='" + CStrToSqlStr(Postfix) + "'";
                }
                if (strContdition != "")
                {
                    // strContdition is appended as raw SQL after "and", so it must be a complete
                    // condition.
                    strGetDate = strGetDate + " and " + strContdition;
                }
                DataSource.Query(strGetDate, (ParameterList)null, dtCode);
                if (dtCode.Rows.Count > 0)
                {
                    Number = dtCode.Rows[0]["maxid"].ToString();
                }

                // Example: max 41 with Length 5 gives "00042".
                Number = GetCodeFormat(CStrToInt64(Number) + 1, CStrToInt(CodeLength));
                strRoleCode = Prefix + "&" + Number + "&" + Postfix;

                return strRoleCode;
            }
            catch
            {
                throw new Exception("自动生成业务编码失败！");
            }
        }
        #endregion

        /// <summary>
        /// Left-pads Number with zeros to Length. Numbers already that long or longer are returned
        /// unchanged. With 20 padding zeros, Length may not exceed 20 plus the number's digit
        /// count, or Substring throws.
        /// </summary>
        public static string GetCodeFormat(long Number, int Length)
        {
            if (Number.ToString().Length >= Length)
                return Number.ToString();

            string OldStr = "00000000000000000000" + Number.ToString();
            string NewStr = OldStr.Substring(OldStr.Length - Length);
            return NewStr;
        }

        /// <summary>
        /// 自动生成编码
        /// </summary>
        /// <param name="CodeTypeID">类型编码</param>
        /// <returns>Prefix + "&" + Number + "&" + Postfix</returns>
        public static string GetRoleCode(string CodeTypeID)
        {
            // One batch resets BeginNo to 1 when the rule has never been used. It also resets it
            // when the pattern holds year, month and day tokens and the last use fell on an
            // earlier calendar day (style 120 compares yyyy-mm-dd). It then reads the rule. The
            // counter is not advanced here. Number is BeginNo padded to Length, so BeginNo 7 with
            // Length 4 gives "0007".
            string strRoleCode = string.Empty;
            string strSQL = "UPDATE [System_CodeRole] SET BeginNo=1 WHERE (LastGetCodeDate IS NULL OR  (  (Prefix+Postfix like '%{YY}%' or Prefix+Postfix like '%{YYYY}%') and   Prefix+Postfix like '%{MM}%' and  Prefix+Postfix like '%{DD}%' and   CONVERT(VARCHAR(10),LastGetCodeDate,120) <>CONVERT(VARCHAR(10),GETDATE(),120)))  AND CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";
            strSQL = strSQL + "select * from System_CodeRole where CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";

            DataTable dt = new DataTable();
            try
            {
                DataSource.Query(strSQL, (ParameterList)null, dt);
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception("业务编码规则不存在！");
                }
                string Prefix = dt.Rows[0]["Prefix"].ToString();//前缀
                string CodeLength = dt.Rows[0]["Length"].ToString();//长度
                string Postfix = dt.Rows[0]["Postfix"].ToString();//后缀
                string BeginNo = dt.Rows[0]["BeginNo"].ToString();//开始编码
                string CodeRole = dt.Rows[0]["CodeRole"].ToString();//编码规则 1:--前缀 2：--单号--3：--后缀--4：--全有
                string Number = "0";

                Prefix = Prefix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                Prefix = Prefix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                Prefix = Prefix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                Prefix = Prefix.Replace("{M}", System.DateTime.Now.Month.ToString());
                Prefix = Prefix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                Prefix = Prefix.Replace("{D}", System.DateTime.Now.Day.ToString());

                Postfix = Postfix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                Postfix = Postfix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                Postfix = Postfix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                Postfix = Postfix.Replace("{M}", System.DateTime.Now.Month.ToString());
                Postfix = Postfix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                Postfix = Postfix.Replace("{D}", System.DateTime.Now.Day.ToString());

                Number = BeginNo;
                Number = "00000000000" + Number;
                // Takes the last Length characters. A BeginNo longer than Length loses its leading
                // digits (123456 with Length 4 gives "3456"), and Length above 11 plus its digit
                // count throws.
                Number = Number.Substring(Number.Length - CStrToInt(CodeLength));
                strRoleCode = Prefix + "&" + Number + "&" + Postfix;

                return strRoleCode;
            }
            catch
            {
                throw new Exception("自动生成业务编码失败！");
            }
        }

        /// <summary>
        /// Same reset, read and formatting as GetRoleCode(string), but the batch runs on the
        /// SqlConnection the caller supplies.
        /// </summary>
        public static string GetRoleCodeZhu(string CodeTypeID, SqlConnection conn)
        {
            string strRoleCode = string.Empty;
            string strSQL = "UPDATE [System_CodeRole] SET BeginNo=1 WHERE (LastGetCodeDate IS NULL OR  (  (Prefix+Postfix like '%{YY}%' or Prefix+Postfix like '%{YYYY}%') and   Prefix+Postfix like '%{MM}%' and  Prefix+Postfix like '%{DD}%' and   CONVERT(VARCHAR(10),LastGetCodeDate,120) <>CONVERT(VARCHAR(10),GETDATE(),120)))  AND CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";
            strSQL = strSQL + "select * from System_CodeRole where CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";

            DataTable dt = new DataTable();
            try
            {
                DataSource.Query(conn, strSQL, (ParameterList)null, dt);
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception("业务编码规则不存在！");
                }
                string Prefix = dt.Rows[0]["Prefix"].ToString();//前缀
                string CodeLength = dt.Rows[0]["Length"].ToString();//长度
                string Postfix = dt.Rows[0]["Postfix"].ToString();//后缀
                string BeginNo = dt.Rows[0]["BeginNo"].ToString();//开始编码
                string CodeRole = dt.Rows[0]["CodeRole"].ToString();//编码规则 1:--前缀 2：--单号--3：--后缀--4：--全有
                string Number = "0";

                Prefix = Prefix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                Prefix = Prefix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                Prefix = Prefix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                Prefix = Prefix.Replace("{M}", System.DateTime.Now.Month.ToString());
                Prefix = Prefix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                Prefix = Prefix.Replace("{D}", System.DateTime.Now.Day.ToString());

                Postfix = Postfix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                Postfix = Postfix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                Postfix = Postfix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                Postfix = Postfix.Replace("{M}", System.DateTime.Now.Month.ToString());
                Postfix = Postfix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                Postfix = Postfix.Replace("{D}", System.DateTime.Now.Day.ToString());

                Number = BeginNo;
                Number = "00000000000" + Number;
                Number = Number.Substring(Number.Length - CStrToInt(CodeLength));
                strRoleCode = Prefix + "&" + Number + "&" + Postfix;

                return strRoleCode;
            }
            catch
            {
                throw new Exception("自动生成业务编码失败！");
            }
        }

        /// <summary>
        /// 将编码的开始号码加1
        /// </summary>
        /// <param name="CodeTypeID"></param>
        /// <param name="Prefix"></param>
        /// <param name="Num"></param>
        /// <param name="Postfix"></param>
        /// <returns></returns>
        public static string ConfirmRoleCode(string CodeTypeID, string Prefix, string Num, string Postfix)
        {
            // The batch reads the rule first and then adds one to BeginNo and stamps
            // LastGetCodeDate, so the code is built from the counter value that was in place
            // before the update. The caller's Prefix and Postfix are used unless empty, in which
            // case the rule's are filled with date tokens. The result has no & separators, unlike
            // GetRoleCode.
            string strRoleCode = string.Empty;
            string strSQL = "select * from System_CodeRole where CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";
            strSQL = strSQL + " UPDATE System_CodeRole SET BeginNo=BeginNo+1,LastGetCodeDate=GETDATE() WHERE CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";

            DataTable dt = new DataTable();
            try
            {
                DataSource.Query(strSQL, (ParameterList)null, dt);
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception("业务编码规则不存在！");
                }
                string BeginNo = dt.Rows[0]["BeginNo"].ToString();//开始编码
                string CodeLength = dt.Rows[0]["Length"].ToString();//长度
                string sPrefix = dt.Rows[0]["Prefix"].ToString();//前缀
                string sPostfix = dt.Rows[0]["Postfix"].ToString();//后缀
                string Number = "0";
                if (Prefix == "")
                {
                    Prefix = sPrefix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                    Prefix = Prefix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                    Prefix = Prefix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                    Prefix = Prefix.Replace("{M}", System.DateTime.Now.Month.ToString());
                    Prefix = Prefix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                    Prefix = Prefix.Replace("{D}", System.DateTime.Now.Day.ToString());
                }
                if (Postfix == "")
                {
                    Postfix = sPostfix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                    Postfix = Postfix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                    Postfix = Postfix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                    Postfix = Postfix.Replace("{M}", System.DateTime.Now.Month.ToString());
                    Postfix = Postfix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                    Postfix = Postfix.Replace("{D}", System.DateTime.Now.Day.ToString());
                }
                Number = BeginNo;
                Number = "00000000000" + Number;
                Number = Number.Substring(Number.Length - CStrToInt(CodeLength));
                // Plain concatenation; for example, "AB" + "0007" + "" gives "AB0007".
                strRoleCode = Prefix + Number + Postfix;
                return strRoleCode;
            }
            catch
            {
                throw new Exception("自动生成业务编码失败！");
            }
        }

        /// <summary>
        /// 将编码的开始号码加1
        /// </summary>
        /// <param name="CodeTypeID"></param>
        /// <param name="Prefix"></param>
        /// <param name="Num"></param>
        /// <param name="Postfix"></param>
        /// <returns></returns>
        public static string ConfirmRoleCodeZhu(string CodeTypeID, string Prefix, string Num, string Postfix, SqlConnection conn)
        {
            // Same read-then-increment batch as ConfirmRoleCode, run on the caller's
            // SqlConnection.
            string strRoleCode = string.Empty;
            string strSQL = "select * from System_CodeRole where CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";
            strSQL = strSQL + " UPDATE System_CodeRole SET BeginNo=BeginNo+1,LastGetCodeDate=GETDATE() WHERE CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";

            DataTable dt = new DataTable();
            try
            {
                DataSource.Query(conn, strSQL, (ParameterList)null, dt);
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception("业务编码规则不存在！");
                }
                string BeginNo = dt.Rows[0]["BeginNo"].ToString();//开始编码
                string CodeLength = dt.Rows[0]["Length"].ToString();//长度
                string sPrefix = dt.Rows[0]["Prefix"].ToString();//前缀
                string sPostfix = dt.Rows[0]["Postfix"].ToString();//后缀
                string Number = "0";
                if (Prefix == "")
                {
                    Prefix = sPrefix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                    Prefix = Prefix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                    Prefix = Prefix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                    Prefix = Prefix.Replace("{M}", System.DateTime.Now.Month.ToString());
                    Prefix = Prefix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                    Prefix = Prefix.Replace("{D}", System.DateTime.Now.Day.ToString());
                }
                if (Postfix == "")
                {
                    Postfix = sPostfix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                    Postfix = Postfix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                    Postfix = Postfix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                    Postfix = Postfix.Replace("{M}", System.DateTime.Now.Month.ToString());
                    Postfix = Postfix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                    Postfix = Postfix.Replace("{D}", System.DateTime.Now.Day.ToString());
                }
                Number = BeginNo;
                Number = "00000000000" + Number;
                Number = Number.Substring(Number.Length - CStrToInt(CodeLength));
                strRoleCode = Prefix + Number + Postfix;
                return strRoleCode;
            }
            catch
            {
                throw new Exception("自动生成业务编码失败！");
            }
        }

        /// <summary>
        /// 自动生成编码
        /// </summary>
        /// <param name="CodeTypeID">类型编码</param>
        /// <param name="args">参数Key:$ABC，value：XXX</param>
        /// GetRoleCode(key,val) 将编码规则中的$KEY替换成相应的值
        /// <returns>Prefix + "&" + Number + "&" + Postfix</returns>
        public static string GetRoleCode(Hashtable args, string CodeTypeID)
        {
            // Resets, reads and advances the counter in one call, returning Prefix&Number&Postfix
            // built from the value before the increment. Each args key is replaced literally by
            // its value in the prefix and postfix before the date tokens are filled. Keys that are
            // not strings, or null values, throw and end up in the generic exception.
            string strRoleCode = string.Empty;
            // Because AND binds tighter than OR, the reset fires in four cases. The rule has never
            // been used. A year token without month tokens meets a new year. A month token without
            // day tokens meets a new month. A day token meets a new day. DateDiff counts calendar
            // boundaries crossed, so one second past midnight already counts as a new day.
            string strSQL = "UPDATE [System_CodeRole] SET BeginNo=1 WHERE (LastGetCodeDate IS NULL OR  (CHARINDEX('{YY}',Prefix+Postfix)>0 or CHARINDEX('{YYYY}',Prefix+Postfix)>0) and DateDiff(YEAR,LastGetCodeDate,GetDate())<>0 and CHARINDEX('{MM}',Prefix+Postfix)<=0 and CHARINDEX('{M}',Prefix+Postfix)<=0  OR  (CHARINDEX('{M}',Prefix+Postfix)>0 or CHARINDEX('{MM}',Prefix+Postfix)>0) and DateDiff(MONTH,LastGetCodeDate,GetDate())<>0 and CHARINDEX('{DD}',Prefix+Postfix)<=0 and CHARINDEX('{D}',Prefix+Postfix)<=0  OR  (CHARINDEX('{D}',Prefix+Postfix)>0 or CHARINDEX('{DD}',Prefix+Postfix)>0) and DateDiff(DAY,LastGetCodeDate,GetDate())<>0  )  AND CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";
            strSQL = strSQL + "select * from System_CodeRole where CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "' \n UPDATE System_CodeRole SET BeginNo=BeginNo+1,LastGetCodeDate=GETDATE() WHERE CodeTypeID='" + CStrToSqlStr(CodeTypeID) + "'";

            DataTable dt = new DataTable();
            try
            {
                DataSource.Query(strSQL, (ParameterList)null, dt);
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception("业务编码规则不存在！");
                }
                string Prefix = dt.Rows[0]["Prefix"].ToString();//前缀
                string CodeLength = dt.Rows[0]["Length"].ToString();//长度
                string Postfix = dt.Rows[0]["Postfix"].ToString();//后缀
                string BeginNo = dt.Rows[0]["BeginNo"].ToString();//开始编码
                string CodeRole = dt.Rows[0]["CodeRole"].ToString();//编码规则 1:--前缀 2：--单号--3：--后缀--4：--全有
                string Number = "0";

                if (args != null && args.Count > 0)
                {
                    foreach (string key in args.Keys)
                    {
                        string vlaue = args[key].ToString();
                        Prefix = Prefix.Replace(key, vlaue);
                        Postfix = Postfix.Replace(key, vlaue);
                    }
                }

                Prefix = Prefix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                Prefix = Prefix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                Prefix = Prefix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                Prefix = Prefix.Replace("{M}", System.DateTime.Now.Month.ToString());
                Prefix = Prefix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                Prefix = Prefix.Replace("{D}", System.DateTime.Now.Day.ToString());

                Postfix = Postfix.Replace("{YYYY}", System.DateTime.Now.Year.ToString());
                Postfix = Postfix.Replace("{YY}", System.DateTime.Now.Year.ToString().Substring(2));
                Postfix = Postfix.Replace("{MM}", ("0" + System.DateTime.Now.Month.ToString()).Substring(System.DateTime.Now.Month.ToString().Length - 1));
                Postfix = Postfix.Replace("{M}", System.DateTime.Now.Month.ToString());
                Postfix = Postfix.Replace("{DD}", ("0" + System.DateTime.Now.Day.ToString()).Substring(System.DateTime.Now.Day.ToString().Length - 1));
                Postfix = Postfix.Replace("{D}", System.DateTime.Now.Day.ToString());

                Number = BeginNo;
                Number = "00000000000" + Number;
                Number = Number.Substring(Number.Length - CStrToInt(CodeLength));
                strRoleCode = Prefix + "&" + Number + "&" + Postfix;

                return strRoleCode;
            }
            catch
            {
                throw new Exception("自动生成业务编码失败！");
            }
        }

        #region 将起止日期处理成日期类型
        /// <summary>
        /// Joins the dates as "begin至end". A missing end becomes 现在, and a missing begin leaves
        /// only the end, so two blanks give 现在.
        /// </summary>
        public static string Date2ToTitle(string BeginDate, string EndDate)
        {
            String Title = String.Empty;
            if (BeginDate != null && !BeginDate.Equals(""))
            {
                Title += BeginDate + "至";
            }
            if (EndDate != null && !EndDate.Equals(""))
            {
                Title += EndDate;
            }
            else
            {
                Title += "现在";
            }

            return Title;
        }
        #endregion

        #region 将IN()中格式化
        public static string FormatIN(string str)
        {
            // Strips both quote kinds, keeps only numbers and joins them for a SQL IN list.
            // Non-numeric items become 0 through CNullToInt64, and empty items are skipped, so
            // "1,'2',,abc" gives "1,2,0". An input with no items gives an empty string.
            StringBuilder buffer = new StringBuilder();
            string[] arrays = str.Replace("'", "").Replace("\"", "").Split(',');
            for (int i = 0; i < arrays.Length; i++)
            {
                if (arrays[i] != "")
                {
                    buffer.Append(CNullToInt64(arrays[i]) + ",");
                }
            }
            return (buffer.Length > 0 ? buffer.Remove(buffer.Length - 1, 1).ToString() : String.Empty);
        }

        public static string FormatStrIN(string str)
        {
            // Removes single quotes, trims each item and wraps it in single quotes, so " a, b ,,"
            // gives "'a','b'". Double quotes are kept.
            StringBuilder buffer = new StringBuilder();
            string[] arrays = str.Replace("'", "").Split(',');
            for (int i = 0; i < arrays.Length; i++)
            {
                if (!arrays[i].Trim().Equals(String.Empty))
                {
                    buffer.Append("'" + arrays[i].Trim() + "',");
                }
            }
            return (buffer.Length > 0 ? buffer.Remove(buffer.Length - 1, 1).ToString() : String.Empty);
        }
        #endregion

        #region 包含小数获取数字后几位
        /// <summary>
        /// 包含小数时可获取数字后几位
        /// </summary>
        /// <param name="str"></param>
        /// <param name="n">小数点前n为（负数取小数点后n位）</param>
        /// <returns></returns>
        public static string GetNumberValue(object str, int n)
        {
            // A positive n picks the nth digit left of the point, counting from the right; a
            // negative n picks the |n|th digit after the point. Example 123.45: n=2 gives "2",
            // n=-1 gives "4", n=-3 gives "0". n must be nonzero, because 0 reaches Substring(-1,
            // 1).
            string[] strNumber = str.ToString().Split('.');
            if (n > 0)
            {
                return strNumber[0].Length >= n ? strNumber[0].Substring(strNumber[0].Length - n, 1) : "0";
            }
            else
            {
                if (strNumber.Length < 2)
                    return "0";
                return strNumber[1].Length + n >= 0 ? strNumber[1].Substring(-n - 1, 1) : "0";
            }
        }
        #endregion

        #region 两日期之间转化成X年X月X日X时X分至X年X月X日X时X分
        /// <summary>
        /// The begin time is written relative to now: 今天 or 昨天 with hours and minutes, month-day if
        /// it falls in the current month, otherwise the full date. The end time is written relative
        /// to the begin time: hours only on the same day, month-day in the same month, otherwise
        /// full. The yesterday test runs before the same-month test, so a day at the end of last
        /// month still shows 昨天.
        /// </summary>
        public static string Date2String(DateTime BeginTime, DateTime EndTime, string And)
        {
            StringBuilder sbTime = new StringBuilder();
            DateTime Today = DateTime.Now;
            if (BeginTime.ToString("yyyy-MM-dd").Equals(Today.ToString("yyyy-MM-dd")))
            {
                sbTime.Append("今天 " + BeginTime.ToString("HH:mm"));
            }
            else if (BeginTime.ToString("yyyy-MM-dd").Equals(Today.AddDays(-1).ToString("yyyy-MM-dd")))
            {
                sbTime.Append("昨天 " + BeginTime.ToString("HH:mm"));
            }
            else if (BeginTime.ToString("yyyy-MM").Equals(Today.ToString("yyyy-MM")))
            {
                sbTime.Append(BeginTime.ToString("MM-dd HH:mm"));
            }
            else
            {
                sbTime.Append(BeginTime.ToString("yyyy-MM-dd HH:mm"));
            }

            sbTime.Append(And);

            if (BeginTime.ToString("yyyy-MM-dd").Equals(EndTime.ToString("yyyy-MM-dd")))
            {
                sbTime.Append(EndTime.ToString("HH:mm"));
            }
            else if (BeginTime.ToString("yyyy-MM").Equals(EndTime.ToString("yyyy-MM")))
            {
                sbTime.Append(EndTime.ToString("MM-dd HH:mm"));
            }
            else
            {
                sbTime.Append(EndTime.ToString("yyyy-MM-dd HH:mm"));
            }
            return sbTime.ToString();
        }
        #endregion

        /// <summary>
        /// 解决字符串like查询中存在'%'等特殊字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string EscapeLikeStr(string str)
        {
            // Wraps %, _ and [ in brackets, which T-SQL LIKE reads as literals, so "50%_a" becomes
            // "50[%][_]a". Single quotes are not changed.
            if (!String.IsNullOrEmpty(str))
            {
                str = System.Text.RegularExpressions.Regex.Replace(str, @"([%_\[])", "[$1]");
            }
            return str;
        }

        /// <summary>
        /// 获得16进制格式的Guid的ID
        /// </summary>
        public static string GuidTo16String()
        {
            // Multiplies (byte + 1) over the 16 GUID bytes in a long. In the default unchecked
            // context the product wraps rather than throwing. The current tick count is then
            // subtracted and the result formatted as hex, so a negative value prints as 16 hex
            // digits.
            long i = 1;
            foreach (byte b in Guid.NewGuid().ToByteArray())
                i *= ((int)b + 1);
            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }

        /// <summary>
        /// 获得32进制格式的Guid的ID
        /// </summary>
        public static string GuidTo32String()
        {
            // Format "N" gives 32 hex digits without hyphens.
            return System.Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 保留小数点后四位
        /// </summary>
        /// <param name="decValue"></param>
        /// <returns></returns>
        public static string KeepFourDec(decimal decValue)
        {
            string strValue = "";
            // The custom format rounds to four places and then trailing zeros are trimmed, so 2.5m
            // gives "2.5000" then "2.5", and 3m gives "3".
            strValue = string.Format("{0:0.0000}", decValue);
            if (strValue.Contains(".") && strValue.EndsWith("0"))
            {
                strValue = RemoveZero(strValue);
            }

            return strValue;
        }

        /// <summary>
        /// 去除后面的0
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static string RemoveZero(string result)
        {
            // Only acts when the text has a point and ends in 0. TrimEnd removes every trailing
            // zero at once and a bare trailing point is dropped, so "3.000" becomes "3". The
            // recursive call then finds no point and stops, and "100" is left unchanged.
            if (result.Contains(".") && result.EndsWith("0"))
            {
                result = result.TrimEnd('0');
                if (result.EndsWith("."))
                {
                    result = result.TrimEnd('.');
                }
                result = RemoveZero(result);
            }

            return result;
        }
    }
}
