/*
 * Applies host-side class effects for the Qu, Astronaut and Langwang classes while a run is
 * active. Event entry points react to game actions (a Qu being decomposed, an item being eaten, an
 * Astronaut picking something up), while the tick and poll methods take the current character list
 * each frame. Those tick methods add Time.deltaTime to shared timer fields and act once a
 * configured interval is reached. Per-character state is kept in dictionaries and sets keyed by
 * the ledger's string id. Settings are read from ModConfig on every call, and item name lists are
 * parsed again only when their raw config string changes.
 */
using Photon.Pun;

using Photon.Realtime;

using System;

using System.Collections.Generic;


using UnityEngine;



namespace RollOfTheScout

{
    // ============================= 主机职业管理器 =============================

    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback

    {

        // ============================= 各事件的具体处理 =============================

#region 区（Qu）的具体处理



        // ---- 区：早起虫儿/区被分解后 ----



        /// <summary>区被分解后：为分解者降低饥饿度，并检查「好多区」的计数触发（每 N 次分解发放一只早起虫儿）。</summary>

        public void OnQuDecomposed(Character qu)

        {

            // Nothing happens outside a run, so decompositions before the run starts are neither
            // rewarded nor counted.
            if (!_inRun || qu == null) return;



            // The hunger change comes before the id lookup, so a Qu with no ledger id still has
            // its hunger lowered but is never counted toward the worm trigger.
            float hunger = ModConfig.Qu.DecomposerHunger.Value;

            if (hunger > 0f)

                HostApi.ApplyStatus(qu, CharacterAfflictions.STATUSTYPE.Hunger, -hunger);



            string id = _ledger.IdOf(qu);

            if (string.IsNullOrEmpty(id)) return;



            // TryGetValue leaves count at 0 for an id seen for the first time, so the first
            // decomposition stores 1.
            _quDecomposedCount.TryGetValue(id, out int count);

            count++;

            _quDecomposedCount[id] = count;



            // A negative setting is clamped to 0, and the next line treats 0 as disabled, so the
            // modulo below never divides by zero.
            int triggerCount = Mathf.Max(0, ModConfig.Qu.ManyQuTriggerCount.Value);

            if (!ModConfig.Qu.ManyQuEnabled.Value || triggerCount <= 0) return;

            // Worms are granted on exact multiples of the count, and the counter is not reset
            // here; with triggerCount 3, worms come at the 3rd, 6th and 9th decomposition.
            if (count % triggerCount != 0) return;

            GrantQuWorm(qu, $"好多区（第 {count} 次分解）");

        }



        // ---- 区：发放一只早起虫儿 ----



        /// <summary>给指定的区发放「一只早起虫儿」——「区块链」「好多区」都用这个入口。物品栏满时回退到脚下生成。</summary>

        private void GrantQuWorm(Character qu, string reason)

        {

            if (qu == null) return;



            // The inventory is tried first and the slot index from the out parameter is discarded;
            // spawning at the feet is only the fallback.
            if (HostApi.GiveItemToInventorySlots(qu, "EarlyWorm", out _))

            {

                Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(qu)} 获得 1 只早起虫儿。");

            }

            else if (HostApi.SpawnItemAtFeet(qu, "EarlyWorm") != null)

            {

                Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(qu)} 物品栏已满，早起虫儿改在脚下生成。");

            }

            else

            {

                // Reached only when both the inventory grant and the spawn at the feet failed, so
                // the worm is lost and only a warning remains.
                Plugin.Log.LogWarning($"[RollOfTheScout] {reason}：{Nick(qu)} 的早起虫儿发放失败（物品栏已满且脚下生成失败）。");

            }

        }



        // ---- 区：食用早起虫儿 ----



        /// <summary>玩家食用了一只「早起虫儿」：区食用会招来区毒；由区提供给他人食用时，被喂者叠孢子。</summary>

        public void OnQuItemConsumed(Item item, Character consumer)

        {

            // Only consumption during a run with a real item and consumer is handled; the other
            // checks depend on both.
            if (!_inRun || item == null || consumer == null) return;



            Item prefabItem;

            // The prefab is looked up through ItemDatabase by itemID and its GameObject name is
            // compared, so the name of the spawned instance does not matter.
            if (!ItemDatabase.TryGetItem(item.itemID, out prefabItem) || prefabItem == null) return;

            if (prefabItem.gameObject.name != "EarlyWorm") return;



            // 招毒：食用者是区 → 叠加「诅咒」

            float toxinCurse = ModConfig.Qu.ToxinCurse.Value;

            // The curse needs the feature enabled, a positive amount and a consumer who is Qu at
            // the moment of eating.
            if (ModConfig.Qu.ToxinEnabled.Value && toxinCurse > 0f && _ledger.GetClass(consumer) == ClassType.Qu)

            {

                HostApi.ApplyStatus(consumer, CharacterAfflictions.STATUSTYPE.Curse, toxinCurse);

                // Amounts are shown multiplied by 100, so a curse of 0.05 is logged as 5.
                Plugin.Log.LogInfo($"[RollOfTheScout] 区毒不食子：{Nick(consumer)} 食用了早起虫儿，诅咒+{toxinCurse * 100f:0.#}");

            }



            // 区块链「食虫感染」：提供者是区 → 被喂者叠相应孢子

            float spore = ModConfig.Qu.BlockchainFeedSpore.Value;

            // This return also ends the method after a curse was applied, because the curse and
            // the spore infection are independent checks.
            if (!ModConfig.Qu.BlockchainEnabled.Value || spore <= 0f) return;



            // 虫儿的提供者由真实持有者决定

            Character wormProvider = item.trueHolderCharacter;

            // The provider is the item's true holder. A Qu eating their own worm is excluded here,
            // so they receive only the curse above.
            if (wormProvider == null || wormProvider == consumer) return;



            // Only a worm provided by a Qu infects; worms handed over by other classes stop here.
            if (_ledger.GetClass(wormProvider) != ClassType.Qu) return;



            // Spores go to the consumer, whatever the consumer's class is.
            HostApi.ApplyStatus(consumer, CharacterAfflictions.STATUSTYPE.Spores, spore);

            Plugin.Log.LogInfo($"[RollOfTheScout] 区块链：{Nick(wormProvider)} 喂 {Nick(consumer)} 食用早起虫儿，被喂者孢子+{spore * 100f:0.#}");

        }



        // ---- 区：主循环 tick ----



        /// <summary>

        /// 区的每帧结算：

        ///   「区？！」攀爬掉落（每帧都要判定，因为攀爬状态是瞬时的）、

        ///   「区块链」的定期感染（累计到 BlockchainInterval 秒后执行一次）、

        ///   「好多区」的定期自我扶植（累计到 ManyQuInterval 秒后执行一次）。

        /// </summary>

        private void TickQu(List<Character> characters)

        {

            // When the whole Qu feature is off, neither the climb check nor the two timers
            // advance.
            if (!ModConfig.Qu.Enabled.Value) return;



            // The climb check runs every frame before the interval timers, because it measures
            // continuous climbing time per character.
            TickQuClimb(characters);



            if (ModConfig.Qu.BlockchainEnabled.Value)

            {

                // The timer grows only while the feature is enabled. The interval is clamped to at
                // least 1 second, so a setting of 0 or below means once per second.
                _quBlockchainTimer += Time.deltaTime;

                float quBlockchainIntervalLimit = Mathf.Max(1f, ModConfig.Qu.BlockchainInterval.Value);

                if (_quBlockchainTimer >= quBlockchainIntervalLimit)

                {

                    // The timer is reset to zero rather than reduced by the interval, so overshoot
                    // is dropped; a frame that pushes it to 5.02 against an interval of 5 starts
                    // the next cycle at 0.
                    _quBlockchainTimer = 0f;

                    DoQuBlockchain(characters);

                }

            }



            // Same timer pattern as above, with its own field, so the two effects fire
            // independently of each other.
            if (ModConfig.Qu.ManyQuEnabled.Value)

            {

                _quManyTimer += Time.deltaTime;

                float manyQuIntervalLimit = Mathf.Max(1f, ModConfig.Qu.ManyQuInterval.Value);

                if (_quManyTimer >= manyQuIntervalLimit)

                {

                    _quManyTimer = 0f;

                    DoQuMany(characters);

                }

            }

        }



        // ---- 区「区？！」：攀爬掉落 ----



        private void TickQuClimb(List<Character> characters)

        {

            // When disabled, existing entries in _quClimbElapsed are left as they are.
            if (!ModConfig.Qu.ClimbEnabled.Value) return;



            float interval = ModConfig.Qu.ClimbInterval.Value;

            // An interval of zero or less disables the forced drop completely.
            if (interval <= 0f) return;



            foreach (var character in characters)

            {

                if (_ledger.GetClass(character) != ClassType.Qu) continue;

                string id = _ledger.IdOf(character);

                if (string.IsNullOrEmpty(id)) continue;



                // Ordinary climbing, rope climbing and vine climbing all count as climbing; a
                // missing data object counts as not climbing.
                bool isClimbing = character.data != null && (character.data.isClimbing || character.data.isRopeClimbing || character.data.isVineClimbing);

                // 开启 ClimbIgnoreAids 时，藤蔓/绳索/攀爬把手不计时，本轮计时清零重计。

                bool isAidClimb = character.data != null && (character.data.isRopeClimbing || character.data.isVineClimbing || character.data.currentClimbHandle != null);

                // Any frame spent not climbing, climbing on an aid while aids are ignored, or dead
                // removes the entry, so only unbroken climbing builds toward a drop.
                if (!isClimbing || (ModConfig.Qu.ClimbIgnoreAids.Value && isAidClimb) || IsDead(character))

                {

                    _quClimbElapsed.Remove(id);

                    continue;

                }



                _quClimbElapsed.TryGetValue(id, out float accumulated);

                accumulated += Time.deltaTime;

                // With an interval of 4 seconds at 60 frames per second, about 240 consecutive
                // climbing frames pass before the drop.
                if (accumulated < interval)

                {

                    _quClimbElapsed[id] = accumulated;

                    continue;

                }



                // The timer is cleared before the interrupt, so a character who keeps climbing
                // needs another full interval before the next drop.
                _quClimbElapsed[id] = 0f;

                // The message is logged only when InterruptClimbing reports success.
                if (InterruptClimbing(character))

                    Plugin.Log.LogInfo($"[RollOfTheScout] 区区？！：{Nick(character)} 攀爬中（雨林湿滑），强制脱手。");

            }

        }



        // ---- 区「区块链」与「好多区」：每隔一段时间的状态结算 ----



        private void DoQuBlockchain(List<Character> characters)

        {

            // The radius is clamped to zero or more. Thresholds of zero or below disable the
            // related steps further down.
            float radius = Mathf.Max(0f, ModConfig.Qu.BlockchainRadius.Value);

            float selfClear = ModConfig.Qu.BlockchainSelfSporeClear.Value;

            float allySpore = ModConfig.Qu.BlockchainAllySpore.Value;

            float transferThreshold = ModConfig.Qu.BlockchainConvertThreshold.Value;

            bool transfer = ModConfig.Qu.BlockchainConvertEnabled.Value;



            // The list is created only when the first conversion succeeds; staying null means
            // nobody converted this round, which also cancels the reward.
            List<Character> infected = null;



            // ① 存活的区清除自身孢子

            foreach (var qu in characters)

            {

                // Step one finishes for every Qu before any target is handled. Dead Qu keep their
                // spores.
                if (_ledger.GetClass(qu) != ClassType.Qu || IsDead(qu)) continue;

                if (selfClear > 0f) HostApi.ApplyStatus(qu, CharacterAfflictions.STATUSTYPE.Spores, -selfClear);

            }



            // ② 范围内其余玩家：孢子过量则变区；否则叠孢子

            foreach (var target in characters)

            {

                // Living non-Qu characters are the only candidates for spores or conversion.
                if (target == null || _ledger.GetClass(target) == ClassType.Qu || IsDead(target)) continue;

                // A target needs at least one other living Qu inside the radius, measured from the
                // target's own center.
                if (!HasAliveQuWithin(target, radius)) continue;



                // Transcendent characters get neither spores nor conversion.
                if (IsTranscendent(target))

                {

                    // HashSet.Add returns false for a key already present, so the immunity is
                    // logged once per id, or once per nickname when there is no id.
                    if (_transcendentBlockchainLogged.Add(_ledger.IdOf(target) ?? Nick(target)))

                        Plugin.Log.LogInfo($"[RollOfTheScout] 超然物外：{Nick(target)} 免疫区·区块链（不会被选为目标）。");

                }

                else if (transfer && transferThreshold > 0f && HostApi.GetStatus(target, CharacterAfflictions.STATUSTYPE.Spores) >= transferThreshold && TryQuInfect(target))

                {

                    (infected ?? (infected = new List<Character>())).Add(target);

                }

                else if (allySpore > 0f)

                {

                    // Spores are added only when conversion was not attempted or TryQuInfect
                    // failed, so a converted target gets no extra spores this round.
                    HostApi.ApplyStatus(target, CharacterAfflictions.STATUSTYPE.Spores, allySpore);

                }

            }



            // ③ 本轮有新增感染 → 全部存活的区各得一只早起虫儿

            if (infected == null || !ModConfig.Qu.BlockchainRewardWorm.Value) return;

            // Each living Qu gets exactly one worm per round, however many targets were converted.
            foreach (var qu in characters)

            {

                if (_ledger.GetClass(qu) != ClassType.Qu || IsDead(qu)) continue;

                GrantQuWorm(qu, "区块链传染奖励");

            }

        }



        /// <summary>

        /// 判断指定玩家是否「被区区块链覆盖」——即判定范围（radius）内有没有其他存活的区（不含自己）。

        /// </summary>

        private bool HasAliveQuWithin(Character target, float radius)

        {

            // The loop returns at the first living Qu found other than the target, so the order of
            // the returned characters does not matter.
            foreach (var other in HostApi.GetCharactersInRadius(target.Center, radius))

            {

                if (other == null || other == target || IsDead(other)) continue;

                if (_ledger.GetClass(other) != ClassType.Qu) continue;

                return true;

            }



            return false;

        }



        // ---- 区「好多区」：自我扶植 ----



        private void DoQuMany(List<Character> characters)

        {

            // Two radii are used: radius counts nearby Qu without self for the stacks, and
            // thresholdRadius counts Qu including self for the sprint and stamina thresholds.
            float radius = Mathf.Max(0f, ModConfig.Qu.ManyQuQuRadius.Value);

            float thresholdRadius = Mathf.Max(0f, ModConfig.Qu.ManyQuThresholdRadius.Value);

            float hungerPerLayer = ModConfig.Qu.ManyQuHunger.Value;

            float staminaPerLayer = ModConfig.Qu.ManyQuStamina.Value;

            // A maximum of zero or less means the layers are not capped.
            int maxStacks = ModConfig.Qu.ManyQuMaxStacks.Value;

            int speedWormCount = ModConfig.Qu.ManyQuSpeedWormCount.Value; // 冲刺阈值1：物品栏里的早起虫儿数

            int speedQuCount = ModConfig.Qu.ManyQuSpeedQuCount.Value; // 冲刺阈值2：判定范围内的区数（含自己）

            int infiniteQuCount = ModConfig.Qu.ManyQuInfiniteQuCount.Value; // 无限体力阈值：判定范围内的区数（含自己）



            foreach (var qu in characters)

            {

                if (_ledger.GetClass(qu) != ClassType.Qu || IsDead(qu)) continue;



                // 叠加层数 = 自己物品栏里的早起虫儿数 + 范围内其他存活区数；maxStacks > 0 时封顶。

                int inventoryWormCount = CountItemInInventory(qu, "EarlyWorm");

                // With two worms in the inventory and one other Qu in range there are 3 layers; a
                // maximum of 2 caps that at 2, and a hunger value of 0.05 per layer then lowers
                // hunger by 0.1.
                int nearbyQuCount = CountAliveQuWithin(qu, characters, radius, true);

                int layers = inventoryWormCount + nearbyQuCount;

                if (maxStacks > 0 && layers > maxStacks) layers = maxStacks;



                // 每层固定量

                if (layers > 0)

                {

                    if (hungerPerLayer > 0f)

                        HostApi.ApplyStatus(qu, CharacterAfflictions.STATUSTYPE.Hunger, -hungerPerLayer * layers);

                    // Extra stamina goes through BoostExtraStamina scaled by the same layer count,
                    // and is skipped when the per-layer amount is not positive.
                    if (staminaPerLayer > 0f)

                        HostApi.BoostExtraStamina(qu, staminaPerLayer * layers);

                }



                // 「冲刺」：物品栏虫儿数达到阈值1，或判定范围内的区数（含自己）达到阈值2；阈值为 0 视为该项关闭。

                int thresholdQuCount = CountAliveQuWithin(qu, characters, thresholdRadius, false);

                // The threshold count includes self, so a lone Qu counts 1; a speedQuCount of 3
                // needs the Qu plus two other living Qu within thresholdRadius.
                if ((speedWormCount > 0 && inventoryWormCount >= speedWormCount) || (speedQuCount > 0 && thresholdQuCount >= speedQuCount))

                    GrantSprint(qu, "好多区", true, -1f);



                // Infinite stamina uses the same count as the sprint check, including self, and a
                // threshold of 0 turns it off.
                if (infiniteQuCount > 0 && thresholdQuCount >= infiniteQuCount)

                    GrantInfiniteStamina(qu, "好多区");



                // This line is logged every interval for each living Qu, even when it has 0
                // layers.
                Plugin.Log.LogInfo($"[RollOfTheScout] 好多区：{Nick(qu)} 物品栏虫儿 {inventoryWormCount} 只、附近区 {nearbyQuCount} 名、判定区 {thresholdQuCount} 名（含自己）→ " +

                                   $"层数 {layers}（上限 {maxStacks}）、饥饿-{hungerPerLayer * layers * 100f:0.#}、额外体力+{staminaPerLayer * layers * 100f:0.#}。");

            }

        }



        /// <summary>统计指定角色 self 周围 radius 米内存活的区数量（radius 为负表示不限范围；excludeSelf 决定是否计入自己）。</summary>

        private int CountAliveQuWithin(Character self, List<Character> characters, float radius, bool excludeSelf)

        {

            int count = 0;

            // A null center or list yields zero rather than throwing.
            if (self == null || characters == null) return count;

            foreach (var character in characters)

            {

                if (character == null) continue;

                if (excludeSelf && character == self) continue;

                if (_ledger.GetClass(character) != ClassType.Qu) continue;       // 只统计区职业

                if (IsDead(character)) continue;                                   // 排除已死的区

                // A negative radius skips the distance test. A character exactly at the radius
                // still counts, because only distances greater than the radius are excluded.
                if (radius >= 0 && Vector3.Distance(character.Center, self.Center) > radius) continue;

                count++;

            }



            return count;

        }



        // ---- 区「区？！」：死亡后掉一个烤熟的虫儿 ----



        /// <summary>区死亡时，在其尸体处生成一只早起虫儿，并把它标记为「烤熟」。</summary>

        private void SpawnQuCookedWorm(Character qu)

        {

            // The config check comes before the null check, so disabling the feature stops the
            // method before anything else runs.
            if (!ModConfig.Qu.DeathWormEnabled.Value) return;

            if (qu == null) return;



            // The null-conditional yields null when the spawn fails, so one check covers both a
            // failed spawn and a missing object.
            GameObject wormObj = HostApi.SpawnItemAtFeet(qu, "EarlyWorm")?.gameObject;

            if (wormObj == null)

            {

                Plugin.Log.LogWarning($"[RollOfTheScout] 区区？！：{Nick(qu)} 死亡后生成早起虫儿失败（位置未就绪或预制体缺失）。");

                return;

            }



            Item wormItem = wormObj.GetComponent<Item>();

            if (wormItem != null)

            {

                // The cooked value is sent through an RPC to all clients. An exception is only
                // logged, and the success log below still runs.
                try { wormItem.photonView.RPC("SetCookedAmountRPC", RpcTarget.All, 1); }

                catch (Exception ex) { Plugin.Log.LogWarning($"[RollOfTheScout] 区区？！：把虫儿标记为「烤熟」时异常：{ex.Message}"); }

            }



            Plugin.Log.LogInfo($"[RollOfTheScout] 区区？！：{Nick(qu)} 死亡，尸体处生成了一只烤熟的早起虫儿。");

        }



        /// <summary>「区块链」把目标强制转为区：改职业 → 应用职业变更 → 提示。</summary>

        private bool TryQuInfect(Character target)

        {

            if (target == null) return false;



            string id = _ledger.IdOf(target);

            // Conversion needs a ledger id, because ApplyClassChange takes it as an argument.
            if (string.IsNullOrEmpty(id)) return false;



            ClassType from = _ledger.GetClass(target);

            if (from == ClassType.Qu) return false; // 已是这个职业，无需操作



            // If the ledger refuses the assignment, nothing further is applied, and the caller
            // treats the target as not converted.
            if (!_ledger.ForceAssign(target, ClassType.Qu)) return false;



            // from was read before ForceAssign, so the class change, the log and the toast all
            // name the previous class.
            ApplyClassChange(target, id, from, ClassType.Qu);

            Plugin.Log.LogInfo($"[RollOfTheScout] 区块链：{Nick(target)} 孢子过量，职业 {ClassLedger.Describe(from)} → 区。");

            ShowToast($"{Nick(target)} 区块链：{ClassLedger.Describe(from)} → 区");

            return true;

        }

#endregion



#region 宇航员（Astronaut）的具体处理



        /// <summary>给角色绑上指定数量的气球，颜色随机。</summary>

        private void TieBalloons(Character character, int count, string reason)

        {

            // A character without balloon references is skipped quietly.
            if (character == null || character.refs == null || character.refs.balloons == null) return;

            if (count <= 0) return;



            Material[] colors = character.refs.balloons.balloonColors;

            // With no colour array the index range falls back to 5. Random.Range with int
            // arguments excludes the upper bound, so the index runs from 0 to colorCount minus 1.
            int colorCount = colors != null && colors.Length != 0 ? colors.Length : 5;

            for (int i = 0; i < count; i++)

                character.refs.balloons.TieNewBalloon(UnityEngine.Random.Range(0, colorCount));



            Plugin.Log.LogInfo($"[RollOfTheScout] {reason}：{Nick(character)} 身上绑了 {count} 只气球。");

        }



        /// <summary>「轻飘飘·开局」：房间里有宇航员时，给每位存活的宇航员绑一次开局气球（每人只做一次）。</summary>

        private void EnsureAstronautBalloons(List<Character> characters)

        {

            if (!_ledger.HasClassInRoom(ClassType.Astronaut)) return;



            // A negative setting is clamped to 0, and 0 disables the starting balloons.
            int initial = Mathf.Max(0, ModConfig.Astronaut.FloatInitialBalloons.Value);

            if (initial <= 0) return;

            foreach (var character in characters)

            {

                if (_ledger.GetClass(character) != ClassType.Astronaut) continue;

                string id = _ledger.IdOf(character);

                if (string.IsNullOrEmpty(id)) continue;

                // The set marks each id once. A dead Astronaut is skipped without being marked, so
                // they can still get their balloons later.
                if (_astronautInitialBalloons.Contains(id)) continue;

                if (IsDead(character)) continue;

                TieBalloons(character, initial, "轻飘飘·开局");

                _astronautInitialBalloons.Add(id);

            }

        }



        /// <summary>「轻飘飘」：每 N 秒给每位存活的宇航员绑气球；「NASA扩招计划」每 N 秒把热/冷状态各降低一截。</summary>

        private void TickAstronaut(List<Character> characters)

        {

            float dt = Time.deltaTime;



            // The balloon timer keeps growing even while the interval or count is zero, so the
            // first tick after they are enabled can fire at once.
            _astronautBalloonTimer += dt;

            float balloonInterval = ModConfig.Astronaut.FloatIntervalSeconds.Value;

            int floatBalloonsPerTick = Mathf.Max(0, ModConfig.Astronaut.FloatBalloonsPerTick.Value);

            if (balloonInterval > 0f && floatBalloonsPerTick > 0 && _astronautBalloonTimer >= balloonInterval)

            {

                _astronautBalloonTimer = 0f;

                foreach (var character in characters)

                {

                    if (_ledger.GetClass(character) != ClassType.Astronaut) continue;

                    if (IsDead(character)) continue;

                    TieBalloons(character, floatBalloonsPerTick, "轻飘飘");

                }

            }



            // The NASA timer is separate and sits after the balloon section, so the early returns
            // below never skip balloons.
            _nasaTimer += dt;

            float nasaInterval = ModConfig.Astronaut.NasaIntervalSeconds.Value;

            if (nasaInterval <= 0f || _nasaTimer < nasaInterval) return;

            _nasaTimer = 0f;



            float hotReduce = ModConfig.Astronaut.NasaHotReduce.Value;

            float coldReduce = ModConfig.Astronaut.NasaColdReduce.Value;

            // Mathf.Abs turns a negative setting into the same reduction, so a hot value of -0.1
            // still lowers Hot by 0.1.
            if (hotReduce == 0f && coldReduce == 0f) return;



            foreach (var character in characters)

            {

                if (_ledger.GetClass(character) != ClassType.Astronaut) continue;

                if (IsDead(character)) continue;

                HostApi.ApplyStatusPair(character,

                    CharacterAfflictions.STATUSTYPE.Hot, -Mathf.Abs(hotReduce),

                    CharacterAfflictions.STATUSTYPE.Cold, -Mathf.Abs(coldReduce));

            }

        }



        /// <summary>「NASA」额外增益：轮询每名角色的 4 个 Bonus* 状态并记快照；

        /// 宇航员某项相对快照上涨时追加固定量，并让该项进入冷却。首次见到的角色只记基线。</summary>

        private void PollAstronautExtraStatus(List<Character> characters)

        {

            // A bonus of zero or less disables the whole poll, including baseline snapshots.
            float extraBonus = ModConfig.Astronaut.NasaExtraBonus.Value;

            if (extraBonus <= 0f) return;



            float cooldown = ModConfig.Astronaut.NasaExtraCooldownSeconds.Value;

            // Time.time is the timebase for the cooldown deadlines stored per status.
            float now = Time.time;



            foreach (var character in characters)

            {

                if (character == null) continue;

                string id = _ledger.IdOf(character);

                if (string.IsNullOrEmpty(id)) continue;



                // Snapshots are kept for every character, not only Astronauts, so someone who
                // becomes an Astronaut already has a baseline.
                bool isAstronaut = _ledger.GetClass(character) == ClassType.Astronaut;



                // The first sighting, or a snapshot of the wrong size, only records a baseline and
                // fresh zero cooldowns; no bonus is given on that call.
                if (!_nasaBonusSnapshot.TryGetValue(id, out float[] snapshot) || snapshot == null || snapshot.Length != NasaBonusTypes.Length)

                {

                    snapshot = new float[NasaBonusTypes.Length];

                    for (int i = 0; i < NasaBonusTypes.Length; i++)

                        snapshot[i] = HostApi.GetStatus(character, NasaBonusTypes[i]);

                    _nasaBonusSnapshot[id] = snapshot;

                    _nasaBonusCooldownUntil[id] = new float[NasaBonusTypes.Length];

                    continue;

                }



                // A cooldown array that is missing or the wrong size is replaced with zeros, which
                // means no status is cooling down.
                if (!_nasaBonusCooldownUntil.TryGetValue(id, out float[] cooldownUntil) || cooldownUntil == null || cooldownUntil.Length != NasaBonusTypes.Length)

                {

                    cooldownUntil = new float[NasaBonusTypes.Length];

                    _nasaBonusCooldownUntil[id] = cooldownUntil;

                }



                for (int i = 0; i < NasaBonusTypes.Length; i++)

                {

                    float current = HostApi.GetStatus(character, NasaBonusTypes[i]);

                    float gained = current - snapshot[i];

                    bool coolingDown = cooldown > 0f && now < cooldownUntil[i];



                    // Rises of 0.0125 or less are ignored. From a snapshot of 0.2 to a current
                    // value of 0.25 the gain is 0.05, so the bonus is added and the snapshot
                    // becomes current plus bonus, and the added bonus is not read as a new gain
                    // next poll.
                    if (isAstronaut && !coolingDown && gained > 0.0125f)

                    {

                        HostApi.ApplyStatus(character, NasaBonusTypes[i], extraBonus);

                        snapshot[i] = current + extraBonus;

                        // A cooldown of zero or less writes no deadline, so a bonus can fire on
                        // every qualifying poll.
                        if (cooldown > 0f) cooldownUntil[i] = now + cooldown;

                        Plugin.Log.LogInfo($"[RollOfTheScout] NASA：{Nick(character)} 获得「{NasaBonusTypes[i]}」{gained * 100f:0.#} 点，额外追加 {extraBonus * 100f:0.#} 点。");

                    }

                    else if (coolingDown)

                    {

                        // 冷却中只跟进上涨的值，不追加

                        if (current > snapshot[i]) snapshot[i] = current;

                    }

                    else

                    {

                        // For non-Astronauts, small rises and any drops, the snapshot simply
                        // follows the current value, so later gains are measured from here.
                        snapshot[i] = current;

                    }

                }

            }

        }



        // ---- 宇航员「帅飞」：飞行装备拾取 ----



        /// <summary>

        /// 宇航员拾取物品前的拦截入口；仅对宇航员角色生效。返回 true 表示已处理。

        ///   1) 开启 FloatPickupDisappear 时，拾取的 Balloon / BalloonBunch 直接消失；

        ///   2) 开启「帅飞」且物品不在黑名单（食物另看 FlyIncludeFood）时，按配置概率在脚下生成「Rocketpack」或「Jetpack」。

        /// </summary>

        public bool OnAstronautPickup(Item item, Character character)

        {

            // Returning false leaves the pickup to the normal path in every case this method does
            // not handle.
            if (!_inRun) return false;

            if (item == null || character == null) return false;

            if (_ledger.GetClass(character) != ClassType.Astronaut) return false;



            string prefabName = PrefabNameOf(item);



            // 气球类物品拾取即消失

            if (ModConfig.Astronaut.FloatPickupDisappear.Value)

            {

                // Returning true only reports the pickup as handled; this method itself spawns or
                // removes nothing for balloons.
                if (prefabName == "Balloon" || prefabName == "BalloonBunch")

                {

                    Plugin.Log.LogInfo($"[RollOfTheScout] 轻飘飘：{Nick(character)} 拾取的 {prefabName} 直接消失。");

                    return true; // 已处理

                }

            }



            // 飞行装备变换

            if (!ModConfig.Astronaut.FlyEnabled.Value) return false;

            if (IsFlyBlacklisted(prefabName)) return false;

            // Food is recognised by IsFoodItem, which accepts berries and mushrooms, unlike the
            // stricter space-food test.
            if (!ModConfig.Astronaut.FlyIncludeFood.Value && IsFoodItem(item)) return false; // 食物不变换



            // Both chances are clamped to 0 through 1, and if both are zero the item is never
            // replaced.
            float rocketChance = Mathf.Clamp01(ModConfig.Astronaut.FlyRocketpackChance.Value);

            float jetChance = Mathf.Clamp01(ModConfig.Astronaut.FlyJetpackChance.Value);

            if (rocketChance <= 0f && jetChance <= 0f) return false;



            // One roll decides both outcomes. With rocket 0.2 and jet 0.3, a roll below 0.2 gives
            // Rocketpack, 0.2 up to 0.5 gives Jetpack, and anything else keeps the item; when the
            // sum is above 1, Jetpack gets only the part left over.
            float roll = UnityEngine.Random.value;

            string replacement;

            if (rocketChance > 0f && roll < rocketChance)

                replacement = "Rocketpack";

            else if (jetChance > 0f && roll < rocketChance + jetChance)

                replacement = "Jetpack";

            else

                return false; // 原物品保持不变



            // 在脚下生成替换物品

            if (HostApi.SpawnItemAtFeet(character, replacement) == null)

            {

                // A failed spawn returns false, so the original pickup goes ahead.
                Plugin.Log.LogWarning($"[RollOfTheScout] 飞起来：{Nick(character)} 拾取的 {prefabName} 本应变为 {replacement}，但脚下生成失败，保持原样。");

                return false;

            }



            Plugin.Log.LogInfo($"[RollOfTheScout] 飞起来：{Nick(character)} 拾取的 {prefabName} 变为 {replacement}，已在脚下生成。");

            return true;

        }



        /// <summary>「帅飞」黑名单判定：名字为空视为在名单内；名单配置变化时重新解析。</summary>

        private bool IsFlyBlacklisted(string prefabName)

        {

            // An empty or missing prefab name counts as blacklisted, so items without a name are
            // never replaced.
            if (string.IsNullOrEmpty(prefabName)) return true;



            string raw = ModConfig.Astronaut.FlyBlacklist.Value;

            // String inequality compares by value, so the set is rebuilt only when the config text
            // actually changes.
            if (raw != _flyBlacklistRaw)

            {

                _flyBlacklistRaw = raw;

                _flyBlacklist.Clear();

                foreach (string entry in WeightedPicker.ParseList(raw)) _flyBlacklist.Add(entry);

            }

            return _flyBlacklist.Contains(prefabName);

        }



        // 缓存「原始字符串快照」的名单包含判定：名单从配置里来，

        // 缓存快照与结算集合，只有名单配置项被改过才重新解析。

        private static bool NameListContains(string raw, ref string cacheRaw, HashSet<string> cacheSet, string prefabName)

        {

            // Unlike IsFlyBlacklisted, an empty name here counts as not listed. An empty list
            // returns false without touching the cache.
            if (string.IsNullOrEmpty(prefabName)) return false;

            if (string.IsNullOrEmpty(raw)) return false;

            if (raw != cacheRaw)

            {

                cacheRaw = raw;

                cacheSet.Clear();

                foreach (string entry in WeightedPicker.ParseList(raw)) cacheSet.Add(entry);

            }

            return cacheSet.Contains(prefabName);

        }



        /// <summary>读取物品预制体名（与区侧 OnQuItemConsumed 用相同的方式）。

        /// 兜底：ItemDatabase 取不到再退回 GameObject 名；读取异常时记录错误。</summary>

        private static string PrefabNameOf(Item item)

        {

            if (item == null) return null;

            try

            {

                Item prefabItem;

                // The database prefab name is preferred. A lookup failure or an exception falls
                // through to the instance's own GameObject name.
                if (ItemDatabase.TryGetItem(item.itemID, out prefabItem) && prefabItem != null)

                    return prefabItem.gameObject.name;

            }

            catch (Exception ex)

            {

                Plugin.Log.LogError("[RollOfTheScout] 读取物品预制体名时异常：" + ex.Message);

            }

            return item.gameObject.name;

        }



        /// <summary>判定一个物品是否属于「食物」：带 Berry / Mushroom / Food（包装食物）标签之一，或 CookedAmount ≥ 1（烤过）。

        /// 读取异常时按非食物处理。</summary>

        private static bool IsFoodItem(Item item)

        {

            if (item == null) return false;

            try

            {

                Item.ItemTags tags = item.itemTags;

                // HasFlag tests each tag bit on its own, so an item carrying several tags matches
                // if any one of them is set.
                if (tags.HasFlag(Item.ItemTags.Mushroom) || tags.HasFlag(Item.ItemTags.Berry) || tags.HasFlag(Item.ItemTags.Food)) return true;



                // A missing CookedAmount entry comes back as null and counts as uncooked.
                var food = item.GetData<IntItemData>(DataEntryKey.CookedAmount);

                if (food != null && food.Value >= 1) return true;

            }

            catch (Exception ex) { Plugin.Log.LogError("[RollOfTheScout] 飞起来·读取物品标签时异常：" + ex.Message); }

            return false;

        }



        /// <summary>物品是否「符合太空食品条件」（不符合则触发中毒惩罚）。

        /// 符合 = 带 Food（包装食物）标签或 CookedAmount ≥ 1（烤过）。读取异常时视为不符合。</summary>

        private static bool IsAllowedSpaceFood(Item item)

        {

            if (item == null) return false;

            try

            {

                // Unlike IsFoodItem, a Berry or Mushroom tag alone does not qualify as space food.
                if (item.itemTags.HasFlag(Item.ItemTags.Food)) return true;



                var food = item.GetData<IntItemData>(DataEntryKey.CookedAmount);

                if (food != null && food.Value >= 1) return true;

            }

            catch (Exception ex) { Plugin.Log.LogError("[RollOfTheScout] 太空食品安全·读取物品标签时异常：" + ex.Message); }

            return false;

        }



        // ---- 宇航员「太空食品安全」：食用非太空食物 ----



        /// <summary>宇航员食用不符合太空食品条件的物品：叠加中毒（Poison）。黑名单物品排除。</summary>

        public void OnAstronautItemConsumed(Item item, Character character)

        {

            // Only Astronauts eating during a run are checked, and a poison amount of zero or less
            // disables the penalty.
            if (!_inRun) return;

            if (item == null || character == null) return;

            if (_ledger.GetClass(character) != ClassType.Astronaut) return;

            float poisonAmount = ModConfig.Astronaut.FoodSafetyPoison.Value;

            if (poisonAmount <= 0f) return;



            // 黑名单物品不惩罚

            string name = PrefabNameOf(item);

            // The blacklist is checked before the space-food test, so listed items are never
            // penalised even when they would fail that test.
            if (NameListContains(ModConfig.Astronaut.FoodSafetyBlacklist.Value, ref _spaceFoodBlacklistRaw, _spaceFoodBlacklist, name)) return;



            // 符合太空食品条件 → 不惩罚

            if (IsAllowedSpaceFood(item)) return;



            // 连击防护：0.5 秒内同一宇航员的重复检测一律忽略。

            string eatId = _ledger.IdOf(character);

            // Without a ledger id there is no deduplication, and every detection applies poison.
            if (!string.IsNullOrEmpty(eatId))

            {

                if (_astronautEatGuardUntil.TryGetValue(eatId, out float eatGuardUntil) && Time.time < eatGuardUntil) return;

                // The window starts only when poison is about to be applied, so eating allowed
                // food never opens one.
                _astronautEatGuardUntil[eatId] = Time.time + AstronautEatDedupWindow;

            }



            HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Poison, poisonAmount);

            Plugin.Log.LogInfo($"[RollOfTheScout] 太空食品安全：{Nick(character)} 食用了不符合条件的食物（{name}），中毒+{poisonAmount * 100f:0.#}");

        }



        // ---- 浪王「精品大果」 ----



        /// <summary>

        /// 判定物品预制体名是否为「荔莓」：与 Langwang.BerryItems 配置匹配。

        /// </summary>

        private bool IsLiBerry(string prefabName)

        {

            if (string.IsNullOrEmpty(prefabName)) return false;



            string raw = ModConfig.Langwang.BerryItems.Value;

            // Same cache pattern as the other name lists: it is parsed again only when BerryItems
            // changes.
            if (raw != _langwangBerryRaw)

            {

                _langwangBerryRaw = raw;

                _langwangBerryItems.Clear();

                foreach (string entry in WeightedPicker.ParseList(raw)) _langwangBerryItems.Add(entry);

            }

            return _langwangBerryItems.Contains(prefabName);

        }



        /// <summary>给某名浪王发放一份精品果子：按绿色/紫色果子的权重抽出 1 个；物品栏满时改在脚下生成。</summary>

        private void GrantLangwangBerry(Character langwang)

        {

            var candidates = new List<WeightedItem>(2);

            string greenItem  = ModConfig.Langwang.GreenBerryItem.Value;

            string purpleItem = ModConfig.Langwang.PurpleBerryItem.Value;

            // Negative weights are clamped to 0. An entry with an empty name or zero weight is
            // dropped, and with both dropped nothing is granted.
            int greenWeight   = Mathf.Max(0, ModConfig.Langwang.GreenBerryWeight.Value);

            int purpleWeight  = Mathf.Max(0, ModConfig.Langwang.PurpleBerryWeight.Value);



            if (!string.IsNullOrEmpty(greenItem)  && greenWeight  > 0) candidates.Add(new WeightedItem(greenItem,  greenWeight));

            if (!string.IsNullOrEmpty(purpleItem) && purpleWeight > 0) candidates.Add(new WeightedItem(purpleItem, purpleWeight));

            if (candidates.Count == 0) return;



            string chosen = WeightedPicker.Pick(candidates);

            // An empty pick ends the grant without spawning anything.
            if (string.IsNullOrEmpty(chosen)) return;



            if (HostApi.GiveItemToInventorySlots(langwang, chosen, out _))

            {

                Plugin.Log.LogInfo($"[RollOfTheScout] 精品大果：{Nick(langwang)} 获得 1 个 {chosen}。");

            }

            else

            {

                // The spawn result is not checked here, and the log line follows either way.
                HostApi.SpawnItemAtFeet(langwang, chosen);

                Plugin.Log.LogInfo($"[RollOfTheScout] 精品大果：{Nick(langwang)} 物品栏已满，{chosen} 改在脚下生成。");

            }

        }



        // ---- 浪王：主循环 tick ----



        /// <summary>

        /// 浪王每帧结算：

        ///   「精品大果」周期发放（累计到 BerryIntervalSeconds 秒后执行一次）；

        ///   「上瘾」长时间未食用荔莓时周期性叠加困倦。

        /// </summary>

        private void TickLangwang(List<Character> characters)

        {

            float dt = Time.deltaTime;



            // —— 精品大果 ——

            _langwangBerryTimer += dt;

            float berryInterval = ModConfig.Langwang.BerryIntervalSeconds.Value;

            // Unlike the Qu timers the interval is not clamped; zero or less disables the grant,
            // while the timer keeps growing.
            if (berryInterval > 0f && _langwangBerryTimer >= berryInterval)

            {

                _langwangBerryTimer = 0f;

                foreach (var langwang in characters)

                {

                    if (_ledger.GetClass(langwang) != ClassType.Langwang) continue;

                    if (IsDead(langwang)) continue;

                    GrantLangwangBerry(langwang);

                }

            }



            // —— 上瘾：荔莓后长时间未再食用 → 周期性叠加困倦 ——

            _langwangAddictionTimer += dt;

            float addictionTick = ModConfig.Langwang.AddictionTickInterval.Value;

            float idleThreshold = ModConfig.Langwang.AddictionNoBerryInterval.Value;

            float drowsyAmount  = ModConfig.Langwang.AddictionDrowsyPerTick.Value;

            // All three settings must be positive. The timer is reset only when a tick fires, so
            // it keeps growing while the feature is off.
            if (addictionTick <= 0f || idleThreshold <= 0f || drowsyAmount <= 0f || _langwangAddictionTimer < addictionTick) return;

            _langwangAddictionTimer = 0f;



            float now = Time.time;

            foreach (var langwang in characters)

            {

                if (_ledger.GetClass(langwang) != ClassType.Langwang) continue;

                if (IsDead(langwang)) continue;

                string id = _ledger.IdOf(langwang);

                if (string.IsNullOrEmpty(id)) continue;



                // 初始化：尚未记录时，以当前时间作为起点，之后才开始算「未进食的时长」。

                if (!_langwangLastBerryAt.TryGetValue(id, out float lastTime))

                {

                    // An id seen for the first time gets the current time as its starting point
                    // and receives no drowsiness on this tick.
                    _langwangLastBerryAt[id] = now;

                    continue;

                }



                // With a threshold of 120 and a tick of 10, drowsiness is added on every 10-second
                // tick once 120 seconds have passed since the recorded time, until that time
                // changes.
                if (now - lastTime < idleThreshold) continue; // 未到 N 秒未进食 → 什么也不做



                HostApi.ApplyStatus(langwang, CharacterAfflictions.STATUSTYPE.Drowsy, drowsyAmount);

                Plugin.Log.LogInfo($"[RollOfTheScout] 上瘾：{Nick(langwang)} 已 {now - lastTime:0.#} 秒未食用荔莓，困倦+{drowsyAmount * 100f:0.#}");

            }

        }

#endregion

    }

}
