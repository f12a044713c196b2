/*
 * Drives the game as a player would, through Play's boot and taps and Commands' clicks, and checks
 * what the language, loading, options, HUD, info, hero info and rate screens show by joining a
 * panel's texts. Most tests begin with Play.Hero or Play.FirstStart on a fresh temporary folder,
 * so nobody is logged in and no dungeon exists yet. Some tests start the program again on the same
 * folder to check what PlayerPrefs.txt and the rate statistics keep between starts. The "engine"
 * collection keeps these tests from running in parallel with the others in that collection.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// S2-S7: the language, loading, options, HUD, info and hero info screens, the messages and the rate letter, as a player meets them.
[Collection("engine")]
public class ScreenTests
{
	static string Texts(Component panel)
	{
		// The texts are joined in child order, so checks such as StartsWith("40% | 100%") depend
		// on the order of the panel's text objects.
		return string.Join(" | ", panel.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
	}

	static string Hud(string label)
	{
		// Only labels whose root object is named "UI" count, so a text of the same name in another
		// panel is skipped; First throws if no label matches.
		return Play.All<TextMeshProUGUI>().First(t => t.transform.root.name == "UI" && t.name == label).text;
	}

	static void Click(string button)
	{
		// The button's name is the failure message, so a failed click says which button was
		// missing.
		Assert.True(Commands.Click(button), button);
	}

	// A new hero in the camp, as after a death: the game's own NewGame, then the loading screen and the camp.
	static RateLetterBehaviour ToCamp()
	{
		// NewGame goes through the loading screen back to maze_03d, and the level-0 check confirms
		// the new hero is in the camp.
		GameState.NewGame();
		Assert.True(Play.RunUntil("loading_screen"));
		Assert.True(Play.RunUntil("maze_03d"));
		Engine.Run(3f);
		Assert.Equal(0, DungeonState.ddata.level);
		// Passing true includes inactive objects, which is needed because the letter may be
		// hidden; Single fails on zero or several letters.
		return Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<RateLetterBehaviour>(true)).Single();
	}

	[Fact]
	public void S2_TheLanguageChosenAtTheFirstStartShowsInTheHintAndTheToasts()
	{
		// Play.Start is used instead of FirstStart so that German can be picked before the confirm
		// click.
		Play.Start(Directory.CreateTempSubdirectory("s2-").FullName);
		Click("German");
		Click("ConfirmButton");
		Assert.True(Play.RunUntil("loading_screen"));
		// "TIPP!" is the German hint header, so the choice reached the loading screen.
		Assert.StartsWith("TIPP!\n", Texts(Play.Find<LoadingScreenUI>()));
		Assert.True(Play.RunUntil("maze_03d"));
		Engine.Run(3f);
		Assert.Equal("Willkommen, Held!", Texts(Play.Find<InfoTopUI>()));
	}

	[Fact]
	public void S3_TheLoadingScreenShowsAHintThenTheSceneNextLevelNames()
	{
		Play.Hero();
		GameState.LoadScene("tools");
		Assert.True(Play.RunUntil("loading_screen"));
		// After a second the scene is still the loading screen, so the hint has time to be read
		// before "tools" loads.
		Engine.Run(1f);
		Assert.Equal("loading_screen", Play.Scene);
		string[] hint = Texts(Play.Find<LoadingScreenUI>()).Split('\n');
		Assert.Equal("HINT!", hint[0]);
		// The hint's second line must equal one of the localized hints numbered 1 to 44.
		Assert.Contains(Enumerable.Range(1, 44), i => I2.Loc.ScriptLocalization.Get("hints/hint" + i) == hint[1]);
		Assert.True(Play.RunUntil("tools"));
	}

	[Fact]
	public void S4_OptionsSetTheMusicOpenCreditsAndLanguageAndResetAfterTheWarning()
	{
		Play.Hero();
		Click("OptionsButton");
		var options = Play.Find<OptionsScreenUI>();
		// The slider is set directly, and its label must read 40% while the sound effects label
		// stays at 100%.
		options.musicSlider.value = 0.4f;
		Assert.StartsWith("40% | 100% | 1.1.0", Texts(options));

		Click("CreditsButton");
		Assert.NotNull(Play.Find<CreditsScreenUI>());
		Click("CloseButton");
		Assert.Null(Play.Find<CreditsScreenUI>());

		Click("LanguageButton");
		Click("German");
		Click("ConfirmButton");
		// Confirming the language closes the language screen but leaves the scene as it is.
		Assert.Null(Play.Find<LanguageSelectionScreen>());

		Click("ResetButton");
		// The reset warning is already German, because the language changed just before.
		Assert.StartsWith("Der gesamte Fortschritt geht verloren.", Texts(Play.Find<DialogPopupUI>()));
		Click("ConfirmButton");
		// A single frame after the confirm is enough to be back in the start scene, with the
		// language screen shown as at a first start.
		Engine.Step();
		Assert.Equal("start", Play.Scene);
		Assert.NotNull(Play.Find<LanguageSelectionScreen>());
	}

	[Fact]
	public void S5_TheHudFollowsTheHeroAndTheInfoAndHeroInfoOpenAndClose()
	{
		var hero = Play.Hero();
		// The HUD at entry shows no gold and no gems, level 1 of 16, the hero's hitpoints and
		// mana, and hero level 1, in the order of the labels.
		Assert.Equal(new[] { "0", "0", "1/16", hero.hitpoints.ToString(), "1", hero.mana.ToString() }, new[] { "Gold", "Gems", "Level", "HealthText", "LevelText", "ManaText" }.Select(Hud));
		var inventory = Dungeon.active.Inventory;
		// Gold in the hero's own room is chosen so that the tap walks there and picks it up.
		Play.Tap(Play.All<GoldBehaviour>().First(g => Play.CellOf(g).room == Play.CellOf(hero).room).GetComponent<UsableObject>());
		Assert.True(inventory.gold > 0);
		Assert.Equal(inventory.gold.ToString(), Hud("Gold"));
		inventory.AddGold(null, 250);
		Engine.Step();
		// Every toast is searched, because the upgrade toast may show next to others.
		Assert.Contains("Shop upgrade available!", Play.All<InfoTopUI>().Select(Texts));

		Click("InfoButton");
		Assert.NotNull(Play.Find<InfoScreenUI>());
		Assert.True(GameObject.Find("/GUI").transform.Find("InfoBackground").gameObject.activeSelf);
		Click("InfoButton");
		Assert.Null(Play.Find<InfoScreenUI>());
		Assert.False(GameObject.Find("/GUI").transform.Find("InfoBackground").gameObject.activeSelf);

		Click("HeroInfoButton");
		string info = Texts(Play.Find<HeroInfoUI>());
		Assert.StartsWith(hero.name + " | ", info);
		// The hero info shows full hitpoints and mana, 0 of the experience needed for level 2,
		// then level 1.
		Assert.Contains(string.Format(" | {0}/{0} | {1}/{1} | 0/{2} | 1", hero.hitpointsMax, hero.manaMax, SheetUtils.heroExpCumulative(2)), info);
		Click("HeroInfoButton");
		Engine.Run(1f);
		Assert.Null(Play.Find<HeroInfoUI>());
	}

	// S5: the HUD's bars start in a dungeon that has no hero (his saved cell was not found) and throw nothing.
	[Fact]
	public void S5_TheHudStartsInADungeonWithoutAHero()
	{
		Play.Hero();
		// Hiding the player object leaves the dungeon with no Character, which is the case the HUD
		// bars must survive.
		Dungeon.active.Player.SetActive(false);
		Assert.Null(Dungeon.active.Character);
		var ui = Resources.Load<GameObject>("Scenes/maze_03d/UI").transform;
		var log = new StringWriter();
		var old = System.Console.Out;
		// Exceptions during the step are detected in the console output; finally restores the old
		// writer even if an instantiation or the step throws.
		System.Console.SetOut(log);
		try {
			Object.Instantiate(ui.Find("HealthStats").gameObject);
			Object.Instantiate(ui.Find("ManaStats").gameObject);
			Engine.Step();
		} finally {
			System.Console.SetOut(old);
		}
		Assert.DoesNotContain("Exception", log.ToString());
	}

	[Fact]
	public void S6_ToastsDialogsHintsAndHeldValuesShowTheirMessages()
	{
		var hero = Play.Hero();
		Engine.Run(3f);
		Assert.Equal("Welcome, hero!", Texts(Play.Find<InfoTopUI>()));
		// The welcome toast appears within 3 seconds and is gone 6 seconds later.
		Engine.Run(6f);
		Assert.Null(Play.Find<InfoTopUI>());

		Click("OptionsButton");
		Click("ResetButton");
		// Close on the warning dismisses it without a reset, and the second Close shuts the
		// options.
		Click("CloseButton");
		Assert.Null(Play.Find<DialogPopupUI>());
		Click("CloseButton");

		// The hint needs a free, walkable cell in the hero's room to the right of the hero, so the
		// tap can reach it.
		var cell = Play.CellOf(hero).room.floors.First(c => c.Walkable && c.IsEmpty && c.GetOccupants().Count() == 0 && c.Col > Play.CellOf(hero).Col);
		var hint = new GameObject("hint");
		hint.transform.position = cell.ToWorld();
		hint.AddComponent<HintBehaviour>();
		// One frame lets the new object start before it is tapped.
		Engine.Step();
		Play.Tap(hint.GetComponent<UsableObject>());
		Assert.StartsWith("HINT!\n", Texts(Play.Find<MiniPopupUI>()));
		UIManager.CloseAll();

		Click("HeroInfoButton");
		// Holding a value shows exactly one mini popup with its meaning, and the release removes
		// it.
		Commands.Run("down Strength");
		Assert.Equal("Strength adds to the damage of your weapon.", Texts(Play.All<MiniPopupUI>().Single()));
		Commands.Run("up Strength");
		Assert.Empty(Play.All<MiniPopupUI>());
	}

	[Fact]
	public void S7_TheRateLetterInTheCampOpensTheRatePopupThatGivesATail()
	{
		Play.Hero();
		var letter = ToCamp();
		Assert.True(letter.gameObject.activeSelf);
		// In the camp a popup with the hero's name opens first and must be closed before the
		// letter can be tapped.
		Assert.Equal(Dungeon.active.Character.name, Texts(Play.Find<PopupUI>()));
		Click("CloseButton");
		Assert.Null(Play.Find<PopupUI>());
		Play.Tap(letter.GetComponent<UsableObject>(), 1f);
		Assert.NotNull(Play.Find<RateGamePopup>());
		// The letter hides as soon as the rate popup opens.
		Assert.False(letter.gameObject.activeSelf);

		Click("RateButton");
		Engine.Run(2f);
		Assert.Null(Play.Find<RateGamePopup>());
		// Rating leaves one gold object whose name starts with "herotail".
		Assert.Single(Play.All<GoldBehaviour>(), g => g.name.StartsWith("herotail"));
	}

	static RateLetterBehaviour Restart(string data)
	{
		// This is not a first start, so no language click is needed before the dungeon loads.
		Play.Start(data);
		Assert.True(Play.RunUntil("maze_03d"));
		Engine.Run(2f);
		return Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<RateLetterBehaviour>(true)).Single();
	}

	[Fact]
	public void OptionLevelsAreKeptAcrossStartsAndResetClearsTheCredentialsForAFirstStart()
	{
		string data = Play.FirstStart();
		Engine.Run(3f);
		Click("OptionsButton");
		Play.Find<OptionsScreenUI>().musicSlider.value = 0.4f;
		Play.Find<OptionsScreenUI>().soundFXSlider.value = 0.7f;
		Click("CloseButton");

		// Starting again on the same folder checks that both slider levels were saved.
		Play.Start(data);
		Assert.True(Play.RunUntil("maze_03d"));
		Engine.Run(3f);
		Click("OptionsButton");
		var options = Play.Find<OptionsScreenUI>();
		Assert.Equal(new[] { 0.4f, 0.7f }, new[] { options.musicSlider.value, options.soundFXSlider.value });
		Assert.StartsWith("40% | 70%", Texts(options));

		Click("ResetButton");
		Click("ConfirmButton");
		// After the reset, PlayerPrefs.txt no longer holds the hashed credential.
		string prefs = File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt"));
		Assert.DoesNotContain(Crypto.GenerateSHA256("salainen_kayttajanimi!"), prefs);
		Assert.DoesNotContain(Crypto.GenerateSHA256("salainen_salaussana!"), prefs);

		// The next start is a first start again, so it needs the confirm click; the options are
		// back at 100% and the hash is written anew.
		Play.Start(data);
		Click("ConfirmButton");
		Assert.True(Play.RunUntil("maze_03d"));
		Engine.Run(3f);
		Click("OptionsButton");
		Assert.StartsWith("100% | 100%", Texts(Play.Find<OptionsScreenUI>()));
		Assert.Contains(Crypto.GenerateSHA256("salainen_kayttajanimi!"), File.ReadAllText(Path.Combine(data, "PlayerPrefs.txt")));
	}

	// TestScript's keys: A the loading screen with the next hint (the process's first loading screen shows a random one of
	// 1..44, later ones the hint they are given, 0 too), C the next language, B the language screen.
	[Fact]
	public void LoadingScreensShowTheHintTheyAreGivenAfterTheFirstAndTestScriptKeysWork()
	{
		// Setting the private static hintKey to -1 makes this process count as having shown no
		// loading screen yet, so the first one shows a random hint.
		typeof(LoadingScreenUI).GetField("hintKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, -1);
		Scenes.Boot(Directory.CreateTempSubdirectory("keys-").FullName, "tools");
		string Hint(string key)
		{
			Commands.Run("key " + key);
			// Each key press adds another loading screen, so the last one is read.
			return Texts(Play.All<LoadingScreenUI>().Last());
		}
		string first = Hint("A");
		Assert.Contains(Enumerable.Range(1, 44), i => first == "HINT!\n" + I2.Loc.ScriptLocalization.Get("hints/hint" + i));
		Assert.Equal("HINT!\nTap an enemy to attack it.", Hint("A"));
		// These 42 further presses step through the hints until the expected one is reached.
		for (int i = 3; i < 45; i++) Hint("A");
		Assert.Equal("HINT!\nPress and hold a value in the hero info to see what it means.", Hint("A"));

		Commands.Run("key C");
		// After key C switches to German, the next hint has the German header.
		Assert.Equal("TIPP!\nTippe auf den Boden, um dorthin zu gehen.", Hint("A"));
		Commands.Run("key B");
		Assert.NotNull(Play.Find<LanguageSelectionScreen>());
	}

	// The letter shows while RateBox's conditions hold: not within the cooldown after the popup showed, never after a rating.
	[Fact]
	public void TheRateLetterFollowsRateBoxConditions()
	{
		string data = Play.FirstStart();
		Engine.Run(3f);
		var letter = ToCamp();
		Click("CloseButton");
		Play.Tap(letter.GetComponent<UsableObject>(), 1f);
		Click("CloseButton");
		Assert.Null(Play.Find<RateGamePopup>());

		// Within the cooldown after the popup was shown, a restart keeps the letter hidden.
		Assert.False(Restart(data).gameObject.activeSelf);
		// Moving the shown time back 23 hours (82800 seconds) and saving it puts the next start
		// past the cooldown.
		PaperPlaneTools.RateBox.Instance.Statistics.DialogShownAt -= 23 * 3600;
		PaperPlaneTools.RateBox.Instance.SaveStatistics();
		letter = Restart(data);
		Assert.True(letter.gameObject.activeSelf);

		Play.Tap(letter.GetComponent<UsableObject>(), 1f);
		Click("RateButton");
		PaperPlaneTools.RateBox.Instance.Statistics.DialogShownAt -= 23 * 3600;
		PaperPlaneTools.RateBox.Instance.SaveStatistics();
		// After a rating, the letter stays hidden even once the cooldown has passed.
		Assert.False(Restart(data).gameObject.activeSelf);
	}
}
