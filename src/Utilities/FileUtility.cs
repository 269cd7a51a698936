using System;
using System.IO;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class FileUtility
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(FileUtility));

        /// <summary>
        /// Writes the PackageInstalled marker into the UWP certificate folder under programDataDir,
        /// which tells the UWP application that the package is installed.
        /// </summary>
        public static void CreatePackageInstalledFileForUWP(string programDataDir)
        {
            try
            {
                if (string.IsNullOrEmpty(programDataDir))
                {
                    _logger.Error("CreatePackageInstalledFileForUWP: no ProgramData folder, marker not written.");
                    return;
                }
                string uwpFolder = Path.Combine(programDataDir, "Agent", "Certificate", "UWP");
                Directory.CreateDirectory(uwpFolder);
                File.WriteAllText(Path.Combine(uwpFolder, "PackageInstalled"), string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Error("CreatePackageInstalledFileForUWP: " + ex.Message);
            }
        }
    }
}
