// Stand-in for the game events that the plug-in's hook patches (src/Patches/HookPatches.cs) listen to
// and that no other stand-in has: a character starting to reach, an instrument blown, a rescue hook
// hitting a character, a checkpoint flag planted, and the scoutmaster's soul freed at the Nadir.
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

public partial class Character
{
    /// <summary>The reach key: the character reaches out (PacifistReachPatch postfixes this).</summary>
    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_StartReaching() => data.isReaching = true;
}

/// <summary>A bugle item: blowing it sounds it (BandBlowPatch postfixes this).</summary>
public partial class Bugle : MonoBehaviourPun
{
    public bool blowing;

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_StartBlowing() => blowing = true;
}

/// <summary>A rescue hook item: the hooked character is pulled to the holder (ChallengerHookPatch postfixes this).</summary>
public partial class RescueHook : MonoBehaviourPun
{
    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_HookCharacter(int targetViewID)
    {
        Item item = GetComponent<Item>();
        Character target = Item.CharacterOf(targetViewID);
        if (item == null || item.holderCharacter == null || target == null) return;
        target.transform.position = item.holderCharacter.transform.position + item.holderCharacter.transform.forward;
    }
}

/// <summary>A plantable checkpoint flag: planting leaves it standing at the planter's feet (CheckpointFlagPatch postfixes this).</summary>
public partial class CheckpointFlag : MonoBehaviourPun
{
    public bool planted;

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_Plant(int planterViewID)
    {
        Character planter = Item.CharacterOf(planterViewID);
        if (planter == null) return;
        planted = true;
        transform.position = planter.transform.position;
    }
}

/// <summary>The scoutmaster's sealed soul at the Nadir; each phase of the seal is freed in turn (SoulFreedPatch postfixes this).</summary>
public partial class ScoutmasterSoul : MonoBehaviourPun
{
    public int freedPhase = -1;

    [PunRPC]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_FreeSoul(int phase) => freedPhase = Mathf.Max(freedPhase, phase);
}
