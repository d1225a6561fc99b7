/*
 * Queues SMS messages in the database and keeps the company's and each user's message credit
 * counters in step with them. The public send methods split a phone string into single numbers
 * with PhoneSubGroup. Each number then goes to a private Send or UserSend, which checks its
 * length, batch duplicates and balance, and inserts a Crm_MessageInfo row. The outcome is then
 * logged through ReturnErrorMessage, AddOperationLog and, for some overloads, AddMessageInfoLog.
 * Credit is counted in 70-character segments, and the company row's PowerNum is mirrored by an
 * encrypted PowerCode that CheckMessageInfo compares before Send and Delete use the row. Every
 * method that changes PowerNum also rewrites PowerCode, and the SQL reads the UserID from the
 * current web session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BelleRia.Base;


namespace BelleRia.Ado
{
    /// <summary>表 Crm_MessageInfo 数据访问类</summary>
    public class SystemSendMobile : BusinessBase
    {
        public SystemSendMobile()
            : base("Crm_MessageInfo") 
        {
        }

        /// <summary>
        /// 得到当前企业发送信息对象
        /// </summary>
        /// <returns></returns>
        public DataTable getMessageInfo()
        {
            DataTable dt = new DataTable();
            // Only the first company row is read; callers treat an empty table as the company
            // settings not being set up, which Delete and Send report as -10.
            string strSql = " Select top 1 * From MSG_CompanyInfo"; 

            DataSource.Query(strSql, null, dt);

            return dt;
        }

        /// <summary>
        /// 得到当前用户资源包对象
        /// </summary>
        /// <returns></returns>
        public DataTable getUserMessageInfo()
        {
            DataTable dt = new DataTable();
            // The user id comes from SystemUsers.UserID; an empty table means the user has no own
            // credit row, and Delete then refunds to the system pool instead.
            string strSql = " Select top 1 * From MSG_UserInfo Where UserID=" + SystemUsers.UserID.ToString();

            DataSource.Query(strSql, null, dt);

            return dt;
        }

        /// <summary>
        /// 发送时手机号码去重
        /// </summary>
        /// <param name="BatchID">批次ID</param>
        /// <param name="MobilePhone">电话号码</param>
        /// <returns></returns>
        private bool IsSameBatchPhone(string BatchID, string MobilePhone)
        {

            // Null, empty and "0" all mean no batch, so no lookup is made and the number counts as
            // new; the customer overload of UserSend passes "0".
            if ((BatchID == "") || (BatchID == null) || BatchID == "0")
                return false;

            DataTable dt = new DataTable();
            // Selects a constant from at most one row, so a match is known from the row count
            // alone; the phone is compared exactly as given, without trimming.
            string strSql = " Select top 1 1 From CRM_MessageInfo where BatchID=@BatchID And Destination=@Destination";
            ParameterList oPs = new ParameterList();
            oPs.addParameter("@BatchID", SqlDbType.VarChar, 0, BatchID);
            // A null phone is bound as an empty string so the parameter always carries a value.
            oPs.addParameter("@Destination", SqlDbType.VarChar, 0, MobilePhone ?? "");
            DataSource.Query(strSql, oPs, dt);

            if (dt != null && dt.Rows.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 验证发送资源包信息
        /// </summary>
        /// <returns></returns>
        public bool CheckMessageInfo(DataRow dr)
        {
            try
            {
                // A CheckFlag of "0" turns the check off and accepts the row; a DBNull column
                // gives an empty string from ToString, so it does not skip the check.
                if (dr["CheckFlag"] != null && dr["CheckFlag"].ToString().Equals("0"))
                    return true;


                // The decrypted PowerCode must equal both PowerNum and SysPowerNum plus
                // UserPowerNum; for example PowerNum 500, SysPowerNum 200, UserPowerNum 300 and a
                // decrypted 500 pass, while a decrypted 499 fails.
                long lPowerCode = PublicFuction.CNullToInt64(PublicFuction.Decrypt(dr["PowerCode"].ToString()));
                if (lPowerCode == PublicFuction.CNullToInt64(dr["PowerNum"]) && lPowerCode == PublicFuction.CNullToInt64(dr["SysPowerNum"]) + PublicFuction.CNullToInt64(dr["UserPowerNum"]))
                    return true;
            }
            catch
            {
                // Any exception from the column lookups, Decrypt or the conversions is reported as
                // a failed check instead of being thrown.
                return false;
            }

            return false;
        }

        /// <summary>
        /// 验证发送资源包信息
        /// </summary>
        /// <returns></returns>
        public bool CheckUserMessageInfo(DataRow dr)
        {
            try
            {
                // The user row has no split into system and user pools, so only the decrypted
                // PowerCode is compared with PowerNum.
                long lPowerCode = PublicFuction.CNullToInt64(PublicFuction.Decrypt(dr["PowerCode"].ToString()));
                if (lPowerCode == PublicFuction.CNullToInt64(dr["PowerNum"]))
                    return true;
            }
            catch
            {
                return false;
            }

            return false;
        }
        /// <summary>
        /// 分割号码字符串发送
        /// </summary>
        /// <param name="Phone"></param>
        /// <returns></returns>
        public static string[] PhoneSubGroup(string Phone)
        {
            // A fixed array of 10000 slots collects every piece; unused slots stay null, which is
            // why callers stop at the first null, and more than 10000 pieces make CopyTo throw.
            string[] phones = new string[10000];
            long count = 0;
            string[] commaParts;
            int i;
            string[] barParts;
            int j;
            string[] semicolonParts;
            string[] spaceParts;
            int k;
            char[] separator;
            separator = new char[1];
            separator[0] = ',';
            // Splitting runs in four nested levels, by comma, bar, semicolon and then space, and
            // pieces are written in order, so "a,b|c;d e" yields a, b, c, d, e. Empty pieces from
            // doubled or trailing separators are kept as empty strings, and a null Phone throws.
            commaParts = Phone.Split(separator);
            for (i = 0; i < commaParts.Length; i++)
            {
                string commaPart;
                commaPart = commaParts[i];

                separator = new char[1];
                separator[0] = '|';

                barParts = commaPart.Split(separator);
                for (j = 0; j < barParts.Length; j++)
                {
                    string barPart;
                    barPart = barParts[j];

                    separator = new char[1];
                    separator[0] = ';';
                    semicolonParts = barPart.Split(separator);
                    for (k = 0; k < semicolonParts.Length; k++)
                    {
                        string semicolonPart;
                        semicolonPart = semicolonParts[k];
                        separator = new char[1];
                        separator[0] = ' ';
                        spaceParts = semicolonPart.Split(separator);
                        // count is the next free slot, so each level's pieces are appended
                        // directly after the ones already written.
                        spaceParts.CopyTo(phones, count);
                        count += spaceParts.Length;
                    }
                }
            }
            return phones;

        }

        /// <summary>
        /// 添加操作日志
        /// </summary>
        /// <param name="Code">执行短信代码</param>
        /// <param name="phoneNum">发送的号码</param>
        public void AddOperationLog(int Code, string phoneNum)
        {
            string OperationContent = string.Empty;
            OperationContent = ReturnErrorMessage(Code, phoneNum);

            // Only negative codes are written to the operation log; success 100 and positive
            // segment counts leave no entry, although the text is still built.
            if (Code < 0)
                new SystemOperationLog().add(OperationContent);
        }

        /// <summary>
        /// 根据错误代码返回错误信息
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="phoneNum"></param>
        public string ReturnErrorMessage(int Code, string phoneNum)
        {
            string OperationContent = string.Empty;
            // Any code not listed falls to the default text, including a positive segment count;
            // this is why the multi-number UserSend overloads replace a positive result by 100
            // before calling this.
            switch (Code)
            {
                case -9:
                    OperationContent = "发送短信出错：" + phoneNum + "号码不正确";
                    break;
                case -10:
                    OperationContent = "发送短信出错：未初始化企业短信设置";
                    break;
                case -20:
                    OperationContent = "发送短信出错：短信设置校验出错";
                    break;
                case -30:
                    OperationContent = "发送短信出错：系统可发送短信余量不足";
                    break;
                case -35:
                    OperationContent = "发送短信出错：Sql执行失败可能数据库未升级";
                    break;
                case -40:
                    OperationContent = "发送短信出错：员工短信发送权限权限未设置";
                    break;
                case -50:
                    OperationContent = "发送短信出错：员工短信设置校验出错";
                    break;
                case -60:
                    OperationContent = "发送短信出错：员工短信可发送余量不足";
                    break;
                case -65:
                    OperationContent = "发送短信出错：存在相同批次的相同号码，无需重复发送";
                    break;
                case 100:
                    OperationContent = "短信发送成功";
                    break;
                default:
                    OperationContent = "发送短信出错：其他意外的错误";
                    break;
            }
            return OperationContent;
        }

        /// <summary>
        /// 指定条件删除短信
        /// </summary>
        /// <param name="Condition"></param>
        public ReturnCode Delete(string Condition)
        {
            ReturnCode oReturn = new ReturnCode();

            //得到资源包信息
            DataTable dt = getMessageInfo();
            // The company row must exist (-10) and pass CheckMessageInfo (-20) before any credit
            // is given back.
            if (dt.Rows.Count < 1)
            {
                oReturn.Code = -10;
                oReturn.Summary = "未初始化企业短信设置";
                return oReturn;
            }

            DataRow dr = dt.Rows[0];
            if (!CheckMessageInfo(dr))
            {
                oReturn.Code = -20;
                oReturn.Summary = "企业短信设置检验出错";
                return oReturn;
            }

            // The decrypted company total is the base for the new company PowerCode written below.
            long lTotalPowerCode = PublicFuction.CNullToInt64(PublicFuction.Decrypt(dr["PowerCode"].ToString()));

            dt = getUserMessageInfo();
            long lUserPowerCode = 0;
            // A missing user row is allowed and leaves lUserPowerCode at 0; the SQL below then
            // refunds to the system pool.
            if (dt.Rows.Count > 0)
            {
                dr = dt.Rows[0];
                if (!CheckUserMessageInfo(dr))
                {
                    oReturn.Code = -50;
                    oReturn.Summary = "员工短信设置检验出错";
                    return oReturn;
                }
                lUserPowerCode = PublicFuction.CNullToInt64(PublicFuction.Decrypt(dr["PowerCode"].ToString()));
            }




            // Counts the 70-character segments of pending messages (status -1 or 0) that match
            // Condition, rounding each up: 140 characters give 2 and 141 give 3. Condition is
            // appended after an existing WHERE clause, so it must start with And or be empty.
            string strSql = @" Declare @SendCount bigint 
 Select Sum(MessageCount) From (Select 
 Case When Convert(decimal(9,2),Len(MessageContent)/70.00)=Convert(decimal(9,2),Len(MessageContent)/70) Then Len(MessageContent)/70 
 Else (Len(MessageContent)/70)+1 
 End As MessageCount From CRM_MessageInfo where MessageStatus IN(-1,0) " + Condition + @"
 ) A ";

            DataTable DtCount = new DataTable();
            DataSource.Query(strSql, null, DtCount);
            long returnValue = 0;
            if (DtCount.Rows.Count > 0)
            {
                // SUM without GROUP BY returns one row, which holds NULL when no message matches.
                returnValue = PublicFuction.CNullToInt64(DtCount.Rows[0][0]);
            }
            else
            {
                return oReturn;
            }

            // If the session user has a credit row, the refund goes back to the company PowerNum
            // and UserPowerNum and to the user's PowerNum, and SendNum and UserSendNum fall by the
            // same amount. Otherwise it goes back to the company PowerNum and SysPowerNum. Each
            // PowerCode is re-encrypted as its old total plus the refund, so CheckMessageInfo
            // keeps passing.
            strSql = @"IF Exists(Select * From Msg_UserInfo Where UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @")
Begin 
   Update Msg_CompanyInfo 
   Set PowerNum=PowerNum+" + returnValue.ToString() + ",PowerCode='" + PublicFuction.Encrypt((lTotalPowerCode + returnValue).ToString()) + "',UserPowerNum=UserPowerNum+" + returnValue.ToString() + @",
       SendNum=SendNum-" + returnValue.ToString() + ",UserSendNum=UserSendNum-" + returnValue.ToString() + @"
   Update Msg_UserInfo 
   Set PowerNum=PowerNum+" + returnValue.ToString() + ",PowerCode='" + PublicFuction.Encrypt((lUserPowerCode + returnValue).ToString()) + @"',
       SendNum=SendNum-" + returnValue.ToString() + @"
      Where UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @"
  End 
  Else 
  Begin 
   Update Msg_CompanyInfo 
   Set PowerNum=PowerNum+" + returnValue.ToString() + ",PowerCode='" + PublicFuction.Encrypt((lTotalPowerCode + returnValue).ToString()) + "',SysPowerNum=SysPowerNum+" + returnValue.ToString() + @",
       SendNum=SendNum-" + returnValue.ToString() + ",SysSendNum=SysSendNum-" + returnValue.ToString() + @"
 End 
Delete from CRM_MessageSend where ReadStatus = 0 And MessageID IN (Select ID From CRM_MessageInfo Where 1=1 " + Condition + @" )
Delete from CRM_MessageInfo where 1=1 " + Condition + @"
";
            // Refund and deletes run as one batch, and Execute's ReturnCode is the result. Unread
            // CRM_MessageSend rows are removed first because they are selected through the
            // CRM_MessageInfo rows deleted after them. Unlike the count, neither delete filters on
            // MessageStatus.
            return DataSource.Execute(strSql, null);

        }

        /// <summary>
        /// 系统短信发送
        /// </summary>
        /// <param name="phoneNum">手机号</param>
        /// <param name="content">发送内容</param>
        public int SysSend(string phoneNum, string content)
        {
            // Each number is sent separately from the system pool; only the last number's code is
            // returned, and input with no usable number returns 0.
            string[] phoneNums = PhoneSubGroup(phoneNum);
            int Result = 0;
            for (int i = 0; i < phoneNums.Length; i++)
            {
                // The first null slot marks the end of the pieces PhoneSubGroup wrote, so the rest
                // of the array is not scanned.
                if (phoneNums[i] == null) break;
                if (!phoneNums[i].Trim().Equals(""))
                {
                    Result = Send(phoneNums[i], content, null);
                    AddOperationLog(Result, phoneNums[i]);
                }
            }
            return Result;
        }

        /// <summary>
        /// 系统短信发送
        /// </summary>
        /// <param name="phoneNum">手机号</param>
        /// <param name="content">发送内容</param>
        /// <param name="SendTime">发送短信时间</param>
        public int SysSend(string phoneNum, string content, DateTime SendTime)
        {
            // Same as the overload above, but passes the time as text; Send only schedules it when
            // it converts to a moment after now.
            string[] phoneNums = PhoneSubGroup(phoneNum);
            int Result = 0;
            for (int i = 0; i < phoneNums.Length; i++)
            {
                if (phoneNums[i] == null) break;
                if (!phoneNums[i].Trim().Equals(""))
                {
                    Result = Send(phoneNums[i], content, SendTime.ToString());
                    AddOperationLog(Result, phoneNums[i]);
                }
            }
            return Result;
        }

        /// <summary>
        /// 通过短信返回代码得到提示信息
        /// </summary>
        /// <param name="Code">返回代码</param>
        /// <returns>返回提示</returns>
        public ReturnCode GetSummary(int Code)
        {
            ReturnCode oRe = new ReturnCode();
            oRe.Code = Code;
            // Any non-negative code counts as sent, so a segment count from UserSend also reads as
            // success. Codes -40, -50, -60 and -65 fall to the default text, which shows the
            // number.
            if (Code >= 0)
            {
                oRe.Summary = "发送成功";
            }
            else
            {
                switch (Code)
                {
                    case -9:
                        oRe.Summary = "手机号码不能超过13位";
                        break;
                    case -10:
                        oRe.Summary = "未初始化企业短信设置13位";
                        break;
                    case -20:
                        oRe.Summary = "短信设置检验出错";
                        break;
                    case -30:
                        oRe.Summary = "系统可发送短信余量不足";
                        break;
                    case -35:
                        oRe.Summary = "短信发送SQL出错";
                        break;
                    case -110:
                        oRe.Summary = "其他意外错误";
                        break;
                    default:
                        oRe.Summary = string.Format("错误代码：{0}", Code);
                        break;
                }
            }
            return oRe;
        }

        /// <summary>
        /// 系统账户发送短信
        /// </summary>
        /// <param name="phoneNum">手机号</param>
        /// <param name="content">发送内容</param>
        /// <param name="SendTime">发送时间</param>
        /// <returns></returns>
        private int Send(string phoneNum, string content, string SendTime)
        {
            try
            {
                // Numbers longer than 13 characters are rejected before any database access.
                if (phoneNum.Length > 13) return -9;

                //得到资源包信息
                DataTable dtSys = getMessageInfo();
                if (dtSys.Rows.Count < 1) return -10;

                DataRow dr = dtSys.Rows[0];
                if (!CheckMessageInfo(dr))return -20;
                // At least one system credit must remain here; the exact check against this
                // message's segment count happens inside the SQL.
                if (PublicFuction.CNullToInt64(dr["SysPowerNum"]) < 1) return -30;

                long lPowerCode = PublicFuction.CNullToInt64(PublicFuction.Decrypt(dr["PowerCode"].ToString()));

                ParameterList oPs = new ParameterList();

                // Only a future time is bound as a parameter; a past or null time becomes SQL
                // Null, so the row has no scheduled time.
                if (SendTime != null && PublicFuction.CNullToDate(SendTime) > System.DateTime.Now)
                {
                    oPs.addParameter("@SendTime", SqlDbType.VarChar, 0, SendTime);
                    // SendTime is reused as the SQL text for the VALUES list, now either a
                    // parameter name or the word Null.
                    SendTime = "@SendTime";
                }
                else
                {
                    SendTime = "Null";
                }

                // Counts 70-character segments, rounded up. 70 characters give 70/70.00 = 1.0,
                // equal to 70/70 = 1, so 1 segment. 71 give 1.014 against 1, so 2. Empty content
                // gives 0.
                int MessageCount = content.Length / 70.00 == (double)(content.Length / 70) ? (content.Length / 70) : ((content.Length / 70) + 1);

                oPs.addParameter("@Destination", SqlDbType.VarChar, 0, phoneNum);
                oPs.addParameter("@MessageContent", SqlDbType.VarChar, 0, content);

                // The insert with status 9 and the company debit run only if SysPowerNum covers
                // MessageCount, and only that branch selects 100. PowerNum and SysPowerNum fall,
                // and PowerCode is re-encrypted as the decrypted total minus MessageCount, while
                // SendNum and SysSendNum rise by the same count.
                string strSql = @"Declare @SysPowerNum bigint	 
Select @SysPowerNum=SysPowerNum From Msg_CompanyInfo
 Declare @MessageCount bigint 
IF(IsNull(@SysPowerNum,0)-" + MessageCount + @">=0)
Begin
   Insert Into Crm_MessageInfo(Destination,MessageContent,OperatorCode,SendTime,MessageStatus)Values
       (@Destination,@MessageContent,'" + System.Web.HttpContext.Current.Session["UserID"].ToString() + "'," + SendTime + @",9)
   Update Msg_CompanyInfo 
   Set PowerNum=PowerNum-" + MessageCount + ",PowerCode='" + PublicFuction.Encrypt((lPowerCode - MessageCount).ToString()) + "',SysPowerNum=SysPowerNum-" + MessageCount + @",
       SendNum=SendNum+" + MessageCount + ",SysSendNum=SysSendNum+" + MessageCount + @"
Select 100
End
";
                DataSource.Query(strSql, oPs, dtSys = new DataTable());

                // A returned row means the guarded branch ran; no row, which includes a balance
                // too small for this message, gives -35.
                if (dtSys.Rows.Count > 0)
                    return 100;
                else
                    return -35;

            }
            catch
            {
                // Any exception, such as from a null phone, null content or a missing session,
                // becomes -110.
                return -110;
            }
        }

        /// <summary>
        /// 单个手机发送
        /// </summary>
        /// <param name="phoneNum">手机号码</param>
        /// <param name="content">发送内容</param>
        public int UserSend(string phoneNum, string content)
        {
            // Each number goes through the nine-argument UserSend with no template, batch,
            // customer or name and message type 0; the value returned is the last number's segment
            // count or error code.
            string[] phoneNums = PhoneSubGroup(phoneNum);
            int Result = 0;
            for (int i = 0; i < phoneNums.Length; i++)
            {
                if (phoneNums[i] == null) break;
                if (!phoneNums[i].Trim().Equals(""))
                {
                    Result = UserSend(phoneNums[i], content, null, null, null, null, null, null, 0);
                    AddOperationLog(Result, phoneNums[i]);
                }
            }
            return Result;
        }

        /// <summary>
        /// Template and batch are passed as "0": the batch "0" skips the duplicate check but is
        /// still stored, and customerId is stored only when it is neither empty nor "0".
        /// </summary>
        public int UserSend(string customerId, string phoneNum, string content)
        {
            string[] phoneNums = PhoneSubGroup(phoneNum);
            int Result = 0;
            for (int i = 0; i < phoneNums.Length; i++)
            {
                if (phoneNums[i] == null) break;
                if (!phoneNums[i].Trim().Equals(""))
                {
                    Result = UserSend(phoneNums[i], content, null, null, "0", "0", customerId, null, 0);
                    AddOperationLog(Result, phoneNums[i]);
                }
            }
            return Result;
        }

        /// <summary>
        /// 自定义模板发送短信
        /// </summary>
        public int UserSend(string phoneNum, string content, string TemplateID, string BatchID, string DestinationName)
        {
            // Sends one template message per number; with a BatchID, a number already queued under
            // that batch is skipped with -65.
            string[] phoneNums = PhoneSubGroup(phoneNum);
            int Result = 0;
            for (int i = 0; i < phoneNums.Length; i++)
            {
                if (phoneNums[i] == null) break;
                if (!phoneNums[i].Trim().Equals(""))
                {

                    Result = UserSend(phoneNums[i], content, null, null, TemplateID, BatchID, null, DestinationName, 0);
                    AddOperationLog(Result, phoneNums[i]);
                }
            }
            return Result;
        }

        /// <summary>
        /// 自定义模板发送短信
        /// </summary>
        public int UserSend(string phoneNum, string content, string TemplateID, string BatchID, string CustomerID, string DestinationName)
        {
            // Unlike the overloads above, returns the total segments queued over all numbers and
            // writes a CRM_MessageInfoLog row for each number, whether or not it succeeded.
            string[] phoneNums = PhoneSubGroup(phoneNum);
            int Result = 0;
            int returnValue = 0;
            for (int i = 0; i < phoneNums.Length; i++)
            {
                if (phoneNums[i] == null) break;
                if (!phoneNums[i].Trim().Equals(""))
                {

                    Result = UserSend(phoneNums[i], content, null, null, TemplateID, BatchID, CustomerID, DestinationName, 0);
                    // A positive result is the segment count. It is added to the total and
                    // replaced by 100, so the log text reads as success and the log status is "1".
                    // A zero count from empty content is logged as status "0" with the default
                    // error text.
                    if (Result > 0)
                    {
                        returnValue = returnValue + Result;
                        Result = 100;
                    }
                    AddMessageInfoLog(phoneNums[i], content, TemplateID, BatchID, CustomerID, DestinationName, ReturnErrorMessage(Result, phoneNums[i]), Result > 0 ? "1" : "0");
                    AddOperationLog(Result, phoneNums[i]);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Works like the six-argument overload but goes through the twelve-argument UserSend,
        /// which also stores a future send time, PrecinctID, HouseName and BusinessType.
        /// </summary>
        public int UserSend(string phoneNum, string content, string TemplateID, string BatchID, string CustomerID, string DestinationName, int MessageType, string PrecinctID, string SendTime, string HouseName, string BusinessType)
        {
            string[] phoneNums = PhoneSubGroup(phoneNum);
            int Result = 0;
            int returnValue = 0;
            for (int i = 0; i < phoneNums.Length; i++)
            {
                if (phoneNums[i] == null) break;
                if (!phoneNums[i].Trim().Equals(""))
                {

                    Result = UserSend(phoneNums[i], content, SendTime, null, TemplateID, BatchID, CustomerID, DestinationName, MessageType, PrecinctID, HouseName, BusinessType);
                    if (Result > 0)
                    {
                        returnValue = returnValue + Result;
                        Result = 100;
                    }
                    AddMessageInfoLog(phoneNums[i], content, TemplateID, BatchID, CustomerID, DestinationName, ReturnErrorMessage(Result, phoneNums[i]), Result > 0 ? "1" : "0");
                    AddOperationLog(Result, phoneNums[i]);
                }
            }
            return returnValue;
        }

        private int UserSend(string phoneNum, string content, string SendTime, string MessageStatus, string TemplateID, string BatchID, string CustomerID, string DestinationName, int MessageType, string PrecinctID, string HouseName, string BusinessType)
        {
            try
            {
                ParameterList oPs = new ParameterList();
                // An empty PrecinctID is written into the SQL as an empty string literal rather
                // than Null; otherwise it becomes a parameter.
                if (string.IsNullOrEmpty(PrecinctID))
                {
                    PrecinctID = "''";
                }
                else
                {
                    oPs.addParameter("@PrecinctID", SqlDbType.VarChar, 0, PrecinctID);
                    PrecinctID = "@PrecinctID";
                }
                // Numbers over 13 characters return -9 before the duplicate lookup or any insert.
                if (phoneNum.Length > 13) return -9;

                //去掉批次中重复的手机号。避免骚扰客户
                if (BatchID != "")
                {
                    // A null BatchID passes the outer test, but IsSameBatchPhone returns false for
                    // it, so only a real batch id triggers the lookup.
                    if (IsSameBatchPhone(BatchID, phoneNum))
                        return -65;

                }

                // Each optional value follows one pattern. When present it is bound as a parameter
                // and the variable is replaced by the parameter name; otherwise the variable
                // becomes SQL text such as Null. Either way it can be concatenated straight into
                // the VALUES list.
                if (!string.IsNullOrEmpty(TemplateID))
                {
                    oPs.addParameter("@TemplateID", SqlDbType.VarChar, 0, TemplateID);
                    TemplateID = "@TemplateID";
                }
                else
                {
                    TemplateID = "Null";
                }

                if (!string.IsNullOrEmpty(BatchID))
                {
                    oPs.addParameter("@BatchID", SqlDbType.VarChar, 0, BatchID);
                    BatchID = "@BatchID";
                }
                else
                {
                    BatchID = "Null";
                }

                if (SendTime != null && PublicFuction.CNullToDate(SendTime) > System.DateTime.Now)
                {
                    oPs.addParameter("@SendTime", SqlDbType.VarChar, 0, SendTime);
                    SendTime = "@SendTime";
                }
                else
                {
                    SendTime = "Null";
                }

                // Without a status the row gets '0'; every call in this class passes null here.
                if (MessageStatus != null && !MessageStatus.Equals(""))
                {
                    oPs.addParameter("@MessageStatus", SqlDbType.VarChar, 0, MessageStatus);
                    MessageStatus = "@MessageStatus";
                }
                else
                {
                    MessageStatus = "'0'";
                }

                // A CustomerID of "0" is treated like no customer and stored as Null.
                if (CustomerID != null && !CustomerID.Equals("") && !CustomerID.Equals("0"))
                {
                    oPs.addParameter("@CustomerID", SqlDbType.VarChar, 0, CustomerID);
                    CustomerID = "@CustomerID";
                }
                else
                {
                    CustomerID = "Null";
                }
                if (DestinationName != null && !DestinationName.Equals(""))
                {
                    oPs.addParameter("@DestinationName", SqlDbType.NVarChar, 0, DestinationName);
                    DestinationName = "@DestinationName";
                }
                else
                {
                    DestinationName = "Null";
                }

                oPs.addParameter("@Destination", SqlDbType.VarChar, 0, phoneNum);
                // HouseName is stored in the HouseInfo column, and null HouseName or BusinessType
                // are stored as empty strings.
                oPs.addParameter("@HouseName", SqlDbType.NVarChar, 0, HouseName ?? "");
                oPs.addParameter("@BusinessType", SqlDbType.NVarChar, 0, BusinessType ?? "");

                int MessageCount = content.Length / 70.00 == (double)(content.Length / 70) ? (content.Length / 70) : ((content.Length / 70) + 1);
                // When the session user has a credit row, the insert happens only if that user's
                // PowerNum covers MessageCount; a user without a row gets the insert with no
                // balance check. This SQL only inserts and changes no counter.
                string strSql = @"Declare @PowerNum bigint	 
Select @PowerNum=PowerNum From Msg_UserInfo Where  UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @"
IF Exists(Select * From Msg_UserInfo Where UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @")
Begin 
 IF(IsNull(@PowerNum,0)-" + MessageCount + @">=0)
 Begin
   Insert Into Crm_MessageInfo(TemplateID,BatchID,Destination,DestinationName,MessageContent,OperatorCode,SendTime,MessageStatus,CustomerID,MessageType,PrecinctID,HouseInfo,BusinessType)Values
       (" + TemplateID + "," + BatchID + ",@Destination," + DestinationName + ",'" + PublicFuction.CStrToSqlStr(content) + "','" + System.Web.HttpContext.Current.Session["UserID"].ToString() + "'," + SendTime + "," + MessageStatus + "," + CustomerID + "," + MessageType + "," + PrecinctID + @",@HouseName,@BusinessType)
    Select 100
 End
End 
Else 
Begin
   Insert Into Crm_MessageInfo(TemplateID,BatchID,Destination,DestinationName,MessageContent,OperatorCode,SendTime,MessageStatus,CustomerID,MessageType,PrecinctID,HouseInfo,BusinessType)Values
       (" + TemplateID + "," + BatchID + ",@Destination," + DestinationName + ",'" + PublicFuction.CStrToSqlStr(content) + "','" + System.Web.HttpContext.Current.Session["UserID"].ToString() + "'," + SendTime + "," + MessageStatus + "," + CustomerID + "," + MessageType + "," + PrecinctID + @",@HouseName,@BusinessType)
  Select 100 
End
";
                DataTable dt = new DataTable();
                DataSource.Query(strSql, oPs, dt);
                // A row holding 100 means an insert ran, so the segment count is returned as the
                // success value; no row means the user's balance was short and gives -35.
                if (dt.Rows.Count > 0)
                {
                    return MessageCount;
                }
                else
                {
                    return -35;
                }
            }
            catch
            {
                return -110;
            }
        }

        /// <summary>
        /// 自定义模板发送短信,插入客户CstType类型
        /// </summary>
        public int UserSend(string phoneNum, string content, string TemplateID, string BatchID, string CustomerID, string DestinationName, int MessageType)
        {
            string[] phoneNums = PhoneSubGroup(phoneNum);
            int Result = 0;
            int returnValue = 0;
            for (int i = 0; i < phoneNums.Length; i++)
            {
                if (phoneNums[i] == null) break;
                if (!phoneNums[i].Trim().Equals(""))
                {

                    Result = UserSend(phoneNums[i], content, null, null, TemplateID, BatchID, CustomerID, DestinationName, MessageType);
                    if (Result > 0)
                    {
                        returnValue = returnValue + Result;
                        Result = 100;
                    }
                    AddMessageInfoLog(phoneNums[i], content, TemplateID, BatchID, CustomerID, DestinationName, ReturnErrorMessage(Result, phoneNums[i]), Result > 0 ? "1" : "0");
                    AddOperationLog(Result, phoneNums[i]);
                }
            }
            return returnValue;
        }


        /// <summary>
        /// 记录自定义模板短信发送日志
        /// </summary>
        public ReturnCode AddMessageInfoLog(string phoneNum, string content, string TemplateID, string BatchID, string CustomerID, string DestinationName, string summary, string MessageStatus)
        {
            ReturnCode oReturn = new ReturnCode();
            //返回表
            DataTable dt = new DataTable();
            ParameterList oPs = new ParameterList();
            // Template, batch and status become parameters or Null by the same pattern as in
            // UserSend. Destination, DestinationName, CustomerID and Summary are always
            // parameters, with null turned into empty strings.
            if (!string.IsNullOrEmpty(TemplateID))
            {
                oPs.addParameter("@TemplateID", SqlDbType.VarChar, 0, TemplateID);
                TemplateID = "@TemplateID";
            }
            else
            {
                TemplateID = "Null";
            }
            if (!string.IsNullOrEmpty(BatchID))
            {
                oPs.addParameter("@BatchID", SqlDbType.VarChar, 0, BatchID);
                BatchID = "@BatchID";
            }
            else
            {
                BatchID = "Null";
            }
            if (!string.IsNullOrEmpty(MessageStatus))
            {
                oPs.addParameter("@MessageStatus", SqlDbType.VarChar, 0, MessageStatus);
                MessageStatus = "@MessageStatus";
            }
            else
            {
                MessageStatus = "Null";
            }
            oPs.addParameter("@Destination", SqlDbType.VarChar, 0, phoneNum ?? "");
            oPs.addParameter("@DestinationName", SqlDbType.NVarChar, 0, DestinationName ?? "");
            oPs.addParameter("@CustomerID", SqlDbType.VarChar, 0, CustomerID ?? "");
            oPs.addParameter("@Summary", SqlDbType.NVarChar, 0, summary ?? "");
            // Content is inlined through CStrToSqlStr rather than bound, and OperatorCode is the
            // session UserID.
            string strSql = @"   Insert Into CRM_MessageInfoLog(TemplateID,BatchID,Destination,DestinationName,MessageContent,OperatorCode,CustomerID,summary,MessageStatus)Values
       (" + TemplateID + "," + BatchID + ",@Destination,@DestinationName,'" + PublicFuction.CStrToSqlStr(content) + "','" + System.Web.HttpContext.Current.Session["UserID"].ToString() + "',@CustomerID,@Summary," + MessageStatus + ")\n";

            // The insert's ReturnCode is returned; the send overloads in this class ignore it.
            oReturn = DataSource.Execute(strSql, oPs);
            return oReturn;
        }

        /// <summary>
        /// 删除短信发送日志
        /// </summary>
        public ReturnCode DeleteMessageLog(string UserID)
        {
            ReturnCode oReturn = new ReturnCode();
            //返回表
            DataTable dt = new DataTable();
            // Removes every log row written by the given operator; a null UserID is bound as an
            // empty string.
            string strSql = "   delete from CRM_MessageInfoLog where OperatorCode=@OperatorCode";
            ParameterList oPs = new ParameterList();
            oPs.addParameter("@OperatorCode", SqlDbType.VarChar, 0, UserID ?? "");

            oReturn = DataSource.Execute(strSql, oPs);
            return oReturn;
        }

        /// <summary>
        /// 员工账户发送短信
        /// </summary>
        /// <param name="phoneNum">手机号</param>
        /// <param name="content">发送内容</param>
        /// <param name="SendTime">发送时间</param>
        /// <returns></returns>
        private int UserSend(string phoneNum, string content, string SendTime, string MessageStatus, string TemplateID, string BatchID, string CustomerID, string DestinationName, int MessageType)
        {
            try
            {
                ParameterList oPs = new ParameterList();
                // Same checks and parameter pattern as the twelve-argument UserSend, without
                // PrecinctID, HouseInfo or BusinessType; this is the variant behind the simpler
                // public overloads.
                if (phoneNum.Length > 13) return -9;

                //去掉批次中重复的手机号。避免骚扰客户
                if (BatchID != "")
                {
                    if (IsSameBatchPhone(BatchID, phoneNum))
                        return -65;

                }

                if (!string.IsNullOrEmpty(TemplateID))
                {
                    oPs.addParameter("@TemplateID", SqlDbType.VarChar, 0, TemplateID);
                    TemplateID = "@TemplateID";
                }
                else
                {
                    TemplateID = "Null";
                }

                if (!string.IsNullOrEmpty(BatchID))
                {
                    oPs.addParameter("@BatchID", SqlDbType.VarChar, 0, BatchID);
                    BatchID = "@BatchID";
                }
                else
                {
                    BatchID = "Null";
                }

                if (SendTime != null && PublicFuction.CNullToDate(SendTime) > System.DateTime.Now)
                {
                    oPs.addParameter("@SendTime", SqlDbType.VarChar, 0, SendTime);
                    SendTime = "@SendTime";
                }
                else
                {
                    SendTime = "Null";
                }

                if (MessageStatus != null && !MessageStatus.Equals(""))
                {
                    oPs.addParameter("@MessageStatus", SqlDbType.VarChar, 0, MessageStatus);
                    MessageStatus = "@MessageStatus";
                }
                else
                {
                    MessageStatus = "'0'";
                }

                if (CustomerID != null && !CustomerID.Equals("") && !CustomerID.Equals("0"))
                {
                    oPs.addParameter("@CustomerID", SqlDbType.VarChar, 0, CustomerID);
                    CustomerID = "@CustomerID";
                }
                else
                {
                    CustomerID = "Null";
                }
                if (DestinationName != null && !DestinationName.Equals(""))
                {
                    oPs.addParameter("@DestinationName", SqlDbType.NVarChar, 0, DestinationName);
                    DestinationName = "@DestinationName";
                }
                else
                {
                    DestinationName = "Null";
                }

                oPs.addParameter("@Destination", SqlDbType.VarChar, 0, phoneNum);

                int MessageCount = content.Length / 70.00 == (double)(content.Length / 70) ? (content.Length / 70) : ((content.Length / 70) + 1);
                // Same balance rule as the twelve-argument variant: the insert is guarded by the
                // user's PowerNum when the user has a row and is unconditional otherwise, and no
                // counter is changed.
                string strSql = @"Declare @PowerNum bigint	 
Select @PowerNum=PowerNum From Msg_UserInfo Where  UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @"
IF Exists(Select * From Msg_UserInfo Where UserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + @")
Begin 
 IF(IsNull(@PowerNum,0)-" + MessageCount + @">=0)
 Begin
   Insert Into Crm_MessageInfo(TemplateID,BatchID,Destination,DestinationName,MessageContent,OperatorCode,SendTime,MessageStatus,CustomerID,MessageType)Values
       (" + TemplateID + "," + BatchID + ",@Destination," + DestinationName + ",'" + PublicFuction.CStrToSqlStr(content) + "','" + System.Web.HttpContext.Current.Session["UserID"].ToString() + "'," + SendTime + "," + MessageStatus + "," + CustomerID + "," + MessageType + @")
    Select 100
 End
End 
Else 
Begin
   Insert Into Crm_MessageInfo(TemplateID,BatchID,Destination,DestinationName,MessageContent,OperatorCode,SendTime,MessageStatus,CustomerID,MessageType)Values
       (" + TemplateID + "," + BatchID + ",@Destination," + DestinationName + ",'" + PublicFuction.CStrToSqlStr(content) + "','" + System.Web.HttpContext.Current.Session["UserID"].ToString() + "'," + SendTime + "," + MessageStatus + "," + CustomerID + "," + MessageType + @")
  Select 100 
End
";
                DataTable dt = new DataTable();
                DataSource.Query(strSql, oPs, dt);
                if (dt.Rows.Count > 0)
                {
                    return MessageCount;
                }
                else
                {
                    return -35;
                }
            }
            catch
            {
                return -110;
            }
        }

        /// <summary>
        /// 发送短信预处理
        /// </summary>
        /// <param name="phoneNum">手机号码</param>
        /// <param name="content">发送内容</param>
        public ReturnCode PrepareToSend(string phoneNum, string content)
        {
            // Only strings longer than 11 characters are cleaned; shorter ones are stored as
            // given, untrimmed.
            if (phoneNum.Length > 11)
            {
                phoneNum = phoneNum.Trim();
                char[] charArray = new char[] { '\\', '/', '-', '_', '-', '—', ',', ' ', '、', '，' };
                int Index = 0;
                // Each separator found cuts the string before it, so the result is the text before
                // the earliest separator; "13800000000/13900000000" becomes "13800000000".
                for (int i = 0; i < charArray.Length; i++)
                {
                    Index = phoneNum.IndexOf(charArray[i]);
                    if (Index > -1)
                        phoneNum = phoneNum.Substring(0, Index);
                }
                if (phoneNum.Length > 11)
                {
                    // Anything still over 11 characters is cut to its first 11, which fits the
                    // 12-character Destination parameter.
                    phoneNum = phoneNum.Substring(0, 11);
                }
            }
            string SqlString = "insert into CRM_MessageSend(Destination,MessageContent)values(@Destination,@MessageContent)";
            ParameterList oPs = new ParameterList();
            oPs.addParameter("@Destination", SqlDbType.VarChar, 12, phoneNum);
            // The content parameter is sized one character longer than the text.
            oPs.addParameter("@MessageContent", SqlDbType.VarChar, content.Length + 1, content);

            // Only queues the row in CRM_MessageSend; no credit is checked or debited here.
            return DataSource.Execute(SqlString, oPs);
        }

        /// <summary>
        /// 发送短信预处理
        /// </summary>
        /// <param name="phoneNum">手机号码</param>
        /// <param name="content">发送内容</param>
        /// <returns></returns>
        public ReturnCode PrepareToSendZhu(string phoneNum, string content, System.Data.SqlClient.SqlConnection conn)
        {
            // Same cleanup and insert as PrepareToSend, but executed on the connection the caller
            // passes in.
            if (phoneNum.Length > 11)
            {
                phoneNum = phoneNum.Trim();
                char[] charArray = new char[] { '\\', '/', '-', '_', '-', '—', ',', ' ', '、', '，' };
                int Index = 0;
                for (int i = 0; i < charArray.Length; i++)
                {
                    Index = phoneNum.IndexOf(charArray[i]);
                    if (Index > -1)
                        phoneNum = phoneNum.Substring(0, Index);
                }
                if (phoneNum.Length > 11)
                {
                    phoneNum = phoneNum.Substring(0, 11);
                }
            }
            string SqlString = "insert into CRM_MessageSend(Destination,MessageContent)values(@Destination,@MessageContent)";
            ParameterList oPs = new ParameterList();
            oPs.addParameter("@Destination", SqlDbType.VarChar, 12, phoneNum);
            oPs.addParameter("@MessageContent", SqlDbType.VarChar, content.Length + 1, content);

            return DataSource.Execute(conn, SqlString, oPs);
        }

        /// <summary>
        /// 发送短信预处理
        /// </summary>
        /// <param name="phoneNum">手机号码</param>
        /// <param name="content">发送内容</param>
        public ReturnCode PrepareToSend(string LinkName, string phoneNum, string content, int MessageType, int BusinessType, long BusinessID, int BusinessStepID, int BusinessUserType, long PrecinctID, string HouseInfo)
        {
            // Same number cleanup as PrepareToSend; the row also carries the link name, business,
            // step, precinct and house fields.
            if (phoneNum.Length > 11)
            {
                phoneNum = phoneNum.Trim();
                char[] charArray = new char[] { '\\', '/', '-', '_', '-', '—', ',', ' ', '、', '，' };
                int Index = 0;
                for (int i = 0; i < charArray.Length; i++)
                {
                    Index = phoneNum.IndexOf(charArray[i]);
                    if (Index > -1)
                        phoneNum = phoneNum.Substring(0, Index);
                }
                if (phoneNum.Length > 11)
                {
                    phoneNum = phoneNum.Substring(0, 11);
                }
            }
            string SqlString = @"
insert into CRM_MessageSend(Destination,MessageContent,LinkName,MessageType,BusinessType,BusinessID,BusinessStepID,BusinessUserType,CreateUserID,PrecinctID,HouseInfo)
values(@Destination,@MessageContent,@LinkName,@MessageType,@BusinessType,@BusinessID,@BusinessStepID,@BusinessUserType,@CreateUserID,@PrecinctID,@HouseInfo)";
            ParameterList oPs = new ParameterList();
            oPs.addParameter("@Destination", SqlDbType.VarChar, 12, phoneNum);
            // Content is bound with size 0 here, unlike the shorter overloads, and CreateUserID
            // below comes from SystemUsers.UserID.
            oPs.addParameter("@MessageContent", SqlDbType.VarChar, 0, content);
            oPs.addParameter("@LinkName", SqlDbType.NVarChar, 0, LinkName);
            oPs.addParameter("@MessageType", SqlDbType.Int, 0, MessageType);
            oPs.addParameter("@BusinessType", SqlDbType.Int, 0, BusinessType);
            oPs.addParameter("@BusinessID", SqlDbType.BigInt, 0, BusinessID);
            oPs.addParameter("@BusinessStepID", SqlDbType.Int, 0, BusinessStepID);
            oPs.addParameter("@BusinessUserType", SqlDbType.Int, 0, BusinessUserType);
            oPs.addParameter("@CreateUserID", SqlDbType.BigInt, 0, SystemUsers.UserID);
            oPs.addParameter("@HouseInfo", SqlDbType.NVarChar, 0, HouseInfo);
            oPs.addParameter("@PrecinctID", SqlDbType.BigInt, 0, PrecinctID);
            return DataSource.Execute(SqlString, oPs);
        }

        /// <summary>
        /// 发送成功，则更新发送数量
        /// </summary>
        /// <param name="SendTotal">直接发送时传入；如群发时传入-1</param>
        public void UpdagteSendMessage(int SendTotal)
        {
            // The sign is dropped, so the group-send value -1 is treated as one message.
            SendTotal = Math.Abs(SendTotal);
            //得到资源包信息
            DataTable dt = getMessageInfo();

            // Assumes a company row exists, since an empty table makes Rows[0] throw; the same
            // holds for the user row read below.
            DataRow dr = dt.Rows[0];

            long lTotalPowerCode = PublicFuction.CNullToInt64(PublicFuction.Decrypt(dr["PowerCode"].ToString()));

            dt = getUserMessageInfo();
            dr = dt.Rows[0];

            // Unlike Delete, the user base value comes from PowerNum itself, not from the
            // decrypted PowerCode.
            long lUserPowerCode = PublicFuction.CNullToInt64(dr["PowerNum"]);

            // With a user row and enough user PowerNum, this debits the company PowerNum and
            // UserPowerNum and the user's PowerNum, raises the SendNum counters and re-encrypts
            // both PowerCodes as old value minus SendTotal. With too little balance nothing
            // changes. Without a user row, the company system pool is debited with no balance
            // check.
            string strSql = @"Declare @PowerNum bigint	 
Select @PowerNum=PowerNum From Msg_UserInfo Where  UserID=" + SystemUsers.UserID + @"
IF Exists(Select * From Msg_UserInfo Where UserID=" + SystemUsers.UserID + @")
Begin 
 IF(IsNull(@PowerNum,0)-" + SendTotal + @">=0)
 Begin
   Update Msg_CompanyInfo 
   Set PowerNum=PowerNum-" + SendTotal + ",PowerCode='" + PublicFuction.Encrypt((lTotalPowerCode - SendTotal).ToString()) + "',UserPowerNum=UserPowerNum-" + SendTotal + @",
       SendNum=SendNum+" + SendTotal + ",UserSendNum=UserSendNum+" + SendTotal + @"
   Update Msg_UserInfo 
   Set PowerNum=PowerNum-" + SendTotal + ",PowerCode='" + PublicFuction.Encrypt((lUserPowerCode - SendTotal).ToString()) + @"',
       SendNum=SendNum+" + SendTotal + @"
      Where UserID=" + SystemUsers.UserID + @"
    Select 100
 End
End 
Else 
Begin
   Update Msg_CompanyInfo 
   Set PowerNum=PowerNum-" + SendTotal + ",PowerCode='" + PublicFuction.Encrypt((lTotalPowerCode - SendTotal).ToString()) + "',SysPowerNum=SysPowerNum-" + SendTotal + @",
       SendNum=SendNum+" + SendTotal + ",SysSendNum=SysSendNum+" + SendTotal + @"
  Select 100 
End
";
            // The ReturnCode is discarded, so the caller cannot tell whether the update ran.
            DataSource.Execute(strSql, null);

        }

        /// <summary>
        /// Builds one comma-separated list from the single System_BadWords entry and every
        /// Msg_SensitiveKeyWords row whose ISDel is 0.
        /// </summary>
        public string GetBadWords()
        {
            string str = "";
            string sql = "select top 1 BadWords from System_BadWords";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            // TOP 1 returns at most one row, and its BadWords text starts the list.
            if (dt != null && dt.Rows.Count == 1)
            {
                str = PublicFuction.CNullToStr(dt.Rows[0][0]);
            }
            DataTable dt2 = new DataTable();
            sql = "select KeyWord from Msg_SensitiveKeyWords where ISDel=0";
            DataSource.Query(sql, null, dt2);
            // Each keyword is appended after a comma. BadWords "a,b" with keywords c and d gives
            // "a,b,c,d", and with no BadWords text the list starts at the first keyword.
            foreach (DataRow dr in dt2.Rows)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    str += "," + PublicFuction.CNullToStr(dr["KeyWord"]);
                }
                else
                {
                    str = PublicFuction.CNullToStr(dr["KeyWord"]);
                }
            }
            return str;
        }
    }
}
