// Stand-in for the game's character: Character and its parts (data, refs, afflictions, items, carrying,
// animations, balloons, ragdoll, customization, interactible), the game's Player (three item slots and a
// backpack slot) and its slots (GameStandIn.SpawnCharacter in Game.StandIn.cs builds one).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;

public partial class Character : MonoBehaviourPun
{
    public static List<Character> AllCharacters = new List<Character>();
    public static Character localCharacter;

    public string characterName;
    public CharacterData data;
    public CharacterRefs refs;
    /// <summary>The owner's inventory.</summary>
    public Player player;

    public bool IsLocal => photonView != null && photonView.IsMine;
    public Vector3 Center => refs != null && refs.hip != null ? refs.hip.transform.position : transform.position;
    public bool inAirport => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Airport";

    void Awake()
    {
        data = GetComponent<CharacterData>();
        refs = new CharacterRefs
        {
            afflictions = GetComponent<CharacterAfflictions>(),
            items = GetComponent<CharacterItems>(),
            carrying = GetComponent<CharacterCarrying>(),
            animations = GetComponent<CharacterAnimations>(),
            balloons = GetComponent<CharacterBalloons>(),
            ragdoll = GetComponent<CharacterRagdoll>(),
            customization = GetComponent<CharacterCustomization>(),
            hip = GetComponent<CharacterRagdoll>(),
        };
        if (!AllCharacters.Contains(this)) AllCharacters.Add(this);
    }

    void OnDestroy()
    {
        AllCharacters.Remove(this);
        if (localCharacter == this) localCharacter = null;
    }

    /// <summary>Stamina refills up to what the statuses leave free; a full bar of statuses passes the character out.</summary>
    void Update()
    {
        if (data == null || data.dead) return;
        float statuses = refs.afflictions != null ? refs.afflictions.statusSum : 0f;
        bool infinite = refs.afflictions != null && refs.afflictions.HasAfflictionType(Affliction.AfflictionType.InfiniteStamina, out Affliction _);
        float max = Mathf.Max(0f, 1f - statuses);
        data.currentStamina = infinite ? max : Mathf.Min(max, data.currentStamina + Time.deltaTime * 0.2f);
        data.passedOut = data.fullyPassedOut = statuses >= 1f;
        if (data.fallSeconds > 0f) data.fallSeconds = Mathf.Max(0f, data.fallSeconds - Time.deltaTime);
    }

    /// <summary>Extra stamina, kept on 0..1 (ProgrammerOverflowPatch prefixes this).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddExtraStamina(float add) => SetExtraStamina(data.extraStamina + add);

    public void SetExtraStamina(float amount) => data.extraStamina = Mathf.Clamp01(amount);

    /// <summary>The character eats item at once.</summary>
    public void FeedItem(Item item)
    {
        if (item != null) item.Consume(photonView.ViewID);
    }

    [PunRPC]
    public void RPCA_Die()
    {
        if (data.dead) return;
        if (data.carriedPlayer != null) refs.carrying.Release(data.carriedPlayer);
        if (data.carrier != null) data.carrier.refs.carrying.Release(this);
        data.dead = true;
        data.passedOut = data.fullyPassedOut = false;
        data.isClimbing = data.isRopeClimbing = data.isVineClimbing = false;
        data.currentStamina = 0f;
    }

    /// <summary>applyStatus and segmentIndex (the revive's extra effects and map segment) are not modelled.</summary>
    [PunRPC]
    public void RPCA_ReviveAtPosition(Vector3 position, bool applyStatus, int segmentIndex)
    {
        foreach (CharacterAfflictions.STATUSTYPE t in Enum.GetValues(typeof(CharacterAfflictions.STATUSTYPE)))
            refs.afflictions.SetStatus(t, 0f);
        data.dead = data.passedOut = data.fullyPassedOut = false;
        data.currentStamina = 1f;
        transform.position = position;
    }

    [PunRPC]
    public void WarpPlayerRPC(Vector3 position, bool poof)
    {
        data.isClimbing = data.isRopeClimbing = data.isVineClimbing = false;
        data.currentClimbHandle = null;
        transform.position = position;
    }

    /// <summary>Ragdolls the character for seconds.</summary>
    [PunRPC]
    public void RPCA_Fall(float seconds, float screenShake)
    {
        data.fallSeconds = Mathf.Max(data.fallSeconds, seconds);
        data.isClimbing = data.isRopeClimbing = data.isVineClimbing = false;
    }

    [PunRPC]
    public void StopClimbingRpc(float setFall)
    {
        data.isClimbing = false;
        data.currentClimbHandle = null;
        if (setFall > 0f) data.fallSeconds = Mathf.Max(data.fallSeconds, setFall);
    }

    [PunRPC]
    public void StopRopeClimbingRpc(bool fromAbove) => data.isRopeClimbing = false;

    [PunRPC]
    public void StopVineClimbingRpc(bool fromAbove) => data.isVineClimbing = false;

    [PunRPC]
    public void RPCA_StopReaching() => data.isReaching = false;

    /// <summary>The kick's sound and dust at point: nothing to draw here.</summary>
    [PunRPC]
    public void RPCA_KickImpact(Vector3 point) { }
}

public partial class CharacterData : MonoBehaviour
{
    public bool dead;
    public bool passedOut;
    public bool fullyPassedOut;
    public bool isSkeleton;
    public bool isScoutmaster;
    public bool isBlind;
    public bool isClimbing;
    public bool isRopeClimbing;
    public bool isVineClimbing;
    public bool isJumping;
    public bool isSprinting;
    public bool isReaching;
    public bool isCarried;
    public Character carriedPlayer;
    public Character carrier;
    public Item currentItem;
    public Transform currentClimbHandle;
    public float currentStamina = 1f;
    public float extraStamina;
    public float fallSeconds;
    public float currentRagdollControll = 1f;
    /// <summary>The Petrify status in whole percent (0..100).</summary>
    public int petrifyAmount;

    public void SetSkeleton(bool skeleton) => isSkeleton = skeleton;
}

public partial class CharacterRefs
{
    public CharacterAfflictions afflictions;
    public CharacterItems items;
    public CharacterCarrying carrying;
    public CharacterAnimations animations;
    public CharacterBalloons balloons;
    public CharacterRagdoll ragdoll;
    public CharacterCustomization customization;
    /// <summary>The hip bone: Center and facing.</summary>
    public CharacterRagdoll hip;
}

/// <summary>Statuses on the 0..1 scale, one per STATUSTYPE, clamped; and the timed afflictions.</summary>
public partial class CharacterAfflictions : MonoBehaviour
{
    /// <summary>Index = (int)STATUSTYPE. 12 is a hazard that src names only by number; 14 is the flytrap
    /// (NASA: 蛛网 / 捕蝇草 / 诅咒 = Web, 14, Curse); 13 is petrify (HostClassManager PetrifyStatus).</summary>
    public enum STATUSTYPE
    {
        Injury, Hunger, Cold, Poison, Curse, Drowsy, Hot, Weight, Spores, Backlash, Thorns, Web, Status12, Petrify, Flytrap
    }

    public const float StatusStep = 0.025f;
    public float[] currentStatuses = new float[Enum.GetValues(typeof(STATUSTYPE)).Length];
    public List<Affliction> afflictionList = new List<Affliction>();
    Character character;

    void Awake() => character = GetComponent<Character>();

    public float statusSum
    {
        get { float s = 0f; foreach (float v in currentStatuses) s += v; return s; }
    }

    public float GetCurrentStatus(STATUSTYPE type) => currentStatuses[(int)type];

    public void SetStatus(STATUSTYPE type, float amount)
    {
        currentStatuses[(int)type] = Mathf.Clamp01(amount);
        if (type == STATUSTYPE.Petrify && character != null && character.data != null)
            character.data.petrifyAmount = Mathf.RoundToInt(currentStatuses[(int)type] * 100f);
    }

    /// <summary>Dead or invincible characters take no new statuses; sunscreen keeps heat off.</summary>
    public void AddStatus(STATUSTYPE type, float amount, bool fromRPC = false)
    {
        if (character != null && character.data != null && character.data.dead) return;
        if (amount > 0f && (HasAfflictionType(Affliction.AfflictionType.Invincibility, out _)
            || (type == STATUSTYPE.Hot && HasAfflictionType(Affliction.AfflictionType.Sunscreen, out _)))) return;
        SetStatus(type, GetCurrentStatus(type) + amount);
    }

    public void SubtractStatus(STATUSTYPE type, float amount, bool fromRPC = false) => SetStatus(type, GetCurrentStatus(type) - amount);

    /// <summary>A status change that only the owner applies, sent by the host to every client.</summary>
    [PunRPC]
    public void ApplyStatusesFromFloatArrayRPC(float[] deltas)
    {
        for (int i = 0; i < deltas.Length && i < currentStatuses.Length; i++)
            if (deltas[i] != 0f) SetStatus((STATUSTYPE)i, currentStatuses[i] + deltas[i]);
    }

    public void AddAffliction(Affliction affliction, bool fromRPC = false)
    {
        if (affliction == null) return;
        if (HasAfflictionType(affliction.GetAfflictionType(), out Affliction existing))
        {
            existing.Stack(affliction);
            return;
        }
        affliction.character = character;
        afflictionList.Add(affliction);
        affliction.OnApplied();
    }

    public bool HasAfflictionType(Affliction.AfflictionType type, out Affliction affliction)
    {
        affliction = afflictionList.Find(a => a.GetAfflictionType() == type);
        return affliction != null;
    }

    public void RemoveAffliction(Affliction affliction)
    {
        if (afflictionList.Remove(affliction)) affliction.OnRemoved();
    }

    /// <summary>Afflictions run out; Weight follows what the character carries (one step per item and per carried player).</summary>
    void Update()
    {
        foreach (Affliction a in afflictionList.ToArray())
        {
            a.timeElapsed += Time.deltaTime;
            a.UpdateEffect();
            if (a.timeElapsed >= a.totalTime) RemoveAffliction(a);
        }
        if (character == null || character.player == null) return;
        int steps = character.player.CountItems();
        if (character.data.currentItem != null) steps++;
        if (character.data.carriedPlayer != null) steps++;
        SetStatus(STATUSTYPE.Weight, steps * StatusStep);
    }
}

/// <summary>What the character holds and drops.</summary>
public partial class CharacterItems : MonoBehaviour
{
    Character character;

    void Awake() => character = GetComponent<Character>();

    /// <summary>Drops the item of an inventory slot at the character's feet (ATacvDropPatch prefixes this).</summary>
    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropItemFromSlotRPC(byte slotID)
    {
        Player player = character.player;
        if (player == null || slotID >= player.itemSlots.Length || player.itemSlots[slotID].IsEmpty()) return;
        Item prefab = player.itemSlots[slotID].prefab;
        player.EmptySlot(slotID);
        PhotonNetwork.Instantiate(prefab.gameObject.name, character.Center, Quaternion.identity);
    }
}

/// <summary>Carrying a passed-out character on the back.</summary>
public partial class CharacterCarrying : MonoBehaviour
{
    Character character;

    void Awake() => character = GetComponent<Character>();

    /// <summary>The carried character moves with the carrier (CarryReleaseWatchdogPatch postfixes this).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update()
    {
        Character carried = character.data.carriedPlayer;
        if (carried != null) carried.transform.position = character.transform.position + Vector3.up;
    }

    [PunRPC]
    public void RPCA_StartCarry(PhotonView target)
    {
        Character carried = target != null ? target.GetComponent<Character>() : null;
        if (carried == null || carried == character) return;
        character.data.carriedPlayer = carried;
        carried.data.isCarried = true;
        carried.data.carrier = character;
    }

    /// <summary>target is the carried character (drop it) or this one (clear its carried flag).</summary>
    [PunRPC]
    public void RPCA_Drop(PhotonView target)
    {
        Character other = target != null ? target.GetComponent<Character>() : null;
        if (other == character)
        {
            if (character.data.carrier != null && character.data.carrier.data.carriedPlayer == character)
                character.data.carrier.data.carriedPlayer = null;
            character.data.isCarried = false;
            character.data.carrier = null;
        }
        else if (other != null) Release(other);
    }

    internal void Release(Character carried)
    {
        if (character.data.carriedPlayer == carried) character.data.carriedPlayer = null;
        carried.data.isCarried = false;
        if (carried.data.carrier == character) carried.data.carrier = null;
    }
}

public partial class CharacterAnimations : MonoBehaviour
{
    public string currentEmote;
    public bool emoteSucceeded;
    public float forceSpeed;

    /// <summary>Plays an emote on every client (PerkBackflipFailPatch prefixes this).</summary>
    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_PlayRemove(string emoteName, bool succeeded)
    {
        currentEmote = emoteName;
        emoteSucceeded = succeeded;
    }

    public void ResetForceSpeed() => forceSpeed = 0f;
}

public partial class CharacterBalloons : MonoBehaviour
{
    public Material[] balloonColors = { new Material(), new Material(), new Material(), new Material(), new Material() };
    public List<int> tiedBalloons = new List<int>();

    public void TieNewBalloon(int colorIndex) => tiedBalloons.Add(colorIndex);
}

public partial class CharacterRagdoll : MonoBehaviour
{
    public bool isKinematic;

    public void ToggleKinematic(bool kinematic) => isKinematic = kinematic;
}

public partial class CharacterInteractible : MonoBehaviour
{
    public Character character;

    void Awake() => character = GetComponent<Character>();
}

public partial class CharacterCustomizationData
{
    public int currentSkin, currentAccessory, currentEyes, currentMouth, currentOutfit, currentHat, currentSash, currentMedal;

    /// <summary>Every index into the range of the customization catalog.</summary>
    public void CorrectValues()
    {
        Customization c = Singleton<Customization>.Instance;
        currentSkin = Fit(currentSkin, c != null ? c.skins : null);
        currentEyes = Fit(currentEyes, c != null ? c.eyes : null);
        currentMouth = Fit(currentMouth, c != null ? c.mouths : null);
        currentOutfit = Fit(currentOutfit, c != null ? c.fits : null);
        currentHat = Fit(currentHat, c != null ? c.hats : null);
        currentAccessory = Mathf.Max(0, currentAccessory);
        currentSash = Mathf.Max(0, currentSash);
        currentMedal = Mathf.Max(0, currentMedal);
    }

    static int Fit(int index, CustomizationOption[] options) =>
        options == null || options.Length == 0 ? Mathf.Max(0, index) : Mathf.Clamp(index, 0, options.Length - 1);
}

/// <summary>The look of a character, read from its owner's persistent player data.</summary>
public partial class CharacterCustomization : MonoBehaviourPun
{
    /// <summary>The parts mounted on the model.</summary>
    public class CustomizationRefs
    {
        public CharacterCustomizationData mounted;
    }

    public CustomizationRefs refs = new CustomizationRefs();
    public bool ignorePlayerCosmetics;

    public Color PlayerColor
    {
        get
        {
            CharacterCustomizationData d = GetCustomizationData(photonView != null ? photonView.Owner : null);
            Customization c = Singleton<Customization>.Instance;
            if (d == null || c == null || c.skins == null || d.currentSkin < 0 || d.currentSkin >= c.skins.Length) return Color.white;
            return c.skins[d.currentSkin].color;
        }
    }

    public static CharacterCustomizationData GetCustomizationData(Photon.Realtime.Player player)
    {
        PersistentPlayerDataService service = GameHandler.GetService<PersistentPlayerDataService>();
        return player != null && service != null ? service.GetPlayerData(player)?.customizationData : null;
    }

    public static void SetCustomizationData(CharacterCustomizationData data, Photon.Realtime.Player player)
    {
        PersistentPlayerDataService service = GameHandler.GetService<PersistentPlayerDataService>();
        var playerData = player != null && service != null ? service.GetPlayerData(player) : null;
        if (playerData == null) return;
        playerData.customizationData = data;
        service.SetPlayerData(player, playerData);
    }

    /// <summary>Mounts the owner's stored look on the model parts of target.</summary>
    public void SetCustomizationForRef(CustomizationRefs target)
    {
        CharacterCustomizationData d = GetCustomizationData(photonView != null ? photonView.Owner : null);
        if (target == null || d == null) return;
        target.mounted = new CharacterCustomizationData
        {
            currentSkin = d.currentSkin, currentAccessory = d.currentAccessory, currentEyes = d.currentEyes, currentMouth = d.currentMouth,
            currentOutfit = d.currentOutfit, currentHat = d.currentHat, currentSash = d.currentSash, currentMedal = d.currentMedal,
        };
    }
}

public partial class ItemSlot
{
    public byte itemSlotID;
    public Item prefab;

    public ItemSlot(byte slotID) { itemSlotID = slotID; }

    public bool IsEmpty() => prefab == null;
    public void EmptyOut() => prefab = null;
    public override string ToString() => IsEmpty() ? "Empty" : prefab.gameObject.name;
}

/// <summary>The backpack slot: the backpack itself and the slots inside it.</summary>
public partial class BackpackSlot : ItemSlot
{
    public ItemSlot[] contents = { new ItemSlot(0), new ItemSlot(1), new ItemSlot(2), new ItemSlot(3) };

    public BackpackSlot(byte slotID) : base(slotID) { }
}

/// <summary>The game's player of one Photon player: three item slots and a backpack slot.</summary>
public partial class Player : MonoBehaviourPun
{
    public static Player localPlayer;

    public Character character;
    public ItemSlot[] itemSlots = { new ItemSlot(0), new ItemSlot(1), new ItemSlot(2) };
    public BackpackSlot backpackSlot = new BackpackSlot(3);

    public bool HasEmptySlot() => Array.Exists(itemSlots, s => s.IsEmpty());

    /// <summary>Puts the item of that id in the first empty slot (MilesAddItemPickupPatch and PerkPickupPatch prefix this).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ushort itemID, out ItemSlot slot)
    {
        slot = null;
        if (!ItemDatabase.TryGetItem(itemID, out Item prefab)) return false;
        slot = Array.Find(itemSlots, s => s.IsEmpty());
        if (slot == null) return false;
        slot.prefab = prefab;
        return true;
    }

    public void EmptySlot(byte slotID)
    {
        if (slotID < itemSlots.Length) itemSlots[slotID].EmptyOut();
        else if (slotID == backpackSlot.itemSlotID) backpackSlot.EmptyOut();
    }

    public int CountItems()
    {
        int n = 0;
        foreach (ItemSlot s in itemSlots) if (!s.IsEmpty()) n++;
        if (!backpackSlot.IsEmpty()) n++;
        foreach (ItemSlot s in backpackSlot.contents) if (!s.IsEmpty()) n++;
        return n;
    }
}
