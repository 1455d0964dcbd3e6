using System;
using VideoOS.Platform;
using VideoOS.Platform.UI;

namespace DeepSearchClient
{
    internal abstract class AssemblyInfo
    {
        internal const string Major = "1";
        internal const string Minor = "0";
        internal const string Build = "1";
        internal const string Revision = "4";

        internal const string BuildDate = "";

        internal const string Version = Major + "." + Minor + "." + Build + "." + Revision;
        internal const string FileVersion = Major + "." + Minor + "." + Build + "." + Revision;
        internal const string AssemblyVersion = Major + "." + Minor + "." + Build + "." + Revision;
        internal const string CompanyName = "MELTALIX Inc.";
        internal const string Copyright = "Copyright (C) " + "2023";
        internal const string Trademark = "";

        internal const string ProductName = "MELTALIX Deep Search Plug-in";
        internal const string ProductNameShort = "ElmeTix";
        internal const string Description = "MELTALIX Deep Search Plug-in";

        internal const string Configuration = "Release";

        internal const string FullDescription =
                                    Description
                                    ;
    }
}
