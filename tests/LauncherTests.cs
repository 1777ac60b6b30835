/*
 * Each test builds a throwaway registry through the shared fixture, then checks what the launcher
 * reads from it. InstalledCadPlatforms.GetPlatforms scans the native and Wow6432Node AutoCAD keys
 * into sorted platforms. Settings.FindPlatform matches a saved choice against that list, and
 * GetArgument turns the choice plus the install folder from ProjectStudioStarter.LoadInstallDir
 * into command-line switches. Because the tests share one store, they run in the Registry
 * collection, and each constructor wipes what the previous test wrote.
 */
using System;
using System.Linq;
using Xunit;

namespace StartApplication.Tests
{
    /// <summary>
    /// The registry side of the launcher, as Main joins it: GetPlatforms, the saved choice,
    /// the working folder and the arguments that load the starter module.
    /// </summary>
    [Collection("Registry")]
    public sealed class LauncherTests
    {
        private const string Native = @"SOFTWARE\Autodesk\AutoCAD";
        private const string Wow = @"SOFTWARE\Wow6432Node\Autodesk\AutoCAD";
        private const string InstallDir = @"C:\Galmeria\PS\";

        private readonly RegistryFixture _registry;

        public LauncherTests(RegistryFixture registry)
        {
            _registry = registry;
            // xUnit builds a new instance for every test while the fixture lives for the whole
            // collection, so clearing here keeps keys from earlier tests out of each scan.
            _registry.Clear();
        }

        [Fact]
        public void SavedChoiceStartsWithStarterModuleArgument()
        {
            _registry.WriteInstallDir(InstallDir);
            _registry.WriteAcad(Native, "R22.0", "ACAD-1001:409", "AutoCAD 2018", @"C:\Program Files\Autodesk\AutoCAD 2018", "ACAD");
            _registry.WriteAcad(Native, "R23.1", "ACAD-3001:409", "AutoCAD 2020", @"C:\Program Files\Autodesk\AutoCAD 2020", "ACAD");
            // The saved path and product switch differ only in letter case from the registry data
            // ("ACAD.EXE" against Location plus "\acad.exe"), so the match expected below must
            // ignore case.
            var saved = new Settings(@"c:\program files\autodesk\AUTOCAD 2020\ACAD.EXE", "/PRODUCT \"acad\"");

            var chosen = saved.FindPlatform(InstalledCadPlatforms.GetPlatforms());

            Assert.Equal("AutoCAD 2020", chosen.ProductName);
            // The working folder combines the release major (R23.1 gives Mod_R23) with the x64
            // platform of a key under the native branch.
            Assert.Equal(@"Mod_R23\x64", chosen.WorkingDir);
            // The result is the registry product switch, then /ld with the quoted path install dir
            // + working dir + GalmeriaStarter.arx.
            Assert.Equal(@"/product ""ACAD"" /ld ""C:\Galmeria\PS\Mod_R23\x64\GalmeriaStarter.arx""",
                chosen.GetArgument(ProjectStudioStarter.LoadInstallDir()));
        }

        [Fact]
        public void SingleSupportedInstallBecomesTheChoice()
        {
            _registry.WriteAcad(Native, "R19.1", "ACAD-D001:409", "AutoCAD 2014", @"C:\AutoCAD 2014");
            _registry.WriteAcad(Native, "R24.0", "ACAD-4101:409", "AutoCAD 2021", @"C:\AutoCAD 2021");
            var platforms = InstalledCadPlatforms.GetPlatforms();

            // R19.1 is unsupported, so Single picks the 2021 entry; settings made from it need no
            // setup and find it again.
            var forced = Settings.FromCadPlatforms(platforms.Single(p => p.IsSupported));

            Assert.False(forced.NeedSetup);
            Assert.Equal("AutoCAD 2021", forced.FindPlatform(platforms).ProductName);
        }

        [Fact]
        public void ScanSortsByReleaseAndKeepsUnsupported()
        {
            _registry.WriteAcad(Native, "R24.0", "ACAD-4101:409", "AutoCAD 2021", @"C:\AutoCAD 2021");
            _registry.WriteAcad(Native, "R19.1", "ACAD-D001:409", "AutoCAD 2014", @"C:\AutoCAD 2014");
            // "Rnext" cannot be parsed as a release and is expected to come out as 1.0, so it
            // sorts first.
            _registry.WriteAcad(Native, "Rnext", "ACAD-X001:409", "AutoCAD Next", @"C:\AutoCAD Next");
            // This key has no ProductName and the next has no Location; neither appears in the
            // expected list of five.
            _registry.WriteAcad(Native, "R23.0", "ACAD-N001:409", null, @"C:\No Name");
            _registry.WriteAcad(Native, "R23.0", "ACAD-N002:409", "AutoCAD No Location", null);
            _registry.WriteAcad(Wow, "R24.0", "ACAD-4101:409", "AutoCAD 2021 x86", @"C:\x86\AutoCAD 2021");
            _registry.WriteAcad(Wow, "R21.0", "ACAD-2001:409", "AutoCAD 2017 x86", @"C:\x86\AutoCAD 2017");

            var platforms = InstalledCadPlatforms.GetPlatforms().ToList();

            // Sorting is by release only; the two 24.0 entries tie, so they are picked by product
            // name further down.
            Assert.Equal(new[] { new Version(1, 0), new Version(19, 1), new Version(21, 0), new Version(24, 0), new Version(24, 0) },
                platforms.Select(p => p.Release));
            // Location gets "\acad.exe" appended.
            Assert.Equal(@"C:\AutoCAD Next\acad.exe", platforms[0].Location);
            Assert.False(platforms[0].IsSupported);
            Assert.False(platforms[1].IsSupported);
            Assert.Equal(@"Mod_R21\x86", platforms[2].WorkingDir);
            Assert.True(platforms[2].IsSupported);
            var x64 = platforms.Single(p => p.ProductName == "AutoCAD 2021");
            var x86 = platforms.Single(p => p.ProductName == "AutoCAD 2021 x86");
            Assert.True(x64.IsSupported);
            // The same 24.0 release is supported from the native branch but not from Wow6432Node,
            // which yields x86.
            Assert.False(x86.IsSupported);
        }

        [Fact]
        public void ProductSwitchComesFromProductNameShort()
        {
            _registry.WriteAcad(Native, "R19.1", "ACAD-D001:409", "AutoCAD 2014", @"C:\AutoCAD 2014", "ACAD");
            _registry.WriteAcad(Native, "R20.0", "ACAD-E001:409", "AutoCAD 2015", @"C:\AutoCAD 2015");
            _registry.WriteAcad(Native, "R21.0", "ACAD-F001:409", "AutoCAD Map 3D 2017", @"C:\Map 2017", "MAP Map 3D");

            var arguments = InstalledCadPlatforms.GetPlatforms().Select(p => p.RegistryArgument);

            // Results follow release order. A missing ProductNameShort gives an empty argument,
            // and only the first word of "MAP Map 3D" becomes the product.
            Assert.Equal(new[] { "", "/product \"ACAD\"", "/product \"MAP\"" }, arguments);
        }

        [Fact]
        public void BricscadsLoadsBrxModuleWithoutProductSwitch()
        {
            _registry.WriteInstallDir(InstallDir);
            var bricscad = new Bricscads("BricsCAD V17", "p", new Version(17, 1), @"C:\Bricsys\bricscad.exe", "x64", "");

            // BricsCAD loads a .brx under Mod_V17 with no /product switch, and the trailing
            // backslash of the install dir is not doubled.
            Assert.Equal(@"/ld ""C:\Galmeria\PS\Mod_V17\x64\GalmeriaStarter.brx""", bricscad.GetArgument(InstallDir));
        }

        [Fact]
        public void LoadInstallDirThrowsWithoutKeyOrValue()
        {
            // With no launcher key at all, a plain Exception is thrown.
            Assert.Throws<Exception>(() => ProjectStudioStarter.LoadInstallDir());

            // A value of only whitespace counts as missing, and the message names the value.
            _registry.WriteInstallDir(" ");

            Assert.Equal("ProgramInstallationDirectory not found",
                Assert.Throws<Exception>(() => ProjectStudioStarter.LoadInstallDir()).Message);
        }
    }
}
