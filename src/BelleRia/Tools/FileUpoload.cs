/*
 * Stores files posted to an ASP.NET request, a supplied stream or a fetched recording, and the
 * Uoload overloads and UploadRecordFile write a record for each one through SystemFile().Add. Root
 * folders, the allowed-extension list and the storage switches (remote Attach web service, local
 * disk, OSS) come from system parameters that static properties read lazily and cache for the
 * whole process. ServerDir and IsPath live in HttpContext.Current.Items, so they belong to one
 * request and are shared by every instance used in it. A constructor picks ModuleSource and the
 * path mode. GetFile then turns each upload into an UploadFileInfo built from GetSavePath and
 * GetFilePath, and an upload method sends the bytes to the chosen store before writing the record.
 * The upload methods call ClearUserPath on their return paths and InitMoney after success.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Collections;
using System.Data;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.UI;
using BelleRia.Ado;
using BelleRia.Tools.OSS;
using BelleRia.Log;
using BelleRia.Base;

namespace BelleRia.Tools
{
    /// <summary>
    /// 文件上传类
    /// 
    /// 20090817  add 上传文件服务改为webservice
    /// 20090824  1、修讹文件可以上传到任意物理磁盘的目录;2、add上传文件为压缩加密存储
    /// 20100107  一般附件上传(支持课程附件上传）
    ///           课件附件上传
    /// </summary>
    public class FileUoload
    {
        /// <summary>
        /// Write-only: the value goes through PublicFunction.FormatFilePath and becomes this
        /// request's ServerDir. That also changes FilePath, ServerPath and GetFilePath for every
        /// instance used in the same request.
        /// </summary>
        public string SetSavePath
        {
            set
            {
                ServerDir = PublicFunction.FormatFilePath(value);
            }
        }

        public static long GetMaxFileID
        {
            get
            {
                // A new SystemFile is asked for the id on every read; nothing is cached here.
                SystemFile fileupload = new SystemFile();
                return fileupload.getFileId();
            }
        }
        public static string SavePath
        {
            get
            {
                // Root folder for ordinary uploads, read from parameter type 90100511 value 1 on
                // first use and kept in a static field for the process. An empty result means no
                // root is configured, which ServerPath, FilePath, GetFilePath and GetFile treat as
                // using the web application folder. ClearUserPath sets the cache back to null so
                // the next read queries again.
                if (_SavePath == null)
                {
                    _SavePath = FormatPath(new SystemParamValue().getParamValue("90100511", "1"));
                }
                return _SavePath;
            }
        }

        /// <summary>
        /// 知识库上传路径
        /// </summary>
        public static string GetKnowledgePath
        {
            get
            {
                // Cached process-wide like SavePath but from value 6; GetSavePath uses it only
                // when ModuleSource is Knowledge.
                if (_KnowledgePath == null)
                {
                    _KnowledgePath = FormatPath(new SystemParamValue().getParamValue("90100511", "6"));
                }
                return _KnowledgePath;
            }
        }

        /// <summary>
        /// 用户头像存放路径
        /// </summary>
        public static string GetUserPhotoPath
        {
            get
            {
                // Same lazy, process-wide caching from value 7; GetSavePath uses it only for
                // UserPhoto.
                if (_UserPhotoPath == null)
                {
                    _UserPhotoPath = FormatPath(new SystemParamValue().getParamValue("90100511", "7"));
                }
                return _UserPhotoPath;
            }
        }

        /// <summary>
        /// 合同上传路径
        /// </summary>
        public static string GetContractPath
        {
            get
            {
                // Same lazy caching from value 8; GetSavePath uses it only for Contract.
                if (_ContractPath == null)
                {
                    _ContractPath = FormatPath(new SystemParamValue().getParamValue("90100511", "8"));
                }
                return _ContractPath;
            }
        }

        public static string GetO2OPath
        {
            get
            {
                // Root from value 10, chosen by GetSavePath for O2O. GetFilePath has no O2O case,
                // so such files still take its default folder rule.
                if (_O2OPath == null)
                {
                    _O2OPath = FormatPath(new SystemParamValue().getParamValue("90100511", "10"));
                }
                return _O2OPath;
            }
        }

        public static bool ISOSS
        {
            get
            {
                // -1 marks not loaded yet. The parameter is converted with
                // PublicFuction.CNullToInt and cached, and only a stored 1 turns OSS on. The field
                // is private and never reset in this class, so a changed parameter is seen only by
                // a new process.
                if (_IsOSS<0) _IsOSS = PublicFuction.CNullToInt(new SystemParamValue().getParamValue("90100512", "1"));
                return _IsOSS == 1;
            }
        }

        public static string ServerPath
        {
            get
            {
                // With IsPath set the folder is SavePath + FilePath; otherwise an empty SavePath
                // falls back to the application's physical folder. Example: IsPath false and
                // SavePath empty give <application folder> + _DefaultServerDir + <yyyyMM>/.
                string path = (IsPath) ? (SavePath + FilePath) : (SavePath.Equals(string.Empty) ? HttpContext.Current.Request.PhysicalApplicationPath + FilePath : SavePath + FilePath);

                // Reading ServerPath has a side effect: the month folder is created when missing.
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string FilePath
        {
            get
            {
                // Relative month folder. With IsPath it is the formatted ServerDir plus yyyyMM/.
                // Without it, the result is _DefaultServerDir plus yyyyMM/ when SavePath is empty,
                // or only yyyyMM/ under a configured root. DateTime.Now is read on each call, so
                // two reads on either side of a month change give different folders.
                return IsPath ? string.Format("{0}{1}", PublicFunction.FormatFilePath(ServerDir), DateTime.Now.ToString("yyyyMM/")) : (SavePath.Equals(string.Empty) ? string.Format("{0}{1}", _DefaultServerDir, DateTime.Now.ToString("yyyyMM/")) : DateTime.Now.ToString("yyyyMM/"));
            }
        }

        private static string EXT_ALLOW
        {
            get
            {
                // Lower-cased allowed-extension list from parameter type 901013 value 1; the
                // string "-1" marks not loaded yet, and the loaded value is cached process-wide.
                if (_EXT_ALLOW.Equals("-1"))
                {
                    _EXT_ALLOW = new SystemParamValue().getParamValue("901013", "1").ToLower();
                }
                return _EXT_ALLOW;
            }
        }

        /// <summary>
        /// 文件上传基本路径（本次请求的，同时上传的请求互不影响）
        /// </summary>
        public static string ServerDir
        {
            // Kept in HttpContext.Current.Items, so concurrent requests never see each other's
            // value. When nothing was set in this request, it falls back to _DefaultServerDir. A
            // current HttpContext is required.
            get { return (HttpContext.Current.Items["FileUoload.ServerDir"] as string) ?? _DefaultServerDir; }
            set { HttpContext.Current.Items["FileUoload.ServerDir"] = value; }
        }
        /// <summary>
        /// 默认WEB上传路径
        /// </summary>
        public static string _DefaultServerDir = "upload/file/";

        /// <summary>
        /// True only for instances built with the path constructor. ClearUserPath acts only in that
        /// case, and the upload methods also use it to keep a local copy when the web service is
        /// on.
        /// </summary>
        bool IsUserPath = false;
        /// <summary>
        /// 系统返回的错误信息
        /// </summary>
        public string Error=string.Empty;

        /// <summary>
        /// 附件上传目录来源
        /// </summary>
        public FILEMODULESOURCE ModuleSource = FILEMODULESOURCE.Default;

        /// <summary>
        /// Set by the default constructor from the Encrypt request value.
        /// </summary>
        public bool EncryptFlag = true;//2014-9-19，上传WEB服务器加密文件

        /// <summary>
        /// 是否用指定的路径（本次请求的）
        /// </summary>
        private static bool IsPath
        {
            // A missing entry reads as false. When true, ServerDir (from the Path request value or
            // the path constructor) chooses the folder instead of the configured defaults.
            get { return HttpContext.Current.Items["FileUoload.IsPath"] != null && (bool)HttpContext.Current.Items["FileUoload.IsPath"]; }
            set { HttpContext.Current.Items["FileUoload.IsPath"] = value; }
        }

        /// <summary>
        /// Process-wide caches for the configuration reads above; null, -1 or "-1" means not loaded
        /// yet.
        /// </summary>
        private static string _SavePath = null;
        public static string _KnowledgePath = null;
        public static string _UserPhotoPath = null;
        public static string _ContractPath = null;
        public static string _O2OPath = null;
        private static int _IsOSS = -1;
        private static string _EXT_ALLOW = "-1";

        /// <summary>
        /// CheckFileExt looks for each extension inside this lower-cased text; empty means any
        /// extension passes that check.
        /// </summary>
        public string AllowExt = string.Empty;

        private bool _IsCourse = false;

        /// <summary>
        /// 附件上传模块来源
        /// </summary>
        public enum FILEMODULESOURCE : int
        {
            /// <summary>
            /// ModuleSource selects the root in GetSavePath, the relative folder in GetFilePath and
            /// whether IsUploadOSS sends a file to OSS. The numeric values are explicit and not
            /// contiguous.
            /// </summary>
            NoOSS = -1,
            Default = 0,
            Mail = 2,
            Knowledge = 3,
            UserPhoto = 4,
            Contract = 5,
            Document = 6,
            News = 7,
            Public = 9,
            O2O = 10,
            Course = 11,
        }

        public FileUoload()
        {
            // IsPath is reset first because it lives in the request items and may still hold a
            // value left by another instance in the same request.
            IsUserPath = false;
            IsPath = false;
            IsCourse = false;
            //加密
            HttpRequest req = HttpContext.Current.Request;
            // Encryption stays on when Encrypt is missing or holds anything else; only a value
            // that converts to 0 turns it off.
            EncryptFlag = ((req["Encrypt"]!=null && PublicFuction.CNullToInt(req["Encrypt"])==0)?0:1)==1;
            // IsCourse is on only when the request value converts to 1.
            IsCourse = ((req["IsCourse"] != null && PublicFuction.CNullToInt(req["IsCourse"]) == 1) ? 1 : 0) == 1;

            // Path is lower-cased and trimmed before matching, so the request value's letter case
            // does not affect the tests below.
            string tPath = req["Path"] != null ? req["Path"].ToString().ToLower().Trim() : string.Empty;
            if (!string.IsNullOrEmpty(tPath))
            {
                // The tests run in this order and the first match wins; for example
                // "upload/user/mail/" becomes Mail, not UserPhoto. The course and contract tests
                // need the folder at an index above 0, so a path that starts with "/course/" does
                // not match. The remaining tests accept a match anywhere, including inside longer
                // words.
                if (tPath.IndexOf("/course/") > 0)
                {
                    // Course uploads switch IsCourse on and use the request path as the folder
                    // through IsPath.
                    ModuleSource = FILEMODULESOURCE.Course;
                    IsCourse = true;
                    IsPath = true;
                }
                else if (tPath.IndexOf("/contract/") > 0)
                {
                    ModuleSource = FILEMODULESOURCE.Contract;
                }
                else if (tPath.IndexOf("mail") >= 0)
                {
                    ModuleSource = FILEMODULESOURCE.Mail;
                }
                else if (tPath.IndexOf("document") >= 0)
                {
                    ModuleSource = FILEMODULESOURCE.Document;
                }
                else if (tPath.IndexOf("public") >= 0)
                {
                    ModuleSource = FILEMODULESOURCE.News;
                }
                else if (tPath.IndexOf("user") >= 0)
                {
                    ModuleSource = FILEMODULESOURCE.UserPhoto;
                }
                else if (tPath.IndexOf("logo") >= 0)
                {
                    // Logo paths keep the request path as the folder and use Public. IsUploadOSS
                    // excludes Public, so Uoload never sends these files to OSS.
                    ModuleSource = FILEMODULESOURCE.Public;
                    IsPath = true;
                }
                else if (tPath.IndexOf("knowledge") >= 0) { }
                else if (tPath.ToLower().IndexOf("loginbackground") >= 0) { }
                else
                {
                    // Any other path is used as given, through IsPath and ServerDir.
                    IsPath = true;
                }
                // This runs for every non-empty Path, so ServerDir is set even in the cases that
                // don't use it.
                SetSavePath = tPath;
            }
        }

        /// <summary>
        /// 文件上传(课程上传).
        /// IsSaveWebService  on:上传web服务器;off:存本地目录
        /// IsCourse  boolen
        /// IsCourseSaveWebService on:上传web服务器;off:存本地目录
        /// </summary>
        public bool IsCourse
        {
            get
            {
                return _IsCourse;
            }
            set
            {
                _IsCourse = value;
            }
        }

        /// <summary>
        /// 文件上传.
        /// IsIsUserPath  on:该路径没有配置文件上传;默认情况下文件上传不保存到本地服务器
        /// IsUserPath    on:用用户指定路径,注册表此用户指定值无效
        /// </summary>
        public FileUoload(string Path)
        {
            // A trailing backslash is added when missing, e.g. "D:\files" becomes "D:\files\";
            // null or empty stays as is.
            Path = (Path != null && Path != "") ? ((Path.Substring(Path.Length - 1, 1).Equals(@"\") ? Path : Path + @"\")) : Path;

            // An empty path keeps this request's current ServerDir, formatted again, instead of
            // setting a new one.
            SetSavePath = !(string.IsNullOrEmpty(Path)) ? PublicFunction.FormatFilePath(Path) : ServerDir;

            // Both flags are set here, so FilePath and GetFilePath use ServerDir. ClearUserPath
            // clears IsPath and the cached SavePath once an upload method finishes.
            IsUserPath = true;

            IsPath = true;
        }

        /// <summary>
        /// 文件下载
        /// </summary>
        /// <param name="URL">带路径的服务器文件路径</param>
        /// <param name="offset">开始字节位置</param>
        /// <param name="count">下载字节数</param>
        /// <param name="FileSize">返回文件大小</param>
        /// <returns>Byte[]</returns>
        public byte[] FileDownload(string URL, long offset, int count, out long FileSize)
        {
            // The remote Attach service returns up to count bytes starting at offset, and the
            // total size through FileSize. Its endpoint depends on IsCourse at the first use of
            // Attach.
            return Attach.DownloadFileOA(URL, offset, count, out FileSize);
        }

        /// <summary>
        /// 去掉用户指定URL
        /// </summary>
        void ClearUserPath()
        {
            // Only for instances built with a path. It forgets the cached SavePath so the next
            // read queries the parameter again, and it clears this request's IsPath so later
            // instances fall back to the configured folders. ServerDir is left as set.
            if (IsUserPath)
            {
                _SavePath = null;
                IsPath = false;
            }
        }

        /// <summary>
        /// 检测类型是否允许上传,默认全都允许上传
        /// 上传类型配置:system_paramvalue[PARAMTYPEID=''1,2;PARAMVALUE=''1'] --逗号分隔
        /// </summary>
        /// <param name="Ext">后缀</param>
        /// <returns>bool</returns>
        public static bool CheckAllowExt(string Ext)
        {
            // Blank extensions are refused. Otherwise the extension is lower-cased, every dot is
            // removed, and it must occur somewhere in the lower-cased EXT_ALLOW text.
            if (string.IsNullOrEmpty(Ext.Trim())) return false;
            return ((EXT_ALLOW.IndexOf(Ext.ToLower().Replace(".", string.Empty)) >= 0) ? true : false);
        }

        /// <summary>
        /// 检测上传is否合法
        /// </summary>
        /// <param name="hf"></param>
        /// <returns></returns>
        public bool CheckFileExt(HttpFileCollection hf)
        {
            bool bFlage = true;
            // An empty AllowExt allows everything. Otherwise every posted file needs an extension
            // found in AllowExt. One file without an extension, or with an unlisted one, rejects
            // the whole batch, and Uoload then returns -20 before storing anything.
            if (AllowExt.Equals(string.Empty)) return true;
            for (int i = 0; i < hf.Count; i++)
            {
                string ext = System.IO.Path.GetExtension(hf[i].FileName).ToLower().Replace(".", string.Empty);
                if (string.IsNullOrEmpty(ext) || AllowExt.ToLower().IndexOf(ext) < 0)
                {
                    return false;
                }
            }
            return bFlage;
        }

        /// <summary>
        /// 是否存储到FileService
        /// </summary>
        public static bool IsSaveWebService
        {
            get
            {
                // Parameter type 90100511 value 3 is read lazily, and only "1" means store on the
                // remote file service. Emptiness is the not-loaded marker, so an empty stored
                // value is looked up again on the next read.
                if (string.IsNullOrEmpty(_IsSaveWebService))
                {
                    _IsSaveWebService = new SystemParamValue().getParamValue("90100511", "3");
                }
                return _IsSaveWebService.Equals("1") ;
            }
        }

        private static string _IsSaveWebService = null; 

        /// <summary>
        /// 上传到FileService后是否还存到本地服务器
        /// </summary>
        public static bool IsSaveFile
        {
            get
            {
                if (string.IsNullOrEmpty(_IsSaveFile))
                {
                    // Whether a local disk copy is also kept when the web service is used. It
                    // reads value 5, with the same lazy caching and "1" test as IsSaveWebService.
                    _IsSaveFile = new SystemParamValue().getParamValue("90100511", "5");
                }
                return _IsSaveFile.Equals("1");
            }
        }

        private static string _IsSaveFile = null;

        /// <summary>
        /// 根据配置文件,判断课程文件是否上传到FileService
        /// </summary>
        public bool IsCourseSaveWebService
        {
            get
            {
                // Queried on every read and never cached. A value of "1" for parameter type
                // 10403008 value 1 sends course files to the web service; otherwise Uoload(long)
                // saves them straight to disk.
                return new SystemParamValue().getParamValue("10403008", "1").Equals("1");
            }

        }

        /// <summary>
        /// 获取保存路径(本地物理磁盘目录)
        /// </summary>
        public string GetSavePath
        {
            get
            {
                // Starts from the general SavePath and swaps in the module root for Knowledge,
                // UserPhoto, Contract and O2O; every other source keeps SavePath. An empty result
                // makes GetFile fall back to the application folder.
                string tempPath = SavePath;
                //附件上传目录来源 
                switch (ModuleSource)
                {
                    case FILEMODULESOURCE.Knowledge:
                        tempPath = GetKnowledgePath;
                        break;
                    case FILEMODULESOURCE.UserPhoto:
                        tempPath = GetUserPhotoPath;
                        break;
                    case FILEMODULESOURCE.Contract:
                        tempPath = GetContractPath;
                        break;
                    case FILEMODULESOURCE.O2O:
                        tempPath = GetO2OPath;
                        break;
                    default:
                        break;
                }
                return tempPath;
            }
        }

        /// <summary>
        /// 获取文件存储路径
        /// </summary>
        public string GetFilePath
        {
            get
            {
                string tFilePath = string.Empty;
                //获取单项配置上传路径
                switch (ModuleSource)
                {
                    case FILEMODULESOURCE.Knowledge:
                        // The "upload/" prefix is added only when there is no module root and OSS
                        // is off. Example: Mail with an empty root and OSS off gives
                        // "upload/Mail/<yyyyMM>/"; with OSS on it gives "Mail/<yyyyMM>/", which
                        // becomes the OSS key folder.
                        tFilePath = ((!string.IsNullOrEmpty(GetSavePath) || ISOSS) ? string.Empty : "upload/") + "Knowledge/" + DateTime.Now.ToString("yyyyMM/");
                        break;
                    case FILEMODULESOURCE.UserPhoto:
                        tFilePath = ((!string.IsNullOrEmpty(GetSavePath) || ISOSS) ? string.Empty : "upload/") + "User/" + DateTime.Now.ToString("yyyyMM/");
                        break;
                    case FILEMODULESOURCE.Contract:
                        tFilePath = ((!string.IsNullOrEmpty(GetSavePath) || ISOSS) ? string.Empty : "upload/") + "Contract/" + DateTime.Now.ToString("yyyyMM/");
                        break;
                    case FILEMODULESOURCE.Document:
                        tFilePath = ((!string.IsNullOrEmpty(GetSavePath) || ISOSS) ? string.Empty : "upload/") + "Document/" + DateTime.Now.ToString("yyyyMM/");
                        break;
                    case FILEMODULESOURCE.News:
                        // News ignores GetSavePath. It gives an OSS key under News/ when OSS is
                        // on, and otherwise the request's ServerDir folder.
                        tFilePath = ISOSS ? "News/" + DateTime.Now.ToString("yyyyMM/") : string.Format("{0}{1}", PublicFunction.FormatFilePath(ServerDir), DateTime.Now.ToString("yyyyMM/"));
                        break;
                    case FILEMODULESOURCE.Mail:
                        tFilePath = ((!string.IsNullOrEmpty(GetSavePath) || ISOSS) ? string.Empty : "upload/") + "Mail/" + DateTime.Now.ToString("yyyyMM/");
                        break;
                    default:
                        // Covers Default and every source without a case (Course, Public, O2O,
                        // NoOSS). With IsPath it uses ServerDir; otherwise it uses
                        // _DefaultServerDir when there is no root, or "File/" under a configured
                        // root.
                        tFilePath = IsPath ? string.Format("{0}{1}", PublicFunction.FormatFilePath(ServerDir), DateTime.Now.ToString("yyyyMM/")) : string.Format("{0}{1}", (string.IsNullOrEmpty(GetSavePath) ? _DefaultServerDir : "File/"), DateTime.Now.ToString("yyyyMM/"));
                        break;
                }

                return tFilePath;
            }
        }

        /// <summary>
        /// 获取文件的全拼或后缀
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ShortFileName"></param>
        /// <param name="Suffix"></param>
        public void GetSuffix(string FileName, ref string ShortFileName, ref string Suffix)
        {
            // Suffix keeps the dot, e.g. "a.b.pdf" gives "a.b" and ".pdf"; a name without a dot
            // gives an empty Suffix.
            ShortFileName = Path.GetFileNameWithoutExtension(FileName);
            Suffix = Path.GetExtension(FileName);
        }

        public string GetFileName(string FileName)
        {
            // Returns the text after the last dot, e.g. "a.tar.gz" gives "gz". With no dot the
            // whole input comes back, and a null FileName throws.
            string [] vals = FileName.Split('.');
            return vals[vals.Length - 1];
        }

        //ms指定的类型是否需要上传OSS
        public bool IsUploadOSS
        {
            get
            {
                // False whenever OSS is off. With OSS on, seven sources go to OSS, while Course,
                // Public, O2O and NoOSS stay with local or web-service storage.
                if (!ISOSS) return false;

                if (ModuleSource.Equals(FILEMODULESOURCE.Mail) || ModuleSource.Equals(FILEMODULESOURCE.UserPhoto) ||
                    ModuleSource.Equals(FILEMODULESOURCE.Knowledge) || ModuleSource.Equals(FILEMODULESOURCE.Contract) ||
                    ModuleSource.Equals(FILEMODULESOURCE.News) || ModuleSource.Equals(FILEMODULESOURCE.Document) ||
                    ModuleSource.Equals(FILEMODULESOURCE.Default))
                {
                    return true;
                }
                
                return false;

            }
        }

        public UploadFileInfo GetFile(HttpPostedFile myFile, int idx)
        {
            UploadFileInfo info = new UploadFileInfo();
            // Path.GetFileName drops any folder part a client may include in the posted FileName.
            info.ShortFileName = Path.GetFileName(myFile.FileName);
            string ShortFileName = string.Empty;
            GetSuffix(info.ShortFileName, ref ShortFileName, ref info.Suffix);
            // The stored name is the base name plus a 14-digit timestamp and the index, so two
            // same-named files in one request get different names. For example, "report.pdf" at
            // index 1 becomes "report" + timestamp + "1" + ".pdf".
            info.FileName = string.Format("{0}{1}{2}{3}", ShortFileName, DateTime.Now.ToString("yyyyMMddHHmmss"), idx.ToString(), info.Suffix);
            info.SavePath = GetSavePath;
            info.FilePath = GetFilePath;
            // FileNamePath is the relative value recorded as URL and used as the OSS key;
            // ServerFileName is the absolute disk path used for local saves.
            info.FileNamePath = string.Format("{0}{1}", PublicFunction.FormatFilePath(info.FilePath), info.FileName);
            // With no configured root, files go under the web application's physical folder.
            info.ServerPath = (string.IsNullOrEmpty(info.SavePath)) ? HttpContext.Current.Request.PhysicalApplicationPath : info.SavePath;
            info.ServerFileName = string.Format("{0}{1}", info.ServerPath, info.FileNamePath);

            // Folders are created only when the file will not go to OSS; OSS keys need no
            // directory, so the disk is left untouched in that case.
            if (!IsUploadOSS)
            {
                //check path if or not
                if (!Directory.Exists(info.ServerPath + info.FilePath)) Directory.CreateDirectory(info.ServerPath + info.FilePath);
            }

            return info;
        }

        public UploadFileInfo GetFile(string FileName, int idx)
        {
            // Uses the same naming as the posted-file overload but starts from a plain name and
            // creates no folder. Uoload(fileID, FileName, Stream) passes index 0, and UploadFile
            // creates the folder when it writes locally.
            UploadFileInfo info = new UploadFileInfo();
            info.ShortFileName = Path.GetFileName(FileName);
            string ShortFileName = string.Empty;
            GetSuffix(info.ShortFileName, ref ShortFileName, ref info.Suffix);
            info.FileName = string.Format("{0}{1}{2}{3}", ShortFileName, DateTime.Now.ToString("yyyyMMddHHmmss"), idx.ToString(), info.Suffix);
            info.SavePath = GetSavePath;
            info.FilePath = GetFilePath;
            info.FileNamePath = string.Format("{0}{1}", PublicFunction.FormatFilePath(info.FilePath), info.FileName);
            info.ServerPath = (string.IsNullOrEmpty(info.SavePath)) ? HttpContext.Current.Request.PhysicalApplicationPath : info.SavePath;
            info.ServerFileName = string.Format("{0}{1}", info.ServerPath, info.FileNamePath);

            return info;
        }

        /// <summary>
        /// format
        /// </summary>
        /// <param name="path"></param>
        public static string FormatPath(string path)
        {
            // A trailing "/" is added only when the formatted path is longer than one character
            // and ends in neither slash nor backslash, e.g. a formatted "D:/data" becomes
            // "D:/data/". An empty value stays empty, which keeps the "no root configured" meaning
            // the callers rely on.
            path = PublicFunction.FormatFileURL(path);
            if (path.Length > 1)
            {
                string temp = path.Substring(path.Length - 1, 1);
                if (!temp.Equals(@"\") && !temp.Equals("/"))
                    path += @"/";
            }
            return path;
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="fileID"></param>
        /// <param name="ms"></param>
        /// <returns></returns>
        public long Upload(long fileID,FILEMODULESOURCE ms)
        {
            // ModuleSource must be set before Uoload runs, because GetSavePath, GetFilePath and
            // IsUploadOSS read it there.
            this.ModuleSource = ms;
            return Uoload(fileID);
        }

        public long Upload(long FileID)
        {
            return Uoload(FileID);
        }

        /// <summary>
        /// 文件上传
        /// </summary>
        /// <returns></returns>
        public long Uoload(long fileID)
        {
            // Return codes: -9 when the request has no files, -20 when CheckFileExt fails, -10
            // when storing or recording a file throws, and fileID on success. A size-limit failure
            // throws instead of returning.
            if (HttpContext.Current.Request.Files.Count < 1)
            {
                Error = "系统没有获得上传的文件。";
                new ServiceLogger().LogMessage(Error);
                PublicFuction.PopMsg(Error);
                ClearUserPath();
                return -9;
            }

            //check size
            if (new SystemFile().CheckFileSize(HttpContext.Current.Request.Files))
            {
                // CheckFileSize returning true is the failure case. The message shows
                // SystemFile.GetMaxRequestLength divided by 1024, and the exception stops before
                // any file is stored.
                Error = "上传失败！\\n可能上传的文件超过系统的大小限制，文件最大上传大小" + (SystemFile.GetMaxRequestLength / 1024).ToString() + "M。";
                new ServiceLogger().LogMessage(Error);
                PublicFuction.PopMsg(Error);
                ClearUserPath();
                throw new Exception(Error);
            }
            //类型
            if (!CheckFileExt(HttpContext.Current.Request.Files))
            {
                Error = "上传失败！\\n上付的文件类型必须为" + this.AllowExt + "。";
                new ServiceLogger().LogMessage(Error);
                PublicFuction.PopMsg(Error);
                ClearUserPath();
                return -20;
            }

            int fileNum = 0;
            HttpFileCollection filels = HttpContext.Current.Request.Files;
            // Files are handled in request order, and each one is stored and recorded before the
            // next. If one fails, earlier files keep their stored copies and records while the
            // method returns -10.
            for (int i = 0; i < filels.Count; i++)
            {
                HttpPostedFile myFile = filels[i];
                // The length is taken before storing and becomes the FileSize in the record.
                int fileLen = myFile.ContentLength;
                //0.检测是否有内容
                if (myFile.FileName.Length > 0)
                {
                    // Inputs with an empty FileName, such as a blank file field, are skipped
                    // without a record.
                    try
                    {
                        //1、获取文件后缀
                        UploadFileInfo info = GetFile(myFile, i);
                        string ShortFileName = Path.GetFileName(myFile.FileName);
                        bool bFlag = false;

                        #region 课程上传到服务器
                        // Course files bypass the general switches: they go to the web service
                        // when IsCourseSaveWebService is on, and to disk otherwise. bFlag then
                        // keeps the general branch below from storing them a second time.
                        if (IsCourse)
                        {
                            //课程文件上传到FileServer上才开启
                            if (IsCourseSaveWebService)
                            {
                                //2014-4-30 修改
                                UploadFile(info, myFile);
                                bFlag = true;
                            }
                            else
                            {
                                SaveAsFile(myFile, info.ServerFileName);
                                bFlag = true;
                            }
                        }
                        #endregion

                        // A new table is made for each file, so Hashtable.Add never meets a key
                        // left over from the previous file.
                        Hashtable hs = new Hashtable();
                        if (!bFlag)
                        {
                            //2009-10-17 上传服务器web服务器路径设置
                            if (IsSaveWebService)
                            {
                                // With the web service on, the file always goes there. A local
                                // copy follows when IsSaveFile is on or the instance works with an
                                // explicit path (IsUserPath or IsPath).
                                UploadFile(info, myFile);

                                //本地磁盘开关打开
                                if (IsSaveFile || IsUserPath || IsPath)
                                {
                                    SaveAsFile(myFile, info.ServerFileName);

                                    if (fileLen < 8388608) EncryptFile(info.ServerFileName); //2014-02-24
                                }
                            }
                            else
                            {
                                // Without the web service, the file is saved locally unless
                                // IsUploadOSS is true. In that case the stream goes to OSS under
                                // FileNamePath, and the record is marked with OSS, bucket and
                                // endpoint.
                                if (!IsUploadOSS)
                                {
                                    SaveAsFile(myFile, info.ServerFileName);
                                    if (fileLen < 8388608) EncryptFile(info.ServerFileName); //2014-02-24
                                }
                                else
                                {
                                    // The key is appended to Error before the transfer, so the
                                    // catch below reports which key was being written.
                                    Error += string.Format("key:{0};", info.FileNamePath);
                                    try
                                    {
                                        OssHelper.UploadPart(info.FileNamePath, myFile.InputStream);
                                    }
                                    catch (Exception exs)
                                    {
                                        // The wrapped message carries the key, and the outer catch
                                        // turns the failure into a -10 return.
                                        throw new Exception(string.Format("OSS上传失败,{0},{1},{2}", info.FileNamePath, exs.Message, exs.InnerException));                                        
                                    }
                                    hs.Add("OSS", 1);
                                    hs.Add("BucketName", OssHelper.OssConfig.BucketName);
                                    hs.Add("Endpoint", OssHelper.OssConfig.Endpoint);
                                }
                            }
                        }

                        // Common record fields, persisted by SystemFile().Add. URL is the relative
                        // FileNamePath, not the disk path, and SavePath holds the root, which is
                        // empty when the application folder was used.
                        hs.Add("CreateUserID", SystemUsers.UserID);
                        hs.Add("FileID", fileID.ToString());
                        hs.Add("FileName", info.ShortFileName);
                        hs.Add("SavePath", info.SavePath);
                        hs.Add("URL", info.FileNamePath);
                        hs.Add("DateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        hs.Add("FileSize", fileLen.ToString());
                        new SystemFile().Add(hs);
                        hs.Clear();

                        fileNum++;
                    }
                    catch (Exception ex)
                    {
                        // Error is appended to, so it may already hold a key: entry. Newlines in
                        // the message become the two characters \n.
                        Error += ex.Message.Replace("\n", @"\n").Replace(@"\r", ""); //出错则跳过 
                        if (ISOSS) Error += string.Format("{0},{1},{2}", OssHelper.OssConfig.AccessId, OssHelper.OssConfig.Endpoint, OssHelper.OssConfig.BucketName);
                        // With OSS on, the failure goes to the database log only; without OSS the
                        // user also gets a PopMsg.
                        if (ISOSS) new DBLogger().LogException(string.Format("附件上传失败,{0}", Error), ex);
                        else
                        {
                            new DBLogger().LogException("附件上传失败", ex);
                            PublicFuction.PopMsg(Error);
                        }
                        // Every failure is written to the operation log, and the path state is
                        // reset before -10 is returned.
                        new SystemOperationLog().add(Error);
                        ClearUserPath();
                        return -10;
                    }
                }
                myFile = null;//考虑内存释放
            }
            // After all files are stored, InitMoney forces collections from GC.MaxGeneration down
            // to 1.
            InitMoney();
            ClearUserPath();
            return fileID;
        }

        /// <summary>
        /// 输入流
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public long Uoload(long fileID,string FileName,Stream ms)
        {
            // Stores one stream under FileName: to OSS when IsUploadOSS is true, otherwise to
            // local disk through UploadFile(FileName, info, ms). The web-service switches and
            // IsCourse are not consulted, and OSS errors are thrown rather than turned into a
            // return code.
            Hashtable hs = new Hashtable();
            // ms.Length needs a stream that reports its length; the value becomes the recorded
            // FileSize.
            long fileLen = ms.Length;
            UploadFileInfo info = GetFile(FileName, 0);

            if (IsUploadOSS)
            {
                Error += string.Format("key:{0};", info.FileNamePath);
                try
                {
                    OssHelper.UploadPart(info.FileNamePath, ms);
                }
                catch (Exception exs)
                {
                    throw new Exception(string.Format("OSS上传失败,{0},{1},{2}", info.FileNamePath, exs.Message, exs.InnerException));
                }
                hs.Add("OSS", 1);
                hs.Add("BucketName", OssHelper.OssConfig.BucketName);
                hs.Add("Endpoint", OssHelper.OssConfig.Endpoint);
                hs.Add("URL", info.FileNamePath);
            }
            else
            {
                // The local URL is FilePath + FileName joined directly, without the
                // PublicFunction.FormatFilePath step that FileNamePath goes through.
                string filename = info.FilePath + info.FileName;
                UploadFile(FileName, info, ms);
                hs.Add("URL", filename);
                if (fileLen < 8388608) EncryptFile(info.ServerFileName); //2014-02-24
            }

            // This overload records no CreateUserID.
            hs.Add("FileID", fileID.ToString());
            hs.Add("FileName", info.ShortFileName);
            hs.Add("SavePath", info.SavePath);
            hs.Add("DateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            hs.Add("FileSize", fileLen.ToString());

            new SystemFile().Add(hs);

            InitMoney();
            ClearUserPath();
            return fileID;
        }

        /// <summary>
        /// 短信平台附件处理
        /// </summary>
        /// <returns></returns>
        public long Uoload(long fileID,int orderNo)
        {
            // Uses the same checks, return codes and storage flow as Uoload(long), with two
            // differences. The record carries OrderNo and no CreateUserID. A course file with
            // IsCourseSaveWebService off is not saved in the course branch; it falls through to
            // the general storage switches below.
            if (HttpContext.Current.Request.Files.Count < 1)
            {
                Error = "系统没有获得上传的文件。";
                new ServiceLogger().LogMessage(Error);
                PublicFuction.PopMsg(Error);
                ClearUserPath();
                return -9;
            }

            //check size
            if (new SystemFile().CheckFileSize(HttpContext.Current.Request.Files))
            {
                Error = "上传失败！\\n可能上传的文件超过系统的大小限制，文件最大上传大小" + (SystemFile.GetMaxRequestLength / 1024).ToString() + "M。";
                new ServiceLogger().LogMessage(Error);
                PublicFuction.PopMsg(Error);
                ClearUserPath();
                throw new Exception(Error);
            }
            //类型
            if (!CheckFileExt(HttpContext.Current.Request.Files))
            {
                Error = "上传失败！\\n上付的文件类型必须为" + this.AllowExt + "。";
                new ServiceLogger().LogMessage(Error);
                PublicFuction.PopMsg(Error);
                ClearUserPath();
                return -20;
            }

            int fileNum = 0;
            HttpFileCollection filels = HttpContext.Current.Request.Files;
            for (int i = 0; i < filels.Count; i++)
            {
                HttpPostedFile myFile = filels[i];
                int fileLen = myFile.ContentLength;
                //0.检测是否有内容
                if (myFile.FileName.Length > 0)
                {
                    try
                    {
                        //1、获取文件后缀
                        UploadFileInfo info = GetFile(myFile, i);
                        string ShortFileName = Path.GetFileName(myFile.FileName);
                        bool bFlag = false;

                        #region 课程上传到服务器
                        if (IsCourse)
                        {
                            //课程文件上传到FileServer上才开启
                            if (IsCourseSaveWebService)
                            {
                                //2014-4-30 修改
                                UploadFile(info, myFile);
                                // Only the web-service case sets bFlag here, so every other course
                                // file continues into the general branch.
                                bFlag = true;
                            }
                        }
                        #endregion

                        Hashtable hs = new Hashtable();
                        if (!bFlag)
                        {
                            //2009-10-17 上传服务器web服务器路径设置
                            if (IsSaveWebService)
                            {
                                UploadFile(info, myFile);

                                //本地磁盘开关打开
                                if (IsSaveFile || IsUserPath || IsPath)
                                {
                                    SaveAsFile(myFile, info.ServerFileName);

                                    if (fileLen < 8388608) EncryptFile(info.ServerFileName); //2014-02-24
                                }
                            }
                            else
                            {
                                if (!IsUploadOSS)
                                {
                                    SaveAsFile(myFile, info.ServerFileName);
                                    if (fileLen < 8388608) EncryptFile(info.ServerFileName); //2014-02-24
                                }
                                else
                                {
                                    Error += string.Format("key:{0};", info.FileNamePath);
                                    try
                                    {
                                        OssHelper.UploadPart(info.FileNamePath, myFile.InputStream);
                                    }
                                    catch (Exception exs)
                                    {
                                        throw new Exception(string.Format("OSS上传失败,{0},{1},{2}", info.FileNamePath, exs.Message, exs.InnerException));                                        
                                    }
                                    hs.Add("OSS", 1);
                                    hs.Add("BucketName", OssHelper.OssConfig.BucketName);
                                    hs.Add("Endpoint", OssHelper.OssConfig.Endpoint);
                                }
                            }
                        }

                        hs.Add("FileID", fileID.ToString());
                        // OrderNo is stored as text alongside the common fields.
                        hs.Add("OrderNo", orderNo.ToString());
                        hs.Add("FileName", info.ShortFileName);
                        hs.Add("SavePath", info.SavePath);
                        hs.Add("URL", info.FileNamePath);
                        hs.Add("DateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        hs.Add("FileSize", fileLen.ToString());
                        new SystemFile().Add(hs);
                        hs.Clear();

                        fileNum++;
                    }
                    catch (Exception ex)
                    {
                        // Failure handling matches Uoload(long): log, reset the path state, return
                        // -10.
                        Error += ex.Message.Replace("\n", @"\n").Replace(@"\r", ""); //出错则跳过 
                        if (ISOSS) Error += string.Format("{0},{1},{2}", OssHelper.OssConfig.AccessId, OssHelper.OssConfig.Endpoint, OssHelper.OssConfig.BucketName);
                        if (ISOSS) new DBLogger().LogException(string.Format("附件上传失败,{0}", Error), ex);
                        else
                        {
                            new DBLogger().LogException("附件上传失败", ex);
                            PublicFuction.PopMsg(Error);
                        }
                        new SystemOperationLog().add(Error);
                        ClearUserPath();
                        return -10;
                    }
                }
                myFile = null;//考虑内存释放
            }
            InitMoney();
            ClearUserPath();
            return fileID;
        }

        /// <summary>
        /// fileService object
        /// </summary>
        public BelleRia.WebService.Attach Attach
        {
            get
            {
                // Created on first use and kept for the life of this instance, so IsCourse at that
                // moment fixes the endpoint. Course uploads read parameter type 10403008 value 2;
                // all others read 90100511 value 4. An empty setting leaves the client's own
                // default Url.
                if (_Attach == null)
                {
                    _Attach = new BelleRia.WebService.Attach();
                    string fileWS = String.Empty;
                    //上传服务器(设置课程上传服务器)
                    if (IsCourse)
                    {
                        fileWS = new SystemParamValue().getParamValue("10403008", "2");
                    }
                    else
                    {
                        fileWS = new SystemParamValue().getParamValue("90100511", "4");
                    }
                    // _Attach is already assigned at this point, so this property read returns the
                    // new client instead of building another.
                    if (!string.IsNullOrEmpty(fileWS)) Attach.Url = fileWS;
                }
                return _Attach;
            }
            set
            {
                _Attach = value;
            }
        }

        /// <summary>
        /// Assigning a client here or through the setter skips the configuration lookup.
        /// </summary>
        public BelleRia.WebService.Attach _Attach = null;
        /// <summary>
        /// 返回文件大小 
        /// </summary>
        /// <param name="FileName">包含路径的完整文件名</param>
        /// <returns>如果不存在返回 -1</returns>
        public bool IsExists(string FileName, out long FileSize)
        {
            // An empty folder is passed, so FileName must carry the whole relative path.
            return IsExists(string.Empty, FileName, out FileSize);
        }

        /// <summary>
        /// 返回文件大小 
        /// </summary>
        /// <param name="FilePath">FilePath 文件路径</param>
        /// <param name="FileName">FileName 文件名</param>
        /// <returns>如果不存在返回 -1</returns>
        public bool IsExists(string FilePath, string FileName, out long FileSize)
        {
            // FileSize stays -1 unless the service answers. Without the web service the method
            // returns false at once, so callers treat the file as absent. A size of 0 still counts
            // as existing.
            FileSize = -1;
            if (string.IsNullOrEmpty(FilePath + FileName)) return false;
            if (!IsSaveWebService)
            {
                return false;
            }
            FileSize = Attach.IsExistsFileOA(FilePath, FileName);
            return FileSize >= 0;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="FileName">FileName 文件名</param>
        /// <returns></returns>
        public bool DeleteFile(string FileName)
        {
            // Does nothing and returns false when the web service is off.
            if (!IsSaveWebService)
            {
                return false;
            }
            return Attach.DeleteFileOA(string.Empty, FileName);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="FilePath">FilePath 文件路径</param>
        /// <param name="FileName">FileName 文件名</param>
        /// <returns></returns>
        public bool DeleteFile(string FilePath, string FileName)
        {
            if (!IsSaveWebService)
            {
                return false;
            }
            return Attach.DeleteFileOA(FilePath, FileName);
        }

        public void Upload(String FileName, HttpPostedFile file)
        {
            // The file is sent to the web service only when it is enabled. Any copy at the
            // application folder + FilePath + FileName is then removed whether or not the web
            // service was used.
            if (IsSaveWebService) UploadFile(FileName, file);
            string Path = HttpContext.Current.Request.PhysicalApplicationPath + FilePath + FileName;
            if (File.Exists(Path))
                File.Delete(Path);
        }

        /// <summary>
        /// 文件保存方法
        /// 会判断文件是否允许上传
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="file"></param>
        public static void SaveAsFile(HttpPostedFile file, String filename)
        {
            // Doubled backslashes are collapsed. A UNC path keeps its leading pair:
            // "\\srv\\share\a.txt" becomes "\srv\share\a.txt" after Replace, and the extra
            // backslash restores "\\srv\share\a.txt". A UNC path with no other doubled pair past
            // index 2 is left as it is.
            if (filename.StartsWith(@"\\") && filename.LastIndexOf(@"\\") > 2)
            {
                filename = @"\" + filename.Replace(@"\\", @"\");
            }
            else if (filename.LastIndexOf(@"\\") > 0)
            {
                filename = filename.Replace(@"\\", @"\");
            }
            // tfilename keeps the full normalized path for SaveAs; filename is cut to its last
            // segment only for the extension test.
            string tfilename = filename;
            int fieldpos = filename.LastIndexOfAny(new char[] { '\\', '/' });
            if (fieldpos > 0)
            {
                filename = filename.Substring(fieldpos + 1, filename.Length - fieldpos - 1);
            }
            int pos = filename.LastIndexOf(".");
            if (pos > 0)
            {
                // The extension tested is the text after the last dot of the last segment, e.g.
                // "x.tar.gz" tests "gz".
                string ext = filename.Substring(pos + 1, filename.Length - pos - 1);
                if (!CheckAllowExt(ext))
                {
                    // A refused type is written to the operation log with path, extension and dot
                    // position. The exception then stops the save, and inside Uoload it becomes a
                    // -10 return.
                    new SystemOperationLog().add(String.Format("文件{0}后缀{1}位置{2},文件类型检测未通过，上传失败！", tfilename, ext, pos));
                    throw new Exception("您要上传的文件类型不在指定范围内，建议您压缩后上传！");
                }
            }
            // SaveAs needs the folder to exist; GetFile creates it beforehand for every upload not
            // going to OSS.
            file.SaveAs(tfilename);
        }

        /// <summary>
        /// Web服务器Upload【file】
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="file"></param>
        public void UploadFile(string FileName, HttpPostedFile file)
        {
            //返回文件大小
            long tempLong = 0;
            // The remote name is FilePath + FileName, where FilePath is the request-based month
            // folder, not GetFilePath.
            string tFileName = string.IsNullOrEmpty(FilePath) ? FileName : FilePath + FileName;
            // Any existing remote copy is deleted first, so the blocks below go to a name with no
            // earlier content.
            if (IsExists(tFileName, out tempLong)) DeleteFile(FilePath + FileName);

            Stream ms = file.InputStream;
            // The stream is sent in blocks of 10000 bytes, and only a short last block is trimmed
            // with Take; for example, 25000 bytes go as 10000, 10000 and 5000. The loop counts
            // down from ms.Length, so the stream must report its length.
            int maxValue = 10000;
            byte[] fileBuf = new byte[maxValue];
            long fileLen = ms.Length;
            long leftFileLen = fileLen;
            while (leftFileLen > 0)
            {
                int readLen = ms.Read(fileBuf, 0, maxValue);
                if (readLen > 0) Attach.UploadFileOA(FilePath, FileName, readLen < maxValue ? fileBuf.Take(readLen).ToArray() : fileBuf);
                ms.Flush();
                leftFileLen -= readLen;
            }
            fileBuf = null;
        }

        /// <summary>
        /// Web服务器Upload【file】
        /// </summary>
        /// <param name="info"></param>
        /// <param name="file"></param>
        public void UploadFile(UploadFileInfo info, HttpPostedFile file)
        {
            //返回文件大小
            long tempLong = 0;
            // Same block transfer, but the names come from the UploadFileInfo: the existence check
            // and delete use FileNamePath, while the blocks use FilePath and FileName separately.
            string tFileName = info.FileNamePath;
            if (IsExists(tFileName, out tempLong)) DeleteFile(info.FileNamePath);
            Stream ms = file.InputStream;
            int maxValue = 10000;
            byte[] fileBuf = new byte[maxValue];
            long fileLen = ms.Length;
            long leftFileLen = fileLen;
            while (leftFileLen > 0)
            {
                int readLen = ms.Read(fileBuf, 0, maxValue);
                if (readLen > 0) Attach.UploadFileOA(info.FilePath, info.FileName, readLen < maxValue ? fileBuf.Take(readLen).ToArray() : fileBuf);
                ms.Flush();
                leftFileLen -= readLen;
            }
            fileBuf = null;
        }

        /// <summary>
        /// 附件回传本地目录
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="info"></param>
        /// <param name="iStream"></param>
        public void UploadFile(String FileName, UploadFileInfo info, Stream iStream)
        {
            //payment path
            string SaveFile = info.ServerFileName;
            // The whole stream is written to info.ServerFileName once its folder exists.
            string VirtualSaveFile = info.ServerFileName;
            string SavePath = string.Empty;

            // SavePath here is a local folder: the module root, or the ServerPath (application
            // folder) when no root is set, plus FilePath.
            if (string.IsNullOrEmpty(info.SavePath))
            {
                SavePath = info.ServerPath + info.FilePath;
            }
            else
            {
                SavePath = info.SavePath + info.FilePath;
            }

            //check payment if or not
            if (File.Exists(VirtualSaveFile))
                File.Delete(VirtualSaveFile);
            if (!Directory.Exists(SavePath))
                Directory.CreateDirectory(SavePath);

            BufferedStream reader = new BufferedStream(iStream);
            long length = iStream.Length;
            byte[] buffer = new byte[length];
            // The stream is rewound to 0, so it must be seekable, and it is read fully into one
            // array of its length. Lengths above Int32.MaxValue make Convert.ToInt32 throw.
            reader.Position = 0;
            reader.Read(buffer, 0, Convert.ToInt32(length));
            // FileMode.OpenOrCreate does not truncate, so the earlier delete is what stops a
            // shorter new file from keeping the tail of an old one.
            FileStream iStreamWrite = new FileStream(VirtualSaveFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            BinaryWriter writer = new BinaryWriter(iStreamWrite);
            writer.Write(buffer);
            writer.Close();
            iStreamWrite.Close();
        }

        /// <summary>
        /// 附件回传本地目录
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="iStream"></param>
        public void UploadFile(String FileName, Stream iStream)
        {
            //返回文件大小
            long tempLong = 0;
            // Any remote copy is removed first; this happens only with the web service on, since
            // IsExists returns false otherwise. The stream is then written under the application
            // folder + FilePath + FileName, and the folder is created when needed.
            string tFileName = string.IsNullOrEmpty(FilePath) ? FileName : FilePath + FileName;
            if (IsExists(tFileName, out tempLong)) DeleteFile(FilePath + FileName);

            //payment path
            string SaveFile = System.Web.HttpContext.Current.Request.PhysicalApplicationPath + FilePath + FileName;

            //check payment if or not
            if (File.Exists(SaveFile))
                File.Delete(SaveFile);
            if (!Directory.Exists(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + FilePath))
                Directory.CreateDirectory(System.Web.HttpContext.Current.Request.PhysicalApplicationPath + FilePath);

            BufferedStream reader = new BufferedStream(iStream);
            long length = iStream.Length;
            byte[] buffer = new byte[length];
            reader.Position = 0;
            reader.Read(buffer, 0, Convert.ToInt32(length));
            // The delete of SaveFile above is needed here for the same OpenOrCreate reason as in
            // the other local-write overload.
            FileStream iStreamWrite = new FileStream(SaveFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            BinaryWriter writer = new BinaryWriter(iStreamWrite);
            writer.Write(buffer);
            writer.Close();
            iStreamWrite.Close();
        }

        /// <summary>
        /// 加密磁盘存储文件开关  1：开 0：关
        /// </summary>
        private string _EncryptStr = null;
        public bool SysEncryptFlag
        {
            get
            {
                // Parameter type 100520 value 1 is read directly with SQL and cached per instance,
                // and only "1" means on. When no row exists the cache stays null, so every read
                // queries again.
                if (_EncryptStr == null)
                {
                    DataTable dt = new DataTable();
                    DataSource.Query("Select ParamValue From System_ParamValue Where ParamTypeID='100520' And ParamValueID=1 ", null, dt);
                    _EncryptStr = (dt.Rows.Count > 0 ? dt.Rows[0]["ParamValue"].ToString() : null);
                }
                return "1".Equals(_EncryptStr);
            }
        }

        bool EncryptFile(string FileName)
        {
            return EncryptFlag;
        }

        /// <summary>
        /// 强制清理内存，系统并发大时可适当调用此方法，大内存要用的时候也提前置此方法
        /// </summary>
        public void ClearMoney(int G)
        {
            int tempG = G;
            // Collects generation G, then G-1, down to 1; generation 0 is the target only when G
            // starts at 0. Example: G=2 runs Collect(2) and Collect(1), then stops at 0 because
            // tempG no longer equals G. G=0 runs Collect(0) once, because tempG equals G on the
            // first test.
            while ((G > 0) || (tempG == G))
            {
                System.GC.Collect(G);
                G--;
            }
        }

        /// <summary>
        /// 强制清理内存，系统并发大时可适当调用此方法，大内存要用的时候也提前置此方法
        /// </summary>
        public static void InitMoney()
        {
            // Calls Collect for each generation from GC.MaxGeneration down to 1. Collect(n) covers
            // generations 0 through n, so the first call already includes all of them.
            int G = System.GC.MaxGeneration;
            while (G > 0)
            {
                System.GC.Collect(G);
                G--;
            }
        }

        /// <summary>
        /// 加密文件
        /// </summary>
        public void EncryptFile(string originalFile, string encryptedFile, string keyFile)
        {
            // Reads the whole file and makes a random key of the same length with
            // RNGCryptoServiceProvider. The key goes to keyFile and the XOR result to
            // encryptedFile; both use FileMode.Create, so existing files are replaced, and the
            // original file is not changed.
            byte[] orig;
            using (FileStream fs = new FileStream(originalFile, FileMode.Open))
            {
                orig = new byte[fs.Length];
                fs.Read(orig, 0, orig.Length);
            }
            byte[] key = new byte[orig.Length];
            using (System.Security.Cryptography.RNGCryptoServiceProvider rnd = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rnd.GetBytes(key);
            }

            using (FileStream fs = new FileStream(keyFile, FileMode.Create))
            {
                fs.Write(key, 0, key.Length);
            }

            byte[] enc = new byte[orig.Length];
            DoVernam(orig, key, ref enc);

            using (FileStream fs = new FileStream(encryptedFile, FileMode.Create))
            {
                fs.Write(enc, 0, enc.Length);
            }

            // The generation of enc sets how deep ClearMoney collects. Arrays of 85,000 bytes or
            // more sit on the large object heap, which reports generation 2.
            int tmpG = System.GC.GetGeneration(enc);

            orig = null;
            key = null;
            enc = null;

            ClearMoney(tmpG);
        }

        /// <summary>
        /// 解密(暂未用上)
        /// </summary>
        /// <param name="encryptedFile"></param>
        /// <param name="keyFile"></param>
        /// <param name="decryptedFile"></param>
        public void DecryptFile(string encryptedFile, string keyFile, string decryptedFile)
        {
            // Reverses EncryptFile with the same XOR, since applying the key twice restores each
            // byte. DoVernam throws when the key file's length differs from the encrypted file's.
            byte[] enc;
            using (FileStream fs = new FileStream(encryptedFile, FileMode.Open))
            {
                enc = new byte[fs.Length];
                fs.Read(enc, 0, enc.Length);
            }
            byte[] key;
            using (FileStream fs = new FileStream(keyFile, FileMode.Open))
            {
                key = new byte[fs.Length];
                fs.Read(key, 0, key.Length);
            }
            byte[] dec = new byte[enc.Length];
            DoVernam(enc, key, ref dec);

            using (FileStream fs = new FileStream(decryptedFile, FileMode.Create))
            {
                fs.Write(dec, 0, dec.Length);
            }

            int tmpG = System.GC.GetGeneration(enc);
            enc = null;
            key = null;
            enc = null;

            ClearMoney(tmpG);
        }

        /// <summary>
        /// 加密key
        /// </summary>
        /// <param name="inBytes"></param>
        /// <param name="keyBytes"></param>
        /// <param name="outBytes"></param>
        private void DoVernam(byte[] inBytes, byte[] keyBytes,
            ref byte[] outBytes)
        {
            // All three arrays must have the same length, otherwise ArgumentException is thrown.
            // Each output byte is input XOR key, e.g. 0x5A ^ 0x3C = 0x66, and 0x66 ^ 0x3C gives
            // 0x5A back.
            if ((inBytes.Length != keyBytes.Length) ||
                (keyBytes.Length != outBytes.Length))
                throw new ArgumentException("Byte-array are not of same length");

            for (int i = 0; i < inBytes.Length; i++)
                outBytes[i] = (byte)(inBytes[i] ^ keyBytes[i]);
        }

        //呼叫中心录音路径保存

        /// <param name="recordFileName">请求录音URL</param>
        /// <param name="fileName">录音文件保存名</param>
        public long UploadRecordFile(long fileID, string recordFileName, string fileName)
        {
            // Copies a recording from the given URL to OSS under CallCenter/<yyyyMM>/fileName and
            // records it. It returns 0 without storing anything when OSS is off, when the URL
            // cannot be fetched, or when the OSS upload fails, and returns fileID once the record
            // is written.
            long fileLen = 0;
            //获取远程服务器录音流
            Stream objStream = null;
            //获取录音URL文件长度
            System.Net.HttpWebRequest objRequest = null;
            System.Net.HttpWebResponse objResponse = null;

            if (!ISOSS)
            {
                new ServiceLogger().LogMessage("没有开启OSS存储服务。");
                ClearUserPath();
                return 0;
            }

            try
            {
                //获取远程录音流
                objRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(recordFileName);
                objResponse = (System.Net.HttpWebResponse)objRequest.GetResponse();
                objStream = objResponse.GetResponseStream();
                // ContentLength comes from the response header and is what the record stores as
                // FileSize; HttpWebResponse reports -1 when the header is absent.
                fileLen = objResponse.ContentLength;                
            }
            catch(Exception ex)
            {
                new ServiceLogger().LogMessage("系统没有从呼叫中心获得录音文件。"+ex.Message);
                ClearUserPath();
                return 0;
            }

            UploadFileInfo info = new UploadFileInfo();
            // The key is built here directly, without GetFilePath or ModuleSource, and fileName is
            // used as given.
            info.FileNamePath = "CallCenter/" + DateTime.Now.ToString("yyyyMM/") + fileName;
            info.ShortFileName = fileName;

            Hashtable hs = new Hashtable();
            byte[] btContent;
            int bytes;
            MemoryStream fs;
            try
            {
                btContent = new byte[1024];
                bytes = 0;
                fs = new MemoryStream();
                // The response is buffered fully in memory with 1024-byte reads, then rewound to 0
                // so OssHelper.Upload reads from the start.
                while ((bytes = objStream.Read(btContent, 0, 1024)) > 0)
                {
                    fs.Write(btContent, 0, bytes);
                }
                fs.Position = 0;
                OssHelper.Upload(info.FileNamePath, fs);
                fs.Close();
                objResponse.Close();
                objStream.Close();
            }
            catch (Exception exs)
            {
                new ServiceLogger().LogMessage(string.Format("OSS呼叫中心文件上传失败,{0},{1},{2}", info.FileNamePath,exs.Message,exs.InnerException));
                ClearUserPath();
                return 0;
            }
            // The record has no SavePath or CreateUserID; the OSS, bucket and endpoint fields say
            // where the object lives.
            hs.Add("OSS", 1);
            hs.Add("BucketName", OssHelper.OssConfig.BucketName);
            hs.Add("Endpoint", OssHelper.OssConfig.Endpoint);
            hs.Add("FileID", fileID.ToString());
            hs.Add("FileName", info.ShortFileName);
            hs.Add("URL", info.FileNamePath);
            hs.Add("DateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            hs.Add("FileSize", fileLen.ToString());
            new SystemFile().Add(hs);
            hs.Clear();

            InitMoney();
            ClearUserPath();

            return fileID;
        }
    }
}
