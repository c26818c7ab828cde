/*
 * Recognises an image format from its leading bytes and uses it to accept or reject raw image
 * data. IsValidImage wraps the bytes in a stream and asks GetImageFormat for the format. It
 * accepts anything but unknown and logs GIF and TIFF. GetImageFormat tests the bytes it reads
 * against each signature in a fixed order.
 */
using System.IO;
using System.Linq;
using System.Text;
using Serilog;

namespace NorveNex.Models.Utility
{
    public class ImageUtilities
    {
        public static bool IsValidImage(byte[] bytes)
        {
            // Any exception, including null input rejected by the MemoryStream constructor, counts
            // as not an image.
            try
            {
                using (var ms = new MemoryStream(bytes))
                {
                    var format = GetImageFormat(ms);

                    if (format == ImageFormat.unknown)
                        return false;

                    // RX-975
                    if (format == ImageFormat.gif || format == ImageFormat.tiff)
                        Log.Information(
                            "A user has sent a {format} formatted image message or opened one in the attachment viewer.",
                            format);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads from the stream's current position and leaves it up to four bytes further on, so a
        /// caller that reuses the stream must rewind it.
        /// </summary>
        public static ImageFormat GetImageFormat(Stream stream)
        {
            var bmp = Encoding.ASCII.GetBytes("BM");  // BMP
            var gif = Encoding.ASCII.GetBytes("GIF"); // GIF
            var png = new byte[] {137, 80, 78, 71}; // PNG
            var tiffLE = new byte[] {73, 73, 42}; // TIFF LE
            var tiffBE = new byte[] {77, 77, 0, 42}; // TIFF BI
            var jpeg = new byte[] {255, 216, 255}; // jpeg
            var jpeg2 = new byte[] {255, 216, 255, 225}; // jpeg

            var bytes = new byte[4];
            // Read may fill fewer than four bytes, and the unfilled positions stay zero and are
            // still compared.
            stream.Read(bytes, 0, bytes.Length);

            // Each check compares only as many leading bytes as its signature has, so BMP is
            // decided on two bytes and the four-byte signatures on all four, and the first match
            // wins.
            if (bmp.SequenceEqual(bytes.Take(bmp.Length)))
                return ImageFormat.bmp;

            if (gif.SequenceEqual(bytes.Take(gif.Length)))
                return ImageFormat.gif;

            if (png.SequenceEqual(bytes.Take(png.Length)))
                return ImageFormat.png;

            if (tiffLE.SequenceEqual(bytes.Take(tiffLE.Length)))
                return ImageFormat.tiff;

            if (tiffBE.SequenceEqual(bytes.Take(tiffBE.Length)))
                return ImageFormat.tiff;

            // The first JPEG signature covers only the start-of-image marker and the next marker's
            // prefix, so a JPEG matches whatever its fourth byte is.
            if (jpeg.SequenceEqual(bytes.Take(jpeg.Length)))
                return ImageFormat.jpeg;

            if (jpeg2.SequenceEqual(bytes.Take(jpeg2.Length)))
                return ImageFormat.jpeg;

            return ImageFormat.unknown;
        }

        /// <summary>
        /// unknown is returned when no signature matches, and it is the only value IsValidImage
        /// rejects.
        /// </summary>
        public enum ImageFormat
        {
            bmp,
            jpeg,
            gif,
            tiff,
            png,
            unknown
        }
    }
}
