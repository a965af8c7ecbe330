/*
 * Decodes image bytes into a frozen WPF BitmapImage and returns null for null or empty input.
 * Freezing makes the result read-only and usable from any thread.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace Privivia.ObdeRex.Domain.Entities.Shared;

    public static class DomainHelper
    {
        public static BitmapImage? LoadBitmapImage(byte[] imageData, bool closeStream = true)
        {
            if (imageData == null || imageData.Length == 0) return null;
            var image = new BitmapImage();
            var mem = new MemoryStream(imageData)
            {
                Position = 0
            };
            image.BeginInit();
            image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            // OnLoad decodes everything during EndInit, which is what lets the stream be closed
            // right after.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = null;
            image.StreamSource = mem;
            image.EndInit();
            if (closeStream)
            {
                mem.Close();
            }

            image.Freeze();
            return image;
        }
    }
