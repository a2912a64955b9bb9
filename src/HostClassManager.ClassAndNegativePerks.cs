/*
 * Defines the catalogue of class and negative perks that HostClassManager hands to characters.
 * Each nested Perk subclass supplies an id, a Chinese name and Chinese and English descriptions,
 * then overrides one hook: Tick for timed or status-watching effects, OnDraw for grants made when
 * the perk is drawn, OnPlayerDeath for reactions to deaths, or a public Trigger for dance and
 * emote events. Timed perks pass their key and interval to Due, and watcher perks keep the last
 * status reading in State under that key so they can act on a rise. Status amounts go through
 * HostApi on the 0–1 scale. Perks that return the same ExcludeGroup are marked as unable to
 * coexist.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace RollOfTheScout
{
    public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
    {
        private sealed partial class PerkWarmShoulder : Perk { }

        /// <summary>
        /// Status amounts use a 0–1 scale that displays ×100, so -0.30f shows as −30.
        /// </summary>
        private sealed class PerkSoothing : Perk
        {
            public override string Id { get { return "soothing"; } }
            public override string NameZh { get { return "安抚"; } }
            public override string DescZh { get { return "每 60 秒为半径 20 米内的所有玩家 −30 困倦（含自己）。"; } }
            public override string DescEn { get { return "Every 60 s, all players within 20 m get −30 drowsiness."; } }
            /// <summary>
            /// Applies to every living character that the radius query returns, and the owner is
            /// included because the loop does not skip character. Null and dead entries are passed
            /// over. Each due tick takes 0.30 off Drowsy, which shows as −30.
            /// </summary>
            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 60f)) return;
                foreach (Character b in HostApi.GetCharactersInRadius(character.Center, 20f))
                {
                    if (b == null || IsDead(b)) continue;
                    HostApi.ApplyStatus(b, CharacterAfflictions.STATUSTYPE.Drowsy, -0.30f);
                }
            }
        }

        private sealed class PerkPeerInjuryReduce : Perk
        {
            public override string Id { get { return "peerInjuryReduce"; } }
            public override string NameZh { get { return "同伴减伤"; } }
            public override string DescZh { get { return "15 米内有其他玩家时，每 5 秒 −2.5 损伤。"; } }
            public override string DescEn { get { return "While another player is within 15 m, −2.5 injury every 5 s."; } }
            /// <summary>
            /// The interval gate runs before the proximity count, so the 15 m scan happens only on
            /// due ticks. If nobody else is in range on that tick, no healing happens. Otherwise
            /// Injury drops by 0.025, which shows as −2.5.
            /// </summary>
            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 5f)) return;
                if (PerkNearbyOthers(character, 15f) == 0) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, -0.025f);
            }
        }

        private sealed class PerkTeaching : Perk
        {
            public override string Id { get { return "teaching"; } }
            public override string NameZh { get { return "教诲"; } }
            public override string DescZh { get { return "每 3 秒为半径 15 米内的其他玩家 +2.5 额外体力。"; } }
            public override string DescEn { get { return "Every 3 s, other players within 15 m get +2.5 extra stamina."; } }
            /// <summary>
            /// Unlike Soothing and Enlighten, this skips the owner (b == character), so only other
            /// living players in 15 m get the bonus. BoostExtraStamina takes the same 0–1 scale, so
            /// 0.025f is +2.5.
            /// </summary>
            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 3f)) return;
                foreach (Character b in HostApi.GetCharactersInRadius(character.Center, 15f))
                {
                    if (b == null || b == character || IsDead(b)) continue;
                    HostApi.BoostExtraStamina(b, 0.025f);
                }
            }
        }

        private sealed class PerkEnlighten : Perk
        {
            public override string Id { get { return "enlighten"; } }
            public override string NameZh { get { return "点化"; } }
            public override string DescZh { get { return "每 20 秒为半径 10 米内的所有玩家 +50 额外体力（含自己）。"; } }
            public override string DescEn { get { return "Every 20 s, all players within 10 m get +50 extra stamina."; } }
            /// <summary>
            /// Every 20 s each living character within 10 m, the owner included, gets 0.5 extra
            /// stamina, which shows as +50. With three players in range the bonus is paid three
            /// times on that tick.
            /// </summary>
            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 20f)) return;
                foreach (Character b in HostApi.GetCharactersInRadius(character.Center, 10f))
                {
                    if (b == null || IsDead(b)) continue;
                    HostApi.BoostExtraStamina(b, 0.5f);
                }
            }
        }

        private sealed class PerkExtreme : Perk
        {
            public override string Id { get { return "extreme"; } }
            public override string NameZh { get { return "极限"; } }
            public override string DescZh { get { return "开局自带 40 诅咒、40 石化，并获得 1 把黄金抓钩；没有本词条的角色会被收回黄金抓钩。"; } }
            public override string DescEn { get { return "Start with 40 curse, 40 petrify and a golden grapnel; anyone without this perk has their golden grapnel removed."; } }
            /// <summary>
            /// Runs once when the perk is drawn. Curse goes through ApplyStatus as a fraction (0.40
            /// → 40), but petrify goes through SetPetrify with the whole number 40, so the two
            /// calls use different units for the same displayed amount.
            /// </summary>
            public override void OnDraw(Character character, string key)
            {
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Curse, 0.40f);
                HostApi.SetPetrify(character, 40);
                Give(character, "RescueHook_Infinite");
            }
        }

        private sealed class PerkBlowback : Perk
        {
            public override string Id { get { return "blowback"; } }
            public override string NameZh { get { return "炸膛"; } }
            public override string DescZh { get { return "每次受到损伤增加时获得 1 个炸药（优先放入空物品栏，满了塞脚下）。"; } }
            public override string DescEn { get { return "Every time you take injury you gain 1 dynamite."; } }
            /// <summary>
            /// Detects injury by comparing the current reading with the one stored under key on the
            /// previous tick. The baseline is overwritten before the comparison, so a drop followed
            /// by a new hit still counts as a rise. Example: last 0.20, now 0.30, so the rise of
            /// 0.10 is more than 0.005 and one dynamite is given. A large rise still gives only
            /// one. The first tick compares against the default 0, so injury already present at
            /// that time also counts.
            /// </summary>
            public override void Tick(Character character, string key, float dt)
            {
                float now = HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Injury);
                float last = State(key, 0f);
                SetState(key, now);
                if (now - last <= 0.005f) return;
                ItemSlot slot;
                // The out slot is not used. A false return (no room) falls back to dropping the
                // dynamite at the character's feet.
                if (!HostApi.GiveItemToInventorySlots(character, "Dynamite", out slot))
                {
                    HostApi.SpawnItemAtFeet(character, "Dynamite");
                }
            }
        }

        private sealed class PerkSoloStamina : Perk
        {
            public override string Id { get { return "soloStamina"; } }
            public override string NameZh { get { return "独行回体"; } }
            public override string DescZh { get { return "50 米内没有其他玩家时，每 30 秒 +10 额外体力。"; } }
            public override string DescEn { get { return "While no other player is within 50 m, +10 extra stamina every 30 s."; } }
            public override void Tick(Character character, string key, float dt)
            {
                // Fires only when the 50 m scan finds zero other players, the opposite test to
                // PeerInjuryReduce. Each due tick adds 0.1 extra stamina, shown as +10.
                if (!Due(key, dt, 30f)) return;
                if (PerkNearbyOthers(character, 50f) > 0) return;
                HostApi.BoostExtraStamina(character, 0.1f);
            }
        }

        private sealed class PerkNasa : Perk
        {
            public override string Id { get { return "nasa"; } }
            public override string NameZh { get { return "NASA"; } }
            public override string DescZh { get { return "每 5 秒 −2.5 寒冷与 −2.5 炎热。"; } }
            public override string DescEn { get { return "Every 5 s: −2.5 Cold and −2.5 Hot."; } }
            public override void Tick(Character character, string key, float dt)
            {
                // Both temperatures drop by 0.025 (shown as −2.5) on the same due tick, whether or
                // not either is currently above zero.
                if (!Due(key, dt, 5f)) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Cold, -0.025f);
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Hot, -0.025f);
            }
        }

        private sealed class PerkKingberry : Perk
        {
            public override string Id { get { return "kingberry"; } }
            public override string NameZh { get { return "精品大果"; } }
            public override string DescZh { get { return "每 100 秒获得 1 个荔莓（优先放入空物品栏）。"; } }
            public override string DescEn { get { return "One kingberry every 100 s (empty inventory slot first)."; } }
            public override void Tick(Character character, string key, float dt)
            {
                // The item id comes from configuration rather than a literal. An empty or null
                // value makes this due tick give nothing. The grant tries inventory slots first
                // and spawns the berry at the feet when that fails.
                if (!Due(key, dt, 100f)) return;
                string id = ModConfig.Langwang.GreenBerryItem.Value;
                if (string.IsNullOrEmpty(id)) return;
                ItemSlot slot;
                if (!HostApi.GiveItemToInventorySlots(character, id, out slot))
                {
                    HostApi.SpawnItemAtFeet(character, id);
                }
            }
        }

        private sealed class PerkRopeKit : Perk
        {
            public override string Id { get { return "ropeKit"; } }
            public override string NameZh { get { return "带妻出行"; } }
            public override string DescZh { get { return "每次进入新关卡获得 1 条绳索（优先放入空物品栏）。"; } }
            public override string DescEn { get { return "One rope every new level (empty inventory slot first)."; } }
            public override void OnDraw(Character character, string key)
            {
                // Same inventory-first, drop-at-feet grant as Kingberry, but done once in OnDraw,
                // with the rope id taken from configuration. An empty id grants nothing.
                string id = ModConfig.ATacv.RopeItem.Value;
                if (string.IsNullOrEmpty(id)) return;
                ItemSlot slot;
                if (!HostApi.GiveItemToInventorySlots(character, id, out slot))
                {
                    HostApi.SpawnItemAtFeet(character, id);
                }
            }
        }

        private sealed class PerkEmpathy : Perk
        {
            public override string Id { get { return "empathy"; } }
            public override string NameZh { get { return "共情"; } }
            public override string DescZh { get { return "其他玩家死亡时，自己 +10 损伤（同一时间只结算一次，5 秒冷却）。"; } }
            public override string DescEn { get { return "When another player dies you take +10 injury (settled at most once per 5 s)."; } }
            /// <summary>
            /// OnPlayerDeath has no key parameter, so the state key is rebuilt with PerkKeyOf, and
            /// an owner with no key is ignored. The cooldown is stored as an absolute Time.time
            /// deadline under key+"|cd". Example: a death at t=100 stores 105. A second death at
            /// t=103 sees 105 &gt; 103 and is ignored, while one at t=106 applies +0.10 Injury
            /// (+10). The owner's own death is skipped.
            /// </summary>
            public override void OnPlayerDeath(Character owner, Character dead)
            {
                if (owner == null || dead == null || dead == owner) return;
                string key = PerkKeyOf(owner);
                if (string.IsNullOrEmpty(key)) return;
                if (State(key + "|cd", 0f) > Time.time) return;
                SetState(key + "|cd", Time.time + 5f);
                HostApi.ApplyStatus(owner, CharacterAfflictions.STATUSTYPE.Injury, 0.10f);
                Plugin.Log.LogInfo("[RollOfTheScout] 共情："
                    + Nick(dead) + " 死亡，" + Nick(owner) + " 损伤 +10。");
            }
        }

        private sealed class PerkMorale : Perk
        {
            public override string Id { get { return "morale"; } }
            public override string NameZh { get { return "士气"; } }
            public override string DescZh { get { return "自己死亡时，所有存活玩家 +10 诅咒、+10 石化、+30 额外体力。"; } }
            public override string DescEn { get { return "When you die, every still-living player gains +10 curse, +10 petrify and +30 extra stamina."; } }
            public override void OnPlayerDeath(Character owner, Character dead)
            {
                // Acts only on the owner's own death. Every other active character that is not
                // marked dead gets +0.10 Curse, +0.10 Petrify and 0.3 extra stamina (+30). A
                // character whose data is null is not treated as dead and still receives the
                // effects. Unlike Extreme, petrify here goes through ApplyStatus as a fraction.
                if (owner == null || dead != owner) return;
                foreach (Character b in HostApi.GetActiveCharacters())
                {
                    if (b == null || b == owner) continue;
                    if (b.data != null && b.data.dead) continue;
                    HostApi.ApplyStatus(b, CharacterAfflictions.STATUSTYPE.Curse, 0.10f);
                    HostApi.ApplyStatus(b, CharacterAfflictions.STATUSTYPE.Petrify, 0.10f);
                    HostApi.BoostExtraStamina(b, 0.3f);
                }
                Plugin.Log.LogInfo("[RollOfTheScout] 士气：" + Nick(owner) + " 死亡，为人鼓舞。");
            }
        }

        private sealed class PerkUndead : Perk
        {
            public override string Id { get { return "undead"; } }
            public override string NameZh { get { return "亡灵"; } }
            public override string DescZh { get { return "每有一名玩家死亡，自己 −5 诅咒、+20 额外体力。"; } }
            public override string DescEn { get { return "For each player death: −5 curse and +20 extra stamina."; } }
            public override void OnPlayerDeath(Character owner, Character dead)
            {
                // Nothing checks dead, so every reported death counts, including the owner's own
                // and one with a null dead. Each one removes 0.05 Curse (−5) and adds 0.2 extra
                // stamina (+20).
                if (owner == null) return;
                HostApi.ApplyStatus(owner, CharacterAfflictions.STATUSTYPE.Curse, -0.05f);
                HostApi.BoostExtraStamina(owner, 0.2f);
            }
        }

        private sealed class PerkBoneBook : Perk
        {
            public override string Id { get { return "boneBook"; } }
            public override string NameZh { get { return "骸骨之书"; } }
            public override string DescZh { get { return "每次进入新关卡获得 1 本骸骨之书（优先放入空物品栏）。"; } }
            public override string DescEn { get { return "One Book of Bones every new level (empty inventory slot first)."; } }
            /// <summary>
            /// One grant per draw, made through the shared Give helper with a fixed item name
            /// instead of a configured id.
            /// </summary>
            public override void OnDraw(Character character, string key)
            {
                Give(character, "BookOfBones");
            }
        }

        private sealed class PerkScrollCycle : Perk
        {
            public override string Id { get { return "scrollCycle"; } }
            public override string NameZh { get { return "魔法卷轴"; } }
            public override string DescZh { get { return "每 60 秒获得 1 个魔法卷轴（优先放入空物品栏）。"; } }
            public override string DescEn { get { return "One magic scroll every 60 s (empty inventory slot first)."; } }
            public override void Tick(Character character, string key, float dt)
            {
                // Every 60 s one item named "GuidebookPageScroll Variant" is given through Give.
                // The space in the name is part of the id passed on.
                if (!Due(key, dt, 60f)) return;
                Give(character, "GuidebookPageScroll Variant");
            }
        }

        private sealed class PerkGoldenHook : Perk
        {
            public override string Id { get { return "goldenHook"; } }
            public override string NameZh { get { return "顶级玩家"; } }
            public override string DescZh { get { return "每次进入新关卡获得 3 把救援抓钩（优先放入空物品栏）。"; } }
            public override string DescEn { get { return "Three rescue hooks every new level (empty inventory slot first)."; } }
            public override void OnDraw(Character character, string key)
            {
                // Calls Give three separate times, one per hook, rather than asking for a stack of
                // three.
                for (int i = 0; i < 3; i++)
                {
                    Give(character, "RescueHook");
                }
            }
        }

        private sealed class PerkPortableStove : Perk
        {
            public override string Id { get { return "portableStove"; } }
            public override string NameZh { get { return "自带厨具"; } }
            public override string DescZh { get { return "每次进入新关卡获得 1 个便携烤炉（优先放入空物品栏）。"; } }
            public override string DescEn { get { return "One portable stove every new level (empty inventory slot first)."; } }
            public override void OnDraw(Character character, string key)
            {
                Give(character, "PortableStovetopItem");
            }
        }

        private sealed class PerkBackpackAll : Perk
        {
            public override string Id { get { return "backpackAll"; } }
            public override string NameZh { get { return "我全都要"; } }
            public override string DescZh { get { return "每次进入新关卡自动装备一只背包。"; } }
            public override string DescEn { get { return "You are equipped with a backpack at the start of every level."; } }
            public override void OnDraw(Character character, string key)
            {
                // First tries to equip a backpack with an empty contents list. Only if
                // EquipBackpack reports failure is a loose "Backpack" item given instead.
                if (!HostApi.EquipBackpack(character, new List<string>()))
                {
                    Give(character, "Backpack");
                }
            }
        }

        private sealed class PerkDanceYouth : Perk
        {
            public override string Id { get { return "danceYouth"; } }
            public override string NameZh { get { return "舞动青春"; } }
            public override string DescZh { get { return "自己跳舞时，自己与半径 10 米内的玩家各 +2.5 额外体力。"; } }
            public override string DescEn { get { return "When you dance, you and every player within 10 m gain +2.5 extra stamina."; } }
            /// <summary>
            /// Not an override, so the base loop never calls it. Whoever handles the dance event
            /// must call it with a non-null dancer, because dancer.Center is read straight away.
            /// The dancer is within its own radius and is not skipped, so they also gain 0.025
            /// (+2.5).
            /// </summary>
            public void Trigger(Character dancer)
            {
                foreach (Character b in HostApi.GetCharactersInRadius(dancer.Center, 10f))
                {
                    if (b == null || IsDead(b)) continue;
                    HostApi.BoostExtraStamina(b, 0.025f);
                }
            }
        }

        private sealed class PerkCrowdCheer : Perk
        {
            public override string Id { get { return "crowdCheer"; } }
            public override string NameZh { get { return "全场欢呼"; } }
            public override string DescZh { get { return "自己跳舞时，强制半径 10 米内的其他玩家一起跳舞。"; } }
            public override string DescEn { get { return "When you dance, every other player within 10 m is forced to dance too."; } }
            /// <summary>
            /// Only forwards to the manager's static Instance. The radius and the choice of targets
            /// are decided by ForceNearbyPlayersToDance, not here.
            /// </summary>
            public void Trigger(Character dancer)
            {
                HostClassManager.Instance.ForceNearbyPlayersToDance(dancer);
            }
        }

        /// <summary>
        /// A single class that serves any number of perks: the constructor fixes the id, text,
        /// status, amount and interval. The sign of amount decides whether the status is drained or
        /// built up. Example: status Cold, amount 0.05f, interval 10f adds 5 Cold every 10 s.
        /// </summary>
        private sealed class PerkDrain : Perk
        {
            private readonly string _id, _nameZh, _descZh, _descEn;
            private readonly CharacterAfflictions.STATUSTYPE _status;
            private readonly float _amount, _interval;
            public PerkDrain(string id, string nameZh, string descZh, string descEn, CharacterAfflictions.STATUSTYPE status, float amount, float interval)
            { _id = id; _nameZh = nameZh; _descZh = descZh; _descEn = descEn; _status = status; _amount = amount; _interval = interval; }
            public override string Id { get { return _id; } }
            public override string NameZh { get { return _nameZh; } }
            public override string DescZh { get { return _descZh; } }
            public override string DescEn { get { return _descEn; } }
            /// <summary>
            /// Uses the constructor's _interval and _amount as they are. No clamp or sign check is
            /// made, so a zero or negative interval is passed straight to Due.
            /// </summary>
            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, _interval)) return;
                HostApi.ApplyStatus(character, _status, _amount);
            }
        }

        private sealed class PerkMedKit : Perk
        {
            public override string Id { get { return "medKit"; } }
            public override string NameZh { get { return "急救箱"; } }
            public override string DescZh { get { return "每次进入新关卡自动装备一只装 4 件医疗物资的背包。"; } }
            public override string DescEn { get { return "Every new level you get a backpack with 4 medical supplies."; } }
            public override void OnDraw(Character character, string key)
            {
                // The same four ids are used for both outcomes. If the backpack is equipped with
                // them inside, the method returns at once. Otherwise each item is given loose
                // through Give, so the player still receives the four supplies but without a bag.
                List<string> items = new List<string> { "Bandages", "FirstAidKit", "MedicinalRoot", "Antidote" };
                if (HostApi.EquipBackpack(character, items)) return;
                foreach (string id in items)
                {
                    Give(character, id);
                }
            }
        }

        private sealed class PerkFallFromGrace : Perk
        {
            public override string Id { get { return "fallFromGrace"; } }
            public override string NameZh { get { return "跌落神坛"; } }
            public override string DescZh { get { return "自身损伤高于 75 时，每 10 秒 +5 诅咒（把损伤降下来即可停止）。"; } }
            public override string DescEn { get { return "While your injury is above 75, +5 curse every 10 s (heal up to stop it)."; } }
            public override void Tick(Character character, string key, float dt)
            {
                // The injury test runs before Due, so the interval is only consulted while injury
                // is at or above 0.75. An injury of exactly 0.75 already counts. Each due tick
                // then adds 0.05 Curse (+5).
                if (HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Injury) < 0.75f) return;
                if (!Due(key, dt, 10f)) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Curse, 0.05f);
            }
        }

        private sealed class PerkStoveHeat : Perk
        {
            public override string Id { get { return "stoveHeat"; } }
            public override string NameZh { get { return "手暖炉"; } }
            public override string DescZh { get { return "物品栏里带着便携烤炉时，每 10 秒 +2.5 炎热（把烤炉丢掉即可停止）。"; } }
            public override string DescEn { get { return "While a portable stove is in your inventory, +2.5 Hot every 10 s (drop it to stop)."; } }
            public override void Tick(Character character, string key, float dt)
            {
                // Checks the interval first and the inventory second. A stove found in the
                // inventory on a due tick adds StatusIncrement of Hot, while a due tick with no
                // stove adds nothing.
                if (!Due(key, dt, 10f)) return;
                if (CountItemInInventory(character, "PortableStovetopItem") <= 0) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Hot, StatusIncrement);
            }
        }

        /// <summary>
        /// Only identity and text are defined in this class. It overrides no hook, so the pick-up
        /// chance has to be applied by code that checks for this perk's id.
        /// </summary>
        private sealed class PerkAssassinPick : Perk
        {
            public override string Id { get { return "assassinPick"; } }
            public override string NameZh { get { return "刺杀"; } }
            public override string DescZh { get { return "拾取任意物品时有 10% 概率变成仪式匕首。"; } }
            public override string DescEn { get { return "Every picked-up item has a 10% chance to become a ritual dagger."; } }
        }

        /// <summary>
        /// Like AssassinPick, this declares only identity and text. The curse for opening
        /// containers is not applied by this class.
        /// </summary>
        private sealed class PerkPharaohCurse : Perk
        {
            public override string Id { get { return "pharaohCurse"; } }
            public override string NameZh { get { return "法老的诅咒"; } }
            public override string DescZh { get { return "每次打开箱子 / 行李时 +2.5 诅咒。"; } }
            public override string DescEn { get { return "+2.5 curse every time you open a chest / luggage."; } }
        }

        /* Deep Frost — *深度冻伤*    *Skin Burn — *外皮烧伤** */
        private sealed class PerkDeepFrostbite : Perk
        {
            public override string Id { get { return "deepFrostbite"; } }
            public override string NameZh { get { return "深度冻伤"; } }
            public override string DescZh { get { return "携带寒冷时，跑动/跳跃状态下每 5 秒 +5 损伤。无法同时获得【外皮烧伤】。"; } }
            public override string DescEn { get { return "While carrying Cold, +5 injury every 5 s while running/jumping. Cannot coexist with 【Skin Burn】."; } }
            /// <summary>
            /// The shared "thermalInjury" group is what keeps this perk and SkinBurn apart when
            /// perks are drawn.
            /// </summary>
            public override string ExcludeGroup { get { return "thermalInjury"; } }
            /// <summary>
            /// Checks run from cheapest to most specific: data must exist, Cold must be above 0.01,
            /// and the character must be sprinting or jumping. Only after all three pass is Due
            /// consulted, and each due tick then adds 0.05 Injury (+5).
            /// </summary>
            public override void Tick(Character character, string key, float dt)
            {
                if (character.data == null) return;
                if (HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Cold) <= 0.01f) return;
                if (!character.data.isSprinting && !character.data.isJumping) return;
                if (!Due(key, dt, 5f)) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, 0.05f);
            }
        }

        private sealed class PerkSkinBurn : Perk
        {
            public override string Id { get { return "skinBurn"; } }
            public override string NameZh { get { return "外皮烧伤"; } }
            public override string DescZh { get { return "携带灼烧时，攀爬状态下每 5 秒 +2.5 损伤。无法同时获得【深度冻伤】。"; } }
            public override string DescEn { get { return "While carrying Hot, +2.5 injury every 5 s while climbing. Cannot coexist with 【Deep Frostbite】."; } }
            public override string ExcludeGroup { get { return "thermalInjury"; } }
            public override void Tick(Character character, string key, float dt)
            {
                // Needs Hot above 0.01 and the character climbing according to PerkIsClimbing
                // before the 5 s gate is reached. Each due tick adds StatusIncrement of Injury.
                if (HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Hot) <= 0.01f) return;
                if (!PerkIsClimbing(character)) return;
                if (!Due(key, dt, 5f)) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, StatusIncrement);
            }
        }

        private sealed class PerkFleshPiercing : Perk
        {
            public override string Id { get { return "fleshPiercing"; } }
            public override string NameZh { get { return "肉体穿刺"; } }
            public override string DescZh { get { return "受到尖刺时，增加等量损伤。"; } }
            public override string DescEn { get { return "Thorns you receive are converted into an equal amount of injury."; } }
            /// <summary>
            /// Turns each rise in Thorns into the same amount of Injury, using the delta against
            /// the reading stored on the previous tick. Example: last 0.10, now 0.15, so a delta of
            /// 0.05 adds 0.05 Injury and the log shows "5". Falls in Thorns only update the
            /// baseline.
            /// </summary>
            public override void Tick(Character character, string key, float dt)
            {
                float now = HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Thorns);
                float last = State(key, 0f);
                SetState(key, now);
                float delta = now - last;
                if (delta <= 0.0005f) return; // 0.05% 以下的噪点不算
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Injury, delta);
                Plugin.Log.LogInfo(string.Format("[RollOfTheScout] 肉体穿刺：{0} 受到尖刺 {1:0.#}，等量转为损伤。",
                    Nick(character), delta * 100f));
            }
        }

        /// <summary>
        /// Defines identity and text only. The failed backflip has to be enforced wherever
        /// backflips are handled.
        /// </summary>
        private sealed class PerkStiffLimb : Perk
        {
            public override string Id { get { return "stiffLimb"; } }
            public override string NameZh { get { return "肢体僵硬"; } }
            public override string DescZh { get { return "做出后空翻必定失败（原版会判定为失败并摔下）。"; } }
            public override string DescEn { get { return "Your backflips always fail."; } }
        }

        private sealed class PerkFakeDeath : Perk
        {
            public override string Id { get { return "fakeDeath"; } }
            public override string NameZh { get { return "真假死"; } }
            public override string DescZh { get { return "使用「装死」动作时直接死亡。"; } }
            public override string DescEn { get { return "Performing the play-dead emote kills you for real."; } }

            /// <summary>
            /// Drawing the perk shows a toast naming the character, so the other players learn who
            /// has it.
            /// </summary>
            public override void OnDraw(Character character, string key)
            {
                Instance.ShowToast("【怪谈】" + Nick(character) + " 抽到了「真假死」——装死要真的死");
            }
            /// <summary>
            /// Not an override. It returns whatever EscalatingPunish decides for this character and
            /// key, with the perk's Chinese name passed as the label.
            /// </summary>
            public bool Trigger(Character character, string key)
            {
                return EscalatingPunish(character, key, "真假死");
            }
        }

        private sealed class PerkJealousy : Perk
        {
            public override string Id { get { return "jealousy"; } }
            public override string NameZh { get { return "猜忌"; } }
            public override string DescZh { get { return "10 米内有其他玩家时，每 5 秒 +2.5 中毒。无法同时获得【过度依赖】。"; } }
            public override string DescEn { get { return "While another player is within 10 m, +2.5 poison every 5 s. Cannot coexist with 【Overdependence】."; } }
            /// <summary>
            /// "company" is the exclusion group shared with the perk named in the description.
            /// </summary>
            public override string ExcludeGroup { get { return "company"; } }
            /// <summary>
            /// The interval gate comes first and the 10 m proximity count second. A due tick with
            /// another player in range adds StatusIncrement of Poison.
            /// </summary>
            public override void Tick(Character character, string key, float dt)
            {
                if (!Due(key, dt, 5f)) return;
                if (PerkNearbyOthers(character, 10f) == 0) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Poison, StatusIncrement);
            }
        }

        private sealed class PerkFragileEyes : Perk
        {
            public override string Id { get { return "fragileEyes"; } }
            public override string NameZh { get { return "眼球脆弱"; } }
            public override string DescZh { get { return "受到寒冷或灼热时获得一次致盲。"; } }
            public override string DescEn { get { return "Receiving Cold or Hot blinds you once."; } }
            public override void Tick(Character character, string key, float dt)
            {
                float c = HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Cold);
                float h = HostApi.GetStatus(character, CharacterAfflictions.STATUSTYPE.Hot);
                // Cold and Hot keep separate baselines under key+"c" and key+"h", and both are
                // overwritten every tick. A rise that arrives during the cooldown is therefore not
                // kept for later. Example: Cold 0.10 to 0.15 at t=50 blinds and sets the cooldown
                // to 70, while a further rise at t=60 is dropped for good.
                float lastC = State(key + "c", 0f);
                float lastH = State(key + "h", 0f);
                SetState(key + "c", c);
                SetState(key + "h", h);
                // A rise of more than 0.01 in either temperature is enough. Falls and steady
                // readings return here before the cooldown is checked.
                if (!(c - lastC > 0.01f || h - lastH > 0.01f)) return;
                // A rise blinds at once; the time it may blind again is kept under key+"|cd", so a
                // burst of rises blinds the player at most once per interval.
                if (Time.time < State(key + "|cd", float.MinValue)) return;
                // The 20 s cooldown is written before PerkBlind is called, so the deadline is
                // already stored when the blind is requested.
                SetState(key + "|cd", Time.time + 20f);
                Instance.PerkBlind(character, "词条·眼球脆弱");
            }
        }

        private sealed class PerkNightBlindness : Perk
        {
            public override string Id { get { return "nightBlindness"; } }
            public override string NameZh { get { return "夜盲症"; } }
            public override string DescZh { get { return "夜晚每 60 秒获得一次致盲。无法同时获得【眩光症】。"; } }
            public override string DescEn { get { return "At night you are blinded once every 60 s. Cannot coexist with 【Glare Sensitivity】."; } }
            public override string ExcludeGroup { get { return "vision"; } }
            public override void Tick(Character character, string key, float dt)
            {
                // Day ticks return before Due, so the 60 s interval is only consulted at night.
                // "vision" is the exclusion group it shares with GlareSensitivity.
                if (PerkIsDay()) return;
                if (!Due(key, dt, 60f)) return;
                Instance.PerkBlind(character, "词条·夜盲症");
            }
        }

        private sealed class PerkGlareSensitivity : Perk
        {
            public override string Id { get { return "glareSensitivity"; } }
            public override string NameZh { get { return "眩光症"; } }
            public override string DescZh { get { return "白天且不在阴影下时，每 10 秒 +5 困倦。无法同时获得【夜盲症】。"; } }
            public override string DescEn { get { return "During the day (shade is not distinguished yet) +5 drowsiness every 10 s. Cannot coexist with 【Night Blindness】."; } }
            public override string ExcludeGroup { get { return "vision"; } }
            public override void Tick(Character character, string key, float dt)
            {
                // Acts only in daytime and only when PerkInShadow reports the character is not
                // shaded. Each due tick then adds 0.05 Drowsy (+5).
                if (!PerkIsDay()) return;
                if (PerkInShadow(character)) return;
                if (!Due(key, dt, 10f)) return;
                HostApi.ApplyStatus(character, CharacterAfflictions.STATUSTYPE.Drowsy, 0.05f);
            }
        }

        private sealed partial class PerkHyperactive : Perk
        {
            public override string Id { get { return "hyperactive"; } }
            public override string NameZh { get { return "多动症"; } }
            public override string DescZh { get { return "每隔 60 秒强制使用一个表情（不含装死与后空翻）。"; } }
        }
    }
}
