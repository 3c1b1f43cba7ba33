namespace LethalGearLeveling.Core
{
    // One kind per config section.
    internal enum GearType
    {
        None,
        Shovel,
        Flashlight,
        LockPicker,
        Jetpack,
        Shotgun,
        Knife,
        ZapGun,
        RadarBooster,
        WalkieTalkie
    }

    internal static class GearTypes
    {
        private const int laserPointerTypeId = 2;

        // By the item's class: stop and yield signs are shovels, and the laser pointer is a flashlight that isn't one.
        public static GearType Get(GrabbableObject item)
        {
            switch (item)
            {
                case Shovel _: return GearType.Shovel;
                case FlashlightItem flashlight:
                    return flashlight.flashlightTypeID == laserPointerTypeId ? GearType.None : GearType.Flashlight;
                case LockPicker _: return GearType.LockPicker;
                case JetpackItem _: return GearType.Jetpack;
                case ShotgunItem _: return GearType.Shotgun;
                case KnifeItem _: return GearType.Knife;
                case PatcherTool _: return GearType.ZapGun;
                case RadarBoosterItem _: return GearType.RadarBooster;
                case WalkieTalkie _: return GearType.WalkieTalkie;
                default: return GearType.None;
            }
        }
    }
}
