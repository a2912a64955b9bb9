/*
 * Runs two host-side class behaviours during a run: turning items eaten by Langwang players into
 * boosts and afflictions, and counting consecutive berries eaten by other players until they may
 * be converted to Langwang. It also runs the Programmer's periodic effects. TickProgrammer drives
 * four interval timers each frame; each timer adds Time.deltaTime and fires once it reaches its
 * configured interval. The copy feature keeps one ProgrammerCopy record per programmer id in
 * _programmerCopies. Each detection first undoes and drops all records, then builds new ones, and
 * two later per-frame passes re-apply refreshable records and fire timer-based ones. Config values
 * are read at each use, not cached per run, apart from the parsed status-type list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using TMPro;
using Zorro.Core;
using ExitGames.Client.Photon;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        // 榔王：吃到荔莓 / 其它食物
        //   - 榔王吃荔莓（绿/紫）：分别获得加速 / 无限体力。
        //   - 榔王吃其它食物 → 上瘾；吃任何食物 → 纤维化。
        //   - 其他玩家连续吃荔莓 → 可能转为榔王。
        public void OnLangwangItemConsumed(Item item, Character character)
        {
            // Consumption outside an active run is ignored, and both null checks come before any
            // ledger lookup.
            if (!_inRun) return;
            if (item == null || character == null) return;

            var cls = _ledger.GetClass(character);
            var id = _ledger.IdOf(character);
            var prefabName = PrefabNameOf(item);
            var isBerry = IsLiBerry(prefabName);

            // Reports for the same player id inside the dedup window are dropped, and a dropped
            // report does not extend the window. Example: with a 0.5 s window, eating at t=10 sets
            // the guard to 10.5; a report at 10.3 is ignored, while one at 10.6 is processed and
            // sets 11.1. Players without an id skip deduplication.
            if (!string.IsNullOrEmpty(id))
            {
                if (_langwangEatGuardUntil.TryGetValue(id, out var guardUntil) && Time.time < guardUntil) return;
                _langwangEatGuardUntil[id] = Time.time + LangwangEatDedupWindow;
            }

            if (cls == ClassType.Langwang)
            {
                // 榔王：吃荔莓触发大果效果；吃非荔莓食物增加困倦
                if (isBerry)
                {
                    // The time of the latest berry is written only for Langwang players.
                    if (!string.IsNullOrEmpty(id)) _langwangLastBerryAt[id] = Time.time;
                    // 大果作用：绿荔莓 → 加速；紫荔莓 → 无限体力。
                    if (prefabName == ModConfig.Langwang.GreenBerryItem.Value)
                        GrantSprint(character, "精品大果·青荔莓");
                    else if (prefabName == ModConfig.Langwang.PurpleBerryItem.Value)
                        GrantInfiniteStamina(character, "精品大果·紫荔莓");
                }
                else
                {
                    // A zero or negative configured amount turns off the drowsiness penalty.
                    var drowsyAmount = ModConfig.Langwang.AddictionDrowsyPerEat.Value;
                    if (drowsyAmount > 0f)
                    {
                        HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, drowsyAmount);
                        Plugin.Log.LogInfo($"[RollOfTheScout] 上瘾：{Nick(character)} 食用非荔莓食物（{prefabName}），困倦+{drowsyAmount * 100:0.#}");
                    }
                }

                // 纤维化：吃到任何物品（含荔莓）都增加损伤，黑名单中的物品除外
                var injuryAmount = ModConfig.Langwang.FibrosisInjuryPerEat.Value;
                // Injury is skipped when the configured amount is zero or negative, or when the
                // prefab name is on the fibrosis blacklist; berries and other food are treated
                // alike here.
                if (injuryAmount > 0f &&
                    !NameListContains(ModConfig.Langwang.FibrosisBlacklist.Value, ref _fibrosisBlacklistRaw, _fibrosisBlacklist, prefabName))
                {
                    HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, injuryAmount);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 纤维化：{Nick(character)} 食用物品（{prefabName}），损伤+{injuryAmount * 100:0.#}");
                }
                // Langwang players return here, so they never build or reset a berry streak.
                return;
            }

            // 吃到食物的非榔王玩家：连续吃荔莓计数 → 触发「没吃的赶紧戒」
            if (string.IsNullOrEmpty(id)) return;

            // A missing entry reads as 0, so the first berry gives a streak of 1.
            if (isBerry)
            {
                _langwangBerryStreak.TryGetValue(id, out var prev);
                var streak = prev + 1;
                _langwangBerryStreak[id] = streak;
                // Conversion is tried on every berry, so if one attempt is refused, each later
                // berry in the same streak tries again.
                TryLangwangConversion(character, id, streak);
                return;
            }

            // 吃到非荔莓食物：清零连续计数器
            _langwangBerryStreak[id] = 0;
        }

        /// <summary>
        /// Converts only when the streak is strictly greater than the threshold: with threshold 3,
        /// the fourth berry in a row converts. A threshold of 0 or less turns conversion off. The
        /// room must already have a Langwang slot according to the ledger.
        /// </summary>
        private void TryLangwangConversion(Character target, string id, int streak)
        {
            if (!ModConfig.Langwang.ConvertEnabled.Value) return;

            var threshold = ModConfig.Langwang.ConvertStreak.Value;
            if (threshold <= 0 || streak <= threshold) return;

            // 不能把已经是榔王的目标再转一次
            if (_ledger.GetClass(target) == ClassType.Langwang) return;

            // 房里得有榔王编制
            if (!_ledger.HasClassInRoom(ClassType.Langwang)) return;

            // The old class must be read before ForceAssign overwrites it, because
            // ApplyClassChange, the log line and the toast all name it.
            var oldClass = _ledger.GetClass(target);
            if (!_ledger.ForceAssign(target, ClassType.Langwang)) return;
            // The streak is cleared only after the assignment succeeds; a refused assignment
            // leaves the count in place for the next retry.
            _langwangBerryStreak[id] = 0;

            ApplyClassChange(target, id, oldClass, ClassType.Langwang);
            Plugin.Log.LogInfo(
                $"[RollOfTheScout] 没吃的赶紧戒：{Nick(target)} 连续食用荔莓 {streak} 次（>{threshold}），" +
                $"职业 {ClassLedger.Describe(oldClass)} → 榔王。");
            ShowToast($"{Nick(target)} 没吃的赶紧戒：{ClassLedger.Describe(oldClass)} → 榔王");
        }

        // ========================= 程序员 =========================
        // - BUG：周期性随机发放 tick / scorpion / worm 三选一（失败也会消耗本次机会）。
        // - 熬夜：夜晚每 interval 给所有程序员加速。
        // - 开挂·无队友：半径内无其他玩家时，周期性随机削减一项负面状态。
        // - 开挂·复制：周期性复制在场其他玩家的职业效果。
        private void TickProgrammer(List<Character> characters)
        {
            // All four interval timers use the same frame delta.
            var dt = Time.deltaTime;
            TickProgrammerBug(characters, dt);
            TickProgrammerNight(characters, dt);
            TickProgrammerClean(characters, dt);
            TickProgrammerCopy(characters, dt);
            // The refresh and timer passes run after the detection pass in the same frame. Records
            // built this frame set NextReapplyAt and NextTickAt ahead of now, so they are not
            // applied twice in one frame unless the cadence or interval is zero or less.
            TickProgrammerCopyRefresh();
            TickProgrammerCopyTimers();
        }

        private void TickProgrammerBug(List<Character> characters, float dt)
        {
            var interval = ModConfig.Programmer.BugIntervalSeconds.Value;
            // A non-positive interval turns BUG off and holds the timer at zero, so re-enabling it
            // waits a full interval.
            if (interval <= 0f) { _programmerBugTimer = 0f; return; }
            _programmerBugTimer += dt;
            if (_programmerBugTimer < interval) return;
            // The timer is reset to zero rather than reduced by the interval, so any overshoot is
            // lost. Example: at interval 60, a timer reading 60.02 fires, and the next grant comes
            // after a further 60 s.
            _programmerBugTimer = 0f;

            // Every living programmer gets a grant on the same tick.
            foreach (var c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.Programmer) continue;
                if (IsDead(c)) continue;
                GrantProgrammerBug(c);
            }
        }

        /// <summary>
        /// Builds a weighted pool from the non-blank configured insect names and draws one. The
        /// caller has already reset its timer, so an empty draw, a full inventory or a failed give
        /// each use up that period's chance.
        /// </summary>
        private void GrantProgrammerBug(Character programmer)
        {
            var tickName = ModConfig.Programmer.BugTickItem.Value;
            var scorpionName = ModConfig.Programmer.BugScorpionItem.Value;
            var wormName = ModConfig.Programmer.BugWormItem.Value;

            var pool = new List<WeightedItem>(3);
            if (!string.IsNullOrWhiteSpace(tickName))
                pool.Add(new WeightedItem(tickName, ModConfig.Programmer.BugTickWeight.Value));
            if (!string.IsNullOrWhiteSpace(scorpionName))
                pool.Add(new WeightedItem(scorpionName, ModConfig.Programmer.BugScorpionWeight.Value));
            if (!string.IsNullOrWhiteSpace(wormName))
                pool.Add(new WeightedItem(wormName, ModConfig.Programmer.BugWormWeight.Value));

            var picked = WeightedPicker.Pick(pool);
            if (string.IsNullOrEmpty(picked)) return;

            // 物品栏已满则直接丢弃本次奖励
            if (!HostApi.HasEmptyItemSlot(programmer))
            {
                Plugin.Log.LogInfo($"[RollOfTheScout] BUG：{Nick(programmer)} 物品栏已满，本次昆虫（{picked}）不发放。");
                return;
            }

            if (!HostApi.GiveItemToInventorySlots(programmer, picked, out _))
            {
                Plugin.Log.LogInfo($"[RollOfTheScout] BUG：{Nick(programmer)} 发放 {picked} 失败。");
                return;
            }

            // 触发惩罚：(a) 发的是 tick     → 中毒
            //          (b) 发的是 scorpion → 中毒
            var poison = 0f;
            // Poison is chosen by comparing names: tick is checked first, then scorpion; worm or
            // any other name gives 0. If tick and scorpion share a prefab name, the tick poison
            // applies.
            if (picked == tickName) poison = ModConfig.Programmer.BugTickPoison.Value;
            else if (picked == scorpionName) poison = ModConfig.Programmer.BugScorpionPoison.Value;

            // Any non-zero amount is applied, including a negative one.
            if (poison != 0f)
            {
                HostApi.ApplyStatus(programmer, CharacterAfflictions.STATUSTYPE.Poison, poison);
            }

            Plugin.Log.LogInfo(
                $"[RollOfTheScout] BUG：{Nick(programmer)} 获得 {picked}" +
                (poison != 0f ? $"，中毒+{poison * 100:0.#}" : ""));
        }

        private void TickProgrammerNight(List<Character> characters, float dt)
        {
            // When night-owl is off, the timer is held at zero so that turning it on waits a full
            // interval.
            if (!ModConfig.Programmer.NightOwlEnabled.Value) { _programmerNightTimer = 0f; return; }

            var interval = ModConfig.Programmer.NightOwlIntervalSeconds.Value;
            if (interval <= 0f) { _programmerNightTimer = 0f; return; }
            _programmerNightTimer += dt;
            if (_programmerNightTimer < interval) return;
            // The timer resets even when the day check below then skips, so at dusk a programmer
            // may wait up to one more interval for a sprint.
            _programmerNightTimer = 0f;

            var dayNight = DayNightManager.instance;
            // An isDay value below 0.5 counts as night; a missing DayNightManager skips the grant.
            if (dayNight == null || dayNight.isDay >= 0.5f) return;

            foreach (var g in characters)
            {
                if (_ledger.GetClass(g) != ClassType.Programmer) continue;
                if (IsDead(g)) continue;
                GrantSprint(g, "熬夜");
            }
        }

        private void TickProgrammerClean(List<Character> characters, float dt)
        {
            if (!ModConfig.Programmer.CheatEnabled.Value) { _programmerCleanTimer = 0f; return; }
            var interval = ModConfig.Programmer.CheatCleanIntervalSeconds.Value;
            // Abs makes a negative configured amount act as the same positive reduction.
            var amount = Mathf.Abs(ModConfig.Programmer.CheatCleanAmount.Value);
            // The timer is held at zero while the interval or amount leaves cleaning off.
            if (interval <= 0f || amount <= 0f) { _programmerCleanTimer = 0f; return; }
            _programmerCleanTimer += dt;
            if (_programmerCleanTimer < interval) return;
            _programmerCleanTimer = 0f;

            // 半径不小于 0
            var radius = Mathf.Max(0f, ModConfig.Programmer.CheatSoloRadius.Value);
            var types = GetProgrammerStatusTypes();
            // An empty configured type list skips the whole pass.
            if (types.Count == 0) return;

            foreach (var p in characters)
            {
                if (_ledger.GetClass(p) != ClassType.Programmer) continue;
                if (IsDead(p)) continue;
                // Only programmers with no other player within the radius are cleaned.
                if (HasOtherPlayerWithin(p, radius)) continue;

                // 随机挑一个该程序员当前有大于 0 的状态进行削减；都没有则跳过
                var nonZero = new List<CharacterAfflictions.STATUSTYPE>();
                foreach (var t in types)
                {
                    if (HostApi.GetStatus(p, t) > 0f) nonZero.Add(t);
                }
                if (nonZero.Count == 0) continue;

                // The int overload of Random.Range excludes its maximum, so every non-zero status
                // is equally likely. Example: with Poison 0.2 and Cold 0, only Poison can be
                // picked, and an amount of 0.1 applies Poison -0.1.
                var pick = nonZero[UnityEngine.Random.Range(0, nonZero.Count)];
                HostApi.ApplyStatus(p, pick, -amount);
                Plugin.Log.LogInfo(
                    $"[RollOfTheScout] 开挂·无队友：{Nick(p)} 半径 {radius:0.#} 米内无其他玩家，随机削减「{pick}」{amount * 100:0.#} 点。");
            }
        }

        // ========================= 开挂·复制 =========================
        // 程序员没有任何负面状态且未持有昆虫时，周期性复制在场其它玩家职业的一个随机效果，持续到下一次检测。
        private void TickProgrammerCopy(List<Character> characters, float dt)
        {
            // Turning either switch off undoes and drops every live copy at once and resets the
            // timer.
            if (!ModConfig.Programmer.CheatEnabled.Value ||
                !ModConfig.Programmer.CheatCopyEnabled.Value)
            {
                if (_programmerCopies.Count > 0) ClearProgrammerCopies("开挂·复制已关闭");
                _programmerCopyTimer = 0f;
                return;
            }
            var interval = ModConfig.Programmer.CheatCopyIntervalSeconds.Value;
            // A non-positive interval is handled like a switched-off feature: copies are undone
            // and the timer is reset.
            if (interval <= 0f)
            {
                if (_programmerCopies.Count > 0) ClearProgrammerCopies("开挂·复制已关闭");
                _programmerCopyTimer = 0f;
                return;
            }
            _programmerCopyTimer += dt;
            if (_programmerCopyTimer < interval) return;
            _programmerCopyTimer = 0f;

            // 每次检测前先清除上一次的复制记录；新一轮只有满足条件的程序员才会重新获得复制效果
            ClearProgrammerCopies("开挂·复制·下一次检测");

            // The status list is read once per detection. If it is empty, HasAnyNegativeStatus
            // returns false, so every programmer passes the first condition.
            var statusTypes = GetProgrammerStatusTypes();

            foreach (var prog in characters)
            {
                if (_ledger.GetClass(prog) != ClassType.Programmer) continue;
                if (IsDead(prog)) continue;
                var progId = _ledger.IdOf(prog);
                // Records are keyed by id, so a programmer without one never receives a copy.
                if (string.IsNullOrEmpty(progId)) continue;

                // 1) 无任何负面状态
                if (HasAnyNegativeStatus(prog, statusTypes)) continue;
                // 2) 物品栏没有任何昆虫
                if (HasProgrammerInsect(prog))
                {
                    Plugin.Log.LogInfo($"[RollOfTheScout] 开挂·复制：{Nick(prog)} 物品栏中仍持有昆虫，本周期不复制职业效果。");
                    continue;
                }

                // 3) 在场其它存活玩家中选择并复制其职业随机效果。
                var candidates = new List<Character>();
                foreach (var c in characters)
                {
                    // Candidates are other living players with a photonView whose class is neither
                    // None nor Programmer and has a non-empty effect pool.
                    if (c == null || c == prog) continue;
                    if (c.photonView == null) continue;
                    if (IsDead(c)) continue;
                    var cc = _ledger.GetClass(c);
                    if (cc == ClassType.None) continue;
                    if (cc == ClassType.Programmer) continue;
                    if (!HasObtainableProgrammerCopyEffect(cc)) continue;
                    candidates.Add(c);
                }
                // When no candidate remains, this programmer gets nothing until the next
                // detection.
                if (candidates.Count == 0) continue;

                // The source is drawn per player, not per class, so a class held by more players
                // is more likely to be copied.
                var src = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                var srcClass = _ledger.GetClass(src);
                if (srcClass == ClassType.None) continue;
                var effect = PickProgrammerCopyEffect(srcClass);
                if (string.IsNullOrEmpty(effect)) continue;

                var refreshKind = ProgrammerCopyRefreshKind(srcClass, effect);
                // A negative duration is clamped to 0. That gives RefreshUntil = -1, and the
                // refresh pass then never renews the effect.
                var duration = Mathf.Max(0f, ModConfig.Programmer.CheatCopyDurationSeconds.Value);
                // A positive interval makes the record timer-based. Otherwise NextTickAt is
                // float.MaxValue, so the timer pass never fires for it.
                var tickInterval = ProgrammerCopyTimerInterval(srcClass, effect);
                var rec = new ProgrammerCopy
                {
                    SourceClass = srcClass,
                    Effect = effect,
                    Target = prog,
                    Interval = tickInterval,
                    NextTickAt = tickInterval > 0f ? Time.time + tickInterval : float.MaxValue,
                    RefreshUntil = duration > 0f ? Time.time + duration : -1f,
                    RefreshKind = refreshKind,
                    NextReapplyAt = Time.time + ProgrammerCopyRefreshCadence(refreshKind),
                };

                // The effect is applied before the record is stored. The apply step fills the
                // item, status, stamina and petrify fields that cleanup later reverses.
                ApplyProgrammerCopyEffect(prog, rec);
                // The dictionary was emptied at the start of this detection, so each id gets at
                // most one fresh record.
                _programmerCopies[progId] = rec;

                Plugin.Log.LogInfo(
                    $"[RollOfTheScout] 开挂·复制：{Nick(prog)} 无任何负面状态，复制在场玩家 {Nick(src)} 的职业「{ClassLedger.Describe(srcClass)}」随机效果【{effect}】，立即给予并持续到下一次检测。");
                if (ModConfig.Programmer.CheatCopyNotify.Value)
                    ShowToast($"【开挂】：程序员 {Nick(prog)} 获得“{ClassLedger.Describe(srcClass)}”【{effect}】效果");
            }
        }

        // 按刷新节奏续发可刷新的复制效果；目标失效则清理并移除。
        private void TickProgrammerCopyRefresh()
        {
            // Nothing to do when no copies are live.
            if (_programmerCopies.Count == 0) return;
            var now = Time.time;
            List<string> remove = null;
            foreach (var kv in _programmerCopies)
            {
                var rec = kv.Value;
                var t = rec.Target;
                // A target that is gone, has lost its photonView, is no longer a Programmer or is
                // dead is undone and queued for removal. Removal waits until after the loop
                // because a Dictionary cannot be changed while foreach enumerates it.
                if (t == null || t.photonView == null || _ledger.GetClass(t) != ClassType.Programmer || IsDead(t))
                {
                    CleanupProgrammerCopy(rec, "目标失效");
                    (remove ?? (remove = new List<string>())).Add(kv.Key);
                    continue;
                }
                // A record with a null RefreshKind is never renewed here; the timer pass handles
                // it if it has an interval.
                if (rec.RefreshKind == null) continue;                              // 免刷新：不再续发
                if (rec.RefreshUntil <= 0f || now >= rec.RefreshUntil) continue;     // 默认 duration<=0 时由下一次检测统一清除
                if (now < rec.NextReapplyAt) continue;
                // The next re-apply is scheduled from now, not from the previous due time, so a
                // late frame pushes later renewals back.
                rec.NextReapplyAt = now + ProgrammerCopyRefreshCadence(rec.RefreshKind);
                ApplyProgrammerCopyEffect(t, rec);
            }
            // Records that were cleaned up above are removed only after enumeration ends.
            if (remove != null) foreach (var k in remove) _programmerCopies.Remove(k);
        }

        // 按各自间隔触发计时类复制效果（仅免刷新的记录）。
        private void TickProgrammerCopyTimers()
        {
            // Nothing to do when no copies are live.
            if (_programmerCopies.Count == 0) return;
            var now = Time.time;
            foreach (var kv in _programmerCopies)
            {
                var rec = kv.Value;
                // Only records with a positive interval and no refresh kind fire here; refreshable
                // records are renewed by the refresh pass.
                if (rec.Interval <= 0f) continue;
                if (rec.RefreshKind != null) continue;
                var t = rec.Target;
                // Invalid targets are skipped here without removal; the refresh pass earlier in
                // the same frame cleans them up.
                if (t == null || t.photonView == null) continue;
                if (now < rec.NextTickAt) continue;
                // The next tick is set from now, so a late frame delays every later tick by the
                // same amount.
                rec.NextTickAt = now + rec.Interval;
                ApplyProgrammerCopyEffect(t, rec);
            }
        }

        /// <summary>
        /// Undoes every record, then empties the dictionary so a later pass cannot undo any record
        /// a second time.
        /// </summary>
        private void ClearProgrammerCopies(string reason)
        {
            if (_programmerCopies.Count == 0) return;
            foreach (var kv in _programmerCopies)
                CleanupProgrammerCopy(kv.Value, reason);
            _programmerCopies.Clear();
        }

        // 撤销单条复制记录的效果：移除发放的物品、地面物品与背包，
        // 撤销状态、额外体力与石化。
        private void CleanupProgrammerCopy(ProgrammerCopy rec, string reason)
        {
            // A null record, a missing target or a target without a photonView is skipped, and
            // nothing is undone.
            if (rec == null) return;
            var t = rec.Target;
            if (t == null || t.photonView == null) return;
            // Granted items are removed by prefab name from the target's inventory slots.
            if (!string.IsNullOrEmpty(rec.Item1))
                HostApi.RemoveItemsFromInventorySlots(t, rec.Item1);
            if (!string.IsNullOrEmpty(rec.Item2))
                HostApi.RemoveItemsFromInventorySlots(t, rec.Item2);
            // Ground items are destroyed through PhotonNetwork.Destroy, and the list is emptied
            // afterwards.
            if (rec.GroundItems != null)
            {
                foreach (var g in rec.GroundItems)
                    if (g != null) PhotonNetwork.Destroy(g);
                rec.GroundItems.Clear();
            }
            if (rec.RemoveBackpack) HostApi.RemoveBackpack(t);
            // Cleanup subtracts the recorded amount, so negative amounts are added back. A
            // reduction records only what it could take off. Example: the Doctor copy applies
            // Injury -0.05 to 0.03 injury and records -0.03, and cleanup applies +0.03.
            if (rec.Status1.HasValue) HostApi.ApplyStatus(t, rec.Status1.Value, -rec.Status1Amount);
            if (rec.Status2.HasValue) HostApi.ApplyStatus(t, rec.Status2.Value, -rec.Status2Amount);
            // Extra stamina granted by a copy is taken back by boosting by the negated amount.
            if (rec.StaminaUndo != 0f) HostApi.BoostExtraStamina(t, -rec.StaminaUndo);
            // Only a petrify value of zero or more is written back; it is the level saved before
            // the copy raised it.
            if (rec.PetrifyRestore >= 0) HostApi.SetPetrify(t, rec.PetrifyRestore);
            // For StopRefreshOnly records, no field undoes the sprint or infinite stamina; only
            // the log text changes.
            Plugin.Log.LogInfo(
                $"[RollOfTheScout] 开挂·复制清理（{reason}）：{Nick(t)} 撤销【{ClassLedger.Describe(rec.SourceClass)}·{rec.Effect}】" +
                (rec.StopRefreshOnly ? "（加速 / 无限体力无法远端移除，已停止续发）" : "。"));
        }

        // 是否有任一所列负面状态大于 0
        private bool HasAnyNegativeStatus(Character p, List<CharacterAfflictions.STATUSTYPE> types)
        {
            // Returns at the first listed status above zero; an empty list gives false.
            foreach (var t in types)
            {
                if (HostApi.GetStatus(p, t) > 0f) return true;
            }
            return false;
        }

        // 物品栏中是否持有任一 BUG 昆虫（tick / scorpion / worm）
        private bool HasProgrammerInsect(Character p)
        {
            // Checks each of the three configured insect names, and a positive count for any of
            // them counts as holding an insect.
            return CountItemInInventory(p, ModConfig.Programmer.BugTickItem.Value) > 0
                || CountItemInInventory(p, ModConfig.Programmer.BugScorpionItem.Value) > 0
                || CountItemInInventory(p, ModConfig.Programmer.BugWormItem.Value) > 0;
        }

        /// <summary>
        /// Only classes with a non-empty effect pool can be chosen as a copy source.
        /// </summary>
        private static bool HasObtainableProgrammerCopyEffect(ClassType cls)
        {
            var pool = ProgrammerCopyEffectPool(cls);
            return pool != null && pool.Length > 0;
        }

        private List<CharacterAfflictions.STATUSTYPE> GetProgrammerStatusTypes()
        {
            var raw = ModConfig.Programmer.CheatCleanTypes.Value;
            // The cached list is reused only when the config text is unchanged and the list is
            // non-empty. Text that yields no valid types is therefore reparsed on every call.
            if (raw == _programmerStatusTypesRaw && _programmerStatusTypes.Count > 0)
                return _programmerStatusTypes;

            _programmerStatusTypesRaw = raw;
            _programmerStatusTypes.Clear();
            foreach (var seg in WeightedPicker.ParseList(raw))
            {
                // This TryParse overload is case-sensitive and also accepts numeric strings.
                // IsDefined rejects numbers without a named member, and Contains drops duplicates.
                if (Enum.TryParse<CharacterAfflictions.STATUSTYPE>(seg, out var st)
                    && Enum.IsDefined(typeof(CharacterAfflictions.STATUSTYPE), st)
                    && !_programmerStatusTypes.Contains(st))
                {
                    _programmerStatusTypes.Add(st);
                }
            }
            // The shared cached list is returned, so callers must only read it.
            return _programmerStatusTypes;
        }

        // 返回职业可复制的随机效果池。
        private static string[] ProgrammerCopyEffectPool(ClassType cls) => cls switch
        {
            ClassType.Explorer     => new[] { "开路", "高代谢" },
            ClassType.Leader       => new[] { "号召" },
            ClassType.Logistician  => new[] { "备战充分" },
            ClassType.Doctor       => new[] { "护理学", "毒理学" },
            ClassType.Assassin     => new[] { "刺杀" },
            ClassType.Cook         => new[] { "后勤保障" },
            ClassType.M            => new[] { "享受", "耐受" },
            ClassType.Savage       => new[] { "不拿拿", "自然韧性" },
            ClassType.Scout        => new[] { "集体" },
            ClassType.StandardBearer => new[] { "执旗" },
            ClassType.Veltavan       => new[] { "生产", "我们全都是" },
            ClassType.Saint        => new[] { "辟谷养生", "完美主义" },
            ClassType.Mage         => new[] { "魔法卷轴" },
            ClassType.Challenger   => new[] { "顶级玩家" },
            ClassType.MasterChef   => new[] { "自带厨具", "破坏大师" },
            ClassType.Hamster      => new[] { "我全都要" },
            ClassType.Firefighter  => new[] { "火线救援" },
            ClassType.Narcissist   => new[] { "化妆盒" },
            ClassType.Gunner       => new[] { "开炮" },
            ClassType.Band         => new[] { "乐器" },
            ClassType.MilesSoul    => new[] { "封印解放" },
            ClassType.Qu           => new[] { "好多区", "区块链" },
            ClassType.Astronaut    => new[] { "NASA", "轻飘飘" },
            ClassType.Langwang     => new[] { "精品大果" },
            _ => null,
        };

        /// <summary>
        /// Draws uniformly from the class's pool, or returns null when the pool is missing or
        /// empty.
        /// </summary>
        private static string PickProgrammerCopyEffect(ClassType cls)
        {
            var pool = ProgrammerCopyEffectPool(cls);
            if (pool == null || pool.Length == 0) return null;
            return pool[UnityEngine.Random.Range(0, pool.Length)];
        }

        // 按记录的职业应用/刷新复制收益；计时类效果登记计时条目。
        private void ApplyProgrammerCopyEffect(Character p, ProgrammerCopy rec)
        {
            // 计时效果：登记计时条，再按间隔发放/累加。
            if (rec.Interval > 0f)
            {
                // Timer-based copies register their timer entry and fire one tick at once,
                // skipping the class switch below.
                RegisterProgrammerCopyTimerItem(rec);
                ProgrammerCopyTimerTick(p, rec);
                return;
            }
            // The branch is chosen by source class; the effect name matters only for Challenger.
            switch (rec.SourceClass)
            {
                case ClassType.Explorer:
                    rec.Item1 = "ClimbingSpike"; // 攀爬钉
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·开路");
                    break;
                case ClassType.Leader:
                    rec.Status1 = CharacterAfflictions.STATUSTYPE.Curse; // 灵魂诅咒
                    rec.Status1Amount = ModConfig.Leader.InitCurseAmount.Value;
                    rec.StaminaUndo = ModConfig.Leader.InitExtraStamina.Value;
                    // The current petrify level is saved before it is raised, so cleanup can
                    // restore it.
                    rec.PetrifyRestore = HostApi.GetPetrify(p);
                    HostApi.ApplyStatus(p, rec.Status1.Value, rec.Status1Amount);
                    // Petrify is an integer from 0 to 100, and the config gives a fraction.
                    // Example: current 40 plus round(0.25 × 100) gives 65, while 90 plus 25 is
                    // clamped to 100.
                    HostApi.SetPetrify(p, Mathf.Clamp(
                        rec.PetrifyRestore + Mathf.RoundToInt(ModConfig.Leader.InitPetrifyAmount.Value * 100f),
                        0, 100));
                    HostApi.BoostExtraStamina(p, rec.StaminaUndo);
                    break;
                case ClassType.Logistician:
                    // A fair coin flip picks the backpack or the jetpack.
                    rec.Item1 = UnityEngine.Random.value < 0.5f ? "Backpack" : "Jetpack"; // 背包 : 喷气背包
                    GiveProgrammerCopyBackpack(p, rec.Item1, "开挂·备战充分");
                    break;
                case ClassType.Doctor:
                    rec.Status1 = CharacterAfflictions.STATUSTYPE.Injury; // 负面取反：损伤 -5%
                    // The reduction is capped at the current injury, so the recorded amount never
                    // takes more than exists.
                    rec.Status1Amount = -Mathf.Min(0.05f, HostApi.GetStatus(p, rec.Status1.Value));
                    HostApi.ApplyStatus(p, rec.Status1.Value, rec.Status1Amount);
                    break;
                case ClassType.Assassin:
                    rec.Item1 = "RitualDagger";
                    rec.Item2 = "HealingDart Variant";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·刺杀");
                    GiveProgrammerCopyItem(p, rec.Item2, "开挂·刺杀");
                    break;
                case ClassType.Pandora:
                    rec.Item1 = "PandorasBox";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·潘多拉");
                    break;
                case ClassType.Necromancer:
                    rec.Item1 = "BookOfBones";
                    rec.Status1 = CharacterAfflictions.STATUSTYPE.Curse; // 灵魂诅咒
                    rec.Status1Amount = ModConfig.Necromancer.InitCurseAmount.Value;
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·骸骨");
                    HostApi.ApplyStatus(p, rec.Status1.Value, rec.Status1Amount);
                    break;
                case ClassType.M:                             // 额外体力 +5%
                    rec.StaminaUndo = 0.05f;
                    HostApi.BoostExtraStamina(p, rec.StaminaUndo);
                    break;
                case ClassType.Savage:                        // 不拿拿·粉色莓蕉
                    rec.Item1 = "Berrynana Pink";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·不拿拿");
                    break;
                case ClassType.Scout:                         // 集体·负面取反（损伤-2.5% 饥饿-2.5%）
                    rec.Status1 = CharacterAfflictions.STATUSTYPE.Injury;
                    // Both reductions are capped at the current value. Example: with injury 0.01
                    // and hunger 0.1, the record holds -0.01 and -0.025.
                    rec.Status1Amount = -Mathf.Min(0.025f, HostApi.GetStatus(p, rec.Status1.Value));
                    rec.Status2 = CharacterAfflictions.STATUSTYPE.Hunger;
                    rec.Status2Amount = -Mathf.Min(0.025f, HostApi.GetStatus(p, rec.Status2.Value));
                    HostApi.ApplyStatusPair(p, rec.Status1.Value, rec.Status1Amount,
                                            rec.Status2.Value, rec.Status2Amount);
                    break;
                case ClassType.StandardBearer:                // 执旗·便携集合点
                    rec.Item1 = "Flag_Plantable_Checkpoint";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·执旗");
                    break;
                case ClassType.Dancer:                        // 额外体力 +5%
                    rec.StaminaUndo = 0.05f;
                    HostApi.BoostExtraStamina(p, rec.StaminaUndo);
                    break;
                case ClassType.Veltavan:                        // 生产·NestEgg
                    rec.Item1 = "NestEgg";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·生产");
                    break;
                case ClassType.Saint:                         // 辟谷养生·负面取反 饥饿 -100%
                    rec.Status1 = CharacterAfflictions.STATUSTYPE.Hunger;
                    // Removes all current hunger, up to 1, and records exactly what was removed so
                    // cleanup can add it back.
                    rec.Status1Amount = -Mathf.Min(1f, HostApi.GetStatus(p, rec.Status1.Value));
                    HostApi.ApplyStatus(p, rec.Status1.Value, rec.Status1Amount);
                    break;
                case ClassType.Mage:
                    rec.Item1 = "GuidebookPageScroll Variant"; // 卷轴
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·魔法卷轴");
                    break;
                case ClassType.Challenger:                    // 顶级玩家：救援钩 + 滑翔翼；否则诅咒 + 石化
                    // The effect name decides between the item pair and the curse-and-petrify
                    // branch.
                    if (rec.Effect == "顶级玩家")
                    {
                        rec.Item1 = "RescueHook_Infinite";
                        rec.Item2 = "Glider";
                        GiveProgrammerCopyItem(p, rec.Item1, "开挂·顶级玩家");
                        GiveProgrammerCopyItem(p, rec.Item2, "开挂·顶级玩家");
                    }
                    else
                    {
                        rec.Status1 = CharacterAfflictions.STATUSTYPE.Curse; // 灵魂诅咒
                        rec.Status1Amount = ModConfig.Challenger.InitCurseAmount.Value;
                        // As in the Leader branch, the petrify level is saved before being raised,
                        // and the result is clamped to 0–100.
                        rec.PetrifyRestore = HostApi.GetPetrify(p);
                        HostApi.ApplyStatus(p, rec.Status1.Value, rec.Status1Amount);
                        HostApi.SetPetrify(p, Mathf.Clamp(
                            rec.PetrifyRestore + Mathf.RoundToInt(ModConfig.Challenger.InitPetrifyAmount.Value * 100f),
                            0, 100));
                    }
                    break;
                case ClassType.MasterChef:                    // 自带厨具·便携灶台
                    rec.Item1 = "PortableStovetopItem";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·自带厨具");
                    break;
                case ClassType.Cook:                          // 厨师：后勤保障·便携灶台
                    rec.Item1 = "PortableStovetopItem";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·后勤保障");
                    break;
                case ClassType.Pacifist:                      // 和平主义者：灵魂诅咒
                    rec.Status1 = CharacterAfflictions.STATUSTYPE.Curse;
                    rec.Status1Amount = ModConfig.Pacifist.InitCurseAmount.Value;
                    HostApi.ApplyStatus(p, rec.Status1.Value, rec.Status1Amount);
                    break;
                case ClassType.Hamster:                       // 我全都要·背包
                    rec.Item1 = "Backpack";
                    // The literal matches Item1, so cleanup's item removal and the backpack flags
                    // refer to the same prefab.
                    GiveProgrammerCopyBackpack(p, "Backpack", "开挂·我全都要");
                    break;
                case ClassType.Firefighter:                   // 火线救援·无限加速（只能停止续发）
                    // No undo amount is recorded. Cleanup can only stop renewals and notes this in
                    // its log.
                    rec.StopRefreshOnly = true;
                    GrantSprint(p, "开挂·火线救援", true);
                    break;
                case ClassType.Narcissist:                    // 化妆盒·防晒霜
                    rec.Item1 = "Sunscreen";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·化妆盒");
                    break;
                case ClassType.LoneWolf:                      // 额外体力 +5%
                    rec.StaminaUndo = 0.05f;
                    HostApi.BoostExtraStamina(p, rec.StaminaUndo);
                    break;
                case ClassType.Gunner:                        // 开炮·侦察炮
                    rec.Item1 = "ScoutCannonItem";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·开炮");
                    break;
                case ClassType.Band:                          // 乐器·号角
                    rec.Item1 = "Bugle";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·乐器");
                    break;
                case ClassType.MilesSoul:                     // 封印解放·无限体力（只能停止续发）
                    // As with the sprint copy, infinite stamina has no undo field, so only renewal
                    // stops.
                    rec.StopRefreshOnly = true;
                    GrantInfiniteStamina(p, "开挂·封印解放");
                    break;
                case ClassType.Qu:                            // 好多区·早虫
                    rec.Item1 = "EarlyWorm";
                    GiveProgrammerCopyItem(p, rec.Item1, "开挂·好多区");
                    break;
                case ClassType.Astronaut:                     // 负面取反：过热-5%、寒冷-5%
                    rec.Status1 = CharacterAfflictions.STATUSTYPE.Hot;
                    // Both reductions are capped at the current heat and cold values, so cleanup
                    // adds back exactly what was removed.
                    rec.Status1Amount = -Mathf.Min(0.05f, HostApi.GetStatus(p, rec.Status1.Value));
                    rec.Status2 = CharacterAfflictions.STATUSTYPE.Cold;
                    rec.Status2Amount = -Mathf.Min(0.05f, HostApi.GetStatus(p, rec.Status2.Value));
                    HostApi.ApplyStatusPair(p, rec.Status1.Value, rec.Status1Amount,
                                            rec.Status2.Value, rec.Status2Amount);
                    break;
                case ClassType.Langwang:                      // 榔王：精品大果·随机给一个大果（青/紫荔莓）
                    var berryPool = new List<WeightedItem>
                    {
                        new WeightedItem(ModConfig.Langwang.GreenBerryItem.Value,   ModConfig.Langwang.GreenBerryWeight.Value),
                        new WeightedItem(ModConfig.Langwang.PurpleBerryItem.Value, ModConfig.Langwang.PurpleBerryWeight.Value),
                    };
                    // Berries with blank configured names are dropped before the weighted draw.
                    berryPool.RemoveAll(w => string.IsNullOrWhiteSpace(w.PrefabName));
                    var berry = WeightedPicker.Pick(berryPool);
                    // An empty draw leaves Item1 unset, so cleanup has no item to remove.
                    if (string.IsNullOrEmpty(berry)) break;
                    rec.Item1 = berry;
                    GiveProgrammerCopyItem(p, berry, "开挂·精品大果");
                    break;
            }
        }
    }
}
