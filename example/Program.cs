// The start: BepInEx's part (the chain loader adds Plugin to its manager object, which wakes it), then the
// game's part through the stand-in: a round on a moon where the local player uses a flashlight inside the
// facility and a lockpicker on a locked door.
using System;
using System.IO;
using BepInEx;
using GameNetcodeStuff;
using LethalGearLeveling;
using LethalGearLeveling.Core;
using Unity.Netcode;
using UnityEngine;

Paths.ConfigPath = Directory.CreateTempSubdirectory("LethalGearLeveling-").FullName;
Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
Console.WriteLine($"Config written to {plugin.Config.ConfigFilePath}");

new NetworkManager().StartHost();
new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
new GameObject("HUDManager").AddComponent<HUDManager>();
StartOfRound round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
PlayerControllerB player = new GameObject("Player").AddComponent<PlayerControllerB>();
round.localPlayerController = GameNetworkManager.Instance.localPlayerController = player;
round.currentLevel = new SelectableLevel { planetHasTime = true };
round.inShipPhase = false;
player.isInsideFactory = true;

FlashlightItem flashlight = Spawn<FlashlightItem>("Pro-flashlight");
flashlight.flashlightBulb = flashlight.gameObject.AddComponent<Light>();
flashlight.itemProperties.requiresBattery = true;
flashlight.itemProperties.batteryUsage = 300f;
flashlight.insertedBattery = new Battery();
flashlight.playerHeldBy = player;
flashlight.isHeld = true;
player.currentlyHeldObjectServer = player.ItemSlots[0] = flashlight;
flashlight.ItemActivate(true);

LockPicker lockpicker = Spawn<LockPicker>("Lockpicker");
DoorLock door = new GameObject("Door").AddComponent<DoorLock>();
lockpicker.PlaceOnDoor(door, true);

for (int frame = 0; frame < 1800; frame++) Frame.Step(0.1f); // three minutes
Console.WriteLine($"Door unlocked: {!door.isLocked}");
foreach (GrabbableObject item in new GrabbableObject[] { flashlight, lockpicker })
{
    int xp = Mathf.RoundToInt(GearProgress.GetXp(item));
    Console.WriteLine($"{item.itemProperties.itemName}: {xp} XP, level {GearLevels.GetLevel(xp)}");
}
Console.WriteLine($"Flashlight brightness {flashlight.flashlightBulb.intensity:0.###}, battery {flashlight.insertedBattery.charge:0.###}");
Console.WriteLine("HUD: " + string.Join(" | ", GUI.drawn));

static T Spawn<T>(string name) where T : GrabbableObject
{
    GameObject gameObject = new GameObject(name);
    gameObject.AddComponent<NetworkObject>().Spawn();
    T item = gameObject.AddComponent<T>();
    item.itemProperties = new Item { itemName = name };
    return item;
}
