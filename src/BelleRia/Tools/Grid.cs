/*
 * Stores and reads per-user grid column layouts, and builds column totals for a grid. Query merges
 * each menu's default columns from Grid_Columns with the current user's overrides in
 * Grid_UserColumns. The override row ID it returns is what Save later uses to choose between
 * updating that row and inserting a new one. Str2Request parses a JSON request into a condition
 * and a list of field names, and TotalSummary sums those columns of a DataTable into an XML
 * fragment. Every database call goes through DataSource with a ParameterList, and the user comes
 * from SystemUsers.UserID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using BelleRia.Base;
using BelleRia.Ado;


namespace BelleRia.Tools
{
 public   class Grid
    {
         public Grid() { }

         /// <summary>
         /// 查询
         /// </summary>
         /// <param name="MenuID"></param>
         /// <returns></returns>
         public DataTable Query(long MenuID)
         {
             DataTable dt = new DataTable();
             ParameterList source = new ParameterList();
             source.addParameter("@MenuID", SqlDbType.BigInt, 0, MenuID);
             source.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);


             // The left join keeps every column of the menu even when the user has no override.
             // For IsShow and OrderID, the user's value wins when present and the Grid_Columns
             // default is used otherwise. B.ID is null for columns the user never saved, and Save
             // treats those as new rows.
             string sql = " Select A.ID ColumnID,B.ID,A.ColumnEN,A.ColumnCN,\n"
                  + "Case When B.IsShow Is Null Then A.IsShow Else B.IsShow End IsShow, \n"
                  + "Case When B.OrderID Is Null Then A.OrderID Else B.OrderID End OrderID \n"
                  + "From Grid_Columns A\n"
                  + "Left Join Grid_UserColumns B On B.UserID=@UserID And A.ID=B.ColumnID \n"
                  + "Where A.MenuID=@MenuID \n";
             // Sorts on the merged OrderID. Rows whose merged value is null get key 1 and go last,
             // then rows sort by the merged value, then by column ID. Example: merged orders 2,
             // null, 1 come back as 1, 2, null.
             sql += "Order By case when Case When B.OrderID Is Null Then A.OrderID Else B.OrderID End is null then 1 else 0 end , Case When B.OrderID Is Null Then A.OrderID Else B.OrderID End,A.ID \n";
             DataSource.Query(sql, source, dt);

             return dt;

         }

         /// <summary>
         /// 查询（多Grid）
         /// </summary>
         /// <param name="MenuID"></param>
         /// <returns></returns>
         public DataTable Query(long MenuID,string GridID)
         {
             DataTable dt = new DataTable();
             ParameterList source = new ParameterList();
             source.addParameter("@MenuID", SqlDbType.BigInt, 0, MenuID);
             source.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);


             string sql = " Select A.ID ColumnID,B.ID,A.ColumnEN,A.ColumnCN,\n"
                  + "Case When B.IsShow Is Null Then A.IsShow Else B.IsShow End IsShow, \n"
                  + "Case When B.OrderID Is Null Then A.OrderID Else B.OrderID End OrderID \n"
                  + "From Grid_Columns A\n"
                  + "Left Join Grid_UserColumns B On B.UserID=@UserID And A.ID=B.ColumnID \n"
                  + "Where A.MenuID=@MenuID \n";

             // A null or empty GridID adds no filter, so every grid of the menu is returned.
             if (!string.IsNullOrEmpty(GridID))
             {
                 source.addParameter("@GridID", SqlDbType.VarChar, 0, GridID);
                 sql += " And A.GridID=@GridID \n";
             }

             // Unlike the single-grid overload, this sorts by the user's OrderID, then the default
             // OrderID, then ID, rather than by the merged value, and it leaves null placement to
             // the database.
             sql += "Order By B.OrderID,A.OrderID,A.ID \n";
             DataSource.Query(sql, source, dt);

             return dt;

         }


        /// <summary>
        /// 查询中文
        /// </summary>
        /// <param name="MenuID"></param>
        /// <param name="ColumnEN"></param>
        /// <returns></returns>
         public string GetColumnCN(long MenuID, string ColumnEN)
         {
             // Looks up the display caption of one column of a menu. The first matching row wins,
             // and an unknown column yields string.Empty rather than null.
             string sql = "Select A.ColumnCN From Grid_Columns A Where A.MenuID=@MenuID And A.ColumnEN=@ColumnEN ";
             ParameterList pars = new ParameterList();
             pars.addParameter("@MenuID", SqlDbType.VarChar,0, MenuID);
             pars.addParameter("@ColumnEN", SqlDbType.VarChar,0, ColumnEN);
             DataTable dt = new DataTable();
             DataSource.Query(sql, pars, dt);
             if (dt.Rows.Count > 0)
             {
                 return dt.Rows[0][0].ToString();
             }
             else
                 return string.Empty;
         }

         /// <summary>
         /// 保存
         /// </summary>
         /// <param name="SaveString"></param>
         /// <returns></returns>
         public ReturnCode Save(string SaveString)
         {
             ParameterList pars = new ParameterList();
             pars.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

             StringBuilder sql = new StringBuilder();

             // SaveString is a list of entries separated by PublicFunction.ars. Str2HashTable
             // turns each non-empty entry into a table, which is read here by the keys ID,
             // ColumnID, IsShow and OrderID.
             string[] arrStr = SaveString.Split(PublicFunction.ars);
             for (int i = 0, n = arrStr.Length; i < n; i++)
             {
                 // Empty entries are skipped but still advance i, so parameter suffixes can have
                 // gaps. The suffixes only need to be unique within this one batch.
                 if (!string.IsNullOrEmpty(arrStr[i]))
                 {
                     Hashtable ht = PublicFunction.Str2HashTable(arrStr[i]);
                     // A positive ID names an existing Grid_UserColumns row (the B.ID returned by
                     // Query), which is updated in place; otherwise a new override row is inserted
                     // for the current user. Example: entry 0 with ID 5 gives an Update ending in
                     // Where ID=@ID0, and entry 1 without an ID gives an Insert using @ColumnID1,
                     // @IsShow1 and @OrderID1.
                     if (PublicFuction.CNullToInt64(ht["ID"]) > 0)
                     {
                         pars.addParameter("@OrderID" + i, SqlDbType.Int, 0, PublicFuction.CNullToInt(ht["OrderID"]));
                         pars.addParameter("@IsShow" + i, SqlDbType.Int, 0, PublicFuction.CNullToInt(ht["IsShow"]));
                         pars.addParameter("@ID" + i, SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(ht["ID"]));
                         sql.Append("Update Grid_UserColumns Set OrderID=@OrderID" + i + ",IsShow=@IsShow" + i + " Where ID=@ID" + i + " \n");
                     }
                     else
                     {
                         pars.addParameter("@ColumnID" + i, SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(ht["ColumnID"]));
                         pars.addParameter("@IsShow" + i, SqlDbType.Int, 0, PublicFuction.CNullToInt(ht["IsShow"]));
                         pars.addParameter("@OrderID" + i, SqlDbType.Int, 0, PublicFuction.CNullToInt(ht["OrderID"]));
                         // Every insert shares the single @UserID parameter added before the loop.
                         sql.Append("Insert Into Grid_UserColumns(UserID,ColumnID,IsShow,OrderID) \n"
                             + "Values(@UserID,@ColumnID" + i + ",@IsShow" + i + ",@OrderID" + i + ") \n");
                     }
                 }
             }

             ReturnCode rc = new ReturnCode();
             // All statements run as one batch in a single Execute call. When nothing was built,
             // no database call is made and Code 0 is returned.
             if (sql.Length > 0)
                 rc = DataSource.Execute(sql.ToString(), pars);
             else
                 rc.Code = 0;
             return rc;
         }

        /// <summary>
        /// 合计值
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="ts"></param>
        /// <returns></returns>
         public String TotalSummary(DataTable dt, TotalSummary ts)
         {
             StringBuilder sb = new StringBuilder();
             // Produces one element per requested field, named after the field exactly as given,
             // with the total inside CDATA and a newline on each side. Example: field Amount over
             // rows holding 1.5 and 2 gives an Amount element whose CDATA holds 3.5.
             sb.Append("<TotalSummary>");
             // FieldNames must be non-null. Str2Request always assigns a list, and an empty list
             // yields only the outer TotalSummary element.
             for (int i = 0, n = ts.FieldNames.Count; i < n; i++)
             {
                 sb.AppendFormat("<{0}><![CDATA[\n{1}\n]]></{0}>", ts.FieldNames[i].Name, GetSummary(dt, ts.FieldNames[i].Name));
             }
             sb.Append("</TotalSummary>");
             return sb.ToString();
         }

        /// <summary>
        /// 合计指定列的值
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="Name"></param>
        /// <returns></returns>
         private String GetSummary(DataTable dt, string Name)
         {
             // A missing column does not throw; this message text becomes that field's value in
             // the output in place of a number.
             if (!dt.Columns.Contains(Name))
             {
                 return string.Format("表格中不存在名称为{0}列", Name);
             }
            
             // Each cell passes through CNullToDec before it is added, and the sum is rendered by
             // decimal.ToString under the current culture.
             decimal Summary=0;
             for (int i = 0, n = dt.Rows.Count; i < n; i++)
             {
                 Summary += PublicFuction.CNullToDec(dt.Rows[i][Name]);
             }
                          
             return Summary.ToString();
         }

         /// <summary>
         /// 扩展至Request
         /// </summary>
         /// <param name="str"></param>
         /// <returns></returns>
         public GridRequest Str2Request(string str)
         {
             GridRequest gr = new GridRequest();
             // Null or empty input gives an empty condition and an empty, non-null field list, so
             // TotalSummary can run on the result directly.
             if (string.IsNullOrEmpty(str))
             {
                 gr.Condition = string.Empty;
                 gr.TotalSummary = new TotalSummary();
                 gr.TotalSummary.FieldNames = new List<TotalSummaryFieldNames>();
                 return gr;
             }
             // CRLF pairs are removed before parsing, and the remaining text must be a JSON object
             // or JObject.Parse throws.
             Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(str.Replace("\r\n", ""));
             // Without a Condition property, the whole input string is used as the condition.
             gr.Condition = obj.SelectToken("Condition") == null ? str : obj.SelectToken("Condition").ToString();
             
             // The TotalSummary property is read as a comma-separated string of column names.
             // Example: {"Condition":"x","TotalSummary":"Amount,,Qty"} gives Condition x and the
             // fields Amount and Qty.
             string fields = obj.SelectToken("TotalSummary") ==null? string.Empty : obj.SelectToken("TotalSummary").ToString();
              gr.TotalSummary=Str2TotalSummary(fields) ;
             
             return gr;
         }

        /// <summary>
         /// 扩展至TotalSummary
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
         private TotalSummary Str2TotalSummary(string str)
         {
             TotalSummary ts = new TotalSummary();
             ts.FieldNames = new List<TotalSummaryFieldNames>();
             // Null or empty text gives a TotalSummary with an empty, non-null list.
             if (string.IsNullOrEmpty(str)) return ts;

             // Empty pieces from doubled or trailing commas are dropped. Pieces are not trimmed,
             // so a space after a comma stays part of the name.
             string[] fields = str.Split(',');
             for (int i = 0, n = fields.Length; i < n; i++)
             {
                 if (!string.IsNullOrEmpty(fields[i]))
                 {
                     TotalSummaryFieldNames fieldNameClass = new TotalSummaryFieldNames();
                     fieldNameClass.Name = fields[i];
                     ts.FieldNames.Add(fieldNameClass);
                 }
             }
             return ts;
         }
    }
}
