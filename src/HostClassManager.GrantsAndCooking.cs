/*
 * Host-side class effects for grants, downed tracking and cooking, all keyed by the string id that
 * _ledger assigns to each character. Grants once per level (backpacks, books, flags, stoves,
 * fasting) mark the id in _levelGranted and count failed tries in _levelGrantAttempts up to
 * MaxGrantAttempts, so the per-character loops can be called repeatedly and a character waits
 * until its inventory is ready. Starting curse and petrify are set absolutely and then queued in
 * _initialCurse and _petrifyRestores, so later ticks can re-apply them until the host reads the
 * target back. PollDownedTransitions turns per-poll downed snapshots into one OnPlayerDowned call
 * per new downing. OnItemCooked and OnCookItemConsumed route cooking and eating events to the
 * MasterChef or Cook rules by the holder's class.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        /// <summary>
        /// A character counts as downed only when fully passed out and not dead; a null character
        /// or null data gives false, so callers can pass list entries without checking them first.
        /// </summary>
        public static bool IsDowned(Character character)
        {
            return character != null
                && character.data != null
                && character.data.fullyPassedOut
                && !character.data.dead;
        }

        /// <summary>
        /// Heals Injury on a firefighter and on the player they carry by the configured amount, as
        /// a negative delta. Each of the two is skipped if IsTrueDead says so. Nothing happens when
        /// nobody is carried or the amount is zero or negative.
        /// </summary>
        void DoFirefighterWarmShoulder(Character firefighter)
        {
            if (firefighter == null || firefighter.data == null) return;
            Character carried = firefighter.data.carriedPlayer;
            if (carried == null) return;
            // The amount is a fraction, and the log shows it times 100; for example 0.15 is logged
            // as 15.
            float amount = ModConfig.Firefighter.WarmHealInjury.Value;
            if (amount <= 0f) return;
            // Counts how many of the two were healed (0, 1 or 2), so the log line is written only
            // when at least one heal was applied.
            int healed = 0;
            if (!IsTrueDead(firefighter))
            {
                HostApi.ApplyStatus(firefighter, CharacterAfflictions.STATUSTYPE.Injury, -amount);
                healed++;
            }
            if (!IsTrueDead(carried))
            {
                HostApi.ApplyStatus(carried, CharacterAfflictions.STATUSTYPE.Injury, -amount);
                healed++;
            }
            if (healed > 0)
                Plugin.Log.LogInfo("[RollOfTheScout] 温暖臂膀：" + Nick(firefighter)
                                   + " 背起 " + Nick(carried) + "，为 " + healed + " 人各 -"
                                   + (amount * 100f).ToString("0.#") + " 损伤。");
        }

        /// <summary>
        /// Throttled poll that detects characters who have just gone down. The last known downed
        /// state of each character is kept in _wasDowned by ledger id, and OnPlayerDowned fires
        /// only on a false-to-true change. The poll does nothing, and its timer does not advance,
        /// unless a Firefighter is in the room.
        /// </summary>
        void PollDownedTransitions(List<Character> characters)
        {
            if (!_ledger.HasClassInRoom(ClassType.Firefighter)) return;
            // Frame time accumulates until DownedPollInterval is reached. The timer is then reset
            // to zero rather than reduced, so any overshoot is dropped and polls run at most once
            // per interval.
            _downedPollTimer += Time.deltaTime;
            if (_downedPollTimer < DownedPollInterval) return;
            _downedPollTimer = 0f;
            // Allocated lazily so that polls with no new downings create no list. Callbacks run
            // only after every character's state has been recorded for this poll.
            List<Character> newlyDowned = null;
            foreach (var character in characters)
            {
                PhotonView view = character.photonView;
                // Characters without a PhotonView owner, or without a ledger id, are not tracked
                // at all.
                if (view == null || view.Owner == null) continue;
                string id = _ledger.IdOf(character);
                if (string.IsNullOrEmpty(id)) continue;
                bool downedNow = IsDowned(character);
                bool downedBefore;
                if (_wasDowned.TryGetValue(id, out downedBefore))
                {
                    // Both directions are written back. A revived character returns to false, so
                    // being downed again later counts as a new transition.
                    if (downedBefore != downedNow)
                    {
                        _wasDowned[id] = downedNow;
                        // Only a not-downed-to-downed change is reported; recovering from downed
                        // updates the map silently.
                        if (!downedBefore && downedNow)
                        {
                            if (newlyDowned == null) newlyDowned = new List<Character>();
                            newlyDowned.Add(character);
                        }
                    }
                }
                else
                {
                    // The first sighting only records a baseline. A character who is already down
                    // when first seen does not trigger OnPlayerDowned until they recover and go
                    // down again.
                    _wasDowned[id] = downedNow;
                }
            }
            if (newlyDowned == null) return;
            foreach (Character nd in newlyDowned)
                OnPlayerDowned(characters, nd);
        }

        /// <summary>
        /// Collapses repeated names into "name×count" and keeps first-seen order; for example
        /// ["Rope","Apple","Rope"] becomes ["Rope×2","Apple"]. Empty input gives an empty list, and
        /// a null entry throws because Dictionary rejects null keys.
        /// </summary>
        static List<string> ItemCounts(List<string> names)
        {
            var order = new List<string>();
            var counts = new Dictionary<string, int>();
            foreach (var n in names)
            {
                // A name goes into order only the first time it appears, which is what keeps the
                // output order stable and free of duplicates.
                if (!counts.ContainsKey(n)) { counts[n] = 0; order.Add(n); }
                counts[n]++;
            }
            var result = new List<string>();
            foreach (var n in order)
                result.Add(counts[n] > 1 ? n + "×" + counts[n] : n);
            return result;
        }

        void NotifyAssignment(Character character, ClassType type)
        {
            ShowToast(Nick(character) + " 的职业：" + ClassLedger.Describe(type));
        }

        /// <summary>
        /// Returns the owning Photon player's nickname, or "?" when the character, its view or its
        /// owner is missing. Every log line in this class can therefore call it without a null
        /// check.
        /// </summary>
        static string Nick(Character character)
        {
            Photon.Realtime.Player player = character != null && character.photonView != null
                            ? character.photonView.Owner
                            : null;
            return player == null ? "?" : player.NickName;
        }

        /// <summary>
        /// Applies the configured starting statuses for a newly assigned class. Values are
        /// fractions (0.25 means 25). Curse and petrify go through GrantInitialCurse and
        /// GrantInitialPetrify, which skip non-positive amounts, so a zero config grants nothing
        /// but the log line is still written. Gunner and LoneWolf are explicit no-ops, and any
        /// class not listed falls through with no effect.
        /// </summary>
        void ApplyInitialStatuses(Character character, ClassType type)
        {
            switch (type)
            {
                case ClassType.Leader:
                {
                    float curse   = ModConfig.Leader.InitCurseAmount.Value;
                    float petrify = ModConfig.Leader.InitPetrifyAmount.Value;
                    float stamina = ModConfig.Leader.InitExtraStamina.Value;
                    GrantInitialCurse(character, curse);
                    GrantInitialPetrify(character, petrify);
                    // Extra stamina is applied for any nonzero value, so a negative config reaches
                    // BoostExtraStamina as well.
                    if (stamina != 0f)
                        HostApi.BoostExtraStamina(character, stamina);
                    Plugin.Log.LogInfo("[RollOfTheScout] 宿命：" + Nick(character)
                                      + " 诅咒+" + curse + "，石化+" + petrify
                                      + "，额外体力+" + stamina);
                    break;
                }
                case ClassType.Logistician:
                {
                    float curse   = ModConfig.Logistician.InitCurseAmount.Value;
                    float petrify = ModConfig.Logistician.InitPetrifyAmount.Value;
                    GrantInitialCurse(character, curse);
                    GrantInitialPetrify(character, petrify);
                    Plugin.Log.LogInfo("[RollOfTheScout] 积损：" + Nick(character)
                                      + " 诅咒+" + curse + "，石化+" + petrify);
                    break;
                }
                case ClassType.Necromancer:
                {
                    float curse = ModConfig.Necromancer.InitCurseAmount.Value;
                    GrantInitialCurse(character, curse);
                    Plugin.Log.LogInfo("[RollOfTheScout] 骸骨：" + Nick(character)
                                      + " 诅咒+" + curse);
                    break;
                }
                case ClassType.Challenger:
                {
                    float curse   = ModConfig.Challenger.InitCurseAmount.Value;
                    float petrify = ModConfig.Challenger.InitPetrifyAmount.Value;
                    GrantInitialCurse(character, curse);
                    GrantInitialPetrify(character, petrify);
                    Plugin.Log.LogInfo("[RollOfTheScout] 极限：" + Nick(character)
                                      + " 诅咒+" + curse + "，石化+" + petrify);
                    break;
                }
                case ClassType.Pacifist:
                {
                    float curse = ModConfig.Pacifist.InitCurseAmount.Value;
                    GrantInitialCurse(character, curse);
                    Plugin.Log.LogInfo("[RollOfTheScout] 和平？：" + Nick(character)
                                      + " 诅咒+" + curse);
                    break;
                }
                // Narcissist and Band read differently named config entries from the other
                // classes, but both take the same curse-only path.
                case ClassType.Narcissist:
                {
                    float curse = ModConfig.Narcissist.RefinedInitCurse.Value;
                    GrantInitialCurse(character, curse);
                    Plugin.Log.LogInfo("[RollOfTheScout] 精致：" + Nick(character)
                                      + " 诅咒+" + curse);
                    break;
                }
                case ClassType.Band:
                {
                    float curse = ModConfig.Band.FrailInitCurse.Value;
                    GrantInitialCurse(character, curse);
                    Plugin.Log.LogInfo("[RollOfTheScout] 体弱：" + Nick(character)
                                      + " 诅咒+" + curse);
                    break;
                }
                case ClassType.MilesSoul:
                {
                    float baseCurse    = ModConfig.MilesSoul.InitCurse.Value;
                    float perLevel     = ModConfig.MilesSoul.CursePerLevel.Value;
                    // The per-level bonus is added only when CursePerLevel is positive and
                    // MilesNoCurseLevel returns false. For example, base 0.10 with perLevel 0.05
                    // gives 0.15, logged as 15 with the 5 bonus noted.
                    bool applyMilesBonus = perLevel > 0f && !MilesNoCurseLevel();
                    float curse        = applyMilesBonus ? baseCurse + perLevel : baseCurse;
                    GrantInitialCurse(character, curse);
                    // The amount actually granted, bonus included, is what gets recorded through
                    // RecordMilesCurse.
                    RecordMilesCurse(character, curse);
                    string id = _ledger.IdOf(character);
                    // The id is marked in _milesLevelBonusIncluded only when the bonus was applied
                    // while _pendingNewLevel is set and the id is known. An unmarked id means this
                    // grant did not include the level's bonus.
                    if (applyMilesBonus && _pendingNewLevel && !string.IsNullOrEmpty(id))
                        _milesLevelBonusIncluded.Add(id);
                    Plugin.Log.LogInfo("[RollOfTheScout] 受诅残魂：" + Nick(character)
                                      + " 诅咒+" + (curse * 100f).ToString("0.#")
                                      + (applyMilesBonus ? "（含本层众魂阻挠 +" + (perLevel * 100f).ToString("0.#") + "）" : "")
                                      + "（已记录为保护基准）");
                    break;
                }
                case ClassType.Gunner:
                case ClassType.LoneWolf:
                    break;
            }
        }

        /// <summary>
        /// Sets Curse to an absolute value rather than adding to it, so a repeated grant does not
        /// stack. A correction entry is then queued for TickInitialCurseGrant, which retries every
        /// InitialCurseRecheckDelay seconds for up to 20 seconds. Zero or negative amounts and null
        /// characters do nothing, and a character without a ledger id gets the set but no follow-up
        /// checks.
        /// </summary>
        void GrantInitialCurse(Character character, float curse)
        {
            if (curse <= 0f || character == null) return;
            HostApi.SetStatusAbsolute(character, CharacterAfflictions.STATUSTYPE.Curse, curse);
            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id)) return;
            _initialCurse[id] = new InitialCurseGrant
            {
                Target = curse,
                NextCheck = Time.time + InitialCurseRecheckDelay,
                Deadline = Time.time + 20f,
            };
        }

        /// <summary>
        /// Advances one character's pending initial-curse correction. The entry is dropped when the
        /// character is gone, when the host reads a value close enough to the target, or when
        /// retries or the deadline run out. Otherwise the target is set again, at most once per
        /// recheck delay.
        /// </summary>
        void TickInitialCurseGrant(Character character, string id)
        {
            InitialCurseGrant grant;
            if (!_initialCurse.TryGetValue(id, out grant)) return;
            if (character == null || character.data == null)
            {
                _initialCurse.Remove(id);
                return;
            }
            float current = HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Curse);
            // The tolerance is 1.25 points, since statuses are fractions. With a target of 0.30, a
            // reading of 0.29 passes (0.29 ≥ 0.2875), while 0.28 leads to another set.
            if (current >= grant.Target - 1.25f / 100f)
            {
                _initialCurse.Remove(id);
                return;
            }
            // The success check comes before the timeout check, so a value that arrives late is
            // removed quietly without the warning. The timeout is checked before NextCheck, so
            // waiting for the next check never runs past the deadline.
            if (grant.Retries >= InitialCurseMaxRetries || Time.time >= grant.Deadline)
            {
                Plugin.Log.LogWarning("[RollOfTheScout] 开局诅咒校正结束："
                    + Nick(character) + " 主机可见 " + (current * 100f).ToString("0.#")
                    + " / 目标 " + (grant.Target * 100f).ToString("0.#")
                    + "（客机未把该变化同步回主机时属正常现象）。");
                _initialCurse.Remove(id);
                return;
            }
            if (Time.time < grant.NextCheck) return;
            HostApi.SetStatusAbsolute(character, CharacterAfflictions.STATUSTYPE.Curse, grant.Target);
            // Counts this retry toward InitialCurseMaxRetries and schedules the next attempt one
            // recheck delay later.
            grant.Retries++;
            grant.NextCheck = Time.time + InitialCurseRecheckDelay;
            Plugin.Log.LogInfo("[RollOfTheScout] 开局诅咒补发（第 " + grant.Retries + " 次）："
                + Nick(character) + " 校正为 " + (grant.Target * 100f).ToString("0.#"));
        }

        /// <summary>
        /// Converts the petrify fraction to a whole percent, rounded and clamped to 0..100, before
        /// setting it. For example 0.256 becomes 26, 1.7 becomes 100, and 0.004 rounds to 0 and is
        /// skipped. The same percent is queued in _petrifyRestores with a deadline so it can be
        /// re-applied later, tagged with a reason string for logging.
        /// </summary>
        void GrantInitialPetrify(Character character, float petrifyFraction)
        {
            if (character == null || petrifyFraction <= 0f) return;
            int percent = Mathf.Clamp(Mathf.RoundToInt(petrifyFraction * 100f), 0, 100);
            if (percent <= 0) return;
            HostApi.SetPetrify(character, percent);
            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id)) return;
            _petrifyRestores[id] = new PetrifyRestore
            {
                Target = percent,
                NextCheck = Time.time + PetrifyRecheckDelay,
                Deadline = Time.time + PetrifyRestoreTimeout,
                Reason = "开局石化",
            };
        }

        /// <summary>
        /// Equips Explorers and Doctors with a backpack of weighted-random items once per level.
        /// Success adds the id to _levelGranted. A failure raises the attempt count and is retried
        /// on later calls until MaxGrantAttempts, with a warning logged only for the first failure.
        /// Each attempt draws a fresh random set.
        /// </summary>
        void GrantLevelItems(List<Character> characters)
        {
            if (!_ledger.HasClassInRoom(ClassType.Explorer)
                && !_ledger.HasClassInRoom(ClassType.Doctor))
                return;
            foreach (var character in characters)
            {
                ClassType type = _ledger.GetClass(character);
                if (type != ClassType.Explorer && type != ClassType.Doctor)
                    continue;
                string id = _ledger.IdOf(character);
                // Both the already-granted check and the missing-id check come before any work, so
                // repeated per-frame calls stay cheap once a character is done.
                if (string.IsNullOrEmpty(id) || _levelGranted.Contains(id))
                    continue;
                if (IsDead(character))
                    continue;
                int attempts;
                // A missing entry leaves attempts at 0, which is how a first try is recognized for
                // the one-time warning below.
                _levelGrantAttempts.TryGetValue(id, out attempts);
                if (attempts >= MaxGrantAttempts)
                    continue;

                List<WeightedItem> pool = type == ClassType.Explorer
                    ? BuildExplorerPool()
                    : BuildDoctorPool();
                int count = type == ClassType.Explorer
                    ? ModConfig.Explorer.BackpackItemCount.Value
                    : ModConfig.Doctor.BackpackItemCount.Value;
                // The configured item count is clamped to 0..4; for example 6 becomes 4 and -1
                // becomes 0.
                count = Mathf.Clamp(count, 0, 4);
                List<string> picked = WeightedPicker.PickMany(pool, count);
                if (HostApi.EquipBackpack(character, picked))
                {
                    _levelGranted.Add(id);
                    _levelGrantAttempts.Remove(id);
                    Plugin.Log.LogInfo("[RollOfTheScout] 已为 " + Nick(character)
                                      + " 直接装备背包："
                                      + string.Join("、", picked.ToArray()));
                }
                else
                {
                    _levelGrantAttempts[id] = attempts + 1;
                    if (attempts == 0)
                    {
                        Plugin.Log.LogWarning("[RollOfTheScout] 为 " + Nick(character)
                                              + " 装备背包失败，将在后续帧重试。");
                    }
                }
            }
        }

        /// <summary>
        /// Gives each Necromancer the configured number of BookOfBones items each level. Each book
        /// tries the inventory first and falls back to spawning at the character's feet. The grant
        /// completes only when every book was placed one way or the other. An inventory that is not
        /// ready skips the character without using up an attempt.
        /// </summary>
        void GrantNecromancerBooks(List<Character> characters)
        {
            if (!_ledger.HasClassInRoom(ClassType.Necromancer)) return;
            int count = Mathf.Max(0, ModConfig.Necromancer.BookCount.Value);
            if (count <= 0) return;
            foreach (var character in characters)
            {
                if (_ledger.GetClass(character) != ClassType.Necromancer)
                    continue;
                string id = _ledger.IdOf(character);
                if (string.IsNullOrEmpty(id) || _levelGranted.Contains(id))
                    continue;
                if (IsDead(character))
                    continue;
                if (!HostApi.IsInventoryReady(character))
                    continue;
                int attempts;
                _levelGrantAttempts.TryGetValue(id, out attempts);
                if (attempts >= MaxGrantAttempts)
                    continue;
                int done = 0;
                for (int i = 0; i < count; i++)
                {
                    ItemSlot placed;
                    // An inventory placement counts as delivered, and continue skips the ground
                    // fallback for that book.
                    if (HostApi.GiveItemToInventorySlots(character, "BookOfBones", out placed)) { done++; continue; }
                    Item ground = HostApi.SpawnItemAtFeet(character, "BookOfBones");
                    // A book dropped at the feet also counts toward done, and each drop is logged
                    // separately.
                    if (ground != null) { done++;
                        Plugin.Log.LogInfo("[RollOfTheScout] 骸骨：" + Nick(character)
                                           + " 物品栏已满，骸骨之书改在脚下生成。");
                    }
                }
                // On a shortfall, the next call runs the full loop of count books again, since
                // done is not carried over between calls.
                if (done >= count)
                {
                    _levelGranted.Add(id);
                    _levelGrantAttempts.Remove(id);
                    Plugin.Log.LogInfo("[RollOfTheScout] 骸骨：" + Nick(character)
                                      + " 本层获得 " + count + " 本骸骨之书。");
                }
                else
                {
                    _levelGrantAttempts[id] = attempts + 1;
                    if (attempts == 0)
                    {
                        Plugin.Log.LogWarning("[RollOfTheScout] 骸骨：" + Nick(character)
                                              + " 骸骨之书发放失败，将在后续帧重试（已发 "
                                              + done + "/" + count + "）。");
                    }
                }
            }
        }

        /// <summary>
        /// Same grant-and-retry pattern as the book grant, but for StandardBearers and the
        /// checkpoint flag prefab, using the same _levelGranted and _levelGrantAttempts sets keyed
        /// by id.
        /// </summary>
        void GrantStandardBearerFlags(List<Character> characters)
        {
            if (!_ledger.HasClassInRoom(ClassType.StandardBearer)) return;
            int count = Mathf.Max(0, ModConfig.StandardBearer.FlagCount.Value);
            if (count <= 0) return;
            foreach (var character in characters)
            {
                if (_ledger.GetClass(character) != ClassType.StandardBearer)
                    continue;
                string id = _ledger.IdOf(character);
                if (string.IsNullOrEmpty(id) || _levelGranted.Contains(id))
                    continue;
                if (IsDead(character))
                    continue;
                if (!HostApi.IsInventoryReady(character))
                    continue;
                int attempts;
                _levelGrantAttempts.TryGetValue(id, out attempts);
                if (attempts >= MaxGrantAttempts)
                    continue;
                int done = 0;
                const string flagPrefab = "Flag_Plantable_Checkpoint";
                for (int i = 0; i < count; i++)
                {
                    ItemSlot placed;
                    if (HostApi.GiveItemToInventorySlots(character, flagPrefab, out placed)) { done++; continue; }
                    Item ground = HostApi.SpawnItemAtFeet(character, flagPrefab);
                    if (ground != null) { done++;
                        Plugin.Log.LogInfo("[RollOfTheScout] 执旗：" + Nick(character)
                                           + " 物品栏已满，检查点旗标改在脚下生成。");
                    }
                }
                if (done >= count)
                {
                    _levelGranted.Add(id);
                    _levelGrantAttempts.Remove(id);
                    Plugin.Log.LogInfo("[RollOfTheScout] 执旗：" + Nick(character)
                                      + " 本层获得 " + count + " 个检查点旗标。");
                }
                else
                {
                    _levelGrantAttempts[id] = attempts + 1;
                    if (attempts == 0)
                    {
                        Plugin.Log.LogWarning("[RollOfTheScout] 执旗：" + Nick(character)
                                              + " 检查点旗标发放失败，将在后续帧重试（已发 "
                                              + done + "/" + count + "）。");
                    }
                }
            }
        }

        /// <summary>
        /// Once per level, lowers each living Saint's Hunger by the configured amount and, when
        /// FastingInvincible is on, feeds a FortifiedMilk through FeedTransientItem. There is no
        /// retry counter and no inventory-ready wait. The id is marked granted right after these
        /// calls, whatever they did.
        /// </summary>
        void GrantSaintFasting(List<Character> characters)
        {
            if (!_ledger.HasClassInRoom(ClassType.Saint)) return;
            float hunger = ModConfig.Saint.FastingHunger.Value;
            if (hunger <= 0f) return;
            foreach (var character in characters)
            {
                if (_ledger.GetClass(character) != ClassType.Saint)
                    continue;
                string id = _ledger.IdOf(character);
                if (string.IsNullOrEmpty(id) || _levelGranted.Contains(id))
                    continue;
                if (IsDead(character))
                    continue;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Hunger, -hunger);
                if (ModConfig.Saint.FastingInvincible.Value)
                    FeedTransientItem(character, "FortifiedMilk", "辟谷养生");
                _levelGranted.Add(id);
                Plugin.Log.LogInfo("[RollOfTheScout] 辟谷养生：" + Nick(character)
                    + " 进入新关卡，饥饿-" + (hunger * 100f).ToString("0.#")
                    + (ModConfig.Saint.FastingInvincible.Value ? "，并获得一次无敌（奶白金）" : ""));
            }
        }

        /// <summary>
        /// Cooking hook that runs only during a run and only for an item held by a character. It
        /// reads CookedAmount as it stands when the hook runs and checks whether the item is food,
        /// then hands off by the holder's class. Only MasterChef and Cook have cooking effects.
        /// </summary>
        public void OnItemCooked(ItemCooking cooking)
        {
            if (!_inRun) return;
            if (cooking == null) return;
            Item item = cooking.item;
            if (item == null) return;
            Character chef = item.holderCharacter;
            if (chef == null) return;

            int cookedBefore = item.GetData<IntItemData>(DataEntryKey.CookedAmount).Value;
            bool isFood = IsFoodItem(cooking);

            ClassType type = _ledger.GetClass(chef);
            if (type == ClassType.MasterChef)
                OnMasterChefCooked(chef, item, isFood);
            else if (type == ClassType.Cook)
                OnCookCooked(chef, item, cookedBefore, isFood);
        }

        /// <summary>
        /// An item counts as food when an Action_RestoreHunger component sits on the same
        /// GameObject as its ItemCooking component.
        /// </summary>
        static bool IsFoodItem(ItemCooking cooking)
        {
            return cooking != null
                && cooking.gameObject.GetComponent<Action_RestoreHunger>() != null;
        }

        /// <summary>
        /// MasterChef effects for each cook. Hunger drops by the configured amount. A per-id cook
        /// counter adds Poison on every Nth cook. Cooking a non-food item gives extra stamina at
        /// most once per interval. The summary log is always written, even when the hunger
        /// reduction is zero.
        /// </summary>
        void OnMasterChefCooked(Character chef, Item item, bool isFood)
        {
            float hunger = ModConfig.MasterChef.CookHungerReduce.Value;
            if (hunger > 0f)
                HostApi.ApplyStatus(chef, CharacterAfflictions.STATUSTYPE.Hunger, -hunger);

            string id = _ledger.IdOf(chef);
            string prefab = item.gameObject.name;
            int poisonEvery = ModConfig.MasterChef.GasPoisonEveryCooks.Value;
            float poisonAmt = ModConfig.MasterChef.GasPoisonAmount.Value;
            if (poisonEvery > 0 && poisonAmt > 0f && !string.IsNullOrEmpty(id))
            {
                int count;
                _chefCookCount.TryGetValue(id, out count);
                // The counter only advances while the poison rule is active, so cooks made with it
                // disabled do not count toward the next poisoning.
                count++;
                _chefCookCount[id] = count;
                // With GasPoisonEveryCooks = 3, poison lands on cooks 3, 6, 9 and so on.
                if (count % poisonEvery == 0)
                {
                    HostApi.ApplyStatus(chef, CharacterAfflictions.STATUSTYPE.Poison, poisonAmt);
                    Plugin.Log.LogInfo("[RollOfTheScout] 煤气中毒：" + Nick(chef)
                                       + " 本局已烤制 " + count + " 次，中毒+"
                                       + (poisonAmt * 100f).ToString("0.#") + "。");
                }
            }

            float interval = ModConfig.MasterChef.BreakerIntervalSeconds.Value;
            float staminaBonus = ModConfig.MasterChef.BreakerStamina.Value;
            if (!isFood && interval > 0f && staminaBonus > 0f && !string.IsNullOrEmpty(id))
            {
                float until;
                // A missing entry means no cooldown yet, so the first non-food cook grants
                // immediately; later ones wait until Time.time reaches the stored time.
                if (!_chefBreakerUntil.TryGetValue(id, out until) || Time.time >= until)
                {
                    _chefBreakerUntil[id] = Time.time + interval;
                    HostApi.BoostExtraStamina(chef, staminaBonus);
                    Plugin.Log.LogInfo("[RollOfTheScout] 破坏大师：" + Nick(chef)
                                       + " 烤制非食物物品（" + prefab + "），额外体力+"
                                       + (staminaBonus * 100f).ToString("0.#") + "。");
                }
            }

            Plugin.Log.LogInfo("[RollOfTheScout] 烹饪：" + Nick(chef)
                               + " 烤制了 " + prefab + "（" + (isFood ? "食物" : "非食物")
                               + "），饥饿-" + (hunger * 100f).ToString("0.#") + "。");
        }

        /// <summary>
        /// Cook bonus for the first cooking of a food item: everyone within the radius gets less
        /// Hunger and extra stamina. Re-cooking food that is already cooked, or cooking anything
        /// that is not food, does nothing. The radius must be positive and at least one of the two
        /// amounts positive.
        /// </summary>
        void OnCookCooked(Character cook, Item item, int cookedBefore, bool isFood)
        {
            if (!isFood || cookedBefore != 0) return;
            float radius    = ModConfig.Cook.SupplyRadius.Value;
            float hungerAmt = ModConfig.Cook.SupplyHungerReduce.Value;
            float stamAmt   = ModConfig.Cook.SupplyStamina.Value;
            if (radius <= 0f || (hungerAmt <= 0f && stamAmt <= 0f))
                return;
            IReadOnlyList<Character> nearby = HostApi.GetCharactersInRadius(cook.Center, radius);
            int served = 0;
            // The loop does not skip the cook, so the cook benefits too whenever
            // GetCharactersInRadius includes them; served counts every non-null character reached.
            foreach (var target in nearby)
            {
                if (target == null) continue;
                if (hungerAmt > 0f)
                    HostApi.ApplyStatus(target, CharacterAfflictions.STATUSTYPE.Hunger, -hungerAmt);
                if (stamAmt > 0f)
                    HostApi.BoostExtraStamina(target, stamAmt);
                served++;
            }
            Plugin.Log.LogInfo("[RollOfTheScout] 饮食供给：" + Nick(cook)
                               + " 烤制了未烤过的食物 " + item.gameObject.name
                               + "，" + "半径 " + radius.ToString("0.#") + " 米内 "
                               + served + " 名玩家 饥饿-" + (hungerAmt * 100f).ToString("0.#")
                               + "、额外体力+" + (stamAmt * 100f).ToString("0.#") + "。");
        }

        /// <summary>
        /// Handles a Cook eating a food item. Food with CookedAmount of 1 or more lowers Hunger and
        /// Injury and can add stamina. Uncooked food adds Injury, Poison and Drowsy unless the
        /// prefab is on the stress blacklist. Other classes and non-food items are ignored.
        /// </summary>
        public void OnCookItemConsumed(Item item, Character character)
        {
            if (!_inRun) return;
            if (item == null || character == null) return;
            if (_ledger.GetClass(character) != ClassType.Cook) return;
            if (item.gameObject.GetComponent<Action_RestoreHunger>() == null) return;

            int cooked = item.GetData<IntItemData>(DataEntryKey.CookedAmount).Value;
            if (cooked >= 1)
            {
                float hunger = ModConfig.Cook.SafetyHungerReduce.Value;
                float injury = ModConfig.Cook.SafetyInjuryReduce.Value;
                float stamina = ModConfig.Cook.SafetyStamina.Value;
                // Positive configured reductions become negative deltas, and anything zero or
                // negative becomes 0. The pair call is made even when both amounts are 0.
                float hungerAmt = hunger > 0f ? -hunger : 0f;
                float safetyInjuryAmt = injury > 0f ? -injury : 0f;
                HostApi.ApplyStatusPair(character,
                    CharacterAfflictions.STATUSTYPE.Hunger, hungerAmt,
                    CharacterAfflictions.STATUSTYPE.Injury, safetyInjuryAmt);
                if (stamina > 0f)
                    HostApi.BoostExtraStamina(character, stamina);
                Plugin.Log.LogInfo("[RollOfTheScout] 食品安全：" + Nick(character)
                                   + " 食用了烤熟的食物（" + item.gameObject.name + "），"
                                   + "饥饿-" + (hunger * 100f).ToString("0.#")
                                   + "、损伤-" + (injury * 100f).ToString("0.#")
                                   + "、额外体力+" + (stamina * 100f).ToString("0.#") + "。");
                // Returns here so that cooked food never reaches the uncooked stress path below.
                return;
            }

            string prefab = PrefabNameOf(item);
            // The raw config string and the parsed set are passed together, with the raw text by
            // ref so the helper can update that cached text alongside _cookStressBlacklist.
            if (NameListContains(ModConfig.Cook.StressBlacklist.Value,
                                 ref _cookStressBlacklistRaw, _cookStressBlacklist, prefab))
                return;
            float injuryA = ModConfig.Cook.StressInjury.Value;
            float poisonA = ModConfig.Cook.StressPoison.Value;
            float drowsyA = ModConfig.Cook.StressDrowsy.Value;
            // Negative configured amounts are floored to 0 so they cannot heal. The log below
            // prints the raw config values, though.
            float injuryAmt = injuryA > 0f ? injuryA : 0f;
            float poisonAmt = poisonA > 0f ? poisonA : 0f;
            float drowsyAmt = drowsyA > 0f ? drowsyA : 0f;
            HostApi.ApplyStatuses(character,
                CharacterAfflictions.STATUSTYPE.Injury, injuryAmt,
                CharacterAfflictions.STATUSTYPE.Poison, poisonAmt,
                CharacterAfflictions.STATUSTYPE.Drowsy, drowsyAmt);
            Plugin.Log.LogInfo("[RollOfTheScout] 创伤应激：" + Nick(character)
                               + " 食用了未烤熟的食物（" + item.gameObject.name + "），"
                               + "损伤+" + (injuryA * 100f).ToString("0.#")
                               + "、中毒+" + (poisonA * 100f).ToString("0.#")
                               + "、困倦+" + (drowsyA * 100f).ToString("0.#") + "。");
        }

        /// <summary>
        /// Gives one PortableStovetopItem, trying the inventory first and then spawning it at the
        /// character's feet. It returns true if either worked, and logs a warning and returns false
        /// only when both failed. The reason string becomes the log prefix.
        /// </summary>
        bool GrantStove(Character character, string reason)
        {
            ItemSlot slot;
            if (HostApi.GiveItemToInventorySlots(character, "PortableStovetopItem", out slot))
            {
                Plugin.Log.LogInfo("[RollOfTheScout] " + reason + "：" + Nick(character)
                                    + " 物品栏获得 1 个便携烤炉。");
                return true;
            }
            Item ground = HostApi.SpawnItemAtFeet(character, "PortableStovetopItem");
            if (ground != null)
            {
                Plugin.Log.LogInfo("[RollOfTheScout] " + reason + "：" + Nick(character)
                                    + " 物品栏已满，便携烤炉改在脚下生成。");
                return true;
            }
            Plugin.Log.LogWarning("[RollOfTheScout] " + reason + "：" + Nick(character)
                                   + " 的便携烤炉发放失败（物品栏已满且脚下生成失败）。");
            return false;
        }

        /// <summary>
        /// Gives MasterChefs their starting stoves. Completion is tracked in _initialApplied and
        /// _initialAttempts, not in the per-level sets, so it does not collide with the
        /// once-per-level grants. Success and failure are logged only per stove, inside GrantStove.
        /// </summary>
        void EnsureMasterChefStove(List<Character> characters)
        {
            if (!_ledger.HasClassInRoom(ClassType.MasterChef)) return;
            int count = Mathf.Max(0, ModConfig.MasterChef.InitialStoveCount.Value);
            if (count <= 0) return;
            foreach (var character in characters)
            {
                if (_ledger.GetClass(character) != ClassType.MasterChef) continue;
                string id = _ledger.IdOf(character);
                if (string.IsNullOrEmpty(id) || _initialApplied.Contains(id)) continue;
                if (IsDead(character)) continue;
                if (!HostApi.IsInventoryReady(character)) continue;
                int attempts;
                _initialAttempts.TryGetValue(id, out attempts);
                if (attempts >= MaxGrantAttempts) continue;
                // A partial result raises the attempt count, and the next call tries the full
                // count of stoves again.
                int done = 0;
                for (int i = 0; i < count; i++)
                {
                    if (GrantStove(character, "自带厨具")) done++;
                }
                if (done >= count)
                {
                    _initialApplied.Add(id);
                    _initialAttempts.Remove(id);
                }
                else
                {
                    _initialAttempts[id] = attempts + 1;
                }
            }
        }

        /// <summary>
        /// Gives each Cook the configured number of stoves every level, with the same granted set,
        /// attempt limit and first-failure warning as the book and flag grants.
        /// </summary>
        void GrantCookStoves(List<Character> characters)
        {
            if (!_ledger.HasClassInRoom(ClassType.Cook)) return;
            int count = Mathf.Max(0, ModConfig.Cook.InitialStoveCount.Value);
            if (count <= 0) return;
            foreach (var character in characters)
            {
                if (_ledger.GetClass(character) != ClassType.Cook) continue;
                string id = _ledger.IdOf(character);
                if (string.IsNullOrEmpty(id) || _levelGranted.Contains(id)) continue;
                if (IsDead(character)) continue;
                if (!HostApi.IsInventoryReady(character)) continue;
                int attempts;
                _levelGrantAttempts.TryGetValue(id, out attempts);
                if (attempts >= MaxGrantAttempts) continue;
                int done = 0;
                for (int i = 0; i < count; i++)
                {
                    if (GrantStove(character, "后勤保障")) done++;
                }
                if (done >= count)
                {
                    _levelGranted.Add(id);
                    _levelGrantAttempts.Remove(id);
                    Plugin.Log.LogInfo("[RollOfTheScout] 后勤保障：" + Nick(character)
                                      + " 本层获得 " + count + " 个便携烤炉。");
                }
                else
                {
                    _levelGrantAttempts[id] = attempts + 1;
                    if (attempts == 0)
                    {
                        Plugin.Log.LogWarning("[RollOfTheScout] 后勤保障：" + Nick(character)
                                              + " 便携烤炉发放失败，将在后续帧重试（已发 "
                                              + done + "/" + count + "）。");
                    }
                }
            }
        }

        /// <summary>
        /// Compares the held item's itemID with that of the database's PortableStovetopItem.
        /// Returns false if there is no character, no held item, or the database lookup fails.
        /// </summary>
        static bool IsHoldingStove(Character character)
        {
            if (character == null || character.data == null) return false;
            Item held = character.data.currentItem;
            if (held == null) return false;
            Item stove;
            if (!ItemDatabase.TryGetItem("PortableStovetopItem", out stove) || stove == null)
                return false;
            return held.itemID == stove.itemID;
        }

        /// <summary>
        /// True when any character other than the cook within the radius has the Logistician class.
        /// A null cook or a radius of zero or less returns false without querying.
        /// </summary>
        bool HasLogisticianNearby(Character cook, float radius)
        {
            if (cook == null || radius <= 0f) return false;
            IReadOnlyList<Character> nearby = HostApi.GetCharactersInRadius(cook.Center, radius);
            foreach (var other in nearby)
            {
                if (other == null || other == cook) continue;
                if (_ledger.GetClass(other) == ClassType.Logistician) return true;
            }
            return false;
        }

        /// <summary>
        /// True when any character within the radius, the cook included, has Hunger strictly above
        /// the threshold. With a threshold of 0.5, a hunger of exactly 0.5 does not count. Unlike
        /// the Logistician check, there is no guard on the radius.
        /// </summary>
        static bool HasHungryPlayerNearby(Character cook, float radius, float threshold)
        {
            if (cook == null) return false;
            IReadOnlyList<Character> nearby = HostApi.GetCharactersInRadius(cook.Center, radius);
            foreach (var other in nearby)
            {
                if (other == null) continue;
                float hunger = HostApi.GetStatus(other, CharacterAfflictions.STATUSTYPE.Hunger);
                if (hunger > threshold) return true;
            }
            return false;
        }

        /// <summary>
        /// Picks a uniformly random food name. Names from CookFoodPool are kept only if
        /// ItemDatabase resolves them, so a name listed twice is twice as likely. If none resolve,
        /// every database item that has Action_RestoreHunger is used instead. Returns null when
        /// both lists are empty.
        /// </summary>
        string PickRandomFood()
        {
            var configured = CookFoodPool();
            var valid = new List<string>();
            foreach (string name in configured)
            {
                Item item;
                if (ItemDatabase.TryGetItem(name, out item) && item != null)
                    valid.Add(name);
            }
            if (valid.Count == 0)
            {
                ItemDatabase database = Zorro.Core.SingletonAsset<ItemDatabase>.Instance;
                if (database != null && database.Objects != null)
                {
                    foreach (Item item in database.Objects)
                    {
                        if (item == null) continue;
                        if (item.gameObject.GetComponent<Action_RestoreHunger>() == null) continue;
                        valid.Add(item.gameObject.name);
                    }
                }
            }
            if (valid.Count == 0) return null;
            // The integer overload of Random.Range excludes its upper bound, so the index always
            // falls in 0..Count-1.
            int index = UnityEngine.Random.Range(0, valid.Count);
            return valid[index];
        }
    }
}
