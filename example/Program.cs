// The start: BepInEx's part (its chain loader adds Plugin to a GameObject, which wakes it), then the game's
// part through the stand-in: a round on a moon where the local player uses a flashlight inside the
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
new GameObject().AddComponent<GameNetworkManager>();
new GameObject().AddComponent<HUDManager>();
StartOfRound round = new GameObject().AddComponent<StartOfRound>();
PlayerControllerB player = new GameObject().AddComponent<PlayerControllerB>();
round.localPlayerController = GameNetworkManager.Instance.localPlayerController = player;
round.currentLevel = new SelectableLevel { planetHasTime = true };
round.inShipPhase = false;
player.isInsideFactory = true;

FlashlightItem flashlight = Spawn<FlashlightItem>("Pro-flashlight");
flashlight.flashlightBulb = flashlight.gameObject.AddComponent<Light>();
flashlight.insertedBattery = new Battery();
flashlight.itemProperties = new Item { itemName = "Pro-flashlight", requiresBattery = true, batteryUsage = 300f };
flashlight.playerHeldBy = player;
player.currentlyHeldObjectServer = flashlight;
flashlight.ItemActivate(true);
LockPicker lockpicker = Spawn<LockPicker>("Lockpicker");
lockpicker.PlaceOnDoor(new GameObject().AddComponent<DoorLock>(), true);

for (int frame = 0; frame < 1800; frame++) Frame.Step(0.1f); // three minutes
foreach (GrabbableObject item in new GrabbableObject[] { flashlight, lockpicker })
    Console.WriteLine($"{item.itemProperties.itemName}: {GearProgress.GetXp(item):0} XP, level {GearLevels.GetLevel(GearProgress.GetXp(item))}");
Console.WriteLine(string.Join("\n", HUDManager.Instance.tipsShown));
Console.WriteLine("HUD: " + string.Join(" | ", GUI.drawn));

static T Spawn<T>(string name) where T : GrabbableObject
{
    GameObject gameObject = new GameObject(name);
    gameObject.AddComponent<NetworkObject>().Spawn();
    T item = gameObject.AddComponent<T>();
    item.itemProperties = new Item { itemName = name };
    return item;
}
