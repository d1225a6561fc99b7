/*
 * Reads and writes records tied to a workflow task by TaskID, mostly rows of HR_Contract_Sign.
 * Static writers take a Hashtable of column values, add audit columns where needed, and pass it to
 * PublicFunction helpers that build update or insert SQL for DataSource.Execute. Instance readers
 * run parameterized SELECTs into a new DataTable. Some statements reach tables in another database
 * whose name is read from a system parameter.
 */
using System;
using System.Collections.Generic;
using BelleRia.Base;
using System.Data.SqlClient;
using System.Data;
using BelleRia.Ado;
using System.Collections;
namespace BelleRia.Tools
{
    public class Eqb
    {
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="TaskID"></param>
        /// <param name="TableName"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public static ReturnCode SaveUUID(long TaskID, string TableName, Hashtable ht)
        {
            // Three or more dot parts are kept as given, e.g. "db..T". Exactly two keep only the
            // second, so "dbo.T" becomes "T". A bare "T" becomes "{db}..T", using the database
            // name from the system parameter.
            string[] arr = TableName.Split('.');
            if (arr.Length > 1)
            {
                TableName = arr.Length > 2 ? TableName : arr[1];
            }
            else
            {
                string s = new SystemParamValue().GetParamValue(100801, 2);
                TableName = string.Format("{0}..{1}", s, TableName);
            }
            string sWhere = string.Format(" TaskID={0}", TaskID);
            // A non-null ID entry narrows the update from every row of the task to that one row.
            // The entry is removed so it is not written into the SET list, which changes the
            // caller's Hashtable.
            if (ht["ID"] != null)
            {
                long ID = PublicFuction.CNullToInt64(ht["ID"]);
                sWhere = string.Format(" ID={0}", ID);
                ht.Remove("ID");
            }
            string sql = string.Format("Update {0} Set {1} Where {2}", TableName, PublicFunction.HashTable2UpdateSql(ht), sWhere);
            return DataSource.Execute(sql, null);
        }
        public DataTable GetJoinRecord(long TaskID)
        {
            string s = new SystemParamValue().GetParamValue(100801, 2);
            // Only the work-order table gets the database prefix; every other table is read from
            // the current database. The department is E.SalaryDepartmentID, or the entrant's
            // JoinDepartmentID when that is null. That department's salary department D1 wins when
            // it exists, and address fields fall back from System_Users to the job seeker record.
            string sql = string.Format(@"
Select 
E.* ,
A.JoinDepartmentID,
Case When D1.ID>0 Then D1.DepartmentID Else D.DepartmentID End SalaryDepartmentID1,
isnull(b.Name,'') as SalaryDepartmentName,D.LegalUnitId,
Case When D1.ID>0 Then D1.Address Else D.Address End As CompanyAddress,
U1.UserName As ManagerUserName,
Case When U.UserID>0 Then U.NowPlaceAddress Else J.NowPlaceAddress End As NowPlaceAddress,
Case When U.UserID>0 Then U.HomeAddress Else J.HomeplaceAddress End As HomeAddress
From {0}..[BPM_2_共享中心工单] E WITH(NOLOCK) 
Left Join HR_Recruitting_Entrant A WITH(NOLOCK) ON E.EntrantID=A.ID
Left Join System_Users U WITH(NOLOCK) On E.UserID=U.UserID
Left Join WEB_JobSeeker J  WITH(NOLOCK) On A.JobSeekerID=J.Id
Left Join System_Department D  WITH(NOLOCK) On IsNull(E.SalaryDepartmentID,A.JoinDepartmentID)=D.DepartmentID
Left Join System_Department D1  WITH(NOLOCK) On D.SalaryDepartmentID=D1.DepartmentID
Left Join System_Users U1 WITH(NOLOCK) On D1.ManagerUserID=U1.UserID
left join  BCRM_Legal_Unit b on D.LegalUnitId=b.id
Where E.TaskID=@TaskID", s);
            ParameterList pl = new ParameterList();
            pl.addParameter("@TaskID", SqlDbType.BigInt, 0, TaskID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;
        }
        /// <summary>
        /// 获取电子合同信息
        /// </summary>
        /// <param name="TaskID"></param>
        /// <returns></returns>
        public DataTable GetContract(long TaskID)
        {
            string sql = @"Select * From HR_Contract_Sign WITH(NOLOCK) Where TaskID=@TaskID ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@TaskID", SqlDbType.BigInt, 0, TaskID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;
        }
        /// <summary>
        /// 获取电子合同信息
        /// </summary>
        /// <param name="TaskID"></param>
        /// <returns></returns>
        public DataTable GetContract(long TaskID,string TemplateID)
        {
            // A null or empty TemplateID returns every contract row of the task.
            if (string.IsNullOrEmpty(TemplateID)) return GetContract(TaskID);
            string sql = @"Select * From HR_Contract_Sign WITH(NOLOCK) Where TaskID=@TaskID And TemplateID=@TemplateID";
            ParameterList pl = new ParameterList();
            pl.addParameter("@TaskID", SqlDbType.BigInt, 0, TaskID);
            pl.addParameter("@TemplateID", SqlDbType.VarChar, 50, TemplateID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;
        }
        /// <summary>
        /// 根据ID获取电子合同对像
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public DataTable GetContractByID(long ID)
        {
            string sql = @"Select * From HR_Contract_Sign  WITH(NOLOCK) Where ID=@ID ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt; 
        }
        /// <summary>
        /// 修改电子合同信息
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public static ReturnCode SaveContractByID(long ID, Hashtable ht)
        {
            // Hashtable.Add throws if ht already holds any of these keys, and the caller's table
            // keeps them afterwards. UpdateTime is passed as the text GetDate().
            ht.Add("CreateUserID", SystemUsers.UserID);
            ht.Add("UpdateUserID", SystemUsers.UserID);
            ht.Add("UpdateTime", "GetDate()");
            string sql = PublicFunction.GetUpdateSql(ht, "HR_Contract_Sign", string.Format(" And ID={0} ", ID));
            return DataSource.Execute(sql, null);
        }
        /// <summary>
        /// 添加电子合同信息
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public static ReturnCode AddContract(Hashtable ht)
        {
            ht.Add("CreateUserID",SystemUsers.UserID);
            ht.Add("UpdateUserID", SystemUsers.UserID);
            ht.Add("UpdateTime", "GetDate()");
            string sql = PublicFunction.GetInsertSql1(ht, "HR_Contract_Sign");
            return DataSource.Execute(sql, null);
        }
        public static ReturnCode SaveContract(long TaskID, Hashtable ht)
        {
            ht.Add("CreateUserID", SystemUsers.UserID);
            ht.Add("UpdateUserID", SystemUsers.UserID);
            ht.Add("UpdateTime", "GetDate()");
            string TemplateID = ht["TemplateID"] != null ? ht["TemplateID"].ToString() : string.Empty;
            string TemplateIDSql = TemplateID.Replace("'", "''");
            // Upsert in one batch: the row for TaskID and TemplateID is updated when it exists,
            // otherwise inserted. Both statements are built up front from the same ht. Single
            // quotes are doubled for the literal, e.g. A'B becomes 'A''B'. A missing TemplateID
            // matches rows whose TemplateID is empty.
            string sql = string.Format(@"IF Exists(Select 1 From HR_Contract_Sign WITH(NOLOCK) Where TaskID={0} And TemplateID='{3}') 
Begin
    {1}
End
Else
Begin
    {2}
End
", TaskID, PublicFunction.GetUpdateSql(ht, "HR_Contract_Sign", string.Format(" And TaskID={0} And TemplateID='{1}' ", TaskID,TemplateIDSql)), PublicFunction.GetInsertSql1(ht, "HR_Contract_Sign"),TemplateIDSql);
            return DataSource.Execute(sql, null);
        }
    }
}
