/*
 * Defines Item, a catalog tree node built from a data row and linked to other nodes only through
 * addChild. FatherID and AncestorID are stored as read and are not used for linking here. Nesting
 * exists only where callers add children. getChildById searches those added descendants by ID.
 */
using System;
using System.Collections;
using BelleRia.Base;
using System.Data;

namespace BelleRia.Business
{
	/// <summary>
	/// 目录树节点项
	/// </summary>
	public class Item
	{
        private int id;

		private string code;

		private string name;

        private int fatherID;

        private int layer;

		private string orderID;

		private string remark;

		private string ancestorID;

        public Item()
		{
			
		}

		/// <summary>
		/// Reads ID, Code, CatalogName, FatherID, Layer, OrderID, AncestorID and Remark from the
		/// row; CatalogName becomes Name.
		/// </summary>
		public Item(DataRow dr)
		{
            this.id = PublicFuction.CNullToInt(dr["ID"]);
            this.code = PublicFuction.CNullToStr(dr["Code"]);
			this.name = PublicFuction.CNullToStr(dr["CatalogName"]);
            this.fatherID = PublicFuction.CNullToInt(dr["FatherID"]);
            this.layer = PublicFuction.CNullToInt(dr["Layer"]);
			this.orderID = PublicFuction.CNullToStr(dr["OrderID"]);
			this.ancestorID = PublicFuction.CNullToStr(dr["AncestorID"]);
			this.remark = PublicFuction.CNullToStr(dr["Remark"]);
		}

		/// <summary>
		/// ID
		/// </summary>
        public int ID
		{
            get { return this.id; }
		}

		/// <summary>
		/// 编码
		/// </summary>
		public string Code
		{
			get	{ return this.code;	}	
			set	{ this.code = value; }	
		}

		/// <summary>
		/// 名称
		/// </summary>
		public string Name
		{
			get	{ return this.name;	}	
			set	{ this.name = value; }	
		}

		/// <summary>
		/// 父节点ID
		/// </summary>

        public int FatherID
        {
            get { return this.fatherID;	 }	
            set { this.fatherID = value;}	
        }

		/// <summary>
		/// 层数
		/// </summary>
        public int Layer
        {
            get { return this.layer; }
            set	{ this.layer = value; }	
		}

		/// <summary>
		/// 排序
		/// </summary>
		public string OrderID
		{
            get { return this.orderID; }	
			set	{ this.orderID = value; }	
		}

		/// <summary>
		/// 祖先ID
		/// </summary>
		public string AncestorID
		{
            get { return this.ancestorID;	}	
			set	{ this.ancestorID = value; }	
		}

		/// <summary>
		/// 备注
		/// </summary>
		public string Remark
		{
			get	{ return this.remark; }	
			set	{ this.remark = value; }	
		}

        /// <summary>
        /// 有子节点
        /// </summary>
        public bool hasChild
        {
            // Copies the child list to count it; true once any child has been added.
            get { return Childs.Length > 0; }
        }

        /// <summary>
        /// 获取子节点
        /// </summary>
        public Item[] Childs
        {
            get
            {
                Item[] items = new Item[childs.Count];
                childs.CopyTo(items);
                return items;
            }
        }

        /// <summary>
        /// 添加子节点
        /// </summary>
        /// <param name="item">节点</param>
        public void addChild(Item item)
        {
            childs.Add(item);
        }

        /// <summary>
        /// Children in insertion order; Childs returns a copy.
        /// </summary>
        private ArrayList childs = new ArrayList();

        /// <summary>
        /// 从子节点中查找指定Id的对象
        /// </summary>
        /// <param name="id">序列号</param>
        /// <returns>找到的对象</returns>
        public Item getChildById(int id)
        {
            // Checks descendants only, not this node. Each child is matched on ID, and a
            // non-matching child that has children is searched recursively. The first hit in
            // depth-first order wins, or null if none.
            Item item = null;

            for (int i = 0; i < childs.Count; i++)
            {
                if (Childs[i].ID.Equals(id)) item = Childs[i];
                else if (Childs[i].hasChild)
                {
                    item = Childs[i].getChildById(id);
                }
                // The break keeps a later sibling's search from replacing a found node with null.
                if (item != null)
                {
                    break;
                }
            }
            return item;
        }
	}
}
