using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace SoldeVan.Extension
{
    static class BitmapExtension
    {
        /// <summary>
        /// The HBITMAP from GetHbitmap is never freed here.
        /// </summary>
        public static BitmapSource GetBitmapSource(this Bitmap bitmap)
        {
            var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                bitmap.GetHbitmap(),
                System.IntPtr.Zero,
                System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            return bitmapSource;
        }
    }
}
