using System.Runtime.CompilerServices;
using UnityEngine;

namespace LethalGearLeveling.Core
{
    // Scales a light from its vanilla values, remembered the first time it is seen, so applying it
    // every frame does not compound.
    internal static class FlashlightLights
    {
        private static readonly ConditionalWeakTable<Light, float[]> vanilla = new ConditionalWeakTable<Light, float[]>();

        public static void Apply(Light light, float intensity, float range)
        {
            float[] original = vanilla.GetValue(light, x => new[] { x.intensity, x.range, x.spotAngle });
            light.intensity = original[0] * intensity;
            light.range = original[1] * range;
            light.spotAngle = original[2] * range;
        }
    }
}
