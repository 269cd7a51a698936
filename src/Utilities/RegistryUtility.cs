/*
 * Reads and writes string values in the agent's key of the 64-bit HKEY_LOCAL_MACHINE view, and can
 * limit a key's access to Administrators and SYSTEM. Every method opens the base key and subkey
 * anew and disposes them when done, so no handle outlives a call. Reads use OpenSubKey and cope
 * with a missing key. Writes use CreateSubKey, which makes the key first.
 */
using Microsoft.Win32;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Values of the agent's registry key, HKLM\SOFTWARE\Torritix\SupportAssistAgent, in the 64-bit view.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class RegistryUtility : IRegistryUtility
    {
        private const string AgentRegistryKeyPath = @"SOFTWARE\Torritix\SupportAssistAgent";
        private readonly ILogger _logger = LogManager.GetLogger(typeof(RegistryUtility));

        public RegistryKey GetBaseRegistryValue()
        {
            // Registry64 makes a 32-bit process see the same key as a 64-bit one.
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        }

        public string GetPropertyValue(string name)
        {
            using RegistryKey baseKey = GetBaseRegistryValue();
            using RegistryKey agentKey = baseKey.OpenSubKey(AgentRegistryKeyPath);
            // The result is null when either the key or the value is missing. Non-string values
            // come back as text through ToString, so a DWORD of 1 gives "1".
            return agentKey?.GetValue(name)?.ToString();
        }

        public void SetPropertyValue(string name, string value)
        {
            using RegistryKey baseKey = GetBaseRegistryValue();
            using RegistryKey agentKey = baseKey.CreateSubKey(AgentRegistryKeyPath);
            // A string passed to SetValue is stored as REG_SZ.
            agentKey.SetValue(name, value);
        }

        public void DisableRegistryKeyPermissionsForNonAdmin(string registryKeyPath)
        {
            using RegistryKey baseKey = GetBaseRegistryValue();
            using RegistryKey key = baseKey.OpenSubKey(registryKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.ReadKey | RegistryRights.ChangePermissions);
            // The new RegistrySecurity starts empty. Applied below, it replaces the key's access
            // rules with only the ones added here.
            RegistrySecurity security = new RegistrySecurity();
            foreach (WellKnownSidType sidType in new[] { WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid })
            {
                // ContainerInherit passes both rules down to the key's subkeys.
                security.AddAccessRule(new RegistryAccessRule(new SecurityIdentifier(sidType, null), RegistryRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            }
            // Protected without keeping the inherited rules, so only the two rules above stay.
            security.SetAccessRuleProtection(true, false);
            // This needs the ChangePermissions right, which is asked for when the key is opened
            // above.
            key.SetAccessControl(security);
            _logger.Info("Registry key permissions limited to Administrators and SYSTEM: " + registryKeyPath);
        }
    }
}
