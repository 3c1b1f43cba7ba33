using GameNetcodeStuff;
using HarmonyLib;
using LethalGearLeveling.Core;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace LethalGearLeveling.Patches
{
    [HarmonyPatch]
    internal static class SavePatches
    {
        // Save data can only hold one int per item. Lethal Company stores an item's int only while
        // ItemProperties.saveItemVariable is true, so we flag our gear items.
        // Items already using saveItemVariable can't also save a level.
        private static readonly HashSet<Item> flaggedItems = new HashSet<Item>();

        // A save written without our flags holds fewer item data entries than the flagged items would read,
        // which would shift every entry after the first flagged item onto the wrong item.
        // Detect that and load with our flags turned off.
        private static bool unflaggedForLoad;

        [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.Awake))]
        [HarmonyPostfix]
        private static void FlagGearItems(StartOfRound __instance)
        {
            // flaggedItems is static and outlives StartOfRound, so a repeated Awake doesn't flag
            // an item twice.
            foreach (Item itemProperties in __instance.allItemsList.itemsList)
            {
                if (itemProperties == null || itemProperties.spawnPrefab == null || flaggedItems.Contains(itemProperties))
                {
                    continue;
                }
                GrabbableObject prefab = itemProperties.spawnPrefab.GetComponent<GrabbableObject>();

                // Radar boosters keep their level in their own save data, which only works
                // if the item saves data at all.
                if (prefab is RadarBoosterItem && !itemProperties.saveItemVariable)
                {
                    Plugin.logger.LogWarning($"{itemProperties.itemName} doesn't save item data; its level won't be saved");
                }

                // Shotguns and radar boosters are never flagged. Radar boosters pack their XP into
                // their own data instead.
                if (prefab == null || prefab is ShotgunItem || prefab is RadarBoosterItem
                    || GearTypes.Get(prefab) == GearType.None)
                {
                    continue;
                }

                if (itemProperties.saveItemVariable)
                {
                    Plugin.logger.LogWarning(
                        $"{itemProperties.itemName} already saves item data for something else; its level won't be saved");
                    continue;
                }

                // Only items flagged here get their save int replaced with XP.
                itemProperties.saveItemVariable = true;
                flaggedItems.Add(itemProperties);
            }
        }

        [HarmonyPatch(typeof(GrabbableObject), nameof(GrabbableObject.GetItemDataToSave))]
        [HarmonyPostfix]
        private static void SaveXp(GrabbableObject __instance, ref int __result)
        {
            if (!flaggedItems.Contains(__instance.itemProperties))
            {
                return;
            }
            // The whole save int is the XP, rounded to a whole number.
            __result = Mathf.RoundToInt(GearProgress.GetXp(__instance));
        }

        [HarmonyPatch(typeof(GrabbableObject), nameof(GrabbableObject.LoadItemSaveData))]
        [HarmonyPostfix]
        private static void LoadXp(GrabbableObject __instance, int saveData)
        {
            // Zero means no level was saved.
            if (saveData > 0 && flaggedItems.Contains(__instance.itemProperties))
            {
                GearItem.Get(__instance).loadedXp = saveData;
            }
        }

        [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.LoadShipGrabbableItems))]
        [HarmonyPrefix]
        private static void CheckSaveDataLayout(StartOfRound __instance)
        {
            string saveFile = GameNetworkManager.Instance.currentSaveFileName;
            if (!ES3.KeyExists("shipGrabbableItemIDs", saveFile))
            {
                return;
            }

            int[] itemIds = ES3.Load<int[]>("shipGrabbableItemIDs", saveFile);
            int entriesSaved = ES3.KeyExists("shipItemSaveData", saveFile)
                ? ES3.Load<int[]>("shipItemSaveData", saveFile).Length
                : 0;

            List<Item> allItems = __instance.allItemsList.itemsList;
            // IDs outside the item list are ignored.
            List<Item> restored = itemIds.Where(id => id >= 0 && id < allItems.Count).Select(id => allItems[id]).ToList();
            int flaggedRestored = restored.Count(x => x.saveItemVariable);
            int safelyRestored = restored.Count(x => x.saveItemVariable && !flaggedItems.Contains(x));
            // For example, take a save holding one of our flagged items and one item that saved
            // data on its own, with one entry written. Then flaggedRestored is 2 and
            // safelyRestored is 1, so our flags are dropped for this load. A save written with our
            // flags has entries equal to flaggedRestored and is left alone.
            if (flaggedRestored != entriesSaved && safelyRestored == entriesSaved)
            {
                foreach (Item item in flaggedItems)
                {
                    item.saveItemVariable = false;
                }
                unflaggedForLoad = true;
            }
        }

        [HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.LoadShipGrabbableItems))]
        [HarmonyPostfix]
        private static void FinishLoad()
        {
            // The flags are restored after loading so the next save writes levels again.
            if (unflaggedForLoad)
            {
                foreach (Item item in flaggedItems)
                {
                    item.saveItemVariable = true;
                }
                unflaggedForLoad = false;
            }

            // hand the levels read from the save over to the spawned gear's progress
            foreach (GearItem gear in UnityEngine.Object.FindObjectsByType<GearItem>(FindObjectsSortMode.None))
            {
                if (gear.loadedXp > 0f)
                {
                    GrabbableObject grabbable = gear.GetComponent<GrabbableObject>();
                    if (grabbable != null && grabbable.IsSpawned)
                    {
                        GearProgress.ServerAddXp(grabbable.NetworkObjectId, gear.loadedXp, false);
                    }
                    // Reset whether or not it was handed over, so a loaded level is applied at
                    // most once.
                    gear.loadedXp = 0f;
                }
            }
        }
    }
}
