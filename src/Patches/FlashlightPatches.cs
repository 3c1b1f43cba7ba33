/*
 * Runs after every FlashlightItem.Update. It pushes the item's levelled brightness and range onto
 * its bulb, and onto the holder's helmet light when that may be lighting the beam. The owner also
 * earns XP for each second the flashlight is in use inside the factory.
 */
using GameNetcodeStuff;
using HarmonyLib;
using LethalGearLeveling.Core;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(FlashlightItem))]
    internal static class FlashlightPatches
    {
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void ApplyStats(FlashlightItem __instance)
        {
            if (GearTypes.Get(__instance) != GearType.Flashlight)
            {
                return;
            }

            float intensity = GearStats.FlashlightBrightness(__instance);
            float range = GearStats.FlashlightLightSize(__instance);
            if (__instance.flashlightBulb != null)
            {
                FlashlightLights.Apply(__instance.flashlightBulb, intensity, range);
            }

            // while held, the player's helmet light may be driving the beam instead
            PlayerControllerB heldBy = __instance.playerHeldBy;
            // On non-owner clients the helmet light is updated whenever the item is in use,
            // whatever usingPlayerHelmetLight says.
            if (heldBy != null && heldBy.helmetLight != null && __instance.isBeingUsed
                && (__instance.usingPlayerHelmetLight || !__instance.IsOwner))
            {
                FlashlightLights.Apply(heldBy.helmetLight, intensity, range);
            }

            if (__instance.IsOwner && __instance.isBeingUsed && heldBy != null && heldBy.isInsideFactory)
            {
                // Multiplying by frame time makes the rate per second regardless of frame rate.
                // For example, 2 XP per second over a 0.05 s frame adds 0.1.
                GearProgress.AddXp(__instance, Time.deltaTime * GearConfig.FlashlightXpPerSecond.Value);
            }
        }
    }
}
