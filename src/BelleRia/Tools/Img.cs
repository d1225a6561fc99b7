/*
 * Makes a fixed-size thumbnail. The source picture is scaled to fit inside Width by Height with
 * its aspect ratio kept, then centered on a canvas made from the site's images/imgbg.gif stretched
 * to the same size. The result is saved to targetPath.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web;

namespace BelleRia.Tools
{
   public  class Img
    {
        public Img() { }
        /// <summary>
        /// 压缩图片至指定大小
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="targetPath"></param>
        /// <param name="Width"></param>
        /// <param name="Height"></param>
        /// <returns></returns>
        public bool CompressPicture(string sourcePath, string targetPath, int Width, int Height)
        {
            try
            {
                // An existing target file counts as success and is not rebuilt, even if it has
                // other dimensions.
                if (File.Exists(targetPath))
                    return true;
                // Needs a live HttpContext to resolve the site root; without one, the exception is
                // caught and false is returned.
                string absolutePath = HttpContext.Current.Server.MapPath("~");
                System.Drawing.Image bgimage = new Bitmap(absolutePath+"/images/imgbg.gif");
                System.Drawing.Image image = new Bitmap(sourcePath);                

                // The smaller ratio decides which side fills the box. Example: 400x200 into
                // 100x100 gives rx 0.25 and ry 0.5, so the image is drawn 100x50 at x 0, y 25.
                double rx = (Width * 1.0) / image.Width;
                double ry = (Height * 1.0) / image.Height;

                int imgWidth = rx <= ry ? Width : int.Parse(Math.Round(image.Width * ry, 0).ToString());
                int imgHeight = rx <= ry ? int.Parse(Math.Round(image.Height * rx, 0).ToString()) : Height;

                int x = (Width - imgWidth) / 2;
                int y = (Height - imgHeight) / 2;

                Image ThumbnailImage = bgimage.GetThumbnailImage(Width, Height, null, System.IntPtr.Zero);
                Graphics g = Graphics.FromImage(ThumbnailImage);
                g.DrawImage(image, x, y, imgWidth, imgHeight);
                g.Dispose();
                ThumbnailImage.Save(targetPath);
                image.Dispose();
                bgimage.Dispose();
                ThumbnailImage.Dispose();
                System.GC.Collect();
                return true;
            }
            catch
            {
                // Any failure, such as a missing source file or an unreadable image, is reported
                // only as false.
                return false;
            }
        }
         
    }
}
