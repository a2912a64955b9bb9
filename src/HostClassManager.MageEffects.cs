/*
 * Runs the mage class's two kinds of magic through Photon: scroll effects, where one weighted pick
 * fires once, and black-magic effects, which run as a chain. ApplyMageHumanEffect and
 * ApplyMageSkeletonChainStep filter a weighted pool and pick one effect name. A switch then sends
 * that name to a DoMage* routine. Each routine reads its numbers from ModConfig.Mage when it fires
 * and acts on characters near the mage through HostApi, RPCs or network-instantiated prefabs.
 * Chain steps share one Used list across the MagePending records they put into _magePending.
 * Cleanse, heal and anti-gravity add MageContinuous records to _mageContinuous and do not act
 * right away.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Zorro.Core;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        /// <summary>
        /// Runs one step of a black-magic chain. It picks an effect not yet used in this chain,
        /// applies it, and may queue the next step with the same Used list. Every effect can
        /// therefore fire at most once per chain. The chain ends when the mage is gone or dead,
        /// when no candidate is left, or when the continuation roll fails.
        /// </summary>
        private void ApplyMageSkeletonChainStep(MagePending pending)
        {
            Character character = pending.Mage;
            // Returning here queues no follow-up, so a missing or dead mage ends the chain at this
            // step.
            if (character == null || character.photonView == null || IsDead(character))
            {
                return;
            }
            
            // 骷髅法术池副本，剔除权重 <= 0 的项，以及本次连锁已经触发过的效果，得到本次候选权重池。
            List<WeightedItem> pool = BuildMageSkeletonPool();
            pool.RemoveAll(w => w.Weight <= 0);
            if (pending.Used != null && pending.Used.Count > 0)
            {
                // Used holds the strings returned by WeightedPicker.Pick and is matched against
                // PrefabName. The exclusion therefore depends on the picker returning PrefabName
                // values.
                pool.RemoveAll(w => pending.Used.Contains(w.PrefabName));
            }
            if (pool.Count == 0)
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 黑魔法：" + Nick(character) + " 无更多可触发效果，连锁结束。");
                return;
            }
            
            // 本节点按 ModConfig 权重加权随机挑出的 Effect 名称。
            string effect = WeightedPicker.Pick(pool);
            // An empty pick ends the chain before anything is recorded or queued.
            if (string.IsNullOrEmpty(effect))
            {
                return;
            }
            // Used is created lazily on the first step. The same list object is handed to the next
            // MagePending, so later steps see every name added here.
            if (pending.Used == null) pending.Used = new List<string>();
            pending.Used.Add(effect);
            // The step number starts at 1: the first effect logs as 1 and the third as 3.
            int order = pending.Used.Count;
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法：{0} 触发第 {1} 个效果【{2}】。", Nick(character), order, effect));
            if (ModConfig.General.MageEffectNotify.Value)
            {
                ShowToast(string.Format("法师·黑魔法：{0} 触发第 {1} 个【{2}】", Nick(character), order, effect));
            }
            // The effect is applied before the continuation roll, so the final step of a chain
            // still fires.
            ApplyMageSkeletonEffect(character, effect);
            
            // ChainChance 概率 0 到 1，继续连锁的概率。
            float chain = Mathf.Clamp01(ModConfig.Mage.ChainChance.Value);
            // A ChainChance of 0 turns chaining off. Config values above 1 are clamped to 1, so
            // nearly every roll continues and the chain ends only when the pool runs out. With
            // 0.4, roughly 40% of steps queue a follow-up.
            if (chain > 0f && UnityEngine.Random.value < chain)
            {
                // A negative interval is clamped to 0, which makes the next step due at once.
                // ApplyAt is measured in scaled game time from Time.time.
                float interval = Mathf.Max(0f, ModConfig.Mage.ChainIntervalSeconds.Value);
                // Skeleton = true marks the follow-up as a black-magic step. Used is assigned by
                // reference, so the chain's exclusions carry over.
                _magePending.Add(new MagePending
                {
                    Mage = character,
                    ApplyAt = Time.time + interval,
                    Skeleton = true,
                    Used = pending.Used
                });
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法：{0} 判定继续连锁（概率 {1:0.#}%），{2:0.#} 秒后触发下一个。",
                    Nick(character), chain * 100f, interval));
            }
            else
            {
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法：{0} 连锁结束（本次共触发 {1} 个效果）。", Nick(character), order));
            }
        }
        /// <summary>
        /// Makes one weighted pick from the scroll pool, with no chaining and no exclusion of
        /// earlier picks. A missing or dead mage does nothing.
        /// </summary>
        private void ApplyMageHumanEffect(Character mage)
        {
            if (mage == null || mage.photonView == null)
            {
                return;
            }

            if (IsDead(mage))
            {
                return; // 已死亡，不发动魔法卷轴
            }

            List<WeightedItem> pool = BuildMageHumanPool();
            // A weight of zero or below disables that effect. If every weight is disabled, the
            // method only logs a warning.
            pool.RemoveAll(w => w.Weight <= 0);
            if (pool.Count == 0)
            {
                Plugin.Log.LogWarning("[RollOfTheScout] 魔法卷轴：9 种效果权重全为 0，本次不触发任何效果。");
                return;
            }
            string effect = WeightedPicker.Pick(pool);
            Plugin.Log.LogInfo("[RollOfTheScout] 魔法卷轴：" + Nick(mage) + " 触发【" + effect + "】。");
            if (ModConfig.General.MageEffectNotify.Value)
            {
                ShowToast("法师·魔法卷轴：" + Nick(mage) + " 触发【" + effect + "】");
            }

            // The picked name must match one of the case labels exactly. Any other string is still
            // logged and toasted, but then does nothing.
            switch (effect)
            {
                case "强化": DoMageBuff(mage); break;
                case "激化": DoMageStamina(mage); break;
                case "固化": DoMageInvincible(mage); break;
                case "点化": DoMageEnlighten(mage); break;
                case "净化": DoMageCleanse(mage); break;
                case "治愈": DoMageHeal(mage); break;
                case "反重": DoMageAntiGrav(mage); break;
                case "传送": DoMageTeleport(mage); break;
                case "苏生": DoMageRevive(mage); break;
            }
        }
        
        // 【魔法卷轴】全局加速：radius 内的所有玩家获得加速。
        private void DoMageBuff(Character mage)
        {
            // The radius is read from config when the effect fires and is centred on the mage's
            // current Center.
            float radius = ModConfig.Mage.BuffRadius.Value;
            int count = 0;
            // The mage is not filtered out here, unlike in DoMageEnlighten, so the mage benefits
            // if the radius query returns it.
            foreach (Character target in HostApi.GetCharactersInRadius(mage.Center, radius))
            {
                if (target == null || target.photonView == null || IsDead(target))
                {
                    continue;
                }
                GrantSprint(target, "魔法卷轴·强化", true, -1f);
                // count includes only targets that passed the null, photonView and death checks,
                // so the log shows how many were actually affected.
                count++;
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·强化：{0} 为半径 {1:0.#} 米内 {2} 名玩家施加加速。",
                Nick(mage), radius, count));
        }

        // 【魔法卷轴】全局体力：radius 内的所有玩家无限体力。
        private void DoMageStamina(Character mage)
        {
            float radius = ModConfig.Mage.StaminaRadius.Value;
            int count = 0;
            foreach (Character target in HostApi.GetCharactersInRadius(mage.Center, radius))
            {
                if (target == null || target.photonView == null || IsDead(target))
                {
                    continue;
                }
                // GrantInfiniteStamina receives the label text together with the target, so each
                // grant is tagged with the scroll effect that caused it.
                GrantInfiniteStamina(target, "魔法卷轴·激化");
                count++;
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·激化：{0} 为半径 {1:0.#} 米内 {2} 名玩家施加无限体力。",
                Nick(mage), radius, count));
        }

        // 【魔法卷轴】全局不死：radius 内的所有玩家无法受到伤害。
        private void DoMageInvincible(Character mage)
        {
            float radius = ModConfig.Mage.InvincibleRadius.Value;
            int count = 0;
            foreach (Character target in HostApi.GetCharactersInRadius(mage.Center, radius))
            {
                if (target == null || target.photonView == null || IsDead(target))
                {
                    continue;
                }
                // Invincibility is delivered by feeding each target the transient item
                // "FortifiedMilk", so the protection is whatever that item does.
                FeedTransientItem(target, "FortifiedMilk", "魔法卷轴·固化");
                count++;
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·固化：{0} 为半径 {1:0.#} 米内 {2} 名玩家施加无敌。",
                Nick(mage), radius, count));
        }

        // 【魔法卷轴】全局点化：radius 内的除自己外的所有玩家【额外体力 + EnlightenStamina】。
        private void DoMageEnlighten(Character mage)
        {
            float radius = ModConfig.Mage.EnlightenRadius.Value;
            // The bonus is added directly to the target's extra stamina, so negative config values
            // are applied as they are.
            float add = ModConfig.Mage.EnlightenStamina.Value;
            // A zero bonus skips the whole effect, including the log line.
            if (add == 0f)
            {
                return;
            }
            int count = 0;
            foreach (Character target in HostApi.GetCharactersInRadius(mage.Center, radius))
            {
                // This is the only scroll effect that excludes the mage.
                if (target == null || target.photonView == null || target == mage || IsDead(target))
                {
                    continue; // 不对自己生效
                }
                HostApi.BoostExtraStamina(target, add);
                count++;
            }
            // Values are multiplied by 100 for display: a bonus of 0.25 logs as +25.
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·点化：{0} 为半径 {1:0.#} 米内 {2} 名玩家额外体力+{3:0.#}。",
                Nick(mage), radius, count, add * 100f));
        }

        // 【魔法卷轴】全局净化：radius 内的所有玩家（含自己）在持续时间内中毒减少。
        private void DoMageCleanse(Character mage)
        {
            float duration = ModConfig.Mage.CleanseDuration.Value;
            float perSecond = ModConfig.Mage.CleansePerSecond.Value;
            // Both values must be positive, or nothing is registered. Nothing happens immediately
            // here; a MageContinuous record carries the effect.
            if (duration <= 0f || perSecond <= 0f)
            {
                return; // 未配置，不生效
            }
            // NextTickAt = Time.time makes the first tick due at once, and EndAt bounds the
            // record. With CleanseDuration 10 and CleansePerSecond 0.05, the record spans ten
            // seconds with Amount 0.05 at a one-second interval. The radius is copied into the
            // record now, so later config changes do not alter a running cleanse.
            _mageContinuous.Add(new MageContinuous
            {
                Mage = mage, Kind = "净化",
                Radius = ModConfig.Mage.CleanseRadius.Value, IncludeSelf = true,
                Amount = perSecond, Interval = 1f,
                NextTickAt = Time.time, EndAt = Time.time + duration
            });
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·净化：{0} 触发持续 {1:0.#} 秒的净化（每秒 -{2:0.#}）。",
                Nick(mage), duration, perSecond * 100f));
        }

        // 【魔法卷轴】全局治愈：radius 内的所有玩家（含自己）在持续时间内伤口恢复。
        private void DoMageHeal(Character mage)
        {
            float duration = ModConfig.Mage.HealDuration.Value;
            float perSecond = ModConfig.Mage.HealPerSecond.Value;
            // Same gate as cleanse. The Kind text is what separates this record from a cleanse
            // record that has the same shape.
            if (duration <= 0f || perSecond <= 0f)
            {
                return; // 未配置，不生效
            }
            // Heal ticks use a fixed one-second interval. Only the amount, duration and radius
            // come from config.
            _mageContinuous.Add(new MageContinuous
            {
                Mage = mage, Kind = "治愈",
                Radius = ModConfig.Mage.HealRadius.Value, IncludeSelf = true,
                Amount = perSecond, Interval = 1f,
                NextTickAt = Time.time, EndAt = Time.time + duration
            });
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·治愈：{0} 触发持续 {1:0.#} 秒的治愈（每秒 -{2:0.#}）。",
                Nick(mage), duration, perSecond * 100f));
        }

        // 【魔法卷轴】全局反重：radius 内的所有玩家（含自己）周围定时生成反重力场。
        private void DoMageAntiGrav(Character mage)
        {
            float duration = ModConfig.Mage.AntiGravDuration.Value;
            float interval = ModConfig.Mage.AntiGravInterval.Value;
            string pref = ModConfig.Mage.AntiGravPrefab.Value;
            // Unlike cleanse and heal, the tick interval comes from config and a prefab name is
            // required. Amount is left at its default because each tick spawns Item and does not
            // apply a number.
            if (duration <= 0f || interval <= 0f || string.IsNullOrEmpty(pref))
            {
                return; // 未配置，不生效
            }
            // The prefab name is stored in Item now, so changing AntiGravPrefab later does not
            // affect a running record.
            _mageContinuous.Add(new MageContinuous
            {
                Mage = mage, Kind = "反重",
                Radius = ModConfig.Mage.AntiGravRadius.Value, IncludeSelf = true,
                Interval = interval, Item = pref,
                NextTickAt = Time.time, EndAt = Time.time + duration
            });
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·反重：{0} 触发持续 {1:0.#} 秒、每 {2:0.#} 秒生成反重力场（{3}）。",
                Nick(mage), duration, interval, pref));
        }
        
        // 【魔法卷轴】传送：radius 内的所有玩家（含自己）传送至除自己外、距离自己至少 TeleportMinDistance 米的随机一名玩家处。
        private void DoMageTeleport(Character mage)
        {
            float radius = ModConfig.Mage.TeleportRadius.Value;
            float minDist = ModConfig.Mage.TeleportMinDistance.Value;
            // The destination is chosen from all active characters, not just those inside the
            // radius. If nobody is farther than minDist, nobody moves.
            Character dest = PickRandomFarPlayer(mage, minDist);
            if (dest == null)
            {
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·传送：{0} 附近没有 {1:0.#} 米外的玩家，本次不传送。",
                    Nick(mage), minDist));
                return;
            }
            // The destination is captured once before any warp, so every target lands on the same
            // point. If dest is itself inside the radius, it is warped onto its own position.
            Vector3 destPos = dest.Center;
            // 半径内玩家一律传送至同一目标点。
            int count = 0;
            foreach (Character target in HostApi.GetCharactersInRadius(mage.Center, radius))
            {
                if (target == null || target.photonView == null || IsDead(target))
                {
                    continue;
                }
                // The warp is sent to all clients, so every peer moves the character.
                target.photonView.RPC("WarpPlayerRPC", RpcTarget.All, destPos, true);
                count++;
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·传送：{0} 将半径 {1:0.#} 米内 {2} 名玩家传送至 {3} 处。",
                Nick(mage), radius, count, Nick(dest)));
        }
        
        // 【魔法卷轴】苏生：随机复活一名已死亡的玩家至法师附近；
        // 若没有可复活的玩家，则清除自身全部负面状态。
        private void DoMageRevive(Character mage)
        {
            // Revives only characters that CollectRevivable reports as dead. With none, the mage's
            // own negative statuses are cleared.
            List<Character> revivable = CollectRevivable(mage);
            if (revivable.Count == 0)
            {
                HostApi.ClearAllNegativeStatuses(mage);
                Plugin.Log.LogInfo("[RollOfTheScout] 魔法卷轴·苏生：" + Nick(mage) + " 没有可复活的玩家，改为清除自身全部负面状态（不屈）。");
                return;
            }
            // The integer Random.Range excludes its upper bound, so each index from 0 to Count-1
            // is equally likely.
            Character target = revivable[UnityEngine.Random.Range(0, revivable.Count)];
            ReviveNear(mage, target, false);
            Plugin.Log.LogInfo("[RollOfTheScout] 魔法卷轴·苏生：" + Nick(mage) + " 复活了 " + Nick(target) + "。");
        }

        /// <summary>
        /// Dispatches a black-magic name. An unknown name does nothing here, but the chain step has
        /// already added it to Used.
        /// </summary>
        private void ApplyMageSkeletonEffect(Character mage, string effect)
        {
            switch (effect)
            {
                case "血祭": DoMageBlood(mage); break;
                case "献祭": DoMageSacrifice(mage); break;
                case "易位": DoMageSwap(mage); break;
                case "天灾": DoMageDisaster(mage); break;
                case "虫灾": DoMagePlague(mage); break;
                case "尸变": DoMageCorpse(mage); break;
                case "还魂": DoMageRevenant(mage); break;
                case "反噬": DoMageBacklash(mage); break;
            }
        }
        
        // 【黑魔法】血祭：半径内所有存活人类玩家受到 BloodInjury 伤害、获得 BloodStamina 额外体力与加速；
        // 自己按受影响人数叠加诅咒与额外体力，并获得加速与强化奶效果。
        private void DoMageBlood(Character mage)
        {
            // Skeletons are neither hurt nor counted. Only living non-skeleton characters feed the
            // mage's per-target bonuses.
            float radius = ModConfig.Mage.BloodRadius.Value;
            float injury = ModConfig.Mage.BloodInjury.Value;
            float stamina = ModConfig.Mage.BloodStamina.Value;
            int count = 0;
            foreach (Character target in HostApi.GetCharactersInRadius(mage.Center, radius))
            {
                if (target == null || target.photonView == null || IsSkeleton(target) || IsDead(target))
                {
                    continue; // 骷髅不受影响，也不计入
                }
                // Zero values skip the status or stamina call, but every counted target still gets
                // sprint.
                if (injury != 0f)
                {
                    HostApi.ApplyStatus(target, CharacterAfflictions.STATUSTYPE.Injury, injury);
                }
                if (stamina != 0f)
                {
                    HostApi.BoostExtraStamina(target, stamina);
                }
                GrantSprint(target, "黑魔法·血祭", false, -1f);
                count++;
            }
            // (受影响人数 × 单次数值) 加到自己身上：诅咒、体力。
            float cursePenalty = ModConfig.Mage.BloodSelfCursePerTarget.Value * count;
            float staminaBoost = ModConfig.Mage.BloodSelfStaminaPerTarget.Value * count;
            if (cursePenalty != 0f)
            {
                HostApi.ApplyStatus(mage, CharacterAfflictions.STATUSTYPE.Curse, cursePenalty);
            }
            if (staminaBoost != 0f)
            {
                HostApi.BoostExtraStamina(mage, staminaBoost);
            }
            GrantSprint(mage, "黑魔法·血祭", false, -1f);
            FeedTransientItem(mage, "FortifiedMilk", "黑魔法·血祭");
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法·血祭：{0} 影响 {1} 名人类玩家，自身诅咒+{2:0.#}、体力+{3:0.#}。",
                Nick(mage), count, cursePenalty * 100f, staminaBoost * 100f));
        }

        // 【黑魔法】献祭：在 SacrificeRadius 内随机选一名玩家（除自己外）食用 SacrificeItem；
        // 自己获得加速、无限体力、强化奶效果与 SacrificeSelfCurse 诅咒。
        private void DoMageSacrifice(Character mage)
        {
            float radius = ModConfig.Mage.SacrificeRadius.Value;
            string food = ModConfig.Mage.SacrificeItem.Value;
            float selfCurse = ModConfig.Mage.SacrificeSelfCurse.Value;

            // Candidates exclude the mage and the dead. Skeletons are not excluded here, unlike in
            // blood and corpse.
            List<Character> candidates = new List<Character>();
            foreach (Character target in HostApi.GetCharactersInRadius(mage.Center, radius))
            {
                if (target == null || target.photonView == null || target == mage || IsDead(target))
                {
                    continue;
                }
                candidates.Add(target);
            }
            // An empty SacrificeItem takes the same branch as having no candidates, so its log
            // reports no targets even when some exist.
            if (candidates.Count > 0 && !string.IsNullOrEmpty(food))
            {
                Character victim = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                FeedTransientItem(victim, food, "黑魔法·献祭");
                Plugin.Log.LogInfo("[RollOfTheScout] 黑魔法·献祭：" + Nick(mage) + " 使 " + Nick(victim) + " 被使用 " + food + "。");
            }
            else
            {
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法·献祭：{0} 半径 {1:0.#} 米内没有可献祭的玩家。",
                    Nick(mage), radius));
            }

            // The mage's rewards are granted whether or not anyone was sacrificed.
            GrantSprint(mage, "黑魔法·献祭", false, -1f);
            GrantInfiniteStamina(mage, "黑魔法·献祭");
            FeedTransientItem(mage, "FortifiedMilk", "黑魔法·献祭");
            if (selfCurse != 0f)
            {
                HostApi.ApplyStatus(mage, CharacterAfflictions.STATUSTYPE.Curse, selfCurse);
            }
        }

        // 【黑魔法】易位：与场上除自己外、距离自己至少 SwapMinDistance 米的随机一名玩家互换位置；
        // 若没有，则自己获得 1 个曲迁菇。
        private void DoMageSwap(Character mage)
        {
            // Uses the same far-player search as teleport. If it fails, the mage receives
            // "WarpFungus" through GiveMageItem.
            float minDist = ModConfig.Mage.SwapMinDistance.Value;
            Character dest = PickRandomFarPlayer(mage, minDist);
            if (dest == null)
            {
                GiveMageItem(mage, "WarpFungus");
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法·易位：{0} 附近没有 {1:0.#} 米外的玩家，改为获得 1 个曲迁菇。",
                    Nick(mage), minDist));
                return;
            }
            // Both positions are read before either warp. Otherwise the second RPC would send dest
            // to the mage's new position, which is dest's own spot.
            Vector3 myPos = mage.Center;
            Vector3 destPos = dest.Center;
            mage.photonView.RPC("WarpPlayerRPC", RpcTarget.All, destPos, true);
            dest.photonView.RPC("WarpPlayerRPC", RpcTarget.All, myPos, true);
            Plugin.Log.LogInfo("[RollOfTheScout] 黑魔法·易位：" + Nick(mage) + " 与 " + Nick(dest) + " 互换位置。");
        }

        // 【黑魔法】天灾：在随机一名存活玩家处生成龙卷风；自己获得强化奶效果并绑上 2 束气球（每束 3 个）。
        private void DoMageDisaster(Character mage)
        {
            // The mage is not excluded from this list, so the tornado can land on the mage.
            // mage.Center is used only when the list is empty.
            List<Character> alive = new List<Character>();
            foreach (Character ch in HostApi.GetActiveCharacters())
            {
                if (ch == null || ch.photonView == null || IsDead(ch))
                {
                    continue;
                }
                alive.Add(ch);
            }
            Character dest = null;
            if (alive.Count > 0)
            {
                dest = alive[UnityEngine.Random.Range(0, alive.Count)];
            }
            Vector3 spawnPos = dest != null ? dest.Center : mage.Center;
            // A spawn failure is only logged. The FortifiedMilk and balloons below are granted in
            // both cases.
            if (SpawnMageTornado(spawnPos))
            {
                Plugin.Log.LogInfo(dest != null
                    ? "[RollOfTheScout] 黑魔法·天灾：" + Nick(mage) + " 在 " + Nick(dest) + " 处生成龙卷风。"
                    : "[RollOfTheScout] 黑魔法·天灾：" + Nick(mage) + " 场上无其他存活玩家，在自己脚下生成龙卷风。");
            }
            else
            {
                Plugin.Log.LogWarning("[RollOfTheScout] 黑魔法·天灾：" + Nick(mage) + " 龙卷风生成失败。");
            }
            FeedTransientItem(mage, "FortifiedMilk", "黑魔法·天灾");
            TieBalloonBunches(mage, 2); // 2 束气球（每束 3 个）
        }

        // 给角色绑 bunches 束气球，每束 3 个。
        private void TieBalloonBunches(Character character, int bunches)
        {
            // Characters without balloon refs are skipped silently, so no balloons are tied and
            // nothing is logged.
            if (character == null || character.refs == null || character.refs.balloons == null)
            {
                return;
            }
            // Each bunch makes three TieNewBalloon calls with arguments 0, 2 and 4, so two bunches
            // tie six balloons.
            for (int i = 0; i < bunches; i++)
            {
                character.refs.balloons.TieNewBalloon(0);
                character.refs.balloons.TieNewBalloon(2);
                character.refs.balloons.TieNewBalloon(4);
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法·天灾：{0} 身上绑了 {1} 束气球（每束 3 个）。", Nick(character), bunches));
        }


        // 【黑魔法】虫灾：获取在 PlagueRadius 内玩家（含自己）的头顶生成甲虫；自己获得 1 个蜂巢。
        private void DoMagePlague(Character mage)
        {
            float radius = ModConfig.Mage.PlagueRadius.Value;
            int count = 0;
            // The mage is not filtered out, so a mage inside the radius also gets a beetle, as the
            // log wording assumes.
            foreach (Character target in HostApi.GetCharactersInRadius(mage.Center, radius))
            {
                if (target == null || target.photonView == null || IsDead(target))
                {
                    continue;
                }
                SpawnMageBeetle(target);
                count++;
            }
            // The Beehive is given after the loop whatever the count, going to the inventory or to
            // the ground.
            GiveMageItem(mage, "Beehive");
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法·虫灾：{0} 为半径 {1:0.#} 米内 {2} 名玩家（含自己）头顶生成甲虫，自身获得 1 个蜂巢。",
                Nick(mage), radius, count));
        }

        // 【黑魔法】尸变：随机对半径内 1 名玩家施加 CorpseSpores（孢子）；自己获得 1 颗曼陀罗果；受到 CorpseSelfCurse 诅咒。
        // 若无符合条件的玩家可受影响，则在自己 CorpseZombieDistance 米外生成 1 只僵尸。
        private void DoMageCorpse(Character mage)
        {
            float radius = ModConfig.Mage.CorpseRadius.Value;
            float spore = ModConfig.Mage.CorpseSpores.Value;
            float selfCurse = ModConfig.Mage.CorpseSelfCurse.Value;

            List<Character> candidates = new List<Character>();
            foreach (Character target in HostApi.GetCharactersInRadius(mage.Center, radius))
            {
                // Candidates must be living, non-skeleton characters other than the mage.
                if (target == null || target.photonView == null || target == mage || IsSkeleton(target) || IsDead(target))
                {
                    continue; // 只选人类玩家而非骷髅
                }
                candidates.Add(target);
            }
            // A spore value of 0 applies nothing even when candidates exist.
            if (candidates.Count > 0 && spore != 0f)
            {
                Character victim = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                HostApi.ApplyStatus(victim, CharacterAfflictions.STATUSTYPE.Spores, spore); // 孢子
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法·尸变：{0} 使 {1} 孢子 +{2:0.#}。",
                    Nick(mage), Nick(victim), spore * 100f));
            }

            // The Mandrake and the self-curse are applied in every case, after the spore attempt.
            GiveMageItem(mage, "Mandrake");
            if (selfCurse != 0f)
            {
                HostApi.ApplyStatus(mage, CharacterAfflictions.STATUSTYPE.Curse, selfCurse);
            }

            // The zombie depends only on the candidate list being empty. If there are candidates
            // but the spore value is 0, there are neither spores nor a zombie.
            if (candidates.Count == 0)
            {
                float dist = ModConfig.Mage.CorpseZombieDistance.Value;
                SpawnMageZombie(mage, dist);
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法·尸变：{0} 半径 {1:0.#} 米内没有符合条件的人类玩家，改为在 {2:0.#} 米外生成 1 只僵尸。",
                    Nick(mage), radius, dist));
            }
        }

        // 【黑魔法】还魂：随机复活一名已死亡的玩家并使其变为骷髅；
        // 若没有可复活的玩家，则在 RevenantDistance 米外召唤 1 名童军领队追击 RevenantChaseTime 秒。
        private void DoMageRevenant(Character mage)
        {
            // Uses the same dead-player list as the scroll revive. The difference is that the
            // revived player becomes a skeleton.
            List<Character> revivable = CollectRevivable(mage);
            if (revivable.Count == 0)
            {
                // SpawnMageScoutmaster receives only the mage. The distance and chase time in the
                // log are read from config separately.
                SpawnMageScoutmaster(mage);
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法·还魂：{0} 没有可复活的玩家，改为在半径 {1:0.#} 米外召唤 1 名童军领队",
                    Nick(mage), ModConfig.Mage.RevenantDistance.Value)
                    + string.Format("（强制追击 {0:0.#} 秒，随后按原版喇叭机制停止追击离去）。",
                        ModConfig.Mage.RevenantChaseTime.Value));
                return;
            }
            Character target = revivable[UnityEngine.Random.Range(0, revivable.Count)];
            // Passing true makes ReviveNear set the skeleton flag after the revive RPC.
            ReviveNear(mage, target, true);
            Plugin.Log.LogInfo("[RollOfTheScout] 黑魔法·还魂：" + Nick(mage) + " 复活了 " + Nick(target) + " 并使其变为骷髅。");
        }
        
        // 【黑魔法】反噬：对半径内的所有玩家（含自己），均施加 BacklashCurse 诅咒与 BacklashPetrify 石化。
        private void DoMageBacklash(Character mage)
        {
            float radius = ModConfig.Mage.BacklashRadius.Value;
            float curse = ModConfig.Mage.BacklashCurse.Value;
            float petrify = ModConfig.Mage.BacklashPetrify.Value;
            int count = 0;
            // The mage is not excluded, so a mage inside the radius is hit by its own backlash.
            foreach (Character target in HostApi.GetCharactersInRadius(mage.Center, radius))
            {
                if (target == null || target.photonView == null || IsDead(target))
                {
                    continue;
                }
                // Curse and petrify are applied in one paired call.
                HostApi.ApplyStatusPair(target, CharacterAfflictions.STATUSTYPE.Curse, curse, PetrifyStatus, petrify);
                count++;
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法·反噬：{0} 使半径 {1:0.#} 米内 {2} 名玩家诅咒+{3:0.#}、石化+{4:0.#}。",
                Nick(mage), radius, count, curse * 100f, petrify * 100f));
        }
        
        // 除法师本人外所有已死亡的玩家。
        private static List<Character> CollectRevivable(Character mage)
        {
            // Counts characters other than the mage that IsDead reports, skipping entries that are
            // null or lack a PhotonView.
            List<Character> list = new List<Character>();
            foreach (Character c in HostApi.GetActiveCharacters())
            {
                if (c == null || c.photonView == null || c == mage)
                {
                    continue;
                }
                if (IsDead(c))
                {
                    list.Add(c);
                }
            }
            return list;
        }

        // 挑选一位除法师本人外、未真正死亡且距离超过 minDist 的玩家；没有返回 null。
        private static Character PickRandomFarPlayer(Character mage, float minDist)
        {
            // Candidates are active characters other than the mage that IsTrueDead does not
            // report. The distance must be strictly greater than minDist: with minDist 20, a
            // player at exactly 20 is skipped and one at 20.1 qualifies. A negative minDist admits
            // every such player.
            List<Character> pool = new List<Character>();
            foreach (Character c in HostApi.GetActiveCharacters())
            {
                if (c == mage || IsTrueDead(c))
                {
                    continue;
                }
                if (Vector3.Distance(mage.Center, c.Center) <= minDist)
                {
                    continue;
                }
                pool.Add(c);
            }
            if (pool.Count == 0)
            {
                return null;
            }
            return pool[UnityEngine.Random.Range(0, pool.Count)];
        }


        private void ReviveNear(Character mage, Character target, bool asSkeleton)
        {
            // The position is computed from the mage's current Center, and the revive RPC goes to
            // all clients.
            Vector3 pos = MageRevivePosition(mage);
            target.photonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, pos, false, -1);
            if (asSkeleton)
            {
                // The skeleton flag is set after the revive, so the revived character ends up as a
                // skeleton.
                target.data.SetSkeleton(true);
            }
        }
        
        // 复活点：在 mage.Center 的 XZ 平面上取随机单位向量放大 ReviveDistance 米，再抬高 0.5 m。
        private static Vector3 MageRevivePosition(Character mage)
        {
            // The distance is at least 0.5 m. insideUnitCircle can return a point near zero that
            // cannot be normalised reliably, so the direction falls back to +X. With
            // ReviveDistance 3 and rnd (0.3, 0.4): the normalised (0.6, 0.8) times 3 gives (1.8,
            // 2.4), and the result is Center + (1.8, 0.5, 2.4).
            float radius = Mathf.Max(0.5f, ModConfig.Mage.ReviveDistance.Value);
            Vector2 rnd = UnityEngine.Random.insideUnitCircle;
            if (rnd.sqrMagnitude < 0.0001f) rnd = Vector2.right;
            rnd = rnd.normalized * radius;
            return mage.Center + new Vector3(rnd.x, 0f, rnd.y) + Vector3.up * 0.5f;
        }

        // ---- 法师辅助：给法师物品 ----
        // 物品栏已满 → 于脚下生成 1 个。
        private void GiveMageItem(Character mage, string prefabName)
        {
            // A missing mage or an empty prefab name returns without doing anything.
            if (mage == null || mage.photonView == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(prefabName))
            {
                return;
            }
            // Inventory slots come first; the slot that received the item is discarded.
            if (HostApi.GiveItemToInventorySlots(mage, prefabName, out ItemSlot _))
            {
                return;
            }
            // If spawning at the feet also returns null, the item is lost without a log line.
            if (HostApi.SpawnItemAtFeet(mage, prefabName) != null)
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 法师：" + Nick(mage) + " 物品栏已满，" + prefabName + " 改在脚下生成。");
            }
        }

        // ---- 法师·反重：生成反重力场，依次尝试候选预制体名 ----
        private void SpawnMageAntiSphere(Vector3 position)
        {
            // The configured or resolved name is tried first, then the fixed fallback names in
            // order. SpawnMagePrefab stops at the first one that instantiates.
            List<string> candidates = new List<string>();
            string preferred = ResolveMageAntiSpherePrefab();
            if (!string.IsNullOrEmpty(preferred))
            {
                candidates.Add(preferred);
            }
            candidates.Add("AntiSphere");
            candidates.Add("0_Items/AntiSphere");
            candidates.Add("AntigravSphere");
            candidates.Add("AntiGravSphere");
            candidates.Add("AntiGravBubble");
            if (SpawnMagePrefab(candidates.ToArray(), position, Quaternion.identity) == null)
            {
                Plugin.Log.LogWarning("[RollOfTheScout] 魔法卷轴·反重：反重力场生成失败（找不到已注册的 AntiSphere 预制体）。");
            }
        }
        // 逐个尝试网络实例化候选预制体；成功即返回。
        private static GameObject SpawnMagePrefab(string[] candidates, Vector3 pos, Quaternion rot)
        {
            // Tries each name in turn. An exception for one name is caught and logged, and the
            // next name is tried. Empty names are skipped.
            if (candidates == null)
            {
                return null;
            }
            foreach (string c in candidates)
            {
                if (string.IsNullOrEmpty(c)) continue;
                try
                {
                    GameObject obj = PhotonNetwork.Instantiate(c, pos, rot);
                    if (obj != null)
                    {
                        // The spawned object is activated before it is returned, so the caller
                        // always receives an active GameObject.
                        obj.SetActive(true);
                        return obj;
                    }
                }
                catch (System.Exception e)
                {
                    Plugin.Log.LogWarning("[RollOfTheScout] 法师：生成实体预制体 " + c + " 失败：" + e.Message);
                }
            }
            // Reached only when every candidate failed or returned null.
            return null;
        }
        
        // 生成龙卷风。返回是否成功。
        // 关卡内有 TornadoSpawner 时以其 PhotonView 初始化龙卷风；按 DisasterLifetime 秒后销毁。
        private bool SpawnMageTornado(Vector3 position)
        {
            // The init view is resolved before instantiating, so the search does not see the new
            // tornado.
            PhotonView spawnerView = ResolveMageTornadoInitView();
            GameObject obj = PhotonNetwork.Instantiate("Tornado", position, Quaternion.identity);
            if (obj == null)
            {
                return false;
            }
            PhotonView view = obj.GetComponent<PhotonView>();
            if (view == null)
            {
                // A tornado without a PhotonView cannot receive the init RPC, so it is removed
                // through the network and reported as failed.
                PhotonNetwork.Destroy(obj);
                return false;
            }
            if (spawnerView != null)
            {
                // The RPC passes the spawner's ViewID, which links the new tornado to an existing
                // view in the level.
                view.RPC("RPCA_InitTornado", RpcTarget.All, spawnerView.ViewID);
            }
            else
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 黑魔法·天灾：关卡内无 TornadoSpawner，龙卷风将在原地停留而非漂移。");
            }
            // Lifetime is at least 1 second. The coroutine runs on this component, so it stops if
            // this object is destroyed or its GameObject is deactivated.
            float lifetime = Mathf.Max(1f, ModConfig.Mage.DisasterLifetime.Value);
            StartCoroutine(DestroyAfter(obj, lifetime));
            return true;
        }

        // 解析用于 RPCA_InitTornado 的 PhotonView：
        // ① 优先取关卡内 TornadoSpawner 的 PhotonView；
        // ② 否则取场上任意带 `TornadoPoints` 子对象的 PhotonView；
        // ③ 两者皆无则返回 null。
        private static PhotonView ResolveMageTornadoInitView()
        {
            // FindFirstObjectByType skips inactive objects by default. The scan below includes
            // inactive objects.
            TornadoSpawner spawner = UnityEngine.Object.FindFirstObjectByType<TornadoSpawner>();
            if (spawner != null)
            {
                PhotonView view = spawner.GetComponent<PhotonView>();
                if (view != null)
                {
                    return view;
                }
            }
            PhotonView[] all = UnityEngine.Object.FindObjectsByType<PhotonView>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i] == null)
                {
                    continue;
                }
                // Transform.Find with a plain name checks direct children only. The first match in
                // unsorted order is returned.
                if (all[i].transform.Find("TornadoPoints") != null)
                {
                    return all[i];
                }
            }
            return null;
        }
    }
}
