/*
 * Exposes a native library's image-memory and geometry routines as instance methods. Each public
 * method forwards to a private Impl method, which packs its arguments into the native size and
 * rectangle structs and calls the matching export. Callers own every pointer: memory from
 * AllocMemory goes back through FreeMemory, and Resize needs a work buffer sized first by
 * ResizeGetBufferSize. Resize and Rotate take rectangles as left, top, right and bottom edges,
 * convert them to origin plus width and height, and choose the one-channel or four-channel export
 * from nChannel. Apart from a disposed flag, the class holds no state.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace MELTALIX.Enhancer.DllLoader
{
    public class MManager : IDisposable
    {
        /// <summary>
        /// Every import binds to this one module, and .NET resolves it on the first call to an
        /// import, so constructing the class does not need the module to be present.
        /// </summary>
        private const string MODULE_MELTALIXIPPMEM = "pluginaux_6.0.0.2.dll";
        /// <summary>
        /// Copies a width-by-height block of bytes row by row, advancing each buffer by its own
        /// stride, so source and destination may have different row padding.
        /// </summary>
        [DllImport(MODULE_MELTALIXIPPMEM, EntryPoint = "ippiCopyManaged_8u_C1R", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe Int32 IppiCopyManaged_8u_C1R(void* src, Int32 srcStride, void* dst, Int32 dstStride, IppiSize roiSize, UInt32 flags); 

        [DllImport(MODULE_MELTALIXIPPMEM, EntryPoint = "ippFree", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe void IppFree(void* ptr);

        [DllImport(MODULE_MELTALIXIPPMEM, EntryPoint = "ippMalloc", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe void* IppMalloc(Int32 length);

        [DllImport(MODULE_MELTALIXIPPMEM, EntryPoint = "ippsSet_8u", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe Int32 IppsSet_8u(Byte value, void* dst, Int32 len);

        [DllImport(MODULE_MELTALIXIPPMEM, EntryPoint = "ippiResizeSqrPixel_8u_C1R", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe Int32 IppiResizeSqrPixel_8u_C1R(void* src, IppiSize srcSize, Int32 srcStride, IppiRect srcRoi, void* dst, Int32 dstStride, IppiRect dstRoi, Double xFactor, Double yFactor, Double xShift, Double yShift, UInt32 interpolation, void* pBuffer);

        [DllImport(MODULE_MELTALIXIPPMEM, EntryPoint = "ippiResizeSqrPixel_8u_AC4R", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe Int32 IppiResizeSqrPixel_8u_AC4R(void* src, IppiSize srcSize, Int32 srcStride, IppiRect srcRoi, void* dst, Int32 dstStride, IppiRect dstRoi, Double xFactor, Double yFactor, Double xShift, Double yShift, UInt32 interpolation, void* pBuffer);

        [DllImport(MODULE_MELTALIXIPPMEM, EntryPoint = "ippiResizeGetBufSize", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe Int32 IppiResizeGetBufSize(IppiRect srcRoi, IppiRect dstRoi, Int32 nChannel, UInt32 interpolation, Int32* pBufferSize);

        [DllImport(MODULE_MELTALIXIPPMEM, EntryPoint = "ippiRotate_8u_C1R", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe Int32 IppiRotate_8u_C1R(void* src, IppiSize srcSize, Int32 srcStride, IppiRect srcRoi, void* dst, Int32 dstStride, IppiRect dstRoi, Double angle, Double xShift, Double yShift, UInt32 interpolation);

        [DllImport(MODULE_MELTALIXIPPMEM, EntryPoint = "ippiRotate_8u_AC4R", CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe Int32 IppiRotate_8u_AC4R(void* src, IppiSize srcSize, Int32 srcStride, IppiRect srcRoi, void* dst, Int32 dstStride, IppiRect dstRoi, Double angle, Double xShift, Double yShift, UInt32 interpolation);
        
        /// <summary>
        /// Sequential layout keeps width before height, the field order the native side reads when
        /// the struct is passed by value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct IppiSize
        {
            public Int32 width;
            public Int32 height;
        };

        /// <summary>
        /// Holds an origin plus a size, not two corners; the Impl methods derive width and height
        /// from edges before filling it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct IppiRect
        {
            public Int32 x, y;
            public Int32 width, height;
        };

        public MManager()
        {

        }

        /// <summary>
        /// Takes dst before src, while the native call takes src first; the Impl method swaps them
        /// back. Width counts single bytes per row, so a four-channel row of 100 pixels needs a
        /// width of 400.
        /// </summary>
        public unsafe void CopyMemoryManagedByte(void* dst, Int32 dstStride, void* src, Int32 srcStride, Int32 width, Int32 height, UInt32 flags)
        {
            CopyMemoryManagedByteImpl(dst, dstStride, src, srcStride, width, height, flags);
        }

        private unsafe void CopyMemoryManagedByteImpl(void* dst, Int32 dstStride, void* src, Int32 srcStride, Int32 width, Int32 height, UInt32 flags)
        {
            IppiSize roiSize;
            roiSize.width = width;
            roiSize.height = height;
            IppiCopyManaged_8u_C1R(src, srcStride, dst, dstStride, roiSize, flags);
        }

        /// <summary>
        /// Pass only pointers that came from AllocMemory, because they belong to the same native
        /// allocator.
        /// </summary>
        public unsafe void FreeMemory(void* ptr)
        {
            FreeMemoryImpl(ptr);
        }

        private unsafe void FreeMemoryImpl(void* ptr)
        {
            IppFree(ptr);
        }

        /// <summary>
        /// Length is in bytes. The garbage collector does not track the returned block, so it stays
        /// allocated until it is passed to FreeMemory.
        /// </summary>
        public unsafe void* AllocMemory(Int32 length)
        {
            return AllocMemoryImpl(length);
        }

        private unsafe void* AllocMemoryImpl(Int32 length)
        {
            return IppMalloc(length);
        }

        /// <summary>
        /// Fills len consecutive bytes and ignores strides, so clearing a whole padded image takes
        /// stride times height.
        /// </summary>
        public unsafe void SetMemoryByte(Byte value, void* dst, Int32 len)
        {
            SetMemoryByteImpl(value, dst, len);
        }

        private unsafe void SetMemoryByteImpl(Byte value, void* dst, Int32 len)
        {
            IppsSet_8u(value, dst, len);
        }

        /// <summary>
        /// Scales the source ROI by xFactor and yFactor, then moves the result by xShift and
        /// yShift; output outside dstRoi is dropped. For example, a 100-wide ROI with xFactor 2.0
        /// covers 200 destination columns. pBuffer should come from ResizeGetBufferSize called with
        /// the same ROIs, channel count and interpolation.
        /// </summary>
        public unsafe void Resize(void* src, Int32 srcWidth, Int32 srcHeight, Int32 srcStride, Int32 srcLeft, Int32 srcTop, Int32 srcRight, Int32 srcBottom, void* dst, Int32 dstStride, Int32 dstLeft, Int32 dstTop, Int32 dstRight, Int32 dstBottom
            , Int32 nChannel, Double xFactor, Double yFactor,  Double xShift, Double yShift, UInt32 interpolationType, void* pBuffer)
        {
            ResizeImpl(src, srcWidth, srcHeight, srcStride, srcLeft, srcTop, srcRight, srcBottom, dst, dstStride, dstLeft, dstTop, dstRight, dstBottom, nChannel, xFactor, yFactor, xShift, yShift, interpolationType, pBuffer);
        }

        private unsafe void ResizeImpl(void* src, Int32 srcWidth, Int32 srcHeight, Int32 srcStride, Int32 srcLeft, Int32 srcTop, Int32 srcRight, Int32 srcBottom, void* dst, Int32 dstStride, Int32 dstLeft, Int32 dstTop, Int32 dstRight, Int32 dstBottom
            , Int32 nChannel, Double xFactor, Double yFactor,  Double xShift, Double yShift, UInt32 interpolationType, void* pBuffer)
        {
            IppiSize srcSize;
            srcSize.width = srcWidth;
            srcSize.height = srcHeight;

            IppiRect srcRoi;
            srcRoi.x = srcLeft;
            srcRoi.y = srcTop;
            // Right and bottom are exclusive edges: srcLeft 10 and srcRight 110 give a width of
            // 100, and equal edges give an empty ROI.
            srcRoi.width = srcRight - srcLeft;
            srcRoi.height = srcBottom - srcTop;

            IppiRect dstRoi;
            dstRoi.x = dstLeft;
            dstRoi.y = dstTop;
            dstRoi.width = dstRight - dstLeft;
            dstRoi.height = dstBottom - dstTop;

            // Only 1 and 4 map to a native call, so any other channel count returns with dst
            // untouched. The four-channel variant leaves the fourth byte of each destination pixel
            // as it was.
            switch (nChannel)
            { 
                case 1:
                    IppiResizeSqrPixel_8u_C1R(src, srcSize, srcStride, srcRoi, dst, dstStride, dstRoi, xFactor, yFactor, xShift, yShift, interpolationType, pBuffer);
                    break;
                case 4:   
                    IppiResizeSqrPixel_8u_AC4R(src, srcSize, srcStride, srcRoi, dst, dstStride, dstRoi, xFactor, yFactor, xShift, yShift, interpolationType, pBuffer);
                    break;
            }
        }

        /// <summary>
        /// Unlike Resize, takes origin and size rather than edges. Pass the widths Resize will
        /// compute (right minus left) so the reported size matches that call. The size is written
        /// through pBufferSize.
        /// </summary>
        public unsafe void ResizeGetBufferSize(Int32 srcX, Int32 srcY, Int32 srcWidth, Int32 srcHeight, Int32 dstX, Int32 dstY, Int32 dstWidth, Int32 dstHeight, Int32 nChannel, UInt32 interpolationType, Int32* pBufferSize)
        {
            ResizeGetBufferSizeImpl(srcX, srcY, srcWidth, srcHeight, dstX, dstY, dstWidth, dstHeight, nChannel, interpolationType, pBufferSize);
        }

        private unsafe void ResizeGetBufferSizeImpl(Int32 srcX, Int32 srcY, Int32 srcWidth, Int32 srcHeight, Int32 dstX, Int32 dstY, Int32 dstWidth, Int32 dstHeight, Int32 nChannel, UInt32 interpolationType, Int32* pBufferSize)
        {
            IppiRect srcRoi;
            srcRoi.x = srcX;
            srcRoi.y = srcY;
            srcRoi.width = srcWidth;
            srcRoi.height = srcHeight;

            IppiRect dstRoi;
            dstRoi.x = dstX;
            dstRoi.y = dstY;
            dstRoi.width = dstWidth;
            dstRoi.height = dstHeight;

            IppiResizeGetBufSize(srcRoi, dstRoi, nChannel, interpolationType, pBufferSize);
        }

        /// <summary>
        /// Rotates the source ROI by angle about the image origin, shifts it by xShift and yShift,
        /// and clips it to dstRoi. Unlike Resize, it takes no work buffer.
        /// </summary>
        public unsafe void Rotate(void* src, Int32 srcWidth, Int32 srcHeight, Int32 srcStride, Int32 srcLeft, Int32 srcTop, Int32 srcRight, Int32 srcBottom, void* dst, Int32 dstStride, Int32 dstLeft, Int32 dstTop, Int32 dstRight, Int32 dstBottom
            , Int32 nChannel, Double angle, Double xShift,  Double yShift, UInt32 interpolationType)
        {
            RotateImpl(src, srcWidth, srcHeight, srcStride, srcLeft, srcTop, srcRight, srcBottom, dst, dstStride, dstLeft, dstTop, dstRight, dstBottom, nChannel, angle, xShift, yShift, interpolationType);
        }

        private unsafe void RotateImpl(void* src, Int32 srcWidth, Int32 srcHeight, Int32 srcStride, Int32 srcLeft, Int32 srcTop, Int32 srcRight, Int32 srcBottom, void* dst, Int32 dstStride, Int32 dstLeft, Int32 dstTop, Int32 dstRight, Int32 dstBottom
            , Int32 nChannel, Double angle, Double xShift,  Double yShift, UInt32 interpolationType)
        {
            IppiSize srcSize;
            srcSize.width = srcWidth;
            srcSize.height = srcHeight;

            IppiRect srcRoi;
            srcRoi.x = srcLeft;
            srcRoi.y = srcTop;
            // Same edge-to-size conversion as in ResizeImpl: srcTop 0 and srcBottom 480 give a
            // height of 480.
            srcRoi.width = srcRight - srcLeft;
            srcRoi.height = srcBottom - srcTop;

            IppiRect dstRoi;
            dstRoi.x = dstLeft;
            dstRoi.y = dstTop;
            dstRoi.width = dstRight - dstLeft;
            dstRoi.height = dstBottom - dstTop;

            // As with resizing, only 1 and 4 channels reach a native call; other values do
            // nothing.
            switch (nChannel)
            {
                case 1:
                    IppiRotate_8u_C1R(src, srcSize, srcStride, srcRoi, dst, dstStride, dstRoi, angle, xShift, yShift, interpolationType);
                    break;
                case 4:
                    IppiRotate_8u_AC4R(src, srcSize, srcStride, srcRoi, dst, dstStride, dstRoi, angle, xShift, yShift, interpolationType);
                    break;
            }
        }
        #region Interface IDisposable

        ~MManager()
        { Dispose(true); }

        /// <summary>
        /// SuppressFinalize stops the finalizer from running Dispose again after an explicit call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag only prevents repeated disposal. Dispose releases no native memory, so buffers
        /// from AllocMemory must still be freed through FreeMemory.
        /// </summary>
        private bool m_bDisposed = false;
        private void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
            }
        }

        #endregion
    }
}
