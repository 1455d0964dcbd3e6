/*
 * Defines constant text labels for remote zoom and focus commands, plus numeric speed settings.
 * Five of the labels are also exposed through static getters, so they can be referenced as
 * properties. Nothing here holds state.
 */
using System;

namespace MELTALIX.Enhancer.RemoteFocus
{
    public static class RemoteFocusTypeStr
    {
        #region Const
        public const string ZoomIn = " Zoom in";
        public const string ZoomOut = "Zoom out";
        public const string FarFocus = "Far focus";
        public const string NearFocus = "Near focus";
        public const string AutoFocus = "Perform auto focus";
        public const string GetStatus = "Get focus status";
        public const string GetCapability = "Get capability";
        /// <summary>
        /// The speed levels are doubles while the defaults are ints, so any code that combines them
        /// gets an implicit int-to-double widening.
        /// </summary>
        public const double ZoomSpeedLevel = 7;
        public const double FocusSpeedLevel = 11;
        public const int DefaultZoomSpeed = 4;
        public const int DefaultFocusSpeed = 6;
        #endregion
        #region Binding String
        /// <summary>
        /// Each getter returns its constant unchanged on every call. GetStatus and GetCapability
        /// have no matching property.
        /// </summary>
        public static string RemoteFocusTypeZoomIn
        {
            get { return ZoomIn; }
        }

        public static string RemoteFocusTypeZoomOut
        {
            get { return ZoomOut; }
        }

        public static string RemoteFocusTypeFarFocus
        {
            get { return FarFocus; }
        }

        public static string RemoteFocusTypeNearFocus
        {
            get { return NearFocus; }
        }

        public static string RemoteFocusTypeAutoFocus
        {
            get { return AutoFocus; }
        }
        #endregion
    }
}
