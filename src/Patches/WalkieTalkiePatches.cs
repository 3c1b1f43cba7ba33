/*
 * Gives a walkie-talkie XP each second its holder talks into it while it is on.
 */
using GameNetcodeStuff;
using HarmonyLib;
using LethalGearLeveling.Core;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(WalkieTalkie), "Update")]
    internal static class WalkieTalkiePatches
    {
        // while it's on and its holder talks into it
        private static void Postfix(WalkieTalkie __instance)
        {
            PlayerControllerB heldBy = __instance.playerHeldBy;
            // Only the owner credits it, so each second counts once.
            if (__instance.IsOwner && __instance.isBeingUsed && heldBy != null && heldBy.speakingToWalkieTalkie)
            {
                // Scaled by frame time, so XP per second is the same at any frame rate.
                GearProgress.AddXp(__instance, Time.deltaTime * GearConfig.WalkieTalkieXpPerSecond.Value);
            }
        }
    }
}
