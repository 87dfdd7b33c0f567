/*
 * Encodes a bitmap as PNG into a memory stream and returns those bytes as a Base64 string.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CefSharpServer
{
    public static class BitmapExtensions
    {
        public static string ToBase64(this Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // PNG is used whatever format the bitmap came from, so no pixels are lost in the
                // encoding.
                bitmap.Save(stream, ImageFormat.Png);
                return System.Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
