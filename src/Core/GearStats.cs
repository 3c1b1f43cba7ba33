/*
 * Turns an item's XP into its current stat values. Each getter reads the XP through GearProgress,
 * maps it to a level with GearLevels, and multiplies the levels above 1 by one config entry. That
 * result is added to a start value: 1 for multipliers, the vanilla constant for reaches and the
 * crash threshold, and 0 for chances. Nothing is cached, so new XP or an edited config value shows
 * up on the next call.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace LethalGearLeveling.Core
{
    // The bonuses of an item's level: "per level gained" is (level - 1) * the config value.
    internal static class GearStats
    {
        /// <summary>
        /// The shovel patch searches HitShovel for this exact float and swaps it for the levelled
        /// reach, so it must equal the value the game's code loads.
        /// </summary>
        public const float VanillaShovelReach = 1.5f;
        public const float VanillaKnifeReach = 0.75f;
        /// <summary>
        /// The safety bonus is added on top of this value, so a level-10 jetpack with safety s per
        /// level crashes only above 50 + 9s.
        /// </summary>
        public const float VanillaCrashThreshold = 50f;

        public static float ShovelCritChance(Shovel shovel) => Gained(shovel, GearConfig.ShovelCritChancePerLevel);
        /// <summary>
        /// The attack-speed factor divides rather than multiplies: ShovelPatches.ScaleWait divides
        /// each swing wait by it, so at 1.4 a 0.35 s wait becomes 0.25 s.
        /// </summary>
        public static float ShovelAttackSpeed(Shovel shovel) => 1f + Gained(shovel, GearConfig.ShovelAttackSpeedPerLevel);
        public static float ShovelReach(Shovel shovel) => VanillaShovelReach + Gained(shovel, GearConfig.ShovelReachPerLevel);

        public static float FlashlightBrightness(FlashlightItem flashlight) => 1f + Gained(flashlight, GearConfig.FlashlightBrightnessPerLevel);
        public static float FlashlightLightSize(FlashlightItem flashlight) => 1f + Gained(flashlight, GearConfig.FlashlightLightSizePerLevel);

        public static float LockPickerSpeed(LockPicker lockpicker) => 1f + Gained(lockpicker, GearConfig.LockPickerSpeedPerLevel);

        public static float JetpackSpeed(JetpackItem jetpack) => 1f + Gained(jetpack, GearConfig.JetpackSpeedPerLevel);
        public static float JetpackCrashThreshold(JetpackItem jetpack) => VanillaCrashThreshold + Gained(jetpack, GearConfig.JetpackSafetyPerLevel);

        public static float ShotgunDamage(ShotgunItem shotgun) => 1f + Gained(shotgun, GearConfig.ShotgunDamagePerLevel);
        public static float ShotgunRange(ShotgunItem shotgun) => 1f + Gained(shotgun, GearConfig.ShotgunRangePerLevel);
        public static float ShotgunReloadSpeed(ShotgunItem shotgun) => 1f + Gained(shotgun, GearConfig.ShotgunReloadSpeedPerLevel);
        /// <summary>
        /// This is a chance, not a multiplier, so it starts from 0 like the crit chances; nothing
        /// here caps it at 1.
        /// </summary>
        public static float ShotgunAmmoSave(ShotgunItem shotgun) => Gained(shotgun, GearConfig.ShotgunAmmoSavePerLevel);

        public static float KnifeCritChance(KnifeItem knife) => Gained(knife, GearConfig.KnifeCritChancePerLevel);
        public static float KnifeAttackSpeed(KnifeItem knife) => 1f + Gained(knife, GearConfig.KnifeAttackSpeedPerLevel);
        public static float KnifeReach(KnifeItem knife) => VanillaKnifeReach + Gained(knife, GearConfig.KnifeReachPerLevel);

        public static float ZapGunRange(PatcherTool zapGun) => 1f + Gained(zapGun, GearConfig.ZapGunRangePerLevel);
        public static float ZapGunControl(PatcherTool zapGun) => 1f + Gained(zapGun, GearConfig.ZapGunControlPerLevel);
        public static float ZapGunStun(PatcherTool zapGun) => 1f + Gained(zapGun, GearConfig.ZapGunStunPerLevel);

        public static float RadarFlashStun(RadarBoosterItem booster) => 1f + Gained(booster, GearConfig.RadarBoosterFlashStunPerLevel);
        public static float RadarFlashRadius(RadarBoosterItem booster) => 1f + Gained(booster, GearConfig.RadarBoosterFlashRadiusPerLevel);

        // Share of vanilla battery drain left, never below 0; 1 for gear without a battery bonus.
        public static float BatteryDrain(GrabbableObject item)
        {
            ConfigEntry<float> perLevel;
            // Only the four battery gear types have a drain entry; the default case returns 1
            // straight away, which keeps the full vanilla drain.
            switch (GearTypes.Get(item))
            {
                case GearType.Flashlight: perLevel = GearConfig.FlashlightBatteryPerLevel; break;
                case GearType.Jetpack: perLevel = GearConfig.JetpackBatteryPerLevel; break;
                case GearType.ZapGun: perLevel = GearConfig.ZapGunBatteryPerLevel; break;
                case GearType.WalkieTalkie: perLevel = GearConfig.WalkieTalkieBatteryPerLevel; break;
                default: return 1f;
            }
            // With 0.08 per level, level 10 drains 1 - 9 × 0.08 = 0.28 of vanilla; with 0.2 per
            // level it would be -0.8, and the Max holds it at 0.
            return Mathf.Max(0f, 1f - Gained(item, perLevel));
        }

        /// <summary>
        /// Level 1 gives 0, so every stat stays vanilla until the first level-up; a negative config
        /// value pushes the stat below vanilla instead.
        /// </summary>
        private static float Gained(GrabbableObject item, ConfigEntry<float> perLevel)
            => (GearLevels.GetLevel(GearProgress.GetXp(item)) - 1) * perLevel.Value;
    }
}
