/*
 * Reads joystick state from a native input library through one context handle. The constructor
 * opens the handle with a version value, GetJoystickState passes it with a caller-owned struct to
 * the native reader, and Dispose or the finalizer releases it once. The struct is updated in
 * place. A failed read only writes a trace message, so callers get no exception and keep whatever
 * the struct then holds.
 */
namespace MELTALIX.Enhancer.DllLoader
{
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    #endregion // Using Directives


    internal class InputHandler : IDisposable
    {
        private const string MODULE_VVTKINPUT = "pluginaux_6.0.0.2.dll";

        // Flag: Has Dispose already been called?
        private bool m_bDisposed = false;

        private uint m_libVersion;

        [DllImport(MODULE_VVTKINPUT, CallingConvention = CallingConvention.StdCall)]
        private static extern int VVTKInput_Initial(
            ref IntPtr phContext,
            uint version
            );

        [DllImport(MODULE_VVTKINPUT, CallingConvention = CallingConvention.StdCall)]
        private static extern int VVTKInput_Release(
            ref IntPtr phContext /*IN/OUT*/
            );

        [DllImport(MODULE_VVTKINPUT, CallingConvention = CallingConvention.StdCall)]
        private static extern int VVTKInput_GetJoystickState(
            IntPtr hContext
            , ref InputHandlerJoystickState state
            );

        #region Fields
        /// <summary>
        /// Stays IntPtr.Zero until Initial succeeds, then is shared by the read and release calls.
        /// </summary>
        private IntPtr m_libCtx = IntPtr.Zero;
        #endregion // Fields


        public InputHandler()
        {
            try
            {
                Initial();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void Initial()
        {
            try
            {
                // Built the same way as in LibvcaWrapper, but from a different set of four
                // characters.
                m_libVersion = Utility.MakeFourCC('1', '0', '0', '1');
                // A nonzero status leaves no usable context, so construction throws.
                if (VVTKInput_Initial(ref m_libCtx, m_libVersion) != 0)
                {
                    throw new ArgumentNullException("Fail to initiate input handler library.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// jsState is passed by reference, so one struct can be reused across polls and is filled
        /// in place.
        /// </summary>
        public void GetJoystickState(ref InputHandlerJoystickState jsState)
        {
            try
            {
                GetJoystickStateImpl(ref jsState);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void GetJoystickStateImpl(ref InputHandlerJoystickState jsState)
        {
            try
            {
                // A nonzero status is only traced, so a polling loop keeps running after a failed
                // read.
                if (VVTKInput_GetJoystickState(m_libCtx, ref jsState) != 0)
                {
                    Trace.WriteLine("Fail to get joystick's state.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        ~InputHandler()
        {
            Dispose(true);
        }

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Releases the native library context once.
        private void Dispose(bool bDisposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_bDisposed)
            {
                // The finalizer passes true as well, so the context is released on collection too,
                // and m_bDisposed keeps it to one release.
                if (bDisposing)
                {
                    // Passes the handle by reference so the native side can update the stored
                    // value.
                    VVTKInput_Release(ref m_libCtx);
                }

                // Note disposing has been done.
                m_bDisposed = true;
            }
        }
    }
}
