/*
 * Checks the start from a fresh temporary folder and a restart on that folder. A first start
 * writes user.bin and the hashed name and lands in level 1. A second start skips the language
 * screen and rebuilds the dungeon with the same seed and level. A save that cannot write shows a
 * dialog whose button asks to quit.
 */
using System.IO;
using UnityEngine;
using Xunit;

// S1: the start as a player meets it, from the start scene through the start program's boot and clicks.
[Collection("engine")]
public class StartTests
{
	[Fact]
	public void FirstStartGoesThroughLanguageLogoAndLoadingToTheHeroInLevelOne()
	{
		string data = Play.FirstStart();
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
		string data = Play.FirstStart();
		var first = DungeonState.ddata;
		Play.Start(data);
		Assert.Null(Play.Find<LanguageSelectionScreen>());
		Assert.NotNull(Play.Find<LogoScreenUI>());
		Assert.True(Play.RunUntil("maze_03d"));
		Assert.NotSame(first, DungeonState.ddata);
		Assert.Equal(first.seed, DungeonState.ddata.seed);
		Assert.Equal(first.level, DungeonState.ddata.level);
	}

	[Fact]
	public void FailingSaveShowsTheDialogAndItsButtonQuits()
	{
		string data = Directory.CreateTempSubdirectory("start-").FullName;
		// A directory named user.bin makes writing that file fail.
		Directory.CreateDirectory(Path.Combine(data, "user.bin"));
		Play.Start(data);
		Assert.True(Commands.Click("ConfirmButton"));
		Engine.Run(10f);
		Assert.Equal("start", Play.Scene);
		Assert.NotNull(Play.Find<DialogPopupUI>());
		Assert.True(Commands.Click("ConfirmButton"));
		Assert.True(Engine.QuitRequested);
	}
}
