/*
 * Runs the timed effects, item grants and backpack grants for programmer copy records, plus the
 * rope, hanging, silence and cosmetic rules for ATacv players, as parts of HostClassManager.
 * ProgrammerCopyTimerInterval gives the period for each source class and effect, and
 * RegisterProgrammerCopyTimerItem fills the record's item fields. ProgrammerCopyTimerTick runs one
 * settlement each time that period elapses and sends item grants through GiveProgrammerCopyItem,
 * which falls back to spawning at the feet and records those objects on the copy looked up by
 * ledger id. For ATacv, GrantATacvRopes hands out ropes once per id and opens a short grace
 * window. TickATacv then compares rope counts against a per-id baseline and uses drop signals from
 * OnATacvDropSignaled to decide whether a loss hurts; its per-id state is cleared when a player
 * stops being ATacv or dies. EnsureATacvCosmetics retries cosmetics on a per-id schedule, and
 * EnsureCosmeticDataApi resolves its reflection methods once.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using System.Reflection;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        // ═══════════════════════════════════════════════════
        //  晨间程序员：复制品
        // ═══════════════════════════════════════════════════

        private static float ProgrammerCopyTimerInterval(ClassType cls, string effect)
        {
            // Cases guarded by an effect string match only that exact effect, while Pandora,
            // Dancer, LoneWolf, Gunner, Cook, Mage and Langwang match any effect. Any other pair,
            // including a listed class with a different effect, falls to 0. Example: Doctor with
            // "毒理学" gives 3 s, and Doctor with another effect gives 0.
            switch (cls)
            {
                case ClassType.Explorer when effect == "高代谢": return 40f;
                case ClassType.Leader when effect == "号召": return 180f;
                case ClassType.Doctor when effect == "护理学": return 8f;
                case ClassType.Doctor when effect == "毒理学": return 3f;
                case ClassType.Pandora: return 5f;
                case ClassType.Necromancer when effect == "亡灵": return 5f;
                case ClassType.M when effect == "耐受": return 10f;
                case ClassType.Savage when effect == "自然韧性": return 5f;
                case ClassType.Savage when effect == "不拿拿": return 60f;
                case ClassType.Dancer: return 60f;
                case ClassType.Veltavan when effect == "脚滑": return 150f;
                case ClassType.Veltavan when effect == "我们全都是": return 30f;
                case ClassType.Veltavan when effect == "生产": return 60f;
                case ClassType.Saint when effect == "教诲": return 10f;
                case ClassType.Saint when effect == "完美主义": return 60f;
                case ClassType.MasterChef when effect == "手暖炉": return 1f;
                case ClassType.MasterChef when effect == "破坏大师": return 60f;
                case ClassType.Qu when effect == "区块链": return 7f;
                case ClassType.Qu when effect == "好多区": return 60f;
                case ClassType.Astronaut when effect == "NASA": return 5f;
                case ClassType.Astronaut when effect == "轻飘飘": return 120f;
                case ClassType.LoneWolf: return 15f;
                case ClassType.Gunner: return 120f;
                case ClassType.Cook: return 180f;
                case ClassType.Mage: return 180f;
                case ClassType.Langwang: return 100f;
                default: return 0f;
            }
        }

        /// <summary>
        /// Sets the prefab a copy's timer hands out, keyed only by source class. Savage gets the
        /// berry even when its effect is the resistance one, Langwang fills both slots from config,
        /// and every other class leaves Item1 and Item2 as they were.
        /// </summary>
        private void RegisterProgrammerCopyTimerItem(ProgrammerCopy rec)
        {
            switch (rec.SourceClass)
            {
                case ClassType.Savage:
                    rec.Item1 = "Berrynana Pink";
                    break;
                case ClassType.Veltavan:
                    rec.Item1 = "NestEgg";
                    break;
                case ClassType.Mage:
                    rec.Item1 = "GuidebookPageScroll Variant";
                    break;
                case ClassType.Cook:
                    rec.Item1 = "PortableStovetopItem";
                    break;
                case ClassType.Gunner:
                    rec.Item1 = "ScoutCannonItem";
                    break;
                case ClassType.Langwang:
                    rec.Item1 = ModConfig.Langwang.GreenBerryItem.Value;
                    rec.Item2 = ModConfig.Langwang.PurpleBerryItem.Value;
                    break;
            }
        }

        /// <summary>
        /// 开挂版计时器到点统一入口：按复制品来源职业与效果执行对应的一次结算。
        /// </summary>
        private void ProgrammerCopyTimerTick(Character p, ProgrammerCopy rec)
        {
            // Each call performs one settlement. Radius effects query characters around p.Center
            // and skip null or dead ones; Pandora, Necromancer, Veltavan, Saint and Qu also skip
            // p, while Leader and Doctor do not exclude it. In branches that compare effects, any
            // effect other than the one checked takes the remaining path.
            switch (rec.SourceClass)
            {
                case ClassType.Explorer:
                {
                    // Explorer grants a sprint for any effect, although only "高代谢" gets a nonzero
                    // timer interval.
                    GrantSprint(p, "开挂·高代谢", true);
                    break;
                }
                case ClassType.Leader:
                {
                    int count = 0;
                    // Leader gives every living character within 30 m 0.25 extra stamina and cuts
                    // injury by 0.05 and hunger by 0.1; count is only used for the log.
                    foreach (var other in HostApi.GetCharactersInRadius(p.Center, 30f))
                    {
                        if (other == null || IsDead(other)) continue;
                        HostApi.BoostExtraStamina(other, 0.25f);
                        HostApi.ApplyStatusPair(other,
                            CharacterAfflictions.STATUSTYPE.Injury, -0.05f,
                            CharacterAfflictions.STATUSTYPE.Hunger, -0.1f);
                        count++;
                    }

                    Plugin.Log.LogInfo($"[RollOfTheScout] 开挂·号召：{Nick(p)} 对半径 {30f:0.#} 米内 {count} 名玩家 +额外体力 / −饥饿 / −损伤。");
                    break;
                }
                case ClassType.Doctor:
                {
                    // Doctor with toxicology cuts both injury and poison by StatusIncrement within
                    // 5 m, and any other effect cuts only injury.
                    bool tox = rec.Effect == "毒理学";
                    int count = 0;
                    foreach (var other in HostApi.GetCharactersInRadius(p.Center, 5f))
                    {
                        if (other == null || IsDead(other)) continue;
                        if (tox)
                            HostApi.ApplyStatusPair(other,
                                CharacterAfflictions.STATUSTYPE.Injury, -StatusIncrement,
                                CharacterAfflictions.STATUSTYPE.Poison, -StatusIncrement);
                        else
                            HostApi.ApplyStatus(other, CharacterAfflictions.STATUSTYPE.Injury, -StatusIncrement);
                        count++;
                    }

                    Plugin.Log.LogInfo($"[RollOfTheScout] 开挂·{rec.Effect}：{Nick(p)} 为半径 {5f:0.#} 米内 {count} 名玩家削减负面状态。");
                    break;
                }
                case ClassType.Pandora:
                {
                    int count = 0;
                    foreach (var other in HostApi.GetCharactersInRadius(p.Center, 5f))
                    {
                        // Pandora skips the caster, transcendent players and both immunity checks
                        // before applying the box.
                        if (other == null || other == p || IsDead(other) || IsTranscendent(other)) continue;
                        if (IsChallengerPandoraImmune(other) || IsMilesPandoraImmune(other)) continue;
                        GrantPandoraBox(other);
                        count++;
                    }
                    Plugin.Log.LogInfo($"[RollOfTheScout] 开挂·潘多拉：{Nick(p)} 对半径 {5f:0.#} 米内 {count} 名其他玩家施加潘多拉魔盒。");
                    break;
                }
                case ClassType.Necromancer:
                {
                    int count = 0;
                    foreach (var other in HostApi.GetCharactersInRadius(p.Center, 15f))
                    {
                        if (other == null || other == p || IsDead(other)) continue;
                        // Skeletons nearby gain extra stamina, while everyone else within 15 m
                        // gains poison of the same size; a character with null data counts as not
                        // a skeleton.
                        if (other.data != null && other.data.isSkeleton)
                            HostApi.BoostExtraStamina(other, StatusIncrement);
                        else
                            HostApi.ApplyStatus(other, CharacterAfflictions.STATUSTYPE.Poison, StatusIncrement);
                        count++;
                    }
                    Plugin.Log.LogInfo($"[RollOfTheScout] 开挂·亡灵：{Nick(p)} 光环影响半径 {15f:0.#} 米内 {count} 名玩家。");
                    break;
                }
                case ClassType.M:
                {
                    // M affects only the caster, removing 0.05 each of injury, poison, spores,
                    // heat and cold through two pair calls and one single call.
                    HostApi.ApplyStatusPair(p,
                        CharacterAfflictions.STATUSTYPE.Injury, -0.05f,
                        CharacterAfflictions.STATUSTYPE.Poison, -0.05f);
                    HostApi.ApplyStatusPair(p,
                        CharacterAfflictions.STATUSTYPE.Spores, -0.05f,
                        CharacterAfflictions.STATUSTYPE.Hot, -0.05f);
                    HostApi.ApplyStatus(p,
                        CharacterAfflictions.STATUSTYPE.Cold, -0.05f);
                    break;
                }
                case ClassType.Savage:
                {
                    // Savage with the resistance effect cuts poison and spores; any other effect
                    // gives one Berrynana Pink.
                    if (rec.Effect == "自然韧性")
                        HostApi.ApplyStatusPair(p,
                            CharacterAfflictions.STATUSTYPE.Poison, -StatusIncrement,
                            CharacterAfflictions.STATUSTYPE.Spores, -StatusIncrement);
                    else
                        GiveProgrammerCopyItem(p, "Berrynana Pink", "开挂·不拿拿");
                    break;
                }
                case ClassType.Dancer:
                {
                    // Dancer forces a backflip regardless of effect.
                    ForceBackflip(p, "开挂·狂热舞者");
                    break;
                }
                case ClassType.Veltavan:
                {
                    // Veltavan with slip forces a backflip, production gives a NestEgg, and any
                    // other effect runs the nearby-count branch below.
                    if (rec.Effect == "脚滑")
                        ForceBackflip(p, "开挂·脚滑");
                    else if (rec.Effect == "生产")
                        GiveProgrammerCopyItem(p, "NestEgg", "开挂·生产");
                    else
                    {
                        // 开挂版：按附近待皓人数为自己削减损伤
                        int nearby = 0;
                        foreach (var other in HostApi.GetCharactersInRadius(p.Center, 50f))
                        {
                            if (other == null || other == p || IsDead(other)) continue;
                            // Counts only other living characters the ledger classes as Veltavan,
                            // so a lone Veltavan gets nothing.
                            if (_ledger.GetClass(other) == ClassType.Veltavan)
                                nearby++;
                        }
                        if (nearby > 0)
                        {
                            // The injury cut grows with the number of other Veltavan players within
                            // 50 m. Example: 3 nearby gives Injury −3×StatusIncrement.
                            HostApi.ApplyStatus(p, CharacterAfflictions.STATUSTYPE.Injury, -StatusIncrement * nearby);
                            Plugin.Log.LogInfo($"[RollOfTheScout] 开挂·我们全都是：{Nick(p)} 半径 {50f:0.#} 米内有 {nearby} 名待皓，损伤-{StatusIncrement * nearby * 100f:0.#}");
                        }
                    }
                    break;
                }
                case ClassType.Saint:
                {
                    // Perfectionism gives the caster a full 1.0 extra stamina and leaves early.
                    // Otherwise everyone else within 10 m gains StatusIncrement extra stamina and
                    // four times that as drowsiness.
                    if (rec.Effect == "完美主义")
                    {
                        HostApi.BoostExtraStamina(p, 1f);
                        break;
                    }
                    int count = 0;
                    foreach (var other in HostApi.GetCharactersInRadius(p.Center, 10f))
                    {
                        if (other == null || other == p || IsDead(other)) continue;
                        HostApi.BoostExtraStamina(other, StatusIncrement);
                        HostApi.ApplyStatus(other, CharacterAfflictions.STATUSTYPE.Drowsy, 4f * StatusIncrement);
                        count++;
                    }
                    Plugin.Log.LogInfo($"[RollOfTheScout] 开挂·教诲：{Nick(p)} 对半径 {10f:0.#} 米内 {count} 名玩家 +额外体力 / +困倦。");
                    break;
                }
                case ClassType.MasterChef:
                {
                    // MasterChef with the hand-warmer effect adds heat to the caster; any other
                    // effect adds 0.1 extra stamina.
                    if (rec.Effect == "手暖炉")
                        HostApi.ApplyStatus(p, CharacterAfflictions.STATUSTYPE.Hot, StatusIncrement);
                    else
                        HostApi.BoostExtraStamina(p, 0.1f);
                    break;
                }
                case ClassType.Qu:
                {
                    // Blockchain removes a full 1.0 spores and stops. The other effect stacks
                    // layers from EarlyWorm items carried plus other Qu players within 30 m.
                    if (rec.Effect == "区块链") { HostApi.ApplyStatus(p, CharacterAfflictions.STATUSTYPE.Spores, -1f); break; }
                    int worms = CountItemInInventory(p, "EarlyWorm");
                    int nearbyQu = 0;
                    foreach (var other in HostApi.GetCharactersInRadius(p.Center, 30f))
                    {
                        if (other == null || other == p || IsDead(other)) continue;
                        if (_ledger.GetClass(other) == ClassType.Qu) nearbyQu++;
                    }
                    // Layers are capped at 4. Example: 3 worms and 2 nearby Qu give 4 layers, so
                    // hunger drops and extra stamina rises by 4×StatusIncrement; 0 layers does
                    // nothing.
                    int layers = Mathf.Min(4, worms + nearbyQu);
                    if (layers <= 0) break;
                    HostApi.ApplyStatus(p, CharacterAfflictions.STATUSTYPE.Hunger, -StatusIncrement * layers);
                    HostApi.BoostExtraStamina(p, StatusIncrement * layers);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 开挂·好多区：{Nick(p)} 层数 {layers}（虫儿 {worms} + 附近区 {nearbyQu}），" +
                                       $"饥饿-{StatusIncrement * layers * 100f:0.#}、额外体力+{StatusIncrement * layers * 100f:0.#}");
                    break;
                }
                case ClassType.Astronaut:
                {
                    // NASA trims heat and cold by 0.05 each; any other effect ties two balloons.
                    if (rec.Effect == "NASA") HostApi.ApplyStatusPair(p, CharacterAfflictions.STATUSTYPE.Hot, -0.05f, CharacterAfflictions.STATUSTYPE.Cold, -0.05f);
                    else TieBalloons(p, 2, "开挂·轻飘飘");
                    break;
                }
                case ClassType.LoneWolf:
                {
                    // LoneWolf gains drowsiness when another player is within 15 m and gains 0.05
                    // extra stamina when alone.
                    if (HasOtherPlayerWithin(p, 15f))
                        HostApi.ApplyStatus(p, CharacterAfflictions.STATUSTYPE.Drowsy, 4f * StatusIncrement);
                    else
                        HostApi.BoostExtraStamina(p, 0.05f);
                    break;
                }
                case ClassType.Gunner:
                {
                    // Gunner, Cook and Mage each hand out one fixed prefab through
                    // GiveProgrammerCopyItem.
                    GiveProgrammerCopyItem(p, "ScoutCannonItem", "开挂·开炮");
                    break;
                }
                case ClassType.Cook:
                {
                    GiveProgrammerCopyItem(p, "PortableStovetopItem", "开挂·后勤保障");
                    break;
                }
                case ClassType.Mage:
                {
                    GiveProgrammerCopyItem(p, "GuidebookPageScroll Variant", "开挂·魔法卷轴");
                    break;
                }
                case ClassType.Langwang:
                {
                    // Builds a two-entry weighted pool from config. Entries with blank prefab
                    // names are dropped first so they can't be picked, and an empty pick grants
                    // nothing.
                    var berryPool = new List<WeightedItem>
                    {
                        new WeightedItem(ModConfig.Langwang.GreenBerryItem.Value, ModConfig.Langwang.GreenBerryWeight.Value),
                        new WeightedItem(ModConfig.Langwang.PurpleBerryItem.Value, ModConfig.Langwang.PurpleBerryWeight.Value),
                    };
                    berryPool.RemoveAll(w => string.IsNullOrWhiteSpace(w.PrefabName));
                    var pick = WeightedPicker.Pick(berryPool);
                    if (!string.IsNullOrEmpty(pick))
                        GiveProgrammerCopyItem(p, pick, "开挂·精品大果");
                    break;
                }
            }
        }

        /// <summary>
        /// 复制品/计时器道具发放：物品栏有空位 → 放入物品栏；物品栏已满 → 在脚下生成，
        /// 生成的物体记入当前复制品记录的 GroundItems。
        /// </summary>
        private void GiveProgrammerCopyItem(Character p, string prefabName, string reason)
        {
            // An empty prefab name grants nothing and logs nothing.
            if (string.IsNullOrEmpty(prefabName)) return;
            if (HostApi.GiveItemToInventorySlots(p, prefabName, out _))
            {
                Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(p)} 获得 1 个 {prefabName}（放入空物品栏）。");
                return;
            }
            var ground = HostApi.SpawnItemAtFeet(p, prefabName);
            if (ground == null)
            {
                Plugin.Log.LogWarning($"[RollOfTheScout] {reason}：{Nick(p)} 物品栏已满且脚下生成失败，{prefabName} 未能发放。");
                return;
            }
            // Without an active copy record for p, the spawned item still stays on the ground but
            // is not recorded; the GroundItems list is created on first use.
            var rec = GetActiveProgrammerCopy(p);
            if (rec != null)
            {
                if (rec.GroundItems == null) rec.GroundItems = new List<GameObject>();
                rec.GroundItems.Add(ground.gameObject);
            }
            Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(p)} 物品栏已满，{prefabName} 已在脚下生成。");
        }

        /// <summary>
        /// 背包类复制品的发放：玩家未装备背包 → 装备 1 个空的目标背包；
        /// 玩家已装备背包 → 按普通物品发放。
        /// </summary>
        private void GiveProgrammerCopyBackpack(Character p, string backpackPrefab, string reason)
        {
            if (string.IsNullOrEmpty(backpackPrefab)) return;
            // When a backpack is already worn, the prefab goes through GiveProgrammerCopyItem, so
            // it may end up spawned at the feet.
            if (HostApi.HasBackpack(p))
            {
                Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(p)} 已装备背包 → {backpackPrefab} 按普通物品发放（不放入 / 不覆盖已装备背包）。");
                GiveProgrammerCopyItem(p, backpackPrefab, reason);
                return;
            }
            if (HostApi.EquipBackpack(p, backpackPrefab))
            {
                var rec = GetActiveProgrammerCopy(p);
                // RemoveBackpack is set only when this call equipped the backpack, never in the
                // fallback path above, and only if p has an active copy record.
                if (rec != null) rec.RemoveBackpack = true;
                Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(p)} 未装备背包 → 已装备 1 个 {backpackPrefab}（空背包）。");
            }
            else
                Plugin.Log.LogWarning($"[RollOfTheScout] {reason}：{Nick(p)} 装备 {backpackPrefab} 失败（背包槽未就绪）。");
        }

        /// <summary>当前玩家身上仍有效的复制品记录（按账本 id 匹配）。</summary>
        private ProgrammerCopy GetActiveProgrammerCopy(Character p)
        {
            // Returns null for a null player, a player without a ledger id, or an id with no entry
            // in _programmerCopies.
            if (p == null) return null;
            var id = _ledger.IdOf(p);
            if (string.IsNullOrEmpty(id)) return null;
            _programmerCopies.TryGetValue(id, out var rec);
            return rec;
        }

        /// <summary>
        /// 复制品持久状态的刷新类型：Sprint = 冲刺条，Infinite = 无限行动条，null = 不刷新。
        /// </summary>
        private static string ProgrammerCopyRefreshKind(ClassType cls, string effect)
        {
            // Only these three class and effect pairs have a refresh kind, and the effect must
            // match exactly.
            if (cls == ClassType.Firefighter && effect == "火线救援") return "Sprint";
            if (cls == ClassType.MilesSoul && effect == "封印解放") return "Infinite";
            if (cls == ClassType.Programmer && effect == "熬夜") return "Sprint";
            return null;
        }

        /// <summary>复制品持久状态的刷新间隔（秒）。</summary>
        private static float ProgrammerCopyRefreshCadence(string kind)
        {
            // Sprint refreshes every 9 s; any other kind, including "Infinite" and null, gives 20
            // s.
            return kind == "Sprint" ? 9f : 20f;
        }

        /// <summary>
        /// Returns the amount of extra stamina to add to a Programmer player when overflow is
        /// enabled, wrapping the total past the limit instead of letting it exceed it. The amount
        /// passes unchanged for a null target, a non-positive amount, a disabled option, another
        /// class or a non-positive limit.
        /// </summary>
        private float AdjustProgrammerOverflow(Character target, float amount)
        {
            if (target == null || amount <= 0f || !ModConfig.Programmer.OverflowEnabled.Value) return amount;
            if (_ledger.GetClass(target) != ClassType.Programmer) return amount;
            // The config value is a percentage, so 50 becomes a 0.5 limit.
            float limit = ModConfig.Programmer.OverflowLimit.Value / 100f;
            if (limit <= 0f) return amount;
            float current = target.data != null ? target.data.extraStamina : 0f;
            float total = current + amount;
            // Example with limit 0.5: current 0.4 plus amount 0.3 totals 0.7, which wraps to 0.2,
            // so −0.2 is returned and extra stamina ends at 0.2. A total exactly at 0.5 passes the
            // amount through.
            return total <= limit ? amount : Mathf.Repeat(total, limit) - current;
        }

        // ═══════════════════════════════════════════════════
        //  带妻出行：发绳索
        // ═══════════════════════════════════════════════════

        /// <summary>
        /// 带妻出行：每位 ATacv 玩家在物品栏就绪后发放一次绳索（_levelGranted 防重复），
        /// 失败的在后续帧重试，最多 5 次；物品栏满时绳索在脚下生成。
        /// </summary>
        private void GrantATacvRopes(List<Character> characters)
        {
            // Nothing is granted without an ATacv in the room, a positive rope count and a rope
            // prefab; a negative configured count clamps to 0.
            if (!_ledger.HasClassInRoom(ClassType.ATacv)) return;
            int rope = Mathf.Max(0, ModConfig.ATacv.RopeCount.Value);
            if (rope == 0) return;
            string ropePrefab = ModConfig.ATacv.RopeItem.Value;
            if (string.IsNullOrEmpty(ropePrefab)) return;

            foreach (var p in characters)
            {
                if (p == null || _ledger.GetClass(p) != ClassType.ATacv) continue;
                string id = _ledger.IdOf(p);
                // Skips ids already granted this level, dead players and players whose inventory
                // isn't ready; unready players are retried on later calls without using up an
                // attempt.
                if (string.IsNullOrEmpty(id) || _levelGranted.Contains(id) || IsDead(p) ||
                    !HostApi.IsInventoryReady(p)) continue;
                // Retrying stops once this id's attempts reach MaxGrantAttempts; tries is 0 when
                // the id has no entry.
                if (_levelGrantAttempts.TryGetValue(id, out int tries) && tries >= MaxGrantAttempts) continue;

                int granted = 0;
                // Each rope first tries an empty inventory slot, then a spawn at the feet; a rope
                // that fails both is not counted.
                for (int i = 0; i < rope; i++)
                    if (HostApi.GiveItemToInventorySlots(p, ropePrefab, out _)) granted++;
                    else if (HostApi.SpawnItemAtFeet(p, ropePrefab) != null)
                    {
                        granted++;
                        Plugin.Log.LogInfo($"[RollOfTheScout] 带妻出行：{Nick(p)} 物品栏已满，绳索改在脚下生成。");
                    }

                // Success stores the current inventory rope count as TickATacv's baseline. It also
                // opens a one-second window, shared by all players, in which count changes only
                // rebase and are not settled as pickups or drops.
                if (granted >= rope)
                {
                    _levelGranted.Add(id);
                    _levelGrantAttempts.Remove(id);
                    _atacvRopeCount[id] = CountItemInInventory(p, ropePrefab);
                    _atacvRopeGraceUntil = Time.time + 1f;
                    Plugin.Log.LogInfo($"[RollOfTheScout] 带妻出行：{Nick(p)} 本层获得 {rope} 条绳索。");
                }
                else
                {
                    // A partial or failed grant raises the attempt count, and only the first
                    // failure logs a warning. The id stays out of _levelGranted, so the next call
                    // tries the full count again.
                    _levelGrantAttempts[id] = tries + 1;
                    if (tries == 0)
                        Plugin.Log.LogWarning($"[RollOfTheScout] 带妻出行：{Nick(p)} 绳索发放失败，将在后续帧重试（已发 {granted}/{rope}）。");
                }
            }
        }

        // ═══════════════════════════════════════════════════
        //  带妻出行 Tick：绳索拾取 / 丢弃 / 自挂 / 沉默
        // ═══════════════════════════════════════════════════
        private void TickATacv(List<Character> characters)
        {
            if (!_ledger.HasClassInRoom(ClassType.ATacv)) return;
            // Frame delta, used for hang time and the silence timer.
            float dt = Time.deltaTime;

            string ropePrefab = ModConfig.ATacv.RopeItem.Value;
            float dropInjury = ModConfig.ATacv.DropInjury.Value;
            float pickupHeal = ModConfig.ATacv.PickupHeal.Value;
            float hangThreshold = ModConfig.ATacv.HangThresholdSeconds.Value;
            float hangInjury = ModConfig.ATacv.HangInjury.Value;
            float silenceInterval = ModConfig.ATacv.SilenceIntervalSeconds.Value;
            float silenceStamina = ModConfig.ATacv.SilenceExtraStamina.Value;

            bool ropeGrace = Time.time < _atacvRopeGraceUntil;
            // Rope counting runs only with a prefab set and a nonzero pickup heal or drop injury.
            bool ropeTracking = !string.IsNullOrEmpty(ropePrefab) && (dropInjury != 0f || pickupHeal != 0f);

            foreach (var p in characters)
            {
                if (p == null) continue;
                string id = _ledger.IdOf(p);
                if (string.IsNullOrEmpty(id)) continue;
                bool isDead = IsDead(p);

                // Non-ATacv or dead players have their rope baseline and hang state cleared, so
                // becoming ATacv again starts from a fresh baseline.
                if (_ledger.GetClass(p) != ClassType.ATacv || isDead)
                {
                    _atacvRopeCount.Remove(id);
                    _atacvHangElapsed.Remove(id);
                    _atacvHangPunished.Remove(id);
                    continue;
                }

                // ── 绳索数变化：首次只建基线；宽限期内只更新计数、不结算 ──
                if (ropeTracking)
                {
                    int ropeCount = CountItemInInventory(p, ropePrefab);
                    // The first count seen for an id only sets the baseline.
                    if (!_atacvRopeCount.TryGetValue(id, out int prev))
                    {
                        _atacvRopeCount[id] = ropeCount;
                    }
                    else if (ropeCount != prev)
                    {
                        _atacvRopeCount[id] = ropeCount;
                        // Inside the grace window the new count replaces the baseline, but nothing
                        // is healed or harmed.
                        if (!ropeGrace)
                        {
                            int delta = ropeCount - prev;
                            // The heal scales with ropes gained. Example: a pickup heal of 0.05
                            // and +2 ropes cut injury by 0.1.
                            if (delta > 0 && pickupHeal > 0f)
                            {
                                float healAmount = pickupHeal * delta;
                                HostApi.ApplyStatus(p, CharacterAfflictions.STATUSTYPE.Injury, -healAmount);
                                Plugin.Log.LogInfo($"[RollOfTheScout] 收编后宫：{Nick(p)} 拾取 {delta} 条绳索，损伤-{healAmount * 100f:0.#}");
                            }
                            else if (delta < 0 && dropInjury > 0f)
                            {
                                int lossCount = -delta;
                                // With DropOnly off, every loss counts. With it on, a loss counts
                                // only if this id's drop signal is still inside its one-second
                                // window, or if no drop signal has been seen yet; in that second
                                // case every loss counts and a warning is logged once.
                                bool dropCounted = !ModConfig.ATacv.DropOnly.Value;
                                if (!dropCounted)
                                {
                                    if (!_atacvDropSignalSeen)
                                    {
                                        // 没任何丢弃信号 → 按旧判定（丢弃与展开使用都算）
                                        dropCounted = true;
                                        if (!_atacvDropFallbackLogged)
                                        {
                                            _atacvDropFallbackLogged = true;
                                            Plugin.Log.LogWarning("[RollOfTheScout] ATacv·心痛：未收到任何丢弃信号，「仅纯丢弃」自动退回旧判定（丢弃与展开使用都算）。");
                                        }
                                    }
                                    else if (_atacvDropSignalUntil.TryGetValue(id, out var sigUntil) && Time.time <= sigUntil)
                                    {
                                        dropCounted = true;
                                    }
                                }
                                // This count change consumes the signal whether or not it counted,
                                // so one signal covers one change.
                                _atacvDropSignalUntil.Remove(id);
                                if (!dropCounted)
                                {
                                    Plugin.Log.LogInfo($"[RollOfTheScout] 心痛：{Nick(p)} 绳索 -{lossCount}，" +
                                                       "判定为使用事件（展开 / 燃料耗尽），不计损伤。");
                                }
                                else
                                {
                                    // Harm scales with ropes lost. Example: a drop injury of 0.05
                                    // and 3 lost ropes add 0.15 injury.
                                    float harmAmount = dropInjury * lossCount;
                                    HostApi.ApplyStatus(p, CharacterAfflictions.STATUSTYPE.Injury, harmAmount);
                                    ShowToast($"【心痛】{Nick(p)} 失去了 {lossCount} 条绳索，损伤+{harmAmount * 100f:0.#}");
                                    Plugin.Log.LogInfo($"[RollOfTheScout] 心痛：{Nick(p)} 丢弃 {lossCount} 条绳索，损伤+{harmAmount * 100f:0.#}");
                                }
                            }
                        }
                    }
                }

                // ── 自挂东南枝 ──
                if (hangThreshold > 0f && hangInjury != 0f)
                {
                    // Unity object truthiness treats missing or destroyed data as not climbing.
                    bool climbing = p.data && p.data.isRopeClimbing;
                    if (!climbing)
                    {
                        _atacvHangElapsed.Remove(id);
                        _atacvHangPunished.Remove(id);
                    }
                    else
                    {
                        // Time on the rope accumulates per id while climbing continues; any frame
                        // off the rope clears both the time and the punished mark.
                        _atacvHangElapsed.TryGetValue(id, out var elapsed);
                        elapsed += dt;
                        _atacvHangElapsed[id] = elapsed;
                        // Injury lands once per continuous climb at the threshold; staying longer
                        // adds nothing until the player lets go and climbs again.
                        if (elapsed >= hangThreshold && !_atacvHangPunished.Contains(id))
                        {
                            _atacvHangPunished.Add(id);
                            HostApi.ApplyStatus(p, CharacterAfflictions.STATUSTYPE.Injury, hangInjury);
                            ShowToast($"【自挂东南枝】{Nick(p)} 在绳索上挂了 {elapsed:0.#} 秒");
                            Plugin.Log.LogInfo($"[RollOfTheScout] 自挂东南枝：{Nick(p)} 在绳索上连续 {elapsed:0.#} 秒，损伤+{hangInjury * 100f:0.#}");
                        }
                    }
                }
            }

            // ── 沉默者 ──
            if (silenceInterval > 0f && silenceStamina > 0f)
            {
                // One timer is shared by all ATacv players. Reaching the interval resets it to 0,
                // dropping any overshoot, and checks everyone at that moment.
                _atacvSilenceTimer += dt;
                if (_atacvSilenceTimer >= silenceInterval)
                {
                    _atacvSilenceTimer = 0f;
                    foreach (var p in characters)
                    {
                        if (p == null) continue;
                        if (_ledger.GetClass(p) != ClassType.ATacv || IsDead(p)) continue;
                        // Only players who are not speaking at the check get the stamina.
                        if (IsActuallySpeaking(p)) continue;
                        HostApi.BoostExtraStamina(p, silenceStamina);
                        Plugin.Log.LogInfo($"[RollOfTheScout] 沉默者：{Nick(p)} 检测时未讲话，额外体力+{silenceStamina * 100f:0.#}");
                    }
                }
            }
        }

        /// <summary>
        /// 丢弃信号：记录 ATacv 玩家在接下来 1 秒内的绳索减少算作丢弃。
        /// </summary>
        public void OnATacvDropSignaled(CharacterItems items)
        {
            // The owner Character is looked up on the item holder itself, then on its parents,
            // then on its children.
            if (items == null) return;
            var owner = items.GetComponent<Character>();
            if (owner == null) owner = items.GetComponentInParent<Character>();
            if (owner == null) owner = items.GetComponentInChildren<Character>();
            if (owner == null) return;
            if (_ledger.GetClass(owner) != ClassType.ATacv) return;
            string id = _ledger.IdOf(owner);
            if (string.IsNullOrEmpty(id)) return;
            // Records that signals exist at all, which takes TickATacv out of its fallback, and
            // opens a one-second window for this id.
            _atacvDropSignalSeen = true;
            _atacvDropSignalUntil[id] = Time.time + 1f;
        }

        // ═══════════════════════════════════════════════════
        //  带妻出行：啥子装出行 —— ATacv 外观个性化
        // ═══════════════════════════════════════════════════

        private void EnsureATacvCosmetics(List<Character> characters)
        {
            if (!ModConfig.General.Enabled.Value) return;
            if (!ModConfig.ATacv.CosmeticEnabled.Value) return;
            if (!_ledger.HasClassInRoom(ClassType.ATacv)) return;

            float now = Time.time;
            foreach (var p in characters)
            {
                if (p == null || _ledger.GetClass(p) != ClassType.ATacv) continue;
                string id = _ledger.IdOf(p);
                // Ids marked failed are skipped for good; the rest wait until their scheduled
                // check time.
                if (string.IsNullOrEmpty(id) || _atacvCosmeticFailed.Contains(id)) continue;
                if (_atacvCosmeticCheckAt.TryGetValue(id, out var nextAt) && now < nextAt) continue;
                if (p.data == null) continue;
                // The regular recheck is scheduled before applying, so every outcome has a next
                // time; the retry branch shortens it to 0.2 s.
                _atacvCosmeticCheckAt[id] = now + AtacvCosmeticCheckInterval;

                // A positive result marks the id done and a negative one marks it failed with no
                // more tries. Zero is treated as not ready and retried.
                int result = ApplyATacvCosmetics(p, id);
                if (result > 0)
                {
                    _atacvCosmeticDone.Add(id);
                    _atacvCosmeticAttempts.Remove(id);
                }
                else if (result < 0)
                {
                    _atacvCosmeticFailed.Add(id);
                    _atacvCosmeticAttempts.Remove(id);
                }
                else
                {
                    _atacvCosmeticAttempts.TryGetValue(id, out int tries);
                    tries++;
                    // Once zero results reach AtacvCosmeticMaxAttempts, the id is marked failed
                    // and the warning is logged.
                    if (tries >= AtacvCosmeticMaxAttempts)
                    {
                        _atacvCosmeticFailed.Add(id);
                        _atacvCosmeticAttempts.Remove(id);
                        Plugin.Log.LogWarning($"[RollOfTheScout] 啥子装出行：{Nick(p)} 的外观数据一直取不到" +
                                              $"（尝试 {tries} 次），已放弃。该效果只在本机可见。");
                    }
                    else
                    {
                        _atacvCosmeticAttempts[id] = tries;
                        _atacvCosmeticCheckAt[id] = now + 0.2f;
                    }
                }
            }
        }

        /// <summary>
        /// 通过反射解析原版外观数据读写方法（CharacterCustomization 的静态
        /// GetCustomizationData / SetCustomizationData），结果只解析一次并缓存。
        /// </summary>
        private static bool EnsureCosmeticDataApi()
        {
            // The resolved flag is set before searching, so a failed lookup is never repeated;
            // later calls only report whether both methods were found.
            if (_ccDataApiResolved) return _ccGetData != null && _ccSetData != null;
            _ccDataApiResolved = true;

            foreach (var m in typeof(CharacterCustomization).GetMethods(
                         BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Methods are matched by name and parameter count only; if several match, the last
                // one enumerated is kept.
                if (m.Name == "GetCustomizationData" && m.GetParameters().Length == 1)
                    _ccGetData = m;
                else if (m.Name == "SetCustomizationData" && m.GetParameters().Length == 2)
                    _ccSetData = m;
            }
            if (_ccGetData == null || _ccSetData == null)
            {
                // The missing-method warning is logged at most once.
                if (!_ccDataApiFailedLogged)
                {
                    _ccDataApiFailedLogged = true;
                    Plugin.Log.LogWarning("[RollOfTheScout] 啥子装出行：没找到原版外观数据读写方法" +
                                          "（CharacterCustomization.GetCustomizationData / SetCustomizationData），" +
                                          "该效果不可用。");
                }
                return false;
            }
            return true;
        }
    }
}
