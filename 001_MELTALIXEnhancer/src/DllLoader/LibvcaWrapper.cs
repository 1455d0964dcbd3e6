/*
 * Keeps one native context handle from libvcawrapper.dll for the object's whole lifetime. The
 * constructor creates the handle, every public method passes it to a stdcall export, and Dispose
 * or the finalizer releases it once. Projections are computed from the camera project loaded
 * through SetProject on the same context. The native side writes 2D points and bounding boxes into
 * structs that the wrapper allocates and returns by value. The access token comes back through a
 * fixed-size text buffer.
 */
namespace MELTALIX.Enhancer.DllLoader
{
    #region Using Directives

    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Text;

    #endregion // Using Directives


    public class LibvcaWrapper : IDisposable
    {
        private const string MODULE_LIBVCAWRAPPER = "libvcawrapper.dll";

        // Flag: Has Dispose already been called?
        private bool m_bDisposed = false;

        /// <summary>
        /// Holds the version value handed to the native initialiser together with the handle slot.
        /// </summary>
        private uint m_libVersion;

        /// <summary>
        /// Writes a new context into phContext; a nonzero return means failure, which Initial turns
        /// into an exception.
        /// </summary>
        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        private static extern int LibvcaWrapper_Initial(
            ref IntPtr phContext,
            uint version
            );

        /// <summary>
        /// Takes the handle by reference so the native side can update the caller's copy while
        /// releasing it.
        /// </summary>
        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        private static extern int LibvcaWrapper_Release(
            ref IntPtr phContext /*IN/OUT*/
            );

        /// <summary>
        /// The project string is marshalled as a single-byte, null-terminated char pointer.
        /// </summary>
        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        private static extern int LibvcaWrapper_SetCameraProject(
            IntPtr hContext,
            [MarshalAs(UnmanagedType.LPStr)] string strCameraProject
            );

        // by x, y, z in 3D space
        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        private static extern int LibvcaWrapper_GetProjected2DPoint(
            IntPtr hContext
            , ref LibvcaPoint3I point3D
            , ref PointF point2D
            );

        // by x, y, z, object height, bbox width, bbox height in 3D space
        [DllImport(MODULE_LIBVCAWRAPPER, CallingConvention = CallingConvention.StdCall)]
        private static extern int LibvcaWrapper_GetProjectedBoundingBox(
            IntPtr hContext
            , ref LibvcaPoint3I point3D
            , int objectHeight
            , int bboxWidth
            , int bboxHeight
            , ref LibvcaBoundingBox boundingbox
            );

        /// <summary>
        /// CharSet.Ansi marshals pairToken as single-byte text; accessToken is the output buffer
        /// and uiAccessTokenLen tells the native side its capacity.
        /// </summary>
        [DllImport(MODULE_LIBVCAWRAPPER, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int LibvcaWrapper_GenAccessToken(
            IntPtr hContext
            , string pairToken
            , long utcTimestamp
            , StringBuilder accessToken
            , uint uiAccessTokenLen
            );

        #region Fields
        /// <summary>
        /// Stays IntPtr.Zero until Initial succeeds, then is shared by every native call on this
        /// instance.
        /// </summary>
        private IntPtr m_libCtx = IntPtr.Zero;
        #endregion // Fields


        public LibvcaWrapper()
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
                // Four characters are combined by Utility.MakeFourCC into the version value the
                // library is opened with.
                m_libVersion = Utility.MakeFourCC('1', '2', '0', '0');
                // A nonzero status means no context was created, so construction fails and the
                // caller never receives an instance.
                if (LibvcaWrapper_Initial(ref m_libCtx, m_libVersion) != 0)
                {
                    throw new ArgumentNullException("Fail to initiate vca library.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        ~LibvcaWrapper()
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
                // The finalizer also passes true, so the native release runs whether the object is
                // disposed or collected, and m_bDisposed limits it to one call.
                if (bDisposing)
                {
                    LibvcaWrapper_Release(ref m_libCtx);
                }

                // Note disposing has been done.
                m_bDisposed = true;
            }
        }

        #region External Interface
        public bool SetProject(string strCameraProject)
        {
            try
            {
                // Any nonzero status becomes false; the native status code itself is not passed
                // on.
                if (LibvcaWrapper_SetCameraProject(m_libCtx, strCameraProject) != 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public PointF GetProjectedPoint2D(int x, int y, int z)
        {
            try
            {
                // Copies the scene coordinates into the struct that the native call reads by
                // reference.
                LibvcaPoint3I p3D = new LibvcaPoint3I();
                p3D.x = x;
                p3D.y = y;
                p3D.z = z;

                // p2D starts at (0,0) and is returned with whatever the native call writes into
                // it.
                PointF p2D = new PointF();
                LibvcaWrapper_GetProjected2DPoint(m_libCtx, ref p3D, ref p2D);

                return p2D;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public LibvcaBoundingBox GetBoundingBox(int x, int y, int z, int objectH, int bboxW, int bboxH)
        {
            try
            {
                LibvcaPoint3I p3D = new LibvcaPoint3I();
                p3D.x = x;
                p3D.y = y;
                p3D.z = z;

                LibvcaBoundingBox bbox = new LibvcaBoundingBox();
                // The object height and box size pass by value; bbox starts zeroed and is filled
                // in place.
                LibvcaWrapper_GetProjectedBoundingBox(m_libCtx, ref p3D, objectH, bboxW, bboxH, ref bbox);

                return bbox;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// When utcTimestamp is omitted it is 0 and goes to the native call unchanged.
        /// </summary>
        public string GenAccessToken(string pairToken, long utcTimestamp = 0)
        {
            try
            {
                // With a capacity of 256, buffLen is 256, which bounds how much text the native
                // side may write.
                var buffAccessToken = new StringBuilder(256);
                uint buffLen = (uint)buffAccessToken.Capacity;
                LibvcaWrapper_GenAccessToken(m_libCtx, pairToken, utcTimestamp, buffAccessToken, buffLen);

                // Returns the text up to the native terminator, or an empty string if nothing was
                // written.
                return buffAccessToken.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
