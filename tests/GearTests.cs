using LethalGearLeveling.Core;
using UnityEngine;
using Xunit;

namespace LethalGearLeveling.Tests
{
    public class GearTests : RoundTest
    {
        [Fact]
        public void FlashlightEarnsXpInsideTheFacilityAndItsLevelScalesTheBulbOnce()
        {
            FlashlightItem flashlight = Spawn<FlashlightItem>(xp: 450f), laser = Spawn<FlashlightItem>();
            laser.flashlightTypeID = 2;
            foreach (FlashlightItem light in new[] { flashlight, laser })
            {
                light.flashlightBulb = light.gameObject.AddComponent<Light>();
                light.ItemActivate(true);
            }
            Run(1f);
            Assert.Equal(450f, Xp(flashlight));

            Player.isInsideFactory = true;
            Run(2f);
            Assert.Equal(452f, Xp(flashlight), 3);
            Assert.Equal(0f, Xp(laser));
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
            Assert.Equal(48f, door.lockPickTimeLeft);

            Run(48.5f);
            Assert.False(door.isLocked);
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
            Assert.Equal((Player.transform.position.y - height) * 0.2f, Xp(jetpack) - xp, 3);
        }

        [Fact]
        public void KnifeHitsAndKillsEarnXpAndCritsRaiseTheForce()
        {
            KnifeItem knife = Spawn<KnifeItem>();
            EnemyAI enemy = Enemy(2);
            knife.ItemActivate(true);
            Run(0.5f);
            knife.ItemActivate(true);
            Run(0.5f);
            knife.ItemActivate(true);
            Assert.True(enemy.isEnemyDead);
            Assert.Equal(5f + 5f + 25f, Xp(knife));

            KnifeItem sharp = Spawn<KnifeItem>(xp: 5000f); // crit chance 1.125
            EnemyAI tough = Enemy(10);
            sharp.ItemActivate(true);
            Assert.InRange(tough.enemyHP, 7, 8);
        }
    }
}
