/*
 * Install steps shared by the fresh-install and upgrade bootstraps: registry and folder
 * permissions, auto-update task creation and language storage.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DatabaseUpgrade;

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper.Contracts
{
    public interface IBootStrapperUtility
    {
        void SetSecureRegistryKeyPermission();
        void SetFolderPermission();
        void CreateAutoUpdateTaskSchedule();
        void SaveLanguage();
    }
}
