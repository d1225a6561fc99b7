/*
 * Stores and reads the menus a user has placed on a desk, keyed by the UserID held in the web
 * session. Save makes the stored menus of one desk match the comma list it is given, in that
 * order. query returns the user's desk menus that the user's roles still grant. Both methods read
 * HttpContext.Current.Session, so they need a request whose session holds UserID.
 */
using System;
using System.Data;
using System.Web;
using BelleRia.Base;

namespace BelleRia.Ado
{
    /// <summary>
    /// 用户桌面
    /// </summary>
    public class SystemUserDeskWork : BusinessBase
    {
        public SystemUserDeskWork() : base("System_UserDeskWork") { }

        /// <summary>
        /// 保存用户桌面
        /// </summary>
        /// <param name="MenuID">功能</param>
        /// <param name="DeskID">桌面ID</param>
        public int Save(String MenuID, String DeskID)
        {
            string[] id = MenuID.Split(',');
            String sql = String.Empty;
            // Throws if the session holds no UserID, before any SQL runs.
            String strUserID = HttpContext.Current.Session["UserID"].ToString();
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", System.Data.SqlDbType.VarChar, 100, strUserID);
            pl.addParameter("@DeskID", System.Data.SqlDbType.VarChar, 100, DeskID);
            String menuParams = String.Empty;
            for (int i = 0; i < id.Length; i++)
            {
                String menuParam = "@MenuID" + i;
                pl.addParameter(menuParam, System.Data.SqlDbType.VarChar, 100, id[i]);
                menuParams += (i > 0 ? "," : "") + menuParam;
                // Each list position becomes a numbered parameter and the OrderID of that menu. An
                // update-or-insert block then writes the menu. For 12,7, menu 12 gets OrderID 0
                // and menu 7 gets 1.
                sql = sql + "If Exists(Select 1 From System_UserDeskWork Where UserID=@UserID And MenuID=" + menuParam + " And DeskID=@DeskID) \n " +
                                      "Begin \n " +
                                        " Update System_UserDeskWork Set OrderID='" + i + "' \n" +
                                        " Where  UserID=@UserID And MenuID=" + menuParam + " And DeskID=@DeskID \n" +
                                      "End\n" +
                                      "Else \n" +
                                      "Begin\n" +
                                        " Insert Into  System_UserDeskWork(UserID,MenuID,DeskID,OrderID)Values(@UserID," + menuParam + ",@DeskID,'" + i + "') \n" +
                                      "End \n";
            }
            if (!sql.Equals(String.Empty))
            {
                // Removes this desk's menus that are not in the list, so for 12,7 the desk ends up
                // holding exactly those two menus.
                sql += " Delete System_UserDeskWork Where  UserID=@UserID  And DeskID=@DeskID And MenuID Not IN(" + menuParams + ") \n";
            }
            else
            {
                sql += " Delete System_UserDeskWork Where  UserID=@UserID  And DeskID=@DeskID \n";
            }
            // Returns only the Code of the ReturnCode from the single batch.
            return DataSource.Execute(sql, pl).Code;
        }

        /// <summary>
        /// 查询用户桌面
        /// </summary>
        public DataTable query()
        {
            String strUserID = HttpContext.Current.Session["UserID"].ToString();
            // The filter on P.UserID drops menus that have no desk row for this user, and DeskID
            // is not filtered, so menus from all desks come back. A menu is kept only if some role
            // of the user has a '1' anywhere in its MenuRight. Rows follow the saved desk order
            // first.
            string sql = " select b.MenuID, b.MenuName, b.FatherMenuID, b.URL, b.Layer, b.IsLeaf from \n " +
                " System_Menu B  WITH(NOLOCK)  left join System_UserDeskWork P  WITH(NOLOCK) on b.MenuID = P.MenuID \n" +
                " where P.UserID=@UserID \n" +
                " And B.MenuID IN (\n" +
                "      Select MenuID From System_RoleRight  WITH(NOLOCK) Where charindex('1',MenuRight) <> 0 And RoleID IN (\n" +
                "            Select RoleID From System_RoleUser  WITH(NOLOCK) Where UserID=@SessionUserID \n" +
                "          )\n" +
                "      )\n" +
                " order by P.OrderID,B.MenuID,b.OrderID ";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", System.Data.SqlDbType.VarChar, 100, strUserID);
            // Both parameters carry the same session UserID.
            pl.addParameter("@SessionUserID", System.Data.SqlDbType.VarChar, 100, System.Web.HttpContext.Current.Session["UserID"].ToString());

            DataTable result = new DataTable();
            DataSource.Query(sql, pl, result);
            return result;
        }
    }
}
