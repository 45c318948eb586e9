/*
 * Extension method that copies the first three bands of a GDAL raster into an RGBA Avalonia
 * WriteableBitmap. It reads all three bands straight into the locked pixel buffer in a single
 * interleaved read. It then makes every pixel opaque.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using OSGeo.GDAL;
using Svg;
using System;
using System.IO.Compression;
using System.Net.Http; 
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BeltaBex.Helpers
{
    public static class GeoImageHelper
    {
        private const int DefaultDpi = 96;
        /// <summary>
        /// Band numbers 1, 2 and 3 are read as red, green and blue; constants may be used before
        /// their declaration.
        /// </summary>
        private static readonly int[] Bands = { RedChannel, GreenChannel, BlueChannel };

        private const int RedChannel = 1;
        private const int GreenChannel = 2;
        private const int BlueChannel = 3;
        private const int ChannelsCount = 4;

        public static unsafe WriteableBitmap CreateWriteableBitmap(this Dataset dataset)
        {
            // Rasters with fewer than three bands throw before any bitmap is allocated.
            if (dataset.RasterCount < Bands.Length) // RGB 
                throw new Exception("The provided dataset does not have the necessary number of bands for RGBA display.");

            var width = dataset.RasterXSize;
            var height = dataset.RasterYSize;
            var pixels = width * height;

            var writableBitmap = new WriteableBitmap(
              new PixelSize(width, height),
              new Vector(DefaultDpi, DefaultDpi),
              PixelFormat.Rgba8888,
              AlphaFormat.Unpremul);

            using (var buffer = writableBitmap.Lock())
            {
                // A pixel spacing of 4, a line spacing of width×4 and a band spacing of 1 place R,
                // G and B in the first three bytes of each four-byte pixel, leaving the fourth
                // byte for alpha.
                dataset.ReadRaster(0, 0, width, height, buffer.Address, width, height, DataType.GDT_Byte,
                    Bands.Length, Bands, ChannelsCount, width * ChannelsCount, 1);

                // Next few lines assume that the image is not semitransparent and set alpha to 255
                var span = MemoryMarshal.CreateSpan(ref Unsafe.AsRef<byte>(buffer.Address.ToPointer()), pixels * ChannelsCount);
                for (var i = 0; i < pixels; i++)
                {
                    // The alpha of pixel i sits at byte i×4+3, so pixel 2 has its alpha at byte
                    // 11.
                    span[i * ChannelsCount + 3] = 255;
                }
            }

            return writableBitmap;
        }
    }
}
