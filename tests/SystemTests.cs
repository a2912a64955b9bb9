// The system jobs (J2-J7, J14) through the plug-in as the host starts it, then the rules they rest on.
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Pun;
using RollOfTheScout;
using UnityEngine;
using Xunit;
using static TestHost;
using Zorro.Core;

public class SystemTests
{
    /// <summary>
    /// Finds each bracketed header's first position and passes only when all are present and each
    /// starts after the one before; headers in between are ignored, so checking A and C against a
    /// file ordered A, B, C passes.
    /// </summary>
    static bool InOrder(string cfg, params string[] sections)
    {
        int[] at = sections.Select(s => cfg.IndexOf("[" + s + "]")).ToArray();
        return at.All(i => i >= 0) && at.Zip(at.Skip(1), (a, b) => a < b).All(x => x);
    }

    /// <summary>
    /// Reads the class code held for an actor number; the tests treat actors 1, 2, 3 as the
    /// characters in load order, and 0 as no class.
    /// </summary>
    static int Code(int actor) => HostClassManager.Instance.GetLocalClassCodeByActor(actor);

    /// <summary>
    /// Counts matching log lines, so a message logged twice counts twice; null lines are skipped.
    /// </summary>
    static int Count(Host host, string part) => host.Lines.Count(l => l != null && l.Contains(part));

    /// <summary>Shows the class panel (Tab held) for a frame and returns what is drawn.</summary>
    static string Screen(Host host)
    {
        EngineLoop.HoldKey(KeyCode.Tab);
        host.Frames(2);
        string text = string.Join("\n", GUI.DrawnText);
        // Released before returning so later frames of the test don't keep the panel open.
        EngineLoop.ReleaseKey(KeyCode.Tab);
        return text;
    }

    [Fact]
    public void J2_ConfigUpkeep_TickPutsSectionsBackInBindOrder_WithoutGrowingTheFile()
    {
        Host host = TestHost.Load();
        // Three newlines in a row would mean a doubled blank line between sections.
        Assert.DoesNotContain("\n\n\n", host.CfgText()); // the file written at start
        ModConfig.Doctor.MaxPlayers.Value = 3; // ConfigFile.Save writes its sections in name order
        // The save triggered by the value change leaves bind order broken until the upkeep tick
        // runs.
        Assert.False(InOrder(host.CfgText(), "通用", "先驱", "医生", "词条"));
        host.Frames(1, 1000f);
        string cfg = host.CfgText();
        Assert.True(InOrder(cfg, "通用", "先驱", "领袖", "后勤", "医生", "词条"));
        // [^\[]* can't cross into the next header, so the value 3 must sit inside the doctor
        // section.
        Assert.Matches(@"\[医生\][^\[]*最大人数 = 3", cfg);

        // A file already in order is written back byte for byte; edits don't grow it.
        File.WriteAllText(host.Plugin.Config.ConfigFilePath, cfg);
        host.Frames(1, 1000f);
        Assert.Equal(cfg, host.CfgText());
        // Setting 1, 2 then 3 ends on the value already in the file, so after repeated saves and
        // ticks the text must match exactly, proving nothing is appended.
        for (int i = 1; i <= 3; i++)
        {
            ModConfig.Doctor.MaxPlayers.Value = i;
            host.Frames(1, 1000f);
        }
        Assert.Equal(cfg, host.CfgText());
    }

    [Fact]
    public void J3_ConfigLanguage_EnglishOrChineseFile_EnglishKeyReadBack_IntroFollows()
    {
        // A fresh directory reused for the reload below, so the second load reads back the edited
        // English file.
        string dir = TestHost.NewConfigDir();
        Host host = TestHost.LoadIn("en-US", dir);
        string en = host.CfgText();
        Assert.True(InOrder(en, "General", "Explorer", "Doctor", "Perk"));
        Assert.Contains("ReclassEmoteName = No No", en);
        Assert.Contains("ClassListMode = HoldToShow", en);
        // Keeps headers, '## ' lines and key names (text before ' = ') and requires no CJK
        // ideographs in them; values are not checked.
        Assert.DoesNotMatch(@"\p{IsCJKUnifiedIdeographs}", string.Join("\n", en.Split('\n').Where(l => l.StartsWith("[") || l.StartsWith("## ") || l.Contains(" = ")).Select(l => l.Split(" = ")[0])));

        // Editing the English key and reloading must give 7, so English keys are read back, not
        // only written.
        File.WriteAllText(host.Plugin.Config.ConfigFilePath, en.Replace("ReclassCount = 1000", "ReclassCount = 7"));
        host = TestHost.LoadIn("en-US", dir).OnlyClass("Doctor");
        Assert.Equal(7, ModConfig.General.ReclassCount.Value);
        host.EnterLevel().Frames(2);
        Assert.Contains("[Class Intro]", Screen(host));

        // Load with no language gives the Chinese file, as the headers checked below show.
        host = TestHost.Load();
        string zh = host.CfgText();
        Assert.True(InOrder(zh, "通用", "先驱", "医生", "词条"));
        Assert.Contains("转职-表情 = 不行不行", zh);
        Assert.Contains("职业显示-模式 = 按住显示", zh);
        Assert.DoesNotContain("[General]", zh);
        host.OnlyClass("Doctor").EnterLevel().Frames(2);
        Assert.Contains("[职业介绍]", Screen(host));
    }

    [Fact]
    public void J4_RunLifecycle_BeginOnGameplayFrame_NewLevelOnSegment_EndInAirportOrOutsideRoom()
    {
        Host host = TestHost.Load().OnlyClass("Doctor");
        // Frames outside a level log no run start; it begins only once a gameplay frame runs.
        host.Frames(5);
        Assert.False(host.Logged("检测到新的一局开始"));
        host.EnterLevel().Frames(1);
        // The default load has three characters, which the start message reports.
        Assert.True(host.Logged("检测到新的一局开始，共 3 名角色。"));
        Assert.Equal(1, Count(host, "进入新关卡"));
        Assert.Equal((int)ClassType.Doctor, Code(1));

        Singleton<MapHandler>.Instance.GoToSegment(1); // within 8 s of the last new level: ignored
        host.Frames(90);
        Assert.Equal(1, Count(host, "进入新关卡"));
        // After the 90 frames the window has passed, so the campfire counts as the second new
        // level.
        Object.FindFirstObjectByType<Campfire>().Light();
        host.Frames(1);
        Assert.Equal(2, Count(host, "进入新关卡"));

        // The airport scene ends the run and clears assignments, so actor 1 reads 0.
        EngineLoop.LoadScene("Airport");
        host.Frames(2);
        Assert.Equal(1, Count(host, "一局结束，职业分配已清空"));
        Assert.Equal(0, Code(1));
        EngineLoop.LoadScene("Level_1");
        host.Frames(1);
        Assert.Equal(2, Count(host, "检测到新的一局开始"));
        // Leaving the room ends the run too, giving the second end message.
        PhotonStandIn.LeaveRoom();
        host.Frames(2);
        Assert.Equal(2, Count(host, "一局结束，职业分配已清空"));
    }

    [Fact]
    public void J5_ClassAssignment_InOrderWithCfgCaps_ToastStartKit_DeadJoinerWaitsAsSoul()
    {
        string dir = TestHost.NewConfigDir();
        Host host = TestHost.LoadIn("zh-CN", dir);
        // The lazy match stops at the first max line inside the doctor section, so only that cap
        // changes from 1 to 2.
        File.WriteAllText(host.Plugin.Config.ConfigFilePath, Regex.Replace(host.CfgText(), @"(\[医生\][^\[]*?最大人数 = )1", "${1}2"));
        host = TestHost.LoadIn("zh-CN", dir, "Host", "Bea", "Cai").OnlyClass("Leader");
        Assert.Equal(2, ModConfig.Doctor.MaxPlayers.Value);
        ModConfig.Doctor.Enabled.Value = true;
        // With random assignment off classes go out in order: the first player gets Leader, the
        // next two Doctor up to its cap of 2.
        ModConfig.General.RandomAssign.Value = false;
        host.EnterLevel();
        Character lead = host.Characters[0], bea = host.Characters[1], cai = host.Characters[2];
        // Dead when assignment runs: the third player still gets a class code but no start kit
        // until revived.
        cai.data.dead = true;
        host.Frames(2);

        Assert.Equal(new[] { (int)ClassType.Leader, (int)ClassType.Doctor, (int)ClassType.Doctor }, new[] { Code(1), Code(2), Code(3) });
        Assert.Contains("Host 的职业：领袖", GUI.DrawnText);
        // Leader start statuses: 0.2 curse, 20 petrify and 0.3 extra stamina, compared to three
        // decimals.
        Assert.Equal(0.2f, HostApi.GetStatus(lead, CharacterAfflictions.STATUSTYPE.Curse), 3);
        Assert.Equal(20, lead.data.petrifyAmount);
        Assert.Equal(0.3f, lead.data.extraStamina, 3);
        Assert.False(bea.player.backpackSlot.IsEmpty());
        Assert.True(cai.player.backpackSlot.IsEmpty());

        // Reviving the dead player; after 25 frames the late-join message is logged and the kit is
        // given.
        cai.photonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, Vector3.zero, true, 0);
        host.Frames(25);
        Assert.True(host.Logged("中途加入：Cai 已复活到位"));
        Assert.False(cai.player.backpackSlot.IsEmpty());
    }

    [Fact]
    public void J6_ReclassByItem_MushroomGlowRedraws_WithinDedupWindowAndBudget()
    {
        Host host = TestHost.Load("Host").OnlyClass("Doctor");
        ModConfig.Leader.Enabled.Value = true;
        ModConfig.General.ReclassCount.Value = 2;
        host.EnterLevel().Frames(2);
        Character me = host.Characters[0];
        int first = Code(1);
        Assert.Contains(first, new[] { (int)ClassType.Doctor, (int)ClassType.Leader });

        Eat(me, "Mushroom Glow");
        Eat(me, "Mushroom Glow"); // within the 0.5 s dedup window
        host.Frames(1);
        // Two eats inside the window make one reclass: one log line and a budget of 1/2.
        Assert.NotEqual(first, Code(1));
        Assert.Equal(1, Count(host, "食用转职物品"));
        Assert.True(host.Logged("（本局已转职 1/2 次）"));
        Assert.Contains(GUI.DrawnText, t => t.StartsWith("Host 转职："));

        host.Frames(6);
        // Past the dedup window, this eat is the second reclass and lands back on the first class,
        // as only two classes are enabled.
        Eat(me, "Mushroom Glow");
        host.Frames(6);
        Assert.Equal(first, Code(1));
        // The budget of 2 is spent, so this eat leaves the class unchanged and logs exhaustion.
        Eat(me, "Mushroom Glow");
        host.Frames(1);
        Assert.Equal(first, Code(1));
        Assert.True(host.Logged("本局转职次数已用尽（2/2）"));
    }

    [Fact]
    public void J7_ReclassByEmote_AliasesRedraw_ForcedEmoteRefusedWithOneWarning_PerkModeRerolls()
    {
        Host host = TestHost.Load("Host").OnlyClass("Doctor");
        ModConfig.Leader.Enabled.Value = true;
        host.EnterLevel().Frames(2);
        Character me = host.Characters[0];
        int first = Code(1);
        // A wave is not the reclass emote and changes nothing.
        Emote(me, "A_Scout_Emote_Wave");
        host.Frames(6);
        Assert.Equal(first, Code(1));
        Emote(me, "A_Scout_Emote_Nono"); // configured 不行不行
        host.Frames(6);
        Assert.NotEqual(first, Code(1));
        // The English name matches the same animation, so this redraw switches back to the first
        // class.
        ModConfig.General.ReclassEmoteName.Value = "No No";
        Emote(me, "A_Scout_Emote_Nono");
        host.Frames(6);
        Assert.Equal(first, Code(1));
        Assert.True(host.Logged("通过「No No」表情转职"));

        // Naming an emote that a class effect forces makes both plays refused, and the conflict
        // warning is logged only once.
        ModConfig.General.ReclassEmoteName.Value = "A_Scout_Emote_Dance";
        Emote(me, "A_Scout_Emote_Dance");
        host.Frames(6);
        Emote(me, "A_Scout_Emote_Dance");
        host.Frames(6);
        Assert.Equal(first, Code(1));
        Assert.Equal(1, Count(host, "与职业效果强制播放的表情冲突"));

        // Without OnlyClass the reclass emote rerolls perks instead, as the log checked below
        // shows.
        host = TestHost.Load("Host");
        // Only positive perks: no creepy one eats the emote, no negative one knocks Host out first.
        ModConfig.Perk.CreepyEnabled.Value = false;
        ModConfig.Perk.NegativeMin.Value = ModConfig.Perk.NegativeMax.Value = 0;
        host.EnterLevel().Frames(2);
        Emote(host.Characters[0], "A_Scout_Emote_Nono");
        Assert.True(host.Logged("词条重抽：Host"));
    }

    [Fact]
    public void Rules_Reclass_RightAfterStart_NewClassGetsOnlyItsOwnStartStatuses()
    {
        Host host = TestHost.Load("Host").OnlyClass("Leader");
        host.EnterLevel().Frames(2);
        Character me = host.Characters[0];
        // Leader's starting petrify of 20 is in place before the switch.
        Assert.Equal(20, me.data.petrifyAmount);
        ModConfig.Assassin.Enabled.Value = true;
        Eat(me, "Mushroom Glow");
        // With only Leader and Assassin enabled, the redraw must land on Assassin.
        Assert.Equal((int)ClassType.Assassin, Code(1));
        // The 40 frames give any pending Leader start statuses time to arrive; curse and petrify
        // must stay at 0.
        host.Frames(40);
        Assert.Equal(0f, HostApi.GetStatus(me, CharacterAfflictions.STATUSTYPE.Curse));
        Assert.Equal(0, me.data.petrifyAmount);
    }

    [Fact]
    public void J14_NightHeat_FromAscentFive_LivingPlayersGetHotAtColdNight()
    {
        // No class is active, so only the night heat job can change Hot.
        Host host = TestHost.Load().OnlyClass("none").EnterLevel();
        Character dead = host.Characters[2];
        dead.data.dead = true;
        // Ascent is static and is reset in finally even when an assert fails, so later tests start
        // at ascent 0.
        try
        {
            host.Frames(1);
            // Hour 22 is night, yet at ascent 0 sixty frames add no heat.
            DayNightManager.instance.timeOfDay = 22f;
            host.Frames(60);
            Assert.Equal(0f, HostApi.GetStatus(host.Characters[0], CharacterAfflictions.STATUSTYPE.Hot));
            Ascents.currentAscent = 5;
            // One tick at ascent 5 gives the +2.5 from the log, read back as 0.025; the dead third
            // player gets none.
            host.Frames(51);
            Assert.Equal(0.025f, HostApi.GetStatus(host.Characters[0], CharacterAfflictions.STATUSTYPE.Hot), 4);
            Assert.Equal(0f, HostApi.GetStatus(dead, CharacterAfflictions.STATUSTYPE.Hot));
            Assert.True(host.Logged("夜晚抵消寒冷：夜晚（天阶 5）开始，每 5 秒为 2 名存活玩家 +2.5 炎热。"));
            // Hour 9 is day, so sixty more frames leave heat at 0.025.
            DayNightManager.instance.timeOfDay = 9f;
            host.Frames(60);
            Assert.Equal(0.025f, HostApi.GetStatus(host.Characters[0], CharacterAfflictions.STATUSTYPE.Hot), 4);
        }
        finally { Ascents.currentAscent = 0; }
    }

    [Fact]
    public void Rules_ClassLedger_MinFirst_WeightsDecide_MaxCaps_FullRosterGetsNone()
    {
        Host host = TestHost.Load("Host", "Bea", "Cai", "Dan").OnlyClass("Leader");
        ModConfig.Doctor.Enabled.Value = true;
        ModConfig.Leader.MinPlayers.Value = 1;
        // Weight 0 means Leader, once its minimum is filled, is drawn only after the weighted
        // Doctor reaches its cap.
        ModConfig.Leader.Weight.Value = 0;
        ModConfig.Leader.MaxPlayers.Value = 2;
        host.EnterLevel().Frames(2);
        // Leader first to fill its minimum, then Doctor by weight until its cap, then the zero-weight Leader.
        Assert.Equal(new[] { (int)ClassType.Leader, (int)ClassType.Doctor, (int)ClassType.Leader, 0 }, new[] { Code(1), Code(2), Code(3), Code(4) });
        // Caps of 2 for Leader and 1 for Doctor fill three places, leaving the fourth player
        // without a class.
        Assert.True(host.Logged("所有职业名额已满，Dan(#4) 本次不分配职业"));
    }

    [Fact]
    public void Rules_Reclass_NoFreeClassCostsNothing_NoClassRefused_BudgetResetsEachRun()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Doctor");
        ModConfig.General.ReclassCount.Value = 1;
        host.EnterLevel().Frames(2);
        Character me = host.Characters[0];
        // With only Doctor enabled, the first player has nothing to switch to and the second has
        // no class; neither attempt uses the budget.
        Eat(me, "Mushroom Glow");
        Eat(host.Characters[1], "Mushroom Glow");
        Assert.True(host.Logged("转职：Host 附近没有可转的其他职业"));
        Assert.True(host.Logged("转职：Bea 当前无职业，无法转职"));
        Assert.Equal((int)ClassType.Doctor, Code(1));

        // Enabling Leader after the dedup window lets this eat succeed, using the single allowed
        // reclass.
        host.Frames(6);
        ModConfig.Leader.Enabled.Value = true;
        Eat(me, "Mushroom Glow");
        Assert.Equal((int)ClassType.Leader, Code(1));
        Assert.True(host.Logged("（本局已转职 1/1 次）"));

        ModConfig.General.RandomAssign.Value = false; // next run: both Leader, Doctor free
        ModConfig.Leader.MaxPlayers.Value = 2;
        // Airport then a level starts a new run, so the budget resets and the eat logs 1/1 again
        // instead of exhaustion.
        EngineLoop.LoadScene("Airport");
        host.Frames(1);
        EngineLoop.LoadScene("Level_1");
        host.Frames(2);
        Eat(me, "Mushroom Glow");
        Assert.Equal(2, Count(host, "（本局已转职 1/1 次）"));
    }
}
