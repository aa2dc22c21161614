/*
 * Reads appSettings values from the .config file that sits beside an assembly, opened as a mapped
 * exe configuration. A missing file, an open error, a missing key and an empty value all collapse
 * to null or an empty string, so callers only test for emptiness.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Horizon.WaveLib.Net
{
    internal static class AppConfig
    {
        public static Configuration GetConfiguration(Assembly assembly, ConfigurationUserLevel userLevel = ConfigurationUserLevel.None)
        {
            // For an assembly loaded from X\a.dll, the file read is X\a.dll.config.
            var configPath = assembly.Location + ".config";
            if (false == File.Exists(configPath))
            {
                Horizon.Common.TraceLog.TraceLog.TraceInformation("Config file of assembly {0} does not exist.", assembly.ToString());
                return null;
            }

            try
            {
                var fileMap = new ExeConfigurationFileMap() { ExeConfigFilename = configPath };
                return ConfigurationManager.OpenMappedExeConfiguration(fileMap, userLevel);
            }
            catch (Exception e)
            {
                Horizon.Common.TraceLog.TraceLog.TraceException(e);
            }

            // This line is reached only after an open failure has been logged, and callers treat
            // it the same as a missing file.
            return null;
        }

        public static string GetAppSeting(Configuration config, string key)
        {
            if (null == config)
            {
                return string.Empty;
            }

            var element = config.AppSettings.Settings[key];
            if (null != element)
            {
                var value = element.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// This resolves the configuration of the assembly that called this overload, and it
        /// reopens the file on every call.
        /// </summary>
        public static string GetAppSeting(string key)
        {
            return GetAppSeting(GetConfiguration(Assembly.GetCallingAssembly()), key);
        }
    }
}
