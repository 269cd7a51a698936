using Torritix.Client.Framework.Interfaces;

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper.Contracts
{
    /// <summary>
    /// Entry point for a fresh install. The agent passed in is used for every plugin lookup.
    /// </summary>
    public interface IBootStrapperFreshInstall
    {

        /// <summary>
        /// Initialize handler for Plugin service
        /// </summary>
        /// <param name="agent">Framework host of type Agent</param>
        void Intialization(IAgent agent);
    }
}
