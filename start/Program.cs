// The start program: does Unity's part for the game's scripts. It sets the user data folder, registers the
// scene builders, loads the first scene and runs frames, reading typed commands from standard input between them.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public const string Help = "commands: wait <seconds> | click <button> | set <slider> <value> | tap <x> <y> | tapobj <name> [<col> <row>] | tapcell <col> <row> | drag <x1> <y1> <x2> <y2> | scroll <steps> | key <KeyCode> | level <n>"
		+ " | down <element> | up <element> [<over element> | -] | press <element> | dragout <element> [<over element>] | print | quit";

	public static int Main(string[] args)
	{
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DungeonCrawler");
		string scene = null;
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			else if (args[i] == "--help") { Console.WriteLine("start [--data <folder>] [scene]\n" + Help); return 0; }
			else scene = args[i];
		}
		Directory.CreateDirectory(data);
		Scenes.Boot(data, scene);
		Console.WriteLine("data: " + data + "\n" + Help);

		var lines = new BlockingCollection<string>();
		var reader = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true };
		reader.Start();

		float frame = 1f / Mathf.Max(Application.targetFrameRate, 30);
		while (!Engine.QuitRequested) {
			if (lines.TryTake(out string command)) {
				if (!Commands.Run(command)) break;
				continue;
			}
			Engine.Step(frame);
			Thread.Sleep((int)(frame * 1000));
		}
		return 0;
	}
}
