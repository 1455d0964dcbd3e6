/*
 * Drives a native rendering module through one class that owns two native handles: a main render
 * context created in the constructor, and an optional overlay context attached to it. Construction
 * pins and fills m_libCtx, sends the default fisheye model and, when asked, creates the overlay
 * context and registers it on the main context before applying default overlay options. Callers
 * then push options with SetOption, draw with OneFrame or Clear, feed mouse, wheel and joystick
 * input that moves the fisheye view, and pass rule and detection lists to the VCA setters.
 * m_rroption is shared state: every text and frame call rewrites its Flags and resends the whole
 * struct. Dispose releases the overlay context before the main one.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace MELTALIX.Enhancer.DllLoader
{
    public class Renderer : IDisposable
    {
        /// <summary>
        /// Every import below loads from this one module name; its digits match the four characters
        /// Initial turns into m_libVersion, so a change here and a change there must go together.
        /// </summary>
        private const string MODULE_VVTKRENDER = "pluginaux_6.0.0.2.dll";

        /// <summary>
        /// All imports return int, and the wrappers treat 0 as success and any other value as
        /// failure. Initial and Release take a pointer to the handle so the native side can write
        /// into the field itself, which is why callers pin the field with fixed rather than passing
        /// a copy.
        /// </summary>
        [DllImport(MODULE_VVTKRENDER)]
        private static extern unsafe int VVTKRender_Initial(IntPtr* phContext, uint version);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern unsafe int VVTKRender_Release(IntPtr* phContext);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRender_OneFrame(IntPtr hContext, IntPtr hDstWindow, int bClear);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRender_SetOption(IntPtr hContext, ref RendererOption option);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_OneFrame(IntPtr hContext, IntPtr hDstWindow, int bClear);
        /// <summary>
        /// The string is marshaled with the platform's default string marshaling, since no CharSet
        /// is given on the attribute.
        /// </summary>
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_SetModelName(IntPtr hContext, string strModelName);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_SetPanTiltZoom(IntPtr hContext, float pan, float tilt, float zoom);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_GetPanTiltZoom(IntPtr hContext, ref float pan, ref float tilt, ref float zoom);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_InVPicturePointToPanTilt(IntPtr hContext, int x, int y, ref float pan, ref float tilt);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_OutRoiPointToInVPicturePoint(IntPtr hContext, int xo, int yo, ref int xi, ref int yi);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_MouseClickEvent(IntPtr hContext, int x, int y);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_MouseReleaseEvent(IntPtr hContext, int x, int y);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_MouseMoveEvent(IntPtr hContext, int x, int y);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_MouseWheelEvent(IntPtr hContext, int x, int y, int wheel);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderFisheye_JoystickControl(IntPtr hContext, int x, int y, int z);

        /// <summary>
        /// These calls work on the separate overlay context _VcaCtx, not on m_libCtx. List-style
        /// setters take an element count plus a struct array, and the wrappers always pass the
        /// array length as that count.
        /// </summary>
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetOption(IntPtr hContext, ref RendererVCAOption option);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetMotionDetectionAlert(IntPtr hContext, uint count, RendererVCAMotionDetectionAlert[] rules);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetLineDetection(IntPtr hContext, uint count, RendererVCALineDetection[] rules);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetFieldDetection(IntPtr hContext, uint count, RendererVCAFieldDetection[] rules);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetFieldDetectionObjects(IntPtr hContext, uint fieldIndex, uint count, RendererVCAPolygon[] objects);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetCounting(IntPtr hContext, uint count, RendererVCACounting[] rules);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetFlowPathCounting(IntPtr hContext, uint count, RendererVCAFlowPathCounting[] rules);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetExclusiveArea(IntPtr hContext, uint count, RendererVCAExclusiveArea[] rules);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetSummary(IntPtr hContext, ref RendererVCASummary summary);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetBoundingBox(IntPtr hContext, uint count, RendererVCABoundingBox[] bboxes);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetHuman(IntPtr hContext, uint count, RendererVCAHuman[] humans);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetHumanAttribute(IntPtr hContext, uint index, ref RendererVCAObjectAttribute attribute);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetFace(IntPtr hContext, uint count, RendererVCAFace[] faces);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetVehicle(IntPtr hContext, uint count, RendererVCAVehicle[] vehicles);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetVehicleAttribute(IntPtr hContext, uint index, ref RendererVCAObjectAttribute attribute);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetMissingObject(IntPtr hContext, uint count, RendererVCAMissingObject[] objects);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetCellMotion(IntPtr hContext, ref RendererVCACellMotion cellMotion);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern unsafe int VVTKRenderVCA_Initial (IntPtr* phContext);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern unsafe int VVTKRenderVCA_Release (IntPtr* phContext);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_SetOutputSize (IntPtr hContext, Size outputSize);
        [DllImport(MODULE_VVTKRENDER)]
        private static extern int VVTKRenderVCA_UpdateBitmap (IntPtr hContext);

        /// <summary>
        /// Window handle read once in Initial; OneFrameImpl draws into it, while ClearImpl reads
        /// m_ctrl.Handle afresh on each call.
        /// </summary>
        private IntPtr m_hCtrl = IntPtr.Zero;
        /// <summary>
        /// Native render context written by VVTKRender_Initial through a pinned pointer and handed
        /// back to VVTKRender_Release in Dispose; every render and fisheye call passes it.
        /// </summary>
        private IntPtr m_libCtx = IntPtr.Zero;

        private Control m_ctrl;
        /// <summary>
        /// Guards Dispose so the native contexts are released at most once.
        /// </summary>
        private bool m_bDisposed;

        private uint m_libVersion;
        /// <summary>
        /// The last option given to SetOption, kept so that the text and frame calls can change
        /// single members and resend the rest unchanged.
        /// </summary>
        private RendererOption m_rroption;
        /// <summary>
        /// Cached view position, set to pan 0, tilt 0, zoom 1 in Initial and refreshed from the
        /// native side by the mouse, wheel and joystick methods and by GetPanTiltZoom(ref).
        /// </summary>
        private RendererFisheyePTZ m_ptz;
        /// <summary>
        /// Default model name, pushed to the native context during Initial before any caller can
        /// change it.
        /// </summary>
        private string m_strModelName = "FE8174";

        #region VCA
        /// <summary>
        /// Overlay context handle; stays IntPtr.Zero unless VcaInitial succeeds, and every VCA
        /// setter passes it as it stands.
        /// </summary>
        private IntPtr _VcaCtx = IntPtr.Zero;
        /// <summary>
        /// True only between a successful VcaInitial and VcaRelease; keeps both of them from acting
        /// twice.
        /// </summary>
        private bool _vcaInited = false;
        #endregion

        /// <summary>
        /// Get/Set model name
        /// </summary>
        public string ModelName
        {
            get
            {
                return m_strModelName;
            }
            set
            {
                // The field is updated before the native call, and SetModelName's result is not
                // checked, so the property keeps the new name even when the native side rejects
                // it.
                m_strModelName = value;
                SetModelName(m_strModelName);
            }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Renderer"/> class.
        /// </summary>
        /// <param name="control">A component that displays a user interface.</param>
        public Renderer(Control control)
        {
            try
            {
                // A null control fails here, before any native context is created, so nothing has
                // to be released.
                if (control == null)
                {
                    throw new ArgumentNullException();
                }
                m_ctrl = control;
                // Without overlay support the overlay context is never created and _VcaCtx stays
                // zero.
                Initial(false);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Renderer"/> class.
        /// </summary>
        /// <param name="control">A component that displays a user interface.</param>
        /// <param name="enableVCAOverlay">Enable/Disable VCA overlay on the control.</param>
        public Renderer(Control control, bool enableVCAOverlay)
        {
            try
            {
                if (control == null)
                {
                    throw new ArgumentNullException();
                }
                m_ctrl = control;
                // Passing true makes Initial create the overlay context and attach it to the main
                // render context.
                Initial(enableVCAOverlay);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        private unsafe void Initial(bool enableVCAOverlay)
        {
            try
            {
                // Reading Handle forces Windows Forms to create the window if it does not exist
                // yet, so the cached value is a real window handle.
                m_hCtrl = m_ctrl.Handle;

                // Builds the version from the same four digits as the module file name;
                // VVTKRender_Initial receives it along with the pinned context field.
                m_libVersion = Utility.MakeFourCC('6', '0', '0', '2');
                int iret;
                // The field is pinned only for the duration of the call, which writes the new
                // context into m_libCtx directly.
                fixed (IntPtr* phCtx = &m_libCtx)
                {
                    iret = VVTKRender_Initial(phCtx, m_libVersion);
                }
                // Any nonzero result stops construction with an exception, so a Renderer that
                // exists always had its main context created.
                if (iret != 0)
                {
                    throw new InvalidOperationException("Fail to initiate renderer library.");
                }

                // Requires m_libCtx to be set, which is why it follows the initialisation call;
                // its result is ignored here.
                SetModelName(m_strModelName);

                m_ptz.Pan = m_ptz.Tilt = 0;
                m_ptz.Zoom = 1.0f;

                // VcaInitial runs only when the overlay was requested, and its result decides
                // whether the overlay context is attached; a failure leaves the renderer working
                // without overlays instead of throwing.
                if (enableVCAOverlay && VcaInitial() == 0)
                {
                    // A fresh local option is sent rather than m_rroption, so the stored option
                    // never holds VcaContext; later SetOption calls resend m_rroption as given by
                    // the caller.
                    RendererOption option = new RendererOption
                    {
                        Flags = (uint)RendererOptionFlag.OPTION_VCACONTEXT,
                        VcaContext = _VcaCtx,
                    };
                    VVTKRender_SetOption(m_libCtx, ref option);
                    // Applies GetVCADefaultOption to the new overlay context; its success is not
                    // checked.
                    SetVCADefaultOption();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Set options such as drawing live or playback overby the client.
        /// </summary>
        /// <param name="option">Renderer option</param>
        public void SetOption(RendererOption option)
        {
            try
            {
                SetOptionImpl(option);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void SetOptionImpl(RendererOption option)
        {
            try
            {
                // Stored before the native call so later text and frame calls build on this option
                // even when the call below fails.
                m_rroption = option;

                int iret = VVTKRender_SetOption(m_libCtx, ref m_rroption);
                // Failure is only written to the trace output; callers get no exception or return
                // value.
                if (iret != 0)
                {
                    Trace.WriteLine("Fail to set renderer option.");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Set live status text string
        /// </summary>
        /// <param name="text">text string to display</param>
        /// <param name="color">text color</param>
        public void SetLiveStatusText(string text, RendererVTextColor color)
        {
            try
            {
                SetLiveStatusTextImpl(text, color);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private unsafe void SetLiveStatusTextImpl(string text, RendererVTextColor color)
        {
            try
            {
                // Appending '\0' and encoding as UTF-16 gives a terminated wide string: "AB"
                // becomes 6 bytes, the last two zero. A null text concatenates as empty, so it
                // becomes just the 2-byte terminator.
                string strText = text + '\0';
                byte[] bytesText = Encoding.Unicode.GetBytes(strText);
                // The buffer is pinned only inside this block, so the native call must happen here
                // while the pointer in LiveStatParams.Text is valid.
                fixed (byte* pBytesText = bytesText)
                {
                    // Flags is overwritten, not combined, so the struct sent here carries this
                    // value alone in Flags, whatever SetOption stored.
                    m_rroption.Flags = (uint)RendererOptionFlag.OPTION_LIVESTATUSSTRING;
                    m_rroption.LiveStatParams.Text = (IntPtr)pBytesText;
                    m_rroption.LiveStatParams.Color = color;
                    int iret = VVTKRender_SetOption(m_libCtx, ref m_rroption);
                    if (iret != 0)
                    {
                        Trace.WriteLine("Fail to set renderer option.");
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Draw image
        /// </summary>
        public void OneFrame()
        {
            try
            {
                // An empty string still goes through the text step as a bare 2-byte terminator, so
                // any text overlay set by an earlier call is replaced with empty text.
                OneFrameImpl(string.Empty);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Draw image
        /// </summary>
        /// <param name="text">Text overlay</param>
        public void OneFrame(string text)
        {
            try
            {
                OneFrameImpl(text);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private unsafe void OneFrameImpl(string text)
        {
            try
            {
                // Same wide-string encoding as the live status text: "Hi" becomes 6 bytes ending
                // in two zero bytes.
                string strText = text + '\0';
                byte[] bytesText = Encoding.Unicode.GetBytes(strText);
                fixed (byte* pBytesText = bytesText)
                {
                    // The text option is sent inside the fixed block while the buffer is pinned;
                    // its result is ignored and the frame is drawn whatever it returns.
                    m_rroption.Flags = (uint)RendererOptionFlag.OPTION_OUTDISPLAYSTRING;
                    m_rroption.OutText = (IntPtr)pBytesText;
                    VVTKRender_SetOption(m_libCtx, ref m_rroption);
                }

                int iret = 0;
                // Picks the draw path from the fisheye flag in the last option given to SetOption:
                // exactly 1 uses the fisheye renderer, while 0, 2 or any other value uses the
                // plain renderer. Both draw without clearing.
                if (1u == m_rroption.FisheyeOption.bEnable)
                {
                    iret = VVTKRenderFisheye_OneFrame(m_libCtx, m_hCtrl, 0);
                }
                else
                {
                    iret = VVTKRender_OneFrame(m_libCtx, m_hCtrl, 0);
                }

                // A failed draw is traced, not thrown, so a caller calling this in a loop keeps
                // running.
                if (iret != 0)
                {
                    Trace.WriteLine("Fail to draw frame.");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Clear display
        /// </summary>
        public void Clear()
        {
            try
            {
                ClearImpl();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void ClearImpl()
        {
            try
            {
                // Always uses the plain renderer with the clear argument set to 1, even when
                // fisheye drawing is on, and reads the control's current handle instead of the
                // cached one.
                int iret = VVTKRender_OneFrame(m_libCtx, m_ctrl.Handle, 1);
                if (iret != 0)
                {
                    Trace.WriteLine("Fail to clear screen.");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Renderer()
        {
            // The finalizer passes true, so the native release calls also run from the finalizer
            // thread if Dispose was never called.
            Dispose(true);
        }

        /// <summary>
        /// Release
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is suppressed, so release happens once from
            // the calling thread.
            GC.SuppressFinalize(this);
        }

        private unsafe void Dispose(bool bDisposing)
        {
            // A second call, from Dispose or the finalizer, does nothing because the flag is
            // already set.
            if (!m_bDisposed)
            {
                if (bDisposing)
                {
                    // The overlay context was registered on the main context in Initial, and it is
                    // released first; VcaRelease does nothing when it was never created.
                    VcaRelease();
                    // Pins m_libCtx so the native release receives the field's address and can
                    // write to the field itself.
                    fixed (IntPtr* phCtx = &m_libCtx)
                    {
                        VVTKRender_Release(phCtx);
                    }
                }

                m_bDisposed = true;
            }
        }

        /// <summary>
        /// Set model name
        /// </summary>
        /// <param name="strModelName">Model name</param>
        /// <returns>Succeeds or fails</returns>
        public bool SetModelName(string strModelName)
        {
            try
            {
                // Returns true only for a native result of 0; any other code becomes false without
                // a trace entry.
                int iret = VVTKRenderFisheye_SetModelName(m_libCtx, strModelName);
                if (iret != 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Update Polygon
        /// </summary>
        /// <param name="iXo">Display sceen coordinate</param>
        /// <param name="iYo">Display sceen coordinate</param>
        /// <returns>ROI coordinate</returns>
        public Point UpdatePolygon(int iXo, int iYo)
        {
            try
            {
                // Both outputs start at zero and are passed by ref; the native result is ignored,
                // so the returned point is whatever the call left in them.
                int iXi = 0, iYi = 0;
                VVTKRenderFisheye_OutRoiPointToInVPicturePoint(m_libCtx, iXo, iYo, ref iXi, ref iYi);
                return new Point(iXi, iYi);
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Convert in coordinate to Pan/Tilt/Zoom position.
        /// </summary>
        /// <param name="iXi">The coordinate of the window on the corresponding frame image.</param>
        /// <param name="iYi">The coordinate of the window on the corresponding frame image.</param>
        /// <returns>Specific Pan/Tilt/Zoom position of the window.</returns>
        public RendererFisheyePTZ GetPanTiltZoomFromInVPicturePoint(int iXi, int iYi)
        {
            try
            {
                // Starts from the current view so Zoom keeps its current value; only Pan and Tilt
                // are replaced by the conversion below, and its result is not checked.
                RendererFisheyePTZ tz = GetPanTiltZoom();
                VVTKRenderFisheye_InVPicturePointToPanTilt(m_libCtx, iXi, iYi, ref tz.Pan, ref tz.Tilt);
                return tz;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Set Pan, tilt and zoom to specific position.
        /// </summary>
        /// <param name="position">Pan, tilt and zoom position</param>
        public void SetPanTiltZoom(RendererFisheyePTZ position)
        {
            try
            {
                // The values are passed through unchecked and the native result is ignored; the
                // cached m_ptz is not updated here.
                VVTKRenderFisheye_SetPanTiltZoom(m_libCtx, position.Pan, position.Tilt, position.Zoom);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Get Pan, tilt and zoom degree
        /// </summary>
        /// <returns>Pan, tilt and zoom degree</returns>
        public RendererFisheyePTZ GetPanTiltZoom()
        {
            try
            {
                // Reads straight from the native context into a new struct and leaves the cached
                // m_ptz alone, unlike the ref overload.
                RendererFisheyePTZ tz;
                tz = new RendererFisheyePTZ();
                VVTKRenderFisheye_GetPanTiltZoom(m_libCtx, ref tz.Pan, ref tz.Tilt, ref tz.Zoom);
                return tz;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Get Pan, tilt and zoom degree
        /// </summary>
        /// <param name="position">Pan, tilt and zoom degree</param>
        public void GetPanTiltZoom(ref RendererFisheyePTZ position)
        {
            try
            {
                // Refreshes the cached m_ptz first and then copies it out, so this overload also
                // updates the state the mouse methods compare against.
                VVTKRenderFisheye_GetPanTiltZoom(m_libCtx, ref m_ptz.Pan, ref m_ptz.Tilt, ref m_ptz.Zoom);

                position.Pan = m_ptz.Pan;
                position.Tilt = m_ptz.Tilt;
                position.Zoom = m_ptz.Zoom;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Notify mouse down event to Renderer.
        /// </summary>
        /// <param name="x">Mouse X axis coordinate</param>
        /// <param name="y">Mouse Y axis coordinate</param>
        public void SetMouseDown(int x, int y)
        {
            try
            {
                // Forwards the point unchanged and ignores the result; a following SetMouseMove is
                // what reports whether the view moved.
                VVTKRenderFisheye_MouseClickEvent(m_libCtx, x, y);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Notify mouse up event to Renderer.
        /// </summary>
        /// <param name="x">Mouse X axis coordinate</param>
        /// <param name="y">Mouse Y axis coordinate</param>
        public void SetMouseUp(int x, int y)
        {
            try
            {
                VVTKRenderFisheye_MouseReleaseEvent(m_libCtx, x, y);
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Notify mouse move event to Renderer.
        /// </summary>
        /// <param name="x">Mouse X axis coordinate</param>
        /// <param name="y">Mouse Y axis coordinate</param>
        /// <returns>Succeeds or fails</returns>
        public bool SetMouseMove(int x, int y)
        {
            try
            {
                // The position is taken before and after the event and compared, so the result
                // means "the view changed", not "the call succeeded". Example: pan 10 before and
                // 12 after returns true; the same pan, tilt and zoom returns false, and the caller
                // can skip a redraw.
                RendererFisheyePTZ tzOld;
                tzOld = new RendererFisheyePTZ();
                VVTKRenderFisheye_GetPanTiltZoom(m_libCtx, ref tzOld.Pan, ref tzOld.Tilt, ref tzOld.Zoom);

                VVTKRenderFisheye_MouseMoveEvent(m_libCtx, x, y);

                // The after-state goes into m_ptz, so this call also refreshes the cache; the
                // comparison is an exact float test.
                VVTKRenderFisheye_GetPanTiltZoom(m_libCtx, ref m_ptz.Pan, ref m_ptz.Tilt, ref m_ptz.Zoom);
                return ((tzOld.Pan != m_ptz.Pan) || (tzOld.Tilt != m_ptz.Tilt) || (tzOld.Zoom != m_ptz.Zoom));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Notify mouse wheel event to Renderer.
        /// </summary>
        /// <param name="wheel">Wheel Delta</param>
        /// <returns>Succeeds or fails</returns>
        public bool SetMouseWheel(int wheel)
        {
            try
            {
                RendererFisheyePTZ tzOld;
                tzOld = new RendererFisheyePTZ();
                VVTKRenderFisheye_GetPanTiltZoom(m_libCtx, ref tzOld.Pan, ref tzOld.Tilt, ref tzOld.Zoom);

                // The wheel event is sent with position 0,0, so only the delta reaches the native
                // side; as with the mouse move, true means pan, tilt or zoom changed.
                VVTKRenderFisheye_MouseWheelEvent(m_libCtx, 0, 0, wheel);

                VVTKRenderFisheye_GetPanTiltZoom(m_libCtx, ref m_ptz.Pan, ref m_ptz.Tilt, ref m_ptz.Zoom);
                return ((tzOld.Pan != m_ptz.Pan) || (tzOld.Tilt != m_ptz.Tilt) || (tzOld.Zoom != m_ptz.Zoom));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Notify joystick event to Renderer.
        /// </summary>
        /// <param name="x">The delta of x-axis</param>
        /// <param name="y">The delta of y-axis</param>
        /// <param name="z">The delta of z-axis</param>
        /// <returns>Succeeds or fails</returns>
        public bool SetJoystickControl(int x, int y, int z)
        {
            try
            {
                RendererFisheyePTZ tzOld;
                tzOld = new RendererFisheyePTZ();
                VVTKRenderFisheye_GetPanTiltZoom(m_libCtx, ref tzOld.Pan, ref tzOld.Tilt, ref tzOld.Zoom);

                // The three deltas are passed unscaled; the return value again reports whether any
                // of pan, tilt or zoom changed, and m_ptz holds the new values.
                VVTKRenderFisheye_JoystickControl(m_libCtx, x, y, z);

                VVTKRenderFisheye_GetPanTiltZoom(m_libCtx, ref m_ptz.Pan, ref m_ptz.Tilt, ref m_ptz.Zoom);
                return ((tzOld.Pan != m_ptz.Pan) || (tzOld.Tilt != m_ptz.Tilt) || (tzOld.Zoom != m_ptz.Zoom));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetVCAOption(RendererVCAOption option)
        {
            try
            {
                // Sent to the overlay context; true only for a native result of 0.
                return (0 == VVTKRenderVCA_SetOption(_VcaCtx, ref option));
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// A static value a caller can adjust and pass to SetVCAOption: it sets Enable, ShowRule,
        /// ShowRuleName, ShowTrackingBlock and ShowExclusiveArea to 1 and the position, ID,
        /// duration, speed and cell-motion fields to 0.
        /// </summary>
        public static RendererVCAOption GetVCADefaultOption()
        {
            return new RendererVCAOption
            {
                Enable = 1,
                ShowRule = 1,
                ShowRuleName = 1,
                ShowTrackingBlock = 1,
                ShowTrackingPosition = 0,
                ShowObjectID = 0,
                ShowObjectDuration = 0,
                ShowObjectSpeed = 0,
                ShowExclusiveArea = 1,
                ShowCellMotion = 0,
            };
        }

        public void SetVCADefaultOption()
        {
            RendererVCAOption option = GetVCADefaultOption();
            // The boolean result is dropped, so callers of this method cannot see a failure.
            SetVCAOption(option);
        }

        public bool SetMotionDetectionAlert(System.Collections.Generic.List<RendererVCAMotionDetectionAlert> ruleList)
        {
            try
            {
                // A null list fails here with an exception before any native call; an empty list
                // sends count 0 with an empty array. The array is built anew on each call, and
                // count always equals its length.
                RendererVCAMotionDetectionAlert[] rules = ruleList.ToArray();
                uint count = (uint)rules.Count();
                return (0 == VVTKRenderVCA_SetMotionDetectionAlert(_VcaCtx, count, rules));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetVCALineDetection(System.Collections.Generic.List<RendererVCALineDetection> ruleList)
        {
            try
            {
                // Same list-to-array pattern as the other rule setters: the whole set is sent in
                // one call with its length as the count, and true means a native result of 0.
                RendererVCALineDetection[] rules = ruleList.ToArray();
                uint count = (uint)rules.Count();
                return (0 == VVTKRenderVCA_SetLineDetection(_VcaCtx, count, rules));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetVCAFieldDetection(System.Collections.Generic.List<RendererVCAFieldDetection> ruleList)
        {
            try
            {
                RendererVCAFieldDetection[] rules = ruleList.ToArray();
                uint count = (uint)rules.Count();
                return (0 == VVTKRenderVCA_SetFieldDetection(_VcaCtx, count, rules));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetVCAFieldDetectionObjects(uint fieldIndex, System.Collections.Generic.List<RendererVCAPolygon> objectList)
        {
            try
            {
                // fieldIndex is passed through unchecked, and the polygons go with that one index
                // rather than replacing the field rules themselves.
                RendererVCAPolygon[] objects = objectList.ToArray();
                uint count = (uint)objects.Count();
                return (0 == VVTKRenderVCA_SetFieldDetectionObjects(_VcaCtx, fieldIndex, count, objects));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetVCACounting(System.Collections.Generic.List<RendererVCACounting> ruleList)
        {
            try
            {
                // Same pattern: null list throws, empty list sends count 0, and the result is true
                // only for native 0.
                RendererVCACounting[] rules = ruleList.ToArray();
                uint count = (uint)rules.Count();
                return (0 == VVTKRenderVCA_SetCounting(_VcaCtx, count, rules));
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public bool SetVCAFlowPathCounting(System.Collections.Generic.List<RendererVCAFlowPathCounting> ruleList)
        {
            try
            {
                // Same list-to-array pattern; the count is the array length, so the two cannot
                // disagree.
                RendererVCAFlowPathCounting[] rules = ruleList.ToArray();
                uint count = (uint)rules.Count();
                return (0 == VVTKRenderVCA_SetFlowPathCounting(_VcaCtx, count, rules));
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public bool SetVCAExclusiveArea(System.Collections.Generic.List<RendererVCAExclusiveArea> ruleList)
        {
            try
            {
                // Same list-to-array pattern for exclusive areas; whether they are drawn also
                // depends on ShowExclusiveArea in the overlay option.
                RendererVCAExclusiveArea[] rules = ruleList.ToArray();
                uint count = (uint)rules.Count();
                return (0 == VVTKRenderVCA_SetExclusiveArea(_VcaCtx, count, rules));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetVCASummary(RendererVCASummary summary)
        {
            try
            {
                // The struct goes by ref to the overlay context; the caller's copy is a parameter
                // copy, so native writes to it are not seen by the caller.
                return (0 == VVTKRenderVCA_SetSummary(_VcaCtx, ref summary));
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public bool SetVCABoundingBox(System.Collections.Generic.List<RendererVCABoundingBox> bboxList)
        {
            try
            {
                // Same list-to-array pattern; one call sends the whole list with its length as the
                // count.
                RendererVCABoundingBox[] bboxes = bboxList.ToArray();
                uint count = (uint)bboxes.Count();
                return (0 == VVTKRenderVCA_SetBoundingBox(_VcaCtx, count, bboxes));
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public bool SetVCAHuman(System.Collections.Generic.List<RendererVCAHuman> humanList)
        {
            try
            {
                // Same list-to-array pattern for humans; SetVCAHumanAttribute later passes an
                // index that the native side uses as it stands.
                RendererVCAHuman[] humans = humanList.ToArray();
                uint count = (uint)humans.Count();
                return (0 == VVTKRenderVCA_SetHuman(_VcaCtx, count, humans));
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public bool SetVCAHumanAttribute(uint index, RendererVCAObjectAttribute attribute)
        {
            try
            {
                // index is passed through with no range check against the last human list sent.
                return (0 == VVTKRenderVCA_SetHumanAttribute(_VcaCtx, index, ref attribute));
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public bool SetVCAFace(System.Collections.Generic.List<RendererVCAFace> faceList)
        {
            try
            {
                // Same list-to-array pattern for faces; true only for native 0.
                RendererVCAFace[] faces = faceList.ToArray();
                uint count = (uint)faces.Count();
                return (0 == VVTKRenderVCA_SetFace(_VcaCtx, count, faces));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetVCAVehicle(System.Collections.Generic.List<RendererVCAVehicle> vehicleList)
        {
            try
            {
                // Same list-to-array pattern for vehicles; SetVCAVehicleAttribute then takes an
                // index into the same kind of list.
                RendererVCAVehicle[] vehicles = vehicleList.ToArray();
                uint count = (uint)vehicles.Count();
                return (0 == VVTKRenderVCA_SetVehicle(_VcaCtx, count, vehicles));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetVCAVehicleAttribute(uint index, RendererVCAObjectAttribute attribute)
        {
            try
            {
                // index is not checked against the last vehicle list sent; the result is true only
                // for native 0.
                return (0 == VVTKRenderVCA_SetVehicleAttribute(_VcaCtx, index, ref attribute));
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public bool SetVCAMissingObject(System.Collections.Generic.List<RendererVCAMissingObject> objectList)
        {
            try
            {
                // Same list-to-array pattern; a null list throws before the native call.
                RendererVCAMissingObject[] objects = objectList.ToArray();
                uint count = (uint)objects.Count();
                return (0 == VVTKRenderVCA_SetMissingObject(_VcaCtx, count, objects));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool SetVCACellMotion(RendererVCACellMotion cellMotion)
        {
            try
            {
                // Sent by ref to the overlay context; whether it is drawn also depends on
                // ShowCellMotion in the overlay option, which the defaults set to 0.
                return (0 == VVTKRenderVCA_SetCellMotion(_VcaCtx, ref cellMotion));
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        private unsafe int VcaInitial()
        {
            // Returns 0 at once when the context already exists, so a second call neither creates
            // a second context nor loses the handle of the first.
            if (_vcaInited)
            {
                return 0;
            }

            int iret = 0;
            // Pins _VcaCtx so the native call can write the new handle into the field.
            fixed (IntPtr* phCtx = &_VcaCtx)
            {
                iret = VVTKRenderVCA_Initial(phCtx);
            }
            // The flag is set only on a zero result; on failure the native code is returned to
            // Initial, which then skips attaching the overlay.
            _vcaInited = ((0 == iret) ? true : false);

            return iret;
        }

        private unsafe void VcaRelease()
        {
            // Releasing only when the flag is set keeps a zero handle from reaching the native
            // release, and clearing it afterwards makes repeat calls do nothing.
            if (_vcaInited)
            {
                fixed (IntPtr* phCtx = &_VcaCtx)
                {
                    VVTKRenderVCA_Release(phCtx);
                }
                _vcaInited = false;
            }
        }

        public bool VcaSetOutputSize (Size outputSize)
        {
            // Has no try wrapper, unlike the other public calls; exceptions pass straight through,
            // and true means a native result of 0.
            return (0 == VVTKRenderVCA_SetOutputSize(_VcaCtx, outputSize));
        }

        public bool VcaUpdateBitmap()
        {
            // Same as VcaSetOutputSize: no wrapper, and true only for a native result of 0; with
            // no overlay it sends the zero _VcaCtx.
            return (0 == VVTKRenderVCA_UpdateBitmap(_VcaCtx));
        }

    }
}
