/*
 * Levels up the game's shovel through Harmony. A prefix on HitShovel rolls the swing's crits and
 * stores the swinging shovel in static fields. A transpiler on the same method swaps the vanilla
 * reach for the levelled one and passes each load of shovelHitForce through ApplyCrit. A finalizer
 * clears the stored state afterwards. A second transpiler divides the waits of the reelUpShovel
 * coroutine by the attack speed. The statics describe one swing, so they are only meaningful while
 * HitShovel is running.
 */
using HarmonyLib;
using LethalGearLeveling.Core;
using System.Collections.Generic;
using System.Reflection;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(Shovel))]
    internal static class ShovelPatches
    {
        private static Shovel swingingShovel;
        private static int swingCrits;
        private static bool swingCritEffectsPlayed;

        [HarmonyPatch("HitShovel")]
        [HarmonyPrefix]
        private static void BeginSwing(Shovel __instance, bool cancel)
        {
            // A cancelled swing rolls nothing and leaves the stored state as it is; the finalizer
            // still clears it afterwards.
            if (cancel)
            {
                return;
            }
            swingingShovel = __instance;
            // This lets WeaponHitPatches credit enemy hits made during this call to this shovel.
            WeaponHitPatches.attackingWeapon = __instance;
            swingCrits = WeaponCrits.Roll(GearStats.ShovelCritChance(__instance));
            // The reset lets the crit sound and camera shake play once per swing, even when the
            // force field is loaded more than once.
            swingCritEffectsPlayed = false;
        }

        /// <summary>
        /// A finalizer runs even if HitShovel or another patch throws, so a stale shovel or crit
        /// count cannot carry into a later hit.
        /// </summary>
        [HarmonyPatch("HitShovel")]
        [HarmonyFinalizer]
        private static void EndSwing()
        {
            swingingShovel = null;
            WeaponHitPatches.attackingWeapon = null;
            swingCrits = 0;
        }

        [HarmonyPatch("HitShovel")]
        [HarmonyTranspiler]
        [HarmonyPriority(Priority.Last)]
        private static IEnumerable<CodeInstruction> CritAfterDamageMods(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            // after any other mod's damage adjustments apply; the reach too
            instructions = VanillaConstants.Scale(instructions, original, AccessTools.Method(typeof(ShovelPatches), nameof(Reach)), GearStats.VanillaShovelReach);
            // If the force field is never loaded, the code comes back with only the reach change
            // and the shovel never crits.
            return WeaponCrits.InsertCritCall(
                instructions,
                AccessTools.Field(typeof(Shovel), "shovelHitForce"),
                AccessTools.Method(typeof(ShovelPatches), nameof(ApplyCrit)),
                "shovel");
        }

        // the waits before, during and after the swing
        [HarmonyPatch("reelUpShovel", MethodType.Enumerator)]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> FasterSwing(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            // ScaleWait receives the shovel through the coroutine's owner field, because this
            // enumerator method has no Shovel parameter.
            return VanillaConstants.Scale(instructions, original,
                AccessTools.Method(typeof(ShovelPatches), nameof(ScaleWait)), 0.35f, 0.13f, 0.3f);
        }

        public static int ApplyCrit(int force, Shovel shovel)
        {
            // Because ApplyCrit is spliced into the IL, it runs on every load of the force. This
            // check passes the force through unchanged for another shovel's hit or for a swing
            // that rolled no crits.
            if (shovel != swingingShovel || swingCrits <= 0)
            {
                return force;
            }

            // For example, force 1 with one crit and multiplier 1.5 gives Max(2, Ceil(1.5)) = 2.
            force = WeaponCrits.Apply(force, swingCrits, GearConfig.ShovelCritMultiplier.Value);
            if (!swingCritEffectsPlayed)
            {
                swingCritEffectsPlayed = true;
                if (GearConfig.ShovelCritEffects.Value)
                {
                    WeaponCrits.PlayEffects(shovel, shovel.shovelAudio, shovel.hitSFX, swingCrits);
                }
            }
            return force;
        }

        /// <summary>
        /// The vanilla value is ignored because the levelled reach is absolute: at level 1 it is
        /// 1.5 again.
        /// </summary>
        public static float Reach(float vanilla, Shovel shovel) => GearStats.ShovelReach(shovel);

        public static float ScaleWait(float seconds, Shovel shovel) => seconds / GearStats.ShovelAttackSpeed(shovel);
    }
}
