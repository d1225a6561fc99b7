/*
 * Reads and replaces the salary wells assigned to a user in HR_SalaryUserWellRight. Query returns
 * one user's rows with each well's name, ordered by the well's OrderID and then by row ID. Add
 * sends one batch that deletes all of the user's rows and inserts the new list, with
 * SystemUsers.UserID as CreateUserID.
 */
namespace BelleRia.Ado
{
    using BelleRia;
    using BelleRia.Base;
    using System;
    using System.Data;
    using System.Text;

    public class HRUserSalaryWell :  BusinessBase
    {
        /// <summary>
        /// Always false for user ID 1; for any other user, true only when system parameter
        /// 10402023/1 is "1".
        /// </summary>
        public static bool IsUserWellRight
        {
            get
            {
                if (SystemUsers.UserID == 1L)
                {
                    return false;
                }
                SystemParamValue paramValue = new SystemParamValue();
                return paramValue.getParamValue("10402023", "1").Equals("1");
            }
        }

        public HRUserSalaryWell()
            : base("HR_SalaryUserWellRight")
        {
        }

        public DataTable Query(long UserID)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Select A.*,B.WellName From HR_SalaryUserWellRight A \n");
            sb.Append("Left Join HR_SalaryWell B on a.WellID = B.ID \n Where A.UserID=@UserID \n");
            sb.Append("Order by B.OrderID,A.ID \n");
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            DataTable dt = new DataTable();
            DataSource.Query(sb.ToString(), parameterList, dt);
            return dt;
        }

        public ReturnCode Add(long UserID, string UserBusinessRight)
        {
            string[] strArr = UserBusinessRight.Split(',');
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Deleting first makes the list a full replacement, so an empty or all-invalid list
            // leaves the user with no rows.
            sb.Append("Delete From HR_SalaryUserWellRight Where UserID=@UserID \n");
            for (int i = 0; i < strArr.Length; i++)
            {
                int BusinessID = BelleRia.Base.PublicFuction.CNullToInt(strArr[i]);
                // Only entries that convert to a positive int get an insert, and the converted
                // number, not the raw text, goes into the SQL.
                if (BusinessID > 0)
                {
                    sb.Append("Insert Into HR_SalaryUserWellRight(UserID,WellID,CreateUserID)\n");
                    sb.Append("Select @UserID," + BusinessID + ",@CreateUserID \n");
                }
            }
            ParameterList parameterList = new ParameterList();
            parameterList.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            parameterList.addParameter("@CreateUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            return DataSource.Execute(sb.ToString(), parameterList);
        }
    }
}
