/*
 * Holds an image as a byte buffer and turns it into a System.Drawing Bitmap. CreateBuffer sizes
 * the buffer either as packed 3- or 4-byte pixels or as a raw block of a given length, and callers
 * fill it directly or through the pinned pointer from GetBufferPtr. The instance CreateImage
 * overloads then build a bitmap either pixel by pixel with a chosen channel order, or by copying
 * the whole buffer into locked bitmap memory through the static CreateImage overloads. Replacing
 * or clearing the buffer releases the pin and disposes the held bitmap, so a new CreateBuffer
 * invalidates earlier pointers and the image in Bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SystemCore
{
    public class CArgbImage
    {
        /// <summary>
        /// Bytes per pixel for packed red, green and blue; one more is added when the buffer
        /// carries alpha.
        /// </summary>
        private const int DefaultBitSize = 3; // RGB

        public Size Size { get; private set; } = new Size(0, 0);

        public byte DefaultAlpha { get; set; } = 255;

        public byte[] Buffer { get; private set; } = new byte[0];

        /// <summary>
        /// Bytes per pixel: 3 or 4 for packed pixels, and 0 for a raw buffer made with an explicit
        /// size or after Clear.
        /// </summary>
        private int bitSize;

        /// <summary>
        /// Set only by the channel-order CreateImage; the next CreateImage, CreateBuffer or Clear
        /// disposes it, so callers should not keep using it after those calls.
        /// </summary>
        private Bitmap bitmap;

        // Pins Buffer while a pointer to it is handed out, so the garbage collector cannot move it.
        private GCHandle bufferHandle;

        public CArgbImage()
        {

        }

        /// <summary>
        /// Releases the pin if the buffer was never replaced or cleared, so the array does not stay
        /// pinned after the object is gone.
        /// </summary>
        ~CArgbImage()
        {
            this.FreeBufferPtr();
        }

        public CArgbImage(Size size, bool hasAlpha = false)
        {
            CreateBuffer(size.Width, size.Height, hasAlpha, 0);
        }

        public CArgbImage(Size size, int bufferSize)
        {
            CreateBuffer(size.Width, size.Height, false, bufferSize);
        }

        public CArgbImage(int width, int height, bool hasAlpha = false)
        {
            CreateBuffer(width, height, hasAlpha, 0);
        }

        public CArgbImage(int width, int height, int bufferSize)
        {
            CreateBuffer(width, height, false, bufferSize);
        }

        public bool IsValidSize { get => this.Size.Width > 0 && this.Size.Height > 0; }

        public bool IsValidBuffer { get => this.Buffer != null && this.Buffer.Length > 0; }

        public Bitmap Bitmap { get => this.bitmap; }

        public bool CreateBuffer(Size size, bool hasAlpha = false)
        {
            return this.CreateBuffer(size.Width, size.Height, hasAlpha, 0);
        }

        public bool CreateBuffer(Size size, int bufferSize)
        {
            return this.CreateBuffer(size.Width, size.Height, false, bufferSize);
        }

        private bool CreateBuffer(int width, int height, bool hasAlpha, int bufferSize)
        {
            // Sizes below 1 leave an empty object and report false rather than throwing.
            if (width < 1 || height < 1)
            {
                this.Clear();
                return false;
            }

            // The held bitmap and pointer no longer match the new buffer, so they are released first.
            this.DisposeImage();
            this.FreeBufferPtr();

            this.Size = new Size(width, height);
            // An explicit byte count gives a raw buffer with bitSize 0, which only
            // CreateImage(PixelFormat) and the pointer can use; the channel-order CreateImage
            // returns null for it.
            if (bufferSize > 0)
            {
                this.bitSize = 0;
                this.Buffer = new byte[bufferSize];
                return true;
            }
            else
            {
                this.bitSize = DefaultBitSize + (hasAlpha ? 1 : 0);
                // Example: 2x2 with alpha gives 2*2*4 = 16 bytes, and 12 without alpha.
                this.Buffer = new byte[this.Size.Width * this.Size.Height * this.bitSize];
                return true;
            }
        }

        public bool CreateBuffer(int width, int height, bool hasAlpha = false)
        {
            return this.CreateBuffer(width, height, hasAlpha, 0);
        }

        public bool CreateBuffer(int width, int height, int bufferSize)
        {
            return this.CreateBuffer(width, height, false, bufferSize);
        }

        public int GetLength()
        {
            return this.Buffer.Length;
        }

        public IntPtr GetBufferPtr()
        {
            // The buffer stays pinned until it is replaced or cleared, so the pointer stays valid
            // after the call returns. An empty buffer has no address.
            if (this.IsValidBuffer == false)
                return IntPtr.Zero;
            // Pinning happens once per buffer and repeated calls reuse the same handle;
            // FreeBufferPtr in CreateBuffer and ClearBuffer resets it so the next array gets its
            // own pin.
            if (!this.bufferHandle.IsAllocated)
                this.bufferHandle = GCHandle.Alloc(this.Buffer, GCHandleType.Pinned);
            return this.bufferHandle.AddrOfPinnedObject();
        }

        private void FreeBufferPtr()
        {
            // The check makes this harmless when nothing is pinned, as when Clear follows a buffer
            // whose pointer was never requested.
            if (this.bufferHandle.IsAllocated)
                this.bufferHandle.Free();
        }

        public void ClearBuffer()
        {
            this.FreeBufferPtr();
            this.Buffer = new byte[0];
        }

        public void Clear()
        {
            this.bitSize = 0;
            this.Size = new Size(0, 0);
            this.ClearBuffer();
            this.DisposeImage();
        }

        /// <summary>
        /// Maps a channel to its byte offset within a pixel by the first of bit0 to bit3 that names
        /// it, and -1 means the channel is not read. bit3 counts only for 4-byte pixels. Example:
        /// with Blue, Green, Red, Alpha on a 3-byte buffer, Red gives 2 and Alpha gives -1.
        /// </summary>
        private int GetBitIndex(TArgbBitOrder argb, TArgbBitOrder bit0, TArgbBitOrder bit1, TArgbBitOrder bit2, TArgbBitOrder bit3)
        {
            if (argb == bit0)
                return 0;
            if (argb == bit1)
                return 1;
            if (argb == bit2)
                return 2;

            if (argb == bit3 && this.bitSize > DefaultBitSize)
                return 3;

            return -1;
        }

        public Bitmap CreateImage(TArgbBitOrder bit0 = TArgbBitOrder.Red, TArgbBitOrder bit1 = TArgbBitOrder.Green, TArgbBitOrder bit2 = TArgbBitOrder.Blue, TArgbBitOrder bit3 = TArgbBitOrder.None)
        {
            this.DisposeImage();
            // Raw buffers fail the bitSize check, because their pixel layout is unknown.
            if (this.IsValidSize == false || this.IsValidBuffer == false || this.bitSize < DefaultBitSize)
                return null;

            // DefaultAlpha is the alpha of every pixel when alpha is mapped to no position.
            byte pixelAlpha = this.DefaultAlpha;
            // Channels mapped to no position stay 0 for every pixel.
            byte pixelRed = 0;
            byte pixelGreen = 0;
            byte pixelBlue = 0;

            int bitAlphaIndex = this.GetBitIndex(TArgbBitOrder.Alpha, bit0, bit1, bit2, bit3);
            int bitRedIndex = this.GetBitIndex(TArgbBitOrder.Red, bit0, bit1, bit2, bit3);
            int bitGreenIndex = this.GetBitIndex(TArgbBitOrder.Green, bit0, bit1, bit2, bit3);
            int bitBlueIndex = this.GetBitIndex(TArgbBitOrder.Blue, bit0, bit1, bit2, bit3);

            int index = 0;

            try
            {
                this.bitmap = new Bitmap(this.Size.Width, this.Size.Height);
            }
            catch (Exception ex)
            {
                CLog.Error("Create bitmap failed: {0}x{1}.", ex, this.Size.Width, this.Size.Height);
                return null;
            }

            for (int w = 0; w < this.Size.Width; w++)
            {
                for (int h = 0; h < this.Size.Height; h++)
                {
                    // Pixels are stored row by row from the top. Example: width 4 with 3-byte
                    // pixels puts pixel (w=2, h=1) at (1*4+2)*3 = 18.
                    index = (h * this.Size.Width + w) * this.bitSize;

                    if (bitAlphaIndex > -1)
                        pixelAlpha = this.Buffer[index + bitAlphaIndex];
                    if (bitRedIndex > -1)
                        pixelRed = this.Buffer[index + bitRedIndex];
                    if (bitGreenIndex > -1)
                        pixelGreen = this.Buffer[index + bitGreenIndex];
                    if (bitBlueIndex > -1)
                        pixelBlue = this.Buffer[index + bitBlueIndex];

                    // A failing pixel is logged and skipped, so the rest of the image is still
                    // filled.
                    try
                    {
                        this.bitmap.SetPixel(w, h, Color.FromArgb(pixelAlpha, pixelRed, pixelGreen, pixelBlue));
                    }
                    catch (Exception ex)
                    {
                        if (bitAlphaIndex > -1)
                            CLog.Error("Fill bitmap[{0}, {1}] failed: alpha={2}, red={3}, green={4}, blue={5}.", ex, w, h, pixelAlpha, pixelRed, pixelGreen, pixelBlue);
                        else
                            CLog.Error("Fill bitmap[{0}, {1}] failed: red={2}, green={3}, blue={4}.", ex, w, h, pixelRed, pixelGreen, pixelBlue);
                    }
                }
            }

            return this.bitmap;
        }

        /// <summary>
        /// Creates a bitmap, locks all of it for writing and lets onWriteBuffer fill the memory at
        /// Scan0. The callback must return true; on any failure the bitmap is disposed and null
        /// returned. The returned bitmap is not stored in the instance, so the caller owns it.
        /// </summary>
        public static Bitmap CreateImage(int width, int height, PixelFormat pixelFormat, Func<IntPtr, int, int, PixelFormat, bool> onWriteBuffer)
        {
            if (width < 1 || height < 1 || onWriteBuffer == null)
                return null;

            Bitmap bitmap = null;
            try
            {
                bitmap = new Bitmap(width, height, pixelFormat);
            }
            catch (Exception ex)
            {
                CLog.Error("Create bitmap failed: {0}x{1}.", ex, width, height);
                return null;
            }

            BitmapData bitmapData = null;
            try
            {
                bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            }
            catch (Exception ex)
            {
                CLog.Error("Lock bitmap failed: {0}x{1}.", ex, width, height);
            }

            if (bitmapData == null)
            {
                DisposeImage(bitmap);
                return null;
            }

            bool actResult = false;
            try
            {
                // A thrown exception leaves actResult false so the bitmap is discarded below, but
                // the bits are still unlocked first.
                actResult = onWriteBuffer.Invoke(bitmapData.Scan0, width, height, pixelFormat);
            }
            catch (Exception ex)
            {
                CLog.Error("Copy bitmap failed: {0}x{1}.", ex, width, height);
            }

            try
            {
                bitmap.UnlockBits(bitmapData);
            }
            catch (Exception ex)
            {
                // The written pixels are only usable once unlocked, so a failed unlock also
                // discards the bitmap.
                actResult = false;
                CLog.Error("Unlock bitmap failed: {0}x{1}.", ex, width, height);
            }

            if (actResult == false)
            {
                DisposeImage(bitmap);
                return null;
            }

            return bitmap;
        }

        public static Bitmap CreateImage(int width, int height, PixelFormat pixelFormat, Func<IntPtr, bool> onWriteBuffer)
        {
            if (width < 1 || height < 1 || onWriteBuffer == null)
                return null;

            // Adapts a callback that needs only the pointer; the size and format arguments are
            // dropped.
            return CreateImage(width, height, pixelFormat, (bufferPtr, bufferWidth, bufferHeight, bufferPixelFormat) => { return onWriteBuffer(bufferPtr); });
        }

        public static Bitmap CreateImage(int width, int height, PixelFormat pixelFormat, byte[] buffer)
        {
            if (width < 1 || height < 1 || buffer == null || buffer.Length < 1)
                return null;

            return CreateImage(width, height, pixelFormat, (bufferPtr, bufferWidth, bufferHeight, bufferPixelFormat) =>
            {
                // Bytes are copied as one block from Scan0, so buffer must already follow the
                // bitmap's locked layout, including any row padding, and hold no more bytes than
                // that memory.
                Marshal.Copy(buffer, 0, bufferPtr, buffer.Length);
                return true;
            });
        }

        /// <summary>
        /// Copies Buffer unchanged into a bitmap of the given format after disposing the held
        /// bitmap. Unlike the channel-order overload, it works for raw buffers. The result is not
        /// kept in Bitmap, so the caller disposes it.
        /// </summary>
        public Bitmap CreateImage(PixelFormat pixelFormat)
        {
            this.DisposeImage();
            if (this.IsValidSize == false || this.IsValidBuffer == false)
                return null;

            return CArgbImage.CreateImage(this.Size.Width, this.Size.Height, pixelFormat, (bufferPtr, bufferWidth, bufferHeight, bufferPixelFormat) =>
            {
                Marshal.Copy(this.Buffer, 0, bufferPtr, this.Buffer.Length);
                return true;
            });
        }

        /// <summary>
        /// Dispose errors are logged and swallowed, so cleanup paths never throw from here.
        /// </summary>
        private static void DisposeImage(Bitmap bitmap)
        {
            if (bitmap == null)
                return;
            try
            {
                bitmap.Dispose();
            }
            catch (Exception ex)
            {
                CLog.Error("Dispose bitmap failed.", ex);
            }
        }

        public void DisposeImage()
        {
            DisposeImage(this.bitmap);
            // Nulling the field prevents a second dispose of the same bitmap and makes Bitmap
            // report no image.
            this.bitmap = null;
        }
    }
}
