using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.Stubs;
using Torritix.SupportAssist.Client.SecurityHelper;
using Xunit;

namespace Torritix.SupportAssist.Client.Plugin.BootStrapper.Tests
{
    public class BootStrapperTests
    {
        private const string BusinessClientKeyPath = @"Software\Torritix\SupportAssistBusinessClient";
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own AgentHost with a
        /// wiped agent key and a fresh temp folder.
        /// </summary>
        private readonly AgentHost _host = new AgentHost();

        private InstallDetails InstallInHostFolder(string upgradedFrom = null)
        {
            return _host.DataStore.InstallDetails = new InstallDetails
            {
                ProgramDataDir = Path.Combine(_host.Folder, "ProgramData"),
                InstallBinDir = Path.Combine(_host.Folder, "bin"),
                UpgradedFrom = upgradedFrom
            };
        }

        private string Setting(EAppSetting setting)
        {
            // Gives null when the setting was never saved, which lets a test tell an unsaved
            // setting from one set to the empty string.
            return _host.DataStore.AppSettings.TryGetValue(setting, out var value) ? value : null;
        }

        [Fact]
        public void FreshInstallSeedsTheSettingsKeysAndRegistry()
        {
            InstallDetails installDetails = InstallInHostFolder();
            _host.Plugin<PolicyManagerStub>().FeatureStates[EFeatureName.ManageRemediationPolicy] = true;

            _host.StartBootStrapper();

            foreach (EAppSetting setting in new[] { EAppSetting.AppSetupInProgress, EAppSetting.StartOnLogonFirstTime, EAppSetting.IsDataCollectionAppMetricsOn,
                EAppSetting.IsDataCollectionPerfmonMetricsOn, EAppSetting.IsDataCollectionWindowsEventLogsOn, EAppSetting.AppNewInstall })
            {
                Assert.Equal("true", Setting(setting));
            }
            Assert.Equal("Unknown", Setting(EAppSetting.DriverScanSupportingSystem));
            Assert.Equal("false", Setting(EAppSetting.IsCommercialMsi));
            Assert.Equal("false", Setting(EAppSetting.AppUpgradeInProgress));
            // Assert.Equal compares strings exactly, so the casing, False here against false
            // above, is part of the expectation.
            Assert.Equal("False", Setting(EAppSetting.TorritixCertificateInstalled));
            Assert.False(string.IsNullOrEmpty(Setting(EAppSetting.InstallationTime)));
            Assert.Equal("en-US", Setting(EAppSetting.Language));
            Assert.Equal("True", _host.DataStore.Preferences[EPreference.IsDataCollectionOnPolicyFetched]);
            Assert.Equal(EProxyOption.None, _host.DataStore.Proxy.ProxyOption);
            Assert.Equal("false", _host.Registry.GetPropertyValue(ERegistryKey.IsDetailedSystemInformationRequired.ToString()));
            long lastLaunch = long.Parse(_host.Registry.GetPropertyValue(ERegistryKey.LastLaunchTime.ToString()));
            // LastLaunchTime holds Unix seconds; for example, a value of 1700 read back at 1730
            // gives 30, which lies inside the allowed 0 to 120 and leaves room for a slow run.
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - lastLaunch, 0, 120);
            Assert.Equal(1, _host.Plugin<WarrantyStub>().Calls);

            string certificateFolder = Path.Combine(installDetails.ProgramDataDir, "Agent", "Certificate");
            Assert.True(File.Exists(Path.Combine(certificateFolder, "UWP", "PackageInstalled")));
            using RSA privateKey = RSA.Create();
            // PrivateKey.dat holds EncryptionDecryption ciphertext of Base64 text; decrypting it,
            // decoding it and importing it as PKCS#8 must all succeed.
            privateKey.ImportPkcs8PrivateKey(Convert.FromBase64String(new EncryptionDecryption().Decrypt(File.ReadAllText(Path.Combine(certificateFolder, "PrivateKey.dat")))), out _);
            Assert.Equal(2048, privateKey.KeySize);
            // The PEM file must match, text for text, the public key derived from the imported
            // private key, which shows that both files hold one key pair.
            Assert.Equal(File.ReadAllText(Path.Combine(certificateFolder, "PublicKey.pem")), privateKey.ExportSubjectPublicKeyInfoPem());
        }

        [Fact]
        public async Task UpgradeFrom310MigratesTheProxyAndChecksumAndKeepsTheLanguage()
        {
            InstallInHostFolder("3.10.2");
            EncryptionDecryption encryption = new EncryptionDecryption();
            // These are the proxy values an older version kept in the registry; the password is
            // stored encrypted with the same EncryptionDecryption, so the migration has to decrypt
            // it.
            _host.Registry.SetPropertyValue(ERegistryKey.IsUpgrade.ToString(), "true");
            _host.Registry.SetPropertyValue(ERegistryKey.ProxyAddress.ToString(), "proxy.test");
            _host.Registry.SetPropertyValue(ERegistryKey.ProxyPort.ToString(), "8080");
            _host.Registry.SetPropertyValue(ERegistryKey.ProxyUserName.ToString(), "agent");
            _host.Registry.SetPropertyValue(ERegistryKey.ProxyPassword.ToString(), encryption.Encrypt("s3cret"));
            using (RegistryKey baseKey = _host.Registry.GetBaseRegistryValue())
            using (RegistryKey businessClientKey = baseKey.CreateSubKey(BusinessClientKeyPath))
            {
                // The upgrade is expected to delete this business-client key, which is checked at
                // the end.
                businessClientKey.SetValue("Version", "2.0");
            }
            await _host.DataStore.SaveAppSettingValueAsync(EAppSetting.AutoUpgradeChecksum, "ab12");
            await _host.DataStore.SaveAppSettingValueAsync(EAppSetting.Language, "de-DE");
            // The upgrade should remove this old auto-update task file in the temp schtasks
            // folder.
            string oldTask = Path.Combine(Path.GetTempPath(), "schtasks", "Torritix SupportAssistAgent AutoUpdate.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(oldTask));
            File.WriteAllText(oldTask, "<Task />");
            string stubsBin = Path.Combine(FindCheckoutFolder(), "stubs", "bin");
            // Puts stubs/bin first on PATH for this process, so a program launched by bare name is
            // found there before the system folders.
            Environment.SetEnvironmentVariable("PATH", stubsBin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            _host.StartBootStrapper();

            Proxy proxy = _host.DataStore.Proxy;
            // The tuple checks all five fields in one assertion: the port text 8080 comes back as
            // the number 8080, and the password comes back decrypted to its plain text.
            Assert.Equal((EProxyOption.Manual, "proxy.test", 8080, "agent", "s3cret"), (proxy.ProxyOption, proxy.Address, proxy.Port, proxy.UserName, proxy.Password));
            // The migrated proxy is also installed process-wide as the default web proxy.
            WebProxy webProxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
            Assert.Equal(new Uri("http://proxy.test:8080/"), webProxy.Address);
            Assert.Equal("s3cret", webProxy.Credentials.GetCredential(webProxy.Address, "Basic").Password);
            CheckSumDetails checkSum = Assert.Single(_host.DataStore.CheckSums);
            Assert.Equal(("AutoUpgrade", "ab12"), (checkSum.Type, checkSum.CheckSumValue));
            // The setting is emptied rather than removed, since a removed setting would read as
            // null here.
            Assert.Equal(string.Empty, Setting(EAppSetting.AutoUpgradeChecksum));
            // The saved language survives the upgrade; on a fresh install the language comes from
            // the current culture instead, as the theory below shows.
            Assert.Equal("de-DE", Setting(EAppSetting.Language));
            Assert.Equal("false", Setting(EAppSetting.AppNewInstall));
            foreach (EAppSetting setting in new[] { EAppSetting.AppUpgradeInProgress, EAppSetting.SupportAssistRebrandScenario, EAppSetting.UpgradeSetupInProgress })
            {
                Assert.Equal("true", Setting(setting));
            }
            Assert.Equal("false", Setting(EAppSetting.StartOnLogonAfterUpgrade));
            Assert.Equal(string.Empty, Setting(EAppSetting.FullSystemInfo_LastUpdateInUTC));
            Assert.NotNull(_host.Registry.GetPropertyValue(ERegistryKey.LastLaunchTime.ToString()));
            using (RegistryKey baseKey = _host.Registry.GetBaseRegistryValue())
            {
                Assert.Null(baseKey.OpenSubKey(BusinessClientKeyPath));
            }
            Assert.False(File.Exists(oldTask));
        }

        [Fact]
        public void UpgradeFrom311LeavesTheRegistryProxyAndGoesOnPastALockedOldDataFolder()
        {
            InstallInHostFolder("3.11.0");
            _host.Registry.SetPropertyValue(ERegistryKey.IsUpgrade.ToString(), "true");
            _host.Registry.SetPropertyValue(ERegistryKey.ProxyAddress.ToString(), "proxy.test");
            _host.Registry.SetPropertyValue(ERegistryKey.ProxyPort.ToString(), "8080");
            // This old data folder sits under the common application data path; one file in it is
            // made immutable, so deleting the folder fails.
            string oldDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PCDr");
            string lockedFile = Path.Combine(Directory.CreateDirectory(oldDataFolder).FullName, "locked");
            File.WriteAllText(lockedFile, "");
            Chattr("+i", lockedFile);
            try
            {
                _host.StartBootStrapper();
            }
            finally
            {
                // The flag has to be cleared first, or Directory.Delete fails as well and the
                // folder stays for later runs.
                Chattr("-i", lockedFile);
                Directory.Delete(oldDataFolder, true);
            }

            // For an upgrade from 3.11.0 the registry proxy is left alone, so no proxy reaches the
            // data store.
            Assert.Null(_host.DataStore.Proxy);
            // The upgrade still ran despite the undeletable file, and StartBootStrapper already
            // asserted that eSupport was started.
            Assert.Equal("true", Setting(EAppSetting.AppUpgradeInProgress));
        }

        [Fact]
        public void FullPackageMissingRegistersSchedulesAndTheMspEventLoadsThePluginsOnce()
        {
            InstallInHostFolder();

            _host.StartBootStrapper();

            var registrations = _host.Scheduler.Registrations;
            SchedulerConfiguration msp = registrations["RegisterForMSPInstallEvent"];
            // The MSP registration waits for event 1022 in the Application log; the indexer above
            // throws if the name was never registered, which fails the test.
            Assert.Equal((PrimaryTriggerCondition.EventLogEntryEvent, 1022, "Application"), (msp.PrimaryTriggerCondition, msp.EventId, msp.EventSource));
            Assert.Equal((PrimaryTriggerCondition.Minutes, 30), (registrations["InstallFullpackage"].PrimaryTriggerCondition, registrations["InstallFullpackage"].TimeIntervalInMinutes));
            // TimeIntervalInMinutes is 360 even though the condition is Hours, and 360 minutes is
            // 6 hours.
            Assert.Equal((PrimaryTriggerCondition.Hours, 360), (registrations["InstallFullpackageRetry"].PrimaryTriggerCondition, registrations["InstallFullpackageRetry"].TimeIntervalInMinutes));
            int loadsBefore = _host.PluginManager.LoadedSources.Count;

            _host.Agent.RaiseEvent("RegisterForMSPInstallEvent");

            // Handling the event removes its own registration and makes exactly one more plugin
            // load.
            Assert.False(_host.Scheduler.Registrations.ContainsKey("RegisterForMSPInstallEvent"));
            Assert.Equal(loadsBefore + 1, _host.PluginManager.LoadedSources.Count);
            var sources = _host.PluginManager.LoadedSources[^1];
            string assemblyPath = typeof(BootStrapper).Assembly.Location;
            // The last load lists the BootStrapper's own assembly first, then 15 more DLL paths
            // from the same folder; paths in other folders are not counted.
            Assert.Equal(assemblyPath, sources[0]);
            Assert.Equal(15, sources.Skip(1).Count(path => Path.GetDirectoryName(path) == Path.GetDirectoryName(assemblyPath) && path.EndsWith(".dll")));
            Assert.Contains(sources, path => path.EndsWith("Torritix.SupportAssist.Client.Plugin.ServiceMsp.dll"));

            // A second event must not load again, so the count stays one above the baseline.
            _host.Agent.RaiseEvent("RegisterForMSPInstallEvent");

            Assert.Equal(loadsBefore + 1, _host.PluginManager.LoadedSources.Count);
        }

        [Fact]
        public void FullPackageScheduleStaysUntilThePackageIsInstalled()
        {
            InstallInHostFolder();
            // While FullPackageInstalled is 0 the event below leaves both schedules in place; once
            // it is 1, the next event drops both.
            _host.Registry.SetPropertyValue(ERegistryKey.FullPackageInstalled.ToString(), "0");
            _host.StartBootStrapper();

            _host.Agent.RaiseEvent("InstallFullpackage");

            Assert.True(_host.Scheduler.Registrations.ContainsKey("InstallFullpackage"));
            Assert.True(_host.Scheduler.Registrations.ContainsKey("InstallFullpackageRetry"));

            _host.Registry.SetPropertyValue(ERegistryKey.FullPackageInstalled.ToString(), "1");
            _host.Agent.RaiseEvent("InstallFullpackage");

            Assert.False(_host.Scheduler.Registrations.ContainsKey("InstallFullpackage"));
            Assert.False(_host.Scheduler.Registrations.ContainsKey("InstallFullpackageRetry"));
        }

        [Fact]
        public void FullPackageInstalledAtStartRegistersNoSchedule()
        {
            InstallInHostFolder();
            _host.Registry.SetPropertyValue(ERegistryKey.FullPackageInstalled.ToString(), "1");

            _host.StartBootStrapper();

            // With FullPackageInstalled already 1, no schedule is registered at all, yet the run
            // still counts as a new install.
            Assert.Empty(_host.Scheduler.Registrations);
            Assert.Equal("true", Setting(EAppSetting.AppNewInstall));
        }

        [Fact]
        public void FreshInstallWithoutInstallDetailsCompletesAndWritesNoFiles()
        {
            // No install details were given, so the data store returns null for them, and the
            // start must still complete.
            _host.StartBootStrapper();

            Assert.Equal("true", Setting(EAppSetting.AppNewInstall));
            Assert.Empty(Directory.EnumerateFileSystemEntries(_host.Folder));
        }

        /// <summary>
        /// de-DE is kept, fr-CA becomes fr-FR, the neutral ja becomes ja-JP, and ko-KR falls back
        /// to en-US.
        /// </summary>
        [Theory]
        [InlineData("de-DE", "de-DE")]
        [InlineData("fr-CA", "fr-FR")]
        [InlineData("ja", "ja-JP")]
        [InlineData("ko-KR", "en-US")]
        public void FreshInstallSavesTheLanguageOfTheCurrentCulture(string culture, string expectedLanguage)
        {
            InstallInHostFolder();
            CultureInfo original = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                _host.StartBootStrapper();
            }
            finally
            {
                // The culture is restored in finally so that later tests in this process run with
                // the original culture.
                CultureInfo.CurrentCulture = original;
            }

            Assert.Equal(expectedLanguage, Setting(EAppSetting.Language));
        }

        /// <summary>
        /// Both batches below raise PluginsStarted: with 1 plugin per batch exactly one more load
        /// follows, not two, and with 14 per batch, 28 in all, no load follows.
        /// </summary>
        [Theory]
        [InlineData(1, true)]
        [InlineData(14, false)]
        public void PluginsStartedAfterTheMspLoadRetryOnceWhileFewerThan20AreLoaded(int pluginsStarted, bool loadsAgain)
        {
            InstallInHostFolder();
            _host.StartBootStrapper();
            // The MSP load happens first, so the baseline below already includes it.
            _host.Agent.RaiseEvent("RegisterForMSPInstallEvent");
            int loadsBefore = _host.PluginManager.LoadedSources.Count;

            _host.Agent.PluginManager.StartPlugins(Enumerable.Range(0, pluginsStarted).Select(_ => new IdlePlugin()).ToList());
            _host.Agent.PluginManager.StartPlugins(Enumerable.Range(0, pluginsStarted).Select(_ => new IdlePlugin()).ToList());

            Assert.Equal(loadsBefore + (loadsAgain ? 1 : 0), _host.PluginManager.LoadedSources.Count);
        }

        /// <summary>
        /// Sets or clears the immutable attribute, the way a file is held locked here.
        /// </summary>
        private static void Chattr(string attribute, string path)
        {
            using Process chattr = Process.Start("chattr", new[] { attribute, path });
            // Waiting and requiring exit code 0 makes a missing chattr or missing rights fail the
            // test instead of leaving the file deletable.
            chattr.WaitForExit();
            Assert.Equal(0, chattr.ExitCode);
        }

        private static string FindCheckoutFolder()
        {
            DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder; if no ancestor holds stubs/bin, Parent ends as
            // null and the loop throws NullReferenceException.
            while (!Directory.Exists(Path.Combine(folder.FullName, "stubs", "bin")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }

        /// <summary>
        /// Does nothing; it exists only so a test can start a chosen number of plugins and raise
        /// PluginsStarted.
        /// </summary>
        public class IdlePlugin : IAgentPlugin
        {
            public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo();
            public void OnStartPlugin() { }
            public void OnStopPlugin() { }
        }
    }
}
