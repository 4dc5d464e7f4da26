/*
 * Checks CDrawing's image and icon loading and disposal, and CArgbImage's conversion of raw byte
 * buffers into bitmaps. Image files are written with System.Drawing into a fresh test folder. The
 * icon file is assembled in memory by IconFile. Failure paths return the caller's fallback, or
 * null, and some log an error that LogCapture picks up.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace SystemCore.Tests
{
    public class CDrawingTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder; names are
        /// appended to it directly.
        /// </summary>
        private readonly string folder = TestFolder.Create();

        /// <summary>A 1x1 32-bit icon file, written byte by byte.</summary>
        private static byte[] IconFile()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((short)0); writer.Write((short)1); writer.Write((short)1);          // header: one icon
            writer.Write((byte)1); writer.Write((byte)1); writer.Write((short)0);            // 1x1, no palette
            writer.Write((short)1); writer.Write((short)32); writer.Write(48); writer.Write(22);
            writer.Write(40); writer.Write(1); writer.Write(2); writer.Write((short)1); writer.Write((short)32);
            writer.Write(0); writer.Write(8); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0);
            writer.Write(new byte[] { 0x30, 0x20, 0x10, 0xFF });                               // BGRA pixel
            writer.Write(0);                                                                   // AND mask row
            return stream.ToArray();
        }

        [Fact]
        public void ImagesAndIconsLoadWithAFallback()
        {
            string png = folder + "red.png";
            using (var bitmap = new Bitmap(3, 2))
            {
                bitmap.SetPixel(1, 1, Color.Red);
                bitmap.Save(png, ImageFormat.Png);
            }
            var fallback = new Bitmap(1, 1) { Tag = "shared" };

            Image image = CDrawing.LoadImage(png, fallback);
            Assert.Equal(new Size(3, 2), image.Size);
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)image).GetPixel(1, 1).ToArgb());
            // A loaded image carries itself as its Tag, and loading clears the fallback's Tag, so
            // the two can be told apart when they are disposed.
            Assert.Same(image, image.Tag);
            Assert.Null(fallback.Tag);
            CDrawing.DisposeImage(image);
            // A disposed GDI+ image throws ArgumentException when its size is read, which shows
            // the self-tagged image was really released.
            Assert.Throws<ArgumentException>(() => image.Width);

            Assert.Same(fallback, CDrawing.LoadImage(folder + "missing.png", fallback));
            Image untagged = CDrawing.LoadImage(png, null, false);
            Assert.Null(untagged.Tag);
            CDrawing.DisposeImage(untagged);
            // The untagged image still reports its width after DisposeImage, so only a self-tagged
            // image is released by the one-argument call.
            Assert.Equal(3, untagged.Width);
            CDrawing.DisposeImage(untagged, false);
            CDrawing.DisposeImage(fallback);
            // The fallback's Tag was cleared by LoadImage, so DisposeImage leaves the fallback
            // usable.
            Assert.Equal(1, fallback.Width);

            File.WriteAllText(folder + "bad.png", "not an image");
            LogCapture.Take();
            // A file with image text that is not an image gives the fallback and logs an error,
            // while a missing file above gives the fallback silently.
            Assert.Same(fallback, CDrawing.LoadImage(folder + "bad.png", fallback));
            Assert.True(LogCapture.TookError());

            string ico = folder + "app.ico";
            File.WriteAllBytes(ico, IconFile());
            Icon icon = CDrawing.LoadIcon(ico);
            Assert.Equal(new Size(1, 1), icon.Size);
            CDrawing.DisposeIcon(icon);
            var defaultIcon = new Icon(ico);
            Assert.Same(defaultIcon, CDrawing.LoadIcon(folder + "missing.ico", defaultIcon));
            Assert.Same(defaultIcon, CDrawing.LoadIcon(folder + "bad.png", defaultIcon));
            // An empty path with no default icon gives null.
            Assert.Null(CDrawing.LoadIcon(""));
        }

        [Fact]
        public void BitmapsFromRawChannelBuffers()
        {
            var rgb = new CArgbImage(2, 2);
            // Two by two pixels at three bytes each, with no alpha, gives 12 bytes.
            Assert.Equal(12, rgb.GetLength());
            // Pixel (1, 0) and pixel (0, 1): the buffer is row by row.
            Array.Copy(new byte[] { 10, 20, 30 }, 0, rgb.Buffer, 3, 3);
            // Pixel (0, 1) starts at (1 * 2 + 0) * 3 = 6 and pixel (1, 0) at 3, so rows are stored
            // without padding.
            Array.Copy(new byte[] { 40, 50, 60 }, 0, rgb.Buffer, 6, 3);
            Bitmap bitmap = rgb.CreateImage();
            Assert.Same(bitmap, rgb.Bitmap);
            Assert.Equal(Color.FromArgb(10, 20, 30), bitmap.GetPixel(1, 0));
            Assert.Equal(Color.FromArgb(40, 50, 60), bitmap.GetPixel(0, 1));
            // The order arguments say which channel each byte holds, so reading 10, 20, 30 as
            // blue, green and red gives red 30, green 20, blue 10.
            Assert.Equal(Color.FromArgb(30, 20, 10), rgb.CreateImage(TArgbBitOrder.Blue, TArgbBitOrder.Green, TArgbBitOrder.Red).GetPixel(1, 0));

            // The true argument adds an alpha byte to each pixel, which the four-part order below
            // reads as 128.
            var argb = new CArgbImage(new Size(1, 1), true);
            Array.Copy(new byte[] { 1, 2, 3, 128 }, argb.Buffer, 4);
            Assert.Equal(Color.FromArgb(128, 1, 2, 3), argb.CreateImage(TArgbBitOrder.Red, TArgbBitOrder.Green, TArgbBitOrder.Blue, TArgbBitOrder.Alpha).GetPixel(0, 0));
            // Without alpha the fourth byte stays unread on an RGB buffer.
            Assert.Equal(255, rgb.CreateImage(TArgbBitOrder.Red, TArgbBitOrder.Green, TArgbBitOrder.Blue, TArgbBitOrder.Alpha).GetPixel(1, 0).A);

            // The buffer's address holds through a collection, which moves an unpinned new buffer.
            // It is kept on the heap only, where it pins nothing itself.
            var pinned = new CArgbImage(2, 2);
            long[] address = new long[1];
            new Action(() => address[0] = (long)pinned.GetBufferPtr())();
            GC.Collect();
            // GetBufferPtr has to return the same address after the full collection; native code
            // that holds the pointer relies on this.
            Assert.Equal(address[0], (long)pinned.GetBufferPtr());

            rgb.Clear();
            // Clear drops the buffer, so there is nothing to build an image from.
            Assert.Null(rgb.CreateImage());
            Assert.False(rgb.CreateBuffer(0, 1));
            // An image built with 16 as its third constructor argument gives no bitmap.
            Assert.Null(new CArgbImage(2, 2, 16).CreateImage());
        }

        [Fact]
        public void BitmapsFromPixelFormatBytes()
        {
            // Two 24-bit pixels in BGR order: a row of 6 bytes padded to a stride of 8.
            byte[] row = { 255, 0, 0, 0, 0, 255, 0, 0 };
            Bitmap bitmap = CArgbImage.CreateImage(2, 1, PixelFormat.Format24bppRgb, row);
            // The first three bytes 255, 0, 0 are read as blue, green, red, so pixel 0 is pure
            // blue and pixel 1 is pure red.
            Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(1, 0).ToArgb());

            var raw = new CArgbImage(new Size(1, 1), 4);
            Array.Copy(new byte[] { 0, 255, 0, 255 }, raw.Buffer, 4);
            // Format32bppArgb takes bytes in blue, green, red, alpha order, so 0, 255, 0, 255 is
            // opaque green, which is Color.Lime.
            Assert.Equal(Color.Lime.ToArgb(), raw.CreateImage(PixelFormat.Format32bppArgb).GetPixel(0, 0).ToArgb());

            // The callback gets a pointer to the bitmap's pixel memory and writes one ARGB value
            // there; returning true keeps the bitmap.
            Bitmap filled = CArgbImage.CreateImage(1, 1, PixelFormat.Format32bppArgb, (IntPtr pointer) => { Marshal.WriteInt32(pointer, Color.Yellow.ToArgb()); return true; });
            Assert.Equal(Color.Yellow.ToArgb(), filled.GetPixel(0, 0).ToArgb());
            Assert.Null(CArgbImage.CreateImage(1, 1, PixelFormat.Format32bppArgb, (IntPtr pointer) => false));
            // A callback that returns false or throws gives null, and so does a zero width.
            Assert.Null(CArgbImage.CreateImage(1, 1, PixelFormat.Format32bppArgb, (Func<IntPtr, bool>)(p => { throw new InvalidOperationException(); })));
            Assert.Null(CArgbImage.CreateImage(0, 1, PixelFormat.Format32bppArgb, row));
        }
    }
}
