/*
 * Holds the state of the HostClassManager MonoBehaviour, which also implements Photon's
 * IOnEventCallback. The instance state is many collections keyed by string or int, plus a few
 * counters and key settings. The static tables hold status-type lists, the catalog of perk
 * objects, id sets and a map from perk id to source label. Small mutable record classes are stored
 * as values in those collections. No logic runs here: each field starts empty or at a fixed
 * default, and the using aliases bind Debug, Object and Time to the UnityEngine types.
 */
using BepInEx;
using ExitGames.Client.Photon;
using HarmonyLib;
using Peak.Afflictions;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zorro.Core;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

namespace RollOfTheScout;

public sealed partial class HostClassManager : MonoBehaviour, IOnEventCallback
{
    /// <summary>
    /// A ClassLedger, a string-keyed bool map and a string set share this line. Like every readonly
    /// field here, they are created once per manager and cannot be reassigned, so any reset has to
    /// clear them in place.
    /// </summary>
    private readonly ClassLedger _ledger = new(); private readonly Dictionary<string, bool> _wasDead = []; private readonly HashSet<string> _unbrokenUsed = [];
    private readonly HashSet<string> _unbrokenSkipLogged = [];
    private readonly Dictionary<string, int> _reclassUsed = [];
    private readonly Dictionary<string, float> _reclassGuardUntil = [];
    private readonly Dictionary<string, float> _memeGuardUntil = [];
    private readonly HashSet<string> _memeItems = [];
    private readonly Dictionary<string, float> _savageEatGuardUntil = [];
    /// <summary>
    /// Seven named status types followed by two written as casts of the integers 12 and 14. A cast
    /// to an enum compiles and never throws at runtime, whether or not a named member has that
    /// value.
    /// </summary>
    private static readonly CharacterAfflictions.STATUSTYPE[] SufferTypes = [CharacterAfflictions.STATUSTYPE.Injury, CharacterAfflictions.STATUSTYPE.Poison, CharacterAfflictions.STATUSTYPE.Spores, CharacterAfflictions.STATUSTYPE.Thorns, CharacterAfflictions.STATUSTYPE.Hot, CharacterAfflictions.STATUSTYPE.Cold, CharacterAfflictions.STATUSTYPE.Web, (CharacterAfflictions.STATUSTYPE)12, (CharacterAfflictions.STATUSTYPE)14];
    /// <summary>
    /// Curse values before the change are kept as float and petrify values as int, the same types
    /// as the matching fields of MoraleRevert.
    /// </summary>
    private readonly HashSet<string> _moraleTargets = []; private readonly Dictionary<string, float> _moraleCurseBefore = []; private readonly Dictionary<string, int> _moralePetrifyBefore = []; private readonly Dictionary<string, MoraleRevert> _moraleReverts = [];
    /// <summary>
    /// These are the first six entries of SufferTypes, in the same order, without Web and the two
    /// cast values.
    /// </summary>
    private static readonly CharacterAfflictions.STATUSTYPE[] ToleranceTypes = [CharacterAfflictions.STATUSTYPE.Injury, CharacterAfflictions.STATUSTYPE.Poison, CharacterAfflictions.STATUSTYPE.Spores, CharacterAfflictions.STATUSTYPE.Thorns, CharacterAfflictions.STATUSTYPE.Hot, CharacterAfflictions.STATUSTYPE.Cold];
    /// <summary>
    /// Values are class instances, so changing a field on an entry read from the map changes the
    /// stored entry without writing it back; the same holds for every map of record classes below.
    /// </summary>
    private readonly Dictionary<string, SprintWatch> _sprintWatches = [];
    private readonly Dictionary<string, StaminaDrowsyWatch> _staminaDrowsyWatches = [];
    /// <summary>
    /// Curse is a float here while petrify is an int, the same split as in MoraleRevert and
    /// PetrifyRestore.
    /// </summary>
    private readonly Dictionary<string, float> _deathCurse = []; private readonly Dictionary<string, int> _deathPetrify = [];
    /// <summary>
    /// The float[] values are arrays, which are reference types, so an array read from
    /// _sufferSnapshot and then edited changes the stored snapshot.
    /// </summary>
    private readonly Dictionary<string, float> _empathyCooldownUntil = []; private readonly Dictionary<string, float[]> _sufferSnapshot = [];
    private readonly Dictionary<string, float> _saintFallSnapshot = []; private readonly Dictionary<string, PetrifyRestore> _petrifyRestores = [];
    private readonly Dictionary<string, InitialCurseGrant> _initialCurse = [];
    private readonly List<FlagBearerPending> _flagPending = [];
    /// <summary>
    /// The 16 only sets the starting capacity: the list begins empty and reallocates only after
    /// more than 16 items are added.
    /// </summary>
    private readonly List<Character> _activeCharacters = new(16);
    /// <summary>
    /// Pending and continuous mage effects are kept in lists rather than maps, so several entries
    /// for the same Mage can exist side by side.
    /// </summary>
    private readonly List<MagePending> _magePending = [];
    private readonly List<MageContinuous> _mageContinuous = [];
    private readonly Dictionary<string, int> _chefCookCount = [];
    private readonly Dictionary<string, float> _chefBreakerUntil = [];
    private readonly Dictionary<string, float> _pacifistKickCooldownUntil = [];
    private readonly Dictionary<string, float> _hamsterSprintGuardUntil = [];
    private readonly Dictionary<string, bool> _wasDowned = [];
    private readonly Dictionary<string, bool> _wasSkeleton = [];
    private readonly HashSet<string> _necromancerFirstHumanRevive = [];
    private readonly Dictionary<string, RescueTask> _rescuePending = [];
    private readonly Dictionary<string, string> _rescueAwaitCarry = [];
    private readonly Dictionary<string, float> _rescueCooldownUntil = [];
    private readonly Dictionary<string, float> _dutyCooldownUntil = [];
    private readonly Dictionary<string, float> _narcissistSunscreenGuardUntil = [];
    private readonly Dictionary<string, float> _narcissistStatusCooldownUntil = [];
    private readonly Dictionary<string, float> _gunnerInjurySnapshot = [];
    private readonly Dictionary<string, int> _bandBlowCount = [];
    private readonly Dictionary<string, float> _bandBlowCooldownUntil = [];
    private readonly Dictionary<string, float> _bandRadiusBonus = [];
    private readonly Dictionary<string, int> _bandTransferStreak = [];
    private readonly HashSet<string> _bandTransferItems = [];
    private readonly Dictionary<string, float> _milesCurseRecord = [];
    private readonly Dictionary<string, float> _milesCurseAllowUntil = [];
    private readonly Dictionary<string, float> _milesCurseFixNext = [];
    private readonly Dictionary<string, int> _milesCurseFixTries = [];
    private readonly HashSet<string> _milesLevelBonusIncluded = [];
    private readonly HashSet<string> _milesGemPicked = [];
    private readonly Dictionary<string, int> _milesGemUseCount = [];
    private readonly Dictionary<string, float> _milesUseGuardUntil = [];
    private readonly Dictionary<string, float> _milesPetrifySnapshot = [];
    private readonly Dictionary<string, float> _milesPetrifyLastIncrease = [];
    private readonly Dictionary<string, float> _milesRemoteUseCooldownUntil = [];
    private readonly Dictionary<string, MilesPetrifyReduce> _milesPetrifyReduce = [];
    private readonly Dictionary<string, float> _milesRuleZeroCooldownUntil = [];
    private readonly Dictionary<string, bool> _milesWasDowned = [];
    private readonly Dictionary<string, int> _milesZeroPetrifyTarget = [];
    private readonly Dictionary<string, float> _milesZeroPetrifyUntil = [];
    private readonly Dictionary<string, float> _milesZeroPetrifyNextSend = [];
    /// <summary>
    /// KeyValuePair is a struct, so an entry cannot be edited in place; changing either the int or
    /// the float means storing a new pair under the key.
    /// </summary>
    private readonly Dictionary<string, KeyValuePair<int, float>> _milesPreUsePetrify = [];
    private readonly Dictionary<string, MilesFeedIntent> _milesFeedIntent = [];
    private readonly HashSet<string> _quDecomposerItems = [];
    private readonly Dictionary<string, int> _quDecomposedCount = [];
    private readonly Dictionary<string, float> _quClimbElapsed = [];
    private readonly HashSet<string> _astronautInitialBalloons = [];
    private readonly Dictionary<string, float[]> _nasaBonusSnapshot = [];
    private readonly Dictionary<string, float[]> _nasaBonusCooldownUntil = [];
    private readonly Dictionary<string, float> _astronautEatGuardUntil = [];
    /// <summary>
    /// Three status types, two named and one written as a cast of the integer 14.
    /// </summary>
    private static readonly CharacterAfflictions.STATUSTYPE[] NasaBonusTypes = [CharacterAfflictions.STATUSTYPE.Web, (CharacterAfflictions.STATUSTYPE)14, CharacterAfflictions.STATUSTYPE.Curse];
    private readonly HashSet<string> _flyBlacklist = [];
    private readonly HashSet<string> _fibrosisBlacklist = [];
    private readonly HashSet<string> _cookStressBlacklist = [];
    private readonly HashSet<string> _spaceFoodBlacklist = [];
    /// <summary>
    /// Unlike the other blacklists, this one is static, so its contents are shared by every manager
    /// instance and outlive any single one.
    /// </summary>
    private static readonly HashSet<string> _savageEatBlacklist = [];
    /// <summary>
    /// Item names are matched exactly and case-sensitively, because HashSet&lt;string&gt; uses the
    /// default ordinal string comparer.
    /// </summary>
    private static readonly HashSet<string> MilesGemItems = ["Amulet_Healing", "Amulet_SuperJump", "Amulet_Clone", "Amulet_InfiniteStamina"];
    private readonly HashSet<string> _transcendentBlockchainLogged = [];
    private readonly List<string> _scoutLuggagePool = [];
    private readonly List<string> _cookFoodPool = [];
    private readonly Dictionary<string, float> _langwangLastBerryAt = [];
    private readonly Dictionary<string, int> _langwangBerryStreak = [];
    private readonly Dictionary<string, float> _langwangEatGuardUntil = [];
    private readonly HashSet<string> _langwangBerryItems = [];
    private readonly Dictionary<string, int> _atacvRopeCount = [];
    private readonly Dictionary<string, float> _atacvHangElapsed = [];
    private readonly HashSet<string> _atacvHangPunished = [];
    private readonly Dictionary<string, float> _atacvDropSignalUntil = [];
    private readonly HashSet<string> _atacvCosmeticDone = [];
    private readonly HashSet<string> _atacvCosmeticFailed = [];
    private readonly Dictionary<string, string> _atacvCosmeticChoice = [];
    private readonly Dictionary<string, int> _atacvCosmeticAttempts = [];
    private readonly Dictionary<string, float> _atacvCosmeticCheckAt = [];
    private readonly List<CharacterAfflictions.STATUSTYPE> _programmerStatusTypes = [];
    private readonly Dictionary<string, ProgrammerCopy> _programmerCopies = [];
    private readonly HashSet<string> _avatarApplied = [];
    private readonly Dictionary<string, AvatarSnapshot> _avatarOriginals = [];
    private readonly Dictionary<string, float> _avatarMonitorUntil = [];
    private readonly Dictionary<string, float> _avatarNextCheck = [];
    private readonly Dictionary<string, float> _dancerYouthCooldownUntil = [];
    private readonly HashSet<string> _observedEmotes = [];
    /// <summary>
    /// Eleven raw integer indices, with 14 written before 13 and 4, 7, 9 and 12 absent. Being
    /// numbers rather than enum names, they do not change if members are renamed.
    /// </summary>
    private static readonly int[] MageCurableIndices = [0, 1, 2, 3, 5, 6, 8, 10, 11, 14, 13];
    /// <summary>
    /// Starts at -999 rather than 0, so at Time.time = 5 the gap back to this value is 1004
    /// seconds, not 5.
    /// </summary>
    private float _lastNewLevelTime = -999f;
    /// <summary>
    /// A set of keys that have been granted, and a per-key count of attempts. The two are separate
    /// collections, so one can be updated without the other.
    /// </summary>
    private readonly HashSet<string> _levelGranted = []; private readonly Dictionary<string, int> _levelGrantAttempts = [];
    /// <summary>Start cannons already given to a Gunner this level, so a retry gives only the rest.</summary>
    private readonly Dictionary<string, int> _gunnerCannonsGiven = [];
    private readonly HashSet<string> _initialApplied = [];
    private readonly HashSet<string> _initialStatusDone = [];
    /// <summary>
    /// A set of keys plus, for each key, a float time value.
    /// </summary>
    private readonly HashSet<string> _joinSouls = []; private readonly Dictionary<string, float> _joinSoulAliveSince = [];
    private readonly Dictionary<string, int> _initialAttempts = [];
    private readonly Dictionary<string, List<string>> _initialGrantPlan = [];
    /// <summary>
    /// A list of text and a list of floats declared together. If their entries are paired by index,
    /// an add or remove must touch both lists so the indices keep matching.
    /// </summary>
    private readonly List<string> _toasts = []; private readonly List<float> _toastExpiries = [];
    /// <summary>
    /// The cache code starts at -1 and the version at 1.
    /// </summary>
    private int _classIntroCacheCode = -1; private int _classIntroVersion = 1;
    /// <summary>
    /// The parsed key defaults to Tab. The signature starts at int.MinValue.
    /// </summary>
    private KeyCode _classListKeyParsed = KeyCode.Tab; private int _classListSignature = int.MinValue;

    /// <summary>
    /// The list can hold repeated keys and keeps the order entries were added, while
    /// _remoteClassMap holds at most one value per int key.
    /// </summary>
    private readonly List<KeyValuePair<int, int>> _remoteClasses = [];
    private readonly Dictionary<int, int> _remoteClassMap = [];
    private readonly Dictionary<int, string> _remoteClassNames = [];
    private readonly Dictionary<int, string> _remoteClassKeywords = [];
    private readonly Dictionary<int, string> _remoteClassIntro = [];
    /// <summary>
    /// A Queue, so entries come out in the order they were added.
    /// </summary>
    private readonly Queue<TransientFeed> _transientFeeds = [];
    private readonly Dictionary<int, string> _remotePerkSources = [];
    /// <summary>
    /// Each string key owns its own List&lt;Perk&gt;, so several perks can be held under one key.
    /// </summary>
    private readonly Dictionary<string, List<Perk>> _perks = [];
    private readonly HashSet<string> _perkFailed = [];
    private readonly Dictionary<string, bool> _perkDeadStates = [];

    /// <summary>
    /// The array is static, so every manager uses the same Perk objects, and any state inside a
    /// perk object is shared among them. readonly only stops the array from being reassigned, not
    /// an element from being replaced. Each PerkDrain pairs an id, two labels and a description
    /// with a status type, a signed amount and a period in seconds. In the descriptions, the shown
    /// figure is the amount times 100: curseDrain passes -0.025f and 60f and reads "−2.5 curse
    /// every 60 s", and soberUp passes -0.05f and 15f and reads "−5 drowsiness every 15 s".
    /// </summary>
    internal static readonly Perk[] PerkCatalog =
    [
        new PerkSupplyDrop(), new PerkSprintBody(), new PerkInfiniteStamina(), new PerkHighMetabolism(),
        new PerkSilenceStamina(), new PerkRopeHangInjury(), new PerkPurify(), new PerkDrowsyCurse(),
        new PerkHungryGhost(), new PerkScavenger(), new PerkBackflipSleep(), new PerkEmoteDeath(),
        new PerkDeepFrostbite(), new PerkSkinBurn(), new PerkFleshPiercing(), new PerkStiffLimb(),
        new PerkFakeDeath(), new PerkJealousy(), new PerkFragileEyes(), new PerkNightBlindness(),
        new PerkGlareSensitivity(), new PerkHyperactive(), new PerkAlbinism(), new PerkBackflipStrain(),
        new PerkVeltavanBlessing(), new PerkInitialPetrify(), new PerkInitialCurse(), new PerkSoloBleed(),
        new PerkCompanyDrowsy(), new PerkEatInjury(), new PerkNonBerryDrowsy(), new PerkNightSprint(),
        new PerkSoloCleanse(), new PerkBugCycle(), new PerkEggCycle(), new PerkBackpackStart(),
        new PerkNursing(), new PerkDetox(), new PerkRally(), new PerkNaturalTenacity(),
        new PerkBananaCycle(), new PerkPerfectionism(), new PerkFoodSupply(), new PerkCannonCycle(),
        new PerkManyQu(), new PerkWarmShoulder(), new PerkSoothing(), new PerkPeerInjuryReduce(),
        new PerkTeaching(), new PerkEnlighten(), new PerkExtreme(), new PerkBlowback(),
        new PerkSoloStamina(), new PerkNasa(), new PerkKingberry(), new PerkRopeKit(),
        new PerkEmpathy(), new PerkMorale(), new PerkUndead(), new PerkBoneBook(),
        new PerkScrollCycle(), new PerkGoldenHook(), new PerkPortableStove(), new PerkBackpackAll(),
        new PerkDanceYouth(), new PerkCrowdCheer(),
        new PerkDrain("curseDrain", "诅咒递减", "每 60 秒 −2.5 诅咒。", "−2.5 curse every 60 s.", CharacterAfflictions.STATUSTYPE.Curse, -0.025f, 60f),
        new PerkDrain("coldResist", "耐寒", "每 10 秒 −2.5 寒冷。", "−2.5 Cold every 10 s.", CharacterAfflictions.STATUSTYPE.Cold, -0.025f, 10f),
        new PerkDrain("heatResist", "耐热", "每 10 秒 −2.5 炎热。", "−2.5 Hot every 10 s.", CharacterAfflictions.STATUSTYPE.Hot, -0.025f, 10f),
        new PerkDrain("soberUp", "醒神", "每 15 秒 −5 困倦。", "−5 drowsiness every 15 s.", CharacterAfflictions.STATUSTYPE.Drowsy, -0.05f, 15f),
        new PerkDrain("sateHunger", "充饥", "每 30 秒 −2.5 饥饿。", "−2.5 hunger every 30 s.", CharacterAfflictions.STATUSTYPE.Hunger, -0.025f, 30f),
        new PerkDrain("poisonResist", "强健", "每 20 秒 −2.5 中毒。", "−2.5 poison every 20 s.", CharacterAfflictions.STATUSTYPE.Poison, -0.025f, 20f),
        new PerkMedKit(), new PerkFallFromGrace(), new PerkStoveHeat(), new PerkAssassinPick(),
        new PerkPharaohCurse(), new PerkFastingPlus(), new PerkFastingMinus(),
    ];

    /// <summary>
    /// Most ids here map to "怪谈" in PerkSources. The exceptions are backflipSleep, which maps to
    /// "舞王", and veltavanBlessing, which maps to "待皓", so membership here and the source label are
    /// separate facts.
    /// </summary>
    private static readonly HashSet<string> CreepyPerkIds =
    [
        "backflipSleep", "emoteDeath", "pharaohCurse", "deepFrostbite", "skinBurn", "fleshPiercing", "stiffLimb", "fakeDeath",
        "jealousy", "fragileEyes", "nightBlindness", "glareSensitivity", "hyperactive", "albinism", "backflipStrain", "veltavanBlessing",
    ];

    /// <summary>
    /// Eleven ids. None of them also appears in CreepyPerkIds. Lookups are exact and
    /// case-sensitive.
    /// </summary>
    private static readonly HashSet<string> NegativePerkIds =
    [
        "highMetabolism", "drowsyCurse", "hungryGhost", "soloBleed", "companyDrowsy", "eatInjury",
        "nonBerryDrowsy", "initialCurse", "initialPetrify", "stoveHeat", "fastingMinus",
    ];

    /// <summary>
    /// Maps a perk id to a source label, and several ids share one label. Each id appears once. The
    /// collection initializer calls Add, so adding an id a second time would throw an
    /// ArgumentException when the type is first initialized.
    /// </summary>
    private static readonly Dictionary<string, string> PerkSources = new()
    {
        { "supplyDrop", "通用" }, { "sprintBody", "通用" }, { "infiniteStamina", "通用" }, { "purify", "通用" },
        { "drowsyCurse", "通用" }, { "hungryGhost", "通用" }, { "scavenger", "通用" }, { "initialCurse", "通用" },
        { "highMetabolism", "先驱" }, { "backpackStart", "先驱" },
        { "silenceStamina", "ATacv" }, { "ropeHangInjury", "ATacv" }, { "ropeKit", "ATacv" },
        { "initialPetrify", "后勤" },
        { "soloBleed", "童军" }, { "peerInjuryReduce", "童军" },
        { "companyDrowsy", "独狼" }, { "soloStamina", "独狼" },
        { "eatInjury", "榔王" }, { "nonBerryDrowsy", "榔王" }, { "kingberry", "榔王" },
        { "nightSprint", "程序员" }, { "soloCleanse", "程序员" }, { "bugCycle", "程序员" },
        { "eggCycle", "待皓" }, { "veltavanBlessing", "待皓" },
        { "nursing", "医生" }, { "detox", "医生" }, { "empathy", "医生" },
        { "rally", "领袖" }, { "soothing", "领袖" }, { "morale", "领袖" },
        { "naturalTenacity", "野人" }, { "bananaCycle", "野人" },
        { "perfectionism", "圣人" }, { "fasting", "圣人" }, { "teaching", "圣人" },
        { "foodSupply", "炊事员" },
        { "cannonCycle", "炮手" }, { "blowback", "炮手" },
        { "manyQu", "区" },
        { "warmShoulder", "救火队员" },
        { "enlighten", "法师" },
        { "extreme", "挑战者" },
        { "nasa", "太空人" },
        { "undead", "死灵法师" },
        { "backflipSleep", "舞王" },
        { "backpackAll", "仓鼠" },
        { "boneBook", "死灵法师" },
        { "scrollCycle", "法师" },
        { "goldenHook", "挑战者" },
        { "portableStove", "特级厨师" },
        { "danceYouth", "舞王" }, { "crowdCheer", "舞王" },
        { "curseDrain", "死灵法师" },
        { "coldResist", "太空人" }, { "heatResist", "太空人" },
        { "soberUp", "圣人" },
        { "sateHunger", "特级厨师" },
        { "poisonResist", "野人" },
        { "medKit", "医生" },
        { "fallFromGrace", "圣人" },
        { "stoveHeat", "特级厨师" },
        { "pharaohCurse", "怪谈" },
        { "fastingPlus", "圣人" }, { "fastingMinus", "圣人" },
        { "deepFrostbite", "怪谈" }, { "skinBurn", "怪谈" }, { "fleshPiercing", "怪谈" }, { "stiffLimb", "怪谈" },
        { "fakeDeath", "怪谈" }, { "jealousy", "怪谈" }, { "fragileEyes", "怪谈" }, { "nightBlindness", "怪谈" },
        { "glareSensitivity", "怪谈" }, { "hyperactive", "怪谈" }, { "albinism", "怪谈" }, { "backflipStrain", "怪谈" },
        { "emoteDeath", "怪谈" },
    };

    /// <summary>
    /// Tracks curse as a float and petrify as an int. Each has a value before the change, a
    /// penalty, and an amount already reverted, and two float time fields come after them.
    /// </summary>
    private sealed class MoraleRevert
    {
        public Character Target;
        public float CurseBefore;
        public float CursePenalty;
        public float CurseReverted;
        public int PetrifyBefore;
        public int PetrifyPenalty;
        public int PetrifyReverted;
        public float NextCheck;
        public float Deadline;
    }

    /// <summary>
    /// Retries starts at 0 and Target, NextCheck and Deadline at 0f, until they are set.
    /// </summary>
    private sealed class InitialCurseGrant
    {
        public float Target;
        public float NextCheck;
        public float Deadline;
        public int Retries;
    }

    /// <summary>
    /// Applied starts at 0. Reason holds a preset label unless it is set when the record is made.
    /// </summary>
    private sealed class PetrifyRestore
    {
        public int Target;
        public float NextCheck;
        public float Deadline;
        public int Applied;
        public string Reason = "复活继承";
    }

    /// <summary>
    /// A watch built without setting them gets AfflictionType FasterBoi and the preset EffectLabel.
    /// Seen starts false and Elapsed at 0.
    /// </summary>
    private sealed class SprintWatch
    {
        public Character Character;
        public string Reason;
        public bool Seen;
        public float Elapsed;
        public float ClearDrowsyAmount;
        public Affliction.AfflictionType AfflictionType = Affliction.AfflictionType.FasterBoi;
        public string EffectLabel = "加速";
    }

    /// <summary>
    /// Phase starts at default(StaminaDrowsyPhase), the enum value 0, and both elapsed counters
    /// start at 0.
    /// </summary>
    private sealed class StaminaDrowsyWatch
    {
        public Character Character;
        public string Reason;
        public float Elapsed;
        public float PhaseElapsed;
        public StaminaDrowsyPhase Phase;
    }

    /// <summary>
    /// Pairs the Character that planted with a float time in ApplyAt.
    /// </summary>
    private sealed class FlagBearerPending
    {
        public Character Planter;
        public float ApplyAt;
    }

    /// <summary>
    /// Holds a Player and two CharacterCustomizationData values, one in Data and one in Applied.
    /// </summary>
    private sealed class AvatarSnapshot
    {
        public Photon.Realtime.Player Player;
        public CharacterCustomizationData Data;
        public CharacterCustomizationData Applied;
    }

    /// <summary>
    /// An int Amount with two float times, FireAt and FirstQueuedAt.
    /// </summary>
    private sealed class MilesPetrifyReduce
    {
        public int Amount;
        public float FireAt;
        public float FirstQueuedAt;
    }

    /// <summary>
    /// A Downed flag, a gem name string and a float Until.
    /// </summary>
    private sealed class MilesFeedIntent
    {
        public bool Downed;
        public string Gem;
        public float Until;
    }

    /// <summary>
    /// Holds up to two item names, two optional status slots with amounts, and several timing
    /// fields.
    /// </summary>
    private sealed class ProgrammerCopy
    {
        public ClassType SourceClass;
        public string Effect;
        public Character Target;
        public string Item1;
        public string Item2;
        /// <summary>
        /// There is no initializer, so this list is null until a new list is assigned.
        /// </summary>
        public List<GameObject> GroundItems;
        public bool RemoveBackpack;
        /// <summary>
        /// Being nullable, an empty slot is null rather than any enum value, including 0.
        /// </summary>
        public CharacterAfflictions.STATUSTYPE? Status1;
        public float Status1Amount;
        public CharacterAfflictions.STATUSTYPE? Status2;
        public float Status2Amount;
        public float StaminaUndo;
        public bool StopRefreshOnly;
        public float Interval;
        public float NextTickAt;
        public string RefreshKind;
        public float NextReapplyAt;
        /// <summary>
        /// Starts at -1, a value below any non-negative time.
        /// </summary>
        public float RefreshUntil = -1f;
        /// <summary>
        /// Starts at -1, a value below any non-negative petrify amount.
        /// </summary>
        public int PetrifyRestore = -1;
    }

    private sealed class TransientFeed
    {
        public Character Target;
        public string Prefab;
        public string Reason;
        public TransientKind Kind;
        public float SprintClearAmount;
        /// <summary>
        /// Starts at -1, which is not a valid array index, until it is set. Kind starts at the
        /// enum's value 0.
        /// </summary>
        public int MushroomEffectIndex = -1;
    }

    private sealed class MagePending
    {
        public Character Mage;
        public float ApplyAt;
        public bool Skeleton;
        /// <summary>
        /// There is no initializer, so Used stays null until a list is assigned.
        /// </summary>
        public List<string> Used;
    }

    /// <summary>
    /// Holds the Mage, a kind string, and end, tick and interval times, along with a radius, an
    /// include-self flag, an amount and an item name.
    /// </summary>
    private sealed class MageContinuous
    {
        public Character Mage;
        public string Kind;
        public float EndAt;
        public float NextTickAt;
        public float Interval;
        public float Radius;
        public bool IncludeSelf;
        public float Amount;
        public string Item;
    }
}
