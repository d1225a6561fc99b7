/*
 * Runs the portal's read queries for resources and their categories through one shared
 * EntityFactory, building each SQL WHERE text by string concatenation. Values placed inside single
 * quotes first go through escape, which doubles the quotes so they stay inside the literal.
 * getResources is the core listing query, and the paging, news, maximum-id and count helpers all
 * call it, so its published-state filter applies to each of them. The category helpers walk the
 * kind tree by comparing Parent with KindId, and they return null rather than an empty array when
 * nothing matches.
 */
using System;
using System.Collections;
using Grove.ORM;
using System.Web.SessionState;
namespace BelleRia.Entities
{
	/// <summary>
	/// 门户资源工具类
	/// </summary>
	public class ResourceUtil
	{
		/// <summary>
		/// This factory is static and shared by every method here, so all queries go through the
		/// same EntityFactory instance.
		/// </summary>
		public static EntityFactory factory = new EntityFactory();

		/// <summary>
		/// Doubles each single quote, so a'b becomes a''b. Null is passed through as null, which
		/// the callers' concatenation then turns into an empty string.
		/// </summary>
		private static string escape(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// 根据栏目获取某个栏目的资源集合
		/// </summary>
		/// <param name="kindId">栏目ID,null,或empty,则查询全部资源</param>
		/// <param name="condition">附加条件，以AND开始</param>
		/// <param name="order">附加排序，结尾不包含逗号</param>
		/// <returns></returns>
		public static ArrayList getResources(string kindId,string condition,string order)
		{
            // With a kindId, the filter starts with an IN list built by FormatStrIN. Without one
            // there is no category clause, so the State test below becomes the first term and
            // takes no leading AND.
            string sql = (kindId != null && !kindId.Equals("")) ? "kindid in ( " + BelleRia.Base.PublicFuction.FormatStrIN(kindId) + " ) " : "";
            sql += (sql.Equals("")) ? " State IN ('2','3') " : " AND State IN ('2','3') ";
            // condition is appended unchanged and unescaped, so it must start with AND and a
            // space, as the text passed by getNews does.
            sql += (condition != null && !condition.Equals("")) ? condition : "";
            ArrayList arrayList = factory.GetObjectSet(typeof(EWebResource), sql,order);

			return arrayList;
		}
		
		/// <summary>
		/// 根据栏目获取某个栏目的资源集合
		/// </summary>
		/// <param name="kindId">栏目ID,null,或empty,则查询全部资源</param>
		/// <param name="condition">附加条件，以AND开始</param>
		/// <param name="order">附加排序，结尾不包含逗号</param>
		/// <returns></returns>
		public static ArrayList getResources(string kindId,string condition,string order,int pageNum,int defaultCount)
		{
			// The full matching set is loaded first, and the page is then cut from it in memory.
			ArrayList arrayList = getResources(kindId,condition,order);
			ArrayList arrayList1 = new ArrayList();
			// pageNum is 1-based. With defaultCount 10 and 25 rows, page 2 gives j=10 and k=20 and
			// returns rows 10 to 19; page 3 gives k=30, clamped to 25, and returns 5 rows.
			int j = (pageNum-1) * defaultCount;
			// A pageNum of 0 or less gives a negative start, which is clamped to 0. Since k is
			// then at most 0, the loop adds nothing and the result is empty.
			j = j < 0 ? 0 : j;

			int k = (pageNum) * defaultCount;
            k = k > arrayList.Count ? arrayList.Count : k;
            for (int i = j; i < k; i++)
            {
                arrayList1.Add(arrayList[i]);
            }

			return arrayList1;
		}

        /// <summary>
        /// 根据ResourceId获取EWebResource实体
        /// </summary>
        /// <param name="resourceId">资源编号ResourceId</param>
        /// <returns></returns>
        public static EWebResource getResource(string resourceId)
        {
            // resourceId is compared as a quoted string, even though the property it maps to is a
            // long.
            string sql = "ResourceId = '" + escape(resourceId) + "'";
            EWebResource ewebResource = factory.GetObject(typeof(EWebResource), sql) as EWebResource;
            return ewebResource;
        }

        /// <summary>
        /// 获取子栏目的父栏目
        /// </summary>
        /// <param name="childKindId">子栏目编号KindId</param>
        /// <returns></returns>
        public static EWebResourceKind getParentKind(string childKindId)
        {

            // Null or empty input returns null without running a query.
            if (childKindId == null || childKindId.Equals("")) return null;
            // The subquery finds the child's Parent value, and the outer query loads the kind
            // whose KindId equals that value.
            string sql = "KindId IN (SELECT Parent FROM Web_ResourceKind WHERE KindId = '" + escape(childKindId) + "')";

            return factory.GetObject(typeof(EWebResourceKind), sql) as EWebResourceKind;
        }

        /// <summary>
        /// 获取子栏目的父栏目
        /// </summary>
        /// <param name="child">子栏目</param>
        /// <returns></returns>
        public static EWebResourceKind getParentKind(EWebResourceKind child)
        {
            if (child == null) return null;
            return getParentKind(child.KindId);
        }

        /// <summary>
        /// 子栏目
        /// </summary>
        /// <param name="parenKindId">父栏目编号KindId</param>
        /// <returns></returns>
        public static EWebResourceKind[] getChildKinds(string parenKindId)
        {
            // Only null is rejected here. An empty string queries Parent = '', which matches kinds
            // whose Parent is empty.
            if (parenKindId == null) return null;
            string sql = "Parent  = '" + escape(parenKindId) + "'";
            ArrayList arrayList = factory.GetObjectSet(typeof(EWebResourceKind), sql);
            if (arrayList !=null && arrayList.Count > 0)
            {
                // ToArray with the element type produces a typed EWebResourceKind[], so the cast
                // succeeds directly.
                EWebResourceKind[] ewebResourceKinds = (EWebResourceKind[])arrayList.ToArray(typeof(EWebResourceKind));
                return ewebResourceKinds;
            }         
            return null;
        }

        /// <summary>
        /// 子栏目
        /// </summary>
        /// <param name="parent">父栏目</param>
        /// <returns></returns>
        public static EWebResourceKind[] getChildKinds(EWebResourceKind parent)
        {
            if (parent == null) return null;
            return getChildKinds(parent.KindId);
        }

        /// <summary>
        /// 根据资源栏目编号KindId获取兄弟栏目
        /// </summary>
        /// <param name="kindId">栏目编号KindId</param>
        /// <returns></returns>
        public static EWebResourceKind[] getBrotherKinds(string kindId)
        {
            if (kindId == null) return null;
            // Loads every kind that shares the given kind's Parent, so the result includes the
            // given kind itself.
            string sql = "Parent IN (SELECT Parent FROM Web_ResourceKind WHERE KindId = '" + escape(kindId) + "')";
            ArrayList arrayList = factory.GetObjectSet(typeof(EWebResourceKind), sql);
            if (arrayList != null && arrayList.Count > 0)
            {
                EWebResourceKind[] ewebResourceKinds = (EWebResourceKind[])arrayList.ToArray(typeof(EWebResourceKind));
                return ewebResourceKinds;

            }         
            return null;
        }

        /// <summary>
        /// 根据EWebResourceKind获取兄弟栏目
        /// </summary>
        /// <param name="kind">EWebResourceKind</param>
        /// <returns></returns>
        public static EWebResourceKind[] getBrotherKinds(EWebResourceKind kind)
        {
            if (kind == null) return null;
            return getBrotherKinds(kind.KindId);
        }

        /// <summary>
        /// 根据kindId获取栏目
        /// </summary>
        /// <param name="kindId">栏目编号KindId</param>
        /// <returns></returns>
        public static EWebResourceKind getResourceKind(string kindId)
        {
            if (kindId == null || kindId.Equals("")) return null;

            string sql = "KindId = '" + escape(kindId) + "'";
            return factory.GetObject(typeof(EWebResourceKind), sql) as EWebResourceKind;
        }

        /// <summary>
        /// 根据栏目编号获取该栏目的生效新闻列表
        /// </summary>
        /// <param name="kindId">栏目编号</param>
        /// <param name="pageNum">页号</param>
        /// <param name="defaultCount">每页条数</param>
        /// <returns></returns>
        public static ArrayList getNews(string kindId,int pageNum,int defaultCount)
        {
            // getdate() is evaluated by the database, and StartDate+LimitDay adds LimitDay days. A
            // resource with LimitDay 7 is therefore listed from StartDate until seven days later.
            // The newest CreateDate comes first, and ResourceId breaks ties.
            return getResources(kindId, " AND getdate()>=StartDate AND getdate()<=StartDate+LimitDay",
                "CreateDate DESC,ResourceId DESC",
               pageNum,defaultCount);
        }

        /// <summary>
        /// 获取二级菜单
        /// </summary>
        /// <param name="parentId">父栏目编号</param>
        /// <returns>父栏目的子栏目集合</returns>
        public static ArrayList getMenu(string parentId)
        {
            // A null parentId is concatenated as an empty string, so it lists kinds with an empty
            // Parent, ordered by KindId.
            string condition =  "parent = '" + escape(parentId) + "'";
            string order = "KindId";
            ArrayList arrayList = factory.GetObjectSet(typeof(EWebResourceKind),condition, order);
            return arrayList; 
        }


        /// <summary>
        /// 获取最大资源编号（Kind）
        /// </summary>
        /// <param name="kindId">栏目编号（KindId）</param>
        /// <returns></returns>
        public static string getMaxResourceId(string kindId)
        {
            // Rows are sorted by resourceId descending, so the first element holds the highest
            // ResourceId among published rows. The method returns null when there are none.
            ArrayList arrayList = getResources(kindId, " AND state in ('2','3')", "resourceId DESC");
            if (arrayList != null && arrayList.Count > 0)
            {
                return ((EWebResource)arrayList[0]).ResourceId.ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取该栏目下的条数
        /// </summary>
        /// <param name="kindId">栏目编号（KindId）</param>
        /// <returns></returns>
        public static int getCount(string kindId)
        {
            // Counts by loading every published row for the kind and taking the list size. A null
            // kindId counts across all kinds.
            ArrayList arrayList = getResources(kindId, null, "resourceId DESC");
            return arrayList != null ? arrayList.Count : 0;
        }
	}
}
