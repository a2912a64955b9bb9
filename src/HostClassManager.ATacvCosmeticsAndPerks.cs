/*
 * Runs a host-side roguelite perk system and a per-player cosmetic swap. Perk sets are keyed by
 * each character's PhotonView ViewID. EnsurePerkAssignments filters the catalog into a pool, draws
 * a weighted set of positive, negative and creepy perks for each living character without one,
 * calls OnDraw on each perk and stores the set in _perks. TickPerks first broadcasts alive-to-dead
 * transitions and reclaims golden hooks, then ticks the perks of every living holder; ClearPerks
 * and RerollPerks call OnRemove before dropping sets. ApplyATacvCosmetics reads a player's
 * customization data through reflected delegates, writes back the parts of a combo cached per slot
 * and re-attaches the models.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Zorro.Core;
using Random = UnityEngine.Random;

namespace RollOfTheScout
{
    // ==============================================================================================
    //  随机词条（roguelite 增益）+ 「啥子装出行」换装
    //  —— 每个名额每关开始时随机：正面增益 + 负面状态（+ 可选的诡异词条）
    //  —— 周期效果由 TickPerks 驱动，死亡事件由 DispatchPerkDeaths 集中广播
    // ==============================================================================================
    public sealed partial class HostClassManager
    {
        // 「啥子装出行」：按名额给玩家换一套外观（可配置的帽子/衣服/眼睛/嘴组合，可选绿色皮肤）。
        // 只改外观相关的自定义数据，背包/面板/位置一概不动。
        // 关键：只改内存里的外观数据不会重挂模型，头上会一直空着；所以写回数据后
        // 再按角色自己的 CharacterCustomization.refs 重挂一次。
        private int ApplyATacvCosmetics(Character character, string id)
        {
            // Returns a tri-state: 0 when something is not ready yet, -1 for a failure or a combo
            // that matched nothing, and 1 when the combo is in place. Each outcome is one of the
            // return statements below; no state is changed before the first 1 or -1 that follows a
            // successful read.
            Customization catalog = Singleton<Customization>.Instance;
            if (catalog == null)
            {
                return 0;                       // 换装目录没拿到，先不动，下次再试
            }
            // _ccGetData and _ccSetData are invoked below only after this check returns true.
            if (!EnsureCosmeticDataApi())
            {
                return -1;                      // 当前版本没这套 API，别每轮白试
            }
            Photon.Realtime.Player photonPlayer = character.photonView != null ? character.photonView.Owner : null;
            if (photonPlayer == null)
            {
                return 0;                       // 玩家还没完全装进来，等下次
            }
            CharacterCustomizationData data;
            try
            {
                // The getter is static (null target) and takes the Photon player. The 'as' cast
                // turns a result of any other type into null, which the next check treats as "not
                // loaded yet" and returns 0.
                data = _ccGetData.Invoke(null, new object[] { photonPlayer }) as CharacterCustomizationData;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("[RollOfTheScout] 啥子装出行：读取外观数据异常：" + ex.Message);
                return -1;
            }
            if (data == null)
            {
                return 0;                       // 这名玩家外观没加载好，等下次
            }

            try
            {
                // 一次性：导出可用的「帽/衣/眼/嘴/皮肤」部位表，方便自己编组合
                if (ModConfig.ATacv.CosmeticDumpCatalog.Value && !_atacvCosmeticDumped)
                {
                    _atacvCosmeticDumped = true;
                    DumpCosmeticCatalog(catalog);
                }

                // 本名额自己抽的组合（同名额今后稳定一致）
                if (!_atacvCosmeticChoice.TryGetValue(id, out string combo))
                {
                    combo = PickCosmeticCombo(ModConfig.ATacv.CosmeticCombos.Value);
                    _atacvCosmeticChoice[id] = combo;
                }
                // Comma-separated parts are read in a fixed order: hat, outfit, eyes, mouth. For
                // example "3,scarf,*" sets the hat to index 3, the outfit to the first name
                // containing "scarf", and leaves eyes and mouth as they are.
                string[] parts = combo.Split(',');
                List<string> applied = new List<string>();
                bool changed = false;

                // 帽
                if (TryResolveCosmetic(catalog.hats, ComboPart(parts, 0), "帽子", out int hat))
                {
                    if (data.currentHat != hat)
                    {
                        data.currentHat = hat;
                        changed = true;
                    }
                    applied.Add("帽子=" + CosmeticNameOf(catalog.hats, hat));
                }
                // 衣
                if (TryResolveCosmetic(catalog.fits, ComboPart(parts, 1), "衣服", out int outfit))
                {
                    if (data.currentOutfit != outfit)
                    {
                        data.currentOutfit = outfit;
                        changed = true;
                    }
                    applied.Add("衣服=" + CosmeticNameOf(catalog.fits, outfit));
                }
                // 眼
                if (TryResolveCosmetic(catalog.eyes, ComboPart(parts, 2), "眼睛", out int eyes))
                {
                    if (data.currentEyes != eyes)
                    {
                        data.currentEyes = eyes;
                        changed = true;
                    }
                    applied.Add("眼睛=" + CosmeticNameOf(catalog.eyes, eyes));
                }
                // 嘴
                if (TryResolveCosmetic(catalog.mouths, ComboPart(parts, 3), "嘴", out int mouth))
                {
                    if (data.currentMouth != mouth)
                    {
                        data.currentMouth = mouth;
                        changed = true;
                    }
                    applied.Add("嘴=" + CosmeticNameOf(catalog.mouths, mouth));
                }
                // 开启「换绿色皮肤」时从皮肤列表里挑最绿的一个套上
                if (ModConfig.ATacv.CosmeticGreenSkin.Value && TryResolveGreenSkin(catalog.skins, out int skin))
                {
                    if (data.currentSkin != skin)
                    {
                        data.currentSkin = skin;
                        changed = true;
                    }
                    applied.Add("皮肤=" + CosmeticNameOf(catalog.skins, skin));
                }

                // Reached only when no part and no skin resolved. Because -1 is returned, the same
                // unmatched combo is reported again on every call that reaches this point.
                if (applied.Count == 0)
                {
                    Plugin.Log.LogWarning("[RollOfTheScout] 啥子装出行：" + Nick(character) + " 的套餐「" + combo + "」没匹配上任何部位，已跳过。请对照日志里的「外观部位表」修改配置「外观-套餐」。");
                    return -1;
                }
                // When every resolved part already matched, nothing is written back and no model
                // is re-attached.
                if (!changed)
                {
                    return 1;                   // 目标本就是这套，不用写回
                }

                // 写回真实数据，再按角色自己的 CharacterCustomization.refs 重挂模型，
                // 不依赖当前视角。
                try
                {
                    // The setter takes the data first and the player second, the reverse of the
                    // getter's single argument.
                    _ccSetData.Invoke(null, new object[] { data, photonPlayer });
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError("[RollOfTheScout] 啥子装出行：写回外观数据异常：" + ex.Message);
                    return -1;
                }
                // If the root object has no CharacterCustomization, the search falls back to
                // children, including inactive ones.
                CharacterCustomization cc = character.GetComponent<CharacterCustomization>();
                if (cc == null)
                {
                    cc = character.GetComponentInChildren<CharacterCustomization>(true);
                }
                if (cc != null)
                {
                    // The lock flag is set before the re-attach, so the call below already runs
                    // with it on.
                    if (ModConfig.ATacv.CosmeticLockVisual.Value)
                    {
                        // 锁住外观：之后更新玩家外观时不再重挂成他自己的。
                        cc.ignorePlayerCosmetics = true;
                    }
                    if (cc.refs != null)
                    {
                        // 重挂时引用同一个 refs 而不是新生成一份，避免叠着戴两顶。
                        cc.SetCustomizationForRef(cc.refs);
                    }
                }

                // The log lists only the parts that resolved, joined in hat, outfit, eyes, mouth,
                // skin order.
                Plugin.Log.LogInfo("[RollOfTheScout] 啥子装出行：" + Nick(character) + " 本地换装完成（套餐「" + combo + "」）→ " + string.Join("、", applied));
                return 1;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("[RollOfTheScout] 啥子装出行：" + Nick(character) + " 换装异常：" + ex.Message);
                return -1;
            }
        }

        // 从「;」分隔的多套套餐里随机挑一套；都是空就退回「*」。
        private static string PickCosmeticCombo(string raw)
        {
            // Null, empty or blank config falls back to "*", which every part resolver treats as
            // leave unchanged.
            if (string.IsNullOrWhiteSpace(raw))
            {
                return "*";
            }
            // For example "1,2;; a,b " yields the pool ["1,2", "a,b"]. Random.Range with ints
            // excludes the upper bound, so each non-blank entry is equally likely.
            List<string> pool = new List<string>();
            foreach (string piece in raw.Split(';'))
            {
                if (!string.IsNullOrWhiteSpace(piece))
                {
                    pool.Add(piece.Trim());
                }
            }
            if (pool.Count == 0)
            {
                return "*";
            }
            return pool[UnityEngine.Random.Range(0, pool.Count)];
        }

        // 套餐取第 index 段；段数不够 / 没填 ⇒ 「*」。
        private static string ComboPart(string[] parts, int index)
        {
            // A missing index or a blank entry becomes "*". For example, "hat1" split into one
            // part gives "*" for indices 1 to 3.
            if (parts == null || index < 0 || index >= parts.Length)
            {
                return "*";
            }
            string piece = parts[index];
            return string.IsNullOrWhiteSpace(piece) ? "*" : piece.Trim();
        }

        // 部位解析：数字 ⇒ 按索引（越界就别动该部位，不拖累其他部位）；名字子串 ⇒ 大小写不敏感的
        // 包含匹配（日志里导出了完整名字）；空 / 「*」⇒ 不动。
        private static bool TryResolveCosmetic(CustomizationOption[] options, string spec, string label, out int index)
        {
            // index stays -1 on every false return, so a caller never sees a stale value.
            index = -1;
            if (options == null || options.Length == 0)
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(spec) || spec == "*")
            {
                return false;
            }
            // Numbers are tried before names, so an all-digit spec is never matched by name. A
            // negative or too-large number logs a warning and leaves only this part unchanged.
            if (int.TryParse(spec, out int asIndex))
            {
                if (asIndex >= 0 && asIndex < options.Length)
                {
                    index = asIndex;
                    return true;
                }
                Plugin.Log.LogWarning("[RollOfTheScout] 外观：" + label + " 索引 " + asIndex + " 越界（有效 0.." + (options.Length - 1) + "），已跳过。");
                return false;
            }
            // The first option in array order whose name contains the spec wins, ignoring case.
            // Null options and options with empty names are skipped.
            for (int i = 0; i < options.Length; i++)
            {
                CustomizationOption opt = options[i];
                if (opt == null)
                {
                    continue;
                }
                string name = opt.name;
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                if (name.IndexOf(spec, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        // 找「最绿」的皮肤（绿分量超过红蓝中较大者的差值）；找不到像样的绿 ⇒ 不动。
        private static bool TryResolveGreenSkin(CustomizationOption[] skins, out int index)
        {
            // Greenness is g minus the larger of r and b. For example (0.2, 0.8, 0.3) scores 0.8 −
            // 0.3 = 0.5.
            index = -1;
            if (skins == null || skins.Length == 0)
            {
                return false;
            }
            float best = float.NegativeInfinity;
            for (int i = 0; i < skins.Length; i++)
            {
                CustomizationOption opt = skins[i];
                if (opt == null)
                {
                    continue;
                }
                Color c = opt.color;
                float greenness = c.g - Mathf.Max(c.r, c.b);
                // The strict comparison keeps the earliest skin when two skins tie.
                if (greenness > best)
                {
                    best = greenness;
                    index = i;
                }
            }
            // Even the best skin is rejected unless its score exceeds 0.05, so a palette with no
            // distinctly green skin leaves the skin unchanged.
            return index >= 0 && best > 0.05f;
        }

        private static string CosmeticNameOf(CustomizationOption[] options, int index)
        {
            // "?" is used only as a log placeholder for an invalid index or an unnamed option.
            if (options == null || index < 0 || index >= options.Length)
            {
                return "?";
            }
            CustomizationOption opt = options[index];
            if (opt != null && !string.IsNullOrEmpty(opt.name))
            {
                return opt.name;
            }
            return "?";
        }

        private static void DumpCosmeticCatalog(Customization catalog)
        {
            // Parts are dumped in the same order the combo parts are read, with the skins added at
            // the end.
            DumpCosmeticOptions("帽子 hats", catalog.hats);
            DumpCosmeticOptions("衣服 fits", catalog.fits);
            DumpCosmeticOptions("眼睛 eyes", catalog.eyes);
            DumpCosmeticOptions("嘴 mouths", catalog.mouths);
            DumpCosmeticOptions("皮肤 skins", catalog.skins);
        }

        private static void DumpCosmeticOptions(string label, CustomizationOption[] options)
        {
            if (options == null)
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 外观部位表 " + label + "：<null>");
                return;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < options.Length; i++)
            {
                CustomizationOption opt = options[i];
                // Each entry is printed as index:name, and that index is the number a combo part
                // can use. Null entries appear as "(null)" so the indices stay aligned.
                sb.Append(i).Append(':').Append(opt == null ? "(null)" : opt.name).Append("  ");
            }
            Plugin.Log.LogInfo("[RollOfTheScout] 外观部位表 " + label + "（" + options.Length + " 个）：" + sb);
        }

        // 词条按角色的 photonView.ViewID 区分
        private static string PerkKeyOf(Character character)
        {
            // A null key means "no perks possible". Every caller in this class skips on null or
            // empty, so characters without a PhotonView are never assigned, ticked or notified.
            if (character == null || character.photonView == null)
            {
                return null;
            }
            return character.photonView.ViewID.ToString();
        }

        // 模式含「叠加」/「overlay」⇒ 叠加；否则词条替代职业。配置没变就用缓存结果。
        internal static bool PerkModeReplacesClass()
        {
            // When perks are disabled this returns false without touching the cache.
            if (!ModConfig.Perk.Enabled.Value)
            {
                return false;
            }
            string raw = ModConfig.Perk.Mode.Value ?? string.Empty;
            // The mode is re-parsed only when the raw string changes. The Chinese keyword is
            // matched as written and the English one in lower case; for example "Overlay" gives
            // false (overlay), while "" gives true (replace).
            if (raw != _perkModeRaw)
            {
                _perkModeRaw = raw;
                string lower = raw.ToLowerInvariant();
                _perkModeReplace = !raw.Contains("叠加") && !lower.Contains("overlay");
            }
            return _perkModeReplace;
        }

        private static List<Perk> BuildPerkPool()
        {
            // Leaves out null catalog entries, creepy perks while creepy perks are disabled,
            // entries switched off in config, and entries whose weight is not positive. The
            // negated comparison also drops a NaN weight.
            List<Perk> pool = new List<Perk>();
            bool creepyEnabled = ModConfig.Perk.CreepyEnabled.Value;
            foreach (Perk perk in PerkCatalog)
            {
                if (perk == null)
                {
                    continue;
                }
                if (IsCreepyPerk(perk) && !creepyEnabled)
                {
                    continue;
                }
                if (ModConfig.Perk.EntryEnabled(perk.Id, perk.DefaultEnabled) && !(perk.Weight <= 0f))
                {
                    pool.Add(perk);
                }
            }
            return pool;
        }

        private static float PerkWeightOf(Perk perk)
        {
            // Only creepy perks get the multiplier, clamped at zero. For example, base 2 with a
            // multiplier of 0.5 gives 1, and a negative multiplier gives 0, which removes the perk
            // from weighted draws.
            float weight = perk.Weight;
            if (IsCreepyPerk(perk))
            {
                weight *= Mathf.Max(0f, ModConfig.Perk.CreepyWeight.Value);
            }
            return weight;
        }

        internal static bool IsCreepyPerk(Perk perk)
        {
            // A perk counts as creepy by its category or by membership in CreepyPerkIds, whichever
            // holds.
            return perk != null && (perk.Category == PerkCategory.Creepy || CreepyPerkIds.Contains(perk.Id));
        }

        internal static bool IsNegativePerk(Perk perk)
        {
            // Negativity comes only from the NegativePerkIds set, not from the perk's category.
            return perk != null && NegativePerkIds.Contains(perk.Id);
        }

        internal static string SourceOf(Perk perk)
        {
            // Null perks, unknown ids and empty entries all map to the same default source label.
            if (perk == null)
            {
                return "通用";
            }
            if (!PerkSources.TryGetValue(perk.Id, out string source) || string.IsNullOrEmpty(source))
            {
                return "通用";
            }
            return source;
        }

        // 抽 count 条追加进 into；不允许重复时跳过同 Id，同一互斥组只留一条。
        private static void AppendDraws(List<Perk> into, List<Perk> pool, int count, bool allowDuplicate)
        {
            // DrawPerks already avoids repeats and shared exclusion groups within one draw, but
            // into may already hold perks from an earlier category, so both are checked again
            // here. The result can therefore gain fewer than count perks.
            if (count <= 0 || pool.Count == 0)
            {
                return;
            }
            foreach (Perk perk in DrawPerks(pool, count, allowDuplicate))
            {
                if (!allowDuplicate && ExistsById(into, perk.Id))
                {
                    continue;
                }
                string group = perk.ExcludeGroup;
                if (string.IsNullOrEmpty(group) || !ExistsByGroup(into, group))
                {
                    into.Add(perk);
                }
            }
        }

        /// <summary>
        /// Linear scan comparing Id strings; the lists here hold only a handful of perks.
        /// </summary>
        private static bool ExistsById(List<Perk> list, string id)
        {
            foreach (Perk perk in list)
            {
                if (perk.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Perks with no group are never passed in here, because AppendDraws checks the group
        /// first.
        /// </summary>
        private static bool ExistsByGroup(List<Perk> list, string group)
        {
            foreach (Perk perk in list)
            {
                if (perk.ExcludeGroup == group)
                {
                    return true;
                }
            }
            return false;
        }

        // 一套词条：正面 + 负面 + 诡异，各按配置的数量区间抽
        private static List<Perk> DrawPerkSet(List<Perk> pool)
        {
            // Creepy is tested before negative, so a perk in both sets is drawn only as creepy.
            List<Perk> result = new List<Perk>();
            List<Perk> positives = new List<Perk>();
            List<Perk> negatives = new List<Perk>();
            List<Perk> creepies = new List<Perk>();
            foreach (Perk perk in pool)
            {
                if (IsCreepyPerk(perk))
                {
                    creepies.Add(perk);
                }
                else if (IsNegativePerk(perk))
                {
                    negatives.Add(perk);
                }
                else
                {
                    positives.Add(perk);
                }
            }
            bool allowDuplicate = ModConfig.Perk.AllowDuplicate.Value;
            // Each maximum is raised to at least its minimum, and the +1 below makes the int
            // Random.Range inclusive. For example min 1 and max 3 draws 1, 2 or 3 positives; min 2
            // with max 0 always draws 2.
            int positiveMin = Mathf.Max(0, ModConfig.Perk.PositiveMin.Value);
            int positiveMax = Mathf.Max(positiveMin, ModConfig.Perk.PositiveMax.Value);
            int negativeMin = Mathf.Max(0, ModConfig.Perk.NegativeMin.Value);
            int negativeMax = Mathf.Max(negativeMin, ModConfig.Perk.NegativeMax.Value);
            int creepyCount = Mathf.Max(0, ModConfig.Perk.CreepyCount.Value);
            // Categories are drawn in positive, negative, creepy order, so when exclusion groups
            // collide, the earlier category keeps its perk.
            AppendDraws(result, positives, Random.Range(positiveMin, positiveMax + 1), allowDuplicate);
            AppendDraws(result, negatives, Random.Range(negativeMin, negativeMax + 1), allowDuplicate);
            AppendDraws(result, creepies, Random.Range(creepyCount, creepyCount + 1), allowDuplicate);
            // EnforcePerkPairs runs last, on the combined set with the full pool available.
            EnforcePerkPairs(result, pool);
            return result;
        }

        // 按权重抽 count 条；抽中后把同一互斥组的其他词条移出候选。
        private static List<Perk> DrawPerks(List<Perk> pool, int count, bool allowDuplicate)
        {
            // Roulette-wheel selection. The total is recomputed every iteration because candidates
            // shrink. Weights come from PerkWeightOf, so the creepy multiplier applies here.
            List<Perk> result = new List<Perk>();
            if (pool == null || pool.Count == 0 || count <= 0)
            {
                return result;
            }
            List<Perk> candidates = new List<Perk>(pool);
            for (int n = 0; n < count && candidates.Count > 0; n++)
            {
                float total = 0f;
                foreach (Perk perk in candidates)
                {
                    total += PerkWeightOf(perk);
                }
                if (total <= 0f)
                {
                    break;
                }
                // Example with weights 1 and 3: total 4 and a roll of 2.5. Subtracting 1 leaves
                // 1.5, then subtracting 3 leaves −1.5, so index 1 is picked. The default of the
                // last index covers float rounding that never reaches zero.
                float roll = Random.value * total;
                int picked = candidates.Count - 1;
                for (int i = 0; i < candidates.Count; i++)
                {
                    roll -= PerkWeightOf(candidates[i]);
                    if (roll <= 0f)
                    {
                        picked = i;
                        break;
                    }
                }
                result.Add(candidates[picked]);
                if (!allowDuplicate)
                {
                    candidates.RemoveAt(picked);
                }
                // The group sweep also matches the picked perk itself, so a perk with a group can
                // be drawn at most once even when duplicates are allowed.
                string group = result[result.Count - 1].ExcludeGroup;
                if (!string.IsNullOrEmpty(group))
                {
                    for (int i = candidates.Count - 1; i >= 0; i--)
                    {
                        if (candidates[i].ExcludeGroup == group)
                        {
                            candidates.RemoveAt(i);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs each time it is called. It only assigns; keys already in _perks or in _perkFailed
        /// are left alone.
        /// </summary>
        private void EnsurePerkAssignments(List<Character> characters)
        {
            if (!ModConfig.Perk.Enabled.Value)
            {
                return;
            }
            // 诊断：每 10 秒统计一次还没抽出词条的角色
            if (Time.time >= _perkDiagAt)
            {
                // The diagnostic runs at most once every 10 seconds and warns only when a living
                // character is still waiting for perks.
                _perkDiagAt = Time.time + 10f;
                int pending = 0;
                int noViewId = 0;
                int deadSkipped = 0;
                foreach (Character character in characters)
                {
                    if (character == null)
                    {
                        continue;
                    }
                    string key = PerkKeyOf(character);
                    if (string.IsNullOrEmpty(key))
                    {
                        noViewId++;
                    }
                    else if (!_perks.ContainsKey(key) && !_perkFailed.Contains(key))
                    {
                        if (IsDead(character))
                        {
                            deadSkipped++;
                        }
                        else
                        {
                            pending++;
                        }
                    }
                }
                if (pending > 0)
                {
                    Plugin.Log.LogWarning("[RollOfTheScout] 词条未抽出：角色=" + characters.Count + " 已有=" + _perks.Count + " "
                        + "待抽=" + pending + " 无ViewID=" + noViewId + " 死亡跳过=" + deadSkipped + " 池=" + BuildPerkPool().Count + " "
                        + "数量=" + ModConfig.Perk.MinPerLevel.Value + "~" + ModConfig.Perk.MaxPerLevel.Value);
                }
            }

            // This cheap scan avoids building the pool when no key needs perks. It does not
            // exclude dead characters, which the assignment loop below skips.
            bool anyPending = false;
            foreach (Character character in characters)
            {
                if (character == null)
                {
                    continue;
                }
                string key = PerkKeyOf(character);
                if (!string.IsNullOrEmpty(key) && !_perks.ContainsKey(key) && !_perkFailed.Contains(key))
                {
                    anyPending = true;
                    break;
                }
            }
            if (!anyPending)
            {
                return;
            }
            List<Perk> pool = BuildPerkPool();
            if (pool.Count == 0)
            {
                return;
            }
            // With every maximum at zero or below (each raised to its minimum, as the draw does),
            // each draw would be empty, so there is nothing to assign.
            if (Mathf.Max(ModConfig.Perk.PositiveMin.Value, ModConfig.Perk.PositiveMax.Value) <= 0
                && Mathf.Max(ModConfig.Perk.NegativeMin.Value, ModConfig.Perk.NegativeMax.Value) <= 0 && ModConfig.Perk.CreepyCount.Value <= 0)
            {
                return;
            }

            foreach (Character character in characters)
            {
                if (character == null)
                {
                    continue;
                }
                string key = PerkKeyOf(character);
                // Dead characters are skipped here and picked up on a later call once they are
                // alive again.
                if (string.IsNullOrEmpty(key) || _perks.ContainsKey(key) || _perkFailed.Contains(key) || IsDead(character))
                {
                    continue;
                }
                List<Perk> drawn = DrawPerkSet(pool);
                // An empty draw leaves the key unassigned, so it is retried on the next call.
                if (drawn.Count == 0)
                {
                    continue;
                }
                // An OnDraw exception is logged per perk, and the perk still stays in the stored
                // set.
                foreach (Perk perk in drawn)
                {
                    try
                    {
                        perk.OnDraw(character, key);
                    }
                    catch (Exception ex)
                    {
                        Plugin.Log.LogError("[RollOfTheScout] 词条「" + perk.NameZh + "」发放时异常：" + ex.Message);
                    }
                }
                // The set is stored after every OnDraw call, so OnDraw cannot see its own set
                // through PerksOf.
                _perks[key] = drawn;
                string names = string.Join("、", drawn.ConvertAll(p => p.NameZh).ToArray());
                Plugin.Log.LogInfo("[RollOfTheScout] 词条：" + Nick(character) + " 本关获得 " + drawn.Count + " 条 → " + names);
                // The toast depends on the Notify switch; the log line above is written
                // regardless.
                if (ModConfig.Perk.Notify.Value)
                {
                    ShowToast("【词条】" + Nick(character) + "：" + names);
                }
            }
        }

        /// <summary>
        /// Deaths are dispatched before any Tick, so OnPlayerDeath runs before Tick within the same
        /// call. Dead holders are not ticked, and dt is passed through unchanged.
        /// </summary>
        private void TickPerks(List<Character> characters, float dt)
        {
            if (!ModConfig.Perk.Enabled.Value)
            {
                return;
            }
            if (_perks.Count == 0)
            {
                return;
            }
            DispatchPerkDeaths(characters);
            EnforceGoldenHookBinding(characters);
            foreach (Character character in characters)
            {
                if (character == null)
                {
                    continue;
                }
                string key = PerkKeyOf(character);
                if (string.IsNullOrEmpty(key) || !_perks.TryGetValue(key, out List<Perk> perks) || perks == null || IsDead(character))
                {
                    continue;
                }
                foreach (Perk perk in perks)
                {
                    try
                    {
                        perk.Tick(character, key, dt);
                    }
                    catch (Exception ex)
                    {
                        Plugin.Log.LogError("[RollOfTheScout] 词条「" + perk.NameZh + "」触发时异常：" + ex.Message);
                    }
                }
            }
        }

        // 黄金抓钩只归「极限」词条持有者：每 2 秒检查一次，没有该词条的一律收回。
        private void EnforceGoldenHookBinding(List<Character> characters)
        {
            // Throttled to one pass every 2 seconds using Time.time.
            if (Time.time < _goldenHookCheckAt)
            {
                return;
            }
            _goldenHookCheckAt = Time.time + 2f;
            for (int i = 0; i < characters.Count; i++)
            {
                Character character = characters[i];
                // Only characters that hold at least one "RescueHook_Infinite" and lack the
                // "extreme" perk have their hooks removed.
                if (character == null || CountItemInInventory(character, "RescueHook_Infinite") <= 0 || HasPerk(character, "extreme"))
                {
                    continue;
                }
                int removed = HostApi.RemoveItemsFromInventorySlots(character, "RescueHook_Infinite");
                if (removed > 0)
                {
                    Plugin.Log.LogInfo("[RollOfTheScout] 极限：" + Nick(character) + " 没有该词条，已收回 " + removed + " 把黄金抓钩。");
                }
            }
        }

        // 记录每角色上一轮的生死，变成「死亡」时通知所有持词条的角色
        private void DispatchPerkDeaths(List<Character> characters)
        {
            // The alive-or-dead state is tracked per key. The first time a key is seen, only its
            // state is recorded, so a character already dead at that moment triggers nothing.
            for (int i = 0; i < characters.Count; i++)
            {
                Character victim = characters[i];
                if (victim == null)
                {
                    continue;
                }
                string key = PerkKeyOf(victim);
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }
                // A character with no data counts as alive.
                bool dead = victim.data != null && victim.data.dead;
                if (!_perkDeadStates.TryGetValue(key, out bool wasDead))
                {
                    _perkDeadStates[key] = dead;
                    continue;
                }
                if (dead == wasDead)
                {
                    continue;
                }
                // Only alive-to-dead changes notify; a revival updates the stored state silently
                // so that the next death fires again.
                _perkDeadStates[key] = dead;
                if (!dead)
                {
                    continue;
                }
                // Every perk holder in the list is notified, including the victim itself and
                // holders who are dead.
                for (int j = 0; j < characters.Count; j++)
                {
                    Character owner = characters[j];
                    if (owner == null)
                    {
                        continue;
                    }
                    List<Perk> perks = PerksOf(owner);
                    if (perks == null)
                    {
                        continue;
                    }
                    foreach (Perk perk in perks)
                    {
                        try
                        {
                            perk.OnPlayerDeath(owner, victim);
                        }
                        catch (Exception ex)
                        {
                            Plugin.Log.LogError("[RollOfTheScout] 词条「" + perk.NameZh + "」死亡事件异常：" + ex.Message);
                        }
                    }
                }
            }
        }

        private void ClearPerks(string reason, List<Character> characters = null)
        {
            // OnRemove runs only for characters passed in. Sets belonging to anyone else are
            // dropped without OnRemove. _perkDeadStates is kept.
            if (_perks.Count > 0 && characters != null)
            {
                foreach (Character character in characters)
                {
                    if (character == null)
                    {
                        continue;
                    }
                    string key = PerkKeyOf(character);
                    if (string.IsNullOrEmpty(key) || !_perks.TryGetValue(key, out List<Perk> perks) || perks == null)
                    {
                        continue;
                    }
                    foreach (Perk perk in perks)
                    {
                        try
                        {
                            perk.OnRemove(character, key);
                        }
                        catch (Exception ex)
                        {
                            Plugin.Log.LogError("[RollOfTheScout] 词条「" + perk.NameZh + "」移除时异常：" + ex.Message);
                        }
                    }
                }
            }
            if (_perks.Count > 0)
            {
                Plugin.Log.LogInfo("[RollOfTheScout] 词条已清空（" + reason + "）。");
            }
            _perks.Clear();
            // Clearing _perkFailed makes every key eligible for EnsurePerkAssignments again.
            _perkFailed.Clear();
        }

        private List<Perk> PerksOf(Character character)
        {
            // Returns the stored list itself, so callers share it with _perks.
            string key = PerkKeyOf(character);
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            if (!_perks.TryGetValue(key, out List<Perk> perks))
            {
                return null;
            }
            return perks;
        }

        // 重抽：先移除旧词条，清空体力条和负面状态，再抽一套新的
        internal bool RerollPerks(Character character, string reason)
        {
            if (!ModConfig.Perk.Enabled.Value || character == null)
            {
                return false;
            }
            string key = PerkKeyOf(character);
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            // Old perks are removed before the pool is checked; if the pool is empty, this returns
            // false with the character left holding no perks.
            if (_perks.TryGetValue(key, out List<Perk> old) && old != null)
            {
                foreach (Perk perk in old)
                {
                    try
                    {
                        perk.OnRemove(character, key);
                    }
                    catch (Exception ex)
                    {
                        Plugin.Log.LogError("[RollOfTheScout] 词条「" + perk.NameZh + "」移除时异常：" + ex.Message);
                    }
                }
                _perks.Remove(key);
            }
            List<Perk> pool = BuildPerkPool();
            if (pool.Count == 0)
            {
                return false;
            }
            try
            {
                // Stamina and negative statuses are reset before the new draw, so the new perks'
                // OnDraw starts from empty stamina. Each step is tried separately, so one failure
                // does not stop the other.
                if (character.data != null)
                {
                    character.data.currentStamina = 0f;
                }
                character.SetExtraStamina(0f);
                Plugin.Log.LogInfo("[RollOfTheScout] 词条重抽：" + Nick(character) + " 体力条已清空。");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("[RollOfTheScout] 词条重抽：清空体力条失败（" + ex.Message + "）。");
            }
            try
            {
                HostApi.ClearAllNegativeStatuses(character);
                Plugin.Log.LogInfo("[RollOfTheScout] 词条重抽：" + Nick(character) + " 负面状态已清空。");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("[RollOfTheScout] 词条重抽：清空负面状态失败（" + ex.Message + "）。");
            }
            List<Perk> drawn = DrawPerkSet(pool);
            // An empty draw returns false and leaves the key without perks for
            // EnsurePerkAssignments to retry.
            if (drawn.Count == 0)
            {
                return false;
            }
            foreach (Perk perk in drawn)
            {
                try
                {
                    perk.OnDraw(character, key);
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError("[RollOfTheScout] 词条「" + perk.NameZh + "」发放时异常：" + ex.Message);
                }
            }
            _perks[key] = drawn;
            // Removing the failed mark makes the key count as assigned again in the usual way.
            _perkFailed.Remove(key);
            string names = string.Join("、", drawn.ConvertAll(p => p.NameZh).ToArray());
            Plugin.Log.LogInfo("[RollOfTheScout] 词条重抽（" + reason + "）：" + Nick(character) + " 获得 " + drawn.Count + " 条 → " + names);
            // Unlike the initial assignment, this toast ignores the Notify switch.
            ShowToast("【词条重抽】" + Nick(character) + "：" + names);
            return true;
        }

        // 每名玩家一行：列出其词条的来源（不含诡异词条），去重
        private List<string> BuildPerkListLines()
        {
            // Non-master clients build lines from _remotePerkSources, keyed by actor number. A
            // player missing from the room is shown as "#" plus that number.
            List<string> lines = new List<string>();
            if (!PhotonNetwork.IsMasterClient)
            {
                // 客机：用房主广播的天赋来源（种类 6），格式与房主一致。
                foreach (KeyValuePair<int, string> entry in _remotePerkSources)
                {
                    Photon.Realtime.Player player = PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.GetPlayer(entry.Key) : null;
                    // Rewrites the host's joined text into the host's own format. For example
                    // "A、B" becomes "A？，B？", which matches the host's line built from the sources
                    // "A？" and "B？".
                    lines.Add((player != null ? player.NickName : "#" + entry.Key) + "：" + entry.Value.Replace("、", "？，") + "？");
                }
                return lines;
            }
            if (_perks.Count == 0)
            {
                return lines;
            }
            foreach (Character character in HostApi.GetActiveCharacters())
            {
                if (character == null)
                {
                    continue;
                }
                List<Perk> perks = PerksOf(character);
                if (perks == null || perks.Count == 0)
                {
                    continue;
                }
                List<string> sources = new List<string>(perks.Count);
                foreach (Perk perk in perks)
                {
                    // Creepy perks are left out, and a source shared by several perks appears
                    // once. A character whose perks are all creepy gets no line.
                    if (IsCreepyPerk(perk))
                    {
                        continue;
                    }
                    string source = SourceOf(perk) + "？";
                    if (!sources.Contains(source))
                    {
                        sources.Add(source);
                    }
                }
                if (sources.Count != 0)
                {
                    lines.Add(Nick(character) + "：" + string.Join("，", sources.ToArray()));
                }
            }
            return lines;
        }

        private void KillCharacter(Character character, string reason)
        {
            if (character == null || character.photonView == null)
            {
                return;
            }
            try
            {
                // The death RPC goes to all clients. If sending throws, the fallback applies an
                // Injury status of 2 instead.
                character.photonView.RPC("RPCA_Die", RpcTarget.All, Array.Empty<object>());
                Plugin.Log.LogInfo("[RollOfTheScout] " + reason + "：" + Nick(character) + " 已死亡。");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("[RollOfTheScout] " + reason + "：RPCA_Die 失败（" + ex.Message + "），改用满损伤。");
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, 2f);
            }
        }

        private bool TryEmoteDeathPerk(Character dancer, string emoteName)
        {
            if (!ModConfig.Perk.Enabled.Value)
            {
                return false;
            }
            // The backflip emote never triggers, and neither does any emote while
            // _suppressReclassEmote is positive.
            if (string.Equals(emoteName, PerkEmoteBackflip, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (_suppressReclassEmote > 0)
            {
                return false;
            }
            List<Perk> perks = PerksOf(dancer);
            if (perks == null)
            {
                return false;
            }
            string key = PerkKeyOf(dancer);
            // Only the first PerkEmoteDeath in the set decides the result, and its Trigger return
            // value is passed straight back.
            foreach (Perk perk in perks)
            {
                PerkEmoteDeath emoteDeath = perk as PerkEmoteDeath;
                if (emoteDeath != null)
                {
                    return emoteDeath.Trigger(dancer, key);
                }
            }
            return false;
        }

        private static bool PerkIsNight()
        {
            // Without a DayNightManager this counts as day; otherwise isDay below 0.5 counts as
            // night.
            DayNightManager dayNight = DayNightManager.instance;
            if (dayNight == null)
            {
                return false;
            }
            return dayNight.isDay < 0.5f;
        }

        private static bool PerkIsDay()
        {
            return !PerkIsNight();
        }

        // 从角色中心朝太阳方向打射线，被挡住即算在阴影里
        private static bool PerkInShadow(Character character)
        {
            if (character == null)
            {
                return false;
            }
            DayNightManager dayNight = DayNightManager.instance;
            if (dayNight == null || dayNight.sun == null)
            {
                return false;
            }
            try
            {
                Transform sun = dayNight.sun.transform;
                // The ray starts 0.4 above the character's center and points opposite the sun's
                // forward direction. It covers 200 units on all layers and ignores triggers; any
                // hit means shadow.
                Vector3 origin = character.Center + Vector3.up * 0.4f;
                Vector3 toSun = -sun.forward;
                return Physics.Raycast(origin, toSun, 200f, -1, QueryTriggerInteraction.Ignore);
            }
            catch
            {
                // No sun, a null character or any exception counts as not in shadow.
                return false;
            }
        }

        private static bool PerkIsClimbing(Character character)
        {
            if (character == null || character.data == null)
            {
                return false;
            }
            // Wall, rope and vine climbing all count as climbing.
            return character.data.isClimbing || character.data.isRopeClimbing || character.data.isVineClimbing;
        }

        private static int PerkNearbyOthers(Character character, float radius)
        {
            if (character == null)
            {
                return 0;
            }
            int count = 0;
            // A negative radius is clamped to 0. The character itself and dead characters are not
            // counted.
            foreach (Character other in HostApi.GetCharactersInRadius(character.Center, Mathf.Max(0f, radius)))
            {
                if (other != null && other != character && !IsDead(other))
                {
                    count++;
                }
            }
            return count;
        }
    }
}
