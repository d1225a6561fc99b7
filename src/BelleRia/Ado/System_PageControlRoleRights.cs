/*
 * Reads and saves the per-role rights on page controls. Get collects a menu and every menu below
 * it in a temporary table, then lists each control on the pages of those menus together with the
 * role's read and modify flags, if the role has any. Save passes the role and an encoded string to
 * a stored procedure. The two methods share no state.
 */
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using BelleRia.Base;
using BelleRia.Business;
namespace BelleRia.Ado {
	public class System_PageControlRoleRights {
		/// <summary>
		/// Returns one row per control item on every page in the subtree of menuID, the root menu
		/// included. Controls with no right row for roleID still appear, with ID 0 and null
		/// ReadRight and ModifyRight, because the rights table is left joined.
		/// </summary>
		public DataTable Get(int roleID,string menuID) {

                StringBuilder stmp = new StringBuilder();
                ParameterList pTmp = new ParameterList();
                pTmp.addParameter("@roleID",SqlDbType.Int,8,roleID);
                pTmp.addParameter("@menuID",menuID);
                stmp.AppendLine("create table #Menutmp");
                stmp.AppendLine("(");
                stmp.AppendLine(" ID int IDENTITY (1,1)  not null,");
                stmp.AppendLine("  MenuId varchar(30)");
                // The semicolon after CREATE TABLE is required because a WITH clause must start a
                // new statement in T-SQL. Without it the batch does not parse.
                stmp.AppendLine(");");
                stmp.AppendLine("WITH cteTree  AS ");
                stmp.AppendLine(" (");
                stmp.AppendLine("   SELECT * FROM System_Menu  WITH(NOLOCK)  WHERE MenuID =@menuID");
                stmp.AppendLine("   union all");
                // This is the recursive member. Each pass adds menus whose FatherMenuID is a
                // MenuID already found, so a menu M with child M1 and grandchild M2 yields M, M1
                // and M2.
                stmp.AppendLine("   SELECT System_Menu.*  FROM  cteTree");
                stmp.AppendLine("   inner join ");
                stmp.AppendLine("   System_Menu with (nolock) ON cteTree.MenuID = System_Menu.FatherMenuID");
                stmp.AppendLine(" )");
                stmp.AppendLine("insert into #Menutmp(MenuId)");
                stmp.AppendLine("select M.MenuID from System_Menu M");
                stmp.AppendLine("inner join cteTree ct on M.MenuID=ct.MenuID");
                stmp.AppendLine("select c.MenuID,c.PageID,c.PageName,c.PageUrl,b.ID as CtrlID,b.ControlName,isnull(a.ID,0) ID,@roleID as roleID,A.ReadRight,A.ModifyRight");
                stmp.AppendLine("from  System_PageControlItems b with (nolock)");
                stmp.AppendLine("     inner join System_Page c with (nolock) on b.PageID = c.PageID");
                stmp.AppendLine("     left join System_PageControlRoleRights a  with (nolock) on  b.ID=a.PageControlItemsID and a.RoleID=@roleID");
                stmp.AppendLine("where c.MenuID in (select MenuId from #Menutmp)");
                stmp.AppendLine("order by c.PageID");
                DataTable dtReturn = new DataTable();
                DataSource.Query(stmp.ToString(), pTmp, dtReturn);
                return dtReturn;
            }
        public ReturnCode Save(int roleID,string saveStr) {
            ParameterList pTmp = new ParameterList();
            pTmp.addParameter("@roleID",SqlDbType.Int,8,roleID);
            // saveStr goes to the stored procedure as varchar(8000); its layout is read there, not
            // here.
            pTmp.addParameter("@saveStr",SqlDbType.VarChar,8000,saveStr);
            ReturnCode operationResult = DataSource.RunProc("System_PageControlRoleRightsUpdate",pTmp);
            return operationResult;
            }
        }
}
