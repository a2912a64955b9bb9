/*
 * Holds the 野人 role's settings: periodic poison and spore reduction, a periodic item grant, and
 * injury for eating non-natural food. Initialize binds each entry under the 野人 section with
 * ModConfig.BindL and alone assigns the properties. Two entries are strings: one prefab name and
 * one comma-separated list.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 野人：【自然韧性】周期削减中毒与孢子；【不拿拿】定时获得粉莓蕉；【野性未泯】食用非自然食物受损伤。
    /// 各项在 Initialize 绑定前为 null。
    /// </summary>
    public class SavageConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        /// <summary>
        /// Poison and spores share this one interval. With the defaults, each tick every 5 s
        /// removes 0.025 of each, or 0.3 per minute.
        /// </summary>
        public ConfigEntry<float> CleanseIntervalSeconds { get; private set; }
        public ConfigEntry<float> CleansePoison { get; private set; }
        public ConfigEntry<float> CleanseSpores { get; private set; }
        /// <summary>
        /// Per the description, the item goes into the inventory first and is spawned at the
        /// player's feet when the inventory is full.
        /// </summary>
        public ConfigEntry<float> BananaIntervalSeconds { get; private set; }
        public ConfigEntry<int> BananaCount { get; private set; }
        /// <summary>
        /// A prefab name; an empty value turns the grant off, as does a count of 0.
        /// </summary>
        public ConfigEntry<string> BananaItem { get; private set; }
        public ConfigEntry<float> EatDamage { get; private set; }
        /// <summary>
        /// English commas separate the prefab names. The default lists one item, the one the
        /// description says triggers the role change.
        /// </summary>
        public ConfigEntry<string> EatBlacklist { get; private set; }
        /// <summary>
        /// When true, cooking a berry or mushroom makes it count as non-natural, so only raw
        /// natural food avoids EatDamage.
        /// </summary>
        public ConfigEntry<bool> CookedNaturalFoodTriggers { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "野人", "启用职业", true, "是否启用野人职业。");
            MaxPlayers = ModConfig.BindL(config, "野人", "最大人数", 1,  "野人最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "野人", "最小人数", 0,  "野人最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "野人", "抽取权重", 10, "随机分配时野人被抽中的权重。");

            CleanseIntervalSeconds = ModConfig.BindL(config, "野人", "自然韧性-间隔", 5f, "【自然韧性】每隔多少秒削减一次自身的中毒与孢子（秒，最低 1）。默认 5。");
            CleansePoison          = ModConfig.BindL(config, "野人", "自然韧性-中毒", 0.025f, "【自然韧性】每次削减的中毒（0.025 = 2.5 点）。设为 0 关闭。");
            CleanseSpores          = ModConfig.BindL(config, "野人", "自然韧性-孢子", 0.025f, "【自然韧性】每次削减的孢子（0.025 = 2.5 点）。设为 0 关闭。");
            BananaIntervalSeconds  = ModConfig.BindL(config, "野人", "不拿拿-间隔", 60f, "【不拿拿】每隔多少秒获得一次粉莓蕉（秒，最低 1）。优先放入物品栏，满了在脚下生成。默认 60。");
            BananaCount            = ModConfig.BindL(config, "野人", "不拿拿-数量", 1, "【不拿拿】每次获得的数量。设为 0 关闭。");
            BananaItem             = ModConfig.BindL(config, "野人", "不拿拿-物品", "Berrynana Pink", "【不拿拿】发放的物品预制体名。默认 Berrynana Pink（粉莓蕉）。留空关闭。");
            EatDamage              = ModConfig.BindL(config, "野人", "野性未泯-损伤", 0.05f, "【野性未泯】食用非自然食物（治疗类或烤熟的食物）时增加的损伤（0.05 = 5 点）。设为 0 关闭。");
            EatBlacklist           = ModConfig.BindL(config, "野人", "野性未泯-黑名单", "Mushroom Glow", "【野性未泯】食用这些物品不受损伤（预制体名，英文逗号分隔）。默认 Mushroom Glow（诡异菇，转职触发物品）。");
            CookedNaturalFoodTriggers = ModConfig.BindL(config, "野人", "野性未泯-熟自然食物也触发", true, "【野性未泯】烤熟的自然食物（浆果、蘑菇等）是否也算非自然食物。默认 true（只能吃生的）。");
        }
    }
}
