/*
 * Declares and binds the dancer's config entries: the four shared assignment keys, the emote names
 * treated as dancing, and the amounts, radii and timers of three dance-driven skills. Properties
 * are null until Initialize runs.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 舞王：【舞动青春】跳舞时半径内舞王各得额外体力；【全场欢呼】跳舞时强制周围玩家共舞；
    /// 【狂热舞者】定时强制后空翻。各项在 Initialize 绑定前为 null。
    /// </summary>
    public class DancerConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        public ConfigEntry<string> DanceEmoteNames { get; private set; }
        public ConfigEntry<float> YouthStamina { get; private set; }
        public ConfigEntry<float> YouthRadius { get; private set; }
        public ConfigEntry<float> YouthCooldownSeconds { get; private set; }
        public ConfigEntry<float> CheerRadius { get; private set; }
        public ConfigEntry<float> FrenzyIntervalSeconds { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "舞王", "启用职业", true, "是否启用舞王职业。");
            MaxPlayers = ModConfig.BindL(config, "舞王", "最大人数", 1,  "舞王最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "舞王", "最小人数", 0,  "舞王最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "舞王", "抽取权重", 10, "随机分配时舞王被抽中的权重。");

            // One comma-separated string with three default names. The first name is the one used
            // to force dancing, so reordering the list changes which animation is forced.
            DanceEmoteNames      = ModConfig.BindL(config, "舞王", "跳舞动作名", "A_Scout_Emote_Dance,A_Scout_Emote_Dance1,A_Scout_Emote_Dance2",
                "视为「跳舞」的表情动画名（英文逗号分隔，大小写不敏感；名字含 dance 的也算）。第一个用于强制跳舞。");
            // 0.025 on the 0..1 scale, so one trigger gives 2.5 points to the dancer and to each
            // other dancer inside the 10 m radius.
            YouthStamina         = ModConfig.BindL(config, "舞王", "舞动青春-额外体力", 0.025f, "【舞动青春】跳舞时跳舞者与半径内的舞王各获得的额外体力（0.025 = 2.5 点）。设为 0 关闭。");
            YouthRadius          = ModConfig.BindL(config, "舞王", "舞动青春-半径", 10f, "【舞动青春】作用半径（米）。");
            YouthCooldownSeconds = ModConfig.BindL(config, "舞王", "舞动青春-冷却", 5f, "【舞动青春】同一跳舞者两次触发之间的最短间隔（秒）。设为 0 关闭冷却。");
            CheerRadius          = ModConfig.BindL(config, "舞王", "全场欢呼-半径", 10f, "【全场欢呼】舞王跳舞时强制一起跳舞的半径（米）。");
            // The interval is in seconds; 60 gives one forced backflip per minute.
            FrenzyIntervalSeconds = ModConfig.BindL(config, "舞王", "狂热舞者-间隔", 60f, "【狂热舞者】每隔多少秒强制舞王后空翻一次（必定摔倒）（秒）。设为 0 关闭。");
        }
    }
}
