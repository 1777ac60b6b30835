/*
 * Entry point: finds CAD installs, loads the saved choice from the application's HKLM key,
 * optionally shows the setup dialog and launches the chosen program with its module-loading
 * arguments. State between runs lives only in two registry values under
 * RunnerInfo.PsScsInstallRegPath. LoadSettings reads them and SaveSettings writes them. Main needs
 * an STA thread because it opens a WPF window. An exception leaving the try block is shown in a
 * message box and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Windows;
using Microsoft.Win32;

namespace StartApplication
{
    internal static class ProjectStudioStarter
    {
        /// <summary>
        /// Registry value names under the application key. The first holds the chosen exe path; the
        /// second holds that install's RegistryArgument.
        /// </summary>
        private const string CadPlaformFilePath = "CadPlaformFilePath";
        private const string CadArgument = "CadArgument";

        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                var cadPlatforms = InstalledCadPlatforms.GetPlatforms();
                // Unsupported installs still travel on in the list. The dialog view model and the
                // Count check below filter them.
                if (!cadPlatforms.Any(p => p.IsSupported))
                {
                    MessageBox.Show(
                        $"Для использования {RunnerInfo.AppName} необходим AutoCAD версии не ниже 2010. Для дальнейшей работы установите подходящую версию AutoCAD.",
                        "Не обнаружено поддерживаемой версии CAD платформы", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Throws when the application key or its ProgramInstallationDirectory is missing,
                // so startup stops before any dialog.
                var currentSettings = LoadSettings();
                var installDir = LoadInstallDir();

                // With exactly one supported install, that choice is forced and saved over any
                // stored one, and the dialog shows only with "setup". A user without write rights
                // to HKLM still starts it; the forced choice is then not kept.
                if (cadPlatforms.Count(p => p.IsSupported) == 1)
                {
                    currentSettings = Settings.FromCadPlatforms(cadPlatforms.First(p => p.IsSupported));
                    try
                    {
                        SaveSettings(currentSettings);
                    }
                    catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException)
                    {
                    }
                }

                // If the dialog is closed without Set, the old settings are written back unchanged
                // and RunAfter stays false, ending the run.
                if (args.Contains("setup") || currentSettings.NeedSetup)
                {
                    var setupResult = Setup(currentSettings, cadPlatforms);
                    currentSettings = setupResult.Settings;
                    SaveSettings(currentSettings);

                    if (!setupResult.RunAfter)
                    {
                        return;
                    }
                }

                // A stored choice that matches no current install, by path and argument, ends the
                // run without a message.
                var chosenCad = currentSettings.FindPlatform(cadPlatforms);
                if (chosenCad == null)
                {
                    return;
                }

                Run(chosenCad, installDir);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Reads ProgramInstallationDirectory through the 32-bit registry view, so on 64-bit
        /// Windows it comes from Wow6432Node. It is called here and again by each GetArgument, so a
        /// launch reads it twice.
        /// </summary>
        public static string LoadInstallDir()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                       RegistryView.Registry32).OpenSubKey(RunnerInfo.PsScsInstallRegPath))
            {
                if (key == null)
                {
                    throw new Exception(
                        $"Не найден путь в реестре до корневого каталога приложения {RunnerInfo.AppName}");
                }

                // The ?. operator covers a missing value, and whitespace-only text is rejected as
                // well.
                var installDir = key.GetValue("ProgramInstallationDirectory")?.ToString();
                if (string.IsNullOrWhiteSpace(installDir))
                {
                    throw new Exception("ProgramInstallationDirectory not found");
                }

                return installDir;
            }
        }

        private static void Run(CadPlatform cadPlatform, string galmeriaInstallationDir)
        {
            // Path.Combine inserts a separator between the install directory and WorkingDir,
            // unlike the plain concatenation inside GetArgument.
            var workDir = Path.Combine(galmeriaInstallationDir, cadPlatform.WorkingDir);
            var argumets = cadPlatform.GetArgument(galmeriaInstallationDir);
            // Runs after the arguments are built and before the process starts. Acad and Bricscads
            // implement it as empty.
            cadPlatform.PrepareRegistr(galmeriaInstallationDir);

            try
            {
                // A launch failure is shown in a message box and not rethrown, so Main ends
                // normally.
                Process.Start(new ProcessStartInfo(cadPlatform.Location)
                {
                    Verb = "open",
                    WindowStyle = ProcessWindowStyle.Normal,
                    WorkingDirectory = workDir,
                    Arguments = argumets
                });
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// Opening with SetValue rights under HKLM can throw when access is denied. After setup that
        /// exception reaches Main's handler. A missing key stores nothing.
        /// </summary>
        private static void SaveSettings(Settings currentSettings)
        {
            using (var key =
                   RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                       .OpenSubKey(RunnerInfo.PsScsInstallRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree,
                           RegistryRights.SetValue))
            {
                if (key == null)
                {
                    return;
                }

                // Written through the same 32-bit view that LoadSettings reads, so the next run
                // sees these values.
                key.SetValue(CadPlaformFilePath, currentSettings.CadPlaformFilePath);
                key.SetValue(CadArgument, currentSettings.CadArgument);
            }
        }

        /// <summary>
        /// Repeats LoadInstallDir's checks on the same key. Absent values become empty strings, and
        /// an empty path makes NeedSetup true.
        /// </summary>
        private static Settings LoadSettings()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                       RegistryView.Registry32).OpenSubKey(RunnerInfo.PsScsInstallRegPath))
            {
                if (key == null)
                {
                    throw new Exception(
                        $"Не найден путь в реестре до корневого каталога приложения {RunnerInfo.AppName}");
                }

                var installDir = key.GetValue("ProgramInstallationDirectory")?.ToString();
                if (string.IsNullOrWhiteSpace(installDir))
                {
                    throw new Exception("ProgramInstallationDirectory not found");
                }

                var cadPlatformFilePath = key.GetValue(CadPlaformFilePath)?.ToString() ?? string.Empty;
                var cadArgument = key.GetValue(CadArgument)?.ToString() ?? string.Empty;

                return new Settings(cadPlatformFilePath, cadArgument);
            }
        }

        /// <summary>
        /// Shows the dialog modally. Only DialogResult true, set by the Set button, takes the
        /// user's choice and the RunOnSetup flag. Any other close returns the given settings with
        /// RunAfter false.
        /// </summary>
        private static SettupResult Setup(Settings settings, ICollection<CadPlatform> cadPlaforms)
        {
            var psRunnerForm = new PsRunnerForm(cadPlaforms, settings);
            var dialogResult = psRunnerForm.ShowDialog();
            var runAfter = false;
            var newSettings = settings;

            if (dialogResult.HasValue && dialogResult.Value)
            {
                runAfter = psRunnerForm.RunnerFromViewModel.RunOnSetup;
                // The first selected row wins. If none is selected, the bare Exception goes to
                // Main's handler.
                var selectedViewModel = psRunnerForm.RunnerFromViewModel.Acads.FirstOrDefault(c => c.IsSelected);
                if (selectedViewModel == null)
                {
                    throw new Exception();
                }

                var cadPlatformFilePath = selectedViewModel.Platform.Location;
                var cadArgument = selectedViewModel.Platform.RegistryArgument;
                newSettings = new Settings(cadPlatformFilePath, cadArgument);
            }

            return new SettupResult(newSettings, runAfter);
        }
    }
}
