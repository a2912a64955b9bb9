/*
 * Binds the tunable values of eight player roles to the mod's BepInEx config file, one nested
 * class per role. Each class keeps its values as ConfigEntry properties with private setters and
 * fills them all in a single Initialize call. That call passes the shared ConfigFile, one fixed
 * section name, a key, a default and a description to BindL for every entry. Initialize has to run
 * before any property is read, because until then every property is null. Every role starts with
 * the same four basic entries (enabled flag, maximum and minimum count, draw weight) before its
 * ability settings.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace RollOfTheScout
{
    public static partial class ModConfig
    {
        // =====================================================
        // 每个职业一个独立的 section（嵌套配置类）。
        // 新增职业时：复制一份 public class XxxConfig 并改名。
        // =====================================================

        public partial class CookConfig
        {
            /// <summary>
            /// The setters are private, so only this class's Initialize can assign the entries.
            /// Callers get the ConfigEntry objects themselves and read their current values through
            /// them.
            /// </summary>
            public ConfigEntry<bool> Enabled { get; private set; }
            /// <summary>
            /// The maximum and minimum are bound as two independent entries. This class enforces no
            /// relation between them, so a file holding minimum 2 and maximum 1 is bound exactly as
            /// written.
            /// </summary>
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            /// <summary>
            /// The draw weight is an int entry, so fractional weights cannot be stored.
            /// </summary>
            public ConfigEntry<int> Weight { get; private set; }
            public ConfigEntry<int> InitialStoveCount { get; private set; }
            public ConfigEntry<float> StoveIntervalSeconds { get; private set; }
            public ConfigEntry<int> StoveCountPerInterval { get; private set; }
            public ConfigEntry<float> SupportRadius { get; private set; }
            public ConfigEntry<float> FoodIntervalSeconds { get; private set; }
            /// <summary>
            /// This holds one comma-separated string rather than a list, so splitting and trimming
            /// the names is up to whoever reads the entry.
            /// </summary>
            public ConfigEntry<string> FoodPool { get; private set; }
            public ConfigEntry<float> SupplyRadius { get; private set; }
            public ConfigEntry<float> SupplyHungerReduce { get; private set; }
            public ConfigEntry<float> SupplyStamina { get; private set; }
            public ConfigEntry<float> SafetyHungerReduce { get; private set; }
            public ConfigEntry<float> SafetyInjuryReduce { get; private set; }
            public ConfigEntry<float> SafetyStamina { get; private set; }
            public ConfigEntry<float> StressInjury { get; private set; }
            public ConfigEntry<float> StressPoison { get; private set; }
            public ConfigEntry<float> StressDrowsy { get; private set; }
            public ConfigEntry<float> StressRadius { get; private set; }
            public ConfigEntry<float> StressIntervalSeconds { get; private set; }
            public ConfigEntry<float> StressHungerThreshold { get; private set; }
            public ConfigEntry<float> StressDrowsyPerTick { get; private set; }
            public ConfigEntry<string> StressBlacklist { get; private set; }

            /// <summary>
            /// Each call repeats the section string literally. Renaming the section therefore means
            /// changing every call; any call left unchanged would put its key under a second,
            /// separate section.
            /// </summary>
            public void Initialize(ConfigFile config)
            {
                // 基础。
                Enabled = BindL(config, "炊事员", "启用职业", true,
                    "是否启用「炊事员」职业。");
                // The description gives 0 the meaning "no limit", so 0 does not mean "no cooks".
                // To leave the role out, use the enabled flag instead.
                MaxPlayers = BindL(config, "炊事员", "最大人数", 1,
                    "本局最多分配多少名炊事员。0 = 不限制。默认 1。");
                MinPlayers = BindL(config, "炊事员", "最小人数", 0,
                    "本局至少分配多少名炊事员（用于随机分配时优先补齐）。默认 0。");
                Weight = BindL(config, "炊事员", "抽取权重", 10,
                    "随机分配时「炊事员」被抽中的权重。默认 10。");

                // 后勤保障（每关初始便携烤炉 + 后勤半径内定时发放随机食物）。
                InitialStoveCount = BindL(config, "炊事员", "后勤保障-每层数量", 1,
                    "【后勤保障】每次进入新关卡自动获得的便携烤炉数量（预制体 PortableStovetopItem）。\n" +
                    "优先放入 3 个物品栏空位，全满则在脚下生成。默认 1。设为 0 不发放。");
                // The default's literal type decides which entry type BindL produces. 180f keeps
                // this a ConfigEntry<float>; writing 180 would give an int default that no longer
                // matches the property's type.
                StoveIntervalSeconds = BindL(config, "炊事员", "后勤保障-发放间隔", 180f,
                    "【后勤保障】每隔多少秒额外获得一次便携烤炉（默认 180 秒 = 3 分钟）。\n" +
                    "设为 0 或负数关闭。");
                // This count applies to each interval grant. The separate per-level count above
                // covers the stove handed out on entering a level.
                StoveCountPerInterval = BindL(config, "炊事员", "后勤保障-每次数量", 1,
                    "【后勤保障】每次触发发放的便携烤炉数量。默认 1。");
                // The radius is in metres. According to its description it only gates the food
                // timer below, not the stove grants.
                SupportRadius = BindL(config, "炊事员", "后勤保障-后勤半径", 30f,
                    "【后勤保障】自身半径多少米内存在「后勤」职业玩家时，才会触发下方的随机食物发放。\n" +
                    "默认 30。");
                // Per the description, food is never forced into the main hand. When all three
                // slots are full, that tick's item is skipped rather than queued.
                FoodIntervalSeconds = BindL(config, "炊事员", "后勤保障-食物间隔", 90f,
                    "【后勤保障】半径内存在后勤时，每隔多少秒向自身的 3 个物品栏发放 1 个随机食物（默认 90 秒）。\n" +
                    "三个物品栏全满时不发放，也绝不塞主手（与后勤·紧急空投同规则）。设为 0 或负数关闭。");
                // The description says an empty value falls back to every item that carries
                // Action_RestoreHunger, so clearing the entry widens the pool instead of emptying
                // it. The default also lists several poisonous mushroom variants, so granted food
                // is not always safe to eat raw.
                FoodPool = BindL(config, "炊事员", "后勤保障-食物池",
                    "Item_Coconut_half,Item_Coconut,Energy Drink,Sports Drink,Granola Bar,TrailMix,FortifiedMilk,Lollipop,Marshmallow,Glizzy,Airplane Food,ScoutCookies,ScoutCookies_Vanilla,Beehive,Item_Honeycomb,NestEgg,NestEgg_Raven,Egg,EggTurkey,EarlyWorm,FrogLegs,Bugfix,Apple Berry Green,Apple Berry Yellow,Apple Berry Red,Pepper Berry,Berrynana Pink,Berrynana Yellow,Berrynana Blue,Berrynana Brown,Clusterberry Black,Clusterberry Yellow,Clusterberry Red,Kingberry Green,Kingberry Purple,Prickleberry_Gold,Prickleberry_Red,Winterberry Orange,Winterberry Yellow,Napberry,Mushroom Chubby,Mushroom Cluster,Mushroom Cluster Poison,Mushroom Lace,Mushroom Lace Poison,Mushroom Normie,Mushroom Normie Poison,Shroomberry_Blue,Shroomberry_Green,Shroomberry_Purple,Shroomberry_Red,Shroomberry_Yellow",
                    "【后勤保障】随机食物的候选池（英文逗号分隔的物品预制体名）。\n" +
                    "默认 52 项：普通食物 22 + 浆果 18 + 蘑菇 12（含 Mushroom Cluster Poison、Mushroom Lace Poison、\n" +
                    "Mushroom Normie Poison 等有毒变种）。\n" +
                    "写错或未实装的名称会被自动跳过。留空时退化为「数据库中带恢复饥饿组件 Action_RestoreHunger 的全部物品」。");
                // This radius counts the cook too, and its description ties it to roasting food
                // that has never been roasted. Re-roasting the same food therefore falls outside
                // it.
                SupplyRadius = BindL(config, "炊事员", "饮食供给-半径", 15f,
                    "【饮食供给】烤制「从未烤过的食物」时，作用半径（默认 15 米，含自己）。");
                // Stat amounts in this class are fractions on a 0–1 scale, where one point is
                // 0.01. So 0.05 here is 5 points of hunger removed from each player in range.
                SupplyHungerReduce = BindL(config, "炊事员", "饮食供给-减饥饿", 0.05f,
                    "【饮食供给】半径内每名玩家减少的饥饿（0.05 = 5 点）。默认 0.05。");
                SupplyStamina = BindL(config, "炊事员", "饮食供给-额外体力", 0.05f,
                    "【饮食供给】半径内每名玩家获得的额外体力（0.05 = 5 点）。默认 0.05。");

                // The three safety entries reward eating roasted food and only affect the cook.
                // The supply entries above reward the act of roasting and reach everyone in the
                // radius.
                SafetyHungerReduce = BindL(config, "炊事员", "食品安全-减饥饿", 0.025f,
                    "【食品安全】食用「烤熟的食物」后自身减少的饥饿（0.025 = 2.5 点）。默认 0.025。");
                SafetyInjuryReduce = BindL(config, "炊事员", "食品安全-减损伤", 0.025f,
                    "【食品安全】食用「烤熟的食物」后自身减少的损伤（0.025 = 2.5 点）。默认 0.025。");
                SafetyStamina = BindL(config, "炊事员", "食品安全-额外体力", 0.1f,
                    "【食品安全】食用「烤熟的食物」后自身获得的额外体力（0.10 = 10 点）。默认 0.10。");

                // The injury, poison and drowsy penalties all come from one trigger, eating
                // unroasted food. With the defaults, a single raw bite adds 0.1 injury, 0.2 poison
                // and 0.3 drowsiness.
                StressInjury = BindL(config, "炊事员", "创伤应激-损伤", 0.1f,
                    "【创伤应激】食用「未烤熟的食物」后自身增加的损伤（0.10 = 10 点）。默认 0.10。\n" +
                    "（诡异菇、能量饮料、奶白金、大棒棒糖除外）");
                StressPoison = BindL(config, "炊事员", "创伤应激-中毒", 0.2f,
                    "【创伤应激】食用「未烤熟的食物」后自身增加的中毒（0.20 = 20 点）。默认 0.20。");
                StressDrowsy = BindL(config, "炊事员", "创伤应激-困倦", 0.3f,
                    "【创伤应激】食用「未烤熟的食物」后自身增加的困倦（0.30 = 30 点）。默认 0.30。");

                // This radius belongs to the periodic hunger check below and is separate from the
                // eat-time penalties above it.
                StressRadius = BindL(config, "炊事员", "创伤应激-光环半径", 15f,
                    "【创伤应激】持续检测的半径（默认 15 米）。");
                // The \n inside the literal splits the description over two lines in the config
                // file. The value itself is a single float.
                StressIntervalSeconds = BindL(config, "炊事员", "创伤应激-间隔", 3f,
                    "【创伤应激】半径内存在饥饿值超过阈值的玩家（含自身）时，每隔多少秒为自身叠加一次困倦\n（默认 3 秒）。设为 0 或负数关闭。");
                // Per the description, the trigger is a hunger strictly higher than this value. A
                // player sitting at exactly 0.3 does not trigger it.
                StressHungerThreshold = BindL(config, "炊事员", "创伤应激-饥饿阈值", 0.3f,
                    "【创伤应激】判定用饥饿阈值（0.30 = 30 点）。半径内有玩家饥饿高于该值时触发。默认 0.30。");
                StressDrowsyPerTick = BindL(config, "炊事员", "创伤应激-困倦量", 0.05f,
                    "【创伤应激】每次触发为自身增加的困倦（0.05 = 5 点）。默认 0.05。");
                // Energy Drink, FortifiedMilk and Lollipop are both in this default list and in
                // the default food pool. The food timer can therefore hand out items that skip the
                // raw-food penalties. Mushroom Glow is in this list but not in the default pool.
                StressBlacklist = BindL(config, "炊事员", "创伤应激-黑名单",
                    "Mushroom Glow,Energy Drink,FortifiedMilk,Lollipop",
                    "【创伤应激】食用这些物品时**不触发**损伤 / 中毒 / 困倦（预制体名，英文逗号分隔）。\n" +
                    "默认：诡异菇 Mushroom Glow（转职触发物品）、能量饮料 Energy Drink、奶白金 FortifiedMilk、大棒棒糖 Lollipop。\n" +
                    "留空表示不设黑名单。");
            }
        }

        /// <summary>
        /// Binds the pacifist role's basic entries and its kick settings under one section.
        /// </summary>
        public class PacifistConfig
        {
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }
            public ConfigEntry<float> InitCurseAmount { get; private set; }
            public ConfigEntry<float> HitStamina { get; private set; }
            public ConfigEntry<float> MissStamina { get; private set; }
            public ConfigEntry<float> MissDrowsy { get; private set; }
            public ConfigEntry<float> KickCooldown { get; private set; }
            public ConfigEntry<float> KickDistance { get; private set; }
            public ConfigEntry<float> KickAngle { get; private set; }
            public ConfigEntry<float> KickRagdollSeconds { get; private set; }

            public void Initialize(ConfigFile config)
            {
                // 基础。
                Enabled = BindL(config, "和平主义者", "启用职业", true,
                    "是否启用「和平主义者」职业。");
                MaxPlayers = BindL(config, "和平主义者", "最大人数", 1,
                    "本局最多分配多少名和平主义者。0 = 不限制。默认 1。");
                MinPlayers = BindL(config, "和平主义者", "最小人数", 0,
                    "本局至少分配多少名和平主义者（用于随机分配时优先补齐）。默认 0。");
                Weight = BindL(config, "和平主义者", "抽取权重", 10,
                    "随机分配时「和平主义者」被抽中的权重。默认 10。");

                // Amounts use the same 0–1 scale as elsewhere, so 0.2 is 20 curse points; the
                // description gives 0 as off.
                InitCurseAmount = BindL(config, "和平主义者", "和平？-初始诅咒", 0.2f,
                    "【和平？】开局自动获得的诅咒（0.20 = 20 点）。默认 0.20。设为 0 关闭。");
                HitStamina = BindL(config, "和平主义者", "和平？-踢中体力", 0.025f,
                    "【和平？】踢中一名玩家时获得的额外体力（0.025 = 2.5 点）。默认 0.025。");
                // The value is stored as a positive amount that the description says is deducted
                // on a miss. The sign is carried by the meaning, not by the number.
                MissStamina = BindL(config, "和平主义者", "和平？-未中扣体力", 0.025f,
                    "【和平？】踢人未踢中玩家时**扣除**的额外体力（0.025 = 2.5 点）。默认 0.025。");
                MissDrowsy = BindL(config, "和平主义者", "和平？-未中困倦", 0.2f,
                    "【和平？】踢人未踢中玩家时增加的困倦（0.20 = 20 点）。默认 0.20。");
                // The description says a held button rebroadcasts the pull within about 0.2
                // seconds. The cooldown must stay above that window: at 0.7 s one press counts as
                // one kick, while at 0.1 s the repeats would each count.
                KickCooldown = BindL(config, "和平主义者", "和平？-踢人冷却", 0.7f,
                    "【和平？】两次右键踢人之间的最小间隔（秒），用于去重：\n" +
                    "按住右键后原版会在约 0.2 秒内反复广播「开始拉人」，若不限流会一次按键踢出多脚。\n" +
                    "默认 0.7。");
                // Distance and angle work together, so a target must satisfy both. With the
                // defaults that means within 1.5 m and inside the cone set by the angle entry.
                KickDistance = BindL(config, "和平主义者", "和平？-踢人距离", 1.5f,
                    "【和平？】踢击的判定距离（米）：只对该距离内、且位于身前锥形范围内的玩家判定为「踢中」。\n" +
                    "默认 1.5（原版踢击的判定距离约 1 米）。");
                // The angle is one-sided, measured from the kicker's facing. The default of 60
                // therefore covers a 120-degree cone, and 45 would cover 90 degrees.
                KickAngle = BindL(config, "和平主义者", "和平？-踢人角度", 60f,
                    "【和平？】踢击的判定角度（度，单侧）：目标与踢人者朝向的夹角超过该值则不算踢中。\n" +
                    "默认 60（原版踢击约 45）。");
                // Per the description, 0 still applies the stamina and sound. Only the knockdown
                // is dropped.
                KickRagdollSeconds = BindL(config, "和平主义者", "和平？-击倒时长", 1f,
                    "【和平？】被踢中者进入倒地（布娃娃）状态的时长（秒），与原版踢击的踢倒时长一致。\n" +
                    "默认 1。设为 0 则只结算体力与音效、不让对方倒地。");
            }
        }

        /// <summary>
        /// Binds the hamster role's basic entries and its load-based sprint and stamina settings.
        /// </summary>
        public class HamsterConfig
        {
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }
            public ConfigEntry<int> InitialBackpacks { get; private set; }
            public ConfigEntry<float> WeightThreshold { get; private set; }
            public ConfigEntry<float> SprintIntervalSeconds { get; private set; }
            public ConfigEntry<float> SprintDrowsyClearAmount { get; private set; }
            public ConfigEntry<float> ExtraStaminaIntervalSeconds { get; private set; }
            public ConfigEntry<float> ExtraStamina { get; private set; }

            public void Initialize(ConfigFile config)
            {
                // 基础。
                Enabled = BindL(config, "仓鼠", "启用职业", true,
                    "是否启用「仓鼠」职业。");
                MaxPlayers = BindL(config, "仓鼠", "最大人数", 1,
                    "本局最多分配多少名仓鼠。0 = 不限制。默认 1。");
                MinPlayers = BindL(config, "仓鼠", "最小人数", 0,
                    "本局至少分配多少名仓鼠（用于随机分配时优先补齐）。默认 0。");
                Weight = BindL(config, "仓鼠", "抽取权重", 10,
                    "随机分配时「仓鼠」被抽中的权重。默认 10。");

                // The description says the backpack grant is repeated every frame and replaces any
                // equipped backpack. Any non-zero value therefore overwrites a backpack the player
                // already carries.
                InitialBackpacks = BindL(config, "仓鼠", "我全都要-初始背包", 1,
                    "【我全都要】开局为仓鼠装备的背包数量。默认 1（一个空背包）。\n" +
                    "与后勤「备战充分」同套机制：分配职业后每帧幂等补发，已装备背包会被覆盖替换。设为 0 关闭。");
                // The load is read in steps of 0.025, so a threshold between steps behaves like
                // the next step up. For example, 0.51 is only met by a reading of 0.525 or more,
                // and the default 0.5 equals exactly 20 steps.
                WeightThreshold = BindL(config, "仓鼠", "我全都要-负重阈值", 0.5f,
                    "【我全都要】触发加速所需的自身「负重」下限（0.50 = 50 点）。\n" +
                    "负重由原版按「背包 + 3 个物品栏 + 主手 + 背负队友」实时统计，并以 0.025 为一个量子步长\n" +
                    "写入状态数组（下标 Weight），本模组直接读取该同步值。默认 0.50。");
                // The description explains that re-drinking does not extend an active sprint, so
                // refreshing happens when the effect ends, and this value is the minimum gap. The
                // default 10 s sits below the roughly 11 s drink duration, which the description
                // gives as the condition for no gap.
                SprintIntervalSeconds = BindL(config, "仓鼠", "我全都要-加速间隔", 10f,
                    "【我全都要】负重达标时维持加速：加速效果一结束就立刻续发（实现「无限加速」），\n" +
                    "本项为两次续发之间的最短间隔（秒）。默认 10。\n" +
                    "注意：原版能量饮料的加速（FasterBoi）在「已生效时再次饮用」不会延长时长\n" +
                    "（Affliction_FasterBoi.Stack 只取 max(totalTime)、不重置已累计的 timeElapsed），\n" +
                    "因此不能靠固定间隔盲发来衔接，本模组改为「检测到效果结束即续发」。\n" +
                    "本值需小于能量饮料的实测时长（约 11 秒）才能保证无间断。设为 0 或负数关闭本效果。");
                // This is the amount sent to cancel the drowsiness the sprint leaves behind when
                // it wears off. 0.25 is 25 points, and 0 leaves the drowsiness in place.
                SprintDrowsyClearAmount = BindL(config, "仓鼠", "我全都要-加速清除困倦", 0.25f,
                    "【我全都要】能量饮料的加速效果结束、玩家被附加困倦后，主机下发抵消的困倦量（0.25 = 25 点）。\n" +
                    "与先驱「高代谢-加速后清除困倦」同理。设为 0 关闭清除。");
                // This timer is independent of the sprint interval. With the defaults, a loaded
                // hamster gets 0.05 stamina every 20 s, which is 0.15 per minute.
                ExtraStaminaIntervalSeconds = BindL(config, "仓鼠", "我全都要-额外体力间隔", 20f,
                    "【我全都要】负重达标时，每隔多少秒获得一次额外体力（秒）。默认 20。\n" +
                    "与「我全都要-加速间隔」各自独立计时。设为 0 或负数关闭。");
                ExtraStamina = BindL(config, "仓鼠", "我全都要-额外体力", 0.05f,
                    "【我全都要】负重达标时每次获得的额外体力（0.05 = 5 点）。默认 0.05。设为 0 关闭。");
            }
        }

        /// <summary>
        /// Binds the firefighter role's basic entries and its carry-heal, rescue and death-penalty
        /// settings.
        /// </summary>
        public class FirefighterConfig
        {
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }
            public ConfigEntry<float> WarmIntervalSeconds { get; private set; }
            public ConfigEntry<float> WarmHealInjury { get; private set; }
            public ConfigEntry<string> RescueInvincibleItem { get; private set; }
            public ConfigEntry<float> RescueSprintDrowsyClearAmount { get; private set; }
            public ConfigEntry<float> RescueDelaySeconds { get; private set; }
            public ConfigEntry<float> RescueExtraStamina { get; private set; }
            public ConfigEntry<float> RescueCooldownSeconds { get; private set; }
            public ConfigEntry<float> DutyPetrify { get; private set; }
            public ConfigEntry<float> DutyCooldownSeconds { get; private set; }

            public void Initialize(ConfigFile config)
            {
                // 基础。
                Enabled = BindL(config, "救火队员", "启用职业", true,
                    "是否启用「救火队员」职业。");
                MaxPlayers = BindL(config, "救火队员", "最大人数", 1,
                    "本局最多分配多少名救火队员。0 = 不限制。默认 1。");
                MinPlayers = BindL(config, "救火队员", "最小人数", 0,
                    "本局至少分配多少名救火队员（用于随机分配时优先补齐）。默认 0。");
                Weight = BindL(config, "救火队员", "抽取权重", 10,
                    "随机分配时「救火队员」被抽中的权重。默认 10。");

                WarmIntervalSeconds = BindL(config, "救火队员", "温暖臂膀-间隔", 20f,
                    "【温暖臂膀】背起玩家时，每隔多少秒结算一次治疗（秒）。默认 20。设为 0 或负数关闭。");
                // Each tick heals two players, the firefighter and the carried player, by this
                // amount. At the defaults that is 0.025 each every 20 s, or 0.075 each per minute
                // of carrying.
                WarmHealInjury = BindL(config, "救火队员", "温暖臂膀-减损伤", 0.025f,
                    "【温暖臂膀】每次结算为「救火队员自身」与「他正背着的玩家」各削减的损伤（0.025 = 2.5 点）。默认 0.025。\n" +
                    "只有救火队员正在背人时才结算：被背着的昏迷队友正是背人的目的，因此同样获得治疗。");
                // This is a prefab name string; the description gives FortifiedMilk as the default
                // invincibility item. It is handed out once for each player who goes down.
                RescueInvincibleItem = BindL(config, "救火队员", "火线救援-无敌物品", "FortifiedMilk",
                    "【火线救援】每有玩家进入昏迷（倒地，非死亡）时，发放给救火队员的无敌物品预制体名。\n" +
                    "默认 FortifiedMilk = 奶白金（原版无敌效果）。优先放入空物品栏，三栏全满时在脚下生成。");
                RescueSprintDrowsyClearAmount = BindL(config, "救火队员", "火线救援-加速清除困倦", 0.25f,
                    "【火线救援】能量饮料的加速效果结束、玩家被附加困倦后，主机下发抵消的困倦量（0.25 = 25 点）。\n" +
                    "与先驱「高代谢-加速后清除困倦」同理。设为 0 关闭清除。");
                // Per the description, the delayed rescue goes ahead only if the downed player is
                // still down and the firefighter is still alive when the delay ends. Otherwise
                // that rescue lapses.
                RescueDelaySeconds = BindL(config, "救火队员", "火线救援-延迟", 3f,
                    "【火线救援】有玩家进入昏迷后，救火队员延迟多少秒再前往救援（秒）。默认 3。\n" +
                    "到点时若该昏迷玩家仍在昏迷、且救火队员仍存活，则为其施加一次无敌效果并传送到该昏迷玩家处，等待背起。");
                // This one-time stamina applies only when the firefighter picks up the specific
                // downed player the rescue was registered for, not any carried player.
                RescueExtraStamina = BindL(config, "救火队员", "火线救援-额外体力", 0.5f,
                    "【火线救援】救火队员背起「等待救援的那名昏迷玩家」时，一次性获得的额外体力（0.50 = 50 点）。默认 0.50。设为 0 关闭。");
                // Per the description, the cooldown runs from the moment a rescue is registered.
                // With 10 s, a second player going down 4 s after the first registers nothing for
                // that firefighter.
                RescueCooldownSeconds = BindL(config, "救火队员", "火线救援-冷却", 10f,
                    "【火线救援】每名救火队员两次「触发」之间的最短间隔（秒）。默认 10。\n" +
                    "有玩家进入昏迷时为救火队员登记一次救援任务即视为一次触发；冷却内不再登记新的救援任务。\n" +
                    "另：救火队员自身正背着玩家时无法触发本效果。设为 0 或负数关闭冷却。");
                // Only real deaths of human players count; being downed or a skeleton dying does
                // not. Every firefighter gains this petrification, not just one.
                DutyPetrify = BindL(config, "救火队员", "尽职尽责-石化", 0.15f,
                    "【尽职尽责】每有「人类玩家」死亡（真正死亡，昏迷不算；骷髅玩家不算）时，所有救火队员各自增加的石化值（0.15 = 15 点）。默认 0.15。设为 0 关闭。");
                // With the defaults, two deaths 30 s apart give each firefighter a single 0.15
                // petrification, because the second death falls inside the 60 s cooldown. Deaths
                // 60 s or more apart would each add 0.15.
                DutyCooldownSeconds = BindL(config, "救火队员", "尽职尽责-冷却", 60f,
                    "【尽职尽责】每名救火队员两次石化之间的最短间隔（秒）。默认 60。\n" +
                    "仍由每一次人类玩家死亡触发，但每名救火队员在一次冷却内最多结算一次。设为 0 或负数关闭冷却。");
            }
        }

        /// <summary>
        /// Binds the narcissist role's basic entries and its sunscreen grant, curse, stamina and
        /// petrification settings.
        /// </summary>
        public class NarcissistConfig
        {
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }
            public ConfigEntry<int> SunscreenCount { get; private set; }
            public ConfigEntry<string> SunscreenItem { get; private set; }
            public ConfigEntry<float> RefinedInitCurse { get; private set; }
            public ConfigEntry<float> RefinedStamina { get; private set; }
            public ConfigEntry<float> SunscreenStatusStamina { get; private set; }
            public ConfigEntry<float> SunscreenStatusCooldown { get; private set; }
            public ConfigEntry<float> ChemicalPetrify { get; private set; }

            public void Initialize(ConfigFile config)
            {
                // 基础。
                Enabled = BindL(config, "自恋狂", "启用职业", true,
                    "是否启用「自恋狂」职业。");
                MaxPlayers = BindL(config, "自恋狂", "最大人数", 1,
                    "本局最多分配多少名自恋狂。0 = 不限制。默认 1。");
                MinPlayers = BindL(config, "自恋狂", "最小人数", 0,
                    "本局至少分配多少名自恋狂（用于随机分配时优先补齐）。默认 0。");
                Weight = BindL(config, "自恋狂", "抽取权重", 10,
                    "随机分配时「自恋狂」被抽中的权重。默认 10。");

                // The description says the grant overwrites the three slots, clearing them first,
                // so items already held there can be replaced. The default of 3 fills all three
                // slots.
                SunscreenCount = BindL(config, "自恋狂", "化妆盒-每层数量", 3,
                    "【化妆盒】每次进入新关卡自动获得的防晒喷雾数量（默认 3）。\n" +
                    "强制覆盖该玩家 3 个物品栏（先清空目标槽位再写入，物品栏已满也能拿到）。设为 0 关闭。");
                SunscreenItem = BindL(config, "自恋狂", "化妆盒-物品", "Sunscreen",
                    "【化妆盒】发放的物品预制体名。默认 Sunscreen = 防晒喷雾。");
                // The description calls this an absolute assignment that keeps being corrected, so
                // the curse is set to 0.1 rather than added on top of any existing curse.
                RefinedInitCurse = BindL(config, "自恋狂", "精致-初始诅咒", 0.1f,
                    "【精致】开局初始自带的诅咒值（0.10 = 10 点）。默认 0.10。设为 0 关闭。\n" +
                    "与领袖「宿命」等初始诅咒同套机制（绝对赋值 + 反复校正），中途加入者复活到位后幂等补齐。");
                // This is paid per bottle used up, which is separate from the per-application
                // reward below.
                RefinedStamina = BindL(config, "自恋狂", "精致-额外体力", 0.3f,
                    "【精致】每用完 1 瓶防晒喷雾获得的额外体力（0.30 = 30 点）。默认 0.30。");
                // Per the description, every refresh of the sunscreen status counts as gaining it.
                // That is why the cooldown entry below exists.
                SunscreenStatusStamina = BindL(config, "自恋狂", "精致-状态额外体力", 0.2f,
                    "【精致】自身每次「获得防晒状态」（使用防晒喷雾套上原版 Sunscreen 状态，含刷新）时获得的额外体力（0.20 = 20 点）。默认 0.20。设为 0 关闭。");
                // With 5 s, refreshes arriving every second still pay 0.2 only once per 5 s. A
                // value of 0 or below pays on every refresh.
                SunscreenStatusCooldown = BindL(config, "自恋狂", "精致-状态额外体力冷却", 5f,
                    "【精致】「每次获得防晒状态 +额外体力」的冷却时间（秒）。默认 5。\n" +
                    "防晒状态在持续期间会被反复刷新（每次刷新都会触发一次「获得」），为防止高频刷额外体力，\n" +
                    "同一玩家在冷却时间内只结算一次。设为 0 或负数关闭冷却（不限频）。");
                // With the default grant of three bottles, using all of them costs 0.3
                // petrification and, through the per-bottle stamina above, gives 0.9 stamina.
                ChemicalPetrify = BindL(config, "自恋狂", "化学中毒-石化", 0.1f,
                    "【化学中毒】每用完 1 瓶防晒喷雾增加的石化值（0.10 = 10 点）。默认 0.10。设为 0 关闭。");
            }
        }

        /// <summary>
        /// Binds the lone wolf role's basic entries and the two proximity rules that reward being
        /// alone and punish company.
        /// </summary>
        public class LoneWolfConfig
        {
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }
            public ConfigEntry<float> SoloIntervalSeconds { get; private set; }
            public ConfigEntry<float> SoloRadius { get; private set; }
            public ConfigEntry<float> SoloExtraStamina { get; private set; }
            public ConfigEntry<float> NearbyRadius { get; private set; }
            public ConfigEntry<float> NearbyDrowsyInterval { get; private set; }
            public ConfigEntry<float> NearbyDrowsy { get; private set; }

            public void Initialize(ConfigFile config)
            {
                // 基础。
                Enabled = BindL(config, "独狼", "启用职业", true,
                    "是否启用「独狼」职业。");
                MaxPlayers = BindL(config, "独狼", "最大人数", 1,
                    "本局最多分配多少名独狼。0 = 不限制。默认 1。");
                MinPlayers = BindL(config, "独狼", "最小人数", 0,
                    "本局至少分配多少名独狼（用于随机分配时优先补齐）。默认 0。");
                Weight = BindL(config, "独狼", "抽取权重", 10,
                    "随机分配时「独狼」被抽中的权重。默认 10。");

                // Per the description, "alone" means no other living player inside the solo
                // radius. Downed or dead players do not break solitude.
                SoloIntervalSeconds = BindL(config, "独狼", "独行-间隔", 30f,
                    "【独行长路】身边无其他玩家（自身 独行-半径 内没有任何其他存活玩家）时，每隔多少秒结算一次额外体力（秒）。默认 30。设为 0 关闭。");
                // The solo radius of 50 and the nearby radius of 15 leave a band between them. A
                // player 30 m away stops the solo stamina but causes no drowsiness.
                SoloRadius = BindL(config, "独狼", "独行-半径", 50f,
                    "【独行长路】判定「身边无人」的距离（米），以独狼自身为中心；此半径内没有任何其他玩家即视为独行。默认 50。");
                SoloExtraStamina = BindL(config, "独狼", "独行-额外体力", 0.1f,
                    "【独行长路】每次独行结算获得的额外体力（0.10 = 10 点）。默认 0.10。设为 0 关闭。");
                NearbyRadius = BindL(config, "独狼", "同伴-半径", 15f,
                    "【独行长路】判定「身边有人」的距离（米），以独狼自身为中心；此半径内存在任意其他玩家即触发困倦。默认 15。");
                NearbyDrowsyInterval = BindL(config, "独狼", "同伴-困倦间隔", 3f,
                    "【独行长路】身边有玩家时，每隔多少秒施加一次困倦（秒）。默认 3。设为 0 关闭。");
                // At the defaults, company adds 0.025 drowsiness every 3 s. That is 20 ticks per
                // minute, or 0.5 drowsiness per minute.
                NearbyDrowsy = BindL(config, "独狼", "同伴-困倦", 0.025f,
                    "【独行长路】身边有玩家时每次施加的困倦量（0.025 = 2.5 点）。默认 0.025。设为 0 关闭。");
            }
        }

        /// <summary>
        /// Binds the gunner role's basic entries and its cannon and dynamite grant counts.
        /// </summary>
        public class GunnerConfig
        {
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }
            public ConfigEntry<int> LevelCannonCount { get; private set; }
            public ConfigEntry<float> CannonIntervalSeconds { get; private set; }
            public ConfigEntry<int> CannonCount { get; private set; }
            public ConfigEntry<int> ExplosiveCount { get; private set; }

            public void Initialize(ConfigFile config)
            {
                // 基础。
                Enabled = BindL(config, "炮手", "启用职业", true,
                    "是否启用「炮手」职业。");
                MaxPlayers = BindL(config, "炮手", "最大人数", 1,
                    "本局最多分配多少名炮手。0 = 不限制。默认 1。");
                MinPlayers = BindL(config, "炮手", "最小人数", 0,
                    "本局至少分配多少名炮手（用于随机分配时优先补齐）。默认 0。");
                Weight = BindL(config, "炮手", "抽取权重", 10,
                    "随机分配时「炮手」被抽中的权重。默认 10。");

                // Per the description, a full inventory delays the level grant instead of dropping
                // it on the ground. The grant is retried on later frames until a slot frees up.
                LevelCannonCount = BindL(config, "炮手", "开炮-每层大炮数", 1,
                    "【开炮】每次进入新关卡自动获得的童子军大炮 ScoutCannonItem 数量（默认 1）。\n" +
                    "优先放入空物品栏；物品栏没有空位时本次不发、后续帧继续尝试。设为 0 关闭。");
                // This periodic grant is separate from the per-level count above. Its own amount
                // comes from the next entry.
                CannonIntervalSeconds = BindL(config, "炮手", "开炮-大炮间隔", 180f,
                    "【开炮】每隔多少秒额外获得一次童子军大炮（秒）。默认 180（3 分钟）。设为 0 关闭。");
                CannonCount = BindL(config, "炮手", "开炮-大炮数", 1,
                    "【开炮】每到大炮间隔时获得的童子军大炮 ScoutCannonItem 数量（默认 1）。");
                // The trigger compares injury with the previous reading, so only an increase
                // counts. Unlike the cannon, this grant falls back to the main hand when the three
                // slots are full.
                ExplosiveCount = BindL(config, "炮手", "炸膛-炸药", 1,
                    "【炸膛】每次受到损伤（损伤状态较上一轮增加）时获得的炸药 Dynamite 数量（默认 1）。\n" +
                    "优先放入空物品栏；3 个物品栏全满时放入主手并强制握住。设为 0 关闭。");
            }
        }

        public partial class BandConfig
        {
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }
            public ConfigEntry<int> InstrumentNoChangeWeight { get; private set; }
            public ConfigEntry<float> FrailInitCurse { get; private set; }
            public ConfigEntry<float> InstrumentIntervalSeconds { get; private set; }
            public ConfigEntry<float> BugleExtraStamina { get; private set; }
            public ConfigEntry<float> ScoutmasterExtraStamina { get; private set; }
            public ConfigEntry<float> MagicExtraStamina { get; private set; }
            public ConfigEntry<float> GroupIntervalSeconds { get; private set; }
            public ConfigEntry<float> GroupRadius { get; private set; }
            public ConfigEntry<float> GroupExtraStamina { get; private set; }
            public ConfigEntry<float> GroupClearDrowsy { get; private set; }
            public ConfigEntry<float> GroupRadiusBonus { get; private set; }
            public ConfigEntry<float> GroupRadiusBonusCap { get; private set; }
            public ConfigEntry<float> BlowRadius { get; private set; }
            public ConfigEntry<float> BlowExtraStamina { get; private set; }
            public ConfigEntry<float> BlowCooldown { get; private set; }
            public ConfigEntry<float> HornSelfExtraStamina { get; private set; }
            public ConfigEntry<int> DrowsyEveryBlows { get; private set; }
            public ConfigEntry<float> DrowsyPerBlows { get; private set; }
            public ConfigEntry<bool> TransferEnabled { get; private set; }
            public ConfigEntry<string> TransferItems { get; private set; }
            public ConfigEntry<float> TransferIntervalSeconds { get; private set; }
            public ConfigEntry<float> TransferRadius { get; private set; }
            public ConfigEntry<int> TransferStreakRequired { get; private set; }
            /// <summary>
            /// Binds the band role's basic entries along with its instrument, group, playing and
            /// recruitment settings.
            /// </summary>
            public ConfigEntry<float> TransferChance { get; private set; }

            public void Initialize(ConfigFile config)
            {
                // 基础。
                Enabled = BindL(config, "乐队成员", "启用职业", true,
                    "是否启用「乐队成员」职业。");
                MaxPlayers = BindL(config, "乐队成员", "最大人数", 1,
                    "本局最多分配多少名乐队成员。0 = 不限制。默认 1。");
                MinPlayers = BindL(config, "乐队成员", "最小人数", 0,
                    "本局至少分配多少名乐队成员（用于随机分配时优先补齐）。默认 0。");
                Weight = BindL(config, "乐队成员", "抽取权重", 10,
                    "随机分配时「乐队成员」被抽中的权重。默认 10。");

                FrailInitCurse = BindL(config, "乐队成员", "体弱-初始诅咒", 0.2f,
                    "【体弱】开局初始诅咒（0.20 = 20 点）。设为 0 关闭。");
                // Per the description, each instrument in the slots pays separately, and holding
                // all three kinds also grants a sprint. With the defaults, one bugle and one
                // scoutmaster horn give 0.05 + 0.1 = 0.15 every 30 s.
                InstrumentIntervalSeconds = BindL(config, "乐队成员", "乐器-间隔", 30f,
                    "【乐器】每隔多少秒按物品栏里的小号 / 号角 / 友谊喇叭结算额外体力；三种齐全再获得一次加速（秒）。设为 0 关闭。");
                BugleExtraStamina = BindL(config, "乐队成员", "乐器-小号额外体力", 0.05f,
                    "【乐器】每把小号 Bugle 每次带来的额外体力（0.05 = 5 点）。");
                ScoutmasterExtraStamina = BindL(config, "乐队成员", "乐器-号角额外体力", 0.1f,
                    "【乐器】每把号角 Bugle_Scoutmaster Variant 每次带来的额外体力（0.10 = 10 点）。");
                MagicExtraStamina = BindL(config, "乐队成员", "乐器-友谊喇叭额外体力", 0.1f,
                    "【乐器】每把友谊喇叭 Bugle_Magic 每次带来的额外体力（0.10 = 10 点）。");
                GroupIntervalSeconds = BindL(config, "乐队成员", "乐队-间隔", 30f,
                    "【乐队】每隔多少秒检测半径内的其他乐队成员（秒）。设为 0 关闭。");
                GroupRadius = BindL(config, "乐队成员", "乐队-半径", 15f,
                    "【乐队】检测其他乐队成员的半径（米）。");
                // These amounts scale with the number of other band members in range. Two of them
                // give 0.1 stamina and clear 0.2 drowsiness per check.
                GroupExtraStamina = BindL(config, "乐队成员", "乐队-额外体力", 0.05f,
                    "【乐队】每名同伴乐队成员带来的额外体力（0.05 = 5 点）。");
                GroupClearDrowsy = BindL(config, "乐队成员", "乐队-清除困倦", 0.1f,
                    "【乐队】每名同伴乐队成员清除的困倦（0.10 = 10 点）。");
                // The bonus is capped by the next entry. Three companions would give 6 m, but the
                // cap holds it at 5 m, so the default 15 m playing radius becomes 20 m at most.
                GroupRadiusBonus = BindL(config, "乐队成员", "乐队-演奏半径加成", 2f,
                    "【乐队】每名同伴乐队成员为下次吹小号增加的演奏半径（米）。");
                GroupRadiusBonusCap = BindL(config, "乐队成员", "乐队-演奏半径加成上限", 5f,
                    "【乐队】演奏半径加成的上限（米）。");
                BlowRadius = BindL(config, "乐队成员", "演奏-半径", 15f,
                    "【演奏】吹响小号时为他人加额外体力的基础半径（米）。");
                BlowExtraStamina = BindL(config, "乐队成员", "演奏-额外体力", 0.1f,
                    "【演奏】吹响小号时半径内其他玩家获得的额外体力（0.10 = 10 点）。设为 0 关闭。");
                // A value of 0 removes the limit between aura pulses instead of disabling them.
                // Playing is turned off through the stamina amount instead.
                BlowCooldown = BindL(config, "乐队成员", "演奏-冷却", 10f,
                    "【演奏】两次小号光环之间的最短间隔（秒）。设为 0 关闭冷却。");
                HornSelfExtraStamina = BindL(config, "乐队成员", "演奏-号角自身额外体力", 0.1f,
                    "【演奏】吹响号角时自身获得的额外体力（0.10 = 10 点）。");
                // This is an int count. At 3, every third blow adds the drowsiness from the next
                // entry, so nine blows cost 0.15 in total.
                DrowsyEveryBlows = BindL(config, "乐队成员", "演奏-困倦次数", 3,
                    "【演奏】每累计吹响多少次自身增加一次困倦。设为 0 关闭。");
                DrowsyPerBlows = BindL(config, "乐队成员", "演奏-困倦", 0.05f,
                    "【演奏】每次增加的困倦（0.05 = 5 点）。");
                TransferEnabled = BindL(config, "乐队成员", "转职-启用", true,
                    "【乐队·转职】身背乐器且身边有乐队成员的玩家是否可能被转职为乐队成员。默认 true。");
                // The default names match the three instruments priced above. Leaving the entry
                // empty turns recruitment off instead of accepting any item.
                TransferItems = BindL(config, "乐队成员", "转职-乐器", "Bugle,Bugle_Scoutmaster Variant,Bugle_Magic",
                    "【乐队·转职】视为乐器的预制体名（英文逗号分隔）。留空关闭。");
                TransferIntervalSeconds = BindL(config, "乐队成员", "转职-间隔", 30f,
                    "【乐队·转职】每隔多少秒判定一次（秒）。设为 0 关闭。");
                TransferRadius = BindL(config, "乐队成员", "转职-半径", 15f,
                    "【乐队·转职】判定身边有乐队成员的半径（米）。");
                // The description requires at least 1; this class binds whatever value the file
                // holds without clamping it.
                TransferStreakRequired = BindL(config, "乐队成员", "转职-连续次数", 3,
                    "【乐队·转职】需连续满足条件的判定次数（至少 1）。");
                // The roll happens only once the streak is met. At 0.1 per 30 s check, that is an
                // average of 10 more checks, about 300 s, before a player is recruited.
                TransferChance = BindL(config, "乐队成员", "转职-概率", 0.1f,
                    "【乐队·转职】满足条件后每次判定转职的概率（0.10 = 10%）。");
            }
        }
    }
}
