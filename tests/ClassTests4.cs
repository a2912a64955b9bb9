// Classes C25-C31 end to end through Plugin on the host stand-in.
using System.Linq;
using Photon.Pun;
using RollOfTheScout;
using UnityEngine;
using Xunit;
using static TestHost;
using S = CharacterAfflictions.STATUSTYPE;

/// <summary>
/// Each test forces a class, shortens its intervals and runs frames. It then asserts statuses,
/// stamina, slots, class assignment and log substrings.
/// </summary>
public class ClassTests4
{
    [Fact]
    public void C25_Band_FrailCurse_InstrumentAndResonance_BugleBlowAura()
    {
        // Load() gets no names, yet host.Characters[1] is used below, so the default set holds
        // more than one player. With MaxPlayers 0 every one of them becomes a Band member, as the
        // curse check on all characters shows.
        Host host = TestHost.Load().OnlyClass("Band");
        ModConfig.Band.MaxPlayers.Value = 0;
        ModConfig.Band.TransferEnabled.Value = false;
        ModConfig.Band.InstrumentIntervalSeconds.Value = 1f;
        ModConfig.Band.GroupIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(3);
        Character band = host.Characters[0], bea = host.Characters[1];
        Assert.All(host.Characters, c => Assert.Equal(0.2f, Status(c, S.Curse), 3));
        Assert.True(host.Logged("体弱："));

        // 乐器 / 乐队：号角在物品栏 +0.10，两名同伴共鸣 +0.10 额外体力、困倦 -0.2
        HostApi.GiveItemToInventorySlots(band, "Bugle_Scoutmaster Variant", out _);
        // Drowsy starts at 0.3 so the resonance relief shows. Twelve frames then give +0.10 for
        // the bugle and +0.10 for two companions (stamina 0.2), and drowsiness falls to 0.3 − 0.2
        // = 0.1.
        band.refs.afflictions.SetStatus(S.Drowsy, 0.3f);
        host.Frames(12);
        Assert.Equal(0.2f, band.data.extraStamina, 3);
        Assert.Equal(0.1f, Status(band, S.Drowsy), 3);
        Assert.True(host.Logged("号角×1") && host.Logged("附近有 2 名乐队成员"));

        // 演奏：手持小号吹响，半径（15 + 共鸣 4 米）内的他人 +0.10 额外体力；第 3 次吹响自身困倦 +0.05
        ModConfig.Band.InstrumentIntervalSeconds.Value = 0f;
        ModConfig.Band.GroupIntervalSeconds.Value = 0f;
        // Bea is also a Band member with stamina from her own ticks, so her gain is measured from
        // this snapshot.
        float beaBefore = bea.data.extraStamina;
        HostApi.GiveItemForceHold(band, "Bugle", out Item bugle);
        // Three blows in a row, with no frames between, give Bea +0.10 once, not three times. The
        // third blow adds 0.05 drowsiness, 0.1 → 0.15. The logged radius of 19 is 15 plus 4 for
        // resonance.
        for (int i = 0; i < 3; i++) bugle.photonView.RPC("RPC_StartBlowing", RpcTarget.All);
        Assert.Equal(beaBefore + 0.1f, bea.data.extraStamina, 3);
        Assert.Equal(0.15f, Status(band, S.Drowsy), 3);
        Assert.True(host.Logged("吹响小号，半径 19 米内 2 名玩家") && host.Logged("累计吹响 3 次"));
    }

    [Fact]
    public void C26_MilesSoul_LockedCurse_GemPickupAndUse_SoulFreed()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("MilesSoul");
        ModConfig.MilesSoul.RuleZeroNearbyInterval.Value = 1f;
        host.EnterLevel().Frames(3);
        Character miles = host.Characters[0], bea = host.Characters[1];
        Assert.Equal(0.15f, Status(miles, S.Curse), 3);   // 初始 0.10 + 本层 0.05

        // 众魂阻挠：外部降低诅咒被恢复；零号守则：半径内 1 名玩家 +0.025 额外体力
        miles.refs.afflictions.SetStatus(S.Curse, 0.05f);
        // A curse lowered to 0.05 from outside is put back to the locked 0.15 within twelve
        // frames. One player in range gives 0.025 stamina.
        host.Frames(12);
        Assert.Equal(0.15f, Status(miles, S.Curse), 3);
        Assert.Equal(0.025f, miles.data.extraStamina, 3);
        Assert.True(host.Logged("已强制恢复") && host.Logged("半径 15 米内有 1 名玩家"));

        // 封印之力：首次拾取童军的毅力，诅咒 -0.05（锁定值同步下调）
        Spawn("Amulet_Healing", miles).RequestPickup(miles.photonView);
        // The pickup lands in slot 0 and lowers the curse once: 0.15 − 0.05 = 0.1.
        host.Frames(40);
        Assert.Equal("Amulet_Healing", miles.player.itemSlots[0].ToString());
        Assert.Equal(0.1f, Status(miles, S.Curse), 3);

        // 童军的毅力：手持开启宝石（ToggleGem 与 SetGemActive 两路报告只算一次）：饥饿 -0.1，0.35 秒后石化 -10
        miles.refs.afflictions.SetStatus(S.Hunger, 0.3f);
        // Hunger and Petrify start at 0.3 so the gem's effects show: hunger 0.3 − 0.1 = 0.2, and
        // petrify 30 → 20 in petrifyAmount's hundredths.
        miles.refs.afflictions.SetStatus(S.Petrify, 0.3f);
        HostApi.GiveItemForceHold(miles, "Amulet_Healing", out Item gem);
        // A single hunger step after one toggle proves the gem counts once, though both ToggleGem
        // and SetGemActive report it.
        gem.GetComponent<Peak.AmuletBase>().ToggleGem();
        host.Frames(6);
        Assert.Equal(0.2f, Status(miles, S.Hunger), 3);
        Assert.Equal(20, miles.data.petrifyAmount);
        Assert.True(host.Logged("童军的毅力：Host 自用") && host.Logged("石化 30 → 20"));

        // 零号守则：Bea 昏迷 → 残魂喝无敌奶并传送过去；把毅力喂给昏迷的 Bea：额外体力 +0.2，Bea 吃下后损伤 -0.25
        bea.refs.afflictions.SetStatus(S.Injury, 1f);
        // Injury 1.0 downs Bea, and three frames are enough for the Rule Zero teleport to be
        // logged.
        host.Frames(3);
        Assert.True(host.Logged("零号守则：Bea 昏迷，Host 获得无敌并传送至其身边"));
        // Stamina is read just before the feed because timed ticks keep adding to it, which lets
        // the +0.2 be checked exactly.
        float stamina = miles.data.extraStamina;
        gem.FeedToFriend();
        Assert.Equal(stamina + 0.2f, miles.data.extraStamina, 3);
        // After twelve frames Bea has eaten the gem: injury 1.0 − 0.25 = 0.75.
        host.Frames(12);
        Assert.Equal(0.75f, Status(bea, S.Injury), 3);
        Assert.True(host.Logged("喂给昏迷队友 → 零号守则"));

        // 童军的盛情：开启复制宝石，第 1 格的毅力复制进空格：饥饿 -0.1；物品栏全满时复制失败，无效果
        miles.refs.afflictions.SetStatus(S.Hunger, 0.3f);
        // Hunger is reset to 0.3. The clone gem in hand copies the Amulet_Healing in slot 0 into
        // empty slot 1, and the copy takes hunger to 0.2.
        HostApi.GiveItemForceHold(miles, "Amulet_Clone", out Item clone);
        Peak.AmuletBase cloneGem = clone.GetComponent<Peak.AmuletBase>();
        cloneGem.ToggleGem();
        host.Frames(6);
        Assert.Equal("Amulet_Healing", miles.player.itemSlots[1].ToString());
        Assert.Equal(0.2f, Status(miles, S.Hunger), 3);
        // RopeSpool takes slot 2 and fills the slots. Toggling twice turns the gem off and on
        // again, but the copy fails, hunger stays 0.2 and the success line appears only once.
        HostApi.GiveItemToInventorySlots(miles, "RopeSpool", out _);
        cloneGem.ToggleGem();
        cloneGem.ToggleGem();
        host.Frames(6);
        Assert.Equal(0.2f, Status(miles, S.Hunger), 3);
        Assert.Single(host.Lines, l => l.Contains("童军的盛情：Host 成功复制物品"));

        // 封印解放：童军领队的灵魂被解放，全场清负面 +0.5 额外体力，诅咒不再被锁回
        Object.FindFirstObjectByType<ScoutmasterSoul>().photonView.RPC("RPCA_FreeSoul", RpcTarget.All, 1);
        // Freeing the soul with argument 1 clears curse, hunger and petrify, whose sum must be 0,
        // and gives Bea exactly 0.5 stamina.
        host.Frames(12);
        Assert.Equal(0f, Status(miles, S.Curse) + Status(miles, S.Hunger) + Status(miles, S.Petrify));
        Assert.Equal(0.5f, bea.data.extraStamina, 3);
        Assert.True(host.Logged("封印解放：童军领队的灵魂已解放"));
    }

    [Fact]
    public void C27_Qu_Blockchain_DecomposerPickup_WormPoison()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Qu");
        // MaxPlayers 1 limits the starting Qu to the first player, so Bea starts as
        // ClassType.None.
        ModConfig.Qu.MaxPlayers.Value = 1;
        ModConfig.Qu.BlockchainInterval.Value = 1f;
        ModConfig.Qu.ManyQuTriggerCount.Value = 2;
        host.EnterLevel().Frames(3);
        Character qu = host.Characters[0], bea = host.Characters[1];
        Assert.Equal(ClassType.Qu, HostClassManager.Instance.GetClassOf(qu));
        Assert.Equal(ClassType.None, HostClassManager.Instance.GetClassOf(bea));

        // 区块链：区清空自身孢子；半径内孢子过量的 Bea 被转职成区，全场区各得一只早起虫儿
        qu.refs.afflictions.SetStatus(S.Spores, 0.3f);
        // The Qu at 0.3 spores is cleared to 0, while Bea at 0.6 counts as overdosed. She becomes
        // a Qu, and both Qu then hold an EarlyWorm in slot 0.
        bea.refs.afflictions.SetStatus(S.Spores, 0.6f);
        host.Frames(10);
        Assert.Equal(0f, Status(qu, S.Spores));
        Assert.Equal(ClassType.Qu, HostClassManager.Instance.GetClassOf(bea));
        Assert.All(host.Characters, c => Assert.Equal("EarlyWorm", c.player.itemSlots[0].ToString()));
        Assert.True(host.Logged("区块链：Bea 孢子过量"));

        // 分解者：拾取物品池里的柴火直接消失、饥饿 -0.05；第 2 次分解（好多区）再得一只虫儿
        qu.refs.afflictions.SetStatus(S.Hunger, 0.5f);
        // Both FireWood pickups are decomposed at once, with no frames between: hunger 0.5 − 2 ×
        // 0.05 = 0.4. ManyQuTriggerCount 2 makes the second one grant a worm into slot 1, and slot
        // 2 stays empty because no firewood is kept.
        for (int i = 0; i < 2; i++) Spawn("FireWood", qu).RequestPickup(qu.photonView);
        Assert.Equal(0.4f, Status(qu, S.Hunger), 3);
        Assert.Equal("EarlyWorm", qu.player.itemSlots[1].ToString());
        Assert.True(qu.player.itemSlots[2].IsEmpty());
        Assert.True(host.Logged("分解者：Host 拾取的 FireWood 被直接分解了") && host.Logged("好多区（第 2 次分解）"));

        // 区毒不食子：区吃早起虫儿，诅咒 +0.1
        Spawn("EarlyWorm", qu).Consume(qu.photonView.ViewID);
        // The Qu eating its own EarlyWorm gains 0.1 curse.
        Assert.Equal(0.1f, Status(qu, S.Curse), 3);
    }

    [Fact]
    public void C28_Astronaut_Balloons_Nasa_FlyPickup_SpaceFoodPoisonOnce()
    {
        Host host = TestHost.Load("Host").OnlyClass("Astronaut");
        ModConfig.Astronaut.FloatIntervalSeconds.Value = 1f;
        ModConfig.Astronaut.NasaIntervalSeconds.Value = 1f;
        // FlyRocketpackChance is set to 1 for the torch check below, which expects a Rocketpack.
        ModConfig.Astronaut.FlyRocketpackChance.Value = 1f;
        host.EnterLevel().Frames(3);
        Character astro = host.Characters[0];
        // Two balloons are tied on entering the level.
        Assert.Equal(2, astro.refs.balloons.tiedBalloons.Count);
        Assert.True(host.Logged("轻飘飘·开局：Host 身上绑了 2 只气球"));

        // 轻飘飘：每秒再绑 2 只；NASA：每秒炎热 / 寒冷各 -0.05
        astro.refs.afflictions.SetStatus(S.Hot, 0.2f);
        // Hot and Cold start at 0.2 so one NASA tick shows as 0.15 each. The same frames take the
        // balloons from 2 to 4.
        astro.refs.afflictions.SetStatus(S.Cold, 0.2f);
        host.Frames(9);
        Assert.Equal(4, astro.refs.balloons.tiedBalloons.Count);
        Assert.Equal(0.15f, Status(astro, S.Hot), 3);
        Assert.Equal(0.15f, Status(astro, S.Cold), 3);

        // 拾取：气球直接消失；火把变为脚下的火箭背包
        Spawn("Balloon", astro).RequestPickup(astro.photonView);
        // The Balloon vanishes instead of taking slot 0. The Torch is replaced by a
        // Rocketpack(Clone) found among the active scene items.
        Spawn("Torch", astro).RequestPickup(astro.photonView);
        host.Frames(1);
        Assert.True(astro.player.itemSlots[0].IsEmpty());
        Assert.Contains(Object.FindObjectsByType<Item>(FindObjectsInactive.Exclude, FindObjectsSortMode.None), i => i.name == "Rocketpack(Clone)");
        Assert.True(host.Logged("拾取的 Balloon 直接消失") && host.Logged("拾取的 Torch 变为 Rocketpack"));

        // 太空食品安全：吃非食物 +0.1 中毒，只算一次（食用补丁与全局食用事件两路报告）；食物不罚
        Spawn("Mandrake", astro).Consume(astro.photonView.ViewID);
        // Mandrake is not food, so poison goes 0 → 0.1. The Granola Bar is food and leaves it at
        // 0.1. The single log line shows the double report counted once.
        Assert.Equal(0.1f, Status(astro, S.Poison), 3);
        host.Frames(6);
        Spawn("Granola Bar", astro).Consume(astro.photonView.ViewID);
        Assert.Equal(0.1f, Status(astro, S.Poison), 3);
        Assert.Single(host.Lines, l => l.Contains("太空食品安全：Host"));

        // A roasted worm is allowed space food; a picked-up mushroom is food and stays as it is
        Item worm = Spawn("EarlyWorm", astro);
        // FinishCooking roasts the worm, and eating it leaves poison at 0.1. The mushroom pickup
        // keeps its item in slot 0, which the vanished balloon left empty.
        worm.GetComponent<ItemCooking>().FinishCooking();
        host.Frames(6);
        worm.Consume(astro.photonView.ViewID);
        Assert.Equal(0.1f, Status(astro, S.Poison), 3);
        Spawn("Mushroom Normie", astro).RequestPickup(astro.photonView);
        Assert.Equal("Mushroom Normie", astro.player.itemSlots[0].ToString());
    }

    [Fact]
    public void C29_Langwang_BerryGrant_BerrySprintFibrosisAddiction_StreakConverts()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Langwang");
        ModConfig.Langwang.MaxPlayers.Value = 1;
        ModConfig.Langwang.BerryIntervalSeconds.Value = 1f;
        // With PurpleBerryWeight 0 the grant is checked as Kingberry Green. With ConvertStreak 1,
        // a streak of 2 converts.
        ModConfig.Langwang.PurpleBerryWeight.Value = 0;
        ModConfig.Langwang.ConvertStreak.Value = 1;
        host.EnterLevel().Frames(3);
        Character lw = host.Characters[0], bea = host.Characters[1];
        Assert.Equal(ClassType.Langwang, HostClassManager.Instance.GetClassOf(lw));

        // 精品大果：每秒发 1 个青荔莓
        host.Frames(9);
        Assert.Equal("Kingberry Green", lw.player.itemSlots[0].ToString());
        // Bea is not a Langwang and gets no berry: her slot 0 has no prefab.
        Assert.Null(bea.player.itemSlots[0].prefab);

        // 吃青荔莓：加速（喂一次能量饮料）+ 纤维化损伤 +0.05；吃非荔莓：上瘾困倦 +0.3、损伤再 +0.05
        Spawn("Kingberry Green", lw).Consume(lw.photonView.ViewID);
        // The green berry gives the sprint and fibrosis injury of 0.05. The Granola Bar then adds
        // addiction drowsiness of 0.3 and injury 0.05 + 0.05 = 0.1.
        host.Frames(6);
        Assert.True(lw.refs.afflictions.HasAfflictionType(Peak.Afflictions.Affliction.AfflictionType.FasterBoi, out _));
        Assert.Equal(0.05f, Status(lw, S.Injury), 3);
        Spawn("Granola Bar", lw).Consume(lw.photonView.ViewID);
        Assert.Equal(0.3f, Status(lw, S.Drowsy), 3);
        Assert.Equal(0.1f, Status(lw, S.Injury), 3);
        Assert.True(host.Logged("上瘾：Host 食用非荔莓食物（Granola Bar）"));

        // 没吃的赶紧戒：Bea 连吃 2 个荔莓（> 1）被转职为榔王
        for (int i = 0; i < 2; i++) { Spawn("Kingberry Green", bea).Consume(bea.photonView.ViewID); host.Frames(6); }
        // Frames run between Bea's two berries, and her streak of 2 exceeds ConvertStreak 1.
        Assert.Equal(ClassType.Langwang, HostClassManager.Instance.GetClassOf(bea));
        Assert.True(host.Logged("没吃的赶紧戒：Bea 连续食用荔莓 2 次"));
    }

    [Fact]
    public void C30_Programmer_BugAndSoloClean_ExtraStaminaWrapsAtLimit()
    {
        Host host = TestHost.Load("Host").OnlyClass("Programmer");
        ModConfig.Programmer.BugIntervalSeconds.Value = 1f;
        // Scorpion and worm weights of 0 leave Bugfix as the bug the grant is checked for.
        ModConfig.Programmer.BugScorpionWeight.Value = 0;
        ModConfig.Programmer.BugWormWeight.Value = 0;
        ModConfig.Programmer.CheatCleanIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(12);
        Character prog = host.Characters[0];
        Assert.Equal(ClassType.Programmer, HostClassManager.Instance.GetClassOf(prog));

        // BUG：每秒得一只蜱虫、中毒 +0.1；开挂·无队友：同帧随机削减唯一的负面（中毒）-0.025
        Assert.Equal("Bugfix", prog.player.itemSlots[0].ToString());
        // Twelve frames give one bug tick and, on the same frame, one solo clean: poison 0.1 −
        // 0.025 = 0.075. The log prints 10 and 2.5 in hundredths.
        Assert.Equal(0.075f, Status(prog, S.Poison), 3);
        Assert.True(host.Logged("BUG：Host 获得 Bugfix，中毒+10") && host.Logged("随机削减「Poison」2.5 点"));

        // 溢出：游戏加额外体力越过上限 1.0 时取模；插件自己的加成先折算一次，补丁不再二次回绕
        prog.SetExtraStamina(0.95f);
        // 0.95 + 0.1 = 1.05 passes the 1.0 limit and is stored as 0.05. The plugin's own boost of
        // 0.98 then gives 1.03, stored as 0.03.
        prog.AddExtraStamina(0.1f);
        Assert.Equal(0.05f, prog.data.extraStamina, 3);
        HostApi.BoostExtraStamina(prog, 0.98f);
        Assert.Equal(0.03f, prog.data.extraStamina, 3);
    }

    [Fact]
    public void C30_Programmer_CopiedReductionUndoneAtNextCheck_PutsBackOnlyWhatItTook()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Programmer");
        ModConfig.Scout.Enabled.Value = true;
        ModConfig.General.RandomAssign.Value = false;
        ModConfig.Programmer.BugIntervalSeconds.Value = 0f;
        ModConfig.Programmer.CheatCopyIntervalSeconds.Value = 2f;
        host.EnterLevel().Frames(25);
        // With Scout enabled and RandomAssign off, the Programmer is found by class rather than by
        // index.
        Character prog = host.Characters.First(c => HostClassManager.Instance.GetClassOf(c) == ClassType.Programmer);
        Assert.True(host.Logged("随机效果【集体】"));

        // 集体 takes 2.5 injury and hunger off a programmer who has none; the next check undoes it.
        host.Frames(20);
        // The copied 集体 reduction found nothing to take from injury or hunger. Undoing it at the
        // next check puts nothing back, so both stay 0.
        Assert.True(host.Logged("开挂·复制清理（开挂·复制·下一次检测）"));
        Assert.Equal(0f, Status(prog, S.Injury));
        Assert.Equal(0f, Status(prog, S.Hunger));
    }

    [Fact]
    public void C31_ATacv_LevelRope_Silence_DropHurtsPickupHeals_UseDoesNot()
    {
        Host host = TestHost.Load("Host").OnlyClass("ATacv");
        ModConfig.ATacv.SilenceIntervalSeconds.Value = 2f;
        // The thirty-five frames must reach the rope grant and one silence check at the 2 s
        // interval.
        host.EnterLevel().Frames(35);
        Character at = host.Characters[0];
        Assert.Equal("RopeSpool", at.player.itemSlots[0].ToString());
        Assert.True(host.Logged("带妻出行：Host 本层获得 1 条绳索"));

        // 沉默者：检测时未讲话，额外体力 +0.15
        Assert.Equal(0.15f, at.data.extraStamina, 3);
        Assert.True(host.Logged("沉默者：Host 检测时未讲话"));
        at.GetComponent<AnimatedMouth>().isSpeaking = true;           // speaking: nothing more
        // Stamina must still be 0.15 after twenty frames with isSpeaking true.
        host.Frames(20);
        Assert.Equal(0.15f, at.data.extraStamina, 3);

        // 心痛：丢弃绳索（丢弃信号）损伤 +0.1；收编后宫：捡回 -0.1
        at.photonView.RPC("DropItemFromSlotRPC", RpcTarget.All, (byte)0);
        // Dropping slot 0 through DropItemFromSlotRPC sends the drop signal: injury 0 → 0.1.
        // Picking the dropped RopeSpool(Clone) back up returns it to 0.
        host.Frames(1);
        Assert.Equal(0.1f, Status(at, S.Injury), 3);
        Object.FindObjectsByType<Item>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .First(i => i.name == "RopeSpool(Clone)").RequestPickup(at.photonView);
        host.Frames(1);
        Assert.Equal(0f, Status(at, S.Injury), 3);

        // 仅纯丢弃：没有丢弃信号的减少（展开使用）不计损伤
        HostApi.RemoveItemsFromInventorySlots(at, "RopeSpool");
        // RemoveItemsFromInventorySlots lowers the rope count without a drop signal, so it is
        // judged a use and injury stays 0.
        host.Frames(1);
        Assert.Equal(0f, Status(at, S.Injury), 3);
        Assert.True(host.Logged("心痛：Host 丢弃 1 条绳索") && host.Logged("拾取 1 条绳索") && host.Logged("判定为使用事件"));
    }
}
