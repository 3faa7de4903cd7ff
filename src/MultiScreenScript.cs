using UnityEngine;

// fits the main camera so that Config.ScreenWidthUnit world units fill the screen's width
public class MultiScreenScript : MonoBehaviour {

	void Update() {
		Camera camera = Camera.main;
		if (camera != null) {
			camera.orthographicSize = Config.ScreenWidthUnit * Screen.height / Screen.width / 2;
		}
	}
}
