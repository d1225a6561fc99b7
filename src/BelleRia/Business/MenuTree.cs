/*
 * Plain data for a submitted menu-permission tree. MenuTree holds the root MenuItem, and each item
 * holds its children in an array.
 */
namespace BelleRia.Business
{
    /// <summary>
    /// 菜单权限树（页面提交的菜单勾选结果），由 SystemRoleRight、system_CompanyPermission 批量保存
    /// </summary>
    public class MenuTree
    {
        public MenuItem Root { get; set; }
    }

    /// <summary>
    /// 菜单权限树节点：菜单信息、权限串（如 "11111"，全 0 表示无权限）、查看范围
    /// </summary>
    public class MenuItem
    {
        public string MenuId { get; set; }
        public string MenuName { get; set; }
        public string ParentId { get; set; }
        public string MenuRight { get; set; }
        public object ViewRight { get; set; }
        public string Url { get; set; }
        public string Layer { get; set; }
        public bool IsLeaf { get; set; }
        public string IconIndex { get; set; }
        public string HotKey { get; set; }
        public string IsSys { get; set; }
        public string ModeType { get; set; }
        public string FatherModuleID { get; set; }
        public string OrderId { get; set; }
        public MenuItem[] Childs { get; set; }

        /// <summary>
        /// These defaults let a new node be walked without null checks. Childs starts as an empty
        /// array and OrderId as an empty string. ViewRight starts as the boxed int 0, so code
        /// reading an unset ViewRight must unbox it as int.
        /// </summary>
        public MenuItem()
        {
            OrderId = "";
            ViewRight = 0;
            Childs = new MenuItem[0];
        }
    }
}
