/*
 * Static helpers for an ASP.NET application that turn DataTable, DataRow, Hashtable and entity
 * data into JSON or JavaScript object-literal text, build T-SQL INSERT and UPDATE text or
 * parameter lists from Hashtables, and reshape strings for HTML, JavaScript and URLs. Many
 * serializers share one value pipeline: DR2String formats a cell, shortening DateTime values by
 * their time part; Str2Html turns line breaks into <br>; and Str2JS escapes backslashes and double
 * quotes for a double-quoted literal. HashTable2Str and Str2HashTable convert Hashtables to and
 * from a key∝value§ text form, and the shared ars character marks raw SQL expressions for
 * HashTable2UpdateSql. Members that write to the response or read the client address need
 * HttpContext.Current; the rest cover date wording, Excel import, MD5 hashing, AES encryption and
 * a plain GET request.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Newtonsoft.Json;

namespace BelleRia.Base
{
    public class PublicFunction
    {
        /// <summary>
        /// Separator character that HashTable2UpdateSql looks for after the marker "Exp". A value
        /// such as "Expζ[Hits]+1" is written into the SET list as the raw text [Hits]+1 instead of
        /// a quoted literal. Because the field is public, static and writable, changing it changes
        /// the marker for every caller.
        /// </summary>
        public static char ars = 'ζ';

        /// <summary>
        /// Escapes text through chained replacements whose order matters. &amp; is replaced first
        /// so that the entities added later are not escaped again, and "\r\n" is handled before
        /// "\n" so a Windows line break yields one &lt;br&gt;, not two. The last two steps double
        /// backslashes and turn "//" into "\/\/". Example: "a&lt;b\r\nc" becomes
        /// "a&amp;lt;b&lt;br&gt;c". A null Str throws NullReferenceException.
        /// </summary>
        public static string ToHtml(string Str)
        {
            Str = Str.Replace("&", "&amp;");
            Str = Str.Replace("<", "&lt;");
            Str = Str.Replace("\r\n", "<br>");
            Str = Str.Replace("\n", "<br>");
            Str = Str.Replace("\"", "&quot;");
            Str = Str.Replace("\\", "\\\\");
            Str = Str.Replace("//", "\\/\\/");

            return Str;
        }

        /// <summary>
        /// Turns the three &lt;br&gt; spellings back into "\r\n" and decodes four entities.
        /// &amp;quot; and all other entities stay as they are, so ToHtml followed by DeHtml does
        /// not give back every input.
        /// </summary>
        public static string DeHtml(string Str)
        {
            Str = Str.Replace("<br/>", "\r\n");
            Str = Str.Replace("<br>", "\r\n");
            Str = Str.Replace("<br\\>", "\r\n");
            Str = Str.Replace("&amp;", "&");
            Str = Str.Replace("&lt;", "<");
            Str = Str.Replace("&gt;", ">");
            Str = Str.Replace("&nbsp;", " ");

            return Str;
        }

        /// <summary>
        /// Escapes only &lt;, &gt; and the double quote. &amp; is left alone, so an existing entity
        /// such as &amp;amp; passes through unchanged.
        /// </summary>
        public static string Str2Alt(string str)
        {
            str = str.Replace("<", "&lt;");
            str = str.Replace(">", "&gt;");
            str = str.Replace("\"", "&quot;");
            return str;
        }

        /// <summary>
        /// Returns "" for null or DBNull. Otherwise it flattens stored editor text to plain text by
        /// deleting the listed inline style declarations, HTML-escaped tag pairs and &lt;br&gt;
        /// forms, and then any leftover &amp;lt; and &amp;gt;.
        /// </summary>
        public static string GetNoDelHtml(object objValue)
        {
            if (objValue == null || Convert.IsDBNull(objValue)) return "";

            string strValue = Convert.ToString(objValue);
            strValue = strValue.Replace("margin-left:30px;", "");
            strValue = strValue.Replace("text-align:center;", "");
            strValue = strValue.Replace("text-align:left;", "");
            strValue = strValue.Replace("text-align:right;", "");
            strValue = strValue.Replace("text-decoration:underline;", "");
            strValue = strValue.Replace(" style=\"\"", "");
            strValue = strValue.Replace("&lt;p&gt;", "");
            strValue = strValue.Replace("&lt;/p&gt;", "");
            strValue = strValue.Replace("&lt;span&gt;", "");
            strValue = strValue.Replace("&lt;/span&gt;", "");
            strValue = strValue.Replace("&lt;strong&gt;", "");
            strValue = strValue.Replace("&lt;/strong&gt;", "");
            strValue = strValue.Replace("&lt;em&gt;", "");
            strValue = strValue.Replace("&lt;/em&gt;", "");
            strValue = strValue.Replace("&lt;ul&gt;", "");
            strValue = strValue.Replace("&lt;/ul&gt;", "");
            strValue = strValue.Replace("&lt;li&gt;", "");
            strValue = strValue.Replace("&lt;/li&gt;", "");
            strValue = strValue.Replace("&lt;ol&gt;", "");
            strValue = strValue.Replace("&lt;/ol&gt;", "");
            strValue = strValue.Replace("&lt;del&gt;", "");
            strValue = strValue.Replace("&lt;/del&gt;", "");

            strValue = strValue.Replace("<br/>", "");
            strValue = strValue.Replace("<br>", "");
            strValue = strValue.Replace("<br\\>", "");
            strValue = strValue.Replace("&lt;", "");
            strValue = strValue.Replace("&gt;", "");
            // Must run before the "&amp;" removal on the next line. Otherwise "&amp;nbsp;" would
            // first lose its "&amp;" and leave the literal text "nbsp;" in the output.
            strValue = strValue.Replace("&amp;nbsp;", " ");
            strValue = strValue.Replace("&amp;", "");
            strValue = strValue.Replace("&nbsp;", " ");
            return strValue;
        }

        /// <summary>
        /// Writes a &lt;script&gt; block straight into the current response, so it works only while
        /// HttpContext.Current is set. Single quotes, all CR and LF characters and backslashes are
        /// stripped from Str first, which keeps the script on one line; script that contains any of
        /// those characters is altered.
        /// </summary>
        public static void StrToScript(string Str)
        {
            HttpContext current = HttpContext.Current;
            current.Response.Write("<script>" +
                                   Str.Replace("'", "").Replace("\r\n", "").Replace("\r", "").Replace("\n", "").Replace("\\", "") +
                                   "</script>");
        }

        /// <summary>
        /// Emits a script that sets window.location once the page's load event fires. Url is placed
        /// between double quotes exactly as given.
        /// </summary>
        public static void UrlGoTo(string Url)
        {
            HttpContext current = HttpContext.Current;
            current.Response.Write("<script>window.onload=function(e){window.location=\"" + Url +
                                   "\";};</script>");
        }

        public static Hashtable Str2HashTable(string Str)
        {
            var ht = new Hashtable();
            if (string.IsNullOrEmpty(Str)) return ht;

            string[] hStrArr = Str.Split('§');
            for (int i = 0; i < hStrArr.Length; i++)
            {
                string hItem = hStrArr[i];
                //------------------SQL参数拆分-----------------------
                string[] kvp = hItem.Split('∝');
                // Items that do not split into exactly two parts, such as a value containing ∝,
                // are dropped silently, and so are items with an empty key.
                if ((kvp.Length == 2) && !(kvp[0] == ""))
                {
                    // The skip compares the key before spaces are removed, so " @IsHistoryArchive"
                    // with a leading space is kept.
                    if (kvp[0] == "@IsHistoryArchive") continue; //高级搜索去掉IsArchive参数（可以搜索历史或存档的数据）

                    // Spaces are removed from keys before they are stored. A repeated key
                    // overwrites the earlier value, because stored values are strings and are
                    // therefore never null.
                    if (ht[kvp[0].Replace(" ", "")] != null)
                        ht[kvp[0].Replace(" ", "")] = kvp[1];
                    else
                    {
                        ht.Add(kvp[0].Replace(" ", ""), kvp[1]);
                    }
                }
            }
            return ht;
        }

        /// <summary>
        /// Follows the same rules as Str2HashTable for a query-string shape such as "a=1&amp;b=2",
        /// but without the archive-key skip. No URL decoding is done, and a pair whose value
        /// contains '=' splits into three parts and is dropped.
        /// </summary>
        public static Hashtable Str3HashTable(string Str)
        {
            var ht = new Hashtable();
            if (string.IsNullOrEmpty(Str)) return ht;

            string[] hs = Str.Split('&');
            foreach (string v in hs)
            {
                string[] kvp = v.Split('=');
                if ((kvp.Length == 2) && !(kvp[0] == ""))
                {
                    if (ht[kvp[0].Replace(" ", "")] != null)
                        ht[kvp[0].Replace(" ", "")] = kvp[1];
                    else
                    {
                        ht.Add(kvp[0].Replace(" ", ""), kvp[1]);
                    }
                }
            }
            return ht;
        }

        /// <summary>
        /// Writes each entry as key∝value§, including a trailing § that Str2HashTable ignores.
        /// Entries come out in Hashtable enumeration order, which is not insertion order, and a
        /// null value is written as empty text by the string concatenation.
        /// </summary>
        public static string HashTable2Str(Hashtable ht)
        {
            StringBuilder sb = new StringBuilder();
            IDictionaryEnumerator _enum = ht.GetEnumerator();
            while (_enum.MoveNext())
            {
                sb.Append(_enum.Key + "∝" + _enum.Value + "§");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null or empty input returns string.Empty. "\n\r" and "\r\n" are replaced before the
        /// single characters, so each two-character break becomes one &lt;br&gt;: "a\r\nb" gives
        /// "a&lt;br&gt;b".
        /// </summary>
        public static string Str2Html(string Str)
        {
            if (string.IsNullOrEmpty(Str)) return string.Empty;
            Str = Str.Replace("\n\r", "<br>");
            Str = Str.Replace("\r\n", "<br>");
            Str = Str.Replace("\n", "<br>");
            Str = Str.Replace("\r", "<br>");
            return Str;
        }

        /// <summary>
        /// Prepares text for a double-quoted JavaScript string. Line breaks become &lt;br&gt;
        /// first, then backslashes are doubled, then quotes are escaped. Doubling backslashes
        /// before escaping quotes keeps the added \" from being doubled again, so He said "hi"
        /// becomes He said \"hi\".
        /// </summary>
        public static string Str2JS(string Str)
        {
            if (string.IsNullOrEmpty(Str)) return string.Empty;

            // Matches the two-character text of a backslash followed by r, not a carriage return,
            // and runs before backslashes are doubled.
            Str = Str.Replace("\\r", "<br>");
            Str = Str.Replace("\r\n", "<br>");
            Str = Str.Replace("\n", "<br>");
            Str = Str.Replace("\r", "<br>");
            Str = Str.Replace("\\", "\\\\");
            Str = Str.Replace("\"", "\\\"");
            return Str;
        }

        /// <summary>
        /// When Str, read as a date by PublicFuction.CNullToDate, has a time of 00:00:00, the value
        /// is reformatted as yyyy-MM-dd. Otherwise Str is returned unchanged.
        /// </summary>
        public static string Str2Date(string Str)
        {
            if (PublicFuction.CNullToDate(Str, "HH:mm:ss").Equals("00:00:00"))
                return PublicFuction.CNullToDate(Str, "yyyy-MM-dd");
            return Str;
        }

        /// <summary>
        /// Serializes one row as an object wrapped in parentheses, "({...})". Every value is a
        /// quoted string built from the cell's raw ToString, so dates keep their default text
        /// instead of DR2String's shortening. The parentheses make the result a JavaScript
        /// expression rather than text that a strict JSON parser accepts.
        /// </summary>
        public static string Data2Json(DataRow dr)
        {
            var sb = new StringBuilder();
            sb.Append("({");
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                sb.Append(i == 0 ? "" : ",");
                sb.Append("\"" + dr.Table.Columns[i].ColumnName + "\":\"" +
                          Str2JS(Str2Html(dr[i].ToString())) + "\"");
            }
            sb.Append("})");
            return sb.ToString();
        }

        /// <summary>
        /// Fills a template by replacing each {ColumnName} with that cell's ToString, one column at
        /// a time. Placeholders for names not in the table remain as they are. A cell value that
        /// itself contains a later column's placeholder is replaced as well.
        /// </summary>
        public static string DR2Report(DataRow dr, string str)
        {
            for (int i = 0, j = dr.Table.Columns.Count; i < j; i++)
            {
                string name = dr.Table.Columns[i].ColumnName;
                str = str.Replace("{" + name + "}", dr[i].ToString());
            }
            return str;
        }

        /// <summary>
        /// Returns null, not an empty table, for a null or empty array. All rows are taken to share
        /// the schema of drs[0].
        /// </summary>
        public static DataTable DR2DataTable(DataRow[] drs)
        {
            if (drs == null || drs.Length == 0)
                return null;
            // Clone copies the schema and constraints but no rows. Each ItemArray then adds a new
            // row holding copies of the values.
            DataTable dt = drs[0].Table.Clone();
            for (int i = 0, j = drs.Length; i < j; i++)
            {
                dt.Rows.Add(drs[i].ItemArray);
            }
            return dt;
        }

        /// <summary>
        /// Like Data2Json(DataRow), but without the wrapping parentheses and with each value
        /// formatted by DR2String, so DateTime columns are shortened.
        /// </summary>
        public static string DR2Json(DataRow dr)
        {
            var sb = new StringBuilder();
            sb.Append("{");
            for (int i = 0, j = dr.Table.Columns.Count; i < j; i++)
            {
                sb.Append(i == 0 ? "" : ",");
                sb.Append("\"" + dr.Table.Columns[i].ColumnName + "\":\"" +
                          Str2JS(Str2Html(DR2String(dr, i))) + "\"");
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Formats DateTime columns by how much of the time part is set. A midnight value, or one
        /// whose yyyy-MM-dd text from CNullToDate is empty, gives yyyy-MM-dd; zero seconds give
        /// yyyy-MM-dd HH:mm; anything else gives yyyy-MM-dd HH:mm:ss. So 14:30:00 drops the seconds
        /// and 14:30:15 keeps them. Other column types use ToString.
        /// </summary>
        public static string DR2String(DataRow dr, int i)
        {
            if (dr.Table.Columns[i].DataType.Name.Equals("DateTime"))
            {
                if (PublicFuction.CNullToDate(dr[i], "HH:mm:ss").Equals("00:00:00") || PublicFuction.CNullToDate(dr[i], "yyyy-MM-dd").Equals(string.Empty))
                    return PublicFuction.CNullToDate(dr[i], "yyyy-MM-dd");
                else if (PublicFuction.CNullToDate(dr[i], "ss").Equals("00"))
                    return PublicFuction.CNullToDate(dr[i], "yyyy-MM-dd HH:mm");
                else
                    return PublicFuction.CNullToDate(dr[i], "yyyy-MM-dd HH:mm:ss");
            }
            else
                return dr[i].ToString();
        }

        /// <summary>
        /// Applies the same rules, looked up by column name. When the column is absent, the
        /// DateTime test is skipped and the final indexer throws ArgumentException.
        /// </summary>
        public static string DR2String(DataRow dr, string ColumnName)
        {
            if (dr.Table.Columns.Contains(ColumnName) && dr.Table.Columns[ColumnName].DataType.Name.Equals("DateTime"))
            {
                if (PublicFuction.CNullToDate(dr[ColumnName], "HH:mm:ss").Equals("00:00:00") || PublicFuction.CNullToDate(dr[ColumnName], "yyyy-MM-dd").Equals(string.Empty))
                    return PublicFuction.CNullToDate(dr[ColumnName], "yyyy-MM-dd");
                else if (PublicFuction.CNullToDate(dr[ColumnName], "ss").Equals("00"))
                    return PublicFuction.CNullToDate(dr[ColumnName], "yyyy-MM-dd HH:mm");
                else
                    return PublicFuction.CNullToDate(dr[ColumnName], "yyyy-MM-dd HH:mm:ss");
            }
            else
                return dr[ColumnName].ToString();
        }

        /// <summary>
        /// Builds an array of JavaScript object literals with unquoted keys. Each object starts
        /// with ObteLix_Json_Index holding the row position, and rows are joined by ",\n". After
        /// Str2Html only double quotes are escaped, so backslashes pass through unchanged, unlike
        /// in Data2Json(DataTable).
        /// </summary>
        public static string Data2JsonOld(DataTable dt)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                sb.Append(i == 0 ? string.Empty : ",\n");
                sb.Append("{");
                sb.Append("ObteLix_Json_Index:" + i);
                for (int j = 0; j < dr.Table.Columns.Count; j++)
                {
                    sb.Append(",");
                    sb.Append(dr.Table.Columns[j].ColumnName + ":\"" +
                              Str2Html(DR2String(dr, j)).Replace("\"", "\\\"") + "\"");
                }
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// 路径规范化设置
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string FormatFilePath(string path)
        {
            // Normalizes to forward slashes, then strips up to two leading slashes and adds one
            // trailing slash: "\a\b" becomes "a/b/". Each test requires a length over 1, so "/"
            // and single-character paths are returned as they are.
            path = FormatFileURL(path);
            //去除前面的路径
            path = path.Length > 1 && path.Substring(0, 1).Equals("/") ? path.Substring(1, path.Length - 1) : path;
            path = path.Length > 1 && path.Substring(0, 1).Equals("/") ? path.Substring(1, path.Length - 1) : path;
            path = path.Length > 1 && !path.Substring(path.Length - 1, 1).Equals("/") ? string.Format("{0}{1}", path, @"/") : path;
            path = path.Length > 1 && !path.Substring(path.Length - 1, 1).Equals("/") ? string.Format("{0}{1}", path, @"/") : path;
            return path;
        }

        /// <summary>
        /// 文件URL习惯转换为NT文件系统法
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string FormatFileURL(string url)
        {
            // Only swaps backslashes for forward slashes; a null url throws
            // NullReferenceException.
            return url.Replace(@"\", "/");
        }

        /// <summary>
        /// The main row serializer. It produces a JSON array with quoted keys; ObteLix_Json_Index
        /// holds the zero-based row number as a bare number, and every column value is a quoted
        /// string built by DR2String, Str2Html and Str2JS. An empty table gives "[]".
        /// </summary>
        public static string Data2Json(DataTable dt)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                sb.Append(i == 0 ? string.Empty : ",\n");
                sb.Append("{");
                sb.Append("\"ObteLix_Json_Index\":" + i);
                for (int j = 0; j < dr.Table.Columns.Count; j++)
                {
                    sb.Append(",");
                    sb.Append("\"" + dr.Table.Columns[j].ColumnName + "\":\"" +
                              Str2JS(Str2Html(DR2String(dr, j))) + "\"");
                }
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Omits the index key and writes Int32 and Int64 columns without quotes, so those arrive
        /// as numbers. Other types, including decimals, stay quoted strings. Example row:
        /// {"ID":5,"Name":"Ann"}.
        /// </summary>
        public static string Data2JsonNoIndex(DataTable dt)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                sb.Append(i == 0 ? string.Empty : ",\n");
                sb.Append("{");
                for (int j = 0; j < dr.Table.Columns.Count; j++)
                {
                    sb.Append(j == 0 ? "" : ",");
                    if (dr.Table.Columns[j].DataType.Name.ToUpper().Equals("INT32") || dr.Table.Columns[j].DataType.Name.ToUpper().Equals("INT64"))
                    {
                        sb.Append("\"" + dr.Table.Columns[j].ColumnName + "\":" +
                                  Str2JS(Str2Html(DR2String(dr, j))));
                    }
                    else
                    {
                        sb.Append("\"" + dr.Table.Columns[j].ColumnName + "\":\"" +
                                  Str2JS(Str2Html(DR2String(dr, j))) + "\"");
                    }
                }
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// 获取JSON，以数组形式返回
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="MaxCount"></param>
        /// <returns></returns>
        public static ArrayList Data2JsonNoIndexToArr(DataTable dt, int MaxCount)
        {
            // Splits the Data2JsonNoIndex format into arrays of at most MaxCount rows. index
            // counts the rows in the open chunk, and when it reaches MaxCount-1 that chunk is
            // closed and a new one is started. With MaxCount 2 and five rows the result is
            // [r0,r1], [r2,r3], [r4]. When the row count is a multiple of MaxCount, the count
            // check closes the last chunk and no empty array is added. An empty table gives an
            // empty list.
            var strList = new ArrayList();
            int index = 0;
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sb.Append(index == 0 ? string.Empty : ",\n");
                sb.Append("{");
                DataRow dr = dt.Rows[i];
                for (int j = 0; j < dr.Table.Columns.Count; j++)
                {
                    sb.Append(j == 0 ? "" : ",");
                    if (dr.Table.Columns[j].DataType.Name.ToUpper().Equals("INT32") || dr.Table.Columns[j].DataType.Name.ToUpper().Equals("INT64"))
                    {
                        sb.Append("\"" + dr.Table.Columns[j].ColumnName + "\":" +
                                  Str2JS(Str2Html(DR2String(dr, j))));
                    }
                    else
                    {
                        sb.Append("\"" + dr.Table.Columns[j].ColumnName + "\":\"" +
                                  Str2JS(Str2Html(DR2String(dr, j))) + "\"");
                    }
                }
                sb.Append("}");
                // With a MaxCount of 0 or less this test never matches, since index is never
                // negative. All rows then go into one array, which is closed at the last row.
                if (index == (MaxCount - 1))
                {
                    sb.Append("]");
                    strList.Add(sb.ToString());

                    sb = new StringBuilder();
                    sb.Append("[");
                    index = 0;
                    continue;
                }
                else if (i == (dt.Rows.Count - 1))
                {
                    sb.Append("]");
                    strList.Add(sb.ToString());
                }
                else
                    index++;
            }
            return strList;
        }

        /// <summary>
        /// Older-style literal: keys are unquoted, the position sits under the key Index, rows are
        /// joined by a bare comma, and only double quotes are escaped after Str2Html.
        /// </summary>
        public static string Data2JsonNew(DataTable dt)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                sb.Append(i == 0 ? string.Empty : ",");
                sb.Append("{");
                sb.Append("Index:" + i);
                for (int j = 0; j < dr.Table.Columns.Count; j++)
                {
                    sb.Append(",");
                    sb.Append(dr.Table.Columns[j].ColumnName + ":\"" +
                              Str2Html(DR2String(dr, j)).Replace("\"", "\\\"") + "\"");
                }
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Takes a row array. Column keys are quoted and values go through Str2JS, but the Index
        /// key stays unquoted; Index is the position within drs, not within the source table.
        /// </summary>
        public static string Data2JsonNew(DataRow[] drs)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < drs.Length; i++)
            {
                DataRow dr = drs[i];
                sb.Append(i == 0 ? string.Empty : ",");
                sb.Append("{");
                sb.Append("Index:" + i);
                for (int j = 0; j < dr.Table.Columns.Count; j++)
                {
                    sb.Append(",");
                    sb.Append("\"" + dr.Table.Columns[j].ColumnName + "\":\"" +
                              Str2JS(Str2Html(DR2String(dr, j))) + "\"");
                }
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Like Data2Json(DataRow), but Str2Date runs last on the escaped text, so a value that
        /// reads as a midnight date/time is cut to yyyy-MM-dd.
        /// </summary>
        public static string Data3Json(DataRow dr)
        {
            var sb = new StringBuilder();
            sb.Append("({");
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                sb.Append(i == 0 ? "" : ",");
                sb.Append("\"" + dr.Table.Columns[i].ColumnName + "\":\"" +
                          Str2Date(Str2JS(Str2Html(dr[i].ToString()))) + "\"");
            }
            sb.Append("})");
            return sb.ToString();
        }

        /// <summary>
        /// Skips the &lt;br&gt; conversion and quote escaping. Each value is date-trimmed by
        /// Str2Date and then percent-encoded by escape, so quotes and line breaks appear as %22,
        /// %0A and the like, and each value needs unescape to be read back.
        /// </summary>
        public static string Data3JsonEs(DataRow dr)
        {
            var sb = new StringBuilder();
            sb.Append("({");
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                sb.Append(i == 0 ? "" : ",");
                sb.Append("\"" + dr.Table.Columns[i].ColumnName + "\":\"" +
                          escape(Str2Date(dr[i].ToString())) + "\"");
            }
            sb.Append("})");
            return sb.ToString();
        }

        /// <summary>
        /// Gives the same output as Data2Json(DataTable), except that rows are joined by ","
        /// without a newline.
        /// </summary>
        public static string Data3Json(DataTable dt)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                sb.Append(i == 0 ? string.Empty : ",");
                sb.Append("{");
                sb.Append("\"ObteLix_Json_Index\":" + i);
                for (int j = 0; j < dr.Table.Columns.Count; j++)
                {
                    sb.Append(",");
                    sb.Append("\"" + dr.Table.Columns[j].ColumnName + "\":\"" +
                              Str2JS(Str2Html(DR2String(dr, j))) + "\"");
                }
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Serializes only the named columns, in the given order, from their raw ToString, so
        /// DateTime values are not shortened. The index key is unquoted. A name missing from the
        /// table makes the indexer throw ArgumentException.
        /// </summary>
        public static string Data3Json(DataTable dt, string[] Columns)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                sb.Append(i == 0 ? string.Empty : ",");
                sb.Append("{");
                sb.Append("ObteLix_Json_Index:" + i);
                for (int j = 0; j < Columns.Length; j++)
                {
                    sb.Append(",");
                    sb.Append("\"" + Columns[j] + "\":\"" +
                              Str2JS(Str2Html(dr[Columns[j]].ToString())) + "\"");
                }
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Deletes every run from &lt; to the next &gt;, so "&lt;p&gt;Hi&lt;/p&gt;" gives "Hi". A
        /// &lt; with no later &gt; stays, and entities such as &amp;lt; are not decoded.
        /// </summary>
        public static string ParseHTMLTags(string HTMLStr)
        {
            return Regex.Replace(HTMLStr, @"<[^>]*>", string.Empty);
        }

        /// <summary>
        /// Wraps Data2Json(DataTable) as {"cols":[names...],"rows":[...]}, with the column names
        /// listed in table order.
        /// </summary>
        public static string DataTable2Json(DataTable dt)
        {
            var sb = new StringBuilder();
            sb.Append("{");
            sb.Append("\"cols\":[");
            for (int i = 0, j = dt.Columns.Count; i < j; i++)
            {
                if (i > 0)
                    sb.Append(",");
                sb.Append(string.Format("\"{0}\"", dt.Columns[i].ColumnName));
            }
            sb.Append("],");
            sb.Append(string.Format("\"rows\":{0}", Data2Json(dt)));
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Nests child rows under each parent row. SelectStr is a DataTable.Select filter whose {0}
        /// slot is filled from the parent's ColumnName value; for example, "ParentID={0}" with 7
        /// gives "ParentID=7". Matching children are serialized by Data2Json(DataRow[]) under the
        /// unquoted key ItemName, and no match gives an empty array.
        /// </summary>
        public static string Data2Json(DataTable dt, DataTable Item, string ItemName, string SelectStr, string ColumnName)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                sb.Append(i == 0 ? string.Empty : ",\n");
                sb.Append("{");
                sb.Append("ObteLix_Json_Index:" + i);
                for (int j = 0; j < dr.Table.Columns.Count; j++)
                {
                    sb.Append(",");
                    sb.Append("\"" + dr.Table.Columns[j].ColumnName + "\":\"" +
                              Str2JS(Str2Html(DR2String(dr, j))) + "\"");
                }
                // string.Format inserts the value as plain text, so a text key has to be quoted
                // inside SelectStr itself, as in "Code='{0}'".
                DataRow[] childDrs = Item.Select(string.Format(SelectStr, dr[ColumnName].ToString()));
                sb.Append(",");
                sb.Append(ItemName + ":" + Data2Json(childDrs));
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Serializes the half-open range Begin to End-1, clipped to the row count.
        /// ObteLix_Json_Index keeps the absolute row number: Begin 10 and End 20 on a 15-row table
        /// give rows 10 to 14 with indexes 10 to 14.
        /// </summary>
        public static string Data2Json(DataTable dt, int Begin, int End)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = Begin, j = dt.Rows.Count; i < End && i < j; i++)
            {
                DataRow dr = dt.Rows[i];
                // The separator is skipped for the first row written, which is row Begin, so the
                // array never starts with a comma.
                sb.Append(i == 0||i==Begin ? string.Empty : ",\n");
                sb.Append("{");
                sb.Append("\"ObteLix_Json_Index\":" + i);
                for (int k = 0; k < dr.Table.Columns.Count; k++)
                {
                    sb.Append(",");
                    sb.Append("\"" + dr.Table.Columns[k].ColumnName + "\":\"" +
                              Str2JS(Str2Html(DR2String(dr, k))) + "\"");
                }
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Serializes a column subset like Data3Json(dt, Columns), but joins rows by ",\n". Values
        /// use raw ToString, not DR2String.
        /// </summary>
        public static string Data2Json(DataTable dt, string[] Columns)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                sb.Append(i == 0 ? string.Empty : ",\n");
                sb.Append("{");
                sb.Append("ObteLix_Json_Index:" + i);
                for (int j = 0; j < Columns.Length; j++)
                {
                    sb.Append(",");
                    sb.Append("\"" + Columns[j] + "\":\"" +
                              Str2JS(Str2Html(dr[Columns[j]].ToString())) + "\"");
                }
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Serializes a row array such as the result of DataTable.Select. The index is the position
        /// in drs and is written with an unquoted key.
        /// </summary>
        public static string Data2Json(DataRow[] drs)
        {
            var sb = new StringBuilder();
            sb.Append("[");
            for (int i = 0; i < drs.Length; i++)
            {
                DataRow dr = drs[i];
                sb.Append(i == 0 ? string.Empty : ",\n");
                sb.Append("{");
                sb.Append("ObteLix_Json_Index:" + i);
                for (int j = 0; j < dr.Table.Columns.Count; j++)
                {
                    sb.Append(",");
                    sb.Append("\"" + dr.Table.Columns[j].ColumnName + "\":\"" +
                              Str2JS(Str2Html(DR2String(dr, j))) + "\"");
                }
                sb.Append("}");
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Writes each entry as a quoted key and an escaped string value followed by a comma.
        /// _Count with the entry total is then appended, which also follows the last comma. A null
        /// value throws NullReferenceException at ToString.
        /// </summary>
        public static string Data2Json(Hashtable ht)
        {
            var sb = new StringBuilder();
            sb.Append("({");
            IDictionaryEnumerator _enum = ht.GetEnumerator();
            while (_enum.MoveNext())
            {
                sb.Append("\"" + _enum.Key + "\":\"" + Str2JS(Str2Html(_enum.Value.ToString())) + "\",");
            }
            sb.Append("_Count:" + ht.Count);
            sb.Append("})");
            return sb.ToString();
        }

        /// <summary>
        /// Uses Newtonsoft default settings, so null properties are written and the output is not
        /// indented; compare GetDashboardToJson.
        /// </summary>
        public static string Object2Json(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Code is written as a bare number, and Message and Summary get the full Str2Html plus
        /// Str2JS escaping. Type goes through Str2Html only.
        /// </summary>
        public static string Code2Json(ReturnCode code)
        {
            var sb = new StringBuilder();
            sb.Append("({");
            sb.Append("Code:" + code.Code + ",");
            sb.Append("Message:\"" + Str2JS(Str2Html(code.Message)) + "\",");
            sb.Append("Summary:\"" + Str2JS(Str2Html(code.Summary)) + "\",");
            sb.Append("Type:\"" + Str2Html(code.Type) + "\"");
            sb.Append("})");
            return sb.ToString();
        }

        /// <summary>
        /// List转化JSon
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="encodeHTML">是否编码</param>
        /// <returns></returns>
        public static string List2Json<T>(List<T> list, bool encodeHTML)
        {
            // Every element is read with the property list of the first element's runtime type. A
            // null or empty list gives "[]". Each object starts with its index, followed by
            // GetEntityPropertyJson's ",name:value" pairs.
            var sb = new StringBuilder();
            sb.Append("[");
            if (list != null && list.Count > 0)
            {
                Type t = list[0].GetType();
                for (int i = 0; i < list.Count; i++)
                {
                    T entity = list[i];
                    sb.Append(i == 0 ? string.Empty : ",\n");
                    sb.Append("{");
                    sb.Append("ObteLix_Json_Index:" + i);
                    sb.Append(GetEntityPropertyJson(entity, t, encodeHTML));
                    sb.Append("}");
                }
            }
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Shorthand for List2Json with encodeHTML set to true.
        /// </summary>
        public static string List2Json<T>(List<T> list)
        {
            return List2Json(list, true);
        }

        /// <summary>
        /// Shorthand for Entity2Json with encodeHTML set to true.
        /// </summary>
        public static string Entity2Json<T>(T entity)
        {
            return Entity2Json(entity, true);
        }

        /// <summary>
        /// Produces one object in parentheses with ObteLix_Json_Index fixed at 0, matching the
        /// shape of a single List2Json element. A null entity throws NullReferenceException at
        /// GetType.
        /// </summary>
        public static string Entity2Json<T>(T entity, bool encodeHTML)
        {
            var sb = new StringBuilder();
            sb.Append("({");
            Type t = entity.GetType();
            sb.Append("ObteLix_Json_Index:0");
            sb.Append(GetEntityPropertyJson(entity, t, encodeHTML));
            sb.Append("})");
            return sb.ToString();
        }

        /// <summary>
        /// Returns only the property pairs, each with a leading comma, because every caller writes
        /// the index key first. Names are unquoted and every value is a quoted string; a null value
        /// becomes "". With encodeHTML false, only double quotes are escaped. Example for Name A"B
        /// and a null Age: ,Name:"A\"B",Age:"". An indexed property makes GetValue throw, since no
        /// index arguments are passed.
        /// </summary>
        private static StringBuilder GetEntityPropertyJson(object entity, Type t, bool encodeHTML)
        {
            var sb = new StringBuilder();
            PropertyInfo[] ps = t.GetProperties();
            foreach (PropertyInfo p in ps)
            {
                object objValue = p.GetValue(entity, null);
                string propertyName = p.Name;
                sb.Append(",");
                if (objValue != null)
                {
                    sb.Append(propertyName + ":\"" +
                              (encodeHTML ? Str2JS(Str2Html(objValue.ToString())) : objValue.ToString().Replace("\"", "\\\"")) +
                              "\"");
                }
                else
                {
                    sb.Append(propertyName + ":\"\"");
                }
            }
            return sb;
        }

        public static string GetInsertSql(Hashtable ht, string TableName)
        {
            StringBuilder sbSql = new StringBuilder();
            StringBuilder strField = new StringBuilder();
            StringBuilder strValue = new StringBuilder();

            sbSql.Append("Declare @ID bigint,@RID_C bigint ,@RID_M bigint \nInsert Into " + TableName + "\n(");

            IDictionaryEnumerator _enum = ht.GetEnumerator();
            while (_enum.MoveNext())
            {
                strField.Append("[" + PublicFuction.CStrToSqlStr(_enum.Key.ToString()) + "],");
                // An empty-string value becomes SQL NULL; a null value throws at ToString.
                if (!(_enum.Value.ToString().Equals("")))
                {
                    strValue.Append("'" + PublicFuction.CStrToSqlStr(_enum.Value.ToString()) + "',");
                }
                else
                {
                    strValue.Append("NULL,");
                }
            }
            if (!(strField.ToString().Equals("")))
            {
                // Substring drops the trailing comma that the loop left on both lists.
                sbSql.Append(strField.ToString().Substring(0, strField.ToString().Length - 1) + "\n)Values(\n" +
                             strValue.ToString().Substring(0, strValue.ToString().Length - 1) + ")\n");
            }
            sbSql.Append("Select @ID=SCOPE_IDENTITY()\n");
            return sbSql.ToString();
        }

        /// <summary>
        /// Builds the same insert without the declarations and identity capture. A value of
        /// getdate() in any letter case becomes the GetDate() call, and a value starting with @ is
        /// written unquoted as a variable or parameter name. Anything else becomes a quoted
        /// literal.
        /// </summary>
        public static string GetInsertSql1(Hashtable ht, string TableName)
        {
            StringBuilder sbSql = new StringBuilder();
            StringBuilder strField = new StringBuilder();
            StringBuilder strValue = new StringBuilder();

            sbSql.Append("Insert Into " + TableName + "\n(");

            IDictionaryEnumerator _enum = ht.GetEnumerator();
            while (_enum.MoveNext())
            {
                strField.Append("[" + PublicFuction.CStrToSqlStr(_enum.Key.ToString()) + "],");
                if (!(_enum.Value.ToString().Equals("")))
                {
                    switch (_enum.Value.ToString().ToLower())
                    {
                        case "getdate()":
                            strValue.Append("GetDate()" + ",");
                            break;
                        default:
                            if (_enum.Value.ToString().Substring(0, 1).Equals("@"))
                                strValue.Append(PublicFuction.CStrToSqlStr(_enum.Value.ToString()) + ",");
                            else
                                strValue.Append("'" + PublicFuction.CStrToSqlStr(_enum.Value.ToString()) + "',");
                            break;
                    }
                }
                else
                {
                    strValue.Append("NULL,");
                }
            }
            if (!(strField.ToString().Equals("")))
            {
                sbSql.Append(strField.ToString().Substring(0, strField.ToString().Length - 1) + "\n)Values(\n" +
                             strValue.ToString().Substring(0, strValue.ToString().Length - 1) + ")\n");
            }
            return sbSql.ToString();
        }

        /// <summary>
        /// Builds Update ... Set ... Where ID=&lt;ID&gt;. A blank or whitespace-only value becomes
        /// Null and getdate() becomes GetDate(). A value starting with @ is written unquoted,
        /// except a lone @, which is quoted as text.
        /// </summary>
        public static string GetUpdateSql(Hashtable ht, string TableName, long ID)
        {
            StringBuilder UpdateSql = new StringBuilder();
            StringBuilder strValue = new StringBuilder();
            UpdateSql.Append("Update " + TableName + " Set ");
            IDictionaryEnumerator _enum = ht.GetEnumerator();
            while (_enum.MoveNext())
            {
                strValue.Append("\n [" + _enum.Key.ToString() + "]=");
                if (!(_enum.Value.ToString().Trim().Equals("")))
                {
                    switch (_enum.Value.ToString().ToLower())
                    {
                        case "getdate()":
                            strValue.Append("GetDate()" + ",");
                            break;
                        default:
                            if (_enum.Value.ToString().Substring(0, 1).Equals("@") &&
                    !(_enum.Value.ToString().Trim().Equals("@")))
                                strValue.Append(PublicFuction.CStrToSqlStr(_enum.Value.ToString()) + ",");
                            else
                                strValue.Append("'" + PublicFuction.CStrToSqlStr(_enum.Value.ToString()) + "',");
                            break;
                    }
                }
                else
                {
                    strValue.Append("Null,");
                }
            }
            if (!(strValue.ToString().Equals("")))
            {
                UpdateSql.Append(strValue.ToString().Substring(0, strValue.ToString().Length - 1) + " \n Where ID=" + ID +
                                 " \n");
            }
            return UpdateSql.ToString();
        }

        /// <summary>
        /// Returns only the column assignments, one per line and comma-separated, for the caller to
        /// place after SET. A value containing "Exp" followed by ars is written raw as its text
        /// between the first and second ars, so "Expζ[Hits]+1" gives [Hits]=[Hits]+1. Other
        /// non-blank values are quoted with single quotes doubled, and blank values become Null.
        /// </summary>
        public static string HashTable2UpdateSql(Hashtable ht)
        {
            StringBuilder UpdateSql = new StringBuilder();
            StringBuilder strValue = new StringBuilder();
            IDictionaryEnumerator _enum = ht.GetEnumerator();
            while (_enum.MoveNext())
            {
                strValue.Append("\n");
                strValue.Append("[" + _enum.Key.ToString() + "]=");
                string sValue = _enum.Value.ToString();
                if (!(sValue.Trim().Equals(string.Empty)))
                {
                    if (sValue.IndexOf("Exp" + ars) > -1)
                        strValue.Append(sValue.Split(ars)[1] + ",");
                    else
                        strValue.Append("'" + sValue.Replace("'", "''") + "',");
                }
                else
                {
                    strValue.Append("Null,");
                }
            }
            if (!(strValue.ToString().Equals("")))
            {
                UpdateSql.Append(strValue.ToString().Substring(0, strValue.ToString().Length - 1) + " \n");
            }
            return UpdateSql.ToString();
        }

        /// <summary>
        /// Condition is appended after "Where 1=1 ", so it must begin with a connective, as in "And
        /// Status=1"; an empty Condition leaves only 1=1, which matches every row. Values are
        /// quoted with single quotes doubled, and blank values become Null.
        /// </summary>
        public static string GetUpdateSql(Hashtable ht, string TableName, string Condition)
        {
            StringBuilder UpdateSql = new StringBuilder();
            StringBuilder strValue = new StringBuilder();
            UpdateSql.Append("Update " + TableName + " Set ");
            IDictionaryEnumerator _enum = ht.GetEnumerator();
            while (_enum.MoveNext())
            {
                strValue.Append("\n [" + _enum.Key.ToString() + "]=");
                // A continue inside this switch continues the enclosing while loop. After
                // GetDate() is written, the blank and quoting steps below are skipped for that
                // entry.
                switch (_enum.Value.ToString().ToLower())
                {
                    case "getdate()":
                        strValue.Append("GetDate()" + ",");
                        continue;
                }
                if (!(_enum.Value.ToString().Trim().Equals("")))
                {
                    strValue.Append("'" + _enum.Value.ToString().Replace("'", "''") + "',");
                }
                else
                {
                    strValue.Append("Null,");
                }
            }
            if (!(strValue.ToString().Equals("")))
            {
                UpdateSql.Append(strValue.ToString().Substring(0, strValue.ToString().Length - 1) + " \n Where 1=1 " +
                                 Condition + " \n");
            }
            return UpdateSql.ToString();
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="columnName"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public static DataTable TableSort(DataTable dt, string columnName, string sort)
        {
            // Sorts in place with a selection sort. For each position i it finds the smallest
            // (ASC) or largest (DESC) remaining value, compared as decimals through
            // PublicFuction.CNullToDec, and swaps the two rows; this takes O(n²) comparisons and
            // returns the same table. A sort value other than ASC or DESC, in any letter case,
            // leaves temp equal to i, so each swap is with itself and the order does not change.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                int temp = i;
                //以当前行与下面的行进行比较，temp存放相对应的行
                for (int t = i + 1; t < dt.Rows.Count; t++)
                {
                    if (sort.ToUpper() == "ASC")
                    {
                        if (PublicFuction.CNullToDec(dt.Rows[temp][columnName]) > PublicFuction.CNullToDec(dt.Rows[t][columnName]))
                        {
                            temp = t;
                        }
                    }
                    else if (sort.ToUpper() == "DESC")
                    {
                        if (PublicFuction.CNullToDec(dt.Rows[temp][columnName]) < PublicFuction.CNullToDec(dt.Rows[t][columnName]))
                        {
                            temp = t;
                        }
                    }
                }
                //互换
                for (int z = 0; z < dt.Columns.Count; z++)
                {
                    object tempStr = null;
                    tempStr = dt.Rows[i][z];
                    dt.Rows[i][z] = dt.Rows[temp][z];
                    dt.Rows[temp][z] = tempStr;
                }
            }
            return dt;
        }

        /// <summary>
        /// 字符串拆分
        /// abcdedabc,4
        /// abcd§edab§c
        /// </summary>
        /// <param name="StringToSplit"></param>
        /// <param name="Length"></param>
        /// <returns></returns>
        public static string SplitStringByLength(string StringToSplit, int Length)
        {
            // Lengths under 2 return the input unchanged. With 2 or more, every character fits in
            // a piece, so each recursive call removes at least one character and the recursion
            // ends.
            if (Length < 2)
                return StringToSplit;

            /* 构建中文判断正则 */
            var r = new Regex("[一-龥]+", RegexOptions.Compiled);

            // 将字符串转化为字符数组
            char[] chars = StringToSplit.ToCharArray();

            // 实例化StringBuilder,用来存储截取的字符
            var stb = new StringBuilder();

            //记录所截取的字符数
            int count = 0;

            //记录余下的字符
            string leftString = "";

            //循环读取字符流,并区分字符类型
            for (int i = 0; i < chars.Length; i++)
            {
                //判断是否为中文,如果为中文长度为2,否则为1
                if (r.IsMatch(chars[i].ToString()))
                    count += 2;
                else
                    count += 1;

                //判断所截取的字符数是否大于该截取的长度,是则退出循环
                if (count <= Length)
                {
                    //添加字符
                    stb.Append(chars[i]);
                }
                else
                {
                    break;
                }
            }

            //获取截取的字符结果
            leftString = stb.ToString();

            //返回结果
            if (StringToSplit != stb.ToString())
            {
                // Recurses on the text after the piece just built and joins the pieces with §.
                // Example with Length 3 on "中文ab": 中 weighs 2 and fits, while adding 文 would make
                // 4, so the first piece is "中". The rest gives "文a" and then "b", for "中§文a§b".
                leftString = SplitStringByLength(StringToSplit.Substring(leftString.Length), Length);
                return stb.Append("§" + leftString).ToString();
            }
            else
                return stb.ToString();
        }


        /// <summary>
        /// Turns a period code into an end-date string. "-7" gives the coming Sunday: DayOfWeek
        /// counts Sunday as 0, so Wednesday (3) adds 4 days and Sunday adds 7. "-30" gives the last
        /// day of the current month. A non-negative number n gives today plus n days. Other
        /// negative numbers give "", and non-numeric text throws FormatException from int.Parse.
        /// </summary>
        public static string SetEndDate(string EndDateType)
        {
            string strEndDate = "";
            if (EndDateType == "-7")
            {
                DateTime dt = DateTime.Now;
                DayOfWeek myDay1 = dt.DayOfWeek;
                int intDay = Convert.ToInt32(myDay1);
                int day1 = 7 - intDay;
                DateTime dt2 = DateTime.Now;
                dt2 = dt2.AddDays(day1);
                dt2 = dt2.Date;
                string strToday1 = dt2.ToString("yyyy-MM-dd");
                strEndDate = strToday1;
            }
            else if (EndDateType == "-30")
            {
                DateTime dt = DateTime.Now;
                // Rebuilding the date from its year and month lands on the first day of the month,
                // so the next two steps (one month on, one day back) reach that month's last day.
                dt = DateTime.Parse(dt.ToString("yyyy-MM") + "-01"); //本月第一天 转换为  yyyy-mm-dd 的格式
                dt = dt.AddMonths(1);
                dt = dt.AddDays(-1);
                string strToday1 = dt.ToString("yyy-MM-dd");
                strEndDate = strToday1;
            }
            else if (int.Parse(EndDateType) >= 0)
            {
                DateTime dt = DateTime.Now;
                dt = dt.AddDays(double.Parse(EndDateType));
                strEndDate = dt.ToString("yyyy-MM-dd");
            }
            return strEndDate;
        }

        /// <summary>
        /// Joins one column's values with commas. The values are neither quoted nor escaped.
        /// </summary>
        public static string Table2Str(DataTable dt, string Colnum)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sb.Append((i == 0 ? string.Empty : ",") + dt.Rows[i][Colnum].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Performs the same comma join over a row array.
        /// </summary>
        public static string DataRow2Str(DataRow[] dr, string Colnum)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < dr.Length; i++)
            {
                sb.Append((i == 0 ? string.Empty : ",") + dr[i][Colnum].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins the rows from Begin up to End-1, clipped to the row count.
        /// </summary>
        public static string Table2Str(DataTable dt, string Colnum, int Begin, int End)
        {
            var sb = new StringBuilder();
            for (int i = Begin; i < End && i < dt.Rows.Count; i++)
            {
                sb.Append((i == 0 ? string.Empty : ",") + dt.Rows[i][Colnum].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Alias of Second2Time.
        /// </summary>
        public static string SecondToMinuteAndSecond(object obj)
        {
            return Second2Time(obj);
        }

        /// <summary>
        /// Breaks a count of seconds into days, hours, minutes and seconds, appending each unit
        /// only when it is nonzero. 90061 seconds is 1 day + 1 hour + 1 minute + 1 second and gives
        /// all four parts, while 3600 gives only the hour part. Zero or a negative count gives an
        /// empty string.
        /// </summary>
        public static string Second2Time(object obj)
        {
            long ss = PublicFuction.CNullToInt64(obj);

            string sTime = string.Empty;
            if (ss >= 24 * 60 * 60)
            {
                // (ss - ss % 86400) / 86400 is the number of whole days; the remainder carries on
                // to the smaller units.
                sTime = (sTime + PublicFuction.CNullToInt64((ss - (ss % 86400)) / 86400) + "天");
                ss %= 86400;
            }
            if (ss >= 60 * 60)
            {
                sTime = (sTime + PublicFuction.CNullToInt64((ss - (ss % 3600)) / 3600) + "小时");
                ss %= 3600;
            }

            if (ss >= 60)
            {
                sTime = (sTime + PublicFuction.CNullToInt64((ss - (ss % 60)) / 60) + "分钟");
                ss %= 60;
            }

            sTime += (ss % 60) > 0 ? (ss % 60) + "秒" : string.Empty;
            return sTime;
        }

        /// <summary>
        /// Reads the time as an HHmm number, so 10:59 is 1059. Values before 1100 get the first
        /// label, 1100 to 1359 the second, 1400 to 1759 the third, and from 1800 the last.
        /// </summary>
        public static string Date2CH(DateTime obj)
        {
            Int64 ss = PublicFuction.CNullToInt64(obj.ToString("HHmm"));

            if (ss < 1100)
            {
                return "早上";
            }
            if (ss < 1400)
            {
                return "中午";
            }
            if (ss < 1800)
            {
                return "下午";
            }
            return "晚上";
        }

        /// <summary>
        /// Maps DayOfWeek to a Monday-first position from 1 to 7 and returns that name from the
        /// list, so Sunday is 7 and gets the last entry.
        /// </summary>
        public static string Date2Week(DateTime Date)
        {
            string str = "星期一,星期二,星期三,星期四,星期五,星期六,星期日";
            string[] s = str.Split(',');
            int Week;
            switch (Date.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    Week = 5;
                    break;
                case DayOfWeek.Monday:
                    Week = 1;
                    break;
                case DayOfWeek.Saturday:
                    Week = 6;
                    break;
                case DayOfWeek.Sunday:
                    Week = 7;
                    break;
                case DayOfWeek.Thursday:
                    Week = 4;
                    break;
                case DayOfWeek.Tuesday:
                    Week = 2;
                    break;
                case DayOfWeek.Wednesday:
                    Week = 3;
                    break;
                default:
                    Week = 1;
                    break;
            }
            return s[Week - 1];
        }

        /// <summary>
        /// Returns the SQL keyword Null for empty or whitespace-only text, and otherwise the text
        /// wrapped in single quotes as given. A null str throws NullReferenceException.
        /// </summary>
        public static string IsNull(string str)
        {
            return str.Trim().Equals(string.Empty) ? "Null" : "'" + str + "'";
        }

        /// <summary>
        /// Returns the ASCII code of a one-character string. ASCIIEncoding encodes a non-ASCII
        /// character as '?', which gives 63. Empty or longer strings return 0.
        /// </summary>
        public static int Str2Asc(string character)
        {
            if (character.Length == 1)
            {
                var asciiEncoding = new ASCIIEncoding();
                int intAsciiCode = asciiEncoding.GetBytes(character)[0];
                return intAsciiCode;
            }
            return 0;
        }

        /// <summary>
        /// Checks the text after the last dot, lowercased, against a fixed extension list. "a.JPG"
        /// passes, "a" has no dot and fails, and "a.jpg?x=1" fails because the query becomes part
        /// of the extension.
        /// </summary>
        public static bool IsImg(string url)
        {
            string[] ext = url.Split('.');
            if (ext.Length < 2)
                return false;

            string[] imgKwStr = "jpg,gif,jpeg,bmp,png".Split(',');
            for (int i = 0, j = imgKwStr.Length; i < j; i++)
            {
                if (imgKwStr[i].Equals(ext[ext.Length - 1].ToLower()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts codes 0 to 255, but ASCIIEncoding decodes bytes above 127 as '?', so only 0 to
        /// 127 come back as their own character. Values outside the range return "".
        /// </summary>
        public static string Asc2Chr(int asciiCode)
        {
            if (asciiCode >= 0 && asciiCode <= 255)
            {
                var asciiEncoding = new ASCIIEncoding();
                byte[] byteArray = new[] { (byte)asciiCode };
                string strCharacter = asciiEncoding.GetString(byteArray);
                return (strCharacter);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns null or empty input as is; otherwise delegates to the JScript global unescape,
        /// the counterpart of escape below.
        /// </summary>
        public static string unescape(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return Microsoft.JScript.GlobalObject.unescape(str);
            }
            return str;
        }

        /// <summary>
        /// Returns null or empty input as is; otherwise delegates to JScript escape, which
        /// Data3JsonEs uses per value.
        /// </summary>
        public static string escape(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return Microsoft.JScript.GlobalObject.escape(str);
            }
            return str;
        }

        /// <summary>
        /// Adds one VarChar parameter of size 0 per entry, with the value first passed through
        /// PublicFuction.CStrToSqlStr. Parameter order follows Hashtable enumeration.
        /// </summary>
        public static ParameterList Hashtable2Pl(Hashtable ht)
        {
            var pList = new ParameterList();
            IDictionaryEnumerator _enum = ht.GetEnumerator();
            while (_enum.MoveNext())
            {
                pList.addParameter(_enum.Key.ToString(), SqlDbType.VarChar, 0,
                                   PublicFuction.CStrToSqlStr(_enum.Value.ToString()));
            }
            return pList;
        }

        /// <summary>
        /// Same as Hashtable2Pl, but with size 360000 and the raw value.
        /// </summary>
        public static ParameterList Hashtable2PlNoTrans(Hashtable ht)
        {
            var pList = new ParameterList();
            IDictionaryEnumerator _enum = ht.GetEnumerator();
            while (_enum.MoveNext())
            {
                pList.addParameter(_enum.Key.ToString(), SqlDbType.VarChar, 360000, _enum.Value.ToString());
            }
            return pList;
        }

        /// <summary>
        /// When the table has an NS_Code column and at least one row, Code is read from the first
        /// column and Summary from the second column of row 0. Otherwise code is left as it was.
        /// The same object is updated through ref and also returned.
        /// </summary>
        public static ReturnCode Data2Code(DataTable dt, ref ReturnCode code)
        {
            if (dt != null && dt.Columns.Contains("NS_Code") && dt.Rows.Count > 0)
            {
                code.Code = PublicFuction.CNullToInt(dt.Rows[0][0]);
                code.Summary = dt.Rows[0][1].ToString();
            }

            return code;
        }

        /// <summary>
        /// 导入Excel数据
        /// </summary>
        /// <param name="FileName">上传文件路径</param>
        /// <returns>DataTable</returns>
        public static DataTable Excel2Data(string FileName)
        {
            // Loads the file through Tools.Excel and rethrows any failure as a plain Exception.
            // Its message adds a hint about the sheet name, followed by the original message.
            try
            {
                var excelTools = new Tools.Excel();
                DataTable dt = excelTools.Load(FileName, string.Empty);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(
                    "读取Excel文件失败！\n1.请确认工作区命名建议使用“Sheet1”；\n2." + ex.Message);
            }
        }

        /// <summary>
        /// Reads the first worksheet with Aspose.Cells. MaxRow and MaxColumn are zero-based
        /// indexes, so adding 1 gives counts, and the final true makes the first row supply the
        /// column names.
        /// </summary>
        public static DataTable Excel2DataS(string FileName)
        {
            try
            {
                var book = new Aspose.Cells.Workbook();

                //打开Excel
                book.Open(FileName);

                Aspose.Cells.Worksheet sheet = book.Worksheets[0];

                DataTable dt = sheet.Cells.ExportDataTable(
                    0, 0, sheet.Cells.MaxRow + 1, sheet.Cells.MaxColumn + 1, true);
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception("读取Excel文件失败！" + ex.Message);
            }
        }

        /// <summary>
        /// Applies the same time-based shortening as DR2String to any value CNullToDate accepts,
        /// rather than to a DataRow cell.
        /// </summary>
        public static string FormatDate(object str)
        {
            if (PublicFuction.CNullToDate(str, "HH:mm:ss").Equals("00:00:00") ||
                  PublicFuction.CNullToDate(str, "yyyy-MM-dd").Equals(string.Empty))
                return PublicFuction.CNullToDate(str, "yyyy-MM-dd");
            else if (PublicFuction.CNullToDate(str, "ss").Equals("00"))
                return PublicFuction.CNullToDate(str, "yyyy-MM-dd HH:mm");
            else
                return PublicFuction.CNullToDate(str, "yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 生成文件MD5
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            // Hashes the whole file into 32 lowercase hex characters, two per byte from the "x2"
            // format. Errors such as a missing file are rethrown with the method name in the
            // message.
            try
            {
                var file = new FileStream(fileName, System.IO.FileMode.Open);
                var md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                var sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }

        /// <summary>
        /// 生成文件MD5
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetMD5HashFromFile(FileStream file)
        {
            // Hashes from the stream's current position to its end and then closes the caller's
            // stream, so the stream cannot be used again afterward.
            try
            {
                var md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                var sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }

        /// <summary>
        /// Cuts text to a display width in which characters above 127 count 2 and others count 1,
        /// ending the cut text with "...". With "abcdefgh" and length 5, the sixth character pushes
        /// the width to 6 when five characters have been counted, so the result is the first 3
        /// characters plus "...", which is "abc...". An uncut string is returned trimmed, although
        /// the counting uses the untrimmed input.
        /// </summary>
        public static string CutStrLen(string str, int length)
        {
            string temp = str.Trim();
            int nLength = 0;
            int nCharLength = 0;

            foreach (char ch in str)
            {
                if (ch > 127)
                {
                    nLength += 2;
                }
                else
                {
                    ++nLength;
                }
                if (nLength > length)
                {
                    // Two more characters than the fit are dropped to make room for the three
                    // dots; Math.Max keeps the length from going negative when the limit is hit
                    // within the first two characters.
                    temp = str.Substring(0, Math.Max(0, nCharLength - 2)) + "...";
                    break;
                }
                ++nCharLength;
            }
            return temp;
        }

        /// <summary>
        /// 转换字符串到URL编码（切记URL最好用以下方法）
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string ToHexString(string s)
        {
            // Percent-encodes each character that NeedToEncode selects, as its UTF-8 bytes in
            // lowercase hex. "a b" gives "a%20b" and 中 gives "%e4%b8%ad". Letters, digits and the
            // listed reserved characters pass through unchanged.
            char[] chars = s.ToCharArray();
            var builder = new StringBuilder();
            for (int i = 0; i < chars.Length; i++)
            {
                bool needToEncode = NeedToEncode(chars[i]);
                if (needToEncode)
                {
                    string encodedString = ToHexString(chars[i]);
                    builder.Append(encodedString);
                }
                else
                {
                    builder.Append(chars[i]);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Fills "(ColumnName)" placeholders with the cell text of every column.
        /// </summary>
        public static string Replace(string str, DataRow dr)
        {
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                str = str.Replace("(" + dr.Table.Columns[i].ColumnName + ")", dr[dr.Table.Columns[i].ColumnName].ToString());
            }
            return str;
        }

        /// <summary>
        /// Fills only the listed columns; a name that is not in the row throws ArgumentException.
        /// </summary>
        public static string Replace(string str, DataRow dr, string[] ColumnNames)
        {
            for (int i = 0; i < ColumnNames.Length; i++)
            {
                str = str.Replace("(" + ColumnNames[i] + ")", dr[ColumnNames[i]].ToString());
            }
            return str;
        }

        /// <summary>
        /// Uses caller-chosen delimiters, so start "[" and end "]" replace "[Name]".
        /// </summary>
        public static string Replace(string str, DataRow dr, string start, string end)
        {
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                str = str.Replace(start + dr.Table.Columns[i].ColumnName + end, dr[dr.Table.Columns[i].ColumnName].ToString());
            }
            return str;
        }

        /// <summary>
        /// Any character above 127 is encoded. Among ASCII characters, letters, digits and those in
        /// reservedChars are kept, and all others, such as space, / and ?, are encoded.
        /// </summary>
        private static bool NeedToEncode(char chr)
        {
            string reservedChars = "$-_.+!*'(),@=&";

            if (chr > 127)
                return true;
            if (char.IsLetterOrDigit(chr) || reservedChars.IndexOf(chr) >= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Writes each UTF-8 byte in lowercase hex after a %. The bytes of a non-ASCII character
        /// are all 0x80 or more, so each gives two digits.
        /// </summary>
        private static string ToHexString(char chr)
        {
            var utf8 = new UTF8Encoding();
            byte[] encodedBytes = utf8.GetBytes(chr.ToString());
            var builder = new StringBuilder();
            for (int i = 0; i < encodedBytes.Length; i++)
            {
                builder.AppendFormat("%{0}", Convert.ToString(encodedBytes[i], 16));
            }
            return builder.ToString();
        }

        /// <summary>
        /// 得到用户ip
        /// </summary>
        /// <returns>返回用户ip</returns>
        public static string GetHostAddress()
        {
            string userIP = HttpContext.Current.Request.UserHostAddress;
            if (string.IsNullOrEmpty(userIP))
            {
                userIP = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }
            if (!string.IsNullOrEmpty(userIP) && IsIP(userIP))
            {
                return userIP;
            }
            return "127.0.0.1";
        }

        /// <summary>
        /// 判断是否是ip地址格式 0.0.0.0
        /// </summary>
        /// <param name="ip">待判断的ip地址</param>
        /// <returns>true or false</returns>
        public static bool IsIP(string ip)
        {
            return Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }

        /// <summary>
        /// Serializes without indentation and leaves out null-valued properties, unlike
        /// Object2Json.
        /// </summary>
        public static string GetDashboardToJson(object chart)
        {
            string jsonStr = JsonConvert.SerializeObject(
                                chart,
                                Newtonsoft.Json.Formatting.None,
                                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }
                            );
            return jsonStr;
        }

        /// <summary>
        /// Clearing XmlResolver keeps LoadXml from fetching external DTDs or entities. Newtonsoft
        /// then maps elements and attributes to JSON, giving attribute names an @ prefix. Malformed
        /// XML throws XmlException.
        /// </summary>
        public static string XML2JSON(string xml)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            string jsonStr = JsonConvert.SerializeXmlNode(doc).ToString();
            return jsonStr;
        }

        /// <summary>
        /// Encrypts with AES using the UTF-8 bytes of key, which must be 16, 24 or 32 bytes or
        /// setting Key throws; ECB mode uses no IV. PKCS7 always adds padding, so 5 input bytes
        /// give one 16-byte block (24 Base64 characters) and 16 input bytes give two blocks.
        /// </summary>
        public static string AppEncrypt(string toEncrypt, string key)
        {
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

            var rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Reverses AppEncrypt under the same key rules. Invalid Base64 throws FormatException, and
        /// a wrong key usually fails the PKCS7 padding check with a CryptographicException.
        /// </summary>
        public static string AppDecrypt(string toDecrypt, string key)
        {
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(key);

            byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);
            var rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;
            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return System.Text.Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// Takes the key from DBAccessPageUrl.GetServerConfig(), which must meet the same length
        /// rule. Both one-argument overloads read it the same way, so they round-trip only while
        /// that value stays the same.
        /// </summary>
        public static string AppEncrypt(string toEncrypt)
        {
            string key = DBAccessPageUrl.GetServerConfig();
            return AppEncrypt(toEncrypt, key);
        }

        public static string AppDecrypt(string toDecrypt)
        {
            string key = DBAccessPageUrl.GetServerConfig();
            return AppDecrypt(toDecrypt, key);
        }

        public static string GetURLProtocol()
        {
            string url = HttpContext.Current.Request.Url.AbsoluteUri;
            return "https://";
        }
        /// <summary>
        /// Decrypts hex-encoded ciphertext with AES under the provider's default CBC mode and PKCS7
        /// padding. The key is the first 32 characters of key, which must encode to 32 UTF-8 bytes
        /// for a 256-bit key, and iv must encode to 16 bytes. A key shorter than 32 characters
        /// throws ArgumentOutOfRangeException. The plaintext is read back as UTF-8 text.
        /// </summary>
        public static string DecryptByAES(string toDecrypt, string key, String iv)
        {

            byte[] toEncryptArray = HexStringToByteArray(toDecrypt);
            byte[] keyArray = Encoding.UTF8.GetBytes(key.Substring(0, 32));
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                aes.Key = keyArray;
                aes.IV = Encoding.UTF8.GetBytes(iv);
                 ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                using (MemoryStream ms = new MemoryStream(toEncryptArray))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cryptoStream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Removes spaces, then reads two hex digits per byte, so "0A FF" gives {0x0A, 0xFF}.
        /// Either letter case is accepted. An odd digit count throws ArgumentOutOfRangeException on
        /// the last pair, and a non-hex character throws FormatException.
        /// </summary>
        public static byte[] HexStringToByteArray(String s)
        {
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = (byte)Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }

        /// <summary>
        /// Reads the key and IV from the AESKey and AESIV appSettings entries. A missing entry is
        /// null, and DecryptByAES then throws at Substring or GetBytes.
        /// </summary>
        public static string AESDecryptWithCBC(string toDecrypt){
            string key = System.Configuration.ConfigurationManager.AppSettings["AESKey"];
            string iv = System.Configuration.ConfigurationManager.AppSettings["AESIV"];
            return DecryptByAES(toDecrypt, key, iv);
        }

        /// <summary> 
        /// 用DataTable的数据生成一个实体类型的集合List/*<T>*/ 
        /// </summary> 
        /// <typeparam name="T">实体类型</typeparam> 
        /// <param name="dt">DataTable</param> 
        /// <returns>实体类型的集合</returns> 
        public static List<T> GetEntityFromDataTable<T>(DataTable dt) where T : new()
        {
            // Maps each row to a T by matching writable property names to column names; columns
            // without a property and properties without a column are ignored. A value whose type
            // differs from the property's is converted with Convert.ChangeType, so an int column
            // can fill a long property. DBNull leaves the property at its default, and a value
            // that cannot be converted throws.
            List<T> entitys = new List<T>();
            Type entityType = typeof(T);
            string name = "";
            foreach (DataRow row in dt.Rows)
            {
                // For a reference type default(T) is null, so a new T is created for each row; for
                // a value type, default(T) is used directly.
                T entity = default(T) != null ? default(T) : new T();
                var properties = entity.GetType().GetProperties();
                foreach (var p in properties)
                {
                    name = p.Name;
                    if (dt.Columns.Contains(name))//如果是表的字段
                    {
                        if (!p.CanWrite)//如果属性没有set方法，跳过
                            continue;
                        object value = row[name];
                        if (p.PropertyType != row[name].GetType() && value != DBNull.Value)//类型不匹配 且不为空
                            value = Convert.ChangeType(value, p.PropertyType);//转换为类型
                        if (value != DBNull.Value)
                            p.SetValue(entity, value, null);//如果有该属性则赋值
                    }
                }
                entitys.Add(entity);
            }
            return entitys;
        }

        /// <summary>
        /// Encrypts with AES in CBC mode and zero padding. The UTF-8 input is filled with zero
        /// bytes up to a multiple of 16, and an input already of that length gets no extra block,
        /// so both 5 bytes and 16 bytes give 16. The key must be 16, 24 or 32 bytes and Iv 16 bytes
        /// in UTF-8. The output is Base64.
        /// </summary>
        public static string Encrypt(string str, string key,string Iv)
        {
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(str);

            var rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.CBC;
            rDel.Padding = PaddingMode.Zeros;
            rDel.IV= System.Text.Encoding.UTF8.GetBytes(Iv);
            ICryptoTransform cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

         /// <summary>
         /// Sends a GET with a 20-second timeout (Timeout is in milliseconds) and returns the body
         /// read as text. Extra headers are added as given; headers that HttpWebRequest sets
         /// through its own properties, such as Content-Type or User-Agent, make Headers.Add throw
         /// ArgumentException. A non-success status makes GetResponse throw WebException.
         /// </summary>
         public static string GetWebRequest(string url, Dictionary<string,string> headers=null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ContentType = "application/json";
            request.Method = "GET";
            request.Timeout = 20000;
            if(headers!=null){
                foreach(var key in  headers.Keys){
                    request.Headers.Add(key, headers[key]);
                }
            }
      
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            StreamReader sr = new StreamReader(response.GetResponseStream());
            string results = sr.ReadToEnd();
            response.Close();
            sr.Close();
            return results;
        }
    }
}
