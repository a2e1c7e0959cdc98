// Stand-in for the maker's library SXCL, written from its callers: draws a plain file-type icon for an extension.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SXCL.IO
{
    public static class Symbol
    {
        /// <summary>
        /// Draws a page-shaped icon (32x32 when large, else 16x16) labelled with the file's extension and saves
        /// it as JPEG to savePath. Never throws; false when the icon could not be made.
        /// </summary>
        public static bool IconByExtension(string fileName, bool large, string savePath)
        {
            try
            {
                int size = large ? 32 : 16;
                string name = fileName ?? string.Empty;
                int dot = name.LastIndexOf('.');
                string extension = dot < 0 ? string.Empty : name.Substring(dot + 1).ToUpperInvariant();
                if (extension.Length > 4) extension = extension.Substring(0, 4);
                string path = (savePath ?? string.Empty).Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                using (Bitmap bitmap = new Bitmap(size, size))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.White);
                        int margin = size / 8, fold = size / 4;
                        Point[] page =
                        {
                            new Point(margin, 0), new Point(size - margin - fold, 0), new Point(size - margin - 1, fold),
                            new Point(size - margin - 1, size - 1), new Point(margin, size - 1)
                        };
                        graphics.FillPolygon(Brushes.WhiteSmoke, page);
                        graphics.DrawPolygon(Pens.Gray, page);
                        graphics.DrawLine(Pens.Gray, size - margin - fold, 0, size - margin - fold, fold);
                        graphics.DrawLine(Pens.Gray, size - margin - fold, fold, size - margin - 1, fold);
                        if (extension.Length > 0)
                        {
                            try
                            {
                                float em = large ? (extension.Length > 3 ? 6.5f : 8f) : (extension.Length > 3 ? 3.5f : 4.5f);
                                using (Font font = new Font(FontFamily.GenericSansSerif, em, FontStyle.Bold, GraphicsUnit.Pixel))
                                using (StringFormat format = new StringFormat())
                                {
                                    format.Alignment = StringAlignment.Center;
                                    format.LineAlignment = StringAlignment.Center;
                                    graphics.FillRectangle(Brushes.SteelBlue, 0, size / 2 - size / 6, size, size / 3 + 1);
                                    graphics.DrawString(extension, font, Brushes.White, new RectangleF(0, size / 2 - size / 6, size, size / 3 + 1), format);
                                }
                            }
                            catch { }
                        }
                    }
                    bitmap.Save(path, ImageFormat.Jpeg);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
