/*
 * Runs the upgrade path when the host calls Intialization. It installs a certificate, marks
 * upgrade setup as in progress, and creates key data and a package marker file. It upgrades the
 * database when the previous version calls for it, moves a pending auto-upgrade checksum into its
 * own record, and replaces the auto-update scheduled task. It then writes the upgrade flags, sets
 * registry and folder permissions, fills in a missing language and removes a leftover folder and
 * registry key. The data store is resolved lazily through the agent passed to Intialization. The
 * whole sequence sits in one try, so an exception from a step without its own catch stops every
 * later step and is only logged.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DatabaseUpgrade;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.BootStrapper.Contracts;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using System;
using System.IO;
using System.Net;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper
{

    [SupportedOSPlatform("windows")]
    public class BootStrapperUpgrade : IBootStrapperUpgrade
    {
        /// <summary>
        /// Store the Central Data Store instance.
        /// </summary>
        private ICentralDataStore _centralDataStore;
        /// <summary>
        /// Caches the first non-null resolution; a null or mismatched result is retried on the next
        /// access.
        /// </summary>
        public ICentralDataStore CentralDataStore
        {
            get
            {
                if (_centralDataStore is null)
                {
                    _centralDataStore = _pluginResolver.GetInternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;
                }
                return _centralDataStore;
            }
        }

        private IAgent _agent;

        /// <summary>
        /// Instance to Logger interface
        /// </summary>
        private readonly ILogger _logger = LogManager.GetLogger(typeof(BootStrapperUpgrade));

        private readonly IBootStrapperUtility _msiUtility;

        /// <summary>
        /// Store the PluginResolver instance.
        /// </summary>
        private readonly IPluginResolver _pluginResolver;
        private readonly IRegistryUtility _registryUtility;
        /// <summary>
        /// Task name passed to SCHTASKS when the existing auto-update task is removed.
        /// </summary>
        private const string AutoUpdateScheduledTaskName = "Torritix SupportAssistAgent AutoUpdate";
        private readonly IServiceWindowLauncher _serviceWindowLauncher;
        private readonly IEncryptionDecryption _encryptionDecryption;
        private readonly ICertificateUtilityExtn _certificateUtilityExtn;

        public BootStrapperUpgrade(IBootStrapperUtility msiUtility, IPluginResolver pluginResolver, IRegistryUtility registryUtility, IServiceWindowLauncher serviceWindowLauncher, IEncryptionDecryption encryptionDecryption, ICertificateUtilityExtn certificateUtilityExtn)
        {
            _msiUtility = msiUtility;
            _pluginResolver = pluginResolver;
            _registryUtility = registryUtility;
            _serviceWindowLauncher = serviceWindowLauncher;
            _encryptionDecryption = encryptionDecryption;
            _certificateUtilityExtn = certificateUtilityExtn;
        }

        /// <summary>
        /// Initialize handler for Plugin service
        /// </summary>
        /// <param name="agent">Framework host of type Agent</param>
        public void Intialization(IAgent agent)
        {
            // Set before the try so every lookup inside it uses this agent.
            _agent = agent;
            try
            {
                _logger.Info("BootStrapper Upgrade service functionality started");
                InstallCertificate();
                // Marks upgrade setup as in progress before any upgrade work starts.
                IntialSetup();
                var installDetails = CentralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                string installProgramDataDir = installDetails?.ProgramDataDir;
                _certificateUtilityExtn.GenerateAsymmetricData(installProgramDataDir);
                FileUtility.CreatePackageInstalledFileForUWP(installProgramDataDir);
                // UpgradeDB has no catch of its own around the database upgrade, so a failure
                // there skips every later step, including the flag updates.
                UpgradeDB();
                UpgradeCheckSum();
                // The existing task is deleted before the utility creates it again, so the task is
                // rebuilt from the current install details.
                DeleteAutoUpdateTaskSchedule();
                _msiUtility.CreateAutoUpdateTaskSchedule();
                UpdateUpgradeValues();
                _msiUtility.SetSecureRegistryKeyPermission();
                // The folder walk runs on a thread-pool task that is not awaited; Intialization
                // goes on without it, and an exception thrown inside it does not reach the catch
                // below.
                _ = Task.Run(() =>
                {
                    _msiUtility.SetFolderPermission();
                });
                SaveLanguage();
                CleanOldCommercialFolders(); //Older versions completely removed
            }
            catch (Exception ex)
            {
                _logger.Error($"Error occurred during Upgrade service start MSI {ex}");
            }
        }

        private void SaveLanguage()
        {
            // Unlike the fresh install, the language is only derived when the stored value is
            // null, empty or whitespace, so a language saved before the upgrade is kept.
            if (string.IsNullOrWhiteSpace(CentralDataStore.GetAppSettingsValueAsync(EAppSetting.Language).ConfigureAwait(false).GetAwaiter().GetResult()))
            {
                _msiUtility.SaveLanguage();
            }
        }

        private void UpdateUpgradeValues()
        {
            try
            {
                _logger.Info("UpdateUpgradeValues method started.");

                // If any write here throws, the rest of this block is skipped, including the
                // IsCommercialMsi write and the timestamp step.
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.AppNewInstall, "false").ConfigureAwait(false).GetAwaiter().GetResult();
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.AppUpgradeInProgress, "true").ConfigureAwait(false).GetAwaiter().GetResult();
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.SupportAssistRebrandScenario, "true").ConfigureAwait(false).GetAwaiter().GetResult();
                _registryUtility.SetPropertyValue(ERegistryKey.LastLaunchTime.ToString(), DateTime.Now.ToUnixTimeStamp().ToString());

                CentralDataStore.SaveAppSettingValueAsync(EAppSetting.IsCommercialMsi, "false").ConfigureAwait(false).GetAwaiter().GetResult();

                SetFormatedFullSysInfoTimeStamp();
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateUpgradeValues: " + ex.Message);
            }
        }

        private void SetFormatedFullSysInfoTimeStamp()
        {
            // A non-blank stored value is left unchanged; a null, empty or whitespace value is
            // rewritten as string.Empty.
            string lastFullSysInfoCollectionDate = CentralDataStore.GetAppSettingsValueAsync(EAppSetting.FullSystemInfo_LastUpdateInUTC).ConfigureAwait(false).GetAwaiter().GetResult();
            if (!string.IsNullOrWhiteSpace(lastFullSysInfoCollectionDate))
            {
                return;
            }

            CentralDataStore.SaveAppSettingValueAsync(EAppSetting.FullSystemInfo_LastUpdateInUTC, string.Empty).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private void UpgradeDB()
        {
            // A null install-details result gives a null UpgradedFrom, which counts as empty and
            // so takes the full upgrade.
            string upgradedFrom = CentralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.UpgradedFrom;
            // Example: an UpgradedFrom of "3.10.2", or an empty value, runs the full package
            // upgrade; a value with any other prefix skips it.
            if (string.IsNullOrEmpty(upgradedFrom) || upgradedFrom.StartsWith("3.10"))
            {
                new DBUpgrade(_registryUtility).FullPackageDBUpgrade(CentralDataStore, _encryptionDecryption);
                // After the upgrade, the stored proxy is applied process-wide through
                // WebRequest.DefaultWebProxy, so later web requests in this process use it.
                WebRequest.DefaultWebProxy = ProxyUtility.ConvertProxyToWebProxy(CentralDataStore.GetProxyAsync().GetAsyncResult());
            }

            // This folder under CommonApplicationData is removed recursively whether or not the
            // database upgrade ran.
            string pcdrFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"PCDr");
            if (Directory.Exists(pcdrFolderPath))
            {
                // A locked file is only logged, so the upgrade steps after this one still run.
                try
                {
                    Directory.Delete(pcdrFolderPath, true);
                }
                catch (Exception ex)
                {
                    _logger.Error("UpgradeDB: " + ex.Message);
                }
            }
        }

        private void IntialSetup()
        {
            try
            {
                _logger.Info("IntialSetup method started.");
                // Each write blocks; if the first throws, StartOnLogonAfterUpgrade is not written.
                CentralDataStore.SaveAppSettingValueAsync(EAppSetting.UpgradeSetupInProgress, "true").ConfigureAwait(false).GetAwaiter().GetResult();
                CentralDataStore.SaveAppSettingValueAsync(EAppSetting.StartOnLogonAfterUpgrade, "false").ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.Error("IntialSetup: " + ex.Message);
            }
        }

        private void UpgradeCheckSum()
        {
            try
            {
                _logger.Info("UpgradeCheckSum method started.");
                // A null or empty value means no checksum is pending, and nothing is moved.
                var checksum = CentralDataStore.GetAppSettingsValueAsync(EAppSetting.AutoUpgradeChecksum).ConfigureAwait(false).GetAwaiter().GetResult();
                if (!string.IsNullOrEmpty(checksum))
                {
                    SaveCheckSum(checksum);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("UpgradeCheckSum: " + ex.Message);
            }
        }


        private void DeleteAutoUpdateTaskSchedule()
        {
            _logger.Debug($"Delete Autoupdate task if old version exits");
            DeleteAutoUpdateScheduledTask();
        }

        private void SaveCheckSum(string checkSum)
        {
            try
            {
                _logger.Debug($"Save Checksum value triggered");
                CheckSumDetails entity = new CheckSumDetails()
                {
                    CheckSumValue = checkSum,
                    Type = "AutoUpgrade",
                    ModifiedTime = DateTime.Now
                };
                // The record is saved before the setting is cleared, so if the save throws, the
                // checksum stays in the setting and the catch only logs it.
                CentralDataStore.SaveCheckSumDetailsAsync(entity).ConfigureAwait(false).GetAwaiter().GetResult();
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.AutoUpgradeChecksum, string.Empty).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.Error("SaveCheckSum: " + ex.Message);
            }
        }

        public void DeleteAutoUpdateScheduledTask()
        {
            try
            {
                // /f deletes without a confirmation prompt; the task name is quoted because it
                // contains spaces.
                const string arguments = $"/delete /tn \"{AutoUpdateScheduledTaskName}\" /f";
                // The launcher's return value is discarded; only exceptions thrown by the launcher
                // are logged, and the upgrade continues either way.
                _ = _serviceWindowLauncher.StartProcess(Path.Combine(Environment.SystemDirectory, "SCHTASKS.exe"), arguments,
                                  true);
            }
            catch (Exception ex)
            {
                _logger.Error("Some Error occurred while executing the SCHTASK delete command. Exception : " + ex.Message);
            }
        }

        public void CleanOldCommercialFolders()
        {
            try
            {
                //commercial software folder
                var commercialSoftwareFolder = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramW6432%"), @"TORRITIX\SupportAssistBusinessClient");
                // If this delete throws, the registry cleanup below is skipped, because both share
                // one try.
                if (Directory.Exists(commercialSoftwareFolder))
                {
                    Directory.Delete(commercialSoftwareFolder, true);
                }

                //Commercial registry entries
                if (_registryUtility.GetBaseRegistryValue().OpenSubKey(@"Software\Torritix\SupportAssistBusinessClient", true) is { } commercialKey)
                {
                    // The key was opened writable only to confirm that it exists; it is disposed
                    // before the tree is deleted, and false lets DeleteSubKeyTree return without
                    // throwing if the key is already gone.
                    commercialKey.Dispose();
                    _registryUtility.GetBaseRegistryValue().DeleteSubKeyTree(@"Software\Torritix\SupportAssistBusinessClient", false);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occured during Old Commercial Cleanup. Exception : " + ex.Message);
            }
        }

        private void InstallCertificate()
        {
            try
            {
                bool result = _certificateUtilityExtn.InstallTorritixCertificate();
                // Convert.ToString on a bool stores "True" or "False"; the returned task is
                // discarded rather than waited on.
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.TorritixCertificateInstalled, Convert.ToString(result));
            }
            catch (Exception exception)
            {
                _logger.Error($@"Certificate installation failed: {exception.Message}");
            }
        }
    }
}
