/*
 * Calls the remote attachment file service over SOAP. The proxy methods pack their arguments into
 * document/literal wrapped requests and unpack the reply. Completion argument classes hold
 * asynchronous results. Every reply arrives as an object array with the return value first and any
 * out parameters after it, so a file travels as a series of UploadFileOA blocks and is read back
 * in DownloadFileOA blocks by offset and count.
 */
namespace BelleRia.WebService
{
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// 附件文件服务(Attach.asmx)客户端代理
    /// </summary>
    [WebServiceBinding(Name = "AttachSoap", Namespace = "http://tempuri.org/")]
    public class Attach : SoapHttpClientProtocol
    {
        public Attach()
        {
            // Sets a fixed default endpoint; set Url after construction to reach another host.
            this.Url = "http://127.0.0.1:8080/WebService/Attach.asmx";
        }

        /// <summary>追加写入文件块</summary>
        [SoapDocumentMethod("http://tempuri.org/UploadFileOA", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool UploadFileOA(string FilePath, string FileName, [XmlElement(DataType = "base64Binary")] byte[] buffer)
        {
            // Invoke returns the reply's values as an object array, return value first, and the
            // cast expects the service to answer with a boolean.
            return (bool)this.Invoke("UploadFileOA", new object[] { FilePath, FileName, buffer })[0];
        }

        /// <summary>从offset起读取count字节,FileSize返回文件大小</summary>
        [SoapDocumentMethod("http://tempuri.org/DownloadFileOA", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement(DataType = "base64Binary")]
        public byte[] DownloadFileOA(string URL, long offset, int count, out long FileSize)
        {
            // Only the in parameters are sent; the reply array holds the block at index 0 and the
            // out FileSize at index 1.
            object[] results = this.Invoke("DownloadFileOA", new object[] { URL, offset, count });
            // A caller reading in blocks can compare offset plus block length with FileSize: with
            // FileSize 100 and blocks of 64, reads at offsets 0 and 64 cover the file.
            FileSize = (long)results[1];
            return (byte[])results[0];
        }

        /// <summary>文件大小,不存在返回-1</summary>
        [SoapDocumentMethod("http://tempuri.org/IsExistsFileOA", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public long IsExistsFileOA(string FilePath, string FileName)
        {
            // A missing file yields -1, so a result of 0 means the file exists but is empty.
            return (long)this.Invoke("IsExistsFileOA", new object[] { FilePath, FileName })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/DeleteFileOA", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool DeleteFileOA(string FilePath, string FileName)
        {
            // Returns the service's boolean unchanged; what false means is up to the service.
            return (bool)this.Invoke("DeleteFileOA", new object[] { FilePath, FileName })[0];
        }
    }

    /// <summary>
    /// 异步调用完成参数(各*CompletedEventHandler所用)
    /// </summary>
    public class CompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the raw reply array; it is protected so subclasses can read out parameters beyond
        /// index 0.
        /// </summary>
        protected readonly object[] results;

        /// <summary>
        /// Internal, so only this assembly creates these arguments; the error, the cancellation
        /// flag and the user state go to AsyncCompletedEventArgs.
        /// </summary>
        internal CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public T Result
        {
            get
            {
                // Throws first if the call failed or was cancelled, with a failure wrapped in
                // TargetInvocationException, so Result is read only from a completed reply.
                this.RaiseExceptionIfNecessary();
                return (T)this.results[0];
            }
        }
    }

    /// <summary>
    /// Each subclass fixes T to its operation's return type, so Result hands back a bool, long,
    /// byte[] or string without a cast at the call site.
    /// </summary>
    public class UploadFileOACompletedEventArgs : CompletedEventArgs<bool> { internal UploadFileOACompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class IsExistsFileOACompletedEventArgs : CompletedEventArgs<long> { internal IsExistsFileOACompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class DeleteFileOACompletedEventArgs : CompletedEventArgs<bool> { internal DeleteFileOACompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class DownloadFileOACompletedEventArgs : CompletedEventArgs<byte[]>
    {
        internal DownloadFileOACompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { }
        /// <summary>
        /// Reads the out value at index 1 after the same failure check that Result makes.
        /// </summary>
        public long FileSize { get { this.RaiseExceptionIfNecessary(); return (long)this.results[1]; } }
    }
    public class DownCompletedEventArgs : CompletedEventArgs<byte[]> { internal DownCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class DownByPeriodCompletedEventArgs : CompletedEventArgs<byte[]> { internal DownByPeriodCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class DownBPMAttachmentByPeriodCompletedEventArgs : CompletedEventArgs<byte[]> { internal DownBPMAttachmentByPeriodCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class DownloadFileCompletedEventArgs : CompletedEventArgs<byte[]> { internal DownloadFileCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class DownloadFile1CompletedEventArgs : CompletedEventArgs<byte[]> { internal DownloadFile1CompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class DownloadFileLengthCompletedEventArgs : CompletedEventArgs<long> { internal DownloadFileLengthCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    /// <summary>
    /// String-typed results pass the reply's first value through as text.
    /// </summary>
    public class GetFileFullNameCompletedEventArgs : CompletedEventArgs<string> { internal GetFileFullNameCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class AgentCallInDetailCompletedEventArgs : CompletedEventArgs<string> { internal AgentCallInDetailCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class AgentOpAttendCheckCompletedEventArgs : CompletedEventArgs<string> { internal AgentOpAttendCheckCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class CallAgentIDNumCompletedEventArgs : CompletedEventArgs<string> { internal CallAgentIDNumCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class CallAgentIDStatusCompletedEventArgs : CompletedEventArgs<string> { internal CallAgentIDStatusCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class CallAgentIDTimeCompletedEventArgs : CompletedEventArgs<string> { internal CallAgentIDTimeCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class CallDurationCompletedEventArgs : CompletedEventArgs<string> { internal CallDurationCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class CallEveryDayNumCompletedEventArgs : CompletedEventArgs<string> { internal CallEveryDayNumCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class CallPeriodNumCompletedEventArgs : CompletedEventArgs<string> { internal CallPeriodNumCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class TotalSatisfyRateCompletedEventArgs : CompletedEventArgs<string> { internal TotalSatisfyRateCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
    public class TotalSatisfyRateByAgentIDCompletedEventArgs : CompletedEventArgs<string> { internal TotalSatisfyRateByAgentIDCompletedEventArgs(object[] r, Exception e, bool c, object s) : base(r, e, c, s) { } }
}
