/*
 * Declares the astronaut role's settings as BepInEx config entries and binds them in Initialize,
 * all under the one section string "太空人". The properties have private setters, so each stays null
 * until Initialize(config) runs, and the code that reads them has to run after that call. The
 * entries cover the role's assignment limits and four effect groups: balloon floating,
 * chance-based pickup-to-backpack swaps, poison for unsafe food, and periodic hot/cold reduction
 * with an extra bonus on some statuses. Each entry comes from ModConfig.BindL with a section, a
 * distinct key, a default and a description, so each property maps to its own entry.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace RollOfTheScout;

public static partial class ModConfig {
    /// <summary>
    /// Holds one bound entry per setting, and readers take the current setting from each entry's
    /// Value rather than keeping a copy.
    /// </summary>
    public class AstronautConfig {
        /// <summary>
        /// These four assignment entries match the other roles' configs in shape; Weight is
        /// relative to the other roles' weights, not a percentage.
        /// </summary>
        public ConfigEntry<bool> Enabled { get; private set; }
        public ConfigEntry<int> MaxPlayers { get; private set; }
        public ConfigEntry<int> MinPlayers { get; private set; }
        public ConfigEntry<int> Weight { get; private set; }

        // 【轻飘飘】开局 + 周期性绑气球
        public ConfigEntry<int> FloatInitialBalloons { get; private set; }   // 开局初始气球数（0 = 不绑）
        /// <summary>
        /// With the defaults, 2 balloons at the start plus 2 every 120 s come to 2 + 5 × 2 = 12
        /// balloons after ten minutes, if none are lost in between.
        /// </summary>
        public ConfigEntry<float> FloatIntervalSeconds { get; private set; } // 周期间隔（秒，0 = 不绑）
        public ConfigEntry<int> FloatBalloonsPerTick { get; private set; }   // 每次绑几个气球
        public ConfigEntry<bool> FloatPickupDisappear { get; private set; }  // 拾取气球 / 一束气球时是否直接消失

        // 【飞起来】拾取物品概率变背包
        public ConfigEntry<bool> FlyEnabled { get; private set; }
        /// <summary>
        /// Both chances are fractions in 0..1, so 0.20 means about one eligible pickup in five.
        /// </summary>
        public ConfigEntry<float> FlyRocketpackChance { get; private set; }  // 火箭背包概率 0.2
        /// <summary>
        /// If the rocket roll runs first, as its description says, a jetpack comes from 0.8 × 0.10
        /// = 0.08 of eligible pickups, not 0.10.
        /// </summary>
        public ConfigEntry<float> FlyJetpackChance { get; private set; }     // 喷气背包概率 0.1
        public ConfigEntry<bool> FlyIncludeFood { get; private set; }        // 是否对食物物品也生效（默认 false）
        /// <summary>
        /// Names such as Mushroom Glow contain spaces, so the list is separated by commas alone.
        /// </summary>
        public ConfigEntry<string> FlyBlacklist { get; private set; }        // 特殊物品黑名单（英文逗号分隔）

        // 【太空食品安全】食用不符合条件的食物触发中毒（0.1）
        public ConfigEntry<float> FoodSafetyPoison { get; private set; }     // 每次增加的中毒值
        public ConfigEntry<string> FoodSafetyBlacklist { get; private set; } // 黑名单物品（不触发中毒），逗号分隔

        // 【我去，老美的NASA这么厉害】炎热/寒冷削减
        public ConfigEntry<float> NasaIntervalSeconds { get; private set; }  // 结算间隔（秒）
        /// <summary>
        /// At the default 5 s interval, 0.05 per tick removes 0.6 hot or 0.6 cold per minute.
        /// </summary>
        public ConfigEntry<float> NasaHotReduce { get; private set; }        // 每次减少的炎热
        public ConfigEntry<float> NasaColdReduce { get; private set; }       // 每次减少的寒冷
        /// <summary>
        /// The bonus is a flat amount per detected gain, so a large or small curse gain gets the
        /// same extra 0.025.
        /// </summary>
        public ConfigEntry<float> NasaExtraBonus { get; private set; }       // 获得蛛网/捕蝇草/诅咒时额外增加的同种状态值
        public ConfigEntry<float> NasaExtraCooldownSeconds { get; private set; } // 每次「额外增加」后的冷却秒数（防刷新独立计时器）

        /// <summary>
        /// Must run before any property is read, since every property starts null and only this
        /// method assigns them.
        /// </summary>
        public void Initialize(ConfigFile config) {
            Enabled    = ModConfig.BindL(config, "太空人", "启用职业", true, "是否启用太空人职业。");
            MaxPlayers = ModConfig.BindL(config, "太空人", "最大人数", 1,  "太空人最多分配给几名玩家。设为 0 表示不限制。");
            MinPlayers = ModConfig.BindL(config, "太空人", "最小人数", 0,  "太空人最少分配给几名玩家。人数不足时会优先补齐该职业。");
            Weight     = ModConfig.BindL(config, "太空人", "抽取权重", 10, "随机分配时太空人被抽中的权重。");

            FloatInitialBalloons  = ModConfig.BindL(config, "太空人", "轻飘飘-初始气球数", 2, "【轻飘飘】开局初始为太空人绑上的气球个数。默认 2。设为 0 关闭初始气球。");
            // Its description makes 0 mean off, so a zero here works as a switch and not as a
            // period.
            FloatIntervalSeconds  = ModConfig.BindL(config, "太空人", "轻飘飘-间隔", 120f, "【轻飘飘】每隔多少秒再次为该太空人绑上气球（秒）。默认 120（2 分钟）。设为 0 关闭周期绑气球。");
            FloatBalloonsPerTick  = ModConfig.BindL(config, "太空人", "轻飘飘-每次气球数", 2, "【轻飘飘】每到「轻飘飘-间隔」时为该太空人绑上的气球个数。默认 2。");
            FloatPickupDisappear  = ModConfig.BindL(config, "太空人", "轻飘飘-拾取气球消失", true, "【轻飘飘】太空人拾取「气球 Balloon」或「一束气球 BalloonBunch」时，物品是否直接消失（不进物品栏）。\n" +
                "默认 true。设为 false 则按原版正常拾取。");

            FlyEnabled            = ModConfig.BindL(config, "太空人", "飞起来-启用", true, "【飞起来】是否启用。默认 true。");
            FlyRocketpackChance   = ModConfig.BindL(config, "太空人", "飞起来-火箭背包概率", 0.20f, "【飞起来】拾取物品时变为火箭背包 Rocketpack 的概率（0.20 = 20%）。\n" +
                "概率判定成功时：拾取的物品直接消失，并在脚下生成 1 个火箭背包。默认 0.20。设为 0 关闭该分支。");
            FlyJetpackChance      = ModConfig.BindL(config, "太空人", "飞起来-喷气背包概率", 0.10f, "【飞起来】拾取物品时变为喷气背包 Jetpack 的概率（0.10 = 10%）。\n" +
                "先判定火箭背包分支，未命中时再判定本分支。命中时拾取物品消失并在脚下生成喷气背包。默认 0.10。设为 0 关闭该分支。");
            FlyIncludeFood        = ModConfig.BindL(config, "太空人", "飞起来-对食物物品也生效", false, "【飞起来】是否让「食物物品」也参与概率变化。默认 false。\n" +
                "需求口径：拾取「非食物物品（且不在特殊物品黑名单内）」的物品才有概率变为火箭背包 / 喷气背包；\n" +
                "拾取**食物物品**与**特殊物品黑名单**内的物品时必定保持不变、**不做概率判定**。\n" +
                "食物物品 = 带 Berry（浆果）/ Mushroom（蘑菇）/ PackagedFood（包装食物）标签，或 CookedAmount ≥ 1（烤过）的物品。\n" +
                "仅当你希望「连食物也可能变成背包」时才改为 true（会偏离需求口径）。");
            FlyBlacklist          = ModConfig.BindL(config, "太空人", "飞起来-特殊物品黑名单",
                "Mushroom Glow,Rocketpack,Jetpack,Flare,Strange Gem,Amulet_Healing,Amulet_SuperJump,Amulet_Clone,Amulet_InfiniteStamina,ScoutsHonor",
                "【飞起来】不受影响（不会被变成背包）的特殊物品预制体名，英文逗号分隔。\n" +
                "默认：诡异菇 Mushroom Glow、火箭背包 Rocketpack、喷气背包 Jetpack、信号棒 Flare、奇怪水晶 Strange Gem、童军的毅力/进取/盛情/野心（四种护符）、童军的荣耀 ScoutsHonor。");

            // Poison adds up per item eaten, so three unsafe meals at the default add 3 × 0.10 =
            // 0.30.
            FoodSafetyPoison      = ModConfig.BindL(config, "太空人", "太空食品安全-中毒", 0.10f, "【太空食品安全】太空人每次食用「不符合条件的食物」时增加的中毒值（0.10 = 10 点）。\n" +
                "符合条件 = 包装食物（PackagedFood 标签）或烤过的食物（CookedAmount ≥ 1）。\n" +
                "黑名单内的物品豁免、不触发中毒（不包括诡异菇、万灵药）。默认 0.10。设为 0 关闭。");
            FoodSafetyBlacklist   = ModConfig.BindL(config, "太空人", "太空食品安全-黑名单", "Mushroom Glow,Cure-All",
                "【太空食品安全】食用这些物品**不触发**中毒（预制体名，英文逗号分隔）。\n" +
                "默认 Mushroom Glow（诡异菇）/ Cure-All（万灵药）—— 即「不包括诡异菇、万灵药」。\n" +
                "留空表示不豁免任何物品（此时诡异菇、万灵药也会触发中毒）。");

            NasaIntervalSeconds   = ModConfig.BindL(config, "太空人", "NASA-间隔", 5f, "【我去，老美的NASA这么厉害】每隔多少秒结算一次「炎热 / 寒冷」削减（秒）。默认 5。");
            NasaHotReduce         = ModConfig.BindL(config, "太空人", "NASA-炎热", 0.05f, "【NASA】每次为该太空人减少的炎热（Hot）值（0.05 = 5 点）。默认 0.05。设为 0 关闭。");
            NasaColdReduce        = ModConfig.BindL(config, "太空人", "NASA-寒冷", 0.05f, "【NASA】每次为该太空人减少的寒冷（Cold）值（0.05 = 5 点）。默认 0.05。设为 0 关闭。");
            NasaExtraBonus        = ModConfig.BindL(config, "太空人", "NASA-额外增加", 0.025f, "【NASA】每次该太空人获得（增加）蛛网 / 捕蝇草 / 诅咒时，额外追加的同种状态值（0.025 = 2.5 点）。\n" +
                "即：诅咒每增加 X 点，会额外再 +2.5 诅咒；蛛网 / 捕蝇草同理。默认 0.025。设为 0 关闭。");
            NasaExtraCooldownSeconds = ModConfig.BindL(config, "太空人", "NASA-额外增加-冷却", 1f, "【NASA】每次为「蛛网 / 捕蝇草 / 诅咒」额外追加一次后，在多少秒内**不再检测、也不再追加**（秒）。\n" +
                "用于避免「主机读到的远端状态同步滞后 → 同一笔增加被反复识别 → 诅咒增加一次就无限连加」。\n" +
                "默认 1.0。设为 0 或负数关闭冷却（退回旧行为）。");
        }
    }
}
