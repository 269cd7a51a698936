/*
 * Builds, on the first call only, the dependency-injection container the bootstrapper takes its
 * helpers from, registering the agent and every helper as a singleton. Later calls return the
 * stored provider and ignore their agent argument, so the agent from the first call is the one
 * captured in the container and in the IBootStrapperUtility factory.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.SystemInformation;
using Torritix.SupportAssist.Client.SystemInformation.Interfaces;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Plugin.BootStrapper.Contracts;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;


namespace Torritix.SupportAssist.Client.Plugin.BootStrapper
{
    [SupportedOSPlatform("windows")]
    public static class BootStrapperDependencyResolver
    {
        /// <summary>
        /// Static and publicly settable, so one container is shared by all callers and can be
        /// replaced from outside.
        /// </summary>
        public static ServiceProvider ServiceProvider { get; set; }

        public static ServiceProvider Register(IAgent agent)
        {
            ServiceCollection services = new ServiceCollection();
            // A new collection is made on each call but filled and built only on the first; once
            // ServiceProvider is set it goes unused.
            if (ServiceProvider == null)
            {
                services.AddSingleton(agent);
                services.AddSingleton<IEncryptionDecryption, EncryptionDecryption>();
                services.AddSingleton<IDeviceDetailsProvider, WindowsDeviceDetailsProvider>();
                services.AddSingleton<IDllImports, DllImports>();
                // Factory registration: the utility is built on first request with the agent
                // captured from this call and its other three dependencies taken from the
                // container, so the order of the registrations below does not matter.
                services.AddSingleton<IBootStrapperUtility>(x => new BootStrapperUtility(x.GetService<IPluginResolver>(), x.GetService<IAutoUpdateTaskScheduler>(), agent,x.GetService<IRegistryUtility>()));
                services.AddSingleton<IBootStrapperFreshInstall, BootStrapperFreshInstall>();
                services.AddSingleton<IRegistryUtility, RegistryUtility>();
                services.AddSingleton<IBootStrapperUpgrade, BootStrapperUpgrade>();
                services.AddSingleton<IAutoUpdateTaskScheduler, AutoUpdateTaskScheduler>();
                services.AddSingleton<IServiceWindowLauncher, ServiceWindowLauncher>();
                services.AddSingleton<IPluginResolver, PluginResolver>();
                services.AddSingleton<ICertificateUtility, CertificateUtility>();
                services.AddSingleton<ICertificateUtilityExtn, CertificateUtilityExtn>();
                ServiceProvider = services.BuildServiceProvider();
            }
            return ServiceProvider;
        }
    }

}
