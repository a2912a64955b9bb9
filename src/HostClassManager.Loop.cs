/*
 * Runs the host-side per-frame logic for each player class. TickTimers adds Time.deltaTime to a
 * set of separate float timers. When a timer reaches its configured interval, it resets to zero
 * and applies that class's effect to each matching character, using _ledger to look up class and
 * id. Most effects go through HostApi calls such as ApplyStatus and BoostExtraStamina, where a
 * negative amount lowers a value. After the timed blocks, event-style checks run on every call.
 * The remaining helpers keep per-id state across calls: injury snapshots for the Saint and curse
 * records for MilesSoul, with the MilesSoul checks reading map biome state.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using ExitGames.Client.Photon;
using HarmonyLib;
using Peak.Afflictions;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Zorro.Core;

namespace RollOfTheScout;

// 主发起端逐帧联动：各职业的周期计时与事件型检测。
public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
{

    /// <summary>
    /// Must run once per frame, because every timer adds this frame's deltaTime. A second call in
    /// the same frame would make each interval pass twice as fast. Each block sets its timer back
    /// to zero instead of subtracting the interval, so any overshoot is dropped and an effect fires
    /// at most once per call. For example, with a 10 s interval and 0.016 s frames, the timer
    /// reaches about 10.0 on some frame, fires once and restarts from 0.
    /// </summary>
    private void TickTimers(List<Character> characters)
    {
        // Read once, so every block in this call advances by the same amount.
        float dt = Time.deltaTime;

        // --- 探险家 ---
        if (_ledger.HasClassInRoom(ClassType.Explorer))
        {
            // This Explorer step is not timed: it runs on every call. Characters whose ledger id
            // is null or empty are skipped before TryUnbroken.
            foreach (var c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.Explorer) continue;
                var id = _ledger.IdOf(c);
                if (string.IsNullOrEmpty(id)) continue;
                TryUnbroken(c, id);
            }
        }

        // 高代谢（周期饥饿）
        _explorerHungerTimer += dt;
        // Mathf.Max clamps the interval to at least one second. A config of zero or below does not
        // turn the effect off; it makes it fire every second (0 becomes 1 s).
        float hungerInterval = Mathf.Max(1f, ModConfig.Explorer.HungerIntervalSeconds.Value);
        if (_explorerHungerTimer >= hungerInterval)
        {
            // The timer resets even when the hunger amount is zero or negative, or no Explorer is
            // present, so a full interval must pass before the next check.
            _explorerHungerTimer = 0f;
            var hunger = ModConfig.Explorer.HungerPerTick.Value;
            if (hunger > 0f && _ledger.HasClassInRoom(ClassType.Explorer))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Explorer) continue;
                    if (IsDead(c)) continue;
                    // The positive amount raises Hunger on each living Explorer.
                    HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Hunger, hunger);
                }
            }
        }

        // 高代谢（周期加速）
        _explorerSprintTimer += dt;
        float sprintInterval = Mathf.Max(1f, ModConfig.Explorer.SprintIntervalSeconds.Value);
        if (_explorerSprintTimer >= sprintInterval)
        {
            // The sprint cycle has its own timer and interval, independent of the hunger cycle
            // above, so the two can fire on different frames.
            _explorerSprintTimer = 0f;
            if (_ledger.HasClassInRoom(ClassType.Explorer))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Explorer) continue;
                    if (IsDead(c)) continue;
                    GrantSprint(c, "高代谢", true, -1f);
                }
            }
        }

        // --- 领袖 ---
        _inspireTimer += dt;
        // The same one-second floor applies here, so this effect cannot be turned off through the
        // interval.
        float inspireInterval = Mathf.Max(1f, ModConfig.Leader.InspireIntervalSeconds.Value);
        if (_inspireTimer >= inspireInterval)
        {
            _inspireTimer = 0f;
            if (_ledger.HasClassInRoom(ClassType.Leader))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Leader) continue;
                    // No dead-player check is made at this level; each Leader is passed to
                    // DoInspire.
                    DoInspire(c);
                }
            }
        }

        // This timer has its own interval. Unlike the block above, this loop runs without a
        // HasClassInRoom check and filters each character by class instead.
        _inspireDrowsyTimer += dt;
        float drowsyInterval = Mathf.Max(1f, ModConfig.Leader.InspireDrowsyIntervalSeconds.Value);
        if (_inspireDrowsyTimer >= drowsyInterval)
        {
            _inspireDrowsyTimer = 0f;
            foreach (var c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.Leader) continue;
                DoInspireDrowsy(c);
            }
        }

        // --- 后勤 ---
        _airdropTimer += dt;
        // The airdrop interval is also floored at one second. Every Logistician, dead or alive at
        // this level, is passed to DoAirdrop.
        float airdropInterval = Mathf.Max(1f, ModConfig.Logistician.AirdropIntervalSeconds.Value);
        if (_airdropTimer >= airdropInterval)
        {
            _airdropTimer = 0f;
            foreach (var c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.Logistician) continue;
                DoAirdrop(c);
            }
        }

        // --- 医生 ---
        _poisonTimer += dt;
        // Both Doctor intervals are floored at 0.5 s rather than 1 s, so they can fire twice as
        // often as the other floored timers.
        float poisonInterval = Mathf.Max(0.5f, ModConfig.Doctor.PoisonReduceInterval.Value);
        if (_poisonTimer >= poisonInterval)
        {
            _poisonTimer = 0f;
            if (_ledger.HasClassInRoom(ClassType.Doctor))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Doctor) continue;
                    DoPoisonReduce(c);
                }
            }
        }

        _nursingTimer += dt;
        // Nursing keeps its own timer, so poison reduction and nursing can fire on different
        // frames even if both are set to the same interval.
        float nursingInterval = Mathf.Max(0.5f, ModConfig.Doctor.NursingInterval.Value);
        if (_nursingTimer >= nursingInterval)
        {
            _nursingTimer = 0f;
            if (_ledger.HasClassInRoom(ClassType.Doctor))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Doctor) continue;
                    DoNursing(c);
                }
            }
        }

        // --- 潘多拉·希瓦尔 ---
        _pandoraTimer += dt;
        // Pandora's box runs only for living Pandora players, once per floored interval.
        float pandoraInterval = Mathf.Max(1f, ModConfig.Pandora.BoxIntervalSeconds.Value);
        if (_pandoraTimer >= pandoraInterval)
        {
            _pandoraTimer = 0f;
            if (_ledger.HasClassInRoom(ClassType.Pandora))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Pandora) continue;
                    if (IsDead(c)) continue;
                    DoPandora(c);
                }
            }
        }

        _pandoraCurseTimer += dt;
        float curseInterval = Mathf.Max(1f, ModConfig.Pandora.CurseIntervalSeconds.Value);
        if (_pandoraCurseTimer >= curseInterval)
        {
            _pandoraCurseTimer = 0f;
            // Curse is added only when the configured amount is positive. The log line runs
            // whenever that holds, even if no living Pandora player was found and the count is
            // zero.
            var curseAmount = ModConfig.Pandora.CurseAmount.Value;
            if (curseAmount > 0f)
            {
                int cursedCount = 0;
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Pandora) continue;
                    if (IsDead(c)) continue;
                    HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Curse, curseAmount);
                    cursedCount++;
                }
                // Amounts are logged times 100, so 0.05 shows as 5.
                Plugin.Log.LogInfo($"[RollOfTheScout] 潘多拉：为 {cursedCount} 名潘多拉之子自身叠加诅咒 {curseAmount * 100f:0.#} 点。");
            }
        }

        // --- 死灵法师 ---
        _necSkeletonStaminaTimer += dt;
        // The Necromancer blocks differ from the floored ones. An interval of zero or below turns
        // the effect off, and the timer is held at zero. Re-enabling therefore starts a full fresh
        // interval instead of firing at once.
        float necSkeletonStaminaInt = ModConfig.Necromancer.SkeletonStaminaIntervalSeconds.Value;
        if (necSkeletonStaminaInt <= 0f)
        {
            // 间隔 ≤0 视为关闭，计时清零
            _necSkeletonStaminaTimer = 0f;
        }
        else if (_necSkeletonStaminaTimer >= necSkeletonStaminaInt)
        {
            _necSkeletonStaminaTimer = 0f;
            int skelCount = CountSkeletonPlayers(characters);
            float bonusPer = ModConfig.Necromancer.SkeletonStaminaPer.Value;
            if (skelCount > 0 && bonusPer != 0f)
            {
                // The bonus grows with the number of skeleton players. For example, 0.02 per
                // skeleton × 3 skeletons = 0.06, logged as +6.
                float bonus = bonusPer * skelCount;
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Necromancer) continue;
                    if (IsDead(c)) continue;
                    HostApi.BoostExtraStamina(c, bonus);
                }
                Plugin.Log.LogInfo($"[RollOfTheScout] 亡灵：场上 {skelCount} 名骷髅玩家，为死灵法师各 +{bonus * 100f:0.#} 额外体力。");
            }
        }

        _necSkeletonCurseTimer += dt;
        float necSkeletonCurseInt = ModConfig.Necromancer.SkeletonCurseIntervalSeconds.Value;
        if (necSkeletonCurseInt <= 0f)
        {
            _necSkeletonCurseTimer = 0f;
        }
        else if (_necSkeletonCurseTimer >= necSkeletonCurseInt)
        {
            _necSkeletonCurseTimer = 0f;
            int skelCount = CountSkeletonPlayers(characters);
            float cursePer = ModConfig.Necromancer.SkeletonCursePer.Value;
            if (skelCount > 0 && cursePer != 0f)
            {
                // The per-skeleton value may be negative. The log format prints its sign, so −0.01
                // × 4 = −0.04 is logged as -4.
                float curseDelta = cursePer * skelCount;
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Necromancer) continue;
                    if (IsDead(c)) continue;
                    HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Curse, curseDelta);
                }
                Plugin.Log.LogInfo($"[RollOfTheScout] 亡灵：场上 {skelCount} 名骷髅玩家，为死灵法师各 {curseDelta * 100f:+0.#;-0.#;0} 诅咒。");
            }
        }

        _necAuraTimer += dt;
        float necAuraInt = ModConfig.Necromancer.AuraIntervalSeconds.Value;
        if (necAuraInt <= 0f)
        {
            _necAuraTimer = 0f;
        }
        else if (_necAuraTimer >= necAuraInt)
        {
            _necAuraTimer = 0f;
            // The aura timer follows the same rule of zero or below meaning off. The aura runs
            // only when a Necromancer is in the room.
            if (_ledger.HasClassInRoom(ClassType.Necromancer))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Necromancer) continue;
                    if (IsDead(c)) continue;
                    DoNecromancerAura(c);
                }
            }
        }

        _necAuraInvincibleTimer += dt;
        // Invincibility has its own timer and interval, separate from the aura's, so the two can
        // be tuned or turned off one by one.
        float necInvInt = ModConfig.Necromancer.AuraSkeletonInvincibleIntervalSeconds.Value;
        if (necInvInt <= 0f)
        {
            _necAuraInvincibleTimer = 0f;
        }
        else if (_necAuraInvincibleTimer >= necInvInt)
        {
            _necAuraInvincibleTimer = 0f;
            if (_ledger.HasClassInRoom(ClassType.Necromancer))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Necromancer) continue;
                    if (IsDead(c)) continue;
                    GrantNecromancerAuraInvincibility(c);
                }
            }
        }

        // --- 野蛮人 ---
        _savageCleanseTimer += dt;
        // The cleanse interval is floored at one second. The block does nothing when neither
        // cleanse amount is positive.
        var savageCleanseInterval = Mathf.Max(1f, ModConfig.Savage.CleanseIntervalSeconds.Value);
        if (_savageCleanseTimer >= savageCleanseInterval)
        {
            _savageCleanseTimer = 0f;
            float cleansePoison = ModConfig.Savage.CleansePoison.Value;
            float cleanseSpores = ModConfig.Savage.CleanseSpores.Value;
            if (cleansePoison > 0f || cleanseSpores > 0f)
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Savage) continue;
                    if (IsDead(c)) continue;
                    // Only a positive config value becomes a reduction. A zero or negative setting
                    // is sent as 0, so ApplyStatusPair never raises Poison or Spores here.
                    float poisonDelta = cleansePoison > 0f ? -cleansePoison : 0f;
                    float sporesDelta = cleanseSpores > 0f ? -cleanseSpores : 0f;
                    HostApi.ApplyStatusPair(
                        c,
                        CharacterAfflictions.STATUSTYPE.Poison,
                        poisonDelta,
                        CharacterAfflictions.STATUSTYPE.Spores,
                        sporesDelta);
                }
            }
        }

        _savageBananaTimer += dt;
        var savageBananaInterval = Mathf.Max(1f, ModConfig.Savage.BananaIntervalSeconds.Value);
        if (_savageBananaTimer >= savageBananaInterval)
        {
            _savageBananaTimer = 0f;
            // The count is clamped to at least zero. A zero count, an empty item name or no Savage
            // in the room skips the grant for this interval.
            var savageCount = Mathf.Max(0, ModConfig.Savage.BananaCount.Value);
            var savageItem = ModConfig.Savage.BananaItem.Value;
            if (savageCount > 0 && !string.IsNullOrEmpty(savageItem) && _ledger.HasClassInRoom(ClassType.Savage))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Savage) continue;
                    if (IsDead(c)) continue;
                    GrantSavageBananas(c, savageItem, savageCount);
                }
            }
        }

        // --- M ---
        _mDrainTimer += dt;
        // Both settings must be positive for this block to run. The timer keeps growing while
        // either one is not, so once both turn positive the block can fire on the very first
        // frame.
        var drainInterval = ModConfig.M.CleanIntervalSeconds.Value;
        var drainDeduct = ModConfig.M.CleanDeduct.Value;
        if (drainInterval > 0f && drainDeduct > 0f && _mDrainTimer >= drainInterval)
        {
            _mDrainTimer = 0f;
            foreach (var c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.M) continue;
                if (IsDead(c)) continue;
                // Only players who have none of the statuses in SufferTypes lose extra stamina.
                // Anyone who has at least one of them is left alone.
                if (HasAnyStatus(c, SufferTypes)) continue;
                HostApi.BoostExtraStamina(c, -drainDeduct);
                Plugin.Log.LogInfo($"[RollOfTheScout] 享受：{Nick(c)} 检测时无任何特定负面状态，额外体力-{drainDeduct * 100f:0.#}");
            }
        }

        _mToleranceTimer += dt;
        var tolInterval = ModConfig.M.ToleranceIntervalSeconds.Value;
        var tolReduce = ModConfig.M.ToleranceReduce.Value;
        // This also needs the enable flag. As with the drain block, the timer keeps growing while
        // the block is switched off.
        if (ModConfig.M.ToleranceEnabled.Value && tolInterval > 0f && tolReduce > 0f && _mToleranceTimer >= tolInterval)
        {
            _mToleranceTimer = 0f;
            foreach (var c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.M) continue;
                if (IsDead(c)) continue;
                // Each type in ToleranceTypes is lowered by tolReduce. Thorns goes through
                // TrySubtractStatusLocalOnly, and every other type goes through ApplyStatus with
                // the amount negated.
                foreach (var t in ToleranceTypes)
                {
                    if (t == CharacterAfflictions.STATUSTYPE.Thorns)
                    {
                        HostApi.TrySubtractStatusLocalOnly(c, t, tolReduce);
                    }
                    else
                    {
                        HostApi.ApplyStatus(c, t, -tolReduce);
                    }
                }
                Plugin.Log.LogInfo($"[RollOfTheScout] 耐受：{Nick(c)} 特定负面状态-{tolReduce * 100f:0.#}");
            }
        }

        // --- 侦察员 ---
        float groupR = Mathf.Max(0f, ModConfig.Scout.GroupRadius.Value);

        // The clamped group radius is shared by all five Scout calls. Each helper receives its
        // timer field by ref, so the helper itself advances and resets it. The third argument (0,
        // 1 or 2) is passed as written, with the same radius each time.
        FireScoutTierPair(characters, ref _scoutSoloTimer, ModConfig.Scout.SoloIntervalSeconds.Value, 0, groupR,
            CharacterAfflictions.STATUSTYPE.Injury, ModConfig.Scout.SoloInjury.Value,
            CharacterAfflictions.STATUSTYPE.Hunger, ModConfig.Scout.SoloHunger.Value);

        // The configured reduce values are negated here, so a positive setting lowers the status.
        FireScoutTierStatus(characters, ref _scoutPeerInjuryTimer, ModConfig.Scout.PeerInjuryIntervalSeconds.Value, 1, groupR,
            CharacterAfflictions.STATUSTYPE.Injury, -ModConfig.Scout.PeerInjuryReduce.Value);

        FireScoutTierStatus(characters, ref _scoutPeerHungerTimer, ModConfig.Scout.PeerHungerIntervalSeconds.Value, 1, groupR,
            CharacterAfflictions.STATUSTYPE.Hunger, -ModConfig.Scout.PeerHungerReduce.Value);

        FireScoutTierStatus(characters, ref _scoutAllyInjuryTimer, ModConfig.Scout.AllyInjuryIntervalSeconds.Value, 2, groupR,
            CharacterAfflictions.STATUSTYPE.Injury, -ModConfig.Scout.AllyInjuryReduce.Value);

        FireScoutTierStatus(characters, ref _scoutAllyHungerTimer, ModConfig.Scout.AllyHungerIntervalSeconds.Value, 2, groupR,
            CharacterAfflictions.STATUSTYPE.Hunger, -ModConfig.Scout.AllyHungerReduce.Value);

        // --- 街舞社舞者 ---
        _dancerDanceTimer += dt;
        var dancerInt = ModConfig.Dancer.FrenzyIntervalSeconds.Value;
        // An interval of zero or below turns the Dancer effect off. The timer still keeps growing
        // in the meantime.
        if (dancerInt > 0f && _dancerDanceTimer >= dancerInt)
        {
            _dancerDanceTimer = 0f;
            if (_ledger.HasClassInRoom(ClassType.Dancer))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Dancer) continue;
                    if (IsDead(c)) continue;
                    ForceBackflip(c, "狂热舞者");
                }
            }
        }

        // --- 待皓·Veltavan ---
        _veltavanVoiceTimer += dt;
        var veltavanVoiceInt = ModConfig.Veltavan.VoiceIntervalSeconds.Value;
        // Stamina is added only for Veltavan players who are alive and currently speaking, checked
        // once at the moment the interval ends.
        if (veltavanVoiceInt > 0f && _veltavanVoiceTimer >= veltavanVoiceInt)
        {
            _veltavanVoiceTimer = 0f;
            float voiceStamina = ModConfig.Veltavan.VoiceStamina.Value;
            if (voiceStamina > 0f)
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Veltavan) continue;
                    if (IsDead(c)) continue;
                    // 只对正在讲话的玩家加
                    if (!IsActuallySpeaking(c)) continue;
                    HostApi.BoostExtraStamina(c, voiceStamina);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 喂喂喂：{Nick(c)} 正在讲话，+{voiceStamina * 100f:0.#} 额外体力。");
                }
            }
        }

        _veltavanSlipTimer += dt;
        var veltavanSlipInt = ModConfig.Veltavan.SlipIntervalSeconds.Value;
        // The slip uses the same forced backflip as the Dancer block, with its own label and
        // interval.
        if (veltavanSlipInt > 0f && _veltavanSlipTimer >= veltavanSlipInt)
        {
            _veltavanSlipTimer = 0f;
            if (_ledger.HasClassInRoom(ClassType.Veltavan))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Veltavan) continue;
                    if (IsDead(c)) continue;
                    ForceBackflip(c, "脚滑");
                }
            }
        }

        _veltavanEggTimer += dt;
        var veltavanEggInt = ModConfig.Veltavan.ProductionEggIntervalSeconds.Value;
        if (veltavanEggInt > 0f && _veltavanEggTimer >= veltavanEggInt)
        {
            _veltavanEggTimer = 0f;
            var eggItem = ModConfig.Veltavan.ProductionItem.Value;
            // The egg grant needs a non-empty item name and a Veltavan in the room.
            if (!string.IsNullOrEmpty(eggItem) && _ledger.HasClassInRoom(ClassType.Veltavan))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Veltavan) continue;
                    if (IsDead(c)) continue;
                    GrantVeltavanEgg(c, eggItem);
                }
            }
        }

        _veltavanEggStaminaTimer += dt;
        var veltavanEggStaminaInt = ModConfig.Veltavan.ProductionStaminaIntervalSeconds.Value;
        if (veltavanEggStaminaInt > 0f && _veltavanEggStaminaTimer >= veltavanEggStaminaInt)
        {
            _veltavanEggStaminaTimer = 0f;
            float prodStamina = ModConfig.Veltavan.ProductionStamina.Value;
            var prodItem = ModConfig.Veltavan.ProductionItem.Value;
            // This block reads the same ProductionItem setting as the egg grant. A player gets
            // stamina only while that item is in their inventory when the interval ends.
            if (prodStamina > 0f && !string.IsNullOrEmpty(prodItem))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Veltavan) continue;
                    if (IsDead(c)) continue;
                    if (!HasItemInInventory(c, prodItem)) continue;
                    HostApi.BoostExtraStamina(c, prodStamina);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 生产：{Nick(c)} 物品栏中有{prodItem}，+{prodStamina * 100f:0.#} 额外体力。");
                }
            }
        }

        _veltavanAllSameTimer += dt;
        var veltavanAllSameInt = ModConfig.Veltavan.AllSameIntervalSeconds.Value;
        if (veltavanAllSameInt > 0f && _veltavanAllSameTimer >= veltavanAllSameInt)
        {
            _veltavanAllSameTimer = 0f;
            float reducePer = ModConfig.Veltavan.AllSameInjuryReduce.Value;
            float allSameR = ModConfig.Veltavan.AllSameRadius.Value;
            // Both the per-player reduction and the radius must be positive. Players with no other
            // Veltavan in range get nothing and are not logged.
            if (reducePer > 0f && allSameR > 0f && _ledger.HasClassInRoom(ClassType.Veltavan))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Veltavan) continue;
                    if (IsDead(c)) continue;
                    // The reduction scales with nearby Veltavan players. For example, 0.05 × 2
                    // others = 0.1 less injury, logged as 10.
                    int others = CountOtherVeltavanInRadius(c, allSameR);
                    if (others > 0)
                    {
                        float totalReduce = reducePer * others;
                        HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Injury, -totalReduce);
                        Plugin.Log.LogInfo($"[RollOfTheScout] 我们全都是：{Nick(c)} 半径 {allSameR:0.#} 米内有 {others} 名其他待皓，" +
                                           $"-{totalReduce * 100f:0.#} 损伤。");
                    }
                }
            }
        }

        // --- 圣人 ---
        _saintTeachTimer += dt;
        // Saint teaching uses the one-second floor and runs only for living Saints.
        float saintTeachInt = Mathf.Max(1f, ModConfig.Saint.TeachIntervalSeconds.Value);
        if (_saintTeachTimer >= saintTeachInt)
        {
            _saintTeachTimer = 0f;
            if (_ledger.HasClassInRoom(ClassType.Saint))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Saint) continue;
                    if (IsDead(c)) continue;
                    DoSaintTeach(c);
                }
            }
        }

        _saintPerfectionTimer += dt;
        float saintPerfInt = Mathf.Max(1f, ModConfig.Saint.PerfectionIntervalSeconds.Value);
        if (_saintPerfectionTimer >= saintPerfInt)
        {
            _saintPerfectionTimer = 0f;
            float perfStamina = ModConfig.Saint.PerfectionStamina.Value;
            // The check is for non-zero, so a negative value also applies and lowers extra
            // stamina.
            if (perfStamina != 0f)
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Saint) continue;
                    if (IsDead(c)) continue;
                    HostApi.BoostExtraStamina(c, perfStamina);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 完美主义：{Nick(c)} 额外体力+{perfStamina * 100f:0.#}");
                }
            }
        }

        _saintFallTimer += dt;
        float saintFallInt = ModConfig.Saint.FallIntervalSeconds.Value;
        // Fall detection is polled only at this interval, not every frame. An injury rise is
        // therefore seen up to one interval late, and zero or below turns it off.
        if (saintFallInt > 0f && _saintFallTimer >= saintFallInt)
        {
            _saintFallTimer = 0f;
            PollSaintFall(characters);
        }

        // --- 厨师·Master Chef（持续型）---
        _chefStoveTimer += dt;
        float chefStoveInt = ModConfig.MasterChef.StoveIntervalSeconds.Value;
        if (chefStoveInt > 0f && _chefStoveTimer >= chefStoveInt)
        {
            _chefStoveTimer = 0f;
            // At least one stove is granted per interval, even when the configured count is zero
            // or negative.
            int stoveCount = Mathf.Max(1, ModConfig.MasterChef.StoveCountPerInterval.Value);
            foreach (var c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.MasterChef) continue;
                if (IsDead(c)) continue;
                for (int i = 0; i < stoveCount; i++)
                    GrantStove(c, "自带厨具");
            }
        }

        _chefHeatTimer += dt;
        float chefHeatInt = ModConfig.MasterChef.HandWarmerIntervalSeconds.Value;
        if (chefHeatInt > 0f && _chefHeatTimer >= chefHeatInt)
        {
            _chefHeatTimer = 0f;
            float hot = ModConfig.MasterChef.HandWarmerHot.Value;
            if (hot > 0f)
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.MasterChef) continue;
                    if (IsDead(c)) continue;
                    // Heat is added only while the MasterChef is holding a stove at the moment the
                    // interval ends.
                    if (!IsHoldingStove(c)) continue;
                    HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Hot, hot);
                }
            }
        }

        // --- 厨师Cook ---
        _cookStoveTimer += dt;
        float cookStoveInt = ModConfig.Cook.StoveIntervalSeconds.Value;
        if (cookStoveInt > 0f && _cookStoveTimer >= cookStoveInt)
        {
            _cookStoveTimer = 0f;
            // The Cook uses the same at-least-one rule for stoves as the MasterChef, with its own
            // timer and label.
            int stoveCount = Mathf.Max(1, ModConfig.Cook.StoveCountPerInterval.Value);
            foreach (var c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.Cook) continue;
                if (IsDead(c)) continue;
                for (int i = 0; i < stoveCount; i++)
                    GrantStove(c, "后勤保障");
            }
        }

        _cookFoodTimer += dt;
        float cookFoodInt = ModConfig.Cook.FoodIntervalSeconds.Value;
        if (cookFoodInt > 0f && _cookFoodTimer >= cookFoodInt)
        {
            _cookFoodTimer = 0f;
            float suppR = ModConfig.Cook.SupportRadius.Value;
            foreach (var c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.Cook) continue;
                if (IsDead(c)) continue;
                // A Cook gets food only with a Logistician within SupportRadius and at least one
                // free item slot. Nothing is logged if PickRandomFood returns null or empty, or if
                // the grant fails.
                if (!HasLogisticianNearby(c, suppR)) continue;
                // 物品栏已满则本次不发放
                if (!HostApi.HasEmptyItemSlot(c))
                {
                    Plugin.Log.LogInfo($"[RollOfTheScout] 后勤保障：{Nick(c)} 的 3 个物品栏已满，本次不发放食物。");
                    continue;
                }
                var foodName = PickRandomFood();
                if (!string.IsNullOrEmpty(foodName)
                    && HostApi.GiveItemToInventorySlots(c, foodName, out _))
                {
                    Plugin.Log.LogInfo($"[RollOfTheScout] 后勤保障：{Nick(c)} 物品栏获得随机食物 {foodName}。");
                }
            }
        }

        _cookStressTimer += dt;
        float cookStressInt = ModConfig.Cook.StressIntervalSeconds.Value;
        if (cookStressInt > 0f && _cookStressTimer >= cookStressInt)
        {
            _cookStressTimer = 0f;
            float drowsyPerTick = ModConfig.Cook.StressDrowsyPerTick.Value;
            float stressR = ModConfig.Cook.StressRadius.Value;
            float hungerThr = ModConfig.Cook.StressHungerThreshold.Value;
            // Drowsy is added to a Cook only when HasHungryPlayerNearby reports a match for the
            // configured radius and hunger threshold.
            if (drowsyPerTick > 0f && _ledger.HasClassInRoom(ClassType.Cook))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Cook) continue;
                    if (IsDead(c)) continue;
                    if (!HasHungryPlayerNearby(c, stressR, hungerThr)) continue;
                    HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Drowsy, drowsyPerTick);
                }
            }
        }

        // 我全都要 · 负重达阈值时周期续发加速
        float hamSprintInt = ModConfig.Hamster.SprintIntervalSeconds.Value;
        // This block uses no shared timer. Each Hamster player is held back by their own expiry
        // time in _hamsterSprintGuardUntil, keyed by ledger id and set to Time.time plus the
        // interval floored at one second. An interval of zero or below turns it off.
        if (hamSprintInt > 0f)
        {
            float hamTh = ModConfig.Hamster.WeightThreshold.Value;
            float hamSprC = Mathf.Max(1f, hamSprintInt);
            foreach (var c in characters)
            {
                if (_ledger.GetClass(c) != ClassType.Hamster) continue;
                if (IsDead(c)) continue;
                float w = HostApi.GetStatus(c, CharacterAfflictions.STATUSTYPE.Weight);
                // The 0.0125 margin lets weight just under the threshold count. With a threshold
                // of 0.5, a weight of 0.49 gives 0.5025 and passes, while 0.48 gives 0.4925 and is
                // skipped.
                if (w + 0.0125f < hamTh) continue;
                string hid = _ledger.IdOf(c);
                if (string.IsNullOrEmpty(hid)) continue;
                if (_hamsterSprintGuardUntil.TryGetValue(hid, out float until) && Time.time < until) continue;
                // A player who already has the FasterBoi affliction is skipped. The guard is
                // written only after every check passes, so a skipped player is checked again next
                // frame.
                if (HasAffliction(c, Affliction.AfflictionType.FasterBoi)) continue;

                _hamsterSprintGuardUntil[hid] = Time.time + hamSprC;
                GrantSprint(c, "我全都要", true,
                    ModConfig.Hamster.SprintDrowsyClearAmount.Value);
                Plugin.Log.LogInfo($"[RollOfTheScout] 我全都要：{Nick(c)} 负重 {w * 100f:0.#} ≥ {hamTh * 100f:0.#}，续发一次加速。");
            }
        }

        // 我全都要 · 负重达阈值时周期额外体力
        _hamsterExtraTimer += dt;
        float hamExtraInt = ModConfig.Hamster.ExtraStaminaIntervalSeconds.Value;
        // Same weight test as the sprint block, but on one shared timer. The check is for
        // non-zero, so a negative amount lowers extra stamina.
        if (hamExtraInt > 0f && _hamsterExtraTimer >= hamExtraInt)
        {
            _hamsterExtraTimer = 0f;
            float hamTh = ModConfig.Hamster.WeightThreshold.Value;
            float es = ModConfig.Hamster.ExtraStamina.Value;
            if (es != 0f && _ledger.HasClassInRoom(ClassType.Hamster))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Hamster) continue;
                    if (IsDead(c)) continue;
                    float w = HostApi.GetStatus(c, CharacterAfflictions.STATUSTYPE.Weight);
                    if (w + 0.0125f < hamTh) continue;
                    HostApi.BoostExtraStamina(c, es);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 我全都要：{Nick(c)} 负重 {w * 100f:0.#} ≥ {hamTh * 100f:0.#}，额外体力+{es * 100f:0.#}。");
                }
            }
        }

        // --- 消防员 ---
        _firefighterHealTimer += dt;
        float fireHealInt = ModConfig.Firefighter.WarmIntervalSeconds.Value;
        // An interval of zero or below turns the Firefighter effect off, and the warm-shoulder
        // step runs only for living Firefighters.
        if (fireHealInt > 0f && _firefighterHealTimer >= fireHealInt)
        {
            _firefighterHealTimer = 0f;
            if (_ledger.HasClassInRoom(ClassType.Firefighter))
            {
                foreach (var c in characters)
                {
                    if (_ledger.GetClass(c) != ClassType.Firefighter) continue;
                    if (IsDead(c)) continue;
                    DoFirefighterWarmShoulder(c);
                }
            }
        }

        // --- 事件型（按玩家状态变化触发） ---

        PollDownedTransitions(characters);
        // These helpers run on every call, regardless of any timer, after PollDownedTransitions
        // and in the order listed.
        TickRescue(characters);
        TickLoneWolf(characters);
        TickGunnerCannon(characters);
        TickBand(characters);
        TickAstronaut(characters);
        TickLangwang(characters);
        TickProgrammer(characters);
        TickATacv(characters);

    }

    /// <summary>
    /// Applies the Saint's configured stamina and drowsiness changes to everyone else within the
    /// teach radius, each change applied only if it is non-zero.
    /// </summary>
    private void DoSaintTeach(Character saint)
    {
        float deltaStamina = ModConfig.Saint.TeachStamina.Value;
        float deltaDrowsy = ModConfig.Saint.TeachDrowsy.Value;
        // Nothing is done, not even the radius query, when both changes are zero.
        if (deltaStamina == 0f && deltaDrowsy == 0f) return;
        float r = Mathf.Max(0f, ModConfig.Saint.TeachRadius.Value);
        // The radius is clamped to zero or above. The returned list may hold null entries, the
        // Saint and dead players, and the loop below skips all three.
        var list = HostApi.GetCharactersInRadius(saint.Center, r);
        int count = 0;
        foreach (var target in list)
        {
            if (target == null) continue;
            if (target == saint) continue;
            if (IsDead(target)) continue;
            if (deltaStamina != 0f)
                HostApi.BoostExtraStamina(target, deltaStamina);
            if (deltaDrowsy != 0f)
                HostApi.ApplyStatus(target, CharacterAfflictions.STATUSTYPE.Drowsy, deltaDrowsy);
            count++;
        }
        // A log line is written only when at least one player was affected.
        if (count > 0)
            Plugin.Log.LogInfo($"[RollOfTheScout] 教诲：{Nick(saint)} 对半径 {r:0.#} 米内的 {count} 名玩家 " +
                               $"额外体力+{deltaStamina * 100f:0.#}、困倦+{deltaDrowsy * 100f:0.#}");
    }

    /// <summary>
    /// Adds extra injury to a Saint whenever their injury has risen since the last poll. It keeps
    /// the last seen value per id in _saintFallSnapshot, and a Saint with no ledger id is never
    /// tracked.
    /// </summary>
    private void PollSaintFall(List<Character> characters)
    {
        float delta = ModConfig.Saint.FallInjury.Value;
        if (delta == 0f) return;
        foreach (var c in characters)
        {
            if (_ledger.GetClass(c) != ClassType.Saint) continue;
            var id = _ledger.IdOf(c);
            if (string.IsNullOrEmpty(id)) continue;
            float now = HostApi.GetStatus(c, CharacterAfflictions.STATUSTYPE.Injury);
            if (IsDead(c))
            {
                // 死亡期间只刷新快照，不追加损伤
                _saintFallSnapshot[id] = now;
                continue;
            }
            // On the first sighting, only a baseline is stored, so injury the Saint already had
            // never triggers the penalty.
            if (!_saintFallSnapshot.TryGetValue(id, out float previous))
            {
                _saintFallSnapshot[id] = now;
                continue;
            }
            // A rise counts only if it exceeds StatusPresenceEpsilon. For example, previous 0.2,
            // now 0.3 and a delta of 0.1: extra injury is applied and the snapshot becomes 0.4.
            if (now - previous > StatusPresenceEpsilon)
            {
                HostApi.ApplyStatus(c, CharacterAfflictions.STATUSTYPE.Injury, delta);
                // The snapshot already includes the injury just added, capped at 1. The next poll
                // then does not read the mod's own addition as a new hit and fire again.
                _saintFallSnapshot[id] = Mathf.Min(now + delta, 1f);
                Plugin.Log.LogInfo($"[RollOfTheScout] 跌落神坛：{Nick(c)} 受到损伤（{previous * 100f:0.#} → {now * 100f:0.#}），" +
                                   $"追加损伤+{delta * 100f:0.#}");
            }
            else
            {
                // Drops and rises within epsilon move the baseline too, so after healing the next
                // rise is measured from the lower value.
                _saintFallSnapshot[id] = now;
            }
        }
    }

    // 圣人「超越」：TranscendentEnabled 开 且 角色为圣人。
    private bool IsTranscendent(Character character)
    {
        if (!ModConfig.Saint.TranscendentEnabled.Value) return false;
        if (character == null) return false;
        // False for null, and for everyone whenever the Transcendent setting is off; otherwise
        // true only for Saints.
        return _ledger.GetClass(character) == ClassType.Saint;
    }

    // 挑战者：TopPlayerPandoraImmune 开时免疫潘多拉诅咒。
    private bool IsChallengerPandoraImmune(Character character)
    {
        if (character == null) return false;
        if (_ledger.GetClass(character) != ClassType.Challenger) return false;
        // The class is checked before the config, so a non-Challenger is never immune, whatever
        // the setting.
        return ModConfig.Challenger.TopPlayerPandoraImmune.Value;
    }

    // Miles魂：PandoraImmune 开时免疫潘多拉诅咒。
    private bool IsMilesPandoraImmune(Character character)
    {
        if (character == null) return false;
        if (_ledger.GetClass(character) != ClassType.MilesSoul) return false;
        return ModConfig.MilesSoul.PandoraImmune.Value;
    }

    // 判定「是否虚空」：VoidBiome 自己的信号优先，当前生物群系兜底。
    private static bool MilesNoCurseLevel()
    {
        // Each source is read in its own try block. If the VoidBiome flag throws, the check falls
        // back to the current biome, and any failure there returns false.
        try
        {
            if (Peak.VoidBiome.VoidBiomeActive) return true;
        }
        catch { }
        try
        {
            MapHandler mh = Singleton<MapHandler>.Instance;
            return mh != null && mh.GetCurrentBiome() == Biome.BiomeType.Void;
        }
        catch { return false; }
    }

    // 判定「是不是沙滩以后」：当前生物群系不是海滩。
    public static bool MilesPastBeach()
    {
        try
        {
            // Returns false when there is no MapHandler or the lookup throws, so an unknown state
            // is treated as still on the Shore. Any biome other than Shore returns true, including
            // Void.
            MapHandler mh = Singleton<MapHandler>.Instance;
            if (mh == null) return false;
            return mh.GetCurrentBiome() != Biome.BiomeType.Shore;
        }
        catch { return false; }
    }

    /// <summary>
    /// Stores a curse value for the character's ledger id, clamped to 0–1 (1.3 becomes 1, −0.2
    /// becomes 0). It then clears the per-id fix state, so that state starts over for the new
    /// record. A null character or missing id changes nothing.
    /// </summary>
    private void RecordMilesCurse(Character character, float value)
    {
        if (character == null) return;
        var id = _ledger.IdOf(character);
        if (string.IsNullOrEmpty(id)) return;
        _milesCurseRecord[id] = Mathf.Clamp01(value);
        ResetMilesCurseFixState(id);
    }

    /// <summary>
    /// Clears both the next-attempt entry and the attempt count for this id, so the two never get
    /// out of step with each other.
    /// </summary>
    private void ResetMilesCurseFixState(string id)
    {
        if (string.IsNullOrEmpty(id)) return;
        _milesCurseFixNext.Remove(id);
        _milesCurseFixTries.Remove(id);
    }
}
