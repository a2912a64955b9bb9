/*
 * Host-side handlers for three classes: the Pacifist's reach button becomes a cone-shaped kick
 * that rewards a hit and penalises a miss, the Standard Bearer's checkpoint flag cleanses nearby
 * players at once and grants each living player random blessings after a delay, and the Mage's
 * scroll starts delayed or repeating area effects. Delayed work sits in lists (_flagPending,
 * _magePending, _mageContinuous) that the tick methods scan backwards, removing entries when they
 * fall due. Item-based effects go through a capped queue of transient feeds that is drained a few
 * per frame. Shared state includes the class ledger, per-player dictionaries keyed by the ledger
 * id, and cached reflection fields for forcing a mushroom effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Peak.Afflictions;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Random = UnityEngine.Random;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        /// <summary>
        /// Raw enum values. The status value is applied as the self-cost of a flag cleanse and of a
        /// human Mage's scroll. The affliction value is the one registered for watching after a
        /// sprint feed.
        /// </summary>
        private const CharacterAfflictions.STATUSTYPE PetrifyStatus = (CharacterAfflictions.STATUSTYPE)13;
        private const Affliction.AfflictionType SprintAffliction = (Affliction.AfflictionType)2;

        /// <summary>
        /// Runs only during a run, for a photon-backed character whose ledger class is Pacifist,
        /// with the class enabled. The reach is cancelled for all clients before the kick resolves,
        /// so a Pacifist's reach press never pulls anyone.
        /// </summary>
        public void OnPacifistReachPressed(Character character)
        {
            if (!_inRun)
            {
                return;
            }
            if (character == null || character.photonView == null)
            {
                return;
            }
            if (!ModConfig.Pacifist.Enabled.Value)
            {
                return;
            }
            if (_ledger.GetClass(character) != ClassType.Pacifist)
            {
                return;
            }
            string id = _ledger.IdOf(character);
            // The floor stops a zero or negative config from allowing a kick every frame; for
            // example, a config of 0 still gives 0.2 s between kicks.
            float cooldown = Mathf.Max(0.2f, ModConfig.Pacifist.KickCooldown.Value);
            // Characters without a ledger id skip the cooldown entirely. The cooldown is stored
            // before the victim search, so a miss costs the same wait as a hit.
            if (!string.IsNullOrEmpty(id))
            {
                float until;
                if (_pacifistKickCooldownUntil.TryGetValue(id, out until) && Time.time < until)
                {
                    return;
                }
                _pacifistKickCooldownUntil[id] = Time.time + cooldown;
            }
            character.photonView.RPC("RPCA_StopReaching", RpcTarget.All, Array.Empty<object>());
            // Distance is floored at 0.5 m. The angle is clamped to 1–179 degrees and measured
            // from the facing direction to either side, so the cone is twice this wide.
            float distance = Mathf.Max(0.5f, ModConfig.Pacifist.KickDistance.Value);
            float angle = Mathf.Clamp(ModConfig.Pacifist.KickAngle.Value, 1f, 179f);
            Character victim = FindPacifistKickVictim(character, distance, angle);
            // The impact RPC is sent on both hit and miss, centred on the kicker.
            character.photonView.RPC("RPCA_KickImpact", RpcTarget.All, new object[] { character.Center });
            if (victim != null)
            {
                float ragdollSeconds = Mathf.Max(0f, ModConfig.Pacifist.KickRagdollSeconds.Value);
                // A zero ragdoll time still counts as a hit and awards stamina; only the fall is
                // skipped.
                if (ragdollSeconds > 0f)
                {
                    victim.photonView.RPC("RPCA_Fall", RpcTarget.All, new object[] { ragdollSeconds, 0f });
                }
                AwardPacifistHit(character);
                Plugin.Log.LogInfo("[RollOfTheScout] 和平？：" + Nick(character) + " 右键踢人（已取消拉人），踢中 " + Nick(victim) + "。");
                return;
            }
            AwardPacifistMiss(character);
            Plugin.Log.LogInfo("[RollOfTheScout] 和平？：" + Nick(character) + " 右键踢人（已取消拉人），未踢中玩家。");
        }

        /// <summary>
        /// Picks the nearest living character inside the radius whose horizontal bearing lies
        /// within the cone. Height is dropped from both the facing and the offset, so a target
        /// above or below counts by its ground-plane direction.
        /// </summary>
        private static Character FindPacifistKickVictim(Character pacifist, float distance, float angle)
        {
            if (pacifist == null)
            {
                return null;
            }
            // Prefers the hip's forward vector. When the flattened vector is near zero, for
            // example a hip pointing straight up, it falls back to the root transform and then to
            // world forward.
            Vector3 facing = pacifist.refs != null && pacifist.refs.hip != null
                ? pacifist.refs.hip.transform.forward
                : pacifist.transform.forward;
            facing.y = 0f;
            if (facing.sqrMagnitude < 0.0001f)
            {
                facing = pacifist.transform.forward;
                facing.y = 0f;
            }
            if (facing.sqrMagnitude < 0.0001f)
            {
                facing = Vector3.forward;
            }
            facing.Normalize();
            // The cone test compares cosines. With angle 60, minCos is 0.5, so a target 90 degrees
            // off (dot 0) is skipped and one 45 degrees off (dot about 0.71) passes.
            float minCos = Mathf.Cos(angle * Mathf.Deg2Rad);
            Character best = null;
            float bestSqr = float.MaxValue;
            foreach (Character other in HostApi.GetCharactersInRadius(pacifist.Center, distance))
            {
                if (other == null || other == pacifist || IsDead(other))
                {
                    continue;
                }
                Vector3 offset = other.Center - pacifist.Center;
                offset.y = 0f;
                float sqr = offset.sqrMagnitude;
                // A character standing almost on top of the kicker has no usable direction, so it
                // skips the angle test and is accepted. At that distance it is the likeliest
                // nearest pick.
                if (sqr > 0.0001f && Vector3.Dot(facing, offset / Mathf.Sqrt(sqr)) < minCos)
                {
                    continue;
                }
                if (sqr < bestSqr)
                {
                    bestSqr = sqr;
                    best = other;
                }
            }
            return best;
        }

        /// <summary>
        /// Any non-zero configured value is applied, so a negative HitStamina drains extra stamina
        /// instead. The logged figure is the value times 100.
        /// </summary>
        private void AwardPacifistHit(Character pacifist)
        {
            if (pacifist == null)
            {
                return;
            }
            float stamina = ModConfig.Pacifist.HitStamina.Value;
            if (stamina != 0f)
            {
                HostApi.BoostExtraStamina(pacifist, stamina);
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 和平？：{0} 踢中玩家，额外体力+{1:0.#}。", Nick(pacifist), stamina * 100f));
            ShowToast("和平？：" + Nick(pacifist) + " 踢中玩家");
        }

        private void AwardPacifistMiss(Character pacifist)
        {
            if (pacifist == null)
            {
                return;
            }
            float stamina = ModConfig.Pacifist.MissStamina.Value;
            float drowsy = ModConfig.Pacifist.MissDrowsy.Value;
            // Unlike the hit path, only positive miss values take effect. The stamina is passed
            // negated, so the configured number is the amount removed.
            if (stamina > 0f)
            {
                HostApi.BoostExtraStamina(pacifist, -stamina);
            }
            if (drowsy > 0f)
            {
                HostApi.ApplyStatus(pacifist, CharacterAfflictions.STATUSTYPE.Drowsy, drowsy);
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 和平？：{0} 踢人未踢中玩家，额外体力-{1:0.#}、困倦+{2:0.#}。", Nick(pacifist), stamina * 100f, drowsy * 100f));
            ShowToast("和平？：" + Nick(pacifist) + " 踢空");
        }

        /// <summary>
        /// Returns the first active character whose photon view is owned by the given player.
        /// Returns null when the player is null or owns no active character.
        /// </summary>
        public Character FindCharacterOfPlayer(Photon.Realtime.Player owner)
        {
            if (owner == null)
            {
                return null;
            }
            foreach (Character character in HostApi.GetActiveCharacters())
            {
                PhotonView view = character.photonView;
                if (view != null && view.Owner == owner)
                {
                    return character;
                }
            }
            return null;
        }

        /// <summary>
        /// Standard Bearer only. The cleanse happens at plant time, while the blessing is queued
        /// with its due time and applied later by TickFlagBearerEffects. Several plants queue
        /// several independent blessings.
        /// </summary>
        public void OnCheckpointFlagPlanted(Character planter)
        {
            if (!_inRun)
            {
                return;
            }
            if (planter == null)
            {
                return;
            }
            if (_ledger.GetClass(planter) != ClassType.StandardBearer)
            {
                return;
            }
            CleanseAroundPlanter(planter);
            float delay = Mathf.Max(0f, ModConfig.StandardBearer.EffectDelaySeconds.Value);
            _flagPending.Add(new FlagBearerPending { Planter = planter, ApplyAt = Time.time + delay });
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 执旗：{0} 插下检查点旗标，{1:0.#} 秒后为全体存活玩家结算祝福。", Nick(planter), delay));
        }

        private void CleanseAroundPlanter(Character planter)
        {
            // A radius of zero or less disables the cleanse and also skips the petrify cost,
            // because that cost sits after the early return.
            float radius = Mathf.Max(0f, ModConfig.StandardBearer.CleanseRadius.Value);
            if (radius <= 0f)
            {
                return;
            }
            bool includeSelf = ModConfig.StandardBearer.CleanseIncludeSelf.Value;
            List<Character> nearby = HostApi.GetCharactersInRadius(planter.Center, radius);
            int count = 0;
            foreach (Character other in nearby)
            {
                if (other == null || other.photonView == null)
                {
                    continue;
                }
                if (!includeSelf && other == planter)
                {
                    continue;
                }
                // Dead characters inside the radius are not filtered out here, and they count
                // toward the logged total.
                HostApi.ClearNegativeStatuses(other, true, true);
                count++;
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 执旗：{0} 插旗净化，半径 {1:0.#} 米内 {2} 名玩家", Nick(planter), radius, count)
                + "（含自身：" + (includeSelf ? "是" : "否") + "）的负面状态已清除（不含诅咒 / 石化）。");
            // The self-petrify cost is applied to the planter whether or not the planter was
            // included in the cleanse.
            float petrify = ModConfig.StandardBearer.CleanseSelfPetrify.Value;
            if (petrify > 0f)
            {
                HostApi.ApplyStatus(planter, PetrifyStatus, petrify);
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 执旗：{0} 插旗净化代价，自身石化 +{1:0.#} 点。", Nick(planter), petrify * 100f));
            }
        }

        private void TickFlagBearerEffects()
        {
            if (_flagPending.Count == 0)
            {
                return;
            }
            float now = Time.time;
            // Walks backwards so RemoveAt does not shift entries not yet visited. A planter that
            // has been destroyed drops its blessing without applying it.
            for (int i = _flagPending.Count - 1; i >= 0; i--)
            {
                FlagBearerPending pending = _flagPending[i];
                if (pending.Planter == null || pending.Planter.photonView == null)
                {
                    _flagPending.RemoveAt(i);
                }
                else if (now >= pending.ApplyAt)
                {
                    // The entry is removed before applying, so the blessing fires once even if
                    // applying throws.
                    _flagPending.RemoveAt(i);
                    ApplyFlagBearerEffects(pending.Planter);
                }
            }
        }

        private void ApplyFlagBearerEffects(Character planter)
        {
            // The bounds are forced to min ≥ 1 and max ≥ min. Random.Range on ints excludes its
            // upper bound, hence max + 1, so with min 1 and max 3 each player gets 1, 2 or 3
            // effects.
            int min = Mathf.Max(1, ModConfig.StandardBearer.EffectCountMin.Value);
            int max = Mathf.Max(min, ModConfig.StandardBearer.EffectCountMax.Value);
            List<Character> characters = HostApi.GetActiveCharacters();
            int count = 0;
            foreach (Character character in characters)
            {
                if (character == null || character.photonView == null || IsDead(character))
                {
                    continue;
                }
                // Each living character gets its own roll of count and effects, so two players can
                // receive different blessings from the same flag.
                foreach (string effect in PickDistinctFlagEffects(Random.Range(min, max + 1)))
                {
                    ApplyFlagEffect(character, effect);
                }
                count++;
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 执旗：{0} 的插旗祝福已结算，作用 {1} 名存活玩家", Nick(planter), count)
                + string.Format("（每人随机 {0}~{1} 种效果）。", min, max));
        }

        /// <summary>
        /// Draws the three blessing labels by weight without replacement, skipping any label with a
        /// non-positive weight. Asking for more than the pool holds returns at most one of each.
        /// </summary>
        private static List<string> PickDistinctFlagEffects(int count)
        {
            List<string> result = new List<string>();
            if (count <= 0)
            {
                return result;
            }
            List<WeightedItem> pool = new List<WeightedItem>();
            if (ModConfig.StandardBearer.StaminaWeight.Value > 0)
            {
                pool.Add(new WeightedItem("无限体力", ModConfig.StandardBearer.StaminaWeight.Value));
            }
            if (ModConfig.StandardBearer.SprintWeight.Value > 0)
            {
                pool.Add(new WeightedItem("加速", ModConfig.StandardBearer.SprintWeight.Value));
            }
            if (ModConfig.StandardBearer.InvincibleWeight.Value > 0)
            {
                pool.Add(new WeightedItem("无敌", ModConfig.StandardBearer.InvincibleWeight.Value));
            }
            if (pool.Count == 0)
            {
                Plugin.Log.LogWarning("[RollOfTheScout] 执旗：三种祝福权重都为 0，本次不施加任何效果。");
                return result;
            }
            // Example: a request for 3 with only two positive weights yields at most 2 picks.
            int picks = Mathf.Min(count, pool.Count);
            for (int i = 0; i < picks; i++)
            {
                string picked = WeightedPicker.Pick(pool);
                if (string.IsNullOrEmpty(picked))
                {
                    break;
                }
                result.Add(picked);
                // Removing every entry with the picked label keeps the result distinct and leaves
                // only the remaining weights for the next draw.
                pool.RemoveAll(w => w.PrefabName == picked);
            }
            return result;
        }

        /// <summary>
        /// Dispatches on the label strings built in PickDistinctFlagEffects, and any other string
        /// is silently ignored, so the two must stay in step.
        /// </summary>
        private void ApplyFlagEffect(Character character, string effect)
        {
            switch (effect)
            {
                case "无限体力":
                    GrantInfiniteStamina(character, "执旗");
                    break;
                case "加速":
                    // Passes the configured drowsiness clear amount, which ExecuteTransientFeed
                    // uses for the watch it registers after the sprint feed.
                    GrantSprint(character, "执旗", true, ModConfig.StandardBearer.SprintDrowsyClearAmount.Value);
                    break;
                case "无敌":
                    FeedTransientItem(character, "FortifiedMilk", "执旗");
                    break;
            }
        }

        /// <summary>
        /// Queues a Generic feed with -1, which ExecuteTransientFeed treats as no sprint watch.
        /// </summary>
        private void FeedTransientItem(Character character, string prefabName, string reason)
        {
            EnqueueTransientFeed(character, prefabName, reason, TransientKind.Generic, -1f);
        }

        /// <summary>
        /// Uses the same queue and cap as EnqueueTransientFeed, but records the mushroom effect
        /// index so the spawned item's effect is forced before it is fed. Requests past the cap are
        /// dropped without a log.
        /// </summary>
        private void FeedTransientItemWithMushroomEffect(Character character, string prefabName, string reason, int effectIndex)
        {
            if (character == null || string.IsNullOrEmpty(prefabName))
            {
                return;
            }
            if (_transientFeeds.Count >= TransientFeedQueueCap)
            {
                return;
            }
            _transientFeeds.Enqueue(new TransientFeed
            {
                Target = character,
                Prefab = prefabName,
                Reason = reason,
                Kind = TransientKind.Generic,
                MushroomEffectIndex = effectIndex
            });
        }

        /// <summary>
        /// Looks the fields up by name once per process. The resolved flag is set before the
        /// search, so a failed lookup is not retried. Only the two debug fields are required;
        /// BadEffects is optional and used only for logging.
        /// </summary>
        private static void EnsureMushroomFields()
        {
            if (_mushroomFieldsResolved)
            {
                return;
            }
            _mushroomFieldsResolved = true;
            foreach (FieldInfo field in typeof(Action_RandomMushroomEffect).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (field.Name == "useDebugEffect")
                {
                    _mushroomUseDebugField = field;
                }
                else if (field.Name == "debugEffect")
                {
                    _mushroomDebugField = field;
                }
                else if (field.Name == "BadEffects")
                {
                    _mushroomBadEffectsField = field;
                }
            }
            if (_mushroomUseDebugField == null || _mushroomDebugField == null)
            {
                _mushroomFieldsFailed = true;
                Plugin.Log.LogWarning("[RollOfTheScout] 词条·坏蘑菇：找不到 useDebugEffect / debugEffect 字段，固定效果不可用（退回随机）。");
            }
        }

        /// <summary>
        /// Logs the bad-effect index list read from the spawned mushroom. It does nothing when the
        /// component or field is absent or the array is empty.
        /// </summary>
        private static void LogMushroomEffectPool(GameObject mushroom)
        {
            if (mushroom == null)
            {
                return;
            }
            EnsureMushroomFields();
            Action_RandomMushroomEffect action = mushroom.GetComponent<Action_RandomMushroomEffect>();
            if (action == null)
            {
                return;
            }
            if (_mushroomBadEffectsField != null)
            {
                int[] badEffects = _mushroomBadEffectsField.GetValue(action) as int[];
                if (badEffects != null && badEffects.Length != 0)
                {
                    Plugin.Log.LogInfo("[RollOfTheScout] 坏蘑菇可选负面效果索引：" + string.Join(",", badEffects));
                }
            }
        }

        /// <summary>
        /// Forces the item's random effect by turning on its debug switch and setting the debug
        /// index. If the fields were not found or setting them throws, the item keeps its normal
        /// random roll.
        /// </summary>
        private static void ApplyMushroomEffectIndex(GameObject mushroom, int effectIndex)
        {
            if (mushroom == null)
            {
                return;
            }
            EnsureMushroomFields();
            if (_mushroomFieldsFailed)
            {
                return;
            }
            Action_RandomMushroomEffect action = mushroom.GetComponent<Action_RandomMushroomEffect>();
            if (action == null)
            {
                return;
            }
            LogMushroomEffectPool(mushroom);
            try
            {
                _mushroomUseDebugField.SetValue(action, true);
                _mushroomDebugField.SetValue(action, effectIndex);
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 坏蘑菇：强制效果索引 {0}。", effectIndex));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("[RollOfTheScout] 坏蘑菇：设置强制索引失败（" + ex.Message + "），退回随机。");
            }
        }

        /// <summary>
        /// Drops requests with no target or prefab. It also drops any request once the queue holds
        /// TransientFeedQueueCap entries, so bursts cannot grow the queue without bound.
        /// </summary>
        private void EnqueueTransientFeed(Character character, string prefabName, string reason, TransientKind kind, float sprintClearAmount = -1f)
        {
            if (character == null || string.IsNullOrEmpty(prefabName))
            {
                return;
            }
            if (_transientFeeds.Count >= TransientFeedQueueCap)
            {
                return;
            }
            _transientFeeds.Enqueue(new TransientFeed
            {
                Target = character,
                Prefab = prefabName,
                Reason = reason,
                Kind = kind,
                SprintClearAmount = sprintClearAmount
            });
        }

        /// <summary>
        /// Executes at most TransientFeedsPerFrame requests per call, in FIFO order, spreading
        /// network spawns over frames; the rest wait for later calls.
        /// </summary>
        private void DrainTransientFeeds()
        {
            for (int i = 0; i < TransientFeedsPerFrame && _transientFeeds.Count > 0; i++)
            {
                ExecuteTransientFeed(_transientFeeds.Dequeue());
            }
        }

        /// <summary>
        /// Spawns the prefab, forces a mushroom effect if one was requested, and feeds the item to
        /// the target. It then destroys the item one second later and registers any follow-up watch
        /// by kind.
        /// </summary>
        private void ExecuteTransientFeed(TransientFeed req)
        {
            Character target = req.Target;
            if (target == null)
            {
                return;
            }
            string prefab = req.Prefab;
            string reason = req.Reason;
            GameObject spawned = HostApi.SpawnTransientItem(prefab);
            // The mushroom index is applied before FeedItem, so the forced effect is in place when
            // the item is consumed; -1 means none.
            if (spawned != null && req.MushroomEffectIndex >= 0)
            {
                ApplyMushroomEffectIndex(spawned, req.MushroomEffectIndex);
            }
            if (spawned == null)
            {
                Plugin.Log.LogWarning(req.Kind == TransientKind.PandoraBox
                    ? "[RollOfTheScout] 潘多拉：生成潘多拉魔盒失败，" + Nick(target) + " 未受影响。"
                    : "[RollOfTheScout] " + reason + "：生成 " + prefab + " 失败，" + Nick(target) + " 未获得"
                      + (req.Kind == TransientKind.Sprint ? "加速。" : req.Kind == TransientKind.InfiniteStamina ? "无限体力。" : "该效果。"));
                return;
            }
            Item item = spawned.GetComponent<Item>();
            if (item == null)
            {
                // A spawned object without an Item component cannot be fed, so it is removed from
                // the network right away.
                PhotonNetwork.Destroy(spawned);
                return;
            }
            target.FeedItem(item);
            StartCoroutine(DestroyAfter(spawned, 1f));
            if (req.Kind == TransientKind.Sprint && req.SprintClearAmount > 0f)
            {
                RegisterEffectWatch(target, reason, SprintAffliction, "加速", req.SprintClearAmount);
            }
            else if (req.Kind == TransientKind.InfiniteStamina && ModConfig.StandardBearer.StaminaDrowsyClearAmount.Value > 0f)
            {
                string id = _ledger.IdOf(target);
                if (!string.IsNullOrEmpty(id))
                {
                    // There is one watch per ledger id, so a later feed replaces the earlier watch
                    // for the same player.
                    _staminaDrowsyWatches[id] = new StaminaDrowsyWatch { Character = target, Reason = reason };
                }
            }
            switch (req.Kind)
            {
                case TransientKind.Sprint:
                    Plugin.Log.LogInfo("[RollOfTheScout] " + reason + "：" + Nick(target) + " 获得加速（能量饮料）。");
                    break;
                case TransientKind.InfiniteStamina:
                    Plugin.Log.LogInfo("[RollOfTheScout] " + reason + "：" + Nick(target) + " 获得无限体力（" + prefab + "）。");
                    break;
                case TransientKind.PandoraBox:
                    Plugin.Log.LogInfo("[RollOfTheScout] 潘多拉：" + Nick(target) + " 被施加潘多拉魔盒。");
                    break;
                default:
                    Plugin.Log.LogInfo("[RollOfTheScout] " + reason + "：" + Nick(target) + " 获得 " + prefab + "。");
                    break;
            }
        }

        /// <summary>
        /// The scroll timer adds frame time; when it reaches the interval it gives one scroll to
        /// every living Mage in the list and resets to zero, dropping any overshoot. With 60 s,
        /// frames summing to 60.02 s trigger a grant and restart from 0. An interval of zero or
        /// less disables grants and holds the timer at 0.
        /// </summary>
        private void TickMageEffects(List<Character> characters)
        {
            float deltaTime = Time.deltaTime;
            float interval = ModConfig.Mage.ScrollIntervalSeconds.Value;
            if (interval <= 0f)
            {
                _mageScrollTimer = 0f;
            }
            else
            {
                _mageScrollTimer += deltaTime;
                if (_mageScrollTimer >= interval)
                {
                    _mageScrollTimer = 0f;
                    foreach (Character character in characters)
                    {
                        if (_ledger.GetClass(character) == ClassType.Mage && !IsDead(character))
                        {
                            GiveMageItem(character, ModConfig.Mage.ScrollItem.Value);
                        }
                    }
                }
            }
            if (_magePending.Count > 0)
            {
                float now = Time.time;
                // Pending scroll effects are scanned backwards like the flag queue. A Mage who is
                // dead at the due time loses the effect, and skeleton entries run a chain step
                // instead of the human effect.
                for (int i = _magePending.Count - 1; i >= 0; i--)
                {
                    MagePending pending = _magePending[i];
                    if (pending.Mage == null || pending.Mage.photonView == null)
                    {
                        _magePending.RemoveAt(i);
                    }
                    else if (now >= pending.ApplyAt)
                    {
                        _magePending.RemoveAt(i);
                        if (!IsDead(pending.Mage))
                        {
                            if (pending.Skeleton)
                            {
                                ApplyMageSkeletonChainStep(pending);
                            }
                            else
                            {
                                ApplyMageHumanEffect(pending.Mage);
                            }
                        }
                    }
                }
            }
            TickMageContinuous();
        }

        /// <summary>
        /// Ends continuous effects whose Mage is gone or dead, or whose end time has passed.
        /// Otherwise it schedules the next tick before applying the current one, with the interval
        /// floored at 0.1 s.
        /// </summary>
        private void TickMageContinuous()
        {
            if (_mageContinuous.Count == 0)
            {
                return;
            }
            float now = Time.time;
            for (int i = _mageContinuous.Count - 1; i >= 0; i--)
            {
                MageContinuous fx = _mageContinuous[i];
                if (fx.Mage == null || fx.Mage.photonView == null || IsDead(fx.Mage))
                {
                    _mageContinuous.RemoveAt(i);
                }
                else if (now >= fx.EndAt)
                {
                    _mageContinuous.RemoveAt(i);
                }
                else if (now >= fx.NextTickAt)
                {
                    fx.NextTickAt = now + Mathf.Max(0.1f, fx.Interval);
                    ApplyMageContinuousTick(fx);
                }
            }
        }

        /// <summary>
        /// Each kind affects living, photon-backed characters within the radius of the Mage's
        /// current position, so the area moves with the Mage.
        /// </summary>
        private void ApplyMageContinuousTick(MageContinuous fx)
        {
            switch (fx.Kind)
            {
                case "净化":
                {
                    List<Character> nearby = HostApi.GetCharactersInRadius(fx.Mage.Center, fx.Radius);
                    int count = 0;
                    foreach (Character other in nearby)
                    {
                        if (other == null || other.photonView == null)
                        {
                            continue;
                        }
                        if (!fx.IncludeSelf && other == fx.Mage)
                        {
                            continue;
                        }
                        if (IsDead(other))
                        {
                            continue;
                        }
                        // MilesSoul characters get a curse allowance that lasts until one second
                        // past this effect's end. Taking the max keeps a longer allowance from an
                        // overlapping effect, and a missing entry reads as 0.
                        if (_ledger.GetClass(other) == ClassType.MilesSoul)
                        {
                            string id = _ledger.IdOf(other);
                            if (!string.IsNullOrEmpty(id))
                            {
                                float allowUntil = fx.EndAt + 1f;
                                float existing;
                                _milesCurseAllowUntil.TryGetValue(id, out existing);
                                _milesCurseAllowUntil[id] = Mathf.Max(existing, allowUntil);
                            }
                        }
                        // All curable statuses go out in one send: each listed index gets -Amount
                        // and every other slot stays 0, so only those statuses change.
                        float[] statuses = new float[15];
                        foreach (int index in MageCurableIndices)
                        {
                            statuses[index] = -fx.Amount;
                        }
                        HostApi.SendStatuses(other, statuses);
                        count++;
                    }
                    Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·净化：{0} 为半径 {1:0.#} 米内 {2} 名玩家清除负面状态 -{3:0.#}。", Nick(fx.Mage), fx.Radius, count, fx.Amount * 100f));
                    break;
                }
                case "治愈":
                {
                    List<Character> nearby = HostApi.GetCharactersInRadius(fx.Mage.Center, fx.Radius);
                    int count = 0;
                    foreach (Character other in nearby)
                    {
                        if (other == null || other.photonView == null)
                        {
                            continue;
                        }
                        if (!fx.IncludeSelf && other == fx.Mage)
                        {
                            continue;
                        }
                        if (IsDead(other))
                        {
                            continue;
                        }
                        HostApi.ApplyStatus(other, CharacterAfflictions.STATUSTYPE.Injury, -fx.Amount);
                        count++;
                    }
                    Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·治愈：{0} 为半径 {1:0.#} 米内 {2} 名玩家清除损伤 -{3:0.#}。", Nick(fx.Mage), fx.Radius, count, fx.Amount * 100f));
                    break;
                }
                case "反重":
                {
                    // An empty Item ends the tick with no spheres and no log line.
                    if (string.IsNullOrEmpty(fx.Item))
                    {
                        break;
                    }
                    List<Character> nearby = HostApi.GetCharactersInRadius(fx.Mage.Center, fx.Radius);
                    int count = 0;
                    foreach (Character other in nearby)
                    {
                        if (other == null || other.photonView == null)
                        {
                            continue;
                        }
                        if (!fx.IncludeSelf && other == fx.Mage)
                        {
                            continue;
                        }
                        if (IsDead(other))
                        {
                            continue;
                        }
                        // The sphere is spawned 0.6 m below the character's centre, under the
                        // feet.
                        SpawnMageAntiSphere(other.Center + Vector3.down * 0.6f);
                        count++;
                    }
                    Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴·反重：{0} 为半径 {1:0.#} 米内 {2} 名玩家脚下生成反重力场（{3}）。", Nick(fx.Mage), fx.Radius, count, fx.Item));
                    break;
                }
            }
        }

        /// <summary>
        /// Acts only for a Mage during a run, and only when the consumed item resolves through
        /// ItemDatabase to a prefab named exactly as the configured scroll. An empty configured
        /// name disables it.
        /// </summary>
        private void OnMageScrollConsumed(Character character, Item item)
        {
            if (!_inRun)
            {
                return;
            }
            if (character == null || item == null)
            {
                return;
            }
            if (_ledger.GetClass(character) != ClassType.Mage)
            {
                return;
            }
            string scrollName = ModConfig.Mage.ScrollItem.Value;
            if (string.IsNullOrEmpty(scrollName))
            {
                return;
            }
            Item prefab;
            if (!ItemDatabase.TryGetItem(item.itemID, out prefab) || prefab == null)
            {
                return;
            }
            if (prefab.gameObject.name != scrollName)
            {
                return;
            }
            // Skeleton Mages pay the curse and queue a chain entry due now, so the first step runs
            // on the next tick; the Used list starts empty for the chain.
            if (IsSkeleton(character))
            {
                float curse = ModConfig.Mage.SkeletonCurse.Value;
                if (curse != 0f)
                {
                    HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Curse, curse);
                }
                _magePending.Add(new MagePending { Mage = character, ApplyAt = Time.time, Skeleton = true, Used = new List<string>() });
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 黑魔法：骷髅法师 {0} 打开卷轴，诅咒+{1:0.#}，", Nick(character), curse * 100f)
                    + string.Format("开始连锁触发（继续概率 {0:0.#}%，", ModConfig.Mage.ChainChance.Value * 100f)
                    + string.Format("间隔 {0:0.#} 秒）。", ModConfig.Mage.ChainIntervalSeconds.Value));
                return;
            }
            float petrify = ModConfig.Mage.HumanPetrify.Value;
            if (petrify != 0f)
            {
                HostApi.ApplyStatus(character, PetrifyStatus, petrify);
            }
            float delay = Mathf.Max(0f, ModConfig.Mage.HumanDelaySeconds.Value);
            // Petrify is applied first in either case. A zero delay then applies the human effect
            // immediately; otherwise the effect is queued for TickMageEffects.
            if (delay <= 0f)
            {
                ApplyMageHumanEffect(character);
            }
            else
            {
                _magePending.Add(new MagePending { Mage = character, ApplyAt = Time.time + delay });
            }
            Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 魔法卷轴：{0} 打开卷轴，石化+{1:0.#}，{2:0.#} 秒后触发随机效果。", Nick(character), petrify * 100f, delay));
        }

        /// <summary>
        /// Builds a fresh list on each call so the weights reflect the current config. Unlike the
        /// flag pool, zero weights are kept in the list.
        /// </summary>
        private static List<WeightedItem> BuildMageHumanPool()
        {
            return new List<WeightedItem>
            {
                new WeightedItem("强化", ModConfig.Mage.WeightBuff.Value),
                new WeightedItem("激化", ModConfig.Mage.WeightStamina.Value),
                new WeightedItem("固化", ModConfig.Mage.WeightInvincible.Value),
                new WeightedItem("点化", ModConfig.Mage.WeightEnlighten.Value),
                new WeightedItem("净化", ModConfig.Mage.WeightCleanse.Value),
                new WeightedItem("治愈", ModConfig.Mage.WeightHeal.Value),
                new WeightedItem("反重", ModConfig.Mage.WeightAntiGrav.Value),
                new WeightedItem("传送", ModConfig.Mage.WeightTeleport.Value),
                new WeightedItem("苏生", ModConfig.Mage.WeightRevive.Value)
            };
        }

        /// <summary>
        /// The skeleton counterpart, also rebuilt on each call, with weights taken as configured
        /// and none filtered out.
        /// </summary>
        private static List<WeightedItem> BuildMageSkeletonPool()
        {
            return new List<WeightedItem>
            {
                new WeightedItem("血祭", ModConfig.Mage.WeightBlood.Value),
                new WeightedItem("献祭", ModConfig.Mage.WeightSacrifice.Value),
                new WeightedItem("易位", ModConfig.Mage.WeightSwap.Value),
                new WeightedItem("天灾", ModConfig.Mage.WeightDisaster.Value),
                new WeightedItem("虫灾", ModConfig.Mage.WeightPlague.Value),
                new WeightedItem("尸变", ModConfig.Mage.WeightCorpse.Value),
                new WeightedItem("还魂", ModConfig.Mage.WeightRevenant.Value),
                new WeightedItem("反噬", ModConfig.Mage.WeightBacklash.Value)
            };
        }
    }
}
