/*
 * A per-item component that stores an item's levelling state and recolours its materials to match
 * its tier. Get attaches the component the first time an item is asked for and seeds xp from
 * stored progress when the item is spawned. ApplyLevel caches the item's tintable materials once,
 * then rebuilds their tint and glow from the captured original colours whenever the level changes.
 * The other public fields are per-item state kept here for other code.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalGearLeveling.Core
{
    // Added to items on demand. Holds their XP and mirrors their level into
    // the material colours.
    internal class GearItem : MonoBehaviour
    {
        private readonly List<TintedMaterial> tintedMaterials = new List<TintedMaterial>();
        private bool materialsCached;
        /// <summary>
        /// Starts at 1, so applying level 1 to a fresh item does nothing and leaves its materials
        /// untouched. Materials are cached only when a different level is first applied.
        /// </summary>
        private int appliedLevel = 1;

        public float xp;
        public float loadedXp;
        public bool leftShipToday;
        public AudioSource critAudio;
        public int shotsSinceReload;

        public float appliedReloadAnimSpeed = 1f;

        /// <summary>
        /// Nullable, so that "no value recorded yet" can be told apart from zero.
        /// </summary>
        public float? baseJetpackAcceleration;
        public Vector3? lastJetpackPosition;

        public static GearItem Get(GrabbableObject item)
        {
            var gear = item.GetComponent<GearItem>();
            if (gear != null) return gear;

            gear = item.gameObject.AddComponent<GearItem>();
            // Only spawned items look up stored XP by network id; any other item starts at 0 XP.
            if (item.IsSpawned)
                gear.xp = GearProgress.StoredXp(item.NetworkObjectId);
            return gear;
        }

        private static readonly int baseColorId = Shader.PropertyToID("_BaseColor");
        private static readonly int emissiveColorId = Shader.PropertyToID("_EmissiveColor");

        // Tints / glows the item's mesh materials that have the _BaseColor /
        // _EmissiveColor shader props.
        public void ApplyLevel(int level)
        {
            // Repeat calls with the same level return early, so colours are written only when the
            // level changes.
            if (level == appliedLevel) return;
            appliedLevel = level;

            CacheMaterials();

            int tier = GearLevels.TierIndex(level);
            Color colour = GearLevels.TierColour(level);
            // Tier 0 (Lv1–2) uses no tint and a black glow, which restores the original colours
            // exactly. This works because every colour is rebuilt from the cached originals, not
            // from the current one.
            float tint = tier == 0 ? 0f : Mathf.Clamp01(GearConfig.TintStrength.Value);
            float intensity = tier == 0 ? 0f : GearConfig.GlowStrength.Value * tier / 4f;
            Color glow = tier == 0 ? Color.black : colour * intensity;

            foreach (var entry in tintedMaterials)
            {
                if (entry.material == null) continue;
                entry.material.SetColor(baseColorId, Color.Lerp(entry.originalBase, colour, tint));
                if (entry.hasEmissive)
                    entry.material.SetColor(emissiveColorId, entry.originalEmissive + glow);
            }
        }

        private void CacheMaterials()
        {
            if (materialsCached) return;
            materialsCached = true;

            foreach (var renderer in GetComponentsInChildren<Renderer>(true))
            {
                if (!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer)) continue;
                // Skip scan node renderers.
                if (renderer.GetComponent<ScanNodeProperties>() != null) continue;

                // Renderer.materials returns per-renderer instances, so tinting this item leaves
                // other objects that share the same material unchanged.
                foreach (var material in renderer.materials)
                {
                    if (!material.HasProperty(baseColorId)) continue;
                    bool hasEmissive = material.HasProperty(emissiveColorId);
                    tintedMaterials.Add(new TintedMaterial
                    {
                        material = material,
                        originalBase = material.GetColor(baseColorId),
                        originalEmissive = hasEmissive ? material.GetColor(emissiveColorId) : Color.black,
                        hasEmissive = hasEmissive
                    });
                }
            }
        }

        private struct TintedMaterial
        {
            public Material material;
            public Color originalBase;
            public Color originalEmissive;
            public bool hasEmissive;
        }
    }
}
