using UnityEngine;

// What each scene holds, as the editor's scene files would: the Player and the tests build scenes with these.
public static class Scenes {

	// the boot scene's objects, kept across scenes
	public static void Boot() {
	}

	public static void GameScene() {
		new GameObject("Canvas").AddComponent<Canvas>();
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>().orthographic = true;
	}

	public static void SelectLevelScene() {
		new GameObject("Canvas").AddComponent<Canvas>();
	}
}
