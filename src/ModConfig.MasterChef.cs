/*
 * Holds the 特级厨师 role's settings as ConfigEntry properties. Initialize binds each one through
 * ModConfig.BindL under the 特级厨师 section, passing a Chinese key, a default and a description. Only
 * Initialize can assign the properties, because their setters are private. Code that reads a value
 * must therefore run after Initialize has been called on this instance.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 特级厨师：【自带厨具】开局与定时获得便携烤炉；【烹饪】烤任意物品解饿；【煤气中毒】每烤若干次中毒；
    /// 【破坏大师】烤非食物得额外体力；手持烤炉时周期炎热。各项在 Initialize 绑定前为 null。
    /// </summary>
    public class MasterChefConfig {
        /// <summary>
        /// The first four entries (enable, max, min, weight) appear in every role class with the
        /// same keys and meanings. Only the section name differs between roles.
        /// </summary>
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        /// <summary>
        /// This is a count of stoves, not a fraction. With the default of 1, one stove is handed
        /// out at round start, and 0 hands out none.
        /// </summary>
        public ConfigEntry<int> InitialStoveCount { get; private set; }
        public ConfigEntry<float> StoveIntervalSeconds { get; private set; }
        public ConfigEntry<int> StoveCountPerInterval { get; private set; }
        /// <summary>
        /// Amounts are fractions of a 0–1 scale, where 0.05 means 5 points. The default therefore
        /// removes 5 points of hunger per cook.
        /// </summary>
        public ConfigEntry<float> CookHungerReduce { get; private set; }
        /// <summary>
        /// This is a cook count. With the defaults of 3 and GasPoisonAmount 0.1, nine cooks in one
        /// round add 0.3 (30 points) of poison in total.
        /// </summary>
        public ConfigEntry<int> GasPoisonEveryCooks { get; private set; }
        public ConfigEntry<float> GasPoisonAmount { get; private set; }
        /// <summary>
        /// This is a cooldown in seconds, not a fixed period. At the default of 60, cooking
        /// non-food grants at most 0.1 extra stamina per minute.
        /// </summary>
        public ConfigEntry<float> BreakerIntervalSeconds { get; private set; }
        public ConfigEntry<float> BreakerStamina { get; private set; }
        /// <summary>
        /// With the defaults of 10 s and 0.025, holding the stove for one minute adds 0.15 (15
        /// points) of heat.
        /// </summary>
        public ConfigEntry<float> HandWarmerIntervalSeconds { get; private set; }
        public ConfigEntry<float> HandWarmerHot { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "特级厨师", "启用职业", true, "是否启用特级厨师职业。");
            MaxPlayers = ModConfig.BindL(config, "特级厨师", "最大人数", 1,  "特级厨师最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "特级厨师", "最小人数", 0,  "特级厨师最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "特级厨师", "抽取权重", 10, "随机分配时特级厨师被抽中的权重。");

            InitialStoveCount     = ModConfig.BindL(config, "特级厨师", "自带厨具-开局数量", 1, "【自带厨具】开局获得的便携烤炉 PortableStovetopItem 数量。设为 0 不发放。");
            StoveIntervalSeconds  = ModConfig.BindL(config, "特级厨师", "自带厨具-发放间隔", 180f, "【自带厨具】每隔多少秒再获得便携烤炉（秒）。设为 0 关闭。");
            StoveCountPerInterval = ModConfig.BindL(config, "特级厨师", "自带厨具-每次数量", 1, "【自带厨具】每次发放的便携烤炉数量（至少 1）。");
            CookHungerReduce      = ModConfig.BindL(config, "特级厨师", "烹饪-减饥饿", 0.05f, "【烹饪】每烤一次任意物品自身减少的饥饿（0.05 = 5 点）。设为 0 关闭。");
            GasPoisonEveryCooks   = ModConfig.BindL(config, "特级厨师", "煤气中毒-次数", 3, "【煤气中毒】本局每烤多少次中毒一次。设为 0 关闭。");
            GasPoisonAmount       = ModConfig.BindL(config, "特级厨师", "煤气中毒-中毒", 0.1f, "【煤气中毒】每次增加的中毒（0.10 = 10 点）。设为 0 关闭。");
            BreakerIntervalSeconds = ModConfig.BindL(config, "特级厨师", "破坏大师-冷却", 60f, "【破坏大师】烤非食物（道具）获得额外体力的冷却（秒）。设为 0 关闭。");
            BreakerStamina        = ModConfig.BindL(config, "特级厨师", "破坏大师-额外体力", 0.1f, "【破坏大师】每次获得的额外体力（0.10 = 10 点）。设为 0 关闭。");
            HandWarmerIntervalSeconds = ModConfig.BindL(config, "特级厨师", "暖手-间隔", 10f, "手持便携烤炉时每隔多少秒增加一次炎热（秒）。设为 0 关闭。");
            HandWarmerHot         = ModConfig.BindL(config, "特级厨师", "暖手-炎热", 0.025f, "手持便携烤炉时每次增加的炎热（0.025 = 2.5 点）。设为 0 关闭。");
        }
    }
}
