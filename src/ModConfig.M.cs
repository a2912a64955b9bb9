/*
 * Declares and binds the M class's config entries: the four shared assignment keys, the conversion
 * rate and periodic deduction of one skill, and the switch, interval and amount of a periodic
 * status reduction. Properties are null until Initialize runs.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// M：【享受】负面状态上升等量转化为额外体力，无负面时周期扣额外体力；【耐受】周期削减特定负面状态。
    /// 各项在 Initialize 绑定前为 null。
    /// </summary>
    public class MConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        /// <summary>
        /// Conversion example: a status rising by 0.1 gives 0.1 extra stamina with multiplier 1, or
        /// 0.05 with multiplier 0.5.
        /// </summary>
        public ConfigEntry<float> SufferMultiplier { get; private set; }
        public ConfigEntry<float> CleanIntervalSeconds { get; private set; }
        /// <summary>
        /// 0.05 on the 0..1 scale is 5 points removed per clean check, which runs every 30 s by
        /// default.
        /// </summary>
        public ConfigEntry<float> CleanDeduct { get; private set; }
        public ConfigEntry<bool> ToleranceEnabled { get; private set; }
        public ConfigEntry<float> ToleranceIntervalSeconds { get; private set; }
        /// <summary>
        /// Applied once per listed status each interval: 0.025 every 10 s is 2.5 points per status
        /// per tick, or 15 points a minute.
        /// </summary>
        public ConfigEntry<float> ToleranceReduce { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "M", "启用职业", true, "是否启用 M 职业。");
            MaxPlayers = ModConfig.BindL(config, "M", "最大人数", 1,  "M 最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "M", "最小人数", 0,  "M 最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "M", "抽取权重", 10, "随机分配时 M 被抽中的权重。");

            SufferMultiplier         = ModConfig.BindL(config, "M", "享受-转化倍率", 1f, "【享受】负面状态每上升 1 点，转化为多少点额外体力。默认 1（等量）。设为 0 关闭。");
            CleanIntervalSeconds     = ModConfig.BindL(config, "M", "享受-检测间隔", 30f, "【享受】每隔多少秒检测一次，身上没有任何特定负面状态时扣除额外体力（秒）。设为 0 关闭。");
            CleanDeduct              = ModConfig.BindL(config, "M", "享受-扣除额外体力", 0.05f, "【享受】检测时无负面状态所扣除的额外体力（0.05 = 5 点）。设为 0 关闭。");
            ToleranceEnabled         = ModConfig.BindL(config, "M", "耐受-启用", true, "【耐受】是否周期削减特定负面状态。默认 true。");
            ToleranceIntervalSeconds = ModConfig.BindL(config, "M", "耐受-间隔", 10f, "【耐受】每隔多少秒削减一次（秒）。设为 0 关闭。");
            ToleranceReduce          = ModConfig.BindL(config, "M", "耐受-削减量", 0.025f, "【耐受】每次削减的每种特定负面状态（0.025 = 2.5 点）。设为 0 关闭。");
        }
    }
}
