// The host's part: plays the installer, then starts the BootStrapper plugin as the agent would, raises
// the events of the schedules it registered, and prints the state that the run left.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Torritix.Client.Framework;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginSource;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.BootStrapper;
using Torritix.SupportAssist.Client.Plugin.Stubs;
using Torritix.SupportAssist.Client.Utilities;

// Each run gets its own folder under the temp directory, named with the first 8 characters of a
// new GUID. The "N" format has no dashes, so those characters are all hex digits. The ProgramData
// and bin folders of the install details both sit inside it.
string machineFolder = Path.Combine(Path.GetTempPath(), "bootstrapper-" + Guid.NewGuid().ToString("N")[..8]);
InstallDetails installDetails = new InstallDetails
{
    ProgramDataDir = Path.Combine(machineFolder, "ProgramData"),
    InstallBinDir = Path.Combine(machineFolder, "bin")
};
// Both folders exist before any plugin starts, so the plugins can write into them.
Directory.CreateDirectory(installDetails.ProgramDataDir);
Directory.CreateDirectory(installDetails.InstallBinDir);
Console.WriteLine("Machine folder: " + machineFolder);

// The installer and the earlier version: registry values, stored settings and the version upgraded from.
RegistryUtility registryUtility = new RegistryUtility();
// Settings are only collected here. The data store they go into exists once the stub plugins are
// loaded, and they are saved into it further down.
Dictionary<EAppSetting, string> storedSettings = new Dictionary<EAppSetting, string>();
// Each argument is read as Name=Value, and the first rule that matches wins: registry value names,
// then settings, then UpgradedFrom. For example, IsUpgrade=1 writes a registry value and
// Language=fr stores a setting.
foreach (string argument in args)
{
    // With a count of 2 only the first '=' splits, so "A=b=c" gives the value "b=c".
    string[] nameValue = argument.Split('=', 2);
    string name = nameValue[0];
    if (nameValue.Length == 2 && Enum.GetNames<ERegistryKey>().Contains(name))
    {
        // This writes to the machine's registry, creating the agent's key when it is missing.
        registryUtility.SetPropertyValue(name, nameValue[1]);
    }
    else if (nameValue.Length == 2 && Enum.GetNames<EAppSetting>().Contains(name))
    {
        storedSettings[Enum.Parse<EAppSetting>(name)] = nameValue[1];
    }
    else if (nameValue.Length == 2 && name == "UpgradedFrom")
    {
        installDetails.UpgradedFrom = nameValue[1];
    }
    else
    {
        // An argument without '=' or with an unknown name ends the run with exit code 2, before
        // any plugin is loaded.
        Console.Error.WriteLine("usage: example [Name=Value ...], Name an ERegistryKey, an EAppSetting or UpgradedFrom");
        return 2;
    }
}

// The agent loads and starts the plugins it hands in, then the BootStrapper from its assembly.
Agent agent = new Agent();
// The stub plugins are loaded and started first. The data store is filled before the BootStrapper
// is even loaded, so the BootStrapper starts against install details and settings that are already
// in place.
agent.PluginManager.StartPlugins(agent.PluginManager.LoadPluginsFromSources<IAgentPlugin>(
    new PluginSourcesBuilder<IAgentPlugin>().AddAssembly(typeof(CentralDataStoreStub).Assembly.Location).Build()));
// The plugins are cast to their stub types to reach members the contracts lack: InstallDetails,
// Registrations and WaitForStart.
CentralDataStoreStub dataStore = (CentralDataStoreStub)agent.PluginManager.GetPlugin(typeof(CentralDataStoreStub));
SchedulerStub scheduler = (SchedulerStub)agent.PluginManager.GetPlugin(typeof(SchedulerStub));
EsupportStub eSupport = (EsupportStub)agent.PluginManager.GetPlugin(typeof(EsupportStub));
dataStore.InstallDetails = installDetails;
foreach (KeyValuePair<EAppSetting, string> setting in storedSettings)
{
    // Wait blocks until each save finishes, so every setting is stored before the next step.
    dataStore.SaveAppSettingValueAsync(setting.Key, setting.Value).Wait();
}
// The BootStrapper plugins are loaded but not yet started, so their info can be printed first.
IList<IAgentPlugin> bootStrapperPlugins = agent.PluginManager.LoadPluginsFromSources<IAgentPlugin>(
    new PluginSourcesBuilder<IAgentPlugin>().AddAssembly(typeof(BootStrapper).Assembly.Location).Build());
// What the agent reads of a plugin when it loads it.
foreach (IAgentPlugin plugin in bootStrapperPlugins)
{
    AgentPluginInfo info = plugin.GetAgentPluginInfo();
    // The "as" cast gives null for a plugin without the service type interface, and the "?." then
    // prints an empty service type. Result blocks until the task completes.
    Console.WriteLine($"Plugin: {info.PluginName} {info.PluginVersion}, id {info.PluginGuid}, enabled {info.PluginEnabled}, service type {(plugin as ISupportAssistPluginType)?.GetServiceTypeAsync().Result}");
}
agent.PluginManager.StartPlugins(bootStrapperPlugins);

// This waits up to one minute and gives false if eSupport has not started by then. The run goes on
// either way.
bool eSupportStarted = eSupport.WaitForStart(TimeSpan.FromMinutes(1));
// ToList snapshots the names, so the loop stays valid if raising an event registers or removes
// schedules. A schedule added during the loop is not raised.
foreach (string eventName in scheduler.Registrations.Keys.ToList())
{
    Console.WriteLine("Raising " + eventName);
    agent.RaiseEvent(eventName);
}

Console.WriteLine();
Console.WriteLine(@"Registry HKLM\SOFTWARE\Torritix\SupportAssistAgent:");
using (RegistryKey baseKey = registryUtility.GetBaseRegistryValue())
using (RegistryKey agentKey = baseKey.OpenSubKey(@"SOFTWARE\Torritix\SupportAssistAgent"))
{
    // agentKey is null when the key does not exist, and the empty array then prints no values.
    foreach (string valueName in agentKey?.GetValueNames() ?? Array.Empty<string>())
    {
        Console.WriteLine($"  {valueName} = {agentKey.GetValue(valueName)}");
    }
}
Console.WriteLine("Settings:");
// Settings are ordered by name so the output is the same from run to run.
foreach (KeyValuePair<EAppSetting, string> setting in dataStore.AppSettings.OrderBy(setting => setting.Key.ToString()))
{
    Console.WriteLine($"  {setting.Key} = {setting.Value}");
}
Console.WriteLine("Preferences:");
foreach (KeyValuePair<EPreference, string> preference in dataStore.Preferences)
{
    Console.WriteLine($"  {preference.Key} = {preference.Value}");
}
Proxy proxy = dataStore.Proxy;
// Three outcomes: no stored proxy, a proxy with option None, or the option with its address, port
// and user.
Console.WriteLine(proxy is null ? "Proxy: none" : proxy.ProxyOption == EProxyOption.None ? "Proxy: None" : $"Proxy: {proxy.ProxyOption} {proxy.Address}:{proxy.Port} user={proxy.UserName}");
Console.WriteLine("Checksums:");
foreach (CheckSumDetails checkSum in dataStore.CheckSums)
{
    Console.WriteLine($"  {checkSum.Type} = {checkSum.CheckSumValue} ({checkSum.ModifiedTime:s})");
}
Console.WriteLine("Schedules:");
foreach (KeyValuePair<string, SchedulerConfiguration> registration in scheduler.Registrations)
{
    Console.WriteLine($"  {registration.Key}: {registration.Value.PrimaryTriggerCondition} every {registration.Value.TimeIntervalInMinutes} min, event {registration.Value.EventId} {registration.Value.EventSource}");
}
Console.WriteLine("Warranty calls: " + ((WarrantyStub)agent.PluginManager.GetPlugin(typeof(WarrantyStub))).Calls);
Console.WriteLine("eSupport started: " + eSupportStarted);
Console.WriteLine("Plugin loads asked of the agent:");
// The cast to the concrete PluginManager reads LoadedSources. Each entry is the file list of one
// load request.
foreach (IReadOnlyList<string> sources in ((PluginManager)agent.PluginManager).LoadedSources)
{
    Console.WriteLine($"  {sources.Count} file(s): {string.Join(", ", sources.Select(Path.GetFileName))}");
}
Console.WriteLine("Files:");
// Files are listed relative to the machine folder, in sorted order.
foreach (string file in Directory.EnumerateFiles(machineFolder, "*", SearchOption.AllDirectories).Order())
{
    Console.WriteLine("  " + Path.GetRelativePath(machineFolder, file));
}
// The plugins are stopped, but the machine folder is left on disk.
agent.PluginManager.StopPlugins();
return 0;
