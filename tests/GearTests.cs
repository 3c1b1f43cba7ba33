/*
 * Plays each gear type through the game's own methods and checks the XP it earns alongside the
 * levelled stat the player sees. The expected numbers follow the default GearConfig per-level
 * values and XP rates, traced through GearStats. A test that changes the config sets the values
 * its expectations rely on.
 */
using LethalGearLeveling.Core;
using UnityEngine;
using Xunit;

namespace LethalGearLeveling.Tests;

public class GearTests : RoundTest
{
    [Fact]
    public void FlashlightEarnsXpInsideTheFacilityAndItsLevelScalesTheBulbOnce()
    {
        // The first flashlight starts at level 4; the second gets flashlight type 2 and so falls
        // under GearType.None.
        FlashlightItem flashlight = Spawn<FlashlightItem>(xp: 450f), laser = Spawn<FlashlightItem>();
        laser.flashlightTypeID = 2;
        foreach (FlashlightItem light in new[] { flashlight, laser })
        {
            light.flashlightBulb = light.gameObject.AddComponent<Light>();
            light.ItemActivate(true);
        }
        // The holder is not yet inside the facility, so this second earns nothing.
        Run(1f);
        Assert.Equal(450f, Xp(flashlight));

        Player.isInsideFactory = true;
        Run(2f);
        // Two seconds inside earn 2 XP; the laser pointer earns nothing because GearTypes gives it
        // no gear type.
        Assert.Equal(452f, Xp(flashlight), 3);
        Assert.Equal(0f, Xp(laser));
        // At level 4 brightness is 1 + 3 × 0.075 = 1.225. One size factor scales both range and
        // spot angle. Seconds of per-frame applying leave each value scaled once, because
        // FlashlightLights keeps the first values it saw. The laser keeps its vanilla intensity.
        Assert.Equal(new[] { 1.225f, 11.5f, 34.5f, 1f }, new[]
        {
            flashlight.flashlightBulb.intensity, flashlight.flashlightBulb.range, flashlight.flashlightBulb.spotAngle,
            laser.flashlightBulb.intensity
        });
    }

    [Fact]
    public void LockpickerEarnsXpPerDoorAndPicksFaster()
    {
        LockPicker lockpicker = Spawn<LockPicker>(xp: 250f, held: false);
        DoorLock door = new GameObject("Door").AddComponent<DoorLock>();
        lockpicker.PlaceOnDoor(door, true);
        // At 250 XP the levelled speed shortens the pick to 48 s.
        Assert.Equal(48f, door.lockPickTimeLeft);

        Run(48.5f);
        Assert.False(door.isLocked);
        // The opened door adds 50 XP.
        Assert.Equal(300f, Xp(lockpicker));
    }

    [Fact]
    public void JetpackThrustScalesWithLevelAndFlightEarnsXp()
    {
        JetpackItem jetpack = Spawn<JetpackItem>(xp: 1150f);
        jetpack.ItemActivate(true, true);
        Run(1f);
        float height = Player.transform.position.y, xp = Xp(jetpack);
        Run(1f);

        Assert.Equal(12.5f, jetpack.jetpackAcceleration);
        // Flight earns 0.2 XP per metre the holder rose during the second second.
        Assert.Equal((Player.transform.position.y - height) * 0.2f, Xp(jetpack) - xp, 3);
    }

    [Fact]
    public void KnifeHitsAndKillsEarnXp()
    {
        KnifeItem knife = Spawn<KnifeItem>();
        // With a force of 1, each stab takes 1 of the 2 HP. The second stab adds the 25 kill bonus
        // to its own 5 XP. The third hits a dead enemy and earns nothing.
        EnemyAI enemy = Enemy(2);
        knife.ItemActivate(true);
        Run(0.5f);
        knife.ItemActivate(true);
        Run(0.5f);
        knife.ItemActivate(true);
        Assert.True(enemy.isEnemyDead);
        Assert.Equal(5f + 5f + 25f, Xp(knife));
    }

    [Fact]
    public void ShovelSwingsFasterReachesFartherAndEarnsXpForHitsAndKills()
    {
        Shovel level1 = Spawn<Shovel>();
        // The enemy stands at 1.7 m, past the vanilla 1.5 m reach, so the level-1 swing misses.
        EnemyAI enemy = Enemy(4, 1.7f);
        level1.ItemActivate(true);
        Run(1f);
        Assert.Equal(4, enemy.enemyHP);

        Shovel shovel = Spawn<Shovel>(xp: 3500f); // level 9: 2.1 m, 1.4x, one crit
        shovel.ItemActivate(true);
        Run(0.4f);
        // The crit makes the swing take 2 HP.
        Assert.Equal(2, enemy.enemyHP);
        Run(0.4f);
        shovel.ItemActivate(true);
        Run(0.4f);
        Assert.True(enemy.isEnemyDead);
        // Two hits earn 10 XP each, and the killing hit adds 25.
        Assert.Equal(3500f + 10f + 10f + 25f, Xp(shovel));
    }

    [Fact]
    public void LevelledKnifeCritsStabsInsideTheVanillaIntervalAndReachesFarther()
    {
        KnifeItem knife = Spawn<KnifeItem>(xp: 3500f); // one crit, 0.31 s, 1.15 m
        EnemyAI enemy = Enemy(10, 1f);
        knife.ItemActivate(true);
        Run(0.4f);
        knife.ItemActivate(true);
        // Both stabs crit for 2 damage each, and the second lands 0.4 s after the first.
        Assert.Equal(10 - 2 * 2, enemy.enemyHP);
    }

    [Fact]
    public void ShotgunHitsHarderAndFartherReloadsFasterAndKeepsShellsByChance()
    {
        // With 0.25 per level, level 5 deals 1 + 4 × 0.25 = 2x damage; a save chance of 0 keeps
        // the shell count predictable.
        GearConfig.ShotgunDamagePerLevel.Value = 0.25f;
        GearConfig.ShotgunAmmoSavePerLevel.Value = 0f;
        ShotgunItem level1 = Spawn<ShotgunItem>(), shotgun = Spawn<ShotgunItem>(xp: 750f); // level 5: 2x damage, 1.2x range and reload
        EnemyAI near = Enemy(17, 4f), far = Enemy(20, 17f);
        level1.ShootGun(Vector3.zero, Vector3.zero);
        // The level-1 shot takes 3 HP from the near enemy and does not reach the one at 17 m.
        Assert.Equal(new[] { 14, 20 }, new[] { near.enemyHP, far.enemyHP });
        shotgun.ShootGun(Vector3.zero, Vector3.zero);
        shotgun.ShootGun(Vector3.zero, Vector3.zero);
        // Two shots at double damage take the near enemy from 14 down through 2 to -6; the 1.2x
        // range lets both reach the far one, taking 8 HP.
        Assert.Equal(new[] { -6, 12 }, new[] { near.enemyHP, far.enemyHP });

        shotgun.gunAnimator = shotgun.gameObject.AddComponent<Animator>();
        shotgun.gunAnimator.speed = 1.1f; // another mod's
        level1.StartReloadGun();
        shotgun.StartReloadGun();
        Run(2.3f);
        Assert.Equal(new[] { true, false }, new[] { level1.isReloading, shotgun.isReloading });
        shotgun.StartReloadGun();
        // The reload speed multiplies whatever speed the animator already has, so the other mod's
        // 1.1 becomes 1.1 × 1.2.
        Assert.Equal(1.1f * 1.2f, shotgun.gunAnimator.speed, 4);

        GearConfig.ShotgunAmmoSavePerLevel.Value = 1f;
        shotgun.ShootGun(Vector3.zero, Vector3.zero);
        // With a save chance of 4 × 1, every shot is free, so the loaded shell stays.
        Assert.Equal(1, shotgun.shellsLoaded);
        Assert.Equal(new[] { 20f + 10f, 750f + 4 * 20f + 25f + 10f + 20f + 10f }, new[] { Xp(level1), Xp(shotgun) });
    }

    [Fact]
    public void ZapGunEarnsXpWhileZappingLocksOnFartherAndStunsLonger()
    {
        EnemyAI enemy = Enemy(3, 14f);
        enemy.gameObject.AddComponent<EnemyAICollisionDetect>().mainScript = enemy;
        Frame.Step();
        PatcherTool level1 = Spawn<PatcherTool>(), zapGun = Spawn<PatcherTool>(xp: 750f); // level 5: 15.6 m, 1.4x, 2x stun
        level1.ItemActivate(true, true);
        zapGun.ItemActivate(true, true);
        // The enemy is 14 m away: out of level-1 range, but inside the levelled 15.6 m.
        Assert.Equal(new[] { false, true }, new[] { level1.isShocking, zapGun.isShocking });
        Assert.Equal(0.5f, enemy.stunNormalizedTimer);

        Run(1f);
        Assert.Equal(1f / 8f / 1.4f, zapGun.timeSpentShocking, 3);
        // One second of zapping earns 3 XP.
        Assert.Equal(750f + 3f, Xp(zapGun), 3);
    }

    [Fact]
    public void WalkieTalkieEarnsXpWhileItsHolderTalksEvenInTheShip()
    {
        WalkieTalkie walkie = Spawn<WalkieTalkie>();
        walkie.ItemActivate(true);
        Player.isInHangarShipRoom = Player.speakingToWalkieTalkie = true;
        Run(1f);
        // Talking earns 2 XP per second even inside the ship, where other gameplay XP does not
        // count.
        Assert.Equal(2f, Xp(walkie), 3);
    }

    [Fact]
    public void JetpackCrashKillsAtLevelOneButNotWithItsSafetyBonus()
    {
        foreach (float xp in new[] { 0f, 5000f })
        {
            JetpackItem jetpack = Spawn<JetpackItem>(xp);
            Player.transform.position = new Vector3(0f, 200f, 0f); // falls to the ground at 62 m/s
            Player.isPlayerDead = false;
            Run(7f);
            // Only the level-1 jetpack kills its holder; at level 10 the safety bonus lifts the
            // crash threshold above the landing speed.
            Assert.Equal(xp == 0f, Player.isPlayerDead);
            // Destroying the jetpack leaves the next pass with a single jetpack.
            Object.Destroy(jetpack.gameObject);
        }
    }
}
