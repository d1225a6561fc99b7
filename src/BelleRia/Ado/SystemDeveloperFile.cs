/*
 * SystemDeveloperFile links developers to files in System_DeveloperFile, whose developer column is
 * spelled DevloperID. find lists the link rows of one developer. query starts from System_File,
 * joins the link rows, and adds a file type name from System_ParamValue. add, update, delete and
 * deleteAll stage values or conditions in this.Parameters and then call submit.
 */
using System.Data;
using BelleRia.Base;
using System;

namespace BelleRia.Ado
{
    public class SystemDeveloperFile : BusinessBase
    {
        public SystemDeveloperFile()
            : base("System_DeveloperFile")
        {
        }

        /// <summary>
        /// 查询全部
        /// </summary>
        /// <returns></returns>
        public override int findAll()
        {
            return this.submit(OperatorType.QUERY);
        }

        /// <summary>
        /// 条件查询
        /// </summary>
        /// <param name="DeveloperID"></param>
        /// <returns></returns>
        public DataTable find(long DeveloperID)
        {
            string sql = @"Select * from System_DeveloperFile 
 where 1=1 
";
            // DeveloperID is a long, so the IN list always holds exactly one number.
            sql = sql + " And DevloperID IN(" + DeveloperID.ToString() + ")";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 条件查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable query(string Condition)
        {
            // System_File drives the left join, so without a Condition every file is listed, and
            // files with no link row have null A columns. A null Condition concatenates as an
            // empty string.
            string sql = @" Select A.*,F.FileName,F.Url,P.ParamValueName As FileTypeName From System_File F 
 Left Join [System_DeveloperFile] A  On A.FileID=F.FileID 
 Left Join System_ParamValue P On ParamTypeID=30101001 And A.FileType=ParamValueID 
 Where 1=1 
";
            sql = sql + Condition;
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="DeveloperID"></param>
        /// <param name="FileType"></param>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public int add(string DeveloperID, string FileType, string FileID)
        {
            // All three values are always staged, even when null, under the column name
            // DevloperID.
            this.Parameters.addParameter("@DevloperID", DeveloperID);
            this.Parameters.addParameter("@FileType", FileType);
            this.Parameters.addParameter("@FileID", FileID);
            return this.submit(OperatorType.INSERT, LoggerType.VISIBLE);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="DeveloperID"></param>
        /// <param name="TypeID"></param>
        /// <param name="FileID"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public int update(string DeveloperID, string TypeID, string FileID, long id)
        {
            this.Parameters.addParameter("@DevloperID", DeveloperID);
            // The TypeID argument is stored in the FileType column.
            this.Parameters.addParameter("@FileType", TypeID);
            this.Parameters.addParameter("@FileID", FileID);
            this.Parameters.addConditions("AND", "id=" + id);
            return this.submit(OperatorType.UPDATE);
        }

        /// <summary>
        /// 根据ID删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delete(long Id)
        {
            this.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return this.submit(OperatorType.DELETE);

        }

        /// <summary>
        /// 删除所有
        /// </summary>
        /// <param name="IDs"></param>
        /// <returns></returns>
        public int deleteAll(string IDs)
        {
            this.Parameters.addConditions("AND", " ID in (" + PublicFuction.FormatIN(IDs) + ")");
            // Unlike delete, deleteAll passes LoggerType.VISIBLE explicitly.
            return this.submit(OperatorType.DELETE, LoggerType.VISIBLE);
        }
    }
}
