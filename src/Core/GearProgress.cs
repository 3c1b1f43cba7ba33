/*
 * Keeps every gear item's XP with the host as the authority. AddXp scales gameplay XP, then
 * applies it at once on the host or adds it to a per-network-id batch on a client, which
 * SendPendingXp sends to the host at most every half second. The host's ServerAddXp clamps the new
 * total, applies it and broadcasts it, and every peer's SetXp stores it by network id and updates
 * the item's GearItem. RegisterHandlers must run while NetworkManager exists, before any message
 * arrives, and Clear undoes it and empties both dictionaries.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace LethalGearLeveling.Core
{
    // The host owns every item's XP. Clients send the XP they earn to the host; the host sends each item's
    // new total to every client, which keeps it by network id and on the item.
    internal static class GearProgress
    {
        private const string addXpMessage = Plugin.modGUID + ".AddXp";
        private const string setXpMessage = Plugin.modGUID + ".SetXp";
        private const float sendInterval = 0.5f;

        /// <summary>
        /// Last total heard for each network id, kept even when no spawned item matches it, so
        /// ServerAddXp can add to it and SendAllXp can send it on.
        /// </summary>
        private static readonly Dictionary<ulong, float> storedXp = new Dictionary<ulong, float>();
        /// <summary>
        /// Client only: XP earned but not yet sent, summed per network id.
        /// </summary>
        private static readonly Dictionary<ulong, float> pendingXp = new Dictionary<ulong, float>();
        private static float sendTimer;

        private static CustomMessagingManager Messaging => NetworkManager.Singleton.CustomMessagingManager;

        // Gameplay XP: multiplied, and only on a moon, outside the ship (the walkie-talkie counts inside too).
        public static void AddXp(GrabbableObject item, float amount)
        {
            GearType type = GearTypes.Get(item);
            if (type == GearType.None || !item.IsSpawned || !IsOnMoon()
                || (IsInShip(item) && type != GearType.WalkieTalkie))
            {
                return;
            }

            // The multiplier is applied here, on the peer that earns the XP, and OnAddXp passes
            // amounts through unscaled, so XP is multiplied exactly once.
            amount *= GearConfig.XpMultiplier.Value;
            if (NetworkManager.Singleton.IsServer)
            {
                ServerAddXp(item.NetworkObjectId, amount, true);
            }
            else
            {
                // A missing id reads as 0, so the first earning starts the sum: 2 then 3 gives 5
                // pending.
                pendingXp.TryGetValue(item.NetworkObjectId, out float pending);
                pendingXp[item.NetworkObjectId] = pending + amount;
            }
        }

        /// <summary>
        /// Reads the item's GearItem, not storedXp.
        /// </summary>
        public static float GetXp(GrabbableObject item) => GearItem.Get(item).xp;

        public static float StoredXp(ulong networkObjectId)
            => storedXp.TryGetValue(networkObjectId, out float xp) ? xp : 0f;

        // Host only. `announce` is false for XP read from a save.
        public static void ServerAddXp(ulong networkObjectId, float amount, bool announce)
        {
            // Example: stored 40 plus -60 (a debug key lowering the level) clamps to 0, and
            // nothing goes past GearLevels.MaxXp.
            float xp = Mathf.Clamp(StoredXp(networkObjectId) + amount, 0f, GearLevels.MaxXp);
            // The host updates its own copy directly, then sends the total out.
            SetXp(networkObjectId, xp, announce);
            using FastBufferWriter writer = XpMessage(networkObjectId, xp, announce);
            Messaging.SendNamedMessageToAll(setXpMessage, writer, NetworkDelivery.ReliableSequenced);
        }

        public static bool IsOnMoon()
        {
            StartOfRound round = StartOfRound.Instance;
            return round != null && !round.inShipPhase && round.currentLevel != null && round.currentLevel.planetHasTime;
        }

        public static bool IsInShip(GrabbableObject item)
            => item.playerHeldBy != null ? item.playerHeldBy.isInHangarShipRoom : item.isInShipRoom;

        public static void RegisterHandlers()
        {
            Messaging.RegisterNamedMessageHandler(addXpMessage, OnAddXp);
            Messaging.RegisterNamedMessageHandler(setXpMessage, OnSetXp);
            NetworkManager.Singleton.OnClientConnectedCallback += SendAllXp;
        }

        // Leaving the game: the session's XP goes with it.
        public static void Clear()
        {
            // Guards the case where the network manager is already gone when leaving.
            if (NetworkManager.Singleton != null)
            {
                Messaging.UnregisterNamedMessageHandler(addXpMessage);
                Messaging.UnregisterNamedMessageHandler(setXpMessage);
                NetworkManager.Singleton.OnClientConnectedCallback -= SendAllXp;
            }
            storedXp.Clear();
            pendingXp.Clear();
        }

        // Client: sends the XP earned since the last send to the host, a few times a second.
        public static void SendPendingXp()
        {
            sendTimer += Time.deltaTime;
            // The timer keeps growing while nothing is pending, so XP earned after a quiet spell
            // goes out on the next frame.
            if (sendTimer < sendInterval || pendingXp.Count == 0 || NetworkManager.Singleton.IsServer)
            {
                return;
            }
            sendTimer = 0f;

            foreach (KeyValuePair<ulong, float> entry in pendingXp)
            {
                using FastBufferWriter writer = XpMessage(entry.Key, entry.Value, true);
                Messaging.SendNamedMessage(addXpMessage, NetworkManager.ServerClientId, writer, NetworkDelivery.ReliableSequenced);
            }
            // Cleared only after every entry is sent, one message each.
            pendingXp.Clear();
        }

        private static void OnAddXp(ulong senderClientId, FastBufferReader reader)
        {
            reader.ReadValueSafe(out ulong networkObjectId);
            reader.ReadValueSafe(out float amount);
            // Only the host acts on a client's XP; any other peer ignores it.
            if (NetworkManager.Singleton.IsServer)
            {
                ServerAddXp(networkObjectId, amount, true);
            }
        }

        private static void OnSetXp(ulong senderClientId, FastBufferReader reader)
        {
            reader.ReadValueSafe(out ulong networkObjectId);
            reader.ReadValueSafe(out float xp);
            reader.ReadValueSafe(out bool announce);
            SetXp(networkObjectId, xp, announce);
        }

        // A client that joins gets every item's XP.
        private static void SendAllXp(ulong clientId)
        {
            if (!NetworkManager.Singleton.IsServer)
            {
                return;
            }
            foreach (KeyValuePair<ulong, float> entry in storedXp)
            {
                using FastBufferWriter writer = XpMessage(entry.Key, entry.Value, false);
                Messaging.SendNamedMessage(setXpMessage, clientId, writer, NetworkDelivery.ReliableSequenced);
            }
        }

        private static FastBufferWriter XpMessage(ulong networkObjectId, float xp, bool announce)
        {
            // 13 bytes: 8 for the ulong id, 4 for the float and 1 for the bool. Callers dispose it
            // through using.
            FastBufferWriter writer = new FastBufferWriter(13, Allocator.Temp);
            writer.WriteValueSafe(networkObjectId);
            writer.WriteValueSafe(xp);
            writer.WriteValueSafe(announce);
            return writer;
        }

        // Every peer: keeps the total, tints the item and shows the level-up tip.
        private static void SetXp(ulong networkObjectId, float xp, bool announce)
        {
            // Searches every GrabbableObject in the scene on each call.
            GrabbableObject item = Object.FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None)
                .FirstOrDefault(x => x.IsSpawned && x.NetworkObjectId == networkObjectId);
            GearItem gear = item != null ? GearItem.Get(item) : null;
            // Stored before the null check, so XP for an item not found yet is kept.
            storedXp[networkObjectId] = xp;
            if (gear == null)
            {
                return;
            }

            // The old level comes from the item's previous XP, so only a real rise counts as a
            // level-up.
            int oldLevel = GearLevels.GetLevel(gear.xp);
            int level = GearLevels.GetLevel(xp);
            gear.xp = xp;
            gear.ApplyLevel(level);
            if (announce && level > oldLevel && GearConfig.AnnounceLevelUps.Value && HUDManager.Instance != null)
            {
                HUDManager.Instance.DisplayTip($"{item.itemProperties.itemName} levelled up!",
                    $"Now Lv {level} ({GearLevels.TierName(level)})");
            }
        }
    }
}
