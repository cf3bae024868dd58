/*
 * Helpers that turn either a relative image path or a System.Drawing bitmap into a WPF image
 * source.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ZalreRia.ElriNor.Helpers
{
    public static class BitmapUtil
    {
        public static BitmapImage BitmapImageFromRelPath(string imgPath)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The string must be a relative URI, so an absolute path such as a drive path throws
            // UriFormatException here.
            bitmap.UriSource = new Uri(imgPath, UriKind.Relative);
            bitmap.EndInit();
            return bitmap;
        }
        public static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("gdi32")]
            private static extern int DeleteObject(IntPtr o);

            /// <summary>
            /// GetHbitmap creates a new GDI bitmap handle that the caller must free. The handle is
            /// deleted in finally, so it is released even when the conversion throws.
            /// Int32Rect.Empty converts the whole bitmap.
            /// </summary>
            public static BitmapSource LoadBitmap(System.Drawing.Bitmap source)
            {
                IntPtr ip = source.GetHbitmap();
                BitmapSource bs = null;
                try
                {
                    bs = Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(ip);
                }

                return bs;
            }
        }
    }
}
