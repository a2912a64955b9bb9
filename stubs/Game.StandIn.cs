// Stand-in for the game's spawning of a player's character: the character side of GameStandIn, which
// builds a character GameObject (PhotonView, Character parts, the game's Player) for a Photon player.
using Photon.Pun;
using UnityEngine;

public static partial class GameStandIn
{
    /// <summary>A character of owner at position: PhotonView owned by owner, the character parts, its Player with
    /// empty slots. A null owner gives a room-owned character without a Player (the level's bots).</summary>
    public static Character SpawnCharacter(Photon.Realtime.Player owner, Vector3 position)
    {
        string nick = owner != null ? owner.NickName : "Bot";
        var go = new GameObject("Character");
        go.SetActive(false);
        PhotonView view = go.AddComponent<PhotonView>();
        view.Owner = owner;
        go.transform.position = position;
        go.AddComponent<CharacterData>();
        go.AddComponent<CharacterAfflictions>();
        go.AddComponent<CharacterItems>();
        go.AddComponent<CharacterCarrying>();
        go.AddComponent<CharacterAnimations>();
        go.AddComponent<CharacterBalloons>();
        go.AddComponent<CharacterRagdoll>();
        go.AddComponent<CharacterCustomization>();
        go.AddComponent<CharacterInteractible>();
        go.AddComponent<AnimatedMouth>();
        Character character = go.AddComponent<Character>();
        Player player = owner != null ? go.AddComponent<Player>() : null;
        go.SetActive(true);
        go.name = "Character [" + nick + " : ViewID " + view.ViewID + "]";
        character.characterName = nick;
        character.player = player;
        if (player == null) return character;
        player.character = character;
        if (owner.IsLocal)
        {
            Character.localCharacter = character;
            Player.localPlayer = player;
        }
        return character;
    }
}
