/*
 * Reads and maintains software release records in System_Version and their attached files in
 * System_VersionFiles. Listing and single-release lookups hide releases whose IsCanceled flag is
 * set. Deleting a release only sets that flag, while deleting a file removes its row. Inserts and
 * updates go through the System_Version_Add and System_Version_Update stored procedures, stamped
 * with the signed-in user's ID. The list query takes its filters as one encoded string, which
 * ConditionToDict splits into key/value pairs.
 */
using System;
using BelleRia.Base;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Web;
using System.IO;
using Aspose.Cells;

namespace BelleRia.Ado
{
    /// <summary>
    /// Does not derive from BusinessBase; each method builds its own SQL and parameters and runs
    /// them through DataSource.
    /// </summary>
    public class SystemVersion
    {

        public DataTable GetVersion(string condition)
        {
            // ConditionToDict returns null for a null or empty condition and this becomes an empty
            // dictionary, so both filters are skipped and every live release is listed.
            Dictionary<string, string> ht = ConditionToDict(condition) ?? new Dictionary<string, string>();
            string SoftName;
            string VersionName;
            ht.TryGetValue("SoftName", out SoftName);
            ht.TryGetValue("VersionName", out VersionName);
            StringBuilder sbSql = new StringBuilder();
            ParameterList param = new ParameterList();
            sbSql.Append("SELECT a.*,u1.UserName AS CreateUserName,u2.UserName AS UpdateDateUserName, \r\n");
            // SystemType is turned into text: 0 is Windows, 1 IOS, 2 Android, and any other value
            // an empty string.
            sbSql.Append("CASE a.SystemType WHEN 0 THEN 'Windows' WHEN 1 THEN 'IOS' WHEN 2 THEN 'Android' ELSE '' END AS SystemTypeName\r\n");
            sbSql.Append("FROM System_Version a WITH(NOLOCK) \r\n");
            // Left joins keep releases whose creating or updating user has no System_Users row;
            // the name columns are then null.
            sbSql.Append("LEFT JOIN dbo.System_Users u1  WITH(NOLOCK) ON a.CreateUserID = u1.UserID\r\n");
            sbSql.Append("LEFT JOIN dbo.System_Users u2  WITH(NOLOCK) ON a.UpdateUserID = u2.UserID\r\n");
            sbSql.Append("WHERE a.IsCanceled = 0\r\n");
            if (!string.IsNullOrEmpty(SoftName))
            {
                sbSql.Append("AND a.SoftName like @SoftName\r\n");
                // Filters are substring matches on the trimmed input; for example " crm " becomes
                // the pattern %crm%.
                param.addParameter("@SoftName", SqlDbType.NVarChar, 200, "%" + SoftName.Trim() + "%");
            }
            if (!string.IsNullOrEmpty(VersionName))
            {
                sbSql.Append("AND a.VersionName like @VersionName\r\n");
                param.addParameter("@VersionName", SqlDbType.NVarChar, 200, "%" + VersionName.Trim() + "%");
            }
            // Releases are ordered by ID, highest first.
            sbSql.Append("order by a.ID desc\r\n");

            DataTable dt = new DataTable();
            DataSource.Query(sbSql.ToString(), param, dt);
            return dt;
        }

        public DataTable GetVersion(long versionId)
        {
            StringBuilder sbSql = new StringBuilder();
            // Returns the rows for that ID only while the release is not canceled, and joins only
            // the creator's name.
            sbSql.Append("SELECT a.*,u1.UserName AS CreateUserName FROM System_Version a WITH(NOLOCK) \r\n");
            sbSql.Append("LEFT JOIN dbo.System_Users u1  WITH(NOLOCK) ON a.CreateUserID = u1.UserID\r\n");

            sbSql.AppendFormat("WHERE a.ID = {0} AND a.IsCanceled = 0\r\n", versionId);


            DataTable dt = new DataTable();
            DataSource.Query(sbSql.ToString(), null, dt);
            return dt;
        }


        public DataTable GetVersionFiles(long versionId)
        {

            // Files are listed by version ID without checking the release's IsCanceled flag.
            string sql = string.Format("SELECT * FROM System_VersionFiles WHERE VersionID = {0}", versionId);

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }



        public DataTable GetVersionByName(string softName)
        {

            // An exact name match that, unlike the other lookups, also returns canceled releases.
            string sql = "SELECT * FROM System_Version WHERE SoftName =  @SoftName";
            ParameterList param = new ParameterList();
            param.addParameter("@SoftName", SqlDbType.NVarChar, 100, softName);

            DataTable dt = new DataTable();
            DataSource.Query(sql, param, dt);
            return dt;
        }

        public bool IsExistsFiles(long versionId)
        {
            bool isExists = false;

            // The subquery yields the ID only for a live release, so a canceled or unknown version
            // reports false even when file rows remain.
            string sql = string.Format("SELECT * FROM System_VersionFiles WHERE VersionID = (SELECT ID FROM System_Version WHERE ID = {0} AND IsCanceled = 0)", versionId);

            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                isExists = true;
            }

            return isExists;
        }

        /// <summary>
        /// 删除文件发布信息
        /// </summary>
        /// <param name="versionId"></param>
        /// <returns></returns>
        public bool DeleteVersion(long versionId)
        {
            // Soft delete: the row stays in the table but is hidden from lookups that check
            // IsCanceled. Returns true only when the returned Code is positive.
            string sql = string.Format("UPDATE System_Version SET IsCanceled = 1 WHERE ID = {0}", versionId);
            return (DataSource.Execute(sql, null).Code > 0) ? true : false;
        }

        /// <summary>
        /// 删除文件附件信息
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public bool DeleteFile(long fileId)
        {
            // Removes one file row for good; the release record itself is untouched.
            string sql = string.Format("DELETE System_VersionFiles WHERE ID = {0}", fileId);
            return (DataSource.Execute(sql, null).Code > 0) ? true : false;
        }

        /// <summary>
        /// 更新文件发布次数信息
        /// </summary>
        /// <param name="versionId"></param>
        /// <returns></returns>
        public bool UpdateVersionNumber(long versionId)
        {
            // The counter is incremented inside the UPDATE, so its current value is never read
            // into the application.
            string sql = string.Format("UPDATE System_Version SET VersionNumber = VersionNumber + 1 WHERE ID = {0}", versionId);
            return (DataSource.Execute(sql, null).Code > 0) ? true : false;
        }




        /// <summary>
        /// 新增版本信息表
        /// </summary>
        public ReturnCode AddVersion(string SoftName, string VersionName, string SystemType, long fileID, string Path,int NeedForcedUpdate,string VersionFeature)
        {
            ParameterList param = new ParameterList();
            param.addParameter("@SoftName", SqlDbType.NVarChar, 100, SoftName);
            param.addParameter("@VersionName", SqlDbType.NVarChar, 100, VersionName);
            // SystemType must be a decimal string from 0 to 255, or byte.Parse throws before the
            // procedure is called.
            param.addParameter("@SystemType", SqlDbType.TinyInt, 0, byte.Parse(SystemType));
            param.addParameter("@FileID", SqlDbType.NVarChar, 0, fileID);
            param.addParameter("@FilePath", SqlDbType.NVarChar, 500, Path);
            // The creating user is always the signed-in one; callers cannot pass a different user.
            param.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);

            param.addParameter("@NeedForcedUpdate", SqlDbType.Int, 0, NeedForcedUpdate);
            param.addParameter("@VersionFeature", SqlDbType.NVarChar, 1000, VersionFeature);
            

            DataTable dt = new DataTable();
            return DataSource.RunProc("System_Version_Add", param, dt);
        }


        /// <summary>
        /// 修改版本信息表
        /// </summary>
        public ReturnCode UpdateVersion(string ID, string SoftName, string VersionName, string SystemType, long fileID, string Path,int NeedForcedUpdate,string VersionFeature)
        {
            ParameterList param = new ParameterList();
            // The ID arrives as a string and is converted through PublicFuction.CNullToInt64; the
            // other parameters match AddVersion.
            param.addParameter("@ID", SqlDbType.BigInt, 0, PublicFuction.CNullToInt64(ID));
            param.addParameter("@SoftName", SqlDbType.NVarChar, 100, SoftName);
            param.addParameter("@VersionName", SqlDbType.NVarChar, 100, VersionName);
            param.addParameter("@SystemType", SqlDbType.TinyInt, 0, byte.Parse(SystemType));
            param.addParameter("@FileID", SqlDbType.NVarChar, 0, fileID);
            param.addParameter("@FilePath", SqlDbType.NVarChar, 500, Path);
            param.addParameter("@UserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            param.addParameter("@NeedForcedUpdate", SqlDbType.Int, 0, NeedForcedUpdate);
            param.addParameter("@VersionFeature", SqlDbType.NVarChar, 1000, VersionFeature);
            

            DataTable dt = new DataTable();
            return DataSource.RunProc("System_Version_Update", param, dt);
        }

        #region ConditionToDict

        /// <summary>
        /// 条件表达式转换成HashTable
        /// </summary>
        /// <param name="condition">条件表达式</param>
        /// <returns>Hashtable</returns>
        protected Dictionary<string, string> ConditionToDict(string condition)
        {
            // Returns null, not an empty dictionary, for a null or empty condition.
            Dictionary<string, string> ht = null;
            if (!string.IsNullOrEmpty(condition))
            {
                ht = new Dictionary<string, string>();
                // Entries are separated by '§', and each holds a key and value separated by '∝';
                // for example "SoftName∝crm§VersionName∝2" gives SoftName=crm and VersionName=2.
                string[] temp = condition.Split(new char[] { '§' });
                for (int i = 0; i < temp.Length; i++)
                {
                    // Empty entries, such as one left by a trailing '§', are skipped.
                    if (!string.IsNullOrEmpty(temp[i]))
                    {
                        string[] s = temp[i].Split(new char[] { '∝' });
                        // A repeated key keeps the last value given for it.
                        ht[s[0]] = s[1];
                    }
                }
            }

            return ht;
        }

        #endregion
    }
}
