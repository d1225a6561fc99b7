/*
 * Sets up a main database and two partition databases once, then drives the sync, import, routing,
 * merged-query, throttling and backup code against them and checks the rows each call leaves
 * behind. The constructor builds the shared state. It fills the static Conn array indexed by
 * partition ID, copies the schema onto each partition, and writes the partition list, route rows,
 * replica link and project mapping into the main DB. Each test then works through the Sql and
 * Count helpers, which open a fresh connection per call. Tests that flip static switches (routing,
 * read splitting, the configured connection string, cached server key) put them back in finally
 * blocks, so later tests see the main DB again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BelleRia.Ado;
using BelleRia.Base;
using Xunit;

namespace BelleRia.Tests
{
    /// <summary>Main DB plus two partitions (DBID 2 and 3) on the stand-in, listed as the code lists them (System_ParamValue 90100585).</summary>
    public class SyncTests
    {
        /// <summary>
        /// Indexed by partition ID: slot 0 is unused, 1 is the main DB, and 2 and 3 are the
        /// partitions.
        /// </summary>
        static readonly string[] Conn = new string[4];
        /// <summary>
        /// Static, so the setup below runs once per process, even though xUnit builds a new
        /// instance for every test.
        /// </summary>
        static bool ready;

        public SyncTests()
        {
            // Called before the guard, so every test starts with a fresh HttpContext whose session
            // holds user 1. The first call also runs TestSite's static setup, which brings up the
            // test database before Conn[1] is read.
            TestSite.Request(1);
            if (ready) return;
            ready = true;
            Conn[1] = TestDatabase.ConnectionString;
            for (int db = 2; db <= 3; db++)
            {
                // Derives each partition's connection by renaming the catalog, for example
                // BelleRia to BelleRia_P2. If the main connection string lacks that exact text,
                // Replace leaves it unchanged.
                Conn[db] = Conn[1].Replace("Initial Catalog=BelleRia", "Initial Catalog=BelleRia_P" + db);
                // a partition carries the whole schema: replay db/*.sql on it (files that switch databases stop at their USE)
                foreach (string f in Directory.GetFiles(Path.Combine(TestDatabase.Root, "db"), "*.sql").OrderBy(f => Path.GetFileName(f) == "core.sql" ? "" : f))
                    foreach (string batch in Regex.Split(File.ReadAllText(f), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        // A batch that switches databases with USE ends the replay of that file.
                        // Its remaining batches are skipped, so nothing lands in another catalog.
                        if (Regex.IsMatch(batch, @"^\s*USE\s", RegexOptions.Multiline)) break;
                        // Blank batches are skipped. A SqlException from any batch is swallowed so
                        // the rest of the schema still gets replayed.
                        try { if (batch.Trim().Length > 0) Sql(db, batch); } catch (SqlException) { }
                    }
                // Marks the copy as a non-main partition carrying its own ID. Later tests read
                // DBPartitionID to tell which database actually answered a query.
                Sql(db, "UPDATE System_Configs SET IsMainDB = 0, DBPartitionID = " + db);
            }
            // Registers all three databases, the main one included, with encrypted connection
            // strings and OrderID equal to the ID. J60 depends on that ordering to get 1, 2, 3.
            for (int db = 1; db <= 3; db++)
                Sql(1, "INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue, OrderID) VALUES (90100585, " + db + ", N'分区" + db + "', '" + PublicFuction.Encrypt(Conn[db]) + "', " + db + ")");
            // routes (J59): an interface code and a page folder on partition 2, partition 3 as partition 2's read replica, a Mingyuan project on partition 3
            Sql(1, "INSERT INTO System_DBAccessPageUrl (PageUrl, DBType, DBAccessID, isRead) VALUES ('SYS_Route_Test', 1, 2, 0), ('/Charge/', 1, 2, 1)");
            // Links partition 2 as master to slave ID 20. The next line makes ID 20 resolve to
            // partition 3's connection, so partition 3 serves as partition 2's replica.
            Sql(1, "INSERT INTO System_DBMasterSlaveRelation (MasterDbId, SlaveDbId, DBType, IsUse) VALUES (2, 20, 1, 1)");
            // The replica is stored under its own param type, keyed by the slave ID 20 and not by
            // a partition ID.
            Sql(1, "INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100587, 20, N'分区2只读', '" + PublicFuction.Encrypt(Conn[3]) + "')");
            // Maps project code MY01 to DBAccessID 3, which the service call in the
            // package-routing test relies on.
            Sql(1, "INSERT INTO Wygl_System_SubPrecinctDBAccess (DBAccessID, MingYuanProject) VALUES (3, 'MY01')");
        }

        /// <summary>
        /// Opens a new connection for each call and returns the first column of the first row. For
        /// an "INSERT ...; SELECT SCOPE_IDENTITY()" batch the INSERT yields no result set, so the
        /// identity comes back, as a decimal. That is why callers pass it through Convert.ToInt64.
        /// </summary>
        static object Sql(int db, string sql)
        {
            using (SqlConnection c = new SqlConnection(Conn[db]))
            {
                c.Open();
                return new SqlCommand(sql, c).ExecuteScalar();
            }
        }

        /// <summary>
        /// from is pasted after FROM unchanged, so callers can pass a table name followed by a
        /// WHERE clause.
        /// </summary>
        static long Count(int db, string from) { return Convert.ToInt64(Sql(db, "SELECT COUNT(*) FROM " + from)); }

        [Fact]
        public void J55_pushes_departments_and_users_to_every_partition()
        {
            // A fresh department and user on the main DB only. The push must copy them to both
            // partitions.
            Sql(1, "INSERT INTO System_Department (DepartmentID, DepartmentName) VALUES ('9901', N'同步部门')");
            Sql(1, "INSERT INTO System_Users (UserID, Account, UserName, DepartmentID) VALUES (9901, 'sync', N'同步用户', 9901)");
            Assert.Equal(0, new DBDataSync().DataSyncAllServer(1));   // every table (code 0), the failures counted
            for (int db = 2; db <= 3; db++)
            {
                // Equal row counts for departments and menus between main and partition are what
                // show that the whole table was pushed.
                Assert.Equal(N(1, "System_Department"), N(db, "System_Department"));
                Assert.Equal(N(1, "System_Menu"), N(db, "System_Menu"));
                Assert.Equal("同步用户", Sql(db, "SELECT UserName FROM System_Users WHERE UserID = 9901"));
                // After a run, each partition's sync state has been reset to the value checked
                // here.
                Assert.Equal("Stoped", Sql(db, "SELECT DataSyncState FROM System_Configs"));
            }
            // a second push takes only what changed since the first (users by LastUpdateDateTime; by day also departments and user-departments by time)
            Assert.Equal(100, new SystemUsers().UpdatePassword(9901, "abc123", DateTime.Now, 1, 1).Code);
            // The second push has to carry the password change made on the line above through to
            // both partitions.
            Assert.Equal(0, new DBDataSync().DataSyncAllServer(1));
            for (int db = 2; db <= 3; db++)
                Assert.Equal(Util.Encode("abc123"), Sql(db, "SELECT Password FROM System_Users WHERE UserID = 9901"));
        }

        /// <summary>
        /// Same as Count with a bare table name.
        /// </summary>
        static long N(int db, string table) { return Count(db, table); }

        [Fact]
        public void J56_pulls_a_precinct_and_its_operator_rights_into_the_main_db()
        {
            // Creates the precinct row on partition 2. Its partition-side ID p is later used to
            // find the copy in the main DB.
            long p = Convert.ToInt64(Sql(2, "INSERT INTO CRM_HouseInfo (HouseName, ResKind) VALUES (N'二区花园', '1'); SELECT SCOPE_IDENTITY()"));
            // The building's AncestorID follows the '|0|parent|' pattern. With p = 5 it would read
            // '|0|5|'.
            long h = Convert.ToInt64(Sql(2, "INSERT INTO CRM_HouseInfo (ParentID, HouseName, ResKind, AncestorID) VALUES (" + p + ", N'1栋', '5', '|0|" + p + "|'); SELECT SCOPE_IDENTITY()"));
            Sql(2, "INSERT INTO Wygl_Res_Precinct (HouseID, PrecinctName) VALUES (" + p + ", N'二区花园'); INSERT INTO CRM_RoomInfo (HouseID, PrecinctID, RoomName) VALUES (" + h + ", " + p + ", '101')");
            Sql(2, "INSERT INTO Wygl_System_SubPrecinctConfig (PrecinctID, PrecinctShortName) VALUES (" + p + ", 'EQHY'); INSERT INTO CRM_OperatorHouse (OperatorCode, HouseID) VALUES (7, " + h + ")");

            // Pulls precinct p from partition 2 into the main DB. The copied rows keep DBID 2 and
            // SubHouseID equal to the partition ID, and those columns are used below to locate
            // them.
            Assert.Equal(1, new DBDataSync().PrecinctDataSyncFromSubServer(Conn[2], 2, 1, p).Code);
            long mh = Convert.ToInt64(Sql(1, "SELECT ID FROM CRM_HouseInfo WHERE DBID = 2 AND SubHouseID = " + h));
            // The building's ParentID in the main DB must point to the main DB's copy of the
            // precinct, not to the partition's ID p.
            Assert.Equal(Sql(1, "SELECT ID FROM CRM_HouseInfo WHERE DBID = 2 AND SubHouseID = " + p), Sql(1, "SELECT ParentID FROM CRM_HouseInfo WHERE ID = " + mh));
            // The pulled precinct config is tied to the partition it came from through
            // SubConnConfigID.
            Assert.Equal(2L, Convert.ToInt64(Sql(1, "SELECT SubConnConfigID FROM Wygl_System_SubPrecinctConfig WHERE PrecinctShortName = 'EQHY'")));
            // The room is re-pointed to the building's main-DB ID mh.
            Assert.Equal(1L, Count(1, "CRM_RoomInfo WHERE HouseID = " + mh));

            Assert.Equal(1, new DBDataSync().OperatorHouseDataSyncFromSubServer(Conn[2], 2, 1).Code);
            // Operator rights pulled from partition 2 are translated to the main-DB house ID as
            // well.
            Assert.Equal(1L, Count(1, "CRM_OperatorHouse WHERE OperatorCode = 7 AND HouseID = " + mh));
            new DBDataSync().DeleteOperatorHouse();
            // After DeleteOperatorHouse, no rights rows tagged as coming from partition 2 remain.
            Assert.Equal(0L, Count(1, "CRM_OperatorHouse WHERE DBID = 2"));
        }

        [Fact]
        public void J56_pulls_a_partitions_precincts_customers_and_call_centre_rights_in_one_run()
        {
            // Same house layout as the previous test, but on partition 3, which is pulled during
            // the all-partitions run.
            long p = Convert.ToInt64(Sql(3, "INSERT INTO CRM_HouseInfo (HouseName, ResKind) VALUES (N'三区花园', '1'); SELECT SCOPE_IDENTITY()"));
            long h = Convert.ToInt64(Sql(3, "INSERT INTO CRM_HouseInfo (ParentID, HouseName, ResKind, AncestorID) VALUES (" + p + ", N'2栋', '5', '|0|" + p + "|'); SELECT SCOPE_IDENTITY()"));
            long c = Convert.ToInt64(Sql(3, "INSERT INTO Wygl_Tenement_CustomerInfo (CustomerName) VALUES (N'三区业主'); SELECT SCOPE_IDENTITY()"));
            Sql(3, "INSERT INTO Wygl_Tenement_Sales (HouseID, CustomerID) VALUES (" + h + ", " + c + "); INSERT INTO Wygl_Tenement_IndividualInfo (CustomerID, IDNumber) VALUES (" + c + ", '110')");
            // An old last-sync time puts partition 3 in line for this run.
            Sql(3, "UPDATE System_Configs SET PrecinctLastSyncDateTime = '2000-01-01'");   // due for its sync
            // User 56 is given the role added here on the main DB. The run must then grant that
            // user rights to the pulled house (checked at the end).
            Sql(1, "INSERT INTO System_Roles (RoleID, RoleName) VALUES (9956, N'呼叫中心'); INSERT INTO System_RoleUser (RoleID, UserID) VALUES (9956, 56)");

            // One run over all partitions brings in houses, customers, sales, individual info and
            // the role's rights together.
            Assert.Equal(4, new DBDataSync().DateSyncFromAllSubServer(1));
            // The customer has no SubHouseID-style column checked here, so it is found by its
            // partition DBID plus its name.
            long mc = Convert.ToInt64(Sql(1, "SELECT ID FROM Wygl_Tenement_CustomerInfo WHERE DBID = 3 AND CustomerName = N'三区业主'"));
            long mh = Convert.ToInt64(Sql(1, "SELECT ID FROM CRM_HouseInfo WHERE DBID = 3 AND SubHouseID = " + h));
            Assert.Equal(1L, Count(1, "Wygl_Tenement_Sales WHERE HouseID = " + mh + " AND CustomerID = " + mc));
            Assert.Equal("110", Sql(1, "SELECT IDNumber FROM Wygl_Tenement_IndividualInfo WHERE CustomerID = " + mc));
            Assert.Equal(1L, Count(1, "CRM_OperatorHouse WHERE OperatorCode = 56 AND HouseID = " + mh));
            // The main DB's sync state has been reset once the run ends.
            Assert.Equal("Stoped", Sql(1, "SELECT DataSyncState FROM System_Configs"));
        }

        [Fact]
        public void J56_run_on_a_partition_pushes_its_payment_settings_to_the_main_db()
        {
            // The main DB's copy of precinct 77 starts with IsWappay 0. The partition's copy on
            // the next line has 1.
            Sql(1, "INSERT INTO Wygl_System_SubPrecinctConfig (PrecinctID, PrecinctShortName, SubConnConfigID, IsWappay) VALUES (77, 'WPAY', 2, 0)");
            Sql(2, "INSERT INTO Wygl_System_SubPrecinctConfig (PrecinctID, PrecinctShortName, IsWappay) VALUES (77, 'WPAY', 1)");
            // Partition 2 gets its own list entry with ID 1 pointing back to the main DB. A run
            // started on the partition uses that entry to reach the main DB.
            Sql(2, "INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValueName, ParamValue) VALUES (90100585, 1, N'主库', '" + PublicFuction.Encrypt(Conn[1]) + "')");
            // Switches the program's own database to partition 2. The finally block puts it back
            // even if the assert fails, so later tests keep using the main DB.
            SysConfig.ConnectionString = Conn[2];   // the program as deployed on partition 2
            try { Assert.Equal(1, new DBDataSync().DateSyncFromAllSubServerByDBID(1)); }
            finally { SysConfig.ConnectionString = Conn[1]; }
            // The partition's value 1 has overwritten the main DB's 0 for the row tied to
            // partition 2.
            Assert.Equal(1L, Convert.ToInt64(Sql(1, "SELECT IsWappay FROM Wygl_System_SubPrecinctConfig WHERE PrecinctID = 77 AND SubConnConfigID = 2")));
        }

        [Fact]
        public void J57_registers_checks_and_clears_an_import_batch_on_a_partition()
        {
            SystemDataImport imp = new SystemDataImport();
            // The trailing "2" is the DBAccessID the batch is registered on.
            Assert.True(imp.AddFileInfo("二区导入", "收费.xls", 2048, "md5", 1, "2").Code > 0);
            long id = imp.GetBatchId("二区导入", "2");
            Assert.True(id > 0);
            // The lookup without a DBAccessID goes to the main DB and finds nothing, so it returns
            // 0.
            Assert.Equal(0L, imp.GetBatchId("二区导入"));   // registered on partition 2, not on the main DB
            imp.AddCheckInfo(id.ToString(), "二区导入", "收费.xls", 0, "2");
            Assert.True(imp.IsSuccess("二区导入", "2"));
            imp.SetImportBatch("二区导入", id.ToString(), "2");
            Assert.True(imp.IsExistsBatch("二区导入", "2"));
            // The filter is '§'-separated key=value pairs, with the batch name percent-encoded.
            Assert.Equal(1, imp.QueryBatch("BatchName=%E4%BA%8C%E5%8C%BA§DBAccessID=2").Rows.Count);

            // A checked charge row on the batch should block clearing it.
            Sql(2, "INSERT INTO Wygl_Charge_CustomerChargeDetail (ChargeSum, IsCheck, ImportBatchID) VALUES (10, 1, " + id + ")");
            ReturnCode rc = imp.ClearImportBatch(id.ToString(), "2");
            // The refusal comes back as a negative code, and the check below looks for that status
            // word in the summary.
            Assert.True(rc.Code < 0);
            Assert.Contains("已审核", rc.Summary);
            Sql(2, "UPDATE Wygl_Charge_CustomerChargeDetail SET IsCheck = 0 WHERE ImportBatchID = " + id);
            // Once the row is unchecked, clearing removes the batch record and its data. The two
            // asserts below confirm both are gone.
            Assert.EndsWith("清除批次成功！", imp.ClearImportBatch(id.ToString(), "2").Summary);
            Assert.False(imp.IsExistsBatch("二区导入", "2"));
            Assert.False(imp.IsExistsBatchData(id, "2"));
        }

        [Fact]
        public void J58_lists_modifies_and_deletes_imported_receivables()
        {
            // One batch on the main DB with three charge rows. Only the 70 row is marked checked.
            long b = Convert.ToInt64(Sql(1, "INSERT INTO System_DataImportBatch (BatchName) VALUES ('清理批次'); SELECT SCOPE_IDENTITY()"));
            Sql(1, "INSERT INTO Wygl_Charge_CustomerChargeDetail (ChargeSum, ImportBatchID) VALUES (100, " + b + "), (50, " + b + ")");
            Sql(1, "INSERT INTO Wygl_Charge_CustomerChargeDetail (ChargeSum, IsCheck, ImportBatchID) VALUES (70, 1, " + b + ")");
            SystemDataClear clear = new SystemDataClear();
            int total;
            // Filter pairs are written key∝value and separated by §. Here total is 2 of the
            // batch's three rows, and one row is returned.
            DataTable dt = clear.GetImportData(1, "BatchName∝清理批次§DataFlag∝1§HouseID∝0§HouseName∝§OperUserID∝0", 1, 0, out total, null);
            Assert.Equal(2, total);
            Assert.Equal(1, dt.Rows.Count);
            long id = Convert.ToInt64(dt.Rows[0]["ID"]);
            // The change string uses the same ∝/§ format. The next line reads ChargeSum back as
            // 120.
            Assert.Equal(1, clear.ModifyChargeInfo(id, "ChargeSum∝120§Discount∝5§PaidChargeSum∝0", null).Code);
            Assert.Equal(120m, Convert.ToDecimal(clear.GetChargeInfo(id, null).Rows[0]["ChargeSum"]));
            long done = Convert.ToInt64(Sql(1, "SELECT ID FROM Wygl_Charge_CustomerChargeDetail WHERE IsCheck = 1 AND ImportBatchID = " + b));
            // Mixing the checked row into the ID list makes the delete fail with the
            // checked-status message.
            Assert.Contains("已审核", clear.DeleteCharge(done + "," + id, null).Summary);
            Assert.Equal(1, clear.DeleteCharge(id, null).Code);
            // 3 rows − 1 deleted = 2. The checked row and the 50 row are still there, so the mixed
            // delete removed nothing.
            Assert.Equal(2L, Count(1, "Wygl_Charge_CustomerChargeDetail WHERE ImportBatchID = " + b));
        }

        [Fact]
        public void J59_routes_a_server_request_by_its_precinct_short_name()
        {
            // Short name SQHY points at connection config 3, partition 3.
            Sql(1, "INSERT INTO Wygl_System_SubPrecinctConfig (PrecinctID, PrecinctShortName, SubConnConfigID) VALUES (31, 'SQHY', 3)");
            // Routing is a static switch. It is cleared in finally so other tests resolve to the
            // main DB.
            DBAccessPageUrl.IsUsingDBRoute = true;
            try
            {
                // A server request carrying the upload flag and a precinct short name is routed by
                // that short name.
                TestSite.Request(1, "http://localhost/newseeserver.aspx", "uploadfile=1&PrecinctShortName=SQHY");
                Assert.Equal(Conn[3], DBAccessPageUrl.GetConnectionString());
                DataTable dt = new DataTable();
                DataSource.Query("SELECT DBPartitionID FROM System_Configs", null, dt);
                // DataSource.Query follows the route: DBPartitionID 3 only exists on partition 3,
                // as set in the constructor.
                Assert.Equal(3L, Convert.ToInt64(dt.Rows[0][0]));
                TestSite.Request(1, "http://localhost/newseeserver.aspx", "uploadfile=1&PrecinctShortName=NONE");
                // An unknown short name falls back to the main DB.
                Assert.Equal(Conn[1], DBAccessPageUrl.GetConnectionString());
            }
            finally { DBAccessPageUrl.IsUsingDBRoute = false; }
        }

        [Fact]
        public void J59_routes_server_packages_Mingyuan_calls_and_route_table_pages_to_a_partition_or_its_replica()
        {
            DBAccessPageUrl.IsUsingDBRoute = true;
            try
            {
                // a server package as the apps send it: encrypted with the server key
                TestSite.Post(1, "newseeserver.aspx", Uri.EscapeDataString(PublicFunction.AppEncrypt("{\"Request\":{\"Head\":{\"NWCode\":\"SYS_Route_Test\",\"SubDBConfigID\":\"2\"},\"Data\":{}}}", DBAccessPageUrl.GetServerConfig())));
                // The encrypted package's NWCode matches the route row for partition 2 written in
                // the constructor.
                Assert.Equal(Conn[2], DBAccessPageUrl.GetConnectionString());
                TestSite.Request(1, "http://localhost/service_hd.asmx/QueryCSBillData", "string=" + Uri.EscapeDataString("{\"project\":\"MY01\"}"));
                // The service call's project code MY01 resolves through the project mapping to
                // partition 3.
                Assert.Equal(Conn[3], DBAccessPageUrl.GetConnectionString());

                // The page sits under the routed '/Charge/' folder, and the session chooses
                // DBAccessID 2. With read splitting off, it goes to the partition itself.
                TestSite.Request(1, "http://localhost/Charge/List.aspx").Session["DBAccessID"] = 2;
                Assert.Equal(Conn[2], DBAccessPageUrl.GetConnectionString());
                ReadSplitting(true);
                // With read splitting on, the folder's read route resolves to replica 20, which is
                // partition 3's connection.
                Assert.Equal(Conn[3], DBAccessPageUrl.GetConnectionString());
            }
            finally
            {
                DBAccessPageUrl.IsUsingDBRoute = false;
                ReadSplitting(false);
            }
        }

        /// <summary>Switches read/write splitting (Web.config UsingReadDB and param 90100588/1) and restarts ReadRule, as a restart of the site would.</summary>
        static void ReadSplitting(bool on)
        {
            // Only updates an existing param row. If the seed has no 90100588/1 row, the database
            // side stays unchanged.
            Sql(1, "UPDATE System_ParamValue SET ParamValue = '" + (on ? 1 : 0) + "' WHERE ParamTypeID = 90100588 AND ParamValueID = 1");
            ReadRule.WebUsingReadDB = on;
            // Clears ReadRule's private static instance by name, so the next use builds it again
            // from the new settings. If the field were renamed, GetField would return null and
            // SetValue would throw.
            typeof(ReadRule).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void J59_sends_archive_requests_to_the_history_DB_and_keeps_a_precincts_route_in_the_session()
        {
            // The archive flag in the query string sends the request to the history catalog.
            TestSite.Request(1, "http://localhost/default.aspx", "IsHistoryArchive=1");
            Assert.Contains("Initial Catalog=BelleRia_History", DBAccessPageUrl.GetConnectionString());
            // The same flag inside an unencrypted JSON package body is honoured too.
            TestSite.Post(1, "newseeserver.aspx", "{\"Request\":{\"Head\":{\"NWCode\":\"SYS_Expression_Validate\"},\"Data\":{\"IsHistoryArchive\":\"1\"}}}");
            Assert.Contains("Initial Catalog=BelleRia_History", DBAccessPageUrl.GetConnectionString());
            // encrypted, under the server key that System_ServerConfig sets (read again, as after a restart)
            System.Reflection.FieldInfo serverKey = typeof(DBAccessPageUrl).GetField("_GetServerConfig", BindingFlags.NonPublic | BindingFlags.Static);
            // A 32-character key written to System_ServerConfig, so the server key is read from
            // the database.
            string key = "abcdefghijabcdefghijabcdefghij12";
            Sql(1, "INSERT INTO System_ServerConfig (EncryptKey) VALUES ('" + key + "')");
            // Clears the cached server key so the next request reads the key just inserted.
            serverKey.SetValue(null, "");
            try
            {
                TestSite.Post(1, "newseeserver.aspx", Uri.EscapeDataString(PublicFunction.AppEncrypt("{\"Request\":{\"Head\":{\"NWCode\":\"SYS_Expression_Validate\"},\"Data\":{\"IsHistoryArchive\":\"1\"}}}", key)));
                Assert.Contains("Initial Catalog=BelleRia_History", DBAccessPageUrl.GetConnectionString());
                // With the key cached, AppEncrypt without an explicit key gives the same result as
                // with it.
                Assert.Equal(PublicFunction.AppEncrypt("x", key), PublicFunction.AppEncrypt("x"));
            }
            finally
            {
                // Removes the key and clears the cache again, so later tests fall back to the
                // default key.
                Sql(1, "DELETE FROM System_ServerConfig");
                serverKey.SetValue(null, "");
            }
            TestSite.Post(1, "newseeserver.aspx", "{\"Request\":{\"Head\":{\"NWCode\":\"SYS_Expression_Validate\"},\"Data\":{}}}");
            // Without the archive flag the request goes to the main DB.
            Assert.Equal(Conn[1], DBAccessPageUrl.GetConnectionString());

            // a precinct's own connection, kept in the session (CONN_ROUTE)
            long route = Convert.ToInt64(Sql(1, "INSERT INTO Wygl_System_SubConnConfig (ConnString) VALUES ('" + Conn[2] + "'); SELECT SCOPE_IDENTITY()"));
            Sql(1, "INSERT INTO Wygl_System_SubPrecinctConfig (PrecinctID, PrecinctShortName, SubConnConfigID) VALUES (32, 'SQHZ', " + route + ")");
            // Resolves SQHZ to that config and keeps it in the session. GetConnectionString then
            // returns it.
            Assert.True(DBAccessPageUrl.CONN_ROUTE.SetPrecinctConnString("SQHZ"));
            Assert.Equal(Conn[2], DBAccessPageUrl.GetConnectionString());
        }

        [Fact]
        public void J60_lists_the_partitions_and_keeps_the_users_choice()
        {
            DBAccessPageUrl dbs = new DBAccessPageUrl();
            DBAccess[] list = dbs.GetDBAccessByUserID(1);
            // All three databases in OrderID order, the main one included.
            Assert.Equal(new long[] { 1, 2, 3 }, list.Select(d => d.DBAccessID).ToArray());
            // The static DBAccessID still reads 1, the main DB.
            Assert.Equal(1L, DBAccessPageUrl.DBAccessID);
            // The stored connection string is encrypted, so it is decrypted before comparing.
            Assert.Equal(Conn[2], PublicFuction.Decrypt(dbs.GetServerConnStringByDBID(2)));
            // Only the partitions are listed, comma-separated, without the main DB.
            Assert.Equal("2,3", DBAccessPageUrl.GetSubIDList(1));
        }

        [Fact]
        public void J62_merges_one_query_over_both_partitions()
        {
            DataTable dt = new DataTable();
            // The ID list "2,3" runs the statement on each partition. Each row gets an
            // ObteLix_DbId column naming its source.
            Assert.Equal(100, DataSource.Query("SELECT DBPartitionID FROM System_Configs", null, dt, "2,3").Code);
            // Rows are sorted before comparing because the merge order is not fixed.
            Assert.Equal(new[] { "2:2", "3:3" }, dt.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r["ObteLix_DbId"]).OrderBy(s => s).ToArray());
            // GROUP BY with a filter matching only partition 2 leaves partition 3 with no rows.
            // The merge still succeeds.
            Assert.Equal(100, DataSource.Query("SELECT ISNULL(COUNT(*), 0) AS N FROM System_Configs WHERE DBPartitionID = 2 GROUP BY DBPartitionID", null, dt = new DataTable(), "2,3").Code);
            Assert.Equal("1:2", string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r["N"] + ":" + r["ObteLix_DbId"])));   // partition 3 gives no row

            // the precincts chosen on a page ("PrecinctID_DBID") go each to its partition, with the one in Sys_SegmentId
            TestSite.Request(1, "http://localhost/default.aspx", "Sys_SegmentId=3");
            ParameterList pl = new ParameterList();
            // Each value is "PrecinctID_DBID".
            pl.addParameter("@PrecinctIDs", SqlDbType.VarChar, 0, "41_2,42_2");
            // The list is split per partition: 41_2 and 42_2 become "41,42" for partition 2.
            // Partition 3, named only by Sys_SegmentId, gets an empty string.
            IList<SegmentCommand> commands = SegmentCommandRule.Instance().CreateSegmentCommandList("SELECT DBPartitionID, @PrecinctIDs AS PrecinctIDs FROM System_Configs", pl, "@PrecinctIDs");
            dt = new DataTable();
            Assert.Equal(100, DataSource.Query(commands, dt).Code);
            Assert.Equal(new[] { "2:41,42", "3:" }, dt.Rows.Cast<DataRow>().Select(r => r[0] + ":" + r["PrecinctIDs"]).OrderBy(s => s).ToArray());
        }

        [Fact]
        public void J62_merges_row_numbers_counts_and_identity_sums_with_an_empty_partition()
        {
            DBAccessPageUrl.IsUsingDBRoute = true;
            // The '/Charge/' route with read splitting on covers partition 2 and its replica,
            // partition 3.
            ReadSplitting(true);   // the page folder's partitions: 2 and its replica 3
            try
            {
                TestSite.Request(1, "http://localhost/Charge/List.aspx");
                DataTable dt = new DataTable();
                Assert.Equal(100, DataSource.QueryAllDB("SELECT ROW_NUMBER() OVER (ORDER BY ID) AS RN, COUNT(*) OVER () AS N, ID + 1 AS NextID FROM System_Configs WHERE DBPartitionID = 2", null, dt).Code);
                // Column types of the merged table must match the partition that returned rows,
                // even though the other returned none.
                Assert.Equal(new[] { typeof(long), typeof(int), typeof(long) }, new[] { dt.Columns["RN"].DataType, dt.Columns["N"].DataType, dt.Columns["NextID"].DataType });
                // Partition 3 has no DBPartitionID 2 row, so only partition 2's single row
                // appears: row 1, count 1, NextID 2.
                Assert.Equal("1:1:2", string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r["RN"] + ":" + r["N"] + ":" + r["NextID"])));   // partition 3 gives no row
                Assert.Equal(100, DataSource.QueryAllDB("SELECT MAX(ID) AS M FROM System_Configs WHERE DBPartitionID = 2 GROUP BY DBPartitionID", null, dt = new DataTable()).Code);
                Assert.Equal(typeof(long), dt.Columns["M"].DataType);
            }
            finally
            {
                DBAccessPageUrl.IsUsingDBRoute = false;
                ReadSplitting(false);
            }
        }

        [Fact]
        public void J63_throttles_each_statement_while_it_runs()
        {
            CurrentLimitRule rule = new CurrentLimitRule();
            // Begin records a normalised form of the statement: lowercased and cut before WHERE,
            // giving 'select * from system_users ', stored with the user ID.
            Assert.Equal(100, rule.Begin("SELECT * FROM System_Users WHERE UserID = 1").Code);
            Assert.Equal(1L, Count(1, "System_CurrentLimit WHERE [SQL] = 'select * from system_users ' AND UserID = 1"));
            // Another statement with the same normalised form, begun while the first is still
            // recorded, is refused.
            Assert.Equal(-9876, new CurrentLimitRule().Begin("SELECT * FROM System_Users WHERE UserID = 2").Code);   // still running: refused
            rule.End();
            rule = new CurrentLimitRule();
            // After End the same form is accepted again.
            Assert.Equal(100, rule.Begin("SELECT * FROM System_Users WHERE UserID = 3").Code);   // ended (in the background): runs again
            rule.End();
            // End clears its row in the background, so the test polls up to 50 × 100 ms = 5 s for
            // the rows to disappear.
            for (int i = 0; i < 50 && Count(1, "System_CurrentLimit WHERE [SQL] = 'select * from system_users '") > 0; i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(0L, Count(1, "System_CurrentLimit WHERE [SQL] = 'select * from system_users '"));
        }

        [Fact]
        public void J66_backs_a_partition_up_to_disk()
        {
            // The file name includes the test database's port, so runs against different ports
            // write different files.
            string file = Path.Combine(Path.GetTempPath(), "belleria-backup-" + TestDatabase.Port + ".bak");
            // A non-negative result and a non-empty file together count as a successful backup.
            Assert.True(new SystemOperationLog().backupDatebase("BelleRia_P2", file) >= 0);
            Assert.True(new FileInfo(file).Length > 0);
            File.Delete(file);
        }
    }
}
