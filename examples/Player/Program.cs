using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

// The host's part: builds the scenes, runs frames, reads one command a line and prints what the screen shows.
public static class Program {

	public static void Main(string[] args) {
		int level = 1, seed = 0;
		for(int i = 0; i + 1 < args.Length; i++) {
			if(args[i] == "--level") {
				level = int.Parse(args[++i]);
			} else if(args[i] == "--seed") {
				seed = int.Parse(args[++i]);
			}
		}
		StartLevel(level, seed);

		string line;
		while((line = Console.ReadLine()) != null) {
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if(words.Length == 0) {
				continue;
			}
			switch(words[0]) {
			case "wait": Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
			case "show": Show(); break;
			case "swap": Board.Swap(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4])); break;
			case "tap": Board.Tap(int.Parse(words[1]), int.Parse(words[2])); break;
			case "open": Panels.Open(words.Skip(1).ToArray()); break;
			case "click": Panels.Click(words[1]); break;
			case "back": Panels.Back(); break;
			case "quit": return;
			default: Console.WriteLine("unknown command"); break;
			}
		}
	}

	// the boot scene and its first frame (a new account reseeds Random there)
	public static void Boot() {
		Engine.Reset();
		Engine.RegisterScene("GameScene", Scenes.GameScene);
		Engine.RegisterScene("SelectLevelScene", Scenes.SelectLevelScene);
		Scenes.Boot();
		Engine.Frame();
	}

	// boots, then seeds and loads the GameScene with that level as the map screen would, and runs its first frame (the Start calls)
	public static void StartLevel(int level, int seed) {
		Boot();
		UnityEngine.Random.seed = seed;
		RamData.level = level;
		Application.LoadLevel("GameScene");
		Engine.Frame();
	}

	static void Show() {
		Console.WriteLine("frame " + Time.frameCount + ", time " + Time.time.ToString("F2", CultureInfo.InvariantCulture));
		Board.Show();
		Panels.Show();
	}
}
