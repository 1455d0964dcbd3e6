/*
 * Defines the fixed strings for fisheye mount positions and dewarp modes, plus a settings object
 * for one fisheye lens with default values. DewarpTypeStr exposes each constant again through a
 * static property, so either form gives the same string.
 */
using System;

namespace MELTALIX.Enhancer.Fisheye
{
    public class FisheyeMountTypeStr
    {
        #region Const
        public const string Wall = "Wall";
        public const string Ceiling = "Ceiling";
        public const string Floor = "Floor";
        #endregion Const
    }

    public static class DewarpTypeStr
    {
        #region Const
        public const string Original = "Original";
        public const string Region = "Region";
        public const string Panorama = "Panorama";
        /// <summary>
        /// The value is spelled with a hyphen while the constant name has none, so comparisons
        /// should go through the constant rather than a typed literal.
        /// </summary>
        public const string DualPanorama = "Dual-Panorama";
        #endregion Const
        #region Binding String
        public static string DewarpTypeOriginal
        {
            get { return Original; }
        }
        public static string DewarpTypeRegion
        {
            get { return Region; }
        }
        public static string DewarpTypePanorama
        {
            get { return Panorama; }
        }
        public static string DewarpTypeDualPanorama
        {
            get { return DualPanorama; }
        }
        #endregion Binding String
    }

    public class FisheyeInfo
    {
        public bool IsFisheye { get; set; }
        public string ExtendedModelName { get; set; } = "FE8174";
        public string ModelName { get; set; } = "FE8174";
        public string MountType { get; set; } = FisheyeMountTypeStr.Ceiling;
        /// <summary>
        /// The defaults form a circle of radius 50 centred at 50,50 in a 100 by 100 image, so the
        /// circle touches all four image edges.
        /// </summary>
        public int FOVCenterX { get; set; } = 50;
        public int FOVCenterY { get; set; } = 50;
        public int FOVRadius { get; set; } = 50;
        public int ImageWidth { get; set; } = 100;
        public int ImageHeight { get; set; } = 100;
    }
}
