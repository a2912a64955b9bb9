// Classes C1-C8 end to end: start kit / statuses, a timed effect at its configured interval and an event
// hook, each through Plugin on the host stand-in.
using System.Linq;
using Peak.Afflictions;
using Photon.Pun;
using RollOfTheScout;
using UnityEngine;
using Xunit;
using static TestHost;
using S = CharacterAfflictions.STATUSTYPE;

/// <summary>
/// Each test loads players by name and calls OnlyClass. It then adjusts ModConfig intervals, enters
/// a level, steps frames, and asserts on statuses, items and log lines. Status values use a 0–1
/// scale, while the logs report the same amounts as points out of 100, so a curse of 0.3 is logged
/// as 30.
/// </summary>
public class ClassTests1
{
    [Fact]
    public void C1_Explorer_LevelBackpack_MetabolismTimers_UnbrokenOnceOnFaint()
    {
        Host host = TestHost.Load("Host").OnlyClass("Explorer");
        // The intervals are shortened before EnterLevel so that each timed effect fires within the
        // few frames stepped. HungerPerTick 0.1 is the amount the first hunger check expects.
        ModConfig.Explorer.HungerIntervalSeconds.Value = 1f;
        ModConfig.Explorer.HungerPerTick.Value = 0.1f;
        ModConfig.Explorer.SprintIntervalSeconds.Value = 1.5f;
        host.EnterLevel().Frames(3);
        Character c = host.Characters[0];
        Assert.Equal(ClassType.Explorer, HostClassManager.Instance.GetClassOf(c));
        Assert.False(c.player.backpackSlot.IsEmpty());
        // The Explorer's backpack is expected to hold exactly four filled slots.
        Assert.Equal(4, c.player.backpackSlot.contents.Count(s => !s.IsEmpty()));
        Assert.True(host.Logged("已为 Host 直接装备背包"));

        host.Frames(10);
        Assert.Equal(0.1f, Status(c, S.Hunger), 3);
        host.Frames(4);
        Assert.True(c.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.FasterBoi, out _));
        Assert.True(host.Logged("高代谢：Host 获得加速"));

        // Emptying the backpack and then lighting the campfire checks that a backpack is handed
        // out again. The equip log line must now appear twice: once from level start and once from
        // the campfire.
        c.player.EmptySlot(c.player.backpackSlot.itemSlotID);
        host.Frames(1, 8f);
        Object.FindFirstObjectByType<Campfire>().Light();
        host.Frames(2);
        Assert.False(c.player.backpackSlot.IsEmpty());
        Assert.Equal(2, host.Lines.Count(l => l.Contains("已为 Host 直接装备背包")));

        // An injury of 1 is expected to make the Explorer faint. The once-per-round effect then
        // clears every negative status, so both this injury and the earlier 0.1 hunger read 0.
        c.refs.afflictions.AddStatus(S.Injury, 1f);
        host.Frames(2);
        Assert.Equal(0f, Status(c, S.Injury));
        Assert.Equal(0f, Status(c, S.Hunger));
        Assert.True(host.Logged("不屈：Host 昏迷 → 已清除全部负面状态"));
        // A second faint in the same round gets no help: the injury stays at 1 and the log says
        // the effect was already used.
        c.refs.afflictions.AddStatus(S.Injury, 1f);
        host.Frames(2);
        Assert.Equal(1f, Status(c, S.Injury));
        Assert.True(host.Logged("不屈：Host 本局已用过"));
    }

    [Fact]
    public void C2_Leader_Fate_InspireTimer_StatueCountsDeaths_MoraleOnDeath()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Leader");
        ModConfig.Leader.InspireIntervalSeconds.Value = 1f;
        ModConfig.Leader.InspireDrowsyIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(3);
        Character leader = host.Characters[0], bea = host.Characters[1];
        Assert.Equal(ClassType.Leader, HostClassManager.Instance.GetClassOf(leader));
        // The Leader starts with curse 0.2, petrifyAmount 20 and extra stamina 0.3. petrifyAmount
        // is an integer on data, not a 0–1 status.
        Assert.Equal(0.2f, Status(leader, S.Curse), 3);
        Assert.Equal(20, leader.data.petrifyAmount);
        Assert.Equal(0.3f, leader.data.extraStamina, 3);

        // Bea needs hunger and drowsy for the inspire ticks to lower. The expected results are
        // hunger 0.3 to 0.2, drowsy 0.5 to 0.2 and extra stamina 0.25, and the log counts two
        // characters.
        bea.refs.afflictions.AddStatus(S.Hunger, 0.3f);
        bea.refs.afflictions.AddStatus(S.Drowsy, 0.5f);
        host.Frames(10);
        Assert.Equal(0.2f, Status(bea, S.Hunger), 3);
        Assert.Equal(0.2f, Status(bea, S.Drowsy), 3);
        Assert.Equal(0.25f, bea.data.extraStamina, 3);
        Assert.True(host.Logged("领袖号召：Host 影响了 2 名角色"));
        // Both inspire timers move to 1000 s, so no further tick changes curse or stamina during
        // the statue checks.
        ModConfig.Leader.InspireIntervalSeconds.Value = ModConfig.Leader.InspireDrowsyIntervalSeconds.Value = 1000f;

        RespawnChest chest = Object.FindFirstObjectByType<RespawnChest>();
        // SpawnItems is asserted with no frames in between, so its effects must apply within the
        // call. With everyone alive, the leader's curse falls by 0.025 (0.2 to 0.175) and a
        // Mystical item lands in the leader's slots.
        chest.SpawnItems(chest.spawnSpots);
        Assert.Equal(0.175f, Status(leader, S.Curse), 3);
        Assert.Contains(leader.player.itemSlots, s => !s.IsEmpty() && (s.prefab.itemTags & Item.ItemTags.Mystical) != 0);
        Assert.True(host.Logged("神启：全员存活"));

        // With Bea dead, the statue is expected to revive her. It also raises the leader's curse
        // by 0.05 (0.175 to 0.225) and petrifyAmount from 20 to 30.
        Rpc(bea, "RPCA_Die");
        chest.SpawnItems(chest.spawnSpots);
        Assert.False(bea.data.dead);
        Assert.Equal(0.225f, Status(leader, S.Curse), 3);
        Assert.Equal(30, leader.data.petrifyAmount);
        Assert.True(host.Logged("圣洁：死亡 1 人 / 存活 0 人"));

        host.Frames(6);
        // The leader's death penalises each living player: Bea goes from curse 0 to 0.1 and from
        // petrifyAmount 0 to 10.
        Rpc(leader, "RPCA_Die");
        host.Frames(6);
        Assert.Equal(0.1f, Status(bea, S.Curse), 3);
        Assert.Equal(10, bea.data.petrifyAmount);
        Assert.True(host.Logged("士气：领袖 Host 死亡，1 名存活玩家受罚"));

        // The leader revives while only one step of Bea's morale curse is left above her baseline,
        // and it comes back one step at a time: each step is reverted, the last one too.
        bea.refs.afflictions.AddStatus(S.Curse, -0.075f);
        Rpc(leader, "RPCA_ReviveAtPosition", Vector3.zero, true, 0);
        // Bea's curse is 0.025 at this point. Pass 0 lets the revert take it to 0. Passes 1 to 3
        // each add 0.025 back before stepping seven frames, and that amount must be removed again,
        // so the end value is 0.
        for (int i = 0; i < 4; i++)
        {
            if (i > 0) bea.refs.afflictions.AddStatus(S.Curse, 0.025f);
            host.Frames(7);
        }
        Assert.Equal(0f, Status(bea, S.Curse), 3);
        Assert.True(host.Logged("士气回退完成：Bea 已回退 诅咒 10"));
    }

    [Fact]
    public void C3_Logistician_StartPackAndDebt_AirdropTimer_ReviveInheritsCurseAndFixedPetrify()
    {
        Host host = TestHost.Load("Host").OnlyClass("Logistician");
        ModConfig.Logistician.AirdropIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(3);
        Character c = host.Characters[0];
        Assert.Equal(ClassType.Logistician, HostClassManager.Instance.GetClassOf(c));
        // The start pack may be either a Backpack or a Jetpack, and the test accepts both.
        Assert.Contains(c.player.itemSlots, s => !s.IsEmpty() && (s.prefab.name == "Backpack" || s.prefab.name == "Jetpack"));
        Assert.True(host.Logged("备战充分：Host 开局获得"));
        Assert.Equal(0.2f, Status(c, S.Curse), 3);
        Assert.Equal(70, c.data.petrifyAmount);

        host.Frames(10);
        // Two filled slots: the start pack item plus one airdrop.
        Assert.Equal(2, c.player.itemSlots.Count(s => !s.IsEmpty()));
        Assert.True(host.Logged("紧急空投：Host 的物品栏获得"));
        ModConfig.Logistician.AirdropIntervalSeconds.Value = 1000f;

        // The curse is raised from 0.2 to 0.3 before death. Right after the revive RPC, with no
        // frames between, it must read 0.3 again, logged as 30.
        c.refs.afflictions.AddStatus(S.Curse, 0.1f);
        Rpc(c, "RPCA_Die");
        host.Frames(6);
        Rpc(c, "RPCA_ReviveAtPosition", Vector3.zero, true, 0);
        Assert.Equal(0.3f, Status(c, S.Curse), 3);
        Assert.True(host.Logged("复活继承：Host 诅咒恢复至 30"));
        host.Frames(20);
        // The fixed petrifyAmount of 70 is only required 20 frames after revival, not at the
        // revive call itself.
        Assert.Equal(70, c.data.petrifyAmount);
    }

    [Fact]
    public void C4_Doctor_MedicalBackpack_NursingAndToxicologyTimers_EmpathyWithCooldown()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Doctor");
        // With both intervals at 0.5 s, the check after six frames only requires injury, poison
        // and spores each to fall below 0.2, not any exact amount.
        ModConfig.Doctor.NursingInterval.Value = 0.5f;
        ModConfig.Doctor.PoisonReduceInterval.Value = 0.5f;
        host.EnterLevel().Frames(3);
        Character doc = host.Characters[0], bea = host.Characters[1];
        Assert.Equal(ClassType.Doctor, HostClassManager.Instance.GetClassOf(doc));
        Assert.Equal(4, doc.player.backpackSlot.contents.Count(s => !s.IsEmpty()));
        Assert.True(host.Logged("已为 Host 直接装备背包"));

        bea.refs.afflictions.AddStatus(S.Injury, 0.2f);
        bea.refs.afflictions.AddStatus(S.Poison, 0.2f);
        bea.refs.afflictions.AddStatus(S.Spores, 0.2f);
        host.Frames(6);
        Assert.True(Status(bea, S.Injury) < 0.2f && Status(bea, S.Poison) < 0.2f && Status(bea, S.Spores) < 0.2f);
        ModConfig.Doctor.NursingInterval.Value = 1000f;

        // Bea's death gives the Doctor 0.1 injury through empathy.
        Rpc(bea, "RPCA_Die");
        host.Frames(6);
        Assert.Equal(0.1f, Status(doc, S.Injury), 3);
        Assert.True(host.Logged("共情：Host 因队友死亡"));
        Rpc(bea, "RPCA_ReviveAtPosition", Vector3.zero, true, 0);
        host.Frames(6);
        // A second death inside the cooldown adds nothing: the injury stays at 0.1 and the log
        // reports the cooldown.
        Rpc(bea, "RPCA_Die");
        host.Frames(6);
        Assert.Equal(0.1f, Status(doc, S.Injury), 3);
        Assert.True(host.Logged("共情：Host 处于冷却中"));
    }

    [Fact]
    public void C5_Assassin_DaggerAndBlowgunKit_ReclassIntoAssassinGetsKit()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Explorer");
        // OnlyClass names Explorer, yet with Assassin enabled for two players and random
        // assignment off, Bea is expected to start as an Assassin.
        ModConfig.Assassin.Enabled.Value = true;
        ModConfig.Assassin.MaxPlayers.Value = 2;
        ModConfig.General.RandomAssign.Value = false;
        host.EnterLevel().Frames(3);
        Character c = host.Characters[0], bea = host.Characters[1];
        Assert.Equal(ClassType.Assassin, HostClassManager.Instance.GetClassOf(bea));
        // The kit fills the first two item slots in order and leaves the third empty, which
        // appears as null in the prefab-name comparison.
        Assert.Equal(new[] { "RitualDagger", "HealingDart Variant", null }, bea.player.itemSlots.Select(s => s.prefab?.name));
        Assert.True(host.Logged("刺杀：Bea 开局获得 RitualDagger、HealingDart Variant"));

        // The host carries poison 0.3 when eating Mushroom Glow. After switching to Assassin, the
        // poison must be 0 and the same two-item kit must be handed out.
        c.refs.afflictions.AddStatus(S.Poison, 0.3f);
        Eat(c, "Mushroom Glow");
        host.Frames(2);
        Assert.Equal(ClassType.Assassin, HostClassManager.Instance.GetClassOf(c));
        Assert.Equal(0f, Status(c, S.Poison));
        Assert.Equal(new[] { "RitualDagger", "HealingDart Variant", null }, c.player.itemSlots.Select(s => s.prefab?.name));
        Assert.True(host.Logged("刺杀：Host 开局获得"));
    }

    [Fact]
    public void C6_Pandora_BoxTimerSkipsSelfAndImmune_CurseTimer()
    {
        Host host = TestHost.Load("Host", "Bea", "Cai").OnlyClass("Pandora");
        // With Challenger enabled and random assignment off, Bea becomes a Challenger and is
        // immune to the box, so Cai is the only one hit.
        ModConfig.Challenger.Enabled.Value = true;
        ModConfig.General.RandomAssign.Value = false;
        ModConfig.Pandora.BoxIntervalSeconds.Value = 1f;
        ModConfig.Pandora.CurseIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(3);
        Character c = host.Characters[0];
        Assert.Equal(ClassType.Pandora, HostClassManager.Instance.GetClassOf(c));
        Assert.Equal(ClassType.Challenger, HostClassManager.Instance.GetClassOf(host.Characters[1]));

        host.Frames(10);
        Assert.True(host.Logged("顶级玩家：Bea 免疫潘多拉魔盒"));
        Assert.True(host.Logged("潘多拉：Host 对半径 5 米内的 1 名玩家施加了潘多拉魔盒（不含自己）"));
        Assert.True(host.Logged("潘多拉：Cai 被施加潘多拉魔盒"));
        // The curse timer adds 0.025 to the Pandora herself, logged as 2.5 points.
        Assert.Equal(0.025f, Status(c, S.Curse), 3);
        Assert.True(host.Logged("潘多拉：为 1 名潘多拉之子自身叠加诅咒 2.5 点"));
    }

    [Fact]
    public void C7_Necromancer_CurseAndBook_AuraAndSkeletonTimers_DeathAndReviveShiftCurse()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Necromancer");
        ModConfig.Necromancer.AuraIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(3);
        Character nec = host.Characters[0], bea = host.Characters[1];
        // The Necromancer starts at curse 0.4 and receives one Book of Bones for the level.
        Assert.Equal(0.4f, Status(nec, S.Curse), 3);
        Assert.Contains(nec.player.itemSlots, s => s.prefab?.name == "BookOfBones");
        Assert.True(host.Logged("骸骨：Host 本层获得 1 本骸骨之书"));

        host.Frames(10);
        // One aura tick poisons Bea by 0.025 and leaves the Necromancer unpoisoned.
        Assert.Equal(0.025f, Status(bea, S.Poison), 3);
        Assert.Equal(0f, Status(nec, S.Poison));
        // An interval of 0 keeps a timer from firing. The M test shows this: with both its
        // intervals at 0, the scorpion's 0.25 poison stays for five frames.
        ModConfig.Necromancer.AuraIntervalSeconds.Value = 0f;

        // Bea's first death lowers the Necromancer's curse by 0.05 (0.4 to 0.35) and sets extra
        // stamina to 0.2.
        Rpc(bea, "RPCA_Die");
        host.Frames(6);
        Assert.Equal(0.35f, Status(nec, S.Curse), 3);
        Assert.Equal(0.2f, nec.data.extraStamina, 3);
        Rpc(bea, "RPCA_ReviveAtPosition", Vector3.zero, true, 0);
        host.Frames(6);
        Assert.Equal(0.35f, Status(nec, S.Curse), 3);
        Assert.True(host.Logged("亡灵：Bea 本局首次复活为人类"));

        Rpc(bea, "RPCA_Die");
        host.Frames(6);
        Rpc(bea, "RPCA_ReviveAtPosition", Vector3.zero, true, 0);
        // The skeleton flag is set after the revive RPC but before any frame runs. The expected
        // 0.35 to 0.25 drop has two parts. One 0.05 matches the drop at Bea's first death; the
        // other 0.05 is the skeleton revival logged as curse -5.
        bea.data.SetSkeleton(true);
        host.Frames(6);
        Assert.Equal(0.25f, Status(nec, S.Curse), 3);
        Assert.True(host.Logged("亡灵：Host 因有玩家复活为骷髅 诅咒-5"));
        // With the skeleton timers at 0.5 s, three frames bring one more 0.025 curse drop (0.25 to
        // 0.225). They also bring +5 stamina per skeleton and invincibility for Bea inside the 15
        // m aura.
        ModConfig.Necromancer.SkeletonStaminaIntervalSeconds.Value = ModConfig.Necromancer.SkeletonCurseIntervalSeconds.Value = 0.5f;
        ModConfig.Necromancer.AuraSkeletonInvincibleIntervalSeconds.Value = 0.5f;
        host.Frames(3);
        Assert.Equal(0.225f, Status(nec, S.Curse), 3);
        Assert.True(host.Logged("亡灵：场上 1 名骷髅玩家，为死灵法师各 +5 额外体力"));
        Assert.True(bea.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.Invincibility, out _));
        Assert.True(host.Logged("亡灵：Host 的光环为半径 15 米内 1 名骷髅玩家施加了无敌"));
    }

    [Fact]
    public void C8_M_DebuffsTurnIntoStamina_ToleranceAndCleanDrainTimers()
    {
        Host host = TestHost.Load("Host").OnlyClass("M");
        // Both timers start at 0, so the 0.25 poison from the scorpion stays put. It converts
        // one-to-one into 0.25 extra stamina.
        ModConfig.M.ToleranceIntervalSeconds.Value = 0f;
        ModConfig.M.CleanIntervalSeconds.Value = 0f;
        host.EnterLevel().Frames(6);
        Character c = host.Characters[0];
        Assert.Equal(ClassType.M, HostClassManager.Instance.GetClassOf(c));

        Eat(c, "Scorpion");
        host.Frames(5);
        Assert.Equal(0.25f, Status(c, S.Poison), 3);
        Assert.Equal(0.25f, c.data.extraStamina, 3);
        Assert.True(host.Logged("享受：Host 受到负面状态 额外体力+25"));

        // One tolerance tick removes ToleranceReduce 0.25, taking the poison from 0.25 to exactly
        // 0.
        ModConfig.M.ToleranceIntervalSeconds.Value = 1f;
        ModConfig.M.ToleranceReduce.Value = 0.25f;
        host.Frames(1);
        Assert.Equal(0f, Status(c, S.Poison));
        Assert.True(host.Logged("耐受：Host 特定负面状态-25"));
        // The clean check now finds no tracked negative status and takes back 0.05 stamina, 0.25
        // to 0.2.
        ModConfig.M.CleanIntervalSeconds.Value = 1f;
        host.Frames(1);
        Assert.Equal(0.2f, c.data.extraStamina, 3);
        Assert.True(host.Logged("享受：Host 检测时无任何特定负面状态，额外体力-5"));
    }

    /// <summary>
    /// Sends the RPC through the character's own photonView to RpcTarget.All. Many assertions
    /// follow directly, so the RPC must be handled before the call returns.
    /// </summary>
    private static void Rpc(Character c, string method, params object[] args) => c.photonView.RPC(method, RpcTarget.All, args);
}
