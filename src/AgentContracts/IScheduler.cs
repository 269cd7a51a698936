using System.Threading.Tasks;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// The agent's scheduler plugin. When a schedule fires, the agent raises the event of its name.
    /// </summary>
    public interface IScheduler
    {
        Task RegisterOrUpdateAsync(SchedulerConfiguration configuration, string name, int delayInMinutes);
        Task UnRegisterAsync(string name);
    }
}
