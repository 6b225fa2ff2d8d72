/*
 * Makes two rectangles share one aspect ratio by rewriting one of them through its ref parameter.
 * In On mode the source is cropped to the target's height-to-width ratio and centred. In Off mode
 * the target shrinks to the source's ratio and is centred inside its old bounds. Any other mode
 * leaves both unchanged.
 */
namespace App.Media {
    internal static class RectangleFitter {
        public static void FitRectangles(ref System.Drawing.Rectangle source, ref System.Drawing.Rectangle target, BinaryState mode) {
            if (mode != BinaryState.Off) {
                if (mode == BinaryState.On) {
                    double num = target.Height / (double)target.Width;
                    if (source.Height / (double)source.Width > num) {
                        // The source is taller than the target, so it keeps its full width and its
                        // height is cropped to Width * ratio.
                        source = new System.Drawing.Rectangle(source.X, (source.Height - (int)(source.Width * num)) / 2, source.Width, (int)(source.Width * num));
                        return;
                    }
                    // The source is as wide as or wider than the target, so it keeps its full
                    // height and its width is cropped to Height / ratio. Example: a 400x300 source
                    // (ratio 0.75) against a 200x200 target (ratio 1.0) gives width 300 and X =
                    // (400 - 300) / 2 = 50.
                    source = new System.Drawing.Rectangle((source.Width - (int)(source.Height / num)) / 2, source.Y, (int)(source.Height / num), source.Height);
                    return;
                }
            } else {
                double num2 = source.Height / (double)source.Width;
                if (num2 > target.Height / (double)target.Width) {
                    // The source is taller, so it fills the target's height and its width is
                    // scaled by target.Height / source.Height, centred horizontally.
                    num2 = target.Height / (double)source.Height;
                    target = new System.Drawing.Rectangle(target.X + (target.Width - (int)(source.Width * num2)) / 2, target.Y, (int)(source.Width * num2), target.Height);
                    return;
                }
                num2 = target.Width / (double)source.Width;
                // Example: a 400x300 source into a 200x200 target gives scale 0.5, height 150 and
                // a Y offset of (200 - 150) / 2 = 25.
                target = new System.Drawing.Rectangle(target.X, target.Y + (target.Height - (int)(source.Height * num2)) / 2, target.Width, (int)(source.Height * num2));
            }
        }
    }
}
