// Stand-in for Lethal Company's classes: what the plug-in reads or patches, doing a plain version of the game's
// work, with the game's constants inside the patched methods. Enemies are hit or stunned by distance.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Items drain an inserted battery while in use and stop being used when it runs out.
/// RequireCooldown gates use by restarting the countdown that Update runs down. Ship items are
/// saved as indices into the item list, plus a second array with one int for each item that saves a
/// variable, and loading hands those ints out in spawn order. Weapons find living enemies through
/// EnemyAI.Near. A stun blocks further stuns until its timer runs out and for a tenth of a second
/// after, since the 0.5 immunity then counts down five times as fast.
/// </summary>
public class Item
{
    public string itemName;
    public GameObject spawnPrefab;
    public bool saveItemVariable, requiresBattery;
    public float batteryUsage = 100f;
}

public class AllItemsList { public List<Item> itemsList = new List<Item>(); }
public class Battery { public float charge = 1f; public bool empty; }
public class SelectableLevel { public bool planetHasTime; }
public class ScanNodeProperties : MonoBehaviour { }
public class Animator : Behaviour { public float speed = 1f; }
public enum ScreenShakeType { Small, Big }

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public PlayerControllerB playerHeldBy;
    public bool isHeld, isBeingUsed, isInShipRoom, deactivated;
    public Battery insertedBattery;
    public float useCooldown, currentUseCooldown;

    public virtual void Update()
    {
        if (currentUseCooldown >= 0f) currentUseCooldown -= Time.deltaTime;
        if (!isBeingUsed || !itemProperties.requiresBattery || insertedBattery == null) return;
        insertedBattery.charge -= Time.deltaTime / itemProperties.batteryUsage;
        if (insertedBattery.empty = insertedBattery.charge <= 0f) isBeingUsed = false;
    }

    public virtual int GetItemDataToSave() => 0;
    public virtual void LoadItemSaveData(int saveData) { }
    public virtual void ItemActivate(bool used, bool buttonDown = true) { }

    public bool RequireCooldown()
    {
        if (useCooldown <= 0f) return false;
        if (currentUseCooldown > 0f) return true;
        currentUseCooldown = useCooldown;
        return false;
    }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public AllItemsList allItemsList = new AllItemsList();
    public SelectableLevel currentLevel;
    public bool inShipPhase = true;
    public PlayerControllerB localPlayerController;

    public void Awake() => Instance = this;
    public void Start() { }

    // spawns the saved ship items; each item whose saveItemVariable is set takes the next saved int
    public void LoadShipGrabbableItems()
    {
        string saveFile = GameNetworkManager.Instance.currentSaveFileName;
        if (!ES3.KeyExists("shipGrabbableItemIDs", saveFile)) return;
        int[] saveData = ES3.KeyExists("shipItemSaveData", saveFile) ? ES3.Load<int[]>("shipItemSaveData", saveFile) : new int[0];
        int next = 0;
        foreach (int id in ES3.Load<int[]>("shipGrabbableItemIDs", saveFile))
        {
            if (id < 0 || id >= allItemsList.itemsList.Count) continue;
            var item = Instantiate(allItemsList.itemsList[id].spawnPrefab).GetComponent<GrabbableObject>();
            item.isInShipRoom = true;
            item.NetworkObject.Spawn();
            if (item.itemProperties.saveItemVariable && next < saveData.Length) item.LoadItemSaveData(saveData[next++]);
        }
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public string currentSaveFileName = "LCSaveFile1";
    public PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;

    public void SaveItemsInShip()
    {
        var items = FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None).Where(x => x.isInShipRoom && !x.deactivated).ToList();
        ES3.Save("shipGrabbableItemIDs", items.Select(x => StartOfRound.Instance.allItemsList.itemsList.IndexOf(x.itemProperties)).ToArray(), currentSaveFileName);
        ES3.Save("shipItemSaveData", items.Where(x => x.itemProperties.saveItemVariable).Select(x => x.GetItemDataToSave()).ToArray(), currentSaveFileName);
    }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;
    public float totalScrapValueInLevel;
    public int scrapCollectedInLevel;

    private void Awake() => Instance = this;

    // the ship leaves: what is not in the ship is lost
    public void DespawnPropsAtEndOfRound(bool despawnAllItems = false)
    {
        if (!IsServer) return;
        foreach (GrabbableObject item in FindObjectsByType<GrabbableObject>(FindObjectsSortMode.None))
            if (despawnAllItems || (!item.isHeld && !item.isInShipRoom) || item.deactivated) item.NetworkObject.Despawn();
    }
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance;
    public float flashFilter;
    public readonly List<string> tipsShown = new List<string>();

    private void Awake() => Instance = this;

    /// <summary>
    /// Records the tip as text and ignores the warning, save and key arguments, where the game
    /// shows the tip on the HUD.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
        => tipsShown.Add(headerText + ": " + bodyText);

    /// <summary>
    /// Does nothing here; the game shakes the player's camera.
    /// </summary>
    public void ShakeCamera(ScreenShakeType shakeType) { }
}

public class EnemyType { public bool canDie = true, canBeStunned = true; }

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType = new EnemyType();
    public int enemyHP = 3;
    public bool isEnemyDead;
    public float stunNormalizedTimer = -1f, postStunInvincibilityTimer;

    public virtual void Update()
    {
        if (stunNormalizedTimer >= 0f) stunNormalizedTimer -= Time.deltaTime;
        else if (postStunInvincibilityTimer >= 0f) postStunInvincibilityTimer -= Time.deltaTime * 5f;
    }

    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        if (isEnemyDead || !enemyType.canDie) return;
        enemyHP -= force;
        if (enemyHP <= 0) isEnemyDead = true;
    }

    public void SetEnemyStunned(bool setToStunned, float setToStunTime = 1f, PlayerControllerB setStunnedByPlayer = null)
    {
        if (isEnemyDead || !enemyType.canBeStunned || postStunInvincibilityTimer >= 0f) return;
        stunNormalizedTimer = setToStunTime;
        postStunInvincibilityTimer = 0.5f;
    }

    // the living enemies within a distance
    public static IEnumerable<EnemyAI> Near(Vector3 position, float radius)
        => FindObjectsByType<EnemyAI>(FindObjectsSortMode.None).Where(e => !e.isEnemyDead && Vector3.Distance(e.transform.position, position) <= radius);
}

public interface IShockableWithGun
{
    void ShockWithGun(PlayerControllerB shockedByPlayer);
    Vector3 GetShockablePosition();
}

public class EnemyAICollisionDetect : MonoBehaviour, IShockableWithGun
{
    public EnemyAI mainScript;
    public void ShockWithGun(PlayerControllerB shockedByPlayer) => mainScript.SetEnemyStunned(true, 0.25f, shockedByPlayer);
    public Vector3 GetShockablePosition() => transform.position;
}

public class FlashlightItem : GrabbableObject
{
    public Light flashlightBulb;
    public bool usingPlayerHelmetLight;
    public int flashlightTypeID;

    public override void Update() => base.Update();

    public override void ItemActivate(bool used, bool buttonDown = true) => isBeingUsed = flashlightBulb.enabled = used;
}

public class DoorLock : NetworkBehaviour
{
    public float maxTimeLeft = 60f, lockPickTimeLeft = 60f;
    public bool isLocked = true;
}

public class LockPicker : GrabbableObject
{
    public DoorLock currentlyPickingDoor;
    public bool isPickingLock;

    public void PlaceOnDoor(DoorLock doorScript, bool lockPicker1)
    {
        currentlyPickingDoor = doorScript;
        isPickingLock = true;
        doorScript.lockPickTimeLeft = doorScript.maxTimeLeft;
    }

    public override void Update()
    {
        base.Update();
        if (isPickingLock && (currentlyPickingDoor.lockPickTimeLeft -= Time.deltaTime) <= 0f) FinishPickingLock();
    }

    public void FinishPickingLock() => isPickingLock = currentlyPickingDoor.isLocked = false;
}

public class JetpackItem : GrabbableObject
{
    public float jetpackAcceleration = 10f;
    private bool jetpackActivated;
    private Vector3 forces;

    public override void ItemActivate(bool used, bool buttonDown = true) => isBeingUsed = jetpackActivated = buttonDown;

    // thrust lifts the holder against gravity; the ground is at height 0, and falling at it too fast kills
    public override void Update()
    {
        base.Update();
        if (playerHeldBy == null) return;
        forces += Vector3.up * ((jetpackActivated ? jetpackAcceleration : -9.81f) * Time.deltaTime);
        Transform holder = playerHeldBy.transform;
        if (forces.y < 0f && forces.magnitude - holder.position.y > 50f) playerHeldBy.isPlayerDead = true;
        holder.position += forces * Time.deltaTime;
        playerHeldBy.thisController.isGrounded = holder.position.y <= 0f;
        if (playerHeldBy.thisController.isGrounded) forces = holder.position = Vector3.zero;
    }
}

public class KnifeItem : GrabbableObject
{
    public int knifeHitForce = 1;
    public AudioSource knifeAudio;
    public AudioClip[] hitSFX = new AudioClip[0];
    private float timeAtLastDamageDealt;

    public override void ItemActivate(bool used, bool buttonDown = true) => HitKnife();

    // hits one enemy within 0.75 m, at most once every 0.43 s
    public void HitKnife(bool cancel = false)
    {
        if (cancel || Time.realtimeSinceStartup - timeAtLastDamageDealt <= 0.43f) return;
        foreach (EnemyAI enemy in EnemyAI.Near(playerHeldBy.transform.position, 0.75f).Take(1))
        {
            timeAtLastDamageDealt = Time.realtimeSinceStartup;
            enemy.HitEnemy(knifeHitForce, playerHeldBy, true);
        }
    }
}

public class Shovel : GrabbableObject
{
    public int shovelHitForce = 1;
    public AudioSource shovelAudio;
    public AudioClip[] hitSFX = new AudioClip[0];
    public bool reelingUp;

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        if (!reelingUp && (reelingUp = true)) StartCoroutine(reelUpShovel());
    }

    private IEnumerator reelUpShovel()
    {
        yield return new WaitForSeconds(0.35f);
        yield return new WaitForSeconds(0.13f); // the swing
        HitShovel(!isHeld);
        yield return new WaitForSeconds(0.3f);
        reelingUp = false;
    }

    // hits every enemy within 1.5 m
    public void HitShovel(bool cancel = false)
    {
        if (cancel) return;
        foreach (EnemyAI enemy in EnemyAI.Near(playerHeldBy.transform.position, 1.5f)) enemy.HitEnemy(shovelHitForce, playerHeldBy, true);
    }
}

public class GunAmmo : GrabbableObject { public int ammoType; }

public class ShotgunItem : GrabbableObject
{
    public int shellsLoaded = 2, gunCompatibleAmmoID;
    public bool isReloading;
    public Animator gunAnimator;

    // uses a shell and hits every enemy within 15 m: force 5 under 3.7 m, 3 under 6 m, else 2
    public void ShootGun(Vector3 shotgunPosition, Vector3 shotgunForward)
    {
        shellsLoaded = Mathf.Clamp(shellsLoaded - 1, 0, 2);
        foreach (EnemyAI enemy in EnemyAI.Near(shotgunPosition, 15f))
        {
            float distance = Vector3.Distance(enemy.transform.position, shotgunPosition);
            enemy.HitEnemy(distance < 3.7f ? 5 : distance < 6f ? 3 : 2, playerHeldBy, true);
        }
    }

    public void StartReloadGun()
    {
        if (!isReloading && shellsLoaded < 2 && (isReloading = true)) StartCoroutine(reloadGunAnimation());
    }

    private IEnumerator reloadGunAnimation()
    {
        yield return new WaitForSeconds(0.3f);
        yield return new WaitForSeconds(0.95f);
        yield return new WaitForSeconds(0.95f);
        shellsLoaded++;
        yield return new WaitForSeconds(0.45f);
        isReloading = false;
    }
}

public class PatcherTool : GrabbableObject
{
    public bool isShocking;
    public IShockableWithGun shockedTargetScript;
    public float timeSpentShocking;

    // the button locks on to a shockable target in range; letting go or losing it ends the zap
    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        if (!buttonDown) StopShocking();
        else foreach (EnemyAICollisionDetect target in FindObjectsByType<EnemyAICollisionDetect>(FindObjectsSortMode.None))
        {
            if (isShocking || !GunMeetsConditionsToShock(playerHeldBy, target.GetShockablePosition())) continue;
            shockedTargetScript = target;
            isShocking = isBeingUsed = true;
            target.ShockWithGun(playerHeldBy);
        }
    }

    public bool GunMeetsConditionsToShock(PlayerControllerB playerUsingGun, Vector3 targetPosition, float maxAngle = 80f)
        => Vector3.Distance(playerUsingGun.transform.position, targetPosition) < 13f;

    // the beam gets harder to hold the longer it runs, and breaks at 1
    public override void Update()
    {
        base.Update();
        if (!isShocking) return;
        timeSpentShocking += Time.deltaTime / 8f;
        if (timeSpentShocking >= 1f || !GunMeetsConditionsToShock(playerHeldBy, shockedTargetScript.GetShockablePosition())) StopShocking();
    }

    private void StopShocking()
    {
        isShocking = isBeingUsed = false;
        timeSpentShocking = 0f;
    }
}

public class WalkieTalkie : GrabbableObject
{
    public override void Update() => base.Update();
    public override void ItemActivate(bool used, bool buttonDown = true) => isBeingUsed = used;
}

public class StunGrenadeItem : GrabbableObject
{
    // enemies within 12 m are stunned; the local player within 11 m is flashed
    public static void StunExplosion(Vector3 explosionPosition, float enemyStunTime)
    {
        foreach (EnemyAI enemy in FindObjectsByType<EnemyAI>(FindObjectsSortMode.None))
            if (Vector3.Distance(enemy.transform.position, explosionPosition) < 12f) enemy.SetEnemyStunned(true, enemyStunTime);
        PlayerControllerB local = GameNetworkManager.Instance.localPlayerController;
        if (local != null && Vector3.Distance(local.transform.position, explosionPosition) < 11f) HUDManager.Instance.flashFilter = 1f;
    }
}

public class RadarBoosterItem : GrabbableObject
{
    public bool radarEnabled;
    private int radarBoosterNameIndex = -1;

    public override void Update() => base.Update();
    public override void ItemActivate(bool used, bool buttonDown = true) => radarEnabled = used;
    public override int GetItemDataToSave() => radarBoosterNameIndex;
    public override void LoadItemSaveData(int saveData) => radarBoosterNameIndex = saveData;
    public void Flash() => StunGrenadeItem.StunExplosion(transform.position, 1.75f);
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public GrabbableObject ItemOnlySlot, currentlyHeldObjectServer;
        public Light helmetLight;
        public bool isInsideFactory, isInHangarShipRoom, isPlayerDead, speakingToWalkieTalkie;
        public CharacterController thisController;

        private void Awake() => thisController = gameObject.AddComponent<CharacterController>();
    }
}
