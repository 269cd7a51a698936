// Stand-in for the host framework's common types and plugin attributes: only the members that are used.
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Common
{
    public class AgentPluginInfo
    {
        public string PluginName { get; set; }
        public Guid PluginGuid { get; set; }
        public string PluginVersion { get; set; }
        public string PluginDescription { get; set; }
        public string PluginApiVersion { get; set; }
        public bool PluginEnabled { get; set; }
    }

    public class BaseCommand
    {
    }

    public class MessageResponse
    {
    }

    /// <summary>
    /// Raised for a named event, such as a schedule that fired.
    /// </summary>
    public class EventManagerArgs : EventArgs
    {
        public EventManagerArgs(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; }
    }

    /// <summary>
    /// Raised after the plugin manager started plugins.
    /// </summary>
    public class PluginsStartedEventArgs : EventArgs
    {
        public PluginsStartedEventArgs(IReadOnlyList<IAgentPlugin> plugins)
        {
            Plugins = plugins;
        }

        public IReadOnlyList<IAgentPlugin> Plugins { get; }
    }
}

namespace Torritix.Client.Framework.Common.Annotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public string Version { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DescriptorAttribute : Attribute
    {
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PublisherAttribute : Attribute
    {
        public string Name { get; set; }
        public string Website { get; set; }
        public string Support { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PublishedInterfaceAttribute : Attribute
    {
        public PublishedInterfaceAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }
        public string Version { get; set; }
    }
}

namespace Torritix.Client.Framework.Common.PluginSource
{
    /// <summary>
    /// Collects the files that the plugin manager loads plugins from.
    /// </summary>
    public class PluginSourcesBuilder<T>
    {
        private readonly List<string> _paths = new();

        public PluginSourcesBuilder<T> AddAssembly(string path)
        {
            _paths.Add(path);
            return this;
        }

        public PluginSourcesBuilder<T> AddDirectory(string folder, IEnumerable<string> fileNames)
        {
            _paths.AddRange(fileNames.Select(name => System.IO.Path.Combine(folder, name)));
            return this;
        }

        public IReadOnlyList<string> Build()
        {
            return _paths.ToList();
        }
    }
}
