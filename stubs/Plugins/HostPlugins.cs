// Stand-ins for the plugins that the agent hands to the BootStrapper (data store, scheduler, eSupport,
// warranty, policy manager): in memory and thread-safe, with what the host needs to read them back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Plugin.Stubs
{
    public abstract class HostPluginStub : IAgentPlugin
    {
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo { PluginName = GetType().Name, PluginVersion = "1.0", PluginEnabled = true };
        }

        public void OnStartPlugin()
        {
        }

        public void OnStopPlugin()
        {
        }
    }

    [PublishedInterface(typeof(ICentralDataStore))]
    public class CentralDataStoreStub : HostPluginStub, ICentralDataStore
    {
        private readonly ConcurrentDictionary<EAppSetting, string> _appSettings = new();
        private readonly ConcurrentDictionary<EPreference, string> _preferences = new();
        private readonly ConcurrentQueue<CheckSumDetails> _checkSums = new();
        private Proxy _proxy;

        /// <summary>
        /// What the installer recorded; set by the host.
        /// </summary>
        public InstallDetails InstallDetails { get; set; }

        public IReadOnlyDictionary<EAppSetting, string> AppSettings => new Dictionary<EAppSetting, string>(_appSettings);
        public IReadOnlyDictionary<EPreference, string> Preferences => new Dictionary<EPreference, string>(_preferences);
        public IReadOnlyList<CheckSumDetails> CheckSums => _checkSums.ToList();
        public Proxy Proxy => Volatile.Read(ref _proxy);

        public Task<string> GetAppSettingsValueAsync(EAppSetting setting)
        {
            return Task.FromResult(_appSettings.TryGetValue(setting, out var value) ? value : null);
        }

        public Task<bool> SaveAppSettingValueAsync(EAppSetting setting, string value)
        {
            _appSettings[setting] = value;
            return Task.FromResult(true);
        }

        public Task<bool> SavePreferenceValueAsync(EPreference preference, string value)
        {
            _preferences[preference] = value;
            return Task.FromResult(true);
        }

        public Task<InstallDetails> GetInstallDetailsAsync()
        {
            return Task.FromResult(InstallDetails);
        }

        public Task<Proxy> GetProxyAsync()
        {
            return Task.FromResult(Proxy);
        }

        public Task<bool> SaveProxyAsync(Proxy proxy)
        {
            Volatile.Write(ref _proxy, proxy);
            return Task.FromResult(true);
        }

        public Task<bool> SaveCheckSumDetailsAsync(CheckSumDetails checkSumDetails)
        {
            _checkSums.Enqueue(checkSumDetails);
            return Task.FromResult(true);
        }
    }

    [PublishedInterface(typeof(IScheduler))]
    public class SchedulerStub : HostPluginStub, IScheduler
    {
        private readonly ConcurrentDictionary<string, SchedulerConfiguration> _registrations = new();

        public IReadOnlyDictionary<string, SchedulerConfiguration> Registrations => new Dictionary<string, SchedulerConfiguration>(_registrations);

        public Task RegisterOrUpdateAsync(SchedulerConfiguration configuration, string name, int delayInMinutes)
        {
            _registrations[name] = configuration;
            return Task.CompletedTask;
        }

        public Task UnRegisterAsync(string name)
        {
            _registrations.TryRemove(name, out _);
            return Task.CompletedTask;
        }
    }

    [PublishedInterface(typeof(IEsupport))]
    public class EsupportStub : HostPluginStub, IEsupport
    {
        private readonly ManualResetEventSlim _started = new();

        public Task StartEsupportServiceAsync()
        {
            _started.Set();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Waits until the service was started; false when the timeout passed first.
        /// </summary>
        public bool WaitForStart(TimeSpan timeout)
        {
            return _started.Wait(timeout);
        }
    }

    [PublishedInterface(typeof(IWarranty))]
    public class WarrantyStub : HostPluginStub, IWarranty
    {
        private int _calls;

        public int Calls => Volatile.Read(ref _calls);

        /// <summary>
        /// Records the call; the warranty server is not rebuilt, so nothing is fetched.
        /// </summary>
        public Task<bool> GetWarrantyAsync()
        {
            Interlocked.Increment(ref _calls);
            return Task.FromResult(false);
        }
    }

    [PublishedInterface(typeof(IPolicyManager))]
    public class PolicyManagerStub : HostPluginStub, IPolicyManager
    {
        public ConcurrentDictionary<EFeatureName, bool> FeatureStates { get; } = new();

        public Task<bool> GetFeatureStateAsync(EFeatureName featureName)
        {
            return Task.FromResult(FeatureStates.TryGetValue(featureName, out var state) && state);
        }
    }
}
