// The typed commands of the start program: let time pass, click a named button, tap or drag at a screen point
// (through Input, so that the game's own Interaction sees it), press a key, print what the screen shows, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Commands
{
	const float Frame = 1f / 30f;

	// Runs one command line; false ends the program.
	public static bool Run(string line)
	{
		var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		float F(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
		try {
			switch (words[0]) {
				case "wait": Engine.Run(words.Length > 1 ? F(1) : 1f, Frame); break;
				case "click": Console.WriteLine(Click(string.Join(" ", words.Skip(1))) ? "clicked" : "no such button"); break;
				case "tap": Tap(new Vector3(F(1), F(2))); break;
				case "drag": Drag(new Vector3(F(1), F(2)), new Vector3(F(3), F(4))); break;
				case "key": Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); Engine.Step(Frame); break;
				case "print": Console.Write(Screen()); break;
				case "quit": return false;
				default: Console.WriteLine(Program.Help); break;
			}
		} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) {
			Console.WriteLine(Program.Help);
		}
		return !Engine.QuitRequested;
	}

	static IEnumerable<T> Live<T>() where T : Component
	{
		return Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<T>()).Where(c => c.gameObject.activeInHierarchy);
	}

	// Clicks the active, interactable button with that name (the newest one when several have it).
	public static bool Click(string name)
	{
		var button = Live<Button>().LastOrDefault(b => b.interactable && b.gameObject.name == name);
		if (button == null) return false;
		button.onClick.Invoke();
		Engine.Step(Frame);
		return true;
	}

	public static void Tap(Vector3 point)
	{
		Input.SetMouse(point, true);
		Engine.Step(Frame);
		Input.SetMouse(point, false);
		Engine.Step(Frame);
	}

	public static void Drag(Vector3 from, Vector3 to)
	{
		for (int i = 0; i <= 10; i++) {
			Input.SetMouse(Vector3.Lerp(from, to, i / 10f), true);
			Engine.Step(Frame);
		}
		Input.SetMouse(to, false);
		Engine.Step(Frame);
	}

	// What the screen shows: the scene, the open panels with their texts and buttons, the hero's cell, hit points and gold.
	public static string Screen()
	{
		var text = new StringBuilder();
		text.AppendLine("scene: " + SceneManager.GetActiveScene().name);
		foreach (var panel in Live<UIPanel>()) {
			text.AppendLine("panel: " + panel.gameObject.name);
			foreach (var label in panel.GetComponentsInChildren<TextMeshProUGUI>().Where(l => l.gameObject.activeInHierarchy && !string.IsNullOrEmpty(l.text)))
				text.AppendLine("  text: " + label.text.Replace("\n", " | "));
			foreach (var button in panel.GetComponentsInChildren<Button>().Where(b => b.gameObject.activeInHierarchy))
				text.AppendLine("  button: " + button.gameObject.name);
		}
		var dungeon = Dungeon.active;
		if (dungeon != null && dungeon.Player != null) {
			var hero = dungeon.Character;
			var cell = dungeon.grid != null ? dungeon.grid.WorldToCell(hero.transform.position) : null;
			text.AppendLine(string.Format("hero: level {0}, cell {1}, hit points {2}/{3}, gold {4}",
				DungeonState.ddata != null ? DungeonState.ddata.level : 0, cell != null ? cell.Col + "," + cell.Row : "none",
				hero.hitpoints, hero.hitpointsMax, dungeon.Inventory != null ? dungeon.Inventory.gold : 0));
			var hud = Live<TextMeshProUGUI>().Where(l => l.transform.root.name == "UI" && !string.IsNullOrEmpty(l.text)).Select(l => l.gameObject.name + " " + l.text);
			if (hud.Any()) text.AppendLine("hud: " + string.Join(", ", hud));
		}
		return text.ToString();
	}
}
