/*
 * Holds the settings of the 旗手 class as ConfigEntry properties and fills them in Initialize, each
 * through ModConfig.BindL under the section 旗手 with a key, a default and a description; callers
 * read them through .Value only after that call.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 旗手：【执旗】每关获得检查点旗标；插旗立即净化半径内负面并自身石化，延迟后全员随机获得祝福。
    /// 各项在 Initialize 绑定前为 null。
    /// </summary>
    public class StandardBearerConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        public ConfigEntry<int> FlagCount { get; private set; }
        public ConfigEntry<float> CleanseRadius { get; private set; }
        public ConfigEntry<bool> CleanseIncludeSelf { get; private set; }
        public ConfigEntry<float> CleanseSelfPetrify { get; private set; }
        public ConfigEntry<float> EffectDelaySeconds { get; private set; }
        public ConfigEntry<int> EffectCountMin { get; private set; }
        public ConfigEntry<int> EffectCountMax { get; private set; }
        public ConfigEntry<int> StaminaWeight { get; private set; }
        public ConfigEntry<int> SprintWeight { get; private set; }
        public ConfigEntry<int> InvincibleWeight { get; private set; }
        public ConfigEntry<float> SprintDrowsyClearAmount { get; private set; }
        public ConfigEntry<float> StaminaDrowsyClearAmount { get; private set; }

        /// <summary>
        /// Must run before any property is read, because until then every property is null and
        /// .Value throws a NullReferenceException.
        /// </summary>
        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "旗手", "启用职业", true, "是否启用旗手职业。");
            MaxPlayers = ModConfig.BindL(config, "旗手", "最大人数", 1,  "旗手最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "旗手", "最小人数", 0,  "旗手最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "旗手", "抽取权重", 10, "随机分配时旗手被抽中的权重。");

            FlagCount          = ModConfig.BindL(config, "旗手", "执旗-每关旗标数", 1, "【执旗】每次进入新关卡获得的检查点旗标 Flag_Plantable_Checkpoint 数量。设为 0 关闭。");
            CleanseRadius      = ModConfig.BindL(config, "旗手", "执旗-净化半径", 15f, "【执旗】插旗时立即清除负面状态（不含诅咒 / 石化）的半径（米）。设为 0 关闭净化及其石化代价。");
            CleanseIncludeSelf = ModConfig.BindL(config, "旗手", "执旗-净化含自身", true, "【执旗】净化是否包括旗手自己。默认 true。");
            // The description counts 1.0 as 100 points, so the default 0.1f adds 10 points of
            // petrification to the planter for each cleanse.
            CleanseSelfPetrify = ModConfig.BindL(config, "旗手", "执旗-自身石化", 0.1f, "【执旗】每次插旗净化后旗手自身增加的石化（0.10 = 10 点）。设为 0 关闭。");
            EffectDelaySeconds = ModConfig.BindL(config, "旗手", "执旗-祝福延迟", 3f, "【执旗】插旗后多少秒为全体存活玩家结算祝福（秒）。默认 3。");
            // Both bounds default to 1, so by default every player gets exactly one blessing;
            // raising EffectCountMax to 3 lets the count fall anywhere from 1 to 3.
            EffectCountMin     = ModConfig.BindL(config, "旗手", "执旗-祝福最少", 1, "【执旗】每名玩家获得的祝福数量下限（至少 1）。");
            EffectCountMax     = ModConfig.BindL(config, "旗手", "执旗-祝福最多", 1, "【执旗】每名玩家获得的祝福数量上限，数量在 [最少, 最多] 之间随机。");
            // The three blessing weights all default to 10, so no blessing is favoured; a weight
            // of 0 removes that blessing from the draw.
            StaminaWeight      = ModConfig.BindL(config, "旗手", "执旗-无限体力权重", 10, "【执旗】祝福「无限体力」的抽取权重。设为 0 不抽。");
            SprintWeight       = ModConfig.BindL(config, "旗手", "执旗-加速权重", 10, "【执旗】祝福「加速」的抽取权重。设为 0 不抽。");
            InvincibleWeight   = ModConfig.BindL(config, "旗手", "执旗-无敌权重", 10, "【执旗】祝福「无敌」（奶白金）的抽取权重。设为 0 不抽。");
            SprintDrowsyClearAmount  = ModConfig.BindL(config, "旗手", "执旗-加速清除困倦", 0.25f, "【执旗】「加速」祝福结束后为该玩家清除的困倦（0.25 = 25 点）。设为 0 关闭。");
            // Stored in this section but keyed without the 执旗- prefix, because its description
            // makes it cover the mod's infinite-stamina effect for every class.
            StaminaDrowsyClearAmount = ModConfig.BindL(config, "旗手", "无限体力-清除困倦", 0.25f, "本模组发放的「无限体力」效果结束、随后的困倦出现时清除的困倦（0.25 = 25 点），对所有职业生效。设为 0 关闭。");
        }
    }
}
