/*
 * Builds the list of CAD installs by walking HKLM registry trees. For each release subkey and each
 * product subkey below it, registry values become an Acad or Bricscads object tagged x64 or x86.
 * Each gatherer reads the default-view key first, then the Wow6432Node key as x86, and sorts the
 * result by Release. GetPlatforms collects only the Acad entries. Acad products lacking a product
 * name or location are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace StartApplication
{
    internal class InstalledCadPlatforms
    {
        /// <summary>
        /// Only Acad installs enter this list, in GetAcads' release-sorted order.
        /// </summary>
        public static ICollection<CadPlatform> GetPlatforms()
        {
            var cadPlatforms = new List<CadPlatform>();
            cadPlatforms.AddRange(GetAcads());
            return cadPlatforms;
        }

        private static IEnumerable<CadPlatform> GetBricscads()
        {
            var cadPlatforms = new List<CadPlatform>();
            var bricscadBaseNode = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Bricsys\Bricscad");
            // On a 64-bit OS the default-view key is tagged x64, otherwise x86.
            cadPlatforms.AddRange(GetBricscads(bricscadBaseNode, Environment.Is64BitOperatingSystem ? "x64" : "x86"));
            if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Bricsys\Bricscad") != null)
            {
                //HKLM\SOFTWARE\Wow6432Node\Bricsys\Bricscad
                bricscadBaseNode = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Bricsys\Bricscad");
                cadPlatforms.AddRange(GetBricscads(bricscadBaseNode, "x86"));
            }

            // Version.CompareTo orders by major, minor, build and revision. Entries with an
            // unreadable FullVersion fall back to 1.0 and sort first.
            cadPlatforms.Sort((a1, a2) => a1.Release.CompareTo(a2.Release));

            return cadPlatforms;
        }

        private static IEnumerable<CadPlatform> GetBricscads(RegistryKey bricscadNode, string platform)
        {
            // A missing base key yields an empty list rather than an error.
            if (bricscadNode == null)
            {
                return new List<CadPlatform>();
            }

            var cadPlatforms = new List<CadPlatform>();
            var subKeyNames = bricscadNode.GetSubKeyNames();

            foreach (var subKeyName in subKeyNames)
            {
                var versionKey = bricscadNode.OpenSubKey(subKeyName);
                var productIds = versionKey.GetSubKeyNames();

                foreach (var productId in productIds)
                {
                    var productKey = versionKey.OpenSubKey(productId);

                    // A missing or unparsable FullVersion becomes 1.0, which Bricscads.IsSupported
                    // rejects.
                    if (!Version.TryParse(productKey.GetValue("FullVersion", string.Empty).ToString(), out var version))
                    {
                        version = new Version(1, 0);
                    }

                    // InstallDir is joined to bricscad.exe without a separator, so it must end
                    // with one. The product id subkey name is passed as Language.
                    var location = productKey.GetValue("InstallDir", string.Empty).ToString();
                    var productName = $"BricsCAD V{version.Major} ({productId})";
                    var bricscadLocation = $"{location}bricscad.exe";

                    var registryArgument = string.Empty;
                    cadPlatforms.Add(new Bricscads(productName, productId, version, bricscadLocation, platform,
                        registryArgument));
                }
            }

            return cadPlatforms;
        }

        private static IEnumerable<CadPlatform> GetAcads()
        {
            var cadPlatforms = new List<CadPlatform>();
            // Read through the default registry view. Entries here are tagged by OS bitness, not
            // by process bitness.
            var acadBaseNode = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Autodesk\AutoCAD");
            cadPlatforms.AddRange(GetAcads(acadBaseNode, Environment.Is64BitOperatingSystem ? "x64" : "x86"));
            // The Wow6432Node tree is read only when the first key exists, and its entries are
            // always tagged x86.
            if (acadBaseNode != null)
            {
                // The first handle is released before the variable is reused for the second key.
                acadBaseNode.Dispose();
                acadBaseNode = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Autodesk\AutoCAD");
                cadPlatforms.AddRange(GetAcads(acadBaseNode, "x86"));
                acadBaseNode?.Dispose();
            }

            // Sorted ascending by Release. List.Sort is unstable, so installs with equal releases
            // have no fixed relative order.
            cadPlatforms.Sort((a1, a2) => a1.Release.CompareTo(a2.Release));

            return cadPlatforms;
        }

        private static IEnumerable<CadPlatform> GetAcads(RegistryKey acadNode, string platform)
        {
            if (acadNode == null)
            {
                return new List<CadPlatform>();
            }

            var cadPlatforms = new List<CadPlatform>();
            var subKeyNames = acadNode.GetSubKeyNames();

            foreach (var subKeyName in subKeyNames)
            {
                // Release subkeys are taken as one leading character plus a version, e.g. R24.0
                // becomes 24.0. Names that still do not parse become 1.0, which IsSupported
                // rejects.
                if (!Version.TryParse(subKeyName.Remove(0, 1), out var version))
                {
                    version = new Version(1, 0);
                }

                var versionKey = acadNode.OpenSubKey(subKeyName);
                // A subkey just listed but not openable aborts the whole scan with a bare
                // Exception, which Main shows and rethrows.
                if (versionKey == null)
                {
                    throw new Exception();
                }

                // Product paths are made relative to acadNode, e.g. R24.0\<id>, so versionKey can
                // be disposed first. Select is deferred but only joins names already copied into
                // the array returned by GetSubKeyNames.
                var productIds = versionKey.GetSubKeyNames().Select(m => Path.Combine(subKeyName, m));
                versionKey.Dispose();

                foreach (var productId in productIds)
                {
                    // Opened from the base node using the combined relative path. A product key
                    // that cannot be opened is skipped.
                    var productKey = acadNode.OpenSubKey(productId);
                    if (productKey == null)
                    {
                        continue;
                    }

                    var productName = productKey.GetValue("ProductName", string.Empty).ToString();
                    var language = productKey.GetValue("Language", string.Empty).ToString();
                    var pathToFolder = productKey.GetValue("Location", string.Empty).ToString();

                    // Must run before productKey is disposed, since GetAcadProduct reads
                    // ProductNameShort from it.
                    var registryArgument = GetAcadProduct(productKey, version);
                    productKey.Dispose();

                    // Installs without ProductName or Location are not offered. Language may stay
                    // empty.
                    if (string.IsNullOrEmpty(productName) || string.IsNullOrEmpty(pathToFolder))
                    {
                        continue;
                    }

                    var acadLocation = $"{pathToFolder}\\acad.exe";
                    // productId here is the relative subkey path, and it is stored as
                    // Acad.KeyPath.
                    cadPlatforms.Add(
                        new Acad(productName, language, version, acadLocation, platform, registryArgument, productId));
                }
            }

            return cadPlatforms;
        }

        /// <summary>
        /// Builds the /product switch for release 20 and newer. Example: ProductNameShort "ABC DEF"
        /// splits on spaces to ABC and gives /product "ABC". An empty value splits to one empty
        /// string, so ACAD is used. Majors below 20 return an empty string.
        /// </summary>
        private static string GetAcadProduct(RegistryKey cadKey, Version version)
        {
            if (version.Major < 20)
            {
                return "";
            }

            var names = cadKey.GetValue("ProductNameShort", string.Empty).ToString().Split(' ');
            var productName = names.FirstOrDefault();

            if (string.IsNullOrEmpty(productName))
            {
                productName = "ACAD";
            }

            return $"/product \"{productName}\"";
        }
    }
}
