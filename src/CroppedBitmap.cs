/*
 * Holds a cropped copy of a bitmap together with its source bitmap and disposes both. The copy
 * keeps the source's pixel format, and the flag makes a second Dispose call do nothing.
 */
using System.Drawing;

namespace CefSharpServer
{
    public class CroppedBitmap : CefSharpShared.IBitmapContainer
    {
        private bool Disposed;

        private readonly Bitmap Original;

        public Bitmap Bitmap { get; }

        public CroppedBitmap(Bitmap original, Rectangle rectangle)
        {
            Original = original;
            Bitmap = original.Clone(rectangle, original.PixelFormat);
        }

        public void Dispose()
        {
            if (!Disposed)
            {
                Original.Dispose();
                Bitmap.Dispose();
                Disposed = true;
            }
        }
    }
}
