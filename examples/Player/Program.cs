using System;
using System.Globalization;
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
		Engine.Reset();
		Engine.RegisterScene("GameScene", Scenes.GameScene);
		Engine.RegisterScene("SelectLevelScene", Scenes.SelectLevelScene);
		Scenes.Boot();
		UnityEngine.Random.seed = seed;

		string line;
		while((line = Console.ReadLine()) != null) {
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if(words.Length == 0) {
				continue;
			}
			switch(words[0]) {
			case "wait": Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
			case "show": Show(); break;
			case "quit": return;
			default: Console.WriteLine("unknown command"); break;
			}
		}
	}

	static void Show() {
		Console.WriteLine("frame " + Time.frameCount + ", time " + Time.time.ToString("F2", CultureInfo.InvariantCulture));
		foreach(GameObject root in Engine.Roots()) {
			Console.WriteLine(root.name);
		}
	}
}
