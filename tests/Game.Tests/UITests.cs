using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DataStore2;
using Xunit;

public class UITests
{
	static DialogPopupUI[] Dialogs()
	{
		return Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<DialogPopupUI>()).ToArray();
	}

	// S6: a dialog from its prefab shows its texts; its button calls back with OK and the dialog is gone.
	[Fact]
	public void DialogShowsItsTextsAndClosesWithOk()
	{
		Engine.Reset();
		var results = new List<CloseActionArgs.Action>();
		var panel = UIManager.Show(WindowType.PopupDialog, args => results.Add(args.action), "The save failed", "Exit");
		Engine.Step();

		var texts = panel.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToList();
		Assert.Contains("The save failed", texts);
		Assert.Contains("Exit", texts);
		Assert.True(UIManager.HasOpenPanels);

		panel.transform.Find("ConfirmButton").GetComponent<Button>().onClick.Invoke();
		Engine.Step();

		Assert.Equal(new[] { CloseActionArgs.Action.OK }, results);
		// Unity's == reports a destroyed object as null; Assert.Null would see the live C#
		// reference and fail.
		Assert.True(panel == null);
		Assert.False(UIManager.HasOpenPanels);
	}

	// CloseAll closes what was open, not the panel that a closing panel's callback opens.
	[Fact]
	public void CloseAllKeepsThePanelACallbackOpens()
	{
		Engine.Reset();
		UIPanel next = null;
		// The first dialog's callback opens a new dialog while CloseAll runs, and only that one
		// may survive it.
		UIManager.Show(WindowType.PopupDialog, args => next = UIManager.Show(WindowType.PopupDialog, "next", "OK"), "first", "OK");
		UIManager.Show(WindowType.PopupDialog, "second", "OK");
		Engine.Step();

		UIManager.CloseAll();
		Engine.Step();

		Assert.True(UIManager.HasOpenPanels);
		Assert.Equal(new[] { next }, Dialogs());
	}

	// D7: the elevator popup sets its levels from the levels and the unlocked level alone, and its level buttons still
	// answer after the popup was hidden and shown again.
	[Fact]
	public void ElevatorPopupSetsItsLevelsAndItsButtonsAnswerAfterAHide()
	{
		Engine.Reset();
		// The selected waypoint is static, so an earlier test's choice would carry over without
		// this reset.
		ElevatorPopupUI.ResetSelectedWaypoint();
		var results = new List<CloseActionArgs>();
		var panel = UIManager.Show(WindowType.Popup, Resources.Load<GameObject>("UI/ElevatorContent"), results.Add, Constants.LEVELS, 4);
		Engine.Step();
		Assert.Contains("4-16", panel.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));

		// Hiding and showing runs OnDisable and OnEnable, and the level buttons must still answer
		// afterwards.
		panel.gameObject.SetActive(false);
		panel.gameObject.SetActive(true);
		Assert.True(Commands.Click("Level4"));
		Assert.True(Commands.Click("StartButton"));
		Assert.Equal(1, (int)results.Single().data);
	}

	// J22: a slot that holds an item answers a tap after the bar was hidden and shown again.
	[Fact]
	public void BarSlotAnswersAfterTheBarWasHiddenAndShown()
	{
		var hero = Play.Hero();
		var wand = Play.All<EquipBehaviour>().Single(e => e.weaponType == WeaponType.Wand).GetComponent<UsableObject>();
		// Waits for the wand's indicator and for every panel to close, capped at 300 frames so the
		// test always ends.
		for (int i = 0; i < 300 && (Dungeon.active.GetIndicator(wand) == null || UIManager.HasOpenPanels); i++)
			Engine.Step();
		Play.Tap(wand);
		var bar = Play.Find<ConsubarUI>().gameObject;
		bar.SetActive(false);
		bar.SetActive(true);
		Commands.Run("press ConsubarSlotContent(Clone)");
		Assert.Equal(WeaponType.Wand, hero.weaponType);
	}

	// An indicator's fade-in ends at the indicator's own scale.
	[Fact]
	public void IndicatorFadeInEndsAtItsOwnScale()
	{
		Engine.Reset();
		var indicator = new GameObject("indicator");
		// A scale of 2 rather than 1 makes a fade-in that ends at a fixed unit scale fail.
		indicator.transform.localScale = new Vector3(2f, 2f, 2f);
		indicator.AddComponent<IndicatorFadeIn>();
		Engine.Run(1f);
		Assert.Equal(new Vector3(2f, 2f, 2f), indicator.transform.localScale);
	}

	// A tiled texture animation shows one tile of its 2x2 atlas at a time. (The class is the game's own internal one; the
	// stand-in material keeps its texture scales to itself.)
	[Fact]
	public void TiledTextureShowsOneTileAtATime()
	{
		Engine.Reset();
		var go = new GameObject("tiles");
		var material = new Material();
		go.AddComponent<MeshRenderer>().material = material;
		var type = typeof(Dungeon).Assembly.GetType("AnimateTiledTexture");
		// The type is internal, so AddComponent<T> has to be built by reflection.
		typeof(GameObject).GetMethod("AddComponent", System.Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);
		Engine.Run(1f);
		var scales = (Dictionary<string, Vector2>)typeof(Material).GetField("m_TextureScales", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(material);
		// A 2x2 atlas shows half the texture each way, hence 0.5 on both axes.
		Assert.Equal(new Vector2(0.5f, 0.5f), scales["_MainTex"]);
	}

	// D4: a press and release in place is a tap; a press, a long move and a release is a drag; the wheel zooms.
	[Fact]
	public void PointerGivesTapsDragsAndZooms()
	{
		Engine.Reset();
		// Its own instance: Engine.Reset sends no OnDisable, so listeners of earlier tests' objects stay on Interaction.Instance.
		var interaction = new Interaction();
		void Frame(Vector3 position, bool pressed)
		{
			Input.SetMouse(position, pressed);
			Engine.Step();
			// Update reads the input before Process turns it into events, once per frame.
			interaction.Update();
			interaction.Process();
		}
		var taps = new List<Vector3>();
		var moves = new List<Vector3>();
		var zooms = new List<float>();
		interaction.OnInteractionTap += taps.Add;
		interaction.OnInteractionMove += moves.Add;
		interaction.OnInteractionZoom += zooms.Add;

		var at = new Vector3(300, 400);
		Frame(at, true);
		// A 5 pixel move stays a tap, and the tap is reported where the pointer is released.
		Frame(at + new Vector3(5, 0), true);
		Frame(at + new Vector3(5, 0), false);
		Assert.Equal(new[] { at + new Vector3(5, 0) }, taps);
		Assert.Empty(moves);

		taps.Clear();
		Frame(at, true);
		// A 200 pixel move makes this a drag. The moves must add up to the whole offset (200,
		// 100), and no tap follows.
		Frame(at + new Vector3(200, 0), true);
		Frame(at + new Vector3(200, 100), true);
		Frame(at + new Vector3(200, 100), false);
		Assert.Empty(taps);
		Assert.Equal(new Vector3(200, 100), moves.Aggregate(Vector3.zero, (a, b) => a + b));

		Input.SetScroll(1f);
		// One scroll of 1 gives a single zoom factor above 1 and no tap.
		Frame(at, false);
		Assert.Single(zooms);
		Assert.True(zooms[0] > 1f);
		Assert.Empty(taps);
	}
}
