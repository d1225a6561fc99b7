/*
 * SystemFeedback reads and updates rows of System_App_Feedback through DataSource. GetList sends
 * one batch with two SQL statements. The first returns one page of feedback rows, numbered with
 * ROW_NUMBER and joined to the precinct name, status name and user name. The second counts every
 * row that matches the same filters. Both results end up in a single NSList of
 * SystemFeedbackEntiy. ChangeStatus sets the status of one row and stamps the update time and the
 * current SystemUsers.UserID on it.
 */
using System;
using System.Data;
using BelleRia.Base;

namespace BelleRia.Ado
{
    public class SystemFeedback : NSDAOBase
    {
        public SystemFeedback()
        {
            this.TableName = "System_App_Feedback";
        }

        /// <summary>
        /// A PrecinctID or Status of 0 turns that filter off, because each WHERE test also passes
        /// when its parameter equals 0. CurrentPage counts from zero.
        /// </summary>
        public NSList<SystemFeedbackEntiy> GetList(SystemFeedbackQuery query)
        {
            string sql = @"
SELECT * FROM (
	SELECT a.*, b.ResName AS PrecinctName, c.ParamValueName AS StatusName,d.UserName,
		   ROW_NUMBER() OVER(ORDER BY b.ID DESC, a.ID DESC) _index 
	FROM System_App_Feedback a 
		LEFT JOIN dbo.CRM_HouseInfo b ON a.PrecinctID = b.ID
		LEFT JOIN System_ParamValue c ON a.Status = c.ParamValue AND ParamTypeID = 90100705
        LEFT JOIN System_Users d ON a.UserID = d.UserID
	WHERE (a.PrecinctID = @PrecinctID OR @PrecinctID = 0) 
        AND (a.Status = @Status  OR @Status = 0)
) t WHERE _index BETWEEN @begin AND @end

SELECT COUNT(1) FROM System_App_Feedback a 
WHERE (a.PrecinctID = @PrecinctID OR @PrecinctID = 0) AND (a.Status = @Status OR @Status = 0)";
            // Turns the zero-based page into the inclusive, one-based _index range used by
            // BETWEEN; for example CurrentPage 2 with PageSize 10 gives begin 21 and end 30.
            int begin = query.CurrentPage * query.PageSize + 1;
            int end = (query.CurrentPage + 1) * query.PageSize;

            ParameterList pm = new ParameterList();
            pm.addParameter("@PrecinctID", SqlDbType.BigInt, 8, query.PrecinctID);
            pm.addParameter("@Status", SqlDbType.Int, 4, query.Status);
            pm.addParameter("@begin", SqlDbType.Int, 4, begin);
            pm.addParameter("@end", SqlDbType.Int, 4, end);
            NSList<SystemFeedbackEntiy> dt = new NSList<SystemFeedbackEntiy>();
            DataSet ds = new DataSet();
            DataSource.QueryDataSet(sql, pm, ds);
            // Rows and count are filled only when both result sets come back; otherwise the empty
            // list is returned with its RecodeCount untouched.
            if (ds.Tables.Count == 2)
            {
                dt = new NSList<SystemFeedbackEntiy>(ds.Tables[0]);
                // The count comes from the second statement, so it is the total number of matching
                // rows, not the size of this page.
                dt.RecodeCount = PublicFuction.CNullToInt(ds.Tables[1].Rows[0][0]);
            }
            return dt;
        }

        public ReturnCode ChangeStatus(long id, int status)
        {
            string sql = @"
UPDATE System_App_Feedback 
SET Status = @Status,
    UpdateTime = GETDATE(),
    UpdateUserID = @UserID
WHERE ID = @ID";
            ParameterList pm = new ParameterList();
            pm.addParameter("@ID", SqlDbType.BigInt, 8, id);
            pm.addParameter("@Status", SqlDbType.Int, 4, status);
            // The updating user is not a parameter of the method; it is read from
            // SystemUsers.UserID at the time of the call.
            pm.addParameter("@UserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            ReturnCode rc = DataSource.Execute(sql, pm);
            return rc;
        }
    }

    /// <summary>
    /// Filter and paging input for GetList; a PrecinctID or Status of 0 means no filter on that
    /// column.
    /// </summary>
    public class SystemFeedbackQuery
    {
        public long PrecinctID { get; set; }
        public int Status { get; set; }
        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
    }

    /// <summary>
    /// One feedback row; UserName, PrecinctName and StatusName are filled from joined columns of
    /// GetList and are not columns of System_App_Feedback.
    /// </summary>
    public class SystemFeedbackEntiy : NSEntityBase
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public long UserID { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
        public long UpdateUserID { get; set; }
        public long PrecinctID { get; set; }
        public int Status { get; set; }

        public string UserName { get; set; }
        public string PrecinctName { get; set; }
        public string StatusName { get; set; }
    }
}
