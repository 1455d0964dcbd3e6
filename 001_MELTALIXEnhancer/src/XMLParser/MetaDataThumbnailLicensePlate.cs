/*
 * Plain data holders for parsed metadata: a plate number with its 2D outline points, and a feature
 * vector with an ID and first/last times.
 */
using System.Collections.Generic;
using System.Windows;

namespace MELTALIX.Enhancer.XMLParser
{
    public class MetaDataObjectLicensePlate
    {
        public string PlateNumber;
        public List<Point> Polygon2D;
    }

    public class MetaDataThumbnailFeatureDatabase
    {
        public long ID;
        public List<float> Feature;
        public long FirstTime;
        public long LastTime;
    }
}
