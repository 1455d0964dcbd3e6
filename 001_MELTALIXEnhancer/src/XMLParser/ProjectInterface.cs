/*
 * Plain data for a camera projection message: lens and orientation fields plus a nested
 * cylindrical-stitch block. Create hands the parsed dictionary to ProjectCorrelator and returns
 * its result.
 */
using System;
using System.Collections.Generic;

namespace MELTALIX.Enhancer.XMLParser
{
    public class ProjectCylindStitch
    {
        public List<double[,]> Cam3DToLens3D;
        public int Cx;
        public int Cy;
        public int F;
        public double[] K;
        public List<double[,]> Lens2DToStream;
        public double R;
        public double Scale;
    }

    public class Project : VCAContent
    {
        public double[,] M1;
        public double[] D1;

        public int CamHeight;
        public bool IsFishEye;
        public string ModuleName;
        public int ORGHeight;
        public int ORGWidth;
        public double RollAngle;
        public double TiltAngle;
        public double ZoomPos;

        public bool IsCylindStitch;
        public string JSON;
        /// <summary>
        /// Created eagerly so its fields can be assigned without a null check, even when
        /// IsCylindStitch is false.
        /// </summary>
        public ProjectCylindStitch CylindStitch = new ProjectCylindStitch();

        public Project(string type, string dateTime) : base(type, dateTime) { }
        public static Project Create(Dictionary<string, Object> contentDict)
        {
            return ProjectCorrelator.Correlate(contentDict);
        }
    }
}
