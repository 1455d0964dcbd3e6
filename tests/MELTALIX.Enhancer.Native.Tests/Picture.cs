/*
 * Holds an RGBA picture as width * height * 4 bytes and pins the array with a GCHandle from
 * construction until Dispose. This lets the native renderer read or write it through the address
 * that VPicture hands out. VPicture must not be used after Dispose frees the handle. The optional
 * pattern gives pixels distinct red and green values, so tests can tell which input pixel ended up
 * where.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using MELTALIX.Enhancer.DllLoader;

namespace MELTALIX.Enhancer.Native.Tests
{
    /// <summary>A pinned RGBA picture for the renderer's in and out pictures.</summary>
    sealed class Picture : IDisposable
    {
        public readonly int Width, Height;
        public readonly byte[] Bytes;
        private GCHandle m_handle;

        public Picture(int width, int height, bool pattern = false)
        {
            Width = width;
            Height = height;
            Bytes = new byte[width * height * 4];
            // Red is x * 3 and green is y * 5, cast to byte so they wrap. For example, x = 100
            // gives 300, stored as 44.
            for (int y = 0; pattern && y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // Blue is always 100, so no pixel of the pattern has an overlay colour.
                    int i = (y * width + x) * 4;
                    Bytes[i] = (byte)(x * 3);
                    Bytes[i + 1] = (byte)(y * 5);
                    Bytes[i + 2] = 100;
                    Bytes[i + 3] = 255;
                }
            // The pin keeps the address stable while native code holds it, so Bytes is readonly
            // and never replaced.
            m_handle = GCHandle.Alloc(Bytes, GCHandleType.Pinned);
        }

        public RendererVPicture VPicture => new RendererVPicture
        {
            Width = (uint)Width,
            Height = (uint)Height,
            Stride = (uint)(Width * 4),
            Format = (uint)RendererVPixelFormat.VPIXELFORMAT_RGBA,
            Buffer = m_handle.AddrOfPinnedObject(),
        };

        /// <summary>
        /// Alpha is ignored and the colour is returned opaque, so it compares equal to colours made
        /// with three-argument Color.FromArgb.
        /// </summary>
        public Color At(int x, int y)
        {
            int i = (y * Width + x) * 4;
            return Color.FromArgb(255, Bytes[i], Bytes[i + 1], Bytes[i + 2]);
        }

        public void Dispose() => m_handle.Free();
    }
}
