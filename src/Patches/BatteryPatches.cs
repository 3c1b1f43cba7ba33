/*
 * Slows battery drain on gear while its owner uses it. The prefix records the charge before
 * GrabbableObject.Update runs, and the postfix gives back part of whatever Update drained.
 */
using HarmonyLib;
using LethalGearLeveling.Core;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(GrabbableObject), "Update")]
    internal static class BatteryPatches
    {
        private static void Prefix(GrabbableObject __instance, out float __state)
        {
            // -1 tells the postfix to skip this frame, as does a battery that was already at
            // exactly zero.
            __state = __instance.IsOwner && __instance.isBeingUsed && __instance.insertedBattery != null
                ? __instance.insertedBattery.charge
                : -1f;
        }

        private static void Postfix(GrabbableObject __instance, float __state)
        {
            if (__state <= 0f || __instance.insertedBattery == null)
            {
                return;
            }

            float drained = __state - __instance.insertedBattery.charge;
            if (drained <= 0f)
            {
                return;
            }

            float multiplier = GearStats.BatteryDrain(__instance);
            if (multiplier < 1f)
            {
                // With 0.8 before, 0.7 after and a multiplier of 0.5, the charge becomes 0.8 - 0.1
                // * 0.5 = 0.75. A multiplier of 1 or more leaves vanilla drain unchanged.
                __instance.insertedBattery.charge = __state - drained * multiplier;
            }
        }
    }
}
