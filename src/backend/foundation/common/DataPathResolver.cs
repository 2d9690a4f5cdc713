using System;
using System.IO;

namespace LandeRen.Foundation.Common
{
    /// <summary>
    /// Resolves the folders where the platform keeps its data.
    /// </summary>
    public class DataPathResolver
    {
        /// <summary>
        /// Gets the root folder for the data the platform writes while it runs (keys and secrets among it):
        /// the LANDEREN_VARIABLE_DATA_PATH environment variable where it is set, else LandeRen under the common application data folder.
        /// </summary>
        public static string VariableDataPath
        {
            get
            {
                // Read on every get, so setting the variable later in the process, as the tests
                // do, changes the path.
                var configuredPath = Environment.GetEnvironmentVariable("LANDEREN_VARIABLE_DATA_PATH");
                // An empty value counts as unset and falls back to the common application data
                // folder.
                if (!string.IsNullOrEmpty(configuredPath))
                {
                    return configuredPath;
                }
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LandeRen");
            }
        }
    }
}
