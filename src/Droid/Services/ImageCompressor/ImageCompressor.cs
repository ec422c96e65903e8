/*
 * Shrinks image bytes to JPEG at quality 50, with the longer side bounded by 1280 pixels. The
 * one-argument CompressImage decodes the full image and redraws it through ResizeBitmap onto a
 * canvas whose longer side is exactly 1280, so smaller images are enlarged. The two-argument
 * overload asks GetScaleFactor for a power-of-two sample size, so that decoding itself
 * downsamples. Its output can stay larger than 1280 on the longer side. Both return the encoded
 * JPEG bytes.
 */
using System.IO;
using System.Linq;
using Android.Graphics;

namespace Zalraria.Droid.Services.ImageCompressor
{
    public class ImageCompressor : Zalraria.Services.ImageCompressor.IImageCompressor
    {
        /// <summary>
        /// The bound, in pixels, for the longer image side.
        /// </summary>
        private readonly int IMAGE_MAX = 1280;

        public byte[] CompressImage(byte[] source)
        {
            // DecodeByteArray returns null for bytes it cannot decode, and reading Width then
            // throws.
            Bitmap btmp = BitmapFactory.DecodeByteArray(source, 0, source.Length);

            // The longer side becomes 1280 and the other side keeps the aspect ratio, truncated by
            // integer division. For example, 4000x3000 becomes 1280x960, 3000x4000 becomes
            // 960x1280, and 800x600 is enlarged to 1280x960.
            if (btmp.Width >= btmp.Height)
            {
                btmp = ResizeBitmap(btmp, IMAGE_MAX,
                       IMAGE_MAX * btmp.Height / btmp.Width);
            }
            else
            {
                btmp = ResizeBitmap(btmp, IMAGE_MAX * btmp.Width / btmp.Height,
                       IMAGE_MAX);
            }
            MemoryStream stream = new MemoryStream();
            btmp.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);

            return stream.ToArray();
        }

        /// <summary>
        /// Scales by the width ratio alone and centres the result vertically. Because the caller
        /// derived the height from the same aspect ratio, the vertical offset only absorbs
        /// rounding. For example, 4000x3000 into 1280x960 gives scale 0.32, a drawn height of 960
        /// and an offset of 0.
        /// </summary>
        private Bitmap ResizeBitmap(Bitmap originalImage, int widthToScale, int heightToScale)
        {
            Bitmap background = Bitmap.CreateBitmap(widthToScale, heightToScale, Bitmap.Config.Argb8888);

            float originalWidth = originalImage.Width;
            float originalHeight = originalImage.Height;

            Canvas canvas = new Canvas(background);

            float scale = background.Width / originalWidth;

            float xTranslation = 0.0f;
            float yTranslation = (background.Height - originalHeight * scale) / 2.0f;

            Matrix transformation = new Matrix();
            transformation.PostTranslate(xTranslation, yTranslation);
            // PreScale after PostTranslate makes the matrix scale each point first and then shift
            // it.
            transformation.PreScale(scale, scale);

            Paint paint = new Paint();
            // Bitmap filtering smooths the scaled pixels instead of using nearest-neighbour
            // sampling.
            paint.FilterBitmap = true;

            canvas.DrawBitmap(originalImage, transformation, paint);

            return background;
        }

        public byte[] CompressImage(byte[] source, bool es)
        {
            int factor = GetScaleFactor(source);
            Bitmap btmp;
            if (factor == 1)
            {
                btmp = BitmapFactory.DecodeByteArray(source, 0, source.Length);
            }
            else
            {
                BitmapFactory.Options options = new BitmapFactory.Options();
                // InSampleSize makes the decoder keep one pixel in every factor pixels along each
                // axis. A factor of 2 decodes 4000x3000 as 2000x1500.
                options.InSampleSize = factor;
                btmp = BitmapFactory.DecodeByteArray(source, 0, source.Length, options);
            }
            using (MemoryStream stream = new MemoryStream())
            {
                btmp.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                // The pixel memory is released once the JPEG is written. The bitmap must not be
                // used after this.
                btmp.Recycle();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Picks the largest power of two that still leaves the decoded image at least as large as
        /// the 1280-bound target. For example, 4000x3000 targets 1280x960: a factor of 2 gives
        /// 2000x1500, which still fits the target, but 4 would give 1000x750, so 2 is returned.
        /// </summary>
        public int GetScaleFactor(byte[] source)
        {
            BitmapFactory.Options opt = new BitmapFactory.Options();
            opt.InJustDecodeBounds = true;
            // With InJustDecodeBounds set, only the dimensions are read into opt and no pixels are
            // allocated.
            BitmapFactory.DecodeByteArray(source, 0, source.Length, opt);

            int imageWidth = opt.OutWidth;
            int imageHeight = opt.OutHeight;

            bool resizeNeeded = false;
            int targetWidth = 0;
            int targetHeight = 0;

            if (imageWidth >= imageHeight)
            {
                // Calc resize for width
                if (imageWidth > IMAGE_MAX)
                {
                    resizeNeeded = true;
                    targetWidth = IMAGE_MAX;
                    targetHeight = IMAGE_MAX * imageHeight / imageWidth;
                }
            }
            else
            {
                // Calc resize for height
                if (imageHeight > IMAGE_MAX)
                {
                    resizeNeeded = true;
                    targetHeight = IMAGE_MAX;
                    targetWidth = IMAGE_MAX * imageWidth / imageHeight;
                }
            }

            // Images whose longer side is within 1280 decode at full size.
            if (!resizeNeeded)
            {
                return 1;
            }

            int scale_factor = 1;
            while ((imageWidth / scale_factor / 2 >= targetWidth) && (imageHeight / scale_factor / 2 >= targetHeight))
            {
                scale_factor *= 2;
            }
            return scale_factor;
        }
    }
}
