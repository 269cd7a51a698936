namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    /// <summary>
    /// Native calls of the product; the BootStrapper only registers it.
    /// </summary>
    public interface IDllImports
    {
    }
}
