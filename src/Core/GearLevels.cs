/*
 * Maps total XP to a level from 1 to 10, and a level to one of five colour tiers. The nine
 * thresholds come from the XpThresholds setting, which is parsed on first use and cached until its
 * text changes. A fixed default set is used when parsing fails or the values break the rules. A
 * level lookup counts how many thresholds the XP has reached.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace LethalGearLeveling.Core
{
    // Level 1-2 plain, then 2 more levels per colour tier, up to Orange at 9-10.
    internal static class GearLevels
    {
        public const int MaxLevel = 10;
        const int levelsPerTier = 2;

        private static readonly string[] tierNames = { "Normal", "Green", "Blue", "Purple", "Orange" };
        private static readonly Color[] tierColours =
        {
            Color.white,
            new Color(0.25f, 0.9f, 0.3f),
            new Color(0.25f, 0.55f, 1f),
            new Color(0.7f, 0.3f, 1f),
            new Color(1f, 0.55f, 0.1f)
        };
        private static readonly float[] defaultThresholds = { 100, 250, 450, 750, 1150, 1700, 2450, 3500, 5000 };
        private static float[] thresholds = defaultThresholds;
        private static string parsedFrom;

        // Re-parsed whenever the config string changes, so values are live.
        private static float[] Thresholds
        {
            get
            {
                string raw = GearConfig.XpThresholds.Value;
                if (raw != parsedFrom)
                {
                    parsedFrom = raw;
                    thresholds = Parse(raw);
                }
                return thresholds;
            }
        }

        public static float MaxXp => Thresholds[Thresholds.Length - 1];

        public static int GetLevel(float xp)
        {
            // Each threshold reached adds one level. With the defaults, 300 XP passes 100 and 250
            // and gives Lv3, and 5000 or more gives Lv10.
            int level = 1;
            foreach (float threshold in Thresholds)
                if (xp >= threshold) level++;
            return level;
        }

        /// <summary>
        /// Returns the total XP needed to leave the given level. Past the top it clamps to the last
        /// threshold, so with the defaults Lv10 reports 5000.
        /// </summary>
        public static float XpForNextLevel(int level)
            => Thresholds[Mathf.Clamp(level - 1, 0, Thresholds.Length - 1)];

        public static float XpForLevel(int level)
            => level <= 1 ? 0f : Thresholds[Mathf.Clamp(level - 2, 0, Thresholds.Length - 1)];

        public static string TierName(int level) => tierNames[TierIndex(level)];
        public static Color TierColour(int level) => tierColours[TierIndex(level)];
        /// <summary>
        /// Two levels per tier, counting from Lv1. Lv2 gives 1/2 = 0 (Normal), Lv3 gives 1 (Green)
        /// and Lv10 gives 4 (Orange).
        /// </summary>
        public static int TierIndex(int level) => Mathf.Clamp((level - 1) / levelsPerTier, 0, tierNames.Length - 1);

        private static float[] Parse(string raw)
        {
            try
            {
                var parsed = raw.Split(',')
                    .Select(x => float.Parse(x.Trim(), CultureInfo.InvariantCulture))
                    .ToArray();
                // An unparsable part or a null string throws and lands in the catch. Every kind of
                // bad input therefore ends at the same warning and the defaults.
                bool ascending = parsed.Zip(parsed.Skip(1), (a, b) => b > a).All(x => x);
                if (parsed.Length == MaxLevel - 1 && parsed[0] > 0 && ascending)
                    return parsed;
            }
            catch { }

            Plugin.logger.LogWarning("Invalid XpThresholds '" + raw + "', using defaults");
            return defaultThresholds;
        }
    }
}
