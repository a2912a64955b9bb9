// Stand-in for the game's items: Item (id, tags, holder, per-instance data, pick-up, eating, feeding),
// ItemCooking, the item actions (ItemActionBase, Action_*) that run when an item is used or eaten,
// and the amulets (Peak.AmuletBase, its gem actions and the clone gem).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using Peak.Afflictions;
using UnityEngine;

public enum DataEntryKey { CookedAmount, ItemUses }

public class DataEntryValue { }

public class IntItemData : DataEntryValue
{
    public int Value;
}

public partial class Item : MonoBehaviourPun
{
    [Flags]
    public enum ItemTags { None = 0, Food = 1, Berry = 2, Healing = 4, Inedible = 8, Mystical = 16, Mushroom = 32 }

    public ushort itemID;
    public ItemTags itemTags;
    public bool canUseOnFriend;
    public float totalUsingTime = 1f;
    /// <summary>The character holding the item in hand.</summary>
    public Character holderCharacter;
    /// <summary>The character the item belongs to (the giver while it is being fed to someone).</summary>
    public Character trueHolderCharacter;

    Dictionary<DataEntryKey, DataEntryValue> data;

    void Awake() => data = new Dictionary<DataEntryKey, DataEntryValue>();

    public T GetData<T>(DataEntryKey key) where T : DataEntryValue, new()
    {
        data ??= new Dictionary<DataEntryKey, DataEntryValue>();
        if (!data.TryGetValue(key, out DataEntryValue value) || !(value is T))
            data[key] = value = new T();
        return (T)value;
    }

    /// <summary>The character behind a PhotonView id, or null.</summary>
    internal static Character CharacterOf(int viewID)
    {
        PhotonView view = PhotonNetwork.GetPhotonView(viewID);
        return view != null ? view.GetComponent<Character>() : null;
    }

    /// <summary>Pick-up: the item goes into the picker's first empty slot and leaves the world.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RequestPickup(PhotonView characterView)
    {
        Character character = characterView != null ? characterView.GetComponent<Character>() : null;
        if (character == null || character.player == null) return;
        if (!character.player.AddItem(itemID, out ItemSlot _)) return;
        PhotonNetwork.Destroy(gameObject);
    }

    /// <summary>Eating: the consumer gets the item's effects and the item is used up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Consume(int consumerID)
    {
        Character consumer = CharacterOf(consumerID);
        if (consumer == null) return;
        foreach (ItemActionBase action in GetComponents<ItemActionBase>())
        {
            action.consumer = consumer;
            action.RunAction();
        }
        if (holderCharacter != null && holderCharacter.data != null && holderCharacter.data.currentItem == this)
            holderCharacter.data.currentItem = null;
        holderCharacter = null;
        PhotonNetwork.Destroy(gameObject);
    }

    /// <summary>Using the held item on the character in front of the holder: starts the feed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FeedToFriend()
    {
        if (!canUseOnFriend || holderCharacter == null || Interaction.instance == null) return;
        Character target = Interaction.instance.bestCharacter != null ? Interaction.instance.bestCharacter.character : null;
        if (target == null || target == holderCharacter) return;
        photonView.RPC(nameof(StartFeed), RpcTarget.All, holderCharacter.photonView.ViewID, target.photonView.ViewID, totalUsingTime);
    }

    /// <summary>The feed from giver to receiver; after totalUsingTime the receiver eats the item.</summary>
    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartFeed(int giverID, int recieverID, float totalUsingTime)
    {
        trueHolderCharacter = CharacterOf(giverID);
        StartCoroutine(FinishFeed(recieverID, totalUsingTime));
    }

    IEnumerator FinishFeed(int recieverID, float time)
    {
        yield return new WaitForSeconds(time);
        Consume(recieverID);
    }
}

/// <summary>Cooking state of an item; the cooked amount lives in the item's data.</summary>
public partial class ItemCooking : MonoBehaviourPun
{
    public Item item;

    void Awake() => item = GetComponent<Item>();

    /// <summary>One round of cooking (on a campfire or stove): the cooked amount rises by one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FinishCooking()
    {
        photonView.RPC(nameof(SetCookedAmountRPC), RpcTarget.All, item.GetData<IntItemData>(DataEntryKey.CookedAmount).Value + 1);
    }

    [PunRPC]
    public void SetCookedAmountRPC(int amount) => item.GetData<IntItemData>(DataEntryKey.CookedAmount).Value = amount;
}

/// <summary>Something an item does when used or eaten.</summary>
public abstract partial class ItemActionBase : MonoBehaviour
{
    protected Item item;
    internal Character consumer;

    /// <summary>The character the action works on: the eater, else the holder.</summary>
    protected Character character => consumer != null ? consumer : item != null ? item.holderCharacter : null;

    protected virtual void Awake() => item = GetComponent<Item>();

    public abstract void RunAction();
}

public partial class Action_RestoreHunger : ItemActionBase
{
    public float restoreHungerAmount = 0.1f;

    public override void RunAction()
    {
        if (character != null) character.refs.afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Hunger, restoreHungerAmount);
    }
}

/// <summary>Adds (or with a negative amount removes) one status.</summary>
public partial class Action_ModifyStatus : ItemActionBase
{
    public CharacterAfflictions.STATUSTYPE statusType;
    public float changeAmount;

    public override void RunAction()
    {
        if (character == null) return;
        if (changeAmount >= 0f) character.refs.afflictions.AddStatus(statusType, changeAmount);
        else character.refs.afflictions.SubtractStatus(statusType, -changeAmount);
    }
}

/// <summary>Clears every status (Cure-All).</summary>
public partial class Action_ClearAllStatus : ItemActionBase
{
    public override void RunAction()
    {
        if (character == null) return;
        foreach (CharacterAfflictions.STATUSTYPE t in Enum.GetValues(typeof(CharacterAfflictions.STATUSTYPE)))
            if (t != CharacterAfflictions.STATUSTYPE.Weight) character.refs.afflictions.SetStatus(t, 0f);
    }
}

/// <summary>Gives the eater a timed affliction (sprint, infinite stamina, invincibility ...).</summary>
public partial class Action_ApplyAffliction : ItemActionBase
{
    public Affliction.AfflictionType afflictionType;
    public float time = 10f;

    public override void RunAction()
    {
        if (character != null) character.refs.afflictions.AddAffliction(Affliction.Create(afflictionType, time), false);
    }
}

/// <summary>One random effect out of the mushroom's list; useDebugEffect forces debugEffect.</summary>
public partial class Action_RandomMushroomEffect : ItemActionBase
{
    public bool useDebugEffect;
    public int debugEffect;
    public int[] BadEffects = { 1, 2, 3 };

    public override void RunAction()
    {
        if (character == null) return;
        int effect = useDebugEffect ? debugEffect : UnityEngine.Random.Range(0, 5);
        CharacterAfflictions a = character.refs.afflictions;
        switch (effect)
        {
            case 0: a.SubtractStatus(CharacterAfflictions.STATUSTYPE.Injury, 0.2f); break;
            case 1: a.AddStatus(CharacterAfflictions.STATUSTYPE.Poison, 0.2f); break;
            case 2: a.AddStatus(CharacterAfflictions.STATUSTYPE.Drowsy, 0.3f); break;
            case 3: a.AddStatus(CharacterAfflictions.STATUSTYPE.Hunger, 0.2f); break;
            default: a.AddAffliction(Affliction.Create(Affliction.AfflictionType.FasterBoi, 10f), false); break;
        }
    }
}

/// <summary>Spawns prefabToSpawn in front of the user (the raycast hits at 5 m).</summary>
public partial class Action_RaycastSpawnSomething : ItemActionBase
{
    public GameObject prefabToSpawn;

    public override void RunAction()
    {
        if (prefabToSpawn == null || character == null) return;
        Transform t = character.transform;
        PhotonNetwork.Instantiate(prefabToSpawn.name, t.position + t.forward * 5f, Quaternion.identity);
    }
}

namespace Peak
{
    /// <summary>An amulet item: its gem is switched on and off; a clone gem switched on copies an item.</summary>
    public partial class AmuletBase : MonoBehaviourPun
    {
        public Item item;
        public bool gemActive;

        void Awake() => item = GetComponent<Item>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ToggleGem() => photonView.RPC(nameof(SetGemActive), RpcTarget.All, !gemActive);

        [PunRPC]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetGemActive(bool active)
        {
            gemActive = active;
            CloneGem clone = GetComponent<CloneGem>();
            if (active && clone != null) clone.CopyItem(item.holderCharacter);
        }
    }

    /// <summary>The clone gem: copies the user's first slot item into a free slot (MilesCloneSuccessPatch postfixes this).</summary>
    public partial class CloneGem : MonoBehaviour
    {
        /// <summary>True when the copy landed; with nothing to copy or no free slot it fails.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CopyItem(Character user)
        {
            ItemSlot source = user != null && user.player != null ? Array.Find(user.player.itemSlots, s => !s.IsEmpty()) : null;
            return source != null && user.player.AddItem(source.prefab.itemID, out ItemSlot _);
        }
    }

    /// <summary>The healing gem: heals the user's injury.</summary>
    public partial class Action_HealingGem : ItemActionBase
    {
        public float healAmount = 0.25f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RunAction()
        {
            if (character != null) character.refs.afflictions.SubtractStatus(CharacterAfflictions.STATUSTYPE.Injury, healAmount);
        }
    }

    /// <summary>The super-jump amulet: throws the user upwards.</summary>
    public partial class Action_SuperJumpAmulet : ItemActionBase
    {
        public float jumpHeight = 8f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RunAction()
        {
            if (character != null) character.transform.position += Vector3.up * jumpHeight;
        }
    }
}
