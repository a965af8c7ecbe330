/*
 * Extension helpers that turn a packed int into a System.Drawing color and save a bitmap as PNG
 * into a new stream.
 */
using System.Drawing.Imaging;
using System.IO;
using Image = System.Drawing.Image;
using Color = System.Drawing.Color;

namespace Privivia.ObdeRex.Domain.Entities.Shared;

public static class Extensions
{
    public static global::System.Drawing.Color ToMediaColor(this int argb)
    {
        var array = BitConverter.GetBytes(argb);
        return Color.FromArgb(array[3], array[2], array[1], array[0]);
    }

    public static Color ToDrawingColor(this int argb)
    {
        var array = BitConverter.GetBytes(argb);
        return Color.FromArgb(array[3], array[2], array[1], array[0]);
    }

    public static Stream ToMemoryStream(this global::System.Drawing.Bitmap b)
    {
        Stream stream = new MemoryStream();
        b.Save(stream, ImageFormat.Png);
        // Rewinds after the save so readers get the PNG from its first byte; disposing the stream
        // is the caller's job.
        stream.Position = 0L;
        return stream;
    }
}
