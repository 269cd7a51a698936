using System.Threading.Tasks;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// The agent's data store plugin: settings, preferences, the proxy, checksums and install details.
    /// </summary>
    public interface ICentralDataStore
    {
        /// <summary>
        /// The setting's value, null when it is unset.
        /// </summary>
        Task<string> GetAppSettingsValueAsync(EAppSetting setting);
        Task<bool> SaveAppSettingValueAsync(EAppSetting setting, string value);
        Task<bool> SavePreferenceValueAsync(EPreference preference, string value);
        Task<InstallDetails> GetInstallDetailsAsync();
        /// <summary>
        /// The stored proxy, null when none is stored.
        /// </summary>
        Task<Proxy> GetProxyAsync();
        Task<bool> SaveProxyAsync(Proxy proxy);
        Task<bool> SaveCheckSumDetailsAsync(CheckSumDetails checkSumDetails);
    }
}
