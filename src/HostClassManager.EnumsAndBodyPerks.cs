/*
 * Declares enums and a small struct nested in HostClassManager, plus six body perks that subclass
 * Perk and override some of its id, name and description members. Five of the perks override Tick,
 * which receives the character, a string key and the frame delta. Each Tick gates its action on
 * Due with that key and a fixed interval, then changes the character through HostApi or through
 * HostClassManager's Instance. By their descriptions, FastingPlus and FastingMinus always come
 * together: one clears hunger and the other removes picked-up food.
 */
using System;
using Photon.Pun;
using UnityEngine;
using TMPro;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Photon.Realtime;
using ExitGames.Client.Photon;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        public enum MilesGemUsage
        {
            Unknown,
            SelfUse,
            FeedNormal,
            FeedDowned
        }

        internal enum PerkCategory
        {
            Normal,
            Creepy
        }

        private enum StaminaDrowsyPhase
        {
            WaitStamina,
            WaitStaminaEnd,
            WaitDrowsyAppear,
            WaitDrowsyEnd
        }

        private enum TransientKind
        {
            Generic,
            Sprint,
            InfiniteStamina,
            PandoraBox
        }

        private struct RescueTask
        {
            public string TargetId;

            public float FireAt;
        }

        private sealed partial class PerkHyperactive : Perk
        {
            /// <summary>
            /// Holds four emote clip names; the play-dead and backflip clips are left out, which
            /// keeps the description's exclusion true.
            /// </summary>
            private static readonly string[] Emotes = new string[] { "A_Scout_Emote_Nono", "A_Scout_Emote_Dance", "A_Scout_Emote_Dance1", "A_Scout_Emote_Dance2" };

            public override string DescEn => "Every 60 s you are forced to perform an emote (never play-dead or backflip).";

            public override void Tick(Character character, string key, float dt)
            {
                if (Due(key, dt, 60f))
                {
                    // With int bounds, UnityEngine.Random.Range excludes the upper bound, so the
                    // index runs from 0 to 3 and each clip is equally likely.
                    string clip = Emotes[UnityEngine.Random.Range(0, Emotes.Length)];
                    Instance.PerkForceEmote(character, clip, succeeded: true);
                }
            }
        }

        private sealed class PerkAlbinism : Perk
        {
            public override string Id => "albinism";

            public override string NameZh => "白化病";

            public override string DescZh => "白天且不在阴影下时，每 5 秒 +2.5 灼烧。";

            public override string DescEn => "During the day (shade is not distinguished yet) +2.5 Hot every 5 s.";

            public override void Tick(Character character, string key, float dt)
            {
                // The && chain short-circuits, so Due is not called at night or while PerkInShadow
                // reports the character as shaded.
                if (PerkIsDay() && !PerkInShadow(character) && Due(key, dt, 5f))
                {
                    // Adds 0.025 Hot, which the description calls 2.5, at the same hundredfold
                    // scale that FastingPlus uses for hunger.
                    HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Hot, 0.025f);
                }
            }
        }

        /// <summary>
        /// Overrides no Tick, so this class supplies only the perk's id and texts.
        /// </summary>
        private sealed class PerkBackflipStrain : Perk
        {
            public override string Id => "backflipStrain";

            public override string NameZh => "筋骨劳损";

            public override string DescZh => "使用后空翻时 +10 损伤。";

            public override string DescEn => "Every backflip costs +10 injury.";
        }

        private sealed class PerkVeltavanBlessing : Perk
        {
            public override string Id => "veltavanBlessing";

            public override string NameZh => "林安的祝福";

            public override string DescZh => "每 120 秒获得一个大大蛋，并强制做一次失败的后空翻。";

            public override string DescEn => "Every 120 s: gain one big egg and perform a failed backflip.";

            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 120f))
                {
                    return;
                }
                // The egg goes into an inventory slot when GiveItemToInventorySlots returns true;
                // when it returns false, the egg is spawned at the character's feet instead.
                if (!HostApi.GiveItemToInventorySlots(character, "NestEgg", out _))
                {
                    HostApi.SpawnItemAtFeet(character, "NestEgg");
                }
                // The backflip is forced wherever the egg went, as a failed one (succeeded false).
                Instance.PerkForceEmote(character, PerkEmoteBackflip, succeeded: false);
                Plugin.Log.LogInfo("[RollOfTheScout] 林安的祝福：" + Nick(character) + " 获得大大蛋，并被迫做了一个失败的后空翻。");
            }
        }

        private sealed class PerkFastingPlus : Perk
        {
            public override string Id => "fastingPlus";

            public override string NameZh => "辟谷养生·正";

            public override string DescZh => "饥饿高于 25 时立刻清零（必定同时获得【辟谷养生·负】）。";

            public override string DescEn => "Whenever hunger goes above 25 it is reset to 0 (always paired with the negative half).";

            public override void Tick(Character character, string key, float dt)
            {
                // Hunger is checked once per 1 s Due interval and is left alone at or below 0.25,
                // the value the description calls 25; for example, 0.25 stays and 0.26 is set to 0
                // at the next due check.
                if (!Due(key, dt, 1f) || HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Hunger) <= 0.25f)
                {
                    return;
                }
                HostApi.SetStatusAbsolute(character, CharacterAfflictions.STATUSTYPE.Hunger, 0f);
            }
        }

        private sealed class PerkFastingMinus : Perk
        {
            /// <summary>
            /// Matching is by substring, not by full name: an item counts as food if its prefab
            /// name contains any of these words, ignoring case.
            /// </summary>
            internal static readonly string[] FoodKeywords = new string[]
            {
                "Berry", "Banana", "Muffin", "Marshmallow", "Cookie", "Candy", "Food", "Egg", "Milk", "Drink",
                "Soup", "Stew", "Meat", "Fish", "Mushroom", "Root", "Aloe", "Granola", "TrailMix", "Lollipop",
                "Cheese", "Bread", "Apple", "Coconut"
            };

            public override string Id => "fastingMinus";

            public override string NameZh => "辟谷养生·负";

            public override string DescZh => "捡起的食物会自动消失（必定同时获得【辟谷养生·正】）。";

            public override string DescEn => "Any food you pick up vanishes automatically (always paired with the positive half).";

            public override void Tick(Character character, string key, float dt)
            {
                // Returns without doing anything when the character has no player or no slot
                // array.
                if (!Due(key, dt, 1f) || character.player == null || character.player.itemSlots == null)
                {
                    return;
                }
                foreach (ItemSlot slot in character.player.itemSlots)
                {
                    if (slot == null || slot.IsEmpty())
                    {
                        continue;
                    }
                    Item prefab = slot.prefab;
                    if (prefab != null)
                    {
                        string itemName = prefab.gameObject.name;
                        // The prefab's GameObject name serves both as the food test and as the
                        // name handed to the removal call.
                        if (IsFoodName(itemName))
                        {
                            if (HostApi.RemoveItemsFromInventorySlots(character, itemName) > 0)
                            {
                                Plugin.Log.LogInfo("[RollOfTheScout] 辟谷养生·负：" + Nick(character) + " 的 " + itemName + " 自动消失。");
                            }
                            // The loop stops at the first food slot even if nothing was removed,
                            // so at most one food name is cleared per 1 s check and a second food
                            // type waits for a later check.
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Scans FoodKeywords in order; a null or empty name is never food, and a name
            /// containing "mushroom" in any case matches "Mushroom".
            /// </summary>
            private static bool IsFoodName(string itemName)
            {
                if (string.IsNullOrEmpty(itemName))
                {
                    return false;
                }
                for (int i = 0; i < FoodKeywords.Length; i++)
                {
                    if (itemName.IndexOf(FoodKeywords[i], StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
