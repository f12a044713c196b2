using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// S1: the start as a player meets it, from the start scene through the start program's boot and clicks.
[Collection("engine")]
public class StartTests
{
	static string Scene { get { return SceneManager.GetActiveScene().name; } }

	static T Find<T>() where T : Component
	{
		return Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<T>()).FirstOrDefault();
	}

	// A start of the program on that folder, as a new process: nobody logged in, no dungeon yet.
	static void Start(string data)
	{
		((DataStore2.LocalDS)DataStore.DB.Instance).LogOut();
		DungeonState.ddata = null;
		Scenes.Boot(data);
	}

	static bool RunUntil(string scene)
	{
		for (int i = 0; i < 1800 && Scene != scene; i++)
			Engine.Step();
		return Scene == scene;
	}

	static string FirstStart()
	{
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

	[Fact]
	public void FirstStartGoesThroughLanguageLogoAndLoadingToTheHeroInLevelOne()
	{
		string data = FirstStart();
		Assert.True(File.Exists(Path.Combine(data, "user.bin")));
		Assert.Contains(Crypto.GenerateSHA256("salainen_kayttajanimi!"), File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt")));
		Assert.Equal(1, DungeonState.ddata.level);
		Engine.Run(5f);
		Assert.NotNull(Dungeon.active);
		Assert.NotNull(Dungeon.active.Player);
	}

	[Fact]
	public void SecondStartLogsInAndContinuesTheSameDungeon()
	{
		string data = FirstStart();
		var first = DungeonState.ddata;
		Start(data);
		Assert.Null(Find<LanguageSelectionScreen>());
		Assert.NotNull(Find<LogoScreenUI>());
		Assert.True(RunUntil("maze_03d"));
		Assert.NotSame(first, DungeonState.ddata);
		Assert.Equal(first.seed, DungeonState.ddata.seed);
		Assert.Equal(first.level, DungeonState.ddata.level);
	}

	[Fact]
	public void FailingSaveShowsTheDialogAndItsButtonQuits()
	{
		string data = Directory.CreateTempSubdirectory("start-").FullName;
		Directory.CreateDirectory(Path.Combine(data, "user.bin"));
		Start(data);
		Assert.True(Commands.Click("ConfirmButton"));
		Engine.Run(10f);
		Assert.Equal("start", Scene);
		Assert.NotNull(Find<DialogPopupUI>());
		Assert.True(Commands.Click("ConfirmButton"));
		Assert.True(Engine.QuitRequested);
	}
}
