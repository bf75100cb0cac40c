/*
 * Scales an image to fill a target size. The source is scaled by the larger of the width and
 * height ratios, drawn at the top-left over white, and anything past the right or bottom edge is
 * cut off.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DraneBex.Helpers
{
    public class ImageHelper
    {
        const string TAG = "ImageHelper";

        public static Image ResizeImage(Image source, Size sizeNew)
        {
            Image image = null;
            Graphics g = null;

            try
            {
                image = new Bitmap(sizeNew.Width, sizeNew.Height);

                g = Graphics.FromImage(image);
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;

                double scaleWidth = ((double)sizeNew.Width / (double)source.Width);
                double scaleHeight = ((double)sizeNew.Height / (double)source.Height);

                // Taking the larger ratio covers the whole target. For example, 200×100 into
                // 100×100 gives ratios 0.5 and 1.0, so the image is drawn at 200×100 and its right
                // half is cropped.
                double scale = scaleWidth < scaleHeight ? scaleHeight : scaleWidth;

                int width = Convert.ToInt32(source.Width * scale);
                int height = Convert.ToInt32(source.Height * scale);

                int destX = 0;
                int destY = 0;

                g.Clear(Color.White);
                g.DrawImage(source, destX, destY, width, height);
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown, so the caller may get an unpainted bitmap, or
                // null if the Bitmap constructor failed.
                Log.e(TAG, "ResizeImage() failed", ex);
            }
            finally
            {
                if (g != null)
                    g.Dispose();
            }
            return image;
        }
    }
}
