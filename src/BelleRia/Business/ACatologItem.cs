/*
 * Builds an in-memory tree of archive catalog entries from Administration_Archives. ACatologTree's
 * constructor runs one query and turns each row into an ACatologItem. Each item is hung under the
 * node whose ArchivesId equals the row's parent id, found by a depth-first getById search from a
 * blank root. Rows whose parent is not found go directly under the root. getItem then flattens any
 * subtree into a list in pre-order.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using BelleRia.Base;

namespace BelleRia.Business
{
	/// <summary>
	/// 目录树节点
	/// </summary>
	public class ACatologItem 
	{
		#region 字段属性

		/// <summary>
		/// 公文ID
		/// </summary>
		private long id;

		/// <summary>
		/// 公文ID
		/// </summary>
		private long archivesId;

		/// <summary>
		/// 公文名称
		/// </summary>
		private string archivesName;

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
		/// 摘要
		/// </summary>
		private string summary;
		#endregion

        /// <summary>
        /// Children in insertion order. Only addChild writes here, and Childs hands out a copy.
        /// </summary>
        private ArrayList childs = new ArrayList();

		public ACatologItem ()
		{

		}
		
		/// <summary>
		/// The row must contain ID, ArchivesId, ArchivesName, FatherArchivesID, Layer, IsLeaf and
		/// Summary; each is converted with the PublicFuction null helpers.
		/// </summary>
		public ACatologItem (DataRow dr)
		{
			this.id = PublicFuction.CNullToInt64(dr["ID"]);
			this.archivesId = PublicFuction.CNullToInt64(dr["ArchivesId"]);
			this.archivesName = PublicFuction.CNullToStr(dr["ArchivesName"]);
			this.parentId =  PublicFuction.CNullToInt64(dr["FatherArchivesID"]);
			this.layer = PublicFuction.CNullToInt(dr["Layer"]);
			this.isLeaf = PublicFuction.CNullToStr(dr["IsLeaf"]);
			this.summary = PublicFuction.CNullToStr(dr["Summary"]);
		}

		#region 字段ToString 属性
		public long ArchivesId
		{
			get
			{	
				return archivesId;
			}
		}
        /// <summary>
        /// 公文名称
        /// </summary>
		public string ArchivesName
		{
			get
			{	
				return archivesName;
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
		/// <summary>
		/// True only when the stored flag is exactly the string "1"; null or any other text gives
		/// false.
		/// </summary>
		public bool IsLeaf
		{
			get
			{	
				return isLeaf != null ? isLeaf.Equals("1") : false;
			}
		}
		public string Summary
		{
			get
			{	
				return summary;
			}
		}
		/// <summary>
		/// Returns a fresh array on each call, so changing it does not alter the node's children;
		/// use addChild for that.
		/// </summary>
		public ACatologItem[] Childs
		{
			get
			{
                ACatologItem[] items = new ACatologItem[childs.Count];
				childs.CopyTo(items);
				return items;
			}
		}

        public void addChild(ACatologItem item) 
        {   
            childs.Add(item);
        }
		#endregion

        /// <summary>
        /// Depth-first pre-order search on ArchivesId: this node first, then each child's subtree
        /// in order. Returns the first match, or null if none. The blank root has ArchivesId 0, so
        /// a lookup for 0 returns the root itself.
        /// </summary>
        public ACatologItem getById(long archivesId) 
        {
            ACatologItem item = null;
            if (ArchivesId.Equals(archivesId)) return this;
            foreach (ACatologItem child in Childs) {
                item = child.getById(archivesId);                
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
	public class ACatologTree
	{
		private ACatologItem root = new ACatologItem();
		
		public ACatologTree()
		{
			load();
		}

		public ACatologItem Root
		{
			get{return root;}
		}

		public void load()
		{
            ACatologItem item=null;
            // Layer is shifted down by one and rows come sorted by it, so parent rows are attached
            // before the children that look for them.
            string strSql = " SELECT ID,ArchivesID, ArchivesName,FatherArchivesID,Layer-1 AS Layer,IsLeaf,Summary from Administration_Archives where layer>0 order by Layer ";
            DataTable table = new DataTable();
            DataSource.Query(strSql,null ,table);
            if (table == null) return;
            foreach (DataRow dr in table.Rows)
            {
                item = new ACatologItem(dr);
                // A row whose shifted Layer is 0 goes under the root, as does any row whose parent
                // is not yet in the tree. Example: a row with FatherArchivesID 7 goes under the
                // node with ArchivesId 7 if that node was loaded earlier, otherwise under the
                // root.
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
        /// <summary>
        /// Appends item, then recursively all its descendants in pre-order. The list is not cleared
        /// first, so results add to what it already holds.
        /// </summary>
        public void getItem(ACatologItem item,ArrayList list)
        {
            list.Add(item);
            ACatologItem[] items = item.Childs;
            foreach (ACatologItem a in items)
            {
                getItem(a,list);
            }

        }
	}
}
