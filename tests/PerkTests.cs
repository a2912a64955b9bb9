// J13 perks (词条) through the plug-in: draws per level in both modes, perk effects and their hooks.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using RollOfTheScout;
using UnityEngine;
using Xunit;
using static TestHost;
using ST = CharacterAfflictions.STATUSTYPE;

public class PerkTests
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    static object Call(string method, params object[] args) =>
        typeof(HostClassManager).GetMethod(method, Any).Invoke(HostClassManager.Instance, args);

    /// <summary>The perk objects a character holds, as the manager keeps them.</summary>
    static List<object> PerksOf(Character c) => (Call("PerksOf", c) as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

    static List<string> Ids(Character c) => PerksOf(c).Select(p => (string)p.GetType().GetProperty("Id").GetValue(p)).ToList();

    static int Creepy(Character c) => PerksOf(c).Count(p => (bool)Call("IsCreepyPerk", p));

    static int Negative(Character c) => PerksOf(c).Count(p => (bool)Call("IsNegativePerk", p));

    static void PressKey(Host host, KeyCode key)
    {
        Press(host, key);
        host.Frames(1);
    }

    [Fact]
    public void J13_Replace_LivingPlayersDrawEachLevel_CountsAndSwitches_CreepyOffLeavesOutEveryCreepyPerk()
    {
        Host host = TestHost.Load();
        OnlyPerks(2, 1, 1, "sateHunger", "coldResist", "heatResist", "initialCurse", "albinism");
        host.EnterLevel();
        Character dead = host.Characters[2];
        dead.photonView.RPC("RPCA_Die", RpcTarget.All);
        host.Frames(3);
        Assert.Empty(PerksOf(dead));
        dead.photonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, new Vector3(6f, 0f, 0f), false, 0);
        host.Frames(3);
        foreach (Character c in host.Characters)
        {
            Assert.Equal(ClassType.None, HostClassManager.Instance.GetClassOf(c));
            Assert.Equal(4, PerksOf(c).Count);
            Assert.Equal(1, Creepy(c));
            Assert.Equal(1, Negative(c));
            Assert.Equal(new[] { "albinism", "initialCurse" }, Ids(c).Where(id => id == "albinism" || id == "initialCurse").OrderBy(id => id));
            Assert.Equal(0.2f, Status(c, ST.Curse), 3);   // initialCurse OnDraw
        }

        // Next level, default pool with 怪谈-启用 = false: a new draw without any creepy perk,
        // though most are creepy only by id.
        host.Frames(80);   // past the 8 s new-level window
        ModConfig.Perk.CreepyEnabled.Value = false;
        OnlyPerks(2, 2, 1, null);
        Object.FindFirstObjectByType<MapHandler>().GoToSegment(1);
        host.Frames(3);
        Assert.True(host.Logged("词条已清空（进入新关卡）"));
        Assert.All(host.Characters, c => Assert.NotEmpty(PerksOf(c)));
        Assert.All(host.Characters, c => Assert.Equal(0, Creepy(c)));
    }

    [Fact]
    public void J13_Overlay_DrawsPerksOnTopOfClasses()
    {
        Host host = TestHost.Load();
        ModConfig.Perk.Mode.Value = "叠加";
        host.EnterLevel().Frames(3);
        foreach (Character c in host.Characters)
        {
            Assert.NotEqual(ClassType.None, HostClassManager.Instance.GetClassOf(c));
            Assert.NotEmpty(PerksOf(c));
        }
        ModConfig.Perk.Mode.Value = "Overlay";
        Assert.False((bool)Call("PerkModeReplacesClass"));
        ModConfig.Perk.Mode.Value = "替换";
        Assert.True((bool)Call("PerkModeReplacesClass"));
    }

    [Fact]
    public void J13_Tick_AlbinismDayHeat_FastingPlus_OnDraw_ReclassEmoteRerollsWithOnRemove()
    {
        Host host = TestHost.Load("Host");
        OnlyPerks(1, 1, 1, "fastingPlus", "initialCurse", "albinism");
        ModConfig.General.NightHeatEnabled.Value = false;
        host.EnterLevel().Frames(1);
        Character c = host.Characters[0];
        Assert.Equal(0.2f, Status(c, ST.Curse), 3);

        // Albinism: +0.025 Hot every 5 s in the day, none at night.
        host.Frames(52);
        Assert.Equal(0.025f, Status(c, ST.Hot), 3);
        DayNightManager.instance.timeOfDay = 20f;
        host.Frames(60);
        Assert.Equal(0.025f, Status(c, ST.Hot), 3);
        DayNightManager.instance.timeOfDay = 9f;

        // fastingPlus: hunger above 0.25 goes back to 0 within a second; 0.2 is kept.
        c.refs.afflictions.SetStatus(ST.Hunger, 0.2f);
        host.Frames(12);
        Assert.Equal(0.2f, Status(c, ST.Hunger), 3);
        c.refs.afflictions.SetStatus(ST.Hunger, 0.3f);
        host.Frames(12);
        Assert.Equal(0f, Status(c, ST.Hunger));

        // The reclass emote rerolls: old perks removed (their timers forgotten), statuses and stamina cleared, a new draw.
        host.Frames(40);   // albinism's timer is now 4 s on
        c.refs.afflictions.SetStatus(ST.Injury, 0.3f);
        c.data.extraStamina = 0.5f;
        Emote(c, "A_Scout_Emote_Nono");
        Assert.True(host.Logged("词条重抽（「不行不行」表情）：Host 获得 3 条"));
        Assert.Equal(0f, Status(c, ST.Injury));
        Assert.Equal(0f, Status(c, ST.Hot));
        Assert.Equal(0f, c.data.extraStamina);
        Assert.Equal(0.2f, Status(c, ST.Curse), 3);
        host.Frames(20);
        Assert.Equal(0f, Status(c, ST.Hot));   // not due 1 s after the reroll: OnRemove forgot the 4 s
        host.Frames(32);
        Assert.Equal(0.025f, Status(c, ST.Hot), 3);
    }

    [Fact]
    public void J13_Tick_FragileEyes_ColdOrHotBlindsAtOnce_NotAgainWithinTheInterval()
    {
        Host host = TestHost.Load("Host");
        OnlyPerks(0, 0, 1, "fragileEyes");
        host.EnterLevel().Frames(12);
        Character c = host.Characters[0];
        c.refs.afflictions.AddStatus(ST.Cold, 0.1f);
        host.Frames(12);
        Assert.True(c.refs.afflictions.HasAfflictionType(Peak.Afflictions.Affliction.AfflictionType.Blind, out _));
        c.refs.afflictions.AddStatus(ST.Hot, 0.1f);
        host.Frames(30);
        Assert.Equal(1, host.Lines.Count(l => l.Contains("词条·眼球脆弱：Host 致盲")));
        host.Frames(170);
        c.refs.afflictions.AddStatus(ST.Hot, 0.1f);
        host.Frames(12);
        Assert.Equal(2, host.Lines.Count(l => l.Contains("词条·眼球脆弱：Host 致盲")));
    }

    [Fact]
    public void J13_Hooks_Backflip_Eating_Pickup_Luggage_Dance()
    {
        Host host = TestHost.Load();
        OnlyPerks(1, 2, 3, "danceYouth", "eatInjury", "fastingMinus", "stiffLimb", "backflipStrain", "pharaohCurse");
        host.EnterLevel().Frames(2);
        Character c = host.Characters[0];

        // Backflip: stiffLimb makes it fail, backflipStrain adds +0.10 injury.
        Emote(c, "A_Scout_Emote_BackFlip");
        Assert.False(c.refs.animations.emoteSucceeded);
        Assert.Equal(0.10f, Status(c, ST.Injury), 3);

        // Eating: eatInjury +0.05 injury on top of the food's own effect.
        HostApi.SpawnItemAtFeet(c, "Marshmallow").Consume(c.photonView.ViewID);
        host.Frames(1);
        Assert.Equal(0.15f, Status(c, ST.Injury), 3);

        // Pickup: fastingMinus makes picked-up food vanish; other items land in a slot.
        Item food = HostApi.SpawnItemAtFeet(c, "Granola Bar");
        food.RequestPickup(c.photonView);
        host.Frames(1);
        Assert.True(food == null);
        Assert.All(c.player.itemSlots, s => Assert.True(s.IsEmpty()));
        HostApi.SpawnItemAtFeet(c, "RopeSpool").RequestPickup(c.photonView);
        Assert.Equal("RopeSpool", c.player.itemSlots[0].ToString());

        // Luggage: pharaohCurse +0.025 curse on opening.
        Object.FindFirstObjectByType<Luggage>().Interact(c);
        Assert.Equal(0.025f, Status(c, ST.Curse), 3);

        // Dance: danceYouth +0.025 extra stamina for the dancer and everyone within 10 m.
        Emote(c, "A_Scout_Emote_Dance");
        Assert.All(host.Characters, o => Assert.Equal(0.025f, o.data.extraStamina, 3));
    }

    [Fact]
    public void J13_PlayerDeath_And_Key0PlayDead()
    {
        Host host = TestHost.Load();
        OnlyPerks(1, 0, 1, "empathy", "fakeDeath");
        host.EnterLevel().Frames(2);
        Character me = host.Characters[0], bea = host.Characters[1], cai = host.Characters[2];

        // OnPlayerDeath: empathy gives the other holders +0.10 injury.
        bea.photonView.RPC("RPCA_Die", RpcTarget.All);
        host.Frames(2);
        Assert.Equal(0.10f, Status(me, ST.Injury), 3);
        Assert.Equal(0.10f, Status(cai, ST.Injury), 3);

        // Key 0 plays dead only with Perk.Key0PlayDead; fakeDeath: +0.10, +0.20, then death.
        ModConfig.Perk.Key0PlayDead.Value = false;
        PressKey(host, KeyCode.Alpha0);
        Assert.Null(me.refs.animations.currentEmote);
        ModConfig.Perk.Key0PlayDead.Value = true;
        PressKey(host, KeyCode.Alpha0);
        Assert.True(host.Logged("按 0：Host 装死"));
        Assert.Equal(0.20f, Status(me, ST.Injury), 3);
        PressKey(host, KeyCode.Alpha0);
        Assert.Equal(0.40f, Status(me, ST.Injury), 3);
        Assert.False(me.data.dead);
        PressKey(host, KeyCode.Alpha0);
        Assert.True(me.data.dead);
    }
}
