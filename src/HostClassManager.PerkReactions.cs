/*
 * Host-side perk reactions: each entry point is called when a character is blinded, paralyzed, fed
 * a bad mushroom, plays an emote, eats, picks something up or opens luggage, and applies that
 * character's perk effects. Most entry points return early when ModConfig.Perk.Enabled is off or
 * the character is null, then walk the list from PerksOf and change statuses through
 * HostApi.ApplyStatus. Status amounts are fractions that the logs show as points, so 0.10f is
 * logged as +10. The bad-mushroom prefab name is looked up once and cached in static fields.
 * PerkForceEmote raises the shared _suppressReclassEmote counter while it sends its RPC.
 */
using HarmonyLib;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Peak.Afflictions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using UnityEngine;
using Zorro.Core;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        // ══════════════════════════════════════════════════════
        //  词条 · 动作反应
        // ══════════════════════════════════════════════════════

        /// <summary>致盲角色（Affliction_Blind）；施加失败时改设 isBlind 标记。</summary>
        private void PerkBlind(Character character, string reason)
        {
            if (character == null) return;
            try
            {
                // If refs or afflictions is missing, nothing throws and control falls through to
                // the isBlind flag, just as when AddAffliction throws.
                if (character.refs != null && character.refs.afflictions != null)
                {
                    character.refs.afflictions.AddAffliction(new Affliction_Blind(), true);
                    Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(character)} 致盲。");
                    // Returning here means the isBlind fallback is used only when the affliction
                    // could not be added.
                    return;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[RollOfTheScout] {reason}：施加致盲异常（{e.Message}），改用 isBlind 标记。");
            }
            if (character.data != null) character.data.isBlind = true;
        }

        /// <summary>立刻 +1 困倦（100），让角色动弹不得。</summary>
        private void PerkParalyze(Character character, string reason)
        {
            if (character == null) return;
            // An amount of 1f is a full 100 drowsiness on the same scale where 0.10f logs as +10.
            HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, 1f);
            Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(character)} 动弹不得（+100 困倦）。");
        }

        internal static string FindBadMushroomPrefab()
        {
            // The flag is set before the search, so a failed or throwing lookup is cached too:
            // later calls return the stored value, null in that case, without searching again.
            if (_badMushroomResolved) return _badMushroomPrefab;
            _badMushroomResolved = true;
            try
            {
                object dbInstance = null;
                // The ItemDatabase singleton is found by reflection, first as a static Instance
                // property of any visibility and then as a static instance field, so either shape
                // works.
                var instProp = typeof(ItemDatabase).GetProperty("Instance",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (instProp != null) dbInstance = instProp.GetValue(null);
                if (dbInstance == null)
                {
                    var instField = typeof(ItemDatabase).GetField("instance",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                    if (instField != null) dbInstance = instField.GetValue(null);
                }
                if (dbInstance == null) { Plugin.Log.LogWarning("[RollOfTheScout] 坏蘑菇：取不到 ItemDatabase 实例。"); return null; }
                var objField = typeof(ItemDatabase).GetField("Objects",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (objField == null) { Plugin.Log.LogWarning("[RollOfTheScout] 坏蘑菇：ItemDatabase 上没有 Objects 字段。"); return null; }
                // Objects is read as a plain IEnumerable so its element type does not matter;
                // elements that are not Item are skipped by the as cast below.
                var all = objField.GetValue(dbInstance) as System.Collections.IEnumerable;
                if (all == null) { Plugin.Log.LogWarning("[RollOfTheScout] 坏蘑菇：ItemDatabase.Objects 不可枚举。"); return null; }
                foreach (var obj in all)
                {
                    var item = obj as Item;
                    if (item == null) continue;
                    // The first item carrying Action_RandomMushroomEffect wins, and its GameObject
                    // name is what later calls use as the prefab name.
                    if (item.GetComponent<Action_RandomMushroomEffect>() != null)
                    {
                        _badMushroomPrefab = item.gameObject.name;
                        Plugin.Log.LogInfo($"[RollOfTheScout] 坏蘑菇：找到带随机效果的蘑菇「{_badMushroomPrefab}」。");
                        break;
                    }
                }
                if (string.IsNullOrEmpty(_badMushroomPrefab))
                    Plugin.Log.LogWarning("[RollOfTheScout] 坏蘑菇：ItemDatabase 里没有带 Action_RandomMushroomEffect 的物品。");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[RollOfTheScout] 坏蘑菇：查找失败：{e.Message}");
            }
            return _badMushroomPrefab;
        }

        /// <summary>
        /// 让角色吃下坏蘑菇（effectIndex &gt;= 0 时强制该效果）；找不到坏蘑菇时退回随机负面状态。
        /// </summary>
        private void PerkBadMushroomEffect(Character character, string reason, int effectIndex)
        {
            if (character == null) return;
            string mushroom = FindBadMushroomPrefab();
            // With no mushroom prefab, the int overload of Random.Range excludes 3, so 0, 1 and 2
            // are equally likely and map to +10 poison, +20 drowsy and +5 injury.
            if (string.IsNullOrEmpty(mushroom))
            {
                switch (UnityEngine.Random.Range(0, 3))
                {
                    case 0: HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Poison, 0.10f); break;
                    case 1: HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, 0.20f); break;
                    default: HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, 0.05f); break;
                }
                Plugin.Log.LogWarning($"[RollOfTheScout] {reason}：未找到坏蘑菇，退回随机负面状态。");
                return;
            }
            // effectIndex is passed through unchanged; a negative value is logged as a random
            // effect.
            FeedTransientItemWithMushroomEffect(character, mushroom, reason, effectIndex);
            Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(character)} 吃下坏蘑菇「{mushroom}」{(effectIndex >= 0 ? $"（强制效果索引 {effectIndex}）" : "（随机效果）")}");
        }

        /// <summary>
        /// 让角色通过 RPCA_PlayRemove 向所有人播放指定表情。播放期间
        /// _suppressReclassEmote 计数加一，结束后减回。
        /// </summary>
        private void PerkForceEmote(Character character, string emoteName, bool succeeded)
        {
            if (character == null || character.photonView == null) return;
            // The counter goes up before the RPC and down in finally, so it is restored even when
            // the RPC throws; being a count, nested calls unwind correctly, and Mathf.Max keeps it
            // at zero or above.
            _suppressReclassEmote++;
            try
            {
                // RpcTarget.All sends the emote to every client, including this one.
                character.photonView.RPC("RPCA_PlayRemove", RpcTarget.All, emoteName, succeeded);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"[RollOfTheScout] 词条强制表情失败：{e.Message}");
            }
            finally
            {
                _suppressReclassEmote = Mathf.Max(0, _suppressReclassEmote - 1);
            }
        }

        // ══════════════════════════════════════════════════════
        //  辅助：角色身上的词条列表 / 物品名 / 发放
        // ══════════════════════════════════════════════════════

        /// <summary>角色是否持有某个 Id 的词条。</summary>
        internal bool HasPerk(Character character, string perkId)
        {
            // Ids are compared exactly and case-sensitively; null entries in the list are skipped.
            var list = PerksOf(character);
            if (list == null) return false;
            foreach (var p in list)
            {
                if (p != null && p.Id == perkId) return true;
            }
            return false;
        }

        // ══════════════════════════════════════════════════════
        //  表情判定
        // ══════════════════════════════════════════════════════

        /// <summary>表情开始时触发词条效果：装死、后空翻、舞蹈。返回 true 表示已被词条处理。</summary>
        private bool TryPerkEmoteEffects(Character dancer, string emoteName)
        {
            // A disabled perk system, a null dancer or an empty emote name means the emote is left
            // to normal handling.
            if (!ModConfig.Perk.Enabled.Value || dancer == null || string.IsNullOrEmpty(emoteName)) return false;
            var perks = PerksOf(dancer);
            if (perks == null) return false;
            // Emote names are matched ignoring case.
            bool isBackflip = string.Equals(emoteName, PerkEmoteBackflip, StringComparison.OrdinalIgnoreCase);
            bool isPlayDead = string.Equals(emoteName, PerkEmotePlayDead, StringComparison.OrdinalIgnoreCase);
            bool isDance = IsDanceEmote(emoteName);

            foreach (var p in perks)
            {
                if (isPlayDead && p is PerkFakeDeath)
                {
                    // Only a fake-death trigger that succeeds claims the emote; it returns at
                    // once, so perks later in the list are not visited for this emote.
                    if (((PerkFakeDeath)p).Trigger(dancer, PerkKeyOf(dancer)))
                        return true;
                }

                // Backflip and dance effects do not claim the emote: every matching perk in the
                // list fires and the method still returns false.
                if (isBackflip && p is PerkBackflipStrain)
                {
                    HostApi.ApplyStatus(dancer, CharacterAfflictions.STATUSTYPE.Injury, 0.10f);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 筋骨劳损：{Nick(dancer)} 做了后空翻，损伤 +10。");
                }

                if (isDance && p is PerkDanceYouth)
                {
                    ((PerkDanceYouth)p).Trigger(dancer);
                }

                if (isDance && p is PerkCrowdCheer)
                {
                    ((PerkCrowdCheer)p).Trigger(dancer);
                }
            }

            return false;
        }

        // ══════════════════════════════════════════════════════
        //  道具 · 杂食者 / 辟谷养生·负
        // ══════════════════════════════════════════════════════

        /// <summary>
        /// 角色吃下物品后调用：「杂食者」吃东西 +5% 伤；「辟谷养生·负」吃非浆果食物加困倦。
        /// </summary>
        internal void OnPerkItemConsumed(Item item, Character character)
        {
            if (!ModConfig.Perk.Enabled.Value || character == null) return;
            var perks = PerksOf(character);
            if (perks == null) return;

            // The item name is resolved lazily, at most once per call, and only if a
            // PerkNonBerryDrowsy perk is present.
            string itemName = null;
            foreach (var p in perks)
            {
                // Each PerkEatInjury entry adds +5 injury for any item eaten, berry or not.
                if (p is PerkEatInjury)
                {
                    HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, 0.05f);
                }
                else if (p is PerkNonBerryDrowsy)
                {
                    if (itemName == null) itemName = PerkItemNameOf(item);
                    // Non-berry items add +15 drowsiness; an item whose name cannot be resolved
                    // gives an empty name, which is not a berry, so it also adds drowsiness.
                    if (!PerkIsBerryName(itemName))
                        HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, 0.15f);   // +15 困倦
                }
            }
        }

        // ══════════════════════════════════════════════════════
        //  底层小工具 —— 给物品、查物品、识浆果/食物
        // ══════════════════════════════════════════════════════

        /// <summary>把一件物品按 prefab 名发给角色：先放进背包槽位，失败再刷到脚边。</summary>
        private static void Give(Character character, string prefabName)
        {
            if (character == null || string.IsNullOrEmpty(prefabName)) return;

            ItemSlot slot;
            // The slot returned by the inventory call is not used; only the success flag decides
            // whether the item is spawned at the character's feet instead.
            if (!HostApi.GiveItemToInventorySlots(character, prefabName, out slot))
                HostApi.SpawnItemAtFeet(character, prefabName);
        }

        /// <summary>物品 prefab 名（itemID → GameObject.name）。找不到返回空串。</summary>
        internal static string PerkItemNameOf(Item item)
        {
            if (item == null) return string.Empty;
            try
            {
                Item proto;
                // The prefab is found by itemID and its GameObject name is returned; any exception
                // is swallowed and yields the empty string.
                if (ItemDatabase.TryGetItem(item.itemID, out proto) && proto != null)
                    return proto.gameObject.name;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>按内部名识浆果：含 Kingberry / Berrynana / "Berry"。</summary>
        private static bool PerkIsBerryName(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            // A match is any case-insensitive substring hit, so a name such as "Kingberry" or
            // "BerryBush" counts as a berry.
            return name.IndexOf("Kingberry", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Berrynana", StringComparison.OrdinalIgnoreCase) >= 0
                || name.IndexOf("Berry", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>按 prefab 名（GameObject.name）拿到 itemID。</summary>
        private static bool TryGetItemId(string prefabName, out ushort itemId)
        {
            // itemId is 0 whenever false is returned, so callers must check the result before
            // using it.
            itemId = 0;
            if (string.IsNullOrEmpty(prefabName)) return false;
            Item proto;
            if (!ItemDatabase.TryGetItem(prefabName, out proto) || proto == null) return false;
            itemId = proto.itemID;
            return true;
        }

        // ══════════════════════════════════════════════════════
        //  词条 · 拾取 / 开箱 / 成对词条 / 食物识别 / 消失
        // ══════════════════════════════════════════════════════

        internal void TryPerkPickup(Character character, ref ushort itemID)
        {
            // Unity's equality makes a destroyed character count as null as well.
            if (!ModConfig.Perk.Enabled.Value || character == null) return;
            var perks = PerksOf(character);
            if (perks == null) return;

            foreach (var p in perks)
            {
                // ——「刺杀」：拾取时 10% 换成仪式匕首。
                if (p is PerkAssassinPick)
                {
                    // A roll at or above 0.10 misses, while 0.07 for example hits; a miss returns
                    // straight away, so each pickup rolls at most once even with several such
                    // perks.
                    if (UnityEngine.Random.value >= 0.10f) return;   // 没骰中

                    ushort daggerId;
                    if (!TryGetItemId("RitualDagger", out daggerId)) return;
                    // itemID is a ref parameter, so this replaces the caller's item; if
                    // "RitualDagger" is not in the database the value stays unchanged.
                    itemID = daggerId;
                    Plugin.Log.LogInfo($"[RollOfTheScout] 刺杀：{Nick(character)} 拾取物被换成仪式匕首。");
                    return;     // 换一次就够
                }
            }
        }

        /// <summary>词条「法老的诅咒」开箱侧：开箱时 +0.025 诅咒。</summary>
        internal void TryPerkLuggageOpened(Character character)
        {
            if (!ModConfig.Perk.Enabled.Value || character == null) return;
            var perks = PerksOf(character);
            if (perks == null) return;

            foreach (var p in perks)
            {
                if (p is PerkPharaohCurse)
                {
                    // Returning after the first match means several PerkPharaohCurse entries still
                    // add only one increment per opened piece of luggage.
                    HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Curse, StatusIncrement);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 法老的诅咒：{Nick(character)} 开箱，诅咒 +2.5。");
                    return;
                }
            }
        }

        /// <summary>成对词条过滤：结果里只有成对词条中的一条时，从候选池补回另一条。</summary>
        private static void EnforcePerkPairs(List<HostClassManager.Perk> result, List<HostClassManager.Perk> pool)
        {
            // fastingPlus and fastingMinus are the only pair enforced here.
            Pair(result, pool, "fastingPlus", "fastingMinus");
        }
        private static void Pair(List<HostClassManager.Perk> result, List<HostClassManager.Perk> pool, string a, string b)
        {
            bool hasA = false, hasB = false;
            foreach (var p in result)
            {
                if (p.Id == a) hasA = true;
                else if (p.Id == b) hasB = true;
            }
            // Nothing changes when both or neither are present. Example: if result holds only
            // fastingPlus, missing becomes fastingMinus and the first pool entry with that Id is
            // appended; if the pool has none, result stays unpaired.
            if (hasA == hasB) return;                 // 要么都在、要么都不在
            string missing = hasA ? b : a;
            foreach (var p in pool)
            {
                if (p.Id != missing) continue;
                result.Add(p);
                Plugin.Log.LogInfo($"[RollOfTheScout] 成对词条：补上了「{p.NameZh}」。");
                return;
            }
        }

        /// <summary>按「辟谷养生·负」的食物关键字识别食物名。</summary>
        internal static bool PerkIsFoodName(string itemName)
        {
            if (string.IsNullOrEmpty(itemName)) return false;
            // Any keyword found as a case-insensitive substring makes the name count as food.
            foreach (var kw in PerkFastingMinus.FoodKeywords)
            {
                if (itemName.IndexOf(kw, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        /// <summary>词条「辟谷养生·负」消失：拾起的食物直接消失。返回 true 表示已消失。</summary>
        internal bool TryPerkVanishPickup(Item item, Character picker)
        {
            if (!ModConfig.Perk.Enabled.Value || item == null || picker == null) return false;
            // Only characters holding the fastingMinus perk, looked up by its exact Id, are
            // affected.
            if (!HasPerk(picker, "fastingMinus")) return false;
            string name = PerkItemNameOf(item);
            // An item whose name cannot be resolved gives an empty string, which never counts as
            // food, so it is kept.
            if (!PerkIsFoodName(name)) return false;
            Plugin.Log.LogInfo($"[RollOfTheScout] 辟谷养生·负：{Nick(picker)} 拾取的食物 {name} 直接消失。");
            // The method only reports true and does not remove the item itself; the caller acts on
            // the result.
            return true;
        }
    }
}
