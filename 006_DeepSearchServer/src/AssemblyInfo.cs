using System;

namespace DeepSearchServer
{
    internal abstract class AssemblyInfo
    {
        internal const string Major = @"1";
        internal const string Minor = @"0";
        internal const string Build = @"1";
        internal const string Revision = @"4";
        internal const string BuildDate = @"";

        internal const string Version = Major + "." + Minor + "." + Build + "." + Revision;

        internal const string FileVersion = Version;
        internal const string AssemblyVersion = Version;

        internal const string CompanyName = @"MELTALIX Inc.";
        internal const string Copyright = @"Copyright (C) 2023";
        internal const string Trademark = "";

        internal const string ProductName = @"MELTALIX Deep Search Server Plug-in";
        internal const string ProductNameShort = "MELTALIX" + "DeepSearchServerPlugin";

        internal const string Description = @"MELTALIX Deep Search Server Plug-in";
#if DEBUG
		internal const string Configuration = "Debug";
#else
		internal const string Configuration = "Release";
#endif
        internal const string FullDescription = Description;
    }
}
