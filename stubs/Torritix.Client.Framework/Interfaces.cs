// Stand-in for the host framework's plugin contracts: only what the BootStrapper and the example call.
using System;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces.Services;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The host that loads the plugins and raises named events for them.
    /// </summary>
    public interface IAgent
    {
        void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler);
    }

    /// <summary>
    /// A plugin that the agent loads and starts.
    /// </summary>
    public interface IAgentPlugin
    {
        AgentPluginInfo GetAgentPluginInfo();
        void OnStartPlugin();
        void OnStopPlugin();
    }

    /// <summary>
    /// Marks a plugin built on the framework.
    /// </summary>
    public interface IFrameworkPlugin
    {
    }

    /// <summary>
    /// A host that gives its plugin manager to the plugins.
    /// </summary>
    public interface IPluginManagerExposer
    {
        IPluginManager PluginManager { get; }
    }
}

namespace Torritix.Client.Framework.Interfaces.Services
{
    /// <summary>
    /// Loads, starts and looks up the agent's plugins.
    /// </summary>
    public interface IPluginManager
    {
        event EventHandler<PluginsStartedEventArgs> PluginsStarted;
        int Count { get; }
        System.Collections.Generic.IList<T> LoadPluginsFromSources<T>(System.Collections.Generic.IEnumerable<string> sources) where T : class, IAgentPlugin;
        void StartPlugins(System.Collections.Generic.IEnumerable<IAgentPlugin> plugins);
        IAgentPlugin GetPlugin(Type type);
        void StopPlugins();
    }
}
