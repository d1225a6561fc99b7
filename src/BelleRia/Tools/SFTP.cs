/*
 * Wraps an SFTP session from the Tamir.SharpSsh library for uploading, downloading and listing
 * remote files. SshConnectionInfo carries the host, the user, and an optional password and
 * identity file. SFTPHelper builds one Sftp client from it and keeps it for the helper's lifetime.
 * Upload, Download and GetFileList connect on demand when not connected, so calling Connect first
 * is optional, and Close ends the session only if it is open.
 */
using System;
using System.Linq;
using Tamir.SharpSsh;
using System.Collections;


namespace BelleRia.Tools
{
   public  class SshConnectionInfo
    {
        private string _identityFile;
        public string IdentityFile
        {
            get { return _identityFile; }
            set { _identityFile = value; }
        }

        private string _pass;
        public string Pass
        {
            get { return _pass; }
            set { _pass = value; }
        }

        private string _host;
        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        private string _user;
        public string User
        {
            get { return _user; }
            set { _user = value; }
        }
    }

    public class SFTPHelper
    {
        SshTransferProtocolBase m_sshCp;

        /// <summary>
        /// Private, so every instance has to be built from connection info.
        /// </summary>
        private SFTPHelper()
        { }

        public SFTPHelper(SshConnectionInfo connectionInfo)
        {
            m_sshCp = new Sftp(connectionInfo.Host, connectionInfo.User);
            // The password and the identity file are each applied only when non-null, so password
            // login, key login, or both can be set up.
            if (connectionInfo.Pass != null)
            {
                m_sshCp.Password = connectionInfo.Pass;
            }

            if (connectionInfo.IdentityFile != null)
            {
                m_sshCp.AddIdentityFile(connectionInfo.IdentityFile);
            }
        }

        public bool Connected
        {
            get { return m_sshCp.Connected; }
        }

        public void Connect()
        {
            if (!m_sshCp.Connected)
            {
                m_sshCp.Connect();
            }
        }

        public void Close()
        {
            if (m_sshCp.Connected)
            {
                m_sshCp.Close();
            }
        }

        /// <summary>
        /// Returns true after the transfer completes; a failure is rethrown rather than turned into
        /// false.
        /// </summary>
        public bool Upload(string localPath, string remotePath)
        {
            try
            {
                if (!m_sshCp.Connected)
                {
                    m_sshCp.Connect();
                }

                m_sshCp.Put(localPath, remotePath);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Download from a unix-style path
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="localPath"></param>
        /// <returns></returns>
        public bool Download(string remotePath, string localPath)
        {
            try
            {
                if (!m_sshCp.Connected)
                {
                    m_sshCp.Connect();
                }

                // Same connect-on-demand pattern as Upload, copying the remote file to localPath.
                m_sshCp.Get(remotePath, localPath);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ArrayList GetFileList(string path)
        {
            try
            {
                if (!m_sshCp.Connected)
                {
                    m_sshCp.Connect();
                }
                // The cast holds because the only constructor that sets m_sshCp creates an Sftp.
                return ((Sftp)m_sshCp).GetFileList(path);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
