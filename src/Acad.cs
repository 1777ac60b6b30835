/*
 * Launch details for one install found by InstalledCadPlatforms.GetAcads. Support depends on the
 * release major and the bitness. The command line adds a /ld load of an .arx module from the
 * per-release working folder under the directory read by ProjectStudioStarter.LoadInstallDir.
 */
using System;
using System.Linq;

namespace StartApplication
{
    public sealed class Acad : CadPlatform
    {
        /// <summary>
        /// Majors accepted for x64 installs. The x86 list is the same without 24.
        /// </summary>
        private static readonly int[] SupportedVersions64 = { 20, 21, 22, 23, 24 };
        private static readonly int[] SupportedVersions86 = { 20, 21, 22, 23 };

        public Acad(string productName, string language, Version release, string location, string platform, string registryArgument, string keyPath)
            : base(productName, language, release, location, platform, registryArgument)
        {
            KeyPath = keyPath;
        }

        private string KeyPath { get; set; }

        public override bool IsSupported
        {
            get
            {
                // Any Platform string other than x64 or x86 is unsupported. Example: Release 24.1
                // gives true on x64 and false on x86.
                if (Platform == "x64")
                {
                    return SupportedVersions64.Contains(Release.Major);
                }

                return Platform == "x86" && SupportedVersions86.Contains(Release.Major);
            }
        }

        /// <summary>
        /// Relative folder, e.g. Mod_R23\x64 for release 23.x on x64. Run combines it with the
        /// install directory.
        /// </summary>
        public override string WorkingDir => $"Mod_R{Release.Major}\\{Platform}";

        public override string GetArgument(string galmeriaInstallationDir)
        {
            // The galmeriaInstallationDir parameter is not read. The directory is loaded from the
            // registry again and joined to WorkingDir with no separator, so the stored value needs
            // its trailing backslash.
            var installDir = ProjectStudioStarter.LoadInstallDir();
            var arxFilePath = installDir + $"{WorkingDir}\\GalmeriaStarter.arx";
            // Example: "/product \"ACAD\"" gives /product "ACAD" /ld "<dir>Mod_R23\x64\...arx".
            // For majors below 20 the leading argument is empty.
            return $"{RegistryArgument} /ld \"{arxFilePath}\"";
        }


        public override void PrepareRegistr(string galmeriaInstallationDir)
        {
        }
    }
}
