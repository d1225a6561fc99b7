/*
 * Stores and renders attachment records from the System_File table, where rows that belong
 * together share a FileID group number and each row has its own ID. The HTML builders fetch a
 * group through the Query methods, sort it by OrderNO, and emit one div per row with download,
 * delete, preview or insert links bound to client-side _File functions; one variant returns the
 * same data as JSON. Uploads are tracked in several steps: GetFilePoint inserts a pending row with
 * FileID 0, SetFilePoint records progress, and SaveFile sets FilePoint to -2 and appends the row
 * ID to Session["UploadFileID"]. SetFileID or UpdateFileByUserId later moves the user's pending
 * rows into a group number taken from getFileId. Most operations read the current user from
 * Session["UserID"], and some route to a per-project connection string returned by
 * DBAccessPageUrl.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using BelleRia.Base;

namespace BelleRia.Ado
{
    /// <summary>
    /// 文件/Global_ 信息
    /// 
    /// </summary>
    public class SystemFile : BusinessBase
    {
        /// <summary>
        /// Passes the table name System_File to the base class; the add, delete, del and update
        /// methods below build their statements through the base's Parameters and submit, not
        /// through SQL written here.
        /// </summary>
        public SystemFile()
            : base("System_File")
        {
        }

        #region --文件信息
        /// <summary>
        /// 获取文件具体信息
        /// </summary>
        public static FileInfo GetFileInfo(DataRow dr)
        {
            // FileName, URL, FileSize, SavePath, OSS, BucketName and Endpoint must exist as
            // columns, since the DataRow indexer throws on an unknown column; PreviewURL and ID
            // are probed with Columns.Contains, so rows from queries that omit them still map,
            // with "" and 0 as fallbacks. OSS is true only when the column converts to exactly 1.
            FileInfo info = new FileInfo
            {
                FileName = dr["FileName"].ToString(),
                URL = dr["URL"].ToString(),
                FileSize = PublicFuction.CNullToInt64(dr["FileSize"]),
                SavePath = dr["SavePath"].ToString(),
                OSS = PublicFuction.CNullToInt(dr["OSS"]) == 1, //是否启用OSS
                BucketName = dr["BucketName"].ToString(),
                Endpoint = dr["Endpoint"].ToString(),
                PreviewURL = dr.Table.Columns.Contains("PreviewURL") ? dr["PreviewURL"].ToString() : "",
                ID = dr.Table.Columns.Contains("ID") ? PublicFuction.CNullToInt64(dr["ID"]) : 0
            };
            return info;
        }

        /// <summary>
        /// 获取文件信息
        /// </summary>
        /// <returns></returns>
        public StringBuilder GetFileName(DataRow dr)
        {
            // The row must carry FileName, FileSize and FilePoint. The unfinished-upload suffix is
            // added unless FilePoint is "-2" (the value SaveFile writes) or empty; for example
            // FilePoint "-2" gives just the name, while "4096" appends the suffix inside the
            // FileName span. The name is HTML-encoded and the size is formatted by GetFileSize.
            StringBuilder strHTML = new StringBuilder();
            //防止返回值FileSize为null
            strHTML.Append(string.Format("<span class=\"FileName\">{0}{2}</span><span class=\"FileSize\">({1})</span>", HttpUtility.HtmlEncode(dr["FileName"].ToString()), GetFileSize(PublicFuction.CNullToInt64(dr["FileSize"])), !(dr["FilePoint"].ToString().Equals("-2") || dr["FilePoint"].ToString().Equals(string.Empty)) ? "(上传未完成)" : string.Empty));
            return strHTML;
        }

        /// <summary>
        /// 下载列表
        /// </summary>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public string GetDowloadList(long FileID)
        {
            // Both values come from the same parameter key. Preview links appear only when value
            // "4" is exactly "1", and value "5" is searched for ",ext,", so it must be a comma
            // list with commas at both ends, e.g. ",pdf,docx," matches a .pdf file.
            SystemParamValue systemParamValue = new SystemParamValue();
            string system_param_value_1 = systemParamValue.getParamValue("9010050005", "4");
            string system_param_value_2 = systemParamValue.getParamValue("9010050005", "5");
            StringBuilder strHTML = new StringBuilder();
            // QueryFile returns an empty table for FileID 0, so the loop runs zero times and the
            // method returns "".
            DataTable oDT = QueryFile(FileID);
            // A site at the web root reports "/", which becomes "" so icon URLs start with a
            // single slash; an application at "/oa" yields "/oa/images/file/doc.gif".
            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                // The encrypted row ID is used both as the anchor's id attribute and as the
                // argument to _File.Download, so the plain ID never appears in the download link.
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                // The icon image name comes from GetFileType, and the url attribute is copied from
                // the row's url column as stored.
                strHTML.Append("<div type='SystemFile'><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\"  onclick=\"_File.Download('" + En_FileID + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                strHTML.Append(GetFileName(oDT.Rows[i]));
                strHTML.Append("</a>");
                if (system_param_value_1.Equals("1"))
                {
                    // The extension is the text after the last dot, lowercased; "Report.Final.PDF"
                    // gives "pdf", and a name with no dot uses the whole name as its extension.
                    string[] FileType = oDT.Rows[i]["FileName"].ToString().Split('.'); ;
                    string InsertFileType = FileType[FileType.Length - 1].ToLower();
                    if (system_param_value_2.IndexOf("," + InsertFileType + ",") > -1)
                    {
                        strHTML.Append("&nbsp;<a href=\"#\" onclick=\"_File.Preview('" + En_FileID + "')\"> 预览</a>");
                    }
                }
                strHTML.Append("</div>");
            }
            return strHTML.ToString();
        }

        /// <summary>
        /// 文件列表(flag=0 只显示文件图标 不显示路径) 
        /// </summary>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public string GetDowloadList(long FileID, string flag)
        {
            // Same as the one-argument overload except for the flag: "0" renders icon and name
            // without an anchor, so there is no download click or context menu, while any other
            // value, including null, renders the full download anchor.
            SystemParamValue systemParamValue = new SystemParamValue();
            string system_param_value_1 = systemParamValue.getParamValue("9010050005", "4");
            string system_param_value_2 = systemParamValue.getParamValue("9010050005", "5");
            StringBuilder strHTML = new StringBuilder();
            DataTable oDT = QueryFile(FileID);

            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                // The preview link below is still appended when flag is "0", so icon-only rows can
                // still offer preview.
                if (flag == "0")
                { //只显示文件图标
                    strHTML.Append("<div type='SystemFile'><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                    strHTML.Append(GetFileName(oDT.Rows[i]));
                }
                else
                {
                    /*部分页面(应收预收发票打印)需要显示路径功能不能去掉点击下载连接*/
                    strHTML.Append("<div type='SystemFile'><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\"  onclick=\"_File.Download('" + En_FileID + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                   strHTML.Append(GetFileName(oDT.Rows[i]));
                    strHTML.Append("</a>");
                }

                // Same preview test as the one-argument overload: the switch must be "1" and
                // ",ext," must occur in the extension list.
                if (system_param_value_1.Equals("1"))
                {
                    string[] FileType = oDT.Rows[i]["FileName"].ToString().Split('.');
                    string InsertFileType = FileType[FileType.Length - 1].ToLower();
                    if (system_param_value_2.IndexOf("," + InsertFileType + ",") > -1)
                    {
                        strHTML.Append("&nbsp;<a href=\"#\" onclick=\"_File.Preview('" + En_FileID + "')\"> 预览</a>");
                    }
                }
                strHTML.Append("</div>");
            }
            return strHTML.ToString();
        }

        /// <summary>
        /// 下载列表
        /// </summary>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public string GetDowloadListJson(long FileID)
        {
            // Returns the same rows as GetDowloadList, but as a JSON array of FileInfo objects for
            // pages that build the list on the client.
            SystemParamValue systemParamValue = new SystemParamValue();
            string system_param_value_1 = systemParamValue.getParamValue("9010050005", "4");
            string system_param_value_2 = systemParamValue.getParamValue("9010050005", "5");
            DataTable oDT = QueryFile(FileID);

            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            List<FileInfo> fileList = new List<FileInfo>();
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                // Each object fills only EnID, URL, FileType, FileName, IsNeedPreview and
                // FileSize; the remaining public fields keep their defaults and are serialized as
                // null or 0 under Json.NET's default settings.
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                FileInfo fileInfo = new FileInfo();
                fileInfo.EnID = En_FileID;
                fileInfo.URL = oDT.Rows[i]["url"].ToString();
                string[] FileType = oDT.Rows[i]["FileName"].ToString().Split('.');
                fileInfo.FileType = FileType[FileType.Length - 1].ToLower();
                string fileName = oDT.Rows[i]["FileName"].ToString();
                // The unfinished marker is appended to FileName here because the JSON consumer
                // gets no span markup; the rule is the one GetFileName uses: anything other than
                // "-2" or empty counts as unfinished.
                if (!(oDT.Rows[i]["FilePoint"].ToString().Equals("-2") || oDT.Rows[i]["FilePoint"].ToString().Equals(string.Empty)))
                {
                    fileName += "(上传未完成)";
                }
                fileInfo.FileName = fileName;
                // IsNeedPreview starts at 0 and becomes 1 only when the preview switch is "1" and
                // the extension appears comma-wrapped in the list.
                fileInfo.IsNeedPreview = 0;
                fileInfo.FileSize = PublicFuction.CNullToInt64(oDT.Rows[i]["FileSize"]); ;
                if (system_param_value_1.Equals("1"))
                {
                    if (system_param_value_2.IndexOf("," + fileInfo.FileType + ",") > -1)
                    {
                        fileInfo.IsNeedPreview = 1;
                    }
                }
                fileList.Add(fileInfo);
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(fileList);
        }

        /// <summary>
        /// 创建附件下载链接显示内容
        /// </summary>
        /// <param name="attachmentID">附件ID</param>
        /// <param name="attachmentURL">链接URL</param>
        /// <param name="attachmentName">附件名称</param>
        /// <param name="attachmentSize">附件大小</param>
        /// <param name="showName">是否显示附件名称，如果为true显示文件名称，否则不显示，只显示文件大小</param>
        /// <returns></returns>
        public string GetDownloadItem(long attachmentID, string attachmentURL, string attachmentName, long attachmentSize, bool showName)
        {
            // Builds a single item from the values passed in, with no database query; when
            // showName is false the FileName span is emitted empty and only the formatted size
            // remains visible.
            StringBuilder strHTML = new StringBuilder();
            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            string En_FileID = PublicFuction.Encrypt(attachmentID.ToString()); //加密
            strHTML.Append("<div><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + attachmentURL + "\"  onclick=\"_File.Download('" + En_FileID + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(attachmentName) + ");\"></span>");
            strHTML.Append(string.Format("<span class=\"FileName\">{0}</span><span class=\"FileSize\">({1})</span>", showName ? attachmentName : "", GetFileSize(attachmentSize)));
            strHTML.Append("</a></div>");
            return strHTML.ToString();
        }

        /// <summary>
        /// 文件编辑
        /// </summary>
        /// <returns></returns>
        public string GetEditList(long FileID)
        {
            // Same markup as GetDowloadList without the type attribute or preview link, plus a
            // delete anchor whose id is "F" followed by the plain row ID; _File.Del also receives
            // the plain ID, not the encrypted one.
            StringBuilder strHTML = new StringBuilder();
            DataTable oDT = QueryFile(FileID);

            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                strHTML.Append("<div><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\"  onclick=\"_File.Download('" + En_FileID + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                strHTML.Append(GetFileName(oDT.Rows[i]));
                strHTML.Append("</a> <a href=\"#\" id=F" + oDT.Rows[i]["ID"].ToString() + " onclick=\"_File.Del('" + oDT.Rows[i]["ID"].ToString() + "',event)\">删除</a></div>");
            }
            return strHTML.ToString();
        }

        /// <summary>
        /// 文件编辑
        /// </summary>
        /// <returns></returns>
        public string GetEditList2(long FileID,long ProjectID)
        {
            // Uses QueryFileNew so rows can come from the project's own database, and passes
            // ProjectID as an extra argument to both _File.Download and _File.Del so the client
            // can target the same database.
            StringBuilder strHTML = new StringBuilder();
            DataTable oDT = QueryFileNew(FileID,ProjectID);

            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                strHTML.Append("<div><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\"  onclick=\"_File.Download('" + En_FileID + "','"+ProjectID+"')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                strHTML.Append(GetFileName(oDT.Rows[i]));
                strHTML.Append("</a> <a href=\"#\" id=F" + oDT.Rows[i]["ID"].ToString() + " onclick=\"_File.Del('" + oDT.Rows[i]["ID"].ToString() + "','" + ProjectID + "',event)\">删除</a></div>");
            }
            return strHTML.ToString();
        }

        /// <summary>
        /// 显示文件 -- 支持是否删除
        /// </summary>
        /// <returns></returns>
        public string GetEditList(long FileID, int del)
        {
            // del equal to 1 adds the delete anchor; any other value closes the anchor and div
            // without it.
            StringBuilder strHTML = new StringBuilder();
            DataTable oDT = QueryFile(FileID);

            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                strHTML.Append("<div><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\"  onclick=\"_File.Download('" + En_FileID + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                strHTML.Append(GetFileName(oDT.Rows[i]));
                if (del == 1)
                    strHTML.Append("</a> <a href=\"#\" id=F" + oDT.Rows[i]["ID"].ToString() + " onclick=\"_File.Del('" + oDT.Rows[i]["ID"].ToString() + "',event)\">删除</a></div>");
                else
                    strHTML.Append("</a></div>");
            }
            return strHTML.ToString();
        }


        /// <summary>
        /// 显示 文件编辑
        /// </summary>
        /// <returns></returns>
        public string GetNewEditList(long FileID,int OrderNo)
        {
            // Lists only the group's rows with the given OrderNO, fetched through QueryNewFile,
            // each with a delete link.
            StringBuilder strHTML = new StringBuilder();
            DataTable oDT = QueryNewFile(FileID,OrderNo);

            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                strHTML.Append("<div><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\"  onclick=\"_File.Download('" + En_FileID + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                strHTML.Append(GetFileName(oDT.Rows[i]));
                strHTML.Append("</a> <a href=\"#\" id=F" + oDT.Rows[i]["ID"].ToString() + " onclick=\"_File.Del('" + oDT.Rows[i]["ID"].ToString() + "',event)\">删除</a></div>");
            }
            return strHTML.ToString();
        }

        /// <summary>
        /// 显示文件--支持word编辑器 流程编辑内容插入
        /// </summary>
        /// <returns></returns>
        public string GetEditList(long FileID, string FCKEditor)
        {
            // Like GetEditList(FileID) but appends GetInsertContent for each row, so editable rows
            // can offer an insert-into-editor link after the delete link.
            StringBuilder strHTML = new StringBuilder();
            DataTable oDT = QueryFile(FileID);

            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                DataRow dr = oDT.Rows[i];
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                strHTML.Append("<div><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\"  onclick=\"_File.Download('" + En_FileID + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                strHTML.Append(GetFileName(oDT.Rows[i]));
                strHTML.Append("</a> <a href=\"#\" id=F" + oDT.Rows[i]["ID"].ToString() + " onclick=\"_File.Del('" + oDT.Rows[i]["ID"].ToString() + "',event)\">删除</a>" + GetInsertContent(dr, FileID, FCKEditor) + "</div>");
            }
            return strHTML.ToString();
        }

        /// <summary>
        /// 获取编辑添加
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="FileID"></param>
        /// <param name="FCKEditor"></param>
        /// <returns></returns>
        public string GetInsertContent(DataRow dr, long FileID, string FCKEditor)
        {
            // Picks a client action by extension: images call _File.InsertPic, .flv calls
            // _File.InsertFlv, and office or pdf files call _File.InsertDown; any other type
            // returns "". The object literal carries the editor ID and the group FileID, not the
            // row ID.
            StringBuilder strHTML = new StringBuilder();
            if (IsPic(dr["FileName"].ToString()))
            {
                // The name is JavaScript-string encoded first and HTML-attribute encoded second,
                // because the browser decodes the attribute before the script engine parses the
                // single-quoted argument; reversing the order would leave the quoting wrong.
                strHTML.Append("<a href=\"#\" id=F" + dr["ID"].ToString() + " onclick=\"_File.InsertPic({FCKID:'" + FCKEditor + "',FileID:" + FileID + "},'" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(dr["FileName"].ToString())) + "')\">添加到内容</a>");
            }
            else if (IsFlv(dr["FileName"].ToString()))
            {
                strHTML.Append("<a href=\"#\" id=F" + dr["ID"].ToString() + " onclick=\"_File.InsertFlv({FCKID:'" + FCKEditor + "',FileID:" + FileID + "},'" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(dr["FileName"].ToString())) + "')\">添加到内容</a>");
            }
            else if (IsWord(dr["FileName"].ToString()))
            {
                //按公司控制，公司ID为81
                int CompanyID = new SystemCompany().CompanyID;
                // Word-type files get an insert link only when CompanyID equals 81; for every
                // other value this branch adds nothing and the method returns "".
                if (CompanyID == 81)
                {
                    strHTML.Append("<a href=\"#\" id=F" + dr["ID"].ToString() + " onclick=\"_File.InsertDown({FCKID:'" + FCKEditor + "',FileID:" + FileID + "},'" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(dr["FileName"].ToString())) + "')\">添加到内容</a>");
                }
            }
            return strHTML.ToString();
        }

        /// <summary>
        /// 显示上传文件列表
        /// </summary>
        /// <returns></returns>
        public string GetUploadList(string Condition)
        {
            // Condition is appended after "Where 1=1", so it must begin with " And"; CopyFile
            // calls this with a FileID and CreateUserID filter to show the copied rows.
            StringBuilder strHTML = new StringBuilder();
            DataTable oDT = Query(Condition);

            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                strHTML.Append("<div><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\" onclick=\"_File.Download('" + En_FileID + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                strHTML.Append(GetFileName(oDT.Rows[i]));
                strHTML.Append("</a> <a href=\"#\" id=F" + oDT.Rows[i]["ID"].ToString() + " onclick=\"_File.Del('" + oDT.Rows[i]["ID"].ToString() + "',event)\">删除</a></div>");
            }
            return strHTML.ToString();
        }

        /// <summary>
        /// 显示文件 --支持编辑
        /// </summary>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public string GetEditList(long FileID, long UserID)
        {
            // Shows only rows in the group created by UserID, and the click calls
            // _File.iWebDownload with the encrypted ID and the encoded file name instead of
            // _File.Download.
            StringBuilder strHTML = new StringBuilder();
            DataTable oDT = QueryFile(FileID, UserID);

            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                strHTML.Append("<div><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\" onclick=\"_File.iWebDownload('" + En_FileID + "','" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(oDT.Rows[i]["FileName"].ToString())) + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                strHTML.Append(GetFileName(oDT.Rows[i]));
                strHTML.Append("</a> <a href=\"#\" id=F" + oDT.Rows[i]["ID"].ToString() + " onclick=\"_File.Del('" + oDT.Rows[i]["ID"].ToString() + "',event)\">删除</a></div>");
            }
            return strHTML.ToString();
        }

        /// <summary>
        /// 根据用户id显示下载或者编辑附件列表
        /// </summary>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public string GetEditOrDownLoadListByUserID(long FileID, long UserID)
        {
            // Lists every row in the group; a row gets a delete link only when its CreateUserID,
            // compared as text, equals UserID, so other users' rows are download-only.
            StringBuilder strHTML = new StringBuilder();
            DataTable oDT = QueryFile(FileID);
            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                strHTML.Append("<div><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\" onclick=\"_File.iWebDownload('" + En_FileID + "','" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(oDT.Rows[i]["FileName"].ToString())) + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                strHTML.Append(GetFileName(oDT.Rows[i]));
                //判断如果是在线文档里添加的对应附件则可以删除，如果是单据中附件则只能下载
                if (oDT.Rows[i]["CreateUserID"].ToString().Equals(UserID.ToString()))
                {
                    strHTML.Append("</a> <a href=\"#\" id=F" + oDT.Rows[i]["ID"].ToString() + " onclick=\"_File.Del('" + oDT.Rows[i]["ID"].ToString() + "',event)\">删除</a></div>");
                }
                else
                {
                    strHTML.Append("</a></div>");
                }
            }
            return strHTML.ToString();
        }
        /// <summary>
        /// 公共文件,文件是否可删除
        /// </summary>
        /// <returns></returns>
        public string GetEditList(long FileID, bool DeleteFlag)
        {
            // Download anchor for every row; the delete link is appended only when DeleteFlag is
            // true.
            StringBuilder strHTML = new StringBuilder();
            DataTable oDT = QueryFile(FileID);

            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                string En_FileID = PublicFuction.Encrypt(oDT.Rows[i]["ID"].ToString()); //加密
                strHTML.Append("<div><a href=\"#\" class=\"File\" oncontextmenu=\"return _File.Mousedown(event);\" onmouseover=\"_File.onmouseover(event)\" id=\"" + En_FileID + "\" url=\"" + oDT.Rows[i]["url"].ToString() + "\"  onclick=\"_File.Download('" + En_FileID + "')\"><span class=\"ico\" style=\"background-image:url(" + ApplicationPath + "/images/file/" + GetFileType(oDT.Rows[i]["FileName"].ToString()) + ");\"></span>");
                strHTML.Append(GetFileName(oDT.Rows[i]));
                strHTML.Append(@"</a>");
                if (DeleteFlag)
                {
                    strHTML.Append("<a href=\"#\" id=F" + oDT.Rows[i]["ID"].ToString() + " onclick=\"_File.Del('" + oDT.Rows[i]["ID"].ToString() + "',event)\">删除</a></div>");
                }
            }
            return strHTML.ToString();
        }

        /// <summary>
        /// 得到文件大小
        /// 兼容大于int32最大值
        /// </summary>
        /// <param name="FileSize"></param>
        /// <returns></returns>
        public string GetFileSize(long FileSize)
        {
            // Thresholds are strict, with 1024 as the unit: 1024 gives "1024" with no suffix, 1536
            // gives "1K" because the K branch uses integer division, 1572864 gives "1.5M", and
            // 3221225472 gives "3G". Multiplying by 1.0 forces double division for the M and G
            // branches, and long input covers sizes past Int32.MaxValue.
            string outFileSize = string.Empty;
            if (FileSize > 1024 * 1024 * 1024)
            {
                // Rounded to two decimals; the double is turned into text with the current
                // culture, so the decimal separator follows the server's culture.
                outFileSize = Math.Round((FileSize * 1.0 / (1024 * 1024 * 1024)), 2) + "G";
            }
            else if (FileSize > 1024 * 1024)
            {
                outFileSize = Math.Round((FileSize * 1.0 / (1024 * 1024)), 2) + "M";
            }
            else if (FileSize > 1024)
            {
                outFileSize = (FileSize / 1024) + "K";
            }
            else
            {
                outFileSize = FileSize.ToString();
            }
            return outFileSize;
        }

        /// <summary>
        /// 是否是flv视频
        /// </summary>
        public bool IsFlv(string FileName)
        {
            // Compares the lowercased text after the last dot; an empty name splits to one empty
            // element and returns false, and a null name throws NullReferenceException from Split.
            string[] FileType = FileName.Split('.');
            string InsertFileType = FileType[FileType.Length - 1].ToLower();
            switch (InsertFileType)
            {
                case "flv":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 是否是图片
        /// </summary>
        public bool IsPic(string FileName)
        {
            // Same extension rule as IsFlv; the accepted set is pic, jpg, jpeg, gif, png and bmp,
            // and GetImgList filters on the same six in SQL.
            string[] FileType = FileName.Split('.');
            string InsertFileType = FileType[FileType.Length - 1].ToLower();
            switch (InsertFileType)
            {
                case "pic":
                case "jpg":
                case "jpeg":
                case "gif":
                case "png":
                case "bmp":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 是否是word
        /// </summary>
        public bool IsWord(string FileName)
        {
            // Matches Word, Excel, PowerPoint and PDF extensions; GetInsertContent uses it to
            // decide whether to offer the InsertDown link.
            string[] FileType = FileName.Split('.');
            string InsertFileType = FileType[FileType.Length - 1].ToLower();
            switch (InsertFileType)
            {
                case "docx":
                case "doc":
                case "xlsx":
                case "xls":
                case "pptx":
                case "ppt":
                case "pdf":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 得到文件类型
        /// </summary>
        public string GetFileType(string FileName)
        {
            // Maps the lowercased extension to an icon file under /images/file/; any extension not
            // listed, jpeg included, falls back to "unknow.gif".
            string[] FileType = FileName.Split('.');
            string FileTypeStr = FileType[FileType.Length - 1].ToLower();
            switch (FileTypeStr)
            {
                case "docx":
                case "doc":
                    return "doc.gif";
                case "xlsx":
                case "xls":
                    return "xls.gif";
                case "pptx":
                case "ppt":
                    return "ppt.gif";
                case "zip":
                    return "zip.gif";
                case "log":
                case "txt":
                    return "txt.gif";
                case "swf":
                    return "swf.gif";
                case "rm":
                    return "rm.gif";
                case "rar":
                    return "rar.gif";
                case "pic":
                    return "pic.gif";
                case "pdf":
                    return "pdf.gif";
                case "mp":
                    return "mp.gif";
                case "mp3":
                    return "mp3.gif";
                case "mid":
                    return "mid.gif";
                case "mdb":
                    return "mdb.gif";
                case "jpg":
                    return "jpg.gif";
                case "htm":
                    return "htm.gif";
                case "hlp":
                    return "hlp.gif";
                case "gif":
                    return "gif.gif";
                case "png":
                    return "png.gif";
                case "exe":
                    return "exe.gif";
                case "code":
                    return "code.gif";
                case "bmp":
                    return "bmp.gif";
                case "avi":
                    return "avi.gif";
                case "audio":
                    return "audio.gif";
                default:
                    return "unknow.gif";
            }
        }

        /// <summary>
        /// 根据ID获取文件路径
        /// </summary>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public string getFileName(long FileID)
        {
            // Returns the URL column of the row whose primary key ID equals FileID, not a group;
            // it returns "" unless exactly one row matches.
            string strSql = "select URL from System_File where ID=" + FileID;
            DataTable dt = new DataTable();
            DataSource.Query(strSql, null, dt);
            if (dt.Rows.Count == 1)
            {
                return dt.Rows[0]["URL"].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public string CopyFile(long FileID, long ToFileID)
        {
            // One batch deletes the current user's rows already in the target group, then copies
            // every row of the source group, from any creator, into the target group, stamped with
            // the current user and GetDate(), Hits reset to 0, and FilePoint plus the OSS storage
            // columns kept. Columns not listed, such as OrderNO and PreviewURL, are left to the
            // table defaults.
            string strSql = "IF Exists(Select 1 From System_File Where FileID=@ToFileID And CreateUserID=@UserID) \n" +
                                        "Delete From System_File Where FileID=@ToFileID And CreateUserID=@UserID \n" +
                                        "Insert Into System_File(FileID,[FileName],URL,[DateTime],CreateUserID,FileSize,Hits,SavePath,FilePoint,OSS,Endpoint,BucketName)\n" +
                                        "Select @ToFileID,[FileName],URL,GetDate(),@UserID,FileSize,0,SavePath,FilePoint,OSS,Endpoint,BucketName \n" +
                                        "From System_File With(NOLOCK) Where FileID=@FileID ";
            ParameterList ht = new ParameterList();
            ht.addParameter("@ToFileID", SqlDbType.BigInt, 0, ToFileID);
            ht.addParameter("@FileID", SqlDbType.BigInt, 0, FileID);
            // Session["UserID"] must be set; ToString on a missing session value throws
            // NullReferenceException before anything runs.
            ht.addParameter("@UserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
            DataSource.Execute(strSql, ht);
            // Returns the HTML for the target group as seen by this user, built by GetUploadList
            // from the rows just inserted.
            return GetUploadList(" And FileID=" + ToFileID + " And CreateUserID=" + PublicFuction.CNullToInt64(System.Web.HttpContext.Current.Session["UserID"]) + " ");
        }

        /// <summary>
        /// 查询文件
        /// </summary>
        /// <returns></returns>
        public DataTable QueryFile(long FileID)
        {
            // FileID 0 marks pending uploads not yet assigned to a group, so a 0 argument returns
            // an empty table with no columns instead of listing them.
            if (FileID == 0) return new DataTable();
            string strSql = "select * from System_File With(NOLOCK) where FileID=@FileID";
            DataTable dt = new DataTable();
            ParameterList ht = new ParameterList();
            ht.addParameter("@FileID", SqlDbType.BigInt, 0, FileID);
            DataSource.Query(strSql, ht, dt);
            DataTable newDT = dt.Copy();
            // Sorting goes through DefaultView and ToTable, giving a new table ordered by OrderNO
            // ascending; the result needs an OrderNO column, and the query table and view are
            // disposed once the copy exists.
            DataView dv = dt.DefaultView;
            dv.Sort = "OrderNO";
            newDT = dv.ToTable();
            dt.Dispose();
            dv.Dispose();
            return newDT;
        }


        /// <summary>
        /// 查询文件
        /// </summary>
        /// <returns></returns>
        public DataTable QueryFileNew(long FileID,long ProjectId)
        {
            // Same as QueryFile, except that when DBAccessPageUrl returns a non-empty connection
            // string for ProjectId, the query runs on that connection; otherwise it uses the
            // default DataSource connection.
            if (FileID == 0) return new DataTable();
            string strSql = "select * from System_File With(NOLOCK) where FileID=@FileID";
            DataTable dt = new DataTable();
            ParameterList ht = new ParameterList();
            ht.addParameter("@FileID", SqlDbType.BigInt, 0, FileID);
            string strAdvancedConn = new DBAccessPageUrl().GetConnString_DBType2(ProjectId);
            SqlConnection conn = new SqlConnection(strAdvancedConn);
            string strDBConn = GetSqlConn();
            if (!string.IsNullOrEmpty(strAdvancedConn))
            {
                DataSource.Query(conn, strSql.ToString(), ht, dt);
            }
            else
            {
                DataSource.Query(strSql, ht, dt);
            }
            DataTable newDT = dt.Copy();
            DataView dv = dt.DefaultView;
            dv.Sort = "OrderNO";
            newDT = dv.ToTable();
            dt.Dispose();
            dv.Dispose();
            return newDT;
        }


        /// <summary>
        /// 查询文件
        /// </summary>
        /// <returns></returns>
        public DataTable QueryNewFile(long FileID,int OrderNO)
        {
            // Adds an OrderNO filter to the group lookup, so the later sort only orders rows that
            // share one OrderNO; FileID 0 still short-circuits to an empty table.
            if (FileID == 0) return new DataTable();
            string strSql = "select * from System_File With(NOLOCK) where FileID=@FileID and OrderNO=@OrderNO";
            DataTable dt = new DataTable();
            ParameterList ht = new ParameterList();
            ht.addParameter("@FileID", SqlDbType.BigInt, 0, FileID);
            ht.addParameter("@OrderNO", SqlDbType.Int, 0, OrderNO);
            DataSource.Query(strSql, ht, dt);
            DataTable newDT = dt.Copy();
            DataView dv = dt.DefaultView;
            dv.Sort = "OrderNO";
            newDT = dv.ToTable();
            dt.Dispose();
            dv.Dispose();
            return newDT;
        }

        /// <summary>
        /// 查询文件(根据用户ID)
        /// </summary>
        /// <returns></returns>
        public DataTable QueryFile(long FileID, long UserID)
        {
            // Has no FileID 0 guard: passing 0 returns that user's pending rows. The IDs are
            // numeric, so the concatenated filter is always two long literals.
            string strSql = "select * from System_File With(NOLOCK) where FileID=" + FileID + " And CreateUserID=" + UserID;
            DataTable dt = new DataTable();
            DataSource.Query(strSql, null, dt);
            DataTable newDT = dt.Copy();
            DataView dv = dt.DefaultView;
            dv.Sort = "OrderNO";
            newDT = dv.ToTable();
            dt.Dispose();
            dv.Dispose();
            return newDT;
        }


        /// <summary>
        /// 查询文件 
        /// </summary>
        /// <param name="Condition">查询条件 From第一个And开始</param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            // A null Condition returns every row; ordering is applied in SQL and again by the
            // DataView, so the result is sorted by OrderNO either way.
            string strSql = "select * from System_File With(NOLOCK) Where 1=1 ";
            if (Condition != null) strSql += Condition;
            strSql += " Order By OrderNO ";
            DataTable dt = new DataTable();
            DataSource.Query(strSql, null, dt);
            DataTable newDT = dt.Copy();
            DataView dv = dt.DefaultView;
            dv.Sort = "OrderNO";
            newDT = dv.ToTable();
            dt.Dispose();
            dv.Dispose();
            return newDT;
        }

        /// <summary>
        /// 查询文件
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable QueryDesc(string Condition, string connStr="")
        {
            // Returns the table directly in descending ID order, newest row first; a non-empty
            // connStr runs the query on a new SqlConnection, and an empty one uses the default
            // source.
            SqlConnection conn = null;
            if (!string.IsNullOrEmpty(connStr))
                conn = new SqlConnection(connStr);

            string strSql = "Select * from System_File With(NOLOCK) Where 1=1 ";
            if (Condition != null) strSql += Condition;
            strSql += " Order By ID Desc";
            DataTable dt = new DataTable();
            if (conn == null)
            {
                DataSource.Query(strSql, null, dt);
            }
            else
            {
                DataSource.Query(conn, strSql, null, dt);
            }
            return dt;
        }

        /// <summary>
        ///  查询文件 排序传进来的
        /// </summary>
        /// <param name="Condition"></param>
        /// <param name="OrderStr"></param>
        /// <returns></returns>
        public DataTable Query(string Condition, string OrderStr)
        {
            // OrderStr is appended verbatim after the condition, so it must include its own "Order
            // By"; an empty value leaves the row order to the database.
            string strSql = "select * from System_File With(NOLOCK) Where 1=1 ";
            if (Condition != null) strSql += Condition;
            if (!string.IsNullOrEmpty(OrderStr)) strSql += OrderStr;
            DataTable dt = new DataTable();
            DataSource.Query(strSql, null, dt);
            return dt;
        }

        /// <summary>
        /// 获取附件信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public DataTable getFile(long ID, string connStr="")
        {
            // Looks up a single row by primary key ID, optionally against a different database
            // through connStr; the caller gets an empty table when nothing matches.
            SqlConnection conn = null;
            if (!string.IsNullOrEmpty(connStr))
                conn = new SqlConnection(connStr);

            string strSql = "select * from System_File With(NOLOCK) where ID=" + ID;
            DataTable dt = new DataTable();
            if (conn == null)
            {
                DataSource.Query(strSql, null, dt);
            }
            else
            {
                DataSource.Query(conn, strSql, null, dt);
            }
            return dt;
        }

        /// <summary>
        /// 设置文件ID
        /// </summary>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public ReturnCode SetFileID(long FileID, string Condtion)
        {
            // Assigns FileID to every row created by SystemUsers.UserID that also satisfies
            // Condtion, which is appended raw and must begin with " And".
            string strSql = "Update System_File With(ROWLOCK) Set FileID=" + FileID + " Where CreateUserID=" + SystemUsers.UserID + Condtion;
            return DataSource.Execute(strSql, null);
        }

        /// <summary>
        /// 设置文件ID
        /// </summary>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public ReturnCode SetFileID(long FileID)
        {
            // Binds every unassigned row of the current user, both FileID 0 and negative values,
            // to the group: two pending uploads followed by SetFileID(105) both end up in group
            // 105.
            return SetFileID(FileID, " And FileID<=0");
        }
        #endregion //文件信息--ENd

        #region --文件上传
        /// <summary>
        /// Cache shared by every request in the application domain; 0 means the setting has not
        /// been read yet.
        /// </summary>
        private static long _MaxRequestLength = 0; //允许小的大小
        /// <summary>
        /// 允许上传大小 返回 KB
        /// </summary>
        public static long GetMaxRequestLength
        {
            get
            {
                // On the first call, web.config in the physical application root is read directly,
                // trying "web.config" and then "Web.config"; the httpRuntime maxRequestLength
                // attribute (kilobytes) is cached, with 1024 used when the attribute is absent.
                if (_MaxRequestLength > 0) return _MaxRequestLength;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                string config = Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, "web.config");
                doc.Load(File.Exists(config) ? config : Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, "Web.config"));
                System.Xml.XmlNode node = doc.SelectSingleNode("configuration/system.web/httpRuntime/@maxRequestLength");
                _MaxRequestLength = node != null && node.Value != null ? PublicFuction.CStrToInt64(node.Value) : 1024;
                return Math.Min(_MaxRequestLength, Int32.MaxValue);
            }
        }
        /// <summary>
        /// 是否过大 返回 KB
        /// </summary>
        /// <param name="hf"></param>
        /// <returns></returns>
        public bool CheckFileSize(HttpFileCollection hf)
        {
            // Converts the kilobyte limit to bytes, e.g. 4096 becomes 4194304. Returns true if any
            // posted file exceeds that, or reports a negative length while having a name; an empty
            // collection returns false.
            int iFileSize = PublicFuction.CNullToInt(GetMaxRequestLength * 1024);
            //文件过大
            for (int i = 0; i < hf.Count; i++)
            {
                if (iFileSize < hf[i].ContentLength || (hf[i].ContentLength < 0 && hf[i].FileName.Length > 0))
                {
                    return true; //过大
                }
            }
            return false;
        }
        /// <summary>
        /// 获得文件ID
        /// </summary>
        /// <returns></returns>
        public long getFileId()
        {
            // Runs in one transaction. An exclusive lock on System_File serializes callers while
            // the highest FileID is read and compared with the ParamTypeID 20 counter, and the
            // larger of the two is incremented and written back. Example: max FileID 100 and
            // counter 150 give 151; counter 90 gives 101. If no counter row exists, neither UPDATE
            // assigns, and the current maximum is returned unchanged.
            string strSql = " Begin TRANSACTION \r\n " +
                "DECLARE @fileId  bigint \n" +
                "Select @fileId=IsNull(Max(Convert(bigint,FileID)),0) From System_File with (xlock) \n" +
                "IF Exists (Select * From System_ParamValue WHERE ParamTypeID = 20 And CONVERT(bigint,ParamValue)>@fileId ) \n" +
                "Begin \n" +
                "    UPDATE System_ParamValue SET ParamValue = CONVERT(VARCHAR(30),(CONVERT(bigint,ParamValue)+1)) , @fileId = CONVERT(bigint,ParamValue)+1 WHERE ParamTypeID = 20 \n" +
                "End \n" +
                "Else \n" +
                "Begin \n" +
                "    UPDATE System_ParamValue SET ParamValue = @fileId+1, @fileId =@fileId+1 WHERE ParamTypeID = 20 \n" +
                "End \n" +
                "SELECT ISNULL(@fileId,0) As fileId \r\n " +
                "Commit TRANSACTION ";

            DataTable dt = new DataTable();
            DataSource.Query(strSql, null, dt);
            // Returns 0 when the batch yields no row.
            if (dt != null && dt.Rows.Count > 0)
            {
                return Convert.ToInt64(dt.Rows[0]["fileId"]);
            }
            else return 0;
        }

        /// <summary>
        /// 设置文件上传状态
        /// </summary>
        /// <param name="FilePoint"></param>
        /// <param name="FileName"></param>
        /// <param name="FileSize"></param>
        public ReturnCode SetFilePoint(int FilePoint, string FileName, string FileSize)
        {
            // Updates the progress of the current user's pending row (FileID 0) matched by name
            // and size; if several pending rows match, all of them get the value. The size string
            // is parsed with CStrToInt64 and the name is passed through CStrToSqlStr before being
            // quoted.
            string strSql = "Update System_File Set FilePoint=" + FilePoint + " Where FileID=0 " +
                " And CreateUserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() +
                " And [FileName]='" + PublicFuction.CStrToSqlStr(FileName) + "' And FileSize=" + PublicFuction.CStrToInt64(FileSize);
            return DataSource.Execute(strSql, null);
        }

        /// <summary>
        /// 获取文件上传位置
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="FileSize"></param>
        public int GetFilePoint(string FileName, string FileSize)
        {
            // Looks up the oldest matching pending row for this user, name and size (lowest ID
            // first).
            string strSql = "Select FilePoint From System_File Where FileID=0 " +
                " And CreateUserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " And [FileName]='" + PublicFuction.CStrToSqlStr(FileName) + "' And FileSize=" + PublicFuction.CStrToInt64(FileSize) +
                " Order By ID";
            DataTable tempDT = new DataTable();
            DataSource.Query(strSql, null, tempDT);
            // With no match, a pending row is inserted through Add, with URL set to the upload
            // FilePath plus the original name and a fixed-format timestamp, and -1 is returned;
            // Add fills CreateUserID from the session.
            if (tempDT.Rows.Count == 0)
            {
                Hashtable ht = new Hashtable();
                ht.Add("FileID", "0");
                ht.Add("FileName", FileName);
                ht.Add("URL", BelleRia.Tools.FileUoload.FilePath + FileName);
                ht.Add("DateTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                ht.Add("FileSize", FileSize);
                ht.Add("SavePath", BelleRia.Tools.FileUoload.SavePath);
                new SystemFile().Add(ht);
                return -1;
            }
            else if (tempDT.Rows.Count > 0 && !tempDT.Rows[0][0].ToString().Equals(string.Empty)) return PublicFuction.CNullToInt(tempDT.Rows[0][0]);
            else return -1;
        }

        /// <summary>
        /// 保存文件同步到数据库
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="SaveFileName"></param>
        /// <param name="FileSize"></param>
        public ReturnCode SaveFile(string FileName, string SaveFileName,string FileSize)
        {
            // One batch marks the pending row as finished (new URL from the saved name, FilePoint
            // -2, current SavePath), then selects it back so its ID can be recorded.
            string strSql = "Update System_File \n" +
                "Set URL='" + BelleRia.Tools.FileUoload.FilePath + PublicFuction.CStrToSqlStr(SaveFileName) + "',FilePoint=-2,SavePath='" + BelleRia.Tools.FileUoload.SavePath + "' \n" +
                " Where FileID=0 And CreateUserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " And [FileName]='" + PublicFuction.CStrToSqlStr(FileName) + "' And FileSize=" + PublicFuction.CStrToInt64(FileSize) + " \n";
            strSql += "Select * From System_File  Where FileID=0 And CreateUserID=" + System.Web.HttpContext.Current.Session["UserID"].ToString() + " And [FileName]='" + PublicFuction.CStrToSqlStr(FileName) + "' And FileSize=" + PublicFuction.CStrToInt64(FileSize) + " \n";
            DataTable dt = new DataTable();
            ReturnCode rc= DataSource.Query(strSql, null, dt);
            // Appends the first matching row's ID to a comma list in the session, e.g. "12"
            // becomes "12,15"; if no row matched, Rows[0] throws IndexOutOfRangeException.
            System.Web.HttpContext.Current.Session["UploadFileID"] = System.Web.HttpContext.Current.Session["UploadFileID"]!=null ? System.Web.HttpContext.Current.Session["UploadFileID"].ToString() + "," + dt.Rows[0]["ID"].ToString() : dt.Rows[0]["ID"].ToString();

            return rc;
        }

        /// <summary>
        /// 判断文件类型
        /// </summary>
        public static string GetResponseContentType(string fileName)
        {
            // Takes the text after the last dot without lowercasing, so "A.PDF" falls to
            // application/octet-stream; a name without a dot is compared whole.
            string FileType = "application/octet-stream";
            string FileExtension = fileName.Substring(fileName.LastIndexOf(".") + 1);
            switch (FileExtension)
            {
                case "txt":
                    FileType = "text/plain";
                    break;
                case "xml":
                    FileType = "text/xml";
                    break;
                case "png":
                    FileType = "image/png";
                    break;
                case "jpeg":
                case "jpg":
                case "jpe":
                    FileType = "image/jpeg";
                    break;
                case "gif":
                    FileType = "image/gif";
                    break;
                case "bmp":
                    FileType = "image/bmp";
                    break;
                case "mp3":
                    FileType = "audio/mpeg";
                    break;
                case "mp4":
                    FileType = "video/mpeg4";
                    break;
                case "rar":
                case "zip":
                    FileType = "application/zip";
                    break;
                case "xls":
                    FileType = "application/vnd.ms-excel";
                    break;
                case "xlsx":
                    FileType = "application/vnd.ms-excel";
                    break;
                case "ppt":
                    FileType = "application/vnd.ms-powerpoint";
                    break;
                case "pptx":
                    FileType = "application/vnd.ms-powerpoint";
                    break;
                case "pdf":
                    FileType = "application/pdf";
                    break;
                case "doc":
                case "docx":
                    FileType = "application/msword";
                    break;
                case "apk":
                    FileType = " application/vnd.android.package-archive";
                    break;
                default: break;
            }
            return FileType;
        }
        public static string GetDownloadFileName(string fileName)
        {
            // Safari or an Android, iPhone or iPad user agent keeps only the last 20 characters
            // and removes spaces, e.g. "project-plan-overview-final.docx" becomes
            // "-overview-final.docx"; other browsers get the name passed through
            // PublicFunction.ToHexString.
            string downLoadFileName = "";
            var userAgent = HttpContext.Current.Request.UserAgent.ToLower();
            if (HttpContext.Current.Request.Browser.Browser.ToLower().IndexOf("safari") > -1 || (userAgent.IndexOf("android") > -1 || userAgent.IndexOf("iphone") > -1 || userAgent.IndexOf("ipad") > -1))
            {
                if (fileName.Length > 20)
                {
                    fileName = fileName.Substring(fileName.Length - 20);
                }
                downLoadFileName = fileName.Replace(" ", "");
            }
            else
            {
                downLoadFileName = PublicFunction.ToHexString(fileName);
            }


            // When the browser name contains "ie", every dot before the last one in the chosen
            // name becomes "%2e", so only the extension dot stays literal; a name with no dot
            // makes Substring throw ArgumentOutOfRangeException.
            string newFileName = fileName;
            //火狐截取时候有部分文件名被截取
            if (HttpContext.Current.Request.Browser.Browser.ToLower().Contains("ie"))
            {
                string extendFileName = downLoadFileName.Substring(downLoadFileName.LastIndexOf('.'));
                string newFileNameWithoutExtend = downLoadFileName.Remove(downLoadFileName.Length - extendFileName.Length);
                newFileNameWithoutExtend = newFileNameWithoutExtend.Replace(".", "%2e");
                newFileName = newFileNameWithoutExtend + extendFileName;
            }
            else //火狐截取空格符后面的字符串
            {
                newFileName = downLoadFileName;
            }
            return newFileName;
        }

        /// <summary>
        /// 获取一组文件的路径
        /// </summary>
        /// <param name="FileID">文件ID</param>
        /// <returns></returns>
        public ArrayList GetFileURL(long FileID)
        {
            // Builds one path per row of the group: SavePath, or "~/" when empty, joined to the
            // url column, e.g. "~/" + "upload/a.doc" gives "~/upload/a.doc".
            ArrayList oArrayList = new ArrayList();
            DataTable oDT = QueryFile(FileID);
            for (int i = 0; i < oDT.Rows.Count; i++)
            {
                string AppPath = string.IsNullOrEmpty(PublicFuction.CNullToStr(oDT.Rows[i]["SavePath"]))?"~/":PublicFuction.CNullToStr(oDT.Rows[i]["SavePath"]);
                oArrayList.Add(AppPath + oDT.Rows[i]["url"].ToString());
            }
            return oArrayList;
        }
        #endregion //文件上传--End

        #region  tree树形结构展示图片
        public string GetImgList(long FileID, int IsNewCreate)
        {
            // IsNewCreate 1 lists only images in the group uploaded today by the current user; any
            // other value lists all images in the group plus the current user's unassigned images
            // (FileID null or 0) from today. "Today" means the same calendar day as the database
            // server's GETDATE().
            string sql = "";
            if (IsNewCreate == 1)
            {
                // Title and FileKind split the name at its last dot through REVERSE and CHARINDEX:
                // for "photo.JPG", LEN 9 and CHARINDEX 4 give Title "photo" and FileKind "JPG",
                // which LOWER turns into a match for 'jpg'.
                sql = "select a.* ,SUBSTRING(a.FileName, 1, LEN(a.FileName) - CHARINDEX('.',REVERSE(a.FileName))) Title,SUBSTRING(a.FileName,  LEN(a.FileName) - CHARINDEX('.',REVERSE(a.FileName))+2 ,LEN(a.FileName)) FileKind ,a.SavePath from system_file a  where LOWER(SUBSTRING(a.FileName,  LEN(a.FileName) - CHARINDEX('.',REVERSE(a.FileName))+2 ,LEN(a.FileName))) in('jpg','png','jpeg','gif','bmp','pic') and   FileID =" + FileID + " and DATEDIFF(DD,GETDATE(),DateTime)=0  and CreateUserID=" + SystemUsers.UserID;
            }
            else
            {
                sql = "select a.* ,SUBSTRING(a.FileName, 1, LEN(a.FileName) - CHARINDEX('.',REVERSE(a.FileName))) Title,SUBSTRING(a.FileName,  LEN(a.FileName) - CHARINDEX('.',REVERSE(a.FileName))+2 ,LEN(a.FileName)) FileKind ,a.SavePath from system_file a  where LOWER(SUBSTRING(a.FileName,  LEN(a.FileName) - CHARINDEX('.',REVERSE(a.FileName))+2 ,LEN(a.FileName))) in('jpg','png','jpeg','gif','bmp','pic') and   (( FileID =" + FileID + " )or ( IsNull(FileID,0)=0 and  DATEDIFF(DD,GETDATE(),DateTime)=0  and CreateUserID=" + SystemUsers.UserID + " ))";
            }
            StringBuilder myStr = new StringBuilder("");
            string ApplicationPath = HttpContext.Current.Request.ApplicationPath == "/" ? "" : HttpContext.Current.Request.ApplicationPath;
            ReturnCode rc;
            DataTable TreeDt = new DataTable();
            rc = DataSource.Query(sql, null, TreeDt);
            if (TreeDt.Rows.Count > 0)
            {
                for (int i = 0; i < TreeDt.Rows.Count; i++)
                {
                    long m_FileID = PublicFuction.CNullToInt64(TreeDt.Rows[i]["ID"]);
                    // Each image links to imgshow.aspx with its row ID and a fixed 700 by 400
                    // size.
                    string img_url =  ApplicationPath + "/OfficeManagement/SystemManager/system/imgshow.aspx?ID="+m_FileID+"&W=700&H=400";
                          
                    // Only the first list item gets class "active".
                    if(i==0)
                    {
                    myStr.Append("<li class=\"active\"  ><img src=\"" + img_url + "\" alt=\"" + PublicFuction.CNullToStr(TreeDt.Rows[i]["Title"])
                    + "\" title=\"" + PublicFuction.CNullToStr(TreeDt.Rows[i]["Title"]) + "\">");
                    myStr.Append("</li>");
                    }
                    else
                    {
                    myStr.Append("<li><img  src=\"" + img_url + "\" alt=\"" + PublicFuction.CNullToStr(TreeDt.Rows[i]["Title"])
                    + "\" title=\"" + PublicFuction.CNullToStr(TreeDt.Rows[i]["Title"]) + "\">");
                    myStr.Append("</li>");
                    }
                }
            }
            return myStr.ToString();
        }
        #endregion

        /// <summary>
        /// 更新当天当前用户未关联的文件的FileID
        /// </summary>
        /// <param name="fileId"></param>
        public void UpdateFileByUserId(string fileId)
        {
           
            // Unlike SetFileID, this binds only rows with FileID exactly 0 and a DateTime on
            // today's server date; negative FileIDs and older pending rows keep their values.
            string strSql = "" +
                                 " Update System_File set FileID= '" + PublicFuction.CStrToSqlStr(fileId) + "' where FileID=0 and DateDiff(DD,getdate(),[DateTime])=0 and CreateUserID=" + SystemUsers.UserID + "" +
                                 " \n";
            DataSource.Execute(strSql, null);
        }

        #region ES专给用的
        /// <summary>
        /// 复制附件
        /// </summary>
        /// <param name="FromID"></param>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public ReturnCode Copy(string FromID, long FileID)
        {
            // Each comma-separated token is trimmed and passed through CStrToInt64, so " 3, 7"
            // becomes "3,7" before it reaches the IN list.
            string safeFromID = string.Join(",", Array.ConvertAll((FromID ?? "").Split(','), s => PublicFuction.CStrToInt64(s.Trim()).ToString()));
            // Copies the listed rows by primary key into group FileID under the current user and
            // the current time; unlike CopyFile, FilePoint, OSS, Endpoint and BucketName are not
            // carried over.
            string strSql = " Insert Into System_File(FileID,[FileName],URL,[DateTime],CreateUserID,FileSize,Hits,SavePath)\n" +
                                        "Select " + FileID + ",[FileName],URL,GetDate()," + System.Web.HttpContext.Current.Session["UserID"].ToString() + ",FileSize,0,SavePath From System_File Where ID IN(" + safeFromID + ")";
            return DataSource.Execute(strSql, null);
        }
               
        /// <summary>
        /// 添加文件
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode Add(Hashtable ht)
        {
            // ProjectID is read from the request collections; a non-empty project connection
            // string below sends the insert to that database.
            ReturnCode rc = new ReturnCode();
            //自己外加项目为了多库
            long ProjectId = HttpContext.Current.Request["ProjectID"] !=null ? PublicFuction.CNullToInt64(HttpContext.Current.Request["ProjectID"]) : 0 ;
            try
            {
                System.Text.StringBuilder strColumns = new System.Text.StringBuilder();
                System.Text.StringBuilder strValues = new System.Text.StringBuilder();
                System.Text.StringBuilder strSql = new System.Text.StringBuilder();

                strSql.Append("Begin Transaction \nInsert Into System_File\n(");
                // Adds CreateUserID only when the caller did not supply one, using the session
                // user or "0"; this changes the caller's Hashtable.
                if (ht["CreateUserID"] == null)
                {
                    ht.Add("CreateUserID", HttpContext.Current.Session["UserID"] != null ? HttpContext.Current.Session["UserID"].ToString() : "0");
                }
                // Hashtable order is not defined, but columns and values are appended in the same
                // pass, so each value stays aligned with its column. Keys lose their spaces and
                // are bracketed; every value is sent as a quoted string literal.
                IDictionaryEnumerator enu = ht.GetEnumerator();
                while (enu.MoveNext())
                {
                    strColumns.Append("[" + PublicFuction.CStrToSqlStr(enu.Key.ToString()).Replace(" ", "") + "],");
                    if (!enu.Value.ToString().Equals(""))
                    {
                        strValues.Append("'" + PublicFuction.CStrToSqlStr(enu.Value.ToString()) + "',");
                    }
                    else
                    {
                        strValues.Append("'',");
                    }
                }
                // Because CreateUserID is always present by this point, the column list is never
                // empty and the INSERT is always emitted.
                if (!strColumns.ToString().Equals(""))
                {
                    strSql.Append(strColumns.ToString().Substring(0, strColumns.ToString().Length - 1) + "\n)Values(\n" + strValues.ToString().Substring(0, strValues.ToString().Length - 1) + ")\n");
                }

                strSql.Append("Commit Transaction");

                string  strAdvancedConn = new DBAccessPageUrl().GetConnString_DBType2(ProjectId);
                if(!string.IsNullOrEmpty(strAdvancedConn))
                {
                    SqlConnection conn = new SqlConnection(strAdvancedConn);
                    rc = DataSource.Execute(conn, strSql.ToString(), null);
                }
                else
                {
                    rc = DataSource.Execute(strSql.ToString(), null);
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported as code -100 with the exception's Source as Summary,
                // not its message.
                rc.Code = -100;
                rc.Summary = ex.Source;
            }
            return rc;
        }
        /// <summary>
        /// 获取当前数据库连接串
        /// </summary>
        /// <returns></returns>
        private string GetSqlConn()
        {
            // Returns the DBConn column of the System_DBModule row for the session's DBAccessID,
            // or null when no row is found.
            object DBAccessID = System.Web.HttpContext.Current.Session["DBAccessID"];
            string strSql = "select * from System_DBModule where DBAccessID=" + DBAccessID;
            DataTable dt = new DataTable();
            DataSource.Query(strSql, null, dt);
            if (dt != null && dt.Rows.Count>0)
            {
                return PublicFuction.CNullToStr(dt.Rows[0]["DBConn"]);
            }
            else return null;
        }

        /// <summary>
        /// 添加文件且返回新加入的Id
        /// 
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public ReturnCode Add(Hashtable ht, out long ID)
        {
            ReturnCode rc = new ReturnCode();
            ID = 0;
            try
            {
                System.Text.StringBuilder strColumns = new System.Text.StringBuilder();
                System.Text.StringBuilder strValues = new System.Text.StringBuilder();
                System.Text.StringBuilder strSql = new System.Text.StringBuilder();

                strSql.Append("Begin Transaction \nInsert Into System_File\n(");
                // Adds CreateUserID unconditionally; if the caller already put that key in the
                // table, Hashtable.Add throws and the catch returns -100 with ID still 0.
                ht.Add("CreateUserID", HttpContext.Current.Session["UserID"] != null ? HttpContext.Current.Session["UserID"].ToString() : "0");
                IDictionaryEnumerator enu = ht.GetEnumerator();
                while (enu.MoveNext())
                {
                    strColumns.Append("[" + PublicFuction.CStrToSqlStr(enu.Key.ToString()).Replace(" ", "") + "],");
                    if (!enu.Value.ToString().Equals(""))
                    {
                        strValues.Append("'" + PublicFuction.CStrToSqlStr(enu.Value.ToString()) + "',");
                    }
                    else
                    {
                        strValues.Append("'',");
                    }
                }
                if (!strColumns.ToString().Equals(""))
                {
                    // SCOPE_IDENTITY() in the same batch returns the identity created by this
                    // INSERT, and Query reads it from the first cell; this overload always uses
                    // the default connection and ignores ProjectID.
                    strSql.Append(strColumns.ToString().Substring(0, strColumns.ToString().Length - 1) + "\n)Values(\n" + strValues.ToString().Substring(0, strValues.ToString().Length - 1) + ")\nSelect SCOPE_IDENTITY() \n");
                }
                strSql.Append("Commit Transaction");
                DataTable dt = new DataTable();
                rc = DataSource.Query(strSql.ToString(), null, dt);
                if (dt.Rows.Count > 0)
                {
                    ID = PublicFuction.CNullToInt64(dt.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                rc.Code = -100;
                rc.Summary = ex.Source;
            }
            return rc;
        }

        /// <summary>
        /// 添加文件
        /// </summary>
        /// <param name="fileID"></param>
        /// <param name="fileName"></param>
        /// <param name="url"></param>
        /// <returns>自动生产id</returns>
        public int add(string fileID, string fileName, string url)
        {
            // Goes through the base Parameters collection and submit. The date is
            // DateTime.Now.ToString(), formatted with the current culture, unlike the fixed
            // "yyyy-MM-dd HH:mm:ss.fff" string GetFilePoint uses.
            Parameters.addParameter("@fileID", fileID);
            Parameters.addParameter("@fileName", fileName);
            Parameters.addParameter("@url", url);
            Parameters.addParameter("@dateTime", DateTime.Now.ToString());
            Parameters.addParameter("@CreateUserID", System.Web.HttpContext.Current.Session["UserID"] != null ? System.Web.HttpContext.Current.Session["UserID"].ToString() : "0");
            return submit(OperatorType.add, LoggerType.no_log);
        }

        /// <summary>
        /// 添加文件
        /// </summary>
        /// <param name="fileID"></param>
        /// <param name="fileName"></param>
        /// <param name="url"></param>
        /// <returns>pub_file自动生产id</returns>
        public int add(string fileID, string fileName, string url, int fileSize)
        {
            // Same as the three-argument add plus FileSize; the int parameter limits the recorded
            // size to Int32.MaxValue bytes.
            Parameters.addParameter("@fileID", fileID);
            Parameters.addParameter("@fileName", fileName);
            Parameters.addParameter("@url", url);
            Parameters.addParameter("@FileSize", fileSize.ToString());
            Parameters.addParameter("@dateTime", DateTime.Now.ToString());
            Parameters.addParameter("@CreateUserID", System.Web.HttpContext.Current.Session["UserID"] != null ? System.Web.HttpContext.Current.Session["UserID"].ToString() : "0");
            return submit(OperatorType.add, LoggerType.no_log);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delete(long Id)
        {

            // Deletes by primary key through the base; this calls submit without a logger
            // argument, whereas del passes LoggerType.no_log.
            Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return submit(OperatorType.del);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ReturnCode Delete(long id)
        {

            // Deletes one row by primary key with plain SQL on the default connection, with no
            // check on who created it.
            string strSql = "DELETE System_File WHERE 1=1  AND ID=" + id;
            return DataSource.Execute(strSql, null);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="FileID">当为0时的提交相等则删除</param>
        /// <returns></returns>
        public ReturnCode Del(string FileName, long FileID)
        {
            //处理平台的时候FileID大于0因为FileID已经同步了所以删除要先删除表面的附件(IsFlag==1)在附件组里面的(0)
            //其他平台的时候FileID小于0或者==0
            string strSql = @"Declare @ID bigint 
                             IF(@FileID>0 or @FileID <0)
                                  Select Top 1 @ID=ID From System_File  With(NOLOCK) Where FileID=@FileID And CreateUserID=@UserID And FileName=@FileName  Order By ID
                             ELSE 
                                  Select Top 1 @ID=ID From System_File  With(NOLOCK)  Where CreateUserID=@UserID And FileName=@FileName Order By ID DESC 
                             Delete From System_File  With(ROWLOCK)  Where ID=@ID ";
            // Deletes at most one row. A nonzero FileID picks the oldest row in that group with
            // this name created by the current user; FileID 0 picks the newest such row in any
            // group. If nothing matches, @ID stays NULL and the DELETE removes nothing.
            ParameterList ht = new ParameterList();
            ht.addParameter("@FileID", SqlDbType.BigInt, 0, FileID);
            ht.addParameter("@UserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
            ht.addParameter("@FileName", SqlDbType.VarChar, 2000, FileName);
            return DataSource.Execute(strSql, ht);
        }

        /// <summary>
        /// 删除(指定项目库)
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="FileID"></param>
        /// <param name="ProjectId"></param>
        /// <returns></returns>
        public ReturnCode Del(string FileName, long FileID,long ProjectId)
        {
            //处理平台的时候FileID大于0因为FileID已经同步了所以删除要先删除表面的附件(IsFlag==1)在附件组里面的(0)
            //其他平台的时候FileID小于0或者==0
            string strSql = @"Declare @ID bigint 
                             IF(@FileID>0 or @FileID <0)
                                  Select Top 1 @ID=ID From System_File  With(NOLOCK) Where FileID=@FileID And CreateUserID=@UserID And FileName=@FileName  Order By ID
                             ELSE 
                                  Select Top 1 @ID=ID From System_File  With(NOLOCK)  Where CreateUserID=@UserID And FileName=@FileName Order By ID DESC 
                             Delete From System_File  With(ROWLOCK)  Where ID=@ID ";
            ParameterList ht = new ParameterList();
            ht.addParameter("@FileID", SqlDbType.BigInt, 0, FileID);
            ht.addParameter("@UserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
            ht.addParameter("@FileName", SqlDbType.VarChar, 2000, FileName);

            // Same single-row delete as Del(FileName, FileID), run on the project's connection
            // when DBAccessPageUrl returns a non-empty string for ProjectId.
            string strAdvancedConn = new DBAccessPageUrl().GetConnString_DBType2(ProjectId);
            SqlConnection conn = new SqlConnection(strAdvancedConn);
            if (!string.IsNullOrEmpty(strAdvancedConn))
            {
                return DataSource.Execute(conn, strSql, ht);
            }
            else
            {
                return DataSource.Execute(strSql, ht);
            }

        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="FileID">当为0时的提交相等则删除</param>
        /// <returns></returns>
        public ReturnCode Del(long FileID)
        {
            // A positive FileID deletes the whole group, whoever created the rows; zero or
            // negative deletes only the current user's rows with exactly that FileID.
            string strSql = string.Empty;
            if (FileID > 0)
            {
                strSql = "Delete From System_File  With(ROWLOCK) Where FileID=@FileID ";
            }
            else
            {
                strSql = "Delete From System_File  With(ROWLOCK) Where FileID=@FileID and CreateUserID=@UserID ";
            }
            ParameterList ht = new ParameterList();
            ht.addParameter("@FileID", SqlDbType.BigInt, 0, FileID);
            ht.addParameter("@UserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
            return DataSource.Execute(strSql, ht);
        }

        /// <summary>
        /// 删除全部文件
        /// </summary>
        /// <param name="FileID"></param>
        /// <returns></returns>
        public ReturnCode DelAll(long FileID)
        {
            // A positive FileID deletes the whole group; otherwise the argument is ignored and
            // every current-user row with FileID <= 0 is removed, so DelAll(0) and DelAll(-5) act
            // the same.
            string strSql = string.Empty;
            if (FileID > 0)
            {
                strSql = "Delete From System_File  With(ROWLOCK) Where FileID=@FileID ";
            }
            else
            {
                strSql = "Delete From System_File  With(ROWLOCK)  Where FileID<=0 And CreateUserID=@UserID ";
            }
            ParameterList ht = new ParameterList();
            ht.addParameter("@FileID", SqlDbType.BigInt, 0, FileID);
            ht.addParameter("@UserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
            return DataSource.Execute(strSql, ht);
        }

        /// <summary>
        /// 删除不可用的附件
        /// </summary>
        /// <returns></returns>
        public ReturnCode DelInvalidFiles()
        {
            // Same statement as DelAll's non-positive branch: removes all of the current user's
            // rows with FileID <= 0.
            string strSql = @"Delete From System_File  With(ROWLOCK) Where FileID<=0 And CreateUserID=@UserID ";
            ParameterList ht = new ParameterList();
            ht.addParameter("@UserID", SqlDbType.BigInt, 0, System.Web.HttpContext.Current.Session["UserID"].ToString());
            return DataSource.Execute(strSql, ht);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public int del(long ID)
        {
            // Deletes by primary key through the base without logging.
            Parameters.addConditions("AND", "ID=" + ID);
            return submit(OperatorType.del, LoggerType.no_log);
        }

        /// <summary>
        /// 更新文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="url"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public int update(string fileName, string url, string id)
        {
            // Changes the name and URL of one row; id is placed into the condition text as given.
            Parameters.addParameter("@fileName", fileName);
            Parameters.addParameter("@url", url);
            Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            return submit(OperatorType.mod);
        }
        /// <summary>
        /// 更新预览地址
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="PreviewURL"></param>
        /// <returns></returns>
        public ReturnCode UpdatePreviewURL(long ID, string PreviewURL)
        {
            // Parameterized update of one row's PreviewURL, typed as VarChar of length 500.
            string strSql = "update System_File set PreviewURL = @PreviewURL where ID = @ID";
            ParameterList ht = new ParameterList();
            ht.addParameter("@PreviewURL", SqlDbType.VarChar, 500, PreviewURL);
            ht.addParameter("@ID", SqlDbType.BigInt, 0, ID);
            return DataSource.Execute(strSql, ht);
        }
        #endregion

        /// <summary>
        /// Plain field container: GetFileInfo fills the storage fields from a row, and
        /// GetDowloadListJson fills the ones sent back to the page.
        /// </summary>
        public class FileInfo
        {
            public string FileName;
            public string ShortFileName;
            public string SavePath;
            public string FilePath;
            public string URL;
            //是否OSS
            public bool OSS;
            public long FileSize;
            /// <summary>
            /// 0 when the source row has no ID column.
            /// </summary>
            public long ID;

            //新增BucketName和Endpoint，用于处理不同附件可能不同BucketName及Endpoint
            public string BucketName;
            public string Endpoint;

            //新增ServerPath和ServerFileName字段，用于跨项目附件保存路径
            public string ServerPath;
            public string ServerFileName;

            //新增PreviewURL字段
            public string PreviewURL;

            //新增ajax返回给页面的字段
            public string EnID;
            /// <summary>
            /// 1 when preview is enabled and the extension is in the preview list, otherwise 0.
            /// </summary>
            public int IsNeedPreview;
            public string FileType;
        }
    }
}
