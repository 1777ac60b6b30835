/*
 * Holds the stored CAD choice as an exe path plus its argument string and matches it back to a
 * detected install. SettupResult pairs the settings returned from the setup dialog with whether to
 * launch afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StartApplication
{
    public sealed class Settings
    {
        public string CadPlaformFilePath { get; private set; }

        public string CadArgument { get; private set; }

        /// <summary>
        /// An empty or whitespace path, which LoadSettings returns for a missing value, forces the
        /// setup dialog.
        /// </summary>
        public bool NeedSetup => string.IsNullOrWhiteSpace(CadPlaformFilePath);

        public Settings(string cadPlaformFilePath, string cadArgument)
        {
            CadPlaformFilePath = cadPlaformFilePath;
            CadArgument = cadArgument;
        }

        public CadPlatform FindPlatform(IEnumerable<CadPlatform> cadPlatforms)
        {
            // Location and RegistryArgument must both match, ignoring case. Returns null when no
            // install matches, e.g. after the program moved.
            return cadPlatforms.FirstOrDefault(
                cadPlatform => 
                    cadPlatform.Location.Equals(CadPlaformFilePath, StringComparison.InvariantCultureIgnoreCase) &&
                    cadPlatform.RegistryArgument.Equals(CadArgument, StringComparison.InvariantCultureIgnoreCase));
        }

        public static Settings FromCadPlatforms(CadPlatform cadPlatform)
        {
            // Used when exactly one supported install exists, to store it without asking.
            return new Settings(cadPlatform.Location, cadPlatform.RegistryArgument);
        }
    }

    internal sealed class SettupResult
    {
        public SettupResult(Settings settings, bool runAfter)
        {
            Settings = settings;
            RunAfter = runAfter;
        }

        public Settings Settings { get; private set; }
        public bool RunAfter { get; private set; }
    }
}
