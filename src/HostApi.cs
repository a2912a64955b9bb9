/*
 * Wraps the game calls the host makes on characters: status changes, extra stamina, character
 * queries, inventory slots and network spawning. Status helpers build a delta array as long as the
 * character's current status array and send it in one RPC to all clients. Absolute values use a
 * separate RPC, so a repeated send does not stack. Inventory helpers look up every prefab name in
 * ItemDatabase before writing anything, then write slots through SetSlot, where item id 0 empties
 * a slot. Every spawn goes through the private Spawn, and missing references make methods return
 * quietly with false, 0 or null.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace RollOfTheScout;

/// <summary>
/// 房主对游戏的调用：状态（0..1 刻度，0.025 = 2.5 点）、石化（0..100 整数）、额外体力、角色、物品栏与生成。
/// 其他玩家要看到的变化都走角色 PhotonView 上的 RPC 或 PhotonNetwork.Instantiate。
/// </summary>
public static class HostApi
{
    /// <summary>额外体力发放前的调整（HostClassManager.Awake 设为程序员的溢出回绕）。</summary>
    public static Func<Character, float, float> ExtraStaminaAdjust;

    /// <summary>
    /// A fixed point 500 units below the origin, used by SpawnTransientItem instead of a
    /// character's position.
    /// </summary>
    private static readonly Vector3 TransientSpawnPosition = new Vector3(0f, -500f, 0f);

    // ============ 状态 ============

    public static void SendStatuses(Character c, float[] deltas)
    {
        if (c == null || c.photonView == null || deltas == null) return;
        // RpcTarget.All includes the sender, so the host applies the same deltas as everyone else.
        c.photonView.RPC("ApplyStatusesFromFloatArrayRPC", RpcTarget.All, deltas);
    }

    /// <summary>
    /// Fills all three slots with t; the two extra zero deltas add nothing, so ApplyStatus(c,
    /// Curse, 0.1f) sends only +0.1 curse.
    /// </summary>
    public static void ApplyStatus(Character c, CharacterAfflictions.STATUSTYPE t, float delta)
        => ApplyStatuses(c, t, delta, t, 0f, t, 0f);

    /// <summary>
    /// The third slot repeats t2 with a zero delta, leaving only the two given changes.
    /// </summary>
    public static void ApplyStatusPair(Character c, CharacterAfflictions.STATUSTYPE t1, float a1, CharacterAfflictions.STATUSTYPE t2, float a2)
        => ApplyStatuses(c, t1, a1, t2, a2, t2, 0f);

    public static void ApplyStatuses(Character c, CharacterAfflictions.STATUSTYPE t1, float a1,
        CharacterAfflictions.STATUSTYPE t2, float a2, CharacterAfflictions.STATUSTYPE t3, float a3)
    {
        if (c == null || c.refs == null || c.refs.afflictions == null) return;
        // An all-zero input sends no RPC at all.
        if (a1 == 0f && a2 == 0f && a3 == 0f) return;
        float[] deltas = new float[c.refs.afflictions.currentStatuses.Length];
        // += rather than = lets a repeated type sum: (Curse, 0.1, Curse, 0.05) sends +0.15 curse.
        // The enum value is used directly as the array index.
        deltas[(int)t1] += a1;
        deltas[(int)t2] += a2;
        deltas[(int)t3] += a3;
        SendStatuses(c, deltas);
    }

    /// <summary>
    /// Returns 0 when references are missing, which cannot be told apart from a real zero status.
    /// </summary>
    public static float GetStatus(Character c, CharacterAfflictions.STATUSTYPE t)
        => c != null && c.refs != null && c.refs.afflictions != null ? c.refs.afflictions.GetCurrentStatus(t) : 0f;

    /// <summary>直接设为绝对值，迟到的重发不会叠加。</summary>
    public static void SetStatusAbsolute(Character c, CharacterAfflictions.STATUSTYPE t, float value)
    {
        if (c == null || c.photonView == null) return;
        // The value stays on the 0..1 scale, and the enum is sent as its int value.
        c.photonView.RPC("RPCA_SetStatus", RpcTarget.All, (int)t, value);
    }

    /// <summary>只在本机扣减，不发 RPC。</summary>
    public static bool TrySubtractStatusLocalOnly(Character c, CharacterAfflictions.STATUSTYPE t, float amount)
    {
        if (c == null || c.refs == null || c.refs.afflictions == null) return false;
        c.refs.afflictions.SubtractStatus(t, amount);
        // Returns true once the references exist, whether or not the status actually changed.
        return true;
    }

    /// <summary>
    /// Scales 0..1 to 0..100 and rounds, so 0.37 becomes 37.
    /// </summary>
    public static int GetPetrify(Character c)
        => Mathf.RoundToInt(GetStatus(c, CharacterAfflictions.STATUSTYPE.Petrify) * 100f);

    /// <summary>
    /// Out-of-range input is clamped first (150 → 100 → 1.0, -5 → 0); dividing by 100f keeps the
    /// fraction, so 40 → 0.4.
    /// </summary>
    public static void SetPetrify(Character c, int percent)
        => SetStatusAbsolute(c, CharacterAfflictions.STATUSTYPE.Petrify, Mathf.Clamp(percent, 0, 100) / 100f);

    public static void ClearAllNegativeStatuses(Character c) => ClearNegativeStatuses(c, false, false);

    /// <summary>清除负面状态（负重由携带物决定，不清）；可保留诅咒 / 石化。</summary>
    public static void ClearNegativeStatuses(Character c, bool keepCurse, bool keepPetrify)
    {
        if (c == null || c.refs == null || c.refs.afflictions == null) return;
        float[] deltas = new float[c.refs.afflictions.currentStatuses.Length];
        // A delta of −1 spans the whole 0..1 scale for every status. The overrides below run after
        // the loop, so they take precedence.
        for (int i = 0; i < deltas.Length; i++) deltas[i] = -1f;
        deltas[(int)CharacterAfflictions.STATUSTYPE.Weight] = 0f;
        if (keepCurse) deltas[(int)CharacterAfflictions.STATUSTYPE.Curse] = 0f;
        if (keepPetrify) deltas[(int)CharacterAfflictions.STATUSTYPE.Petrify] = 0f;
        SendStatuses(c, deltas);
    }

    public static void BoostExtraStamina(Character c, float amount)
    {
        if (c == null || c.photonView == null) return;
        // The hook may rescale the amount or return 0. A zero result, like a zero input, sends no
        // RPC; negative amounts are still sent.
        if (ExtraStaminaAdjust != null) amount = ExtraStaminaAdjust(c, amount);
        if (amount == 0f) return;
        c.photonView.RPC("RPCA_AddExtraStamina", RpcTarget.All, amount);
    }

    // ============ 角色 ============

    /// <summary>房间里玩家的角色（含死亡 / 昏迷），不含机场里的和无主的。</summary>
    public static void FillActiveCharacters(List<Character> list)
    {
        // The caller's list is cleared first, so one buffer can be reused across calls without
        // allocating.
        list.Clear();
        foreach (Character c in Character.AllCharacters)
        {
            if (c == null || c.inAirport || c.photonView == null || c.photonView.Owner == null) continue;
            list.Add(c);
        }
    }

    public static List<Character> GetActiveCharacters()
    {
        var list = new List<Character>();
        FillActiveCharacters(list);
        return list;
    }

    /// <summary>以 center 为圆心 radius 米内的角色，含调用者自身与死者。</summary>
    public static List<Character> GetCharactersInRadius(Vector3 center, float radius)
    {
        List<Character> list = GetActiveCharacters();
        // The test is strictly greater-than, so a character exactly radius metres from center is
        // kept. Distance is measured from each character's Center.
        list.RemoveAll(c => Vector3.Distance(c.Center, center) > radius);
        return list;
    }

    public static bool EveryoneAlive()
    {
        // With no active characters this returns true, and a character without data counts as not
        // alive.
        foreach (Character c in GetActiveCharacters())
            if (c.data == null || c.data.dead || c.data.fullyPassedOut) return false;
        return true;
    }

    /// <summary>重进房间后仍不变的身份，按优先级：UserId、昵称、ActorNumber。</summary>
    public static void FillStableIdCandidates(Character c, List<string> candidates)
    {
        var owner = c != null && c.photonView != null ? c.photonView.Owner : null;
        if (owner == null) return;
        // Prefixes keep the kinds apart, so nickname "7" gives "n:7" and cannot match actor 7's
        // "a:7". The actor entry is always added last, so every owned character yields at least
        // one candidate.
        if (!string.IsNullOrEmpty(owner.UserId)) candidates.Add("u:" + owner.UserId);
        if (!string.IsNullOrEmpty(owner.NickName)) candidates.Add("n:" + owner.NickName);
        candidates.Add("a:" + owner.ActorNumber);
    }

    // ============ 物品栏 ============

    public static bool IsInventoryReady(Character c)
        => c != null && c.photonView != null && c.player != null && c.player.itemSlots != null && c.player.backpackSlot != null;

    public static bool HasEmptyItemSlot(Character c) => IsInventoryReady(c) && c.player.HasEmptySlot();

    public static bool HasBackpack(Character c) => IsInventoryReady(c) && !c.player.backpackSlot.IsEmpty();

    /// <summary>
    /// The slot id travels as a byte, so ids must lie in 0..255. Writing item id 0 empties the
    /// slot, which RemoveBackpack and RemoveItemsFromInventorySlots rely on.
    /// </summary>
    private static void SetSlot(Character c, int slotID, ushort itemID)
        => c.photonView.RPC("RPCA_SetSlot", RpcTarget.All, (byte)slotID, itemID);

    public static bool GiveItem(Character c, string prefabName, out ItemSlot slot)
        => GiveItemToInventorySlots(c, prefabName, out slot);

    /// <summary>放进第一个空的物品栏；物品栏满或预制体不存在时返回 false。</summary>
    public static bool GiveItemToInventorySlots(Character c, string prefabName, out ItemSlot slot)
    {
        slot = null;
        if (!IsInventoryReady(c) || !ItemDatabase.TryGetItem(prefabName, out Item prefab)) return false;
        // Only one item is given, into the first empty slot in array order.
        slot = Array.Find(c.player.itemSlots, s => s.IsEmpty());
        if (slot == null) return false;
        SetSlot(c, slot.itemSlotID, prefab.itemID);
        return true;
    }

    /// <summary>按顺序覆盖物品栏（先清空目标槽位再写入）。</summary>
    public static bool ForceGiveItemsToInventorySlots(Character c, List<string> prefabNames)
    {
        if (!IsInventoryReady(c) || prefabNames == null) return false;
        ItemSlot[] slots = c.player.itemSlots;
        // Names beyond the slot count are ignored, and slots past the list keep their contents:
        // two names on three slots overwrite slots 0 and 1 only. An empty list returns true
        // without changing anything.
        int n = Mathf.Min(prefabNames.Count, slots.Length);
        var ids = new ushort[n];
        for (int i = 0; i < n; i++)
        {
            // Every name is resolved before any slot is written, so one unknown name leaves the
            // inventory untouched.
            if (!ItemDatabase.TryGetItem(prefabNames[i], out Item prefab)) return false;
            ids[i] = prefab.itemID;
        }
        for (int i = 0; i < n; i++) SetSlot(c, slots[i].itemSlotID, ids[i]);
        return true;
    }

    /// <summary>生成物品并强制拿在手上（不进物品栏）。</summary>
    public static bool GiveItemForceHold(Character c, string prefabName, out Item held)
    {
        held = null;
        if (c == null || c.photonView == null || c.data == null) return false;
        // The item is spawned at the character's Center, then equipped on all clients by its
        // PhotonView id.
        held = SpawnItemAtFeet(c, prefabName);
        if (held == null) return false;
        c.photonView.RPC("RPCA_Equip", RpcTarget.All, held.photonView.ViewID);
        return true;
    }

    public static bool EquipBackpack(Character c, List<string> items) => EquipBackpack(c, "Backpack", items);

    /// <summary>装备背包（覆盖已装备的），内装 items 中的物品（最多装满背包）。</summary>
    public static bool EquipBackpack(Character c, string backpackPrefab, List<string> items = null)
    {
        if (!IsInventoryReady(c) || !ItemDatabase.TryGetItem(backpackPrefab, out Item backpack)) return false;
        BackpackSlot bag = c.player.backpackSlot;
        // Items beyond the backpack's content length are dropped, and a null list gives an empty
        // backpack.
        int n = items == null ? 0 : Mathf.Min(items.Count, bag.contents.Length);
        var ids = new ushort[n];
        for (int i = 0; i < n; i++)
        {
            if (!ItemDatabase.TryGetItem(items[i], out Item item)) return false;
            ids[i] = item.itemID;
        }
        // The backpack is written before its contents. Content i goes to slot id bag.itemSlotID +
        // 1 + i, so with a backpack slot id b the first item lands in b+1.
        SetSlot(c, bag.itemSlotID, backpack.itemID);
        for (int i = 0; i < n; i++) SetSlot(c, bag.itemSlotID + 1 + i, ids[i]);
        return true;
    }

    public static void RemoveBackpack(Character c)
    {
        if (HasBackpack(c)) SetSlot(c, c.player.backpackSlot.itemSlotID, 0);
    }

    /// <summary>清空物品栏中所有该预制体的物品，返回清掉的数量。</summary>
    public static int RemoveItemsFromInventorySlots(Character c, string prefabName)
    {
        if (!IsInventoryReady(c) || !ItemDatabase.TryGetItem(prefabName, out Item prefab)) return 0;
        int removed = 0;
        foreach (ItemSlot s in c.player.itemSlots)
        {
            // Matches by item id, so every slot holding that prefab is emptied, not just the
            // first.
            if (s == null || s.IsEmpty() || s.prefab.itemID != prefab.itemID) continue;
            SetSlot(c, s.itemSlotID, 0);
            removed++;
        }
        return removed;
    }

    /// <summary>神秘物品：从「神启-物品池」等概率抽取；池为空时按 Mystical 标签筛选。</summary>
    public static Item PickRandomMysticalPrefab()
    {
        var pool = new List<Item>();
        // Pool names unknown to ItemDatabase are skipped silently, so a pool containing only bad
        // names falls through to the tag filter.
        foreach (string name in WeightedPicker.ParseList(ModConfig.Leader.DivineItemPool.Value))
            if (ItemDatabase.TryGetItem(name, out Item item)) pool.Add(item);
        if (pool.Count == 0)
            pool = ItemDatabase.Instance.Objects.FindAll(i => i != null && (i.itemTags & Item.ItemTags.Mystical) != 0);
        // Random.Range with ints excludes the upper bound, so each index from 0 to Count−1 is
        // equally likely; an empty pool returns null.
        return pool.Count > 0 ? pool[UnityEngine.Random.Range(0, pool.Count)] : null;
    }

    public static bool GiveRandomMysticalItemToInventory(Character c, out string gifted)
    {
        Item proto = PickRandomMysticalPrefab();
        // gifted is set as soon as an item is picked, so it can be non-null while the method
        // returns false because no slot was empty.
        gifted = proto != null ? proto.gameObject.name : null;
        return proto != null && GiveItemToInventorySlots(c, gifted, out _);
    }

    // ============ 生成 ============

    private static Item Spawn(string prefabName, Vector3 position)
    {
        if (!ItemDatabase.TryGetItem(prefabName, out Item prefab)) return null;
        // Instantiation uses the prefab's GameObject name. The result is null if the prefab is
        // unknown or the spawned object has no Item.
        GameObject go = PhotonNetwork.Instantiate(prefab.gameObject.name, position, Quaternion.identity);
        return go != null ? go.GetComponent<Item>() : null;
    }

    public static Item SpawnItemAtFeet(Character c, string prefabName)
        => c != null ? Spawn(prefabName, c.Center) : null;

    /// <summary>在地图外生成一次性物品（喂食后销毁）。</summary>
    public static GameObject SpawnTransientItem(string prefabName)
    {
        Item item = Spawn(prefabName, TransientSpawnPosition);
        return item != null ? item.gameObject : null;
    }

    /// <summary>
    /// Spawns one unit above the given position, not at it.
    /// </summary>
    public static Item SpawnItemFixedNearCampfire(string prefabName, Vector3 campfirePos)
        => Spawn(prefabName, campfirePos + Vector3.up);
}
