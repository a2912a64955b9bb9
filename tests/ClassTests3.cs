// Classes C17-C24 end to end through Plugin on the host stand-in.
using Photon.Pun;
using RollOfTheScout;
using UnityEngine;
using Xunit;
using static TestHost;
using S = CharacterAfflictions.STATUSTYPE;

/// <summary>
/// Each test forces one class with OnlyClass and shortens its ModConfig intervals before EnterLevel
/// so timed effects fire within a few frames. It then checks statuses, extra stamina, item slots
/// and log substrings through host.Logged.
/// </summary>
public class ClassTests3
{
    [Fact]
    public void C17_MasterChef_StoveKit_HandWarmer_CookingFeedsBreaksAndPoisons()
    {
        Host host = TestHost.Load("Chef").OnlyClass("MasterChef");
        ModConfig.MasterChef.StoveIntervalSeconds.Value = 1f;
        ModConfig.MasterChef.HandWarmerIntervalSeconds.Value = 0.5f;
        // With GasPoisonEveryCooks at 2, the cooks below trace as: stove (1st, no poison),
        // Airplane Food (2nd, poison 0 → 0.10), stove again (3rd, poison stays 0.10).
        ModConfig.MasterChef.GasPoisonEveryCooks.Value = 2;
        host.EnterLevel().Frames(3);
        Character chef = host.Characters[0];
        // The level grant fills slot 0 and the timed grant later fills slot 1, so the slot order
        // tells which grant ran.
        Assert.Equal("PortableStovetopItem", chef.player.itemSlots[0].ToString());

        // 自带厨具：每 1 秒再得一个烤炉；暖手：手持烤炉每 0.5 秒炎热 +0.025
        host.Frames(10);
        Assert.Equal("PortableStovetopItem", chef.player.itemSlots[1].ToString());
        // The hand warmer needs a stove in the hand, so one is forced into it. The six frames
        // after must span at least one 0.5 s tick for Hot to reach 0.025.
        HostApi.GiveItemForceHold(chef, "PortableStovetopItem", out Item stove);
        host.Frames(6);
        Assert.True(Status(chef, S.Hot) >= 0.025f);

        // 破坏大师：烤非食物 +0.10 额外体力（冷却内再烤不加）；煤气中毒：第 2 次烤制中毒 +0.10；烹饪：饥饿 -0.05
        Cook(stove);
        // Cooking the stove itself counts as cooking a non-food, taking extraStamina from 0 to
        // 0.1.
        Assert.Equal(0.1f, chef.data.extraStamina, 3);
        // Hunger starts at 0.5 so the cooking relief shows as 0.5 − 0.05 = 0.45.
        chef.refs.afflictions.SetStatus(S.Hunger, 0.5f);
        Cook(Hold(chef, "Airplane Food"));
        Assert.Equal(0.45f, Status(chef, S.Hunger), 3);
        Assert.Equal(0.1f, Status(chef, S.Poison), 3);
        Cook(stove);
        // The third cook, again a non-food, falls inside the breaker cooldown, so stamina stays
        // 0.1. It is not a poison cook, so poison also stays 0.1.
        Assert.Equal(0.1f, chef.data.extraStamina, 3);
        Assert.Equal(0.1f, Status(chef, S.Poison), 3);
        Assert.True(host.Logged("破坏大师：Chef") && host.Logged("煤气中毒：Chef 本局已烤制 2 次") && host.Logged("（食物），饥饿-5"));
    }

    [Fact]
    public void C18_Cook_LevelStove_HungryNeighbourDrowsy_FirstCookServesAll_CookedAndRawEating()
    {
        // Only the first player is a Cook. Bea is the hungry neighbour, and Cai makes up the three
        // players the first cook serves.
        Host host = TestHost.Load("Cook", "Bea", "Cai").OnlyClass("Cook");
        ModConfig.Cook.StressIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(3);
        Character cook = host.Characters[0], bea = host.Characters[1];
        Assert.Equal("PortableStovetopItem", cook.player.itemSlots[0].ToString());

        // 创伤应激光环：附近有饥饿 ≥ 0.3 的玩家时每秒困倦 +0.05
        host.Frames(10);
        // No one has Hunger ≥ 0.3 yet, so ten frames add nothing. Once Bea is at 0.5, the next ten
        // frames add exactly one 0.05 step.
        Assert.Equal(0f, Status(cook, S.Drowsy));
        bea.refs.afflictions.SetStatus(S.Hunger, 0.5f);
        host.Frames(10);
        Assert.Equal(0.05f, Status(cook, S.Drowsy), 3);
        ModConfig.Cook.StressIntervalSeconds.Value = 0f;

        // 饮食供给：只在首次烤制生食时（前缀，烤制程度增加前）为半径内 3 人饥饿 -0.05、额外体力 +0.05
        Item food = Hold(cook, "Airplane Food");
        // The same food is cooked twice, yet Bea's hunger falls once (0.5 → 0.45) and her stamina
        // rises once to 0.05. CookedAmount counts both cooks and reaches 2.
        Cook(food);
        Cook(food);
        Assert.Equal(0.45f, Status(bea, S.Hunger), 3);
        Assert.Equal(0.05f, bea.data.extraStamina, 3);
        Assert.Equal(2, food.GetData<IntItemData>(DataEntryKey.CookedAmount).Value);

        // 食品安全：吃熟食额外体力 +0.10；创伤应激：吃生食损伤 +0.10、中毒 +0.20
        food.Consume(cook.photonView.ViewID);
        // The cook was one of the three players served (+0.05) and the food is now cooked (+0.10),
        // giving 0.15.
        Assert.Equal(0.15f, cook.data.extraStamina, 3);
        // A freshly spawned Granola Bar has not been cooked, so it takes the raw-eating path:
        // injury 0 → 0.10 and poison 0 → 0.20.
        Spawn("Granola Bar", cook).Consume(cook.photonView.ViewID);
        Assert.Equal(0.1f, Status(cook, S.Injury), 3);
        Assert.Equal(0.2f, Status(cook, S.Poison), 3);
        Assert.True(host.Logged("本层获得 1 个便携烤炉") && host.Logged("半径 15 米内 3 名玩家")
            && host.Logged("食品安全：Cook") && host.Logged("创伤应激：Cook"));
    }

    [Fact]
    public void C19_Pacifist_Curse_ReachBecomesKick_MissHitAndCooldown()
    {
        Host host = TestHost.Load("Paci", "Bea").OnlyClass("Pacifist");
        host.EnterLevel().Frames(3);
        Character paci = host.Characters[0], bea = host.Characters[1];
        // The Pacifist curse of 0.2 is already in place three frames into the level.
        Assert.Equal(0.2f, Status(paci, S.Curse), 3);

        // 踢空（Bea 在 1 米外的正侧面，60° 锥外）：停止伸手，困倦 +0.2
        bea.transform.position = new Vector3(3f, 0f, 0f);
        // With Bea at x = 3, off paci's side, the reach becomes a missed kick: isReaching is
        // cleared, Bea gets no fall time and paci gains 0.2 drowsiness.
        paci.photonView.RPC("RPCA_StartReaching", RpcTarget.All);
        Assert.False(paci.data.isReaching);
        Assert.Equal(0f, bea.data.fallSeconds);
        Assert.Equal(0.2f, Status(paci, S.Drowsy), 3);

        // 转身面向 Bea：0.7 秒冷却内不踢，之后踢中——Bea 倒地，额外体力 +0.025
        paci.transform.rotation = Quaternion.AngleAxis(90f, Vector3.up);
        // Rotating 90° about the up axis turns forward from +z to +x, toward Bea. This reach comes
        // straight after the miss, inside the 0.7 s cooldown, so Bea still does not fall.
        paci.photonView.RPC("RPCA_StartReaching", RpcTarget.All);
        Assert.Equal(0f, bea.data.fallSeconds);
        host.Frames(8);
        // Eight frames later the kick lands, shown by Bea's fallSeconds and by paci's +0.025
        // stamina.
        paci.photonView.RPC("RPCA_StartReaching", RpcTarget.All);
        Assert.True(bea.data.fallSeconds > 0f);
        Assert.Equal(0.025f, paci.data.extraStamina, 3);
        Assert.True(host.Logged("和平？：Paci 诅咒+0.2") && host.Logged("未踢中玩家") && host.Logged("踢中 Bea"));
    }

    [Fact]
    public void C20_Hamster_Backpack_PickupsReachLoad_SprintAndStaminaOnTimer()
    {
        Host host = TestHost.Load("Ham").OnlyClass("Hamster");
        // WeightThreshold 0.1 sits above the backpack's 0.025 load alone, so the first check below
        // must give no sprint and no stamina.
        ModConfig.Hamster.WeightThreshold.Value = 0.1f;
        ModConfig.Hamster.SprintIntervalSeconds.Value = 1f;
        ModConfig.Hamster.ExtraStaminaIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(3);
        Character ham = host.Characters[0];
        Assert.Equal("Backpack", ham.player.backpackSlot.ToString());

        // 负重 0.025（背包）未达 0.1：不加速、不加体力
        host.Frames(12);
        // FasterBoi is the affliction through which the sprint is checked, here and in the other
        // tests.
        Assert.False(ham.refs.afflictions.HasAfflictionType(Peak.Afflictions.Affliction.AfflictionType.FasterBoi, out _));
        Assert.Equal(0f, ham.data.extraStamina);

        // 拾取 3 件物品后负重 0.10：定时加速与额外体力 +0.05
        foreach (string name in new[] { "RopeSpool", "Bandages", "Flare" })
            Spawn(name, ham).RequestPickup(ham.photonView);
        // The three pickups go through RequestPickup and lift the load from 0.025 to 0.10, meeting
        // the threshold. The log prints the load in hundredths, "负重 10 ≥ 10".
        host.Frames(12);
        Assert.True(ham.refs.afflictions.HasAfflictionType(Peak.Afflictions.Affliction.AfflictionType.FasterBoi, out _));
        Assert.Equal(0.05f, ham.data.extraStamina, 3);
        Assert.True(host.Logged("开局装备了 1 个背包") && host.Logged("续发一次加速") && host.Logged("负重 10 ≥ 10，额外体力+5"));
    }

    [Fact]
    public void C21_Firefighter_DownedRescue_CarryReward_WarmShoulder_DutyPetrifyAcrossRevive()
    {
        Host host = TestHost.Load("Fire", "Bea").OnlyClass("Firefighter");
        ModConfig.Firefighter.WarmIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(3);
        Character fire = host.Characters[0], bea = host.Characters[1];
        // The class announcement for Fire is read from GUI.DrawnText as any drawn line containing
        // it.
        Assert.Contains(GUI.DrawnText, t => t != null && t.Contains("Fire 的职业：救火队员"));

        // 火线救援：Bea 昏迷 3 秒后传送并喂无敌（奶白金）；背起后加速与额外体力 +0.5
        bea.refs.afflictions.SetStatus(S.Injury, 1f);
        // Injury 1.0 knocks Bea down, and the 35 frames must cover the 3 s wait before the
        // teleport.
        host.Frames(35);
        Assert.True(Vector3.Distance(fire.transform.position, bea.transform.position) < 1f);
        Assert.True(fire.refs.afflictions.HasAfflictionType(Peak.Afflictions.Affliction.AfflictionType.Invincibility, out _));
        // The carry starts through the RPC with Bea's PhotonView. Three frames later the carry
        // reward shows as sprint and extraStamina 0.5.
        fire.photonView.RPC("RPCA_StartCarry", RpcTarget.All, bea.photonView);
        host.Frames(3);
        Assert.True(fire.refs.afflictions.HasAfflictionType(Peak.Afflictions.Affliction.AfflictionType.FasterBoi, out _));
        Assert.Equal(0.5f, fire.data.extraStamina, 3);

        // 温暖臂膀：背人时每 1 秒双方损伤 -0.025
        host.Frames(10);
        // Bea started at injury 1.0, so any value below that shows a carry tick healed her.
        Assert.True(Status(bea, S.Injury) < 1f);

        // 尽职尽责：有人死亡石化 +0.15；复活后 60 秒冷却内再死不再加
        bea.photonView.RPC("RPCA_Die", RpcTarget.All);
        host.Frames(6);
        // The death adds 0.15 petrify, which petrifyAmount holds as 15.
        Assert.Equal(15, fire.data.petrifyAmount);
        bea.photonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, fire.transform.position, true, 0);
        host.Frames(6);
        Assert.False(bea.data.dead);
        // Bea is revived and dies again inside the 60 s cooldown, so petrifyAmount stays at 15.
        bea.photonView.RPC("RPCA_Die", RpcTarget.All);
        host.Frames(6);
        Assert.Equal(15, fire.data.petrifyAmount);
        Assert.True(host.Logged("传送到昏迷的 Bea 处") && host.Logged("背起昏迷的 Bea") && host.Logged("温暖臂膀：Fire")
            && host.Logged("尽职尽责：Fire"));
    }

    [Fact]
    public void C22_Narcissist_CurseAndSunscreens_SunscreenEaten_RefilledNextLevel()
    {
        Host host = TestHost.Load("Narc").OnlyClass("Narcissist");
        host.EnterLevel().Frames(3);
        Character narc = host.Characters[0];
        // The Narcissist curse of 0.1 is in place and every item slot holds Sunscreen.
        Assert.Equal(0.1f, Status(narc, S.Curse), 3);
        Assert.All(narc.player.itemSlots, s => Assert.Equal("Sunscreen", s.ToString()));

        // 吃下防晒：获得防晒状态 +0.2，用完一瓶 +0.3 额外体力与石化 +0.1
        Spawn("Sunscreen", narc).Consume(narc.photonView.ViewID);
        // The status bonus of 0.2 plus 0.3 for the used-up bottle gives 0.5 stamina. The 0.1
        // petrify reads as petrifyAmount 10.
        Assert.Equal(0.5f, narc.data.extraStamina, 3);
        Assert.Equal(10, narc.data.petrifyAmount);

        // 化妆盒每关刷新：进入下一段后物品栏再被防晒覆盖
        narc.player.EmptySlot(0);
        // Slot 0 is emptied first, so its refill after GoToSegment(1) proves the kit was handed
        // out again.
        host.Frames(80);
        Object.FindFirstObjectByType<MapHandler>().GoToSegment(1);
        host.Frames(3);
        Assert.Equal("Sunscreen", narc.player.itemSlots[0].ToString());
        Assert.True(host.Logged("精致：Narc 诅咒+0.1") && host.Logged("获得防晒状态，额外体力+20")
            && host.Logged("用完 1 瓶防晒喷雾，额外体力+30、石化+10"));
    }

    [Fact]
    public void C23_LoneWolf_NoKit_DrowsyInCompany_StaminaAloneAfterDeath()
    {
        Host host = TestHost.Load("Wolf", "Bea").OnlyClass("LoneWolf");
        // Both intervals are cut to 1 s. The checks below need Bea to start within 15 m of Wolf.
        ModConfig.LoneWolf.SoloIntervalSeconds.Value = 1f;
        ModConfig.LoneWolf.NearbyDrowsyInterval.Value = 1f;
        host.EnterLevel().Frames(3);
        Character wolf = host.Characters[0], bea = host.Characters[1];
        Assert.Contains(GUI.DrawnText, t => t != null && t.Contains("Wolf 的职业：独狼"));
        // The LoneWolf starts the level with no curse at all.
        Assert.Equal(0f, Status(wolf, S.Curse));

        // 同伴：Bea 在 15 米内，每秒困倦 +0.025，不得独行体力
        host.Frames(10);
        // Ten frames with Bea nearby give one 0.025 drowsy step and no solo stamina.
        Assert.Equal(0.025f, Status(wolf, S.Drowsy), 3);
        Assert.Equal(0f, wolf.data.extraStamina);

        // Bea 死亡后 50 米内无活人：每秒额外体力 +0.10，困倦不再上升
        bea.photonView.RPC("RPCA_Die", RpcTarget.All);
        // Once Bea is dead, no living player is within 50 m. Ten frames then give one 0.10 stamina
        // step, and drowsiness stays at 0.025.
        host.Frames(10);
        Assert.Equal(0.1f, wolf.data.extraStamina, 3);
        Assert.Equal(0.025f, Status(wolf, S.Drowsy), 3);
        Assert.True(host.Logged("米内有玩家，困倦+2.5") && host.Logged("米内无人，额外体力+10"));
    }

    [Fact]
    public void C24_Gunner_LevelCannon_TimedCannon_InjuryGivesDynamiteInSlotThenHand()
    {
        Host host = TestHost.Load("Gun").OnlyClass("Gunner");
        ModConfig.Gunner.CannonIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(3);
        Character gun = host.Characters[0];
        Assert.Equal("ScoutCannonItem", gun.player.itemSlots[0].ToString());

        host.Frames(10);
        // The level cannon sits in slot 0 and the timed one lands in slot 1.
        Assert.Equal("ScoutCannonItem", gun.player.itemSlots[1].ToString());

        // 炸膛：吃下带刺浆果受伤，下一次轮询炸药放入空物品栏；物品栏全满时才塞入主手
        Spawn("Prickleberry_Red", gun).Consume(gun.photonView.ViewID);
        // The berry's injury, logged as 0 → 5 in hundredths, earns a Dynamite on the next poll. It
        // goes to slot 2, the first empty slot, and the hand stays empty.
        host.Frames(6);
        Assert.Equal("Dynamite", gun.player.itemSlots[2].ToString());
        Assert.Null(gun.data.currentItem);
        Spawn("Prickleberry_Red", gun).Consume(gun.photonView.ViewID);
        host.Frames(6);
        // With slots 0 to 2 taken by two cannons and the first Dynamite, the second Dynamite goes
        // into the hand. Its name carries the "(Clone)" suffix of an instantiated prefab.
        Assert.NotNull(gun.data.currentItem);
        Assert.Equal("Dynamite(Clone)", gun.data.currentItem.name);
        Assert.True(host.Logged("本层获得 1 个童子军大炮") && host.Logged("定时获得 1 个童子军大炮") && host.Logged("炸膛：Gun 受到损伤（0 → 5）"));
    }

    /// <summary>
    /// Spawns the named item for the character and equips it through RPCA_Equip by its ViewID.
    /// Returns that instance so a test can cook or eat the same object.
    /// </summary>
    private static Item Hold(Character c, string name)
    {
        Item item = Spawn(name, c);
        c.photonView.RPC("RPCA_Equip", RpcTarget.All, item.photonView.ViewID);
        return item;
    }

    /// <summary>
    /// Calls FinishCooking directly, with no cook time. Each call counts as one cook, as
    /// CookedAmount reaching 2 after two calls shows.
    /// </summary>
    private static void Cook(Item item) => item.GetComponent<ItemCooking>().FinishCooking();
}
