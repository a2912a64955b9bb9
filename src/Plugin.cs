/*
 * Sets up the mod when BepInEx loads it. It stores the logger and binds all settings, then
 * attaches every Harmony patch through the Patch helper, and finally creates a persistent
 * GameObject carrying HostClassManager. Settings are bound before any patch can read a .Value.
 * Patch counts successes and failures, so one missing game method costs only its own patch, and
 * the totals go into one log line.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using RollOfTheScout.Patches;
using UnityEngine;

namespace RollOfTheScout
{
    /// <summary>
    /// BepInEx 插件入口：绑定配置、应用全部 Harmony 补丁、创建常驻的职业管理器。
    /// </summary>
    [BepInPlugin(GUID, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "com.zenredor.RollOfTheScout";
        public const string Name = "RollOfTheScout";
        public const string Version = "1.0.0";

        /// <summary>
        /// Set first in Awake; the patch classes log through it, so it is null until then.
        /// </summary>
        public static ManualLogSource Log;
        public static Harmony HarmonyInstance;

        /// <summary>
        /// Used only for the summary line after patching.
        /// </summary>
        private int _applied;
        private int _failed;

        private void Awake()
        {
            Log = Logger;
            // 必须先于任何 .Value 读取（见 ModConfig.Initialize）。
            ModConfig.Initialize(Config);
            // The Harmony ID is the plugin GUID, and this one instance owns every patch applied
            // below.
            HarmonyInstance = new Harmony(GUID);

            // 迈尔斯之魂
            Patch(typeof(Peak.AmuletBase), "ToggleGem", typeof(MilesGemUsePatch), nameof(MilesGemUsePatch.ToggleGemPrefix), nameof(MilesGemUsePatch.ToggleGemPostfix));
            Patch(typeof(Peak.Action_HealingGem), "RunAction", typeof(MilesGemUsePatch), nameof(MilesGemUsePatch.HealingGemPrefix), nameof(MilesGemUsePatch.HealingGemPostfix));
            Patch(typeof(Peak.Action_SuperJumpAmulet), "RunAction", typeof(MilesGemUsePatch), nameof(MilesGemUsePatch.SuperJumpAmuletPrefix), nameof(MilesGemUsePatch.SuperJumpAmuletPostfix));
            Patch(typeof(Item), "FeedToFriend", typeof(MilesFeedGemPatch), nameof(MilesFeedGemPatch.Prefix), nameof(MilesFeedGemPatch.Postfix));
            Patch(typeof(Item), "StartFeed", typeof(MilesFeedStartPatch), null, nameof(MilesFeedStartPatch.Postfix));
            Patch(typeof(Peak.AmuletBase), "SetGemActive", typeof(MilesGemActivePatch), null, nameof(MilesGemActivePatch.Postfix));
            Patch(typeof(Peak.CloneGem), "CopyItem", typeof(MilesCloneSuccessPatch), null, nameof(MilesCloneSuccessPatch.Postfix));
            // 词条拾取先换物品，入包通知再看换后的物品。
            Patch(typeof(Player), "AddItem", typeof(PerkPickupPatch), nameof(PerkPickupPatch.Prefix), null);
            // Harmony runs prefixes of equal priority in the order they were added, so the
            // PerkPickupPatch line must stay above this one for the swapped item to be the one
            // reported.
            Patch(typeof(Player), "AddItem", typeof(MilesAddItemPickupPatch), nameof(MilesAddItemPickupPatch.Prefix), null);

            // 词条 / 各职业
            Patch(typeof(Luggage), "Interact", typeof(PerkLuggagePatch), null, nameof(PerkLuggagePatch.Postfix));
            // Three prefixes share Item.RequestPickup and run in this order.
            Patch(typeof(Item), "RequestPickup", typeof(PerkVanishPickupPatch), nameof(PerkVanishPickupPatch.Prefix), null);
            Patch(typeof(Item), "RequestPickup", typeof(QuDecomposerPickupPatch), nameof(QuDecomposerPickupPatch.Prefix), null);
            Patch(typeof(Item), "RequestPickup", typeof(AstronautPickupPatch), nameof(AstronautPickupPatch.Prefix), null);
            // Item.Consume carries these two prefixes plus the ItemConsumedPatch postfix added
            // further down.
            Patch(typeof(Item), "Consume", typeof(AstronautEatPatch), nameof(AstronautEatPatch.Prefix), null);
            Patch(typeof(Item), "Consume", typeof(LangwangEatPatch), nameof(LangwangEatPatch.Prefix), null);
            Patch(typeof(UIPlayerNames), "UpdateOverheadName", typeof(DisplayNamePatch), null, nameof(DisplayNamePatch.Postfix));
            Patch(typeof(Character), "AddExtraStamina", typeof(ProgrammerOverflowPatch), nameof(ProgrammerOverflowPatch.Prefix), null);
            Patch(typeof(CharacterCarrying), "Update", typeof(CarryReleaseWatchdogPatch), null, nameof(CarryReleaseWatchdogPatch.Postfix));
            // 心痛的丢弃通道（ATacv 配置「心痛-仅纯丢弃」所列）；游戏里找不到时职业管理器自行退回旧判定。
            foreach (string drop in new[] { "DropItemRpc", "DropItemFromSlotRPC", "DoDropping" })
            {
                // Only names the game actually declares are patched, so an absent one is neither
                // applied nor counted as a failure.
                if (AccessTools.Method(typeof(CharacterItems), drop) != null)
                    Patch(typeof(CharacterItems), drop, typeof(ATacvDropPatch), nameof(ATacvDropPatch.Prefix), null);
            }
            // RPCA_PlayRemove also gets the EmotePlayedPatch postfix below, which runs after the
            // original call.
            Patch(typeof(CharacterAnimations), "RPCA_PlayRemove", typeof(PerkBackflipFailPatch), nameof(PerkBackflipFailPatch.Prefix), null);

            // 游戏事件 → 职业管理器入口 / 全局事件
            Patch(typeof(CharacterAnimations), "RPCA_PlayRemove", typeof(EmotePlayedPatch), null, nameof(EmotePlayedPatch.Postfix));
            Patch(typeof(MapHandler), "GoToSegment", typeof(NewLevelPatch), null, nameof(NewLevelPatch.Postfix));
            Patch(typeof(RespawnChest), "SpawnItems", typeof(AncientStatueUsedPatch), nameof(AncientStatueUsedPatch.Prefix), null);
            Patch(typeof(Bugle), "RPC_StartBlowing", typeof(BandBlowPatch), null, nameof(BandBlowPatch.Postfix));
            Patch(typeof(CharacterAfflictions), "AddAffliction", typeof(NarcissistSunscreenStatusPatch), null, nameof(NarcissistSunscreenStatusPatch.Postfix));
            Patch(typeof(RescueHook), "RPCA_HookCharacter", typeof(ChallengerHookPatch), null, nameof(ChallengerHookPatch.Postfix));
            Patch(typeof(ItemCooking), "FinishCooking", typeof(ItemCookedPatch), nameof(ItemCookedPatch.Prefix), null);
            Patch(typeof(Character), "RPCA_StartReaching", typeof(PacifistReachPatch), null, nameof(PacifistReachPatch.Postfix));
            Patch(typeof(CheckpointFlag), "RPCA_Plant", typeof(CheckpointFlagPatch), null, nameof(CheckpointFlagPatch.Postfix));
            Patch(typeof(Character), "RPCA_ReviveAtPosition", typeof(RevivePatch), nameof(RevivePatch.Prefix), nameof(RevivePatch.Postfix));
            Patch(typeof(Item), "Consume", typeof(ItemConsumedPatch), null, nameof(ItemConsumedPatch.Postfix));
            Patch(typeof(ScoutmasterSoul), "RPCA_FreeSoul", typeof(SoulFreedPatch), null, nameof(SoulFreedPatch.Postfix));

            // There are 31 fixed Patch calls plus one per drop method found, so _applied + _failed
            // is 31 to 34; with 33 applied and 1 failed, the line ends 已应用 33 个 Harmony 补丁，1 个失败。
            Log.LogInfo($"[RollOfTheScout] 加载：已应用 {_applied} 个 Harmony 补丁" + (_failed > 0 ? $"，{_failed} 个失败。" : "。"));

            GameObject host = new GameObject("RollOfTheScout.HostClassManager");
            // DontDestroyOnLoad keeps the manager alive across scene loads; until it exists, the
            // patches above return early because HostClassManager.Instance is null.
            DontDestroyOnLoad(host);
            host.AddComponent<HostClassManager>();
            Log.LogInfo($"[RollOfTheScout] 加载：{Name} {Version} 已启动，职业管理器已创建。");
        }

        /// <summary>把 patchType 的前缀 / 后缀挂到 type.method 上；失败只记日志，不影响其余补丁。</summary>
        private void Patch(Type type, string method, Type patchType, string prefix, string postfix)
        {
            try
            {
                // A missing method becomes a MissingMethodException, so it is counted and logged
                // like any other failure instead of reaching HarmonyInstance.Patch as null.
                var original = AccessTools.Method(type, method)
                    ?? throw new MissingMethodException(type.FullName, method);
                // A null prefix or postfix name leaves that side out, so one helper serves
                // prefix-only, postfix-only and paired patches.
                HarmonyInstance.Patch(original,
                    prefix: prefix != null ? new HarmonyMethod(patchType, prefix) : null,
                    postfix: postfix != null ? new HarmonyMethod(patchType, postfix) : null);
                _applied++;
            }
            catch (Exception ex)
            {
                _failed++;
                Log.LogError($"[RollOfTheScout] 补丁：{patchType.Name} → {type.Name}.{method} 应用失败：{ex.Message}");
            }
        }
    }
}
