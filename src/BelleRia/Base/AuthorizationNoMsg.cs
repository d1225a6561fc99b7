/*
 * Computes the same merged module rights as Authorization, but denial is silent. A user without
 * read right stays on the page with every flag false, and a failure while merging only pops a
 * warning. Sessions without a UserID are still redirected to timeout.aspx. A public GetRight
 * overload separately returns raw MenuID and MenuRight rows for all the user's roles under a
 * filter the caller supplies.
 */
using System;
using System.Web.SessionState;
using System.Web;
using System.Data;
using BelleRia.Base;
using BelleRia.Business;
using BelleRia.Ado;

namespace BelleRia.Base
{
    public class AuthorizationNoMsg
    {
        private HttpContext context;
        private bool blnRead = false; //是否可读
        private bool blnModify = false; //是否可修改
        private bool blnAdd = false; //是否可录入
        private bool blnDelete = false; //是否可删除
        private bool blnPrint = false; //是否可打印
        private string ProgramID = "";	//模块ID
        public AuthorizationNoMsg(string strProgramID)
        {
            ProgramID = strProgramID;
            context = HttpContext.Current;
            //首先判断 Session 有没有过期
            if (context.Session["UserID"] == null || context.Session["UserID"].ToString() == "")
            {
                if (!context.Request.ApplicationPath.Equals("/"))
                {
                    context.Response.Redirect(context.Request.ApplicationPath + "/timeout.aspx");
                }
                else
                {
                    // In the root-application case this uses the app-relative path ~/timeout.aspx,
                    // where Authorization uses /timeout.aspx.
                    context.Response.Redirect("~/timeout.aspx");
                }
            }
            else GetRight();
        }
        //取权限
        public DataTable GetRight(string Condition)
        {
            // Condition is pasted after 'Where 1=1' as SQL text, so it must begin with And or Or,
            // as in " And MenuID like '01%'", and only @UserID is bound. One row comes back per
            // role holding a right, so a MenuID can appear more than once.
            ParameterList pTmp = new ParameterList();
            pTmp.addParameter("@UserID", context.Session["UserID"].ToString());
            string strsql = string.Format(@"SELECT MenuID,MenuRight FROM System_RoleRight with(nolock)
                Where  1=1 {0}               
                And RoleID IN(
                    Select RoleID From System_RoleUser with(nolock) Where UserID=@UserID
               ) ", Condition);
            DataTable dt = new DataTable();
            DataSource.Query(strsql, pTmp, dt);
            return dt;
        }
        //查询控制权限
        private void GetRight()
        {
            // Uses the same query as Authorization. Positions 0 to 4 of each MenuRight grant read,
            // modify, add, delete and print when they hold '1', OR-ed across the user's roles.
            ParameterList pTmp = new ParameterList();
            pTmp.addParameter("@MenuID", ProgramID);
            pTmp.addParameter("@UserID", context.Session["UserID"].ToString());
            string Condition = " R.MenuID=@MenuID ";
            if (ProgramID.IndexOf(",") >= 0)
            {
                Condition = string.Format(" R.MenuID IN ({0}) ", PublicFuction.FormatStrIN(ProgramID));
            }
            string strsql = string.Format(@"SELECT R.MenuRight FROM System_RoleRight R with(nolock)
            Left Join System_RoleUser U with(nolock) ON R.RoleID=U.RoleID
            Where {0} And U.UserID=@UserID ", Condition);
            DataTable dt = new DataTable();
            DataSource.Query(strsql, pTmp, dt);
            try
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string bln = dt.Rows[i]["MenuRight"].ToString();
                    if (bln != string.Empty)
                    {
                        //权限可以叠加						
                        blnRead = (!blnRead && bln.Length > 0 && bln.Substring(0, 1).Equals("1")) || blnRead;
                        blnModify = (!blnModify && bln.Length > 1 && bln.Substring(1, 1).Equals("1")) || blnModify;
                        blnAdd = (!blnAdd && bln.Length > 2 && bln.Substring(2, 1).Equals("1")) || blnAdd;
                        blnDelete = (!blnDelete && bln.Length > 3 && bln.Substring(3, 1).Equals("1")) || blnDelete;
                        blnPrint = (!blnPrint && bln.Length > 4 && bln.Substring(4, 1).Equals("1")) || blnPrint;
                    }
                }
            }
            catch
            {
                // An exception while reading rows becomes a popup warning, and flags already set
                // from earlier rows stay set.
                PublicFuction.PopMsg("系统警告：查询用户权限出错！");
            }

        }
        // 是否可读
        public bool Read { get { return blnRead; } }
        // 是否可修改
        public bool Modify { get { return blnModify; } }
        // 是否可录入
        public bool Add { get { return blnAdd; } }
        // 是否可删除
        public bool Delete { get { return blnDelete; } }
        // 是否可打印
        public bool Print { get { return blnPrint; } }
    }
}
