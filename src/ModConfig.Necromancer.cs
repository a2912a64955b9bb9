/*
 * Holds the 死灵法师 role's settings in three groups: 骸骨 (starting curse and books per level), 亡灵
 * (curse and stamina changes tied to deaths, revivals and skeleton count) and 亡灵光环 (periodic
 * effects on nearby players). Initialize binds each entry under the 死灵法师 section via
 * ModConfig.BindL and is the only place the private setters are used. Some curse entries are
 * signed deltas rather than amounts, so their sign decides the direction of change.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 死灵法师：骸骨（初始诅咒、每关骸骨之书）、亡灵（死亡 / 复活 / 骷髅数改变诅咒与额外体力）、
    /// 亡灵光环（活人中毒、骷髅额外体力与无敌）。各项在 Initialize 绑定前为 null。
    /// </summary>
    public class NecromancerConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        // 【骸骨】
        public ConfigEntry<float> InitCurseAmount { get; private set; }
        /// <summary>
        /// A count of 骸骨之书 (BookOfBones) granted on each new level; 0 disables it.
        /// </summary>
        public ConfigEntry<int> BookCount { get; private set; }

        // 【亡灵】
        public ConfigEntry<float> DeathCurseReduce { get; private set; }
        /// <summary>
        /// Each death grants this on top of DeathCurseReduce. With the defaults, two deaths give
        /// 0.4 extra stamina and remove 0.1 curse.
        /// </summary>
        public ConfigEntry<float> DeathExtraStamina { get; private set; }
        /// <summary>
        /// This is a signed delta: positive raises the curse. Per the description, a player's first
        /// revival as a human in a round is not counted.
        /// </summary>
        public ConfigEntry<float> ReviveHumanCurse { get; private set; }
        /// <summary>
        /// This is also signed, and its default of -0.05 lowers the curse by 5 points for each
        /// skeleton revival.
        /// </summary>
        public ConfigEntry<float> ReviveSkeletonCurse { get; private set; }
        /// <summary>
        /// Stamina and curse ticks have separate intervals. With three skeletons and the defaults,
        /// each 60 s tick gives 3 × 0.05 = 0.15 stamina and 3 × -0.025 = -0.075 curse.
        /// </summary>
        public ConfigEntry<float> SkeletonStaminaIntervalSeconds { get; private set; }
        public ConfigEntry<float> SkeletonStaminaPer { get; private set; }
        public ConfigEntry<float> SkeletonCurseIntervalSeconds { get; private set; }
        public ConfigEntry<float> SkeletonCursePer { get; private set; }

        // 【亡灵光环】
        public ConfigEntry<float> AuraIntervalSeconds { get; private set; }
        /// <summary>
        /// A radius of 0 disables the whole aura, not just one effect. The necromancer is excluded
        /// from the count.
        /// </summary>
        public ConfigEntry<float> AuraRadius { get; private set; }
        /// <summary>
        /// Human players and skeleton players in range receive different effects on the same 5 s
        /// tick. Humans gain poison and skeletons gain stamina.
        /// </summary>
        public ConfigEntry<float> AuraHumanPoison { get; private set; }
        public ConfigEntry<float> AuraSkeletonStamina { get; private set; }
        /// <summary>
        /// Invincibility uses its own interval, independent of AuraIntervalSeconds. With the
        /// defaults, skeletons in range gain stamina every 5 s but invincibility only every 60 s.
        /// </summary>
        public ConfigEntry<float> AuraSkeletonInvincibleIntervalSeconds { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "死灵法师", "启用职业", true, "是否启用死灵法师职业。");
            MaxPlayers = ModConfig.BindL(config, "死灵法师", "最大人数", 1,  "死灵法师最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "死灵法师", "最小人数", 0,  "死灵法师最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "死灵法师", "抽取权重", 10, "随机分配时死灵法师被抽中的权重。");

            InitCurseAmount = ModConfig.BindL(config, "死灵法师", "骸骨-初始诅咒", 0.4f, "【骸骨】开局初始诅咒（0.40 = 40 点）。");
            BookCount       = ModConfig.BindL(config, "死灵法师", "骸骨-每关骸骨之书", 1, "【骸骨】每次进入新关卡获得的骸骨之书 BookOfBones 数量。设为 0 关闭。");

            DeathCurseReduce    = ModConfig.BindL(config, "死灵法师", "亡灵-死亡减诅咒", 0.05f, "【亡灵】每有一名玩家死亡，死灵法师减少的诅咒（0.05 = 5 点）。");
            DeathExtraStamina   = ModConfig.BindL(config, "死灵法师", "亡灵-死亡额外体力", 0.2f, "【亡灵】每有一名玩家死亡，死灵法师获得的额外体力（0.20 = 20 点）。");
            ReviveHumanCurse    = ModConfig.BindL(config, "死灵法师", "亡灵-复活为人类诅咒", 0.05f, "【亡灵】有玩家复活为人类时死灵法师的诅咒变化（正数增加，0.05 = 5 点）；每名玩家本局首次复活为人类不计。");
            ReviveSkeletonCurse = ModConfig.BindL(config, "死灵法师", "亡灵-复活为骷髅诅咒", -0.05f, "【亡灵】有玩家复活为骷髅时死灵法师的诅咒变化（负数减少，-0.05 = 减 5 点）。");
            SkeletonStaminaIntervalSeconds = ModConfig.BindL(config, "死灵法师", "亡灵-骷髅额外体力间隔", 60f, "【亡灵】每隔多少秒按场上骷髅玩家数结算一次额外体力（秒）。设为 0 关闭。");
            SkeletonStaminaPer  = ModConfig.BindL(config, "死灵法师", "亡灵-每骷髅额外体力", 0.05f, "【亡灵】每名骷髅玩家为死灵法师带来的额外体力（0.05 = 5 点）。");
            SkeletonCurseIntervalSeconds = ModConfig.BindL(config, "死灵法师", "亡灵-骷髅诅咒间隔", 60f, "【亡灵】每隔多少秒按场上骷髅玩家数结算一次诅咒（秒）。设为 0 关闭。");
            SkeletonCursePer    = ModConfig.BindL(config, "死灵法师", "亡灵-每骷髅诅咒", -0.025f, "【亡灵】每名骷髅玩家带来的诅咒变化（负数减少，-0.025 = 减 2.5 点）。");

            AuraIntervalSeconds = ModConfig.BindL(config, "死灵法师", "亡灵光环-间隔", 5f, "【亡灵光环】每隔多少秒结算一次光环（秒）。设为 0 关闭。");
            AuraRadius          = ModConfig.BindL(config, "死灵法师", "亡灵光环-半径", 15f, "【亡灵光环】光环半径（米），不含死灵法师自己。设为 0 关闭整个光环。");
            AuraHumanPoison     = ModConfig.BindL(config, "死灵法师", "亡灵光环-人类中毒", 0.025f, "【亡灵光环】每次为半径内人类玩家增加的中毒（0.025 = 2.5 点）。设为 0 关闭。");
            AuraSkeletonStamina = ModConfig.BindL(config, "死灵法师", "亡灵光环-骷髅额外体力", 0.025f, "【亡灵光环】每次为半径内骷髅玩家增加的额外体力（0.025 = 2.5 点）。设为 0 关闭。");
            AuraSkeletonInvincibleIntervalSeconds = ModConfig.BindL(config, "死灵法师", "亡灵光环-骷髅无敌间隔", 60f, "【亡灵光环】每隔多少秒让半径内的骷髅玩家获得一次无敌（奶白金）（秒）。设为 0 关闭。");
        }
    }
}
