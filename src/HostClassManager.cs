/*
 * Runs host-side class assignment in a Photon room. In Awake, the Unity component registers itself
 * as the singleton and as a Photon event callback, then subscribes once each to the global
 * item-consumed and soul-freed events. HandleItemConsumed passes each eaten item to every class
 * handler in a fixed order, and OnMilesSoulFreed and OnAncientStatueUsed apply room-wide class
 * effects. Reclassing has three entry points: eating the configured item, playing the configured
 * emote, or eating a meme item that forces Veltavan. All three end in ApplyClassChange, which
 * clears negative statuses and the per-id grant records so the new class's start flow runs again.
 * The event handlers return early outside a run, and per-id dedup windows collapse duplicate
 * events that arrive within a fraction of a second.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace RollOfTheScout
{
    /// <summary>
    /// 房主权威的职业分配管理器。
    /// </summary>
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still points at this object, so
        /// destroying an older instance does not wipe a newer one.
        /// </summary>
        public static HostClassManager Instance { get; private set; }

        /// <summary>
        /// TryReclass stamps Time.time plus this window per id. A stamp at 10.0 gives a guard of
        /// 10.5, so a second trigger at 10.2 is dropped and one at 10.6 proceeds.
        /// </summary>
        private const float ReclassDedupWindow = 0.5f; // 0.5 秒内同一角色只触发一次
        /// <summary>
        /// ResolveEmoteName returns this internal name for the Chinese label and for the NoNo and
        /// No No aliases.
        /// </summary>
        private const string EmoteNoNo = "A_Scout_Emote_Nono";

        /// <summary>
        /// While this is above zero, OnReclassEmotePlayed returns at once, so emotes started by the
        /// mod's own effects cannot trigger a reclass.
        /// </summary>
        private int _suppressReclassEmote; // 跳过 OnReclassEmotePlayed 中的转职处理
        /// <summary>
        /// IsReclassEmote logs its conflict warning only when the raw config differs from this
        /// value, so each distinct bad setting is warned about once rather than on every emote.
        /// </summary>
        private string _reclassEmoteWarnedRaw; // 「转职-表情」与强制表情冲突时，已警告过的原始配置值（去重，避免刷屏）

        /// <summary>
        /// Per-id window that OnVeltavanMemeConsumed keeps in _memeGuardUntil, so one eat that
        /// raises several consume events converts the character only once.
        /// </summary>
        private const float MemeDedupWindow = 0.5f;
        /// <summary>
        /// Raw MemeItem text last parsed; IsMemeTriggerItem rebuilds _memeItems only when the
        /// current config value differs from it.
        /// </summary>
        private string _memeItemRaw;
        /// <summary>
        /// Per-id window kept in _savageEatGuardUntil, so duplicate consume events for one eat
        /// apply Savage injury once.
        /// </summary>
        private const float SavageEatDedupWindow = 0.5f;
        /// <summary>
        /// Created once and reused, so EnsureConsumeSubscription compares the same delegate
        /// instance that it subscribed and does not add a duplicate.
        /// </summary>
        private Action<Item, Character> _onItemConsumed;
        private float _nextConsumeSubCheck;

        private const float MoraleRevertRecheckDelay = 0.6f;
        private const float MoraleRevertTimeout = 6f;
        private const float StatusIncrement = 0.025f;
        private const float StatusPresenceEpsilon = 0.0001f;
        private const float InitialCurseRecheckDelay = 2f;
        private const int InitialCurseMaxRetries = 2;
        private const float PetrifyRecheckDelay = 1.5f;
        private const float PetrifyRestoreTimeout = 12f;
        private const float SprintApplyTimeout = 10f;
        private const float SprintEndTimeout = 180f;
        private const float StaminaApplyTimeout = 10f;
        private const float StaminaEndTimeout = 180f;
        private const float DrowsyAppearTimeout = 60f;
        private const float DrowsyEndTimeout = 120f;

        /// <summary>
        /// The event handlers here return early while this is false, so no reclass, meme,
        /// soul-freed, statue or new-level logic runs outside a run.
        /// </summary>
        private bool _inRun;
        /// <summary>
        /// Only NotifyNewLevel sets this, and its 8-second cooldown stops repeated detections from
        /// setting it again.
        /// </summary>
        private bool _pendingNewLevel;

        private float _pollTimer;
        private float _inspireTimer;
        private float _inspireDrowsyTimer;
        private float _airdropTimer;
        private float _poisonTimer;
        private float _nursingTimer;
        private float _explorerHungerTimer;
        private float _explorerSprintTimer;
        private float _pandoraTimer;
        private float _pandoraCurseTimer;
        private float _savageCleanseTimer;
        private float _savageBananaTimer;
        private float _mDrainTimer;
        private float _mToleranceTimer;
        private float _scoutSoloTimer;
        private float _scoutPeerInjuryTimer;
        private float _scoutPeerHungerTimer;
        private float _scoutAllyInjuryTimer;
        private float _scoutAllyHungerTimer;
        private float _dancerDanceTimer;
        private float _veltavanVoiceTimer;
        private float _veltavanSlipTimer;
        private float _veltavanEggTimer;
        private float _veltavanEggStaminaTimer;
        private float _veltavanAllSameTimer;
        private float _saintTeachTimer;
        private float _saintPerfectionTimer;
        private float _saintFallTimer;
        private float _necSkeletonStaminaTimer;
        private float _necSkeletonCurseTimer;
        private float _necAuraTimer;
        private float _necAuraInvincibleTimer;
        private float _nightHeatTimer;
        private bool _nightHeatLogged;
        private float _mageScrollTimer;
        private float _chefStoveTimer;
        private float _chefHeatTimer;
        private float _cookStoveTimer;
        private float _cookFoodTimer;
        private float _cookStressTimer;
        private float _hamsterExtraTimer;
        private float _firefighterHealTimer;
        private float _downedPollTimer;
        /// <summary>
        /// A 0.15-second interval works out to roughly 6 to 7 polls per second (1 / 0.15 ≈ 6.7).
        /// </summary>
        private const float DownedPollInterval = 0.15f;
        // 蹭防晒霜防重入（每角色 1.5 秒内只触发一次）
        private const float NarcissistSunscreenDedupWindow = 1.5f;
        private float _loneWolfSoloTimer;
        private float _loneWolfDrowsyTimer;
        private float _gunnerCannonTimer;
        private float _bandInstrumentTimer;
        private float _bandGroupTimer;
        private float _bandTransferTimer;
        private string _bandTransferItemsRaw;
        private float _milesCurseTimer;
        // 首次发放后的快重试节拍
        private const float MilesCurseFastRetrySeconds = 2.5f;
        // 进入稳定节拍后的轮询间隔
        private const float MilesCurseSlowRetrySeconds = 20f;
        // 首次发放前的快速重试次数
        private const int MilesCurseFastRetryCount = 3;
        // 封魂咒：一次「使用」物品的折叠窗口（秒）
        private const float MilesUseDedupWindow = 0.3f;
        // 石化触发安静窗口（秒）
        private const float MilesPetrifyQuietWindow = 0.75f;
        // 安静窗口内最多延后多久（秒）
        private const float MilesPetrifyMaxDefer = 4f;
        private float _milesPetrifyTimer;
        private float _milesNearbyTimer;
        private const float MilesPetrifyReduceDelay = 0.35f;
        private float _milesRuleZeroPollTimer;
        private const float MilesZeroPetrifySendInterval = 0.25f;
        private const float MilesPreUsePetrifyLifetime = 1.5f;
        // 封魂咒：解印成功只触发一次全场净化与额外体力
        private bool _milesSealFreedDone;
        private string _quDecomposerRaw;
        private float _quBlockchainTimer;
        private float _quManyTimer;
        private float _astronautBalloonTimer;
        private float _nasaTimer;
        private const float AstronautEatDedupWindow = 0.5f;
        private string _flyBlacklistRaw;
        private string _fibrosisBlacklistRaw;  // 纤维化名单解析缓存
        /// <summary>
        /// Static because the static IsSavageForbiddenFood passes it by ref to NameListContains
        /// together with the parsed list.
        /// </summary>
        private static string _savageEatBlacklistRaw;   // 食用名单解析缓存
        private string _cookStressBlacklistRaw; // 压力名单解析缓存
        private string _spaceFoodBlacklistRaw; // 太空食物名单解析缓存
        private string _scoutLuggagePoolRaw;   // 童军行李随机池解析缓存
        private string _cookFoodPoolRaw;       // 标准流程·厨师备餐池解析缓存
        private float _langwangBerryTimer;
        private float _langwangAddictionTimer;
        private const float LangwangEatDedupWindow = 0.5f;
        private string _langwangBerryRaw;
        private float _atacvSilenceTimer;
        private float _atacvRopeGraceUntil;
        private bool _atacvDropSignalSeen;
        private bool _atacvDropFallbackLogged;
        private const float AtacvCosmeticCheckInterval = 5f;
        private const int AtacvCosmeticMaxAttempts = 25;
        private bool _atacvCosmeticDumped;
        private float _programmerBugTimer;
        private float _programmerNightTimer;
        private float _programmerCleanTimer;
        private float _programmerCopyTimer;
        private string _programmerStatusTypesRaw;
        // 米莱：订阅 RollOfTheScout.GlobalEvents.OnSoulFreed
        private Action<int> _onSoulFreed;
        private float _nextSoulSubCheck;

        // ===== 表情转职 =====
        /// <summary>
        /// 判定某个表情名是否命中转职表情配置。兼容填「不行不行」与别名
        /// NoNo / No No（大小写不敏感），并与内部表情名比对。
        /// </summary>
        private bool IsReclassEmote(string emoteName)
        {
            // The config is read on every call, so a changed emote setting applies to the next
            // emote without any reload.
            string raw = ModConfig.General.ReclassEmoteName.Value;
            if (string.IsNullOrWhiteSpace(raw)) return false;
            // Example: a raw value of " no no " trims to "no no", matches the No No alias ignoring
            // case, and resolves to EmoteNoNo.
            string configured = ResolveEmoteName(raw);
            if (string.IsNullOrEmpty(configured)) return false;
            // 防与职业效果强制播放的表情冲突：若所配表情恰是会被强制播放的表情，则视为不触发。
            if (IsForcedEmoteName(configured))
            {
                // string.Equals accepts a null first argument, so the first conflict after startup
                // also produces a warning.
                if (!string.Equals(_reclassEmoteWarnedRaw, raw))
                {
                    _reclassEmoteWarnedRaw = raw;
                    Plugin.Log.LogWarning("[RollOfTheScout] 表情转职：配置的「转职-表情」= " + raw +
                        " 与职业效果强制播放的表情冲突，为免误触发转职，本次配置**不会**生效（职业效果优先）。请改填「不行不行」等非强制表情。");
                }
                return false;
            }
            // Compared ignoring case against the resolved name; a null emoteName does not match a
            // non-empty configured name.
            return string.Equals(emoteName, configured, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 将转职表情配置解析为表情名：
        ///   - null/空 → null（不启用）
        ///   - 「不行不行」/ NoNo / No No（大小写不敏感）→ 内部表情名
        ///   - 其他 → 原样返回（视为自定义表情名）
        /// </summary>
        private static string ResolveEmoteName(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            string trimmed = raw.Trim();
            // The Chinese label must match exactly, while the two Latin aliases ignore case. Any
            // other text comes back trimmed and is treated as a custom emote name.
            if (trimmed == "不行不行" || string.Equals(trimmed, "NoNo", StringComparison.OrdinalIgnoreCase) || string.Equals(trimmed, "No No", StringComparison.OrdinalIgnoreCase))
                return EmoteNoNo;
            return trimmed;
        }

        /// <summary>
        /// 判定是否为职业效果会强制播放的表情（即转职-表情不应配置的表情）。
        /// </summary>
        private static bool IsForcedEmoteName(string emoteName)
        {
            // A name counts as forced if it matches, ignoring case, one of the five fixed names
            // below or the name FirstDanceEmoteName returns.
            if (string.IsNullOrEmpty(emoteName)) return false;
            if (emoteName.Equals(PerkEmoteBackflip, StringComparison.OrdinalIgnoreCase)) return true;
            if (emoteName.Equals(PerkEmotePlayDead, StringComparison.OrdinalIgnoreCase)) return true;
            if (emoteName.Equals("A_Scout_Emote_Dance", StringComparison.OrdinalIgnoreCase)) return true;
            if (emoteName.Equals("A_Scout_Emote_Dance1", StringComparison.OrdinalIgnoreCase)) return true;
            if (emoteName.Equals("A_Scout_Emote_Dance2", StringComparison.OrdinalIgnoreCase)) return true;
            // A null or empty result from FirstDanceEmoteName adds no extra forced name.
            string firstDance = FirstDanceEmoteName();
            return !string.IsNullOrEmpty(firstDance) && emoteName.Equals(firstDance, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 表情播放时的转职入口：命中转职表情则转职；职业被特性模式替代时改为重新抽取特性。
        /// </summary>
        private void OnReclassEmotePlayed(Character character, string emoteName)
        {
            // Cheap config and state checks run first. IsReclassEmote runs last because it reads
            // config and may log a warning.
            if (!_inRun) { return; }
            if (character == null || string.IsNullOrEmpty(emoteName)) return;
            if (!ModConfig.General.Enabled.Value) return;
            if (!ModConfig.General.ReclassEmoteEnabled.Value) return;
            if (_suppressReclassEmote > 0) return;    // 强制表情播放由本体直接发起，跳过转职
            if (IsDead(character)) return;
            if (!IsReclassEmote(emoteName)) return;

            string configuredEmote = ModConfig.General.ReclassEmoteName.Value;
            // When perk mode replaces classes, the emote rerolls perks instead, so TryReclass and
            // its per-run budget are never reached.
            if (PerkModeReplacesClass())
            {
                RerollPerks(character, "「" + configuredEmote + "」表情");
                return;
            }
            TryReclass(character, "通过「" + configuredEmote + "」表情转职");
        }

        /// <summary>房间里是否有开发者星。</summary>
        public bool HasQuInRoom
        {
            // True when the ledger reports any character in the room holding the Qu class.
            get { return _ledger.HasClassInRoom(ClassType.Qu); }
        }
        /// <summary>标准流程·厨师备餐池缓存（FoodPool 变化时重解析）。</summary>
        private List<string> CookFoodPool()
        {
            // Strings compare by value, so the pool is re-parsed only after the config text
            // actually changes. Callers get the shared list object, which is cleared and refilled
            // on the next change.
            string raw = ModConfig.Cook.FoodPool.Value;
            if (raw != _cookFoodPoolRaw)
            {
                _cookFoodPoolRaw = raw;
                _cookFoodPool.Clear();
                _cookFoodPool.AddRange(WeightedPicker.ParseList(raw));
            }
            return _cookFoodPool;
        }
        public static bool IsMilesGemName(string prefabName)
        {
            // Null or empty names return false without consulting MilesGemItems.
            return !string.IsNullOrEmpty(prefabName) && MilesGemItems.Contains(prefabName);
        }

        private void Awake()
        {
            // Sets the singleton before registering callbacks and subscriptions, so handlers that
            // fire afterwards find Instance set.
            Instance = this;
            // Registers this object with Photon so it receives OnEvent calls through
            // IOnEventCallback.
            PhotonNetwork.AddCallbackTarget(this);
            EnsureConsumeSubscription();
            EnsureSoulFreedSubscription();
            // 注册额外体力调整回调
            HostApi.ExtraStaminaAdjust = AdjustProgrammerOverflow;
        }

        private void OnDestroy()
        {
            // Unregisters the Photon callback; Instance is cleared only when it still refers to
            // this component.
            PhotonNetwork.RemoveCallbackTarget(this);
            if (Instance == this) Instance = null;
        }

        // ===== Global events consumed =====

        public ClassType GetClassOf(Character character) => _ledger.GetClass(character);

        /// <summary>
        /// 转职道具被食用后的转职逻辑。
        /// </summary>
        public void OnReclassItemConsumed(Character character)
        {
            // Shares the dedup window and per-run budget with emote reclassing; only the source
            // text in the log differs.
            TryReclass(character, "食用转职物品");
        }

        /// <summary>
        /// 核心转职逻辑：把角色从当前职业换成另一个可用职业，并应用改职操作。
        /// 本局转职次数有限（转职次数）；0 即不可转职。
        /// </summary>
        private void TryReclass(Character character, string source)
        {
            // Guard order: run active, character present, reclass enabled, known id, dedup window,
            // budget, current class, then ledger reassignment.
            if (!_inRun) { return; }
            if (character == null) return;
            if (!ModConfig.General.ReclassEnabled.Value) return;

            string id = _ledger.IdOf(character);
            // Characters without a ledger id are ignored, because the guard, budget and grant
            // records are all keyed by this id.
            if (string.IsNullOrEmpty(id)) return;

            float guard;
            // The guard is stamped before the budget and class checks, so an attempt rejected for
            // those reasons still blocks another for 0.5 s.
            if (_reclassGuardUntil.TryGetValue(id, out guard) && Time.time < guard) return;
            _reclassGuardUntil[id] = Time.time + ReclassDedupWindow;

            // With ReclassCount 2, attempts with used at 0 and 1 pass, and the third logs 2/2 and
            // stops. A budget of 0 or less blocks every attempt, since used starts at 0.
            int budget = ModConfig.General.ReclassCount.Value;
            int used;
            // TryGetValue leaves used at 0 for an id with no entry yet.
            _reclassUsed.TryGetValue(id, out used);
            if (used >= budget)
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 转职：" + Nick(character) + " 本局转职次数已用尽（" + used + "/" + budget + "），本次不生效。");
                return;
            }

            ClassType old = _ledger.GetClass(character);
            // A character the ledger has not assigned a class cannot reclass.
            if (old == ClassType.None)
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 转职：" + Nick(character) + " 当前无职业，无法转职。");
                return;
            }

            ClassType newType, excluded;
            // The ledger picks the new class itself and reports the class it excluded. Failure
            // means no other class had a free slot, and no budget is charged.
            if (!_ledger.TryReassign(character, out excluded, out newType))
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 转职：" + Nick(character) + " 附近没有可转的其他职业（其余职业名额已占满），本次不生效。");
                return;
            }

            // The count rises only after a successful reassignment, so failed attempts never use
            // up budget.
            _reclassUsed[id] = used + 1;
            ApplyClassChange(character, id, old, newType);

            Plugin.Log.LogInfo("[RollOfTheScout] 转职：" + Nick(character) + " " + source + "，职业 " + ClassLedger.Describe(old) + " → " + ClassLedger.Describe(newType) + "（本局已转职 " + _reclassUsed[id] + "/" + budget + " 次）。");
            ShowToast(Nick(character) + " 转职：" + ClassLedger.Describe(old) + " → " + ClassLedger.Describe(newType));
        }

        /// <summary>
        /// 改职公共操作（转职道具 / 表情转职 / 模因污染 共用）：
        ///   - 标记显示文本需要刷新
        ///   - 清除该角色全部负面状态，再施加新职业初始状态
        ///   - 若脱离「挑战者」，清除其黄金抓钩（RescueHook_Infinite）
        ///   - 重置该角色 id 的已发放记录与初始状态标记
        /// </summary>
        private void ApplyClassChange(Character character, string id, ClassType oldType, ClassType newType)
        {
            // Marks the class display for refresh so other players see the new class.
            _displaySyncDirty = true;

            // Clears every negative status before the records below are reset, so the new class's
            // start statuses are applied on a clean slate.
            HostApi.ClearAllNegativeStatuses(character);
            Plugin.Log.LogInfo("[RollOfTheScout] 改职：" + Nick(character) + " 已清除全部负面状态，准备施加新职业初始状态。");

            // 离开【挑战者】职业时，把它的黄金抓钩一起清掉
            if (oldType == ClassType.Challenger)
            {
                // Returns how many hooks were removed; a message is logged only when at least one
                // was.
                int removed = HostApi.RemoveItemsFromInventorySlots(character, "RescueHook_Infinite");
                if (removed > 0)
                {
                    Plugin.Log.LogInfo("[RollOfTheScout] 改职：" + Nick(character) + " 离开挑战者，已清除 " +
                        removed + " 个黄金抓钩（" + "RescueHook_Infinite" + "）。");
                }
            }

            // Removing these entries makes the id look new to initial-grant, level-grant and
            // start-status tracking, so the new class's items and statuses are handed out again.
            // _reclassUsed is left alone, so the reclass budget carries over.
            _initialApplied.Remove(id);
            _initialAttempts.Remove(id);
            _initialGrantPlan.Remove(id);
            _levelGranted.Remove(id);
            _levelGrantAttempts.Remove(id);
            _gunnerCannonsGiven.Remove(id);
            _initialStatusDone.Remove(id);
            // The old class's pending start curse and petrify re-applies go with it.
            _initialCurse.Remove(id);
            _petrifyRestores.Remove(id);
            // 换到新职业后允许重新进入入场流程
            _joinSouls.Remove(id);
            _joinSoulAliveSince.Remove(id);
            // 把当前死亡状态记为换职前的基线
            _wasDead[id] = IsTrueDead(character);
        }


        private void HandleItemConsumed(Item item, Character character)
        {
            // An exception in any handler is caught here and only its message is logged; handlers
            // after the one that threw are skipped for that event.
            try
            {
                // Only the master client reacts to consume events; other clients ignore them
                // entirely.
                if (!PhotonNetwork.IsMasterClient) return;
                if (item == null || character == null) return;

                // 转职道具（转职物品）
                if (ModConfig.General.ReclassEnabled.Value)
                {
                    string reclassItem = ModConfig.General.ReclassItem.Value;
                    Item reclassProto;
                    // The prototype is found by the consumed item's itemID, and its GameObject
                    // name is compared with the configured name, so matching does not depend on
                    // the instance's own name.
                    if (!string.IsNullOrEmpty(reclassItem) && ItemDatabase.TryGetItem(item.itemID, out reclassProto)
                        && reclassProto != null && reclassProto.gameObject.name == reclassItem)
                    {
                        OnReclassItemConsumed(character);
                    }
                }

                // Every handler below receives each event in this fixed order and checks its own
                // class and config. A reclass above therefore runs before them, and they see the
                // new class.
                OnSavageItemConsumed(item, character);
                OnVeltavanMemeConsumed(item, character);
                OnMageScrollConsumed(character, item);
                OnCookItemConsumed(item, character);
                OnNarcissistSunscreenConsumed(item, character);
                OnMilesGemConsumed(item, character);
                OnQuItemConsumed(item, character);
                OnAstronautItemConsumed(item, character);
                OnLangwangItemConsumed(item, character);
                OnPerkItemConsumed(item, character);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("[RollOfTheScout] 处理全局食用事件时异常：" + e.Message);
            }
        }

        /// <summary>
        /// 野性未泯：职业角色食用非自然食物（名单之外）时，给自己施加损伤。
        /// 强度 = EatDamage 配置。
        /// </summary>
        public void OnSavageItemConsumed(Item item, Character character)
        {
            // Runs only during a run and only for Savage holders.
            if (!_inRun) return;
            if (item == null || character == null) return;
            if (_ledger.GetClass(character) != ClassType.Savage) return;

            float dmg = ModConfig.Savage.EatDamage.Value;
            // A damage of zero or less turns the effect off.
            if (dmg <= 0f) return;

            // The food check comes before the dedup window, so allowed foods never open a window.
            if (!IsSavageForbiddenFood(item)) return;

            // When the id is empty, no dedup applies and every consume event applies damage.
            string savageRoleKey = _ledger.IdOf(character); // 防同一次食用的重复事件重复触发
            if (!string.IsNullOrEmpty(savageRoleKey))
            {
                float guard;
                if (_savageEatGuardUntil.TryGetValue(savageRoleKey, out guard) && Time.time < guard) return;
                _savageEatGuardUntil[savageRoleKey] = Time.time + SavageEatDedupWindow;
            }

            // dmg is passed as the status amount; the log shows it times 100, so 0.05 appears as
            // +5.
            HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, dmg);
            Plugin.Log.LogInfo("[RollOfTheScout] 野性未泯：" + Nick(character) + " 食用了非自然食物（" + item.gameObject.name + "），损伤+" + (dmg * 100f).ToString("0.#"));
        }

        /// <summary>
        /// 判断物品是否属于「非自然食物」：名单内的道具豁免；其余按标签与烹饪程度判定。
        /// </summary>
        private static bool IsSavageForbiddenFood(Item item)
        {
            if (item == null) return false;
            // 名单（Savage.EatBlacklist）内的道具先豁免
            if (NameListContains(ModConfig.Savage.EatBlacklist.Value, ref _savageEatBlacklistRaw, _savageEatBlacklist, PrefabNameOf(item))) return false;
          try
          {
            // Healing-tagged items are forbidden whatever their Food tag or cooking state.
            if (item.itemTags.HasFlag(Item.ItemTags.Healing)) return true;
            // With CookedNaturalFoodTriggers off, items without the Food tag are allowed here.
            // With it on, every remaining item goes on to the cooked check.
            if (!ModConfig.Savage.CookedNaturalFoodTriggers.Value && !item.itemTags.HasFlag(Item.ItemTags.Food)) return false;
            // A CookedAmount of 1 or more counts as cooked. Missing data or 0 falls through and
            // the item is allowed.
            IntItemData cook = item.GetData<IntItemData>(DataEntryKey.CookedAmount);
            if (cook != null && cook.Value >= 1) return true;                                     // 熟食
          }
          catch (Exception ex) { Plugin.Log.LogError("[RollOfTheScout] 野性未泯·读取物品标签时异常：" + ex.Message); }
            // Reaching this point, including after an exception while reading tags or data, means
            // the item is allowed.
            return false;
        }

        /// <summary>给野性未泯角色发放 itemName；优先入包，包满则落在脚下。</summary>
        private void GrantSavageBananas(Character savage, string itemName, int count)
        {
            // A missing character, an empty name or a count of zero or less grants nothing and
            // logs nothing.
            if (savage == null || string.IsNullOrEmpty(itemName) || count <= 0) return;
            int granted = 0;
            // Each unit tries the inventory first, then the ground. With count 3 and one free
            // slot, one goes into the pack and two spawn at the feet if spawning succeeds.
            for (int i = 0; i < count; i++)
            {
                ItemSlot slot;
                if (HostApi.GiveItemToInventorySlots(savage, itemName, out slot)) { granted++; continue; }
                // 物品栏已满 → 在脚下生成为可拾取物
                Item spawned = HostApi.SpawnItemAtFeet(savage, itemName);
                if (spawned != null) { granted++; Plugin.Log.LogInfo("[RollOfTheScout] 不拿拿：" + Nick(savage) + " 物品栏已满，" + itemName + " 改在脚下生成。"); }
            }
            // granted counts both paths, so the warning appears only when none of the units could
            // be given.
            if (granted > 0) Plugin.Log.LogInfo("[RollOfTheScout] 不拿拿：" + Nick(savage) + " 获得 " + granted + " 个" + itemName + "。");
            else Plugin.Log.LogWarning("[RollOfTheScout] 不拿拿：" + Nick(savage) + " 的" + itemName + "发放失败（物品栏已满且脚下生成失败）。");
        }

        /// <summary>给待皓角色送 1 个 itemName；优先入包，包满则落在脚下。</summary>
        private void GrantVeltavanEgg(Character veltavan, string itemName)
        {
            if (veltavan == null || string.IsNullOrEmpty(itemName)) return;
            ItemSlot slot;
            // Unlike GrantSavageBananas, this always gives exactly one item and logs each outcome
            // on its own path.
            if (HostApi.GiveItemToInventorySlots(veltavan, itemName, out slot)) { Plugin.Log.LogInfo("[RollOfTheScout] 生产：" + Nick(veltavan) + " 获得 1 个" + itemName + "。"); return; }
            // 物品栏已满 → 在脚下生成为可拾取物
            Item spawned = HostApi.SpawnItemAtFeet(veltavan, itemName);
            if (spawned != null) { Plugin.Log.LogInfo("[RollOfTheScout] 生产：" + Nick(veltavan) + " 物品栏已满，" + itemName + " 改在脚下生成。"); return; }
            Plugin.Log.LogWarning("[RollOfTheScout] 生产：" + Nick(veltavan) + " 的" + itemName + "发放失败（物品栏已满且脚下生成失败）。");
        }


        /// <summary>
        /// 判断角色的背包中是否持有指定道具：按 prefabName 解析基础 item 后比较 <see cref="Item.itemID"/>。
        /// </summary>
        private static bool HasItemInInventory(Character character, string prefabName)
        {
            // A character without a player object has no slots to search.
            if (character == null || character.player == null) return false;
            if (string.IsNullOrEmpty(prefabName)) return false;

            Item item;
            // The name is resolved to a database item so the check compares itemIDs rather than
            // object names; unknown names return false.
            if (!ItemDatabase.TryGetItem(prefabName, out item) || item == null) return false;

            ItemSlot[] slots = character.player.itemSlots;
            if (slots == null) return false;
            for (int i = 0; i < slots.Length; i++)
            {
                ItemSlot slot = slots[i];
                // Null or empty slots are skipped instead of ending the search.
                if (slot == null || slot.IsEmpty()) continue;
                Item slotItem = slot.prefab;
                // Checks each slot's prefab and returns on the first itemID match.
                if (slotItem != null && slotItem.itemID == item.itemID) return true;
            }
            return false;
        }

        /// <summary>
        /// 模因污染：其他职业角色食用了模因道具且房间里有待皓时，把该角色的职业改成待皓。
        /// </summary>
        public void OnVeltavanMemeConsumed(Item item, Character character)
        {
            if (!_inRun) return;
            if (item == null || character == null) return;
            if (!ModConfig.Veltavan.Enabled.Value) return;
            if (!ModConfig.Veltavan.MemeEnabled.Value) return;
            // A character who is already Veltavan is never converted again.
            if (_ledger.GetClass(character) == ClassType.Veltavan) return; // 已经是待皓
            // Meme conversion needs a Veltavan already in the room, so the first Veltavan can never
            // come from a meme.
            if (!_ledger.HasClassInRoom(ClassType.Veltavan)) return;       // 房间里没有待皓

            // The dedup window is keyed by ledger id, so characters without one cannot be
            // converted.
            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id)) return;

            if (!IsMemeTriggerItem(item)) return;

            float guard;
            // The guard is checked only after the item matched, so only meme eats open the window.
            if (_memeGuardUntil.TryGetValue(id, out guard) && Time.time < guard) return;
            _memeGuardUntil[id] = Time.time + MemeDedupWindow;

            // The previous class is read before ForceAssign overwrites it, so ApplyClassChange and
            // the log get the old class.
            ClassType old = _ledger.GetClass(character);
            // Meme conversion bypasses the reclass budget and dedup of TryReclass; if ForceAssign
            // fails, nothing changes but the guard stays set.
            if (!_ledger.ForceAssign(character, ClassType.Veltavan)) return;

            ApplyClassChange(character, id, old, ClassType.Veltavan);

            Plugin.Log.LogInfo("[RollOfTheScout] 模因污染：" + Nick(character) + " 食用了「" + item.gameObject.name + "」，职业 " + ClassLedger.Describe(old) + " → 待皓。");
            ShowToast(Nick(character) + " 模因污染：" + ClassLedger.Describe(old) + " → 待皓");
        }

        /// <summary>
        /// 判定被食用的物品是否为模因道具：用 <see cref="ItemDatabase.TryGetItem"/> 反查预制物名，
        /// 再与配置的模因道具列表比较。
        /// </summary>
        private bool IsMemeTriggerItem(Item item)
        {
            if (item == null) return false;
            string raw = ModConfig.Veltavan.MemeItem.Value;
            // Re-parses the configured list only when its text differs from the cached raw value.
            if (raw != _memeItemRaw)
            {
                _memeItemRaw = raw;
                _memeItems.Clear();
                foreach (string name in WeightedPicker.ParseList(raw))
                {
                    _memeItems.Add(name);
                }
            }
            // An empty list means no item triggers meme conversion.
            if (_memeItems.Count == 0) return false;
            Item proto;
            // Resolves the prototype by itemID and matches its GameObject name, the same way
            // HandleItemConsumed matches the reclass item.
            if (!ItemDatabase.TryGetItem(item.itemID, out proto) || proto == null) return false;
            return _memeItems.Contains(proto.gameObject.name);
        }


        /// <summary>订阅 RollOfTheScout.GlobalEvents.OnItemConsumed（幂等）。</summary>
        private void EnsureConsumeSubscription()
        {
            try
            {
                // The delegate is built once, so later calls compare against the same instance.
                if (_onItemConsumed == null)
                {
                    _onItemConsumed = HandleItemConsumed;
                }
                var existing = RollOfTheScout.GlobalEvents.OnItemConsumed;
                if (existing != null)
                {
                    // Delegate equality compares target and method, so finding this component's
                    // handler already in the list means it is subscribed and the method returns.
                    foreach (var d in existing.GetInvocationList())
                    {
                        if (d.Equals(_onItemConsumed)) return;
                    }
                }
                // Subscribes only when no matching delegate was found, so repeated calls never
                // double-fire HandleItemConsumed.
                RollOfTheScout.GlobalEvents.OnItemConsumed += _onItemConsumed;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("[RollOfTheScout] 转职·订阅全局食用事件时异常：" + e.Message);
            }
        }

        // ===== 米莱 解印成功 · 封印解放 =====

        /// <summary>订阅 RollOfTheScout.GlobalEvents.OnSoulFreed（幂等）。</summary>
        private void EnsureSoulFreedSubscription()
        {
            try
            {
                // Same once-only pattern as EnsureConsumeSubscription, applied to the soul-freed
                // event.
                if (_onSoulFreed == null)
                {
                    _onSoulFreed = OnMilesSoulFreed;
                }
                var existing = RollOfTheScout.GlobalEvents.OnSoulFreed;
                if (existing != null)
                {
                    foreach (var d in existing.GetInvocationList())
                    {
                        if (d.Equals(_onSoulFreed)) return;
                    }
                }
                RollOfTheScout.GlobalEvents.OnSoulFreed += _onSoulFreed;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("[RollOfTheScout] 封印解放·订阅灵魂解放事件时异常：" + e.Message);
            }
        }

        /// <summary>解印成功回调：全场清除负面状态 + 额外体力，并重新记录米莱诅咒。</summary>
        private void OnMilesSoulFreed(int phase)
        {
            if (!_inRun) { return; }
            // Besides the run check, this requires the master client, the feature enabled, no
            // earlier release and a MilesSoul holder in the room.
            if (!PhotonNetwork.IsMasterClient) return;
            if (!ModConfig.MilesSoul.SealReleaseEnabled.Value) return;
            if (_milesSealFreedDone) return;
            if (!_ledger.HasClassInRoom(ClassType.MilesSoul)) return;

            _milesSealFreedDone = true;
            // A bonus of 0 skips the stamina call; the log shows the bonus times 100.
            float bonus = ModConfig.MilesSoul.SealReleaseExtraStamina.Value;

            // 全场：清除负面状态并加额外体力
            foreach (Character c in HostApi.GetActiveCharacters())
            {
                if (c == null) continue;
                HostApi.ClearAllNegativeStatuses(c);
                if (bonus != 0f) HostApi.BoostExtraStamina(c, bonus);
            }
            // A second pass, after every character has been cleansed, calls RecordMilesCurse with
            // 0 for each MilesSoul holder.
            foreach (Character owner in HostApi.GetActiveCharacters())
            {
                if (_ledger.GetClass(owner) == ClassType.MilesSoul) RecordMilesCurse(owner, 0);
            }
            Plugin.Log.LogInfo("[RollOfTheScout] 封印解放：童军领队的灵魂已解放，清除在场所有玩家的全部负面状态并 +" + (bonus * 100f).ToString("0.#") + " 额外体力。");
            ShowToast("封印解放：童军领队的灵魂已解放，全场净化！");
        }

        // ===== 圣洁 · 阁楼使用 =====

        /// <summary>
        /// 阁楼使用：按死亡人数给圣洁持有者施加诅咒（减去存活人数的抵消）与石化；
        /// 全员存活时再向其物品栏发放额外神秘物品（满包则固定在篝火附近）。
        /// </summary>
        public void OnAncientStatueUsed(RespawnChest chest, List<Transform> spawnSpots)
        {
            if (!_inRun) { return; }
            if (!_ledger.HasClassInRoom(ClassType.Leader)) return;

            // Death is counted once across all active characters; each Leader's alive count is
            // computed separately below.
            List<Character> actives = HostApi.GetActiveCharacters();
            int dead = 0;
            foreach (Character c in actives)
            {
                if (IsDead(c)) dead++;
            }

            float cursePer = ModConfig.Leader.CursePerDeath.Value;
            float petrifyPer = ModConfig.Leader.PetrifyPerDeath.Value;
            float reducePer = ModConfig.Leader.CurseReducePerAlive.Value;
            bool includeSelf = ModConfig.Leader.CurseReduceIncludeLeader.Value;
            foreach (Character owner in actives)
            {
                if (_ledger.GetClass(owner) != ClassType.Leader) continue;
                // Alive is counted per owner, because with includeSelf off each Leader leaves only
                // themself out.
                int alive = 0;
                foreach (Character c in actives)
                {
                    if (!IsDead(c))
                    {
                        if (!includeSelf && c == owner) continue;
                        alive++;
                    }
                }
                // Example: 2 dead with cursePer 0.1 and 3 alive with reducePer 0.05 give a
                // modifier of 0.2 − 0.15 = 0.05, and with petrifyPer 0.05 petrify rises by 0.1. A
                // negative modifier is still applied.
                float modifier = dead * cursePer - alive * reducePer;
                float stoneInc = dead * petrifyPer;
                // Curse is skipped only when the modifier is approximately zero.
                if (!UnityEngine.Mathf.Approximately(modifier, 0f)) HostApi.ApplyStatus(owner, CharacterAfflictions.STATUSTYPE.Curse, modifier);
                // Petrify is applied only when the increase is positive.
                if (stoneInc > 0f) HostApi.ApplyStatus(owner, CharacterAfflictions.STATUSTYPE.Petrify, stoneInc);
                Plugin.Log.LogInfo("[RollOfTheScout] 圣洁：死亡 " + dead + " 人 / 存活 " + alive + " 人（" + (includeSelf ? "含" : "不含") + "领袖） → " +
                    Nick(owner) + " 诅咒" + modifier.ToString("+0.###;-0.###;+0") + "、石化+" + stoneInc.ToString("0.###"));
            }

            // ===== 神启：全员存活 → 向圣洁持有者物品栏发放额外神秘物品 =====
            int extra = ModConfig.Leader.DivineExtraMystical.Value;
            // Extra items are given only when extra is positive and everyone is alive; otherwise
            // the method ends after the curse step.
            if (extra <= 0 || !HostApi.EveryoneAlive()) return;
            // 篝火生成位置：优先阁楼复活点；无复活点退化到阁楼本体
            Vector3 campfirePos;
            // Uses the first respawn spot, then the chest, then the world origin as the fallback
            // point for items that do not fit.
            if (spawnSpots != null && spawnSpots.Count > 0 && spawnSpots[0] != null)
                campfirePos = spawnSpots[0].position;
            else if (chest != null)
                campfirePos = chest.transform.position;
            else
                campfirePos = Vector3.zero;

            // Totals across all Leaders, for the single summary line at the end.
            int grantedPack = 0, grantedSpawn = 0;
            foreach (Character owner in HostApi.GetActiveCharacters())
            {
                if (_ledger.GetClass(owner) != ClassType.Leader) continue;
                // Each Leader gets extra separate attempts; each one that fails falls back to a
                // fixed spawn.
                for (int i = 0; i < extra; i++)
                {
                    string gifted;
                    if (HostApi.GiveRandomMysticalItemToInventory(owner, out gifted))
                    {
                        grantedPack++;
                        Plugin.Log.LogInfo("[RollOfTheScout] 神启：" + Nick(owner) + " 的物品栏获得 " + gifted);
                    }
                    else
                    {
                        // 物品栏满 → 回退为固定物品生成在篝火附近
                        Item proto = HostApi.PickRandomMysticalPrefab();
                        // A null prefab or a failed spawn logs a warning, and that unit is not
                        // retried.
                        if (proto == null || HostApi.SpawnItemFixedNearCampfire(proto.gameObject.name, campfirePos) == null)
                        {
                            Plugin.Log.LogWarning("[RollOfTheScout] 神启：无法发放额外神秘物品（物品栏已满且篝火生成失败）。");
                        }
                        else
                        {
                            grantedSpawn++;
                            Plugin.Log.LogInfo("[RollOfTheScout] 神启：" + Nick(owner) + " 物品栏已满，" + proto.gameObject.name + " 已固定在篝火附近。");
                        }
                    }
                }
            }
            Plugin.Log.LogInfo("[RollOfTheScout] 神启：全员存活，额外神秘物品 塞入物品栏 " + grantedPack + " 件 / 篝火固定 " + grantedSpawn + " 件。");
        }

        /// <summary>
        /// NotifyNewLevel ignores calls made within 8 s of the last accepted one. After an accepted
        /// call at 100.0, a call at 105.0 is dropped and one at 108.5 is accepted.
        /// </summary>
        private const float NewLevelCooldown = 8f; // 8 秒窗口屏蔽重复回调

        /// <summary>
        /// 公开入口：检测到新关卡时调用，标记待处理的新关卡（冷却窗口内的重复调用忽略）。
        /// </summary>
        public void NotifyNewLevel()
        {
            // The cooldown stamp is updated only for accepted calls, so the 8 s window does not
            // slide forward on ignored calls.
            if (!_inRun) return;
            if (Time.time - _lastNewLevelTime < NewLevelCooldown) return;
            _lastNewLevelTime = Time.time;
            _pendingNewLevel = true;
        }

        private bool _assignErrorLogged;
        private const float JoinSoulSettleSeconds = 2f;           // 入场存活确认期
        private const int MaxGrantAttempts = 5;                   // 单局初次发放尝试上限
        /// <summary>浮动提示</summary>
        private const float ToastDuration = 8f;
        private const int ToastMaxCount = 5;
        private GUIStyle _toastStyle;
        private int _toastVersion;

        private bool _classListHeld;
        private bool _classListToggled;
        private float _classListPressUntil;
        private const float ClassListPressDuration = 5f;
        private GUIStyle _classListStyle;
        private GUIStyle _classListTitleStyle;
        private GUIStyle _classIntroStyle;
        private GUIStyle _classIntroTitleStyle;
        private string _classIntroCacheTitle;
        private List<string> _classIntroCacheLines;
        private int _classIntroCacheVersion;
        private string _classListKeyRaw;
        private string _classListModeRaw;
        private int _classListModeKind;
        private string _classListTitleCache;
        private string _classListTitleCacheKey;
        private float _nextDisplaySyncTime;
        private bool _displaySyncDirty;
        private int _lastClassTextHash;
        private float _nextClassTextTime;
        private System.Collections.Generic.List<string> _classListLinesCache;

        private bool _hasRemoteSnapshot;

        /// <summary>
        /// Static reflection handles are shared by all instances, so each lookup needs to be
        /// resolved only once per process.
        /// </summary>
        private static FieldInfo _mushroomUseDebugField;
        private static FieldInfo _mushroomDebugField;
        private static FieldInfo _mushroomBadEffectsField;
        private static bool _mushroomFieldsResolved;
        private static bool _mushroomFieldsFailed;
        private const int TransientFeedsPerFrame = 3;
        private const int TransientFeedQueueCap = 64;
        private static string _mageAntiSpherePrefab;
        private const int MilesScoutmasterMaxAlive = 4;
        private bool _perkListDirty;
        /// <summary>
        /// Static MethodInfo caches whose resolved and failure flags below are also static and
        /// shared across instances.
        /// </summary>
        private static MethodInfo _ccGetData;
        private static MethodInfo _ccSetData;
        private static bool _ccDataApiResolved;
        private static bool _ccDataApiFailedLogged;
        private float _perkDiagAt;
        private static string _perkModeRaw;
        private static bool _perkModeReplace;
        private float _goldenHookCheckAt;
        /// <summary>
        /// Internal so other types in the assembly can use the same names that IsForcedEmoteName
        /// treats as forced.
        /// </summary>
        internal const string PerkEmoteBackflip = "A_Scout_Emote_BackFlip";
        internal const string PerkEmotePlayDead = "A_Scout_Emote_PlayDead";
        private static string _badMushroomPrefab;
        private static bool _badMushroomResolved;
    }
}
