// The engine is static: keep the tests in this class.
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class GameTests {
	static readonly int port;

	// Before the first request; only the progress test listens there
	static GameTests() {
		// Binding port 0 makes the system choose an unused port; it is released at once so the
		// progress test can listen on it, while other tests' reports find no listener there.
		TcpListener free = new(IPAddress.Loopback, 0);
		free.Start();
		port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
	}

	static Boomerang Start() {
		Boomerang boom = Scene.Build();
		// One frame runs every Start and fills GUI.texts, which the tests read.
		Engine.Frame();
		return boom;
	}

	static void Run(int frames) {
		for (int i = 0; i < frames; i++) {
			Engine.Frame();
		}
	}

	static void Click(float x, float y, int frames) {
		Engine.Click(x, y);
		Run(frames);
	}

	/// <summary>
	/// Example: with the scene's camera, world (25,0,0) maps to screen about (625,244), since one
	/// pixel spans 40/300 units.
	/// </summary>
	static void ClickOn(Vector3 world, int frames) {
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		Click(p.x, p.y, frames);
	}

	static GameObject[] All(string tag) => GameObject.FindGameObjectsWithTag(tag);
	static GameObject Tagged(string tag) => All(tag).Single();
	/// <summary>
	/// 160 frames are 3.2 seconds of game time at 0.02 s a frame.
	/// </summary>
	static void HitBall() => ClickOn(Tagged("Collect").transform.position, 160);

	static void AssertInHand(Boomerang boom) {
		Assert.True(boom.playerObj.GetComponent<Player>().hasBoom);
		Assert.Equal(new Vector3(18, 1, 0), boom.transform.position);
	}

	[Fact]
	public void StartShowsLevelOneWithABallAndNoTrees() {
		AssertInHand(Start());
		// Assert.Contains on a list needs an element equal to the whole string, so the text must
		// be exactly "Level: 1".
		Assert.Contains("Level: 1", GUI.texts);
		Assert.Contains("Start", GUI.texts);
		Tagged("Collect");
		Assert.Empty(All("Obstacle"));
	}

	[Fact]
	public void StartHidesTheHelpAndRestartGoesBackToLevelOne() {
		Start();
		// GUI rects count y from the top, so this point is 410, 370 in GUI space.
		Click(410, 230, 160);
		Assert.DoesNotContain("Boomerang Help", GUI.texts);
		HitBall();
		GameObject ball = Tagged("Collect");
		Click(70, 508, 1);
		Assert.Contains("Level: 1", GUI.texts);
		Assert.Empty(All("Obstacle"));
		Assert.NotSame(ball, Tagged("Collect"));
	}

	[Fact]
	public void ThrowInFrontComesBackAfterThreeSeconds() {
		Boomerang boom = Start();
		GameObject ball = Tagged("Collect");
		// On the ground beside the ball
		ClickOn(ball.transform.position + new Vector3(0, -6, 5), 140);
		Assert.False(boom.playerObj.GetComponent<Player>().hasBoom);
		Run(20);
		AssertInHand(boom);
		Assert.Same(ball, Tagged("Collect"));
	}

	[Fact]
	public void ClickBehindThePlayerThrowsNothing() {
		Boomerang boom = Start();
		ClickOn(new Vector3(25, 0, 0), 50);
		AssertInHand(boom);
	}

	[Fact]
	public void HittingTheBallGivesLevelTwoAndATreeFarFromTheNewBall() {
		Start();
		HitBall();
		Assert.Contains("Level: 2", GUI.texts);
		Vector3 gap = Tagged("Obstacle").transform.position - Tagged("Collect").transform.position;
		Assert.True(gap.x * gap.x + gap.z * gap.z >= 15 * 15);
	}

	[Fact]
	public void HittingATreeDropsTheBoomerangAndTheNextClickResetsAtTheSameLevel() {
		// A seed whose ball is not on the way to the tree
		UnityEngine.Random.seed = 1;
		Boomerang boom = Start();
		HitBall();
		GameObject tree = Tagged("Obstacle");
		Quaternion view = Camera.main.transform.rotation;
		ClickOn(tree.transform.position, 150);
		Assert.True(boom.transform.position.y < 0);
		Assert.NotEqual(view, Camera.main.transform.rotation);
		Click(600, 300, 1);
		AssertInHand(boom);
		Assert.Contains("Level: 2", GUI.texts);
		Assert.Same(tree, Tagged("Obstacle"));
	}

	[Fact]
	public async Task StartReportsLevelOneThroughTheProxy() {
		TcpListener server = new(IPAddress.Loopback, port);
		server.Start();
		Start();
		// WaitAsync turns a missing request into a TimeoutException after ten seconds instead of a
		// hang.
		TcpClient client = await server.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
		// Sent through a proxy, the request line carries the absolute URL, which is what the
		// pattern checks.
		string request = new StreamReader(client.GetStream()).ReadLine();
		server.Stop();
		Assert.Matches(@"^GET http://brivolin\.example/ludum/\?go=48&pid=[^&]+&plat=[^&]+&iter=1&r=\d+ ", request);
	}
}
