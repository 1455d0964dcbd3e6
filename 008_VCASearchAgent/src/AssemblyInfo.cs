namespace VCASearchAgent
{


    internal abstract class AssemblyInfo
    {
        internal const string Major = "1";						
        internal const string Minor = "0";						
        internal const string Build = "2";	                    					
        internal const string Revision = "0";					
        internal const string BuildDate = "";				
        internal const string Version = "1.0.2.0";				
        internal const string FileVersion = "1.0.2.0";
        internal const string AssemblyVersion = "1.0.2.0";
        internal const string CompanyName = "MELTALIX Inc.";				
        internal const string Copyright = @"Copyright (C) 2023";			
        internal const string Trademark = "";
        internal const string ProductName = "MELTALIX Smart Search Plug-in";		
        internal const string ProductNameShort = "RenvaFen";
        internal const string Description = "MELTALIX Smart Search Plug-in";
        internal const string Configuration = "Release";
        internal const string FullDescription = "MELTALIX Smart Search Plug-in";
    }
}
