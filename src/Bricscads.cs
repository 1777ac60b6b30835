/*
 * Launch details for one Bricscads install. Support is a minimum minor per major release, and the
 * command line is only a /ld load of a .brx module from the per-version working folder.
 */
using System;
using System.Collections.Generic;

namespace StartApplication
{
    public sealed class Bricscads : CadPlatform
    {
        /// <summary>
        /// Maps each supported major to its lowest accepted minor. Only major 17 is listed, and it
        /// needs minor 1 or above.
        /// </summary>
        private static readonly Dictionary<int, int> SupportedVersions = new Dictionary<int, int>()
        {
            { 17, 1},
        };

        public Bricscads(string productName, string language, Version release, string location, string platform,
            string registryArgument)
            : base(productName, language, release, location, platform, registryArgument)
        {
        }

        public override bool IsSupported
        {
            get
            {
                // Majors absent from the table are unsupported. Example: 18.0 gives false, 17.0
                // gives false, 17.2 gives true.
                if (!SupportedVersions.ContainsKey(Release.Major))
                {
                    return false;
                }

                var minorVersion = SupportedVersions[Release.Major];
                return Release.Minor >= minorVersion;
            }
        }

        public override string WorkingDir => $"Mod_V{Release.Major}\\{Platform}";

        public override string GetArgument(string galmeriaInstallationDir)
        {
            var installDir = ProjectStudioStarter.LoadInstallDir();
            var brxFilePath = installDir + $"{WorkingDir}\\GalmeriaStarter.brx";
            // Unlike Acad, no RegistryArgument prefix is added. The registry install directory is
            // joined to WorkingDir without a separator, giving <dir>Mod_V17\x64\...brx.
            return $"/ld \"{brxFilePath}\"";
        }
        
        public override void PrepareRegistr(string galmeriaInstallationDir)
        {
        }
    }
}
