// HostApi, the plug-in's host-side calls into the game, as its callers use it. A class's timed
// status change and the Programmer's wrap are C1's and C30's tests (ClassTests1/4).
using System.Linq;
using System.Reflection;
using Photon.Pun;
using RollOfTheScout;
using UnityEngine;
using Xunit;
using static TestHost;
using ST = CharacterAfflictions.STATUSTYPE;

public class HostApiTests
{

    [Fact]
    public void I4_ItemsLandInFirstEmptySlotThenAtFeet()
    {
        Host host = TestHost.Load("Host").OnlyClass("Necromancer");
        ModConfig.Necromancer.BookCount.Value = 3;
        host.EnterLevel();
        Character c = host.Characters[0];
        ItemDatabase.TryGetItem("RopeSpool", out Item rope);
        c.player.itemSlots[0].prefab = rope;
        host.Frames(2);
        Assert.Equal(new[] { "RopeSpool", "BookOfBones", "BookOfBones" }, c.player.itemSlots.Select(s => s.ToString()));
        Item atFeet = Object.FindObjectsByType<Item>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Single(i => i.gameObject.name == "BookOfBones(Clone)");
        Assert.Equal(c.Center, atFeet.transform.position);
    }

    [Fact]
    public void I4_Rules_Scale_Clamp_Petrify_Radius_StableIdAcrossRejoin()
    {
        Host host = TestHost.Load();
        ModConfig.Perk.Enabled.Value = false;
        host.EnterLevel().Frames(2);
        Character a = host.Characters[0], bea = host.Characters[1];

        // 0..1 scale, signed deltas, clamped at both ends; petrify as whole percent.
        a.refs.afflictions.SetStatus(ST.Hunger, 0f);
        HostApi.ApplyStatus(a, ST.Hunger, 0.025f);
        Assert.Equal(0.025f, HostApi.GetStatus(a, ST.Hunger), 4);
        HostApi.ApplyStatus(a, ST.Hunger, 2f);
        Assert.Equal(1f, Status(a, ST.Hunger));
        HostApi.ApplyStatus(a, ST.Hunger, -5f);
        Assert.Equal(0f, Status(a, ST.Hunger));
        HostApi.SetPetrify(a, 150);
        Assert.Equal(100, HostApi.GetPetrify(a));
        HostApi.SetPetrify(a, 70);
        Assert.Equal(0.7f, Status(a, ST.Petrify), 3);
        HostApi.ApplyStatusPair(a, ST.Injury, 0.3f, ST.Curse, 0.2f);
        HostApi.ClearNegativeStatuses(a, true, false);
        Assert.Equal(0f, Status(a, ST.Injury));
        Assert.Equal(0f, Status(a, ST.Petrify));
        Assert.True(Status(a, ST.Curse) >= 0.2f);

        // Radius: the caller and those within it (characters stand 2 m apart).
        Assert.Equal(new[] { a, bea }, HostApi.GetCharactersInRadius(a.Center, 2.5f));

        // Stable id: a player who leaves and comes back (same account) gets the same id and class;
        // another holder still present keeps an id from being taken.
        var ledger = (ClassLedger)typeof(HostClassManager).GetField("_ledger", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(HostClassManager.Instance);
        string id = ledger.IdOf(bea);
        ClassType cls = HostClassManager.Instance.GetClassOf(bea);
        Assert.NotEqual(ClassType.None, cls);
        Photon.Realtime.Player old = bea.photonView.Owner;
        PhotonStandIn.RemovePlayer(old);
        Object.Destroy(bea.gameObject);
        host.Frames(5);
        Photon.Realtime.Player back = PhotonStandIn.AddPlayer("Bea");
        back.UserId = old.UserId;
        Character bea2 = GameStandIn.SpawnCharacter(back, new Vector3(4f, 0f, 0f));
        host.Frames(5);
        Assert.Equal(id, ledger.IdOf(bea2));
        Assert.Equal(cls, HostClassManager.Instance.GetClassOf(bea2));
        Photon.Realtime.Player twin = PhotonStandIn.AddPlayer("Twin");
        twin.UserId = old.UserId;
        Assert.Equal("n:Twin", ledger.IdOf(GameStandIn.SpawnCharacter(twin, new Vector3(8f, 0f, 0f))));
    }
}
