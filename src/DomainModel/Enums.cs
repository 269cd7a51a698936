namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Application settings kept in the central data store.
    /// </summary>
    public enum EAppSetting
    {
        AppNewInstall,
        AppSetupInProgress,
        AppUpgradeInProgress,
        AutoUpgradeChecksum,
        DriverScanSupportingSystem,
        FullSystemInfo_LastUpdateInUTC,
        InstallationTime,
        IsCommercialMsi,
        IsDataCollectionAppMetricsOn,
        IsDataCollectionPerfmonMetricsOn,
        IsDataCollectionWindowsEventLogsOn,
        Language,
        StartOnLogonAfterUpgrade,
        StartOnLogonFirstTime,
        SupportAssistRebrandScenario,
        TorritixCertificateInstalled,
        UpgradeSetupInProgress
    }

    /// <summary>
    /// Values under the agent's registry key, written by the installer, earlier versions and the plugin.
    /// </summary>
    public enum ERegistryKey
    {
        FullPackageInstalled,
        IsDetailedSystemInformationRequired,
        IsUpgrade,
        LastLaunchTime,
        ProxyAddress,
        ProxyPort,
        ProxyUserName,
        ProxyPassword
    }

    public enum EPreference
    {
        IsDataCollectionOnPolicyFetched
    }

    public enum EFeatureName
    {
        ManageRemediationPolicy
    }

    public enum EDriverScanSupport
    {
        Unknown
    }

    public enum EProxyOption
    {
        None,
        Manual
    }

    public enum EServiceType
    {
        Ecom
    }

    /// <summary>
    /// Arguments passed to the product's programs.
    /// </summary>
    public enum EProcessArgument
    {
        Upgrade
    }

    /// <summary>
    /// Features whose program lies in the install folder.
    /// </summary>
    public enum EFeaurePath
    {
        AutoUpdate
    }

    public enum PrimaryTriggerCondition
    {
        EventLogEntryEvent,
        Minutes,
        Hours
    }
}
