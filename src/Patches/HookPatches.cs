/*
 * Harmony patch methods, attached in Plugin.Awake, that turn game calls into calls on
 * HostClassManager.Instance or into the GlobalEvents delegates. Most act only on the master client
 * and only once the manager exists, so the class logic runs in one place for the room; the two
 * GlobalEvents patches skip the master check and fire on every client. Prefixes are used where the
 * manager must see state before the game method changes it. Every body catches and logs its
 * exception, so a failure never escapes into the game method.
 */
using System;
using System.Collections.Generic;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;

namespace RollOfTheScout.Patches
{
    // ==========================================================
    //  游戏事件 → 职业管理器入口 / 全局事件
    // ==========================================================

    /// <summary>表情播放（每个客户端都会收到）：交给职业管理器处理转职、舞王与词条表情。</summary>
    public static class EmotePlayedPatch
    {
        /// <summary>
        /// Forced emotes reach this again while the manager is still handling the first one, so a
        /// character already being handled is skipped (two dancers would otherwise force each other
        /// without end).
        /// </summary>
        private static readonly HashSet<Character> Handling = new HashSet<Character>();

        /// <summary>
        /// Runs after CharacterAnimations.RPCA_PlayRemove, so the emote has already played on this
        /// client when the manager sees it.
        /// </summary>
        public static void Postfix(CharacterAnimations __instance, string emoteName)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null || string.IsNullOrEmpty(emoteName)) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return;
                // The animations component can sit below the Character in the hierarchy, so the
                // search walks up through the parents.
                Character character = __instance.GetComponentInParent<Character>();
                // Add returns false when the character is already in Handling, which is how a
                // nested call is dropped; the finally removes it even if the manager throws, so
                // the character is never left blocked.
                if (character == null || !Handling.Add(character)) return;
                try { manager.OnEmotePlayed(character, emoteName); }
                finally { Handling.Remove(character); }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 表情播放·处理时异常：{ex.Message}");
            }
        }
    }

    /// <summary>进入新的地图段落：通知职业管理器新关卡开始。</summary>
    public static class NewLevelPatch
    {
        /// <summary>
        /// Runs after MapHandler.GoToSegment and reads no arguments, so every segment change
        /// reaches the manager the same way.
        /// </summary>
        public static void Postfix()
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return;
                manager.NotifyNewLevel();
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 新关卡·通知时异常：{ex.Message}");
            }
        }
    }

    /// <summary>阁楼（古代雕像）使用：前缀，在雕像复活死者之前按死亡人数结算。</summary>
    public static class AncientStatueUsedPatch
    {
        /// <summary>
        /// Hooked as a prefix of RespawnChest.SpawnItems; spawnSpots is the list that call was
        /// given and is passed on unchanged.
        /// </summary>
        public static void Prefix(RespawnChest __instance, List<Transform> spawnSpots)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return;
                manager.OnAncientStatueUsed(__instance, spawnSpots);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 阁楼使用·处理时异常：{ex.Message}");
            }
        }
    }

    /// <summary>吹响乐器：把吹奏者与乐器原型名交给职业管理器。</summary>
    public static class BandBlowPatch
    {
        public static void Postfix(Bugle __instance)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null || HostClassManager.Instance == null) return;
                Item item = __instance.GetComponent<Item>();
                // An instrument with no holderCharacter is ignored, so only blows on a held
                // instrument reach the manager.
                if (item == null || item.holderCharacter == null) return;
                // 用物品 ID 查原型取名，不依赖 "(Clone)" 后缀的游戏内格式。
                if (!ItemDatabase.TryGetItem(item.itemID, out Item prefab) || prefab == null) return;
                // The prefab's GameObject name is passed, so every copy of one instrument reports
                // the same name.
                HostClassManager.Instance.OnBandBlowStarted(item.holderCharacter, prefab.gameObject.name);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 乐队·处理吹响时异常：{ex.Message}");
            }
        }
    }

    /// <summary>精致：角色获得防晒状态时通知职业管理器。</summary>
    public static class NarcissistSunscreenStatusPatch
    {
        public static void Postfix(CharacterAfflictions __instance, Affliction affliction)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null || affliction == null || HostClassManager.Instance == null) return;
                // AddAffliction runs for every affliction type, and every type but Sunscreen stops
                // here.
                if (affliction.GetAfflictionType() != Affliction.AfflictionType.Sunscreen) return;
                Character character = __instance.GetComponent<Character>();
                // The Character is looked up on the same GameObject as CharacterAfflictions, not
                // in its parents.
                if (character == null) return;
                HostClassManager.Instance.OnNarcissistSunscreenStatusGained(character);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 精致·处理防晒状态时异常：{ex.Message}");
            }
        }
    }

    /// <summary>不屑：抓钩钩到角色时，把抓钩持有者交给职业管理器。</summary>
    public static class ChallengerHookPatch
    {
        public static void Postfix(RescueHook __instance)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null || HostClassManager.Instance == null) return;
                Item item = __instance.GetComponent<Item>();
                if (item == null || item.holderCharacter == null) return;
                // Passes the character holding the hook; the character it hooked is never read
                // here.
                HostClassManager.Instance.OnChallengerHookedCharacter(item.holderCharacter);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 不屑·处理抓钩时异常：{ex.Message}");
            }
        }
    }

    /// <summary>烤制：前缀，在烤制程度增加之前通知职业管理器。</summary>
    public static class ItemCookedPatch
    {
        /// <summary>
        /// Runs before ItemCooking.FinishCooking, and __instance goes to the manager without a null
        /// check.
        /// </summary>
        public static void Prefix(ItemCooking __instance)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return;
                manager.OnItemCooked(__instance);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 烤制·处理时异常：{ex.Message}");
            }
        }
    }

    /// <summary>和平？：按下伸手（右键）时通知职业管理器；后缀，让其停止伸手的广播落在伸手之后。</summary>
    public static class PacifistReachPatch
    {
        public static void Postfix(Character __instance)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return;
                manager.OnPacifistReachPressed(__instance);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 和平？·处理伸手时异常：{ex.Message}");
            }
        }
    }

    /// <summary>执旗：检查点旗标插下时通知职业管理器。</summary>
    public static class CheckpointFlagPatch
    {
        /// <summary>
        /// planterViewID is the RPCA_Plant argument of the same name. It is a Photon view ID and is
        /// turned into the planting Character; an unknown view, or one without a Character, is
        /// ignored.
        /// </summary>
        public static void Postfix(int planterViewID)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return;
                PhotonView view = PhotonNetwork.GetPhotonView(planterViewID);
                if (view == null) return;
                Character planter = view.GetComponent<Character>();
                if (planter == null) return;
                manager.OnCheckpointFlagPlanted(planter);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 执旗·处理插旗时异常：{ex.Message}");
            }
        }
    }

    /// <summary>复活：前缀记录死亡时的诅咒与石化，后缀恢复。</summary>
    public static class RevivePatch
    {
        /// <summary>
        /// Both halves check the master client and the manager in the same way, so on the master
        /// the prefix's record is paired with the postfix's restore. The prefix runs before
        /// RPCA_ReviveAtPosition changes the character.
        /// </summary>
        public static void Prefix(Character __instance)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (HostClassManager.Instance == null) return;
                HostClassManager.Instance.NotifyBeforeRevive(__instance);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 复活继承·前缀异常：{ex.Message}");
            }
        }

        public static void Postfix(Character __instance)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (HostClassManager.Instance == null) return;
                HostClassManager.Instance.NotifyAfterRevive(__instance);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 复活继承·后缀异常：{ex.Message}");
            }
        }
    }

    /// <summary>童军的盛情：复制宝石成功复制物品时，把使用者交给职业管理器（复制失败不算使用）。</summary>
    public static class MilesCloneSuccessPatch
    {
        /// <summary>
        /// __result is the return value of CloneGem.CopyItem, and a false result leaves the gem
        /// unreported; the gem is always named by the fixed string Amulet_Clone.
        /// </summary>
        public static void Postfix(Character user, bool __result)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient || !__result) return;
                if (user == null || HostClassManager.Instance == null) return;
                HostClassManager.Instance.OnMilesGemUsed(user, "Amulet_Clone", cloneSuccess: true);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 童军的盛情·处理复制时异常：{ex.Message}");
            }
        }
    }

    /// <summary>食用物品：触发 GlobalEvents.OnItemConsumed（物品、食用者）。</summary>
    public static class ItemConsumedPatch
    {
        /// <summary>
        /// Has no master-client check, so it fires on each client where Item.Consume runs.
        /// consumerID is a Photon view ID turned into the eating Character, and nothing happens
        /// when no handler is attached to OnItemConsumed.
        /// </summary>
        public static void Postfix(Item __instance, int consumerID)
        {
            try
            {
                if (__instance == null || GlobalEvents.OnItemConsumed == null) return;
                PhotonView view = PhotonNetwork.GetPhotonView(consumerID);
                if (view == null) return;
                Character character = view.GetComponent<Character>();
                if (character == null) return;
                GlobalEvents.OnItemConsumed(__instance, character);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 全局食用事件·触发时异常：{ex.Message}");
            }
        }
    }

    /// <summary>童军领队的灵魂被解放：触发 GlobalEvents.OnSoulFreed（阶段）。</summary>
    public static class SoulFreedPatch
    {
        public static void Postfix(int phase)
        {
            try
            {
                // Also fires on every client; the phase from RPCA_FreeSoul is passed straight
                // through, and a null delegate makes the call do nothing.
                GlobalEvents.OnSoulFreed?.Invoke(phase);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 灵魂解放事件·触发时异常：{ex.Message}");
            }
        }
    }
}
