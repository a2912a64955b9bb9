/*
 * Declares and binds the settings for two roles, ScoutConfig under "童军" and QuConfig under "区",
 * each through ModConfig.BindL in its own Initialize. ScoutConfig covers a starting backpack
 * filled from a name pool and three proximity tiers (alone, with peers, with allies) that either
 * add injury and hunger or remove them on separate timers. QuConfig covers forced slips while
 * climbing, a worm at death, disposal of picked-up items for hunger, spore spreading and
 * conversion of nearby players, stack-based hunger and stamina bonuses with speed and
 * infinite-stamina thresholds, and curse from eating worms. In both classes every property is null
 * until Initialize(config) has run.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {

    /// <summary>
    /// 童军：【行李】开局随机物资背包；【集体】按身边同伴分三档：独行流血与饥饿、有同伴减伤减饥饿、
    /// 身边有童军或领袖（战友）时减得更多。各项在 Initialize 绑定前为 null。
    /// </summary>
    public class ScoutConfig {
        /// <summary>
        /// Same four assignment entries as the other roles, bound first in Initialize.
        /// </summary>
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        // 【行李】
        public ConfigEntry<bool> LuggageEnabled { get; private set; }
        /// <summary>
        /// A prefab name string; the pool items are meant to go inside this backpack.
        /// </summary>
        public ConfigEntry<string> LuggageBackpack { get; private set; }
        /// <summary>
        /// The default pool holds ten names, so the default count of 4 distinct picks always fits
        /// within it.
        /// </summary>
        public ConfigEntry<int> LuggageItemCount { get; private set; }
        public ConfigEntry<string> LuggageItemPool { get; private set; }

        // 【集体】
        public ConfigEntry<float> GroupRadius { get; private set; }
        /// <summary>
        /// Each tier has its own interval entries, and a zero interval turns off only that one
        /// timer, leaving the other tiers running.
        /// </summary>
        public ConfigEntry<float> SoloIntervalSeconds { get; private set; }
        public ConfigEntry<float> SoloInjury { get; private set; }
        public ConfigEntry<float> SoloHunger { get; private set; }
        /// <summary>
        /// Injury and hunger use separate intervals within a tier, so they can tick out of step or
        /// be switched off one at a time.
        /// </summary>
        public ConfigEntry<float> PeerInjuryIntervalSeconds { get; private set; }
        public ConfigEntry<float> PeerInjuryReduce { get; private set; }
        public ConfigEntry<float> PeerHungerIntervalSeconds { get; private set; }
        public ConfigEntry<float> PeerHungerReduce { get; private set; }
        public ConfigEntry<float> AllyInjuryIntervalSeconds { get; private set; }
        public ConfigEntry<float> AllyInjuryReduce { get; private set; }
        public ConfigEntry<float> AllyHungerIntervalSeconds { get; private set; }
        public ConfigEntry<float> AllyHungerReduce { get; private set; }

        /// <summary>
        /// Must run before any Scout property is read; each entry is assigned only here.
        /// </summary>
        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "童军", "启用职业", true, "是否启用童军职业。");
            MaxPlayers = ModConfig.BindL(config, "童军", "最大人数", 1,  "童军最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "童军", "最小人数", 0,  "童军最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "童军", "抽取权重", 10, "随机分配时童军被抽中的权重。");

            LuggageEnabled   = ModConfig.BindL(config, "童军", "行李-启用", true, "【行李】开局是否为童军装备一只装有随机物资的背包。默认 true。");
            LuggageBackpack  = ModConfig.BindL(config, "童军", "行李-背包", "Backpack", "【行李】装备的背包预制体名。默认 Backpack。");
            LuggageItemCount = ModConfig.BindL(config, "童军", "行李-物品数", 4, "【行李】背包内装入几件物品（0~4），从下方物品池中不重复抽取。");
            // Names such as Energy Drink contain spaces, so the pool is separated by commas alone.
            LuggageItemPool  = ModConfig.BindL(config, "童军", "行李-物品池",
                "Bandages,FirstAidKit,Energy Drink,FortifiedMilk,RopeSpool,ClimbingSpike,Lantern,Torch,TrailMix,Marshmallow",
                "【行李】候选物资（英文逗号分隔的预制体名）。");

            // One radius decides all three tiers, so changing it moves the line between alone,
            // peer and ally at once.
            GroupRadius               = ModConfig.BindL(config, "童军", "集体-半径", 15f, "【集体】判定身边有无同伴的半径（米）。");
            SoloIntervalSeconds       = ModConfig.BindL(config, "童军", "独行-间隔", 5f, "【集体·独行】半径内没有其他玩家时，每隔多少秒结算一次（秒）。设为 0 关闭。");
            // At the defaults a lone scout gains 0.025 injury and 0.025 hunger every 5 s, which is
            // 0.3 of each per minute.
            SoloInjury                = ModConfig.BindL(config, "童军", "独行-损伤", 0.025f, "【集体·独行】每次增加的损伤（0.025 = 2.5 点）。");
            SoloHunger                = ModConfig.BindL(config, "童军", "独行-饥饿", 0.025f, "【集体·独行】每次增加的饥饿（0.025 = 2.5 点）。");
            PeerInjuryIntervalSeconds = ModConfig.BindL(config, "童军", "同伴-减伤间隔", 5f, "【集体·同伴】半径内有其他玩家（但没有童军或领袖）时，每隔多少秒减一次损伤（秒）。设为 0 关闭。");
            PeerInjuryReduce          = ModConfig.BindL(config, "童军", "同伴-减伤", 0.025f, "【集体·同伴】每次减少的损伤（0.025 = 2.5 点）。");
            PeerHungerIntervalSeconds = ModConfig.BindL(config, "童军", "同伴-减饥饿间隔", 5f, "【集体·同伴】每隔多少秒减一次饥饿（秒）。设为 0 关闭。");
            PeerHungerReduce          = ModConfig.BindL(config, "童军", "同伴-减饥饿", 0.025f, "【集体·同伴】每次减少的饥饿（0.025 = 2.5 点）。");
            AllyInjuryIntervalSeconds = ModConfig.BindL(config, "童军", "战友-减伤间隔", 5f, "【集体·战友】半径内有其他童军或领袖时，每隔多少秒减一次损伤（秒）。设为 0 关闭。");
            // Ally amounts are double the peer ones by default: 0.05 against 0.025 every 5 s, so
            // 0.6 against 0.3 removed per minute.
            AllyInjuryReduce          = ModConfig.BindL(config, "童军", "战友-减伤", 0.05f, "【集体·战友】每次减少的损伤（0.05 = 5 点）。");
            AllyHungerIntervalSeconds = ModConfig.BindL(config, "童军", "战友-减饥饿间隔", 5f, "【集体·战友】每隔多少秒减一次饥饿（秒）。设为 0 关闭。");
            AllyHungerReduce          = ModConfig.BindL(config, "童军", "战友-减饥饿", 0.05f, "【集体·战友】每次减少的饥饿（0.05 = 5 点）。");
        }
    }

    public partial class QuConfig {
        /// <summary>
        /// Same four assignment entries as the other roles.
        /// </summary>
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        // 【！？区区？！】
        public ConfigEntry<bool> ClimbEnabled { get; private set; }
        /// <summary>
        /// Seconds of unbroken climbing between forced slips, 0.5 by default; 0 or less is
        /// documented as off.
        /// </summary>
        public ConfigEntry<float> ClimbInterval { get; private set; }
        public ConfigEntry<bool> ClimbIgnoreAids { get; private set; }
        /// <summary>
        /// Its own switch, so the cooked worm at death still spawns when climbing slips are turned
        /// off.
        /// </summary>
        public ConfigEntry<bool> DeathWormEnabled { get; private set; }

        // 【分解者】
        public ConfigEntry<bool> DecomposerEnabled { get; private set; }
        /// <summary>
        /// Entered as a positive amount; its description says the change is applied as a reduction
        /// in hunger.
        /// </summary>
        public ConfigEntry<float> DecomposerHunger { get; private set; }
        public ConfigEntry<string> DecomposerItems { get; private set; }

        // 【区块链】
        public ConfigEntry<bool> BlockchainEnabled { get; private set; }
        /// <summary>
        /// The blockchain entries share one interval, so self-clearing, spore spreading and
        /// conversion checks all settle on the same tick.
        /// </summary>
        public ConfigEntry<float> BlockchainInterval { get; private set; }
        public ConfigEntry<float> BlockchainSelfSporeClear { get; private set; }
        public ConfigEntry<float> BlockchainAllySpore { get; private set; }
        public ConfigEntry<float> BlockchainRadius { get; private set; }
        public ConfigEntry<float> BlockchainFeedSpore { get; private set; }
        public ConfigEntry<bool> BlockchainConvertEnabled { get; private set; }
        public ConfigEntry<float> BlockchainConvertThreshold { get; private set; }
        public ConfigEntry<bool> BlockchainRewardWorm { get; private set; }

        // 【好多区】
        public ConfigEntry<bool> ManyQuEnabled { get; private set; }
        /// <summary>
        /// With the default 5, ten disposals earn two worms, and each player keeps a separate
        /// count.
        /// </summary>
        public ConfigEntry<int> ManyQuTriggerCount { get; private set; }
        public ConfigEntry<float> ManyQuInterval { get; private set; }
        public ConfigEntry<float> ManyQuHunger { get; private set; }
        public ConfigEntry<float> ManyQuStamina { get; private set; }
        public ConfigEntry<float> ManyQuQuRadius { get; private set; }
        public ConfigEntry<float> ManyQuThresholdRadius { get; private set; }       // 「3 区加速 / 4 区无限体力」判定半径（米）——统计
                                                                                    // 「自身半径内存活的区人数（含自己）」所用的半径；
                                                                                    // 与「好多区-区半径」（用于计算层数 / 30m）是两套半径
        public ConfigEntry<int> ManyQuMaxStacks { get; private set; }               // 加成最大叠加层数（物品栏中的早起虫儿数 + 半径内的区数；超过按此值封顶）
        /// <summary>
        /// This threshold counts inventory worms only, so it can grant speed with no other Qu
        /// nearby.
        /// </summary>
        public ConfigEntry<int> ManyQuSpeedWormCount { get; private set; }          // 物品栏早起虫儿数达到该值 → 额外获得 1 次加速
        public ConfigEntry<int> ManyQuSpeedQuCount { get; private set; }            // 自身「阈值半径」内存活的区人数（含自己）达到该值 → 额外获得 1 次加速
        public ConfigEntry<int> ManyQuInfiniteQuCount { get; private set; }         // 自身「阈值半径」内存活的区人数（含自己）达到该值 → 额外获得 1 次无限体力

        // 【区毒不食子】
        public ConfigEntry<bool> ToxinEnabled { get; private set; }                 // 总开关
        public ConfigEntry<float> ToxinCurse { get; private set; }                  // 区每食用 1 只早起虫儿增加的诅咒

        /// <summary>
        /// Binds every Qu entry under the section "区"; must run before any of them is read.
        /// </summary>
        public void Initialize(ConfigFile config) {
            Enabled     = ModConfig.BindL(config, "区", "启用职业", true, "是否启用「区」职业。");
            // 默认给到 4：
            //  - 「好多区」按「自身半径内（见『好多区-阈值半径』）区的存活人数（含自己）」结算（≥3 → +60s 无限体力 / 加速；
            //    ≥4 → 再 +60s 无限体力），人数偏少时这两条加成几乎触发不了；
            //  - 「区块链」会把孢子过量的玩家强制转职成区，接触需要邻近能凑出多名区才便于观察与联动。
            MaxPlayers  = ModConfig.BindL(config, "区", "最大人数", 4, "本局最多分配多少名区。0 = 不限制。默认 4。\n" +
                "【好多区】按「自身半径内（见『好多区-阈值半径』）区的存活人数（**含自己**）」（≥3 / ≥4）结算加成，\n" +
                "且【区块链】会把孢子过量的玩家强制转职成区，需要邻近能凑出多名区，故默认给到 4。");
            MinPlayers  = ModConfig.BindL(config, "区", "最小人数", 0,  "本局至少分配多少名区（用于随机分配时优先补齐）。默认 0。");
            Weight      = ModConfig.BindL(config, "区", "抽取权重", 5,  "随机分配时「区」被抽中的权重。默认 5。");

            // This is one of two ways to turn the slips off; ClimbInterval at 0 or below disables
            // them as well.
            ClimbEnabled  = ModConfig.BindL(config, "区", "攀爬-启用", true, "【！？区区？！】是否启用「攀爬时固定有雨林下雨湿滑」效果。默认 true。\n" +
                "原版「攀爬速度」与「攀爬体力消耗倍率」都在**攀爬者自己的客户端**上结算（`data.climbMod` 不网络同步、\n" +
                "每帧被属主按本机射线覆盖），主机**无法改写** → 「速度减慢」**已放弃实现**。\n" +
                "现改为「周期性强制脱手」（见下两项），由「必须重新抓墙、把同一段高度再爬一次」等效实现「体力消耗增加」。");
            ClimbInterval = ModConfig.BindL(config, "区", "攀爬-间隔", 0.5f, "【！？区区？！】攀爬期间，每隔多少秒强制中断一次攀爬（秒）。默认 0.5。设为 0 或负数关闭。\n" +
                "中断后角色会脱手（掉落 / 需重新抓墙恢复攀爬），从而**等效额外消耗体力**。\n" +
                "计时只在「正在攀爬」时累计：一旦被中断（`isClimbing` 变假）即清零，故不会在脱手后空转，\n" +
                "而是等玩家重新抓墙并再爬满该间隔后才会再次触发。");
            // It only narrows which climbs can slip, so it has no effect while the slips
            // themselves are off.
            ClimbIgnoreAids = ModConfig.BindL(config, "区", "攀爬-忽略攀爬物", true, "【！？区区？！】攀爬时若**借助已放置/已挂载的攀爬物**（藤蔓 / 绳索 / 反重绳索 / 锁链 / 岩钉），是否**不触发**强制脱手。默认 true。\n" +
                "true = 只有**自然岩壁**（原版 `isClimbing`）才会「湿滑」脱手；\n" +
                "      借助上述攀爬物（绳索 / 反重绳索 / 锁链 → `isRopeClimbing`；藤蔓 → `isVineClimbing`；\n" +
                "      岩钉锤入后变成的攀爬钉 / 镐 → 悬挂在 `ClimbHandle`）时**不脱手**。\n" +
                "false = 任何攀爬（自然岩壁 / 绳索 / 藤蔓）都会脱手。");
            DeathWormEnabled = ModConfig.BindL(config, "区", "死亡生成虫儿-启用", true, "【！？区区？！】区真正死亡时，是否在尸体处生成一只**烤熟的**早起虫儿。默认 true。");

            DecomposerEnabled = ModConfig.BindL(config, "区", "分解者-启用", true, "【分解者】是否启用：拾取下方物品池中的物品时，物品直接消失并使自身饥饿下降。默认 true。");
            DecomposerHunger  = ModConfig.BindL(config, "区", "分解者-饥饿", 0.05f, "【分解者】每次触发时自身**减少**的饥饿（0.05 = 5 点，负向下发）。默认 0.05。");
            // The default is joined from literal pieces that each end in a comma except the last;
            // dropping one of those commas would fuse two names into a single name that matches
            // nothing.
            DecomposerItems   = ModConfig.BindL(config, "区", "分解者-物品池",
                "Berrynana Peel Pink Variant,Berrynana Peel Blue Variant,Berrynana Peel Brown Variant,Berrynana Peel Yellow," +
                "FireWood,Torch," +
                "Mushroom Lace Poison,Mushroom Cluster Poison,Mushroom Normie Poison," +
                "BounceShroom,ShelfShroom,CloudFungus,WarpFungus,HealingPuffShroom," +
                "CactusBall,MagicBean,Guidebook,GuidebookPageScroll Variant,GuidebookPage,BookOfBones",
                "【分解者】会把拾取物直接分解掉的物品清单（英文逗号分隔的预制体名）。默认 = \n" +
                "四种香蕉皮、木棍、火把、三种有毒蘑菇（喇叭菇 / 银针菇 / 馒头菇的有毒变种）、\n" +
                "弹力菇、踏板菇、云雾菇、曲迁菇、灵药菇、仙人球、魔豆、旅行指南、卷轴、骸骨之书。\n" +
                "⚠ 撕下的书页（含卷轴使用后生成的纸页）**不需要**写进本清单：它们的预制体名统一以\n" +
                "`GuidebookPage` 开头（实测为 `GuidebookPage_0_Intro` / `GuidebookPage_3_Revival` /\n" +
                "`GuidebookPage_10_Sleepy` / `GuidebookPage_7_BurningSun` …，各版本的编号与名称会变），\n" +
                "代码里按该前缀统一命中，因此本清单里的 `GuidebookPage` / `GuidebookPageScroll Variant` 仅为\n" +
                "文档说明用途。写错或未实装的名称会被自动跳过。");

            BlockchainEnabled            = ModConfig.BindL(config, "区", "区块链-启用", true, "【区块链】是否启用。默认 true。");
            // With the defaults, a non-Qu player within 10 m gains 0.025 spore every 7 s, so from
            // zero it takes 0.5 / 0.025 = 20 ticks, about 140 s, to reach the conversion
            // threshold, not counting other spore sources.
            BlockchainInterval           = ModConfig.BindL(config, "区", "区块链-间隔", 7f, "【区块链】每隔多少秒结算一次「自身清除孢子 + 半径内其他玩家增加孢子 + 传染判定」（秒）。默认 7。");
            // By its description 1 equals 100 points, the full range, so one tick clears all of
            // the Qu's own spores.
            BlockchainSelfSporeClear     = ModConfig.BindL(config, "区", "区块链-自身清除孢子", 1f, "【区块链】每次结算为**自身**清除的孢子量（1 = 100 点，足以清空）。默认 1。设为 0 关闭。");
            BlockchainAllySpore          = ModConfig.BindL(config, "区", "区块链-同伴孢子", 0.025f, "【区块链】每次结算为半径内「除区以外」的所有玩家增加的孢子（0.025 = 2.5 点）。默认 0.025。\n" +
                "**多名区不叠加**：只要玩家 10 米内有任意存活区就加一次，而不是按区数量反复叠加。");
            BlockchainRadius             = ModConfig.BindL(config, "区", "区块链-作用半径", 10f, "【区块链】作用半径（米）：半径内的其他玩家获得孢子，半径内孢子过量的玩家会被强制转职成区。默认 10。");
            // One fed worm adds 0.15, so four fed worms (0.60) pass the default 0.5 threshold
            // without any proximity ticks.
            BlockchainFeedSpore          = ModConfig.BindL(config, "区", "区块链-喂食孢子", 0.15f, "【区块链】区每喂其他玩家食用 1 只早起虫儿（无论是否烤熟），额外使被喂玩家增加的孢子（0.15 = 15 点）。默认 0.15。");
            BlockchainConvertEnabled     = ModConfig.BindL(config, "区", "区块链-传染启用", true, "【区块链】孢子值达到阈值且位于半径内的玩家是否会被**强制转职成区**。默认 true。");
            BlockchainConvertThreshold   = ModConfig.BindL(config, "区", "区块链-传染阈值", 0.5f, "【区块链】传染所需的孢子阈值（0.5 = 50 点）。默认 0.5。");
            BlockchainRewardWorm         = ModConfig.BindL(config, "区", "区块链-奖励虫儿", true, "【区块链】每次成功把其他玩家传染成区时，是否让**场上所有区**各获得 1 只早起虫儿。默认 true。");

            ManyQuEnabled                = ModConfig.BindL(config, "区", "好多区-启用", true, "【好多区】是否启用。默认 true。");
            ManyQuTriggerCount           = ModConfig.BindL(config, "区", "好多区-触发次数", 5, "【好多区】自身每触发多少次【分解者】，就获得 1 只早起虫儿（各玩家独立计数）。默认 5。设为 0 关闭。");
            // Bonuses settle once per interval, so the per-stack hunger and stamina values are
            // amounts per tick, not per second.
            ManyQuInterval               = ModConfig.BindL(config, "区", "好多区-间隔", 60f, "【好多区】每隔多少秒结算一次「虫儿 / 区 数量」加成（秒）。默认 60。");
            ManyQuHunger                 = ModConfig.BindL(config, "区", "好多区-减饥饿", 0.025f, "【好多区】每 1 个「虫儿或附近区」为自身减少的饥饿（0.025 = 2.5 点）。默认 0.025。");
            ManyQuStamina                = ModConfig.BindL(config, "区", "好多区-额外体力", 0.025f, "【好多区】每 1 个「虫儿或附近区」为自身增加的额外体力（0.025 = 2.5 点）。默认 0.025。");
            ManyQuQuRadius               = ModConfig.BindL(config, "区", "好多区-区半径", 30f, "【好多区】「自身半径多少米内的区」也计入加成（米）。默认 30。");
            ManyQuThresholdRadius        = ModConfig.BindL(config, "区", "好多区-阈值半径", 20f, "【好多区】「加速 / 无限体力」阈值判定时，统计「自身半径多少米内存活的区人数（**含自己**）」所用的半径（米）。默认 20。\n" +
                "（与上面「好多区-区半径」30m 是两套半径：后者用于计算层数，本项用于判定加速 / 无限体力。）");
            // Example with the defaults: 3 worms in the inventory and 2 other Qu within 30 m give
            // 5 stacks, capped at 4, so one 60 s tick removes 4 × 0.025 = 0.1 hunger and adds 0.1
            // extra stamina.
            ManyQuMaxStacks              = ModConfig.BindL(config, "区", "好多区-最大层数", 4, "【好多区】加成最多叠加多少层。默认 4。\n" +
                "层数 = 物品栏中的早起虫儿数 + 自身半径内（见「好多区-区半径」）的区数（不含自己），\n" +
                "超过本值后按本值封顶（每层 = 「好多区-减饥饿」的饥饿 + 「好多区-额外体力」的额外体力）。\n" +
                "设为 0 或负数 = 不限制层数。");
            ManyQuSpeedWormCount         = ModConfig.BindL(config, "区", "好多区-加速虫儿数", 3, "【好多区】物品栏中早起虫儿数量达到该值时，额外获得一次**加速**效果。默认 3。");
            // The count includes the player: a Qu with two living Qu within 20 m reaches 3 and
            // gets speed, and one more Qu makes 4, which also grants infinite stamina.
            ManyQuSpeedQuCount           = ModConfig.BindL(config, "区", "好多区-加速区数", 3, "【好多区】「自身『好多区-阈值半径』内存活的区人数（含自己）」达到该值时，额外获得一次**加速**效果。默认 3。");
            ManyQuInfiniteQuCount        = ModConfig.BindL(config, "区", "好多区-无限体力区数", 4, "【好多区】「自身『好多区-阈值半径』内存活的区人数（含自己）」达到该值时，再额外获得一次**无限体力**效果。默认 4。");

            ToxinEnabled                 = ModConfig.BindL(config, "区", "区毒不食子-启用", true, "【区毒不食子】是否启用。默认 true。");
            // Curse builds up per worm eaten, so ten worms at the default add 10 × 0.10 = 1.0.
            ToxinCurse                   = ModConfig.BindL(config, "区", "区毒不食子-诅咒", 0.1f, "【区毒不食子】区每食用 1 只早起虫儿（无论是否烤熟），自身增加的诅咒（0.10 = 10 点）。默认 0.10。");
        }
    }
}
