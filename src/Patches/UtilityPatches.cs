/*
 * Four Harmony hooks. ProgrammerOverflowPatch rewrites the extra-stamina amount being added so the
 * total wraps around a configured limit, and unlike the others it has no master-client check.
 * CarryReleaseWatchdogPatch runs on the host after a CharacterCarrying method and looks for carry
 * links that should have ended. When such a link persists for ConfirmSeconds, it broadcasts
 * RPCA_Drop to all clients, keeping first-seen times per view ID in a static dictionary.
 * ATacvDropPatch forwards a CharacterItems call to the manager, and PerkBackflipFailPatch turns a
 * successful backflip emote into a failure for characters with the stiffLimb perk.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using HarmonyLib;
using Zorro.Core;

namespace RollOfTheScout.Patches
{
    // ==========================================================
    //  程序员 · 溢出：额外体力超过上限时按上限取模回绕
    // ==========================================================

    public static class ProgrammerOverflowPatch
    {
        /// <summary>
        /// add is taken by ref, so this prefix changes the amount the original applies. Example
        /// with OverflowLimit 100: limit is 1. With current 0.8 and add 0.5, total is 1.3,
        /// Mathf.Repeat gives 0.3, and add becomes 0.3 - 0.8 = -0.5, so if the original adds it to
        /// extraStamina the result is 0.3.
        /// </summary>
        public static void Prefix(Character __instance, ref float add)
        {
            try
            {
                // Only positive additions are wrapped; zero and negative amounts pass through
                // untouched.
                if (__instance == null || add <= 0f) return;
                if (!ModConfig.Programmer.OverflowEnabled.Value) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return;
                if (manager.GetClassOf(__instance) != ClassType.Programmer) return;

                float limit = ModConfig.Programmer.OverflowLimit.Value / 100f;
                // A limit of zero or below turns wrapping off, which also keeps a zero length away
                // from Mathf.Repeat.
                if (limit <= 0f) return;

                float current = __instance.data != null ? __instance.data.extraStamina : 0f;
                float total = current + add;
                // A total exactly equal to the limit is kept, not wrapped to zero.
                if (total <= limit) return;
                add = Mathf.Repeat(total, limit) - current;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 程序员·溢出处理额外体力时异常：{ex.Message}");
            }
        }
    }

    // ==========================================================
    //  背人状态自愈：残留的背人 / 被背状态持续一段时间后由主机广播放下
    // ==========================================================

    public static class CarryReleaseWatchdogPatch
    {
        /// <summary>
        /// A stale state must still be seen at least this many seconds after it is first recorded
        /// before a drop is sent, so a state that clears itself within half a second is never
        /// forced.
        /// </summary>
        private const float ConfirmSeconds = 0.5f;
        /// <summary>
        /// Maps the character's view ID to the Time.time when its stale state was first seen or
        /// last acted on. Entries are removed as soon as the state is no longer stale.
        /// </summary>
        private static readonly Dictionary<int, float> SinceSeen = new Dictionary<int, float>();
        /// <summary>
        /// Field accessor for the character field of CharacterCarrying, resolved once on first use.
        /// _characterRefResolved stops further attempts even when resolution failed.
        /// </summary>
        private static AccessTools.FieldRef<CharacterCarrying, Character> _characterRef;
        private static bool _characterRefResolved;

        /// <summary>
        /// Uses the reflected field first and falls back to GetComponent&lt;Character&gt; when the
        /// accessor is missing, throws or returns null.
        /// </summary>
        private static Character GetCharacter(CharacterCarrying carrying)
        {
            if (!_characterRefResolved)
            {
                _characterRefResolved = true;
                try
                {
                    _characterRef = AccessTools.FieldRefAccess<CharacterCarrying, Character>("character");
                }
                catch
                {
                    _characterRef = null;
                }
            }
            if (_characterRef != null)
            {
                try
                {
                    Character character = _characterRef(carrying);
                    if (character != null) return character;
                }
                catch
                {
                    // 读取失败时回退到 GetComponent
                }
            }
            return carrying.GetComponent<Character>();
        }

        public static void Postfix(CharacterCarrying __instance)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null) return;

                Character character = GetCharacter(__instance);
                if (character == null || character.data == null) return;
                PhotonView view = character.photonView;
                if (view == null) return;

                Character carried = character.data.carriedPlayer;
                Character carrier = character.data.carrier;
                bool isCarried = character.data.isCarried;

                // Stale carrying means a character owned by another client still holds a carried
                // player, while the carried one is dead or no longer fully passed out, or the
                // carrier itself is passed out or dead.
                bool staleCarrying = !view.IsMine && carried != null && carried.data != null && carried.photonView != null
                    && (carried.data.dead || !carried.data.fullyPassedOut || character.data.fullyPassedOut || character.data.dead);
                // Stale carried means the character holds no one but still has the carried flag or
                // a carrier, and either the carrier is gone, the character is dead, or it is not
                // fully passed out.
                bool staleCarried = carried == null && (isCarried || carrier != null)
                    && (carrier == null || character.data.dead || !character.data.fullyPassedOut);

                if (!staleCarrying && !staleCarried)
                {
                    // A healthy character clears its timer. The Count check skips the Remove call
                    // while the dictionary is empty.
                    if (SinceSeen.Count > 0) SinceSeen.Remove(view.ViewID);
                    return;
                }

                float now = Time.time;
                // The first detection only records the time; no RPC is sent yet.
                if (!SinceSeen.TryGetValue(view.ViewID, out float firstSeen))
                {
                    SinceSeen[view.ViewID] = now;
                    return;
                }
                if (now - firstSeen < ConfirmSeconds) return;
                // Resetting the time after acting means the drop is re-sent at most once per
                // ConfirmSeconds while the state lasts. Example: first seen at 10.0, dropped at
                // 10.5 or later, then retried no sooner than 0.5 s after that.
                SinceSeen[view.ViewID] = now;

                if (staleCarrying)
                {
                    // The reason is chosen in the same order as the stale conditions and only
                    // feeds the log message.
                    string reason = carried.data.dead ? "被背者已死亡"
                        : !carried.data.fullyPassedOut ? "被背者已苏醒"
                        : character.data.dead ? "背人者已死亡"
                        : "背人者已昏迷";
                    // The drop is sent through the carrier's view with the carried character's
                    // view as the argument, to all clients including the host.
                    view.RPC("RPCA_Drop", RpcTarget.All, carried.photonView);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 背人状态自愈：{NameOf(character)} 早该放下 {NameOf(carried)}（{reason}），主机代为广播放下。");
                    return;
                }

                // For a leftover carried flag, the character's own view is both the sender and the
                // argument.
                view.RPC("RPCA_Drop", RpcTarget.All, view);
                string selfReason = carrier == null ? "背人者已不存在"
                    : character.data.dead ? "自己已死亡"
                    : "自己已苏醒";
                Plugin.Log.LogInfo($"[RollOfTheScout] 背人状态自愈：{NameOf(character)} 仍残留「被背」标记（{selfReason}），主机代为清除。");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 背人状态自愈异常：{ex.Message}");
            }
        }

        private static string NameOf(Character character)
        {
            if (character == null) return "(null)";
            if (!string.IsNullOrEmpty(character.characterName)) return character.characterName;
            return "(未命名)";
        }
    }

    // ==========================================================
    //  ATacv · 心痛：丢弃信号
    // ==========================================================

    public static class ATacvDropPatch
    {
        /// <summary>
        /// Forwards every call on the host to OnATacvDropSignaled, with no class or item check in
        /// this hook.
        /// </summary>
        public static void Prefix(CharacterItems __instance)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return;
                manager.OnATacvDropSignaled(__instance);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] ATacv·心痛：处理丢弃信号时异常：{ex.Message}");
            }
        }
    }

    // ==========================================================
    //  词条 · 肢体僵硬：持有该词条时后空翻必定失败
    // ==========================================================

    public static class PerkBackflipFailPatch
    {
        /// <summary>
        /// succeeded is taken by ref, so setting it to false changes the outcome the original
        /// method receives. Only an emote that already succeeded, whose name matches the backflip
        /// emote ignoring case, on a character holding stiffLimb, is turned into a failure.
        /// </summary>
        public static void Prefix(CharacterAnimations __instance, ref string emoteName, ref bool succeeded)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (!ModConfig.Perk.Enabled.Value) return;
                if (__instance == null || string.IsNullOrEmpty(emoteName)) return;
                if (!succeeded) return;
                if (!string.Equals(emoteName, "A_Scout_Emote_BackFlip", StringComparison.OrdinalIgnoreCase)) return;

                // GetComponentInParent also searches the component's own GameObject, so the
                // character is found whether the animations component sits on it or below it.
                Character character = __instance.GetComponentInParent<Character>();
                if (character == null) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null || !manager.HasPerk(character, "stiffLimb")) return;

                succeeded = false;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 词条·肢体僵硬：处理后空翻失败时异常：{ex.Message}");
            }
        }
    }
}
