/*
 * Holds the 迈尔斯残魂 role's settings, grouped by ability: 众魂阻挠, 封印之力, 零号守则 and 封印解放. Initialize binds
 * every entry through ModConfig.BindL under the single 迈尔斯残魂 section, including the 受诅残魂-prefixed
 * key. Properties have private setters, so only Initialize fills them. Most float amounts are
 * fractions where 0.1 means 10 points. The remote petrify threshold is the exception and is given
 * in points. Several interval entries state minimum values in their descriptions, and the code
 * that reads them is expected to enforce those floors.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 迈尔斯残魂：【众魂阻挠】诅咒锁定、每关加诅咒、用宝石招来童军领队；【封印之力】只能拾取童军宝石，
    /// 首拾与使用各有增益；【零号守则】传送救援昏迷队友；【封印解放】抵达天底全员净化。
    /// 各项在 Initialize 绑定前为 null。
    /// </summary>
    public class MilesSoulConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }
        /// <summary>
        /// When true, the description says the role only enters the draw on the beach level.
        /// </summary>
        public ConfigEntry<bool> BeachOnly { get; private set; }

        // 【众魂阻挠】
        public ConfigEntry<float> InitCurse { get; private set; }
        /// <summary>
        /// The curse added per level: the default 0.05 adds 5 points on each new level. Per its
        /// description, the peak and nadir levels add nothing.
        /// </summary>
        public ConfigEntry<float> CursePerLevel { get; private set; }
        /// <summary>
        /// When true, the curse is restored to its locked value whenever something else lowers it.
        /// CurseCheckInterval sets how often that check runs.
        /// </summary>
        public ConfigEntry<bool> CurseProtectEnabled { get; private set; }
        public ConfigEntry<float> CurseCheckInterval { get; private set; }
        /// <summary>
        /// The default of 3 spawns one scoutmaster on every third gem use, so nine uses spawn
        /// three. The description caps this at four on the field, and 0 turns spawning off.
        /// </summary>
        public ConfigEntry<int> GemUsesPerScoutmaster { get; private set; }
        /// <summary>
        /// The spawn distance in metres; its description gives a floor of 1 m.
        /// </summary>
        public ConfigEntry<float> ScoutmasterSpawnDistance { get; private set; }
        public ConfigEntry<float> ScoutmasterChaseTime { get; private set; }
        /// <summary>
        /// This entry is paired with the Pandora role's box effect: when true, this role is exempt
        /// from it.
        /// </summary>
        public ConfigEntry<bool> PandoraImmune { get; private set; }

        // 【封印之力】
        public ConfigEntry<bool> SealEnabled { get; private set; }
        public ConfigEntry<float> HealingFirstCurse { get; private set; }
        public ConfigEntry<float> SuperJumpFirstCurse { get; private set; }
        public ConfigEntry<float> CloneFirstCurse { get; private set; }
        public ConfigEntry<float> AmbitionFirstCurse { get; private set; }
        /// <summary>
        /// Applied once all four gem kinds are collected. The default 0.2 removes 20 curse points,
        /// four times a single first-pickup reduction.
        /// </summary>
        public ConfigEntry<float> PowerCurse { get; private set; }
        public ConfigEntry<float> HealingPetrify { get; private set; }
        public ConfigEntry<float> HealingHunger { get; private set; }
        public ConfigEntry<float> SuperJumpPetrify { get; private set; }
        public ConfigEntry<float> SuperJumpHunger { get; private set; }
        /// <summary>
        /// Extra stamina granted on top of the petrify and hunger reductions. Healing has no such
        /// entry.
        /// </summary>
        public ConfigEntry<float> SuperJumpExtraStamina { get; private set; }
        public ConfigEntry<float> ClonePetrify { get; private set; }
        public ConfigEntry<float> CloneHunger { get; private set; }
        public ConfigEntry<float> CloneExtraStamina { get; private set; }
        public ConfigEntry<float> AmbitionPetrify { get; private set; }
        public ConfigEntry<float> AmbitionHunger { get; private set; }
        public ConfigEntry<float> AmbitionExtraStamina { get; private set; }
        /// <summary>
        /// Unlike the other amounts, this threshold is in points on a 0–100 scale. The default 10
        /// corresponds to 0.1 on the fraction scale. A rise larger than this within one sample is
        /// treated as a gem use, and 0 turns detection off.
        /// </summary>
        public ConfigEntry<float> RemoteGemPetrifyThreshold { get; private set; }
        public ConfigEntry<float> RemoteGemCheckInterval { get; private set; }
        /// <summary>
        /// The minimum time in seconds between two remote detections of the same gem by the same
        /// player. With the default 2, a rise seen 1 s after a detection is not counted again.
        /// </summary>
        public ConfigEntry<float> RemoteGemUseCooldown { get; private set; }

        // 【零号守则】
        public ConfigEntry<float> RuleZeroTeleportCooldown { get; private set; }
        /// <summary>
        /// A prefab name as a string; an empty value skips feeding anything before the teleport.
        /// </summary>
        public ConfigEntry<string> RuleZeroInvincibleItem { get; private set; }
        public ConfigEntry<bool> RuleZeroHealAssist { get; private set; }
        public ConfigEntry<float> RuleZeroHealAssistExtraStamina { get; private set; }
        /// <summary>
        /// Per the description, this applies only after the player has picked up the Healing gem.
        /// The default 0.25 means four deaths add a full 1.0 of injury.
        /// </summary>
        public ConfigEntry<float> RuleZeroDeathInjury { get; private set; }
        public ConfigEntry<float> RuleZeroNearbyInterval { get; private set; }
        /// <summary>
        /// Together with the interval and the per-player amount, this gives the periodic reward.
        /// With the defaults, four players within 15 m at a 30 s tick yield 4 × 0.025 = 0.1 extra
        /// stamina.
        /// </summary>
        public ConfigEntry<float> RuleZeroNearbyRadius { get; private set; }
        public ConfigEntry<float> RuleZeroNearbyStamina { get; private set; }

        // 【封印解放】
        public ConfigEntry<bool> SealReleaseEnabled { get; private set; }
        /// <summary>
        /// This is granted to every player after all negatives are cleared. The default 0.5 is 50
        /// points each.
        /// </summary>
        public ConfigEntry<float> SealReleaseExtraStamina { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "迈尔斯残魂", "启用职业", true, "是否启用迈尔斯残魂职业。");
            MaxPlayers = ModConfig.BindL(config, "迈尔斯残魂", "最大人数", 1,  "迈尔斯残魂最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "迈尔斯残魂", "最小人数", 0,  "迈尔斯残魂最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "迈尔斯残魂", "抽取权重", 10, "随机分配时迈尔斯残魂被抽中的权重。");
            BeachOnly  = ModConfig.BindL(config, "迈尔斯残魂", "仅海滩", true, "true = 只在海滩关卡参与职业抽取，过了海滩不再抽到。");

            InitCurse           = ModConfig.BindL(config, "迈尔斯残魂", "众魂阻挠-初始诅咒", 0.1f, "【众魂阻挠】开局初始诅咒（0.10 = 10 点），此后被锁定，只能靠童军宝石降低。");
            CursePerLevel       = ModConfig.BindL(config, "迈尔斯残魂", "众魂阻挠-每关诅咒", 0.05f, "【众魂阻挠】每进入新关卡增加的诅咒（0.05 = 5 点）；顶峰 / 天底不加。设为 0 关闭。");
            CurseProtectEnabled = ModConfig.BindL(config, "迈尔斯残魂", "众魂阻挠-诅咒锁定", true, "【众魂阻挠】诅咒被外部降低时是否强制恢复到锁定值。默认 true。");
            CurseCheckInterval  = ModConfig.BindL(config, "迈尔斯残魂", "众魂阻挠-检测间隔", 0.5f, "【众魂阻挠】诅咒锁定的检测间隔（秒，最低 0.2）。");
            GemUsesPerScoutmaster = ModConfig.BindL(config, "迈尔斯残魂", "众魂阻挠-领队所需次数", 3, "【众魂阻挠】每使用多少次童军宝石，就在身边生成 1 名童军领队（场上最多 4 名）。设为 0 关闭。");
            ScoutmasterSpawnDistance = ModConfig.BindL(config, "迈尔斯残魂", "众魂阻挠-领队距离", 20f, "【众魂阻挠】童军领队生成在多少米外（最低 1）。");
            ScoutmasterChaseTime = ModConfig.BindL(config, "迈尔斯残魂", "众魂阻挠-追击时长", 15f, "【众魂阻挠】童军领队强制追击的时长（秒，最低 1）。");
            PandoraImmune       = ModConfig.BindL(config, "迈尔斯残魂", "受诅残魂-免疫潘多拉", true, "【受诅残魂】是否免疫潘多拉之子施加的潘多拉魔盒。默认 true。");

            SealEnabled         = ModConfig.BindL(config, "迈尔斯残魂", "封印之力-启用", true, "【封印之力】是否识别童军宝石的首次拾取并结算首拾减诅咒。默认 true。");
            HealingFirstCurse   = ModConfig.BindL(config, "迈尔斯残魂", "封印之力-毅力首拾诅咒", 0.05f, "【封印之力】首次拾取童军的毅力 Amulet_Healing 时减少的诅咒（0.05 = 5 点）。");
            SuperJumpFirstCurse = ModConfig.BindL(config, "迈尔斯残魂", "封印之力-进取首拾诅咒", 0.05f, "【封印之力】首次拾取童军的进取 Amulet_SuperJump 时减少的诅咒（0.05 = 5 点）。");
            CloneFirstCurse     = ModConfig.BindL(config, "迈尔斯残魂", "封印之力-盛情首拾诅咒", 0.05f, "【封印之力】首次拾取童军的盛情 Amulet_Clone 时减少的诅咒（0.05 = 5 点）。");
            AmbitionFirstCurse  = ModConfig.BindL(config, "迈尔斯残魂", "封印之力-野心首拾诅咒", 0.05f, "【封印之力】首次拾取童军的野心 Amulet_InfiniteStamina 时减少的诅咒（0.05 = 5 点）。");
            PowerCurse          = ModConfig.BindL(config, "迈尔斯残魂", "童军的力量-诅咒", 0.2f, "【童军的力量】集齐四种童军宝石时减少的诅咒（0.20 = 20 点），并清除负面、获得无敌与加速。");
            HealingPetrify      = ModConfig.BindL(config, "迈尔斯残魂", "童军的毅力-石化", 0.1f, "【童军的毅力】自用时减少的石化（0.10 = 10 点）。");
            HealingHunger       = ModConfig.BindL(config, "迈尔斯残魂", "童军的毅力-饥饿", 0.1f, "【童军的毅力】自用时减少的饥饿（0.10 = 10 点）。");
            SuperJumpPetrify    = ModConfig.BindL(config, "迈尔斯残魂", "童军的进取-石化", 0.1f, "【童军的进取】使用时减少的石化（0.10 = 10 点）。");
            SuperJumpHunger     = ModConfig.BindL(config, "迈尔斯残魂", "童军的进取-饥饿", 0.1f, "【童军的进取】使用时减少的饥饿（0.10 = 10 点）。");
            SuperJumpExtraStamina = ModConfig.BindL(config, "迈尔斯残魂", "童军的进取-额外体力", 0.2f, "【童军的进取】使用时获得的额外体力（0.20 = 20 点）。");
            ClonePetrify        = ModConfig.BindL(config, "迈尔斯残魂", "童军的盛情-石化", 0.1f, "【童军的盛情】成功复制物品时减少的石化（0.10 = 10 点）。");
            CloneHunger         = ModConfig.BindL(config, "迈尔斯残魂", "童军的盛情-饥饿", 0.1f, "【童军的盛情】成功复制物品时减少的饥饿（0.10 = 10 点）。");
            CloneExtraStamina   = ModConfig.BindL(config, "迈尔斯残魂", "童军的盛情-额外体力", 0.2f, "【童军的盛情】成功复制物品时获得的额外体力（0.20 = 20 点）。");
            AmbitionPetrify     = ModConfig.BindL(config, "迈尔斯残魂", "童军的野心-石化", 0.1f, "【童军的野心】使用时减少的石化（0.10 = 10 点）。");
            AmbitionHunger      = ModConfig.BindL(config, "迈尔斯残魂", "童军的野心-饥饿", 0.1f, "【童军的野心】使用时减少的饥饿（0.10 = 10 点）。");
            AmbitionExtraStamina = ModConfig.BindL(config, "迈尔斯残魂", "童军的野心-额外体力", 0.2f, "【童军的野心】使用时获得的额外体力（0.20 = 20 点）。");
            RemoteGemPetrifyThreshold = ModConfig.BindL(config, "迈尔斯残魂", "封印之力-远端石化阈值", 10f, "【封印之力】远端玩家手持童军宝石时，一次采样内石化上升超过该值（0~100 点）即判定为使用了宝石。设为 0 关闭。");
            RemoteGemCheckInterval = ModConfig.BindL(config, "迈尔斯残魂", "封印之力-远端检测间隔", 0.5f, "【封印之力】远端石化采样间隔（秒，最低 0.2）。");
            RemoteGemUseCooldown = ModConfig.BindL(config, "迈尔斯残魂", "封印之力-远端判定冷却", 2f, "【封印之力】同一玩家同一宝石两次远端判定之间的最短间隔（秒）。");

            RuleZeroTeleportCooldown = ModConfig.BindL(config, "迈尔斯残魂", "零号守则-传送冷却", 10f, "【零号守则】有玩家昏迷时传送过去救援的冷却（秒）。设为 0 关闭冷却。");
            RuleZeroInvincibleItem   = ModConfig.BindL(config, "迈尔斯残魂", "零号守则-无敌物品", "FortifiedMilk", "【零号守则】传送救援前喂给自己的无敌物品预制体名。留空不喂。");
            RuleZeroHealAssist       = ModConfig.BindL(config, "迈尔斯残魂", "零号守则-喂毅力救援", true, "【零号守则】把童军的毅力喂给昏迷队友时是否抵消自身石化并获得额外体力。默认 true。");
            RuleZeroHealAssistExtraStamina = ModConfig.BindL(config, "迈尔斯残魂", "零号守则-救援额外体力", 0.2f, "【零号守则】喂毅力救援时获得的额外体力（0.20 = 20 点）。");
            RuleZeroDeathInjury      = ModConfig.BindL(config, "迈尔斯残魂", "零号守则-死亡损伤", 0.25f, "【零号守则】拾取过童军的毅力后，每有玩家死亡自身增加的损伤（0.25 = 25 点）。设为 0 关闭。");
            RuleZeroNearbyInterval   = ModConfig.BindL(config, "迈尔斯残魂", "零号守则-同伴间隔", 30f, "【零号守则】每隔多少秒按半径内玩家数获得额外体力（秒）。设为 0 关闭。");
            RuleZeroNearbyRadius     = ModConfig.BindL(config, "迈尔斯残魂", "零号守则-同伴半径", 15f, "【零号守则】统计身边玩家的半径（米）。");
            RuleZeroNearbyStamina    = ModConfig.BindL(config, "迈尔斯残魂", "零号守则-每人额外体力", 0.025f, "【零号守则】半径内每有 1 名玩家获得的额外体力（0.025 = 2.5 点）。");

            SealReleaseEnabled      = ModConfig.BindL(config, "迈尔斯残魂", "封印解放-启用", true, "【封印解放】童军领队的灵魂被解放时是否净化全场。默认 true。");
            SealReleaseExtraStamina = ModConfig.BindL(config, "迈尔斯残魂", "封印解放-额外体力", 0.5f, "【封印解放】全场每名玩家清除全部负面后获得的额外体力（0.50 = 50 点）。");
        }
    }
}
