/*
 * Builds the extra HUD text lines shown under an item's level readout. ExtraLines first yields a
 * shell line whenever the item is a shotgun. Then, only when ShowStats is on and the level is
 * above 1, it yields the item's bonus labels from Stats, two per line. Stats chooses the labels by
 * item type and formats the multipliers and fractions it gets from GearStats through Bonus and
 * Percent.
 */
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;

namespace LethalGearLeveling.Core
{
    // Extra lines under the level readout: shotgun shells and the held item's level bonuses.
    internal static class GearHudText
    {
        /// <summary>
        /// How many bonus labels are joined per HUD line. A shotgun's four labels come out as two
        /// full lines, and a shovel's three as two lines with Reach alone on the second.
        /// </summary>
        private const int statsPerLine = 2;

        public static IEnumerable<string> ExtraLines(GrabbableObject item, int level)
        {
            // The shell line is yielded before the ShowStats and level check, so it appears even
            // at Lv1 or with stats switched off.
            if (item is ShotgunItem shotgun) yield return Shells(shotgun);

            if (!GearConfig.ShowStats.Value || level <= 1) yield break;

            // Stats returns an empty list for item types it does not list, so the loop yields
            // nothing for them.
            var stats = Stats(item);
            for (int i = 0; i < stats.Count; i += statsPerLine)
                yield return string.Join(", ", stats.Skip(i).Take(statsPerLine));
        }

        private static string Shells(ShotgunItem shotgun)
        {
            // Spare shells are counted across the holder's normal slots plus the item-only slot.
            // Empty slots fail the type test, and only ammo whose ammoType matches this gun's
            // compatible ID counts. A shotgun that nobody holds reports 0 spare.
            int shells = 0;
            PlayerControllerB holder = shotgun.playerHeldBy;
            if (holder != null)
            {
                foreach (GrabbableObject carried in holder.ItemSlots.Append(holder.ItemOnlySlot))
                    if (carried is GunAmmo ammo && ammo.ammoType == shotgun.gunCompatibleAmmoID)
                        shells++;
            }

            // The loaded count is shown against a fixed capacity of 2.
            return $"Shells {shotgun.shellsLoaded}/2, {shells} spare";
        }

        private static List<string> Stats(GrabbableObject item)
        {
            switch (item)
            {
                case Shovel shovel:
                    // The 0.## format drops trailing zeros, so an extra 0.3m shows as "+0.3m" and
                    // no extra reach as "+0m".
                    return new List<string>
                    {
                        "Crit " + Percent(GearStats.ShovelCritChance(shovel)),
                        "Swing " + Bonus(GearStats.ShovelAttackSpeed(shovel)),
                        $"Reach +{GearStats.ShovelReach(shovel) - GearStats.VanillaShovelReach:0.##}m"
                    };

                // Because of the extra GearTypes check, a FlashlightItem that is not classed as a
                // plain flashlight matches none of the later cases and falls to the empty default.
                case FlashlightItem flashlight when GearTypes.Get(flashlight) == GearType.Flashlight:
                    // Each drain factor is shown as a saving by subtracting it from 1, so a factor
                    // of 0.75 prints as "Battery drain -25%".
                    return new List<string>
                    {
                        "Brightness " + Bonus(GearStats.FlashlightBrightness(flashlight)),
                        "Beam " + Bonus(GearStats.FlashlightLightSize(flashlight)),
                        "Battery drain -" + Percent(1f - GearStats.BatteryDrain(flashlight))
                    };

                case LockPicker lockpicker:
                    return new List<string>
                    {
                        "Pick speed " + Bonus(GearStats.LockPickerSpeed(lockpicker))
                    };

                case JetpackItem jetpack:
                    return new List<string>
                    {
                        "Thrust " + Bonus(GearStats.JetpackSpeed(jetpack)),
                        $"Crash safety +{GearStats.JetpackCrashThreshold(jetpack) - GearStats.VanillaCrashThreshold:0.#}",
                        "Battery drain -" + Percent(1f - GearStats.BatteryDrain(jetpack))
                    };

                case ShotgunItem shotgun:
                    return new List<string>
                    {
                        "Damage " + Bonus(GearStats.ShotgunDamage(shotgun)),
                        "Range " + Bonus(GearStats.ShotgunRange(shotgun)),
                        "Reload " + Bonus(GearStats.ShotgunReloadSpeed(shotgun)),
                        "Free shot " + Percent(GearStats.ShotgunAmmoSave(shotgun))
                    };

                case KnifeItem knife:
                    return new List<string>
                    {
                        "Crit " + Percent(GearStats.KnifeCritChance(knife)),
                        "Stab " + Bonus(GearStats.KnifeAttackSpeed(knife)),
                        $"Reach +{GearStats.KnifeReach(knife) - GearStats.VanillaKnifeReach:0.##}m"
                    };

                case PatcherTool zapGun:
                    return new List<string>
                    {
                        "Range " + Bonus(GearStats.ZapGunRange(zapGun)),
                        "Control " + Bonus(GearStats.ZapGunControl(zapGun)),
                        "Stun " + Bonus(GearStats.ZapGunStun(zapGun)),
                        "Battery drain -" + Percent(1f - GearStats.BatteryDrain(zapGun))
                    };

                case RadarBoosterItem radarBooster:
                    return new List<string>
                    {
                        "Flash stun " + Bonus(GearStats.RadarFlashStun(radarBooster)),
                        "Radius " + Bonus(GearStats.RadarFlashRadius(radarBooster))
                    };

                case WalkieTalkie walkieTalkie:
                    return new List<string>
                    {
                        "Battery drain -" + Percent(1f - GearStats.BatteryDrain(walkieTalkie))
                    };

                default:
                    return new List<string>();
            }
        }

        // "+37%" from a 1.375x multiplier.
        private static string Bonus(float multiplier) => "+" + Percent(multiplier - 1f);

        /// <summary>
        /// Takes a fraction, not a percent: 0.25 prints as "25%" and 1.2 as "120%".
        /// </summary>
        private static string Percent(float fraction)
            => $"{UnityEngine.Mathf.RoundToInt(fraction * 100f)}%";
    }
}
