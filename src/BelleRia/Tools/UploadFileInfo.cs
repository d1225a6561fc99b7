namespace BelleRia.Tools
{
    /// <summary>
    /// 文件信息类
    /// </summary>
    public class UploadFileInfo
    {
        /// <summary>
        /// 文件全名
        /// </summary>
        public string FileName;
        /// <summary>
        /// 文件短名称
        /// </summary>
        public string ShortFileName;
        /// <summary>
        /// 文件夹保存名称
        /// </summary>
        public string SavePath;
        /// <summary>
        /// 服务器文件夹路径
        /// </summary>
        public string FilePath;
        
        /// <summary>
        /// 服务器文件名称
        /// </summary>
        public string FileNamePath;

        /// <summary>
        /// 服务器路径[可以进行Response输出]
        /// </summary>
        public string ServerPath;

        /// <summary>
        /// 服务器文件名称[可以进行Response输出]
        /// </summary>
        public string ServerFileName;
        /// <summary>
        /// 文件扩展名
        /// </summary>
        public string Suffix;
        /// <summary>
        /// 初始化
        /// </summary>
        public UploadFileInfo()
        {
        }
    }
}
