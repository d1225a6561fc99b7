/*
 * Maintains per-company, per-system menu permissions in system_CompanyPermission and the IsFlag
 * markers on Service_ServerUpgradeConfig. batchSet resets the config flags for a company and
 * system, then walks a menu tree depth first through addItem, upserting or deleting one permission
 * row per item. The other path starts from an upgrade-config row ID. QueryPermission reads the
 * permissions for that row's company and system, updateIsFlag sets the flag in both tables, and
 * UpdateFromTargetMenu replaces the whole permission set inside one transaction with rows parsed
 * from a client string.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using BelleRia.Base;
using BelleRia.Business;

namespace BelleRia.Ado
{
    public class system_CompanyPermission : BusinessBase
    {
        public system_CompanyPermission()
            : base("system_CompanyPermission")
        {
        }


        /// <summary>
        /// 批量设置公司权限
        /// </summary>
        /// <param name="CompanyID"></param>
        /// <param name="SystemID"></param>
        /// <param name="tree"></param>
        /// <returns></returns>
        public int batchSet(string CompanyID, string SystemID, MenuTree tree)
        {
            int count = 0;
            MenuItem root=tree.Root;
            // Only Service_ServerUpgradeConfig is reset to 0 here. Permission rows receive IsFlag
            // 0 one at a time as addItem updates or inserts them.
            updateIsFlag(CompanyID, SystemID, 0);
            // Recursion starts at the root with a count of 0. The total counts every row written
            // or deleted and is shown in the popup, while the method returns 100 whatever the
            // count.
            count=addItem(CompanyID, SystemID,root, count);
            PublicFuction.PopMsg("成功设置" + count + "条记录!");
            return 100;
        }

        private static string ToText(object value)
        {
            return value == null ? "" : value.ToString();
        }

        /// <summary>
        /// Handles one item, then its children, threading the running count through code. Each call
        /// runs its own SQL batch with its own parameter list, and because Execute follows the
        /// child loop, children are written before their parent. An item with an empty MenuId or a
        /// null MenuRight is skipped, but its children are still visited.
        /// </summary>
        private int addItem(string CompanyID, string SystemID, MenuItem item,int code)
        {
            StringBuilder str = new StringBuilder();
            ParameterList pTmp = new ParameterList();
            int i=code;
            if (item != null)
            {
                if (item.MenuId != null && !item.MenuId.Equals(""))
                {
                    if (item.MenuRight != null)
                    {
                        pTmp.addParameter("@CompanyID", ToText(CompanyID));
                        pTmp.addParameter("@SystemID", ToText(SystemID));
                        pTmp.addParameter("@MenuId", item.MenuId);

                        // A right string of five or six zeros means no rights, so the row for this
                        // menu is deleted instead of stored; deletes still add one to the count.
                        if (item.MenuRight.Equals("00000") || item.MenuRight.Equals("000000"))
                        {
                            str.Append(" IF @MenuId IN (SELECT MenuId FROM " + TableName + " WHERE CompanyID = @CompanyID and SystemID = @SystemID)  \n DELETE " + TableName + " WHERE CompanyID = @CompanyID and SystemID = @SystemID AND menuId = @MenuId \n");
                        }
                        else
                        {
                            pTmp.addParameter("@MenuRight", item.MenuRight);
                            pTmp.addParameter("@MenuName", ToText(item.MenuName));
                            pTmp.addParameter("@FatherMenuID", ToText(item.ParentId));
                            pTmp.addParameter("@URL", ToText(item.Url));
                            pTmp.addParameter("@Layer", ToText(item.Layer));
                            pTmp.addParameter("@IsLeaf", (item.IsLeaf ? 1 : 0).ToString());
                            pTmp.addParameter("@IconIndex", ToText(item.IconIndex));
                            pTmp.addParameter("@HotKey", ToText(item.HotKey));
                            pTmp.addParameter("@IsSys", ToText(item.IsSys));
                            pTmp.addParameter("@ModeType", ToText(item.ModeType));
                            pTmp.addParameter("@FatherModuleID", ToText(item.FatherModuleID));
                            // An empty OrderId gets no parameter, and the INSERT writes a literal
                            // NULL for OrderID instead. The UPDATE branch changes only menuRight
                            // and IsFlag, so the descriptive columns keep their stored values.
                            if (item.OrderId != "")
                                pTmp.addParameter("@OrderID", ToText(item.OrderId));

                            str.Append(" IF Exists(SELECT MenuId FROM " + TableName + " WHERE CompanyID = @CompanyID and SystemID = @SystemID and MenuID=@MenuId ) \n  UPDATE " + TableName + " SET menuRight = @MenuRight,IsFlag= 0 WHERE CompanyID = @CompanyID and SystemID = @SystemID AND menuId = @MenuId \n ELSE \n  INSERT INTO " + TableName + "(CompanyID,SystemID,menuId,menuRight,IsFlag,MenuName,FatherMenuID,URL,Layer,IsLeaf,IconIndex,OrderID,HotKey,IsSys,ModeType,FatherModuleID)" +
                                " VALUES (@CompanyID,@SystemID,@MenuId,@MenuRight,0," +
                                "@MenuName,@FatherMenuID,@URL,@Layer,@IsLeaf," +
                                "@IconIndex," + (item.OrderId == "" ? "NULL" : "@OrderID") + ",@HotKey," +
                                "@IsSys,@ModeType,@FatherModuleID) \n");
                        }
                        i++;
                    }
                }
                for (int j = 0; j < item.Childs.Length; j++)
                {
                    i = addItem(CompanyID, SystemID, item.Childs[j], i);
                }
            }

            // Nothing runs for a null or skipped item, since no statement was appended.
            if (str.Length > 0)
                DataSource.Execute(str.ToString(), pTmp);
            return i;
        }


        /// <summary>
        /// 查询某公司授予升级服务器的权限
        /// </summary>
        /// <param name="id">升级服务器配置ID</param>
        /// <returns></returns>
        public DataTable QueryPermission( string id)
        {
            // Returns the permission rows of the company and system named by the upgrade-config
            // row with this ID, sorted by MenuID. An unknown ID yields an empty table because the
            // WHERE on b.ID drops every unmatched row.
            ParameterList pTmp = new ParameterList();
            pTmp.addParameter("@ID", id);
            string sql = "select a.MenuID,a.MenuName,a.FatherMenuID,a.URL,a.Layer,a.IsLeaf,a.IconIndex,a.OrderID,a.HotKey,a.IsSys,a.ModeType,a.FatherModuleID " +
             " from system_CompanyPermission a "+
             " left join Service_ServerUpgradeConfig b on a.CompanyID = b.CompanyID and a.SystemID = b.SystemID " +
             " where b.ID = @ID order by a.MenuID ";
            DataTable table = new DataTable();
            DataSource.Query(sql, pTmp, table);
            return table;
        }


        /// <summary>
        /// Looks up the company and system from the config row, then sets the same IsFlag on that
        /// row and on every permission row of the pair. The flag is written into the SQL text as a
        /// number.
        /// </summary>
        public ReturnCode updateIsFlag(string id, int IsFlag)
        {
            ParameterList pTmp = new ParameterList();
            pTmp.addParameter("@ID", id);
            string sql = " declare @CompanyID int ,@SystemID int \n "+                
                " select @CompanyID = CompanyID,@SystemID = SystemID from Service_ServerUpgradeConfig where  ID = @ID \n "+
                " update Service_ServerUpgradeConfig set IsFlag= "+IsFlag+" where  ID = @ID \n "+
                " update system_CompanyPermission set IsFlag= " + IsFlag + " where CompanyID = @CompanyID and SystemID =@SystemID";
            return DataSource.Execute(sql, pTmp);
        }

        /// <summary>
        /// Unlike the ID-based overload, this one changes only Service_ServerUpgradeConfig,
        /// covering every row for the pair, and leaves system_CompanyPermission untouched.
        /// </summary>
        public ReturnCode updateIsFlag( string CompanyID,string SystemID,int IsFlag)
        {
            ParameterList pTmp = new ParameterList();
            pTmp.addParameter("@CompanyID", ToText(CompanyID));
            pTmp.addParameter("@SystemID", ToText(SystemID));
            string sql = " update Service_ServerUpgradeConfig set IsFlag= " + IsFlag + " where  CompanyID = @CompanyID and SystemID = @SystemID \n";
            return DataSource.Execute(sql, pTmp);
        }


        /// <summary>
        /// 从目标菜单中选取权限
        /// </summary>
        /// <param name="id"></param>
        /// <param name="returnValues"></param>
        public ReturnCode UpdateFromTargetMenu(string id, string returnValues)
        {
            // Expects exactly four parts separated by '&' and returns Code -100 otherwise. Part 1
            // carries the column list and part 2 the row values; each is unescaped twice and then
            // URL-decoded.
            ReturnCode ret = new ReturnCode();
            string[] arrayReturnValues = returnValues.Split('&');
            if (arrayReturnValues.Length != 4)
            {
                ret.Code = -100;
                ret.Summary = "从客户获取到的信息中，参数个数不正确！";
                return ret;
            }

            //子功能菜单字段
            string childmenu = HttpUtility.UrlDecode(PublicFunction.unescape(PublicFunction.unescape(arrayReturnValues[1]))).Split('=')[1]; //子菜单
            // The first six characters of the decoded part are dropped before the rows, separated
            // by '§', are read.
            string value = HttpUtility.UrlDecode(PublicFunction.unescape(PublicFunction.unescape(arrayReturnValues[2]))).Substring(6); //MenuID赋值
            string[] Childmenulist = value.Split('§');
            string[] arrayChildmenu = childmenu.Split('∝');
            StringBuilder strSqlInsertCompanyPermission = new StringBuilder(); //插入CompanyMenuRights
            StringBuilder strtmp01 = new StringBuilder();
            for (int i = 0; i < arrayChildmenu.Length; i++)
            {
                // Each column name is bracketed with any ']' doubled. For example, MenuID∝MenuName
                // becomes [MenuID],[MenuName] once the trailing comma is removed below.
                strtmp01.Append("[" + arrayChildmenu[i].ToString().Replace("]", "]]") + "],");
            }
            if (strtmp01.ToString().Length > 0)
                strtmp01.Remove(strtmp01.ToString().Length - 1, 1);
            for (int i = 0; i < Childmenulist.Length; i++)
            {
                StringBuilder strtmp02 = new StringBuilder();
                string[] strlist = Childmenulist[i].Split('∝');
                for (int j = 0; j < strlist.Length; j++)
                {
                    // Empty values become SQL null. Other values are quoted, with '※' turned back
                    // into '?', '卐' into '&' and single quotes doubled, so the row M01∝∝Tom's
                    // gives 'M01',null,'Tom''s'. Each row needs as many values as there are
                    // columns.
                    if (strlist[j].ToString().Equals(""))
                        strtmp02.Append("null,");
                    else
                        strtmp02.Append("'" + strlist[j].ToString().Replace("※", "?").Replace("卐", "&").Replace("'", "''") + "',");
                }

                if (strtmp02.ToString().Length > 0)
                    strtmp02.Remove(strtmp02.ToString().Length - 1, 1);
                strSqlInsertCompanyPermission.Append(" insert into system_CompanyPermission(CompanyID,SystemID,menuRight,IsFlag, ");
                strSqlInsertCompanyPermission.Append(strtmp01);
                // Every inserted row gets menuRight '11111' and IsFlag 1, whatever the client
                // sent.
                strSqlInsertCompanyPermission.Append(" ) values (@CompanyID,@SystemID,'11111',1, ");
                strSqlInsertCompanyPermission.Append(strtmp02);
                strSqlInsertCompanyPermission.Append(" ) \n ");
            }
            ParameterList pTmp = new ParameterList();
            pTmp.addParameter("@ID", id);
            // The delete of all rows for the pair and the inserts share one transaction, so a
            // failing insert also rolls back the delete. On error the batch selects -100 as Code
            // instead of raising.
            string sql = "begin try \n begin transaction \n declare @CompanyID int " +
                " declare @SystemID int " +
                " select @CompanyID=CompanyID,@SystemID=SystemID from Service_ServerUpgradeConfig where ID = @ID \n" +
                " delete from system_CompanyPermission where CompanyID = @CompanyID and SystemID =@SystemID \n " +
                strSqlInsertCompanyPermission.ToString() + " \n " +
                " commit transaction \n " +
                " end try \n " +
                " begin catch \n " +
                " select -100 as Code \n " +
                " rollback transaction \n" +
                " end catch \n ";
           return DataSource.Execute(sql, pTmp);
        }

    }
}
