using System.Linq;
using LethalGearLeveling.Core;
using UnityEngine;
using Xunit;

namespace LethalGearLeveling.Tests
{
    public class SessionTests : RoundTest
    {
        [Fact]
        public void EndOfDayXpGoesToGearThatLeftTheShipScaledByTheLootBroughtBack()
        {
            RoundManager.Instance.totalScrapValueInLevel = 400f;
            RoundManager.Instance.scrapCollectedInLevel = 100;
            WalkieTalkie tripper = Spawn<WalkieTalkie>(held: false), stayer = Spawn<WalkieTalkie>(held: false);
            stayer.isInShipRoom = true;
            Run(1.1f);
            tripper.isInShipRoom = true;

            RoundManager.Instance.DespawnPropsAtEndOfRound();
            Assert.Equal(new[] { 12.5f, 0f }, new[] { Xp(tripper), Xp(stayer) });

            GearConfig.EndOfDayXpScales.Value = false;
            GearConfig.EndOfDayXpRequiresTrip.Value = false;
            RoundManager.Instance.DespawnPropsAtEndOfRound();
            Round.currentLevel.planetHasTime = false; // the Company
            RoundManager.Instance.DespawnPropsAtEndOfRound();
            Assert.Equal(new[] { 62.5f, 50f }, new[] { Xp(tripper), Xp(stayer) });
        }

        [Fact]
        public void XpAndTheRadarBoostersNameSurviveASaveAndALoadWithoutATip()
        {
            Round.allItemsList.itemsList.AddRange(new[] { Prefab<FlashlightItem>(), Prefab<RadarBoosterItem>(saves: true) });
            Round.Awake();
            Spawn<FlashlightItem>(xp: 300f).isInShipRoom = true;
            RadarBoosterItem booster = Spawn<RadarBoosterItem>(xp: 120f);
            booster.isInShipRoom = true;
            booster.LoadItemSaveData(7);
            GameNetworkManager.Instance.SaveItemsInShip();

            Load();
            Assert.Equal(300f, Xp(UnityEngine.Object.FindObjectsByType<FlashlightItem>(FindObjectsSortMode.None).Single()));
            Assert.Equal(7 | 120 << 12, UnityEngine.Object.FindObjectsByType<RadarBoosterItem>(FindObjectsSortMode.None).Single().GetItemDataToSave());
            Assert.Empty(HUDManager.Instance.tipsShown);
        }

        [Fact]
        public void ASaveWrittenBeforeTheFlagsLoadsEachIntOntoItsOwnItem()
        {
            Round.allItemsList.itemsList.AddRange(new[] { Prefab<FlashlightItem>(), Prefab<RadarBoosterItem>(saves: true) });
            Round.Awake();
            string save = GameNetworkManager.Instance.currentSaveFileName;
            ES3.Save("shipGrabbableItemIDs", new[] { 0, 1 }, save);
            ES3.Save("shipItemSaveData", new[] { 5 }, save);

            Load();
            Assert.Equal(0f, Xp(UnityEngine.Object.FindObjectsByType<FlashlightItem>(FindObjectsSortMode.None).Single()));
            Assert.Equal(5, UnityEngine.Object.FindObjectsByType<RadarBoosterItem>(FindObjectsSortMode.None).Single().GetItemDataToSave());
            Assert.True(Round.allItemsList.itemsList[0].saveItemVariable);
        }

        private void Load()
        {
            foreach (GrabbableObject item in UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None))
                UnityEngine.Object.Destroy(item.gameObject);
            Round.LoadShipGrabbableItems();
        }

        [Fact]
        public void RadarBoosterEarnsXpWhileOnAndItsFlashStunsLongerAndWider()
        {
            RadarBoosterItem booster = Spawn<RadarBoosterItem>(xp: 1700f, held: false); // level 7
            EnemyAI near = Enemy(3), far = Enemy(3, 15f);
            booster.ItemActivate(true);
            Run(6f);
            booster.Flash();

            Assert.Equal(1700f + 1f + 2 * 15f, Xp(booster), 2);
            Assert.Equal(new[] { 1.75f * 1.6f, 1.75f * 1.6f }, new[] { near.stunNormalizedTimer, far.stunNormalizedTimer });
        }

        [Fact]
        public void FlashXpSkipsRecentDeadUnstunnableAndInvincibleEnemiesAndGrenadesKeepTheirRadius()
        {
            RadarBoosterItem booster = Spawn<RadarBoosterItem>(held: false);
            EnemyAI enemy = Enemy(3), dead = Enemy(3), calm = Enemy(3), invincible = Enemy(3), far = Enemy(3, 12.5f);
            Frame.Step();
            dead.isEnemyDead = true;
            calm.enemyType = new EnemyType { canBeStunned = false };
            invincible.postStunInvincibilityTimer = 100f;
            booster.Flash();
            Assert.Equal(15f, Xp(booster));

            Run(3f);
            booster.Flash();
            Assert.Equal(15f, Xp(booster));
            Run(8f);
            booster.Flash();
            Assert.Equal(30f, Xp(booster));

            StunGrenadeItem.StunExplosion(Vector3.zero, 1f);
            Assert.True(far.stunNormalizedTimer < 0f);
        }
    }
}
