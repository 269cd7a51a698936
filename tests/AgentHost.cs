using System;
using System.IO;
using Microsoft.Win32;
using Torritix.Client.Framework;
using Torritix.Client.Framework.Common.PluginSource;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.Plugin.BootStrapper;
using Torritix.SupportAssist.Client.Plugin.Stubs;
using Torritix.SupportAssist.Client.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper.Tests
{
    /// <summary>
    /// Plays the agent as the example does: a clean machine, the peer stand-ins loaded and started, then
    /// the BootStrapper loaded from its assembly and started.
    /// </summary>
    public sealed class AgentHost
    {
        public const string AgentKeyPath = @"SOFTWARE\Torritix\SupportAssistAgent";

        public AgentHost()
        {
            BootStrapperDependencyResolver.ServiceProvider = null;
            using (RegistryKey baseKey = Registry.GetBaseRegistryValue())
            {
                // Passing false lets a missing key pass without an exception, which is the normal
                // case for the first test in a process.
                baseKey.DeleteSubKeyTree(AgentKeyPath, false);
            }
            Folder = Directory.CreateTempSubdirectory("bootstrapper-tests-").FullName;
            Agent.PluginManager.StartPlugins(Agent.PluginManager.LoadPluginsFromSources<IAgentPlugin>(
                new PluginSourcesBuilder<IAgentPlugin>().AddAssembly(typeof(CentralDataStoreStub).Assembly.Location).Build()));
        }

        public Agent Agent { get; } = new Agent();
        /// <summary>
        /// The cast to the concrete manager reaches LoadedSources, which the interface lacks.
        /// </summary>
        public PluginManager PluginManager => (PluginManager)Agent.PluginManager;
        public RegistryUtility Registry { get; } = new RegistryUtility();
        public string Folder { get; }
        public CentralDataStoreStub DataStore => Plugin<CentralDataStoreStub>();
        public SchedulerStub Scheduler => Plugin<SchedulerStub>();

        public T Plugin<T>()
        {
            // Gives the first started plugin that is a T, or null when there is none.
            return (T)Agent.PluginManager.GetPlugin(typeof(T));
        }

        /// <summary>
        /// Starts the BootStrapper and waits until it started eSupport, its last setup step.
        /// </summary>
        public void StartBootStrapper()
        {
            Agent.PluginManager.StartPlugins(Agent.PluginManager.LoadPluginsFromSources<IAgentPlugin>(
                new PluginSourcesBuilder<IAgentPlugin>().AddAssembly(typeof(BootStrapper).Assembly.Location).Build()));
            // The one-minute limit turns a stalled start into a test failure rather than a hang.
            Assert.True(Plugin<EsupportStub>().WaitForStart(TimeSpan.FromMinutes(1)), "eSupport was not started");
        }
    }
}
