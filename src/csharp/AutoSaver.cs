// Saves the active dungeon; once stored, runs the clean-up and then the follow-up (as ExitDungeon does without a backend).
public static class AutoSaver
{
	public static void Save (System.Action afterClean, System.Action afterSave)
	{
		Dungeon.active.SaveState(() => {
			afterClean();
			afterSave();
		});
	}
}
