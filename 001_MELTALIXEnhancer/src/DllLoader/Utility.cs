/*
 * Native helpers: a disposable stopwatch built on the Windows high-resolution counter, P/Invoke
 * declarations for kernel32 and a math plugin library, and a FourCC packer. ScopedTimeProfile
 * reads the counter frequency and start count when it is created and writes the elapsed time to
 * Trace when disposed, so wrapping code in a using block times exactly that scope.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

namespace MELTALIX.Enhancer.DllLoader
{
    static class Utility
    {
        public class ScopedTimeProfile : IDisposable
        {
            /// <summary>
            /// Guards Dispose so that the elapsed time is measured and logged only once, even if
            /// Dispose is called again.
            /// </summary>
            private bool m_bDisposed = false;

            private long m_Frequency;
            private long m_CountBegin;
            private long m_CountCheck;
            private double m_ElapseTime;

            public ScopedTimeProfile()
            {
                QueryPerformanceFrequency(out m_Frequency);
                QueryPerformanceCounter(out m_CountBegin);
            }

           ~ScopedTimeProfile()
            {
                Dispose(true);
            }

            public void Dispose()
            {
                Dispose(true);
                // Suppress finalization.
                GC.SuppressFinalize(this);
            }

            private void Dispose(Boolean bDisposing)
            {
                if (!m_bDisposed)
                {
                    if (bDisposing)
                    {
                        QueryPerformanceCounter(out m_CountCheck);
                        // Ticks are converted to milliseconds. With a frequency of 10,000,000 and
                        // 25,000 ticks elapsed, 25,000 * 1000 / 10,000,000 gives 2.5 ms.
                        m_ElapseTime = (m_CountCheck - m_CountBegin) * 1000.0 / m_Frequency;
                        Trace.WriteLine(m_ElapseTime.ToString() + " ms");
                    }

                    // Indicate that the instance has been disposed.
                    m_bDisposed = true;
                }
            }
        }

        [DllImport(MODULE_KERNEL)]
        public static extern bool QueryPerformanceFrequency(out long lpFrequency);
        [DllImport(MODULE_KERNEL)]
        public static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        const string MODULE_KERNEL = "kernel32.dll";
        const string MODULE_MATH = @"pluginaux_6.0.0.2.dll";

        /// <summary>
        /// The [Out] marker means the native side writes through ptOutParams, while the points,
        /// rectangles and radius are inputs. The raw pointer parameters require an unsafe context
        /// at the call site.
        /// </summary>
        [DllImport(MODULE_MATH, CallingConvention = CallingConvention.StdCall)]
        public static extern unsafe int VVTKMath_GetParameters(
            [Out] CustomParameters* ptOutParams,
            [In] Point* ptUsrPos,
            [In] Rectangle* ptUsrRoi,
            [In] Rectangle* ptSrcRoi,
            [In] Point* ptCenter,
            [In] int nRadius,
            [In] int nThetaScroll,
            [In] int bUpsideDown);

        public static uint MakeFourCC(uint ch0, uint ch1, uint ch2, uint ch3)
        {
            // Each argument is cut to its low byte and packed from lowest to highest:
            // MakeFourCC(1, 2, 3, 4) yields 0x04030201, and passing 0x1FF as ch0 contributes only
            // 0xFF.
            return (uint)((byte)ch0 | (((byte)ch1) << 8) | (((byte)ch2) << 16) | (((byte)ch3) << 24));
        }
    }
}
