/*
 * Makes levelled lock pickers work faster and credits XP for each door they open. After
 * PlaceOnDoor, the remaining pick time is capped by the door's maximum divided by the speed stat.
 * Before FinishPickingLock, the server adds a fixed XP amount while the picker is still marked as
 * picking.
 */
using GameNetcodeStuff;
using HarmonyLib;
using LethalGearLeveling.Core;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(LockPicker))]
    internal static class LockPickerPatches
    {
        [HarmonyPatch("PlaceOnDoor")]
        [HarmonyPostfix]
        private static void ShortenPickTime(LockPicker __instance, DoorLock doorScript)
        {
            if (doorScript == null || __instance.currentlyPickingDoor != doorScript)
            {
                return;
            }

            // keep whichever of the current and the scaled time would pick faster
            float maxTime = doorScript.maxTimeLeft / GearStats.LockPickerSpeed(__instance);
            // With maxTimeLeft 30 and speed 1.5 the cap is 20 s. A remaining time already under 20
            // s stays as it is.
            doorScript.lockPickTimeLeft = Mathf.Min(doorScript.lockPickTimeLeft, maxTime);
        }

        [HarmonyPatch("FinishPickingLock")]
        [HarmonyPrefix]
        private static void CreditUnlock(LockPicker __instance)
        {
            if (__instance.IsServer && __instance.isPickingLock)
            {
                GearProgress.AddXp(__instance, GearConfig.LockPickerXpPerDoor.Value);
            }
        }
    }
}
