/*
 * Supplies department data to web pages, both as dropdown lists from system_department and as
 * trees of DepartmentItem nodes. Department's three select methods query departments sorted by
 * OrderStr and append one ListItem per row, with AncestorName as text and departmentid as value.
 * Each then adds a trailing placeholder with value "0" and selects either the given default or
 * that placeholder; they differ in how rows are filtered. DepartmentTree, DepartmentTree1 and
 * DepartmentTreeDoc each load rows from an Ado.SystemDepartment query in their constructor and
 * hang them under a blank root. They answer id lookups through the root's recursive getChildById.
 */
using System;
using System.Web.UI.WebControls; 
using System.Data .SqlClient ;
using System.Collections;
using System.Data;
using BelleRia.Base;
using System.Web ;

namespace BelleRia.Business 
{
	/// <summary>
	/// Department 的摘要说明。
	/// </summary>
	public class Department
	{


		public Department()
		{
			
		}
        /// <summary>
        /// 部门的下拉框列表.无权限控制
        /// </summary>
        /// <param name="ddlTmp">ddlTmp的显示名称为AncestorName，及层次浏览</param>
        /// <param name="General">默认值</param>
        public void DepSelect(System.Web.UI.WebControls.ListControl ddlTmp, string General)
        {
            DataTable DT = new DataTable();
            DataTable dtDep = new DataTable();
            // Only departments with Status 1 are listed, in OrderStr order.
            string strSql = "Select  *  from system_department  where Status IN(1) \n order by OrderStr";
            DataSource.Query(strSql, null, dtDep);
             
            depList.Clear();
            // The loop condition also guards against a null table or row collection, which yields
            // no department items instead of an exception. Items are appended to whatever the
            // control already holds; it is not cleared.
            for (int i = 0;dtDep !=null && dtDep.Rows !=null &&  i < dtDep.Rows.Count; i++)
            {
                string logOpr = dtDep.Rows[i]["AncestorName"].ToString();
                string logOprValue = dtDep.Rows[i]["departmentid"].ToString();
                ddlTmp.Items.Add(new ListItem(logOpr, logOprValue));
            }

            // The placeholder is added after the departments, so it is always the last entry.
            ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
            // A null or empty default selects the placeholder. Otherwise General should be one of
            // the loaded departmentid values or "0", because ListControl does not accept a
            // SelectedValue that matches no item.
            if (General != null && !General.Equals(""))
            {
                ddlTmp.SelectedValue = General;
            }
            else
            {
                ddlTmp.SelectedValue = "0";
            }
        }
        /// <summary>
        /// Created with each Department instance, so constructing a Department runs
        /// DepartmentTree.load and its database query.
        /// </summary>
        DepartmentTree depTree = new DepartmentTree();
        /// <summary>
        /// Filled by addTree; each select method empties it before filling the control.
        /// </summary>
        ArrayList depList = new ArrayList();
        /// <summary>
        /// Adds every descendant of item to depList, but not item itself, placing each child after
        /// its own descendants. Example: A with child B, and B with child C, gives depList [C, B].
        /// </summary>
        public void addTree(DepartmentItem item)
        {
            DepartmentItem[] childs = item.Childs;
           
            for (int i = 0; i < childs.Length; i++)
            {
                addTree(childs[i]);
                depList.Add(childs[i]);
            }
        }

        public void userSelect(string departmentId, System.Web.UI.WebControls.ListControl ddlTmp)
        {
            
        }

        /// <summary>
        /// 文档中心部门的下拉框列表.有权限控制
        /// </summary>
        /// <param name="ddlTmp">ddlTmp的显示名称为AncestorName，及层次浏览</param>
        /// <param name="General">默认值</param>
        public void DocDepSelect(System.Web.UI.WebControls.ListControl ddlTmp, string General, string userid)
        {
            DataTable DT = new DataTable();
            DataTable dtDep = new DataTable();
            // First query fetches the user's DocDepartmentsID entry. The user id passes through
            // CStrToSqlStr before going into the quoted literal.
            string strSql = "select DocDepartmentsID from System_UserPermission where userid='" + PublicFuction.CStrToSqlStr(userid) + "'";
            DataSource.Query(strSql, null, DT);
            // If the first row holds a non-blank DocDepartmentsID, it is inserted as-is into an IN
            // list, so it must be a comma-separated list of department ids such as 3,5,9. With no
            // permission row or a blank value, only 1=1 remains and every department is listed,
            // with no Status filter.
            strSql = "select  *  from system_department \r\n where 1=1 " + (DT!=null && DT.Rows !=null && DT.Rows.Count > 0 && DT.Rows[0]["DocDepartmentsID"].ToString().Trim().Length > 0  ?  "  And departmentid in (" + DT.Rows[0]["DocDepartmentsID"].ToString() + " )": "" )   + " \r\n order by OrderStr";
            DataSource.Query(strSql, null, dtDep);
            
            depList.Clear();
            for (int i = 0; dtDep !=null && dtDep.Rows!=null && i < dtDep.Rows.Count; i++)
            {
                string logOpr = dtDep.Rows[i]["AncestorName"].ToString();
                string logOprValue = dtDep.Rows[i]["departmentid"].ToString();
                ddlTmp.Items.Add(new ListItem(logOpr, logOprValue));
            }

            ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
            if (General != null && !General.Equals(""))
            {
                ddlTmp.SelectedValue = General;
            }
            else
            {
                ddlTmp.SelectedValue = "0";
            }
        }

        /// <summary>
        /// 当前用户管理部门的下拉框列表.有权限控制
        /// </summary>
        /// <param name="ddlTmp">ddlTmp的显示名称为AncestorName，及层次浏览</param>
        /// <param name="General">默认值</param>
        public void DepSelect(System.Web.UI.WebControls.ListControl ddlTmp, string General, string userid)
        {
            DataTable dtDep = new DataTable();
            // The filter comes from the ManageDepartmentsID session value, which needs a current
            // HttpContext with a session. A missing or blank value lists all departments.
            // Otherwise the trimmed value goes into an IN list and must be comma-separated ids.
            string strSql = "select  *  from system_department \r\n where 1=1 " + (HttpContext.Current.Session["ManageDepartmentsID"] != null && HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim().Length > 0 ? " And DepartmentID IN(" + HttpContext.Current.Session["ManageDepartmentsID"].ToString().Trim() + ") \n" : string.Empty)  + " order by OrderStr";
            DataSource.Query(strSql, null, dtDep);
            depList.Clear();
            for (int i = 0; dtDep != null && dtDep.Rows != null && i < dtDep.Rows.Count; i++)
            {
                string logOpr = dtDep.Rows[i]["AncestorName"].ToString();
                string logOprValue = dtDep.Rows[i]["departmentid"].ToString();
                ddlTmp.Items.Add(new ListItem(logOpr, logOprValue));
            }

            ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
            if (General != null && !General.Equals(""))
            {
                ddlTmp.SelectedValue = General;
            }
            else
            {
                ddlTmp.SelectedValue = "0";
            }
        }

    }

	/// <summary>
	/// 部门树节点
	/// </summary>
	public class DepartmentItem
	{
        /// <summary>
        /// 从数据行中转换为本类
        /// </summary>
        /// <param name="dr"></param>
        public DepartmentItem(DataRow dr)
        {
            this.id = PublicFuction.CNullToInt(dr["ID"]);
            this.departmentId = PublicFuction.CNullToStr(dr["DepartmentID"]);
            this.departmentName = PublicFuction.CNullToStr(dr["DepartmentName"]);
            // FatherDepartmentID becomes ParentId, which the tree loaders and findParentById use
            // to link a node to its parent.
            this.fatherDepartmentId = PublicFuction.CNullToStr(dr["FatherDepartmentID"]);            
            this.userId = PublicFuction.CNullToInt64(dr["UserId"]);
            this.layer = PublicFuction.CNullToInt(dr["Layer"]);
            this.remark = PublicFuction.CNullToStr(dr["Remark"]);
        }

		private int id;

		private string departmentId;

		private string departmentName;

		private string fatherDepartmentId;

		private long userId;

		private int layer;

		private string remark;

        public DepartmentItem()
		{
			
		}

		/// <summary>
		/// 部门ID
		/// </summary>
		public int Id
		{
			get{return id;}
		}

		/// <summary>
		/// 部门ID
		/// </summary>
		public string DepartmentId
		{
			get{return departmentId;}
			set{this.departmentId = value ;}
		}

		/// <summary>
		/// 部门名称
		/// </summary>
		public string DepartmentName
		{
			get{return departmentName;}
			set{this.departmentName = value ;}
		}
         
		/// <summary>
		/// 用户登陆ID
		/// </summary>
		public long UserId
		{
			get{return userId;}
			set{this.userId = value ;}
		}

		/// <summary>
		/// 层数
		/// </summary>
		public int Layer
		{
			get{return layer;}
			set{this.layer = value ;}
		}

		

		/// <summary>
		/// 备注
		/// </summary>
		public string Remark
		{
			get{return remark;}
			set{this.remark = value ;}
		}
		/// <summary>
        /// 父节点Id
		/// </summary>
		public string ParentId
		{
			get{return fatherDepartmentId;}
            set { this.fatherDepartmentId = value; }
		}

		/// <summary>
		/// 有子部门
		/// </summary>
		public bool hasChild
		{
			// Copies the child list just to count it; true when at least one child has been added.
			get{return Childs.Length > 0;}
		}

		/// <summary>
		/// 得到子节点
		/// </summary>
		public  DepartmentItem[] Childs
		{
			get
			{
                DepartmentItem[] items = new DepartmentItem[childs.Count];
				childs.CopyTo(items);
				return items;
			}
		}

        /// <summary>
        /// Children in insertion order, written only through addChild.
        /// </summary>
        private ArrayList childs = new ArrayList();
        /// <summary>
        /// 添加子节点
        /// </summary>
        /// <param name="item">部门树节点</param>
        public void addChild(DepartmentItem item) 
        {   
            childs.Add(item);
        }

        /// <summary>
        /// 根据部分Id 从子节点中得到部门节点
        /// </summary>
        /// <param name="departmentId">部门Id</param>
        /// <returns>部门节点</returns>
        public  DepartmentItem getChildById(string departmentId) 
        {
            // Searches only this node's descendants, never this node. Each child is tested on
            // DepartmentId; a child that doesn't match but has children has its subtree searched.
            // The first match in depth-first order is returned, or null if none.
            DepartmentItem item = null;
            
            for (int i = 0; i < childs.Count; i++) 
            {
                if (Childs[i].DepartmentId.Equals(departmentId)) item = Childs[i];
                else if (Childs[i].hasChild) {
                    item = Childs[i].getChildById(departmentId); 
                }
                // Stopping here matters: without it, a later sibling's subtree search would
                // overwrite the found node, possibly with null.
                if (item != null) {
                    break;
                }
            }
            return item;
        }        
	}

	/// <summary>
	/// 部门树
	/// </summary>
	public class DepartmentTree
	{
        /// <summary>
        /// Blank placeholder root. getChildById never tests the node it is called on, so the root
        /// itself is never returned.
        /// </summary>
        private DepartmentItem root = new DepartmentItem();
		
		public DepartmentTree()
		{
			load();
		}

		public DepartmentItem Root
		{
			get{return this.root;}
		}
		
		/// <summary>
		/// 加载部门树，按有权限的方式加载
		/// </summary>
		public void load()
		{
            Ado.SystemDepartment dep=new Ado.SystemDepartment();
            // Rows come from findAllPower; an empty table leaves the root without children.
            System.Data.DataTable depTable = dep.findAllPower();
            DepartmentItem item = null;
            if (depTable.Rows.Count == 0) return;
            
            int count = depTable.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                DataRow dr = depTable.Rows[i];
                item = new DepartmentItem(dr);
                
                // Every row goes directly under the root, whatever its Layer or
                // FatherDepartmentID. The tree is therefore one level deep, and lookups scan the
                // rows in query order.
                root.addChild(item);
            }
		}

		/// <summary>
		/// 根据部门Id来查找
		/// </summary>
		/// <param name="departmentId">部门Id</param>
		/// <returns>部门对象</returns>
		public DepartmentItem findById(string departmentId)
		{
            return this.root.getChildById(departmentId);
		}

		/// <summary>
		/// 根据部门ID来查找父部门
		/// </summary>
		/// <param name="departmentId">部门Id</param>
		/// <returns>部门对象</returns>
        public DepartmentItem findParentById(string departmentId)
        {
            // Finds the department, then looks up its ParentId in the same tree. Returns null when
            // either lookup fails, so a department whose parent was not loaded yields null.
            DepartmentItem item = root.getChildById(departmentId);
            if (item != null)
                return root.getChildById(item.ParentId);
            else return null;
        }
	}

    public class DepartmentTree1
    {
        private DepartmentItem root = new DepartmentItem();

        public DepartmentTree1()
        {
            load();
        }
        /// <summary>
        /// This overload builds the tree with loadStatus, whose rows come from
        /// findAllNoPowerNoStatus, instead of load.
        /// </summary>
        public DepartmentTree1(int Status)
        {
           loadStatus();
        }

		public DepartmentItem Root
		{
			get{return this.root;}
		}
        /// <summary>
        /// 表示所有部门
        /// </summary>
        public void load()
        {
            Ado.SystemDepartment dep = new Ado.SystemDepartment();
            // Rows come from findAllNoPower.
            System.Data.DataTable depTable = dep.findAllNoPower();
            DepartmentItem item = null;
            if (depTable.Rows.Count == 0) return;

            int count = depTable.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                DataRow dr = depTable.Rows[i];
                item = new DepartmentItem(dr);
                // Layer 1 rows are top-level. Every other row goes under the node whose
                // DepartmentId equals its FatherDepartmentID. That parent must already be in the
                // tree, because the lookup result is used without a null check, so rows must list
                // each parent before its children.
                if (item.Layer == 1)
                {
                    root.addChild(item); //得到第一层部门
                }
                else
                {
                    root.getChildById(dr["FatherDepartmentID"].ToString()).addChild(item); //遍历所有部门

                }
            }
        }

        /// <summary>
        /// 表示启用状态的部门树
        /// </summary>
        public void loadStatus()
        {
            Ado.SystemDepartment dep = new Ado.SystemDepartment();
            // Same nesting rule and parent-before-child requirement as load, with rows from
            // findAllNoPowerNoStatus.
            System.Data.DataTable depTable = dep.findAllNoPowerNoStatus();
            DepartmentItem item = null;
            if (depTable.Rows.Count == 0) return;

            int count = depTable.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                DataRow dr = depTable.Rows[i];
                item = new DepartmentItem(dr);
                if (item.Layer == 1)
                {
                    root.addChild(item); //得到第一层部门
                }
                else
                {
                    root.getChildById(dr["FatherDepartmentID"].ToString()).addChild(item); //遍历当前部门

                }
            }
        }

        public DepartmentItem findById(string departmentId)
        {
            return root.getChildById(departmentId);
        }
        /// <summary>
        /// Same two-step lookup as DepartmentTree.findParentById: find the node, then find its
        /// ParentId; null if either is missing.
        /// </summary>
        public DepartmentItem findParentById(string departmentId)
        {
            DepartmentItem item = root.getChildById(departmentId);
            if (item != null)
                return root.getChildById(item.ParentId);
            else return null;
        }
    }


    /// <summary>
    /// 部门树
    /// </summary>
    public class DepartmentTreeDoc
    {
        private DepartmentItem root = new DepartmentItem();

        public DepartmentTreeDoc()
        {
            load();
        }

        public DepartmentItem Root
        {
            get { return this.root; }
        }

        /// <summary>
        /// 加载部门树，按有权限的方式加载
        /// </summary>
        public void load()
        {
            Ado.SystemDepartment dep = new Ado.SystemDepartment();
            // Rows come from findDocPower and are nested by Layer and FatherDepartmentID as in
            // DepartmentTree1.load, with the same parent-before-child requirement.
            System.Data.DataTable depTable = dep.findDocPower();
            DepartmentItem item = null;
            if (depTable.Rows.Count == 0) return;

            int count = depTable.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                DataRow dr = depTable.Rows[i];
                item = new DepartmentItem(dr);
                if (item.Layer == 1)
                {
                    root.addChild(item); //得到第一层部门
                }
                else
                {
                    root.getChildById(dr["FatherDepartmentID"].ToString()).addChild(item); //遍历当前部门

                }
            }
        }

        /// <summary>
        /// 根据部门Id来查找
        /// </summary>
        /// <param name="departmentId">部门Id</param>
        /// <returns>部门对象</returns>
        public DepartmentItem findById(string departmentId)
        {
            return root.getChildById(departmentId);
        }

        /// <summary>
        /// 根据部门ID来查找父部门
        /// </summary>
        /// <param name="departmentId">部门Id</param>
        /// <returns>部门对象</returns>
        public DepartmentItem findParentById(string departmentId)
        {
            DepartmentItem item = root.getChildById(departmentId);
            if (item != null)
                return root.getChildById(item.ParentId);
            else return null;
        }
    }
}
