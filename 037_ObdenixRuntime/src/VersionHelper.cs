/*
 * Builds a ProductVersion from the executing assembly's file version info. It uses the four
 * product version parts, and the file's private part as the fifth.
 */
using System.Diagnostics;
using System.Reflection;
using Obdenix.Common.Core.Versioning;

namespace Obdenix.Runtime;

public static class VersionHelper
{
	public static ProductVersion GetCurrentVersion()
	{
		var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
		return new ProductVersion(version.ProductMajorPart, version.ProductMinorPart, version.ProductBuildPart, version.ProductPrivatePart, version.FilePrivatePart);
	}
}
