// Classes C9-C16 through Plugin on the host stand-in: start kit or statuses, a timed effect, an event hook.
using System.Linq;
using BepInEx.Configuration;
using Peak.Afflictions;
using Photon.Pun;
using RollOfTheScout;
using UnityEngine;
using Xunit;
using static TestHost;
using S = CharacterAfflictions.STATUSTYPE;

/// <summary>
/// Tests that pick among weighted random effects call OnlyWeight first, so exactly one effect can
/// fire and its numbers can be asserted.
/// </summary>
public class ClassTests2
{
    [Fact]
    public void C9_Savage_CleansesPoisonAndSpores_GetsBananas_HurtByUnnaturalFood()
    {
        Host host = TestHost.Load("Host").OnlyClass("Savage");
        ModConfig.Savage.CleanseIntervalSeconds.Value = 1f;
        ModConfig.Savage.BananaIntervalSeconds.Value = 1f;
        // The statuses are set straight after EnterLevel, before any frame is stepped.
        Character c = host.EnterLevel().Characters[0];
        c.refs.afflictions.SetStatus(S.Poison, 0.3f);
        c.refs.afflictions.SetStatus(S.Spores, 0.3f);
        host.Frames(12);
        Assert.Equal(ClassType.Savage, HostClassManager.Instance.GetClassOf(c));
        // One cleanse tick takes 0.025 from both poison and spores, 0.3 to 0.275.
        Assert.Equal(0.275f, Status(c, S.Poison), 3);
        Assert.Equal(0.275f, Status(c, S.Spores), 3);
        Assert.True(Has(c, "Berrynana Pink") && host.Logged("不拿拿：Host 获得 1 个Berrynana Pink。"));

        Spawn("Berrynana Yellow", c).Consume(c.photonView.ViewID);   // raw natural food: no harm
        Assert.Equal(0f, Status(c, S.Injury));
        Spawn("Antidote", c).Consume(c.photonView.ViewID);           // healing item
        // The Antidote counts as unnatural food and costs 0.05 injury, taking it from 0 to 0.05.
        Assert.Equal(0.05f, Status(c, S.Injury), 3);
        Assert.True(host.Logged("野性未泯：Host 食用了非自然食物"));
        // Once cooked, even a natural Berrynana counts as unnatural, so eating it adds another
        // 0.05 injury (0.05 to 0.1).
        Item cooked = Spawn("Berrynana Blue", c);
        cooked.GetComponent<ItemCooking>().FinishCooking();
        host.Frames(6);                                               // past the 0.5 s dedup window
        cooked.Consume(c.photonView.ViewID);
        Assert.Equal(0.1f, Status(c, S.Injury), 3);
    }

    [Fact]
    public void C10_Scout_StartsWithLuggage_CompanyHeals_AloneBleedsAfterCompanionDies()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Scout");
        ModConfig.Scout.SoloIntervalSeconds.Value = 1f;
        ModConfig.Scout.PeerInjuryIntervalSeconds.Value = 1f;
        ModConfig.Scout.PeerHungerIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(1);
        Character scout = host.Characters[0], bea = host.Characters[1];
        Assert.Equal(4, scout.player.backpackSlot.contents.Count(s => !s.IsEmpty()));
        Assert.True(host.Logged("行李：Host 开局装备了滑稽背包，内含 4 个物品"));
        scout.refs.afflictions.SetStatus(S.Injury, 0.3f);
        scout.refs.afflictions.SetStatus(S.Hunger, 0.3f);
        host.Frames(10);                                              // Bea 2 m away: companion tier
        // With a living companion near, both statuses drop by 0.025 to 0.275.
        Assert.Equal(0.275f, Status(scout, S.Injury), 3);
        Assert.Equal(0.275f, Status(scout, S.Hunger), 3);

        bea.photonView.RPC("RPCA_Die", RpcTarget.All);                // dead companions do not count
        host.Frames(10);
        // Once the scout is alone, the solo timer adds 0.025 back to each status, returning them
        // to 0.3.
        Assert.Equal(0.3f, Status(scout, S.Injury), 3);
        Assert.Equal(0.3f, Status(scout, S.Hunger), 3);
    }

    [Fact]
    public void C11_StandardBearer_GetsFlag_PlantCleansesAndPetrifies_BlessesEveryoneAfterDelay()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("StandardBearer");
        ModConfig.StandardBearer.EffectDelaySeconds.Value = 1f;
        // InvincibleWeight is left as the only nonzero weight, so the delayed blessing is always
        // invincibility.
        OnlyWeight(ModConfig.StandardBearer, "InvincibleWeight");
        host.EnterLevel().Frames(2);
        Character sb = host.Characters[0], bea = host.Characters[1];
        Assert.True(Has(sb, "Flag_Plantable_Checkpoint") && host.Logged("执旗：Host 本层获得 1 个检查点旗标。"));
        bea.refs.afflictions.SetStatus(S.Poison, 0.3f);
        bea.refs.afflictions.SetStatus(S.Curse, 0.2f);

        // The plant RPC uses the bearer's ViewID and acts within the call. Bea's poison is cleared
        // at once and the bearer gains 0.1 petrify.
        Spawn("Flag_Plantable_Checkpoint", sb).photonView.RPC("RPCA_Plant", RpcTarget.All, sb.photonView.ViewID);
        Assert.Equal(0f, Status(bea, S.Poison));
        Assert.Equal(0.2f, Status(bea, S.Curse), 3);                      // curse and petrify are kept
        Assert.Equal(0.1f, Status(sb, S.Petrify), 3);
        // Invincibility comes only after EffectDelaySeconds, so both living players are checked
        // for it after 15 frames.
        Assert.False(Invincible(bea));
        host.Frames(15);
        Assert.True(Invincible(sb) && Invincible(bea));
        Assert.True(host.Logged("执旗：Host 的插旗祝福已结算，作用 2 名存活玩家"));
    }

    [Fact]
    public void C12_Dancer_FrenzyBackflips_DanceForcesNeighbourAndGivesStamina()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Dancer");
        ModConfig.Dancer.FrenzyIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(12);
        Character dancer = host.Characters[0], bea = host.Characters[1];
        Assert.Equal(ClassType.Dancer, HostClassManager.Instance.GetClassOf(dancer));
        Assert.Equal("A_Scout_Emote_BackFlip", dancer.refs.animations.currentEmote);
        Assert.False(dancer.refs.animations.emoteSucceeded);          // a forced backflip always falls
        Assert.True(host.Logged("狂热舞者：强制 Host 后空翻"));

        // Playing the dance emote through RPCA_PlayRemove starts the cheer. Bea, within 10 m, is
        // forced into the same emote.
        dancer.photonView.RPC("RPCA_PlayRemove", RpcTarget.All, "A_Scout_Emote_Dance", true);
        Assert.Equal("A_Scout_Emote_Dance", bea.refs.animations.currentEmote);
        Assert.True(host.Logged("全场欢呼：Host 跳舞，半径 10 米内 1 名其他玩家被强制跳舞"));
        Assert.Equal(0.025f, bea.data.extraStamina, 3);               // a Dancer in range: the forced dancer gains too
        // For the dancer, only a lower bound of 0.025 is asserted.
        Assert.True(dancer.data.extraStamina >= 0.025f);
    }

    [Fact]
    public void C13_Veltavan_AvatarAndEggs_MemeEggConvertsOthers_SameClassHeals()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Veltavan");
        // MaxPlayers 1 limits the class to the host at level start, so Bea begins with
        // ClassType.None.
        ModConfig.Veltavan.MaxPlayers.Value = 1;
        ModConfig.Veltavan.AvatarSkin.Value = 2;
        ModConfig.Veltavan.ProductionEggIntervalSeconds.Value = 1f;
        ModConfig.Veltavan.ProductionStaminaIntervalSeconds.Value = 1f;
        ModConfig.Veltavan.AllSameIntervalSeconds.Value = 1f;
        host.EnterLevel().Frames(12);
        Character v = host.Characters[0], bea = host.Characters[1];
        Assert.Equal(2, CharacterCustomization.GetCustomizationData(v.photonView.Owner).currentSkin);
        Assert.True(host.Logged("化身：Host 装扮已套用为 皮肤2"));
        Assert.True(Has(v, "NestEgg") && host.Logged("生产：Host 获得 1 个NestEgg。"));
        // One production stamina tick gives 0.05 extra stamina.
        Assert.Equal(0.05f, v.data.extraStamina, 3);
        Assert.Equal(ClassType.None, HostClassManager.Instance.GetClassOf(bea));

        // GiveItemForceHold puts the egg in the Veltavan's hand. FeedToFriend then converts Bea,
        // checked 12 frames later.
        HostApi.GiveItemForceHold(v, "NestEgg", out Item egg);          // fed to Bea through the game's feed
        egg.FeedToFriend();
        host.Frames(12);
        Assert.Equal(ClassType.Veltavan, HostClassManager.Instance.GetClassOf(bea));
        Assert.True(host.Logged("模因污染：Bea 食用了「"));
        v.refs.afflictions.SetStatus(S.Injury, 0.5f);
        host.Frames(10);
        Assert.Equal(0.475f, Status(v, S.Injury), 3);                     // one other Veltavan in range

        // 喂喂喂：讲话时获得额外体力
        ModConfig.Veltavan.VoiceIntervalSeconds.Value = 1f;
        host.Frames(10);
        // With the voice timer at 1 s but isSpeaking false, ten frames log nothing. Only after
        // setting AnimatedMouth.isSpeaking does the voice line appear.
        Assert.False(host.Logged("喂喂喂："));
        v.GetComponent<AnimatedMouth>().isSpeaking = true;
        host.Frames(10);
        Assert.True(host.Logged("喂喂喂：Host 正在讲话"));
    }

    [Fact]
    public void C14_Saint_FastsEachLevel_TeachesAndRefills_InjuryKnocksDown()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Saint");
        ModConfig.Saint.PerfectionIntervalSeconds.Value = 1f;
        ModConfig.Saint.TeachIntervalSeconds.Value = 1f;
        host.EnterLevel();
        Character saint = host.Characters[0], bea = host.Characters[1];
        // Hunger is set after EnterLevel but before the first frame. Three frames later it reads
        // 0, so the level-entry fast runs within those frames.
        saint.refs.afflictions.SetStatus(S.Hunger, 0.6f);
        host.Frames(3);
        Assert.Equal(0f, Status(saint, S.Hunger));
        Assert.True(Invincible(saint) && host.Logged("辟谷养生：Host 进入新关卡，饥饿-100，并获得一次无敌"));
        host.Frames(10);
        // Perfection refills the Saint's extra stamina to 1. Teaching gives Bea 0.025 stamina and
        // 0.025 drowsy.
        Assert.Equal(1f, saint.data.extraStamina, 3);
        Assert.Equal(0.025f, bea.data.extraStamina, 3);
        Assert.Equal(0.025f, Status(bea, S.Drowsy), 3);

        host.Frames(11, 1f);                                          // the milk's invincibility runs out
        Assert.False(Invincible(saint));
        // Once invincibility is gone, any new injury pushes injury to 1 and leaves the Saint fully
        // passed out.
        saint.refs.afflictions.AddStatus(S.Injury, 0.1f);
        host.Frames(6);
        Assert.Equal(1f, Status(saint, S.Injury));
        Assert.True(saint.data.fullyPassedOut && host.Logged("跌落神坛：Host 受到损伤"));
    }

    [Fact]
    public void C15_Mage_GetsScrolls_HumanScrollPetrifiesThenEnlightens_SkeletonScrollCursesAndBleeds()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Mage");
        ModConfig.Mage.ScrollIntervalSeconds.Value = 1f;
        // ChainChance 0 together with a single nonzero weight fixes each scroll's outcome for the
        // assertions.
        ModConfig.Mage.ChainChance.Value = 0f;
        OnlyWeight(ModConfig.Mage, "WeightEnlighten");
        host.EnterLevel().Frames(12);
        Character mage = host.Characters[0], bea = host.Characters[1];
        Assert.True(Has(mage, "GuidebookPageScroll Variant"));

        Spawn("GuidebookPageScroll Variant", mage).Consume(mage.photonView.ViewID);
        // Reading a scroll as a human costs the mage 0.05 petrify at once.
        Assert.Equal(0.05f, Status(mage, S.Petrify), 3);
        Assert.Equal(0f, bea.data.extraStamina);                      // the effect waits 1 s
        host.Frames(11);
        Assert.Equal(0.5f, bea.data.extraStamina, 3);
        Assert.True(host.Logged("魔法卷轴·点化：Host 为半径 10 米内 1 名玩家额外体力+50"));

        OnlyWeight(ModConfig.Mage, "WeightBlood");
        // As a skeleton, the mage reads a scroll with only the blood weight left. Bea is the one
        // human in range and takes 0.1 injury.
        mage.data.SetSkeleton(true);
        Spawn("GuidebookPageScroll Variant", mage).Consume(mage.photonView.ViewID);
        host.Frames(2);
        Assert.Equal(0.1f, Status(mage, S.Curse), 3);                     // 5 for the scroll, 5 per human hit
        Assert.Equal(0.1f, Status(bea, S.Injury), 3);
        Assert.True(host.Logged("黑魔法·血祭：Host 影响 1 名人类玩家"));

        // 反噬：半径内每名玩家诅咒 +5、石化 +5
        OnlyWeight(ModConfig.Mage, "WeightBacklash");
        Spawn("GuidebookPageScroll Variant", mage).Consume(mage.photonView.ViewID);
        host.Frames(2);
        Assert.Equal(0.05f, Status(bea, S.Petrify), 3);
        Assert.Equal(0.05f, Status(bea, S.Curse), 3);
        // Backlash counts two players in 15 m, the mage and Bea. Bea goes from 0 to 0.05 petrify
        // and 0.05 curse.
        Assert.True(host.Logged("黑魔法·反噬：Host 使半径 15 米内 2 名玩家诅咒+5、石化+5"));
    }

    [Fact]
    public void C16_Challenger_StartsCursedWithHookAndGlider_HookingHurts_ReviveResetsCursePetrify()
    {
        Host host = TestHost.Load("Host", "Bea").OnlyClass("Challenger");
        host.EnterLevel().Frames(2);
        Character ch = host.Characters[0], bea = host.Characters[1];
        Assert.Equal(0.4f, Status(ch, S.Curse), 3);
        Assert.Equal(0.4f, Status(ch, S.Petrify), 3);
        Assert.True(Has(ch, "RescueHook_Infinite") && Has(ch, "Glider"));

        Item hook = Spawn("RescueHook_Infinite", ch);
        // The Challenger equips the hook before the hook RPC. Hooking Bea then adds 0.5 injury to
        // the Challenger itself.
        ch.GetComponent<CharacterItems>().RPCA_Equip(hook.photonView.ViewID);
        hook.photonView.RPC("RPCA_HookCharacter", RpcTarget.All, bea.photonView.ViewID);
        Assert.Equal(0.5f, Status(ch, S.Injury), 3);
        Assert.True(host.Logged("不屑：Host 用抓钩钩到了玩家，自身损伤 +50"));

        ch.photonView.RPC("RPCA_Die", RpcTarget.All);
        // The revive follows the death with no frames between, and the curse is already back at
        // 0.4 when asserted.
        ch.photonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, Vector3.zero, true, 0);
        Assert.Equal(0.4f, Status(ch, S.Curse), 3);
        Assert.Equal(0f, Status(ch, S.Petrify));                          // petrify is restored on the next 1.5 s check
        host.Frames(20);
        Assert.Equal(0.4f, Status(ch, S.Petrify), 3);
    }

    /// <summary>
    /// Searches the item slots, then the backpack contents. It skips empty slots and matches the
    /// prefab's GameObject name exactly.
    /// </summary>
    private static bool Has(Character c, string item) =>
        c.player.itemSlots.Concat(c.player.backpackSlot.contents).Any(s => !s.IsEmpty() && s.prefab.gameObject.name == item);

    private static bool Invincible(Character c) =>
        c.refs.afflictions.HasAfflictionType(Affliction.AfflictionType.Invincibility, out _);

    /// <summary>Every effect weight of a class section 0, except keep.</summary>
    private static void OnlyWeight(object section, string keep)
    {
        // Only ConfigEntry<int> properties are changed, and the property named exactly Weight is
        // left alone. The entry named by keep gets 10. For the Mage, keep WeightBlood gives
        // WeightBlood 10 and WeightEnlighten and WeightBacklash 0. A keep that matches no property
        // leaves every weight at 0.
        foreach (var p in section.GetType().GetProperties())
            if (p.Name.Contains("Weight") && p.Name != "Weight" && p.GetValue(section) is ConfigEntry<int> e)
                e.Value = p.Name == keep ? 10 : 0;
    }
}
