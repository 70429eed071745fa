using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JalmeNia.Revit.Extentions.Utilities;

namespace JalmeNia.Revit.Extentions.AppVerCheckUtils
{
    /// <summary>
    /// Asks the maker's update service for the newest build of an app. The service is reached through the
    /// file that the setting (environment variable JALMENIA_UPDATE_SERVICE) names, which holds its answer:
    /// &lt;Builds&gt;&lt;Build Package App VersionMajor VersionMinor VersionBuild UpdateUrl/&gt;&lt;/Builds&gt;.
    /// No setting or no file: the service lists nothing, so no update.
    /// </summary>
    public static class VersionCheck
    {
        public const string UpdateServiceSetting = "JALMENIA_UPDATE_SERVICE";

        /// <summary>
        /// True when the service lists a newer build of the app than this one; updateUrl is then its
        /// download address.
        /// </summary>
        public static bool IsUpdateRequiredForCurrentBuild(string appShortName, ref string updateUrl, string packageId, int versionMinor, int versionMajor, int versionBuild)
        {
            string answerFile = Environment.GetEnvironmentVariable(UpdateServiceSetting);
            if (string.IsNullOrEmpty(answerFile) || !File.Exists(answerFile))
            {
                return false;
            }
            Version current = new Version(versionMajor, versionMinor, versionBuild);
            XElement newest = XDocument.Load(answerFile).Root.Elements("Build")
                .Where(b => (string)b.Attribute("Package") == packageId && (string)b.Attribute("App") == appShortName)
                .OrderByDescending(ListedVersion).FirstOrDefault();
            if (newest == null || ListedVersion(newest) <= current)
            {
                return false;
            }
            updateUrl = (string)newest.Attribute("UpdateUrl");
            return true;
        }

        private static Version ListedVersion(XElement build)
        {
            return new Version((int)build.Attribute("VersionMajor"), (int)build.Attribute("VersionMinor"), (int)build.Attribute("VersionBuild"));
        }

        /// <summary>
        /// Caption of the menu entry that opens the update.
        /// </summary>
        public static string GetUpdateFunctionName(int componentsCount, string packageDisplayName)
        {
            if (componentsCount > 1)
            {
                return string.Format(TranslationUtilities.GetText("globalCaptionUpdatePackage", "Update {0} ({1} applications)"), packageDisplayName, componentsCount);
            }
            return string.Format(TranslationUtilities.GetText("globalCaptionUpdate", "Update {0}"), packageDisplayName);
        }
    }
}
