using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class AutoUpgradeUtilities
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(AutoUpgradeUtilities));

        /// <summary>
        /// Starts the AutoUpdate program of the install folder with the argument, without waiting, when
        /// it is signed by Torritix; else starts nothing.
        /// </summary>
        public static void InitiateAutoUpgradeSystemContext(EProcessArgument argument, string installBinDir, ICertificateUtility certificateUtility, IServiceWindowLauncher launcher)
        {
            string autoUpdatePath = FolderPath.GetExecutableFilePath(EFeaurePath.AutoUpdate, installBinDir);
            if (!certificateUtility.IsTorritixSignedFile(autoUpdatePath))
            {
                _logger.Error("AutoUpdate not started, it is not signed by Torritix: " + autoUpdatePath);
                return;
            }
            launcher.StartProcess(autoUpdatePath, argument.ToString(), false);
            _logger.Info($"AutoUpdate started with {argument}");
        }
    }
}
