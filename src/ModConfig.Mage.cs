/*
 * Declares and binds the mage's config entries in one section. These cover the shared assignment
 * keys, scroll timing and costs, one draw weight for each of nine human-form and eight
 * skeleton-form effects, and the radius, duration, amount or prefab that each effect reads.
 * Weights are relative draw chances, status amounts use the 0..1 scale, and radii are in metres.
 * Initialize binds everything at once, so every property is null until it runs.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 法师：定时获得卷轴；人类形态打开卷轴加石化并按权重触发一个【魔法卷轴】效果，
    /// 骷髅形态加诅咒并连锁触发【黑魔法】效果。各项在 Initialize 绑定前为 null。
    /// </summary>
    public class MageConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        /// <summary>
        /// Defaults of MaxPlayers 1 and MinPlayers 0 mean at most one mage and none guaranteed.
        /// </summary>
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        // 卷轴
        public ConfigEntry<float> ScrollIntervalSeconds { get; private set; }
        /// <summary>
        /// Holds a prefab name that must match an item known to the game; opening that item is what
        /// triggers a scroll effect.
        /// </summary>
        public ConfigEntry<string> ScrollItem { get; private set; }
        public ConfigEntry<float> HumanPetrify { get; private set; }
        public ConfigEntry<float> HumanDelaySeconds { get; private set; }
        public ConfigEntry<float> SkeletonCurse { get; private set; }
        /// <summary>
        /// Checked after each black-magic effect: at 0.5, a second effect follows half the time and
        /// a third a quarter of the time.
        /// </summary>
        public ConfigEntry<float> ChainChance { get; private set; }
        /// <summary>
        /// Seconds between chained effects, so with the default a three-effect chain spans about 2
        /// s after the first effect.
        /// </summary>
        public ConfigEntry<float> ChainIntervalSeconds { get; private set; }

        // 【魔法卷轴】人类形态效果权重
        public ConfigEntry<int> WeightBuff { get; private set; }
        /// <summary>
        /// Nine human-form weights: with all at 10, each effect has 10/90 ≈ 11%, and raising one to
        /// 20 gives it 20/100 = 20%.
        /// </summary>
        public ConfigEntry<int> WeightStamina { get; private set; }
        public ConfigEntry<int> WeightInvincible { get; private set; }
        public ConfigEntry<int> WeightEnlighten { get; private set; }
        public ConfigEntry<int> WeightCleanse { get; private set; }
        public ConfigEntry<int> WeightHeal { get; private set; }
        public ConfigEntry<int> WeightAntiGrav { get; private set; }
        public ConfigEntry<int> WeightTeleport { get; private set; }
        public ConfigEntry<int> WeightRevive { get; private set; }

        // 【黑魔法】骷髅形态效果权重
        public ConfigEntry<int> WeightBlood { get; private set; }
        /// <summary>
        /// Eight skeleton-form weights: with all at 10, each has 10/80 = 12.5%.
        /// </summary>
        public ConfigEntry<int> WeightSacrifice { get; private set; }
        public ConfigEntry<int> WeightSwap { get; private set; }
        public ConfigEntry<int> WeightDisaster { get; private set; }
        public ConfigEntry<int> WeightPlague { get; private set; }
        public ConfigEntry<int> WeightCorpse { get; private set; }
        public ConfigEntry<int> WeightRevenant { get; private set; }
        public ConfigEntry<int> WeightBacklash { get; private set; }

        // 【魔法卷轴】各效果
        public ConfigEntry<float> BuffRadius { get; private set; }
        /// <summary>
        /// Radius values here and below are in metres around the mage.
        /// </summary>
        public ConfigEntry<float> StaminaRadius { get; private set; }
        public ConfigEntry<float> InvincibleRadius { get; private set; }
        public ConfigEntry<float> EnlightenRadius { get; private set; }
        /// <summary>
        /// Given to each other player in range but not to the mage, so three players nearby receive
        /// 0.5 each, 1.5 in total.
        /// </summary>
        public ConfigEntry<float> EnlightenStamina { get; private set; }
        public ConfigEntry<float> CleanseRadius { get; private set; }
        public ConfigEntry<float> CleanseDuration { get; private set; }
        /// <summary>
        /// The total reduction is duration × per-second amount: 10 s × 0.025 = 0.25, i.e. 25 points
        /// of poison.
        /// </summary>
        public ConfigEntry<float> CleansePerSecond { get; private set; }
        public ConfigEntry<float> HealRadius { get; private set; }
        public ConfigEntry<float> HealDuration { get; private set; }
        /// <summary>
        /// Same arithmetic as the cleanse: 10 s × 0.025 removes 0.25 injury (25 points) in total.
        /// </summary>
        public ConfigEntry<float> HealPerSecond { get; private set; }
        public ConfigEntry<float> AntiGravRadius { get; private set; }
        public ConfigEntry<float> AntiGravDuration { get; private set; }
        /// <summary>
        /// The interval falls within AntiGravDuration, so the defaults give a 10 s window with a
        /// field every 2 s.
        /// </summary>
        public ConfigEntry<float> AntiGravInterval { get; private set; }
        public ConfigEntry<string> AntiGravPrefab { get; private set; }
        public ConfigEntry<float> TeleportRadius { get; private set; }
        /// <summary>
        /// Only players at least this far from the mage count as destinations. Since 20 m exceeds
        /// the 15 m teleport radius, a destination can never be one of the players being moved.
        /// </summary>
        public ConfigEntry<float> TeleportMinDistance { get; private set; }
        public ConfigEntry<float> ReviveDistance { get; private set; }

        // 【黑魔法】各效果
        public ConfigEntry<float> BloodRadius { get; private set; }
        public ConfigEntry<float> BloodInjury { get; private set; }
        public ConfigEntry<float> BloodStamina { get; private set; }
        /// <summary>
        /// The mage's own cost scales with the number of players hit: three players give the mage 3
        /// × 0.05 = 0.15 curse and 3 × 0.1 = 0.3 extra stamina.
        /// </summary>
        public ConfigEntry<float> BloodSelfCursePerTarget { get; private set; }
        public ConfigEntry<float> BloodSelfStaminaPerTarget { get; private set; }
        public ConfigEntry<float> SacrificeRadius { get; private set; }
        public ConfigEntry<string> SacrificeItem { get; private set; }
        public ConfigEntry<float> SacrificeSelfCurse { get; private set; }
        public ConfigEntry<float> SwapMinDistance { get; private set; }
        /// <summary>
        /// Lifetime in seconds; the 1 s floor in the description is not applied at binding.
        /// </summary>
        public ConfigEntry<float> DisasterLifetime { get; private set; }
        public ConfigEntry<float> PlagueRadius { get; private set; }
        /// <summary>
        /// Height in metres above each affected player's head; the 0.5 m floor in the description
        /// is not applied at binding.
        /// </summary>
        public ConfigEntry<float> PlagueHeight { get; private set; }
        /// <summary>
        /// Only humans inside this radius can be picked; if there are none, the zombie fallback
        /// uses CorpseZombieDistance instead.
        /// </summary>
        public ConfigEntry<float> CorpseRadius { get; private set; }
        /// <summary>
        /// The 0.25 spores go to the one chosen human, while the mage's own cost is the separate
        /// 0.05 curse below.
        /// </summary>
        public ConfigEntry<float> CorpseSpores { get; private set; }
        public ConfigEntry<float> CorpseSelfCurse { get; private set; }
        public ConfigEntry<float> CorpseZombieDistance { get; private set; }
        public ConfigEntry<float> RevenantDistance { get; private set; }
        /// <summary>
        /// Seconds the summoned leader is made to chase; with the defaults it appears 20 m away and
        /// chases for 15 s.
        /// </summary>
        public ConfigEntry<float> RevenantChaseTime { get; private set; }
        public ConfigEntry<float> BacklashRadius { get; private set; }
        public ConfigEntry<float> BacklashCurse { get; private set; }
        /// <summary>
        /// Applied to every player within BacklashRadius, the mage included: four players in range
        /// each gain 0.05 curse and 0.05 petrify.
        /// </summary>
        public ConfigEntry<float> BacklashPetrify { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "法师", "启用职业", true, "是否启用法师职业。");
            MaxPlayers = ModConfig.BindL(config, "法师", "最大人数", 1,  "法师最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "法师", "最小人数", 0,  "法师最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "法师", "抽取权重", 10, "随机分配时法师被抽中的权重。");

            // Seconds per scroll: 60 gives one scroll a minute, and 0 turns scrolls off.
            ScrollIntervalSeconds = ModConfig.BindL(config, "法师", "卷轴-间隔", 60f, "每隔多少秒获得 1 个卷轴（秒）。设为 0 关闭。");
            ScrollItem            = ModConfig.BindL(config, "法师", "卷轴-物品", "GuidebookPageScroll Variant", "卷轴的物品预制体名，打开它即触发效果。");
            // The human-form cost per scroll is on the 0..1 scale, so at 0.05, twenty openings add
            // 1.0 petrify in total. SkeletonCurse works the same way for curse.
            HumanPetrify          = ModConfig.BindL(config, "法师", "魔法卷轴-石化", 0.05f, "【魔法卷轴】人类法师每打开一次卷轴增加的石化（0.05 = 5 点）。");
            HumanDelaySeconds     = ModConfig.BindL(config, "法师", "魔法卷轴-延迟", 1f, "【魔法卷轴】打开卷轴后多少秒触发效果（秒）。设为 0 立即触发。");
            SkeletonCurse         = ModConfig.BindL(config, "法师", "黑魔法-诅咒", 0.05f, "【黑魔法】骷髅法师每打开一次卷轴增加的诅咒（0.05 = 5 点）。");
            ChainChance           = ModConfig.BindL(config, "法师", "黑魔法-连锁概率", 0.5f, "【黑魔法】每个效果之后继续连锁触发下一个不同效果的概率（0.5 = 50%）。");
            ChainIntervalSeconds  = ModConfig.BindL(config, "法师", "黑魔法-连锁间隔", 1f, "【黑魔法】连锁效果之间的间隔（秒）。");

            WeightBuff       = ModConfig.BindL(config, "法师", "权重-强化", 10, "【魔法卷轴】强化（半径内全员加速）的抽取权重。");
            WeightStamina    = ModConfig.BindL(config, "法师", "权重-激化", 10, "【魔法卷轴】激化（半径内全员无限体力）的抽取权重。");
            WeightInvincible = ModConfig.BindL(config, "法师", "权重-固化", 10, "【魔法卷轴】固化（半径内全员无敌）的抽取权重。");
            WeightEnlighten  = ModConfig.BindL(config, "法师", "权重-点化", 10, "【魔法卷轴】点化（半径内他人额外体力）的抽取权重。");
            WeightCleanse    = ModConfig.BindL(config, "法师", "权重-净化", 10, "【魔法卷轴】净化（持续减中毒）的抽取权重。");
            WeightHeal       = ModConfig.BindL(config, "法师", "权重-治愈", 10, "【魔法卷轴】治愈（持续减损伤）的抽取权重。");
            WeightAntiGrav   = ModConfig.BindL(config, "法师", "权重-反重", 10, "【魔法卷轴】反重（脚下定时生成反重力场）的抽取权重。");
            WeightTeleport   = ModConfig.BindL(config, "法师", "权重-传送", 10, "【魔法卷轴】传送（半径内全员传送到远处玩家身边）的抽取权重。");
            WeightRevive     = ModConfig.BindL(config, "法师", "权重-苏生", 10, "【魔法卷轴】苏生（复活已死亡玩家）的抽取权重。");

            WeightBlood      = ModConfig.BindL(config, "法师", "权重-血祭", 10, "【黑魔法】血祭的抽取权重。");
            WeightSacrifice  = ModConfig.BindL(config, "法师", "权重-献祭", 10, "【黑魔法】献祭的抽取权重。");
            WeightSwap       = ModConfig.BindL(config, "法师", "权重-易位", 10, "【黑魔法】易位的抽取权重。");
            WeightDisaster   = ModConfig.BindL(config, "法师", "权重-天灾", 10, "【黑魔法】天灾（龙卷风）的抽取权重。");
            WeightPlague     = ModConfig.BindL(config, "法师", "权重-虫灾", 10, "【黑魔法】虫灾（甲虫）的抽取权重。");
            WeightCorpse     = ModConfig.BindL(config, "法师", "权重-尸变", 10, "【黑魔法】尸变的抽取权重。");
            WeightRevenant   = ModConfig.BindL(config, "法师", "权重-还魂", 10, "【黑魔法】还魂的抽取权重。");
            WeightBacklash   = ModConfig.BindL(config, "法师", "权重-反噬", 10, "【黑魔法】反噬的抽取权重。");

            BuffRadius       = ModConfig.BindL(config, "法师", "强化-半径", 15f, "【强化】加速的作用半径（米）。");
            StaminaRadius    = ModConfig.BindL(config, "法师", "激化-半径", 15f, "【激化】无限体力的作用半径（米）。");
            InvincibleRadius = ModConfig.BindL(config, "法师", "固化-半径", 15f, "【固化】无敌的作用半径（米）。");
            EnlightenRadius  = ModConfig.BindL(config, "法师", "点化-半径", 10f, "【点化】作用半径（米），不含法师自己。");
            EnlightenStamina = ModConfig.BindL(config, "法师", "点化-额外体力", 0.5f, "【点化】为半径内其他玩家增加的额外体力（0.50 = 50 点）。");
            CleanseRadius    = ModConfig.BindL(config, "法师", "净化-半径", 15f, "【净化】作用半径（米），含法师自己。");
            CleanseDuration  = ModConfig.BindL(config, "法师", "净化-时长", 10f, "【净化】持续时长（秒）。设为 0 关闭。");
            CleansePerSecond = ModConfig.BindL(config, "法师", "净化-每秒", 0.025f, "【净化】每秒减少的中毒（0.025 = 2.5 点）。设为 0 关闭。");
            HealRadius       = ModConfig.BindL(config, "法师", "治愈-半径", 15f, "【治愈】作用半径（米），含法师自己。");
            HealDuration     = ModConfig.BindL(config, "法师", "治愈-时长", 10f, "【治愈】持续时长（秒）。设为 0 关闭。");
            HealPerSecond    = ModConfig.BindL(config, "法师", "治愈-每秒", 0.025f, "【治愈】每秒减少的损伤（0.025 = 2.5 点）。设为 0 关闭。");
            AntiGravRadius   = ModConfig.BindL(config, "法师", "反重-半径", 15f, "【反重】作用半径（米），含法师自己。");
            AntiGravDuration = ModConfig.BindL(config, "法师", "反重-时长", 10f, "【反重】持续时长（秒）。设为 0 关闭。");
            AntiGravInterval = ModConfig.BindL(config, "法师", "反重-间隔", 2f, "【反重】每隔多少秒在半径内玩家脚下生成一次反重力场（秒）。");
            AntiGravPrefab   = ModConfig.BindL(config, "法师", "反重-预制体", "AntiSphere", "【反重】反重力场预制体名（优先使用游戏内自动解析到的名字）。留空关闭。");
            TeleportRadius   = ModConfig.BindL(config, "法师", "传送-半径", 15f, "【传送】被传送玩家的半径（米），含法师自己。");
            TeleportMinDistance = ModConfig.BindL(config, "法师", "传送-最小距离", 20f, "【传送】目的地玩家距法师至少多少米。");
            ReviveDistance   = ModConfig.BindL(config, "法师", "苏生-距离", 3f, "【苏生】复活位置距法师的水平距离（米，最低 0.5）。");

            // Only living humans count, so the per-target self cost below grows only with players
            // actually affected.
            BloodRadius      = ModConfig.BindL(config, "法师", "血祭-半径", 15f, "【血祭】作用半径（米），只影响存活的人类玩家。");
            BloodInjury      = ModConfig.BindL(config, "法师", "血祭-损伤", 0.1f, "【血祭】半径内每名人类玩家增加的损伤（0.10 = 10 点）。");
            BloodStamina     = ModConfig.BindL(config, "法师", "血祭-额外体力", 0.2f, "【血祭】半径内每名人类玩家获得的额外体力（0.20 = 20 点），并获得加速。");
            BloodSelfCursePerTarget   = ModConfig.BindL(config, "法师", "血祭-每人自身诅咒", 0.05f, "【血祭】每影响 1 名玩家法师自身增加的诅咒（0.05 = 5 点）。");
            BloodSelfStaminaPerTarget = ModConfig.BindL(config, "法师", "血祭-每人自身额外体力", 0.1f, "【血祭】每影响 1 名玩家法师自身增加的额外体力（0.10 = 10 点）。");
            SacrificeRadius  = ModConfig.BindL(config, "法师", "献祭-半径", 15f, "【献祭】随机选取献祭对象的半径（米），不含法师自己。");
            SacrificeItem    = ModConfig.BindL(config, "法师", "献祭-物品", "Mushroom Normie Poison", "【献祭】让献祭对象食用的物品预制体名。留空则只结算法师自身的效果。");
            SacrificeSelfCurse = ModConfig.BindL(config, "法师", "献祭-自身诅咒", 0.1f, "【献祭】法师自身增加的诅咒（0.10 = 10 点）。");
            SwapMinDistance  = ModConfig.BindL(config, "法师", "易位-最小距离", 20f, "【易位】互换位置的玩家距法师至少多少米；没有则改为获得 1 个曲迁菇。");
            DisasterLifetime = ModConfig.BindL(config, "法师", "天灾-持续", 20f, "【天灾】龙卷风存在的时长（秒，最低 1）。");
            PlagueRadius     = ModConfig.BindL(config, "法师", "虫灾-半径", 15f, "【虫灾】在半径内玩家（含自己）头顶生成甲虫的半径（米）。");
            PlagueHeight     = ModConfig.BindL(config, "法师", "虫灾-高度", 2f, "【虫灾】甲虫生成在玩家头顶多高处（米，最低 0.5）。");
            CorpseRadius     = ModConfig.BindL(config, "法师", "尸变-半径", 15f, "【尸变】随机选取人类玩家的半径（米）。");
            CorpseSpores     = ModConfig.BindL(config, "法师", "尸变-孢子", 0.25f, "【尸变】被选中玩家增加的孢子（0.25 = 25 点）。");
            CorpseSelfCurse  = ModConfig.BindL(config, "法师", "尸变-自身诅咒", 0.05f, "【尸变】法师自身增加的诅咒（0.05 = 5 点）。");
            CorpseZombieDistance = ModConfig.BindL(config, "法师", "尸变-僵尸距离", 10f, "【尸变】半径内没有人类玩家时，在多少米外生成 1 只僵尸。");
            RevenantDistance = ModConfig.BindL(config, "法师", "还魂-领队距离", 20f, "【还魂】没有可复活的玩家时，在多少米外召唤童军领队（最低 1）。");
            RevenantChaseTime = ModConfig.BindL(config, "法师", "还魂-追击时长", 15f, "【还魂】童军领队强制追击的时长（秒，最低 1）。");
            BacklashRadius   = ModConfig.BindL(config, "法师", "反噬-半径", 15f, "【反噬】作用半径（米），含法师自己。");
            BacklashCurse    = ModConfig.BindL(config, "法师", "反噬-诅咒", 0.05f, "【反噬】半径内每名玩家增加的诅咒（0.05 = 5 点）。");
            BacklashPetrify  = ModConfig.BindL(config, "法师", "反噬-石化", 0.05f, "【反噬】半径内每名玩家增加的石化（0.05 = 5 点）。");
        }
    }
}
