/*
 * Base class for tests of the gear-levelling plug-in; tests run one at a time because they share
 * one scene and the game's singletons. The static constructor adds the plug-in once and keeps what
 * it printed. Each instance constructor clears the scene except the plug-in, resets every config
 * entry, starts a host with the managers, and steps one frame. The helpers then advance time,
 * spawn items with optional XP, place enemies and read an item's XP.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using GameNetcodeStuff;
using LethalGearLeveling.Core;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LethalGearLeveling.Tests;

// Loads the plug-in once as BepInEx does, then lays out a fresh round for each test: the host, its local
// player outside the ship on a moon, and the game's managers, with the config at its defaults.
public abstract class RoundTest
{
    /// <summary>
    /// Console output written while the plug-in component was being added.
    /// </summary>
    protected static readonly string LoadLog;
    protected readonly StartOfRound Round;
    protected readonly PlayerControllerB Player;

    static RoundTest()
    {
        LoadLog = Capture(() => new GameObject("BepInEx_Manager").AddComponent<Plugin>());
    }

    protected RoundTest()
    {
        // Everything without a Plugin component is destroyed, so objects from the previous test go
        // while the plug-in survives.
        foreach (Transform transform in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
            if (transform.GetComponent<Plugin>() == null) UnityEngine.Object.Destroy(transform.gameObject);
        // Each public field of GearConfig is read as a static entry with Value and DefaultValue
        // properties, and its Value is reset, so settings changed by one test don't reach the
        // next.
        foreach (FieldInfo field in typeof(GearConfig).GetFields())
        {
            object entry = field.GetValue(null);
            entry.GetType().GetProperty("Value").SetValue(entry, entry.GetType().GetProperty("DefaultValue").GetValue(entry));
        }

        new NetworkManager().StartHost();
        // A random temp file name keeps one test's saved progress from being read by another.
        new GameObject().AddComponent<GameNetworkManager>().currentSaveFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        new GameObject().AddComponent<HUDManager>();
        new GameObject().AddComponent<RoundManager>();
        Round = new GameObject().AddComponent<StartOfRound>();
        Player = new GameObject().AddComponent<PlayerControllerB>();
        Round.localPlayerController = GameNetworkManager.Instance.localPlayerController = Player;
        Round.currentLevel = new SelectableLevel { planetHasTime = true };
        Round.inShipPhase = false;
        // One frame lets the new components start before the test body runs.
        Frame.Step(1f);
    }

    protected static string Capture(Action action)
    {
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        // The finally block restores the console even when the action throws.
        try { action(); }
        finally { Console.SetOut(stdout); }
        return log.ToString();
    }

    protected static void Run(float seconds)
    {
        // The 1e-4 margin absorbs float drift: for Run(1f), ten 0.1 steps leave t near 1.0, which
        // fails the test against 0.9999, so exactly ten frames run rather than eleven.
        for (float t = 0f; t < seconds - 1e-4f; t += 0.1f) Frame.Step(0.1f);
    }

    protected T Spawn<T>(float xp = 0f, bool held = true) where T : GrabbableObject
    {
        // An item from the round's list whose prefab carries T is preferred; otherwise a bare
        // prefab is built.
        Item properties = Round.allItemsList.itemsList.Find(x => x.spawnPrefab.GetComponent<T>() != null) ?? Prefab<T>();
        T item = UnityEngine.Object.Instantiate(properties.spawnPrefab).GetComponent<T>();
        item.NetworkObject.Spawn();
        item.insertedBattery = new Battery();
        if (held)
        {
            item.playerHeldBy = Player;
            item.isHeld = true;
            Player.currentlyHeldObjectServer = item;
        }
        // XP is granted only when positive, through the server call keyed by the item's network
        // id.
        if (xp > 0f) GearProgress.ServerAddXp(item.NetworkObjectId, xp, false);
        return item;
    }

    // an inactive GameObject, as the game's item prefabs are
    protected static Item Prefab<T>(bool saves = false) where T : GrabbableObject
    {
        GameObject prefab = new GameObject(typeof(T).Name);
        prefab.SetActive(false);
        prefab.AddComponent<NetworkObject>();
        return prefab.AddComponent<T>().itemProperties = new Item
        {
            itemName = typeof(T).Name, spawnPrefab = prefab, saveItemVariable = saves, requiresBattery = true
        };
    }

    protected static EnemyAI Enemy(int hp, float x = 0f)
    {
        EnemyAI enemy = new GameObject("Enemy").AddComponent<EnemyAI>();
        enemy.enemyHP = hp;
        enemy.transform.position = new Vector3(x, 0f, 0f);
        return enemy;
    }

    protected static float Xp(GrabbableObject item) => GearProgress.GetXp(item);
}
