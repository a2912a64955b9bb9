/*
 * Runs the host's timed and event-driven class effects against characters identified by ledger
 * ids. It watches for players becoming downed so Miles Soul players can rescue them, and it holds
 * petrify at a target level for a set time. It reacts to emotes by running perk effects, forcing
 * nearby players to dance and granting dance stamina. It injects and restores Veltavan avatar
 * outfits in saved player data, and it fires Scout, Pandora, Leader, Logistician and Doctor
 * effects. Shared state lives in per-id dictionaries, and periodic work uses timers that build up
 * `Time.deltaTime` and reset to zero once they pass their interval.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Zorro.Core;

namespace RollOfTheScout;

/// <summary>
/// Authority-side driver for class behavior. Owns every per-second / periodic effect and grants item-triggered perks.
/// </summary>
public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
{
    /// <summary>
    /// Detects only the change from not downed to downed. A player seen for the first time has
    /// their state recorded without firing, so someone already downed when first polled triggers
    /// nothing until they recover and go down again.
    /// </summary>
    private void PollMilesRuleZero(List<Character> characters)
    {
        if (!MilesRuleZeroUnlocked()) return;
        _milesRuleZeroPollTimer += Time.deltaTime;
        // The timer is reset to zero rather than reduced by the interval, so any time past the
        // interval is dropped and the effective period is slightly longer than
        // `DownedPollInterval`.
        if (_milesRuleZeroPollTimer < DownedPollInterval) return;
        _milesRuleZeroPollTimer = 0f;
        // Allocated lazily, so a poll with no new downings allocates nothing and returns at the
        // null check below.
        List<Character> newlyDowned = null;
        foreach (var c in characters)
        {
            var view = c.photonView;
            if (view == null || view.Owner == null) continue;
            var id = _ledger.IdOf(c);
            if (string.IsNullOrEmpty(id)) continue;
            var downed = IsDowned(c);
            // A known id is updated only when its state differs; an unknown id falls to the else
            // branch and just records its baseline.
            if (_milesWasDowned.TryGetValue(id, out var was))
            {
                if (was != downed)
                {
                    _milesWasDowned[id] = downed;
                    if (!was && downed) (newlyDowned ??= new List<Character>()).Add(c);
                }
            }
            else _milesWasDowned[id] = downed;
        }
        if (newlyDowned == null) return;
        // A negative configured cooldown clamps to zero, and zero turns off the cooldown checks
        // below entirely.
        float cooldown = Mathf.Max(0f, ModConfig.MilesSoul.RuleZeroTeleportCooldown.Value);
        foreach (var downedPlayer in newlyDowned)
        {
            // Every qualifying Miles Soul answers every newly downed player, so two downings in
            // one poll can warp the same candidate twice unless the cooldown blocks the second. A
            // candidate who is downed but not dead passes these checks.
            foreach (var candidate in characters)
            {
                if (_ledger.GetClass(candidate) != ClassType.MilesSoul) continue;
                if (IsDead(candidate)) continue;
                var candidateId = _ledger.IdOf(candidate);
                if (string.IsNullOrEmpty(candidateId)) continue;
                // The cooldown is stamped before the item and warp, keyed on the candidate. With a
                // cooldown of 30 and `Time.time` at 100, the candidate is blocked until 130, so a
                // downing seen at 120 is skipped.
                if (cooldown > 0f && _milesRuleZeroCooldownUntil.TryGetValue(candidateId, out var until) && Time.time < until) continue;
                if (cooldown > 0f) _milesRuleZeroCooldownUntil[candidateId] = Time.time + cooldown;
                string invincibleItem = ModConfig.MilesSoul.RuleZeroInvincibleItem.Value;
                if (!string.IsNullOrEmpty(invincibleItem))
                    FeedTransientItem(candidate, invincibleItem, "零号守则");
                // The warp RPC is sent through the candidate's own view to every client, targeting
                // the downed player's `Center`.
                candidate.photonView.RPC("WarpPlayerRPC", RpcTarget.All, new object[] { downedPlayer.Center, false });
                Plugin.Log.LogInfo("[RollOfTheScout] 零号守则：" + Nick(downedPlayer) + " 昏迷，" + Nick(candidate) + " 获得无敌并传送至其身边。");
            }
        }
    }

    /// <summary>
    /// Pulls petrify back down to the stored target for each listed id until its expiry time. The
    /// value is only ever lowered: if current petrify is at or below the target, nothing is sent.
    /// </summary>
    private void TickMilesZeroPetrify(List<Character> characters)
    {
        if (_milesZeroPetrifyTarget.Count == 0) return;
        List<string> done = null;
        foreach (var c in characters)
        {
            var id = _ledger.IdOf(c);
            if (string.IsNullOrEmpty(id)) continue;
            if (!_milesZeroPetrifyTarget.TryGetValue(id, out int target)) continue;
            // An id with a target but no expiry defaults to 0, so it is clamped at most once and
            // then removed on this same tick.
            float until = _milesZeroPetrifyUntil.TryGetValue(id, out var t) ? t : 0f;
            int now = HostApi.GetPetrify(c);
            // Sends are throttled per id. After a `SetPetrify` call, the next one for that id
            // waits `MilesZeroPetrifySendInterval` seconds even if petrify rises again in between.
            if (now > target && Time.time >= (_milesZeroPetrifyNextSend.TryGetValue(id, out var nextSend) ? nextSend : 0f))
            {
                _milesZeroPetrifyNextSend[id] = Time.time + MilesZeroPetrifySendInterval;
                HostApi.SetPetrify(c, target);
                Plugin.Log.LogInfo($"[RollOfTheScout] 零号守则：{Nick(c)} 毅力助人，石化 {now} → 抵消为 {target}。");
            }
            // Expiry is checked after the clamp, so the tick that ends the window can still pull
            // petrify down one last time.
            if (Time.time >= until) (done ??= new List<string>()).Add(id);
        }
        if (done != null)
        {
            // Removes all three per-id entries together so the target, expiry and throttle
            // dictionaries stay in step.
            foreach (var id in done) { _milesZeroPetrifyTarget.Remove(id); _milesZeroPetrifyUntil.Remove(id); _milesZeroPetrifyNextSend.Remove(id); }
        }
    }

    /// <summary>A peer's character played an emote (mirrored on every client). Fires perk emote effects.</summary>
    public void OnEmotePlayed(Character dancer, string emoteName)
    {
        // Null or empty input, play outside a run, or the mod being disabled all stop handling
        // here, before any logging or reclass handling.
        if (dancer == null || string.IsNullOrEmpty(emoteName)) return;
        if (!_inRun) return;                             // 战斗局外一律不发效果
        if (!ModConfig.General.Enabled.Value) return;

        // The order matters: the death perk is tried first, then the perk emote effects. Whichever
        // returns true consumes the emote, so it is neither logged as observed, nor passed to
        // reclass, nor treated as a dance.
        if (TryEmoteDeathPerk(dancer, emoteName)) return;

        if (TryPerkEmoteEffects(dancer, emoteName)) return;

        // 来访配置观测：记下每个出现过的表情，便于把跳舞判定调到本服实际所用的表情名上。
        bool countsAsDance = IsDanceEmote(emoteName);
        LogObservedEmote(dancer, emoteName, countsAsDance);

        // Reclass handling sees every emote that reaches this point, dance or not.
        OnReclassEmotePlayed(dancer, emoteName);

        // 舞王跳舞时强制附近玩家跟跳；跳舞者还获得「舞会青春」额外体力。
        if (!countsAsDance) return;
        // Only a Dancer-class dancer forces others to dance, but `ApplyDanceYouth` runs for any
        // dance, whatever the dancer's class.
        if (_ledger.GetClass(dancer) == ClassType.Dancer)
            ForceNearbyPlayersToDance(dancer);
        ApplyDanceYouth(dancer);
    }

    #region 启发式 + 强制跳舞
    /// <summary>「舞会」是否算已计数的跳舞动作（复用舞王跳舞名单 / 包含 "dance"）。</summary>
    private static bool IsDanceEmote(string emoteName)
    {
        // An emote counts as a dance if it matches an entry in the configured list
        // (case-insensitive), or else if it contains "dance" anywhere. For example, "Emote_Dance2"
        // counts through the substring fallback even when the list is empty.
        if (string.IsNullOrEmpty(emoteName)) return false;
        foreach (var n in WeightedPicker.ParseList(ModConfig.Dancer.DanceEmoteNames.Value))
            if (string.Equals(n, emoteName, System.StringComparison.OrdinalIgnoreCase)) return true;
        return emoteName.IndexOf("dance", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>全场强制跳舞用的动作名：取「舞王-跳舞动作名」名单的首个。</summary>
    private static string FirstDanceEmoteName()
    {
        // Returns null on an empty list, which `ForceDance` treats as not configured.
        var names = WeightedPicker.ParseList(ModConfig.Dancer.DanceEmoteNames.Value);
        return names.Count > 0 ? names[0] : null;
    }

    /// <summary>把「舞会」触发时观测到的表情名打到日志（每个名字只记一次），方便按本服实际表情名调配置。</summary>
    private void LogObservedEmote(Character dancer, string emoteName, bool isDance)
    {
        // `HashSet.Add` returns false for a name already seen, so each emote name is logged once
        // for as long as `_observedEmotes` keeps it.
        if (!_observedEmotes.Add(emoteName)) return;
        Plugin.Log.LogInfo("[RollOfTheScout] 舞王·观测到表情「" + emoteName + "」（" + Nick(dancer) + " 播放，"
            + (isDance ? "已判定为跳舞" : "非跳舞") + "）。若跳舞判定有误，请据此修改配置「舞王-跳舞动作名」。");
    }

    /// <summary>跳舞触发时给「自己 +附近 同时也是舞王」的玩家施加额外体力（舞会青春）。</summary>
    private void ApplyDanceYouth(Character dancer)
    {
        float bonus = ModConfig.Dancer.YouthStamina.Value;
        // A zero or negative bonus turns the feature off.
        if (bonus <= 0f) return;
        float r = Mathf.Max(0f, ModConfig.Dancer.YouthRadius.Value);
        var targets = new List<Character>();
        foreach (var other in HostApi.GetActiveCharacters())
        {
            if (other == null || other.photonView == null) continue;
            if (_ledger.GetClass(other) != ClassType.Dancer) continue;          // 需职业为「舞王」
            // A Dancer-class dancer is at distance zero from itself, so it lands in its own target
            // list here.
            if (Vector3.Distance(other.Center, dancer.Center) > r) continue;    // 半径内（也涵盖跳舞者自己）
            targets.Add(other);
        }
        // If no Dancer-class player is in range, this returns before the cooldown is stamped, so a
        // failed attempt costs no cooldown.
        if (targets.Count == 0) return;
        // 冷却：同一玩家在 YouthCooldownSeconds 内不再复刷（只挡刷新，不改已加的额外总量），防跳舞狂按叠加。
        float cd = Mathf.Max(0f, ModConfig.Dancer.YouthCooldownSeconds.Value);
        var dancerId = _ledger.IdOf(dancer);
        if (!string.IsNullOrEmpty(dancerId))
        {
            // The cooldown is keyed on the dancer, not on each recipient, and an empty dancer id
            // skips the cooldown altogether.
            if (_dancerYouthCooldownUntil.TryGetValue(dancerId, out var until) && Time.time < until) return;
            _dancerYouthCooldownUntil[dancerId] = Time.time + cd;
        }
        // Once at least one Dancer is in range, the dancer is added even if it is not a Dancer.
        // For example, a non-Dancer dancing next to one Dancer gives the bonus to both, and the
        // log reports 2.
        if (!targets.Contains(dancer)) targets.Add(dancer);
        foreach (var t in targets)
            HostApi.BoostExtraStamina(t, bonus);
        // The stamina bonus is stored as a fraction, so 0.25 appears in the log as "+25".
        var msg = $"[RollOfTheScout] 舞动青春：{Nick(dancer)} 跳舞，半径 {r:0.#} 米内 {targets.Count} 名玩家"
                + $"（含跳舞玩家本人）各 +{bonus * 100f:0.#} 额外体力。";
        Plugin.Log.LogInfo(msg);
    }

    /// <summary>舞会效果：跳舞者附近的其它玩家也被强制跳舞。</summary>
    private void ForceNearbyPlayersToDance(Character dancer)
    {
        // A negative radius clamps to zero.
        float r = Mathf.Max(0f, ModConfig.Dancer.CheerRadius.Value);
        int count = 0;
        foreach (var other in HostApi.GetCharactersInRadius(dancer.Center, r))
        {
            if (other == null || other == dancer) continue;                  // 排除跳舞者自己（见 ApplyDanceYouth）
            if (IsDead(other)) continue;                                    // 已死亡的不强制
            if (IsTranscendent(other))
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 超然物外：" + Nick(other) + " 免疫全场欢呼的强制跟跳。");
                continue;
            }
            // Only successful `ForceDance` calls are counted; each one fails if no dance emote
            // name is configured.
            if (ForceDance(other, "全场欢呼")) count++;
        }
        Plugin.Log.LogInfo($"[RollOfTheScout] 全场欢呼：{Nick(dancer)} 跳舞，半径 {r:0.#} 米内 {count} 名其他玩家被强制跳舞。");
    }

    /// <summary>让目标玩家播放跳舞动作（经 RPCA_PlayRemove 广播）。用于强制跳舞等事件。</summary>
    private bool ForceDance(Character target, string reason)
    {
        if (target == null || target.photonView == null) return false;
        var emote = FirstDanceEmoteName();
        if (string.IsNullOrEmpty(emote))
        {
            Plugin.Log.LogWarning("[RollOfTheScout] " + reason + "：未配置「舞王-跳舞动作名」，无法强制跳舞。");
            return false;
        }
        // Climbing is stopped first so the emote does not play on a player still attached to a
        // wall, rope or vine.
        bool interrupted = InterruptClimbing(target);
        // The counter stays raised only while the RPC is being sent. The `finally` block lowers it
        // even if the send throws, and never below zero.
        _suppressReclassEmote++;
        try { target.photonView.RPC("RPCA_PlayRemove", RpcTarget.All, new object[] { emote, true }); }
        finally { _suppressReclassEmote = Mathf.Max(0, _suppressReclassEmote - 1); }
        Plugin.Log.LogInfo("[RollOfTheScout] " + reason + "：强制 " + Nick(target) + " 跳舞（" + emote + "）" + (interrupted ? "，已先打断攀爬" : "") + "。");
        return true;
    }

    /// <summary>让玩家做「后空翻」动作（触发游戏原生 A_Scout_Emote_BackFlip）；强制的后空翻必定失败摔倒（succeeded = false）。</summary>
    private bool ForceBackflip(Character target, string reason)
    {
        // Unlike `ForceDance`, this needs no configuration, so it returns true whenever the target
        // has a view.
        if (target == null || target.photonView == null) return false;
        bool interrupted = InterruptClimbing(target);
        _suppressReclassEmote++;
        try { target.photonView.RPC("RPCA_PlayRemove", RpcTarget.All, new object[] { PerkEmoteBackflip, false }); }
        finally { _suppressReclassEmote = Mathf.Max(0, _suppressReclassEmote - 1); }
        Plugin.Log.LogInfo("[RollOfTheScout] " + reason + "：强制 " + Nick(target) + " 后空翻（" + PerkEmoteBackflip + "）" + (interrupted ? "，已先打断攀爬" : "") + "。");
        return true;
    }
    #endregion

    /// <summary>
    /// Reads `isSpeaking` from the character's `AnimatedMouth` and returns false when that
    /// component is missing.
    /// </summary>
    private static bool IsActuallySpeaking(Character character)
    {
        if (character == null) return false;
        var mouth = character.GetComponent<AnimatedMouth>();
        return mouth != null && mouth.isSpeaking;
    }
    #region 化身（Avatar）
    // ---- 化身（Veltavan Avatar）：主控在房主端给该玩家存档注入预设装扮 ----
    private void ApplyVeltavanAvatar(List<Character> characters)
    {
        // Saved player data is written only by the master client; other peers return right away.
        if (!PhotonNetwork.IsMasterClient) return;
        // 房内无待皓且没有待还原的装扮时跳过
        if (!_ledger.HasClassInRoom(ClassType.Veltavan) && _avatarOriginals.Count == 0) return;
        var mgr = GameHandler.GetService<PersistentPlayerDataService>();
        if (mgr == null) return;
        bool on = ModConfig.Veltavan.AvatarEnabled.Value;
        int skin = ModConfig.Veltavan.AvatarSkin.Value, eyes = ModConfig.Veltavan.AvatarEyes.Value,
            mouth = ModConfig.Veltavan.AvatarMouth.Value, accessory = ModConfig.Veltavan.AvatarAccessory.Value,
            outfit = ModConfig.Veltavan.AvatarOutfit.Value, hat = ModConfig.Veltavan.AvatarHat.Value,
            sash = ModConfig.Veltavan.AvatarSash.Value, medal = ModConfig.Veltavan.AvatarMedal.Value;
        float monitorSeconds = ModConfig.Veltavan.AvatarMonitorSeconds.Value;
        // A part set to a negative value is left alone. If all eight are negative, no one is
        // wanted, and any player with a saved original is reverted by the else branch.
        bool anyPart = skin >= 0 || eyes >= 0 || mouth >= 0 || accessory >= 0
                    || outfit >= 0 || hat >= 0 || sash >= 0 || medal >= 0;
        foreach (var c in characters)
        {
            if (c == null || c.photonView == null || c.photonView.Owner == null) continue;
            var id = _ledger.IdOf(c);
            if (string.IsNullOrEmpty(id)) continue;
            bool want = on && anyPart && _ledger.GetClass(c) == ClassType.Veltavan;
            if (want)
            {
                var owner = c.photonView.Owner;
                var data = mgr.GetPlayerData(owner);
                if (data == null) continue;
                // A missing customization object is created so the overlay below has something to
                // write into.
                if (data.customizationData == null) data.customizationData = new CharacterCustomizationData();
                var cust = data.customizationData;
                // Runs on the first pass for an id, before it is marked applied. The original is
                // snapshotted only if none exists, and the monitoring window starts now in
                // unscaled time.
                if (!_avatarApplied.Contains(id))
                {
                    // Capture the vanilla appearance only when a fresh/changed avatar window begins.
                    if (!_avatarOriginals.ContainsKey(id))
                        _avatarOriginals[id] = new AvatarSnapshot { Player = owner, Data = CloneCustomization(cust) };
                    _avatarMonitorUntil[id] = Time.unscaledTime + Mathf.Max(0f, monitorSeconds);
                }
                var snapshot = _avatarOriginals[id];
                // The expected outfit is built once per snapshot: a copy of the current outfit
                // with the configured parts laid over it, normalised by `CorrectValues`, then
                // cached on the snapshot.
                var expected = snapshot.Applied;
                if (expected == null)
                {
                    expected = CloneCustomization(cust) ?? new CharacterCustomizationData();
                    if (skin >= 0) expected.currentSkin = skin;
                    if (eyes >= 0) expected.currentEyes = eyes;
                    if (mouth >= 0) expected.currentMouth = mouth;
                    if (accessory >= 0) expected.currentAccessory = accessory;
                    if (outfit >= 0) expected.currentOutfit = outfit;
                    if (hat >= 0) expected.currentHat = hat;
                    if (sash >= 0) expected.currentSash = sash;
                    if (medal >= 0) expected.currentMedal = medal;
                    expected.CorrectValues();
                    snapshot.Applied = expected;
                }
                // Each id is checked at most once per second of unscaled time.
                if (!_avatarNextCheck.TryGetValue(id, out var next) || Time.unscaledTime >= next)
                {
                    _avatarNextCheck[id] = Time.unscaledTime + 1f;
                    // After the monitoring window ends, enforcement stops and the id is simply
                    // marked applied. A missing window time is treated as already ended.
                    if (!_avatarMonitorUntil.TryGetValue(id, out var until) || Time.unscaledTime > until)
                    {
                        _avatarApplied.Add(id);
                        continue;
                    }
                    // Only the configured parts are compared, so changes the client makes to other
                    // parts are never overwritten.
                    if (AvatarMatches(cust, expected, skin, eyes, mouth, accessory, outfit, hat, sash, medal))
                    {
                        _avatarApplied.Add(id);
                        continue;
                    }
                    // Read before this pass marks the id applied, so the log can tell a first
                    // application from a re-application.
                    bool first = !_avatarApplied.Contains(id);
                    if (skin >= 0) cust.currentSkin = expected.currentSkin;
                    if (eyes >= 0) cust.currentEyes = expected.currentEyes;
                    if (mouth >= 0) cust.currentMouth = expected.currentMouth;
                    if (accessory >= 0) cust.currentAccessory = expected.currentAccessory;
                    if (outfit >= 0) cust.currentOutfit = expected.currentOutfit;
                    if (hat >= 0) cust.currentHat = expected.currentHat;
                    if (sash >= 0) cust.currentSash = expected.currentSash;
                    if (medal >= 0) cust.currentMedal = expected.currentMedal;
                    cust.CorrectValues();
                    // Writes the changed data back through the service; setting the fields alone
                    // is not enough.
                    mgr.SetPlayerData(owner, data);
                    _avatarApplied.Add(id);
                    Plugin.Log.LogInfo("[RollOfTheScout] 化身：" + Nick(c) + " " + (first ? "装扮已套用为" : "装扮被客户端自身同步覆盖，已重新套用为")
                        + $" 皮肤{cust.currentSkin} 眼睛{cust.currentEyes} 嘴巴{cust.currentMouth} "
                        + $"饰品{cust.currentAccessory} 服装{cust.currentOutfit} 帽子{cust.currentHat} "
                        + $"腰带{cust.currentSash} 奖章{cust.currentMedal}。");
                }
            }
            else if (_avatarOriginals.ContainsKey(id))
            {
                // The player is no longer eligible, for example because their class changed or the
                // feature was switched off, so their saved original is restored.
                RevertAvatar(id, c.photonView.Owner, Nick(c), mgr);
            }
        }
    }

    /// <summary>Restores one player's saved appearance from the immutable vanilla snapshot.</summary>
    private void RevertAvatar(string id, Photon.Realtime.Player player, string who, PersistentPlayerDataService service)
    {
        // An id without a snapshot has nothing to restore, and its other bookkeeping is left as it
        // is.
        if (!_avatarOriginals.TryGetValue(id, out var snap))
            return;
        try
        {
            if (player != null && service != null && snap != null && snap.Data != null)
            {
                var data = service.GetPlayerData(player);
                if (data != null)
                {
                    // Assigns the stored snapshot object itself rather than a copy.
                    data.customizationData = snap.Data;
                    service.SetPlayerData(player, data);
                    Plugin.Log.LogInfo("[RollOfTheScout] 化身：" + who + " 已不是待皓，装扮已还原为原始款式。");
                }
            }
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning("[RollOfTheScout] 化身：还原 " + who + " 装扮失败：" + ex.Message);
        }
        // Bookkeeping is cleared even if the restore failed or the player is gone, so a revert is
        // never retried. The next Veltavan assignment starts fresh with a new snapshot.
        _avatarOriginals.Remove(id);
        _avatarApplied.Remove(id);
        _avatarMonitorUntil.Remove(id);
        _avatarNextCheck.Remove(id);
    }

    /// <summary>复制一份装扮数据。</summary>
    private static CharacterCustomizationData CloneCustomization(CharacterCustomizationData src)
    {
        // Copies only the eight appearance fields into a new object, and returns null for null
        // input.
        if (src == null) return null;
        return new CharacterCustomizationData
        {
            currentSkin = src.currentSkin,
            currentAccessory = src.currentAccessory,
            currentEyes = src.currentEyes,
            currentMouth = src.currentMouth,
            currentOutfit = src.currentOutfit,
            currentHat = src.currentHat,
            currentSash = src.currentSash,
            currentMedal = src.currentMedal
        };
    }

    /// <summary>
    /// Parts with a negative config value are ignored. For example, with the hat set to -1, a hat
    /// difference still counts as a match.
    /// </summary>
    private static bool AvatarMatches(CharacterCustomizationData cur, CharacterCustomizationData exp,
        int skin, int eyes, int mouth, int accessory, int outfit, int hat, int sash, int medal)
    {
        // A missing current or expected outfit always counts as a mismatch.
        if (cur == null || exp == null) return false;
        if (skin >= 0 && cur.currentSkin != exp.currentSkin) return false;
        if (eyes >= 0 && cur.currentEyes != exp.currentEyes) return false;
        if (mouth >= 0 && cur.currentMouth != exp.currentMouth) return false;
        if (accessory >= 0 && cur.currentAccessory != exp.currentAccessory) return false;
        if (outfit >= 0 && cur.currentOutfit != exp.currentOutfit) return false;
        if (hat >= 0 && cur.currentHat != exp.currentHat) return false;
        if (sash >= 0 && cur.currentSash != exp.currentSash) return false;
        if (medal >= 0 && cur.currentMedal != exp.currentMedal) return false;
        return true;
    }

    /// <summary>Restores all still-connected players when the feature is disabled while the host keeps the run running.</summary>
    private void RevertAllAvatars()
    {
        // Does nothing when there is nothing to restore, when the host is outside a room, or when
        // the data service is missing.
        if (_avatarOriginals.Count == 0) return;
        // 仅在房内还原；离房后不访问 Photon
        if (!Photon.Pun.PhotonNetwork.InRoom) return;
        var mgr = GameHandler.GetService<PersistentPlayerDataService>();
        if (mgr == null) return;
        // Iterates over a copy because `RevertAvatar` removes entries from `_avatarOriginals`.
        foreach (var kv in new List<KeyValuePair<string, AvatarSnapshot>>(_avatarOriginals))
        {
            var snap = kv.Value;
            // Falls back to the ledger id as the log name when the snapshot or its player is
            // missing.
            var who = snap != null && snap.Player != null ? snap.Player.NickName : kv.Key;
            RevertAvatar(kv.Key, snap != null ? snap.Player : null, who, mgr);
        }
    }
    #endregion

    // ---- 打断攀爬 ----
    /// <summary>强制跳舞前，先结束目标当前的攀爬状态，
    /// 避免「卡在墙里还在跳舞」。三种绳索/藤蔓/攀爬任一为真都会被切断。</summary>
    private static bool InterruptClimbing(Character target)
    {
        // Returns true if at least one stop RPC was sent. If an RPC throws, the exception is
        // logged and the result reflects the RPCs sent before it.
        if (target == null || target.photonView == null || target.data == null) return false;
        bool any = false;
        try
        {
            // 普通攀爬（墙面）
            if (target.data.isClimbing) { target.photonView.RPC("StopClimbingRpc", RpcTarget.All, new object[] { 0f }); any = true; }
            // 绳索 / 藤蔓
            if (target.data.isRopeClimbing) { target.photonView.RPC("StopRopeClimbingRpc", RpcTarget.All, new object[] { false }); any = true; }
            if (target.data.isVineClimbing) { target.photonView.RPC("StopVineClimbingRpc", RpcTarget.All, new object[] { false }); any = true; }
        }
        catch (System.Exception ex) { Plugin.Log.LogWarning("[RollOfTheScout] 打断攀爬时异常：" + ex.Message); }
        return any;
    }

    #region 斥候
    // ---- 斥候：方阵派发 ----
    /// <summary>斥候身侧范围内「强度阶」：0=孤身 / 1=有同伴但皆非斥候或领袖 / 2=指挥方阵（至少一名斥候或领袖在侧）。</summary>
    private int ScoutCompanyTier(Character scout, float radius)
    {
        // Dead characters and the scout itself are skipped, and the first Scout or Leader found
        // returns 2 at once. For example, a scout near one living Cook is tier 1, and near a
        // living Leader it is tier 2.
        if (scout == null) return 0;
        var near = HostApi.GetCharactersInRadius(scout.Center, radius);
        bool hasCompanion = false;
        foreach (var o in near)
        {
            if (o == null || o == scout || IsDead(o)) continue;
            var oc = _ledger.GetClass(o);
            if (oc == ClassType.Scout || oc == ClassType.Leader) return 2;
            hasCompanion = true;
        }
        return hasCompanion ? 1 : 0;
    }

    /// <summary>
    /// The timer is passed by reference so each tier keeps its own field. A non-positive interval
    /// or a zero amount returns without advancing it. When the timer fires, every living Scout
    /// whose tier matches exactly gets the status.
    /// </summary>
    private void FireScoutTierStatus(List<Character> characters, ref float timer, float interval,
        int tier, float radius, CharacterAfflictions.STATUSTYPE type, float amount)
    {
        if (interval <= 0f || amount == 0f) return;
        timer += Time.deltaTime;
        if (timer < interval) return;
        timer = 0f;
        foreach (var c in characters)
        {
            if (_ledger.GetClass(c) != ClassType.Scout) continue;
            if (IsDead(c)) continue;
            if (ScoutCompanyTier(c, radius) != tier) continue;
            HostApi.ApplyStatus(c, type, amount);
        }
    }

    /// <summary>
    /// Same as the single-status version, but it fires if either amount is non-zero and applies
    /// both statuses in one call.
    /// </summary>
    private void FireScoutTierPair(List<Character> characters, ref float timer, float interval,
        int tier, float radius,
        CharacterAfflictions.STATUSTYPE typeA, float amountA,
        CharacterAfflictions.STATUSTYPE typeB, float amountB)
    {
        if (interval <= 0f || (amountA == 0f && amountB == 0f)) return;
        timer += Time.deltaTime;
        if (timer < interval) return;
        timer = 0f;
        foreach (var c in characters)
        {
            if (_ledger.GetClass(c) != ClassType.Scout) continue;
            if (IsDead(c)) continue;
            if (ScoutCompanyTier(c, radius) != tier) continue;
            HostApi.ApplyStatusPair(c, typeA, amountA, typeB, amountB);
        }
    }
    #endregion

    #region 薪火 / 普罗米修斯
    // ---- 薪火 / 普罗米修斯 ----
    /// <summary>数半径内其他「待皓(Veltavan)」职业的存活人数。</summary>
    private int CountOtherVeltavanInRadius(Character veltavan, float radius)
    {
        // Counts living Veltavan-class characters in the radius, excluding the one at the centre.
        int n = 0;
        foreach (var other in HostApi.GetCharactersInRadius(veltavan.Center, radius))
        {
            if (other == null || other == veltavan) continue; // 自身不计
            if (_ledger.GetClass(other) != ClassType.Veltavan) continue;
            if (IsDead(other)) continue;
            n++;
        }
        return n;
    }
    #endregion

    #region 潘多拉
    // ---- 潘多拉：结果派发 ----
    private void DoPandora(Character pandora)
    {
        // Targets are checked in order: dead, then Transcendent, then Challenger-immune, then
        // Miles-immune. Only the first immunity that applies is logged.
        float radius = ModConfig.Pandora.BoxRadius.Value;
        bool includeSelf = ModConfig.Pandora.BoxIncludeSelf.Value;
        var candidates = HostApi.GetCharactersInRadius(pandora.Center, radius);
        int affected = 0;
        foreach (var target in candidates)
        {
            if (target == null) continue;
            if (!includeSelf && target == pandora) continue;
            if (IsDead(target)) continue;
            if (IsTranscendent(target))
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 超然物外：" + Nick(target) + " 免疫潘多拉魔盒。");
                continue;
            }
            if (IsChallengerPandoraImmune(target))
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 顶级玩家：" + Nick(target) + " 免疫潘多拉魔盒。");
                continue;
            }
            if (IsMilesPandoraImmune(target))
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 受诅残魂：" + Nick(target) + " 免疫潘多拉魔盒。");
                continue;
            }
            GrantPandoraBox(target);
            affected++;
        }
        // The self flag only changes the wording of the log, not the count, which covers boxes
        // actually granted.
        string extra = includeSelf ? "含自身" : "不含自己";
        Plugin.Log.LogInfo($"[RollOfTheScout] 潘多拉：{Nick(pandora)} 对半径 {radius:0.#} 米内的 {affected} 名玩家施加了潘多拉魔盒（{extra}）。");
    }

    private void GrantPandoraBox(Character character)
    {
        // Queues the Pandora's Box item as a transient feed, with the Pandora kind and a value of
        // -1.
        EnqueueTransientFeed(character, "PandorasBox", "潘多拉",
            TransientKind.PandoraBox, -1f);
    }
    #endregion

    #region 领袖
    // ---- 领袖 / 物流 ----
    /// <summary>领袖号召：半径内全员一次性额外体力、减饥饿、减伤势。</summary>
    private void DoInspire(Character leader)
    {
        // Every character in the radius is affected, including the leader and with no dead check.
        // Configured amounts are positive relief and are negated when applied, so a hunger value
        // of 0.2 applies -0.2.
        float radius = ModConfig.Leader.InspireRadius.Value;
        float stam = ModConfig.Leader.InspireExtraStamina.Value;
        float hunger = ModConfig.Leader.InspireHungerAmount.Value;
        float heal = ModConfig.Leader.InspireHealAmount.Value;
        var hit = HostApi.GetCharactersInRadius(leader.Center, radius);
        foreach (var c in hit)
        {
            if (stam != 0f) HostApi.BoostExtraStamina(c, stam);
            // 饥饿（Hunger）与伤势（Injury）一起施加；配置值 >0 即减负
            HostApi.ApplyStatusPair(c,
                CharacterAfflictions.STATUSTYPE.Hunger, -hunger,
                CharacterAfflictions.STATUSTYPE.Injury, -heal);
        }
        // The log reads the owner's nickname directly, with no null guards.
        Plugin.Log.LogInfo($"[RollOfTheScout] 领袖号召：{leader.photonView.Owner.NickName} 影响了 {hit.Count} 名角色。");
    }

    /// <summary>领袖号召·清醒：半径内一次性清除困倦（Drowsy，值 0~1，这里按百分比配置再折算）。</summary>
    private void DoInspireDrowsy(Character leader)
    {
        // The clear amount is a fraction, so 0.5 removes 0.5 drowsiness and is logged as 50. A
        // zero or negative amount skips the whole effect.
        float radius = ModConfig.Leader.InspireDrowsyRadius.Value;
        float amt = ModConfig.Leader.InspireDrowsyClearAmount.Value;
        if (amt <= 0f) return;
        var hit = HostApi.GetCharactersInRadius(leader.Center, radius);
        foreach (var c in hit)
            HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Drowsy, -amt);
        Plugin.Log.LogInfo($"[RollOfTheScout] 领袖号召·清醒：{leader.photonView.Owner.NickName} 为 {hit.Count} 名角色清除困倦 {amt * 100f:0.#} 点。");
    }

    /// <summary>物流紧急空投：往物品栏塞若干件物品，物品栏满则停止发放。</summary>
    private void DoAirdrop(Character logistician)
    {
        // Grants at least one item even if the configured count is zero or negative. The loop ends
        // early the first time the inventory has no empty slot.
        int times = Mathf.Max(1, ModConfig.Logistician.AirdropCount.Value);
        var who = logistician.photonView != null && logistician.photonView.Owner != null ? logistician.photonView.Owner.NickName : "?";
        for (int i = 0; i < times; i++)
        {
            if (!HostApi.HasEmptyItemSlot(logistician))
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 紧急空投：" + who + " 的 3 个物品栏已满，本次不发放。");
                return;
            }
            // A null item, or a give that fails, still uses up one of the attempts.
            string item = PickAirdropItem();
            // 把随机物品放进物品栏的第一个空槽
            if (!string.IsNullOrEmpty(item) && HostApi.GiveItemToInventorySlots(logistician, item, out _))
                Plugin.Log.LogInfo("[RollOfTheScout] 紧急空投：" + who + " 的物品栏获得 " + item);
        }
    }
    /// <summary>从配置候选池（空则取全部物品）中随机选一个未在黑名单里的。</summary>
    private static string PickAirdropItem()
    {
        // When the pool is empty, every non-null entry in the item database becomes a candidate.
        // Blacklisted names are then removed.
        var blacklist = WeightedPicker.ParseList(ModConfig.Logistician.AirdropBlacklist.Value);
        var pool = WeightedPicker.ParseList(ModConfig.Logistician.AirdropPool.Value); // 复用权重池解析（忽略权重）
        if (pool.Count == 0)
        {
            var db = SingletonAsset<ItemDatabase>.Instance;
            if (db != null && db.Objects != null)
                foreach (var it in db.Objects)
                    if (it != null) pool.Add(it.name);
        }
        var cand = new List<string>();
        foreach (var n in pool) if (!blacklist.Contains(n)) cand.Add(n);
        if (cand.Count == 0) return null;
        // `Random.Range` with integers excludes the upper bound, so each candidate index is
        // equally likely.
        return cand[Random.Range(0, cand.Count)];
    }
    #endregion

    #region 医者
    /// <summary>医者每轮：范围内减中毒与孢子（队友减 ally，自身再乘自身倍率）。</summary>
    private void DoPoisonReduce(Character doctor)
    {
        // Allies lose `ally` poison and spores. The doctor loses `ally` times `selfMul`, so with
        // 0.1 and 2 the doctor loses 0.2.
        float radius = ModConfig.Doctor.PoisonReduceRadius.Value;
        float ally = ModConfig.Doctor.PoisonReduceAlly.Value;
        float selfMul = ModConfig.Doctor.PoisonReduceSelfMultiplier.Value;
        var hit = HostApi.GetCharactersInRadius(doctor.Center, radius);
        foreach (var c in hit)
        {
            bool isSelf = c == doctor;
            float amount = ally * (isSelf ? selfMul : 1f);
            // A zero or negative result is skipped, so a negative multiplier or ally value never
            // adds poison.
            if (amount <= 0f) continue;
            HostApi.ApplyStatusPair(c, CharacterAfflictions.STATUSTYPE.Poison, -amount, CharacterAfflictions.STATUSTYPE.Spores, -amount);
        }
    }
    #endregion
}
