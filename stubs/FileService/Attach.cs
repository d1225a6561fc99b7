// Stands in for the SOAP attachment file service (Attach.asmx, namespace http://tempuri.org/) that
// BelleRia.WebService.Attach calls: UploadFileOA, DownloadFileOA, IsExistsFileOA, DeleteFileOA.
// Files are kept under appSettings "FileServiceRoot", else ~/App_Data/FileService; a file's key is FilePath + FileName.
// The site serves it as site/WebService/Attach.asmx (<%@ WebService Class="FileService.Attach, FileService" %>).
using System;
using System.Configuration;
using System.IO;
using System.Web.Services;

namespace FileService
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class Attach : WebService
    {
        string FullPath(string filePath, string fileName)
        {
            string root = ConfigurationManager.AppSettings["FileServiceRoot"];
            if (string.IsNullOrEmpty(root)) root = Server.MapPath("~/App_Data/FileService");
            return Path.Combine(root, ((filePath ?? "") + fileName).Replace('\\', '/').TrimStart('/'));
        }

        /// <summary>Appends a block to the file, creating it and its folders when absent.</summary>
        [WebMethod]
        public bool UploadFileOA(string FilePath, string FileName, byte[] buffer)
        {
            string path = FullPath(FilePath, FileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream fs = new FileStream(path, FileMode.Append)) fs.Write(buffer, 0, buffer.Length);
            return true;
        }

        /// <summary>Reads up to count bytes from offset; FileSize is the file's length.</summary>
        [WebMethod]
        public byte[] DownloadFileOA(string URL, long offset, int count, out long FileSize)
        {
            using (FileStream fs = File.OpenRead(FullPath("", URL)))
            {
                FileSize = fs.Length;
                fs.Seek(offset, SeekOrigin.Begin);
                byte[] buf = new byte[Math.Max(0, Math.Min(count, fs.Length - offset))];
                int n = 0;
                while (n < buf.Length) n += fs.Read(buf, n, buf.Length - n);
                return buf;
            }
        }

        /// <summary>The file's size, or -1 when it doesn't exist.</summary>
        [WebMethod]
        public long IsExistsFileOA(string FilePath, string FileName)
        {
            FileInfo fi = new FileInfo(FullPath(FilePath, FileName));
            return fi.Exists ? fi.Length : -1;
        }

        [WebMethod]
        public bool DeleteFileOA(string FilePath, string FileName)
        {
            string path = FullPath(FilePath, FileName);
            if (!File.Exists(path)) return false;
            File.Delete(path);
            return true;
        }
    }
}
