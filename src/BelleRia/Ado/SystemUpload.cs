/*
 * On load, the page saves each non-empty posted file under the upload folder of
 * FileUoload.ServerPath with a time-based name, and it records the file's relative path in
 * arrUploadFile at the file's index. uploadFile returns true only when every posted part was
 * either empty or saved. OnLoad turns a false result into an HTTP 500 error.
 */
using System;
using System.IO;
using System.Web;
using BelleRia.Base;
using BelleRia.Tools;

namespace BelleRia.Ado
{
    public class SystemUpload : System.Web.UI.Page
    {
        private FileInfo[] fileInfos = new FileInfo[20];

        private string[] arrUploadFile = new string[4];

        private bool uploadFile()
        {
            HttpFileCollection uploadFiles = Request.Files;
            int uploadFileNums = 0;
            for (int i = 0; i < uploadFiles.Count; i++)
            {
                HttpPostedFile file = uploadFiles[i];
                int iFileSize = file.ContentLength;
                if (iFileSize != 0)
                {
                    try
                    {
                        // Each name is built from a 12-hour clock pattern, the milliseconds and
                        // the file index, with no extension. For example, index 1 at millisecond
                        // 42 makes the name end in 421.
                        string uploadFileName = DateTime.Now.ToString("yyyyMMddhhmmss");
                        uploadFileName += DateTime.Now.Millisecond.ToString() + i.ToString();
                        string uploadPath = FileUoload.ServerPath+"/upload";
                        if (!Directory.Exists(uploadPath)) Directory.CreateDirectory(uploadPath);
                        string destnationfile = uploadPath + "/" + uploadFileName;
                        // Only indexes 0 to 3 exist. A non-empty file at a higher index throws
                        // here, is caught below and counts as a failure.
                        arrUploadFile[i] = "upload/" + uploadFileName;
                        FileUoload.SaveAsFile(file, destnationfile);
                        uploadFileNums++;
                    }
                    catch (Exception _e)
                    {
                        Console.WriteLine(_e.ToString());
                    }
                }
                else
                {
                    // Empty parts count as handled without being saved.
                    uploadFileNums++;
                }
            }
            if (uploadFileNums == uploadFiles.Count) return true;
            else return false;
        }

        public SystemUpload()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Request.Files.Count > 0 && !uploadFile()) throw new HttpException(500, "File upload failed.");
        }
    }
}
