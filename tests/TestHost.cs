// Shared by the tests: each test loads the plug-in afresh through example/Host, one at a time
// (the plug-in, Unity, Photon and Harmony stand-ins are process-wide).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using RollOfTheScout;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestHost
{
    public static string NewConfigDir() =>
        Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rots-tests", Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>Loads the plug-in (its .cfg in a fresh folder) with these players, in the airport, on a Chinese system.</summary>
    public static Host Load(params string[] players) => LoadIn("zh-CN", NewConfigDir(), players);

    /// <summary>Loads the plug-in on a system of that culture, its .cfg in configDir.</summary>
    public static Host LoadIn(string culture, string configDir, params string[] players)
    {
        CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture = new CultureInfo(culture);
        return Host.Load(configDir, players);
    }

    /// <summary>Classes instead of perks, and only the config class of that name (e.g. "Doctor") enabled.</summary>
    public static Host OnlyClass(this Host host, string configName)
    {
        ModConfig.Perk.Enabled.Value = false;
        foreach (PropertyInfo p in typeof(ModConfig).GetProperties(BindingFlags.Public | BindingFlags.Static))
            if (p.GetValue(null)?.GetType().GetProperty("Enabled")?.GetValue(p.GetValue(null)) is BepInEx.Configuration.ConfigEntry<bool> on && p.Name != "Perk" && p.Name != "General")
                on.Value = p.Name == configName;
        return host;
    }

    /// <summary>Only these perks' 「-启用」 switches on (null: their defaults), and the per-level counts.</summary>
    public static void OnlyPerks(int positive, int negative, int creepy, params string[] ids)
    {
        var switches = (IDictionary)typeof(ModConfig.PerkConfig).GetField("_entryEnabled", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ModConfig.Perk);
        foreach (DictionaryEntry e in switches)
        {
            var on = (BepInEx.Configuration.ConfigEntry<bool>)e.Value;
            on.Value = ids == null ? (bool)on.DefaultValue : ids.Contains((string)e.Key);
        }
        ModConfig.Perk.PositiveMin.Value = ModConfig.Perk.PositiveMax.Value = positive;
        ModConfig.Perk.NegativeMin.Value = ModConfig.Perk.NegativeMax.Value = negative;
        ModConfig.Perk.CreepyCount.Value = creepy;
    }

    public static float Status(Character c, CharacterAfflictions.STATUSTYPE type) => c.refs.afflictions.GetCurrentStatus(type);

    public static Item Spawn(string name, Character at) =>
        Photon.Pun.PhotonNetwork.Instantiate(name, at.Center, UnityEngine.Quaternion.identity).GetComponent<Item>();

    /// <summary>The character eats a fresh item of that name (the game's consume method).</summary>
    public static void Eat(Character c, string item) => Spawn(item, c).Consume(c.photonView.ViewID);

    /// <summary>The character plays that emote (the game's emote RPC).</summary>
    public static void Emote(Character c, string emote) =>
        c.photonView.RPC("RPCA_PlayRemove", Photon.Pun.RpcTarget.All, emote, true);

    /// <summary>The player presses the key for one frame.</summary>
    public static void Press(Host host, UnityEngine.KeyCode key)
    {
        UnityEngine.EngineLoop.HoldKey(key);
        host.Frames(1);
        UnityEngine.EngineLoop.ReleaseKey(key);
    }

    public static string CfgText(this Host host) => File.ReadAllText(host.Plugin.Config.ConfigFilePath);

    public static bool Logged(this Host host, string part) => host.Lines.Any(l => l != null && l.Contains(part));
}
