// Stand-in for the maker's library SXCL, written from its callers: image scaling and cropping with System.Drawing, JPEG out.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace SXCL.IO
{
    public static class Picture
    {
        public enum PositionMode
        {
            Center
        }

        private static Image Load(byte[] image)
        {
            using (MemoryStream stream = new MemoryStream(image))
            using (Image source = Image.FromStream(stream))
                return new Bitmap(source);
        }

        private static byte[] Jpeg(Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        private static Graphics Canvas(Bitmap bitmap, Color background)
        {
            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.Clear(background);
            return graphics;
        }

        /// <summary>
        /// Rescales the image keeping its aspect ratio: with byShorterSide the shorter side becomes size
        /// (so a size x size crop can follow), otherwise the longer side does.
        /// </summary>
        public static byte[] ZoomImage(byte[] image, double size, bool byShorterSide)
        {
            using (Image source = Load(image))
            {
                double side = byShorterSide ? Math.Min(source.Width, source.Height) : Math.Max(source.Width, source.Height);
                double scale = size / side;
                int width = Math.Max(1, (int)Math.Round(source.Width * scale));
                int height = Math.Max(1, (int)Math.Round(source.Height * scale));
                using (Bitmap target = new Bitmap(width, height))
                {
                    using (Graphics graphics = Canvas(target, Color.White))
                        graphics.DrawImage(source, 0, 0, width, height);
                    return Jpeg(target);
                }
            }
        }

        /// <summary>Crops a width x height region whose top-left corner is (left, top); parts outside the image are white.</summary>
        public static byte[] CutImage(byte[] image, int top, int left, int width, int height)
        {
            using (Image source = Load(image))
            using (Bitmap target = new Bitmap(width, height))
            {
                using (Graphics graphics = Canvas(target, Color.White))
                    graphics.DrawImage(source, new Rectangle(0, 0, width, height), new Rectangle(left, top, width, height), GraphicsUnit.Pixel);
                return Jpeg(target);
            }
        }

        /// <summary>
        /// Fits the image (shrunk if needed, aspect kept) into a width x height canvas of colour background,
        /// placed as mode says; fill is painted under the image's own area (shows through transparency).
        /// </summary>
        public static byte[] CenterImage(byte[] image, int width, int height, string background, string fill, PositionMode mode)
        {
            using (Image source = Load(image))
            using (Bitmap target = new Bitmap(width, height))
            {
                double scale = Math.Min(1d, Math.Min((double)width / source.Width, (double)height / source.Height));
                int w = Math.Max(1, (int)Math.Round(source.Width * scale));
                int h = Math.Max(1, (int)Math.Round(source.Height * scale));
                Rectangle area = new Rectangle((width - w) / 2, (height - h) / 2, w, h);
                using (Graphics graphics = Canvas(target, ColorTranslator.FromHtml(background)))
                {
                    using (Brush brush = new SolidBrush(ColorTranslator.FromHtml(fill)))
                        graphics.FillRectangle(brush, area);
                    graphics.DrawImage(source, area);
                }
                return Jpeg(target);
            }
        }
    }
}
