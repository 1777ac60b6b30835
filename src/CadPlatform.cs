/*
 * Abstract base for one installed CAD program. It holds the identity read from the registry: name,
 * language, release, exe path, bitness and extra argument. Support checks, the working folder,
 * argument building and pre-launch registry preparation are left to Acad and Bricscads.
 */
using System;

namespace StartApplication
{
    public abstract class CadPlatform
    {
        protected CadPlatform(string productName, string language, Version release, string location, string platform, string registryArgument)
        {
            ProductName = productName;
            Language = language;
            Release = release;
            Location = location;
            Platform = platform;
            RegistryArgument = registryArgument;
        }
        
        public string ProductName { get; private set; }
        public string Language { get; private set; }
        public Version Release { get; private set; }
        public string Location { get; private set; }
        /// <summary>
        /// Bitness string, "x64" or "x86", as set by InstalledCadPlatforms. The subclasses compare
        /// it in IsSupported and embed it in WorkingDir.
        /// </summary>
        protected string Platform { get; set; }
        /// <summary>
        /// Together with Location, this identifies the stored choice in Settings.FindPlatform.
        /// </summary>
        public string RegistryArgument { get; set; }
        
        public abstract bool IsSupported { get; }
        public abstract string WorkingDir { get; }
        public abstract string GetArgument(string galmeriaInstallationDir);
        public abstract void PrepareRegistr(string galmeriaInstallationDir);
    }
}
