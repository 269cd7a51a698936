/*
 * Prepares a first-time installation when the host calls Intialization. It installs a certificate,
 * sets folder and registry permissions, and seeds default settings in the central data store. It
 * then creates key data and a package marker file, schedules auto-update, stores the language,
 * refreshes warranty data, and finally flags the install as new. Plugins are resolved lazily
 * through the resolver with the agent passed to Intialization, so that call must come before any
 * property is read. Most steps catch and log their own exceptions so later steps still run; the
 * install-details read in Intialization is not guarded, so its failure reaches the caller.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.BootStrapper.Contracts;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper
{
    [SupportedOSPlatform("windows")]
    public class BootStrapperFreshInstall : IBootStrapperFreshInstall
    {
        #region MemberVariables/Property

        /// <summary>
        /// Host agent stored by Intialization; every plugin lookup below passes it to the resolver,
        /// so it stays null until that call.
        /// </summary>
        private IAgent _agent;

        /// <summary>
        /// Instance to Logger interface
        /// </summary>
        private readonly ILogger _logger = LogManager.GetLogger(typeof(BootStrapperFreshInstall));

        private readonly IBootStrapperUtility _msiUtility;

        /// <summary>
        /// Store the Central Data Store instance.
        /// </summary>
        private ICentralDataStore _centralDataStore;
        /// <summary>
        /// Resolves the data store on first use and caches it; if the resolver returns null or an
        /// object of another type, the cast yields null, nothing is cached and the next access
        /// tries again.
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

        /// <summary>
        /// Resolves the Warranty plugin instance.
        /// </summary>
        public IWarranty Warranty
        {
            get
            {
                // Resolved on every access with no caching, unlike CentralDataStore.
                return _pluginResolver.GetInternalPlugin(_agent, typeof(IWarranty)) as IWarranty;
            }
        }

        /// <summary>
        /// Resolves the Policy Manager plugin instance.
        /// </summary>
        public IPolicyManager PolicyManager
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(_agent, typeof(IPolicyManager)) as IPolicyManager;
            }
        }

        /// <summary>
        /// Store the PluginResolver instance.
        /// </summary>
        private readonly IPluginResolver _pluginResolver;
        private readonly IRegistryUtility _registryUtility;
        private readonly ICertificateUtilityExtn _certificateUtilityExtn;
        #endregion

        #region Constructor
        public BootStrapperFreshInstall(IBootStrapperUtility msiUtility, IPluginResolver pluginResolver, IRegistryUtility registryUtility, ICertificateUtilityExtn certificateUtilityExtn)
        {
            _msiUtility = msiUtility;
            _pluginResolver = pluginResolver;
            _registryUtility = registryUtility;
            _certificateUtilityExtn = certificateUtilityExtn;
        }
        #endregion

        #region IBootStrapperFreshInstall Methods
        /// <summary>
        /// Initialize handler for Plugin service
        /// </summary>
        /// <param name="agent">Framework host of type Agent</param>
        public void Intialization(IAgent agent)
        {
            // Must be assigned first because InstallCertificate and every later step reach the
            // data store through this agent.
            _agent = agent;
            _logger.Info("BootStrapper fresh install intializing...");
            // Runs before the seed settings; a failure here is only logged and the install carries
            // on.
            InstallCertificate();
            _msiUtility.SetFolderPermission();
            _msiUtility.SetSecureRegistryKeyPermission();
            // Seeds defaults before the install-details read and well before the new-install flags
            // set at the end.
            UpdateBootStrapSeedInfo();
            // Blocks on the async read; a null result leaves installProgramDataDir null, and that
            // null is passed as is to the next two calls.
            var installDetails = CentralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            string installProgramDataDir = installDetails?.ProgramDataDir;
            _certificateUtilityExtn.GenerateAsymmetricData(installProgramDataDir);
            FileUtility.CreatePackageInstalledFileForUWP(installProgramDataDir);
            _msiUtility.CreateAutoUpdateTaskSchedule();
            _msiUtility.SaveLanguage();
            WarrantyUpdate();
            // Runs last, so AppNewInstall is only marked true after every earlier step has
            // returned.
            UpdateFreshInstallValues();
        }
        #endregion

        private void WarrantyUpdate()
        {
            try
            {
                // Blocks until the warranty fetch completes; any failure, including a null
                // Warranty plugin, is logged by message only so the install still finishes.
                Warranty.GetWarrantyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.Error("WarrantyUpdate: " + ex.Message);
            }
        }

        #region Private methods
        private void UpdateFreshInstallValues()
        {
            try
            {
                _logger.Info("UpdateFreshInstallValues method started.");
                // These two flags are the reverse of the upgrade path, which writes AppNewInstall
                // false and AppUpgradeInProgress true. If any write throws, the writes after it in
                // this block, including both registry values, are skipped.
                CentralDataStore.SaveAppSettingValueAsync(EAppSetting.AppUpgradeInProgress, "false").ConfigureAwait(false).GetAwaiter().GetResult();
                CentralDataStore.SaveAppSettingValueAsync(EAppSetting.AppNewInstall, "true").ConfigureAwait(false).GetAwaiter().GetResult();

                _registryUtility.SetPropertyValue(ERegistryKey.IsDetailedSystemInformationRequired.ToString(), "false");
                _registryUtility.SetPropertyValue(ERegistryKey.LastLaunchTime.ToString(), DateTime.Now.ToUnixTimeStamp().ToString());
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateFreshInstallValues: " + ex.Message);
            }
        }

        /// <summary>
        /// One try covers every write, so the first failure skips all remaining defaults, including
        /// the installation time.
        /// </summary>
        private void UpdateBootStrapSeedInfo()
        {
            try
            {
                _logger.Info("UpdateBootStrapSeedInfo method started.");

                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.AppSetupInProgress, "true").ConfigureAwait(false).GetAwaiter().GetResult();
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.StartOnLogonFirstTime, "true").ConfigureAwait(false).GetAwaiter().GetResult();
                // A proxy with option None is stored only when none exists yet, so an already
                // saved proxy is kept.
                if (CentralDataStore.GetProxyAsync().GetAsyncResult() is null)
                {
                    CentralDataStore.SaveProxyAsync(new Proxy() { ProxyOption = EProxyOption.None }).GetAsyncResult();
                }

                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.IsDataCollectionAppMetricsOn, "true").ConfigureAwait(false).GetAwaiter().GetResult();
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.IsDataCollectionPerfmonMetricsOn, "true").ConfigureAwait(false).GetAwaiter().GetResult();
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.IsDataCollectionWindowsEventLogsOn, "true").ConfigureAwait(false).GetAwaiter().GetResult();
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.DriverScanSupportingSystem, EDriverScanSupport.Unknown.ToString()).ConfigureAwait(false).GetAwaiter().GetResult();
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.IsCommercialMsi, "false").ConfigureAwait(false).GetAwaiter().GetResult();
                // The remediation policy feature state is stored as a preference; bool.ToString
                // gives "True" or "False", capitalised unlike the lowercase "true" and "false"
                // literals used for the app settings above.
                bool isDataCollectionOnPolicyFetched = PolicyManager.GetFeatureStateAsync(EFeatureName.ManageRemediationPolicy).GetAsyncResult();
                _ = CentralDataStore.SavePreferenceValueAsync(EPreference.IsDataCollectionOnPolicyFetched, isDataCollectionOnPolicyFetched.ToString()).GetAsyncResult();
                // Local time, formatted with the current culture's default date and time pattern.
                _ = CentralDataStore.SaveAppSettingValueAsync(EAppSetting.InstallationTime, DateTime.Now.ToString()).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.Error("UpdateBootStrapSeedInfo: " + ex.Message);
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


        #endregion
    }
}
