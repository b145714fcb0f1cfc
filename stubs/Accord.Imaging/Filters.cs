// Stand-in for Accord.Imaging.Filters (the Accord.Imaging package is not served here).
// Only the filters and members that Caltavio.VidSeg.VideoProcessor calls, on 8bpp and 24/32bpp images.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Accord.Imaging.Filters
{
    internal static class Pixels
    {
        public static byte[] Read(Bitmap image, out int stride)
        {
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, image.PixelFormat);
            stride = data.Stride;
            var bytes = new byte[stride * image.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            image.UnlockBits(data);
            return bytes;
        }

        public static void Write(Bitmap image, byte[] bytes)
        {
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, image.PixelFormat);
            Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            image.UnlockBits(data);
        }

        public static int BytesPerPixel(Bitmap image) => Image.GetPixelFormatSize(image.PixelFormat) / 8;
    }

    /// <summary>Per-channel absolute difference between the overlay and an image of the same size and format.</summary>
    public class Difference
    {
        private readonly Bitmap overlay;

        public Difference(Bitmap overlay) => this.overlay = overlay;

        public Bitmap Apply(Bitmap image)
        {
            if (image.Size != overlay.Size || image.PixelFormat != overlay.PixelFormat)
                throw new ArgumentException("Overlay must have the same size and pixel format as the image.");
            var a = Pixels.Read(image, out _);
            var b = Pixels.Read(overlay, out _);
            for (int i = 0; i < a.Length; i++)
                a[i] = (byte)Math.Abs(a[i] - b[i]);
            var result = new Bitmap(image.Width, image.Height, image.PixelFormat);
            if (image.PixelFormat == PixelFormat.Format8bppIndexed)
                result.Palette = image.Palette;
            Pixels.Write(result, a);
            return result;
        }
    }

    /// <summary>Erosion with a 3x3 square: each channel becomes the minimum of its neighbourhood.</summary>
    public class Erosion
    {
        public void ApplyInPlace(Bitmap image)
        {
            var src = Pixels.Read(image, out int stride);
            var dst = (byte[])src.Clone();
            int bpp = Pixels.BytesPerPixel(image), w = image.Width, h = image.Height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < bpp; c++)
                    {
                        byte min = byte.MaxValue;
                        for (int dy = Math.Max(0, y - 1); dy <= Math.Min(h - 1, y + 1); dy++)
                            for (int dx = Math.Max(0, x - 1); dx <= Math.Min(w - 1, x + 1); dx++)
                                min = Math.Min(min, src[dy * stride + dx * bpp + c]);
                        dst[y * stride + x * bpp + c] = min;
                    }
            Pixels.Write(image, dst);
        }
    }

    /// <summary>Weighted sum of the red, green and blue channels into a new 8bpp image with a grey palette.</summary>
    public class Grayscale
    {
        private readonly double red, green, blue;

        public Grayscale(double cr, double cg, double cb)
        {
            red = cr;
            green = cg;
            blue = cb;
        }

        /// <summary>
        /// There is no pixel-format check: any image is read as blue, green and red at byte offsets
        /// 0, 1 and 2. Accord's Grayscale throws UnsupportedImageFormatException for formats it
        /// does not take, such as 8bpp indexed.
        /// </summary>
        public Bitmap Apply(Bitmap image)
        {
            var src = Pixels.Read(image, out int stride);
            int bpp = Pixels.BytesPerPixel(image), w = image.Width, h = image.Height;
            var result = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            var palette = result.Palette;
            for (int i = 0; i < 256; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            result.Palette = palette;
            var dst = Pixels.Read(result, out int dstStride);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int p = y * stride + x * bpp;
                    dst[y * dstStride + x] = (byte)Math.Min(255, red * src[p + 2] + green * src[p + 1] + blue * src[p]);
                }
            Pixels.Write(result, dst);
            return result;
        }
    }

    /// <summary>Binarization of an 8bpp image: 255 where a value reaches the threshold, else 0.</summary>
    public class Threshold
    {
        private readonly int threshold;

        public Threshold(int threshold) => this.threshold = threshold;

        /// <summary>
        /// Every byte is thresholded whatever the pixel format. Accord's Threshold accepts only
        /// grayscale images and throws UnsupportedImageFormatException for colour formats.
        /// </summary>
        public void ApplyInPlace(Bitmap image)
        {
            var bytes = Pixels.Read(image, out _);
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = bytes[i] >= threshold ? byte.MaxValue : byte.MinValue;
            Pixels.Write(image, bytes);
        }
    }
}
