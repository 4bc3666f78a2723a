// The host's part: the scene, clicks from standard input, frames in real time and the screen.
using System;
using System.Linq;
using System.Threading;
using UnityEngine;

Boomerang boom = Scene.Build();
// One frame before the first screen runs every behaviour's Start, so the opening GUI texts exist
// to print.
Show(1);
string line;
while ((line = Console.ReadLine()) != null) {
	string[] words = line.Split();
	// Split() with no argument splits on each whitespace character, so "10  20" yields three words
	// with an empty middle one and gets the usage message.
	if (words.Length == 2 && float.TryParse(words[0], out float x) && float.TryParse(words[1], out float y)) {
		// The click only sets input state; the first frame of the following Show reads it, and
		// that frame then clears it.
		Engine.Click(x, y);
		// 4 s at 50 frames a second
		Show(200);
	} else {
		Console.WriteLine("Usage: X Y, a click at a screen point");
	}
}

void Show(int frames) {
	for (int i = 0; i < frames; i++) {
		Engine.Frame();
		Thread.Sleep(20);
	}
	Console.WriteLine("Screen: " + string.Join(" | ", GUI.texts).Replace("\n", " "));
	foreach (GameObject o in GameObject.FindGameObjectsWithTag("Collect").Concat(GameObject.FindGameObjectsWithTag("Obstacle")).Append(boom.gameObject)) {
		Vector3 p = Camera.main.WorldToScreenPoint(o.transform.position);
		Console.WriteLine($"{o.name} at {p.x:0} {p.y:0}, height {o.transform.position.y:0.#}");
	}
}

// The scene that the scripts expect, as the Unity editor held it
public static class Scene {
	public static Boomerang Build() {
		Engine.Reset();
		Make("Ground", new(-5, -0.5f, 5), new Collider { size = new(110, 1, 110) });
		Camera.main = new Camera { orthographicSize = 40 };
		// A 90 degree turn about X maps forward (0,0,1) to (0,-1,0), so the camera looks straight
		// down and screen up is world +z.
		Make("Camera", new(-5, 50, 7.5f), Camera.main).transform.rotation = Quaternion.AngleAxis(90, new(1, 0, 0));
		GameObject player = Make("Player", new(20, 0, 0), new Player());
		// Prefabs stay out of the scene until instantiated
		GameObject ball = Make("Ball", default, new Collider { size = new(3, 3, 3), isTrigger = true });
		GameObject tree = Make("Tree", default, new Collider { size = new(2, 16, 2) }, new AudioSource { clip = new AudioClip { name = "tree" } });
		ball.tag = "Collect";
		tree.tag = "Obstacle";
		// The GameObject constructor registered both prefabs; removing them keeps them out of
		// frames, physics and tag searches until Instantiate adds a copy.
		Engine.objects.Remove(ball);
		Engine.objects.Remove(tree);
		Boomerang boom = new() { playerObj = player.transform, collectFab = ball.transform, treeFab = tree.transform,
			coinSound = new AudioClip { name = "coin" }, throwSound = new AudioClip { name = "throw" } };
		Make("Main", default, new Main { theSkin = new GUISkin(),
			boomObj = Make("Boomerang", new(18, 1, 0), boom, new Rigidbody(), new AudioSource(), new Collider { size = new(1, 1, 1) }) });
		return boom;
	}

	static GameObject Make(string name, Vector3 position, params Component[] parts) {
		GameObject o = new(name, parts);
		o.transform.position = position;
		return o;
	}
}
