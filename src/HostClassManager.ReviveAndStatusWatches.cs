/*
 * Host-side bookkeeping that records curse and petrify values around a revive and puts them back,
 * steps back morale penalties, and follows timed afflictions so drowsiness can be cleared once
 * they end. Each concern keeps its own dictionary keyed by the ledger id, or by id plus affliction
 * type. Tick and update methods walk these dictionaries and remove an entry once it is finished,
 * once its character is gone, or after a deadline. On the revive path, NotifyBeforeRevive must
 * fill _deathCurse/_deathPetrify before NotifyAfterRevive reads and clears them and queues a
 * _petrifyRestores entry, which TickPetrifyRestore then applies. TickMoraleReverts also lowers
 * those stored death values so a later revive does not bring back penalties that were already
 * reverted.
 */
using ExitGames.Client.Photon;
using Peak.Afflictions;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        // 士气回退 tick：按间隔重查每条回退项，按「超出基线的状态值」以 0.025 为步长向下取整回退，
        // 钳在尚未回退的登记量内；全额回退或超过截止时间即移除该键。
        private void TickMoraleReverts()
        {
            if (_moraleReverts.Count == 0) return;
            float now = Time.time;
            // Finished keys are gathered here and removed after the loop, because removing from a
            // Dictionary while enumerating it throws.
            List<string> done = null;
            foreach (KeyValuePair<string, MoraleRevert> kv in _moraleReverts)
            {
                string actorId = kv.Key;
                MoraleRevert rec = kv.Value;
                Character target = rec.Target;
                if (target == null || target.photonView == null)      // 已离开（废弃），本条回退作废
                {
                    (done ??= new List<string>()).Add(actorId);
                    continue;
                }
                // Entries are re-examined only once per MoraleRevertRecheckDelay; the
                // departed-target check above runs on every tick regardless.
                if (now < rec.NextCheck) continue;
                rec.NextCheck = now + MoraleRevertRecheckDelay;

                // ① 状态值回退（诅咒）
                float need = rec.CursePenalty - rec.CurseReverted;
                // Remainders smaller than one step are never reverted here; float noise just under
                // a whole step still counts as that step.
                if (need >= StatusIncrement - StatusPresenceEpsilon)
                {
                    float cur = HostApi.GetStatus(target, CharacterAfflictions.STATUSTYPE.Curse);
                    // Only the rise above CurseBefore is taken back, capped at what is still owed,
                    // and rounded down to whole steps. With a 0.025 step, CurseBefore 0.20,
                    // current 0.26 and 0.10 owed, the clamp gives 0.06. Then 0.06/0.025 = 2.4
                    // floors to 2, so 0.05 is removed and 0.05 stays owed for a later check.
                    float delta = Mathf.Floor(Mathf.Clamp(cur - rec.CurseBefore, 0f, need) / StatusIncrement
                        + StatusPresenceEpsilon) * StatusIncrement;
                    if (delta >= StatusIncrement)
                    {
                        HostApi.ApplyStatus(target, CharacterAfflictions.STATUSTYPE.Curse, -delta);
                        rec.CurseReverted += delta;
                        // The same amount comes off the recorded death curse, floored at zero, so
                        // RestoreOnRevive does not restore curse that was already reverted.
                        if (_deathCurse.TryGetValue(actorId, out float dc))
                            _deathCurse[actorId] = Mathf.Max(0f, dc - delta);
                    }
                }

                // ② 石化回退
                int pNeed = rec.PetrifyPenalty - rec.PetrifyReverted;
                if (pNeed > 0)
                {
                    int curP = HostApi.GetPetrify(target);
                    // Same idea in whole points with no rounding: PetrifyBefore 10, current 12 and
                    // 3 owed give 2, so petrify is set to 10 and 1 stays owed.
                    int pDelta = Mathf.Clamp(curP - rec.PetrifyBefore, 0, pNeed);
                    if (pDelta > 0)
                    {
                        HostApi.SetPetrify(target, curP - pDelta);
                        rec.PetrifyReverted += pDelta;
                        if (_deathPetrify.TryGetValue(actorId, out int dp))
                            _deathPetrify[actorId] = Mathf.Max(0, dp - pDelta);
                    }
                }

                // Curse counts as done within half a step of the penalty, which absorbs float
                // drift; with 0.10 owed and a 0.025 step, 0.0875 or more reverted is enough.
                bool curseDone = rec.CurseReverted >= rec.CursePenalty - (StatusIncrement * 0.5f);
                bool petrifyDone = rec.PetrifyReverted >= rec.PetrifyPenalty;
                // An entry is dropped when both parts are fully reverted or, failing that, once
                // its Deadline passes; an unfinished entry before the deadline waits for the next
                // recheck.
                if (curseDone && petrifyDone)
                {
                    (done ??= new List<string>()).Add(actorId);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 士气回退完成：{Nick(target)} 已回退 诅咒 {rec.CurseReverted * 100f:0.#}、" +
                                        $"石化 {rec.PetrifyReverted}（登记量 {rec.CursePenalty * 100f:0.#}/{rec.PetrifyPenalty}）。");
                }
                else if (now >= rec.Deadline)
                {
                    (done ??= new List<string>()).Add(actorId);
                    Plugin.Log.LogWarning($"[RollOfTheScout] 士气回退超时：{Nick(target)} 未能确认全部回退" +
                                           $"（已回退 诅咒 {rec.CurseReverted * 100f:0.#}/{rec.CursePenalty * 100f:0.#}、" +
                                           $"石化 {rec.PetrifyReverted}/{rec.PetrifyPenalty}），已放弃本次校正。");
                }
            }
            if (done != null)
                foreach (string k in done) _moraleReverts.Remove(k);
        }

        // —— 队长 / 后勤 / 挑战者「继承式复活」实现 ——

        // 队长、后勤与挑战者复活时按死亡记录恢复诅咒并校正石化。
        private static bool InheritsStatusOnRevive(ClassType type)
            => type == ClassType.Leader || type == ClassType.Logistician || type == ClassType.Challenger;

        // 记录死亡时的诅咒值与石化值，供复活时恢复。
        private void CaptureOnDeath(Character character, string reason = "死亡记录")
        {
            // Only Leader, Logistician and Challenger are recorded; other classes leave no death
            // entry, so RestoreOnRevive also returns early for them.
            ClassType myClass = _ledger.GetClass(character);
            if (!InheritsStatusOnRevive(myClass)) return;
            string id = _ledger.IdOf(character); if (string.IsNullOrEmpty(id)) return;
            float curse = HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Curse);
            int petrify = HostApi.GetPetrify(character);
            // Values are overwritten, so the latest capture (at death or from the pre-revive call)
            // wins.
            _deathCurse[id] = curse;
            _deathPetrify[id] = petrify;
            Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(character)} 诅咒 {curse * 100f:0.#}、石化 {petrify}（复活后继承）。");
        }

        // 复活时：队长/后勤恢复死亡时的诅咒值，挑战者恢复至配置的固定诅咒值，并按配置校正石化。
        private void RestoreOnRevive(Character character)
        {
            ClassType myClass = _ledger.GetClass(character);
            if (!InheritsStatusOnRevive(myClass)) return;
            string id = _ledger.IdOf(character); if (string.IsNullOrEmpty(id)) return;
            // Without a captured curse nothing is restored and no petrify correction is queued,
            // even if a petrify value was stored.
            if (!_deathCurse.TryGetValue(id, out float deathCurse)) return;   // 没记到死亡时的值
            _deathPetrify.TryGetValue(id, out int deathPetrify);
            // Both records are consumed here, so each capture serves one revive only.
            _deathCurse.Remove(id); _deathPetrify.Remove(id);

            // Curse is applied as a relative change, target minus the current value, and skipped
            // when that difference is approximately zero.
            float target = myClass == ClassType.Challenger ? ModConfig.Challenger.ReviveCurseFixed.Value : deathCurse;
            float cur = HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Curse);
            float curseDelta = target - cur;
            if (!Mathf.Approximately(curseDelta, 0f))
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Curse, curseDelta);

            int finalPetrify;
            // Leader keeps the lower of death petrify and the clamped cap, e.g. dying at 40 with
            // cap 25 gives 25. Challenger's setting is a fraction scaled to points (0.3 gives 30),
            // and Logistician's is already in points. Every result ends up within 0 to 100.
            if (myClass == ClassType.Leader)
                finalPetrify = Mathf.Min(deathPetrify, Mathf.Clamp(ModConfig.Leader.RevivePetrifyCap.Value, 0, 100));
            else if (myClass == ClassType.Challenger)
                finalPetrify = Mathf.Clamp(Mathf.RoundToInt(ModConfig.Challenger.RevivePetrifyFixed.Value * 100f), 0, 100);
            else
                finalPetrify = Mathf.Clamp(ModConfig.Logistician.RevivePetrifyFixed.Value, 0, 100);
            // Petrify is not set here; TickPetrifyRestore applies it, first after one
            // PetrifyRecheckDelay. This replaces any entry still pending for this id.
            _petrifyRestores[id] = new PetrifyRestore
            {
                Target = finalPetrify,
                NextCheck = Time.time + PetrifyRecheckDelay,
                Deadline = Time.time + PetrifyRestoreTimeout
            };

            Plugin.Log.LogInfo($"[RollOfTheScout] 复活继承：{Nick(character)} 诅咒恢复至 {target * 100f:0.#}（{curseDelta * 100f:+0.#;-0.#;0}）、" +
                                $"石化目标 {finalPetrify}（死亡时 {deathPetrify}）。");
        }

        // 复活前置：记录死亡时的诅咒与石化值。
        public void NotifyBeforeRevive(Character character)
        {
            // Only the master client, during a run, records or restores; every other caller
            // returns at once.
            if (!PhotonNetwork.IsMasterClient || !_inRun || character == null) return;
            CaptureOnDeath(character, "复活前记录");
        }

        // 复活后置：恢复诅咒并登记石化校正。
        public void NotifyAfterRevive(Character character)
        {
            if (!PhotonNetwork.IsMasterClient || !_inRun || character == null) return;
            RestoreOnRevive(character);
        }

        // 石化恢复 tick：按 1.5 秒间隔把石化设为目标值；达到目标、角色真死或超时即移除。
        private void TickPetrifyRestore(Character character, string id)
        {
            if (!_petrifyRestores.TryGetValue(id, out PetrifyRestore rec)) return;
            // A missing or truly dead character is removed first, so no set is ever attempted on
            // it.
            if (character == null || IsTrueDead(character))
            {
                _petrifyRestores.Remove(id);
                return;
            }
            int cur = HostApi.GetPetrify(character);
            // The restore only raises petrify: a value already at or above Target ends the entry
            // without any set.
            if (cur >= rec.Target)
            {
                if (rec.Applied > 0)
                    Plugin.Log.LogInfo($"[RollOfTheScout] {rec.Reason}：{Nick(character)} 石化已校正为 {cur}（目标 {rec.Target}）。");
                _petrifyRestores.Remove(id);
                return;
            }
            // The deadline is checked before the retry interval, so a timeout ends the entry even
            // between attempts.
            if (Time.time >= rec.Deadline)
            {
                Plugin.Log.LogWarning($"[RollOfTheScout] {rec.Reason}：{Nick(character)} 石化校正超时（当前 {cur} / 目标 {rec.Target}）。");
                _petrifyRestores.Remove(id);
                return;
            }
            if (Time.time < rec.NextCheck) return;
            // The set repeats every PetrifyRecheckDelay until a read shows the target reached.
            // Applied counts attempts, so the start is logged once and the success log appears
            // only if a set was made.
            HostApi.SetPetrify(character, rec.Target);
            rec.Applied++;
            rec.NextCheck = Time.time + PetrifyRecheckDelay;
            if (rec.Applied == 1)
                Plugin.Log.LogInfo($"[RollOfTheScout] {rec.Reason}：{Nick(character)} 石化 {cur} → 设为 {rec.Target}。");
        }

        // 自动补给：以能量饮料的瞬时效果授予加速，可选在效果结束后清除困倦。
        private void GrantSprint(Character character, string reason, bool clearDrowsyAfter = false, float clearAmount = -1f)
        {
            // A negative clearAmount selects the configured Explorer amount; -1 is passed on when
            // no drowsy clear is wanted.
            float amount = clearAmount >= 0f ? clearAmount : ModConfig.Explorer.DrowsyClearAmount.Value;
            EnqueueTransientFeed(character, "Energy Drink", reason,
                HostClassManager.TransientKind.Sprint, clearDrowsyAfter ? amount : -1f);
        }

        // 后勤·无限体力：以棒棒糖的瞬时效果授予无限体力。
        private void GrantInfiniteStamina(Character character, string reason)
        {
            // Passes -1, so no drowsy clear is attached to this effect.
            EnqueueTransientFeed(character, "Lollipop", reason,
                HostClassManager.TransientKind.InfiniteStamina, -1f);
        }

        // 登记一次效果观察：效果结束后按给定量清除困倦。
        private void RegisterEffectWatch(Character character, string reason, Affliction.AfflictionType type,
            string label, float clearAmount)
        {
            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id)) return;
            // The key pairs the ledger id with the affliction type number, so each character holds
            // at most one watch per type and a new registration replaces the old one; a character
            // with no id gets none.
            string key = id + "|" + ((int)type);
            _sprintWatches[key] = new SprintWatch
            {
                Character = character, Reason = reason, AfflictionType = type,
                EffectLabel = label, ClearDrowsyAmount = clearAmount
            };
        }

        // 每帧推进效果监听：检测效果开始与结束，结束时清除困倦。
        // 10 秒内未观察到效果生效、或生效后 180 秒仍未结束即放弃，避免监听项无限残留。
        private void UpdateSprintWatches()
        {
            if (_sprintWatches.Count == 0) return;
            float dt = Time.deltaTime;
            List<string> done = null;
            foreach (KeyValuePair<string, SprintWatch> kv in _sprintWatches)
            {
                SprintWatch w = kv.Value;
                // Elapsed first times the wait for the effect to appear. It restarts at zero when
                // the effect is seen, so it then measures the effect's running time for the end
                // timeout and the log.
                w.Elapsed += dt;
                Character ch = w.Character;
                // A destroyed character, or one without a photonView, loses its watch silently.
                if (ch == null || ch.photonView == null) { (done ??= new List<string>()).Add(kv.Key); continue; }

                bool has = HasAffliction(ch, w.AfflictionType);
                float clearAmount = w.ClearDrowsyAmount;
                string effectLabel = string.IsNullOrEmpty(w.EffectLabel) ? "加速" : w.EffectLabel;

                if (!w.Seen)
                {
                    if (has) { w.Seen = true; w.Elapsed = 0f; }
                    else if (w.Elapsed >= SprintApplyTimeout)
                    {
                        Plugin.Log.LogWarning($"[RollOfTheScout] {w.Reason}：未观察到 {Nick(ch)} 的{effectLabel}生效，跳过困倦清除。");
                        (done ??= new List<string>()).Add(kv.Key);
                    }
                }
                else if (!has)
                {
                    // Drowsy is lowered only when clearAmount is positive; with zero or -1 the
                    // watch just logs and ends.
                    if (clearAmount > 0f) HostApi.ApplyStatus(ch, CharacterAfflictions.STATUSTYPE.Drowsy, -clearAmount);
                    Plugin.Log.LogInfo($"[RollOfTheScout] {w.Reason}：{Nick(ch)} {effectLabel}结束（实测持续约 {w.Elapsed:0.#} 秒），" +
                                        $"已清除困倦 {clearAmount * 100f:0.#} 点。");
                    (done ??= new List<string>()).Add(kv.Key);
                }
                else if (w.Elapsed >= SprintEndTimeout)
                {
                    Plugin.Log.LogWarning($"[RollOfTheScout] {w.Reason}：{Nick(ch)} 的{effectLabel}监听超时（{SprintEndTimeout:0} 秒），放弃困倦清除。");
                    (done ??= new List<string>()).Add(kv.Key);
                }
            }
            if (done != null) foreach (string k in done) _sprintWatches.Remove(k);
        }

        // 通过 CharacterAfflictions.HasAfflictionType 读取角色身上是否有指定效果。
        private static bool HasAffliction(Character character, Affliction.AfflictionType type)
        {
            // Any missing reference reads as no affliction, which the watches treat as not yet
            // started or already ended.
            if (character == null || character.refs == null) return false;
            CharacterAfflictions afflictions = character.refs.afflictions;
            if (afflictions == null) return false;
            return afflictions.HasAfflictionType(type, out Affliction _);
        }

        // ===== 无限体力之后的困倦清除 =====
        // 阶段 A：等待无限体力开始 → 阶段 B：等待其结束（记录实测持续时间）→ 阶段 C：等待随后的困倦效果出现 → 阶段 D：等待其结束，最后清除困倦。
        // 超时：A 10 秒、B 180 秒、C 60 秒（均放弃清除）；D 120 秒（兜底清除）。
        private void UpdateStaminaDrowsyWatches()
        {
            if (_staminaDrowsyWatches.Count == 0) return;
            float dt = Time.deltaTime;
            // Read once per update and shared by every watch in the loop.
            float clearAmount = ModConfig.StandardBearer.StaminaDrowsyClearAmount.Value;
            List<string> done = null;
            foreach (KeyValuePair<string, StaminaDrowsyWatch> kv in _staminaDrowsyWatches)
            {
                StaminaDrowsyWatch w = kv.Value;
                w.Elapsed += dt;
                // Elapsed spans phases A and B and is reset on entering B; PhaseElapsed restarts
                // on each phase change and drives the C and D timeouts.
                w.PhaseElapsed += dt;
                Character ch = w.Character;
                if (ch == null || ch.photonView == null) { (done ??= new List<string>()).Add(kv.Key); continue; }

                string reason = string.IsNullOrEmpty(w.Reason) ? "执旗" : w.Reason;
                bool finished = false;
                switch (w.Phase)
                {
                    case StaminaDrowsyPhase.WaitStamina:     // 阶段A：等待无限体力效果开始
                        if (HasAffliction(ch, Affliction.AfflictionType.InfiniteStamina))
                        {
                            w.Phase = StaminaDrowsyPhase.WaitStaminaEnd;
                            w.Elapsed = 0f;
                            w.PhaseElapsed = 0f;
                        }
                        else if (w.Elapsed >= StaminaApplyTimeout)
                        {
                            Plugin.Log.LogWarning($"[RollOfTheScout] {reason}：未观察到 {Nick(ch)} 的无限体力生效，跳过困倦清除。");
                            finished = true;
                        }
                        break;
                    case StaminaDrowsyPhase.WaitStaminaEnd:  // 阶段B：等待无限体力结束
                        if (!HasAffliction(ch, Affliction.AfflictionType.InfiniteStamina))
                        {
                            w.Phase = StaminaDrowsyPhase.WaitDrowsyAppear;
                            w.PhaseElapsed = 0f;
                            Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(ch)} 无限体力结束（实测持续约 {w.Elapsed:0.#} 秒），开始等待其后续困倦叠加结束。");
                        }
                        else if (w.Elapsed >= StaminaEndTimeout)
                        {
                            Plugin.Log.LogWarning($"[RollOfTheScout] {reason}：{Nick(ch)} 的无限体力监听超时（{StaminaEndTimeout:0} 秒），放弃困倦清除。");
                            finished = true;
                        }
                        break;
                    case StaminaDrowsyPhase.WaitDrowsyAppear: // 阶段C：等待叠加困倦开始
                        if (HasAffliction(ch, Affliction.AfflictionType.DrowsyAffliction))
                        {
                            w.Phase = StaminaDrowsyPhase.WaitDrowsyEnd;
                            w.PhaseElapsed = 0f;
                        }
                        else if (w.PhaseElapsed >= DrowsyAppearTimeout)   // 最多等待 60 秒，超时则不清除
                            finished = true;
                        break;
                    case StaminaDrowsyPhase.WaitDrowsyEnd:   // 阶段D：等待叠加困倦结束
                        if (!HasAffliction(ch, Affliction.AfflictionType.DrowsyAffliction))
                        {
                            if (clearAmount > 0f) HostApi.ApplyStatus(ch, CharacterAfflictions.STATUSTYPE.Drowsy, -clearAmount);
                            Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(ch)} 无限体力·持续困倦结束，已清除困倦 {clearAmount * 100f:0.#} 点。");
                            finished = true;
                        }
                        else if (w.PhaseElapsed >= DrowsyEndTimeout)  // 最多 120 秒后兜底清除
                        {
                            // Unlike the other timeouts, phase D still clears drowsiness when it
                            // expires.
                            if (clearAmount > 0f) HostApi.ApplyStatus(ch, CharacterAfflictions.STATUSTYPE.Drowsy, -clearAmount);
                            Plugin.Log.LogWarning($"[RollOfTheScout] {reason}：{Nick(ch)} 的持续困倦监听超时（{DrowsyEndTimeout:0} 秒），已兜底清除困倦 {clearAmount * 100f:0.#} 点。");
                            finished = true;
                        }
                        break;
                }
                if (finished) (done ??= new List<string>()).Add(kv.Key);
            }
            if (done != null) foreach (string k in done) _staminaDrowsyWatches.Remove(k);
        }

        // 在 delay 秒后销毁生成的效果道具，避免残留。
        private static IEnumerator DestroyAfter(GameObject go, float delay)
        {
            // Runs as a coroutine, so it must be started with StartCoroutine; Unity's null check
            // skips an object already destroyed during the wait.
            yield return new WaitForSeconds(delay);
            if (go != null) PhotonNetwork.Destroy(go);
        }
    }
}
