// Stands in for Tamir.SharpSsh (not served): only the members that BelleRia.Tools.SFTPHelper calls,
// handed on to SSH.NET. The host may carry a port as "host:port" (22 when none is given).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;

namespace Tamir.SharpSsh
{
    public abstract class SshTransferProtocolBase
    {
        protected readonly string Host;
        protected readonly string Username;
        readonly List<PrivateKeyFile> keys = new List<PrivateKeyFile>();
        protected SftpClient Client;

        protected SshTransferProtocolBase(string host, string user)
        {
            Host = host;
            Username = user;
        }

        public string Password { get; set; }

        public void AddIdentityFile(string privateKeyFile)
        {
            keys.Add(new PrivateKeyFile(privateKeyFile));
        }

        public bool Connected { get { return Client != null && Client.IsConnected; } }

        public void Connect()
        {
            List<AuthenticationMethod> auth = new List<AuthenticationMethod>();
            if (Password != null) auth.Add(new PasswordAuthenticationMethod(Username, Password));
            if (keys.Count > 0) auth.Add(new PrivateKeyAuthenticationMethod(Username, keys.ToArray()));
            string host = Host;
            int port = 22;
            int colon = host.LastIndexOf(':');
            if (colon > 0 && host.IndexOf(':') == colon)
            {
                port = int.Parse(host.Substring(colon + 1));
                host = host.Substring(0, colon);
            }
            Client = new SftpClient(new ConnectionInfo(host, port, Username, auth.ToArray()));
            Client.Connect();
        }

        public void Close()
        {
            if (Client != null) Client.Dispose();
            Client = null;
        }

        /// <summary>Uploads a local file; a remote directory gets the file under its own name.</summary>
        public void Put(string fromFilePath, string toFilePath)
        {
            if (Client.Exists(toFilePath) && Client.GetAttributes(toFilePath).IsDirectory)
                toFilePath = toFilePath.TrimEnd('/') + "/" + Path.GetFileName(fromFilePath);
            using (FileStream fs = File.OpenRead(fromFilePath))
                Client.UploadFile(fs, toFilePath, true);
        }

        /// <summary>Downloads a remote file; a local directory gets the file under its own name.</summary>
        public void Get(string fromFilePath, string toFilePath)
        {
            if (Directory.Exists(toFilePath))
                toFilePath = Path.Combine(toFilePath, fromFilePath.Substring(fromFilePath.LastIndexOf('/') + 1));
            using (FileStream fs = File.Create(toFilePath))
                Client.DownloadFile(fromFilePath, fs);
        }
    }

    public class Sftp : SshTransferProtocolBase
    {
        public Sftp(string sftpHost, string user) : base(sftpHost, user) { }

        /// <summary>The names of the entries in a remote directory.</summary>
        public ArrayList GetFileList(string path)
        {
            ArrayList list = new ArrayList();
            foreach (var f in Client.ListDirectory(path))
                if (f.Name != "." && f.Name != "..") list.Add(f.Name);
            return list;
        }
    }
}
