/*
 * Declares the BepInEx configuration entries for the Programmer role, the ATacv role and the perk
 * system, each grouped in a nested config class whose Initialize method binds every entry through
 * ModConfig.BindL under a single config section. The ATacvConfig and PerkConfig properties stay
 * null until Initialize runs, so Initialize must be called with the ConfigFile before anything
 * reads them. PerkConfig also builds one enable switch per perk by walking
 * HostClassManager.PerkCatalog. It answers lookups for those switches through EntryEnabled, which
 * falls back to a caller-supplied default for any Id it has not bound.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace RollOfTheScout
{
    public static partial class ModConfig
    {
        public partial class ProgrammerConfig
        {
            /// <summary>
            /// Binds every Programmer setting under the section 程序员. The section and key strings
            /// together identify the stored value, so renaming a key makes BepInEx treat it as a
            /// new setting that starts again from its default.
            /// </summary>
            public void Initialize(ConfigFile config)
            {
                // Only the section name differs from the ATacv role block below, so both roles use
                // the same four key names in separate sections.
                Enabled = ModConfig.BindL<bool>(config, "程序员", "启用职业", true, "是否启用程序员职业。");
                MaxPlayers = ModConfig.BindL<int>(config, "程序员", "最大人数", 1, "程序员最多分配给几名玩家。设为 0 表示不限制。默认 1。");
                MinPlayers = ModConfig.BindL<int>(config, "程序员", "最小人数", 0, "程序员最少分配给几名玩家。人数不足时会优先补齐该职业。");
                Weight = ModConfig.BindL<int>(config, "程序员", "抽取权重", 10, "随机分配时程序员被抽中的权重。默认 10。");
                // Each default appears twice, once as the typed argument and once inside the
                // description text, so changing one without the other leaves the shown help out of
                // date.
                BugIntervalSeconds = ModConfig.BindL<float>(config, "程序员", "BUG-间隔", 180f, "【BUG】每隔多少秒获得一个随机昆虫（秒）。默认 180。设为 0 关闭发放。");
                BugTickItem = ModConfig.BindL<string>(config, "程序员", "BUG-蜱虫物品", "Bugfix", "【BUG】「蜱虫」的物品预制体名。默认 Bugfix。");
                // The three bug weights default to 70, 20 and 10, which sum to 100. If the draw is
                // proportional to weight, these read directly as 70%, 20% and 10% shares, and
                // raising any one weight shrinks the other two shares.
                BugTickWeight = ModConfig.BindL<int>(config, "程序员", "BUG-蜱虫权重", 70, "【BUG】抽中「蜱虫」的权重。默认 70。");
                BugScorpionItem = ModConfig.BindL<string>(config, "程序员", "BUG-蝎子物品", "Scorpion", "【BUG】「蝎子」的物品预制体名。默认 Scorpion。");
                BugScorpionWeight = ModConfig.BindL<int>(config, "程序员", "BUG-蝎子权重", 20, "【BUG】抽中「蝎子」的权重。默认 20。");
                BugWormItem = ModConfig.BindL<string>(config, "程序员", "BUG-早起虫儿物品", "EarlyWorm", "【BUG】「早起虫儿」的物品预制体名。默认 EarlyWorm。");
                BugWormWeight = ModConfig.BindL<int>(config, "程序员", "BUG-早起虫儿权重", 10, "【BUG】抽中「早起虫儿」的权重。默认 10。");
                // Only the tick and the scorpion get a poison entry; the early worm has no
                // matching setting.
                BugTickPoison = ModConfig.BindL<float>(config, "程序员", "BUG-蜱虫中毒", 0.1f, "【BUG】抽中「蜱虫」时立刻增加的中毒值（0.10 = 10 点）。默认 0.10。设为 0 关闭。");
                BugScorpionPoison = ModConfig.BindL<float>(config, "程序员", "BUG-蝎子中毒", 0.25f, "【BUG】抽中「蝎子」时立刻增加的中毒值（0.25 = 25 点）。默认 0.25。设为 0 关闭。");
                OverflowEnabled = ModConfig.BindL<bool>(config, "程序员", "溢出-启用", true, "【溢出】是否启用。默认 true。");
                OverflowLimit = ModConfig.BindL<float>(config, "程序员", "溢出-上限", 100f, "【溢出】额外体力达到该值后不再封顶、而是取模（100 = 满，与游戏内额外体力上限一致）。默认 100。\n例：额外体力 95 时吃下本会 +10 额外体力的食物，(95+10) mod 100 = 5，额外体力变为 5。");
                NightOwlEnabled = ModConfig.BindL<bool>(config, "程序员", "熬夜-启用", true, "【熬夜】是否启用。默认 true。");
                NightOwlIntervalSeconds = ModConfig.BindL<float>(config, "程序员", "熬夜-间隔", 60f, "【熬夜】每隔多少秒检测一次（秒）。默认 60。\n检测时若为「夜晚」（DayNightManager.isDay < 0.5），则获得一次能量饮料效果；\n加速结束后**不会**额外清除因此产生的困倦。设为 0 关闭。");
                CheatEnabled = ModConfig.BindL<bool>(config, "程序员", "开挂-启用", true, "【开挂】是否启用。默认 true。");
                CheatCleanIntervalSeconds = ModConfig.BindL<float>(config, "程序员", "开挂-检测间隔", 10f, "【开挂·无队友】每隔多少秒检测一次（秒）。默认 10。\n检测时若自身「无队友半径」内没有其他玩家，则随机削减自身 1 项负面状态。设为 0 关闭。");
                CheatSoloRadius = ModConfig.BindL<float>(config, "程序员", "开挂-无队友半径", 30f, "【开挂·无队友】判定「没有其他玩家」的半径（米）。默认 30。");
                CheatCleanAmount = ModConfig.BindL<float>(config, "程序员", "开挂-削减量", 0.025f, "【开挂·无队友】每次随机削减 1 项负面状态的值（0.025 = 2.5 点）。默认 0.025。设为 0 关闭。");
                // The negative statuses are kept as one comma-separated string of status type
                // names, so whatever reads it has to split and parse the names itself. Nothing in
                // this method validates the spelling or spacing.
                CheatCleanTypes = ModConfig.BindL<string>(config, "程序员", "开挂-负面状态", "Injury,Spores,Poison,Drowsy,Cold,Hot", "【开挂·无队友】可被随机削减的负面状态（STATUSTYPE 名，英文逗号分隔）。\n默认：损伤 / 孢子 / 中毒 / 睡眠 / 寒冷 / 炎热。");
                CheatCopyEnabled = ModConfig.BindL<bool>(config, "程序员", "开挂-复制启用", true, "【开挂·复制】是否启用。默认 true。");
                CheatCopyIntervalSeconds = ModConfig.BindL<float>(config, "程序员", "开挂-复制间隔", 180f, "【开挂·复制】每隔多少秒检测一次（秒）。默认 180。\n检测时若自身「没有任何负面状态」（见「开挂-负面状态」），\n则复制在场随机一名其他玩家当前职业的随机 1 个职业效果，持续「开挂-复制时长」秒。设为 0 关闭。");
                // The copy interval and duration share the default of 180, so with defaults one
                // copied effect lasts until the next check.
                CheatCopyDurationSeconds = ModConfig.BindL<float>(config, "程序员", "开挂-复制时长", 180f, "【开挂·复制】复制到的职业效果生效时长（秒）。默认 180（与复制间隔一致，直到下一次检测）。\n对「加速 / 无限体力」这类有持续时间的 affliction 效果会在窗口内自动续发，\n对一次性效果（发放物品 / 施加状态）只生效一次。设为 0 表示只生效一次、不续发。");
                CheatCopyNotify = ModConfig.BindL<bool>(config, "程序员", "开挂-复制提示", true, "【开挂·复制】成功复制到效果时是否在屏幕上显示提示（与法师效果提示同款 Toast）。默认 true。");
            }
        }

        /// <summary>
        /// Settings for the ATacv role. Every property has a private setter and is assigned only in
        /// Initialize, so outside code can read an entry and change its Value but cannot swap the
        /// entry itself.
        /// </summary>
        public class ATacvConfig
        {
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<int> MaxPlayers { get; private set; }
            public ConfigEntry<int> MinPlayers { get; private set; }
            public ConfigEntry<int> Weight { get; private set; }
            public ConfigEntry<int> RopeCount { get; private set; }
            public ConfigEntry<string> RopeItem { get; private set; }
            public ConfigEntry<float> DropInjury { get; private set; }
            public ConfigEntry<float> PickupHeal { get; private set; }
            public ConfigEntry<bool> DropOnly { get; private set; }
            public ConfigEntry<float> SilenceIntervalSeconds { get; private set; }
            public ConfigEntry<float> SilenceExtraStamina { get; private set; }
            public ConfigEntry<float> HangThresholdSeconds { get; private set; }
            public ConfigEntry<float> HangInjury { get; private set; }
            public ConfigEntry<bool> CosmeticEnabled { get; private set; }
            public ConfigEntry<string> CosmeticCombos { get; private set; }
            public ConfigEntry<bool> CosmeticGreenSkin { get; private set; }
            public ConfigEntry<bool> CosmeticLockVisual { get; private set; }
            public ConfigEntry<bool> CosmeticDumpCatalog { get; private set; }

            /// <summary>
            /// Binds all ATacv settings under the section ATacv. Calling it again with another
            /// ConfigFile replaces every entry reference held by the properties.
            /// </summary>
            public void Initialize(ConfigFile config)
            {
                Enabled = ModConfig.BindL<bool>(config, "ATacv", "启用职业", true, "是否启用「ATacv」职业。");
                MaxPlayers = ModConfig.BindL<int>(config, "ATacv", "最大人数", 1, "本局最多分配多少名 ATacv。0 = 不限制。默认 1。");
                MinPlayers = ModConfig.BindL<int>(config, "ATacv", "最小人数", 0, "本局至少分配多少名 ATacv（用于随机分配时优先补齐）。默认 0。");
                Weight = ModConfig.BindL<int>(config, "ATacv", "抽取权重", 10, "随机分配时「ATacv」被抽中的权重。默认 10。");
                // A RopeCount of 0 switches the per-level rope grant off without touching the loss
                // and pickup settings below.
                RopeCount = ModConfig.BindL<int>(config, "ATacv", "带妻出行-每关绳索数量", 1, "【带妻出行】每次进入新关卡自带的绳索数量。默认 1。\n优先放入 3 个物品栏的空位；物品栏已满时在脚下生成（落地可捡）。设为 0 关闭。");
                // RopeItem is the single prefab name used for the rope grant, the loss penalty and
                // the pickup heal, so changing it changes what all three count as a rope.
                RopeItem = ModConfig.BindL<string>(config, "ATacv", "带妻出行-绳索物品", "RopeSpool", "【带妻出行】「绳索」的物品预制体名。默认 RopeSpool（原版绳索）。\n【心痛】/【收编后宫】也按这个名字统计物品栏里的绳索数量。");
                DropInjury = ModConfig.BindL<float>(config, "ATacv", "心痛-失去绳索损伤", 0.1f, "【心痛】物品栏里的绳索数量减少时增加的损伤（0.10 = 10 点）。默认 0.10。设为 0 关闭。\n按减少的条数线性结算；死亡掉落、进关重置、复活清空物品栏不会触发（有静默期）。\n是否把「展开使用绳索」也算作失去，见下一项「心痛-仅纯丢弃」。");
                DropOnly = ModConfig.BindL<bool>(config, "ATacv", "心痛-仅纯丢弃", true, "【心痛】是否只把**真正丢弃**算作失去绳索（使用事件屏蔽）。默认 true。\ntrue  = 只有在原版丢弃通道（CharacterItems.DropItemRpc / DropItemFromSlotRPC / DoDropping）\n        被触发后的 1 秒内，发生的绳索减少才结算损伤；展开绳索、绳索燃料耗尽等\n        「使用事件」一律不计（日志会记录为「使用事件（非丢弃）」）。\nfalse = 物品栏里的绳索只要变少就 +损伤（旧行为：丢弃与展开使用都算）。\n注：若当前游戏版本找不到上述丢弃方法，本项会自动退回 false 的旧判定并在日志里提示。");
                PickupHeal = ModConfig.BindL<float>(config, "ATacv", "收编后宫-拾取绳索治疗", 0.1f, "【收编后宫】物品栏里的绳索数量增加（拾取）时减少的损伤（0.10 = 10 点）。默认 0.10。设为 0 关闭。\n按增加的条数线性结算；损伤最低降到 0，不会变成负数。");
                SilenceIntervalSeconds = ModConfig.BindL<float>(config, "ATacv", "沉默者-检测间隔", 15f, "【沉默者】每隔多少秒检测一次是否在讲话（秒）。默认 15。设为 0 关闭。");
                SilenceExtraStamina = ModConfig.BindL<float>(config, "ATacv", "沉默者-额外体力", 0.15f, "【沉默者】检测时若**没有**在讲话，则增加的额外体力（0.15 = 15 点）。默认 0.15。设为 0 关闭。\n讲话判定取自原版 AnimatedMouth.isSpeaking（开麦但不出声不算讲话）。");
                HangThresholdSeconds = ModConfig.BindL<float>(config, "ATacv", "自挂东南枝-绳索时长", 3f, "【自挂东南枝】连续挂在绳索上超过多少秒时触发惩罚（秒）。默认 3。设为 0 关闭。\n计时只在挂绳期间累计，一旦离开绳索即清零；同一次挂绳只惩罚一次。");
                HangInjury = ModConfig.BindL<float>(config, "ATacv", "自挂东南枝-损伤", 1f, "【自挂东南枝】触发时一次性增加的损伤（1 = 100 点，即当场倒地）。默认 1。设为 0 关闭。");
                CosmeticEnabled = ModConfig.BindL<bool>(config, "ATacv", "外观-启用", true, "【啥子装出行】是否把 ATacv 的角色换成「草帽 + 绿色皮肤 + 指定眼睛 / 嘴 + 牛仔衣」。默认 true。\n⚠ **只在安装了本模组的客户端上可见**（主机自己；装了客机显示模组的玩家也能看到）。\n原版没有任何「把外观推给别人」的 RPC / 同步字段，未装模组的玩家看到的仍是原样外观。");
                // The default string splits on ';' into two combos, each with four comma fields in
                // hat, outfit, eyes and mouth order. The first combo, for example, gives hat
                // "straw", fit "cowboy", eyes "normal" and mouth "eat".
                CosmeticCombos = ModConfig.BindL<string>(config, "ATacv", "外观-套餐", "straw,cowboy,normal,eat;straw,cowboy,angry,cat", "【啥子装出行】外观套餐列表：多个套餐用 ; 分隔，每个套餐 4 段、逗号分隔，依次是\n  1) 帽子  2) 衣服(fit)  3) 眼睛  4) 嘴\n每段可填「部位名片段」（不区分大小写，取第一个包含它的选项）、数字索引，或 * 表示不改该部位。\n每名 ATacv 会等概率随机挑一个套餐。默认两个各 50%：\n  straw,cowboy,normal,eat = 草帽 + 牛仔衣 + 等大的眼睛 + 像在吃东西的嘴\n  straw,cowboy,angry,cat  = 草帽 + 牛仔衣 + 愤怒眼 + 猫猫嘴\n名字对不上时，看日志里「外观部位表」那几行的实际名字，再回来改这里。");
                CosmeticGreenSkin = ModConfig.BindL<bool>(config, "ATacv", "外观-绿色皮肤", true, "【啥子装出行】是否把皮肤换成绿色（在全部可选皮肤色里取最接近纯绿的一项）。默认 true。");
                CosmeticLockVisual = ModConfig.BindL<bool>(config, "ATacv", "外观-禁止自动覆盖", true, "【啥子装出行】是否把 CharacterCustomization.ignorePlayerCosmetics 设为 true，\n阻止原版在「玩家数据变化」时把外观改回玩家自己的搭配。默认 true。\n若出现外观异常（倒地 / 死亡 / 石化后颜色不对），可改成 false 试试。");
                CosmeticDumpCatalog = ModConfig.BindL<bool>(config, "ATacv", "外观-导出部位表", true, "【啥子装出行】首次套用外观时，把全部可选部位（帽子 / 衣服 / 眼睛 / 嘴 / 皮肤）\n的索引与名字打到日志（每局一次），方便你确认草帽 / 牛仔衣 / 猫猫嘴到底叫什么。默认 true。");
            }
        }

        /// <summary>
        /// Perk system settings: global draw limits and counts are bound as properties, while the
        /// per-perk enable switches live in _entryEnabled instead of having their own properties.
        /// </summary>
        public class PerkConfig
        {
            public ConfigEntry<bool> Enabled { get; private set; }
            public ConfigEntry<string> Mode { get; private set; }
            public ConfigEntry<int> MinPerLevel { get; private set; }
            public ConfigEntry<int> MaxPerLevel { get; private set; }
            public ConfigEntry<bool> AllowDuplicate { get; private set; }
            public ConfigEntry<bool> CreepyEnabled { get; private set; }
            public ConfigEntry<float> CreepyWeight { get; private set; }
            public ConfigEntry<bool> Notify { get; private set; }
            public ConfigEntry<int> OvereatingEffectIndex { get; private set; }
            public ConfigEntry<int> ExhaustionEffectIndex { get; private set; }
            public ConfigEntry<int> OverdependenceEffectIndex { get; private set; }
            public ConfigEntry<int> PositiveMin { get; private set; }
            public ConfigEntry<int> PositiveMax { get; private set; }
            public ConfigEntry<int> NegativeMin { get; private set; }
            public ConfigEntry<int> NegativeMax { get; private set; }
            public ConfigEntry<int> CreepyCount { get; private set; }
            public ConfigEntry<bool> Key0PlayDead { get; private set; }

            /// <summary>每个词条各自的「启用」开关，按词条 Id 索引。</summary>
            private readonly Dictionary<string, ConfigEntry<bool>> _entryEnabled = new Dictionary<string, ConfigEntry<bool>>();

            /// <summary>
            /// Reads the switch's Value at call time, so edits to the config apply on the next
            /// lookup. A null or empty Id, or an Id that was never bound (including any call before
            /// Initialize), returns fallback. For example, EntryEnabled("x", true) before
            /// Initialize returns true.
            /// </summary>
            public bool EntryEnabled(string id, bool fallback)
            {
                if (string.IsNullOrEmpty(id))
                    return fallback;
                ConfigEntry<bool> entry;
                if (!_entryEnabled.TryGetValue(id, out entry))
                    return fallback;
                return entry.Value;
            }

            /// <summary>
            /// Binds the fixed settings first and then one switch per catalogue perk.
            /// HostClassManager.PerkCatalog must already be filled when this runs, because a perk
            /// added later gets no switch, and EntryEnabled then answers fallback for it.
            /// </summary>
            public void Initialize(ConfigFile config)
            {
                Enabled = ModConfig.BindL<bool>(config, "词条", "启用", true, "是否启用词条系统：把职业效果拆成可独立组合的词条，每关为每名玩家抽 4~5 条。默认 true。");
                // The default Mode string depends on ConfigLocalization.UseEnglish at bind time.
                // An existing config file keeps whichever language's value it was first written
                // with, since BepInEx only applies a default when the entry is new.
                Mode = ModConfig.BindL<string>(config, "词条", "模式", ConfigLocalization.UseEnglish ? "Replace" : "替换", "词条与职业的关系：\n  替换（默认）= 不再分配职业，所有效果都来自抽取的词条；\n  叠加         = 保留职业分配，在其上每关额外抽词条。");
                MinPerLevel = ModConfig.BindL<int>(config, "词条", "每关最少", 4, "每关为每名玩家抽取的词条数量下限。默认 4。");
                MaxPerLevel = ModConfig.BindL<int>(config, "词条", "每关最多", 5, "每关为每名玩家抽取的词条数量上限。默认 5。\n实际数量在 [最少, 最多] 之间随机；候选池不足时会自动减少。");
                AllowDuplicate = ModConfig.BindL<bool>(config, "词条", "允许重复", false, "同一名玩家的多条词条里是否允许出现重复条目。默认 false（保证各不相同）。");
                Notify = ModConfig.BindL<bool>(config, "词条", "提示", true, "抽到词条时是否在主机屏幕上弹出提示。默认 true。");
                CreepyEnabled = ModConfig.BindL<bool>(config, "词条", "怪谈-启用", true, "是否启用「怪谈」专属词条（强迫后空翻+困倦、做任何表情即死等）。默认 true。");
                CreepyWeight = ModConfig.BindL<float>(config, "词条", "怪谈-权重", 1f, "怪谈词条的抽取权重倍率（相对普通词条）。默认 1 = 与普通词条同权重；\n调小可让怪谈更罕见，调大则更常出现。");
                // -1 is the sentinel for leaving the choice to the vanilla random pick, so forced
                // indices start at 0. The value is stored exactly as given; the list the game logs
                // is the only guide to which indices are meaningful.
                OvereatingEffectIndex = ModConfig.BindL<int>(config, "词条", "坏蘑菇-过量饮食效果索引", -1, "【过量饮食】触发时固定调用的坏蘑菇效果索引（-1 = 交给原版随机）。\n原版 Action_RandomMushroomEffect 自带 useDebugEffect / debugEffect 开关，本模组用它们强制指定效果。\n首次触发时日志会打印「坏蘑菇可选负面效果索引：…」，把想要的那个数字填到这里即可（例如「屁」）。");
                ExhaustionEffectIndex = ModConfig.BindL<int>(config, "词条", "坏蘑菇-力竭效果索引", -1, "【力竭】触发时固定调用的坏蘑菇效果索引（-1 = 交给原版随机）。\n把「动弹不得」对应的索引填到这里即可；索引含义见日志里打印的可选索引表。");
                OverdependenceEffectIndex = ModConfig.BindL<int>(config, "词条", "坏蘑菇-过度依赖效果索引", -1, "【过度依赖】触发时固定调用的坏蘑菇效果索引（-1 = 交给原版随机）。\n把「动弹不得」对应的索引填到这里即可；索引含义见日志里打印的可选索引表。");
                PositiveMin = ModConfig.BindL<int>(config, "词条", "正面-最少", 2, "每关抽到的**正面**词条数量下限。默认 2。");
                PositiveMax = ModConfig.BindL<int>(config, "词条", "正面-最多", 3, "每关抽到的**正面**词条数量上限。默认 3（数量在 [最少, 最多] 之间随机）。");
                NegativeMin = ModConfig.BindL<int>(config, "词条", "负面-最少", 2, "每关抽到的**负面**词条数量下限。默认 2。");
                NegativeMax = ModConfig.BindL<int>(config, "词条", "负面-最多", 3, "每关抽到的**负面**词条数量上限。默认 3。");
                // CreepyCount is a separate count from the positive and negative ranges above, and
                // 0 removes the creepy draw entirely.
                CreepyCount = ModConfig.BindL<int>(config, "词条", "怪谈-数量", 1, "每关抽到的**怪谈**词条数量。默认 1（0 = 不抽怪谈）。\n怪谈池与「正面 / 负面」池相互独立：怪谈条目全部是惩罚性质，另计一条。");
                Key0PlayDead = ModConfig.BindL<bool>(config, "词条", "快捷键-按0装死", true, "是否允许按数字键 0 让本机玩家立刻做一次「装死」表情。默认 true。\n这是玩家主动表情，因此会正常触发【真假死】【别做表情】等相关词条。");
                // Null perks are skipped. When two perks share an Id, only the first one gets a
                // bound switch, and EntryEnabled returns that first switch's value for both.
                foreach (HostClassManager.Perk perk in HostClassManager.PerkCatalog)
                {
                    // The key is built from perk.NameZh plus "-启用", while the dictionary is keyed
                    // by perk.Id. Renaming a perk's NameZh therefore creates a fresh setting at
                    // DefaultEnabled, even though its Id stays the same. The ContainsKey check
                    // also means a second Initialize call keeps the switches bound by the first
                    // call.
                    if (perk != null && !_entryEnabled.ContainsKey(perk.Id))
                        _entryEnabled[perk.Id] = ModConfig.BindL<bool>(config, "词条", perk.NameZh + "-启用", perk.DefaultEnabled, perk.DescZh + "\n仅在「词条-启用」为 true 时生效。");
                }
            }
        }
    }
}
