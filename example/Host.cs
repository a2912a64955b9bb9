// The host's part (stand-in for what BepInEx and the game do around a plug-in): BepInEx creates the
// plug-in on a GameObject; the game opens a room as master, loads the airport, then a gameplay scene
// with the players' characters, and runs frames.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using Photon.Pun;
using RollOfTheScout;
using UnityEngine;

public sealed class Host : ILogListener
{
    public readonly List<string> Lines = new List<string>();
    public readonly List<Character> Characters = new List<Character>();
    public Plugin Plugin;

    public void LogEvent(object sender, LogEventArgs e) => Lines.Add(e.Data?.ToString());

    /// <summary>Loads the plug-in with its .cfg in configDir, then opens a room as master with these players in the airport.</summary>
    public static Host Load(string configDir, params string[] players)
    {
        Plugin.HarmonyInstance?.UnpatchAll(Plugin.HarmonyInstance.Id);
        EngineLoop.Reset();
        PhotonStandIn.Reset();
        // A fresh process: no overlay yet, no subscribers from an earlier load.
        PeakNativeUi.NativeOverlay.Dispose();
        GlobalEvents.OnItemConsumed = null;
        GlobalEvents.OnSoulFreed = null;
        Logger.Listeners.Clear();
        var host = new Host();
        Logger.Listeners.Add(host);
        Paths.ConfigPath = configDir;
        host.Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        PhotonStandIn.OpenRoom(players.Length > 0 ? players : new[] { "Host", "Bea", "Cai" });
        EngineLoop.LoadScene("Airport");
        host.Frames(3);
        return host;
    }

    /// <summary>Leaves the airport for a gameplay scene and spawns every player's character there.</summary>
    public Host EnterLevel(string scene = "Level_0")
    {
        EngineLoop.LoadScene(scene);
        GameStandIn.SetUpLevel();
        foreach (var player in PhotonNetwork.CurrentRoom.Players.Values)
            Characters.Add(GameStandIn.SpawnCharacter(player, new Vector3(player.ActorNumber * 2f, 0f, 0f)));
        return this;
    }

    public Host Frames(int count, float deltaTime = 0.1f)
    {
        for (int i = 0; i < count; i++) EngineLoop.Step(deltaTime);
        return this;
    }
}
