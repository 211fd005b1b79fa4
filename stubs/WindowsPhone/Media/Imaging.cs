// Stand-in of Silverlight's System.Windows.Media.Imaging (BitmapSource, BitmapImage, WriteableBitmap, SaveJpeg) and of
// Microsoft.Phone.PictureDecoder. JPEG is really decoded and encoded (NuGet JpegLibrary, pure C#), so Pixels holds the
// picture; a PNG only gives its size. Render draws nothing.
using System;
using System.Buffers;
using System.IO;
using System.Windows.Controls;
using JpegLibrary;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8, BackgroundCreation = 16 }

    public abstract class BitmapSource : ImageSource
    {
        // ARGB, row by row; the picture of a JPEG, all zero for a PNG.
        internal int[] pixels = new int[0];

        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        // As the phone: the whole stream from its start is the picture.
        public void SetSource(Stream streamSource)
        {
            if (streamSource.CanSeek) streamSource.Position = 0;
            MemoryStream ms = new MemoryStream();
            streamSource.CopyTo(ms);
            Load(ms.ToArray());
        }

        internal void Load(byte[] data)
        {
            int w, h;
            // Only a PNG's width and height are read, from its header chunk, and its pixels stay
            // zero; Silverlight decodes the whole picture. Any other data is taken as JPEG and
            // throws if it cannot be decoded.
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                pixels = new int[w * h];
            }
            else
                pixels = Jpeg.Decode(data, out w, out h);
            PixelWidth = w;
            PixelHeight = h;
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        Uri uriSource;

        public BitmapImage() { CreateOptions = BitmapCreateOptions.DelayCreation; }
        public BitmapImage(Uri uriSource) : this() { UriSource = uriSource; }

        public BitmapCreateOptions CreateOptions { get; set; }

        // An app file ("/icons/a/3.png") is read from the app's content; a missing or unreadable one leaves the
        // image empty, silently, as on the phone. Other addresses (http:, isostore:) are not fetched.
        public Uri UriSource
        {
            get { return uriSource; }
            set
            {
                uriSource = value;
                // (Not IsAbsoluteUri: on Linux "/icons/x.png" given as RelativeOrAbsolute is an absolute file Uri.)
                if (value == null || value.OriginalString.Contains(":")) return;
                string path = value.OriginalString.StartsWith("/") ? value.OriginalString : "/" + value.OriginalString;
                // The picture is read at once inside the setter, so PixelWidth and PixelHeight are
                // known as soon as the Uri is set; Silverlight loads it later and raises
                // ImageOpened or ImageFailed, which do not exist here.
                try
                {
                    using (Stream s = WindowsPhone.PhoneHost.OpenAppResource(path))
                        if (s != null) SetSource(s);
                }
                catch (Exception)
                {
                    pixels = new int[0];
                    PixelWidth = PixelHeight = 0;
                }
            }
        }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            pixels = (int[])source.pixels.Clone();
            if (pixels.Length != PixelWidth * PixelHeight) pixels = new int[PixelWidth * PixelHeight];
        }

        // The element's size (its Width and Height, or an Image's picture size). Nothing is drawn, except that an
        // Image's own picture is its content, so it is copied as it is (the transform is not applied).
        public WriteableBitmap(UIElement element, Transform transform)
        {
            FrameworkElement fe = element as FrameworkElement;
            Image image = element as Image;
            BitmapSource picture = image == null ? null : image.Source as BitmapSource;
            int w = picture == null ? 0 : picture.PixelWidth, h = picture == null ? 0 : picture.PixelHeight;
            if (fe != null && !double.IsNaN(fe.Width)) w = (int)fe.Width;
            if (fe != null && !double.IsNaN(fe.Height)) h = (int)fe.Height;
            PixelWidth = w;
            PixelHeight = h;
            pixels = new int[w * h];
            if (picture != null && picture.pixels.Length == picture.PixelWidth * picture.PixelHeight)
                for (int y = 0; y < Math.Min(h, picture.PixelHeight); y++)
                    Array.Copy(picture.pixels, y * picture.PixelWidth, pixels, y * w, Math.Min(w, picture.PixelWidth));
        }

        public int[] Pixels { get { return pixels; } }

        /// <summary>
        /// Empty: in Silverlight, Render draws the element into Pixels and Invalidate shows the
        /// changed pixels; here Pixels changes only when code writes to it.
        /// </summary>
        public void Render(UIElement element, Transform transform) { }

        public void Invalidate() { }
    }

    public static class Extensions
    {
        // Scaled to targetWidth x targetHeight (nearest pixel) when that is not the bitmap's size; alpha is ignored.
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            int[] src = bitmap.Pixels;
            int[] dst = src;
            if (targetWidth != bitmap.PixelWidth || targetHeight != bitmap.PixelHeight)
            {
                dst = new int[targetWidth * targetHeight];
                if (bitmap.PixelWidth > 0 && bitmap.PixelHeight > 0)
                    for (int y = 0; y < targetHeight; y++)
                        for (int x = 0; x < targetWidth; x++)
                            dst[y * targetWidth + x] = src[(int)((long)y * bitmap.PixelHeight / targetHeight) * bitmap.PixelWidth + (int)((long)x * bitmap.PixelWidth / targetWidth)];
            }
            byte[] jpeg = Jpeg.Encode(dst, targetWidth, targetHeight, quality);
            targetStream.Write(jpeg, 0, jpeg.Length);
        }
    }

    // Baseline JPEG through JpegLibrary: YCbCr (JFIF) to ARGB and back.
    internal static class Jpeg
    {
        internal static int[] Decode(byte[] data, out int width, out int height)
        {
            JpegDecoder decoder = new JpegDecoder();
            decoder.SetInput(data);
            decoder.Identify();
            width = decoder.Width;
            height = decoder.Height;
            int n = decoder.NumberOfComponents;
            if (width <= 0 || height <= 0 || (n != 1 && n != 3)) throw new InvalidOperationException("The image could not be decoded.");
            byte[] samples = new byte[width * height * n];
            decoder.SetOutputWriter(new SampleWriter(width, height, n, samples));
            decoder.Decode();

            int[] argb = new int[width * height];
            for (int i = 0; i < argb.Length; i++)
            {
                int r, g, b;
                if (n == 1)
                    r = g = b = samples[i];
                else
                {
                    double yy = samples[i * 3], cb = samples[i * 3 + 1] - 128, cr = samples[i * 3 + 2] - 128;
                    r = Clamp(yy + 1.402 * cr);
                    g = Clamp(yy - 0.344136 * cb - 0.714136 * cr);
                    b = Clamp(yy + 1.772 * cb);
                }
                argb[i] = unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b;
            }
            return argb;
        }

        internal static byte[] Encode(int[] argb, int width, int height, int quality)
        {
            byte[] samples = new byte[width * height * 3];
            for (int i = 0; i < width * height; i++)
            {
                int p = argb[i];
                double r = (p >> 16) & 0xFF, g = (p >> 8) & 0xFF, b = p & 0xFF;
                samples[i * 3] = (byte)Clamp(0.299 * r + 0.587 * g + 0.114 * b);
                samples[i * 3 + 1] = (byte)Clamp(-0.168736 * r - 0.331264 * g + 0.5 * b + 128);
                samples[i * 3 + 2] = (byte)Clamp(0.5 * r - 0.418688 * g - 0.081312 * b + 128);
            }
            quality = Math.Max(1, Math.Min(100, quality));
            JpegEncoder encoder = new JpegEncoder();
            encoder.SetQuantizationTable(JpegStandardQuantizationTable.ScaleByQuality(JpegStandardQuantizationTable.GetLuminanceTable(JpegElementPrecision.Precision8Bit, 0), quality));
            encoder.SetQuantizationTable(JpegStandardQuantizationTable.ScaleByQuality(JpegStandardQuantizationTable.GetChrominanceTable(JpegElementPrecision.Precision8Bit, 1), quality));
            encoder.SetHuffmanTable(true, 0, JpegStandardHuffmanEncodingTable.GetLuminanceDCTable());
            encoder.SetHuffmanTable(false, 0, JpegStandardHuffmanEncodingTable.GetLuminanceACTable());
            encoder.SetHuffmanTable(true, 1, JpegStandardHuffmanEncodingTable.GetChrominanceDCTable());
            encoder.SetHuffmanTable(false, 1, JpegStandardHuffmanEncodingTable.GetChrominanceACTable());
            encoder.AddComponent(0, 0, 0, 0, 1, 1);
            encoder.AddComponent(1, 1, 1, 1, 1, 1);
            encoder.AddComponent(2, 1, 1, 1, 1, 1);
            encoder.SetInputReader(new SampleReader(width, height, samples));
            ArrayBufferWriter<byte> output = new ArrayBufferWriter<byte>();
            encoder.SetOutput(output);
            encoder.Encode();
            return output.WrittenSpan.ToArray();
        }

        static int Clamp(double v) { return v < 0 ? 0 : v > 255 ? 255 : (int)(v + 0.5); }

        // Interleaved samples, n to a pixel, from the decoder's 8x8 blocks (already upsampled to image positions).
        sealed class SampleWriter : JpegBlockOutputWriter
        {
            readonly int width, height, n;
            readonly byte[] samples;

            public SampleWriter(int width, int height, int n, byte[] samples) { this.width = width; this.height = height; this.n = n; this.samples = samples; }

            public override void WriteBlock(ref short blockRef, int componentIndex, int x, int y)
            {
                int w = Math.Min(8, width - x), h = Math.Min(8, height - y);
                for (int j = 0; j < h; j++)
                    for (int i = 0; i < w; i++)
                    {
                        int v = System.Runtime.CompilerServices.Unsafe.Add(ref blockRef, j * 8 + i);
                        samples[((y + j) * width + x + i) * n + componentIndex] = (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
                    }
            }
        }

        // 8x8 blocks of one component for the encoder; past the edge the last row and column repeat.
        sealed class SampleReader : JpegBlockInputReader
        {
            readonly int width, height;
            readonly byte[] samples;

            public SampleReader(int width, int height, byte[] samples) { this.width = width; this.height = height; this.samples = samples; }

            public override int Width { get { return width; } }
            public override int Height { get { return height; } }

            public override void ReadBlock(ref short blockRef, int componentIndex, int x, int y)
            {
                for (int j = 0; j < 8; j++)
                    for (int i = 0; i < 8; i++)
                    {
                        int sx = Math.Min(x + i, width - 1), sy = Math.Min(y + j, height - 1);
                        System.Runtime.CompilerServices.Unsafe.Add(ref blockRef, j * 8 + i) = samples[(sy * width + sx) * 3 + componentIndex];
                    }
            }
        }
    }
}

namespace Microsoft.Phone
{
    using System.Windows.Media.Imaging;

    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            WriteableBitmap bitmap = new WriteableBitmap(0, 0);
            bitmap.SetSource(source);
            return bitmap;
        }
    }
}
