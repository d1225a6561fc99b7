/*
 * Wraps the role-membership stored procedures: a paged query, plus add and delete calls that each
 * build a ParameterList and pass it to DataSource.RunProc under a fixed procedure name. The All
 * variants send the literal "All" in place of an ID list and take the operating user from the
 * static SystemUsers.UserID. The other methods receive that user from the caller.
 */
using System.Data;
using BelleRia.Base;

namespace BelleRia.Ado
{
    public class SystemRoleManager : BusinessBase
    {
        public SystemRoleManager()
            : base("SystemRoleManager")
        {
            
        }
        /// <summary>
        /// The procedure must return two result sets. The first is the requested page of rows. The
        /// second is a single cell holding the total match count, which is read into count through
        /// CNullToInt.
        /// </summary>
        public DataTable GetByQuery(int pageIndex, int pageSize, string whereCondition, string orderByExpression,out int count)
        {
            ParameterList parms = new ParameterList();
            parms.addParameter("@WhereCondition", SqlDbType.NVarChar, 500, whereCondition);
            parms.addParameter("@OrderByExpression", SqlDbType.NVarChar, 250, orderByExpression);
            parms.addParameter("@PageIndex", SqlDbType.Int, 4, pageIndex);
            parms.addParameter("@PageSize", SqlDbType.Int, 4, pageSize);

            DataSet ds = new DataSet();
            ReturnCode code = DataSource.RunProc("System_RoleManager_GetByQuery", parms, ds);
            count = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);
            return ds.Tables[0];
        }


        public ReturnCode Delete(string roleIDUserIDStr, long userID)
        {
            ParameterList parms = new ParameterList();
            parms.addParameter("@RoleIDUserIDStr", SqlDbType.NVarChar, -1, roleIDUserIDStr);
            parms.addParameter("@OpUserID", SqlDbType.BigInt, 8, userID);
            return DataSource.RunProc("System_RoleManager_Delete", parms);       
        }

        public ReturnCode DeleteAll(int RoleID)
        {
            ParameterList parms = new ParameterList();
            parms.addParameter("@RoleIDUserIDStr", SqlDbType.NVarChar, -1, "All");
            parms.addParameter("@RoleID", SqlDbType.Int, 4, RoleID);
            parms.addParameter("@OpUserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            return DataSource.RunProc("System_RoleManager_Delete", parms);
            
        }

        public ReturnCode Add(int roleID, string userIDs, long userID)
        {
            ParameterList parms = new ParameterList();
            parms.addParameter("@RoleID", SqlDbType.Int, 4, roleID);
            parms.addParameter("@UserIDs", SqlDbType.NVarChar, -1, userIDs);
            parms.addParameter("@OpUserID", SqlDbType.BigInt, 8, userID);
            return DataSource.RunProc("System_RoleManager_Add", parms);     
        }

        /// <summary>
        /// Mirrors DeleteAll on the add procedure: "All" replaces the user ID list and the role is
        /// given by RoleID.
        /// </summary>
        public ReturnCode AddAll(int RoleID)
        {
            ParameterList parms = new ParameterList();
            parms.addParameter("@RoleID", SqlDbType.Int, 4, RoleID);
            parms.addParameter("@UserIDs", SqlDbType.NVarChar, -1, "All");
            parms.addParameter("@OpUserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            return DataSource.RunProc("System_RoleManager_Add", parms);    
        }
    }
}
