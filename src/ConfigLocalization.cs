using System.Collections.Generic;
using UnityEngine;

namespace RollOfTheScout;

/// <summary>
/// 配置文件的语言：中文玩家看到中文的节名、键名与说明，其他语言的玩家看到英文。
/// 英文文本都在下面一张表里，按中文节名与键名查找；表里没有的条目保持中文。
/// </summary>
public static class ConfigLocalization
{
    /// <summary>
    /// true = English section names, keys, descriptions, defaults and intro texts. Set by
    /// DetectLanguage; callers read it on every use.
    /// </summary>
    public static bool UseEnglish { get; set; }

    /// <summary>中文节名 → 英文节名（一一对应，名称只含字母与数字）。</summary>
    private static readonly Dictionary<string, string> Sections = new()
    {
        { "通用", "General" },
        { "先驱", "Explorer" },
        { "领袖", "Leader" },
        { "后勤", "Logistician" },
        { "医生", "Doctor" },
        { "刺客", "Assassin" },
        { "潘多拉之子", "Pandora" },
        { "死灵法师", "Necromancer" },
        { "M", "M" },
        { "野人", "Savage" },
        { "童军", "Scout" },
        { "旗手", "StandardBearer" },
        { "舞王", "Dancer" },
        { "待皓", "Veltavan" },
        { "圣人", "Saint" },
        { "法师", "Mage" },
        { "挑战者", "Challenger" },
        { "特级厨师", "MasterChef" },
        { "炊事员", "Cook" },
        { "和平主义者", "Pacifist" },
        { "仓鼠", "Hamster" },
        { "救火队员", "Firefighter" },
        { "自恋狂", "Narcissist" },
        { "独狼", "LoneWolf" },
        { "炮手", "Gunner" },
        { "乐队成员", "Band" },
        { "迈尔斯残魂", "MilesSoul" },
        { "区", "Qu" },
        { "太空人", "Astronaut" },
        { "榔王", "Langwang" },
        { "程序员", "Programmer" },
        { "ATacv", "ATacv" },
        { "词条", "Perk" },
    };

    /// <summary>
    /// (中文节名, 中文键名) → (英文键名, 英文说明)。每个职业节共有的四项（启用职业 / 最大人数 /
    /// 最小人数 / 抽取权重）由静态构造补齐，词条各自的开关由 RegisterPerkEntries 补齐。
    /// </summary>
    private static readonly Dictionary<(string Section, string Key), (string Key, string Desc)> Entries = new()
    {
        { ("通用", "启用模组"), ("Enabled", "Master switch; when off the host assigns no classes and applies no class effects.") },
        { ("通用", "随机分配职业"), ("RandomAssign", "true = the host assigns classes at random by weight; false = one after another in class order.") },
        { ("通用", "状态轮询间隔"), ("PollInterval", "Seconds between host polls of synced player statuses (for Unyielding / High Metabolism / Empathy); 0.25-1 advised.") },
        { ("通用", "职业显示-按键"), ("ClassListKey", "Key that shows the class list on screen, as a Unity KeyCode name (e.g. Tab, F1, LeftAlt, BackQuote, Mouse2).") },
        { ("通用", "职业显示-模式"), ("ClassListMode", "HoldToShow = shown while the key is held; PressToShow = shown for 5 s after a press; Toggle = each press shows or hides.") },
        { ("通用", "法师效果提示"), ("MageEffectNotify", "Show a toast at the top left of the host screen (about 8 s) naming the effect each Mage trigger gives.") },
        { ("通用", "职业显示-网络同步"), ("DisplaySync", "Broadcast the class list and toasts (Photon event 197) to clients running com.zenredor.RollOfTheScoutClient; false turns it off.") },
        { ("通用", "头顶职业前缀"), ("NamePrefix", "Show the name over a player as 【Class】Name, the class in the player's skin colour; affects only this screen.") },
        { ("通用", "转职-启用"), ("ReclassEnabled", "Master switch for reclassing: eating ReclassItem redraws the class by weight among classes not yet full.") },
        { ("通用", "转职-触发物品"), ("ReclassItem", "Prefab name of the item that triggers a reclass when eaten (default Mushroom Glow); wrong or empty disables it.") },
        { ("通用", "转职-次数"), ("ReclassCount", "Successful reclasses allowed per player per run (default 1000 = unlimited, 0 = off); reset each run.") },
        { ("通用", "转职-表情启用"), ("ReclassEmoteEnabled", "Allow reclassing by playing ReclassEmoteName while alive and conscious; shares ReclassCount with the item.") },
        { ("通用", "转职-表情"), ("ReclassEmoteName", "Emote that triggers a reclass: a display name (No No) or animation name (A_Scout_Emote_Nono); dance, backflip and play dead are refused.") },
        { ("通用", "夜晚抵消寒冷"), ("NightHeatEnabled", "Offset the night cold of ascent 5 and above by giving living players Hot periodically; false restores the game's night cold.") },
        { ("通用", "夜晚抵消寒冷-间隔"), ("NightHeatIntervalSeconds", "Seconds between Hot grants (default 5, the game's night cold rhythm); 0 or less turns it off.") },
        { ("通用", "夜晚抵消寒冷-量"), ("NightHeatAmount", "Hot given each time (0.025 = 2.5), which fully offsets the game's night cold by default.") },
        { ("先驱", "背包物品数"), ("BackpackItemCount", "Trailblazer: items packed into the backpack equipped at each new level (capacity 4), drawn by weight with repeats.") },
        { ("先驱", "物品权重-绳索"), ("RopeSpoolWeight", "Item pool weight: RopeSpool.") },
        { ("先驱", "物品权重-岩钉"), ("ClimbingSpikeWeight", "Item pool weight: ClimbingSpike.") },
        { ("先驱", "物品权重-童军饼干"), ("ScoutCookiesWeight", "Item pool weight: ScoutCookies.") },
        { ("先驱", "物品权重-锁链发射器"), ("ChainShooterWeight", "Item pool weight: ChainShooter.") },
        { ("先驱", "物品权重-救援抓钩"), ("RescueHookWeight", "Item pool weight: RescueHook.") },
        { ("先驱", "物品权重-反重力炮"), ("AntiZookaWeight", "Item pool weight: AntiZooka.") },
        { ("先驱", "高代谢-饥饿间隔"), ("HungerIntervalSeconds", "High Metabolism: seconds between hunger injections, which replace the game's natural hunger growth (default 20).") },
        { ("先驱", "高代谢-每次饥饿"), ("HungerPerTick", "High Metabolism: hunger per injection (0.025 = 2.5, the engine's smallest step).") },
        { ("先驱", "高代谢-加速间隔"), ("SprintIntervalSeconds", "High Metabolism: seconds between sprint boosts, given by drinking an Energy Drink (default 40).") },
        { ("先驱", "高代谢-加速后清除困倦"), ("DrowsyClearAmount", "High Metabolism: drowsiness cleared when the sprint ends (0.25 = 25); 0 turns it off.") },
        { ("领袖", "号召-触发间隔"), ("InspireIntervalSeconds", "Rally: seconds between automatic triggers (default 180); each gives everyone in range extra stamina and restores hunger and injury.") },
        { ("领袖", "号召-作用半径"), ("InspireRadius", "Rally: radius in metres.") },
        { ("领袖", "号召-额外体力"), ("InspireExtraStamina", "Rally: extra stamina given (0.25 = 25).") },
        { ("领袖", "号召-恢复饥饿"), ("InspireHungerAmount", "Rally: hunger restored (0.1 = 10).") },
        { ("领袖", "号召-恢复损伤"), ("InspireHealAmount", "Rally: injury healed for everyone in range, the Leader included (0.05 = 5); 0 turns it off.") },
        { ("领袖", "号召-困倦间隔"), ("InspireDrowsyIntervalSeconds", "Rally (wake up): seconds between drowsiness clears, timed apart from the rally (default 60).") },
        { ("领袖", "号召-困倦半径"), ("InspireDrowsyRadius", "Rally (wake up): radius in metres (default 20).") },
        { ("领袖", "号召-清除困倦"), ("InspireDrowsyClearAmount", "Rally (wake up): drowsiness cleared for everyone in range, the Leader included (0.3 = 30).") },
        { ("领袖", "宿命-初始诅咒"), ("InitCurseAmount", "Destiny: curse at the start (0.2 = 20).") },
        { ("领袖", "宿命-初始石化"), ("InitPetrifyAmount", "Destiny: petrify at the start (0.2 = 20).") },
        { ("领袖", "宿命-初始额外体力"), ("InitExtraStamina", "Destiny: extra stamina at the start (0.3 = 30).") },
        { ("领袖", "圣洁-每死亡者诅咒"), ("CursePerDeath", "Holiness: curse the Leader gains per dead player when an ancient statue is used (0.05 = 5).") },
        { ("领袖", "圣洁-每死亡者石化"), ("PetrifyPerDeath", "Holiness: petrify the Leader gains per dead player when an ancient statue is used (0.1 = 10).") },
        { ("领袖", "圣洁-每存活者消除诅咒"), ("CurseReducePerAlive", "Holiness: curse the Leader loses per living player when an ancient statue is used (0.025 = 2.5, the smallest step).") },
        { ("领袖", "圣洁-存活计数含领袖"), ("CurseReduceIncludeLeader", "Holiness: whether the Leader counts among the living players (default false).") },
        { ("领袖", "士气-诅咒"), ("MoraleCurseAmount", "Morale: curse given to each living player when the Leader dies (0.1 = 10), removed when the Leader revives.") },
        { ("领袖", "士气-额外体力"), ("MoraleExtraStamina", "Morale: extra stamina given to each living player when the Leader dies (0.3 = 30).") },
        { ("领袖", "士气-石化"), ("MoralePetrifyAmount", "Morale: petrify given to each living player when the Leader dies (0.1 = 10), removed on revival; they also get a 10 s sprint.") },
        { ("领袖", "神启-额外神秘物品"), ("DivineExtraMystical", "Revelation: extra mystical items for the Leader when a statue is used with everyone alive (slots first, else fixed near the campfire); 0 = off.") },
        { ("领袖", "神启-物品池"), ("DivineItemPool", "Revelation: comma-separated prefab names of the mystical items, drawn with equal chance; empty falls back to the Mystical tag (not advised).") },
        { ("领袖", "复活继承-石化上限"), ("RevivePetrifyCap", "On revival the Leader keeps the petrify at death up to this cap (0-100), which stops an endless death loop.") },
        { ("炊事员", "后勤保障-每层数量"), ("InitialStoveCount", "Logistics Support: portable stoves (PortableStovetopItem) given at each new level, slots first, else at the feet; 0 = none.") },
        { ("炊事员", "后勤保障-发放间隔"), ("StoveIntervalSeconds", "Logistics Support: seconds between extra portable stoves (default 180); 0 or less turns it off.") },
        { ("炊事员", "后勤保障-每次数量"), ("StoveCountPerInterval", "Logistics Support: portable stoves given each time.") },
        { ("炊事员", "后勤保障-后勤半径"), ("SupportRadius", "Logistics Support: random food is only given while a Logistician is within this many metres (default 30).") },
        { ("炊事员", "后勤保障-食物间隔"), ("FoodIntervalSeconds", "Logistics Support: seconds between random foods put into empty slots while a Logistician is near (default 90); 0 or less = off.") },
        { ("炊事员", "后勤保障-食物池"), ("FoodPool", "Logistics Support: comma-separated prefab names of the random foods; unknown names are skipped, empty = every item that restores hunger.") },
        { ("炊事员", "饮食供给-半径"), ("SupplyRadius", "Food Supply: radius in metres, self included, when cooking a food never cooked before (default 15).") },
        { ("炊事员", "饮食供给-减饥饿"), ("SupplyHungerReduce", "Food Supply: hunger removed from each player in range (0.05 = 5).") },
        { ("炊事员", "饮食供给-额外体力"), ("SupplyStamina", "Food Supply: extra stamina given to each player in range (0.05 = 5).") },
        { ("炊事员", "食品安全-减饥饿"), ("SafetyHungerReduce", "Food Safety: hunger removed after eating cooked food (0.025 = 2.5).") },
        { ("炊事员", "食品安全-减损伤"), ("SafetyInjuryReduce", "Food Safety: injury removed after eating cooked food (0.025 = 2.5).") },
        { ("炊事员", "食品安全-额外体力"), ("SafetyStamina", "Food Safety: extra stamina gained after eating cooked food (0.1 = 10).") },
        { ("炊事员", "创伤应激-损伤"), ("StressInjury", "Traumatic Stress: injury added after eating uncooked food (0.1 = 10), blacklisted items excepted.") },
        { ("炊事员", "创伤应激-中毒"), ("StressPoison", "Traumatic Stress: poison added after eating uncooked food (0.2 = 20).") },
        { ("炊事员", "创伤应激-困倦"), ("StressDrowsy", "Traumatic Stress: drowsiness added after eating uncooked food (0.3 = 30).") },
        { ("炊事员", "创伤应激-光环半径"), ("StressRadius", "Traumatic Stress: radius in metres checked continuously (default 15).") },
        { ("炊事员", "创伤应激-间隔"), ("StressIntervalSeconds", "Traumatic Stress: seconds between drowsiness stacks while a player in range, self included, is over the hunger threshold; 0 = off.") },
        { ("炊事员", "创伤应激-饥饿阈值"), ("StressHungerThreshold", "Traumatic Stress: hunger threshold (0.3 = 30).") },
        { ("炊事员", "创伤应激-困倦量"), ("StressDrowsyPerTick", "Traumatic Stress: drowsiness added each time (0.05 = 5).") },
        { ("炊事员", "创伤应激-黑名单"), ("StressBlacklist", "Traumatic Stress: comma-separated prefab names that never trigger it; empty = no blacklist.") },
        { ("和平主义者", "和平？-初始诅咒"), ("InitCurseAmount", "Peace?: curse at the start (0.2 = 20); 0 turns it off.") },
        { ("和平主义者", "和平？-踢中体力"), ("HitStamina", "Peace?: extra stamina gained for kicking a player (0.025 = 2.5).") },
        { ("和平主义者", "和平？-未中扣体力"), ("MissStamina", "Peace?: extra stamina lost for a kick that misses (0.025 = 2.5).") },
        { ("和平主义者", "和平？-未中困倦"), ("MissDrowsy", "Peace?: drowsiness added for a kick that misses (0.2 = 20).") },
        { ("和平主义者", "和平？-踢人冷却"), ("KickCooldown", "Peace?: minimum seconds between two kicks, so one press does not kick several times (default 0.7).") },
        { ("和平主义者", "和平？-踢人距离"), ("KickDistance", "Peace?: kick reach in metres, within a cone in front (default 1.5).") },
        { ("和平主义者", "和平？-踢人角度"), ("KickAngle", "Peace?: kick cone half-angle in degrees (default 60).") },
        { ("和平主义者", "和平？-击倒时长"), ("KickRagdollSeconds", "Peace?: seconds a kicked player stays ragdolled (default 1); 0 = stamina and sound only.") },
        { ("仓鼠", "我全都要-初始背包"), ("InitialBackpacks", "I Want It All: backpacks equipped at the start (default 1, empty), replacing one already worn; 0 turns it off.") },
        { ("仓鼠", "我全都要-负重阈值"), ("WeightThreshold", "I Want It All: carried weight needed for the bonuses (0.5 = 50), as the game syncs it.") },
        { ("仓鼠", "我全都要-加速间隔"), ("SprintIntervalSeconds", "I Want It All: minimum seconds between sprint renewals while over the weight threshold (keep below about 11); 0 or less = off.") },
        { ("仓鼠", "我全都要-加速清除困倦"), ("SprintDrowsyClearAmount", "I Want It All: drowsiness cleared after each sprint ends (0.25 = 25); 0 turns it off.") },
        { ("仓鼠", "我全都要-额外体力间隔"), ("ExtraStaminaIntervalSeconds", "I Want It All: seconds between extra stamina grants while over the weight threshold (default 20); 0 or less = off.") },
        { ("仓鼠", "我全都要-额外体力"), ("ExtraStamina", "I Want It All: extra stamina per grant (0.05 = 5); 0 turns it off.") },
        { ("救火队员", "温暖臂膀-间隔"), ("WarmIntervalSeconds", "Warm Shoulder: seconds between heals while carrying a player (default 20); 0 or less = off.") },
        { ("救火队员", "温暖臂膀-减损伤"), ("WarmHealInjury", "Warm Shoulder: injury healed for the Firefighter and the carried player each time (0.025 = 2.5).") },
        { ("救火队员", "火线救援-无敌物品"), ("RescueInvincibleItem", "Frontline Rescue: prefab name of the invincibility item given when a player passes out (default FortifiedMilk).") },
        { ("救火队员", "火线救援-加速清除困倦"), ("RescueSprintDrowsyClearAmount", "Frontline Rescue: drowsiness cleared after the sprint ends (0.25 = 25); 0 turns it off.") },
        { ("救火队员", "火线救援-延迟"), ("RescueDelaySeconds", "Frontline Rescue: seconds before the Firefighter is made invincible and warped to a passed-out player (default 3).") },
        { ("救火队员", "火线救援-额外体力"), ("RescueExtraStamina", "Frontline Rescue: extra stamina gained once when picking up that passed-out player (0.5 = 50); 0 turns it off.") },
        { ("救火队员", "火线救援-冷却"), ("RescueCooldownSeconds", "Frontline Rescue: minimum seconds between two rescues of one Firefighter (default 10); 0 or less = no cooldown.") },
        { ("救火队员", "尽职尽责-石化"), ("DutyPetrify", "Dutiful: petrify every Firefighter gains when a human player truly dies (0.15 = 15); 0 turns it off.") },
        { ("救火队员", "尽职尽责-冷却"), ("DutyCooldownSeconds", "Dutiful: minimum seconds between two petrify gains of one Firefighter (default 60); 0 or less = no cooldown.") },
        { ("自恋狂", "化妆盒-每层数量"), ("SunscreenCount", "Makeup Kit: sunscreens given at each new level, overwriting the inventory slots (default 3); 0 turns it off.") },
        { ("自恋狂", "化妆盒-物品"), ("SunscreenItem", "Makeup Kit: prefab name of the item given (default Sunscreen).") },
        { ("自恋狂", "精致-初始诅咒"), ("RefinedInitCurse", "Refined: curse at the start (0.1 = 10); 0 turns it off.") },
        { ("自恋狂", "精致-额外体力"), ("RefinedStamina", "Refined: extra stamina for each sunscreen used up (0.3 = 30).") },
        { ("自恋狂", "精致-状态额外体力"), ("SunscreenStatusStamina", "Refined: extra stamina each time the Sunscreen status is gained or refreshed (0.2 = 20); 0 turns it off.") },
        { ("自恋狂", "精致-状态额外体力冷却"), ("SunscreenStatusCooldown", "Refined: cooldown in seconds of the status stamina bonus (default 5); 0 or less = no cooldown.") },
        { ("自恋狂", "化学中毒-石化"), ("ChemicalPetrify", "Chemical Poisoning: petrify for each sunscreen used up (0.1 = 10); 0 turns it off.") },
        { ("独狼", "独行-间隔"), ("SoloIntervalSeconds", "Long Road Alone: seconds between extra stamina grants while no other living player is within SoloRadius (default 30); 0 = off.") },
        { ("独狼", "独行-半径"), ("SoloRadius", "Long Road Alone: radius in metres within which no other player means alone (default 50).") },
        { ("独狼", "独行-额外体力"), ("SoloExtraStamina", "Long Road Alone: extra stamina per grant (0.1 = 10); 0 turns it off.") },
        { ("独狼", "同伴-半径"), ("NearbyRadius", "Long Road Alone: radius in metres within which any other player causes drowsiness (default 15).") },
        { ("独狼", "同伴-困倦间隔"), ("NearbyDrowsyInterval", "Long Road Alone: seconds between drowsiness while someone is near (default 3); 0 turns it off.") },
        { ("独狼", "同伴-困倦"), ("NearbyDrowsy", "Long Road Alone: drowsiness added each time someone is near (0.025 = 2.5); 0 turns it off.") },
        { ("炮手", "开炮-每层大炮数"), ("LevelCannonCount", "Fire!: ScoutCannonItem given at each new level, into an empty slot, retried while none is free (default 1); 0 = off.") },
        { ("炮手", "开炮-大炮间隔"), ("CannonIntervalSeconds", "Fire!: seconds between extra cannons (default 180); 0 turns it off.") },
        { ("炮手", "开炮-大炮数"), ("CannonCount", "Fire!: cannons given at each interval (default 1).") },
        { ("炮手", "炸膛-炸药"), ("ExplosiveCount", "Backfire: Dynamite given each time you take injury, slots first, else forced into the hand (default 1); 0 = off.") },
        { ("程序员", "BUG-间隔"), ("BugIntervalSeconds", "BUG: seconds between random bugs (default 180); 0 turns it off.") },
        { ("程序员", "BUG-蜱虫物品"), ("BugTickItem", "BUG: prefab name of the tick (default Bugfix).") },
        { ("程序员", "BUG-蜱虫权重"), ("BugTickWeight", "BUG: weight of drawing the tick (default 70).") },
        { ("程序员", "BUG-蝎子物品"), ("BugScorpionItem", "BUG: prefab name of the scorpion (default Scorpion).") },
        { ("程序员", "BUG-蝎子权重"), ("BugScorpionWeight", "BUG: weight of drawing the scorpion (default 20).") },
        { ("程序员", "BUG-早起虫儿物品"), ("BugWormItem", "BUG: prefab name of the early worm (default EarlyWorm).") },
        { ("程序员", "BUG-早起虫儿权重"), ("BugWormWeight", "BUG: weight of drawing the early worm (default 10).") },
        { ("程序员", "BUG-蜱虫中毒"), ("BugTickPoison", "BUG: poison added at once when the tick is drawn (0.1 = 10); 0 turns it off.") },
        { ("程序员", "BUG-蝎子中毒"), ("BugScorpionPoison", "BUG: poison added at once when the scorpion is drawn (0.25 = 25); 0 turns it off.") },
        { ("程序员", "溢出-启用"), ("OverflowEnabled", "Overflow: enabled (default true).") },
        { ("程序员", "溢出-上限"), ("OverflowLimit", "Overflow: extra stamina wraps around at this value instead of capping (default 100), e.g. 95 + 10 = 5.") },
        { ("程序员", "熬夜-启用"), ("NightOwlEnabled", "All-Nighter: enabled (default true).") },
        { ("程序员", "熬夜-间隔"), ("NightOwlIntervalSeconds", "All-Nighter: seconds between checks; at night you get an Energy Drink effect, its drowsiness not cleared (default 60); 0 = off.") },
        { ("程序员", "开挂-启用"), ("CheatEnabled", "Cheat: enabled (default true).") },
        { ("程序员", "开挂-检测间隔"), ("CheatCleanIntervalSeconds", "Cheat (solo): seconds between checks; with no other player in the solo radius, one random negative status is reduced (default 10); 0 = off.") },
        { ("程序员", "开挂-无队友半径"), ("CheatSoloRadius", "Cheat (solo): radius in metres within which there must be no other player (default 30).") },
        { ("程序员", "开挂-削减量"), ("CheatCleanAmount", "Cheat (solo): amount removed from one random negative status (0.025 = 2.5); 0 turns it off.") },
        { ("程序员", "开挂-负面状态"), ("CheatCleanTypes", "Cheat (solo): comma-separated STATUSTYPE names that may be reduced (default Injury, Spores, Poison, Drowsy, Cold, Hot).") },
        { ("程序员", "开挂-复制启用"), ("CheatCopyEnabled", "Cheat (copy): enabled (default true).") },
        { ("程序员", "开挂-复制间隔"), ("CheatCopyIntervalSeconds", "Cheat (copy): seconds between checks; with no negative status you copy one random class effect of another player (default 180); 0 = off.") },
        { ("程序员", "开挂-复制时长"), ("CheatCopyDurationSeconds", "Cheat (copy): seconds the copied effect lasts, renewing timed effects (default 180); 0 = apply once.") },
        { ("程序员", "开挂-复制提示"), ("CheatCopyNotify", "Cheat (copy): show a toast when an effect is copied (default true).") },
        { ("ATacv", "带妻出行-每关绳索数量"), ("RopeCount", "Travelling With Wife: ropes given at each new level, slots first, else at the feet (default 1); 0 turns it off.") },
        { ("ATacv", "带妻出行-绳索物品"), ("RopeItem", "Travelling With Wife: prefab name of the rope (default RopeSpool), also counted by Heartache and Harem.") },
        { ("ATacv", "心痛-失去绳索损伤"), ("DropInjury", "Heartache: injury added per rope lost from the inventory (0.1 = 10); 0 turns it off.") },
        { ("ATacv", "心痛-仅纯丢弃"), ("DropOnly", "Heartache: true = only ropes truly dropped count, not ropes used; false = any decrease counts.") },
        { ("ATacv", "收编后宫-拾取绳索治疗"), ("PickupHeal", "Harem: injury healed per rope picked up (0.1 = 10); 0 turns it off.") },
        { ("ATacv", "沉默者-检测间隔"), ("SilenceIntervalSeconds", "Silent One: seconds between checks for speaking (default 15); 0 turns it off.") },
        { ("ATacv", "沉默者-额外体力"), ("SilenceExtraStamina", "Silent One: extra stamina when not speaking at the check (0.15 = 15); 0 turns it off.") },
        { ("ATacv", "自挂东南枝-绳索时长"), ("HangThresholdSeconds", "Hanging Oneself: seconds hanging on a rope without a break before the penalty (default 3); 0 turns it off.") },
        { ("ATacv", "自挂东南枝-损伤"), ("HangInjury", "Hanging Oneself: injury added once (1 = 100, passing out at once); 0 turns it off.") },
        { ("ATacv", "外观-启用"), ("CosmeticEnabled", "Outfit: give ATacv a straw hat, green skin, set eyes and mouth and a cowboy outfit; seen only by clients with this mod.") },
        { ("ATacv", "外观-套餐"), ("CosmeticCombos", "Outfit: combos split by ';', each 'hat,outfit,eyes,mouth' as a name fragment, an index or * for unchanged; one is drawn at random.") },
        { ("ATacv", "外观-绿色皮肤"), ("CosmeticGreenSkin", "Outfit: change the skin to the colour nearest pure green (default true).") },
        { ("ATacv", "外观-禁止自动覆盖"), ("CosmeticLockVisual", "Outfit: set ignorePlayerCosmetics so the game does not restore the player's own look (default true).") },
        { ("ATacv", "外观-导出部位表"), ("CosmeticDumpCatalog", "Outfit: log every cosmetic part's index and name once per run on first use (default true).") },
        { ("词条", "启用"), ("Enabled", "Enable the perk system: each player draws 4-5 perks per level that combine class effects freely (default true).") },
        { ("词条", "模式"), ("Mode", "Replace (default) = no classes, every effect comes from drawn perks; Overlay = keep classes and draw perks on top each level.") },
        { ("词条", "每关最少"), ("MinPerLevel", "Fewest perks drawn per player per level (default 4).") },
        { ("词条", "每关最多"), ("MaxPerLevel", "Most perks drawn per player per level (default 5); the count is random in between and shrinks if the pool is short.") },
        { ("词条", "允许重复"), ("AllowDuplicate", "Allow the same perk twice for one player (default false).") },
        { ("词条", "提示"), ("Notify", "Show a toast on the host screen when perks are drawn (default true).") },
        { ("词条", "怪谈-启用"), ("CreepyEnabled", "Enable the creepy perks (forced backflip with drowsiness, death on any emote, ...) (default true).") },
        { ("词条", "怪谈-权重"), ("CreepyWeight", "Draw weight multiplier of creepy perks against normal ones (default 1).") },
        { ("词条", "坏蘑菇-过量饮食效果索引"), ("OvereatingEffectIndex", "Overeating: fixed bad-mushroom effect index to use (-1 = the game's random); the log lists the indices on first trigger.") },
        { ("词条", "坏蘑菇-力竭效果索引"), ("ExhaustionEffectIndex", "Exhaustion: fixed bad-mushroom effect index to use (-1 = the game's random).") },
        { ("词条", "坏蘑菇-过度依赖效果索引"), ("OverdependenceEffectIndex", "Overdependence: fixed bad-mushroom effect index to use (-1 = the game's random).") },
        { ("词条", "正面-最少"), ("PositiveMin", "Fewest positive perks drawn per level (default 2).") },
        { ("词条", "正面-最多"), ("PositiveMax", "Most positive perks drawn per level (default 3).") },
        { ("词条", "负面-最少"), ("NegativeMin", "Fewest negative perks drawn per level (default 2).") },
        { ("词条", "负面-最多"), ("NegativeMax", "Most negative perks drawn per level (default 3).") },
        { ("词条", "怪谈-数量"), ("CreepyCount", "Creepy perks drawn per level from their own pool (default 1, 0 = none).") },
        { ("词条", "快捷键-按0装死"), ("Key0PlayDead", "Let the local player press 0 to play dead at once; it counts as a player emote (default true).") },
        { ("太空人", "轻飘飘-初始气球数"), ("FloatInitialBalloons", "Floaty: balloons tied on at the start (default 2); 0 turns it off.") },
        { ("太空人", "轻飘飘-间隔"), ("FloatIntervalSeconds", "Floaty: seconds between tying on more balloons (default 120); 0 turns it off.") },
        { ("太空人", "轻飘飘-每次气球数"), ("FloatBalloonsPerTick", "Floaty: balloons tied on each interval (default 2).") },
        { ("太空人", "轻飘飘-拾取气球消失"), ("FloatPickupDisappear", "Floaty: a picked-up Balloon or BalloonBunch vanishes instead of entering the inventory (default true).") },
        { ("太空人", "飞起来-启用"), ("FlyEnabled", "Fly: enabled (default true).") },
        { ("太空人", "飞起来-火箭背包概率"), ("FlyRocketpackChance", "Fly: chance a picked-up item vanishes and a Rocketpack spawns at the feet (0.2 = 20%); 0 turns it off.") },
        { ("太空人", "飞起来-喷气背包概率"), ("FlyJetpackChance", "Fly: chance, tried after the Rocketpack, that a picked-up item becomes a Jetpack (0.1 = 10%); 0 turns it off.") },
        { ("太空人", "飞起来-对食物物品也生效"), ("FlyIncludeFood", "Fly: let food items change too (default false).") },
        { ("太空人", "飞起来-特殊物品黑名单"), ("FlyBlacklist", "Fly: comma-separated prefab names of special items that never change.") },
        { ("太空人", "太空食品安全-中毒"), ("FoodSafetyPoison", "Space Food Safety: poison for eating food that is neither packaged nor cooked (0.1 = 10); 0 turns it off.") },
        { ("太空人", "太空食品安全-黑名单"), ("FoodSafetyBlacklist", "Space Food Safety: comma-separated prefab names that never cause poison; empty = none exempt.") },
        { ("太空人", "NASA-间隔"), ("NasaIntervalSeconds", "NASA: seconds between Hot / Cold reductions (default 5).") },
        { ("太空人", "NASA-炎热"), ("NasaHotReduce", "NASA: Hot removed each time (0.05 = 5); 0 turns it off.") },
        { ("太空人", "NASA-寒冷"), ("NasaColdReduce", "NASA: Cold removed each time (0.05 = 5); 0 turns it off.") },
        { ("太空人", "NASA-额外增加"), ("NasaExtraBonus", "NASA: extra amount added each time web, flytrap or curse rises (0.025 = 2.5); 0 turns it off.") },
        { ("太空人", "NASA-额外增加-冷却"), ("NasaExtraCooldownSeconds", "NASA: seconds after an extra addition with no new check, against repeated additions (default 1); 0 or less = off.") },
        { ("榔王", "精品大果-发放间隔"), ("BerryIntervalSeconds", "Premium Fruit: seconds between lychee berries for each Langwang, slots first, else at the feet (default 100); 0 = off.") },
        { ("榔王", "精品大果-青荔莓物品"), ("GreenBerryItem", "Premium Fruit: prefab name of the green lychee berry (default Kingberry Green), which gives a sprint.") },
        { ("榔王", "精品大果-青荔莓权重"), ("GreenBerryWeight", "Premium Fruit: weight of the green lychee berry (default 10).") },
        { ("榔王", "精品大果-紫荔莓物品"), ("PurpleBerryItem", "Premium Fruit: prefab name of the purple lychee berry (default Kingberry Purple), which gives infinite stamina.") },
        { ("榔王", "精品大果-紫荔莓权重"), ("PurpleBerryWeight", "Premium Fruit: weight of the purple lychee berry (default 5).") },
        { ("榔王", "荔莓物品"), ("BerryItems", "Comma-separated prefab names counted as lychee berries by Addiction and Quit While You Can.") },
        { ("榔王", "上瘾-每次困倦"), ("AddictionDrowsyPerEat", "Addiction: drowsiness for each non-lychee food eaten (0.3 = 30); 0 turns it off.") },
        { ("榔王", "上瘾-未食用间隔"), ("AddictionNoBerryInterval", "Addiction: seconds after the last lychee berry before drowsiness starts to build (default 300).") },
        { ("榔王", "上瘾-检查间隔"), ("AddictionTickInterval", "Addiction: seconds between drowsiness gains after that (default 5).") },
        { ("榔王", "上瘾-困倦"), ("AddictionDrowsyPerTick", "Addiction: drowsiness per gain (0.05 = 5); 0 turns it off.") },
        { ("榔王", "纤维化-损伤"), ("FibrosisInjuryPerEat", "Fibrosis: injury for each item eaten (0.05 = 5), blacklisted items excepted; 0 turns it off.") },
        { ("榔王", "纤维化-黑名单"), ("FibrosisBlacklist", "Fibrosis: comma-separated prefab names that add no injury; empty = no blacklist.") },
        { ("榔王", "没吃的赶紧戒-启用"), ("ConvertEnabled", "Quit While You Can: other players who eat lychee berries too many times in a row become Langwang (default true).") },
        { ("榔王", "没吃的赶紧戒-连续次数"), ("ConvertStreak", "Quit While You Can: lychee berries in a row above this count convert the eater (default 3); 0 or less = off.") },
        { ("区", "攀爬-启用"), ("ClimbEnabled", "?! Qu Qu !?: make climbing slippery as in rainforest rain, by forced let-go (default true).") },
        { ("区", "攀爬-间隔"), ("ClimbInterval", "?! Qu Qu !?: seconds of climbing between forced let-goes (default 0.5); 0 or less turns it off.") },
        { ("区", "攀爬-忽略攀爬物"), ("ClimbIgnoreAids", "?! Qu Qu !?: true = no let-go on ropes, vines, chains or pitons, only on bare rock; false = any climbing.") },
        { ("区", "死亡生成虫儿-启用"), ("DeathWormEnabled", "?! Qu Qu !?: spawn a cooked early worm at the body when a Qu truly dies (default true).") },
        { ("区", "分解者-启用"), ("DecomposerEnabled", "Decomposer: picking up an item of the pool makes it vanish and lowers your hunger (default true).") },
        { ("区", "分解者-饥饿"), ("DecomposerHunger", "Decomposer: hunger removed each time (0.05 = 5).") },
        { ("区", "分解者-物品池"), ("DecomposerItems", "Decomposer: comma-separated prefab names of items decomposed on pickup; torn guidebook pages always count.") },
        { ("区", "区块链-启用"), ("BlockchainEnabled", "Blockchain: enabled (default true).") },
        { ("区", "区块链-间隔"), ("BlockchainInterval", "Blockchain: seconds between clearing own spores, adding spores to others in range and checking infection (default 7).") },
        { ("区", "区块链-自身清除孢子"), ("BlockchainSelfSporeClear", "Blockchain: spores cleared from yourself each time (1 = 100); 0 turns it off.") },
        { ("区", "区块链-同伴孢子"), ("BlockchainAllySpore", "Blockchain: spores added to each non-Qu player in range (0.025 = 2.5), once however many Qu are near.") },
        { ("区", "区块链-作用半径"), ("BlockchainRadius", "Blockchain: radius in metres for spores and infection (default 10).") },
        { ("区", "区块链-喂食孢子"), ("BlockchainFeedSpore", "Blockchain: extra spores for a player a Qu feeds an early worm to (0.15 = 15).") },
        { ("区", "区块链-传染启用"), ("BlockchainConvertEnabled", "Blockchain: players in range at the spore threshold are turned into Qu (default true).") },
        { ("区", "区块链-传染阈值"), ("BlockchainConvertThreshold", "Blockchain: spores needed for infection (0.5 = 50).") },
        { ("区", "区块链-奖励虫儿"), ("BlockchainRewardWorm", "Blockchain: every Qu gets an early worm each time a player is infected (default true).") },
        { ("区", "好多区-启用"), ("ManyQuEnabled", "So Many Qu: enabled (default true).") },
        { ("区", "好多区-触发次数"), ("ManyQuTriggerCount", "So Many Qu: Decomposer triggers per early worm gained (default 5); 0 turns it off.") },
        { ("区", "好多区-间隔"), ("ManyQuInterval", "So Many Qu: seconds between bonus settlements (default 60).") },
        { ("区", "好多区-减饥饿"), ("ManyQuHunger", "So Many Qu: hunger removed per worm or nearby Qu (0.025 = 2.5).") },
        { ("区", "好多区-额外体力"), ("ManyQuStamina", "So Many Qu: extra stamina per worm or nearby Qu (0.025 = 2.5).") },
        { ("区", "好多区-区半径"), ("ManyQuQuRadius", "So Many Qu: radius in metres within which other Qu count for stacks (default 30).") },
        { ("区", "好多区-阈值半径"), ("ManyQuThresholdRadius", "So Many Qu: radius in metres for counting living Qu, yourself included, for sprint / infinite stamina (default 20).") },
        { ("区", "好多区-最大层数"), ("ManyQuMaxStacks", "So Many Qu: most stacks (worms in inventory + Qu in range) (default 4); 0 or less = no cap.") },
        { ("区", "好多区-加速虫儿数"), ("ManyQuSpeedWormCount", "So Many Qu: early worms in the inventory that also give a sprint (default 3).") },
        { ("区", "好多区-加速区数"), ("ManyQuSpeedQuCount", "So Many Qu: living Qu within the threshold radius, yourself included, that give a sprint (default 3).") },
        { ("区", "好多区-无限体力区数"), ("ManyQuInfiniteQuCount", "So Many Qu: living Qu within the threshold radius, yourself included, that also give infinite stamina (default 4).") },
        { ("区", "区毒不食子-启用"), ("ToxinEnabled", "Qu Poison Spares None: enabled (default true).") },
        { ("区", "区毒不食子-诅咒"), ("ToxinCurse", "Qu Poison Spares None: curse for each early worm a Qu eats, cooked or not (0.1 = 10).") },
    };

    static ConfigLocalization()
    {
        foreach (KeyValuePair<string, string> section in Sections)
        {
            if (section.Key == "通用" || section.Key == "词条")
                continue;
            string name = section.Value;
            Entries.TryAdd((section.Key, "启用职业"), ("Enabled", "Enable the " + name + " class."));
            Entries.TryAdd((section.Key, "最大人数"), ("MaxPlayers", "Most players given the " + name + " class; 0 = no limit."));
            Entries.TryAdd((section.Key, "最小人数"), ("MinPlayers", "Fewest players given the " + name + " class; it is filled first when short."));
            Entries.TryAdd((section.Key, "抽取权重"), ("Weight", "Weight of the " + name + " class in the random draw."));
        }
    }

    /// <summary>
    /// Chinese, Simplified or Traditional Chinese keep Chinese; any other language the engine
    /// reports gives English. Runs before the first bind, so one file never mixes languages.
    /// </summary>
    public static void DetectLanguage()
    {
        SystemLanguage language = Application.systemLanguage;
        UseEnglish = language != SystemLanguage.Chinese
            && language != SystemLanguage.ChineseSimplified
            && language != SystemLanguage.ChineseTraditional;
    }

    /// <summary>
    /// Adds the English key and description of each perk's on/off entry that PerkConfig binds
    /// (section 词条, key NameZh + "-启用"). Perks have no English name of their own yet (NameEn
    /// falls back to NameZh), so the key then uses the perk's Id. The first perk with a key wins.
    /// </summary>
    public static void RegisterPerkEntries()
    {
        foreach (HostClassManager.Perk perk in HostClassManager.PerkCatalog)
        {
            if (perk == null)
                continue;
            string name = perk.NameEn != perk.NameZh ? perk.NameEn : perk.Id;
            Entries.TryAdd(("词条", perk.NameZh + "-启用"), (name + "-Enabled", perk.DescEn + " Only takes effect while [Perk] Enabled is true."));
        }
    }

    public static string Section(string zhSection)
    {
        string name;
        return UseEnglish && Sections.TryGetValue(zhSection, out name) ? name : zhSection;
    }

    public static string Key(string zhSection, string zhKey)
    {
        (string Key, string Desc) entry;
        return UseEnglish && Entries.TryGetValue((zhSection, zhKey), out entry) ? entry.Key : zhKey;
    }

    public static string Desc(string zhSection, string zhKey, string zhDesc)
    {
        (string Key, string Desc) entry;
        return UseEnglish && Entries.TryGetValue((zhSection, zhKey), out entry) ? entry.Desc : zhDesc;
    }
}
