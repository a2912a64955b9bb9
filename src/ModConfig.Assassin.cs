/*
 * Declares the assassin's config entries and binds them in one section: the four shared assignment
 * keys and the starting counts of two items. Every property stays null until Initialize runs, so
 * it must be called before any value is read.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 刺客：【刺杀】开局获得仪式匕首与吹箭筒。各项在 Initialize 绑定前为 null。
    /// </summary>
    public class AssassinConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        public ConfigEntry<int> InitDaggerCount { get; private set; }
        /// <summary>
        /// Both counts default to 1, so with default settings one of each item is configured.
        /// </summary>
        public ConfigEntry<int> InitBlowgunCount { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "刺客", "启用职业", true, "是否启用刺客职业。");
            MaxPlayers = ModConfig.BindL(config, "刺客", "最大人数", 1,  "刺客最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "刺客", "最小人数", 0,  "刺客最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "刺客", "抽取权重", 10, "随机分配时刺客被抽中的权重。");

            InitDaggerCount  = ModConfig.BindL(config, "刺客", "刺杀-仪式匕首数", 1, "【刺杀】开局放入物品栏的仪式匕首 RitualDagger 数量。默认 1。");
            InitBlowgunCount = ModConfig.BindL(config, "刺客", "刺杀-吹箭筒数", 1, "【刺杀】开局放入物品栏的吹箭筒 HealingDart Variant 数量。默认 1。两项都为 0 时不发放。");
        }
    }
}
