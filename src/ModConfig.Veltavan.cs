/*
 * Holds the 待皓 class settings and binds them all in Initialize under the section 待皓 through
 * ModConfig.BindL. The entries are grouped by skill: voice stamina, the forced slip, egg
 * production, the injury cut from nearby peers, meme conversion and the avatar override. Times are
 * in seconds, and the descriptions count stamina and injury amounts so that 1.0 is 100 points.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 待皓：【喂喂喂】讲话得额外体力；【脚滑】定时强制后空翻；【生产】定时产蛋、带蛋得额外体力；
    /// 【我们全都是】附近同类减损伤；【模因污染】吃下模因道具转职为待皓；【化身】统一装扮。
    /// 可传染职业。各项在 Initialize 绑定前为 null。
    /// </summary>
    public class VeltavanConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        public ConfigEntry<float> VoiceIntervalSeconds { get; private set; }
        public ConfigEntry<float> VoiceStamina { get; private set; }
        public ConfigEntry<float> SlipIntervalSeconds { get; private set; }
        public ConfigEntry<string> ProductionItem { get; private set; }
        public ConfigEntry<float> ProductionEggIntervalSeconds { get; private set; }
        public ConfigEntry<float> ProductionStaminaIntervalSeconds { get; private set; }
        public ConfigEntry<float> ProductionStamina { get; private set; }
        public ConfigEntry<float> AllSameIntervalSeconds { get; private set; }
        public ConfigEntry<float> AllSameRadius { get; private set; }
        public ConfigEntry<float> AllSameInjuryReduce { get; private set; }
        public ConfigEntry<bool> MemeEnabled { get; private set; }
        public ConfigEntry<string> MemeItem { get; private set; }

        // 【化身】装扮索引，负数 = 该部位不改
        public ConfigEntry<bool> AvatarEnabled { get; private set; }
        public ConfigEntry<int> AvatarSkin { get; private set; }
        public ConfigEntry<int> AvatarEyes { get; private set; }
        public ConfigEntry<int> AvatarMouth { get; private set; }
        public ConfigEntry<int> AvatarAccessory { get; private set; }
        public ConfigEntry<int> AvatarOutfit { get; private set; }
        public ConfigEntry<int> AvatarHat { get; private set; }
        public ConfigEntry<int> AvatarSash { get; private set; }
        public ConfigEntry<int> AvatarMedal { get; private set; }
        public ConfigEntry<float> AvatarMonitorSeconds { get; private set; }

        /// <summary>
        /// Until this runs every property is null, so it must come before any .Value read.
        /// </summary>
        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "待皓", "启用职业", true, "是否启用待皓职业。");
            // 待皓能通过【模因污染】把其他玩家转职为待皓，属于「可传染」职业，与区 / 榔王同类放宽。
            MaxPlayers = ModConfig.BindL(config, "待皓", "最大人数", 10, "待皓最多分配给几名玩家。设为 0 表示不限制。默认 10（可传染职业）。");
            MinPlayers = ModConfig.BindL(config, "待皓", "最小人数", 0,  "待皓最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "待皓", "抽取权重", 5,  "随机分配时待皓被抽中的权重。默认 5（可传染职业）。");

            VoiceIntervalSeconds = ModConfig.BindL(config, "待皓", "喂喂喂-间隔", 15f, "【喂喂喂】每隔多少秒检测一次是否在讲话（秒）。设为 0 关闭。");
            // At the defaults, a player heard at every 15-second check gains 0.05 four times a
            // minute, which is 0.2 or 20 points in all.
            VoiceStamina         = ModConfig.BindL(config, "待皓", "喂喂喂-额外体力", 0.05f, "【喂喂喂】检测时正在讲话则获得的额外体力（0.05 = 5 点）。设为 0 关闭。");
            SlipIntervalSeconds  = ModConfig.BindL(config, "待皓", "脚滑-间隔", 120f, "【脚滑】每隔多少秒强制待皓后空翻一次（必定摔倒）（秒）。设为 0 关闭。");
            // Defaults to the same prefab name as MemeItem, so by default the eggs this class
            // produces are also the items that convert other players who eat them.
            ProductionItem       = ModConfig.BindL(config, "待皓", "生产-物品", "NestEgg", "【生产】产出的蛋的预制体名；带着它时也按下方间隔获得额外体力。默认 NestEgg。");
            // With the defaults an egg arrives every 60 seconds, and a held egg pays 0.05 every 30
            // seconds, so holding one is worth 0.1 a minute.
            ProductionEggIntervalSeconds     = ModConfig.BindL(config, "待皓", "生产-产蛋间隔", 60f, "【生产】每隔多少秒获得 1 个蛋，物品栏满则在脚下生成（秒）。设为 0 关闭。");
            ProductionStaminaIntervalSeconds = ModConfig.BindL(config, "待皓", "生产-额外体力间隔", 30f, "【生产】物品栏中有蛋时，每隔多少秒获得一次额外体力（秒）。设为 0 关闭。");
            ProductionStamina    = ModConfig.BindL(config, "待皓", "生产-额外体力", 0.05f, "【生产】每次获得的额外体力（0.05 = 5 点）。设为 0 关闭。");
            AllSameIntervalSeconds = ModConfig.BindL(config, "待皓", "我们全都是-间隔", 10f, "【我们全都是】每隔多少秒结算一次（秒）。设为 0 关闭。");
            AllSameRadius        = ModConfig.BindL(config, "待皓", "我们全都是-半径", 50f, "【我们全都是】统计其他待皓的半径（米）。");
            // The cut grows with the count of other 待皓 inside AllSameRadius: with four of them
            // within 50 m, each 10-second tick removes 4 × 0.025 = 0.1, or 10 points.
            AllSameInjuryReduce  = ModConfig.BindL(config, "待皓", "我们全都是-减损伤", 0.025f, "【我们全都是】半径内每有 1 名其他待皓，自身减少的损伤（0.025 = 2.5 点）。设为 0 关闭。");
            MemeEnabled          = ModConfig.BindL(config, "待皓", "模因污染-启用", true, "【模因污染】房间里有待皓时，其他玩家吃下模因道具是否被转职为待皓。默认 true。");
            // Read as a comma-separated list of prefab names, so one string can name several
            // items; an empty value turns the skill off.
            MemeItem             = ModConfig.BindL(config, "待皓", "模因污染-物品", "NestEgg", "【模因污染】视为模因道具的预制体名（英文逗号分隔）。默认 NestEgg。留空关闭。");

            AvatarEnabled   = ModConfig.BindL(config, "待皓", "化身-启用", true, "【化身】是否把待皓的装扮改成下方各部位索引。默认 true。");
            // Every part defaults to index 0, so with AvatarEnabled on, all eight parts of every
            // 待皓 get the same look; -1 on a part keeps that part as the player set it.
            AvatarSkin      = ModConfig.BindL(config, "待皓", "化身-皮肤", 0, "【化身】皮肤索引，负数不改。");
            AvatarEyes      = ModConfig.BindL(config, "待皓", "化身-眼睛", 0, "【化身】眼睛索引，负数不改。");
            AvatarMouth     = ModConfig.BindL(config, "待皓", "化身-嘴", 0, "【化身】嘴索引，负数不改。");
            AvatarAccessory = ModConfig.BindL(config, "待皓", "化身-配饰", 0, "【化身】配饰索引，负数不改。");
            AvatarOutfit    = ModConfig.BindL(config, "待皓", "化身-衣服", 0, "【化身】衣服索引，负数不改。");
            AvatarHat       = ModConfig.BindL(config, "待皓", "化身-帽子", 0, "【化身】帽子索引，负数不改。");
            AvatarSash      = ModConfig.BindL(config, "待皓", "化身-绶带", 0, "【化身】绶带索引，负数不改。");
            AvatarMedal     = ModConfig.BindL(config, "待皓", "化身-徽章", 0, "【化身】徽章索引，负数不改。");
            // For 30 seconds after the look is applied, any part changed back is applied again.
            AvatarMonitorSeconds = ModConfig.BindL(config, "待皓", "化身-校正时长", 30f, "【化身】套用后持续校正装扮的时长（秒），期间被改回会再次套用。");
        }
    }
}
