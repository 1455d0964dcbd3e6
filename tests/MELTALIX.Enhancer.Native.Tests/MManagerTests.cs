/*
 * Exercises the native memory manager through its managed wrapper: raw allocation, byte fill,
 * strided host copies, and the resize and rotate calls on one- and four-channel byte images. Each
 * test owns one MManager in a using block and frees every block it allocates before the manager is
 * disposed. The Resize helper shows the order a resize needs: query the scratch size, allocate
 * that buffer, call Resize on pinned source and destination arrays, then free the scratch buffer.
 */
using MELTALIX.Enhancer.DllLoader;
using Xunit;

namespace MELTALIX.Enhancer.Native.Tests
{
    public unsafe class MManagerTests
    {
        /// <summary>
        /// Passed as the interpolation argument to both Resize and Rotate.
        /// </summary>
        const uint Fast = 1;

        [Fact]
        public void AllocatesSetsAndCopiesWithStrides()
        {
            using (var mm = new MManager())
            {
                // The source has four rows of six bytes and the destination four rows of four. The
                // copy therefore has to honour two different pitches.
                byte* src = (byte*)mm.AllocMemory(4 * 6);
                byte* dst = (byte*)mm.AllocMemory(4 * 4);
                Assert.True(src != null && dst != null);

                // The whole 24-byte source is filled with 9 first, so the two trailing bytes of
                // each source row keep 9 after the pattern is written.
                mm.SetMemoryByte(9, src, 4 * 6);
                for (int i = 0; i < 24; i++) Assert.Equal(9, src[i]);

                // Only the first four bytes of each six-byte row get a pattern value. A copy that
                // ignored the source pitch would carry the leftover 9s into dst. For example,
                // src[6 + 2] = 12 must land at dst[4 + 2].
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 4; x++) src[y * 6 + x] = (byte)(y * 10 + x);
                // The argument order is destination, destination pitch 4, source, source pitch 6,
                // width 4, height 4, as the assertion below confirms with dst[y * 4 + x] == src[y
                // * 6 + x].
                mm.CopyMemoryManagedByte(dst, 4, src, 6, 4, 4, (uint)CopyManagedType.HOST_COPY);
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 4; x++) Assert.Equal(y * 10 + x, dst[y * 4 + x]);

                mm.FreeMemory(src);
                mm.FreeMemory(dst);
            }
        }

        /// <summary>
        /// The destination is pre-filled with fill so a test can see which bytes the native side
        /// left untouched. Pitches are width * channels, the region of interest is the whole image
        /// on both sides, and the same factor is used on both axes.
        /// </summary>
        byte[] Resize(MManager mm, byte[] src, int srcWidth, int srcHeight, int dstWidth, int dstHeight, int channels, double factor, uint interpolation, byte fill = 0)
        {
            var dst = new byte[dstWidth * dstHeight * channels];
            for (int i = 0; i < dst.Length; i++) dst[i] = fill;
            int size;
            // The scratch size is queried with the same sizes, channel count and interpolation
            // that Resize receives below. The buffer it sizes must stay allocated until Resize
            // returns.
            mm.ResizeGetBufferSize(0, 0, srcWidth, srcHeight, 0, 0, dstWidth, dstHeight, channels, interpolation, &size);
            void* buffer = mm.AllocMemory(size);
            // fixed pins both managed arrays only for the duration of the native call, so the
            // pointers must not escape it.
            fixed (byte* s = src, d = dst)
                mm.Resize(s, srcWidth, srcHeight, srcWidth * channels, 0, 0, srcWidth, srcHeight, d, dstWidth * channels, 0, 0, dstWidth, dstHeight,
                          channels, factor, factor, 0, 0, interpolation, buffer);
            mm.FreeMemory(buffer);
            return dst;
        }

        [Fact]
        public void ResizesOneAndFourChannelImages()
        {
            using (var mm = new MManager())
            {
                // Upscaling 2 x 2 to 4 x 4 by 2.0 turns each source pixel into a 2 x 2 block. For
                // example, 20 at (1,0) fills destination (2,0), (3,0), (2,1) and (3,1).
                Assert.Equal(new byte[] { 10, 10, 20, 20, 10, 10, 20, 20, 30, 30, 40, 40, 30, 30, 40, 40 },
                             Resize(mm, new byte[] { 10, 20, 30, 40 }, 2, 2, 4, 4, 1, 2.0, Fast));
                // Four channels: the fourth byte of each destination pixel stays as it was.
                Assert.Equal(new byte[] { 1, 2, 3, 0xEE, 1, 2, 3, 0xEE }, Resize(mm, new byte[] { 1, 2, 3, 4 }, 1, 1, 2, 1, 4, 2.0, Fast, 0xEE));
                // Only one and four channels reach the native side.
                Assert.Equal(new byte[] { 7, 7, 7, 7, 7, 7 }, Resize(mm, new byte[] { 1, 2, 3 }, 1, 1, 2, 1, 3, 2.0, Fast, 7));
            }
        }

        [Fact]
        public void RotatesOneAndFourChannelImages()
        {
            using (var mm = new MManager())
            {
                // The source pitch is 4 bytes, one byte per pixel; the destination is 2 wide and 4
                // high, pitch 2.
                var src = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };   // 4 x 2
                var dst = new byte[2 * 4];
                fixed (byte* s = src, d = dst)
                    mm.Rotate(s, 4, 2, 4, 0, 0, 4, 2, d, 2, 0, 0, 2, 4, 1, 90, 0, 3, Fast);
                // Row 0 of the turned image holds the last source column (4, 8) and row 3 the
                // first column (1, 5).
                Assert.Equal(new byte[] { 4, 8, 3, 7, 2, 6, 1, 5 }, dst);

                var rgba = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };   // 2 x 1
                // The fourth byte of each destination pixel is preset to 0xEE, as in the resize
                // test, to show the rotation leaves it alone.
                var turned = new byte[] { 0, 0, 0, 0xEE, 0, 0, 0, 0xEE };
                fixed (byte* s = rgba, d = turned)
                    mm.Rotate(s, 2, 1, 8, 0, 0, 2, 1, d, 8, 0, 0, 2, 1, 4, 180, 1, 0, Fast);
                Assert.Equal(new byte[] { 5, 6, 7, 0xEE, 1, 2, 3, 0xEE }, turned);
            }
        }
    }
}
