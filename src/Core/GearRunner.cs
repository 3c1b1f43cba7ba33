/*
 * Runs the session's gear upkeep from one component: Awake registers GearProgress's message
 * handlers and OnDestroy clears GearProgress and RadarBoosterPatches, so the component's lifetime
 * bounds the session's XP. Each Update sends pending client XP, and on the host alone it also runs
 * end-of-day tracking once a second and reads the debug keys when they are enabled. OnGUI draws
 * the local player's held gear, its level, its XP and a progress bar.
 */
using GameNetcodeStuff;
using LethalGearLeveling.Patches;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LethalGearLeveling.Core
{
    // Lives on StartOfRound for the session: XP messages, end-of-day tracking, the HUD and the debug keys.
    internal class GearRunner : MonoBehaviour
    {
        private const float trackInterval = 1f;
        private const float lineHeight = 22f;
        private const float barWidth = 200f;

        private readonly GUIStyle style = new GUIStyle { fontSize = 16 };
        private float trackTimer;

        private void Awake()
        {
            GearProgress.RegisterHandlers();
        }

        private void Update()
        {
            GearProgress.SendPendingXp();
            if (!NetworkManager.Singleton.IsServer)
            {
                return;
            }

            // Host only, and reset rather than carried over, so it fires about once per second of
            // frames.
            trackTimer += Time.deltaTime;
            if (trackTimer >= trackInterval)
            {
                trackTimer = 0f;
                EndOfDayPatches.TrackGearOutsideShip();
            }

            if (GearConfig.DebugXpKeys.Value)
            {
                ReadDebugKeys();
            }
        }

        private void OnDestroy()
        {
            GearProgress.Clear();
            RadarBoosterPatches.Clear();
        }

        // Host only: Page Up / Page Down / Home sets the held item to the next / previous / max level.
        private static void ReadDebugKeys()
        {
            GrabbableObject item = HeldGear();
            Keyboard keyboard = Keyboard.current;
            if (item == null || keyboard == null || !item.IsSpawned)
            {
                return;
            }

            float xp = GearProgress.GetXp(item);
            int level = GearLevels.GetLevel(xp);
            int target = level;
            // Later checks win: Home overrides Page Up and Page Down pressed in the same frame.
            if (keyboard.pageUpKey.wasPressedThisFrame) target = level + 1;
            if (keyboard.pageDownKey.wasPressedThisFrame) target = level - 1;
            if (keyboard.homeKey.wasPressedThisFrame) target = GearLevels.MaxLevel;

            // At level 1, Page Down asks for 0, clamps back to 1 and changes nothing.
            target = Mathf.Clamp(target, 1, GearLevels.MaxLevel);
            if (target != level)
            {
                // Adds the difference, so XP lands exactly on the target's threshold: at 150 XP
                // with a threshold of 100, it adds -50.
                GearProgress.ServerAddXp(item.NetworkObjectId, GearLevels.XpForLevel(target) - xp, true);
            }
        }

        private void OnGUI()
        {
            GrabbableObject item = HeldGear();
            if (!GearConfig.ShowHud.Value || item == null)
            {
                return;
            }

            float xp = GearProgress.GetXp(item);
            int level = GearLevels.GetLevel(xp);
            bool max = level >= GearLevels.MaxLevel;
            float from = GearLevels.XpForLevel(level);
            float to = GearLevels.XpForNextLevel(level);

            GUI.Label(Line(0), item.itemProperties.itemName, style);
            GUI.color = GearLevels.TierColour(level);
            GUI.Label(Line(1), $"Lv {level} {GearLevels.TierName(level)}", style);
            GUI.color = Color.white;
            GUI.Label(Line(2), max ? $"{xp:0} / MAX" : $"{xp:0} / {to:0} XP", style);
            // Fraction of the way through the current level: from 100, to 300 and xp 200 gives
            // 0.5, a bar 100 px wide.
            float progress = max ? 1f : Mathf.Clamp01((xp - from) / (to - from));
            GUI.Box(new Rect(20f, 20f + 3 * lineHeight, barWidth * progress, 8f), "");

            int line = 4;
            foreach (string extra in GearHudText.ExtraLines(item, level))
            {
                GUI.Label(Line(line++), extra, style);
            }
        }

        private static Rect Line(int index) => new Rect(20f, 20f + index * lineHeight, 400f, lineHeight);

        private static GrabbableObject HeldGear()
        {
            PlayerControllerB player = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            GrabbableObject item = player != null ? player.currentlyHeldObjectServer : null;
            return item != null && GearTypes.Get(item) != GearType.None ? item : null;
        }
    }
}
