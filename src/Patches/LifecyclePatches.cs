/*
 * Adds a GearRunner component to the StartOfRound object when it starts; the null check stops a
 * repeated Start from adding a second one.
 */
using HarmonyLib;
using LethalGearLeveling.Core;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(StartOfRound))]
    internal static class LifecyclePatches
    {
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        private static void AddRunner(StartOfRound __instance)
        {
            if (__instance.GetComponent<GearRunner>() == null)
            {
                __instance.gameObject.AddComponent<GearRunner>();
            }
        }
    }
}
