/*
 * Hooks called around package saving. The manifest and package JSON hooks return their input
 * unchanged. The package hook merges font IDs, then deletes resource files and empty folders in
 * the temporary package folder that the package no longer references. The XML hook rewrites the
 * serialized package XML for older runtimes. The runtime version is read from ObjectContext under
 * "RuntimeVersion"; when it is absent, or not smaller than a threshold, the XML is left as it is.
 */
using System;
using System.IO;
using Obdenix.Common;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.ExitPoints
{
    /// <summary>
    /// PackageSaving exit point class
    /// has to be in this namespace or otherwise the pluginloader does not find this class
    /// </summary>
    internal class PackageSavingExitPoints
    {
        /// <summary>
        /// Manipulates manifest object before serializing.
        /// </summary>
        /// <param name="manifest"></param>
        /// <returns></returns>
        public static ManifestInfo BeforeSerializingManifest(ManifestInfo manifest)
        {
            // The manifest object is handed back exactly as received.
            return manifest;
        }

        /// <summary>
        /// Manipulates manifest xml after serializing.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static string AfterSerializingManifest(string xml)
        {
            return xml;
        }

        /// <summary>
        /// Manipulates package object before serializing.
        ///
        /// Merges internal IDs of same font family and weight.
        /// </summary>
        public static PackageInfo BeforeSerializingPackage(PackageInfo package, string tempPackageFolderPath)
        {
            // A null package skips all cleanup and is returned as null.
            if (package != null)
            {
                // Each step has its own try block, so a failed font merge is logged and resource
                // cleanup still runs; no exception leaves this method.
                try
                {
                    // merging internal IDs
                    CustomFontHelper.CheckForExistingCustomFont(package.Styles, package.Screens);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
                try
                {
                    // Remove unused resources
                    var resourcesFolderPath = Path.Combine(tempPackageFolderPath, "Resources");
                    var resourcesFileMap = FolderHelper.GetResourceFileMap(resourcesFolderPath);
                    foreach (var keyValuePair in resourcesFileMap)
                    {
                        // The key is a folder path on disk. Stripping the resources root and the
                        // leading backslash leaves the subfolder relative to it, e.g.
                        // "<temp>\Resources\Images" gives "Images"; the root folder itself gives
                        // an empty string.
                        var subFolder = keyValuePair.Key.Replace(resourcesFolderPath, string.Empty).TrimStart('\\');
                        foreach (var fileName in keyValuePair.Value)
                        {
                            // Resource keys use forward slashes, so "Images\a.png" becomes
                            // "Images/a.png" before the lookup; a file in the root folder gives
                            // just "a.png".
                            var path = Path.Combine(subFolder, fileName).Replace(@"\", "/");
                            if (package.Resources[path] == null)
                            {
                                // No resource matched, so the variable is reused for the full disk
                                // path of the unreferenced file.
                                path = Path.Combine(keyValuePair.Key, fileName);
                                if (File.Exists(path))
                                {
                                    try
                                    {
                                        // A file that can't be deleted stays on disk and saving
                                        // goes on.
                                        File.Delete(path);
                                    }
                                    catch (IOException)
                                    {
                                        // Doesn't matter here
                                    }
                                }
                            }
                        }
                    }
                    // Queried after the file deletions, so the emptiness check sees the folders as
                    // they are once unreferenced files are gone.
                    var folders = FolderHelper.GetEmptyResourceFolders(resourcesFolderPath);
                    foreach (var folder in folders)
                    {
                        if (Directory.Exists(folder))
                        {
                            try
                            {
                                // This delete is non-recursive, so a folder that still holds
                                // entries raises IOException, which is ignored.
                                Directory.Delete(folder);
                            }
                            catch (IOException)
                            {
                                // Doesn't matter here
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }

            return package;
        }

        /// <summary>
        /// Manipulates package xml after serializing.
        /// </summary>
        public static string AfterSerializingPackage(string xml)
        {
            // Null XML is returned before any Replace call runs on it.
            if(xml == null)
                return null;

            if (IsRuntimeVersionLessThen("2.10.0.0"))
            {
                // version 1.0.0.356 removed the 'controls:Obdenix' mapping from controls.xml
                // comparing with the constant value in controls.xml would be  more robust than checking for the version number
                if (IsRuntimeVersionLessThen("1.0.0.356"))
                {
                    if (IsRuntimeVersionLessThen("1.0.0.347"))
                    {
                        if (IsRuntimeVersionLessThen("1.0.0.331"))
                        {
                            xml = xml.Replace("<Obdenix xmlns=", "<ObdeNix xmlns=");
                            xml = xml.Replace("</Obdenix>", "</ObdeNix>");
                            xml = xml.Replace("using:Obdenix.", "using:ObdeNix.");
                            xml = xml.Replace("controls:Obdenix", "controls:ObdeNix");
                        }
                    }

                    xml = xml.Replace("<Obdenix xmlns=", "<ObdeNix xmlns=");
                    xml = xml.Replace("</Obdenix>", "</ObdeNix>");
                    xml = xml.Replace("using:Obdenix.", "using:ObdeNix.");
                    xml = xml.Replace("controls:Obdenix", "controls:ObdeNix");
                }

                // Each CanPush attribute is split into separate CanRead and CanWrite attributes
                // that carry the same value.
                xml = xml.Replace("CanPush=\"True\"", "CanRead=\"True\" CanWrite=\"True\"");
                xml = xml.Replace("CanPush=\"False\"", "CanRead=\"False\" CanWrite=\"False\"");
            }

            return xml;
        }

        /// <summary>
        /// The package JSON is handed back unchanged.
        /// </summary>
        public static string AfterSerializingPackageJson(string json)
        {
            return json;
        }

        /// <summary>
        /// Same check with the runtime version out value discarded.
        /// </summary>
        private static bool IsRuntimeVersionLessThen(string versionString)
        {
            return IsRuntimeVersionLessThen(versionString, out _);
        }
        /// <summary>
        /// Returns true only when RuntimeVersion is in ObjectContext, the given string parses, and
        /// the runtime is strictly smaller. In that case runtimeVersion holds the runtime's
        /// version; otherwise it is null.
        /// </summary>
        private static bool IsRuntimeVersionLessThen(string versionString, out ProductVersion runtimeVersion)
        {
            if (ObjectContext.TryGet("RuntimeVersion", out ProductVersion rtVersion) && ProductVersion.TryParse(versionString, out ProductVersion requiredRuntimeVersion))
            {
                if (rtVersion.SmallerThan(requiredRuntimeVersion))
                {
                    runtimeVersion = rtVersion;
                    return true;
                }
            }
            runtimeVersion = null;
            return false;
        }
    }
}
