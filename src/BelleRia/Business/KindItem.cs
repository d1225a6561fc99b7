/*
 * Builds the menu tree from the cached Kind table. KindTree's constructor reads that table from
 * Runtime.Buffer and turns each row into a KindItem. Layer 0 or 1 rows go under a blank root, and
 * deeper rows go under the node whose KindId equals their Parent column. getChildById and
 * getChildByUrl then find menu entries by id or by page address, searching only below the node
 * they are called on.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using BelleRia.Base;

namespace BelleRia.Business
{
	/// <summary>
	/// 目录菜单节点
	/// </summary>
	public class KindItem
	{		
		/// <summary>
		/// 构造函数
		/// </summary>
		public KindItem()
		{
			
		}

		public KindItem(DataRow dr)
		{
			this.id = PublicFuction.CNullToInt(dr["ID"]);
			this.kindId = PublicFuction.CNullToStr(dr["KindId"]);
			this.kindName = PublicFuction.CNullToStr(dr["KindName"]);
			this.pageUrl = PublicFuction.CNullToStr(dr["PageURL"]);
			this.layer = PublicFuction.CNullToInt(dr["Layer"]);
			this.isLeaf = PublicFuction.CNullToStr(dr["IsLeaf"]);
			this.flag = PublicFuction.CNullToStr(dr["Flag"]);
			this.parent = PublicFuction.CNullToStr(dr["Parent"]);
			// Every node loaded from a row starts with MenuRight "0000"; only the MenuRight setter
			// changes it.
			this.kindRight = "0000";
		}

		/// <summary>
		/// 菜单序列号
		/// </summary>
		public string KindId
		{
            get { return this.kindId; }
		}

	
		/// <summary>
		/// 菜单显示文本
		/// </summary>
        public string KindName
		{
            get { return this.kindName; }
		}


		/// <summary>
		/// 对应链接
		/// </summary>
		public string PageUrl
        {
            get { return this.pageUrl; }
        }


		/// <summary>
		/// 目录层次
		/// </summary>
		public int Layer
        {
            get { return this.layer; }
        }

        /// <summary>
        /// 是否叶节点
        /// </summary>
        public bool IsLeaf
        {
            // True only when the stored flag is exactly "1".
            get { return this.isLeaf.Equals("1"); }
        }


		/// <summary>
		/// 对应标识
		/// </summary>
		public string Flag
        {
            get { return this.flag; }
        }

		/// <summary>
		/// 父类节点
		/// </summary>
        public string Parent
        {
            get { return this.parent; }
        }

        /// <summary>
        /// 菜单权限
        /// </summary>
        public string MenuRight
		{
            get { return this.kindRight; }
            set { this.kindRight = value; }
		}

        /// <summary>
        /// 获取子节点
        /// </summary>
        public KindItem[] Childs
        {
            get
            {
                KindItem[] items = new KindItem[childs.Count];
                childs.CopyTo(items);
                return items;
            }
        }

        /// <summary>
        /// 添加子节点
        /// </summary>
        /// <param name="item">节点</param>
        public void addChild(KindItem item)
        {
            childs.Add(item);
        }

        /// <summary>
        /// Children in insertion order; Childs returns a copy.
        /// </summary>
        private ArrayList childs = new ArrayList();
        private int id;

        private string kindId;

        private string kindName;

        private string pageUrl;

        private int layer;
        private string isLeaf;
        private string kindRight;
       
        /// <summary>
        /// 从子节点中查找指定Id的对象
        /// </summary>
        /// <param name="kindId">序列号</param>
        /// <returns>找到的对象</returns>
        public KindItem getChildById(string kindId)
        {
            // Depth-first over descendants: a child matching kindId is returned. Otherwise the
            // search descends into that child only when its IsLeaf flag is not "1", so children
            // added under a node marked as a leaf are never reached.
            KindItem item = null;

            for (int i = 0; i < childs.Count; i++)
            {
                if (Childs[i].KindId.Equals(kindId)) item = Childs[i];
                else if (!Childs[i].IsLeaf)
                {
                    item = Childs[i].getChildById(kindId);
                }
                // Breaking on the first hit keeps later siblings from overwriting it with null.
                if (item != null)
                {
                    break;
                }
            }
            return item;
        }

        /// <summary>
        /// 根据url查找当前节点
        /// </summary>
        /// <param name="url">url</param>
        /// <returns>找到的对象</returns>
        public KindItem getChildByUrl(string url)
        {
            // Same walk and leaf rule as getChildById, but compares PageURL with an ordinal,
            // case-sensitive string.Equals, so url must match the stored text exactly.
            KindItem item = null;

            for (int i = 0; i < childs.Count; i++)
            {
                if (Childs[i].pageUrl.Equals(url)) item = Childs[i];
                else if (!Childs[i].IsLeaf)
                {
                    item = Childs[i].getChildByUrl(url);
                }
                if (item != null)
                {
                    break;
                }
            }
            return item;
        }
        private string flag;
        private string parent;
	}

	/// <summary>
	/// 目录树，从缓存中读取目录数据
	/// </summary>
	public class KindTree
	{
		private KindItem root = new KindItem();

		public KindTree()
		{
			load();
		}

        /// <summary>
        /// 得到根节点
        /// </summary>
        public KindItem Root
        {
            get { return root; }
        }

		/// <summary>
		/// 加载目录树
		/// </summary>
        public void load()
		{
            KindItem item = null;
            // The table comes from the runtime buffer, not a query here. A null table leaves the
            // root empty.
            DataTable table = Runtime.Buffer.getBuffer(SysBuffer.BufferType.Kind);
            if (table== null) return;
            int count = table.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                DataRow dr = table.Rows[i];
                item = new KindItem(dr);
                // Rows with Layer 0 or 1 are top-level menu entries.
                if (item.Layer <= 1)
                {
                    root.addChild(item);
                }
                else
                {
                    // The parent must already be in the tree, so buffered rows have to list
                    // parents first. A row whose parent is not found is dropped without error.
                    KindItem fatherKind = root.getChildById(dr["Parent"].ToString());
                    if (fatherKind != null)
                    {
                        fatherKind.addChild(item);
                    }
                }
            }
		}	
    }
}
