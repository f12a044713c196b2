// The engine's statics (scenes, Dungeon.active, DB, Caretaker) are shared: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
