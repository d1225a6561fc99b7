/*
 * Represents the System_Directory folder hierarchy, both as an in-memory tree and as flat query
 * results. DirTree.load gets rows from a caller's SQL string, a default query, or the
 * HR_Knowledge_Dir stored procedure when given "View" or "Edit". It attaches each DirItem under
 * the node whose DirId matches its FatherDirID, found by getById from a blank root. getItem and
 * getTwoLayerItem flatten a loaded tree, while QueryKeyWords, Query and GetTreeNode return tables
 * directly without building nodes.
 */
using System;
using System.Data ;
using System.Collections;
using System.Data .SqlClient ;
using BelleRia.Base;

namespace BelleRia.Business
{
	/// <summary>
	/// 目录树节点
	/// </summary>
	public class DirItem 
	{
		#region 字段属性

		/// <summary>
		/// ID
		/// </summary>
		private long id;

		/// <summary>
		/// 目录ID
		/// </summary>
		private long dirId;

		/// <summary>
		/// 目录名称
		/// </summary>
		private string dirName;

		/// <summary>
		/// 父类目录ID
		/// </summary>
		private long parentId;

		/// <summary>
		/// 层次
		/// </summary>
		private int layer;

		/// <summary>
		/// 是否叶子节点
		/// </summary>
		private string isLeaf;

		/// <summary>
		/// 文件总数
		/// </summary>
		private int fileSum;

		/// <summary>
		/// 目录类型
		/// </summary>
		private int type;

		/// <summary>
		/// 链接ID
		/// </summary>
		private long linkId;

		/// <summary>
		/// 关键字
		/// </summary>
		private string keyWords;

		/// <summary>
		/// 摘要
		/// </summary>
		private string summary;
		#endregion

        /// <summary>
        /// Children in insertion order; Childs returns a copy, so only addChild changes them.
        /// </summary>
        private ArrayList childs = new ArrayList();

		public DirItem ()
		{

		}
		
		/// <summary>
		/// All eleven columns read here must be in the row, whichever query or procedure in
		/// DirTree.load produced it.
		/// </summary>
		public DirItem (DataRow dr)
		{
			this.id = PublicFuction.CNullToInt64(dr["ID"]);
			this.dirId = PublicFuction.CNullToInt64(dr["DirId"]);
			this.dirName = PublicFuction.CNullToStr(dr["DirName"]);
			this.parentId = PublicFuction.CNullToInt64(dr["FatherDirID"]);
			this.layer = PublicFuction.CNullToInt(dr["Layer"]);
			this.isLeaf = PublicFuction.CNullToStr(dr["IsLeaf"]);
			this.fileSum = PublicFuction.CNullToInt(dr["FileSum"]);
			this.type = PublicFuction.CNullToInt(dr["Type"]);
			this.linkId = PublicFuction.CNullToInt64(dr["LinkId"]);
			this.keyWords = PublicFuction.CNullToStr(dr["KeyWords"]);
			this.summary = PublicFuction.CNullToStr(dr["Summary"]);
        }

		#region 字段ToString 属性

		public long DirId
		{
			get
			{	
				return dirId;
			}
		}

		public string DirName
		{
			get
			{	
				return dirName;
			}
		}

		public long ParentId
		{
			get
			{	
				return parentId;
			}
		}

		public int Layer
		{
			get
			{	
				return layer;
			}
		}

		public bool IsLeaf
		{
			get
			{	
				// True only when the stored flag is exactly "1"; null or other text gives false.
				return isLeaf != null ? isLeaf.Equals("1") : false;
			}
		}

		public int FileSum
		{
			get
			{	
				return fileSum;
			}
		}

		public int Type
		{
			get
			{	
				return type;
			}
		}

		public long LinkId
		{
			get
			{	
				return linkId;
			}
		}

		public string KeyWords
		{
			get
			{	
				return keyWords;
			}
		}

		public string Summary
		{
			get
			{	
				return summary;
			}
		}

		public DirItem[] Childs
		{
			get
			{
                DirItem[] items = new DirItem[childs.Count];
				childs.CopyTo(items);
				return items;
			}
		}

        public void addChild(DirItem item) 
        {   
            childs.Add(item);
        }
		#endregion

        /// <summary>
        /// 从一个节点开始查找
        /// </summary>
        /// <param name="dirId"></param>
        /// <returns></returns>
        public DirItem getById(long dirId) 
        {
            // Pre-order depth-first search on DirId, starting with this node and returning the
            // first match or null. The blank root has DirId 0, so a search for 0 returns the root.
            DirItem item = null;
            if (DirId.Equals(dirId)) return this;
            foreach (DirItem child in Childs) {                

                item = child.getById(dirId);                
                if (item != null) {
                    return item;
                }
            }
            return item;
        }
	}

	/// <summary>
	/// 目录树
	/// </summary>
	public class DirTree
	{
		/// <summary>
		/// Blank root with DirId 0, so rows whose FatherDirID is 0 end up directly beneath it.
		/// </summary>
		private DirItem root = new DirItem();
		
		/// <summary>
		/// Leaves the tree empty until load is called.
		/// </summary>
		public DirTree()
		{
		}

        public DirTree(string sql)
        {
            this.load(sql, null);
        }

        public DirTree(string sql,string Key)
        {
            this.load(sql,Key);
        }

		public DirItem Root
		{
			get{return root;}
		}

		public void load(string tempSql ,string Key)
		{
            DirItem item=null;
            bool flag = false;
            string strSql = tempSql;
            // Without SQL text, the default query is used: directories of Type 1 or 2, with Layer
            // lowered by two and sorted by Layer then OrderStr so parents come before children.
            if (string.IsNullOrEmpty(strSql))
            {
                strSql = " SELECT  ID,DirID, DirName,FatherDirID,Layer-2 AS Layer,\n IsLeaf,FileSum,Type,LinkID,KeyWords,Summary \n FROM System_Directory \nWhere Type IN (1,2) Order By Layer,OrderStr";
                
            }  
            DataTable table = new DataTable();  
            Hashtable ht = new Hashtable();
            // @UserID comes from the current user and is only sent on the stored-procedure paths.
            // @Key is added only when a non-empty key is given.
            ht.Add("@UserID", Ado.SystemUsers.UserID);
            if (!string.IsNullOrEmpty(Key)) ht.Add("@Key", Key);
            // tempSql also acts as a mode. "View" and "Edit" call HR_Knowledge_Dir, with Edit also
            // passing @Action=Edit. Any other value is run as SQL text.
            switch (tempSql)
            {
                case "View":
                    table = GetDir(ht);
                    flag = true;
                    break;
                case "Edit":
                    ht.Add("@Action","Edit");
                    table = GetDir(ht);
                    flag = true;
                    break;
            }
            if (!flag) DataSource.Query(strSql, null, table);
            if (table == null) return;
            foreach (DataRow dr in table.Rows)
            {
                item = new DirItem(dr);
                // Attachment rule: a shifted Layer below 1, or a parent DirId not yet loaded, puts
                // the row under the root. Example: with the default query, an original Layer 3 row
                // becomes Layer 1 and goes under the node whose DirId equals its FatherDirID, if
                // that node is loaded.
                if (item.Layer < 1 || root.getById(item.ParentId) == null)
                {
                    root.addChild(item);
                }
                else
                {
                    root.getById(item.ParentId).addChild(item);
                }

            }
		}

        public  DataTable GetDir(Hashtable ht)
        {
            DataTable table = new DataTable();
            // Adds @UserID when the caller's table lacks it, then converts the table to procedure
            // parameters by key name.
            if (ht["@UserID"] == null) ht.Add("@UserID", Ado.SystemUsers.UserID);
            ParameterList pl = PublicFunction.Hashtable2Pl(ht);
            DataSource.RunProc(@"HR_Knowledge_Dir", pl, table);
            return table;
        }

        public DataTable QueryKeyWords(string KeyWords)
        {
            // Exact match on KeyWords. The value passes through CStrToSqlStr before going into the
            // quoted literal.
            string strSql = "Select A.* FROM System_Directory A \nWhere A.KeyWords='" + PublicFuction.CStrToSqlStr(KeyWords) + "' \n";
            DataTable table = new DataTable();
            DataSource.Query(strSql, null, table);
            return table;
        }

        public DataTable Query(string Condition)
        {
            // HasChild is 1 when some directory names this one as its FatherDirID. Condition is
            // appended verbatim after 1=1, so it must begin with a connector, as in " and
            // A.Type=1".
            string strSql = "Select A.*,(Case When Exists(Select Top 1 1 From System_Directory B Where B.FatherDirID=A.DirID) Then 1 Else 0 End) As HasChild  FROM System_Directory A \nWhere 1=1 \n";
            if (!string.IsNullOrEmpty(Condition))
            {
                strSql += Condition;
            }
            strSql += " Order By A.OrderStr";
            DataTable table = new DataTable();
            DataSource.Query(strSql, null, table);
            return table;
        }

        /// <summary>
        /// Appends item and all its descendants in pre-order, without clearing the list.
        /// </summary>
        public void getItem(DirItem item, ArrayList list)
        {
            list.Add(item);
            DirItem[] items = item.Childs;
            foreach (DirItem a in items)
            {
                getItem(a, list);
            }

        }

        /// <summary>
        /// Adds item, then each child followed by that child's own children, stopping two levels
        /// below item. Example: R with children A (holding A1, A2) and B gives [R, A, A1, A2, B].
        /// </summary>
        public void getTwoLayerItem(DirItem item, ArrayList list)
        {
            list.Add(item);
            DirItem[] items = item.Childs;
            foreach (DirItem a in items)
            {
                list.Add(a);
                DirItem[] items2 = a.Childs;
                foreach (DirItem b in items2)
                {
                    list.Add(b);
                }
            }

        }

        public System.Data.DataTable GetTreeNode(long parentID)
        {
            // For parent 5 this passes " and A.FatherDirID=5" as the where clause.
            return this.GetTreeNode(" and A.FatherDirID=" + parentID);
        }

        public System.Data.DataTable GetTreeNode(string where)
        {
            // The left join yields one row per child, and distinct collapses them back to one row
            // per directory. HasChildren is 1 when a child row joined. The where text is appended
            // verbatim and must start with a connector.
            string strSql = "SELECT distinct a.*,case when isnull(child.ID,0)>0 then 1 else 0 end HasChildren   \n     FROM System_Directory a \n     left join System_Directory child on a.DirID=child.FatherDirID where A.type in (1,2)  "
                           + where + " Order By A.OrderStr ";  
            System.Data.DataTable dsTree = new System.Data.DataTable();
            DataSource.Query(strSql, null, dsTree);
            return dsTree;
        }
	}
}
