/*
 * Harmony hook methods that act only on the Photon master client and pass item events to the
 * HostClassManager singleton: gem use, feeding a gem to another character, feed start, a gem
 * toggled on, item pickup, luggage opening and vanishing pickups. Most gem hooks identify a gem by
 * looking up the prefab in ItemDatabase by itemID and testing its name with IsMilesGemName. Gem
 * prefixes call Snapshot so the holder's state is recorded before the original method runs, and
 * the matching postfixes then report the use through NotifyMilesGemUsed. The feed hook carries the
 * usage kind from its prefix to its postfix through Harmony's __state. Every hook catches and logs
 * its own exceptions, so a failure never propagates into the hooked game method.
 */
using System;
using HarmonyLib;
using Peak;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace RollOfTheScout.Patches
{
    // ==========================================================
    //  迈尔斯之魂 —— 「使用」宝石：通知主机的职业管理器
    // ==========================================================

    public static class MilesGemUsePatch
    {
        /// <summary>
        /// Reflection handle to the field named item on ItemActionBase, used by the action hooks to
        /// reach the item an action belongs to. If AccessTools finds no such field it stays null,
        /// the hooks get no item, and they do nothing.
        /// </summary>
        private static readonly System.Reflection.FieldInfo ItemField =
            AccessTools.Field(typeof(ItemActionBase), "item");

        /// <summary>
        /// Reports a self use of the amulet's item for its holder. The prefab name is not checked
        /// here, and item.holderCharacter is passed on without a null check.
        /// </summary>
        public static void ToggleGemPostfix(Peak.AmuletBase __instance)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null || HostClassManager.Instance == null) return;
                Item item = __instance.item;
                if (item == null) return;
                HostClassManager.Instance.NotifyMilesGemUsed(item, item.holderCharacter,
                    HostClassManager.MilesGemUsage.SelfUse);
            }
            catch (Exception ex) { Plugin.Log.LogError($"[RollOfTheScout] 宝石使用(ToggleGem)·异常：{ex.Message}"); }
        }

        /// <summary>
        /// Both action postfixes share FromAction, which reads the item through the reflected
        /// ItemField instead of a typed member.
        /// </summary>
        public static void HealingGemPostfix(Peak.Action_HealingGem __instance) => FromAction(__instance);
        public static void SuperJumpAmuletPostfix(Peak.Action_SuperJumpAmulet __instance) => FromAction(__instance);

        /// <summary>
        /// Runs before the original toggle so the holder's state is captured through Snapshot
        /// before the use takes effect; the postfix reports the use afterwards.
        /// </summary>
        public static void ToggleGemPrefix(Peak.AmuletBase __instance)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient || __instance == null || HostClassManager.Instance == null) return;
                Snapshot(__instance.item);
            }
            catch (Exception ex) { Plugin.Log.LogError($"[RollOfTheScout] 宝石使用(ToggleGem)·前缀异常：{ex.Message}"); }
        }

        public static void HealingGemPrefix(Peak.Action_HealingGem __instance) => FromActionPrefix(__instance);
        public static void SuperJumpAmuletPrefix(Peak.Action_SuperJumpAmulet __instance) => FromActionPrefix(__instance);

        /// <summary>
        /// Prefix half of FromAction: resolves the item the same way but only snapshots it, leaving
        /// the notification to the postfix.
        /// </summary>
        private static void FromActionPrefix(ItemActionBase action)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (action == null || HostClassManager.Instance == null) return;
                Item item = ItemField != null ? ItemField.GetValue(action) as Item : null;
                Snapshot(item);
            }
            catch (Exception ex) { Plugin.Log.LogError($"[RollOfTheScout] 宝石使用(RunAction)·前缀异常：{ex.Message}"); }
        }

        /// <summary>
        /// Shared pre-use step for every gem prefix: it resolves the item's prefab by itemID and
        /// snapshots the holder only when the prefab name passes IsMilesGemName. A null item, a
        /// missing holder or an unknown ID returns silently. It has no try/catch of its own, and
        /// callers must already have checked that HostClassManager.Instance is not null.
        /// </summary>
        internal static void Snapshot(Item item)
        {
            if (item == null) return;
            Character holder = item.holderCharacter;
            if (holder == null) return;
            if (!ItemDatabase.TryGetItem(item.itemID, out Item prefab) || prefab == null) return;
            if (!HostClassManager.IsMilesGemName(prefab.gameObject.name)) return;
            HostClassManager.Instance.SnapshotMilesPreUsePetrify(holder);
        }

        private static void FromAction(ItemActionBase action)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (action == null || HostClassManager.Instance == null) return;
                Item item = ItemField != null ? ItemField.GetValue(action) as Item : null;
                if (item == null) return;
                HostClassManager.Instance.NotifyMilesGemUsed(item, item.holderCharacter,
                    HostClassManager.MilesGemUsage.SelfUse);
            }
            catch (Exception ex) { Plugin.Log.LogError($"[RollOfTheScout] 宝石使用(RunAction)·异常：{ex.Message}"); }
        }
    }

    public static class MilesFeedGemPatch
    {
        /// <summary>
        /// Reflection handle to the bestCharacter field of Interaction, read from the Interaction
        /// singleton to find the character a gem is being fed to.
        /// </summary>
        private static readonly System.Reflection.FieldInfo BestCharacterField =
            AccessTools.Field(typeof(Interaction), "bestCharacter");

        /// <summary>
        /// Returns the character behind bestCharacter. Returns null when the singleton or the field
        /// is missing, or when the stored value is null or not a CharacterInteractible.
        /// </summary>
        private static Character GetFeedTarget()
        {
            if (Interaction.instance == null || BestCharacterField == null) return null;
            CharacterInteractible ci = BestCharacterField.GetValue(Interaction.instance) as CharacterInteractible;
            return ci != null ? ci.character : null;
        }

        // 喂食他人：前缀先记下用途，后缀再做判断。
        public static void Prefix(Item __instance, out HostClassManager.MilesGemUsage __state)
        {
            // An out parameter must be assigned before any early return. Unknown tells the postfix
            // to do nothing.
            __state = HostClassManager.MilesGemUsage.Unknown;
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null || HostClassManager.Instance == null) return;
                // An item that cannot be used on a friend is not a feed, so the state stays
                // Unknown.
                if (!__instance.canUseOnFriend) return;
                Character target = GetFeedTarget();
                if (target == null) return;
                // Classifying here means the postfix reports the target's downed status as it was
                // before the original method ran.
                __state = HostClassManager.IsDowned(target)
                    ? HostClassManager.MilesGemUsage.FeedDowned
                    : HostClassManager.MilesGemUsage.FeedNormal;
                // Any friend-usable item is passed to Snapshot, which filters out non-gems itself.
                MilesGemUsePatch.Snapshot(__instance);
            }
            catch (Exception ex) { Plugin.Log.LogError($"[RollOfTheScout] 喂食宝石·前缀异常：{ex.Message}"); }
        }

        public static void Postfix(Item __instance, HostClassManager.MilesGemUsage __state)
        {
            try
            {
                // 只有前缀记下了喂食用途才触发。
                if (__state == HostClassManager.MilesGemUsage.Unknown) return;
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null || HostClassManager.Instance == null) return;
                // The caster is the item's holder. The fed target is known to the postfix only
                // through the usage kind in __state.
                Character caster = __instance.holderCharacter;
                if (caster == null) return;

                // 用物品 ID 查原型取名比对，不依赖 "(Clone)" 后缀的游戏内格式。
                if (!ItemDatabase.TryGetItem(__instance.itemID, out Item prefab) || prefab == null) return;
                if (!HostClassManager.IsMilesGemName(prefab.gameObject.name)) return;
                HostClassManager.Instance.NotifyMilesGemUsed(__instance, caster, __state);
            }
            catch (Exception ex) { Plugin.Log.LogError($"[RollOfTheScout] 喂食宝石·异常：{ex.Message}"); }
        }
    }

    // ——————————————————————————————————————————————————————
    //  喂食开始：把喂食双方与宝石名交给职业管理器。
    // ——————————————————————————————————————————————————————
    public static class MilesFeedStartPatch
    {
        /// <summary>
        /// Receives the giver and receiver as Photon view IDs and resolves both to characters. It
        /// then passes them, together with the gem prefab name and the total use time, to
        /// OnMilesFeedStarted.
        /// </summary>
        public static void Postfix(Item __instance, int giverID, int recieverID, float totalUsingTime)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null || HostClassManager.Instance == null) return;
                // 用物品 ID 查原型取名比对，不依赖 "(Clone)" 后缀的游戏内格式。
                if (!ItemDatabase.TryGetItem(__instance.itemID, out Item prefab) || prefab == null) return;
                if (!HostClassManager.IsMilesGemName(prefab.gameObject.name)) return;

                Character giver  = FindCharacterByViewId(giverID);
                Character receiver = FindCharacterByViewId(recieverID);
                // If either ID matches no live character, the whole notification is dropped.
                if (giver == null || receiver == null) return;

                HostClassManager.Instance.OnMilesFeedStarted(giver, receiver, prefab.gameObject.name, totalUsingTime);
            }
            catch (Exception ex) { Plugin.Log.LogError($"[RollOfTheScout] 喂食开始·异常：{ex.Message}"); }
        }

        /// <summary>
        /// Linear scan of Character.AllCharacters comparing photonView.ViewID. It returns the first
        /// match, or null when the list is null or nothing matches, so each call costs time in
        /// proportion to the number of characters.
        /// </summary>
        private static Character FindCharacterByViewId(int viewId)
        {
            var chars = Character.AllCharacters;
            if (chars == null) return null;
            for (int i = 0; i < chars.Count; i++)
            {
                Character c = chars[i];
                if (c != null && c.photonView != null && c.photonView.ViewID == viewId)
                    return c;
            }
            return null;
        }
    }

    // ——————————————————————————————————————————————————————
    //  宝石切换为开启时的广播
    // ——————————————————————————————————————————————————————
    public static class MilesGemActivePatch
    {
        /// <summary>
        /// Gets the new state in active; a switch to off returns early, so only turning a gem on is
        /// reported.
        /// </summary>
        public static void Postfix(Peak.AmuletBase __instance, bool active)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null || HostClassManager.Instance == null) return;
                // 只关心切换到「开启」。
                if (!active) return;
                Item item = __instance.item;
                if (item == null) return;
                if (!ItemDatabase.TryGetItem(item.itemID, out Item prefab) || prefab == null) return;
                if (!HostClassManager.IsMilesGemName(prefab.gameObject.name)) return;
                Character holder = item.holderCharacter;
                if (holder == null) return;
                // Turning a gem on counts as a self use, the same usage kind the toggle and action
                // postfixes report.
                HostClassManager.Instance.NotifyMilesGemUsed(item, holder, HostClassManager.MilesGemUsage.SelfUse);
            }
            catch (Exception ex) { Plugin.Log.LogError($"[RollOfTheScout] 宝石激活广播·异常：{ex.Message}"); }
        }
    }

    // ——————————————————————————————————————————————————————
    //  迈尔斯之魂 · 封印之力：物品拾取入包时通知职业管理器
    // ——————————————————————————————————————————————————————
    public static class MilesAddItemPickupPatch
    {
        /// <summary>
        /// Runs before the hooked Player method adds the item. It needs the seal config switch on
        /// and the character's class to be MilesSoul, and it hands the prefab name, not the ID, to
        /// OnMilesGemPicked.
        /// </summary>
        public static void Prefix(Player __instance, ushort itemID)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null || HostClassManager.Instance == null) return;
                if (!ModConfig.MilesSoul.SealEnabled.Value) return;

                Character c = __instance.character;
                if (c == null) return;
                if (HostClassManager.Instance.GetClassOf(c) != ClassType.MilesSoul) return;

                if (!ItemDatabase.TryGetItem(itemID, out Item prefab) || prefab == null) return;

                HostClassManager.Instance.OnMilesGemPicked(c, prefab.gameObject.name);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 封印之力·处理入包首拾时异常：{ex.Message}");
            }
        }
    }

    // ==========================================================
    //  词条 —— 钩子
    // ==========================================================

    public static class PerkPickupPatch
    {
        /// <summary>
        /// itemID is taken by ref and passed by ref to TryPerkPickup, so the manager can change
        /// which item ID the original method receives.
        /// </summary>
        public static void Prefix(Player __instance, ref ushort itemID)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (!ModConfig.Perk.Enabled.Value) return;
                if (__instance == null) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return;
                Character character = __instance.character;
                if (character == null) return;
                manager.TryPerkPickup(character, ref itemID);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 词条·拾取层异常：{ex.Message}");
            }
        }
    }

    public static class PerkLuggagePatch
    {
        /// <summary>
        /// Gets only the acting character from the hooked method's arguments and forwards it to
        /// TryPerkLuggageOpened once the perk system is enabled.
        /// </summary>
        public static void Postfix(Character character)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (!ModConfig.Perk.Enabled.Value) return;
                if (character == null) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return;
                manager.TryPerkLuggageOpened(character);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 词条·开箱异常：{ex.Message}");
            }
        }
    }

    public static class PerkVanishPickupPatch
    {
        /// <summary>
        /// Returning false makes Harmony skip the original pickup. When TryPerkVanishPickup
        /// accepts, the item's network object is destroyed instead, and every gate, refusal or
        /// exception returns true so the original runs unchanged.
        /// </summary>
        public static bool Prefix(Item __instance, PhotonView characterView)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return true;
                if (!ModConfig.Perk.Enabled.Value) return true;
                if (__instance == null || characterView == null) return true;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return true;
                // The character comes from the picking view's GameObject. A view without a
                // Character component falls through to the original method.
                Character character = characterView.GetComponent<Character>();
                if (character == null) return true;
                if (!manager.TryPerkVanishPickup(__instance, character)) return true;
                PhotonNetwork.Destroy(__instance.gameObject);
                return false;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 词条·辟谷养生·负 处理拾取异常：{ex.Message}");
                return true;
            }
        }
    }
}
