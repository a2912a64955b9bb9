// Stand-in for the game's item registry (ItemDatabase, a SingletonAsset): one data list of the item
// prefabs with id, name, tags and what the item does; the prefabs are inactive GameObjects that
// PhotonNetwork.Instantiate copies (see GameStandIn.SetUpLevel).
using System;
using System.Collections.Generic;
using Peak;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public partial class ItemDatabase : SingletonAsset<ItemDatabase>
{
    // name | tags | effects ("hunger X", "status TYPE X", "affl TYPE seconds", "cure", "mushroom",
    // "spawn PREFAB", "amulet", "healgem", "jumpgem", "clonegem", "bugle", "hook", "flag", "friend"). The item id is
    // the line number, from 1.
    static readonly string[] Data =
    {
        "Mushroom Glow|Mushroom|hunger 0.05",
        "Energy Drink|Food|hunger 0.05;affl FasterBoi 10",
        "Sports Drink|Food|hunger 0.05;status Drowsy -0.2",
        "FortifiedMilk|Food|hunger 0.1;affl Invincibility 10",
        "Lollipop|Food|hunger 0.05;affl InfiniteStamina 10",
        "Granola Bar|Food|hunger 0.3",
        "TrailMix|Food|hunger 0.3",
        "Marshmallow|Food|hunger 0.1;status Cold -0.1",
        "Glizzy|Food|hunger 0.3",
        "Airplane Food|Food|hunger 0.4",
        "ScoutCookies|Food|hunger 0.2",
        "ScoutCookies_Vanilla|Food|hunger 0.2",
        "Item_Coconut|Inedible|",
        "Item_Coconut_half||hunger 0.15",
        "Beehive|Inedible|",
        "Item_Honeycomb||hunger 0.2",
        "NestEgg||hunger 0.2;friend",
        "NestEgg_Raven||hunger 0.2",
        "Egg||hunger 0.2",
        "EggTurkey||hunger 0.3",
        "EarlyWorm||hunger 0.05",
        "FrogLegs||hunger 0.15",
        "Bugfix||hunger 0.05;status Poison 0.1",
        "Scorpion||hunger 0.05;status Poison 0.25",
        "Apple Berry Green|Berry|hunger 0.15",
        "Apple Berry Yellow|Berry|hunger 0.15",
        "Apple Berry Red|Berry|hunger 0.15",
        "Pepper Berry|Berry|hunger 0.1;status Cold -0.2",
        "Berrynana Pink|Berry|hunger 0.2",
        "Berrynana Yellow|Berry|hunger 0.2",
        "Berrynana Blue|Berry|hunger 0.2",
        "Berrynana Brown|Berry|hunger 0.2",
        "Berrynana Peel Pink Variant|Inedible|",
        "Berrynana Peel Blue Variant|Inedible|",
        "Berrynana Peel Brown Variant|Inedible|",
        "Berrynana Peel Yellow|Inedible|",
        "Clusterberry Black|Berry|hunger 0.1;status Poison 0.1",
        "Clusterberry Yellow|Berry|hunger 0.1",
        "Clusterberry Red|Berry|hunger 0.1",
        "Kingberry Green|Berry|hunger 0.3",
        "Kingberry Purple|Berry|hunger 0.3",
        "SmallKingberry|Berry|hunger 0.1",
        "Prickleberry_Gold|Berry|hunger 0.15;status Injury 0.05",
        "Prickleberry_Red|Berry|hunger 0.15;status Injury 0.05",
        "Winterberry Orange|Berry|hunger 0.15;status Hot -0.1",
        "Winterberry Yellow|Berry|hunger 0.15;status Hot -0.1",
        "Napberry|Berry|hunger 0.2;status Drowsy 0.5",
        "Mushroom Chubby|Mushroom|hunger 0.15",
        "Mushroom Cluster|Mushroom|hunger 0.1",
        "Mushroom Cluster Poison|Mushroom|hunger 0.1;status Poison 0.3",
        "Mushroom Lace|Mushroom|hunger 0.1",
        "Mushroom Lace Poison|Mushroom|hunger 0.1;status Poison 0.3",
        "Mushroom Normie|Mushroom|hunger 0.1",
        "Mushroom Normie Poison|Mushroom|hunger 0.1;status Poison 0.3",
        "Shroomberry_Blue|Mushroom|hunger 0.1;mushroom",
        "Shroomberry_Green|Mushroom|hunger 0.1;mushroom",
        "Shroomberry_Purple|Mushroom|hunger 0.1;mushroom",
        "Shroomberry_Red|Mushroom|hunger 0.1;mushroom",
        "Shroomberry_Yellow|Mushroom|hunger 0.1;mushroom",
        "BounceShroom|Mushroom|",
        "ShelfShroom|Mushroom|",
        "CloudFungus|Mushroom|",
        "WarpFungus|Mushroom|",
        "HealingPuffShroom|Mushroom,Healing|status Injury -0.2",
        "Mandrake||status Drowsy 0.3",
        "CactusBall||status Thorns 0.1",
        "MagicBean||",
        "Bandages|Healing|status Injury -0.25;friend",
        "FirstAidKit|Healing|status Injury -0.6;friend",
        "MedicinalRoot|Healing|status Injury -0.15",
        "Antidote|Healing|status Poison -0.5;friend",
        "Cure-All|Healing,Mystical|cure;friend",
        "HealingDart Variant|Healing|status Injury -0.3",
        "Sunscreen||affl Sunscreen 60",
        "RopeSpool||",
        "Anti-Rope Spool|Mystical|",
        "RopeShooterAnti|Mystical|",
        "ClimbingSpike||",
        "ClimbingChalk|Mystical|",
        "ChainShooter||",
        "RescueHook||hook",
        "RescueHook_Infinite||hook",
        "Glider||",
        "Backpack||",
        "Jetpack||",
        "Rocketpack||",
        "Balloon||",
        "BalloonBunch||",
        "Flare||",
        "Torch||",
        "FireWood||",
        "Lantern||",
        "Lantern_Faerie|Mystical|",
        "Dynamite||",
        "ScoutCannonItem||",
        "PortableStovetopItem||",
        "Flag_Plantable_Checkpoint||flag",
        "Bugle||bugle",
        "Bugle_Scoutmaster Variant||bugle",
        "Bugle_Magic|Mystical|bugle",
        "Guidebook||",
        "GuidebookPage||",
        "GuidebookPage_0_Intro||",
        "GuidebookPageScroll Variant||",
        "BookOfBones|Mystical|",
        "PandorasBox|Mystical|",
        "ScoutEffigy|Mystical|",
        "RitualDagger|Mystical|",
        "AntiZooka|Mystical|spawn AntiSphere",
        "AncientIdol|Mystical|",
        "Cursed Skull|Mystical|",
        "Strange Gem||",
        "ScoutsHonor||",
        "Amulet_Healing||amulet;healgem;friend",
        "Amulet_SuperJump||amulet;jumpgem",
        "Amulet_Clone||amulet;clonegem",
        "Amulet_InfiniteStamina||amulet;affl InfiniteStamina 10",
    };

    public List<Item> Objects = new List<Item>();
    readonly Dictionary<ushort, Item> byId = new Dictionary<ushort, Item>();
    readonly Dictionary<string, Item> byName = new Dictionary<string, Item>();

    /// <summary>Read by reflection as a static member of ItemDatabase itself.</summary>
    public static new ItemDatabase Instance => SingletonAsset<ItemDatabase>.Instance;

    void OnEnable()
    {
        for (ushort id = 1; id <= Data.Length; id++)
        {
            Item item = Build(id);
            Objects.Add(item);
            byId[id] = item;
            byName[item.name] = item;
        }
    }

    void OnDestroy()
    {
        foreach (Item item in Objects) if (item != null) Destroy(item.gameObject);
    }

    /// <summary>A new inactive copy of the item with that id, built from its data line.</summary>
    internal static Item Build(ushort id)
    {
        string[] f = Data[id - 1].Split('|');
        string tags = f[1], effects = f[2];
        var go = new GameObject(f[0]);
        go.SetActive(false);
        go.AddComponent<PhotonView>();
        Item item = go.AddComponent<Item>();
        item.itemID = id;
        foreach (string tag in tags.Split(',', StringSplitOptions.RemoveEmptyEntries))
            item.itemTags |= (Item.ItemTags)Enum.Parse(typeof(Item.ItemTags), tag);
        go.AddComponent<ItemCooking>();
        foreach (string effect in effects.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] a = effect.Split(' ');
            switch (a[0])
            {
                case "hunger": go.AddComponent<Action_RestoreHunger>().restoreHungerAmount = F(a[1]); break;
                case "status":
                    var s = go.AddComponent<Action_ModifyStatus>();
                    s.statusType = (CharacterAfflictions.STATUSTYPE)Enum.Parse(typeof(CharacterAfflictions.STATUSTYPE), a[1]);
                    s.changeAmount = F(a[2]);
                    break;
                case "affl":
                    var af = go.AddComponent<Action_ApplyAffliction>();
                    af.afflictionType = (Affliction.AfflictionType)Enum.Parse(typeof(Affliction.AfflictionType), a[1]);
                    af.time = F(a[2]);
                    break;
                case "cure": go.AddComponent<Action_ClearAllStatus>(); break;
                case "mushroom": go.AddComponent<Action_RandomMushroomEffect>(); break;
                case "spawn": go.AddComponent<Action_RaycastSpawnSomething>().prefabToSpawn = GameStandIn.BuildWorldObject(a[1], true); break;
                case "amulet": go.AddComponent<AmuletBase>(); break;
                case "healgem": go.AddComponent<Action_HealingGem>(); break;
                case "jumpgem": go.AddComponent<Action_SuperJumpAmulet>(); break;
                case "clonegem": go.AddComponent<CloneGem>(); break;
                case "bugle": go.AddComponent<Bugle>(); break;
                case "hook": go.AddComponent<RescueHook>(); break;
                case "flag": go.AddComponent<CheckpointFlag>(); break;
                case "friend": item.canUseOnFriend = true; break;
            }
        }
        return item;
    }

    static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

    public static bool TryGetItem(ushort itemID, out Item item) => Instance.byId.TryGetValue(itemID, out item) && item != null;

    public static bool TryGetItem(string prefabName, out Item item)
    {
        item = null;
        return prefabName != null && Instance.byName.TryGetValue(prefabName, out item) && item != null;
    }
}
