/*
 * SystemDepartmentPost keeps per-department post quotas in System_DepartmentPost through
 * BusinessBase. findAll lists every active post of parameter type 30 for a department, together
 * with its planned and actual numbers and a live headcount taken from System_Users. Whether some
 * users are left out of that headcount depends on a system parameter. add and update stage column
 * values in this.Parameters, and submit then builds the statement from them. QueryID returns the
 * row id for a department and post pair, or an empty string when no such row exists.
 */
using System.Data;
using BelleRia;
using BelleRia.Base;

namespace BelleRia.Ado
{
    public class SystemDepartmentPost : BusinessBase
    {
        public SystemDepartmentPost()
            : base("System_DepartmentPost")
        {
        }

        /// <summary>
        /// 查询部门asp页面中的的所有岗位
        /// </summary>
        /// <param name="DepartmentID">部门ID</param>
        /// <returns></returns>
        public DataTable findAll(string DepartmentID)
        {
            // Extra clause for the headcount subquery; it stays empty unless getParamValue for
            // this key returns "1".
            string sqlQuitNumCondition = "";
            if (new SystemParamValue().getParamValue("1040051125", "1").Equals("1"))
            {//不计算离职人员数量
                // When added, this drops a user D from the count if three conditions all hold: an
                // HR_ChangeDetail row with TypeId 6 exists that is not the user's highest ID, a
                // TypeId 4 row exists, and the user's FlowStatus is '61'.
                sqlQuitNumCondition = " And NOT EXISTS(\r\n\t                            SELECT 1 FROM System_Users SU  WITH(NOLOCK) \r\n" +
                                "                                where EXISTS(SELECT TOP 1 * FROM HR_ChangeDetail CHB  WITH(NOLOCK) \r\n" +
                                "                                WHERE ID NOT IN(SELECT MAX(ID) FROM HR_ChangeDetail CHC  WITH(NOLOCK) WHERE CHB.UserId = CHC.UserId) \r\n" +
                                "                                AND CHB.TypeId = 6 AND CHB.UserId = SU.UserID\r\n" +
                                "                                ORDER BY ID DESC)\r\n" +
                                "                                AND EXISTS (SELECT TOP 1 * FROM HR_ChangeDetail CHD  WITH(NOLOCK) WHERE CHD.UserId = SU.UserId \r\n" +
                                "                                AND CHD.TypeId = 4 ORDER BY ID DESC)\r\n" +
                                "                                AND SU.FlowStatus = '61' AND SU.UserID = D.UserID) ";
            }
            // The department id is written into a T-SQL variable with single quotes doubled, so it
            // stays one string literal; null becomes an empty string. System_ParamValue A drives
            // the left joins, so each active post appears once even when the department has no row
            // for it. In that case ID is null and the numbers come back as 0 through IsNull.
            string sql = " Declare @DepartmentID varchar(50) \n Set @DepartmentID='" + (DepartmentID ?? "").Replace("'", "''") + @"' 
 SELECT B.ID,B.DepartmentID,A.ParamValue As PostID,A.ParamValueName As PostName ,IsNull(B.ShijiNum,0) ShijiNum,IsNull(B.PeopleNumber,0) As PeopleNumber,IsNull(C.OnPeopleNumber,0)OnPeopleNumber,B.Remark 
 FROM System_ParamValue A  WITH(NOLOCK)  
 Left Join (Select * From System_DepartmentPost WITH(NOLOCK)  Where DepartmentID =@DepartmentID ) B On A.ParamValue=B.PostID 
 Left Join ( Select D.DepartmentID,D.Post As PostID ,Count(*) As OnPeopleNumber From System_Users D WITH(NOLOCK)  Where D.isDifficulty In (1,2) And D.DepartmentID=@DepartmentID  
" + sqlQuitNumCondition + @" Group  By DepartmentID,Post) C On A.ParamValue=C.PostID 
 WHERE A.ParamTypeID = '30' And A.Status=1 Order By A.OrderID,A.ParamValue 
 
";

            // Subquery C counts users of this department whose isDifficulty is 1 or 2, grouped by
            // post, and supplies OnPeopleNumber.
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);

            return dt;
        }

        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="departmentID"></param>
        /// <param name="PostID"></param>
        /// <param name="PeopleNumber"></param>
        /// <param name="ShijiNum"></param>
        /// <param name="remark"></param>
        /// <returns></returns>
        public int add(string departmentID, string PostID, string PeopleNumber, string ShijiNum, string remark)
        {
            // Only arguments that are not null are staged, so a null argument leaves its column
            // out of the insert. All values are passed as strings.
            if (departmentID != null)
            {
                this.Parameters.addParameter("@departmentID", departmentID);
            }
            if (PostID != null)
            {
                this.Parameters.addParameter("@PostID", PostID);
            }
            if (ShijiNum != null)
            {
                // An empty ShijiNum or PeopleNumber is sent as "0" rather than as empty text.
                if (ShijiNum.Equals(""))
                {
                    ShijiNum = "0";
                }
                this.Parameters.addParameter("@ShijiNum", ShijiNum);
            }
            if (PeopleNumber != null)
            {
                if (PeopleNumber.Equals(""))
                {
                    PeopleNumber = "0";
                }
                this.Parameters.addParameter("@PeopleNumber", PeopleNumber);
            }
            if (remark != null)
            {
                this.Parameters.addParameter("@remark", remark);
            }
            // The insert is submitted with LoggerType.INVISIBLE, and submit's code is returned as
            // is.
            return this.submit(OperatorType.INSERT, LoggerType.INVISIBLE);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delete(long Id)
        {
            // Id is a long, so the condition text always holds a plain number.
            this.Parameters.addConditions("AND", "ID=" + Id);
            return this.submit(OperatorType.DELETE);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="departmentID"></param>
        /// <param name="PostID"></param>
        /// <param name="PeopleNumber"></param>
        /// <param name="ShijiNum"></param>
        /// <param name="remark"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public int update(string departmentID, string PostID, string PeopleNumber, string ShijiNum, string remark, string id)
        {
            // Same staging rules as add: null arguments are skipped, and empty numbers become "0".
            if (departmentID != null)
            {
                this.Parameters.addParameter("@departmentID", departmentID);
            }
            if (PostID != null)
            {
                this.Parameters.addParameter("@PostID", PostID);
            }
            if (PeopleNumber != null)
            {
                if (PeopleNumber.Equals(""))
                {
                    PeopleNumber = "0";
                }
                this.Parameters.addParameter("@PeopleNumber", PeopleNumber);
            }
            if (ShijiNum != null)
            {
                if (ShijiNum.Equals(""))
                {
                    ShijiNum = "0";
                }
                this.Parameters.addParameter("@ShijiNum", ShijiNum);
            }
            if (remark != null)
            {
                this.Parameters.addParameter("@remark", remark);
            }

            // long.Parse throws when id is null or not a number, so in that case submit is never
            // reached.
            this.Parameters.addConditions("AND", "id=" + long.Parse(id));
            return this.submit(OperatorType.UPDATE, LoggerType.INVISIBLE);
        }

        /// <summary>
        /// 查询详情
        /// </summary>
        /// <param name="DepartmentID"></param>
        /// <param name="PostID"></param>
        /// <returns></returns>
        public string QueryID(string DepartmentID, string PostID)
        {
            // Parameterised lookup; the ID of the first matching row is returned as a string, or
            // "" when no row matches.
            string strSql = "Select * From System_DepartmentPost  WITH(NOLOCK) Where DepartmentID =@DepartmentID And PostID=@PostID";
            ParameterList parameters = new ParameterList();
            parameters.addParameter("@DepartmentID", System.Data.SqlDbType.VarChar, 50, DepartmentID);
            parameters.addParameter("@PostID", System.Data.SqlDbType.VarChar, 50, PostID);
            System.Data.DataTable dt = new System.Data.DataTable();
            DataSource.Query(strSql, parameters, dt);
            string ReturnID = "";
            if (dt.Rows.Count > 0)
            {
                ReturnID = dt.Rows[0]["ID"].ToString();
            }
            return ReturnID;
        }
    }
}
