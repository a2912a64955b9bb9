// Stand-in for the game's world outside the characters: GameHandler and its services, the level
// singletons (MapHandler, MountainProgressHandler, DayNightManager, Customization), the overhead
// name UI (UIPlayerNames, PlayerName), the interaction target, mobs, tornado and anti-gravity sphere,
// the ancient statue (RespawnChest), luggage, campfire, and GameStandIn.SetUpLevel, which puts a
// level into the scene and lets PhotonNetwork.Instantiate build prefabs by name.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zorro.Core;

public abstract class GameService { }

public class PersistentPlayerData
{
    public CharacterCustomizationData customizationData = new CharacterCustomizationData();
}

/// <summary>Saved data of each player (appearance ...), kept by actor number.</summary>
public class PersistentPlayerDataService : GameService
{
    readonly Dictionary<int, PersistentPlayerData> data = new Dictionary<int, PersistentPlayerData>();

    public PersistentPlayerData GetPlayerData(Photon.Realtime.Player player)
    {
        if (!data.TryGetValue(player.ActorNumber, out PersistentPlayerData d)) data[player.ActorNumber] = d = new PersistentPlayerData();
        return d;
    }

    public void SetPlayerData(Photon.Realtime.Player player, PersistentPlayerData playerData) => data[player.ActorNumber] = playerData;
}

public partial class GameHandler : MonoBehaviour
{
    static readonly Dictionary<Type, GameService> services = new Dictionary<Type, GameService>();

    public static bool IsInGameplayScene
    {
        get
        {
            Scene scene = SceneManager.GetActiveScene();
            return scene.IsValid() && !scene.name.Contains("Airport") && !scene.name.Contains("Title");
        }
    }

    public static T GetService<T>() where T : GameService, new()
    {
        if (!services.TryGetValue(typeof(T), out GameService s)) services[typeof(T)] = s = new T();
        return (T)s;
    }

    /// <summary>The services (saved player data ...) end with the game handler.</summary>
    void OnDestroy() => services.Clear();
}

public static class Ascents
{
    public static int currentAscent;
    /// <summary>Nights are cold from ascent 5 on.</summary>
    public static bool isNightCold => currentAscent >= 5;
}

public partial class Biome : MonoBehaviour
{
    public enum BiomeType { Shore, Tropics, Alpine, Mesa, Roots, Volcano, Peak, Void }
}

namespace Peak
{
    public static class VoidBiome
    {
        public static bool VoidBiomeActive;
    }
}

/// <summary>The mountain's segments; GoToSegment moves the run to the next level.</summary>
public partial class MapHandler : Singleton<MapHandler>
{
    public Biome.BiomeType[] segments = { Biome.BiomeType.Shore, Biome.BiomeType.Tropics, Biome.BiomeType.Alpine, Biome.BiomeType.Volcano, Biome.BiomeType.Peak };
    public int currentSegment;

    public Biome.BiomeType GetCurrentBiome() => segments[Mathf.Clamp(currentSegment, 0, segments.Length - 1)];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GoToSegment(int segment)
    {
        currentSegment = segment;
        MountainProgressHandler progress = Singleton<MountainProgressHandler>.Instance;
        if (progress != null) progress.maxProgressPointReached = Mathf.Max(progress.maxProgressPointReached, segment);
    }
}

public partial class MountainProgressHandler : Singleton<MountainProgressHandler>
{
    public int maxProgressPointReached;
}

/// <summary>Time of day: a day of dayLength seconds, daylight from 6 to 18 o'clock.</summary>
public partial class DayNightManager : MonoBehaviour
{
    public static DayNightManager instance;
    public float dayLength = 600f;
    public float timeOfDay = 9f;
    public float isDay = 1f;
    public Transform sun;

    void Awake()
    {
        instance = this;
        sun = new GameObject("Sun").transform;
        sun.SetParent(transform, false);
    }

    void Update()
    {
        timeOfDay = (timeOfDay + Time.deltaTime * 24f / dayLength) % 24f;
        isDay = timeOfDay >= 6f && timeOfDay < 18f ? 1f : 0f;
        sun.rotation = Quaternion.AngleAxis((timeOfDay - 6f) * 15f, Vector3.right);
    }
}

public partial class CustomizationOption : ScriptableObject
{
    public Color color;
}

/// <summary>The catalogue of appearance parts.</summary>
public partial class Customization : Singleton<Customization>
{
    public CustomizationOption[] skins, eyes, mouths, fits, hats;

    protected override void Awake()
    {
        base.Awake();
        skins = Options("Skin_Tan", "Skin_Green", "Skin_Blue");
        skins[0].color = new Color(0.9f, 0.7f, 0.5f);
        skins[1].color = new Color(0.3f, 0.8f, 0.3f);
        skins[2].color = new Color(0.4f, 0.5f, 0.9f);
        eyes = Options("Eyes_Normal", "Eyes_Angry");
        mouths = Options("Mouth_Smile", "Mouth_Eat", "Mouth_Cat");
        fits = Options("Fit_Normal", "Fit_Cowboy");
        hats = Options("Hat_None", "Hat_Straw");
    }

    static CustomizationOption[] Options(params string[] names)
    {
        var list = new CustomizationOption[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            list[i] = ScriptableObject.CreateInstance<CustomizationOption>();
            list[i].name = names[i];
            list[i].color = Color.white;
        }
        return list;
    }
}

public partial class FontFallbackSwapper : MonoBehaviour
{
    public static FontFallbackSwapper instance;
    public TMP_FontAsset mainBaseFont;

    void Awake()
    {
        instance = this;
        mainBaseFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
        mainBaseFont.name = "DarumaDropOne-Regular SDF";
        for (char c = ' '; c <= '~'; c++) mainBaseFont.characters.Add(c);
        // The game's base font carries Chinese: CJK punctuation and ideographs, full-width forms.
        for (char c = '\u3000'; c <= '\u9FFF'; c++) mainBaseFont.characters.Add(c);
        for (char c = '\uFF00'; c <= '\uFFEF'; c++) mainBaseFont.characters.Add(c);
    }
}

/// <summary>One overhead name label.</summary>
public partial class PlayerName : MonoBehaviour
{
    public TextMeshProUGUI text;
    public CharacterInteractible characterInteractable;
}

/// <summary>The overhead names: one label per other character, refreshed every frame.</summary>
public partial class UIPlayerNames : MonoBehaviour
{
    public PlayerName[] playerNameText = new PlayerName[0];

    void Update()
    {
        var others = new List<Character>();
        foreach (Character c in Character.AllCharacters)
            if (c != null && !c.IsLocal && c.player != null) others.Add(c);
        if (playerNameText.Length != others.Count)
        {
            foreach (PlayerName old in playerNameText) if (old != null) Destroy(old.gameObject);
            playerNameText = new PlayerName[others.Count];
            for (int i = 0; i < others.Count; i++)
            {
                var go = new GameObject("PlayerName");
                go.transform.SetParent(transform, false);
                PlayerName pn = go.AddComponent<PlayerName>();
                pn.text = go.AddComponent<TextMeshProUGUI>();
                if (FontFallbackSwapper.instance != null) pn.text.font = FontFallbackSwapper.instance.mainBaseFont;
                playerNameText[i] = pn;
            }
        }
        for (int i = 0; i < others.Count; i++)
        {
            playerNameText[i].characterInteractable = others[i].GetComponent<CharacterInteractible>();
            UpdateOverheadName(i);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateOverheadName(int index)
    {
        PlayerName pn = playerNameText[index];
        Character c = pn.characterInteractable != null ? pn.characterInteractable.character : null;
        if (c == null) return;
        pn.text.text = c.characterName;
        pn.gameObject.SetActive(!c.data.dead);
    }
}

/// <summary>What the local player looks at: the nearest other character within reach.</summary>
public partial class Interaction : MonoBehaviour
{
    public static Interaction instance;
    public float reach = 3f;
    internal CharacterInteractible bestCharacter;

    void Awake() => instance = this;

    void Update()
    {
        bestCharacter = null;
        Character me = Character.localCharacter;
        if (me == null) return;
        float best = reach;
        foreach (Character c in Character.AllCharacters)
        {
            if (c == null || c == me) continue;
            float d = Vector3.Distance(c.Center, me.Center);
            if (d <= best) { best = d; bestCharacter = c.GetComponent<CharacterInteractible>(); }
        }
    }
}

/// <summary>Whether a character's voice is heard at the moment.</summary>
public partial class AnimatedMouth : MonoBehaviour
{
    public bool isSpeaking;
}

/// <summary>A creature: while awake with a brain it walks to its target and hurts it on contact.</summary>
public partial class Mob : MonoBehaviourPun
{
    public bool sleeping = true;
    public bool hasBrain = true;
    public float aggroDistance = 15f;
    public float speed = 3f;
    public float damagePerSecond = 0.1f;
    Character target;

    public void SetForcedTarget(Character character) => target = character;

    public void UpdateSleeping()
    {
        if (target != null && Vector3.Distance(target.Center, transform.position) <= aggroDistance) sleeping = false;
    }

    [PunRPC]
    public void RPC_SyncMobState(int state) => sleeping = state == 0;

    [PunRPC]
    public void RPC_SyncTargetCharacter(int targetViewID) => target = Item.CharacterOf(targetViewID);

    void Update()
    {
        if (sleeping || !hasBrain || target == null || target.data.dead) return;
        Vector3 to = target.Center - transform.position;
        if (to.magnitude > 1f) transform.position += to.normalized * Mathf.Min(speed * Time.deltaTime, to.magnitude);
        else if (PhotonNetwork.IsMasterClient) target.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Injury, damagePerSecond * Time.deltaTime);
    }
}

public partial class Beetle : Mob
{
    public static Dictionary<Photon.Realtime.Player, float> playersIgnoredUntil = new Dictionary<Photon.Realtime.Player, float>();
}

/// <summary>The zombie part of a mushroom-zombie character.</summary>
public partial class MushroomZombie : MonoBehaviourPun
{
    public enum State { Dormant, WakingUp, Chasing }
    public State currentState;
    public float initialWakeUpTime = 3f;

    void Update()
    {
        if (currentState == State.WakingUp && (initialWakeUpTime -= Time.deltaTime) <= 0f) currentState = State.Chasing;
    }
}

/// <summary>The scoutmaster part of his character: he chases his target for a while.</summary>
public partial class Scoutmaster : MonoBehaviourPun
{
    public Character currentTarget;
    public float chaseTimeLeft;

    [PunRPC]
    public void RPCA_SetCurrentTarget(int targetViewID, float chaseTime)
    {
        currentTarget = Item.CharacterOf(targetViewID);
        chaseTimeLeft = chaseTime;
    }

    void Update()
    {
        if (currentTarget == null || (chaseTimeLeft -= Time.deltaTime) <= 0f) { currentTarget = null; return; }
        Vector3 to = currentTarget.Center - transform.position;
        if (to.magnitude > 1f) transform.position += to.normalized * Mathf.Min(6f * Time.deltaTime, to.magnitude);
    }
}

/// <summary>The level's tornado spawner; its "TornadoPoints" child holds the points tornadoes travel to.</summary>
public partial class TornadoSpawner : MonoBehaviourPun { }

public partial class Tornado : MonoBehaviourPun
{
    public Transform target;
    Transform points;
    public int pointCount = 3;

    [PunRPC]
    public void RPCA_InitTornado(int spawnerViewID)
    {
        PhotonView view = PhotonNetwork.GetPhotonView(spawnerViewID);
        points = view != null ? view.transform.Find("TornadoPoints") : null;
    }

    void Update()
    {
        if (points == null) return;
        if (target == null || Vector3.Distance(target.position, transform.position) < 1f)
            target = points.Find("Point" + UnityEngine.Random.Range(0, pointCount));
        if (target == null) return;
        Vector3 to = target.position - transform.position;
        transform.position += to.normalized * Mathf.Min(5f * Time.deltaTime, to.magnitude);
    }
}

/// <summary>The anti-gravity sphere: characters inside float up; it fades after its lifetime.</summary>
public partial class AntiSphere : MonoBehaviourPun
{
    public float radius = 5f;
    public float lifetime = 10f;

    void Update()
    {
        foreach (Character c in Character.AllCharacters)
            if (c != null && Vector3.Distance(c.Center, transform.position) <= radius) c.transform.position += Vector3.up * Time.deltaTime;
        if ((lifetime -= Time.deltaTime) <= 0f && PhotonNetwork.IsMasterClient) PhotonNetwork.Destroy(gameObject);
    }
}

/// <summary>A suitcase on the mountain: opening it spills its items.</summary>
public partial class Luggage : MonoBehaviourPun
{
    public int itemCount = 2;
    public bool opened;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Interact(Character character)
    {
        if (opened) return;
        opened = true;
        List<Item> all = ItemDatabase.Instance.Objects;
        for (int i = 0; i < itemCount; i++)
            PhotonNetwork.InstantiateRoomObject(all[UnityEngine.Random.Range(0, all.Count)].name, transform.position + Vector3.up * (i + 1), Quaternion.identity);
    }
}

/// <summary>The ancient statue: using it brings the dead back at its spawn spots.</summary>
public partial class RespawnChest : MonoBehaviourPun
{
    public List<Transform> spawnSpots = new List<Transform>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnItems(List<Transform> spawnSpots)
    {
        int i = 0;
        MapHandler map = Singleton<MapHandler>.Instance;
        foreach (Character c in Character.AllCharacters.ToArray())
        {
            if (c == null || !c.data.dead) continue;
            Vector3 at = spawnSpots != null && spawnSpots.Count > 0 ? spawnSpots[i++ % spawnSpots.Count].position : transform.position;
            c.photonView.RPC("RPCA_ReviveAtPosition", RpcTarget.All, at, true, map != null ? map.currentSegment : 0);
        }
    }
}

/// <summary>The campfire at the end of a segment; lighting it moves the run on to the next segment.</summary>
public partial class Campfire : MonoBehaviourPun
{
    public bool lit;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Light()
    {
        if (lit) return;
        lit = true;
        MapHandler map = Singleton<MapHandler>.Instance;
        if (map != null) map.GoToSegment(map.currentSegment + 1);
    }
}

public static partial class GameStandIn
{
    /// <summary>A new inactive spawnable non-item object (AntiSphere, Beetle, Tornado), or null.</summary>
    internal static GameObject BuildWorldObject(string name, bool prefab)
    {
        Type part = name switch { "AntiSphere" => typeof(AntiSphere), "Beetle" => typeof(Beetle), "Tornado" => typeof(Tornado), _ => null };
        if (part == null) return null;
        var go = new GameObject(prefab ? name : name + "(Clone)");
        go.SetActive(false);
        go.AddComponent<PhotonView>();
        go.AddComponent(part);
        return go;
    }

    /// <summary>PhotonNetwork's prefab hook: a live copy of the item or object of that name.</summary>
    static GameObject Build(string prefabName, Vector3 position, Quaternion rotation)
    {
        if (prefabName == "Character_Scoutmaster" || prefabName == "MushroomZombie")
        {
            Character c = SpawnCharacter(null, position);
            c.gameObject.name = prefabName;
            c.gameObject.AddComponent(prefabName == "MushroomZombie" ? typeof(MushroomZombie) : typeof(Scoutmaster));
            return c.gameObject;
        }
        GameObject go = ItemDatabase.TryGetItem(prefabName, out Item item) ? ItemDatabase.Build(item.itemID).gameObject : BuildWorldObject(prefabName, false);
        if (go == null) return null;
        if (item != null) go.name = prefabName + "(Clone)";
        go.transform.position = position;
        go.transform.rotation = rotation;
        go.SetActive(true);
        return go;
    }

    static T Place<T>(Vector3 position, bool networked = false) where T : Component
    {
        T existing = UnityEngine.Object.FindFirstObjectByType<T>();
        if (existing != null) return existing;
        var go = new GameObject(typeof(T).Name);
        go.transform.position = position;
        if (networked) go.AddComponent<PhotonView>();
        return go.AddComponent<T>();
    }

    /// <summary>Puts the level's singletons into the active scene (once) and hooks prefab spawning.</summary>
    public static void SetUpLevel()
    {
        PhotonNetwork.PrefabFactory = Build;
        if (FontFallbackSwapper.instance == null)
        {
            var persistent = new GameObject("GameHandler");
            persistent.AddComponent<GameHandler>();
            persistent.AddComponent<FontFallbackSwapper>();
            persistent.AddComponent<Customization>();
        }
        Place<MapHandler>(Vector3.zero);
        Place<MountainProgressHandler>(Vector3.zero);
        Place<DayNightManager>(Vector3.zero);
        Place<UIPlayerNames>(Vector3.zero);
        Place<Interaction>(Vector3.zero);
        Place<Campfire>(new Vector3(0f, 0f, 20f), true);
        Place<Luggage>(new Vector3(5f, 0f, 5f), true);
        RespawnChest chest = Place<RespawnChest>(new Vector3(0f, 0f, 30f), true);
        if (chest.spawnSpots.Count == 0)
        {
            var spot = new GameObject("SpawnSpot").transform;
            spot.SetParent(chest.transform, false);
            spot.localPosition = new Vector3(0f, 0f, 2f);
            chest.spawnSpots.Add(spot);
        }
        Place<ScoutmasterSoul>(new Vector3(0f, 100f, 100f), true);
        TornadoSpawner spawner = Place<TornadoSpawner>(new Vector3(0f, 0f, 50f), true);
        if (spawner.transform.Find("TornadoPoints") == null)
        {
            var points = new GameObject("TornadoPoints").transform;
            points.SetParent(spawner.transform, false);
            for (int i = 0; i < 3; i++)
            {
                var p = new GameObject("Point" + i).transform;
                p.SetParent(points, false);
                p.localPosition = new Vector3(i * 10f - 10f, 0f, i * 5f);
            }
        }
    }
}
