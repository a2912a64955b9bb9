/*
 * Declares and binds the doctor's config entries in four groups: the shared assignment keys; a
 * per-level medical backpack with an item count and one draw weight per item; two periodic area
 * reductions, each with its own interval, radius, amount and multiplier; and a death-triggered
 * self-injury with a cooldown. Initialize must run before any property is read.
 */
using BepInEx.Configuration;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// 医生：每关医疗物资背包、护理学（范围减损伤）、毒理学（范围减中毒与孢子）、共情（队友死亡自伤）。
    /// 各项在 Initialize 绑定前为 null。
    /// </summary>
    public class DoctorConfig {
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        // 医疗物资：每关背包
        public ConfigEntry<int> BackpackItemCount { get; private set; }
        /// <summary>
        /// Weights are relative: with all five at 10, each draw has a 10/50 = 20% chance per item.
        /// Because draws are independent, the same item can come up more than once.
        /// </summary>
        public ConfigEntry<int> BandagesWeight { get; private set; }
        public ConfigEntry<int> MedicinalRootWeight { get; private set; }
        public ConfigEntry<int> FirstAidKitWeight { get; private set; }
        public ConfigEntry<int> CureAllWeight { get; private set; }
        public ConfigEntry<int> HealingPuffShroomWeight { get; private set; }

        // 【护理学】
        public ConfigEntry<float> NursingInterval { get; private set; }
        public ConfigEntry<float> NursingRadius { get; private set; }
        /// <summary>
        /// 0.025 on the 0..1 scale is 2.5 points per player per tick; at the 8 s default that is
        /// about 0.31 points per second.
        /// </summary>
        public ConfigEntry<float> NursingAlly { get; private set; }
        /// <summary>
        /// The doctor's own reduction is NursingAlly × this value: 0.025 × 1 = 0.025 by default, or
        /// 0.05 with a multiplier of 2.
        /// </summary>
        public ConfigEntry<float> NursingSelfMultiplier { get; private set; }

        // 【毒理学】
        public ConfigEntry<float> PoisonReduceInterval { get; private set; }
        public ConfigEntry<float> PoisonReduceRadius { get; private set; }
        /// <summary>
        /// The same amount applies to poison and to spores separately, so one tick at the default
        /// removes 2.5 points of each.
        /// </summary>
        public ConfigEntry<float> PoisonReduceAlly { get; private set; }
        public ConfigEntry<float> PoisonReduceSelfMultiplier { get; private set; }

        // 【共情】
        public ConfigEntry<float> EmpathyDamage { get; private set; }
        /// <summary>
        /// With the 0.1 damage and 5 s defaults, three deaths within 5 s add 0.1 once, while three
        /// deaths 6 s apart add 0.3.
        /// </summary>
        public ConfigEntry<float> EmpathyCooldown { get; private set; }

        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "医生", "启用职业", true, "是否启用医生职业。");
            MaxPlayers = ModConfig.BindL(config, "医生", "最大人数", 1,  "医生最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "医生", "最小人数", 0,  "医生最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "医生", "抽取权重", 10, "随机分配时医生被抽中的权重。");

            BackpackItemCount       = ModConfig.BindL(config, "医生", "背包物品数", 4, "每次进入新关卡直接装备到医生身上的背包内装入几件医疗物资（0~4），按下方权重独立随机抽取。");
            BandagesWeight          = ModConfig.BindL(config, "医生", "物品权重-绷带", 10, "物品池权重：绷带 Bandages。");
            MedicinalRootWeight     = ModConfig.BindL(config, "医生", "物品权重-医药草", 10, "物品池权重：医药草 MedicinalRoot。");
            FirstAidKitWeight       = ModConfig.BindL(config, "医生", "物品权重-急救包", 10, "物品池权重：急救包 FirstAidKit。");
            CureAllWeight           = ModConfig.BindL(config, "医生", "物品权重-万灵药", 10, "物品池权重：万灵药 Cure-All。");
            HealingPuffShroomWeight = ModConfig.BindL(config, "医生", "物品权重-治疗菇", 10, "物品池权重：治疗菇 HealingPuffShroom。");

            // Interval values are stored as given; the 0.5 s floor in the description is not
            // applied at binding.
            NursingInterval       = ModConfig.BindL(config, "医生", "护理学-间隔", 8f, "【护理学】每隔多少秒为半径内的玩家减少一次损伤（秒，最低 0.5）。默认 8。");
            NursingRadius         = ModConfig.BindL(config, "医生", "护理学-半径", 5f, "【护理学】作用半径（米），含医生自己。默认 5。");
            NursingAlly           = ModConfig.BindL(config, "医生", "护理学-减损伤", 0.025f, "【护理学】每次为半径内每名玩家减少的损伤（0.025 = 2.5 点）。设为 0 关闭。");
            NursingSelfMultiplier = ModConfig.BindL(config, "医生", "护理学-自身倍率", 1f, "【护理学】医生自身的减损伤 = 上一项 × 本倍率。默认 1。");

            PoisonReduceInterval       = ModConfig.BindL(config, "医生", "毒理学-间隔", 3f, "【毒理学】每隔多少秒为半径内的玩家减少一次中毒与孢子（秒，最低 0.5）。默认 3。");
            PoisonReduceRadius         = ModConfig.BindL(config, "医生", "毒理学-半径", 5f, "【毒理学】作用半径（米），含医生自己。默认 5。");
            PoisonReduceAlly           = ModConfig.BindL(config, "医生", "毒理学-减中毒孢子", 0.025f, "【毒理学】每次为半径内每名玩家减少的中毒与孢子（各 0.025 = 2.5 点）。设为 0 关闭。");
            PoisonReduceSelfMultiplier = ModConfig.BindL(config, "医生", "毒理学-自身倍率", 1f, "【毒理学】医生自身的减少量 = 上一项 × 本倍率。默认 1。");

            EmpathyDamage   = ModConfig.BindL(config, "医生", "共情-损伤", 0.1f, "【共情】每有队友死亡，医生增加的损伤（0.10 = 10 点）。");
            EmpathyCooldown = ModConfig.BindL(config, "医生", "共情-冷却", 5f, "【共情】两次共情损伤之间的最短间隔（秒），冷却内的死亡不再结算。设为 0 关闭冷却。");
        }
    }
}
