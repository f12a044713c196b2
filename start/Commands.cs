// The typed commands of the start program: let time pass, click a named button, set a slider, tap or drag at a screen point
// (through Input, so that the game's own Interaction sees it), scroll the mouse wheel, send a UI element the pointer
// events of Unity's event system, press a key, print what the screen shows, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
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
				case "set": Console.WriteLine(Set(words[1], F(2)) ? "set" : "no such slider"); break;
				case "tap": Tap(new Vector3(F(1), F(2))); break;
				case "tapobj": Console.WriteLine(TapObject(words[1], words.Length > 3 ? words[2] + "," + words[3] : null) ? "tapped" : "no such object"); break;
				case "tapcell": TapCell(int.Parse(words[1]), int.Parse(words[2])); break;
				case "drag": Drag(new Vector3(F(1), F(2)), new Vector3(F(3), F(4))); break;
				case "scroll": Input.SetScroll(F(1)); Engine.Step(Frame); Engine.Step(Frame); break;
				case "down": Pointer(words[1], "down"); break;
				case "up": Pointer(words[1], "up", words.Length > 2 ? words[2] : words[1]); break;
				case "press": Pointer(words[1], "down", "up", words[1], "click"); break;
				case "dragout": Pointer(words[1], "down", "begindrag", "drag", "up", words.Length > 2 ? words[2] : "-"); break;
				case "level": GameState.NextDungeon(int.Parse(words[1])); Engine.Step(Frame); break;
				case "key": Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); Engine.Step(Frame); break;
				case "print": Console.Write(Screen()); break;
				case "quit": Application.Quit(); return false;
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

	// The live UI element of that name; "name#N" is the N-th of several with the same name, in the order print lists them.
	static GameObject Element(string name)
	{
		int hash = name.LastIndexOf('#'), n = 1;
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) name = name.Substring(0, hash);
		return Live<RectTransform>().Select(r => r.gameObject).Where(g => g.name == name).Skip(n - 1).FirstOrDefault();
	}

	// Sends the element the pointer events of Unity's event system, in order: down, begindrag, drag, up (over the element
	// that the word after "up" names, or over nothing when it is "-") and click.
	static void Pointer(string name, params string[] events)
	{
		var element = Element(name);
		if (element == null) { Console.WriteLine("no such element"); return; }
		var data = new PointerEventData { position = element.transform.position, pointerEnter = element };
		for (int i = 0; i < events.Length; i++) {
			var handlers = element.GetComponents<IEventSystemHandler>().Where(h => !(h is Behaviour) || ((Behaviour)h).isActiveAndEnabled).ToArray();
			switch (events[i]) {
				case "down": foreach (var h in handlers.OfType<IPointerDownHandler>()) h.OnPointerDown(data); break;
				case "begindrag": foreach (var h in handlers.OfType<IBeginDragHandler>()) h.OnBeginDrag(data); break;
				case "drag": foreach (var h in handlers.OfType<IDragHandler>()) h.OnDrag(data); break;
				case "click": foreach (var h in handlers.OfType<IPointerClickHandler>()) h.OnPointerClick(data); break;
				case "up":
					data.pointerEnter = events[++i] == "-" ? null : Element(events[i]);
					foreach (var h in handlers.OfType<IPointerUpHandler>()) h.OnPointerUp(data);
					break;
			}
			Engine.Step(Frame);
		}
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

	// Moves the active, interactable slider with that name to the value, as a player's finger does.
	public static bool Set(string name, float value)
	{
		var slider = Live<Slider>().LastOrDefault(s => s.interactable && s.gameObject.name == name);
		if (slider == null) return false;
		slider.value = value;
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

	// The objects of the shown rooms that the player can see (not the hero), with the screen point of each one's indicator.
	static IEnumerable<KeyValuePair<UsableObject, Vector3>> Seen()
	{
		var dungeon = Dungeon.active;
		foreach (var obj in Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<UsableObject>()).Where(o => o.gameObject.activeInHierarchy && o.gameObject != dungeon.Player)) {
			var indicator = dungeon.GetIndicator(obj);
			if (indicator != null && indicator.IsEnabled)
				yield return new KeyValuePair<UsableObject, Vector3>(obj, Camera.main.WorldToScreenPoint(indicator.transform.position));
		}
	}

	static bool OnScreen(Vector3 point)
	{
		return point.x >= 0 && point.y >= 0 && point.x <= UnityEngine.Screen.width && point.y <= UnityEngine.Screen.height;
	}

	// Taps where print lists the first object on the screen whose name starts with that name (at that cell, when given).
	public static bool TapObject(string name, string cell = null)
	{
		if (Dungeon.active == null || Dungeon.active.Player == null) return false;
		var seen = Seen().Where(s => s.Key.name.StartsWith(name) && (cell == null || Cell(s.Key) == cell) && OnScreen(s.Value)).ToList();
		if (seen.Count == 0) return false;
		Tap(seen[0].Value);
		return true;
	}

	static void TapCell(int col, int row)
	{
		var cell = Dungeon.active != null && Dungeon.active.grid != null ? Dungeon.active.grid.GetCell(row, col) : null;
		if (cell == null) Console.WriteLine("no such cell");
		else Tap(Camera.main.WorldToScreenPoint(Dungeon.active.grid.CellToWorld(cell)));
	}

	// The consumable bar's slots: the background image of each, filled or empty.
	public static IEnumerable<MultiSpriteImage> BarSlots()
	{
		return Live<MultiSpriteImage>().Where(m => m.transform.parent != null && m.transform.parent.parent != null && m.transform.parent.parent.GetComponent<ConsubarUI>() != null);
	}

	static string Cell(Component c)
	{
		var cell = Dungeon.active.grid != null ? Dungeon.active.grid.WorldToCell(c.transform.position) : null;
		return cell != null ? cell.Col + "," + cell.Row : "none";
	}

	// What the screen shows: the scene, the open panels with their texts and buttons; in the dungeon the hero (cell, hit
	// points, gold, level, XP, mana, modifiers), the HUD with its bars, the consumable bar, the objects that the player can
	// see and the combat text.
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
			text.AppendLine(string.Format("hero: level {0}, cell {1}, hit points {2}/{3}, gold {4}, hero level {5}, xp {6}, mana {7}/{8}, modifiers [{9}]",
				DungeonState.ddata != null ? DungeonState.ddata.level : 0, Cell(hero), hero.hitpoints, hero.hitpointsMax,
				dungeon.Inventory != null ? dungeon.Inventory.gold : 0, hero.level, hero.xp, hero.mana, hero.manaMax,
				string.Join(", ", (hero.activeModifiers ?? new List<Modifier>()).Select(m => m.GetType().Name))));
			var hud = Live<TextMeshProUGUI>().Where(l => l.transform.root.name == "UI" && !string.IsNullOrEmpty(l.text)).Select(l => l.gameObject.name + " " + l.text)
				.Concat(Live<Image>().Where(i => i.transform.root.name == "UI" && i.gameObject.name.EndsWith("Fill")).Select(i => i.gameObject.name + " " + i.fillAmount.ToString("0.00", CultureInfo.InvariantCulture)));
			if (hud.Any()) text.AppendLine("hud: " + string.Join(", ", hud));
			// The consumable bar: each slot with the item its icon shows, the stack and whether it is equipped.
			int slot = 0, content = 0;
			foreach (var background in BarSlots()) {
				var ui = background.GetComponentInChildren<ConsubarSlotUI>();
				var images = ui == null ? new Image[0] : ui.GetComponentsInChildren<Image>();
				var item = images.FirstOrDefault(i => i.gameObject.name == "Item");
				var stack = ui == null ? null : ui.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(l => l.enabled && l.transform.parent.name == "Stack");
				text.AppendLine(string.Format("slot {0}: {1}", ++slot, ui == null ? "empty" : ui.gameObject.name + "#" + ++content + " "
					+ (item != null && item.sprite != null ? item.sprite.name.Replace("icon_", "") : "item")
					+ (stack != null ? " " + stack.text : "") + (images.Any(i => i.gameObject.name == "Equipped" && i.enabled) ? " equipped" : "")));
			}
			text.AppendLine("rooms shown: " + string.Join(", ", dungeon.Rooms.Where(r => r.visibility == Room.Visibility.Shown).Select(r =>
				string.Format("{0}{1} cells {2},{3} to {4},{5}", r.tunnel ? "tunnel " : "room ", r.id,
				r.floors.Min(c => c.Col), r.floors.Min(c => c.Row), r.floors.Max(c => c.Col), r.floors.Max(c => c.Row)))));
			// The objects of the shown rooms that the player can see, with the screen point where a tap hits each.
			foreach (var seen in Seen()) {
				var character = seen.Key.GetComponent<Character>();
				var point = seen.Value;
				text.AppendLine(string.Format(CultureInfo.InvariantCulture, "object: {0}, cell {1}, {2}{3}", seen.Key.name.Replace("(Clone)", ""), Cell(seen.Key),
					!OnScreen(point) ? string.Format(CultureInfo.InvariantCulture, "off screen ({0:0} {1:0})", point.x, point.y) : string.Format(CultureInfo.InvariantCulture, "tap {0:0} {1:0}", point.x, point.y), character != null ? string.Format(", hit points {0}/{1}", character.hitpoints, character.hitpointsMax) : ""));
			}
			foreach (var label in Live<TextMeshPro>().Where(l => !string.IsNullOrEmpty(l.text)))
				text.AppendLine("combat text: " + label.text.Replace("\n", " | "));
		}
		return text.ToString();
	}
}
