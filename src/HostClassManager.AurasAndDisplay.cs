/*
 * Runs the host's class effects and the class display that every peer sees. Aura methods query
 * characters within a configured radius and change their status through HostApi; the challenger
 * hook adds injury to the holder. The master builds a snapshot of classes, names, keywords, intros
 * and perk sources from its ledger and broadcasts it through ClassDisplayNet. Clients accept it in
 * OnEvent only from the current master and store it in remote tables, which the display code reads
 * in place of the ledger. Toasts live in two index-aligned lists, _toasts and _toastExpiries, plus
 * a _toastVersion counter. The class list and intro are drawn by a native overlay when it is
 * ready, and by OnGUI otherwise, with caches keyed by signatures and versions.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Zorro.Core;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        /// <summary>Doctor's nursing aura: reduces the injury of characters inside the configured radius.</summary>
        private void DoNursing(Character doctor)
        {
            float radius = ModConfig.Doctor.NursingRadius.Value;
            float ally = ModConfig.Doctor.NursingAlly.Value;
            float selfMultiplier = ModConfig.Doctor.NursingSelfMultiplier.Value;
            // The doctor is in the radius query too, so the doctor is healed as well; only the
            // doctor's amount is scaled by selfMultiplier. Example: ally 0.05 and selfMultiplier
            // 0.5 give each ally 0.05 and the doctor 0.025.
            foreach (Character character in HostApi.GetCharactersInRadius(doctor.Center, radius))
            {
                bool self = character == doctor;
                float amount = ally * (self ? selfMultiplier : 1f);
                // A zero or negative result is skipped rather than applied, so a self multiplier
                // of 0 leaves the doctor out and a non-positive ally value turns the aura off.
                if (amount <= 0f)
                {
                    continue;
                }

                // The amount is negated, so a positive config value removes injury instead of
                // adding it.
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, -amount);
            }
        }

        /// <summary>在亡灵光环半径内给活人施加中毒，给骨人注入额外耐力；超然物外的玩家免疫中毒。</summary>
        private void DoNecromancerAura(Character necromancer)
        {
            float radius = ModConfig.Necromancer.AuraRadius.Value;
            // A non-positive radius turns the whole aura off before any character query.
            if (radius <= 0f)
            {
                return;
            }
            float poison = ModConfig.Necromancer.AuraHumanPoison.Value;
            float stamina = ModConfig.Necromancer.AuraSkeletonStamina.Value;
            // Both effects are tested with != 0, so negative values pass through to ApplyStatus
            // and BoostExtraStamina; only both being exactly zero skips the query.
            if (poison == 0f && stamina == 0f)
            {
                return;
            }

            foreach (Character character in HostApi.GetCharactersInRadius(necromancer.Center, radius))
            {
                // IsDead also treats fully passed-out characters as dead, so they get neither
                // effect.
                if (character == null || character == necromancer || IsDead(character))
                {
                    continue;
                }
                // A skeleton gets only the stamina boost and never the poison, even when stamina
                // is zero.
                if (IsSkeleton(character))
                {
                    if (stamina != 0f) HostApi.BoostExtraStamina(character, stamina);
                    continue;
                }
                if (poison != 0f)
                {
                    // The transcendent check and its log line run only when poison is non-zero,
                    // and the log repeats on every aura call for each immune character in range.
                    if (IsTranscendent(character))
                    {
                        Plugin.Log.LogInfo($"[RollOfTheScout] 超然物外：{Nick(character)} 免疫亡灵光环中毒。");
                        continue;
                    }
                    HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Poison, poison);
                }
            }
        }

        /// <summary>亡灵光环：给光环内的玩家骨人喂一份奶白金，使其无敌。</summary>
        private void GrantNecromancerAuraInvincibility(Character necromancer)
        {
            float radius = ModConfig.Necromancer.AuraRadius.Value;
            if (radius <= 0f)
            {
                return;
            }
            int applied = 0;
            // Shares AuraRadius with DoNecromancerAura, so both parts of the aura cover the same
            // area.
            foreach (Character character in HostApi.GetCharactersInRadius(necromancer.Center, radius))
            {
                // A character without a photonView is skipped here as well, which
                // DoNecromancerAura does not require.
                if (character == null || character.photonView == null || character == necromancer || IsDead(character))
                {
                    continue;
                }
                if (!IsSkeleton(character))
                {
                    continue;
                }
                // Each skeleton in range gets its own transient "FortifiedMilk" item on every
                // call; "亡灵光环" is the source label passed along with it.
                FeedTransientItem(character, "FortifiedMilk", "亡灵光环");
                applied++;
            }
            // The log is written only when at least one skeleton was fed, so empty pulses stay
            // quiet.
            if (applied > 0)
            {
                Plugin.Log.LogInfo($"[RollOfTheScout] 亡灵：{Nick(necromancer)} 的光环为半径 {radius:0.#} 米内 {applied} 名骷髅玩家施加了无敌（奶白金）。");
            }
        }

        /// <summary>
        /// 追猎者（不屑）：角色用抓钩钩到某个 Character 时调用，自身增加配置的损伤。
        /// </summary>
        public void OnChallengerHookedCharacter(Character holder)
        {
            if (holder == null)
            {
                return;
            }
            // Only a holder whose ledger class is Challenger is penalised; other classes can hook
            // characters freely.
            if (_ledger.GetClass(holder) != ClassType.Challenger)
            {
                return;
            }
            float injury = ModConfig.Challenger.DisdainInjury.Value;
            // A non-positive configured injury turns the penalty off.
            if (injury <= 0f)
            {
                return;
            }
            if (IsDead(holder))
            {
                return;
            }
            HostApi.ApplyStatus(holder, CharacterAfflictions.STATUSTYPE.Injury, injury);
            // The log shows the injury times 100, so a config value of 0.05 is logged as +5.
            Plugin.Log.LogInfo($"[RollOfTheScout] 不屑：{Nick(holder)} 用抓钩钩到了玩家，自身损伤 +{injury * 100f:0.#}。");
        }

        private void ShowToast(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // When the list is full, the oldest toast and its expiry are both dropped, which keeps
            // the two lists the same length and index-aligned.
            if (_toasts.Count >= ToastMaxCount)
            {
                _toasts.RemoveAt(0);
                _toastExpiries.RemoveAt(0);
            }
            _toasts.Add(text);
            // The expiry is absolute game time; ExpireToasts compares it against Time.time.
            _toastExpiries.Add(Time.time + ToastDuration);
            // Each change bumps _toastVersion so that PushNativeOverlay's consumer can tell that
            // the list changed.
            _toastVersion++;
            // Clients receive this as kind 2 in OnEvent and add it to their own lists, because the
            // master ignores its own events.
            ClassDisplayNet.BroadcastToast(text);
        }

        private void ExpireToasts()
        {
            if (_toasts.Count == 0)
            {
                return;
            }
            float now = Time.time;
            // The loop runs backwards so that RemoveAt does not shift entries the loop has yet to
            // visit; the version is bumped once for each removed toast.
            for (int index = _toasts.Count - 1; index >= 0; index--)
            {
                if (now >= _toastExpiries[index])
                {
                    _toasts.RemoveAt(index);
                    _toastExpiries.RemoveAt(index);
                    _toastVersion++;
                }
            }
        }

        /// <summary>
        /// 职业列表按钮——只读的本地显示，不改任何游戏数据；是否显示由 Mods 配置决定。
        /// "按住"模式下按住时一直显示（<see cref="_classListHeld"/>）；"按一下"不持续按住，每次按下显示 5 秒。
        /// </summary>
        private void UpdateClassListInput()
        {
            // The cache is refreshed first so that a changed key or mode takes effect in the same
            // frame.
            RefreshClassListInputCache();
            KeyCode key = _classListKeyParsed;
            bool pressed = Input.GetKeyDown(key);
            bool isDown = Input.GetKey(key);
            // Mode 1 mirrors the key state every frame, mode 2 flips on each key-down, and any
            // other mode opens a timed window.
            if (_classListModeKind == 1) // hold
            {
                _classListHeld = isDown;
            }
            else if (_classListModeKind == 2) // toggle
            {
                if (pressed)
                {
                    _classListToggled = !_classListToggled;
                }
            }
            else
            {
                if (pressed)
                {
                    // Each press sets a new deadline, so pressing again while the list is showing
                    // extends it to a full ClassListPressDuration from now.
                    _classListPressUntil = Time.time + ClassListPressDuration;
                }
            }

            // The play-dead key is fixed to Alpha0 and does not depend on the class list key; it
            // needs both the perk switch and its own switch.
            if (ModConfig.Perk.Enabled.Value
                && ModConfig.Perk.Key0PlayDead.Value
                && Input.GetKeyDown(KeyCode.Alpha0))
            {
                Character me = Character.localCharacter;
                if (me != null && me.photonView != null && !IsDead(me))
                {
                    // RpcTarget.All sends the RPC to every client including this one, so the local
                    // player runs it too.
                    me.photonView.RPC("RPCA_PlayRemove", RpcTarget.All, PerkEmotePlayDead, true);
                    Plugin.Log.LogInfo($"[RollOfTheScout] 按 0：{Nick(me)} 装死。");
                }
            }
        }

        /// <summary>缓存按键/模式的解析结果，配置没变时每帧不做任何字符串处理。</summary>
        private void RefreshClassListInputCache()
        {
            string keyRaw = ModConfig.General.ClassListKey.Value;
            // string.Equals accepts nulls, so parsing happens only when the config text differs
            // from the last text seen.
            if (!string.Equals(_classListKeyRaw, keyRaw))
            {
                _classListKeyRaw = keyRaw;
                _classListKeyParsed = ParseKey(keyRaw);
            }
            // A null mode becomes an empty string, which matches no keyword and yields mode 0, the
            // timed press.
            string modeRaw = ModConfig.General.ClassListMode.Value ?? string.Empty;
            if (!string.Equals(_classListModeRaw, modeRaw))
            {
                _classListModeRaw = modeRaw;
                string lower = modeRaw.ToLowerInvariant();
                // Chinese keywords are matched on the raw text and English ones
                // case-insensitively, with hold tested before toggle. For example, "Toggle"
                // lowercases to "toggle" and gives 2, and a value that contains both words gives
                // 1.
                _classListModeKind = modeRaw.Contains("按住") || lower.Contains("hold")
                    ? 1
                    : (modeRaw.Contains("切换") || lower.Contains("toggle") ? 2 : 0);
            }
        }

        private static KeyCode ParseKey(string text)
        {
            KeyCode key;
            // The text is trimmed and parsed case-insensitively, so " f1 " gives KeyCode.F1.
            // Enum.TryParse also accepts numeric text. Empty or unparseable text falls back to
            // Tab.
            return !string.IsNullOrEmpty(text) && Enum.TryParse(text.Trim(), true, out key)
                ? key
                : KeyCode.Tab;
        }

        /// <summary>职业列表此刻是否该显示（按键模式 + 配置开关）。</summary>
        private bool ClassListVisible()
        {
            RefreshClassListInputCache();
            if (_classListModeKind == 1)
            {
                return _classListHeld;
            }
            if (_classListModeKind == 2)
            {
                return _classListToggled;
            }
            // In timed mode the list is visible only while the time is before the last press
            // deadline.
            return Time.time < _classListPressUntil;
        }

        /// <summary>
        /// 本地显示用：取该角色的职业代号。房主直接查账本（最准）；客机查房主广播来的快照，
        /// 取不到返回 0（表示未知）。
        /// </summary>
        private int GetLocalClassCode(Character character)
        {
            // The master answers from its own ledger; clients can only use what the master has
            // broadcast.
            if (PhotonNetwork.IsMasterClient)
            {
                return (int)_ledger.GetClass(character);
            }
            Photon.Realtime.Player owner = character != null && character.photonView != null ? character.photonView.Owner : null;
            int actorClass;
            // Clients map the owner's ActorNumber through _remoteClassMap, which kind 1 events
            // fill; with no owner or no entry the result is 0, which callers treat as unknown.
            return owner != null && _remoteClassMap.TryGetValue(owner.ActorNumber, out actorClass) ? actorClass : 0;
        }

        /// <summary>按玩家 ActorNumber 取本机可见的职业代号。</summary>
        public int GetLocalClassCodeByActor(int actor)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                // On the master this is a linear scan of AllCharacters, and the first character
                // owned by the actor wins; airport characters are not excluded here.
                List<Character> chars = Character.AllCharacters;
                if (chars != null)
                {
                    for (int index = 0; index < chars.Count; index++)
                    {
                        Character c = chars[index];
                        if (c == null || c.photonView == null || c.photonView.Owner == null)
                        {
                            continue;
                        }
                        if (c.photonView.Owner.ActorNumber == actor)
                        {
                            return (int)_ledger.GetClass(c);
                        }
                    }
                }
                return 0;
            }
            int remote;
            return _remoteClassMap.TryGetValue(actor, out remote) ? remote : 0;
        }

        /// <summary>职业名：优先用房主广播来的名字，否则退回本地描述。</summary>
        private string RemoteClassNameOf(int code)
        {
            string name;
            // OnEvent returns early on the master and so never fills _remoteClassNames there,
            // which makes the master fall back to ClassLedger.Describe.
            return _remoteClassNames.TryGetValue(code, out name) && !string.IsNullOrEmpty(name)
                ? name
                : ClassLedger.Describe((ClassType)code);
        }

        /// <summary>GUI 用的职业名；职业未知时返回空字符串。</summary>
        public string GetLocalClassNameByActor(int actor)
        {
            int code = GetLocalClassCodeByActor(actor);
            // Code 0 means unknown, so the GUI gets an empty string rather than a described class.
            return code == 0 ? string.Empty : RemoteClassNameOf(code);
        }

        /// <summary>组装列表面板的内容行。天赋模式改用天赋列表；房主用当前账本，客机用房主下发的快照；签名未变时复用缓存。</summary>
        private List<string> BuildClassListLines()
        {
            // The perk list takes over whenever perk mode replaces classes or any perk sources
            // have been received; it does not go through the class signature cache.
            if (PerkModeReplacesClass() || _remotePerkSources.Count > 0)
            {
                return BuildPerkListLines();
            }
            int signature = ComputeClassListSignature();
            // On a cache hit the cached list instance itself is returned, so callers must not
            // modify it.
            if (signature == _classListSignature && _classListLinesCache != null)
            {
                return _classListLinesCache;
            }
            List<string> lines = new List<string>();
            if (PhotonNetwork.IsMasterClient)
            {
                // The master lists the active characters in HostApi's order, showing each as
                // nickname then class description.
                List<Character> characters = HostApi.GetActiveCharacters();
                for (int index = 0; index < characters.Count; index++)
                {
                    Character character = characters[index];
                    lines.Add(Nick(character) + "：" + ClassLedger.Describe(_ledger.GetClass(character)));
                }
            }
            else
            {
                Room room = PhotonNetwork.CurrentRoom;
                // Clients list snapshot entries in the order the master sent them; a player who is
                // no longer in the room shows as "#" plus the actor number, for example "#3".
                for (int index = 0; index < _remoteClasses.Count; index++)
                {
                    KeyValuePair<int, int> entry = _remoteClasses[index];
                    Photon.Realtime.Player player = room != null ? room.GetPlayer(entry.Key) : null;
                    string nickname = player != null && !string.IsNullOrEmpty(player.NickName)
                        ? player.NickName
                        : $"#{entry.Key}";
                    lines.Add(nickname + "：" + RemoteClassNameOf(entry.Value));
                }
            }
            // The signature and the lines are stored together so that the next call with an
            // unchanged signature reuses these lines.
            _classListSignature = signature;
            _classListLinesCache = lines;
            return lines;
        }

        /// <summary>
        /// 职业列表的轻量签名：房主遍历场上角色（ViewID、职业、角色名），
        /// 客机遍历已收到的快照（ActorNumber、职业、昵称）。
        /// </summary>
        private int ComputeClassListSignature()
        {
            // Different seeds keep the master and client signatures apart, so a change of master
            // role invalidates the cache even when both sides have no entries (19 against 23).
            int hash = PhotonNetwork.IsMasterClient ? 19 : 23;
            if (PhotonNetwork.IsMasterClient)
            {
                List<Character> characters = Character.AllCharacters;
                if (characters != null)
                {
                    for (int index = 0; index < characters.Count; index++)
                    {
                        Character character = characters[index];
                        // The master skips characters in the airport and characters without an
                        // owner, so changes to those characters do not rebuild the list.
                        if (character == null || character.inAirport || character.photonView == null || character.photonView.Owner == null)
                        {
                            continue;
                        }
                        // Each field is mixed in with the usual multiply-by-31 scheme; in C#'s
                        // default unchecked context the products wrap instead of throwing.
                        hash = hash * 31 + character.photonView.ViewID;
                        hash = hash * 31 + (int)_ledger.GetClass(character);
                        string name = character.characterName;
                        if (!string.IsNullOrEmpty(name))
                        {
                            // string.GetHashCode values are compared only within this process,
                            // which is all the signature needs.
                            hash = hash * 31 + name.GetHashCode();
                        }
                    }
                }
            }
            else
            {
                Room room = PhotonNetwork.CurrentRoom;
                for (int index = 0; index < _remoteClasses.Count; index++)
                {
                    KeyValuePair<int, int> entry = _remoteClasses[index];
                    hash = hash * 31 + entry.Key;
                    hash = hash * 31 + entry.Value;
                    // Including the nickname means a player rename also rebuilds the client lines,
                    // since those lines show room nicknames.
                    Photon.Realtime.Player player = room != null ? room.GetPlayer(entry.Key) : null;
                    if (player != null && !string.IsNullOrEmpty(player.NickName))
                    {
                        hash = hash * 31 + player.NickName.GetHashCode();
                    }
                }
            }
            return hash;
        }

        /// <summary>
        /// 房主把当前职业账本按 ActorNumber 广播给全房间，并附带各玩家的天赋来源。
        /// 职业名、关键词与介绍按指纹去重，指纹不变时至多每 30 秒重发一次。
        /// </summary>
        private void PublishClassSnapshot()
        {
            // Nothing is sent until the ledger or the perks have entries and at least one active
            // character has an owner.
            if (_ledger.Count == 0 && _perks.Count == 0)
            {
                return;
            }
            List<Character> characters = HostApi.GetActiveCharacters();
            if (characters.Count == 0)
            {
                return;
            }
            // The snapshot pairs each owner's ActorNumber with a class code; clients key their
            // class lookups by that actor number.
            List<KeyValuePair<int, int>> snapshot = new List<KeyValuePair<int, int>>(characters.Count);
            List<KeyValuePair<int, string>> kindSet = new List<KeyValuePair<int, string>>();
            HashSet<int> seen = new HashSet<int>();
            for (int index = 0; index < characters.Count; index++)
            {
                Character character = characters[index];
                Photon.Realtime.Player owner = character.photonView != null ? character.photonView.Owner : null;
                if (owner == null)
                {
                    continue;
                }
                int code = (int)_ledger.GetClass(character);
                snapshot.Add(new KeyValuePair<int, int>(owner.ActorNumber, code));
                // kindSet gets one entry for each distinct class code, in the order each code is
                // first seen, with its locally described name.
                if (seen.Add(code))
                {
                    kindSet.Add(new KeyValuePair<int, string>(code, ClassLedger.Describe((ClassType)code)));
                }
            }
            // Active characters that all lack an owner produce an empty snapshot, and nothing is
            // sent.
            if (snapshot.Count == 0)
            {
                return;
            }
            // The snapshot and the perk sources go out on every call; only names, keywords and
            // intros are throttled below. An empty perk source list goes out only while perks are
            // on, so clients drop the perks of a level that drew none.
            ClassDisplayNet.BroadcastClassSnapshot(snapshot);
            List<KeyValuePair<int, string>> sources = new List<KeyValuePair<int, string>>(characters.Count);
            for (int scanIndex = 0; scanIndex < characters.Count; scanIndex++)
            {
                Character ch = characters[scanIndex];
                Photon.Realtime.Player sourcePlayer = ch.photonView != null ? ch.photonView.Owner : null;
                if (sourcePlayer == null)
                {
                    continue;
                }
                // The loop builds each player's perk source text: creepy perks are skipped,
                // repeated sources are kept once, and the rest are joined with "、". For example,
                // sources A, A, B become "A、B".
                List<Perk> perks = PerksOf(ch);
                if (perks == null || perks.Count == 0)
                {
                    continue;
                }
                List<string> playerSources = new List<string>(perks.Count);
                for (int pi = 0; pi < perks.Count; pi++)
                {
                    Perk p = perks[pi];
                    if (IsCreepyPerk(p))
                    {
                        continue;
                    }
                    string source = SourceOf(p);
                    if (!playerSources.Contains(source))
                    {
                        playerSources.Add(source);
                    }
                }
                // A player whose only perks are creepy ones, or who has no perks, gets no entry at
                // all.
                if (playerSources.Count > 0)
                {
                    sources.Add(new KeyValuePair<int, string>(sourcePlayer.ActorNumber, string.Join("、", playerSources.ToArray())));
                }
            }
            if (sources.Count > 0 || ModConfig.Perk.Enabled.Value)
            {
                ClassDisplayNet.BroadcastPerkSources(sources);
            }
            // The fingerprint follows kindSet order, so the same classes first seen in a different
            // order count as a change. Example: codes 2 then 5 give 17*31+2 = 529, then 529*31+5 =
            // 16404.
            int fingerprint = 17;
            for (int index = 0; index < kindSet.Count; index++)
            {
                fingerprint = fingerprint * 31 + kindSet[index].Key;
            }
            // Texts are skipped only when the fingerprint is unchanged and the 30-second window is
            // still open; a new fingerprint resends at once and restarts the window.
            if (fingerprint == _lastClassTextHash && Time.time < _nextClassTextTime)
            {
                return;
            }
            _lastClassTextHash = fingerprint;
            _nextClassTextTime = Time.time + 30f;
            ClassDisplayNet.BroadcastClassNames(kindSet);
            List<KeyValuePair<int, string>> keywordSet = new List<KeyValuePair<int, string>>(kindSet.Count);
            List<KeyValuePair<int, string>> introSet = new List<KeyValuePair<int, string>>(kindSet.Count);
            for (int index = 0; index < kindSet.Count; index++)
            {
                int code = kindSet[index].Key;
                // A class whose keywords or intro are empty is left out of that list, so clients
                // keep any text they received earlier for it.
                string keywords = ClassIntroText.Keywords(code);
                string intro = ClassIntroText.Intro(code);
                if (!string.IsNullOrEmpty(keywords))
                {
                    keywordSet.Add(new KeyValuePair<int, string>(code, keywords));
                }
                if (!string.IsNullOrEmpty(intro))
                {
                    introSet.Add(new KeyValuePair<int, string>(code, intro));
                }
            }
            ClassDisplayNet.BroadcastClassKeywords(keywordSet);
            ClassDisplayNet.BroadcastClassIntro(introSet);
        }

        void IOnEventCallback.OnEvent(EventData photonEvent)
        {
            // Other Photon events share this callback and are passed over by their event code.
            if (photonEvent == null || photonEvent.Code != ClassDisplayNet.EventCode)
            {
                return;
            }
            // 房主自己要发，不处理自己广播回去的东西
            if (PhotonNetwork.IsMasterClient)
            {
                return;
            }
            Photon.Realtime.Player master = PhotonNetwork.MasterClient;
            // Only the current master's events are accepted, so a client cannot feed other clients
            // class data through the same event code.
            if (master == null || photonEvent.Sender != master.ActorNumber)
            {
                return;
            }
            try
            {
                object[] content = photonEvent.CustomData as object[];
                // The payload is an object array of mod id, kind and data string; shorter or
                // differently typed payloads are ignored.
                if (content == null || content.Length < 3)
                {
                    return;
                }
                string modId = content[0] as string;
                if (modId == null || modId != ClassDisplayNet.ModId)
                {
                    return;
                }
                // Convert.ToByte throws on values it cannot convert; the catch below logs that and
                // drops the event.
                byte kind = Convert.ToByte(content[1]);
                string data = content[2] as string;
                // An empty data string is dropped for every kind but 6, so the tables received
                // earlier stay as they were; an empty kind 6 means no player has perks any more.
                if (string.IsNullOrEmpty(data) && kind != 6)
                {
                    return;
                }
                // Kind 1 replaces the snapshot wholesale, and the list and the map are rebuilt
                // together so both describe the same players.
                if (kind == 1)
                {
                    _remoteClasses.Clear();
                    _remoteClassMap.Clear();
                    foreach (KeyValuePair<int, int> entry in ClassDisplayNet.ParseSnapshot(data))
                    {
                        _remoteClasses.Add(entry);
                        _remoteClassMap[entry.Key] = entry.Value;
                    }
                    // The panel shows on clients only once a snapshot with at least one entry has
                    // arrived.
                    _hasRemoteSnapshot = _remoteClasses.Count > 0;
                }
                else if (kind == 3)
                {
                    // Kind 3 merges names into the table, so codes missing from a message keep
                    // their earlier names; the intro cache is invalidated because its title uses
                    // the class name.
                    foreach (KeyValuePair<int, string> entry in ClassDisplayNet.ParseTexts(data))
                    {
                        _remoteClassNames[entry.Key] = entry.Value;
                    }
                    InvalidateClassIntroCache();
                }
                else if (kind == 4 || kind == 5)
                {
                    // Kind 4 carries keywords and kind 5 intros; both are merged in the same way
                    // as names.
                    Dictionary<int, string> table = kind == 4 ? _remoteClassKeywords : _remoteClassIntro;
                    foreach (KeyValuePair<int, string> entry in ClassDisplayNet.ParseTexts(data))
                    {
                        table[entry.Key] = entry.Value;
                    }
                    InvalidateClassIntroCache();
                }
                else if (kind == 6)
                {
                    // Kind 6 replaces the perk sources wholesale, which is how an empty message
                    // clears them, and then marks the perk list for a rebuild.
                    _remotePerkSources.Clear();
                    foreach (KeyValuePair<int, string> entry in ClassDisplayNet.ParseTexts(data))
                    {
                        _remotePerkSources[entry.Key] = entry.Value;
                    }
                    _perkListDirty = true;
                }
                else if (kind == 2)
                {
                    // Kind 2 repeats ShowToast's cap and bookkeeping without broadcasting again;
                    // any other kind is ignored.
                    if (_toasts.Count >= ToastMaxCount)
                    {
                        _toasts.RemoveAt(0);
                        _toastExpiries.RemoveAt(0);
                    }
                    _toasts.Add(data);
                    _toastExpiries.Add(Time.time + ToastDuration);
                    _toastVersion++;
                }
            }
            catch (Exception exception)
            {
                Plugin.Log.LogWarning($"[RollOfTheScout] 处理职业显示广播时异常：{exception.Message}");
            }
        }

        /// <summary>
        /// 在头顶的玩家名前加职业前缀，由头顶名刷新的钩子逐条调用。
        /// </summary>
        public void OnOverheadNameTick(UIPlayerNames ui, int index)
        {
            // The config switch is checked first, so no lookup is done while prefixes are off.
            if (!ModConfig.General.NamePrefix.Value)
            {
                return;
            }

            if (ui == null)
            {
                return;
            }

            PlayerName[] playerNameText = ui.playerNameText;
            // The index comes from the caller and is range-checked against the current name array
            // before use.
            if (playerNameText == null || index < 0 || index >= playerNameText.Length)
            {
                return;
            }

            PlayerName hover = playerNameText[index];
            if (hover == null)
            {
                return;
            }

            CharacterInteractible interactable = hover.characterInteractable;
            Character character = interactable != null ? interactable.character : null;
            if (character == null)
            {
                return;
            }

            // OverheadClassNameOf is passed as the lookup and returns an empty string for an
            // unknown class.
            OverheadNamePrefix.Apply(hover, character, OverheadClassNameOf);
        }

        /// <summary>
        /// 头顶名牌的职业名，复用面板的职业查询。
        /// </summary>
        private string OverheadClassNameOf(Character character)
        {
            int code = GetLocalClassCode(character);
            return code == 0 ? string.Empty : RemoteClassNameOf(code);
        }

        private void OnGUI()
        {
            // The IMGUI panels are drawn only as a fallback while the native overlay is not ready;
            // PushNativeOverlay covers the other case. Unity may call OnGUI more than once per
            // frame, and the caches keep repeat calls cheap.
            if (PeakNativeUi.NativeOverlay.Ready)
            {
                return;
            }
            DrawToasts();
            DrawClassList();
        }

        private void PushNativeOverlay()
        {
            // When the overlay cannot be set up, nothing is pushed in this call, including the
            // toasts.
            if (!PeakNativeUi.NativeOverlay.Ensure())
            {
                return;
            }

            // The toast list is passed with its version so that the overlay can tell when the list
            // changed.
            PeakNativeUi.NativeOverlay.SetToast(_toasts, _toastVersion);

            // These are the same conditions that DrawClassList checks, so both paths show the
            // panel in the same situations.
            bool wantPanel = ClassListVisible()
                             && ModConfig.General.Enabled.Value
                             && (PerkModeReplacesClass()
                                 ? _perks.Count > 0 || _remotePerkSources.Count > 0
                                 : (PhotonNetwork.IsMasterClient
                                     ? _ledger.Count > 0
                                     : _hasRemoteSnapshot));
            if (!wantPanel)
            {
                PeakNativeUi.NativeOverlay.SetPanelHidden();
                return;
            }

            List<string> lines = BuildClassListLines();
            if (lines.Count == 0)
            {
                PeakNativeUi.NativeOverlay.SetPanelHidden();
                return;
            }

            string title = ClassListTitle();
            // The title is folded into the signature so that renaming the key also refreshes the
            // panel. The perk list is built anew each frame and leaves _classListSignature as it
            // is, so its text is folded in too.
            int sig = _classListSignature * 31 + title.GetHashCode();
            if (PerkModeReplacesClass() || _remotePerkSources.Count > 0)
                sig = sig * 31 + string.Join("\n", lines).GetHashCode();
            PeakNativeUi.NativeOverlay.SetPanel(title, lines, true, sig);

            string introTitle;
            List<string> introLines;
            // The intro follows the panel: when the panel is hidden, the early returns above leave
            // it as it was.
            if (TryBuildClassIntro(LocalClassCode(), out introTitle, out introLines))
            {
                PeakNativeUi.NativeOverlay.SetClassIntro(introTitle, introLines, true, _classIntroVersion);
            }
            else
            {
                PeakNativeUi.NativeOverlay.SetClassIntroHidden();
            }
        }

        private void InvalidateClassIntroCache()
        {
            // Setting the cached code to -1 forces a rebuild on the next call, since
            // TryBuildClassIntro refuses codes of 0 or less and no real code can match.
            _classIntroVersion++;
            _classIntroCacheCode = -1;
            _classIntroCacheLines = null;
        }

        private int LocalClassCode()
        {
            Character character = Character.localCharacter;
            if (character == null)
            {
                // With no local character the code is 0, so no intro is built.
                return 0;
            }
            return GetLocalClassCode(character);
        }

        /// <summary>
        /// 本机玩家的职业说明（关键词 + 介绍）。
        /// 优先用 ClassIntroText 本地表；本地表缺省时用房主下发的内容兜底。结果按 _classIntroVersion 缓存。
        /// </summary>
        private bool TryBuildClassIntro(int code, out string title, out List<string> lines)
        {
            title = null;
            lines = null;
            // Codes of 0 or less mean unknown and never produce an intro.
            if (code <= 0)
            {
                return false;
            }
            // A cache hit needs the same code, a cache version equal to the current version, and
            // stored lines; any invalidation or code change forces a rebuild.
            if (code == _classIntroCacheCode && _classIntroCacheVersion == _classIntroVersion && _classIntroCacheLines != null)
            {
                title = _classIntroCacheTitle;
                lines = _classIntroCacheLines;
                return true;
            }

            // Local tables come first, and each line falls back to the master's text on its own,
            // so a class can mix a local intro with broadcast keywords.
            string keywordsLine = ClassIntroText.KeywordsLine(code);
            string introLine = ClassIntroText.IntroLine(code);
            string remoteKeywords;
            if (string.IsNullOrEmpty(keywordsLine) && _remoteClassKeywords.TryGetValue(code, out remoteKeywords))
            {
                // Broadcast keywords arrive without a label and are prefixed in the local
                // language; the broadcast intro is used as it is.
                keywordsLine = LocalizeKeywordsLine(remoteKeywords);
            }
            string remoteIntro;
            if (string.IsNullOrEmpty(introLine) && _remoteClassIntro.TryGetValue(code, out remoteIntro))
            {
                introLine = remoteIntro;
            }

            // With neither line available, the method returns false without touching the cache.
            if (string.IsNullOrEmpty(keywordsLine) && string.IsNullOrEmpty(introLine))
            {
                return false;
            }

            List<string> contentLines = new List<string>(2);
            if (!string.IsNullOrEmpty(keywordsLine))
            {
                contentLines.Add(keywordsLine);
            }
            if (!string.IsNullOrEmpty(introLine))
            {
                contentLines.Add(introLine);
            }

            _classIntroCacheCode = code;
            // A rebuilt intro gets a new version, so the native overlay shows it at once.
            _classIntroCacheVersion = ++_classIntroVersion;
            _classIntroCacheTitle = ClassIntroText.TitlePrefix + RemoteClassNameOf(code);
            _classIntroCacheLines = contentLines;
            title = _classIntroCacheTitle;
            lines = contentLines;
            return true;
        }

        /// <summary>给房主下发的关键词加上本机语言的前缀。</summary>
        private static string LocalizeKeywordsLine(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // The language is read on each call, so the label follows the current UseEnglish
            // setting when the line is built.
            return ConfigLocalization.UseEnglish ? "Keywords: " + text : "关键词：" + text;
        }

        /// <summary>列表按钮标题；按键名不变就复用同一个字符串，避免每帧拼串。</summary>
        private string ClassListTitle()
        {
            string key = ModConfig.General.ClassListKey.Value;
            // The cache is keyed by the raw config text, and the title shows that text rather than
            // the parsed KeyCode.
            if (_classListTitleCache != null && string.Equals(_classListTitleCacheKey, key))
            {
                return _classListTitleCache;
            }
            _classListTitleCacheKey = key;
            return _classListTitleCache = "[职业分配] 按 " + key + " 显示";
        }

        /// <summary>
        /// 职业列表面板：屏幕右上角一块半透明面板，按 <see cref="_classListModeKind"/> 决定何时显示；
        /// 面板下方紧跟本机玩家的职业介绍。
        /// </summary>
        private void DrawClassList()
        {
            // The early returns match the panel conditions in PushNativeOverlay: perk data in perk
            // mode, a non-empty ledger on the master, or a received snapshot on clients.
            if (!ClassListVisible())
            {
                return;
            }
            if (!ModConfig.General.Enabled.Value)
            {
                return;
            }
            if (PerkModeReplacesClass())
            {
                if (_perks.Count == 0 && _remotePerkSources.Count == 0)
                {
                    return;
                }
            }
            else if (PhotonNetwork.IsMasterClient)
            {
                if (_ledger.Count == 0)
                {
                    return;
                }
            }
            else if (!_hasRemoteSnapshot)
            {
                return;
            }

            List<string> lines = BuildClassListLines();
            if (lines.Count == 0)
            {
                return;
            }

            // Styles are created on the first draw because GUI.skin can only be used inside OnGUI.
            // Font size is the screen height divided by 48, rounded, with a floor of 16: 1080
            // gives 22, and 720 gives 15, raised to 16.
            if (_classListStyle == null)
            {
                int fontSize = Mathf.Max(16, Mathf.RoundToInt(Screen.height / 48f));
                _classListTitleStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = fontSize,
                    fontStyle = FontStyle.Bold,
                    alignment = TextAnchor.MiddleLeft
                };
                _classListTitleStyle.normal.textColor = new Color(1f, 0.9f, 0.4f);
                _classListStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = fontSize,
                    alignment = TextAnchor.MiddleLeft
                };
                _classListStyle.normal.textColor = Color.white;
            }

            string title = ClassListTitle();
            // The panel is 32% of the screen wide and anchored 12 pixels from the top-right
            // corner.
            float width = Screen.width * 0.32f;
            float lineHeight = _classListStyle.fontSize * 1.6f;
            // One row for the title plus one for each line; with 3 lines and font size 22,
            // lineHeight is 35.2 and height is 35.2*4+12 = 152.8.
            int rowCount = lines.Count + 1;
            float height = lineHeight * rowCount + 12f;
            Rect panel = new Rect(Screen.width - width - 12f, 12f, width, height);
            // The translucent black tint applies only to the background texture; the colour is
            // reset to white before drawing labels so that the text is not darkened.
            GUI.color = new Color(0f, 0f, 0f, 0.6f);
            GUI.DrawTexture(panel, Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.Label(new Rect(panel.x + 10f, panel.y + 6f, panel.width - 20f, lineHeight), title, _classListTitleStyle);
            for (int index = 0; index < lines.Count; index++)
            {
                GUI.Label(new Rect(panel.x + 10f, panel.y + 6f + lineHeight * (index + 1), panel.width - 20f, lineHeight), lines[index], _classListStyle);
            }
            // The intro panel starts 8 pixels below the list panel and is therefore drawn only
            // when the list itself is drawn.
            DrawClassIntro(panel.yMax + 8f);
        }

        /// <summary>
        /// 本机玩家的职业介绍，紧跟职业列表面板显示：关键词、简短介绍。
        /// 零额外按键；只在职业列表面板可见时显示。
        /// </summary>
        private void DrawClassIntro(float top)
        {
            string title;
            List<string> lines;
            if (!TryBuildClassIntro(LocalClassCode(), out title, out lines))
            {
                return;
            }
            if (_classIntroStyle == null)
            {
                int fontSize = Mathf.Max(16, Mathf.RoundToInt(Screen.height / 48f));
                _classIntroTitleStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = fontSize,
                    fontStyle = FontStyle.Bold,
                    alignment = TextAnchor.MiddleLeft
                };
                _classIntroTitleStyle.normal.textColor = new Color(1f, 0.9f, 0.4f);
                _classIntroStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = fontSize,
                    alignment = TextAnchor.MiddleLeft,
                    wordWrap = true
                };
                _classIntroStyle.normal.textColor = Color.white;
            }

            float width = Screen.width * 0.4f;
            float headerHeight = _classIntroStyle.fontSize * 1.6f;
            GUIContent body = new GUIContent(string.Join("\n", lines.ToArray()));
            // The body height is measured with word wrap at the label width (panel width minus 20
            // pixels of padding), and the panel grows to header plus body plus 16 pixels.
            float bodyHeight = _classIntroStyle.CalcHeight(body, width - 20f);
            Rect panel = new Rect(Screen.width - width - 12f, top, width, headerHeight + bodyHeight + 16f);
            GUI.color = new Color(0f, 0f, 0f, 0.6f);
            GUI.DrawTexture(panel, Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.Label(new Rect(panel.x + 10f, panel.y + 6f, panel.width - 20f, headerHeight), title, _classIntroTitleStyle);
            GUI.Label(new Rect(panel.x + 10f, panel.y + 6f + headerHeight, panel.width - 20f, bodyHeight), body, _classIntroStyle);
        }

        private void DrawToasts()
        {
            if (_toasts.Count == 0)
            {
                return;
            }

            if (_toastStyle == null)
            {
                _toastStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = Mathf.Max(16, Mathf.RoundToInt(Screen.height / 48f)),
                    fontStyle = FontStyle.Bold,
                    alignment = TextAnchor.MiddleLeft
                };
                _toastStyle.normal.textColor = Color.white;
            }

            // Toasts sit top-left at 45% of the screen width, one row each, oldest first, because
            // new toasts are appended and the cap removes index 0.
            float width = Screen.width * 0.45f;
            float lineHeight = _toastStyle.fontSize * 1.6f;
            float panelHeight = lineHeight * _toasts.Count + 12f;
            Rect panel = new Rect(12f, 12f, width, panelHeight);
            GUI.color = new Color(0f, 0f, 0f, 0.6f);
            GUI.DrawTexture(panel, Texture2D.whiteTexture);
            GUI.color = Color.white;

            for (int index = 0; index < _toasts.Count; index++)
            {
                GUI.Label(new Rect(panel.x + 10f, panel.y + 6f + lineHeight * index, panel.width - 20f, lineHeight), _toasts[index], _toastStyle);
            }
        }

        private static bool IsDead(Character character)
        {
            if (character == null || character.data == null)
            {
                return false;
            }
            // A fully passed-out character counts as dead here; a null character or one without
            // data counts as not dead.
            return character.data.dead || character.data.fullyPassedOut;
        }

        /// <summary>骨人判定。</summary>
        private static bool IsSkeleton(Character character)
        {
            return character != null && character.data != null && character.data.isSkeleton;
        }

        private static int CountSkeletonPlayers(List<Character> characters)
        {
            int count = 0;
            if (characters == null)
            {
                return 0;
            }
            foreach (Character character in characters)
            {
                // IsSkeleton returns false for null entries, so they are simply not counted.
                if (IsSkeleton(character))
                {
                    count++;
                }
            }
            return count;
        }

        private static bool IsTrueDead(Character character)
        {
            if (character == null || character.data == null)
            {
                return false;
            }
            // Unlike IsDead, only the dead flag counts here, so a passed-out character is not
            // truly dead.
            return character.data.dead;
        }

        /// <summary>按配置的分解物表判定道具是否可分解，并返回其 prefab 名；攻略书页总是可分解。</summary>
        public bool IsDecomposerItem(ushort itemID, out string itemName)
        {
            itemName = null;
            string raw = ModConfig.Qu.DecomposerItems.Value;
            // The set is rebuilt only when the raw config string changes, so later calls do not
            // re-parse the list.
            if (raw != _quDecomposerRaw)
            {
                _quDecomposerRaw = raw;
                _quDecomposerItems.Clear();
                foreach (string entry in WeightedPicker.ParseList(raw))
                {
                    _quDecomposerItems.Add(entry);
                }
            }
            Item item;
            // An unknown item id returns false and leaves itemName null.
            if (!ItemDatabase.TryGetItem(itemID, out item) || item == null)
            {
                return false;
            }
            // Matching uses the item's GameObject name, compared exactly against the parsed list
            // entries.
            itemName = item.gameObject.name;
            if (_quDecomposerItems.Contains(itemName))
            {
                return true;
            }
            // Any name beginning with "GuidebookPage", compared by ordinal, can be decomposed
            // whatever the config list holds.
            return itemName.StartsWith("GuidebookPage", StringComparison.Ordinal);
        }

    }
}
