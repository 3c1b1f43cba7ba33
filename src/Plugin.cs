/*
 * BepInEx entry point. On Awake it stores the instance and logger in static fields for the
 * patches, loads the configuration, then applies every Harmony patch in this assembly.
 * Configuration comes before PatchAll, so the entries exist before patched game methods read them.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace LethalGearLeveling
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string modGUID = "com.taldarix.lethalgearleveling";
        public const string modName = "LethalGearLeveling";
        public const string modVersion = "0.1.0";

        public static Plugin Instance;
        public static ManualLogSource logger;

        private void Awake()
        {
            Instance = this;
            logger = this.Logger;

            Core.GearConfig.Init(this.Config);

            new Harmony(modGUID).PatchAll(Assembly.GetExecutingAssembly());
            logger.LogInfo($"Plugin {modGUID} is loaded!");
        }
    }
}
