/*
 * Runs the agent plugin that, once started, takes its helpers from a shared dependency-injection
 * container, configures the service as an upgrade or a fresh install according to the IsUpgrade
 * registry value, starts the eSupport service and checks the current user's admin rights. When the
 * FullPackageInstalled registry value is false, it first arms several ways to wait for the full
 * package: a scheduler job on event-log entry 1022, a WMI watcher on that registry value that arms
 * a 30-second timer, and two periodic scheduler jobs that start the upgrade themselves. The
 * event-log and timer paths share a static lock and the isMspPluginLoaded flag, so the extra
 * plugin DLLs are loaded by only one of them.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginSource;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.Services;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.BootStrapper.Contracts;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.SecurityHelper;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Reflection;
using System.Runtime.Versioning;
using System.IO;
using System.Timers;
using System.Threading;
using SystemTimer = System.Timers.Timer;
using System.Management;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper
{
    /// <summary>
    /// Plugin to Configure Service MSP during installation of MSI
    /// </summary>
    [PluginAttribute(PluginId, PluginName, Version = PluginVersion)]
    [DescriptorAttribute(Description = PluginDesc)]
    [PublisherAttribute(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedInterfaceAttribute(typeof(IBootStrapper))]
    [SupportedOSPlatform("windows")]
    [PluginRequires(Id = "{7c9e6679-7425-40de-944b-e07fc1f90ae7}", Version = "1.0")]
    [PluginRequires(Id = "{700222DB-F5CD-4FE7-BAFB-C30F3B6DD50B}", Version = "1.0")]
    [PluginRequires(Id = "{d7c3f6c3-720f-4f8e-b6b9-0e30c47e4b87}", Version = "1.0")]
    [PluginRequires(Id = "{07102f67-1231-47ea-81d1-e954ae73a8f9}", Version = "1.0")]
    [PluginRequires(Id = "{f5be3b5e-6206-49cc-a7ee-c3e06f076ab2}", Version = "1.0")]
    [PluginRequires(Id = "{fbe3f4b8-4ca0-45ee-bfc4-042defafa9cc}", Version = "1.0")]
    [PluginRequires(Id = "{90fc112c-d4d6-48f7-8388-17bd13e16a38}", Version = "1.0")]
    public class BootStrapper : IAgentPlugin, IFrameworkPlugin, IBootStrapper, ISupportAssistPluginType
    {
        #region Private Members
        /// <summary>
        /// Null until OnBootstrapperPluginStart fills it from the container; DoServiceIntialization
        /// calls this one or _bootStrapperUpgrade, never both.
        /// </summary>
        private IBootStrapperFreshInstall _bootStrapperFreshInstall;
        private IBootStrapperUpgrade _bootStrapperUpgrade;
        /// <summary>
        /// Set in OnBootstrapperPluginStart; Scheduler, CentralDataStore and StartEsupportService
        /// all go through it, so none of them works before that method has assigned it.
        /// </summary>
        private IPluginResolver _pluginResolver;
        /// <summary>
        /// Created only when the full package is missing; whichever of StartRegistryEventTimer,
        /// RegisterForMSPInstallEvent or OnStopPlugin runs first stops, disposes and nulls it,
        /// which is why each of them checks for null.
        /// </summary>
        private ManagementEventWatcher watcher;
        private IRegistryUtility _registryUtility;
        private ICertificateUtility _certificateUtility;
        private IServiceWindowLauncher _serviceWindowLauncher;
        private IEncryptionDecryption _encryptionDecryption;
        public const string SupportAssistInstaller = "SupportAssistInstaller";
        /// <summary>
        /// Timer armed by the registry watcher; StopRegistryEventTimer disposes and nulls it, so
        /// every start builds a new one.
        /// </summary>
        private SystemTimer _postRegistryEventTimer;
        #endregion

        #region variables
        // Here list all the details about the plugin
        private const string PluginName = "BootStrapper";
        private const string PluginVersion = "1.0";
        private const string PluginId = "{679b4f31-da42-4aae-82a5-b03f9140b115}";
        private const string PluginDesc = "BootStrapper Plugin";

        // These are Publisher details 
        private const string PublisherCompany = "Torritix Inc.";
        private const string PublisherWebsite = "https://torritix.com";
        private const string PublisherSupport = "SupportAssist Client";
        /// <summary>
        /// Static, so the lock is shared by every instance as well as by the event-log handler and
        /// the timer handler, which can run on different threads.
        /// </summary>
        private static object _syncObject = new();
        /// <summary>
        /// Becomes true in LoadPlugins and is never reset; both trigger handlers read it under
        /// _syncObject, so the plugin DLLs are loaded only once.
        /// </summary>
        private bool isMspPluginLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// Looked up through the resolver on each read instead of being cached; the as-cast gives
        /// null if the plugin found is not an IScheduler.
        /// </summary>
        public IScheduler Scheduler
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(_agent, typeof(IScheduler)) as IScheduler;
            }
        }

        /// <summary>
        /// Looked up on each read like Scheduler; InstallFullpackage uses it to find the install
        /// bin directory.
        /// </summary>
        public ICentralDataStore CentralDataStore
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;
            }
        }
        private readonly ILogger _logger;
        #endregion

        #region Public Members

        /// <summary>
        /// Creates an instance of BootstrapPlugin
        /// </summary>
        /// <param name="agent"></param>
        public BootStrapper(IAgent agent)
        {
            // The agent goes into a static property, so the agent from the most recently built
            // instance is the one every instance uses.
            _agent = agent;
            _logger = LogManager.GetLogger(typeof(BootStrapper));
        }
        /// <summary>
        /// Static and publicly settable; the dependency resolver, the plugin manager casts and the
        /// scheduler events all use whatever agent it holds.
        /// </summary>
        public static IAgent _agent { get; set; }

        /// <summary>
        /// This method get executed for plugin loading
        /// </summary>
        /// <returns></returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // PluginId is parsed into a Guid here, and the API version reuses the plugin version
            // string.
            return new AgentPluginInfo()
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginDescription = PluginDesc,
                PluginApiVersion = PluginVersion,
                PluginEnabled = true
            };
        }

        /// <summary>
        /// Starts the plugin initialization on a background task.
        /// </summary>
        public void OnStartPlugin()
        {
            // Start-up runs on a thread-pool task, so this returns at once and exceptions escaping
            // OnBootstrapperPluginStart do not reach the caller.
            Task.Run(() => OnBootstrapperPluginStart());
        }

        /// <summary>
        /// Notified to the Plugin when the application is closed.
        /// </summary>
        public void OnStopPlugin()
        {
            // The timer is stopped before the watcher, and both steps allow null, so this also
            // works when the full package was already installed and neither was created.
            StopRegistryEventTimer();
            watcher?.Stop();
            watcher?.Dispose();
            watcher = null;
            _logger.Info("Service Configuration MSI Plugin Stopped");
        }


        /// <summary>
        /// Return the Ecom service type
        /// </summary>
        public Task<EServiceType> GetServiceTypeAsync()
        {
            // Always reports Ecom, wrapped in a task to fit the async interface.
            return Task.Run(() => EServiceType.Ecom);
        }

        /// <summary>
        /// Notification handler for receiving command
        /// </summary>
        /// <param name="eventMessage">Instance of BaseCommand</param>
        public Task NotifyAsync(BaseCommand eventMessage)
        {
            return Task.Run(() => _logger.Info("Need to implement"));
        }
        /// <summary>
        /// This method is used to send acknowledgement response
        /// </summary>
        public Task NotifyAsync(MessageResponse eventMessage)
        {
            return Task.Run(() => _logger.Info("Need to implement"));
        }
        #endregion
        #region private methods

        /// <summary>
        /// Do the MSI configuration for both Fresh and UpgradeM 
        /// </summary>
        private void DoServiceIntialization()
        {
            try
            {
                // Read registry value to know what kind of MSI triggered, Fresh or Upgrade

                var isUpgradeKey = _registryUtility.GetPropertyValue(ERegistryKey.IsUpgrade.ToString());
                // The registry string becomes a bool; true picks the upgrade handler, anything
                // else the fresh-install handler.
                var isUpgrade = ExtensionUtility.GetBoolValueFromString(isUpgradeKey);
                _logger.Debug($"isUpgrade from BootStrapper = : {isUpgrade}");

                if (isUpgrade)
                {
                    _bootStrapperUpgrade.Intialization(_agent);
                }
                else
                {
                    _bootStrapperFreshInstall.Intialization(_agent);
                }
                // Runs after either install path; if that handler throws, the eSupport start and
                // the admin check are skipped, because the catch below only logs the message.
                StartEsupportService();
                _serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser();
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred during configuring MSI : " + ex.Message);
            }
        }
        private void LoadMspPlugins()
        {
            LoadPlugins();
            // Add an event handler to indicate if the plugin collection size is less than 20, some plugins have been skipped during installation.
            // At this point, retry loading the plugins again.
            ((IPluginManagerExposer)_agent).PluginManager.PluginsStarted += PluginManager_PluginsStarted;


        }
        private void LoadPlugins()
        {
            try
            {
                // Set before anything that can fail, so a load that throws still counts as done
                // and neither trigger handler tries again.
                isMspPluginLoaded = true;
                var assembly = Assembly.GetExecutingAssembly();
                // Fifteen plugin file names, searched for in the folder of this assembly; the
                // executing assembly itself is added as a source too.
                var dlls = new[] { "Torritix.SupportAssist.Client.Plugin.ServiceMsp.dll", "Torritix.SupportAssist.Client.Plugin.UICore.dll",
               "Torritix.SupportAssist.Client.Plugin.MyAccount.dll", "Torritix.SupportAssist.Client.Plugin.TpmHelper.dll",
               "Torritix.SupportAssist.Client.Plugin.Registration.dll", "Torritix.SupportAssist.Client.Plugin.Scheduler.dll",
               "Torritix.SupportAssist.Client.Plugin.Iot.dll", "Torritix.SupportAssist.Client.Plugin.Notification.dll",
               "Torritix.SupportAssist.Client.Plugin.AlertManagement.dll", "Torritix.SupportAssist.Client.Plugin.FileUploads.dll",
               "Torritix.SupportAssist.Client.Plugin.ScheduleScan.dll", "Torritix.SupportAssist.Client.Plugin.Wmi.dll",
               "Torritix.SupportAssist.Client.Plugin.ProxyApi.dll", "Torritix.SupportAssist.Client.Plugin.CrmHelper.dll",
               "Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.dll"};
                var pluginSources = new PluginSourcesBuilder<IAgentPlugin>()
                    .AddAssembly(assembly.Location)
                    .AddDirectory(Path.GetDirectoryName(assembly.Location), dlls).Build();
                // The cast requires the agent to implement IPluginManagerExposer; the plugins
                // found are loaded and then started as one batch.
                var eclientPluginData = ((IPluginManagerExposer)_agent).PluginManager.LoadPluginsFromSources<IAgentPlugin>(pluginSources);

                ((IPluginManagerExposer)_agent).PluginManager.StartPlugins(eclientPluginData);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred during Loading Service MSP : " + ex.Message);
            }
        }

        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs e)
        {
            // Example: with 17 plugins counted, the handler unsubscribes and calls LoadPlugins
            // once more; with 20 or more it does nothing and stays subscribed.
            var pluginCount = ((IPluginManagerExposer)_agent).PluginManager.Count;
            // Fewer than 20 plugins is taken to mean some plugins were skipped, so loading is
            // repeated once; the handler is removed first, as LoadPlugins starts plugins again.
            if (pluginCount < 20)
            {
                ((IPluginManagerExposer)_agent).PluginManager.PluginsStarted -= PluginManager_PluginsStarted;
                _logger.Info($"Retrying plugin load during MSP installation, the count of the plugin is {pluginCount}");
                LoadPlugins();
            }
        }

        private void SubscribeToMSPPackage()
        {
            try
            {
                _logger.Info("Registering event for MSP Plugins load");

                // Asks the scheduler to raise an event when an Application event-log entry with ID
                // 1022 is written.
                var config = new SchedulerConfiguration()
                {
                    PrimaryTriggerCondition = PrimaryTriggerCondition.EventLogEntryEvent,
                    EventId = 1022,
                    EventSource = "Application"
                };
                // Blocks until the job is registered; the name must match the one given to
                // RegisterForEvent and later to UnRegisterAsync.
                Scheduler.RegisterOrUpdateAsync(config, "RegisterForMSPInstallEvent", 0).ConfigureAwait(false).GetAwaiter().GetResult();
                _agent.RegisterForEvent("RegisterForMSPInstallEvent", RegisterForMSPInstallEvent);
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred during Subscribe To MSP Package: " + ex.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        private void RegisterForMSPInstallEvent(object sender, EventManagerArgs e)
        {
            lock (_syncObject)
            {
                // Only the first trigger acts: it unregisters the job, tears down the timer and
                // the watcher, and loads the plugins, which sets the flag so later event-log or
                // timer firings do nothing.
                if (!isMspPluginLoaded)
                {
                    Scheduler.UnRegisterAsync("RegisterForMSPInstallEvent").ConfigureAwait(false).GetAwaiter().GetResult();

                    StopRegistryEventTimer();
                    _logger.Info("Event raised for MSP Plugins load");
                    if (watcher != null)
                    {
                        watcher.Stop();
                        watcher.Dispose();
                        watcher = null;
                    }
                    LoadMspPlugins();
                }
            }
        }

        private void SetUpBootStrapperRegistryWatcher()
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            try
            {
                // Each path separator is written as four backslashes in the C# literal, which
                // leaves the two that WQL needs to match a single backslash.
                var watchQuery = new WqlEventQuery("SELECT * FROM RegistryValueChangeEvent WHERE " +
                                    "Hive = '" + baseKey.Name + "' " +
                                    "AND KeyPath = 'SOFTWARE\\\\Torritix\\\\SupportAssistAgent' " +
                                    @"AND ValueName='FullPackageInstalled'");
                // If creating or starting the watcher fails, the error is only logged, and the
                // event-log job and the scheduled install jobs remain the ways to continue.
                watcher = new ManagementEventWatcher(watchQuery);
                _logger.Info("Initializing Registry Watcher for Full Package Installed Key");
                watcher.EventArrived += new EventArrivedEventHandler(HandleEvent);
                watcher.Start();

            }
            catch (ManagementException ex)
            {
                _logger.Error("Management Exception occurred during SetUpBootStrapperRegistryWatcher: " + ex.Message);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred during SetUpBootStrapperRegistryWatcher: " + ex.Message);
            }
        }

        [ExcludeFromCodeCoverage]
        private void HandleEvent(object sender, EventArrivedEventArgs e)
        {
            _logger.Info("Registry Watcher Event triggered");
            // Any change to the value arms the timer, whatever the new value is; the watcher is
            // torn down there, so later changes raise nothing.
            StartRegistryEventTimer();
        }

        [ExcludeFromCodeCoverage]
        private void StartRegistryEventTimer()
        {
            // Any running timer is replaced, so a repeated call restarts the 30-second wait.
            StopRegistryEventTimer();
            _postRegistryEventTimer = new SystemTimer();
            _postRegistryEventTimer.Interval = 30000; // 30 seconds after FullPackageInstalled Key set to 1
            // AutoReset keeps its default of true, but OnTimerElapsedEvent stops the timer first,
            // so it fires once.
            _postRegistryEventTimer.Elapsed += OnTimerElapsedEvent;
            _postRegistryEventTimer.Enabled = true;
            if (watcher != null)
            {
                watcher.Stop();
                watcher.Dispose();
                watcher = null;
            }
            _logger.Info("Registry Watcher Event Timer Started.");
        }

        [ExcludeFromCodeCoverage]
        private void OnTimerElapsedEvent(Object sender, ElapsedEventArgs e)
        {
            // Takes the same lock and flag as the event-log path, so only one of them loads.
            lock (_syncObject)
            {
                // Stopping comes before the flag check, so the timer is released even when the
                // event-log path has already loaded the plugins.
                StopRegistryEventTimer();
                if (!isMspPluginLoaded)
                {
                    Scheduler.UnRegisterAsync("RegisterForMSPInstallEvent");
                    LoadMspPlugins();
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void StopRegistryEventTimer()
        {
            // Returns at once when there is no timer, so callers need not check first.
            if (_postRegistryEventTimer == null) return;

            // AutoReset and Enabled are cleared and the handler detached before disposal, then the
            // field is nulled so the next start builds a fresh timer.
            _postRegistryEventTimer.AutoReset = false;
            _postRegistryEventTimer.Enabled = false;
            _postRegistryEventTimer.Stop();
            _postRegistryEventTimer.Elapsed -= OnTimerElapsedEvent;
            _postRegistryEventTimer.Dispose();
            _postRegistryEventTimer = null;
            _logger.Info("Registry Watcher Event Timer Stopped.");
        }

        private void FullPackageInstallation()
        {
            try
            {
                var isFullPackageInstalledKey = _registryUtility.GetPropertyValue(ERegistryKey.FullPackageInstalled.ToString());
                var isFullPackageInstalled = ExtensionUtility.GetBoolValueFromString(isFullPackageInstalledKey);
                if (!isFullPackageInstalled)
                {
                    // Registered only while the package is missing; the scheduler then raises
                    // InstallFullpackage every 30 minutes.
                    var config = new SchedulerConfiguration()
                    {
                        PrimaryTriggerCondition = PrimaryTriggerCondition.Minutes,
                        TimeIntervalInMinutes = 30
                    };
                    Scheduler.RegisterOrUpdateAsync(config, "InstallFullpackage", 0).ConfigureAwait(false).GetAwaiter().GetResult();
                    _agent.RegisterForEvent("InstallFullpackage", InstallFullpackage);
                }
            }

            catch (Exception ex)
            {
                _logger.Error("Error Occurred while executing FullPackage Installation.. " + ex.Message);
            }
        }

        private void FullPackageInstallationRetryForEveryDay()
        {
            try
            {
                var isFullPackageInstalledKey = _registryUtility.GetPropertyValue(ERegistryKey.FullPackageInstalled.ToString());
                var isFullPackageInstalled = ExtensionUtility.GetBoolValueFromString(isFullPackageInstalledKey);
                if (!isFullPackageInstalled)
                {
                    // Second job, using the Hours trigger with 360 in TimeIntervalInMinutes; its
                    // event InstallFullpackageRetry is handled by the same InstallFullpackage
                    // method.
                    var config = new SchedulerConfiguration()
                    {
                        PrimaryTriggerCondition = PrimaryTriggerCondition.Hours,
                        TimeIntervalInMinutes = 360
                    };
                    Scheduler.RegisterOrUpdateAsync(config, "InstallFullpackageRetry", 0).ConfigureAwait(false).GetAwaiter().GetResult();
                    _agent.RegisterForEvent("InstallFullpackageRetry", InstallFullpackage);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while executing FullPackage Installation Retry For Six hours. " + ex.Message);
            }
        }

        /// <summary>
        /// Handles both install jobs and reads FullPackageInstalled again on each run: while it is
        /// false the upgrade is started, and once it is true both jobs are unregistered so the
        /// polling ends.
        /// </summary>
        private void InstallFullpackage(object sender, EventManagerArgs e)
        {
            try
            {
                var isFullPackageInstalledKey = _registryUtility.GetPropertyValue(ERegistryKey.FullPackageInstalled.ToString());
                var isFullPackageInstalled = ExtensionUtility.GetBoolValueFromString(isFullPackageInstalledKey);
                if (!isFullPackageInstalled)
                {
                    _logger.Info("MSP Package Installation Initiated");
                    // A null install-details result gives a null directory, which is passed on as
                    // it is.
                    var installBinDir = CentralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.InstallBinDir;
                    AutoUpgradeUtilities.InitiateAutoUpgradeSystemContext(EProcessArgument.Upgrade, installBinDir, _certificateUtility, _serviceWindowLauncher);
                }
                else
                {
                    // Both job names are removed, whichever one raised this event.
                    Scheduler.UnRegisterAsync("InstallFullpackage").ConfigureAwait(false).GetAwaiter().GetResult();
                    Scheduler.UnRegisterAsync("InstallFullpackageRetry").ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred while installing the full package. " + ex.Message + " ");
            }

        }

        private void StartEsupportService()
        {
            // The as-cast gives null if the resolved plugin is not an IEsupport.
            var eSupport = _pluginResolver.GetInternalPlugin(_agent, typeof(IEsupport)) as IEsupport;
            // The returned task is not awaited, so this returns before the service has started.
            eSupport.StartEsupportServiceAsync();
        }

        private void OnBootstrapperPluginStart()
        {
            _logger.Info("BootStrapper Plugin Initialized");
            // The provider is built once and shared through a static property; the null checks
            // keep any dependency already set on this instance.
            var serviceProvider = BootStrapperDependencyResolver.Register(_agent);

            if (_serviceWindowLauncher == null)
            {
                _serviceWindowLauncher = serviceProvider.GetService<IServiceWindowLauncher>();
            }
            if (_certificateUtility == null)
            {
                _certificateUtility = serviceProvider.GetService<ICertificateUtility>();
            }
            if (_registryUtility == null)
            {
                _registryUtility = serviceProvider.GetService<IRegistryUtility>();
            }
            if (_bootStrapperFreshInstall == null)
            {
                _bootStrapperFreshInstall = serviceProvider.GetService<IBootStrapperFreshInstall>();
            }
            if (_bootStrapperUpgrade == null)
            {
                _bootStrapperUpgrade = serviceProvider.GetService<IBootStrapperUpgrade>();
            }
            if (_pluginResolver == null)
            {
                _pluginResolver = serviceProvider.GetService<IPluginResolver>();
            }
            if (_encryptionDecryption == null)
            {
                _encryptionDecryption = serviceProvider.GetService<IEncryptionDecryption>();
            }
            // Read once here to decide whether to arm the wait mechanisms; the install handler
            // reads it again later, because the value changes when the full package arrives.
            var isFullPackageInstalledKey = _registryUtility.GetPropertyValue(ERegistryKey.FullPackageInstalled.ToString());
            var isFullPackageInstalled = ExtensionUtility.GetBoolValueFromString(isFullPackageInstalledKey);
            _logger.Debug($"isFullPackageInstalled={isFullPackageInstalled}");

            if (!isFullPackageInstalled)
            {
                // The waiting mechanisms are armed only when the full package is missing; service
                // initialization below runs in either case.
                SubscribeToMSPPackage();
                SetUpBootStrapperRegistryWatcher();
                FullPackageInstallation();
                FullPackageInstallationRetryForEveryDay();
            }
            _logger.Debug("Starting service initialization from BootStrapper.");
            DoServiceIntialization();
            _logger.Debug("completed service initialization from BootStrapper.");
        }
        #endregion
    }
}
