/*
 * Builds a playable dungeon scene from a seed and a level number. Awake derives separate random
 * streams from the seed and reads per-level tuning from configuration tables into a DVData.
 * CreateDungeon then runs a fixed pipeline: layout generation, grid loading, room linking, content
 * placement and game-object creation. Stateless marks (entrance, exit, obstacles, reserved and
 * path cells) are written onto grid cells and recomputed on every load, while stateful records
 * (rooms, doors, chests, gold, enemies, traps, instances) go into the dungeon data so a resumed
 * dungeon can reuse them. The grid, dvData, the rng fields and the populator are shared by every
 * stage, so the stages must run in the order CreateDungeon calls them; at the end a coroutine
 * places the hero or, on the final return to town, plays the ending sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DarkTonic.MasterAudio;
using DigitalOpus.MB.Core;
using DataStore2;
using Extensions;
using I2.Loc;

/// <summary>
/// MonoBehaviour that does all of its work from Awake and leaves a Dungeon root object behind. Its
/// public fields are inspector tuning values, and enemiesPerRoomMax among them is overwritten from
/// configuration by LoadVariables.
/// </summary>
public class DungeonCreator : MonoBehaviour
{
    /// <summary>
    /// Switches and atlas results for combining each room's meshes. BakeMesh uses the given atlas
    /// results when texture baking is off and builds its own atlas when useTexBaking is on.
    /// </summary>
    [Serializable]
    public class MeshBakerOptions
    {
        public bool useMeshBaking;
        public bool useTexBaking;

        public MB2_TextureBakeResults wallTexBakeResults;
        public MB2_TextureBakeResults decorTexBakeResults;
        public MB2_TextureBakeResults gridBakeResults;
    }

    /// <summary>
    /// Asset references for wall geometry, doors, content and characters. The loot-table assets are
    /// turned into LootTables that all draw from rng, so every geometry variation picked through
    /// this class comes from one seeded stream.
    /// </summary>
    [Serializable]
    public class Prefabs
    {
        /// <summary>
        /// Assigned in Awake from the last derived seed slot, random[11]. Wall, door and breakable
        /// prefab picks all share it, so the order of their queries decides which variants appear
        /// for a given seed.
        /// </summary>
        [HideInInspector]
        public PseudoRandom rng;

        public LootTableAssetPrefab wallGeoPrefabs;
        public LootTableAssetPrefab wallShortGeoPrefabs;
        
        public LootTableAssetPrefab wallCornerGeoPrefabs;
        public LootTableAssetPrefab wallCornerShortGeoPrefabs;

        public LootTableAssetPrefab wallStepGeoPrefabs;
        public LootTableAssetPrefab wallStepCornerGeoPrefabs;

        public LootTableAssetPrefab wallBgFrontGeoPrefabs;
        public LootTableAssetPrefab wallBgBackGeoPrefabs;

        public LootTableAssetPrefab wallBgCornerInGeoPrefabs;
        public LootTableAssetPrefab wallBgCornerOutGeoPrefabs;

        public LootTableAssetPrefab wallBgDoorFrontGeoPrefabs;
        public LootTableAssetPrefab wallBgDoorBackGeoPrefabs;

        public LootTableAssetPrefab doorPrefabs;

        public GameObject floorGridPrefab;
        public GameObject campGridPrefab;
        public GameObject dungeonPrefab;

        public GameObject gameEndPopupContent;

        public List<GameObject> instancePrefabs;

        public ResourceAsset heroAssets;
        public ResourceAsset heroSkinAssets;
        public ResourceAsset enemyAssets;
        public ResourceAsset lootAssets;
        public ResourceAsset trapAssets;
        public ResourceAsset specialAssets;

        public LootTableAssetPrefab breakablePrefabs;

        /// <summary>
        /// Names looked up in specialAssets when chests, doors, exits and the ending creature are
        /// instantiated. tailLockerAssetName is stored as a trap name instead and is loaded later
        /// through trapAssets.
        /// </summary>
        public string chestAssetName;
        public string chestBigAssetName;
        public string doorBossAssetName;
        public string doorTrapAssetName;
        public string exitAssetName;
        public string exitCampAssetName;
        public string exitDragonAssetName;
        public string grimreaperAssetName;
        public string tailLockerAssetName;
    }

    [Serializable]
    public class LootTables
    {
        public LootTableAssetPreRoom rooms;
        public LootTableAssetBundle levelUpLoot;
    }

    /// <summary>
    /// Awake sets this whole field to null whenever dungeon state data exists, so these values are
    /// only present when the scene runs without saved data.
    /// </summary>
    [Serializable]
    public class OverrideVariables
    {
        public LootTableAssetBundle lootTable;

        public int minRoomSize = -1;
        public int maxRoomSize = -1;
        public int roomCount = -1;
        public int exitCount = -1;
        public int enemyCount = -1;
    }

    public MeshBakerOptions meshBakerOptions;
    [SerializeField]
    public Prefabs prefabs;
    public LootTables lootTables;

    /// <summary>
    /// Fetched in CreateDungeon only when populate is true. PopulateRoom is reached only when this
    /// is non-null and populate is still on.
    /// </summary>
    private DungeonPopulator populator;
    /// <summary>
    /// Filled by LoadVariables through the out parameter in Awake. Content placement, object
    /// creation and the public CreateEnemy and GetRandomEnemyPrefab read it long after Awake has
    /// returned.
    /// </summary>
    private DVData dvData;

    public OverrideVariables overrideVariables;

    /// <summary>
    /// Upper fraction of non-entrance rooms that may get no enemies. GenerateStatefulContent floors
    /// the product with the room count and then draws how many rooms to actually skip.
    /// </summary>
    [Range(0f, 1f)]
    public float emptyRoomsPerDungeonChance;
    /// <summary>
    /// Awake samples this curve at size / maxRoomSize for each allowed size, so only the x range
    /// from minRoomSize/maxRoomSize up to 1 matters, and negative values are clamped to 0.
    /// </summary>
    public AnimationCurve roomWidthPdf;                 // Probability density function of the generated room widths
    public AnimationCurve roomHeightPdf;                // Probability density function of the generated room heights
    public GameObject welcomeHeroContent;               // Content prefab for the welcome hero popup

    [HideInInspector]
    public Grid grid;
    /// <summary>
    /// Replaced in Awake by a stream seeded from slot 0. LoadVariables (pair2int, obstacleCount)
    /// and all content generation draw from it, and CreateDungeon sets it to null once content
    /// exists.
    /// </summary>
    private PseudoRandom rng;

    /// <summary>
    /// Wall geometry tables built by InitializeWallLootTables just before room objects are created.
    /// Each table shares prefabs.rng and is filtered by dvData.level.
    /// </summary>
    private LootTable<LTPrefab> ltWall;
    private LootTable<LTPrefab> ltWallShort;
    private LootTable<LTPrefab> ltWallCorner;
    private LootTable<LTPrefab> ltWallCornerShort;
    private LootTable<LTPrefab> ltWallStep;
    private LootTable<LTPrefab> ltWallStepCorner;
    private LootTable<LTPrefab> ltWallBgFront;
    private LootTable<LTPrefab> ltWallBgBack;
    private LootTable<LTPrefab> ltWallBgInCorner;
    private LootTable<LTPrefab> ltWallBgOutCorner;
    private LootTable<LTPrefab> ltWallBgDoorFront;
    private LootTable<LTPrefab> ltWallBgDoorBack;

    /// <summary>
    /// Used only when DungeonState has no dungeon data; otherwise Awake replaces both values with
    /// the saved seed and level.
    /// </summary>
    public int seed = 1337;
    public int level = 1;
    public float herodropSoundFxDelay = 0.3f;

    public bool createMeshes = true;
    public bool populate = true;

    /// <summary>
    /// Per-room caps used as the lower bound of each room's bucket size when content is spread over
    /// rooms. obstaclesPerRoomMax also sets the range of the total obstacle count in LoadVariables.
    /// </summary>
    public int chestsPerRoomMax = 1;
    public int enemiesPerRoomMax = 3;
    public int valuablesPerRoomMax = 2;
    public int instancesPerRoomMax = 1;
    public int mineablesPerRoomMax = 1;
    public int trapsPerRoomMax = 2;
    public int obstaclesPerRoomMax = 2;

    /// <summary>
    /// Asset names handed to the hero on an entry while resources.levelUnlocked is 0 or less. They
    /// are created through dungeon.CreateItem in SpawnPlayers.
    /// </summary>
    public List<string> firstLevelEquipments = new List<string>();

    /// <summary>
    /// Order matters here: seed and level are fixed first, the seed streams are derived, the
    /// variables are loaded with rng already set, the module streams are assigned, and only then is
    /// the dungeon built. A throw or a false result from CreateDungeon is logged rather than
    /// rethrown.
    /// </summary>
    private void Awake()
    {
        // Create a new grid
        grid = new Grid();

        // Fetch initial seed and level from prefs
        DataStore2.IDungeonData ddata = DungeonState.ddata;
        // Saved data wins over the inspector values, and the test overrides are dropped with it.
        if (ddata != null) {
            seed = ddata.seed;
            level = ddata.level;

            overrideVariables = null;
        } else {
            Debug.LogWarning("No dungeon state data -- creating test environment");
        }

        // Create the initial master rng
        rng = new PseudoRandom(seed, level);

        // Create and initialise random sequences for each module
        int[] random = new int[12];
        // Twelve seeds are drawn in a fixed order from the master stream. Each consumer gets its
        // own stream, so the number of draws one module makes never shifts what another module
        // receives for the same seed and level.
        for (int i=0; i<random.Length; i++) {
            random[i] = rng.Next();
        }

        int ri = 0;
        // The master stream is replaced by the stream from slot 0, and this new stream is the one
        // LoadVariables and the content passes consume.
        rng = new PseudoRandom(random[ri], level);
        ri++;

        // Load dungeon variables
        Performance pLoad = new Performance();
        {
            pLoad.Start("load-variables");
            // Must run after rng is reseeded, because pair2int and the obstacle count draw from
            // rng while the tables are filled.
            LoadVariables(seed, level, out dvData);
            pLoad.Stop();
        }

        // Builds weighted size tables only when both bounds are positive. With the fixed bounds 6
        // and 10, the sizes 6 to 10 get the curve values at 0.6, 0.7, 0.8, 0.9 and 1.0 as weights,
        // and any negative value becomes 0.
        if (dvData.minRoomSize > 0 && dvData.maxRoomSize > 0) {
            dvData.roomWidthPdf = new LootTable<LTValue<int>>();
            dvData.roomHeightPdf = new LootTable<LTValue<int>>();
            for (int i = dvData.minRoomSize; i <= dvData.maxRoomSize; i++) {
                float value = Mathf.Max(0f, roomWidthPdf.Evaluate((float)i/(float)dvData.maxRoomSize));
                dvData.roomWidthPdf.Add(new LTValue<int>(i, value));
                dvData.roomHeightPdf.Add(new LTValue<int>(i, Mathf.Max(0f, roomHeightPdf.Evaluate((float)i/(float)dvData.maxRoomSize))));
            }
        }

        // Set random number generators for used modules
        DungeonGenerator.rng = new PseudoRandom(random[ri], level);
        // Slot map: 1 level generator, 2 FloorMaker, 3 populator, 4 and 5 room width and height
        // tables, 6 room table, 7 trap-room table, 8 enemy table, 10 instance table, 11 prefab
        // picks.
        ri++;

        FloorMaker fm = GetComponent<FloorMaker>();
        if (fm != null) {
            fm.rng = new PseudoRandom(random[ri], level);
        }
        // The index advances even when the component or table is absent, so every later consumer
        // keeps the same slot whatever components are attached or tables were built.
        ri++;

        DungeonPopulator dp = GetComponent<DungeonPopulator>();
        if (dp != null) {
            dp.rng = new PseudoRandom(random[ri], level);
        }
        ri++;

        // These tables exist only when the room-size block above ran, hence the null checks.
        if (dvData.roomWidthPdf != null) {
            dvData.roomWidthPdf.rng = new PseudoRandom(random[ri], level);
        }
        ri++;

        if (dvData.roomHeightPdf != null) {
            dvData.roomHeightPdf.rng = new PseudoRandom(random[ri], level);
        }
        ri++;

        if (dvData.ltRooms != null) {
            dvData.ltRooms.rng = new PseudoRandom(random[ri], level);
        }
        ri++;

        if (dvData.ltTrapRooms != null) {
            dvData.ltTrapRooms.rng = new PseudoRandom(random[ri], level);
        }
        ri++;

        if (dvData.ltEnemies != null) {
            dvData.ltEnemies.rng = new PseudoRandom(random[ri], level);
        }
        ri++;

        ri++;

        if (dvData.ltInstances != null) {
            dvData.ltInstances.rng = new PseudoRandom(random[ri], level);
        }
        ri++;

        prefabs.rng = new PseudoRandom(random[ri], level);
        ri++;

        // success stays false when CreateDungeon throws, so the finally block reports both the
        // exception path and the false-return path with one message.
        bool success = false;
        try {
            success = CreateDungeon(dvData);
        } catch (System.Exception e) {
            Debug.LogErrorFormat("Fatal error when creating dungeon at level {0} with seed {1}, trying again..", level, seed);
            Debug.LogException(e);
        } finally {
            if (!success) {
                Debug.LogErrorFormat("Could not create dungeon at level {0} with seed {1}, trying again..", level, seed);
                if (GameState.UseBackend) {
                    // With a backend, a new dungeon is requested at the same level with a fixed
                    // seed. Without a backend nothing retries and the scene is left as it is.
                    GameState.NextDungeon(level, 1337);
                }
            }
        }
    }

    /// <summary>
    /// Runs the generation pipeline and returns false at the first stage that fails. Stateless grid
    /// marks are produced before stateful records, because the record passes read the entrance room
    /// and the Reserved, Path and Object marks left by the stateless passes.
    /// </summary>
    private bool CreateDungeon(DVData dvData)
    {
        Performance totalPerf = new Performance();
        totalPerf.Start("Dungeon generation");

        Performance performance = new Performance();

        performance.Start("generate-level");
        var genData = default(DungeonGenerator.GOData);
        // Fills genData with room rectangles, rooms and tunnels, which every later stage reads.
        if (!GenerateLevel(dvData, out genData)) {
            Debug.LogError("Failed to generate level, aborting dungeon creation.");
            return false;
        }
        performance.Stop();

        performance.Start("load-grid");
        // Load the grid from data and verify that it is not out of bounds or corrupted
        if (!LoadGrid(genData)) {
            Debug.LogError("Failed to load grid, aborting dungeon creation.");
            return false;
        }
        performance.Stop();

        // Find the rooms' neighboring rooms based on adjacency
        performance.Start("connect-rooms");
        // The neighbour lists computed here are copied into each room's stored record by the
        // stateful passes.
        ConnectRooms(genData);
        performance.Stop();

        performance.Start("generate-content");

        // Generate stateful content data or load previously generated from back-end
        DSData dsData = new DSData() {ddata = DungeonState.ddata, hdata = DungeonState.hdata};
        // Local test run: a fresh dungeon record with fixed starting resources, a hero from
        // GeneratePlayers and progress Entering. The result is published to DungeonState so code
        // reading the static state sees the same objects.
        if (!GameState.UseBackend) {
            // Create a local test dungeon
            DataStore.IDataStorage design = DataStore.DB.Instance;
            dsData.ddata = design.CreateDungeon();
            dsData.ddata.level = level;
            dsData.ddata.seed = seed;

            GeneratePlayers(ref dsData);

            dsData.ddata.resources = design.CreateResources();
            dsData.ddata.resources.addUpgrade(UpgradeType.Shop, 1);
            dsData.ddata.resources.gold = 1000;
            dsData.ddata.resources.gems = 100;
            dsData.ddata.progress = Progress.Entering;
            DungeonState.ddata = dsData.ddata;
            DungeonState.hdata = dsData.hdata;
        }

        // Stateless marks are rebuilt on every load, including loads that reuse saved records,
        // because they live only on the grid and are derived again from the seeded streams.
        GenerateStatelessContentPreroom(genData);
        GenerateStatelessContent(genData);

        if (GameState.UseBackend) {
            if (dsData.ddata.progress == Progress.Uninitialized) {
                Debug.LogError("Dungeon data is uninitialized! Should not happen!");
            }

            // Loaded records are unpacked before progress is inspected and before any new records
            // are added to them.
            dsData.ddata.unpack();

            // Only progress Uninitialized or Initialized counts as a fresh dungeon. Any other
            // progress keeps the saved records untouched and skips hero post-processing.
            bool hasState = dsData.ddata.progress != Progress.Uninitialized && dsData.ddata.progress != Progress.Initialized;
            if (!hasState) {
                GenerateStatefulContentPreroom(genData, dsData);
                GenerateStatefulContent(genData, dvData, dsData);
                PostProcessLoadedContent(dsData);
                dsData.ddata.progress = Progress.Entering;
            }
        } else {
            // The local path always generates, since its test record was just created empty.
            GenerateStatefulContentPreroom(genData, dsData);
            GenerateStatefulContent(genData, dvData, dsData);
            PostProcessLoadedContent(dsData);
        }

        performance.Stop();

        // From here on rng is null. Later randomness comes from the module streams, for example
        // prefabs.rng for wall, door and breakable variants and the enemy table's own stream.
        rng = null;

        // Get handle for populator if needed later
        if (populate) {
            // The populator handle is taken only when populate is on, and PopulateRoom calls are
            // guarded on both conditions.
            populator = GetComponent<DungeonPopulator>();
        }

        // Create game objects for the dungeon
        if (createMeshes)
        {
            performance.Start("create-game-objects");

            // Load assets for inventory items
            for (int i=0; i<dsData.ddata.inventoryCount; i++) {
                DataStore2.IItemData idata = dsData.ddata.inventory(i);
                if (idata.deleted) {
                    continue;
                }
                if (AssetLoader.ContainsAsset(idata.name)) {
                    continue;
                }

                var prefab = prefabs.lootAssets.Load<GameObject>(idata.name);
                if (prefab != null) {
                    AssetLoader.IncludeAsset(prefab);
                } else {
                    Debug.LogWarning("Loot asset " + idata.name + " not defined as resource! NOT LOADING!");
                }
            }

            // Load assets for items in the dungeon
            for (int i=0; i<dsData.ddata.itemCount; i++) {
                DataStore2.IItemData idata = dsData.ddata.item(i);
                if (idata.deleted) {
                    continue;
                }
                if (AssetLoader.ContainsAsset(idata.name)) {
                    continue;
                }

                var prefab = prefabs.lootAssets.Load<GameObject>(idata.name);
                if (prefab != null) {
                    AssetLoader.IncludeAsset(prefab);
                } else {
                    Debug.LogWarning("Loot asset " + idata.name + " not defined as resource! NOT LOADING!");
                }
            }

            // Any failing object stage aborts here with false, which Awake reports as a failed
            // dungeon.
            if (!CreateGameObjects(grid, genData, dsData)) {
                return false;
            }
            performance.Stop();
        }

        totalPerf.Stop();

        // Dungeon generated successfully
        return true;
    }

    #region Load variables
    /// <summary>
    /// Fills a new DVData for the level from the configuration tables and inspector assets. Level 0
    /// takes an early exit with a single room and only a floor-gold table. Other levels read counts
    /// and ratios from the Dungeon_cnf row and build room, instance, enemy, trap and loot tables,
    /// each filtered by the level.
    /// </summary>
    private void LoadVariables(int seed, int level, out DVData data)
    {
        data = new DVData();

        data.level = level;

        data.ltRooms = lootTables.rooms.ToLootTable();
        data.ltRooms.level = level;

        data.ltTrapRooms = new LootTable<LTPreRoom>();
        data.ltTrapRooms.level = level;

        data.lootLevelUp = lootTables.levelUpLoot.ToLootTable();
        data.lootLevelUp.level = level;

        // At level 0 the enemy, chest, breakable, instance and trap tables are never assigned, so
        // Awake's null checks skip their streams.
        if (data.level == 0) {

            /*
             *  LEVEL 0 special case
             */

            data.roomCount = 1;

            // Included because gold records of type Gems load this prefab by name in
            // CreateGoldGameObjects.
            var heroTail = prefabs.lootAssets.Load<GameObject>("herotailA_pre");
            if (heroTail != null) {
                AssetLoader.IncludeAsset(heroTail);
            }

            data.lootFloorGold = new LootTable<LTGameObject>();
            data.lootFloorGold.level = level;

            // Every Gold row is used at level 0 regardless of lvl_range, with item level 0 and
            // equal probability 1.
            MiniCSV.Records recordLootCnf = Configurations.FindRecord("Loot_cnf");
            foreach (string entry in recordLootCnf.Keys) {
                DataStore2.ItemType itemType = (DataStore2.ItemType)Enum.Parse(typeof(DataStore2.ItemType), recordLootCnf.Get<string>(entry, "type"));
                if (itemType != DataStore2.ItemType.Gold) {
                    continue;
                }

                // Loot_cnf keys may carry a ':' suffix. Only the part before it names the asset,
                // so keys "x:2" and "x" both load prefab "x" while staying separate rows.
                int separatorIndex = entry.IndexOf(':');
                string assetName = separatorIndex < 0 ? entry : entry.Substring(0, separatorIndex);
                var prefab = prefabs.lootAssets.Load<GameObject>(assetName);
                if (prefab != null) {
                    AssetLoader.IncludeAsset(prefab);
                } else {
                    Debug.LogWarning("Loot asset " + assetName + " not defined as resource! NOT LOADING!");
                    continue;
                }

                int minCount = 0;
                int maxCount = recordLootCnf.Get<int>(entry, "max_drop");
                int cost = recordLootCnf.Get<int>(entry, "value");
                data.lootFloorGold.Add(new LTGameObject() { name = assetName, minCount = minCount, maxCount = maxCount, ilevel = 0, cost = cost, type = itemType, probability = 1f } );
            }

            return;
        }

        // Fixed room size bounds for every level above 0. Awake turns them into the weighted size
        // tables.
        data.minRoomSize = 6;
        data.maxRoomSize = 10;

        // The Dungeon_cnf row is selected by the level written as plain decimal text, for example
        // "7" for level 7.
        Query query = Query.Create("Dungeon_cnf", string.Format("{0:D}", data.level));

        // Reads a config cell as either "v" or "v/min/max". The three-part form adds a random draw
        // between min and max, with max reachable because of the +1: "4/1/3" gives 4 plus 1 to 3,
        // so 5 to 7. An empty cell gives 0, a two-part cell uses only its first number, and
        // unparsable parts count as 0.
        Func<string, int> pair2int = (name) =>
        {
            string str = Configurations.FindValue<string>(query.Get(name));

            if (string.IsNullOrEmpty(str)) {
                return 0;
            }

            string[] str_splitted = str.Split('/');

            int value = 0;
            int min = 0;
            int max = 0;
            int.TryParse(str_splitted[0], out value);

            if (str_splitted.Length == 3) {
                int.TryParse(str_splitted[1], out min);
                int.TryParse(str_splitted[2], out max);

                value = value + rng.Next(min, max + 1);
            }

            return value;
        };

        // Read as a plain integer, so the ranged "v/min/max" form does not apply to the enemy
        // count.
        data.enemyCount = Configurations.FindValue<int>(query.Get("enemies"));
        data.roomCount = pair2int("rooms");
        data.preroomCount = pair2int("pre_rooms");
        data.breakableCount = pair2int("breakables");
        data.chestCount = pair2int("chests");
        data.bigChestCount = pair2int("big_chests");
        data.instanceCount = pair2int("instances");
        data.trapCount = pair2int("traps");
        data.floorGoldCount = pair2int("golds");
        data.goldBase = pair2int("base_gold");
        data.goldRatio = Configurations.FindValue<float>(query.Get("gold_ratio"));
        data.gearRatio = Configurations.FindValue<float>(query.Get("gear_ratio"));
        data.consuRatio = Configurations.FindValue<float>(query.Get("consu_ratio"));
        data.runeRatio = Configurations.FindValue<float>(query.Get("rune_ratio"));
        // Overwrites the inspector value with the per-room enemy cap that GenerateStatefulContent
        // uses as the upper bound of its per-room draw.
        enemiesPerRoomMax = Configurations.FindValue<int>(query.Get("mmax_perroom"));
        data.trapRoomChance = Configurations.FindValue<float>(query.Get("trap_room"));

        // The fallback room entry requires at least 2 obstacles below level 16 and at least 1 from
        // level 16 on.
        int obstacles = level >= 16 ? 1 : 2;
        LootTable<LTPreRoom> ltRooms = data.ltRooms;
        {
            LTPreRoom entry = new LTPreRoom();
            entry.name = string.Empty;  // Empty name denotes a "default" room in case no room gets generated from the loot table
            entry.probability = 3;
            entry.minCount = obstacles;
            ltRooms.Add(entry);
        }

        // Below level 16 the obstacle total is drawn between 60% and 100% of rooms times
        // obstaclesPerRoomMax. With 5 rooms and a cap of 2, maximum is 10 and minimum is Round(6)
        // = 6, and the draw excludes the top value, giving 6 to 9. From level 16 on the count is
        // not set here.
        if (level < 16) {
            float percentage = 0.6f;
            int maximum = data.roomCount * obstaclesPerRoomMax;
            int minimum = Mathf.RoundToInt(maximum * percentage);
            data.obstacleCount = rng.Next(minimum, maximum);
        }

        // Turns the base gold and the content counts into per-category values. bigChestValue is
        // needed further down to filter which items may appear in big chests.
        SheetUtils.interactiveValues(data.goldBase, data.breakableCount, data.chestCount, data.bigChestCount, data.floorGoldCount,
            out data.breakableValue, out data.chestValue, out data.bigChestValue, out data.floorGoldValue);

        data.ltInstances = new LootTable<LTValue<string>>();
        data.ltInstances.level = level;
        {
            // Instance rows are filtered by lvl_range: "a-b" admits levels a to b inclusive, a
            // single number admits only that level, and an empty range skips the row. The "type"
            // column, read into the reused lvl_range variable, sends the row to the mini-instance
            // table, the room table or the trap-room table.
            MiniCSV.Records recordInstanceCnf = Configurations.FindRecord("Instance_cnf");
            foreach (string key in recordInstanceCnf.Keys) {
                int min_level = 0;
                int max_level = 0;

                string lvl_range = recordInstanceCnf.Get<string>(key, "lvl_range");
                if (string.IsNullOrEmpty(lvl_range)) {
                    continue;
                }

                string[] str_splitted = lvl_range.Split('-');
                if (str_splitted.Length > 1) {
                    int.TryParse(str_splitted[0], out min_level);
                    int.TryParse(str_splitted[1], out max_level);
                    if (level < min_level || level > max_level) {
                        continue;
                    }
                } else {
                    int.TryParse(str_splitted[0], out min_level);
                    if (level != min_level) {
                        continue;
                    }
                    max_level = min_level;
                }

                lvl_range = recordInstanceCnf.Get<string>(key, "type");

                if (lvl_range == InstanceType.Mini.ToString()) {
                    data.ltInstances.Add(new LTValue<string>() { value = key, probability = recordInstanceCnf.Get<int>(key, "prob"), minLevel = min_level, maxLevel = max_level, minCount = 0, maxCount = data.instanceCount });
                } else if (lvl_range == InstanceType.DecoRoom.ToString()) {
                    data.ltRooms.Add(new LTPreRoom() { name = key, probability = recordInstanceCnf.Get<int>(key, "prob"), minLevel = min_level, maxLevel = max_level, minCount = 0, maxCount = 1 });
                } else if (lvl_range == InstanceType.TrapRoom.ToString()) {
                    // dvData is the same storage as data here, because Awake passes the dvData
                    // field as the out argument, so this adds to the table just created on data.
                    dvData.ltTrapRooms.Add(new LTPreRoom() { name = key, probability = recordInstanceCnf.Get<int>(key, "prob"), minLevel = min_level, maxLevel = max_level, minCount = 0, maxCount = 1 });
                }
            }

            data.ltEnemies = new LootTable<LTValue<string>>();
            data.ltEnemies.level = level;
            {
                // Rows with enabled 0 or an empty range are skipped. Admitted enemies get the
                // current level as both level bounds, so the table's level filter always lets them
                // through, each with probability 1 and a per-room maximum taken from mmax_inroom.
                MiniCSV.Records recordEnemyCnf = Configurations.FindRecord("Enemy_cnf");
                foreach (string key in recordEnemyCnf.Keys) {
                    int enabled = recordEnemyCnf.Get<int>(key, "enabled");
                    if (enabled == 0) {
                        continue;
                    }

                    int min_level = 0;
                    int max_level = 0;

                    string lvl_range = recordEnemyCnf.Get<string>(key, "lvl_range");
                    if (string.IsNullOrEmpty(lvl_range)) {
                        continue;
                    }

                    string[] str_splitted = lvl_range.Split('-');
                    if (str_splitted.Length > 1) {
                        int.TryParse(str_splitted[0], out min_level);
                        int.TryParse(str_splitted[1], out max_level);
                        if (level < min_level || level > max_level) {
                            continue;
                        }
                    } else {
                        int.TryParse(str_splitted[0], out min_level);
                        if (level != min_level) {
                            continue;
                        }
                        max_level = min_level;
                    }

                    int mmax_inroom = recordEnemyCnf.Get<int>(key, "mmax_inroom");
                    data.ltEnemies.Add(new LTValue<string>() { value = key, probability = 1f, minLevel = level, maxLevel = level, minCount = 0, maxCount = mmax_inroom });
                }

                // Trap names come from the "key" column of level-filtered Trap_cnf rows, and rows
                // without a key are dropped. The list order matters, because trap placement starts
                // at a random index and walks forward through it.
                data.traps = new List<string>();
                {
                    MiniCSV.Records recordTrapCnf = Configurations.FindRecord("Trap_cnf");
                    foreach (string key in recordTrapCnf.Keys) {
                        int min_level = 0;
                        int max_level = 0;

                        string lvl_range = recordTrapCnf.Get<string>(key, "lvl_range");
                        if (string.IsNullOrEmpty(lvl_range)) {
                            continue;
                        }

                        string[] str_splitted = lvl_range.Split('-');
                        if (str_splitted.Length > 1) {
                            int.TryParse(str_splitted[0], out min_level);
                            int.TryParse(str_splitted[1], out max_level);
                            if (level < min_level || level > max_level) {
                                continue;
                            }
                        } else {
                            int.TryParse(str_splitted[0], out min_level);
                            if (level != min_level) {
                                continue;
                            }
                            max_level = min_level;
                        }

                        lvl_range = recordTrapCnf.Get<string>(key, "key");
                        if (string.IsNullOrEmpty(lvl_range)) {
                            continue;
                        }
                        data.traps.Add(lvl_range);
                    }

                    // One pass over Loot_cnf fills all five loot tables. A row can land in several
                    // of them, each time weighted by its own column (breakable, chest, enemy,
                    // bigchest), and gold rows always go to floor gold.
                    data.lootFloorGold = new LootTable<LTGameObject>();
                    data.lootFloorGold.level = level;

                    data.lootBreakable = new LootTable<LTGameObject>();
                    data.lootBreakable.level = level;

                    data.lootChest = new LootTable<LTGameObject>();
                    data.lootChest.level = level;

                    data.lootEnemy = new LootTable<LTGameObject>();
                    data.lootEnemy.level = level;

                    data.lootBigChest = new LootTable<LTGameObject>();
                    data.lootBigChest.level = level;
                    {
                        MiniCSV.Records recordLootCnf = Configurations.FindRecord("Loot_cnf");
                        foreach (string entry in recordLootCnf.Keys) {
                            int separatorIndex = entry.IndexOf(':');
                            string assetName = separatorIndex < 0 ? entry : entry.Substring(0, separatorIndex);

                            int min_level = 0;
                            int max_level = 0;

                            string lvl_range = recordLootCnf.Get<string>(entry, "lvl_range");
                            if (string.IsNullOrEmpty(lvl_range)) {
                                continue;
                            }

                            string[] parts = lvl_range.Split('-');
                            if (parts.Length > 1) {
                                int.TryParse(parts[0], out min_level);
                                int.TryParse(parts[1], out max_level);
                                if (level < min_level || level > max_level) {
                                    continue;
                                }
                            } else {
                                int.TryParse(parts[0], out min_level);
                                if (level != min_level) {
                                    continue;
                                }
                                max_level = min_level;
                            }

                            // A row whose asset is missing is skipped for every table, so no table
                            // can hand out an item that has no prefab.
                            var prefab = prefabs.lootAssets.Load<GameObject>(assetName);
                            if (prefab != null) {
                                AssetLoader.IncludeAsset(prefab);
                            } else {
                                Debug.LogWarning("Loot asset " + assetName + " not defined as resource! NOT LOADING!");
                                continue;
                            }

                            int minCount = 0;
                            int maxCount = recordLootCnf.Get<int>(entry, "max_drop");
                            int item_level = recordLootCnf.Get<int>(entry, "item_level");
                            int cost = recordLootCnf.Get<int>(entry, "value");
                            // Enum.Parse throws on an unknown type name, and the exception travels
                            // up to the catch in Awake, which treats the whole dungeon as failed.
                            DataStore2.ItemType type = (DataStore2.ItemType)Enum.Parse(typeof(DataStore2.ItemType), recordLootCnf.Get<string>(entry, "type"));

                            // floor gold
                            if (type == DataStore2.ItemType.Gold) {
                                data.lootFloorGold.Add(new LTGameObject() { name = assetName, minCount = minCount, maxCount = maxCount, ilevel = item_level, cost = cost, type = type, probability = 1f } );
                            }

                            // breakables
                            float breakable = recordLootCnf.Get<float>(entry, "breakable");
                            if (breakable > 0.0f) {
                                data.lootBreakable.Add(new LTGameObject() { name = assetName, minCount = minCount, maxCount = maxCount, ilevel = item_level, cost = cost, type = type, probability = breakable } );
                            }

                            // chests
                            float chest = recordLootCnf.Get<float>(entry, "chest");
                            if (chest > 0f) {
                                data.lootChest.Add(new LTGameObject() { name = assetName, minCount = minCount, maxCount = maxCount, ilevel = item_level, cost = cost, type = type, probability = chest } );
                            }

                            // enemies
                            float enemy = recordLootCnf.Get<float>(entry, "enemy");
                            if (enemy > 0f) {
                                data.lootEnemy.Add(new LTGameObject() { name = assetName, minCount = minCount, maxCount = maxCount, ilevel = item_level, cost = cost, type = type, probability = enemy } );
                            }

                            // big chests
                            float bigchest = recordLootCnf.Get<float>(entry, "bigchest");
                            // A big chest can only contain items whose cost fits within the total
                            // big-chest value.
                            if (bigchest > 0.0f && data.bigChestValue >= cost) {
                                data.lootBigChest.Add(new LTGameObject() { name = assetName, minCount = minCount, maxCount = maxCount, ilevel = item_level, cost = cost, type = type, probability = bigchest } );
                            }
                        }

                        Debug.LogFormat("Loading variables for dungeon level {0}", level);
                    }
                }
            }
        }
    }
    #endregion

    #region Generate level

    /// <summary>
    /// Runs the generator's steps in order (layout, compaction, finalising, tunnels) to fill
    /// genData, and always reports success.
    /// </summary>
    private bool GenerateLevel(DVData data, out DungeonGenerator.GOData genData)
    {
        DungeonGenerator.GenerateLevel2(data, out genData, 100, 25);
        DungeonGenerator.CompressLevel(data, genData, 10);
        DungeonGenerator.Finalize(data, genData);
        DungeonGenerator.GenerateTunnels(data, genData);
        return true;
    }

    /// <summary>
    /// Refuses to build the grid until the generator has produced room rectangles. Otherwise the
    /// grid's own FromData decides the result.
    /// </summary>
    private bool LoadGrid(DungeonGenerator.GOData genData)
    {
        if (genData.rects == null) {
            Debug.LogError("Rooms have not been generated for this dungeon data. Call GenerateLevel() first.");
            return false;
        }

        return grid.FromData(genData);
    }

    /// <summary>
    /// Clears the static caretaker bindings and unloads the included assets, since both are static
    /// and would otherwise outlive this scene.
    /// </summary>
    private void OnDestroy()
    {
        DataStore.Caretaker.Clear();
        AssetLoader.UnloadAssets();
    }

    private void LoadRandomGrid(int width, int height)
    {
        grid.FromRandom(width, height);
    }

    /// <summary>
    /// Each room finds its neighbouring rooms by adjacency on the loaded grid, so this must run
    /// after LoadGrid.
    /// </summary>
    private void ConnectRooms(DungeonGenerator.GOData genData)
    {
        foreach (var room in genData.rooms) {
            room.CalculateNeighbors();
        }
    }

    /// <summary>
    /// Handles the authored (premade) rooms. It picks one entrance and one exit from all their
    /// authored points, then marks the cells of their fixed prefabs, tagging named ones with their
    /// special-asset index and adding those cells to genData.specials.
    /// </summary>
    private void GenerateStatelessContentPreroom(DungeonGenerator.GOData genData)
    {
        // Generate indices for the premade starting point and exit
        var rooms = genData.rooms.Where(r => r.isPremade);
        if (!rooms.IsNullOrEmpty()) {
            // Starting points of all premade rooms are pooled before one is picked. Authored
            // coordinates are relative to the room rectangle, so row = yMin + y and column = xMin
            // + x.
            var points = rooms.SelectMany(r => r.featureData.startingPoints.Select(c => new RoomCoord<DataStore.CoordData, Room>(c, r)));
            var point = points.TakeOneRandom(rng);
            if (point != null) {
                var room = point.room;
                var coord = point.coord;
                var cell = grid.GetCell(room.rect.yMin + coord.y, room.rect.xMin + coord.x);
                // A premade entrance is Blocked as well, so SpawnPlayers walks the hero off it to
                // a free neighbour.
                cell.RaiseType(Cell.Type.StartingPoint | Cell.Type.Blocked);
                cell.Tag = -1;  // Invalid prefab
                genData.entrance = cell;
            }

            var exits = rooms.SelectMany(r => r.featureData.exitPoints.Select(c => new RoomCoord<DataStore.CoordData, Room>(c, r)));
            var exit = exits.TakeOneRandom(rng);
            if (exit != null) {
                var room = exit.room;
                var coord = exit.coord;
                var cell = grid.GetCell(room.rect.yMin + coord.y, room.rect.xMin + coord.x);
                cell.RaiseType(Cell.Type.ExitPoint);
                cell.Tag = -1;  // Invalid prefab
                genData.exit = cell;
            }
        }

        // Generate indices for the premade prefabs (chests not included)
        foreach (var room in rooms) {
            foreach (DataStore.CustomPrefab prefab in room.featureData.prefabs) {
                Cell cell = grid.GetCell(room.rect.yMin + prefab.coord.y, room.rect.xMin + prefab.coord.x);

                cell.RaiseType(Cell.Type.Object);
                if (prefab.blocking) {
                    // Reserve the cell occupied by the prefab and the cells next to it
                    cell.SetBlocked(true);

                    // The four orthogonal floor neighbours of a blocking prefab are reserved, so
                    // later passes that ask for plain Floor keep away from it.
                    var reserved = cell.GetNeighbors(NeighborMask.Main).Where(n => n != null && n.IsType(Cell.Type.Floor));
                    foreach (var r in reserved) {
                        r.RaiseType(Cell.Type.Reserved);
                    }
                }

                if (!string.IsNullOrEmpty(prefab.name)) {
                    // Tag encoding: the sign bit marks a special prefab and the low 8 bits hold
                    // its index in specialAssets.names, so index 3 becomes 0x80000003. A missing
                    // name gives -1 & 0xFF = 0xFF, which is the value the object builders skip. A
                    // plain Tag of -1 also reads as 0xFF, which is how "no prefab" cells are
                    // skipped.
                    int index = prefabs.specialAssets.names.FindIndex(p => p == prefab.name);
                    const int MASK_SPECIAL = unchecked((int)0x80000000);
                    cell.Tag = MASK_SPECIAL | (index & 0xFF);
                    if (index == -1) {
                        Debug.LogError("Could not find custom prefab with name: " + prefab.name);
                    }
                    genData.specials.Add(cell);
                } else {
                    cell.Tag = -1;
                }
            }
        }
    }

    /// <summary>
    /// Finds a route from the start cell to every door of its room and marks the routes only after
    /// all of them succeed. A rejected candidate therefore leaves no partial path behind. Marked
    /// cells no longer match exactly Floor, so passes that test for plain Floor (obstacles, chests)
    /// avoid them.
    /// </summary>
    private bool CheckAndMarkPath(DungeonGenerator.GOData genData, AStarPathfinder pathfinder, Cell start)
    {
        var paths = new List<NodePosition>();
        foreach (Cell door in start.room.doors) {
            List<NodePosition> pathStart;
            if (AStar.Pathfind(new NodePosition(start.Col, start.Row), new NodePosition(door.Col, door.Row), pathfinder, out pathStart)) {
                paths.AddRange(pathStart);
            } else {
                return false;
            }
        }

        foreach (NodePosition path in paths) {
            Cell cellPath = grid.GetCell(path.y, path.x);
            cellPath.RaiseType(Cell.Type.Path);
        }
        return true;
    }

    private void GenerateStatelessContent(DungeonGenerator.GOData genData)
    {
        // Search-node limit and allowed tags are fixed values. The predicate accepts a cell that
        // exists and, when the tag hint is non-zero, matches any of the allowed types.
        AStarPathfinder pathfinder = new AStarPathfinder(null, 256);
        pathfinder.hintAllowedTags = -10498;
        pathfinder.hintAllowDiagonals = false;
        pathfinder.ValidPredicate = (_pathfinder, _position) =>
        {
            Cell cell = grid.GetCell(_position.y, _position.x);
            return cell != null && (_pathfinder.hintAllowedTags == 0 || cell.EqualsAnyType((Cell.Type)_pathfinder.hintAllowedTags));
        };

        // Only generated, non-tunnel rooms can hold a generated entrance or exit. A chosen room is
        // removed from the list, so the exit lands in a different room from the entrance.
        var rooms = genData.rooms.Where(r => r.isPremade == false && r.tunnel == false).ToList();

        // Runs only when the premade pass did not already supply both the entrance and the exit.
        if (genData.entrance == null || genData.exit == null) {
            // Accepts a plain floor cell with no door of the same room directly north, south, east
            // or west, which keeps the entrance and exit away from doorways.
            Func<Cell, bool> predicateStartExit = (f) =>
            {
                if (f == null || !f.EqualsType(Cell.Type.Floor)) {
                    return false;
                }

                NeighborMask maskBase = GetRoomNeighborMask(grid, f, Cell.Type.Door);
                if (IsAnyFlagSet(maskBase, NeighborMask.Main)) {
                    return false;
                }

                return true;
            };

            // Up to 100 attempts. The counter also advances when the path check fails, so an
            // unreachable layout ends without an entrance rather than looping forever.
            int i = 0;
            while (genData.entrance == null && i++ < 100) {
                Room room = rooms.TakeOneRandom(rng);
                var candidates = room.floors.Where(predicateStartExit);
                Cell start = candidates.TakeOneRandom(rng);
                if (start != null) {
                    if (!CheckAndMarkPath(genData, pathfinder, start)) {
                        continue;
                    }
                    start.RaiseType(Cell.Type.StartingPoint);
                    genData.entrance = start;
                    rooms.Remove(room);
                }
            }

            // Levels 16 and above get no generated exit and no exit in the specials list.
            if (level < 16) {
                i = 0;
                while (genData.exit == null && i++ < 100) {
                    Room room = rooms.TakeOneRandom(rng);
                    var candidates = room.floors.Where(predicateStartExit);
                    Cell start = candidates.TakeOneRandom(rng);
                    if (start != null) {
                        if (!CheckAndMarkPath(genData, pathfinder, start)) {
                            continue;
                        }
                        start.RaiseType(Cell.Type.ExitPoint);
                        genData.exit = start;
                        rooms.Remove(room);
                    }
                }
            }
        }

        // Both points are added to specials, where CreateSpecialGameObjects builds the exit and
        // skips the starting point.
        if (genData.entrance == null) {
            Debug.LogError("Could not generate entrance! FATAL!");
        } else {
            genData.specials.Add(genData.entrance);
        }

        if (level < 16) {
            if (genData.exit == null) {
                Debug.LogError("Could not generate enough exits! FATAL!");
            } else {
                genData.specials.Add(genData.exit);
            }
        }

        // Spreads obstacleCount over the generated rooms. The bucket cap is max(total / rooms + 1,
        // obstaclesPerRoomMax): 9 obstacles over 4 rooms gives max(3, 2) = 3 per room. Buckets are
        // matched to rooms from the end of the list backwards, and every obstacle reserves its
        // floor neighbours.
        if (dvData.obstacleCount > 0) {
            var thinRooms = genData.rooms.Where(r => r.isPremade == false && r.tunnel == false).ToList();
            int count = thinRooms.Count;
            int obstaclesPerRoom = Mathf.Max(dvData.obstacleCount / count + 1, obstaclesPerRoomMax);
            int[] obstaclesInRoom = Sampling.DistributeIntToBuckets(count, 0, obstaclesPerRoom, dvData.obstacleCount, rng);
            for (int i = 0; i < obstaclesInRoom.Length; i++) {
                Room room = thinRooms[--count];
                var candidates = room.floors.Where(f => f.EqualsType(Cell.Type.Floor));
                int roomObstacles = obstaclesInRoom[i];
                for (int j = 0; j < roomObstacles; j++) {
                    Cell cell = candidates.TakeOneRandom(rng);
                    // A room that runs out of plain floor drops the rest of its share rather than
                    // moving it to another room.
                    if (cell == null) {
                        break;
                    }
                    cell.RaiseType(Cell.Type.Obstacle);
                    var reserved = cell.GetNeighbors().Where(n => n.IsType(Cell.Type.Floor));
                    foreach (var r in reserved) {
                        r.RaiseType(Cell.Type.Reserved);
                    }
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Local test hero at level 1 with hitpoints and mana stored as -1.
    /// </summary>
    private void GeneratePlayers(ref DSData dsData)
    {
        DataStore.IDataStorage design = DataStore.DB.Instance;
        var data = design.CreateHero();
        data.hitpoints = -1;
        data.mana = -1;
        data.level = 1;
        dsData.hdata = data;
    }

    /// <summary>
    /// Copies authored content of premade rooms (doors, chests, gold piles, enemies, traps) into
    /// stored records at absolute grid coordinates, and marks the occupied cells so the generated
    /// content that follows avoids them.
    /// </summary>
    private void GenerateStatefulContentPreroom(DungeonGenerator.GOData genData, DSData dsData)
    {
        // Generate stateful content data
        DataStore.IDataStorage design = DataStore.DB.Instance;
        foreach (Room room in genData.rooms) {
            if (!room.isPremade) {
                continue;
            }

            // A room record is added per premade room with its neighbours' ids. Generated rooms
            // are appended after all premade ones by GenerateStatefulContent.
            var roomdata = design.CreateRoom();
            roomdata.explored = false;
            foreach (var neighbor in room.neighbors) {
                roomdata.addNeighbor(neighbor.id);
            }
            dsData.ddata.addRoom(roomdata);

            {
                // One roll per room, drawn even when the room has no doors, so the number of draws
                // does not depend on the door layout.
                var isTrapRoom = rng.NextFloat() < dvData.trapRoomChance;

                foreach (var item in room.featureData.doors) {
                    var door = grid.GetCell(room.rect.yMin + item.coord.y, room.rect.xMin + item.coord.x);
                    // Authored doors that do not land on a door cell of the grid are skipped.
                    if (door == null || !door.EqualsType(Cell.Type.Door)) {
                        continue;
                    }

                    var doordata = design.CreateDoor();
                    doordata.x = door.Col;
                    doordata.y = door.Row;
                    doordata.open = item.open;
                    doordata.locked = item.locked;
                    doordata.boss = item.boss;
                    // No trap support means no trap. An authored trap always wins, a boss door is
                    // never trapped, and otherwise the room's roll decides.
                    doordata.trap = item.trapSupport ? (item.trap ? true : item.boss ? false : isTrapRoom) : false;
                    dsData.ddata.addDoor(doordata);
                }

                foreach (var item in room.featureData.chests) {
                    var cell = grid.GetCell(room.rect.yMin + item.coord.y, room.rect.xMin + item.coord.x);
                    if (cell != null) {
                        var chestdata = design.CreateChest();
                        chestdata.x = cell.Col;
                        chestdata.y = cell.Row;
                        chestdata.large = item.large;
                        dsData.ddata.addChest(chestdata);
                        // The chest cell is blocked, and the comment below explains the extra
                        // south cell.
                        cell.RaiseType(Cell.Type.Object | Cell.Type.Blocked);
                        cell.GetNeighbor(NeighborMask.South).RaiseType(Cell.Type.Object); // Top cell of the chest is marked as occupied
                    } else {
                        Debug.LogError("Could not generate chest.. Something is wrong..");
                        continue;
                    }
                }

                foreach (var item in room.featureData.goldPiles) {
                    var cell = grid.GetCell(room.rect.yMin + item.y, room.rect.xMin + item.x);
                    if (cell != null) {
                        var golddata = design.CreateGold();
                        golddata.x = cell.Col;
                        golddata.y = cell.Row;
                        golddata.value = item.value;
                        golddata.type = GoldType.Gold;
                        dsData.ddata.addGold(golddata);
                        cell.RaiseType(Cell.Type.Object);
                    } else {
                        Debug.LogError("Could not generate gold pile.. Something is wrong..");
                        continue;
                    }
                }

                foreach (var item in room.featureData.enemies) {
                    var cell = grid.GetCell(room.rect.yMin + item.y, room.rect.xMin + item.x);
                    if (cell != null) {
                        var enemy = design.CreateEnemy();
                        enemy.x = cell.Col;
                        enemy.y = cell.Row;
                        enemy.name = item.character.name;
                        enemy.health = -1;
                        enemy.champion = item.champion;
                        dsData.ddata.addEnemy(enemy);
                        cell.RaiseType(Cell.Type.Object);
                    } else {
                        Debug.LogError("Could not generate enemy.. Something is wrong..");
                        continue;
                    }
                }

                foreach (var item in room.featureData.traps) {
                    var cell = grid.GetCell(room.rect.yMin + item.coord.y, room.rect.xMin + item.coord.x);
                    if (cell != null) {
                        var trap = design.CreateTrap();
                        trap.x = cell.Col;
                        trap.y = cell.Row;
                        trap.name = item.name;
                        trap.deleted = item.deleted;
                        dsData.ddata.addTrap(trap);
                        cell.RaiseType(Cell.Type.Object);
                    } else {
                        Debug.LogError("Could not generate trap.. Something is wrong..");
                        continue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds room and door records for generated rooms, then places generated content over the
    /// content rooms: enemies, an optional tail locker, chests, breakables with floor gold, mini
    /// instances and traps. Every placement reads cell types set earlier and raises Object, Blocked
    /// or Reserved so later placements avoid the same cells.
    /// </summary>
    private void GenerateStatefulContent(DungeonGenerator.GOData genData, DVData dvData, DSData dsData)
    {
        // Generate stateful content data
        DataStore.IDataStorage design = DataStore.DB.Instance;
        foreach (Room room in genData.rooms) {
            if (room.isPremade) {
                continue;
            }

            var roomdata = design.CreateRoom();
            roomdata.explored = false;
            foreach (var neighbor in room.neighbors) {
                roomdata.addNeighbor(neighbor.id);
            }
            dsData.ddata.addRoom(roomdata);

            {
                // Same per-room trap roll as for premade rooms. Tunnel doors never get the trap
                // flag set.
                var isTrapRoom = rng.NextFloat() < dvData.trapRoomChance;
                foreach (var item in room.doors) {
                    var doordata = design.CreateDoor();
                    doordata.x = item.Col;
                    doordata.y = item.Row;
                    doordata.open = false;
                    doordata.locked = false;
                    if (!room.tunnel) {
                        doordata.trap = isTrapRoom;
                    }
                    dsData.ddata.addDoor(doordata);
                }
            }
        }

        {
            // Content rooms are the generated rooms plus premade rooms flagged for dynamic
            // content, excluding tunnels. All tunnel segments are then merged into one pseudo-room
            // with no id or rect, used only as one extra placement bucket.
            List<Room> rooms = genData.rooms.Where(r => (!r.isPremade || r.dynamicContent) && !r.tunnel).ToList();
            {
                // Create a huge pseudo-room based on the entire tunnel
                Room tunnel = new Room();
                tunnel.tunnel = true;
                tunnel.floors = genData.rooms.Where(r => !r.isPremade && r.tunnel).SelectMany(r => r.floors).ToList();
                tunnel.doors = genData.rooms.Where(r => !r.isPremade && r.tunnel).SelectMany(r => r.doors).ToList();
                rooms.Add(tunnel);

                {
                    int total = rooms.Count();
                    if (dvData.enemyCount > 0) {
                        // At most one tail locker per dungeon, only above level 0, when the chance
                        // from SheetUtils beats a draw.
                        dvData.tailLocker = level > 0 && SheetUtils.dungeonTailLockerChance() > rng.NextFloat();
                        // The entrance room and the tunnel pseudo-room never receive enemies.
                        List<Room> nonstartingPointRooms = rooms.Where(r => r != genData.entrance.room && r.tunnel == false).ToList();
                        // Leave a random number of rooms without enemies
                        int emptyRooms = Mathf.FloorToInt(nonstartingPointRooms.Count * this.emptyRoomsPerDungeonChance);
                        // With 10 candidate rooms and a chance of 0.3, up to Floor(3) = 3 rooms
                        // may stay empty. The draw gives 0 to 3, and that many rooms at the front
                        // of the list are skipped.
                        int emptyRoomsToFill = rng.Next(0, emptyRooms + 1);

                        foreach (var room in nonstartingPointRooms) {
                            if (emptyRoomsToFill > 0) {
                                emptyRoomsToFill--;
                                continue;
                            }

                            // Between 1 and enemiesPerRoomMax enemies per room: a cap of 3 gives
                            // 1, 2 or 3.
                            int count = rng.Next(1, enemiesPerRoomMax + 1);
                            var picks = dvData.ltEnemies.Query(count);
                            // The query is deferred, so each TakeOneRandom sees the type changes
                            // made by earlier placements in this room.
                            var locations = room.floors.Where(f => f.EqualsAnyType(Cell.Type.Floor | Cell.Type.Reserved | Cell.Type.Path) && f.IsEmpty == true);
                            foreach (var pick in picks) {
                                if (pick == null) {
                                    continue;
                                }

                                Cell tile = locations.TakeOneRandom(rng);
                                if (tile == null) {
                                    continue;
                                }

                                var enemy = design.CreateEnemy();
                                enemy.x = tile.Col;
                                enemy.y = tile.Row;
                                enemy.name = pick.value;
                                enemy.health = -1;
                                dsData.ddata.addEnemy(enemy);
                                tile.RaiseType(Cell.Type.Object);

                                // The tail locker goes on another plain floor cell of the same
                                // room. If none is found or the same tile comes back, the flag
                                // stays set and the next enemy tries again. Once placed, the flag
                                // is cleared.
                                if (dvData.tailLocker) {
                                    Cell tileNext = locations.Where(c => c.EqualsAnyType(Cell.Type.Floor)).TakeOneRandom(rng);
                                    if (tileNext == null || tileNext == tile) {
                                        continue;
                                    }

                                    DataStore2.ITrapData trap = design.CreateTrap();
                                    trap.x = tileNext.Col;
                                    trap.y = tileNext.Row;
                                    trap.name = this.prefabs.tailLockerAssetName;
                                    trap.deleted = false;
                                    dsData.ddata.addTrap(trap);
                                    tileNext.RaiseType(Cell.Type.Object);

                                    dvData.tailLocker = false;
                                }
                            }
                        }
                    }

                    {
                        // One target list is reused, first for chests and then for breakables and
                        // floor gold.
                        List<LTContentType> targets = new List<LTContentType>();

                        // Check how many chests we generated and if any hold special value
                        targets.Clear();
                        targets.Capacity = dvData.chestCount + dvData.bigChestCount;

                        if (dvData.chestCount > 0) {
                            // Spreads chestValue over chestCount entries, each between 0 and
                            // chestValue, and each share becomes one chest target with that value.
                            int[] chestsInRoom = Sampling.DistributeIntToBuckets(dvData.chestCount, 0, dvData.chestValue, dvData.chestValue, rng);
                            for (int i = 0; i < chestsInRoom.Length; i++) {
                                targets.Add(new LTContentType() { value = ContentType.Chest, cost = chestsInRoom[i] });
                            }
                        }

                        if (dvData.bigChestCount > 0) {
                            int[] chestsInBigRoom = Sampling.DistributeIntToBuckets(dvData.bigChestCount, 0, dvData.bigChestValue, dvData.bigChestValue, rng);
                            for (int i = 0; i < chestsInBigRoom.Length; i++) {
                                targets.Add(new LTContentType() { value = ContentType.BigChest, cost = chestsInBigRoom[i] });
                            }
                        }

                        if (targets.Count > 0) {
                            // Chests already recorded from premade rooms use up the first target
                            // of their size and take its value. Chests beyond the budget are
                            // logged and keep whatever value they had.
                            if (dsData.ddata.chestCount > 0) {
                                // Subtract the already generated chests
                                for (int i = 0; i < dsData.ddata.chestCount; i++) {
                                    DataStore2.IChestData chestdata = dsData.ddata.chest(i);
                                    ContentType type = chestdata.large == true ? ContentType.BigChest : ContentType.Chest;
                                    LTContentType value = targets.FirstOrDefault(v => v.value == type);

                                    if (value == null) {
                                        Debug.LogError("Got more chests from pre-rooms than supported by dungeon!");
                                        continue;
                                    }
                                    // Remove the generated chest from the targets
                                    chestdata.value = value.cost;
                                    targets.Remove(value);
                                }
                            }

                            // Chests never go in the entrance room or the tunnel pseudo-room.
                            List<Room> chestPossibleRooms = rooms.Where(r => r != genData.entrance.room && r.tunnel == false).ToList();
                            int count = chestPossibleRooms.Count;
                            // Bucket cap per room is max(targets / rooms + 1, chestsPerRoomMax).
                            // For example, 7 chests over 3 rooms with a cap of 1 gives max(3, 1) =
                            // 3.
                            int chestsPerRoom = Mathf.Max(targets.Count / count + 1, chestsPerRoomMax);
                            var distributor = Sampling.DistributeToBuckets(count, 0, chestsPerRoom, targets, rng);

                            foreach (var chestsDistribution in distributor) {
                                Room room = chestPossibleRooms[--count];
                                // A chest needs a plain floor cell whose south neighbour is floor
                                // or path, because it occupies that second cell too.
                                var candidates = room.floors.Where(f => f.EqualsType(Cell.Type.Floor) && f.GetNeighbor(NeighborMask.South).EqualsAnyType(Cell.Type.Floor | Cell.Type.Path));
                                while (chestsDistribution.MoveNext()) {
                                    LTContentType container = chestsDistribution.Current;
                                    if (container == null) {
                                        break;
                                    }
                                    if ((ContentType)container == ContentType.Invalid) {
                                        continue;
                                    }
                                    Cell chestCell = candidates.TakeOneRandom(rng);
                                    // When a room has no spot left, the rest of its bucket is
                                    // dropped.
                                    if (chestCell == null) {
                                        break;
                                    }
                                    if (container.value == ContentType.BigChest) {
                                        var chestdata = design.CreateChest();
                                        chestdata.x = chestCell.Col;
                                        chestdata.y = chestCell.Row;
                                        chestdata.large = true;
                                        chestdata.value = container.cost;
                                        dsData.ddata.addChest(chestdata);
                                        chestCell.RaiseType(Cell.Type.Object | Cell.Type.Blocked);
                                        chestCell.GetNeighbor(NeighborMask.South).RaiseType(Cell.Type.Object); // Top cell of the chest is marked as occupied
                                    } else if (container.value == ContentType.Chest) {
                                        var chestdata = design.CreateChest();
                                        chestdata.x = chestCell.Col;
                                        chestdata.y = chestCell.Row;
                                        chestdata.large = false;
                                        chestdata.value = container.cost;
                                        dsData.ddata.addChest(chestdata);
                                        chestCell.RaiseType(Cell.Type.Object | Cell.Type.Blocked);
                                        chestCell.GetNeighbor(NeighborMask.South).RaiseType(Cell.Type.Object); // Top cell of the chest is marked as occupied
                                    }
                                }
                            }

                        }

                        // Breakables and floor gold
                        targets.Clear();
                        targets.Capacity = dvData.breakableCount + dvData.floorGoldCount;

                        if (dvData.breakableCount > 0) {
                            int[] breakablesInBigRoom = Sampling.DistributeIntToBuckets(dvData.breakableCount, 0, dvData.breakableValue, dvData.breakableValue, rng);
                            for (int i = 0; i < breakablesInBigRoom.Length; i++) {
                                targets.Add(new LTContentType() { value = ContentType.Breakable, cost = breakablesInBigRoom[i] });
                            }
                        }

                        if (dvData.floorGoldCount > 0) {
                            // Pile sizes are the costs of the floor-gold loot entries, sorted
                            // ascending. DistributeTopDown returns a count per sorted cost: costs
                            // [5, 20, 50] with counts [3, 1, 0] give three piles of 5 and one of
                            // 20.
                            IList<LTGameObject> table = dvData.lootFloorGold.GetEntries();
                            int[] values = new int[table.Count];
                            for (int i = 0; i < values.Length; i++) {
                                values[i] = table[i].cost;
                            }
                            // More valuable piles need to be sorted to get correct order in distribution
                            Array.Sort(values);
                            int[] floorGoldInBigRoom = Sampling.DistributeTopDown(values, dvData.floorGoldCount, dvData.floorGoldValue);
                            for (int i = 0; i < floorGoldInBigRoom.Length; i++) {
                                for (int j = 0; j < floorGoldInBigRoom[i]; j++) {
                                    targets.Add(new LTContentType() { value = ContentType.Gold, cost = values[i] });
                                }
                            }
                        }

                        if (targets.Count > 0) {
                            List<Room> floorPossibleRooms = rooms.ToList();              // floor valuables are allowed also on the starting point room
                            int count = floorPossibleRooms.Count;
                            // Same bucket rule as chests, with valuablesPerRoomMax as the floor.
                            int floorsPerRoom = Mathf.Max(targets.Count / count + 1, valuablesPerRoomMax);
                            var distributor = Sampling.DistributeToBuckets(count, 0, floorsPerRoom, targets, rng);

                            foreach (var floorDistribution in distributor) {
                                Room room = floorPossibleRooms[--count];
                                // Floor valuables may use floor, reserved and path cells, so they
                                // can sit next to blocking objects and on door routes.
                                var candidates = room.floors.Where(f => f.EqualsAnyType(Cell.Type.Floor | Cell.Type.Reserved | Cell.Type.Path));
                                while (floorDistribution.MoveNext()) {
                                    LTContentType container = floorDistribution.Current;
                                    if (container == null) {
                                        break;
                                    }
                                    if ((ContentType)container == ContentType.Invalid) {
                                        continue;
                                    }
                                    Cell floorCell = candidates.TakeOneRandom(rng);
                                    if (floorCell == null) {
                                        break;
                                    }
                                    if ((ContentType)container == ContentType.Gold) {
                                        var golddata = design.CreateGold();
                                        golddata.x = floorCell.Col;
                                        golddata.y = floorCell.Row;
                                        golddata.value = container.cost;
                                        golddata.type = GoldType.Gold;
                                        dsData.ddata.addGold(golddata);
                                        floorCell.RaiseType(Cell.Type.Object);
                                    } else if ((ContentType)container == ContentType.Breakable) {
                                        var breakabledata = design.CreateBreakable();
                                        breakabledata.x = floorCell.Col;
                                        breakabledata.y = floorCell.Row;
                                        breakabledata.value = container.cost;
                                        dsData.ddata.addBreakable(breakabledata);
                                        floorCell.RaiseType(Cell.Type.Object);
                                    }
                                }
                            }
                        }
                        // Misc prefabs
                        if (dvData.instanceCount > 0) {
                            // Instance picks are spread over non-tunnel rooms, the entrance room
                            // included. Each instance blocks its cell and reserves its orthogonal
                            // floor neighbours.
                            IList<LTValue<string>> picks = dvData.ltInstances.Query(dvData.instanceCount);
                            List<Room> instancePossibleRooms = rooms.Where(r => r.tunnel == false).ToList();
                            int count = instancePossibleRooms.Count;
                            int instancesPerRoom = Mathf.Max(picks.Count / count + 1, instancesPerRoomMax);
                            var distributor = Sampling.DistributeToBuckets(count, 0, instancesPerRoom, picks, rng);

                            foreach (var instanceDistribution in distributor) {
                                Room room = instancePossibleRooms[--count];
                                var candidates = room.floors.Where(f => f.EqualsAnyType(Cell.Type.Floor));
                                while (instanceDistribution.MoveNext()) {
                                    LTValue<string> pick = instanceDistribution.Current;
                                    if (pick == null) {
                                        break;
                                    }
                                    var cell = candidates.TakeOneRandom(rng);
                                    if (cell == null) {
                                        break;
                                    }
                                    var instance = design.CreateInstance();
                                    instance.x = cell.Col;
                                    instance.y = cell.Row;
                                    instance.deleted = false;
                                    instance.name = pick.value;
                                    instance.value = -1;
                                    dsData.ddata.addInstance(instance);
                                    cell.RaiseType(Cell.Type.Object | Cell.Type.Blocked);

                                    var reserved = cell.GetNeighbors(NeighborMask.Main).Where(n => n.IsType(Cell.Type.Floor));
                                    foreach (var r in reserved) {
                                        r.RaiseType(Cell.Type.Reserved);
                                    }
                                }
                            }
                        }

                        if (dvData.trapCount > 0) {
                            // Traps go anywhere but the entrance room, and the tunnel pseudo-room
                            // is included.
                            List<Room> trapPossibleRooms = rooms.Where(r => r != genData.entrance.room).ToList();
                            int count = trapPossibleRooms.Count;
                            int trapsPerRoom = Mathf.Max(dvData.trapCount / count + 1, trapsPerRoomMax);
                            int[] trapsInRoom = Sampling.DistributeIntToBuckets(count, 0, trapsPerRoom, dvData.trapCount, rng);
                            for (int i = 0; i < trapsInRoom.Length; i++) {
                                Room room = trapPossibleRooms[--count];
                                var candidates = room.floors.Where(f => f.EqualsAnyType(Cell.Type.Floor | Cell.Type.Path));
                                int roomTraps = trapsInRoom[i];
                                for (int j = 0; j < roomTraps; j++) {
                                    Cell trapCell = candidates.TakeOneRandom(rng);
                                    if (trapCell == null) {
                                        break;
                                    }

                                    // Try a random trap from the loot table
                                    int trapTypeCount = dvData.traps.Count;
                                    int rand = rng.Next(0, trapTypeCount);
                                    int attempt = 0;
                                    while (attempt < trapTypeCount) {
                                        string trapName = dvData.traps[rand % trapTypeCount];
                                        // A negative result rejects the cell for this trap type.
                                        // Zero or more is stored as the trap's parameters, such as
                                        // a neighbour mask or a wall side.
                                        int trapParameters = TestAndAssignTrap(trapName, trapCell, grid, rng);
                                        if (trapParameters >= 0) {
                                            var trap = design.CreateTrap();
                                            trap.x = trapCell.Col;
                                            trap.y = trapCell.Row;
                                            trap.name = trapName;
                                            trap.parameters = trapParameters;
                                            dsData.ddata.addTrap(trap);
                                            trapCell.RaiseType(Cell.Type.Object);
                                            break;
                                        }
                                        attempt++;
                                        rand++;
                                    }

                                }

                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rolls a new hero only when the hero has no name. Mesh, name and a matching skin are drawn
    /// from rng, and base attributes are read from the configuration for the current upgrade steps.
    /// </summary>
    private void PostProcessLoadedContent(DSData dsData)
    {
        if (string.IsNullOrEmpty(dsData.hdata.name)) {
            int index = rng.Next(prefabs.heroAssets.Count);
            string name = Constants.HERO_NAMES[rng.Next(Constants.HERO_NAMES.Length)];
            dsData.hdata.name = name;
            string mesh = prefabs.heroAssets.names[index];
            dsData.hdata.mesh = mesh;
            // Precondition: every hero mesh name contains '_'. The text before the first one (for
            // example "abc" from "abc_x") selects the skins whose names start with it.
            string skin = mesh.Substring(0, mesh.IndexOf('_'));
            dsData.hdata.skin = prefabs.heroSkinAssets.names.Where(n => n.StartsWith(skin)).TakeOneRandom(rng);

            IResourceData rdata = dsData.ddata.resources;
            // Looks up the Upgrade_cnf row for the upgrade type and uses the current step, written
            // as a decimal, as the column.
            Func<UpgradeType, int> pair2value = (type) =>
            {
                int step = rdata.upgrade(type);
                return Configurations.FindValue<int>(Query.Create("Upgrade_cnf", type.ToString()).Get(string.Format("{0:D}", step)));
            };

            // Six slots indexed by the Attribute enum. Gained values start at zero.
            dsData.hdata.attributesGained = new int[6];
            dsData.hdata.attributesBase = new int[6];
            dsData.hdata.attributesBase[(int)DataStore2.Attribute.Strength] = pair2value(UpgradeType.Strength);
            dsData.hdata.attributesBase[(int)DataStore2.Attribute.Power] = pair2value(UpgradeType.Power);
            dsData.hdata.attributesBase[(int)DataStore2.Attribute.Health] = pair2value(UpgradeType.Health);
            dsData.hdata.attributesBase[(int)DataStore2.Attribute.Speed] = pair2value(UpgradeType.Speed);
            dsData.hdata.attributesBase[(int)DataStore2.Attribute.Hitpoints] = Configurations.FindParameter<int>("base_hitpoints");
            dsData.hdata.attributesBase[(int)DataStore2.Attribute.Mana] = Configurations.FindParameter<int>("base_mana");
        }
    }

    /// <summary>
    /// Checks that every loaded breakable, chest and door has a generated counterpart at the same
    /// coordinates, and every gold pile one with the same value too. It logs each miss and keeps
    /// going, so one call reports every mismatch.
    /// </summary>
    private bool VerifyData(DataStore.DungeonData genData, DataStore.DungeonData loadData)
    {
        string msg = "Error in verifying loaded and generated data";
        bool success = true;

        foreach (DataStore.BreakableData elem in loadData.breakables) {
            if (genData.breakables.Find(g => g.coord.x == elem.coord.x && g.coord.y == elem.coord.y) == null) {
                Debug.LogError(string.Format("{0}: {1},{2}", msg, elem.coord.x, elem.coord.y));
                success = false;
            }
        }

        foreach (DataStore.ChestData elem in loadData.chests) {
            if (genData.chests.Find(g => g.coord.x == elem.coord.x && g.coord.y == elem.coord.y) == null) {
                Debug.LogError(string.Format("{0}: {1},{2}", msg, elem.coord.x, elem.coord.y));
                success = false;
            }
        }

        foreach (DataStore.DoorData elem in loadData.doors) {
            if (genData.doors.Find(g => g.coord.x == elem.coord.x && g.coord.y == elem.coord.y) == null) {
                Debug.LogError(string.Format("{0}: {1},{2}", msg, elem.coord.x, elem.coord.y));
                success = false;
            }
        }

        foreach (DataStore.GoldData elem in loadData.golds) {
            if (genData.golds.Find(g => g.x == elem.x && g.y == elem.y && g.value == elem.value) == null) {
                Debug.LogError(string.Format("{0}: {1},{2},{3}", msg, elem.x, elem.y, elem.value));
                success = false;
            }
        }

        return success;
    }

    /// <summary>
    /// Instantiates the dungeon root and hands it the grid and loot tables. It builds room and
    /// tunnel objects with their walls and floors, then doors, specials and content from the stored
    /// records. Finally it starts the hero coroutine, and it returns false as soon as a room or the
    /// doors cannot be built.
    /// </summary>
    private bool CreateGameObjects(Grid grid, DungeonGenerator.GOData genData, DSData dsData)
    {
        GameObject root = Instantiate<GameObject>(prefabs.dungeonPrefab);
        root.transform.position = new Vector3(0f, 0f, 0f);

        Dungeon dungeon = root.GetComponent<Dungeon>();
        dungeon.grid = grid;

        dungeon.lootGold = dvData.lootFloorGold;

        dungeon.lootLevelUp = dvData.lootLevelUp;
        dungeon.lootRandomItem = dvData.lootChest;

        // The dungeon bounds start as a point at the entrance, so an entrance is required by this
        // point.
        dungeon.bounds = new Bounds(genData.entrance.ToWorld(), Vector3.zero);

        var inventory = root.GetComponent<DungeonInventory>();
        if (inventory != null) {
            // Binds the resource and dungeon records to the root's inventory component through the
            // caretaker.
            DataStore.Caretaker<IResourceData>.Initialize(inventory, dsData.ddata.resources);
            DataStore.Caretaker<IDungeonData>.Initialize(inventory, dsData.ddata);
        }

        Performance perf = new Performance();
        perf.Start("create-room-gameobjects");

        // Must run before any wall or door background is instantiated, because those queries use
        // these tables.
        InitializeWallLootTables();

        // ----- Each Room -----


        // Generate rooms and walls
        // Instantiate rooms in a hierarchy based on their row/col number on the grid.
        bool useMeshBaking = meshBakerOptions.useMeshBaking;
        // genData keeps rectangle rooms first, one per rect, followed by tunnels, so this loop
        // covers indices below rects.Count and the next loop covers the rest.
        for (int i = 0; i < genData.rects.Count; i++) {
            Room room = genData.rooms[i];

            room.gameObject = new GameObject("room-" + room.id);

            GameObject roomgo = room.gameObject;

            // Rooms start inactive and are shown by the dungeon, for example through
            // ShowRoomImmediate when the hero arrives.
            roomgo.SetActive(false);
            roomgo.transform.parent = dungeon.transform;
            roomgo.transform.position = new Vector3(room.rect.xMin, 0f, room.rect.yMin);

            room.gridGameObject = new GameObject("grid-" + room.id);
            GameObject gridGo = room.gridGameObject;
            gridGo.transform.parent = roomgo.transform;
            gridGo.transform.localPosition = Vector3.zero;

            // The lists are null when baking is off, and InstantiatePrefab then skips collecting
            // the objects.
            List<GameObject> mbWalls = !useMeshBaking ? null : new List<GameObject>();
            List<GameObject> mbFloors = !useMeshBaking ? null : new List<GameObject>();
            List<GameObject> mbDecors = !useMeshBaking ? null : new List<GameObject>();

            if (!CreateRoomGameObject(dungeon, room, dsData, mbWalls, mbFloors)) {
                return false;
            }

            // Procedural floor GO generation
            if (room.isPremade && !string.IsNullOrEmpty(room.featureData.floor)) {
                // An authored floor asset replaces the procedural floor and sits slightly below
                // the grid tiles.
                Vector3 position = new Vector3(room.rect.xMin, -0.045f, room.rect.yMin);
                GameObject floorPrefab = prefabs.specialAssets.Load<GameObject>(room.featureData.floor);
                InstantiatePrefab(floorPrefab, roomgo.transform, position);
            } else {
                CreateProceduralFloorGameObject(room, genData.exit);
            }

            // Populate placeholder GOs
            if (populator != null && populate) {
                PopulateRoom(room, useMeshBaking, mbDecors);
            }

            // Bake the room
            if (useMeshBaking) {
              BakeRoom(room, mbWalls, mbFloors, mbDecors);
            }
        }

        // Same for the tunnels
        for (int i = genData.rects.Count; i < genData.rooms.Count; i++) {
            Room room = genData.rooms[i];

            room.gameObject = new GameObject("tunnel-" + room.id);

            GameObject roomgo = room.gameObject;

            roomgo.SetActive(false);
            roomgo.transform.parent = dungeon.transform;
            roomgo.transform.position = new Vector3(room.rect.xMin, 0f, room.rect.yMin);

            room.gridGameObject = new GameObject("grid-" + room.id);
            GameObject gridGo = room.gridGameObject;
            gridGo.transform.parent = roomgo.transform;
            gridGo.transform.localPosition = Vector3.zero;

            List<GameObject> mbWalls = !useMeshBaking ? null : new List<GameObject>();
            List<GameObject> mbFloors = !useMeshBaking ? null : new List<GameObject>();
            List<GameObject> mbDecors = !useMeshBaking ? null : new List<GameObject>();

            if (!CreateRoomGameObject(dungeon, room, dsData, mbWalls, mbFloors)) {
                return false;
            }

            // Procedural floor GO generation (tunnels)
            CreateProceduralTunnelFloorGameObject(room);

            // Populate placeholder GOs
            if (populator != null && populate) {
                PopulateRoom(room, useMeshBaking, mbDecors);
            }

            // Bake the room
            if (useMeshBaking) {
              BakeRoom(room, mbWalls, mbFloors, mbDecors);
            }
        }

        perf.Start("create-content-gameobjects");

        // Instantiate doors
        if (!CreateDoorGameObjects(dungeon, dsData)) {
            return false;
        }

        // Instantiate specials (chest, entrance, etc.)
        CreateSpecialGameObjects(dungeon, dsData, genData.specials);

        // Instantiate interactable chests
        CreateChestGameObjects(dungeon, dsData);

        // Instantiate interactable floor gold
        CreateGoldGameObjects(dungeon, dsData);

        // Instantiate interactable breakables
        CreateBreakableGameObjects(dungeon, dsData);

        // Instantiate interactable enemies
        CreateEnemyGameObjects(dungeon, dsData);

        // Instantiate interactable instances
        CreateInstanceGameObjects(dungeon, dsData);

        // Instantiate interactable traps
        CreateTrapGameObjects(dungeon, dsData);

        // Create dynamically created objects back
        CreateSpawnedGameObjects(dungeon, dsData);

        perf.Stop();

        // Runs as a coroutine so the hero's entry can wait on frames, timers and dialogs.
        StartCoroutine(SpawnPlayers(dungeon, genData, dsData));
        return true;
    }

    /// <summary>
    /// Premade rooms are decorated only when flagged for it, and every other room always is.
    /// </summary>
    private void PopulateRoom(Room room, bool useMeshBaking, List<GameObject> mbDecors)
    {
        if (room.isPremade && !room.populate) {
            return;
        }
        populator.Populate(room, mbDecors);
    }

    /// <summary>
    /// Combines the room's walls and decorations under the room object and its floor tiles under
    /// the grid object, each with its own atlas.
    /// </summary>
    private void BakeRoom(Room room, List<GameObject> mbWalls, List<GameObject> mbFloors, List<GameObject> mbDecors)
    {
        Performance perf = new Performance();

        perf.Start("mesh-baking");
        GameObject go = null;

        go = BakeMesh(mbWalls, meshBakerOptions.wallTexBakeResults);
        go.transform.parent = room.gameObject.transform;
        go = BakeMesh(mbDecors, meshBakerOptions.decorTexBakeResults);
        go.transform.parent = room.gameObject.transform;

        go = BakeMesh(mbFloors, meshBakerOptions.gridBakeResults);
        go.transform.parent = room.gridGameObject.transform;
        perf.Stop();
    }

    /// <summary>
    /// Places the hero according to the dungeon's progress: at the saved cell when resuming, or at
    /// the entrance when entering, with camp and first-level variations. The end-of-game sequence
    /// replaces all of this when a champion hero is back at level 0 or below. Player input is
    /// enabled only after placement.
    /// </summary>
    private IEnumerator SpawnPlayers(Dungeon dungeon, DungeonGenerator.GOData genData, DSData dsData)
    {
        IHeroData hdata = dsData.hdata;
        List<InteractiveObject> initialObjects = null;

        // Set quality based on the dungeon level
        GameState.SetQualitySetting(dsData.ddata.level > 0 ? Constants.QualityLevel.LOW : Constants.QualityLevel.HIGH);

        // Dungeon contents generated - check hero state
        if (hdata.champion == true && dsData.ddata.level <= 0) {
            // The hero has won the game (and is back in the town)
            yield return StartCoroutine(GameEnd(dungeon, genData, dsData));
            yield break;
        }

        // Resuming: the hero reappears at the saved coordinates in its room without any entry
        // animation.
        if (dsData.ddata.progress == Progress.Progress) {
            Cell cell = grid.WorldToCell(dsData.hdata.x, dsData.hdata.y);
            if (cell == null) {
                Debug.LogError("Trying to place a player on an unexisting cell!");
                yield break;
            }
            dungeon.ShowRoomImmediate(cell.room);
            CreatePlayerGameObject(dungeon, cell, dsData.hdata);
        } else if (dsData.ddata.progress == Progress.Entering) {
            Cell cell = genData.entrance;

            dungeon.ShowRoomImmediate(cell.room);

            CameraMovementDungeon cameraDungeon = Camera.main.GetComponent<CameraMovementDungeon>();
            cameraDungeon.SetTarget(cell.ToWorld(), true);

            // Level 0 and below: the camp entry with no drop animation.
            if (level <= 0) {
                hdata.x = cell.Col;
                hdata.y = cell.Row;
                CreatePlayerGameObject(dungeon, cell, hdata);

                var player = dungeon.Player;

                var disable = player.GetComponent<IDisable>();
                disable.Disable();
                // On a blocked entrance the hero walks to the first walkable orthogonal neighbour
                // while interaction is off. A frame is yielded first so the new object is set up,
                // and First throws if no such neighbour exists.
                if (cell.IsType(Cell.Type.Blocked)) {
                    Interaction.Enabled = false;

                    Cell targetCell = cell.GetNeighbors(NeighborMask.Main).First(c => c != null && c.Walkable);
                    yield return null;

                    CharacterMovement2 movement = player.GetComponent<CharacterMovement2>();
                    movement.MoveToCell(targetCell);
                    yield return new WaitForSeconds(1.0f);      // Wait until the player has moved

                    Interaction.Enabled = true;
                }

                var design = DataStore.DB.Instance;
                var herocount = design.GetHeroCount();
                // Players with at most two heroes get the welcome popup, and others get a short
                // banner with the new hero's name.
                if (herocount <= 2) {
                    UIManager.Show(WindowType.Popup, welcomeHeroContent);
                } else {
                    UIManager.Show(WindowType.TopInfo, string.Format("{0}: {1}!", ScriptLocalization.phrases.new_hero, hdata.name));
                }
                disable.Enable();
            } else {
                hdata.x = cell.Col;
                hdata.y = cell.Row;
                CreatePlayerGameObject(dungeon, cell, hdata);

                var player = dungeon.Player;

                var disable = player.GetComponent<IDisable>();
                disable.Disable();
                IResourceData resource = dsData.ddata.resources;

                // While resources.levelUnlocked is 0 or less, each starting item lands on a random
                // walkable, empty floor of the entrance room, or on the entrance cell when none is
                // found. The items are collected and registered with the world only after the
                // dungeon is enabled.
                if (resource.levelUnlocked <= 0) {
                    // spawn items at the hero at the first level
                    List<GameObject> itemGO = null;
                    foreach (string asset in firstLevelEquipments) {
                        if (itemGO == null) {
                            itemGO = new List<GameObject>();
                        }
                        GameObject item = null;
                        dungeon.CreateItem(asset, out item);
                        if (item == null) {
                            continue;
                        }

                        InteractiveObject itemObj = item.GetComponent<InteractiveObject>();
                        if (itemObj != null) {                            
                            Cell c = cell.room.floors.Where(d => d.Walkable && d.IsEmpty).TakeOneRandom();
                            if (c == null) {
                                c = cell;
                            }
                            itemObj.transform.position = c.ToWorld();
                            if (initialObjects == null) {
                                initialObjects = new List<InteractiveObject>();
                            }
                            initialObjects.Add(itemObj);
                        }
                    }
                }

                if (cell.IsType(Cell.Type.Blocked)) {
                    Cell targetCell = cell.GetNeighbors(NeighborMask.Main).First(c => c != null && c.Walkable);
                    yield return null;
                    CharacterMovement2 movement = player.GetComponent<CharacterMovement2>();
                    movement.MoveToCell(targetCell);
                    yield return new WaitForSeconds(1.0f);      // Wait until the player has moved
                } else {
                    var animator = player.GetComponent<Animator>();
                    if (animator != null) {
                        animator.Set(AnimationParameters.DungeonDropTrigger);
                        yield return new WaitForSeconds(herodropSoundFxDelay);
                        MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroDropHit, player.transform.position);
                        yield return new WaitForSeconds(1.0f);      // Wait until the player has played his animation
                    }
                }
                disable.Enable();

                // Setting levelUnlocked to 1 makes the welcome message and the starting items
                // happen only once.
                if (resource.levelUnlocked <= 0) {
                    UIManager.Show(WindowType.TopInfo, ScriptLocalization.phrases.welcome_hero);
                    resource.levelUnlocked = 1;
                } else if (level > 1 && Constants.LEVELS.Contains(level + 1)) {
                    // The boss-level banner shows when level + 1 is listed in Constants.LEVELS,
                    // for levels above 1.
                    UIManager.Show(WindowType.TopInfo, ScriptLocalization.phrases.boss_level);
                }
            }

            // Saves with a backend so a reload resumes with the hero placed.
            if (GameState.UseBackend) {
                GameState.SaveGameState();
            }
        } else {
            Debug.LogError("Current progress for the dungeon is invalid (" + dsData.ddata.progress + ")");
        }

        // Enable player input only after the game state has been loaded
        dungeon.EnableDungeon();

        // Notify all the interactive objects that the level is generated
        if (initialObjects != null) {
            // Items spawned at entry are registered only after EnableDungeon.
            foreach (var initialObject in initialObjects) {
                initialObject.AddToWorld(initialObject.transform.position, true);
            }
        }
    }

    /// <summary>
    /// Scripted ending: the UI is hidden and the hero arrives at the exit. A shopkeeper appears and
    /// speaks, then the creature arrives, attacks and knocks the hero out. The last popup resets
    /// the game and loads the new dungeon, or shows an error dialog if the reset fails.
    /// </summary>
    private IEnumerator GameEnd(Dungeon dungeon, DungeonGenerator.GOData genData, DSData dsData)
    {
        Interaction.Enabled = false;

        GameObject ui = GameObject.Find("UI");
        if (ui) {
            for (int i = 0; i < ui.transform.childCount; i++) {
                var ci = ui.transform.GetChild(i);
                if (ci) {
                    ci.gameObject.SetActive(false);
                }
            }
        } else {
            Debug.LogError("Could not find UI GameObject");
        }

        Cell exit = genData.exit;

        dungeon.ShowRoomImmediate(exit.room);

        CampExitBehaviour campExit = dungeon.GetComponentInChildren<CampExitBehaviour>();
        if (campExit == null) {
            Debug.LogError("No camp exit found!");
        }
        // The camp exit and the shop are disabled so they do not react during the scripted scene.
        campExit.enabled = false;

        ShoppyBehaviour shop = dungeon.GetComponentInChildren<ShoppyBehaviour>();
        if (shop == null) {
            Debug.LogError("No shoppy found!");
        }
        shop.enabled = false;

        // Create the hero
        IHeroData hdata = dsData.hdata;
        hdata.x = genData.exit.Col;
        hdata.y = genData.exit.Row;
        CreatePlayerGameObject(dungeon, exit, hdata);
        GameObject player = dungeon.Player;

        // Focus camera on the player
        CameraMovementDungeon dCamera = Camera.main.GetComponent<CameraMovementDungeon>();
        if (dCamera != null) {
            dCamera.Focus(player.transform, Vector2.zero, 0.25f);
        }
        MasterAudio.PlaySound3DFollowTransform(AudioParameters.KingdomAtmosphere, Camera.main.transform, 0.25f);

        // Play the camp exit animation
        yield return StartCoroutine(campExit.JumpFromElevator(player));

        // Short pause after the elevator jump before the NPC appears.
        yield return new WaitForSeconds(0.66f);

        // Spawn an npc on the left from the hero
        Cell pCell = grid.WorldToCell(player.transform.position);
        if (pCell == null) {
            Debug.LogError("Player not in any cell!");
        }
        // The NPC spawns on the west neighbour of the hero's cell.
        Cell sCell = pCell.GetNeighbor(NeighborMask.West);
        if (sCell == null) {
            Debug.LogError("No southern cell for shopkeeper!");
        }

        // Look at npc
        Vector3 dir = (pCell.ToWorld() - sCell.ToWorld()).normalized;
        // The rotation faces from the NPC toward the hero, and turning it by 180 degrees makes the
        // hero face the NPC.
        Quaternion rotation = Quaternion.LookRotation(dir);
        GameObject shopkeeper = Instantiate<GameObject>(shop.staticShopKeeperPrefab, sCell.ToWorld(), rotation);
        if (shop.puffEffectPrefab != null) {
            Instantiate<GameObject>(shop.puffEffectPrefab, sCell.ToWorld() + Vector3.up * 0.5f, Quaternion.identity);
            MasterAudio.PlaySound3DAtVector3(AudioParameters.Puff, sCell.ToWorld());
        }

        // Focus camera on the shopkeeper
        if (dCamera != null) {
            dCamera.Focus(shopkeeper.transform, new Vector2(0f, 0.2f), 0.25f);
        }

        // Look at the npc
        player.transform.rotation = rotation * Quaternion.Euler(0f, 180f, 0f);

        yield return new WaitForSeconds(1.0f);

        bool closePopup = false;
        Vector3 worldPos = shopkeeper.transform.position;
        // The dialog anchors one more cell to the west with a small offset, falling back to the
        // NPC position.
        Cell dCell = sCell.GetNeighbor(NeighborMask.West);
        if (dCell != null) {
            worldPos = dCell.ToWorld();
            worldPos += new Vector3(-0.5f, 0f, 0.35f);
        }
        Vector2 dialogPos = Camera.main.WorldToScreenPoint(worldPos);

        // Each dialog sets closePopup from its callback and the loop polls once per frame. The two
        // trailing numbers change per step: 0,0 then 1,1 then 2,2.
        UIManager.Show(WindowType.PopupCharacterDialog, null, (args) =>
        {
            closePopup = true;
        }
        , dialogPos, 0, 0);
        while (!closePopup) {
            yield return null;
        }
        closePopup = false;
        UIManager.Show(WindowType.PopupCharacterDialog, null, (args) =>
        {
            closePopup = true;
        }
        , dialogPos, 1, 1);
        while (!closePopup) {
            yield return null;
        }

        Destroy(shopkeeper);
        if (shop.puffEffectPrefab != null) {
            Instantiate<GameObject>(shop.puffEffectPrefab, sCell.ToWorld() + Vector3.up * 0.5f, Quaternion.identity);
            MasterAudio.PlaySound3DAtVector3(AudioParameters.Puff, sCell.ToWorld());
        }

        // Spawn a dark creature at the same position
        GameObject grimreaperPrefab = prefabs.specialAssets.Load<GameObject>(prefabs.grimreaperAssetName);
        if (grimreaperPrefab == null) {
            Debug.LogError("No grimreaper prefab found!");
        }
        GameObject grimreaper = Instantiate<GameObject>(grimreaperPrefab, sCell.ToWorld(), rotation);

        // Play the arrival sounds etc.
        yield return new WaitForSeconds(0.33f);
        MasterAudio.PlaySound3DAtVector3(AudioParameters.DunDunDunn, sCell.ToWorld());
        yield return new WaitForSeconds(1.0f);

        closePopup = false;
        UIManager.Show(WindowType.PopupCharacterDialog, null, (args) =>
        {
            closePopup = true;
        }
        , dialogPos, 2, 2);
        while (!closePopup) {
            yield return null;
        }

        // Play the attack animation
        Animator danimator = grimreaper.GetComponent<Animator>();
        if (danimator != null) {
            danimator.Set(AnimationParameters.AttackATrigger);
        }

        // Wait for the animation to play
        yield return new WaitForSeconds(8.0f);

        // Play the knock-out animation
        Animator animator = player.GetComponent<Animator>();
        if (animator == null) {
            Debug.LogError("No animator attached to player!");
        }
        MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroHurt, transform.position);
        animator.Set(AnimationParameters.KOTrigger);

        // The first second of the hero's death timing.
        float deathEffectDelay = 1f;
        yield return new WaitForSeconds(deathEffectDelay);

        Destroy(grimreaper);
        if (shop.puffEffectPrefab != null) {
            Instantiate<GameObject>(shop.puffEffectPrefab, sCell.ToWorld() + Vector3.up * 0.5f, Quaternion.identity);
            MasterAudio.PlaySound3DAtVector3(AudioParameters.Puff, sCell.ToWorld());
        }

        // A particle visual effect for the player markings (rune spin)
        CharacterBehaviour characterBehaviour = player.GetComponent<CharacterBehaviour>();
        if (characterBehaviour != null) {
            // Waits the rest of the hero's death delay, since one second has already passed: a
            // delay of 2.5 waits 1.5 more.
            yield return new WaitForSeconds(characterBehaviour.deathEffectDelay - deathEffectDelay);
            Instantiate(characterBehaviour.deathEffectPrefab, player.transform.position, player.transform.rotation);
            MasterAudio.PlaySound3DAtVector3(AudioParameters.HeroDie, sCell.ToWorld());
        }

        // Wait a little
        yield return new WaitForSeconds(3.0f);

        // The final popup resets the game. Success loads the returned dungeon and failure shows an
        // error dialog.
        UIManager.Show(WindowType.Popup, prefabs.gameEndPopupContent, (args) =>
        {
            DataStore.IDataStorage design = DataStore.DB.Instance;
            design.ResetGame((ddata) =>
            {
                GameState.LoadDungeon(ddata);
            },
            () =>
            {
                UIManager.Show(WindowType.PopupDialog, ScriptLocalization.extra.error_occurred, ScriptLocalization.terms.ok);
            }, true);
        });
    }

    #region Spawn GameObjects
    /// <summary>
    /// With type Invalid, the test means "no cell here". Otherwise the neighbour must exist and
    /// match any of the given types.
    /// </summary>
    private static bool CheckMask(Cell n, Cell.Type type)
    {
        if (type == Cell.Type.Invalid) {
            return n == null;
        }

        if (n != null && n.IsAnyType(type)) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Tests the four orthogonal neighbours: row + 1 is North, row - 1 is South, column - 1 is West
    /// and column + 1 is East. The predicate receives whatever GetCell returns, so it must cope
    /// with null at the grid's edge.
    /// </summary>
    private static NeighborMask GetNeighborMask(Grid grid, Cell cell, Predicate<Cell> predicate)
    {
        NeighborMask mask = (NeighborMask)0;
        Cell n = null;
        n = (grid.GetCell(cell.Row + 1, cell.Col));
        if (predicate(n)) {
            mask |= NeighborMask.North;
        }
        n = (grid.GetCell(cell.Row, cell.Col - 1));
        if (predicate(n)) {
            mask |= NeighborMask.West;
        }
        n = (grid.GetCell(cell.Row, cell.Col + 1));
        if (predicate(n)) {
            mask |= NeighborMask.East;
        }
        n = (grid.GetCell(cell.Row - 1, cell.Col));
        if (predicate(n)) {
            mask |= NeighborMask.South;
        }

        return mask;
    }

    /// <summary>
    /// Orthogonal neighbours in the same room that match any of the types.
    /// </summary>
    public static NeighborMask GetRoomNeighborMask(Grid grid, Cell cell, Cell.Type type)
    {
        return GetNeighborMask(grid, cell, (n) => n != null && n.room == cell.room && n.IsAnyType(type));
    }

    /// <summary>
    /// Evaluates only the directions requested in mask, Self and the diagonals included, and
    /// returns the subset that passed.
    /// </summary>
    private static NeighborMask GetRoomNeighborMask(Grid grid, Cell cell, Predicate<Cell> predicate, NeighborMask mask)
    {
        NeighborMask flags = (NeighborMask)0;
        Cell n = null;

        if (IsFlagSet(mask, NeighborMask.NorthWest)) {
            n = (grid.GetCell(cell.Row + 1, cell.Col - 1));
            if (predicate(n)) {
                flags |= NeighborMask.NorthWest;
            }
        }
        if (IsFlagSet(mask, NeighborMask.North)) {
            n = (grid.GetCell(cell.Row + 1, cell.Col));
            if (predicate(n)) {
                flags |= NeighborMask.North;
            }
        }
        if (IsFlagSet(mask, NeighborMask.NorthEast)) {
            n = (grid.GetCell(cell.Row + 1, cell.Col + 1));
            if (predicate(n)) {
                flags |= NeighborMask.NorthEast;
            }
        }
        if (IsFlagSet(mask, NeighborMask.West)) {
            n = (grid.GetCell(cell.Row, cell.Col - 1));
            if (predicate(n)) {
                flags |= NeighborMask.West;
            }
        }
        if (IsFlagSet(mask, NeighborMask.Self)) {
            n = cell;
            if (predicate(n)) {
                flags |= NeighborMask.Self;
            }
        }
        if (IsFlagSet(mask, NeighborMask.East)) {
            n = (grid.GetCell(cell.Row, cell.Col + 1));
            if (predicate(n)) {
                flags |= NeighborMask.East;
            }
        }
        if (IsFlagSet(mask, NeighborMask.SouthWest)) {
            n = (grid.GetCell(cell.Row - 1, cell.Col - 1));
            if (predicate(n)) {
                flags |= NeighborMask.SouthWest;
            }
        }
        if (IsFlagSet(mask, NeighborMask.South)) {
            n = (grid.GetCell(cell.Row - 1, cell.Col));
            if (predicate(n)) {
                flags |= NeighborMask.South;
            }
        }
        if (IsFlagSet(mask, NeighborMask.SouthEast)) {
            n = (grid.GetCell(cell.Row - 1, cell.Col + 1));
            if (predicate(n)) {
                flags |= NeighborMask.SouthEast;
            }
        }

        return flags;
    }

    /// <summary>
    /// Orthogonal neighbours in a different room that match any of the types. The door code uses it
    /// to find the door across a connection.
    /// </summary>
    public static NeighborMask GetNeighborRoomNeighborBitMask(Grid grid, Cell cell, Cell.Type type)
    {
        return GetNeighborMask(grid, cell, (n) => n != null && n.room != cell.room && n.IsAnyType(type));
    }

    /// <summary>
    /// True when any bit of test is set: flags North against North|South is true.
    /// </summary>
    public static bool IsAnyFlagSet(NeighborMask flags, NeighborMask test)
    {
        return (flags & test) != 0;
    }

    /// <summary>
    /// True only when all bits of test are set: flags North against North|South is false.
    /// </summary>
    public static bool IsFlagSet(NeighborMask flags, NeighborMask test)
    {
        return (flags & test) == test;
    }

    /// <summary>
    /// Builds the room's procedural floor under a child object in room-local coordinates.
    /// FloorMaker receives rectangles for the whole room, its inset interior and each doorway, plus
    /// the exit cell. Floor and wall cells covered by the returned splotches then get the splotch's
    /// cell type raised.
    /// </summary>
    private void CreateProceduralFloorGameObject(Room room, Cell exit)
    {
        FloorMaker fm = GetComponent<FloorMaker>();
        if (fm != null) {
            GameObject floor = new GameObject("floor-" + room.id);
            floor.transform.parent = room.gameObject.transform;
            floor.transform.localPosition = Vector3.zero;
            floor.transform.localRotation = Quaternion.identity;
            floor.transform.localScale = Vector3.one;

            Rect[] walkableRects = null;

            // The exit cell, floored to whole units relative to the room, is passed as the only
            // walkable rectangle.
            if (exit != null && exit.room == room) {
                Vector3 d = exit.PivotToWorld() - floor.transform.position;
                int x = Mathf.FloorToInt(d.x);
                int z = Mathf.FloorToInt(d.z);
                walkableRects = new Rect[] { new Rect(x, z, 1, 1) };

            }

            float margin = 0.2f;
            // Slot 0 covers the whole room, and slot 1 the interior inset by 0.4 on each side. For
            // a room 8 wide, slot 1 runs from x 0.4 to 7.6.
            Rect[] negativeRects = new Rect[2 + room.doors.Count];
            negativeRects[0] = new Rect(0f, 0f, room.rect.width, room.rect.height);
            negativeRects[1] = new Rect(0.5f - 0.5f * margin, 0.5f - 0.5f * margin, room.rect.width - 1f + margin, room.rect.height - 1f + margin);
            for (int i = 0; i < room.doors.Count; i++) {
                Cell door = room.doors[i];
                Vector3 d = door.PivotToWorld() - floor.transform.position;
                Rect r = new Rect(d.x, d.z, 1f, 1f);
                // A doorway rectangle is stretched by 0.6 on both sides along a wall axis, then
                // trimmed by 0.5 on the side where the room's floor lies. A door with walls east
                // and west grows from [x, x+1] to [x-0.6, x+1.6].
                NeighborMask doorConnectionMask = GetNeighborMask(grid, door, n => n != null && n.IsType(Cell.Type.Wall));
                if (IsAnyFlagSet(doorConnectionMask, NeighborMask.East | NeighborMask.West)) {
                    r.xMin -= 0.5f + 0.5f * margin;
                    r.xMax += 0.5f + 0.5f * margin;
                }
                if (IsAnyFlagSet(doorConnectionMask, NeighborMask.North | NeighborMask.South)) {
                    r.yMin -= 0.5f + 0.5f * margin;
                    r.yMax += 0.5f + 0.5f * margin;
                }
                NeighborMask roomConnectionMask = GetRoomNeighborMask(grid, door, Cell.Type.Floor);
                if (IsFlagSet(roomConnectionMask, NeighborMask.West)) {
                    r.xMin += 0.5f;
                }
                if (IsFlagSet(roomConnectionMask, NeighborMask.East)) {
                    r.xMax -= 0.5f;
                }
                if (IsFlagSet(roomConnectionMask, NeighborMask.South)) {
                    r.yMin += 0.5f;
                }
                if (IsFlagSet(roomConnectionMask, NeighborMask.North)) {
                    r.yMax -= 0.5f;
                }
                negativeRects[i + 2] = r;
            }

            var splotches = fm.CreateFloorGameObject(floor, negativeRects, true, walkableRects);
            // Cell types raised here are read later, for example through Walkable in
            // CreateRoomGameObject and in the placement passes that run on these cells.
            foreach (Cell cell in room.floors) {
                Vector3 p = cell.ToWorld();
                Vector3 d = p - floor.transform.position;
                for (int i = 0; i < splotches.Count; i++) {
                    if (splotches[i].dop == null) {
                        continue;
                    }
                    if (splotches[i].dop.IsInside(d)) {
                        cell.RaiseType(splotches[i].ToCellType());
                    }
                }
            }
            foreach (Cell cell in room.walls) {
                Vector3 p = cell.ToWorld();
                Vector3 d = p - floor.transform.position;
                for (int i = 0; i < splotches.Count; i++) {
                    if (splotches[i].dop == null) {
                        continue;
                    }
                    if (splotches[i].dop.IsInside(d)) {
                        cell.RaiseType(splotches[i].ToCellType());
                    }
                }
            }
        }
    }
    /// <summary>
    /// Tunnel version of the floor. Instead of an inset interior, each floor and door cell gets its
    /// own rectangle, extended 0.6 toward every side that has a wall.
    /// </summary>
    private void CreateProceduralTunnelFloorGameObject(Room room)
    {
        FloorMaker fm = GetComponent<FloorMaker>();
        if (fm != null) {
            GameObject floor = new GameObject("floor-" + room.id);
            floor.transform.parent = room.gameObject.transform;
            floor.transform.localPosition = Vector3.zero;
            floor.transform.localRotation = Quaternion.identity;
            floor.transform.localScale = Vector3.one;

            float margin = 0.2f;
            // One slot for the whole area, then one per floor cell and one per door cell, filled
            // in that order.
            Rect[] negativeRects = new Rect[1 + room.floors.Count + room.doors.Count];
            negativeRects[0] = new Rect(0f, 0f, room.rect.width, room.rect.height);
            int rectIndex = 1;
            foreach (Cell floorTile in room.floors) {
                Vector3 d = floorTile.PivotToWorld() - floor.transform.position;
                Rect r = new Rect(d.x, d.z, 1f, 1f);
                NeighborMask doorConnectionMask = GetNeighborMask(grid, floorTile, n => n != null && n.IsType(Cell.Type.Wall));
                if (IsFlagSet(doorConnectionMask, NeighborMask.West)) {
                    r.xMin -= 0.5f + 0.5f * margin;
                }
                if (IsFlagSet(doorConnectionMask, NeighborMask.East)) {
                    r.xMax += 0.5f + 0.5f * margin;
                }
                if (IsFlagSet(doorConnectionMask, NeighborMask.South)) {
                    r.yMin -= 0.5f + 0.5f * margin;
                }
                if (IsFlagSet(doorConnectionMask, NeighborMask.North)) {
                    r.yMax += 0.5f + 0.5f * margin;
                }
                negativeRects[rectIndex++] = r;
            }
            foreach (Cell doorTile in room.doors) {
                Vector3 d = doorTile.PivotToWorld() - floor.transform.position;
                Rect r = new Rect(d.x, d.z, 1f, 1f);
                NeighborMask doorConnectionMask = GetNeighborMask(grid, doorTile, n => n != null && n.IsType(Cell.Type.Wall));
                if (IsFlagSet(doorConnectionMask, NeighborMask.West)) {
                    r.xMin -= 0.5f + 0.5f * margin;
                }
                if (IsFlagSet(doorConnectionMask, NeighborMask.East)) {
                    r.xMax += 0.5f + 0.5f * margin;
                }
                if (IsFlagSet(doorConnectionMask, NeighborMask.South)) {
                    r.yMin -= 0.5f + 0.5f * margin;
                }
                if (IsFlagSet(doorConnectionMask, NeighborMask.North)) {
                    r.yMax += 0.5f + 0.5f * margin;
                }
                negativeRects[rectIndex++] = r;
            }

            var splotches = fm.CreateFloorGameObject(floor, negativeRects, false, null);
            foreach (Cell cell in room.floors) {
                Vector3 p = cell.ToWorld();
                Vector3 d = p - floor.transform.position;
                for (int i = 0; i < splotches.Count; i++) {
                    if (splotches[i].dop == null) {
                        continue;
                    }
                    if (splotches[i].dop.IsInside(d)) {
                        cell.RaiseType(splotches[i].ToCellType());
                    }
                }
            }
            foreach (Cell cell in room.walls) {
                Vector3 p = cell.ToWorld();
                Vector3 d = p - floor.transform.position;
                for (int i = 0; i < splotches.Count; i++) {
                    if (splotches[i].dop == null) {
                        continue;
                    }
                    if (splotches[i].dop.IsInside(d)) {
                        cell.RaiseType(splotches[i].ToCellType());
                    }
                }
            }
        }
    }
    /// <summary>
    /// Instantiates grid tiles, special prefabs, walls and door backgrounds for one room, grows the
    /// room bounds, and binds the stored room record. Returns false when a door has no door across
    /// the connection or the room record is missing.
    /// </summary>
    bool CreateRoomGameObject(Dungeon dungeon, Room room, DSData dsData, List<GameObject> mbWalls = null, List<GameObject> mbFloors = null)
    {
        GameObject roomgo = room.gameObject;
        Transform transform = roomgo.transform;
        Transform gridTransform = room.gridGameObject.transform;

        room.bounds = new Bounds(roomgo.transform.position, Vector3.zero);

        // Create the grid tiles for the floors and the special prefabs placed on them
        foreach (Cell cell in room.floors) {
            Vector3 pos = cell.ToWorld();
            // Tiles sit just below zero, and the bounds include every floor cell.
            pos.y = -0.001f;
            room.bounds.Encapsulate(pos);

            if (cell.Walkable) {
                // Level 0 uses the camp tile, and a floor cell that is not walkable is blocked
                // instead of getting a tile.
                if (level == 0) {
                    InstantiatePrefab(prefabs.campGridPrefab, gridTransform, pos, mbFloors);
                } else {
                    InstantiatePrefab(prefabs.floorGridPrefab, gridTransform, pos, mbFloors);
                }
            } else {
                // Special floor such as chasm
                cell.SetBlocked(true);
            }

            // Negative tags carry a special-asset index in the low byte, and 0xFF means "none".
            if (cell.Tag < 0) {
                int index = cell.Tag & 0xFF;
                if (index == 0xFF) {
                    continue;   // Prevent index overflow
                }
                string prefabAsset = prefabs.specialAssets.names[index];
                GameObject prefab = prefabs.specialAssets.Load<GameObject>(prefabAsset);
                cell.gameObject = InstantiatePrefab(prefab, transform, cell.ToWorld());
            }
        }

        foreach (Cell cell in room.walls) {
            CreateWallGameObjects(cell, transform, mbWalls);
        }

        foreach (Cell cell in room.doors) {
            Vector3 pos = cell.ToWorld();
            room.bounds.Encapsulate(pos);
            InstantiatePrefab(prefabs.floorGridPrefab, gridTransform, pos, mbFloors);

            if (cell.Tag < 0) {
                int index = cell.Tag & 0xFF;
                if (index == 0xFF) {
                    continue;   // Prevent index overflow
                }
                string prefabAsset = prefabs.specialAssets.names[index];
                GameObject prefab = prefabs.specialAssets.Load<GameObject>(prefabAsset);
                cell.gameObject = InstantiatePrefab(prefab, transform, cell.ToWorld());
            }

            NeighborMask roomMask = GetNeighborRoomNeighborBitMask(grid, cell, Cell.Type.Door);

            Vector3 offset = Vector3.zero;
            // Only a connection to the east or south gets a background door piece. West and north
            // connections only compute an offset, and no match at all aborts the room.
            if (IsFlagSet(roomMask, NeighborMask.East)) {
                offset = new Vector3(0.5f, 0f, 0f);
                InstantiatePrefab(ltWallBgDoorFront.Query(1).SingleOrDefault(), transform, pos + offset, Quaternion.Euler(0f, -90f, 0f), mbWalls);
            } else if (IsFlagSet(roomMask, NeighborMask.West)) {
                offset = new Vector3(-0.5f, 0f, 0f);
            } else if (IsFlagSet(roomMask, NeighborMask.North)) {
                offset = new Vector3(0f, 0f, 0.5f);
            } else if (IsFlagSet(roomMask, NeighborMask.South)) {
                offset = new Vector3(0f, 0f, -0.5f);
                InstantiatePrefab(ltWallBgDoorBack.Query(1).SingleOrDefault(), transform, pos + offset, Quaternion.identity, mbWalls);
            } else {
                Debug.LogError("Could not find corresponding door in an adjacent room!");
                return false;
            }
        }

        // The bounds are padded by half a cell horizontally and raised by 1 unit.
        room.bounds.SetMinMax(room.bounds.min - new Vector3(0.5f, 0f, 0.5f), room.bounds.max + new Vector3(0.5f, 1f, 0.5f));

        DungeonRoom droom = roomgo.AddComponent<DungeonRoom>();
        droom.room = room;
        // The room record must already exist, which holds because the stateful passes add one per
        // room.
        IRoomData roomdata = dsData.ddata.room(room.id);
        if (roomdata != null) {
            DataStore.Caretaker<IRoomData>.Initialize(droom, roomdata);
        } else {
            Debug.LogError("Could not find corresponding room data in dungeon");
            return false;
        }

        dungeon.AddRoom(room);
        return true;
    }

    /// <summary>
    /// Chooses the geometry for one wall cell from its same-room neighbours. Walls on opposite
    /// sides make a straight piece, and otherwise a corner is oriented by rotation or mirror scale.
    /// An adjacent door overrides that choice. The prefab then comes from a special tag, the short
    /// or step tables, or the normal tables, with a background plane added for corners and
    /// outward-facing walls.
    /// </summary>
    private void CreateWallGameObjects(Cell cell, Transform parent, List<GameObject> mbWalls)
    {
        Vector3 pos = cell.ToWorld();
        cell.room.bounds.Encapsulate(pos);

        bool isCorner = true;
        Vector3 scaleFlip = Vector3.one;
        Quaternion rotation = Quaternion.identity;

        // Same-room doors, walls and floors, plus any of the eight directions (and the cell
        // itself) that is off-grid or in another room.
        NeighborMask boundFlags = GetRoomNeighborMask(grid, cell, Cell.Type.Door);
        NeighborMask wallFlags = GetRoomNeighborMask(grid, cell, Cell.Type.Wall);
        NeighborMask floorFlags = GetRoomNeighborMask(grid, cell, Cell.Type.Floor);
        NeighborMask outsideFlags = GetRoomNeighborMask(grid, cell, n => n == null || n.room != cell.room, NeighborMask.All);

        // Walls
        if (IsFlagSet(wallFlags, NeighborMask.East | NeighborMask.West)) {
            isCorner = false;
            // West
            rotation = Quaternion.Euler(0f, 180.0f, 0f);
        } else if (IsFlagSet(wallFlags, NeighborMask.North | NeighborMask.South)) {
            isCorner = false;
            // North
            rotation = Quaternion.Euler(0f, 90.0f, 0f);
        } else {
            if (IsFlagSet(wallFlags, NeighborMask.North | NeighborMask.West)) {
                // NorthWest
            } else if (IsFlagSet(wallFlags, NeighborMask.East | NeighborMask.South)) {
                // SouthEast
                rotation = Quaternion.Euler(0f, 180.0f, 0f);
            } else if (IsFlagSet(wallFlags, NeighborMask.North | NeighborMask.East)) {
                // NorthEast
                scaleFlip = new Vector3(-1, 1, 1);
            } else if (IsFlagSet(wallFlags, NeighborMask.South | NeighborMask.West)) {
                // SouthWest
                rotation = Quaternion.Euler(0f, 180.0f, 0f);
                scaleFlip = new Vector3(-1, 1, 1);
            }
        }

        // Doors
        if (IsFlagSet(boundFlags, NeighborMask.South)) {
            if (IsAnyFlagSet(wallFlags, NeighborMask.East | NeighborMask.West)) {
                // West
                isCorner = false;
                rotation = Quaternion.Euler(0f, 180.0f, 0f);
            } else if (IsFlagSet(wallFlags, NeighborMask.North)) {
                // NorthWest
                if (IsFlagSet(floorFlags, NeighborMask.East)) {
                    // West (reversed)
                } else if (IsFlagSet(floorFlags, NeighborMask.West)) {
                    // East (reversed)
                    scaleFlip = new Vector3(-1, 1, 1);
                }
            } else if (IsFlagSet(boundFlags, NeighborMask.East)) {
                // West (reversed)
            } else if (IsFlagSet(boundFlags, NeighborMask.West)) {
                // East (reversed)
                scaleFlip = new Vector3(-1, 1, 1);
            }
        } else if (IsFlagSet(boundFlags, NeighborMask.North)) {
            if (IsAnyFlagSet(wallFlags, NeighborMask.East | NeighborMask.West)) {
                // North (reversed)
                isCorner = false;
                rotation = Quaternion.Euler(0f, 180.0f, 0f);
            } else if (IsFlagSet(wallFlags, NeighborMask.South)) {
                // SouthEast (rotated)
                if (IsFlagSet(floorFlags, NeighborMask.East)) {
                    scaleFlip = new Vector3(1, 1, -1);
                } else if (IsFlagSet(floorFlags, NeighborMask.West)) {
                    rotation = Quaternion.Euler(0f, 180.0f, 0f);
                }
            } else if (IsFlagSet(boundFlags, NeighborMask.East)) {
                scaleFlip = new Vector3(1, 1, -1);
            } else if (IsFlagSet(boundFlags, NeighborMask.West)) {
                rotation = Quaternion.Euler(0f, 180.0f, 0f);
            }
        } else if (IsFlagSet(boundFlags, NeighborMask.West)) {
            if (IsAnyFlagSet(wallFlags, NeighborMask.North | NeighborMask.South)) {
                // East (rotated)
                isCorner = false;
                rotation = Quaternion.Euler(0f, 90.0f, 0f);
            } else if (IsFlagSet(wallFlags, NeighborMask.East)) {
                // SouthEast
                if (IsFlagSet(floorFlags, NeighborMask.North)) {
                    rotation = Quaternion.Euler(0f, 180.0f, 0f);
                } else if (IsFlagSet(floorFlags, NeighborMask.South)) {
                    rotation = Quaternion.Euler(0f, 90.0f, 0f);
                }
            } else if (IsFlagSet(boundFlags, NeighborMask.North)) {
                // East (rotated)
                rotation = Quaternion.Euler(0f, 180.0f, 0f);
            } else if (IsFlagSet(boundFlags, NeighborMask.South)) {
                // East (rotated)
                rotation = Quaternion.Euler(0f, 90.0f, 0f);
            }
        } else if (IsFlagSet(boundFlags, NeighborMask.East)) {
            if (IsAnyFlagSet(wallFlags, NeighborMask.North | NeighborMask.South)) {
                // West (rotated)
                isCorner = false;
                rotation = Quaternion.Euler(0f, 90.0f, 0f);
            } else if (IsFlagSet(wallFlags, NeighborMask.West)) {
                // SouthWest (rotated)
                if (IsFlagSet(floorFlags, NeighborMask.North)) {
                    rotation = Quaternion.Euler(0f, 180.0f, 0f);
                    scaleFlip = new Vector3(-1, 1, 1);
                } else if (IsFlagSet(floorFlags, NeighborMask.South)) {
                    rotation = Quaternion.Euler(0f, 90.0f, 0f);
                    scaleFlip = new Vector3(1, 1, -1);
                }
            } else if (IsFlagSet(boundFlags, NeighborMask.North)) {
                // West (rotated)
                rotation = Quaternion.Euler(0f, 180.0f, 0f);
                scaleFlip = new Vector3(-1, 1, 1);
            } else if (IsFlagSet(boundFlags, NeighborMask.South)) {
                // West (rotated)
                rotation = Quaternion.Euler(0f, 90.0f, 0f);
                scaleFlip = new Vector3(1, 1, -1);
            }
        }

        // Corner cells are marked on the grid so later code can tell them apart.
        if (isCorner) {
            cell.RaiseType(Cell.Type.Corner);
        }

        GameObject prefab = null;
        if (cell.Tag < 0) {
            int index = cell.Tag & 0xFF;
            if (index == 0xFF) {
                return; // Prevent index overflow
            }
            string prefabAsset = prefabs.specialAssets.names[index];
            prefab = prefabs.specialAssets.Load<GameObject>(prefabAsset);
        } else if (cell.IsType(Cell.Type.ShortWall)) {
            // A short wall next to a full wall in the same room uses the step pieces, mirrored
            // when the full wall lies north or east. Otherwise it uses the short pieces.
            NeighborMask mask = GetNeighborMask(grid, cell, n => n != null && n.room == cell.room && n.EqualsAnyType(Cell.Type.Wall) && !n.IsType(Cell.Type.ShortWall));
            if (IsAnyFlagSet(mask, NeighborMask.Main)) {
                prefab = isCorner ? ltWallStepCorner.Query(1).SingleOrDefault() : ltWallStep.Query(1).SingleOrDefault();
                if (IsAnyFlagSet(mask, NeighborMask.North | NeighborMask.East)) {
                    scaleFlip = new Vector3(-1, 1, 1);
                }
            } else {
                prefab = isCorner ? ltWallCornerShort.Query(1).SingleOrDefault() : ltWallShort.Query(1).SingleOrDefault();
            }
        } else {
            prefab = isCorner ? ltWallCorner.Query(1).SingleOrDefault() : ltWall.Query(1).SingleOrDefault();
        }

        // A missing prefab is logged and the cell gets no object.
        if (prefab == null) {
            Debug.LogError("Could not find prefab for wall: " + cell);
            return;
        }

        cell.gameObject = InstantiatePrefab(prefab, parent, pos, rotation, scaleFlip, mbWalls);

        // Corners and walls whose east or south side faces outside the room get a background plane
        // with the same rotation and mirror.
        bool applyBackground = isCorner || IsAnyFlagSet(outsideFlags, NeighborMask.East | NeighborMask.South);

        // Background planes
        if (applyBackground) {
            pos = new Vector3(pos.x, pos.y, pos.z);

            if (isCorner) {
                // A corner next to a door uses the inner background piece, and the others use the
                // outer piece.
                prefab = IsAnyFlagSet(boundFlags, NeighborMask.Main) ? ltWallBgInCorner.Query(1).SingleOrDefault() : ltWallBgOutCorner.Query(1).SingleOrDefault();
            } else {
                prefab = IsAnyFlagSet(wallFlags, NeighborMask.North | NeighborMask.South) ? ltWallBgFront.Query(1).SingleOrDefault() : ltWallBgBack.Query(1).SingleOrDefault();
            }
            InstantiatePrefab(prefab, parent, pos, rotation, scaleFlip, mbWalls);
        }
    }

    /// <summary>
    /// All twelve wall tables share prefabs.rng, so the order in which rooms and walls are visited
    /// decides which variants appear for a seed. Changing that order changes the geometry of every
    /// later room.
    /// </summary>
    private void InitializeWallLootTables()
    {
        ltWall = prefabs.wallGeoPrefabs.ToLootTable();
        ltWall.rng = prefabs.rng;
        ltWall.level = dvData.level;

        ltWallShort = prefabs.wallShortGeoPrefabs.ToLootTable();
        ltWallShort.rng = prefabs.rng;
        ltWallShort.level = dvData.level;

        ltWallCorner = prefabs.wallCornerGeoPrefabs.ToLootTable();
        ltWallCorner.rng = prefabs.rng;
        ltWallCorner.level = dvData.level;

        ltWallCornerShort = prefabs.wallCornerShortGeoPrefabs.ToLootTable();
        ltWallCornerShort.rng = prefabs.rng;
        ltWallCornerShort.level = dvData.level;

        ltWallStep = prefabs.wallStepGeoPrefabs.ToLootTable();
        ltWallStep.rng = prefabs.rng;
        ltWallStep.level = dvData.level;

        ltWallStepCorner = prefabs.wallStepCornerGeoPrefabs.ToLootTable();
        ltWallStepCorner.rng = prefabs.rng;
        ltWallStepCorner.level = dvData.level;

        ltWallBgFront = prefabs.wallBgFrontGeoPrefabs.ToLootTable();
        ltWallBgFront.rng = prefabs.rng;
        ltWallBgFront.level = dvData.level;

        ltWallBgBack = prefabs.wallBgBackGeoPrefabs.ToLootTable();
        ltWallBgBack.rng = prefabs.rng;
        ltWallBgBack.level = dvData.level;

        ltWallBgInCorner = prefabs.wallBgCornerInGeoPrefabs.ToLootTable();
        ltWallBgInCorner.rng = prefabs.rng;
        ltWallBgInCorner.level = dvData.level;

        ltWallBgOutCorner = prefabs.wallBgCornerOutGeoPrefabs.ToLootTable();
        ltWallBgOutCorner.rng = prefabs.rng;
        ltWallBgOutCorner.level = dvData.level;

        ltWallBgDoorFront = prefabs.wallBgDoorFrontGeoPrefabs.ToLootTable();
        ltWallBgDoorFront.rng = prefabs.rng;
        ltWallBgDoorFront.level = dvData.level;

        ltWallBgDoorBack = prefabs.wallBgDoorBackGeoPrefabs.ToLootTable();
        ltWallBgDoorBack.rng = prefabs.rng;
        ltWallBgDoorBack.level = dvData.level;
    }

    /// <summary>
    /// Combines the given objects' mesh renderers into one scene object. With texture baking on, it
    /// first builds an atlas and a material from those objects. Only renderers whose material name
    /// appears in textureBakeResults.materials are merged, and those source objects are destroyed.
    /// Precondition: textureBakeResults is non-null, since it is read for the filter.
    /// </summary>
    private GameObject BakeMesh(List<GameObject> gameObjects, MB2_TextureBakeResults textureBakeResults = null)
    {
        var meshbaker = gameObject.AddComponent<MB3_MeshBaker>();
        if (meshBakerOptions.useTexBaking) {
            Performance pbake = new Performance();
            pbake.Start("tex-baking");
            var texbaker = gameObject.AddComponent<MB3_TextureBaker>();
            texbaker.textureBakeResults = ScriptableObject.CreateInstance<MB2_TextureBakeResults>();
            texbaker.resultMaterial = new Material(Shader.Find("Mobile/Diffuse"));
            texbaker.objsToMesh = gameObjects;
            texbaker.CreateAtlases();
            meshbaker.textureBakeResults = texbaker.textureBakeResults;
            GameObject.Destroy(texbaker);

            pbake.Stop();
        } else {
            meshbaker.textureBakeResults = textureBakeResults;
        }
        var surfaces = new HashSet<GameObject>();
        foreach (GameObject bakeObject in gameObjects) {
            var renderers = bakeObject.FindActiveRenderersRecursively<MeshRenderer>();
            foreach (var renderer in renderers) {
                if (renderer.sharedMaterial == null) {
                    continue;
                }

                bool usesAtlas = textureBakeResults.materials.Any(m => m.name == renderer.sharedMaterial.name);
                if (usesAtlas) {
                    surfaces.Add(renderer.gameObject);
                }
            }
        }
        // Merges the selected renderers and applies the result. The sources are destroyed only
        // after the combined object exists.
        meshbaker.AddDeleteGameObjects(surfaces.ToArray(), null, true);
        meshbaker.Apply();

        GameObject go = meshbaker.meshCombiner.resultSceneObject;
        foreach (GameObject surface in surfaces) {
            GameObject.Destroy(surface);
        }
        GameObject.Destroy(meshbaker);

        var r = go.GetComponentInChildren<MeshRenderer>();
        r.receiveShadows = false;

        return go;
    }

    /// <summary>
    /// Instantiates a door object for every door record. Both door cells of a connection share one
    /// prefab, so only half the door count is drawn from the table, and boss and trap doors use
    /// fixed special assets instead.
    /// </summary>
    private bool CreateDoorGameObjects(Dungeon dungeon, DSData dsData)
    {
        if (prefabs.doorPrefabs == null) {
            Debug.LogError("No door prefabs assigned");
            return false;
        }

        // Because of the symmetric nature of rooms, use half of the doors on the map
        LootTable<LTPrefab> ltDoors = prefabs.doorPrefabs.ToLootTable();
        ltDoors.rng = prefabs.rng;
        ltDoors.level = dvData.level;

        // Twelve door records give six picks, one per connection. A shortfall is logged and
        // creation continues.
        IList<LTPrefab> doorPicks = ltDoors.Query(dsData.ddata.doorCount / 2);
        if (doorPicks.Count * 2 != dsData.ddata.doorCount) {
            Debug.LogError("Could not query enough doors!");
        }

        Dictionary<Cell, GameObject> connections = new Dictionary<Cell, GameObject>();
        for (int i = 0, j = 0; i < dsData.ddata.doorCount; i++) {
            IDoorData doordata = dsData.ddata.door(i);
            Cell cell = grid.WorldToCell(doordata.x, doordata.y);
            if (cell == null) {
                Debug.LogError("Trying to place a door on an unexisting cell!");
                return false;
            }

            Transform parent = cell.room.gameObject.transform;
            Cell neighbor = Room.TryGetNeighborDoor(cell);
            if (neighbor == null) {
                Debug.LogError("Could not find a neighboring door for figuring out correct prefab");
                return false;
            }

            GameObject prefab;
            if (doordata.boss) {
                prefab = prefabs.specialAssets.Load<GameObject>(prefabs.doorBossAssetName);
            } else if (doordata.trap) {
                prefab = prefabs.specialAssets.Load<GameObject>(prefabs.doorTrapAssetName);
            } else if (!connections.TryGetValue(neighbor, out prefab)) {
                prefab = doorPicks[j++];
            }
            connections.Add(cell, prefab);

            Vector3 pos = cell.ToWorld();
            // The door geometry shifts halfway toward the partner cell, onto the shared edge, and
            // turns to face along the connection.
            Vector3 offset = 0.5f * (neighbor.ToWorld() - pos);
            Quaternion rotation = Quaternion.identity;
            NeighborMask neighborDoor = GetNeighborRoomNeighborBitMask(grid, cell, Cell.Type.Door);
            if (IsAnyFlagSet(neighborDoor, NeighborMask.East | NeighborMask.West)) {
                rotation = Quaternion.Euler(0f, -90.0f, 0f);
            } else if (IsAnyFlagSet(neighborDoor, NeighborMask.North | NeighborMask.South)) {
                rotation = Quaternion.Euler(0f, 180.0f, 0f);
            }

            GameObject go = cell.gameObject = InstantiatePrefab(prefab, parent, pos, rotation);

            DoorBehaviour door = go.GetComponent<DoorBehaviour>();
            door.SetGeoOffset(offset);
            DataStore.Caretaker<IDoorData>.Initialize(door, doordata);
        }

        return true;
    }

    /// <summary>
    /// Walks genData.specials: starting points get no object, exits get the camp exit at level 0
    /// and the regular exit otherwise. Other specials already instantiated with a shop component
    /// are bound to the dungeon and resource records.
    /// </summary>
    private void CreateSpecialGameObjects(Dungeon dungeon, DSData dsData, List<Cell> specials)
    {
        if (specials == null) {
            return;
        }

        for (int i = 0; i < specials.Count; i++) {
            Cell cell = specials[i];
            Transform parent = cell.room.gameObject.transform;

            if (cell.IsType(Cell.Type.StartingPoint)) {
                continue;
            } else if (cell.IsType(Cell.Type.ExitPoint)) {
                GameObject prefab = null;
                if (level == 0) {
                    prefab = prefabs.specialAssets.Load<GameObject>(prefabs.exitCampAssetName);
                } else {
                    prefab = prefabs.specialAssets.Load<GameObject>(prefabs.exitAssetName);
                }
                if (prefab == null) {
                    Debug.LogError("Could not find prefab asset for exit");
                    continue;
                }
                cell.gameObject = InstantiatePrefab(prefab, parent, cell.ToWorld());
            } else {
                if (cell.gameObject == null) {
                    continue;
                }

                var shoppy = cell.gameObject.GetComponent<ShoppyBehaviour>();
                if (shoppy != null) {
                    DataStore.Caretaker<IDungeonData>.Initialize(shoppy, dsData.ddata);
                    DataStore.Caretaker<IResourceData>.Initialize(shoppy, dsData.ddata.resources);
                }
            }
        }
    }

    /// <summary>
    /// Recreates every chest that is not deleted from its record. Each chest gets the big or small
    /// loot table plus floor gold, is bound to its record and blocks its cell.
    /// </summary>
    private void CreateChestGameObjects(Dungeon dungeon, DSData dsData)
    {
        for (int i = 0; i < dsData.ddata.chestCount; i++) {
            IChestData chestdata = dsData.ddata.chest(i);

            if (chestdata.deleted) {
                continue;
            }

            Cell cell = grid.WorldToCell(chestdata.x, chestdata.y);
            if (cell == null) {
                Debug.LogError("Trying to place a chest on an unexisting cell!");
                continue;
            }

            GameObject prefab = null;
            if (chestdata.large) {
                prefab = prefabs.specialAssets.Load<GameObject>(prefabs.chestBigAssetName);
            } else {
                prefab = prefabs.specialAssets.Load<GameObject>(prefabs.chestAssetName);
            }
            if (prefab == null) {
                Debug.LogError("Could not find asset for chest prefab");
                continue;
            }

            Transform parent = cell.room.gameObject.transform;
            GameObject go = InstantiatePrefab(prefab, parent, cell.ToWorld());

            ChestBehaviour chest = go.GetComponent<ChestBehaviour>();
            chest.lootTableItems = chestdata.large ? dvData.lootBigChest : dvData.lootChest;
            chest.lootTableGold = dvData.lootFloorGold;
            DataStore.Caretaker<IChestData>.Initialize(chest, chestdata);
            cell.SetBlocked(true);
        }
    }

    /// <summary>
    /// Instantiates breakables from the records, choosing each prefab from a table queried once for
    /// the full count. Picks are indexed by record position, so a broken entry still uses up its
    /// pick and later entries keep theirs.
    /// </summary>
    private void CreateBreakableGameObjects(Dungeon dungeon, DSData dsData)
    {
        if (prefabs.breakablePrefabs == null) {
            Debug.LogError("No breakables assigned");
            return;
        }

        var ltBreakables = prefabs.breakablePrefabs.ToLootTable();
        ltBreakables.rng = prefabs.rng;
        ltBreakables.level = dvData.level;
        var picks = ltBreakables.Query(dsData.ddata.breakableCount);
        if (picks.Count != dsData.ddata.breakableCount) {
            Debug.LogError("Could not query enough breakables!");
        }

        for (int i = 0; i < dsData.ddata.breakableCount; i++) {
            IBreakableData breakable = dsData.ddata.breakable(i);
            if (breakable.broken) {
                continue;
            }

            Cell cell = grid.WorldToCell(breakable.x, breakable.y);
            if (cell == null) {
                Debug.LogError("Trying to place a breakable object on an unexisting cell!");
                continue;
            }

            LTPrefab pick = picks[i];
            Transform parent = cell.room.gameObject.transform;
            GameObject go = InstantiatePrefab(pick, parent, cell.ToWorld());

            BreakableBehaviour behaviour = go.GetComponent<BreakableBehaviour>();
            behaviour.lootTableItems = dvData.lootBreakable;
            behaviour.lootTableGold = dvData.lootFloorGold;
            DataStore.Caretaker<IBreakableData>.Initialize(behaviour, breakable);
            cell.SetBlocked(true);
        }
    }

    /// <summary>
    /// Recreates gold that is not deleted. Gold piles find their prefab through the first
    /// floor-gold loot entry whose cost equals the stored value, so the value must match one of
    /// those costs. Gems and Xp use fixed prefabs.
    /// </summary>
    private void CreateGoldGameObjects(Dungeon dungeon, DSData dsData)
    {
        for (int i = 0; i < dsData.ddata.goldCount; i++) {
            IGoldData golddata = dsData.ddata.gold(i);
            if (golddata.deleted) {
                continue;
            }

            Cell cell = grid.GetCell(golddata.y, golddata.x);
            if (cell == null) {
                Debug.LogError("Trying to create gold in an unexisting cell!");
                continue;
            }

            Transform parent = cell.room.gameObject.transform;
            GameObject prefab = null;
            if (golddata.type == GoldType.Gold) {
                var goldEntry = dvData.lootFloorGold.GetEntries().FirstOrDefault(e => e.cost == golddata.value);
                prefab = Utils.LoadPrefab(goldEntry.name);
            } else if (golddata.type == GoldType.Gems) {
                prefab = Utils.LoadPrefab("herotailA_pre");
            } else if (golddata.type == GoldType.Xp) {
                prefab = dungeon.xpPrefab;
            }
            GameObject go = InstantiatePrefab(prefab, parent, cell.ToWorld());
            InteractiveObject treasure = go.GetComponent<InteractiveObject>();
            treasure.AddToWorld(cell.ToWorld(), true);
            var original = go.GetComponent<DataStore.Originator<IGoldData>>();
            DataStore.Caretaker<IGoldData>.Initialize(original, golddata);
        }
    }

    /// <summary>
    /// Instantiates the hero mesh named in the record at the cell, binds the data, and applies the
    /// skin material when a skin changer is present.
    /// </summary>
    private void CreatePlayerGameObject(Dungeon dungeon, Cell cell, IHeroData hdata)
    {
        // Spawn player
        GameObject heroPrefab = prefabs.heroAssets.Load<GameObject>(hdata.mesh);
        Material skinMaterial = prefabs.heroSkinAssets.Load<Material>(hdata.skin);
        GameObject player = InstantiatePrefab(heroPrefab, dungeon.transform, cell.ToWorld());

        CreateHeroFromData(player, hdata);

        // Equip skin
        var skinChanger = player.GetComponent<SkinChanger>();
        if (skinChanger != null) {
            skinChanger.SetSkin(skinMaterial);
        }
    }

    /// <summary>
    /// Binds the hero record to the Character and CharacterBehaviour components when present, and
    /// to neither when they are missing.
    /// </summary>
    public static void CreateHeroFromData(GameObject player, IHeroData hdata)
    {
        Character character = player.GetComponent<Character>();
        if (character != null) {
            DataStore.Caretaker<IHeroData>.Initialize(character, hdata);
        }

        CharacterBehaviour characterBehaviour = player.GetComponent<CharacterBehaviour>();
        if (characterBehaviour != null) {
            DataStore.Caretaker<IHeroData>.Initialize(characterBehaviour, hdata);
        }
    }

    /// <summary>
    /// Recreates enemies whose state is not 1 from their records, gives them enemy and gold loot
    /// tables, and binds the record to both enemy components.
    /// </summary>
    private void CreateEnemyGameObjects(Dungeon dungeon, DSData dsData)
    {
        for (int i = 0; i < dsData.ddata.enemyCount; i++) {
            IEnemyData enemydata = dsData.ddata.enemy(i);
            if (enemydata.state == 1) {
                continue;
            }

            GameObject prefab = prefabs.enemyAssets.Load<GameObject>(enemydata.name);
            Cell cell = grid.WorldToCell(enemydata.x, enemydata.y);
            if (cell == null) {
                Debug.LogError("Could not find cell for enemy!");
                continue;
            }

            Transform parent = cell.room.gameObject.transform;
            // The facing set next uses UnityEngine.Random instead of a seeded stream, so it can
            // differ between loads of the same dungeon.
            GameObject go = InstantiatePrefab(prefab, parent, cell.ToWorld());

            // Random initial facing
            go.transform.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 1f) < 0.5f ? 90.0f : 180.0f, 0f);

            EnemyBehaviour enemyBehaviour = go.GetComponent<EnemyBehaviour>();
            if (enemyBehaviour != null) {
                enemyBehaviour.lootTableItems = dvData.lootEnemy;
                enemyBehaviour.lootTableGold = dvData.lootFloorGold;
                DataStore.Caretaker<IEnemyData>.Initialize(enemyBehaviour, enemydata);
            }

            Character character = go.GetComponent<Character>();
            if (character != null) {
                DataStore.Caretaker<IEnemyData>.Initialize(character, enemydata);
            }
        }
    }

    /// <summary>
    /// Recreates traps that are not deleted and registers them with the world before binding their
    /// records.
    /// </summary>
    private void CreateTrapGameObjects(Dungeon dungeon, DSData dsData)
    {
        for (int i = 0; i < dsData.ddata.trapCount; i++) {
            ITrapData trapdata = dsData.ddata.trap(i);

            if (trapdata.deleted) {
                continue;
            }

            Cell cell = grid.WorldToCell(trapdata.x, trapdata.y);
            if (cell == null) {
                Debug.LogError("Trying to place a trap on an unexisting cell!");
                continue;
            }

            GameObject prefab = prefabs.trapAssets.Load<GameObject>(trapdata.name);
            Transform parent = cell.room.gameObject.transform;
            GameObject go = InstantiatePrefab(prefab, parent, cell.ToWorld());

            InteractiveObject trap = go.GetComponent<InteractiveObject>();
            if (trap != null) {
                trap.AddToWorld(cell.ToWorld(), true);
            }

            var original = go.GetComponent<DataStore.Originator<ITrapData>>();
            if (original != null) {
                DataStore.Caretaker<ITrapData>.Initialize(original, trapdata);
            }
        }
    }

    /// <summary>
    /// Recreates instances that are not deleted. Each prefab is found by name in instancePrefabs,
    /// and a name with no match is logged and skipped.
    /// </summary>
    private void CreateInstanceGameObjects(Dungeon dungeon, DSData dsData)
    {
        for (int i = 0; i < dsData.ddata.instanceCount; i++) {
            IInstanceData idata = dsData.ddata.instance(i);
            if (idata.deleted) {
                continue;
            }

            Cell cell = grid.WorldToCell(idata.x, idata.y);
            if (cell == null) {
                Debug.LogError("Trying to place a instance on an unexisting cell!");
                continue;
            }

            GameObject prefab = prefabs.instancePrefabs.Find(p => p.name == idata.name);
            if (prefab != null) {
                Transform parent = cell.room.gameObject.transform;
                GameObject go = InstantiatePrefab(prefab, parent, cell.ToWorld());

                DataStore.Originator<IInstanceData> original = go.GetComponent<DataStore.Originator<IInstanceData>>();
                if (original != null) {
                    DataStore.Caretaker<IInstanceData>.Initialize(original, idata);
                }
            } else {
                Debug.LogError("Could not find prefab for instance: " + idata.name);
            }
        }
    }

    /// <summary>
    /// Recreates dropped items that are not deleted at their grid positions. World scale and
    /// rotation come from the item object itself.
    /// </summary>
    private void CreateSpawnedGameObjects(Dungeon dungeon, DSData dsData)
    {
        for (int i = 0; i < dsData.ddata.itemCount; i++) {
            IItemData idata = dsData.ddata.item(i);
            if (idata.deleted) {
                continue;
            }

            GameObject go = Utils.InstantiatePrefab(idata.name);
            go.transform.position = grid.ToWorld(idata.x, idata.y);
            DataStore.Factory.CreateItemFromData(go, idata);
            InteractiveObject itemObj = go.GetComponent<InteractiveObject>();
            itemObj.AddToWorld(go.transform.position, true);
            itemObj.transform.localScale = itemObj.worldScale;
            itemObj.transform.localRotation = Quaternion.Euler(itemObj.worldRotation);
        }
    }
    #endregion

    /// <summary>
    /// Spawns an enemy during play at a cell and builds a fresh record for it, added to the saved
    /// dungeon only when a backend is in use. Returns null for a null prefab or cell.
    /// </summary>
    public GameObject CreateEnemy(GameObject prefab, Cell cell)
    {
        if (prefab == null) {
            Debug.LogError("No enemy prefab defined!");
            return null;
        }
        if (cell == null) {
            Debug.LogError("Enemy spawn cell is null!");
            return null;
        }

        var design = DataStore.DB.Instance;
        var enemydata = design.CreateEnemy();
        enemydata.x = cell.Col;
        enemydata.y = cell.Row;
        enemydata.name = prefab.name;
        enemydata.health = -1;

        GameObject go = InstantiatePrefab(prefab, cell.room.gameObject.transform, cell.ToWorld());

        if (GameState.UseBackend) {
            DungeonState.ddata.addEnemy(enemydata);
        }

        EnemyBehaviour behaviour = go.GetComponent<EnemyBehaviour>();
        if (behaviour != null) {
            DataStore.Caretaker<IEnemyData>.Initialize(behaviour, enemydata);
            behaviour.lootTableItems = dvData.lootEnemy;
            behaviour.lootTableGold = dvData.lootFloorGold;
        }
        Character character = go.GetComponent<Character>();
        if (character != null) {
            DataStore.Caretaker<IEnemyData>.Initialize(character, enemydata);
        }
        return go;
    }

    /// <summary>
    /// Draws one enemy from the level's table through its own stream. Returns null when the query
    /// yields nothing.
    /// </summary>
    public GameObject GetRandomEnemyPrefab() {
        IList<LTValue<string>> enemies = dvData.ltEnemies.Query(1);
        GameObject prefab = null;
        foreach (LTValue<string> enemy in enemies) {            
            prefab = prefabs.enemyAssets.Load<GameObject>(enemy.value);
        }
        return prefab;
    }

    /// <summary>
    /// Places the copy at the parent's origin and keeps the prefab's local scale.
    /// </summary>
    static GameObject InstantiatePrefab(GameObject prefab, Transform parent)
    {
        GameObject go = Instantiate(prefab);
        go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = prefab.transform.localScale;
        return go;
    }

    static GameObject InstantiatePrefab(GameObject prefab, Transform parent, Vector3 position, List<GameObject> gos = null)
    {
        return InstantiatePrefab(prefab, parent, position, prefab.transform.rotation, gos);
    }
    static GameObject InstantiatePrefab(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation, List<GameObject> gos = null)
    {
        return InstantiatePrefab(prefab, parent, position, rotation, prefab.transform.localScale, gos);
    }
    /// <summary>
    /// The prefab's own height is added to the target position, so prefabs authored above or below
    /// zero keep that offset. Parenting after instantiation keeps the world position, and then the
    /// scale is set as a local value.
    /// </summary>
    static GameObject InstantiatePrefab(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation, Vector3 scale, List<GameObject> gos = null)
    {
        position.y += prefab.transform.position.y;
        GameObject go = Instantiate(prefab, position, rotation);
        go.transform.parent = parent;
        go.transform.localScale = scale;
        if (gos != null) {
            gos.Add(go);
        }
        return go;
    }

    // Trap placement categories
    private const int TRAP_FLAG_FLOOR_AND_PATH = 0;
    private const int TRAP_FLAG_FLOOR_OR_PATH = 1;
    private const int TRAP_FLAG_CORRIDOR = 2;
    private const int TRAP_FLAG_FLOOR_GROUP = 3;
    private const int TRAP_FLAG_WALL = 4;
    private const int TRAP_FLAG_ALWAYS = 5;

    /// <summary>
    /// Wall side returned as trap parameters and also cast straight to a NeighborMask to find and
    /// reserve the neighbouring wall cell.
    /// </summary>
    private const int TRAP_FLAG_WALL_FACING_N = 1;
    private const int TRAP_FLAG_WALL_FACING_W = 8;

    /// <summary>
    /// Built on first use and kept for the process lifetime.
    /// </summary>
    private static Dictionary<string, int> nameFlagsMapper;

    /// <summary>
    /// Decides whether a trap type fits a cell and returns its parameters (0, a neighbour mask or a
    /// wall side), or -1 to reject. Unknown names are logged and rejected. Floor-group and wall
    /// traps also mark the cells they need as Reserved before returning.
    /// </summary>
    public static int TestAndAssignTrap(string name, Cell c, Grid grid, PseudoRandom rng)
    {
        if (name == null) {
            Debug.LogError("Unknown trap: " + name);
            return -1;
        }

        if (nameFlagsMapper == null) {
            // Hash traps by their accepted flags
            nameFlagsMapper = new Dictionary<string, int>(33);
            nameFlagsMapper.Add("barricadeA__trap", TRAP_FLAG_FLOOR_AND_PATH);
            nameFlagsMapper.Add("proximity_mine__trap", TRAP_FLAG_FLOOR_OR_PATH);
            nameFlagsMapper.Add("spikeTrapA__trap", TRAP_FLAG_FLOOR_OR_PATH);
            nameFlagsMapper.Add("spikeTrapA_interval__trap", TRAP_FLAG_FLOOR_OR_PATH);
            nameFlagsMapper.Add("barrel_exploA__trap", TRAP_FLAG_FLOOR_OR_PATH);
            nameFlagsMapper.Add("bearTrapA__trap", TRAP_FLAG_FLOOR_OR_PATH);
            nameFlagsMapper.Add("bearTrapB__trap", TRAP_FLAG_FLOOR_OR_PATH);
            nameFlagsMapper.Add("mine__trap", TRAP_FLAG_FLOOR_OR_PATH);
            nameFlagsMapper.Add("bladeA__trap", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("bladeB__trap", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("boulderA_pre", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_OFF01__trap", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_OFF02__trap", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_OFF03__trap", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_OFF04__trap", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_OFF05__trap", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_OFF06__trap", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_OFF07__trap", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_1__trap08", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_2__trap08", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_3__trap08", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_4__trap08", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_1__trap09", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_2__trap09", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_3__trap09", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_4__trap09", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_5__trap09", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("wall_frog_interval_6__trap09", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("tail_lockerA__trap", TRAP_FLAG_CORRIDOR);
            nameFlagsMapper.Add("trap_bladeB_GRP", TRAP_FLAG_FLOOR_GROUP);
            nameFlagsMapper.Add("trap_wallgridA_pre", TRAP_FLAG_WALL);
            nameFlagsMapper.Add("wall_frog__trap", TRAP_FLAG_WALL);
            nameFlagsMapper.Add("wall_frog_interval__trap", TRAP_FLAG_WALL);
        }

        int flags;
        if (nameFlagsMapper.TryGetValue(name, out flags)) {
            switch (flags) {
                case TRAP_FLAG_ALWAYS:
                    break;
                case TRAP_FLAG_FLOOR_AND_PATH:
                    // The cell must match Floor and Path together, whereas the next case accepts
                    // either one.
                    if (!c.EqualsType(Cell.Type.Floor | Cell.Type.Path)) {
                        return -1;
                    }
                    return 0;
                case TRAP_FLAG_FLOOR_OR_PATH:
                    if (!c.EqualsAnyType(Cell.Type.Floor | Cell.Type.Path)) {
                        return -1;
                    }
                    return 0;

                case TRAP_FLAG_CORRIDOR:
                    // Corridor traps are always rejected by this method.
                    return -1;

                case TRAP_FLAG_FLOOR_GROUP:
                    // Accepts only if every neighbour in the mask is floor or path, then reserves
                    // them all and returns the mask as the parameters.
                    Func<NeighborMask, int> generateFlags = (mask) =>
                    {
                        var neighbours = c.GetNeighbors(mask);
                        foreach (var n in neighbours) {
                            if (!n.EqualsAnyType(Cell.Type.Floor | Cell.Type.Path)) {
                                return -1;
                            }
                        }
                        foreach (var n in neighbours) {
                            n.RaiseType(Cell.Type.Reserved);
                        }
                        return (int)mask;
                    };

                    // A coin flip decides whether the orthogonal or the diagonal ring is tried
                    // first, falling back to the other. If both fail the result is -1.
                    if (rng.NextFloat() < 0.5f) {
                        int groupFlags = generateFlags(NeighborMask.Main);
                        return (groupFlags == -1) ? generateFlags(NeighborMask.Diagonal) : groupFlags;
                    } else {
                        int groupFlags = generateFlags(NeighborMask.Diagonal);
                        return (groupFlags == -1) ? generateFlags(NeighborMask.Main) : groupFlags;
                    }

                case TRAP_FLAG_WALL:
                    // Wall traps need a floor or path cell outside tunnels with no door among its
                    // eight neighbours, and a same-room wall to the north or west. A coin flip
                    // decides which side is preferred when both exist.
                    if (!c.EqualsAnyType(Cell.Type.Floor | Cell.Type.Path)) {
                        return -1;
                    }
                    if (c.room.tunnel) {
                        // No walls in tunnels
                        return -1;
                    }

                    if (c.GetNeighbors(NeighborMask.All).Any(n => n.IsAnyType(Cell.Type.Door))) {
                        // Next to a door
                        return -1;
                    }

                    NeighborMask mask = GetNeighborMask(grid, c, n => n != null && n.room == c.room && n.EqualsType(Cell.Type.Wall));
                    int pos = -1;
                    if (rng.NextFloat() < 0.5f) {
                        if (IsFlagSet(mask, NeighborMask.North)) {
                            pos = TRAP_FLAG_WALL_FACING_N;
                        } else if (IsFlagSet(mask, NeighborMask.West)) {
                            pos = TRAP_FLAG_WALL_FACING_W;
                        }
                    } else {
                        if (IsFlagSet(mask, NeighborMask.West)) {
                            pos = TRAP_FLAG_WALL_FACING_W;
                        } else if (IsFlagSet(mask, NeighborMask.North)) {
                            pos = TRAP_FLAG_WALL_FACING_N;
                        }
                    }
                    if (pos != -1) {
                        var reserved = c.GetNeighbor((NeighborMask)pos);
                        reserved.RaiseType(Cell.Type.Reserved); // The neighbour cell is occupied by the trap
                    }
                    return pos;
            }
        }

        Debug.LogError("Unknown trap: " + name);
        return -1;
    }
}
