/*
 * Tests the parts of a session around the items themselves. It covers end-of-day XP and how XP is
 * packed into ship save data. It also checks that saves written before the item flags still load.
 * Further tests cover the radar booster's flash and a client's XP travelling to the host. The last
 * two cover the HUD and the debug keys. Several tests set up the game's item list, save files or
 * network clients before acting, then read the results back through GearProgress.
 */
using System.Linq;
using LethalGearLeveling.Core;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

namespace LethalGearLeveling.Tests;

public class SessionTests : RoundTest
{
    [Fact]
    public void EndOfDayXpGoesToGearThatLeftTheShipScaledByTheLootBroughtBack()
    {
        // 100 of 400 scrap value brought back makes a 0.25 loot ratio.
        RoundManager.Instance.totalScrapValueInLevel = 400f;
        RoundManager.Instance.scrapCollectedInLevel = 100;
        WalkieTalkie tripper = Spawn<WalkieTalkie>(held: false), stayer = Spawn<WalkieTalkie>(held: false);
        stayer.isInShipRoom = true;
        // The tripper spends this time outside the ship room, which counts as having left it, and
        // then comes back.
        Run(1.1f);
        tripper.isInShipRoom = true;

        RoundManager.Instance.DespawnPropsAtEndOfRound();
        // The tripper gets 50 × 0.25 = 12.5; the stayer never left, so it gets 0.
        Assert.Equal(new[] { 12.5f, 0f }, new[] { Xp(tripper), Xp(stayer) });

        GearConfig.EndOfDayXpScales.Value = false;
        GearConfig.EndOfDayXpRequiresTrip.Value = false;
        RoundManager.Instance.DespawnPropsAtEndOfRound();
        Round.currentLevel.planetHasTime = false; // the Company
        RoundManager.Instance.DespawnPropsAtEndOfRound();
        // With scaling and the trip rule off, both get the full 50. The Company day adds nothing,
        // so the tripper ends at 12.5 + 50 = 62.5.
        Assert.Equal(new[] { 62.5f, 50f }, new[] { Xp(tripper), Xp(stayer) });
    }

    [Fact]
    public void XpAndTheRadarBoostersNameSurviveASaveAndALoadWithoutATip()
    {
        ListItems();
        Spawn<FlashlightItem>(xp: 300f).isInShipRoom = true;
        RadarBoosterItem booster = Spawn<RadarBoosterItem>(xp: 120f);
        booster.isInShipRoom = true;
        // This gives the booster a vanilla save value of its own, 7, to be packed alongside its
        // XP.
        booster.LoadItemSaveData(7);
        GameNetworkManager.Instance.SaveItemsInShip();

        (FlashlightItem flashlight, RadarBoosterItem loaded) = Load();
        Assert.Equal(300f, Xp(flashlight));
        // The saved int keeps the booster's own 7 in the low 12 bits and its 120 XP above them.
        Assert.Equal(7 | 120 << 12, loaded.GetItemDataToSave());
        // Restoring XP on load must not show level-up tips.
        Assert.Empty(HUDManager.Instance.tipsShown);
    }

    [Fact]
    public void ASaveWrittenBeforeTheFlagsLoadsEachIntOntoItsOwnItem()
    {
        ListItems();
        // Two items but only one save int, as written before the flags: the single int belongs to
        // the booster.
        ES3.Save("shipGrabbableItemIDs", new[] { 0, 1 }, GameNetworkManager.Instance.currentSaveFileName);
        ES3.Save("shipItemSaveData", new[] { 5 }, GameNetworkManager.Instance.currentSaveFileName);

        (FlashlightItem flashlight, RadarBoosterItem booster) = Load();
        Assert.Equal(0f, Xp(flashlight));
        Assert.Equal(5, booster.GetItemDataToSave());
        // StartOfRound.Awake has flagged the flashlight prefab so that its XP can be saved.
        Assert.True(Round.allItemsList.itemsList[0].saveItemVariable);
    }

    // the game's item list, flagged when StartOfRound wakes
    private void ListItems()
    {
        // Only the booster prefab saves a value on its own.
        Round.allItemsList.itemsList.AddRange(new[] { Prefab<FlashlightItem>(), Prefab<RadarBoosterItem>(saves: true) });
        Round.Awake();
    }

    private (FlashlightItem, RadarBoosterItem) Load()
    {
        // Removing every item lets the load create exactly one of each type.
        foreach (GrabbableObject item in Object.FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None))
            Object.Destroy(item.gameObject);
        Round.LoadShipGrabbableItems();
        return (Object.FindObjectsByType<FlashlightItem>(FindObjectsSortMode.None).Single(),
            Object.FindObjectsByType<RadarBoosterItem>(FindObjectsSortMode.None).Single());
    }

    [Fact]
    public void RadarBoosterEarnsXpWhileOnAndItsFlashStunsLongerAndWider()
    {
        // At 1700 XP the booster is level 7, so flash bonuses are 1 + 6 × 0.1 = 1.6.
        RadarBoosterItem booster = Spawn<RadarBoosterItem>(xp: 1700f, held: false); // level 7
        EnemyAI near = Enemy(3), far = Enemy(3, 15f);
        booster.ItemActivate(true);
        Run(6f);
        booster.Flash();

        // Six seconds switched on earn 1 XP, and each of the two stunned enemies earns 15.
        Assert.Equal(1700f + 1f + 2 * 15f, Xp(booster), 2);
        // The wider radius reaches the enemy at 15 m, and both stuns last 1.6 times as long.
        Assert.Equal(new[] { 1.75f * 1.6f, 1.75f * 1.6f }, new[] { near.stunNormalizedTimer, far.stunNormalizedTimer });
    }

    [Fact]
    public void FlashXpSkipsRecentDeadUnstunnableAndInvincibleEnemiesAndGrenadesKeepTheirRadius()
    {
        RadarBoosterItem booster = Spawn<RadarBoosterItem>(held: false);
        // Only `enemy` earns its 15 XP: the others are dead, unstunnable, invincible, or at 12.5
        // m, outside a level-1 flash.
        EnemyAI enemy = Enemy(3), dead = Enemy(3), calm = Enemy(3), invincible = Enemy(3), far = Enemy(3, 12.5f);
        Frame.Step();
        dead.isEnemyDead = true;
        calm.enemyType = new EnemyType { canBeStunned = false };
        invincible.postStunInvincibilityTimer = 100f;
        booster.Flash();
        Assert.Equal(15f, Xp(booster));

        Run(3f);
        booster.Flash();
        // Three seconds later the same enemy counts as recently flashed and earns nothing.
        Assert.Equal(15f, Xp(booster));
        Run(8f);
        booster.Flash();
        // Eight more seconds make it count again.
        Assert.Equal(30f, Xp(booster));

        StunGrenadeItem.StunExplosion(Vector3.zero, 1f);
        // The grenade's 1 m blast does not stun the enemy at 12.5 m, so the levelled flash radius
        // does not carry over to grenades.
        Assert.True(far.stunNormalizedTimer < 0f);
    }

    [Fact]
    public void AClientsXpReachesTheHostWhoseTotalComesBackWithOneTipPerLevelUp()
    {
        // Client 1 owns the lockpicker, so its XP is sent to the host and the stored total stays
        // at 90 until the host handles it.
        NetworkManager.Singleton.ConnectClient(1);
        LockPicker lockpicker = Spawn<LockPicker>(xp: 90f, held: false);
        lockpicker.NetworkObject.OwnerClientId = NetworkManager.Singleton.LocalClientId = 1;
        GearProgress.AddXp(lockpicker, 20f);
        Assert.Equal(90f, GearProgress.StoredXp(lockpicker.NetworkObjectId));

        Run(0.6f);
        NetworkManager.Singleton.LocalClientId = 0;
        Assert.Equal(110f, GearProgress.StoredXp(lockpicker.NetworkObjectId));
        // The host's 110 crosses the 100 threshold, and a single tip is shown for level 2.
        Assert.Equal(new[] { "LockPicker levelled up!: Now Lv 2 (Normal)" }, HUDManager.Instance.tipsShown);
    }

    [Fact]
    public void HudShowsTheHeldGearsLevelXpShellsAndStats()
    {
        // A shell in another slot shows up as the spare.
        Player.ItemSlots[1] = Spawn<GunAmmo>(held: false);
        Spawn<ShotgunItem>(xp: 300f);
        Frame.Step();
        // At level 3 there are 2 levels of bonus, so 0.1 per level shows as +20% damage.
        Assert.Equal(new[]
        {
            "ShotgunItem", "Lv 3 Green", "300 / 450 XP", "[bar 50]", "Shells 2/2, 1 spare",
            "Damage +20%, Range +10%", "Reload +10%, Free shot 10%"
        }, GUI.drawn);

        GearConfig.ShowStats.Value = false;
        Frame.Step();
        // With stats hidden, only the five lines above the stats remain.
        Assert.Equal(5, GUI.drawn.Count);
        GearConfig.ShowHud.Value = false;
        Frame.Step();
        Assert.Empty(GUI.drawn);
    }

    [Fact]
    public void DebugKeysSetTheHeldItemsLevelOnTheHostOnly()
    {
        KnifeItem knife = Spawn<KnifeItem>(xp: 300f);
        Round.inShipPhase = true;
        int Press(KeyControl key)
        {
            key.Press();
            Frame.Step();
            return GearLevels.GetLevel(Xp(knife));
        }

        // While the debug keys are off, Page Up leaves the knife at level 3.
        Assert.Equal(3, Press(Keyboard.current.pageUpKey));
        GearConfig.DebugXpKeys.Value = true;
        // Page Up adds a level, Page Down removes one, and Home jumps to level 10.
        Assert.Equal(new[] { 4, 3, 10 }, new[] { Press(Keyboard.current.pageUpKey), Press(Keyboard.current.pageDownKey), Press(Keyboard.current.homeKey) });
        NetworkManager.Singleton.LocalClientId = 1;
        // On a client the keys do nothing.
        Assert.Equal(10, Press(Keyboard.current.pageDownKey));
    }
}
