/*
 * Reads data from the BPM database. GetData fills a caller-supplied DataTable from a SQL string,
 * using a connection string from GetConnectionString. That string is built from Server.config in
 * the application base directory, falling back to a decoded system parameter when reading the file
 * fails.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using BelleRia.Ado;

namespace BelleRia.Matrix
{
    /// <summary>
    /// BPM数据库操作类
    /// </summary>
    public class BPMDB
    {
        /// <summary>
        /// 数据库连接
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="sql"></param>
        public static void GetData(DataTable dt, String sql)
        {
            // The using block disposes the connection even if Fill throws; rows are added to
            // whatever dt already holds.
            using (SqlConnection conn = new SqlConnection(GetConnectionString()))
            {
                conn.Open();
                SqlDataAdapter adpt = new SqlDataAdapter(sql, conn);
                adpt.Fill(dt);
                conn.Close();
            }

        }


        public static string GetConnectionString()
        {
            String connStr = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading resolves no external resources referenced by the file.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(System.IO.Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Server.config"));
                // A missing node throws a NullReferenceException here, which sends control to the
                // fallback.
                String server = xmlDoc.SelectSingleNode("/configuration/application/database/Server").InnerText.ToString();
                String uid = xmlDoc.SelectSingleNode("/configuration/application/database/Uid").InnerText.ToString();
                String password = xmlDoc.SelectSingleNode("/configuration/application/database/Password").InnerText.ToString();
                String database = xmlDoc.SelectSingleNode("/configuration/application/database/Database").InnerText.ToString();
                // The password is wrapped in single quotes inside the connection string.
                connStr = "server=" + server + ";database=" + database + ";UId=" + uid + ";Pwd='" + password + "'";
            }
            catch
            {
                connStr = Util.Decode(new SystemParamValue().GetParamValue(100801, 3));
            }
            return connStr;
        }
    }
}
