using System;

namespace RollOfTheScout
{
    /// <summary>
    /// 全局事件：由本插件自己的补丁（Patches/HookPatches.cs）在游戏事件发生时触发。
    /// </summary>
    public static class GlobalEvents
    {
        /// <summary>游戏食用（消耗）物品时触发：物品、食用者。</summary>
        public static Action<Item, Character> OnItemConsumed;

        /// <summary>童军领队的灵魂被解放（封印解放）时触发：解放阶段。</summary>
        public static Action<int> OnSoulFreed;
    }
}
