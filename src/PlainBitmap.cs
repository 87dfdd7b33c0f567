/*
 * Wraps an existing bitmap and takes ownership of it: the first Dispose call disposes the bitmap,
 * and later calls do nothing.
 */
using System.Drawing;

namespace CefSharpServer
{
    public class PlainBitmap : CefSharpShared.IBitmapContainer
    {
        private bool Disposed;

        public Bitmap Bitmap { get; }

        public PlainBitmap(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public void Dispose()
        {
            if (!Disposed)
            {
                Bitmap.Dispose();
                Disposed = true;
            }
        }
    }
}
