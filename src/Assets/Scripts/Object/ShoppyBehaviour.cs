/*
 * Runs the shop object in a dungeon room. When the player uses it, it opens the slider shop
 * window, focuses the camera on the player, opens the door animation, and swaps the wandering
 * shopkeeper for a static one that faces the hero. Closing the window swaps them back. It also
 * acts as a memento originator for two kinds of data. Purchase names are restored from dungeon
 * data and appended back. Six upgrade levels are restored from resource data and written back. The
 * upgrades and purchases collections are passed to the shop window.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using I2.Loc;
using Extensions;
using DarkTonic.MasterAudio;
using DataStore;
using DataStore2;

public class ShoppyBehaviour : MonoBehaviour,
DataStore.Originator<DataStore2.IDungeonData>,
DataStore.Originator<DataStore2.IResourceData> {
    public Vector3 shopKeeperOffset = Vector3.zero;
    public Vector3 puffEffectOffset = Vector3.zero;

    Dictionary<UpgradeType, UpgradeData> upgrades;
    List<string> purchases;

    /// <summary>
    /// Only level is filled from saved resources. The other fields are left at their defaults here.
    /// </summary>
    public class UpgradeData {
        public int level;
        public int value;
        public int price;
        public int max;
        public Attributes.Type type;
    }

    InteractiveObject obj;

    [SerializeField]
    private List<GameObject> sliderContents;
    Animator animator;

    GameObject shopKeeper;

    public GameObject staticShopKeeperPrefab;
    public GameObject movingShopKeeperPrefab;
    public GameObject puffEffectPrefab;

    public GameObject tutorialIndicatorPrefab;
    public Vector3 tutorialIndicatorOffset;
    private GameObject tutorialIndicator;

    void Awake() {
        upgrades = new Dictionary<UpgradeType, UpgradeData>();
        purchases = new List<string>();

        obj = GetComponent<InteractiveObject>();
        if (obj == null)
            Debug.LogError("No inveractive object found!");

        // The shop is registered at its own position, and the owning cell is marked blocked.
        obj.AddToWorld(transform.position, true);
        // this makes door unbreakable
        obj.Owner.SetBlocked(true);

        animator = GetComponent<Animator>();
    }

    void Start() {
        shopKeeper = CreateMovingShopKeeper();
        // The tutorial indicator appears only when the player has two heroes or fewer. It is
        // removed on first use or on disable.
        if (tutorialIndicatorPrefab && DB.Instance.GetHeroCount() <= 2) {
            tutorialIndicator = Instantiate(tutorialIndicatorPrefab, transform.position, Quaternion.identity);
            tutorialIndicator.transform.parent = transform;
            tutorialIndicator.transform.localPosition = tutorialIndicatorOffset;
            tutorialIndicator.transform.localRotation = Quaternion.identity;
        }
    }

    void OnEnable() {
        obj.OnUse += OnUseListener;
    }

    void OnDisable() {
        obj.OnUse -= OnUseListener;
        if (tutorialIndicator) {
            Destroy(tutorialIndicator);
            tutorialIndicator = null;
        }
    }

    public void SetMemento(Memento<DataStore2.IDungeonData> memento) {
        var state = memento.GetState();
        // Appends to the existing list, so the saved purchases come first and keep their order.
        for (int i = 0; i < state.purchaseCount; i++) {
            purchases.Add(state.purchase(i));
        }
    }

    public void CreateMemento(Memento<DataStore2.IDungeonData> memento) {
        var state = memento.GetState();

        // Only purchases past the saved count are added. This relies on the first purchaseCount
        // entries matching those loaded in SetMemento.
        for (int i = state.purchaseCount; i < purchases.Count; i++) {
            state.addPurchase(purchases[i]);
        }

        memento.SetState(state);
    }

    public void SetMemento(Memento<DataStore2.IResourceData> memento) {
        var state = memento.GetState();
        // Upgrade types are taken as the integers 0 to 5. Because Add is used, loading twice
        // throws on the duplicate keys.
        var count = 6;
        for (int i = 0; i < count; i++) {
            var upgradeType = (UpgradeType)i;
            upgrades.Add(upgradeType, new UpgradeData { level = state.upgrade(upgradeType) });
        }
    }

    public void CreateMemento(Memento<DataStore2.IResourceData> memento) {
        var state = memento.GetState();
        // Each of the six types must already be in the dictionary, so SetMemento for resources has
        // to run first.
        var count = 6;
        for (int i = 0; i < count; i++) {
            var upgradeType = (UpgradeType)i;
            state.addUpgrade(upgradeType, upgrades[upgradeType].level);
        }
        memento.SetState(state);
    }

    bool OnUseListener(InteractiveObject obj, GameObject user) {
        var ch = Dungeon.active.Character;
        var camera = Camera.main.GetComponent<CameraMovementDungeon>();
        // The close callback returns the camera to the player and restores the wandering
        // shopkeeper.
        UIPanel panel = UIManager.Show(WindowType.SliderShop, (args) => {
            if (camera) {
                camera.SetTarget(ch.transform, false);
            }
            CloseShop();
        }, obj, upgrades, purchases);
        if (camera) {
            // Offsets the focus to the left so the player stays visible beside the shop panel.
            camera.Focus(ch.transform, new Vector2(-0.6f, 0), 0.25f, true);
        }
        if (animator != null) {
            animator.Set(AnimationParameters.OpenBool, true);
        }
        MasterAudio.PlaySound3DAtVector3(AudioParameters.DoorOpenA, transform.position);
        // The wandering keeper vanishes with a puff before the static one appears at the shop.
        if (shopKeeper != null) {
            if (puffEffectPrefab != null) {
                Instantiate(puffEffectPrefab, shopKeeper.transform.position + puffEffectOffset, transform.rotation);
            }
            Destroy(shopKeeper);
        }
        shopKeeper = CreateStaticShopKeeper();
        if (tutorialIndicator) {
            Destroy(tutorialIndicator);
            tutorialIndicator = null;
        }

        // Always reports the use as handled.
        return true;
    }

    void CloseShop() {
        if (shopKeeper != null) {
            if (puffEffectPrefab != null) {
                Instantiate(puffEffectPrefab, shopKeeper.transform.position + puffEffectOffset, transform.rotation);
            }
            Destroy(shopKeeper);
        }
        MasterAudio.PlaySound3DAtVector3(AudioParameters.DoorOpenA, transform.position);
        shopKeeper = CreateMovingShopKeeper();
        if (animator != null) {
            animator.Set(AnimationParameters.OpenBool, false);
        }
    }

    GameObject CreateMovingShopKeeper() {
        if (movingShopKeeperPrefab == null) {
            return null;
        }
        Cell shopSpawn = null;

        // Picks a random walkable, empty floor cell in the shop's room. If there is none, it falls
        // back to the cell under the shop.
        var cells = obj.Owner.room.floors.Where(c => c.Walkable && c.IsEmpty);
        if (cells == null || !cells.Any()) {
            shopSpawn = Dungeon.active.grid.WorldToCell(transform.position);
        } else {
            shopSpawn = cells.TakeOneRandom();
        }

        if (shopSpawn == null) {
            Debug.LogError("Could not get cell for shop keeper!");
            return null;
        }

        if (puffEffectPrefab != null) {
            Instantiate(puffEffectPrefab, shopSpawn.ToWorld() + puffEffectOffset, transform.rotation);
        }
        return Instantiate(movingShopKeeperPrefab, shopSpawn.ToWorld(), Quaternion.identity);
    }

    GameObject CreateStaticShopKeeper() {
        if (staticShopKeeperPrefab == null) {
            return null;
        }

        if (puffEffectPrefab != null) {
            Instantiate(puffEffectPrefab, transform.position + shopKeeperOffset, transform.rotation);
        }

        var heroPos = Dungeon.active.PlayerPosition;

        // Rotates the static keeper so it faces the hero's current position.
        var vecToHero = heroPos - transform.position;

        return Instantiate(staticShopKeeperPrefab,
                                 transform.position + shopKeeperOffset,
                                 Quaternion.LookRotation(vecToHero));
    }
}
