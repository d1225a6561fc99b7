/*
 * Uploads attachments to Alibaba Cloud OSS, either in one request or in 1 MiB parts. The endpoint,
 * credentials and bucket are read once from System_ParamValue group 90100512 and kept in a static
 * field, so changed values take effect only after the AppDomain restarts. Item 1 is not read here.
 */
using System.IO;
using Aliyun.OSS;
using BelleRia.Ado;

namespace BelleRia.Tools.OSS
{
    /// <summary>
    /// OSS存储配置(System_ParamValue 90100512: 1=是否开启, 2=Endpoint, 3=AccessId, 4=AccessKey, 5=BucketName)
    /// </summary>
    public class OssConfig
    {
        public string Endpoint;
        public string AccessId;
        public string AccessKey;
        public string BucketName;
    }

    /// <summary>
    /// 阿里云OSS附件存储
    /// </summary>
    public class OssHelper
    {
        private static OssConfig _OssConfig = null;

        public static OssConfig OssConfig
        {
            get
            {
                if (_OssConfig == null)
                {
                    SystemParamValue pv = new SystemParamValue();
                    _OssConfig = new OssConfig { Endpoint = pv.getParamValue("90100512", "2"), AccessId = pv.getParamValue("90100512", "3"), AccessKey = pv.getParamValue("90100512", "4"), BucketName = pv.getParamValue("90100512", "5") };
                }
                return _OssConfig;
            }
        }

        private static OssClient Client
        {
            // Each read builds a new OssClient, so UploadPart takes one and reuses it for all of
            // its calls.
            get { return new OssClient(OssConfig.Endpoint, OssConfig.AccessId, OssConfig.AccessKey); }
        }

        /// <summary>
        /// 简单上传
        /// </summary>
        public static void Upload(string key, Stream stream)
        {
            Client.PutObject(OssConfig.BucketName, key, stream);
        }

        /// <summary>
        /// 分片上传(每片1M)
        /// </summary>
        public static void UploadPart(string key, Stream stream)
        {
            OssClient client = Client;
            const long partSize = 1024 * 1024;
            string uploadId = client.InitiateMultipartUpload(new InitiateMultipartUploadRequest(OssConfig.BucketName, key)).UploadId;
            CompleteMultipartUploadRequest complete = new CompleteMultipartUploadRequest(OssConfig.BucketName, key, uploadId);
            // Counts only the bytes after the current position; Length needs a stream that
            // supports seeking.
            long left = stream.Length - stream.Position;
            // The i == 1 term makes an empty stream still send one zero-length part. With 2.5 MiB
            // left, parts 1 and 2 take 1 MiB each and part 3 takes 0.5 MiB.
            for (int i = 1; left > 0 || i == 1; i++)
            {
                long size = left < partSize ? left : partSize;
                complete.PartETags.Add(client.UploadPart(new UploadPartRequest(OssConfig.BucketName, key, uploadId) { InputStream = stream, PartSize = size, PartNumber = i }).PartETag);
                left -= size;
            }
            client.CompleteMultipartUpload(complete);
        }
    }
}
