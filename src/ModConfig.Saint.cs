/*
 * Holds the 圣人 role's settings: a per-level hunger clear with optional invincibility, periodic
 * stamina, a teaching effect on nearby players, extra injury whenever injury rises, and a switch
 * for immunity to other roles. Initialize binds all entries under the 圣人 section via
 * ModConfig.BindL and is the only writer of the properties.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 圣人：【辟谷养生】每关清空饥饿；【完美主义】周期额外体力；【教诲】周期影响身边玩家；
    /// 【跌落神坛】受伤时追加损伤；【超然物外】免疫部分职业效果。各项在 Initialize 绑定前为 null。
    /// </summary>
    public class SaintConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        /// <summary>
        /// The default 1 is the full scale (100 points), so hunger is emptied on each new level.
        /// </summary>
        public ConfigEntry<float> FastingHunger { get; private set; }
        public ConfigEntry<bool> FastingInvincible { get; private set; }
        /// <summary>
        /// With the default 1, every 60 s the extra stamina is refilled completely.
        /// </summary>
        public ConfigEntry<float> PerfectionIntervalSeconds { get; private set; }
        public ConfigEntry<float> PerfectionStamina { get; private set; }
        public ConfigEntry<float> TeachIntervalSeconds { get; private set; }
        public ConfigEntry<float> TeachRadius { get; private set; }
        /// <summary>
        /// Stamina and drowsiness land on the same tick, so nearby players get a buff and a cost
        /// together. With the defaults, over 30 s in range that is 10 ticks, giving 0.25 of each.
        /// </summary>
        public ConfigEntry<float> TeachStamina { get; private set; }
        public ConfigEntry<float> TeachDrowsy { get; private set; }
        /// <summary>
        /// This is how often injury is sampled to detect a rise, not a cooldown. 0 disables the
        /// check.
        /// </summary>
        public ConfigEntry<float> FallIntervalSeconds { get; private set; }
        /// <summary>
        /// The default 1 adds a full 100 points on any detected rise, so even a small hit knocks
        /// the 圣人 down.
        /// </summary>
        public ConfigEntry<float> FallInjury { get; private set; }
        /// <summary>
        /// Per the description, this lists the roles whose effects the 圣人 ignores: 潘多拉之子, 死灵法师, 舞王
        /// and 区.
        /// </summary>
        public ConfigEntry<bool> TranscendentEnabled { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "圣人", "启用职业", true, "是否启用圣人职业。");
            MaxPlayers = ModConfig.BindL(config, "圣人", "最大人数", 1,  "圣人最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "圣人", "最小人数", 0,  "圣人最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "圣人", "抽取权重", 10, "随机分配时圣人被抽中的权重。");

            FastingHunger     = ModConfig.BindL(config, "圣人", "辟谷养生-减饥饿", 1f, "【辟谷养生】每次进入新关卡减少的饥饿（1 = 100 点，即清零）。设为 0 关闭。");
            FastingInvincible = ModConfig.BindL(config, "圣人", "辟谷养生-无敌", true, "【辟谷养生】进入新关卡时是否同时获得一次无敌（奶白金）。默认 true。");
            PerfectionIntervalSeconds = ModConfig.BindL(config, "圣人", "完美主义-间隔", 60f, "【完美主义】每隔多少秒获得一次额外体力（秒，最低 1）。默认 60。");
            PerfectionStamina = ModConfig.BindL(config, "圣人", "完美主义-额外体力", 1f, "【完美主义】每次获得的额外体力（1 = 100 点，即回满）。设为 0 关闭。");
            TeachIntervalSeconds = ModConfig.BindL(config, "圣人", "教诲-间隔", 3f, "【教诲】每隔多少秒影响一次半径内的其他玩家（秒，最低 1）。默认 3。");
            TeachRadius       = ModConfig.BindL(config, "圣人", "教诲-半径", 15f, "【教诲】作用半径（米），不含圣人自己。");
            TeachStamina      = ModConfig.BindL(config, "圣人", "教诲-额外体力", 0.025f, "【教诲】每次为半径内其他玩家增加的额外体力（0.025 = 2.5 点）。设为 0 关闭。");
            TeachDrowsy       = ModConfig.BindL(config, "圣人", "教诲-困倦", 0.025f, "【教诲】每次为半径内其他玩家增加的困倦（0.025 = 2.5 点）。设为 0 关闭。");
            FallIntervalSeconds = ModConfig.BindL(config, "圣人", "跌落神坛-检测间隔", 0.5f, "【跌落神坛】每隔多少秒检测一次圣人的损伤是否上升（秒）。设为 0 关闭。");
            FallInjury        = ModConfig.BindL(config, "圣人", "跌落神坛-追加损伤", 1f, "【跌落神坛】损伤上升时追加的损伤（1 = 100 点，即受伤即倒）。设为 0 关闭。");
            TranscendentEnabled = ModConfig.BindL(config, "圣人", "超然物外-启用", true, "【超然物外】圣人是否免疫潘多拉之子、死灵法师、舞王、区的职业效果。默认 true。");
        }
    }
}
