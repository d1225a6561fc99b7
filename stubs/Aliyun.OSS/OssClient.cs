// Stands in for the Aliyun OSS SDK (Aliyun.OSS.OssClient): only the calls that BelleRia.Tools.OSS.OssHelper
// makes. Objects are kept as files <root>/<bucket>/<key>, where root is the endpoint when that is a local
// absolute path, else <temp>/oss.
using System;
using System.Collections.Generic;
using System.IO;

namespace Aliyun.OSS
{
    public class OssClient
    {
        readonly string root;

        /// <summary>
        /// This stub ignores the access key and secret and sends nothing over the network, unlike
        /// the SDK, which signs requests to the OSS endpoint.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            root = !string.IsNullOrEmpty(endpoint) && Path.IsPathRooted(endpoint) ? endpoint : Path.Combine(Path.GetTempPath(), "oss");
        }

        string ObjectPath(string bucketName, string key)
        {
            string path = Path.Combine(root, bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public PutObjectResult PutObject(string bucketName, string key, Stream content)
        {
            using (FileStream fs = File.Create(ObjectPath(bucketName, key))) content.CopyTo(fs);
            return new PutObjectResult();
        }

        public InitiateMultipartUploadResult InitiateMultipartUpload(InitiateMultipartUploadRequest request)
        {
            InitiateMultipartUploadResult result = new InitiateMultipartUploadResult { UploadId = Guid.NewGuid().ToString("N") };
            Directory.CreateDirectory(Path.Combine(root, ".uploads", result.UploadId));
            return result;
        }

        public UploadPartResult UploadPart(UploadPartRequest request)
        {
            string part = Path.Combine(root, ".uploads", request.UploadId, request.PartNumber.ToString());
            byte[] buf = new byte[request.PartSize];
            int len = 0, n;
            while (len < buf.Length && (n = request.InputStream.Read(buf, len, buf.Length - len)) > 0) len += n;
            Array.Resize(ref buf, len);
            File.WriteAllBytes(part, buf);
            // The ETag here is the local part file's path, not the hash that the OSS service
            // returns. CompleteMultipartUpload reads each part back through this path.
            return new UploadPartResult { PartETag = new PartETag(request.PartNumber, part) };
        }

        public CompleteMultipartUploadResult CompleteMultipartUpload(CompleteMultipartUploadRequest request)
        {
            using (FileStream fs = File.Create(ObjectPath(request.BucketName, request.Key)))
                foreach (PartETag tag in request.PartETags)
                    using (FileStream part = File.OpenRead(tag.ETag)) part.CopyTo(fs);
            Directory.Delete(Path.Combine(root, ".uploads", request.UploadId), true);
            return new CompleteMultipartUploadResult();
        }
    }

    public class PutObjectResult { }
    public class CompleteMultipartUploadResult { }
    public class InitiateMultipartUploadResult { public string UploadId { get; set; } }
    public class UploadPartResult { public PartETag PartETag { get; set; } }

    public class PartETag
    {
        public PartETag(int partNumber, string eTag) { PartNumber = partNumber; ETag = eTag; }
        public int PartNumber { get; set; }
        public string ETag { get; set; }
    }

    public class InitiateMultipartUploadRequest
    {
        public InitiateMultipartUploadRequest(string bucketName, string key) { BucketName = bucketName; Key = key; }
        public string BucketName { get; set; }
        public string Key { get; set; }
    }

    public class UploadPartRequest
    {
        public UploadPartRequest(string bucketName, string key, string uploadId) { BucketName = bucketName; Key = key; UploadId = uploadId; }
        public string BucketName { get; set; }
        public string Key { get; set; }
        public string UploadId { get; set; }
        public Stream InputStream { get; set; }
        public long PartSize { get; set; }
        public int PartNumber { get; set; }
    }

    public class CompleteMultipartUploadRequest
    {
        public CompleteMultipartUploadRequest(string bucketName, string key, string uploadId) { BucketName = bucketName; Key = key; UploadId = uploadId; PartETags = new List<PartETag>(); }
        public string BucketName { get; set; }
        public string Key { get; set; }
        public string UploadId { get; set; }
        public List<PartETag> PartETags { get; private set; }
    }
}
