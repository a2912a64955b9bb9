/*
 * Declares the Langwang role's settings and binds them in Initialize under the section "榔王".
 * Besides the usual assignment limits, the entries cover timed berry handouts with a weighted
 * green or purple pick, drowsiness for non-berry meals and for going too long without a berry,
 * injury per meal with an exemption list, and forced conversion of other players after a streak of
 * berry meals. Items are identified only by prefab-name strings, so the handout items, the berry
 * list and the blacklist line up only when the names match. Every property stays null until
 * Initialize runs.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {

    public class LangwangConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        // 【精品大果】
        public ConfigEntry<float> BerryIntervalSeconds { get; private set; }   // 发放间隔（秒）
        public ConfigEntry<string> GreenBerryItem { get; private set; }        // 「青荔莓」物品预制体名
        /// <summary>
        /// With the default weights 10 and 5 in a proportional draw, a handout is green 10/15 ≈ 67%
        /// of the time and purple 5/15 ≈ 33%.
        /// </summary>
        public ConfigEntry<int> GreenBerryWeight { get; private set; }         // 抽中权重
        public ConfigEntry<string> PurpleBerryItem { get; private set; }       // 「紫荔莓」物品预制体名
        public ConfigEntry<int> PurpleBerryWeight { get; private set; }        // 抽中权重
        /// <summary>
        /// Its default repeats the two handout names, so renaming GreenBerryItem or PurpleBerryItem
        /// without editing this list would leave handed-out berries no longer counted as berries.
        /// </summary>
        public ConfigEntry<string> BerryItems { get; private set; }            // 【上瘾】【没吃的赶紧戒】识别为"荔莓"的物品清单

        // 【上瘾】食用非荔莓食物增加困倦；超时未食用荔莓后每 5 秒追加困倦
        public ConfigEntry<float> AddictionDrowsyPerEat { get; private set; }      // 每次食用非荔莓食物增加的困倦
        /// <summary>
        /// With the defaults, drowsiness starts 300 s after the last berry and then rises by 0.05
        /// every 5 s, which is 0.6 for each further minute.
        /// </summary>
        public ConfigEntry<float> AddictionNoBerryInterval { get; private set; }   // 超过 N 秒未食用荔莓后开始每 5 秒增加困倦
        public ConfigEntry<float> AddictionTickInterval { get; private set; }      // 超时后每次增加困倦的间隔（秒）
        public ConfigEntry<float> AddictionDrowsyPerTick { get; private set; }     // 超时后每次增加的困倦

        // 【纤维化】食用任意物品增加损伤
        public ConfigEntry<float> FibrosisInjuryPerEat { get; private set; }       // 每次食用任意物品增加的损伤
        public ConfigEntry<string> FibrosisBlacklist { get; private set; }         // 食用该清单物品时不触发加损伤

        // 【没吃的赶紧戒】连续食用荔莓超过阈值则强制转职为榔王
        public ConfigEntry<bool> ConvertEnabled { get; private set; }              // 是否启用强制转职
        /// <summary>
        /// By its description the rule is a strict greater-than, so the default 3 fires on the
        /// fourth berry in a row, and any non-berry food resets the count.
        /// </summary>
        public ConfigEntry<int> ConvertStreak { get; private set; }                // 连续食用荔莓超过该次数则强制转职

        /// <summary>
        /// Must run before any property is read, because every entry starts null.
        /// </summary>
        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "榔王", "启用职业", true, "是否启用榔王职业。");
            // 榔王能通过【没吃的赶紧戒】把其他玩家强制转职为榔王 → 属于「可传染」职业，
            // 默认 10 人 / 权重 5。
            MaxPlayers = ModConfig.BindL(config, "榔王", "最大人数", 10, "榔王最多分配给几名玩家。设为 0 表示不限制。默认 10。\n" +
                "（榔王能通过【没吃的赶紧戒】把其他玩家强制转职为榔王，属于「可传染」职业，\n" +
                "故默认人数与待皓 / 区 同类放宽到 10，而不是 1。）\n" +
                "注：【没吃的赶紧戒】的强制转职不受本上限限制。");
            MinPlayers = ModConfig.BindL(config, "榔王", "最小人数", 0,  "榔王最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "榔王", "抽取权重", 5,  "随机分配时榔王被抽中的权重。默认 5（可传染职业，与待皓 / 区 同档，低于普通职业的 10）。");

            // Its description makes 0 mean no handouts, so this interval also serves as the
            // feature's switch.
            BerryIntervalSeconds   = ModConfig.BindL(config, "榔王", "精品大果-发放间隔", 100f, "【精品大果】每隔多少秒给每名榔王发放 1 个荔莓（秒）。默认 100。\n" +
                "优先放入 3 个物品栏空位；物品栏已满则在脚下生成。设为 0 关闭发放。");
            GreenBerryItem         = ModConfig.BindL(config, "榔王", "精品大果-青荔莓物品", "Kingberry Green", "【精品大果】「青荔莓」的物品预制体名。默认 Kingberry Green（绿王莓）。\n" +
                "食用后榔王获得一次加速效果。");
            GreenBerryWeight       = ModConfig.BindL(config, "榔王", "精品大果-青荔莓权重", 10, "【精品大果】抽中「青荔莓」的权重。默认 10。");
            PurpleBerryItem        = ModConfig.BindL(config, "榔王", "精品大果-紫荔莓物品", "Kingberry Purple", "【精品大果】「紫荔莓」的物品预制体名。默认 Kingberry Purple（紫王莓）。\n" +
                "食用后榔王获得一次无限体力效果。");
            PurpleBerryWeight      = ModConfig.BindL(config, "榔王", "精品大果-紫荔莓权重", 5, "【精品大果】抽中「紫荔莓」的权重。默认 5。");
            BerryItems             = ModConfig.BindL(config, "榔王", "荔莓物品", "Kingberry Green,Kingberry Purple", "【上瘾】【没吃的赶紧戒】中视为「荔莓」的物品预制体名，英文逗号分隔。\n" +
                "默认：绿王莓 / 紫王莓（王莓系列）。\n" +
                "若与实际游戏内「荔莓」称呼不符，请把真实预制体名填入此处（含青 / 紫荔莓）。");

            AddictionDrowsyPerEat  = ModConfig.BindL(config, "榔王", "上瘾-每次困倦", 0.30f, "【上瘾】榔王每次食用「非荔莓」食物时增加的困倦值（0.30 = 30 点）。默认 0.30。设为 0 关闭。");
            AddictionNoBerryInterval = ModConfig.BindL(config, "榔王", "上瘾-未食用间隔", 300f, "【上瘾】距上次食用荔莓超过多少秒后开始持续增加困倦（秒）。默认 300。");
            AddictionTickInterval  = ModConfig.BindL(config, "榔王", "上瘾-检查间隔", 5f, "【上瘾】超时后每隔多少秒结算一次困倦（秒）。默认 5。");
            AddictionDrowsyPerTick = ModConfig.BindL(config, "榔王", "上瘾-困倦", 0.05f, "【上瘾】超时后每次结算增加的困倦值（0.05 = 5 点）。默认 0.05。设为 0 关闭。");

            FibrosisInjuryPerEat   = ModConfig.BindL(config, "榔王", "纤维化-损伤", 0.05f, "【纤维化】榔王每次食用任意物品时增加的损伤值（0.05 = 5 点）。默认 0.05。设为 0 关闭。\n" +
                "（诡异菇、能量饮料、奶白金、大棒棒糖除外）");
            // Names such as Energy Drink contain spaces, so this list is separated by commas
            // alone.
            FibrosisBlacklist      = ModConfig.BindL(config, "榔王", "纤维化-黑名单", "Mushroom Glow,Cure-All,Energy Drink,FortifiedMilk,Lollipop", "【纤维化】食用这些物品时**不触发**加损伤（预制体名，英文逗号分隔）。\n" +
                "默认：诡异菇 Mushroom Glow（转职触发物品）、万灵药 Cure-All、能量饮料 Energy Drink、奶白金 FortifiedMilk、大棒棒糖 Lollipop。\n" +
                "⚠ 其中「万灵药 Cure-All」也在黑名单内（需求列举的 5 项之一），故实际豁免 5 项；效果描述里的括注按需求原文只写了 4 项。留空表示不设黑名单。");

            ConvertEnabled         = ModConfig.BindL(config, "榔王", "没吃的赶紧戒-启用", true, "【没吃的赶紧戒】本局存在榔王时，其他玩家连续食用荔莓超过指定次数会被强制转职为榔王。默认 true。");
            ConvertStreak          = ModConfig.BindL(config, "榔王", "没吃的赶紧戒-连续次数", 3, "【没吃的赶紧戒】连续食用荔莓的次数「大于」该值时触发强制转职（连续次数 > 本值）。默认 3（即连续第 4 次起触发）。\n" +
                "“连续”指期间没有食用非荔莓食物；玩家各局独立计数。设为 0 或负数关闭。");
        }
    }
}
