/*
 * Walks the hero by taps after Play.Hero and checks the cells he passes, the objects he uses, the
 * rooms that get shown, trigger timing, a one-cell path and the camera's pan and zoom. Positions
 * are compared as grid cells through Play.CellOf.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// D4: walking by taps in level 1, through the dungeon as the start program joins it.
[Collection("engine")]
public class WalkTests
{
	static bool Adjacent(Cell a, Cell b)
	{
		// Cells count as adjacent when they are no more than one column and one row apart,
		// diagonals and the same cell included.
		return System.Math.Abs(a.Col - b.Col) <= 1 && System.Math.Abs(a.Row - b.Row) <= 1;
	}

	[Fact]
	public void FloorTapWalksTheHeroThereCellByCell()
	{
		var hero = Play.Hero();
		var start = Play.CellOf(hero);
		// The free cell farthest from the hero by column plus row distance is the goal, so the
		// walk takes several steps.
		var goal = start.room.floors.Where(c => c.Walkable && c.IsEmpty && c.GetOccupants().Count() == 0)
			.OrderByDescending(c => System.Math.Abs(c.Col - start.Col) + System.Math.Abs(c.Row - start.Row)).First();

		Commands.Tap(Camera.main.WorldToScreenPoint(goal.ToWorld()));
		var visited = new List<Cell> { start };
		for (int i = 0; i < 300 && Play.CellOf(hero) != goal; i++) {
			Engine.Step();
			// A cell is recorded only when the hero's cell changes, so each visited cell appears
			// once per stay.
			if (Play.CellOf(hero) != visited.Last()) visited.Add(Play.CellOf(hero));
		}

		Assert.Same(goal, Play.CellOf(hero));
		Assert.True(visited.Count > 2);
		// The index i counts within Skip(1), so visited[i] is the cell just before c.
		Assert.All(visited.Skip(1), (c, i) => Assert.True(Adjacent(visited[i], c)));
	}

	[Fact]
	public void TapOnAnObjectWalksToItAndUsesIt()
	{
		var hero = Play.Hero();
		var vase = Play.All<BreakableBehaviour>().First(b => Play.CellOf(b).room == Play.CellOf(hero).room);
		var cell = Play.CellOf(vase);
		// The vase's cell is not walkable, so the hero must stop beside it before breaking it.
		Assert.False(cell.Walkable);

		Play.Tap(vase.GetComponent<UsableObject>());

		Assert.True(vase.Broken);
		Assert.True(Adjacent(cell, Play.CellOf(hero)));
	}

	[Fact]
	public void WalkingThroughADoorShowsTheRoomBehindIt()
	{
		var hero = Play.Hero();
		var room = Play.CellOf(hero).room;
		var door = Play.All<DoorBehaviour>().First(d => Play.CellOf(d).room == room);
		// The room behind the door must still be hidden before the walk, so the check after it
		// shows the change.
		var behind = Room.TryGetNeighborDoor(Play.CellOf(door)).room;
		Assert.NotEqual(Room.Visibility.Shown, behind.visibility);

		Play.Tap(door.GetComponent<UsableObject>());

		Assert.Same(Play.CellOf(door), Play.CellOf(hero));
		Assert.Equal(Room.Visibility.Shown, behind.visibility);
		Assert.True(behind.gameObject.activeInHierarchy);
	}

	// A trigger action (the hero's use of an object) triggers its cell after its delay, however often it is performed.
	[Fact]
	public void ATriggerActionTriggersAfterItsDelayEachTime()
	{
		var hero = Play.Hero();
		var cell = Play.CellOf(Play.All<DoorBehaviour>().First(d => Play.CellOf(d).room == Play.CellOf(hero).room));
		var times = new List<float>();
		// The handler records when the cell triggers and returns false.
		cell.OnTrigger += u => { times.Add(Time.time); return false; };
		var action = new TriggerAction { actor = hero.gameObject, target = cell, delay = 0.5f, effectDelay = 0.2f, duration = 1f };
		action.Init();

		for (int i = 0; i < 2; i++) {
			float start = Time.time;
			hero.StartCoroutine(action.Perform());
			Engine.Run(1.5f);
			// The trigger must come about 0.5 seconds after each start, checked to one decimal
			// place.
			Assert.Equal(0.5f, times[i] - start, 1);
		}
	}

	// A path of only the cell the hero stands on leaves him there.
	[Fact]
	public void APathOfOneCellLeavesTheHeroWhereHeIs()
	{
		var hero = Play.Hero();
		var cell = Play.CellOf(hero);
		var movement = hero.GetComponent<CharacterMovement2>();

		movement.SetPath(new List<NodePosition> { new NodePosition(cell.Col, cell.Row) });
		Engine.Run(1f);

		Assert.Same(cell, Play.CellOf(hero));
		Assert.False(movement.IsMoving);
	}

	[Fact]
	public void DragPansAndScrollZoomsTheCamera()
	{
		Play.Hero();
		var camera = Camera.main;
		Vector3 before = camera.transform.position;
		float size = camera.orthographicSize;

		// A 400-pixel vertical drag must move the camera by more than half a unit, and scrolling
		// by -3 must enlarge the orthographic size.
		Commands.Run("drag 540 600 540 1000");
		Assert.True((camera.transform.position - before).magnitude > 0.5f);

		Commands.Run("scroll -3");
		Assert.True(camera.orthographicSize > size);
	}
}
