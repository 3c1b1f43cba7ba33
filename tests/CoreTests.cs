/*
 * Tests the plug-in's core through the helpers of the RoundTest base. Loading must write every
 * GearConfig entry into its section and apply every patch without errors or warnings. XP must set
 * the level from the live thresholds and tint the item. Gameplay XP must be multiplied and counted
 * only on a moon outside the ship. The tests also check battery drain and the crit maths.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using HarmonyLib;
using LethalGearLeveling.Core;
using UnityEngine;
using Xunit;

namespace LethalGearLeveling.Tests;

public class CoreTests : RoundTest
{
    [Fact]
    public void LoadWritesEveryConfigEntryAndAppliesEveryPatchCleanly()
    {
        string cfg = File.ReadAllText(Plugin.Instance.Config.ConfigFilePath);
        // Each public GearConfig field is read as a config entry, and the regex takes the text
        // from that entry's section header up to the next '['. This checks that the description
        // and key land in the entry's own section.
        foreach (FieldInfo field in typeof(GearConfig).GetFields())
        {
            dynamic entry = field.GetValue(null);
            string section = Regex.Match(cfg, $@"\[{Regex.Escape((string)entry.Section)}\][^\[]*").Value;
            Assert.Contains($"## {entry.Description}", section);
            Assert.Contains($"\n{entry.Key} = ", section);
        }

        // PatchAll throws on a patch it can't apply; the transpilers log what they can't find
        Assert.Contains("is loaded!", LoadLog);
        // A VanillaConstants warning about a missing constant, or a missing hit force error from
        // InsertCritCall, fails this test.
        Assert.DoesNotContain("[Error", LoadLog);
        Assert.DoesNotContain("[Warning", LoadLog);
    }

    [Fact]
    public void XpSetsTheLevelByTheLiveThresholdsAndTintsTheItemInItsTierColour()
    {
        KnifeItem knife = Spawn<KnifeItem>();
        Material material = new Material("_BaseColor", "_EmissiveColor");
        knife.gameObject.AddComponent<MeshRenderer>().materials = new[] { material };

        // 450 XP is exactly the threshold of level 4.
        GearProgress.ServerAddXp(knife.NetworkObjectId, 450f, true);

        Assert.Equal(4, GearLevels.GetLevel(Xp(knife)));
        Color green = GearLevels.TierColour(4);
        // The base colour moves 55% of the way from white to the tier colour, and the emissive
        // colour adds a quarter of the tier colour.
        Assert.Equal(Color.Lerp(Color.white, green, 0.55f), material.GetColor(Shader.PropertyToID("_BaseColor")));
        Assert.Equal(Color.white + green * 0.25f, material.GetColor(Shader.PropertyToID("_EmissiveColor")));

        // the thresholds are live, and a bad string falls back with a warning
        Assert.Equal(new[] { 1, 2, 9, 10 }, new[] { 99f, 100f, 4999f, 5000f }.Select(GearLevels.GetLevel));
        // Nine thresholds cover levels 2 to 10, so 90 XP reaches level 10 as soon as the value is
        // set.
        GearConfig.XpThresholds.Value = "10,20,30,40,50,60,70,80,90";
        Assert.Equal(10, GearLevels.GetLevel(90f));

        // These thresholds do not ascend, so GetLevel logs a warning and uses the defaults, where
        // 100 XP is level 2.
        GearConfig.XpThresholds.Value = "10,5,30";
        string log = Capture(() => Assert.Equal(2, GearLevels.GetLevel(100f)));
        Assert.Contains("Invalid XpThresholds", log);
    }

    [Fact]
    public void GameplayXpIsMultipliedAndCountsOnlyOnAMoonOutsideTheShip()
    {
        GearConfig.XpMultiplier.Value = 2f;
        LockPicker lockpicker = Spawn<LockPicker>(held: false);
        GearProgress.AddXp(lockpicker, 10f);
        // 10 XP × the 2x multiplier.
        Assert.Equal(20f, Xp(lockpicker));

        // Each of the next three awards is blocked by a different condition: the item is in the
        // ship room, the moon is the Company, or the ship is in orbit.
        lockpicker.isInShipRoom = true;
        GearProgress.AddXp(lockpicker, 10f);
        lockpicker.isInShipRoom = false;
        Round.currentLevel.planetHasTime = false; // the Company
        GearProgress.AddXp(lockpicker, 10f);
        Round.currentLevel.planetHasTime = true;
        Round.inShipPhase = true; // in orbit
        GearProgress.AddXp(lockpicker, 10f);
        Round.inShipPhase = false;
        // The knife itself is not in the ship room, but it is held by a player who is, so it earns
        // 0.
        Player.isInHangarShipRoom = true; // held gear is where its holder is
        KnifeItem knife = Spawn<KnifeItem>();
        GearProgress.AddXp(knife, 5f);
        Assert.Equal(new[] { 20f, 0f }, new[] { Xp(lockpicker), Xp(knife) });
    }

    [Fact]
    public void BatteryDrainIsReducedByLevelButNeverBelowNothing()
    {
        WalkieTalkie level1 = Spawn<WalkieTalkie>(), level10 = Spawn<WalkieTalkie>(xp: 5000f);
        level1.ItemActivate(true);
        level10.ItemActivate(true);
        Run(10f);
        // The level-10 radio drains 1 - 9 × 0.08 = 0.28 of what the level-1 radio drains over the
        // same 10 s, compared to four decimal places.
        Assert.Equal((1f - level1.insertedBattery.charge) * (1f - 9 * 0.08f), 1f - level10.insertedBattery.charge, 4);

        GearConfig.WalkieTalkieBatteryPerLevel.Value = 0.2f;
        // At 0.2 per level, level 10 would drain 1 - 1.8 = -0.8, which is clamped to 0.
        Assert.Equal(0f, GearStats.BatteryDrain(level10));
        Assert.Equal(1f, GearStats.BatteryDrain(Spawn<KnifeItem>()));
    }

    [Fact]
    public void CritsMultiplyRoundingUpAndAlwaysAddOne()
    {
        // Apply(3,1,1.5) gives Max(4, Ceil(4.5)) = 5; Apply(2,2,1.5) goes 2 → 3 → 5. Roll(0) is 0
        // because Random.value is never below 0, and Roll(2) has no fraction left to roll.
        Assert.Equal(new[] { 2, 5, 5, 0, 2 }, new[]
        {
            WeaponCrits.Apply(1, 1, 1f), WeaponCrits.Apply(3, 1, 1.5f), WeaponCrits.Apply(2, 2, 1.5f),
            WeaponCrits.Roll(0f), WeaponCrits.Roll(2f)
        });

        var code = new[] { new CodeInstruction(OpCodes.Ret) };
        // Code with no load of the force field comes back unchanged, so the null apply method is
        // never emitted.
        string log = Capture(() => Assert.Equal(code, WeaponCrits.InsertCritCall(code, AccessTools.Field(typeof(KnifeItem), "knifeHitForce"), null, "knife")));
        Assert.Contains("Could not find the knife's hit force", log);
    }
}
