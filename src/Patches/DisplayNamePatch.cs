/*
 * A postfix that passes each UIPlayerNames overhead-name update, with its index, to
 * HostClassManager.OnOverheadNameTick. It has no master-client check, so it runs on every client,
 * and exceptions are logged instead of thrown into the UI update.
 */
using System;
using UnityEngine;
using TMPro;

namespace RollOfTheScout.Patches
{
    // ==========================================================
    //  UIPlayerNames.UpdateOverheadName 的后缀：交给职业管理器处理头顶名字
    // ==========================================================

    public static class DisplayNamePatch
    {
        public static void Postfix(UIPlayerNames __instance, int index)
        {
            HostClassManager manager = HostClassManager.Instance;
            if (manager == null) return;

            try
            {
                manager.OnOverheadNameTick(__instance, index);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"[RollOfTheScout] 头顶职业前缀·异常：{ex.Message}");
            }
        }
    }
}
