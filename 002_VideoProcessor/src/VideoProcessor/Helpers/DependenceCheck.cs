/*
 * Touches the imaging, JSON and logging libraries once each: it erodes a small bitmap, serializes
 * a string and writes a debug log. Any exception is rethrown as an ApplicationException, so a
 * broken installation fails early.
 */
using Accord.Imaging.Filters;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Caltavio.VidSeg.VideoProcessor.Helpers
{
    public class DependenceCheck
    {
        public static void EnsureDependence()
        {
            try
            {
                using (Bitmap bmp = new Bitmap(10, 10, PixelFormat.Format24bppRgb))
                {
                    new Erosion().ApplyInPlace(bmp);
                }
                JsonConvert.SerializeObject("hello");
                Log.Logger.Debug("try log as dependence check");
            }
            catch (Exception e)
            {
                throw new ApplicationException($"failed to ensure dependence, ensure you have right installation", e);
            }
        }
    }
}
