/*
 * Harmony patches on PatcherTool. An Update postfix gives the owner XP per second while it shocks
 * an enemy. Three transpilers pass vanilla constants (the lock-on range, the divisor of the beam's
 * difficulty growth and the stun seconds) through the Scale methods, which multiply them by
 * GearStats values.
 */
using GameNetcodeStuff;
using HarmonyLib;
using LethalGearLeveling.Core;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(PatcherTool))]
    internal static class ZapGunPatches
    {
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void CreditZapping(PatcherTool __instance)
        {
            // Only targets that are enemy colliders earn XP, and only the owner credits them.
            if (__instance.IsOwner && __instance.isShocking && __instance.shockedTargetScript is EnemyAICollisionDetect)
            {
                GearProgress.AddXp(__instance, Time.deltaTime * GearConfig.ZapGunXpPerSecond.Value);
            }
        }

        // how far the gun locks on to and holds a target
        [HarmonyPatch(nameof(PatcherTool.GunMeetsConditionsToShock))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> LongerRange(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            // 13 is the vanilla range, and each load of it goes through ScaleRange.
            return VanillaConstants.Scale(instructions, original, AccessTools.Method(typeof(ZapGunPatches), nameof(ScaleRange)), 13f);
        }

        // the divisor of the beam's difficulty growth
        [HarmonyPatch("Update")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> SteadierBeam(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            return VanillaConstants.Scale(instructions, original, AccessTools.Method(typeof(ZapGunPatches), nameof(ScaleControl)), 8f);
        }

        // the stun a zapped enemy is left with
        [HarmonyPatch(typeof(EnemyAICollisionDetect), nameof(EnemyAICollisionDetect.ShockWithGun))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> LongerStun(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            return VanillaConstants.Scale(instructions, original, AccessTools.Method(typeof(ZapGunPatches), nameof(ScaleStun)), 0.25f);
        }

        public static float ScaleRange(float range, PatcherTool zapGun) => range * GearStats.ZapGunRange(zapGun);

        /// <summary>
        /// A larger control stat gives a larger divisor.
        /// </summary>
        public static float ScaleControl(float divisor, PatcherTool zapGun) => divisor * GearStats.ZapGunControl(zapGun);

        /// <summary>
        /// ShockWithGun's PlayerControllerB parameter is the one VanillaConstants loads. The stun
        /// scales by what that player is holding now, and stays vanilla when that is not a zap gun.
        /// </summary>
        public static float ScaleStun(float seconds, PlayerControllerB shockedByPlayer)
        {
            return shockedByPlayer != null && shockedByPlayer.currentlyHeldObjectServer is PatcherTool zapGun
                ? seconds * GearStats.ZapGunStun(zapGun)
                : seconds;
        }
    }
}
