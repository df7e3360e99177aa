using System;
using System.IO;

namespace cysafen.Properties
	{
	// The library's resources: only the build date is read (Version.BuildDateAsText/BuildDate).
	// It is the date cysafen.dll was written, as a short date string.
	internal static class Resources
		{
		internal static string BuildDate
			{
			get {
				string sPath = typeof(Resources).Assembly.Location;
				DateTime Built = File.Exists(sPath) ? File.GetLastWriteTime(sPath) : DateTime.Now;
				return Built.ToShortDateString();
				}
			}
		}
	}
