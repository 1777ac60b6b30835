/*
 * Builds Acad and Bricscads objects and Settings directly, with no registry, to check the support
 * rules by release and platform, when Settings reports NeedSetup, and that FindPlatform gives null
 * when the saved path or switch fails to match.
 */
using System;
using Xunit;

namespace StartApplication.Tests
{
    /// <summary>
    /// The rules that need no registry: which releases are supported and when setup is needed.
    /// </summary>
    public sealed class RulesTests
    {
        /// <summary>
        /// Every release is major.0, with one fixed path and product switch, so only the major and
        /// platform vary between cases.
        /// </summary>
        private static Acad NewAcad(int major, string platform)
        {
            return new Acad("AutoCAD", "English", new Version(major, 0), @"C:\AutoCAD\acad.exe", platform,
                "/product \"ACAD\"", $@"R{major}.0\ACAD-0001:409");
        }

        /// <summary>
        /// x64 is supported from 20 through 24 and x86 still at 23 but not 24; arm64 is rejected
        /// even at 22.
        /// </summary>
        [Theory]
        [InlineData(19, "x64", false)]
        [InlineData(20, "x64", true)]
        [InlineData(24, "x64", true)]
        [InlineData(25, "x64", false)]
        [InlineData(23, "x86", true)]
        [InlineData(24, "x86", false)]
        [InlineData(22, "arm64", false)]
        public void AcadSupportsMajorsByPlatform(int major, string platform, bool supported)
        {
            Assert.Equal(supported, NewAcad(major, platform).IsSupported);
        }

        /// <summary>
        /// Support starts at 17.1, so 17.0 fails; 18.1 fails because support stays within major 17.
        /// </summary>
        [Theory]
        [InlineData(17, 0, false)]
        [InlineData(17, 1, true)]
        [InlineData(18, 1, false)]
        public void BricscadsSupportsFrom17Point1WithinMajor17(int major, int minor, bool supported)
        {
            var bricscad = new Bricscads("BricsCAD", "p", new Version(major, minor), @"C:\bricscad.exe", "x64", "");

            Assert.Equal(supported, bricscad.IsSupported);
        }

        [Fact]
        public void SettingsNeedSetupForEmptyOrBlankPath()
        {
            // An empty path or one of only whitespace means setup is needed, whatever the
            // argument; an empty argument alone does not.
            Assert.True(new Settings("", "").NeedSetup);
            Assert.True(new Settings("  ", "/product \"ACAD\"").NeedSetup);
            Assert.False(new Settings(@"C:\AutoCAD\acad.exe", "").NeedSetup);
        }

        [Fact]
        public void FindPlatformGivesNullWhenNothingMatches()
        {
            var platforms = new CadPlatform[] { NewAcad(23, "x64") };

            // Path and product switch must both match: the right path with /product "MAP" fails,
            // and so does another path with the right switch.
            Assert.Null(new Settings(@"C:\AutoCAD\acad.exe", "/product \"MAP\"").FindPlatform(platforms));
            Assert.Null(new Settings(@"C:\Other\acad.exe", "/product \"ACAD\"").FindPlatform(platforms));
        }
    }
}
