/*
 * Holds the install steps that both bootstrap paths call. It passes a registry path to the
 * registry utility's non-admin permission call and resets access rules across the program data
 * folder tree. It creates the auto-update scheduled task from the install's binary directory and
 * stores a language derived from the current culture. The data store is resolved through the
 * plugin resolver on every access, using the agent given to the constructor. When setting a
 * folder's rules fails, the error is logged and RestoreExistingAccess re-enables inheritance on
 * that folder. Most steps log instead of throwing, but SaveLanguage writes its result outside its
 * try.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.BootStrapper.Contracts;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper
{
    [SupportedOSPlatform("windows")]
    public class BootStrapperUtility : IBootStrapperUtility
    {
        #region MemberVariables/Property

        private readonly IAgent _agent;

        /// <summary>
        /// Instance to Logger interface
        /// </summary>
        private readonly ILogger _logger = LogManager.GetLogger(typeof(BootStrapperUtility));
        private readonly IAutoUpdateTaskScheduler _autoUpdateTaskSchedule;

        /// Store the Central Data Store instance.
        public ICentralDataStore CentralDataStore
        {
            // No caching: each access asks the resolver again.
            get
            {
                return _pluginResolver.GetInternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;
            }
        }  

        /// <summary>
        /// Store the PluginResolver instance.
        /// </summary>
        private readonly IPluginResolver _pluginResolver;
        private readonly IRegistryUtility _registryUtility;
        #endregion

        #region Constructor
        public BootStrapperUtility(IPluginResolver pluginResolver, IAutoUpdateTaskScheduler autoUpdateTaskSchedule, IAgent agent, IRegistryUtility registryUtility)
        {
            _pluginResolver = pluginResolver;
            _agent = agent;
            _autoUpdateTaskSchedule = autoUpdateTaskSchedule;
            _registryUtility = registryUtility;
        }
        #endregion

        public void SetSecureRegistryKeyPermission()
        {
            try
            {
                _logger.Debug("Setting SecureRegistryKey Permission");
                // The path is relative; the hive it applies to is chosen inside the registry
                // utility.
                _registryUtility.DisableRegistryKeyPermissionsForNonAdmin(@"SOFTWARE\Torritix\SupportAssistAgent");
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while registry permissions were being set. " + ex.Message);
            }
        }

        public void SetFolderPermission()
        {
            // Nothing is changed when this folder does not exist.
            string SADstoreFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Torritix\SupportAssist");

            if (Directory.Exists(SADstoreFilePath))
            {
                SecurityIdentifier administratorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                SecurityIdentifier systemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                SecurityIdentifier creatorOwner = new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null);

                // Subfolders are listed once, before any access rules change.
                string[] list = Directory.GetDirectories(SADstoreFilePath, "*", SearchOption.AllDirectories);

                // The root is protected, which cuts inheritance from its parent and drops
                // inherited rules, leaving only the three full-control rules. Subfolders stay
                // unprotected, so they also inherit those rules from the root.
                SetFolderPermissionInternal(SADstoreFilePath, administratorsSid, systemSid, creatorOwner, true);
                foreach (string folderPath in list)
                {
                    _logger.Debug("SetFolderPermission path - " + folderPath);
                    //WIN 10 CAB certificates
                    string certificateFolderPath = Path.Combine(SADstoreFilePath, "Agent", "Certificate", "UWP"),
                        downloadableAppsFolderPath = Path.Combine(SADstoreFilePath, "Agent", "Downloads", "Appx");

                    // Comparison ignores case, so a subfolder path differing only in letter case
                    // from root\Agent\Certificate\UWP still matches and gets Everyone
                    // read-and-execute instead of the full-control rules.
                    if (folderPath.Equals(certificateFolderPath, StringComparison.InvariantCultureIgnoreCase)
                         || folderPath.Equals(downloadableAppsFolderPath, StringComparison.InvariantCultureIgnoreCase))

                    {
                        SetFolderPermissionCertFolder(folderPath);
                        continue;
                    }

                    SetFolderPermissionInternal(folderPath, administratorsSid, systemSid, creatorOwner);
                }
            }
        }

        private void SetFolderPermissionInternal(string folderPath,
                    SecurityIdentifier adminSId,
                    SecurityIdentifier systemSId,
                    SecurityIdentifier creatorOwner,
                    bool isProtected = false)
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(folderPath);

                // Each rule applies to the folder, its subfolders and its files (ContainerInherit
                // | ObjectInherit with PropagationFlags.None).
                FileSystemAccessRule administratorsAccess = new(adminSId, FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                    AccessControlType.Allow);
                FileSystemAccessRule systemAccess = new(systemSId, FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                    AccessControlType.Allow);
                FileSystemAccessRule creatorOwnerAccess = new(creatorOwner, FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                    AccessControlType.Allow);

                // A new DirectorySecurity holds only these rules, so SetAccessControl replaces the
                // folder's explicit rules rather than adding to them.
                DirectorySecurity dirSecurity = new DirectorySecurity();
                dirSecurity.AddAccessRule(administratorsAccess);
                dirSecurity.AddAccessRule(systemAccess);
                dirSecurity.AddAccessRule(creatorOwnerAccess);
                // When isProtected is false, inheritance stays on and the second argument has no
                // effect.
                dirSecurity.SetAccessRuleProtection(isProtected, false);

                info.SetAccessControl(dirSecurity);
            }
            catch (Exception ex)
            {
                _logger.Error($@"Error occurred while Setting Folder Permission: {ex.Message}");
                // On failure, inheritance from the parent is turned back on so the folder keeps
                // the rules passed down from above.
                RestoreExistingAccess(folderPath);
            }
        }

        private void SetFolderPermissionCertFolder(string folderPath)
        {
            try
            {
                // Everyone gets read-and-execute only; with protection off, the full-control rules
                // inherited from the root still apply.
                SecurityIdentifier everyoneSId = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                DirectoryInfo info = new DirectoryInfo(folderPath);
                FileSystemAccessRule everyOneAccess = new(everyoneSId, FileSystemRights.ReadAndExecute,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                    AccessControlType.Allow);

                DirectorySecurity dirSecurity = new DirectorySecurity();
                dirSecurity.AddAccessRule(everyOneAccess);
                dirSecurity.SetAccessRuleProtection(false, false);

                info.SetAccessControl(dirSecurity);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error occurred while Setting Folder Permission: {ex.Message}");
                RestoreExistingAccess(folderPath);
            }
        }

        public void CreateAutoUpdateTaskSchedule()
        {
            try
            {
                _logger.Debug("CreateAutoUpdateTaskSchedule method started.");
                var installDetails = CentralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // A null install-details result throws here inside the try and is only logged, so
                // no task is created.
                _autoUpdateTaskSchedule.CreateAutoUpdateTaskSchedule(installDetails.InstallBinDir);
            }
            catch (Exception ex)
            {
                _logger.Error("CreateAutoUpdateTaskSchedule: " + ex.Message);
            }
        }

        public void RestoreExistingAccess(string folderPath)
        {
            try
            {
                _logger.Info("Restoring the existing Access while setting for program Data");
                DirectoryInfo info = new(folderPath);
                DirectorySecurity security = info.GetAccessControl();
                // Re-enables inheritance from the parent while keeping the folder's explicit
                // rules; preserveInheritance is ignored when isProtected is false.
                security.SetAccessRuleProtection(isProtected: false, preserveInheritance: true);
                info.SetAccessControl(security);
            }
            catch (Exception ex)
            {
                _logger.Error($@"Restore Existing Access: {ex.Message}");
            }
        }

        public void SaveLanguage()
        {
            // This default is kept when the culture's language part is not supported or the lookup
            // throws.
            var language = "en-US";
            try
            {
                _logger.Debug("SaveLanguage method started.");

                //Default to en-US
                string osLanguage = !string.IsNullOrEmpty(System.Globalization.CultureInfo.CurrentCulture.Name) ? System.Globalization.CultureInfo.CurrentCulture.Name : "en-US";

                // An empty culture name, as with the invariant culture, becomes en-US; only the
                // part before the first hyphen is compared, case-sensitively, with
                // SupportedLanguages.
                if (!string.IsNullOrEmpty(osLanguage) && ApplicationConstants.SupportedLanguages.Any(x => x.Equals(osLanguage.Split('-')[0])))
                {
                    //if the osLanguage is values like 'en', 'ja', 'de' or 'fr', then it will do the default Language values.
                    LanguageDetails defaultLanguage;
                    // A single-part name such as "de" takes the first lookup entry whose Language
                    // is "de".
                    if (osLanguage.Split('-').Length == 1)
                        defaultLanguage = ApplicationConstants.DefaultCultureLookup.FirstOrDefault(x => x.Language.Equals(osLanguage.Split('-')[0]));
                    else
                    {
                        //if the osLanguage is values like 'en-us', 'ja-JP, then lookup uses values in the split index--check Language and Culture in both the split index 
                        defaultLanguage = ApplicationConstants.DefaultCultureLookup.FirstOrDefault(x => x.Language.Equals(osLanguage.Split('-')[0]) && x.Culture.Equals(osLanguage.Split('-')[1]));

                        //if the lang is  neutral language(“zh-Hans” or “zh-Hant” or "es-419") then split fires to atleast 3 or 4 index and it not handled by the above condition, so do lookup once again, by checking with split 0 index.
                        if(defaultLanguage == null)
                        {
                            // Example: "zh-Hans-CN" splits into three parts; if no entry has
                            // Language "zh" and Culture "Hans", this picks the first "zh" entry.
                            defaultLanguage = ApplicationConstants.DefaultCultureLookup.FirstOrDefault(x => x.Language.Equals(osLanguage.Split('-')[0]));
                        }
                    }

                    // Example: an entry with Language "ja" and Culture "JP" gives "ja-JP".
                    language = defaultLanguage?.Language + "-" + defaultLanguage.Culture;
                    _logger.Info("Updated Language is " + language);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("SaveLanguage: " + ex.Message + " ");
            }

            //Fallback english United states culture
            if (string.IsNullOrWhiteSpace(language))
            {
                language = "en-US";
            }

            // This write sits outside the try, so a data-store failure here propagates to the
            // caller.
            CentralDataStore.SaveAppSettingValueAsync(EAppSetting.Language, language).ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
