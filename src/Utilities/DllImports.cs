using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Native calls of the product; the BootStrapper only registers it.
    /// </summary>
    public class DllImports : IDllImports
    {
    }
}
