/*
 * Reads precinct and house-assignment data into DataTables, each method running one fixed,
 * unparameterised query through DataSource.Query.
 */
using System.Data;
using System.Data.SqlClient;
using BelleRia.Base;

namespace BelleRia.Ado
{
    public class SystemProject
    {
        public DataTable Query()
        {
          // The LEFT JOIN keeps precincts without a CRM_HouseInfo match; their HouseName and
          // OrderStr are NULL, and SQL Server sorts NULLs first in ascending order.
          string sql =  @"SELECT a.HouseID,b.HouseName,b.OrderStr,b.DepartmentID,a.Address,
                            a.RectorID,a.ZipCode,a.CommunityBelong,a.SubDistrictBelong
                            FROM Wygl_Res_Precinct a
                            LEFT JOIN CRM_HouseInfo b ON a.HouseID= b.ID
                            ORDER BY b.OrderStr";
            DataTable dt = new DataTable();
            DataSource.Query(sql,null,dt);
            return dt;
        }
        public DataTable QueryProjectRight()
        {
            // Only rows whose AncestorID equals the literal '|0|' are returned, with OperatorCode
            // renamed to UserID.
            string sql = @"SELECT OperatorCode AS UserID,HouseID FROM CRM_OperatorHouse WHERE AncestorID = '|0|' ORDER BY HouseID";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
    }
}
