/*
 * SystemDeveloper manages developer records in System_Developer. find and query build a SELECT
 * joined to CRM_HouseInfo for the precinct name and append their filters as text. findAll leaves
 * the query to submit. Writes stage columns in this.Parameters and, for update and delete, a
 * condition through addConditions, then call submit with the operation type. After a successful
 * insert, add returns the value of getMaxBusinessId rather than submit's code.
 */
using System.Data;
using BelleRia.Base;
using System;

namespace BelleRia.Ado
{
    public class SystemDeveloper : BusinessBase
    {
        public SystemDeveloper()
            : base("System_Developer")
        {
        }
        /// <summary>
        /// 查询所有开发商
        /// </summary>
        /// <returns></returns>
        public override int findAll()
        {
            // submit with OperatorType.QUERY runs the query; only its code is returned here.
            return this.submit(OperatorType.QUERY);
        }

        /// <summary>
        /// 根据开发商信息查询
        /// </summary>
        /// <param name="name"></param>
        /// <param name="corporate"></param>
        /// <param name="manager"></param>
        /// <param name="precinct"></param>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable find(string name, string corporate, string manager, string precinct, string Condition)
        {
            // The "where 1=1" lets every optional filter below start with " and ".
            string sql = @"select sd.*,ch.resname as precinctname from system_developer sd
 left join CRM_HouseInfo ch on sd.precinct=ch.id where 1=1 
";

            // Each non-empty filter is added with its quotes doubled. name, corporate and manager
            // match as substrings with LIKE; for example name "A'B" becomes like '%A''B%'.
            // precinct must match exactly.
            if (name != null && !name.Equals(""))
            {
                sql = sql + " and name like '%" + name.Replace("'", "''") + "%'\n";
            }
            if (corporate != null && !corporate.Equals(""))
            {
                sql = sql + " and corporate like '%" + corporate.Replace("'", "''") + "%'\n";
            }
            if (manager != null && !manager.Equals(""))
            {
                sql = sql + " and manager like '%" + manager.Replace("'", "''") + "%'\n";
            }
            if (precinct != null && !precinct.Equals(""))
            {
                sql = sql + " and precinct ='" + precinct.Replace("'", "''") + "'\n";
            }
            // Condition is appended unchanged after the other filters, so it has to begin with a
            // connective such as " and ".
            if (Condition != null)
            {
                sql = sql + Condition;
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 条件查询
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable query(string Condition)
        {
            // Same SELECT and join as find, but the only filter is the caller's Condition text, if
            // any.
            string sql = @"select sd.*,ch.resname as precinctname from system_developer sd
 left join CRM_HouseInfo ch on sd.precinct=ch.id 
 Where 1=1 
";
            if (Condition != null)
            {
                sql = sql + Condition;
            }
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// 增加开发商
        /// </summary>
        /// <param name="name"></param>
        /// <param name="corporate"></param>
        /// <param name="address"></param>
        /// <param name="phone"></param>
        /// <param name="manager"></param>
        /// <param name="managerPhone"></param>
        /// <returns></returns>
        public int add(string name, string corporate, string address, string phone, string manager, string managerPhone,string precinct, string tendererDate)
        {
            // precinct, name, corporate, address and phone are always staged, even when null.
            // manager and managerPhone are staged only when not null, and tendererDate only when
            // not empty.
            this.Parameters.addParameter("@precinct", precinct);
            this.Parameters.addParameter("@name", name);
            this.Parameters.addParameter("@corporate", corporate);
            this.Parameters.addParameter("@address", address);
            this.Parameters.addParameter("@phone", phone);
            if (manager != null)
            {
                this.Parameters.addParameter("@manager", manager);
            }
            if (managerPhone != null)
            {
                this.Parameters.addParameter("@managerPhone", managerPhone);
            }
            if (tendererDate != null && !tendererDate.Equals(""))
            {
                this.Parameters.addParameter("@tendererDate", tendererDate);
            }
            // On a positive code the method returns getMaxBusinessId converted with CNullToInt in
            // place of the code. Otherwise submit's code is returned unchanged.
            int code = this.submit(OperatorType.INSERT);
            if (code > 0)
            {
                return PublicFuction.CNullToInt(this.getMaxBusinessId().ToString());
            }
            else
            {
                return code;
            }
        }

        /// <summary>
        /// 修改开发商
        /// </summary>
        /// <param name="name"></param>
        /// <param name="corporate"></param>
        /// <param name="address"></param>
        /// <param name="phone"></param>
        /// <param name="manager"></param>
        /// <param name="managerPhone"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public int update(string name, string corporate, string address, string phone, string manager, string managerPhone, string precinct, string tendererDate, long id)
        {
            // Only arguments that are not null are staged. Unlike add, an empty tendererDate is
            // staged here as an empty string.
            if (name != null)
            {
                this.Parameters.addParameter("@name", name);
            }
            if (corporate != null)
            {
                this.Parameters.addParameter("@corporate", corporate);
            }
            if (address != null)
            {
                this.Parameters.addParameter("@address", address);
            }
            if (phone != null)
            {
                this.Parameters.addParameter("@phone", phone);
            }
            if (manager != null)
            {
                this.Parameters.addParameter("@manager", manager);
            }
            if (managerPhone != null)
            {
                this.Parameters.addParameter("@managerPhone", managerPhone);
            }
            if (precinct != null)
            {
                this.Parameters.addParameter("@precinct", precinct);
            }
            if (tendererDate != null)
            {
                this.Parameters.addParameter("@tendererDate", tendererDate);
            }
            // The id is a long, so the condition holds a plain number and only one row matches.
            this.Parameters.addConditions("AND", "id=" + id);
            return this.submit(OperatorType.UPDATE);
        }

        /// <summary>
        /// 根据ID删除开发商
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delete(long Id)
        {
            this.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return this.submit(OperatorType.DELETE);

        }

        /// <summary>
        /// 删除所有
        /// </summary>
        /// <param name="IDs"></param>
        /// <returns></returns>
        public int deleteAll(string IDs)
        {
            // IDs goes through FormatIN and then into one IN list, so a single submit deletes
            // every listed row.
            this.Parameters.addConditions("AND", " ID in (" + PublicFuction.FormatIN(IDs) + ")");
            return this.submit(OperatorType.DELETE);
        }
    }
}
