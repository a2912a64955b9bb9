/*
 * Runs host-side class abilities from the characters list the caller passes in. Narcissists get
 * sunscreen and Gunners get cannons, each player at most once until their id is recorded in the
 * shared _levelGranted set; failed attempts are counted in _levelGrantAttempts and stop after
 * MaxGrantAttempts. Timer-driven ticks drive Lone Wolf, Gunner and Band effects, and each timer is
 * reset to zero when it fires. Callbacks handle bugle blows and sunscreen use or status. A
 * Firefighter rescue goes through two dictionaries: registered on a downing, warped when the delay
 * expires, then rewarded once the target is carried.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RollOfTheScout;

public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
{
    // --- 化妆盒 ---

    private void GrantNarcissistSunscreens(List<Character> characters)
    {
        // Leaves early when no Narcissist is in the room, so the per-character checks below are
        // skipped entirely.
        if (!_ledger.HasClassInRoom(ClassType.Narcissist)) return;
        // A negative configured count is clamped to 0, and a count of 0 turns the grant off.
        int n = Mathf.Max(0, ModConfig.Narcissist.SunscreenCount.Value);
        string required = ModConfig.Narcissist.SunscreenItem.Value;
        if (n == 0 || string.IsNullOrEmpty(required)) return;
        foreach (Character c in characters)
        {
            if (_ledger.GetClass(c) != ClassType.Narcissist) continue;
            string id = _ledger.IdOf(c);
            // A player already in _levelGranted is never given sunscreen again by this method.
            if (string.IsNullOrEmpty(id) || _levelGranted.Contains(id)) continue;
            if (IsDead(c)) continue;
            if (!HostApi.IsInventoryReady(c)) continue;   // 等 RemotePlayerData 指针补齐
            // TryGetValue leaves attempts at 0 for a player with no entry, so the first failure
            // below is the one that logs.
            _levelGrantAttempts.TryGetValue(id, out int attempts);
            if (attempts >= MaxGrantAttempts) continue;    // 重试封顶，防止背包结构怪异时无限重试
            // Builds n copies of the same item name, e.g. n = 3 gives [item, item, item], and
            // hands them over in a single forced call.
            var needed = new List<string>();
            for (int i = 0; i < n; i++) needed.Add(required);
            // Only the boolean result decides the outcome: true seals the whole grant, false
            // records nothing and the player is tried again on a later call.
            if (HostApi.ForceGiveItemsToInventorySlots(c, needed))
            {
                _levelGranted.Add(id);
                // Clearing the counter keeps _levelGrantAttempts limited to players whose grant is
                // still pending.
                _levelGrantAttempts.Remove(id);
                Plugin.Log.LogInfo($"[RollOfTheScout] 化妆盒：{Nick(c)} 本层强制获得 {n} 个{required}（覆盖物品栏）。");
            }
            else
            {
                // Each failure raises the counter by one; once it reaches MaxGrantAttempts, the
                // check above skips this player on every later call.
                _levelGrantAttempts[id] = attempts + 1;
                // Only the first failure warns (attempts 0 → 1), so repeated retries do not flood
                // the log.
                if (attempts == 0)
                    Plugin.Log.LogWarning($"[RollOfTheScout] 化妆盒：{Nick(c)} 防晒喷雾发放失败，将在后续帧重试。");
            }
        }
    }

    // --- 独行长路 ---

    /// <summary>
    /// 独行长路：每 Interval 秒——
    ///   · 附近没有其他玩家：获得「额外体力」；
    ///   · 附近有其他玩家：获得「困倦」。
    /// 二者互斥，可分别通过 Interval=0 关闭。"附近"按半径判定。
    /// </summary>
    private void TickLoneWolf(List<Character> characters)
    {
        // Both timers accumulate on every call, even while their interval is 0 or negative.
        // Raising an interval later can therefore fire on the very next call.
        float dt = Time.deltaTime;
        float soloInterval = ModConfig.LoneWolf.SoloIntervalSeconds.Value;
        _loneWolfSoloTimer += dt;
        if (soloInterval > 0f && _loneWolfSoloTimer >= soloInterval)
        {
            // Resetting to zero rather than subtracting the interval drops the overshoot: interval
            // 10 reached at 10.02 restarts from 0.
            _loneWolfSoloTimer = 0f;
            float extra = ModConfig.LoneWolf.SoloExtraStamina.Value;
            float radius = ModConfig.LoneWolf.SoloRadius.Value;
            // With extra set to 0 the timer still resets, but nobody is checked or boosted.
            if (extra != 0f)
                foreach (Character c in characters)
                    if (_ledger.GetClass(c) == ClassType.LoneWolf && !IsDead(c) &&
                        !HasOtherPlayerWithin(c, radius))
                    {
                        HostApi.BoostExtraStamina(c, extra);
                        Plugin.Log.LogInfo($"[RollOfTheScout] 独行长路：{Nick(c)} 半径 {radius:0.#} 米内无人，额外体力+{extra * 100f:0.#}");
                    }
        }

        // Drowsiness has its own timer and its own radius, separate from the solo bonus.
        float drowsyInterval = ModConfig.LoneWolf.NearbyDrowsyInterval.Value;
        _loneWolfDrowsyTimer += dt;
        if (drowsyInterval > 0f && _loneWolfDrowsyTimer >= drowsyInterval)
        {
            _loneWolfDrowsyTimer = 0f;
            float drowsy = ModConfig.LoneWolf.NearbyDrowsy.Value;
            float radius = ModConfig.LoneWolf.NearbyRadius.Value;
            // With drowsy set to 0 the pass is skipped after the timer resets.
            if (drowsy != 0f)
                foreach (Character c in characters)
                    if (_ledger.GetClass(c) == ClassType.LoneWolf && !IsDead(c) &&
                        HasOtherPlayerWithin(c, radius))
                    {
                        // Adds the configured amount to the Drowsy status of each Lone Wolf with a
                        // living player inside NearbyRadius.
                        HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Drowsy, drowsy);
                        Plugin.Log.LogInfo($"[RollOfTheScout] 独行长路：{Nick(c)} 半径 {radius:0.#} 米内有玩家，困倦+{drowsy * 100f:0.#}");
                    }
        }
    }

    /// <summary>判断 self 半径内是否有（至少一个）其他存活玩家。</summary>
    private static bool HasOtherPlayerWithin(Character self, float radius)
    {
        // A negative radius is clamped to 0 in the query below.
        if (self == null) return false;
        foreach (Character other in HostApi.GetCharactersInRadius(self.Center, Mathf.Max(0f, radius)))
        {
            // The caller is excluded by reference, so only other characters count; their class
            // does not matter.
            if (other == null || other == self) continue;
            if (IsDead(other)) continue;
            // Returns at the first living neighbour without scanning the rest.
            return true;
        }
        return false;
    }

    // --- 开炮 ---

    /// <summary>
    /// 开炮登场：保证按職业分配时每个炮手开局持有
    /// <c>开炮.LevelCannonCount</c>（默认 1）个童子军大炮（ScoutCannonItem），
    /// 仅发放一次。（背包已满时可能少发 / 发空。）
    /// </summary>
    private void GrantGunnerCannons(List<Character> characters)
    {
        // Same gating as the sunscreen grant, and it shares _levelGranted and _levelGrantAttempts
        // with it.
        if (!_ledger.HasClassInRoom(ClassType.Gunner)) return;
        int n = Mathf.Max(0, ModConfig.Gunner.LevelCannonCount.Value);
        if (n == 0) return;
        foreach (Character c in characters)
        {
            if (_ledger.GetClass(c) != ClassType.Gunner) continue;
            string id = _ledger.IdOf(c);
            if (string.IsNullOrEmpty(id) || _levelGranted.Contains(id)) continue;
            if (IsDead(c)) continue;
            if (!HostApi.IsInventoryReady(c)) continue;   // 等 RemotePlayerData 指针补齐
            _levelGrantAttempts.TryGetValue(id, out int attempts);
            if (attempts >= MaxGrantAttempts) continue;
            // _gunnerCannonsGiven keeps partial progress across retries. Example: n = 3, the first
            // call gives 2 and then fails, so 2 is stored. The next call starts the loop at i = 2
            // and needs only one more give to seal.
            _gunnerCannonsGiven.TryGetValue(id, out int granted);
            for (int i = granted; i < n; i++)
            {
                // Stops at the first failed give. Items already given stay counted, and a retry
                // gives only the cannons still missing.
                if (!HostApi.GiveItemToInventorySlots(c, "ScoutCannonItem", out _)) break;
                granted++;
            }
            // 只在确实全部发到位时才封存；否则重试以补足剩余份数
            if (granted >= n)
            {
                // After sealing, this player is skipped on every later call through the
                // _levelGranted check above.
                _levelGranted.Add(id);
                _levelGrantAttempts.Remove(id);
                Plugin.Log.LogInfo($"[RollOfTheScout] 开炮：{Nick(c)} 本层获得 {n} 个童子军大炮 ScoutCannonItem。");
            }
            else
            {
                // Both the attempt count and the partial cannon count are saved so that a retry
                // resumes instead of starting over.
                _levelGrantAttempts[id] = attempts + 1;
                _gunnerCannonsGiven[id] = granted;
                if (attempts == 0)
                    Plugin.Log.LogWarning($"[RollOfTheScout] 开炮：{Nick(c)} 童子军大炮发放失败（物品栏无空位？），将在后续帧重试。");
            }
        }
    }

    /// <summary>
    /// 开炮定时补给：每 <c>开炮.CannonIntervalSeconds</c> 秒
    /// 给炮手发放童子军大炮（<c>开炮.CannonCount</c> 个）。
    /// 发放时无空位则跳过，下次再试。
    /// </summary>
    private void TickGunnerCannon(List<Character> characters)
    {
        // Both settings are read on every call, so changes take effect immediately.
        float interval = ModConfig.Gunner.CannonIntervalSeconds.Value;
        int n = Mathf.Max(0, ModConfig.Gunner.CannonCount.Value);
        // While disabled, the timer does not advance at all, unlike the Lone Wolf timers.
        if (interval <= 0f || n == 0) return;
        _gunnerCannonTimer += Time.deltaTime;
        if (_gunnerCannonTimer < interval) return;
        // One reset covers all Gunners, so they all receive cannons on the same frame.
        _gunnerCannonTimer = 0f;
        foreach (Character c in characters)
        {
            if (_ledger.GetClass(c) != ClassType.Gunner) continue;
            if (IsDead(c)) continue;
            // Each give in this loop is independent: a failure neither stops the loop nor carries
            // over to a later tick. granted only feeds the log.
            int granted = 0;
            for (int i = 0; i < n; i++)
            {
                if (HostApi.GiveItemToInventorySlots(c, "ScoutCannonItem", out _)) granted++;
            }
            if (granted > 0)
                Plugin.Log.LogInfo($"[RollOfTheScout] 开炮：{Nick(c)} 定时获得 {granted} 个童子军大炮 ScoutCannonItem。");
        }
    }

    // --- 刺激（炸膛） ---

    /// <summary>
    /// 炸膛：每 mod 循环检测一次炮手的伤害（Injury）状态快照。
    /// 当伤害值较上一次快照 <b>上升</b>（表明采样窗口内受到了伤）时，
    /// 额外发放 <c>ExplosiveCount</c> 个「炸药」（<c>Dynamite</c>）。
    /// </summary>
    private void PollGunnerInjury(List<Character> characters)
    {
        // Read once per call; with n = 0 snapshots are still refreshed, but no dynamite is given.
        int n = Mathf.Max(0, ModConfig.Gunner.ExplosiveCount.Value);
        foreach (Character c in characters)
        {
            // Snapshots are kept for every identified character, not just Gunners. A player who
            // becomes a Gunner therefore starts from a recent baseline, and earlier injury is not
            // rewarded.
            string id = _ledger.IdOf(c);
            if (string.IsNullOrEmpty(id)) continue;
            bool isGunner = _ledger.GetClass(c) == ClassType.Gunner;
            float now = HostApi.GetStatus(c, CharacterAfflictions.STATUSTYPE.Injury);
            bool hasPrev = _gunnerInjurySnapshot.TryGetValue(id, out float before);

            // A first sighting, a non-Gunner or a dead Gunner only records the current value as
            // the baseline.
            if (!isGunner || !hasPrev || IsDead(c))
            {
                _gunnerInjurySnapshot[id] = now;
                continue;
            }

            // 伤害值上升 → 视为炮手在采样窗口内受损
            if (now - before > StatusPresenceEpsilon && n > 0)
            {
                int given = 0;
                for (int i = 0; i < n; i++)
                {
                    // Dynamite goes to an empty inventory slot first; only with all slots full is
                    // it forced into the hand through GiveItemForceHold.
                    if (HostApi.GiveItemToInventorySlots(c, "Dynamite", out _) || HostApi.GiveItemForceHold(c, "Dynamite", out _)) given++;
                }
                // given can be below n when both give paths fail for some items; nothing is logged
                // when none arrived.
                if (given > 0)
                    Plugin.Log.LogInfo($"[RollOfTheScout] 炸膛：{Nick(c)} 受到损伤（{before * 100f:0.#} → {now * 100f:0.#}），获得炸药 {given} 个 Dynamite。");
            }
            // Updating the snapshot after the reward means each rise is rewarded only once.
            _gunnerInjurySnapshot[id] = now;
        }
    }

    // --- 乐队 ---

    /// <summary>
    /// 乐器加成：检查乐队成员身背的小号 / 号角 / 友谊喇叭。
    /// 这三件道具携带即自带额外体力加成；三种齐全再额外获得一次「加速」。
    /// </summary>
    private void DoBandInstrumentBonus(List<Character> characters)
    {
        // One stamina value per instrument type, multiplied below by how many slots hold it.
        float bugleStamina = ModConfig.Band.BugleExtraStamina.Value;
        float hornStamina = ModConfig.Band.ScoutmasterExtraStamina.Value;
        float magicStamina = ModConfig.Band.MagicExtraStamina.Value;

        foreach (Character c in characters)
        {
            if (_ledger.GetClass(c) != ClassType.Band) continue;
            if (IsDead(c)) continue;
            // Counts are per slot, not per stack, as done in CountItemInInventory.
            int bugle = CountItemInInventory(c, "Bugle");
            int horn = CountItemInInventory(c, "Bugle_Scoutmaster Variant");
            int magic = CountItemInInventory(c, "Bugle_Magic");
            // Example: 2 Bugles at 0.05, 1 horn at 0.1 and no magic bugle gives 2 × 0.05 + 1 × 0.1
            // = 0.2 extra stamina.
            float extra = bugle * bugleStamina + horn * hornStamina + magic * magicStamina;
            if (extra != 0f) HostApi.BoostExtraStamina(c, extra);
            // The sprint needs at least one of each of the three instruments; more copies do not
            // give more sprints.
            bool trio = bugle > 0 && horn > 0 && magic > 0;
            if (trio) GrantSprint(c, "乐器", true, -1f);
            // Members carrying no instruments are not logged.
            if (bugle + horn + magic > 0)
                Plugin.Log.LogInfo($"[RollOfTheScout] 乐器：{Nick(c)} 身背 小号×{bugle} 号角×{horn} 友谊喇叭×{magic}，" +
                                   $"额外体力+{extra * 100f:0.#}" + (trio ? "，三种齐全获得一次加速。" : "。"));
        }
    }

    /// <summary>
    /// 组队共鸣（被动）：每 GroupIntervalSeconds 秒检测，乐队成员半径内若有其他乐队成员，
    /// 获得额外体力与困倦清除，并记录「演奏半径加成」（叠加到下次演奏的半径）。
    /// 注意：困倦的「清除」是通过负数 <c>ApplyStatus(Drowsy, -x)</c> 实现。
    /// </summary>
    private void DoBandResonance(List<Character> characters)
    {
        float radius = ModConfig.Band.GroupRadius.Value;
        float stamina = ModConfig.Band.GroupExtraStamina.Value;
        float clearDrowsy = ModConfig.Band.GroupClearDrowsy.Value;
        float bonusPerPartner = ModConfig.Band.GroupRadiusBonus.Value;
        float bonusCap = ModConfig.Band.GroupRadiusBonusCap.Value;

        foreach (Character c in characters)
        {
            if (_ledger.GetClass(c) != ClassType.Band) continue;
            string id = _ledger.IdOf(c);
            if (string.IsNullOrEmpty(id)) continue;
            // A dead member keeps 0 partners, so its stored bonus below drops to 0.
            int partners = 0;
            if (!IsDead(c))
            {
                foreach (Character other in HostApi.GetCharactersInRadius(c.Center, Mathf.Max(0f, radius)))
                {
                    if (other == null || other == c) continue;
                    if (IsDead(other)) continue;
                    if (_ledger.GetClass(other) != ClassType.Band) continue;
                    // Only living Band members other than this one count as partners.
                    partners++;
                }
            }
            // The bonus grows per partner up to the cap. Example: 1.5 per partner with 3 partners
            // and a cap of 4 gives min(4.5, 4) = 4 metres.
            float bonus = partners > 0 ? Mathf.Min(bonusPerPartner * partners, bonusCap) : 0f;
            // The bonus is written even when it is 0, so losing partners removes it at the next
            // check. BandRadiusBonusOf reads this value when a bugle is blown.
            _bandRadiusBonus[id] = bonus;
            if (partners <= 0) continue;
            // Stamina scales with the partner count: 0.05 with 2 partners gives 0.1.
            if (stamina != 0f) HostApi.BoostExtraStamina(c, stamina * partners);
            // The negative amount reduces Drowsy; clearDrowsy 0.1 with 2 partners applies −0.2.
            if (clearDrowsy != 0f) HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Drowsy, -clearDrowsy * partners);
            Plugin.Log.LogInfo($"[RollOfTheScout] 乐队：{Nick(c)} 附近有 {partners} 名乐队成员，额外体力+{stamina * partners * 100f:0.#}、" +
                               $"清除困倦{clearDrowsy * partners * 100f:0.#}、演奏半径+{bonus:0.#} 米。");
        }
    }

    /// <summary>
    /// 乐队·转职（被动判定）：每 TransferIntervalSeconds 秒检测，
    /// 只要他（1）身背该列表中任一道具，且（2）半径 TransferRadius 米内有至少一名乐队成员，
    /// 即按 TransferChance 的概率转职为「乐队」。连续命中 TransferStreakRequired 次后才转职，
    /// 只要有一次判定不满足立即清零重数。
    /// TransferItems 是「预制体名|权重,预制体名|权重」权重列表，背包里任一匹配即满足条件。
    /// 复用已有的 ForceAssign 角色变更，转职时弹提示。
    /// </summary>
    private void DoBandTransferChance(List<Character> characters)
    {
        if (!ModConfig.Band.TransferEnabled.Value) return;
        HashSet<string> items = BandTransferItems();
        if (items.Count == 0) return;
        float chance = Mathf.Clamp01(ModConfig.Band.TransferChance.Value);
        float radius = Mathf.Max(0f, ModConfig.Band.TransferRadius.Value);
        // At least one qualifying check is always required.
        int required = Mathf.Max(1, ModConfig.Band.TransferStreakRequired.Value);

        foreach (Character c in characters)
        {
            if (c == null) continue;
            if (c.photonView == null) continue;            // 已离席
            if (IsDead(c)) continue;
            if (_ledger.GetClass(c) == ClassType.Band) continue;   // 已经是乐队，跳过
            string id = _ledger.IdOf(c);
            if (string.IsNullOrEmpty(id)) continue;

            // Both conditions must hold: a listed item in any slot, and a living Band member
            // within TransferRadius.
            bool qualifies = PlayerHasAnyInventoryItem(c, items) && HasOtherBandMemberNearby(c, radius);
            if (!qualifies)
            {
                // Any check that fails resets the streak, so the qualifying checks must be
                // consecutive.
                _bandTransferStreak[id] = 0;
                continue;
            }
            _bandTransferStreak.TryGetValue(id, out int streak);
            // Example with required = 3: checks 1 and 2 only count. From check 3 on, a roll is
            // made on every qualifying check, because a failed roll leaves the streak at or above
            // required.
            streak++;
            _bandTransferStreak[id] = streak;
            if (streak < required) continue;
            // With chance 0 the streak still builds, but nobody is ever converted.
            if (chance <= 0f) continue;
            if (UnityEngine.Random.value >= chance) continue;

            // The old class is read before ForceAssign so ApplyClassChange, the log and the toast
            // all receive the previous class.
            ClassType oldCt = _ledger.GetClass(c);
            // If ForceAssign returns false nothing changes, and the streak stays high, so the next
            // qualifying check rolls again.
            if (_ledger.ForceAssign(c, ClassType.Band))
            {
                ApplyClassChange(c, id, oldCt, ClassType.Band);
                _bandTransferStreak[id] = 0;   // 转职成功后清零，避免连续触发
                Plugin.Log.LogInfo($"[RollOfTheScout] 乐队·转职：{Nick(c)} 身背乐器且附近有乐队成员（已连续 {streak} 次检测），" +
                                   $"职业 {ClassLedger.Describe(oldCt)} → 乐队成员（{chance * 100f:0.#}% 判定命中）。");
                ShowToast($"{Nick(c)} 乐队·转职：{ClassLedger.Describe(oldCt)} → 乐队成员");
            }
        }
    }

    /// <summary>解析乐队转职道具列表；列表变化时重建缓存集合。</summary>
    private HashSet<string> BandTransferItems()
    {
        // The cache is keyed on the raw config string and is re-parsed only when that string
        // changes.
        string raw = ModConfig.Band.TransferItems.Value;
        if (raw != _bandTransferItemsRaw)
        {
            _bandTransferItemsRaw = raw;
            _bandTransferItems.Clear();
            // Only the names returned by ParseList are kept, and duplicates collapse into one
            // entry of the set.
            foreach (string s in WeightedPicker.ParseList(raw))
                _bandTransferItems.Add(s);
        }
        // Returns the same cached instance on every call, which the parse above clears and
        // refills.
        return _bandTransferItems;
    }

    /// <summary>判断玩家背包是否存在 prefabNames 中任一预制体所对应的物品。</summary>
    private static bool PlayerHasAnyInventoryItem(Character character, HashSet<string> prefabNames)
    {
        if (character == null || character.player == null) return false;
        if (prefabNames == null || prefabNames.Count == 0) return false;
        ItemSlot[] slots = character.player.itemSlots;
        if (slots == null) return false;
        for (int i = 0; i < slots.Length; i++)
        {
            var s = slots[i];
            if (s == null || s.IsEmpty()) continue;
            Item item = s.prefab;
            if (item == null) continue;
            // 用 ItemDatabase 反查 itemID 对应的预制体名
            if (!ItemDatabase.TryGetItem(item.itemID, out Item inst) || inst == null) continue;
            // Returns at the first matching slot.
            if (prefabNames.Contains(inst.gameObject.name)) return true;
        }
        return false;
    }

    /// <summary>主机本地判定：target 半径内是否存在另一名乐队成员。</summary>
    private bool HasOtherBandMemberNearby(Character character, float radius)
    {
        // The radius is used as given; DoBandTransferChance clamps it before calling.
        foreach (Character other in HostApi.GetCharactersInRadius(character.Center, radius))
        {
            if (other == null || other == character) continue;
            if (IsDead(other)) continue;
            if (_ledger.GetClass(other) != ClassType.Band) continue;
            // Stops at the first living Band member found other than this character.
            return true;
        }
        return false;
    }

    /// <summary>
    /// 吹响乐器时的回调（由 Patch 调用）。
    /// 吹响时：自身困倦（每 N 次累计）、号角自身的额外体力、
    /// 小号范围额外体力与小号冷却。
    /// </summary>
    public void OnBandBlowStarted(Character character, string itemName)
    {
        if (!_inRun) return;
        if (character == null) return;
        if (!ModConfig.Band.Enabled.Value) return;
        if (_ledger.GetClass(character) != ClassType.Band) return;
        if (string.IsNullOrEmpty(itemName)) return;
        // Any item other than the three bugle variants is ignored.
        if (itemName != "Bugle" && itemName != "Bugle_Scoutmaster Variant" &&
            itemName != "Bugle_Magic") return;
        string id = _ledger.IdOf(character);
        if (string.IsNullOrEmpty(id)) return;

        // 累计吹响计数 + 每 N 次 +困倦
        _bandBlowCount.TryGetValue(id, out int cnt);
        cnt += 1;
        _bandBlowCount[id] = cnt;
        int everyN = ModConfig.Band.DrowsyEveryBlows.Value;
        float drowsyAmt = ModConfig.Band.DrowsyPerBlows.Value;
        // Example with everyN = 4: blows 4, 8 and 12 each add drowsyAmt, since cnt % 4 == 0 on
        // those counts.
        if (everyN > 0 && drowsyAmt != 0f && cnt % everyN == 0)
        {
            HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, drowsyAmt);
            Plugin.Log.LogInfo($"[RollOfTheScout] 演奏：{Nick(character)} 累计吹响 {cnt} 次，自身困倦+{drowsyAmt * 100f:0.#}");
        }

        // 号角：吹响额外体力（自身）
        if (itemName == "Bugle_Scoutmaster Variant")
        {
            float se = ModConfig.Band.HornSelfExtraStamina.Value;
            if (se != 0f)
            {
                HostApi.BoostExtraStamina(character, se);
                Plugin.Log.LogInfo($"[RollOfTheScout] 演奏：{Nick(character)} 吹响号角，自身额外体力+{se * 100f:0.#}");
            }
        }

        // 小号：半径内其他玩家额外体力 + 冷却
        if (itemName != "Bugle") return;

        float cd = ModConfig.Band.BlowCooldown.Value;
        // Example with cd = 5: a blow at t = 10 sets the end to 15, a blow at 12 returns here, and
        // a blow at 15 passes. The drowsy count and the horn bonus above have already been
        // applied.
        if (cd > 0f && _bandBlowCooldownUntil.TryGetValue(id, out float until) && Time.time < until)
            return;   // 冷却中，不重复光环，防止刷
        // The cooldown is set even when blowStamina turns out to be 0 below.
        if (cd > 0f) _bandBlowCooldownUntil[id] = Time.time + cd;

        float blowStamina = ModConfig.Band.BlowExtraStamina.Value;
        if (blowStamina == 0f) return;

        // The resonance bonus from DoBandResonance is added to the configured radius, e.g. 10 + 4
        // = 14 metres.
        float baseRadius = ModConfig.Band.BlowRadius.Value + BandRadiusBonusOf(id);
        // Drowsy is passed as 0, so the aura gives only stamina to every living character in range
        // except the blower.
        int heardBlow = ApplyBandAura(character, baseRadius, blowStamina, 0f);
        if (heardBlow > 0)
            Plugin.Log.LogInfo($"[RollOfTheScout] 演奏：{Nick(character)} 吹响小号，半径 {baseRadius:0.#} 米内 {heardBlow} 名玩家 " +
                               $"额外体力+{blowStamina * 100f:0.#}");
    }

    // --- 周期更新：乐器 / 组队共鸣 / 转职 ---

    private void TickBand(List<Character> characters)
    {
        // Three independent timers share the same frame delta; each resets only when its own
        // interval is reached.
        float dt = Time.deltaTime;

        float instrumentInterval = ModConfig.Band.InstrumentIntervalSeconds.Value;
        _bandInstrumentTimer += dt;
        // An interval of 0 or below disables the step, but its timer keeps accumulating.
        if (instrumentInterval > 0f && _bandInstrumentTimer >= instrumentInterval)
        {
            _bandInstrumentTimer = 0f;
            DoBandInstrumentBonus(characters);
        }

        float groupInterval = ModConfig.Band.GroupIntervalSeconds.Value;
        _bandGroupTimer += dt;
        if (groupInterval > 0f && _bandGroupTimer >= groupInterval)
        {
            _bandGroupTimer = 0f;
            DoBandResonance(characters);
        }

        float transferInterval = ModConfig.Band.TransferIntervalSeconds.Value;
        _bandTransferTimer += dt;
        if (transferInterval > 0f && _bandTransferTimer >= transferInterval)
        {
            _bandTransferTimer = 0f;
            DoBandTransferChance(characters);
        }
    }

    /// <summary>演奏半径加成（组队共鸣积累的额外米数）。</summary>
    private float BandRadiusBonusOf(string id)
    {
        // Returns 0 for a member whose resonance has not been computed yet.
        return _bandRadiusBonus.TryGetValue(id, out float b) ? b : 0f;
    }

    /// <summary>给「source 半径内」的所有人加额外体力 / 困倦（不含 source 自己）。</summary>
    private static int ApplyBandAura(Character source, float radius, float stamina, float drowsy)
    {
        if (source == null) return 0;
        // A negative radius is clamped to 0.
        List<Character> inRange = HostApi.GetCharactersInRadius(source.Center, Mathf.Max(0f, radius));
        int applied = 0;
        foreach (Character c in inRange)
        {
            if (c == null || c == source) continue;
            if (IsDead(c)) continue;
            if (stamina != 0f) HostApi.BoostExtraStamina(c, stamina);
            if (drowsy != 0f) HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Drowsy, drowsy);
            // A character is counted even when both stamina and drowsy are 0.
            applied++;
        }
        return applied;
    }

    /// <summary>统计 character 物品栏中 prefabName（prefab 名）对应物品的数量。</summary>
    private static int CountItemInInventory(Character character, string prefabName)
    {
        if (character == null || character.player == null) return 0;
        if (string.IsNullOrEmpty(prefabName)) return 0;
        // 先用数据库查出 prefab 对应的 itemID 作为匹配
        if (!ItemDatabase.TryGetItem(prefabName, out Item refItem) || refItem == null) return 0;
        ItemSlot[] slots = character.player.itemSlots;
        if (slots == null) return 0;
        int cnt = 0;
        for (int i = 0; i < slots.Length; i++)
        {
            var s = slots[i];
            if (s == null || s.IsEmpty()) continue;
            Item item = s.prefab;
            if (item == null) continue;
            // Slots are matched by itemID, and each matching slot adds 1 whatever its contents.
            if (item.itemID != refItem.itemID) continue;
            cnt += 1;
        }
        return cnt;
    }

    // --- 完美地化（Narcissist）：用完防晒喷雾 ---

    /// <summary>
    /// 精致职业用完一瓶防晒喷雾：额外体力 + 自身石化。
    /// 1.5 秒内对同一玩家只触发一次。
    /// </summary>
    public void OnNarcissistSunscreenUsedUp(Character character)
    {
        if (!_inRun) return;   // 仅在局内生效
        if (character == null) return;
        if (_ledger.GetClass(character) != ClassType.Narcissist) return;

        string id = _ledger.IdOf(character);
        // With an empty id the dedup step is skipped, so every call applies the effects.
        if (!string.IsNullOrEmpty(id))
        {
            // 去重：同一次用完可能被多条路径触发
            if (_narcissistSunscreenGuardUntil.TryGetValue(id, out float until) && Time.time < until)
                return;    // 已在 1.5 秒内触发过，避免重复
            // The window starts from the first accepted call; calls within it return without
            // effects.
            _narcissistSunscreenGuardUntil[id] = Time.time + NarcissistSunscreenDedupWindow;
        }

        float stamina = ModConfig.Narcissist.RefinedStamina.Value;
        // Any nonzero value, negative included, is applied to extra stamina.
        if (stamina != 0f) HostApi.BoostExtraStamina(character, stamina);

        float petrify = ModConfig.Narcissist.ChemicalPetrify.Value;
        // Petrify is applied only when the configured amount is positive.
        if (petrify > 0f) HostApi.ApplyStatus(character, PetrifyStatus, petrify);

        Plugin.Log.LogInfo($"[RollOfTheScout] 精致/化学中毒：{Nick(character)} 用完 1 瓶防晒喷雾，额外体力+{stamina * 100f:0.#}、石化+{petrify * 100f:0.#}");
    }

    /// <summary>
    /// 玩家消耗道具时调用：若该道具是配置中的防晒喷雾，则按「用完防晒喷雾」处理。
    /// </summary>
    public void OnNarcissistSunscreenConsumed(Item item, Character character)
    {
        if (item == null || character == null) return;
        // Enabled is checked here, while the _inRun check happens in OnNarcissistSunscreenUsedUp.
        if (!ModConfig.Narcissist.Enabled.Value) return;
        string required = ModConfig.Narcissist.SunscreenItem.Value;
        if (string.IsNullOrEmpty(required)) return;
        // Matches by the database prefab's GameObject name, the same way PlayerHasAnyInventoryItem
        // does.
        if (!ItemDatabase.TryGetItem(item.itemID, out Item prefab) || prefab == null) return;
        if (prefab.gameObject.name != required) return;
        OnNarcissistSunscreenUsedUp(character);
    }

    /// <summary>
    /// 精致：精致职业获得防晒状态时获得额外体力。
    /// 冷却期内的重复获得（状态抖动）不重复加成。
    /// </summary>
    public void OnNarcissistSunscreenStatusGained(Character character)
    {
        if (!_inRun) return;   // 仅在局内生效
        if (character == null) return;
        if (_ledger.GetClass(character) != ClassType.Narcissist) return;

        float stamina = ModConfig.Narcissist.SunscreenStatusStamina.Value;
        // Returns before touching the cooldown, so a 0 amount never starts one.
        if (stamina == 0f) return;

        string id = _ledger.IdOf(character);
        float cooldown = ModConfig.Narcissist.SunscreenStatusCooldown.Value;
        // The cooldown starts only when a bonus is actually granted; with a cooldown of 0 or an
        // empty id, every gain grants.
        if (cooldown > 0f && !string.IsNullOrEmpty(id))
        {
            if (_narcissistStatusCooldownUntil.TryGetValue(id, out float until) && Time.time < until)
            {
                return;   // 冷却中，不重复加成
            }
            _narcissistStatusCooldownUntil[id] = Time.time + cooldown;
        }

        HostApi.BoostExtraStamina(character, stamina);
        Plugin.Log.LogInfo($"[RollOfTheScout] 精致：{Nick(character)} 获得防晒状态，额外体力+{stamina * 100f:0.#}");
    }

    // --- 火线救援（消防员） ---

    /// <summary>
    /// 任一玩家昏迷时调用：为每个活着且未背人的消防员登记延迟救援。
    /// </summary>
    private void OnPlayerDowned(List<Character> characters, Character downedTarget)
    {
        if (downedTarget == null) return;
        string targetId = _ledger.IdOf(downedTarget);
        if (string.IsNullOrEmpty(targetId)) return;
        // Both delay and cooldown are clamped to at least 0.
        float delay = Mathf.Max(0f, ModConfig.Firefighter.RescueDelaySeconds.Value);
        float cooldown = Mathf.Max(0f, ModConfig.Firefighter.RescueCooldownSeconds.Value);
        foreach (Character c in characters)
        {
            if (_ledger.GetClass(c) != ClassType.Firefighter) continue;
            if (IsDead(c)) continue;
            // A Firefighter already carrying someone gets no task for this downing.
            if (c.data != null && c.data.carriedPlayer != null) continue;   // 已在背人，不再登记新目标
            string id = _ledger.IdOf(c);
            if (string.IsNullOrEmpty(id)) continue;
            // 火线救援冷却：冷却内不登记新救援（防救援滥用）
            if (cooldown > 0f && _rescueCooldownUntil.TryGetValue(id, out float until) && Time.time < until)
            {
                Plugin.Log.LogInfo($"[RollOfTheScout] 火线救援：{Nick(c)} 冷却未结束，跳过对 {Nick(downedTarget)} 的救援。");
                continue;
            }
            // Dictionary assignment replaces any earlier pending task, so each Firefighter holds
            // at most one.
            _rescuePending[id] = new RescueTask { TargetId = targetId, FireAt = Time.time + delay };
            if (cooldown > 0f) _rescueCooldownUntil[id] = Time.time + cooldown;
            Plugin.Log.LogInfo($"[RollOfTheScout] 火线救援：{Nick(c)} 将在 {delay:0.#} 秒后前往救援昏迷的 {Nick(downedTarget)}。");
        }
    }

    /// <summary>
    /// 每个 mod 循环检查火线救援：到期且目标仍昏迷时传送到目标附近 → 等待其背起昏迷队友
    /// → 获得加速与额外体力。
    /// </summary>
    private void TickRescue(List<Character> characters)
    {
        // ---- 阶段 1：为到期的救援者传送到目标附近，并存入"等待背起"名单 ----
        if (_rescuePending.Count > 0)
        {
            // Finished ids are collected in a list created only on demand and removed after the
            // loop.
            List<string> rescueDone = null;
            foreach (Character c in characters)
            {
                // A pending entry for a player who is no longer a Firefighter is skipped and stays
                // in the dictionary.
                if (_ledger.GetClass(c) != ClassType.Firefighter) continue;
                string id = _ledger.IdOf(c);
                if (string.IsNullOrEmpty(id)) continue;
                if (!_rescuePending.TryGetValue(id, out RescueTask task)) continue;
                if (IsDead(c)) { (rescueDone ??= new List<string>()).Add(id); continue; }
                // A task that is not yet due stays pending for a later call.
                if (Time.time < task.FireAt) continue;
                Character downed = FindCharacterById(characters, task.TargetId);
                // The task is dropped when the target is missing from the list or no longer
                // downed.
                if (downed == null || !IsDowned(downed)) { (rescueDone ??= new List<string>()).Add(id); continue; }

                if (c.data != null && c.data.carriedPlayer != null)
                {
                    (rescueDone ??= new List<string>()).Add(id);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 火线救援：{Nick(c)} 正背着玩家，放弃对 {Nick(downed)} 的延迟救援（不再传送）。");
                    continue;
                }

                // 开始救援前发放临时无敌道具
                string invincibleItem = ModConfig.Firefighter.RescueInvincibleItem.Value;
                // The item is given before the warp, so it arrives before the Firefighter reaches
                // the target.
                if (!string.IsNullOrEmpty(invincibleItem)) FeedTransientItem(c, invincibleItem, "火线救援");

                // 传送到昏迷队友附近
                c.photonView.RPC("WarpPlayerRPC", RpcTarget.All, downed.Center, false);
                // The task moves from pending to awaiting a carry; it is removed from pending
                // through rescueDone.
                _rescueAwaitCarry[id] = task.TargetId;
                (rescueDone ??= new List<string>()).Add(id);
                Plugin.Log.LogInfo($"[RollOfTheScout] 火线救援：{Nick(c)} 传送到昏迷的 {Nick(downed)} 处，等待背起。");
            }
            // Removal happens after enumeration, so the loop never changes the dictionary it
            // reads.
            if (rescueDone != null) foreach (string oid in rescueDone) _rescuePending.Remove(oid);
        }

        // ---- 阶段 2：背起确认 → 已背起昏迷队友时获得加速 + 额外体力 ----
        if (_rescueAwaitCarry.Count > 0)
        {
            List<string> carryDone = null;
            foreach (Character c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.Firefighter) continue;
                string id = _ledger.IdOf(c);
                if (string.IsNullOrEmpty(id)) continue;
                if (!_rescueAwaitCarry.TryGetValue(id, out string targetId)) continue;
                if (IsDead(c)) { (carryDone ??= new List<string>()).Add(id); continue; }
                // 仅检查背起状态：若已背起昏迷队友则给奖励
                Character carried = c.data != null ? c.data.carriedPlayer : null;
                // Rewards only when the carried player's id matches the rescue target; carrying
                // anyone else keeps the task waiting.
                if (carried != null && _ledger.IdOf(carried) == targetId)
                {
                    // The sprint receives the configured drowsy-clear amount for this rescue.
                    GrantSprint(c, "火线救援", true, ModConfig.Firefighter.RescueSprintDrowsyClearAmount.Value);
                    float carryExtra = ModConfig.Firefighter.RescueExtraStamina.Value;
                    if (carryExtra != 0f) HostApi.BoostExtraStamina(c, carryExtra);
                    (carryDone ??= new List<string>()).Add(id);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 火线救援：{Nick(c)} 背起昏迷的 {Nick(carried)}，获得一次加速与额外体力+{carryExtra * 100f:0.#}。");
                    continue;
                }
                Character downed = FindCharacterById(characters, targetId);
                // Without a carry, the task is dropped only when the target is gone or no longer
                // downed; otherwise it keeps waiting with no time limit.
                if (downed == null || !IsDowned(downed)) { (carryDone ??= new List<string>()).Add(id); continue; }
            }
            // Finished tasks are removed after the loop, as in phase 1.
            if (carryDone != null) foreach (string oid in carryDone) _rescueAwaitCarry.Remove(oid);
        }
    }

    /// <summary>按角色 id 在已采集的角色列表中查找角色（id 匹配则返回，找不到返回 null）。</summary>
    private Character FindCharacterById(List<Character> characters, string id)
    {
        if (string.IsNullOrEmpty(id) || characters == null) return null;
        foreach (Character c in characters)
        {
            if (c == null) continue;
            // A linear scan that returns the first character whose ledger id matches.
            if (_ledger.IdOf(c) == id) return c;
        }
        return null;
    }
}
