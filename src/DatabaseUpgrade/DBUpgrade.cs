/*
 * Moves a proxy kept as values in the agent's registry key into the data store. It reads the
 * address, port, user name and password through the injected registry utility, decrypts the
 * password and saves the result as a Manual proxy. The shown code only reads from the registry.
 * When no address is stored, the method returns before anything is saved.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.DatabaseUpgrade
{
    /// <summary>
    /// Moves what 3.10 kept in the agent's registry key into the data store.
    /// </summary>
    public class DBUpgrade
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(DBUpgrade));
        private readonly IRegistryUtility _registryUtility;

        public DBUpgrade(IRegistryUtility registryUtility)
        {
            _registryUtility = registryUtility;
        }

        /// <summary>
        /// Saves the registry's proxy as a Manual proxy, its password decrypted; without a proxy
        /// address in the registry the stored proxy stays.
        /// </summary>
        public void FullPackageDBUpgrade(ICentralDataStore centralDataStore, IEncryptionDecryption encryptionDecryption)
        {
            // The address alone decides whether there is a proxy to migrate. A null or empty value
            // ends the method.
            string address = _registryUtility.GetPropertyValue(ERegistryKey.ProxyAddress.ToString());
            if (string.IsNullOrEmpty(address))
            {
                _logger.Info("FullPackageDBUpgrade: no proxy in the registry to migrate.");
                return;
            }
            // A missing or non-numeric port leaves port at 0. For example, "8080" gives 8080,
            // while "abc" or no value gives 0.
            int.TryParse(_registryUtility.GetPropertyValue(ERegistryKey.ProxyPort.ToString()), out int port);
            string password = _registryUtility.GetPropertyValue(ERegistryKey.ProxyPassword.ToString());
            Proxy proxy = new Proxy()
            {
                ProxyOption = EProxyOption.Manual,
                Address = address,
                Port = port,
                UserName = _registryUtility.GetPropertyValue(ERegistryKey.ProxyUserName.ToString()),
                Password = string.IsNullOrEmpty(password) ? password : encryptionDecryption.Decrypt(password)
            };
            // This blocks until the store has finished saving. The log line below follows whatever
            // the store answers.
            centralDataStore.SaveProxyAsync(proxy).GetAsyncResult();
            _logger.Info($"FullPackageDBUpgrade: proxy {address}:{port} migrated.");
        }
    }
}
