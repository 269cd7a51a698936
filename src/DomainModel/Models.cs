using System;

namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// Where the installer put the product, and the version it upgraded from.
    /// </summary>
    public class InstallDetails
    {
        public string ProgramDataDir { get; set; }
        public string InstallBinDir { get; set; }
        public string UpgradedFrom { get; set; }
    }

    public class Proxy
    {
        public EProxyOption ProxyOption { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class CheckSumDetails
    {
        public string CheckSumValue { get; set; }
        public string Type { get; set; }
        public DateTime ModifiedTime { get; set; }
    }

    /// <summary>
    /// A language and the culture (region) that goes with it, as in "en" and "US".
    /// </summary>
    public class LanguageDetails
    {
        public string Language { get; set; }
        public string Culture { get; set; }
    }

    /// <summary>
    /// When a schedule registered with the scheduler fires.
    /// </summary>
    public class SchedulerConfiguration
    {
        public PrimaryTriggerCondition PrimaryTriggerCondition { get; set; }
        public int EventId { get; set; }
        public string EventSource { get; set; }
        public int TimeIntervalInMinutes { get; set; }
    }
}
