/*
 * Drives the start-up sequence. Awake configures the rate prompt and reads stored credentials.
 * First-time users see the language screen, then the logo. Closing the logo loads assets and
 * config records, then creates or logs in the user. A new user gets random GUID credentials,
 * stored encrypted under hashed PlayerPrefs keys, and then logs in. After a first login a kingdom
 * is created with userSeed before StartGame runs. StartGame either loads startingScene or fetches
 * the user's dungeon from the backend. Every backend failure shows a popup whose close quits the
 * game.
 */
using UnityEngine;
using System;
using I2.Loc;
using DataStore;
using DataStore2;

public class StartGameGUI : MonoBehaviour {
    public int userSeed = 1337;

    /// <summary>
    /// Set in Awake, and read again after login to decide whether a kingdom must be created.
    /// </summary>
    private bool firstTimeUser;
    private string username;
    private string password;

    public string startingScene = "maze_03d";

    // The interval in launches required before prompting the rate box.
    public int minSessionCount, minCustomEventsCount;

    // Triggers the rate box if the current time is later than the install time + the specified hours.
    public float postponeCooldownInHours = 22.0f, delayAfterInstallInHours, delayAfterLaunchInHours;

    // Specifies whether the rate box should be reset on application start.
    public bool clearOnStart;

    public string appStoreAppId = string.Empty, playMarketAppBundleId = string.Empty;
    public bool logDebugMessages = true;

    private void Awake() {
        Application.targetFrameRate = 30;
        var storeUrl = PaperPlaneTools.RateBox.GetStoreUrl(appStoreAppId, playMarketAppBundleId);

        PaperPlaneTools.RateBox.Instance.DebugMode = false;
        // Hours are converted to whole seconds and rounded up. For example, 22 hours becomes 79200
        // seconds and 1.5 hours becomes 5400.
        PaperPlaneTools.RateBox.Instance.Init(storeUrl, new PaperPlaneTools.RateBoxConditions()
        {
            MinSessionCount = minSessionCount,
            MinCustomEventsCount = minCustomEventsCount,
            DelayAfterInstallInSeconds = Mathf.CeilToInt(delayAfterInstallInHours * 3600.0f),
            DelayAfterLaunchInSeconds = Mathf.CeilToInt(delayAfterLaunchInHours * 3600.0f),
            PostponeCooldownInSeconds = Mathf.CeilToInt(postponeCooldownInHours * 3600.0f),
            RequireInternetConnection = false
        }, null);

        DataStore.IDataStorage db = DataStore.DB.Instance;

        // The keys are SHA-256 hashes of fixed strings. The values are encrypted. The same key
        // derivation is used when saving in CreateUser.
        username       = PlayerPrefs.GetString(Crypto.GenerateSHA256("salainen_kayttajanimi!"));
        password       = PlayerPrefs.GetString(Crypto.GenerateSHA256("salainen_salaussana!"));
        // A missing or empty value for either credential sends the player through first-time
        // setup.
        firstTimeUser = string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password);

        if (firstTimeUser) {
            UIManager.Show(WindowType.ScreenLanguage, CloseLanguageScreenCallback);
        } else {
            // Returning users skip the language screen and go straight to the logo screen.
            CloseLanguageScreenCallback(default(CloseActionArgs));
        }
    }

    void CloseLanguageScreenCallback(CloseActionArgs args) {
        UIManager.Show(WindowType.ScreenLogo, CloseStartScreenCallback);
    }

    void CloseStartScreenCallback(CloseActionArgs args) {
        var assetLoader = GetComponent<AssetLoader>();

        // Assets and config records are loaded before any login or creation request begins.
        assetLoader.LoadAssets();
        Configurations.LoadRecord("Consumable_cnf");
        Configurations.LoadRecord("Enemy_cnf");
        Configurations.LoadRecord("Equipment_cnf");
        Configurations.LoadRecord("Loot_cnf");
        Configurations.LoadRecord("Material_cnf");
        Configurations.LoadRecord("Rune_cnf");
        Configurations.LoadRecord("Trap_cnf");

        CreateOrLoginUser();
    }

    private void StartGame() {
        // Stamps the wall-clock time together with the realtime counter at that moment, so later
        // code can measure elapsed time against this pair.
        GameState.time = DateTime.UtcNow;
        GameState.timeUpdatedAtRealtimeSinceStartup = Time.realtimeSinceStartup;

        if (!GameState.UseBackend) {
            UIManager.CloseAll();
            GameState.LoadScene(startingScene);
        } else {
            DataStore.IDataStorage db = DataStore.DB.Instance;
            db.GetUserAsync(
                (DataStore2.IUserData udata) => {
                    DataStore2.IDungeonData dungeonData = udata.dungeon_head;
                    // Users without a dungeon head load no dungeon, but the windows are still
                    // closed. Before loading, the user's resources are attached to the dungeon
                    // data.
                    if (dungeonData != null) {
                        dungeonData.resources = udata.resources;
                        GameState.LoadDungeon(dungeonData);
                    }
                    UIManager.CloseAll();
                },
                () => {
                    UIManager.Show(WindowType.PopupDialog, OnExitConfirmButtonClicked, ScriptLocalization.extra.save_error, ScriptLocalization.extra.exit_game);
                }
            );
        }
    }

    private void CreateOrLoginUser() {
        if (firstTimeUser) {
            CreateUser();
            // Audio levels start at full volume only on first launch.
            PlayerPrefs.SetFloat("audio_music_level", 1f);
            PlayerPrefs.SetFloat("audio_fx_level", 1f);
        } else {
            Login(Crypto.DecryptString(username), Crypto.DecryptString(password));
        }
    }

    private void Login(string username, string password) {
        DataStore.IDataStorage ds = DataStore.DB.Instance;
        ds.LoginAsync(
            username,
            password,
            () => {
                // Kingdom creation happens only right after a new user is created, and StartGame
                // runs only once it succeeds.
                if (firstTimeUser) {
                    ds.CreateKingdom(
                        userSeed,
                        StartGame,
                        () => {
                            UIManager.Show(WindowType.PopupDialog, OnExitConfirmButtonClicked, ScriptLocalization.extra.save_error, ScriptLocalization.extra.exit_game);
                        }
                    );
                } else {
                    StartGame();
                }
            },
            () => {
                UIManager.Show(WindowType.PopupDialog, OnExitConfirmButtonClicked, ScriptLocalization.extra.save_error, ScriptLocalization.extra.exit_game);
            }
        );
    }

    private void CreateUser() {
        var username = Guid.NewGuid().ToString();
        var password = Guid.NewGuid().ToString();
        {
            DataStore.IDataStorage ds = DataStore.DB.Instance;
            ds.CreateUserAsync(
                username,
                password,
                () => {
                    // Credentials are saved only after the backend accepts the account, so a
                    // failed creation leaves no stored login.
                    PlayerPrefs.SetString(Crypto.GenerateSHA256("salainen_kayttajanimi!"), Crypto.EncryptString(username));
                    PlayerPrefs.SetString(Crypto.GenerateSHA256("salainen_salaussana!"), Crypto.EncryptString(password));
                    PlayerPrefs.Save();
                    Login(username, password);
                },
                () => {
                    UIManager.Show(WindowType.PopupDialog, OnExitConfirmButtonClicked, ScriptLocalization.extra.save_error, ScriptLocalization.extra.exit_game);
                }
            );
        }
    }

    void OnExitConfirmButtonClicked(CloseActionArgs args) {
        GameState.QuitGame ();
    }
}
