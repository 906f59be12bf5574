using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Finds the add-ons (ISrPlugin) in the game and in the assemblies of the mods folder, initializes
/// each once and updates them every frame.
/// </summary>
public class PluginManager : MonoBehaviour
{
    /// <summary>
    /// An add-on and the path of the assembly it came from.
    /// </summary>
    public class LoadedPlugin
    {
        public ISrPlugin Plugin;
        public string FullPath;

        public LoadedPlugin(ISrPlugin plugin, string fullPath)
        {
            Plugin = plugin;
            FullPath = fullPath;
        }
    }

    public const string ModsFolderName = "Mods";

    protected readonly List<LoadedPlugin> m_LoadedPlugins = new List<LoadedPlugin>();

    public List<LoadedPlugin> LoadedPlugins
    {
        get { return m_LoadedPlugins; }
    }

    public static string ModsFolder
    {
        get { return Path.Combine(Application.dataPath, ModsFolderName); }
    }

    void Awake()
    {
        LoadPlugins(typeof(ISrPlugin).Assembly);
        if (Directory.Exists(ModsFolder))
        {
            foreach (string path in Directory.GetFiles(ModsFolder, "*.dll"))
            {
                try
                {
                    LoadPlugins(Assembly.LoadFrom(path));
                }
                catch (Exception e)
                {
                    Debug.LogError("PluginManager: failed to load " + path + ": " + e);
                }
            }
        }
    }

    /// <summary>
    /// Makes and initializes one of each concrete ISrPlugin type of the assembly.
    /// </summary>
    private void LoadPlugins(Assembly assembly)
    {
        IEnumerable<Type> pluginTypes = assembly.GetTypes()
            .Where(t => typeof(ISrPlugin).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null);
        foreach (Type pluginType in pluginTypes)
        {
            try
            {
                ISrPlugin plugin = (ISrPlugin)Activator.CreateInstance(pluginType);
                plugin.Initialize();
                m_LoadedPlugins.Add(new LoadedPlugin(plugin, assembly.Location));
                Debug.Log("PluginManager: loaded " + plugin.GetName());
            }
            catch (Exception e)
            {
                Debug.LogError("PluginManager: failed to start " + pluginType + ": " + e);
            }
        }
    }

    void Update()
    {
        foreach (LoadedPlugin loadedPlugin in m_LoadedPlugins)
        {
            loadedPlugin.Plugin.Update();
        }
    }
}
