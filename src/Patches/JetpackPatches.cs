/*
 * Scales jetpack acceleration and crash tolerance by level and credits XP for distance flown. The
 * Update prefix rescales acceleration from a stored base value. A transpiler swaps the vanilla
 * crash-speed constant for a per-item threshold. The postfix measures how far the holder moved
 * since the last airborne frame, keeping that position on the item's GearItem between frames.
 */
using GameNetcodeStuff;
using HarmonyLib;
using LethalGearLeveling.Core;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(JetpackItem))]
    internal static class JetpackPatches
    {
        /// <summary>
        /// Reads the private jetpackActivated field of a given jetpack.
        /// </summary>
        private static readonly AccessTools.FieldRef<JetpackItem, bool> jetpackActivated =
            AccessTools.FieldRefAccess<JetpackItem, bool>("jetpackActivated");

        [HarmonyPatch("Update")]
        [HarmonyPrefix]
        private static void ApplySpeed(JetpackItem __instance)
        {
            GearItem gear = GearItem.Get(__instance);
            // The first acceleration seen is stored once. Each frame then multiplies that base
            // instead of compounding last frame's scaled value.
            gear.baseJetpackAcceleration ??= __instance.jetpackAcceleration;
            __instance.jetpackAcceleration = gear.baseJetpackAcceleration.Value * GearStats.JetpackSpeed(__instance);
        }

        // the impact speed past which a crash kills
        [HarmonyPatch("Update")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> SaferCrash(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            return VanillaConstants.Scale(instructions, original, AccessTools.Method(typeof(JetpackPatches), nameof(CrashThreshold)), GearStats.VanillaCrashThreshold);
        }

        /// <summary>
        /// Receives the vanilla threshold but ignores it and returns the levelled one outright.
        /// </summary>
        public static float CrashThreshold(float vanilla, JetpackItem jetpack) => GearStats.JetpackCrashThreshold(jetpack);

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void CreditFlight(JetpackItem __instance)
        {
            GearItem gear = GearItem.Get(__instance);

            PlayerControllerB heldBy = __instance.playerHeldBy;
            if (!__instance.IsOwner || heldBy == null || heldBy.isPlayerDead
                || !jetpackActivated(__instance) || heldBy.thisController.isGrounded)
            {
                // Clearing the last position makes the next flight start from its first airborne
                // frame. Distance covered while grounded or idle is never counted.
                gear.lastJetpackPosition = null;
                return;
            }

            Vector3 position = heldBy.transform.position;
            if (gear.lastJetpackPosition != null)
            {
                float distance = Vector3.Distance(position, gear.lastJetpackPosition.Value);
                // At 2 XP per metre, moving 0.3 m in one frame adds 0.6 XP. A jump of 10 m or more
                // in a single frame adds nothing.
                if (distance < 10f) // ignore teleports
                {
                    GearProgress.AddXp(__instance, distance * GearConfig.JetpackXpPerMetre.Value);
                }
            }
            // Stored even after a skipped jump, so measuring resumes from the new spot.
            gear.lastJetpackPosition = position;
        }
    }
}
