using BepInEx.Configuration;
using HarmonyLib;
using LethalGearLeveling.Core;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch(typeof(EnemyAI), nameof(EnemyAI.HitEnemy))]
    internal static class WeaponHitPatches
    {
        // The gear weapon whose hit is being dealt; the weapon patches set it around their hit methods.
        public static GrabbableObject attackingWeapon;

        // Credits the hit on a killable, living enemy, and the kill once, when this hit's force takes its last HP.
        private static void Prefix(EnemyAI __instance, int force)
        {
            GrabbableObject weapon = attackingWeapon;
            if (weapon == null || !weapon.IsOwner || __instance.isEnemyDead || __instance.enemyHP <= 0
                || __instance.enemyType == null || !__instance.enemyType.canDie)
            {
                return;
            }

            ConfigEntry<float> perHit, perKill;
            switch (GearTypes.Get(weapon))
            {
                case GearType.Shovel: perHit = GearConfig.ShovelXpPerHit; perKill = GearConfig.ShovelXpPerKill; break;
                case GearType.Knife: perHit = GearConfig.KnifeXpPerHit; perKill = GearConfig.KnifeXpPerKill; break;
                case GearType.Shotgun: perHit = GearConfig.ShotgunXpPerHit; perKill = GearConfig.ShotgunXpPerKill; break;
                default: return;
            }
            GearProgress.AddXp(weapon, perHit.Value + (__instance.enemyHP - force <= 0 ? perKill.Value : 0f));
        }
    }
}
