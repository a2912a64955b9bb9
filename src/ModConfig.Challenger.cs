/*
 * Declares and binds the challenger's config entries under one section. These cover the four
 * shared assignment keys, starting and post-revive curse and petrify levels, the counts of two
 * starting items, a Pandora immunity switch and a self-injury amount. Initialize must run before
 * any property is read.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 挑战者：【极限】初始高诅咒高石化、复活回到固定值；【顶级玩家】自带黄金抓钩与滑翔翼、免疫潘多拉；
    /// 【不屑】抓钩勾中玩家时自身损伤。各项在 Initialize 绑定前为 null。
    /// </summary>
    public class ChallengerConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        /// <summary>
        /// Status amounts use the 0..1 scale, so the 0.4 defaults mean 40 points.
        /// </summary>
        public ConfigEntry<float> InitCurseAmount { get; private set; }
        public ConfigEntry<float> InitPetrifyAmount { get; private set; }
        public ConfigEntry<float> ReviveCurseFixed { get; private set; }
        public ConfigEntry<float> RevivePetrifyFixed { get; private set; }
        /// <summary>
        /// Both item counts default to 1; according to the description, nothing is handed out only
        /// when both are 0.
        /// </summary>
        public ConfigEntry<int> GoldenHookCount { get; private set; }
        public ConfigEntry<int> GliderCount { get; private set; }
        public ConfigEntry<bool> TopPlayerPandoraImmune { get; private set; }
        /// <summary>
        /// Each hook hit on a player adds this amount, so two hits at the 0.5 default add 1.0 in
        /// total.
        /// </summary>
        public ConfigEntry<float> DisdainInjury { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "挑战者", "启用职业", true, "是否启用挑战者职业。");
            // Defaults of MaxPlayers 1 and MinPlayers 0 mean at most one challenger and none
            // guaranteed.
            MaxPlayers = ModConfig.BindL(config, "挑战者", "最大人数", 1,  "挑战者最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "挑战者", "最小人数", 0,  "挑战者最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "挑战者", "抽取权重", 10, "随机分配时挑战者被抽中的权重。");

            InitCurseAmount    = ModConfig.BindL(config, "挑战者", "极限-初始诅咒", 0.4f, "【极限】开局初始诅咒（0.40 = 40 点）。");
            InitPetrifyAmount  = ModConfig.BindL(config, "挑战者", "极限-初始石化", 0.4f, "【极限】开局初始石化（0.40 = 40 点）。");
            ReviveCurseFixed   = ModConfig.BindL(config, "挑战者", "复活-固定诅咒", 0.4f, "复活后诅咒设为该值（0.40 = 40 点），不继承死亡时的诅咒。");
            RevivePetrifyFixed = ModConfig.BindL(config, "挑战者", "复活-固定石化", 0.4f, "复活后石化设为该值（0.40 = 40 点）。");
            GoldenHookCount    = ModConfig.BindL(config, "挑战者", "顶级玩家-黄金抓钩数", 1, "【顶级玩家】开局强制放入物品栏的黄金抓钩 RescueHook_Infinite 数量。");
            GliderCount        = ModConfig.BindL(config, "挑战者", "顶级玩家-滑翔翼数", 1, "【顶级玩家】开局强制放入物品栏的滑翔翼 Glider 数量。两项都为 0 时不发放。");
            TopPlayerPandoraImmune = ModConfig.BindL(config, "挑战者", "顶级玩家-免疫潘多拉", true, "【顶级玩家】是否免疫潘多拉之子施加的潘多拉魔盒。默认 true。");
            DisdainInjury      = ModConfig.BindL(config, "挑战者", "不屑-损伤", 0.5f, "【不屑】用抓钩勾中玩家时自身增加的损伤（0.50 = 50 点）。设为 0 关闭。");
        }
    }
}
