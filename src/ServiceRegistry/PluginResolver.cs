using System;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.SupportAssist.Client.ServiceRegistry
{
    /// <summary>
    /// Finds the agent's loaded plugins by the contract they publish.
    /// </summary>
    public interface IPluginResolver
    {
        object GetInternalPlugin(IAgent agent, Type type);
    }

    public class PluginResolver : IPluginResolver
    {
        /// <summary>
        /// The loaded plugin of that type, null when there is none.
        /// </summary>
        public object GetInternalPlugin(IAgent agent, Type type)
        {
            return ((IPluginManagerExposer)agent).PluginManager.GetPlugin(type);
        }
    }
}
