using UnityEngine;

// Saves the active dungeon; once stored, runs the clean-up and then the follow-up (as ExitDungeon does without a backend).
// In the dungeon scene it also saves a living hero's dungeon when the player quits, so that a later start continues there.
public class AutoSaver : MonoBehaviour
{
	public static void Save (System.Action afterClean, System.Action afterSave)
	{
		Dungeon.active.SaveState(() => {
			afterClean();
			afterSave();
		});
	}

	void OnApplicationQuit ()
	{
		if (Dungeon.active != null && Dungeon.active.Character != null && Dungeon.active.Character.hitpoints > 0)
			GameState.SaveGameState();
	}
}
