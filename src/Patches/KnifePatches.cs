/*
 * Applies levelled attack speed, reach and critical hits to the knife. A HitKnife prefix records
 * the stabbing knife and rolls its crits into shared static fields. Transpilers route the hit
 * force, damage interval and reach constants through ApplyCrit, ScaleInterval and Reach. A
 * finalizer clears the shared fields even if HitKnife throws. A separate RequireCooldown postfix
 * shortens the wait between swings.
 */
using HarmonyLib;
using LethalGearLeveling.Core;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(KnifeItem))]
    internal static class KnifePatches
    {
        /// <summary>
        /// Vanilla seconds between damage hits, matched by value to find the constant inside
        /// HitKnife.
        /// </summary>
        private const float vanillaDamageInterval = 0.43f;

        /// <summary>
        /// Set only during one HitKnife call, so ApplyCrit leaves force computed for any other
        /// knife alone.
        /// </summary>
        private static KnifeItem stabbingKnife;
        private static int stabCrits;
        /// <summary>
        /// However many times ApplyCrit runs during one stab, crit sound and effects play at most
        /// once.
        /// </summary>
        private static bool stabCritEffectsPlayed;

        [HarmonyPatch("HitKnife")]
        [HarmonyPrefix]
        private static void BeginStab(KnifeItem __instance, bool cancel)
        {
            // A cancelled stab leaves the shared state untouched.
            if (cancel)
            {
                return;
            }
            stabbingKnife = __instance;
            WeaponHitPatches.attackingWeapon = __instance;
            stabCrits = WeaponCrits.Roll(GearStats.KnifeCritChance(__instance));
            stabCritEffectsPlayed = false;
        }

        [HarmonyPatch("HitKnife")]
        [HarmonyFinalizer]
        private static void EndStab()
        {
            // Because it is a finalizer, this runs even when HitKnife throws, so no stale knife or
            // crit count carries into a later call.
            stabbingKnife = null;
            WeaponHitPatches.attackingWeapon = null;
            stabCrits = 0;
        }

        [HarmonyPatch("HitKnife")]
        [HarmonyTranspiler]
        [HarmonyPriority(Priority.Last)]
        private static IEnumerable<CodeInstruction> CritAfterDamageMods(IEnumerable<CodeInstruction> instructions)
        {
            // after any other mod's damage adjustments apply
            return WeaponCrits.InsertCritCall(
                instructions,
                AccessTools.Field(typeof(KnifeItem), "knifeHitForce"),
                AccessTools.Method(typeof(KnifePatches), nameof(ApplyCrit)),
                "knife");
        }

        [HarmonyPatch("HitKnife")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> FasterLongerStab(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            instructions = VanillaConstants.Scale(instructions, original,
                AccessTools.Method(typeof(KnifePatches), nameof(ScaleInterval)), vanillaDamageInterval);
            // The first call's output feeds the second, so both the damage interval and the reach
            // constant are replaced in one pass.
            return VanillaConstants.Scale(instructions, original, AccessTools.Method(typeof(KnifePatches), nameof(Reach)), GearStats.VanillaKnifeReach);
        }

        public static float Reach(float vanilla, KnifeItem knife) => GearStats.KnifeReach(knife);

        public static int ApplyCrit(int force, KnifeItem knife)
        {
            // Force passes through unchanged for any other knife or for a stab that rolled no
            // crits.
            if (knife != stabbingKnife || stabCrits <= 0)
            {
                return force;
            }

            force = WeaponCrits.Apply(force, stabCrits, GearConfig.KnifeCritMultiplier.Value);
            if (!stabCritEffectsPlayed)
            {
                stabCritEffectsPlayed = true;
                if (GearConfig.KnifeCritEffects.Value)
                {
                    WeaponCrits.PlayEffects(knife, knife.knifeAudio, knife.hitSFX, stabCrits);
                }
            }
            return force;
        }

        public static float ScaleInterval(float seconds, KnifeItem knife)
        {
            // At attack speed 1.25, the 0.43 s interval becomes 0.344 s.
            return seconds / GearStats.KnifeAttackSpeed(knife);
        }

        // shortens the cooldown between swings
        [HarmonyPatch(typeof(GrabbableObject), nameof(GrabbableObject.RequireCooldown))]
        [HarmonyPostfix]
        private static void ScaleCooldown(GrabbableObject __instance, bool __result)
        {
            if (__result || __instance is not KnifeItem knife || __instance.useCooldown <= 0f)
            {
                return;
            }

            // only scale vanilla's own cooldown, so other mods' extra cooldowns stay intact
            if (__instance.currentUseCooldown == __instance.useCooldown)
            {
                // With a 0.5 s cooldown and attack speed 2, currentUseCooldown drops from 0.5 to
                // 0.25.
                __instance.currentUseCooldown /= GearStats.KnifeAttackSpeed(knife);
            }
        }
    }
}
