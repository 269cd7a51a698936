using Microsoft.Win32;

namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    /// <summary>
    /// Reads and writes the values of the agent's registry key, HKLM\SOFTWARE\Torritix\SupportAssistAgent.
    /// </summary>
    public interface IRegistryUtility
    {
        /// <summary>
        /// The 64-bit view of HKEY_LOCAL_MACHINE.
        /// </summary>
        RegistryKey GetBaseRegistryValue();
        /// <summary>
        /// The value as text, null when it is missing.
        /// </summary>
        string GetPropertyValue(string name);
        /// <summary>
        /// Creates the agent's key when it is missing.
        /// </summary>
        void SetPropertyValue(string name, string value);
        /// <summary>
        /// Leaves Administrators and SYSTEM full control of the key under HKLM, with inheritance cut.
        /// </summary>
        void DisableRegistryKeyPermissionsForNonAdmin(string registryKeyPath);
    }
}
