/*
 * Host-side game logic for the mage summons, the item pools, night warmth and a periodic check of
 * who has died or revived. The summon helpers spawn networked creatures next to a character or
 * above one, then use RPCs to turn them against a chosen target. The pool builders read their
 * weights from config. PollClosedLoop runs on a throttled timer and compares each player's current
 * death and skeleton state with the `_wasDead` and `_wasSkeleton` dictionaries, which are keyed by
 * ledger id. It fires class effects on each change, then stores the new state. Leader morale works
 * in two steps: ApplyMorale records values before penalising, and RevertMorale later files entries
 * that TickMoraleReverts uses to undo them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Peak;
using Peak.Afflictions;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Zorro.Core;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        #region 反重力场（解析预制体名）

        /// <summary>
        /// Returns the cached prefab name when it is non-empty. Otherwise it scans every loaded
        /// Action_RaycastSpawnSomething for a prefab that carries AntiSphere, on itself or on a
        /// child (inactive children included), and caches that prefab's GameObject name. A failed
        /// search or an exception returns null and caches nothing, so the next call scans again.
        /// </summary>
        private static string ResolveMageAntiSpherePrefab()
        {
            if (!string.IsNullOrEmpty(_mageAntiSpherePrefab)) return _mageAntiSpherePrefab;
            try
            {
                foreach (var action in Resources.FindObjectsOfTypeAll<Action_RaycastSpawnSomething>())
                {
                    if (action == null || action.prefabToSpawn == null) continue;
                    if (action.prefabToSpawn.GetComponent<AntiSphere>() != null ||
                        action.prefabToSpawn.GetComponentInChildren<AntiSphere>(true) != null)
                    {
                        _mageAntiSpherePrefab = action.prefabToSpawn.gameObject.name;
                        Plugin.Log.LogInfo($"[RollOfTheScout] 反重力场：已解析预制体名 {_mageAntiSpherePrefab}。");
                        return _mageAntiSpherePrefab;
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[RollOfTheScout] 反重力场：预制体名解析失败：{e.Message}");
            }
            return null;
        }

        #endregion


        #region 黑魔法·虫灾：召唤甲虫

        /// <summary>
        /// The spawn height is floored at 0.5 above the target's Center, so a configured 0.2 or a
        /// negative value still gives 0.5. SpawnMagePrefab is given two candidate names. When it
        /// returns nothing the method logs and stops; otherwise a coroutine aggroes the beetle on
        /// the target.
        /// </summary>
        private void SpawnMageBeetle(Character target)
        {
            if (target == null || target.photonView == null) return;
            float above = Mathf.Max(0.5f, ModConfig.Mage.PlagueHeight.Value);
            Vector3 spawnPos = target.Center + Vector3.up * above;
            GameObject go = SpawnMagePrefab(new[] { "0_Items/Beetle", "Beetle" }, spawnPos, UnityEngine.Random.rotation);
            if (go == null)
            {
                Plugin.Log.LogWarning("[RollOfTheScout] 黑魔法·虫灾：甲虫生成失败（找不到已注册的 Beetle 预制体）。");
                return;
            }
            StartCoroutine(AggroMageBeetle(go, target));
        }

        /// <summary>
        /// First waits 0.3 s, then forces aggro four times, 0.4 s apart, at roughly 0.3, 0.7, 1.1
        /// and 1.5 s after the spawn. It stops early if the beetle or the target is destroyed, or
        /// if the target loses its PhotonView.
        /// </summary>
        private IEnumerator AggroMageBeetle(GameObject go, Character target)
        {
            yield return new WaitForSeconds(0.3f);
            for (int pass = 0; pass < 4; pass++)
            {
                if (go == null || target == null || target.photonView == null) yield break;
                ForceMageMobAggro(go, target);
                yield return new WaitForSeconds(0.4f);
            }
        }

        /// <summary>
        /// Looks for the Mob on the root first, then on any child including inactive ones. It wakes
        /// the mob, gives it a brain and raises aggroDistance to at least 40 without lowering a
        /// larger value. It then sets the forced target and refreshes the sleep state before
        /// broadcasting to all clients.
        /// </summary>
        private void ForceMageMobAggro(GameObject go, Character target)
        {
            Mob mob = go.GetComponent<Mob>() ?? go.GetComponentInChildren<Mob>(true);
            if (mob == null) return;

            mob.sleeping = false;
            mob.hasBrain = true;
            mob.aggroDistance = Mathf.Max(mob.aggroDistance, 40f);
            mob.SetForcedTarget(target);
            mob.UpdateSleeping();

            // Removes the target's owner from the static ignore table, so the beetle does not skip
            // this player because of an earlier ignore window.
            if (Beetle.playersIgnoredUntil != null && target.photonView.Owner != null)
                Beetle.playersIgnoredUntil.Remove(target.photonView.Owner);

            var pv = go.GetComponent<PhotonView>() ?? go.GetComponentInChildren<PhotonView>(true);
            if (pv == null) return;
            // The mob state goes to every client. The target RPC is sent only for a positive
            // ViewID, because clients resolve the target from that ID.
            pv.RPC("RPC_SyncMobState", RpcTarget.All, 1);
            if (target.photonView.ViewID > 0)
                pv.RPC("RPC_SyncTargetCharacter", RpcTarget.All, target.photonView.ViewID);
        }

        #endregion

        #region 黑魔法·尸变：召唤 MushroomZombie（蘑菇僵尸）

        /// <summary>
        /// Spawns on a horizontal ring around the mage at the mage's Center height, with the
        /// distance floored at 1. For example, distance 5 with circle sample (0.3, 0.4) normalises
        /// to (0.6, 0.8) and becomes an offset of (3, 0, 4).
        /// </summary>
        private void SpawnMageZombie(Character mage, float distance)
        {
            if (mage == null) return;
            float d = Mathf.Max(1f, distance);
            Vector2 c = UnityEngine.Random.insideUnitCircle;
            // A near-zero sample from insideUnitCircle cannot be normalised into a usable
            // direction, so it falls back to the +X direction.
            if (c.sqrMagnitude < 0.0001f) c = Vector2.right;
            c = c.normalized * d;
            Vector3 spawnPos = mage.Center + new Vector3(c.x, 0f, c.y);

            GameObject go = SpawnMagePrefab(
                new[] { "MushroomZombie", "MushroomZombie_Player", "0_Items/MushroomZombie" },
                spawnPos, UnityEngine.Random.rotation);

            if (go == null)
            {
                Plugin.Log.LogWarning("[RollOfTheScout] 黑魔法·尸变：僵尸生成失败（找不到已注册的 MushroomZombie 预制体）。");
                return;
            }

            MushroomZombie mz = go.GetComponent<MushroomZombie>();
            // A spawned object without MushroomZombie is destroyed over the network, so no inert
            // networked object is left behind.
            if (mz == null) { PhotonNetwork.Destroy(go); return; }
            // Clears the wake-up delay and the fall and ragdoll values, and makes the ragdoll
            // non-kinematic. The state is switched to WakingUp only after that, so the zombie
            // starts waking at once.
            mz.initialWakeUpTime = 0f;
            Character zc = go.GetComponent<Character>();
            if (zc != null)
            {
                zc.data.fallSeconds = 0f;
                zc.data.currentRagdollControll = 0f;
                zc.refs.animations.ResetForceSpeed();
                zc.refs.ragdoll.ToggleKinematic(false);
            }
            mz.currentState = MushroomZombie.State.WakingUp;
        }

        /// <summary>
        /// Uses the same ring placement as the zombie, with distance and chase time from config,
        /// each floored at 1. The scoutmaster is created as a Photon room object. An exception
        /// there is logged and aborts the spawn; otherwise a coroutine finishes the setup.
        /// </summary>
        private void SpawnMageScoutmaster(Character mage)
        {
            if (mage == null || mage.photonView == null) return;
            float d = Mathf.Max(1f, ModConfig.Mage.RevenantDistance.Value);
            float chase = Mathf.Max(1f, ModConfig.Mage.RevenantChaseTime.Value);
            Vector2 c = UnityEngine.Random.insideUnitCircle;
            if (c.sqrMagnitude < 0.0001f) c = Vector2.right;
            c = c.normalized * d;
            Vector3 spawnPos = mage.Center + new Vector3(c.x, 0f, c.y);

            GameObject go;
            try { go = PhotonNetwork.InstantiateRoomObject("Character_Scoutmaster", spawnPos, Quaternion.identity); }
            catch (Exception e) { Plugin.Log.LogWarning($"[RollOfTheScout] 黑魔法·还魂：童军领队生成失败：{e.Message}"); return; }
            if (go == null) return;
            StartCoroutine(InitMageScoutmaster(go, mage, spawnPos, chase));
        }

        private IEnumerator InitMageScoutmaster(GameObject go, Character mage, Vector3 pos, float chase)
        {
            PhotonView pv = go.GetComponent<PhotonView>();
            // Polls for a PhotonView up to 12 times, 0.25 s apart, which is about 3 s in all. It
            // stops if the object is destroyed meanwhile.
            for (int i = 0; i < 12 && pv == null; i++)
            {
                yield return new WaitForSeconds(0.25f);
                if (go == null) yield break;
                pv = go.GetComponent<PhotonView>();
            }
            if (pv == null || mage == null || mage.photonView == null) yield break;

            // Warps the scoutmaster onto the spawn position on all clients. It then sets the mage
            // as its target for the chase time, but only when the mage's ViewID is positive.
            pv.RPC("WarpPlayerRPC", RpcTarget.All, pos, false);
            if (mage.photonView.ViewID > 0)
                pv.RPC("RPCA_SetCurrentTarget", RpcTarget.All, mage.photonView.ViewID, chase);
        }

        #endregion

        #region 池构建（主机端）
        /// <summary>探险家池：绳索、登山钉、童子军饼干、锁链枪、救援钩、AntiZooka。</summary>
        private static List<WeightedItem> BuildExplorerPool()
        {
            // Each weight is read from config on every call, so a changed setting applies the next
            // time a pool is built.
            return new List<WeightedItem>
            {
                new WeightedItem("RopeSpool",         ModConfig.Explorer.RopeSpoolWeight.Value),
                new WeightedItem("ClimbingSpike",     ModConfig.Explorer.ClimbingSpikeWeight.Value),
                new WeightedItem("ScoutCookies",      ModConfig.Explorer.ScoutCookiesWeight.Value),
                new WeightedItem("ChainShooter",      ModConfig.Explorer.ChainShooterWeight.Value),
                new WeightedItem("RescueHook",        ModConfig.Explorer.RescueHookWeight.Value),
                new WeightedItem("AntiZooka",         ModConfig.Explorer.AntiZookaWeight.Value)
            };
        }

        /// <summary>医生池：绷带、医药草、急救包、万病痊愈、治疗菇。</summary>
        private static List<WeightedItem> BuildDoctorPool()
        {
            return new List<WeightedItem>
            {
                new WeightedItem("Bandages",            ModConfig.Doctor.BandagesWeight.Value),
                new WeightedItem("MedicinalRoot",       ModConfig.Doctor.MedicinalRootWeight.Value),
                new WeightedItem("FirstAidKit",         ModConfig.Doctor.FirstAidKitWeight.Value),
                new WeightedItem("Cure-All",            ModConfig.Doctor.CureAllWeight.Value),
                new WeightedItem("HealingPuffShroom",   ModConfig.Doctor.HealingPuffShroomWeight.Value)
            };
        }

        /// <summary>后勤池：背包、喷气背包。</summary>
        private static List<WeightedItem> BuildLogisticianBackpackPool()
        {
            // Same pattern as the other pools: one WeightedItem per entry, weighted from the
            // Logistician config.
            return new List<WeightedItem>
            {
                new WeightedItem("Backpack",       ModConfig.Logistician.BackpackWeight.Value),
                new WeightedItem("Jetpack",        ModConfig.Logistician.JetpackWeight.Value)
            };
        }
        #endregion

        #region 夜晚抵消寒冷（主机端）
        /// <summary>
        /// Runs every frame. While nights are cold, it gives each living player some heat every
        /// `interval` seconds. When the feature is off, the interval or amount is not positive, it
        /// is day, the night is not cold, or checkpoint 3 has been reached, it zeroes the timer and
        /// clears the log flag. The next qualifying night therefore starts counting from zero and
        /// logs again. When the DayNightManager is missing, the method returns but keeps the timer.
        /// </summary>
        private void DoNightColdOffset(List<Character> characters)
        {
            if (!ModConfig.General.NightHeatEnabled.Value) { _nightHeatTimer = 0f; _nightHeatLogged = false; return; }

            float interval = ModConfig.General.NightHeatIntervalSeconds.Value;
            float amount = ModConfig.General.NightHeatAmount.Value;
            if (interval <= 0f || amount <= 0f) { _nightHeatTimer = 0f; _nightHeatLogged = false; return; }

            DayNightManager dnm = DayNightManager.instance;
            if (dnm == null) return;

            // 白天归零；只在真正的夜晚累计。
            bool isDay = dnm.isDay >= 0.5f;
            if (isDay) { _nightHeatTimer = 0f; _nightHeatLogged = false; return; }

            // 夜晚不寒冷时不加温，计时器归零。
            if (!Ascents.isNightCold) { _nightHeatTimer = 0f; _nightHeatLogged = false; return; }

            // 到达第 3 个检查点及以后不再加温，计时器归零。
            MountainProgressHandler mph = Singleton<MountainProgressHandler>.Instance;
            // With no progress handler the warming continues; only a reached checkpoint index of 3
            // or more stops it.
            if (mph != null && mph.maxProgressPointReached >= 3) { _nightHeatTimer = 0f; _nightHeatLogged = false; return; }

            // 累计到间隔时，给所有存活玩家发一次炎热。
            _nightHeatTimer += Time.deltaTime;
            if (_nightHeatTimer < interval) return;
            // Resets to zero instead of subtracting the interval, so any overshoot is dropped.
            // With a 10 s interval and a frame that reaches 10.03 s, the next cycle still waits a
            // full 10 s.
            _nightHeatTimer = 0f;

            int n = 0;
            foreach (Character ch in characters)
            {
                // Players that are null, have no PhotonView or are dead are skipped and not
                // counted in n.
                if (ch == null || ch.photonView == null || IsDead(ch)) continue;
                HostApi.ApplyStatus(ch, CharacterAfflictions.STATUSTYPE.Hot, amount);
                n++;
            }

            // Logs only once per stretch of warming; any reset path clears the flag.
            if (!_nightHeatLogged)
            {
                _nightHeatLogged = true;
                Plugin.Log.LogInfo($"[RollOfTheScout] 夜晚抵消寒冷：夜晚（天阶 {Ascents.currentAscent}）开始，" +
                                   $"每 {interval:0.#} 秒为 {n} 名存活玩家 +{amount * 100f:0.#} 炎热。");
            }
        }
        #endregion

        #region 闭环轮询（主机端）

        /// <summary>
        /// The local functions share `characters` and the ledger, and are called only when a
        /// player's true-death state changes. The timer is floored at 0.1 s, so a PollInterval of 0
        /// still polls at most every 0.1 s. Each tick runs in this order: leader morale deaths,
        /// then per-player transitions with state updates, then morale reverts and the revert
        /// ticker, and finally the class polls that need their class to be present in the room.
        /// </summary>
        private void PollClosedLoop(List<Character> characters)
        {
            // Each Doctor takes Injury for every death unless still on cooldown. Cooldown is only
            // tracked when cd > 0 and the Doctor has an id. With cd 30 and a death at t = 100, a
            // second death at t = 120 is skipped, and the log shows 10 s left.
            void ApplyEmpathy()
            {
                float amt = ModConfig.Doctor.EmpathyDamage.Value;
                float cd = ModConfig.Doctor.EmpathyCooldown.Value;
                foreach (Character ch in characters)
                {
                    if (_ledger.GetClass(ch) != ClassType.Doctor) continue;
                    string id = _ledger.IdOf(ch);
                    if (cd > 0f && !string.IsNullOrEmpty(id) && _empathyCooldownUntil.TryGetValue(id, out float until) && Time.time < until)
                    {
                        Plugin.Log.LogInfo($"[RollOfTheScout] 共情：{Nick(ch)} 处于冷却中（剩 {until - Time.time:0.#}s），本次不再受到损伤。");
                        continue;
                    }
                    HostApi.ApplyStatus(ch, CharacterAfflictions.STATUSTYPE.Injury, amt);
                    if (cd > 0f && !string.IsNullOrEmpty(id)) _empathyCooldownUntil[id] = Time.time + cd;
                    Plugin.Log.LogInfo($"[RollOfTheScout] 共情：{Nick(ch)} 因队友死亡 +{amt} 损伤");
                }
            }

            // Lowers each Necromancer's Curse by applying a negative amount, and adds extra
            // stamina. A zero value skips that effect, but the log line is still written.
            void ApplyNecromancerDeath()
            {
                float reduce = ModConfig.Necromancer.DeathCurseReduce.Value;
                float stam = ModConfig.Necromancer.DeathExtraStamina.Value;
                foreach (Character nc in characters)
                {
                    if (_ledger.GetClass(nc) != ClassType.Necromancer) continue;
                    if (reduce != 0f) HostApi.ApplyStatus(nc, CharacterAfflictions.STATUSTYPE.Curse, -reduce);
                    if (stam != 0f) HostApi.BoostExtraStamina(nc, stam);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 亡灵：{Nick(nc)} 因有玩家死亡 诅咒-{reduce * 100f:0.#}、额外体力+{stam * 100f:0.#}");
                }
            }

            // Does nothing when the dead player was or is a skeleton. The cooldown is set before
            // Petrify is applied, and Firefighters without an id are skipped because no cooldown
            // could be kept for them.
            void ApplyFirefighterDuty(bool wasSkeleton)
            {
                if (wasSkeleton) return; // 骷髅自身死亡不触发
                float petr = ModConfig.Firefighter.DutyPetrify.Value;
                if (petr <= 0f) return;
                float cd = ModConfig.Firefighter.DutyCooldownSeconds.Value;
                foreach (Character f in characters)
                {
                    if (_ledger.GetClass(f) != ClassType.Firefighter) continue;
                    string id = _ledger.IdOf(f);
                    if (string.IsNullOrEmpty(id)) continue;
                    if (cd > 0f && _dutyCooldownUntil.TryGetValue(id, out float until) && Time.time < until) continue;
                    if (cd > 0f) _dutyCooldownUntil[id] = Time.time + cd;
                    HostApi.ApplyStatus(f, CharacterAfflictions.STATUSTYPE.Petrify, petr);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 尽职尽责：{Nick(f)} 因有人类玩家死亡 石化+{petr * 100f:0.#}");
                }
            }

            // A skeleton revive and a human revive use separate config values, and either may be
            // negative. The sign format logs 0.1 as +10 and -0.05 as -5.
            void ApplyNecromancerRevive(bool asSkeleton)
            {
                float pen = asSkeleton ? ModConfig.Necromancer.ReviveSkeletonCurse.Value : ModConfig.Necromancer.ReviveHumanCurse.Value;
                if (pen == 0f) return;
                foreach (Character nc in characters)
                {
                    if (_ledger.GetClass(nc) != ClassType.Necromancer) continue;
                    HostApi.ApplyStatus(nc, CharacterAfflictions.STATUSTYPE.Curse, pen);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 亡灵：{Nick(nc)} 因有玩家复活为{(asSkeleton ? "骷髅" : "人类")} 诅咒{pen * 100f:+0.#;-0.#;0}");
                }
            }

            void ApplyMilesDeath()
            {
                // Injury on death applies only after MilesRuleZeroUnlocked returns true.
                if (!MilesRuleZeroUnlocked()) return;
                float amt = ModConfig.MilesSoul.RuleZeroDeathInjury.Value;
                if (amt <= 0f) return;
                foreach (Character m in characters)
                {
                    if (_ledger.GetClass(m) != ClassType.MilesSoul) continue;
                    HostApi.ApplyStatus(m, CharacterAfflictions.STATUSTYPE.Injury, amt);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 零号守则：{Nick(m)} 因有玩家死亡 损伤+{amt * 100f:0.#}");
                }
            }

            _pollTimer += Time.deltaTime;
            float interval = Mathf.Max(0.1f, ModConfig.General.PollInterval.Value);
            if (_pollTimer < interval) return;
            _pollTimer = 0f;

            // Class presence is checked once per tick, and each local effect runs only when its
            // class exists in the room.
            bool hasDoctor = _ledger.HasClassInRoom(ClassType.Doctor);
            bool hasNecromancer = _ledger.HasClassInRoom(ClassType.Necromancer);
            bool hasFirefighter = _ledger.HasClassInRoom(ClassType.Firefighter);
            bool hasM = _ledger.HasClassInRoom(ClassType.M);
            bool hasGunner = _ledger.HasClassInRoom(ClassType.Gunner);
            bool hasMilesSoul = _ledger.HasClassInRoom(ClassType.MilesSoul);
            bool hasAstronaut = _ledger.HasClassInRoom(ClassType.Astronaut);

            // 士气：领袖死亡时施罚，复活时回退。
            List<Character> moraleDeaths = null;   // 本轮领袖转入死亡 → 收罚
            List<Character> moraleRevives = null;   // 本轮领袖由死转生 → 回退
            // Looks only at Leaders that already have an entry in `_wasDead`. It must run before
            // the main loop below overwrites `_wasDead` with this tick's state, or the change
            // would be lost.
            foreach (Character ch in characters)
            {
                PhotonView pv0 = ch.photonView;
                if (pv0 == null || pv0.Owner == null) continue;
                string id = _ledger.IdOf(ch);
                if (string.IsNullOrEmpty(id) || !_wasDead.TryGetValue(id, out bool wasDeadPrev)) continue;
                if (_ledger.GetClass(ch) != ClassType.Leader) continue;  // 只看领袖
                bool nowDead = IsTrueDead(ch);
                if (!wasDeadPrev && nowDead) { moraleDeaths ??= new List<Character>(); moraleDeaths.Add(ch); }
                else if (wasDeadPrev && !nowDead) { moraleRevives ??= new List<Character>(); moraleRevives.Add(ch); }
            }
            // Penalties for a leader's death are applied before the per-player loop. Reverts for
            // revived leaders wait until after it.
            if (moraleDeaths != null) foreach (Character l in moraleDeaths) ApplyMorale(l);

            foreach (Character ch in characters)
            {
                PhotonView pv = ch.photonView;
                if (pv == null || pv.Owner == null) continue;
                string id = _ledger.IdOf(ch);
                if (string.IsNullOrEmpty(id)) continue;

                // 真死亡（不含昏迷）的切换：死亡时触发各职业效果，复活时处理亡灵诅咒与恢复。
                bool trueDead = IsTrueDead(ch);
                // A missing entry counts as not dead and not a skeleton.
                bool trueWasDead = _wasDead.TryGetValue(id, out bool tw) && tw;
                bool isSkel = IsSkeleton(ch);
                bool wasSkel = _wasSkeleton.TryGetValue(id, out bool ws) && ws;
                // A player seen for the first time only has the state recorded, so a player who
                // joins already dead fires no death effects.
                if (_wasDead.ContainsKey(id))
                {
                    if (!trueWasDead && trueDead)
                    {
                        if (hasDoctor) ApplyEmpathy();
                        if (hasNecromancer) ApplyNecromancerDeath();
                        // Passes whether the player was or is a skeleton, so a skeleton's death
                        // does not trigger Firefighter duty.
                        if (hasFirefighter) ApplyFirefighterDuty(wasSkel || isSkel);
                        if (hasMilesSoul) ApplyMilesDeath();
                        if (_ledger.GetClass(ch) == ClassType.Qu) SpawnQuCookedWorm(ch);
                        CaptureOnDeath(ch, "死亡记录");
                    }
                    else if (trueWasDead && !trueDead)
                    {
                        bool skeletonRevive = isSkel;
                        bool firstHumanRevive = false;
                        // HashSet.Add returns true only on the first human revive for an id. That
                        // revive is exempt from the Necromancer curse; every skeleton revive and
                        // each later human revive is charged. The id is recorded even when no
                        // Necromancer is present, so the exemption is used up either way.
                        if (!skeletonRevive) firstHumanRevive = _necromancerFirstHumanRevive.Add(id);
                        if (hasNecromancer)
                        {
                            if (firstHumanRevive)
                                Plugin.Log.LogInfo($"[RollOfTheScout] 亡灵：{Nick(ch)} 本局首次复活为人类，不计入死灵法师诅咒增加。");
                            else
                                ApplyNecromancerRevive(skeletonRevive);
                        }
                        RestoreOnRevive(ch);
                    }
                }
                // State is stored after the transition checks so the next tick compares against
                // this one.
                _wasDead[id] = trueDead;
                _wasSkeleton[id] = isSkel;
                TickPetrifyRestore(ch, id);
                TickInitialCurseGrant(ch, id);
            }

            // Uses the `_moraleTargets` recorded by ApplyMorale. TickMoraleReverts then works
            // through the pending revert entries.
            if (moraleRevives != null) foreach (Character l in moraleRevives) RevertMorale(l);
            TickMoraleReverts();
            // 享受：房间里有 M 职业才生效。
            if (hasM) PollSuffer(characters);
            // 炸弹枪：整个房间里有炸弹枪手才生效。
            if (hasGunner) PollGunnerInjury(characters);
            // 航空航天员：整个房间里有「航空航天员」才生效。
            if (hasAstronaut) PollAstronautExtraStatus(characters);
        }

        /// <summary>
        /// Returns true as soon as one of the listed statuses exceeds StatusPresenceEpsilon. A null
        /// character or a null array gives false.
        /// </summary>
        private static bool HasAnyStatus(Character character, CharacterAfflictions.STATUSTYPE[] types)
        {
            if (character == null || types == null) return false;
            for (int i = 0; i < types.Length; i++)
                if (HostApi.GetStatus(character, types[i]) > StatusPresenceEpsilon) return true;
            return false;
        }

        /// <summary>
        /// Keeps one snapshot array per player id and updates it in place, even for players who are
        /// not M. A player who becomes M therefore gains nothing from rises that came earlier. A
        /// first sighting, or an array of the wrong length, only records values.
        /// </summary>
        private void PollSuffer(List<Character> characters)
        {
            float mul = ModConfig.M.SufferMultiplier.Value;
            foreach (Character ch in characters)
            {
                string id = _ledger.IdOf(ch);
                if (string.IsNullOrEmpty(id)) continue;
                bool isM = _ledger.GetClass(ch) == ClassType.M;
                if (!_sufferSnapshot.TryGetValue(id, out float[] prevSnap) || prevSnap == null || prevSnap.Length != SufferTypes.Length)
                {
                    prevSnap = new float[SufferTypes.Length];
                    for (int i = 0; i < SufferTypes.Length; i++) prevSnap[i] = HostApi.GetStatus(ch, SufferTypes[i]);
                    _sufferSnapshot[id] = prevSnap;
                    continue;
                }
                float rise = 0f;
                for (int i = 0; i < SufferTypes.Length; i++)
                {
                    float cur = HostApi.GetStatus(ch, SufferTypes[i]);
                    float delta = cur - prevSnap[i];
                    // Only rises are added up; falls still update the snapshot. With multiplier
                    // 0.5, rises of 0.1 and 0.2 and a fall of 0.3 give a total rise of 0.3, so the
                    // player gets 0.15 extra stamina, logged as +15.
                    if (delta > 0f) rise += delta;
                    prevSnap[i] = cur;
                }
                if (isM && mul > 0f && rise > 0f)
                {
                    float add = rise * mul;
                    HostApi.BoostExtraStamina(ch, add);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 享受：{Nick(ch)} 受到负面状态 额外体力+{add * 100f:0.#}");
                }
            }
        }

        /// <summary>
        /// Allowed once per id per round, and only while the player is fully passed out and not
        /// truly dead. The id is marked as used before statuses are cleared. Later attempts while
        /// passed out log the skip once per id through `_unbrokenSkipLogged`.
        /// </summary>
        private void TryUnbroken(Character explorer, string id)
        {
            if (_unbrokenUsed.Contains(id))
            {
                if (explorer.data != null && explorer.data.fullyPassedOut && !explorer.data.dead)
                {
                    if (_unbrokenSkipLogged.Add(id))
                        Plugin.Log.LogInfo($"[RollOfTheScout] 不屈：{Nick(explorer)} 本局已用过，不再触发（[{id}]）。");
                }
                return;
            }
            CharacterData data = explorer.data;
            if (data == null) return;
            if (data.dead) return;                 // 真死亡不触发
            if (!data.fullyPassedOut) return;       // 只在昏厥时触发

            _unbrokenUsed.Add(id);
            HostApi.ClearAllNegativeStatuses(explorer);
            Plugin.Log.LogInfo($"[RollOfTheScout] 不屈：{Nick(explorer)} 昏迷 → 已清除全部负面状态（本局限一次，已用掉，[{id}]）；" +
                               $"本局已用掉不屈的玩家数：{_unbrokenUsed.Count}。");
        }

        /// <summary>
        /// Clears the previous morale records first, so only the latest leader death's targets and
        /// saved values are kept. Every active, living non-leader with an id has Curse and Petrify
        /// recorded before the penalties, but only when that penalty is positive. The player then
        /// takes Curse, extra stamina and Petrify and is granted the morale sprint. Extra stamina
        /// is not recorded.
        /// </summary>
        private void ApplyMorale(Character leader)
        {
            float curse = ModConfig.Leader.MoraleCurseAmount.Value;
            float ex = ModConfig.Leader.MoraleExtraStamina.Value;
            float petr = ModConfig.Leader.MoralePetrifyAmount.Value;
            _moraleTargets.Clear();
            _moraleCurseBefore.Clear();
            _moralePetrifyBefore.Clear();
            foreach (Character ch in HostApi.GetActiveCharacters())
            {
                if (ch == leader) continue;
                if (IsDead(ch)) continue;
                string id = _ledger.IdOf(ch);
                if (string.IsNullOrEmpty(id)) continue;
                if (curse > 0f) _moraleCurseBefore[id] = HostApi.GetStatus(ch, CharacterAfflictions.STATUSTYPE.Curse);
                if (petr > 0f) _moralePetrifyBefore[id] = HostApi.GetPetrify(ch);
                if (curse > 0f) HostApi.ApplyStatus(ch, CharacterAfflictions.STATUSTYPE.Curse, curse);
                if (ex != 0f) HostApi.BoostExtraStamina(ch, ex);
                if (petr > 0f) HostApi.ApplyStatus(ch, CharacterAfflictions.STATUSTYPE.Petrify, petr);
                GrantSprint(ch, "士气", true, -1f);
                _moraleTargets.Add(id);
            }
            Plugin.Log.LogInfo($"[RollOfTheScout] 士气：领袖 {Nick(leader)} 死亡，{_moraleTargets.Count} 名存活玩家受罚。");
        }

        /// <summary>
        /// Does nothing when no targets are recorded. Petrify is converted to whole percent, so
        /// 0.15 becomes 15. Each current target with a saved value gets a MoraleRevert entry. If an
        /// entry already exists, the new penalties are added to it while the original before values
        /// are kept, and the check time and deadline are restarted.
        /// </summary>
        private void RevertMorale(Character leader)
        {
            if (_moraleTargets.Count == 0) return;
            float curse = ModConfig.Leader.MoraleCurseAmount.Value;
            float petr = ModConfig.Leader.MoralePetrifyAmount.Value;
            int petrPct = Mathf.RoundToInt(petr * 100f);
            float now = Time.time;
            int reverted = 0;
            foreach (Character ch in HostApi.GetActiveCharacters())
            {
                string id = _ledger.IdOf(ch);
                if (string.IsNullOrEmpty(id) || !_moraleTargets.Contains(id)) continue;
                float curseBefore = 0f;
                int petrifyBefore = 0;
                float cursePenalty = 0f;
                int petrifyPenalty = 0;
                if (curse > 0f && _moraleCurseBefore.TryGetValue(id, out curseBefore)) cursePenalty = curse;
                if (petr > 0f && _moralePetrifyBefore.TryGetValue(id, out petrifyBefore)) petrifyPenalty = petrPct;
                // A player with no saved curse or petrify value has nothing to undo.
                if (cursePenalty <= 0f && petrifyPenalty <= 0) continue;
                if (_moraleReverts.TryGetValue(id, out MoraleRevert ex))
                {
                    ex.Target = ch;
                    ex.CursePenalty += cursePenalty;
                    ex.PetrifyPenalty += petrifyPenalty;
                    ex.NextCheck = now;
                    ex.Deadline = now + MoraleRevertTimeout;
                }
                else
                {
                    _moraleReverts[id] = new MoraleRevert
                    {
                        Target = ch,
                        CurseBefore = curseBefore,
                        CursePenalty = cursePenalty,
                        PetrifyBefore = petrifyBefore,
                        PetrifyPenalty = petrifyPenalty,
                        NextCheck = now,
                        Deadline = now + MoraleRevertTimeout
                    };
                }
                reverted++;
            }
            Plugin.Log.LogInfo($"[RollOfTheScout] 士气：领袖 {Nick(leader)} 复活，为 {reverted} 名玩家登记回退" +
                               $"（诅咒 -{curse * 100f:0.#}/人、石化 -{petrPct}/人；远端同步延迟时会在后续轮次补齐）。");
            // Clearing here means that a second revive with no new leader death adds no more
            // reverts.
            _moraleTargets.Clear();
            _moraleCurseBefore.Clear();
            _moralePetrifyBefore.Clear();
        }

        #endregion
    }
}
