/*
 * Levels the radar booster. It earns XP while its radar runs and for each enemy its flash stuns,
 * and its flash stuns longer and over a wider radius. The Flash prefix and finalizer set and clear
 * flashingBooster. The radius transpiler in StunGrenadeItem.StunExplosion and the SetEnemyStunned
 * prefix read that field to tell a booster flash apart, and fall back to vanilla without one. The
 * booster's XP is packed into its own save int above the name index.
 */
using HarmonyLib;
using LethalGearLeveling.Core;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(RadarBoosterItem))]
    internal static class RadarBoosterPatches
    {
        /// <summary>
        /// Vanilla stun length and radii, matched by value to locate the constants to replace.
        /// </summary>
        private const float vanillaFlashStun = 1.75f;
        private const float vanillaStunRadius = 12f;
        private const float vanillaStunNearRadius = 11f;

        private static RadarBoosterItem flashingBooster;
        /// <summary>
        /// Maps an enemy instance ID to the Time.time it was last credited. Entries stay until
        /// Clear empties the map.
        /// </summary>
        private static readonly Dictionary<int, float> lastCreditedEnemy = new Dictionary<int, float>();

        // the name index lives in the low 12 bits of the item save data
        private const int nameBits = 12;
        /// <summary>
        /// Works out to 4095, with all twelve low bits set. A stored name index equal to it loads
        /// back as -1.
        /// </summary>
        private const int nameMask = (1 << nameBits) - 1;

        internal static void Clear()
        {
            lastCreditedEnemy.Clear();
        }

        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void GiveActiveXp(RadarBoosterItem __instance)
        {
            if (__instance.radarEnabled && __instance.IsServer)
            {
                // At 6 XP per minute, a 0.02 s frame adds 6 * 0.02 / 60 = 0.002 XP.
                GearProgress.AddXp(__instance, Time.deltaTime * GearConfig.RadarBoosterXpPerMinute.Value / 60f);
            }
        }

        [HarmonyPatch("Flash")]
        [HarmonyPrefix]
        private static void BeginFlash(RadarBoosterItem __instance)
        {
            flashingBooster = __instance;
        }

        [HarmonyPatch("Flash")]
        [HarmonyFinalizer]
        private static void EndFlash()
        {
            // As a finalizer it clears the booster even when Flash throws, so later stun grenade
            // explosions aren't scaled.
            flashingBooster = null;
        }

        [HarmonyPatch("Flash")]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> ScaleFlashStun(IEnumerable<CodeInstruction> instructions)
        {
            CodeMatcher matcher = new CodeMatcher(instructions)
                .MatchStartForward(new CodeMatch(OpCodes.Ldc_R4, vanillaFlashStun));
            if (matcher.IsInvalid)
            {
                Plugin.logger.LogError("Could not find the radar booster's flash stun time; flash stun bonus disabled");
                return instructions;
            }
            // The call goes right after the constant is pushed. With the booster loaded by
            // Ldarg_0, ScaleStun replaces the vanilla seconds on the stack with the scaled value.
            return matcher.Advance(1)
                .Insert(new CodeInstruction(OpCodes.Ldarg_0),
                        new CodeInstruction(OpCodes.Call,
                            AccessTools.Method(typeof(RadarBoosterPatches), nameof(ScaleStun))))
                .InstructionEnumeration();
        }

        public static float ScaleStun(float seconds, RadarBoosterItem booster)
        {
            // A multiplier of 1.4 turns 1.75 s into 2.45 s.
            return seconds * GearStats.RadarFlashStun(booster);
        }

        // The flash radius is a local in StunExplosion, and the launched stun grenade uses NearRadius.
        [HarmonyPatch(typeof(StunGrenadeItem), nameof(StunGrenadeItem.StunExplosion))]
        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> ScaleStunRadius(IEnumerable<CodeInstruction> instructions)
        {
            int patched = 0;
            foreach (CodeInstruction instruction in instructions)
            {
                // Each matched constant is yielded first, then a call to ScaleRadius that takes it
                // off the stack and pushes the scaled radius.
                yield return instruction;
                if (instruction.opcode == OpCodes.Ldc_R4
                    && instruction.operand is float value
                    && (value == vanillaStunRadius || value == vanillaStunNearRadius))
                {
                    yield return new CodeInstruction(OpCodes.Call,
                        AccessTools.Method(typeof(RadarBoosterPatches), nameof(ScaleRadius)));
                    patched++;
                }
            }
            // Because this is an iterator, the count is checked only after Harmony has enumerated
            // every instruction.
            if (patched != 2)
            {
                Plugin.logger.LogWarning(
                    $"Expected 2 stun radius values in StunExplosion, found {patched}; radar booster radius bonus may be off");
            }
        }

        public static float ScaleRadius(float radius)
        {
            // Outside a booster flash the radius is returned unchanged. During one, a multiplier
            // of 1.5 turns 12 into 18.
            return flashingBooster != null ? radius * GearStats.RadarFlashRadius(flashingBooster) : radius;
        }

        [HarmonyPatch(typeof(EnemyAI), nameof(EnemyAI.SetEnemyStunned))]
        [HarmonyPrefix]
        private static void CreditFlashStun(EnemyAI __instance, bool setToStunned)
        {
            RadarBoosterItem booster = flashingBooster;
            // Only the server credits XP, and only for a call that stuns rather than unstuns.
            if (booster == null || !setToStunned || !booster.IsServer)
            {
                return;
            }
            // skip enemies the stun wouldn't actually affect
            if (__instance.isEnemyDead || __instance.enemyType == null || !__instance.enemyType.canBeStunned
                || __instance.postStunInvincibilityTimer >= 0f)
            {
                return;
            }

            // cap how often the same enemy can be credited
            int key = __instance.GetInstanceID();
            // With a 10 s cooldown, an enemy credited at time 100 earns nothing again until time
            // 110.
            if (lastCreditedEnemy.TryGetValue(key, out float lastTime)
                && Time.time - lastTime < GearConfig.RadarBoosterEnemyCooldown.Value)
            {
                return;
            }
            // The timestamp is recorded only for an enemy that passed every check.
            lastCreditedEnemy[key] = Time.time;
            GearProgress.AddXp(booster, GearConfig.RadarBoosterXpPerEnemyFlashed.Value);
        }

        [HarmonyPatch("GetItemDataToSave")]
        [HarmonyPostfix]
        private static void SaveXp(RadarBoosterItem __instance, ref int __result)
        {
            // Fractional XP is rounded to the nearest whole number and lost on save.
            int xp = Mathf.RoundToInt(GearProgress.GetXp(__instance));
            // With name index 5 and 300 XP, the save int is 5 | (300 << 12) = 1228805.
            __result = (__result & nameMask) | (xp << nameBits);
        }

        [HarmonyPatch("LoadItemSaveData")]
        [HarmonyPostfix]
        private static void LoadXp(RadarBoosterItem __instance, int saveData)
        {
            // The name index is taken from the low bits alone, so the packed XP never leaks into
            // it.
            int nameIndex = saveData & nameMask;
            AccessTools.Field(typeof(RadarBoosterItem), "radarBoosterNameIndex")
                .SetValue(__instance, nameIndex == nameMask ? -1 : nameIndex);

            // Shifting right drops the name bits, so 1228805 >> 12 gives 300 back.
            int xp = saveData >> nameBits;
            // Zero XP leaves loadedXp as it is.
            if (xp > 0)
            {
                GearItem.Get(__instance).loadedXp = xp;
            }
        }
    }
}
