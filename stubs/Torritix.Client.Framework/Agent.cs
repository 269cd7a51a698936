// Stand-in for the agent: a plain working host that loads and starts plugins and raises named events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.Services;

namespace Torritix.Client.Framework
{
    public class Agent : IAgent, IPluginManagerExposer
    {
        private readonly Dictionary<string, List<EventHandler<EventManagerArgs>>> _handlers = new(StringComparer.Ordinal);

        public Agent()
        {
            PluginManager = new PluginManager(this);
        }

        public IPluginManager PluginManager { get; }

        public void RegisterForEvent(string eventName, EventHandler<EventManagerArgs> handler)
        {
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(eventName, out var list))
                {
                    _handlers[eventName] = list = new List<EventHandler<EventManagerArgs>>();
                }
                list.Add(handler);
            }
        }

        /// <summary>
        /// Calls the handlers registered for the event, as the agent does when a schedule fires.
        /// </summary>
        public void RaiseEvent(string eventName)
        {
            EventHandler<EventManagerArgs>[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.TryGetValue(eventName, out var list) ? list.ToArray() : Array.Empty<EventHandler<EventManagerArgs>>();
            }
            foreach (var handler in handlers)
            {
                handler(this, new EventManagerArgs(eventName));
            }
        }
    }

    public class PluginManager : IPluginManager
    {
        private readonly IAgent _agent;
        private readonly List<IAgentPlugin> _plugins = new();
        private readonly List<IReadOnlyList<string>> _loadedSources = new();

        public PluginManager(IAgent agent)
        {
            _agent = agent;
        }

        public event EventHandler<PluginsStartedEventArgs> PluginsStarted;

        public int Count
        {
            get { lock (_plugins) return _plugins.Count; }
        }

        /// <summary>
        /// The paths that each LoadPluginsFromSources call was given, in call order.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<string>> LoadedSources
        {
            get { lock (_loadedSources) return _loadedSources.ToList(); }
        }

        public IList<T> LoadPluginsFromSources<T>(IEnumerable<string> sources) where T : class, IAgentPlugin
        {
            var paths = sources.ToList();
            lock (_loadedSources) _loadedSources.Add(paths);
            var created = new List<T>();
            foreach (var path in paths.Where(File.Exists))
            {
                foreach (var type in Assembly.LoadFrom(path).GetExportedTypes())
                {
                    if (!type.IsClass || type.IsAbstract || !typeof(T).IsAssignableFrom(type)
                        || GetPlugin(type) != null || created.Any(plugin => plugin.GetType() == type))
                    {
                        continue;
                    }
                    var withAgent = type.GetConstructor(new[] { typeof(IAgent) });
                    created.Add((T)(withAgent != null ? withAgent.Invoke(new object[] { _agent }) : Activator.CreateInstance(type)));
                }
            }
            return created;
        }

        public void StartPlugins(IEnumerable<IAgentPlugin> plugins)
        {
            var started = plugins.ToList();
            lock (_plugins) _plugins.AddRange(started);
            foreach (var plugin in started)
            {
                plugin.OnStartPlugin();
            }
            if (started.Count > 0)
            {
                PluginsStarted?.Invoke(this, new PluginsStartedEventArgs(started));
            }
        }

        /// <summary>
        /// The loaded plugin of that type, else null.
        /// </summary>
        public IAgentPlugin GetPlugin(Type type)
        {
            lock (_plugins) return _plugins.FirstOrDefault(type.IsInstanceOfType);
        }

        public void StopPlugins()
        {
            IAgentPlugin[] plugins;
            lock (_plugins) plugins = _plugins.ToArray();
            foreach (var plugin in plugins)
            {
                plugin.OnStopPlugin();
            }
        }
    }
}
