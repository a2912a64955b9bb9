// Stand-in for the game's networked calls that the plug-in's HostApi sends to a character on every
// client: setting a status outright, adding extra stamina, writing an inventory slot and putting an
// item in the hand.
using Photon.Pun;

public partial class CharacterAfflictions
{
    [PunRPC]
    public void RPCA_SetStatus(int type, float amount) => SetStatus((STATUSTYPE)type, amount);
}

public partial class Character
{
    [PunRPC]
    public void RPCA_AddExtraStamina(float add) => AddExtraStamina(add);
}

public partial class CharacterItems
{
    /// <summary>The item of that view goes into the hand; what was held before stays where it is.</summary>
    [PunRPC]
    public void RPCA_Equip(int itemViewID)
    {
        PhotonView view = PhotonView.Find(itemViewID);
        Item item = view != null ? view.GetComponent<Item>() : null;
        if (item == null) return;
        if (character.data.currentItem != null) character.data.currentItem.holderCharacter = null;
        character.data.currentItem = item;
        item.holderCharacter = item.trueHolderCharacter = character;
    }
}

public partial class Player
{
    /// <summary>Slot 0..2 an item slot, 3 the backpack (emptied inside), 4..7 a slot inside the backpack; item id 0 empties it.</summary>
    [PunRPC]
    public void RPCA_SetSlot(byte slotID, ushort itemID)
    {
        int inside = slotID - backpackSlot.itemSlotID - 1;
        ItemSlot slot = slotID < itemSlots.Length ? itemSlots[slotID]
            : slotID == backpackSlot.itemSlotID ? backpackSlot
            : inside < backpackSlot.contents.Length ? backpackSlot.contents[inside] : null;
        if (slot == null) return;
        slot.prefab = ItemDatabase.TryGetItem(itemID, out Item prefab) ? prefab : null;
        if (slot == backpackSlot) foreach (ItemSlot s in backpackSlot.contents) s.EmptyOut();
    }
}
