/*
 * Builds the path of a feature's program by joining the program's fixed file name to the install
 * folder it is given. Only AutoUpdate has a file name here.
 */
using System.Collections.Generic;
using System.IO;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class FolderPath
    {
        private static readonly Dictionary<EFeaurePath, string> ExecutableFileNames = new()
        {
            { EFeaurePath.AutoUpdate, "Torritix.SupportAssist.Client.AutoUpdate.exe" }
        };

        /// <summary>
        /// The feature's program in the install folder.
        /// </summary>
        public static string GetExecutableFilePath(EFeaurePath feature, string installDir)
        {
            // A feature missing from the map throws KeyNotFoundException. A null installDir makes
            // Path.Combine throw.
            return Path.Combine(installDir, ExecutableFileNames[feature]);
        }
    }
}
