/*
 * A Harmony prefix on item pickup that, on the master client, cancels the pickup for a Qu-class
 * character when IsDecomposerItem accepts the item's itemID. It then destroys the item over the
 * network and notifies the manager through OnQuDecomposed. Room-wide checks (the general, Qu and
 * decomposer config switches and HasQuInRoom) come before the per-character component lookup. A
 * failed gate or an exception returns true, so the original pickup proceeds.
 */
using System;
using Photon.Pun;
using UnityEngine;
using HarmonyLib;
using Peak;

namespace RollOfTheScout.Patches
{
    // ==========================================================
    //  分解者：拾取的物品若属于分解范围，则直接销毁。
    // ==========================================================

    public static class QuDecomposerPickupPatch
    {
        public static bool Prefix(Item __instance, Photon.Pun.PhotonView characterView)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return true;
                if (__instance == null || characterView == null) return true;

                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return true;

                // 各项开关：总开关，当前职业开关，分解词条只要没开就是原样放行
                if (!ModConfig.General.Enabled.Value || !ModConfig.Qu.Enabled.Value) return true;
                if (!ModConfig.Qu.DecomposerEnabled.Value) return true;

                if (!manager.HasQuInRoom) return true;

                Character character = characterView.GetComponent<Character>();
                if (character == null) return true;

                // 职业锁定
                if (manager.GetClassOf(character) != ClassType.Qu) return true;

                // reason is filled by the manager and used only in the log line below.
                if (!manager.IsDecomposerItem(__instance.itemID, out string reason)) return true;

                Plugin.Log.LogInfo($"[RollOfTheScout] 分解者：{character.characterName} 拾取的 {reason} 被直接分解了。");

                // Destroy runs before OnQuDecomposed, and false is returned so the original pickup
                // never runs on the destroyed item.
                PhotonNetwork.Destroy(__instance.gameObject);
                manager.OnQuDecomposed(character);
                return false;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 分解者·处理拾取时异常：{ex.Message}");
                return true;
            }
        }
    }
}
