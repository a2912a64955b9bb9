/*
 * Implements the MilesSoul class effects on the host: a curse lock that undoes outside curse
 * reductions, curse added each level, gem pickup and gem use effects, spawning Scoutmasters after
 * enough gem uses, delayed petrify relief and nearby-player stamina. Gem events come in through
 * the pickup, consume, notify, feed-start and snapshot entry points. Each gem use passes through
 * OnMilesGemUsed, which de-duplicates, works out how the gem was used, applies effects and counts
 * the use. TickMilesSoul runs the polling steps each frame. Those steps share per-character
 * dictionaries keyed by the ledger id, so entries written by one path are read or cleared by
 * another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace RollOfTheScout;


public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
{
    // ----- 众魂阻挠：诅咒保护基准锁 -----

    private void RecordMilesCurse(Character character)
    {
        if (character == null)
        {
            return;
        }

        // Re-records the lock at the curse value seen right now, through the two-argument
        // overload.
        RecordMilesCurse(character, HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Curse));
    }

    // 自身效果降低诅咒：降低诅咒的同时下调保护基准，并开放 3s 放行窗口，
    // 否则保护会把这次降低当作外部降低弹回。
    private void ReduceMilesCurse(Character character, float amount, string reason)
    {
        // A zero or negative amount would raise the curse or do nothing, so it is rejected before
        // any state changes.
        if (character == null || amount <= 0f)
        {
            return;
        }

        HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Curse, -amount);

        string id = _ledger.IdOf(character);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // Lowers the recorded baseline by the same amount, floored at 0. For example, a baseline
        // of 0.3 reduced by 0.1 becomes 0.2. With no record yet the baseline starts at 0.
        if (_milesCurseRecord.TryGetValue(id, out float record))
        {
            _milesCurseRecord[id] = Mathf.Max(0f, record - amount);
        }
        else
        {
            _milesCurseRecord[id] = 0f;
        }

        // Only extends the allow window and never shortens it. If a window already runs past now +
        // 3s, its later end is kept.
        float allowUntil = _milesCurseAllowUntil.TryGetValue(id, out float alreadyAllowedUntil)
            ? alreadyAllowedUntil : 0f;
        _milesCurseAllowUntil[id] = Mathf.Max(allowUntil, Time.time + 3f);
        ResetMilesCurseFixState(id);
        Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(character)} 诅咒-{amount * 100f:0.#}（自身职业效果，保护基准同步下调）。");
    }

    // 进入新关卡：诅咒增加 CursePerLevel，并把基准锁抬到“基准 + 叠加值”。
    // 已计入本层加成的角色跳过；顶峰 / 天底只重锁基准不加诅咒。
    private void OnMilesSoulNewLevel(List<Character> characters)
    {
        if (characters == null)
        {
            return;
        }

        float perLevel = ModConfig.MilesSoul.CursePerLevel.Value;
        bool noCurse = MilesNoCurseLevel();
        for (int i = 0; i < characters.Count; i++)
        {
            Character character = characters[i];
            // Only MilesSoul characters are affected. Others in the list are skipped and keep no
            // level state.
            if (_ledger.GetClass(character) != ClassType.MilesSoul)
            {
                continue;
            }

            string id = _ledger.IdOf(character);
            // Remove both tests and consumes the flag. A character already credited for this level
            // is skipped once, and the Clear at the end drops any flags left unused.
            if (!string.IsNullOrEmpty(id) && _milesLevelBonusIncluded.Remove(id))
            {
                continue;
            }

            if (noCurse)
            {
                // 不加诅咒的关卡：只重锁基准。
                RecordMilesCurse(character);
                Plugin.Log.LogInfo($"[RollOfTheScout] 众魂阻挠：{Nick(character)} 已进入顶峰 / 天底，本层不再增加诅咒。");
                continue;
            }

            if (perLevel <= 0f)
            {
                RecordMilesCurse(character);
                continue;
            }

            // Picks the base for the new lock. If the observed curse is at most the recorded
            // baseline plus the 0.0125 tolerance, the baseline is used, so an outside drop is not
            // rewarded. Example: record 0.4, observed 0.3, perLevel 0.1 gives a lock of 0.5. If
            // observed is 0.45 it exceeds the tolerance, so the base is 0.45 and the lock is 0.55.
            float observedCurse = HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Curse);
            float baseCurse = _milesCurseRecord.TryGetValue(id, out float record)
                && observedCurse <= record + 0.0125f
                ? record
                : observedCurse;
            if (baseCurse < 0f)
            {
                baseCurse = 0f;
            }
            HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Curse, perLevel);
            // Clamp01 keeps the lock within 0..1 even when base plus perLevel goes past 1.
            RecordMilesCurse(character, Mathf.Clamp01(baseCurse + perLevel));
            Plugin.Log.LogInfo($"[RollOfTheScout] 众魂阻挠：{Nick(character)} 进入新关卡 诅咒+{perLevel * 100f:0.#}。");
        }

        _milesLevelBonusIncluded.Clear();
    }

    // 存活的童军领队数量，用于给生成封顶。
    private static int CountLivingScoutmasters()
    {
        // Scans every character in the scene, not only the run list. Entries with null data are
        // ignored, and dead Scoutmasters do not count.
        var characters = Character.AllCharacters;
        int count = 0;
        for (int i = 0; i < characters.Count; i++)
        {
            Character other = characters[i];
            if (other == null || other.data == null)
            {
                continue;
            }

            if (other.data.isScoutmaster && !other.data.dead)
            {
                count++;
            }
        }

        return count;
    }

    // 众魂阻挠：使用计数达阈值 → 在使用者附近生成童军领队，余数带入下次。
    private void CountMilesGemUse(Character character)
    {
        // A threshold of 0 or less turns spawning off completely, and the use count is not
        // updated.
        int threshold = ModConfig.MilesSoul.GemUsesPerScoutmaster.Value;
        if (threshold <= 0)
        {
            return;
        }

        string id = _ledger.IdOf(character);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // A missing entry leaves count at 0. Example with threshold 3: uses give 1, 2, then 3,
        // which spawns and leaves 0.
        _milesGemUseCount.TryGetValue(id, out int count);
        count++;
        if (count >= threshold)
        {
            // The threshold is subtracted even when the cap blocks the spawn, so a blocked use is
            // not carried over to the next one.
            count -= threshold;
            // 场上存活的童军领队达到 4 名则不再生成。
            if (CountLivingScoutmasters() < MilesScoutmasterMaxAlive)
            {
                SpawnMilesScoutmaster(character);
            }
            else
            {
                Plugin.Log.LogInfo($"[RollOfTheScout] 众魂阻挠：场上童军领队已达上限（4 名），本次不生成。");
            }
        }

        _milesGemUseCount[id] = count;
    }

    private void SpawnMilesScoutmaster(Character character)
    {
        if (character == null || character.photonView == null)
        {
            return;
        }

        // Both the spawn distance and the chase time are floored at 1.
        float spawnDistance = Mathf.Max(1f, ModConfig.MilesSoul.ScoutmasterSpawnDistance.Value);
        float chase = Mathf.Max(1f, ModConfig.MilesSoul.ScoutmasterChaseTime.Value);
        // Takes a random horizontal direction. A near-zero sample is replaced by Vector2.right
        // because normalizing it would give a zero offset. The result is scaled to exactly
        // spawnDistance on the XZ plane around the character's Center.
        Vector2 offset = UnityEngine.Random.insideUnitCircle;
        if (offset.sqrMagnitude < 0.0001f)
        {
            offset = Vector2.right;
        }

        offset = offset.normalized * spawnDistance;
        Vector3 position = character.Center + new Vector3(offset.x, 0f, offset.y);

        GameObject go;
        try
        {
            // Created as a Photon room object rather than one owned by a player. Any exception is
            // logged and the spawn is dropped.
            go = PhotonNetwork.InstantiateRoomObject("Character_Scoutmaster", position, Quaternion.identity);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning($"[RollOfTheScout] 众魂阻挠：童军领队生成失败：{ex.Message}");
            return;
        }

        if (go == null)
        {
            return;
        }

        // Setup runs as a coroutine because the spawned object's PhotonView may not be ready in
        // the same frame.
        StartCoroutine(InitMilesScoutmaster(go, character, position, chase));
        Plugin.Log.LogInfo($"[RollOfTheScout] 众魂阻挠：{Nick(character)} 使用童军宝石达阈值，在 {spawnDistance:0.#} 米外生成童军领队（追击 {chase:0.#}s）。");
    }

    private IEnumerator InitMilesScoutmaster(GameObject go, Character target, Vector3 pos, float chase)
    {
        PhotonView view = go.GetComponent<PhotonView>();
        // Waits up to 12 × 0.25s, about 3s, for the PhotonView. It stops early if Unity has
        // destroyed the object in the meantime.
        for (int i = 0; i < 12 && view == null; i++)
        {
            yield return new WaitForSeconds(0.25f);
            if (go == null)
            {
                yield break;
            }
            view = go.GetComponent<PhotonView>();
        }

        if (view == null || target == null || target.photonView == null)
        {
            yield break;
        }

        // Both RPCs go to all clients. The first places the Scoutmaster at the chosen position,
        // and the second sets the gem user as the chase target for the chase time.
        view.RPC("WarpPlayerRPC", RpcTarget.All, pos, false);
        // Only sends the target RPC when the target has a positive Photon view id.
        if (target.photonView.ViewID > 0)
        {
            view.RPC("RPCA_SetCurrentTarget", RpcTarget.All, target.photonView.ViewID, chase);
        }
    }

    // 封印之力：首次拾取四种童军宝石时扣对应首拾诅咒。
    // 按宝石记一次，同一种宝石重复拾取不再扣。
    public void OnMilesGemPicked(Character character, string gemName)
    {
        if (!_inRun)
        {
            return;
        }
        if (character == null || string.IsNullOrEmpty(gemName))
        {
            return;
        }

        // Only pickups by MilesSoul characters count, and only for names in MilesGemItems.
        if (_ledger.GetClass(character) != ClassType.MilesSoul)
        {
            return;
        }
        if (!MilesGemItems.Contains(gemName))
        {
            return;
        }

        // The picked set is keyed only by gem name, not by character. The first pickup of each gem
        // kind by any MilesSoul character is the only one that reduces curse.
        // MilesRuleZeroUnlocked reads the same set.
        if (!_milesGemPicked.Add(gemName))
        {
            return;
        }

        // Goes through ReduceMilesCurse, so the lock is lowered and an allow window opens. Without
        // that, PollMilesCurse would restore the curse straight away.
        float firstCurse = GemFirstPickCurse(gemName);
        if (firstCurse > 0f)
        {
            ReduceMilesCurse(character, firstCurse, $"封印之力·{gemName}首拾");
        }
        else
        {
            Plugin.Log.LogInfo($"[RollOfTheScout] 封印之力：{Nick(character)} 首次拾取 {gemName}（首拾诅咒为 0）。");
        }

        // 童军的力量：四种全拿到 → 减诅咒、清负面，并获得无敌 + 加速。
        if (_milesGemPicked.Contains("Amulet_Healing")
            && _milesGemPicked.Contains("Amulet_SuperJump")
            && _milesGemPicked.Contains("Amulet_Clone")
            && _milesGemPicked.Contains("Amulet_InfiniteStamina"))
        {
            float powerCurse = ModConfig.MilesSoul.PowerCurse.Value;
            if (powerCurse > 0f)
            {
                ReduceMilesCurse(character, powerCurse, "童军的力量");
            }
            HostApi.ClearNegativeStatuses(character, true, false);
            FeedTransientItem(character, "FortifiedMilk", "童军的力量"); // 清负面之后再喂才留得住
            GrantSprint(character, "童军的力量", true, -1f);
            Plugin.Log.LogInfo($"[RollOfTheScout] 童军的力量：{Nick(character)} 已集齐四种童军宝石，清除非诅咒的全部负面状态（含石化），并获得无敌 + 加速。");
        }
    }

    // 首次拾取扣除的诅咒值。
    private static float GemFirstPickCurse(string gemName)
    {
        // Maps each of the four gem names to its configured first-pickup curse. Any other name
        // returns 0.
        switch (gemName)
        {
            case "Amulet_Healing":
                return ModConfig.MilesSoul.HealingFirstCurse.Value;
            case "Amulet_SuperJump":
                return ModConfig.MilesSoul.SuperJumpFirstCurse.Value;
            case "Amulet_Clone":
                return ModConfig.MilesSoul.CloneFirstCurse.Value;
            case "Amulet_InfiniteStamina":
                return ModConfig.MilesSoul.AmbitionFirstCurse.Value;
            default:
                return 0f;
        }
    }

    // 使用入口之一：官方消耗路径，视为自用。
    private void OnMilesGemConsumed(Item item, Character character)
    {
        if (_ledger.GetClass(character) != ClassType.MilesSoul)
        {
            return;
        }

        // The gem's identity is the database prefab's GameObject name, looked up by the item's
        // itemID.
        if (!ItemDatabase.TryGetItem(item.itemID, out Item database) || database == null)
        {
            return;
        }

        // This consume path is always treated as self use. The usage is passed explicitly, so no
        // feed intent is read.
        OnMilesGemUsed(character, database.gameObject.name, usage: MilesGemUsage.SelfUse);
    }

    // 远端使用入口：持有者已解析好，复用同一份 OnMilesGemUsed。
    public void NotifyMilesGemUsed(Item item, Character holder, MilesGemUsage usage = MilesGemUsage.Unknown)
    {
        if (!_inRun)
        {
            return;
        }

        if (item == null || holder == null)
        {
            return;
        }

        if (_ledger.GetClass(holder) != ClassType.MilesSoul)
        {
            return;
        }

        // Resolves the gem name the same way as the consume path before handing off to the shared
        // handler.
        if (!ItemDatabase.TryGetItem(item.itemID, out Item database) || database == null)
        {
            return;
        }

        OnMilesGemUsed(holder, database.gameObject.name, usage: usage);
    }

    // 众魂阻挠的宝石使用入口（本体 + 远端）。
    // 按「角色+宝石」在 MilesUseDedupWindow 内去重：多个入口可能同时报告同一次使用。
    public void OnMilesGemUsed(Character character, string gemName, bool cloneSuccess = false, int preUsePetrify = -1, MilesGemUsage usage = MilesGemUsage.Unknown)
    {
        if (!_inRun)
        {
            return;
        }

        if (character == null || string.IsNullOrEmpty(gemName))
        {
            return;
        }

        if (_ledger.GetClass(character) != ClassType.MilesSoul)
        {
            return;
        }
        if (!MilesGemItems.Contains(gemName))
        {
            return;
        }

        // 复制仅在复制成功时才算一次使用。
        if (gemName == "Amulet_Clone" && !cloneSuccess)
        {
            return;
        }

        // De-duplicates by character id plus gem name within MilesUseDedupWindow, so the first
        // report wins. If the id is empty, no guard is set and every report gets through.
        string guardId = _ledger.IdOf(character);
        string guardKey = guardId + "|" + gemName;
        if (!string.IsNullOrEmpty(guardId))
        {
            if (_milesUseGuardUntil.TryGetValue(guardKey, out float guardUntil) && Time.time < guardUntil)
            {
                return;
            }

            _milesUseGuardUntil[guardKey] = Time.time + MilesUseDedupWindow;
        }

        // 未传入使用前石化基准时，取喂/用前记录的快照。
        if (preUsePetrify < 0)
        {
            preUsePetrify = TakeMilesPreUsePetrify(character);
        }

        // An explicit usage is kept. Unknown is worked out from a pending feed intent and
        // otherwise falls back to SelfUse.
        usage = ResolveMilesGemUsage(character, gemName, usage);

        if (gemName == "Amulet_Healing")
        {
            // 童军的毅力：自用减石化、饥饿；喂给昏迷队友触发零号守则。
            float petrify = ModConfig.MilesSoul.HealingPetrify.Value;
            float hunger = ModConfig.MilesSoul.HealingHunger.Value;
            // Feeding a teammate who is not downed applies no class effect. It still counts toward
            // spawning below.
            if (usage == MilesGemUsage.FeedNormal)
            {
                Plugin.Log.LogInfo($"[RollOfTheScout] 童军的毅力：{Nick(character)} 喂给未昏迷的队友，无职业效果（原版石化照常）。");
            }
            else if (usage == MilesGemUsage.FeedDowned && ModConfig.MilesSoul.RuleZeroHealAssist.Value)
            {
                // Feeding a downed teammate with Rule Zero enabled sets a 3s petrify cancel target
                // equal to the pre-use baseline, or to current petrify if there is none. No
                // petrify reduction is queued in this branch.
                int baselinePetrify = preUsePetrify >= 0 ? preUsePetrify : HostApi.GetPetrify(character);
                RegisterMilesZeroPetrifyCancel(character, 0f, baselinePetrify);
                float extraStaminaAssist = ModConfig.MilesSoul.RuleZeroHealAssistExtraStamina.Value;
                if (extraStaminaAssist != 0f)
                {
                    HostApi.BoostExtraStamina(character, extraStaminaAssist);
                }

                Plugin.Log.LogInfo($"[RollOfTheScout] 童军的毅力：{Nick(character)} 喂给昏迷队友 → 零号守则：石化抵消至 {Mathf.Clamp(baselinePetrify, 0, 100)}（等量清除本次追加、不计入众魂阻挠；使用前基准 {baselinePetrify}）、额外体力+{extraStaminaAssist * 100f:0.#}。");
            }
            else
            {
                if (hunger > 0f)
                {
                    HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Hunger, -hunger);
                }
                // Self use and the usage Unknown case both end up here. Petrify relief is queued
                // rather than applied, so that the game's own petrify rise after use is already in
                // place when it is subtracted.
                ReduceMilesPetrifyDelayed(character, petrify);
                Plugin.Log.LogInfo($"[RollOfTheScout] 童军的毅力：{Nick(character)} 自用，饥饿-{hunger * 100f:0.#}、石化-{petrify * 100f:0.#}");
            }
        }
        else if (gemName == "Amulet_SuperJump")
        {
            // 童军的进取：减石化、饥饿，额外体力。
            float petrify = ModConfig.MilesSoul.SuperJumpPetrify.Value;
            float hunger = ModConfig.MilesSoul.SuperJumpHunger.Value;
            float extraStamina = ModConfig.MilesSoul.SuperJumpExtraStamina.Value;
            // The three non-Healing gems apply the same steps with their own config values: hunger
            // down, petrify relief queued, extra stamina added.
            if (hunger > 0f)
            {
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Hunger, -hunger);
            }
            ReduceMilesPetrifyDelayed(character, petrify);
            if (extraStamina != 0f)
            {
                HostApi.BoostExtraStamina(character, extraStamina);
            }
            Plugin.Log.LogInfo($"[RollOfTheScout] 童军的进取：{Nick(character)} 使用，饥饿-{hunger * 100f:0.#}、石化-{petrify * 100f:0.#}、额外体力+{extraStamina * 100f:0.#}");
        }
        else if (gemName == "Amulet_Clone")
        {
            // 童军的盛情：减石化、饥饿，额外体力。
            float petrify = ModConfig.MilesSoul.ClonePetrify.Value;
            float hunger = ModConfig.MilesSoul.CloneHunger.Value;
            float extraStamina = ModConfig.MilesSoul.CloneExtraStamina.Value;
            if (hunger > 0f)
            {
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Hunger, -hunger);
            }
            ReduceMilesPetrifyDelayed(character, petrify);
            if (extraStamina != 0f)
            {
                HostApi.BoostExtraStamina(character, extraStamina);
            }
            Plugin.Log.LogInfo($"[RollOfTheScout] 童军的盛情：{Nick(character)} 成功复制物品，饥饿-{hunger * 100f:0.#}、石化-{petrify * 100f:0.#}、额外体力+{extraStamina * 100f:0.#}");
        }
        else if (gemName == "Amulet_InfiniteStamina")
        {
            // 童军的野心：减石化、饥饿，额外体力。
            float petrify = ModConfig.MilesSoul.AmbitionPetrify.Value;
            float hunger = ModConfig.MilesSoul.AmbitionHunger.Value;
            float extraStamina = ModConfig.MilesSoul.AmbitionExtraStamina.Value;
            if (hunger > 0f)
            {
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Hunger, -hunger);
            }
            ReduceMilesPetrifyDelayed(character, petrify);
            if (extraStamina != 0f)
            {
                HostApi.BoostExtraStamina(character, extraStamina);
            }
            Plugin.Log.LogInfo($"[RollOfTheScout] 童军的野心：{Nick(character)} 使用，饥饿-{hunger * 100f:0.#}、石化-{petrify * 100f:0.#}、额外体力+{extraStamina * 100f:0.#}");
        }

        // 除零号守则喂昏迷队友外，每次使用都计入众魂阻挠。
        if (!(gemName == "Amulet_Healing"
            && usage == MilesGemUsage.FeedDowned
            && ModConfig.MilesSoul.RuleZeroHealAssist.Value))
        {
            CountMilesGemUse(character);
        }
    }

    // 延迟减石化：使用后的原版石化回涨之后再扣除。
    // 同一人的多次使用累加，最后一次使用 0.35s 后一次性结算。
    private void ReduceMilesPetrifyDelayed(Character character, float amountFraction)
    {
        // Converts a fraction to whole petrify points on a 0..100 scale. For example, 0.15 becomes
        // 15. Negative or rounded-to-zero amounts are ignored.
        int amount = Mathf.RoundToInt(Mathf.Max(0f, amountFraction) * 100f);
        if (amount <= 0 || character == null)
        {
            return;
        }

        string id = _ledger.IdOf(character);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        if (!_milesPetrifyReduce.TryGetValue(id, out MilesPetrifyReduce pending))
        {
            // FirstQueuedAt is set only when the entry is created. Later uses add to Amount and
            // push FireAt back, so the delay restarts from the most recent use.
            pending = new MilesPetrifyReduce { FirstQueuedAt = Time.time };
            _milesPetrifyReduce[id] = pending;
        }

        pending.Amount += amount; // 累加
        pending.FireAt = Time.time + MilesPetrifyReduceDelay;
    }

    // 延迟减石化结算：到时后若石化近期仍在上涨则继续等待（排队满 4s 后不再等）；真死亡的角色直接丢弃。
    private void TickMilesPetrifyReduce(List<Character> characters)
    {
        // Only characters in the passed list are settled. Queued entries for anyone missing from
        // the list stay in the dictionary.
        if (_milesPetrifyReduce.Count == 0)
        {
            return;
        }

        List<string> finished = null;
        for (int i = 0; i < characters.Count; i++)
        {
            Character character = characters[i];
            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id) || !_milesPetrifyReduce.TryGetValue(id, out MilesPetrifyReduce pending))
            {
                continue;
            }

            // A truly dead character's pending relief is thrown away and never applied.
            if (IsTrueDead(character))
            {
                if (finished == null)
                {
                    finished = new List<string>();
                }
                finished.Add(id);
                continue;
            }

            if (Time.time < pending.FireAt)
            {
                continue;
            }

            // Keeps waiting while PollMilesRemoteGemUse has seen petrify rise within
            // MilesPetrifyQuietWindow. It stops waiting once the entry has been queued for
            // MilesPetrifyMaxDefer.
            if (_milesPetrifyLastIncrease.TryGetValue(id, out float lastIncrease)
                && Time.time - lastIncrease < MilesPetrifyQuietWindow
                && Time.time - pending.FirstQueuedAt < MilesPetrifyMaxDefer)
            {
                continue;
            }

            // Subtracts the whole accumulated amount and clamps to 0..100. Example: 60 - 25 gives
            // 35, and 10 - 25 gives 0.
            int before = HostApi.GetPetrify(character);
            int after = Mathf.Clamp(before - pending.Amount, 0, 100);
            HostApi.SetPetrify(character, after);
            if (after != before)
            {
                Plugin.Log.LogInfo($"[RollOfTheScout] 封印之力：{Nick(character)} 宝石减石化结算，石化 {before} → {after}。");
            }

            if (finished == null)
            {
                finished = new List<string>();
            }
            finished.Add(id);
        }

        if (finished != null)
        {
            for (int i = 0; i < finished.Count; i++)
            {
                // The last-increase time is cleared together with the entry, so an older rise
                // cannot hold back the next queued relief.
                _milesPetrifyReduce.Remove(finished[i]);
                _milesPetrifyLastIncrease.Remove(finished[i]);
            }
        }
    }

    // 零号守则：登记 3s 石化抵消窗口，目标为使用前基准减去职业减免。
    private void RegisterMilesZeroPetrifyCancel(Character character, float classPetrifyReduction, int baselinePetrify)
    {
        string id = _ledger.IdOf(character);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // The target is the baseline minus the class reduction in points, clamped to 0..100. For
        // example, baseline 40 with a reduction of 0.1 gives 30. The window lasts 3s from now.
        int classAmount = Mathf.RoundToInt(Mathf.Max(0f, classPetrifyReduction) * 100f);
        _milesZeroPetrifyTarget[id] = Mathf.Clamp(baselinePetrify - classAmount, 0, 100);
        _milesZeroPetrifyUntil[id] = Time.time + 3f;
        // Clears the next-send time so the new window is not held back by throttling from an
        // earlier one.
        _milesZeroPetrifyNextSend.Remove(id);
    }

    // 喂/用前记录石化基准（0.5s 内不重复记录）。
    public void SnapshotMilesPreUsePetrify(Character character)
    {
        if (!_inRun)
        {
            return;
        }

        if (character == null || _ledger.GetClass(character) != ClassType.MilesSoul)
        {
            return;
        }

        string id = _ledger.IdOf(character);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // Keeps the earliest snapshot taken within 0.5s, so repeated calls do not replace the
        // baseline with a value that may already include the use's petrify rise.
        if (_milesPreUsePetrify.TryGetValue(id, out KeyValuePair<int, float> existing)
            && Time.time - existing.Value < 0.5f)
        {
            return;
        }

        _milesPreUsePetrify[id] = new KeyValuePair<int, float>(HostApi.GetPetrify(character), Time.time);
    }

    // 消费 1.5s 内记录的基准；过期或没有记录返回 -1。
    private int TakeMilesPreUsePetrify(Character character)
    {
        string id = _ledger.IdOf(character);
        if (string.IsNullOrEmpty(id))
        {
            return -1;
        }

        if (!_milesPreUsePetrify.TryGetValue(id, out KeyValuePair<int, float> snapshot))
        {
            return -1;
        }

        // The snapshot is removed even when it is stale. Each snapshot serves one use at most.
        _milesPreUsePetrify.Remove(id);
        return Time.time - snapshot.Value <= MilesPreUsePetrifyLifetime ? snapshot.Key : -1;
    }

    // 喂食意图登记：给谁 + 宝石名，有效期为使用时长外加 1.5s 宽限。
    public void OnMilesFeedStarted(Character giver, Character receiver, string gemName, float totalUsingTime)
    {
        if (!_inRun || giver == null || receiver == null || !MilesGemItems.Contains(gemName))
        {
            return;
        }

        if (_ledger.GetClass(giver) != ClassType.MilesSoul)
        {
            return;
        }

        string id = _ledger.IdOf(giver);
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        // There is one intent per giver, and each new feed overwrites it. It is valid for the use
        // time plus 1.5s. For example, a use time of 2s gives 3.5s.
        if (!_milesFeedIntent.TryGetValue(id, out MilesFeedIntent intent))
        {
            intent = new MilesFeedIntent();
            _milesFeedIntent[id] = intent;
        }

        // Whether the receiver is downed is decided when the feed starts, not when the use is
        // reported.
        intent.Downed = IsDowned(receiver);
        intent.Gem = gemName;
        intent.Until = Time.time + Mathf.Max(0f, totalUsingTime) + 1.5f;
    }

    // 判定使用方式：未指明时按未过期且宝石匹配的喂食意图判定，否则视为自用。
    private MilesGemUsage ResolveMilesGemUsage(Character character, string gemName, MilesGemUsage usage)
    {
        if (usage != MilesGemUsage.Unknown)
        {
            return usage;
        }

        string id = _ledger.IdOf(character);
        if (!string.IsNullOrEmpty(id) && _milesFeedIntent.TryGetValue(id, out MilesFeedIntent intent))
        {
            // A fresh intent for the same gem is consumed and decides between FeedDowned and
            // FeedNormal. A fresh intent for a different gem is kept for its own use.
            if (Time.time <= intent.Until && intent.Gem == gemName)
            {
                _milesFeedIntent.Remove(id);
                return intent.Downed ? MilesGemUsage.FeedDowned : MilesGemUsage.FeedNormal;
            }

            // Expired intents are deleted while being read, so they do not pile up.
            if (Time.time > intent.Until)
            {
                _milesFeedIntent.Remove(id);
            }
        }

        return MilesGemUsage.SelfUse;
    }

    // 零号守则是否解锁：已拾取过 Amulet_Healing。
    private bool MilesRuleZeroUnlocked()
    {
        return _milesGemPicked.Contains("Amulet_Healing");
    }

    private void TickMilesSoul(List<Character> characters)
    {
        // All polling is skipped when no MilesSoul is in the room. Timers do not advance during
        // that time.
        if (!_ledger.HasClassInRoom(ClassType.MilesSoul))
        {
            return;
        }

        PollMilesCurse(characters);
        PollMilesRemoteGemUse(characters);
        PollMilesRuleZero(characters);
        TickMilesZeroPetrify(characters);
        // The remote poll runs before the petrify settlement, so this frame's petrify increases
        // are already recorded when the quiet-window check is made.
        TickMilesPetrifyReduce(characters);
        TickMilesNearbyStamina(characters);
    }

    // 零号守则：半径内每有一名玩家（死者不计），拥有者周期性获得额外体力。
    private void TickMilesNearbyStamina(List<Character> characters)
    {
        float interval = ModConfig.MilesSoul.RuleZeroNearbyInterval.Value;
        if (interval <= 0f)
        {
            // A single timer is shared by all MilesSoul characters. An interval of 0 or less turns
            // this feature off and resets the timer.
            _milesNearbyTimer = 0f;
            return;
        }
        // interval 下调时钳住历史累加，避免一次性补发。
        if (_milesNearbyTimer > interval)
        {
            _milesNearbyTimer = interval;
        }
        _milesNearbyTimer += Time.deltaTime;
        if (_milesNearbyTimer < interval)
        {
            return;
        }
        _milesNearbyTimer = 0f;

        // Example: an interval of 5s, perCount 0.02 and three living players in range give +0.06
        // extra stamina every 5s.
        float perCount = ModConfig.MilesSoul.RuleZeroNearbyStamina.Value;
        if (perCount == 0f)
        {
            return;
        }

        float radius = Mathf.Max(0f, ModConfig.MilesSoul.RuleZeroNearbyRadius.Value);
        for (int i = 0; i < characters.Count; i++)
        {
            Character character = characters[i];
            if (_ledger.GetClass(character) != ClassType.MilesSoul || IsDead(character))
            {
                continue;
            }

            int count = 0;
            // The character is excluded from its own count, and so are dead players. A negative
            // perCount would reduce stamina.
            foreach (Character other in HostApi.GetCharactersInRadius(character.Center, radius))
            {
                if (other == null || other == character || IsDead(other))
                {
                    continue;
                }

                count++;
            }

            if (count > 0)
            {
                HostApi.BoostExtraStamina(character, perCount * count);
                Plugin.Log.LogInfo($"[RollOfTheScout] 零号守则：{Nick(character)} 半径 {radius:0.#} 米内有 {count} 名玩家，额外体力+{perCount * count * 100f:0.#}");
            }
        }
    }

    // 封印之力：远端手持侦测——周期采样非本端角色的石化，增量超过阈值且手持童军宝石时判定为使用该宝石；
    // 同一角色+宝石在冷却内不重复判定。
    private void PollMilesRemoteGemUse(List<Character> characters)
    {
        float threshold = ModConfig.MilesSoul.RemoteGemPetrifyThreshold.Value;
        if (threshold <= 0f)
        {
            // A threshold of 0 or less turns remote detection off. It also clears the samples and
            // rise times, so detection starts from fresh samples when turned back on.
            _milesPetrifySnapshot.Clear();
            _milesPetrifyLastIncrease.Clear();
            return;
        }

        // The sampling interval is floored at 0.2s.
        float every = Mathf.Max(0.2f, ModConfig.MilesSoul.RemoteGemCheckInterval.Value);
        _milesPetrifyTimer += Time.deltaTime;
        if (_milesPetrifyTimer < every)
        {
            return;
        }

        _milesPetrifyTimer = 0f;
        float cooldown = Mathf.Max(0f, ModConfig.MilesSoul.RemoteGemUseCooldown.Value);

        for (int i = 0; i < characters.Count; i++)
        {
            Character character = characters[i];
            if (_ledger.GetClass(character) != ClassType.MilesSoul)
            {
                continue;
            }

            PhotonView photonView = character.photonView;
            // Only characters controlled on other clients are sampled. Local uses are reported
            // through the direct entry points.
            if (photonView == null || photonView.IsMine || character.data == null)
            {
                continue;
            }

            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id))
            {
                continue;
            }

            float petrify = Mathf.Clamp(character.data.petrifyAmount, 0f, 100f);
            // A character's first sample only stores a baseline for the next poll.
            if (!_milesPetrifySnapshot.TryGetValue(id, out float previous))
            {
                _milesPetrifySnapshot[id] = petrify;
                continue;
            }

            _milesPetrifySnapshot[id] = petrify;
            float increase = petrify - previous;
            // Any rise is timestamped for the petrify settlement, even one below the detection
            // threshold.
            if (increase > 0f)
            {
                _milesPetrifyLastIncrease[id] = Time.time;
            }
            // Example with a threshold of 10: petrify going from 20 to 35 is +15, so a use is
            // considered. A rise of exactly 10 is not.
            if (increase <= threshold)
            {
                continue;
            }

            string gem = FindHeldGemName(character);
            if (gem == null)
            {
                continue;
            }

            // The cooldown is keyed by id plus gem. With a cooldown of 0 there is no throttling
            // here, although OnMilesGemUsed still de-duplicates.
            string key = id + "|" + gem;
            if (cooldown > 0f
                && _milesRemoteUseCooldownUntil.TryGetValue(key, out float until)
                && Time.time < until)
            {
                continue;
            }

            if (cooldown > 0f)
            {
                _milesRemoteUseCooldownUntil[key] = Time.time + cooldown;
            }

            Plugin.Log.LogInfo($"[RollOfTheScout] 封印之力：{Nick(character)} 手执 {gem} 且石化 +{increase:0.#}（>{threshold:0.#}），判定为使用该宝石。");
            // The sample taken before the rise, rounded, becomes the pre-use petrify baseline.
            // Usage is left Unknown so a pending feed intent can still apply.
            OnMilesGemUsed(character, gem, false, Mathf.RoundToInt(previous), MilesGemUsage.Unknown);
        }
    }

    // 手持侦测只认当前手持（currentItem）的 MilesGemItems，其它宝石不触发。
    private static string FindHeldGemName(Character character)
    {
        if (character == null || character.data == null)
        {
            return null;
        }

        Item held = character.data.currentItem;
        if (held == null)
        {
            return null;
        }

        // Only the item currently held counts. Its database prefab name must be one of the gems.
        if (!ItemDatabase.TryGetItem(held.itemID, out Item database) || database == null)
        {
            return null;
        }

        string name = database.gameObject.name;
        return MilesGemItems.Contains(name) ? name : null;
    }

    // 诅咒保护：周期采样，诅咒上升成为新基准；被外部降低（超过容差）则强制恢复到基准。
    // 放行窗口内跟随实测。
    private void PollMilesCurse(List<Character> characters)
    {
        // The timer advances and resets even when protection is off. Turning it on later waits at
        // most one interval.
        float every = Mathf.Max(0.2f, ModConfig.MilesSoul.CurseCheckInterval.Value);
        _milesCurseTimer += Time.deltaTime;
        if (_milesCurseTimer < every)
        {
            return;
        }
        _milesCurseTimer = 0f;

        if (!ModConfig.MilesSoul.CurseProtectEnabled.Value)
        {
            return;
        }

        for (int i = 0; i < characters.Count; i++)
        {
            Character character = characters[i];
            if (_ledger.GetClass(character) != ClassType.MilesSoul)
            {
                continue;
            }

            string id = _ledger.IdOf(character);
            if (string.IsNullOrEmpty(id))
            {
                continue;
            }

            float observedCurse = HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Curse);
            // The first sample becomes the baseline, and no correction happens on that poll.
            if (!_milesCurseRecord.TryGetValue(id, out float baseline))
            {
                _milesCurseRecord[id] = observedCurse;
                continue;
            }

            // While the window opened by ReduceMilesCurse is active, the baseline follows the
            // observed value, so the character's own reductions become the new lock.
            if (_milesCurseAllowUntil.TryGetValue(id, out float allowUntil) && Time.time < allowUntil)
            {
                _milesCurseRecord[id] = observedCurse;
                ResetMilesCurseFixState(id);
                continue;
            }

            // Rises beyond the tolerance move the baseline up. Changes within ±0.0125 are left
            // alone.
            if (observedCurse > baseline + 0.0125f)
            {
                _milesCurseRecord[id] = observedCurse; // 允许上升成为新基线。
                ResetMilesCurseFixState(id);
                continue;
            }

            if (observedCurse >= baseline - 0.0125f)
            {
                continue;
            }

            // 恢复有重试节流：前 3 次用 MilesCurseFastRetrySeconds，之后用 MilesCurseSlowRetrySeconds，
            // 恢复落空时仍会继续尝试。
            if (_milesCurseFixNext.TryGetValue(id, out float nextTry) && Time.time < nextTry)
            {
                continue;
            }

            // Sets the curse back to the exact baseline value rather than adding the difference.
            HostApi.SetStatusAbsolute(character, CharacterAfflictions.STATUSTYPE.Curse, baseline);
            _milesCurseFixTries.TryGetValue(id, out int tries);
            tries++;
            _milesCurseFixTries[id] = tries;
            // The first MilesCurseFastRetryCount tries use the fast delay and later tries use the
            // slow one. Tries are counted only here.
            _milesCurseFixNext[id] = Time.time
                + (tries <= MilesCurseFastRetryCount ? MilesCurseFastRetrySeconds : MilesCurseSlowRetrySeconds);
            // Logs on tries 1 and 2 and then on every fourth try, which keeps a repeating conflict
            // from flooding the log.
            if (tries <= 2 || tries % 4 == 0)
            {
                Plugin.Log.LogInfo($"[RollOfTheScout] 受诅残魂：{Nick(character)} 诅咒被外部降低（{observedCurse * 100f:0.#} → 目标 {baseline * 100f:0.#}），已强制恢复。");
            }
        }
    }
}
