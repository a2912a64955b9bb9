/*
 * Keeps a per-round record of which class each character holds, keyed by a stable string identity
 * rather than by the networked object, and picks new classes under per-class limits from
 * ModConfig. IdOf turns a character's PhotonView into that identity from HostApi's candidate list
 * and records a claim, so two live views never resolve to one id. GetClass reads the ledger
 * through a per-view cache. Assign, TryReassign and ForceAssign all write through SetEntry, which
 * keeps the per-class headcounts in step and empties that cache. The enabled flags, minimums,
 * maximums and weights are read from config on every call, so a config change affects the next
 * pick, not past ones.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace RollOfTheScout
{
    /// <summary>
    /// 每个角色身份的职业记录。
    /// 职业在本局内不变；只有重抽或强制指定会改写。
    /// </summary>
    public sealed class ClassLedger
    {
        /// <summary>
        /// The ledger itself, stable id to class. Its Count is what IsFull measures against
        /// TotalCapacity. An id taken over from a departed claim holder also inherits its entry
        /// here.
        /// </summary>
        private readonly Dictionary<string, ClassType> _byId = new Dictionary<string, ClassType>();

        // PhotonView → 角色 ID 的缓存。
        // 键用 PhotonView 而不是角色实例。
        private readonly Dictionary<PhotonView, string> _idByView = new Dictionary<PhotonView, string>();
        // 稳定 ID 的占坑簿：ID → 占着它的 PhotonView 的编号。
        // 编号：> 0 玩家的 ActorNumber；< 0 无主 View 的 ViewID 取负；
        //       0 永远算作仍在占用。
        private readonly Dictionary<string, int> _claimById = new Dictionary<string, int>();

        // —— 职业缓存 ——
        private readonly Dictionary<PhotonView, ClassType> _classByView = new Dictionary<PhotonView, ClassType>();
        /// <summary>
        /// Headcount per class, changed only by SetEntry and never holding an entry for None.
        /// HasClassInRoom, IsCapped checks and the minimum-deficit check in PickByWeight all read
        /// it, so it must match _byId for caps to hold.
        /// </summary>
        private readonly Dictionary<ClassType, int> _countByType = new Dictionary<ClassType, int>();

        /// <summary>
        /// Counts ledger ids, including ids whose views have left, so it can stay above the number
        /// of characters in the room.
        /// </summary>
        public int Count => _byId.Count;

        /// <summary>
        /// All five maps are cleared together. Clearing only _byId would leave stale headcounts
        /// that make classes look capped. Keeping _idByView or _claimById would carry old
        /// identities into the next round.
        /// </summary>
        public void Clear()
        {
            _byId.Clear();
            _idByView.Clear();
            _classByView.Clear();
            _claimById.Clear();
            _countByType.Clear();
        }

        /// <summary>
        /// Single write path for the ledger. Example: an id held Doctor with Doctor count 2 and
        /// Mage count 0; setting Mage leaves Doctor at 1 and Mage at 1 and replaces the entry.
        /// Writing the class it already holds returns at once, so counts are never bumped twice.
        /// </summary>
        private void SetEntry(string id, ClassType type)
        {
            if (_byId.TryGetValue(id, out var old) && old == type) return;

            // The old class is released first. Max(0, …) keeps the count from going negative if
            // the count map and ledger ever disagree.
            if (_byId.TryGetValue(id, out var previous) && previous != ClassType.None)
                _countByType[previous] = Mathf.Max(0, (_countByType.TryGetValue(previous, out var c) ? c : 0) - 1);

            _byId[id] = type;

            if (type != ClassType.None)
                _countByType[type] = (_countByType.TryGetValue(type, out var c) ? c : 0) + 1;

            // The whole view cache is dropped because it maps views, not ids, to classes, and this
            // method cannot tell which views resolve to this id. Without it GetClass would keep
            // returning the previous class.
            _classByView.Clear();
        }

        /// <summary>本房间里有没有任何此职业的角色。</summary>
        public bool HasClassInRoom(ClassType type) => _countByType.TryGetValue(type, out var count) && count > 0;

        /// <summary>只查账本里已有的记录；不分配，也不做任何判定。</summary>
        public bool TryGet(string id, out ClassType type)
        {
            // A null or empty id, which is what IdOf yields for an unrecognised character, returns
            // false before the lookup; Dictionary would throw on a null key.
            type = ClassType.None;
            return !string.IsNullOrEmpty(id) && _byId.TryGetValue(id, out type);
        }

        // ============ 稳定身份 ============

        /// <summary>
        /// 角色的稳定标识：按候选顺序取第一个没被其他仍在场的 View 占着的 ID；
        /// 候选都被占时退到地址型标识（a:ActorNumber / v:ViewID）。
        /// 没有任何候选时返回 null，且不缓存。
        /// </summary>
        public string IdOf(Character character)
        {
            if (character == null) return null;
            var view = character.photonView;
            if (view == null) return null;

            // Once a view has an id it keeps it until Clear, even if its candidates or claims
            // change later.
            if (_idByView.TryGetValue(view, out var cached)) return cached;

            // Claim key for this view: the owner's ActorNumber when owned, else the ViewID
            // negated. Example: actor 3 gives 3; an unowned view with ViewID 1001 gives -1001.
            // IsClaimActive decodes the same scheme.
            int viewKey = view.Owner != null ? view.Owner.ActorNumber : -view.ViewID;

            var candidates = new List<string>(4);
            // HostApi fills the list in preference order; the loop below takes the first usable
            // entry.
            HostApi.FillStableIdCandidates(character, candidates);
            // Nothing is cached or claimed here, so a later call can try again once candidates
            // exist.
            if (candidates.Count == 0)
                return null;

            string stable = null;
            for (int i = 0; i < candidates.Count; i++)
            {
                string id = candidates[i];
                // A candidate is usable when nobody claimed it, when this same key claimed it, or
                // when the claim holder has left. Example: id "x" claimed by actor 5 who is no
                // longer in the room goes to this view, together with any class recorded under
                // "x".
                if (!_claimById.TryGetValue(id, out int owner) || owner == viewKey || !IsClaimActive(owner))
                {
                    stable = id;
                    break;
                }
            }

            // Fallback address id, not checked against claims. Example: a view owned by actor 7
            // becomes "a:7"; an unowned view with ViewID 1001 becomes "v:1001".
            if (string.IsNullOrEmpty(stable))
                stable = view.Owner != null ? "a:" + view.Owner.ActorNumber : "v:" + view.ViewID;

            // Caching and claiming happen together, so the claim book always points at the view
            // that last resolved the id.
            _idByView[view] = stable;
            _claimById[stable] = viewKey;

            // The candidate list is logged only when there was a choice to make.
            if (candidates.Count > 1)
                Plugin.Log.LogInfo($"[ClassLedger] 稳定标识：{Nick(character)} → {stable}（候选：{string.Join(" | ", candidates)}）");
            else
                Plugin.Log.LogInfo($"[ClassLedger] 稳定标识：{Nick(character)} → {stable}");

            return stable;
        }

        /// <summary>占坑的 PhotonView 编号还作不作数。</summary>
        private static bool IsClaimActive(int claimKey)
        {
            // Key 0 never expires, so an id claimed under 0 is never taken over.
            if (claimKey == 0) return true;
            if (claimKey > 0)
            {
                var room = PhotonNetwork.CurrentRoom;
                // Positive keys are actor numbers. Without a current room every claim counts as
                // active, so nothing is taken over while out of a room.
                return room == null || room.GetPlayer(claimKey, false) != null;
            }
            // Negative keys hold a negated ViewID; the claim lasts while that view can still be
            // found.
            return PhotonView.Find(-claimKey) != null;
        }

        /// <summary>角色本局的职业；没有记录按 None 算。</summary>
        public ClassType GetClass(Character character)
        {
            if (character == null) return ClassType.None;
            var view = character.photonView;
            if (view == null) return ClassType.None;

            // Cache hit skips IdOf and the ledger lookup; every SetEntry and Clear empties this
            // cache.
            if (_classByView.TryGetValue(view, out var cached)) return cached;

            // If IdOf gives null, TryGet fails and None is cached for this view. It stays None
            // until the next SetEntry or Clear, even if candidates appear later.
            var type = TryGet(IdOf(character), out var recorded) ? recorded : ClassType.None;
            _classByView[view] = type;
            return type;
        }

        // ============ 分配 ============

        /// <summary>总容量 = 所有已启用职业的最大人数之和；任一启用职业不限人数（Max=0）时为 int.MaxValue。</summary>
        public int TotalCapacity()
        {
            // Sums MaxPlayers over enabled classes; minimums play no part. Example: only Doctor
            // (max 2) and Mage (max 3) enabled gives 5; enabling any class with max 0 returns
            // int.MaxValue at once. MilesSoul is summed whenever enabled, even when its beach-only
            // rule keeps it out of GetEnabledClasses.
            int capacity = 0;
            if (ModConfig.Explorer.Enabled.Value) { int m = MaxOf(ClassType.Explorer);      if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Leader.Enabled.Value) { int m = MaxOf(ClassType.Leader);      if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Logistician.Enabled.Value) { int m = MaxOf(ClassType.Logistician); if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Doctor.Enabled.Value) { int m = MaxOf(ClassType.Doctor);      if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Assassin.Enabled.Value) { int m = MaxOf(ClassType.Assassin);    if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Pandora.Enabled.Value) { int m = MaxOf(ClassType.Pandora);     if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Necromancer.Enabled.Value) { int m = MaxOf(ClassType.Necromancer); if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.M.Enabled.Value) { int m = MaxOf(ClassType.M);           if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Savage.Enabled.Value) { int m = MaxOf(ClassType.Savage);      if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Scout.Enabled.Value) { int m = MaxOf(ClassType.Scout);        if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.StandardBearer.Enabled.Value) { int m = MaxOf(ClassType.StandardBearer); if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Dancer.Enabled.Value) { int m = MaxOf(ClassType.Dancer);         if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Veltavan.Enabled.Value) { int m = MaxOf(ClassType.Veltavan);        if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Saint.Enabled.Value) { int m = MaxOf(ClassType.Saint);         if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Mage.Enabled.Value) { int m = MaxOf(ClassType.Mage);          if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Challenger.Enabled.Value) { int m = MaxOf(ClassType.Challenger);   if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.MasterChef.Enabled.Value) { int m = MaxOf(ClassType.MasterChef);   if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Cook.Enabled.Value) { int m = MaxOf(ClassType.Cook);         if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Pacifist.Enabled.Value) { int m = MaxOf(ClassType.Pacifist);     if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Hamster.Enabled.Value) { int m = MaxOf(ClassType.Hamster);      if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Firefighter.Enabled.Value) { int m = MaxOf(ClassType.Firefighter);  if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Narcissist.Enabled.Value) { int m = MaxOf(ClassType.Narcissist);   if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.LoneWolf.Enabled.Value) { int m = MaxOf(ClassType.LoneWolf);     if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Gunner.Enabled.Value) { int m = MaxOf(ClassType.Gunner);       if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Band.Enabled.Value) { int m = MaxOf(ClassType.Band);         if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.MilesSoul.Enabled.Value) { int m = MaxOf(ClassType.MilesSoul);    if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Qu.Enabled.Value) { int m = MaxOf(ClassType.Qu);           if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Astronaut.Enabled.Value) { int m = MaxOf(ClassType.Astronaut);    if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Langwang.Enabled.Value) { int m = MaxOf(ClassType.Langwang);     if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.Programmer.Enabled.Value) { int m = MaxOf(ClassType.Programmer);   if (m <= 0) return int.MaxValue; capacity += m; }
            if (ModConfig.ATacv.Enabled.Value) { int m = MaxOf(ClassType.ATacv);        if (m <= 0) return int.MaxValue; capacity += m; }
            return capacity;
        }

        /// <summary>
        /// Compares recorded ids, including forced ones and ids of departed views, against
        /// capacity.
        /// </summary>
        public bool IsFull() => Count >= TotalCapacity();

        /// <summary>为角色分配一个新职业。认不出角色、没有开启任何职业或所有名额已满时返回 None。</summary>
        public ClassType Assign(Character character)
        {
            // An id already in the ledger is not skipped: the new pick replaces it, and SetEntry
            // moves the counts.
            string id = IdOf(character);
            if (string.IsNullOrEmpty(id)) return ClassType.None;

            var enabled = GetEnabledClasses();
            if (enabled.Count == 0) return ClassType.None;

            // RandomAssign selects weighted picking with minimum filling; otherwise the first
            // uncapped class in list order wins.
            var type = ModConfig.General.RandomAssign.Value ? PickByWeight(enabled) : PickInOrder(enabled);
            if (type == ClassType.None)
            {
                Plugin.Log.LogInfo($"[ClassLedger] 所有职业名额已满，{Nick(character)} 本次不分配职业。");
                return ClassType.None;
            }

            SetEntry(id, type);
            Plugin.Log.LogInfo($"[ClassLedger] 分配职业：{Nick(character)} → {Describe(type)}");
            return type;
        }

        /// <summary>重抽既有职业：从其它已经启用且未满的职业里加权挑一个，旧职业人数减一、新的加一。
        /// 没有可换的职业时返回 false，账本不动。</summary>
        public bool TryReassign(Character character, out ClassType oldType, out ClassType newType)
        {
            // Both outs are set first, so every false return reports None for a new class.
            oldType = ClassType.None;
            newType = ClassType.None;

            string id = IdOf(character);
            if (string.IsNullOrEmpty(id)) return false;
            // Only ids already in the ledger can be rerolled.
            if (!_byId.TryGetValue(id, out oldType)) return false;

            var pool = new List<ClassType>();
            foreach (var t in GetEnabledClasses())
            {
                // The current class is excluded, and caps use counts that still include this
                // character under its old class.
                if (t != oldType && !IsCapped(t, CountOf(t)))
                    pool.Add(t);
            }
            // 没得换就保持原样：绝不把账本改成「无职业」
            if (pool.Count == 0) return false;

            newType = WeightedPick(pool);
            if (newType == ClassType.None) return false;

            SetEntry(id, newType);
            return true;
        }

        /// <summary>把一个角色钉在指定职业上；只动账本、不看名额。
        /// 职业已经是它或认不出角色时返回 false。</summary>
        public bool ForceAssign(Character character, ClassType type)
        {
            // Pinning to None is refused, so the ledger never records None through this path.
            if (type == ClassType.None) return false;
            string id = IdOf(character);
            if (string.IsNullOrEmpty(id)) return false;
            // Skipping an unchanged class lets callers use the false result to skip follow-up
            // work.
            if (_byId.TryGetValue(id, out var cur) && cur == type) return false;

            // Enabled flags and caps are not checked. A class can go past its max, after which
            // IsCapped keeps it out of every pick until its count falls.
            SetEntry(id, type);
            return true;
        }

        /// <summary>
        /// Log label such as "Name(#3)", or "?" when the view has no owner.
        /// </summary>
        private static string Nick(Character character)
        {
            if (character == null || character.photonView == null || character.photonView.Owner == null)
                return "?";
            return $"{character.photonView.Owner.NickName}(#{character.photonView.Owner.ActorNumber})";
        }

        /// <summary>
        /// List order sets PickInOrder's priority and the order of cumulative ranges in
        /// WeightedPick.
        /// </summary>
        private static List<ClassType> GetEnabledClasses()
        {
            var list = new List<ClassType>();
            if (ModConfig.Explorer.Enabled.Value) list.Add(ClassType.Explorer);
            if (ModConfig.Leader.Enabled.Value) list.Add(ClassType.Leader);
            if (ModConfig.Logistician.Enabled.Value) list.Add(ClassType.Logistician);
            if (ModConfig.Doctor.Enabled.Value) list.Add(ClassType.Doctor);
            if (ModConfig.Assassin.Enabled.Value) list.Add(ClassType.Assassin);
            if (ModConfig.Pandora.Enabled.Value) list.Add(ClassType.Pandora);
            if (ModConfig.Necromancer.Enabled.Value) list.Add(ClassType.Necromancer);
            if (ModConfig.M.Enabled.Value) list.Add(ClassType.M);
            if (ModConfig.Savage.Enabled.Value) list.Add(ClassType.Savage);
            if (ModConfig.Scout.Enabled.Value) list.Add(ClassType.Scout);
            if (ModConfig.StandardBearer.Enabled.Value) list.Add(ClassType.StandardBearer);
            if (ModConfig.Dancer.Enabled.Value) list.Add(ClassType.Dancer);
            if (ModConfig.Veltavan.Enabled.Value) list.Add(ClassType.Veltavan);
            if (ModConfig.Saint.Enabled.Value) list.Add(ClassType.Saint);
            if (ModConfig.Mage.Enabled.Value) list.Add(ClassType.Mage);
            if (ModConfig.Challenger.Enabled.Value) list.Add(ClassType.Challenger);
            if (ModConfig.MasterChef.Enabled.Value) list.Add(ClassType.MasterChef);
            if (ModConfig.Cook.Enabled.Value) list.Add(ClassType.Cook);
            if (ModConfig.Pacifist.Enabled.Value) list.Add(ClassType.Pacifist);
            if (ModConfig.Hamster.Enabled.Value) list.Add(ClassType.Hamster);
            if (ModConfig.Firefighter.Enabled.Value) list.Add(ClassType.Firefighter);
            if (ModConfig.Narcissist.Enabled.Value) list.Add(ClassType.Narcissist);
            if (ModConfig.LoneWolf.Enabled.Value) list.Add(ClassType.LoneWolf);
            if (ModConfig.Gunner.Enabled.Value) list.Add(ClassType.Gunner);
            if (ModConfig.Band.Enabled.Value) list.Add(ClassType.Band);
            // MilesSoul needs its enabled flag and MilesSoulSelectableNow; it is the only class
            // with an extra condition.
            if (ModConfig.MilesSoul.Enabled.Value && MilesSoulSelectableNow()) list.Add(ClassType.MilesSoul);
            if (ModConfig.Qu.Enabled.Value) list.Add(ClassType.Qu);
            if (ModConfig.Astronaut.Enabled.Value) list.Add(ClassType.Astronaut);
            if (ModConfig.Langwang.Enabled.Value) list.Add(ClassType.Langwang);
            if (ModConfig.Programmer.Enabled.Value) list.Add(ClassType.Programmer);
            if (ModConfig.ATacv.Enabled.Value) list.Add(ClassType.ATacv);
            return list;
        }

        /// <summary>迈尔斯残魂现在能不能被抽到：开了「仅海滩」时，过了海滩就不再参与抽取。</summary>
        private static bool MilesSoulSelectableNow()
            => !ModConfig.MilesSoul.BeachOnly.Value || !HostClassManager.MilesPastBeach();

        /// <summary>
        /// Classes absent from the count map read as 0.
        /// </summary>
        private int CountOf(ClassType type)
            => _countByType.TryGetValue(type, out var c) ? c : 0;

        /// <summary>当前是否达到该职业的最大人数（Max=0 视为不限）。</summary>
        private static bool IsCapped(ClassType type, int current)
        {
            // A cap of 0 means unlimited. Example: cap 2 with 2 holders is capped; with 1 holder
            // it is not.
            int cap = MaxOf(type);
            return cap > 0 && current >= cap;
        }

        // 加权分配：先填补人数低于最低人数的职业，没有的话再在全部未满的职业里抽。
        private ClassType PickByWeight(List<ClassType> enabled)
        {
            // Deficit classes are below their minimum and still under cap. Example: Doctor min 1
            // with 0 holders makes Doctor the only candidate, whatever its weight.
            var deficits = new List<ClassType>();
            foreach (var t in enabled)
            {
                int count = CountOf(t);
                if (count < MinOf(t) && !IsCapped(t, count)) deficits.Add(t);
            }
            // Without any deficit, every enabled class competes.
            var candidates = deficits.Count > 0 ? deficits : enabled;

            // This cap filter matters for the enabled-list fallback, since deficit classes were
            // already checked against caps.
            var pool = new List<ClassType>();
            foreach (var t in candidates)
            {
                if (!IsCapped(t, CountOf(t))) pool.Add(t);
            }
            // Every candidate capped means no class; Assign logs this and leaves the ledger
            // unchanged.
            if (pool.Count == 0) return ClassType.None;

            return WeightedPick(pool);
        }

        /// <summary>顺序分配：按职业顺序取第一个未满的职业。</summary>
        private ClassType PickInOrder(List<ClassType> enabled)
        {
            // Fills the earliest uncapped class first; if it is unlimited, every character gets
            // it.
            foreach (var t in enabled)
            {
                if (!IsCapped(t, CountOf(t))) return t;
            }
            return ClassType.None;
        }

        /// <summary>
        /// Cumulative-range pick. Example: weights 3, 0, 1 give total 4; Random.Range(0, 4) yields
        /// 0 to 3, so rolls 0 to 2 pick the first class, 3 picks the third, and the zero-weight
        /// class is never picked.
        /// </summary>
        private ClassType WeightedPick(List<ClassType> pool)
        {
            int total = 0;
            foreach (var t in pool) total += WeightOf(t);
            // When all weights are 0, every pool member is equally likely, so a pool of zero
            // weights still yields a class.
            if (total <= 0) return pool[Random.Range(0, pool.Count)];

            int roll = Random.Range(0, total);
            int acc = 0;
            foreach (var t in pool)
            {
                acc += WeightOf(t);
                if (roll < acc) return t;
            }
            return pool[pool.Count - 1];
        }

        /// <summary>
        /// Negative configured weights count as 0, and types not listed, None included, weigh 0.
        /// </summary>
        private static int WeightOf(ClassType type) => type switch
        {
            ClassType.Explorer => Mathf.Max(0, ModConfig.Explorer.Weight.Value),
            ClassType.Leader => Mathf.Max(0, ModConfig.Leader.Weight.Value),
            ClassType.Logistician => Mathf.Max(0, ModConfig.Logistician.Weight.Value),
            ClassType.Doctor => Mathf.Max(0, ModConfig.Doctor.Weight.Value),
            ClassType.Assassin => Mathf.Max(0, ModConfig.Assassin.Weight.Value),
            ClassType.Pandora => Mathf.Max(0, ModConfig.Pandora.Weight.Value),
            ClassType.Necromancer => Mathf.Max(0, ModConfig.Necromancer.Weight.Value),
            ClassType.M => Mathf.Max(0, ModConfig.M.Weight.Value),
            ClassType.Savage => Mathf.Max(0, ModConfig.Savage.Weight.Value),
            ClassType.Scout => Mathf.Max(0, ModConfig.Scout.Weight.Value),
            ClassType.StandardBearer => Mathf.Max(0, ModConfig.StandardBearer.Weight.Value),
            ClassType.Dancer => Mathf.Max(0, ModConfig.Dancer.Weight.Value),
            ClassType.Veltavan => Mathf.Max(0, ModConfig.Veltavan.Weight.Value),
            ClassType.Saint => Mathf.Max(0, ModConfig.Saint.Weight.Value),
            ClassType.Mage => Mathf.Max(0, ModConfig.Mage.Weight.Value),
            ClassType.Challenger => Mathf.Max(0, ModConfig.Challenger.Weight.Value),
            ClassType.MasterChef => Mathf.Max(0, ModConfig.MasterChef.Weight.Value),
            ClassType.Cook => Mathf.Max(0, ModConfig.Cook.Weight.Value),
            ClassType.Pacifist => Mathf.Max(0, ModConfig.Pacifist.Weight.Value),
            ClassType.Hamster => Mathf.Max(0, ModConfig.Hamster.Weight.Value),
            ClassType.Firefighter => Mathf.Max(0, ModConfig.Firefighter.Weight.Value),
            ClassType.Narcissist => Mathf.Max(0, ModConfig.Narcissist.Weight.Value),
            ClassType.LoneWolf => Mathf.Max(0, ModConfig.LoneWolf.Weight.Value),
            ClassType.Gunner => Mathf.Max(0, ModConfig.Gunner.Weight.Value),
            ClassType.Band => Mathf.Max(0, ModConfig.Band.Weight.Value),
            ClassType.MilesSoul => Mathf.Max(0, ModConfig.MilesSoul.Weight.Value),
            ClassType.Qu => Mathf.Max(0, ModConfig.Qu.Weight.Value),
            ClassType.Astronaut => Mathf.Max(0, ModConfig.Astronaut.Weight.Value),
            ClassType.Langwang => Mathf.Max(0, ModConfig.Langwang.Weight.Value),
            ClassType.Programmer => Mathf.Max(0, ModConfig.Programmer.Weight.Value),
            ClassType.ATacv => Mathf.Max(0, ModConfig.ATacv.Weight.Value),
            _ => 0,
        };

        // ============ 读配置 ============

        private static int MaxOf(ClassType type) => type switch
        {
            ClassType.Explorer => Mathf.Max(0, ModConfig.Explorer.MaxPlayers.Value),
            ClassType.Leader => Mathf.Max(0, ModConfig.Leader.MaxPlayers.Value),
            ClassType.Logistician => Mathf.Max(0, ModConfig.Logistician.MaxPlayers.Value),
            ClassType.Doctor => Mathf.Max(0, ModConfig.Doctor.MaxPlayers.Value),
            ClassType.Assassin => Mathf.Max(0, ModConfig.Assassin.MaxPlayers.Value),
            ClassType.Pandora => Mathf.Max(0, ModConfig.Pandora.MaxPlayers.Value),
            ClassType.Necromancer => Mathf.Max(0, ModConfig.Necromancer.MaxPlayers.Value),
            ClassType.M => Mathf.Max(0, ModConfig.M.MaxPlayers.Value),
            ClassType.Savage => Mathf.Max(0, ModConfig.Savage.MaxPlayers.Value),
            ClassType.Scout => Mathf.Max(0, ModConfig.Scout.MaxPlayers.Value),
            ClassType.StandardBearer => Mathf.Max(0, ModConfig.StandardBearer.MaxPlayers.Value),
            ClassType.Dancer => Mathf.Max(0, ModConfig.Dancer.MaxPlayers.Value),
            ClassType.Veltavan => Mathf.Max(0, ModConfig.Veltavan.MaxPlayers.Value),
            ClassType.Saint => Mathf.Max(0, ModConfig.Saint.MaxPlayers.Value),
            ClassType.Mage => Mathf.Max(0, ModConfig.Mage.MaxPlayers.Value),
            ClassType.Challenger => Mathf.Max(0, ModConfig.Challenger.MaxPlayers.Value),
            ClassType.MasterChef => Mathf.Max(0, ModConfig.MasterChef.MaxPlayers.Value),
            ClassType.Cook => Mathf.Max(0, ModConfig.Cook.MaxPlayers.Value),
            ClassType.Pacifist => Mathf.Max(0, ModConfig.Pacifist.MaxPlayers.Value),
            ClassType.Hamster => Mathf.Max(0, ModConfig.Hamster.MaxPlayers.Value),
            ClassType.Firefighter => Mathf.Max(0, ModConfig.Firefighter.MaxPlayers.Value),
            ClassType.Narcissist => Mathf.Max(0, ModConfig.Narcissist.MaxPlayers.Value),
            ClassType.LoneWolf => Mathf.Max(0, ModConfig.LoneWolf.MaxPlayers.Value),
            ClassType.Gunner => Mathf.Max(0, ModConfig.Gunner.MaxPlayers.Value),
            ClassType.Band => Mathf.Max(0, ModConfig.Band.MaxPlayers.Value),
            ClassType.MilesSoul => Mathf.Max(0, ModConfig.MilesSoul.MaxPlayers.Value),
            ClassType.Qu => Mathf.Max(0, ModConfig.Qu.MaxPlayers.Value),
            ClassType.Astronaut => Mathf.Max(0, ModConfig.Astronaut.MaxPlayers.Value),
            ClassType.Langwang => Mathf.Max(0, ModConfig.Langwang.MaxPlayers.Value),
            ClassType.Programmer => Mathf.Max(0, ModConfig.Programmer.MaxPlayers.Value),
            ClassType.ATacv => Mathf.Max(0, ModConfig.ATacv.MaxPlayers.Value),
            _ => 0,
        };

        /// <summary>
        /// Negative minimums count as 0, and a minimum of 0 never creates a deficit in
        /// PickByWeight.
        /// </summary>
        private static int MinOf(ClassType type) => type switch
        {
            ClassType.Explorer => Mathf.Max(0, ModConfig.Explorer.MinPlayers.Value),
            ClassType.Leader => Mathf.Max(0, ModConfig.Leader.MinPlayers.Value),
            ClassType.Logistician => Mathf.Max(0, ModConfig.Logistician.MinPlayers.Value),
            ClassType.Doctor => Mathf.Max(0, ModConfig.Doctor.MinPlayers.Value),
            ClassType.Assassin => Mathf.Max(0, ModConfig.Assassin.MinPlayers.Value),
            ClassType.Pandora => Mathf.Max(0, ModConfig.Pandora.MinPlayers.Value),
            ClassType.Necromancer => Mathf.Max(0, ModConfig.Necromancer.MinPlayers.Value),
            ClassType.M => Mathf.Max(0, ModConfig.M.MinPlayers.Value),
            ClassType.Savage => Mathf.Max(0, ModConfig.Savage.MinPlayers.Value),
            ClassType.Scout => Mathf.Max(0, ModConfig.Scout.MinPlayers.Value),
            ClassType.StandardBearer => Mathf.Max(0, ModConfig.StandardBearer.MinPlayers.Value),
            ClassType.Dancer => Mathf.Max(0, ModConfig.Dancer.MinPlayers.Value),
            ClassType.Veltavan => Mathf.Max(0, ModConfig.Veltavan.MinPlayers.Value),
            ClassType.Saint => Mathf.Max(0, ModConfig.Saint.MinPlayers.Value),
            ClassType.Mage => Mathf.Max(0, ModConfig.Mage.MinPlayers.Value),
            ClassType.Challenger => Mathf.Max(0, ModConfig.Challenger.MinPlayers.Value),
            ClassType.MasterChef => Mathf.Max(0, ModConfig.MasterChef.MinPlayers.Value),
            ClassType.Cook => Mathf.Max(0, ModConfig.Cook.MinPlayers.Value),
            ClassType.Pacifist => Mathf.Max(0, ModConfig.Pacifist.MinPlayers.Value),
            ClassType.Hamster => Mathf.Max(0, ModConfig.Hamster.MinPlayers.Value),
            ClassType.Firefighter => Mathf.Max(0, ModConfig.Firefighter.MinPlayers.Value),
            ClassType.Narcissist => Mathf.Max(0, ModConfig.Narcissist.MinPlayers.Value),
            ClassType.LoneWolf => Mathf.Max(0, ModConfig.LoneWolf.MinPlayers.Value),
            ClassType.Gunner => Mathf.Max(0, ModConfig.Gunner.MinPlayers.Value),
            ClassType.Band => Mathf.Max(0, ModConfig.Band.MinPlayers.Value),
            ClassType.MilesSoul => Mathf.Max(0, ModConfig.MilesSoul.MinPlayers.Value),
            ClassType.Qu => Mathf.Max(0, ModConfig.Qu.MinPlayers.Value),
            ClassType.Astronaut => Mathf.Max(0, ModConfig.Astronaut.MinPlayers.Value),
            ClassType.Langwang => Mathf.Max(0, ModConfig.Langwang.MinPlayers.Value),
            ClassType.Programmer => Mathf.Max(0, ModConfig.Programmer.MinPlayers.Value),
            ClassType.ATacv => Mathf.Max(0, ModConfig.ATacv.MinPlayers.Value),
            _ => 0,
        };

        /// <summary>
        /// Display names used in log lines; None and any unlisted type fall to the default label.
        /// </summary>
        public static string Describe(ClassType type) => type switch
        {
            ClassType.Explorer => "先驱",
            ClassType.Leader => "领袖",
            ClassType.Logistician => "后勤",
            ClassType.Doctor => "医生",
            ClassType.Assassin => "刺客",
            ClassType.Pandora => "潘多拉之子",
            ClassType.Necromancer => "死灵法师",
            ClassType.M => "M",
            ClassType.Savage => "野人",
            ClassType.Scout => "童军",
            ClassType.StandardBearer => "旗手",
            ClassType.Dancer => "舞王",
            ClassType.Veltavan => "待皓",
            ClassType.Saint => "圣人",
            ClassType.Mage => "法师",
            ClassType.Challenger => "挑战者",
            ClassType.MasterChef => "特级厨师",
            ClassType.Cook => "炊事员",
            ClassType.Pacifist => "和平主义者",
            ClassType.Hamster => "仓鼠",
            ClassType.Firefighter => "救火队员",
            ClassType.Narcissist => "自恋狂",
            ClassType.LoneWolf => "独狼",
            ClassType.Gunner => "炮手",
            ClassType.Band => "乐队成员",
            ClassType.MilesSoul => "迈尔斯残魂",
            ClassType.Qu => "区",
            ClassType.Astronaut => "太空人",
            ClassType.Langwang => "榔王",
            ClassType.Programmer => "程序员",
            ClassType.ATacv => "ATacv",
            _ => "无职业",
        };
    }
}
