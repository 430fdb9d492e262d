// Stand-in for BepInEx: the plug-in attribute, the plug-in base class with its Logger and Config, and
// the loader that creates each plug-in class on a GameObject of its own, as BepInEx does at the start.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public string GUID { get; }
    public string Name { get; }

    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
    }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected ManualLogSource Logger { get; }
    public ConfigFile Config { get; }

    protected BaseUnityPlugin()
    {
        var info = GetType().GetCustomAttribute<BepInPlugin>();
        Logger = new ManualLogSource(info.Name);
        Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
    }
}

public static class Chainloader
{
    public static void Load(Assembly assembly)
    {
        foreach (Type type in assembly.GetTypes())
            if (type.GetCustomAttribute<BepInPlugin>() != null) new GameObject(type.Name).AddComponent(type);
    }
}
