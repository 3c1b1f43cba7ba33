/*
 * Harmony patches on ShotgunItem. Around ShootGun, a prefix marks the gun as the attacking weapon
 * and remembers the shells loaded, a postfix may refund the spent shell, and a finalizer clears
 * the mark. Transpilers scale range distances and reload waits, and a HitEnemy prefix scales the
 * force. Each fired shell that was not refunded allows one credited reload.
 */
using HarmonyLib;
using LethalGearLeveling.Core;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(ShotgunItem))]
    internal static class ShotgunPatches
    {
        [HarmonyPatch("ShootGun")]
        [HarmonyPrefix]
        private static void BeginShot(ShotgunItem __instance, out int __state)
        {
            WeaponHitPatches.attackingWeapon = __instance;
            __state = __instance.shellsLoaded;
        }

        [HarmonyPatch("ShootGun")]
        [HarmonyFinalizer]
        private static void EndShot()
        {
            // A finalizer runs even when ShootGun throws, so a failed shot never leaves the gun
            // marked as the attacker.
            WeaponHitPatches.attackingWeapon = null;
        }

        // a free shot keeps its shell; the others count towards the reload XP
        [HarmonyPatch("ShootGun")]
        [HarmonyPostfix]
        private static void SaveAmmo(ShotgunItem __instance, int __state)
        {
            // No shell was spent, for example when nothing fired.
            if (__instance.shellsLoaded >= __state)
            {
                return;
            }
            if (Random.value < GearStats.ShotgunAmmoSave(__instance))
            {
                __instance.shellsLoaded = __state;
            }
            else
            {
                GearItem.Get(__instance).shotsSinceReload++;
            }
        }

        // the close and mid band distances and how far the shot reaches
        [HarmonyPatch("ShootGun")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> LongerRange(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            return VanillaConstants.Scale(instructions, original,
                AccessTools.Method(typeof(ShotgunPatches), nameof(ScaleRange)), 3.7f, 6f, 15f);
        }

        public static float ScaleRange(float distance, ShotgunItem shotgun) => distance * GearStats.ShotgunRange(shotgun);

        // before the hit is credited: the band's force, with a fraction rounding up by chance
        [HarmonyPatch(typeof(EnemyAI), nameof(EnemyAI.HitEnemy))]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.High)]
        private static void ScaleDamage(ref int force)
        {
            // Acts only during a shotgun's ShootGun. High priority puts it ahead of
            // WeaponHitPatches' prefix, so the kill check there sees the scaled force.
            if (WeaponHitPatches.attackingWeapon is ShotgunItem shotgun)
            {
                float damage = force * GearStats.ShotgunDamage(shotgun);
                force = Mathf.FloorToInt(damage);
                // Example: force 2 times 1.3 is 2.6, giving 2 with a 60% chance of 3.
                if (Random.value < damage - force)
                {
                    force++;
                }
            }
        }

        // swaps the speed we applied last time for the new one, keeping other mods' changes
        [HarmonyPatch("StartReloadGun")]
        [HarmonyPrefix]
        private static void BeginReload(ShotgunItem __instance, out bool __state)
        {
            // Remembers whether a reload was already running before this call.
            __state = __instance.isReloading;
            GearItem gear = GearItem.Get(__instance);
            float speed = GearStats.ShotgunReloadSpeed(__instance);
            if (__instance.gunAnimator != null)
            {
                // Multiplies by the ratio of new to old: if the last speed applied was 1.25 and
                // the new one is 1.5, the animator's speed is multiplied by 1.2.
                __instance.gunAnimator.speed *= speed / gear.appliedReloadAnimSpeed;
            }
            gear.appliedReloadAnimSpeed = speed;
        }

        // each reload loads one shell in place of one fired
        [HarmonyPatch("StartReloadGun")]
        [HarmonyPostfix]
        private static void CreditReload(ShotgunItem __instance, bool __state)
        {
            GearItem gear = GearItem.Get(__instance);
            // Credits only a reload that started in this call, and at most one per shell still
            // owed.
            if (!__state && __instance.isReloading && gear.shotsSinceReload > 0)
            {
                gear.shotsSinceReload--;
                GearProgress.AddXp(__instance, GearConfig.ShotgunXpPerReload.Value);
            }
        }

        [HarmonyPatch("reloadGunAnimation", MethodType.Enumerator)]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> FasterReload(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            // The coroutine's wait times. MethodType.Enumerator makes VanillaConstants load the
            // gun from the coroutine's owner field.
            return VanillaConstants.Scale(instructions, original,
                AccessTools.Method(typeof(ShotgunPatches), nameof(ScaleWait)), 0.3f, 0.95f, 0.45f);
        }

        /// <summary>
        /// Divides, so speed 2 halves each wait.
        /// </summary>
        public static float ScaleWait(float seconds, ShotgunItem shotgun) => seconds / GearStats.ShotgunReloadSpeed(shotgun);
    }
}
