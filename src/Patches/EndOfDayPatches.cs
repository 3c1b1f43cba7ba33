/*
 * Grants an end-of-day experience bonus to gear. TrackGearOutsideShip sets a per-item flag while
 * gear is on the moon outside the ship. After RoundManager.DespawnPropsAtEndOfRound, the server
 * works out one base amount for the day. It then walks each object with a gear type, reads and
 * clears its flag, and passes the base amount to GearProgress.ServerAddXp. When trip-gating is on,
 * it awards the bonus only to items whose flag was set.
 */
using HarmonyLib;
using LethalGearLeveling.Core;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch]
    internal static class EndOfDayPatches
    {
        /// <summary>
        /// Marks gear that's currently on the moon but not back in the ship as having left the ship today,
        /// for the end-of-day bonus.
        /// </summary>
        public static void TrackGearOutsideShip()
        {
            if (!GearProgress.IsOnMoon())
            {
                return;
            }

            foreach (GrabbableObject item in UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None))
            {
                if (item.IsSpawned && GearTypes.Get(item) != GearType.None && !GearProgress.IsInShip(item))
                {
                    GearItem.Get(item).leftShipToday = true;
                }
            }
        }

        [HarmonyPatch(typeof(RoundManager), nameof(RoundManager.DespawnPropsAtEndOfRound))]
        [HarmonyPostfix]
        private static void AwardEndOfDayXp(RoundManager __instance)
        {
            if (!__instance.IsServer)
            {
                return;
            }

            float baseXp = 0f;
            StartOfRound startOfRound = StartOfRound.Instance;
            // Base XP stays 0 on moons without a day clock or when the bonus is off. The loop
            // below still runs so that every flag is reset.
            if (GearConfig.EndOfDayXpEnabled.Value && startOfRound != null && startOfRound.currentLevel != null && startOfRound.currentLevel.planetHasTime)
            {
                baseXp = GearConfig.EndOfDayXp.Value * GearConfig.XpMultiplier.Value;
                if (GearConfig.EndOfDayXpScales.Value && __instance.totalScrapValueInLevel > 0f)
                {
                    // With 300 of 1200 scrap value collected, a base of 100 becomes 25. The clamp
                    // keeps the ratio at 1 even if more is collected than the level total.
                    baseXp *= Mathf.Clamp01(__instance.scrapCollectedInLevel / __instance.totalScrapValueInLevel);
                }
            }

            // only gear that never left the ship is exempt when trip-gating is on
            foreach (GrabbableObject item in UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None))
            {
                if (GearTypes.Get(item) == GearType.None)
                {
                    continue;
                }
                GearItem gear = item.GetComponent<GearItem>();
                // The flag is read before it is cleared, so this award still sees today's trip.
                bool leftShip = gear != null && gear.leftShipToday;

                if (gear != null)
                {
                    // today's trip is over; the next one is judged separately
                    gear.leftShipToday = false;
                }

                // Despawned or deactivated gear has already had its flag cleared above. It only
                // misses the award.
                if (baseXp <= 0f || !item.IsSpawned || item.deactivated)
                {
                    continue;
                }

                if (GearConfig.EndOfDayXpRequiresTrip.Value && !leftShip)
                {
                    continue;
                }

                GearProgress.ServerAddXp(item.NetworkObjectId, baseXp, true);
            }
        }
    }
}
