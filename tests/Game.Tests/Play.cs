using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// A player's hands for the tests: starts the program as the start program does and taps what the screen shows.
static class Play
{
	public static string Scene { get { return SceneManager.GetActiveScene().name; } }

	public static T Find<T>() where T : Component
	{
		return Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<T>()).FirstOrDefault();
	}

	public static IEnumerable<T> All<T>() where T : Component
	{
		return Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<T>());
	}

	// A start of the program on that folder, as a new process: nobody logged in, no dungeon yet.
	public static void Start(string data)
	{
		// A fixed seed, so every start makes the same draws.
		Random.InitState(1);
		((DataStore2.LocalDS)DataStore.DB.Instance).LogOut();
		// Cleared so the boot makes a dungeon afresh instead of keeping the last test's.
		DungeonState.ddata = null;
		Scenes.Boot(data);
	}

	public static bool RunUntil(string scene)
	{
		// At most 1800 frames; false instead of waiting for ever.
		for (int i = 0; i < 1800 && Scene != scene; i++)
			Engine.Step();
		return Scene == scene;
	}

	// The first start from an empty folder: the language screen, the logo and the loading screen, to the dungeon.
	public static string FirstStart()
	{
		// A new empty folder, so nothing from an earlier start is read.
		string data = Directory.CreateTempSubdirectory("start-").FullName;
		Start(data);
		Assert.NotNull(Find<LanguageSelectionScreen>());
		Assert.True(Commands.Click("ConfirmButton"));
		Assert.NotNull(Find<LogoScreenUI>());
		Assert.True(RunUntil("loading_screen"));
		Assert.NotNull(Find<LoadingScreenUI>());
		Assert.True(RunUntil("maze_03d"));
		return data;
	}

	// The first start, then until the hero stands in level 1 and the welcome toast is gone.
	public static Character Hero()
	{
		FirstStart();
		for (int i = 0; i < 900 && (Dungeon.active == null || UIManager.HasOpenPanels); i++)
			Engine.Step();
		return Dungeon.active.Character;
	}

	// The dungeon's cell at that column and row.
	public static Cell At(int col, int row)
	{
		// GetCell takes the row first; At takes the column first.
		return Dungeon.active.grid.GetCell(row, col);
	}

	// Until no panel is open (a tap on the dungeon would only close a toast), at most that many frames.
	public static void NoPanels(int frames = 300)
	{
		for (int i = 0; i < frames && UIManager.HasOpenPanels; i++)
			Engine.Step();
	}

	public static Cell CellOf(Component c)
	{
		return Dungeon.active.grid.WorldToCell(c.transform.position);
	}

	// Taps where the object's indicator shows on the screen, then lets the time pass.
	public static void Tap(UsableObject obj, float seconds = 4f)
	{
		Commands.Tap(Camera.main.WorldToScreenPoint(Dungeon.active.GetIndicator(obj).transform.position));
		Engine.Run(seconds);
	}

	public static void Tap(Cell cell, float seconds = 4f)
	{
		Commands.Tap(Camera.main.WorldToScreenPoint(cell.ToWorld()));
		Engine.Run(seconds);
	}
}
