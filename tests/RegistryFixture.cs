using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace StartApplication.Tests
{
    /// <summary>
    /// Points Mono's registry at a fresh temporary folder before the first registry access, so the
    /// tests never write into the machine's own store. Every test that reads the registry belongs
    /// to this collection, which also keeps them from running in parallel.
    /// </summary>
    public sealed class RegistryFixture : IDisposable
    {
        private readonly string _store;

        public RegistryFixture()
        {
            _store = Path.Combine(Path.GetTempPath(), "StartApplication.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_store);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _store);
        }

        public void Dispose()
        {
            Directory.Delete(_store, true);
        }

        /// <summary>
        /// Removes what an earlier test wrote: the CAD keys and the launcher's own key.
        /// </summary>
        public void Clear()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Autodesk", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node", false);
            Registry.LocalMachine.DeleteSubKeyTree(RunnerInfo.PsScsInstallRegPath, false);
        }

        /// <summary>
        /// Writes the launcher's key as its installer would.
        /// </summary>
        public void WriteInstallDir(string installDir)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RunnerInfo.PsScsInstallRegPath))
            {
                key.SetValue("ProgramInstallationDirectory", installDir);
            }
        }

        /// <summary>
        /// Writes one AutoCAD product key, as its setup would, under baseKey\version\product.
        /// A null value is left out.
        /// </summary>
        public void WriteAcad(string baseKey, string version, string product, string productName, string location,
            string productNameShort = null)
        {
            using (var key = Registry.LocalMachine.CreateSubKey($@"{baseKey}\{version}\{product}"))
            {
                if (productName != null)
                {
                    key.SetValue("ProductName", productName);
                }

                if (location != null)
                {
                    key.SetValue("Location", location);
                }

                if (productNameShort != null)
                {
                    key.SetValue("ProductNameShort", productNameShort);
                }

                key.SetValue("Language", "English");
            }
        }
    }

    [CollectionDefinition("Registry")]
    public sealed class RegistryCollection : ICollectionFixture<RegistryFixture>
    {
    }
}
