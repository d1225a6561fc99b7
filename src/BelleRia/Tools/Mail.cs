/*
 * Sends mail over SMTP in two independent ways. DoSendMailBatch and its two wrappers use the
 * settings held on the instance: the virtual ConfigMailSettings hook runs first, ConfigCheck
 * validates sender and recipients, and the shared MailMessage is then filled and sent either at
 * once or through a delegate run in the background. SendMail instead builds its own message and
 * client from SystemParamValue rows and hands the send to SmtpClient.SendAsync. Results come back
 * as a ReturnCode whose Code is 100 on success and negative on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Data;
using System.Net;

using BelleRia.Base;
using BelleRia.Ado;

namespace BelleRia.Tools
{
    public class Mail
    {
        /// <summary>
        /// Default SMTP port, which DoSendMailBatch copies onto the client.
        /// </summary>
        private int emailServerPort = 25;

        /// <summary>
        /// 邮件服务器端口
        /// </summary>
        public int EmailServerPort
        {
            get { return emailServerPort; }
            set { emailServerPort = value; }
        }
        /// <summary>
        /// When this is empty, DoSendMailBatch logs in with FromAddress as the user name.
        /// </summary>
        private string emailUserName;

        /// <summary>
        /// 邮件服务器登录用户名
        /// </summary>
        public string EmailUserName
        {
            get { return emailUserName; }
            set { emailUserName = value; }
        }

        /// <summary>
        /// 邮件信息
        /// </summary>
        private MailMessage mailMessage;
        /// <summary>
        /// 邮件信息
        /// </summary>
        public MailMessage MailMessage
        {
            get { return mailMessage; }
            set { mailMessage = value; }
        }

        /// <summary>
        /// Copied to SmtpClient.EnableSsl; false by default.
        /// </summary>
        private bool enableDataEncode;
        /// <summary>
        /// 数据加密
        /// </summary>
        public bool EnableDataEncode
        {
            get { return enableDataEncode; }
            set { enableDataEncode = value; }
        }
                
        private List<string> toAddressList;
        /// <summary>
        /// 邮件接收地址列表
        /// </summary>
        public List<string> ToAddressList
        {
            get 
            {
                // The first read fills the list from the virtual GetToAddressList, so recipients
                // come from a subclass override or from the setter. The base version returns an
                // empty list, which ConfigCheck rejects. Setting null makes the next read call
                // GetToAddressList again.
                if (toAddressList == null)
                {
                    toAddressList = GetToAddressList();
                }
                return toAddressList;
            }
            set { toAddressList = value; }
        }
        
        private string fromAddress;
        /// <summary>
        /// 发件人地址
        /// </summary>
        public string FromAddress
        {
            get { return fromAddress; }
            set { fromAddress = value; }
        }

        private string fromName;
        /// <summary>
        /// 发件人名称
        /// </summary>
        public string FromName
        {
            get { return fromName; }
            set { fromName = value; }
        }
        
        private string password;
        /// <summary>
        /// 发件人密码
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private string sMTPAddress;
        /// <summary>
        /// SMTP服务器地址
        /// </summary>
        public string SMTPAddress
        {
            get { return sMTPAddress; }
            set { sMTPAddress = value; }
        }

        //发送邮箱异步完成委托声明
        private delegate void SendEmailBatchAsyncDelegate(SmtpClient client);

        /// <summary>
        /// Sets the message defaults used by DoSendMailBatch: HTML body, normal priority, and UTF-8
        /// subject and body.
        /// </summary>
        public Mail()
        {
            mailMessage = new MailMessage();
            enableDataEncode = false;
            mailMessage.IsBodyHtml = true;
            mailMessage.Priority = MailPriority.Normal;
            mailMessage.SubjectEncoding = Encoding.UTF8;
            mailMessage.BodyEncoding = Encoding.UTF8;
        }

        #region  SendEmailBatchAsync

        private void CallBackSendEmail(IAsyncResult ar)
        {
            // AsyncState is the delegate itself, passed as the last BeginInvoke argument in
            // DoSendMailBatch, so the matching EndInvoke can be called on it here.
            SendEmailBatchAsyncDelegate sendEmailBatchAsyncDelegata = (SendEmailBatchAsyncDelegate)ar.AsyncState;
            try
            {
                // EndInvoke rethrows whatever the background send threw. It is swallowed here, so
                // a failed background send never reaches the caller.
                sendEmailBatchAsyncDelegata.EndInvoke(ar);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 异步发送邮件
        /// </summary>
        private void SendMailBatchAsync(SmtpClient client)
        {
            // Runs on the background thread and reads the instance's MailMessage at the time of
            // sending.
            client.Send(MailMessage);            
        }
        #endregion

        /// <summary>
        /// 捕获邮件发送异常,并发送
        /// </summary>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="sendAsync"></param>
        /// <param name="throwException"></param>
        public ReturnCode DoSendMailBatch(string title, string content, bool sendAsync, bool throwException)
        { 
            ReturnCode rc=new ReturnCode();
            // If the ConfigMailSettings hook returns false, every check is skipped and -888888 is
            // returned.
            if (ConfigMailSettings())
            {
                rc = ConfigCheck();
                // Any code other than 100 from ConfigCheck stops the send. With throwException
                // set, it becomes an NSBusinessException of type CustomError; otherwise the
                // ReturnCode is returned unchanged.
                if (rc.Code != 100)
                {

                    if (throwException)
                    {
                        throw new NSBusinessException(rc.Summary, NSBusinessExceptionType.CustomError);
                    }
                    else
                        return rc;
                }
                MailMessage.From = new MailAddress(FromAddress, FromName);
                // Recipients are added to the existing To collection of the instance's message.
                for (int i = 0; i < ToAddressList.Count; i++)
                {
                    MailMessage.To.Add(new MailAddress(ToAddressList[i]));
                }
                MailMessage.Subject = title;
                MailMessage.Body = content;

                SmtpClient client = new SmtpClient(SMTPAddress);
                // The login name falls back to FromAddress when EmailUserName is empty.
                client.Credentials = new NetworkCredential(string.IsNullOrEmpty(EmailUserName) ? FromAddress : EmailUserName, Password);
                client.EnableSsl = EnableDataEncode;
                client.Port = EmailServerPort;
                try
                {
                    // In the synchronous path, the send completes before this method returns, and
                    // success sets Code 100 with a summary.
                    if (!sendAsync)
                    {                        
                        client.Send(MailMessage);
                        rc.Code = 100;
                        rc.Summary = "发送成功";
                    }
                    else
                    {
                        // In the background path, rc keeps the Code 100 set by ConfigCheck, so the
                        // caller sees success once the send has been started. Later delivery
                        // errors end in CallBackSendEmail.
                        SendEmailBatchAsyncDelegate dele = new SendEmailBatchAsyncDelegate(SendMailBatchAsync);
                        AsyncCallback callback = new AsyncCallback(CallBackSendEmail);
                        IAsyncResult result = dele.BeginInvoke(client, callback, dele);
                    }
                }
                catch (SmtpException ex)//邮件发送过程中出现的异常
                {
                    // Only SmtpException is caught here. It becomes Code -100 with the exception
                    // message, or an NSBusinessException when throwException is set.
                    if (throwException)
                    {
                        throw new NSBusinessException(ex.Message);
                    }
                    else
                    {
                        rc.Code = -100;
                        rc.Summary = ex.Message;
                    }
                }

            }
            else
            {
                rc.Code = -888888;
                rc.Summary = "配置邮件错误";
            }
            return rc;
        }

        /// <summary>
        /// Synchronous send that reports every handled error through the ReturnCode instead of
        /// throwing.
        /// </summary>
        public ReturnCode SendMailBatch(string title, string content)
        {
            return DoSendMailBatch(title, content, false, false);
        }

        /// <summary>
        /// Background send whose ReturnCode reflects configuration checks only; delivery errors are
        /// swallowed in CallBackSendEmail.
        /// </summary>
        public ReturnCode SendMailBatchAsync(string title, string content)
        {
            return this.DoSendMailBatch(title, content, true, false);
        }

        /// <summary>
        /// 邮件配置检查
        /// </summary>
        /// <returns></returns>
        private ReturnCode ConfigCheck()
        {
            // Checks run in a fixed order and stop at the first missing item, each with its own
            // code: sender address -888887, sender name -888886, password -888885, recipients
            // -888884. If all are present, the result is 100.
            ReturnCode rc = new ReturnCode();
            if (string.IsNullOrEmpty(FromAddress))
            {
                rc.Code = -888887;
                rc.Summary = "邮件配置错误，发件人地址未配置";
                return rc;
            }
            if (string.IsNullOrEmpty(FromName))
            {
                rc.Code = -888886;
                rc.Summary = "邮件配置错误，发件人名称未配置";
                return rc;
            }
            if (string.IsNullOrEmpty(Password))
            {
                rc.Code = -888885;
                rc.Summary = "邮件配置错误，发件人邮箱登录密码未配置";
                return rc;
            }
            // Reading ToAddressList here triggers the lazy GetToAddressList load when no list was
            // set.
            if (ToAddressList == null || ToAddressList.Count == 0)
            {
                rc.Code = -888884;
                rc.Summary = "邮件配置错误，收件人邮箱地址未配置";
                return rc;
            }
            rc.Code = 100;
            return rc;
        }

        /// <summary>
        /// 获得收件人列表
        /// </summary>
        /// <returns></returns>
        public virtual List<string> GetToAddressList()
        {
            // Overridable source of recipients. The base version returns an empty list, which
            // fails ConfigCheck.
            List<string> toAddressList = new List<string>();
            return toAddressList;
        }
        /// <summary>
        /// 配置发件信息
        /// </summary>
        public virtual bool ConfigMailSettings()
        {          
            // Overridable hook that can fill the settings before each send; returning false aborts
            // with -888888.
            return true;
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="ToMail"></param>
        /// <param name="Subject"></param>
        /// <param name="Content"></param>
        public ReturnCode SendMail(string ToMail, string Subject, string Content)
        {
            // Independent of the instance settings: each call builds its own high-priority message
            // and its own client from the parameter group queried below.
            ReturnCode rc = new ReturnCode();

            MailMessage objMsg = new MailMessage();
            SmtpClient objClient = new SmtpClient();

            #region 发送配置信息
            objMsg.To.Add(ToMail);
            objMsg.Subject = Subject;
            objMsg.SubjectEncoding = System.Text.Encoding.UTF8;
            objMsg.Body = Content;
            objMsg.BodyEncoding = System.Text.Encoding.UTF8;
            objMsg.IsBodyHtml = true;
            objMsg.Priority = MailPriority.High;

            // Settings rows are picked by ParamValueID. Rows 6 and 7 give the sender address and
            // name, each with a fixed fallback. Rows 1 to 5 give login, password, host, port and
            // the SSL flag, and have no fallback.
            DataTable dt = new SystemParamValue().queryParam(9010058001);

            string fromAdress, fromName;
            try
            {
                fromAdress = dt.Select("ParamValueID=6").Length > 0 ? dt.Select("ParamValueID=6")[0]["ParamValue"].ToString() : "noreply@mailhost.example";
                fromName = dt.Select("ParamValueID=7").Length > 0 ? dt.Select("ParamValueID=7")[0]["ParamValue"].ToString() : "系统通知";
                objMsg.From = new MailAddress(fromAdress, fromName, System.Text.Encoding.UTF8);

                // A missing row among 1 to 5 makes the [0] index throw. That error, like any other
                // in this block, returns -90.
                objClient.Credentials = new NetworkCredential(dt.Select("ParamValueID=1")[0]["ParamValue"].ToString(), dt.Select("ParamValueID=2")[0]["ParamValue"].ToString());//通信账号和密码
                objClient.Port = PublicFuction.CNullToInt(dt.Select("ParamValueID=4")[0]["ParamValue"]); //SMTP服务器端口号
                objClient.Host = dt.Select("ParamValueID=3")[0]["ParamValue"].ToString(); //SMTP服务器地址
                // SSL is enabled only when the trimmed value is exactly 1.
                objClient.EnableSsl = dt.Select("ParamValueID=5")[0]["ParamValue"].ToString().Trim().ToString().Equals("1") ? true : false;//启用SSL加密信息传输
            }
            catch
            {
                rc.Code = -90;
                rc.Summary = "邮件发送设置出错";
                return rc;
            }

            #endregion

            // SendAsync returns before delivery, so Code 100 means only that sending has begun.
            // The client is new on every call, so no earlier pending send blocks it.
            object userState = objMsg;
            try
            {
                //异步发送邮件
                objClient.SendAsync(objMsg, userState);
                rc.Code = 100;
                rc.Summary = "发送成功";
            }
            catch (SmtpException e)
            {
                // Only SmtpException is mapped to -100; other exceptions thrown by SendAsync
                // propagate to the caller.
                rc.Code = -100;
                rc.Summary = e.Message;
            }

            return rc;
        }

    }
}
