/*
 * Draws the on-screen GUI each frame: a title box with a Restart button, a level readout taken
 * from the Boomerang's iteration count, and a help box shown until Start is pressed.
 */
using UnityEngine;

/**
 * Main entry point
 */
public class Main : MonoBehaviour {

	public GUISkin theSkin;
	public GameObject boomObj;

	private Boomerang boom;
	private bool showHelp = true;

	void Start() {
		boom = boomObj.GetComponent<Boomerang>();
	}

	void Update() {

	}

	void OnGUI() {
		GUI.skin = theSkin;

		// Boom header
		GUI.Box(new Rect(10, 10, 120, 100), "Boomerang!\nby\n BrivoLin");

		// Reset button
		if(GUI.Button(new Rect(20, 80, 100, 24), "Restart")) {
			Debug.LogWarning("Restart");
			// Set before ResetStage(true) because a full reset leaves iter unchanged and reports
			// the current value to the server.
			boom.iter = 1;
			boom.ResetStage(true);
		}

		// iteration
		GUI.Box(new Rect(Screen.width - 140, 10, 120, 40), "Level: " + boom.iter);

		// Help box
		if (showHelp) {
			GUI.Box(new Rect(200, 200, 400, 200), "Boomerang Help");
			GUI.Label(new Rect(210, 240, 360, 100), "You have 1 Boomerang. Click anywhere in front of you to fire your boomerang. If it doesn't hit anything, it will return to you. Collect the Orange ball to win");
			if (GUI.Button(new Rect(350, 350, 120, 40), "Start")) {
				showHelp = false;
			}
		}
	}
}
