using Torritix.Client.Framework.Interfaces;

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper.Contracts
{
    /// <summary>
    /// Entry point for the upgrade path. It is called with the hosting agent.
    /// </summary>
    public interface IBootStrapperUpgrade
    {
        /// <summary>
        /// Initialize handler for Plugin service
        /// </summary>
        /// <param name="agent">Framework host of type Agent</param>
        void Intialization(IAgent agent);
    }
}
