/*
 * Handles member accounts in a set of CRM tables: registering a new customer, checking a login,
 * reading a customer's merged profile and updating it. Input arrives as a "key=value|key=value"
 * string that is parsed into a Hashtable whose keys carry a one-letter type prefix. GetFields,
 * GetValues and GetUpdateSql strip that prefix to get column and parameter names. Passwords are
 * stored as Base64 DES ciphertext from Encode, so logins are checked by encrypting the entered
 * password and comparing strings. Register runs both uniqueness checks before GetMaxCustomerID
 * hands out the year-month ID that every inserted row shares.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Data;
using System.Collections;

using BelleRia.Base;

namespace BelleRia.Service
{
    /// <summary>
    /// Holds no instance state, so the instance methods behave the same on any new MemberService().
    /// The static members can be called without an instance.
    /// </summary>
    public class MemberService
    {
        public MemberService()
        {
            //Constructor
        }

        /// <summary>
        /// DES key text read from the DESKey app setting when the class is first used. Encode and
        /// Decode turn it into ASCII bytes, so the setting must give a valid DES key length, which
        /// is 8 bytes.
        /// </summary>
        private static readonly string KEY_64 = System.Configuration.ConfigurationManager.AppSettings["DESKey"];
        /// <summary>
        /// DES initialization vector read from the DESIV app setting. It is used as ASCII bytes
        /// next to KEY_64 and needs the same 8-byte length.
        /// </summary>
        private static readonly string IV_64 = System.Configuration.ConfigurationManager.AppSettings["DESIV"];

        // 加密

        public static string Encode(string data)
        {
            // Key and IV are fixed for every call, so the same plaintext always gives the same
            // ciphertext. ValidatePasswordByLogName and GetClientInfo depend on this when they
            // compare Encode(input) with the stored value.
            byte[] byKey = System.Text.ASCIIEncoding.ASCII.GetBytes(KEY_64);

            byte[] byIV = System.Text.ASCIIEncoding.ASCII.GetBytes(IV_64);

            System.Security.Cryptography.DESCryptoServiceProvider cryptoProvider = new System.Security.Cryptography.DESCryptoServiceProvider();

            int i = cryptoProvider.KeySize;

            System.IO.MemoryStream ms = new System.IO.MemoryStream();

            // Encrypts in CBC mode with PKCS7 padding, the provider's defaults. Data written
            // through the writer is encrypted into ms.
            System.Security.Cryptography.CryptoStream cst = new System.Security.Cryptography.CryptoStream(ms, cryptoProvider.CreateEncryptor(byKey, byIV), System.Security.Cryptography.CryptoStreamMode.Write);

            System.IO.StreamWriter sw = new System.IO.StreamWriter(cst);

            // StreamWriter over a stream encodes the text as UTF-8, so non-ASCII input is
            // encrypted as its UTF-8 bytes.
            sw.Write(data);

            // The writer is flushed first so all buffered text reaches the CryptoStream before
            // FlushFinalBlock pads and writes the last block. If the order is reversed, the tail
            // of the text is lost.
            sw.Flush();

            cst.FlushFinalBlock();

            sw.Flush();

            // GetBuffer can be longer than the data written, so only the first ms.Length bytes are
            // encoded. For example, 5 UTF-8 bytes pad to one 8-byte block, which becomes 12 Base64
            // characters.
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }

        // 解密

        public static string Decode(string data)
        {
            byte[] byKey = System.Text.ASCIIEncoding.ASCII.GetBytes(KEY_64);

            byte[] byIV = System.Text.ASCIIEncoding.ASCII.GetBytes(IV_64);

            byte[] byEnc;

            try
            {
                // Input that is not valid Base64 makes Decode return null instead of throwing.
                // Callers that store the result must handle null.
                byEnc = Convert.FromBase64String(data);
            }

            catch
            {
                return null;
            }

            System.Security.Cryptography.DESCryptoServiceProvider cryptoProvider =

            new System.Security.Cryptography.DESCryptoServiceProvider();

            System.IO.MemoryStream ms = new System.IO.MemoryStream(byEnc);

            // Uses the same key, IV and default mode as Encode, so it reverses only ciphertext
            // made by Encode. Wrong key material or bad padding makes the read throw a
            // CryptographicException.
            System.Security.Cryptography.CryptoStream cst = new System.Security.Cryptography.CryptoStream(ms, cryptoProvider.CreateDecryptor(byKey, byIV), System.Security.Cryptography.CryptoStreamMode.Read);

            System.IO.StreamReader sr = new System.IO.StreamReader(cst);

            // StreamReader detects the encoding or falls back to UTF-8, which matches the UTF-8
            // text Encode wrote.
            return sr.ReadToEnd();
        }

        /// <summary>
        /// Returns true only when the login name exists, the status allows login and the password
        /// matches. Every other outcome throws an Exception whose message is meant for display, so
        /// callers must catch rather than test for false.
        /// </summary>
        public static bool ValidatePasswordByLogName(string LogName, string LogPwd)
        {
            bool rtnV = false;
            // Column 0 is LogPwd and column 1 is customerstatus. The indexes used below depend on
            // this select order.
            string sql = "select LogPwd,customerstatus from CRM_CustomerInfo where LogName = @LogName";
            ParameterList pl = new ParameterList();
            // A null login name is sent as an empty string, so the lookup finds no row and the
            // method throws the not-found message.
            pl.addParameter("@LogName", SqlDbType.VarChar, 0, LogName ?? string.Empty);
            DataTable dt = new DataTable();
            ReturnCode returnCode = DataSource.Query(sql, pl, dt);
            // A Code greater than 0 means the query succeeded. Any other value throws with the
            // data layer's summary.
            if(returnCode.Code > 0)
            {
                if(dt != null && dt.Rows.Count > 0)
                {
                    // Status "0", "2" and "3" each block login with their own message, checked
                    // before the password. Register stores new customers with status "0", so they
                    // cannot log in until the status changes. Any other status value goes on to
                    // the password check.
                    if(PublicFuction.CNullToStr(dt.Rows[0][1]) == "0")
                        throw new Exception("会员资料正在审核中，需一个工作日左右！");
                    if (PublicFuction.CNullToStr(dt.Rows[0][1]) == "2")
                        throw new Exception("会员资料无效，请重新核对后注册！");
                    if (PublicFuction.CNullToStr(dt.Rows[0][1]) == "3")
                        throw new Exception("申请被取消，请重新注册信息！");

                    // Only the first matching row is used if several rows share the login name.
                    string _LogPwd  = PublicFuction.CNullToStr(dt.Rows[0][0]);
                              
                    // Compares ciphertext, not plaintext. Both sides come from the same key and
                    // IV, so an equal password gives an equal Base64 string.
                    if(_LogPwd.Equals(Encode(LogPwd)))
                    {
                        rtnV = true;
                    }
                    else
                    {
                        throw new Exception("会员登录密码错误！");
                    }
                }
                else
                {
                    throw new Exception("此会员登录名不存在！");
                }
            }
            else
            {
                // Double and single quotes are removed from the database summary before it becomes
                // the exception message.
                throw new Exception(returnCode.Summary.Replace("\"", "").Replace("'", ""));
            }
            return rtnV;
        }

        /// <summary>
        /// Builds a customer ID of the form yyyyMM plus a counter of at least four digits. The
        /// counter is kept per month in CRM_CustomerIDInfo and moves on by one on every call.
        /// </summary>
        public static string GetMaxCustomerID()
        {
            string maxPerson = string.Empty;
            int maxPersonLength = 4;

            // The month is padded to two digits, so month 7 becomes "07" and the key is always six
            // characters, such as yyyy07.
            string _Year = DateTime.Now.Year.ToString();
            string _Month = DateTime.Now.Month.ToString();
            if (_Month.Length == 1)
            {
                _Month = "0" + _Month;
            }
            string yearMonth = _Year + _Month;

            string sql = "select MaxID from CRM_CustomerIDInfo where YearMonth = @YearMonth";
            ParameterList pl = new ParameterList();
            pl.addParameter("@YearMonth", SqlDbType.VarChar, 0, yearMonth);
            DataTable dt = new DataTable();
            // The query's return code is not checked, so a failed query falls into the else branch
            // and inserts a fresh row with counter 1.
            ReturnCode returnCode = DataSource.Query(sql, pl, dt);
            pl = new ParameterList();
            if(dt != null && dt.Rows.Count > 0)
            {
                // Reads the stored MaxID as an int and adds one. For example, 41 becomes "42",
                // which is written back as the new MaxID. A non-numeric MaxID makes int.Parse
                // throw.
                maxPerson = (int.Parse(PublicFuction.CNullToStr(dt.Rows[0][0])) + 1).ToString();
                pl.addParameter("@MaxID", SqlDbType.VarChar, 0, maxPerson);
                pl.addParameter("@YearMonth", SqlDbType.VarChar, 0, yearMonth);
                DataSource.Execute("update CRM_CustomerIDInfo set MaxID = @MaxID where YearMonth = @YearMonth", pl);
            }
            else
            {
                // First ID of a month: the counter starts at "1" and a row is inserted for that
                // month.
                maxPerson = "1";
                pl.addParameter("@MaxID", SqlDbType.VarChar, 0, maxPerson);
                pl.addParameter("@YearMonth", SqlDbType.VarChar, 0, yearMonth);
                DataSource.Execute("insert into CRM_CustomerIDInfo (MaxID, YearMonth) values (@MaxID, @YearMonth)", pl);
            }

            // Left-pads the counter with zeros to four characters, so "42" becomes "0042" and the
            // ID ends in 0042. A counter of 10000 or more stays as it is, giving a longer ID.
            while(maxPerson.Length < maxPersonLength)
            {
                maxPerson = "0" + maxPerson;
            }

            maxPerson = yearMonth + maxPerson;

            return maxPerson;
        }

        /// <summary>
        /// Returns an empty string when the key is absent, so missing form fields become empty
        /// column values instead of errors.
        /// </summary>
        private string GetValue(Hashtable container, string key)
        {
            string rtnV = String.Empty;
            if (container.ContainsKey(key))
            {
                rtnV = container[key].ToString();
            }
            return rtnV;
        }

        /// <summary>
        /// Turns the prefixed field names into a column list by dropping the first character of
        /// each. For example, {"sCustomerID","sLogName"} gives "CustomerID,LogName". An empty array
        /// gives "".
        /// </summary>
        private string GetFields(string[] values)
        {
            string rtnV = String.Empty;

            for (int i = 0; i < values.Length; i++)
            {
                // Each name must have at least one character. An empty name makes Substring(1)
                // throw.
                rtnV += values[i].Substring(1) + ",";
            }

            if (rtnV.Length > 0)
            {
                // Removes the trailing comma left by the loop.
                rtnV = rtnV.Substring(0, rtnV.Length - 1);
            }

            return rtnV;
        }

        private string GetValues(string[] fields, string[] values, ParameterList pl)
        {
            string rtnV = String.Empty;

            // Loops over values.Length and indexes fields with the same counter, so fields must be
            // at least as long as values. Every caller builds both arrays with the same length.
            for (int i = 0; i < values.Length; i++)
            {
                if (fields[i][0] == 's' || fields[i][0] == 'i')
                {
                    string paramName = "@" + fields[i].Substring(1);
                    pl.addParameter(paramName, SqlDbType.VarChar, 0, values[i]);
                    rtnV += paramName + ",";
                }
            }

            if (rtnV.Length > 0)
            {
                rtnV = rtnV.Substring(0, rtnV.Length - 1);
            }

            return rtnV;
        }

        private string GetUpdateSql(string[] fields, string[] values, ParameterList pl)
        {
            string rtnV = String.Empty;

            for (int i = 0; i < values.Length; i++)
            {
                string field = fields[i].Substring(1);
                string value = "@" + field;
               
                pl.addParameter(value, SqlDbType.VarChar, 0, values[i]);

                rtnV += field + " = " + value + ",";
            }

            if (rtnV.Length > 0)
            {
                rtnV = rtnV.Substring(0, rtnV.Length - 1);
            }

            return rtnV;
        }
        
        /// <summary>
        /// Copies the first row of dt into htPair, keyed by the bare column name. Keys already
        /// present are kept, so when tables share a column such as CustomerID, the table merged
        /// first wins. An empty or null table adds nothing.
        /// </summary>
        private void UniteResult(DataTable dt, Hashtable htPair)
        {
            if(dt != null && dt.Rows.Count > 0)
            {
                System.Collections.IEnumerator ie = dt.Columns.GetEnumerator();
                while(ie.MoveNext())
                {
                    DataColumn dc = (DataColumn)ie.Current;
                    string colName = dc.ColumnName;
                    string colType = dc.DataType.Name;
                    // Values are read by column name from row 0 only. Any further rows in the
                    // table are ignored.
                    string colValue = PublicFuction.CNullToStr(dt.Rows[0][colName]);

                    //密码处理
                    if (colName.Equals("LogPwd"))
                    {
                        // The stored password is decrypted before it is added, so GetClientInfo
                        // outputs the plaintext password. Decode returns null for a value that is
                        // not Base64.
                        colValue = Decode(colValue);
                    }

                    if (!htPair.ContainsKey(colName))
                    {
                        // Non-empty DateTime values are cut to a yyyy-MM-dd date. Other types keep
                        // their string form.
                        if(colType.Equals("DateTime") && colValue.Length > 0)
                        {
                            colValue = Convert.ToDateTime(colValue).ToString("yyyy-MM-dd");
                        }
                        htPair.Add(colName, colValue);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the login the same way as ValidatePasswordByLogName but without status checks. It
        /// then merges the customer, address and individual rows into one
        /// "Column=value|Column=value" string. Keys are bare column names with no type prefix.
        /// </summary>
        public string GetClientInfo(string LogName, string LogPwd)
        {
            string rtnV = string.Empty;
            string customerID = string.Empty;
            DataTable dtClientInfo;

            Hashtable htPair = new Hashtable();

            //客户基本信息
            dtClientInfo = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@LogName", SqlDbType.VarChar, 0, LogName ?? string.Empty);
            // SELECT * is used, so every column of each table ends up in the output. Changing a
            // table's schema changes the returned keys.
            ReturnCode returnCode = DataSource.Query("select * from CRM_CustomerInfo where LogName = @LogName", pl, dtClientInfo);
            if (!(returnCode.Code > 0))
            {
                throw new Exception(returnCode.Summary);
            }
            if (dtClientInfo != null && dtClientInfo.Rows.Count > 0)
            {
                // The CustomerID from this first lookup is the key for the two follow-up queries.
                customerID = dtClientInfo.Rows[0]["CustomerID"].ToString();
                string logPwd = dtClientInfo.Rows[0]["LogPwd"].ToString();

                // Encrypts the entered password and compares it with the stored ciphertext. A
                // mismatch throws before any profile data is collected.
                if (!Encode(LogPwd).Equals(logPwd))
                {
                    throw new Exception("输入客户登录密码错误，请重新输入！");
                }
            }
            else
            {
                throw new Exception("输入客户登录名不存在，请重新输入！");
            }
            // The base customer row is merged first, so its values take priority over same-named
            // columns in the address and individual tables.
            UniteResult(dtClientInfo, htPair);

            //客户地址信息
            dtClientInfo = new DataTable();
            pl = new ParameterList();
            pl.addParameter("@CustomerID", SqlDbType.VarChar, 0, customerID);
            // A customer with no address row is accepted. UniteResult simply adds nothing for an
            // empty table.
            returnCode = DataSource.Query("select * from CRM_CustomerAddressInfo where CustomerID = @CustomerID", pl, dtClientInfo);
            if (!(returnCode.Code > 0))
            {
                throw new Exception(returnCode.Summary);
            }
            UniteResult(dtClientInfo, htPair);

            //个人客户信息
            dtClientInfo = new DataTable();
            pl = new ParameterList();
            pl.addParameter("@CustomerID", SqlDbType.VarChar, 0, customerID);
            returnCode = DataSource.Query("select * from CRM_IndividualInfo where CustomerID = @CustomerID", pl, dtClientInfo);
            if (!(returnCode.Code > 0))
            {
                throw new Exception(returnCode.Summary);
            }
            UniteResult(dtClientInfo, htPair);

            // Hashtable enumeration order is not defined, so the order of pairs in the output
            // string is not stable. Readers must look values up by key.
            foreach (DictionaryEntry de in htPair)
            {
                string key = de.Key.ToString();
                string val = de.Value.ToString();
                rtnV += key + "=" + val + "|";
            }

            if (rtnV.Length > 0)
            {
                // Removes the trailing "|". A profile with no columns returns an empty string.
                rtnV = rtnV.Substring(0, rtnV.Length - 1);
            }

            return rtnV;
        }

        /// <summary>
        /// Updates an existing customer in three tables from a '|'-separated list of prefixed
        /// "key=value" pairs. Each update goes through GetUpdateSql, and any key that is absent
        /// overwrites its column with an empty string. IsMember "1" leaves the status and
        /// invalid-reason columns untouched.
        /// </summary>
        public void ModifyClientInfo(string CustomerID, string IsMember, string NameValuePair)
        {
            Hashtable htPair = new Hashtable();

            string[] pairs = NameValuePair.Split('|');

            foreach (string pair in pairs)
            {
                string[] keyvalue = pair.Split('=');
                // Each pair must contain '=', or keyvalue[1] throws IndexOutOfRangeException. A
                // repeated key makes Hashtable.Add throw ArgumentException. Only the text between
                // the first and second '=' is kept as the value.
                htPair.Add(keyvalue[0], keyvalue[1]);
            }

            //密码验证
            string logPwd = htPair["sLogPwd"] as string;
            if(logPwd == null || logPwd.Length == 0)
            {
                logPwd = "000000";
            }
            string enodePwd = Encode(logPwd);
            htPair["sLogPwd"] = enodePwd;

            //唯一性
            string logName = htPair["sLogName"].ToString();
            string sql = "select CustomerID from CRM_CustomerInfo where LogName = @LogName";
            ParameterList pl = new ParameterList();
            pl.addParameter("@LogName", SqlDbType.VarChar, 0, logName);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                // A login name already in use is accepted only when it belongs to the customer
                // being edited. Only the first matching row is compared.
                if (!CustomerID.Equals(dt.Rows[0][0].ToString()))
                {
                    throw new Exception("输入客户登录名已存在，请重新输入！");
                }
            }

            //证件号码
            string IDNumber = htPair["sIDNumber"].ToString();
            sql = "select CustomerID from CRM_IndividualInfo where IDNumber = @IDNumber";
            pl = new ParameterList();
            pl.addParameter("@IDNumber", SqlDbType.VarChar, 0, IDNumber);
            dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The same rule applies to the ID number: a match on another customer's row
                // rejects the whole update before anything is written.
                if (!CustomerID.Equals(dt.Rows[0][0].ToString()))
                {
                    throw new Exception("输入客户证件号码已存在，请重新输入！");
                }
            }

            //客户基本信息
            string[] fields = new string[]{"sCustomerName",
                                                       "sCustomerSurName",
                                                       "sCustomerFirstName",
                                                       "sLogName",
                                                       "sShortCut",
                                                       "sCustomerType",
                                                       "sSpecialIdentity",
                                                       "sOriginID",
                                                       "sRelationID",
                                                       "sCreditID",
                                                       "sWorthID",
                                                       "sPhaseID",
                                                       "sCompanyID",
                                                       "sInvalidReason",
                                                       "sCustomerStatus"};
            // The array ends with sInvalidReason and sCustomerStatus, and removing the last two
            // drops exactly those. The order of the array must keep them last for this to hold.
            if(IsMember.Equals("1"))
            {
                string[] fieldTmp = new string[fields.Length - 2];
                Array.Copy(fields, 0, fieldTmp, 0, fields.Length - 2);
                fields = fieldTmp;
            }
            string[] values = new string[fields.Length];
            // CustomerName is always rebuilt as surname followed by first name. Any sCustomerName
            // pair in the input is ignored, and if both parts are missing the name is set to
            // empty.
            values[0] = GetValue(htPair, "sCustomerSurName") + GetValue(htPair, "sCustomerFirstName");
            for (int i = 1; i < fields.Length; i++)
            {
                values[i] = GetValue(htPair, fields[i]);
            }
            pl = new ParameterList();
            // The update matches on the CustomerID argument, not on any value in the pairs. A null
            // argument matches on an empty string instead.
            sql = "update CRM_CustomerInfo set " + GetUpdateSql(fields, values, pl) + " where CustomerID = @CustomerID";
            pl.addParameter("@CustomerID", SqlDbType.VarChar, 0, CustomerID ?? string.Empty);
            ReturnCode returnCode = DataSource.Execute(sql, pl);
            // The three updates run in a fixed order and each is checked. A failure throws before
            // the later tables are touched.
            if (!(returnCode.Code > 0))
            {
                throw new Exception(returnCode.Summary);
            }

            //个人客户信息
            fields = new string[] {"sAliasName",
                                                  "sIDType",
                                                  "sIDNumber",
                                                  "sGender",
                                                  "sBirthday",
                                                  "sIsMarriage",
                                                  "sEarningID",
                                                  "sEducationID",
                                                  "sInterest",
                                                  "sCompanyName",
                                                  "sIndustryID",
                                                  "sVocationID",
                                                  "sDepartmentID",
                                                  "sDutyID",
                                                  "sChargeBusiness",
                                                  "sAppellation",
                                                  "sRoomID",
                                                  "sIsMoveIn",
                                                  "sIsFirstBuy"};
            values = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                values[i] = GetValue(htPair, fields[i]);
            }
            pl = new ParameterList();
            // The individual-info columns are updated the same way. sRoomID, sIsMoveIn and
            // sIsFirstBuy are written here as plain columns, separately from the CRM_MemberHouse
            // rows InsertRoom adds at registration.
            sql = "update CRM_IndividualInfo set " + GetUpdateSql(fields, values, pl) + " where CustomerID = @CustomerID";
            pl.addParameter("@CustomerID", SqlDbType.VarChar, 0, CustomerID ?? string.Empty);
            returnCode = DataSource.Execute(sql, pl);
            if (!(returnCode.Code > 0))
            {
                throw new Exception(returnCode.Summary);
            }

            //客户地址信息
            fields = new string[]{ "sCountryID",
                                               "sProvinceID",
                                               "sCityID",
                                               "sPostCode",
                                               "sAddress",
                                               "sIDAddress",
                                               "sHttpAddress",
                                               "sWorkPhone",
                                               "sHomePhone",
                                               "sMobilePhone",
                                               "sEmail",
                                               "sMsnOrQQ",
                                               "sAssociateType"};
            values = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                values[i] = GetValue(htPair, fields[i]);
            }
            pl = new ParameterList();
            sql = "update CRM_CustomerAddressInfo set " + GetUpdateSql(fields, values, pl) + " where CustomerID = @CustomerID";
            pl.addParameter("@CustomerID", SqlDbType.VarChar, 0, CustomerID ?? string.Empty);
            returnCode = DataSource.Execute(sql, pl);
            if (!(returnCode.Code > 0))
            {
                throw new Exception(returnCode.Summary);
            }
        }

        /// <summary>
        /// Adds one CRM_MemberHouse row per room for the customer. RoomInfos lists rooms separated
        /// by '/', each with '|'-separated parts. Part 0 is the FactID, 2 is IsFirstBuy, 3 is
        /// IsMoveIn and 5 is Amount. Parts 1 and 4 are not used.
        /// </summary>
        private void InsertRoom(string CustomerID, string RoomInfos)
        {
            // An empty RoomInfos inserts nothing. A null one throws on .Length.
            if(RoomInfos.Length > 0)
            {
                string[] string_Rooms = RoomInfos.Split('/');
                try
                {
                    foreach (string string_Room in string_Rooms)
                    {
                        // Every room segment needs at least six '|' parts, or singleRoomInfo[5]
                        // throws. Rooms inserted before the bad segment stay inserted.
                        string[] singleRoomInfo = string_Room.Split('|');
                        // IsMainHouse is fixed at '1' for every room row inserted.
                        string insertSqlMemHouse = "insert into CRM_MemberHouse (CustomerID, FactID, IsFirstBuy, IsMoveIn, IsMainHouse, Amount) values (@CustomerID, @FactID, @IsFirstBuy, @IsMoveIn,'1', @Amount)";
                        ParameterList pl = new ParameterList();
                        pl.addParameter("@CustomerID", SqlDbType.VarChar, 0, CustomerID ?? string.Empty);
                        pl.addParameter("@FactID", SqlDbType.VarChar, 0, singleRoomInfo[0]);
                        pl.addParameter("@IsFirstBuy", SqlDbType.VarChar, 0, singleRoomInfo[2]);
                        pl.addParameter("@IsMoveIn", SqlDbType.VarChar, 0, singleRoomInfo[3]);
                        pl.addParameter("@Amount", SqlDbType.VarChar, 0, singleRoomInfo[5]);
                        // The return code of each insert is not checked, so a failed row does not
                        // stop the loop.
                        DataSource.Execute(insertSqlMemHouse, pl);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Creates a new customer from '|'-separated "key=value" pairs. It adds the customer,
        /// individual-info and address rows under one new ID, then the house rows from roomInfo.
        /// Both uniqueness checks and the password encoding come before any row is written.
        /// </summary>
        public void Register(string NameValuePair, string roomInfo)
        {
            Hashtable htPair = new Hashtable();

            string[] pairs = NameValuePair.Split('|');

            foreach (string pair in pairs)
            {
                string[] keyvalue = pair.Split('=');
                // The pair format is the same as in ModifyClientInfo: each pair needs '=', and
                // duplicate keys throw ArgumentException.
                htPair.Add(keyvalue[0], keyvalue[1]);
            }

            // Added with Add, so input that already contains sWhoInput or sCustomerStatus throws.
            // The client cannot set the status. New customers start at "0", which
            // ValidatePasswordByLogName rejects until it changes.
            htPair.Add("sWhoInput", "internet");
            htPair.Add("sCustomerStatus", "0");

            //密码验证
            string logPwd = htPair["sLogPwd"] as string;
            if (logPwd == null || logPwd.Length == 0)
            {
                // An empty or missing password is replaced with "000000" before encryption. The
                // stored LogPwd is therefore never empty.
                logPwd = "000000";
            }
            string enodePwd = Encode(logPwd);
            htPair["sLogPwd"] = enodePwd;

            //唯一性
            string logName = htPair["sLogName"].ToString();
            string sql = "select ID from CRM_CustomerInfo where LogName = @LogName";
            ParameterList pl = new ParameterList();
            pl.addParameter("@LogName", SqlDbType.VarChar, 0, logName);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            // Any existing row with this login name rejects the registration, since a new customer
            // has no ID to match against.
            if (dt != null && dt.Rows.Count > 0)
            {
                throw new Exception("输入客户登录名已存在，请重新输入！");
            }

            //证件号码
            string IDNumber = htPair["sIDNumber"].ToString();
            sql = "select ID from CRM_IndividualInfo where IDNumber = @IDNumber";
            pl = new ParameterList();
            pl.addParameter("@IDNumber", SqlDbType.VarChar, 0, IDNumber);
            dt = new DataTable();
            DataSource.Query(sql, pl, dt);
            if (dt != null && dt.Rows.Count > 0)
            {
                // An ID number already in CRM_IndividualInfo also rejects the registration before
                // an ID is used up.
                throw new Exception("输入客户证件号码已存在，请重新输入！");
            }

            // Called only after both checks pass, so a rejected registration does not advance the
            // monthly counter. The same ID is written to all three tables and to the house rows.
            string maxCustomerID = GetMaxCustomerID();

            //客户基本信息
            string[] fields = new string[]{"sCustomerKind",
                                                       "sCustomerID",
                                                       "sCustomerName",
                                                       "sCustomerSurName",
                                                       "sCustomerFirstName",
                                                       "sLogName",
                                                       "sShortCut",
                                                       "sCustomerType",
                                                       "sSpecialIdentity",
                                                       "sOriginID",
                                                       "sRelationID",
                                                       "sCreditID",
                                                       "sWorthID",
                                                       "sPhaseID",
                                                       "sWhoInput",
                                                       "sCustomerStatus",
                                                       "sCompanyID",
                                                       "sLogPwd",
                                                       "sInvalidReason"};
            string[] values = new string[fields.Length];
            // CustomerKind is fixed at "2", CustomerID takes the new ID and CustomerName joins
            // surname and first name. The loop fills the rest from the pairs, starting at index 3.
            values[0] = "2";
            values[1] = maxCustomerID;
            values[2] = GetValue(htPair, "sCustomerSurName") + GetValue(htPair, "sCustomerFirstName");
            for (int i = 3; i < fields.Length; i++)
            {
                values[i] = GetValue(htPair, fields[i]);
            }
            pl = new ParameterList();
            // Produces "insert into CRM_CustomerInfo ( CustomerKind,CustomerID,... ) values (
            // @CustomerKind,@CustomerID,... )". This relies on every field here having the 's'
            // prefix so both lists stay the same length.
            sql = "insert into CRM_CustomerInfo ( " + GetFields(fields) + " ) values ( " + GetValues(fields, values, pl) + " )";
            ReturnCode returnCode = DataSource.Execute(sql, pl);
            // A failed insert throws here. Later tables are never written, but the ID counter has
            // already moved on.
            if (!(returnCode.Code > 0))
            {
                throw new Exception(returnCode.Summary);
            }

            //个人客户信息
            fields = new string[] {"sCustomerID",
                                                  "sAliasName",
                                                  "sIDType",
                                                  "sIDNumber",
                                                  "sGender",
                                                  "sBirthday",
                                                  "sIsMarriage",
                                                  "sEarningID",
                                                  "sEducationID",
                                                  "sInterest",
                                                  "sCompanyName",
                                                  "sIndustryID",
                                                  "sVocationID",
                                                  "sDepartmentID",
                                                  "sDutyID",
                                                  "sChargeBusiness",
                                                  "sAppellation",
                                                  "sRoomID",
                                                  "sIsMoveIn",
                                                  "sIsFirstBuy"};
            values = new string[fields.Length];
            // Index 0 is the generated ID, not an input value, so an sCustomerID pair sent by the
            // client is never used.
            values[0] = maxCustomerID;
            for (int i = 1; i < fields.Length; i++)
            {
                values[i] = GetValue(htPair, fields[i]);
            }
            pl = new ParameterList();
            sql = "insert into CRM_IndividualInfo ( " + GetFields(fields) + " ) values ( " + GetValues(fields, values, pl) + " )";
            returnCode = DataSource.Execute(sql, pl);
            if (!(returnCode.Code > 0))
            {
                throw new Exception(returnCode.Summary);
            }

            //客户地址信息
            fields = new string[]{"sCustomerID",
                                               "sCountryID",
                                               "sProvinceID",
                                               "sCityID",
                                               "sPostCode",
                                               "sAddress",
                                               "sIDAddress",
                                               "sHttpAddress",
                                               "sWorkPhone",
                                               "sHomePhone",
                                               "sMobilePhone",
                                               "sEmail",
                                               "sMsnOrQQ",
                                               "sAssociateType"};
            values = new string[fields.Length];
            values[0] = maxCustomerID;
            for (int i = 1; i < fields.Length; i++)
            {
                values[i] = GetValue(htPair, fields[i]);
            }
            pl = new ParameterList();
            sql = "insert into CRM_CustomerAddressInfo ( " + GetFields(fields) + " ) values ( " + GetValues(fields, values, pl) + " )";
            returnCode = DataSource.Execute(sql, pl);
            if (!(returnCode.Code > 0))
            {
                throw new Exception(returnCode.Summary);
            }

            // House rows are inserted last, after all three customer inserts have succeeded.
            InsertRoom(maxCustomerID, roomInfo);
        }
    }
}
