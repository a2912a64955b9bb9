/*
 * Defines the abstract perk model that HostClassManager drives, followed by the concrete perks.
 * Each perk supplies an identity and bilingual text, and can hook into four points: OnDraw runs
 * once when the perk is assigned, Tick runs on a documented roughly one-second loop with the
 * elapsed seconds, OnRemove runs on removal, and OnPlayerDeath runs when a player dies. Timed
 * behaviour rests on one float dictionary per perk instance, keyed by the caller's key string.
 * Due, Once/MarkOnce, State/SetState and the kill counter keep their entries apart with suffixes.
 * Most concrete perks wait on Due, then check their surroundings and apply status changes,
 * stamina, items or toasts through HostApi and the shared Instance.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using ExitGames.Client.Photon;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zorro.Core;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        #region 内部词条类型

        /// <summary>
        /// 词条基类。每个词条是一个独立的类，放在本文件末尾的「各词条实现」区。
        /// </summary>
        internal abstract class Perk
        {
            /// <summary>
            /// Every concrete perk below returns a fixed string literal here, and that string is
            /// its identity in the pool.
            /// </summary>
            public abstract string Id { get; }
            public abstract string NameZh { get; }
            public abstract string DescZh { get; }
            /// <summary>
            /// The English getters fall back to the Chinese text, so a perk that overrides only
            /// DescEn reports its Chinese name under NameEn.
            /// </summary>
            public virtual string NameEn { get { return NameZh; } }
            public virtual string DescEn { get { return DescZh; } }
            /// <summary>
            /// The defaults are Normal category, weight 1, enabled in the pool and no exclusion
            /// group. PerkBackflipSleep and PerkEmoteDeath override Category to Creepy.
            /// </summary>
            public virtual PerkCategory Category { get { return PerkCategory.Normal; } }
            /// <summary>普通词条的相对权重。</summary>
            public virtual float Weight { get { return 1f; } }
            /// <summary>是否在词条池里默认启用（false 则仅手动开启）。</summary>
            public virtual bool DefaultEnabled { get { return true; } }
            /// <summary>
            /// 互斥组：同一角色身上只会抽到同组里的一个词条。为 null 时不参与互斥。
            /// </summary>
            public virtual string ExcludeGroup { get { return null; } }

            /// <summary>抽取到该词条时立刻调用一次（仅此角色、仅此词条实例）。</summary>
            public virtual void OnDraw(Character character, string key) { }

            /// <summary>约 1 秒一次的主循环调用。dt 为距上次调用的秒数。</summary>
            public virtual void Tick(Character character, string key, float dt)
            {
            }

            /// <summary>词条被移除时调用。</summary>
            public virtual void OnRemove(Character character, string key)
            {
                // The default removal clears only the plain timer and the |once mark for this key.
                // Values written through SetState, including the kill count, stay in the
                // dictionary.
                Forget(key);
            }

            /// <summary>全局死亡事件，dead 为刚死亡的角色（owner 为本词条持有者）。</summary>
            public virtual void OnPlayerDeath(Character owner, Character dead)
            {
            }

            /// <summary>计时器：每满 interval 秒返回一次 true（并自动归零）。</summary>
            protected bool Due(string key, float dt, float interval)
            {
                // A zero or negative interval never fires and leaves any stored timer untouched.
                if (interval <= 0f) return false;
                // When the key is missing, TryGetValue leaves t at 0, so a new key starts counting
                // from zero on its first call.
                float t;
                _timers.TryGetValue(key, out t);
                t += dt;
                // On firing, the timer is set to 0 rather than reduced by the interval, so any
                // overshoot is dropped. With interval 3 and dt 1.2, the timer reads 1.2, then 2.4,
                // then fires at 3.6 and restarts at 0, so the next firing again takes three ticks.
                if (t >= interval)
                {
                    _timers[key] = 0f;
                    return true;
                }
                // Below the interval, the accumulated value is written back, which creates the
                // entry on the first call.
                _timers[key] = t;
                return false;
            }

            /// <summary>一次性标记查询：已由 MarkOnce 标记过时返回 true。</summary>
            protected bool Once(string key, out float elapsed)
            {
                // Once reads the unsuffixed slot, the same slot Due uses, so a key given to Once
                // must not also go to Due. PerkRopeHangInjury keeps the two apart by appending
                // |once.
                _timers.TryGetValue(key, out elapsed);
                // MarkOnce stores 1, so elapsed reads 1 after marking and 0 before.
                return elapsed > 0f;
            }

            protected void MarkOnce(string key)
            {
                // Any positive value satisfies Once, and the mark lasts until Forget removes that
                // entry.
                _timers[key] = 1f;
            }

            /// <summary>死亡计数（写在 |kill 子键里，与其它状态隔离）。返回本次的计数值。</summary>
            protected int BumpKillCount(string key)
            {
                // The count goes through State, so it is stored under key + "|kill|s". It starts
                // from the fallback 0, so the first call returns 1.
                var c = (int)State(key + "|kill", 0f) + 1;
                SetState(key + "|kill", c);
                // The new count is returned, and EscalatingPunish uses it to choose between injury
                // and death.
                return c;
            }

            /// <summary>
            /// 「规则升级」的统一处理：
            /// 累计触犯次数 ≤ 2 时扣除 10% / 20% 损伤并提醒，第 3 次起直接处决。
            /// 返回 true 表示已处决。
            /// </summary>
            protected bool EscalatingPunish(Character character, string key, string reason)
            {
                // The count is kept per key, and nothing in this class removes the |kill|s entry.
                // Offences therefore keep adding up for as long as this perk instance holds the
                // key.
                var c = BumpKillCount(key);
                if (c <= 2)
                {
                    // The first offence adds 0.10 injury and the second adds 0.20. With the 0.#
                    // format and the ×100 factor, the toast shows them as 10 and 20.
                    var add = c == 1 ? 0.10f : 0.20f;
                    HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, add);
                    Instance.ShowToast(string.Format("【{0}】{1} 第 {2} 次触犯：损伤 +{3:0.#}", reason, Nick(character), c, add * 100f));
                    // The log line repeats the toast details and notes that the third offence
                    // kills.
                    Plugin.Log.LogInfo("[RollOfTheScout] " + reason + "：" + Nick(character) + " 第 " + c + " 次触犯，"
                        + string.Format("损伤 +{0:0.#}（第 3 次起秒杀）。", add * 100f));
                    return false;
                }
                // From the third offence on, no injury is added; the character is killed through
                // Instance.KillCharacter, tagged with the reason.
                Instance.KillCharacter(character, "词条·" + reason);
                return true;
            }

            /// <summary>本词条自己的持久状态（不会被 Due / Once 误伤）。</summary>
            protected float State(string key, float fallback = 0f)
            {
                // State lives under key + "|s", apart from the Due timer and the |once mark, so
                // one key can hold a running cycle and a persistent value at the same time. The
                // fallback is returned only when no value has been set.
                float v;
                return _timers.TryGetValue(key + "|s", out v) ? v : fallback;
            }

            protected void SetState(string key, float value)
            {
                // Any earlier value is overwritten. The |s suffix keeps it out of Due's slot and
                // out of what Forget removes.
                _timers[key + "|s"] = value;
            }

            protected void Forget(string key)
            {
                // Dictionary.Remove ignores absent keys, so calling Forget on an unused key does
                // nothing harmful.
                _timers.Remove(key);
                _timers.Remove(key + "|once");
            }

            /// <summary>
            /// One dictionary per perk instance holds every timer, once mark, state value and kill
            /// count, told apart only by the key string and its suffix. Different keys on the same
            /// instance never share entries.
            /// </summary>
            private readonly Dictionary<string, float> _timers = new Dictionary<string, float>();
        }

        #endregion
    }
}

namespace RollOfTheScout
{
    public sealed partial class HostClassManager
    {
        #region 各词条实现

        // 约定：
        //   - Tick 约 1 秒调用一次，周期词条用 Due(key, dt, 秒数)；一次性词条用 Once(key, out 已过秒数)。

        #region 物资

        /// <summary>周期物资：随机补给。</summary>
        private sealed class PerkSupplyDrop : Perk
        {
            /// <summary>
            /// Random.Range with int bounds excludes the upper bound, so each of the ten entries
            /// has an equal one-in-ten chance.
            /// </summary>
            private static readonly string[] Items = {
                "Bandages", "FirstAidKit", "Energy Drink", "FortifiedMilk",
                "RopeSpool", "ClimbingSpike", "Lantern", "Torch", "TrailMix", "Marshmallow"
            };

            public override string Id { get { return "supplyDrop"; } }
            public override string NameZh { get { return "周期物资"; } }
            public override string DescZh { get { return "每 90 秒获得 1 件随机补给（优先放入空物品栏，满了在脚下生成）。"; } }
            public override string DescEn { get { return "One random supply every 90 s (empty slot first, otherwise spawned at your feet)."; } }

            public override void Tick(Character character, string key, float dt)
            {
                // Due runs first, so the 90 s cycle keeps counting, and exactly one item is picked
                // on each firing tick.
                if (!Due(key, dt, 90f)) return;
                var item = Items[UnityEngine.Random.Range(0, Items.Length)];
                ItemSlot _;
                // When GiveItemToInventorySlots reports failure, the same item is spawned at the
                // character's feet instead.
                if (!HostApi.GiveItemToInventorySlots(character, item, out _))
                    HostApi.SpawnItemAtFeet(character, item);
            }
        }

        /// <summary>无限体力：周期性获得一次无限体力。</summary>
        private sealed class PerkInfiniteStamina : Perk
        {
            public override string Id { get { return "infiniteStamina"; } }
            public override string NameZh { get { return "无限体力"; } }
            public override string DescZh { get { return "每 120 秒获得一次无限体力。"; } }
            public override string DescEn { get { return "Infinite stamina once every 120 s."; } }

            public override void Tick(Character character, string key, float dt)
            {
                // This fires after 120 s of accumulated dt. The grant itself, including how long
                // it lasts, is decided by Instance.GrantInfiniteStamina.
                if (!Due(key, dt, 120f)) return;
                Instance.GrantInfiniteStamina(character, "词条·无限体力");
            }
        }

        #endregion

        #region 体能 / 加速

        /// <summary>冲刺体质：每 40 秒一次加速。</summary>
        private sealed class PerkSprintBody : Perk
        {
            public override string Id { get { return "sprintBody"; } }
            public override string NameZh { get { return "冲刺体质"; } }
            public override string DescZh { get { return "每 40 秒获得一次加速（约 10 秒）。"; } }
            public override string DescEn { get { return "A sprint (about 10 s) every 40 s."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 40f)) return;
                // The false and -1f arguments are passed to GrantSprint as they are. The roughly
                // 10 s length in the description is not set in this method.
                Instance.GrantSprint(character, "词条·冲刺体质", false, -1f);
            }
        }

        /// <summary>夜间加速：夜晚周期加速。</summary>
        private sealed class PerkNightSprint : Perk
        {
            public override string Id { get { return "nightSprint"; } }
            public override string NameZh { get { return "夜间加速"; } }
            public override string DescZh { get { return "夜晚每 60 秒获得一次加速（约 10 秒）。"; } }
            public override string DescEn { get { return "At night, a sprint (about 10 s) every 60 s."; } }

            public override void Tick(Character character, string key, float dt)
            {
                // The day check comes before Due, so daytime ticks do not advance the timer. Night
                // time therefore adds up across nights, and the first firing of a night can come
                // less than 60 s after dusk if time carried over.
                if (PerkIsDay()) return;
                if (!Due(key, dt, 60f)) return;
                Instance.GrantSprint(character, "词条·夜间加速", false, -1f);
            }
        }

        /// <summary>沉默回体：检测瞬间没在语音的话，+15 额外体力。</summary>
        private sealed class PerkSilenceStamina : Perk
        {
            public override string Id { get { return "silenceStamina"; } }
            public override string NameZh { get { return "沉默回体"; } }
            public override string DescZh { get { return "每 15 秒检测一次，检测瞬间没在讲话则 +15 额外体力。"; } }
            public override string DescEn { get { return "Every 15 s: if you are not speaking at that moment, +15 extra stamina."; } }

            public override void Tick(Character character, string key, float dt)
            {
                // Speech is checked only on the firing tick. Speaking at that moment loses that
                // cycle, and because the timer has already reset, the next check comes 15 s later.
                if (!Due(key, dt, 15f)) return;
                if (IsActuallySpeaking(character)) return;
                HostApi.BoostExtraStamina(character, 0.15f);   // +15 额外体力
            }
        }

        #endregion

        #region 损伤 / 减负

        /// <summary>挂绳易伤：一次挂绳超过 3 秒 +100 损伤。</summary>
        private sealed class PerkRopeHangInjury : Perk
        {
            public override string Id { get { return "ropeHangInjury"; } }
            public override string NameZh { get { return "挂绳易伤"; } }
            public override string DescZh { get { return "连续挂在绳索上超过 3 秒时，一次性 +100 损伤（离开绳索计时清零，同一次挂绳只罚一次）。"; } }
            public override string DescEn { get { return "Staying on a rope for more than 3 s costs +100 injury once per hang."; } }

            public override void Tick(Character character, string key, float dt)
            {
                // Leaving the rope, or a character with no data, clears the timer and the once
                // mark, so the next hang counts from zero. Within one hang the penalty is given
                // once, when the first full 3 s have passed.
                if (character.data == null || !character.data.isRopeClimbing)
                {
                    Forget(key);                                    // 下绳 / 松开 → 重置
                    return;
                }
                // After the penalty has landed in this hang, later ticks return here without
                // calling Due. No second penalty can come until leaving the rope runs Forget and
                // clears the mark.
                if (Once(key + "|once", out _)) return;
                // MarkOnce is set before the injury is applied, so every later tick of this hang
                // stops at the Once check. With dt near one second, this fires on the third tick
                // spent on the rope.
                if (Due(key, dt, 3f))
                {
                    MarkOnce(key + "|once");
                    HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, 1f);   // +100 损伤
                    Instance.ShowToast("【挂绳易伤】" + Nick(character) + " 在绳索上挂太久了");
                }
            }
        }

        /// <summary>净化体质：周期清除困倦与损伤。</summary>
        private sealed class PerkPurify : Perk
        {
            public override string Id { get { return "purify"; } }
            public override string NameZh { get { return "净化体质"; } }
            public override string DescZh { get { return "每 30 秒清除 2.5 困倦与 2.5 损伤。"; } }
            public override string DescEn { get { return "Every 30 s: −2.5 drowsiness and −2.5 injury."; } }

            public override void Tick(Character character, string key, float dt)
            {
                // Both reductions of 0.025 (the 2.5 in the description) happen on the same firing.
                if (!Due(key, dt, 30f)) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, -0.025f);
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, -0.025f);
            }
        }

        /// <summary>拾荒癖：周期减少少量损伤。</summary>
        private sealed class PerkScavenger : Perk
        {
            public override string Id { get { return "scavenger"; } }
            public override string NameZh { get { return "拾荒癖"; } }
            public override string DescZh { get { return "每 25 秒减少 1.25 损伤。"; } }
            public override string DescEn { get { return "−1.25 injury every 25 s."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 25f)) return;
                // The 0.0125 step is the 1.25 injury in the description.
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, -0.0125f);
            }
        }

        /// <summary>自然韧性：周期清除自身的中毒与孢子。</summary>
        private sealed class PerkNaturalTenacity : Perk
        {
            public override string Id { get { return "naturalTenacity"; } }
            public override string NameZh { get { return "自然韧性"; } }
            public override string DescZh { get { return "每 5 秒 −2.5 中毒与 −2.5 孢子。"; } }
            public override string DescEn { get { return "Every 5 s: −2.5 poison and −2.5 spores."; } }

            public override void Tick(Character character, string key, float dt)
            {
                // On this five-second cadence, poison and spores each fall by 0.025 per firing,
                // which is 0.3 per minute of accumulated ticks.
                if (!Due(key, dt, 5f)) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Poison, -0.025f);
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Spores, -0.025f);
            }
        }

        #endregion

        #region 周期负面（负面正面化）

        /// <summary>困倦缠身：周期 +困倦（负面）。</summary>
        private sealed class PerkDrowsyCurse : Perk
        {
            public override string Id { get { return "drowsyCurse"; } }
            public override string NameZh { get { return "困倦缠身"; } }
            public override string DescZh { get { return "每 30 秒 +10 困倦（负面）。"; } }
            public override string DescEn { get { return "+10 drowsiness every 30 s (drawback)."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 30f)) return;
                // Adding 0.1 every 30 s comes to 0.2 drowsiness per minute.
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, 0.1f);
            }
        }

        /// <summary>高代谢：周期 +饥饿（负面）。</summary>
        private sealed class PerkHighMetabolism : Perk
        {
            public override string Id { get { return "highMetabolism"; } }
            public override string NameZh { get { return "高代谢"; } }
            public override string DescZh { get { return "每 20 秒 +2.5 饥饿（负面）。"; } }
            public override string DescEn { get { return "+2.5 hunger every 20 s (drawback)."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 20f)) return;   // 20 秒
                // Each 20 s firing adds StatusIncrement of hunger. The same constant is used by
                // PerkSoloBleed and PerkCompanyDrowsy.
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Hunger, StatusIncrement);
            }
        }

        /// <summary>饿鬼：周期 +饥饿（负面）。</summary>
        private sealed class PerkHungryGhost : Perk
        {
            public override string Id { get { return "hungryGhost"; } }
            public override string NameZh { get { return "饿鬼"; } }
            public override string DescZh { get { return "每 30 秒 +5 饥饿（负面）。"; } }
            public override string DescEn { get { return "+5 hunger every 30 s (drawback)."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 30f)) return;
                // This adds a fixed 0.05 hunger every 30 s, unlike PerkHighMetabolism, which adds
                // StatusIncrement every 20 s.
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Hunger, 0.05f);
            }
        }

        /// <summary>翻跟头的人：周期强制后空翻并 +困倦（怪谈）。</summary>
        private sealed class PerkBackflipSleep : Perk
        {
            public override string Id { get { return "backflipSleep"; } }
            public override string NameZh { get { return "翻跟头的人"; } }
            public override string DescZh { get { return "每 60 秒被强制后空翻一次（必定摔倒），并 +60 困倦。"; } }
            public override string DescEn { get { return "Every 60 s you are forced into a backflip (you always fall) and gain +60 drowsiness."; } }
            public override PerkCategory Category { get { return PerkCategory.Creepy; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 60f)) return;
                // On each firing, the backflip is requested first and then 0.6 drowsiness is
                // added.
                Instance.ForceBackflip(character, "词条·翻跟头的人");
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, 0.6f);
            }
        }

        #endregion

        #region 光环（半径内 / 相邻玩家）

        /// <summary>独行清负：周围没有其他玩家时，持续清除损伤与困倦。</summary>
        private sealed class PerkSoloCleanse : Perk
        {
            public override string Id { get { return "soloCleanse"; } }
            public override string NameZh { get { return "独行清负"; } }
            public override string DescZh { get { return "30 米内没有其他玩家时，每 10 秒 −2.5 损伤与 −2.5 困倦。"; } }
            public override string DescEn { get { return "While no other player is within 30 m, −2.5 injury and −2.5 drowsiness every 10 s."; } }

            public override void Tick(Character character, string key, float dt)
            {
                // Due runs before the proximity count, so the 10 s cycle runs whether or not
                // anyone is near. Only the surroundings at the firing tick matter; if company is
                // present then, that firing is skipped.
                if (!Due(key, dt, 10f)) return;
                // Any nonzero count of others within 30 m blocks the cleanse for this firing.
                if (PerkNearbyOthers(character, 30f) > 0) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, -0.025f);
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, -0.025f);
            }
        }

        /// <summary>独行流血：周围没有其他玩家时持续 +损伤（负面）。</summary>
        private sealed class PerkSoloBleed : Perk
        {
            public override string Id { get { return "soloBleed"; } }
            public override string NameZh { get { return "独行流血"; } }
            public override string DescZh { get { return "50 米内没有其他玩家时，每 5 秒 +2.5 损伤。"; } }
            public override string DescEn { get { return "While no other player is within 50 m, +2.5 injury every 5 s."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 5f)) return;
                // This follows the same order as PerkSoloCleanse: the 5 s timer advances on every
                // tick, and only the firing tick checks for players within 50 m.
                if (PerkNearbyOthers(character, 50f) > 0) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, StatusIncrement);
            }
        }

        /// <summary>结伴困倦：有玩家在附近时持续 +困倦（负面）。</summary>
        private sealed class PerkCompanyDrowsy : Perk
        {
            public override string Id { get { return "companyDrowsy"; } }
            public override string NameZh { get { return "结伴困倦"; } }
            public override string DescZh { get { return "15 米内有其他玩家时，每 3 秒 +2.5 困倦。"; } }
            public override string DescEn { get { return "While another player is within 15 m, +2.5 drowsiness every 3 s."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 3f)) return;
                // This is the inverse of the solo perks. A count of zero skips the firing, and one
                // or more others adds StatusIncrement drowsiness, no matter how many there are.
                if (PerkNearbyOthers(character, 15f) == 0) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, StatusIncrement);
            }
        }

        /// <summary>护理：周期治疗半径内所有玩家（含自己）的损伤。</summary>
        private sealed class PerkNursing : Perk
        {
            public override string Id { get { return "nursing"; } }
            public override string NameZh { get { return "护理"; } }
            public override string DescZh { get { return "每 8 秒为半径 5 米内的所有玩家 −2.5 损伤（含自己）。"; } }
            public override string DescEn { get { return "Every 8 s, all players within 5 m (including you) get −2.5 injury."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 8f)) return;               // 8 秒
                // The query is centred on character.Center, and nothing here excludes the owner,
                // so the owner is treated like any other character returned. Null and dead entries
                // are skipped.
                foreach (var other in HostApi.GetCharactersInRadius(character.Center, 5f))
                {
                    if (other != null && !IsDead(other))
                        HostApi.ApplyStatus(other, CharacterAfflictions.STATUSTYPE.Injury, -0.025f);
                }
            }
        }

        /// <summary>解毒：周期清除半径内所有玩家的中毒与孢子（负面正面化）。</summary>
        private sealed class PerkDetox : Perk
        {
            public override string Id { get { return "detox"; } }
            public override string NameZh { get { return "解毒"; } }
            public override string DescZh { get { return "每 3 秒为半径 5 米内的所有玩家 −2.5 中毒与 −2.5 孢子。"; } }
            public override string DescEn { get { return "Every 3 s, all players within 5 m get −2.5 poison and −2.5 spores."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 3f)) return;               // 3 秒
                // Filtering matches PerkNursing. Each living character within 5 m loses 0.025
                // poison and 0.025 spores every 3 s.
                foreach (var other in HostApi.GetCharactersInRadius(character.Center, 5f))
                {
                    if (other != null && !IsDead(other))
                    {
                        HostApi.ApplyStatus(other, CharacterAfflictions.STATUSTYPE.Poison, -0.025f);
                        HostApi.ApplyStatus(other, CharacterAfflictions.STATUSTYPE.Spores, -0.025f);
                    }
                }
            }
        }

        /// <summary>号召：每 180 秒为半径 30 米内的所有玩家 +25 额外体力、−5 损伤、−10 饥饿（含自己）。</summary>
        private sealed class PerkRally : Perk
        {
            public override string Id { get { return "rally"; } }
            public override string NameZh { get { return "号召"; } }
            public override string DescZh { get { return "每 3 分钟为半径 30 米内的所有玩家 +25 额外体力、−5 损伤、−10 饥饿（含自己）。"; } }
            public override string DescEn { get { return "Every 3 min, all players within 30 m (including you) get +25 extra stamina, −5 injury, −10 hunger."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 180f)) return;             // 3 分钟
                // Each living character within 30 m gets all three effects on the same firing.
                foreach (var other in HostApi.GetCharactersInRadius(character.Center, 30f))
                {
                    if (other != null && !IsDead(other))
                    {
                        HostApi.BoostExtraStamina(other, 0.25f);  // +25 额外体力
                        HostApi.ApplyStatus(other, CharacterAfflictions.STATUSTYPE.Injury, -0.05f);
                        HostApi.ApplyStatus(other, CharacterAfflictions.STATUSTYPE.Hunger, -0.1f);
                    }
                }
                // The toast appears once per firing, after the loop, even when the query returned
                // no one.
                Instance.ShowToast("【号召】" + Nick(character) + " 鼓舞了周围的同伴");
            }
        }

        /// <summary>饮食供给：每 20 秒为半径 10 米内的所有玩家 +5 额外体力（含自己）。</summary>
        private sealed class PerkFoodSupply : Perk
        {
            public override string Id { get { return "foodSupply"; } }
            public override string NameZh { get { return "饮食供给"; } }
            public override string DescZh { get { return "每 20 秒为半径 10 米内的所有玩家 +5 额外体力。"; } }
            public override string DescEn { get { return "Every 20 s, all players within 10 m get +5 extra stamina."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 20f)) return;   // 20 秒
                // Each living character within 10 m gets 0.05 extra stamina per 20 s firing, with
                // no toast.
                foreach (var other in HostApi.GetCharactersInRadius(character.Center, 10f))
                {
                    if (other != null && !IsDead(other))
                        HostApi.BoostExtraStamina(other, 0.05f);         // +5 额外体力
                }
            }
        }

        /// <summary>好多区：每 20 秒结算，半径内每多一名其他玩家 +2.5 额外体力（最多 4 层）。</summary>
        private sealed class PerkManyQu : Perk
        {
            public override string Id { get { return "manyQu"; } }
            public override string NameZh { get { return "好多区"; } }
            public override string DescZh { get { return "每 20 秒结算一次：半径 15 米内每有一名其他玩家，自身 +2.5 额外体力（最多 4 层）。"; } }
            public override string DescEn { get { return "Every 20 s: +2.5 extra stamina per other player within 15 m (up to 4 stacks)."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 20f)) return;   // 20 秒
                // For example, 6 others within 15 m give min(4, 6) = 4 stacks and a boost of 0.1;
                // 2 others give 0.05; with none, the method returns without a call.
                var nearby = PerkNearbyOthers(character, 15f);
                var stacks = Mathf.Min(4, nearby);
                if (stacks <= 0) return;
                HostApi.BoostExtraStamina(character, 0.025f * stacks);  // 每层 +2.5 额外体力
            }
        }

        /// <summary>温暖臂膀：每 6 秒治疗半径 6 米内所有玩家（含自己）的损伤。</summary>
        private sealed partial class PerkWarmShoulder : Perk
        {
            public override string Id { get { return "warmShoulder"; } }
            public override string NameZh { get { return "温暖臂膀"; } }
            public override string DescZh { get { return "每 6 秒为半径 6 米内的所有玩家 −2.5 损伤（含自己）。"; } }
            public override string DescEn { get { return "Every 6 s, all players within 6 m (including you) get −2.5 injury."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 6f)) return;               // 6 秒
                // This uses the same pattern as PerkNursing, with a 6 m radius and a 6 s period.
                foreach (var other in HostApi.GetCharactersInRadius(character.Center, 6f))
                {
                    if (other != null && !IsDead(other))
                        HostApi.ApplyStatus(other, CharacterAfflictions.STATUSTYPE.Injury, -0.025f);
                }
            }
        }

        /// <summary>周期昆虫：每 180 秒获得一个随机昆虫，蜱虫与蝎子附带中毒。</summary>
        private sealed class PerkBugCycle : Perk
        {
            public override string Id { get { return "bugCycle"; } }
            public override string NameZh { get { return "周期昆虫"; } }
            public override string DescZh { get { return "每 180 秒获得一个随机昆虫（蜱虫 / 蝎子 / 早起虫儿），蜱虫 +10 中毒、蝎子 +25 中毒。"; } }
            public override string DescEn { get { return "Every 180 s: a random insect (tick / scorpion / early worm); tick +10 poison, scorpion +25 poison."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 180f)) return;             // 180 秒
                // r runs from 0 to 99. Values 0–69 pick the tick entry (70%), 70–89 the scorpion
                // (20%) and 90–99 the worm (10%), each read from ModConfig.Programmer.
                int r = UnityEngine.Random.Range(0, 100);
                string itemId; float poison;
                if (r < 70) { itemId = ModConfig.Programmer.BugTickItem.Value; poison = ModConfig.Programmer.BugTickPoison.Value; }
                else if (r < 90) { itemId = ModConfig.Programmer.BugScorpionItem.Value; poison = ModConfig.Programmer.BugScorpionPoison.Value; }
                else { itemId = ModConfig.Programmer.BugWormItem.Value; poison = 0f; }   // 早起虫儿：无副作用
                // A null or empty configured id drops this firing entirely. The timer has already
                // reset, so the next roll comes 180 s later.
                if (string.IsNullOrEmpty(itemId)) return;                                // 配置可彻底抹掉某一条
                ItemSlot _;
                // Unlike the other item perks, a full inventory here means no item, and because
                // this return comes first, no poison either.
                if (!HostApi.GiveItemToInventorySlots(character, itemId, out _))
                    return;                                  // 背包满时不落地
                // Poison is applied only after the item was placed, and a configured value of 0
                // skips the status call.
                if (poison != 0f)
                {
                    HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Poison, poison);
                }
            }
        }

        /// <summary>周期产蛋：每 60 秒获得一个蛋。</summary>
        private sealed class PerkEggCycle : Perk
        {
            public override string Id { get { return "eggCycle"; } }
            public override string NameZh { get { return "周期产蛋"; } }
            public override string DescZh { get { return "每 60 秒获得一个蛋（优先放入空物品栏）。"; } }
            public override string DescEn { get { return "One egg every 60 s (empty inventory slot first)."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 60f)) return;
                ItemSlot _;
                // When the inventory give fails, the egg is spawned at the character's feet
                // instead.
                if (!HostApi.GiveItemToInventorySlots(character, "NestEgg", out _))
                    HostApi.SpawnItemAtFeet(character, "NestEgg");
            }
        }

        /// <summary>周期粉蕉：每 60 秒获得一根粉蕉。</summary>
        private sealed class PerkBananaCycle : Perk
        {
            public override string Id { get { return "bananaCycle"; } }
            public override string NameZh { get { return "周期粉蕉"; } }
            public override string DescZh { get { return "每 60 秒获得一根粉蕉（优先放入空物品栏）。"; } }
            public override string DescEn { get { return "One pink banana every 60 s (empty inventory slot first)."; } }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 60f)) return;
                ItemSlot _;
                // This uses the same give-then-spawn fallback as PerkEggCycle, with the item id
                // "Berrynana Pink".
                if (!HostApi.GiveItemToInventorySlots(character, "Berrynana Pink", out _))
                    HostApi.SpawnItemAtFeet(character, "Berrynana Pink");
            }
        }

        #endregion

        #region 饮食 / 额外体力

        /// <summary>完美主义：每 60 秒 +100 额外体力。</summary>
        private sealed class PerkPerfectionism : Perk
        {
            public override string Id { get { return "perfectionism"; } }
            public override string NameZh { get { return "完美主义"; } }
            public override string DescZh { get { return "每 60 秒自己 +100 额外体力。"; } }
            public override string DescEn { get { return "+100 extra stamina every 60 s."; } }

            public override void Tick(Character character, string key, float dt)
            {
                // This is the largest timed stamina grant here: 1.0 every 60 s, compared with 0.05
                // every 20 s from PerkFoodSupply.
                if (!Due(key, dt, 60f)) return;  // 60 秒
                HostApi.BoostExtraStamina(character, 1f);        // +100 额外体力
            }
        }

        /// <summary>进食损伤：每次食用物品后 +5 损伤。</summary>
        private sealed class PerkEatInjury : Perk
        {
            /// <summary>
            /// No hooks are overridden, so within this class the perk contributes only its id and
            /// text; none of its members reacts to eating.
            /// </summary>
            public override string Id { get { return "eatInjury"; } }
            public override string NameZh { get { return "进食损伤"; } }
            public override string DescZh { get { return "每次食用物品后 +5 损伤。"; } }
            public override string DescEn { get { return "+5 injury after eating any item."; } }
        }

        /// <summary>非莓困倦：食用非莓类食物时 +15 困倦（负面）。</summary>
        private sealed class PerkNonBerryDrowsy : Perk
        {
            /// <summary>
            /// Like PerkEatInjury, this perk overrides no hooks and carries only identity and text.
            /// </summary>
            public override string Id { get { return "nonBerryDrowsy"; } }
            public override string NameZh { get { return "非莓困倦"; } }
            public override string DescZh { get { return "食用非莓类食物时 +15 困倦。"; } }
            public override string DescEn { get { return "+15 drowsiness when eating food that is not a berry."; } }
        }

        #endregion

        #region 初始 & 一次性

        /// <summary>初始诅咒：开局 20 诅咒。</summary>
        private sealed class PerkInitialCurse : Perk
        {
            public override string Id { get { return "initialCurse"; } }
            public override string NameZh { get { return "初始诅咒"; } }
            public override string DescZh { get { return "开局自带 20 诅咒。"; } }
            public override string DescEn { get { return "Start the run with 20 curse."; } }

            public override void OnDraw(Character character, string key)
            {
                // OnDraw runs once per draw, so the 0.2 curse is added at the moment of drawing,
                // not on a timer.
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Curse, 0.2f);   // +20 诅咒
            }
        }

        /// <summary>积损：开局 70 石化。</summary>
        private sealed class PerkInitialPetrify : Perk
        {
            public override string Id { get { return "initialPetrify"; } }
            public override string NameZh { get { return "积损"; } }
            public override string DescZh { get { return "开局自带 70 石化。"; } }
            public override string DescEn { get { return "Start the run with 70 petrify."; } }

            /// <summary>
            /// Unlike the additive ApplyStatus calls elsewhere in this file, this passes the
            /// integer 70 to SetPetrify rather than a fraction.
            /// </summary>
            public override void OnDraw(Character character, string key)
            {
                HostApi.SetPetrify(character, 70);   // 直接把石化设为 70（绝对值）
            }
        }

        /// <summary>别做表情：一抽到就警告；做出表情时按「规则升级」处罚。</summary>
        private sealed class PerkEmoteDeath : Perk
        {
            public override string Id { get { return "emoteDeath"; } }
            public override string NameZh { get { return "别做表情"; } }
            public override string DescZh { get { return "做出任何表情的瞬间立刻死亡。"; } }
            public override string DescEn { get { return "Performing any emote kills you instantly."; } }
            public override PerkCategory Category { get { return PerkCategory.Creepy; } }

            public override void OnDraw(Character character, string key)
            {
                // Drawing only shows a warning toast. No penalty applies until Trigger is called.
                Instance.ShowToast("【怪谈】" + Nick(character) + " 抽到了「别做表情」——别乱动");
            }

            /// <summary>
            /// Trigger is not one of the base hooks. It routes each emote offence through
            /// EscalatingPunish, so the first two emotes add 0.10 and 0.20 injury, the third kills,
            /// and it returns true only on the kill.
            /// </summary>
            public bool Trigger(Character character, string key)
            {
                return EscalatingPunish(character, key, "别做表情");
            }
        }

        /// <summary>开路：抽到时装备一只装着 4 件随机物资的背包。</summary>
        private sealed class PerkBackpackStart : Perk
        {
            public override string Id { get { return "backpackStart"; } }
            public override string NameZh { get { return "开路"; } }
            public override string DescZh { get { return "每次进入新关卡自动装备一只装着 4 件随机物资的背包。"; } }
            public override string DescEn { get { return "Every new level you are given a backpack filled with 4 random supplies."; } }

            /// <summary>
            /// There are eight candidate items, and each of the four picks below chooses among them
            /// independently.
            /// </summary>
            private static readonly string[] Items = {
                "RopeSpool", "ClimbingSpike", "Bandages", "FirstAidKit",
                "Energy Drink", "Torch", "Lantern", "TrailMix"
            };

            public override void OnDraw(Character character, string key)
            {
                var list = new List<string>(4);
                // The four draws are made with replacement, so the same item can appear more than
                // once. All four go into a single EquipBackpack call.
                for (int i = 0; i < 4; i++)
                    list.Add(Items[UnityEngine.Random.Range(0, Items.Length)]);
                HostApi.EquipBackpack(character, list);
            }
        }

        /// <summary>开炮：抽到时获得 1 门大炮，之后每 180 秒再获得 1 门。</summary>
        private sealed class PerkCannonCycle : Perk
        {
            public override string Id { get { return "cannonCycle"; } }
            public override string NameZh { get { return "开炮"; } }
            public override string DescZh { get { return "每次进入新关卡获得 1 门童子军大炮，之后每 3 分钟再获得 1 门。"; } }
            public override string DescEn { get { return "One scout cannon every level, plus one more every 3 min."; } }

            public override void OnDraw(Character character, string key)
            {
                // One cannon is given at draw time. The Tick cycle starts its own 180 s count from
                // zero, so the next cannon comes after 180 s of accumulated dt.
                Give(character);
            }

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 180f)) return;
                Give(character);
            }

            /// <summary>
            /// Give is static because it needs no instance state. It tries an inventory slot first
            /// and spawns the cannon at the feet when that fails.
            /// </summary>
            private static void Give(Character character)
            {
                ItemSlot _;
                if (!HostApi.GiveItemToInventorySlots(character, "ScoutCannonItem", out _))
                    HostApi.SpawnItemAtFeet(character, "ScoutCannonItem");
            }
        }

        #endregion

        #endregion
    }
}
