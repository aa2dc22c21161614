/*
 * Finds the folder that holds the native wave library and registers it with the Windows DLL search
 * path, which WaveDll's static constructor does before its first native call. The folder is the
 * first non-empty one of three: an appSettings entry chosen by process bitness, an install path in
 * the local-machine registry, and a fixed default. If registration fails, the error is logged and
 * thrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Horizon.Common.TraceLog;
using System.ComponentModel;

namespace Horizon.WaveLib.Net
{
    public class WaveEnvironment
    {
        public static String DEFAULT_WAVEDLL_PATH = @"C:\Program Files\Renvivan\Horizon\Agent\Blast\";

        public static String X64_WAVE_PATH = "wavex64";
        public static String X86_WAVE_PATH = "wavex86";

        public static String BLAST_REGISTRY = @"SOFTWARE\Renvivan\Horizon\Blast";
        public static String BLAST_REGISTRY_INSTALL_KEY = @"InstallPath";

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool SetDllDirectory(String lpPathName);

        /// <summary>
        /// The default is returned without checking that the folder exists.
        /// </summary>
        public static string GetWaveDllDirectory()
        {
            // Precedence order
            // 1. .config firts that is the assembly config: Unit Test or other test
            string path = GetWaveDllDirectoryFromConfig();
            if (false == String.IsNullOrEmpty(path))
            {
                return path;
            }

            // 2. Registry: Horizon Agent installed
            path = GetWaveDllDirectoryFromRegistry();
            if (false == String.IsNullOrEmpty(path))
            {
                return path;
            }

            // 3. Default
            return DEFAULT_WAVEDLL_PATH;
        }

        private static string GetWaveDllDirectoryFromRegistry()
        {
            string path = "";

            // OpenSubKey returns null when the key is absent, which leaves path empty so the
            // caller moves on to the default.
            using (RegistryKey horizon = Registry.LocalMachine.OpenSubKey(BLAST_REGISTRY))
            {
                if (null != horizon)
                {
                    path = (String) horizon.GetValue(BLAST_REGISTRY_INSTALL_KEY);
                    if (false == String.IsNullOrEmpty(path))
                    {
                        TraceLog.TraceInformation("{0}: App config was defined, wave dll path {1} was used.", MethodBase.GetCurrentMethod().Name, path);
                        return path;
                    }
                }
            }

            return path;
        }
        
        private static string GetWaveDllDirectoryFromConfig()
        {
            string path = "";
            // The key follows the process bitness, since a 32-bit process on a 64-bit OS can load
            // only the 32-bit library from "wavex86".
            string waveDllPath = AppConfig.GetAppSeting(Environment.Is64BitProcess ? X64_WAVE_PATH : X86_WAVE_PATH);
            if (false == String.IsNullOrEmpty(waveDllPath))
            {
                // A relative setting is resolved against this library's own folder. For example,
                // wavex64=wave64 with the library in D:\app gives D:\app\wave64. Path.Combine
                // returns an absolute setting unchanged.
                path = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), waveDllPath);
                TraceLog.TraceInformation("{0}: App config was defined, wave dll path {1} was used.", MethodBase.GetCurrentMethod().Name, path);
                return path;
            }

            return path;
        }

        public static bool SetDllDirectory()
        {
            string targetDir = GetWaveDllDirectory();

            // The kernel32 SetDllDirectory call replaces any directory set earlier in the process
            // and applies to later loads of wavedll.dll. When this runs from WaveDll's static
            // constructor, the thrown exception surfaces as a TypeInitializationException on first
            // use of WaveDll.
            if (!SetDllDirectory(targetDir))
            {
                var e = new InvalidOperationException(string.Format("Failed to set search path '{0}': {1}", targetDir,
                    new Win32Exception(Marshal.GetLastWin32Error()).Message));
                TraceLog.TraceError(e.ToString());

                throw e;
            }

            return true;
        }
    }
}
