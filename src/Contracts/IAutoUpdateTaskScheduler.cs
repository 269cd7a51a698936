/*
 * Contract for creating the auto-update scheduled task from an install binary directory.
 */
using Torritix.SupportAssist.Client.AgentContracts;

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper.Contracts
{
    public interface IAutoUpdateTaskScheduler
    {
        void CreateAutoUpdateTaskSchedule(string installBinDir);
    }
}
