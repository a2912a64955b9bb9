/*
 * Holds the 潘多拉之子 role's settings: a periodic Pandora box applied to players within a radius, and
 * a periodic self-curse. Initialize binds each entry under the 潘多拉之子 section through
 * ModConfig.BindL and is the only writer of the properties. The two timers are separate, so the
 * box and the curse tick independently.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 潘多拉之子：定时向半径内玩家施加潘多拉魔盒，自身诅咒持续叠加。各项在 Initialize 绑定前为 null。
    /// </summary>
    public class PandoraConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        /// <summary>
        /// Per the description, the interval has a floor of 1 s. The default 180 applies the box
        /// every three minutes.
        /// </summary>
        public ConfigEntry<float> BoxIntervalSeconds { get; private set; }
        public ConfigEntry<float> BoxRadius { get; private set; }
        /// <summary>
        /// The role's own player is excluded from the box by default, and true includes them.
        /// </summary>
        public ConfigEntry<bool> BoxIncludeSelf { get; private set; }
        public ConfigEntry<float> CurseIntervalSeconds { get; private set; }
        /// <summary>
        /// The curse keeps stacking with no cap in this config. With the defaults, it adds 0.025
        /// every 60 s, giving 0.15 after six minutes.
        /// </summary>
        public ConfigEntry<float> CurseAmount { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "潘多拉之子", "启用职业", true, "是否启用潘多拉之子职业。");
            MaxPlayers = ModConfig.BindL(config, "潘多拉之子", "最大人数", 1,  "潘多拉之子最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "潘多拉之子", "最小人数", 0,  "潘多拉之子最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "潘多拉之子", "抽取权重", 10, "随机分配时潘多拉之子被抽中的权重。");

            BoxIntervalSeconds   = ModConfig.BindL(config, "潘多拉之子", "潘多拉魔盒-间隔", 180f, "【潘多拉】每隔多少秒向半径内的玩家施加一次潘多拉魔盒（秒，最低 1）。默认 180。");
            BoxRadius            = ModConfig.BindL(config, "潘多拉之子", "潘多拉魔盒-半径", 5f, "【潘多拉】作用半径（米）。默认 5。");
            BoxIncludeSelf       = ModConfig.BindL(config, "潘多拉之子", "潘多拉魔盒-含自身", false, "【潘多拉】潘多拉之子自己是否也被施加魔盒。默认 false。");
            CurseIntervalSeconds = ModConfig.BindL(config, "潘多拉之子", "自增诅咒-间隔", 60f, "【自增诅咒】每隔多少秒为潘多拉之子自身叠加一次诅咒（秒，最低 1）。默认 60。");
            CurseAmount          = ModConfig.BindL(config, "潘多拉之子", "自增诅咒-量", 0.025f, "【自增诅咒】每次叠加的诅咒（0.025 = 2.5 点）。设为 0 关闭。");
        }
    }
}
