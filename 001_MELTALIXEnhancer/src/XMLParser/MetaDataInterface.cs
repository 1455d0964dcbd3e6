/*
 * Plain field holders for per-object and per-thumbnail records. ObjMetaCorrelator fills them, and
 * MetaDataObjectMetaInfo groups them, with only one of its two lists created depending on which
 * message branch ran.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Media3D;

namespace MELTALIX.Enhancer.XMLParser
{
    public class MetaDataObjectDatabase
    {
        public long ID;
        public string Type;
        public string Attribute;

        public long FirstTime;
        public long LastTime;
        public string Thumbnail;
        /// <summary>
        /// Holds "POINT Z" or "LINESTRING Z" text, where the third value of each point is its
        /// timestamp.
        /// </summary>
        public string Trace;

        public MetaDataObjectDatabase() { }
    }

    public class MetaDataThumbnailDatabase
    {
        public long ID;
        public string Thumbnail;

        public MetaDataThumbnailDatabase() { }
    }

    public class MetaDataObjectMetaInfo
    {
        public List<MetaDataObjectDatabase> Objects;
        public List<MetaDataThumbnailDatabase> Thumbnails;

        public MetaDataObjectMetaInfo() { }
    }
}
