using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace LethalGearLeveling.Core
{
    // Crits for melee weapons: rolled once per swing, applied to the hit force.
    internal static class WeaponCrits
    {
        // 1.125 = always 1 crit, 12.5% chance of a 2nd.
        public static int Roll(float chance)
        {
            int crits = Mathf.FloorToInt(chance);
            if (Random.value < chance - crits)
            {
                crits++;
            }
            return crits;
        }

        // Each crit multiplies, rounding up, and adds at least 1.
        public static int Apply(int force, int crits, float multiplier)
        {
            for (int i = 0; i < crits; i++)
            {
                force = Mathf.Max(force + 1, Mathf.CeilToInt(force * multiplier));
            }
            return force;
        }

        // After each load of the force field, pushes `this` and calls applyMethod(int force, weapon).
        public static IEnumerable<CodeInstruction> InsertCritCall(IEnumerable<CodeInstruction> instructions,
            FieldInfo forceField, MethodInfo applyMethod, string weaponName)
        {
            List<CodeInstruction> original = instructions.ToList();
            if (!original.Any(x => x.LoadsField(forceField)))
            {
                Plugin.logger.LogError($"Could not find the {weaponName}'s hit force; {weaponName} crits disabled");
                return original;
            }
            return original.SelectMany(x => x.LoadsField(forceField)
                ? new[] { x, new CodeInstruction(OpCodes.Ldarg_0), new CodeInstruction(OpCodes.Call, applyMethod) }
                : new[] { x });
        }

        // A sharper hit sound, and a small camera shake for the local holder.
        public static void PlayEffects(GrabbableObject weapon, AudioSource audio, AudioClip[] hitSfx, int crits)
        {
            if (audio != null && hitSfx != null && hitSfx.Length > 0)
            {
                GearItem gear = GearItem.Get(weapon);
                if (gear.critAudio == null)
                {
                    gear.critAudio = weapon.gameObject.AddComponent<AudioSource>();
                }
                gear.critAudio.volume = audio.volume;
                gear.critAudio.pitch = 1.2f + 0.1f * crits;
                gear.critAudio.PlayOneShot(hitSfx[Random.Range(0, hitSfx.Length)]);
            }

            if (weapon.playerHeldBy != null && weapon.playerHeldBy == GameNetworkManager.Instance.localPlayerController)
            {
                HUDManager.Instance.ShakeCamera(ScreenShakeType.Small);
            }
        }
    }
}
