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
}
