/*
 * Constants for the display name in dialogs and messages, and the HKLM subkey holding the install
 * directory and CAD settings.
 */
namespace StartApplication
{
    public class RunnerInfo
    {
        public const string AppName = "Project Studio CS Водоснабжение 2023";
        public const string PsScsInstallRegPath = @"SOFTWARE\Galmeria\Project Studio CS Водоснабжение 22.0";
    }
}
