/*
 * Reads and edits rows that came in through data-import batches: actual-charge detail rows,
 * pre-payment detail rows, and lists of houses and imported deposits. Each public method takes an
 * optional SqlConnection. When it is null, the DataSource overload without a connection runs;
 * otherwise the same call runs on the given connection. Filters and edit values arrive as one
 * delimited string that ConditionToDict turns into a key/value dictionary, which the callers read
 * by fixed keys. Stored procedures handle the import-batch query, the edits and the deletes, each
 * passing SystemUsers.UserID, while the house and deposit lists are assembled as SQL text with
 * row-number paging.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using BelleRia.Base;
using System.Collections.Generic;
using System.Text;

namespace BelleRia.Ado
{
    /// <summary>
    /// The class has no fields, so each call builds its own parameters and result tables and
    /// nothing carries over between calls.
    /// </summary>
    public class SystemDataClear
    {

        #region 查询
        /// <summary>
        /// Paged query of import batches for one charge type through a stored procedure. The
        /// condition string must be non-empty and hold the keys DataFlag, BatchName, HouseID,
        /// HouseName and OperUserID. An empty string makes ConditionToDict return null, and a
        /// missing key makes the dictionary indexer throw.
        /// </summary>
        public DataTable GetImportData(int chargeType, string condition, int pageSize, int curPage, out int total, SqlConnection conn)
        {
            // total is only overwritten when the procedure's result has the expected shape, so any
            // other result leaves it at 0.
            total = 0;

            //把条件拆分成字典
            Dictionary<string, string> dictCondition = ConditionToDict(condition);
            int dataFlag = PublicFuction.CNullToInt(dictCondition["DataFlag"]);


            //参数
            ParameterList inParameter = new ParameterList();
            inParameter.addParameter("@ChargeType", SqlDbType.Int, 4, chargeType);
            // BatchName is trimmed before it is sent, but HouseName further down is passed exactly
            // as given.
            inParameter.addParameter("@BatchName", SqlDbType.VarChar, 500, PublicFuction.CNullToStr(dictCondition["BatchName"]).Trim());
            inParameter.addParameter("@DataFlag", SqlDbType.Int, 4, dataFlag);
            inParameter.addParameter("@HouseID", SqlDbType.BigInt, 8, PublicFuction.CNullToInt64(dictCondition["HouseID"]));
            inParameter.addParameter("@HouseName", SqlDbType.VarChar, 400, PublicFuction.CNullToStr(dictCondition["HouseName"]));
            inParameter.addParameter("@OperUserID", SqlDbType.BigInt, 8, PublicFuction.CNullToInt64(dictCondition["OperUserID"]));
            // The user ID comes from the static SystemUsers state rather than from a method
            // argument.
            inParameter.addParameter("@UserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            inParameter.addParameter("@PageSize", SqlDbType.Int, 4, pageSize);
            inParameter.addParameter("@CurPage", SqlDbType.Int, 4, curPage);

            DataSet data = new DataSet();
            DataTable dt = new DataTable();
            ReturnCode result;
            if (conn == null)
            {
                result = DataSource.RunProc("System_DataClear_GetImportData", inParameter, data);
            }
            else
            {
                result = DataSource.RunProc(conn, "System_DataClear_GetImportData", inParameter, data);
            }
            // The procedure is expected to return the page rows first and a one-cell count second.
            // With any other table count, the caller gets an empty table and a total of 0.
            if (data != null && data.Tables.Count == 2)
            {
                dt = data.Tables[0];
                // This reads the first cell of the count table's first row, so that table must
                // contain at least one row.
                total = PublicFuction.CNullToInt(data.Tables[1].Rows[0][0]);
            }
            return dt;


        }

        /// <summary>
        /// Unpaged overload with the same keys and parameters, except that PageSize and CurPage are
        /// fixed at 0. The procedure fills a single DataTable directly, so no total is read back.
        /// </summary>
        public DataTable GetImportData(int chargeType, string condition,  SqlConnection conn)
        {
            //把条件拆分成字典
            Dictionary<string, string> dictCondition = ConditionToDict(condition);
            int dataFlag = PublicFuction.CNullToInt(dictCondition["DataFlag"]);
            //参数
            ParameterList inParameter = new ParameterList();
            inParameter.addParameter("@ChargeType", SqlDbType.Int, 4, chargeType);
            inParameter.addParameter("@BatchName", SqlDbType.VarChar, 500, PublicFuction.CNullToStr(dictCondition["BatchName"]).Trim());
            inParameter.addParameter("@DataFlag", SqlDbType.Int, 4, dataFlag);
            inParameter.addParameter("@HouseID", SqlDbType.BigInt, 8, PublicFuction.CNullToInt64(dictCondition["HouseID"]));
            inParameter.addParameter("@HouseName", SqlDbType.VarChar, 400, PublicFuction.CNullToStr(dictCondition["HouseName"]));
            inParameter.addParameter("@OperUserID", SqlDbType.BigInt, 8, PublicFuction.CNullToInt64(dictCondition["OperUserID"]));
            inParameter.addParameter("@UserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            inParameter.addParameter("@PageSize", SqlDbType.Int, 4, 0);
            inParameter.addParameter("@CurPage", SqlDbType.Int, 4, 0);
            DataTable dt = new DataTable();
            ReturnCode result;
            if (conn == null)
            {
                result = DataSource.RunProc("System_DataClear_GetImportData", inParameter, dt);
            }
            else
            {
                result = DataSource.RunProc(conn, "System_DataClear_GetImportData", inParameter, dt);
            }
            return dt;
        }


        /// <summary>
        /// Loads one actual-charge detail row by its ID together with its import batch. Only
        /// batches with IsCanceled = 0 match, so an unknown ID or a row from a canceled batch gives
        /// an empty table. The left joins keep the row when the house, customer, item or standard
        /// lookups find nothing, leaving those name columns null.
        /// </summary>
        public DataTable GetChargeInfo(long chargeDetailId, SqlConnection conn)
        {

            //查询实收记录
            string cmdText = @"SELECT a.ID,b.ID as ChargeDetailID,a.BatchName,b.HouseID,h1.HouseName,b.CustomerID,c1.CustomerName,
                            b.ChargeItemID,c.ChargeItemName,b.ChargeID,d.ChargeName,
                            b.ChargeSum,b.Discount,b.PaidChargeSum,
                            CONVERT(VARCHAR(10),b.CalcStartDate,120) AS CalcStartDate,
                            CONVERT(VARCHAR(10),b.CalcEndDate,120) AS CalcEndDate,
                            CONVERT(VARCHAR(10),b.PaidDate,120) AS PaidDate
                            FROM System_DataImportBatch a WITH(NOLOCK)
                            INNER JOIN Wygl_Charge_CustomerChargeDetail b WITH(NOLOCK) ON a.ID = b.ImportBatchID
                            LEFT JOIN dbo.CRM_HouseInfo h1 WITH(NOLOCK) ON h1.ID = b.HouseID
                            LEFT JOIN dbo.Wygl_Tenement_CustomerInfo c1 WITH(NOLOCK) ON c1.ID = b.CustomerID
                            LEFT JOIN dbo.Wygl_Charge_ChargeItem c WITH(NOLOCK) ON c.ID = b.ChargeItemID
                            LEFT JOIN dbo.Wygl_Charge_ChargeStandard d WITH(NOLOCK) ON d.ID = b.ChargeID
                            WHERE a.IsCanceled = 0
                            AND b.ID = @ChargeDetailId";

            ParameterList arParameter = new ParameterList();
            // The detail ID is bound as a parameter, so the SQL text itself stays fixed.
            arParameter.addParameter("@ChargeDetailId", SqlDbType.BigInt, 8, chargeDetailId);

            DataTable dt = new DataTable();
            if (conn == null)
            {
                DataSource.Query(cmdText, arParameter, dt);
            }
            else
            {
                DataSource.Query(conn, cmdText, arParameter, dt);
            }
            return dt;

        }

        /// <summary>
        /// Same lookup for a pre-payment detail row, returning the before, occurred and after
        /// balances. The subject name is matched by SubjectCode instead of by ID, and OperatorDate
        /// is cut to ten characters by CONVERT style 120.
        /// </summary>
        public DataTable GetPreChargeInfo(long preChargeDetailId, SqlConnection conn)
        {
            //查询预收记录
            string cmdText = @"SELECT a.ID,b.ID as PreChargeDetailID,a.BatchName,b.HouseID,h1.HouseName,b.CustomerID,c1.CustomerName,
                            b.ChargeItemID,c.ChargeItemName,b.BeforeBalance, b.OccurBalance,b.AfterBalance,b.BillNum,
                            CONVERT(VARCHAR(10),b.OperatorDate,120) AS OperatorDate,
                            d.SubjectName
                            FROM System_DataImportBatch a WITH(NOLOCK) 
                            INNER JOIN Wygl_Charge_PrePaymentDetail b WITH(NOLOCK) ON a.ID = b.ImportBatchID
                            LEFT JOIN dbo.CRM_HouseInfo h1 WITH(NOLOCK) ON h1.ID = b.HouseID
                            LEFT JOIN dbo.Wygl_Tenement_CustomerInfo c1 WITH(NOLOCK) ON c1.ID = b.CustomerID
                            LEFT JOIN dbo.Wygl_Charge_ChargeItem c WITH(NOLOCK) ON c.ID = b.ChargeItemID
                            LEFT JOIN Wygl_Charge_SysSubject d WITH(NOLOCK) ON d.SubjectCode = b.SubjectCode
                            WHERE a.IsCanceled = 0
                            AND b.ID = @PreChargeDetailId";

            ParameterList arParameter = new ParameterList();
            arParameter.addParameter("@PreChargeDetailId", SqlDbType.BigInt, 8, preChargeDetailId);

            DataTable dt = new DataTable();
            if (conn == null)
            {
                DataSource.Query(cmdText, arParameter, dt);
            }
            else
            {
                DataSource.Query(conn, cmdText, arParameter, dt);
            }
            return dt;


        }

        #endregion

        #region 修改导入的实收记录
        /// <summary>
        /// Updates the amounts of one actual-charge detail through a stored procedure. items uses
        /// the same format as a condition string and must hold ChargeSum, Discount and
        /// PaidChargeSum. For example, "ChargeSum∝100§Discount∝5§PaidChargeSum∝95" yields three
        /// entries, each converted with CNullToDec.
        /// </summary>
        public ReturnCode ModifyChargeInfo(long chargeDetailId, string items, SqlConnection conn)
        {

            Dictionary<string, string> dictCondition = ConditionToDict(items);
            ParameterList inParameter = new ParameterList();
            inParameter.addParameter("@ChargeDetailId", SqlDbType.BigInt, 8, chargeDetailId);
            inParameter.addParameter("@ChargeSum", SqlDbType.Decimal, 20, PublicFuction.CNullToDec(dictCondition["ChargeSum"]));
            inParameter.addParameter("@Discount", SqlDbType.Decimal, 20, PublicFuction.CNullToDec(dictCondition["Discount"]));
            inParameter.addParameter("@PaidChargeSum", SqlDbType.Decimal, 20, PublicFuction.CNullToDec(dictCondition["PaidChargeSum"]));
            inParameter.addParameter("@UserID", SqlDbType.BigInt, 8, SystemUsers.UserID);

            DataTable dt = new DataTable();

            // This starting instance is replaced by whichever RunProc branch executes.
            ReturnCode result = new ReturnCode();
            if (conn == null)
            {
                result = DataSource.RunProc("System_DataClear_ModifyCharge", inParameter, dt);
            }
            else
            {
                result = DataSource.RunProc(conn, "System_DataClear_ModifyCharge", inParameter, dt);
            }
            // A negative Code marks failure. The procedure's message is then expected in the first
            // cell of its first row and replaces Summary; with no rows, the Summary from RunProc
            // stays as it was.
            if (result.Code < 0)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    result.Summary = PublicFuction.CNullToStr(dt.Rows[0][0]);
                }
            }
            return result;

        }


        /// <summary>
        /// Updates one pre-payment detail's occurred balance and operator date. items must hold
        /// OccurBalance and OperatorDate, and the date travels as a ten-character string.
        /// </summary>
        public ReturnCode ModifyPreChargeInfo(long preChargeDetailId, string items, SqlConnection conn)
        {

            Dictionary<string, string> dictCondition = ConditionToDict(items);
            ParameterList inParameter = new ParameterList();
            inParameter.addParameter("@PreChargeDetailId", SqlDbType.BigInt, 8, preChargeDetailId);
            inParameter.addParameter("@OccurBalance", SqlDbType.Decimal, 20, PublicFuction.CNullToDec(dictCondition["OccurBalance"]));
            inParameter.addParameter("@OperatorDate", SqlDbType.VarChar, 10, PublicFuction.CNullToStr(dictCondition["OperatorDate"]));
            inParameter.addParameter("@UserID", SqlDbType.BigInt, 8, SystemUsers.UserID);

            DataTable dt = new DataTable();

            ReturnCode result = new ReturnCode();
            if (conn == null)
            {
                result = DataSource.RunProc("System_DataClear_ModifyPreCharge", inParameter, dt);
            }
            else
            {
                result = DataSource.RunProc(conn, "System_DataClear_ModifyPreCharge", inParameter, dt);
            }
            // Same failure handling as the charge edit: the first cell of the returned table
            // becomes Summary only when Code is negative and a row exists.
            if (result.Code < 0)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    result.Summary = PublicFuction.CNullToStr(dt.Rows[0][0]);
                }
            }
            return result;

        }


        #endregion

        #region 删除导入的实收记录
        /// <summary>
        /// Forwards the single ID as its decimal text to the string overload, so one code path
        /// handles both single and multiple deletes.
        /// </summary>
        public ReturnCode DeleteCharge(long chargeDetailId, SqlConnection conn)
        {
            return DeleteCharge(chargeDetailId.ToString(), conn);
        }

        /// <summary>
        /// The whole ID string goes to the procedure unchanged as one VarChar parameter. Splitting
        /// it into separate IDs is left to the procedure.
        /// </summary>
        public ReturnCode DeleteCharge(string chargeDetailIds, SqlConnection conn)
        {

            ParameterList inParameter = new ParameterList();
            inParameter.addParameter("@ChargeDetailIds", SqlDbType.VarChar, 0, chargeDetailIds);
            inParameter.addParameter("@UserID", SqlDbType.BigInt, 8, SystemUsers.UserID);

            DataTable dt = new DataTable();
            ReturnCode result = new ReturnCode();
            if (conn == null)
            {
                result = DataSource.RunProc("System_DataClear_DeleteCharge", inParameter, dt);
            }
            else
            {
                result = DataSource.RunProc(conn, "System_DataClear_DeleteCharge", inParameter, dt);
            }
            if (result.Code < 0)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    result.Summary = PublicFuction.CNullToStr(dt.Rows[0][0]);
                }
            }
            return result;

        }

        /// <summary>
        /// Deletes imported pre-payment details through a stored procedure, passing the ID string
        /// unchanged and copying the first returned cell into Summary on a negative Code.
        /// </summary>
        public ReturnCode DeletePreCharge(string preChargeDetailIds, SqlConnection conn)
        {

            ParameterList inParameter = new ParameterList();
            inParameter.addParameter("@PreChargeDetailIds", SqlDbType.VarChar, 0, preChargeDetailIds);
            inParameter.addParameter("@UserID", SqlDbType.BigInt, 8, SystemUsers.UserID);

            DataTable dt = new DataTable();

            ReturnCode result = new ReturnCode();
            if (conn == null)
            {
                result = DataSource.RunProc("System_DataClear_DeletePreCharge", inParameter, dt);
            }
            else
            {
                result = DataSource.RunProc(conn, "System_DataClear_DeletePreCharge", inParameter, dt);
            }
            if (result.Code < 0)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    result.Summary = PublicFuction.CNullToStr(dt.Rows[0][0]);
                }
            }
            return result;

        }

        #region 通用

        /// <summary>
        /// Splits a condition string on '§' into entries, then splits each entry on '∝' into a key
        /// and a value. For example, "HouseID∝12§HouseName∝A§" gives HouseID → "12" and HouseName →
        /// "A", and the empty piece after the trailing '§' is skipped. Null or empty input returns
        /// null rather than an empty dictionary.
        /// </summary>
        protected Dictionary<string, string> ConditionToDict(string condition)
        {
            //条件
            Dictionary<string, string> dictCondition = null;
            if (!string.IsNullOrEmpty(condition))
            {
                dictCondition = new Dictionary<string, string>();
                string[] arrCondition = condition.Split(new char[] { '§' });
                for (int i = 0; i < arrCondition.Length; i++)
                {
                    if (!string.IsNullOrEmpty(arrCondition[i]))
                    {
                        // Every non-empty entry must contain '∝', or reading conItem[1] throws
                        // IndexOutOfRangeException. Any text after a second '∝' is dropped.
                        string[] conItem = arrCondition[i].Split(new char[] { '∝' });
                        // Assigning through the indexer means a repeated key keeps its last value
                        // instead of throwing.
                        dictCondition[conItem[0]] = conItem[1];

                    }
                }
            }
            return dictCondition;
        }

        #endregion

        #endregion

        #region 核减，已导入的数据


        #region 查询

        /// <summary>
        /// Lists houses one page at a time. Houses with ResKind 1, 2, 3, 4, 10 or 11 are left out,
        /// as are deleted ones. Each house is joined to the owner from a sale with TenementStatus=1
        /// and to the renter from a rent record with IsCeased=1. The rows go into a temp table
        /// first, so one batch can return both the requested page and the full count.
        /// </summary>
        public DataTable GetHouseInfo(string condition, int pageSize, int curPage, out int total, SqlConnection conn)
        {
            //定义返回的楼房信息
            total = 0;

            //把条件拆分成字典
            Dictionary<string, string> dictCondition = ConditionToDict(condition);

            long HouseID = PublicFuction.CNullToInt64(dictCondition["HouseID"]);//得到选择的房屋ID
            string HouseName = PublicFuction.CNullToStr(dictCondition["HouseName"]);//得到选择的房屋名称


            //查询楼房房屋信息
            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendLine("");
            
            // rowindex is numbered by house ID, not by OrderStr, so pages follow ID order. A house
            // that matches several sale or rent rows appears once per match and takes up several
            // row numbers.
            cmdText.AppendLine(" select ROW_NUMBER() over(order by a.id) as rowindex,a.ID,a.HouseName,c.ID CustomerID,c.CustomerName,e.ID RentCustomerID,e.CustomerName RentCustomerName,a.OrderStr ");
            cmdText.AppendLine(" into #tempHouse ");
            cmdText.AppendLine(" from CRM_HouseInfo a WITH(NOLOCK)");
            cmdText.AppendLine(" left join Wygl_Tenement_Sales b WITH(NOLOCK) on a.ID=b.HouseID and b.TenementStatus=1 ");
            cmdText.AppendLine(" left join Wygl_Tenement_CustomerInfo c WITH(NOLOCK) on b.CustomerID = c.ID ");
            cmdText.AppendLine(" left join Wygl_Tenement_RentMaster d WITH(NOLOCK) on a.ID=d.HouseID and d.IsCeased=1 ");
            cmdText.AppendLine(" left join Wygl_Tenement_CustomerInfo e WITH(NOLOCK) on d.RentCustomerID = e.ID ");
            if (HouseID != 0)
            {
                // HouseID is a long, so the concatenation inserts only digits. The function's rows
                // limit the result to the houses it returns for that ID.
                cmdText.AppendLine("INNER JOIN dbo.F_House_GetChildrenID(" + HouseID + ") dd ON dd.id=a.ID ");  

            }
            cmdText.AppendLine(" where a.ResKind not in(1,2,3,4,10,11) AND ISNULL(a.IsDelete,0)=0 ");
            // The name filter applies only when no HouseID was chosen. Single quotes are doubled
            // so the name stays inside the string literal.
            if (HouseID != 0)
            {
            }
            else
            {
                if (HouseName!="")
                {
                    cmdText.AppendLine(" and a.HouseName like '%" + HouseName.Replace("'", "''") + "%'");
                }
            }
            cmdText.AppendLine(" order by a.OrderStr "); 
            // curPage is zero-based. With pageSize 20, curPage 0 selects rows 1 to 20 and curPage
            // 2 selects rows 41 to 60.
            cmdText.AppendLine(" select * from #tempHouse where rowindex between " + ((pageSize * (curPage))+1) + " and " + (pageSize * (curPage+ 1))+"");
            // Because SELECT INTO returns no rows to the client, the DataSet gets the page as
            // table 0 and the count as table 1.
            cmdText.AppendLine(" select COUNT(1) cnt from #tempHouse ");
            cmdText.AppendLine(" drop table #tempHouse ");



            //返回结果集合
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            //定义参数列表
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            ReturnCode createResult;
            if (conn == null)
            {
                //执行
                createResult = DataSource.Query(cmdText.ToString(), ds);
            }
            else
            {
                //执行
                createResult = DataSource.Query(conn, cmdText.ToString(), parameterList, ds);
            }

            // total and dt are set only when the page has rows, so a page past the end returns an
            // empty table and a total of 0 even when houses exist.
            if (ds.Tables[0].Rows.Count > 0 && ds != null)
            {
                total = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);
                dt = ds.Tables[0];
            }



            //返回楼房信息
            return dt;


        }

        /// <summary>
        /// Lists imported deposit records one page at a time. Only deposit detail rows with
        /// IsImportData = 1 count. Since that test is on the left-joined table, houses without such
        /// a deposit drop out. Unlike the house list, ResKind 1 is allowed here.
        /// </summary>
        public DataTable GetDepositInfo(string condition, int pageSize, int curPage, out int total, SqlConnection conn)
        {
            total = 0;

            //把条件拆分成字典
            Dictionary<string, string> dictCondition = ConditionToDict(condition);

            long HouseID = PublicFuction.CNullToInt64(dictCondition["HouseID"]);//得到选择的房屋ID
            string HouseName = PublicFuction.CNullToStr(dictCondition["HouseName"]);//得到选择的房屋名称
            string OperateDate = PublicFuction.CNullToStr(dictCondition["OperateDate"]);//操作时间


            //查询押金信息
            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendLine("");
            // Rows are numbered by deposit detail ID, so the page boundaries follow that order
            // rather than OrderStr.
            cmdText.AppendLine(" select ROW_NUMBER() over(order by f.id) as rowindex,f.ID,f.OccurBalance,f.RealDoDate,a.HouseName,e.ID CustomerID,e.CustomerName CustomerName,a.OrderStr");
            cmdText.AppendLine(" into #tempHouse ");
            cmdText.AppendLine(" from CRM_HouseInfo a WITH(NOLOCK) ");
            cmdText.AppendLine(" left join Wygl_Charge_ChargeDepositDetail f WITH(NOLOCK) on f.HouseID=a.ID");
            cmdText.AppendLine(" left join Wygl_Tenement_CustomerInfo e WITH(NOLOCK) on f.CustomerID = e.ID ");
            if (HouseID != 0)
            {
                cmdText.AppendLine("INNER JOIN dbo.F_House_GetChildrenID(" + HouseID + ") dd ON dd.id=a.ID ");

            }
            cmdText.AppendLine(" where a.ResKind not in(2,3,4,10,11) and isnull(f.IsImportData,0)=1");
            if (!string.IsNullOrEmpty(OperateDate))
            {
                // RealDoDate is compared as ten-character style-120 text, so OperateDate must be
                // given in that same year-month-day form to match.
                cmdText.AppendLine(" and convert(varchar(10),f.RealDoDate,120)='" + OperateDate.Replace("'", "''") + "'");
            }
            if (HouseID != 0)
            {
            }
            else
            {
                // As in the house list, the name filter only applies without a HouseID, and quotes
                // are doubled.
                if (HouseName != "")
                {
                    cmdText.AppendLine(" and a.HouseName like '%" + HouseName.Replace("'", "''") +  "%'");
                }
            }
            cmdText.AppendLine(" order by a.OrderStr ");
            // The paging arithmetic is the same as in the house list: rows pageSize*curPage+1
            // through pageSize*(curPage+1).
            cmdText.AppendLine(" select * from #tempHouse where rowindex between " + ((pageSize * (curPage)) + 1) + " and " + (pageSize * (curPage + 1)) + "");
            cmdText.AppendLine(" select COUNT(1) cnt from #tempHouse ");
            cmdText.AppendLine(" drop table #tempHouse ");



            //返回结果集合
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            //定义参数列表
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            ReturnCode createResult;
            if (conn == null)
            {
                //执行
                createResult = DataSource.Query(cmdText.ToString(), ds);
            }
            else
            {
                //执行
                createResult = DataSource.Query(conn, cmdText.ToString(), parameterList, ds);
            }

            // Table 0 holds the page and table 1 the count. An empty page again leaves total at 0
            // and returns an empty table.
            if (ds.Tables[0].Rows.Count > 0 && ds != null)
            {
                total = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);
                dt = ds.Tables[0];
            }

            //返回押金信息
            return dt;


        }


        #endregion

        #endregion
    }
}
