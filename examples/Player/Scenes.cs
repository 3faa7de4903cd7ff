/*
 * Builds scene contents in code instead of scene files. Boot adds the objects that persist across
 * scenes, GameScene adds the HUD canvas, the level's tile maps, their level data and an
 * orthographic main camera, and SelectLevelScene adds only a bare canvas. The Player registers
 * GameScene and SelectLevelScene with Engine by name, and Application.LoadLevel then builds them
 * through these methods.
 */
using UnityEngine;
using UnityEngine.UI;

// What each scene holds, as the editor's scene files would: the Player and the tests build scenes with these.
public static class Scenes {

	// the boot scene's objects, kept across scenes
	public static void Boot() {
		new GameObject("DontDestory").AddComponent<DontDestoryScript>();
		// IabScript goes on the same persistent object as DontDestoryScript, reached through its
		// static instance, so it survives scene loads along with it.
		DontDestoryScript.instance.gameObject.AddComponent<IabScript>();
		// A second AudioManager made by a later Boot destroys itself in its own Awake, so the
		// first one stays in use.
		new GameObject("AudioManager").AddComponent<AudioManager>();
	}

	public static void GameScene() {
		GameObject canvas = new GameObject("Canvas");
		canvas.AddComponent<Canvas>();
		GameSceneUIScript hud = canvas.AddComponent<GameSceneUIScript>();
		hud.moveCountText = HudText(canvas.transform, "MoveCount", new Vector3(80, 1076, 0));
		hud.scoreText = HudText(canvas.transform, "Score", new Vector3(320, 1076, 0));
		// The score text starts at "0" because addScore only writes it after the first points.
		hud.scoreText.text = "0";
		hud.targetContainer = new GameObject("Targets").transform;
		hud.targetContainer.SetParent(canvas.transform, false);
		HudButton(canvas.transform, "PauseButton", hud.OnPauseClicked);
		// Each booster's Count text is a child of its button, so its path from the Canvas is
		// Booster1/Count or Booster2/Count.
		hud.item1CountText = HudText(HudButton(canvas.transform, "Booster1", hud.OnBooster1Clicked), "Count", new Vector3(200, 60, 0));
		hud.item2CountText = HudText(HudButton(canvas.transform, "Booster2", hud.OnBooster2Clicked), "Count", new Vector3(440, 60, 0));

		// the level's maps: the first one in view, the next ones to its right, hidden until playNextSubLevel slides them in
		GameObject util = new GameObject("LevelDataMapUtil");
		// Three maps get the names "Tile Map", "Tile Map1" and "Tile Map2"; the first sits at x 0
		// and is active, and the other two sit at x 15 and are inactive.
		for(int i = 0; i < 3; i++) {
			GameObject map = new GameObject(i == 0 ? "Tile Map" : "Tile Map" + i);
			map.transform.SetParent(util.transform, false);
			map.transform.position = new Vector3(i == 0 ? 0 : 15, 0, 0);
			map.AddComponent<SODA.TileMap>();
			map.SetActive(i == 0);
		}
		LevelDataMapUtil levelData = util.AddComponent<LevelDataMapUtil>();
		for(int i = 0; i < 16; i++) {
			// Index i is written as four binary digits, so i 5 loads "cellmap/cell_0101" and i 0
			// loads "cellmap/cell_0000".
			levelData.m_cellMapSprites[i] = Resources.Load<Sprite>("cellmap/cell_" + System.Convert.ToString(i, 2).PadLeft(4, '0'));
		}

		GameObject camera = new GameObject("Main Camera");
		// Camera.main finds this camera by the MainCamera tag; Board's mouse input and
		// GameSceneUIScript's screen-to-world conversion both go through Camera.main.
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -10);
		camera.AddComponent<Camera>().orthographic = true;
	}

	static Text HudText(Transform canvas, string name, Vector3 screenPosition) {
		GameObject obj = new GameObject(name);
		obj.transform.SetParent(canvas, false);
		obj.transform.position = screenPosition;
		return obj.AddComponent<Text>();
	}

	static Transform HudButton(Transform canvas, string name, UnityEngine.Events.UnityAction onClick) {
		GameObject obj = new GameObject(name);
		obj.transform.SetParent(canvas, false);
		obj.AddComponent<Button>().onClick.AddListener(onClick);
		return obj.transform;
	}

	/// <summary>
	/// No camera is created here, so Camera.main is null in this scene and Board's swap and tap
	/// print "no board".
	/// </summary>
	public static void SelectLevelScene() {
		new GameObject("Canvas").AddComponent<Canvas>();
	}
}
