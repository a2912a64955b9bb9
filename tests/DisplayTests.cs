// J8-J12: what a player sees (class panel, own intro, toasts, overhead names) on the host and, through
// the display sync, on a client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Photon.Pun;
using Photon.Realtime;
using PeakNativeUi;
using RollOfTheScout;
using TMPro;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>
/// The tests read what a player sees from three places: OnGUI text in GUI.DrawnText, native overlay
/// blocks found as active TextMeshProUGUI under a named parent, and overhead labels in
/// UIPlayerNames. A client's view is tested by switching the local player and replaying the host's
/// code 197 events through OnEvent.
/// </summary>
public class DisplayTests
{
    /// <summary>Every player gets M (code 8); the native overlay starts afresh.</summary>
    static Host LoadAllM(params string[] players)
    {
        Host host = TestHost.Load(players).OnlyClass("M");
        ModConfig.M.MaxPlayers.Value = 0;
        // Dispose drops any overlay built earlier, so Ready and the blocks seen afterwards come
        // from this load.
        NativeOverlay.Dispose();
        return host;
    }

    /// <summary>The text of a native overlay block ("Toast", "ClassPanel", "ClassIntro") while shown, else null.</summary>
    static string Overlay(string block) => UnityEngine.Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
        .FirstOrDefault(t => t.transform.parent != null && t.transform.parent.gameObject.name == block)?.text;

    /// <summary>
    /// Returns the overhead text of the label whose character has the given name. First throws when
    /// no label matches.
    /// </summary>
    static string Label(string nick) => UnityEngine.Object.FindFirstObjectByType<UIPlayerNames>().playerNameText
        .First(p => p.characterInteractable.character.characterName == nick).text.text;

    /// <summary>
    /// Code 197 carries the display sync. Its content array holds Plugin.GUID at index 0, a kind
    /// byte at 1 and the payload string at 2.
    /// </summary>
    static List<PhotonStandIn.SentEvent> Sent197() => PhotonStandIn.SentEvents.Where(e => e.Code == 197).ToList();

    static byte KindOf(PhotonStandIn.SentEvent e) => (byte)((object[])e.Content)[1];

    [Fact]
    public void J8_ClassListKey_HoldPressToggle_ShowsPanelAndOwnIntro_OnGuiThenNativeOverlay()
    {
        Host host = LoadAllM("Host", "Bea", "Cai").EnterLevel();
        // A game font without Chinese glyphs: the overlay cannot be built and OnGUI draws.
        TMP_FontAsset font = FontFallbackSwapper.instance.mainBaseFont;
        var glyphs = new HashSet<char>(font.characters);
        font.characters.Clear();
        host.Frames(85);
        // Eighty-five frames without the key leave nothing drawn.
        Assert.Empty(GUI.DrawnText);

        EngineLoop.HoldKey(KeyCode.Tab);
        host.Frames(1);
        // In the default hold mode the panel shows only while Tab is down: a header, one line per
        // player, then the intro header. The intro body sits at index 5, and everything goes on
        // release.
        Assert.Equal(new[] { "[职业分配] 按 Tab 显示", "Host：M", "Bea：M", "Cai：M", "[职业介绍] M" }, GUI.DrawnText.Take(5));
        // The intro of an M is M's text.
        Assert.StartsWith("关键词：负面状态转化", GUI.DrawnText[5]);
        Assert.Contains("\n【负面转化】", GUI.DrawnText[5]);
        Assert.DoesNotContain("自然", GUI.DrawnText[5]);
        EngineLoop.ReleaseKey(KeyCode.Tab);
        host.Frames(1);
        Assert.Empty(GUI.DrawnText);

        ModConfig.General.ClassListMode.Value = "按一下显示";
        ModConfig.General.ClassListKey.Value = "f2";
        // In press mode with key f2, Tab no longer opens anything. An f2 press shows the panel for
        // a limited time: still there 45 frames later, gone 6 frames after that.
        Press(host, KeyCode.Tab);
        Assert.Empty(GUI.DrawnText);
        Press(host, KeyCode.F2);
        host.Frames(45);
        Assert.Contains("Bea：M", GUI.DrawnText);
        host.Frames(6);
        Assert.Empty(GUI.DrawnText);

        ModConfig.General.ClassListMode.Value = "切换显示";
        // In toggle mode the panel stays up after 100 frames, and its header names the configured
        // key.
        Press(host, KeyCode.F2);
        host.Frames(100);
        Assert.Contains("[职业分配] 按 f2 显示", GUI.DrawnText);

        // The game's own font has Chinese: within a second the native overlay takes over.
        font.characters.UnionWith(glyphs);
        // With the glyphs back, eleven frames let the overlay take over: OnGUI stops and both
        // blocks show with colour and bold tags. Another f2 press hides both.
        host.Frames(11);
        Assert.True(NativeOverlay.Ready);
        Assert.Empty(GUI.DrawnText);
        Assert.Equal("<color=#FFE666><b>[职业分配] 按 f2 显示</b></color>\nHost：M\nBea：M\nCai：M", Overlay("ClassPanel"));
        Assert.StartsWith("<color=#FFE666><b>[职业介绍] M</b></color>\n关键词：负面状态转化", Overlay("ClassIntro"));
        Press(host, KeyCode.F2);
        host.Frames(1);
        Assert.Null(Overlay("ClassPanel"));
        Assert.Null(Overlay("ClassIntro"));
    }

    [Fact]
    public void J8_NativeOverlay_OpenPanelShowsNewIntroAfterReclass_NewPerksOnHostAndClient()
    {
        // The local player's reclass shows the new intro at once.
        Host host = LoadAllM("Host");
        host.EnterLevel().Frames(2);
        ModConfig.Doctor.Enabled.Value = true;
        EngineLoop.HoldKey(KeyCode.Tab);
        host.Frames(1);
        Assert.Contains("[职业介绍] M", Overlay("ClassIntro"));
        // With Doctor enabled, eating Mushroom Glow reclasses the local player, and the open intro
        // shows 医生 one frame later.
        Eat(host.Characters[0], "Mushroom Glow");
        host.Frames(1);
        Assert.Contains("[职业介绍] 医生", Overlay("ClassIntro"));

        // A perk reroll on the host, then the host's new perk sources on a client.
        host = TestHost.Load("Host", "Bea");
        OnlyPerks(1, 0, 0, "coldResist");
        host.EnterLevel().Frames(25);
        EngineLoop.HoldKey(KeyCode.Tab);
        host.Frames(1);
        string before = Overlay("ClassPanel");
        // sentBefore splits the 197 events into those sent before the reroll emote and those sent
        // after it.
        int sentBefore = Sent197().Count;
        OnlyPerks(1, 0, 0, "sateHunger");
        Emote(host.Characters[0], "A_Scout_Emote_Nono");
        host.Frames(25);
        string after = Overlay("ClassPanel");
        Assert.NotEqual(before, after);
        List<PhotonStandIn.SentEvent> sent = Sent197();

        // Making player 2 local, with Bea as the local character, lets the same process act as
        // Bea's client.
        PhotonStandIn.SetLocalPlayer(2, false);
        Character.localCharacter = host.Characters[1];
        foreach (PhotonStandIn.SentEvent e in sent.Take(sentBefore)) ((IOnEventCallback)HostClassManager.Instance).OnEvent(e.ToEventData());
        host.Frames(1);
        // Replaying only the earlier events shows the old panel, and the later ones bring the new
        // one, so the client follows the events in the order they arrive.
        Assert.Equal(before, Overlay("ClassPanel"));
        foreach (PhotonStandIn.SentEvent e in sent.Skip(sentBefore)) ((IOnEventCallback)HostClassManager.Instance).OnEvent(e.ToEventData());
        host.Frames(1);
        Assert.Equal(after, Overlay("ClassPanel"));
    }

    [Fact]
    public void J9_Toasts_AtMostFiveNewest_EachGoneAfter8s()
    {
        Host host = LoadAllM("Host", "Bea", "Cai", "Dan", "Eve", "Fay").EnterLevel().Frames(2);
        // Six players load. The local Host gets no toast, leaving five for Bea to Fay.
        Assert.Equal("Bea 的职业：M\nCai 的职业：M\nDan 的职业：M\nEve 的职业：M\nFay 的职业：M", Overlay("Toast"));
        host.Frames(40);
        host.Characters.Add(GameStandIn.SpawnCharacter(PhotonStandIn.AddPlayer("Gus"), new Vector3(14f, 0f, 0f)));
        host.Frames(2);
        // Gus joins 40 frames later. With at most five toasts shown, the oldest, Bea's, drops out.
        Assert.Equal("Cai 的职业：M\nDan 的职业：M\nEve 的职业：M\nFay 的职业：M\nGus 的职业：M", Overlay("Toast"));
        host.Frames(39);
        // Thirty-nine frames on, the first five toasts are past 8 s and only Gus's remains. Forty
        // more frames and it is gone too.
        Assert.Equal("Gus 的职业：M", Overlay("Toast"));
        host.Frames(40);
        Assert.Null(Overlay("Toast"));
    }

    [Fact]
    public void J10_DisplaySync_HostSends197_ClientShowsHostPanelIntroToastsAndPrefix_OffSendsNothing()
    {
        Host host = LoadAllM("Host", "Bea", "Cai").EnterLevel().Frames(85);
        List<PhotonStandIn.SentEvent> sent = Sent197();
        // Kinds 1 to 5 all appear, and every event is sent by player 1 to Others with the GUID
        // first.
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, sent.Select(KindOf).Distinct().OrderBy(k => k));
        Assert.All(sent, e => Assert.True(e.Sender == 1 && e.Options.Receivers == ReceiverGroup.Others && (string)((object[])e.Content)[0] == Plugin.GUID));
        EngineLoop.HoldKey(KeyCode.Tab);
        host.Frames(1);
        string hostPanel = Overlay("ClassPanel"), hostIntro = Overlay("ClassIntro");
        Assert.Contains("Cai：M", hostPanel);
        // After 85 frames no toast is left on the host, while the panel and intro are open through
        // Tab.
        Assert.Null(Overlay("Toast"));

        PhotonStandIn.SetLocalPlayer(2, false);
        Character.localCharacter = host.Characters[1];
        host.Frames(1);
        // Before any replay, Bea's client shows no panel and a plain "Host" label.
        Assert.Null(Overlay("ClassPanel"));
        Assert.Equal("Host", Label("Host"));
        foreach (PhotonStandIn.SentEvent e in sent) ((IOnEventCallback)HostClassManager.Instance).OnEvent(e.ToEventData());
        host.Frames(1);
        Assert.Equal(hostPanel, Overlay("ClassPanel"));
        Assert.Equal(hostIntro, Overlay("ClassIntro"));
        // After the replay, Bea's client shows the host's panel and intro, toasts for all three
        // players, and the Host label with a six-digit hex colour prefix.
        Assert.Equal("Host 的职业：M\nBea 的职业：M\nCai 的职业：M", Overlay("Toast"));
        Assert.Matches("^<color=#[0-9A-F]{6}>【M】</color>Host$", Label("Host"));

        host = LoadAllM("Host", "Bea");
        ModConfig.General.DisplaySync.Value = false;
        host.EnterLevel().Frames(5);
        // With DisplaySync off, entering a level sends no 197 event at all.
        Assert.Empty(Sent197());
    }

    [Fact]
    public void J10_ClassDisplayNet_TextRoundTrips_MalformedGivesNothing()
    {
        TestHost.Load("Host", "Bea");
        // The texts hold ';', ':', '、', a newline, an empty string and a negative key. Each must
        // come back unchanged after broadcast and parse.
        var texts = new List<KeyValuePair<int, string>> { new(8, "【负面转化】a;1:2、b:c\n第二行"), new(-3, ""), new(30, "Keywords: x · y") };
        var snapshot = new List<KeyValuePair<int, int>> { new(3, 8), new(1, 0) };
        ClassDisplayNet.BroadcastClassIntro(texts);
        ClassDisplayNet.BroadcastClassSnapshot(snapshot);
        // Indexes 0 and 1 assume the intro and the snapshot are the only 197 events since Load, in
        // send order.
        Assert.Equal(texts, ClassDisplayNet.ParseTexts((string)((object[])Sent197()[0].Content)[2]));
        Assert.Equal(snapshot, ClassDisplayNet.ParseSnapshot((string)((object[])Sent197()[1].Content)[2]));
        // Malformed payloads give an empty list rather than partial results. "1:2;2:M" has a valid
        // first pair yet yields nothing, and null also yields an empty list.
        Assert.Empty(ClassDisplayNet.ParseTexts("8:5Lit;x"));
        Assert.Empty(ClassDisplayNet.ParseTexts("8:%%"));
        Assert.Empty(ClassDisplayNet.ParseSnapshot("1:2;2:M"));
        Assert.Empty(ClassDisplayNet.ParseSnapshot(null));
    }

    [Fact]
    public void J10_ReplaceMode_PerkSourcesReachClientPanel_UntilRunEnds()
    {
        Host host = TestHost.Load("Host", "Bea");
        host.EnterLevel().Frames(25);
        EngineLoop.HoldKey(KeyCode.Tab);
        host.Frames(1);
        string hostPanel = Overlay("ClassPanel");
        Assert.Contains("\nBea：", hostPanel);
        // The host panel lists Bea, and a kind 6 event is the one this test relies on to carry the
        // host's perk sources.
        Assert.Contains(Sent197(), e => KindOf(e) == 6);

        PhotonStandIn.SetLocalPlayer(2, false);
        Character.localCharacter = host.Characters[1];
        host.Frames(1);
        Assert.Null(Overlay("ClassPanel"));
        foreach (PhotonStandIn.SentEvent e in Sent197()) ((IOnEventCallback)HostClassManager.Instance).OnEvent(e.ToEventData());
        host.Frames(1);
        Assert.Equal(hostPanel, Overlay("ClassPanel"));

        // The run ends (airport): the client drops the host's perk sources as the host drops its perks.
        EngineLoop.LoadScene("Airport");
        // Loading the Airport scene ends the run, and two frames later the client panel is gone.
        host.Frames(2);
        Assert.Null(Overlay("ClassPanel"));
    }

    [Fact]
    public void J10_OverlayMode_NoPerksAfterNewLevel_ClientPanelBackToClasses()
    {
        Host host = LoadAllM("Host", "Bea");
        ModConfig.Perk.Enabled.Value = true;
        ModConfig.Perk.Mode.Value = "叠加";
        host.EnterLevel().Frames(85);
        // OnlyPerks(0, 0, 0, null) before segment 1 leaves the second level without perks, so the
        // host panel goes back to classes.
        OnlyPerks(0, 0, 0, null);
        UnityEngine.Object.FindFirstObjectByType<MapHandler>().GoToSegment(1);
        host.Frames(25);
        EngineLoop.HoldKey(KeyCode.Tab);
        host.Frames(1);
        string hostPanel = Overlay("ClassPanel");
        Assert.Contains("Bea：M", hostPanel);

        // The client gets the perk sources of the first level, then the empty list of the second.
        PhotonStandIn.SetLocalPlayer(2, false);
        Character.localCharacter = host.Characters[1];
        // Every event is replayed in order, so the empty perk list of the second level comes last
        // and wins, and the client panel matches the host's.
        foreach (PhotonStandIn.SentEvent e in Sent197()) ((IOnEventCallback)HostClassManager.Instance).OnEvent(e.ToEventData());
        host.Frames(1);
        Assert.Equal(hostPanel, Overlay("ClassPanel"));
    }

    [Fact]
    public void J11_OverheadName_ClassPrefixInPlayersColour()
    {
        Host host = LoadAllM("Host", "Bea", "Cai").EnterLevel();
        // Bea gets skin 1 and Cai keeps skin 0. Each prefix takes the hex of that skin's colour
        // through ColorUtility.ToHtmlStringRGB.
        CharacterCustomization.GetCustomizationData(PhotonNetwork.CurrentRoom.GetPlayer(2)).currentSkin = 1;
        host.Frames(3);
        CustomizationOption[] skins = Zorro.Core.Singleton<Customization>.Instance.skins;
        Assert.Equal("<color=#" + ColorUtility.ToHtmlStringRGB(skins[1].color) + ">【M】</color>Bea", Label("Bea"));
        Assert.Equal("<color=#" + ColorUtility.ToHtmlStringRGB(skins[0].color) + ">【M】</color>Cai", Label("Cai"));
        ModConfig.General.NamePrefix.Value = false;
        host.Frames(1);
        Assert.Equal("Bea", Label("Bea"));
        // The skin is set back to 0 so the changed customization data does not carry into later
        // tests.
        CharacterCustomization.GetCustomizationData(PhotonNetwork.CurrentRoom.GetPlayer(2)).currentSkin = 0;
    }

    /// <summary>Another mod, loaded only when called, that draws overhead names in its own type:
    /// class FancyPlayerNames { public PlayerName[] labels; public void UpdateOverheadName(int i)
    /// { labels[i].text.text = labels[i].characterInteractable.character.characterName; } }</summary>
    static Type LoadNameMod()
    {
        // A type built with PersistedAssemblyBuilder cannot be run as built. It is saved to memory
        // and loaded with Assembly.Load so it appears as an ordinary loaded assembly.
        var asm = new PersistedAssemblyBuilder(new AssemblyName("FancyNames"), typeof(object).Assembly);
        TypeBuilder type = asm.DefineDynamicModule("FancyNames").DefineType("FancyPlayerNames", TypeAttributes.Public);
        FieldBuilder labels = type.DefineField("labels", typeof(PlayerName[]), FieldAttributes.Public);
        type.DefineDefaultConstructor(MethodAttributes.Public);
        ILGenerator il = type.DefineMethod("UpdateOverheadName", MethodAttributes.Public, typeof(void), new[] { typeof(int) }).GetILGenerator();
        il.DeclareLocal(typeof(PlayerName));
        // The IL stores labels[i] in local 0, then sets that label's text.text to its character's
        // characterName.
        il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Ldfld, labels); il.Emit(OpCodes.Ldarg_1); il.Emit(OpCodes.Ldelem_Ref); il.Emit(OpCodes.Stloc_0);
        il.Emit(OpCodes.Ldloc_0); il.Emit(OpCodes.Ldfld, typeof(PlayerName).GetField("text"));
        il.Emit(OpCodes.Ldloc_0); il.Emit(OpCodes.Ldfld, typeof(PlayerName).GetField("characterInteractable"));
        il.Emit(OpCodes.Ldfld, typeof(CharacterInteractible).GetField("character")); il.Emit(OpCodes.Ldfld, typeof(Character).GetField("characterName"));
        il.Emit(OpCodes.Callvirt, typeof(TMP_Text).GetProperty("text").SetMethod); il.Emit(OpCodes.Ret);
        type.CreateType();
        var bytes = new MemoryStream();
        asm.Save(bytes);
        return Assembly.Load(bytes.ToArray()).GetType("FancyPlayerNames");
    }

    [Fact]
    public void J12_ThirdPartyOverheadNames_NoModChangesNothing_ModNameMethodGetsPrefix()
    {
        Host host = LoadAllM("Host", "Bea");
        // Comparing the count of patched methods before and after entering a level shows that,
        // with no name mod loaded, nothing extra is hooked and nothing is logged.
        int patched = Plugin.HarmonyInstance.GetPatchedMethods().Count();
        host.EnterLevel().Frames(3);
        Assert.Equal(patched, Plugin.HarmonyInstance.GetPatchedMethods().Count());
        Assert.False(host.Logged("第三方头顶名"));

        // The mod type is loaded before the second LoadAllM, and the log line then confirms the
        // plugin hooked UpdateOverheadName.
        Type mod = LoadNameMod();
        host = LoadAllM("Host", "Bea").EnterLevel().Frames(3);
        Assert.True(host.Logged("第三方头顶名兼容：已挂接 FancyPlayerNames.UpdateOverheadName"));
        PlayerName label = new GameObject("FancyName").AddComponent<PlayerName>();
        label.text = label.gameObject.AddComponent<TextMeshProUGUI>();
        label.characterInteractable = host.Characters[1].GetComponent<CharacterInteractible>();
        object names = Activator.CreateInstance(mod);
        mod.GetField("labels").SetValue(names, new[] { label });
        mod.GetMethod("UpdateOverheadName").Invoke(names, new object[] { 0 });
        // Calling the mod's method directly yields "【M】Bea", a prefix with no colour tag.
        Assert.Equal("【M】Bea", label.text.text);
    }
}
