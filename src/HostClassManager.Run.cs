/*
 * Runs the host side of the class system once per frame inside a Photon room. Update first runs
 * compatibility, input, toast and overlay ticks on every client. It ends the run when the client
 * is out of a room or in an airport scene. After that only the master client continues: it renews
 * two event subscriptions every 2 seconds and, in a gameplay scene with characters, starts a run
 * if needed, assigns classes, publishes a class snapshot, then grants start-of-run and per-level
 * effects and ticks class timers. BeginRun and EndRun reset the per-run dictionaries and timers
 * that the partial class shares. The start-of-run grant methods coordinate through
 * _initialApplied, _initialAttempts and _initialGrantPlan, all keyed by ledger id.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using PeakOverheadCompat;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RollOfTheScout;

/// <summary>
/// 房主桥：领取名额 → 抽职业 → 授予本地职业类型 → 执行初始携带 → 推动定时器/准备提示。
/// 注意：相关物品/Buff 的创建必须在调用 HostApi 的房主客户端执行，否则 Photon 不会把它带给其他玩家。
/// </summary>
public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
{
    /// <summary>
    /// Order matters in this method: each early return skips everything after it. Ticks placed
    /// before a check still run when that check fails. For example, the overlay and toast ticks run
    /// for non-host clients and outside a room.
    /// </summary>
    private void Update()
    {
        // These five calls come before any room or host check, so they run every frame on every
        // client, including in menus.
        ThirdPartyOverheadNameCompat.Tick(Plugin.HarmonyInstance);
        ConfigFileOrder.Tick();
        UpdateClassListInput();
        ExpireToasts();
        PushNativeOverlay();

        // Leaving the room calls EndRun on every frame spent outside one. EndRun's guard on _inRun
        // means the run state is torn down only once, while the remote display caches are cleared
        // each time.
        if (!PhotonNetwork.InRoom)
        {
            EndRun();
            return;
        }

        // The airport scene counts as outside a run, so returning there clears the ledger and the
        // next run draws classes again.
        if (IsInAirportScene())
        {
            EndRun();
            return;
        }

        // A disabled mod stops host logic but does not call EndRun, so assignments and timers stay
        // as they were until the mod is enabled again or the run ends.
        if (!ModConfig.General.Enabled.Value)
        {
            return;
        }

        // 以下逻辑只由房主执行。
        if (!PhotonNetwork.IsMasterClient)
        {
            // Only the master client goes past this point. Everything below creates or changes
            // networked state.
            return;
        }

        // 每 2 秒补订一次消耗事件订阅。
        if (Time.time >= _nextConsumeSubCheck)
        {
            // The next check time is set to Time.time plus 2, so the subscription is checked at
            // most once per 2 seconds of game time, however many frames pass.
            _nextConsumeSubCheck = Time.time + 2f;
            EnsureConsumeSubscription();
        }

        // 松绑回报订阅同理每 2 秒补订一次。
        if (Time.time >= _nextSoulSubCheck)
        {
            _nextSoulSubCheck = Time.time + 2f;
            EnsureSoulFreedSubscription();
        }

        // The subscription checks above still run outside gameplay scenes. Everything from here
        // down needs a gameplay scene.
        if (!GameHandler.IsInGameplayScene)
        {
            return;
        }

        DrainTransientFeeds();
        // The characters variable is the same list object as _activeCharacters, reused each frame,
        // not a copy.
        HostApi.FillActiveCharacters(_activeCharacters);
        List<Character> characters = _activeCharacters;
        if (characters.Count == 0)
        {
            // With no characters, nothing else runs and no run is begun, so BeginRun waits for the
            // first frame that has characters.
            return;
        }

        // 检测新的一局。
        if (!_inRun)
        {
            // BeginRun sets _pendingNewLevel, so the first frame of a run also goes through the
            // new-level block further down.
            BeginRun(characters);
        }

        // Assignment runs before the snapshot check. A class assigned here sets _displaySyncDirty
        // and is published in this same frame.
        EnsureAssignments(characters);
        // This runs before the candidate list is built. A character released from _joinSouls here
        // is therefore already among this frame's candidates.
        UpdateJoinSoulSettle(characters);

        // 职业快照：有变动时立即推送，否则每 2 秒补推一次。
        if (_displaySyncDirty || Time.time >= _nextDisplaySyncTime)
        {
            // Both a dirty push and a periodic push reset the 2-second timer. A push caused by a
            // change therefore also delays the next periodic one.
            _displaySyncDirty = false;
            _nextDisplaySyncTime = Time.time + 2f;
            PublishClassSnapshot();
        }

        // 中途加入且尚未复活到位的玩家暂不发放开局效果。
        List<Character> initialEffectCandidates = characters;
        // With no join souls, the candidates are the full character list and no new list is
        // allocated. Otherwise a filtered copy leaves out every character whose ledger id is still
        // in _joinSouls.
        if (_joinSouls.Count > 0)
        {
            initialEffectCandidates = new List<Character>(characters.Count);
            foreach (Character c in characters)
            {
                string id = _ledger.IdOf(c);
                // A character with an empty id is kept here. The grant methods below check for an
                // empty id and skip it themselves.
                if (string.IsNullOrEmpty(id) || !_joinSouls.Contains(id))
                {
                    initialEffectCandidates.Add(c);
                }
            }
        }
        // Each start-of-run method acts only on characters of its own class. A character has one
        // class in the ledger, so only one of them uses its id in the shared _initialApplied and
        // _initialAttempts sets. Statuses are tracked apart from these, in _initialStatusDone.
        EnsureInitialStatuses(initialEffectCandidates);
        EnsureLogisticianBackpacks(initialEffectCandidates);
        EnsureAssassinItems(initialEffectCandidates);
        EnsureChallengerItems(initialEffectCandidates);
        EnsureMasterChefStove(initialEffectCandidates);
        EnsureHamsterBackpack(initialEffectCandidates);
        EnsureScoutLuggage(initialEffectCandidates);
        EnsureAstronautBalloons(initialEffectCandidates);

        // This block runs on one frame after _pendingNewLevel is set. It clears the per-level
        // grant records just before GrantLevelItems and the other per-level grants below, so those
        // items are granted again in the same frame.
        if (_pendingNewLevel)
        {
            _pendingNewLevel = false;
            _levelGranted.Clear();
            _levelGrantAttempts.Clear();
            _gunnerCannonsGiven.Clear();
            _avatarApplied.Clear();
            _avatarNextCheck.Clear();
            _atacvRopeCount.Clear();
            _atacvHangElapsed.Clear();
            _atacvHangPunished.Clear();
            _atacvDropSignalUntil.Clear();
            _atacvCosmeticDone.Clear();
            _atacvCosmeticFailed.Clear();
            _atacvCosmeticChoice.Clear();
            _atacvCosmeticAttempts.Clear();
            _atacvCosmeticCheckAt.Clear();
            // Rope tracking gets 3 seconds of grace from this frame. For example, a level entered
            // at Time.time 100 has grace until 103.
            _atacvRopeGraceUntil = Time.time + 3f; // 新关开头 3 秒宽限期
            ClearPerks("进入新关卡", characters);
            OnMilesSoulNewLevel(characters);
            Plugin.Log.LogInfo("[RollOfTheScout] 进入新关卡，重新发放先驱/医生背包、死灵法师骸骨之书、旗手检查点旗标，并重新套用待皓化身。");
        }
        // Per-level grants, perks and the avatar get only the filtered candidates. Players still
        // settling after joining mid-run receive nothing until released.
        GrantLevelItems(initialEffectCandidates);
        GrantNecromancerBooks(initialEffectCandidates);
        GrantStandardBearerFlags(initialEffectCandidates);
        GrantSaintFasting(initialEffectCandidates);
        GrantCookStoves(initialEffectCandidates);
        GrantNarcissistSunscreens(initialEffectCandidates);
        GrantGunnerCannons(initialEffectCandidates);
        GrantATacvRopes(initialEffectCandidates);
        EnsureATacvCosmetics(initialEffectCandidates);
        EnsurePerkAssignments(initialEffectCandidates);
        TickPerks(initialEffectCandidates, Time.deltaTime);
        ApplyVeltavanAvatar(initialEffectCandidates);
        // From here on, the calls take the full character list, so join souls still in settlement
        // are included.
        PollClosedLoop(characters);
        TickTimers(characters);
        TickQu(characters);
        DoNightColdOffset(characters);
        UpdateSprintWatches();
        UpdateStaminaDrowsyWatches();
        TickFlagBearerEffects();
        TickMageEffects(characters);
        TickMilesSoul(characters);
    }

    // ------------------------------------------------------------------ 新局

    private void BeginRun(List<Character> characters)
    {
        // Once _inRun is set, Update does not call BeginRun again until EndRun clears it.
        _inRun = true;
        _pendingNewLevel = true;
        // Resetting this flag lets the next exception in EnsureAssignments be logged once for the
        // new run.
        _assignErrorLogged = false;
        _pollTimer = 0f;
        _inspireTimer = 0f;
        _inspireDrowsyTimer = 0f;
        _airdropTimer = 0f;
        _poisonTimer = 0f;
        _nursingTimer = 0f;
        _explorerHungerTimer = 0f;
        _explorerSprintTimer = 0f;
        _pandoraTimer = 0f;
        _pandoraCurseTimer = 0f;
        _savageCleanseTimer = 0f;
        _savageBananaTimer = 0f;
        _mDrainTimer = 0f;
        _mToleranceTimer = 0f;
        _scoutSoloTimer = 0f;
        _scoutPeerInjuryTimer = 0f;
        _scoutPeerHungerTimer = 0f;
        _scoutAllyInjuryTimer = 0f;
        _scoutAllyHungerTimer = 0f;
        _dancerDanceTimer = 0f;
        _veltavanVoiceTimer = 0f;
        _veltavanSlipTimer = 0f;
        _veltavanEggTimer = 0f;
        _veltavanEggStaminaTimer = 0f;
        _veltavanAllSameTimer = 0f;
        _saintTeachTimer = 0f;
        _saintPerfectionTimer = 0f;
        _saintFallTimer = 0f;
        _necSkeletonStaminaTimer = 0f;
        _necSkeletonCurseTimer = 0f;
        _necAuraTimer = 0f;
        _necAuraInvincibleTimer = 0f;
        _mageScrollTimer = 0f;
        _chefStoveTimer = 0f;
        _chefHeatTimer = 0f;
        _cookStoveTimer = 0f;
        _cookFoodTimer = 0f;
        _cookStressTimer = 0f;
        _hamsterSprintGuardUntil.Clear();
        _hamsterExtraTimer = 0f;
        _firefighterHealTimer = 0f;
        _downedPollTimer = 0f;
        _loneWolfSoloTimer = 0f;
        _loneWolfDrowsyTimer = 0f;
        _gunnerCannonTimer = 0f;
        _bandInstrumentTimer = 0f;
        _bandGroupTimer = 0f;
        _nightHeatTimer = 0f;
        _nightHeatLogged = false;
        _avatarApplied.Clear();
        _avatarOriginals.Clear();
        _avatarMonitorUntil.Clear();
        _avatarNextCheck.Clear();
        _unbrokenUsed.Clear();
        _unbrokenSkipLogged.Clear();
        _reclassUsed.Clear();
        _reclassGuardUntil.Clear();
        _savageEatGuardUntil.Clear();
        _memeGuardUntil.Clear();
        _moraleTargets.Clear();
        _moraleCurseBefore.Clear();
        _moralePetrifyBefore.Clear();
        _moraleReverts.Clear();
        _sprintWatches.Clear();
        _staminaDrowsyWatches.Clear();
        _deathCurse.Clear();
        _deathPetrify.Clear();
        _empathyCooldownUntil.Clear();
        _flagPending.Clear();
        _sufferSnapshot.Clear();
        _dancerYouthCooldownUntil.Clear();
        _saintFallSnapshot.Clear();
        _petrifyRestores.Clear();
        _initialCurse.Clear();
        _levelGranted.Clear();
        _levelGrantAttempts.Clear();
        _initialApplied.Clear();
        _initialStatusDone.Clear();
        // 清掉上一局残留的中途加入记录。
        _joinSouls.Clear();
        _joinSoulAliveSince.Clear();
        _initialAttempts.Clear();
        _initialGrantPlan.Clear();
        _magePending.Clear();
        _mageContinuous.Clear();
        _chefCookCount.Clear();
        _chefBreakerUntil.Clear();
        _pacifistKickCooldownUntil.Clear();
        _wasDowned.Clear();
        _wasSkeleton.Clear();
        _necromancerFirstHumanRevive.Clear();
        _rescuePending.Clear();
        _rescueAwaitCarry.Clear();
        _rescueCooldownUntil.Clear();
        _dutyCooldownUntil.Clear();
        _narcissistSunscreenGuardUntil.Clear();
        _narcissistStatusCooldownUntil.Clear();
        _hamsterSprintGuardUntil.Clear();
        _gunnerInjurySnapshot.Clear();
        _bandBlowCount.Clear();
        _bandBlowCooldownUntil.Clear();
        _bandRadiusBonus.Clear();
        _bandTransferStreak.Clear();
        _milesCurseRecord.Clear();
        _milesCurseAllowUntil.Clear();
        _milesCurseFixNext.Clear();
        _milesCurseFixTries.Clear();
        _milesLevelBonusIncluded.Clear();
        _milesCurseTimer = 0f;
        _milesGemPicked.Clear();
        _milesGemUseCount.Clear();
        _milesUseGuardUntil.Clear();
        _milesPetrifySnapshot.Clear();
        _milesPetrifyTimer = 0f;
        _milesRuleZeroPollTimer = 0f;
        _milesRemoteUseCooldownUntil.Clear();
        _milesPetrifyReduce.Clear();
        _milesPetrifyLastIncrease.Clear();
        _milesRuleZeroCooldownUntil.Clear();
        _milesWasDowned.Clear();
        _milesZeroPetrifyTarget.Clear();
        _milesZeroPetrifyUntil.Clear();
        _milesZeroPetrifyNextSend.Clear();
        _milesPreUsePetrify.Clear();
        _milesFeedIntent.Clear();
        _milesNearbyTimer = 0f;
        _milesSealFreedDone = false;
        _quBlockchainTimer = 0f;
        _quManyTimer = 0f;
        _quDecomposedCount.Clear();
        _quClimbElapsed.Clear();
        _astronautBalloonTimer = 0f;
        _nasaTimer = 0f;
        _astronautInitialBalloons.Clear();
        _nasaBonusSnapshot.Clear();
        _nasaBonusCooldownUntil.Clear();
        _astronautEatGuardUntil.Clear();
        // 【速通】不死猴王
        _langwangBerryTimer = 0f;
        _langwangAddictionTimer = 0f;
        _langwangLastBerryAt.Clear();
        _langwangBerryStreak.Clear();
        _langwangEatGuardUntil.Clear();
        _transcendentBlockchainLogged.Clear();
        // 【速通】程序员
        _programmerBugTimer = 0f;
        _programmerNightTimer = 0f;
        _programmerCleanTimer = 0f;
        _programmerCopyTimer = 0f;
        _programmerCopies.Clear();
        // 「勾手服饰」状态在换局时一并丢弃。
        _atacvSilenceTimer = 0f;
        _atacvRopeCount.Clear();
        _atacvHangElapsed.Clear();
        _atacvHangPunished.Clear();
        _atacvRopeGraceUntil = 0f;
        _atacvDropSignalUntil.Clear();
        _atacvDropSignalSeen = false;
        _atacvDropFallbackLogged = false;
        _atacvCosmeticDone.Clear();
        _atacvCosmeticFailed.Clear();
        _atacvCosmeticChoice.Clear();
        _atacvCosmeticAttempts.Clear();
        _atacvCosmeticCheckAt.Clear();
        _atacvCosmeticDumped = false;
        _toasts.Clear();
        _toastExpiries.Clear();
        // The toast version moves forward on every reset, so it no longer matches any value
        // recorded before the reset.
        _toastVersion++;
        _transientFeeds.Clear();
        _classListHeld = false;
        _classListToggled = false;
        _classListPressUntil = 0f;
        // A start time of now marks the run start as a level start. EndRun sets this to -999
        // instead.
        _lastNewLevelTime = Time.time;
        Plugin.Log.LogInfo($"[RollOfTheScout] 检测到新的一局开始，共 {characters.Count} 名角色。");
    }

    /// <summary>
    /// Tears down run state. The first block clears the remote class display caches on every call,
    /// even when no run is active, because Update calls this on every frame out of a room or in the
    /// airport. The rest runs only once per run, guarded by _inRun.
    /// </summary>
    private void EndRun()
    {
        _remoteClasses.Clear();
        _remoteClassMap.Clear();
        _remoteClassKeywords.Clear();
        _remoteClassIntro.Clear();
        _remotePerkSources.Clear();
        _hasRemoteSnapshot = false;
        _displaySyncDirty = false;
        _nextDisplaySyncTime = 0f;
        _lastClassTextHash = 0;
        _nextClassTextTime = 0f;
        InvalidateClassIntroCache();
        // Setting the signature to int.MinValue and the lines cache to null resets the cached
        // class list, so it has to be built again.
        _classListSignature = int.MinValue;
        _classListLinesCache = null;

        // Without an active run, only the display caches above are cleared, and the run-ending log
        // is not repeated each frame.
        if (!_inRun)
        {
            return;
        }

        _inRun = false;
        _pendingNewLevel = false;
        // Avatars are reverted before the avatar dictionaries are cleared below.
        RevertAllAvatars();
        // Clearing the ledger drops every class assignment, so EnsureAssignments draws classes
        // afresh in the next run.
        _ledger.Clear();
        _wasDead.Clear();
        _avatarApplied.Clear();
        _avatarOriginals.Clear();
        _avatarMonitorUntil.Clear();
        _avatarNextCheck.Clear();
        _unbrokenUsed.Clear();
        _unbrokenSkipLogged.Clear();
        _reclassUsed.Clear();
        _reclassGuardUntil.Clear();
        _savageEatGuardUntil.Clear();
        _memeGuardUntil.Clear();
        _moraleTargets.Clear();
        _moraleCurseBefore.Clear();
        _moralePetrifyBefore.Clear();
        _moraleReverts.Clear();
        _sprintWatches.Clear();
        _staminaDrowsyWatches.Clear();
        _deathCurse.Clear();
        _deathPetrify.Clear();
        _empathyCooldownUntil.Clear();
        _flagPending.Clear();
        _sufferSnapshot.Clear();
        _dancerYouthCooldownUntil.Clear();
        _saintFallSnapshot.Clear();
        _petrifyRestores.Clear();
        _initialCurse.Clear();
        _levelGranted.Clear();
        _levelGrantAttempts.Clear();
        _initialApplied.Clear();
        _initialStatusDone.Clear();
        _joinSouls.Clear();
        _joinSoulAliveSince.Clear();
        _initialAttempts.Clear();
        _initialGrantPlan.Clear();
        _magePending.Clear();
        _mageContinuous.Clear();
        _chefCookCount.Clear();
        _chefBreakerUntil.Clear();
        _pacifistKickCooldownUntil.Clear();
        _wasDowned.Clear();
        _wasSkeleton.Clear();
        _necromancerFirstHumanRevive.Clear();
        _rescuePending.Clear();
        _rescueAwaitCarry.Clear();
        _rescueCooldownUntil.Clear();
        _dutyCooldownUntil.Clear();
        _narcissistSunscreenGuardUntil.Clear();
        _narcissistStatusCooldownUntil.Clear();
        _hamsterSprintGuardUntil.Clear();
        _gunnerInjurySnapshot.Clear();
        _bandBlowCount.Clear();
        _bandBlowCooldownUntil.Clear();
        _bandRadiusBonus.Clear();
        _bandTransferStreak.Clear();
        _milesCurseRecord.Clear();
        _milesCurseAllowUntil.Clear();
        _milesCurseFixNext.Clear();
        _milesCurseFixTries.Clear();
        _milesLevelBonusIncluded.Clear();
        _milesCurseTimer = 0f;
        _milesGemPicked.Clear();
        _milesGemUseCount.Clear();
        _milesUseGuardUntil.Clear();
        _milesPetrifySnapshot.Clear();
        _milesPetrifyTimer = 0f;
        _milesRuleZeroPollTimer = 0f;
        _milesRemoteUseCooldownUntil.Clear();
        _milesPetrifyReduce.Clear();
        _milesPetrifyLastIncrease.Clear();
        _milesRuleZeroCooldownUntil.Clear();
        _milesWasDowned.Clear();
        _milesZeroPetrifyTarget.Clear();
        _milesZeroPetrifyUntil.Clear();
        _milesZeroPetrifyNextSend.Clear();
        _milesPreUsePetrify.Clear();
        _milesFeedIntent.Clear();
        _milesNearbyTimer = 0f;
        _milesSealFreedDone = false;
        _quBlockchainTimer = 0f;
        _quManyTimer = 0f;
        _quDecomposedCount.Clear();
        _quClimbElapsed.Clear();
        _astronautBalloonTimer = 0f;
        _nasaTimer = 0f;
        _astronautInitialBalloons.Clear();
        _nasaBonusSnapshot.Clear();
        _nasaBonusCooldownUntil.Clear();
        _astronautEatGuardUntil.Clear();
        // 【速通】不死猴王
        _langwangBerryTimer = 0f;
        _langwangAddictionTimer = 0f;
        _langwangLastBerryAt.Clear();
        _langwangBerryStreak.Clear();
        _langwangEatGuardUntil.Clear();
        _transcendentBlockchainLogged.Clear();
        // 【速通】程序员
        _programmerBugTimer = 0f;
        _programmerNightTimer = 0f;
        _programmerCleanTimer = 0f;
        _programmerCopyTimer = 0f;
        // Here the copies go through ClearProgrammerCopies, while BeginRun only clears
        // _programmerCopies.
        ClearProgrammerCopies("一局结束");
        // 能力类赞歌：解除当局残留 Buff 并清空引用。
        ClearPerks("一局结束", null);
        // 「勾手服饰」：一局结束时清掉跨关数据，避免下一局带着旧绳子数/悬挂状态开打。
        _atacvSilenceTimer = 0f;
        _atacvRopeCount.Clear();
        _atacvHangElapsed.Clear();
        _atacvHangPunished.Clear();
        _atacvRopeGraceUntil = 0f;
        _atacvDropSignalUntil.Clear();
        _atacvDropSignalSeen = false;
        _atacvDropFallbackLogged = false;
        _atacvCosmeticDone.Clear();
        _atacvCosmeticFailed.Clear();
        _atacvCosmeticChoice.Clear();
        _atacvCosmeticAttempts.Clear();
        _atacvCosmeticCheckAt.Clear();
        _atacvCosmeticDumped = false;
        _toasts.Clear();
        _toastExpiries.Clear();
        _toastVersion++;
        _transientFeeds.Clear();
        _classListHeld = false;
        _classListToggled = false;
        _classListPressUntil = 0f;
        // A value of -999 puts the last level start far in the past for any comparison with
        // Time.time.
        _lastNewLevelTime = -999f;
        Plugin.Log.LogInfo("[RollOfTheScout] 一局结束，职业分配已清空（下一局重新随机）。");
    }

    /// <summary>
    /// Matches any active scene whose name contains "Airport" as a substring. An invalid scene
    /// returns false.
    /// </summary>
    private static bool IsInAirportScene()
    {
        Scene scene = SceneManager.GetActiveScene();
        return scene.IsValid() && scene.name.Contains("Airport");
    }

    /// <summary>
    /// Holds back mid-run joiners until they have stayed alive with a ready inventory for
    /// JoinSoulSettleSeconds without a break. Any frame where they are dead or their inventory is
    /// not ready clears the timer. For example, a player first ready at Time.time 10 is released on
    /// the first frame where Time.time minus 10 reaches JoinSoulSettleSeconds.
    /// </summary>
    private void UpdateJoinSoulSettle(List<Character> characters)
    {
        if (_joinSouls.Count == 0)
        {
            return;
        }

        foreach (Character character in characters)
        {
            // A character without a view or owner is skipped without touching its timer, so a
            // recorded start time carries over.
            PhotonView view = character.photonView;
            if (view == null || view.Owner == null)
            {
                continue;
            }

            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id) || !_joinSouls.Contains(id))
            {
                continue;
            }

            if (IsDead(character) || !HostApi.IsInventoryReady(character))
            {
                // 还在死亡或物品栏未就绪：清掉计时，等下一次真正站稳。
                _joinSoulAliveSince.Remove(id);
                continue;
            }

            // The first qualifying frame only records the start time. A release needs a later
            // frame.
            if (!_joinSoulAliveSince.TryGetValue(id, out float since))
            {
                _joinSoulAliveSince[id] = Time.time;
            }
            else if (Time.time - since >= JoinSoulSettleSeconds)
            {
                _joinSouls.Remove(id);
                _joinSoulAliveSince.Remove(id);
                // 下一帧的 EnsureInitialStatuses / Ensure* 会自动为它补发开局效果。
                Plugin.Log.LogInfo($"[RollOfTheScout] 中途加入：{Nick(character)} 已复活到位，开始补发开局效果（初始物品 / 背包 / 状态）。");
            }
        }
    }

    // ------------------------------------------------------------------ 分配

    private void EnsureAssignments(List<Character> characters)
    {
        // An exception aborts the rest of this frame's loop. Characters not reached are tried
        // again next frame, and only the first exception of a run is logged.
        try
        {
            // In the mode where perks replace classes, no class is assigned at all.
            if (PerkModeReplacesClass())
            {
                return; // 全赞歌大模式：完全不分配职业，由 EnsurePerkAssignments 授予全部赞歌
            }
            // A full ledger skips the loop entirely, so characters without a slot stay unassigned.
            if (_ledger.IsFull())
            {
                return;
            }

            foreach (Character character in characters)
            {
                PhotonView view = character.photonView;
                if (view == null || view.Owner == null)
                {
                    continue; // 等网络对象就绪
                }

                string id = _ledger.IdOf(character);
                // An id that already has an entry is skipped, so each id is assigned at most once
                // per run.
                if (string.IsNullOrEmpty(id) || _ledger.TryGet(id, out _))
                {
                    continue;
                }

                // When Assign returns None, nothing is recorded, so the same character is tried
                // again next frame.
                ClassType type = _ledger.Assign(character);
                if (type == ClassType.None)
                {
                    continue;
                }

                // Two checks are used here. IsTrueDead seeds _wasDead, while IsDead decides
                // whether the player joins the settlement set.
                _wasDead[id] = IsTrueDead(character);
                // 分配时已倒下的玩家：纳入中途加入集，等复活到位后由 UpdateJoinSoulSettle 放行补发。
                if (IsDead(character))
                {
                    _joinSouls.Add(id);
                }
                // The notification and dirty flag come after the join soul is recorded, so the
                // snapshot published this frame already includes the new class.
                NotifyAssignment(character, type);
                _displaySyncDirty = true; // 新分配名额需要推送职业快照
            }
        }
        catch (Exception ex)
        {
            if (_assignErrorLogged)
            {
                return;
            }

            _assignErrorLogged = true;
            Plugin.Log.LogError($"[RollOfTheScout] 分配职业时发生异常（本次仅提示一次）：{ex}");
        }
    }

    /// <summary>
    /// Applies each classed character's starting statuses once per run. A dead character is skipped
    /// without being marked, so the statuses land on its first living frame after that.
    /// </summary>
    private void EnsureInitialStatuses(List<Character> characters)
    {
        foreach (Character character in characters)
        {
            ClassType type = _ledger.GetClass(character);
            if (type == ClassType.None)
            {
                continue;
            }

            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id) || _initialStatusDone.Contains(id))
            {
                continue;
            }

            if (IsDead(character))
            {
                // 等他复活后再补发。
                continue;
            }

            ApplyInitialStatuses(character, type);
            _initialStatusDone.Add(id);
        }
    }

    // 备战充分：开局按物品池抽取配置数量的物品发放。
    private void EnsureLogisticianBackpacks(List<Character> characters)
    {
        if (!_ledger.HasClassInRoom(ClassType.Logistician))
        {
            return;
        }

        // A negative configured count is treated as 0, which turns the grant off.
        int itemCount = Mathf.Max(0, ModConfig.Logistician.InitialBackpacks.Value);
        if (itemCount == 0)
        {
            return;
        }

        foreach (Character character in characters)
        {
            if (_ledger.GetClass(character) != ClassType.Logistician)
            {
                continue;
            }

            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id) || _initialApplied.Contains(id) || IsDead(character))
            {
                continue;
            }

            // A missing entry gives 0 attempts. After MaxGrantAttempts failed passes, the
            // character is skipped for the rest of the run.
            _initialAttempts.TryGetValue(id, out int attempts);
            if (attempts >= MaxGrantAttempts)
            {
                continue;
            }

            // The picks are cached per id, so retries grant the same random items. An empty pick
            // is neither cached nor counted as an attempt, so the pool is drawn again next frame.
            if (!_initialGrantPlan.TryGetValue(id, out List<string> plan))
            {
                plan = WeightedPicker.PickMany(BuildLogisticianBackpackPool(), itemCount);
                if (plan.Count == 0)
                {
                    continue;
                }

                _initialGrantPlan[id] = plan;
            }

            int grantedCount = 0;
            // Each pass gives what the plan still holds: an item that lands leaves the cached
            // plan, so a retry gives only what earlier passes could not.
            List<string> pending = new List<string>(plan);
            foreach (string planned in pending)
            {
                if (HostApi.GiveItem(character, planned, out ItemSlot _))
                {
                    grantedCount++;
                    plan.Remove(planned);
                }
            }

            // Success marks the id as done and drops both its attempt count and its plan.
            if (plan.Count == 0)
            {
                _initialApplied.Add(id);
                _initialAttempts.Remove(id);
                _initialGrantPlan.Remove(id);
                // The log lists this pass's pending items. After a retry, that is only what this
                // final pass gave.
                Plugin.Log.LogInfo($"[RollOfTheScout] 备战充分：{Nick(character)} 开局获得 {string.Join("、", pending)}。");
            }
            else
            {
                // Each pass that leaves items undelivered counts one attempt. Only the first
                // failure logs a warning.
                _initialAttempts[id] = attempts + 1;
                if (attempts == 0)
                {
                    Plugin.Log.LogWarning($"[RollOfTheScout] 备战充分：{Nick(character)} 物品发放失败，将在后续帧重试（已发 {grantedCount}/{pending.Count}）。");
                }
            }
        }
    }

    // 刺杀：开局获得配置数量的 RitualDagger 与 HealingDart Variant，放入物品栏。
    private void EnsureAssassinItems(List<Character> characters)
    {
        // Gives the assassin its dagger and blowgun items. Unlike the logistician grant, this uses
        // the inventory-slot give call.
        if (!_ledger.HasClassInRoom(ClassType.Assassin))
        {
            return;
        }

        int daggerCount = Mathf.Max(0, ModConfig.Assassin.InitDaggerCount.Value);
        int blowgunCount = Mathf.Max(0, ModConfig.Assassin.InitBlowgunCount.Value);
        if (daggerCount == 0 && blowgunCount == 0)
        {
            return;
        }

        foreach (Character character in characters)
        {
            if (_ledger.GetClass(character) != ClassType.Assassin)
            {
                continue;
            }

            // Unlike the logistician loop, the dead check comes after the applied check, but
            // skipped characters are the same.
            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id) || _initialApplied.Contains(id))
            {
                continue;
            }

            if (IsDead(character))
            {
                continue;
            }

            _initialAttempts.TryGetValue(id, out int attempts);
            if (attempts >= MaxGrantAttempts)
            {
                continue;
            }

            // Example: 2 daggers and 1 blowgun give the plan [RitualDagger, RitualDagger,
            // HealingDart Variant]. The grant is done once all 3 have landed, in one pass or more.
            if (!_initialGrantPlan.TryGetValue(id, out List<string> assassinPlan))
            {
                assassinPlan = new List<string>();
                for (int i = 0; i < daggerCount; i++)
                {
                    assassinPlan.Add("RitualDagger");
                }
                for (int i = 0; i < blowgunCount; i++)
                {
                    assassinPlan.Add("HealingDart Variant");
                }
                if (assassinPlan.Count == 0)
                {
                    continue;
                }

                _initialGrantPlan[id] = assassinPlan;
            }

            int assassinGrantedCount = 0;
            // As above, an item that lands leaves the cached plan, so a retry gives only the rest.
            List<string> assassinPending = new List<string>(assassinPlan);
            foreach (string planned in assassinPending)
            {
                if (HostApi.GiveItemToInventorySlots(character, planned, out _))
                {
                    assassinGrantedCount++;
                    assassinPlan.Remove(planned);
                }
            }
            // The plan empties only when every item has landed across passes. Only then is the id
            // marked applied.
            if (assassinPlan.Count == 0)
            {
                _initialApplied.Add(id);
                _initialAttempts.Remove(id);
                _initialGrantPlan.Remove(id);
                // ItemCounts groups this pass's pending names for the log. After a retry, that
                // covers only the items given in the final pass.
                Plugin.Log.LogInfo($"[RollOfTheScout] 刺杀：{Nick(character)} 开局获得 {string.Join("、", ItemCounts(assassinPending))}。");
            }
            else
            {
                _initialAttempts[id] = attempts + 1;
                if (attempts == 0)
                {
                    Plugin.Log.LogWarning($"[RollOfTheScout] 刺杀：{Nick(character)} 初始物品发放失败，将在后续帧重试（已发 {assassinGrantedCount}/{assassinPending.Count}）。");
                }
            }
        }
    }

    // 顶级玩家：开局强制写入物品栏，获得配置数量的无限绳钩与滑翔翼；失败则后续帧继续重试。
    private void EnsureChallengerItems(List<Character> characters)
    {
        // The challenger's hooks and gliders are forced into inventory slots as one whole plan.
        if (!_ledger.HasClassInRoom(ClassType.Challenger))
        {
            return;
        }

        int hookCount = Mathf.Max(0, ModConfig.Challenger.GoldenHookCount.Value);
        int gliderCount = Mathf.Max(0, ModConfig.Challenger.GliderCount.Value);
        if (hookCount == 0 && gliderCount == 0)
        {
            return;
        }

        foreach (Character character in characters)
        {
            if (_ledger.GetClass(character) != ClassType.Challenger)
            {
                continue;
            }

            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id) || _initialApplied.Contains(id) || IsDead(character))
            {
                continue;
            }

            // The plan is cached under the id, so retries reuse the same list. An empty plan is
            // never cached.
            if (!_initialGrantPlan.TryGetValue(id, out List<string> plan))
            {
                plan = new List<string>();
                for (int i = 0; i < hookCount; i++)
                {
                    plan.Add("RescueHook_Infinite");
                }
                for (int i = 0; i < gliderCount; i++)
                {
                    plan.Add("Glider");
                }

                if (plan.Count == 0)
                {
                    continue;
                }

                _initialGrantPlan[id] = plan;
            }

            // 发放记录绑定角色 ID。
            if (HostApi.ForceGiveItemsToInventorySlots(character, plan))
            {
                _initialApplied.Add(id);
                _initialAttempts.Remove(id);
                _initialGrantPlan.Remove(id);
                Plugin.Log.LogInfo($"[RollOfTheScout] 顶级玩家：{Nick(character)} 强制覆盖物品栏获得 {string.Join("、", ItemCounts(plan))}。");
            }
            else
            {
                // This method never checks MaxGrantAttempts. It keeps trying each frame until the
                // items land, and the counter only decides whether the first warning is logged.
                _initialAttempts.TryGetValue(id, out int attempts);
                if (attempts == 0)
                {
                    Plugin.Log.LogWarning($"[RollOfTheScout] 顶级玩家：{Nick(character)} 强制发放物品失败，将在后续帧继续重试。");
                }
                _initialAttempts[id] = attempts + 1;
            }
        }
    }

    // 仓鼠：开局装备配置数量的空背包；未全部成功则后续帧重试。
    private void EnsureHamsterBackpack(List<Character> characters)
    {
        // Equips the configured number of empty backpacks on the hamster.
        if (!_ledger.HasClassInRoom(ClassType.Hamster))
        {
            return;
        }

        int backpacks = Mathf.Max(0, ModConfig.Hamster.InitialBackpacks.Value);
        if (backpacks == 0)
        {
            return;
        }

        foreach (Character character in characters)
        {
            if (_ledger.GetClass(character) != ClassType.Hamster)
            {
                continue;
            }

            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id) || _initialApplied.Contains(id))
            {
                continue;
            }

            if (IsDead(character))
            {
                continue;
            }

            _initialAttempts.TryGetValue(id, out int attempts);
            if (attempts >= MaxGrantAttempts)
            {
                continue;
            }

            // Successes are not remembered between passes. A retry tries every backpack again. For
            // example, with 3 configured and 2 equipped, attempts becomes 1 and the next frame
            // calls EquipBackpack 3 more times.
            int equipped = 0;
            for (int i = 0; i < backpacks; i++)
            {
                if (HostApi.EquipBackpack(character, new List<string>()))
                {
                    equipped++;
                }
            }

            // The id counts as done only when this single pass equipped at least the configured
            // number.
            if (equipped >= backpacks)
            {
                _initialApplied.Add(id);
                _initialAttempts.Remove(id);
                Plugin.Log.LogInfo($"[RollOfTheScout] 我全都要：{Nick(character)} 开局装备了 {backpacks} 个背包。");
            }
            else
            {
                _initialAttempts[id] = attempts + 1;
                if (attempts == 0)
                {
                    Plugin.Log.LogWarning($"[RollOfTheScout] 我全都要：{Nick(character)} 背包发放失败，将在后续帧重试（已发 {equipped}/{backpacks}）。");
                }
            }
        }
    }

    /// <summary>
    /// Gives a scout a configured backpack filled with unique picks from the luggage pool, once per
    /// run.
    /// </summary>
    private void EnsureScoutLuggage(List<Character> characters)
    {
        if (!_ledger.HasClassInRoom(ClassType.Scout) || !ModConfig.Scout.LuggageEnabled.Value)
        {
            return;
        }

        // The count is clamped to 0 through 4. A count of 0 does not return early, so the scout
        // still gets an empty backpack.
        int itemCount = Mathf.Clamp(ModConfig.Scout.LuggageItemCount.Value, 0, 4);
        List<string> pool = ScoutLuggagePool();
        foreach (Character character in characters)
        {
            if (_ledger.GetClass(character) != ClassType.Scout)
            {
                continue;
            }

            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id) || _initialApplied.Contains(id))
            {
                continue;
            }

            if (IsDead(character))
            {
                continue;
            }

            _initialAttempts.TryGetValue(id, out int attempts);
            if (attempts >= MaxGrantAttempts)
            {
                continue;
            }

            // Items are picked again on each attempt; nothing is cached in _initialGrantPlan.
            // PickUnique may return fewer than asked, and then the shortfall warning is logged on
            // every attempt.
            List<string> items = WeightedPicker.PickUnique(pool, itemCount);
            if (items.Count < itemCount)
            {
                Plugin.Log.LogWarning($"[RollOfTheScout] 行李：{Nick(character)} 物品池可用项不足（{items.Count}/{itemCount}），按实际数量发放。");
            }

            // One call equips the chosen backpack with its contents. On failure the attempt is
            // counted, up to MaxGrantAttempts.
            if (HostApi.EquipBackpack(character, ModConfig.Scout.LuggageBackpack.Value, items))
            {
                _initialApplied.Add(id);
                _initialAttempts.Remove(id);
                Plugin.Log.LogInfo($"[RollOfTheScout] 行李：{Nick(character)} 开局装备了滑稽背包，内含 {items.Count} 个物品" +
                                 (items.Count > 0 ? $"（{string.Join("、", items)}）" : "（空）"));
            }
            else
            {
                _initialAttempts[id] = attempts + 1;
                if (attempts == 0)
                {
                    Plugin.Log.LogWarning($"[RollOfTheScout] 行李：{Nick(character)} 背包发放失败，将在后续帧重试。");
                }
            }
        }
    }

    /// <summary>
    /// Returns the parsed luggage pool, parsing the config string again only when it differs from
    /// the last raw value seen. The same list instance is returned and refilled in place, so
    /// callers share it.
    /// </summary>
    private List<string> ScoutLuggagePool()
    {
        string raw = ModConfig.Scout.LuggageItemPool.Value;
        if (raw != _scoutLuggagePoolRaw)
        {
            _scoutLuggagePoolRaw = raw;
            _scoutLuggagePool.Clear();
            _scoutLuggagePool.AddRange(WeightedPicker.ParseList(raw));
        }
        return _scoutLuggagePool;
    }
}
