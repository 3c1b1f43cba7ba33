/*
 * Declares one BepInEx config entry for each tunable value and binds them all in Init, in sections
 * named for each item. The values cover XP rules, display options, per-item XP rates and per-level
 * bonuses. Init has to run before anything reads an entry, because every field stays null until it
 * is bound. Other code reads each entry's Value when it needs it. GearLevels re-parses
 * XpThresholds whenever its text changes, GearItem turns TintStrength and GlowStrength into
 * material colours, and GearHudText checks ShowStats before listing bonuses.
 */
using BepInEx.Configuration;

namespace LethalGearLeveling.Core
{
    // Every value BepInEx writes to LethalGearLeveling.cfg — tune anything here.
    internal static class GearConfig
    {
        // General
        public static ConfigEntry<string> XpThresholds;
        public static ConfigEntry<float> XpMultiplier;
        public static ConfigEntry<bool> AnnounceLevelUps;
        /// <summary>
        /// ShowHud and ShowStats are separate switches. GearHudText checks only ShowStats, and only
        /// for items above level 1, so the shotgun shell line still appears with ShowStats off.
        /// </summary>
        public static ConfigEntry<bool> ShowHud;
        public static ConfigEntry<bool> ShowStats;
        /// <summary>
        /// GearItem clamps this to 0–1 and uses it to blend each material's original base colour
        /// toward the tier colour. With 0.55, a Lv3 item's base colour moves 55% of the way to
        /// green, and Lv1–2 items get no tint at all.
        /// </summary>
        public static ConfigEntry<float> TintStrength;

        // End of day XP
        public static ConfigEntry<bool> EndOfDayXpEnabled;
        /// <summary>
        /// The end-of-day entries are stored under short keys such as Enabled and Xp in their own
        /// section, so these field names never appear in the file.
        /// </summary>
        public static ConfigEntry<float> EndOfDayXp;
        public static ConfigEntry<bool> EndOfDayXpScales;
        public static ConfigEntry<bool> EndOfDayXpRequiresTrip;

        /// <summary>
        /// Declared apart from the General fields above but bound in the General section. GearItem
        /// multiplies it by tier/4 (Green 1, Blue 2, Purple 3, Orange 4), so with 1 a Blue item's
        /// emissive gains half the tier colour. It is not clamped, so values above 1 push the glow
        /// past the plain tier colour.
        /// </summary>
        public static ConfigEntry<float> GlowStrength;

        // Shovel
        public static ConfigEntry<float> ShovelXpPerHit;
        public static ConfigEntry<float> ShovelXpPerKill;
        /// <summary>
        /// The crit chance is a per-level rate that can pass 1 before the top level. Lv1 to Lv10 is
        /// nine levels gained, and nine steps of 0.125 come to 1.125, the case the description
        /// spells out.
        /// </summary>
        public static ConfigEntry<float> ShovelCritChancePerLevel;
        public static ConfigEntry<float> ShovelCritMultiplier;
        public static ConfigEntry<bool> ShovelCritEffects;
        public static ConfigEntry<float> ShovelAttackSpeedPerLevel;
        public static ConfigEntry<float> ShovelReachPerLevel;

        // Flashlight
        public static ConfigEntry<float> FlashlightXpPerSecond;
        public static ConfigEntry<float> FlashlightBrightnessPerLevel;
        public static ConfigEntry<float> FlashlightLightSizePerLevel;
        public static ConfigEntry<float> FlashlightBatteryPerLevel;

        // Lockpicker
        public static ConfigEntry<float> LockPickerXpPerDoor;
        public static ConfigEntry<float> LockPickerSpeedPerLevel;

        // Jetpack
        public static ConfigEntry<float> JetpackXpPerMetre;
        public static ConfigEntry<float> JetpackSpeedPerLevel;
        public static ConfigEntry<float> JetpackSafetyPerLevel;
        public static ConfigEntry<float> JetpackBatteryPerLevel;

        // Shotgun
        public static ConfigEntry<float> ShotgunXpPerHit;
        public static ConfigEntry<float> ShotgunXpPerKill;
        public static ConfigEntry<float> ShotgunXpPerReload;
        public static ConfigEntry<float> ShotgunDamagePerLevel;
        public static ConfigEntry<float> ShotgunRangePerLevel;
        public static ConfigEntry<float> ShotgunAmmoSavePerLevel;
        public static ConfigEntry<float> ShotgunReloadSpeedPerLevel;

        // Knife
        public static ConfigEntry<float> KnifeXpPerHit;
        public static ConfigEntry<float> KnifeXpPerKill;
        public static ConfigEntry<float> KnifeCritChancePerLevel;
        public static ConfigEntry<float> KnifeCritMultiplier;
        public static ConfigEntry<bool> KnifeCritEffects;
        public static ConfigEntry<float> KnifeAttackSpeedPerLevel;
        public static ConfigEntry<float> KnifeReachPerLevel;

        // Zap gun
        public static ConfigEntry<float> ZapGunXpPerSecond;
        public static ConfigEntry<float> ZapGunRangePerLevel;
        public static ConfigEntry<float> ZapGunControlPerLevel;
        public static ConfigEntry<float> ZapGunStunPerLevel;
        public static ConfigEntry<float> ZapGunBatteryPerLevel;

        // Radar booster
        public static ConfigEntry<float> RadarBoosterXpPerMinute;
        /// <summary>
        /// The per-minute reward and the per-flash reward are independent entries. EnemyCooldown is
        /// in seconds and limits only the flash reward for a repeated target.
        /// </summary>
        public static ConfigEntry<float> RadarBoosterXpPerEnemyFlashed;
        public static ConfigEntry<float> RadarBoosterEnemyCooldown;
        public static ConfigEntry<float> RadarBoosterFlashStunPerLevel;
        public static ConfigEntry<float> RadarBoosterFlashRadiusPerLevel;

        // Walkie-talkie
        public static ConfigEntry<float> WalkieTalkieXpPerSecond;
        public static ConfigEntry<float> WalkieTalkieBatteryPerLevel;

        /// <summary>
        /// Off by default. The description marks it host-only and says it sets levels directly
        /// without the moon and ship XP rules.
        /// </summary>
        public static ConfigEntry<bool> DebugXpKeys;

        /// <summary>
        /// Must run once with the plugin's ConfigFile before any entry is read. Bind returns the
        /// value already stored under the same section and key when there is one; otherwise it
        /// writes the default and description into the file.
        /// </summary>
        public static void Init(ConfigFile config)
        {
            // These are cumulative totals, not per-level amounts: with the defaults, 300 XP passes
            // 100 and 250 and gives Lv3. GearLevels falls back to these same nine numbers when the
            // string is not exactly nine ascending values with a positive first one.
            XpThresholds = config.Bind("General", "XpThresholds",
                "100,250,450,750,1150,1700,2450,3500,5000",
                "Total XP needed to reach Lv2 through Lv10. Must be 9 ascending numbers. Tiers: Lv1-2 Normal, 3-4 Green, 5-6 Blue, 7-8 Purple, 9-10 Orange.");
            XpMultiplier = config.Bind("General", "XpMultiplier", 1f,
                "Multiplier applied to all XP gained.");
            AnnounceLevelUps = config.Bind("General", "AnnounceLevelUps", true,
                "Show a tip popup when any item levels up.");
            ShowHud = config.Bind("General", "ShowHud", true,
                "Show the level / XP readout for the held item.");
            ShowStats = config.Bind("General", "ShowStats", true,
                "Show the held item's current level bonuses under its XP bar.");
            TintStrength = config.Bind("General", "TintStrength", 0.55f,
                "How strongly levelled items are tinted with their tier colour (0 - 1).");
            GlowStrength = config.Bind("General", "GlowStrength", 1f,
                "How strongly levelled items glow in their tier colour at Orange (Green is a quarter of this). 0 disables the glow.");

            // Renaming a section or key here creates a fresh entry with its default. A player's
            // edited value under the old name is then left unused in the file.
            EndOfDayXpEnabled = config.Bind("End of day XP", "Enabled", true,
                "Give gear a flat XP bonus when the ship leaves a moon.");
            EndOfDayXp = config.Bind("End of day XP", "Xp", 50f,
                "End of day XP per item (before scaling).");
            EndOfDayXpScales = config.Bind("End of day XP", "ScaleWithLoot", true,
                "Scale the bonus by the share of the moon's scrap value brought back (all of it = full XP). Off = always the full amount.");
            EndOfDayXpRequiresTrip = config.Bind("End of day XP", "RequireLeavingShip", true,
                "Only gear that left the ship during the day and made it back gets the bonus, so gear can't level by sitting in the ship.");

            ShovelXpPerHit = config.Bind("Shovel", "XpPerHit", 10f,
                "XP for hitting a killable enemy. Also applies to stop/yield signs.");
            ShovelXpPerKill = config.Bind("Shovel", "XpPerKill", 25f,
                "Bonus XP when the hit kills the enemy.");
            ShovelCritChancePerLevel = config.Bind("Shovel", "CritChancePerLevel", 0.125f,
                "Crit chance per level gained. Over 100% means guaranteed crits plus a chance of another (1.125 = always 1 crit, 12.5% chance of 2).");
            ShovelCritMultiplier = config.Bind("Shovel", "CritMultiplier", 1.5f,
                "Each crit multiplies damage by this, rounded up, and always adds at least 1. Set to 1 for a flat +1 per crit.");
            ShovelCritEffects = config.Bind("Shovel", "CritEffects", true,
                "Play a sharper hit sound and a small camera shake on crits.");
            ShovelAttackSpeedPerLevel = config.Bind("Shovel", "AttackSpeedPerLevel", 0.05f,
                "Swing speed increase per level gained (0.05 = 5%).");
            ShovelReachPerLevel = config.Bind("Shovel", "ReachPerLevel", 0.075f,
                "Extra reach in metres per level gained (vanilla reach is 1.5).");

            FlashlightXpPerSecond = config.Bind("Flashlight", "XpPerSecond", 1f,
                "XP per second the light is on inside the facility.");
            FlashlightBrightnessPerLevel = config.Bind("Flashlight", "BrightnessPerLevel", 0.075f,
                "Brightness increase per level gained.");
            FlashlightLightSizePerLevel = config.Bind("Flashlight", "LightSizePerLevel", 0.05f,
                "Beam width and range increase per level gained.");
            FlashlightBatteryPerLevel = config.Bind("Flashlight", "BatteryPerLevel", 0.05f,
                "Battery drain reduction per level gained.");

            LockPickerXpPerDoor = config.Bind("Lockpicker", "XpPerDoor", 50f,
                "XP per door unlocked.");
            LockPickerSpeedPerLevel = config.Bind("Lockpicker", "SpeedPerLevel", 0.125f,
                "Lock picking speed increase per level gained.");

            // A fractional rate: at 0.2 per metre, a 12.5m flight is worth 2.5 XP.
            JetpackXpPerMetre = config.Bind("Jetpack", "XpPerMetre", 0.2f,
                "XP per metre flown (0.2 = 1 XP every 5m).");
            JetpackSpeedPerLevel = config.Bind("Jetpack", "SpeedPerLevel", 0.05f,
                "Thrust increase per level gained.");
            JetpackSafetyPerLevel = config.Bind("Jetpack", "SafetyPerLevel", 7.5f,
                "Extra impact speed tolerated before a fatal crash, per level gained (vanilla threshold is 50).");
            JetpackBatteryPerLevel = config.Bind("Jetpack", "BatteryPerLevel", 0.05f,
                "Battery drain reduction per level gained.");

            ShotgunXpPerHit = config.Bind("Shotgun", "XpPerHit", 20f,
                "XP for each killable enemy a shot hits.");
            ShotgunXpPerKill = config.Bind("Shotgun", "XpPerKill", 25f,
                "Bonus XP when the shot kills the enemy.");
            ShotgunXpPerReload = config.Bind("Shotgun", "XpPerReload", 10f,
                "XP for each shell loaded.");
            ShotgunDamagePerLevel = config.Bind("Shotgun", "DamagePerLevel", 0.1f,
                "Damage increase per level gained (vanilla is 5 / 3 / 2 at close / mid / long range). Fractions round up by chance, so 2.2 is 3 one time in five.");
            ShotgunRangePerLevel = config.Bind("Shotgun", "RangePerLevel", 0.05f,
                "Increase per level gained to the distance of each damage band and how far the shot reaches.");
            ShotgunAmmoSavePerLevel = config.Bind("Shotgun", "AmmoSavePerLevel", 0.05f,
                "Chance per level gained for a shot not to use up a shell.");
            ShotgunReloadSpeedPerLevel = config.Bind("Shotgun", "ReloadSpeedPerLevel", 0.05f,
                "Reload speed increase per level gained (stacks with LateGameUpgrades' Sleight of Hand).");

            // The knife defaults mirror the shovel's except for lower per-hit XP (5 against 10)
            // and smaller reach steps (0.05 against 0.075), on a vanilla reach half the shovel's.
            KnifeXpPerHit = config.Bind("Knife", "XpPerHit", 5f,
                "XP for hitting a killable enemy (the knife strikes about twice as often as the shovel).");
            KnifeXpPerKill = config.Bind("Knife", "XpPerKill", 25f,
                "Bonus XP when the hit kills the enemy.");
            KnifeCritChancePerLevel = config.Bind("Knife", "CritChancePerLevel", 0.125f,
                "Crit chance per level gained. Over 100% means guaranteed crits plus a chance of another (1.125 = always 1 crit, 12.5% chance of 2).");
            KnifeCritMultiplier = config.Bind("Knife", "CritMultiplier", 1.5f,
                "Each crit multiplies damage by this, rounded up, and always adds at least 1. Set to 1 for a flat +1 per crit.");
            KnifeCritEffects = config.Bind("Knife", "CritEffects", true,
                "Play a sharper hit sound and a small camera shake on crits.");
            KnifeAttackSpeedPerLevel = config.Bind("Knife", "AttackSpeedPerLevel", 0.05f,
                "Stab speed increase per level gained (0.05 = 5%).");
            KnifeReachPerLevel = config.Bind("Knife", "ReachPerLevel", 0.05f,
                "Extra reach in metres per level gained (vanilla reach is 0.75).");

            // Zap gun XP is time-based like the flashlight's, at three times the flashlight's
            // default rate.
            ZapGunXpPerSecond = config.Bind("Zap gun", "XpPerSecond", 3f,
                "XP per second spent zapping an enemy.");
            ZapGunRangePerLevel = config.Bind("Zap gun", "RangePerLevel", 0.05f,
                "Increase per level gained to how far away the gun can lock on to and hold a target (vanilla holds up to 13m).");
            ZapGunControlPerLevel = config.Bind("Zap gun", "ControlPerLevel", 0.1f,
                "Per level gained, how much longer the beam takes to become hard to hold (0.1 = 10% longer).");
            ZapGunStunPerLevel = config.Bind("Zap gun", "StunPerLevel", 0.25f,
                "Increase per level gained to how long enemies stay stunned after the zap ends.");
            ZapGunBatteryPerLevel = config.Bind("Zap gun", "BatteryPerLevel", 0.05f,
                "Battery drain reduction per level gained.");

            RadarBoosterXpPerMinute = config.Bind("Radar booster", "XpPerMinute", 10f,
                "XP per minute switched on outside the ship.");
            RadarBoosterXpPerEnemyFlashed = config.Bind("Radar booster", "XpPerEnemyFlashed", 15f,
                "XP for each enemy stunned by a flash.");
            RadarBoosterEnemyCooldown = config.Bind("Radar booster", "EnemyCooldown", 10f,
                "Seconds before flashing the same enemy can earn XP again, so one trapped enemy can't be farmed.");
            RadarBoosterFlashStunPerLevel = config.Bind("Radar booster", "FlashStunPerLevel", 0.1f,
                "Increase per level gained to how long a flash stuns enemies.");
            RadarBoosterFlashRadiusPerLevel = config.Bind("Radar booster", "FlashRadiusPerLevel", 0.05f,
                "Increase per level gained to the flash's stun radius (vanilla 12m).");

            // The walkie-talkie's default battery saving per level, 0.08, is the largest of the
            // battery entries; the others default to 0.05.
            WalkieTalkieXpPerSecond = config.Bind("Walkie-talkie", "XpPerSecond", 2f,
                "XP per second spent talking into it. Unlike other gear, this also counts inside the ship.");
            WalkieTalkieBatteryPerLevel = config.Bind("Walkie-talkie", "BatteryPerLevel", 0.08f,
                "Battery drain reduction per level gained.");

            DebugXpKeys = config.Bind("Debug", "DebugXpKeys", false,
                "Host only: Page Up / Page Down / Home sets the held item's level up one / down one / to max. Ignores the moon and ship XP rules.");
        }
    }
}
