using System.Threading.Tasks;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// The eSupport plugin, started once the machine is set up.
    /// </summary>
    public interface IEsupport
    {
        Task StartEsupportServiceAsync();
    }

    /// <summary>
    /// The warranty plugin; the answer tells whether the warranty was fetched.
    /// </summary>
    public interface IWarranty
    {
        Task<bool> GetWarrantyAsync();
    }

    /// <summary>
    /// The policy manager plugin.
    /// </summary>
    public interface IPolicyManager
    {
        Task<bool> GetFeatureStateAsync(EFeatureName featureName);
    }

    /// <summary>
    /// Published by the BootStrapper plugin.
    /// </summary>
    public interface IBootStrapper
    {
    }

    /// <summary>
    /// Tells which service a SupportAssist plugin belongs to.
    /// </summary>
    public interface ISupportAssistPluginType
    {
        Task<EServiceType> GetServiceTypeAsync();
    }
}
