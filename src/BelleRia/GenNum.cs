/*
 * Issues sequential reference numbers, checks workflow approvals and reports workflow events to a
 * remote HTTP service, all backed by SQL Server. Most number methods read the largest sequence
 * value already stored under the current period prefix, add one, zero-pad it and put the period in
 * front. The approval checks load the latest human step per node and owner for a task, then test
 * each listed node's comment against a fixed string. Event reporting builds a JSON envelope, posts
 * it, and writes the outcome to an event log table, falling back to a text file when that insert
 * fails. Each static method rebuilds its connection string from Server.config on every call.
 */
#region
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using System.Collections;
using System.IO;
using System.Net;
using BelleRia.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.Configuration;
#endregion
namespace BelleRia
{
    /// <summary>
    /// 自动生成编号
    /// </summary>
    public class GenNum
    {
        /// <summary>
        /// Chooses the data source used by GetWorkOrderID; no other method in the class reads it.
        /// </summary>
        private bool fromBPM;
        public bool FromBPM
        {
            get { return fromBPM; }
            set { fromBPM = value; }
        }

        public GenNum()
        {
        }

        /// <summary>
        /// Pass true when the caller runs inside the workflow engine, so GetWorkOrderID queries
        /// through BPMWorkFlow.BPMDataSource instead of DataSource.
        /// </summary>
        public GenNum(bool BPMInvoke)
        {
            this.fromBPM = BPMInvoke;
        }
        /// <summary>
        /// 调用例子
        /// 委托处理单编号：6位数流水号2006年8月
        /// ////2007年1月份以后编号：6位数流水号
        /// </summary>
        /// <returns></returns>
        public string GetWorkOrderID()
        {
            string sTemp = string.Empty;
            // The month filter uses the database server's clock, while the prefix added later
            // comes from the local clock.
            string strsql = "select max(WorkOrderID) as MaxWorkOrderID from BPM_投诉处理单 where YEAR(CreateDate)=YEAR(GETDATE()) and MONTH(CreateDate)=MONTH(GETDATE())";
            DataTable dt = new DataTable();
            // Both branches run the same SQL and fill dt; they differ only in the data-source
            // class.
            if (FromBPM)
            {
                BelleRia.BPMWorkFlow.BPMDataSource.Query(strsql, null, dt);
            }
            else
            {
                DataSource.Query(strsql, null, dt);
            }

            // A MAX aggregate without GROUP BY returns one row even when nothing matches, so an
            // empty month usually shows up as a null MaxWorkOrderID handled just below, not as
            // zero rows.
            if (dt.Rows.Count > 0)
            {
                //MaxWorkOrderID
                string sOldValue = PublicFuction.CNullToStr(dt.Rows[0]["MaxWorkOrderID"]);
                // A null or empty maximum means no order exists yet this month, so numbering
                // restarts at 000001.
                if (string.IsNullOrEmpty(sOldValue))
                {
                    sTemp = CreateWorkOrderID();
                }
                else
                {
                    // Drops the first six characters, the yyyyMM prefix, and keeps the sequence
                    // part; a stored value shorter than six characters would throw here.
                    sOldValue = sOldValue.Substring(6);
                    int iTemp = Convert.ToInt32(sOldValue);
                    iTemp += 1;
                    // For example a stored maximum ending in 000123 parses to 123, becomes 124 and
                    // pads back to 000124; past 999999 PadLeft does not truncate, so the suffix
                    // grows to seven digits.
                    sOldValue = iTemp.ToString().PadLeft(6, '0');
                    sTemp = System.DateTime.Now.ToString("yyyyMM") + sOldValue;
                }
            }
            else
            {
                sTemp = CreateWorkOrderID();
            }
            return sTemp;
        }

        private string CreateWorkOrderID()
        {
            DateTime dtNow = System.DateTime.Now;
            // The first number of a month is the current yyyyMM followed by the fixed sequence
            // 000001.
            string sCreateNumber = dtNow.ToString("yyyyMM") + "000001";
            return sCreateNumber;
        }

        /// <summary>
        /// 获得BPM_CompFW插入后的编号信息
        /// </summary>
        /// <returns></returns>
        public static string GetBPMCompFWNumber()
        {

            string str = GetConnectionString();
            string CreateNumber = "";
            SqlConnection conn = new SqlConnection(str);
            conn.Open();
            // Style 112 gives yyyymmdd, and varchar(4) keeps only the year, so this matches
            // numbers that start with the current year; ISNULL turns an empty year into 0, making
            // the result at least 1.
            string GetCreateNumber = "select Isnull(max(Convert(int,right(Number,4))),0) + 1 as newnum  from BPM_CompFW where left(Isnull(Number,''),4) = Convert(varchar(4),GETDATE(),112)";
            SqlCommand cmd1 = new SqlCommand(GetCreateNumber, conn);
            // ExecuteScalar returns the single computed integer, and ToString gives its decimal
            // digits, for example 42 becomes "42".
            string Number = cmd1.ExecuteScalar().ToString();
            // Left-pads the sequence to four digits: "7" becomes "0007" and "42" becomes "0042"; a
            // value of five or more digits matches no case and is kept as it is.
            switch (Number.Length)
            {
                case 0:
                    Number = "0001";
                    break;
                case 1:
                    if (Number == "0")
                    {
                        Number = "0001";
                    }
                    else
                    {
                        Number = "000" + Number;
                    }
                    break;
                case 2:
                    Number = "00" + Number;
                    break;
                case 3:
                    Number = "0" + Number;
                    break;
                case 4:
                    break;
            }
            conn.Close();
            // Produces year, hyphen, sequence, such as yyyy-0042; because the query reads the
            // first four and the last four characters, this layout must stay stable for later
            // calls to find the current maximum.
            CreateNumber += DateTime.Today.ToString("yyyy");
            CreateNumber += "-";
            CreateNumber += Number;
            return CreateNumber;

        }
        /// <summary>
        /// 获得生成BPM_CompFW信息的文件号
        /// </summary>
        /// <returns></returns>
        public static string GetBPMCompFWNum()
        {
            string str = GetConnectionString();
            string CreateNumber = "";
            SqlConnection conn = new SqlConnection(str);
            conn.Open();
            // Counts rows whose NumYear starts with the current year instead of reading a maximum,
            // so the result follows how many rows exist for that year; with no rows it is 1.
            string GetCreateNumber = "select count(*) + 1 as newnum  from BPM_CompFW where left(Isnull(NumYear,''),4) = Convert(varchar(4),GETDATE(),112)";
            SqlCommand cmd1 = new SqlCommand(GetCreateNumber, conn);
            // The count is returned unpadded, so the tenth row yields "10" and the first yields
            // "1".
            string Number = cmd1.ExecuteScalar().ToString();
            conn.Close();
            CreateNumber = Number;
            return CreateNumber;
        }

        /// <summary>
        /// 获得生成投诉受理单的号
        /// </summary>
        /// <returns></returns>
        public static string GetServicesID()
        {
            string str = GetConnectionString();
            string CreateNumber = "";
            SqlConnection conn = new SqlConnection(str);
            conn.Open();
            // Matches IDs whose first six characters equal the current yyyyMM (style 112 truncated
            // to six), takes the last six digits as an integer and adds one; a month with no rows
            // gives 1.
            string GetCreateNumber = "select Isnull(max(Convert(int,right(ServicesID,6))),0) + 1 as newnum  from BPM_投诉处理单 where left(Isnull(ServicesID,''),6) = Convert(varchar(6),GETDATE(),112)";
            SqlCommand cmd1 = new SqlCommand(GetCreateNumber, conn);
            string Number = cmd1.ExecuteScalar().ToString();
            // Pads the sequence to six digits, for example "7" to "000007" and "1234" to "001234";
            // values of seven or more digits pass through unchanged.
            switch (Number.Length)
            {
                case 0:
                    Number = "000001";
                    break;
                case 1:
                    if (Number == "0")
                    {
                        Number = "000001";
                    }
                    else
                    {
                        Number = "00000" + Number;
                    }
                    break;
                case 2:
                    Number = "0000" + Number;
                    break;
                case 3:
                    Number = "000" + Number;
                    break;
                case 4:
                    Number = "00" + Number;
                    break;
                case 5:
                    Number = "0" + Number;
                    break;
                case 6:
                    break;
            }
            conn.Close();
            // The result is yyyyMM plus six digits, the same layout the query slices with
            // left(...,6) and right(...,6), so a changed layout would reset or corrupt the
            // numbering.
            CreateNumber += DateTime.Today.ToString("yyyyMM");
            CreateNumber += Number;
            return CreateNumber;
        }

        /// <summary>
        /// 获得投诉处理信息的编号
        /// </summary>
        /// <returns></returns>
        public static string GetCommentsID()
        {
            string str = GetConnectionString();
            string CreateNumber = "";
            SqlConnection conn = new SqlConnection(str);
            conn.Open();
            // Same scheme as GetServicesID, but the sequence is kept per month within
            // BPM_CommentsHandle, independent of the other tables.
            string GetCreateNumber = "select Isnull(max(Convert(int,right(ServicesID,6))),0) + 1 as newnum  from BPM_CommentsHandle where left(Isnull(ServicesID,''),6) = Convert(varchar(6),GETDATE(),112)";
            SqlCommand cmd1 = new SqlCommand(GetCreateNumber, conn);
            string Number = cmd1.ExecuteScalar().ToString();
            switch (Number.Length)
            {
                case 0:
                    Number = "000001";
                    break;
                case 1:
                    if (Number == "0")
                    {
                        Number = "000001";
                    }
                    else
                    {
                        Number = "00000" + Number;
                    }
                    break;
                case 2:
                    Number = "0000" + Number;
                    break;
                case 3:
                    Number = "000" + Number;
                    break;
                case 4:
                    Number = "00" + Number;
                    break;
                case 5:
                    Number = "0" + Number;
                    break;
                case 6:
                    break;
            }
            conn.Close();
            CreateNumber += DateTime.Today.ToString("yyyyMM");
            CreateNumber += Number;
            return CreateNumber;
        }
        /// <summary>
        /// 获得咨询信息的编号
        /// </summary>
        /// <returns></returns>
        public static string GetConsultID()
        {
            string str = GetConnectionString();
            string CreateNumber = "";
            SqlConnection conn = new SqlConnection(str);
            conn.Open();
            // Same monthly yyyyMM plus six-digit scheme, counted separately within BPM_Consult.
            string GetCreateNumber = "select Isnull(max(Convert(int,right(ServicesID,6))),0) + 1 as newnum  from BPM_Consult where left(Isnull(ServicesID,''),6) = Convert(varchar(6),GETDATE(),112)";
            SqlCommand cmd1 = new SqlCommand(GetCreateNumber, conn);
            string Number = cmd1.ExecuteScalar().ToString();
            switch (Number.Length)
            {
                case 0:
                    Number = "000001";
                    break;
                case 1:
                    if (Number == "0")
                    {
                        Number = "000001";
                    }
                    else
                    {
                        Number = "00000" + Number;
                    }
                    break;
                case 2:
                    Number = "0000" + Number;
                    break;
                case 3:
                    Number = "000" + Number;
                    break;
                case 4:
                    Number = "00" + Number;
                    break;
                case 5:
                    Number = "0" + Number;
                    break;
                case 6:
                    break;
            }
            conn.Close();
            CreateNumber += DateTime.Today.ToString("yyyyMM");
            CreateNumber += Number;
            return CreateNumber;
        }
        /// <summary>
        /// 获得建议信息的编号
        /// </summary>
        /// <returns></returns>
        public static string GetAdviceID()
        {
            string str = GetConnectionString();
            string CreateNumber = "";
            SqlConnection conn = new SqlConnection(str);
            conn.Open();
            // Same monthly scheme, counted separately within BPM_AdviceForm.
            string GetCreateNumber = "select Isnull(max(Convert(int,right(ServicesID,6))),0) + 1 as newnum  from BPM_AdviceForm where left(Isnull(ServicesID,''),6) = Convert(varchar(6),GETDATE(),112)";
            SqlCommand cmd1 = new SqlCommand(GetCreateNumber, conn);
            string Number = cmd1.ExecuteScalar().ToString();
            switch (Number.Length)
            {
                case 0:
                    Number = "000001";
                    break;
                case 1:
                    if (Number == "0")
                    {
                        Number = "000001";
                    }
                    else
                    {
                        Number = "00000" + Number;
                    }
                    break;
                case 2:
                    Number = "0000" + Number;
                    break;
                case 3:
                    Number = "000" + Number;
                    break;
                case 4:
                    Number = "00" + Number;
                    break;
                case 5:
                    Number = "0" + Number;
                    break;
                case 6:
                    break;
            }
            conn.Close();
            CreateNumber += DateTime.Today.ToString("yyyyMM");
            CreateNumber += Number;
            return CreateNumber;
        }
        /// <summary>
        /// 获得其他处理信息的编号
        /// </summary>
        /// <returns></returns>
        public static string GetOtherID()
        {
            string str = GetConnectionString();
            string CreateNumber = "";
            SqlConnection conn = new SqlConnection(str);
            conn.Open();
            // Same monthly scheme, counted separately within BPM_OtherHandle.
            string GetCreateNumber = "select Isnull(max(Convert(int,right(ServicesID,6))),0) + 1 as newnum  from BPM_OtherHandle where left(Isnull(ServicesID,''),6) = Convert(varchar(6),GETDATE(),112)";
            SqlCommand cmd1 = new SqlCommand(GetCreateNumber, conn);
            string Number = cmd1.ExecuteScalar().ToString();
            switch (Number.Length)
            {
                case 0:
                    Number = "000001";
                    break;
                case 1:
                    if (Number == "0")
                    {
                        Number = "000001";
                    }
                    else
                    {
                        Number = "00000" + Number;
                    }
                    break;
                case 2:
                    Number = "0000" + Number;
                    break;
                case 3:
                    Number = "000" + Number;
                    break;
                case 4:
                    Number = "00" + Number;
                    break;
                case 5:
                    Number = "0" + Number;
                    break;
                case 6:
                    break;
            }
            conn.Close();
            CreateNumber += DateTime.Today.ToString("yyyyMM");
            CreateNumber += Number;
            return CreateNumber;
        }
        /// <summary>
        /// 获得投诉报告的编号
        /// </summary>
        /// <returns></returns>
        public static string GetReportID()
        {
            string str = GetConnectionString();
            string CreateNumber = "";
            SqlConnection conn = new SqlConnection(str);
            conn.Open();
            // Reads the Number column instead of ServicesID; otherwise the monthly yyyyMM plus
            // six-digit rule matches the methods above.
            string GetCreateNumber = "select Isnull(max(Convert(int,right(Number,6))),0) + 1 as newnum  from BPM_ComplaintReport where left(Isnull(Number,''),6) = Convert(varchar(6),GETDATE(),112)";
            SqlCommand cmd1 = new SqlCommand(GetCreateNumber, conn);
            string Number = cmd1.ExecuteScalar().ToString();

            // Pads as in the other six-digit methods: a maximum ending in 000099 yields 100, which
            // becomes "000100".
            switch (Number.Length)
            {
                case 0:
                    Number = "000001";
                    break;
                case 1:
                    if (Number == "0")
                    {
                        Number = "000001";
                    }
                    else
                    {
                        Number = "00000" + Number;
                    }
                    break;
                case 2:
                    Number = "0000" + Number;
                    break;
                case 3:
                    Number = "000" + Number;
                    break;
                case 4:
                    Number = "00" + Number;
                    break;
                case 5:
                    Number = "0" + Number;
                    break;
                case 6:
                    break;
            }
            conn.Close();
            CreateNumber += DateTime.Today.ToString("yyyyMM");
            CreateNumber += Number;
            return CreateNumber;
        }

        /// <summary>
        /// 获得房屋所在的投诉次数
        /// </summary>
        /// <returns></returns>
        public static string GetComplaintsCountByHouseID(string HouseID)
        {
            string str = GetConnectionString();
            SqlConnection conn = new SqlConnection(str);
            String sValue = "";
            // An empty ID or "0" skips the database and reports "1"; a null ID does not match
            // either test and goes on to the query.
            if (HouseID == "" || HouseID == "0")
            {
                sValue = "1";
                return sValue;
            }
            try
            {
                conn.Open();
                // Counts all rows for the room regardless of date, so a room with no rows returns
                // "0" while a failed query returns "1".
                string strsql = "select count(*) as newnum  from BPM_投诉处理单 where CustomerRoomID = @HouseID";
                SqlCommand cmd1 = new SqlCommand(strsql, conn);
                cmd1.Parameters.AddWithValue("@HouseID", HouseID);
                sValue = cmd1.ExecuteScalar().ToString();
            }
            catch
            {
                // Any exception, from opening the connection to running the query, is swallowed
                // and reported as a count of 1.
                sValue = "1";
            }
            finally
            {
                conn.Close();
            }

            return sValue;
        }

        private static string GetConnectionString()
        {
            String strClassName = "";
            XmlDocument doc = new XmlDocument();
            // Server.config is read from the application base directory; a missing file or any
            // missing node below throws, because SelectSingleNode returns null and InnerText is
            // then read from it.
            doc.Load(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Server.config"));
            String server = doc.SelectSingleNode("/configuration/application/database/Server").InnerText.ToString();
            String user = doc.SelectSingleNode("/configuration/application/database/Uid").InnerText.ToString();
            String password = doc.SelectSingleNode("/configuration/application/database/Password").InnerText.ToString();
            String database = doc.SelectSingleNode("/configuration/application/database/Database").InnerText.ToString(); ;
            // The password is wrapped in single quotes inside the connection string, and the user
            // id and password are written as SQL Server authentication keys.
            strClassName = "server=" + server + ";database=" + database + ";UId=" + user + ";Pwd='" + password + "'";
            return strClassName;
        }
        /// <summary>
        /// 判断节点原文意见审批是否自动审批
        /// bmp参与审核节点也需要权签原文意见才行
        /// </summary>
        /// <param name="TaskID"></param>
        /// <param name="StepNameList"></param>
        /// <param name="NodeName"></param>
        /// <param name="Comments"></param>
        /// <returns></returns>
        public static Boolean JudgeAutoAudit(object TaskID, string StepNameList, string NodeName, string Comments)
        {
            try
            {
                // A null TaskID throws here, which the catch below turns into false.
                string taskid = TaskID.ToString();
                if (string.IsNullOrEmpty(taskid)) return false;
                if (string.IsNullOrEmpty(StepNameList)) return false;

                // Each comma-separated node name gets its own parameter, @Step0, @Step1 and so on,
                // so "A,B" makes the IN list "@Step0,@Step1"; names are not trimmed, so "A, B"
                // looks for " B".
                string[] stepNames = StepNameList.Split(',');
                string[] stepParams = new string[stepNames.Length];
                for (int k = 0; k < stepNames.Length; k++)
                    stepParams[k] = "@Step" + k;
                string newstepnamelist = string.Join(",", stepParams);

                DataTable dt = new DataTable();
                // NOT EXISTS keeps only the newest human step, the highest StepID, for each node
                // and owner pair, so an earlier comment from the same owner on the same node is
                // ignored.
                string select = @"SELECT * FROM BPMInstProcSteps a
                                    WHERE a.TaskID=@TaskID and a.HumanStep=1 and NodeName IN(" + newstepnamelist + @") 
                                    AND not exists(select 1 from BPMInstProcSteps b where b.TaskID=@TaskID AND b.HumanStep=1 and a.NodeName = b.NodeName and a.OwnerAccount=b.OwnerAccount and a.StepID < b.StepID)
                                    ORDER BY a.StepID DESC;";
                using (SqlConnection conn = new SqlConnection(GetConnectionString()))
                {
                    conn.Open();
                    SqlDataAdapter da = new SqlDataAdapter(select, conn);//绑定IID数据库和SQL查询语句
                    da.SelectCommand.Parameters.AddWithValue("@TaskID", taskid);
                    for (int k = 0; k < stepNames.Length; k++)
                        da.SelectCommand.Parameters.AddWithValue(stepParams[k], stepNames[k]);
                    da.Fill(dt);//将sql语句查询出来的数据填充到dt中
                    conn.Close();
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    // If the query finds no rows, this block is skipped and the method returns
                    // false at the end.
                    bool isAuto = true;
                    string[] array = StepNameList.Split(',');//将字符串分割成数组
                    for (int i = 0; i < array.Length; i++)
                    {
                        isAuto = true;
                        // The node being approved right now has no stored comment yet, so the
                        // Comments argument is tested in its place.
                        if (array[i] == NodeName)
                        {
                            if (Comments != "同意原文意见")
                                isAuto = false;
                        }
                        else
                        {
                            // Every owner's latest row for this node must carry the fixed comment
                            // string; a null Comments column reads as an empty string and fails
                            // the test.
                            for (int j = 0; j < dt.Rows.Count; j++)
                            {
                                if (array[i] == dt.Rows[j]["NodeName"].ToString())
                                {
                                    // A listed node with no matching rows keeps isAuto true and
                                    // passes, so only rows that exist can block.
                                    if (dt.Rows[j]["Comments"].ToString() != "同意原文意见")
                                    {
                                        isAuto = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!isAuto)
                            return false;
                    }
                    // Reached only when every listed node passed: for example, list "A,B", current
                    // node "B" with the matching comment, and each of A's rows matching gives
                    // true.
                    return true;
                }
            }
            catch
            {
                // Any exception, including a bad connection or config, yields false, so callers
                // cannot tell an error from a refusal.
                return false;
            }
            return false;
        }

        /// <summary>
        /// 判断节点原文意见审批是否自动审批
        /// 参与审批节点，没有写意见也按之前审批的处理,临危预警服务中心－质量监察主管审批
        /// </summary>
        /// <param name="TaskID"></param>
        /// <param name="StepNameList"></param>
        /// <param name="NodeName"></param>
        /// <param name="Comments"></param>
        /// <returns></returns>
        public static Boolean JudgeAutoAuditSpecial(object TaskID, string StepNameList, string NodeName, string Comments)
        {
            try
            {
                string taskid = TaskID.ToString();
                if (string.IsNullOrEmpty(taskid)) return false;
                if (string.IsNullOrEmpty(StepNameList)) return false;

                // Parameter building and the query are identical to JudgeAutoAudit; only the
                // per-node test below differs.
                string[] stepNames = StepNameList.Split(',');
                string[] stepParams = new string[stepNames.Length];
                for (int k = 0; k < stepNames.Length; k++)
                    stepParams[k] = "@Step" + k;
                string newstepnamelist = string.Join(",", stepParams);

                DataTable dt = new DataTable();
                string select = @"SELECT * FROM BPMInstProcSteps a
                                    WHERE a.TaskID=@TaskID and a.HumanStep=1 and NodeName IN(" + newstepnamelist + @") 
                                    AND not exists(select 1 from BPMInstProcSteps b where b.TaskID=@TaskID AND b.HumanStep=1 and a.NodeName = b.NodeName and a.OwnerAccount=b.OwnerAccount and a.StepID < b.StepID)
                                    ORDER BY a.StepID DESC;";
                using (SqlConnection conn = new SqlConnection(GetConnectionString()))
                {
                    conn.Open();
                    SqlDataAdapter da = new SqlDataAdapter(select, conn);//绑定IID数据库和SQL查询语句
                    da.SelectCommand.Parameters.AddWithValue("@TaskID", taskid);
                    for (int k = 0; k < stepNames.Length; k++)
                        da.SelectCommand.Parameters.AddWithValue(stepParams[k], stepNames[k]);
                    da.Fill(dt);//将sql语句查询出来的数据填充到dt中
                    conn.Close();
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    bool isAuto = true;
                    string[] array = StepNameList.Split(',');//将字符串分割成数组
                    for (int i = 0; i < array.Length; i++)
                    {
                        isAuto = true;
                        // For the current node the Comments argument must match the fixed string,
                        // as in JudgeAutoAudit.
                        if (array[i] == NodeName)
                        {
                            if (Comments != "同意原文意见")
                                isAuto = false;
                            // For the node name tested on this line, an empty or null Comments
                            // argument also passes.
                            if (array[i] == "参与评审部门意见")
                            {
                                if (string.IsNullOrEmpty(Comments))
                                    isAuto = true;
                            }
                        }
                        else
                        {
                            // Rows arrive newest first because of ORDER BY StepID DESC, and each
                            // node's rows are scanned in that order.
                            for (int j = 0; j < dt.Rows.Count; j++)
                            {
                                if (array[i] == dt.Rows[j]["NodeName"].ToString())
                                {
                                    // For the special node, the first row with an empty comment
                                    // ends the scan with a pass, so older rows of that node after
                                    // it are not checked.
                                    if (array[i] == "参与评审部门意见")
                                    {
                                        if (string.IsNullOrEmpty(dt.Rows[j]["Comments"].ToString()))
                                        {
                                            isAuto = true;
                                            break;
                                        }
                                    }

                                    // For any other node, and for special-node rows that have
                                    // text, the comment must equal the fixed string or the node
                                    // fails.
                                    if (dt.Rows[j]["Comments"].ToString() != "同意原文意见")
                                    {
                                        isAuto = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!isAuto)
                            return false;
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// 请求已经发了的请求
        /// </summary>
        /// <param name="ServiceName">请求的服务名称</param>
        /// <param name="NWCode">请求的服务代码</param>
        /// <param name="EventName">请求的事件名称</param>
        /// <param name="TaskID">任务ID</param>
        /// <param name="StepID">节点ID</param>
        /// <param name="CurrUserID">请求人操作账号</param>
        public static void EventPublicService(string ServiceName, string NWCode, string EventName, string TaskID, string StepID, string CurrUserID)
        {
            string json = "";
            string url = "";
            string result = "";
            // Nothing is rethrown: success and failure both go to WriteJavaEventLog, with status 0
            // or 1, and that method catches its own errors, so a caller sees no exception.
            try
            {
                // These four keys, plus the uid that GetPackageContent adds, become the Data
                // object of the request.
                Hashtable param = new Hashtable();
                param.Add("taskid", TaskID);
                param.Add("stepid", StepID);
                param.Add("curruserid", CurrUserID);
                param.Add("eventname", EventName);
                // The envelope is built before the URL is resolved, so json is already set for the
                // error log if GetServerUrl throws.
                json = GetPackageContent(NWCode, param);
                url = GetServerUrl(ServiceName);
                // On success the returned NWErrMsg text is stored as FailReason with status 0; on
                // failure the exception message plus the URL is stored with status 1.
                result = SendPost(url, json);
                //记录发送日志信息
                WriteJavaEventLog(ServiceName, NWCode, EventName, TaskID, StepID, CurrUserID, result, json, 0);
            }
            catch (Exception exx)
            {
                //记录错误日志数日
                WriteJavaEventLog(ServiceName, NWCode, EventName, TaskID, StepID, CurrUserID, exx.Message + ";" + url, json, 1);
            }
        }

        /// <summary>
        /// 获取Java请求地址
        /// </summary>
        /// <returns></returns>
        private static string GetServerUrl(string ServiceName)
        {
            string url = "";
            try
            {
                string JavaServiceBase = "";
                // Opens Server.config as a mapped configuration file, the same file
                // GetConnectionString parses by hand, and reads its appSettings section.
                string strServerPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Server.config");
                ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = strServerPath };
                Configuration configure = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                if (configure.AppSettings.Settings["JavaServiceBase"] == null)
                    throw new Exception
                        ("获取Java服务器访问路径失败，请配置JavaServiceBase节点内容。");
                // Trailing slashes are trimmed so exactly one slash separates the base from
                // ServiceName, whether or not the setting ends in one.
                JavaServiceBase = configure.AppSettings.Settings["JavaServiceBase"].Value.TrimEnd('/');
                url = string.Format("{0}/{1}", JavaServiceBase, ServiceName);
            }
            catch (Exception ex)
            {
                // Wraps every failure, including the missing-setting exception above, in one
                // exception whose message carries the inner message.
                throw new Exception("获取Java请求地址部分出错：" + ex.Message);
            }
            return url;
        }

        /// <summary>
        /// 获取请求的包内容
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private static string GetPackageContent(string NWCode, Hashtable param)
        {
            StringBuilder sb = new StringBuilder();
            // Adds uid to the caller's Hashtable itself, so the table passed in is changed; an
            // existing uid entry is kept.
            if (!param.ContainsKey("uid")) //如果没有uid参数，则补充
            {
                param.Add("uid", BelleRia.Ado.SystemUsers.UserID);
            }
            // Hashtable enumeration order is not defined, so the key order inside Data can differ
            // between runs; a null value concatenates as an empty string.
            IDictionaryEnumerator enumerator = param.GetEnumerator();
            while (enumerator.MoveNext())
            {
                sb.Append("\"" + enumerator.Key + "\":\"" + enumerator.Value + "\",");
            }
            if (sb.Length > 0)
            {
                // Removes the comma after the last pair; with an empty table nothing is appended,
                // and the check avoids removing from an empty builder.
                sb.Remove(sb.Length - 1, 1);
            }
            // Wraps the pairs as a one-element JSON array: Request holds Head with NWCode and Data
            // with the key-value pairs, all written as strings.
            string str = "[{\"Request\": {\"Head\": {\"NWCode\": \"" + NWCode + "\"}, \"Data\": {" + sb.ToString() + "}}}]";
            return str;
        }

        /// <summary>
        /// 发送post请求并返回结果信息
        /// </summary>
        /// <param name="url">请求的url地址</param>
        /// <param name="json">请求的json数据</param>
        /// <returns></returns>
        private static string SendPost(string url, string json)
        {
            string responseContent = "";
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                // ContentLength must be the UTF-8 byte count, not the character count, since
                // non-ASCII text takes several bytes per character.
                byte[] requestBody = Encoding.UTF8.GetBytes(json);
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentLength = requestBody.Length;
                request.ContentType = "text/xml;charset=utf-8";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(requestBody, 0, requestBody.Length);
                }

                response = (HttpWebResponse)request.GetResponse();
                // Non-success statuses usually surface as a WebException from GetResponse; this
                // check also rejects success codes other than 200.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(string.Format("请求失败，返回状态为: {0}", response.StatusCode));
                }

                Stream responseReader = response.GetResponseStream();
                StreamReader responseStream = new StreamReader(responseReader, Encoding.UTF8);
                //获取字符串
                responseContent = responseStream.ReadToEnd();
                responseStream.Close();
                responseReader.Close();
                // Line breaks are stripped before parsing; the reply must be a JSON array, and
                // only its first element is read.
                JArray jarr = JArray.Parse(responseContent.Replace("\r\n", ""));
                if (jarr.Count > 0)
                {
                    JToken jt = jarr[0];
                    //处理执行结果信息
                    string NWRespCode = jt.SelectToken("Response.Data.NWRespCode").ToString();
                    // "0000" is the only success code; NWErrMsg is then returned as the result
                    // text, while any other code becomes an exception carrying code and message.
                    if (NWRespCode.Equals("0000"))
                    {
                        return jt.SelectToken("Response.Data.NWErrMsg").ToString();
                    }
                    else
                    {
                        throw new Exception("Java回复执行出错，错误码，【" + NWRespCode + "】，错误提示"
                            + jt.SelectToken("Response.Data.NWErrMsg").ToString());
                    }
                }
                else
                {
                    throw new Exception("解析返回数据为空,返回数据" + responseContent);
                }
            }
            catch (Exception ex)
            {
                // Rewraps every error, including those thrown above, and appends whatever response
                // text was read so far, which is empty if the failure came before reading.
                throw new Exception("发送请求部分出错：" + ex.Message + responseContent);
            }
            finally
            {
                // Closing the response releases the connection; Abort runs on every path,
                // including after a successful read.
                if (response != null)
                {
                    response.Close();
                }
                if (request != null)
                {
                    request.Abort();
                }
            }
        }

        /// <summary>
        /// 记录Java请求执行过程信息
        /// </summary>
        /// <param name="ServiceName">请求的服务名称</param>
        /// <param name="NWCode">请求的服务代码</param>
        /// <param name="EventName">请求的事件名称</param>
        /// <param name="TaskID">任务ID</param>
        /// <param name="StepID">节点ID</param>
        /// <param name="CurrUserID">请求人操作账号</param>
        /// <param name="FailReason">失败原因</param>
        /// <param name="RequestData">请求数据</param>
        /// <param name="HandleStatus">处理状态 0：成功，1：失败</param>
        private static void WriteJavaEventLog(string ServiceName, string NWCode, string EventName, string TaskID, string StepID,
            string CurrUserID, string FailReason, string RequestData, int HandleStatus)
        {
            try
            {
                // CreateDate is stamped by the server with GETDATE(), and HandleStatus 0 marks
                // success and 1 marks failure, as passed in by EventPublicService.
                string strSql = @"INSERT INTO BPM_EventBusinessOpLog (TaskID,StepID,EventName,ServiceName,NWCode,
                            RequestData,HandleStatus,FailReason,CreateDate,CreateUserID)
                            VALUES (@TaskID,@StepID,@EventName,@ServiceName,@NWCode,@RequestData,@HandleStatus,@FailReason,GETDATE(),@CreateUserID)";
                using (SqlConnection conn = new SqlConnection(GetConnectionString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = strSql;
                        cmd.CommandType = CommandType.Text;

                        // TaskID and StepID arrive as strings but are typed Int, so a non-numeric
                        // value fails only at ExecuteNonQuery and ends in the file log.
                        SqlParameter _pTaskID = new SqlParameter();
                        _pTaskID.ParameterName = "@TaskID";
                        _pTaskID.SqlDbType = SqlDbType.Int;
                        _pTaskID.Size = 0;
                        _pTaskID.Value = TaskID;
                        cmd.Parameters.Add(_pTaskID);

                        SqlParameter _pStepID = new SqlParameter();
                        _pStepID.ParameterName = "@StepID";
                        _pStepID.SqlDbType = SqlDbType.Int;
                        _pStepID.Size = 0;
                        _pStepID.Value = StepID;
                        cmd.Parameters.Add(_pStepID);

                        SqlParameter _pEventName = new SqlParameter();
                        _pEventName.ParameterName = "@EventName";
                        _pEventName.SqlDbType = SqlDbType.VarChar;
                        // For variable-length types Size caps what is sent, so names longer than
                        // 100 characters and NWCode past 500 are cut.
                        _pEventName.Size = 100;
                        _pEventName.Value = EventName;
                        cmd.Parameters.Add(_pEventName);

                        SqlParameter _pServiceName = new SqlParameter();
                        _pServiceName.ParameterName = "@ServiceName";
                        _pServiceName.SqlDbType = SqlDbType.VarChar;
                        _pServiceName.Size = 100;
                        _pServiceName.Value = ServiceName;
                        cmd.Parameters.Add(_pServiceName);

                        SqlParameter _pNWCode = new SqlParameter();
                        _pNWCode.ParameterName = "@NWCode";
                        _pNWCode.SqlDbType = SqlDbType.VarChar;
                        _pNWCode.Size = 500;
                        _pNWCode.Value = NWCode;
                        cmd.Parameters.Add(_pNWCode);

                        SqlParameter _pRequestData = new SqlParameter();
                        _pRequestData.ParameterName = "@RequestData";
                        _pRequestData.SqlDbType = SqlDbType.NVarChar;
                        // RequestData and FailReason are capped at 4000 characters; a long JSON
                        // body or error text is cut at that length.
                        _pRequestData.Size = 4000;
                        _pRequestData.Value = RequestData;
                        cmd.Parameters.Add(_pRequestData);

                        SqlParameter _pHandleStatus = new SqlParameter();
                        _pHandleStatus.ParameterName = "@HandleStatus";
                        _pHandleStatus.SqlDbType = SqlDbType.TinyInt;
                        _pHandleStatus.Size = 0;
                        _pHandleStatus.Value = HandleStatus;
                        cmd.Parameters.Add(_pHandleStatus);

                        SqlParameter _pFailReason = new SqlParameter();
                        _pFailReason.ParameterName = "@FailReason";
                        _pFailReason.SqlDbType = SqlDbType.NVarChar;
                        _pFailReason.Size = 4000;
                        _pFailReason.Value = FailReason;
                        cmd.Parameters.Add(_pFailReason);

                        SqlParameter _pCreateUserID = new SqlParameter();
                        _pCreateUserID.ParameterName = "@CreateUserID";
                        _pCreateUserID.SqlDbType = SqlDbType.BigInt;
                        _pCreateUserID.Size = 0;
                        // The current user id string is sent as BigInt, so it must parse as a
                        // 64-bit integer or the insert fails.
                        _pCreateUserID.Value = CurrUserID;
                        cmd.Parameters.Add(_pCreateUserID);

                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // A failed log insert is not retried; only its message goes to error.txt.
                WriteFileLog(ex.Message);
            }
        }

        /// <summary>
        /// 记录错误日志
        /// </summary>
        /// <param name="msg"></param>
        private static void WriteFileLog(string msg)
        {
            try
            {
                // error.txt sits in the application base directory, and each entry is a local
                // timestamp line followed by the message line.
                string strPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "error.txt");
                // FileMode.Append creates the file if it does not exist and writes at its end; any
                // exception, such as a locked file, is swallowed below and the entry is lost.
                FileStream fs = new FileStream(@strPath, FileMode.Append);
                byte[] bytes = Encoding.UTF8.GetBytes(DateTime.Now.ToString() + "\r\n" + msg + "\r\n");
                fs.Write(bytes, 0, bytes.Length);
                fs.Flush();
                fs.Close();
            }
            catch
            {

            }
        }

        /// <summary>
        /// 记录信息日志
        /// </summary>
        /// <param name="msg"></param>
        public static void WriteLog(string msg)
        {
            try
            {
                // Works like WriteFileLog but writes to info.txt and is public, so callers outside
                // the class can record informational messages.
                string strPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "info.txt");
                FileStream fs = new FileStream(@strPath, FileMode.Append);
                byte[] bytes = Encoding.UTF8.GetBytes(DateTime.Now.ToString() + "\r\n" + msg + "\r\n");
                fs.Write(bytes, 0, bytes.Length);
                fs.Flush();
                fs.Close();
            }
            catch
            {

            }
        }
    }
}
