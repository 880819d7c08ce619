// Stand-in for BepInEx's plugin base, which can't be had here: a plugin's Config is its own config file,
// BepInEx/config/<guid>.cfg under the current folder.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
    }

    public string GUID { get; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
        Config = new ConfigFile(Path.Combine("BepInEx", "config", guid + ".cfg"));
    }

    public ConfigFile Config { get; }
}
