/*
 * Records and queries spreadsheet import batches in SQL Server. A batch row is created through one
 * stored procedure and its check result through another. Plain SQL then reads
 * System_DataImportBatch and System_DataImportCheck to look up the batch ID, test success, test
 * whether a name or file is already in use, and mark the batch imported. Most operations come in
 * pairs: the overload taking a DB access ID sends the same SQL or procedure to a connection built
 * by DBConnection when that ID converts to a number above 1, and otherwise uses DataSource's
 * default connection. Filter strings are decoded by StringToHashTable, and comma-separated ID
 * lists are reduced to numbers by ToIdList before they go into SQL text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

using BelleRia;
using BelleRia.Base;

namespace BelleRia.Ado
{
    /// <summary>
    /// Instances hold no fields, so a new instance per call and a shared one behave the same.
    /// </summary>
    public class SystemDataImport
    {
        /// <summary>
        /// 批量导入批次信息
        /// </summary>
        /// <param name="batchName">QueryString("BatchName")</param>
        /// <param name="fileName">fileUpload.FileName</param>
        /// <param name="fileSize">fileUpload.FileContent.Length</param>
        /// <param name="fileMD5">fileUpload.FileMD5</param>
        /// <returns></returns>
        public ReturnCode AddFileInfo(string batchName, string fileName, int fileSize, string fileMD5, int importType) 
        {
            // Builds the parameters for System_DataImport_AddInfo. batchName is trimmed, so a null
            // batchName throws NullReferenceException before any database call. fileName and
            // fileMD5 pass through unchanged.
            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());
            parList.addParameter("@ExcelName", SqlDbType.VarChar, 500, fileName);
            parList.addParameter("@FileSize", SqlDbType.Int, 0, fileSize);
            parList.addParameter("@FileMD5", SqlDbType.VarChar, 50, fileMD5);
            parList.addParameter("@ImportType", SqlDbType.Int, 0, importType);
            // The operator ID is taken from SystemUsers.UserID at call time rather than from an
            // argument.
            parList.addParameter("@OperUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            // Returns the procedure's ReturnCode as is; unlike ClearImportBatch, no Summary text
            // is set here.
            return DataSource.RunProc("System_DataImport_AddInfo", parList);
        }

        public ReturnCode AddFileInfo(string batchName, string fileName, int fileSize, string fileMD5, int importType, string DBAccessID)
        {
            // Same parameters as the overload above; only the choice of connection differs.
            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());
            parList.addParameter("@ExcelName", SqlDbType.VarChar, 500, fileName);
            parList.addParameter("@FileSize", SqlDbType.Int, 0, fileSize);
            parList.addParameter("@FileMD5", SqlDbType.VarChar, 50, fileMD5);
            parList.addParameter("@ImportType", SqlDbType.Int, 0, importType);
            parList.addParameter("@OperUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            // This routing rule is shared by every DB-access overload. An ID that converts to 2 or
            // more, e.g. "3", goes to DBConnection(3). "1", "0" or any value CNullToInt turns into
            // 1 or less uses the default connection.
            if (PublicFuction.CNullToInt(DBAccessID) > 1)
            {
                // The connection-taking RunProc overload is given a result table. This one is
                // created fresh and never read afterwards, so any rows the procedure returns are
                // discarded.
                DataTable dt = new DataTable();

                //调用不同库的存储过程

                return DataSource.RunProc(DBConnection(PublicFuction.CNullToInt(DBAccessID)), "System_DataImport_AddInfo", parList, dt);
            }
            else {
                return DataSource.RunProc("System_DataImport_AddInfo", parList);
            }
        }

        /// <summary>
        /// 批量导入审核信息(每个批次批量导入时插入一条要不然会报错)
        /// </summary>
        /// <param name="batchId"></param>
        /// <param name="batchName"></param>
        /// <param name="excelName"></param>
        /// <param name="failCount"></param>
        /// <returns></returns>
        public ReturnCode AddCheckInfo(string batchId, string batchName, string excelName, int failCount)
        {
            // Records the check result for a batch through System_DataImport_UpdateInfo. The
            // string batchId is converted with CNullToInt64 before being bound as BigInt, and
            // batchName is trimmed, so it must not be null.
            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(batchId));
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());
            parList.addParameter("@ExcelName", SqlDbType.VarChar, 500, excelName);
            parList.addParameter("@FailCount", SqlDbType.Int, 0, failCount);
            parList.addParameter("@OperUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            // The ReturnCode is passed through unchanged to the caller.
            return DataSource.RunProc("System_DataImport_UpdateInfo", parList);
        }

        public ReturnCode AddCheckInfo(string batchId, string batchName, string excelName, int failCount,string dBAccessID)
        {
            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(batchId));
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());
            parList.addParameter("@ExcelName", SqlDbType.VarChar, 500, excelName);
            parList.addParameter("@FailCount", SqlDbType.Int, 0, failCount);
            parList.addParameter("@OperUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            // Same routing as AddFileInfo: an access ID above 1 selects the split database, and
            // anything else selects the default one.
            if (PublicFuction.CNullToInt(dBAccessID) > 1)
            {
                // Result rows from the routed call land in this local table and are not returned.
                DataTable dt = new DataTable();

                //调用不同库的存储过程

                return DataSource.RunProc(DBConnection(PublicFuction.CNullToInt(dBAccessID)), "System_DataImport_UpdateInfo", parList,dt);
            }
            else
            {
                return DataSource.RunProc("System_DataImport_UpdateInfo", parList);
            }
        }

        /// <summary>
        /// 获取是否导入成功(返回值为True表示导入成功或者批次不存在,False为未导入成功)
        /// </summary>
        /// <param name="batchName"></param>
        /// <returns></returns>
        public bool IsSuccess(string batchName)
        {
            // Starts false and changes only when a row comes back. It therefore returns false when
            // no non-cancelled batch has this name, as well as when no successful check row
            // exists.
            bool b = false;

            // The WHERE clause already requires IsSuccess = 1, so any returned row means a check
            // record marked successful exists for the non-cancelled batch named @BatchName.
            string strSql = @"SELECT IsSuccess FROM System_DataImportCheck with(nolock) WHERE BatchID = (
	                        SELECT ID FROM System_DataImportBatch with(nolock) WHERE BatchName = @BatchName AND IsCanceled = 0
                        ) AND IsSuccess = 1";
            DataTable dt = new DataTable();

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());

            DataSource.Query(strSql, parList, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The first row's value is converted to text and compared with "1". The result is
                // true only when CNullToStr renders the stored value as exactly "1".
                b = PublicFuction.CNullToStr(dt.Rows[0]["IsSuccess"]).Equals("1") ? true : false;
            }
            return b;
        }


        public bool IsSuccess(string batchName, string dBAccessID)
        {
            // Same query and result rule as IsSuccess(batchName), run on the database chosen by
            // dBAccessID.
            bool b = false;

            string strSql = @"SELECT IsSuccess FROM System_DataImportCheck with(nolock) WHERE BatchID = (
	                        SELECT ID FROM System_DataImportBatch with(nolock) WHERE BatchName = @BatchName AND IsCanceled = 0
                        ) AND IsSuccess = 1";
            DataTable dt = new DataTable();

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());
            if (PublicFuction.CNullToInt(dBAccessID) > 1)
            {

                // Access IDs above 1 query the split database built by DBConnection; either branch
                // fills the same dt.
                DataSource.Query(DBConnection(PublicFuction.CNullToInt(dBAccessID)), strSql, parList, dt);
            }
            else { 
                DataSource.Query(strSql, parList, dt);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                b = PublicFuction.CNullToStr(dt.Rows[0]["IsSuccess"]).Equals("1") ? true : false;
            }
            return b;
        }


        /// <summary>
        /// 批量导入
        /// </summary>
        /// <param name="batchName"></param>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public ReturnCode SetImportBatch(string batchName, string batchId)
        {
            // Two statements run in one batch. First, every check row of the batch is flagged
            // imported with the server's current time. Then the batch row is un-cancelled if it
            // was cancelled, which makes it visible again to the IsCanceled = 0 lookups in this
            // class.
            string strSql = @"UPDATE System_DataImportCheck SET IsImport = 1,LastImportDate = GETDATE() WHERE BatchID = @BatchID;
                           UPDATE System_DataImportBatch SET IsCanceled = 0 WHERE ID = @BatchID AND IsCanceled = 1";

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());
            parList.addParameter("@BatchID", SqlDbType.BigInt, 0, batchId);

            // Returns DataSource.Execute's ReturnCode. If no row has this ID, the UPDATE
            // statements change nothing and raise no error.
            return DataSource.Execute(strSql, parList);
        }

        public ReturnCode SetImportBatch(string batchName, string batchId,string dBAccessID)
        {
            string strSql = @"UPDATE System_DataImportCheck SET IsImport = 1,LastImportDate = GETDATE() WHERE BatchID = @BatchID;
                           UPDATE System_DataImportBatch SET IsCanceled = 0 WHERE ID = @BatchID AND IsCanceled = 1";

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());
            parList.addParameter("@BatchID", SqlDbType.BigInt, 0, batchId);

            // Routed like the other overloads: IDs above 1 run both updates on the split database.
            if (PublicFuction.CNullToInt(dBAccessID) > 1)
            {
                return DataSource.Execute(DBConnection(PublicFuction.CNullToInt(dBAccessID)),strSql, parList);
            }
            else { 
                return DataSource.Execute(strSql, parList);
            }
             
        }

        /// <summary>
        /// 获取批次ID
        /// </summary>
        /// <param name="batchName"></param>
        /// <returns></returns>
        public long GetBatchId(string batchName)
        {
            // 0 is the not-found value, returned when no non-cancelled batch has this name.
            long BatchId = 0;
            // The argument is trimmed before matching, and batches with IsCanceled = 1 are
            // ignored.
            string strSql = "SELECT ID FROM dbo.System_DataImportBatch with(nolock) WHERE BatchName = @BatchName AND IsCanceled = 0";
            DataTable dt = new DataTable();

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());

            DataSource.Query(strSql, parList, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the first row's ID is read, converted with CNullToInt64.
                BatchId = PublicFuction.CNullToInt64(dt.Rows[0]["ID"]);
            }
            return BatchId;
        }

        public long GetBatchId(string batchName,string dBAccessID)
        {
            // Same lookup and 0-for-missing rule, on the database chosen by dBAccessID.
            long BatchId = 0;
            string strSql = "SELECT ID FROM dbo.System_DataImportBatch with(nolock) WHERE BatchName = @BatchName AND IsCanceled = 0";
            DataTable dt = new DataTable();

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());
            
            // An access ID above 1 queries the split database; otherwise the default connection is
            // used.
            if (PublicFuction.CNullToInt(dBAccessID) > 1)
            {
                DataSource.Query(DBConnection(PublicFuction.CNullToInt(dBAccessID)), strSql, parList, dt);
            }
            else
            {
                DataSource.Query(strSql, parList, dt);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                BatchId = PublicFuction.CNullToInt64(dt.Rows[0]["ID"]);
            }
            return BatchId;
        }

        /// <summary>
        /// 根据批次名称判断是否已经存在
        /// </summary>
        /// <param name="batchName"></param>
        /// <returns></returns>
        public bool IsExistsBatch(string batchName)
        {
            // Returns true only when a non-cancelled batch with this name has at least one check
            // row with IsImport = 1, such as one marked by SetImportBatch. A batch that was only
            // added or checked returns false.
            bool b = false;
            // The WHERE test on b.IsImport rejects rows where the LEFT JOIN found no check row, so
            // the join acts as an inner join here. TOP 1 stops at the first match.
            string strSql = @"SELECT top 1 1 
                            FROM System_DataImportBatch a with(nolock) 
                            LEFT JOIN System_DataImportCheck b with(nolock)  ON a.ID = b.BatchID
                            WHERE a.IsCanceled = 0 AND b.IsImport = 1 AND a.BatchName = @BatchName";

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());

            DataTable dt = new DataTable();
            DataSource.Query(strSql,parList,dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                b = true;
            }
            return b;
        }


        /// <summary>
        /// 根据批次名称判断是否已经存在
        /// </summary>
        /// <param name="batchName"></param>
        /// <returns></returns>
        public bool IsExistsBatch(string batchName,string dBAccessID)
        {
            // Same rule as the overload above, on the database chosen by dBAccessID.
            bool b = false;
            string strSql = @"SELECT top 1 1 
                            FROM System_DataImportBatch a with(nolock) 
                            LEFT JOIN System_DataImportCheck b with(nolock)  ON a.ID = b.BatchID
                            WHERE a.IsCanceled = 0 AND b.IsImport = 1 AND a.BatchName = @BatchName";

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());

            DataTable dt = new DataTable();
            if (PublicFuction.CNullToInt(dBAccessID) > 1)
            {
                DataSource.Query(DBConnection(PublicFuction.CNullToInt(dBAccessID)),strSql, parList, dt);
            }
            else {
                DataSource.Query(strSql, parList, dt);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                b = true;
            }
            return b;
        }

        /// <summary>
        /// 获取批次是否已经存在
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public bool IsExistsBatch(long batchId)
        {
            // Checks the ID only, not the import flag. Any non-cancelled batch row with this ID
            // counts, whether or not it was imported.
            bool b = false;
            string strSql = @"SELECT top 1 1 FROM dbo.System_DataImportBatch  with(nolock)  WHERE ID = @BatchId AND IsCanceled = 0";

            ParameterList parList = new ParameterList();
            // Size 8 matches the byte width of a BIGINT.
            parList.addParameter("@BatchId", SqlDbType.BigInt, 8, batchId);
            DataTable dt = new DataTable();
            DataSource.Query(strSql, parList, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                b = true;
            }
            return b;
        }

        /// <summary>
        /// 获取批次是否已经存在
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public bool IsExistsBatch(long batchId,string dBAccessID)
        {
            // Same ID-only check, routed by dBAccessID with the above-1 rule.
            bool b = false;
            string strSql = @"SELECT top 1 1 FROM dbo.System_DataImportBatch  with(nolock)  WHERE ID = @BatchId AND IsCanceled = 0";

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchId", SqlDbType.BigInt, 8, batchId);
            DataTable dt = new DataTable();
            if (PublicFuction.CNullToInt(dBAccessID) > 1)
            {
                DataSource.Query(DBConnection(PublicFuction.CNullToInt(dBAccessID)), strSql, parList, dt);
            }
            else {
                DataSource.Query(strSql, parList, dt);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                b = true;
            }
            return b;
        }

        /// <summary>
        /// 获取批次是否已经存在
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public bool IsExistsBatchData(long batchId)
        {
            // Looks in the charge-detail table rather than the batch tables, so this tells whether
            // rows tagged with the batch ID are present. Whether the batch itself is cancelled is
            // not checked.
            bool b = false;
            string strSql = @"SELECT top 1 1 FROM dbo.Wygl_Charge_CustomerChargeDetail  with(nolock)  WHERE ImportBatchID = @BatchId ";

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchId", SqlDbType.BigInt, 8, batchId);

            DataTable dt = new DataTable();
            DataSource.Query(strSql, parList, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                b = true;
            }
            return b;
        }
        /// <summary>
        /// 获取批次是否已经存在
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public bool IsExistsBatchData(long batchId,string dBAccessID)
        {
            // Same charge-detail check, on the database chosen by dBAccessID.
            bool b = false;
            string strSql = @"SELECT top 1 1 FROM dbo.Wygl_Charge_CustomerChargeDetail  with(nolock)  WHERE ImportBatchID = @BatchId ";

            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchId", SqlDbType.BigInt, 8, batchId);

            DataTable dt = new DataTable();
            if (PublicFuction.CNullToInt(dBAccessID) > 1)
            {
                DataSource.Query(DBConnection(PublicFuction.CNullToInt(dBAccessID)), strSql, parList, dt);
            }
            else {
                DataSource.Query(strSql, parList, dt);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                b = true;
            }
            return b;
        }
        /// <summary>
        /// 判断是否相同批次(0:新的;1:原有)
        /// </summary>
        /// <param name="batchName"></param>
        /// <param name="excelName"></param>
        /// <returns></returns>
        public int IsSameBatch(string batchName, string excelName)
        {
            // Both names lose every '&' before the lookup, e.g. "A&B" becomes "AB", and both are
            // trimmed when bound. A name stored with '&' will therefore not match.
            batchName=batchName.Replace("&", "");
            excelName = excelName.Replace("&", "");
            // Returns 1 when any non-cancelled batch of this name already has a check row for this
            // file name, otherwise 0. The IN subquery allows several batches to share the name.
            int n = 0;
            string strSql = @"SELECT top 1 1 FROM System_DataImportCheck with(nolock)  WHERE BatchID IN(
	                            SELECT ID FROM System_DataImportBatch with(nolock)  WHERE BatchName = @BatchName AND IsCanceled = 0
                            ) AND ExcelName = @ExcelName";
            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());
            parList.addParameter("@ExcelName", SqlDbType.VarChar, 500, excelName.Trim());

            DataTable dt = new DataTable();
            DataSource.Query(strSql, parList, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                n = 1;
            }
            return n;
        }
        /// <summary>
        /// 判断是否相同批次(0:新的;1:原有)
        /// </summary>
        /// <param name="batchName"></param>
        /// <param name="excelName"></param>
        /// <returns></returns>
        public int IsSameBatch(string batchName, string excelName,string dBAccessID)
        {
            // Same '&' stripping and 0/1 rule as the overload above, routed by dBAccessID.
            batchName = batchName.Replace("&", "");
            excelName = excelName.Replace("&", "");
            int n = 0;
            string strSql = @"SELECT top 1 1 FROM System_DataImportCheck  with(nolock)  WHERE BatchID IN(
	                            SELECT ID FROM System_DataImportBatch  with(nolock) WHERE BatchName = @BatchName AND IsCanceled = 0
                            ) AND ExcelName = @ExcelName";
            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, batchName.Trim());
            parList.addParameter("@ExcelName", SqlDbType.VarChar, 500, excelName.Trim());

            DataTable dt = new DataTable();
            if (PublicFuction.CNullToInt(dBAccessID) > 1)
            {
                DataSource.Query(DBConnection(PublicFuction.CNullToInt(dBAccessID)), strSql, parList, dt);
            }
            else {
                DataSource.Query(strSql, parList, dt);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                n = 1;
            }
            return n;
        }
        /// <summary>
        /// 批量清除批次
        /// </summary>
        /// <param name="batchIds">"A,B,..."</param>
        /// <returns></returns>
        public ReturnCode ClearImportBatch(string batchIds)
        {
            // batchIds is passed to the procedure as one comma-separated string, e.g. "12,15".
            // ImportType is fixed at 3, the code the routed overload's summary gives for selected
            // deletion.
            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchIDS", SqlDbType.VarChar, 0, batchIds);
            parList.addParameter("@ImportType", SqlDbType.Int, 0, 3);
            parList.addParameter("@OperUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            DataTable dt = new DataTable();
            // On failure, the procedure's result table supplies the error text.
            ReturnCode rtn = DataSource.RunProc("System_DataImport_ClearBatch", parList, dt);
            string strMsg = string.Empty;
            // A negative Code means failure: the first cell of the first returned row becomes the
            // Summary. If no rows came back, a generic contact-the-administrator message is used
            // instead. Zero or positive Codes get a fixed success message.
            if (rtn.Code < 0)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    strMsg = PublicFuction.CNullToStr(dt.Rows[0][0]);
                }
                else
                {
                    strMsg = "系统错误，请联系管理员！";
                }
                rtn.Summary = strMsg;
            }
            else
            {
                rtn.Summary = "清除批次成功！";
            }
            return rtn;
        }

        /// <summary>
        ///  清除批次，调用不同分库存储过程(3 : 选择删除)
        /// </summary>
        /// <param name="batchIds"></param>
        /// <param name="dBAccessID"></param>
        /// <returns></returns>
        public ReturnCode ClearImportBatch(string batchIds,string dBAccessID)
        {
            ParameterList parList = new ParameterList();
            parList.addParameter("@BatchIDS", SqlDbType.VarChar, 0, batchIds);
            parList.addParameter("@ImportType", SqlDbType.Int, 0, 3);
            parList.addParameter("@OperUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            DataTable dt = new DataTable();
            // Replaced by whichever RunProc call runs below.
            ReturnCode rtn = new ReturnCode();

            // An access ID above 1 runs the clear procedure on the split database.
            if (PublicFuction.CNullToInt(dBAccessID) > 1)
            {
                rtn = DataSource.RunProc(DBConnection(PublicFuction.CNullToInt(dBAccessID)), "System_DataImport_ClearBatch", parList, dt);
            }
            else {
                rtn = DataSource.RunProc("System_DataImport_ClearBatch", parList, dt);
            }
            string strMsg = string.Empty;
            // Same message mapping as the single-database overload.
            if (rtn.Code < 0)
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    strMsg = PublicFuction.CNullToStr(dt.Rows[0][0]);
                }
                else
                {
                    strMsg = "系统错误，请联系管理员！";
                }
                rtn.Summary = strMsg;
            }
            else
            {
                rtn.Summary = "清除批次成功！";
            }
            return rtn;
        }

        /// <summary>
        /// 根据片区ID获取批次信息
        /// </summary>
        /// <param name="precinctIds">"A,B,..."</param>
        /// <returns></returns>
        public DataTable GetBatchByPrecinctId(string precinctIds)
        {
            // The ID list is spliced into the SQL text after ToIdList keeps only numeric parts,
            // e.g. "5, 8,abc" yields IN (5,8). The WHERE on b.IsImport limits results to imported
            // batches, and the join repeats a batch once per matching check row.
            string strSql = @"SELECT a.* FROM System_DataImportBatch a with(nolock) 
                            LEFT JOIN System_DataImportCheck b with(nolock)  ON a.ID = b.BatchID
                            WHERE a.IsCanceled = 0 AND PrecinctID in (" + ToIdList(precinctIds) + ") AND b.IsImport = 1";

            // No parameters are bound, because the IDs are already literal numbers in the text.
            ParameterList parList = new ParameterList();

            DataTable dt = new DataTable();
            DataSource.Query(strSql,parList,dt);
            // Returns the filled table, which is empty when nothing matches. Its columns are those
            // of System_DataImportBatch only.
            return dt;
        }


        public DataTable GetBatchByPrecinctId(string precinctIds,string DBAccessID)
        {
            string strSql = @"SELECT a.* FROM System_DataImportBatch a with(nolock) 
                            LEFT JOIN System_DataImportCheck b with(nolock)  ON a.ID = b.BatchID
                            WHERE a.IsCanceled = 0 AND PrecinctID in (" + ToIdList(precinctIds) + ") AND b.IsImport = 1";

            ParameterList parList = new ParameterList();

            DataTable dt = new DataTable();
            // Same splice and filter; an access ID above 1 sends the query to the split database.
            if (PublicFuction.CNullToInt(DBAccessID) > 1)
            {
                DataSource.Query(DBConnection(PublicFuction.CNullToInt(DBAccessID)), strSql, parList, dt);
            }
            else { 
                DataSource.Query(strSql, parList, dt);
            }
            return dt;
        }

        /// <summary>
        /// 只保留数字ID，空时返回"0"
        /// </summary>
        /// <param name="ids">"A,B,..."</param>
        /// <returns></returns>
        private static string ToIdList(string ids)
        {
            // Splits on commas, trims each part and keeps it only if it parses as a long. Kept
            // parts are re-rendered by long.ToString, so " 007" becomes "7".
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(ids))
            {
                foreach (string s in ids.Split(','))
                {
                    long v;
                    if (long.TryParse(s.Trim(), out v)) list.Add(v.ToString());
                }
            }
            // An empty, null or all-invalid list returns "0", so the IN (...) clause is never
            // empty. SQL Server would reject an empty IN list as a syntax error.
            return list.Count > 0 ? string.Join(",", list.ToArray()) : "0";
        }


        /// <summary>
        /// 查询导入批次的审核信息
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QueryBatch(string Condition)
        {
            // Condition is a '§'-separated list of key=value pairs with URL-encoded values, e.g.
            // "BatchName=Jan%20A§IsCheck=1§DBAccessID=3". Keys that are absent read as null from
            // the Hashtable.
            Hashtable ht = new Hashtable();
            ht = StringToHashTable(Condition, '§', '=', true);

            //db parameter
            ParameterList parList = new ParameterList();
            // Only the two name filters are converted to trimmed text. The other values are passed
            // as the raw decoded strings or null.
            parList.addParameter("@BatchName", SqlDbType.VarChar, 500, PublicFuction.CNullToStr(ht["BatchName"]).Trim());
            parList.addParameter("@ExcelName", SqlDbType.VarChar, 500, PublicFuction.CNullToStr(ht["ExcelName"]).Trim());
            parList.addParameter("@PreinctIds", SqlDbType.VarChar, 500, ht["PreinctIds"]);
            parList.addParameter("@IsCheck", SqlDbType.VarChar, 20, ht["IsCheck"]);
            parList.addParameter("@IsSuccess", SqlDbType.VarChar, 20, ht["IsSuccess"]);
            parList.addParameter("@IsImport", SqlDbType.VarChar, 20, ht["IsImport"]);
            // DataFlag is bound as Int although the Hashtable holds a string or null.
            parList.addParameter("@DataFlag", SqlDbType.Int, 0, ht["DataFlag"]);
            // Date bounds are passed as VarChar(10) text rather than as date values.
            parList.addParameter("@BeginOperDate", SqlDbType.VarChar, 10, ht["BeginOperDate"]);
            parList.addParameter("@EndOperDate", SqlDbType.VarChar, 10, ht["EndOperDate"]);
            parList.addParameter("@BeginImportDate", SqlDbType.VarChar, 10, ht["BeginImportDate"]);
            parList.addParameter("@EndImportDate", SqlDbType.VarChar, 10, ht["EndImportDate"]);
            parList.addParameter("@OperUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);


            //调用不同DB实例化datatble
            DataTable dt = new DataTable();
            // The database choice comes from the DBAccessID key inside Condition itself, with the
            // same above-1 rule as the other overloads.
            if (PublicFuction.CNullToInt(ht["DBAccessID"]) > 1)
            {

                DataSource.RunProc(DBConnection(PublicFuction.CNullToInt(ht["DBAccessID"])), "System_DataImport_QueryBatch", parList, dt);
            }
            else {
                // The ReturnCode is not examined; the caller receives whatever dt holds after the
                // call.
                DataSource.RunProc("System_DataImport_QueryBatch", parList, dt);
            }
            
            return dt;

        }



        /// <summary>
        /// 字符转换为表
        /// </summary>
        /// <param name="condition_string"></param>
        /// <param name="p_1"></param>
        /// <param name="p_2"></param>
        /// <param name="need_decode"></param>
        /// <returns></returns>
        public Hashtable StringToHashTable(string condition_string, char p_1, char p_2, bool need_decode)
        {
            // Splits on p_1, then each piece on p_2. Pieces without p_2 are skipped, and only the
            // first two parts are used, so "a=b=c" stores "b" under "a". Empty keys are dropped.
            char[] chr1, chr2;
            string[] s;
            Hashtable n;
            string ss1, ss2;
            chr1 = new char[1] { p_1 };
            chr2 = new char[1] { p_2 };
            s = new string[] { };
            n = new Hashtable();
            // A null condition_string throws NullReferenceException here.
            s = condition_string.Split(chr1);
            for (int i = 0; i < s.Length; i++)
            {
                string[] kv = s[i].Split(chr2);
                if (kv.Length < 2) continue;
                ss1 = kv[0];
                ss2 = kv[1];
                // Only values are URL-decoded; keys are used as written. With need_decode, a '+'
                // in a value becomes a space.
                if (need_decode) ss2 = HttpUtility.UrlDecode(ss2);
                // Hashtable.Add throws ArgumentException on a repeated key, so a string that names
                // the same key twice fails instead of keeping one value.
                if (ss1.Length == 0) { } else n.Add(ss1, ss2);
            }
            return n;
        }

        /// <summary>
        /// 验证人事导入数据，用户身份证号码是否存在(true:存在；false：不存在)
        /// </summary>
        /// <returns></returns>
        public bool IsRepeatUsers()
        {
            // Matches every row of the 人事数据样表 table against System_Users by trimmed 姓名 = UserName
            // and trimmed 身份证号码 = PostTitle. A NULL field becomes '' before comparison, so it
            // matches a user whose field is ''.
            bool b = false;
            string strSql = @"SELECT A.* FROM 人事数据样表 A with(nolock) 
                            INNER JOIN dbo.System_Users B  with(nolock) ON ISNULL(LTRIM(RTRIM(A.姓名)),'') = B.UserName 
                            AND ISNULL(LTRIM(RTRIM(A.身份证号码)),'') = B.PostTitle ";

            DataTable dt = new DataTable();
            // No parameters are bound. The whole joined row set is loaded only to test whether it
            // is empty.
            DataSource.Query(strSql, null, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                b = true;
            }
            return b;
        }


        /// <summary>
        /// 验证人事导入数据，用户身份证号码是否存在(true:存在；false：不存在)
        /// </summary>
        /// <returns></returns>
        public bool IsRepeatUsers(string dBAccessID)
        {
            bool b = false;
            string strSql = @"SELECT A.* FROM 人事数据样表 A with(nolock) 
                            INNER JOIN dbo.System_Users B with(nolock)  ON ISNULL(LTRIM(RTRIM(A.姓名)),'') = B.UserName 
                            AND ISNULL(LTRIM(RTRIM(A.身份证号码)),'') = B.PostTitle ";

            DataTable dt = new DataTable();
            // An access ID above 1 runs the same join on the split database.
            if (PublicFuction.CNullToInt(dBAccessID) > 1)
            {
                DataSource.Query(DBConnection(PublicFuction.CNullToInt(dBAccessID)), strSql, null, dt);
            }
            else { 
                DataSource.Query(strSql, null, dt);
            }
            if (dt != null && dt.Rows.Count > 0)
            {
                b = true;
            }
            return b;
        }






        #region 获取DB分库实例化

        /// <summary>
        /// Looks up the stored connection string for the access ID through DBAccessPageUrl,
        /// decrypts it with PublicFuction.Decrypt and wraps it in a new SqlConnection that is not
        /// opened here. Each call builds a separate connection object.
        /// </summary>
        public SqlConnection DBConnection(int dBAccessID)
        {
            DBAccessPageUrl dBaccesspageurl = new DBAccessPageUrl();
            string serverConnString = dBaccesspageurl.GetServerConnStringByDBID(dBAccessID);
            SqlConnection dbConnection = new SqlConnection(PublicFuction.Decrypt(serverConnString));
            return dbConnection;
        }

        #endregion


    }
}
