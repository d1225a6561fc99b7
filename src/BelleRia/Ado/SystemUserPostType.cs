/*
 * Keeps the set of post types each user is granted and uses it to mask salary-level names on rows
 * of other post types. A switch read through SystemParamValue, defaulting to "1", turns the
 * feature on. While it is off, FmtUserPostType returns its table untouched and
 * IsUserPostTypeSalaryLevel returns true. Add replaces a user's whole set, and the Query overloads
 * supply the rows the checks read.
 */
using System;
using System.Text;
using System.Data;
using BelleRia.Base;

namespace BelleRia.Ado
{
    public class SystemUserPostType : BusinessBase
    {
        public SystemUserPostType()
            : base("System_UserPostType")
        {
        }

        public DataTable Query(long UserID)
        {
            string SQL = @"Select A.*,f.ParamValueName PostTypeName From System_UserPostType A
Left Join system_paramvalue f on a.PostType = f.paramvalue and f.paramtypeid = '10400532' 
 Where A.UserID=@UserID 
Order by f.OrderID,A.ID 
";
            ParameterList Param = new ParameterList();
            Param.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            DataTable DT = new DataTable();
            DataSource.Query(SQL.ToString(), Param, DT);
            return DT;
        }
        /// <summary>
        /// 查询条件
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            // Condition is appended after Where 1=1 as raw SQL, so it must start with " And" or be
            // empty.
            string SQL = @"Select A.*,f.ParamValueName PostTypeName From System_UserPostType A
Left Join system_paramvalue f on a.PostType = f.paramvalue and f.paramtypeid = '10400532' 
 Where 1=1 
" + Condition + " Order by f.OrderID,A.ID \n";
            DataTable DT = new DataTable();
            DataSource.Query(SQL.ToString(), null, DT);
            return DT;
        }
        /// <summary>
        /// 返回是否显示
        /// </summary>
        /// <param name="up"></param>
        /// <param name="PostType"></param>
        /// <returns></returns>
        private bool IsShow(DataTable up, int PostType)
        {
            // A post type of 0 or below counts as visible to everyone.
            if (PostType <= 0) return true;
            return up.Select("PostType=" + PostType).Length > 0;
        }
        /// <summary>
        /// 格式化个性化权限
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public DataTable FmtUserPostType(DataTable dt)
        {
            // Loads the current user's post types once, then sets SalaryLevelName to "***" on each
            // row whose PostType is not among them; dt must have both columns. Example: a user
            // granted 2 and 5 keeps rows of types 0, 2 and 5 and sees *** on type 3.
            if (!IsUserPostType) return dt;
            DataTable DT = Query(SystemUsers.UserID);
            for (int i = 0, k = dt.Rows.Count; i < k; i++)
            {
                DataRow row = dt.Rows[i];
                int PostType = PublicFuction.CNullToInt(row["PostType"]);
                if (!IsShow(DT, PostType))
                {
                    dt.Rows[i]["SalaryLevelName"] = "***";
                }
            }
            return dt;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="Rights"></param>
        /// <returns></returns>
        public ReturnCode Add(long UserID, string Rights)
        {
            // The delete runs first, so each call replaces the whole set. Entries that convert to
            // 0 or less are skipped, an empty Rights leaves the user with no post types, and
            // repeated numbers insert repeated rows.
            string[] ss = Rights.Split(',');
            System.Text.StringBuilder SQL = new StringBuilder();
            SQL.Append(@"Delete From System_UserPostType Where UserID=@UserID 
");
            for (int i = 0; i < ss.Length; i++)
            {
                int PostType = PublicFuction.CNullToInt(ss[i]);
                if (PostType > 0)
                {
                    SQL.Append(@"Insert Into System_UserPostType(UserID,PostType)
Select @UserID," + PostType + @" 
");
                }
            }
            ParameterList Param = new ParameterList();
            Param.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            return DataSource.Execute(SQL.ToString(), Param);
        }


        private static string _IsUserPostType = null;
        public static bool IsUserPostType
        {
            get
            {
                // The setting is cached in a static field for the life of the process after the
                // first non-empty read. An empty setting is read again on every access.
                if (string.IsNullOrEmpty(_IsUserPostType))
                    _IsUserPostType = new SystemParamValue().getParamValue("10402011", "1");
                return _IsUserPostType.Equals("1");
            }
        }
        /// <summary>
        /// 是否用户是否不在岗级管理范围内
        /// </summary>
        /// <param name="PostType"></param>
        /// <returns></returns>
        public bool IsUserPostTypeSalaryLevel(int PostType)
        {
            // Returns false only when the feature is on and the current user has no row for this
            // positive post type.
            if (PostType <= 0) return true;
            if (!IsUserPostType) return true;
            DataTable DT = Query(" And A.UserID=" + SystemUsers.UserID + " And PostType=" + PostType + ""); ;
            if (DT.Rows.Count <= 0) return false;
            return true;
        }
    }
}
