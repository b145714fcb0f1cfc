/*
 * Compares two bitmaps by a perceptual hash. Each image is scaled to 32x32 greyscale, and only the
 * 8x8 lowest frequencies of a two-dimensional cosine transform are computed. Each of those 64
 * coefficients becomes one bit, set when it lies above a median. Similarity hashes both images and
 * scores the share of bit positions where they agree.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace Caltavio.VidSeg.VideoProcessor.ImageAlgorithm
{
    /// <summary>
    /// Perceptual hash (pHash): greyscale 32x32, DCT, the 8x8 lowest frequencies compared with their median.
    /// </summary>
    internal static class ImageHashing
    {
        private const int Size = 32;
        private const int HashSize = 8;

        /// <summary>
        /// Share of equal bits of the two images' perceptual hashes, 1.0 for the same image.
        /// </summary>
        public static double Similarity(Bitmap a, Bitmap b)
        {
            var ha = Hash(a);
            var hb = Hash(b);
            // Both hashes always hold 64 bits, so for example 48 matching bits give 48 / 64 =
            // 0.75.
            return ha.Zip(hb, (x, y) => x == y).Count(eq => eq) / (double)ha.Length;
        }

        private static bool[] Hash(Bitmap image)
        {
            var grey = new double[Size, Size];
            using (var small = new Bitmap(Size, Size))
            {
                using (var g = Graphics.FromImage(small))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    g.DrawImage(image, 0, 0, Size, Size);
                }
                for (int y = 0; y < Size; y++)
                {
                    for (int x = 0; x < Size; x++)
                    {
                        var c = small.GetPixel(x, y);
                        // The luma weights sum to 1.0, so each grey value stays within 0..255.
                        grey[y, x] = 0.299 * c.R + 0.587 * c.G + 0.114 * c.B;
                    }
                }
            }

            var dct = new double[HashSize * HashSize];
            for (int v = 0; v < HashSize; v++)
            {
                for (int u = 0; u < HashSize; u++)
                {
                    double sum = 0;
                    for (int y = 0; y < Size; y++)
                    {
                        for (int x = 0; x < Size; x++)
                        {
                            // The transform is summed without normalisation factors. Only u and v
                            // below 8 are computed, so this is 64 sums of 1024 terms each.
                            sum += grey[y, x]
                                * Math.Cos((2 * x + 1) * u * Math.PI / (2 * Size))
                                * Math.Cos((2 * y + 1) * v * Math.PI / (2 * Size));
                        }
                    }
                    dct[v * HashSize + u] = sum;
                }
            }

            // Skip(1) leaves out the DC term at index 0, which carries the mean brightness,
            // leaving 63 values. ElementAt((64 - 1) / 2), that is 31, picks the middle one of
            // those 63 once sorted.
            var median = dct.Skip(1).OrderBy(d => d).ElementAt((dct.Length - 1) / 2);
            // The DC term still yields a bit here. The comparison is strict, so a coefficient
            // equal to the median gives false.
            return dct.Select(d => d > median).ToArray();
        }
    }
}
