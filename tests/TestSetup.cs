using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Horizon.Tests
{
    /// <summary>
    /// Points Mono's emulated LocalMachine hive at a fresh folder before any code reads the registry.
    /// </summary>
    internal static class TestSetup
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            var folder = Path.Combine(Path.GetTempPath(), "horizon-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
        }

        /// <summary>
        /// Writes the values under hive\path, replacing what was there.
        /// </summary>
        internal static void WriteKey(RegistryKey hive, string path, params object[] nameValuePairs)
        {
            hive.DeleteSubKeyTree(path, false);
            using (var key = hive.CreateSubKey(path))
            {
                for (int i = 0; i < nameValuePairs.Length; i += 2)
                {
                    key.SetValue((string)nameValuePairs[i], nameValuePairs[i + 1]);
                }
            }
        }
    }
}
