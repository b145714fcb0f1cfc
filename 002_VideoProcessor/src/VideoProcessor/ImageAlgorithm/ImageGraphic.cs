/*
 * Builds a black-and-white change mask from two frames and counts its white pixels, which measures
 * how much differs between the frames.
 */
using Accord.Imaging.Filters;
using System.Drawing;
using System.Drawing.Imaging;

namespace Caltavio.VidSeg.VideoProcessor.ImageAlgorithm
{
    class ImageGraphic
    {
        /// <summary>
        /// The colour difference is eroded to drop isolated specks and reduced to 8-bit grey, then
        /// every pixel of 100 or more becomes white. The caller owns the returned bitmap.
        /// </summary>
        public static Bitmap MakeDifferenceBitmap(Bitmap one, Bitmap two)
        {
            Bitmap difference = new Difference(one).Apply(two);
            new Erosion().ApplyInPlace(difference);

            var colored = difference;
            difference = new Grayscale(0.2125, 0.7154, 0.0721).Apply(difference);
            colored.Dispose();

            new Threshold(100).ApplyInPlace(difference);

            return difference;
        }

        public static unsafe int CountWhite(Bitmap b)
        {
            int count = 0;
            // Lock the bitmap's bits.  
            BitmapData bmData = b.LockBits(new Rectangle(0, 0, b.Width, b.Height),
                                        ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
            int stride = bmData.Stride;
            byte* Scan0 = (byte*)bmData.Scan0.ToPointer();
            // Skips the padding at the end of each row, so width 10 with stride 12 skips 2 bytes
            // per row; any nonzero byte counts as white.
            int nOffset = stride - b.Width;
            int nWidth = b.Width;
            for (int y = 0; y < b.Height; y++)
            {
                for (int x = 0; x < nWidth; ++x)
                {
                    count += (*Scan0 == 0) ? 0 : 1;
                    ++Scan0;
                }
                Scan0 += nOffset;
            }
            b.UnlockBits(bmData);

            return count;
        }
    }
}
