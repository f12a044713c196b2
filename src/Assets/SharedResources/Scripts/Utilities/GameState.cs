/*
 * Global, static session state: a UTC clock cached from a server-supplied value, the backend
 * switch, the scene to load after the loading screen, and the flow between dungeons. NextDungeon
 * and NewGame either ask DataStore.DB for new dungeon data and load it in a callback, or build it
 * locally, and both end in LoadDungeon, which fills DungeonState and switches scenes.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

using DataStore;

public static class GameState
{
    public static DateTime time = DateTime.UtcNow;
    /// <summary>
    /// time and this realtime stamp are set together; GetCachedUTCTime extrapolates from the pair.
    /// </summary>
    public static float timeUpdatedAtRealtimeSinceStartup = 0.0f;
    private static bool useBackend = true;
    public static DateTime GetCachedUTCTime()
    {
        // Uses realtimeSinceStartup, which Time.timeScale does not affect. If time was set at 10 s
        // and it is now 25.5 s, the result is time + 15.5 s.
        float timeSinceUpdateButOutsideClientApi = Time.realtimeSinceStartup - GameState.timeUpdatedAtRealtimeSinceStartup;
        return GameState.time + TimeSpan.FromSeconds(timeSinceUpdateButOutsideClientApi);
    }
    public static bool UseBackend
    {
        get { return useBackend; }
    }

    private static string nextLevel = string.Empty;

    public static string NextLevel
    {
        get { return nextLevel; }
        set { nextLevel = value; }
    }

    public static void QuitGame()
    {
        Application.Quit();
    }

    public static void LoadScene(string scene)
    {
        // The requested scene is only recorded here; the scene actually loaded is loading_screen.
        NextLevel = scene;

        SceneManager.LoadScene("loading_screen");
    }

    public static void LoadDungeon(DataStore2.IDungeonData ddata)
    {
        DungeonState.ddata = ddata;
        // Needs a non-null ddata, since its hero is read before the scene loads.
        DungeonState.hdata = ddata.hero;
        LoadScene("maze_03d");
    }

    /// <summary>
    /// Notice that this method creates a game state for the next dungesn with incremented level.
    /// </summary>
    public static void NextDungeon()
    {
        // Requires DungeonState.ddata to be set.
        GameState.NextDungeon(DungeonState.ddata.level + 1);
    }

    public static void NextDungeon(int level, int seed_override = 0)
    {
        var ds = DataStore.DB.Instance;
        var ddata_old = DungeonState.ddata;
        // Only positive overrides count; 0 or less keeps the generated or previous seed.
        if (seed_override > 0) {
            Debug.LogWarningFormat("Overriding generated dungeon seed {0} with {1}, this should be intentional", ddata_old.seed, seed_override);
        }
        if (GameState.UseBackend)
        {
            // The load happens in the success callback; on failure a popup is shown and nothing is
            // loaded.
            ds.CreateNextDungeon(DungeonState.hdata, ddata_old, level,
                (ddata_next) => GameState.LoadDungeon(ddata_next),
                () => UIManager.Show(WindowType.PopupDialog, I2.Loc.ScriptLocalization.extra.error_sending_hero, I2.Loc.ScriptLocalization.terms.ok), seed_override
            );
        }
        else
        {
            var ddata_next = ds.CreateDungeon();
            ddata_next.seed = (seed_override <= 0) ? ddata_old.seed : seed_override;
            ddata_next.level = level;
            ddata_next.progress = DataStore2.Progress.Initialized;
            // Offline, the next dungeon carries over the previous seed, or the override, and the
            // previous resources.
            ddata_next.resources = ddata_old.resources;
            GameState.LoadDungeon(ddata_next);
        }
    }

    public static void NewGame()
    {
        if (GameState.UseBackend)
        {
            var ds = DataStore.DB.Instance;
            // Resources from the current DungeonState.ddata are copied into the new game before it
            // loads.
            ds.CreateGame(
                (ddata) => { ddata.resources = DungeonState.ddata.resources; GameState.LoadDungeon(ddata); },
                () => UIManager.Show(WindowType.PopupDialog, I2.Loc.ScriptLocalization.extra.error_occurred, I2.Loc.ScriptLocalization.terms.ok));
        }
        else
        {
            GameState.LoadDungeon(null);
        }
    }

    public static bool SaveGameState(System.Action done = null)
    {
        // Returns false without calling done when no dungeon is active.
        if (Dungeon.active != null)
            return Dungeon.active.SaveState(done);
        return false;
    }

    public static void SetGameTime(float time)
    {
        // Clamped to 0..1, so this can pause or slow the game but not speed it up: 2 becomes 1.
        Time.timeScale = Mathf.Clamp01(time);
    }

    public static void SetQualitySetting(Constants.QualityLevel level)
    {
        // Applies the level only when it differs from the current one.
        if ((int)level != QualitySettings.GetQualityLevel())
            QualitySettings.SetQualityLevel((int)level);
    }
}
