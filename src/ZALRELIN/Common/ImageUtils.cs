using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ZALRELIN.Common
{
    /// <summary>
    /// How an image is fitted into a size: Zoom keeps its proportions and fits it inside.
    /// </summary>
    public enum StretchSizeMode
    {
        Zoom,
    }

    public static class ImageUtils
    {
        /// <summary>
        /// A new image of the given image fitted into size; a smaller image is enlarged only when enlarge is set.
        /// </summary>
        public static Image StretchImage(Image image, Size size, StretchSizeMode mode, bool enlarge)
        {
            double scale = Math.Min((double)size.Width / image.Width, (double)size.Height / image.Height);
            if (!enlarge)
            {
                scale = Math.Min(scale, 1d);
            }
            int width = Math.Max(1, (int)Math.Round(image.Width * scale));
            int height = Math.Max(1, (int)Math.Round(image.Height * scale));
            Bitmap result = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return result;
        }
    }
}
