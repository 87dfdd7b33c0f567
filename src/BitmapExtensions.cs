using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace CefSharpServer
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Always encodes as PNG, whatever the bitmap's source format.
        /// </summary>
        public static string ToBase64(this Bitmap bitmap)
        {
            string answer;
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                var bytes = stream.ToArray();
                answer = System.Convert.ToBase64String(bytes);
            }
            return answer;
        }
    }
}
