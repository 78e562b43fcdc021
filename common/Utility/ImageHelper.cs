using System.IO;
using System.Windows.Media.Imaging;

namespace Pro.Common.Utility
{
    public static class ImageHelper
    {
        /// <summary>
        /// Decodes image bytes in any format WPF reads; the image is loaded at once and frozen, so
        /// it can be used from any thread.
        /// </summary>
        public static BitmapSource ToBitmapSource(byte[] imageBytes)
        {
            using (var stream = new MemoryStream(imageBytes))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
