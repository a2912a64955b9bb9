/*
 * Three master-client Harmony prefixes that route pickups and consumption to HostClassManager. The
 * Astronaut pickup prefix cancels the original and destroys the item over the network only when
 * OnAstronautPickup returns true; every other path returns true, so the normal pickup proceeds.
 * The two eat prefixes differ only in the manager callback. Each resolves consumerID to a
 * PhotonView with PhotonNetwork.GetPhotonView, takes its Character, and needs a non-null player
 * before notifying. Because they are prefixes, the manager is called before the original method
 * body runs.
 */
using System;
using Photon.Pun;
using UnityEngine;
using HarmonyLib;
using UnityEngine.UI;

namespace RollOfTheScout.Patches
{
    /// <summary>太空人：拾取物品时交给职业管理器处理，处理成功则销毁该物品。</summary>
    public static class AstronautPickupPatch
    {
        public static bool Prefix(Item __instance, Photon.Pun.PhotonView characterView)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return true;
                if (__instance == null || characterView == null) return true;

                HostClassManager manager = HostClassManager.Instance;
                if (manager == null) return true;

                // 各项开关：总开关 + 太空人开关
                if (!ModConfig.General.Enabled.Value || !ModConfig.Astronaut.Enabled.Value) return true;

                Character character = characterView.GetComponent<Character>();
                if (character == null) return true;

                // 职业锁定：非太空人的捡起动作走原版
                if (manager.GetClassOf(character) != ClassType.Astronaut) return true;

                // The manager decides per item. A false result means this Astronaut's pickup is
                // handled normally.
                if (!manager.OnAstronautPickup(__instance, character)) return true;

                PhotonNetwork.Destroy(__instance.gameObject);
                return false;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 太空人·处理拾取时异常：{ex.Message}");
                return true;
            }
        }
    }

    /// <summary>太空食品安全：物品被食用时通知职业管理器。</summary>
    public static class AstronautEatPatch
    {
        public static void Prefix(Item __instance, int consumerID)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null) return;
                if (HostClassManager.Instance == null) return;

                // A consumerID that matches no view, or a view without a Character, ends the
                // handler silently.
                PhotonView view = PhotonNetwork.GetPhotonView(consumerID);
                if (view == null) return;
                Character character = view.GetComponent<Character>();
                // Characters with no player reference are skipped and never reported.
                if (character == null || character.player == null) return;

                HostClassManager.Instance.OnAstronautItemConsumed(__instance, character);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 太空食品安全·处理食用事件时异常：{ex.Message}");
            }
        }
    }

    /// <summary>榔王：物品被食用时通知职业管理器。</summary>
    public static class LangwangEatPatch
    {
        public static void Prefix(Item __instance, int consumerID)
        {
            try
            {
                if (!PhotonNetwork.IsMasterClient) return;
                if (__instance == null) return;
                if (HostClassManager.Instance == null) return;

                PhotonView view = PhotonNetwork.GetPhotonView(consumerID);
                if (view == null) return;
                Character character = view.GetComponent<Character>();
                if (character == null || character.player == null) return;

                // Apart from this call, the checks are the same as in AstronautEatPatch, so both
                // classes see the same set of consumption events.
                HostClassManager.Instance.OnLangwangItemConsumed(__instance, character);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 榔王·处理食用事件时异常：{ex.Message}");
            }
        }
    }
}
