using Torritix.SupportAssist.Client.SystemInformation.Interfaces;

namespace Torritix.SupportAssist.Client.SystemInformation.Interfaces
{
    /// <summary>
    /// Details of the device; the BootStrapper only registers it.
    /// </summary>
    public interface IDeviceDetailsProvider
    {
    }
}

namespace Torritix.SupportAssist.Client.SystemInformation
{
    /// <summary>
    /// Details of a Windows device; the BootStrapper only registers it.
    /// </summary>
    public class WindowsDeviceDetailsProvider : IDeviceDetailsProvider
    {
    }
}
