/*
 * Keeps a per-user list of favourite menus in System_User_FavoriteMenu. Adding copies a menu's
 * fields in once, deleting removes the entry, and getting lists the user's entries joined back to
 * System_Menu.
 */
using BelleRia.Base;
using System.Data;

namespace BelleRia.Ado
{
    public class SystemUserFavoriteMenu : BusinessBase
    {
        public SystemUserFavoriteMenu() : base("System_User_FavoriteMenu") { }

        /// <summary>
        /// 增加热门菜单
        /// </summary>
        public ReturnCode AddFavoriteMenu(long UserID, string MenuID)
        {
            // Adding an entry that already exists does nothing, and a MenuID missing from
            // System_Menu inserts no row. The menu's father ID and name are copied at the time of
            // adding.
            string sql = @"
if not exists(select 1 from System_User_FavoriteMenu where MenuID=@MenuID and UserID = @UserID)
begin
    insert into System_User_FavoriteMenu(UserID,MenuID,FatherMenuID,MenuName,CreateDateTime)
    select @UserID,MenuID,FatherMenuID,MenuName,GETDATE() from System_Menu where MenuID=@MenuID
end
";

            ParameterList pl = new ParameterList();
            pl.addParameter("@MenuID", System.Data.SqlDbType.VarChar, 100, MenuID);
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, UserID);
            return DataSource.Execute(sql, pl);
        }

        /// <summary>
        /// 删除热门菜单
        /// </summary>
        public ReturnCode DeleteFavoriteMenu(long UserID, string MenuID)
        {
            string sql = "delete System_User_FavoriteMenu where MenuID=@MenuID and UserID=@UserID";
            ParameterList pl = new ParameterList();
            pl.addParameter("@MenuID", System.Data.SqlDbType.VarChar, 100, MenuID);
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, UserID);
            return DataSource.Execute(sql, pl);
        }

        /// <summary>
        /// 获取热门菜单
        /// </summary>
        public DataTable GetFavoriteMenu(long UserID)
        {
            // The inner join drops entries whose menu no longer exists in System_Menu. The oldest
            // additions come first, and the menu fields come from the current System_Menu row, not
            // from the stored copy.
            string sql = @"select m.*,a.CreateDateTime from System_User_FavoriteMenu a WITH(NOLOCK) ,System_Menu m  WITH(NOLOCK) where a.MenuID = m.MenuID and a.UserID=@UserID 
order by a.CreateDateTime
";
            ParameterList pl = new ParameterList();
            pl.addParameter("@UserID", System.Data.SqlDbType.BigInt, 0, UserID);
            var dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            return dt;
        }
    }
}
